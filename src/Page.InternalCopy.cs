/*
 * Pastes datasheet fields copied earlier into the fields picked as the paste target, and provides
 * the Excel worksheet helpers that the repeating-record layout needs. performInternalCopy maps
 * each copied field to a target cell and hands it to the target area's CopyFrom and PerformSave.
 * When a continuous list runs past its current record count, it asks for a class through
 * GetClassName, and it grows the list when the last record is filled. SendRequestToAddObject and
 * GetClassName post requests through the RequestDelegate singleton and show any warnings.
 * CopyRowsForGenerateAreas, SaveFirstLineBorder, RestoreFirstLineBorder and ResetExtraLineTextbox
 * all work on bands of rows or columns that are m_Bottom - m_Top + 1 rows high or m_Right - m_Left
 * + 1 columns wide, offset from the template block.
 */
using System;
using System.Collections;
using System.Text;
using System.Reflection;
using System.Web;
using System.Windows.Forms;

using Microsoft.Office.Interop.Excel;
using Microsoft.Win32;

using System.Drawing;


using LorriNor;
using ExcelBandage;

using Point = System.Drawing.Point;
using TextBox = Microsoft.Office.Interop.Excel.TextBox;

namespace LorriNor
{
    partial class Page : IDisposable
    {
        /// <summary>
        /// Returns false if any CopyFrom or PerformSave fails, or if the class dialog is cancelled,
        /// which aborts the paste at once without the partial-paste warning. It returns true when
        /// DatasheetFacade has nothing copied.
        /// </summary>
        private bool performInternalCopy(xldsePasteSource pstSource, ArrayList targetFields)
        {
            bool bRet = true;
            // Set when a copied field has no fitting target in a pass; it triggers a single
            // warning after all passes instead of one per field.
            bool bNotAllItemCopied = false;

            ArrayList fieldsCopied = DatasheetFacade.GetInstance().GetCopiedFields();

            if (null == fieldsCopied)
            {
                return bRet;
            }


            // Class-dialog state shared by every pasted field in this call: the first dialog's
            // final position and size are reused for later dialogs, and appliedToAll lets later
            // fields reuse CopyPasteBaseClass without asking again.
            Point locationOfClassesSelector = Point.Empty;
            Size sizeOfClassesSelector = Size.Empty;
            bool appliedToAll = false;
            bool postProcessBegin = true;


            // The X extent steps columns and the Y extent steps rows in the position formula
            // below; the source block comes from the copied fields and the target extent from the
            // selected fields.
            int progenitorX = this.GetXDimension(fieldsCopied);
            int progenitorY = this.GetYDimension(fieldsCopied);
            int descendantX = this.GetXDimension(targetFields);
            int descendantY = this.GetYDimension(targetFields);




            // The target is tiled with whole copies of the source. For example, a source 2 columns
            // wide and a target 6 columns wide give xSeriesCount 3, so three side-by-side copies
            // are made. A target narrower than the source gives 0, which is raised to 1.
            int xSeriesCount = Math.Max(1, descendantX / progenitorX);
            int ySeriesCount = Math.Max(1, descendantY / progenitorY);

            int xLastNums = descendantX % progenitorX;
            int yLastNums = descendantY % progenitorY;
            // A target that is not an exact multiple of the source in either direction, such as 5
            // columns for a 2-column source, drops tiling in both directions and pastes a single
            // copy.
            if ((xLastNums != 0) || (yLastNums != 0))
            {
                xSeriesCount = 1;
                ySeriesCount = 1;
            }

            for (int xSeries = 0; xSeries < xSeriesCount; ++xSeries)
            {
                for (int ySeries = 0; ySeries < ySeriesCount; ++ySeries)
                {
                    // Pass 1 fills only targets that are UnitArea; pass 2 fills targets that are
                    // neither UnitArea nor RevisionArea. Every unit target is therefore written
                    // before any other target in the same tile.
                    for (int pass = 1; pass <= 2; ++pass)
                    {
                        IArea currentField = null;
                        IArea copiedField = null;
                        IArea targetField = null;
                        IArea dummyField = null;

                        int numCopiedFields = fieldsCopied.Count;
                        bool primaryFieldCopiedIsOnlyOne = (1 == numCopiedFields);

                        // The anchor pair is reset at the start of each pass because the
                        // single-copy case below rebases it as fields are pasted.
                        targetField = (IArea)targetFields[0];
                        dummyField = (IArea)fieldsCopied[0];

                        for (int i = 0; i < numCopiedFields; i++)
                        {
                            copiedField = (IArea)fieldsCopied[i];

                            // Each target keeps the copied field's offset from the anchor, plus
                            // whole tile steps. For example, with the first copied field at row 5,
                            // a copied field at row 7 and the target anchor at row 10, tile
                            // ySeries 1 with progenitorY 3 lands on row 10 + 7 - 5 + 3 = 15.
                            int rC = targetField.ROW + copiedField.ROW - dummyField.ROW + ySeries * progenitorY;
                            int cC = targetField.COLUMN + copiedField.COLUMN - dummyField.COLUMN + xSeries * progenitorX;
                            currentField = m_valueAreas.Get(rC, cC);

                            bool succeeded = false;
                            if (1 == pass)
                            {
                                succeeded = (null != currentField && currentField is UnitArea);
                            }
                            else
                            {
                                succeeded = (null != currentField && !(currentField is RevisionArea) && !(currentField is UnitArea));
                            }

                            if (!succeeded)
                            {
                                // In pass 1, only a copied UnitArea that found no unit target
                                // counts as not pasted, since other fields get their chance in
                                // pass 2. In the second pass, every skipped position sets the
                                // flag.
                                if (1 == pass && copiedField is UnitArea || 2 == pass)
                                {
                                    bNotAllItemCopied = true;
                                }
                                continue;
                            }

                            // When there is only one copy, the anchor moves to the last pasted
                            // pair, so later offsets are measured from the ROW and COLUMN of that
                            // area rather than from the first target.
                            if (xSeriesCount == 1 && ySeriesCount == 1)
                            {
                                targetField = currentField;
                                dummyField = copiedField;
                            }

                            ValueArea currentValueArea = currentField as ValueArea;
                            if (null != currentValueArea)
                            {
                                // The non-short-circuit & makes every copy and save run even after
                                // an earlier failure, while still carrying the failure into bRet.
                                bRet = currentValueArea.CopyFrom(copiedField, false, primaryFieldCopiedIsOnlyOne) & bRet;

                                // A field within the current records of a list, or any field on a
                                // non-list sheet, is saved directly. A field beyond the last
                                // record needs a class: either the one already chosen with
                                // apply-to-all, or one picked in the dialog.
                                if (!IsContinuousListDatasheet() || currentField.REPEATINDEX <= m_iRepeatCount)
                                {
                                    bRet = currentField.PerformSave() & bRet;
                                }
                                else if (CopyPasteBaseClass.Length > 0 && appliedToAll)
                                {
                                    bRet = currentField.PerformSave() & bRet;
                                }
                                else
                                {
                                    bool bSucceeded = true;
                                    if (postProcessBegin)
                                    {
                                        locationOfClassesSelector = Point.Empty;
                                        sizeOfClassesSelector = Size.Empty;
                                    }
                                    // Only the first dialog of this paste opens at its default
                                    // place. postProcessBegin is then cleared so later dialogs
                                    // reopen where the first one was left.
                                    bSucceeded = GetClassName(postProcessBegin, ref locationOfClassesSelector, ref sizeOfClassesSelector, out CopyPasteBaseClass, out appliedToAll);
                                    postProcessBegin = false;

                                    if (bSucceeded && CopyPasteBaseClass.Length > 0)
                                    {
                                        bRet = currentField.PerformSave() & bRet;
                                    }
                                    else
                                    {
                                        // A cancelled dialog or an empty class name stops the
                                        // whole paste here, and fields not yet visited stay
                                        // unpasted.
                                        bRet = false;
                                        return bRet;
                                    }
                                }

                                // Filling the last record of a list adds one more row or column
                                // band after it and clones the areas for the next repeat index.
                                // The field is then saved again after the layout has changed.
                                if (currentField.REPEATINDEX == m_iRepeatCount)
                                {
                                    if (bRet)
                                    {
                                        if (m_repeatType == RepeatDirectionValues.Down)
                                        {
                                            AddExtraRow(m_iRepeatCount, 1, m_iRepeatCount);
                                            CloneAreasForNextRecord(currentField.REPEATINDEX + 1);
                                            bRet = currentValueArea.PerformSave() & bRet;
                                        }
                                        else if (m_repeatType == RepeatDirectionValues.Across)
                                        {
                                            AddExtraColumn(m_iRepeatCount, 1, m_iRepeatCount);
                                            CloneAreasForNextRecord(currentField.REPEATINDEX + 1);
                                            bRet = currentValueArea.PerformSave() & bRet;
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
            }

            if (bNotAllItemCopied)
            {
                MessageBox.Show(CommonUtil.ERR_NOT_ALL_PASTED, CommonUtil.PRODUCTNAME, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }


            return bRet;
        }
        /// <summary>
        /// Any repeat direction other than RepeatIgnore counts as a continuous list, including
        /// directions other than Down and Across.
        /// </summary>
        public bool IsContinuousListDatasheet()
        {
            if (RepeatDirectionValues.RepeatIgnore != m_repeatType)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Reads the string as digits in base ALPHABET_LENGTH, where the character equal to
        /// CommonUtil.A counts as 1 and there is no zero digit. A two-character string xy gives (x
        /// - A + 1) * ALPHABET_LENGTH + (y - A + 1). Characters are not validated, and a null or
        /// empty string gives 0.
        /// </summary>
        public int A1ToInt(string sA1)
        {
            int nRet = 0;

            if (null != sA1)
            {
                // Each pass uses the first remaining character with the weight for its position,
                // then drops that character, so i counts the characters still left.
                for (int i = sA1.Length; i > 0; i--)
                {
                    nRet += ((((sA1[0] - CommonUtil.A) + 1) * (int)Math.Pow(CommonUtil.ALPHABET_LENGTH, i - 1)));
                    sA1 = sA1.Substring(1, sA1.Length - 1);
                }
            }

            return nRet;
        }


        /// <summary>
        /// Returns an empty string, never null, when the clipboard holds no data object or no text.
        /// </summary>
        public static string GetClipboardContent()
        {
            string strRet = "";
            IDataObject dataObject = Clipboard.GetDataObject();
            if (dataObject != null)
            {
                string[] formats = dataObject.GetFormats();
                // Plain Text is preferred, and UnicodeText is read only when Text is not offered.
                if (dataObject.GetDataPresent(DataFormats.Text))
                {
                    strRet = (string)dataObject.GetData(DataFormats.Text);
                }
                else if (dataObject.GetDataPresent(DataFormats.UnicodeText))
                {
                    strRet = (string)dataObject.GetData(DataFormats.UnicodeText);
                }

                if (null == strRet)
                {
                    strRet = "";
                }
            }

            return strRet;
        }



        /// <summary>
        /// Posts a set-field request for the area with this ID at repeat index 0. The request
        /// format depends on the area type, and a confirmed-class element is added. It returns true
        /// when no such area exists, when the type has no request format, or when the post
        /// succeeds; a failed post or any exception returns false.
        /// </summary>
        public bool SendRequestToAddObject(string pageID, string ID, string sClassName, string sPropertyName, int nIndex)
        {
            // The object returned by UnprotectPage is disposed when this block ends, on every
            // return and on exceptions.
            using (UnprotectPage()) 
            {
                try
                {
                    StringBuilder sbRespond = new StringBuilder();
                    StringBuilder sbRequest = new StringBuilder();
                    IArea valueArea = m_valueAreas.GetByIdAndRepeatIndex(ID, 0);
                    if (null != valueArea)
                    {
                        string sService = CommonUtil.NOTHING;
                        if (valueArea is StringValueArea)
                        {
                            // The property and class names are HTML-encoded before being put into
                            // the request text; the integer, real and bool formats take one extra
                            // argument, passed as CommonUtil.NOTHING.
                            sbRequest.AppendFormat(CommonUtil.SETSTRINGFIELD_REQUEST_CL, m_datasheetID, pageID, ID, HttpUtility.HtmlEncode(sPropertyName), nIndex.ToString());
                            sService = CommonUtil.SETSTRINGFIELD_REQUEST_METHOD;
                        }
                        else if (valueArea is IntegerValueArea)
                        {
                            sbRequest.AppendFormat(CommonUtil.SETINTEGERFIELD_REQUEST_CL, m_datasheetID, pageID, ID, HttpUtility.HtmlEncode(sPropertyName), nIndex.ToString(), CommonUtil.NOTHING);
                            sService = CommonUtil.SETINTEGERFIELD_REQUEST_METHOD;
                        }
                        else if (valueArea is RealValueArea)
                        {
                            sbRequest.AppendFormat(CommonUtil.SETREALFIELD_REQUEST_CL, m_datasheetID, pageID, ID, HttpUtility.HtmlEncode(sPropertyName), nIndex.ToString(), CommonUtil.NOTHING);
                            sService = CommonUtil.SETREALFIELD_REQUEST_METHOD;
                        }
                        else if (valueArea is BoolValueArea)
                        {
                            sbRequest.AppendFormat(CommonUtil.SETBOOLFIELD_REQUEST_CL, m_datasheetID, pageID, ID, HttpUtility.HtmlEncode(sPropertyName), nIndex.ToString(), CommonUtil.NOTHING);
                            sService = CommonUtil.SETBOOLFIELD_REQUEST_METHOD;
                        }

                        // For an area of none of the four types, sService keeps its initial value,
                        // and this length test decides whether anything is posted.
                        if (sService.Length > 0)
                        {
                            StringBuilder sbConfirmedClass = new StringBuilder();
                            sbConfirmedClass.AppendFormat(CommonUtil.CONFIRMEDCLASS, HttpUtility.HtmlEncode(sClassName.ToString()));
                            // The confirmed-class fragment is inserted just before every
                            // occurrence of the PAGEID marker in the request.
                            sbRequest.Replace(CommonUtil.PAGEID, sbConfirmedClass.ToString() + CommonUtil.PAGEID);

                            if (!RequestDelegate.GetInstance().PostRequest
                            (
                                CommonUtil.AZDBDATASHEETSVCS_MAIN,
                                sService,
                                sbRequest.ToString(),
                                sbRespond,
                                false
                            ))
                            {
                                return false;
                            }
                            else
                            {
                                // A reply that is not empty is scanned for a warning, which is
                                // shown but does not change the true result.
                                if (sbRespond.ToString().Length > 0)
                                {
                                    string sWarningMsg = ValueArea.ParseWarningMsg(sbRespond.ToString());

                                    if (0 != sWarningMsg.Length)
                                    {
                                        MessageBox.Show(sWarningMsg, CommonUtil.PRODUCTNAME, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                    }

                                }
                            }
                        }
                    }

                    return true;
                }
                catch (Exception e)
                {
                    // The exception is reported to the user, and the method then falls through to
                    // return false.
                    ExceptionMessage.getInstance().ShowMsg("Add object failed", e, m_datasheet.DATASHEETDIRECTOR.getHWND());
                }
                return false;
            }

        }

        /// <summary>
        /// Fetches the class list for ClassViewName and lets the user pick from it in
        /// ClassesSelectorDlg. It returns true only when the dialog closes with OK, and false when
        /// the list request fails or an exception occurs. The first call records the dialog's final
        /// position and size in the ref arguments, and later calls reopen it there.
        /// </summary>
        public bool GetClassName(bool bFirstDialog, ref Point locationOfClassesSelector, ref Size sizeOfClassesSelector, out string sClassName, out bool bApplyToAll)
        {
            sClassName = CommonUtil.NOTHING;
            bApplyToAll = false;
            bool bRet = false;

            try
            {
                StringBuilder sbRequest = new StringBuilder();
                sbRequest.AppendFormat(CommonUtil.LIST_CLASS_REQUEST, HttpUtility.HtmlEncode(ClassViewName));
                StringBuilder sbRespond = new StringBuilder();

                if (!RequestDelegate.GetInstance().PostRequest
                (
                    CommonUtil.AZDBGENERICSVCS_MAIN,
                    CommonUtil.LIST_CLASS_REQUEST_METHOD,
                    sbRequest.ToString(),
                    sbRespond,
                    true
                 ))
                {
                    return false;
                }

                ClassesSelectorDlg dlg = new ClassesSelectorDlg();
                dlg.CLASSES = sbRespond.ToString();

                // Manual start position is needed, otherwise the dialog ignores DesktopLocation
                // and opens at its default place.
                if (!bFirstDialog)
                {
                    dlg.DesktopLocation = locationOfClassesSelector;
                    dlg.Size = sizeOfClassesSelector;
                    dlg.StartPosition = FormStartPosition.Manual;
                }

                bRet = DialogResult.OK == dlg.ShowDialog();
                // The apply-to-all flag and the selected class are read even when the dialog was
                // cancelled; callers should check the return value first.
                bApplyToAll = dlg.APPLYTOALL;
                sClassName = dlg.SELECTEDCLASS;

                if (bFirstDialog)
                {
                    locationOfClassesSelector = dlg.DesktopLocation;
                    sizeOfClassesSelector = dlg.Size;
                }
            }
            catch (Exception e)
            {
                sClassName = CommonUtil.NOTHING;
                bApplyToAll = false;

                ExceptionMessage.getInstance().ShowMsg("Get class name failed", e, m_datasheet.DATASHEETDIRECTOR.getHWND());
            }

            return bRet;
        }

        /// <summary>
        /// Trims newline, tab, carriage return, backspace, vertical tab and space from both ends of
        /// each element, writing the results back into the same array.
        /// </summary>
        public void TrimTabAndWhiteSpace(string[] strArray)
        {
            for (int i = 0; i < strArray.Length; i++)
            {
                strArray[i] = strArray[i].Trim(new char[] { '\n', '\t', '\r', '\b', (char)0x0B, ' ' });
            }
        }

        /// <summary>
        /// Deletes every worksheet text box whose top-left corner lies inside the band offset by
        /// m_iRepeatCount band sizes from the template block. The band runs down the sheet for Down
        /// and across for Across, and nothing is deleted for other directions. Failures are
        /// rethrown as a new Exception carrying the original message and stack trace.
        /// </summary>
        public void ResetExtraLineTextbox()
        {
            //delete the extra line's textbox

            try
            {
                TextBoxes textBoxes = (TextBoxes)m_worksheet.TextBoxes(Missing.Value);
                TextBox aTextBox = null;
                // Count is read again on each loop, so it follows the collection as boxes are
                // deleted.
                for (int i = 1; i <= textBoxes.Count; i++)
                {
                    aTextBox = (TextBox)textBoxes.Item(i);
                    double textBoxTop = aTextBox.Top;
                    double textBoxLeft = aTextBox.Left;

                    Range repeatRangeTop;
                    Range repeatRangeBottom;

                    if (m_repeatType == RepeatDirectionValues.Down)
                    {

                        // For example, with m_Top 3, m_Bottom 4 and m_iRepeatCount 2, the band is
                        // 2 rows high and the checked block is rows 7 to 8, between columns m_Left
                        // and m_Right.
                        repeatRangeTop = (Range)m_worksheet.Cells[(m_Top + m_iRepeatCount * (m_Bottom - m_Top + 1)), m_Left];
                        repeatRangeBottom = (Range)m_worksheet.Cells[(m_Bottom + m_iRepeatCount * (m_Bottom - m_Top + 1)), m_Right];

                    }
                    else if (m_repeatType == RepeatDirectionValues.Across)
                    {
                        repeatRangeTop = (Range)m_worksheet.Cells[m_Top, (m_Left + m_iRepeatCount * (m_Right - m_Left + 1))];
                        repeatRangeBottom = (Range)m_worksheet.Cells[m_Bottom, (m_Right + m_iRepeatCount * (m_Right - m_Left + 1))];

                    }
                    else
                    {
                        return;
                    }
                    Range repeatRange = m_worksheet.get_Range(repeatRangeTop, repeatRangeBottom);

                    double topOfRepeat = (double)(repeatRange.Top);
                    double bottomOfRepeat = (double)(repeatRange.Top) + (double)(repeatRange.Height);
                    double leftOfRepeat = (double)(repeatRange.Left);
                    double rightOfRepeat = (double)(repeatRange.Left) + (double)(repeatRange.Width);

                    string text = aTextBox.Text;

                    // Only the box's top-left point is tested, with inclusive edges, so a box that
                    // starts inside the band but reaches beyond it is still deleted.
                    if (textBoxTop >= topOfRepeat && textBoxTop <= bottomOfRepeat && textBoxLeft >= leftOfRepeat && textBoxLeft <= rightOfRepeat)
                    {
                        aTextBox.Delete();
                        ExcelBandageBase.Release(aTextBox, false);
                        // Deleting shifts later boxes down one place in the 1-based collection, so
                        // the same index is visited again.
                        i--;
                    }
                    else
                    {
                        ExcelBandageBase.Release(aTextBox, false);
                    }

                    ExcelBandageBase.Release(repeatRange, false);
                    ExcelBandageBase.Release(repeatRangeTop, false);
                    ExcelBandageBase.Release(repeatRangeBottom, false);

                }
                ExcelBandageBase.Release(textBoxes, false);
            }
            catch (Exception e)
            {
                throw new Exception("Cant reset text box!\n" + e.Message + e.StackTrace);
            }
        }

        /// <summary>
        /// Gives -1 for both values when no range has been recorded for copying.
        /// </summary>
        public void GetLastSelectedRangeRC(out int nRow, out int nColumn)
        {
            nRow = -1;
            nColumn = -1;

            if (null != m_lastSelectedRangeForCopy)
            {
                nRow = m_lastSelectedRangeForCopy.Row;
                nColumn = m_lastSelectedRangeForCopy.Column;
            }
        }

        /// <summary>
        /// Row and Column of a multi-cell selection are those of its top-left cell, and both are -1
        /// when there is no selection.
        /// </summary>
        public void GetCurrentSelectedRangeRC(out int nRow, out int nColumn)
        {
            nRow = -1;
            nColumn = -1;

            Range curSelectedRange = (Range)m_worksheet.Application.Selection;
            if (null != curSelectedRange)
            {
                nRow = curSelectedRange.Row;
                nColumn = curSelectedRange.Column;
                ExcelBandageBase.Release(curSelectedRange, false);
            }
        }
        /// <summary>
        /// Moves the first copied field by the same offset that it had from the given source
        /// position, using the current selection as the new origin. For example, a first field at
        /// row 6 copied from position row 5 maps to row 21 when the selection is at row 20. Any
        /// exception, or an empty copy list, gives null.
        /// </summary>
        public IArea GetTargetBySourceRelativePosition(int nRow, int nColumn)
        {
            try
            {
                ArrayList copiedFields = DatasheetFacade.GetInstance().GetCopiedFields();

                if (null != copiedFields && copiedFields.Count > 0)
                {
                    IArea fieldTL = (IArea)copiedFields[0];

                    if (null != fieldTL)
                    {
                        Range selectedRange = (Range)m_worksheet.Application.Selection;
                        if (null != selectedRange)
                        {
                            int rC = selectedRange.Row + (fieldTL.ROW - nRow);
                            int cC = selectedRange.Column + (fieldTL.COLUMN - nColumn);

                            return m_valueAreas.Get(rC, cC);
                        }
                    }
                }
            }
            catch (Exception)
            { }
            return null;
        }

        /// <summary>
        /// Only for Down lists, this saves the field's top border style, weight and colour under
        /// its field id and then gives the top edge the bottom edge's look. The id is recorded so
        /// RestoreFirstLineBorder can put the saved values back. A null range or a null or empty id
        /// does nothing.
        /// </summary>
        private void SaveFirstLineBorder(Range fieldRange, string fieldid)
        {
            //下の１番を上の１番へ同化します。

            if (null == fieldRange || null == fieldid || 0 == fieldid.Length)
            {
                return;
            }

            try
            {
                Border borderBottom = fieldRange.Borders[XlBordersIndex.xlEdgeBottom];
                Border borderTop = fieldRange.Borders[XlBordersIndex.xlEdgeTop];

                if (m_repeatType == RepeatDirectionValues.Down)
                {
                    // The entries are added with Add, not overwritten, and RestoreFirstLineBorder
                    // later reads them back by the same field id.
                    m_fieldIdToTopBorderStyleMapping.Add(fieldid, borderTop.LineStyle);

                    m_fieldIdToTopBorderWeightMapping.Add(fieldid, borderTop.Weight);

                    m_fieldIdToTopBorderColorMapping.Add(fieldid, borderTop.Color);
                    //以上がother lineの端を保存します

                    borderTop.LineStyle = borderBottom.LineStyle;
                    borderTop.Weight = borderBottom.Weight;
                    borderTop.Color = borderBottom.Color;

                    m_RepeatAreaBorders.Add(fieldid);

                }

                // The Border COM objects are released here in both the Down and the other case.
                ExcelBandageBase.Release(borderTop, false);
                ExcelBandageBase.Release(borderBottom, false);

            }
            catch (Exception e)
            {
                throw new Exception("Save first line border failed!\n" + e.Message + e.StackTrace);
            }
        }

        /// <summary>
        /// Inserts one band of blank cells per extra record below the template rows m_Top to
        /// m_Bottom, between columns m_Left and m_Right. It fills them with copies of
        /// repeatingRange, gives each new band the template's row heights, and then restores the
        /// saved top borders.
        /// </summary>
        private void CopyRowsForGenerateAreas(Range repeatingRange)
        {
            try
            {

                Range usedRange = m_worksheet.UsedRange;
                Range usedRows = usedRange.Rows;
                // With h = m_Bottom - m_Top + 1, theEnd is m_Bottom + h * (m_iRepeatCount - 1),
                // and rowCount is theEnd either way. For example, m_Top 3, m_Bottom 4 and a count
                // of 3 give h 2 and theEnd 8.
                int theEnd = m_Bottom + (m_Bottom - m_Top + 1) * (m_iRepeatCount - 1);
                int rowCount = (usedRows.Count == theEnd ? usedRows.Count : theEnd);
                Hashtable RowHeightMap = new Hashtable();

                // Heights are keyed by the row's offset within the template, 0 to h - 1, so they
                // can be applied to each copy by offset.
                for (int row = m_Top; row <= m_Bottom; row++)
                {
                    Range rowRange = (Range)m_worksheet.Cells[row, 1];
                    Range theRow = rowRange.EntireRow;
                    object heightOfRow = theRow.RowHeight;
                    RowHeightMap.Add((row - m_Top), heightOfRow);
                    ExcelBandageBase.Release(rowRange, false);
                    ExcelBandageBase.Release(theRow, false);
                    // ROWORIGINALHEIGHT is added to and not reset here, so it grows by the
                    // template's total height on each call.
                    if (RepeatAreasOnSameRorC)
                    {
                        ROWORIGINALHEIGHT = ROWORIGINALHEIGHT + Convert.ToDouble(heightOfRow);
                    }
                }

                // The block spans count * h rows below the template; with the example figures,
                // rows 5 to 10.
                Range sRange = (Range)m_worksheet.Cells[(m_Bottom + 1), m_Left];
                Range eRange = (Range)m_worksheet.Cells[(m_Bottom + (m_Bottom - m_Top + 1) * m_iRepeatCount), m_Right];
                Range caculateRange = m_worksheet.get_Range(sRange, eRange);
                ExcelBandageBase.Release(sRange, false);
                ExcelBandageBase.Release(eRange, false);

                caculateRange.Select();
                // Only these columns are shifted down, not entire rows, so cells to the left and
                // right of the block stay where they are.
                caculateRange.Insert(XlInsertShiftDirection.xlShiftDown, Missing.Value);

                // The range is rebuilt from the same addresses so it refers to the newly inserted
                // blank cells and not to the cells that were pushed down.
                sRange = (Range)m_worksheet.Cells[(m_Bottom + 1), m_Left];
                eRange = (Range)m_worksheet.Cells[(m_Bottom + (m_Bottom - m_Top + 1) * m_iRepeatCount), m_Right];
                caculateRange = m_worksheet.get_Range(sRange, eRange);
                ExcelBandageBase.Release(sRange, false);
                ExcelBandageBase.Release(eRange, false);

                // Calculation stays manual and animations stay off after this method returns;
                // nothing here switches them back.
                repeatingRange.Application.Calculation = XlCalculation.xlCalculationManual;
                repeatingRange.Application.EnableAnimations = false;

                // Turning off CopyObjectsWithCells keeps text boxes and other shapes from being
                // copied with the cells.
                m_worksheet.Application.CopyObjectsWithCells = false;
                // A destination that is a whole multiple of the source size receives the source
                // repeated, one copy per band.
                repeatingRange.Copy(caculateRange);
                m_worksheet.Application.CopyObjectsWithCells = true;


                ExcelBandageBase.Release(caculateRange, false);
                ExcelBandageBase.Release(usedRange, false);
                ExcelBandageBase.Release(usedRows, false);
                int bandCount;
                // This works out to (h * (m_iRepeatCount - 1)) / h + 1, which is m_iRepeatCount
                // bands; with the example figures, bands start at rows 5, 7 and 9.
                bandCount = ((rowCount - m_Bottom) / ((m_Bottom - m_Top) + 1)) + 1;
                for (int band = 1; band <= bandCount; band++)
                {
                    int bandTop = m_Top + band * (m_Bottom - m_Top + 1);
                    // The inner loop covers h + 1 rows. The last offset, h, has no entry in the
                    // Hashtable, which returns null for it, so that row is skipped.
                    for (int row = bandTop, lastRow = bandTop + (m_Bottom - m_Top) + 1; row <= lastRow; row++)
                    {
                        if (null != RowHeightMap[(row - bandTop)])
                        {
                            Range rowRange = (Range)m_worksheet.Cells[row, 1];
                            Range theRow = rowRange.EntireRow;
                            theRow.RowHeight = RowHeightMap[(row - bandTop)];
                            ExcelBandageBase.Release(rowRange, false);
                            ExcelBandageBase.Release(theRow, false);
                        }
                    }
                }
                // Borders are restored after the copy, so the template keeps its saved top edges
                // while the copies keep the edges they were copied with.
                RestoreFirstLineBorder();
            }
            catch (Exception e)
            {
                throw new Exception("Copy rows failed!\n" + e.Message + e.StackTrace);
            }
        }

        /// <summary>
        /// Applies each saved top-border style, weight and colour to the current range of the area
        /// with that field id. The list of ids and the maps are left as they are.
        /// </summary>
        private void RestoreFirstLineBorder()
        {
            try
            {

                foreach (string s in m_RepeatAreaBorders)
                {
                    Range thefield = m_RepeatAreaFieldIdToAreaMapping[s].RANGE;

                    Border bd = null;

                    bd = thefield.Borders[XlBordersIndex.xlEdgeTop];
                    bd.LineStyle = m_fieldIdToTopBorderStyleMapping[s];
                    bd.Weight = m_fieldIdToTopBorderWeightMapping[s];
                    bd.Color = m_fieldIdToTopBorderColorMapping[s];

                    ExcelBandageBase.Release(bd, false);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Restore first line's border failed!\n" + e.Message + e.StackTrace);
            }

        }

    }//end of class Page
}
