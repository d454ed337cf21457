using System;

namespace LorriNor
{
    // Other ways to open datasheets, and the calls of other programs.
    internal partial class DatasheetFacade
    {
        public void OpenDatasheetByType() { throw new NotImplementedException(); }
        public void OpenDatasheetBySubmitted() { throw new NotImplementedException(); }
        public void OpenDatasheetByChecked() { throw new NotImplementedException(); }
        public void OpenDatasheetByIssued() { throw new NotImplementedException(); }
        public void LoadAzDatasheet(int oid, string workspaceMoniker, int status, bool bPrint) { throw new NotImplementedException(); }
        public void LoadAzDatasheetA(int oid, int status) { throw new NotImplementedException(); }
        public void OpenDatasheets(int[] oids, string workspaceMoniker, int status) { throw new NotImplementedException(); }
        public void OpenWorksheetByWorkspaceType(string workspaceMoniker, string docType) { throw new NotImplementedException(); }
        public void CompareDatasheets(string workspaceMoniker, int doc1Oid, int doc1Status, int doc2Oid, int doc2Status) { throw new NotImplementedException(); }
        public void SaveDataheets(int[] oids, string workspaceMoniker, int status, string pathToSaveTo) { throw new NotImplementedException(); }
        public string SaveDataheet(int oid, string workspaceMoniker, int status, string pathToSaveTo) { throw new NotImplementedException(); }
        public void PrintDatasheets(int[] oids, string workspaceMoniker, int status) { throw new NotImplementedException(); }
    }
}
