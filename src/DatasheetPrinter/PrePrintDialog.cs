using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace LorriNor.DatasheetPrinter
{
    /// <summary>Asks for the print options before the printable workbook is made.</summary>
    class PrePrintDialog : Form
    {
        /// <summary>
        /// Replaced only when OK is accepted. The page range is never taken from it: the boxes
        /// always start at 1 and totalPages.
        /// </summary>
        private static PrePrintOptions s_last = new PrePrintOptions(); // colours, margins and orientation are kept between prints

        private int m_totalPages;
        private PrePrintOptions m_options;
        private CheckBox m_blackAndWhite, m_overrideOrientation;
        private RadioButton m_portrait, m_landscape;
        private TextBox m_top, m_bottom, m_left, m_right, m_start, m_end;

        /// <summary>The options chosen, or null when the user cancels (or there is nothing to print).</summary>
        public static PrePrintOptions GetPrePrintOptions(int totalPages)
        {
            // No dialog is shown when there is nothing to print; the caller gets null, as for
            // Cancel.
            if (totalPages < 1)
            {
                MessageBox.Show("There is nothing to print.", CommonUtil.PRODUCTNAME, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return null;
            }
            using (PrePrintDialog dlg = new PrePrintDialog(totalPages))
            {
                if (dlg.ShowDialog() != DialogResult.OK)
                {
                    return null;
                }
                s_last = dlg.m_options;
                return dlg.m_options;
            }
        }

        private PrePrintDialog(int totalPages)
        {
            m_totalPages = totalPages;
            Text = "Print";
            Name = "PrePrintDialog";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(300, 222);

            m_blackAndWhite = Add(new CheckBox { Text = "Black and white", Checked = s_last.BlackAndWhite }, "blackAndWhite", 10, 10, 200);
            Add(new Label { Text = "Margins (inches):" }, "marginsLabel", 10, 40, 200);
            m_top = MarginBox("top", "Top:", 10, 62, s_last.TopMargin);
            m_bottom = MarginBox("bottom", "Bottom:", 150, 62, s_last.BottomMargin);
            m_left = MarginBox("left", "Left:", 10, 90, s_last.LeftMargin);
            m_right = MarginBox("right", "Right:", 150, 90, s_last.RightMargin);
            m_overrideOrientation = Add(new CheckBox { Text = "Orientation:", Checked = s_last.OverrideOrientation }, "overrideOrientation", 10, 122, 95);
            // UserSelectedOrientation true means portrait.
            m_portrait = Add(new RadioButton { Text = "Portrait", Checked = s_last.UserSelectedOrientation }, "portrait", 110, 122, 80);
            m_landscape = Add(new RadioButton { Text = "Landscape", Checked = !s_last.UserSelectedOrientation }, "landscape", 195, 122, 95);
            m_overrideOrientation.CheckedChanged += delegate { m_portrait.Enabled = m_landscape.Enabled = m_overrideOrientation.Checked; };
            // Set once here as well, since the handler only runs on later changes.
            m_portrait.Enabled = m_landscape.Enabled = m_overrideOrientation.Checked;
            Add(new Label { Text = "Pages from" }, "pagesLabel", 10, 157, 65);
            m_start = Add(new TextBox { Text = "1" }, "startPage", 80, 154, 40);
            Add(new Label { Text = "to" }, "toLabel", 125, 157, 20);
            m_end = Add(new TextBox { Text = totalPages.ToString() }, "endPage", 150, 154, 40);
            Add(new Label { Text = "of " + totalPages }, "totalPages", 195, 157, 90);

            // OK has no DialogResult, so the form stays open until ok_Click accepts every field;
            // Cancel closes with its own DialogResult.
            Button ok = Add(new Button { Text = "OK" }, "ok", 134, 188, 75);
            Button cancel = Add(new Button { Text = "Cancel", DialogResult = DialogResult.Cancel }, "cancel", 215, 188, 75);
            ok.Click += new EventHandler(ok_Click);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        private void ok_Click(object sender, EventArgs e)
        {
            PrePrintOptions o = new PrePrintOptions();
            o.BlackAndWhite = m_blackAndWhite.Checked;
            o.OverrideOrientation = m_overrideOrientation.Checked;
            o.UserSelectedOrientation = m_portrait.Checked;
            // Stops at the first bad margin; Inches has already shown the message and focused the
            // box.
            if (!Inches(m_top, out o.TopMargin) || !Inches(m_bottom, out o.BottomMargin) || !Inches(m_left, out o.LeftMargin) || !Inches(m_right, out o.RightMargin))
            {
                return;
            }
            // Start runs from 1 to m_totalPages, end from start to m_totalPages: with 5 pages and
            // start 2, end may be 2 to 5.
            if (!int.TryParse(m_start.Text.Trim(), out o.StartPage) || o.StartPage < 1 || o.StartPage > m_totalPages)
            {
                Refuse(m_start, "The first page must be a number from 1 to " + m_totalPages + ".");
                return;
            }
            if (!int.TryParse(m_end.Text.Trim(), out o.EndPage) || o.EndPage < o.StartPage || o.EndPage > m_totalPages)
            {
                Refuse(m_end, "The last page must be a number from " + o.StartPage + " to " + m_totalPages + ".");
                return;
            }
            // m_options is set only here, so it is non-null whenever ShowDialog returns OK.
            m_options = o;
            DialogResult = DialogResult.OK;
            Close();
        }

        private bool Inches(TextBox box, out double value)
        {
            string s = box.Text.Trim();
            // The current culture is tried first, then the invariant one, so in a comma-decimal
            // culture both "0,5" and "0.5" are read as half an inch. 0 and 5 are themselves
            // allowed.
            if ((double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out value) || double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                && value >= 0 && value <= 5)
            {
                return true;
            }
            Refuse(box, "A margin must be a number of inches from 0 to 5.");
            return false;
        }

        private void Refuse(Control c, string message)
        {
            MessageBox.Show(this, message, CommonUtil.PRODUCTNAME, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            c.Focus();
        }

        private TextBox MarginBox(string name, string text, int x, int y, double inches)
        {
            Add(new Label { Text = text }, name + "MarginLabel", x, y + 3, 55);
            // Shown in the current culture, so Inches reads it back on its first try.
            return Add(new TextBox { Text = inches.ToString(CultureInfo.CurrentCulture) }, name + "Margin", x + 60, y, 60);
        }

        private T Add<T>(T c, string name, int x, int y, int width) where T : Control
        {
            c.Name = name;
            c.Location = new Point(x, y);
            c.Width = width;
            Controls.Add(c);
            return c;
        }
    }
}
