// Stand-in for the Excel interop types (Microsoft.Office.Interop.Excel): Excel cannot be had here.
// Interfaces as in the PIA; the in-memory implementation lives beside them.
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel;
using Microsoft.Office.Core;
// enums
public enum XlApplicationInternational { xlListSeparator = 5 }
public enum XlBorderWeight { xlThin = 2 }
public enum XlBordersIndex { xlEdgeTop = 8, xlEdgeBottom = 9, xlEdgeRight = 10 }
public enum XlBuiltInDialog { xlDialogPrint = 8, xlDialogInsertObject = 259 }
public enum XlCalculation { xlCalculationManual = -4135 }
public enum XlColorIndex { xlColorIndexNone = -4142 }
public enum XlDVAlertStyle { xlValidAlertStop = 1 }
public enum XlDVType { xlValidateList = 3 }
public enum XlFileFormat { xlOpenXMLWorkbook = 51, xlOpenXMLWorkbookMacroEnabled = 52 }
public enum XlFindLookIn { xlFormulas = -4123 }
public enum XlFormatConditionOperator { xlEqual = 3 }
public enum XlHAlign { xlHAlignLeft = -4131, xlHAlignCenter = -4108, xlHAlignRight = -4152 }
public enum XlInsertShiftDirection { xlShiftDown = -4121, xlShiftToRight = -4161 }
public enum XlDeleteShiftDirection { xlShiftToLeft = -4159, xlShiftUp = -4162 }
public enum XlLineStyle { xlContinuous = 1, xlDash = -4115, xlLineStyleNone = -4142 }
public enum XlLookAt { xlPart = 2 }
public enum XlOLEVerb { xlVerbPrimary = 1, xlVerbOpen = 2 }
public enum XlPageBreak { xlPageBreakAutomatic = -4105 }
public enum XlPageOrientation { xlPortrait = 1, xlLandscape = 2 }
public enum XlPaperSize { xlPaperLetter = 1, xlPaperTabloid = 3, xlPaperA4 = 9, xlPaper11x17 = 17 }
public enum XlPasteSpecialOperation { xlPasteSpecialOperationNone = -4142 }
public enum XlPasteType { xlPasteAll = -4104, xlPasteColumnWidths = 8, xlPasteValues = -4163, xlPasteFormats = -4122 }
public enum XlPattern { xlPatternSolid = 1 }
public enum XlPlacement { xlMoveAndSize = 1 }
public enum XlReferenceStyle { xlA1 = 1, xlR1C1 = -4150 }
public enum XlSaveAsAccessMode { xlNoChange = 1 }
public enum XlSearchDirection { xlNext = 1 }
public enum XlSearchOrder { xlByRows = 1 }
public enum XlSheetType { xlWorksheet = -4167 }
public enum XlSheetVisibility { xlSheetVisible = -1, xlSheetVeryHidden = 2 }
public enum XlUnderlineStyle { xlUnderlineStyleNone = -4142, xlUnderlineStyleSingle = 2 }
public enum XlVAlign { xlVAlignTop = -4160, xlVAlignCenter = -4108, xlVAlignBottom = -4107 }
public enum XlWindowState { xlMinimized = -4140, xlNormal = -4143 }
// accessor interfaces for COM indexed properties read with C# 4 indexed-property syntax
public interface RangeIndexer
{
    Range this[object Cell1, [Optional] object Cell2] { get; }
}

public interface AddressIndexer
{
    string this[[Optional] object RowAbsolute, [Optional] object ColumnAbsolute, [Optional, DefaultParameterValue(XlReferenceStyle.xlA1)] XlReferenceStyle ReferenceStyle, [Optional] object External, [Optional] object RelativeTo] { get; }
}

public interface OffsetIndexer
{
    Range this[[Optional] object RowOffset, [Optional] object ColumnOffset] { get; }
}
// Application
public interface _Application
{
    Workbooks Workbooks { get; }
    Workbook ActiveWorkbook { get; }
    dynamic ActiveSheet { get; }
    Range ActiveCell { get; }
    dynamic Selection { get; }
    Window ActiveWindow { get; }
    Dialogs Dialogs { get; }
    CommandBars CommandBars { get; }
    bool ScreenUpdating { get; set; }
    bool DisplayAlerts { get; set; }
    bool EnableEvents { get; set; }
    bool EnableAnimations { get; set; }
    bool CopyObjectsWithCells { get; set; }
    XlCalculation Calculation { get; set; }
    string Version { get; }
    int Hwnd { get; }
    double InchesToPoints(double Inches);
    dynamic ExecuteExcel4Macro(string String);
    dynamic Evaluate(object Name);
    /// <summary>
    /// Read here as app[Index]. In the PIA this is the indexed property International, read as
    /// app.International[Index], and that form does not compile against this stub.
    /// </summary>
    [IndexerName("International")]
    dynamic this[[Optional] object Index] { get; }
    void Quit();
    dynamic StatusBar { get; set; }
}

