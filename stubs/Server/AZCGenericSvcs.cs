// Stand-in for the server's generic client services AZCGenericSvcs: the selection dialogs, the field formatter and Main.
// The server cannot be had here: the dialogs are plain WinForms lists over the workspace store (a Form whose Text is
// the title below, a ListBox "list", buttons "ok" and "cancel", and text/check boxes named by what they hold).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Linq;
using AZServer;

namespace AZCGenericSvcs
{
    /// <summary>The plain list dialog shared by all selection dialogs.</summary>
    internal static class ListDlg
    {
        /// <summary>Shows a modal list dialog; extras: text boxes by name, "?name" = a check box. Returns the form after OK, else null.</summary>
        public static Form Show(string name, string title, IList<string> items, bool multi, params string[] extras)
        {
            Form f = new Form { Name = name, Text = title, Width = 420, Height = 330 + 30 * extras.Length, StartPosition = FormStartPosition.CenterScreen,
                                FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false };
            ListBox list = new ListBox { Name = "list", Left = 12, Top = 12, Width = 380, Height = 220,
                                         SelectionMode = multi ? SelectionMode.MultiExtended : SelectionMode.One };
            list.Items.AddRange(items.Cast<object>().ToArray());
            if (items.Count > 0 && !multi) list.SelectedIndex = 0;
            f.Controls.Add(list);
            int top = 240;
            foreach (string x in extras)
            {
                if (x.StartsWith("?")) f.Controls.Add(new CheckBox { Name = x.Substring(1), Text = x.Substring(1), Left = 12, Top = top, Width = 300 });
                else
                {
                    f.Controls.Add(new Label { Name = x + "Label", Text = x, Left = 12, Top = top + 3, Width = 80 });
                    f.Controls.Add(new TextBox { Name = x, Left = 96, Top = top, Width = 296 });
                }
                top += 30;
            }
            Button ok = new Button { Name = "ok", Text = "OK", DialogResult = DialogResult.OK, Left = 236, Top = top + 8, Width = 75 };
            Button cancel = new Button { Name = "cancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 317, Top = top + 8, Width = 75 };
            f.Controls.Add(ok); f.Controls.Add(cancel);
            f.AcceptButton = ok; f.CancelButton = cancel;
            list.DoubleClick += (s, e) => { if (list.SelectedIndex >= 0) { f.DialogResult = DialogResult.OK; } };
            if (f.ShowDialog() == DialogResult.OK) return f;
            f.Dispose();
            return null;
        }

        public static int[] Selected(Form f) { return ((ListBox)f.Controls["list"]).SelectedIndices.Cast<int>().ToArray(); }
        public static string Text(Form f, string name) { return f.Controls[name].Text; }
        public static bool Checked(Form f, string name) { return ((CheckBox)f.Controls[name]).Checked; }

        public static Store StoreOf(object ws)
        {
            AZClientTools.AZWorkspace w = ws as AZClientTools.AZWorkspace;
            if (w == null || !w.Connected) throw new Exception("AZServerError: The workspace is not connected.");
            return w.Store;
        }

        public static string A(XElement e, string n) { return Store.A(e, n); }
    }

    public class AZCSelectClassDlg : IAZCSelectClassDlg
    {
        private string m_classView = "", m_mapped = "";
        private List<string> m_classes;
        private readonly List<string> m_selection = new List<string>();
        public string ClassView { set { m_classView = value ?? ""; } }
        public string ClassesMappedToField { set { m_mapped = value ?? ""; } }
        public int ClassCount { get { return m_classes == null ? 0 : m_classes.Count; } }
        public string this[int iIndex] { get { return m_classes[iIndex - 1]; } }
        public string get_Selection(int iIndex) { return m_selection[iIndex - 1]; }

        /// <summary>The classes of the class view, narrowed to the classes mapped to the field when that leaves any.</summary>
        public void LoadClassList(object pWorkspace)
        {
            Store s = ListDlg.StoreOf(pWorkspace);
            m_classes = (m_classView.Length == 0 ? s.Model.Elements("Class").Select(c => ListDlg.A(c, "Name")) : s.ClassesOfView(m_classView)).ToList();
            var mapped = m_mapped.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var both = m_classes.Where(c => mapped.Contains(c)).ToList();
            if (both.Count > 0) m_classes = both;
        }

