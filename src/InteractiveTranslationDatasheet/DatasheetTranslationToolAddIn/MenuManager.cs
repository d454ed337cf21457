using System;
using System.Collections;
using System.Windows.Forms;
using System.Reflection;

using Microsoft.Office.Core;
using System.Runtime.InteropServices;

namespace LorriNor
{
    internal class MenuManager
	{       
		private MenuManager(Microsoft.Office.Interop.Excel.Application excelApp, DatasheetFacade datasheetFacade)
        {
            m_excelApp = excelApp;
            m_datasheetFacade = datasheetFacade;
		}
        private CommandBarPopup AddSubMenu(CommandBarPopup menu, string name, bool bBeginGroup)
        {
            CommandBarPopup submenu = (CommandBarPopup)menu.Controls.Add(MsoControlType.msoControlPopup, System.Type.Missing, System.Type.Missing, System.Type.Missing, true);
            submenu.Caption = name;
            submenu.Visible = true;
            submenu.Enabled = true;
            if (bBeginGroup)
            {
                submenu.BeginGroup = true;
            }
            return submenu;
        }

        private void AddMenuItem(CommandBarPopup menu, int iMenuItemId, string name, bool bEnable, _CommandBarButtonEvents_ClickEventHandler dele, bool bBeginGroup)
        {
            CommandBarButton menuItem = (CommandBarButton)menu.Controls.Add(MsoControlType.msoControlButton, System.Type.Missing, System.Type.Missing, System.Type.Missing, true);
            menuItem.Caption = name;
            menuItem.Visible = true;
            menuItem.Enabled = bEnable;
            ComAwareEventInfo info = new System.Runtime.InteropServices.ComAwareEventInfo(typeof(_CommandBarButtonEvents_Event), "Click");
            info.AddEventHandler(menuItem, dele);
            if (bBeginGroup)
            {
                menuItem.BeginGroup = true;
            }
            m_menuItems.Add(iMenuItemId, menuItem);
        }

        //We sometimes use static functions on the manager in global scope.  This ensures we always have the
        //AddIn which controls it around.
        public static void InitInstance(Microsoft.Office.Interop.Excel.Application excelApp, DatasheetFacade datasheetFacade)
		{
            menuManager = new MenuManager(excelApp, datasheetFacade);
        }

        public static MenuManager GetInstance()
        {
            return menuManager;
        }

        public void SetMenuItemStatus(int iMenuItemId, bool bEnable)
        {
            CommandBarButton menuitem =(CommandBarButton) m_menuItems[iMenuItemId];

            if (menuitem != null)
            {
                menuitem.Enabled = bEnable;
            }
        }
        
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

        public void SetReportMenuItemStatus(bool bEnable)
        {
            SetMenuItemStatus(34, bEnable);
            SetMenuItemStatus(35, bEnable);
            SetMenuItemStatus(36, bEnable);
        }

        public void SetPageMenuItemStatus(bool bEnable)
        {
            SetMenuItemStatus(31, bEnable);
            SetMenuItemStatus(28, bEnable);
            SetMenuItemStatus(27, bEnable);
            SetMenuItemStatus(30, bEnable);
            SetMenuItemStatus(29, bEnable);
        }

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
            
            TefSupport tefObj = RequestDelegate.GetInstance().tefSupport;
            SetMenuItemStatus(57, (RequestDelegate.GetInstance().tefSupport.isTefProject()));
            SetMenuItemStatus(54, (tefObj.isTefPreProject()));
            SetMenuItemStatus(53, (tefObj.isTefPreProject()));
            SetMenuItemStatus(55, (tefObj.isTefPreProject()));
            SetMenuItemStatus(56, (tefObj.isTefProject())); 
        }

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

        private Microsoft.Office.Interop.Excel.Application m_excelApp;
        private DatasheetFacade m_datasheetFacade;
        private Hashtable m_menuItems = new Hashtable();
        private static MenuManager menuManager;
        
    }
}
