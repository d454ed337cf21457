using LorriNor.ContextMenus;

namespace LorriNor
{
    // Workflow and structure of a datasheet: submit, check, issue, withdraw; rename; insert, delete, rename and move pages.
    // The server pushes a Document update after each accepted change, and the director reopens the datasheet as it now is.
    internal partial class DatasheetFacade
    {
        public void SubmitDatasheet()
        {
            Datasheet datasheet = getCurrentDatasheet();
            if (datasheet != null && datasheet.Submit())
            {
                AfterChange();
            }
        }

        public void CheckDatasheet()
        {
            Datasheet datasheet = getCurrentDatasheet();
            if (datasheet != null && datasheet.Check())
            {
                AfterChange();
            }
        }

        public void IssueDatasheet()
        {
            Datasheet datasheet = getCurrentDatasheet();
            if (datasheet != null && datasheet.Issue())
            {
                AfterChange();
            }
        }

        public void WithDrawDatasheet()
        {
            Datasheet datasheet = getCurrentDatasheet();
            if (datasheet != null && datasheet.Withdraw())
            {
                AfterChange();
            }
        }

        public void RenameDatasheet()
        {
            Datasheet datasheet = getCurrentDatasheet();
            if (datasheet != null)
            {
                datasheet.RenameDatasheet();
                AfterChange();
            }
        }

        public void InsertPage()
        {
            Datasheet datasheet = getCurrentDatasheet();
            if (datasheet != null)
            {
                datasheet.InsertPage();
                AfterChange();
            }
        }

        public void DeletePage()
        {
            Datasheet datasheet = getCurrentDatasheet();
            if (datasheet != null)
            {
                datasheet.DeletePage();
                AfterChange();
            }
        }

        public void RenamePage()
        {
            Datasheet datasheet = getCurrentDatasheet();
            if (datasheet != null)
            {
                datasheet.RenamePage();
                AfterChange();
            }
        }

        public void MovePage()
        {
            Datasheet datasheet = getCurrentDatasheet();
            if (datasheet != null)
            {
                datasheet.MovePage();
                AfterChange();
            }
        }

        // the status or the pages changed: the ribbon and the sheet-tab menu ask again which commands they enable
        private void AfterChange()
        {
            if (Connect.RibbonMgr != null && Connect.RibbonMgr.Ribbon != null)
            {
                Connect.RibbonMgr.Ribbon.Invalidate();
            }
            if (getCurrentDatasheet() != null)
            {
                RightClickMenu.UpdateButtonStatus<WorksheetBarMenu>();
            }
        }
    }
}
