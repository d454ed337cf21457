// Stand-in for Office's command bars, COM add-in object and document properties (Microsoft.Office.Core): Excel cannot be had here.
// In-memory objects; a host raises a button's Click through CommandBarButtonClass.Execute().
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Microsoft.Office.Core;
/// <summary>
/// Three bars with fixed built-in captions are built on construction; Reset restores a bar's
/// captions, Add inserts a button or popup at a 1-based Before position, and property names must be
/// unique ignoring case.
/// </summary>
public class COMAddInClass : COMAddIn
{
    public dynamic Object { get; set; }
}

public class CommandBarsClass : CommandBars
{
    readonly List<CommandBarClass> m_bars = new List<CommandBarClass>();
    public CommandBarsClass()
    {
        // Real Excel has many more command bars than these three, each with many more controls, so
        // here any other bar name throws.
        m_bars.Add(new CommandBarClass(this, "Worksheet Menu Bar", MsoControlType.msoControlPopup,
            "&File", "&Edit", "&View", "&Insert", "F&ormat", "&Tools", "&Data", "&Window", "&Help"));
        m_bars.Add(new CommandBarClass(this, "Cell", MsoControlType.msoControlButton,
            "Cu&t", "&Copy", "&Paste", "Paste &Special...", "&Insert...", "&Delete...", "Clear Co&ntents", "&Format Cells..."));
        m_bars.Add(new CommandBarClass(this, "Ply", MsoControlType.msoControlButton,
            "&Insert...", "&Delete", "&Rename", "&Move or Copy...", "&Select All Sheets", "&Unprotect Sheet", "&View Code"));
    }
    public CommandBar this[object Index] => Microsoft.Office.Interop.Excel.Xl.Pick(m_bars, Index, b => b.Name, s => new ArgumentException("no command bar " + s));
    public int Count => m_bars.Count;
    public IEnumerator GetEnumerator() => m_bars.ToList().GetEnumerator();

    // every button of every bar, popups included
    public IEnumerable<CommandBarButtonClass> AllButtons()
    {
        foreach (var b in m_bars)
            foreach (var c in b.m_controls.Walk()) if (c is CommandBarButtonClass btn) yield return btn;
    }
}

public class CommandBarClass : CommandBar
{
    readonly string[] m_builtIn; readonly MsoControlType m_builtInType;
    internal readonly CommandBarControlsClass m_controls;
    public CommandBarClass(CommandBarsClass bars, string name, MsoControlType type, params string[] builtIn)
    {
        Name = name; m_builtIn = builtIn; m_builtInType = type; m_controls = new CommandBarControlsClass(bars);
        Reset();
    }
    public string Name { get; }
    public CommandBarControls Controls => m_controls;
    public void Reset()
    {
        m_controls.m_list.Clear();
        foreach (var cap in m_builtIn)
        {
            var c = (CommandBarControlBase)m_controls.Add(m_builtInType);
            c.Caption = cap; c.BuiltIn = true;
        }
    }
}

public class CommandBarControlsClass : CommandBarControls
{
    internal readonly List<CommandBarControlBase> m_list = new List<CommandBarControlBase>();
    readonly CommandBarsClass m_bars;
    public CommandBarControlsClass(CommandBarsClass bars) { m_bars = bars; }
    static bool Given(object o) => o != null && !(o is Missing);
    /// <summary>
    /// Temporary is ignored here, whereas Office uses it to drop the control when the application
    /// closes; Id is only stored, not used to copy a built-in control.
    /// </summary>
    public CommandBarControl Add(object Type = null, object Id = null, object Parameter = null, object Before = null, object Temporary = null)
    {
        var t = Given(Type) ? (MsoControlType)Convert.ToInt32(Type) : MsoControlType.msoControlButton;
        CommandBarControlBase c = t == MsoControlType.msoControlPopup
            ? (CommandBarControlBase)new CommandBarPopupClass(m_bars) : new CommandBarButtonClass(m_bars);
        c.Owner = this; c.Type = t;
        if (Given(Id)) c.Id = Convert.ToInt32(Id);
        if (Given(Parameter)) c.Parameter = Parameter.ToString();
        int pos = Given(Before) ? Math.Max(0, Math.Min(m_list.Count, Convert.ToInt32(Before) - 1)) : m_list.Count;
        m_list.Insert(pos, c);
        return c;
    }
    public int Count => m_list.Count;
    public CommandBarControl this[object Index] => Microsoft.Office.Interop.Excel.Xl.Pick(m_list, Index, c => c.Caption, s => new ArgumentException("no control " + s));
    public IEnumerator GetEnumerator() => m_list.ToList().GetEnumerator();
    internal IEnumerable<CommandBarControlBase> Walk()
    {
        foreach (var c in m_list.ToList())
        {
            yield return c;
            if (c is CommandBarPopupClass p) foreach (var d in p.m_controls.Walk()) yield return d;
        }
    }
}

