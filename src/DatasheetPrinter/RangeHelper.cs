/*
 * Worksheet helpers for the datasheet printer. They map a range's address onto another sheet, copy
 * border styles, remove automatic page breaks and find the last used row and column.
 * GetUsedRowAndColumn walks every non-empty cell through IterFind and widens each hit by its merge
 * area.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;

namespace LorriNor.DatasheetPrinter
{
	public static class RangeHelper
	{
		/// <summary>
		/// Example: B2:D5 gives rows 2 to 2+4-1=5 and columns 2 to 2+3-1=4, so the result is the
		/// same address on the target sheet.
		/// </summary>
		public static Range GetCorrespondingRange(Worksheet worksheet, Range range)
		{
			return GetRangeFromIndices(worksheet, range.Row, range.Column, range.Row + range.Rows.Count - 1, range.Column + range.Columns.Count - 1);
		}

		public static Range GetRangeFromIndices(Worksheet worksheet, int row1, int col1, int row2, int col2)
		{
			Range cell1 = worksheet.Cells[row1, col1];
			Range cell2 = worksheet.Cells[row2, col2];
			return worksheet.Range[cell1, cell2];
		}

		public static void CopyBorderStyle(Border sourceBorder, Border targetBorder)
		{
			targetBorder.LineStyle = sourceBorder.LineStyle;
			targetBorder.Weight = sourceBorder.Weight;
			targetBorder.Color = sourceBorder.Color;
		}

		public static void DeleteAutoPageBreaks(Worksheet worksheet)
		{
			// Breaks are collected first and deleted afterwards so the collections are not changed
			// while they are being enumerated.
			var hPageBreaks = new List<HPageBreak>();
			foreach (HPageBreak hPageBreak in worksheet.HPageBreaks)
			{
				if (hPageBreak.Type == XlPageBreak.xlPageBreakAutomatic)
				{
					hPageBreaks.Add(hPageBreak);
				}
			}
			var vPageBreaks = new List<VPageBreak>();
			foreach (VPageBreak vPageBreak in worksheet.VPageBreaks)
			{
				if (vPageBreak.Type == XlPageBreak.xlPageBreakAutomatic)
				{
					vPageBreaks.Add(vPageBreak);
				}
			}

			hPageBreaks.ForEach(delegate(HPageBreak pageBreak)
			{
				pageBreak.Delete();
			});
			vPageBreaks.ForEach(delegate(VPageBreak pageBreak)
			{
				pageBreak.Delete();
			});
		}

		/// <summary>
		/// An empty sheet leaves both outputs at 1.
		/// </summary>
		public static void GetUsedRowAndColumn(Worksheet worksheet, out int lastRow, out int lastColumn)
		{
			lastColumn = 1;
			lastRow = 1;
			foreach (Range item in IterFind(worksheet.Cells, "*"))
			{
				lastColumn = Math.Max(lastColumn, GetEndCol(item));
				lastRow = Math.Max(lastRow, GetEndRow(item));
			}
		}

		public static int GetEndRow(Range range)
		{
			int endRow = range.Row;
			if (range.MergeCells)
			{
				// Example: a merge over A3:A6 found at row 3 gives 3+4-1=6.
				endRow += range.MergeArea.Rows.Count - 1;
			}
			return endRow;
		}

		public static int GetEndCol(Range range)
		{
			int endCol = range.Column;
			if (range.MergeCells)
			{
				endCol += range.MergeArea.Columns.Count - 1;
			}
			return endCol;
		}

		public static IEnumerable<Range> IterFind(Range range, string match, XlSearchOrder searchOrder = XlSearchOrder.xlByRows, XlFindLookIn lookIn = XlFindLookIn.xlFormulas, XlLookAt lookAt = XlLookAt.xlPart, XlSearchDirection searchDirection = XlSearchDirection.xlNext)
		{
			// Find returns null when nothing matches, which ends the sequence with no results.
			Range cell = range.Find(match, Type.Missing, lookIn, lookAt, searchOrder, searchDirection, Type.Missing, Type.Missing, Type.Missing);
			if (cell == null)
			{
				yield break;
			}
			Range first = cell;
			yield return cell;
			// Each Find continues after the previous hit and wraps to the start of the range, so
			// the loop stops when it comes back to the first hit's address. Results are produced
			// lazily.
			while (true)
			{
				Range next = range.Find(match, cell, lookIn, lookAt, searchOrder, searchDirection, Type.Missing, Type.Missing, Type.Missing);
				if (next.Address[Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing] == first.Address[Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing])
				{
					break;
				}
				yield return next;
				cell = next;
			}
		}
	}
}
