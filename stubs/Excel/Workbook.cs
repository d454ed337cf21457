// Stand-in for Excel's Workbooks, Workbook and Sheets (open, add, save, close, sheet order, names, document properties): Excel cannot be had here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel;
public class WorkbookClass : Workbook
{
    internal readonly ApplicationClass App;
    internal readonly List<WorksheetClass> m_sheets = new List<WorksheetClass>();
    internal readonly List<XlName> Names = new List<XlName>();
    internal readonly DocumentPropertiesClass DocProps = new DocumentPropertiesClass();
    internal WorksheetClass ActiveSheetObj;
    internal bool Closed;
    internal int SheetCounter;
    string m_name, m_path = "";

    internal WorkbookClass(ApplicationClass app, string name) { App = app; m_name = name; }

    public Application Application => App;
    public dynamic Parent => App;
    public Sheets Worksheets => new SheetsClass(this);
    public Sheets Sheets => Worksheets;
    public dynamic ActiveSheet => ActiveSheetObj;
    public string Name => m_name;
    public string Path => m_path;
    public string FullName => m_path == "" ? m_name : System.IO.Path.Combine(m_path, m_name);
    public bool Saved { get; set; } = true;
    public bool ProtectStructure { get; private set; }
    public bool ProtectWindows { get; private set; }
    string m_password;
    public dynamic CustomDocumentProperties => DocProps;
    public WindowClass Window { get; } = new WindowClass();
    public XlFileFormat FileFormat { get; private set; } = XlFileFormat.xlOpenXMLWorkbook;

    public void Activate() { App.ActivateBook(this); }
    public void Protect(object Password = null, object Structure = null, object Windows = null)
    {
        m_password = Xl.Given(Password) ? Password.ToString() : "";
        ProtectStructure = !Xl.Given(Structure) || Convert.ToBoolean(Structure);
        ProtectWindows = Xl.Given(Windows) && Convert.ToBoolean(Windows);
    }
    public void Unprotect(object Password = null)
    {
        if (!string.IsNullOrEmpty(m_password) && (Xl.Given(Password) ? Password.ToString() : "") != m_password)
            throw Xl.Err("The password you supplied is not correct.");
        ProtectStructure = ProtectWindows = false;
    }

    public void SaveAs(object Filename = null, object FileFormat = null, object Password = null, object WriteResPassword = null,
        object ReadOnlyRecommended = null, object CreateBackup = null, XlSaveAsAccessMode AccessMode = XlSaveAsAccessMode.xlNoChange,
        object ConflictResolution = null, object AddToMru = null, object TextCodepage = null, object TextVisualLayout = null, object Local = null)
    {
        string file = Xl.Given(Filename) ? Filename.ToString() : FullName;
        if (!System.IO.Path.IsPathRooted(file)) file = System.IO.Path.GetFullPath(file);
        // Only two formats are written here. FileFormat 52 or an .xlsm name gives a macro-enabled
        // package and anything else an .xlsx package, whereas Excel writes CSV, .xls and the other
        // formats it is asked for. Password and the remaining options are ignored, where Excel
        // applies them.
        bool macro = Xl.Given(FileFormat) ? Convert.ToInt32(FileFormat) == 52 : file.EndsWith(".xlsm", StringComparison.OrdinalIgnoreCase);
        XlFile.Save(this, file, macro);
        m_path = System.IO.Path.GetDirectoryName(file); m_name = System.IO.Path.GetFileName(file);
        this.FileFormat = macro ? XlFileFormat.xlOpenXMLWorkbookMacroEnabled : XlFileFormat.xlOpenXMLWorkbook;
        Saved = true;
    }
    public void Save() { SaveAs(FullName, (int)FileFormat); }

