// Stand-in for Excel's Worksheet (cells, merges, row heights, column widths, custom properties, sheet events): Excel cannot be had here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Excel;
public class WorksheetClass : Worksheet
{
    internal readonly ApplicationClass App;
    internal WorkbookClass Book;
    string m_name;
    internal Dictionary<long, XlCell> Grid = new Dictionary<long, XlCell>();
    internal List<int[]> Merges = new List<int[]>();
    internal Dictionary<int, double> RowH = new Dictionary<int, double>(), ColW = new Dictionary<int, double>();
    /// <summary>
    /// Fixed at the values for an 11-point Calibri normal style. Excel derives the standard row
    /// height and column width from the workbook's normal font, so other fonts give other values
    /// there.
    /// </summary>
    internal double StdHeight = 15, StdWidth = 8.43;
    internal readonly CustomPropertiesClass Props;
    internal List<DrawingBase> Drawings = new List<DrawingBase>();
    internal int ObjCounter;
    internal RangeClass Sel;
    internal int ActR = 1, ActC = 1;
    internal bool Deleted;
    internal string Password;
    List<WeakReference> m_live = new List<WeakReference>();
    int m_prune = 512;

    internal WorksheetClass(WorkbookClass book, string name)
    {
        Book = book; App = book.App; m_name = name; Props = new CustomPropertiesClass(this);
        PageSetup = new PageSetupClass();
    }

    // plain members
    public Application Application => App;
    public dynamic Parent => Book;
    public string Name { get => m_name; set { Book.CheckSheetName(value, this); m_name = value; Book.Saved = false; } }
    public int Index => Book.m_sheets.IndexOf(this) + 1;
    public XlSheetType Type => XlSheetType.xlWorksheet;
    /// <summary>
    /// Any value is accepted here, even one that hides the last visible sheet, which Excel refuses
    /// with an error.
    /// </summary>
    public XlSheetVisibility Visible { get; set; } = XlSheetVisibility.xlSheetVisible;
    public dynamic Next { get { int i = Index; return i < Book.m_sheets.Count ? Book.m_sheets[i] : null; } }
    public dynamic Previous { get { int i = Index; return i > 1 ? Book.m_sheets[i - 2] : null; } }
    public Range Cells => new RangeClass(this, new[] { 1, 1, Xl.MAXR, Xl.MAXC });
    public Range Rows => new RangeClass(this, new[] { 1, 1, Xl.MAXR, Xl.MAXC }, 1);
    public Range Columns => new RangeClass(this, new[] { 1, 1, Xl.MAXR, Xl.MAXC }, 2);
    public RangeIndexer Range => new RangeIndexerClass(this);
    public Shapes Shapes => new ShapesClass(this);
    public PageSetup PageSetup { get; internal set; }
    public HPageBreaks HPageBreaks => new PageBreaksClass();
    public VPageBreaks VPageBreaks => new PageBreaksClass();
    public CustomProperties CustomProperties => Props;
    public bool ProtectContents { get; internal set; }
    public bool ProtectDrawingObjects { get; internal set; }
    public string BackgroundPicture { get; private set; }
    /// <summary>
    /// Only the file name is kept and the file is never read, so a missing or unreadable picture
    /// raises no error here as it would in Excel.
    /// </summary>
    public void SetBackgroundPicture(string Filename) { BackgroundPicture = Filename; }
    public dynamic OLEObjects(object Index = null) { var c = new OLEObjectsClass(this); return Xl.Given(Index) ? c.Item(Index) : c; }
    public dynamic TextBoxes(object Index = null) { var c = new TextBoxesClass(this); return Xl.Given(Index) ? c.Item(Index) : c; }

    /// <summary>
    /// Only the password, Contents and DrawingObjects take effect here. Scenarios,
    /// UserInterfaceOnly and all the Allow options are ignored, whereas Excel records them and
    /// permits the allowed actions on the protected sheet.
    /// </summary>
    public void Protect(object Password = null, object DrawingObjects = null, object Contents = null, object Scenarios = null,
        object UserInterfaceOnly = null, object AllowFormattingCells = null, object AllowFormattingColumns = null,
        object AllowFormattingRows = null, object AllowInsertingColumns = null, object AllowInsertingRows = null,
        object AllowInsertingHyperlinks = null, object AllowDeletingColumns = null, object AllowDeletingRows = null,
        object AllowSorting = null, object AllowFiltering = null, object AllowUsingPivotTables = null)
    {
        this.Password = Xl.Given(Password) ? Password.ToString() : "";
        ProtectContents = !Xl.Given(Contents) || Convert.ToBoolean(Contents);
        ProtectDrawingObjects = !Xl.Given(DrawingObjects) || Convert.ToBoolean(DrawingObjects);
    }
    /// <summary>
    /// A wrong or missing password throws here. Excel, given no password for a sheet protected with
    /// one, prompts the user for it instead.
    /// </summary>
    public void Unprotect(object Password = null)
    {
        if (ProtectContents && !string.IsNullOrEmpty(this.Password) && (Xl.Given(Password) ? Password.ToString() : "") != this.Password)
            throw Xl.Err("The password you supplied is not correct.");
        ProtectContents = ProtectDrawingObjects = false;
    }

