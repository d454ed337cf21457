// Stand-in for Excel's Range and its formatting objects (Font, Interior, Border, Validation): Excel cannot be had here.
// Addressing, values, formulas, merges, geometry, insert/delete/copy/paste, find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel;
public class RangeClass : Range
{
    internal readonly WorksheetClass S;
    internal readonly int[] A;           // r1, c1, r2, c2; follows its cells through Insert and Delete
    internal readonly int Kind;          // 0 cells, 1 rows, 2 columns
    internal RangeClass[] Multi;         // areas of a multi-area range (A is the first)

    internal RangeClass(WorksheetClass s, int[] a, int kind = 0)
    {
        if (s.Deleted) throw Xl.Err("Object has been deleted");
        S = s; A = a; Kind = kind; s.Track(this);
    }
    int H => A[2] - A[0] + 1;
    int W => A[3] - A[1] + 1;
    long Area => (long)H * W;
    RangeClass New(int r1, int c1, int r2, int c2, int kind = 0) => new RangeClass(S, new[] { r1, c1, r2, c2 }, kind);
    RangeClass Cell(int r, int c) => New(r, c, r, c);
    static int Int(object o) => o is string s ? (Xl.ParseArea(s + "1") != null ? Xl.ColNum(s) : int.Parse(s)) : Convert.ToInt32(o);

    public Application Application => S.App;
    public Worksheet Worksheet => S;
    public dynamic Parent => S;

    // addressing
    public dynamic this[object RowIndex, object ColumnIndex = null]
    {
        get => At(RowIndex, ColumnIndex);
        set => At(RowIndex, ColumnIndex).Value2 = value;
    }
    public dynamic get__Default(object RowIndex = null, object ColumnIndex = null) => At(RowIndex, ColumnIndex);
    RangeClass At(object ri, object ci)
    {
        if (Xl.Given(ci)) return Cell(A[0] + Int(ri) - 1, A[1] + Int(ci) - 1);
        int i = Int(ri);
        if (Kind == 1) return New(A[0] + i - 1, A[1], A[0] + i - 1, A[3], 1);
        if (Kind == 2) return New(A[0], A[1] + i - 1, A[2], A[1] + i - 1, 2);
        return Cell(A[0] + (i - 1) / W, A[1] + (i - 1) % W);
    }
    public Range Cells => new RangeClass(S, (int[])A.Clone()) { Multi = Multi };
    public Range Rows => New(A[0], A[1], A[2], A[3], 1);
    public Range Columns => New(A[0], A[1], A[2], A[3], 2);
    public Range EntireRow => New(A[0], 1, A[2], Xl.MAXC, 1);
    public Range EntireColumn => New(1, A[1], Xl.MAXR, A[3], 2);
    public int Row => A[0];
    public int Column => A[1];
    public int Count => Multi != null ? Multi.Sum(m => m.Count) : Kind == 1 ? H : Kind == 2 ? W : unchecked((int)Area);
    public Areas Areas => new AreasClass(Multi ?? new[] { this });
    public OffsetIndexer Offset => new OffsetIndexerClass(this);
    public Range get_Offset(object RowOffset = null, object ColumnOffset = null)
    {
        int dr = Xl.Given(RowOffset) ? Int(RowOffset) : 0, dc = Xl.Given(ColumnOffset) ? Int(ColumnOffset) : 0;
        if (A[0] + dr < 1 || A[1] + dc < 1 || A[2] + dr > Xl.MAXR || A[3] + dc > Xl.MAXC) throw Xl.Err("Offset out of the sheet");
        return New(A[0] + dr, A[1] + dc, A[2] + dr, A[3] + dc, Kind);
    }

