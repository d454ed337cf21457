// Stand-in for the server's stored ZTX template files: turns a readable template description
// (templates/<TemplateId>.xml, see PUMP.xml) into a macro-enabled workbook (.xlsm, SpreadsheetML written with
// DocumentFormat.OpenXml): sheets, cells, formulas, merges, sheet-scoped Field<id> names, list validations, column widths,
// row heights, worksheet custom properties (one UTF-16LE customProperty part each) and custom document properties.
// Also draws the bitmaps of bitmaps.xml as 24-bit BMP files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Op = DocumentFormat.OpenXml.CustomProperties;
using Vt = DocumentFormat.OpenXml.VariantTypes;

namespace AZServer
{
    public static class TemplateWriter
    {
        private const string CustomPropertyType = "application/vnd.openxmlformats-officedocument.spreadsheetml.customProperty";

        /// <summary>The .xlsm bytes of a template description; checkNumber overrides its CheckNumber when given.</summary>
        public static byte[] Build(XElement t, string checkNumber)
        {
            string a(XElement e, string n) => Store.A(e, n);
            using (MemoryStream ms = new MemoryStream())
            {
                using (SpreadsheetDocument doc = SpreadsheetDocument.Create(ms, SpreadsheetDocumentType.MacroEnabledWorkbook))
                {
                    WorkbookPart wbp = doc.AddWorkbookPart();
                    wbp.Workbook = new Workbook();
                    wbp.Workbook.AppendChild(new BookViews(new WorkbookView()));
                    Sheets sheets = wbp.Workbook.AppendChild(new Sheets());
                    WorkbookStylesPart stp = wbp.AddNewPart<WorkbookStylesPart>();
                    stp.Stylesheet = Styles();
                    SharedStringTablePart ssp = wbp.AddNewPart<SharedStringTablePart>();
                    ssp.SharedStringTable = new SharedStringTable();
                    Dictionary<string, int> strings = new Dictionary<string, int>();
                    DefinedNames names = new DefinedNames();

                    uint sheetIndex = 0;
                    foreach (XElement sh in t.Elements("Sheet"))
                    {
                        string sheetName = a(sh, "Name");
                        WorksheetPart wsp = wbp.AddNewPart<WorksheetPart>();
                        Worksheet ws = new Worksheet();
                        ws.AddNamespaceDeclaration("r", "http://schemas.openxmlformats.org/officeDocument/2006/relationships");
                        int zoom = Store.I(sh, "Zoom") > 0 ? Store.I(sh, "Zoom") : 100;
                        ws.Append(new SheetViews(new SheetView { WorkbookViewId = 0, ZoomScale = (uint)zoom, TabSelected = sheetIndex == 0 }));
                        ws.Append(new SheetFormatProperties { DefaultRowHeight = 15 });
                        var cols = sh.Elements("Column").ToList();
                        if (cols.Count > 0)
                            ws.Append(new Columns(cols.Select(c => new Column
                            {
                                Min = (uint)Store.I(c, "From"), Max = (uint)Math.Max(Store.I(c, "From"), Store.I(c, "To")),
                                Width = Store.D(a(c, "Width")), CustomWidth = true
                            })));

                        // cells: labels, numbers, formulas; field cells get the underlined style
                        SortedDictionary<int, SortedDictionary<int, Cell>> grid = new SortedDictionary<int, SortedDictionary<int, Cell>>();
                        Func<int, int, Cell> cellAt = (r, c) =>
                        {
                            SortedDictionary<int, Cell> row;
                            if (!grid.TryGetValue(r, out row)) grid[r] = row = new SortedDictionary<int, Cell>();
                            Cell cell;
                            if (!row.TryGetValue(c, out cell)) row[c] = cell = new Cell { CellReference = Ref(c, r) };
                            return cell;
                        };
                        foreach (XElement f in sh.Elements("Field"))
                        {
                            int c1, r1, c2, r2; Area(a(f, "Ref"), out c1, out r1, out c2, out r2);
                            for (int r = r1; r <= r2; r++) for (int c = c1; c <= c2; c++) cellAt(r, c).StyleIndex = 1;
                        }
                        // field and named cells (units, qualifier values) are unlocked: the sheet is protected
                        foreach (XElement nm in sh.Elements("Name"))
                        {
                            int c1, r1, c2, r2; Area(a(nm, "Ref"), out c1, out r1, out c2, out r2);
                            for (int r = r1; r <= r2; r++) for (int c = c1; c <= c2; c++) if (cellAt(r, c).StyleIndex == null) cellAt(r, c).StyleIndex = 3;
                        }
                        foreach (XElement ce in sh.Elements("Cell"))
                        {
                            int c1, r1, c2, r2; Area(a(ce, "Ref"), out c1, out r1, out c2, out r2);
                            Cell cell = cellAt(r1, c1);
                            if (ce.Attribute("Formula") != null) cell.CellFormula = new CellFormula(a(ce, "Formula"));
                            else if (ce.Attribute("Number") != null) cell.CellValue = new CellValue(a(ce, "Number"));
                            else
                            {
                                string s = a(ce, "Text");
                                int si;
                                if (!strings.TryGetValue(s, out si))
                                {
                                    si = strings[s] = strings.Count;
                                    ssp.SharedStringTable.AppendChild(new SharedStringItem(new Text(s) { Space = SpaceProcessingModeValues.Preserve }));
                                }
                                cell.CellValue = new CellValue(si.ToString());
                                cell.DataType = CellValues.SharedString;
                            }
                            if (a(ce, "Bold") == "1" || r1 == 1 && c1 == 1) cell.StyleIndex = 2;
                        }
                        SheetData data = new SheetData();
                        HashSet<int> rowsDone = new HashSet<int>();
                        var heights = sh.Elements("Row").ToDictionary(r => Store.I(r, "Index"), r => Store.D(a(r, "Height")));
                        foreach (int r in grid.Keys.Union(heights.Keys).OrderBy(x => x))
                        {
                            Row row = new Row { RowIndex = (uint)r };
                            double h;
                            if (heights.TryGetValue(r, out h)) { row.Height = h; row.CustomHeight = true; }
                            SortedDictionary<int, Cell> cells;
                            if (grid.TryGetValue(r, out cells)) foreach (Cell c in cells.Values) row.Append(c);
                            data.Append(row);
                        }
                        ws.Append(data);

                        var merges = sh.Elements("Merge").Select(m => a(m, "Ref"))
                            .Concat(sh.Elements("Field").Select(f => a(f, "Ref")).Where(r => r.Contains(":"))).ToList();
                        if (merges.Count > 0) ws.Append(new MergeCells(merges.Select(m => new MergeCell { Reference = m })));

                        var vals = sh.Elements("Validation").ToList();
                        if (vals.Count > 0)
                            ws.Append(new DataValidations(vals.Select(v => new DataValidation(new Formula1("\"" + a(v, "List") + "\""))
                            {
                                Type = DataValidationValues.List, AllowBlank = true, ShowErrorMessage = true,
                                SequenceOfReferences = new ListValue<StringValue> { InnerText = a(v, "Ref") }
                            })) { Count = (uint)vals.Count });

                        ws.Append(new PageMargins { Left = 0.7, Right = 0.7, Top = 0.75, Bottom = 0.75, Header = 0.3, Footer = 0.3 });
                        ws.Append(new PageSetup { PaperSize = 9, Scale = (uint)zoom, Orientation = OrientationValues.Portrait });

                        // worksheet custom properties: TemplatePageId first, then the described ones, in order
                        var props = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("TemplatePageId", sheetName + "!!" + sheetIndex) };
                        props.AddRange(sh.Elements("Property").Select(p => new KeyValuePair<string, string>(a(p, "Name"), a(p, "Value"))));
                        CustomProperties cps = new CustomProperties();
                        int n = 0;
                        foreach (var p in props)
                        {
                            string rid = "rIdCp" + (++n);
                            CustomPropertyPart cpp = wsp.AddCustomPropertyPart(CustomPropertyType, rid);
                            using (Stream s = cpp.GetStream(FileMode.Create)) { byte[] b = Encoding.Unicode.GetBytes(p.Value); s.Write(b, 0, b.Length); }
                            cps.Append(new CustomProperty { Name = p.Key, Id = rid });
                        }
                        ws.Append(cps);
                        wsp.Worksheet = ws;

                        string sheetRid = wbp.GetIdOfPart(wsp);
                        sheets.Append(new Sheet { Name = sheetName, SheetId = sheetIndex + 1, Id = sheetRid });
                        string quoted = "'" + sheetName.Replace("'", "''") + "'!";
                        foreach (XElement f in sh.Elements("Field"))
                            names.Append(new DefinedName(quoted + Abs(a(f, "Ref"))) { Name = "Field" + a(f, "Id"), LocalSheetId = sheetIndex });
                        foreach (XElement nm in sh.Elements("Name"))
                            names.Append(new DefinedName(quoted + Abs(a(nm, "Ref"))) { Name = a(nm, "Name"), LocalSheetId = sheetIndex });
                        sheetIndex++;
                    }
                    ssp.SharedStringTable.Count = ssp.SharedStringTable.UniqueCount = (uint)strings.Count;
                    if (names.HasChildren) wbp.Workbook.Append(names);
                    wbp.Workbook.Append(new CalculationProperties { FullCalculationOnLoad = true });

                    // custom document properties
                    CustomFilePropertiesPart cfp = doc.AddCustomFilePropertiesPart();
                    cfp.Properties = new Op.Properties();
                    var docProps = new List<KeyValuePair<string, string>> {
                        new KeyValuePair<string, string>("TempIDAndCheckNum", a(t, "TemplateId") + ":" + (string.IsNullOrEmpty(checkNumber) ? a(t, "CheckNumber") : checkNumber)) };
                    docProps.AddRange(t.Elements("DocProperty").Select(p => new KeyValuePair<string, string>(a(p, "Name"), a(p, "Value"))));
                    int pid = 2;
                    foreach (var p in docProps)
                        cfp.Properties.Append(new Op.CustomDocumentProperty(new Vt.VTLPWSTR(p.Value))
                        { FormatId = "{D5CDD505-2E9C-101B-9397-08002B2CF9AE}", PropertyId = pid++, Name = p.Key });
                    wbp.Workbook.Save();
                }
                return ms.ToArray();
            }
        }

