// Stand-in for the engineering framework ("TEF") client services AZCIGEFrameworkSvcs: a plain stand-in that records
// what it is asked in the workspace store (workspace.xml, Framework element: one Request child per call).
using System;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using AZServer;

namespace AZCIGEFrameworkSvcs
{
    internal static class FrameworkLog
    {
        public static Store StoreOf(object ws)
        {
            AZClientTools.AZWorkspace w = ws as AZClientTools.AZWorkspace;
            if (w == null || !w.Connected) throw new Exception("AZServerError: The workspace is not connected.");
            return w.Store;
        }

        public static void Record(Store s, string kind, string oids)
        {
            if (s == null) throw new Exception("AZServerError: The framework services are not initialised.");
            XElement fw = s.Workspace.Element("Framework");
            if (fw == null) s.Workspace.Add(fw = new XElement("Framework", new XAttribute("ProjectStatus", "1")));
            fw.Add(new XElement("Request", new XAttribute("Kind", kind), new XAttribute("Oids", oids ?? ""),
                new XAttribute("Time", DateTime.UtcNow.ToString("s"))));
            s.Save(fw);
        }
    }

    [Guid("38000201-7CAF-422A-A2E2-AA314A11A2A9")]
    public class AZCIGEFClientServices
    {
        private Store m_store;
        public void Initialize(object pWorkspace) { m_store = FrameworkLog.StoreOf(pWorkspace); }
        /// <summary>"Revise" is supported when workspace.xml Framework/@Revise is "1".</summary>
        public bool SupportsFeature(string feature)
        {
            return m_store != null && Store.A(m_store.Workspace.Element("Framework"), feature) == "1";
        }
        public void Publish(string csvOids) { FrameworkLog.Record(m_store, "Publish", csvOids); }
        public void FindDocsToPublish() { FrameworkLog.Record(m_store, "FindDocsToPublish", ""); }
        public void Retrieve() { FrameworkLog.Record(m_store, "Retrieve", ""); }
        public void LaunchFrameworkBrowser() { FrameworkLog.Record(m_store, "Browser", ""); }
        public void Revise(string csvOids) { FrameworkLog.Record(m_store, "Revise", csvOids); }
    }

    [Guid("38000212-7CAF-422A-A2E2-AA314A11A2A9")]
    public class AZCTaskList : IAZCTaskList
    {
        private Store m_store;
        public void Initialize(object pWorkspace) { m_store = FrameworkLog.StoreOf(pWorkspace); }
        public bool Show(int lParentHWnd = 0) { FrameworkLog.Record(m_store, "TaskList", ""); return true; }
    }
}
