// Stand-in for the data server's object model behind the datasheets: an object attribute and the fields that show it
// change together, and the open datasheets are told (OnDSUpdateEvent, protocol.md §4).
using System.Linq;
using System.Xml.Linq;

namespace AZServer
{
    public static partial class Handlers
    {
        /// <summary>Sets an attribute of an object and every field of a current (status 1) datasheet that shows it
        /// (State bit 256 set); pushes a DataField update per page of the open datasheets.</summary>
        public static void SetObjectAttribute(AZClientTools.AZWorkspace ws, int oid, string attribute, string value)
        {
            Store s = ws.Store;
            s.SetObjectValue(oid, attribute, value);
            foreach (XElement doc in s.Documents.Values)
            {
                XElement rev = doc.Elements("Revision").FirstOrDefault(r => A(r, "Status") == "1");
                if (rev == null) continue;
                var fields = rev.Elements().Where(f => Store.I(f, "ObjectId") == oid && A(f, "Attribute") == attribute).ToList();
                if (fields.Count == 0) continue;
                foreach (XElement f in fields) s.SetFieldValue(f, value);
                s.Save(doc);
                foreach (var page in fields.GroupBy(f => A(f, "PageId"))) Dispatcher.Push(ws, rev, "DataField", page.Key, page);
            }
            ws.ScheduleUpdates();
        }
    }
}
