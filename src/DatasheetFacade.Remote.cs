using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.XPath;

namespace LorriNor
{
    // Other ways to open datasheets, and the calls of other programs.
    internal partial class DatasheetFacade
    {
        // ---------- open by type ----------
        public void OpenDatasheetByType()
        {
            XPathNavigator templates = PostGeneric(CommonUtil.LISTTEMPLATES_REQUEST_METHOD, string.Format(CommonUtil.LISTTEMPLATES_REQUEST, CommonUtil.NOTHING));
            if (templates == null)
            {
                return;
            }
            ArrayList templateIds;
            using (DatasheetTemplateDlg dlg = new DatasheetTemplateDlg())
            {
                dlg.InitTemplateDlg(templates.OuterXml);
                dlg.ShowDialog();
                // The ids are read before the dialog is disposed at the end of the using block.
                templateIds = dlg.TEMPLATEIDS;
            }
            // With no object given (0), each template opens the workspace's current datasheet of
            // that type or creates one.
            foreach (string templateId in templateIds)
            {
                OpenDatasheetOfType(templateId);
            }
        }

        /// <summary>Whether the object has a datasheet, in any status.</summary>
        private bool HasDatasheet(int oid)
        {
            XPathNavigator found = PostGeneric(CommonUtil.LISTDOCUMENTS_REQUEST_METHOD,
                string.Format(CommonUtil.LISTDOCUMENTS_REQUEST, CommonUtil.NOTHING, CommonUtil.NOTHING, oid));
            // A failed listing counts as having a datasheet, so the caller then opens the object
            // directly instead of asking for a type. NOTHING as the status lists every status.
            return found == null || found.SelectSingleNode("//Document") != null;
        }

        /// <summary>Asks for the type of the object's new datasheet, then creates and opens it.</summary>
        private void OpenDatasheetOfType(int oid)
        {
            XPathNavigator templates = PostGeneric(CommonUtil.LISTTEMPLATES_REQUEST_METHOD, string.Format(CommonUtil.LISTTEMPLATES_REQUEST, CommonUtil.NOTHING));
            if (templates == null)
            {
                return;
            }
            using (DatasheetTemplateDlg dlg = new DatasheetTemplateDlg())
            {
                dlg.InitTemplateDlg(templates.OuterXml);
                dlg.ShowDialog();
                // Each chosen template gives the object its own datasheet. The ids are read while
                // the dialog is not yet disposed.
                foreach (string templateId in dlg.TEMPLATEIDS)
                {
                    OpenDatasheetOfType(templateId, oid);
                }
            }
        }

        /// <summary>Opens the workspace's datasheet of a type (template) for an object (0: none), or creates it when there is none.</summary>
        private Datasheet OpenDatasheetOfType(string templateId, int oid = 0)
        {
            // The template id is HTML-encoded because it goes into an XML request. Only the
            // current revision is looked for.
            XPathNavigator found = PostGeneric(CommonUtil.LISTDOCUMENTS_REQUEST_METHOD,
                string.Format(CommonUtil.LISTDOCUMENTS_REQUEST, System.Net.WebUtility.HtmlEncode(templateId), (int)DatasheetStatus.CURRENT, oid));
            XPathNavigator document = found == null ? null : found.SelectSingleNode("//Document");
            // A datasheet is created only when the listing succeeded and held none. A failed
            // listing creates nothing.
            if (document == null && found != null)
            {
                StringBuilder response = new StringBuilder();
                if (RequestDelegate.GetInstance().PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN, CommonUtil.CREATEDOCUMENT_REQUEST_METHOD,
                    string.Format(CommonUtil.CREATEDOCUMENT_REQUEST, System.Net.WebUtility.HtmlEncode(templateId), oid, CommonUtil.NOTHING), response, true))
                {
                    document = new XPathDocument(new StringReader(response.ToString())).CreateNavigator().SelectSingleNode("//Document");
                }
            }
            // Whether found or just created, the datasheet opens interactively as its current
            // revision.
            return document == null ? null : OpenDatasheet(Convert.ToInt32(document.GetAttribute(CommonUtil.DOCUMENTID, CommonUtil.NOTHING)), (int)DatasheetStatus.CURRENT, true);
        }

        /// <summary>A request to the generic service; its answer, or null when it failed (the user has been told).</summary>
        private XPathNavigator PostGeneric(string method, string request)
        {
            StringBuilder response = new StringBuilder();
            if (!RequestDelegate.GetInstance().PostRequest(CommonUtil.AZDBGENERICSVCS_MAIN, method, request, response, true))
            {
                return null;
            }
            // This returns the answer's XMLMessage element, or null when the answer has none,
            // which callers treat as a failure.
            return new XPathDocument(new StringReader(response.ToString())).CreateNavigator().SelectSingleNode("/XMLMessage");
        }

        // ---------- open a stored revision ----------
        public void OpenDatasheetBySubmitted() { OpenStoredDatasheet(DatasheetStatus.SUBMITTED); }
        public void OpenDatasheetByChecked() { OpenStoredDatasheet(DatasheetStatus.CHECKED); }
        public void OpenDatasheetByIssued() { OpenStoredDatasheet(DatasheetStatus.ISSUED); }

