/*
 * Prints one or more datasheets by building a temporary workbook from them and passing it to
 * Excel's built-in print dialog. Print asks for options first and stops if none are returned.
 * Otherwise it builds the workbook through the formatter, applies page setup to every sheet and
 * shows the dialog. A finally block then closes the workbook and restores the ScreenUpdating and
 * DisplayAlerts values saved at the start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Excel = Microsoft.Office.Interop.Excel;

namespace LorriNor.DatasheetPrinter
{
    static class DSPrinter
    {
        private static void PageSetup(PrePrintOptions options, Excel.Workbook workbook)
        {
            ((Excel.Worksheet)workbook.Worksheets[1]).Activate();
            // The first sheet is activated, then the same settings are applied to every sheet in
            // the loop below.
            var app = workbook.Application;

            foreach (var worksheetObject in workbook.Worksheets)
            {
                var worksheet = (Excel.Worksheet)worksheetObject;

                var pageSetup = worksheet.PageSetup;
                // Options give margins in inches, while page setup takes points, hence
                // InchesToPoints.
                pageSetup.BlackAndWhite = options.BlackAndWhite;
                pageSetup.TopMargin = app.InchesToPoints(options.TopMargin);
                pageSetup.BottomMargin = app.InchesToPoints(options.BottomMargin);
                pageSetup.LeftMargin = app.InchesToPoints(options.LeftMargin);
                pageSetup.RightMargin = app.InchesToPoints(options.RightMargin);

                // Orientation changes only on override: true selects portrait, false landscape;
                // without override each sheet keeps its own orientation.
                if (options.OverrideOrientation)
                {
                    if (options.UserSelectedOrientation)
                    {
                        pageSetup.Orientation = Excel.XlPageOrientation.xlPortrait;
                    }
                    else
                    {
                        pageSetup.Orientation = Excel.XlPageOrientation.xlLandscape;
                    }
                }
            }
        }

        /// <summary>
        /// Math.Max keeps the count from going negative: 2..4 gives sheets 2, 3 and 4, and an end
        /// before the start gives an empty list.
        /// </summary>
        private static List<Excel.Worksheet> SelectWorksheets(Excel.Workbook workbook, int startSheet, int endSheet)
        {
            // start/endSheet are both inclusive
            return Enumerable.Range(startSheet, Math.Max(0, endSheet - startSheet + 1)).Select(i => (Excel.Worksheet)workbook.Worksheets[i]).ToList();
        }
        
        private static Excel.Workbook MakeWorkbook(Excel.Application application, PrePrintOptions options, MultiPageFormatter formatter)
        {
            application.ActiveWindow.Activate();
            // Screen updating stays off while the formatter builds the workbook for the
            // StartPage..EndPage range.
            application.ScreenUpdating = false;
            return formatter.CreatePrintableWorkbook(options.StartPage, options.EndPage);
        }

        private static void HideSheets(IEnumerable<Excel.Worksheet> worksheets)
        {
            // VeryHidden sheets cannot be unhidden from Excel's interface, only through code such
            // as ShowSheets.
            foreach (var worksheet in worksheets) { worksheet.Visible = Excel.XlSheetVisibility.xlSheetVeryHidden; }
        }

        private static void ShowSheets(IEnumerable<Excel.Worksheet> worksheets)
        {
            foreach (var worksheet in worksheets) { worksheet.Visible = Excel.XlSheetVisibility.xlSheetVisible; }
        }

        public static bool Print(Datasheet datasheet) { return Print(new Datasheet[] { datasheet }); }
        public static bool Print(IList<Datasheet> datasheets)
        {
            var formatter = MultiPageFormatter.FromDatasheets(datasheets);
            
            var application = formatter.Application;
            bool oldscreenupdating = application.ScreenUpdating;
            bool oldDisplayAlerts = application.DisplayAlerts;
            Excel.Workbook workbook = null;
            
            var printOptions = PrePrintDialog.GetPrePrintOptions(formatter.TotalPageNumber);
            // A null result ends printing before any application setting is changed.
            if (printOptions == null) return false;

            try
            {
                workbook = MakeWorkbook(application, printOptions, formatter);
                PageSetup(printOptions, workbook);
                
                // Screen updating is switched back on while the print dialog is shown.
                workbook.Application.ScreenUpdating = true;
                workbook.Activate();
                
                // The dialog's result is the return value; only the twelfth argument is given.
                var success = application.Dialogs[Excel.XlBuiltInDialog.xlDialogPrint].Show(
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, 3,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);
                
                workbook.Application.ScreenUpdating = false;
                // With alerts off, the Close in finally runs without Excel's prompts; both
                // settings are restored there afterwards.
                application.DisplayAlerts = false;
                return success;
            }
            finally
            {
                // workbook is still null if MakeWorkbook threw, so Close is skipped in that case.
                if (workbook != null) { workbook.Close(Type.Missing, Type.Missing, Type.Missing); }
                application.DisplayAlerts = oldDisplayAlerts;
                application.ScreenUpdating = oldscreenupdating;
            }
        }
    }
}
