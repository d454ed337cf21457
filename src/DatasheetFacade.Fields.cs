using System;

namespace LorriNor
{
    // Field operations: properties, format, claim, methods and rules, select all, create an object.
    internal partial class DatasheetFacade
    {
        public void Properties() { throw new NotImplementedException(); }
        public void FieldFormat() { throw new NotImplementedException(); }
        public void Claim() { throw new NotImplementedException(); }
        public void Unclaim() { throw new NotImplementedException(); }
        public void RunLocalMethod() { throw new NotImplementedException(); }
        public void RunRule() { throw new NotImplementedException(); }
        public void SelectAll() { throw new NotImplementedException(); }
        public void CreateObj() { throw new NotImplementedException(); }
    }
}
