/*
 * Scopes a change to a worksheet's content protection. ProtectContents is recorded at
 * construction, subclasses change it in their constructors, and Dispose restores the recorded
 * state.
 */
using System;
using Excel = Microsoft.Office.Interop.Excel;

namespace LorriNor.WorksheetContextManager
{
    public abstract class WorksheetProtectionManager : IDisposable
    {
        private Excel.Worksheet _managedWorksheet;
        private bool _protectedOnStart = false;

        protected WorksheetProtectionManager(Excel.Worksheet worksheet)
        {
            _managedWorksheet = worksheet;
            _protectedOnStart = _managedWorksheet.ProtectContents;
        }

        protected void ProtectWorksheet()
        {
            if (!_managedWorksheet.ProtectContents)
            {
                // UserInterfaceOnly is true, so code can still edit the protected sheet while the
                // user cannot; drawing objects are protected, cell formatting is not allowed and
                // sorting is.
                _managedWorksheet.Protect(CommonUtil.PASSWORD, true, Type.Missing, Type.Missing, true,
                    false, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, true, Type.Missing, Type.Missing);
            }
        }

        protected void UnprotectWorksheet()
        {
            if (_managedWorksheet.ProtectContents)
            {
                _managedWorksheet.Unprotect(CommonUtil.PASSWORD);
            }
        }

        public void Dispose()
        {
            try
            {
                if (_protectedOnStart) { ProtectWorksheet(); }
                else { UnprotectWorksheet(); }
            }
            catch (Exception e)
            {
                // Failures while restoring are shown through ExceptionMessage instead of being
                // thrown.
                ExceptionMessage.getInstance().ShowMsg("Sheet Protection Failed", e, 0);
            }
        }
    }
}
