// Stand-in for Excel's Application: Excel cannot be had here.
// Workbooks, active objects, selection, copy buffer, dialogs, command bars, application events, and the user's actions that raise them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel;
public class ApplicationClass : Application
{
    internal readonly List<WorkbookClass> Books = new List<WorkbookClass>();
    internal int BookCounter;
    internal WorkbookClass ActiveBook;
    internal RangeClass CopyBuffer;
    readonly WindowClass m_window = new WindowClass();

    public ApplicationClass()
    {
        Workbooks = new WorkbooksClass(this);
        CommandBars = new CommandBarsClass();
        Dialogs = new DialogsClass(this);
    }

    // plain state
    public Workbooks Workbooks { get; }
    public CommandBars CommandBars { get; }
    public Dialogs Dialogs { get; }
    public Workbook ActiveWorkbook => ActiveBook;
    public dynamic ActiveSheet => ActiveBook?.ActiveSheetObj;
    public Range ActiveCell { get { var s = ActiveBook?.ActiveSheetObj; return s == null ? null : new RangeClass(s, new[] { s.ActR, s.ActC, s.ActR, s.ActC }); } }
    public dynamic Selection { get { var s = ActiveBook?.ActiveSheetObj; return s == null ? null : s.Sel ?? new RangeClass(s, new[] { s.ActR, s.ActC, s.ActR, s.ActC }); } }
    public Window ActiveWindow => ActiveBook?.Window ?? m_window;
    public bool ScreenUpdating { get; set; } = true;
    public bool DisplayAlerts { get; set; } = true;
    public bool EnableEvents { get; set; } = true;
    public bool EnableAnimations { get; set; } = true;
    public bool CopyObjectsWithCells { get; set; } = true;
    public XlCalculation Calculation { get; set; } = (XlCalculation)(-4105);
    public dynamic StatusBar { get; set; } = false;
    /// <summary>
    /// Always "16.0" in this stub, whereas Excel reports the version that is actually installed.
    /// </summary>
    public string Version => "16.0";
    /// <summary>
    /// Here Hwnd is a fixed number that can be set, unlike Excel, where it is read-only and gives
    /// the real handle of the main window.
    /// </summary>
    public int Hwnd { get; set; } = 0x0001020A;
    public bool Visible { get; set; } = true;
    public bool QuitRequested { get; private set; }
    /// <summary>
    /// Only sets QuitRequested, so every workbook stays open and usable, whereas Excel itself would
    /// close.
    /// </summary>
    public void Quit() { QuitRequested = true; }
    public double InchesToPoints(double Inches) => Inches * 72;
    public List<string> MacroLog { get; } = new List<string>();
    public dynamic ExecuteExcel4Macro(string String)
    {
        MacroLog.Add(String);
        // Nothing is run, unlike Excel, which evaluates the macro: the text is only logged, one
        // request shape is answered with the active window's zoom, and every other request gives
        // true.
        if (String.Replace(" ", "").StartsWith("GET.DOCUMENT(62", StringComparison.OrdinalIgnoreCase)) return Convert.ToDouble(ActiveWindow.Zoom);
        return true;
    }
    // a constant, a cell or a defined name of the active sheet; otherwise Excel's #NAME? error code
    public dynamic Evaluate(object Name)
    {
        string s = Name?.ToString() ?? "";
        var ws = ActiveBook?.ActiveSheetObj;
        object v = ws == null ? null : RangeClass.Eval(ws, s.StartsWith("=") ? s : "=" + s);
        return v ?? -2146826259;
    }
    [IndexerName("International")]
    public dynamic this[object Index = null]
    {
        get
        {
            // Fixed separator strings for three indexes and null for any other, not the regional
            // settings that Excel reads from the system.
            int i = Xl.Given(Index) ? Convert.ToInt32(Index) : 0;
            return i == 5 ? "," : i == 3 ? "." : i == 4 ? "," : (object)null;
        }
    }

    // printing, clipboard
    public List<string> PrintLog { get; } = new List<string>();
    public bool PrintDialogResult { get; set; } = true;
    public bool InsertObjectDialogResult { get; set; }
    public string ClipboardText { get; set; } = "";
    public static bool UseSystemClipboard = true;

    internal void SetCopyBuffer(RangeClass r)
    {
        CopyBuffer = new RangeClass(r.S, (int[])r.A.Clone());
        // Only plain text reaches the system clipboard here, whereas Excel places the copied cells
        // there in several formats.
        ClipboardText = r.ClipText();
        if (UseSystemClipboard) try { System.Windows.Forms.Clipboard.SetText(ClipboardText); } catch (Exception) { }
    }
    internal void PasteBuffer(RangeClass dest, XlPasteType t)
    {
        if (CopyBuffer == null || CopyBuffer.S.Deleted) throw Xl.Err("Paste method of Worksheet class failed");
        RangeClass.CopyCells(CopyBuffer, dest, t);
    }

