// Stand-in for Excel's workbook file reader and writer (.xlsx/.xlsm SpreadsheetML, through DocumentFormat.OpenXml): Excel cannot be had here.
// Sheets and their order, cell values and formulas, merges, defined names, row heights, column widths, list validations,
// worksheet custom properties (customPr parts, UTF-16LE text) and custom document properties (docProps/custom.xml).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.VariantTypes;
using S = DocumentFormat.OpenXml.Spreadsheet;
using CP = DocumentFormat.OpenXml.CustomProperties;

namespace Microsoft.Office.Interop.Excel;
internal static class XlFile
{
    const string CustomPropertyType = "application/vnd.openxmlformats-officedocument.spreadsheetml.customProperty";
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    // reading
    public static void Load(WorkbookClass wb, string path)
    {
        byte[] bytes;
        try { bytes = File.ReadAllBytes(path); }
        catch (Exception e) { throw Xl.Err("'" + path + "' could not be found or opened. " + e.Message); }
        // Only zip packages are accepted here, whereas Excel also opens .xls, CSV and other
        // formats.
        if (bytes.Length < 4 || bytes[0] != (byte)'P' || bytes[1] != (byte)'K')
            throw Xl.Err("Excel cannot open the file '" + Path.GetFileName(path) + "' because the file format or file extension is not valid.");
        try
        {
            using (var ms = new MemoryStream(bytes))
            using (var doc = SpreadsheetDocument.Open(ms, false)) Read(doc, wb);
        }
        catch (COMException) { throw; }
        catch (Exception e) { throw Xl.Err("Excel cannot open the file '" + Path.GetFileName(path) + "': " + e.Message); }
        if (wb.m_sheets.Count == 0) throw Xl.Err("The file '" + Path.GetFileName(path) + "' holds no worksheet.");
    }

    static void Read(SpreadsheetDocument doc, WorkbookClass wb)
    {
        var wbp = doc.WorkbookPart ?? throw Xl.Err("no workbook part");
        var sst = wbp.SharedStringTablePart?.SharedStringTable?.Elements<S.SharedStringItem>().Select(ItemText).ToList() ?? new List<string>();
        var bySheetIndex = new List<WorksheetClass>();
        foreach (var sh in wbp.Workbook.Sheets?.Elements<S.Sheet>() ?? Enumerable.Empty<S.Sheet>())
        {
            var wsp = sh.Id?.Value == null ? null : wbp.GetPartById(sh.Id.Value) as WorksheetPart;
            if (wsp == null) { bySheetIndex.Add(null); continue; }   // chart sheets and the like are not kept
            var ws = new WorksheetClass(wb, sh.Name?.Value ?? "Sheet" + (bySheetIndex.Count + 1));
            if (sh.State?.Value == S.SheetStateValues.Hidden) ws.Visible = (XlSheetVisibility)0;
            else if (sh.State?.Value == S.SheetStateValues.VeryHidden) ws.Visible = XlSheetVisibility.xlSheetVeryHidden;
            ReadSheet(wsp, ws, sst, Unlocked(doc));
            wb.m_sheets.Add(ws);
            bySheetIndex.Add(ws);
        }
        wb.SheetCounter = wb.m_sheets.Count;
        int active = (int)(wbp.Workbook.BookViews?.Elements<S.WorkbookView>().FirstOrDefault()?.ActiveTab?.Value ?? 0);
        wb.ActiveSheetObj = active < bySheetIndex.Count ? bySheetIndex[active] : null;

        foreach (var dn in wbp.Workbook.DefinedNames?.Elements<S.DefinedName>() ?? Enumerable.Empty<S.DefinedName>())
        {
            var n = new XlName { Name = dn.Name?.Value, Raw = dn.Text };
            if (n.Name == null) continue;
            if (dn.LocalSheetId != null)
            {
                int i = (int)dn.LocalSheetId.Value;
                if (i >= bySheetIndex.Count || bySheetIndex[i] == null) continue;
                n.Local = bySheetIndex[i];
            }
            Xl.SplitRef(dn.Text ?? "", out string sheet, out string area);
            var a = area.Contains(",") ? null : Xl.ParseArea(area);
            var ws = sheet == null ? n.Local : wb.m_sheets.FirstOrDefault(s => string.Equals(s.Name, sheet, StringComparison.OrdinalIgnoreCase));
            if (a != null && ws != null) { n.Sheet = ws; n.A = a; n.Raw = null; }
            wb.Names.Add(n);
        }

        foreach (var p in doc.CustomFilePropertiesPart?.Properties?.Elements<CP.CustomDocumentProperty>() ?? Enumerable.Empty<CP.CustomDocumentProperty>())
        {
            // Only booleans keep their type; numbers and dates are read as text, and Save writes
            // every non-boolean as text, unlike Excel, which keeps each property's type.
            object val = p.FirstChild is VTBool b ? (object)(b.InnerText == "true") : p.FirstChild?.InnerText ?? "";
            if (p.Name?.Value != null && !wb.DocProps.m_list.Any(x => x.Name == p.Name.Value))
                wb.DocProps.m_list.Add(new Microsoft.Office.Core.DocumentPropertyClass(wb.DocProps) { Name = p.Name.Value, Value = val });
        }
    }

