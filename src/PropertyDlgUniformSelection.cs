using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

namespace LorriNor
{
    /// <summary>The properties of fields of one kind: format, descriptive texts, alignment and status.
    /// On OK each selected field reads its new properties back through the getters (IArea.SetProperties).</summary>
    internal class PropertyDlgUniformSelection : Form
    {
        /// <summary>
        /// All fields are assumed to be of the kind of the first one; the type, the format lists
        /// and the shown values come from fields[0], which must exist.
        /// </summary>
        private ArrayList m_selectedFields; // ValueAreas of one kind
        private FieldPropertyModel m_model;  // the first field's properties
        private FieldStatusModel m_statusTab;
        private string m_type;               // Real, Integer, Boolean, Date or String
        /// <summary>
        /// SetProperties of each field runs while this holds that field's index, and
        /// GetApplyDescriptiveTextAndStatus depends on it.
        /// </summary>
        private int m_current;               // the field being set: descriptive text, value and status go to the first one, or to all
        private int m_y = 10;
        /// <summary>
        /// Index of the value shown at open: 0 for true, 1 for false, 2 when the value matches
        /// neither.
        /// </summary>
        private int m_boolValue0;
        /// <summary>
        /// Snapshot of every control's state at the end of construction; Changed compares the
        /// current state against it.
        /// </summary>
        private Dictionary<Control, string> m_initial = new Dictionary<Control, string>();

        private ComboBox m_alignment, m_vertical, m_format, m_prefix, m_postfix, m_substitution, m_boolValue;
        private TextBox m_precision, m_exponent, m_value;
        private CheckBox m_descriptive, m_plus, m_lock, m_secure, m_hold, m_applyAll;
        private Label m_holdReason;

