// Stand-in for Excel's cell store, addressing and error codes: Excel cannot be had here.
// Helpers shared by the in-memory Application, Workbook, Worksheet and Range classes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel;
// one cell: a constant value (double, string, bool) or a formula with its last value, its format and its validation
internal class XlCell
{
    public object Value;
    public string Formula;                       // "=..." or null
    public Dictionary<string, object> Fmt;       // null: all defaults
    public XlValidation Val;
    public bool IsEmpty => Value == null && Formula == null && Fmt == null && Val == null;
    public XlCell Clone() => new XlCell { Value = Value, Formula = Formula, Fmt = Fmt == null ? null : new Dictionary<string, object>(Fmt), Val = Val?.Clone() };
}

internal class XlValidation
{
    public int Type = 3;
    public string Formula1 = "", ErrorMessage = "";
    public bool InCellDropdown = true;
    public XlValidation Clone() => (XlValidation)MemberwiseClone();
    public string Key => Type + "|" + Formula1 + "|" + ErrorMessage + "|" + InCellDropdown;
}

// a defined name: workbook-level (Local == null) or sheet-scoped; refers to a rectangle A of Sheet, or keeps its raw text
internal class XlName
{
    public string Name; public WorksheetClass Local; public WorksheetClass Sheet; public int[] A; public string Raw;
}

internal static class Xl
{
    public const int MAXR = 1048576, MAXC = 16384;
    public const int E_FAIL = unchecked((int)0x800A03EC);
    public static COMException Err(string msg) => new COMException(msg, E_FAIL);
    public static bool Given(object o) => o != null && !(o is Missing) && !(o is DBNull);
    public static long Key(int r, int c) => ((long)r << 15) | (uint)c;
    public static int KR(long k) => (int)(k >> 15);
    public static int KC(long k) => (int)(k & 0x7FFF);
    public static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public static string ColName(int c)
    {
        var sb = new StringBuilder();
        for (; c > 0; c = (c - 1) / 26) sb.Insert(0, (char)('A' + (c - 1) % 26));
        return sb.ToString();
    }
    public static int ColNum(string s)
    {
        int c = 0;
        foreach (char ch in s.ToUpperInvariant()) c = c * 26 + (ch - 'A' + 1);
        return c;
    }

    static readonly Regex s_cell = new Regex(@"^\$?([A-Za-z]{1,3})\$?(\d{1,7})$");
    static readonly Regex s_col = new Regex(@"^\$?([A-Za-z]{1,3})$");
    static readonly Regex s_row = new Regex(@"^\$?(\d{1,7})$");

    // "A1", "$B$3:$D$5", "A:C", "3:5" -> {r1, c1, r2, c2}; null if not an address
    public static int[] ParseArea(string s)
    {
        s = s.Trim();
        var parts = s.Split(':');
        if (parts.Length == 1)
        {
            var m = s_cell.Match(s);
            if (!m.Success) return null;
            int r = int.Parse(m.Groups[2].Value), c = ColNum(m.Groups[1].Value);
            return Ok(new[] { r, c, r, c });
        }
        if (parts.Length != 2) return null;
        Match a = s_cell.Match(parts[0]), b = s_cell.Match(parts[1]);
        if (a.Success && b.Success)
            return Ok(Norm(int.Parse(a.Groups[2].Value), ColNum(a.Groups[1].Value), int.Parse(b.Groups[2].Value), ColNum(b.Groups[1].Value)));
        a = s_col.Match(parts[0]); b = s_col.Match(parts[1]);
        if (a.Success && b.Success) return Ok(Norm(1, ColNum(a.Groups[1].Value), MAXR, ColNum(b.Groups[1].Value)));
        a = s_row.Match(parts[0]); b = s_row.Match(parts[1]);
        if (a.Success && b.Success) return Ok(Norm(int.Parse(a.Groups[1].Value), 1, int.Parse(b.Groups[1].Value), MAXC));
        return null;
    }
    static int[] Ok(int[] a) => a[0] >= 1 && a[2] <= MAXR && a[1] >= 1 && a[3] <= MAXC ? a : null;
    public static int[] Norm(int r1, int c1, int r2, int c2) => new[] { Math.Min(r1, r2), Math.Min(c1, c2), Math.Max(r1, r2), Math.Max(c1, c2) };

