using System;

namespace LorriNor
{
    // Objects and cases on a datasheet; sort, filter, pack and overspill; summary datasheets.
    internal partial class DatasheetFacade
    {
        public void ObjectShow() { throw new NotImplementedException(); }
        public void ObjectHide() { throw new NotImplementedException(); }
        public void ObjectDelete() { throw new NotImplementedException(); }
        public void SetCase() { throw new NotImplementedException(); }
        public void SetCasePage() { throw new NotImplementedException(); }
        public void CaseShow() { throw new NotImplementedException(); }
        public void CaseHide() { throw new NotImplementedException(); }
        public void CaseCopy() { throw new NotImplementedException(); }
        public void DoSort() { throw new NotImplementedException(); }
        public void SortCL(string direction) { throw new NotImplementedException(); }
        public void DoFilter() { throw new NotImplementedException(); }
        public void DoPack() { throw new NotImplementedException(); }
        public void DoOverspill() { throw new NotImplementedException(); }
        public void MakeWksWide() { throw new NotImplementedException(); }
        public void ShowClaim() { throw new NotImplementedException(); }
    }
}
