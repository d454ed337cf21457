/*
 * Connects an Excel COM add-in to a datasheet workspace. It also exposes public methods that other
 * COM clients can call through the add-in object. OnConnection stores the Excel application and
 * publishes this instance as the COMAddIn object. OnStartupComplete then builds the
 * DatasheetFacade and the menus that most later calls forward to. Ribbon callbacks check the
 * connection state in RequestDelegate and the current datasheet's flags and status to decide which
 * buttons are enabled. buttonClick dispatches on the control id and then invalidates the ribbon so
 * those checks run again. OnDisconnection closes every open workbook without saving, closes the
 * workspace, releases the COM references and forces garbage collection.
 */
using ExcelBandage;
using Extensibility;
using Microsoft.Office.Core;
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Excel_Office = Microsoft.Office.Interop.Excel;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Drawing.Imaging;
using stdole;

namespace LorriNor
{
    /// <summary>
    /// AutoDispatch exposes the public methods to late-bound COM callers, and the ProgId lets them
    /// create or find this class by name. StandardOleMarshalObject makes calls from other
    /// apartments go through standard COM marshaling, so they reach the object on the thread that
    /// created it.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDispatch), ComVisible(true),Guid("38000301-ED56-4EAF-BEE3-9E5492A2B73A"),ProgId("AZ380ExcelAddin.DatasheetEditor")]
    public class Connect : StandardOleMarshalObject, IDTExtensibility2, IAddInUtilities, IRibbonExtensibility
    {
        /// <summary>
        /// Holds the most recently constructed instance, assigned in the constructor. The DimSet
        /// setter reaches the ribbon through it.
        /// </summary>
        internal static Connect RibbonMgr;
        /// <summary>
        /// Null until InitRibbonMgr stores the ribbon. DimSet only invalidates when this is
        /// non-null, and buttonClick calls Invalidate on it after every click.
        /// </summary>
        internal IRibbonUI Ribbon;

        // Standard Document Functions
        public const int FUNC_OPEN_CURRENT_DOCUMENT = 1 << 3;
        /// <summary>
        /// Each function flag is a distinct bit, from bit 3 (value 8) up to bit 14 (value 16384),
        /// so any of them can be combined with OR.
        /// </summary>
        public const int FUNC_OPEN_SUBMITTED_DOCUMENT = 1 << 4;
        public const int FUNC_OPEN_CHECKED_DOCUMENT = 1 << 5;
        public const int FUNC_OPEN_ISSUED_DOCUMENT = 1 << 6;
        
        public const int FUNC_PRINT_CURRENT_DOCUMENT = 1 << 7;
        public const int FUNC_PRINT_SUBMITTED_DOCUMENT = 1 << 8;
        public const int FUNC_PRINT_CHECKED_DOCUMENT = 1 << 9;
        public const int FUNC_PRINT_ISSUED_DOCUMENT = 1 << 10;
        
        public const int FUNC_SAVE_CURRENT_DOCUMENT = 1 << 11;
        public const int FUNC_SAVE_SUBMITTED_DOCUMENT = 1 << 12;
        public const int FUNC_SAVE_CHECKED_DOCUMENT = 1 << 13;
        public const int FUNC_SAVE_ISSUED_DOCUMENT = 1 << 14;
        
        /// <summary>
        /// Worked values: FUNC_OPEN_ALL is 8+16+32+64 = 120, FUNC_PRINT_ALL is 128+256+512+1024 =
        /// 1920, and FUNC_SAVE_ALL is 2048+4096+8192+16384 = 30720.
        /// </summary>
        public const int FUNC_OPEN_ALL
         = FUNC_OPEN_CURRENT_DOCUMENT |
           FUNC_OPEN_SUBMITTED_DOCUMENT |
           FUNC_OPEN_CHECKED_DOCUMENT |
           FUNC_OPEN_ISSUED_DOCUMENT;
        
        public const int FUNC_PRINT_ALL
         = FUNC_PRINT_CURRENT_DOCUMENT |
           FUNC_PRINT_SUBMITTED_DOCUMENT |
           FUNC_PRINT_CHECKED_DOCUMENT |
           FUNC_PRINT_ISSUED_DOCUMENT;

