/*
 * Lays out a printed datasheet whose repeated bands stack downwards. Bands are row blocks the size
 * of the template repeat area, each RepeatHeight rows tall, placed one under another. The band
 * count per page comes from the header width scaled by a fixed ratio, and the footer sits just
 * past the empty band that follows the RepeatCount filled bands.
 */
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
				double pageHeight = (double)Header.Width * AspectRatio;
				double heightBelowHeader = pageHeight - (double)Header.Height;
				double heightForBands = heightBelowHeader - (double)Footer.Height;
				// Convert.ToInt32 rounds to nearest. Example: width 660 gives 510; minus header
				// 100 and footer 50 leaves 360; divided by band height 30 gives 12.
				return System.Convert.ToInt32(heightForBands / (double)GetRepeatBands().First().Height);
			}
		}

		protected override Range EmptyBand
		{
			get
			{
				// Example: template rows 5-7 (RepeatHeight 3) with RepeatCount 4 gives rows 17-19.
				int topRow = Page.RepeatAreaTemplateTop + Page.RepeatCount * RepeatHeight;
				int bottomRow = Page.RepeatAreaTemplateBottom + Page.RepeatCount * RepeatHeight;
				return RangeHelper.GetRangeFromIndices(Page.WORKSHEET, topRow, Page.RepeatAreaTemplateLeft, bottomRow, Page.RepeatAreaTemplateRight);
			}
		}

		private int RepeatHeight => Page.RepeatAreaTemplateBottom - Page.RepeatAreaTemplateTop + 1;

		protected override Range Footer
		{
			get
			{
				Range emptyBand = EmptyBand;
				int topRow = emptyBand.Rows.Count + emptyBand.Row;
				int row = topRow + (Page.TemplateMaxRow - Page.RepeatAreaTemplateBottom);
				return RangeHelper.GetRangeFromIndices(Page.WORKSHEET, topRow, 1, row, Page.TemplateMaxColumn);
			}
		}

		protected override Range Lefter => null;

		internal VerticalCDSFormatter(Page page)
			: base(page)
		{
		}

		/// <summary>
		/// Never ends, so callers must bound it, e.g. with First.
		/// </summary>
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
			// The last band on the page is band BandsPerPage-1, and its top border is copied onto
			// the footer target's top edge.
			Range lastBand = IterRepeatBands(BandsPerPage - 1).First();
			Range footerTarget = GetFooterTarget(worksheet, lastBand);
			RangeHelper.CopyBorderStyle(lastBand.Borders[XlBordersIndex.xlEdgeTop], footerTarget.Borders[XlBordersIndex.xlEdgeTop]);
			return worksheet;
		}
	}
}