    // ranges
    public Range get_Range(object Cell1, object Cell2 = null)
    {
        var a = Resolve(Cell1);
        if (!Xl.Given(Cell2)) return a;
        var b = Resolve(Cell2);
        return new RangeClass(this, Xl.Norm(Math.Min(a.A[0], b.A[0]), Math.Min(a.A[1], b.A[1]), Math.Max(a.A[2], b.A[2]), Math.Max(a.A[3], b.A[3])));
    }

    RangeClass Resolve(object o)
    {
        if (o is RangeClass r)
        {
            if (r.S != this) throw Xl.Err("Method 'Range' of object '_Worksheet' failed");
            return r;
        }
        if (!(o is string s) || s.Trim().Length == 0) throw Xl.Err("Method 'Range' of object '_Worksheet' failed");
        var parts = s.Split(',');
        var areas = parts.Select(p => ResolveOne(p)).ToArray();
        if (areas.Length == 1) return areas[0];
        return new RangeClass(this, (int[])areas[0].A.Clone()) { Multi = areas };
    }

    RangeClass ResolveOne(string s)
    {
        s = s.Trim();
        var n = FindName(s);
        if (n != null)
        {
            if (n.A == null || n.Sheet != this) throw Xl.Err("Method 'Range' of object '_Worksheet' failed: " + s);
            return new RangeClass(this, (int[])n.A.Clone());
        }
        Xl.SplitRef(s, out string sheet, out string area);
        if (sheet != null && !string.Equals(sheet, m_name, StringComparison.OrdinalIgnoreCase))
            throw Xl.Err("Method 'Range' of object '_Worksheet' failed: " + s);
        var a = Xl.ParseArea(area);
        if (a == null) throw Xl.Err("Method 'Range' of object '_Worksheet' failed: " + s);
        return new RangeClass(this, a);
    }

    internal XlName FindName(string s) =>
        Book.Names.FirstOrDefault(n => n.Local == this && string.Equals(n.Name, s, StringComparison.OrdinalIgnoreCase))
        ?? Book.Names.FirstOrDefault(n => n.Local == null && n.Sheet == this && string.Equals(n.Name, s, StringComparison.OrdinalIgnoreCase));

    public Range UsedRange
    {
        get
        {
            int r1 = int.MaxValue, c1 = int.MaxValue, r2 = 0, c2 = 0;
            foreach (var k in Grid.Keys) { int r = Xl.KR(k), c = Xl.KC(k); r1 = Math.Min(r1, r); r2 = Math.Max(r2, r); c1 = Math.Min(c1, c); c2 = Math.Max(c2, c); }
            foreach (var m in Merges) { r1 = Math.Min(r1, m[0]); c1 = Math.Min(c1, m[1]); r2 = Math.Max(r2, m[2]); c2 = Math.Max(c2, m[3]); }
            return r2 == 0 ? new RangeClass(this, new[] { 1, 1, 1, 1 }) : new RangeClass(this, new[] { r1, c1, r2, c2 });
        }
    }

    // cell store
    internal XlCell Get(int r, int c) => Grid.TryGetValue(Xl.Key(r, c), out var x) ? x : null;
    internal XlCell Make(int r, int c)
    {
        long k = Xl.Key(r, c);
        if (!Grid.TryGetValue(k, out var x)) Grid[k] = x = new XlCell();
        return x;
    }
    internal void Put(int r, int c, XlCell x)
    {
        if (x == null || x.IsEmpty) Grid.Remove(Xl.Key(r, c)); else Grid[Xl.Key(r, c)] = x;
    }
    internal void Tidy(int r, int c) { var x = Get(r, c); if (x != null && x.IsEmpty) Grid.Remove(Xl.Key(r, c)); }
    internal int[] MergeAt(int r, int c) => Merges.FirstOrDefault(m => r >= m[0] && r <= m[2] && c >= m[1] && c <= m[3]);
    internal double RowHeightAt(int r) => RowH.TryGetValue(r, out var h) ? h : StdHeight;
    internal double ColWidthAt(int c) => ColW.TryGetValue(c, out var w) ? w : StdWidth;
    internal double RowTop(int r) => (r - 1) * StdHeight + RowH.Where(kv => kv.Key < r).Sum(kv => kv.Value - StdHeight);
    internal double ColLeft(int c) => (c - 1) * Xl.WidthPts(StdWidth) + ColW.Where(kv => kv.Key < c).Sum(kv => Xl.WidthPts(kv.Value) - Xl.WidthPts(StdWidth));

