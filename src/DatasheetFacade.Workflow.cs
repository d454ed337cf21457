using System;

namespace LorriNor
{
    // Workflow and structure of a datasheet: submit, check, issue, withdraw; rename; insert, delete, rename and move pages.
    internal partial class DatasheetFacade
    {
        public void SubmitDatasheet() { throw new NotImplementedException(); }
        public void CheckDatasheet() { throw new NotImplementedException(); }
        public void IssueDatasheet() { throw new NotImplementedException(); }
        public void WithDrawDatasheet() { throw new NotImplementedException(); }
        public void RenameDatasheet() { throw new NotImplementedException(); }
        public void InsertPage() { throw new NotImplementedException(); }
        public void DeletePage() { throw new NotImplementedException(); }
        public void RenamePage() { throw new NotImplementedException(); }
        public void MovePage() { throw new NotImplementedException(); }
    }
}
