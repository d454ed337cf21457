// Stand-in for the data server's object model behind the datasheets: an object attribute and the fields that show it
// change together, and the open datasheets are told (OnDSUpdateEvent, protocol.md §4).
using System.Linq;
using System.Xml.Linq;

namespace AZServer
{
    public static partial class Handlers
    {
        /// <summary>Sets an attribute of an object and every field of a current (status 1) datasheet that shows it
        /// (State bit 256 set, value in the field's unit and case); pushes a DataField update per page of the open datasheets.</summary>
        public static void SetObjectAttribute(AZClientTools.AZWorkspace ws, int oid, string attribute, string value)
        {
            ws.Store.SetObjectValue(oid, attribute, value);
            Refresh(ws, oid, attribute, null);
            ws.ScheduleUpdates();
        }
    }
}
