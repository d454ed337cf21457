// Stand-in for Excel's drawing objects (pictures, OLE objects, text boxes), page setup and page breaks: Excel cannot be had here.
// Stored objects with name, position, size, text and visibility; one object each, kept per sheet.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel;
public abstract class DrawingBase
{
    internal WorksheetClass Ws;
    internal double X, Y, W, H;
    internal bool Deleted;
    string m_name;
    internal DrawingBase(WorksheetClass ws, string kind, double x, double y, double w, double h)
    {
        Ws = ws; X = x; Y = y; W = w; H = h; m_name = kind + " " + (++ws.ObjCounter);
    }
    protected void Chk() { if (Deleted) throw Xl.Err("The object has been deleted"); }
    public string Name { get { Chk(); return m_name; } set { Chk(); m_name = value; } }
    public bool Visible { get; set; } = true;
    public bool Locked { get; set; } = true;
    public string FileName { get; internal set; }
    internal void Remove() { Chk(); Ws.Drawings.Remove(this); Deleted = true; }
    public dynamic BringToFront() { Chk(); Ws.Drawings.Remove(this); Ws.Drawings.Add(this); return true; }
    internal virtual DrawingBase CloneFor(WorksheetClass w) { var d = (DrawingBase)MemberwiseClone(); d.Ws = w; return d; }
}

public class PictureClass : DrawingBase, Shape
{
    internal PictureClass(WorksheetClass ws, string file, double x, double y, double w, double h) : base(ws, "Picture", x, y, w, h)
    {
        FileName = file;
        // A missing or unreadable file is ignored and the picture is still added with null Bytes;
        // Excel's AddPicture raises an error for a file it cannot find.
        try { Bytes = File.ReadAllBytes(file); } catch (Exception) { }
    }
    public byte[] Bytes { get; private set; }       // the picture's file as it was added
    public float Left { get => (float)X; set => X = value; }
    public float Top { get => (float)Y; set => Y = value; }
    public float Width { get => (float)W; set => W = value; }
    public float Height { get => (float)H; set => H = value; }
    public MsoTriState LockAspectRatio { get; set; } = MsoTriState.msoTrue;
    public XlPlacement Placement { get; set; } = XlPlacement.xlMoveAndSize;
    public dynamic DrawingObject => this;           // the picture itself (Excel's Picture object) with its PrintObject
    public bool PrintObject { get; set; } = true;
    public void Delete() { Remove(); }
}

public class OLEObjectClass : DrawingBase, OLEObject
{
    internal OLEObjectClass(WorksheetClass ws, string classType, string file, double x, double y, double w, double h) : base(ws, "Object", x, y, w, h)
    {
        FileName = file;
        string ext = Path.GetExtension(file ?? "").ToLowerInvariant();
        progID = classType ?? (ext == ".xls" ? "Excel.Sheet.8" : ext.StartsWith(".xls") ? "Excel.Sheet.12" : ext == ".doc" ? "Word.Document.8"
            : ext == ".docx" ? "Word.Document.12" : ext == ".bmp" ? "Paint.Picture" : "Package");
    }
    public string progID { get; }
    public dynamic Object => null;                  // no embedded server here
    public double Left { get { Chk(); return X; } set { Chk(); X = value; } }
    public double Top { get { Chk(); return Y; } set { Chk(); Y = value; } }
    public double Width { get { Chk(); return W; } set { Chk(); W = value; } }
    public double Height { get { Chk(); return H; } set { Chk(); H = value; } }
    public Border Border { get; private set; } = new FormatClass(new Dictionary<string, object>(), "Border.");
    public ShapeRange ShapeRange { get; private set; } = new ShapeRangeClass();
    public List<object> Verbs { get; } = new List<object>();
    public dynamic Delete() { Remove(); return true; }
    /// <summary>
    /// Only records the verb; Excel sends it to the object's server.
    /// </summary>
    public dynamic Verb(object Verb = null) { Chk(); Verbs.Add(Verb); return true; }
    internal override DrawingBase CloneFor(WorksheetClass w)
    {
        var d = (OLEObjectClass)base.CloneFor(w);
        d.Border = new FormatClass(new Dictionary<string, object>(), "Border."); d.ShapeRange = new ShapeRangeClass();
        return d;
    }
}

