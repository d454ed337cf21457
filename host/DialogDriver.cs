/*
 * Drives the process's open modal dialog the way a user would. Find picks the dialog, and Describe
 * renders its visible controls as text. Choose, Set and Press each act on one control, which they
 * look up through Named. Named walks the whole control tree built by All and matches by Name
 * first, then by text. Choose resolves list items through IndexOf, which takes an item's exact
 * text, a leading part of it, or its 1-based number.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

namespace LorriNor.Host
{
    /// <summary>
    /// Finds the dialog that is open and fills it as a user would: picks list items, types text, ticks boxes,
    /// presses buttons. Controls are named by their Name, or by their text.
    /// </summary>
    public static class DialogDriver
    {
        /// <summary>The dialog on top, or null.</summary>
        public static Form Find()
        {
            // Returns the last visible modal form in the OpenForms order, or null when no modal
            // dialog is showing.
            return Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal);
        }

        /// <summary>
        /// Writes one line per visible label, button, box, list or option, e.g. "chkKeep: [x] Keep"
        /// or "-: &lt;OK&gt; (disabled)". Selected list items get a trailing "*", a control without
        /// a Name shows "-", and controls of any other kind are left out.
        /// </summary>
        public static string Describe(Form form)
        {
            StringBuilder text = new StringBuilder("dialog \"" + form.Text + "\" (" + form.Name + ")");
            // a message box draws its text itself
            FieldInfo message = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            if (message != null)
            {
                text.Append("\n  message: " + message.GetValue(form));
            }
            foreach (Control control in All(form))
            {
                // CheckBox and RadioButton derive from ButtonBase, not Button, so the Button test
                // below never catches them.
                string what = control is ListBox ? "[" + string.Join(" | ", ((ListBox)control).Items.Cast<object>().Select((item, i) => item + (((ListBox)control).SelectedIndices.Contains(i) ? "*" : ""))) + "]"
                    : control is ComboBox ? "\"" + control.Text + "\" of [" + string.Join(" | ", ((ComboBox)control).Items.Cast<object>()) + "]"
                    : control is CheckBox ? (((CheckBox)control).Checked ? "[x] " : "[ ] ") + control.Text
                    : control is RadioButton ? (((RadioButton)control).Checked ? "(o) " : "( ) ") + control.Text
                    : control is TextBoxBase || control is NumericUpDown ? "\"" + control.Text + "\""
                    : control is Button ? "<" + control.Text + ">"
                    : control is Label ? control.Text : null;
                // All returns hidden controls too; they are skipped here.
                if (what != null && control.Visible)
                {
                    text.Append("\n  " + (string.IsNullOrEmpty(control.Name) ? "-" : control.Name) + ": " + what + (control.Enabled ? "" : " (disabled)"));
                }
            }
            return text.ToString();
        }

        /// <summary>Selects the items given by their text or by their 1-based number.</summary>
        public static void Choose(Form form, string name, params string[] items)
        {
            Control control = Named(form, name);
            ListBox list = control as ListBox;
            if (list != null)
            {
                // Clearing first makes the selection exactly the given items; in a single-select
                // list each SetSelected replaces the last, so the last item given wins.
                list.ClearSelected();
                foreach (string item in items)
                {
                    list.SetSelected(IndexOf(list.Items.Cast<object>().Select(o => o.ToString()).ToArray(), item), true);
                }
                return;
            }
            // Any control that is not a ListBox is taken as a ComboBox, so another kind throws
            // InvalidCastException. Only items[0] is used.
            ComboBox combo = (ComboBox)control;
            combo.SelectedIndex = IndexOf(combo.Items.Cast<object>().Select(o => o.ToString()).ToArray(), items[0]);
        }

        /// <summary>Types into a text box, or ticks (on / off) a check box or an option.</summary>
        public static void Set(Form form, string name, string value)
        {
            Control control = Named(form, name);
            if (control is CheckBox)
            {
                // a user's click: Click, and the tick changes with it (CheckedChanged)
                if (((CheckBox)control).Checked != (value != "off"))
                {
                    // Control.OnClick is protected, so it is reached by reflection, and the call
                    // dispatches to the check box's override. The box is clicked only when its
                    // state differs from the wanted one: "off" means unticked and any other value
                    // ticked, so Checked true with "on" does nothing.
                    typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
                }
            }
            else if (control is RadioButton)
            {
                ((RadioButton)control).Checked = true;
            }
            else if (control is NumericUpDown)
            {
                ((NumericUpDown)control).Value = decimal.Parse(value);
            }
            else
            {
                // Text boxes, combo boxes and any other control take the value as their Text.
                control.Text = value;
            }
        }

        /// <summary>
        /// Throws InvalidCastException when the named control is not a Button.
        /// </summary>
        public static void Press(Form form, string name)
        {
            ((Button)Named(form, name)).PerformClick();
        }

        /// <summary>
        /// Matching is tried in three passes: an exact match ignoring case, then the first item
        /// that starts with the text, then a 1-based number. With items ["Red", "Green", "2"], "2"
        /// matches the third item as text, "gr" gives index 1, and "5" throws.
        /// </summary>
        private static int IndexOf(string[] items, string item)
        {
            int index = Array.FindIndex(items, i => string.Equals(i, item, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
            {
                index = Array.FindIndex(items, i => i.StartsWith(item, StringComparison.OrdinalIgnoreCase));
            }
            int number;
            // A number is used only when no item's text matches, so numeric item texts take
            // precedence.
            if (index < 0 && int.TryParse(item, out number))
            {
                index = number - 1;
            }
            // Also catches numbers of 0 or below, since they become negative indexes.
            if (index < 0 || index >= items.Length)
            {
                throw new ArgumentException("no item " + item);
            }
            return index;
        }

        private static Control Named(Form form, string name)
        {
            // A Name match anywhere in the tree wins over any text match. "&" is dropped from the
            // text so that a mnemonic caption such as "&OK" matches "OK".
            Control control = All(form).FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase))
                ?? All(form).FirstOrDefault(c => string.Equals(c.Text.Replace("&", ""), name, StringComparison.OrdinalIgnoreCase));
            if (control == null)
            {
                throw new ArgumentException("no control " + name + " in " + form.Text);
            }
            return control;
        }

        private static Control[] All(Control parent)
        {
            // Depth-first, with each control listed before its children, so the first match is the
            // outermost in Controls order.
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c))).ToArray();
        }
    }
}
