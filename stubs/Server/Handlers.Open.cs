// Stand-in for the data server's answers to opening a datasheet: configuration, open/compare/close document and page,
// template source and version, bitmaps, units, options and field formats.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace AZServer
{
    public static partial class Handlers
    {
        private static string A(XElement e, string n) { return Store.A(e, n); }

        [ServerMethod(Svc.T, "GetConfiguration")]
        static string GetConfiguration(Request r)
        {
            XElement c = r.Store.Workspace.Element("Configurations") ?? new XElement("Configurations");
            return Answer.Xml(new XElement(c));
        }

        /// <summary>The OpenDocument element of a revision: document attributes, its pages and all field nodes.</summary>
        public static XElement DocumentNode(XElement doc, XElement rev)
        {
            return new XElement("OpenDocument",
                new XAttribute("DocumentId", A(doc, "DocumentId")), new XAttribute("Name", A(doc, "Name")),
                new XAttribute("Title", A(doc, "Title")), new XAttribute("Status", A(rev, "Status")),
                new XAttribute("Type", A(doc, "Type")), new XAttribute("Scoped", A(doc, "Scoped")),
                new XAttribute("ShowClaimed", A(doc, "ShowClaimed")), new XAttribute("ReadOnly", A(doc, "ReadOnly")),
                new XAttribute("CurrentDimensionSet", A(doc, "DimensionSet")), new XAttribute("Revision", A(rev, "Revision")),
                rev.Elements().Select(e => new XElement(e)));
        }

        [ServerMethod(Svc.D, "OpenDocument")]
        static string OpenDocument(Request r)
        {
            XElement rev = r.NeedRev();
            r.Workspace.OpenDocuments.Add(A(r.Doc, "DocumentId") + ":" + A(rev, "Status"));
            return Answer.Xml(DocumentNode(r.Doc, rev));
        }

        [ServerMethod(Svc.D, "CloseDocument")]
        static string CloseDocument(Request r)
        {
            XElement rev = r.Rev ?? r.Store.WorkingRevision(r.Doc);   // a workflow step has just given it another status
            if (rev == null) return "";
            r.Workspace.OpenDocuments.Remove(A(r.Doc, "DocumentId") + ":" + A(rev, "Status"));
            DropTemporaryFilters(r, rev);
            r.Store.Save(r.Doc);
            return "";
        }

        static XElement PageNode(XElement page, IEnumerable<XElement> fields)
        {
            XElement rev = page.Parent;
            return new XElement("OpenPage", new XAttribute("PageId", A(page, "PageId")), new XAttribute("Name", A(page, "Name")),
                new XAttribute("DocumentId", A(rev.Parent, "DocumentId")), new XAttribute("Status", A(rev, "Status")), fields);
        }

        [ServerMethod(Svc.T, "OpenPage")]
        static string OpenPage(Request r)
        {
            XElement page = r.Store.Page(r.Raw);
            if (page == null) throw Answer.Error("There is no page " + r.Raw + ".");
            return Answer.Xml(PageNode(page, Store.Fields(page.Parent, A(page, "PageId")).Select(e => new XElement(e))));
        }

        /// <summary>The page of the datasheet, with State bit 256 on every field whose value differs from the compared
        /// datasheet's page of the same template page. The client sends Status = status + 1: the page is taken from the
        /// datasheet's revision of that status less one.</summary>
        [ServerMethod(Svc.T, "ComparePage")]
        static string ComparePage(Request r)
        {
            XElement page = PageOf(r.Store.Revision(r.Doc, (Store.I(r.Message, "Status") - 1).ToString()), r["PageId"]);
            if (page == null) throw Answer.Error("There is no page " + r["PageId"] + ".");
            XElement other = r.Store.Document(Store.I(r.Body, "CompareTargetId"));
            if (other == null) throw Answer.Error("There is no datasheet " + A(r.Body, "CompareTargetId") + ".");
            int cs = Store.I(r.Body, "CompareStatus");
            XElement orev = r.Store.Revision(other, cs > 0 ? cs.ToString() : "") ?? throw Request.NoRevision(other, cs);
            XElement opage = orev.Elements("Page").FirstOrDefault(p => A(p, "TemplateId") == A(page, "TemplateId") && A(p, "TemplatePageId") == A(page, "TemplatePageId"));
            var theirs = opage == null ? new List<XElement>() : Store.Fields(orev, A(opage, "PageId")).ToList();
            var fields = Store.Fields(page.Parent, A(page, "PageId")).Select(e =>
            {
                XElement f = new XElement(e);
                XElement o = theirs.FirstOrDefault(t => t.Name == e.Name && A(t, "FieldId") + A(t, "UnitId") + A(t, "RevisionId") + A(t, "QualifierId") + "/" + A(t, "Index")
                                                        == A(e, "FieldId") + A(e, "UnitId") + A(e, "RevisionId") + A(e, "QualifierId") + "/" + A(e, "Index"));
                if (f.Attribute("State") != null)
                    f.SetAttributeValue("State", (o != null && A(o, "Value") == A(e, "Value") ? Store.I(e, "State") & ~256 : Store.I(e, "State") | 256).ToString());
                return f;
            });
            return Answer.Xml(PageNode(page, fields));
        }

        // ---- templates and bitmaps: raw base64, no line breaks ----
        [ServerMethod(Svc.D, "GetSourceFile")]
        static string GetSourceFile(Request r)
        {
            string id = r.Raw.EndsWith(".ztx", StringComparison.OrdinalIgnoreCase) ? r.Raw.Substring(0, r.Raw.Length - 4) : r.Raw;
            XElement t = r.Store.Template(id, null);
            if (t == null) throw Answer.Error("There is no template " + id + ".");
            return Convert.ToBase64String(TemplateWriter.Build(t, null));
        }

        [ServerMethod(Svc.D, "GetSourceFromDB")]
        static string GetSourceFromDB(Request r)
        {
            string id = WebUtility.HtmlDecode(r["TemplateId"]), check = r["CheckNumber"];
            XElement t = r.Store.Template(id, check);
            if (t == null) throw Answer.Error("There is no template " + id + " version " + check + ".");
            return Convert.ToBase64String(TemplateWriter.Build(t, check));
        }

        [ServerMethod(Svc.D, "GetBitmap")]
        static string GetBitmap(Request r)
        {
            string name = WebUtility.HtmlDecode(r.Raw);
            string file = Path.Combine(r.Store.Folder, "bitmaps", Path.GetFileName(name));
            if (name.Length > 0 && File.Exists(file)) return Convert.ToBase64String(File.ReadAllBytes(file));
            XElement b = r.Store.Bitmaps.Elements("Bitmap").FirstOrDefault(x => string.Equals(A(x, "File"), name, StringComparison.OrdinalIgnoreCase));
            if (b == null) throw Answer.Error("There is no picture " + name + ".");
            return Convert.ToBase64String(TemplateWriter.Bitmap(b));
        }

        // ---- units ----
        public static IEnumerable<XElement> UnitsOf(Store s, string dimension)
        {
            XElement d = s.Units.Elements("Dimension").FirstOrDefault(x => A(x, "Name") == dimension);
            return d == null ? new XElement[0] : d.Elements("Unit");
        }

        /// <summary>The page's unit fields with their dimensions.</summary>
        public static IEnumerable<KeyValuePair<XElement, string>> UnitFields(Store s, XElement rev)
        {
            foreach (XElement page in rev.Elements("Page"))
                foreach (XElement u in Store.Fields(rev, A(page, "PageId")).Where(f => f.Name == "ShowUnit"))
                    yield return new KeyValuePair<XElement, string>(u, s.UnitDimension(page, A(u, "UnitId")));
        }

        [ServerMethod(Svc.D, "GetUnits")]
        static string GetUnits(Request r)
        {
            XElement page = r.Store.Page(r["PageId"]);
            string dim = page == null ? "" : r.Store.UnitDimension(page, r["UnitId"]);
            var values = UnitsOf(r.Store, dim).Select(u => new XElement("Value", A(u, "Name"))).ToList();
            if (values.Count == 0)
            {
                XElement u = page == null ? null : Store.Field(page.Parent, r["PageId"], r["UnitId"], null);
                values.Add(new XElement("Value", A(u, "Value")));
            }
            return Answer.Xml(new XElement("Units", new XAttribute("UnitId", r["UnitId"]), new XAttribute("QuantityType", dim), values));
        }

        [ServerMethod(Svc.G, "ListUnitSets")]
        static string ListUnitSets(Request r)
        {
            return Answer.Xml(new XElement("UnitSets", r.Store.Units.Elements("UnitSet").Select(u => new XElement("UnitSet", A(u, "Name")))));
        }

        static XElement Dimensions(Request r)
        {
            var dims = UnitFields(r.Store, r.NeedRev()).Where(p => p.Value != "").GroupBy(p => p.Value)
                .Select(g => new XElement("Dimension", new XAttribute("Name", g.Key), new XAttribute("Unit", A(g.First().Key, "Value"))));
            return new XElement("Dimensions", new XAttribute("DimensionSet", A(r.Doc, "DimensionSet")), dims);
        }

        [ServerMethod(Svc.D, "ListDatasheetDimensions")]
        static string ListDatasheetDimensions(Request r) { return Answer.Xml(Dimensions(r)); }

        [ServerMethod(Svc.D, "ListDimensions")]
        static string ListDimensions(Request r) { return Answer.Xml(Dimensions(r)); }

        [ServerMethod(Svc.D, "ListDimensionUnits")]
        static string ListDimensionUnits(Request r)
        {
            string dim = r["Dimension"];
            var shown = UnitFields(r.Store, r.NeedRev()).FirstOrDefault(p => p.Value == dim);
            return Answer.Xml(new XElement("Units", new XAttribute("Dimension", dim), new XAttribute("Current", A(shown.Key, "Value")),
                UnitsOf(r.Store, dim).Select(u => new XElement("Unit", new XAttribute("Name", A(u, "Name"))))));
        }

        // ---- fields: options, formats, properties, status ----
        /// <summary>The field node a request names (PageId, FieldId, Index), or an error.</summary>
        public static XElement NeedField(Request r)
        {
            XElement rev = r.NeedRev();
            XElement f = Store.Field(rev, r["PageId"], r["FieldId"], r.Body == null ? "" : A(r.Body, "Index"));
            if (f == null) throw Answer.Error("There is no field " + r["FieldId"] + " on page " + r["PageId"] + ".");
            return f;
        }

        [ServerMethod(Svc.D, "GetOptions")]
        static string GetOptions(Request r)
        {
            // an empty row of a continuous list has no node (or no object) yet: the options of the attribute its column shows
            XElement f = Idx(r) != "" ? Store.Field(r.NeedRev(), r["PageId"], r["FieldId"], Idx(r)) ?? Proto(r.Store, NeedPage(r), r["FieldId"]) : NeedField(r);
            XElement def = r.Store.ClassAttribute(Store.I(f, "ObjectId"), A(f, "Attribute"))
                ?? r.Store.Model.Elements("Class").SelectMany(c => c.Elements("Attribute")).FirstOrDefault(a => A(a, "Name") == A(f, "Attribute") && A(a, "Method") == "");
            XElement options = new XElement("Options");
            if (A(def, "Method") != "")
                options.Add(new XElement("Option", "ONCLIENTCALL"), new XElement("Option", A(f, "ObjectId")), new XElement("Option", A(def, "Method")));
            else
                foreach (string o in A(def, "Options").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)) options.Add(new XElement("Option", o));
            return Answer.Xml(options);
        }

        [ServerMethod(Svc.D, "GetFieldFormat")]
        static string GetFieldFormat(Request r)
        {
            XElement f = NeedField(r);
            return Answer.Xml(new XElement("PopFormat", new XAttribute("Format", A(f, "Format")),
                new XAttribute(f.Name == "ShowDateField" ? "DateFormat" : f.Name == "ShowBoolField" ? "BoolFormat" : "RealFormat", A(f, "Format")),
                new XAttribute("Alignment", A(f, "Alignment")), new XAttribute("VerticalAlignment", A(f, "VerticalAlignment"))));
        }

        /// <summary>The unit field that shows a value field's dimension on the same page, or null.</summary>
        public static XElement UnitOfField(Store s, XElement field)
        {
            string dim = A(s.ClassAttribute(Store.I(field, "ObjectId"), A(field, "Attribute")), "Dimension");
            if (dim == "") return null;
            XElement page = field.Parent.Elements("Page").FirstOrDefault(p => A(p, "PageId") == A(field, "PageId"));
            return Store.Fields(field.Parent, A(field, "PageId")).FirstOrDefault(u => u.Name == "ShowUnit" && s.UnitDimension(page, A(u, "UnitId")) == dim);
        }

        [ServerMethod(Svc.D, "GetFieldProperties")]
        static string GetFieldProperties(Request r)
        {
            XElement f = NeedField(r);
            string kind = f.Name.LocalName;
            string type = kind == "ShowRealField" ? "Real" : kind == "ShowIntegerField" ? "Integer" : kind == "ShowDateField" ? "Date" : kind == "ShowBoolField" ? "Boolean" : "String";
            int oid = Store.I(f, "ObjectId");
            XElement obj = r.Store.Object(oid), def = r.Store.ClassAttribute(oid, A(f, "Attribute"));
            XElement page = r.Rev.Elements("Page").FirstOrDefault(p => A(p, "PageId") == A(f, "PageId"));
            XElement cas = r.Store.Model.Elements("Case").FirstOrDefault(c => A(c, "CaseId") == A(page, "CaseId"));
            XElement issued = r.Doc.Elements("Revision").LastOrDefault(x => A(x, "Status") == "4");
            XElement ipage = issued == null ? null : issued.Elements("Page").FirstOrDefault(p => A(p, "TemplatePageId") == A(page, "TemplatePageId"));
            XElement ifield = ipage == null ? null : Store.Field(issued, A(ipage, "PageId"), A(f, "FieldId"), A(f, "Index"));
            XElement unit = UnitOfField(r.Store, f);
            XElement pop = new XElement("PopProperties",
                new XAttribute("Class", A(obj, "Class")), new XAttribute("Type", type), new XAttribute("Attribute", A(f, "Attribute")),
                new XAttribute("Documentation", A(def, "Documentation")), new XAttribute("Disciplines", A(def, "Disciplines") == "" ? "Process" : A(def, "Disciplines")),
                new XAttribute("Case", A(cas, "Name")), new XAttribute("Units", A(unit, "Value")),
                new XAttribute("IssuedValue", A(ifield, "Value")), new XAttribute("Value", A(f, "Value")),
                new XAttribute("State", A(f, "State") == "" ? "0" : A(f, "State")),
                new XAttribute("Alignment", A(f, "Alignment") == "" ? "0" : A(f, "Alignment")),
                new XAttribute("VerticalAlignment", A(f, "VerticalAlignment") == "" ? "0" : A(f, "VerticalAlignment")),
                new XAttribute(type == "Boolean" ? "BoolFormat" : type + "Format", A(f, "Format")),
                new XAttribute("Prefix", A(f, "Prefix")), new XAttribute("Postfix", A(f, "Postfix")), new XAttribute("Substitution", A(f, "Substitution")));
            double v = Store.D(A(f, "Value"));
            if (unit != null && !double.IsNaN(v))
            {
                XElement page2 = r.Rev.Elements("Page").First(p => A(p, "PageId") == A(f, "PageId"));
                var units = UnitsOf(r.Store, r.Store.UnitDimension(page2, A(unit, "UnitId"))).ToList();
                XElement cur = units.FirstOrDefault(u => A(u, "Name") == A(unit, "Value"));
                if (cur != null)
                    foreach (XElement u in units)
                        pop.Add(new XElement("Data", new XAttribute("Value", Store.S(Math.Round(v * Store.D(A(cur, "Factor")) / Store.D(A(u, "Factor")), 6))),
                            new XAttribute("Units", A(u, "Name"))));
            }
            return Answer.Xml(pop);
        }

        [ServerMethod(Svc.D, "GetFieldStatus")]
        static string GetFieldStatus(Request r)
        {
            XElement rev = r.NeedRev();
            var fields = r.Body.Elements("FieldId").Select(x => Store.Field(rev, r["PageId"], A(x, "ID"), A(x, "Index"))).Where(x => x != null).ToList();
            Func<int, string> all = bit => { int n = fields.Count(x => (Store.I(x, "State") & bit) != 0); return n == 0 ? "0" : n == fields.Count ? "1" : "2"; };
            XElement hold = fields.Select(x => r.Store.Model.Elements("Hold").FirstOrDefault(h => A(h, "HoldId") == A(x, "HoldId"))).FirstOrDefault(h => h != null);
            return Answer.Xml(new XElement("PopStatus", new XAttribute("Lock", all(1)), new XAttribute("Secure", all(2)),
                new XAttribute("Hold", all(4)), new XAttribute("HoldReason", A(hold, "Reason"))));
        }
    }
}