        public const int FUNC_SAVE_ALL
         = FUNC_SAVE_CURRENT_DOCUMENT |
           FUNC_SAVE_SUBMITTED_DOCUMENT |
           FUNC_SAVE_CHECKED_DOCUMENT |
           FUNC_SAVE_ISSUED_DOCUMENT;
        
        /// <summary>
        /// 120 | 1920 = 2040, and adding FUNC_SAVE_ALL below gives 32760, which is bits 3 through
        /// 14 all set.
        /// </summary>
        public const int FUNC_OPEN_PRINT_ALL
         = FUNC_OPEN_ALL |
           FUNC_PRINT_ALL;
        
        public const int FUNC_OPEN_PRINT_SAVE_ALL
         = FUNC_OPEN_PRINT_ALL |
           FUNC_SAVE_ALL;
        /// <summary>
        /// Holds the Excel Application resolved in OnConnection. It is typed as object and cast
        /// back wherever it is used, and it is handed to ExcelBandageBase.Release on disconnection.
        /// </summary>
        private object applicationObject;
        /// <summary>
        /// The COMAddIn passed to OnConnection, whose Object property is set to this instance.
        /// </summary>
        private object addInInstance;
        /// <summary>
        /// Assigned only in OnStartupComplete, so the forwarding methods and OnDisconnection rely
        /// on startup having completed first.
        /// </summary>
        private DatasheetFacade m_datasheetFacade;
        /// <summary>
        /// Assigned only inside getHWND, from applicationObject.
        /// </summary>
        private Excel_Office.Application m_excelApp;
        /// <summary>
        /// Serves the images that GetIcon returns for ribbon image ids.
        /// </summary>
        internal IconMgr icons = new IconMgr();

        /// <summary>
        /// Backing value for DimSet. It starts empty and is what GetSelectedDimensionSet returns
        /// for the DimensionSet control.
        /// </summary>
        public string m_dimSet = "";
        public Connect()
        {
            // Registers this instance as the shared ribbon manager as soon as it is created.
            RibbonMgr = this;
        }

        /// <summary>Implements the OnConnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being loaded.</summary>
        /// <param term='application'>Root object of the host application.</param>
        /// <param term='connectMode'>Describes how the Add-in is being loaded.</param>
        /// <param term='addInInst'>Object representing this Add-in.</param>
        public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            // The host object passes through ExcelBandageBase.Resolve before the cast. A result
            // that is not an Excel Application throws InvalidCastException here.
            Excel_Office.Application excel_Office = (Excel_Office.Application)ExcelBandageBase.Resolve(application);

            this.applicationObject = excel_Office;
            // Setting COMAddIn.Object to this instance is what lets other COM clients reach
            // OpenWorksheet, SaveDataheet and the other public methods through the add-in's Object
            // property.
            this.addInInstance = addInInst;
            ((COMAddIn)this.addInInstance).Object = this;
            // Excel calls OnStartupComplete only for add-ins loaded at startup. An add-in
            // connected later, for example from the COM add-ins dialog, runs its startup work here
            // instead.
            if (connectMode != ext_ConnectMode.ext_cm_Startup)
            {
                OnStartupComplete(ref custom);
            }
        }