        internal PropertyDlgUniformSelection(Datasheet datasheet, ArrayList fields)
        {
            m_selectedFields = fields;
            object first = fields[0];
            m_type = first is RealValueArea ? "Real" : first is IntegerValueArea ? "Integer" : first is BoolValueArea ? "Boolean" : first is DateValueArea ? "Date" : "String";
            m_model = new FieldPropertyModel(datasheet, (IArea)first);
            m_statusTab = new FieldStatusModel(datasheet, fields);
            bool number = m_type == "Real" || m_type == "Integer";

            Text = "Properties - " + m_type + (fields.Count > 1 ? " (" + fields.Count + " fields)" : "");
            Name = "PropertyDlgUniformSelection";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;

            int day;
            string issued = m_type == "Date" && int.TryParse(m_model.IssuedValue, out day) ? RequestDelegate.GetInstance().FormatDateField(day, m_model.Format) : m_model.IssuedValue;
            Label info = Put(new Label(), "info", 10, 360);
            info.Height = 44;
            info.Text = string.Format("Class: {0}   Attribute: {1}\nCase: {2}   Units: {3}\nIssued value: {4}",
                m_model.ClassName, m_model.AttributeName, m_model.CaseName, m_model.ActualUnits, issued);
            m_y += 22;

            Row("alignmentLabel", "Alignment:");
            m_alignment = List("alignment", 100, 90, CommonUtil.ALIGNS, Array.IndexOf(CommonUtil.ALIGNS, m_model.Alignment));
            Lbl("verticalAlignmentLabel", "Vertical:", 205);
            m_vertical = List("verticalAlignment", 260, 100, Enum.GetNames(typeof(FieldPropertyModel.VerticalAlignmentEnum)), (int)m_model.VerticalAlignmentIndex);

            string f = m_model.Format ?? "";
            if (m_type == "Real")
            {
                FormatDescriptor fd = m_model.FormatDescriptor;
                Row("formatLabel", "Format:");
                // A marker counts only after the first character of the format, since the checks
                // use > 0. A format with none of the markers selects the first entry.
                m_format = List("format", 100, 90, CommonUtil.REALFORMATS, f.IndexOf(CommonUtil.F) > 0 ? 1 : f.IndexOf(CommonUtil.E) > 0 ? 2 : f.IndexOf(CommonUtil.H) > 0 ? 3 : 0);
                Lbl("precisionLabel", "Precision:", 205);
                m_precision = Put(new TextBox { Text = fd.precision.ToString() }, "precision", 265, 30);
                Lbl("exponentLabel", "Exp.:", 300);
                m_exponent = Put(new TextBox { Text = (fd.exponent > 0 ? fd.exponent : 2).ToString() }, "exponent", 335, 25);
                // Precision applies to every format except the first, and exponent only to the
                // third. Calling the handler once sets the initial enabled state.
                EventHandler enable = delegate { m_precision.Enabled = m_format.SelectedIndex > 0; m_exponent.Enabled = m_format.SelectedIndex == 2; };
                m_format.SelectedIndexChanged += enable;
                enable(null, null);
            }
            else if (m_type == "Boolean")
            {
                // %y Yes/No, %Y Y/N, %t True/False, %o On/Off (BoolValueArea.SetProperties)
                Row("formatLabel", "Format:");
                // The case-sensitive "Y" test comes before the lower-cased tests, so Y/N is told
                // apart from the other formats.
                m_format = List("format", 100, 150, CommonUtil.BOOLFORMATS, f.Contains("Y") ? 1 : f.ToLower().Contains("t") ? 2 : f.ToLower().Contains("o") ? 3 : 0);
            }
            else if (m_type == "Date")
            {
                Row("formatLabel", "Format:");
                // The index is looked up in DATEFORMATS1 but selects from DATEFORMATS, so the two
                // arrays must stay aligned entry for entry. An empty format is taken as
                // "%Y-%m-%d".
                m_format = List("format", 100, 150, CommonUtil.DATEFORMATS, Array.IndexOf(CommonUtil.DATEFORMATS1, f.Length == 0 ? "%Y-%m-%d" : f));
            }

            // These controls exist only for Real and Integer. For other types they stay null, and
            // the getters fall back to the model's values.
            if (number)
            {
                Row("displayLabel", "Display:");
                m_descriptive = Put(new CheckBox { Text = "Descriptive text", Checked = m_model.FormatDescriptor.showDescriptiveText }, "descriptiveText", 100, 130);
                m_plus = Put(new CheckBox { Text = "Show + sign", Checked = m_model.FormatDescriptor.showPlusSign }, "plusSign", 240, 120);
                Row("prefixLabel", "Prefix:");
                m_prefix = Edit("prefix", CommonUtil.PREFIXS, m_model.Prefix);
                Row("postfixLabel", "Postfix:");
                m_postfix = Edit("postfix", CommonUtil.POSTFIXS, m_model.Postfix);
                Row("substitutionLabel", "Substitution:");
                m_substitution = Edit("substitution", CommonUtil.SUBSTITUTIONS, m_model.Substitution);
            }

            Row("valueLabel", "Value:");
            if (m_type == "Boolean")
            {
                string v = m_model.ActualValue ?? "";
                string[][] all = { CommonUtil.BOOLVALUES1, CommonUtil.BOOLVALUES2, CommonUtil.BOOLVALUES3, CommonUtil.BOOLVALUES4 };
                // Every pair is tried, and the last match wins; "1" and "0" match in any pair.
                m_boolValue0 = 2;
                foreach (string[] vals in all)
                {
                    if (v == "1" || string.Equals(v, vals[0], StringComparison.OrdinalIgnoreCase)) m_boolValue0 = 0;
                    else if (v == "0" || string.Equals(v, vals[1], StringComparison.OrdinalIgnoreCase)) m_boolValue0 = 1;
                }
                m_boolValue = List("value", 100, 150, BoolValues(), m_boolValue0);
                m_boolValue.Enabled = !m_model.ReadOnly;
                // Changing the format rebuilds the wording of the values but keeps the selected
                // position, so the same true or false choice stays selected.
                m_format.SelectedIndexChanged += delegate
                {
                    int i = m_boolValue.SelectedIndex;
                    m_boolValue.Items.Clear();
                    m_boolValue.Items.AddRange(BoolValues());
                    m_boolValue.SelectedIndex = i;
                };
            }
            else
            {
                // String values are shown but can never be edited here.
                m_value = Put(new TextBox { Text = m_model.ActualValue ?? "", Enabled = !m_model.ReadOnly && m_type != "String" }, "value", 100, 260);
            }

            Row("statusLabel", "Status:");
            m_lock = Tri("lock", "Locked", 100, m_statusTab.m_Locked);
            m_secure = Tri("secure", "Secured", 190, m_statusTab.m_Secured);
            m_hold = Tri("hold", "On hold", 280, m_statusTab.m_Held);
            m_lock.Enabled = PrivilegeCheck.GetInstance().CANLOCK;
            m_secure.Enabled = PrivilegeCheck.GetInstance().CANSECURE;
            Row("holdReasonTitle", "Hold reason:");
            m_holdReason = Put(new Label { Text = m_statusTab.m_strHoldReason }, "holdReason", 100, 260);
            m_y += 28;
            // Apply-to-all is enabled only when more than one field is selected.
            m_applyAll = Put(new CheckBox { Text = "Apply descriptive text, value and status to all selected fields", Checked = m_model.ApplyDescriptiveTextAndStatus, Enabled = fields.Count > 1 }, "applyToAll", 10, 360);

            m_y += 34;
            Button ok = Put(new Button { Text = "OK" }, "ok", 204, 75);
            Button cancel = Put(new Button { Text = "Cancel", DialogResult = DialogResult.Cancel }, "cancel", 285, 75);
            ok.Click += new EventHandler(ok_Click);
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new Size(375, m_y + 34);

            // This snapshot must stay last. Taking it earlier would make the setup itself look
            // like user edits.
            foreach (Control c in Controls) m_initial[c] = State(c);
        }

