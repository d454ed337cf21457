using System;

namespace LorriNor
{
    // Help, about and online documents; the engineering framework.
    internal partial class DatasheetFacade
    {
        public void DatasheetHelp() { throw new NotImplementedException(); }
        public void OnlineDocs() { throw new NotImplementedException(); }
        public void DatasheetTraining() { throw new NotImplementedException(); }
        public void DatasheetSupport() { throw new NotImplementedException(); }
        public void ContactSupport() { throw new NotImplementedException(); }
        public void AboutDlg() { RequestDelegate.GetInstance().AboutDialog(); }
        public void FrameworkPublish() { throw new NotImplementedException(); }
        public void FrameworkFindDocumentsToPublish() { throw new NotImplementedException(); }
        public void FrameworkRetrieve() { throw new NotImplementedException(); }
        public void FrameworkToDoList() { throw new NotImplementedException(); }
        public void FrameworkBrowser() { throw new NotImplementedException(); }
    }
}
