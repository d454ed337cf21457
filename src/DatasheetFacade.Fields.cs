using System;
using System.IO;
using System.Text;
using System.Xml.XPath;

namespace LorriNor
{
    // Field operations: properties, format, claim, methods and rules, select all, create an object.
    internal partial class DatasheetFacade
    {
        public void Properties()
        {
            Datasheet datasheet = getCurrentDatasheet();
            if (datasheet != null)
            {
                datasheet.FieldProperties();
            }
        }

        public void FieldFormat()
        {
            Page page = CurrentPage;
            if (page != null)
            {
                page.SetFieldFormat();
            }
        }

        public void Claim()
        {
            // Finding the object happens outside the try, so only a failure of the dialog is
            // reported here.
            int oid = CurrentFieldObjectID();
            try
            {
                // No dialog unless a positive object id was found.
                if (oid > 0)
                {
                    RequestDelegate.GetInstance().ShowClaimDialog(oid);
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.getInstance().ShowMsg("Failed to claim the object", ex, m_application.Hwnd);
            }
        }

        public void Unclaim()
        {
            int oid = CurrentFieldObjectID();
            try
            {
                if (oid > 0)
                {
                    RequestDelegate.GetInstance().ShowUnclaimDialog(oid);
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.getInstance().ShowMsg("Failed to unclaim the object", ex, m_application.Hwnd);
            }
        }

        public void RunLocalMethod()
        {
            Datasheet datasheet = getCurrentDatasheet();
            int oid = CurrentFieldObjectID();
            try
            {
                if (oid > 0)
                {
                    // false opens the dialog in method mode, with the datasheet's id and the
                    // field's object.
                    RequestDelegate.GetInstance().DisplayKBDlg(Convert.ToInt32(datasheet.ID), oid, false);
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.getInstance().ShowMsg("Failed to run the method", ex, m_application.Hwnd);
            }
        }

        public void RunRule()
        {
            Datasheet datasheet = getCurrentDatasheet();
            try
            {
                if (datasheet != null)
                {
                    // in rule mode the second argument is the document
                    RequestDelegate.GetInstance().DisplayKBDlg(CommonUtil.ERROR, Convert.ToInt32(datasheet.ID), true);
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.getInstance().ShowMsg("Failed to run the rule", ex, m_application.Hwnd);
            }
        }

        public void SelectAll()
        {
            Datasheet datasheet = getCurrentDatasheet();
            if (datasheet != null)
            {
                datasheet.SelectAllFieldInCurPage();
            }
        }

        public void CreateObj()
        {
            StringBuilder name = new StringBuilder();
            if (RequestDelegate.GetInstance().CreateObj(name))
            {
                // CreateObj fills name with the new object's name.
                ShowMessageBox("Created the object " + name + ".");
            }
        }

        /// <summary>The object behind the current field of the current page (GETFIELDOBJECT), or -1.</summary>
        private int CurrentFieldObjectID()
        {
            Datasheet datasheet = getCurrentDatasheet();
            Page page = getCurrentPage(datasheet);
            StringBuilder fieldId = new StringBuilder();
            // GetCurrentFieldID changes the index only for a repeating field; an unchanged
            // NOREPEATINDEX means the field does not repeat.
            int index = CommonUtil.NOREPEATINDEX;
            if (page == null || !page.GetCurrentFieldID(fieldId, ref index))
            {
                return CommonUtil.ERROR;
            }
            StringBuilder args = new StringBuilder();
            // A field that does not repeat uses the plain request; a repeating one uses the _CL
            // request, which carries the index as the fourth argument.
            if (index == CommonUtil.NOREPEATINDEX)
            {
                args.AppendFormat(CommonUtil.GETFIELDOBJECT_REQUEST, datasheet.ID, page.ID, fieldId.ToString(), CommonUtil.ZERO);
            }
            else
            {
                args.AppendFormat(CommonUtil.GETFIELDOBJECT_REQUEST_CL, datasheet.ID, page.ID, fieldId.ToString(), index.ToString(), CommonUtil.ZERO);
            }
            StringBuilder response = new StringBuilder();
            if (!RequestDelegate.GetInstance().PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN, CommonUtil.GETFIELDOBJECT_REQUEST_METHOD,
                args.ToString(), response, true) || response.Length == 0)
            {
                return CommonUtil.ERROR;
            }
            XPathNavigator nav = new XPathDocument(new StringReader(response.ToString())).CreateNavigator();
            string objId = XPathHelper.GetInstance().GetAttrValueFromDoc(nav, CommonUtil.FIELDOBJECT, CommonUtil.OBJECTID);
            // A missing OBJECTID gives ERROR; a non-numeric one makes Convert.ToInt32 throw
            // FormatException.
            return objId.Length == 0 ? CommonUtil.ERROR : Convert.ToInt32(objId);
        }
    }
}