    public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null) { CloseCore(SaveChanges, Filename); }

    // BeforeClose (workbook, then application), honouring Cancel; then save if asked and close. False when cancelled.
    internal bool CloseCore(object SaveChanges, object Filename)
    {
        if (Closed) return true;
        if (App.EnableEvents)
        {
            bool cancel = false;
            BeforeClose?.Invoke(ref cancel);
            App.RaiseWorkbookBeforeClose(this, ref cancel);
            if (cancel) return false;
        }
        // With SaveChanges omitted, this stub closes without saving and without asking, whereas
        // Excel prompts when there are unsaved changes. A workbook that was never saved and has no
        // Filename is closed unsaved instead of being given a save dialog.
        if (Xl.Given(SaveChanges) && Convert.ToBoolean(SaveChanges))
        {
            if (Xl.Given(Filename)) SaveAs(Filename);
            else if (m_path != "") Save();
        }
        App.Forget(this);
        return true;
    }

    // Excel's sheet-name rules
    internal void CheckSheetName(string n, WorksheetClass self)
    {
        if (string.IsNullOrEmpty(n) || n.Length > 31 || n.IndexOfAny("[]:*?/\\".ToCharArray()) >= 0 || n.StartsWith("'") || n.EndsWith("'")
            || n.Equals("History", StringComparison.OrdinalIgnoreCase)
            || m_sheets.Any(s => s != self && string.Equals(s.Name, n, StringComparison.OrdinalIgnoreCase)))
            throw Xl.Err("That name is already taken, or is not a valid sheet name: " + n);
    }
    // the name a copied or moved sheet takes: its own if free, else "Name (2)", "Name (3)" ...
    internal string FreeName(string n, WorksheetClass self)
    {
        bool Taken(string x) => m_sheets.Any(s => s != self && string.Equals(s.Name, x, StringComparison.OrdinalIgnoreCase));
        if (!Taken(n)) return n;
        var m = Regex.Match(n, @"^(.*) \((\d+)\)$");
        string b = m.Success ? m.Groups[1].Value : n;
        for (int i = 2; ; i++)
        {
            string suffix = " (" + i + ")";
            string x = (b.Length + suffix.Length > 31 ? b.Substring(0, 31 - suffix.Length) : b) + suffix;
            if (!Taken(x)) return x;
        }
    }
    internal WorksheetClass NewSheet()
    {
        string n;
        do n = "Sheet" + (++SheetCounter); while (m_sheets.Any(s => string.Equals(s.Name, n, StringComparison.OrdinalIgnoreCase)));
        return new WorksheetClass(this, n);
    }
    internal void SetPath(string full) { m_path = System.IO.Path.GetDirectoryName(full); m_name = System.IO.Path.GetFileName(full); }

    // events
    public event WorkbookEvents_BeforeCloseEventHandler BeforeClose;
    public event WorkbookEvents_SheetActivateEventHandler SheetActivate;
    public event WorkbookEvents_SheetChangeEventHandler SheetChange;
    public event WorkbookEvents_SheetSelectionChangeEventHandler SheetSelectionChange;
    public event WorkbookEvents_SheetBeforeDoubleClickEventHandler SheetBeforeDoubleClick;
    public event WorkbookEvents_SheetBeforeRightClickEventHandler SheetBeforeRightClick;
    WorkbookEvents_ActivateEventHandler m_activate;
    event WorkbookEvents_ActivateEventHandler WorkbookEvents_Event.Activate { add { m_activate += value; } remove { m_activate -= value; } }
    internal void RaiseActivate() => m_activate?.Invoke();
    internal void RaiseSheetActivate(WorksheetClass s) => SheetActivate?.Invoke(s);
    internal void RaiseSheetChange(WorksheetClass s, Range t) => SheetChange?.Invoke(s, t);
    internal void RaiseSheetSelectionChange(WorksheetClass s, Range t) => SheetSelectionChange?.Invoke(s, t);
    internal void RaiseSheetBeforeDoubleClick(WorksheetClass s, Range t, ref bool c) => SheetBeforeDoubleClick?.Invoke(s, t, ref c);
    internal void RaiseSheetBeforeRightClick(WorksheetClass s, Range t, ref bool c) => SheetBeforeRightClick?.Invoke(s, t, ref c);

    public override string ToString() => m_name;
}

