// Stand-in for the server's data-model client services AZCDataModelSvcs (cache, class views, attributes):
// class views, classes and attribute types come from the workspace store's model.xml.
using System;
using System.Linq;
using System.Xml.Linq;
using AZServer;

namespace AZCDataModelSvcs
{
    public class AZCCache
    {
        private Store m_store;

        public void Initialise(object pWorkspace)
        {
            AZClientTools.AZWorkspace w = pWorkspace as AZClientTools.AZWorkspace;
            m_store = w == null ? null : w.Store;
        }

        public void ShutDown() { m_store = null; }

        public AZCClassView FindClassView(string name)
        {
            if (m_store == null) throw new Exception("AZServerError: The data model cache is not initialised.");
            if (m_store.ClassView(name) == null && m_store.Class(name) == null) throw new Exception("AZServerError: There is no class view " + name + ".");
            return new AZCClassView(m_store, name);
        }
    }

    public class AZCClassView
    {
        private readonly Store m_store;
        private readonly string m_name;
        internal AZCClassView(Store store, string name) { m_store = store; m_name = name; }
        public string Name { get { return m_name; } }

        /// <summary>"Attr", "Func[idx]::Attr" or "Assoc::Attr": the last part names an attribute of one of the view's classes.</summary>
        public AZCAttribute GetAttributeByRoute(string attributeRoute, out string deepLinkRoute)
        {
            string[] parts = (attributeRoute ?? "").Split(new[] { "::" }, StringSplitOptions.RemoveEmptyEntries);
            string attr = parts.Length == 0 ? "" : parts[parts.Length - 1].Trim(':');
            deepLinkRoute = parts.Length > 1 ? string.Join("::", parts.Take(parts.Length - 1).ToArray()) : "";
            XElement def = m_store.ClassesOfView(m_name).Select(c => m_store.Class(c)).Where(c => c != null)
                .SelectMany(c => c.Elements("Attribute")).FirstOrDefault(a => Store.A(a, "Name") == attr);
            if (def == null) throw new Exception("AZServerError: There is no attribute " + attributeRoute + " in " + m_name + ".");
            return new AZCAttribute(def);
        }
    }

    public class AZCAttribute
    {
        private readonly XElement m_def;
        internal AZCAttribute(XElement def) { m_def = def; }
        public string Name { get { return Store.A(m_def, "Name"); } }
        /// <summary>String, Real, Integer, Bool or Date.</summary>
        public string DataType { get { return Store.A(m_def, "Type"); } }
    }
}
