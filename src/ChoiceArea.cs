using System;
using System.Collections;
using System.Drawing;
using System.Text;
using System.Web;
using System.Xml.XPath;
using Microsoft.Office.Interop.Excel;

namespace LorriNor
{
    /// <summary>
    /// What the radio groups, check boxes and qualifiers share: the value the server holds, whether it may be
    /// changed, and sending a new one.
    /// </summary>
    abstract class ChoiceArea
    {
        protected readonly string m_targetId;
        protected readonly Page m_page;
        protected readonly string m_id;
        /// <summary>
        /// Stays NOTHING until TakeNode has read a node for this field.
        /// </summary>
        protected string m_value = CommonUtil.NOTHING;
        protected int m_state;

        protected ChoiceArea(string targetId, Page page, string id)
        {
            m_targetId = targetId;
            m_page = page;
            m_id = id;
        }

        /// <summary>Read-only as the field's state marks it, or when the datasheet is not the current revision.</summary>
        public bool READONLY
        {
            // Any one of the three makes the field read-only: the state's read-only flag, a
            // datasheet that is not CURRENT, or a read-only page.
            get { return (m_state & (int)SketchState.SketchContentReadOnly) > 0 || m_page.STATUS != DatasheetStatus.CURRENT || m_page.READONLY; }
        }

        /// <summary>Takes the value and state from the server's node; false when the node is for another field.</summary>
        protected bool TakeNode(XPathNavigator node, string idAttribute)
        {
            // Ids are compared without regard to case.
            if (node == null || string.Compare(node.GetAttribute(idAttribute, CommonUtil.NOTHING), m_id, true) != 0)
            {
                return false;
            }
            m_value = node.GetAttribute(CommonUtil.VALUE, CommonUtil.NOTHING);
            // A missing or non-numeric state parses as 0, so the state alone then does not make
            // the field read-only.
            int.TryParse(node.GetAttribute(CommonUtil.STATE, CommonUtil.NOTHING), out m_state);
            return true;
        }

        /// <summary>Sends the new value as the field's text (or bool) value; false when the server refused it.</summary>
        protected bool Send(string format, string method, string value)
        {
            // A read-only field is never sent; the caller gets false, as for a refusal.
            if (READONLY)
            {
                return false;
            }
            StringBuilder request = new StringBuilder();
            // Five arguments for the format: target, page id, field id, the HTML-encoded value,
            // and NOTHING.
            request.AppendFormat(format, m_targetId, m_page.ID, m_id, HttpUtility.HtmlEncode(value), CommonUtil.NOTHING);
            StringBuilder response = new StringBuilder();
            if (!RequestDelegate.GetInstance().PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN, method, request.ToString(), response, true))
            {
                return false;
            }
            // The unencoded value is kept, and only once the server has accepted it.
            m_value = value;
            return true;
        }

        /// <summary>Shows a cell as read-only or not, in the configured colour.</summary>
        protected static void Shade(Range cell, bool bReadOnly)
        {
            if (bReadOnly)
            {
                ArrayList colors = new ArrayList();
                GlobalConfig.GetInstance().GetColorsConfig(colors);
                // The colours list is indexed by the ReadOnlyBgColor entry; Excel takes the colour
                // in OLE form.
                cell.Interior.Color = ColorTranslator.ToOle((Color)colors[(int)GlobalConfig.MarkupConfig.ReadOnlyBgColor]);
            }
            else
            {
                // Clears the fill entirely rather than putting back an earlier colour.
                cell.Interior.ColorIndex = XlColorIndex.xlColorIndexNone;
            }
        }

        /// <summary>Writes into a cell of the protected page without the page taking it for a user's edit.</summary>
        protected void Write(Range cell, object value)
        {
            using (m_page.UnprotectPage())
            {
                // Without this, setting Value2 would reach the page's value-change handler as if
                // the user had typed it; the page is protected again when the using block ends.
                m_page.UnregisterValueChangeEvent();
                cell.Value2 = value;
                m_page.RegisterValueChangeEvent();
            }
        }
    }
}
