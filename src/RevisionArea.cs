using System;
using System.Xml.XPath;
using Microsoft.Office.Interop.Excel;

namespace LorriNor
{
    /// <summary>A revision field: shows a revision of the datasheet and cannot be edited.</summary>
    class RevisionArea : ValueArea, IArea, ICloneable
    {
        // the field's name in the template is not needed: updates find a revision by its id
        public RevisionArea(string fieldName, string id, Range range, string targetId, Page page, int idx) : base(id, range, targetId, page, idx) { }

        /// <summary>
        /// Locks the cell after the base setup so the revision cannot be typed over. Excel enforces
        /// Range.Locked only while the sheet is protected.
        /// </summary>
        public override void Init(XPathNavigator messageNode, bool bProcessValueAndLabel)
        {
            base.Init(messageNode, bProcessValueAndLabel);
            m_bReadOnly = true;
            m_range.Locked = true;
        }

        public override string ParseDisplayText(XPathNavigator node)
        {
            return node == null ? CommonUtil.NOTHING : node.GetAttribute(CommonUtil.VALUE, CommonUtil.NOTHING);
        }

        public override bool SetValue(XPathNavigator node, bool bInit)
        {
            // Accepts only a SHOWREVISION node whose revision id matches this field's ID, ignoring
            // case. For any other node the method returns false and the field is left as it is.
            if (string.Compare(node.Name, CommonUtil.SHOWREVISION, true) != 0
                || string.Compare(node.GetAttribute(CommonUtil.REVISIONID, CommonUtil.NOTHING), ID, true) != 0)
            {
                return false;
            }
            return base.SetValue(node, bInit);
        }

        public string ValueFromRange()
        {
            object value = m_range.Value2;
            // Value2 of a multi-cell range is a 1-based object[,], so only the top-left cell is
            // read.
            if (value is object[,])
            {
                value = ((object[,])value)[1, 1];
            }
            return value == null ? string.Empty : value.ToString();
        }

        // a revision is never edited here: the double-click and the change are cancelled
        public bool PerformEdit()
        {
            return true;
        }

        /// <summary>
        /// Puts the stored revision back if the cell text has drifted from it. Change events are
        /// off during the write so the page does not treat it as an edit.
        /// </summary>
        public new bool PerformSave()
        {
            if (ValueFromRange() != m_value)
            {
                m_page.UnregisterValueChangeEvent();
                m_range.Value2 = m_value;
                m_page.RegisterValueChangeEvent();
            }
            return true;
        }

        public void SetProperties(PropertyDlgUniformSelection dlg)
        {
        }
    }
}
