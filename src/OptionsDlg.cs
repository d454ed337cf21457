using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace LorriNor
{
    /// <summary>The view and print settings of GlobalConfig: field display, modified-field emphasis, watermarks and colours.
    /// A View/Print choice switches which of the two sets the controls show; OK stores both.</summary>
    class OptionsDlg : Form
    {
        // SetFieldConfig's order, then SetWatermarkConfig's
        private static readonly string[] FLAGS = { "showLocks", "showSecures", "showHolds", "showDerived", "showSecuredValues", "showFieldUnderline", "showBorders", "showMarkups",
            "showModified", "modifiedBold", "modifiedItalic", "modifiedUnderline", "draftWatermark", "submittedWatermark", "checkedWatermark", "issuedWatermark" };
        /// <summary>
        /// Must stay index-aligned with FLAGS; the constructor pairs them by index.
        /// </summary>
        private static readonly string[] FLAGTEXTS = { "Locks", "Secures", "Holds", "Derived values", "Secured values", "Field underline", "Borders", "Markups",
            "Show modified fields", "Bold", "Italic", "Underline", "Draft", "Submitted", "Checked", "Issued" };
        // SetColorsConfig's order (GlobalConfig.MarkupConfig)
        private static readonly string[] COLOURS = { "fieldColour", "modifiedColour", "markupColour", "selectedColour", "selectedBgColour", "readOnlyBgColour" };
        /// <summary>
        /// Index-aligned with COLOURS.
        /// </summary>
        private static readonly string[] COLOURTEXTS = { "Field:", "Modified:", "Markup:", "Selected:", "Selected bg.:", "Read-only bg.:" };

        private bool[][] m_flags = new bool[2][];      // [0] view, [1] print
        private string[][] m_colours = new string[2][]; // "R G B"
        private int m_mode;
        /// <summary>
        /// Set while ok_Click switches the radio buttons itself, so mode_Changed does nothing then.
        /// </summary>
        private bool m_loading;
        private CheckBox[] m_checks = new CheckBox[FLAGS.Length];
        private TextBox[] m_colourBoxes = new TextBox[COLOURS.Length];
        private RadioButton m_view, m_print;

        /// <summary>Shows the options; on OK stores the view and print settings. True if the user pressed OK.</summary>
        public static bool ShowOptions()
        {
            GlobalConfig config = GlobalConfig.GetInstance();
            bool wasPrint = config.PrintInitialized;
            using (OptionsDlg dlg = new OptionsDlg())
            {
                // Initialise picks which GlobalConfig set the getters and setters use. Each set is
                // read under its own mode, then the caller's active set is restored.
                for (int mode = 1; mode >= 0; mode--)
                {
                    config.Initialise(mode == 1);
                    dlg.Read(config, mode);
                }
                config.Initialise(wasPrint);
                dlg.ShowMode(0);
                if (dlg.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }
                for (int mode = 1; mode >= 0; mode--)
                {
                    config.Initialise(mode == 1);
                    dlg.Write(config, mode);
                }
                config.Initialise(wasPrint);
                return true;
            }
        }

        private OptionsDlg()
        {
            Text = "Options";
            Name = "OptionsDlg";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;

            m_view = Add(new RadioButton { Text = "View settings", Checked = true }, "view", 10, 10, 130);
            m_print = Add(new RadioButton { Text = "Print settings" }, "print", 150, 10, 130);
            // Only m_print is wired: both buttons share one container, so any switch toggles
            // m_print and raises this once.
            m_print.CheckedChanged += new EventHandler(mode_Changed);

            int y = 20;
            for (int i = 0; i < FLAGS.Length; i++)
            {
                // Indices 0, 8 and 12 start the field, modified and watermark groups. Within a
                // group, even indices open a new line and odd ones sit in the right column, so
                // index 9 is at x 210 beside 8.
                if (i == 0 || i == 8 || i == 12)
                {
                    y += 30;
                    Add(new Label { Text = i == 0 ? "Show on fields:" : i == 8 ? "Modified fields:" : "Watermarks:" }, "section" + i, 10, y, 200);
                    y += 20;
                }
                else if (i % 2 == 0)
                {
                    y += 22;
                }
                m_checks[i] = Add(new CheckBox { Text = FLAGTEXTS[i] }, FLAGS[i], 20 + (i % 2) * 190, y, 180);
            }
            y += 30;
            Add(new Label { Text = "Colours (red green blue, 0-255):" }, "coloursLabel", 10, y, 300);
            for (int i = 0; i < COLOURS.Length; i++)
            {
                if (i % 2 == 0) y += 26;
                int x = 20 + (i % 2) * 190;
                Add(new Label { Text = COLOURTEXTS[i] }, COLOURS[i] + "Label", x, y + 3, 80);
                m_colourBoxes[i] = Add(new TextBox(), COLOURS[i], x + 80, y, 90);
            }

            y += 40;
            // OK has no DialogResult so ok_Click can validate the colours before closing; Cancel
            // closes by itself.
            Button ok = Add(new Button { Text = "OK" }, "ok", 224, y, 75);
            Button cancel = Add(new Button { Text = "Cancel", DialogResult = DialogResult.Cancel }, "cancel", 305, y, 75);
            ok.Click += new EventHandler(ok_Click);
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new Size(390, y + 34);
        }

        private void Read(GlobalConfig config, int mode)
        {
            bool draft = false, submitted = false, isChecked = false, issued = false;
            config.GetWatermarkConfig(ref draft, ref submitted, ref isChecked, ref issued);
            // Order must match FLAGS and SetFieldConfig's parameters, followed by the four
            // watermark flags.
            m_flags[mode] = new bool[] { config.GetFieldLock(), config.GetFieldSecures(), config.GetFieldHolds(), config.GetFieldDerived(),
                config.GetFieldSecuredValues(), config.GetShowFieldUnderline(), config.GetShowBorders(), config.GetFieldMarkups(),
                config.GetFieldModified(), config.GetFieldBold(), config.GetFieldItalic(), config.GetModifiedFieldUnderline(),
                draft, submitted, isChecked, issued };
            ArrayList colors = new ArrayList();
            config.GetColorsConfig(colors);
            m_colours[mode] = new string[COLOURS.Length];
            for (int i = 0; i < COLOURS.Length; i++)
            {
                // Expects at least COLOURS.Length Color entries, in SetColorsConfig's order.
                Color c = (Color)colors[i];
                m_colours[mode][i] = c.R + " " + c.G + " " + c.B;
            }
        }

        private void Write(GlobalConfig config, int mode)
        {
            bool[] f = m_flags[mode];
            config.SetFieldConfig(f[0], f[1], f[2], f[3], f[4], f[5], f[6], f[7], f[8], f[9], f[10], f[11]);
            config.SetWatermarkConfig(f[12], f[13], f[14], f[15]);
            ArrayList colors = new ArrayList();
            foreach (string s in m_colours[mode])
            {
                Color c;
                // Only reached after ok_Click validated every colour, so the Black fallback is not
                // expected here.
                ParseColour(s, out c);
                colors.Add(c);
            }
            config.SetColorsConfig(colors);
            config.UpdateConfig(mode == 1);
        }

        /// <summary>Puts a mode's settings into the controls.</summary>
        private void ShowMode(int mode)
        {
            m_mode = mode;
            for (int i = 0; i < FLAGS.Length; i++) m_checks[i].Checked = m_flags[mode][i];
            for (int i = 0; i < COLOURS.Length; i++) m_colourBoxes[i].Text = m_colours[mode][i];
        }

        /// <summary>Takes the controls back into the shown mode's settings.</summary>
        private void SaveMode()
        {
            for (int i = 0; i < FLAGS.Length; i++) m_flags[m_mode][i] = m_checks[i].Checked;
            // The trimmed text is written back to the box too.
            for (int i = 0; i < COLOURS.Length; i++) m_colourBoxes[i].Text = m_colours[m_mode][i] = m_colourBoxes[i].Text.Trim();
        }

        private void mode_Changed(object sender, EventArgs e)
        {
            if (m_loading) return;
            // Saves into the old m_mode before ShowMode switches it.
            SaveMode();
            ShowMode(m_print.Checked ? 1 : 0);
        }

        private void ok_Click(object sender, EventArgs e)
        {
            // Captures the shown mode's edits before both modes are validated.
            SaveMode();
            for (int mode = 0; mode < 2; mode++)
            {
                for (int i = 0; i < COLOURS.Length; i++)
                {
                    Color c;
                    if (!ParseColour(m_colours[mode][i], out c))
                    {
                        m_loading = true;
                        (mode == 1 ? m_print : m_view).Checked = true;
                        m_loading = false;
                        ShowMode(mode);
                        MessageBox.Show(this, "Enter a colour as three numbers from 0 to 255 (red green blue).", CommonUtil.PRODUCTNAME, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        m_colourBoxes[i].Focus();
                        return;
                    }
                }
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Takes three numbers split by spaces and/or commas: "12, 34 56" gives (12, 34, 56). "256
        /// 0 0", two numbers, or null fail and leave c Black.
        /// </summary>
        private static bool ParseColour(string s, out Color c)
        {
            c = Color.Black;
            string[] parts = (s ?? "").Split(new char[] { CommonUtil.SPACE, CommonUtil.COMMA }, StringSplitOptions.RemoveEmptyEntries);
            byte r, g, b;
            if (parts.Length != 3 || !byte.TryParse(parts[0], out r) || !byte.TryParse(parts[1], out g) || !byte.TryParse(parts[2], out b))
            {
                return false;
            }
            c = Color.FromArgb(r, g, b);
            return true;
        }

        /// <summary>
        /// Height is left at the control's default.
        /// </summary>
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
