// Stand-in for the engineering framework ("TEF") client services AZCIGEFrameworkSvcs: a plain stand-in that records
// what it is asked in the workspace store.
using System;

namespace AZCIGEFrameworkSvcs
{
    public class AZCIGEFClientServices
    {
        public void Initialize(object pWorkspace) { throw new NotImplementedException(); }
        public bool SupportsFeature(string feature) { throw new NotImplementedException(); }
        public void Publish(string csvOids) { throw new NotImplementedException(); }
        public void FindDocsToPublish() { throw new NotImplementedException(); }
        public void Retrieve() { throw new NotImplementedException(); }
        public void LaunchFrameworkBrowser() { throw new NotImplementedException(); }
        public void Revise(string csvOids) { throw new NotImplementedException(); }
    }

    public class AZCTaskList : IAZCTaskList
    {
        public void Initialize(object pWorkspace) { throw new NotImplementedException(); }
        public bool Show(int lParentHWnd = 0) { throw new NotImplementedException(); }
    }
}