    public AddressIndexer Address => new AddressIndexerClass(this);
    public string get_Address(object RowAbsolute = null, object ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1,
        object External = null, object RelativeTo = null)
    {
        bool ra = !Xl.Given(RowAbsolute) || Convert.ToBoolean(RowAbsolute), ca = !Xl.Given(ColumnAbsolute) || Convert.ToBoolean(ColumnAbsolute);
        var rel = RelativeTo as RangeClass;
        string One(RangeClass r) => ReferenceStyle == XlReferenceStyle.xlR1C1
            ? Xl.R1C1(r.A, ra, ca, rel?.A[0] ?? 1, rel?.A[1] ?? 1) : Xl.A1(r.A, ra, ca);
        string s = string.Join(",", (Multi ?? new[] { this }).Select(One));
        if (Xl.Given(External) && Convert.ToBoolean(External))
        {
            string q = "[" + S.Book.Name + "]" + S.Name;
            s = (Regex.IsMatch(q, @"^[\[\]A-Za-z0-9_.]+$") ? q : "'" + q.Replace("'", "''") + "'") + "!" + s;
        }
        return s;
    }
    /// <summary>
    /// This is the same as get_Address here. Excel gives the local form of R1C1 references.
    /// </summary>
    public string get_AddressLocal(object RowAbsolute = null, object ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1,
        object External = null, object RelativeTo = null) => get_Address(RowAbsolute, ColumnAbsolute, ReferenceStyle, External, RelativeTo);

    public dynamic Name
    {
        get => S.Book.Names.FirstOrDefault(n => n.Sheet == S && n.A != null && n.A.SequenceEqual(A))?.Name;
        set
        {
            string n = value.ToString(); WorksheetClass local = null;
            if (n.Contains("!")) { Xl.SplitRef(n, out string sh, out n); local = S; }
            S.Book.Names.RemoveAll(x => x.Local == local && string.Equals(x.Name, n, StringComparison.OrdinalIgnoreCase));
            S.Book.Names.Add(new XlName { Name = n, Local = local, Sheet = S, A = (int[])A.Clone() });
        }
    }

    // positions of the range, row-major (huge ranges: only the cells that exist)
    IEnumerable<long> Keys()
    {
        if (Area > 200000)
        {
            foreach (var k in S.Grid.Keys.Where(k => In(Xl.KR(k), Xl.KC(k))).OrderBy(k => k).ToList()) yield return k;
            yield break;
        }
        for (int r = A[0]; r <= A[2]; r++) for (int c = A[1]; c <= A[3]; c++) yield return Xl.Key(r, c);
    }
    internal bool In(int r, int c) => r >= A[0] && r <= A[2] && c >= A[1] && c <= A[3];

    public IEnumerator GetEnumerator()
    {
        if (Multi != null) return Multi.SelectMany(m => m.Cast<object>()).ToList().GetEnumerator();
        if (Kind == 1) return Enumerable.Range(A[0], H).Select(r => (object)New(r, A[1], r, A[3], 1)).GetEnumerator();
        if (Kind == 2) return Enumerable.Range(A[1], W).Select(c => (object)New(A[0], c, A[2], c, 2)).GetEnumerator();
        return Keys().Select(k => (object)Cell(Xl.KR(k), Xl.KC(k))).GetEnumerator();
    }

    // values and formulas
    public dynamic Value2
    {
        get
        {
            if (H == 1 && W == 1) return S.Get(A[0], A[1])?.Value;
            var arr = Array.CreateInstance(typeof(object), new[] { H, W }, new[] { 1, 1 });
            foreach (var kv in S.Grid) { int r = Xl.KR(kv.Key), c = Xl.KC(kv.Key); if (In(r, c)) arr.SetValue(kv.Value.Value, r - A[0] + 1, c - A[1] + 1); }
            return arr;
        }
        set { Write(value, false); }
    }