        // ---------- read by the areas' SetProperties ----------

        public bool ValueChanged { get { return m_type == "Date" && IsValueChanged() && GetApplyDescriptiveTextAndStatus(); } }

        /// <summary>The new date as an OLE-automation day number ("" clears it).</summary>
        public string NewDateValue { get; private set; }

        /// <summary>One of CommonUtil.ALIGNS; true if the horizontal or vertical alignment changed.</summary>
        public bool GetAlignment(ref string alignment)
        {
            alignment = m_alignment.SelectedIndex < 0 ? CommonUtil.ALIGNS[0] : CommonUtil.ALIGNS[m_alignment.SelectedIndex];
            // Reports true when either the horizontal or the vertical alignment changed.
            return Changed(m_alignment, m_vertical);
        }

        /// <summary>0 bottom, 1 centre, 2 top.</summary>
        public int GetVerticalAlignment() { return Math.Max(0, m_vertical.SelectedIndex); }

        /// <summary>Boolean: one of BOOLFORMATS; Date: one of DATEFORMATS.</summary>
        public bool GetFormat(ref string format)
        {
            // Types without a format list return the model's format and report no change, because
            // Changed skips null controls.
            format = m_format != null ? m_format.Text : (m_model.Format ?? "");
            return Changed(m_format);
        }

        /// <summary>
        /// For Boolean, the result is true only when the value changed and the current field is
        /// being given it. Otherwise, a change to prefix, postfix, substitution or value is
        /// reported. The prefix is appended to the builder passed in, not replacing its contents.
        /// </summary>
        public bool GetEditValue(ref StringBuilder prefix, ref string postfix, ref string substitution, ref string editValue, string currentValue)
        {
            bool valueChanged = IsValueChanged();
            if (m_type == "Boolean")
            {
                editValue = valueChanged ? m_boolValue.Text : currentValue;
                return valueChanged && GetApplyDescriptiveTextAndStatus();
            }
            if (prefix == null) prefix = new StringBuilder();
            prefix.Append(m_prefix != null ? m_prefix.Text : (m_model.Prefix ?? ""));
            postfix = m_postfix != null ? m_postfix.Text : (m_model.Postfix ?? "");
            substitution = m_substitution != null ? m_substitution.Text : (m_model.Substitution ?? "");
            editValue = valueChanged ? m_value.Text.Trim() : (currentValue ?? "");
            return valueChanged || Changed(m_prefix, m_postfix, m_substitution);
        }

        /// <summary>format: one of REALFORMATS; showGroup: descriptive text ('*'); showPlus: '+'.</summary>
        public bool GetRealGroup(ref string format, ref string precision, ref string exponent, ref bool showGroup, ref bool showPlus)
        {
            // Valid only for Real dialogs; the precision and exponent boxes exist for no other
            // type.
            format = CommonUtil.REALFORMATS[Math.Max(0, m_format.SelectedIndex)];
            precision = m_precision.Text.Trim();
            exponent = m_exponent.Text.Trim();
            showGroup = m_descriptive.Checked;
            showPlus = m_plus.Checked;
            return Changed(m_format, m_precision, m_exponent, m_descriptive, m_plus);
        }