    // workbooks and activation
    internal WorkbookClass NewBook(string name, bool register = true)
    {
        var wb = new WorkbookClass(this, name ?? "Book" + (++BookCounter));
        if (register) Books.Add(wb);
        return wb;
    }
    internal WorkbookClass Adopt(WorkbookClass wb)
    {
        Books.Add(wb);
        wb.Saved = true;
        if (wb.ActiveSheetObj == null) wb.ActiveSheetObj = wb.m_sheets.FirstOrDefault(s => s.Visible == XlSheetVisibility.xlSheetVisible) ?? wb.m_sheets.FirstOrDefault();
        ActivateBook(wb);
        return wb;
    }
    internal void Forget(WorkbookClass wb)
    {
        wb.Closed = true;
        Books.Remove(wb);
        if (CopyBuffer != null && CopyBuffer.S.Book == wb) CopyBuffer = null;
        if (ActiveBook != wb) return;
        ActiveBook = null;
        if (Books.Count > 0) ActivateBook(Books[Books.Count - 1]);
    }
    internal void ActivateBook(WorkbookClass wb)
    {
        if (ActiveBook == wb) return;
        ActiveBook = wb;
        if (!EnableEvents) return;
        wb.RaiseActivate();
        WorkbookActivate?.Invoke(wb);
    }
    internal void ActivateSheet(WorksheetClass ws)
    {
        ActivateBook(ws.Book);
        if (ws.Book.ActiveSheetObj == ws) return;
        ws.Book.ActiveSheetObj = ws;
        ws.RaiseActivate();
    }
    internal void SelectRange(RangeClass r, bool events)
    {
        ActivateSheet(r.S);
        r.S.SetSelection(r, events);
    }

    // a user's actions (the host and the tests play the user with these)
    // click or drag over cells: activates the sheet if needed, selects, raises SelectionChange (sheet, workbook, application)
    public void UserSelect(Range target) { SelectRange((RangeClass)target, true); }

    // type text into a cell and press Enter: "=..." is a formula, numeric text becomes a number, "" clears; raises Change
    public void UserType(Range cell, string text)
    {
        var r = (RangeClass)cell;
        var m = r.S.MergeAt(r.Row, r.Column);
        int rr = m?[0] ?? r.Row, cc = m?[1] ?? r.Column;
        // Excel refuses a locked cell of a protected sheet
        if (r.S.ProtectContents && Equals(new RangeClass(r.S, new[] { rr, cc, rr, cc }).Locked, true))
            throw Xl.Err("The cell or chart that you are trying to change is on a protected sheet.");
        // Excel refuses a value that the cell's list validation (stop style, the only one here) does not list
        var v = r.S.Get(rr, cc)?.Val;
        if (v != null && v.Type == (int)XlDVType.xlValidateList && text.Length > 0 && !ListItems(r.S, v.Formula1).Contains(text.Trim(), StringComparer.OrdinalIgnoreCase))
            throw Xl.Err(v.ErrorMessage.Length > 0 ? v.ErrorMessage : "This value doesn't match the data validation restrictions defined for this cell.");
        r.SetCell(rr, cc, text);
        r.S.Changed(new RangeClass(r.S, m != null ? (int[])m.Clone() : new[] { rr, cc, rr, cc }));
    }

    // the items of a list validation: its own comma-separated list, or the cells that "=reference" names
    static IEnumerable<string> ListItems(WorksheetClass ws, string formula)
    {
        var a = formula.StartsWith("=") ? ws.FindName(formula.Substring(1))?.A ?? Xl.ParseArea(formula.Substring(1)) : null;
        if (a == null) return formula.Split(',').Select(i => i.Trim());
        return Enumerable.Range(a[0], a[2] - a[0] + 1).SelectMany(row => Enumerable.Range(a[1], a[3] - a[1] + 1).Select(col => Xl.Text(ws.Get(row, col)?.Value)));
    }

    RangeClass Click(Range target, bool keepIfInside)
    {
        var r = (RangeClass)target;
        var m = r.Count == 1 ? r.S.MergeAt(r.Row, r.Column) : null;
        if (m != null) r = new RangeClass(r.S, (int[])m.Clone());
        var sel = r.S.Sel;
        bool same = ActiveBook?.ActiveSheetObj == r.S && sel != null && (keepIfInside ? Xl.Inside(r.A, sel.A) : sel.A.SequenceEqual(r.A));
        if (!same) UserSelect(r);
        return r;
    }
    // double-click a cell: selects it, raises BeforeDoubleClick (sheet, workbook, application); returns Cancel
    public bool UserDoubleClick(Range target) { var r = Click(target, false); return r.S.RaiseDoubleClick(r); }
    // right-click a cell: selects it unless it lies in the selection, raises BeforeRightClick; returns Cancel
    public bool UserRightClick(Range target) { var r = Click(target, true); return r.S.RaiseRightClick(r); }
    // click a sheet tab: activates its workbook if needed, then the sheet (Activate, SheetActivate, SheetActivate)
    public void UserActivate(Worksheet ws) { ActivateSheet((WorksheetClass)ws); }
    // switch to a workbook window: Workbook Activate, Application WorkbookActivate
    public void UserActivate(Workbook wb) { ActivateBook((WorkbookClass)wb); }
    // close a workbook window: BeforeClose (workbook, application), honouring Cancel; true when it closed
    public bool UserCloseWorkbook(Workbook wb) => ((WorkbookClass)wb).CloseCore(false, null);