        public bool ShowDialog(object pWorkspace, int lParentHWnd = 0)
        {
            if (m_classes == null) LoadClassList(pWorkspace);
            Form f = ListDlg.Show("AZCSelectClassDlg", "Select Class", m_classes, false);
            if (f == null) return false;
            m_selection.Clear();
            m_selection.AddRange(ListDlg.Selected(f).Select(i => m_classes[i]));
            f.Dispose();
            return m_selection.Count > 0;
        }
    }

    public class AZCSelectObjectDlg : IAZCSelectObjectDlg
    {
        private string m_classView = "", m_rule = "";
        private bool m_multi;
        private readonly List<int> m_selection = new List<int>();
        public string FilterClassView { set { m_classView = value ?? ""; } }
        public string FilterRule { set { m_rule = value ?? ""; } }
        public bool MultiSelect { set { m_multi = value; } }
        public int SelectionCount { get { return m_selection.Count; } }
        public int this[int iIndex] { get { return m_selection[iIndex - 1]; } }

        /// <summary>Objects of the class view's classes, or of the classes whose Rules name the filter rule (all when neither is set).</summary>
        public bool ShowDialog(object pWorkspace, int lParentHWnd = 0)
        {
            Store s = ListDlg.StoreOf(pWorkspace);
            var classes = s.Model.Elements("Class").Where(c =>
                (m_classView.Length == 0 || s.ClassesOfView(m_classView).Contains(ListDlg.A(c, "Name"))) &&
                (m_rule.Length == 0 || ListDlg.A(c, "Rules").Split(',', ';').Contains(m_rule)))
                .ToDictionary(c => ListDlg.A(c, "Name"), c => ListDlg.A(c, "Title"));
            var objs = s.Model.Elements("Object").Where(o => classes.ContainsKey(ListDlg.A(o, "Class"))).OrderBy(o => ListDlg.A(o, "Name")).ToList();
            Form f = ListDlg.Show("AZCSelectObjectDlg", "Select Object", objs.Select(o => ListDlg.A(o, "Name") + " (" + classes[ListDlg.A(o, "Class")] + ")").ToList(), m_multi);
            if (f == null) return false;
            m_selection.Clear();
            m_selection.AddRange(ListDlg.Selected(f).Select(i => Store.I(objs[i], "ObjectId")));
            f.Dispose();
            return m_selection.Count > 0;
        }
    }

    public class AZCSelectUnitSetDlg : IAZCSelectUnitSetDlg
    {
        private string m_selection = "";
        public string this[int iIndex] { get { return m_selection; } }

        public bool ShowDialog(object pWorkspace, int lParentHWnd = 0)
        {
            var sets = ListDlg.StoreOf(pWorkspace).Units.Elements("UnitSet").Select(u => ListDlg.A(u, "Name")).ToList();
            Form f = ListDlg.Show("AZCSelectUnitSetDlg", "Select Unit Set", sets, false);
            if (f == null) return false;
            int[] sel = ListDlg.Selected(f);
            f.Dispose();
            if (sel.Length == 0) return false;
            m_selection = sets[sel[0]];
            return true;
        }
    }

    public class AZCSelectDatasheetDlg : IAZCSelectDatasheetDlg
    {
        private int m_selection = -1;
        public int this[int iIndex] { get { return m_selection; } }
        private static readonly string[] s_status = { "", "Current", "Submitted", "Checked", "Issued" };

        /// <summary>Every datasheet of the store: "Name - Title [statuses]".</summary>
        public bool ShowDialog(object pWorkspace, int lParentHWnd = 0)
        {
            var docs = ListDlg.StoreOf(pWorkspace).Documents.Values.ToList();
            var items = docs.Select(d => ListDlg.A(d, "Name") + " - " + ListDlg.A(d, "Title") + " [" +
                string.Join(", ", d.Elements("Revision").Select(r => s_status[Math.Max(0, Math.Min(4, Store.I(r, "Status")))] +
                    (ListDlg.A(r, "Status") == "4" ? " " + ListDlg.A(r, "Revision") : ""))) + "]").ToList();
            Form f = ListDlg.Show("AZCSelectDatasheetDlg", "Select Datasheet", items, false);
            if (f == null) return false;
            int[] sel = ListDlg.Selected(f);
            f.Dispose();
            if (sel.Length == 0) return false;
            m_selection = Store.I(docs[sel[0]], "DocumentId");
            return true;
        }
    }

