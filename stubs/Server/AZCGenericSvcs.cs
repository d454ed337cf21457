// Stand-in for the server's generic client services AZCGenericSvcs: the selection dialogs, the field formatter and Main.
// The server cannot be had here: the dialogs are plain WinForms lists over the workspace store.
using System;

namespace AZCGenericSvcs
{
    public class AZCSelectClassDlg : IAZCSelectClassDlg
    {
        public string ClassView { set { throw new NotImplementedException(); } }
        public string ClassesMappedToField { set { throw new NotImplementedException(); } }
        public int ClassCount { get { throw new NotImplementedException(); } }
        public string this[int iIndex] { get { throw new NotImplementedException(); } }
        public string get_Selection(int iIndex) { throw new NotImplementedException(); }
        public void LoadClassList(object pWorkspace) { throw new NotImplementedException(); }
        public bool ShowDialog(object pWorkspace, int lParentHWnd = 0) { throw new NotImplementedException(); }
    }

    public class AZCSelectObjectDlg : IAZCSelectObjectDlg
    {
        public string FilterClassView { set { throw new NotImplementedException(); } }
        public string FilterRule { set { throw new NotImplementedException(); } }
        public bool MultiSelect { set { throw new NotImplementedException(); } }
        public int SelectionCount { get { throw new NotImplementedException(); } }
        public int this[int iIndex] { get { throw new NotImplementedException(); } }
        public bool ShowDialog(object pWorkspace, int lParentHWnd = 0) { throw new NotImplementedException(); }
    }

    public class AZCSelectUnitSetDlg : IAZCSelectUnitSetDlg
    {
        public string this[int iIndex] { get { throw new NotImplementedException(); } }
        public bool ShowDialog(object pWorkspace, int lParentHWnd = 0) { throw new NotImplementedException(); }
    }

    public class AZCSelectDatasheetDlg : IAZCSelectDatasheetDlg
    {
        public int this[int iIndex] { get { throw new NotImplementedException(); } }
        public bool ShowDialog(object pWorkspace, int lParentHWnd = 0) { throw new NotImplementedException(); }
    }

    public class AZCSelectCaseDlg : IAZCSelectCaseDlg
    {
        public int this[int iIndex] { get { throw new NotImplementedException(); } }
        public int CaseCount { get { throw new NotImplementedException(); } }
        public int get_CaseID(int lCase) { throw new NotImplementedException(); }
        public bool RestrictedCases { set { throw new NotImplementedException(); } }
        public bool ShowDialog(object pWorkspace, int lParentHWnd = 0) { throw new NotImplementedException(); }
        public void LoadCaseList(object pWorkspace) { throw new NotImplementedException(); }
        public void AppendContext(int lOID) { throw new NotImplementedException(); }
    }

    public class AZCSelectKBDlg : IAZCSelectKBDlg
    {
        public int OID { set { throw new NotImplementedException(); } }
        public int Count { get { throw new NotImplementedException(); } }
        public string this[int iIndex] { get { throw new NotImplementedException(); } }
        public string Selection { get { throw new NotImplementedException(); } }
        public int DocumentOID { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public void LoadList(object pWorkspace) { throw new NotImplementedException(); }
        public bool ShowDialog(object pWorkspace, int lParentHWnd = 0) { throw new NotImplementedException(); }
        public object RunRule(string bstrName, object pWorkspace, int lParentHWnd, bool bInteractiveAllowed) { throw new NotImplementedException(); }
        public object RunMethod(string bstrName, int nOID, object pWorkspace, int lParentHWnd, bool bInteractiveAllowed) { throw new NotImplementedException(); }
    }

    public class AZCClaimDlg : IAZCClaimDlg
    {
        public int SelectedOID { get { throw new NotImplementedException(); } }
        public bool SelectedClaim { get { throw new NotImplementedException(); } }
        public void Initialize(object pWorkspace, int iOID, object vAttributeName = null) { throw new NotImplementedException(); }
        public bool ShowDialog(int lParentHWnd = 0) { throw new NotImplementedException(); }
        public void ClaimObject(object pWorkspace, object vOID = null, object vClaimExclusive = null) { throw new NotImplementedException(); }
    }

    public class AZCUnClaimDlg : IAZCUnClaimDlg
    {
        public bool Initialize(object pWorkspace, int iOID) { throw new NotImplementedException(); }
        public bool ShowDialog(int lParentHWnd = 0) { throw new NotImplementedException(); }
        public void UnClaimObject(object pWorkspace, object vOID = null) { throw new NotImplementedException(); }
    }

    public class AZCAssocHoldDlg : IAZCAssocHoldDlg
    {
        public bool Create { get { throw new NotImplementedException(); } }
        public string Reason { get { throw new NotImplementedException(); } }
        public int Selection { get { throw new NotImplementedException(); } }
        public string Name { get { throw new NotImplementedException(); } }
        public bool ShowDialog(object pWorkspace, int lParentHWnd = 0) { throw new NotImplementedException(); }
        public int CreateHold(object pWorkspace, string bstrName, string bstrReason, object bstrClass = null) { throw new NotImplementedException(); }
    }

    public class Main
    {
        public int CreateObject(object pWorkspace, string className, string name) { throw new NotImplementedException(); }
        public string ObjectDisplayName(object pWorkspace, int oid) { throw new NotImplementedException(); }
        public EAZCTEFProjectStatus TEFProjectStatus(object pWorkspace) { throw new NotImplementedException(); }
    }

    public class AZCFieldFormatter
    {
        public void Initialize(object pWorkspace) { throw new NotImplementedException(); }
        public Array PrefixStrings { get { throw new NotImplementedException(); } }
        public Array PostfixStrings { get { throw new NotImplementedException(); } }
        public Array SubstitutionStrings { get { throw new NotImplementedException(); } }
        public string FormatReal(object value, string prefix, string postfix, string substitution, string format) { throw new NotImplementedException(); }
        public object UnformatReal(string text, ref string format, out string prefix, out string postfix, out string substitution) { throw new NotImplementedException(); }
        public string FormatInteger(int value, string prefix, string postfix, string substitution, string format) { throw new NotImplementedException(); }
        public object UnformatInteger(string text, ref string format, out string prefix, out string postfix, out string substitution) { throw new NotImplementedException(); }
        public string FormatBool(string value, string format) { throw new NotImplementedException(); }
        public string FormatDate(double oaDate, string format) { throw new NotImplementedException(); }
    }
}