    void Write(object value, bool formula)
    {
        if (value is Array arr && arr.Rank == 2)
        {
            int l0 = arr.GetLowerBound(0), l1 = arr.GetLowerBound(1);
            for (int i = 0; i < Math.Min(H, arr.GetLength(0)); i++)
                for (int j = 0; j < Math.Min(W, arr.GetLength(1)); j++) SetCell(A[0] + i, A[1] + j, arr.GetValue(l0 + i, l1 + j));
        }
        else
        {
            var merges = S.Merges.Where(m => Xl.Inside(m, A) && Area > 1).ToList();
            foreach (var k in Keys().ToList())
            {
                int r = Xl.KR(k), c = Xl.KC(k);
                var m = merges.FirstOrDefault(x => r >= x[0] && r <= x[2] && c >= x[1] && c <= x[3]);
                SetCell(r, c, m == null || (m[0] == r && m[1] == c) ? value : null);
            }
        }
        S.Changed(this);
    }

    internal void SetCell(int r, int c, object v)
    {
        var x = S.Make(r, c);
        bool text = x.Fmt != null && x.Fmt.TryGetValue("NumberFormat", out var nf) && "@".Equals(nf);
        x.Value = Xl.Typed(v, text, out x.Formula);
        if (x.Formula != null) x.Value = Eval(S, x.Formula);
        S.Tidy(r, c);
    }

    // the value of a simple formula: a constant, a cell or a defined name; null otherwise
    internal static object Eval(WorksheetClass s, string f)
    {
        var e = f.TrimStart('=').Trim();
        if (double.TryParse(e, NumberStyles.Float, Xl.Inv, out double d)) return d;
        if (e.Length >= 2 && e[0] == '"' && e[e.Length - 1] == '"') return e.Substring(1, e.Length - 2).Replace("\"\"", "\"");
        if (e.Equals("TRUE", StringComparison.OrdinalIgnoreCase)) return true;
        if (e.Equals("FALSE", StringComparison.OrdinalIgnoreCase)) return false;
        var a = s.FindName(e)?.A ?? Xl.ParseArea(e);
        return a != null && a[0] == a[2] && a[1] == a[3] ? s.Get(a[0], a[1])?.Value : null;
    }

    public dynamic Formula
    {
        get
        {
            string F(XlCell x) => x == null ? "" : x.Formula ?? Xl.Text(x.Value);
            if (H == 1 && W == 1) return F(S.Get(A[0], A[1]));
            var arr = Array.CreateInstance(typeof(object), new[] { H, W }, new[] { 1, 1 });
            for (int i = 0; i < H; i++) for (int j = 0; j < W; j++) arr.SetValue(F(S.Get(A[0] + i, A[1] + j)), i + 1, j + 1);
            return arr;
        }
        set { Write(value, true); }
    }
    public dynamic HasFormula
    {
        get
        {
            int n = 0, f = 0;
            foreach (var k in Keys()) { n++; if (S.Grid.TryGetValue(k, out var x) && x.Formula != null) f++; }
            return f == 0 ? (object)false : f == n && n == Area ? (object)true : DBNull.Value;
        }
    }
    public dynamic Text => Xl.Text(S.Get(A[0], A[1])?.Value);

    // formula references are not followed here: no cell depends on another
    public Range Dependents => throw Xl.Err("No cells were found.");