    static string ItemText(S.SharedStringItem i) =>
        i.Text != null ? i.Text.Text : string.Concat(i.Elements<S.Run>().Select(r => r.Text?.Text));

    // the cell formats that unlock their cells
    static HashSet<uint> Unlocked(SpreadsheetDocument doc)
    {
        var formats = doc.WorkbookPart.WorkbookStylesPart?.Stylesheet?.CellFormats?.Elements<S.CellFormat>().ToList() ?? new List<S.CellFormat>();
        return new HashSet<uint>(Enumerable.Range(0, formats.Count).Where(i => formats[i].Protection?.Locked?.Value == false).Select(i => (uint)i));
    }

    static void ReadSheet(WorksheetPart wsp, WorksheetClass ws, List<string> sst, HashSet<uint> unlocked)
    {
        var x = wsp.Worksheet;
        var fmt = x.GetFirstChild<S.SheetFormatProperties>();
        if (fmt?.DefaultRowHeight != null) ws.StdHeight = fmt.DefaultRowHeight.Value;
        if (fmt?.DefaultColumnWidth != null) ws.StdWidth = fmt.DefaultColumnWidth.Value;
        else if (fmt?.BaseColumnWidth != null) ws.StdWidth = fmt.BaseColumnWidth.Value + 0.43;
        foreach (var col in x.Elements<S.Columns>().SelectMany(c => c.Elements<S.Column>()))
        {
            if (col.Width == null || col.Min == null) continue;
            // This assumes a maximum digit width of 7 pixels and 5 pixels of padding whatever the
            // workbook's font, whereas Excel measures its default font. For example, a stored
            // width of 9.14 becomes round((63.98 - 5) / 7, 2) = 8.43 characters.
            double chars = Math.Round((col.Width.Value * 7 - 5) / 7, 2);
            for (uint c = col.Min.Value; c <= Math.Min(col.Max?.Value ?? col.Min.Value, (uint)Xl.MAXC); c++) ws.ColW[(int)c] = chars;
        }
        var shared = new Dictionary<uint, Tuple<string, int, int>>();
        int rowNo = 0;
        foreach (var row in x.GetFirstChild<S.SheetData>()?.Elements<S.Row>() ?? Enumerable.Empty<S.Row>())
        {
            rowNo = (int)(row.RowIndex?.Value ?? (uint)(rowNo + 1));
            if (row.Height != null && row.CustomHeight?.Value == true) ws.RowH[rowNo] = row.Height.Value;
            int colNo = 0;
            foreach (var cell in row.Elements<S.Cell>())
            {
                if (cell.CellReference?.Value != null) { var a = Xl.ParseArea(cell.CellReference.Value); rowNo = a[0]; colNo = a[1]; } else colNo++;
                var xc = new XlCell();
                string text = cell.CellValue?.Text;
                var t = cell.DataType?.Value;
                if (t == S.CellValues.SharedString) xc.Value = text == null ? null : sst[int.Parse(text, Inv)];
                else if (t == S.CellValues.InlineString) xc.Value = cell.InlineString?.Text?.Text ?? string.Concat(cell.InlineString?.Elements<S.Run>().Select(r => r.Text?.Text) ?? new string[0]);
                else if (t == S.CellValues.Boolean) xc.Value = text == null ? null : (object)(text == "1" || text == "true");
                else if (t == S.CellValues.String || t == S.CellValues.Error) xc.Value = text;
                else if (t == S.CellValues.Date) xc.Value = text == null ? null : (object)DateTime.Parse(text, Inv).ToOADate();
                else if (text != null) xc.Value = double.TryParse(text, NumberStyles.Float, Inv, out double d) ? (object)d : text;
                var f = cell.CellFormula;
                if (f != null)
                {
                    string ft = f.Text;
                    if (f.FormulaType?.Value == S.CellFormulaValues.Shared && f.SharedIndex != null)
                    {
                        uint si = f.SharedIndex.Value;
                        if (!string.IsNullOrEmpty(ft)) shared[si] = Tuple.Create(ft, rowNo, colNo);
                        else if (shared.TryGetValue(si, out var m)) ft = Xl.ShiftFormula(m.Item1, rowNo - m.Item2, colNo - m.Item3);
                    }
                    if (!string.IsNullOrEmpty(ft)) xc.Formula = "=" + ft;
                }
                if (xc.Value is string s && s.Length == 0 && xc.Formula == null) xc.Value = null;
                if (cell.StyleIndex != null && unlocked.Contains(cell.StyleIndex.Value)) xc.Fmt = new Dictionary<string, object> { ["Locked"] = false };
                if (!xc.IsEmpty) ws.Put(rowNo, colNo, xc);
            }
        }
        foreach (var m in x.Elements<S.MergeCells>().SelectMany(e => e.Elements<S.MergeCell>()))
        {
            var a = m.Reference?.Value == null ? null : Xl.ParseArea(m.Reference.Value);
            if (a != null) ws.Merges.Add(a);
        }
        foreach (var dv in x.Elements<S.DataValidations>().SelectMany(e => e.Elements<S.DataValidation>()))
        {
            // Only list validations are kept, and any range of more than 100000 cells gets none,
            // whereas Excel keeps every validation type on every range.
            if (dv.Type?.Value != S.DataValidationValues.List || dv.SequenceOfReferences == null) continue;
            string f1 = dv.Formula1?.Text ?? "";
            var v = new XlValidation
            {
                Formula1 = f1.StartsWith("\"") && f1.EndsWith("\"") && f1.Length >= 2 ? f1.Substring(1, f1.Length - 2).Replace("\"\"", "\"") : "=" + f1,
                ErrorMessage = dv.Error?.Value ?? "", InCellDropdown = dv.ShowDropDown?.Value != true,
            };
            foreach (var part in dv.SequenceOfReferences.Items)
            {
                var a = Xl.ParseArea(part.Value ?? "");
                if (a == null || (long)(a[2] - a[0] + 1) * (a[3] - a[1] + 1) > 100000) continue;
                for (int r = a[0]; r <= a[2]; r++) for (int c = a[1]; c <= a[3]; c++) ws.Make(r, c).Val = v.Clone();
            }
        }
        var prot = x.GetFirstChild<S.SheetProtection>();
        // The stored password hash is dropped, so the sheet reopens protected with an empty
        // password and is saved without one. Excel keeps the hash and asks for the password to
        // unprotect the sheet.
        if (prot?.Sheet?.Value == true) { ws.ProtectContents = true; ws.Password = ""; }
        foreach (var cp in x.Elements<S.CustomProperties>().SelectMany(e => e.Elements<S.CustomProperty>()))
        {
            string val = "";
            if (cp.Id?.Value != null && wsp.GetPartById(cp.Id.Value) is OpenXmlPart part)
                using (var st = part.GetStream()) using (var ms = new MemoryStream()) { st.CopyTo(ms); val = Utf16(ms.ToArray()); }
            ws.Props.m_list.Add(new CustomPropertyClass(ws.Props, cp.Name?.Value ?? "", val));
        }
    }

