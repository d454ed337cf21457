// Stand-in for the server's catalogue requests: classes of a class view, templates (datasheet types), datasheets by
// type and status, and a new datasheet from a template (OpenByType / OpenWorksheetByWorkspaceType).
using System;
using System.Linq;
using System.Xml.Linq;

namespace AZServer
{
    public static partial class Handlers
    {
        /// <summary>&lt;Classes ClassView&gt;&lt;Class Name Title/&gt; (every class when the view is empty or unknown).</summary>
        [ServerMethod(Svc.G, "ListClasses")]
        [ServerMethod(Svc.D, "ListClasses")]
        static string ListClasses(Request r)
        {
            var names = r.Store.ClassesOfView(r["ClassView"]).ToList();
            return Answer.Xml(new XElement("Classes", new XAttribute("ClassView", r["ClassView"]),
                r.Store.Model.Elements("Class").Where(c => names.Contains(A(c, "Name"))).Select(c => new XElement("Class", new XAttribute("Name", A(c, "Name")), new XAttribute("Title", A(c, "Title"))))));
        }

        /// <summary>The datasheet types: &lt;Templates&gt;&lt;Template TemplateId Name CheckNumber ClassView/&gt; (ClassView filters when given).</summary>
        [ServerMethod(Svc.G, "ListTemplates")]
        [ServerMethod(Svc.D, "ListTemplates")]
        static string ListTemplates(Request r)
        {
            string cv = r.Message == null ? "" : r["ClassView"];
            return Answer.Xml(new XElement("Templates", r.Store.TemplateList().Select(t => new { t, v = A(t.Elements("DocProperty").FirstOrDefault(p => A(p, "Name") == "TemplateClassViewName"), "Value") })
                .Where(x => cv == "" || x.v == cv).Select(x => new XElement("Template", new XAttribute("TemplateId", A(x.t, "TemplateId")), new XAttribute("Name", A(x.t, "Name")),
                    new XAttribute("CheckNumber", A(x.t, "CheckNumber")), new XAttribute("ClassView", x.v)))));
        }

        /// <summary>Datasheets by type (TemplateId of a page), status ("1".."4"; a revision with that status) and object:
        /// &lt;Documents&gt;&lt;Document DocumentId Name Title Status Revision TemplateId/&gt;, one per matching revision.</summary>
        [ServerMethod(Svc.G, "ListDocuments")]
        [ServerMethod(Svc.D, "ListDocuments")]
        static string ListDocuments(Request r)
        {
            string tid = r.Message == null ? "" : r["TemplateId"], st = r.Message == null ? r.Raw : r["Status"], oid = r.Message == null ? "" : r["ObjectId"];
            var list = r.Store.Documents.Values.SelectMany(d => d.Elements("Revision").Select(v => new { d, v }))
                .Where(x => (st == "" || A(x.v, "Status") == st) && (oid == "" || A(x.d, "ObjectId") == oid)
                            && (tid == "" || x.v.Elements("Page").Any(p => A(p, "TemplateId") == tid)))
                .Select(x => new XElement("Document", new XAttribute("DocumentId", A(x.d, "DocumentId")), new XAttribute("Name", A(x.d, "Name")),
                    new XAttribute("Title", A(x.d, "Title")), new XAttribute("Status", A(x.v, "Status")), new XAttribute("Revision", A(x.v, "Revision")),
                    new XAttribute("TemplateId", A(x.v.Elements("Page").FirstOrDefault(), "TemplateId"))));
            return Answer.Xml(new XElement("Documents", list));
        }

        /// <summary>A new current datasheet with every sheet of the template, for an object (ObjectId; 0 = a summary of the
        /// template's class view). Answers &lt;Document DocumentId Name Title Status="1"/&gt;; the client then opens it.</summary>
        [ServerMethod(Svc.D, "CreateDocument")]
        [ServerMethod(Svc.G, "CreateDocument")]
        static string CreateDocument(Request r)
        {
            Store s = r.Store;
            XElement t = s.Template(r["TemplateId"], null) ?? throw Answer.Error("There is no template " + r["TemplateId"] + ".");
            int oid = Math.Max(0, Store.I(r.Body, "ObjectId"));
            XElement o = s.Object(oid);
            if (oid > 0 && o == null) throw Answer.Error("There is no object " + oid + ".");
            string name = r["Name"].Trim();
            if (name == "") name = o != null ? A(o, "Name") : A(t, "TemplateId") + "-" + (s.Documents.Count + 1);
            if (s.Documents.Values.Any(d => A(d, "Name") == name)) name = name + " " + A(t, "TemplateId");
            if (s.Documents.Values.Any(d => A(d, "Name") == name)) throw Answer.Error("A datasheet named " + name + " already exists.");
            int id = s.NextId(s.Documents.Values, "DocumentId", 1001);
            string dimSet = A(s.Units.Elements("UnitSet").FirstOrDefault(), "Name");
            XElement rev = new XElement("Revision", new XAttribute("Status", "1"), new XAttribute("Revision", "A"));
            XElement doc = new XElement("Document", new XAttribute("DocumentId", id), new XAttribute("Name", name),
                new XAttribute("Title", name + " " + A(t, "Name")), new XAttribute("Type", oid > 0 ? "1" : "2"), new XAttribute("Scoped", "1"),
                new XAttribute("ShowClaimed", "0"), new XAttribute("ReadOnly", "0"), new XAttribute("DimensionSet", dimSet), new XAttribute("ObjectId", oid), rev);
            new XDocument(doc);
            string caseId = A(s.CasesOf(oid).FirstOrDefault(), "CaseId");
            int n = t.Elements("Sheet").Count();
            for (int i = 0; i < n; i++)
            {
                XElement page = NewPage(s, rev, t, i, oid, caseId);
                page.SetAttributeValue("PageId", s.NextId(s.AllRevisions().Concat(new[] { rev }).SelectMany(x => x.Elements("Page")), "PageId", 5001));
                rev.Add(page);
                rev.Add(PageFields(r, page, t.Elements("Sheet").ElementAt(i), oid));
            }
            var pages = rev.Elements("Page").ToList();
            pages.ForEach(p => p.Remove());
            rev.AddFirst(pages);
            s.AddDocument(doc);
            return Answer.Xml(new XElement("Document", new XAttribute("DocumentId", id), new XAttribute("Name", name), new XAttribute("Title", A(doc, "Title")), new XAttribute("Status", "1")));
        }
    }
}
