using System;
using System.Xml.XPath;
using Microsoft.Office.Interop.Excel;

namespace LorriNor
{
    /// <summary>A check box of the template ("Field" + id) that stands for one bool field.</summary>
    class CheckboxShape : ChoiceArea
    {
        public CheckboxShape(string targetId, Page page, string id) : base(targetId, page, id)
        {
        }

        /// <summary>
        /// Looked up by name each time; the template names the cell "Field" plus the field's id.
        /// </summary>
        private Range CELL
        {
            get { return m_page.WORKSHEET.Range["Field" + m_id, Type.Missing]; }
        }

        /// <summary>True for "1" and "true" as the server and the template's check box give it.</summary>
        public bool CHECKED
        {
            get { return m_value == CommonUtil.ONE || string.Compare(m_value, "true", true) == 0; }
        }

        public bool SetValue(XPathNavigator node)
        {
            // A null node or one for another field leaves the value and the cell as they were.
            if (!TakeNode(node, CommonUtil.FIELDID))
            {
                return false;
            }
            Show();
            return true;
        }

        /// <summary>Ticks or clears the box, as the template's check box does through Connect.UpdateCheckBox.</summary>
        public bool PerformSave(string value)
        {
            // Same test as CHECKED, so "1" or "true" in any case ticks the box; the server only
            // ever gets ONE or ZERO.
            bool bChecked = value == CommonUtil.ONE || string.Compare(value, "true", true) == 0;
            if (!Send(CommonUtil.SETBOOLFIELD_REQUEST, CommonUtil.SETBOOLFIELD_REQUEST_METHOD, bChecked ? CommonUtil.ONE : CommonUtil.ZERO))
            {
                return false;
            }
            // Redrawn only after the server took the value; Send keeps the raw text, which CHECKED
            // reads the same way.
            Show();
            return true;
        }

        private void Show()
        {
            Write(CELL, CHECKED ? "[x]" : "[ ]");
            // The state may have changed with the value, so the shading is redone too.
            UpdateModifiableColor();
        }

        public void UpdateModifiableColor()
        {
            Shade(CELL, READONLY);
        }
    }
}
