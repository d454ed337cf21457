// Stand-in for the Office core types (Microsoft.Office.Core): command bars, ribbon, COM add-in, document properties.
// Excel and Office cannot be had here; these are the members the add-in calls.
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core;
/// <summary>
/// Holds only two of the Office values; the library enum also has msoCTrue, msoTriStateMixed and
/// msoTriStateToggle.
/// </summary>
public enum MsoTriState
{
    msoTrue = -1,
    msoFalse = 0,
}

public enum MsoControlType
{
    msoControlButton = 1,
    msoControlPopup = 10,
}

public enum MsoDocProperties
{
    msoPropertyTypeString = 4,
}

// Ribbon (Connect.cs, RequestDelegate.cs, VSTOAddinCode/Page.cs)
public interface IRibbonExtensibility
{
    string GetCustomUI(string RibbonID);
}

public interface IRibbonUI
{
    void Invalidate();
    void InvalidateControl(string ControlID);
}

public interface IRibbonControl
{
    string Id { get; }
    object Context { get; }
    string Tag { get; }
}

// add-in object (Connect.OnConnection: ((COMAddIn)addInInst).Object = this)
public interface COMAddIn
{
    dynamic Object { get; set; }
}

// command bars (context menus "Cell" and "Ply"; MenuManager)
public interface CommandBars : IEnumerable
{
    CommandBar this[object Index] { get; }
    int Count { get; }
}

public interface CommandBar
{
    string Name { get; }
    CommandBarControls Controls { get; }
    void Reset();
}

public interface CommandBarControls : IEnumerable
{
    CommandBarControl Add([Optional] object Type, [Optional] object Id, [Optional] object Parameter, [Optional] object Before, [Optional] object Temporary);
    int Count { get; }
    CommandBarControl this[object Index] { get; }
}

public interface CommandBarControl
{
    string Caption { get; set; }
    bool Enabled { get; set; }
    bool Visible { get; set; }
    bool BeginGroup { get; set; }
    string Tag { get; set; }
    void Delete([Optional] object Temporary);
    MsoControlType Type { get; }
}

public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

public interface _CommandBarButtonEvents_Event
{
    event _CommandBarButtonEvents_ClickEventHandler Click;
}

public interface _CommandBarButton : CommandBarControl
{
}

public interface CommandBarButton : _CommandBarButton, _CommandBarButtonEvents_Event
{
}

public interface CommandBarPopup : CommandBarControl
{
    CommandBarControls Controls { get; }
}

// workbook custom document properties (DocumentCustomProperty.cs)
public interface DocumentProperties : IEnumerable
{
    DocumentProperty Add(string Name, bool LinkToContent, [Optional] object Type, [Optional] object Value, [Optional] object LinkSource);
    DocumentProperty this[object Index] { get; }
    int Count { get; }
}

public interface DocumentProperty
{
    string Name { get; set; }
    dynamic Value { get; set; }
    void Delete();
}