    // formats
    internal object GetF(string key)
    {
        object first = null; bool any = false; int n = 0;
        foreach (var k in Keys())
        {
            n++;
            object v = S.Grid.TryGetValue(k, out var x) && x.Fmt != null && x.Fmt.TryGetValue(key, out var t) ? t : Xl.Default(key);
            if (!any) { first = v; any = true; } else if (!Equals(v, first)) return DBNull.Value;
        }
        if (n < Area && any && !Equals(first, Xl.Default(key))) return DBNull.Value;
        return any ? first : Xl.Default(key);
    }
    internal void SetF(string key, object v)
    {
        v = Xl.Store(v);
        foreach (var k in Keys().ToList()) { var x = S.Make(Xl.KR(k), Xl.KC(k)); (x.Fmt ?? (x.Fmt = new Dictionary<string, object>()))[key] = v; }
        S.Book.Saved = false;
    }
    public dynamic NumberFormat { get => GetF("NumberFormat"); set => SetF("NumberFormat", value); }
    public dynamic Locked { get => GetF("Locked"); set => SetF("Locked", value); }
    public dynamic WrapText { get => GetF("WrapText"); set => SetF("WrapText", value); }
    public dynamic HorizontalAlignment { get => GetF("HorizontalAlignment"); set => SetF("HorizontalAlignment", value); }
    public dynamic VerticalAlignment { get => GetF("VerticalAlignment"); set => SetF("VerticalAlignment", value); }
    public Font Font => new FormatClass(this, "Font.");
    public Interior Interior => new FormatClass(this, "Interior.");
    public Borders Borders => new BordersClass(this);
    public Characters Characters => new CharactersClass(Font);
    /// <summary>
    /// Start and Length are ignored, so this gives the whole range's font. In Excel it formats only
    /// the given span of characters.
    /// </summary>
    public Characters get_Characters(object Start = null, object Length = null) => new CharactersClass(Font);
    public Validation Validation => new ValidationClass(this);

    // merges
    public Range MergeArea
    {
        get
        {
            var m = S.MergeAt(A[0], A[1]);
            return m != null && Xl.Inside(A, m) ? New(m[0], m[1], m[2], m[3]) : New(A[0], A[1], A[2], A[3]);
        }
    }
    public dynamic MergeCells
    {
        get
        {
            long cov = S.Merges.Where(m => Xl.Meets(m, A)).Sum(m => (long)(Math.Min(m[2], A[2]) - Math.Max(m[0], A[0]) + 1) * (Math.Min(m[3], A[3]) - Math.Max(m[1], A[1]) + 1));
            return cov == 0 ? (object)false : cov == Area ? (object)true : DBNull.Value;
        }
        set { if (Convert.ToBoolean(value)) Merge(); else UnMerge(); }
    }
    public void Merge(object Across = null)
    {
        if (Xl.Given(Across) && Convert.ToBoolean(Across)) { for (int r = A[0]; r <= A[2]; r++) New(r, A[1], r, A[3]).Merge(); return; }
        if (Area == 1) return;
        S.Merges.RemoveAll(m => Xl.Meets(m, A));
        S.Merges.Add((int[])A.Clone());
        foreach (var k in Keys().Skip(1).ToList()) if (S.Grid.TryGetValue(k, out var x)) { x.Value = null; x.Formula = null; S.Tidy(Xl.KR(k), Xl.KC(k)); }
        S.Book.Saved = false;
    }
    public void UnMerge() { S.Merges.RemoveAll(m => Xl.Meets(m, A)); S.Book.Saved = false; }

    // geometry
    public dynamic Left => S.ColLeft(A[1]);
    public dynamic Top => S.RowTop(A[0]);
    public dynamic Width => S.ColLeft(A[3] + 1) - S.ColLeft(A[1]);
    public dynamic Height => S.RowTop(A[2] + 1) - S.RowTop(A[0]);
    object Common(Dictionary<int, double> d, int lo, int hi, double std)
    {
        var inside = d.Where(kv => kv.Key >= lo && kv.Key <= hi).Select(kv => kv.Value).ToList();
        if (inside.Count < hi - lo + 1) inside.Add(std);
        return inside.Distinct().Count() == 1 ? (object)inside[0] : DBNull.Value;
    }
    void SetAll(Dictionary<int, double> d, int lo, int hi, object v)
    {
        double x = Convert.ToDouble(v);
        for (int i = lo; i <= hi; i++) d[i] = x;
        S.Book.Saved = false;
    }
    public dynamic RowHeight { get => Common(S.RowH, A[0], A[2], S.StdHeight); set => SetAll(S.RowH, A[0], A[2], value); }
    public dynamic ColumnWidth { get => Common(S.ColW, A[1], A[3], S.StdWidth); set => SetAll(S.ColW, A[1], A[3], value); }
    public dynamic UseStandardHeight
    {
        get => !S.RowH.Keys.Any(r => r >= A[0] && r <= A[2]);
        set { if (Convert.ToBoolean(value)) foreach (var r in S.RowH.Keys.Where(r => r >= A[0] && r <= A[2]).ToList()) S.RowH.Remove(r); }
    }
    /// <summary>
    /// This returns true and changes no row height or column width, unlike Excel, which resizes to
    /// fit the contents.
    /// </summary>
    public dynamic AutoFit() => true;