    internal void Track(RangeClass r)
    {
        m_live.Add(new WeakReference(r));
        if (m_live.Count > m_prune) { m_live.RemoveAll(w => !w.IsAlive); m_prune = Math.Max(512, m_live.Count * 2); }
    }

    // Insert (insert) or Delete (!insert) n lines at p along axis ax (0 rows, 1 columns) within the band q1..q2:
    // cells, merges, names, live ranges, and for whole lines row heights / column widths and drawing objects move along
    internal void ShiftCells(int ax, int p, int n, int q1, int q2, bool insert)
    {
        int x = 1 - ax, mx = ax == 0 ? Xl.MAXR : Xl.MAXC;
        bool whole = q1 == 1 && q2 == (x == 0 ? Xl.MAXR : Xl.MAXC);
        double pt = ax == 0 ? RowTop(p) : ColLeft(p), size = 0;
        for (int i = 0; i < n && !insert; i++) size += ax == 0 ? RowHeightAt(p + i) : Xl.WidthPts(ColWidthAt(p + i));
        var moved = new Dictionary<long, XlCell>();
        foreach (var kv in Grid)
        {
            int[] pos = { Xl.KR(kv.Key), Xl.KC(kv.Key) };
            if (pos[x] < q1 || pos[x] > q2 || pos[ax] < p) { moved[kv.Key] = kv.Value; continue; }
            if (!insert && pos[ax] < p + n) continue;
            pos[ax] += insert ? n : -n;
            if (pos[ax] <= mx) moved[Xl.Key(pos[0], pos[1])] = kv.Value;
        }
        Grid = moved;
        // Every A1 reference in this sheet's formulas is mapped, even one qualified with another
        // sheet's name, and formulas on other sheets are left alone. Excel adjusts only the
        // references that point at the shifted sheet, wherever the formula lives.
        foreach (var c in Grid.Values.Where(c => c.Formula != null).ToList())   // references to moved cells follow them
            c.Formula = Xl.MapRefs(c.Formula, (r, cc, ar, ac) =>
            {
                int[] q = { r, cc };
                if (q[x] < q1 || q[x] > q2 || q[ax] < p) return q;
                if (!insert && q[ax] < p + n) return null;
                q[ax] += insert ? n : -n;
                return q;
            });
        Merges.RemoveAll(m => !Xl.Shift(m, ax, p, n, q1, q2, insert) || (m[0] == m[2] && m[1] == m[3]));
        Book.Names.RemoveAll(nm => nm.Sheet == this && nm.A != null && !Xl.Shift(nm.A, ax, p, n, q1, q2, insert));
        foreach (var w in m_live)
            if (w.Target is RangeClass r)
            {
                Xl.Shift(r.A, ax, p, n, q1, q2, insert);
                if (r.Multi != null) foreach (var m in r.Multi) if (m != r) Xl.Shift(m.A, ax, p, n, q1, q2, insert);
            }
        if (insert && p > 1)   // the new cells take the format of the line before
            foreach (var kv in Grid.ToList())
            {
                int[] pos = { Xl.KR(kv.Key), Xl.KC(kv.Key) };
                if (pos[ax] != p - 1 || pos[x] < q1 || pos[x] > q2 || kv.Value.Fmt == null) continue;
                for (int i = 0; i < n; i++) { pos[ax] = p + i; Make(pos[0], pos[1]).Fmt = new Dictionary<string, object>(kv.Value.Fmt); }
            }
        if (!whole) return;
        var dict = ax == 0 ? RowH : ColW;
        var nd = new Dictionary<int, double>();
        foreach (var kv in dict)
            if (kv.Key < p) nd[kv.Key] = kv.Value;
            else if (insert) { if (kv.Key + n <= mx) nd[kv.Key + n] = kv.Value; }
            else if (kv.Key >= p + n) nd[kv.Key - n] = kv.Value;
        if (insert && p > 1 && dict.TryGetValue(p - 1, out var prev)) for (int i = 0; i < n; i++) nd[p + i] = prev;
        if (ax == 0) RowH = nd; else ColW = nd;
        if (insert) for (int i = 0; i < n; i++) size += ax == 0 ? RowHeightAt(p + i) : Xl.WidthPts(ColWidthAt(p + i));
        foreach (var d in Drawings)
        {
            double v = ax == 0 ? d.Y : d.X;
            if (v >= pt) v = insert ? v + size : Math.Max(pt, v - size);
            if (ax == 0) d.Y = v; else d.X = v;
        }
    }

