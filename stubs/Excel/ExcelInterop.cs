// Stand-in for the Excel interop types (Microsoft.Office.Interop.Excel): Excel cannot be had here.
// Interfaces as in the PIA; the in-memory implementation lives beside them.
//    must be written (event subscriptions, RightClickMenu.AddCustomButton).
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    using Microsoft.Office.Core;

    // =====================================================================================
    // enums
    // =====================================================================================
    public enum XlApplicationInternational { xlListSeparator = 5 }
    public enum XlBorderWeight { xlThin = 2 }
    public enum XlBordersIndex { xlEdgeTop = 8, xlEdgeBottom = 9, xlEdgeRight = 10 }
    public enum XlBuiltInDialog { xlDialogPrint = 8, xlDialogInsertObject = 259 }
    public enum XlCalculation { xlCalculationManual = -4135 }
    public enum XlColorIndex { xlColorIndexNone = -4142 }
    public enum XlDVAlertStyle { xlValidAlertStop = 1 }
    public enum XlDVType { xlValidateList = 3 }
    public enum XlFileFormat { xlOpenXMLWorkbookMacroEnabled = 52 }
    public enum XlFindLookIn { xlFormulas = -4123 }
    public enum XlFormatConditionOperator { xlEqual = 3 }
    public enum XlHAlign { xlHAlignLeft = -4131, xlHAlignCenter = -4108, xlHAlignRight = -4152 }
    public enum XlInsertShiftDirection { xlShiftDown = -4121, xlShiftToRight = -4161 }
    public enum XlLineStyle { xlContinuous = 1, xlDash = -4115, xlLineStyleNone = -4142 }
    public enum XlLookAt { xlPart = 2 }
    public enum XlOLEVerb { xlVerbPrimary = 1, xlVerbOpen = 2 }
    public enum XlPageBreak { xlPageBreakAutomatic = -4105 }
    public enum XlPageOrientation { xlPortrait = 1, xlLandscape = 2 }
    public enum XlPaperSize { xlPaperLetter = 1, xlPaperTabloid = 3, xlPaperA4 = 9, xlPaper11x17 = 17 }
    public enum XlPasteSpecialOperation { xlPasteSpecialOperationNone = -4142 }
    public enum XlPasteType { xlPasteAll = -4104, xlPasteColumnWidths = 8 }   // xlPasteAll: default of PasteSpecial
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

    // =====================================================================================
    // accessor interfaces for COM indexed properties read with C# 4 indexed-property syntax
    // =====================================================================================
    // ws.Range[cell1, cell2] / ws.Range["A1:B2"] / ws.Range[definedName] / ws.Range[coord, Type.Missing]
    public interface RangeIndexer
    {
        Range this[object Cell1, [Optional] object Cell2] { get; }
    }

    // range.Address[Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing]
    public interface AddressIndexer
    {
        string this[[Optional] object RowAbsolute, [Optional] object ColumnAbsolute, [Optional, DefaultParameterValue(XlReferenceStyle.xlA1)] XlReferenceStyle ReferenceStyle, [Optional] object External, [Optional] object RelativeTo] { get; }
    }

    // =====================================================================================
    // Application
    // =====================================================================================
    public interface _Application
    {
        Workbooks Workbooks { get; }
        Workbook ActiveWorkbook { get; }
        dynamic ActiveSheet { get; }
        Range ActiveCell { get; }
        dynamic Selection { get; }                       // code: `Selection as Range`, `(Range)Selection`, `Selection.Copy()`
        Window ActiveWindow { get; }
        Dialogs Dialogs { get; }
        CommandBars CommandBars { get; }
        bool ScreenUpdating { get; set; }
        bool DisplayAlerts { get; set; }
        bool EnableEvents { get; set; }
        bool EnableAnimations { get; set; }
        bool CopyObjectsWithCells { get; set; }
        XlCalculation Calculation { get; set; }
        string Version { get; }                          // "16.0" etc.; used for a registry key and Excel-2003 checks
        int Hwnd { get; }
        double InchesToPoints(double Inches);
        dynamic ExecuteExcel4Macro(string String);       // "PAGE.SETUP(...)", "GET.DOCUMENT(62)" (zoom, cast to int)
        dynamic Evaluate(object Name);
        // ValueArea.cs: (string)m_range.Application[XlApplicationInternational.xlListSeparator]  (PIA: International[...])
        [IndexerName("International")]
        dynamic this[[Optional] object Index] { get; }
        void Quit();
    }

    public interface Application : _Application, AppEvents_Event
    {
    }

    public interface Window
    {
        dynamic Activate();
        XlWindowState WindowState { get; set; }
        dynamic Zoom { get; set; }                       // read as double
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

    // =====================================================================================
    // Workbooks / Workbook / Sheets
    // =====================================================================================
    public interface Workbooks : IEnumerable                // foreach (Workbook b in app.Workbooks)
    {
        Application Application { get; }
        int Count { get; }
        Workbook this[object Index] { get; }
        Workbook Add([Optional] object Template);            // Add(templatePath), Add()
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
        dynamic CustomDocumentProperties { get; }           // really a Microsoft.Office.Core.DocumentProperties
        void Activate();
        void Close([Optional] object SaveChanges, [Optional] object Filename, [Optional] object RouteWorkbook);
        void SaveAs([Optional] object Filename, [Optional] object FileFormat, [Optional] object Password, [Optional] object WriteResPassword,
            [Optional] object ReadOnlyRecommended, [Optional] object CreateBackup,
            [Optional, DefaultParameterValue(XlSaveAsAccessMode.xlNoChange)] XlSaveAsAccessMode AccessMode,
            [Optional] object ConflictResolution, [Optional] object AddToMru, [Optional] object TextCodepage, [Optional] object TextVisualLayout, [Optional] object Local);
        void Protect([Optional] object Password, [Optional] object Structure, [Optional] object Windows);
        void Unprotect([Optional] object Password);
    }

    public interface Workbook : _Workbook, WorkbookEvents_Event
    {
    }

    public interface Sheets : IEnumerable                  // foreach (var o in wb.Worksheets)
    {
        int Count { get; }
        dynamic this[object Index] { get; }                 // 1-based int or sheet name
        dynamic Add([Optional] object Before, [Optional] object After, [Optional] object Count, [Optional] object Type);   // Add(After: ...)
    }

    // =====================================================================================
    // Worksheet
    // =====================================================================================
    public interface _Worksheet
    {
        Application Application { get; }
        dynamic Parent { get; }                              // the Workbook
        string Name { get; set; }
        int Index { get; }
        XlSheetType Type { get; }
        XlSheetVisibility Visible { get; set; }
        dynamic Next { get; }
        dynamic Previous { get; }
        Range Cells { get; }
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
        dynamic OLEObjects([Optional] object Index);         // no argument => the OLEObjects collection
        dynamic TextBoxes([Optional] object Index);          // Missing => the TextBoxes collection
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

    // =====================================================================================
    // Range
    // =====================================================================================
    public interface Range : IEnumerable                   // foreach (Range r in range.Dependents)
    {
        Application Application { get; }
        Worksheet Worksheet { get; }
        dynamic this[object RowIndex, [Optional] object ColumnIndex] { get; set; }   // Cells[r, c], Rows[i, Type.Missing]
        dynamic get__Default([Optional] object RowIndex, [Optional] object ColumnIndex); // AreaBase.cs: m_range.Cells.get__Default(1, 1)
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
        dynamic MergeCells { get; set; }                    // used as bool: `if (range.MergeCells)`
        dynamic Locked { get; set; }
        dynamic WrapText { get; set; }
        dynamic HorizontalAlignment { get; set; }
        dynamic VerticalAlignment { get; set; }
        dynamic Left { get; }                               // points, used as double
        dynamic Top { get; }
        dynamic Width { get; }
        dynamic Height { get; }
        dynamic RowHeight { get; set; }                     // DBNull when rows differ (PageFormatter checks DBNull.Value.Equals)
        dynamic ColumnWidth { get; set; }
        dynamic UseStandardHeight { get; set; }             // read through ExcelBandage.BandagedRange (PageFormatter.cs)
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
    }

    public interface Areas : IEnumerable            // foreach (Range area in selection.Areas)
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
    }

    // =====================================================================================
    // printing
    // =====================================================================================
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
        dynamic Zoom { get; set; }                  // set to (object)false
        dynamic FitToPagesTall { get; set; }
        dynamic FitToPagesWide { get; set; }
        string CenterHeader { get; set; }
        Graphic CenterHeaderPicture { get; }
    }

    public interface Graphic
    {
        string Filename { get; set; }
    }

    public interface HPageBreaks : IEnumerable      // foreach (HPageBreak b in ws.HPageBreaks)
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

    // =====================================================================================
    // worksheet custom properties (template page ids, repeat ranges ...)
    // =====================================================================================
    public interface CustomProperties : IEnumerable // foreach (CustomProperty p in ws.CustomProperties)
    {
        CustomProperty Add(string Name, object Value);
    }

    public interface CustomProperty
    {
        string Name { get; }
        dynamic Value { get; set; }
    }

    // =====================================================================================
    // drawing objects: pictures (Shapes), embedded OLE objects, text boxes
    // =====================================================================================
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
        ControlFormat ControlFormat { get; }
        void Delete();
    }

    public interface ControlFormat
    {
        bool PrintObject { get; set; }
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
        dynamic Object { get; }                  // handed to ExcelBandageBase.Unwrap and cast to IPersistStorage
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

    // =====================================================================================
    // events — no `+=` exists in the present source; the handlers below exist and the
    // subscriptions are [needed by missing code] (see excel.md section 3)
    // =====================================================================================
    public delegate void AppEvents_WorkbookActivateEventHandler(Workbook Wb);        // Datasheet.ApplicationWorkbookActivateHandler
    public delegate void WorkbookEvents_BeforeCloseEventHandler(ref bool Cancel);     // Datasheet.Workbook_BeforeClose
    public delegate void WorkbookEvents_SheetActivateEventHandler(object Sh);         // Datasheet.SheetActivateEventHandler
    public delegate void DocEvents_BeforeDoubleClickEventHandler(Range Target, ref bool Cancel); // Page.BeforeDoubleClickEventHandler
    public delegate void DocEvents_SelectionChangeEventHandler(Range Target);         // Page.SelectionChangeEventHandler
    public delegate void DocEvents_ChangeEventHandler(Range Target);                  // Page.ValueChangeHandler

    public interface AppEvents_Event
    {
        event AppEvents_WorkbookActivateEventHandler WorkbookActivate;
    }

    public interface WorkbookEvents_Event
    {
        event WorkbookEvents_BeforeCloseEventHandler BeforeClose;
        event WorkbookEvents_SheetActivateEventHandler SheetActivate;
    }

    public interface DocEvents_Event
    {
        event DocEvents_BeforeDoubleClickEventHandler BeforeDoubleClick;
        event DocEvents_SelectionChangeEventHandler SelectionChange;
        event DocEvents_ChangeEventHandler Change;
    }
}