    // changing the grid
    int Axis(object shift, bool insert)
    {
        if (A[1] == 1 && A[3] == Xl.MAXC) return 0;
        if (A[0] == 1 && A[2] == Xl.MAXR) return 1;
        if (Xl.Given(shift)) { int s = Convert.ToInt32(shift); return s == (int)XlInsertShiftDirection.xlShiftToRight || s == (int)XlDeleteShiftDirection.xlShiftToLeft ? 1 : 0; }
        return W >= H ? 0 : 1;
    }
    /// <summary>
    /// CopyOrigin is ignored, so inserted cells take no format from their neighbours. Excel copies
    /// the format of the cells above or to the left by default.
    /// </summary>
    public dynamic Insert(object Shift = null, object CopyOrigin = null)
    {
        int ax = Axis(Shift, true);
        var target = (int[])A.Clone();
        S.ShiftCells(ax, A[ax], ax == 0 ? H : W, A[1 - ax], A[3 - ax], true);
        S.Changed(new RangeClass(S, target));
        return true;
    }
    public dynamic Delete(object Shift = null)
    {
        int ax = Axis(Shift, false);
        var target = (int[])A.Clone();
        S.ShiftCells(ax, A[ax], ax == 0 ? H : W, A[1 - ax], A[3 - ax], false);
        S.Changed(new RangeClass(S, target));
        return true;
    }
    public dynamic Copy(object Destination = null)
    {
        if (Xl.Given(Destination)) CopyCells(this, (RangeClass)Destination, XlPasteType.xlPasteAll);
        else S.App.SetCopyBuffer(this);
        return true;
    }
    /// <summary>
    /// Operation, SkipBlanks and Transpose are ignored, unlike Excel, which applies the arithmetic,
    /// skips blanks or transposes as asked.
    /// </summary>
    public dynamic PasteSpecial(XlPasteType Paste = XlPasteType.xlPasteAll, XlPasteSpecialOperation Operation = XlPasteSpecialOperation.xlPasteSpecialOperationNone,
        object SkipBlanks = null, object Transpose = null)
    {
        S.App.PasteBuffer(this, Paste);
        return true;
    }

