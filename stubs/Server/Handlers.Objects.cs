// Stand-in for the data server's object model behind the datasheets: an object attribute and the fields that show it
// change together, and the open datasheets are told (OnDSUpdateEvent). Knowledge-base methods compute
// an attribute from the object's other attributes; rules run methods on every object of a class.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace AZServer
{
    public static partial class Handlers
    {
        /// <summary>Runs a knowledge-base method on an object: its Attribute becomes the value of its Expression over the
        /// object's attribute values, in the case that the datasheet's field of that attribute shows (else the case-less
        /// values); every current field that shows it follows, and the open datasheets are told.</summary>
        public static void RunMethod(AZClientTools.AZWorkspace ws, XElement method, int oid, int docId)
        {
            Store s = ws.Store;
            string attr = A(method, "Attribute");
            XElement f = s.Revision(s.Document(docId), "")?.Elements().FirstOrDefault(x => Store.I(x, "ObjectId") == oid && A(x, "Attribute") == attr);
            string caseId = f == null ? "" : CaseOf(f);
            var tokens = Regex.Matches(A(method, "Expression"), @"[\d.]+|\w+|\S").Cast<Match>().Select(m => m.Value).ToList();
            int i = 0;
            double v = Evaluate(tokens, ref i, 0, n =>
            {
                double d = Store.D(ValueNode(s, oid, n, caseId, false)?.Value);
                return double.IsNaN(d) ? throw Answer.Error(A(s.Object(oid), "Name") + " has no number for " + n + ".") : d;
            });
            if (i < tokens.Count) throw Answer.Error("The method " + A(method, "Name") + " cannot be read from '" + tokens[i] + "' on.");
            ValueNode(s, oid, attr, caseId, true).Value = v.ToString("G10", CultureInfo.InvariantCulture);
            s.Save(s.Model);
            Refresh(ws, oid, attr, null);
            ws.ScheduleUpdates();
        }

        /// <summary>The value of tokens from i: level 0 a sum (+ -), 1 a product (* /), 2 a number, an attribute name,
        /// a negated value or a parenthesized expression.</summary>
        static double Evaluate(List<string> t, ref int i, int level, Func<string, double> value)
        {
            if (level == 2)
            {
                string x = i < t.Count ? t[i++] : throw Answer.Error("The expression ends too soon.");
                if (x == "-") return -Evaluate(t, ref i, 2, value);
                if (x != "(") return char.IsDigit(x[0]) || x[0] == '.' ? Store.D(x) : value(x);
                double inner = Evaluate(t, ref i, 0, value);
                if (i >= t.Count || t[i++] != ")") throw Answer.Error("The expression misses a ')'.");
                return inner;
            }
            double v = Evaluate(t, ref i, level + 1, value);
            while (i < t.Count && (level == 0 ? t[i] == "+" || t[i] == "-" : t[i] == "*" || t[i] == "/"))
            {
                string op = t[i++];
                double w = Evaluate(t, ref i, level + 1, value);
                v = op == "+" ? v + w : op == "-" ? v - w : op == "*" ? v * w : v / w;
            }
            return v;
        }
    }
}
