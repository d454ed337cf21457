using System.Drawing;
using System.Windows.Forms;

namespace LorriNor
{
    /// <summary>Which parts of a sketch field to clear; a part that is not there cannot be chosen.</summary>
    internal class ClearSketchFieldsPresenter
    {
        /// <summary>
        /// disabled: the part is not there; untouched: there but not chosen; unset: chosen to be
        /// cleared.
        /// </summary>
        public enum ButtonState { disabled, untouched, unset }

        public ButtonState PreviewImage { get; set; }
        public ButtonState Attachment { get; set; }
        public ButtonState OleObject { get; set; }
    }

    /// <summary>Asks which parts of a sketch field to clear.</summary>
    internal class ClearSketchFieldsForm : Form
    {
        private ClearSketchFieldsPresenter m_presenter;
        private readonly CheckBox m_preview = new CheckBox { Name = "previewImage", Text = "Preview image", Location = new Point(12, 12), AutoSize = true };
        private readonly CheckBox m_attachment = new CheckBox { Name = "attachment", Text = "Attachment", Location = new Point(12, 38), AutoSize = true };
        private readonly CheckBox m_ole = new CheckBox { Name = "oleObject", Text = "OLE object", Location = new Point(12, 64), AutoSize = true };

        public ClearSketchFieldsForm()
        {
            Text = "Clear Sketch Field";
            Name = "ClearSketchFieldsForm";
            Button ok = new Button { Name = "ok", Text = "OK", DialogResult = DialogResult.OK, Location = new Point(12, 95), Size = new Size(74, 23) };
            Button cancel = new Button { Name = "cancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(100, 95), Size = new Size(74, 23) };
            // The presenter is changed only on OK; Cancel leaves it as it was. Presenter must be
            // set before the form is shown.
            ok.Click += delegate
            {
                m_presenter.PreviewImage = Toggle(m_presenter.PreviewImage, m_preview);
                m_presenter.Attachment = Toggle(m_presenter.Attachment, m_attachment);
                m_presenter.OleObject = Toggle(m_presenter.OleObject, m_ole);
            };
            Controls.AddRange(new Control[] { m_preview, m_attachment, m_ole, ok, cancel });
            // Enter acts as OK and Esc as Cancel.
            AcceptButton = ok;
            CancelButton = cancel;
            ClientSize = new Size(190, 130);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
        }

        public ClearSketchFieldsPresenter Presenter
        {
            get { return m_presenter; }
            set
            {
                m_presenter = value;
                // The value must not be null. Only the enabled state is set; the boxes keep
                // whatever ticks they have.
                m_preview.Enabled = value.PreviewImage != ClearSketchFieldsPresenter.ButtonState.disabled;
                m_attachment.Enabled = value.Attachment != ClearSketchFieldsPresenter.ButtonState.disabled;
                m_ole.Enabled = value.OleObject != ClearSketchFieldsPresenter.ButtonState.disabled;
            }
        }

        private static ClearSketchFieldsPresenter.ButtonState Toggle(ClearSketchFieldsPresenter.ButtonState state, CheckBox box)
        {
            // A disabled part stays disabled even if its box is ticked. A ticked box gives unset.
            // An unticked one keeps the earlier state, so an earlier unset stays unset.
            return state != ClearSketchFieldsPresenter.ButtonState.disabled && box.Checked ? ClearSketchFieldsPresenter.ButtonState.unset : state;
        }
    }
}
