/*
 * Forwards each object, case, sort, filter, pack and overspill command to the current datasheet.
 * Every method fetches getCurrentDatasheet, does nothing when it returns null, and otherwise calls
 * one Datasheet method with no further checks. The facade method names do not always match the
 * datasheet's (DoSort calls SortObject, MakeWksWide calls MakeProjectWide), so look up the target
 * here before renaming either side.
 */
namespace LorriNor
{
    // Objects and cases on a datasheet; sort, filter, pack and overspill; summary datasheets.
    // The server pushes the changed fields, or the rows of a list page, and the director applies them.
    internal partial class DatasheetFacade
    {
        public void ObjectShow()
        {
            Datasheet datasheet = getCurrentDatasheet();
            if (datasheet != null)
            {
                datasheet.ShowObject();
            }
        }

        public void ObjectHide()
        {
            Datasheet datasheet = getCurrentDatasheet();
            if (datasheet != null)
            {
                datasheet.HideObject();
            }
        }

        public void ObjectDelete()
        {
            Datasheet datasheet = getCurrentDatasheet();
            if (datasheet != null)
            {
                datasheet.DeleteObject();
            }
        }

        /// <summary>
        /// SetCase and SetCasePage reach two separate datasheet methods, SetCase and SetCasePage.
        /// </summary>
        public void SetCase()
        {
            Datasheet datasheet = getCurrentDatasheet();
            if (datasheet != null)
            {
                datasheet.SetCase();
            }
        }

        public void SetCasePage()
        {
            Datasheet datasheet = getCurrentDatasheet();
            if (datasheet != null)
            {
                datasheet.SetCasePage();
            }
        }

        public void CaseShow()
        {
            Datasheet datasheet = getCurrentDatasheet();
            if (datasheet != null)
            {
                datasheet.ShowCase();
            }
        }

        public void CaseHide()
        {
            Datasheet datasheet = getCurrentDatasheet();
            if (datasheet != null)
            {
                datasheet.HideCase();
            }
        }

        /// <summary>
        /// Copies a case through the datasheet; this does not touch the value copy state used by
        /// paste.
        /// </summary>
        public void CaseCopy()
        {
            Datasheet datasheet = getCurrentDatasheet();
            if (datasheet != null)
            {
                datasheet.CopyCase();
            }
        }

        public void DoSort()
        {
            Datasheet datasheet = getCurrentDatasheet();
            if (datasheet != null)
            {
                datasheet.SortObject();
            }
        }

        /// <summary>
        /// The direction string is passed on unchanged; its accepted values are the datasheet's to
        /// check.
        /// </summary>
        public void SortCL(string direction)
        {
            Datasheet datasheet = getCurrentDatasheet();
            if (datasheet != null)
            {
                datasheet.SortCL(direction);
            }
        }

        public void DoFilter()
        {
            Datasheet datasheet = getCurrentDatasheet();
            if (datasheet != null)
            {
                datasheet.FilterObject();
            }
        }

        public void DoPack()
        {
            Datasheet datasheet = getCurrentDatasheet();
            if (datasheet != null)
            {
                datasheet.PackObjects();
            }
        }

        public void DoOverspill()
        {
            Datasheet datasheet = getCurrentDatasheet();
            if (datasheet != null)
            {
                datasheet.Overspill();
            }
        }

        /// <summary>
        /// The ribbon's name and the datasheet's differ: this calls MakeProjectWide.
        /// </summary>
        public void MakeWksWide()
        {
            Datasheet datasheet = getCurrentDatasheet();
            if (datasheet != null)
            {
                datasheet.MakeProjectWide();
            }
        }

        /// <summary>
        /// One datasheet method, ShowHideClaim, serves this command.
        /// </summary>
        public void ShowClaim()
        {
            Datasheet datasheet = getCurrentDatasheet();
            if (datasheet != null)
            {
                datasheet.ShowHideClaim();
            }
        }
    }
}
