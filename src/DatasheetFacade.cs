using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Linq;
using LorriNor.ContextMenus;
using System.Windows.Forms;
using ExcelBandage;
using Excel = Microsoft.Office.Interop.Excel;

namespace LorriNor
{
    /// <summary>
    /// The add-in's one entry for the ribbon, the menus, the context menus and the COM calls:
    /// each command finds the current datasheet and hands on to the worker that does the job.
    /// </summary>
    internal partial class DatasheetFacade
    {
        /// <summary>
        /// The constructor sets this, so GetInstance returns the last instance made, or null before
        /// any.
        /// </summary>
        private static DatasheetFacade m_instance;
        private readonly Excel.Application m_application;
        private readonly DatasheetDirector m_director = new DatasheetDirector();

        public DatasheetFacade(object application)
        {
            // This throws InvalidCastException when the host object is not an Excel application.
            m_application = (Excel.Application)application;
            m_instance = this;
            KeyboardHook.Install();
            // Excel shows the cell menu on a right-click and the sheet-tab menu for the active sheet
            ((Excel.AppEvents_Event)m_application).SheetBeforeRightClick += delegate (object sh, Excel.Range target, ref bool cancel) { RightClickMenu.UpdateButtonStatus<CellMenu>(); };
            ((Excel.AppEvents_Event)m_application).SheetActivate += delegate (object sh) { UpdateMenus(); };
            ((Excel.AppEvents_Event)m_application).SheetSelectionChange += delegate (object sh, Excel.Range target) { UpdateMenus(); };
            ((Excel.AppEvents_Event)m_application).WorkbookActivate += delegate (Excel.Workbook wb) { UpdateMenus(); };
        }

        public static DatasheetFacade GetInstance()
        {
            return m_instance;
        }

        public Excel.Application Application
        {
            get { return m_application; }
        }

        // sketches are saved to the workspace when their datasheet or the workspace closes
        public bool ENABLESAVESKETCH { get; set; } = true;

        // ---------- current datasheet and page ----------
        public Datasheet getCurrentDatasheet()
        {
            Excel.Workbook active = m_application.ActiveWorkbook;
            // This returns null when no workbook is active or the active one belongs to no open
            // datasheet.
            return active == null ? null : m_director.DATASHEETS.FirstOrDefault(ds => ds.WORKBOOK == active);
        }

        private Page CurrentPage
        {
            get { return getCurrentPage(getCurrentDatasheet()); }
        }

        public Page getCurrentPage(Datasheet datasheet)
        {
            return datasheet == null ? null : datasheet.GetCurrentPage();
        }

        public void SetScreenUpdating(bool bUpdate)
        {
            m_application.ScreenUpdating = bUpdate;
        }

        public void ProtectWorkbook(bool bProtect)
        {
            Datasheet datasheet = getCurrentDatasheet();
            if (datasheet == null)
            {
                return;
            }
            if (bProtect)
            {
                // Constructing the object applies the change, and the instance is not kept.
                new WorksheetContextManager.WorkbookProtector(datasheet.WORKBOOK);
            }
            else
            {
                new WorksheetContextManager.WorkbookUnprotector(datasheet.WORKBOOK);
            }
        }

