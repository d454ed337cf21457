using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;

namespace LorriNor.DatasheetPrinter
{
	public static class RangeHelper
	{
		public static Range GetCorrespondingRange(Worksheet worksheet, Range range)
		{
			return GetRangeFromIndices(worksheet, range.Row, range.Column, range.Row + range.Rows.Count - 1, range.Column + range.Columns.Count - 1);
		}

		public static Range GetRangeFromIndices(Worksheet worksheet, int row1, int col1, int row2, int col2)
		{
			Range value = worksheet.Cells[row1, col1];
			Range value2 = worksheet.Cells[row2, col2];
			return worksheet.Range[value, value2];
		}

		public static void CopyBorderStyle(Border sourceBorder, Border targetBorder)
		{
			targetBorder.LineStyle = sourceBorder.LineStyle;
			targetBorder.Weight = sourceBorder.Weight;
			targetBorder.Color = sourceBorder.Color;
		}

		public static void DeleteAutoPageBreaks(Worksheet worksheet)
		{
			var list = new List<HPageBreak>();
			foreach (HPageBreak item2 in worksheet.HPageBreaks)
			{
				if (item2.Type == XlPageBreak.xlPageBreakAutomatic)
				{
					list.Add(item2);
				}
			}
			var list2 = new List<VPageBreak>();
			foreach (VPageBreak item3 in worksheet.VPageBreaks)
			{
				if (item3.Type == XlPageBreak.xlPageBreakAutomatic)
				{
					list2.Add(item3);
				}
			}

			list.ForEach(delegate(HPageBreak pageBreak)
			{
				pageBreak.Delete();
			});
			list2.ForEach(delegate(VPageBreak pageBreak)
			{
				pageBreak.Delete();
			});
		}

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
			int num = range.Row;
			if (range.MergeCells)
			{
				num += range.MergeArea.Rows.Count - 1;
			}
			return num;
		}

		public static int GetEndCol(Range range)
		{
			int num = range.Column;
			if (range.MergeCells)
			{
				num += range.MergeArea.Columns.Count - 1;
			}
			return num;
		}

		public static IEnumerable<Range> IterFind(Range range, string match, XlSearchOrder searchOrder = XlSearchOrder.xlByRows, XlFindLookIn lookIn = XlFindLookIn.xlFormulas, XlLookAt lookAt = XlLookAt.xlPart, XlSearchDirection searchDirection = XlSearchDirection.xlNext)
		{
			Range cell = range.Find(match, Type.Missing, lookIn, lookAt, searchOrder, searchDirection, Type.Missing, Type.Missing, Type.Missing);
			if (cell == null)
			{
				yield break;
			}
			Range first = cell;
			yield return cell;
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
