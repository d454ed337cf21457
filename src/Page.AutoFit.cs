/*
 * Sizes the rows or columns of merged Excel value fields so their wrapped text fits, and supplies
 * two orderings for lists of areas. Both auto-fit methods look up one field and auto-fit it
 * directly when it is not merged. Otherwise they walk every repeat field that shares its repeat
 * index: each is unmerged, its first cell is sized to the whole merged area and auto-fitted, the
 * fitted size is recorded, and the cell is restored and re-merged. The largest recorded size is
 * then spread evenly over the rows or columns of the field that produced it. Both methods rely on
 * Page state such as m_valueAreas, RepeatAreasOnSameRorC and the original row height and column
 * width values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using ExcelBandage;
using Excel = Microsoft.Office.Interop.Excel;

namespace LorriNor
{
	internal partial class Page : IDisposable
	{
        /// <summary>
        /// Fits row height for the field with this id and repeat index; the lookup result is cast
        /// and used without a null check, so the pair must exist.
        /// </summary>
        public void AutoFitRowForMergedField(string mId, int mRepeatIndex)
        {
            ValueArea va = (ValueArea)m_valueAreas.GetByIdAndRepeatIndex(mId, mRepeatIndex);

            // Unmerged fields can use Excel's own row AutoFit; merged cells are not sized by it,
            // hence the unmerge, measure and re-merge loop below.
            if (!va.RANGE.MergeCells)
            {
                va.RANGE.EntireRow.AutoFit();
            }
            else
            {
                ArrayList allMergedFieldsWithSameIndex = new ArrayList();

                // With no repeat index the list stays empty, so the loop and the final resize are
                // skipped and a merged field is left unchanged.
                if (va.REPEATINDEX != CommonUtil.NOREPEATINDEX)
                {                 
                    allMergedFieldsWithSameIndex = FindRepeatFieldsWithWrappedText(va.REPEATINDEX);
                }      

                // The map keeps one measured height per field, and rowHeights holds the same
                // values so they can be sorted.
                Dictionary<ValueArea, double> rowHeightMap = new Dictionary<ValueArea, double>();
                ArrayList rowHeights = new ArrayList();
                double maxRowHeightEx = 0;

                for (int i = 0; i < allMergedFieldsWithSameIndex.Count; i++)
                {
                    ValueArea curVA = (ValueArea)allMergedFieldsWithSameIndex[i];
                    // Only the top-left cell is measured and resized; the merged range itself is
                    // only unmerged and later re-merged.
                    Excel.Range range = (Excel.Range)curVA.RANGE.Cells[1, 1];

                    //Get the current range height before autofit
                    int iRowCount = curVA.RANGE.Rows.Count;
                    double oldRowHeight = 0;

                    //Change the Column width and unmerge the cells
                    double newColumnWidth = (Convert.ToDouble(curVA.RANGEWIDTH) / Convert.ToDouble(range.Width)) * Convert.ToDouble(range.ColumnWidth);
                    // The width computed above rescales the first cell's column width by
                    // RANGEWIDTH over its point width, so the lone cell becomes as wide as the
                    // merged area; for example RANGEWIDTH 150, a cell 50 points wide and
                    // ColumnWidth 8 give 24. Unmerging first lets AutoFit measure that single
                    // cell.
                    curVA.RANGE.MergeCells = false;
                    range.RowHeight = curVA.RANGEHEIGHT;
                    range.ColumnWidth = newColumnWidth;

                    //AutoFit field to expand its row height
                    if (curVA.VALUE.Length > 0)
                    {
                        // After this AutoFit the row height is the height the whole wrapped text
                        // needs in one cell.
                        range.EntireRow.AutoFit();
                        //Get new range height after autofit
                        oldRowHeight = Convert.ToDouble(range.RowHeight);

                        //Check if newRowHeight is < orginal before choose maxrowHeight
                        if ((oldRowHeight <= ROWORIGINALHEIGHT) && (RepeatAreasOnSameRorC))
                        {
                            // When repeat areas share a row or column, a fit smaller than the
                            // original row height is raised to it; otherwise the floor is the
                            // field's own RANGEHEIGHT, as the next check sets.
                            oldRowHeight = ROWORIGINALHEIGHT;
                        }
                        //Check if oldRowHeigh is < base before choose maxrowHeight
                        if (oldRowHeight <= curVA.RANGEHEIGHT && !RepeatAreasOnSameRorC)
                        {
                            oldRowHeight = curVA.RANGEHEIGHT;
                        }
                    }
                    else
                    { //If empty set new height to original
                        // An empty value records the original row height when areas share a row or
                        // column, and 0 otherwise; 0 entries are never applied below.
                        if (RepeatAreasOnSameRorC)
                        {
                            oldRowHeight = ROWORIGINALHEIGHT;
                        }
                    }

                    //Update maxRowHeight and store the original height; finally restore the original cell height in the ValueArea
                    double oldRHeight = 0;
                    // A field met twice keeps its first measurement.
                    if (!rowHeightMap.TryGetValue(curVA, out oldRHeight))
                    {
                        rowHeightMap.Add(curVA, oldRowHeight);
                        rowHeights.Add(oldRowHeight);
                    }
                    // The stored height and width are put back before re-merging, so the
                    // measurement leaves the cell as it was.
                    range.RowHeight = curVA.ROWHEIGHT;
                    range.ColumnWidth = curVA.COLWIDTH;

                    //Release Excel range
                    ExcelBandageBase.Release(range, false);

                    curVA.RANGE.MergeCells = true;

                }

                // Nothing is resized if no field was measured.
                if (rowHeights.Count > 0)
                {
                    
                    // ArrayList's default sort is ascending on the boxed doubles, so after Reverse
                    // the first entry is the largest; for example 15, 45, 30 gives 45.
                    rowHeights.Sort();
                    rowHeights.Reverse();
                    
                    maxRowHeightEx = Convert.ToDouble(rowHeights[0]);
                    foreach (KeyValuePair<ValueArea, double> pair in rowHeightMap)
                    {
                        double val = pair.Value;
                        // Only the first map entry matching the maximum is resized, and a zero
                        // maximum resizes nothing.
                        if ((val == maxRowHeightEx) && (val!=0))
                        {
                            ValueArea curVA = pair.Key;

                            //Get number of rows
                            int iRowCount = curVA.RANGE.Rows.Count;
                            // The fitted height was measured on one cell, so it is split evenly
                            // over the merged rows: 60 points over 3 rows sets each row to 20.
                            double newRowHeight = val / iRowCount;

                            // The chosen field also takes the column width of the looked-up field,
                            // and ROWHEIGHT is updated so later restores use the new per-row
                            // height.
                            curVA.RANGE.ColumnWidth = va.RANGE.ColumnWidth;
                            curVA.RANGE.RowHeight = newRowHeight;
                            curVA.ROWHEIGHT = newRowHeight;
                            break;
                        }
                    }
                }   
            }         
        }

        /// <summary>
        /// Column counterpart of the row method: the same lookup, unmerge, measure and re-merge
        /// loop and maximum selection, but applied to widths.
        /// </summary>
        public void AutoFitColumnForMergedField(string mId,int mRepeatIndex)
        {
            ValueArea va = (ValueArea)m_valueAreas.GetByIdAndRepeatIndex(mId, mRepeatIndex);

            if (!va.RANGE.MergeCells)
            {
                // Unmerged fields are auto-fitted by column and the method returns at once.
                va.RANGE.EntireColumn.AutoFit();
                return;
            }

            ArrayList allMergedFieldsWithSameIndex = new ArrayList();

            if (va.REPEATINDEX != CommonUtil.NOREPEATINDEX)
            {
                allMergedFieldsWithSameIndex = FindRepeatFieldsWithWrappedText(va.REPEATINDEX);            
            }
            

            Dictionary<ValueArea, double> widthMap = new Dictionary<ValueArea, double>();
            ArrayList widths = new ArrayList();
            double maxWidthEx = 0;

            for (int i = 0; i < allMergedFieldsWithSameIndex.Count; i++)
            {
                ValueArea curVA = (ValueArea)allMergedFieldsWithSameIndex[i];
                Excel.Range range = (Excel.Range)curVA.RANGE.Cells[1, 1];

                //Get the current range height before autofit
                int iRowCount = curVA.RANGE.Rows.Count;
                double oldColWidth = 0;

                //Change the Column width and unmerge the cells
                double newColumnWidth = (Convert.ToDouble(curVA.RANGEWIDTH) / Convert.ToDouble(range.Width)) * Convert.ToDouble(range.ColumnWidth);
                curVA.RANGE.MergeCells = false;
                range.RowHeight = curVA.RANGEHEIGHT;
                range.ColumnWidth = newColumnWidth;

                //AutoFit field to expand its row height
                if (curVA.VALUE.Length > 0)
                {
                    range.EntireColumn.AutoFit();
                    //Get new range height after autofit
                    oldColWidth = Convert.ToDouble(range.ColumnWidth);
                    
                    //Check if newRowHeight is < orginal before choose maxrowHeight
                    if (oldColWidth <= COLORIGINALWIDTH)
                    {
                        // Fitted widths never drop below COLORIGINALWIDTH, and empty values record
                        // exactly that width, so every recorded width is at least
                        // COLORIGINALWIDTH.
                        oldColWidth = COLORIGINALWIDTH;
                    }
                }
                else
                {
                    oldColWidth = COLORIGINALWIDTH;
                }

                //Update maxRowHeight and store the original height; finally restore the original cell height in the ValueArea
                double oldCWidth = 0;
                // As in the row method, the first measurement for a field wins.
                if (!widthMap.TryGetValue(curVA, out oldCWidth))
                {
                    widthMap.Add(curVA, oldColWidth);
                    widths.Add(oldColWidth);
                }
                range.RowHeight = curVA.ROWHEIGHT;
                range.ColumnWidth = curVA.COLWIDTH;
                //Release Excel range
                ExcelBandageBase.Release(range, false);

                curVA.RANGE.MergeCells = true;
            }

            if (widths.Count > 0)
            {
                widths.Sort();
                widths.Reverse();
                // The widths are sorted descending as in the row method, so the first entry is the
                // widest.
                maxWidthEx = Convert.ToDouble(widths[0]);
                foreach (KeyValuePair<ValueArea, double> pair in widthMap)
                {
                    double val = pair.Value;
                    if ((val == maxWidthEx) && (val != 0))
                    {
                        ValueArea curVA = pair.Key;

                        //Get number of columns
                        int iRowCount = curVA.RANGE.Columns.Count;
                        // The widest fit is split over the merged columns, which iRowCount counts
                        // here: 36 over 2 columns sets each to 18, and COLWIDTH stores that value
                        // for later restores.
                        double newColWidth = val / iRowCount;

                        // The row height goes back to the field's stored ROWHEIGHT.
                        curVA.RANGE.RowHeight = curVA.ROWHEIGHT;
                        curVA.RANGE.ColumnWidth = newColWidth;
                        curVA.COLWIDTH = newColWidth;
                        break;
                    }
                }
            }
         
            
        }
		#region RepeatRangeInfo
        /// <summary>
        /// Holds a row, a row count, a column, a column count and a comment; the numbers start at
        /// -1 and the comment is empty until set.
        /// </summary>
        private class RepeatRangeInfo
        {
            public int iRow = -1;
            public int iRowNum = -1;
            public int iColumn = -1;
            public int iColumnNum = -1;
            public string strComment = "";
        }

        /// <summary>
        /// Repeat Range List
        /// Sorted by row first then column from top-left the bottom-right
        /// 按照先行再列从小到大排序
        /// </summary>

        public class SortRangeFromTopLeftToBottomRight_RowFirst : IComparer
        {
            #region IComparer Members

            /// <summary>
            /// Orders IArea items by ROW, with COLUMN breaking ties; for example (row 2, col 5)
            /// against (row 2, col 3) returns 2, placing the first after the second. If a cast or
            /// property read throws, the pair compares equal.
            /// </summary>
            int IComparer.Compare(Object x, Object y)
            {

                try
                {
                    IArea aX, aY;
                    aX = (IArea)x;
                    aY = (IArea)y;
                    if (aX.ROW == aY.ROW)
                    {
                        return aX.COLUMN - aY.COLUMN;
                    }
                    else
                    {
                        return aX.ROW - aY.ROW;
                    }
                }
                catch (Exception)
                {
                    return 0;
                }
            }

            #endregion
        }

        /// <summary>
        /// Repeat Range List
        /// Sorted by column first then row from top-left the bottom-right
        /// 按照先列再行从小到大排序
        /// </summary>
        public class SortRangeFromTopLeftToBottomRight_ColumnFirst : IComparer
        {
            #region IComparer Members

            /// <summary>
            /// Mirror of the row-first comparer: COLUMN decides, ROW breaks ties, and any exception
            /// again yields 0.
            /// </summary>
            int IComparer.Compare(Object x, Object y)
            {
                try
                {
                    IArea aX, aY;
                    aX = (IArea)x;
                    aY = (IArea)y;
                    if (aX.COLUMN == aY.COLUMN)
                    {
                        return aX.ROW - aY.ROW;
                    }
                    else
                    {
                        return aX.COLUMN - aY.COLUMN;
                    }
                }
                catch (Exception)
                {
                    return 0;
                }

            }

            #endregion
        }
		#endregion
    }
}
