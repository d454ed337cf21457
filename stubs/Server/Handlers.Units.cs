// Stand-in for the server's display units: a unit field (ShowUnit) sets the unit of the page's value fields of its
// dimension; changing it converts their values with the units.xml factors and pushes UnitField and DataField updates.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace AZServer
{
    public static partial class Handlers
    {
        /// <summary>Sets the unit fields that unitFor names a new unit for (by dimension) and converts the values shown in them.</summary>
        static void Reunit(Request r, XElement rev, Func<XElement, string, string> unitFor)
        {
            Store s = r.Store;
            var valueFields = rev.Elements("ShowRealField").Where(f => A(f, "Attribute") != "" && !double.IsNaN(Store.D(A(f, "Value")))).ToList();
            var before = valueFields.ToDictionary(f => f, f => Factor(s, f));
            var units = new List<XElement>();
            foreach (var u in UnitFields(s, rev).ToList())
            {
                string nu = unitFor(u.Key, u.Value);
                if (nu == null || nu == A(u.Key, "Value")) continue;
                if (!UnitsOf(s, u.Value).Any(x => A(x, "Name") == nu)) throw Answer.Error("There is no unit " + nu + " of " + u.Value + ".");
                u.Key.SetAttributeValue("Value", nu);
                units.Add(u.Key);
            }
            var changed = valueFields.Where(f => before[f] != Factor(s, f)).ToList();
            foreach (XElement f in changed)   // a current field re-reads its object (exact), an older one is converted
                f.SetAttributeValue("Value", A(rev, "Status") == "1" && s.Object(Store.I(f, "ObjectId")) != null ? Shown(s, f) : Conv(A(f, "Value"), before[f] / Factor(s, f)));
            s.Save(rev);
            PushFields(r, units, "UnitField");
            PushFields(r, changed);
        }

        /// <summary>UnitIndex = the position in the GetUnits list of the unit field's dimension.</summary>
        [ServerMethod(Svc.D, "SetUnit")]
        static string SetUnit(Request r)
        {
            XElement page = NeedPage(r), u = Store.Field(r.Rev, r["PageId"], r["UnitId"], null);
            if (u == null || u.Name != "ShowUnit") throw Answer.Error("There is no unit field " + r["UnitId"] + " on page " + A(page, "Name") + ".");
            string dim = r.Store.UnitDimension(page, r["UnitId"]);
            XElement unit = UnitsOf(r.Store, dim).ElementAtOrDefault(Store.I(r.Body, "UnitIndex"));
            if (unit == null) return Answer.Alert("There is no unit number " + r["UnitIndex"] + " of " + dim + ".");
            Reunit(r, r.Rev, (x, d) => x == u ? A(unit, "Name") : null);
            return "";
        }

        [ServerMethod(Svc.D, "ChangeDimensionSet")]
        static string ChangeDimensionSet(Request r)
        {
            XElement rev = r.NeedRev(), set = r.Store.Units.Elements("UnitSet").FirstOrDefault(x => A(x, "Name") == r["DimensionSet"]);
            if (set == null) throw Answer.Error("There is no dimension set " + r["DimensionSet"] + ".");
            r.Doc.SetAttributeValue("DimensionSet", A(set, "Name"));
            Reunit(r, rev, (x, d) => A(set.Elements("Use").FirstOrDefault(u => A(u, "Dimension") == d), "Unit") is string n && n != "" ? n : null);
            r.Store.Save(r.Doc);
            return "";
        }

        [ServerMethod(Svc.D, "ChangeDimensionUnit")]
        static string ChangeDimensionUnit(Request r)
        {
            XElement rev = r.NeedRev();
            if (!UnitsOf(r.Store, r["Dimension"]).Any(x => A(x, "Name") == r["Unit"])) throw Answer.Error("There is no unit " + r["Unit"] + " of " + r["Dimension"] + ".");
            Reunit(r, rev, (x, d) => d == r["Dimension"] ? r["Unit"] : null);
            return "";
        }
    }
}
