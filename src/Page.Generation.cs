using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Xml.XPath;
using Microsoft.Office.Interop.Excel;

namespace LorriNor
{
    partial class Page
    {
        // the sheet's Change event is attached while registeredCount is 1 or more
        private bool m_bEventsHooked;

        /// <summary>
        /// Builds the page's areas the first time the page is shown: fetches its data, builds the continuous-list
        /// bands, fills the values, numbers the page, shows the watermark and listens to the sheet.
        /// </summary>
        public bool GenerateAreas()
        {
            // Generation runs once per page; later calls return true without touching the sheet.
            if (m_bInit)
            {
                return true;
            }
            using (UnprotectPage())
            {
                if (!m_HaveFields)
                {
                    // An empty response returns false with m_bInit still false, so the next call
                    // fetches again.
                    string response = OpenPageFromWorkspaceReponse(m_ID);
                    if (response.Length == 0)
                    {
                        return false;
                    }
                    LoadPageData(new XPathDocument(new StringReader(response)), false);
                }
                // Only a list that repeats and has at least one record beyond the template gets
                // bands copied.
                if ((m_repeatType == RepeatDirectionValues.Down || m_repeatType == RepeatDirectionValues.Across) && m_iRepeatCount > 0)
                {
                    // The template band is record 0, the rectangle m_Top..m_Bottom by
                    // m_Left..m_Right.
                    Range band = m_worksheet.Range[m_worksheet.Cells[m_Top, m_Left], m_worksheet.Cells[m_Bottom, m_Right]];
                    if (m_repeatType == RepeatDirectionValues.Down)
                    {
                        CopyRowsForGenerateAreas(band);
                    }
                    else
                    {
                        CopyColumnsForGenerateAreas(band);
                    }
                    CloneAreas();
                    // Records 1 to m_iRepeatCount were copied from the template and carry its
                    // values, so they are emptied before the real values are filled in.
                    ClearRecords(1, m_iRepeatCount);
                    ResetExtraLineTextbox();
                    UpdateDatafieldValue(BandNodes());
                }
                if (PageCell != null)
                {
                    // Worksheet.Index is 1-based, so the first sheet shows page 1.
                    PageCell.Value2 = m_worksheet.Index;
                }
                if (NumberOfPagesCell != null)
                {
                    // The page count is the number of worksheets in the workbook.
                    NumberOfPagesCell.Value2 = ((Workbook)m_worksheet.Parent).Worksheets.Count;
                }
                Watermark.SetBackground(this);
                if (OverrideInitOptions)
                {
                    UpdateStyle();
                }
                // Set only after every step above succeeded, so an exception leaves the page to be
                // generated again.
                m_bInit = true;
                if (InteractiveMode && !m_bEventsHooked)
                {
                    // Must be true before RegisterValueChangeEvent, which does nothing while it is
                    // false.
                    m_bEventsHooked = true;
                    ((DocEvents_Event)m_worksheet).SelectionChange += SelectionChangeEventHandler;
                    ((DocEvents_Event)m_worksheet).BeforeDoubleClick += BeforeDoubleClickEventHandler;
                    // Raises registeredCount by one; the Change handler is attached when the count
                    // reaches 1.
                    RegisterValueChangeEvent();
                }
            }
            // Runs after the UnprotectPage scope is disposed, and not on the early return false.
            setDefaultProtection(true);
            return true;
        }

        /// <summary>The continuous list's values of the page, of every record.</summary>
        private ArrayList BandNodes()
        {
            ArrayList nodes = new ArrayList();
            if (m_docNode == null)
            {
                return nodes;
            }
            // Takes elements at any depth, not only the children of m_docNode.
            XPathNodeIterator it = m_docNode.SelectDescendants(XPathNodeType.Element, false);
            while (it.MoveNext())
            {
                int index;
                // A missing INDEX attribute reads as an empty string, fails to parse, and the
                // element is skipped.
                if (it.Current.GetAttribute(CommonUtil.PAGEID, CommonUtil.NOTHING) == m_ID
                    && int.TryParse(it.Current.GetAttribute(CommonUtil.INDEX, CommonUtil.NOTHING), out index) && index >= 0)
                {
                    // Cloned because the iterator's Current moves on with MoveNext.
                    nodes.Add(it.Current.Clone());
                }
            }
            return nodes;
        }