    public static string A1(int[] a, bool rAbs = true, bool cAbs = true)
    {
        string R(int r) => (rAbs ? "$" : "") + r;
        string C(int c) => (cAbs ? "$" : "") + ColName(c);
        if (a[1] == 1 && a[3] == MAXC) return R(a[0]) + ":" + R(a[2]);
        if (a[0] == 1 && a[2] == MAXR) return C(a[1]) + ":" + C(a[3]);
        string s = C(a[1]) + R(a[0]);
        return a[0] == a[2] && a[1] == a[3] ? s : s + ":" + C(a[3]) + R(a[2]);
    }

    public static string R1C1(int[] a, bool rAbs, bool cAbs, int baseR, int baseC)
    {
        string R(int r) => "R" + (rAbs ? r.ToString() : r == baseR ? "" : "[" + (r - baseR) + "]");
        string C(int c) => "C" + (cAbs ? c.ToString() : c == baseC ? "" : "[" + (c - baseC) + "]");
        if (a[1] == 1 && a[3] == MAXC) return a[0] == a[2] ? R(a[0]) : R(a[0]) + ":" + R(a[2]);
        if (a[0] == 1 && a[2] == MAXR) return a[1] == a[3] ? C(a[1]) : C(a[1]) + ":" + C(a[3]);
        string s = R(a[0]) + C(a[1]);
        return a[0] == a[2] && a[1] == a[3] ? s : s + ":" + R(a[2]) + C(a[3]);
    }

    public static string QuoteSheet(string n) =>
        Regex.IsMatch(n, @"^[A-Za-z_][A-Za-z0-9_.]*$") && ParseArea(n) == null ? n : "'" + n.Replace("'", "''") + "'";

    // "'Sheet 1'!$B$3:$D$3" -> (sheet name, area); sheet name null when absent
    public static bool SplitRef(string text, out string sheet, out string area)
    {
        sheet = null; area = text.Trim();
        if (area.StartsWith("=")) area = area.Substring(1);
        int bang = area.LastIndexOf('!');
        if (bang < 0) return true;
        sheet = area.Substring(0, bang); area = area.Substring(bang + 1);
        if (sheet.StartsWith("'") && sheet.EndsWith("'") && sheet.Length >= 2) sheet = sheet.Substring(1, sheet.Length - 2).Replace("''", "'");
        return true;
    }

    // a value as Excel stores what is typed or written to Value2: "=..." formula, numeric text -> double, TRUE/FALSE -> bool
    public static object Typed(object v, bool textFormat, out string formula)
    {
        formula = null;
        if (v == null || v is Missing || v is DBNull) return null;
        if (v is string s)
        {
            if (s.Length == 0) return null;
            if (textFormat) return s;
            if (s.Length > 1 && s[0] == '=') { formula = s; return null; }
            // Only plain invariant-culture numbers and TRUE/FALSE are recognised. Excel also turns
            // text such as percentages, currency amounts and dates into numbers when it is written
            // to a cell.
            if (double.TryParse(s, NumberStyles.Float, Inv, out double d) && !s.Contains("Infinity") && !s.Contains("NaN")) return d;
            if (s.Equals("TRUE", StringComparison.OrdinalIgnoreCase)) return true;
            if (s.Equals("FALSE", StringComparison.OrdinalIgnoreCase)) return false;
            return s;
        }
        if (v is bool) return v;
        if (v is DateTime dt) return dt.ToOADate();
        if (v is Enum) return (double)Convert.ToInt32(v);
        if (v is IConvertible && !(v is char)) try { return Convert.ToDouble(v, Inv); } catch { }
        return v.ToString();
    }

    public static string Text(object v) =>
        v == null ? "" : v is bool b ? (b ? "TRUE" : "FALSE") : v is double d ? d.ToString("G15", Inv) : v.ToString();

    // moves the relative references of a formula by (dr, dc), as a copy does
    static readonly Regex s_ref = new Regex(@"(?<![A-Za-z0-9_.\$])(\$?)([A-Z]{1,3})(\$?)(\d+)(?![A-Za-z0-9_(])");
    public static string ShiftFormula(string f, int dr, int dc) =>
        dr == 0 && dc == 0 ? f : MapRefs(f, (r, c, ar, ac) => new[] { ar ? r : r + dr, ac ? c : c + dc });