    public class AZCSelectCaseDlg : IAZCSelectCaseDlg
    {
        private readonly List<int> m_contexts = new List<int>();
        private List<XElement> m_cases;
        private readonly List<int> m_selection = new List<int>();
        private Store m_store;
        public int this[int iIndex] { get { return m_selection[iIndex - 1]; } }
        public int CaseCount { get { return m_cases == null ? 0 : m_cases.Count; } }
        public int get_CaseID(int lCase) { return Store.I(m_cases[lCase - 1], "CaseId"); }
        public bool RestrictedCases { set { } }
        public void AppendContext(int lOID) { if (!m_contexts.Contains(lOID)) m_contexts.Add(lOID); }

        /// <summary>The cases of the context objects (every case when there is no context).</summary>
        public void LoadCaseList(object pWorkspace)
        {
            m_store = ListDlg.StoreOf(pWorkspace);
            m_cases = m_store.Model.Elements("Case").Where(c => m_contexts.Count == 0 || m_contexts.Contains(Store.I(c, "ObjectId"))).ToList();
        }

        public bool ShowDialog(object pWorkspace, int lParentHWnd = 0)
        {
            if (m_cases == null) LoadCaseList(pWorkspace);
            var items = m_cases.Select(c => ListDlg.A(m_store.Object(Store.I(c, "ObjectId")), "Name") + ": " + ListDlg.A(c, "Name")).ToList();
            Form f = ListDlg.Show("AZCSelectCaseDlg", "Select Case", items, false);
            if (f == null) return false;
            m_selection.Clear();
            m_selection.AddRange(ListDlg.Selected(f).Select(i => Store.I(m_cases[i], "CaseId")));
            f.Dispose();
            return m_selection.Count > 0;
        }
    }

    public class AZCSelectKBDlg : IAZCSelectKBDlg
    {
        private int m_oid = -1;
        private List<XElement> m_items;
        private string m_selection = "";
        public int OID { set { m_oid = value; m_items = null; } }
        public int Count { get { return m_items == null ? 0 : m_items.Count; } }
        public string this[int iIndex] { get { return ListDlg.A(m_items[iIndex - 1], "Name"); } }
        public string Selection { get { return m_selection; } }
        public int DocumentOID { get; set; }

        /// <summary>The methods of the object's class when OID is set, else the rules.</summary>
        public void LoadList(object pWorkspace)
        {
            Store s = ListDlg.StoreOf(pWorkspace);
            string cls = ListDlg.A(s.Object(m_oid), "Class");
            m_items = m_oid > 0 ? s.Knowledge.Elements("Method").Where(m => ListDlg.A(m, "Class") == cls).ToList() : s.Knowledge.Elements("Rule").ToList();
        }

        public bool ShowDialog(object pWorkspace, int lParentHWnd = 0)
        {
            if (m_items == null) LoadList(pWorkspace);
            Form f = ListDlg.Show("AZCSelectKBDlg", m_oid > 0 ? "Select Method" : "Select Rule",
                m_items.Select(m => ListDlg.A(m, "Name") + " - " + ListDlg.A(m, "Title")).ToList(), false);
            if (f == null) return false;
            int[] sel = ListDlg.Selected(f);
            f.Dispose();
            if (sel.Length == 0) return false;
            m_selection = ListDlg.A(m_items[sel[0]], "Name");
            return true;
        }

