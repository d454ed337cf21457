using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Excel;

namespace LorriNor.DatasheetPrinter
{
	internal class VerticalCDSFormatter : ContinuousDSFormatter
	{
		private const double AspectRatio = 0.7727272727272727;

		protected override int BandsPerPage
		{
			get
			{
				double num = (double)Header.Width * 0.7727272727272727;
				double num2 = num - (double)Header.Height;
				double num3 = num2 - (double)Footer.Height;
				return System.Convert.ToInt32(num3 / (double)GetRepeatBands().First().Height);
			}
		}

		protected override Range EmptyBand
		{
			get
			{
				int num = Page.RepeatAreaTemplateTop + Page.RepeatCount * RepeatHeight;
				int num2 = Page.RepeatAreaTemplateBottom + Page.RepeatCount * RepeatHeight;
				return RangeHelper.GetRangeFromIndices(Page.WORKSHEET, num, Page.RepeatAreaTemplateLeft, num2, Page.RepeatAreaTemplateRight);
			}
		}

		private int RepeatHeight => Page.RepeatAreaTemplateBottom - Page.RepeatAreaTemplateTop + 1;

		protected override Range Footer
		{
			get
			{
				Range emptyBand = EmptyBand;
				int num = emptyBand.Rows.Count + emptyBand.Row;
				int row = num + (Page.TemplateMaxRow - Page.RepeatAreaTemplateBottom);
				return RangeHelper.GetRangeFromIndices(Page.WORKSHEET, num, 1, row, Page.TemplateMaxColumn);
			}
		}

		protected override Range Lefter => null;

		internal VerticalCDSFormatter(Page page)
			: base(page)
		{
		}

		protected override IEnumerable<Range> IterRepeatBands(int startBand = 0)
		{
			int topRowNumber = Page.RepeatAreaTemplateTop + startBand * RepeatHeight;
			int bottomRowNumber = Page.RepeatAreaTemplateBottom + startBand * RepeatHeight;
			int startColNumber = Page.RepeatAreaTemplateLeft;
			int endColNumber = Page.RepeatAreaTemplateRight;
			while (true)
			{
				yield return RangeHelper.GetRangeFromIndices(Page.WORKSHEET, topRowNumber, startColNumber, bottomRowNumber, endColNumber);
				topRowNumber += RepeatHeight;
				bottomRowNumber += RepeatHeight;
			}
		}

		protected override Worksheet FixBorder(Worksheet worksheet)
		{
			worksheet = base.FixBorder(worksheet);
			Range value = IterRepeatBands(BandsPerPage - 1).First();
			Range footerTarget = GetFooterTarget(worksheet, value);
			RangeHelper.CopyBorderStyle(value.Borders[XlBordersIndex.xlEdgeTop], footerTarget.Borders[XlBordersIndex.xlEdgeTop]);
			return worksheet;
		}
	}
}