        private static Stylesheet Styles()
        {
            return new Stylesheet(
                new Fonts(new Font(new FontSize { Val = 10 }, new FontName { Val = "Arial" }),
                          new Font(new Bold(), new FontSize { Val = 12 }, new FontName { Val = "Arial" })) { Count = 2 },
                new Fills(new Fill(new PatternFill { PatternType = PatternValues.None }),
                          new Fill(new PatternFill { PatternType = PatternValues.Gray125 })) { Count = 2 },
                new Borders(new Border(new LeftBorder(), new RightBorder(), new TopBorder(), new BottomBorder(), new DiagonalBorder()),
                            new Border(new LeftBorder(), new RightBorder(), new TopBorder(),
                                       new BottomBorder { Style = BorderStyleValues.Thin }, new DiagonalBorder())) { Count = 2 },
                new CellStyleFormats(new CellFormat { FontId = 0, FillId = 0, BorderId = 0 }) { Count = 1 },
                new CellFormats(new CellFormat { FontId = 0, FillId = 0, BorderId = 0, FormatId = 0 },
                                new CellFormat(new Protection { Locked = false }) { FontId = 0, FillId = 0, BorderId = 1, FormatId = 0, ApplyBorder = true, ApplyProtection = true },
                                new CellFormat { FontId = 1, FillId = 0, BorderId = 0, FormatId = 0, ApplyFont = true },
                                new CellFormat(new Protection { Locked = false }) { FontId = 0, FillId = 0, BorderId = 0, FormatId = 0, ApplyProtection = true }) { Count = 4 },
                new CellStyles(new CellStyle { Name = "Normal", FormatId = 0, BuiltinId = 0 }) { Count = 1 });
        }

