using System;
using System.Collections;

namespace LorriNor
{
    // Copy and paste of values, the keyboard shortcuts, annotations and markups, sketches.
    internal partial class DatasheetFacade
    {
        public void KBCopyValueEventHandler()
        {
            Datasheet datasheet = getCurrentDatasheet();
            if (datasheet == null || datasheet.GetCurrentPage() == null)
            {
                return;
            }
            datasheet.HandleCopyValueEvent();
        }

        public void KBPasteValueEventHandler()
        {
            Datasheet datasheet = getCurrentDatasheet();
            if (!PasteValueMenuStatus())
            {
                return;
            }
            string clipboardContents = Page.GetClipboardContent();
            ArrayList copied = GetCopiedFields();
            xldsePasteSource pasteSource = copied != null && copied.Count > 0 ? xldsePasteSource.xldsePasteSource_Internal
                : clipboardContents.Length > 0 ? xldsePasteSource.xldsePasteSource_External : xldsePasteSource.xldsePasteSource_No;
            datasheet.HandlePasteValueEvent(clipboardContents, pasteSource);
        }

        public void ClearPasteCache()
        {
            Datasheet copied = m_director.COPIEDDATASHEET;
            if (copied != null && copied.COPIEDPAGE != null)
            {
                copied.COPIEDPAGE.ClearCopiedFields();
                copied.COPIEDPAGE = null;
            }
            m_director.COPIEDDATASHEET = null;
        }

        public void UnhookKeyboard()
        {
            KeyboardHook.Uninstall();
        }

        public void SaveChangesOfOLEObjectToWorkspace()
        {
            Page page = CurrentPage;
            if (page != null)
            {
                page.SaveChangesOfOLEObjectToWorkspace(true);
            }
        }

        public void Annotate()
        {
            Datasheet datasheet = getCurrentDatasheet();
            if (datasheet != null)
            {
                datasheet.CreateAnnotationInCurPage(false);
            }
        }

        public void Markup()
        {
            Datasheet datasheet = getCurrentDatasheet();
            if (datasheet != null)
            {
                datasheet.CreateAnnotationInCurPage(true);
            }
        }
    }
}
