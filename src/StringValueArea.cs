using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using System.Windows.Forms;
using System.Xml.XPath;
using Microsoft.Office.Interop.Excel;

namespace LorriNor
{
    /// <summary>A text field; an enumeration field offers the server's options as a drop-down list.</summary>
    class StringValueArea : ValueArea, IArea, ICloneable
    {
        // Excel keeps at most 255 characters in a list validation's formula
        private const int MAXLISTLENGTH = 255;
        /// <summary>
        /// Set by PerformEdit and cleared each time options were received.
        /// </summary>
        private string m_exportErrors = string.Empty;

        public StringValueArea(string id, Range range, string targetId, Page page, int idx) : base(id, range, targetId, page, idx) { }

        public bool ISENUMERATION { get; private set; }

        public override void Init(XPathNavigator messageNode, bool bProcessValueAndLabel)
        {
            // Anything but CommonUtil.ONE, including a missing attribute, makes this a plain text
            // field.
            ISENUMERATION = messageNode.GetAttribute("Enumeration", CommonUtil.NOTHING) == CommonUtil.ONE;
            base.Init(messageNode, bProcessValueAndLabel);
        }

        public override string ParseDisplayText(XPathNavigator node)
        {
            return node == null ? CommonUtil.NOTHING : node.GetAttribute(CommonUtil.VALUE, CommonUtil.NOTHING);
        }

        public override bool SetValue(XPathNavigator node, bool bInit)
        {
            // The node is handled only when it is a SHOWSTRINGFIELD element (name compared
            // case-insensitively) for this field's ID.
            if (string.Compare(node.Name, CommonUtil.SHOWSTRINGFIELD, true) != 0
                || string.Compare(node.GetAttribute(CommonUtil.FIELDID, CommonUtil.NOTHING), ID, true) != 0)
            {
                return false;
            }
            return base.SetValue(node, bInit);
        }

        public string ValueFromRange()
        {
            // Value2 of a multi-cell range is a 1-based 2D array; only the top-left cell is used.
            object value = m_range.Value2;
            if (value is object[,])
            {
                value = ((object[,])value)[1, 1];
            }
            return value == null ? string.Empty : value.ToString();
        }

        /// <summary>An enumeration field gets the server's options as a drop-down list.</summary>
        public bool PerformEdit()
        {
            // A read-only field returns true and a plain text field returns false; neither sends a
            // request.
            if (m_bReadOnly || !ISENUMERATION)
            {
                return m_bReadOnly;
            }
            StringBuilder request = new StringBuilder();
            if (m_iRepeatIndex == CommonUtil.NOREPEATINDEX)
            {
                request.AppendFormat(CommonUtil.GETOPTIONS_REQUEST, m_targetId, m_pageId, ID);
            }
            else
            {
                request.AppendFormat(CommonUtil.GETOPTIONS_REQUEST_CL, m_targetId, m_pageId, ID, m_iRepeatIndex.ToString());
            }
            StringBuilder response = new StringBuilder();
            // On a failed request or an empty response, the existing validation is left unchanged.
            if (!RequestDelegate.GetInstance().PostRequestSuppressException(CommonUtil.AZDBDATASHEETSVCS_MAIN, CommonUtil.GETOPTIONS_REQUEST_METHOD, request.ToString(), response, true)
                || response.Length == 0)
            {
                return false;
            }
            List<string> options = new List<string>();
            XPathNodeIterator it = new XPathDocument(new StringReader(response.ToString())).CreateNavigator().Select("//Option");
            while (it.MoveNext())
            {
                options.Add(it.Current.Value);
            }
            // Separators count toward the limit: "A", "B", "C" joined with ',' gives "A,B,C", 5
            // characters.
            string list = string.Join(ListSeparator, options);
            m_exportErrors = string.Empty;
            if (list.Length > MAXLISTLENGTH)
            {
                m_exportErrors = "The options of this field are too long for a drop-down list.";
                // No message box during export or save; the text stays available through
                // ExportErrors.
                if (!m_page.ExportOrSaveInProgress)
                {
                    MessageBox.Show(m_exportErrors, CommonUtil.PRODUCTNAME, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                return false;
            }
            using (m_page.UnprotectPage())
            {
                try
                {
                    // Any failure while clearing the old validation is ignored, so a new list can
                    // still be added.
                    m_range.Validation.Delete();
                }
                catch (Exception)
                {
                }
                // With no options, the old list is removed and none is added.
                if (options.Count > 0)
                {
                    m_range.Validation.Add(XlDVType.xlValidateList, XlDVAlertStyle.xlValidAlertStop, XlFormatConditionOperator.xlEqual, list, "");
                    m_range.Validation.ErrorMessage = "Entered value is not part of option list.";
                }
            }
            return false;
        }

        public new bool PerformSave()
        {
            string value = ValueFromRange();
            // Nothing is sent for a hidden value, an unchanged value, or an empty cell whose
            // stored value is NOTHING.
            if (IsHidden(value) || value == m_value || (value.Length == 0 && m_value == CommonUtil.NOTHING))
            {
                return true;
            }
            StringBuilder request = new StringBuilder();
            if (m_iRepeatIndex == CommonUtil.NOREPEATINDEX)
            {
                // The value is HTML-encoded before it goes into the request text.
                request.AppendFormat(CommonUtil.SETSTRINGFIELD_REQUEST, m_targetId, m_pageId, ID, HttpUtility.HtmlEncode(value));
            }
            else
            {
                request.AppendFormat(CommonUtil.SETSTRINGFIELD_REQUEST_CL, m_targetId, m_pageId, ID, HttpUtility.HtmlEncode(value), m_iRepeatIndex.ToString());
            }
            StringBuilder response = new StringBuilder();
            // With a copy-paste base class, the confirmed class goes in before PAGEID. A failure
            // returns false and keeps m_value; success stores the value without checking the
            // response.
            if (m_page.CopyPasteBaseClass.Length > 0)
            {
                request.Replace(CommonUtil.PAGEID, string.Format(CommonUtil.CONFIRMEDCLASS, HttpUtility.HtmlEncode(m_page.CopyPasteBaseClass)) + CommonUtil.PAGEID);
                if (!RequestDelegate.GetInstance().PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN, CommonUtil.SETSTRINGFIELD_REQUEST_METHOD, request.ToString(), response, true))
                {
                    return false;
                }
                m_value = value;
                return true;
            }
            // On failure the cell reverts to the stored value. Change events are off during that
            // write, so the revert is not reported as an edit.
            if (!RequestDelegate.GetInstance().PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN, CommonUtil.SETSTRINGFIELD_REQUEST_METHOD, request.ToString(), response, true))
            {
                m_page.UnregisterValueChangeEvent();
                m_range.Value2 = m_value;
                m_page.RegisterValueChangeEvent();
                return true;
            }
            m_value = value;
            return CheckResponseFromServer(CommonUtil.AZDBDATASHEETSVCS_MAIN, CommonUtil.SETSTRINGFIELD_REQUEST_METHOD, request, response.ToString(), m_range);
        }

        /// <summary>What stops the field's options from being offered, found while a datasheet is exported; empty when nothing.</summary>
        public string ExportErrors()
        {
            return m_exportErrors;
        }

        public void SetProperties(PropertyDlgUniformSelection dlg)
        {
            string alignment = null;
            dlg.GetAlignment(ref alignment);
            // The horizontal alignment from the dialog is combined with its vertical alignment
            // into one format update.
            UpdateFormat(ParseAlignment(alignment) + string.Format(CommonUtil.VERTICAL_ALIGNMENT, dlg.GetVerticalAlignment()));
        }
    }
}
