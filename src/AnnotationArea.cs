/*
 * Keeps one Excel worksheet text box in step with a stored annotation. Init builds the box either
 * from an XML node's attributes or at a selected range, InitTextBoxStyle and UpdateStyle colour it
 * from GlobalConfig, UpdateChanged compares it with saved baselines, and PerformSave posts a
 * create, set or move request through RequestDelegate. These methods share the text box,
 * m_fieldID, the previous text and the rounded position baselines. A null m_fieldID marks an
 * unsaved box, and a null text box marks one to delete. On load, stored coordinates are divided by
 * m_dRatio and shifted by an Excel-version offset; saving reverses both steps.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Web;
using System.Windows.Forms;
using System.Reflection;
using System.Text;
using System.Xml.XPath;
using Excel = Microsoft.Office.Interop.Excel;
using System.Runtime.InteropServices;

namespace LorriNor
{
    class AnnotationArea : AreaBase
    {

        /// <summary>
        /// Server identifier of the annotation. It is null until Init reads one from a node;
        /// PerformSave takes the create path while it is null and sets it back to null after a
        /// delete.
        /// </summary>
        string m_fieldID;

        /// <summary>
        /// Text baseline that UpdateChanged compares the box against. It is reset whenever
        /// TextChanged is set to false or Update loads new text.
        /// </summary>
        string m_sPreviousText = CommonUtil.NOTHING;

        /// <summary>
        /// Markup areas get the markup colour and visibility and are saved with the markup flag
        /// set; read-only areas are never unlocked.
        /// </summary>
        bool m_bMarkup = false;
        bool m_bReadonly = false;

        /// <summary>
        /// Scale between stored coordinates and worksheet points: loading divides by it and saving
        /// multiplies by it.
        /// </summary>
        double m_dRatio = 0;
        bool m_bTextChanged = false;
        bool m_bPosChanged = false;
        /// <summary>
        /// Left and top of the box, rounded to whole points at the last load or save, kept as the
        /// baseline for detecting moves.
        /// </summary>
        int m_nPosX = 0;
        int m_nPosY = 0;
        /// <summary>
        /// Excel version string read at construction. The offset properties pick their constants
        /// from its prefix, and it stays CommonUtil.NOTHING when no worksheet is available.
        /// </summary>
        string m_sAppVersion = CommonUtil.NOTHING;

        public string FIELDID
        {
            get { return m_fieldID; }
        }

        public string VALUE
        {
            get { return m_textBox.Text; }
        }

        public bool TextChanged
        {
            get
            {
                return m_bTextChanged;
            }
            set
            {
                m_bTextChanged = value;
                // Clearing the flag marks the current text as saved by copying it into the
                // baseline; setting the flag to true leaves the baseline alone.
                if (!m_bTextChanged)
                {
                    if (m_textBox != null)
                    {
                        m_sPreviousText = m_textBox.Text;
                    }
                    else
                    {
                        m_sPreviousText = CommonUtil.NOTHING;
                    }
                }
            }
        }

        public bool PositionChanged
        {
            get
            {
                return m_bPosChanged;
            }
            set
            {
                m_bPosChanged = value;
                if (!m_bPosChanged)
                {
                    if (m_textBox != null)
                    {

                        // Rounding goes away from zero, so 12.5 becomes 13, matching the
                        // comparison in UpdateChanged.
                        m_nPosX = (int)Math.Round(m_textBox.Left, MidpointRounding.AwayFromZero);
                        m_nPosY = (int)Math.Round(m_textBox.Top, MidpointRounding.AwayFromZero);
                    }
                    else
                    {
                        m_nPosY = 0;
                        m_nPosX = 0;
                    }
                }
            }
        }

        public bool MARKUPFIELD
        {
            get { return m_bMarkup; }
        }

        private void CreateTextBox(Excel.Worksheet worksheet, string xPos, string yPos, string value)
        {
            double x;
            double y;
            // A value that does not parse leaves the coordinate at 0.
            Double.TryParse(xPos, out x);
            Double.TryParse(yPos, out y);
            // Negative stored coordinates are mirrored to positive, so -30 is handled like 30.
            if (x < 0)
            {
                x = -x;
            }
            if (y < 0)
            {
                y = -y;
            }

            Excel.TextBoxes tbs = (Excel.TextBoxes)worksheet.TextBoxes(Missing.Value);

            // Each coordinate is scaled down by the ratio, shifted back by the version offset and
            // clamped at 0. For example, x = 150 with ratio 1.5 gives 100, and the left edge is
            // 100 minus the X offset when 100 exceeds that offset, otherwise 0. Width 300 and
            // height 8 are only starting sizes, since InitTextBoxStyle turns on AutoSize.
            m_textBox = tbs.Add(((x / m_dRatio) > POSITION_OFFSET_X) ? (x / m_dRatio) - POSITION_OFFSET_X : 0,
                ((y / m_dRatio) > POSITION_OFFSET_Y ? (y / m_dRatio) - POSITION_OFFSET_Y : 0), 300, 8);
            m_textBox.Text = value;

            // The baselines come from where Excel actually placed the box, not from the computed
            // values.
            m_nPosX = (int)Math.Round(m_textBox.Left, MidpointRounding.AwayFromZero);
            m_nPosY = (int)Math.Round(m_textBox.Top, MidpointRounding.AwayFromZero);
            InitTextBoxStyle();
        }

        public AnnotationArea(bool bMarkup, bool bReadonly, double dRatio, Page page)
        {
            m_bMarkup = bMarkup;
            m_bReadonly = bReadonly;
            m_dRatio = dRatio;
            m_page = page;
            if (m_page != null && m_page.WORKSHEET != null)
            {
                m_sAppVersion = m_page.WORKSHEET.Application.Version;
            }
        }


        /// <summary>
        /// Requires the text box and m_page to exist. The font follows one of three cases. A state
        /// equal to CommonUtil.ZERO resets it to plain text, and so does GlobalConfig reporting no
        /// modified-field styling. Otherwise the configured markup or modified colour, underline,
        /// bold and italic are applied.
        /// </summary>
        public void InitTextBoxStyle()
        {
            m_textBox.AutoSize = true;
            m_textBox.ShapeRange.Line.Visible = Microsoft.Office.Core.MsoTriState.msoFalse;
            m_textBox.ShapeRange.Fill.Visible = Microsoft.Office.Core.MsoTriState.msoFalse;

            ArrayList arColor = new ArrayList();
            // GlobalConfig fills the colour list, which is indexed by MarkupConfig values below.
            GlobalConfig.GetInstance().GetColorsConfig(arColor);

            // The sheet font is applied only when both its name and size are non-empty.
            if (m_page.SHEETFONTNAME != null && m_page.SHEETFONTNAME.ToString().Length > 0 &&
                m_page.SHEETFONTSIZE != null && m_page.SHEETFONTSIZE.ToString().Length > 0)
            {
                m_textBox.Font.Name = m_page.SHEETFONTNAME;
                m_textBox.Font.Size = m_page.SHEETFONTSIZE;
            }

            if (m_strState.Equals(CommonUtil.ZERO))
            {
                m_textBox.Font.Italic = false;
                m_textBox.Font.Bold = false;
                m_textBox.Font.ColorIndex = 0;
                m_textBox.Font.Underline = Excel.XlUnderlineStyle.xlUnderlineStyleNone;
            }
            else if (GlobalConfig.GetInstance().GetFieldModified())
            {
                if (m_bMarkup)
                {
                    Color userColor = (Color)arColor[(int)GlobalConfig.MarkupConfig.MarkupFieldColor];
                    m_textBox.Font.Color = ColorTranslator.ToOle(userColor);
                    // Markup boxes also follow the global markup visibility setting.
                    m_textBox.Visible = GlobalConfig.GetInstance().GetFieldMarkups();

                }
                else
                {
                    Color userColor = (Color)arColor[(int)GlobalConfig.MarkupConfig.ModifiedFieldColor];
                    m_textBox.Font.Color = ColorTranslator.ToOle(userColor);

                }
                if (GlobalConfig.GetInstance().GetModifiedFieldUnderline())
                {
                    m_textBox.Font.Underline = Excel.XlUnderlineStyle.xlUnderlineStyleSingle;
                }
                else
                {
                    m_textBox.Font.Underline = Excel.XlUnderlineStyle.xlUnderlineStyleNone;
                }
                if (GlobalConfig.GetInstance().GetFieldBold())
                {
                    m_textBox.Font.Bold = true;
                }
                else
                {
                    m_textBox.Font.Bold = false;
                }
                if (GlobalConfig.GetInstance().GetFieldItalic())
                {
                    m_textBox.Font.Italic = true;
                }
                else
                {
                    m_textBox.Font.Italic = false;
                }
            }
            else
            {
                m_textBox.Font.Italic = false;
                m_textBox.Font.Bold = false;
                m_textBox.Font.ColorIndex = 0;
                m_textBox.Font.Underline = Excel.XlUnderlineStyle.xlUnderlineStyleNone;
            }
            // Editable areas get an unlocked shape and text so they can be typed into on a
            // protected sheet. Read-only ones keep the lock state Excel gives a new box.
            if (!m_bReadonly)
            {
                m_textBox.Locked = false;
                m_textBox.LockedText = false;
            }
            try
            {
                m_textBox.BringToFront();
            }
            catch (Exception)
            {
                //Text box may be deleted
            }
        }

        /// <summary>
        /// Returns false when the node has no field ID or its attributes cannot be read. Once those
        /// steps succeed it returns true, even if the box could not be created.
        /// </summary>
        public bool Init(Excel.Worksheet worksheet, XPathNavigator node)
        {
            string fieldID = node.GetAttribute(CommonUtil.FIELDID, "");
            if (fieldID.Length < 1)
            {
                return false;
            }
            m_fieldID = fieldID;
            string xPos = "";
            string yPos = "";
            string value = "";
            string state = "";
            try
            {
                xPos = node.GetAttribute(CommonUtil.X, "");
                yPos = node.GetAttribute(CommonUtil.Y, "");
                value = node.GetAttribute(CommonUtil.VALUE, "");
                state = node.GetAttribute(CommonUtil.STATE, "");
            }
            catch (Exception)
            {
                return false;
            }
            m_strState = state;
            try
            {
                // The object returned by UnprotectPage is disposed when the block ends, whether or
                // not CreateTextBox throws.
                using (m_page.UnprotectPage())
                {
                    CreateTextBox(worksheet, xPos, yPos, value);

                    // An empty value keeps the previous-text baseline unchanged, which for a new
                    // area is CommonUtil.NOTHING.
                    if (value.Length > 0)
                    {
                        m_sPreviousText = value;
                    }
                }
            }
            catch (Exception)
            {
                //Field may be deleted
            }
            return true;
        }

        /// <summary>
        /// Creates a new, unsaved box at the range's top-left corner and selects it. With no field
        /// ID, the next PerformSave sends a create request.
        /// </summary>
        public void Init(Microsoft.Office.Interop.Excel.Range range)
        {
            Excel.TextBoxes tbs = (Excel.TextBoxes)range.Worksheet.TextBoxes(Missing.Value);

            m_textBox = tbs.Add((double)range.Left, (double)range.Top, 300, 8);

            InitTextBoxStyle();
            m_textBox.Select(Missing.Value);
        }

        /// <summary>
        /// Always returns true. Each branch posts its request through RequestDelegate and does not
        /// read the response buffer.
        /// </summary>
        public bool PerformSave(string strDatasheetStatus, string datasheetID, string pageID)
        {
            double curLeft, curTop;

            // No text box means the area was deleted. A saved annotation gets a set request whose
            // value is CommonUtil.NOTHING, and the field ID is then cleared so later saves send
            // nothing.
            if (m_textBox == null)
            {
                // delete
                if (m_fieldID != null)
                {
                    StringBuilder reqbuf = new StringBuilder();
                    reqbuf.AppendFormat(CommonUtil.SETANNOTATION_REQUEST
                    , datasheetID
                    , strDatasheetStatus
                    , pageID
                    , m_fieldID
                    , CommonUtil.NOTHING);
                    StringBuilder respbuf = new StringBuilder();
                    RequestDelegate.GetInstance().PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN
                        , CommonUtil.SETANNOTATION_REQUEST_METHOD, reqbuf.ToString(), respbuf, true);
                }
                m_fieldID = null;
                return true;
            }
            curLeft = m_textBox.Left;
            curTop = m_textBox.Top;

            // An unsaved box is sent as a new annotation only if it has text. Either way it is
            // removed from the sheet afterwards, so this area holds no box and no field ID after
            // the call.
            if (m_fieldID == null)
            {
                // Create
                String textboxValue = m_textBox.Text;

                if (textboxValue.Length > 0)
                {
                    StringBuilder reqbuf = new StringBuilder();
                    if (m_bMarkup)
                    {
                        // Coordinates are the reverse of CreateTextBox: if the X offset were 5, a
                        // left edge of 95 with ratio 1.5 would be sent as 150. The last argument
                        // flags the annotation as markup.
                        reqbuf.AppendFormat(CommonUtil.CREATEANNOTATION_REQUEST
                        , datasheetID
                        , strDatasheetStatus
                        , pageID
                        , HttpUtility.HtmlEncode(textboxValue)
                        , ((m_textBox.Left + POSITION_OFFSET_X) * m_dRatio).ToString()
                        , ((m_textBox.Top + POSITION_OFFSET_Y) * m_dRatio).ToString()
                        , CommonUtil.ONE);
                    }
                    else
                    {
                        reqbuf.AppendFormat(CommonUtil.CREATEANNOTATION_REQUEST
                        , datasheetID
                        , strDatasheetStatus
                        , pageID
                        , HttpUtility.HtmlEncode(textboxValue)
                        , ((m_textBox.Left + POSITION_OFFSET_X) * m_dRatio).ToString()
                        , ((m_textBox.Top + POSITION_OFFSET_Y) * m_dRatio).ToString()
                        , CommonUtil.ZERO);

                    }
                    StringBuilder respbuf = new StringBuilder();
                    RequestDelegate.GetInstance().PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN
                        , CommonUtil.CREATEANNOTATION_REQUEST_METHOD, reqbuf.ToString(), respbuf, true);

                }
                m_textBox.Delete();
                m_textBox = null;
            }
            else
            {
                // The text is sent HTML-encoded, and clearing TextChanged makes the sent text the
                // new baseline.
                if (TextChanged)
                {
                    StringBuilder reqbuf = new StringBuilder();
                    reqbuf.AppendFormat(CommonUtil.SETANNOTATION_REQUEST
                        , datasheetID
                        , strDatasheetStatus
                        , pageID
                        , m_fieldID
                        , HttpUtility.HtmlEncode(m_textBox.Text));
                    StringBuilder respbuf = new StringBuilder();
                    RequestDelegate.GetInstance().PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN
                        , CommonUtil.SETANNOTATION_REQUEST_METHOD, reqbuf.ToString(), respbuf, true);

                    TextChanged = false;
                }
                // A move is sent only when the box still has text other than CommonUtil.NOTHING.
                // Clearing PositionChanged afterwards records the current rounded position as the
                // baseline.
                if (PositionChanged && m_textBox != null && m_textBox.Text != CommonUtil.NOTHING)
                {
                    m_textBox.Left = curLeft;
                    m_textBox.Top = curTop;
                    StringBuilder reqbuf = new StringBuilder();
                    reqbuf.AppendFormat(CommonUtil.MOVEANNOTATION_REQUEST
                        , datasheetID
                        , strDatasheetStatus
                        , pageID
                        , m_fieldID
                        , ((m_textBox.Left + POSITION_OFFSET_X) * m_dRatio).ToString()
                        , ((m_textBox.Top + POSITION_OFFSET_Y) * m_dRatio).ToString());
                    // Any literal SHOULDBEREPLACE5 left in the formatted request is replaced with
                    // the datasheet status.
                    reqbuf.Replace("SHOULDBEREPLACE5", strDatasheetStatus);
                    StringBuilder respbuf = new StringBuilder();
                    RequestDelegate.GetInstance().PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN
                        , CommonUtil.MOVEANNOTATION_REQUEST_METHOD, reqbuf.ToString(), respbuf, true);

                    PositionChanged = false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reloads text, position and colour from a node into an existing box, and returns quietly
        /// if the attributes cannot be read or no box exists. The text and position baselines are
        /// reset to the loaded values, but the change flags are not cleared.
        /// </summary>
        public void Update(XPathNavigator node)
        {
            string xPos = "";
            string yPos = "";
            string value = "";
            string state = "";
            try
            {
                xPos = node.GetAttribute(CommonUtil.X, "");
                yPos = node.GetAttribute(CommonUtil.Y, "");
                value = node.GetAttribute(CommonUtil.VALUE, "");
                state = node.GetAttribute(CommonUtil.STATE, "");
            }
            catch (Exception)
            {
                return;
            }
            if (m_textBox == null)
            {
                return;
            }
            // A non-zero state recolours only non-markup boxes. A zero state resets italic, bold
            // and colour but leaves the underline as it was.
            if (!state.Equals(CommonUtil.ZERO))
            {
                ArrayList arColor = new ArrayList();
                GlobalConfig.GetInstance().GetColorsConfig(arColor);
                if (!m_bMarkup)
                {
                    Color userColor = (Color)arColor[(int)GlobalConfig.MarkupConfig.ModifiedFieldColor];
                    m_textBox.Font.Color = ColorTranslator.ToOle(userColor);
                }
            }
            else
            {
                m_textBox.Font.Italic = false;
                m_textBox.Font.Bold = false;
                m_textBox.Font.ColorIndex = 0;
            }

            if (m_textBox != null)
            {
                m_textBox.Text = value;
                m_sPreviousText = value;

                double x;
                double y;
                Double.TryParse(xPos, out x);
                Double.TryParse(yPos, out y);

                // Uses the same scaling and clamping as CreateTextBox, except that negative
                // coordinates are not mirrored first.
                m_textBox.Left = ((x / m_dRatio) > POSITION_OFFSET_X) ? (x / m_dRatio) - POSITION_OFFSET_X : 0;
                m_nPosX = (int)Math.Round(m_textBox.Left, MidpointRounding.AwayFromZero);
                m_textBox.Top = ((y / m_dRatio) > POSITION_OFFSET_Y) ? (y / m_dRatio) - POSITION_OFFSET_Y : 0;
                m_nPosY = (int)Math.Round(m_textBox.Top, MidpointRounding.AwayFromZero);
            }
        }
        /// <summary>
        /// Sets TextChanged or PositionChanged when the box differs from its baselines, and returns
        /// whether either flag is set. It never clears them, so a change stays reported until
        /// PerformSave resets the flag. The text comparison is case-sensitive, and positions are
        /// compared after the same away-from-zero rounding.
        /// </summary>
        public bool UpdateChanged()
        {
            if (m_textBox != null)
            {
                try
                {
                    String value = m_textBox.Text;
                    if (String.Compare(
                       m_sPreviousText, value, false) != 0)
                    {
                        TextChanged = true;
                    }
                    if (((int)Math.Round(m_textBox.Top, MidpointRounding.AwayFromZero) != m_nPosY)
                        || ((int)Math.Round(m_textBox.Left, MidpointRounding.AwayFromZero) != m_nPosX))
                    {
                        PositionChanged = true;
                    }
                }
                catch (COMException)
                {
                    // A COM failure while reading the box is treated as the box having gone from
                    // the sheet. Dropping the reference makes the next PerformSave take the delete
                    // path, and returning true reports a change.
                    m_textBox = null;
                    return true;
                }

            }
            return TextChanged || PositionChanged;
        }
        /// <summary>
        /// Removes the shape from the sheet; the null reference then makes PerformSave send the
        /// delete request.
        /// </summary>
        public void Delete()
        {
            if (m_textBox != null)
            {
                m_textBox.Delete();
                m_textBox = null;
            }
        }

        public void ShowHideMarkupField(bool bVisble)
        {
            if (!bVisble)
            {
                m_textBox.Visible = false;
            }
            else
            {
                m_textBox.Visible = true;
            }
        }

        /// <summary>
        /// Restyles the box from m_strState parsed as an integer. Styling is applied only when the
        /// modified bit is set or the state is empty, so a non-numeric state parses as 0 and leaves
        /// the box unchanged.
        /// </summary>
        public void UpdateStyle()
        {
            int n = 0;
            int.TryParse(m_strState, out n);
            int m = n & (int)DatasheetCellStyle.STYLE_CELL_MODIFIED_MASK;
            if (m != 0 || m_strState.Length <= 0)
            {
                if (GlobalConfig.GetInstance().GetFieldModified())
                {
                    ArrayList arColor = new ArrayList();
                    GlobalConfig.GetInstance().GetColorsConfig(arColor);

                    if (GlobalConfig.GetInstance().GetModifiedFieldUnderline())
                    {
                        m_textBox.Font.Underline = Excel.XlUnderlineStyle.xlUnderlineStyleSingle;
                    }
                    else
                    {
                        m_textBox.Font.Underline = Excel.XlUnderlineStyle.xlUnderlineStyleNone;
                    }
                    if (GlobalConfig.GetInstance().GetFieldBold())
                    {
                        m_textBox.Font.Bold = true;
                    }
                    else
                    {
                        m_textBox.Font.Bold = false;
                    }
                    if (GlobalConfig.GetInstance().GetFieldItalic())
                    {
                        m_textBox.Font.Italic = true;
                    }
                    else
                    {
                        m_textBox.Font.Italic = false;
                    }

                    if (m_bMarkup)
                    {
                        Color userColor = (Color)arColor[(int)GlobalConfig.MarkupConfig.MarkupFieldColor];
                        m_textBox.Font.Color = ColorTranslator.ToOle(userColor);
                    }
                    else
                    {
                        Color userColor = (Color)arColor[(int)GlobalConfig.MarkupConfig.ModifiedFieldColor];
                        m_textBox.Font.Color = ColorTranslator.ToOle(userColor);

                    }
                }
                else
                {
                    m_textBox.Font.Italic = false;
                    m_textBox.Font.Bold = false;
                    m_textBox.Font.ColorIndex = 0;
                    m_textBox.Font.Underline = Excel.XlUnderlineStyle.xlUnderlineStyleNone;
                }
            }
        }

        /// <summary>
        /// Horizontal shift between stored and worksheet positions, chosen by whether the Excel
        /// version string starts with the 2003 major version number.
        /// </summary>
        public double POSITION_OFFSET_X
        {
            get
            {
                // m_sAppVersion example 11.x 
                if (m_sAppVersion.StartsWith(CommonUtil.MAJOR_VERSION_EXCEL_2003.ToString()))
                {
                    return CommonUtil.ANNOTATION_POSITION_OFFSET_X_2003;
                }
                else
                {
                    return CommonUtil.ANNOTATION_POSITION_OFFSET_X_2007;
                }
            }
        }


        /// <summary>
        /// Vertical counterpart of POSITION_OFFSET_X, chosen the same way.
        /// </summary>
        public double POSITION_OFFSET_Y
        {
            get
            {
                // m_sAppVersion example 11.x 
                if (m_sAppVersion.StartsWith(CommonUtil.MAJOR_VERSION_EXCEL_2003.ToString()))
                {
                    return CommonUtil.ANNOTATION_POSITION_OFFSET_Y_2003;
                }
                else
                {
                    return CommonUtil.ANNOTATION_POSITION_OFFSET_Y_2007;
                }
            }
        }

        /// <summary>
        /// Disposes the base part first, then releases the text box COM object.
        /// </summary>
        public override void dispose()
        {
            base.dispose();
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Release errors are swallowed, and the reference is cleared even when no box was held, so
        /// a second call does nothing further.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (m_textBox != null)
            {
                try
                {
                    ExcelBandage.ExcelBandageBase.Release(m_textBox, true);
                }
                catch (Exception)
                {
                }
            }
            m_textBox = null;
        }
    }
}
