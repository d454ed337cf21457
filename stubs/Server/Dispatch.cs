// Stand-in for the engineering data server's request dispatch: AZDataServiceCall.Execute hands every
// (service, method, command text) here; a handler is a static method of the partial class Handlers marked with
// [ServerMethod(service, method)], reading and writing the workspace Store. Adding a method = adding one handler.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace AZServer
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class ServerMethodAttribute : Attribute
    {
        public readonly string Service, Method;
        public ServerMethodAttribute(string service, string method) { Service = service; Method = method; }
    }

    /// <summary>Service names (the values of CommonUtil.AZDBDATASHEETSVCS_MAIN, AZDBGENERICSVCS_MAIN, TELVOVIA_MAIN).</summary>
    public static class Svc
    {
        public const string D = "AZDBDatasheetSvcs.Main", G = "AZDBGenericSvcs.Main", T = "TelvoviaSvcs.Main";
    }

    /// <summary>One request: its command text parsed, with the document and revision that TargetId/Status name.</summary>
    public class Request
    {
        public Store Store;
        public AZClientTools.AZWorkspace Workspace;
        public string Service, Method, Command;
        public XElement Message;   // the XMLMessage envelope, or null when the command text is not XML
        public XElement Body;      // the element named like the method (or the first element inside the envelope)

        /// <summary>An attribute of the method element, else of the envelope ("" when absent).</summary>
        public string this[string name]
        {
            get
            {
                string v = Store.A(Body, name);
                return v.Length > 0 ? v : Store.A(Message, name);
            }
        }

        public string Raw { get { return (Command ?? "").Trim(); } }

        private XElement m_doc, m_rev;
        /// <summary>The document that TargetId names; a page id is accepted too (SetSketchField sends the page id).</summary>
        public XElement Doc { get { Resolve(); return m_doc; } }
        /// <summary>The revision of Doc with the envelope's Status (advisory; "" = working revision).</summary>
        public XElement Rev { get { Resolve(); return m_rev; } }

        private void Resolve()
        {
            if (m_doc != null) return;
            string target = Store.A(Message, "TargetId");
            int id;
            if (int.TryParse(target, out id)) m_doc = Store.Document(id);
            // a datasheet is also reached through the object it describes
            if (m_doc == null) m_doc = Store.Documents.Values.FirstOrDefault(d => Store.A(d, "ObjectId") == target);
            if (m_doc != null)
            {
                // status 1 (current) or none: the working revision, else the latest issued one
                m_rev = Store.Revision(m_doc, Store.I(Message, "Status") > 1 ? Store.A(Message, "Status") : "");
            }
            else
            {
                XElement page = Store.Page(target);
                if (page == null) throw Answer.Error("There is no datasheet " + target + ".");
                m_rev = page.Parent; m_doc = m_rev.Parent;
            }
        }

        /// <summary>The document and revision by id, or an error.</summary>
        public XElement NeedRev()
        {
            if (Rev == null) throw NoRevision(Doc, Store.I(Message, "Status"));
            return Rev;
        }

        /// <summary>The error for a datasheet that has no revision of the status (1..4).</summary>
        public static Exception NoRevision(XElement doc, int status)
        {
            string name = new[] { "", "current", "submitted", "checked", "issued" }.ElementAtOrDefault(status) ?? "such";
            return Answer.Error("The datasheet " + Store.A(doc, "Name") + " has no " + name + " revision.");
        }

        /// <summary>Queues a server-pushed update (OnDSUpdateEvent: a DSUpdate header and an XMLMessage body) for the request's document.</summary>
        public void Push(string updateType, string pageId, IEnumerable<XElement> nodes)
        {
            Dispatcher.Push(Workspace, Rev ?? Store.Page(pageId).Parent, updateType, pageId, nodes);
        }
    }

    public static class Answer
    {
        public const string Head = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";

        public static string Xml(params object[] content)
        {
            return Head + new XElement("XMLMessage", content).ToString(SaveOptions.DisableFormatting);
        }

        public static XElement Msg(string type, string text)
        {
            return new XElement("Message", new XAttribute("MessageType", type), new XAttribute("Text", text ?? ""), text ?? "");
        }

        /// <summary>An alert: PostRequest shows it and returns false.</summary>
        public static string Alert(string text) { return Xml(Msg("ALERT", text)); }
        public static string Info(string text) { return Xml(Msg("INFO", text)); }

        /// <summary>A server error: the message matches CommonUtil.SERVERERRORMSG, group 1 = text.</summary>
        public static Exception Error(string text) { return new Exception("AZServerError: " + text); }
    }

    public static partial class Handlers { }

    public static class Dispatcher
    {
        private static readonly Dictionary<string, MethodInfo> s_handlers = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);

        static Dispatcher()
        {
            foreach (MethodInfo m in typeof(Handlers).GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                foreach (ServerMethodAttribute a in m.GetCustomAttributes(typeof(ServerMethodAttribute), false))
                    s_handlers[a.Service + "/" + a.Method] = m;
        }

        /// <summary>Queues a server-pushed update for a revision that the client has open: header
        /// &lt;DSUpdate TargetId Status PageId UpdateType/&gt;, body &lt;XMLMessage TargetId Status&gt;nodes&lt;/XMLMessage&gt;,
        /// one page per event (UpdateType DataField, UnitField, Annotation, Page or Document). It is raised after Execute returns.</summary>
        public static void Push(AZClientTools.AZWorkspace ws, XElement rev, string updateType, string pageId, IEnumerable<XElement> nodes)
        {
            string docId = Store.A(rev.Parent, "DocumentId"), status = Store.A(rev, "Status");
            if (!ws.OpenDocuments.Contains(docId + ":" + status)) return;
            string header = new XElement("DSUpdate", new XAttribute("TargetId", docId), new XAttribute("Status", status),
                new XAttribute("PageId", pageId ?? ""), new XAttribute("UpdateType", updateType)).ToString(SaveOptions.DisableFormatting);
            string body = new XElement("XMLMessage", new XAttribute("TargetId", docId), new XAttribute("Status", status),
                (nodes ?? new XElement[0]).Select(n => new XElement(n))).ToString(SaveOptions.DisableFormatting);
            ws.QueueUpdate(header, body);
        }

        public static string Execute(AZClientTools.AZWorkspace ws, string service, string method, string command)
        {
            MethodInfo h;
            if (!s_handlers.TryGetValue((service ?? "") + "/" + (method ?? ""), out h))
                throw Answer.Error("The server does not answer " + service + "." + method + ".");
            Request r = new Request { Store = ws.Store, Workspace = ws, Service = service, Method = method, Command = command };
            string text = (command ?? "").Trim();
            if (text.StartsWith("<"))
            {
                try { r.Message = XElement.Parse(text); }
                catch (Exception e) { throw Answer.Error("Bad request " + method + ": " + e.Message); }
                r.Body = r.Message.Elements().FirstOrDefault(e => e.Name.LocalName == method) ?? r.Message.Elements().FirstOrDefault();
            }
            try
            {
                return (string)h.Invoke(null, new object[] { r }) ?? "";
            }
            catch (TargetInvocationException e)
            {
                Exception inner = e.InnerException ?? e;
                if (inner.Message.StartsWith("AZServerError:")) throw inner;
                throw Answer.Error(method + " failed: " + inner.Message);
            }
        }
    }
}