    static string Utf16(byte[] b)
    {
        int start = b.Length >= 2 && b[0] == 0xFF && b[1] == 0xFE ? 2 : 0;
        return Encoding.Unicode.GetString(b, start, (b.Length - start) & ~1).TrimEnd('\0');
    }

    // writing
    public static void Save(WorkbookClass wb, string path, bool macro)
    {
        byte[] bytes;
        using (var ms = new MemoryStream())
        {
            using (var doc = SpreadsheetDocument.Create(ms, macro ? SpreadsheetDocumentType.MacroEnabledWorkbook : SpreadsheetDocumentType.Workbook)) Write(doc, wb);
            bytes = ms.ToArray();
        }
        try { File.WriteAllBytes(path, bytes); }
        catch (Exception e) { throw Xl.Err("Cannot access '" + path + "'. " + e.Message); }
    }

    static void Write(SpreadsheetDocument doc, WorkbookClass wb)
    {
        var wbp = doc.AddWorkbookPart();
        wbp.Workbook = new S.Workbook();
        var styles = wbp.AddNewPart<WorkbookStylesPart>();
        // The stylesheet is minimal: apart from the text number format (style 1, written for "@"),
        // no cell formatting is saved. Fonts, fills, borders and the unlocked flag read at load
        // time are all lost, unlike in Excel.
        styles.Stylesheet = new S.Stylesheet(
            new S.Fonts(new S.Font(new S.FontSize { Val = 11 }, new S.FontName { Val = "Calibri" })) { Count = 1 },
            new S.Fills(new S.Fill(new S.PatternFill { PatternType = S.PatternValues.None }), new S.Fill(new S.PatternFill { PatternType = S.PatternValues.Gray125 })) { Count = 2 },
            new S.Borders(new S.Border(new S.LeftBorder(), new S.RightBorder(), new S.TopBorder(), new S.BottomBorder(), new S.DiagonalBorder())) { Count = 1 },
            new S.CellStyleFormats(new S.CellFormat { NumberFormatId = 0, FontId = 0, FillId = 0, BorderId = 0 }) { Count = 1 },
            new S.CellFormats(new S.CellFormat { NumberFormatId = 0, FontId = 0, FillId = 0, BorderId = 0, FormatId = 0 },
                new S.CellFormat { NumberFormatId = 49, FontId = 0, FillId = 0, BorderId = 0, FormatId = 0, ApplyNumberFormat = true }) { Count = 2 },
            new S.CellStyles(new S.CellStyle { Name = "Normal", FormatId = 0, BuiltinId = 0 }) { Count = 1 });
        int activeTab = Math.Max(0, wb.m_sheets.IndexOf(wb.ActiveSheetObj));
        wbp.Workbook.Append(new S.BookViews(new S.WorkbookView { ActiveTab = (uint)activeTab }));
        var sheets = new S.Sheets();
        uint id = 1;
        foreach (var ws in wb.m_sheets)
        {
            var wsp = wbp.AddNewPart<WorksheetPart>();
            wsp.Worksheet = SheetXml(ws, wsp, ws == wb.ActiveSheetObj);
            var sh = new S.Sheet { Name = ws.Name, SheetId = id++, Id = wbp.GetIdOfPart(wsp) };
            if (ws.Visible == XlSheetVisibility.xlSheetVeryHidden) sh.State = S.SheetStateValues.VeryHidden;
            else if (ws.Visible != XlSheetVisibility.xlSheetVisible) sh.State = S.SheetStateValues.Hidden;
            sheets.Append(sh);
        }
        wbp.Workbook.Append(sheets);
        var names = new S.DefinedNames();
        foreach (var n in wb.Names)
        {
            if (n.Local != null && !wb.m_sheets.Contains(n.Local)) continue;
            string text = n.A != null && n.Sheet != null && wb.m_sheets.Contains(n.Sheet) ? Xl.QuoteSheet(n.Sheet.Name) + "!" + Xl.A1(n.A) : n.Raw;
            if (string.IsNullOrEmpty(text)) continue;
            var dn = new S.DefinedName { Name = n.Name, Text = text };
            if (n.Local != null) dn.LocalSheetId = (uint)wb.m_sheets.IndexOf(n.Local);
            names.Append(dn);
        }
        if (names.HasChildren) wbp.Workbook.Append(names);

        if (wb.DocProps.Count > 0)
        {
            var cpp = doc.AddCustomFilePropertiesPart();
            cpp.Properties = new CP.Properties();
            int pid = 2;
            foreach (var p in wb.DocProps.m_list)
            {
                OpenXmlElement ve = p.Value is bool b ? new VTBool(b ? "true" : "false") : (OpenXmlElement)new VTLPWSTR(Convert.ToString(p.Value, Inv) ?? "");
                cpp.Properties.Append(new CP.CustomDocumentProperty(ve) { FormatId = "{D5CDD505-2E9C-101B-9397-08002B2CF9AE}", PropertyId = pid++, Name = p.Name });
            }
        }
    }