    // application events
    public event AppEvents_WorkbookActivateEventHandler WorkbookActivate;
    public event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;
    public event AppEvents_SheetActivateEventHandler SheetActivate;
    public event AppEvents_SheetChangeEventHandler SheetChange;
    public event AppEvents_SheetSelectionChangeEventHandler SheetSelectionChange;
    public event AppEvents_SheetBeforeDoubleClickEventHandler SheetBeforeDoubleClick;
    public event AppEvents_SheetBeforeRightClickEventHandler SheetBeforeRightClick;
    internal void RaiseWorkbookBeforeClose(WorkbookClass wb, ref bool c) => WorkbookBeforeClose?.Invoke(wb, ref c);
    internal void RaiseSheetActivate(WorksheetClass s) => SheetActivate?.Invoke(s);
    internal void RaiseSheetChange(WorksheetClass s, Range t) => SheetChange?.Invoke(s, t);
    internal void RaiseSheetSelectionChange(WorksheetClass s, Range t) => SheetSelectionChange?.Invoke(s, t);
    internal void RaiseSheetBeforeDoubleClick(WorksheetClass s, Range t, ref bool c) => SheetBeforeDoubleClick?.Invoke(s, t, ref c);
    internal void RaiseSheetBeforeRightClick(WorksheetClass s, Range t, ref bool c) => SheetBeforeRightClick?.Invoke(s, t, ref c);
}

public class WindowClass : Window
{
    /// <summary>
    /// Does nothing and gives true, whereas Excel brings the window to the front.
    /// </summary>
    public dynamic Activate() => true;
    public XlWindowState WindowState { get; set; } = XlWindowState.xlNormal;
    public dynamic Zoom { get; set; } = 100.0;
}

public class DialogsClass : Dialogs
{
    readonly ApplicationClass m_app;
    internal DialogsClass(ApplicationClass app) { m_app = app; }
    public Dialog this[XlBuiltInDialog Index] => new DialogClass(m_app, Index);
}

// Show records what it was asked (PrintLog) and gives the configured answer
public class DialogClass : Dialog
{
    readonly ApplicationClass m_app; readonly XlBuiltInDialog m_kind;
    internal DialogClass(ApplicationClass app, XlBuiltInDialog kind) { m_app = app; m_kind = kind; }
    public bool Show(object Arg1 = null, object Arg2 = null, object Arg3 = null, object Arg4 = null, object Arg5 = null, object Arg6 = null, object Arg7 = null,
        object Arg8 = null, object Arg9 = null, object Arg10 = null, object Arg11 = null, object Arg12 = null, object Arg13 = null, object Arg14 = null,
        object Arg15 = null, object Arg16 = null, object Arg17 = null, object Arg18 = null, object Arg19 = null, object Arg20 = null, object Arg21 = null,
        object Arg22 = null, object Arg23 = null, object Arg24 = null, object Arg25 = null, object Arg26 = null, object Arg27 = null, object Arg28 = null,
        object Arg29 = null, object Arg30 = null)
    {
        // Any dialog other than Print shows nothing and returns InsertObjectDialogResult, whatever
        // its kind, whereas Excel shows the requested dialog and returns the user's answer.
        if (m_kind != XlBuiltInDialog.xlDialogPrint) return m_app.InsertObjectDialogResult;
        var args = new[] { Arg1, Arg2, Arg3, Arg4, Arg5, Arg6, Arg7, Arg8, Arg9, Arg10, Arg11, Arg12, Arg13, Arg14, Arg15, Arg16, Arg17, Arg18, Arg19,
            Arg20, Arg21, Arg22, Arg23, Arg24, Arg25, Arg26, Arg27, Arg28, Arg29, Arg30 };
        var wb = m_app.ActiveBook;
        var sheets = wb == null ? new List<WorksheetClass>() : wb.m_sheets.Where(s => s.Visible == XlSheetVisibility.xlSheetVisible).ToList();
        string given = string.Join(" ", args.Select((a, i) => Xl.Given(a) ? "arg" + (i + 1) + "=" + a : null).Where(s => s != null));
        m_app.PrintLog.Add("print " + (wb?.Name ?? "-") + ": sheets [" + string.Join(", ", sheets.Select(s => s.Name)) + "]; " + given
            + (sheets.Count > 0 ? "; page setup " + sheets[0].PageSetup : "") + (m_app.PrintDialogResult ? "; printed" : "; cancelled"));
        return m_app.PrintDialogResult;
    }
}
