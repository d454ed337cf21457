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
        [ServerMethod(Svc.G, "ListClasses"), ServerMethod(Svc.D, "ListClasses")]
        static string ListClasses(Request r)
        {
            var names = r.Store.ClassesOfView(r["ClassView"]).ToList();
            return Answer.Xml(new XElement("Classes", new XAttribute("ClassView", r["ClassView"]),
                r.Store.Model.Elements("Class").Where(c => names.Contains(A(c, "Name"))).Select(c => new XElement("Class", c.Attribute("Name"), c.Attribute("Title")))));
        }

        /// <summary>The datasheet types: &lt;Templates&gt;&lt;Template TemplateId Name CheckNumber ClassView/&gt; (of the ClassView when given).</summary>
        [ServerMethod(Svc.G, "ListTemplates"), ServerMethod(Svc.D, "ListTemplates")]
        static string ListTemplates(Request r)
        {
            return Answer.Xml(new XElement("Templates", r.Store.TemplateList().Select(t => new XElement("Template", t.Attribute("TemplateId"), t.Attribute("Name"), t.Attribute("CheckNumber"),
                new XAttribute("ClassView", A(t.Elements("DocProperty").FirstOrDefault(p => A(p, "Name") == "TemplateClassViewName"), "Value"))))
                .Where(x => r["ClassView"] == "" || A(x, "ClassView") == r["ClassView"])));
        }

        /// <summary>Datasheets by type (TemplateId of a page), status (a revision with that status; e.g. "2" = submitted) and
        /// object: &lt;Documents&gt;&lt;Document DocumentId Name Title Status Revision TemplateId/&gt;, one per matching revision.</summary>
        [ServerMethod(Svc.G, "ListDocuments"), ServerMethod(Svc.D, "ListDocuments")]
        static string ListDocuments(Request r)
        {
            return Answer.Xml(new XElement("Documents", r.Store.Documents.Values.SelectMany(d => d.Elements("Revision").Select(v => new XElement("Document",
                d.Attribute("DocumentId"), d.Attribute("Name"), d.Attribute("Title"), v.Attribute("Status"), v.Attribute("Revision"), d.Attribute("ObjectId"),
                new XAttribute("TemplateId", A(v.Element("Page"), "TemplateId"))))).Where(x => new[] { "TemplateId", "Status", "ObjectId" }.All(n => r[n] == "" || A(x, n) == r[n]))));
        }

        /// <summary>A new current datasheet with every sheet of the template, for an object (ObjectId; 0 = a summary of the
        /// template's class view). Answers &lt;Document DocumentId Name Title Status="1"/&gt;; the client then opens it.</summary>
        [ServerMethod(Svc.D, "CreateDocument"), ServerMethod(Svc.G, "CreateDocument")]
        static string CreateDocument(Request r)
        {
            Store s = r.Store;
            XElement t = s.Template(r["TemplateId"], null) ?? throw Answer.Error("There is no template " + r["TemplateId"] + ".");
            int oid = Math.Max(0, Store.I(r.Body, "ObjectId"));
            XElement o = s.Object(oid);
            if (oid > 0 && o == null) throw Answer.Error("There is no object " + oid + ".");
            string name = r["Name"].Trim() != "" ? r["Name"].Trim() : o != null ? A(o, "Name") : A(t, "TemplateId") + "-" + (s.Documents.Count + 1);
            if (s.Documents.Values.Any(d => A(d, "Name") == name)) name += " " + A(t, "TemplateId");
            if (s.Documents.Values.Any(d => A(d, "Name") == name)) throw Answer.Error("A datasheet named " + name + " already exists.");
            XElement rev = new XElement("Revision", new XAttribute("Status", "1"), new XAttribute("Revision", "A"));
            XElement doc = new XElement("Document", new XAttribute("DocumentId", s.NextId(s.Documents.Values, "DocumentId", 1001)), new XAttribute("Name", name),
                new XAttribute("Title", name + " " + A(t, "Name")), new XAttribute("Type", oid > 0 ? "1" : "2"), new XAttribute("Scoped", "1"), new XAttribute("ShowClaimed", "0"),
                new XAttribute("ReadOnly", "0"), new XAttribute("DimensionSet", A(s.Units.Element("UnitSet"), "Name")), new XAttribute("ObjectId", oid), rev);
            var sheets = t.Elements("Sheet").ToList();
            for (int i = 0; i < sheets.Count; i++)
            {
                XElement page = NewPage(s, t, i, oid, A(s.CasesOf(oid).FirstOrDefault(), "CaseId"), s.NextId(s.AllRevisions().Concat(new[] { rev }).SelectMany(x => x.Elements("Page")), "PageId", 5001));
                rev.Add(page);
                rev.Add(PageFields(r, page, sheets[i], oid));
            }
            var pages = rev.Elements("Page").ToList();
            pages.ForEach(p => p.Remove());
            rev.AddFirst(pages);
            s.AddDocument(doc);
            return Answer.Xml(new XElement("Document", doc.Attribute("DocumentId"), doc.Attribute("Name"), doc.Attribute("Title"), rev.Attribute("Status")));
        }
    }
}
