using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.XPath;
using ExcelBandage;
using Excel = Microsoft.Office.Interop.Excel;

namespace LorriNor
{
    /// <summary>
    /// Keeps the open datasheets: opens them, undoes a failed open, and replays the server's updates
    /// that could not be applied when they came.
    /// </summary>
    internal class DatasheetDirector
    {
        private readonly List<Datasheet> m_datasheets = new List<Datasheet>();
        private readonly Queue<KeyValuePair<string, string>> m_unhandledMessages = new Queue<KeyValuePair<string, string>>();

        public List<Datasheet> DATASHEETS
        {
            get { return m_datasheets; }
        }

        public Datasheet COPIEDDATASHEET { get; set; }

        /// <summary>The open datasheet with this id, or null.</summary>
        public Datasheet Find(string id)
        {
            return m_datasheets.FirstOrDefault(ds => ds.ID == id);
        }

        /// <summary>
        /// Opens the datasheet that the server's OpenDocument answer describes as a workbook; every page is built when
        /// bOpenAll or when it is not interactive (printing, saving), else the first. Undoes it all when it fails.
        /// </summary>
        public Datasheet Open(XPathDocument document, bool bInteractive, bool bOpenAll, string comparedDocID = null, string comparedDocStatus = null)
        {
            Excel.Application application = DatasheetFacade.GetInstance().Application;
            Datasheet datasheet = new Datasheet { DATASHEETDIRECTOR = this, InteractiveMode = bInteractive };
            if (comparedDocID != null)
            {
                datasheet.SetCompareInfo(comparedDocID, comparedDocStatus);
            }
            bool enableEvents = application.EnableEvents;
            try
            {
                application.EnableEvents = false;
                datasheet.Initialize(document, application.Workbooks);
                m_datasheets.Add(datasheet);
                datasheet.GeneratePages(document, bOpenAll);
                datasheet.HookEvents(true);
            }
            catch (Exception)
            {
                application.EnableEvents = enableEvents;
                RecyclingIfOpenFailed(datasheet);
                throw;
            }
            application.EnableEvents = enableEvents;
            if (bInteractive)
            {
                datasheet.BringToFront();
                Connect.RibbonMgr.DimSet = datasheet.DimSet;
                DatasheetFacade.GetInstance().UpdateMenus();
            }
            return datasheet;
        }

        /// <summary>Closes a datasheet's workbook without saving; the datasheet closes with it.</summary>
        public void CloseDatasheet(Datasheet datasheet)
        {
            Excel.Workbook workbook = datasheet.WORKBOOK;
            if (workbook != null && !datasheet.IsClosing)
            {
                workbook.Saved = true;
                ((Excel._Workbook)workbook).Close(false, Type.Missing, Type.Missing);
            }
            if (m_datasheets.Contains(datasheet))
            {
                // the workbook closed without telling the datasheet
                datasheet.Close();
                m_datasheets.Remove(datasheet);
            }
            Forget(datasheet);
        }

        private void Forget(Datasheet datasheet)
        {
            if (COPIEDDATASHEET == datasheet)
            {
                COPIEDDATASHEET = null;
            }
            if (datasheet.WORKBOOK != null)
            {
                datasheet.HookEvents(false);
            }
            datasheet.Dispose();
        }

        /// <summary>Undoes an open or a page build that failed: the half-open workbook goes, and the server forgets it.</summary>
        public void RecyclingIfOpenFailed(Datasheet datasheet)
        {
            if (datasheet == null)
            {
                return;
            }
            try
            {
                Excel.Workbook workbook = datasheet.WORKBOOK;
                if (workbook != null)
                {
                    datasheet.HookEvents(false);
                    workbook.Saved = true;
                    ((Excel._Workbook)workbook).Close(false, Type.Missing, Type.Missing);
                }
                if (!string.IsNullOrEmpty(datasheet.ID))
                {
                    datasheet.Close();
                }
            }
            catch (Exception)
            {
            }
            m_datasheets.Remove(datasheet);
            Forget(datasheet);
        }

        /// <summary>An update the server pushes for an open datasheet; it waits while no datasheet can take it.</summary>
        public void OnDSUpdateEvent(string header, string body)
        {
            m_unhandledMessages.Enqueue(new KeyValuePair<string, string>(header, body));
            ProcessUnhandledMessage();
        }

