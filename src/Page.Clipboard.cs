/*
 * Pastes clipboard text into the page's worksheet areas, builds extra copies of a repeating block
 * of cells, and supports export validation, read-only toggling of linked fields and sheet
 * protection. Clipboard text is split on the TAB marker (next cell) and the CARRIAGERETURN+ENTER
 * marker (next row). ParseClipboard sends it either to a walk by cell coordinates or to a walk
 * from area to area. When a paste reaches the last repeat index, the sheet gains a row or column
 * through AddExtraRow/AddExtraColumn and CloneAreasForNextRecord. That keeps m_valueAreas,
 * m_ContListFields and m_Enumerations in step with the cells.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;
using System.Diagnostics;
using ExcelBandage;
using Point = System.Drawing.Point;

namespace LorriNor
{
    partial class Page : IDisposable
    {
        /// <summary>
        /// Makes room for m_iRepeatCount copies of the template columns m_Left..m_Right and fills
        /// them. For example, m_Left=2, m_Right=4 and m_iRepeatCount=3 give a span of 3, so columns
        /// 5 to 4+3*3=13 are inserted, from row m_Top to m_Bottom, shifting existing cells right.
        /// Every COM reference taken here is released through ExcelBandageBase.Release once it is
        /// no longer needed.
        /// </summary>
        private void CopyColumnsForGenerateAreas(Microsoft.Office.Interop.Excel.Range repeatingRange)
        {
            try
            {
                Microsoft.Office.Interop.Excel.Range oneCol = m_worksheet.Cells[m_Top, m_Right + 1];
                Microsoft.Office.Interop.Excel.Range endCol = m_worksheet.Cells[m_Bottom, m_Right + (m_Right - m_Left + 1) * m_iRepeatCount];
                Microsoft.Office.Interop.Excel.Range range = m_worksheet.Range[oneCol, endCol];
                range.Select();
                range.Insert(XlInsertShiftDirection.xlShiftToRight, Type.Missing);
                ExcelBandage.ExcelBandageBase.Release(range, false);
                ExcelBandage.ExcelBandageBase.Release(endCol, false);
                ExcelBandage.ExcelBandageBase.Release(oneCol, false);

                // References are fetched again after the insert, so they address the same
                // coordinates, which now hold the inserted blank block.
                oneCol = m_worksheet.Cells[m_Top, m_Right + 1];
                endCol = m_worksheet.Cells[m_Bottom, m_Right + (m_Right - m_Left + 1) * m_iRepeatCount];
                range = m_worksheet.Range[oneCol, endCol];

                // Adds the width of each template column to COLORIGINALWIDTH. The field is not
                // reset here, so repeated calls keep accumulating.
                for (int i = m_Left; i <= m_Right; ++i)
                {
                    Microsoft.Office.Interop.Excel.Range tempRange = m_worksheet.Cells[1, i];
                    Microsoft.Office.Interop.Excel.Range ent = tempRange.EntireColumn;
                    object colWidth = ent.ColumnWidth;
                    ExcelBandage.ExcelBandageBase.Release(tempRange, false);
                    ExcelBandage.ExcelBandageBase.Release(ent, false);
                    COLORIGINALWIDTH += Convert.ToDouble(colWidth);
                }

                repeatingRange.Copy(Type.Missing);
                // Column widths are pasted first so the copies have the template's widths before
                // the content is copied in.
                range.PasteSpecial(XlPasteType.xlPasteColumnWidths, XlPasteSpecialOperation.xlPasteSpecialOperationNone, Type.Missing, Type.Missing);

                // Calculation and animations are switched off before the bulk copy and are not
                // restored in this method.
                repeatingRange.Application.Calculation = XlCalculation.xlCalculationManual;     // Manual mode
                repeatingRange.Application.EnableAnimations = false;                                                // Disable animation
                repeatingRange.Copy(range);

                ExcelBandage.ExcelBandageBase.Release(range, false);
                ExcelBandage.ExcelBandageBase.Release(endCol, false);
                ExcelBandage.ExcelBandageBase.Release(oneCol, false);
            }
            catch (Exception e)
            {
                throw new Exception("Copy columns failed!\n" + e.Message + e.StackTrace);
            }
        }
        /// <summary>
        /// Builds one clone of every template ValueArea for each repeat index from 1 to
        /// m_iRepeatCount. The process runs at high priority for the duration, and the previous
        /// boost setting is restored on both the success and failure paths.
        /// </summary>
        private void CloneAreas()
        {
            Process currentProcess = Process.GetCurrentProcess();
            bool priorityBoostStatus = currentProcess.PriorityBoostEnabled;
            currentProcess.PriorityBoostEnabled = true;
            currentProcess.PriorityClass = ProcessPriorityClass.High;
            try
            {
                for (int i = 1; i <= m_iRepeatCount; i++)
                {
                    foreach (KeyValuePair<string, IArea> pair in m_RepeatAreaFieldIdToAreaMapping)
                    {
                        ValueArea value = pair.Value as ValueArea;
                        if (value != null)
                        {
                            // The clone moves by whole block heights (Down) or widths (Across).
                            // For example, with m_Top=5, m_Bottom=7 and a template at row 6,
                            // repeat 2 lands at row 6+2*3=12.
                            int row = (m_repeatType == RepeatDirectionValues.Down) ? value.RANGE.Row + i * (m_Bottom - m_Top + 1) : value.RANGE.Row;
                            int col = (m_repeatType == RepeatDirectionValues.Across) ? value.RANGE.Column + i * (m_Right - m_Left + 1) : value.RANGE.Column;

                            Range range = m_worksheet.Cells[row, col];
                            // A merged target is replaced by its whole merge area so the clone
                            // covers the full merged cell.
                            if (range.MergeCells)
                            {
                                range = range.MergeArea;
                            }

                            ValueArea valueArea = (ValueArea)value.Clone();
                            valueArea.REPEATINDEX = i;
                            // RANGE is set before SetReferenceValueToNull and set again after it,
                            // so the clone ends up pointing at the new cell.
                            valueArea.RANGE = range;
                            valueArea.SetReferenceValueToNull(m_iRepeatCount, value.SHOWSPECIALMASK);
                            valueArea.RANGE = range;
                            // Clones of read-only templates are made writable so the repeated
                            // copies can be edited.
                            if (valueArea.READONLY)
                            {
                                valueArea.MakeWritable();
                            }
                            m_valueAreas.Add(valueArea as IArea);
                            m_ContListFields.Add(valueArea as IArea);

                            StringValueArea stringValueArea = valueArea as StringValueArea;
                            // An enumeration area is registered in m_Enumerations only once, so it
                            // is validated only once during export.
                            if (stringValueArea != null && stringValueArea.ISENUMERATION && !m_Enumerations.Contains(stringValueArea))
                                m_Enumerations.Add(stringValueArea);
                        }
                    }
                }

                currentProcess.PriorityClass = ProcessPriorityClass.Normal;
                currentProcess.PriorityBoostEnabled = priorityBoostStatus;
            }
            catch (Exception e)
            {
                currentProcess.PriorityClass = ProcessPriorityClass.Normal;
                currentProcess.PriorityBoostEnabled = priorityBoostStatus;
                throw new Exception("Clone areas failed!\n" + e.Message + e.StackTrace);
            }
        }
        /// <summary>
        /// Clones every template area for a single repeat index i, used after
        /// AddExtraRow/AddExtraColumn has grown the block during a paste. Unlike CloneAreas, it
        /// takes all area types, keeps READONLY as cloned, and leaves process priority alone.
        /// </summary>
        private void CloneAreasForNextRecord(int i)
        {
            try
            {
                foreach (KeyValuePair<string, IArea> pair in m_RepeatAreaFieldIdToAreaMapping)
                {
                    IArea value = pair.Value;
                    int row = (m_repeatType == RepeatDirectionValues.Down) ? value.RANGE.Row + i * (m_Bottom - m_Top + 1) : value.RANGE.Row;
                    int col = (m_repeatType == RepeatDirectionValues.Across) ? value.RANGE.Column + i * (m_Right - m_Left + 1) : value.RANGE.Column;

                    Range range = m_worksheet.Cells[row, col];
                    if (range.MergeCells)
                    {
                        range = range.MergeArea;
                    }

                    IArea area = (IArea)value.Clone();
                    area.REPEATINDEX = i;
                    area.RANGE = range;
                    area.SetReferenceValueToNull(m_iRepeatCount, value.SHOWSPECIALMASK);
                    area.RANGE = range;
                    
                    m_valueAreas.Add(area);
                    m_ContListFields.Add(area);

                    StringValueArea stringValueArea = area as StringValueArea;
                    if (stringValueArea != null && stringValueArea.ISENUMERATION && !m_Enumerations.Contains(stringValueArea))
                        m_Enumerations.Add(stringValueArea);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Clone areas failed!\n" + e.Message + e.StackTrace);
            }
        }
        /// <summary>
        /// Empty text does nothing and returns true. Otherwise bSourceMerged picks the paste
        /// walker. Exceptions from the walkers are rethrown with this method's message added.
        /// </summary>
        public bool ParseClipboard(string sCopiedValue, bool bSourceMerged, ArrayList selectedFields)
        {
            try
            {
                if (sCopiedValue.Length > 0)
                {
                    if (bSourceMerged)
                    {
                        return ParseClipboardMerged(sCopiedValue,selectedFields);
                    }
                    else
                    {
                        return ParseClipboardUnmerged(sCopiedValue, selectedFields);
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Parse clipboard failed!\n" + e.Message + e.StackTrace);
            }
            return true;
        }
        /// <summary>
        /// Pastes by cell coordinates, starting at the first selected area's ROW/COLUMN. Each TAB
        /// adds one to the column offset; each row marker adds one to the row offset and resets the
        /// column. The target at each position is whatever m_valueAreas holds at that cell. Returns
        /// false if any copy or save fails, if the class check fails, or if any exception occurs.
        /// </summary>
        public bool ParseClipboardMerged(string sCopied, ArrayList selectedFields)
        {
            bool bRetVal = true;
            if (sCopied == null || sCopied.Length == 0 || selectedFields == null || selectedFields.Count == 0)
            {
                return true;
            }
            
            try
            {
                Point mergedAreaTopLeft = Point.Empty;
                Size mergedAreaSize = Size.Empty;
                bool readOnly = false;
                bool bCheckMergedArea = true;
                string sMergedArea = "";

                int iRow = -1;
                int iCol = -1;
                int iRowOffset = 0;
                int iColOffset = 0;

                IArea currArea = (IArea)selectedFields[0] ;
                // A single non-repeating selection takes the whole text as one value, markers
                // included.
                if (selectedFields.Count == 1 && currArea.REPEATINDEX == CommonUtil.NOREPEATINDEX)
                {
                    bRetVal = currArea.CopyFrom(sCopied, false);
                    bRetVal &= currArea.PerformSave();
                }
                else
                {
                    iRow = currArea.ROW;
                    iCol = currArea.COLUMN;

                    bool bFirst = true;
                    while (sCopied.Length > 0)
                    {
                        // Text that begins with a marker means the first cell is empty, so the
                        // selected area itself receives an empty value before the markers are
                        // consumed.
                        if (bFirst)
                        {
                            if (sCopied.IndexOf(CommonUtil.TAB) == 0 || sCopied.IndexOf(CommonUtil.CARRIAGERETURN + CommonUtil.ENTER) == 0)
                            {
                            	sMergedArea = CommonUtil.NOTHING;
                                bFirst = false;
                                
                                goto processIndividualArea;
                            }
                        }
                        bFirst = false;

                        if (sCopied.IndexOf(CommonUtil.TAB) == 0)
                        {
                            iColOffset++;
                            sCopied = sCopied.Substring(1);
                        }
                        else if (sCopied.IndexOf(CommonUtil.CARRIAGERETURN + CommonUtil.ENTER) == 0)
                        {
                            iRowOffset++;
                            iColOffset = 0;
                            sCopied = sCopied.Substring(2);
                        }
                   
                        // Example: for "a\tb\r\nc" starting at (10,3), "a" goes to (10,3), "b" to
                        // (10,4) and "c" to (11,3). A position with no area, or with a
                        // RevisionArea, is skipped.
                        currArea = m_valueAreas.Get(iRow + iRowOffset, iCol + iColOffset);
                        
                        sMergedArea = GetValueFromCopiedString(ref sCopied);

processIndividualArea:
                        if (currArea != null && !(currArea is RevisionArea))
                        {
                            // CopyFrom is called before the && so every cell is still pasted after
                            // an earlier failure; bRetVal only records that one happened.
                            bRetVal = currArea.CopyFrom(sMergedArea, false) && bRetVal;
                            // Areas below the last repeat index are saved directly. At or past it,
                            // the class check must pass first.
                            if (currArea.REPEATINDEX < m_iRepeatCount)
                            {
                                bRetVal = currArea.PerformSave() && bRetVal;
                            }
                            else
                            {
                                // The readOnly local starts false, so the first area reaching this
                                // branch always calls GetClassName. After that, the result held in
                                // CopyPasteBaseClass is reused only when readOnly came back true.
                                if (CopyPasteBaseClass.Length > 0 && readOnly == true)
                                {
                                    bRetVal = currArea.PerformSave() && bRetVal;
                                }
                                else
                                {
                                    bool bRet = true;
                                    if (bCheckMergedArea)
                                    {
                                        mergedAreaTopLeft = new Point();
                                        mergedAreaSize = new Size();
                                    }
                                    // bCheckMergedArea is true only on the first call, which also
                                    // starts from a fresh top-left point and size.
                                    bRet = GetClassName(bCheckMergedArea, ref mergedAreaTopLeft, ref mergedAreaSize, out CopyPasteBaseClass, out readOnly);
                                    bCheckMergedArea = false;
                                    if (bRet && CopyPasteBaseClass.Length > 0)
                                        bRetVal = currArea.PerformSave() && bRetVal;
                                    else
                                    {
                                        // A failed class check stops the paste and makes the
                                        // result false.
                                        bRetVal = false;
                                        break;
                                    }                                                                                                            
                                }
                                // Pasting into the last repeat grows the block by one row or
                                // column and clones areas for the next index, so the following
                                // rows of text have targets.
                                if (currArea.REPEATINDEX == m_iRepeatCount)
                                {
                                    if (m_repeatType == RepeatDirectionValues.Down)
                                    {
                                        AddExtraRow(m_iRepeatCount, 1, m_iRepeatCount);
                                        CloneAreasForNextRecord(currArea.REPEATINDEX + 1);
                                    }
                                    else if(m_repeatType == RepeatDirectionValues.Across)
                                    {
                                        AddExtraColumn(m_iRepeatCount, 1, m_iRepeatCount);
                                        CloneAreasForNextRecord(currArea.REPEATINDEX + 1);
                                    }
                                }
                            }
                        }
                        // Stops when the text is used up or only a trailing marker is left, so a
                        // final line ending does not create an extra empty paste.
                        if (sCopied.Length == 0 || string.Compare(sCopied, CommonUtil.TAB, true) == 0 || string.Compare(sCopied, CommonUtil.CARRIAGERETURN + CommonUtil.ENTER, true) == 0)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return bRetVal;
        }
        /// <summary>
        /// Pastes by moving from area to area instead of from cell to cell. TAB moves to the next
        /// area to the right of the current one. The row marker moves to the next area below the
        /// area that started the current row (actionArea). Growth past the last repeat happens
        /// inside the two navigation helpers. Without a selected field, nothing is pasted and the
        /// method returns true.
        /// </summary>
        public bool ParseClipboardUnmerged(string sCopied, ArrayList selectedFields)
        {
            bool bRetVal = true;
            if (sCopied == null || sCopied.Length == 0)
            {
                return true;
            }
            try
            {
                string sUnmergedArea = "";
                Point mergedAreaTopLeft = Point.Empty;
                Size mergedAreaSize = Size.Empty;
                bool readOnly = false;
                bool bCheckMergedArea = true;

                IArea currArea = null;
                IArea actionArea = null;
                if (selectedFields != null && selectedFields.Count > 0)
                {
                    IArea tempSelectedArea = (IArea)selectedFields[0];
                    if (tempSelectedArea != null)
                    {
                        actionArea = tempSelectedArea;

                        bool bFirst = true;
                        bool bNewRow = true;

                        while (sCopied.Length > 0)
                        {
                            if (bFirst)
                            {
                                if (sCopied.IndexOf(CommonUtil.TAB) == 0 || sCopied.IndexOf(CommonUtil.CARRIAGERETURN + CommonUtil.ENTER) == 0)
                                {
                                    sUnmergedArea = CommonUtil.NOTHING;
                                    bFirst = false;
                                    goto processIndividualArea;
                                }
                            }

                            bFirst = false;

                            if (sCopied.IndexOf(CommonUtil.TAB) == 0)
                            {
                                // The first TAB of each row starts from actionArea, and later TABs
                                // continue from the area just filled. Once a row runs out of
                                // areas, its remaining values are dropped until the next row
                                // marker.
                                if (bNewRow)
                                {
                                    bNewRow = false;
                                    currArea = actionArea;
                                }
                                else
                                {
                                    currArea = tempSelectedArea;
                                }
                                
                                tempSelectedArea = currArea != null ? GetNextAreaInOneRow(currArea) : null;
                                sCopied = sCopied.Substring(1);
                            }
                            else if (sCopied.IndexOf(CommonUtil.CARRIAGERETURN + CommonUtil.ENTER) == 0)
                            {
                                bNewRow = true;
                                // If actionArea is null, every later row also resolves to null and
                                // its values are dropped.
                                tempSelectedArea = actionArea != null ? GetNextAreaInOneColumn(actionArea) : null;
                                actionArea = tempSelectedArea;
                                sCopied = sCopied.Substring(2);
                            }

                            sUnmergedArea = GetValueFromCopiedString(ref sCopied);

                        processIndividualArea:
                            if (tempSelectedArea != null)
                            {
                                bRetVal = tempSelectedArea.CopyFrom(sUnmergedArea, false) && bRetVal ;
                                if (tempSelectedArea.REPEATINDEX < m_iRepeatCount)
                                {
                                    bRetVal = tempSelectedArea.PerformSave() && bRetVal;
                                }
                                else
                                {
                                    // Uses the same save and class-check rules as the merged walk:
                                    // the first area at or past the last repeat index triggers
                                    // GetClassName, and a failed check ends the paste with false.
                                    if (CopyPasteBaseClass.Length > 0 && readOnly == true)
                                    {
                                        bRetVal = tempSelectedArea.PerformSave() && bRetVal;                                       
                                    }
                                    else
                                    {
                                        bool bRet = true;
                                        if (bCheckMergedArea)
                                        {
                                            mergedAreaTopLeft = new Point();
                                            mergedAreaSize = new Size();
                                        }
                                        bRet = GetClassName(bCheckMergedArea, ref mergedAreaTopLeft, ref mergedAreaSize, out CopyPasteBaseClass, out readOnly);
                                        bCheckMergedArea = false;
                                        if (bRet && CopyPasteBaseClass.Length > 0)
                                            bRetVal = tempSelectedArea.PerformSave() && bRetVal;
                                        else
                                        {
                                            bRetVal = false;
                                            break;
                                        }                                                        
                                    }
                                }
                            }

                            // Ends on empty text or a lone trailing marker, matching the merged
                            // walk.
                            if (sCopied.Length == 0 || string.Compare(sCopied, CommonUtil.TAB, true) == 0 || string.Compare(sCopied, CommonUtil.CARRIAGERETURN + CommonUtil.ENTER, true) == 0)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return bRetVal;
        }
        /// <summary>
        /// Returns the first ValueArea that is not a RevisionArea below CurrentArea in the same
        /// column, or null. Rows are searched up to UsedRange.Rows.Count. If CurrentArea is on the
        /// last repeat of a Down block, the block is grown first so the new clone can be found.
        /// Exceptions give null.
        /// </summary>
        private IArea GetNextAreaInOneColumn(IArea CurrentArea)
        {
            int col = CurrentArea.COLUMN;
            int row = CurrentArea.ROW;
            if (CurrentArea.REPEATINDEX == m_iRepeatCount && m_repeatType == RepeatDirectionValues.Down)
            {
                AddExtraRow(m_iRepeatCount, 1, m_iRepeatCount);
                CloneAreasForNextRecord(CurrentArea.REPEATINDEX + 1);
            }
            try
            {
                int iRows = m_worksheet.UsedRange.Rows.Count;
                for (int i = row + 1; i <= iRows; i++)
                {
                    IArea areaAtCell = m_valueAreas.Get(i, col);
                    if (areaAtCell != null && areaAtCell is ValueArea && !(areaAtCell is RevisionArea))
                    {
                        return areaAtCell;
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
            return null;
        }
        /// <summary>
        /// Row counterpart of GetNextAreaInOneColumn. It searches to the right up to
        /// UsedRange.Columns.Count and grows Across blocks when CurrentArea is on the last repeat.
        /// </summary>
        private IArea GetNextAreaInOneRow(IArea CurrentArea)
        {
            int row = CurrentArea.ROW;
            int col = CurrentArea.COLUMN;
            if (CurrentArea.REPEATINDEX == m_iRepeatCount && m_repeatType == RepeatDirectionValues.Across)
            {
                AddExtraColumn(m_iRepeatCount, 1, m_iRepeatCount);
                CloneAreasForNextRecord(CurrentArea.REPEATINDEX + 1);
            }
            try
            {
                int iCols = m_worksheet.UsedRange.Columns.Count;
                for (int i = col + 1; i <= iCols; ++i)
                {
                    IArea areaAtCell = m_valueAreas.Get(row, i);
                    if (areaAtCell != null && areaAtCell is ValueArea && !(areaAtCell is RevisionArea))
                    {
                        return areaAtCell;
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
            return null;
        }
        /// <summary>
        /// Groups StringTriple entries by v3, keeping the order in which each v3 first appears, and
        /// empties the caller's list along the way. For example, v3 values A,B,A,C,B become
        /// A,A,B,B,C: A is taken, and the later A is pulled out after it, leaving B,C,B; then B
        /// gathers the other B, and C is taken last. The comparison is string.Compare's default,
        /// which is case-sensitive.
        /// </summary>
        private ArrayList SortProperties(ref ArrayList propertiesList)
        {
            ArrayList sortedPropertiesList = new ArrayList();

            while (propertiesList.Count > 0)
            {
                StringTriple currentProperty = (StringTriple)propertiesList[0];
                sortedPropertiesList.Add(currentProperty);
                propertiesList.RemoveAt(0);
                for (int i = 0; i < propertiesList.Count; ++i)
                {
                    if (string.Compare(((StringTriple)propertiesList[i]).v3, ((StringTriple)sortedPropertiesList[sortedPropertiesList.Count - 1]).v3) == 0)
                    {
                        currentProperty = (StringTriple)propertiesList[i];
                        sortedPropertiesList.Add(currentProperty);
                        propertiesList.RemoveAt(i);
                        // Steps back after RemoveAt so the item that slid into index i is checked
                        // too.
                        --i;
                    }
                }
            }

            return sortedPropertiesList;
        }
        /// <summary>
        /// Cuts off the value before the first TAB or row marker, whichever comes earlier, and
        /// leaves that marker at the front of sCopied for the caller to read. For example, "ab\tc"
        /// returns "ab" and leaves "\tc". With no marker, the whole rest is returned and sCopied
        /// becomes NOTHING.
        /// </summary>
        private string GetValueFromCopiedString(ref string sCopied)
        {
            int memoTabPos = sCopied.IndexOf(CommonUtil.TAB);
            int memoCRPos = sCopied.IndexOf(CommonUtil.CARRIAGERETURN + CommonUtil.ENTER);
            string sVal = CommonUtil.NOTHING;
            int pos = 0;

            if (memoTabPos == -1 && memoCRPos == -1)
            {
                pos = -1;
            }
            else if (memoCRPos == -1)
            {
                pos = memoTabPos;
            }
            else if (memoTabPos == -1)
            {
                pos = memoCRPos;
            }
            else
            {
                pos = (memoTabPos < memoCRPos) ? memoTabPos : memoCRPos;
            }

            if (pos == -1)
            {
                sVal = sCopied;
                sCopied = CommonUtil.NOTHING;
            }
            else
            {
                sVal = sCopied.Substring(0, pos);
                sCopied = sCopied.Substring(pos);
            }
            return sVal;
        }
        /// <summary>
        /// Delete only acts when the first selected field is a SketchArea; it returns that sketch's
        /// DeleteObject result, and false in every other case.
        /// </summary>
        public bool DelPressed()
        {
            ArrayList selectedFields = GetSelectedFields();
            if (selectedFields != null && selectedFields.Count > 0 && selectedFields[0] != null && selectedFields[0] is SketchArea)
            {
                SketchArea sketch = selectedFields[0] as SketchArea;
                if(sketch != null)
                {
                    return sketch.DeleteObject();
                }
            }
            return false;
        }
        /// <summary>
        /// Collects validation errors before export, keyed by ExportKey for unit areas and by ID
        /// for enumerations, keeping the first error per key. Errors are gathered only in
        /// InteractiveMode, so the table is empty otherwise. The sheet stays unprotected for the
        /// whole using block. Value-change events are off until the finally block turns them back
        /// on and clears ExportOrSaveMode.
        /// </summary>
        public Hashtable GenerateValidationForExport()
        {
            ExportOrSaveMode = true;
            Hashtable htMap = new Hashtable();
            using (UnprotectPage())
            {
                try
                {

                    UnregisterValueChangeEvent();
                    ArrayList selectedFields = SelectedFields;
                    // Selected areas are unselected and A1 is selected so no area is left selected
                    // while edits are applied. A failure to select A1 is ignored.
                    foreach (IArea s in  selectedFields)
                    {
                        if (s != null)
                            s.ActionUnSelect();
                    }

                    try
                    {
                        Range cell1 = WORKSHEET.Cells[1, 1];
                        cell1.Select();
                    }
                    catch (Exception)
                    {
                        //Swallow
                    }
                    foreach (object obj in m_UOMs)
                    {
                        UnitArea uomArea = obj as UnitArea;
                        if (uomArea != null)
                        {
                            try
                            {
                                // For unit areas, PerformEdit runs before their errors are read. A
                                // failure in one area is ignored so the others are still checked.
                                uomArea.PerformEdit();
                                if (InteractiveMode)
                                {
                                    string sError = uomArea.ExportErrors();
                                    if (sError.Length > 0)
                                    {
                                        string key = uomArea.ExportKey();
                                        if (!htMap.Contains(key))
                                            htMap.Add(key, sError);
                                    }
                                }
                            }
                            catch (Exception)
                            {
                        //Swallow
                            }
                        }
                    }
                    foreach (object obj in m_Enumerations)
                    {
                        StringValueArea stringArea = obj as StringValueArea;
                        if (stringArea != null && stringArea.ISENUMERATION)
                        {
                            try
                            {
                                // For enumerations the order is reversed: errors are read first,
                                // then PerformEdit runs.
                                if (InteractiveMode)
                                {
                                    string sError = stringArea.ExportErrors();
                                    if (sError.Length > 0)
                                    {
                                        if (!htMap.Contains(stringArea.ID))
                                            htMap.Add(stringArea.ID, sError);
                                    }
                                }
                                stringArea.PerformEdit();
                            }
                            catch (Exception)
                            {
                        //Swallow
                            }
                        }
                    }
                }
                finally
                {
                    ExportOrSaveMode = false;
                    RegisterValueChangeEvent();
                }
            }
            return htMap;
        }
        /// <summary>
        /// Sets every area of every field linked to qualifier id to read-only or writable. The
        /// READONLY flag, the cell lock and the background change together, and only when the state
        /// actually changes, so repeated calls do nothing. An id not in
        /// m_QualifierIDAndLinkedFieldPair does nothing.
        /// </summary>
        public void SetQualifierLinkedField(string id, bool bReadOnly)
        {
       	 	List<string> lstLinkedFields= new List<string>();
        		
            if(!m_QualifierIDAndLinkedFieldPair.TryGetValue(id, out lstLinkedFields))
                return;
            foreach(string fieldId in lstLinkedFields)
            {
            	Dictionary<IArea,IArea> areas = m_valueAreas.GetById(fieldId);
            	foreach(IArea iarea in areas.Keys)
            	{
            		ValueArea varea = iarea as ValueArea;
            		if(bReadOnly && !varea.READONLY)
            		{
            			varea.READONLY = true;
            			varea.RANGE.Locked = true;
            			varea.SetReadOnlyBackGround();
            		}
            		else if(!bReadOnly && varea.READONLY)
            		{
            			varea.READONLY = false;
            			varea.RANGE.Locked = false;
            			varea.ClearReadOnlyBackGround();          		
            		}
            	}
            }
        }
        /// <summary>
        /// Returns a protector object for m_worksheet, to be held for the span where protection
        /// applies.
        /// </summary>
        public WorksheetContextManager.WorksheetProtector ProtectPage()
        {
            return new WorksheetContextManager.WorksheetProtector(m_worksheet);
        }
        /// <summary>
        /// Returns an unprotector for m_worksheet. GenerateValidationForExport holds it in a using
        /// block, so disposal ends the unprotected span.
        /// </summary>
        public WorksheetContextManager.WorksheetUnprotector UnprotectPage()
        {
            return new WorksheetContextManager.WorksheetUnprotector(m_worksheet);
        }

        /// <summary>
        /// Returns the areas of repeat index RowIndex whose cells have WrapText set to true.
        /// </summary>
        public ArrayList FindRepeatFieldsWithWrappedText(int RowIndex)
        {
            Dictionary<IArea,IArea> areaFields = m_valueAreas.GetByRepeatIndex(RowIndex);
            var res = from s in areaFields where s.Key.RANGE.WrapText == true select s.Key;
            return new ArrayList(res.ToArray());
        }
        /// <summary>
        /// Reports whether all template areas (repeat index 0) share one ROW (Down) or one COLUMN
        /// (otherwise), returning false at the first mismatch. PrevIndex 0 marks "nothing seen
        /// yet", which works because worksheet rows and columns start at 1. For example, rows 5,5,6
        /// give false, and no areas give true.
        /// </summary>
        public bool FindIfRepeatFieldsOnSameRows(int RepeatType)
        {
            Dictionary<IArea, IArea> areaFields = m_valueAreas.GetByRepeatIndex(0);
            bool bIsEqual = true;
            int PrevIndex = 0;
            foreach(KeyValuePair<IArea, IArea> pair in areaFields)
            {
                int newIndex;
                if (RepeatType == RepeatDirectionValues.Down)
                {
                    newIndex = pair.Key.ROW;
                } 
                else
                {
                    newIndex = pair.Key.COLUMN;
                }
                if (PrevIndex != newIndex)
                {
                    if (PrevIndex != 0)
                    {
                        PrevIndex = newIndex;
                        bIsEqual = false;
                        break;
                    }
                    PrevIndex = newIndex;
                }
            }
            
            return bIsEqual;
        }
    }
}