        /// <summary>Listens again to the sheet's changes once every caller that stopped listening is done; calls nest.</summary>
        public void RegisterValueChangeEvent()
        {
            // Calls nest: only the 0 to 1 step attaches the handler. Every unregister must be
            // paired with exactly one register, or the count never returns to 1.
            if (InteractiveMode && m_bEventsHooked && ++registeredCount == 1)
            {
                ((DocEvents_Event)m_worksheet).Change += UserChangeHandler;
            }
        }

        /// <summary>Stops listening to the sheet's changes until the matching RegisterValueChangeEvent.</summary>
        public void UnregisterValueChangeEvent()
        {
            // Post-decrement: the handler is detached on the 1 to 0 step only.
            if (InteractiveMode && m_bEventsHooked && registeredCount-- == 1)
            {
                ((DocEvents_Event)m_worksheet).Change -= UserChangeHandler;
            }
        }

        /// <summary>Saves what the user changed; what the areas write back meanwhile (a refused value's old one) is no change of the user's.</summary>
        private void UserChangeHandler(Range Target)
        {
            // Writes made by ValueChangeHandler would raise Change again; the finally re-attaches
            // even when it throws.
            UnregisterValueChangeEvent();
            try
            {
                ValueChangeHandler(Target);
            }
            finally
            {
                RegisterValueChangeEvent();
            }
        }

        /// <summary>Adds nNum blank records after record nIndex of a list that runs down, as copies of the template band.</summary>
        private void AddExtraRow(int nIndex, int nNum, int nRepeatCount)
        {
            if (nNum <= 0 || m_repeatType != RepeatDirectionValues.Down)
            {
                return;
            }
            // Example: m_Top 5, m_Bottom 7 gives height 3; nIndex 0 gives first 8, the row under
            // record 0, and nNum 2 fills rows 8 to 13.
            int height = m_Bottom - m_Top + 1;
            int first = m_Top + (nIndex + 1) * height;
            InsertBands(m_worksheet.Range[m_worksheet.Cells[first, m_Left], m_worksheet.Cells[first + nNum * height - 1, m_Right]], XlInsertShiftDirection.xlShiftDown);
            // Each new row takes the height of the template row at the same offset, row % height.
            for (int row = 0; row < nNum * height; row++)
            {
                ((Range)m_worksheet.Cells[first + row, 1]).EntireRow.RowHeight = ((Range)m_worksheet.Cells[m_Top + row % height, 1]).EntireRow.RowHeight;
            }
            // ClearRecords finds the new records in m_valueAreas by repeat index, so it runs after
            // ResetValueList.
            ResetValueList(nIndex, nNum, false);
            m_iRepeatCount += nNum;
            ClearRecords(nIndex + 1, nIndex + nNum);
            RestoreFirstLineBorder();
        }

        /// <summary>Adds nNum blank records after record nIndex of a list that runs across.</summary>
        private void AddExtraColumn(int nIndex, int nNum, int nRepeatCount)
        {
            if (nNum <= 0 || m_repeatType != RepeatDirectionValues.Across)
            {
                return;
            }
            int width = m_Right - m_Left + 1;
            // Same arithmetic as AddExtraRow, in columns.
            int first = m_Left + (nIndex + 1) * width;
            InsertBands(m_worksheet.Range[m_worksheet.Cells[m_Top, first], m_worksheet.Cells[m_Bottom, first + nNum * width - 1]], XlInsertShiftDirection.xlShiftToRight);
            for (int column = 0; column < nNum * width; column++)
            {
                ((Range)m_worksheet.Cells[1, first + column]).EntireColumn.ColumnWidth = ((Range)m_worksheet.Cells[1, m_Left + column % width]).EntireColumn.ColumnWidth;
            }
            ResetValueList(nIndex, nNum, false);
            m_iRepeatCount += nNum;
            ClearRecords(nIndex + 1, nIndex + nNum);
        }