        /// <summary>Applies the server's updates that have not been applied yet.</summary>
        public void ProcessUnhandledMessage()
        {
            while (m_unhandledMessages.Count > 0)
            {
                KeyValuePair<string, string> message = m_unhandledMessages.Peek();
                if (!ApplyUpdate(message.Key, message.Value))
                {
                    return;
                }
                m_unhandledMessages.Dequeue();
            }
        }

        /// <summary>Hands an update to the datasheet and page it names; false when it has to wait.</summary>
        private bool ApplyUpdate(string header, string body)
        {
            // while the add-in itself works on the workbooks (opening, changing pages), the update waits
            if (!DatasheetFacade.GetInstance().Application.EnableEvents)
            {
                return false;
            }
            XPathNavigator update = new XPathDocument(new StringReader(header)).CreateNavigator().SelectSingleNode("/DSUpdate");
            string status = update.GetAttribute(CommonUtil.STATUS, CommonUtil.NOTHING);
            Datasheet datasheet = m_datasheets.FirstOrDefault(ds => ds.ID == update.GetAttribute("TargetId", CommonUtil.NOTHING)
                && (status.Length == 0 || ((int)ds.STATUS).ToString() == status));
            if (datasheet == null || datasheet.IsClosing)
            {
                return true;
            }
            string pageId = update.GetAttribute(CommonUtil.PAGEID, CommonUtil.NOTHING);
            XPathNavigator message = new XPathDocument(new StringReader(body)).CreateNavigator().SelectSingleNode("/XMLMessage");
            List<XPathNavigator> nodes = new List<XPathNavigator>();
            XPathNodeIterator children = message.SelectChildren(XPathNodeType.Element);
            while (children.MoveNext())
            {
                nodes.Add(children.Current.Clone());
            }
            string type = update.GetAttribute("UpdateType", CommonUtil.NOTHING);
            if (type == "Page")
            {
                datasheet.UpdatePage(pageId, nodes);
            }
            else if (type == "Document")
            {
                Reopen(datasheet, nodes);
            }
            else
            {
                // the pages that the update activates are the add-in's business: the user stays on the sheet and page they had
                Excel.Application application = DatasheetFacade.GetInstance().Application;
                Excel._Worksheet activeSheet = application.ActiveSheet as Excel._Worksheet;
                Page currentPage = datasheet.GetCurrentPage();
                application.EnableEvents = false;
                try
                {
                    datasheet.UpdateFieldValue(nodes, pageId, (DSUpdateType)Enum.Parse(typeof(DSUpdateType), type));
                }
                finally
                {
                    if (activeSheet != null)
                    {
                        ((Excel._Workbook)activeSheet.Parent).Activate();
                        activeSheet.Activate();
                    }
                    datasheet.SetCurrentPage(currentPage);
                    application.EnableEvents = true;
                }
            }
            return true;
        }

        /// <summary>
        /// Shows the datasheet again as the server now holds it (its pages, name or status changed), on the page
        /// that was active, in the status that the update names when it names one.
        /// </summary>
        private void Reopen(Datasheet datasheet, List<XPathNavigator> nodes)
        {
            XPathNavigator document = nodes.FirstOrDefault(n => n.Name == "OpenDocument");
            string status = document == null ? CommonUtil.NOTHING : document.GetAttribute(CommonUtil.STATUS, CommonUtil.NOTHING);
            int newStatus = status.Length > 0 ? int.Parse(status) : (int)datasheet.STATUS;
            string activePage = datasheet.GetCurrentPage() == null ? null : datasheet.GetCurrentPage().ID;
            bool interactive = datasheet.InteractiveMode;
            int oid = datasheet.Oid;
            // the server holds the datasheet as it is now: a page it removed has no sketch to save
            bool saveSketches = DatasheetFacade.GetInstance().ENABLESAVESKETCH;
            DatasheetFacade.GetInstance().ENABLESAVESKETCH = false;
            try
            {
                CloseDatasheet(datasheet);
            }
            finally
            {
                DatasheetFacade.GetInstance().ENABLESAVESKETCH = saveSketches;
            }
            Datasheet reopened = Open(RequestDelegate.DatasheetRequest(oid, newStatus), interactive, false);
            // the active page by its id: a moved or inserted page changes the others' places
            Page active = reopened.PAGES.Cast<Page>().FirstOrDefault(p => p.ID == activePage);
            if (active != null && active != reopened.PAGES[0])
            {
                ((Excel._Worksheet)active.WORKSHEET).Activate();
            }
        }

        public int getHWND()
        {
            return DatasheetFacade.GetInstance().Application.Hwnd;
        }
    }
}