    // rewrites each cell reference of a formula (outside string literals) through map(row, col, rowAbs, colAbs); null -> #REF!
    public static string MapRefs(string f, Func<int, int, bool, bool, int[]> map)
    {
        if (f == null) return f;
        var parts = f.Split('"');
        for (int i = 0; i < parts.Length; i += 2)
            parts[i] = s_ref.Replace(parts[i], m =>
            {
                var p = map(int.Parse(m.Groups[4].Value), ColNum(m.Groups[2].Value), m.Groups[3].Value != "", m.Groups[1].Value != "");
                if (p == null || p[1] < 1 || p[0] < 1 || p[1] > MAXC || p[0] > MAXR) return "#REF!";
                return m.Groups[1].Value + ColName(p[1]) + m.Groups[3].Value + p[0];
            });
        return string.Join("\"", parts);
    }

    // an item of a 1-based collection by position or by name (ignoring case)
    public static T Pick<T>(IList<T> l, object index, Func<T, string> name, Func<string, Exception> err) where T : class
    {
        if (index is string s) return l.FirstOrDefault(x => string.Equals(name(x), s, StringComparison.OrdinalIgnoreCase)) ?? throw err(s);
        int i = Convert.ToInt32(index);
        return i >= 1 && i <= l.Count ? l[i - 1] : throw err(i.ToString());
    }

    public static bool Inside(int[] a, int[] b) => a[0] >= b[0] && a[2] <= b[2] && a[1] >= b[1] && a[3] <= b[3];
    public static bool Meets(int[] a, int[] b) => a[0] <= b[2] && b[0] <= a[2] && a[1] <= b[3] && b[1] <= a[3];

    // a reference (name, merge or live range) after inserting (or deleting) n lines at p along axis ax (0 rows, 1 columns)
    // within the band q1..q2 of the other axis; false when it was deleted
    public static bool Shift(int[] a, int ax, int p, int n, int q1, int q2, bool insert)
    {
        int x = 1 - ax, mx = ax == 0 ? MAXR : MAXC;
        if (a[x] < q1 || a[x + 2] > q2) return true;
        if (insert)
        {
            if (a[ax] >= p) { a[ax] = Math.Min(mx, a[ax] + n); a[ax + 2] = Math.Min(mx, a[ax + 2] + n); }
            else if (a[ax + 2] >= p) a[ax + 2] = Math.Min(mx, a[ax + 2] + n);
            return true;
        }
        int e = p + n - 1;
        if (a[ax] > e) { a[ax] -= n; a[ax + 2] -= n; return true; }
        if (a[ax + 2] < p) return true;
        int lo = a[ax] < p ? a[ax] : p, hi = a[ax + 2] > e ? a[ax + 2] - n : p - 1;
        if (hi < lo) return false;
        a[ax] = lo; a[ax + 2] = hi;
        return true;
    }

    // column width in characters -> points (Calibri 11: 7 pixels a character, 5 pixels padding)
    public static double WidthPts(double w) => w <= 0 ? 0 : Math.Truncate(w * 7 + 5 + 0.5) * 0.75;

    public static readonly Dictionary<string, object> Defaults = new Dictionary<string, object>
    {
        ["Locked"] = true, ["WrapText"] = false, ["NumberFormat"] = "General", ["HorizontalAlignment"] = 1, ["VerticalAlignment"] = -4107,
        ["Font.Bold"] = false, ["Font.Italic"] = false, ["Font.Underline"] = -4142, ["Font.Strikethrough"] = false, ["Font.Size"] = 11.0,
        ["Font.Name"] = "Calibri", ["Font.Color"] = 0.0, ["Font.ColorIndex"] = 1, ["Interior.Color"] = 16777215.0,
        ["Interior.ColorIndex"] = -4142, ["Interior.Pattern"] = -4142, ["Interior.PatternColor"] = 0.0,
    };
    public static object Default(string key)
    {
        if (Defaults.TryGetValue(key, out var v)) return v;
        if (key.EndsWith(".LineStyle")) return -4142;
        if (key.EndsWith(".Weight")) return 2;
        if (key.EndsWith(".Color")) return 0.0;
        return null;
    }
    public static object Store(object v) => v is Enum ? (object)Convert.ToInt32(v) : v;
}