        /// <summary>Implements the OnDisconnection method of the IDTExtensibility2 interface.
        /// Receives notification that the Add-in is being unloaded.</summary>
        /// <param term='disconnectMode'>Describes how the Add-in is being unloaded.</param>
        /// <param term='custom'>Array of parameters that are host application specific.</param>
        /// <seealso class='IDTExtensibility2' />
        public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
        {
            // Any failure while closing workbooks is swallowed so the workspace close and the
            // release steps below still run.
            try
            {
                if (this.applicationObject != null)
                {
                    Excel_Office.Application excelApp = (Excel_Office.Application)this.applicationObject;

                    // CommandBar.Reset returns the built-in Cell context menu to its default
                    // contents.
                    excelApp.CommandBars["Cell"].Reset(); // fixed issue 7789 - ".. disconnect and then reconnect because of a menu issue in Excel".

                    // Fixed SPRs/890 to close all the extra workbooks from the workspace so that the other datasheet must not load into the extra workbook.
                    if (excelApp.Workbooks != null)
                    {
                        // Workbooks is 1-based and shrinks as each book closes, so walking from
                        // Count down to 1 never skips an entry. With 3 books, it closes index 3,
                        // then 2, then 1.
                        for (int i = excelApp.Workbooks.Count; i >= 1; i--)
                        {
                            Excel_Office.Workbook book = excelApp.Workbooks[i];
                            // Marking the book as saved stops Close from prompting, so unsaved
                            // changes are discarded. The _Workbook cast selects the Close method
                            // rather than the Close event of the same name.
                            book.Saved = true;
                            ((Excel_Office._Workbook)book).Close(null, null, null);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // call close workspace to stop further operation of close workspace
            this.m_datasheetFacade.CloseWorkSpace(false);
            // The keyboard unhook and the COM release each sit in their own try, so a failure in
            // one does not prevent the next.
            try
            {
                DatasheetFacade.GetInstance().UnhookKeyboard();
            }
            catch (Exception)
            {
            }

            try
            {
                // Both COM references held since OnConnection are passed to
                // ExcelBandageBase.Release.
                ExcelBandageBase.Release(applicationObject, true);
                ExcelBandageBase.Release(addInInstance, true);
            }
            catch (Exception)
            {
            }

            // Fixed issue no 12863. Memory leak.
            // Collect task and wait
            GC.Collect();
            // Waiting for pending finalizers lets runtime callable wrappers release their COM
            // references. The second collect-and-wait pass then reclaims objects that only became
            // unreachable after those finalizers ran.
            GC.WaitForPendingFinalizers();

            // Once again. Collect task and wait
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
        
        /// <summary>Implements the OnAddInsUpdate method of the IDTExtensibility2 interface. Receives notification that the collection of Add-ins has changed.</summary>
        /// <param term='custom'>Array of parameters that are host application specific.</param>
        /// <seealso class='IDTExtensibility2' />		
        public void OnAddInsUpdate(ref Array custom)
        {
        }

        /// <summary>Implements the OnStartupComplete method of the IDTExtensibility2 interface. Receives notification that the host application has completed loading.</summary>
        /// <param term='custom'>Array of parameters that are host application specific.</param>
        /// <seealso class='IDTExtensibility2' />
        public void OnStartupComplete(ref Array custom)
        {
            // Start to create all the global variable, directories/path required by this add-in.
            GlobalConfig.GetInstance().Initialise(false);

            // To start all the UI level items for xla.
            m_datasheetFacade = new DatasheetFacade(this.applicationObject);

            //The add-in's UI lives in Excel's spreadsheet, so
            //we need to cast object to Excel object.
            Excel_Office.Application excelApp_inApp = this.applicationObject as Excel_Office.Application;

            //Context Menu (right click) for Worksheet and Cell 
            ContextMenus.CellMenu.Init();
            // Both context menus are initialised after the facade exists and before MenuManager is
            // set up.
            ContextMenus.WorksheetBarMenu.Init();

            // MenuManager receives the same facade instance that the forwarding methods of this
            // class use.
            MenuManager.InitInstance(excelApp_inApp,m_datasheetFacade );
        }

        /// <summary>Implements the OnBeginShutdown method of the IDTExtensibility2 interface. Receives notification that the host application is being unloaded.</summary>
        /// <param term='custom'>Array of parameters that are host application specific.</param>
        /// <seealso class='IDTExtensibility2' />
        public void OnBeginShutdown(ref Array custom)
        {
            // Resets the Cell context menu at shutdown as well as on disconnection, so it is
            // restored on either path.
            Excel_Office.Application excelApp = (Excel_Office.Application)this.applicationObject;
            excelApp.CommandBars["Cell"].Reset(); // fixed issue 7789 - ".. disconnect and then reconnect because of a menu issue in Excel"

            System.Threading.Thread.Sleep(100);
        }

        public void OpenWorksheet(int oid, string workspaceMoniker, int status, int action)
        {
            // The print flag is true only when action equals FUNC_PRINT_ALL (1920) exactly. A
            // single print bit such as FUNC_PRINT_CURRENT_DOCUMENT (128), or 1920 combined with an
            // open bit, loads without printing.
            this.m_datasheetFacade.LoadAzDatasheet(oid, workspaceMoniker, status, (action == FUNC_PRINT_ALL));
        }

        public void LoadWorksheet(int oid, int status)
        {
            // Loads by object id and status alone; no workspace moniker is passed.
            this.m_datasheetFacade.LoadAzDatasheetA(oid, status); 
        }

        // Method which is invoked from AnnotationEditor open datasheet menu option
        public void CompareDatasheets(string workspaceMoniker, int doc1Oid, int doc1Status, int doc2Oid, int doc2Status)
        {
            this.m_datasheetFacade.CompareDatasheets(workspaceMoniker, doc1Oid, doc1Status, doc2Oid, doc2Status);
        }

        /// <summary>
        /// The three update methods below go through DatasheetFacade.GetInstance rather than the
        /// m_datasheetFacade field.
        /// </summary>
        public void UpdateRadioGroup(string strDatasheetID, string strGroupID, string strGroupValue)
        {
            DatasheetFacade.GetInstance().UpdateRadioGroup(strDatasheetID, strGroupID, strGroupValue);
        }

        public void UpdateCheckBox(string strDatasheetID, string strFieldID, string strCheckValue)
        {
            DatasheetFacade.GetInstance().UpdateCheckBox(strDatasheetID, strFieldID, strCheckValue);
        }

        public void UpdateQualifierRadioGroup(string strDatasheetID, string strGroupID, string strGroupValue)
        {
            DatasheetFacade.GetInstance().UpdateQualifierRadioGroup(strDatasheetID, strGroupID, strGroupValue);
        }        

        /// <summary>
        /// Reads Excel's version string, puts it in place of %VERSION% in the key path, and opens
        /// or creates that subkey under HKEY_CURRENT_USER. It then writes 1 to enable or 0 to
        /// disable the VBE setting, but only when the stored value differs. For example, version
        /// "16.0" makes the path contain "16.0".
        /// </summary>
        private void ChangeVBESetting(Excel_Office.Application application, Boolean bEnable)
        {
            try
            {
                string strExcelVersion = application.Version;
                string keyPath = "";
                if (strExcelVersion.Length > 0)
                {
                    keyPath = CommonUtil.KEY_PATH_OF_EXCEL_ANY_VBE_SETTING;
                    keyPath = keyPath.Replace("%VERSION%", strExcelVersion.ToString().Trim());

                    RegistryKey regkey = Registry.CurrentUser.CreateSubKey(keyPath);
                    // A missing value reads as the default 0. If the value is stored as something
                    // other than a DWORD, the int unboxing below throws and the catch reports it.
                    object vbeValue = regkey.GetValue(CommonUtil.KEY_NAME_OF_EXCEL_VBE_SETTING, 0);
                    if (bEnable)
                    {
                        if ((int)vbeValue != 1)
                            regkey.SetValue(CommonUtil.KEY_NAME_OF_EXCEL_VBE_SETTING, 1);
                    }
                    else
                    {
                        if ((int)vbeValue != 0)
                            regkey.SetValue(CommonUtil.KEY_NAME_OF_EXCEL_VBE_SETTING, 0);
                    }
                    regkey.Close();
                }
            }
            catch (Exception ex)
            {
                // Failures are shown with Excel's main window as owner, using the handle from
                // getHWND.
                ExceptionMessage.getInstance().ShowMsg("Enable VBE Failed", ex, this.getHWND());
            }
        }

        /// <summary>
        /// Returns Excel's main window handle, or 0 when there is no application object. As a side
        /// effect it caches the application in m_excelApp.
        /// </summary>
        private int getHWND()
        {
            this.m_excelApp = ((Excel_Office.Application)this.applicationObject);
            if (this.m_excelApp != null)
            {
                return this.m_excelApp.Hwnd;
            }
            return 0;
        }

        public string getWorkspaceMoniker()
        {
            return this.m_datasheetFacade.getWorkspaceMoniker();
        }

        public void OpenDatasheets(int[] oids, string workspaceMoniker, int status)
        {
            this.m_datasheetFacade.OpenDatasheets(oids, workspaceMoniker, status);
        }

        /// <summary>
        /// Saves several datasheets to the given path; it forwards unchanged to the facade.
        /// </summary>
        public void SaveDataheets(int[] oids, string workspaceMoniker, int status, string pathToSaveTo)
        {
            this.m_datasheetFacade.SaveDataheets(oids, workspaceMoniker, status, pathToSaveTo);
        }

        public void PrintDatasheets(int[] oids, string workspaceMoniker, int status)
        {
            this.m_datasheetFacade.PrintDatasheets(oids, workspaceMoniker, status);
        }

        public string SaveDataheet(int oid, string workspaceMoniker, int status,  string pathToSaveTo)
        {
           // Returns whatever string the facade produces for the single saved datasheet.
           return this.m_datasheetFacade.SaveDataheet(oid, workspaceMoniker, status, pathToSaveTo);
        }

        public void OpenWorksheetByWorkspaceType(string docType, string workspaceMoniker)
        {
            // Passes workspaceMoniker first and docType second, the reverse of this method's own
            // parameter order.
            this.m_datasheetFacade.OpenWorksheetByWorkspaceType(workspaceMoniker, docType);
        }

        /// <summary>
        /// Returns the same embedded ribbon XML whatever RibbonID Office asks for.
        /// </summary>
        string Microsoft.Office.Core.IRibbonExtensibility.GetCustomUI(string RibbonID)
        {
            return LorriNor.Properties.Resources.Ribbon;
        }

        public stdole.IPictureDisp GetIcon(string imageId)
        {
            return icons.GetIcon(imageId);
        }

        /// <summary>
        /// Stores the ribbon so that DimSet and buttonClick can invalidate controls later.
        /// </summary>
        public void InitRibbonMgr(IRibbonUI ribbon)
        {
            this.Ribbon = ribbon;
        }

        /// <summary>
        /// Decides enablement from the current page. While disconnected, only OpenWorkspace is
        /// enabled, and with no current datasheet everything is disabled. CLA and CLD are decided
        /// before the mutable rule, so they depend only on the page being a continuous list.
        /// </summary>
        public bool buttonEnabledByPage(IRibbonControl control)
        {
            if (!RequestDelegate.GetInstance().IsConnected())
            {
                return control.Id == "OpenWorkspace";
            }
            Page page;
            Datasheet datasheet = DatasheetFacade.GetInstance().getCurrentDatasheet();
            if (datasheet == null)
            {
                return false;
            }
            if (control.Id == "CLA" || control.Id == "CLD")
            {
                // CLA and CLD ask the datasheet for its page, while other controls below ask the
                // facade through getCurrentPage.
                Page currentPage = datasheet.GetCurrentPage();
                if (currentPage == null)
                {
                    return false;
                }
                return currentPage.IsContinuousListDatasheet();
            }
            // A tag of exactly "mutable" disables the control on read-only or unscoped datasheets
            // and on any status other than CURRENT.
            if (((control.Tag != null) && (control.Tag.Length > 0)) && control.Tag.Equals("mutable"))
            {
                if (datasheet.READONLY || (!datasheet.SCOPED || datasheet.STATUS != DatasheetStatus.CURRENT))
                {
                    return false;
                }
            }
            page = DatasheetFacade.GetInstance().getCurrentPage(datasheet);
            if (page == null)
            {
                return false;
            }
            // The page's other menu items are set enabled on every query before the page reports
            // this control's own status by id.
            page.SetOtherMenuItemStatus(true);
            return page.getMenuButtonStatus(control.Id);
        }

        /// <summary>
        /// Returns true exactly when RequestDelegate reports a connection.
        /// </summary>
        public Boolean AfterWSOpen(IRibbonControl control)
        {
            //if connected then no button is enabled.  once disconnected then load the workspace should be enabled
            if (RequestDelegate.GetInstance().IsConnected())
                return true;
            else
                return false;
        }

        /// <summary>
        /// Decides enablement by control id. While disconnected, only OpenWorkspace is enabled.
        /// Past that check the connection is up, so in the switch OpenWorkspace evaluates to false
        /// and CloseWorkspace to true.
        /// </summary>
        public bool buttonEnabled(IRibbonControl control)
        {
            bool result = false;
            bool isDisconnected = !RequestDelegate.GetInstance().IsConnected();

            if (isDisconnected)
            {
                return control.Id == "OpenWorkspace";
            }

            DatasheetFacade theDatasheetFacade = DatasheetFacade.GetInstance();
            //called everytime a button is enabled
            Datasheet currentDatasheet = theDatasheetFacade.getCurrentDatasheet();
            // A missing datasheet counts as CURRENT here, but the mutable check returns false for
            // a missing datasheet before this value is read.
            var datasheetStatus = (currentDatasheet == null) ? DatasheetStatus.CURRENT : currentDatasheet.STATUS;

            if ((control.Tag != null) && control.Tag.Equals("mutable"))
            {
                //We want to disable any button that is tagged as mutable when the page is not current
                if (currentDatasheet == null)
                {
                    return false;
                }
                else if (
                    currentDatasheet.READONLY || //readonly
                    !currentDatasheet.SCOPED ||  //not scooped into a project
                    datasheetStatus != DatasheetStatus.CURRENT) //cannot modify while annotating or submitted for review 
                {
                    return false;
                }
            }
            switch (control.Id)
            {
                case "OpenWorkspace": { result = isDisconnected;   } break;
                case "CloseWorkspace": { result = !isDisconnected; } break;
                // Markup needs an open datasheet that has not been issued.
                case "Markup": { result = (currentDatasheet != null && !currentDatasheet.STATUS.Equals(DatasheetStatus.ISSUED)); } break;
                case "SPPublish":
                    {
                        TefSupport tefSupport = RequestDelegate.GetInstance().tefSupport;
                        // SPPublish depends only on the tefSupport pre-project check and ignores
                        // the datasheet.
                        result = tefSupport.isTefPreProject();
                    }break;
                // Submit, Check, Issue and Withdraw follow the status order CURRENT, SUBMITTED,
                // CHECKED. Check also needs the CANCHECK privilege and Issue the CANISSUE
                // privilege. Withdraw is allowed from SUBMITTED or CHECKED.
                case "Submit": { result = (currentDatasheet != null && currentDatasheet.STATUS.Equals(DatasheetStatus.CURRENT)); } break;
                case "Check": { result = (PrivilegeCheck.GetInstance().CANCHECK && (currentDatasheet != null && currentDatasheet.STATUS == DatasheetStatus.SUBMITTED)); } break;
                case "Issue": { result = (PrivilegeCheck.GetInstance().CANISSUE && (currentDatasheet != null && currentDatasheet.STATUS == DatasheetStatus.CHECKED)); } break;
                case "Withdraw": { result = (currentDatasheet != null && (currentDatasheet.STATUS == DatasheetStatus.CHECKED || currentDatasheet.STATUS == DatasheetStatus.SUBMITTED)); } break;
                // Claim and unclaim depend only on the workspace being a project, not on any
                // datasheet.
                case "FieldClaim":  { result = (RequestDelegate.GetInstance().IsProject()); } break;
                case "FieldUnclaim": { result = (RequestDelegate.GetInstance().IsProject()); } break;
                case "WrkSpaceWide":
                    {
                        // Needs a summary datasheet, a workspace that is not the root project, and
                        // the privilege to modify summaries.
                        result = (currentDatasheet != null && currentDatasheet.ISSUMMARY && !PrivilegeCheck.GetInstance().ISROOTPROJECT && PrivilegeCheck.GetInstance().CANMODIFYSUMMARY);
                    }break;
                case "ShowClaimed":
                    {
                        //visible in all workspaces as it is just a display of claim
                        result = (currentDatasheet != null && currentDatasheet.ISSUMMARY);
                    }break;
                case "DatasheetHelp":
                    {
                        // The DatasheetHelp button is enabled only when the datasheet has a
                        // non-empty help URL, which buttonClick then opens with StartDocument.
                        result = (currentDatasheet != null && !string.IsNullOrEmpty(currentDatasheet.HelpUrl));
                    }break;
                case "Print":
                    {
                        result = (currentDatasheet != null);
                    }break;
                default:
                    {
                        // Any id without a case, for example Sort or Export, is enabled once the
                        // connection and mutable checks above have passed.
                        result = true;//The default valid operations should always be enabled.
                    }break;
            }
            return result;
        }

        public string GetSelectedDimensionSet(IRibbonControl control)
        {
            // Only the DimensionSet control gets the stored set; any other control gets an empty
            // string.
            if (control.Id.Equals("DimensionSet"))
            {
                return m_dimSet;
            }
            return "";
        }

        public string DimSet
        {
            get
            {
                return m_dimSet;
            }
            set
            {
                m_dimSet = value;
                // Invalidating DimensionSet makes the ribbon query that control's callbacks again,
                // so the new set shows without refreshing the whole ribbon.
                if (Connect.RibbonMgr.Ribbon != null)
                {
                    Connect.RibbonMgr.Ribbon.InvalidateControl("DimensionSet");
                }
            }
        }
        
        /// <summary>
        /// Event for all button click within the Datasheet Ribbon
        /// </summary>
        /// <param name="control">Ribbon Control Element</param>
        public void buttonClick(IRibbonControl control)
        {
            // Ids are compared exactly and case-sensitively. An unknown id does nothing, but the
            // ribbon is still invalidated in the finally block.
            try
            {
                if (control.Id.Equals("OpenWorkspace"))
                    DatasheetFacade.GetInstance().OpenWorkSpace();
                else if (control.Id.Equals("CloseWorkspace"))
                    DatasheetFacade.GetInstance().CloseWorkSpace(true);
                else if ("OpenByObject" == control.Id)
                    DatasheetFacade.GetInstance().OpenDatasheetByObject();
                else if ("OpenByType" == control.Id)
                    DatasheetFacade.GetInstance().OpenDatasheetByType();
                else if ("OpenSubmitted" == control.Id)
                    DatasheetFacade.GetInstance().OpenDatasheetBySubmitted();
                else if ("OpenChecked" == control.Id)
                    DatasheetFacade.GetInstance().OpenDatasheetByChecked();
                else if ("OpenIssued" == control.Id)
                    DatasheetFacade.GetInstance().OpenDatasheetByIssued();
                else if ("Submit" == control.Id)
                    DatasheetFacade.GetInstance().SubmitDatasheet();
                else if ("Check" == control.Id)
                    DatasheetFacade.GetInstance().CheckDatasheet();
                else if ("Issue" == control.Id)
                    DatasheetFacade.GetInstance().IssueDatasheet();
                else if ("Withdraw" == control.Id)
                    DatasheetFacade.GetInstance().WithDrawDatasheet();
                else if ("SPPublish" == control.Id)
                    DatasheetFacade.GetInstance().FrameworkPublish();
                else if ("Export" == control.Id)
                    DatasheetFacade.GetInstance().ExportCurrentWorkbook();
                else if ("Rename" == control.Id)
                    DatasheetFacade.GetInstance().RenameDatasheet();
                else if ("Markup" == control.Id)
                    DatasheetFacade.GetInstance().Markup();
                else if ("Annotate" == control.Id)
                    DatasheetFacade.GetInstance().Annotate();
                else if ("SelectAll" == control.Id)
                    DatasheetFacade.GetInstance().SelectAll();
                else if ("Sort" == control.Id)
                    DatasheetFacade.GetInstance().DoSort();
                else if ("CLA" == control.Id || "CLD" == control.Id)
                    DatasheetFacade.GetInstance().SortCL(control.Id);
                else if ("Filter" == control.Id)
                    DatasheetFacade.GetInstance().DoFilter();
                else if ("Pack" == control.Id)
                    DatasheetFacade.GetInstance().DoPack();
                else if ("Overspill" == control.Id)
                    DatasheetFacade.GetInstance().DoOverspill();
                else if ("ObjectShow" == control.Id)
                    DatasheetFacade.GetInstance().ObjectShow();
                else if ("ObjectHide" == control.Id)
                    DatasheetFacade.GetInstance().ObjectHide();
                else if ("ObjectDelete" == control.Id)
                    DatasheetFacade.GetInstance().ObjectDelete();
                else if ("PageInsert" == control.Id)
                    DatasheetFacade.GetInstance().InsertPage();
                else if ("PageDelete" == control.Id)
                    DatasheetFacade.GetInstance().DeletePage();
                else if ("PageRename" == control.Id)
                    DatasheetFacade.GetInstance().RenamePage();
                else if ("PageMove" == control.Id)
                    DatasheetFacade.GetInstance().MovePage();
                else if ("DSCase" == control.Id)
                    DatasheetFacade.GetInstance().SetCase();
                else if ("PGCase" == control.Id)
                    DatasheetFacade.GetInstance().SetCasePage();
                else if ("FieldShow" == control.Id)
                    DatasheetFacade.GetInstance().CaseShow();
                else if ("FieldHide" == control.Id)
                    DatasheetFacade.GetInstance().CaseHide();
                else if ("FieldCopy" == control.Id)
                    DatasheetFacade.GetInstance().CaseCopy();
                else if ("FieldProperties" == control.Id)
                    DatasheetFacade.GetInstance().Properties();
                else if ("FieldClaim" == control.Id)
                    DatasheetFacade.GetInstance().Claim();
                else if ("FieldUnclaim" == control.Id)
                    DatasheetFacade.GetInstance().Unclaim();
                else if ("FieldMethod" == control.Id)
                    DatasheetFacade.GetInstance().RunLocalMethod();
                else if ("FieldAdd" == control.Id)
                    DatasheetFacade.GetInstance().AddFields();
                else if ("FieldRemove" == control.Id)
                    DatasheetFacade.GetInstance().RemoveFields();
                else if ("GenReport" == control.Id)
                    DatasheetFacade.GetInstance().GenerateReport();
                else if ("Print" == control.Id)
                    DatasheetFacade.GetInstance().Print();
                else if ("DSOptions" == control.Id)
                    DatasheetFacade.GetInstance().SetOption();
                else if ("Help" == control.Id)
                    DatasheetFacade.GetInstance().DatasheetHelp();
                else if ("OnlineDocs" == control.Id)
                {
                    // Only OnlineDocs catches its own errors, showing them in a message box.
                    // Exceptions from the other actions propagate after the ribbon is invalidated.
                    try
                    {
                        DatasheetFacade.GetInstance().OnlineDocs();
                    }
                    catch(System.Exception e)
                    {
                        System.Windows.Forms.MessageBox.Show(e.Message, "Error accessing online documentation");
                    }
                }
                else if ("WrkSpaceWide" == control.Id)
                    DatasheetFacade.GetInstance().MakeWksWide();
                else if ("ShowClaimed" == control.Id)
                    DatasheetFacade.GetInstance().ShowClaim();
                else if ("SetDimensionSet" == control.Id)
                {
                    // An empty result from the dimension set dialog leaves both the datasheet and
                    // the ribbon unchanged.
                    string s = DatasheetFacade.GetInstance().DimensionSet();
                    if (s.Length > 0)
                    {
                        DatasheetFacade df = DatasheetFacade.GetInstance();
                        Datasheet d = df.getCurrentDatasheet();
                        // The chosen set is stored on the current datasheet and through DimSet,
                        // which also refreshes the DimensionSet control.
                        d.DimSet = s;
                        this.DimSet = s;
                    }
                }
                else if ("SetUnit" == control.Id)
                    DatasheetFacade.GetInstance().DimensionUnits();
                else if ("DatasheetHelp" == control.Id)
                    DatasheetFacade.GetInstance().StartDocument(DatasheetFacade.GetInstance().getCurrentDatasheet().HelpUrl);
            }
            finally
            {
                // Invalidating the whole ribbon makes Office call buttonEnabled and the other
                // callbacks again, so status changes made by the action, such as a submit, show at
                // once.
                Ribbon.Invalidate();
            }
        }
    }
}