        // ---- A1 references ----
        public static string Col(int c) { string s = ""; while (c > 0) { s = (char)('A' + (c - 1) % 26) + s; c = (c - 1) / 26; } return s; }
        public static string Ref(int c, int r) { return Col(c) + r; }

        public static void Cell(string a1, out int col, out int row)
        {
            a1 = a1.Replace("$", "").Trim().ToUpperInvariant();
            int i = 0; col = 0;
            while (i < a1.Length && char.IsLetter(a1[i])) col = col * 26 + (a1[i++] - 'A' + 1);
            row = int.Parse(a1.Substring(i));
        }

        public static void Area(string a1, out int c1, out int r1, out int c2, out int r2)
        {
            string[] p = a1.Split(':');
            Cell(p[0], out c1, out r1);
            if (p.Length > 1) Cell(p[1], out c2, out r2); else { c2 = c1; r2 = r1; }
        }

        private static string Abs(string a1)
        {
            return string.Join(":", a1.Split(':').Select(x => { int c, r; Cell(x, out c, out r); return "$" + Col(c) + "$" + r; }));
        }

        // ---- bitmaps ----
        /// <summary>A 24-bit BMP: a filled rectangle with a one-pixel border, from a Bitmap description of bitmaps.xml.</summary>
        public static byte[] Bitmap(XElement b)
        {
            int w = Math.Max(1, Store.I(b, "Width")), h = Math.Max(1, Store.I(b, "Height"));
            byte[] fill = Rgb(Store.A(b, "Color")), border = Rgb(Store.A(b, "Border") == "" ? Store.A(b, "Color") : Store.A(b, "Border"));
            int stride = (w * 3 + 3) & ~3, size = 54 + stride * h;
            byte[] bmp = new byte[size];
            Action<int, int> put32 = (o, v) => { bmp[o] = (byte)v; bmp[o + 1] = (byte)(v >> 8); bmp[o + 2] = (byte)(v >> 16); bmp[o + 3] = (byte)(v >> 24); };
            bmp[0] = (byte)'B'; bmp[1] = (byte)'M'; put32(2, size); put32(10, 54); put32(14, 40); put32(18, w); put32(22, h);
            bmp[26] = 1; bmp[28] = 24; put32(34, stride * h); put32(38, 2835); put32(42, 2835);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    byte[] c = (x == 0 || y == 0 || x == w - 1 || y == h - 1) ? border : fill;
                    int o = 54 + y * stride + x * 3;
                    bmp[o] = c[2]; bmp[o + 1] = c[1]; bmp[o + 2] = c[0];
                }
            return bmp;
        }

        private static byte[] Rgb(string s)
        {
            byte[] c = new byte[3];
            string[] p = s.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < 3 && i < p.Length; i++) byte.TryParse(p[i], out c[i]);
            return c;
        }
    }
}