public class SheetsClass : Sheets
{
    readonly WorkbookClass m_wb;
    internal SheetsClass(WorkbookClass wb) { m_wb = wb; }
    public int Count => m_wb.m_sheets.Count;
    public dynamic this[object Index] => Xl.Pick(m_wb.m_sheets, Index, w => w.Name, s => Xl.Err("Subscript out of range: " + s));
    public dynamic Add(object Before = null, object After = null, object Count = null, object Type = null)
    {
        // Type is ignored, so only worksheets are ever added, unlike Excel, which can also add
        // chart sheets.
        int n = Xl.Given(Count) ? Convert.ToInt32(Count) : 1;
        int pos = Xl.Given(Before) ? m_wb.m_sheets.IndexOf((WorksheetClass)Before)
            : Xl.Given(After) ? m_wb.m_sheets.IndexOf((WorksheetClass)After) + 1
            : Math.Max(0, m_wb.m_sheets.IndexOf(m_wb.ActiveSheetObj));
        WorksheetClass w = null;
        for (int i = 0; i < n; i++) { w = m_wb.NewSheet(); m_wb.m_sheets.Insert(pos + i, w); }
        m_wb.Saved = false;
        m_wb.App.ActivateSheet(w);
        return w;
    }
    // a snapshot: the add-in deletes sheets inside foreach
    public IEnumerator GetEnumerator() => m_wb.m_sheets.ToList().GetEnumerator();
}

public class WorkbooksClass : Workbooks
{
    readonly ApplicationClass m_app;
    internal WorkbooksClass(ApplicationClass app) { m_app = app; }
    public Application Application => m_app;
    public int Count => m_app.Books.Count;
    public Workbook this[object Index] => Xl.Pick(m_app.Books, Index, b => b.Name, s => Xl.Err("Subscript out of range: " + s));

    // Add(): a blank workbook with "Sheet1"; Add(path): an unsaved workbook made from the file (format recognised from its bytes)
    public Workbook Add(object Template = null)
    {
        WorkbookClass wb;
        if (Xl.Given(Template))
        {
            string file = Template.ToString();
            wb = new WorkbookClass(m_app, Regex.Replace(System.IO.Path.GetFileNameWithoutExtension(file), @"\W", "") + (++m_app.BookCounter));
            XlFile.Load(wb, file);
        }
        else
        {
            // Always one sheet here, whatever Excel's setting for the number of sheets in a new
            // workbook.
            wb = m_app.NewBook(null, false);
            var ws = wb.NewSheet();
            wb.m_sheets.Add(ws);
            wb.ActiveSheetObj = ws;
            m_app.Books.Add(wb);
            m_app.ActivateBook(wb);
            return wb;
        }
        return m_app.Adopt(wb);
    }

    public Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null, object Format = null, object Password = null,
        object WriteResPassword = null, object IgnoreReadOnlyRecommended = null, object Origin = null, object Delimiter = null,
        object Editable = null, object Notify = null, object Converter = null, object AddToMru = null, object Local = null, object CorruptLoad = null)
    {
        string full;
        // UpdateLinks, ReadOnly, Password and the other options are ignored here, whereas Excel
        // honours them.
        try { full = System.IO.Path.GetFullPath(Filename); } catch (Exception e) { throw Xl.Err("'" + Filename + "' could not be found. " + e.Message); }
        var open = m_app.Books.FirstOrDefault(b => string.Equals(b.FullName, full, StringComparison.OrdinalIgnoreCase));
        if (open != null) { m_app.ActivateBook(open); return open; }
        var wb = new WorkbookClass(m_app, System.IO.Path.GetFileName(full));
        XlFile.Load(wb, full);
        wb.SetPath(full);
        return m_app.Adopt(wb);
    }

    public IEnumerator GetEnumerator() => m_app.Books.ToList().GetEnumerator();
}
