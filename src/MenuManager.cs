/*
 * Builds the add-in's top-level menu on Excel's worksheet menu bar and routes each menu click to
 * the matching operation on a DatasheetFacade. InitInstance must run first: it creates the single
 * shared MenuManager, which GetInstance then hands out, and builds the menu. Every button is
 * registered in a table under a numeric id, and all later enabling and disabling goes through that
 * id rather than through the button's caption or position. Connect and disconnect handlers, plus
 * the field, report and page helpers, flip groups of ids as the workspace state changes.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Reflection;

using Microsoft.Office.Core;
using System.Runtime.InteropServices;

namespace LorriNor
{
    /// <summary>
    /// Holds one Excel application, one facade and the id-to-button table; a static field keeps the
    /// single instance reachable from code that has no reference to it.
    /// </summary>
    internal class MenuManager
	{       
		/// <summary>
		/// Only stores the two collaborators; the menu does not exist until BuildMenu runs, which
		/// InitInstance does right after construction.
		/// </summary>
		private MenuManager(Microsoft.Office.Interop.Excel.Application excelApp, DatasheetFacade datasheetFacade)
        {
            m_excelApp = excelApp;
            m_datasheetFacade = datasheetFacade;
		}
        /// <summary>
        /// Appends a popup to the end of the given menu, since Missing is passed for Id, Parameter
        /// and Before; the final true makes it a temporary control, which Office drops when Excel
        /// closes rather than saving it with the toolbar layout.
        /// </summary>
        private CommandBarPopup AddSubMenu(CommandBarPopup menu, string name, bool bBeginGroup)
        {
            CommandBarPopup submenu = (CommandBarPopup)menu.Controls.Add(MsoControlType.msoControlPopup, System.Type.Missing, System.Type.Missing, System.Type.Missing, true);
            submenu.Caption = name;
            submenu.Visible = true;
            submenu.Enabled = true;
            // BeginGroup draws a separator line above the submenu.
            if (bBeginGroup)
            {
                submenu.BeginGroup = true;
            }
            return submenu;
        }

        /// <summary>
        /// Creates a temporary button at the end of the menu and wires its Click to the given
        /// handler. The button is stored under iMenuItemId, so ids must be unique across the whole
        /// menu: Hashtable.Add throws ArgumentException on a repeated id. Keeping the button in the
        /// table also keeps its COM wrapper, and with it the Click subscription, reachable.
        /// </summary>
        private void AddMenuItem(CommandBarPopup menu, int iMenuItemId, string name, bool bEnable, _CommandBarButtonEvents_ClickEventHandler dele, bool bBeginGroup)
        {
            CommandBarButton menuItem = (CommandBarButton)menu.Controls.Add(MsoControlType.msoControlButton, System.Type.Missing, System.Type.Missing, System.Type.Missing, true);
            menuItem.Caption = name;
            menuItem.Visible = true;
            menuItem.Enabled = bEnable;
            // The tag is the fixed prefix plus the id, so id 42 gets the tag "LorriNor.Menu.42".
            menuItem.Tag = "LorriNor.Menu." + iMenuItemId;
            ((_CommandBarButtonEvents_Event)menuItem).Click += dele;
            if (bBeginGroup)
            {
                menuItem.BeginGroup = true;
            }
            // This registration is what lets SetMenuItemStatus and the update methods find the
            // button later.
            m_menuItems.Add(iMenuItemId, menuItem);
        }

        //We sometimes use static functions on the manager in global scope.  This ensures we always have the
        //AddIn which controls it around.
        public static void InitInstance(Microsoft.Office.Interop.Excel.Application excelApp, DatasheetFacade datasheetFacade)
		{
            // A second call replaces the shared instance; the new one starts with an empty id
            // table, and BuildMenu removes the old menu by caption before adding a fresh one.
            menuManager = new MenuManager(excelApp, datasheetFacade);
            menuManager.BuildMenu();
        }

        // The add-in's menu on Excel's menu bar; the ids are those that the enable helpers above use.
        private void BuildMenu()
        {
            // The menu bar is looked up by its name in Excel's CommandBars collection.
            CommandBarControls bar = m_excelApp.CommandBars["Worksheet Menu Bar"].Controls;
            // Any control already carrying the product caption is deleted first, so rebuilding
            // leaves one product menu instead of a duplicate.
            foreach (CommandBarControl control in bar)
            {
                if (control.Caption == CommonUtil.PRODUCTNAME)
                {
                    control.Delete(true);
                }
            }
            // The product popup is appended at the end of the menu bar and is temporary like its
            // items.
            CommandBarPopup menu = (CommandBarPopup)bar.Add(MsoControlType.msoControlPopup, System.Type.Missing, System.Type.Missing, System.Type.Missing, true);
            menu.Caption = CommonUtil.PRODUCTNAME;
            // Only Open Workspace and the five Help items start enabled; every other item waits
            // for UpdateMenusAfterConnect or one of the enable helpers.
            AddMenuItem(menu, 0, "Open Workspace", true, OnOpenWorkSpace, false);
            AddMenuItem(menu, 1, "Close Workspace", false, OnCloseWorkSpace, false);
            AddMenuItem(menu, 2, "Create Object...", false, OnCreateObj, true);
            // Ids do not follow on-screen order; for example "By Object..." is id 42 while
            // "Submit" below it is id 3, so code must always refer to an item by id, never by
            // position.
            CommandBarPopup open = AddSubMenu(menu, "Open Datasheet", false);
            AddMenuItem(open, 42, "By Object...", false, OnOpenDatasheetByObject, false);
            AddMenuItem(open, 43, "By Type...", false, OnOpenDatasheetByType, false);
            AddMenuItem(open, 44, "Submitted...", false, OnOpenDatasheetBySubmitted, true);
            AddMenuItem(open, 45, "Checked...", false, OnOpenDatasheetByChecked, false);
            AddMenuItem(open, 46, "Issued...", false, OnOpenDatasheetByIssued, false);
            CommandBarPopup workflow = AddSubMenu(menu, "Workflow", false);
            AddMenuItem(workflow, 3, "Submit", false, OnSubmitDatasheet, false);
            AddMenuItem(workflow, 4, "Check", false, OnCheckDatasheet, false);
            AddMenuItem(workflow, 5, "Issue...", false, OnIssueDatasheet, false);
            AddMenuItem(workflow, 6, "Withdraw", false, OnWithDrawDatasheet, false);
            CommandBarPopup datasheet = AddSubMenu(menu, "Datasheet", false);
            AddMenuItem(datasheet, 7, "Rename...", false, OnRenameDatasheet, false);
            AddMenuItem(datasheet, 8, "Set Case...", false, OnSetCase, false);
            AddMenuItem(datasheet, 39, "Dimension Set...", false, OnDimensionSet, true);
            AddMenuItem(datasheet, 40, "Units...", false, OnDimensionUnits, false);
            AddMenuItem(datasheet, 41, "Make Workspace Wide", false, OnMakeWksWide, true);
            AddMenuItem(datasheet, 48, "Show Claimed", false, OnShowClaim, false);
            AddMenuItem(datasheet, 9, "Annotate", false, OnAnnotate, true);
            AddMenuItem(datasheet, 10, "Markup", false, OnMarkup, false);
            CommandBarPopup pages = AddSubMenu(menu, "Pages", false);
            AddMenuItem(pages, 27, "Insert Page...", false, OnInsertPage, false);
            AddMenuItem(pages, 28, "Delete Page", false, OnDeletePage, false);
            AddMenuItem(pages, 29, "Rename Page...", false, OnRenamePage, false);
            AddMenuItem(pages, 30, "Move Page...", false, OnMovePage, false);
            AddMenuItem(pages, 31, "Page Case...", false, OnSetCasePage, false);
            CommandBarPopup objects = AddSubMenu(menu, "Objects", false);
            AddMenuItem(objects, 11, "Select All", false, OnSelectAll, false);
            AddMenuItem(objects, 12, "Sort Ascending", false, OnSortCLAscending, true);
            AddMenuItem(objects, 13, "Sort Descending", false, OnSortCLDescending, false);
            AddMenuItem(objects, 17, "Sort...", false, OnDoSort, false);
            AddMenuItem(objects, 18, "Filter...", false, OnDoFilter, false);
            AddMenuItem(objects, 19, "Pack", false, OnDoPack, false);
            AddMenuItem(objects, 25, "Overspill", false, OnDoOverspill, false);
            AddMenuItem(objects, 26, "Show Object...", false, OnObjectShow, true);
            AddMenuItem(objects, 32, "Hide Object", false, OnObjectHide, false);
            AddMenuItem(objects, 33, "Delete Object", false, OnObjectDelete, false);
            CommandBarPopup fields = AddSubMenu(menu, "Fields", false);
            AddMenuItem(fields, 14, "Properties...", false, OnProperties, false);
            AddMenuItem(fields, 15, "Format...", false, OnFieldFormat, false);
            AddMenuItem(fields, 16, "Save Sketch", false, OnSaveChangesOfOLEObjectToWorkspace, false);
            AddMenuItem(fields, 20, "Show Case...", false, OnCaseShow, true);
            AddMenuItem(fields, 21, "Hide Case", false, OnCaseHide, false);
            AddMenuItem(fields, 22, "Copy Case...", false, OnCaseCopy, false);
            AddMenuItem(fields, 23, "Run Method...", false, OnRunLocalMethod, true);
            AddMenuItem(fields, 24, "Run Rule...", false, OnRunRule, false);
            AddMenuItem(fields, 37, "Claim...", false, OnClaim, true);
            AddMenuItem(fields, 38, "Unclaim...", false, OnUnclaim, false);
            CommandBarPopup report = AddSubMenu(menu, "Report", false);
            AddMenuItem(report, 34, "Add Fields", false, OnAddFields, false);
            AddMenuItem(report, 35, "Remove Fields", false, OnRemoveFields, false);
            AddMenuItem(report, 36, "Generate Report", false, OnGenerateReport, false);
            AddMenuItem(menu, 49, "Create Copy for Print", false, OnCreateCdForPrint, true);
            AddMenuItem(menu, 50, "Print...", false, OnPrint, false);
            AddMenuItem(menu, 51, "Export...", false, OnExportCurrentWorkbook, false);
            AddMenuItem(menu, 47, "Options...", false, OnSetOption, true);
            // Passing true for Framework and Help puts a separator above each of those submenus.
            CommandBarPopup framework = AddSubMenu(menu, "Framework", true);
            AddMenuItem(framework, 53, "Publish", false, OnFrameworkPublish, false);
            AddMenuItem(framework, 54, "Find Documents to Publish", false, OnFrameworkFindDocumentsToPublish, false);
            AddMenuItem(framework, 55, "Retrieve", false, OnFrameworkRetrieve, false);
            AddMenuItem(framework, 56, "To Do List", false, OnFrameworkToDoList, false);
            AddMenuItem(framework, 57, "Browser", false, OnFrameworkBrowser, false);
            CommandBarPopup help = AddSubMenu(menu, "Help", true);
            AddMenuItem(help, 58, "Help", true, OnDatasheetHelp, false);
            AddMenuItem(help, 59, "Training", true, OnDatasheetTraining, false);
            AddMenuItem(help, 60, "Support", true, OnDatasheetSupport, false);
            AddMenuItem(help, 61, "Contact Support", true, OnContactSupport, false);
            AddMenuItem(help, 62, "About", true, OnAboutDlg, true);
        }

        /// <summary>
        /// Returns null until InitInstance has run.
        /// </summary>
        public static MenuManager GetInstance()
        {
            return menuManager;
        }

        /// <summary>
        /// The Hashtable indexer returns null for an id that was never added, so an unknown id is
        /// silently ignored rather than throwing.
        /// </summary>
        public void SetMenuItemStatus(int iMenuItemId, bool bEnable)
        {
            CommandBarButton menuitem =(CommandBarButton) m_menuItems[iMenuItemId];

            if (menuitem != null)
            {
                menuitem.Enabled = bEnable;
            }
        }
        
        /// <summary>
        /// Covers the Properties, Format and Save Sketch items (14 to 16) and the case and run
        /// items (20 to 24); Claim and Unclaim (37, 38) are not changed here.
        /// </summary>
        public void SetFieldMenuItemStatus(bool bEnable)
        {
            SetMenuItemStatus(14, bEnable);
            SetMenuItemStatus(15, bEnable);
            SetMenuItemStatus(16, bEnable);

            SetMenuItemStatus(20, bEnable);
            SetMenuItemStatus(21, bEnable);
            SetMenuItemStatus(22, bEnable);
            SetMenuItemStatus(23, bEnable);
            SetMenuItemStatus(24, bEnable);
        }

        /// <summary>
        /// Ids 34 to 36 are the three Report submenu items.
        /// </summary>
        public void SetReportMenuItemStatus(bool bEnable)
        {
            SetMenuItemStatus(34, bEnable);
            SetMenuItemStatus(35, bEnable);
            SetMenuItemStatus(36, bEnable);
        }

        /// <summary>
        /// Ids 27 to 31 are the five Pages submenu items; the order of the calls has no effect.
        /// </summary>
        public void SetPageMenuItemStatus(bool bEnable)
        {
            SetMenuItemStatus(31, bEnable);
            SetMenuItemStatus(28, bEnable);
            SetMenuItemStatus(27, bEnable);
            SetMenuItemStatus(30, bEnable);
            SetMenuItemStatus(29, bEnable);
        }

        /// <summary>
        /// After a connection: Open Workspace is disabled, Close Workspace and Create Object
        /// enabled, the five Open Datasheet items (42 to 46) and Options (47) enabled. Items that
        /// depend on an open datasheet stay as they were and are left to the helpers.
        /// </summary>
        public void UpdateMenusAfterConnect()
        {
            SetMenuItemStatus(0, false);
            SetMenuItemStatus(1, true);
            SetMenuItemStatus(2, true);

            SetMenuItemStatus(44, true);
            SetMenuItemStatus(43, true);
            SetMenuItemStatus(42, true);

            SetMenuItemStatus(45, true);
            SetMenuItemStatus(46, true);
            SetMenuItemStatus(47, true);
            
            // RequestDelegate must already hold its instance and tefSupport object here, or these
            // calls throw NullReferenceException.
            TefSupport tefObj = RequestDelegate.GetInstance().tefSupport;
            // Browser (57) and To Do List (56) follow isTefProject, while Publish, Find Documents
            // and Retrieve (53 to 55) follow isTefPreProject.
            SetMenuItemStatus(57, (RequestDelegate.GetInstance().tefSupport.isTefProject()));
            SetMenuItemStatus(54, (tefObj.isTefPreProject()));
            SetMenuItemStatus(53, (tefObj.isTefPreProject()));
            SetMenuItemStatus(55, (tefObj.isTefPreProject()));
            SetMenuItemStatus(56, (tefObj.isTefProject())); 
        }

        /// <summary>
        /// Walks ids from zero up to one less than the number of registered buttons. Ids with no
        /// button come back null and are skipped. Open Workspace and the Help ids are re-enabled,
        /// and every other id visited is disabled.
        /// </summary>
        public void UpdateMenusAfterDisConnect()
        {

            for (int iCnt = 0; iCnt < m_menuItems.Count; iCnt++)
            {
                CommandBarButton menuItem = (CommandBarButton)m_menuItems[iCnt];

                if (menuItem != null)
                {
                    if (iCnt == 0)
                    {
                        menuItem.Enabled = true;
                    }
                    else if (iCnt == 62)
                    {
                        menuItem.Enabled = true;
                    }
                    else if (iCnt == 58)
                    {
                        menuItem.Enabled = true;
                    }
                    else if (iCnt == 61)
                    {
                        menuItem.Enabled = true;
                    }
                    else if (iCnt == 59)
                    {
                        menuItem.Enabled = true;
                    }
                    else if (iCnt == 60)
                    {
                        menuItem.Enabled = true;
                    }
                    else
                    {
                        menuItem.Enabled = false;
                    }
                }
            }
        }
         
        // Callback
        void OnOpenWorkSpace(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.OpenWorkSpace();
        }

        void OnCloseWorkSpace(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.CloseWorkSpace(true);
        }

        void OnCreateObj(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.CreateObj();
        }

        void OnOpenDatasheetByObject(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.OpenDatasheetByObject();
        }

        void OnOpenDatasheetByType(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.OpenDatasheetByType();
        }

        void OnOpenDatasheetBySubmitted(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.OpenDatasheetBySubmitted();
        }

        void OnOpenDatasheetByChecked(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.OpenDatasheetByChecked();
        }

        void OnOpenDatasheetByIssued(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.OpenDatasheetByIssued();
        }

        void OnFrameworkPublish(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.FrameworkPublish();
        }

        void OnFrameworkFindDocumentsToPublish(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.FrameworkFindDocumentsToPublish();
        }

        void OnFrameworkRetrieve(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.FrameworkRetrieve();
        }

        void OnFrameworkToDoList(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.FrameworkToDoList();
        }

        void OnFrameworkBrowser(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.FrameworkBrowser();
        }

        void OnSubmitDatasheet(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.SubmitDatasheet();
        }

        void OnCheckDatasheet(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.CheckDatasheet();
        }

        void OnIssueDatasheet(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.IssueDatasheet();
        }

        void OnWithDrawDatasheet(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.WithDrawDatasheet();
        }

        void OnRenameDatasheet(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.RenameDatasheet();
        }

        void OnSetCase(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.SetCase();
        }

        void OnAnnotate(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.Annotate();
        }

        void OnMarkup(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.Markup();
        }

        void OnSelectAll(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.SelectAll();
        }

        /// <summary>
        /// The ascending and descending entries differ only in the code string passed to SortCL,
        /// "CLA" or "CLD".
        /// </summary>
        void OnSortCLAscending(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.SortCL("CLA");
        }

        void OnSortCLDescending(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.SortCL("CLD");
        }

        void OnDoSort(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.DoSort();
        }

        void OnDoFilter(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.DoFilter();
        }

        void OnDoPack(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.DoPack();
        }

        void OnDoOverspill(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.DoOverspill();
        }

        void OnProperties(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.Properties();
        }

        void OnFieldFormat(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.FieldFormat();
        }

        void OnObjectShow(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.ObjectShow();
        }

        void OnObjectHide(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.ObjectHide();
        }

        void OnObjectDelete(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.ObjectDelete();
        }

        void OnCaseShow(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.CaseShow();
        }

        void OnCaseHide(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.CaseHide();
        }

        void OnCaseCopy(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.CaseCopy();
        }

        void OnClaim(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.Claim();
        }

        void OnUnclaim(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.Unclaim();
        }

        void OnDimensionSet(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.DimensionSet();
        }

        void OnDimensionUnits(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.DimensionUnits();
        }

        void OnInsertPage(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.InsertPage();
        }

        void OnDeletePage(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.DeletePage();
        }

        void OnRenamePage(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.RenamePage();
        }

        void OnMovePage(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.MovePage();
        }

        void OnSetCasePage(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.SetCasePage();
        }

        /// <summary>
        /// Backs the "Save Sketch" item (id 16) in the Fields submenu.
        /// </summary>
        void OnSaveChangesOfOLEObjectToWorkspace(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.SaveChangesOfOLEObjectToWorkspace();
        }

       
        void OnRunLocalMethod(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.RunLocalMethod();
        }

        void OnRunRule(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.RunRule();
        }

        void OnAddFields(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.AddFields();
        }

        void OnRemoveFields(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.RemoveFields();
        }

        void OnGenerateReport(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.GenerateReport();
        }

        void OnMakeWksWide(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.MakeWksWide();
        }

        void OnShowClaim(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.ShowClaim();
        }

        /// <summary>
        /// Backs the "Create Copy for Print" item (id 49).
        /// </summary>
        void OnCreateCdForPrint(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.CreateCdForPrint();
        }

        void OnPrint(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.Print();
        }

        void OnExportCurrentWorkbook(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.ExportCurrentWorkbook();
        }

        void OnSetOption(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.SetOption();
        }

        void OnDatasheetHelp(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.DatasheetHelp();
        }

        void OnDatasheetTraining(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.DatasheetTraining();
        }

        void OnDatasheetSupport(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.DatasheetSupport();
        }

        void OnContactSupport(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.ContactSupport();
        }

        void OnAboutDlg(CommandBarButton b, ref bool c)
        {
            m_datasheetFacade.AboutDlg();
        }

        /// <summary>
        /// The Excel instance whose worksheet menu bar receives the menu.
        /// </summary>
        private Microsoft.Office.Interop.Excel.Application m_excelApp;
        /// <summary>
        /// Target of every click handler.
        /// </summary>
        private DatasheetFacade m_datasheetFacade;
        /// <summary>
        /// Maps each integer menu id to its CommandBarButton; filled only by AddMenuItem.
        /// </summary>
        private Hashtable m_menuItems = new Hashtable();
        /// <summary>
        /// The shared instance set by InitInstance and returned by GetInstance.
        /// </summary>
        private static MenuManager menuManager;
        
    }
}
