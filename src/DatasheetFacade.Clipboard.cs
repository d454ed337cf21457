/*
 * Handles the clipboard and annotation commands for the current datasheet. Copy needs a current
 * page. Paste checks PasteValueMenuStatus, then decides whether the value comes from fields copied
 * inside the add-in or from the system clipboard. Before pasting, UseClassViewOfList asks the
 * server which class view the rows of the current list use. ClearPasteCache drops the copied
 * page's fields and the director's copied datasheet together. Annotate and Markup share one
 * datasheet method and differ only by a flag.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml.XPath;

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
            // Copied fields win even when the clipboard also holds text. Only clipboard text gives
            // External, and neither gives No.
            xldsePasteSource pasteSource = copied != null && copied.Count > 0 ? xldsePasteSource.xldsePasteSource_Internal
                : clipboardContents.Length > 0 ? xldsePasteSource.xldsePasteSource_External : xldsePasteSource.xldsePasteSource_No;
            // This must run before the paste, so that any records the paste adds take the list's
            // class view.
            UseClassViewOfList(datasheet);
            datasheet.HandlePasteValueEvent(clipboardContents, pasteSource);
        }

        /// <summary>A record that a paste adds to a list is of the class view that the server names for the list's rows (as when
        /// a value is typed into the blank row), not of the template's class view that the page got when it was opened.</summary>
        private static void UseClassViewOfList(Datasheet datasheet)
        {
            Page page = datasheet.GetCurrentPage();
            StringBuilder fieldId = new StringBuilder(), response = new StringBuilder();
            int index = CommonUtil.NOREPEATINDEX;
            // No request is sent unless the current field is found and lies in a repeated row.
            // When the field check or the request fails, the page keeps its class view.
            if (!page.GetCurrentFieldID(fieldId, ref index) || index == CommonUtil.NOREPEATINDEX
                || !RequestDelegate.GetInstance().PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN, CommonUtil.SHOWPRIMARYOBJ_REQUEST_METHOD,
                    string.Format(CommonUtil.SHOWPRIMARYOBJ_REQUEST_CL, datasheet.ID, page.ID, fieldId, index), response, true))
            {
                return;
            }
            XPathNavigator nav = new XPathDocument(new StringReader(response.ToString())).CreateNavigator();
            string classView = XPathHelper.GetInstance().GetAttrValueFromDoc(nav, CommonUtil.SHOWPRIMARYOBJ, CommonUtil.CLASSVIEW);
            // An empty attribute leaves the class view unchanged.
            if (classView.Length > 0)
            {
                page.ClassViewName = classView;
            }
        }

        public void ClearPasteCache()
        {
            // Both the copied page and the director's reference are cleared, so afterwards no
            // copied datasheet remains.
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
                // false makes an annotation; Markup passes true to the same method.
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