        /// <summary>Runs a rule: each of its Methods on every object of its Class in the workspace.</summary>
        public object RunRule(string bstrName, object pWorkspace, int lParentHWnd, bool bInteractiveAllowed)
        {
            Store s = ListDlg.StoreOf(pWorkspace);
            XElement rule = s.Knowledge.Elements("Rule").FirstOrDefault(r => ListDlg.A(r, "Name") == bstrName);
            if (rule == null) throw new Exception("AZServerError: There is no rule " + bstrName + ".");
            foreach (XElement o in s.Model.Elements("Object").Where(o => ListDlg.A(o, "Class") == ListDlg.A(rule, "Class")).ToList())
                foreach (string m in ListDlg.A(rule, "Methods").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    RunMethod(m.Trim(), Store.I(o, "ObjectId"), pWorkspace, lParentHWnd, bInteractiveAllowed);
            return true;
        }

        /// <summary>Runs a method of the object's class on the object (Handlers.RunMethod).</summary>
        public object RunMethod(string bstrName, int nOID, object pWorkspace, int lParentHWnd, bool bInteractiveAllowed)
        {
            Store s = ListDlg.StoreOf(pWorkspace);
            string cls = ListDlg.A(s.Object(nOID), "Class");
            XElement m = s.Knowledge.Elements("Method").FirstOrDefault(x => string.Equals(ListDlg.A(x, "Name"), bstrName, StringComparison.OrdinalIgnoreCase) && ListDlg.A(x, "Class") == cls);
            if (m == null) throw new Exception("AZServerError: There is no method " + bstrName + " for object " + nOID + ".");
            Handlers.RunMethod((AZClientTools.AZWorkspace)pWorkspace, m, nOID, DocumentOID);
            return true;
        }
    }

    public class AZCClaimDlg : IAZCClaimDlg
    {
        private Store m_store;
        private List<XElement> m_objects = new List<XElement>();
        public int SelectedOID { get; private set; }
        public bool SelectedClaim { get; private set; }

        /// <summary>The object and its child objects.</summary>
        public void Initialize(object pWorkspace, int iOID, object vAttributeName = null)
        {
            m_store = ListDlg.StoreOf(pWorkspace);
            m_objects = m_store.Model.Elements("Object").Where(o => Store.I(o, "ObjectId") == iOID || Store.I(o, "Parent") == iOID).ToList();
            SelectedOID = iOID;
        }

        public bool ShowDialog(int lParentHWnd = 0)
        {
            Form f = ListDlg.Show("AZCClaimDlg", "Claim Object",
                m_objects.Select(o => ListDlg.A(o, "Name") + (ListDlg.A(o, "Claimed") == "1" ? " (claimed)" : "")).ToList(), false, "?exclusive");
            if (f == null) return false;
            int[] sel = ListDlg.Selected(f);
            SelectedClaim = ListDlg.Checked(f, "exclusive");
            f.Dispose();
            if (sel.Length == 0) return false;
            SelectedOID = Store.I(m_objects[sel[0]], "ObjectId");
            return true;
        }

        public void ClaimObject(object pWorkspace, object vOID = null, object vClaimExclusive = null)
        {
            Store s = ListDlg.StoreOf(pWorkspace);
            XElement o = s.Object(vOID is int ? (int)vOID : SelectedOID);
            if (o == null) throw new Exception("AZServerError: There is no such object.");
            o.SetAttributeValue("Claimed", "1");
            o.SetAttributeValue("Exclusive", vClaimExclusive is bool && (bool)vClaimExclusive ? "1" : "0");
            s.Save(o);
        }
    }

    public class AZCUnClaimDlg : IAZCUnClaimDlg
    {
        private List<XElement> m_objects = new List<XElement>();

        /// <summary>True when the object or one of its children is claimed.</summary>
        public bool Initialize(object pWorkspace, int iOID)
        {
            m_objects = ListDlg.StoreOf(pWorkspace).Model.Elements("Object")
                .Where(o => (Store.I(o, "ObjectId") == iOID || Store.I(o, "Parent") == iOID) && ListDlg.A(o, "Claimed") == "1").ToList();
            return m_objects.Count > 0;
        }

        public bool ShowDialog(int lParentHWnd = 0)
        {
            Form f = ListDlg.Show("AZCUnClaimDlg", "Unclaim Object", m_objects.Select(o => ListDlg.A(o, "Name")).ToList(), false);
            if (f == null) return false;
            f.Dispose();
            return true;
        }