    // Excel's copy: values, formulas (references moved), formats, validations and merges; the source is tiled when the
    // destination is a multiple of its size, else pasted once at the destination's top-left cell
    internal static void CopyCells(RangeClass src, RangeClass dst, XlPasteType t)
    {
        int h = src.H, w = src.W;
        bool tile = dst.H % h == 0 && dst.W % w == 0;
        int th = tile ? dst.H : h, tw = tile ? dst.W : w, r0 = dst.A[0], c0 = dst.A[1];
        var ws = dst.S;
        if (t == XlPasteType.xlPasteColumnWidths)
        {
            for (int j = 0; j < tw; j++) ws.ColW[c0 + j] = src.S.ColWidthAt(src.A[1] + j % w);
            return;
        }
        var snap = src.S.Grid.Where(kv => src.In(Xl.KR(kv.Key), Xl.KC(kv.Key)))
            .Select(kv => new { r = Xl.KR(kv.Key) - src.A[0], c = Xl.KC(kv.Key) - src.A[1], x = kv.Value.Clone() }).ToList();
        var merges = src.S.Merges.Where(m => Xl.Inside(m, src.A)).Select(m => new[] { m[0] - src.A[0], m[1] - src.A[1], m[2] - src.A[0], m[3] - src.A[1] }).ToList();
        var block = new[] { r0, c0, Math.Min(Xl.MAXR, r0 + th - 1), Math.Min(Xl.MAXC, c0 + tw - 1) };
        var blockRange = new RangeClass(ws, block);
        foreach (var k in ws.Grid.Keys.Where(k => blockRange.In(Xl.KR(k), Xl.KC(k))).ToList())
        {
            var x = ws.Grid[k];
            if (t == XlPasteType.xlPasteAll) ws.Grid.Remove(k);
            else if (t == XlPasteType.xlPasteValues) { x.Value = null; x.Formula = null; }
            else x.Fmt = null;
        }
        for (int ti = 0; ti < th / h; ti++)
            for (int tj = 0; tj < tw / w; tj++)
                foreach (var s in snap)
                {
                    int r = r0 + ti * h + s.r, c = c0 + tj * w + s.c;
                    if (r > Xl.MAXR || c > Xl.MAXC) continue;
                    var y = ws.Get(r, c) ?? new XlCell();
                    if (t == XlPasteType.xlPasteAll) { y = s.x.Clone(); y.Formula = Xl.ShiftFormula(y.Formula, r - src.A[0] - s.r, c - src.A[1] - s.c); }
                    else if (t == XlPasteType.xlPasteValues) y.Value = s.x.Value;
                    else y.Fmt = s.x.Fmt == null ? null : new Dictionary<string, object>(s.x.Fmt);
                    ws.Put(r, c, y);
                }
        if (t != XlPasteType.xlPasteValues)
        {
            ws.Merges.RemoveAll(m => Xl.Meets(m, block));
            for (int ti = 0; ti < th / h; ti++)
                for (int tj = 0; tj < tw / w; tj++)
                    foreach (var m in merges)
                        ws.Merges.Add(new[] { r0 + ti * h + m[0], c0 + tj * w + m[1], r0 + ti * h + m[2], c0 + tj * w + m[3] });
        }
        if (t == XlPasteType.xlPasteAll && src.A[1] == 1 && src.A[3] == Xl.MAXC)
            for (int i = 0; i < th; i++) { if (src.S.RowH.TryGetValue(src.A[0] + i % h, out var v)) ws.RowH[r0 + i] = v; else ws.RowH.Remove(r0 + i); }
        if (t == XlPasteType.xlPasteAll && src.A[0] == 1 && src.A[2] == Xl.MAXR)
            for (int j = 0; j < tw; j++) { if (src.S.ColW.TryGetValue(src.A[1] + j % w, out var v)) ws.ColW[c0 + j] = v; else ws.ColW.Remove(c0 + j); }
        if (t == XlPasteType.xlPasteFormats) ws.Book.Saved = false; else ws.Changed(blockRange);
    }

    // tab/newline text of the cells, as Excel puts it on the clipboard
    internal string ClipText()
    {
        var sb = new StringBuilder();
        int r2 = Math.Min(A[2], A[0] + 10000), c2 = Math.Min(A[3], A[1] + 1000);
        for (int r = A[0]; r <= r2; r++)
        {
            for (int c = A[1]; c <= c2; c++) { if (c > A[1]) sb.Append('\t'); sb.Append(Xl.Text(S.Get(r, c)?.Value)); }
            sb.Append("\r\n");
        }
        return sb.ToString();
    }

