/*
 * Protects a worksheet until disposal, then returns it to its earlier protection state.
 */
using Excel = Microsoft.Office.Interop.Excel;

namespace LorriNor.WorksheetContextManager
{
    public class WorksheetProtector : WorksheetProtectionManager
    {
        public WorksheetProtector(Excel.Worksheet worksheet) : base(worksheet)
        {
            ProtectWorksheet();
        }
    }
}