        private void InsertBands(Range target, XlInsertShiftDirection shift)
        {
            using (UnprotectPage())
            {
                // Taken before the insert; the inserted cells start after record nIndex, so the
                // template band is not shifted.
                Range band = m_worksheet.Range[m_worksheet.Cells[m_Top, m_Left], m_worksheet.Cells[m_Bottom, m_Right]];
                UnregisterValueChangeEvent();
                try
                {
                    // as in Excel, the inserted range moves on with the cells it pushed away: copy into the new cells
                    string address = target.Address[false, false];
                    target.Insert(shift, Missing.Value);
                    target = m_worksheet.Range[address];
                }
                finally
                {
                    RegisterValueChangeEvent();
                }
                // Keeps shapes in the template band from being duplicated with the cells. It is
                // set back to true, whatever it was before.
                m_worksheet.Application.CopyObjectsWithCells = false;
                UnregisterValueChangeEvent();
                try
                {
                    band.Copy(target);
                }
                finally
                {
                    RegisterValueChangeEvent();
                    m_worksheet.Application.CopyObjectsWithCells = true;
                }
            }
        }

        /// <summary>Empties the fields of records first to last, which were copied from the template band.</summary>
        private void ClearRecords(int first, int last)
        {
            UnregisterValueChangeEvent();
            for (int i = first; i <= last; i++)
            {
                foreach (IArea area in m_valueAreas.GetByRepeatIndex(i).Keys)
                {
                    area.RANGE.Value2 = null;
                }
            }
            RegisterValueChangeEvent();
        }

        /// <summary>Removes records nIndex to nIndex + nNum - 1 of a list that runs down; the records below move up.</summary>
        private void RemoveRow(int nIndex, int nNum)
        {
            // nIndex 0 is the template band itself.
            if (nNum <= 0 || m_repeatType != RepeatDirectionValues.Down || nIndex >= m_iRepeatCount)
            {
                return;
            }
            // Example: m_iRepeatCount 5, nIndex 3, nNum 4 gives nNum 2, records 3 and 4.
            nNum = Math.Min(nNum, m_iRepeatCount - nIndex);
            int height = m_Bottom - m_Top + 1;
            int first = m_Top + nIndex * height;
            // The deleted cells pull the band's neighbours up; Change events are off meanwhile, so
            // the shift is not saved as user edits.
            RemoveBands(m_worksheet.Range[m_worksheet.Cells[first, m_Left], m_worksheet.Cells[first + nNum * height - 1, m_Right]], XlDeleteShiftDirection.xlShiftUp);
            ResetValueList(nIndex, nNum, true);
            m_iRepeatCount -= nNum;
        }

        /// <summary>Removes records nIndex to nIndex + nNum - 1 of a list that runs across.</summary>
        private void RemoveColumn(int nIndex, int nNum)
        {
            if (nNum <= 0 || m_repeatType != RepeatDirectionValues.Across || nIndex >= m_iRepeatCount)
            {
                return;
            }
            nNum = Math.Min(nNum, m_iRepeatCount - nIndex);
            int width = m_Right - m_Left + 1;
            int first = m_Left + nIndex * width;
            // Same arithmetic as RemoveRow, in columns.
            RemoveBands(m_worksheet.Range[m_worksheet.Cells[m_Top, first], m_worksheet.Cells[m_Bottom, first + nNum * width - 1]], XlDeleteShiftDirection.xlShiftToLeft);
            ResetValueList(nIndex, nNum, true);
            m_iRepeatCount -= nNum;
        }

        private void RemoveBands(Range target, XlDeleteShiftDirection shift)
        {
            using (UnprotectPage())
            {
                UnregisterValueChangeEvent();
                try
                {
                    target.Delete(shift);
                }
                finally
                {
                    RegisterValueChangeEvent();
                }
            }
        }
    }
}
