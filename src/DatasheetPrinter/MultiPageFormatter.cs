using System;
using System.Collections.Generic;
using System.Linq;
using Excel = Microsoft.Office.Interop.Excel;

namespace LorriNor.DatasheetPrinter
{
    /// <summary>The page formatters of one or more datasheets, making one printable workbook of them.</summary>
    class MultiPageFormatter
    {
        /// <summary>
        /// The three lists run in parallel: index i in each describes the same formatter, in
        /// datasheet order and then page order.
        /// </summary>
        private readonly List<PageFormatter> m_formatters = new List<PageFormatter>();
        private readonly List<int> m_sheetCounts = new List<int>();   // printed sheets of each formatter
        private readonly List<int> m_datasheetOf = new List<int>();   // index of each formatter's datasheet
        private Excel.Application m_application;

        /// <summary>
        /// The list must not be empty, since the application is taken from the first datasheet.
        /// Skipped pages get no entry, so formatter indices do not match page indices.
        /// </summary>
        public static MultiPageFormatter FromDatasheets(IList<Datasheet> datasheets)
        {
            MultiPageFormatter mpf = new MultiPageFormatter();
            mpf.m_application = datasheets[0].WORKBOOK.Application;
            for (int i = 0; i < datasheets.Count; i++)
            {
                Datasheet ds = datasheets[i];
                // Set before any sheet is formatted: SetPrintOptions picks the orientation per
                // sheet when this is true, and per datasheet when it is false.
                ds.IsMixedDatasheets = datasheets.Count > 1;
                foreach (Page page in ds.PAGES)
                {
                    // a page that cannot be loaded, or a continuous list without records, prints nothing
                    if (!page.GenerateAreas() || (page.IsContinuousListDatasheet() && page.RepeatCount <= 0))
                    {
                        continue;
                    }
                    PageFormatter formatter = PageFormatter.MakeFormatter(page);
                    mpf.m_formatters.Add(formatter);
                    mpf.m_sheetCounts.Add(formatter.NumberOfWorksheets);
                    mpf.m_datasheetOf.Add(i);
                }
            }
            return mpf;
        }

        public Excel.Application Application
        {
            get { return m_application; }
        }

        public int TotalPageNumber
        {
            // This is the overall page count that the 1-based startPage and endPage of
            // CreatePrintableWorkbook refer to.
            get { return m_sheetCounts.Sum(); }
        }

        /// <summary>A new workbook with the printable sheets of the pages startPage..endPage (1-based, inclusive).</summary>
        public Excel.Workbook CreatePrintableWorkbook(int startPage, int endPage)
        {
            Excel.Workbook workbook = m_application.Workbooks.Add();
            // the blank first sheet stays until the end: the formatters take sheet 2 as the first page
            Excel.Worksheet placeholder = (Excel.Worksheet)workbook.Worksheets[1];
            int before = 0;
            for (int i = 0; i < m_formatters.Count; i++)
            {
                int count = m_sheetCounts[i];
                // Clips the requested range to this formatter's pages. With before 3 and count 4
                // (pages 4 to 7), startPage 5 and endPage 10 give from 5 and to 7: three sheets,
                // starting at its second.
                int from = Math.Max(startPage, before + 1), to = Math.Min(endPage, before + count);
                if (from <= to)
                {
                    PageFormatter formatter = m_formatters[i];
                    // CreatePrintableWorksheets is lazy, so Take keeps sheets past the range from
                    // being added at all; ToList makes them all before numbering.
                    List<Excel.Worksheet> sheets = formatter.CreatePrintableWorksheets(workbook, from - before).Take(to - from + 1).ToList();
                    if (!(formatter is ContinuousDSFormatter))
                    {
                        // plain pages are numbered within their datasheet, continuous lists number their own sheets
                        int ds = m_datasheetOf[i];
                        // Example: earlier formatters of this datasheet made 2 sheets, from -
                        // before is 1 and k is 0, so the sheet is numbered 3 of dsTotal.
                        int dsBefore = Enumerable.Range(0, i).Where(j => m_datasheetOf[j] == ds).Sum(j => m_sheetCounts[j]);
                        int dsTotal = Enumerable.Range(0, m_formatters.Count).Where(j => m_datasheetOf[j] == ds).Sum(j => m_sheetCounts[j]);
                        for (int k = 0; k < sheets.Count; k++)
                        {
                            formatter.Number(sheets[k], dsBefore + from - before + k, dsTotal);
                        }
                    }
                }
                before += count;
            }
            // Excel will not delete a workbook's only sheet, so with nothing printed the blank
            // sheet is what is returned.
            if (workbook.Worksheets.Count > 1)
            {
                bool displayAlerts = m_application.DisplayAlerts;
                // Alerts are off so the delete does not ask for confirmation; the finally puts the
                // user's setting back even if Delete throws.
                m_application.DisplayAlerts = false;
                try
                {
                    placeholder.Delete();
                }
                finally
                {
                    m_application.DisplayAlerts = displayAlerts;
                }
            }
            return workbook;
        }
    }
}
