// Stand-in for the engineering data server's database: a workspace is a folder of plain XML files
// (workspace.xml, model.xml, units.xml, knowledge.xml, bitmaps.xml, documents/<DocumentId>.xml, templates/<TemplateId>.xml;
// see sample/README.txt). Everything is read at Connect and every change is written back to its file at once.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace AZServer
{
    public class Store
    {
        public readonly string Folder;
        public readonly XElement Workspace, Model, Units, Knowledge, Bitmaps;
        public readonly SortedDictionary<int, XElement> Documents = new SortedDictionary<int, XElement>();
        private readonly Dictionary<XElement, string> m_files = new Dictionary<XElement, string>();

        public static bool IsWorkspace(string folder)
        {
            return !string.IsNullOrEmpty(folder) && File.Exists(Path.Combine(folder, "workspace.xml"));
        }

        public Store(string folder)
        {
            if (!IsWorkspace(folder)) throw new Exception("AZServerError: No workspace in " + folder);
            Folder = Path.GetFullPath(folder);
            Workspace = Load("workspace.xml", "Workspace");
            Model = Load("model.xml", "Model");
            Units = Load("units.xml", "Units");
            Knowledge = Load("knowledge.xml", "Knowledge");
            Bitmaps = Load("bitmaps.xml", "Bitmaps");
            string docs = Path.Combine(Folder, "documents");
            if (Directory.Exists(docs))
                foreach (string f in Directory.GetFiles(docs, "*.xml"))
                {
                    XElement d = Load(Path.Combine("documents", Path.GetFileName(f)), "Document");
                    Documents[I(d, "DocumentId")] = d;
                }
        }

        private XElement Load(string rel, string rootName)
        {
            string path = Path.Combine(Folder, rel);
            XElement root = File.Exists(path) ? XDocument.Load(path).Root : new XDocument(new XElement(rootName)).Root;
            m_files[root] = path;
            return root;
        }

        /// <summary>Writes the file that holds e.</summary>
        public void Save(XElement e)
        {
            XElement root = e.AncestorsAndSelf().Last();
            string path;
            if (!m_files.TryGetValue(root, out path)) return;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            root.Document.Save(path);
        }

        /// <summary>Adds (or replaces) a document and writes documents/&lt;id&gt;.xml.</summary>
        public void AddDocument(XElement doc)
        {
            if (doc.Document == null) new XDocument(doc);
            int id = I(doc, "DocumentId");
            Documents[id] = doc;
            m_files[doc] = Path.Combine(Folder, "documents", id + ".xml");
            Save(doc);
        }

        // ---- small helpers ----
        public static string A(XElement e, string name) { XAttribute a = e == null ? null : e.Attribute(name); return a == null ? "" : a.Value; }
        public static int I(XElement e, string name) { int v; return int.TryParse(A(e, name), out v) ? v : -1; }
        public static double D(string s)
        {
            double v;
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v)) return v;
            if (double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out v)) return v;
            return double.NaN;
        }
        public static string S(double d) { return d.ToString("R", CultureInfo.InvariantCulture); }

        /// <summary>Highest id in use among the given attribute of the given elements, plus one (at least min).</summary>
        public int NextId(IEnumerable<XElement> elements, string attr, int min)
        {
            int m = min - 1;
            foreach (XElement e in elements) m = Math.Max(m, I(e, attr));
            return m + 1;
        }

        // ---- documents, revisions, pages, fields ----
        public XElement Document(int id) { XElement d; return Documents.TryGetValue(id, out d) ? d : null; }

        /// <summary>The revision of a document with the given status ("1".."4"); "" or null: the working revision
        /// (status 1..3), else the latest issued one.</summary>
        public XElement Revision(XElement doc, string status)
        {
            if (doc == null) return null;
            var revs = doc.Elements("Revision").ToList();
            if (!string.IsNullOrEmpty(status)) return revs.LastOrDefault(r => A(r, "Status") == status.Trim());
            return revs.FirstOrDefault(r => I(r, "Status") < 4) ?? revs.LastOrDefault();
        }

        public XElement WorkingRevision(XElement doc) { return doc == null ? null : doc.Elements("Revision").FirstOrDefault(r => I(r, "Status") < 4); }

        public IEnumerable<XElement> AllRevisions() { return Documents.Values.SelectMany(d => d.Elements("Revision")); }

        /// <summary>The Page element with this PageId, anywhere in the store (page ids are unique across documents).</summary>
        public XElement Page(string pageId)
        {
            return AllRevisions().SelectMany(r => r.Elements("Page")).FirstOrDefault(p => A(p, "PageId") == pageId);
        }

        public static IEnumerable<XElement> Fields(XElement rev, string pageId)
        {
            return rev.Elements().Where(e => e.Name != "Page" && A(e, "PageId") == pageId);
        }

        /// <summary>A field node by page, id (FieldId, UnitId, RevisionId or QualifierId) and row (null or "" = no row).</summary>
        public static XElement Field(XElement rev, string pageId, string id, string index)
        {
            return Fields(rev, pageId).FirstOrDefault(f =>
                (A(f, "FieldId") == id || A(f, "UnitId") == id || A(f, "RevisionId") == id || A(f, "QualifierId") == id)
                && (string.IsNullOrEmpty(index) || A(f, "Index") == "" || A(f, "Index") == index)
                && (!string.IsNullOrEmpty(index) || A(f, "Index") == "" || A(f, "Index") == "0"));
        }

        // ---- templates and bitmaps ----
        /// <summary>templates/&lt;id&gt;_&lt;check&gt;.xml when that version is kept, else templates/&lt;id&gt;.xml.</summary>
        public XElement Template(string templateId, string checkNumber)
        {
            string dir = Path.Combine(Folder, "templates");
            string path = Path.Combine(dir, templateId + "_" + checkNumber + ".xml");
            if (string.IsNullOrEmpty(checkNumber) || !File.Exists(path)) path = Path.Combine(dir, templateId + ".xml");
            if (templateId.Length == 0 || templateId.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || !File.Exists(path)) return null;
            return XDocument.Load(path).Root;
        }

        public IEnumerable<XElement> TemplateList()
        {
            string dir = Path.Combine(Folder, "templates");
            if (!Directory.Exists(dir)) return new XElement[0];
            return Directory.GetFiles(dir, "*.xml").Where(f => !Path.GetFileName(f).Contains("_")).Select(f => XDocument.Load(f).Root);
        }

        /// <summary>The template sheet of a page (its Sheet element), or null.</summary>
        public XElement TemplateSheet(XElement page)
        {
            XElement t = Template(A(page, "TemplateId"), A(page, "CheckNumber"));
            int i = I(page, "TemplatePageId");
            return t == null || i < 0 ? null : t.Elements("Sheet").ElementAtOrDefault(i);
        }

        /// <summary>Worksheet custom property values of a template sheet whose name contains the key.</summary>
        public static IEnumerable<string[]> SheetProperties(XElement sheet, string key)
        {
            if (sheet == null) yield break;
            foreach (XElement p in sheet.Elements("Property"))
                if (A(p, "Name").Contains(key))
                    yield return A(p, "Value").Split(new[] { "!!" }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>The quantity type (dimension) of a unit field: the third item of the page's UOM! property.</summary>
        public string UnitDimension(XElement page, string unitId)
        {
            foreach (string[] v in SheetProperties(TemplateSheet(page), "UOM!"))
                if (v.Length > 2 && v[1] == unitId) return v[2];
            return "";
        }

        // ---- model: classes, objects, cases ----
        public XElement Object(int oid) { return Model.Elements("Object").FirstOrDefault(o => I(o, "ObjectId") == oid); }
        public XElement Class(string name) { return Model.Elements("Class").FirstOrDefault(c => A(c, "Name") == name); }
        public XElement ClassView(string name) { return Model.Elements("ClassView").FirstOrDefault(c => A(c, "Name") == name); }

        public IEnumerable<string> ClassesOfView(string classView)
        {
            XElement cv = ClassView(classView);
            if (cv == null) return Model.Elements("Class").Select(c => A(c, "Name"));
            return A(cv, "Classes").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim());
        }

        public XElement ClassAttribute(int oid, string attribute)
        {
            XElement c = Class(A(Object(oid), "Class"));
            return c == null ? null : c.Elements("Attribute").FirstOrDefault(a => A(a, "Name") == attribute);
        }

        public string ObjectValue(int oid, string attribute)
        {
            XElement o = Object(oid);
            XElement v = o == null ? null : o.Elements("Value").FirstOrDefault(x => A(x, "Attribute") == attribute && A(x, "CaseId") == "");
            return v == null ? "" : v.Value;
        }

        public IEnumerable<XElement> CasesOf(int oid) { return Model.Elements("Case").Where(c => I(c, "ObjectId") == oid); }
    }
}
