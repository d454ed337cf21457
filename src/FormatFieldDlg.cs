using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace LorriNor
{
    /// <summary>The alignment of the selected fields.</summary>
    internal class FormatFieldDlg : Form
    {
        private ArrayList m_selectedFields; // IArea; only the ValueAreas are formatted
        private ComboBox m_alignment;

        /// <summary>
        /// A null list is treated as empty.
        /// </summary>
        public FormatFieldDlg(ArrayList fields)
        {
            m_selectedFields = fields ?? new ArrayList();

            // the alignment the selected fields share, else "(Unchanged)"
            string common = null;
            foreach (object f in m_selectedFields)
            {
                ValueArea va = f as ValueArea;
                if (va == null) continue;
                string a = va.ALIGNMENT ?? "";
                // Example: alignments "1" and "1" give "1", while "1" and "2" give "", and "" then
                // stays. With no ValueAreas, common stays null.
                common = (common == null || common == a) ? a : "";
            }
            int sel;
            // A value that is null, not numeric or out of range gives -1, shown as "(Unchanged)".
            if (!int.TryParse(common, out sel) || sel < 0 || sel >= CommonUtil.ALIGNS.Length) sel = -1;

            Text = "Format Fields";
            Name = "FormatFieldDlg";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(260, 86);

            Controls.Add(new Label { Name = "alignmentLabel", Text = "Alignment:", Location = new Point(10, 15), AutoSize = true });
            m_alignment = new ComboBox { Name = "alignment", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(90, 12), Width = 160 };
            m_alignment.Items.Add("(Unchanged)");
            m_alignment.Items.AddRange(CommonUtil.ALIGNS);
            // Item 0 is "(Unchanged)", so a list index is an ALIGNS index + 1; getAlignment
            // subtracts the 1 again.
            m_alignment.SelectedIndex = sel + 1;
            Controls.Add(m_alignment);

            Button ok = new Button { Name = "ok", Text = "OK", Location = new Point(94, 52), Size = new Size(75, 24) };
            Button cancel = new Button { Name = "cancel", Text = "Cancel", Location = new Point(175, 52), Size = new Size(75, 24), DialogResult = DialogResult.Cancel };
            ok.Click += new EventHandler(ok_Click);
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>The chosen alignment: an index into CommonUtil.ALIGNS, -1 = unchanged.</summary>
        public void getAlignment(out int nAlignment)
        {
            nAlignment = m_alignment.SelectedIndex - 1;
        }

        private void ok_Click(object sender, EventArgs e)
        {
            // Only OK formats fields; Cancel closes through its DialogResult and changes nothing.
            foreach (object f in m_selectedFields)
            {
                if (f is ValueArea)
                {
                    ((ValueArea)f).SetFieldFormat(this);
                }
            }
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
