using System;
using System.Collections.Generic;
using Excel = Microsoft.Office.Interop.Excel;

namespace LorriNor.DatasheetPrinter
{
    /// <summary>The page formatters of one or more datasheets, making one printable workbook of them.</summary>
    class MultiPageFormatter
    {
        public static MultiPageFormatter FromDatasheets(IList<Datasheet> datasheets)
        {
            throw new NotImplementedException();
        }

        public Excel.Application Application
        {
            get { throw new NotImplementedException(); }
        }

        public int TotalPageNumber
        {
            get { throw new NotImplementedException(); }
        }

        public Excel.Workbook CreatePrintableWorkbook(int startPage, int endPage)
        {
            throw new NotImplementedException();
        }
    }
}