        /// <summary>Unclaims the object and its claimed children.</summary>
        public void UnClaimObject(object pWorkspace, object vOID = null)
        {
            Store s = ListDlg.StoreOf(pWorkspace);
            int oid = vOID is int ? (int)vOID : -1;
            foreach (XElement o in s.Model.Elements("Object").Where(o => Store.I(o, "ObjectId") == oid || Store.I(o, "Parent") == oid))
                o.SetAttributeValue("Claimed", "0");
            s.Save(s.Model);
        }
    }

    public class AZCAssocHoldDlg : IAZCAssocHoldDlg
    {
        public bool Create { get; private set; }
        public string Reason { get; private set; }
        public int Selection { get; private set; }
        public string Name { get; private set; }

        /// <summary>The holds of the store; typing a name (text box "name", with "reason") creates a new hold.</summary>
        public bool ShowDialog(object pWorkspace, int lParentHWnd = 0)
        {
            var holds = ListDlg.StoreOf(pWorkspace).Model.Elements("Hold").ToList();
            Form f = ListDlg.Show("AZCAssocHoldDlg", "Associate Hold", holds.Select(h => ListDlg.A(h, "Name") + " - " + ListDlg.A(h, "Reason")).ToList(), false, "name", "reason");
            if (f == null) return false;
            Name = ListDlg.Text(f, "name").Trim(); Reason = ListDlg.Text(f, "reason").Trim();
            int[] sel = ListDlg.Selected(f);
            f.Dispose();
            Create = Name.Length > 0;
            Selection = sel.Length > 0 ? Store.I(holds[sel[0]], "HoldId") : -1;
            return Create || Selection > 0;
        }

        public int CreateHold(object pWorkspace, string bstrName, string bstrReason, object bstrClass = null)
        {
            Store s = ListDlg.StoreOf(pWorkspace);
            int id = s.NextId(s.Model.Elements("Hold"), "HoldId", 1);
            s.Model.Add(new XElement("Hold", new XAttribute("HoldId", id), new XAttribute("Name", bstrName ?? ""), new XAttribute("Reason", bstrReason ?? "")));
            s.Save(s.Model);
            return id;
        }
    }

    [Guid("38000201-A35F-4D89-960A-B075AD91A15F")]
    public class Main
    {
        /// <summary>Creates an object of the class (named "&lt;class&gt;-&lt;id&gt;" when no name is given).</summary>
        public int CreateObject(object pWorkspace, string className, string name)
        {
            Store s = ListDlg.StoreOf(pWorkspace);
            if (s.Class(className) == null) throw new Exception("AZServerError: There is no class " + className + ".");
            int id = s.NextId(s.Model.Elements("Object"), "ObjectId", 7001);
            s.Model.Add(new XElement("Object", new XAttribute("ObjectId", id), new XAttribute("Class", className),
                new XAttribute("Name", string.IsNullOrEmpty(name) ? className + "-" + id : name), new XAttribute("Claimed", "0")));
            s.Save(s.Model);
            return id;
        }

        public string ObjectDisplayName(object pWorkspace, int oid) { return ListDlg.A(ListDlg.StoreOf(pWorkspace).Object(oid), "Name"); }

        /// <summary>workspace.xml Framework/@ProjectStatus (not registered when the workspace is not connected).</summary>
        public EAZCTEFProjectStatus TEFProjectStatus(object pWorkspace)
        {
            AZClientTools.AZWorkspace w = pWorkspace as AZClientTools.AZWorkspace;
            if (w == null || !w.Connected) return EAZCTEFProjectStatus.azTEFNotRegistered;
            int st = Store.I(w.Store.Workspace.Element("Framework"), "ProjectStatus");
            return st < 0 ? EAZCTEFProjectStatus.azTEFNotRegistered : (EAZCTEFProjectStatus)st;
        }
    }

    /// <summary>Formats and reads back field values: real "%[*][+](g|.Pf|.P,Xe|.Ph)",
    /// integer "%[*][+]d", bool "%y|%Y|%t|%o", date "%d/%m/%Y"-like codes. '*' (or an empty real format) shows the
    /// descriptive texts: prefix and postfix around the number, or the substitution instead of it. Numbers use the
    /// current culture.</summary>
    public class AZCFieldFormatter
    {
        private string[] m_prefix = { "~", "max.", "min." }, m_postfix = { "(est.)", "max", "min" }, m_subst = { "TBD", "N/A" };