public interface Application : _Application, AppEvents_Event
{
}

public interface Window
{
    dynamic Activate();
    XlWindowState WindowState { get; set; }
    dynamic Zoom { get; set; }
}

public interface Dialogs
{
    Dialog this[XlBuiltInDialog Index] { get; }
}

public interface Dialog
{
    bool Show([Optional] object Arg1, [Optional] object Arg2, [Optional] object Arg3, [Optional] object Arg4, [Optional] object Arg5,
        [Optional] object Arg6, [Optional] object Arg7, [Optional] object Arg8, [Optional] object Arg9, [Optional] object Arg10,
        [Optional] object Arg11, [Optional] object Arg12, [Optional] object Arg13, [Optional] object Arg14, [Optional] object Arg15,
        [Optional] object Arg16, [Optional] object Arg17, [Optional] object Arg18, [Optional] object Arg19, [Optional] object Arg20,
        [Optional] object Arg21, [Optional] object Arg22, [Optional] object Arg23, [Optional] object Arg24, [Optional] object Arg25,
        [Optional] object Arg26, [Optional] object Arg27, [Optional] object Arg28, [Optional] object Arg29, [Optional] object Arg30);
}
// Workbooks / Workbook / Sheets
public interface Workbooks : IEnumerable
{
    Application Application { get; }
    int Count { get; }
    Workbook this[object Index] { get; }
    Workbook Add([Optional] object Template);
    Workbook Open(string Filename, [Optional] object UpdateLinks, [Optional] object ReadOnly, [Optional] object Format, [Optional] object Password,
        [Optional] object WriteResPassword, [Optional] object IgnoreReadOnlyRecommended, [Optional] object Origin, [Optional] object Delimiter,
        [Optional] object Editable, [Optional] object Notify, [Optional] object Converter, [Optional] object AddToMru, [Optional] object Local,
        [Optional] object CorruptLoad);
}

public interface _Workbook
{
    Application Application { get; }
    Sheets Worksheets { get; }
    dynamic ActiveSheet { get; }
    string Name { get; }
    string Path { get; }
    string FullName { get; }
    bool Saved { get; set; }
    bool ProtectStructure { get; }
    dynamic CustomDocumentProperties { get; }
    void Activate();
    void Close([Optional] object SaveChanges, [Optional] object Filename, [Optional] object RouteWorkbook);
    void SaveAs([Optional] object Filename, [Optional] object FileFormat, [Optional] object Password, [Optional] object WriteResPassword,
        [Optional] object ReadOnlyRecommended, [Optional] object CreateBackup,
        [Optional, DefaultParameterValue(XlSaveAsAccessMode.xlNoChange)] XlSaveAsAccessMode AccessMode,
        [Optional] object ConflictResolution, [Optional] object AddToMru, [Optional] object TextCodepage, [Optional] object TextVisualLayout, [Optional] object Local);
    void Protect([Optional] object Password, [Optional] object Structure, [Optional] object Windows);
    void Unprotect([Optional] object Password);
    void Save();
}

public interface Workbook : _Workbook, WorkbookEvents_Event
{
}

