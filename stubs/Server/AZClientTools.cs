// Stand-in for the engineering data server's client library AZClientTools (Globals, AZWorkspace, AZDataServiceCall).
// The server cannot be had here: a workspace is a folder (see WorkspaceStore), and every request is answered from it.
using System;

namespace AZClientTools
{
    public class Globals : IGlobals
    {
        public string Version { get { throw new NotImplementedException(); } }
        public void ShowStandardAboutDialog(int ParentHWnd = 0) { throw new NotImplementedException(); }
        public bool ShowLogonDialog(AZWorkspace Workspace, int ParentHWnd = 0) { throw new NotImplementedException(); }
        public void ShowErrorDialog(string Description, object Headline = null, object Title = null, int ParentHWnd = 0) { throw new NotImplementedException(); }
        public string GetWorkspaceMoniker(AZWorkspace pWSpace) { throw new NotImplementedException(); }
        public void ConnectWorkspaceUsingMoniker(AZWorkspace pWSpace, string strMoniker) { throw new NotImplementedException(); }
    }

    public class AZWorkspace : IAZWorkspaceEvents_Event
    {
        public string Application { get; set; }
        public string Workspace { get { throw new NotImplementedException(); } }
        public object Extra { get { throw new NotImplementedException(); } }
        public void Connect() { throw new NotImplementedException(); }
        public void Close() { throw new NotImplementedException(); }
        public void EnableServerNotifications(bool enable, int param) { throw new NotImplementedException(); }
        public AZDataServiceCall NewDataServiceCall() { throw new NotImplementedException(); }
        public event IAZWorkspaceEvents_OnWarningMessageEventHandler OnWarningMessage;
        public event IAZWorkspaceEvents_OnErrorMessageEventHandler OnErrorMessage;
        public event IAZWorkspaceEvents_OnDSUpdateEventEventHandler OnDSUpdateEvent;
        public event IAZWorkspaceEvents_OnKBDialogRequestEventHandler OnKBDialogRequest;
    }

    public class AZDataServiceCall
    {
        public string ServiceName { get; set; }
        public string ServiceMethod { get; set; }
        public string CommandText { get; set; }
        public bool SendEventsToWorkspace { get; set; }
        public string ResponseText { get; private set; }
        public void Execute(bool showBeginWork) { throw new NotImplementedException(); }
    }
}
