// Stand-in for the server's field-value model: object values are kept in the base unit of their dimension (the first
// unit of units.xml) and per case (Value/@CaseId, else the case-less value); a field shows its object attribute for its
// case (Field/@CaseId, else Page/@CaseId) in the unit of the page's unit field of that dimension. Every change of an
// object value refreshes every current (status 1) field that shows it and pushes DataField updates.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace AZServer
{
    public static partial class Handlers
    {
        static XElement PageOf(XElement rev, string pageId) => rev?.Elements("Page").FirstOrDefault(p => A(p, "PageId") == pageId);
        static string Idx(Request r) => A(r.Body, "Index");
        static void AddState(XElement f, int bits) => f.SetAttributeValue("State", (Math.Max(0, Store.I(f, "State")) | bits).ToString());

        /// <summary>Value of one displayed unit of the field in the base unit (1 when the field has no unit).</summary>
        public static double Factor(Store s, XElement f)
        {
            XElement u = UnitOfField(s, f);
            if (u == null) return 1;
            XElement unit = UnitsOf(s, s.UnitDimension(PageOf(f.Parent, A(f, "PageId")), A(u, "UnitId"))).FirstOrDefault(x => A(x, "Name") == A(u, "Value"));
            double k = unit == null ? 1 : Store.D(A(unit, "Factor"));
            return double.IsNaN(k) || k == 0 ? 1 : k;
        }

        /// <summary>A number multiplied by k (10 significant digits); other text unchanged.</summary>
        public static string Conv(string v, double k)
        {
            double d = Store.D(v);
            if (k == 1 || double.IsNaN(d) || (v ?? "").Trim() == "") return v;
            return Store.S(double.Parse((d * k).ToString("G10", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture));
        }

        static string CaseOf(XElement f) => A(f, "CaseId") != "" ? A(f, "CaseId") : A(PageOf(f.Parent, A(f, "PageId")), "CaseId");

        /// <summary>The Value element of an object attribute for a case (falling back to the case-less one).</summary>
        public static XElement ValueNode(Store s, int oid, string attr, string caseId, bool create)
        {
            XElement o = s.Object(oid);
            if (o == null) return null;
            var vs = o.Elements("Value").Where(x => A(x, "Attribute") == attr).ToList();
            XElement v = vs.FirstOrDefault(x => caseId != "" && caseId != "0" && A(x, "CaseId") == caseId) ?? vs.FirstOrDefault(x => A(x, "CaseId") == "");
            if (v == null && create) o.Add(v = new XElement("Value", new XAttribute("Attribute", attr)));
            return v;
        }

        /// <summary>What a linked field shows: its object's attribute for its case, in its unit.</summary>
        public static string Shown(Store s, XElement f)
        {
            XElement v = ValueNode(s, Store.I(f, "ObjectId"), A(f, "Attribute"), CaseOf(f), false);
            return Conv(v == null ? "" : v.Value, 1 / Factor(s, f));
        }

        /// <summary>Re-reads every current field (and the edited one) that shows the object attribute; pushes the changed ones per page.</summary>
        public static void Refresh(AZClientTools.AZWorkspace ws, int oid, string attr, XElement edited)
        {
            Store s = ws.Store;
            foreach (XElement doc in s.Documents.Values.ToList())
                foreach (XElement rev in doc.Elements("Revision").Where(x => A(x, "Status") == "1" || (edited != null && x == edited.Parent)).ToList())
                {
                    var changed = new List<XElement>();
                    foreach (XElement f in rev.Elements().Where(f => Store.I(f, "ObjectId") == oid && (attr == null || A(f, "Attribute") == attr)).ToList())
                    {
                        string v = Shown(s, f);
                        if (f != edited && v == A(f, "Value")) continue;
                        f.SetAttributeValue("Value", v);
                        AddState(f, 256);
                        changed.Add(f);
                    }
                    if (changed.Count == 0) continue;
                    s.Save(doc);
                    foreach (var g in changed.GroupBy(f => A(f, "PageId"))) Dispatcher.Push(ws, rev, "DataField", g.Key, g);
                }
        }

        /// <summary>Pushes updates of the given fields, one event per page.</summary>
        static void PushFields(Request r, IEnumerable<XElement> fields, string type = "DataField")
        {
            foreach (var g in fields.GroupBy(f => A(f, "PageId"))) Dispatcher.Push(r.Workspace, g.First().Parent, type, g.Key, g);
        }

        /// <summary>Writes the request's datasheet, pushes the fields and answers "".</summary>
        static string Done(Request r, IEnumerable<XElement> fields, string type = "DataField")
        {
            r.Store.Save(r.Doc);
            PushFields(r, fields, type);
            return "";
        }

        /// <summary>Copies the named attributes that the request carries onto e (under the first name).</summary>
        static void Take(Request r, XElement e, params string[] names)
        {
            foreach (string n in names) if (r.Body.Attribute(n) != null) e.SetAttributeValue(n.EndsWith("Format") ? "Format" : n, A(r.Body, n));
        }

        /// <summary>Writes a field value: through its object attribute (base unit, field case) when linked, else on the field.</summary>
        public static void WriteField(Request r, XElement f, string value)
        {
            int oid = Store.I(f, "ObjectId");
            if (oid > 0 && A(f, "Attribute") != "" && r.Store.Object(oid) != null)
            {
                ValueNode(r.Store, oid, A(f, "Attribute"), CaseOf(f), true).Value = Conv(value, Factor(r.Store, f)) ?? "";
                r.Store.Save(r.Store.Model);
                Refresh(r.Workspace, oid, A(f, "Attribute"), f);
                return;
            }
            f.SetAttributeValue("Value", value);
            AddState(f, 256);
            Done(r, new[] { f });
        }

        static bool Valid(string kind, string v)
        {
            int i;
            return v == "" || (kind == "Real" || kind == "Date" ? !double.IsNaN(Store.D(v)) : kind == "Integer" ? int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)
                : kind != "Bool" || v == "0" || v == "1");
        }

        /// <summary>Set{Real,Integer,String,Bool,Date}Field (and _CL): "" on success; an ALERT when refused; the class-view
        /// name (plain text) when a continuous-list row has no object and no ConfirmedClass; with ConfirmedClass a new
        /// object is created in row Index (a Value that does not fit the type is the object's name).</summary>
        static string SetField(Request r, string kind)
        {
            XElement page = NeedPage(r), rev = page.Parent;
            string id = r["FieldId"], idx = Idx(r), value = A(r.Body, "Value"), cls = r["ConfirmedClass"];
            if (A(rev, "Status") == "4" || A(r.Doc, "ReadOnly") == "1") return Answer.Alert("The datasheet " + A(r.Doc, "Name") + " cannot be changed.");
            XElement f = Store.Field(rev, r["PageId"], id, idx);
            if (idx != "" && IsCL(r.Store, page) && (f == null || A(f, "Index") == idx && Store.I(f, "ObjectId") <= 0 && Proto(r.Store, page, id).Attribute("Attribute") != null))
                return cls == "" ? ClassViewOf(r.Store, page) : NewRow(r, page, int.Parse(idx), cls, id, value, Valid(kind, value) ? null : value);
            if (f == null) throw Answer.Error("There is no field " + id + " on page " + r["PageId"] + ".");
            if (Store.I(f, "State") > 0 && (Store.I(f, "State") & (1 | 2048)) != 0) return Answer.Alert("The field " + id + " is locked or read-only.");
            if (!Valid(kind, value)) return Answer.Alert("'" + value + "' is not a valid " + kind.ToLowerInvariant() + " value for " + id + ".");
            var options = A(r.Store.ClassAttribute(Store.I(f, "ObjectId"), A(f, "Attribute")), "Options").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            if (value != "" && options.Length > 0 && !options.Contains(value)) return Answer.Alert("'" + value + "' is not one of: " + string.Join(", ", options) + ".");
            Take(r, f, "Format", "Prefix", "Postfix", "Substitution");
            WriteField(r, f, kind == "Real" && value != "" ? Store.S(Store.D(value)) : value);
            return "";
        }

        // radio groups and qualifiers: SetStringField (FieldId = group or QualifierId); check boxes: SetBoolField
        [ServerMethod(Svc.D, "SetRealField")] static string SetRealField(Request r) => SetField(r, "Real");
        [ServerMethod(Svc.D, "SetIntegerField")] static string SetIntegerField(Request r) => SetField(r, "Integer");
        [ServerMethod(Svc.D, "SetStringField")] static string SetStringField(Request r) => SetField(r, "String");
        [ServerMethod(Svc.D, "SetBoolField")] static string SetBoolField(Request r) => SetField(r, "Bool");
        [ServerMethod(Svc.D, "SetDateField")] static string SetDateField(Request r) => SetField(r, "Date");

        /// <summary>Alignment as a number (also Left/Center/Right, Top/Center/Bottom).</summary>
        static string Align(string v, bool vertical)
        {
            int n;
            v = v.ToLowerInvariant();
            return int.TryParse(v, out n) ? n.ToString() : v.StartsWith("center") || v.StartsWith("middle") ? "1"
                : vertical ? (v.StartsWith("top") ? "0" : "2") : v.StartsWith("right") ? "2" : "0";
        }

        [ServerMethod(Svc.D, "SetFieldFormat")]
        static string SetFieldFormat(Request r)
        {
            XElement f = NeedField(r);
            Take(r, f, "Format", "RealFormat", "IntegerFormat", "BoolFormat", "DateFormat", "Prefix", "Postfix", "Substitution");
            foreach (string a in new[] { "Alignment", "VerticalAlignment" })
                if (r.Body.Attribute(a) != null) f.SetAttributeValue(a, Align(A(r.Body, a), a[0] == 'V'));
            return Done(r, new[] { f });
        }

        /// <summary>State bits: 1 locked, 2 secured, 4 held (with HoldId; -1 = no hold chosen); IsLocked, IsSecured or IsHeld 2 keeps each field's own bit.</summary>
        [ServerMethod(Svc.D, "SetFieldStatus")]
        static string SetFieldStatus(Request r)
        {
            var fields = r.Body.Elements("FieldId").Select(x => Store.Field(r.NeedRev(), r["PageId"], A(x, "ID"), A(x, "Index"))).Where(x => x != null).ToList();
            string hold = Store.I(r.Body, "HoldId") <= 0 ? "" : r["HoldId"]; // -1 or 0: no hold chosen
            if (r["IsHeld"] == "1" && hold == "" && fields.Any(f => A(f, "HoldId") == "")) return Answer.Alert("Choose a hold for the held fields.");
            int keep = (r["IsLocked"] == "2" ? 1 : 0) | (r["IsSecured"] == "2" ? 2 : 0) | (r["IsHeld"] == "2" ? 4 : 0);
            foreach (XElement f in fields)
            {
                f.SetAttributeValue("State", (Math.Max(0, Store.I(f, "State")) & (~7 | keep) | (r["IsLocked"] == "1" ? 1 : 0) | (r["IsSecured"] == "1" ? 2 : 0) | (r["IsHeld"] == "1" ? 4 : 0)).ToString());
                if (r["IsHeld"] != "1" && (keep & 4) == 0) f.SetAttributeValue("HoldId", null); else if (hold != "") f.SetAttributeValue("HoldId", hold);
            }
            return Done(r, fields);
        }

        /// <summary>Keeps the sketch data text and its rectangle (TargetId is the page id) and pushes the field's update, which draws it.</summary>
        [ServerMethod(Svc.D, "SetSketchField")]
        static string SetSketchField(Request r)
        {
            XElement f = Store.Field(r.NeedRev(), r["PageId"], r["FieldId"], null) ?? throw Answer.Error("There is no sketch field " + r["FieldId"] + ".");
            Take(r, f, "TLX", "TLY", "BRX", "BRY", "Value");
            AddState(f, 256);
            return Done(r, new[] { f });
        }

        // ---- annotations: ShowAnnotationField PageId FieldId X Y Value State Markup; pushed as Annotation updates ----
        [ServerMethod(Svc.D, "CreateAnnotation")]
        static string CreateAnnotation(Request r)
        {
            XElement page = NeedPage(r);
            XElement a = new XElement("ShowAnnotationField", new XAttribute("PageId", r["PageId"]),
                new XAttribute("FieldId", r.Store.NextId(r.Store.AllRevisions().SelectMany(x => x.Elements("ShowAnnotationField")), "FieldId", 9001)),
                new XAttribute("X", A(r.Body, "X")), new XAttribute("Y", A(r.Body, "Y")), new XAttribute("Value", A(r.Body, "Value")),
                new XAttribute("State", "256"), new XAttribute("Markup", A(r.Body, "Markup") == "1" ? "1" : "0"));
            page.Parent.Add(a);
            return Done(r, new[] { a }, "Annotation");
        }

        static XElement NeedAnnotation(Request r) => r.NeedRev().Elements("ShowAnnotationField").FirstOrDefault(x => A(x, "FieldId") == r["FieldId"] && A(x, "PageId") == r["PageId"])
            ?? throw Answer.Error("There is no annotation " + r["FieldId"] + " on page " + r["PageId"] + ".");

        /// <summary>Changes the text; an empty Value deletes the annotation (pushes DeleteAnnotationField).</summary>
        [ServerMethod(Svc.D, "SetAnnotation")]
        static string SetAnnotation(Request r)
        {
            XElement a = NeedAnnotation(r);
            if (A(r.Body, "Value") != "") { Take(r, a, "Value"); AddState(a, 256); return Done(r, new[] { a }, "Annotation"); }
            a.Remove();
            Dispatcher.Push(r.Workspace, r.Rev, "Annotation", r["PageId"], new[] { new XElement("DeleteAnnotationField", new XAttribute("PageId", r["PageId"]), new XAttribute("FieldId", r["FieldId"])) });
            return Done(r, new XElement[0]);
        }

        [ServerMethod(Svc.D, "MoveAnnotation")]
        static string MoveAnnotation(Request r)
        {
            XElement a = NeedAnnotation(r);
            Take(r, a, "X", "Y");
            return Done(r, new[] { a }, "Annotation");
        }
    }
}