public interface Sheets : IEnumerable
{
    int Count { get; }
    dynamic this[object Index] { get; }
    dynamic Add([Optional] object Before, [Optional] object After, [Optional] object Count, [Optional] object Type);
}
// Worksheet
public interface _Worksheet
{
    Application Application { get; }
    dynamic Parent { get; }
    string Name { get; set; }
    int Index { get; }
    XlSheetType Type { get; }
    XlSheetVisibility Visible { get; set; }
    dynamic Next { get; }
    dynamic Previous { get; }
    Range Cells { get; }
    Range Rows { get; }
    Range Columns { get; }
    /// <summary>
    /// Here Range is an object with an indexer, so ws.Range[...] returns a RangeIndexer that can be
    /// kept. In the PIA, Range is a COM indexed property and gives no object of its own.
    /// </summary>
    RangeIndexer Range { get; }
    Range get_Range(object Cell1, [Optional] object Cell2);
    Range UsedRange { get; }
    Shapes Shapes { get; }
    PageSetup PageSetup { get; }
    HPageBreaks HPageBreaks { get; }
    VPageBreaks VPageBreaks { get; }
    CustomProperties CustomProperties { get; }
    bool ProtectContents { get; }
    void Activate();
    void Copy([Optional] object Before, [Optional] object After);
    void Move([Optional] object Before, [Optional] object After);
    void Delete();
    void Paste([Optional] object Destination, [Optional] object Link);
    dynamic OLEObjects([Optional] object Index);
    dynamic TextBoxes([Optional] object Index);
    void SetBackgroundPicture(string Filename);
    void Protect([Optional] object Password, [Optional] object DrawingObjects, [Optional] object Contents, [Optional] object Scenarios,
        [Optional] object UserInterfaceOnly, [Optional] object AllowFormattingCells, [Optional] object AllowFormattingColumns,
        [Optional] object AllowFormattingRows, [Optional] object AllowInsertingColumns, [Optional] object AllowInsertingRows,
        [Optional] object AllowInsertingHyperlinks, [Optional] object AllowDeletingColumns, [Optional] object AllowDeletingRows,
        [Optional] object AllowSorting, [Optional] object AllowFiltering, [Optional] object AllowUsingPivotTables);
    void Unprotect([Optional] object Password);
}

public interface Worksheet : _Worksheet, DocEvents_Event
{
}
// Range
public interface Range : IEnumerable
{
    Application Application { get; }
    Worksheet Worksheet { get; }
    dynamic this[object RowIndex, [Optional] object ColumnIndex] { get; set; }
    dynamic get__Default([Optional] object RowIndex, [Optional] object ColumnIndex);
    Range Cells { get; }
    Range Rows { get; }
    Range Columns { get; }
    Range EntireRow { get; }
    Range EntireColumn { get; }
    Range MergeArea { get; }
    Range Dependents { get; }
    Areas Areas { get; }
    int Row { get; }
    int Column { get; }
    int Count { get; }
    dynamic Value2 { get; set; }
    dynamic Formula { get; set; }
    dynamic HasFormula { get; }
    dynamic NumberFormat { get; set; }
    dynamic Name { get; set; }
    dynamic MergeCells { get; set; }
    dynamic Locked { get; set; }
    dynamic WrapText { get; set; }
    dynamic HorizontalAlignment { get; set; }
    dynamic VerticalAlignment { get; set; }
    dynamic Left { get; }
    dynamic Top { get; }
    dynamic Width { get; }
    dynamic Height { get; }
    dynamic RowHeight { get; set; }
    dynamic ColumnWidth { get; set; }
    dynamic UseStandardHeight { get; set; }
    Font Font { get; }
    Interior Interior { get; }
    Borders Borders { get; }
    Validation Validation { get; }
    Characters Characters { get; }
    Characters get_Characters([Optional] object Start, [Optional] object Length);
    AddressIndexer Address { get; }
    string get_Address([Optional] object RowAbsolute, [Optional] object ColumnAbsolute,
        [Optional, DefaultParameterValue(XlReferenceStyle.xlA1)] XlReferenceStyle ReferenceStyle, [Optional] object External, [Optional] object RelativeTo);
    string get_AddressLocal([Optional] object RowAbsolute, [Optional] object ColumnAbsolute,
        [Optional, DefaultParameterValue(XlReferenceStyle.xlA1)] XlReferenceStyle ReferenceStyle, [Optional] object External, [Optional] object RelativeTo);
    Range Find(object What, [Optional] object After, [Optional] object LookIn, [Optional] object LookAt, [Optional] object SearchOrder,
        [Optional, DefaultParameterValue(XlSearchDirection.xlNext)] XlSearchDirection SearchDirection,
        [Optional] object MatchCase, [Optional] object MatchByte, [Optional] object SearchFormat);
    dynamic Insert([Optional] object Shift, [Optional] object CopyOrigin);
    dynamic Copy([Optional] object Destination);
    dynamic PasteSpecial([Optional, DefaultParameterValue(XlPasteType.xlPasteAll)] XlPasteType Paste,
        [Optional, DefaultParameterValue(XlPasteSpecialOperation.xlPasteSpecialOperationNone)] XlPasteSpecialOperation Operation,
        [Optional] object SkipBlanks, [Optional] object Transpose);
    dynamic Select();
    dynamic AutoFit();
    OffsetIndexer Offset { get; }
    Range get_Offset([Optional] object RowOffset, [Optional] object ColumnOffset);
    void Merge([Optional] object Across);
    void UnMerge();
    dynamic Delete([Optional] object Shift);
    dynamic Text { get; }
}