    /// <summary>
    /// LookIn, LookAt and SearchOrder go back to formulas, part and by rows on every call, whereas
    /// Excel keeps the settings of the previous Find. MatchByte and SearchFormat are ignored.
    /// </summary>
    public Range Find(object What, object After = null, object LookIn = null, object LookAt = null, object SearchOrder = null,
        XlSearchDirection SearchDirection = XlSearchDirection.xlNext, object MatchCase = null, object MatchByte = null, object SearchFormat = null)
    {
        string what = What?.ToString() ?? "";
        bool whole = Xl.Given(LookAt) && Convert.ToInt32(LookAt) == 1, byCols = Xl.Given(SearchOrder) && Convert.ToInt32(SearchOrder) == 2;
        bool values = Xl.Given(LookIn) && Convert.ToInt32(LookIn) == -4163, mc = Xl.Given(MatchCase) && Convert.ToBoolean(MatchCase);
        var pat = "^" + (whole ? "" : ".*") + Regex.Escape(what).Replace(@"\*", ".*").Replace(@"\?", ".").Replace("~.*", @"\*") + (whole ? "" : ".*") + "$";
        var re = new Regex(pat, (mc ? RegexOptions.None : RegexOptions.IgnoreCase) | RegexOptions.Singleline);
        long Order(int r, int c) => byCols ? ((long)c << 21) | (uint)r : Xl.Key(r, c);
        var hits = S.Grid.Where(kv => In(Xl.KR(kv.Key), Xl.KC(kv.Key)) && (kv.Value.Value != null || kv.Value.Formula != null)
                && re.IsMatch(values ? Xl.Text(kv.Value.Value) : kv.Value.Formula ?? Xl.Text(kv.Value.Value)))
            .Select(kv => Order(Xl.KR(kv.Key), Xl.KC(kv.Key))).OrderBy(k => k).ToList();
        if (hits.Count == 0) return null;
        var after = After as RangeClass ?? this;
        long a = Order(after.A[0], after.A[1]);
        long hit = (int)SearchDirection == 2 ? hits.LastOrDefault(k => k < a) : hits.FirstOrDefault(k => k > a);
        if (hit == 0) hit = (int)SearchDirection == 2 ? hits[hits.Count - 1] : hits[0];
        int hr = byCols ? (int)(hit & 0x1FFFFF) : Xl.KR(hit), hc = byCols ? (int)(hit >> 21) : Xl.KC(hit);
        return Cell(hr, hc);
    }

    public dynamic Select() { S.App.SelectRange(this, true); return true; }

    public override string ToString() => S.Name + "!" + get_Address();
}

public class RangeIndexerClass : RangeIndexer
{
    readonly WorksheetClass m_ws;
    internal RangeIndexerClass(WorksheetClass ws) { m_ws = ws; }
    public Range this[object Cell1, object Cell2 = null] => m_ws.get_Range(Cell1, Cell2);
}

public class AddressIndexerClass : AddressIndexer
{
    readonly RangeClass m_r;
    internal AddressIndexerClass(RangeClass r) { m_r = r; }
    public string this[object RowAbsolute = null, object ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1, object External = null, object RelativeTo = null]
        => m_r.get_Address(RowAbsolute, ColumnAbsolute, ReferenceStyle, External, RelativeTo);
}

public class OffsetIndexerClass : OffsetIndexer
{
    readonly RangeClass m_r;
    internal OffsetIndexerClass(RangeClass r) { m_r = r; }
    public Range this[object RowOffset = null, object ColumnOffset = null] => m_r.get_Offset(RowOffset, ColumnOffset);
}

public class AreasClass : Areas
{
    readonly RangeClass[] m_areas;
    internal AreasClass(RangeClass[] areas) { m_areas = areas; }
    public int Count => m_areas.Length;
    public Range this[int Index] => m_areas[Index - 1];
    public IEnumerator GetEnumerator() => m_areas.GetEnumerator();
}