public class TextBoxClass : DrawingBase, TextBox
{
    Dictionary<string, object> m_font = new Dictionary<string, object>();
    Dictionary<string, Dictionary<string, object>> m_runs = new Dictionary<string, Dictionary<string, object>>();
    string m_text = "";
    internal TextBoxClass(WorksheetClass ws, double x, double y, double w, double h) : base(ws, "TextBox", x, y, w, h) { }
    public string Text { get { Chk(); return m_text; } set { Chk(); m_text = value ?? ""; } }
    public bool AutoSize { get; set; }
    public bool LockedText { get; set; } = true;
    public double Left { get { Chk(); return X; } set { Chk(); X = value; } }
    public double Top { get { Chk(); return Y; } set { Chk(); Y = value; } }
    public double Width { get { Chk(); return W; } set { Chk(); W = value; } }
    public double Height { get { Chk(); return H; } set { Chk(); H = value; } }
    public Font Font { get { Chk(); return new FormatClass(m_font, "Font."); } }
    public ShapeRange ShapeRange { get; private set; } = new ShapeRangeClass();
    public Characters Characters(object Start = null, object Length = null)
    {
        Chk();
        string k = (Xl.Given(Start) ? Start : 1) + "," + (Xl.Given(Length) ? Length : -1);
        if (!m_runs.TryGetValue(k, out var d)) m_runs[k] = d = new Dictionary<string, object>(m_font);
        return new CharactersClass(new FormatClass(d, "Font."));
    }
    public dynamic Delete() { Remove(); return true; }
    /// <summary>
    /// Does nothing but the deleted check, whereas Excel makes the text box the selection.
    /// </summary>
    public dynamic Select(object Replace = null) { Chk(); return true; }
    internal override DrawingBase CloneFor(WorksheetClass w)
    {
        var d = (TextBoxClass)base.CloneFor(w);
        d.m_font = new Dictionary<string, object>(m_font); d.ShapeRange = new ShapeRangeClass();
        d.m_runs = m_runs.ToDictionary(kv => kv.Key, kv => new Dictionary<string, object>(kv.Value));
        return d;
    }
}

public class ShapesClass : Shapes, IEnumerable
{
    readonly WorksheetClass m_ws;
    internal ShapesClass(WorksheetClass ws) { m_ws = ws; }
    List<PictureClass> L => m_ws.Drawings.OfType<PictureClass>().ToList();
    public int Count => L.Count;
    public Shape Item(object Index) => (Shape)Pick(L, Index);
    public Shape AddPicture(string Filename, MsoTriState LinkToFile, MsoTriState SaveWithDocument, float Left, float Top, float Width, float Height)
    {
        var p = new PictureClass(m_ws, Filename, Left, Top, Width, Height);
        m_ws.Drawings.Add(p); m_ws.Book.Saved = false;
        return p;
    }
    public IEnumerator GetEnumerator() => L.GetEnumerator();
    internal static T Pick<T>(List<T> l, object index) where T : DrawingBase => Xl.Pick(l, index, d => d.Name, s => Xl.Err("No item " + s));
}

public class OLEObjectsClass : OLEObjects, IEnumerable
{
    readonly WorksheetClass m_ws;
    internal OLEObjectsClass(WorksheetClass ws) { m_ws = ws; }
    List<OLEObjectClass> L => m_ws.Drawings.OfType<OLEObjectClass>().ToList();
    public int Count => L.Count;
    public dynamic Item(object Index) => ShapesClass.Pick(L, Index);
    public OLEObject Add(object ClassType = null, object Filename = null, object Link = null, object DisplayAsIcon = null, object IconFileName = null,
        object IconIndex = null, object IconLabel = null, object Left = null, object Top = null, object Width = null, object Height = null)
    {
        string file = Xl.Given(Filename) ? Filename.ToString() : null;
        if (file == null && !Xl.Given(ClassType)) throw Xl.Err("Cannot insert object.");
        if (file != null && !File.Exists(file)) throw Xl.Err("Cannot insert object: " + file);
        double D(object o, double d) => Xl.Given(o) ? Convert.ToDouble(o) : d;
        var o2 = new OLEObjectClass(m_ws, Xl.Given(ClassType) ? ClassType.ToString() : null, file, D(Left, 0), D(Top, 0), D(Width, 72), D(Height, 72));
        m_ws.Drawings.Add(o2); m_ws.Book.Saved = false;
        return o2;
    }
    public IEnumerator GetEnumerator() => L.GetEnumerator();
}