        public void Initialize(object pWorkspace)
        {
            AZClientTools.AZWorkspace w = pWorkspace as AZClientTools.AZWorkspace;
            XElement f = w == null || !w.Connected ? null : w.Store.Workspace.Element("Formatter");
            if (f == null) return;
            m_prefix = f.Elements("Prefix").Select(x => x.Value).Distinct().ToArray();
            m_postfix = f.Elements("Postfix").Select(x => x.Value).Distinct().ToArray();
            m_subst = f.Elements("Substitution").Select(x => x.Value).Distinct().ToArray();
        }

        private static Array OneBased(string[] a)
        {
            Array r = Array.CreateInstance(typeof(string), new[] { a.Length }, new[] { 1 });
            for (int i = 0; i < a.Length; i++) r.SetValue(a[i], i + 1);
            return r;
        }

        /// <summary>1-based arrays, as the real client library gives them.</summary>
        public Array PrefixStrings { get { return OneBased(m_prefix); } }
        public Array PostfixStrings { get { return OneBased(m_postfix); } }
        public Array SubstitutionStrings { get { return OneBased(m_subst); } }

        private static CultureInfo C { get { return CultureInfo.CurrentCulture; } }

        private static int Num(string s, int dflt) { int v; return int.TryParse(s, out v) ? v : dflt; }

        /// <summary>A number in a real format: g (general), .Pf (decimal), .P,Xe (scientific), .Ph (engineering).</summary>
        public static string FormatNumber(double d, string format)
        {
            string f = (format ?? "").Replace("*", "").Replace("+", "").TrimStart('%');
            char kind = f.Length > 0 ? f[f.Length - 1] : 'g';
            string body = f.Length > 0 ? f.Substring(0, f.Length - 1) : "";
            string[] pe = body.TrimStart('.').Split(',');
            int p = Num(pe[0], 2), x = pe.Length > 1 ? Num(pe[1], 2) : 2;
            string s;
            if (kind == 'f') s = d.ToString("F" + p, C);
            else if (kind == 'e' || kind == 'h')
            {
                int exp = d == 0 ? 0 : (int)Math.Floor(Math.Log10(Math.Abs(d)));
                if (kind == 'h') exp = (int)Math.Floor(exp / 3.0) * 3;
                double m = Math.Round(d / Math.Pow(10, exp), p);
                if (kind == 'e' && Math.Abs(m) >= 10) { m /= 10; exp++; }
                s = m.ToString("F" + p, C);
                if (kind == 'e' || exp != 0) s += "E" + (exp < 0 ? "-" : "+") + Math.Abs(exp).ToString(new string('0', Math.Max(1, x)));
            }
            else if (kind == 'd') s = Math.Round(d).ToString("F0", C);
            else s = d.ToString("G10", C);
            if ((format ?? "").Contains("+") && d >= 0) s = "+" + s;
            return s;
        }

        private static string Describe(string number, string prefix, string postfix, string substitution, string format, bool emptyMeansDesc)
        {
            bool desc = (format ?? "").Contains("*") || (emptyMeansDesc && string.IsNullOrEmpty(format));
            if (!desc) return number;
            if (!string.IsNullOrEmpty(substitution)) return substitution;
            return string.Join(" ", new[] { prefix, number, postfix }.Where(t => !string.IsNullOrEmpty(t)).ToArray());
        }

        public string FormatReal(object value, string prefix, string postfix, string substitution, string format)
        {
            string number = "";
            if (value is double || value is float || value is int) number = FormatNumber(Convert.ToDouble(value), format);
            else if (value is string && ((string)value).Length > 0) { double d = Store.D((string)value); if (!double.IsNaN(d)) number = FormatNumber(d, format); }
            return Describe(number, prefix, postfix, substitution, format, true);
        }

