// Stand-in for the server's cases and field objects: a page shows its objects for Page/@CaseId, a field may show
// another case (Field/@CaseId); objects are attached to, hidden from and deleted from fields and list rows.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace AZServer
{
    public static partial class Handlers
    {
        static XElement NeedCase(Request r)
        {
            XElement c = r.Store.Model.Elements("Case").FirstOrDefault(x => A(x, "CaseId") == r["CaseId"]);
            if (c == null) throw Answer.Error("There is no case " + r["CaseId"] + ".");
            return c;
        }

        /// <summary>Re-reads the linked fields of the pages (after a case change) and pushes the changed ones.</summary>
        static void Reread(Request r, IEnumerable<XElement> pages)
        {
            var changed = new List<XElement>();
            foreach (XElement p in pages)
                foreach (XElement f in Store.Fields(p.Parent, A(p, "PageId")).Where(f => Store.I(f, "ObjectId") > 0 && A(f, "Attribute") != ""))
                {
                    string v = Shown(r.Store, f);
                    if (v != A(f, "Value")) { f.SetAttributeValue("Value", v); changed.Add(f); }
                }
            r.Store.Save(r.Doc);
            PushFields(r, changed);
        }

        /// <summary>Every page of the case's object shows that case.</summary>
        [ServerMethod(Svc.D, "RecaseDocument")]
        static string RecaseDocument(Request r)
        {
            XElement c = NeedCase(r);
            var pages = r.NeedRev().Elements("Page").Where(p => A(p, "ObjectId") == A(c, "ObjectId")).ToList();
            if (pages.Count == 0) return Answer.Alert("The case " + A(c, "Name") + " is not a case of an object of this datasheet.");
            pages.ForEach(p => p.SetAttributeValue("CaseId", A(c, "CaseId")));
            Reread(r, pages);
            return "";
        }

        [ServerMethod(Svc.D, "SetCasePage")]
        static string SetCasePage(Request r)
        {
            XElement c = NeedCase(r), page = NeedPage(r);
            if (A(page, "ObjectId") != A(c, "ObjectId") && !Store.Fields(r.Rev, A(page, "PageId")).Any(f => A(f, "ObjectId") == A(c, "ObjectId")))
                return Answer.Alert("The case " + A(c, "Name") + " is not a case of an object of page " + A(page, "Name") + ".");
            page.SetAttributeValue("CaseId", A(c, "CaseId"));
            Reread(r, new[] { page });
            return "";
        }

        /// <summary>The raw DocumentId: the datasheet's objects (document, pages, fields with cases) as &lt;Objects&gt;&lt;ObjectId&gt;.</summary>
        [ServerMethod(Svc.D, "ListDatasheetObjects")]
        static string ListDatasheetObjects(Request r)
        {
            XElement doc = DocByRaw(r), rev = r.Store.Revision(doc, "");
            var ids = new[] { Store.I(doc, "ObjectId") }.Concat(rev.Elements("Page").Select(p => Store.I(p, "ObjectId")))
                .Concat(rev.Elements().Select(f => Store.I(f, "ObjectId")).Where(o => r.Store.CasesOf(o).Any()))
                .Where(o => o > 0 && r.Store.Object(o) != null).Distinct();
            return Answer.Xml(new XElement("Objects", ids.Select(o => new XElement("ObjectId", o))));
        }

        // ---- objects on fields ----
        [ServerMethod(Svc.D, "GetFieldObject")]
        static string GetFieldObject(Request r)
        {
            XElement f = NeedField(r);
            return Store.I(f, "ObjectId") > 0 ? Answer.Xml(new XElement("FieldObject", new XAttribute("ObjectId", A(f, "ObjectId")))) : "";
        }

        /// <summary>The attribute a field shows (or would show: a row prototype or the template Field/@Attribute).</summary>
        static string AttrOfField(Request r, XElement page, string fid)
        {
            XElement f = Store.Field(page.Parent, A(page, "PageId"), fid, Idx(r));
            return f != null && A(f, "Attribute") != "" ? A(f, "Attribute") : A(Proto(r.Store, page, fid), "Attribute");
        }

        /// <summary>ClassView of the object list (CL page) or of the view that holds the field object's class; "" = ask with ShowFieldObject.</summary>
        [ServerMethod(Svc.D, "ShowPrimaryObject")]
        static string ShowPrimaryObject(Request r)
        {
            XElement page = NeedPage(r), f = Store.Field(r.Rev, r["PageId"], r["FieldId"], Idx(r));
            string cv = "";
            if (Idx(r) != "" && IsCL(r.Store, page)) cv = ClassViewOf(r.Store, page);
            else if (f != null && Store.I(f, "ObjectId") > 0)
                cv = A(r.Store.Model.Elements("ClassView").FirstOrDefault(v => r.Store.ClassesOfView(A(v, "Name")).Contains(A(r.Store.Object(Store.I(f, "ObjectId")), "Class"))), "Name");
            return Answer.Xml(new XElement("ShowPrimaryObject", new XAttribute("ClassView", cv)));
        }

        /// <summary>With ObjectId: the field (on a CL page, the row) shows that object. Without: the candidate objects
        /// (those whose class has the field's attribute) as &lt;Objects&gt;&lt;Object ObjectId Name Class/&gt;.</summary>
        [ServerMethod(Svc.D, "ShowFieldObject")]
        static string ShowFieldObject(Request r)
        {
            XElement page = NeedPage(r);
            string attr = AttrOfField(r, page, r["FieldId"]), idx = Idx(r);
            var candidates = r.Store.Model.Elements("Object").Where(o => attr == "" || (r.Store.Class(A(o, "Class")) ?? new XElement("x")).Elements("Attribute").Any(a => A(a, "Name") == attr)).ToList();
            if (r.Body.Attribute("ObjectId") == null)
                return candidates.Count == 0 ? "" : Answer.Xml(new XElement("Objects", candidates.Select(o => new XElement("Object",
                    new XAttribute("ObjectId", A(o, "ObjectId")), new XAttribute("Name", A(o, "Name")), new XAttribute("Class", A(o, "Class"))))));
            int oid = Store.I(r.Body, "ObjectId");
            if (!candidates.Any(o => Store.I(o, "ObjectId") == oid)) return Answer.Alert("The object " + r["ObjectId"] + " cannot be shown in field " + r["FieldId"] + ".");
            if (idx != "" && IsCL(r.Store, page))
            {
                int i = int.Parse(idx);
                Change(r, page, rows => { rows = rows.Where(o => o != oid).ToList(); while (rows.Count <= i) rows.Add(0); rows[i] = oid; return rows; });
                return "";
            }
            XElement f = NeedField(r);
            f.SetAttributeValue("ObjectId", oid);
            f.SetAttributeValue("Attribute", attr);
            f.SetAttributeValue("Value", Shown(r.Store, f));
            r.Store.Save(f);
            PushFields(r, new[] { f });
            return "";
        }

        /// <summary>Takes an object off a page: its CL rows become empty rows, its other fields show nothing.</summary>
        static void HideOnPage(Request r, XElement page, int oid)
        {
            if (IsCL(r.Store, page) && RowFields(page).Any(f => Store.I(f, "ObjectId") == oid))
                Change(r, page, rows => rows.Select(o => o == oid ? 0 : o).ToList());
            var fields = Store.Fields(page.Parent, A(page, "PageId")).Where(f => Store.I(f, "ObjectId") == oid && A(f, "Index") == "").ToList();
            foreach (XElement f in fields) { f.SetAttributeValue("ObjectId", null); f.SetAttributeValue("Value", ""); }
            r.Store.Save(page);
            PushFields(r, fields);
        }

        /// <summary>Pass 1 (Confirmed="0"): one QUESTION per object (FieldId, ObjectId, Index); pass 2 acts on the listed objects.</summary>
        static string FieldObjects(Request r, bool delete)
        {
            XElement page = NeedPage(r);
            if (r["Confirmed"] != "1")
            {
                var msgs = new List<XElement>();
                foreach (XElement q in r.Body.Elements("Field"))
                {
                    XElement f = Store.Field(r.Rev, A(page, "PageId"), A(q, "FieldId"), A(q, "Index"));
                    XElement o = f == null ? null : r.Store.Object(Store.I(f, "ObjectId"));
                    if (o == null || msgs.Any(m => A(m, "ObjectId") == A(o, "ObjectId"))) continue;
                    XElement m = Answer.Msg("QUESTION", (delete ? "Delete the object " : "Hide the object ") + A(o, "Name") + (delete ? " from the workspace?" : " on this page?"));
                    m.Add(new XAttribute("FieldId", A(q, "FieldId")), new XAttribute("ObjectId", A(o, "ObjectId")));
                    if (A(q, "Index") != "") m.Add(new XAttribute("Index", A(q, "Index")));
                    msgs.Add(m);
                }
                return msgs.Count == 0 ? Answer.Info("The selected fields show no object.") : Answer.Xml(msgs);
            }
            foreach (int oid in r.Body.Elements("Field").Select(q => Store.I(q, "ObjectId")).Where(o => o > 0).Distinct().ToList())
            {
                if (!delete) { HideOnPage(r, page, oid); continue; }
                foreach (XElement doc in r.Store.Documents.Values.ToList())
                    foreach (XElement p in doc.Elements("Revision").Where(x => A(x, "Status") == "1").SelectMany(x => x.Elements("Page")).ToList())
                        if (Store.Fields(p.Parent, A(p, "PageId")).Any(f => Store.I(f, "ObjectId") == oid)) HideOnPage(r, p, oid);
                r.Store.Model.Elements().Where(e => (e.Name == "Object" || e.Name == "Case") && Store.I(e, "ObjectId") == oid).Remove();
                foreach (XElement child in r.Store.Model.Elements("Object").Where(o => Store.I(o, "Parent") == oid)) child.SetAttributeValue("Parent", null);
                r.Store.Save(r.Store.Model);
            }
            return "";
        }

        [ServerMethod(Svc.D, "HideFieldObjects")] static string HideFieldObjects(Request r) { return FieldObjects(r, false); }
        [ServerMethod(Svc.D, "DeleteFieldObjects")] static string DeleteFieldObjects(Request r) { return FieldObjects(r, true); }

        // ---- cases on fields ----
        static XElement NeedObjectField(Request r)
        {
            XElement f = NeedField(r);
            if (Store.I(f, "ObjectId") <= 0 || A(f, "Attribute") == "") throw Answer.Error("The field " + r["FieldId"] + " shows no object.");
            return f;
        }

        static XElement CaseOfObject(Request r, XElement f)
        {
            XElement c = NeedCase(r);
            if (A(c, "ObjectId") != A(f, "ObjectId")) throw Answer.Error("The case " + A(c, "Name") + " is not a case of " + A(r.Store.Object(Store.I(f, "ObjectId")), "Name") + ".");
            return c;
        }

        /// <summary>Pass 1: a Message (empty, or a question when the field already shows its own case); pass 2 (CaseId): the field shows that case.</summary>
        [ServerMethod(Svc.D, "ShowFieldCase")]
        static string ShowFieldCase(Request r)
        {
            XElement f = NeedObjectField(r);
            if (r.Body.Attribute("CaseId") == null)
            {
                XElement cur = r.Store.Model.Elements("Case").FirstOrDefault(c => A(c, "CaseId") == A(f, "CaseId"));
                return Answer.Xml(Answer.Msg("QUESTION", cur == null ? "" : "The field shows case " + A(cur, "Name") + ". Show another case?"));
            }
            f.SetAttributeValue("CaseId", A(CaseOfObject(r, f), "CaseId"));
            f.SetAttributeValue("Value", Shown(r.Store, f));
            r.Store.Save(f);
            PushFields(r, new[] { f });
            return "";
        }

        /// <summary>The field shows its page's case again; an ALERT message when it showed it already.</summary>
        [ServerMethod(Svc.D, "HideFieldCase")]
        static string HideFieldCase(Request r)
        {
            XElement f = NeedObjectField(r);
            if (A(f, "CaseId") == "") return Answer.Xml(Answer.Msg("ALERT", "The field " + r["FieldId"] + " shows no case of its own."));
            f.SetAttributeValue("CaseId", null);
            f.SetAttributeValue("Value", Shown(r.Store, f));
            r.Store.Save(f);
            PushFields(r, new[] { f });
            return "";
        }

        /// <summary>Pass 1 checks the field; pass 2 (CaseId) copies its value into that case of its object (a case value).</summary>
        [ServerMethod(Svc.D, "CopyFieldCase")]
        static string CopyFieldCase(Request r)
        {
            XElement f = NeedObjectField(r);
            if (r.Body.Attribute("CaseId") == null) return "";
            XElement c = CaseOfObject(r, f), o = r.Store.Object(Store.I(f, "ObjectId"));
            XElement v = o.Elements("Value").FirstOrDefault(x => A(x, "Attribute") == A(f, "Attribute") && A(x, "CaseId") == A(c, "CaseId"));
            if (v == null) o.Add(v = new XElement("Value", new XAttribute("Attribute", A(f, "Attribute")), new XAttribute("CaseId", A(c, "CaseId"))));
            v.Value = Conv(A(f, "Value"), Factor(r.Store, f)) ?? "";
            r.Store.Save(o);
            Refresh(r.Workspace, Store.I(f, "ObjectId"), A(f, "Attribute"), null);
            return "";
        }
    }
}
