using System;
using System.Collections.Generic;
using System.Xml.XPath;
using Microsoft.Office.Interop.Excel;

namespace LorriNor
{
    /// <summary>
    /// A qualifier: one of several values, chosen by option buttons or, for a strike qualifier, by selecting its
    /// cell: every other value is struck out. Its linked fields can be edited only while it has a value.
    /// </summary>
    class QualifierArea : ChoiceArea
    {
        /// <summary>
        /// Keyed by value. While a value is set, every cell whose key differs from it is struck
        /// out.
        /// </summary>
        private readonly SortedDictionary<string, Range> m_strikeCells;

        public QualifierArea(string targetId, string id, Page page) : this(targetId, id, page, null)
        {
        }

        public QualifierArea(string targetId, string id, Page page, SortedDictionary<string, Range> strikeCells) : base(targetId, page, id)
        {
            // A null map becomes empty, so option-button qualifiers have no cells to strike and
            // Show never meets null.
            m_strikeCells = strikeCells ?? new SortedDictionary<string, Range>();
        }

        public bool ISRADIOBUTTON { get; set; }

        public bool SetValue(XPathNavigator node, bool bInit)
        {
            if (!TakeNode(node, CommonUtil.QUALIFIER_ID))
            {
                return false;
            }
            Show();
            return true;
        }

        /// <summary>Chooses a value: from the option buttons (Connect.UpdateQualifierRadioGroup) or a selected strike cell.</summary>
        public bool PerformSave(string value)
        {
            // Choosing the current value again sends nothing. A failed request also leaves the
            // strikes and linked fields as they were.
            if (value == m_value || !Send(CommonUtil.SETSTRINGFIELD_REQUEST, CommonUtil.SETSTRINGFIELD_REQUEST_METHOD, value))
            {
                return false;
            }
            Show();
            return true;
        }

        private void Show()
        {
            // The page is unprotected only for this block; the returned object is disposed when it
            // ends, even on an exception.
            using (m_page.UnprotectPage())
            {
                foreach (KeyValuePair<string, Range> cell in m_strikeCells)
                {
                    cell.Value.Font.Strikethrough = m_value.Length > 0 && cell.Key != m_value;
                }
            }
            // Runs after the strikes. It passes true when there is no value, which matches the
            // rule that linked fields are editable only while a value is set.
            m_page.SetQualifierLinkedField(m_id, m_value.Length == 0);
        }
    }
}
