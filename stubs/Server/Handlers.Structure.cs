// Stand-in for the server's workflow (status 1 current -> 2 submitted -> 3 checked -> 4 issued; withdraw back to 1) and
// datasheet structure (rename, pages from the template, delete, rename, move). Changes that the client cannot apply
// in place push a Document update (UpdateType "Document", with the OpenDocument answer): the client reopens the datasheet.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace AZServer
{
    public static partial class Handlers
    {
        /// <summary>Queues a Document update (OpenDocument DocumentId Name Title Status: the status to reopen in) for the revision, under its status.</summary>
        static void PushDocument(Request r, XElement rev = null, string status = null)
        {
            rev = rev ?? r.Rev;
            Dispatcher.Push(r.Workspace, rev, "Document", "", new[] { new XElement("OpenDocument", r.Doc.Attribute("DocumentId"), r.Doc.Attribute("Name"),
                r.Doc.Attribute("Title"), new XAttribute("Status", status ?? A(rev, "Status"))) });
        }

        /// <summary>The datasheet a raw command names by DocumentId (or by the object it describes).</summary>
        static XElement DocByRaw(Request r)
        {
            int id;
            return (int.TryParse(r.Raw, out id) ? r.Store.Document(id) : null) ?? r.Store.Documents.Values.FirstOrDefault(d => A(d, "ObjectId") == r.Raw)
                ?? throw Answer.Error("There is no datasheet " + r.Raw + ".");
        }

        static readonly string[] s_status = { "", "current", "submitted", "checked", "issued" };

        /// <summary>The working revision when its status is one of from; with to, it takes that status (Document pushed under the old one).</summary>
        static XElement Promote(Request r, string from, string to = null)
        {
            XElement rev = r.Store.WorkingRevision(r.Doc);
            if (rev == null || !from.Contains(A(rev, "Status")))
                throw Answer.Error("The datasheet " + A(r.Doc, "Name") + " is not " + string.Join(" or ", from.Select(c => s_status[c - '0'])) + ".");
            if (to == null) return rev;
            PushDocument(r, rev, to);
            r.Workspace.OpenDocuments.Remove(A(r.Doc, "DocumentId") + ":" + A(rev, "Status"));
            rev.SetAttributeValue("Status", to);
            r.Store.Save(r.Doc);
            return rev;
        }

        static string Title(Request r) => A(r.Doc, "Name") + " revision " + A(r.Store.WorkingRevision(r.Doc), "Revision");

        /// <summary>Submit and Withdraw: pass 1 (Confirmed="0") asks a QUESTION, pass 2 changes the status.</summary>
        static string TwoPass(Request r, string from, string to, string verb)
        {
            XElement rev = Promote(r, from);
            if (r["Confirmed"] != "1") return Answer.Xml(Answer.Msg("QUESTION", verb + " the " + s_status[Store.I(rev, "Status")] + " datasheet " + Title(r) + "?"));
            Promote(r, from, to);
            return Answer.Info("Datasheet " + Title(r) + " is " + s_status[int.Parse(to)] + " now.");
        }

        [ServerMethod(Svc.D, "Submit")] static string Submit(Request r) => TwoPass(r, "1", "2", "Submit");
        [ServerMethod(Svc.D, "Withdraw")] static string Withdraw(Request r) => TwoPass(r, "23", "1", "Withdraw");

        [ServerMethod(Svc.D, "Check")]
        static string Check(Request r)
        {
            Promote(r, "2", "3");
            return Answer.Info("Datasheet " + Title(r) + " is checked now.");
        }

        /// <summary>The checked revision becomes the latest issued one with the revision label and reason; its revision
        /// fields show the label and the "modified since issue" bit (256) is cleared.</summary>
        [ServerMethod(Svc.D, "Issue")]
        static string Issue(Request r)
        {
            string label = r["Revision"].Trim();
            Promote(r, "3");
            if (label == "" || r.Doc.Elements("Revision").Any(x => A(x, "Status") == "4" && A(x, "Revision") == label))
                throw Answer.Error("The revision '" + label + "' is empty or already issued.");
            XElement rev = Promote(r, "3", "4");
            rev.SetAttributeValue("Revision", label);
            rev.SetAttributeValue("Reason", r["Reason"]);
            rev.SetAttributeValue("Issued", DateTime.UtcNow.ToString("yyyy-MM-dd"));
            foreach (XElement f in rev.Elements().Where(e => e.Attribute("State") != null))
            {
                if (f.Name == "ShowRevision") f.SetAttributeValue("Value", label);
                f.SetAttributeValue("State", (Store.I(f, "State") & ~256).ToString());
            }
            rev.Remove(); r.Doc.Add(rev);   // the latest issued revision is the last one (Store.Revision)
            r.Store.Save(r.Doc);
            return Answer.Info("Datasheet " + A(r.Doc, "Name") + " is issued as revision " + label + " (" + r["Reason"] + ").");
        }

        // ---- datasheet and pages ----
        [ServerMethod(Svc.D, "RenameDocument")]
        static string RenameDocument(Request r)
        {
            string name = r["Name"].Trim(), old = A(r.Doc, "Name"), title = A(r.Doc, "Title");
            if (name == "" || r.Store.Documents.Values.Any(d => d != r.Doc && A(d, "Name") == name)) throw Answer.Error("The name '" + name + "' is empty or taken.");
            r.Doc.SetAttributeValue("Name", name);
            if (title.StartsWith(old)) r.Doc.SetAttributeValue("Title", name + title.Substring(old.Length));
            r.Store.Save(r.Doc);
            PushDocument(r);
            return "";
        }

        /// <summary>The raw DocumentId: the sheets of the templates the datasheet uses, &lt;Pages TemplateId ObjectId&gt;&lt;Page TemplatePageId Name/&gt;.</summary>
        [ServerMethod(Svc.D, "ListTemplatePages")]
        static string ListTemplatePages(Request r)
        {
            XElement doc = DocByRaw(r);
            return Answer.Xml(r.Store.Revision(doc, "").Elements("Page").GroupBy(p => A(p, "TemplateId")).Select(g => new XElement("Pages",
                new XAttribute("TemplateId", g.Key), g.First().Attribute("ObjectId"),
                (r.Store.Template(g.Key, null) ?? new XElement("T")).Elements("Sheet").Select((s, i) => new XElement("Page", new XAttribute("TemplatePageId", i), s.Attribute("Name"))))));
        }

        static string UniquePageName(XElement rev, string name, XElement except)
        {
            string n = name; int k = 2;
            while (rev.Elements("Page").Any(p => p != except && A(p, "Name") == n)) n = name + " (" + k++ + ")";
            return n;
        }

        /// <summary>Adds pages built from template sheets after (Before="0") or before the page PageId; pushes Document.</summary>
        [ServerMethod(Svc.D, "InsertPages")]
        static string InsertPages(Request r)
        {
            XElement rev = r.NeedRev(), at = PageOf(rev, r["PageId"]) ?? rev.Elements("Page").Last();
            foreach (XElement q in r["Before"] == "1" ? r.Body.Elements("Page") : r.Body.Elements("Page").Reverse())
            {
                XElement t = r.Store.Template(A(q, "TemplateId"), null), sheet = t?.Elements("Sheet").ElementAtOrDefault(Store.I(q, "TemplatePageId"))
                    ?? throw Answer.Error("There is no page " + A(q, "TemplatePageId") + " in template " + A(q, "TemplateId") + ".");
                int oid = Store.I(q, "ObjectId") > 0 ? Store.I(q, "ObjectId") : Math.Max(0, Store.I(r.Doc, "ObjectId"));
                XElement page = NewPage(r.Store, t, Store.I(q, "TemplatePageId"), oid, A(at, "CaseId"));
                page.SetAttributeValue("Name", UniquePageName(rev, A(sheet, "Name"), null));
                if (r["Before"] == "1") at.AddBeforeSelf(page); else at.AddAfterSelf(page);
                rev.Add(PageFields(r, page, sheet, oid));
            }
            r.Store.Save(rev);
            PushDocument(r);
            return "";
        }

        /// <summary>The raw PageId. The last page of a datasheet, or a page of an issued one, cannot be deleted.</summary>
        [ServerMethod(Svc.D, "DeletePage")]
        static string DeletePage(Request r)
        {
            XElement page = r.Store.Page(r.Raw) ?? throw Answer.Error("There is no page " + r.Raw + "."), rev = page.Parent;
            if (rev.Elements("Page").Count() == 1 || A(rev, "Status") == "4") throw Answer.Error("The page " + A(page, "Name") + " cannot be deleted.");
            Store.Fields(rev, r.Raw).Remove();
            page.Remove();
            r.Store.Save(rev);
            Dispatcher.Push(r.Workspace, rev, "Document", "", null);
            return "";
        }

        /// <summary>Renames a page ("%d" = its position); a name that another page of the datasheet has is refused with a server error.</summary>
        [ServerMethod(Svc.D, "RenamePage")]
        static string RenamePage(Request r)
        {
            XElement page = NeedPage(r);
            string name = r["Name"].Replace("%d", (page.ElementsBeforeSelf("Page").Count() + 1).ToString()).Trim();
            if (name == "" || page.Parent.Elements("Page").Any(p => p != page && string.Equals(A(p, "Name").Replace("%", ""), name.Replace("%", ""), StringComparison.OrdinalIgnoreCase)))
                throw Answer.Error("The datasheet already has a page named '" + name + "'.");
            page.SetAttributeValue("Name", name);
            r.Store.Save(page);
            PushDocument(r);
            return "";
        }

        /// <summary>Places the page after (Before="0") or before RelativeToPageId; pushes Document.</summary>
        [ServerMethod(Svc.D, "MovePage")]
        static string MovePage(Request r)
        {
            XElement page = NeedPage(r), rel = PageOf(r.Rev, r["RelativeToPageId"]) ?? throw Answer.Error("There is no page " + r["RelativeToPageId"] + ".");
            if (rel == page) return "";
            page.Remove();
            if (r["Before"] == "1") rel.AddBeforeSelf(page); else rel.AddAfterSelf(page);
            r.Store.Save(rel);
            PushDocument(r);
            return "";
        }

        // ---- building pages from templates (InsertPages, CreateDocument) ----
        static XElement NewPage(Store s, XElement t, int sheet, int oid, string caseId, int pid = 0)
        {
            return new XElement("Page", new XAttribute("PageId", pid > 0 ? pid : s.NextId(s.AllRevisions().SelectMany(x => x.Elements("Page")), "PageId", 5001)),
                t.Elements("Sheet").ElementAt(sheet).Attribute("Name"), t.Attribute("TemplateId"), new XAttribute("TemplatePageId", sheet), t.Attribute("CheckNumber"),
                new XAttribute("ObjectId", oid), new XAttribute("CaseId", caseId == "" ? "0" : caseId));
        }

        /// <summary>The field nodes of a new page (already in its revision): revision, unit (of the datasheet's dimension set),
        /// radio, qualifier and Field elements (Field/@Attribute, else the id when the object's class has it; @Kind Sketch or
        /// Check; @ReadOnly), with the object's values; a CL page gets a row per child object (per class-view object on a summary).</summary>
        static List<XElement> PageFields(Request r, XElement page, XElement sheet, int oid)
        {
            Store s = r.Store;
            XElement rev = page.Parent, set = s.Units.Elements("UnitSet").FirstOrDefault(u => A(u, "Name") == A(rev.Parent, "DimensionSet")), cls = s.Class(A(s.Object(oid), "Class"));
            string pid = A(page, "PageId");
            Func<string, string, string, string, XElement> node = (name, idName, id, value) => new XElement(name, new XAttribute("PageId", pid), new XAttribute(idName, id),
                new XAttribute("Value", value), new XAttribute("State", name == "ShowRevision" ? "2048" : "0"), new XAttribute("Alignment", "0"), new XAttribute("VerticalAlignment", "0"));
            Func<string, string> attrOf = id => cls != null && cls.Elements("Attribute").Any(a => A(a, "Name") == id) ? id : "";
            var revIds = Store.SheetProperties(sheet, "Revision!").Select(v => v.ElementAtOrDefault(1) ?? "").ToList();
            var repeat = Store.SheetProperties(sheet, "CLRepeatingFields").SelectMany(v => v).ToList();
            var nodes = revIds.Select(id => node("ShowRevision", "RevisionId", id, A(rev, "Revision"))).ToList();
            nodes.AddRange(Store.SheetProperties(sheet, "UOM!").Where(v => v.Length > 2).Select(v => node("ShowUnit", "UnitId", v[1],
                A(set?.Elements("Use").FirstOrDefault(u => A(u, "Dimension") == v[2]), "Unit") is string u && u != "" ? u : A(UnitsOf(s, v[2]).FirstOrDefault(), "Name"))));
            nodes.AddRange(Store.SheetProperties(sheet, "Radio!").Select(v => node("ShowRadioField", "FieldId", v[0], "").SetAttr("Attribute", attrOf(v[0]))));
            nodes.AddRange(Store.SheetProperties(sheet, "Qualifier!").Select(v => node("ShowQualifierField", "QualifierId", v[0], "").SetAttr("Attribute", attrOf(v[0]))));
            foreach (XElement f in sheet.Elements("Field").Where(f => !repeat.Contains(A(f, "Id")) && !revIds.Contains(A(f, "Id"))))
            {
                string id = A(f, "Id"), attr = A(f, "Attribute") != "" ? A(f, "Attribute") : attrOf(id);
                XElement e = A(f, "Kind") == "Sketch" ? node("ShowSketchField", "FieldId", id, "").SetAttr("TLX", "0").SetAttr("TLY", "0").SetAttr("BRX", "0").SetAttr("BRY", "0")
                    : A(f, "Kind") == "Check" ? node("ShowCheckField", "FieldId", id, "").SetAttr("Attribute", attr) : NewNode(pid, id, attr, s.ClassAttribute(oid, attr));
                if (A(f, "ReadOnly") == "1") e.SetAttributeValue("State", "2048");
                nodes.Add(e);
            }
            foreach (XElement e in nodes.Where(n => A(n, "Attribute") != ""))
                if (s.ClassAttribute(oid, A(e, "Attribute")) == null) e.SetAttributeValue("Attribute", null); else e.SetAttributeValue("ObjectId", oid);
            rev.Add(nodes);   // values need the page (units, cases)
            foreach (XElement e in nodes.Where(n => Store.I(n, "ObjectId") > 0)) e.SetAttributeValue("Value", Shown(s, e));
            if (repeat.Count > 0)
            {
                var view = s.ClassesOfView(ClassViewOf(s, page)).ToList();
                WriteRows(r, page, s.Model.Elements("Object").Where(o => oid > 0 ? Store.I(o, "Parent") == oid : view.Contains(A(o, "Class"))).Select(o => Store.I(o, "ObjectId")).ToList(), false);
                nodes.AddRange(RowFields(page));
            }
            nodes.ForEach(n => n.Remove());
            return nodes;
        }

        static XElement SetAttr(this XElement e, string name, string value) { e.SetAttributeValue(name, value == "" ? null : value); return e; }
    }
}