// Font, Interior and Border of a range (per-cell stored values), or of a text box (one store)
public class FormatClass : Font, Interior, Border
{
    readonly RangeClass m_r; readonly string m_p; readonly Dictionary<string, object> m_store;
    internal FormatClass(RangeClass r, string prefix) { m_r = r; m_p = prefix; }
    internal FormatClass(Dictionary<string, object> store, string prefix) { m_store = store; m_p = prefix; }
    object G(string k)
    {
        if (m_r != null) return m_r.GetF(m_p + k);
        return m_store.TryGetValue(m_p + k, out var v) ? v : Xl.Default(m_p + k);
    }
    void P(string k, object v)
    {
        if (k.EndsWith("Color") && v != null && !(v is IConvertible)) throw Xl.Err("Type mismatch");   // Excel takes a colour as a number (an OLE colour)
        if (m_r != null) m_r.SetF(m_p + k, v); else m_store[m_p + k] = Xl.Store(v);
    }
    public dynamic Bold { get => G("Bold"); set => P("Bold", value); }
    public dynamic Italic { get => G("Italic"); set => P("Italic", value); }
    public dynamic Underline { get => G("Underline"); set => P("Underline", value); }
    public dynamic Strikethrough { get => G("Strikethrough"); set => P("Strikethrough", value); }
    public dynamic Size { get => G("Size"); set => P("Size", value); }
    public dynamic Name { get => G("Name"); set => P("Name", value); }
    public dynamic Color { get => G("Color"); set => P("Color", value); }
    public dynamic ColorIndex { get => G("ColorIndex"); set => P("ColorIndex", value); }
    public dynamic Pattern { get => G("Pattern"); set => P("Pattern", value); }
    public dynamic PatternColor { get => G("PatternColor"); set => P("PatternColor", value); }
    public dynamic LineStyle { get => G("LineStyle"); set => P("LineStyle", value); }
    public dynamic Weight { get => G("Weight"); set => P("Weight", value); }
}

public class BordersClass : Borders
{
    readonly RangeClass m_r;
    internal BordersClass(RangeClass r) { m_r = r; }
    public Border this[XlBordersIndex Index] => new FormatClass(m_r, "Border" + (int)Index + ".");
}

public class CharactersClass : Characters
{
    internal CharactersClass(Font f) { Font = f; }
    public Font Font { get; }
}

public class ValidationClass : Validation
{
    readonly RangeClass m_r;
    internal ValidationClass(RangeClass r) { m_r = r; }
    IEnumerable<XlCell> Cells() { foreach (RangeClass c in m_r.Cells) yield return m_r.S.Make(c.Row, c.Column); }
    XlValidation First => m_r.S.Get(m_r.Row, m_r.Column)?.Val;
    public void Add(XlDVType Type, object AlertStyle = null, object Operator = null, object Formula1 = null, object Formula2 = null)
    {
        foreach (RangeClass c in m_r.Cells) if (m_r.S.Get(c.Row, c.Column)?.Val != null) throw Xl.Err("Application-defined or object-defined error");
        var v = new XlValidation { Type = (int)Type, Formula1 = Xl.Given(Formula1) ? Formula1.ToString() : "" };
        foreach (var x in Cells().ToList()) x.Val = v.Clone();
        m_r.S.Book.Saved = false;
    }
    public void Delete()
    {
        foreach (RangeClass c in m_r.Cells) { var x = m_r.S.Get(c.Row, c.Column); if (x != null) { x.Val = null; m_r.S.Tidy(c.Row, c.Column); } }
    }
    XlValidation Need => First ?? throw Xl.Err("Application-defined or object-defined error");
    void Each(Action<XlValidation> a) { Need.ToString(); foreach (RangeClass c in m_r.Cells) { var v = m_r.S.Get(c.Row, c.Column)?.Val; if (v != null) a(v); } }
    public string ErrorMessage { get => First?.ErrorMessage ?? ""; set => Each(v => v.ErrorMessage = value); }
    public bool InCellDropdown { get => Need.InCellDropdown; set => Each(v => v.InCellDropdown = value); }
    public string Formula1 => Need.Formula1;
    public int Type => Need.Type;
}
