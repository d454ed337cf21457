/*
 * Unprotects a worksheet until disposal, then returns it to its earlier protection state.
 */
using Excel = Microsoft.Office.Interop.Excel;

namespace LorriNor.WorksheetContextManager
{
    public class WorksheetUnprotector : WorksheetProtectionManager
    {
        public WorksheetUnprotector(Excel.Worksheet worksheet) : base(worksheet)
        {
            UnprotectWorksheet();
        }
    }
}
