/*
 * Unprotects the worksheet of every page of a datasheet when created; Dispose returns each sheet
 * to the protection state it had before.
 */
using System;
using System.Collections.Generic;

namespace LorriNor.WorksheetContextManager
{
    class DatasheetUnprotector : IDisposable
    {
        private List<WorksheetProtectionManager> _managers;

        public DatasheetUnprotector(Datasheet datasheet)
        {
            _managers = new List<WorksheetProtectionManager>();
            foreach (Page page in datasheet.PAGES)
            {
                // Each unprotector records its sheet's protection state before removing it.
                _managers.Add(new WorksheetUnprotector(page.WORKSHEET));
            }
        }

        public void Dispose()
        {
            foreach (var manager in _managers)
            {
                manager.Dispose();
            }
        }
    }
}