        /// <summary>
        /// Valid only for Real and Integer dialogs, where the display check boxes exist.
        /// </summary>
        public bool GetIntGroup(ref bool showGroup, ref bool showPlus)
        {
            showGroup = m_descriptive.Checked;
            showPlus = m_plus.Checked;
            return Changed(m_descriptive, m_plus);
        }

        /// <summary>True for the first field, and for the others if "apply to all" is ticked.</summary>
        public bool GetApplyDescriptiveTextAndStatus() { return m_current == 0 || m_applyAll.Checked; }

        private void ok_Click(object sender, EventArgs e)
        {
            if (!CheckEntries())
            {
                return;
            }
            // A hold is chosen only when On hold is newly ticked, not when it was already ticked
            // at open.
            if (m_hold.CheckState == CheckState.Checked && m_initial[m_hold] != CheckState.Checked.ToString())
            {
                // newly put on hold: the hold to associate (the dialog stays open if none is chosen)
                int id = RequestDelegate.GetInstance().SelectAssoHold();
                if (id == CommonUtil.ERROR)
                {
                    return;
                }
                m_statusTab.m_holdID = id;
            }
            // Taken before the status model is overwritten, so it compares against the states at
            // open.
            bool statusChanged = Changed(m_lock, m_secure, m_hold);
            m_statusTab.m_Locked = StateOf(m_lock);
            m_statusTab.m_Secured = StateOf(m_secure);
            m_statusTab.m_Held = StateOf(m_hold);
            // unlocking goes first, so that the new values are accepted
            bool statusFirst = statusChanged && m_lock.CheckState == CheckState.Unchecked;
            Cursor = Cursors.WaitCursor;
            try
            {
                if (statusFirst) m_statusTab.ApplyValues(!m_applyAll.Checked);
                // An exception stops the remaining fields and shows its message, and the dialog
                // still closes with OK.
                for (m_current = 0; m_current < m_selectedFields.Count; m_current++)
                {
                    ((IArea)m_selectedFields[m_current]).SetProperties(this);
                }
                if (statusChanged && !statusFirst) m_statusTab.ApplyValues(!m_applyAll.Checked);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, CommonUtil.PRODUCTNAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Reset so that any getter called afterwards treats the first field as current.
                m_current = 0;
                Cursor = Cursors.Default;
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>Refuses, with a message, a precision or exponent out of range and a value of the wrong kind.</summary>
        private bool CheckEntries()
        {
            int n;
            if (m_type == "Real" && m_format.SelectedIndex > 0)
            {
                // Precision is checked only for formats that enable it: 0 to 15. The exponent is
                // checked only for the third format: 1 to 3.
                if (!int.TryParse(m_precision.Text.Trim(), out n) || n < 0 || n > 15)
                    return Refuse(m_precision, "The precision must be a whole number from 0 to 15.");
                if (m_format.SelectedIndex == 2 && (!int.TryParse(m_exponent.Text.Trim(), out n) || n < 1 || n > 3))
                    return Refuse(m_exponent, "The exponent must have from 1 to 3 digits.");
            }
            // Cleared on every check so that a date from an earlier, refused attempt is not kept.
            NewDateValue = null;
            // An unchanged value and Boolean dialogs, which have no text box, skip the value
            // checks.
            if (m_value == null || !IsValueChanged())
            {
                return true;
            }
            string v = m_value.Text.Trim();
            if (m_type == "Date")
            {
                DateTime d = DateTime.MinValue;
                if (v.Length > 0 && !ParseDate(v, out d))
                    return Refuse(m_value, "Enter a valid date in the format " + m_format.Text + ".");
                // Only the whole day number is kept, and the cast drops any time of day. An empty
                // entry yields "", which clears the date.
                NewDateValue = v.Length == 0 ? "" : ((int)d.ToOADate()).ToString();
            }
            double r;
            // A comma is accepted as the decimal point: "1,5" reads as 1.5, but "1,000.5" becomes
            // "1.000.5" and is refused.
            if (v.Length > 0 && m_type == "Real" && !double.TryParse(v.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out r))
                return Refuse(m_value, "The value must be a real number.");
            // A sign and surrounding spaces are allowed, but thousands separators are not.
            if (v.Length > 0 && m_type == "Integer" && !int.TryParse(v, NumberStyles.AllowLeadingSign | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite, CultureInfo.InvariantCulture, out n))
                return Refuse(m_value, "The value must be a whole number.");
            return true;
        }

        private bool ParseDate(string s, out DateTime d)
        {
            // the shown (first field's) format first, then the chosen one, then any; one-digit days and months too
            List<string> formats = new List<string>();
            formats.Add(m_initial[m_format]);
            formats.Add(m_format.Text);
            formats.AddRange(CommonUtil.DATEFORMATS);
            // "mmm" is replaced before "mm" so a month name becomes "MMM" and not "Mm". "M" and
            // "d" also accept one-digit months and days; in .NET, lowercase "mm" would mean
            // minutes.
            return DateTime.TryParseExact(s, formats.ConvertAll(f => f.Replace("mmm", "MMM").Replace("mm", "M").Replace("dd", "d")).ToArray(),
                CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out d);
        }

        /// <summary>
        /// Always returns false, so callers can return its result directly.
        /// </summary>
        private bool Refuse(Control c, string message)
        {
            MessageBox.Show(this, message, CommonUtil.PRODUCTNAME, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            c.Focus();
            return false;
        }

        private string[] BoolValues()
        {
            // The array is picked by format index, so this order must follow BOOLFORMATS; it
            // differs from the order used to read the initial value.
            string[][] byFormat = { CommonUtil.BOOLVALUES1, CommonUtil.BOOLVALUES4, CommonUtil.BOOLVALUES3, CommonUtil.BOOLVALUES2 };
            return byFormat[Math.Max(0, m_format.SelectedIndex)];
        }

        private bool IsValueChanged() { return m_boolValue != null ? m_boolValue.SelectedIndex != m_boolValue0 : Changed(m_value); }

        private bool Changed(params Control[] controls)
        {
            foreach (Control c in controls)
            {
                // Null controls and controls missing from the snapshot count as unchanged.
                if (c != null && m_initial.ContainsKey(c) && State(c) != m_initial[c]) return true;
            }
            return false;
        }

        private static string State(Control c) { return c is CheckBox ? ((CheckBox)c).CheckState.ToString() : c.Text; }

        /// <summary>
        /// 0 unchecked, 1 checked, 2 mixed, matching the states taken by Tri.
        /// </summary>
        private static int StateOf(CheckBox c) { return c.CheckState == CheckState.Unchecked ? 0 : c.CheckState == CheckState.Checked ? 1 : 2; }

        // ---------- layout ----------

        private T Put<T>(T c, string name, int x, int width) where T : Control
        {
            c.Name = name;
            c.Location = new Point(x, m_y);
            c.Width = width;
            Controls.Add(c);
            return c;
        }

        private void Lbl(string name, string text, int x)
        {
            // Moved 3 pixels down so the label text lines up with the input beside it.
            Put(new Label { Text = text, AutoSize = true }, name, x, 80).Top += 3;
        }

        private void Row(string name, string text) { m_y += 28; Lbl(name, text, 10); }

        private ComboBox List(string name, int x, int width, string[] items, int selected)
        {
            ComboBox c = Put(new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, name, x, width);
            c.Items.AddRange(items);
            // A selection out of range, such as -1 from a failed lookup, falls back to the first
            // item.
            c.SelectedIndex = selected >= 0 && selected < items.Length ? selected : 0;
            return c;
        }

        private ComboBox Edit(string name, string[] items, string text)
        {
            ComboBox c = Put(new ComboBox(), name, 100, 260);
            foreach (string s in items ?? new string[0]) if (s != null) c.Items.Add(s);
            c.Text = text ?? "";
            return c;
        }

        private CheckBox Tri(string name, string text, int x, int state)
        {
            // The third, mixed state is offered only when the fields start mixed; otherwise the
            // box toggles between two states.
            CheckBox c = Put(new CheckBox { Text = text, ThreeState = state == 2 }, name, x, 85);
            c.CheckState = state == 0 ? CheckState.Unchecked : state == 1 ? CheckState.Checked : CheckState.Indeterminate;
            return c;
        }
    }
}
