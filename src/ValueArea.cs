/*
 * Binds one field of a datasheet to an Excel range and keeps the cell's value, alignment, font
 * emphasis, bottom-border underline, read-only shading and a small status label in step with XML
 * nodes that carry a value, an alignment and an integer state bit mask. Init is called first with
 * the field's message node. It records the state and alignment, captures the cell's original
 * underline border and emphasis, and then runs InitRangeFormula, InitFieldStatus, InitUnderLine,
 * InitFont and UpdateFieldStyle in that order. SetValue later applies newer nodes and rewrites
 * only the aspects that differ from the stored m_value, alignment, m_FontSetting and m_bReadOnly.
 * m_strState is shared by IsIssued, IsMissing, InitFieldStatus, UpdateFieldStyle and IsHidden, and
 * each parses it again as an integer. Requests to change the format, confirm a class or read field
 * properties go out through RequestDelegate.
 */
using Microsoft.Office.Interop.Excel;
using System;
using System.Xml.XPath;
using System.Globalization;
using System.Collections;
using System.Drawing;
using System.Text;
using System.Threading;
using ExcelBandage;
using System.Runtime.InteropServices;
using System.Web;

namespace LorriNor
{
    /// <summary>
    /// Abstract: each concrete field kind supplies ParseDisplayText, which Init and SetValue use to
    /// turn a node into the text written to the cell. Most styling methods read colours from
    /// GlobalConfig's colour list, indexed by a MarkupConfig value cast to int.
    /// </summary>
    abstract class ValueArea : AreaBase
    {
        /// <summary>
        /// Exposed through FORMAT, and copied from the source area when CopyFrom takes the
        /// substitution path.
        /// </summary>
        protected string m_Format; //used to preserve format

        //a string point to the selected font settings for bold/italic/underline
        protected string m_FontConf;
        /// <summary>
        /// Last display text written for the field, starting as CommonUtil.NOTHING. SetValue
        /// compares new text against it to skip unchanged writes, HideArea restores it when a field
        /// is shown again, and UpdateFieldStyle uses its length to decide whether secured-value
        /// handling applies.
        /// </summary>
        protected string m_value;
        /// <summary>
        /// When true, SetValue keeps the current m_value and cell text even if the node's display
        /// text differs.
        /// </summary>
        public bool SETLINKEDVALUEFLAG
        {
            get { return setByLinkedRadiobox; }
            set { setByLinkedRadiobox = value; }
        }
        /// <summary>
        /// Raw VALUE attribute of the last node given to SetValue; CopyFrom copies it between
        /// numeric areas.
        /// </summary>
        protected string m_realValue;
        /// <summary>
        /// Alignment code as sent by the server: "0" left, "1" right, "2" centre (see
        /// SetAlignment). SetFieldFormat parses it as an int, so it must stay numeric or empty.
        /// </summary>
        protected string m_sAlignment;
        /// <summary>
        /// Last vertical alignment applied; SetValue compares against it so the cell is only
        /// written when the value changes.
        /// </summary>
        protected FieldPropertyModel.VerticalAlignmentEnum m_verticalAlignment;
        protected bool setByLinkedRadiobox = false;

        // the class this control is bound to
        protected string m_sClassMappedToField;
        //whether to show specialmask or not
        public override bool SHOWSPECIALMASK
        {
            // True exactly when a status text box currently exists for this field.
            get
            {
                if (m_textBox != null)
                    return true;
                else
                    return false;
            }
        }
       
        public virtual string VALUE
        {
            get
            {
                return m_value;
            }
        }

        /// <summary>
        /// Status label shape placed beside the range; it is created in InitFieldStatus and deleted
        /// there or in CleanBeforeDel.
        /// </summary>
        public TextBox TEXTBOX
        {
            get
            {
                return m_textBox;
            }
            set
            {
                m_textBox = value;
            }
        }
        /// <summary>
        /// Filled by Init only for areas whose repeat index is zero or negative and whose cell
        /// already had a bottom border; InitUnderLine reads it only when m_bHasOriginalTabUnderline
        /// is set.
        /// </summary>
        protected BorderProperty m_OriginalTabUnderlineProperty;//save the original style of the underline before modified
        protected bool m_bHasOriginalTabUnderline;//save whether it has an underline before modified

        /// <summary>
        /// ListSeparator is Excel's international list separator. SubListSeparator is a comma
        /// unless that equals ListSeparator, in which case it is a semicolon; for example, a locale
        /// whose list separator is "," gets ";".
        /// </summary>
        protected string ListSeparator, SubListSeparator;

        /// <summary>
        /// Bit 1 = bold, 2 = italic, 4 = underline. Init sets a bit when the cell already had that
        /// emphasis and the modified-field setting for it is on. SetFontEmphasis leaves emphasis
        /// alone for set bits, and it clears all bits when the page has OverrideInitOptions.
        /// </summary>
        protected int m_OriginalFieldStyle = 0;//save the original style of Bold, Italic, Underline of the field before modified
        public ValueArea(string id, Microsoft.Office.Interop.Excel.Range range, string targetId, Page page, int idx)
            : base(id, range, targetId, page, idx)
        {
            // Empty m_FontConf means SetFontEmphasis has not yet recorded the cell's first-seen
            // bold state.
            m_Format = string.Empty;
            m_FontConf = string.Empty;

            m_value = CommonUtil.NOTHING;
            m_realValue = CommonUtil.NOTHING;
            m_sClassMappedToField = CommonUtil.NOTHING;


            // The Application indexer returns object, so the result is cast to string.
            ListSeparator = (string)m_range.Application[XlApplicationInternational.xlListSeparator];
            SubListSeparator = ",";
            if (ListSeparator.Equals(SubListSeparator)) SubListSeparator = ";";

       }
        /// <summary>
        /// Builds the text to show in the cell from a field node; both Init and SetValue write its
        /// result into m_value.
        /// </summary>
        public abstract string ParseDisplayText(XPathNavigator node);

        // each field kind saves in its own way
        public bool PerformSave()
        {
            // Dispatches through the IArea interface, so the result is whatever this object's
            // IArea.PerformSave returns.
            return ((IArea)this).PerformSave();
        }

        //ABIT-2375
        public override void dispose()
        {
            // The base cleanup runs first. The text box and range fields are then released and set
            // to null, so a second dispose call skips them.
            base.dispose();

            ExcelBandageBase.Release(m_OriginalTabUnderlineProperty,false);

            if (m_textBox != null)
            {
                ExcelBandageBase.Release(m_textBox, false);
                m_textBox = null;
            }

            if (m_range != null)
            {
                ExcelBandageBase.Release(m_range, false);
                m_range = null;
            }
        }

        /// <summary>
        /// Formats a raw numeric string through RequestDelegate. An empty realValue returns
        /// CommonUtil.NOTHING. Otherwise the first '*' is removed from the format. When bReal is
        /// true the value is parsed with en-US rules, so "1234.5" is read with a dot whatever the
        /// UI culture is; when false it is parsed with Int32.Parse. Parse exceptions reach the
        /// caller.
        /// </summary>
        protected string setPropertyValue(string realValue, string format, bool bReal)
        {
            if (realValue != "")
            {
                string sFormat = string.Empty;
                string returnValue = string.Empty;
                if (format.Contains(CommonUtil.ASTERISK))
                {
                    // Only the first asterisk is dropped; for example, "0.0*" becomes "0.0" before
                    // it is passed to the formatter.
                    sFormat = format.Remove(format.IndexOf('*'), 1);
                }
                else
                {
                    sFormat = format;
                }
                if (bReal)
                {
                    double dValue = Double.Parse(realValue, new CultureInfo("en-US"));
                    returnValue = RequestDelegate.GetInstance().FormatRealField(dValue, null, null, null, sFormat);
                    string uiThreadCultureName = Thread.CurrentThread.CurrentCulture.Name;
                    returnValue = returnValue.ToString(new CultureInfo(uiThreadCultureName));
                }
                else
                {
                    returnValue = RequestDelegate.GetInstance().FormatIntegerField(Int32.Parse(realValue), null, null, null, sFormat);
                }
                return returnValue;
            }

            return CommonUtil.NOTHING;
        }

        /// <summary>
        /// Returns true only when m_strState parses and bit 256 is clear; an unparseable state
        /// gives false. For example, state 1 gives true and state 257 gives false.
        /// </summary>
        protected virtual bool IsIssued()
        {
            int iState;
            if (int.TryParse(this.m_strState, out iState))
            {
                int flag = iState & 256; // or 'Datasheet Issued' mask
                if (flag == 0) 
                {
                    flag = iState & 256;// or 'Datasheet Issued' mask
                    return flag <= 0;
                }
            }
            return false;
        }