public class TextBoxesClass : TextBoxes, IEnumerable
{
    readonly WorksheetClass m_ws;
    internal TextBoxesClass(WorksheetClass ws) { m_ws = ws; }
    List<TextBoxClass> L => m_ws.Drawings.OfType<TextBoxClass>().ToList();
    public int Count => L.Count;
    public dynamic Item(object Index) => ShapesClass.Pick(L, Index);
    public TextBox Add(double Left, double Top, double Width, double Height)
    {
        var t = new TextBoxClass(m_ws, Left, Top, Width, Height);
        m_ws.Drawings.Add(t); m_ws.Book.Saved = false;
        return t;
    }
    public IEnumerator GetEnumerator() => L.GetEnumerator();
}

public class TriStateClass : LineFormat, FillFormat { public MsoTriState Visible { get; set; } = MsoTriState.msoTrue; }
public class TextFrameClass : TextFrame
{
    public float MarginBottom { get; set; } = 3.6f;
    public float MarginLeft { get; set; } = 7.2f;
    public float MarginRight { get; set; } = 7.2f;
    public float MarginTop { get; set; } = 3.6f;
}
public class ShapeRangeClass : ShapeRange
{
    public MsoTriState LockAspectRatio { get; set; } = MsoTriState.msoFalse;
    public LineFormat Line { get; } = new TriStateClass();
    public FillFormat Fill { get; } = new TriStateClass();
    public TextFrame TextFrame { get; } = new TextFrameClass();
}

public class GraphicClass : Graphic { public string Filename { get; set; } = ""; }

public class PageSetupClass : PageSetup
{
    public double TopMargin { get; set; } = 54;
    public double BottomMargin { get; set; } = 54;
    public double LeftMargin { get; set; } = 50.4;
    public double RightMargin { get; set; } = 50.4;
    public bool BlackAndWhite { get; set; }
    public XlPaperSize PaperSize { get; set; } = XlPaperSize.xlPaperLetter;
    public XlPageOrientation Orientation { get; set; } = XlPageOrientation.xlPortrait;
    public bool CenterHorizontally { get; set; }
    public bool CenterVertically { get; set; }
    public bool PrintGridlines { get; set; }
    public dynamic Zoom { get; set; } = 100;
    public dynamic FitToPagesTall { get; set; } = 1;
    public dynamic FitToPagesWide { get; set; } = 1;
    public string CenterHeader { get; set; } = "";
    public Graphic CenterHeaderPicture { get; private set; } = new GraphicClass();
    internal PageSetupClass Clone() { var p = (PageSetupClass)MemberwiseClone(); p.CenterHeaderPicture = new GraphicClass { Filename = CenterHeaderPicture.Filename }; return p; }
    public override string ToString() =>
        $"{Orientation}, {PaperSize}, zoom {(Zoom is bool ? "off" : Zoom?.ToString())}, fit {FitToPagesWide}x{FitToPagesTall}, margins {LeftMargin}/{TopMargin}/{RightMargin}/{BottomMargin}";
}

// no pagination here: page breaks are always empty
public class PageBreaksClass : HPageBreaks, VPageBreaks
{
    /// <summary>
    /// Excel counts the breaks it computed or that were set on the sheet.
    /// </summary>
    public int Count => 0;
    public IEnumerator GetEnumerator() => Enumerable.Empty<object>().GetEnumerator();
}