    // events
    public event DocEvents_ChangeEventHandler Change;
    public event DocEvents_SelectionChangeEventHandler SelectionChange;
    public event DocEvents_BeforeDoubleClickEventHandler BeforeDoubleClick;
    public event DocEvents_BeforeRightClickEventHandler BeforeRightClick;
    DocEvents_ActivateEventHandler m_activate;
    event DocEvents_ActivateEventHandler DocEvents_Event.Activate { add { m_activate += value; } remove { m_activate -= value; } }

    internal void Changed(RangeClass t)
    {
        Book.Saved = false;
        if (!App.EnableEvents) return;
        Change?.Invoke(t);
        Book.RaiseSheetChange(this, t);
        App.RaiseSheetChange(this, t);
    }
    internal void RaiseSelectionChange(RangeClass t)
    {
        if (!App.EnableEvents) return;
        SelectionChange?.Invoke(t);
        Book.RaiseSheetSelectionChange(this, t);
        App.RaiseSheetSelectionChange(this, t);
    }
    internal bool RaiseDoubleClick(RangeClass t)
    {
        bool cancel = false;
        if (!App.EnableEvents) return false;
        BeforeDoubleClick?.Invoke(t, ref cancel);
        Book.RaiseSheetBeforeDoubleClick(this, t, ref cancel);
        App.RaiseSheetBeforeDoubleClick(this, t, ref cancel);
        return cancel;
    }
    internal bool RaiseRightClick(RangeClass t)
    {
        bool cancel = false;
        if (!App.EnableEvents) return false;
        BeforeRightClick?.Invoke(t, ref cancel);
        Book.RaiseSheetBeforeRightClick(this, t, ref cancel);
        App.RaiseSheetBeforeRightClick(this, t, ref cancel);
        return cancel;
    }
    internal void RaiseActivate()
    {
        if (!App.EnableEvents) return;
        m_activate?.Invoke();
        Book.RaiseSheetActivate(this);
        App.RaiseSheetActivate(this);
    }

    internal void SetSelection(RangeClass r, bool events)
    {
        if (r.Count == 1 || r.Multi == null)
        {
            var m = r.Count == 1 ? MergeAt(r.A[0], r.A[1]) : null;
            if (m != null) r = new RangeClass(this, (int[])m.Clone());
        }
        Sel = r; ActR = r.A[0]; ActC = r.A[1];
        if (events) RaiseSelectionChange(r);
    }

    // sheet operations
    public void Activate() { App.ActivateSheet(this); }

    public void Delete()
    {
        if (Deleted) throw Xl.Err("The sheet was deleted");
        var b = Book;
        // Only the total sheet count is checked, so a sheet can be deleted here while only hidden
        // sheets remain. Excel refuses to delete the last visible sheet, and it also asks for
        // confirmation when DisplayAlerts is on, which this stub never does.
        if (b.m_sheets.Count == 1) throw Xl.Err("A workbook must contain at least one visible worksheet.");
        int i = b.m_sheets.IndexOf(this);
        bool wasActive = b.ActiveSheetObj == this;
        b.m_sheets.RemoveAt(i);
        b.Names.RemoveAll(n => n.Local == this || n.Sheet == this);
        Deleted = true; b.Saved = false;
        if (wasActive)
        {
            var nx = b.m_sheets[Math.Min(i, b.m_sheets.Count - 1)];
            b.ActiveSheetObj = null;
            if (App.ActiveWorkbook == b) App.ActivateSheet(nx); else b.ActiveSheetObj = nx;
        }
    }

    static WorksheetClass Target(object o) =>
        !Xl.Given(o) ? null : o as WorksheetClass ?? throw Xl.Err("Copy/Move needs a worksheet");

