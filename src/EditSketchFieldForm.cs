using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace LorriNor
{
    /// <summary>
    /// What a sketch field holds: a preview image and an attachment chosen from files, or an OLE object.
    /// </summary>
    internal class EditSketchFieldForm : Form
    {
        /// <summary>
        /// The path the dialog was given for the preview, shown in this box until the user browses
        /// or clears it.
        /// </summary>
        private readonly TextBox m_preview = new TextBox { Name = "preview", Location = new Point(90, 12), Size = new Size(220, 20) };
        private readonly TextBox m_attachment = new TextBox { Name = "attachment", Location = new Point(90, 42), Size = new Size(220, 20) };

        public EditSketchFieldForm()
        {
            Text = "Edit Sketch Field";
            Name = "EditSketchFieldForm";
            Controls.Add(new Label { Text = "Image", Location = new Point(9, 15), Size = new Size(80, 20) });
            Controls.Add(new Label { Text = "Attachment", Location = new Point(9, 45), Size = new Size(80, 20) });
            Controls.Add(m_preview);
            Controls.Add(m_attachment);
            // Each browse row gets a "..." button that fills the box from a file dialog and an "X"
            // button that empties it.
            AddBrowse("browsePreview", 12, m_preview, "Images|*.bmp;*.png;*.jpg;*.jpeg;*.gif;*.wmf;*.emf|All files|*.*");
            AddBrowse("browseAttachment", 42, m_attachment, "All files|*.*");
            Button ole = new Button { Name = "insertOle", Text = "Insert OLE object...", Location = new Point(9, 75), Size = new Size(140, 23) };
            // Closes the dialog with OK and leaves both path boxes as they were, so callers must
            // test InsertObjectOle before they read the paths.
            ole.Click += delegate { InsertObjectOle = true; DialogResult = DialogResult.OK; };
            Button ok = new Button { Name = "ok", Text = "OK", DialogResult = DialogResult.OK, Location = new Point(160, 110), Size = new Size(74, 23) };
            Button cancel = new Button { Name = "cancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(240, 110), Size = new Size(74, 23) };
            Controls.AddRange(new Control[] { ole, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new Size(400, 145);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
        }

        /// <summary>
        /// Places both buttons right of the box, one pixel above the box's own top so that the rows
        /// line up.
        /// </summary>
        private void AddBrowse(string name, int top, TextBox box, string filter)
        {
            Button browse = new Button { Name = name, Text = "...", Location = new Point(315, top - 1), Size = new Size(30, 22) };
            browse.Click += delegate
            {
                using (OpenFileDialog dlg = new OpenFileDialog { Filter = filter })
                {
                    // Cancelling the file dialog leaves the box unchanged.
                    if (dlg.ShowDialog(this) == DialogResult.OK)
                    {
                        box.Text = dlg.FileName;
                    }
                }
            };
            // The clear button is named from the browse button, e.g. "browsePreview" gives
            // "clearPreview".
            Button clear = new Button { Name = name.Replace("browse", "clear"), Text = "X", Location = new Point(350, top - 1), Size = new Size(30, 22) };
            clear.Click += delegate { box.Text = ""; };
            Controls.Add(browse);
            Controls.Add(clear);
        }

        public bool InsertObjectOle { get; private set; }

        // the file's full path; its name is taken from the path unless it was given with a path kept as it was
        // (a sketch read from the server is kept in a temporary file under another name)
        private string m_previewName, m_previewNamePath, m_attachmentName, m_attachmentNamePath;

        /// <summary>
        /// Setting the path also records it as the path the given name belongs to; null is stored
        /// as "".
        /// </summary>
        public string PreviewFilePath { get { return m_preview.Text; } set { m_preview.Text = m_previewNamePath = value ?? ""; } }
        public string PreviewFileName
        {
            // The given name applies only while the box still holds exactly the path that was set.
            // Example: path "a1.tmp" with name "sketch.png" gives "sketch.png"; after browsing to
            // "plan.png" it gives "plan.png"; an empty box gives "".
            get { return m_preview.Text.Length == 0 ? "" : m_preview.Text == m_previewNamePath && !string.IsNullOrEmpty(m_previewName) ? m_previewName : Path.GetFileName(m_preview.Text); }
            set { m_previewName = value; }
        }
        public string AttachmentFilePath { get { return m_attachment.Text; } set { m_attachment.Text = m_attachmentNamePath = value ?? ""; } }
        public string AttachmentFileName
        {
            get { return m_attachment.Text.Length == 0 ? "" : m_attachment.Text == m_attachmentNamePath && !string.IsNullOrEmpty(m_attachmentName) ? m_attachmentName : Path.GetFileName(m_attachment.Text); }
            set { m_attachmentName = value; }
        }
    }
}