public abstract class CommandBarControlBase : CommandBarControl
{
    protected readonly CommandBarsClass m_bars;
    protected CommandBarControlBase(CommandBarsClass bars) { m_bars = bars; }
    internal CommandBarControlsClass Owner;
    public string Caption { get; set; } = "";
    public bool Enabled { get; set; } = true;
    public bool Visible { get; set; } = true;
    public bool BeginGroup { get; set; }
    public string Tag { get; set; } = "";
    public string Parameter { get; set; } = "";
    public int Id { get; set; } = 1;
    public bool BuiltIn { get; set; }
    public MsoControlType Type { get; set; }
    public bool Deleted { get; private set; }
    public void Delete(object Temporary = null) { Owner?.m_list.Remove(this); Deleted = true; }
}

public class CommandBarButtonClass : CommandBarControlBase, CommandBarButton
{
    public CommandBarButtonClass(CommandBarsClass bars) : base(bars) { }
    public event _CommandBarButtonEvents_ClickEventHandler Click;

    // A user's click: Office raises Click on every button that shares this one's Tag (only this one when Tag is empty).
    // Returns CancelDefault.
    public bool Execute()
    {
        bool cancel = false;
        var targets = string.IsNullOrEmpty(Tag) ? new List<CommandBarButtonClass> { this }
            : m_bars.AllButtons().Where(b => b.Tag == Tag).ToList();
        if (!targets.Contains(this)) targets.Add(this);
        foreach (var b in targets) b.Click?.Invoke(b, ref cancel);
        return cancel;
    }
}

public class CommandBarPopupClass : CommandBarControlBase, CommandBarPopup
{
    internal readonly CommandBarControlsClass m_controls;
    public CommandBarPopupClass(CommandBarsClass bars) : base(bars) { m_controls = new CommandBarControlsClass(bars); }
    public CommandBarControls Controls => m_controls;
}

public class DocumentPropertiesClass : DocumentProperties
{
    internal readonly List<DocumentPropertyClass> m_list = new List<DocumentPropertyClass>();
    /// <summary>
    /// Type, LinkToContent and LinkSource are ignored here, whereas Office records the property's
    /// type and can link its value to document content.
    /// </summary>
    public DocumentProperty Add(string Name, bool LinkToContent, object Type = null, object Value = null, object LinkSource = null)
    {
        if (m_list.Any(p => string.Equals(p.Name, Name, StringComparison.OrdinalIgnoreCase)))
            throw new ArgumentException("A property named " + Name + " already exists");
        var p2 = new DocumentPropertyClass(this) { Name = Name, Value = Value is Missing ? null : Value };
        m_list.Add(p2);
        return p2;
    }
    public DocumentProperty this[object Index] => Microsoft.Office.Interop.Excel.Xl.Pick(m_list, Index, p => p.Name, s => new ArgumentException("Value does not fall within the expected range: " + s));
    public int Count => m_list.Count;
    public IEnumerator GetEnumerator() => m_list.ToList().GetEnumerator();
}

public class DocumentPropertyClass : DocumentProperty
{
    readonly DocumentPropertiesClass m_owner;
    public DocumentPropertyClass(DocumentPropertiesClass owner) { m_owner = owner; }
    public string Name { get; set; }
    public dynamic Value { get; set; }
    public void Delete() { m_owner.m_list.Remove(this); }
}
