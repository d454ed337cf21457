using System;
using System.Collections.Generic;
using System.Xml.XPath;
using Microsoft.Office.Interop.Excel;

namespace LorriNor
{
    /// <summary>
    /// A group of options of the template that stand for one field's value; the template names the option cells
    /// ("B11=Motor;C11=Turbine") and the fields shown only for one option ("Fuel=Engine").
    /// </summary>
    class RadioGroupArea : ChoiceArea
    {
        private readonly Dictionary<string, string> m_options = new Dictionary<string, string>();
        private readonly Dictionary<string, string> m_linkedFields = new Dictionary<string, string>();

        public RadioGroupArea(string targetId, Page page, string id, string optionSpec, string linkedSpec) : base(targetId, page, id)
        {
            Split(optionSpec, m_options);
            Split(linkedSpec, m_linkedFields);
        }

        /// <summary>
        /// Each ';' entry is "key=value" and only the text after the first '=' is kept; an entry
        /// without '=' maps to itself; empty entries are skipped and a repeated key keeps its last
        /// value. "B11=Motor;C11=Turbine" gives B11→Motor and C11→Turbine.
        /// </summary>
        private static void Split(string spec, Dictionary<string, string> pairs)
        {
            foreach (string pair in spec.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Split('=');
                pairs[parts[0].Trim()] = parts.Length > 1 ? parts[1].Trim() : parts[0].Trim();
            }
        }

        public bool SetValue(XPathNavigator node, bool bInit)
        {
            // A node for another field returns false and leaves the cells as they are.
            if (!TakeNode(node, CommonUtil.FIELDID))
            {
                return false;
            }
            Show();
            return true;
        }

        /// <summary>Chooses an option, as the template's option buttons do through Connect.UpdateRadioGroup.</summary>
        public bool PerformSave(string value)
        {
            // Only a value listed among the options is sent, and the cells are redrawn only after
            // the request succeeds.
            if (!m_options.ContainsValue(value) || !Send(CommonUtil.SETSTRINGFIELD_REQUEST, CommonUtil.SETSTRINGFIELD_REQUEST_METHOD, value))
            {
                return false;
            }
            Show();
            return true;
        }

        // the chosen option is marked; a field linked to an option is shown only while that option is chosen
        private void Show()
        {
            foreach (KeyValuePair<string, string> option in m_options)
            {
                // With m_value "Motor" this writes "(o) Motor" to B11 and "( ) Turbine" to C11.
                Write(m_page.WORKSHEET.Range[option.Key, Type.Missing], (option.Value == m_value ? "(o) " : "( ) ") + option.Value);
            }
            foreach (KeyValuePair<string, string> linked in m_linkedFields)
            {
                // the page hides the field when told true
                m_page.UpdateRadioLinkField(linked.Key, linked.Value != m_value);
            }
            UpdateModifiableColor();
        }

        public void UpdateModifiableColor()
        {
            // Every option cell gets the READONLY shade, whichever option is chosen.
            foreach (string cell in m_options.Keys)
            {
                Shade(m_page.WORKSHEET.Range[cell, Type.Missing], READONLY);
            }
        }
    }
}