        /// <summary>The user picks a datasheet; its revision of that status opens read-only, with the status's watermark.</summary>
        private void OpenStoredDatasheet(DatasheetStatus status)
        {
            AZCGenericSvcs.AZCSelectDatasheetDlg dlg = new AZCGenericSvcs.AZCSelectDatasheetDlg();
            if (!dlg.ShowDialog(RequestDelegate.GetInstance().WORKSPACE, m_application.Hwnd))
            {
                return;
            }
            OpenDatasheet(dlg[CommonUtil.ONE], (int)status, true);
        }

        // ---------- calls of other programs ----------
        public void LoadAzDatasheet(int oid, string workspaceMoniker, int status, bool bPrint)
        {
            // This connects first so the oid and status refer to the named workspace.
            ConnectByMoniker(workspaceMoniker);
            if (bPrint)
            {
                // Printing goes through WithDatasheets so a datasheet opened just to print is
                // closed again afterwards.
                WithDatasheets(new[] { oid }, status, datasheets => PrintDatasheets(datasheets));
            }
            else
            {
                OpenDatasheet(oid, status, true);
            }
        }

        /// <summary>
        /// This uses the workspace already connected and connects nothing.
        /// </summary>
        public void LoadAzDatasheetA(int oid, int status)
        {
            OpenDatasheet(oid, status, true);
        }

        public void OpenDatasheets(int[] oids, string workspaceMoniker, int status)
        {
            ConnectByMoniker(workspaceMoniker);
            foreach (int oid in oids)
            {
                OpenDatasheet(oid, status, true);
            }
        }

        public void OpenWorksheetByWorkspaceType(string workspaceMoniker, string docType)
        {
            ConnectByMoniker(workspaceMoniker);
            OpenDatasheetOfType(docType);
        }

        /// <summary>Opens the first document with every page showing which of its values differ from the second's.</summary>
        public void CompareDatasheets(string workspaceMoniker, int doc1Oid, int doc1Status, int doc2Oid, int doc2Status)
        {
            ConnectByMoniker(workspaceMoniker);
            // Passing the second document's id keeps OpenDatasheet from reusing a workbook of the
            // first that is already open.
            OpenDatasheet(doc1Oid, doc1Status, true, doc2Oid.ToString(), doc2Status.ToString());
        }

        public void SaveDataheets(int[] oids, string workspaceMoniker, int status, string pathToSaveTo)
        {
            ConnectByMoniker(workspaceMoniker);
            WithDatasheets(oids, status, datasheets => datasheets.ForEach(ds => SaveCopy(ds, SavePath(ds, pathToSaveTo))));
        }

        /// <summary>Saves the datasheet as a disconnected workbook in the folder; the file written, or empty when it could not be opened or saved.</summary>
        public string SaveDataheet(int oid, string workspaceMoniker, int status, string pathToSaveTo)
        {
            string saved = CommonUtil.NOTHING;
            ConnectByMoniker(workspaceMoniker);
            // saved is set only after SaveCopy returns, so it stays empty when the open or the
            // save throws.
            WithDatasheets(new[] { oid }, status, datasheets => datasheets.ForEach(ds => { string path = SavePath(ds, pathToSaveTo); SaveCopy(ds, path); saved = path; }));
            return saved;
        }

        public void PrintDatasheets(int[] oids, string workspaceMoniker, int status)
        {
            ConnectByMoniker(workspaceMoniker);
            WithDatasheets(oids, status, datasheets => PrintDatasheets(datasheets));
        }

        /// <summary>
        /// Runs a job on the datasheets; those that were not open before are opened, every page built,
        /// without showing them and closed after.
        /// </summary>
        private void WithDatasheets(int[] oids, int status, Action<List<Datasheet>> job)
        {
            List<Datasheet> datasheets = new List<Datasheet>();
            List<Datasheet> opened = new List<Datasheet>();
            try
            {
                foreach (int oid in oids)
                {
                    // The snapshot is taken before each open because OpenDatasheet hands back a
                    // datasheet that was already open. Only datasheets missing from this list are
                    // closed afterwards.
                    List<Datasheet> before = m_director.DATASHEETS.ToList();
                    // The datasheet is opened non-interactively. One that fails to open is
                    // skipped, the user having been told.
                    Datasheet datasheet = OpenDatasheet(oid, status, false);
                    if (datasheet == null)
                    {
                        continue;
                    }
                    datasheets.Add(datasheet);
                    if (!before.Contains(datasheet))
                    {
                        opened.Add(datasheet);
                    }
                }
                // When no datasheet opened, the job does not run.
                if (datasheets.Count > 0)
                {
                    job(datasheets);
                }
            }
            catch (Exception ex)
            {
                // The error is shown here and not rethrown, so callers learn of a failure only
                // from what the job left behind.
                ExceptionMessage.getInstance().ShowMsg(CommonUtil.PRODUCTNAME, ex, m_application.Hwnd);
            }
            finally
            {
                // This runs even when opening or the job threw, so nothing opened here stays open.
                // Datasheets the user already had open are left alone.
                opened.ForEach(m_director.CloseDatasheet);
            }
        }

        /// <summary>The file in the folder that a datasheet is saved to, named as its workbook.</summary>
        private static string SavePath(Datasheet datasheet, string folder)
        {
            string fileName;
            datasheet.TruncateTitle(datasheet.TITLE, out fileName);
            return Path.Combine(folder, fileName);
        }
    }
}
