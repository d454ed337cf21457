/*
 * Copies a template sheet onto printed worksheets, where the middle of the template is a repeating
 * band and each worksheet holds a fixed number of band slots. IterSourceAndTargetValue yields
 * pairs of template range and output range in this order: header, optional lefter, one pair per
 * band slot, then footer. The footer's position depends on the last slot yielded, so it has to
 * come last. Subclasses set the band geometry through IterRepeatBands, BandsPerPage, EmptyBand and
 * Footer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Excel = Microsoft.Office.Interop.Excel;

namespace LorriNor.DatasheetPrinter
{

  abstract class ContinuousDSFormatter : PageFormatter
  {
    internal ContinuousDSFormatter(Page p) : base(p) { }

    protected override IEnumerable<KeyValuePair<Excel.Range, Excel.Range>> IterSourceAndTargetValue(Excel.Worksheet worksheet, int whichPage)
    {
      Excel.Range header = this.Header;
      Excel.Range lefter = this.Lefter;
      Excel.Range footer = this.Footer;

      if (header != null) { yield return new KeyValuePair<Excel.Range, Excel.Range>(header, GetHeaderTarget(worksheet)); }
      if (lefter != null) { yield return new KeyValuePair<Excel.Range, Excel.Range>(lefter, RangeHelper.GetCorrespondingRange(worksheet, this.Lefter)); }

      Excel.Range lastTarget = null;
      foreach (var pair in IterBandAndTarget(worksheet, whichPage))
      {
        lastTarget = pair.Value;
        yield return pair;
      }

      if (footer != null) { yield return new KeyValuePair<Excel.Range, Excel.Range>(footer, GetFooterTarget(worksheet, lastTarget)); }
    }


    public override int NumberOfWorksheets
    {
      // Ceiling division: RepeatCount 7 with 3 bands per page gives 2 + 1 = 3 worksheets.
      get { return this.Page.RepeatCount / BandsPerPage + Convert.ToInt32(this.Page.RepeatCount % BandsPerPage > 0); }
    }

    private IEnumerable<KeyValuePair<Excel.Range, Excel.Range>> IterBandAndTarget(Excel.Worksheet worksheet, int whichPage)
    {
      // Zero-based index of this page's first band; page 2 with 3 per page starts at band 3.
      int startBand = (whichPage - 1) * BandsPerPage;
      using (var bands = this.GetRepeatBands(startBand).GetEnumerator())
      using (var targets = this.GetTargetRepeatBands(worksheet).GetEnumerator())
      {
        // The band enumerator is tested first, so once it runs out the current target slot is not
        // consumed and the loop below fills it.
        while (bands.MoveNext() && targets.MoveNext())
        {
          yield return new KeyValuePair<Excel.Range, Excel.Range>(bands.Current, targets.Current);
        }

        while (targets.MoveNext())
        {
          // Slots beyond the last real band are filled from EmptyBand, so every slot on the page
          // gets a source.
          yield return new KeyValuePair<Excel.Range, Excel.Range>(EmptyBand, targets.Current);
        }
      }
    }

    protected abstract IEnumerable<Excel.Range> IterRepeatBands(int startBand = 0);

    protected IEnumerable<Excel.Range> GetRepeatBands(int startBand = 0)
    {
      // Limits the sequence to the bands that remain; RepeatCount 7 from startBand 6 yields one
      // band.
      return this.IterRepeatBands(startBand).Take(this.Page.RepeatCount - startBand);
    }
    protected IEnumerable<Excel.Range> GetTargetRepeatBands(Excel.Worksheet worksheet)
    {
      // Output slots are always the template's first BandsPerPage band positions mapped onto the
      // given worksheet, so every page uses one layout.
      return this.IterRepeatBands().Take(BandsPerPage).Select(source => RangeHelper.GetCorrespondingRange(worksheet, source));
    }

    protected virtual Excel.Range Header
    {
      get { return RangeHelper.GetRangeFromIndices(this.Page.WORKSHEET, 1, 1, this.Page.RepeatAreaTemplateTop - 1, this.Page.TemplateMaxColumn); }
    }

    protected virtual Excel.Range GetFooterTarget(Excel.Worksheet worksheet, Excel.Range lastBand)
    {
      // Starts on the first row after the last band: a band on rows 10–14 puts the footer at row
      // 15, with the footer's own height and columns.
      int row = lastBand.Row + lastBand.Rows.Count;
      return RangeHelper.GetRangeFromIndices(worksheet, row, this.Footer.Column, row + this.Footer.Rows.Count - 1, this.Footer.Column + this.Footer.Columns.Count - 1);
    }

    protected virtual Excel.Range GetHeaderTarget(Excel.Worksheet worksheet)
    {
      return RangeHelper.GetRangeFromIndices(worksheet, 1, 1, this.Page.RepeatAreaTemplateTop - 1, this.Page.TemplateMaxColumn);
    }

    protected virtual Excel.Range Lefter
    {
      get { return null; }
    }

    protected override Excel.Worksheet Format(Excel.Worksheet worksheet, int whichPage)
    {
      return this.Number(base.Format(worksheet, whichPage), whichPage, this.NumberOfWorksheets);
    }

    protected override Excel.Worksheet FixBorder(Excel.Worksheet worksheet)
    {
      worksheet = base.FixBorder(worksheet);

      // The band at index BandsPerPage-1 is the last slot on a page; its bottom edge style becomes
      // the header target's bottom edge.
      var lastBand = this.IterRepeatBands(BandsPerPage - 1).First();
      var target = this.GetHeaderTarget(worksheet);
      RangeHelper.CopyBorderStyle(lastBand.Borders[Excel.XlBordersIndex.xlEdgeBottom], target.Borders[Excel.XlBordersIndex.xlEdgeBottom]);

      return worksheet;
    }

    protected abstract Excel.Range Footer { get; }

    protected abstract int BandsPerPage { get; }
    protected abstract Excel.Range EmptyBand { get; }
  }
}