/// <summary>
/// Unlike the PIA's Areas, this interface has no Item indexer, so areas can only be enumerated
/// through it.
/// </summary>
public interface Areas : IEnumerable
{
    int Count { get; }
}

public interface Borders
{
    Border this[XlBordersIndex Index] { get; }
}

public interface Border
{
    dynamic Color { get; set; }
    dynamic LineStyle { get; set; }
    dynamic Weight { get; set; }
}

public interface Font
{
    dynamic Bold { get; set; }
    dynamic Italic { get; set; }
    dynamic Underline { get; set; }
    dynamic Strikethrough { get; set; }
    dynamic Size { get; set; }
    dynamic Name { get; set; }
    dynamic Color { get; set; }
    dynamic ColorIndex { get; set; }
}

public interface Interior
{
    dynamic Color { get; set; }
    dynamic ColorIndex { get; set; }
    dynamic Pattern { get; set; }
    dynamic PatternColor { get; set; }
}

public interface Characters
{
    Font Font { get; }
}

public interface Validation
{
    void Add(XlDVType Type, [Optional] object AlertStyle, [Optional] object Operator, [Optional] object Formula1, [Optional] object Formula2);
    void Delete();
    string ErrorMessage { get; set; }
    bool InCellDropdown { get; set; }
    string Formula1 { get; }
    int Type { get; }
}
// printing
public interface PageSetup
{
    double TopMargin { get; set; }
    double BottomMargin { get; set; }
    double LeftMargin { get; set; }
    double RightMargin { get; set; }
    bool BlackAndWhite { get; set; }
    XlPaperSize PaperSize { get; set; }
    XlPageOrientation Orientation { get; set; }
    bool CenterHorizontally { get; set; }
    bool CenterVertically { get; set; }
    bool PrintGridlines { get; set; }
    dynamic Zoom { get; set; }
    dynamic FitToPagesTall { get; set; }
    dynamic FitToPagesWide { get; set; }
    string CenterHeader { get; set; }
    Graphic CenterHeaderPicture { get; }
}

public interface Graphic
{
    string Filename { get; set; }
}

/// <summary>
/// These give only enumeration. The PIA's page break collections also have Count, Item and Add.
/// </summary>
public interface HPageBreaks : IEnumerable
{
}

public interface VPageBreaks : IEnumerable
{
}

public interface HPageBreak
{
    XlPageBreak Type { get; }
    void Delete();
}

public interface VPageBreak
{
    XlPageBreak Type { get; }
    void Delete();
}
// worksheet custom properties (template page ids, repeat ranges ...)
public interface CustomProperties : IEnumerable
{
    CustomProperty Add(string Name, object Value);
    int Count { get; }
    CustomProperty this[object Index] { get; }
}

public interface CustomProperty
{
    string Name { get; }
    dynamic Value { get; set; }
    void Delete();
}
// drawing objects: pictures (Shapes), embedded OLE objects, text boxes
public interface Shapes
{
    int Count { get; }
    Shape Item(object Index);
    Shape AddPicture(string Filename, MsoTriState LinkToFile, MsoTriState SaveWithDocument, float Left, float Top, float Width, float Height);
}

public interface Shape
{
    string Name { get; set; }
    float Left { get; set; }
    float Top { get; set; }
    float Width { get; set; }
    float Height { get; set; }
    MsoTriState LockAspectRatio { get; set; }
    XlPlacement Placement { get; set; }
    bool Locked { get; set; }
    dynamic DrawingObject { get; }
    void Delete();
}

public interface ShapeRange
{
    MsoTriState LockAspectRatio { get; set; }
    LineFormat Line { get; }
    FillFormat Fill { get; }
    TextFrame TextFrame { get; }
}

public interface LineFormat
{
    MsoTriState Visible { get; set; }
}

public interface FillFormat
{
    MsoTriState Visible { get; set; }
}

public interface TextFrame
{
    float MarginBottom { get; set; }
    float MarginLeft { get; set; }
    float MarginRight { get; set; }
    float MarginTop { get; set; }
}

public interface OLEObjects
{
    int Count { get; }
    dynamic Item(object Index);
    OLEObject Add([Optional] object ClassType, [Optional] object Filename, [Optional] object Link, [Optional] object DisplayAsIcon,
        [Optional] object IconFileName, [Optional] object IconIndex, [Optional] object IconLabel, [Optional] object Left,
        [Optional] object Top, [Optional] object Width, [Optional] object Height);
}

