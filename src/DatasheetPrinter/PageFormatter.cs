/*
 * Builds printable Excel worksheets for a datasheet page. MakeFormatter picks a formatter from the
 * page's layout, and CreatePrintableWorksheets lazily appends worksheets to the workbook, copies
 * the page's source ranges onto each one, runs the border, row-height and watermark hooks, and
 * then sets print options. Nothing is added to the workbook until the returned sequence is
 * enumerated. Number is a separate call that writes the page and total-page cells once the caller
 * knows the totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Excel = Microsoft.Office.Interop.Excel;

namespace LorriNor.DatasheetPrinter
{
    class PageFormatter
    {
        protected readonly Page Page;
        protected readonly Watermark Watermark;

        /// <summary>
        /// A page that is not a continuous list datasheet gets this base formatter; otherwise the
        /// repeat direction chooses the vertical or horizontal subclass.
        /// </summary>
        public static PageFormatter MakeFormatter(Page page)
        {
            if (!page.IsContinuousListDatasheet()) return new PageFormatter(page);
            if (page.RepeatDirection == RepeatDirectionValues.Down) return new VerticalCDSFormatter(page);
            return new HorizontalCDSFormatter(page);
        }

        protected PageFormatter(Page page)
        {
            this.Page = page;
            this.Watermark = new Watermark(this.Page);
        }

        public IEnumerable<Excel.Worksheet> CreatePrintableWorksheets(Excel.Workbook workbook, int startPage = 1)
        {
            // Page numbers are offset by startPage: with startPage 3, the second created sheet
            // (index 1) is formatted as page 4.
            return this.CreateWorksheets(workbook).Select((worksheet, index) => this.Format(worksheet, index + startPage)).Select(this.SetPrintOptions);
        }

        private IEnumerable<Excel.Worksheet> CreateWorksheets(Excel.Workbook workbook)
        {
            Excel.Application application = workbook.Application;
            bool screenUpdating = application.ScreenUpdating;
            // The workbook stays unprotected only while the sequence is being enumerated, and the
            // unprotector is disposed when enumeration ends.
            using (new WorksheetContextManager.WorkbookUnprotector(workbook))
            {
                // Each iteration appends one sheet after the current last sheet,
                // NumberOfWorksheets times.
                foreach (Excel.Worksheet e in from i in Enumerable.Range(0, this.NumberOfWorksheets) select (Excel.Worksheet)workbook.Worksheets.Add(After: workbook.Worksheets[workbook.Worksheets.Count]))
                {
                    // Puts ScreenUpdating back to the value captured before the loop after each
                    // sheet is added.
                    application.ScreenUpdating = screenUpdating;
                    yield return e;
                }
            }
        }

        protected virtual Excel.Worksheet Format(Excel.Worksheet worksheet, int whichPage)
        {
            foreach (KeyValuePair<Excel.Range, Excel.Range> keyValuePair in this.IterSourceAndTargetValue(worksheet, whichPage))
            {
                // Excel returns DBNull for RowHeight when the rows in the range have differing
                // heights, so each row whose height is not standard is copied one by one.
                if (DBNull.Value.Equals(keyValuePair.Key.RowHeight))
                {
                    string address = keyValuePair.Key.get_Address(true, true, Excel.XlReferenceStyle.xlR1C1, Type.Missing, Type.Missing);
                    // Reads the row numbers from an R1C1 address: "R3C1:R10C5" gives rows 3 and
                    // 10, so the loop copies 8 rows.
                    int firstRow = int.Parse(address.Substring(address.IndexOf('R') + 1, address.IndexOf('C') - address.IndexOf('R') - 1));
                    int lastRow = int.Parse(address.Substring(address.LastIndexOf('R') + 1, address.LastIndexOf('C') - address.LastIndexOf('R') - 1));
                    for (int index = 1; index <= lastRow - firstRow + 1; ++index)
                    {
                        var sourceRow = (Excel.Range)keyValuePair.Key.Rows[index, Type.Missing];
                        if (!(bool)sourceRow.UseStandardHeight)
                        {
                            var targetRow = (Excel.Range)keyValuePair.Value.Rows[index, Type.Missing];
                            targetRow.RowHeight = sourceRow.RowHeight;
                        }
                    }
                }
                keyValuePair.Key.Copy(Type.Missing);
                // Column widths are pasted first because the ordinary paste that follows does not
                // carry them.
                keyValuePair.Value.PasteSpecial(Excel.XlPasteType.xlPasteColumnWidths, Excel.XlPasteSpecialOperation.xlPasteSpecialOperationNone, false, false);
                ((Excel._Worksheet)worksheet).Paste(keyValuePair.Value, Type.Missing);
            }
            // The hooks run in this order: border, then row height, then watermark.
            return this.SetWatermark(this.FixRowHeight(this.FixBorder(worksheet)));
        }

        protected virtual Excel.Worksheet FixRowHeight(Excel.Worksheet worksheet)
        {
            return worksheet;
        }

        protected virtual Excel.Worksheet FixBorder(Excel.Worksheet worksheet)
        {
            return worksheet;
        }

        protected virtual Excel.Worksheet SetWatermark(Excel.Worksheet worksheet)
        {
            if (this.Watermark.ShouldDisplay)
                this.Watermark.SetHeaderImage(worksheet);
            return worksheet;
        }

        /// <summary>
        /// If the page defines no page-number cell, the sheet is returned unchanged. If only the
        /// total cell is missing, the page number has already been written.
        /// </summary>
        public Excel.Worksheet Number(Excel.Worksheet worksheet, int pageNumber, int totalPageNumber)
        {
            try
            {
                this.GetPageNumberRange(worksheet).Value2 = pageNumber;
                this.GetTotalPageNumberRange(worksheet).Value2 = totalPageNumber;
            }
            catch (InvalidOperationException)
            {
            }
            return worksheet;
        }

        protected virtual Excel.Worksheet SetPrintOptions(Excel.Worksheet worksheet)
        {
            Excel.PageSetup pageSetup = worksheet.PageSetup;
            pageSetup.CenterHorizontally = true;
            pageSetup.CenterVertically = true;
            pageSetup.PrintGridlines = false;
            // Zoom is turned off so that the one-page-tall, one-page-wide fit takes effect.
            pageSetup.Zoom = false;
            pageSetup.FitToPagesTall = 1;
            pageSetup.FitToPagesWide = 1;
            Excel.Range usedRange = worksheet.UsedRange;
            // A sheet counts as wide when its used range is wider than it is tall.
            bool wide = (double)usedRange.Width > (double)usedRange.Height;
            if (!this.Page.DATASHEET.IsMixedDatasheets)
            {
                // For datasheets that are not mixed, only the workbook's second worksheet decides
                // the orientation. That choice is stored on the datasheet and reused for every
                // later sheet.
                if (worksheet.Name == ((Excel.Worksheet)((Excel.Workbook)worksheet.Parent).Worksheets[2]).Name)
                    this.Page.DATASHEET.PrintLandscape = wide;
            }
            pageSetup.Orientation = this.Page.DATASHEET.IsMixedDatasheets ? (wide ? Excel.XlPageOrientation.xlLandscape : Excel.XlPageOrientation.xlPortrait) : (this.Page.DATASHEET.PrintLandscape ? Excel.XlPageOrientation.xlLandscape : Excel.XlPageOrientation.xlPortrait);
            return worksheet;
        }

        /// <summary>
        /// By default each page produces one worksheet.
        /// </summary>
        public virtual int NumberOfWorksheets => 1;

        protected virtual Excel.Range GetPageNumberRange(Excel.Worksheet worksheet)
        {
            try
            {
                // A missing page cell shows up here as a NullReferenceException, which is turned
                // into the InvalidOperationException that Number catches.
                return (Excel.Range)worksheet.Cells[this.Page.PageCell.Row, this.Page.PageCell.Column];
            }
            catch (NullReferenceException)
            {
                throw new InvalidOperationException("No page number range for page.");
            }
        }

        protected virtual Excel.Range GetTotalPageNumberRange(Excel.Worksheet worksheet)
        {
            try
            {
                return (Excel.Range)worksheet.Cells[this.Page.NumberOfPagesCell.Row, this.Page.NumberOfPagesCell.Column];
            }
            catch (NullReferenceException)
            {
                throw new InvalidOperationException("Total page number not defined for page.");
            }
        }

        protected virtual IEnumerable<KeyValuePair<Excel.Range, Excel.Range>> IterSourceAndTargetValue(Excel.Worksheet worksheet, int whichPage)
        {
            // By default the whole used range of the source worksheet is copied to the matching
            // range of the new sheet.
            yield return new KeyValuePair<Excel.Range, Excel.Range>(this.Page.WORKSHEET.UsedRange, RangeHelper.GetCorrespondingRange(worksheet, this.Page.WORKSHEET.UsedRange));
        }
    }
}