        public void ShowMessageBox(string message)
        {
            MessageBox.Show(message, CommonUtil.PRODUCTNAME, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        // the ribbon's controls whose state follows the page and its selected fields
        private static readonly string[] PAGELINKEDBUTTONS = { "Pack", "Sort", "Filter", "Overspill", "FieldProperties", "FieldMethod", "ObjectShow", "ObjectDelete", "ObjectHide", "FieldHide", "FieldShow", "FieldCopy", "CLA", "CLD" };

        // the add-in's menu items that are enabled as the ribbon's control of the same command is
        private static readonly Dictionary<int, string> MENURIBBONCONTROLS = new Dictionary<int, string>
        {
            { 3, "Submit" }, { 4, "Check" }, { 5, "Issue" }, { 6, "Withdraw" }, { 7, "Rename" }, { 8, "DSCase" }, { 9, "Annotate" },
            { 10, "Markup" }, { 11, "SelectAll" }, { 12, "CLA" }, { 13, "CLD" }, { 14, "FieldProperties" }, { 15, "FieldProperties" },
            { 17, "Sort" }, { 18, "Filter" }, { 19, "Pack" }, { 20, "FieldShow" }, { 21, "FieldHide" }, { 22, "FieldCopy" },
            { 23, "FieldMethod" }, { 24, "FieldMethod" }, { 25, "Overspill" }, { 26, "ObjectShow" }, { 27, "PageInsert" },
            { 28, "PageDelete" }, { 29, "PageRename" }, { 30, "PageMove" }, { 31, "PGCase" }, { 32, "ObjectHide" },
            { 33, "ObjectDelete" }, { 34, "FieldAdd" }, { 35, "FieldRemove" }, { 36, "GenReport" }, { 37, "FieldClaim" },
            { 38, "FieldUnclaim" }, { 39, "SetDimensionSet" }, { 40, "SetUnit" }, { 41, "WrkSpaceWide" }, { 48, "ShowClaimed" },
            { 49, "Print" }, { 50, "Print" }, { 51, "Export" }
        };

        /// <summary>Enables the add-in's menu items for the current datasheet, page and selection, as the ribbon's controls are,
        /// and the sheet-tab menu's buttons.</summary>
        internal void UpdateMenus()
        {
            RightClickMenu.UpdateButtonStatus<WorksheetBarMenu>();
            MenuManager menu = MenuManager.GetInstance();
            // The sheet-tab menu has been updated by now even when nothing below runs.
            if (menu == null || Connect.RibbonMgr == null || !RequestDelegate.GetInstance().IsConnected())
            {
                return;
            }
            // The ribbon XML is parsed again on every call.
            XElement ribbon = XElement.Parse(LorriNor.Properties.Resources.Ribbon);
            foreach (KeyValuePair<int, string> item in MENURIBBONCONTROLS)
            {
                // First throws when an id in MENURIBBONCONTROLS is missing from the ribbon XML, so
                // every id there must exist in the Ribbon resource.
                XElement control = ribbon.Descendants().First(c => (string)c.Attribute("id") == item.Value);
                string enabledBy = (string)control.Attribute("getEnabled");
                menu.SetMenuItemStatus(item.Key, enabledBy == null || (bool)typeof(Connect).GetMethod(enabledBy).Invoke(Connect.RibbonMgr,
                    new object[] { new MenuControl { Id = item.Value, Tag = (string)control.Attribute("tag") } }));
            }
            // Item 16 has no ribbon control and follows whether a sketch area is selected.
            menu.SetMenuItemStatus(16, SketchStatus());
        }

        // a ribbon control as the ribbon's callbacks take it
        private class MenuControl : Microsoft.Office.Core.IRibbonControl
        {
            /// <summary>
            /// Context is never set, so a getEnabled callback reached through UpdateMenus sees it
            /// as null.
            /// </summary>
            public object Context { get; set; }
            public string Id { get; set; }
            public string Tag { get; set; }
        }

        public void InvalidateContextSensitiveButtonsLinkedToPage()
        {
            // The ribbon may not be loaded yet.
            if (Connect.RibbonMgr != null && Connect.RibbonMgr.Ribbon != null)
            {
                foreach (string id in PAGELINKEDBUTTONS)
                {
                    Connect.RibbonMgr.Ribbon.InvalidateControl(id);
                }
            }
        }

        // ---------- workspace ----------
        public void OpenWorkSpace()
        {
            try
            {
                // When already connected, or when the workspace was not opened, there is nothing
                // more to set up.
                if (RequestDelegate.GetInstance().IsConnected() || !RequestDelegate.GetInstance().OpenWorkspace(m_application, WorkspaceHandlers()))
                {
                    return;
                }
                AfterConnect();
            }
            catch (Exception ex)
            {
                ExceptionMessage.getInstance().ShowMsg("Failed to open the workspace", ex, m_application.Hwnd);
            }
        }

        private List<object> WorkspaceHandlers()
        {
            // Both errors and warnings from the workspace reach the user as an information box.
            return new List<object>
            {
                new AZClientTools.IAZWorkspaceEvents_OnDSUpdateEventEventHandler(m_director.OnDSUpdateEvent),
                new AZClientTools.IAZWorkspaceEvents_OnErrorMessageEventHandler(ShowMessageBox),
                new AZClientTools.IAZWorkspaceEvents_OnWarningMessageEventHandler(ShowMessageBox)
            };
        }

        private void AfterConnect()
        {
            // closing the last workspace removed the folder of the templates
            System.IO.Directory.CreateDirectory(GlobalConfig.GetInstance().TEMPPATH);
            // The instance is made for the new connection, and CloseWorkSpace destroys it.
            PrivilegeCheck.GetInstance();
            m_application.StatusBar = RequestDelegate.GetInstance().GetStatusBarMessage();
            MenuManager.GetInstance().UpdateMenusAfterConnect();
        }

        /// <summary>Connects to the workspace a caller names, unless connected already.</summary>
        private void ConnectByMoniker(string workspaceMoniker)
        {
            // This is read before OpenWorkspace so AfterConnect runs only for a new connection,
            // not each time a caller names the workspace already open.
            bool wasConnected = RequestDelegate.GetInstance().IsConnected();
            if (RequestDelegate.GetInstance().OpenWorkspace(m_application, WorkspaceHandlers(), workspaceMoniker) && !wasConnected)
            {
                AfterConnect();
            }
        }

        /// <summary>Closes every open datasheet, then the workspace; bUserInitiated is false when Excel unloads the add-in.</summary>
        public void CloseWorkSpace(bool bUserInitiated)
        {
            // The loop iterates a copy because closing a datasheet can change the director's list.
            // Sketches are saved before each close.
            foreach (Datasheet datasheet in m_director.DATASHEETS.ToList())
            {
                datasheet.SaveSketchesBeforeCloseWorkspace();
                m_director.CloseDatasheet(datasheet);
            }
            // Datasheets are closed even without a connection. Only the disconnect and the
            // privilege reset need one.
            if (RequestDelegate.GetInstance().IsConnected())
            {
                RequestDelegate.GetInstance().CloseWorkspace();
                PrivilegeCheck.DestroyInstance();
            }
            // Temporary files are cleaned up whether or not a workspace was connected.
            FileKeeper.GetInstance().Cleanup(true);
            // Setting StatusBar to false hands the status bar back to Excel.
            m_application.StatusBar = false;
            if (MenuManager.GetInstance() != null)
            {
                MenuManager.GetInstance().UpdateMenusAfterDisConnect();
            }
            // When Excel unloads the add-in, the ribbon is not refreshed.
            if (bUserInitiated && Connect.RibbonMgr.Ribbon != null)
            {
                Connect.RibbonMgr.Ribbon.Invalidate();
            }
        }
        public string getWorkspaceMoniker() { return RequestDelegate.GetInstance().getWorkspaceMoniker(); }

        // ---------- opening datasheets ----------
        public void OpenDatasheetByObject()
        {
            ArrayList oids = RequestDelegate.GetInstance().SelectObj(0);
            if (oids == null || oids.Count == 0)
            {
                return;
            }
            // no case chosen keeps the datasheets' own case
            int caseId = RequestDelegate.GetInstance().SelectCase(0, true, oids.Cast<int>().ToList());
            // The selection holds boxed ints, and the loop unboxes each one.
            foreach (int oid in oids)
            {
                // HasDatasheet also returns true when the listing failed, so such objects go on to
                // open directly.
                if (!HasDatasheet(oid))
                {
                    // an object without a datasheet gets one of the type the user chooses
                    OpenDatasheetOfType(oid);
                    continue;
                }
                // ERROR from SelectCase means no case was chosen.
                if (caseId != CommonUtil.ERROR)
                {
                    StringBuilder response = new StringBuilder();
                    // The answer is not checked, and the datasheet opens after it either way.
                    RequestDelegate.GetInstance().PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN, CommonUtil.RECASEDOCUMENT_REQUEST_METHOD,
                        string.Format(CommonUtil.RECASEDOCUMENT_REQUEST, oid, caseId), response, true);
                }
                OpenDatasheet(oid, (int)DatasheetStatus.CURRENT, true);
            }
        }

        /// <summary>
        /// Opens a stored datasheet as a workbook, or brings it to the front when it is open already;
        /// null when it could not be opened (the user has been told why).
        /// </summary>
        private Datasheet OpenDatasheet(int oid, int status, bool bInteractive, string comparedDocID = null, string comparedDocStatus = null)
        {
            try
            {
                XPathDocument document;
                try
                {
                    document = RequestDelegate.DatasheetRequest(oid, status);
                }
                catch (ApplicationException)
                {
                    return null;   // the server's answer has been shown
                }
                XPathNavigator node = document.CreateNavigator().SelectSingleNode(CommonUtil.DOCUMENT_NODE_PATH);
                // A match needs the same id and status and no comparison. So another revision of
                // the same document opens as its own workbook, and a comparison always opens a new
                // one.
                Datasheet open = node == null ? null : m_director.DATASHEETS.FirstOrDefault(ds =>
                    ds.ID == node.GetAttribute(CommonUtil.DOCUMENTID, "") && ((int)ds.STATUS).ToString() == node.GetAttribute(CommonUtil.STATUS, "") && comparedDocID == null);
                if (open != null)
                {
                    open.BringToFront();
                    return open;
                }
                return m_director.Open(document, bInteractive, false, comparedDocID, comparedDocStatus);
            }
            catch (Exception ex)
            {
                // Any other failure is shown and yields null, so callers check for null rather
                // than catch.
                ExceptionMessage.getInstance().ShowMsg(CommonUtil.ERR_OPEN_DATASHEET_FAILED, ex, m_application.Hwnd);
                return null;
            }
        }

        // ---------- COM calls of the templates' controls ----------
        public void UpdateRadioGroup(string strDatasheetID, string strGroupID, string strGroupValue)
        {
            // A call naming a datasheet that is not open is ignored.
            Datasheet datasheet = m_director.Find(strDatasheetID);
            if (datasheet != null)
            {
                datasheet.UpdateRadioGroup(strGroupID, strGroupValue);
            }
        }

        public void UpdateCheckBox(string strDatasheetID, string strFieldID, string strCheckValue)
        {
            Datasheet datasheet = m_director.Find(strDatasheetID);
            if (datasheet != null)
            {
                datasheet.UpdateCheckBox(strFieldID, strCheckValue);
            }
        }

        public void UpdateQualifierRadioGroup(string strDatasheetID, string strGroupID, string strGroupValue)
        {
            Datasheet datasheet = m_director.Find(strDatasheetID);
            if (datasheet != null)
            {
                datasheet.UpdateQualifierRadioGroup(strGroupID, strGroupValue);
            }
        }

        // ---------- context menus ----------
        public bool FieldPropertiesStatus()
        {
            Page page = CurrentPage;
            return page != null && page.SelectedFieldsHaveProperties();
        }

        public ArrayList GetCopiedFields()
        {
            Datasheet copied = m_director.COPIEDDATASHEET;
            // This returns null when nothing was copied or the copied datasheet holds no copied
            // page.
            return copied == null || copied.COPIEDPAGE == null ? null : copied.COPIEDPAGE.COPIEDFIELDS;
        }

        public bool PasteValueMenuStatus()
        {
            Page page = CurrentPage;
            // Pasting is offered only on pages of the current revision.
            if (page == null || page.STATUS != DatasheetStatus.CURRENT)
            {
                return false;
            }
            ArrayList copied = GetCopiedFields();
            try
            {
                // Clipboard access can throw. When it does, only the add-in's own copied fields
                // count.
                return (copied != null && copied.Count > 0) || Clipboard.ContainsText();
            }
            catch (Exception)
            {
                return copied != null && copied.Count > 0;
            }
        }
        public bool SketchStatus()
        {
            Page page = CurrentPage;
            return page != null && page.SelectedFields.OfType<ISketchArea>().Any();
        }

    }
}