public interface _OLEObject
{
    string progID { get; }
    dynamic Object { get; }
    double Left { get; set; }
    double Top { get; set; }
    double Width { get; set; }
    double Height { get; set; }
    bool Locked { get; set; }
    Border Border { get; }
    ShapeRange ShapeRange { get; }
    dynamic Delete();
    dynamic BringToFront();
    dynamic Verb([Optional] object Verb);
}

public interface OLEObject : _OLEObject
{
}

public interface TextBoxes
{
    int Count { get; }
    dynamic Item(object Index);
    TextBox Add(double Left, double Top, double Width, double Height);
}

public interface TextBox
{
    string Text { get; set; }
    bool Visible { get; set; }
    bool AutoSize { get; set; }
    bool Locked { get; set; }
    bool LockedText { get; set; }
    double Left { get; set; }
    double Top { get; set; }
    double Width { get; set; }
    double Height { get; set; }
    Font Font { get; }
    ShapeRange ShapeRange { get; }
    Characters Characters([Optional] object Start, [Optional] object Length);
    dynamic Delete();
    dynamic BringToFront();
    dynamic Select([Optional] object Replace);
}
// events
public delegate void AppEvents_WorkbookActivateEventHandler(Workbook Wb);
public delegate void WorkbookEvents_BeforeCloseEventHandler(ref bool Cancel);
public delegate void WorkbookEvents_SheetActivateEventHandler(object Sh);
public delegate void DocEvents_BeforeDoubleClickEventHandler(Range Target, ref bool Cancel);
public delegate void DocEvents_SelectionChangeEventHandler(Range Target);
public delegate void DocEvents_ChangeEventHandler(Range Target);
public delegate void DocEvents_BeforeRightClickEventHandler(Range Target, ref bool Cancel);
public delegate void DocEvents_ActivateEventHandler();
public delegate void WorkbookEvents_ActivateEventHandler();
public delegate void WorkbookEvents_SheetChangeEventHandler(object Sh, Range Target);
public delegate void WorkbookEvents_SheetSelectionChangeEventHandler(object Sh, Range Target);
public delegate void WorkbookEvents_SheetBeforeDoubleClickEventHandler(object Sh, Range Target, ref bool Cancel);
public delegate void WorkbookEvents_SheetBeforeRightClickEventHandler(object Sh, Range Target, ref bool Cancel);
public delegate void AppEvents_SheetActivateEventHandler(object Sh);
public delegate void AppEvents_SheetChangeEventHandler(object Sh, Range Target);
public delegate void AppEvents_SheetSelectionChangeEventHandler(object Sh, Range Target);
public delegate void AppEvents_SheetBeforeDoubleClickEventHandler(object Sh, Range Target, ref bool Cancel);
public delegate void AppEvents_SheetBeforeRightClickEventHandler(object Sh, Range Target, ref bool Cancel);
public delegate void AppEvents_WorkbookBeforeCloseEventHandler(Workbook Wb, ref bool Cancel);

public interface AppEvents_Event
{
    event AppEvents_WorkbookActivateEventHandler WorkbookActivate;
    event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;
    event AppEvents_SheetActivateEventHandler SheetActivate;
    event AppEvents_SheetChangeEventHandler SheetChange;
    event AppEvents_SheetSelectionChangeEventHandler SheetSelectionChange;
    event AppEvents_SheetBeforeDoubleClickEventHandler SheetBeforeDoubleClick;
    event AppEvents_SheetBeforeRightClickEventHandler SheetBeforeRightClick;
}

public interface WorkbookEvents_Event
{
    event WorkbookEvents_BeforeCloseEventHandler BeforeClose;
    event WorkbookEvents_SheetActivateEventHandler SheetActivate;
    event WorkbookEvents_ActivateEventHandler Activate;
    event WorkbookEvents_SheetChangeEventHandler SheetChange;
    event WorkbookEvents_SheetSelectionChangeEventHandler SheetSelectionChange;
    event WorkbookEvents_SheetBeforeDoubleClickEventHandler SheetBeforeDoubleClick;
    event WorkbookEvents_SheetBeforeRightClickEventHandler SheetBeforeRightClick;
}

public interface DocEvents_Event
{
    event DocEvents_BeforeDoubleClickEventHandler BeforeDoubleClick;
    event DocEvents_SelectionChangeEventHandler SelectionChange;
    event DocEvents_ChangeEventHandler Change;
    event DocEvents_BeforeRightClickEventHandler BeforeRightClick;
    event DocEvents_ActivateEventHandler Activate;
}