        /// <summary>Reads back a displayed value: a substitution alone gives null; else the prefix and postfix are taken off
        /// and the rest must be a number (FormatException otherwise). The format gains '*' when descriptive text was typed.</summary>
        private object Unformat(string text, ref string format, out string prefix, out string postfix, out string substitution, bool integer)
        {
            prefix = ""; postfix = ""; substitution = "";
            string t = (text ?? "").Trim();
            if (t.Length == 0) return null;
            foreach (string s in m_subst) if (string.Equals(t, s, StringComparison.OrdinalIgnoreCase)) { substitution = s; return null; }
            foreach (string p in m_prefix.OrderByDescending(p => p.Length))
                if (p.Length > 0 && t.StartsWith(p, StringComparison.OrdinalIgnoreCase)) { prefix = p; t = t.Substring(p.Length).Trim(); break; }
            foreach (string p in m_postfix.OrderByDescending(p => p.Length))
                if (p.Length > 0 && t.EndsWith(p, StringComparison.OrdinalIgnoreCase) && t.Length > p.Length) { postfix = p; t = t.Substring(0, t.Length - p.Length).Trim(); break; }
            if (t.StartsWith("+")) t = t.Substring(1);
            double d;
            if (!double.TryParse(t, NumberStyles.Float | NumberStyles.AllowThousands, C, out d) &&
                !double.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                throw new FormatException("'" + text + "' is not a number.");
            if ((prefix.Length > 0 || postfix.Length > 0) && !string.IsNullOrEmpty(format) && !format.Contains("*"))
                format = "%*" + format.TrimStart('%');
            if (integer)
            {
                if (d != Math.Floor(d) || Math.Abs(d) > int.MaxValue) throw new FormatException("'" + text + "' is not an integer.");
                return (int)d;
            }
            return d;
        }

        public object UnformatReal(string text, ref string format, out string prefix, out string postfix, out string substitution)
        {
            return Unformat(text, ref format, out prefix, out postfix, out substitution, false);
        }

        public string FormatInteger(int value, string prefix, string postfix, string substitution, string format)
        {
            string number = value.ToString(C);
            if ((format ?? "").Contains("+") && value >= 0) number = "+" + number;
            return Describe(number, prefix, postfix, substitution, format, false);
        }

        public object UnformatInteger(string text, ref string format, out string prefix, out string postfix, out string substitution)
        {
            return Unformat(text, ref format, out prefix, out postfix, out substitution, true);
        }

        /// <summary>"1"/"0" as Yes/No (%y, the default), Y/N (%Y), True/False (%t) or On/Off (%o); anything else "".</summary>
        public string FormatBool(string value, string format)
        {
            string f = (format ?? "").Replace("*", "");
            char k = f.Length > 0 ? f[f.Length - 1] : 'y';
            string[] texts = k == 'Y' ? new[] { "Y", "N" } : k == 't' ? new[] { "True", "False" } : k == 'o' ? new[] { "On", "Off" } : new[] { "Yes", "No" };
            string v = (value ?? "").Trim().ToLowerInvariant();
            if (v == "1" || v == "true" || v == "-1") return texts[0];
            if (v == "0" || v == "false") return texts[1];
            return "";
        }

        /// <summary>An OLE date in a date code (%d day, %m month, %b month name, %Y year, %y 2-digit year); "" = %Y-%m-%d.</summary>
        public string FormatDate(double oaDate, string format)
        {
            DateTime dt = DateTime.FromOADate(oaDate);
            string f = string.IsNullOrEmpty(format) ? "%Y-%m-%d" : format;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < f.Length; i++)
            {
                if (f[i] != '%' || i + 1 >= f.Length) { sb.Append(f[i]); continue; }
                char c = f[++i];
                switch (c)
                {
                    case 'd': sb.Append(dt.Day.ToString("00")); break;
                    case 'm': sb.Append(dt.Month.ToString("00")); break;
                    case 'b': sb.Append(dt.ToString("MMM", CultureInfo.InvariantCulture)); break;
                    case 'B': sb.Append(dt.ToString("MMMM", CultureInfo.InvariantCulture)); break;
                    case 'Y': sb.Append(dt.Year.ToString("0000")); break;
                    case 'y': sb.Append((dt.Year % 100).ToString("00")); break;
                    default: sb.Append('%').Append(c); break;
                }
            }
            return sb.ToString();
        }
    }
}
