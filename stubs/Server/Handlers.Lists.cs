// Stand-in for the server's continuous lists (CL pages: template sheets with CLRepeatRange). A CL page is a list of
// rows, one object per row (0 = an empty row); its field nodes carry Index. Sort, filter, overspill, claimed
// objects, project-wide lists and new rows rewrite the rows and push a Page update (every row, then RemoveRow for the
// rows that went). Page/@AllRows keeps the unfiltered rows while a filter (Page/@Filter,
// @FilterPermanent) or hidden claimed objects (Document/@ShowClaimed="0") hide some.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace AZServer
{
    public static partial class Handlers
    {
        static bool IsCL(Store s, XElement page) => Store.SheetProperties(s.TemplateSheet(page), "CLRepeatRange").Any();

        static XElement NeedPage(Request r, bool list = false)
        {
            XElement page = PageOf(r.NeedRev(), r["PageId"]) ?? throw Answer.Error("There is no page " + r["PageId"] + ".");
            if (list && !IsCL(r.Store, page)) throw Answer.Error("The page " + A(page, "Name") + " has no object list.");
            return page;
        }

        static List<XElement> RowFields(XElement page) => Store.Fields(page.Parent, A(page, "PageId")).Where(f => A(f, "Index") != "").ToList();
        static List<int> Ids(string list) => list.Split(',').Where(x => x != "").Select(int.Parse).ToList();
        static List<int> AllRows(XElement page) => A(page, "AllRows") != "" ? Ids(A(page, "AllRows")) : Rows(page);
        static void Keep(XElement page, IEnumerable<int> all) { page.SetAttributeValue("AllRows", all == null ? null : string.Join(",", all)); }

        /// <summary>The object of each row (0 = empty row).</summary>
        static List<int> Rows(XElement page)
        {
            var cl = RowFields(page);
            var rows = Enumerable.Repeat(0, cl.Count == 0 ? 0 : cl.Max(f => Store.I(f, "Index")) + 1).ToList();
            foreach (XElement f in cl) if (Store.I(f, "ObjectId") > 0 && rows[Store.I(f, "Index")] == 0) rows[Store.I(f, "Index")] = Store.I(f, "ObjectId");
            return rows;
        }

        /// <summary>An empty node for a field id of a new row: like a row of the page, else built from the template Field/@Attribute.</summary>
        static XElement Proto(Store s, XElement page, string fid)
        {
            XElement p = RowFields(page).FirstOrDefault(f => A(f, "FieldId") == fid);
            if (p != null)
            {
                p = new XElement(p);
                foreach (string a in new[] { "HoldId", "CaseId", "ObjectId", "Index" }) p.SetAttributeValue(a, null);
                p.SetAttributeValue("State", "0");
                p.SetAttributeValue("Value", "");
                return p;
            }
            XElement sheet = s.TemplateSheet(page);
            string attr = sheet == null ? "" : A(sheet.Elements("Field").FirstOrDefault(x => A(x, "Id") == fid), "Attribute");
            return NewNode(A(page, "PageId"), fid, attr, s.Model.Elements("Class").SelectMany(c => c.Elements("Attribute")).FirstOrDefault(a => A(a, "Name") == attr));
        }

        /// <summary>A field node of the kind of a class attribute's type, with the attributes OpenDocument sends.</summary>
        static XElement NewNode(string pageId, string fid, string attr, XElement def)
        {
            string t = A(def, "Type"), kind = t == "Real" || t == "Integer" || t == "Bool" || t == "Date" ? t : "String";
            bool num = t == "Real" || t == "Integer";
            XElement e = new XElement("Show" + kind + "Field", new XAttribute("PageId", pageId), new XAttribute("FieldId", fid), new XAttribute("Value", ""));
            if (A(def, "Options") != "") e.Add(new XAttribute("Enumeration", "1"));
            if (kind != "String") e.Add(new XAttribute("Format", t == "Real" ? "%g" : t == "Integer" ? "%d" : t == "Bool" ? "%y" : "%Y-%m-%d"));
            if (num) e.Add(new XAttribute("Prefix", ""), new XAttribute("Postfix", ""), new XAttribute("Substitution", ""));
            e.Add(new XAttribute("State", "0"), new XAttribute("Alignment", num ? "1" : t == "Bool" ? "2" : "0"), new XAttribute("VerticalAlignment", "0"));
            if (attr != "") e.Add(new XAttribute("Attribute", attr));
            return e;
        }

        /// <summary>Rewrites the rows of a CL page (a row keeps its nodes when its object stays) and pushes a Page update.</summary>
        static void WriteRows(Request r, XElement page, List<int> rows, bool push = true)
        {
            XElement rev = page.Parent;
            string pid = A(page, "PageId");
            var old = RowFields(page);
            int oldN = old.Count == 0 ? 0 : old.Max(f => Store.I(f, "Index")) + 1;
            var ids = Store.SheetProperties(r.Store.TemplateSheet(page), "CLRepeatingFields").SelectMany(v => v).Concat(old.Select(f => A(f, "FieldId"))).Distinct();
            var protos = ids.ToDictionary(id => id, id => Proto(r.Store, page, id));
            old.ForEach(f => f.Remove());
            var nodes = new List<XElement>();
            for (int i = 0; i < rows.Count; i++)
                foreach (string id in protos.Keys)
                {
                    XElement prev = old.FirstOrDefault(f => rows[i] > 0 && A(f, "FieldId") == id && Store.I(f, "ObjectId") == rows[i]), n = new XElement(prev ?? protos[id]);
                    n.SetAttributeValue("Index", i);
                    if (prev == null && rows[i] > 0 && n.Attribute("Attribute") != null) n.SetAttributeValue("ObjectId", rows[i]);
                    nodes.Add(n);
                }
            rev.Add(nodes);
            foreach (XElement n in nodes.Where(n => Store.I(n, "ObjectId") > 0 && A(n, "Value") == "")) n.SetAttributeValue("Value", Shown(r.Store, n));
            r.Store.Save(rev);
            if (push) Dispatcher.Push(r.Workspace, rev, "Page", pid, nodes.Concat(Enumerable.Range(rows.Count, Math.Max(0, oldN - rows.Count))
                .Select(i => new XElement("RemoveRow", new XAttribute("PageId", pid), new XAttribute("Index", i)))));
        }

        /// <summary>Applies a row operation to the shown rows and to the kept unfiltered rows.</summary>
        static void Change(Request r, XElement page, Func<List<int>, List<int>> op)
        {
            if (A(page, "AllRows") != "") Keep(page, op(AllRows(page)));
            WriteRows(r, page, op(Rows(page)));
        }

        /// <summary>The class view of a CL page: one that holds the class of a row object, else the template's TemplateClassViewName.</summary>
        static string ClassViewOf(Store s, XElement page)
        {
            foreach (int oid in Rows(page).Where(o => o > 0))
            {
                XElement cv = s.Model.Elements("ClassView").FirstOrDefault(v => s.ClassesOfView(A(v, "Name")).Contains(A(s.Object(oid), "Class")));
                if (cv != null) return A(cv, "Name");
            }
            XElement t = s.Template(A(page, "TemplateId"), A(page, "CheckNumber"));
            return t == null ? "" : A(t.Elements("DocProperty").FirstOrDefault(p => A(p, "Name") == "TemplateClassViewName"), "Value");
        }

        /// <summary>Creates an object of the class in row idx, then sets the field. Its name: the given name, else the value when the
        /// field shows the class's first (naming) attribute, else "&lt;class&gt;-&lt;id&gt;"; prefixed by "&lt;parent&gt;/" on an object's page.</summary>
        static string NewRow(Request r, XElement page, int idx, string cls, string fid, string value, string name)
        {
            Store s = r.Store;
            XElement c = s.Class(cls) ?? throw Answer.Error("There is no class " + cls + ".");
            int oid = s.NextId(s.Model.Elements("Object"), "ObjectId", 7001), parent = Store.I(page, "ObjectId");
            bool naming = name == null && value != "" && A(c.Element("Attribute"), "Name") == A(Proto(s, page, fid), "Attribute");
            XElement o = new XElement("Object", new XAttribute("ObjectId", oid), new XAttribute("Class", cls),
                new XAttribute("Name", name ?? (parent > 0 ? A(s.Object(parent), "Name") + "/" : "") + (naming ? value : cls + "-" + oid)), new XAttribute("Claimed", "0"));
            if (parent > 0) o.Add(new XAttribute("Parent", parent));
            s.Model.Add(o);
            s.Save(s.Model);
            if (A(page, "AllRows") != "") Keep(page, AllRows(page).Concat(new[] { oid }));
            var rows = Rows(page);
            while (rows.Count <= idx) rows.Add(0);
            rows[idx] = oid;
            WriteRows(r, page, rows);
            XElement f = Store.Field(page.Parent, A(page, "PageId"), fid, idx.ToString());
            if (name == null && f != null && value != "") WriteField(r, f, value);
            return "";
        }

        /// <summary>&lt;name Name Title/&gt; for each knowledge.xml element of that name.</summary>
        static IEnumerable<XElement> Known(Store s, string name) => s.Knowledge.Elements(name).Select(x => new XElement(name, x.Attribute("Name"), x.Attribute("Title")));

        [ServerMethod(Svc.D, "ListSorts")]
        static string ListSorts(Request r) { NeedPage(r, true); return Answer.Xml(new XElement("Sorts", Known(r.Store, "Sort"))); }

        static int Compare(string a, string b)
        {
            double x = Store.D(a), y = Store.D(b);
            return !double.IsNaN(x) && !double.IsNaN(y) ? x.CompareTo(y) : string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Orders the rows by an attribute (Sort = a knowledge.xml Sort, or CLA/CLD = by the field's attribute); empty rows last.</summary>
        [ServerMethod(Svc.D, "ApplySort")]
        static string ApplySort(Request r)
        {
            XElement page = NeedPage(r, true), def = r.Store.Knowledge.Elements("Sort").FirstOrDefault(x => A(x, "Name") == r["Sort"]);
            bool cl = r["Sort"] == "CLA" || r["Sort"] == "CLD";
            if (!cl && def == null) return Answer.Alert("There is no sort " + r["Sort"] + ".");
            string attr = cl ? A(Proto(r.Store, page, r["FieldId"]), "Attribute") : A(def, "Attribute");
            int sign = (cl ? r["Sort"] == "CLD" : A(def, "Order") == "Descending") ? -1 : 1;
            if (attr == "") return Answer.Alert("The field " + r["FieldId"] + " shows no object attribute.");
            Change(r, page, rows => rows.Where(o => o > 0).OrderBy(o => o, Comparer<int>.Create((a, b) => sign * Compare(r.Store.ObjectValue(a, attr), r.Store.ObjectValue(b, attr))))
                .Concat(rows.Where(o => o <= 0)).ToList());
            page.SetAttributeValue("Sort", r["Sort"]);
            r.Store.Save(page);
            return "";
        }

        [ServerMethod(Svc.D, "ListFilters")]
        static string ListFilters(Request r)
        {
            XElement page = NeedPage(r, true);
            return Answer.Xml(new XElement("Filters", new XAttribute("CurrentFilter", A(page, "Filter")), new XAttribute("Attached", A(page, "FilterPermanent")), Known(r.Store, "Filter")));
        }

        /// <summary>A filter keeps the objects of its Class, or whose Attribute equals Value / is at least Min.</summary>
        static bool Passes(Store s, XElement f, int oid)
        {
            string v = A(f, "Attribute") == "" ? "" : s.ObjectValue(oid, A(f, "Attribute"));
            return f == null || (A(f, "Class") == "" || A(s.Object(oid), "Class") == A(f, "Class"))
                && (f.Attribute("Value") == null || v == A(f, "Value")) && (f.Attribute("Min") == null || Store.D(v) >= Store.D(A(f, "Min")));
        }

        /// <summary>Shows the unfiltered rows that pass the page's filter and the claimed-objects choice.</summary>
        static void ApplyView(Request r, XElement page)
        {
            Store s = r.Store;
            var all = AllRows(page);
            XElement filter = s.Knowledge.Elements("Filter").FirstOrDefault(x => A(x, "Name") == A(page, "Filter"));
            Func<int, bool> claimed = o => A(page.Parent.Parent, "ShowClaimed") == "0" && A(s.Object(o), "Claimed") == "1";
            bool all_ = filter == null && !all.Any(claimed);
            Keep(page, all_ ? null : all);
            WriteRows(r, page, all_ ? all : all.Where(o => o > 0 && Passes(s, filter, o) && !claimed(o)).ToList());
        }

        /// <summary>Filter = a knowledge.xml Filter name ("" removes it), Attached = keep it after the datasheet is closed.
        /// With ShowClaimed (SHOW/HIDECLAIM_REQUEST use this method name) it shows or hides the claimed
        /// objects; that answer always carries a Message.</summary>
        [ServerMethod(Svc.D, "ApplyFilter")]
        static string ApplyFilter(Request r)
        {
            XElement rev = r.NeedRev();
            if (r.Body.Attribute("ShowClaimed") != null)
            {
                r.Doc.SetAttributeValue("ShowClaimed", r["ShowClaimed"] == "1" ? "1" : "0");
                var pages = rev.Elements("Page").Where(p => IsCL(r.Store, p)).ToList();
                pages.ForEach(p => ApplyView(r, p));
                r.Store.Save(r.Doc);
                return Answer.Info("Claimed objects are " + (r["ShowClaimed"] == "1" ? "shown" : "hidden") + " on " + pages.Count + " list page(s).");
            }
            XElement page = NeedPage(r, true);
            string name = r["Filter"];
            if (name != "" && !r.Store.Knowledge.Elements("Filter").Any(x => A(x, "Name") == name)) return Answer.Alert("There is no filter " + name + ".");
            page.SetAttributeValue("Filter", name == "" ? null : name);
            page.SetAttributeValue("FilterPermanent", name == "" ? null : r["Attached"] == "1" ? "1" : "0");
            ApplyView(r, page);
            return "";
        }

        /// <summary>When a datasheet closes, a filter that was not attached permanently is dropped.</summary>
        public static void DropTemporaryFilters(Request r, XElement rev)
        {
            foreach (XElement p in rev.Elements("Page").Where(p => A(p, "Filter") != "" && A(p, "FilterPermanent") != "1").ToList())
            {
                p.SetAttributeValue("Filter", null); p.SetAttributeValue("FilterPermanent", null);
                ApplyView(r, p);
            }
        }

        /// <summary>Packs a page whose objects stand in fixed rows (template Field/@Row; the client offers Pack on no continuous
        /// list): each object moves up into the empty rows before it, the fields of a row showing its object's attributes;
        /// pushes the changed fields.</summary>
        [ServerMethod(Svc.D, "Pack")]
        static string Pack(Request r)
        {
            XElement page = NeedPage(r);
            var rows = (r.Store.TemplateSheet(page)?.Elements("Field") ?? Enumerable.Empty<XElement>()).Where(f => A(f, "Row") != "").GroupBy(f => Store.I(f, "Row")).OrderBy(g => g.Key)
                .Select(g => g.Select(f => new { Attr = A(f, "Attribute"), Node = Store.Field(page.Parent, A(page, "PageId"), A(f, "Id"), null) }).Where(x => x.Node != null).ToList()).ToList();
            var objs = rows.Select(row => row.Select(x => Store.I(x.Node, "ObjectId")).FirstOrDefault(o => o > 0)).ToList();
            var packed = objs.Where(o => o > 0).Concat(objs.Where(o => o <= 0)).ToList();
            var changed = new List<XElement>();
            for (int i = 0; i < rows.Count; i++)
                foreach (var x in rows[i].Where(x => packed[i] != objs[i]))
                {
                    x.Node.SetAttributeValue("ObjectId", packed[i] > 0 ? (object)packed[i] : null);
                    x.Node.SetAttributeValue("Attribute", x.Attr);
                    x.Node.SetAttributeValue("Value", packed[i] > 0 ? Shown(r.Store, x.Node) : "");
                    changed.Add(x.Node);
                }
            r.Store.Save(page);
            PushFields(r, changed);
            return Answer.Info(objs.Take(objs.FindLastIndex(o => o > 0) + 1).Count(o => o <= 0) + " empty row(s) closed up.");
        }

        /// <summary>Moves the rows past the template sheet's MaxRows to a new page of the same template page (after it); pushes Document.</summary>
        [ServerMethod(Svc.D, "Overspill")]
        static string Overspill(Request r)
        {
            XElement page = NeedPage(r, true), rev = page.Parent, np = new XElement(page);
            int max = Store.I(r.Store.TemplateSheet(page), "MaxRows"), pid = r.Store.NextId(r.Store.AllRevisions().SelectMany(x => x.Elements("Page")), "PageId", 5001);
            var rows = Rows(page);
            if (max <= 0 || rows.Count <= max) return Answer.Info("All rows fit on page " + A(page, "Name") + ".");
            if (A(page, "AllRows") != "") Keep(page, AllRows(page).Where(o => o <= 0 || !rows.Skip(max).Contains(o)));
            np.SetAttributeValue("PageId", pid);
            np.SetAttributeValue("Name", UniquePageName(rev, A(page, "Name"), null));
            np.SetAttributeValue("AllRows", null);
            page.AddAfterSelf(np);
            foreach (XElement f in Store.Fields(rev, A(page, "PageId")).Where(f => f.Name != "ShowAnnotationField" && (A(f, "Index") == "" || Store.I(f, "Index") >= max)).ToList())
            {
                XElement c = new XElement(f);
                c.SetAttributeValue("PageId", pid);
                if (A(f, "Index") != "") c.SetAttributeValue("Index", Store.I(f, "Index") - max);
                rev.Add(c);
            }
            WriteRows(r, page, rows.Take(max).ToList());
            PushDocument(r);
            return "";
        }

        /// <summary>A workspace-wide summary: every object of the list's class view (not only the scoped ones) gets a row.</summary>
        [ServerMethod(Svc.D, "MakeProjectWide")]
        static string MakeProjectWide(Request r)
        {
            XElement rev = r.NeedRev();
            r.Doc.SetAttributeValue("Type", "2");
            r.Doc.SetAttributeValue("Scoped", "0");
            foreach (XElement page in rev.Elements("Page").Where(p => IsCL(r.Store, p)).ToList())
            {
                var classes = r.Store.ClassesOfView(ClassViewOf(r.Store, page)).ToList();
                var have = AllRows(page);
                var extra = r.Store.Model.Elements("Object").Where(o => classes.Contains(A(o, "Class"))).Select(o => Store.I(o, "ObjectId")).Except(have).ToList();
                if (extra.Count == 0) continue;
                if (A(page, "AllRows") != "") Keep(page, have.Concat(extra));
                WriteRows(r, page, Rows(page).Concat(extra).ToList());
            }
            r.Store.Save(r.Doc);
            return "";
        }

        /// <summary>One ObjectInfo (Name = object or datasheet name; AttributeName, UOM, Value) per field, per row on a CL page.</summary>
        [ServerMethod(Svc.D, "GetInfoForReport")]
        static string GetInfoForReport(Request r)
        {
            XElement rev = r.NeedRev();
            return Answer.Xml(r.Body.Elements("Field").SelectMany(q => Store.Fields(rev, A(q, "PageId")).Where(f => A(f, "FieldId") + A(f, "QualifierId") == A(q, "FieldId"))
                .OrderBy(f => Store.I(f, "Index")).Select(f => new XElement("ObjectInfo", new XAttribute("Name", A(r.Store.Object(Store.I(f, "ObjectId")) ?? r.Doc, "Name")),
                    new XElement("AttributeName", A(f, "Attribute") != "" ? A(f, "Attribute") : A(q, "FieldId")),
                    new XElement("UOM", A(UnitOfField(r.Store, f), "Value")), new XElement("Value", A(f, "Value"))))));
        }
    }
}