        /// <summary>
        /// An unparseable state counts as 0, which gives false. Bit 4096 set gives true; for
        /// example, 4097 gives true.
        /// </summary>
        protected bool IsMissing()
        {
            int iState = 0;
            int.TryParse(this.m_strState, out iState);
            int flag = iState & 4096;
            if (flag > 0)
            {  // or 'Hide in Missing Datasheets' mask
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the cell's formula when it has one, or else its Value2. If the resulting text
        /// starts with "=", the number format is cleared and the formula is assigned back to the
        /// range so Excel enters it again. Any failure in that step becomes a generic exception.
        /// </summary>
        protected virtual void InitRangeFormula()
        {

            StringBuilder sb = new StringBuilder();
            object val = null;
            bool osHasFormula = false;

            try 
            {
                // HasFormula comes back null when a multi-cell range mixes formulas and constants;
                // the cast then throws, and the field is treated as having no formula.
                osHasFormula = (bool)m_range.HasFormula;
            }
            catch (Exception) {}

            if (osHasFormula) 
            {
                val = m_range.Formula;
            } else {
                val = m_range.Value2;
            }
            if (null != val)
            {
                Type val_type = val.GetType();
                // A multi-cell range returns a 1-based two-dimensional array, so only the top-left
                // cell [1,1] is examined.
                if (val_type.IsArray)
                {
                    object[,] valarr = (object[,])val;
                    object arr1 = valarr[1, 1];
                    sb.Append(arr1);
                }
                else
                {
                    sb.Append(val);
                }

                ExcelBandageBase.Release(val);
            }

            // A plain text value that begins with "=" also takes this path, because only the first
            // character is checked.
            if(sb.ToString().IndexOf("=") == 0)  //If it is a formula, release it
            {
                try
                {
                    m_range.NumberFormat = "";
                    m_range.Formula = m_range.Formula;
                }
                catch (Exception)
                {
                    throw new Exception("Error occurred evaluating formula ");
                }
            }
        }

        /// <summary>
        /// Rebuilds the range's bottom border from configuration. When field underlines are turned
        /// off, any captured original border is put back, or the line is removed. When underlines
        /// are on, the original is reused only if borders are shown and the original was continuous
        /// with a weight of at least 2 or negative. Otherwise a thin dashed line in FieldColor is
        /// drawn.
        /// </summary>
        protected void InitUnderLine(bool bInit)
        {
            Microsoft.Office.Interop.Excel.Border border;
            if (!GlobalConfig.GetInstance().GetShowFieldUnderline())
            {
                border = m_range.Borders[XlBordersIndex.xlEdgeBottom];
                if (m_bHasOriginalTabUnderline)
                {
                    border.LineStyle = m_OriginalTabUnderlineProperty.LineStyle;
                    border.Color = m_OriginalTabUnderlineProperty.Color;
                    border.Weight = m_OriginalTabUnderlineProperty.Weight;
                }
                else
                {
                    // Written only when a line is present, so a border that is already empty is
                    // left alone.
                    if (!((XlLineStyle)border.LineStyle).Equals(XlLineStyle.xlLineStyleNone))
                        border.LineStyle = XlLineStyle.xlLineStyleNone;
                }
                ExcelBandageBase.Release(border);
            }
            else
            {
                border = m_range.Borders[XlBordersIndex.xlEdgeBottom];
                //ABIT-558 - Use the original settings only if appropriate
                if (
                    (m_bHasOriginalTabUnderline) && (GlobalConfig.GetInstance().GetShowBorders()) &&
                    ((XlLineStyle)m_OriginalTabUnderlineProperty.LineStyle == XlLineStyle.xlContinuous) &&
                    ((int.Parse(m_OriginalTabUnderlineProperty.Weight.ToString()) >= 2) ||
                     (int.Parse(m_OriginalTabUnderlineProperty.Weight.ToString()) < 0))
                   )
                {
                    border.LineStyle = m_OriginalTabUnderlineProperty.LineStyle;
                    border.Color = m_OriginalTabUnderlineProperty.Color;
                    border.Weight = m_OriginalTabUnderlineProperty.Weight;
                }
                else
                {
                    border.LineStyle = XlLineStyle.xlDash;
                    border.Weight = XlBorderWeight.xlThin;
                    // GetColorsConfig fills the list, which is then indexed by a MarkupConfig
                    // value cast to int.
                    ArrayList colors = new ArrayList(20);
                    GlobalConfig.GetInstance().GetColorsConfig(colors);
                    Color c = (Color)colors[(int)GlobalConfig.MarkupConfig.FieldColor];
                    border.Color = ColorTranslator.ToOle(c);
                }
                ExcelBandageBase.Release(border);
            }
        }

        /// <summary>
        /// Applies font colour and emphasis. When IsIssued() is true, issued-datasheet emphasis is
        /// applied and, on non-current pages, the read-only shading is cleared; the method then
        /// returns. Otherwise it changes the font only if bOption or bUpdate is set:
        /// ModifiedFieldColor, regular emphasis, and strikethrough for missing fields. Init calls
        /// it with bOption true, so it always acts there; SetValue acts only when bInit is false.
        /// </summary>
        protected void InitFont(bool bUpdate,bool bOption, bool bChangeBackColorFromBlackToWhite)
        {
            //the Interior.ColorIndex setting is reserved here.
            if(IsIssued())
            {
                //if it was not issued.  
                //we should return directly 
                ArrayList colors = new ArrayList(20);
                GlobalConfig.GetInstance().GetColorsConfig(colors);
                // Characters.Font covers the whole cell text, so the colour and emphasis apply to
                // every character.
                Characters c = m_range.Characters;
                Microsoft.Office.Interop.Excel.Font font = c.Font;
                font.ColorIndex = 0;
                
                SetFontEmphasis(true,font);

                //ABIT-767
                if(m_page.STATUS != DatasheetStatus.CURRENT)
                {
                    ClearReadOnlyBackGround();
                }

                ExcelBandageBase.Release(font);
                ExcelBandageBase.Release(c);
                return;
            }
            
            // Both flags are bool, so the non-short-circuit | gives the same result as ||.
            if( bOption | bUpdate) 
            {
                ArrayList colors = new ArrayList(20);
                GlobalConfig.GetInstance().GetColorsConfig(colors);
                Characters c = m_range.Characters;
                Microsoft.Office.Interop.Excel.Font font = c.Font;
                font.Color = ColorTranslator.ToOle((Color)colors[(int)GlobalConfig.MarkupConfig.ModifiedFieldColor]);
              
                SetFontEmphasis(false,font);

                //Process the Missing Datasheet.ABIT-2778
                if (IsMissing())
                {
                    // Strikethrough is only ever switched on here and is never cleared by this
                    // method.
                    font.Strikethrough = true;
                }

                ExcelBandageBase.Release(font);
                ExcelBandageBase.Release(c);
            }
        }

        /// <summary>
        /// Gives an editable field the selected look: a solid interior pattern whose PatternColor
        /// is SelectedBgColor, and a bottom border in SelectedColor. Read-only fields are left
        /// unchanged so their shading stays. The interior and border objects are released in
        /// finally on both paths.
        /// </summary>
        public virtual void ActionSelect()
        {
            if(m_bReadOnly)
                return; 

            //Here we should keep the background color of the read only field invariant;
            Interior interior = m_range.Interior;
            Border border = m_range.Borders[XlBordersIndex.xlEdgeBottom];

            try
            {
                ArrayList colors = new ArrayList();
                GlobalConfig.GetInstance().GetColorsConfig(colors);
                interior.Pattern = (int)XlPattern.xlPatternSolid;
                interior.PatternColor = ColorTranslator.ToOle((Color)colors[(int)GlobalConfig.MarkupConfig.SelectedBgColor]);
                border.Color = ColorTranslator.ToOle((Color)colors[(int)GlobalConfig.MarkupConfig.SelectedColor]);
                return; 
            }
            catch(Exception e) 
            {
                throw(e);
            }
            finally 
            {
                ExcelBandageBase.Release(interior);
                ExcelBandageBase.Release(border);
            }
        }

        /// <summary>
        /// Read-only fields return at once. For other fields InitUnderLine rebuilds the bottom
        /// border from configuration, which replaces the SelectedColor border set by ActionSelect.
        /// </summary>
        public virtual void ActionUnSelect()
        {
            if(m_bReadOnly)
                return;
            try
            {  
                Interior interior = m_range.Interior;
                InitUnderLine(false);
            }
            catch(Exception e) 
            {
                throw(e);
            }
        }
        /// <summary>
        /// Maps the server alignment code to Excel: "0" left, "1" right, "2" centre, and any other
        /// value, including empty, left. The range is written only when the check finds a different
        /// current value.
        /// </summary>
        protected void SetAlignment(string strAlign)
        {
           
            if (strAlign.Equals(CommonUtil.ZERO))
            {//"0")
                if (!m_range.HorizontalAlignment.Equals(XlHAlign.xlHAlignLeft))
                    m_range.HorizontalAlignment = XlHAlign.xlHAlignLeft;
            }
            else if (strAlign.Equals(CommonUtil.ONE))//"1")
            {
                if (!m_range.HorizontalAlignment.Equals(XlHAlign.xlHAlignRight))
                    m_range.HorizontalAlignment = XlHAlign.xlHAlignRight;
            }
            else if (strAlign.Equals(CommonUtil.TWO))//"2")
            {
                if (!m_range.HorizontalAlignment.Equals(XlHAlign.xlHAlignCenter))
                    m_range.HorizontalAlignment = XlHAlign.xlHAlignCenter;

            }
            else
            {
                if (!((XlHAlign)m_range.HorizontalAlignment).Equals(XlHAlign.xlHAlignLeft))
                    m_range.HorizontalAlignment = XlHAlign.xlHAlignLeft;
            }
        }
        /// <summary>
        /// Only Bottom, Center and Top are handled; any other enum value leaves the cell's vertical
        /// alignment as it is.
        /// </summary>
        protected void SetVerticalAlignment(FieldPropertyModel.VerticalAlignmentEnum verticalAlignment)
        {
            switch (verticalAlignment)
            {
                case FieldPropertyModel.VerticalAlignmentEnum.Bottom:
                    if (!m_range.VerticalAlignment.Equals(XlVAlign.xlVAlignBottom))
                        m_range.VerticalAlignment = XlVAlign.xlVAlignBottom;
                    break;
                case FieldPropertyModel.VerticalAlignmentEnum.Center:
                    if (!m_range.VerticalAlignment.Equals(XlVAlign.xlVAlignCenter))
                        m_range.VerticalAlignment = XlVAlign.xlVAlignCenter;
                    break;
                case FieldPropertyModel.VerticalAlignmentEnum.Top:
                    if (!m_range.VerticalAlignment.Equals(XlVAlign.xlVAlignTop))
                        m_range.VerticalAlignment = XlVAlign.xlVAlignTop;
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the status label from state bits 1 (lock), 2 (secure), 4 (held) and 8
        /// (derived). If none of these bits is set, the text box is deleted. Otherwise a bracketed
        /// string of the letters enabled in GlobalConfig is built; for example, state 5 with lock
        /// and hold display on gives "(LH)". A text box is created if needed and styled. Every
        /// exception is swallowed, and an unparseable state exits early.
        /// </summary>
        protected void InitFieldStatus()
        {
            try
            {
                // The object returned by UnprotectPage is disposed at the end of the block,
                // including on the early returns.
                using (this.m_page.UnprotectPage())
                {
                    int nState;
                    if (!int.TryParse(this.m_strState, out nState))
                    {
                        return;
                    }
                    int nLock = 0, nSecure = 0, nHeld = 0, nDerived = 0;
                    nLock = nState & 1;
                    nSecure = nState & 2;
                    nHeld = nState & 4;
                    nDerived = nState & 8;
                    if (nLock == 0 && nSecure == 0 && nHeld == 0 && nDerived == 0)
                    {
                        if (m_textBox != null)
                        {
                            m_textBox.Delete();
                            m_textBox = null;
                        }
                        return;
                    }

                    StringBuilder sb = new StringBuilder();
                    sb.Append(CommonUtil.LEFTBRACKET);
                    if ((nLock > 0) && (GlobalConfig.GetInstance().GetFieldLock()))
                    {
                        sb.Append("L");
                    }

                    if ((nSecure > 0) && (GlobalConfig.GetInstance().GetFieldSecures()))
                    {
                        sb.Append("S");
                    }

                    if ((nHeld > 0) && (GlobalConfig.GetInstance().GetFieldHolds()))
                    {
                        sb.Append("H");
                    }

                    if ((nDerived > 0) && (GlobalConfig.GetInstance().GetFieldDerived()))
                    {
                        sb.Append("D");
                    }

                    sb.Append(CommonUtil.RIGHTBRACKET);
                    // When no letter is enabled, "()" becomes an empty string. A text box is still
                    // created and styled, but it carries no text.
                    if (sb.ToString().Equals("()"))
                    {
                        sb = new StringBuilder();
                    }
                    if (m_textBox == null)
                    {
                        //Bug #2383 - Called CreateLabelBox method to use textBox for FC/SA/HD/DR marker- end
                        double saveZoom = 100;//Bug #4926
                        //ABIT-2585
                        if (m_page.InteractiveMode)
                        {
                            // In interactive mode the window zoom is forced to 100 while the box
                            // is added and then put back, so the shape is placed against the range
                            // at full zoom.
                            saveZoom = (double)m_range.Worksheet.Application.ActiveWindow.Zoom;
                            if (saveZoom != 100)
                                m_range.Worksheet.Application.ActiveWindow.Zoom = 100;
                        }
                        m_textBox = ValueArea.CreateLabelBox(m_range);
                        if (saveZoom != 100 && m_page.InteractiveMode)
                        {
                            m_range.Worksheet.Application.ActiveWindow.Zoom = saveZoom;
                        }
                    }
                    SetTextBoxStyle(sb.ToString());
                }
            }
            catch (Exception)
            {
                return;
            }
        }

        //  Bug #2383 - Called CreateLabelBox method to use textBox for FC/SA/HD/DR marker- start  
        public static TextBox CreateLabelBox(Microsoft.Office.Interop.Excel.Range range)
        {
            TextBox textBox = null;
            TextBoxes textBoxes = (TextBoxes)range.Worksheet.TextBoxes(Type.Missing);
            double newLeft = (double)range.Left + (double)range.Width + 2;
            double newTop = (double)range.Top + 0;
            double height = 10;
            textBox = textBoxes.Add(
              newLeft,
              newTop,
              height,
              (double)range.Height);
            Microsoft.Office.Interop.Excel.ShapeRange shapeRange = textBox.ShapeRange;
            if (shapeRange != null)
            {
                shapeRange.Line.Visible = Microsoft.Office.Core.MsoTriState.msoFalse;
                shapeRange.Fill.Visible = Microsoft.Office.Core.MsoTriState.msoFalse;
                shapeRange.TextFrame.MarginBottom = 0;
                shapeRange.TextFrame.MarginLeft = 0;
                shapeRange.TextFrame.MarginRight = 0;
                shapeRange.TextFrame.MarginTop = 0;
            }
            ExcelBandageBase.Release(shapeRange);
            textBox.AutoSize = true;

            return textBox;
        }

        /// <summary>
        /// Styles the status label. It copies bold and italic from the cell, uses a font two points
        /// smaller than the cell (never below 5), and sizes the box so the text fits on one line.
        /// Each letter gets its own colour, and the box is moved so its right edge lines up with
        /// the range's right edge. COM errors are swallowed, and the fonts are released in finally.
        /// </summary>
        private void SetTextBoxStyle(string strStatus)
        {
            Characters c = m_range.get_Characters(System.Type.Missing, System.Type.Missing);
            Microsoft.Office.Interop.Excel.Font f1 = c.Font;
            Microsoft.Office.Interop.Excel.Font f2 = m_textBox.Font;
            try
            {
                f2.Italic = f1.Italic;
                f2.Bold = f1.Bold;
                // Font.Size is null when the cell mixes sizes; size 5 is used then. Otherwise, for
                // example, 11 gives 9, and 6 gives 4, which is raised to 5.
                if (f1.Size != null && f1.Size.ToString().Length != 0)
                {
                    int wantedSize = Convert.ToInt32(f1.Size) - 2;
                    if (wantedSize < 5)
                        wantedSize = 5;
                    f2.Size = wantedSize;
                }
                else
                {
                    f2.Size = 5;
                }

                if (f1.Color != null && f1.Color.ToString().Length != 0)
                {
                    f2.Color = f1.Color;
                }
                else if (IsIssued())
                    f2.Color = "0";
                else
                    f2.Color = "255";

                // Auto-sizing a single "(" first records the height of one text line, which the
                // loop below uses as its target.
                m_textBox.Text = "(";
                m_textBox.AutoSize = true;
                //ABIT-572 Start
                double initialHeight = m_textBox.Height;
                m_textBox.Text = strStatus;
                m_textBox.AutoSize = true;

                //Bug #4168 - Increase textBox height to contain all characters- start
                while (m_textBox.Height > initialHeight)
                {
                    m_textBox.Width += 2;
                    m_textBox.AutoSize = true;
                }
                //Bug #4168 - Increase textBox height to contain all characters- end

                ArrayList colors = new ArrayList(20);
                GlobalConfig.GetInstance().GetColorsConfig(colors);
                m_textBox.Font.Color = ColorTranslator.ToOle((Color)colors[(int)GlobalConfig.MarkupConfig.ModifiedFieldColor]);

                int pos = -1;
                // Excel's Characters is 1-based, hence pos + 1; for example, in "(LS)" the L is at
                // index 1, so Characters(2, 1) gets the colour.
                pos = strStatus.IndexOf("L");
                if (pos != -1)
                {
                    Characters chr = m_textBox.Characters((pos + 1), 1);
                    Microsoft.Office.Interop.Excel.Font font = chr.Font;
                   font.Color = ColorTranslator.ToOle(Color.Red);
                    ExcelBandageBase.Release(font);

                }

                pos = strStatus.IndexOf("S");
                if (pos != -1)
                {
                    Characters chr = m_textBox.Characters((pos + 1), 1);
                   Microsoft.Office.Interop.Excel.Font font = chr.Font;
                   font.Color = ColorTranslator.ToOle(Color.Blue);
                    ExcelBandageBase.Release(font);
                }


                pos = strStatus.IndexOf("H");
                if (pos != -1)
                {
                    Characters chr = m_textBox.Characters((pos + 1), 1);
                   Microsoft.Office.Interop.Excel.Font font = chr.Font;
                   font.Color = ColorTranslator.ToOle(Color.Green);
                    ExcelBandageBase.Release(font);
                }
                pos = strStatus.IndexOf("D");
                if (pos != -1)
                {
                    Characters chr = m_textBox.Characters((pos + 1), 1);
                    Microsoft.Office.Interop.Excel.Font font = chr.Font;
                    font.Color = ColorTranslator.ToOle(Color.DeepPink);
                    ExcelBandageBase.Release(font);
                }
                //ABIT-572 End

                double dAddWidth = m_textBox.Width;
                //Bad Auto-width of label Box.
                m_textBox.Left = (double)m_range.Left + (double)m_range.Width;
                m_textBox.Left -= dAddWidth;
            }
            catch (COMException ) { }//in case the font size calculation is wrong because of errors in the range.
            finally
            {
                ExcelBandageBase.Release(c);
                ExcelBandageBase.Release(f1);
                ExcelBandageBase.Release(f2);
            }
        }



        /// <summary>
        /// Sets bold, italic and underline on the given font. It first records the cell's current
        /// emphasis; failed reads count as false. When PrintInitialized is set, the configured
        /// values are applied directly. For an issued datasheet, configured modified emphasis is
        /// removed. Otherwise configured emphasis is added, and emphasis is restored or removed for
        /// bits not marked in m_OriginalFieldStyle. Bold is restored from m_FontConf, the "Y"/"N"
        /// bold state recorded on the first call.
        /// </summary>
        private void SetFontEmphasis(bool IssuedDatasheet, Microsoft.Office.Interop.Excel.Font font)
        {
            bool bInitBold = false;
            try
            {
                bInitBold = (bool)font.Bold;
            }
            catch (Exception) { }
            // m_FontConf is recorded only once, so later calls restore bold to the state first
            // seen, not to whatever the last pass left.
            if (m_FontConf == string.Empty)
            {
                if ((bool)font.Bold == true)
                {
                    m_FontConf = "Y";
                }
                else
                {
                    m_FontConf = "N";
                }
            }

            bool bInitItalic = false;
            try
            {
                bInitItalic = (bool)font.Italic;
            }
            catch (Exception) { }
            
            bool bInitUnderline = false;
            try
            {
                int iOriginalUl = (int)XlUnderlineStyle.xlUnderlineStyleNone;
                // Underline is read from the range's own font rather than from the font argument.
                bInitUnderline = (iOriginalUl != (int)m_range.Font.Underline);
            }
            catch (Exception) { }

            // Print mode takes precedence over the issued/not-issued handling below.
            if(GlobalConfig.GetInstance().PrintInitialized)
            {
                font.Bold = GlobalConfig.GetInstance().GetFieldBold();
                font.Italic = GlobalConfig.GetInstance().GetFieldItalic();
                font.Underline = GlobalConfig.GetInstance().GetModifiedFieldUnderline() ? XlUnderlineStyle.xlUnderlineStyleSingle : XlUnderlineStyle.xlUnderlineStyleNone;
            }
            else if(IssuedDatasheet)
            {
                 //Process Bold
                if (GlobalConfig.GetInstance().GetFieldBold())
                {
                    if (bInitBold)
                        font.Bold = false;
                }
                else
                {
                    // Bold is restored from m_FontConf only when the cell is bold now and its
                    // original bold was not marked in m_OriginalFieldStyle.
                    if (bInitBold && (m_OriginalFieldStyle & 1) == 0)
                    {
                        if (m_FontConf == "Y")
                            font.Bold = true;
                        else
                            font.Bold = false;
                    }
                }

                //Process Italic
                if (GlobalConfig.GetInstance().GetFieldItalic())
                {
                    if (bInitItalic)
                        font.Italic = false;
                }
                else
                {
                    if (bInitItalic && (m_OriginalFieldStyle & 2) == 0)
                        font.Italic = false;
                }

                //Process underline
                if (GlobalConfig.GetInstance().GetModifiedFieldUnderline())
                {
                    if (bInitUnderline)
                        font.Underline = XlUnderlineStyle.xlUnderlineStyleNone;
                }
                else
                {
                    if (bInitUnderline && (m_OriginalFieldStyle & 4) == 0)
                    {
                        font.Underline = XlUnderlineStyle.xlUnderlineStyleNone;
                    }
                }
            }
            else//completed datasheet initialization and Datasheet already issued(some special methods)
            {
                // When the page overrides initial options, bits recorded by Init are dropped, so
                // original emphasis is no longer kept.
                if (m_page.OverrideInitOptions)
                    m_OriginalFieldStyle = 0;
                //Process Bold
                if (GlobalConfig.GetInstance().GetFieldModified() && GlobalConfig.GetInstance().GetFieldBold())
                {
                    if (!bInitBold)
                        font.Bold = true;
                }
                else
                {
                    if ((m_OriginalFieldStyle & 1) == 0)
                    {
                        if (m_FontConf == "Y")
                            font.Bold = true;
                        else
                            font.Bold = false;
                    }
                }

                //Process Italic
                if (GlobalConfig.GetInstance().GetFieldModified() && GlobalConfig.GetInstance().GetFieldItalic())
                {
                    if (!bInitItalic)
                        font.Italic = true;
                }
                else
                {
                    if ((m_OriginalFieldStyle & 2) == 0)
                    {
                        if (bInitItalic)
                            font.Italic = false;
                    }
                }

                //Process underline
                if (GlobalConfig.GetInstance().GetFieldModified() && GlobalConfig.GetInstance().GetModifiedFieldUnderline())
                {
                    if (!bInitUnderline)
                        font.Underline = XlUnderlineStyle.xlUnderlineStyleSingle;
                }
                else
                {
                    if ((m_OriginalFieldStyle & 4) == 0)
                    {
                        if (bInitUnderline)
                            font.Underline = XlUnderlineStyle.xlUnderlineStyleNone;
                    }
                }
            }
        }


        /// <summary>
        /// Returns true without any request when strResponse is empty. Otherwise it refreshes the
        /// mapped class, asks SelectClass to pick a class from the response, adds an HTML-encoded
        /// confirmed-class fragment to the caller's strRequest, and posts it again. If no class is
        /// picked or the post fails, the cell is cleared and the method returns false.
        /// </summary>
        protected bool CheckResponseFromServer(string strAZServiceType, string strRequestMethod, StringBuilder strRequest, string strResponse, Microsoft.Office.Interop.Excel.Range range)
        {
            //Here suppose azservicestype is MAIN and the request method is SETFIELDVALUE
            bool bSuccessful = true;
            if (strResponse.Length > 0)
            {
                //send confirmed class to AZServicesSvcs for it to decide whether generate the warning message or not.
                GetClassMappedToField();
                StringBuilder classStringBuilder = new StringBuilder();
                if (RequestDelegate.GetInstance().SelectClass(strResponse, classStringBuilder, CLASSMAPPEDTOFIELD))
                {
                    StringBuilder confirmClass = new StringBuilder();
                    confirmClass.AppendFormat(CommonUtil.CONFIRMEDCLASS, HttpUtility.HtmlEncode(classStringBuilder.ToString()));
                    // StringBuilder.Replace changes every occurrence of the PAGEID token, placing
                    // the fragment just before each one, and it edits the caller's builder in
                    // place.
                    strRequest.Replace(CommonUtil.PAGEID, confirmClass.ToString() + CommonUtil.PAGEID);

                    StringBuilder response = new StringBuilder();
                    if (!RequestDelegate.GetInstance().PostRequest(strAZServiceType, strRequestMethod, strRequest.ToString(), response, true))
                    {
                        // Change events are switched off while the cell is cleared, so this write
                        // does not re-enter the page's value-change handling.
                        m_page.UnregisterValueChangeEvent();
                        m_range.Value2 = CommonUtil.NOTHING;
                        m_page.RegisterValueChangeEvent();
                        bSuccessful = false;
                    }
                }
                else
                {
                    m_page.UnregisterValueChangeEvent();
                    m_range.Value2 = CommonUtil.NOTHING;
                    m_page.RegisterValueChangeEvent();
                    bSuccessful = false;
                }
            }

            return bSuccessful;
        }
        /// <summary>
        /// Same confirmation flow as the bool overload, but the cell is never touched. It returns
        /// the confirmed response text, or "" when strResponse is empty, no class is picked, or the
        /// post fails.
        /// </summary>
        protected string CheckResponseFromServer(string strAZServiceType, string strRequestMethod, StringBuilder strRequest, string strResponse)
        {
            //Here suppose azservicestype is MAIN and the request method is SETFIELDVALUE
            if (strResponse.Length > 0)
            {
                //send confirmed class to AZServicesSvcs for it to decide whether generate the warning message or not.
                GetClassMappedToField();
                StringBuilder classStringBuilder = new StringBuilder();
                if (RequestDelegate.GetInstance().SelectClass(strResponse, classStringBuilder, CLASSMAPPEDTOFIELD))
                {
                    StringBuilder confirmClass = new StringBuilder();
                    confirmClass.AppendFormat(CommonUtil.CONFIRMEDCLASS, HttpUtility.HtmlEncode(classStringBuilder.ToString()));
                    strRequest.Replace(CommonUtil.PAGEID, confirmClass.ToString() + CommonUtil.PAGEID);

                    StringBuilder response = new StringBuilder();
                    if (RequestDelegate.GetInstance().PostRequest(strAZServiceType, strRequestMethod, strRequest.ToString(), response, true))
                    {
                        return response.ToString();
                    }
                }
            }

            return "";

        }

        /// <summary>
        /// Returns the text of the first element named CommonUtil.MESSAGE anywhere in the response,
        /// or "" if there is none. The XML is parsed outside the try, so malformed input throws to
        /// the caller.
        /// </summary>
        public static string ParseWarningMsg(string strResponse)
        {
            XPathDocument doc = new XPathDocument(new System.IO.StringReader(strResponse));
            XPathNavigator navigator = doc.CreateNavigator();
            string sMsg = "";
            try
            {
                XPathNavigator node = navigator.SelectSingleNode("//" + CommonUtil.MESSAGE);
                if (node != null)
                {
                    sMsg = node.Value;
                }

            }
            catch (Exception) { }
            return sMsg;
        }

        /// <summary>
        /// Evaluates formula text with Excel. Input that does not start with "=" after trimming is
        /// returned unchanged and untrimmed. A formula result that is a Range gives its Value2, and
        /// any other result is converted to double and printed in the current culture; for example,
        /// " =1+2 " gives "3". A null result or any failure throws an exception whose message
        /// includes the cause.
        /// </summary>
        protected string CheckFormula(string source)
        {   
            string val = source;
            val = val.Trim();

            StringBuilder sb = new StringBuilder();
            if (val.IndexOf("=") == 0)
            {
                object r = null;
                try
                {
                    
                    r = m_range.Application.Evaluate(val);

                    if (r != null)
                    {
                        if (r is Range)
                        {
                            Range rg = (Range)r;
                            sb.Append(rg.Value2);
                        }
                        else
                        {
                            double dOutputValue = System.Convert.ToDouble(r.ToString());
                            sb.Append(dOutputValue.ToString());
                        }

                        return sb.ToString();
                    }
                    else
                    {
                        throw new Exception("Error occurred evaluating formula ");
                    }
                }
                catch (Exception e)
                {
                    throw new Exception("Error occurred evaluating formula: " + e.Message);
                }
                finally
                {
                    if (r != null)
                    {
                        // Evaluate's result is released in finally, whether it was returned or an
                        // exception was thrown.
                        ExcelBandageBase.Release(r);
                    }
                }
            }

            return source;
        }

        /// <summary>
        /// First full setup of the field from its message node. STATE and VerticalAlignment must be
        /// present as integers: GetAttribute returns "" when an attribute is missing, and int.Parse
        /// then throws out of Init. Read-only is set when bit 2048 is set or the page is not the
        /// current datasheet.
        /// </summary>
        public virtual void Init(XPathNavigator messageNode, bool bProcessValueAndLabel)
        {
            if (bProcessValueAndLabel)
            {
                this.m_value = this.ParseDisplayText(messageNode);
                // The display text is written to the cell only when bProcessValueAndLabel is set;
                // the same flag also controls InitFieldStatus below.
                this.m_range.Value2 = this.m_value;
            }
            this.m_strState = messageNode.GetAttribute(CommonUtil.STATE, CommonUtil.NOTHING);
            this.m_sAlignment = messageNode.GetAttribute(CommonUtil.ALIGNMENT, CommonUtil.NOTHING);
            int State = int.Parse(this.m_strState);
            SetAlignment(this.m_sAlignment);
            this.m_verticalAlignment = (FieldPropertyModel.VerticalAlignmentEnum)int.Parse(messageNode.GetAttribute("VerticalAlignment", string.Empty));
            SetVerticalAlignment(this.m_verticalAlignment);

            //deal with newly extended mask for read-only fields
            this.m_bReadOnly = (State & 2048) > 0 || !(m_page.STATUS == DatasheetStatus.CURRENT);

            //mask 256 = hide in issued and mask 4096 = hide in missing are kept as font setting
            int topMask = State & (256 + 4096);
            // topMask keeps only bits 256 and 4096; for example, state 4353 (4096+256+1) gives
            // 4352, which is compared with the last stored m_FontSetting.
            bool bUpdateNeeded = !(topMask == this.m_FontSetting);

            //ABIT-3389 process StatusFlags: n or 0, so lock/secure indicator is always on
            int curStatus = State & (1 + 2 + 4 + 8);
            if (!GlobalConfig.GetInstance().GetFieldModified())
                bUpdateNeeded = true;

            // The original bottom border is captured only for areas whose repeat index is zero or
            // negative, before InitUnderLine overwrites it.
            if (this.m_iRepeatIndex <= 0)
            {
                Microsoft.Office.Interop.Excel.Border border1 = this.m_range.Borders[XlBordersIndex.xlEdgeBottom];
                if (border1 != null)
                {
                    if (((XlLineStyle)border1.LineStyle) != XlLineStyle.xlLineStyleNone)
                    {
                        this.m_bHasOriginalTabUnderline = true;

                        this.m_OriginalTabUnderlineProperty = default(BorderProperty);
                        this.m_OriginalTabUnderlineProperty.Color = border1.Color;
                        this.m_OriginalTabUnderlineProperty.LineStyle = border1.LineStyle;
                        this.m_OriginalTabUnderlineProperty.Weight = border1.Weight;
                    }
                }
                ExcelBandageBase.Release(border1,false);
            }

            SetAlignment(this.m_sAlignment);
            SetVerticalAlignment(this.m_verticalAlignment);

            bool bModifiedStyles = GlobalConfig.GetInstance().GetFieldModified();
            bool bInitBold = GlobalConfig.GetInstance().GetFieldBold();
            bool bInitItalic = GlobalConfig.GetInstance().GetFieldItalic();
            bool bInitBoldOriginal = false;
            try
            {
                bInitBoldOriginal = (bool)this.m_range.Font.Bold;
            }
            catch (Exception) { }
            bool bInitItalicOriginal = false;
            try
            {
                bInitItalicOriginal = (bool)this.m_range.Font.Italic;
            }
            catch (Exception) { }

            bool bInitUnderline = false;
            try
            {
                int nTempOriginalUl = (int)XlUnderlineStyle.xlUnderlineStyleNone;
                bInitUnderline = (nTempOriginalUl != (int)this.m_range.Font.Underline);
            }
            catch (Exception) { }
            // Bits are only ever added here, never cleared, so calling Init again keeps earlier
            // marks until the page's OverrideInitOptions resets them in SetFontEmphasis.
            if (bInitBoldOriginal && GlobalConfig.GetInstance().GetFieldBold() && GlobalConfig.GetInstance().GetFieldModified())
                m_OriginalFieldStyle |= 1;
            if (bInitItalicOriginal && GlobalConfig.GetInstance().GetFieldItalic() && GlobalConfig.GetInstance().GetFieldModified())
                m_OriginalFieldStyle |= 2;
            if (GlobalConfig.GetInstance().GetModifiedFieldUnderline() && GlobalConfig.GetInstance().GetFieldModified() && bInitUnderline)
                m_OriginalFieldStyle |= 4;

            
            // Runs after the alignment and style capture so that a formula in the cell is entered
            // again before the status label and fonts are applied.
            InitRangeFormula();//in case it is a formula
            //  To verify the actualStatus, and to verify the labeled /fcsahr/cu status
            if (bProcessValueAndLabel)
            {
                InitFieldStatus();
           }
            // Locked comes back null for a range that mixes locked and unlocked cells; the failed
            // cast then leaves the default true.
            bool bLocked = true;
            try
            {
                bLocked = (bool)this.m_range.Locked;
            }
            catch (Exception) { }
            // Locked is written only when it differs, so a read-only field ends up locked and an
            // editable field unlocked.
            if (this.m_bReadOnly != bLocked)
                this.m_range.Locked = this.m_bReadOnly;

            // Underline and font set-up follow the same repeat-index rule as the border capture
            // above.
            if (this.m_iRepeatIndex <= 0)
            {
                InitUnderLine(true);
                //We should set style according to this.STATUS,and issued datasheet format should set by now.
                InitFont(false, true, false);
            }

            // The final style pass shades read-only current fields, applies the secured-value
            // rules and sets the status label text.
            UpdateFieldStyle(false, true, true);
            // These run only if every step above returned normally; for example, state 13 gives
            // StatusFlags 13 & 15 = 13.
            this.m_StatusFlags = curStatus;
            //only set if no errors occured!
            this.m_FontSetting = topMask;
        }


        /**
         * Update the value of the range
        */
        public virtual bool SetValue(XPathNavigator node, bool bInit)
        {
            // Applies an update node to an already initialised field. It returns false when an
            // attribute read or the VerticalAlignment parse fails, when the node's INDEX names
            // another repeat row, or when STATE is not an integer; otherwise it returns true after
            // updating only the aspects that changed.
            String sRepeatingIndex = "", sAlignment = "", sState = "";

            FieldPropertyModel.VerticalAlignmentEnum verticalAlignment = FieldPropertyModel.VerticalAlignmentEnum.Bottom;
            try
            {
                sRepeatingIndex = node.GetAttribute(CommonUtil.INDEX, "");
                sAlignment = node.GetAttribute(CommonUtil.ALIGNMENT, "");
                sState = node.GetAttribute(CommonUtil.STATE, "");

                m_realValue = node.GetAttribute(CommonUtil.VALUE, "");

                verticalAlignment = (FieldPropertyModel.VerticalAlignmentEnum)int.Parse(node.GetAttribute("VerticalAlignment", string.Empty));
            }
            catch (Exception)
            {
                return false;
            }

            // A missing INDEX attribute is accepted. For example, a node with INDEX "3" is
            // rejected by the area whose repeat index is 2.
            if (sRepeatingIndex.Length > 0 && !sRepeatingIndex.Equals(m_iRepeatIndex.ToString()))
            {
                return false;
            }
            //Some times sState is enum type, and it could not be parsed by the "int.tryparse". So change it into string type.
            int iState = -1;
            if (!int.TryParse(sState, out iState))
                return false;
            this.m_strState = sState;
            // m_bShowSecured is refreshed only while the field is secured, so it keeps its earlier
            // value otherwise.
            this.m_bSecured = (iState & 2) > 0;

            if (this.m_bSecured)
                this.m_bShowSecured = GlobalConfig.GetInstance().GetFieldSecuredValues();

            string newDisplayText = ParseDisplayText(node);
            // The compare is ordinal and case-sensitive. A secured value that config hides is
            // written as "", while m_value still holds the real text.
            if (String.Compare(this.m_value, newDisplayText, false) != 0 && !setByLinkedRadiobox)
            {

                this.m_value = newDisplayText;
                //Another sensitive condiction.
                if (!m_bSecured || ( m_bSecured && m_bShowSecured) )
                    m_range.Value2 = m_value;
                else
                    m_range.Value2 = "";
            }

            // WrapText comes back as object and is null for mixed ranges, so anything that is not
            // a bool counts as not wrapping. Rows are auto-fitted when RepeatDirection is 0, and
            // columns otherwise.
            bool fieldWraps = (m_range.WrapText as bool? ?? false);
            if (fieldWraps && m_iRepeatIndex >= 0 && RANGEWIDTH != 0)
            {
                //auto-fit only repeating+wrapping+changed fields
                if (m_page.RepeatDirection == 0)
                {
                    m_page.AutoFitRowForMergedField(m_Id, m_iRepeatIndex);
                }
                else
                {
                    m_page.AutoFitColumnForMergedField(m_Id, m_iRepeatIndex);
                }
            }

            // The compare ignores case, and only a changed alignment is written to the cell.
            if (String.Compare(this.m_sAlignment, sAlignment, true) != 0)
            {
                this.m_sAlignment = sAlignment;
                SetAlignment(sAlignment);
            }
            if (this.m_verticalAlignment != verticalAlignment)
            {
                this.m_verticalAlignment = verticalAlignment;
                SetVerticalAlignment(verticalAlignment);
            }

            //deterimene if actual format was changed
            int n = iState & (256 + 4096);
            // For example, a stored setting of 0 and a new state of 256 give n = 256, so the font
            // is rebuilt. During init, bInit makes bUpdate false, so InitFont only acts on its
            // issued path.
            if (n != this.m_FontSetting)
            {
                this.m_FontSetting = n;
                InitFont(!bInit, false, true);
            }

            //set this.m_StatusFlags  to lock,secured..
            this.m_StatusFlags = iState & (1 + 2 + 4 + 8);

            // The status label is rebuilt on every accepted update, not only when the flags
            // change.
            InitFieldStatus();

            // Bit 2048 marks read-only. Locking and shading change only on a transition, and
            // RevisionArea instances keep their background.
            if ((iState & 2048) > 0)
            {
                if (!m_bReadOnly)
                {
                    m_range.Locked = true;
                    if (!(this is RevisionArea))
                    {
                        SetReadOnlyBackGround();
                    }
                }
                m_bReadOnly = true;
            }
            else
            {
                if (m_bReadOnly)
                {
                    m_range.Locked = false;
                    if (!(this is RevisionArea))
                    {
                        ClearReadOnlyBackGround();
                    }
                }
                m_bReadOnly = false;
            }

            return true;
        }

        /// <summary>
        /// Builds the ALIGNMENT1 fragment for the names in CommonUtil.ALIGNS at positions 0, 1 and
        /// 2 (codes "0", "1", "2"); any other text gives "".
        /// </summary>
        protected string ParseAlignment(string str)
        {
            StringBuilder sb = new StringBuilder();

            if (str.Equals(CommonUtil.ALIGNS[0]))
            {
                sb.AppendFormat(CommonUtil.ALIGNMENT1, CommonUtil.ZERO);
            }
            else if (str.Equals(CommonUtil.ALIGNS[1]))
            {
                sb.AppendFormat(CommonUtil.ALIGNMENT1, CommonUtil.ONE);
            }
            else if (str.Equals(CommonUtil.ALIGNS[2]))
            {
                sb.AppendFormat(CommonUtil.ALIGNMENT1, CommonUtil.TWO);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Sends a set-format request. The request form with the repeat index is used for repeating
        /// fields. The response and the post's result are ignored.
        /// </summary>
        protected void UpdateFormat(string strFormat)
        {
            StringBuilder sb = new StringBuilder();
            if (m_iRepeatIndex == CommonUtil.NOREPEATINDEX)
            {
                sb.AppendFormat(CommonUtil.SETFIELDFORMAT_REQUEST, m_targetId, m_pageId, strFormat, ID);
            }
            else
            {
                sb.AppendFormat(CommonUtil.SETFIELDFORMAT_REQUEST_CL, m_targetId, m_pageId, strFormat, ID, m_iRepeatIndex.ToString());
            }
            StringBuilder response = new StringBuilder();
            RequestDelegate.GetInstance().PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN, CommonUtil.SETFIELDFORMAT_REQUEST_METHOD, sb.ToString(), response, true);
        }

        /// <summary>
        /// Method to hide field on page
        /// </summary>
        /// <param name="bValue">Hide if true, show if false</param>
        /// <param name="bHandlersActive">Called at Run-Time if true, called at Load-Time if false</param>
        public void HideArea(Boolean bValue, Boolean bHandlersActive)
        {
            //Handle Valuechanged events to avoid switching back to azdbdatasheet()
            //Not unregister twice. if the page hasn't inited.
            try
            {
                // When bHandlersActive is false, no unregister takes place, and finally does not
                // register the events again either.
                bool bInitialized = m_page.INITED;
                if (bHandlersActive)
                    m_page.UnregisterValueChangeEvent();

                // Hiding blanks the cell and locks it. Showing writes m_value back, and unlocks
                // the cell only if the field is not read-only.
                if (bValue)
                {
                    m_range.Value2 = "";
                    //Bug #2417. If azdbdatasheet() the hiden field range will change to white and then dispares.
                    m_range.Locked = true;
                }
                else
                {
                    m_range.Value2 = m_value;
                    //If the field was not readonly, make the field unlocked.
                    if (!m_bReadOnly)
                        m_range.Locked = false;
                }
            }
            catch (Exception e)  
            {
                throw (e);
            }
            finally
            {
                if (bHandlersActive)
                    m_page.RegisterValueChangeEvent();
            }
        }

        /// <summary>
        /// Deletes the status shape from the sheet and drops the reference; the null check makes
        /// repeated calls do nothing.
        /// </summary>
        public virtual void CleanBeforeDel()
        {
            if (null != m_textBox)
            {
                m_textBox.Delete();
                m_textBox = null;
            }
        }

        /// <summary>
        /// Only the text box reference is dropped here, without deleting the shape. The row whose
        /// repeat index equals nRepeatCount gets the blank-repeat-area state before the base class
        /// clean-up runs.
        /// </summary>
        public override void SetReferenceValueToNull(int nRepeatCount, bool bCheckTextBox)
        {
            //ABIT-2887,2899 If the group is removed, delete TextBox
            m_textBox = null;
            //do clean up for derived types
            m_value = "";

            if (m_iRepeatIndex == nRepeatCount)
            {
                m_strState = CommonUtil.STATE_BLANKREPEATAREA;
            }
            
            base.SetReferenceValueToNull(nRepeatCount, bCheckTextBox);
        }

        /// <summary>
        /// Copies a value from another area. A read-only target returns true without change, and a
        /// null source or range also returns true. For a numeric target with a source of the same
        /// kind, a non-empty substitution from the unformat call is written, along with the
        /// source's real value and format. Otherwise the source text is written as it is, or passed
        /// to the string overload for BoolValueArea. Any exception returns false.
        /// </summary>
        public bool CopyFrom(IArea area, bool bCopyProperties, bool bShowErrMessage)
        {
            //if readonly, return directly
            if (m_bReadOnly)
                return true;

            if (area != null && area.RANGE != null && RANGE != null)
            {
                string sRange = area.ValueFromRange();
                try
                {
                    //ABIT-1292
                    IArea oNewArea = this as IArea;
                    if (oNewArea != null)
                    {
                        if ((oNewArea is LorriNor.RealValueArea) || (oNewArea is LorriNor.IntegerValueArea))
                        {
                            string format = "";
                            string prefix;
                            string postfix;
                            string substitution = "";
                            if ((oNewArea is RealValueArea) && (area is RealValueArea))
                            {
                                RequestDelegate.GetInstance().UnFormatRealField(sRange, ref format, out prefix, out postfix, out substitution);
                            }
                            else if ((oNewArea is IntegerValueArea) && (area is IntegerValueArea))
                            {
                                RequestDelegate.GetInstance().UnFormatIntegerField(sRange, ref format, out prefix, out postfix, out substitution);
                            }
                            // A real value copied into an integer area, or the other way round,
                            // leaves substitution empty, so it falls through to the plain text
                            // copy.
                            if (substitution != null && substitution.Length > 0)
                            {
                                ValueArea vArea = oNewArea as ValueArea;
                                ValueArea sArea = area as ValueArea;
                                vArea.m_realValue = sArea.m_realValue;
                                vArea.m_range.Value2 = substitution;
                                vArea.m_Format = sArea.m_Format;
                                return true;
                            }
                        }
                    }

                    if (this is BoolValueArea)
                        return CopyFrom(sRange, bShowErrMessage);
                    m_range.Value2 = sRange;
                }
                catch (Exception) 
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A read-only field, a missing range or a null value all return true without writing
        /// anything; only a failed write returns false.
        /// </summary>
        public override bool CopyFrom(string sValue, bool bShowErrMessage)
        {
            //If it is readonly, return
            if (m_bReadOnly)
                return true;
            
            if (RANGE != null && sValue != null)
            {
                try
                {
                    RANGE.Value2 = sValue;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            return true;
        }

        /*
         * Update the style of field according to field state
         */
        public virtual void UpdateFieldStyle(bool bSelected, bool bOption, bool bWM)
        {
            // bWM gives read-only fields of the current datasheet the read-only shading, and
            // without bOption it stops there. The secured bit is always read, while the lock, held
            // and derived bits are read only with bOption. All exceptions are swallowed.
            try
            {
                if (bWM)
                {
                    if (m_bReadOnly && m_page.STATUS == DatasheetStatus.CURRENT)
                    {
                        if (!(this is RevisionArea))
                        {
                            SetReadOnlyBackGround();
                        }
                        if (!bOption)
                            return;
                    }
                }

                bool bFlagSecured = false;
                bool bFlagLocked = false;
                bool bFlagHeld = false;
                bool bFlagDerived = false;

                int iState;
                if (!int.TryParse(this.m_strState, out iState))
                    return;
                
                //ABIT-561 temporary workaround
                if ((iState & 0x2) > 0)
                    bFlagSecured = true;

                if (bOption)
                {

                    if ((iState & 0x08) > 0)
                        bFlagDerived = true;
                    if ((iState & 0x01) > 0)
                        bFlagLocked = true;
                    if ((iState & 0x04) > 0)
                        bFlagHeld = true;
                }

                // Secured-value rules apply only when the field has a value. Without the CANSECURE
                // right, the cell is blanked, shaded, marked read-only and locked, once. If config
                // hides secured values and the field is not selected, only the cell is blanked.
                // Otherwise the value is shown.
                if (m_value.Length != 0)
                {
                    if (bFlagSecured == true)
                    {
                        bool bSecured = GlobalConfig.GetInstance().GetFieldSecuredValues();
                        bool bHasRightToSecuredValue = PrivilegeCheck.GetInstance().CANSECURE;//the setting for Secured Fields Values show in excel.
                        if (!bHasRightToSecuredValue)
                        {
                            if (!m_bReadOnly)
                            {
                                m_range.Value2 = CommonUtil.NOTHING;
                                SetReadOnlyBackGround();
                                m_bReadOnly = true;
                                m_range.Locked = true;
                            }
                        }
                        else if (!bSecured && bSelected == false)
                        {
                            m_range.Value2 = CommonUtil.NOTHING;
                        }
                        else
                        {
                            m_range.Value2 = m_value;
                        }
                    }
                }

                if (bOption)
                {
                    // The font is rebuilt for a field that is not issued only on the current
                    // datasheet or when the field has a value.
                    if (!this.IsIssued())
                    {
                        if (this.m_page.DATASHEET.STATUS == DatasheetStatus.CURRENT)
                        {
                            InitFont(false, true, false);
                        }
                        else if (m_value.Length > 0)
                        {
                            InitFont(false, true, false);
                        }
                    }

                   InitUnderLine(false);

                    if (m_textBox != null)
                    {
                        string s = FlagString(bFlagLocked, bFlagSecured, bFlagHeld, bFlagDerived);
                        m_textBox.Text = s;
                        // "()" or an empty string means no flag is shown, so the box is hidden
                        // instead of deleted.
                        if (s.Length <= 2)
                        {
                            m_textBox.Visible = false;
                        }
                        else
                        {
                            m_textBox.Visible = true;
                            //for setting font size
                            SetTextBoxStyle(s);
                        }
                    }
                }
            }
            catch (Exception) {}
        }

        /// <summary>
        /// Edits the label's current text so it holds exactly the enabled flags, in the order L, S,
        /// H, D. Empty text starts as "()". For example, "()" with lock and held shown gives "(L)",
        /// and then H is inserted at position 2, giving "(LH)". D always goes just before ")".
        /// Disabled letters are removed with Replace.
        /// </summary>
        private string FlagString(bool bLocked, bool bSecured, bool bHeld, bool bDerived)
        {
            string sBuiltFlag = m_textBox.Text;
            if (sBuiltFlag.Length == 0)
            {
                sBuiltFlag = "()";
            }

            bool bInitLenth = false;
            if (GlobalConfig.GetInstance().GetFieldLock() & bLocked)
            {
                bInitLenth = true;
                if (!sBuiltFlag.Contains("L"))
                {
                    sBuiltFlag = sBuiltFlag.Insert(1, "L");
                }
            }
            else
            {
                if (sBuiltFlag.Contains("L"))
                {
                    sBuiltFlag = sBuiltFlag.Replace("L", CommonUtil.NOTHING);
                }
            }


            bool bSecureFieldExist = false;
            if (GlobalConfig.GetInstance().GetFieldSecures() & bSecured)
            {
                bSecureFieldExist = true;
                if (!sBuiltFlag.Contains("S"))
                {
                    if (!bInitLenth)
                    {
                        sBuiltFlag = sBuiltFlag.Insert(1, "S");
                    }
                    else
                    {
                        sBuiltFlag = sBuiltFlag.Insert(2, "S");
                    }
                }
            }
            else
            {
                if (sBuiltFlag.Contains("S"))
                {
                    sBuiltFlag = sBuiltFlag.Replace("S", CommonUtil.NOTHING);
                }
            }


            if (GlobalConfig.GetInstance().GetFieldHolds() & bHeld)
            {
                if (!sBuiltFlag.Contains("H"))
                {
                    // The insert position for H counts the L and S letters already present: both
                    // present gives 3, one present gives 2, none gives 1.
                    if (bSecureFieldExist && bInitLenth)
                    {
                        sBuiltFlag = sBuiltFlag.Insert(3, "H");
                    }
                    else if ((!bInitLenth && bSecureFieldExist) ||
                                (bInitLenth && !bSecureFieldExist))
                    {
                        sBuiltFlag = sBuiltFlag.Insert(2, "H");
                    }
                    else
                    {
                        sBuiltFlag = sBuiltFlag.Insert(1, "H");
                    }
                }
            }
            else
            {
                if (sBuiltFlag.Contains("H"))
                {
                    sBuiltFlag = sBuiltFlag.Replace("H", CommonUtil.NOTHING);
                }
            }


            if (GlobalConfig.GetInstance().GetFieldDerived() & bDerived)
            {
                if (!sBuiltFlag.Contains("D"))
                {
                    int pos = sBuiltFlag.IndexOf(")");
                    sBuiltFlag = sBuiltFlag.Insert(pos, "D");
                }
            }
            else
            {
                if (sBuiltFlag.Contains("D"))
                {
                    sBuiltFlag = sBuiltFlag.Replace("D", CommonUtil.NOTHING);
                }
            }
            return sBuiltFlag;
        }

        /// <summary>
        /// Fills the interior with the configured ReadOnlyBgColor.
        /// </summary>
        public void SetReadOnlyBackGround()
        {
            Interior interior = m_range.Interior;
            ArrayList colors = new ArrayList();
            GlobalConfig.GetInstance().GetColorsConfig(colors);
            Color c = (Color)colors[(int)GlobalConfig.MarkupConfig.ReadOnlyBgColor];
            interior.Color = ColorTranslator.ToOle(c);
            ExcelBandageBase.Release(interior);
        }

        /// <summary>
        /// xlColorIndexNone removes the interior fill entirely, not only the read-only colour.
        /// </summary>
        public void  ClearReadOnlyBackGround()
        {
            Interior interior = m_range.Interior;
            interior.ColorIndex = XlColorIndex.xlColorIndexNone;
            ExcelBandageBase.Release(interior);
        }

        /// <summary>
        /// Clears shading, the read-only flag and the lock; a failure partway through is swallowed,
        /// which can leave some of these steps undone.
        /// </summary>
        public void MakeWritable()
        {
            try
            {
                ClearReadOnlyBackGround();
                m_bReadOnly = false;
                m_range.Locked = false;
            }
            catch (Exception ) { } 
        }

        /// <summary>
        /// True only when the state parses, the secured bit 2 is set, config hides secured values,
        /// and val is null or empty; for example, state 2 with val "" and hiding on gives true.
        /// </summary>
        protected bool IsHidden(string val)
        {
            bool bOutput = false;
            int n;
            if (int.TryParse(this.m_strState, out n))
            {
                bool secured = (n & 0x2) > 0;                
                bool bSecured = GlobalConfig.GetInstance().GetFieldSecuredValues();
                if (val == null || val.Length == 0)
                {
                    bOutput = secured && !bSecured;
                }
            }            
            return bOutput;
	    }

        public string FORMAT 
        { 
            get 
            {
                return m_Format;
            } 
        }

        public string ALIGNMENT
        {
            get
            {
                return m_sAlignment;
            }
        }

        /// <summary>
        /// The dialog's alignment index must fall within CommonUtil.ALIGNS. A request is sent only
        /// when it differs from the current code; an empty code counts as -1. A non-numeric
        /// m_sAlignment makes int.Parse throw. m_sAlignment itself is not changed here.
        /// </summary>
        public virtual void SetFieldFormat(FormatFieldDlg dlg)
        {
            int nAlignment;
            dlg.getAlignment(out nAlignment);
            bool bValidAlignment = nAlignment >= 0 && nAlignment < CommonUtil.ALIGNS.Length;
            int nCurAlignment = !string.IsNullOrEmpty(m_sAlignment) ? int.Parse(m_sAlignment) : -1;

            if (bValidAlignment && nCurAlignment != nAlignment )
            {
                StringBuilder sbAlignment = new StringBuilder();
                sbAlignment.AppendFormat(CommonUtil.ALIGNMENT1, nAlignment);
                UpdateFormat(sbAlignment.ToString());
            }
        }

      
        public string CLASSMAPPEDTOFIELD 
        { 
            get 
            {
                return m_sClassMappedToField;
            }
            set
            {
                m_sClassMappedToField = value;
            }
        }

      


        /// <summary>
        /// Requests field properties only for repeating fields. The class attribute of the
        /// properties element becomes CLASSMAPPEDTOFIELD. Non-repeating fields and failed requests
        /// leave the previous value, which starts as CommonUtil.NOTHING.
        /// </summary>
        public void GetClassMappedToField()
        {
            StringBuilder sbRequest = new StringBuilder();

            if (this.m_iRepeatIndex != CommonUtil.NOREPEATINDEX)
            {
                sbRequest.AppendFormat(CommonUtil.GETFIELDPROPERTIES_REQUEST_CL,
                                m_targetId,
                                m_pageId,
                                m_Id,
                                m_iRepeatIndex.ToString());
                StringBuilder sbResponse = new StringBuilder();
                if (RequestDelegate.GetInstance().PostRequestSuppressException(CommonUtil.AZDBDATASHEETSVCS_MAIN,
                        CommonUtil.GETFIELDPROPERTIES_REQUEST_METHOD,
                        sbRequest.ToString(),
                        sbResponse,
                         true))
                {
                    XPathDocument doc = new XPathDocument(new System.IO.StringReader(sbResponse.ToString()));
                    XPathNavigator navigator = doc.CreateNavigator();
                    this.CLASSMAPPEDTOFIELD = XPathHelper.GetInstance().GetAttrValueFromDoc(navigator, CommonUtil.POPPROPERTIES, CommonUtil.CLASS);
                }
            }
        }
  
      
    }
}