    static S.Worksheet SheetXml(WorksheetClass ws, WorksheetPart wsp, bool active)
    {
        var x = new S.Worksheet();
        x.Append(new S.SheetViews(new S.SheetView { WorkbookViewId = 0, TabSelected = active ? true : (bool?)null }));
        x.Append(new S.SheetFormatProperties { DefaultRowHeight = ws.StdHeight, DefaultColumnWidth = ws.StdWidth });
        if (ws.ColW.Count > 0)
            x.Append(new S.Columns(ws.ColW.OrderBy(kv => kv.Key).Select(kv => new S.Column
            {
                Min = (uint)kv.Key, Max = (uint)kv.Key, CustomWidth = true,
                Width = kv.Value <= 0 ? 0 : Math.Truncate((kv.Value * 7 + 5) / 7 * 256) / 256, Hidden = kv.Value <= 0 ? true : (bool?)null,
            })));
        var data = new S.SheetData();
        var rows = ws.Grid.Where(kv => kv.Value.Value != null || kv.Value.Formula != null)
            .GroupBy(kv => Xl.KR(kv.Key)).ToDictionary(g => g.Key, g => g.OrderBy(kv => Xl.KC(kv.Key)).ToList());
        foreach (int r in rows.Keys.Union(ws.RowH.Keys).OrderBy(k => k))
        {
            var row = new S.Row { RowIndex = (uint)r };
            if (ws.RowH.TryGetValue(r, out double h)) { row.Height = h; row.CustomHeight = true; if (h <= 0) row.Hidden = true; }
            if (rows.TryGetValue(r, out var cells))
                foreach (var kv in cells) row.Append(CellXml(Xl.ColName(Xl.KC(kv.Key)) + r, kv.Value));
            data.Append(row);
        }
        x.Append(data);
        if (ws.ProtectContents) x.Append(new S.SheetProtection { Sheet = true, Objects = ws.ProtectDrawingObjects, Scenarios = true });
        if (ws.Merges.Count > 0)
            x.Append(new S.MergeCells(ws.Merges.Select(m => new S.MergeCell { Reference = Xl.A1(m, false, false) })) { Count = (uint)ws.Merges.Count });
        var groups = ws.Grid.Where(kv => kv.Value.Val != null && kv.Value.Val.Type == 3).GroupBy(kv => kv.Value.Val.Key).ToList();
        if (groups.Count > 0)
        {
            var dvs = new S.DataValidations { Count = (uint)groups.Count };
            foreach (var g in groups)
            {
                var v = g.First().Value.Val;
                string f1 = v.Formula1.StartsWith("=") ? v.Formula1.Substring(1) : "\"" + v.Formula1.Replace("\"", "\"\"") + "\"";
                var dv = new S.DataValidation
                {
                    Type = S.DataValidationValues.List, AllowBlank = true, ShowErrorMessage = true, ShowDropDown = v.InCellDropdown ? (bool?)null : true,
                    SequenceOfReferences = new ListValue<StringValue> { InnerText = string.Join(" ", g.OrderBy(kv => kv.Key).Select(kv => Xl.ColName(Xl.KC(kv.Key)) + Xl.KR(kv.Key))) },
                };
                if (v.ErrorMessage != "") dv.Error = v.ErrorMessage;
                dv.Append(new S.Formula1(f1));
                dvs.Append(dv);
            }
            x.Append(dvs);
        }
        // The margins are always these fixed values, and the sheet's own page setup is not
        // written, whereas Excel saves the margins that each sheet has.
        x.Append(new S.PageMargins { Left = 0.7, Right = 0.7, Top = 0.75, Bottom = 0.75, Header = 0.3, Footer = 0.3 });
        if (ws.Props.Count > 0)
        {
            var cps = new S.CustomProperties();
            int i = 1;
            foreach (var p in ws.Props.m_list)
            {
                var part = wsp.AddNewPart<CustomPropertyPart>(CustomPropertyType, "rIdCp" + i++);
                using (var ms = new MemoryStream(Encoding.Unicode.GetBytes(Convert.ToString(p.Value, Inv) ?? ""))) part.FeedData(ms);
                cps.Append(new S.CustomProperty { Name = p.Name, Id = wsp.GetIdOfPart(part) });
            }
            x.Append(cps);
        }
        return x;
    }

    static S.Cell CellXml(string reference, XlCell c)
    {
        var cell = new S.Cell { CellReference = reference };
        object v = c.Value;
        if (c.Fmt != null && c.Fmt.TryGetValue("NumberFormat", out var nf) && "@".Equals(nf)) cell.StyleIndex = 1;
        if (c.Formula != null)
        {
            cell.CellFormula = new S.CellFormula(c.Formula.Substring(1));
            if (v is double d) cell.CellValue = new S.CellValue(d.ToString("R", Inv));
            else if (v is bool b) { cell.DataType = S.CellValues.Boolean; cell.CellValue = new S.CellValue(b ? "1" : "0"); }
            else if (v != null) { cell.DataType = S.CellValues.String; cell.CellValue = new S.CellValue(v.ToString()); }
            return cell;
        }
        if (v is double d2) cell.CellValue = new S.CellValue(d2.ToString("R", Inv));
        else if (v is bool b2) { cell.DataType = S.CellValues.Boolean; cell.CellValue = new S.CellValue(b2 ? "1" : "0"); }
        else { cell.DataType = S.CellValues.InlineString; cell.InlineString = new S.InlineString(new S.Text(v.ToString()) { Space = SpaceProcessingModeValues.Preserve }); }
        return cell;
    }
}
