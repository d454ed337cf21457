/*
 * Places repeat bands side by side as equal-width column blocks within the rows of the repeat
 * area. A band is RepeatWidth columns wide, and band n sits n widths to the right of the template
 * band. The lefter is the block of columns to the left of the repeat area, and the footer is
 * everything below it.
 */
using System;
using System.Collections.Generic;
using Excel = Microsoft.Office.Interop.Excel;

namespace LorriNor.DatasheetPrinter
{
  class HorizontalCDSFormatter : ContinuousDSFormatter
  {
    internal HorizontalCDSFormatter(Page page) : base(page) { }
    protected override int BandsPerPage
    {
      // Counts the whole bands that fit from the repeat area's left column to the last template
      // column: left 3, max column 14 and width 4 give 12 / 4 = 3.
      get { return (this.Page.TemplateMaxColumn - this.Page.RepeatAreaTemplateLeft + 1) / this.RepeatWidth; }
    }

    protected override IEnumerable<Excel.Range> IterRepeatBands(int startBand = 0)
    {
      int topRowNumber = this.Page.RepeatAreaTemplateTop;
      int bottomRowNumber = this.Page.RepeatAreaTemplateBottom;

      int startColNumber = this.Page.RepeatAreaTemplateLeft + startBand * this.RepeatWidth;
      int endColNumber = this.Page.RepeatAreaTemplateRight + startBand * this.RepeatWidth;
      // The sequence never ends on its own; callers bound it with Take or First.
      while (true)
      {
        yield return RangeHelper.GetRangeFromIndices(this.Page.WORKSHEET, topRowNumber, startColNumber, bottomRowNumber, endColNumber);
        startColNumber += this.RepeatWidth;
        endColNumber += this.RepeatWidth;
      }
    }

    protected override Excel.Range EmptyBand
    {
      get
      {
        // The column block right after the last real band, at index RepeatCount.
        int startColNumber = this.Page.RepeatAreaTemplateLeft + this.RepeatWidth * this.Page.RepeatCount;
        int endColNumber = this.Page.RepeatAreaTemplateRight + this.RepeatWidth * this.Page.RepeatCount;
        return RangeHelper.GetRangeFromIndices(this.Page.WORKSHEET, this.Page.RepeatAreaTemplateTop, startColNumber, this.Page.RepeatAreaTemplateBottom, endColNumber);
      }
    }
    
    private int RepeatWidth
    {
      get { return this.Page.RepeatAreaTemplateRight - this.Page.RepeatAreaTemplateLeft + 1; }
    }

    protected override Excel.Range Lefter
    {
      get { return RangeHelper.GetRangeFromIndices(this.Page.WORKSHEET, this.Page.RepeatAreaTemplateTop, 1, this.Page.RepeatAreaTemplateBottom, this.Page.RepeatAreaTemplateLeft - 1); }
    }
    protected override Excel.Range Footer
    {
      get { return RangeHelper.GetRangeFromIndices(this.Page.WORKSHEET, this.Page.RepeatAreaTemplateBottom + 1, 1, this.Page.TemplateMaxRow, this.Page.TemplateMaxColumn); }
    }
    protected override Excel.Worksheet FixBorder(Excel.Worksheet worksheet)
    {
      worksheet = base.FixBorder(worksheet);

      // The last template column, across the rows of the repeat area, takes the header's right
      // edge style.
      var target = RangeHelper.GetRangeFromIndices(worksheet, this.Page.RepeatAreaTemplateTop, this.Page.TemplateMaxColumn, this.Page.RepeatAreaTemplateBottom, this.Page.TemplateMaxColumn);
      RangeHelper.CopyBorderStyle(this.Header.Borders[Excel.XlBordersIndex.xlEdgeRight], target.Borders[Excel.XlBordersIndex.xlEdgeRight]);

      return worksheet;
    }
  }
}
