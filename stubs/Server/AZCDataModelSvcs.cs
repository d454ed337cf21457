// Stand-in for the server's data-model client services AZCDataModelSvcs (cache, class views, attributes).
using System;

namespace AZCDataModelSvcs
{
    public class AZCCache
    {
        public void Initialise(object pWorkspace) { throw new NotImplementedException(); }
        public void ShutDown() { throw new NotImplementedException(); }
        public AZCClassView FindClassView(string name) { throw new NotImplementedException(); }
    }

    public class AZCClassView
    {
        public AZCAttribute GetAttributeByRoute(string attributeRoute, out string deepLinkRoute) { throw new NotImplementedException(); }
    }

    public class AZCAttribute
    {
        public string DataType { get { throw new NotImplementedException(); } }
    }
}
