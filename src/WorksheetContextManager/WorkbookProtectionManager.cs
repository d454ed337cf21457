/*
 * Scopes a change to a workbook's structure protection. The base class records at construction
 * whether the structure was protected, a subclass constructor then protects or unprotects it, and
 * Dispose puts the recorded state back.
 */
using System;
using Excel = Microsoft.Office.Interop.Excel;

namespace LorriNor.WorksheetContextManager
{
    public abstract class WorkbookProtectionManager : IDisposable
    {
        private Excel.Workbook _managedWorkbook;
        private bool _protectedOnStart = false;

        protected WorkbookProtectionManager(Excel.Workbook workbook)
        {
            _managedWorkbook = workbook;
            _protectedOnStart = _managedWorkbook.ProtectStructure;
        }

        public void ProtectWorkbook()
        {
            if (!_managedWorkbook.ProtectStructure)
            {
                // Structure protection on, window protection off, using the shared workbook
                // password.
                _managedWorkbook.Protect(CommonUtil.WORKBOOKPASSWORD, true, false);
            }
        }

        public void UnprotectWorkbook()
        {
            if (_managedWorkbook.ProtectStructure)
            {
                _managedWorkbook.Unprotect(CommonUtil.WORKBOOKPASSWORD);
            }
        }

        public void Dispose()
        {
            try
            {
                // Restores the state seen at construction, not the state the subclass set.
                if (_protectedOnStart) { ProtectWorkbook(); }
                else { UnprotectWorkbook(); }
            }
            catch (Exception e)
            {
                // Failures while restoring are written to the console and not rethrown.
                Console.WriteLine(e);
            }
        }
    }

    public class WorkbookProtector : WorkbookProtectionManager
    {
        public WorkbookProtector(Excel.Workbook workbook) : base(workbook)
        {
            ProtectWorkbook();
        }
    }

    public class WorkbookUnprotector : WorkbookProtectionManager
    {
        public WorkbookUnprotector(Excel.Workbook workbook) : base(workbook)
        {
            UnprotectWorkbook();
        }
    }
}