    public void Copy(object Before = null, object After = null)
    {
        var t = Target(Before) ?? Target(After);
        var dest = t?.Book ?? App.NewBook(null);
        var w = CloneInto(dest, dest.FreeName(m_name, null));
        int pos = t == null ? 0 : dest.m_sheets.IndexOf(t) + (Target(Before) != null ? 0 : 1);
        dest.m_sheets.Insert(pos, w);
        dest.Saved = false;
        App.ActivateSheet(w);
    }

    internal WorksheetClass CloneInto(WorkbookClass dest, string name)
    {
        var w = new WorksheetClass(dest, name)
        {
            Merges = Merges.Select(m => (int[])m.Clone()).ToList(), RowH = new Dictionary<int, double>(RowH), ColW = new Dictionary<int, double>(ColW),
            StdHeight = StdHeight, StdWidth = StdWidth, Visible = Visible, ProtectContents = ProtectContents, Password = Password,
            PageSetup = ((PageSetupClass)PageSetup).Clone(), ObjCounter = ObjCounter, ActR = ActR, ActC = ActC,
        };
        foreach (var kv in Grid) w.Grid[kv.Key] = kv.Value.Clone();
        foreach (var d in Drawings) w.Drawings.Add(d.CloneFor(w));
        foreach (var n in Book.Names.ToList())
            if (n.Sheet == this && n.A != null && (n.Local == null || n.Local == this))
                dest.Names.Add(new XlName { Name = n.Name, Local = w, Sheet = w, A = (int[])n.A.Clone() });
        return w;
    }

    public void Move(object Before = null, object After = null)
    {
        var t = Target(Before) ?? Target(After);
        if (t == this) return;
        var src = Book;
        var dest = t?.Book ?? App.NewBook(null);
        int si = src.m_sheets.IndexOf(this);
        src.m_sheets.Remove(this);
        if (dest != src)
        {
            if (dest.m_sheets.Any(s => string.Equals(s.Name, m_name, StringComparison.OrdinalIgnoreCase))) m_name = dest.FreeName(m_name, this);
            foreach (var n in src.Names.ToList())
            {
                if (n.Local != this && !(n.Local == null && n.Sheet == this)) continue;
                src.Names.Remove(n);
                if (n.Local == null && dest.Names.Any(d => d.Local == null && string.Equals(d.Name, n.Name, StringComparison.OrdinalIgnoreCase))) n.Local = this;
                dest.Names.Add(n);
            }
            Book = dest;
        }
        int pos = t == null ? 0 : dest.m_sheets.IndexOf(t) + (Target(Before) != null ? 0 : 1);
        dest.m_sheets.Insert(pos, this);
        src.Saved = dest.Saved = false;
        if (dest == src) return;
        if (src.m_sheets.Count == 0) App.Forget(src);
        else if (src.ActiveSheetObj == this) src.ActiveSheetObj = src.m_sheets[Math.Min(si, src.m_sheets.Count - 1)];
        App.ActivateSheet(this);
    }

    /// <summary>
    /// Link is ignored, so no linked paste is made as Excel would do.
    /// </summary>
    public void Paste(object Destination = null, object Link = null)
    {
        App.PasteBuffer(Xl.Given(Destination) ? (RangeClass)Destination : Sel ?? new RangeClass(this, new[] { ActR, ActC, ActR, ActC }), XlPasteType.xlPasteAll);
    }

    public override string ToString() => m_name;
}

public class CustomPropertiesClass : CustomProperties
{
    internal readonly List<CustomPropertyClass> m_list = new List<CustomPropertyClass>();
    readonly WorksheetClass m_ws;
    internal CustomPropertiesClass(WorksheetClass ws) { m_ws = ws; }
    public CustomProperty Add(string Name, object Value)
    {
        var p = new CustomPropertyClass(this, Name, Value);
        m_list.Add(p);
        m_ws.Book.Saved = false;
        return p;
    }
    public int Count => m_list.Count;
    public CustomProperty this[object Index] => Xl.Pick(m_list, Index, p => p.Name, s => Xl.Err("no custom property " + s));
    public IEnumerator GetEnumerator() => m_list.ToList().GetEnumerator();
}

public class CustomPropertyClass : CustomProperty
{
    readonly CustomPropertiesClass m_owner;
    internal CustomPropertyClass(CustomPropertiesClass owner, string name, object value) { m_owner = owner; Name = name; Value = value; }
    public string Name { get; }
    public dynamic Value { get; set; }
    public void Delete() { m_owner.m_list.Remove(this); }
}
