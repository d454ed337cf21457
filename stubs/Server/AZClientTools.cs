// Stand-in for the engineering data server's client library AZClientTools (Globals, AZWorkspace, AZDataServiceCall).
// The server cannot be had here: a workspace is a folder (AZServer.Store) that the environment variable
// LORRINOR_WORKSPACE names, and every request is answered from it (AZServer.Dispatcher).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AZServer;

namespace AZClientTools
{
    public class Globals : IGlobals
    {
        public const string MonikerPrefix = "lorrinor:";
        public const string WorkspaceVariable = "LORRINOR_WORKSPACE";

        public string Version { get { return "12.0 (LorriNor stand-in)"; } }

        public void ShowStandardAboutDialog(int ParentHwnd = 0)
        {
            using (Form f = new Form { Name = "AZAboutDlg", Text = "About AZ Data Server", Width = 360, Height = 160, StartPosition = FormStartPosition.CenterScreen })
            {
                f.Controls.Add(new Label { Name = "text", Text = "AZ Data Server client " + Version, Left = 12, Top = 12, Width = 320 });
                // the suite's version, as the calling program carries it (its BelneLia.ABEVersionInfo)
                Type suite = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType("BelneLia.ABEVersionInfo")).FirstOrDefault(t => t != null);
                if (suite != null)
                    f.Controls.Add(new Label { Name = "product", Left = 12, Top = 40, Width = 320, Height = 36,
                        Text = suite.GetField("ProductName").GetRawConstantValue() + " version " + suite.GetField("FileVersion").GetRawConstantValue() });
                Button ok = new Button { Name = "ok", Text = "OK", DialogResult = DialogResult.OK, Left = 250, Top = 80 };
                f.Controls.Add(ok); f.AcceptButton = ok; f.CancelButton = ok;
                f.ShowDialog();
            }
        }

        /// <summary>The plain stand-in of the sign-in service: shows nothing, points the workspace at the folder that
        /// LORRINOR_WORKSPACE names, and accepts (false when it is unset or holds no workspace).</summary>
        public bool ShowLogonDialog(AZWorkspace Workspace, int ParentHwnd = 0)
        {
            string folder = Environment.GetEnvironmentVariable(WorkspaceVariable);
            if (!Store.IsWorkspace(folder)) return false;
            Workspace.Folder = Path.GetFullPath(folder);
            return true;
        }

        public void ShowErrorDialog(string Description, object Headline = null, object Title = null, int ParentHwnd = 0)
        {
            MessageBox.Show((Headline as string ?? "") + "\n" + Description, Title as string ?? "AZ Data Server", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public string GetWorkspaceMoniker(AZWorkspace pWSpace)
        {
            if (pWSpace == null || pWSpace.Folder == null) throw new Exception("AZServerError: The workspace is not connected.");
            return MonikerPrefix + pWSpace.Folder;
        }

        public void ConnectWorkspaceUsingMoniker(AZWorkspace pWSpace, string strMoniker)
        {
            string folder = strMoniker != null && strMoniker.StartsWith(MonikerPrefix) ? strMoniker.Substring(MonikerPrefix.Length) : null;
            if (!Store.IsWorkspace(folder)) throw new Exception("AZServerError: No workspace for the moniker '" + strMoniker + "'.");
            pWSpace.Folder = Path.GetFullPath(folder);
            pWSpace.Connect();
        }
    }

    public class AZWorkspace : IAZWorkspaceEvents_Event
    {
        public string Application { get; set; }
        /// <summary>The workspace folder (set by the logon or the moniker).</summary>
        public string Folder { get; set; }
        /// <summary>The store of the connected workspace (null when not connected).</summary>
        public Store Store { get; private set; }
        public bool Connected { get { return Store != null; } }
        public bool NotificationsEnabled { get; private set; }
        /// <summary>"DocumentId:Status" of the documents the client has open.</summary>
        public readonly HashSet<string> OpenDocuments = new HashSet<string>();
        private readonly Queue<string[]> m_updates = new Queue<string[]>();

        /// <summary>The workspace path as the status bar shows it (4 '/' = a project workspace).</summary>
        public string Workspace { get { return Store == null ? "" : AZServer.Store.A(Store.Workspace, "Path"); } }

        /// <summary>{host, database, user}.</summary>
        public object Extra
        {
            get
            {
                System.Xml.Linq.XElement w = Store == null ? null : Store.Workspace;
                return new object[] { AZServer.Store.A(w, "Host"), AZServer.Store.A(w, "Database"), AZServer.Store.A(w, "User") };
            }
        }

        public void Connect()
        {
            if (Folder == null) throw new Exception("AZServerError: No workspace was chosen.");
            Store = new Store(Folder);
            OpenDocuments.Clear();
            NotificationsEnabled = true;
        }

        public void Close()
        {
            Store = null;
            OpenDocuments.Clear();
            m_updates.Clear();
        }

        /// <summary>Server-pushed updates are raised only while enabled (on from Connect).</summary>
        public void EnableServerNotifications(bool enable, int param) { NotificationsEnabled = enable; }

        public AZDataServiceCall NewDataServiceCall() { return new AZDataServiceCall(this); }

        public event IAZWorkspaceEvents_OnWarningMessageEventHandler OnWarningMessage;
        public event IAZWorkspaceEvents_OnErrorMessageEventHandler OnErrorMessage;
        public event IAZWorkspaceEvents_OnDSUpdateEventEventHandler OnDSUpdateEvent;
        public event IAZWorkspaceEvents_OnKBDialogRequestEventHandler OnKBDialogRequest;

        /// <summary>Queues an update (header, body); it is raised after the current request has returned.</summary>
        public void QueueUpdate(string header, string body) { m_updates.Enqueue(new[] { header, body }); }

        /// <summary>Raises the queued updates once the request has been answered, at the end of every request.
        /// (Posting them to the message loop loses them on Mono.)</summary>
        internal void ScheduleUpdates()
        {
            if (m_updates.Count == 0) return;
            RaiseUpdates();
        }

        /// <summary>Raises every queued OnDSUpdateEvent now (only while notifications are enabled).</summary>
        public void RaiseUpdates()
        {
            while (m_updates.Count > 0)
            {
                string[] u = m_updates.Dequeue();
                if (NotificationsEnabled && OnDSUpdateEvent != null) OnDSUpdateEvent(u[0], u[1]);
            }
        }
    }

    public class AZDataServiceCall
    {
        private readonly AZWorkspace m_workspace;
        public AZDataServiceCall() { }
        internal AZDataServiceCall(AZWorkspace ws) { m_workspace = ws; }

        public string ServiceName { get; set; }
        public string ServiceMethod { get; set; }
        public string CommandText { get; set; }
        public bool SendEventsToWorkspace { get; set; }
        private string m_response = "";
        public string ResponseText { get { return m_response ?? ""; } private set { m_response = value; } }

        /// <summary>Answers the request from the workspace store; a server error throws "AZServerError: text".</summary>
        public void Execute(bool showBeginWork)
        {
            if (m_workspace == null || !m_workspace.Connected) throw new Exception("AZServerError: The workspace is not connected.");
            ResponseText = "";
            try
            {
                ResponseText = Dispatcher.Execute(m_workspace, ServiceName, ServiceMethod, CommandText);
            }
            finally
            {
                m_workspace.ScheduleUpdates();
            }
        }
    }
}
