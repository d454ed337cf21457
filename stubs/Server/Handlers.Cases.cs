// Stand-in for the server's cases and field objects: a page shows its objects for Page/@CaseId, a field may show
// another case (Field/@CaseId); objects are attached to, hidden from and deleted from fields and list rows.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace AZServer
{
    public static partial class Handlers
    {
        static XElement NeedCase(Request r) => r.Store.Model.Elements("Case").FirstOrDefault(x => A(x, "CaseId") == r["CaseId"]) ?? throw Answer.Error("There is no case " + r["CaseId"] + ".");

        /// <summary>The pages show the case; their changed linked fields are pushed.</summary>
        static string Recase(Request r, XElement c, List<XElement> pages)
        {
            if (pages.Count == 0) return Answer.Alert("The case " + A(c, "Name") + " is not a case of an object of these pages.");
            pages.ForEach(p => p.SetAttributeValue("CaseId", A(c, "CaseId")));
            var changed = pages.SelectMany(p => Store.Fields(p.Parent, A(p, "PageId"))).Where(f => Store.I(f, "ObjectId") > 0 && A(f, "Attribute") != "" && Shown(r.Store, f) != A(f, "Value")).ToList();
            changed.ForEach(f => f.SetAttributeValue("Value", Shown(r.Store, f)));
            return Done(r, changed);
        }

        /// <summary>Every page of the case's object shows that case.</summary>
        [ServerMethod(Svc.D, "RecaseDocument")]
        static string RecaseDocument(Request r) { XElement c = NeedCase(r); return Recase(r, c, r.NeedRev().Elements("Page").Where(p => A(p, "ObjectId") == A(c, "ObjectId")).ToList()); }

        [ServerMethod(Svc.D, "SetCasePage")]
        static string SetCasePage(Request r)
        {
            XElement c = NeedCase(r), page = NeedPage(r);
            return Recase(r, c, Store.Fields(r.Rev, A(page, "PageId")).Concat(new[] { page }).Any(f => A(f, "ObjectId") == A(c, "ObjectId")) ? new List<XElement> { page } : new List<XElement>());
        }

        /// <summary>The raw DocumentId: the datasheet's objects (document, pages, fields with cases) as &lt;Objects&gt;&lt;ObjectId&gt;.</summary>
        [ServerMethod(Svc.D, "ListDatasheetObjects")]
        static string ListDatasheetObjects(Request r)
        {
            XElement doc = DocByRaw(r), rev = r.Store.Revision(doc, "");
            var ids = new[] { doc }.Concat(rev.Elements("Page")).Concat(rev.Elements().Where(f => r.Store.CasesOf(Store.I(f, "ObjectId")).Any()))
                .Select(e => Store.I(e, "ObjectId")).Where(o => r.Store.Object(o) != null).Distinct();
            return Answer.Xml(new XElement("Objects", ids.Select(o => new XElement("ObjectId", o))));
        }

        [ServerMethod(Svc.D, "GetFieldObject")]
        static string GetFieldObject(Request r) { XElement f = NeedField(r); return Store.I(f, "ObjectId") > 0 ? Answer.Xml(new XElement("FieldObject", f.Attribute("ObjectId"))) : ""; }

        /// <summary>ClassView of the object list (CL row) or of the view that holds the field object's class; "" = ask with ShowFieldObject.</summary>
        [ServerMethod(Svc.D, "ShowPrimaryObject")]
        static string ShowPrimaryObject(Request r)
        {
            XElement page = NeedPage(r), o = r.Store.Object(Store.I(Store.Field(r.Rev, r["PageId"], r["FieldId"], Idx(r)), "ObjectId"));
            string cv = Idx(r) != "" && IsCL(r.Store, page) ? ClassViewOf(r.Store, page)
                : A(r.Store.Model.Elements("ClassView").FirstOrDefault(v => o != null && r.Store.ClassesOfView(A(v, "Name")).Contains(A(o, "Class"))), "Name");
            return Answer.Xml(new XElement("ShowPrimaryObject", new XAttribute("ClassView", cv)));
        }

        /// <summary>With ObjectId the field (on a CL page, the row) shows that object; without, the candidates (objects whose
        /// class has the field's attribute) as &lt;Objects&gt;&lt;Object ObjectId Name Class/&gt;.</summary>
        [ServerMethod(Svc.D, "ShowFieldObject")]
        static string ShowFieldObject(Request r)
        {
            XElement page = NeedPage(r), f = Store.Field(r.Rev, r["PageId"], r["FieldId"], Idx(r));
            string attr = f != null && A(f, "Attribute") != "" ? A(f, "Attribute") : A(Proto(r.Store, page, r["FieldId"]), "Attribute");
            // a field that shows no object attribute has no object to show
            var cands = r.Store.Model.Elements("Object").Where(o => attr != "" && r.Store.Class(A(o, "Class"))?.Elements("Attribute").Any(a => A(a, "Name") == attr) == true).ToList();
            if (r.Body.Attribute("ObjectId") == null)
                return cands.Count == 0 ? "" : Answer.Xml(new XElement("Objects", cands.Select(o => new XElement("Object", o.Attribute("ObjectId"), o.Attribute("Name"), o.Attribute("Class")))));
            int oid = Store.I(r.Body, "ObjectId"), i;
            if (!cands.Any(o => Store.I(o, "ObjectId") == oid)) return Answer.Alert("The object " + oid + " cannot be shown in field " + r["FieldId"] + ".");
            if (int.TryParse(Idx(r), out i) && IsCL(r.Store, page))
            {
                Change(r, page, rows => { rows = rows.Select(o => o == oid ? 0 : o).ToList(); while (rows.Count <= i) rows.Add(0); rows[i] = oid; return rows; });
                return "";
            }
            f = f ?? throw Answer.Error("There is no field " + r["FieldId"] + ".");
            f.SetAttributeValue("ObjectId", oid);
            f.SetAttributeValue("Attribute", attr);
            f.SetAttributeValue("Value", Shown(r.Store, f));
            return Done(r, new[] { f });
        }

        /// <summary>Takes an object off a page: its CL rows become empty rows, its other fields show nothing.</summary>
        static void HideOnPage(Request r, XElement page, int oid)
        {
            if (RowFields(page).Any(f => Store.I(f, "ObjectId") == oid)) Change(r, page, rows => rows.Select(o => o == oid ? 0 : o).ToList());
            var fields = Store.Fields(page.Parent, A(page, "PageId")).Where(f => Store.I(f, "ObjectId") == oid).ToList();
            fields.ForEach(f => { f.SetAttributeValue("ObjectId", null); f.SetAttributeValue("Value", ""); });
            r.Store.Save(page);
            PushFields(r, fields);
        }

        /// <summary>Pass 1 (Confirmed="0"): one QUESTION per object (FieldId, ObjectId, Index); pass 2 acts on the listed objects.
        /// Deleting removes the object (and its cases) from the workspace and from every current datasheet.</summary>
        static string FieldObjects(Request r, bool delete)
        {
            XElement page = NeedPage(r);
            if (r["Confirmed"] != "1")
            {
                var msgs = new List<XElement>();
                foreach (XElement q in r.Body.Elements("Field"))
                {
                    XElement o = r.Store.Object(Store.I(Store.Field(r.Rev, A(page, "PageId"), A(q, "FieldId"), A(q, "Index")), "ObjectId")), m;
                    if (o == null || msgs.Any(x => A(x, "ObjectId") == A(o, "ObjectId"))) continue;
                    msgs.Add(m = Answer.Msg("QUESTION", (delete ? "Delete " : "Hide ") + A(o, "Name") + (delete ? " from the workspace?" : " on this page?")));
                    m.Add(q.Attribute("FieldId"), o.Attribute("ObjectId"), q.Attribute("Index"));
                }
                return msgs.Count == 0 ? Answer.Info("The selected fields show no object.") : Answer.Xml(msgs);
            }
            foreach (int oid in r.Body.Elements("Field").Select(q => Store.I(q, "ObjectId")).Where(o => o > 0).Distinct().ToList())
            {
                if (!delete) { HideOnPage(r, page, oid); continue; }
                foreach (XElement p in r.Store.Documents.Values.SelectMany(d => d.Elements("Revision")).Where(x => A(x, "Status") == "1").SelectMany(x => x.Elements("Page")).ToList())
                    if (Store.Fields(p.Parent, A(p, "PageId")).Any(f => Store.I(f, "ObjectId") == oid)) HideOnPage(r, p, oid);
                r.Store.Model.Elements().Where(e => (e.Name == "Object" || e.Name == "Case") && Store.I(e, "ObjectId") == oid).Remove();
                r.Store.Model.Elements("Object").Attributes("Parent").Where(a => a.Value == oid.ToString()).Remove();
                r.Store.Save(r.Store.Model);
            }
            return "";
        }

        [ServerMethod(Svc.D, "HideFieldObjects")] static string HideFieldObjects(Request r) => FieldObjects(r, false);
        [ServerMethod(Svc.D, "DeleteFieldObjects")] static string DeleteFieldObjects(Request r) => FieldObjects(r, true);

        // ---- cases on fields ----
        /// <summary>The field and (with CaseId) a case of its object.</summary>
        static XElement ObjectField(Request r, out XElement c)
        {
            XElement f = NeedField(r);
            if (Store.I(f, "ObjectId") <= 0 || A(f, "Attribute") == "") throw Answer.Error("The field " + r["FieldId"] + " shows no object.");
            c = r.Body.Attribute("CaseId") == null ? null : NeedCase(r);
            if (c != null && A(c, "ObjectId") != A(f, "ObjectId")) throw Answer.Error("The case " + A(c, "Name") + " is not a case of " + A(r.Store.Object(Store.I(f, "ObjectId")), "Name") + ".");
            return f;
        }

        static string ShowCase(Request r, XElement f, XElement c)
        {
            f.SetAttributeValue("CaseId", c?.Attribute("CaseId").Value);
            f.SetAttributeValue("Value", Shown(r.Store, f));
            return Done(r, new[] { f });
        }

        /// <summary>Pass 1: a Message (a question when the field already shows a case of its own, else empty); pass 2 (CaseId): the field shows that case.</summary>
        [ServerMethod(Svc.D, "ShowFieldCase")]
        static string ShowFieldCase(Request r)
        {
            XElement c, f = ObjectField(r, out c), cur = r.Store.Model.Elements("Case").FirstOrDefault(x => A(x, "CaseId") == A(f, "CaseId"));
            return c != null ? ShowCase(r, f, c) : Answer.Xml(Answer.Msg("QUESTION", cur == null ? "" : "The field shows case " + A(cur, "Name") + ". Show another case?"));
        }

        /// <summary>The field shows its page's case again; an ALERT message when it did already.</summary>
        [ServerMethod(Svc.D, "HideFieldCase")]
        static string HideFieldCase(Request r)
        {
            XElement c, f = ObjectField(r, out c);
            return A(f, "CaseId") == "" ? Answer.Xml(Answer.Msg("ALERT", "The field " + r["FieldId"] + " shows no case of its own.")) : ShowCase(r, f, null);
        }

        /// <summary>Pass 1 checks the field; pass 2 (CaseId) copies its value into that case of its object (a case value).</summary>
        [ServerMethod(Svc.D, "CopyFieldCase")]
        static string CopyFieldCase(Request r)
        {
            XElement c, f = ObjectField(r, out c), o = r.Store.Object(Store.I(f, "ObjectId"));
            if (c == null) return "";
            XElement v = o.Elements("Value").FirstOrDefault(x => A(x, "Attribute") == A(f, "Attribute") && A(x, "CaseId") == A(c, "CaseId"));
            if (v == null) o.Add(v = new XElement("Value", f.Attribute("Attribute"), c.Attribute("CaseId")));
            v.Value = Conv(A(f, "Value"), Factor(r.Store, f)) ?? "";
            r.Store.Save(o);
            Refresh(r.Workspace, Store.I(f, "ObjectId"), A(f, "Attribute"), null);
            return "";
        }
    }
}
