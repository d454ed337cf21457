/*
 * Wraps one shared client workspace session and routes the Excel add-in's requests through it:
 * opening and closing the connection, showing the selection and claim dialogs, posting service
 * calls and formatting field values. OpenWorkspace must run first. It stores the Excel
 * application, whose window handle then owns every dialog, connects the workspace, attaches the
 * caller's event handlers and starts the cache and the field formatter. It then copies the
 * formatter's prefix, postfix and substitution lists into static CommonUtil arrays. Most service
 * traffic goes through PostRequest, which runs a data service call, checks the reply for server
 * alerts and turns server errors into dialogs, false results or exceptions. CloseWorkspace undoes
 * the open step by step and clears the connected flag that the dialog methods check.
 */
using System;
using System.Text;
using System.Collections;
using System.Windows.Forms;

using System.Reflection;
using System.Xml.XPath;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;
using System.Web;
using System.Linq;
using ExcelBandage;

namespace LorriNor
{
    /// <summary>
    /// Delegate request to AZAdminServices
    /// </summary>
    internal class RequestDelegate 
    {
        /// <summary>
        /// Window handle of the Excel main window, used as the owner of every dialog; it is 0 until
        /// OpenWorkspace has stored the Excel application.
        /// </summary>
        private int ParentHwnd
        {
            get { if (this._excelApp != null) { return this._excelApp.Hwnd; } else return 0; }
        }

        /// <summary>
        /// The single instance handed out by GetInstance; it is created on first request with no
        /// locking, and the static DatasheetRequest reaches the session through it.
        /// </summary>
        private static RequestDelegate reqDelegate;

        /// <summary>
        /// True from a successful connect in OpenWorkspace until CloseWorkspace or a failed
        /// initialisation; the dialog and moniker methods return their failure value while it is
        /// false.
        /// </summary>
        private bool m_bConnected = false;

        public bool IsConnected()
        {
            return m_bConnected;
        }

        /// <summary>
        /// Created on each successful connect around the current workspace and set back to null on
        /// close or on failed initialisation, so tefSupport returns null whenever no session is
        /// open.
        /// </summary>
        private TefSupport m_tefSupport;
        
        /// <summary>
        /// Global helper used to show the logon and about dialogs, to connect by moniker and to
        /// read the moniker back.
        /// </summary>
        private AZClientTools.Globals m_global = new AZClientTools.Globals();

        private AZClientTools.AZWorkspace m_workspace = new AZClientTools.AZWorkspace();

        /// <summary>
        /// Class-view cache started in OpenWorkspace, queried by QueryTypeByRoute and shut down in
        /// CloseWorkspace.
        /// </summary>
        private AZCDataModelSvcs.AZCCache m_cacheClass = new AZCDataModelSvcs.AZCCache();
        
        /// <summary>
        /// Formatter initialised against the workspace on open; it supplies the descriptive text
        /// lists and does all the field formatting below.
        /// </summary>
        private AZCGenericSvcs.AZCFieldFormatter m_FieldFormatter = new AZCGenericSvcs.AZCFieldFormatter();

        /// <summary>
        /// Set by OpenWorkspace; CloseWorkspace writes DisplayAlerts on it, so closing requires an
        /// earlier open.
        /// </summary>
        private Microsoft.Office.Interop.Excel.Application _excelApp;

        /// <summary>
        /// Set only for the duration of PostRequestSuppressException; while true, PostRequest
        /// returns false on a recognised server error without showing its message box.
        /// </summary>
        private bool m_SuppressDialog = false;

        /// <summary>
        /// Handlers last passed to registerEventToWorkspace, kept so UnregisterEventToWorkspace can
        /// detach exactly the same objects.
        /// </summary>
        private List<Object> handlersEvents = null;

        /// <summary>
        /// 
        /// </summary>
        private RequestDelegate()
        {
            // The constructor is private, so other code can obtain the object only through
            // GetInstance.
            this.handlersEvents = null;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public static RequestDelegate GetInstance()
        {
            // The first call builds the instance and later calls return that same object, so state
            // such as the connection flag is shared by all callers.
            if (reqDelegate == null)
                reqDelegate = new RequestDelegate();

            return reqDelegate;
        }
        
        public TefSupport tefSupport
        {
            get { return this.m_tefSupport; }
        }
        
        /// <summary>
        /// Interactive open: shows the logon dialog and returns false, without touching handlers,
        /// if the user cancels it. On success the session is marked connected before
        /// initialisation. A failure in handler registration, cache setup or formatter setup then
        /// closes the workspace, clears the support object and the flag, and rethrows with the
        /// inner message and stack trace folded into the text.
        /// </summary>
        public bool OpenWorkspace(Microsoft.Office.Interop.Excel.Application excelApp, List<Object> handlers)
        {
            this._excelApp = excelApp;
            // What's the purpose of openning the workspace in the user specified appication?
            this.m_workspace.Application = CommonUtil.XLDSE;
            this._excelApp.DisplayAlerts = true;
            // The logon dialog is owned by the Excel window through ParentHwnd, which has a value
            // here because _excelApp was stored above.
            if (m_global.ShowLogonDialog(m_workspace, ParentHwnd))
            {
                this.m_workspace.Connect();      
                m_tefSupport = new TefSupport(m_workspace);
                this.m_bConnected = true;
            }
            else
            {
                return m_bConnected = false;
            }
            try
            {
                // Handlers are attached before the cache and formatter start, so events the
                // workspace raises during their initialisation can already reach them.
                registerEventToWorkspace(handlers);

                // fire up the FieldFormatter and Initialise interfaces
                m_cacheClass.Initialise(this.m_workspace);
                m_FieldFormatter.Initialize(this.m_workspace);
                // Runs after the formatter's Initialize because it reads the formatter's prefix,
                // postfix and substitution arrays.
                this.setDescriptiveTexts();          
            }
            catch (System.Exception ee)
            {
                
                this.m_workspace.Close();
                this.m_tefSupport = null;
                this.m_bConnected = false;                            
                string msg = "Failed to Open Workspace with lower level info! " + ee.Message + ee.StackTrace;
                throw new System.Exception(msg);
            }
            // Invalidate makes Office evaluate the ribbon's control callbacks again after
            // connecting.
            Connect.RibbonMgr.Ribbon.Invalidate();
            return this.m_bConnected;
        }

        /// <summary>
        /// Non-interactive open from a moniker string. It returns true at once when a session is
        /// already open, leaving the existing handlers and workspace as they are. Otherwise it
        /// connects without a logon dialog and follows the same initialise-or-roll-back path as the
        /// other overload.
        /// </summary>
        public bool OpenWorkspace(Microsoft.Office.Interop.Excel.Application excelApp, List<Object> handlers, 
            string sMoniker)
        {

            if (this.m_bConnected == true)
                return true;

            this._excelApp = excelApp;
            // What's the purpose of openning the workspace in the user specified appication?
            this.m_workspace.Application = CommonUtil.XLDSE;
            this._excelApp.DisplayAlerts = true;
            // No logon dialog is shown here; a failure in this call propagates before the
            // connected flag is set.
            this.m_global.ConnectWorkspaceUsingMoniker(this.m_workspace,sMoniker);		    
            m_tefSupport = new TefSupport(m_workspace);
            this.m_bConnected = true;     

            try
            {
                registerEventToWorkspace(handlers);

                // fire up the FieldFormatter and Initialise interfaces
                m_cacheClass.Initialise(this.m_workspace);
                this.m_FieldFormatter.Initialize(this.m_workspace);
                this.setDescriptiveTexts();          
            }
            catch (System.Exception ee)
            {
                
                this.m_workspace.Close();
                this.m_tefSupport = null;
                this.m_bConnected = false;                
                string msg = "Failed to open workspace with lower level info" + ee.Message + ee.StackTrace;
                throw new System.Exception(msg);
            }
            // The ribbon is invalidated only when it exists, so this overload can run before the
            // ribbon has been loaded.
            if (Connect.RibbonMgr.Ribbon != null)
            {
                Connect.RibbonMgr.Ribbon.Invalidate();
            }
            return this.m_bConnected;
        }

        /// <summary>
        /// Attaches each handler to the workspace event that matches its delegate type. An object
        /// of any other type is skipped without error, and a null list attaches nothing. The list,
        /// null included, replaces the stored one, so a later unregister detaches only these
        /// handlers.
        /// </summary>
        public void registerEventToWorkspace(List<Object> handlers)
        {
            if (handlers != null)
            {
                foreach (Object handler in handlers)
		        { 
			        // The else-if chain attaches an object to at most one event, the first whose
			        // type test it passes.
			        if (handler is AZClientTools.IAZWorkspaceEvents_OnDSUpdateEventEventHandler)
						m_workspace.OnDSUpdateEvent += new AZClientTools.IAZWorkspaceEvents_OnDSUpdateEventEventHandler(
							(AZClientTools.IAZWorkspaceEvents_OnDSUpdateEventEventHandler)handler);
                    else if(handler is AZClientTools.IAZWorkspaceEvents_OnErrorMessageEventHandler)
						m_workspace.OnErrorMessage += new AZClientTools.IAZWorkspaceEvents_OnErrorMessageEventHandler(
							(AZClientTools.IAZWorkspaceEvents_OnErrorMessageEventHandler)handler);
                    else if(handler is AZClientTools.IAZWorkspaceEvents_OnWarningMessageEventHandler)
						m_workspace.OnWarningMessage += new AZClientTools.IAZWorkspaceEvents_OnWarningMessageEventHandler(
							(AZClientTools.IAZWorkspaceEvents_OnWarningMessageEventHandler)handler);
                    else if(handler is AZClientTools.IAZWorkspaceEvents_OnKBDialogRequestEventHandler)
						m_workspace.OnKBDialogRequest += new AZClientTools.IAZWorkspaceEvents_OnKBDialogRequestEventHandler(
							(AZClientTools.IAZWorkspaceEvents_OnKBDialogRequestEventHandler)handler);
		        } 
            }
            this.handlersEvents = handlers;
        }

        /// <summary>
        /// Detaches each stored handler through the same delegate type it was attached with, then
        /// forgets the list, so a second call does nothing.
        /// </summary>
        public void UnregisterEventToWorkspace()
        {
            if (handlersEvents != null)
            {    
                foreach (Object handler in handlersEvents)
                {
                    if (handler is AZClientTools.IAZWorkspaceEvents_OnDSUpdateEventEventHandler)
                        m_workspace.OnDSUpdateEvent -= new AZClientTools.IAZWorkspaceEvents_OnDSUpdateEventEventHandler(
                            (AZClientTools.IAZWorkspaceEvents_OnDSUpdateEventEventHandler)handler);
                    else if (handler is AZClientTools.IAZWorkspaceEvents_OnErrorMessageEventHandler)
                        m_workspace.OnErrorMessage -= new AZClientTools.IAZWorkspaceEvents_OnErrorMessageEventHandler(
                            (AZClientTools.IAZWorkspaceEvents_OnErrorMessageEventHandler)handler);
                    else if (handler is AZClientTools.IAZWorkspaceEvents_OnWarningMessageEventHandler)
                        m_workspace.OnWarningMessage -= new AZClientTools.IAZWorkspaceEvents_OnWarningMessageEventHandler(
                            (AZClientTools.IAZWorkspaceEvents_OnWarningMessageEventHandler)handler);
                    else if (handler is AZClientTools.IAZWorkspaceEvents_OnKBDialogRequestEventHandler)
                        m_workspace.OnKBDialogRequest -= new AZClientTools.IAZWorkspaceEvents_OnKBDialogRequestEventHandler(
                            (AZClientTools.IAZWorkspaceEvents_OnKBDialogRequestEventHandler)handler);
                } 
            }
            this.handlersEvents = null;
        }

        /// <summary>
        /// Shows the standard about box owned by the Excel window; it does not check the connected
        /// flag.
        /// </summary>
        public void AboutDialog()
        {
            this.m_global.ShowStandardAboutDialog(ParentHwnd);
        }

        /// <summary>
        /// Lets the user pick a class, creates a new object of that class with an empty third
        /// argument and appends the new object's display name to oName. It returns false when not
        /// connected, when the dialog is cancelled, or when anything throws; in the last case the
        /// error has already been shown to the user.
        /// </summary>
        public bool CreateObj(StringBuilder oName)
        {
            try
            {
                if (this.m_bConnected == true)
                {
                    AZCGenericSvcs.AZCSelectClassDlg SelectClassDlg =
                        new AZCGenericSvcs.AZCSelectClassDlg();
                    if (SelectClassDlg.ShowDialog(this.m_workspace, ParentHwnd))
                    {
                        string strClassName = SelectClassDlg.get_Selection(CommonUtil.ONE);
                        AZCGenericSvcs.Main oMain = new AZCGenericSvcs.Main();
                        // The returned ID is needed only to look up the display name appended
                        // below.
                        int ID = oMain.CreateObject(this.m_workspace, strClassName, "");
                        oName.Append(oMain.ObjectDisplayName(this.m_workspace, ID));
                        return true;
                    }
                }

            }
            catch (System.Exception ee)
            {
                ExceptionMessage.getInstance().ShowMsg("Failed to create an object", ee, ParentHwnd);
            }

            return false;
        }

        /// <summary>
        /// Appends the chosen class name to strClass and returns true. When the filtered list holds
        /// exactly one class, that class is taken without showing the dialog; otherwise the user
        /// chooses, and cancel or no connection gives false. Exceptions are not caught here.
        /// </summary>
        public bool SelectClass(string strClassView, StringBuilder strClass, string strClassMappedToField)
        {
            if (this.m_bConnected == true)
            {
                string strSelectedClass = null;
                AZCGenericSvcs.AZCSelectClassDlg SelectClassDlg = new AZCGenericSvcs.AZCSelectClassDlg();
                SelectClassDlg.ClassView = strClassView;

                // The mapped-field filter is applied only when a value other than
                // CommonUtil.NOTHING is given; otherwise only the class view limits the list.
                if (strClassMappedToField != CommonUtil.NOTHING)
                {
                    SelectClassDlg.ClassesMappedToField = strClassMappedToField;
                }
                SelectClassDlg.LoadClassList(this.m_workspace);

                // With exactly one candidate the user is not asked; the indexer read gives the
                // same kind of value that get_Selection gives after the dialog.
                if (SelectClassDlg.ClassCount == CommonUtil.ONE)
                {
                    strSelectedClass = SelectClassDlg[CommonUtil.ONE];
                    strClass.Append(strSelectedClass);
                    return true;
                }
                else if (SelectClassDlg.ShowDialog(this.m_workspace, ParentHwnd))
                {
                    strSelectedClass = SelectClassDlg.get_Selection(CommonUtil.ONE);
                    strClass.Append(strSelectedClass);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Multi-select object picker filtered by a fixed rule name; a hwnd of 0 means the Excel
        /// window owns the dialog. Returns the picked items in selection order, or null when not
        /// connected, when the user cancels, or after an error has been shown.
        /// </summary>
        public ArrayList SelectObj(int hwnd)
        {
            int handle = hwnd;
            if (hwnd == 0)
            {
                handle = ParentHwnd;
            }

            if (this.m_bConnected == true)
            {
                AZCGenericSvcs.AZCSelectObjectDlg selectDlg =
                    new AZCGenericSvcs.AZCSelectObjectDlg();
                selectDlg.FilterRule = "EquipmentAndPipingSystems";
                selectDlg.MultiSelect = true;

                try
                {
                    if (selectDlg.ShowDialog(this.m_workspace, handle) == true)
                    {
                        ArrayList arrayList = new ArrayList();
                        // The loop reads indexer positions 1 through SelectionCount; with a
                        // SelectionCount of 3 the list receives items 1, 2 and 3.
                        for (int i = 0; i < selectDlg.SelectionCount; i++)
                        {
                            arrayList.Add(selectDlg[i + 1]);// use [] to assist show either Object ID or Model ID
                        }
                        return arrayList;
                    }
                }
                catch (System.Exception ee)
                {
                    ExceptionMessage.getInstance().ShowMsg("Failed to select an object", ee, ParentHwnd);
                }
            }
            return null;
        }

        /// <summary>
        /// Single object picker restricted to a class view; returns the first selection, or
        /// CommonUtil.ERROR when not connected or cancelled. Exceptions reach the caller.
        /// </summary>
        public int SelectObjByClassView(string strClassview)
        {
            if (this.m_bConnected == true)
            {
                AZCGenericSvcs.AZCSelectObjectDlg selectDlg =
                    new AZCGenericSvcs.AZCSelectObjectDlg();
                selectDlg.FilterClassView = strClassview;

                if (selectDlg.ShowDialog(this.m_workspace, ParentHwnd) == true)
                {
                    return selectDlg[CommonUtil.ONE]; // use [] to assist show either Object ID or Model ID
                }
            }
            return CommonUtil.ERROR;
        }

        /// <summary>
        /// Chooses a case among those restricted to the given context objects. Entries of -1 in
        /// ioids are skipped, so -1 can mark a missing context; ioids must not be null once
        /// connected. With bOpenDS the case list is loaded first, and a single case is returned
        /// without a dialog; otherwise the user chooses. Cancel or no connection returns
        /// CommonUtil.ERROR.
        /// </summary>
        public int SelectCase(int hwnd, bool bOpenDS, List<int> ioids)
        {
            int handle = hwnd;
            if (hwnd == 0)
            {
                handle = ParentHwnd;
            }

            if (this.m_bConnected == true)
            {
                AZCGenericSvcs.AZCSelectCaseDlg caseDlg =
                    new AZCGenericSvcs.AZCSelectCaseDlg();
                caseDlg.RestrictedCases = true;

                // append the contexts to the contexts collection
                for (int i = 0; i < ioids.Count; i++)
                {
                    int ioid = ioids[i];
                    if (ioid != -1)
                    {
                        caseDlg.AppendContext(ioid);
                    }
                }

                // only if it is at one level, and only show this level
                if (bOpenDS)
                {
                    caseDlg.LoadCaseList(this.m_workspace);
                    if (caseDlg.CaseCount == CommonUtil.ONE)
                    {
                        // The single-case shortcut returns get_CaseID rather than the indexer that
                        // is read after the dialog.
                        return caseDlg.get_CaseID(CommonUtil.ONE);
                    }
                    else if (caseDlg.ShowDialog(this.m_workspace, handle))
                    {
                        return caseDlg[CommonUtil.ONE]; // use [] to assist show either Case ID or Model ID
                    }
                }
                else if (caseDlg.ShowDialog(this.m_workspace, handle))
                {
                    return caseDlg[CommonUtil.ONE]; // use [] to assist show either Case ID or Model ID
                }
            }
            return CommonUtil.ERROR;
        }

        /// <summary>
        /// Shows the case dialog for one context object without the restricted-cases setting. Any
        /// failure is rethrown with the object ID in the message; cancel or no connection returns
        /// CommonUtil.ERROR.
        /// </summary>
        public int SelectCaseByOID(int oID)
        {
            if (this.m_bConnected == true)
            {
                AZCGenericSvcs.AZCSelectCaseDlg caseDlg =
                    new AZCGenericSvcs.AZCSelectCaseDlg();

                // it is an opened DS, don't bother to check if it has associated cases
                try
                {
                    caseDlg.AppendContext(oID);
                    if (caseDlg.ShowDialog(this.m_workspace, ParentHwnd))
                    {
                        return caseDlg[CommonUtil.ONE]; // use [] to assist show either Case ID or Model ID
                    }
                }
                catch (System.Exception ee)
                {
                    
                    throw new System.Exception("Failed to select a case by object ID: " +
                        oID.ToString() + " Error: " + ee.Message + ee.StackTrace);
                }
            }
            return CommonUtil.ERROR;
        }

        /// <summary>
        /// Case dialog with restricted cases and no context objects appended; returns the selection
        /// or CommonUtil.ERROR.
        /// </summary>
        public int SelectRestrictedCase()
        {
            if (this.m_bConnected == true)
            {
                AZCGenericSvcs.AZCSelectCaseDlg caseDlg =
                    new AZCGenericSvcs.AZCSelectCaseDlg();
                caseDlg.RestrictedCases = true;
                if (caseDlg.ShowDialog(this.m_workspace, ParentHwnd))
                {
                    return caseDlg[CommonUtil.ONE]; // use [] to assist show either Case ID or Model ID
                }
            }
            return CommonUtil.ERROR;
        }

        /// <summary>
        /// Tears the session down in order: turn off server notifications, detach handlers, shut
        /// down the cache, then close the workspace and clear the support object and the flag. Only
        /// the notification step tolerates failure; an exception from a later step propagates
        /// before the flag is cleared. It needs an earlier OpenWorkspace because it writes to the
        /// stored Excel application.
        /// </summary>
        public bool CloseWorkspace()
        {
            try
            {
                // Errors here are ignored, so the remaining steps still run when notifications
                // cannot be turned off.
                this.m_workspace.EnableServerNotifications(false, 0);
            }
            catch (Exception)
            {
            }

            UnregisterEventToWorkspace();

            this.m_cacheClass.ShutDown();

            this.m_workspace.Close();
            this.m_tefSupport = null;
            this.m_bConnected = false;
            this._excelApp.DisplayAlerts = true;
            return true;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="oid"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public static XPathDocument DatasheetRequest(int oid, int status)
        {
            // Static shortcut that posts the open-documents command for one object and status
            // through the singleton and parses the reply as XML. Any false result from
            // PostRequest, including a shown server alert or a recognised server error, becomes an
            // ApplicationException naming both values. A reply that is not well-formed XML makes
            // the XPathDocument constructor throw.
            StringBuilder sbResponse = new StringBuilder();

            // Send command to Server 
            StringBuilder sbRequest = new StringBuilder();
            // oid and status fill the first two placeholders of the OPENDOCUMENTS_CALL format.
            sbRequest.AppendFormat(CommonUtil.OPENDOCUMENTS_CALL, oid, status);
            
            if (RequestDelegate.GetInstance().PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN,
                    CommonUtil.OPENDOCUMENTS_CALL_METHOD,
                    sbRequest.ToString(),
                    sbResponse, true))
            {
                
                return new XPathDocument(new StringReader(sbResponse.ToString()));
            }
            throw new ApplicationException(string.Format("Datasheet request to server failed for oid: {0}, status {1}",oid,status));
        }

        /// <summary>
        /// Lets the user pick a stored datasheet and posts an open-documents call for it, appending
        /// the server reply to response. Returns false when not connected, when the user cancels,
        /// or when the post fails; exceptions from PostRequest are not caught.
        /// </summary>
        public bool  OpenDatasheet(StringBuilder response)
        {
            // open a command and get the Response back without taking control from the user.

            // having a case, post request

            if (this.m_bConnected == true)
            {
                AZCGenericSvcs.AZCSelectDatasheetDlg dsDlg =
                    new AZCGenericSvcs.AZCSelectDatasheetDlg();
                if (dsDlg.ShowDialog(this.m_workspace, ParentHwnd))
                {
                    // Get selected Datasheet's OID
                    int storedID = dsDlg[CommonUtil.ONE];
                    // currently always User view 
                    StringBuilder sbRequest = new StringBuilder();
                    // The stored ID goes in as text, and the second placeholder receives an empty
                    // string, unlike DatasheetRequest, which supplies a status.
                    sbRequest.AppendFormat(CommonUtil.OPENDOCUMENTS_CALL, storedID.ToString(), string.Empty);
                    
                    if (!PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN, 
                        CommonUtil.OPENDOCUMENTS_CALL_METHOD,
                        sbRequest.ToString(),
                        response, true))
                    {
                        return false;
                    }
                }
                else
                {
                    return false; // cancel doesn't count as error
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// first, try to link it with a cache which may get faster speed;
        /// then try to link with azdatamodelsvcs through interface;
        /// if all methods failed, post request to know the returning value of the attribute type.
        /// </summary>
        /// <param name="strRoute">
        /// ClassView::AttributeName or ClassView::funcName[array Index]::AttributeName. 
        /// </param>
        /// <returns></returns>
        public string QueryTypeByRoute(string strRoute)
        {
            try
            {
                    // Parse oRoute into ClassView, Func Name/Attribute Name/Deep link Attribute Name;                    
                    char[] separator = new char[2] { CommonUtil.COLON, CommonUtil.COLON };
                    // Split treats each COLON character as a separator and stops at three pieces,
                    // so the documented double colon leaves an empty middle token: "View::Attr"
                    // gives ["View", "", "Attr"], and "View::Func[2]::Attr" gives ["View", "",
                    // "Func[2]::Attr"]. tokens[2] therefore holds the whole route after the class
                    // view. A route with fewer than three pieces makes the index throw, and the
                    // catch reports it.
                    string[] tokens = strRoute.Split(separator, 3);
                    AZCDataModelSvcs.AZCClassView classView = null;
                    // A LEFTBRACKET after the first character marks an association suffix, and
                    // only the text before it is used for the cache lookup; a bracket at position
                    // 0, or none at all, means the whole token is looked up.
                    int pos = tokens[0].IndexOf(CommonUtil.LEFTBRACKET);
            
                    // if use has the classview with assoc, currently, it is only for ClassView::AttributeName
                    if (pos > 0) // the tokens[0] = ClassView(Assoc Name)
                    {
                        string classViewName = tokens[0].Substring(0, pos);
                        classView = this.m_cacheClass.FindClassView(classViewName);
                    }
                    else
                    {
                        classView = this.m_cacheClass.FindClassView(tokens[0]);
                    }

                    string deepLinkRoute;
                    // The class view resolves the rest of the route itself. The deep-link part it
                    // reports back is not used; only the attribute's DataType is returned, and any
                    // failure is rethrown with the route in the message.
                    AZCDataModelSvcs.AZCAttribute attribute = classView.GetAttributeByRoute(tokens[2], out deepLinkRoute);


                    return attribute.DataType; 

            }
            catch (System.Exception ee)
            {
                string msg = "Failed to retrieve attribute type from route: " + strRoute + ee.Message
                                + ee.StackTrace;
                        throw new System.Exception(msg);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public long SelectCores()
        {
            // Returns a mask with a single bit set: 1 for up to two processors, otherwise the top
            // bit of a processors-wide mask. With 4 processors the string is "1000", which parses
            // in base 2 to 8; with 8 processors it is 1 followed by seven zeros, giving 128.
            long cores = 1;
            // Modify based on actual environment
            int processors = Environment.ProcessorCount;
            if (processors > 2) // more than one is available
            {
                // At 64 processors the 64-digit string sets the sign bit and converts to a
                // negative value; above 64 digits Convert.ToInt64 throws OverflowException.
                string binValue = "1" + new string('0', processors-1);
                cores = Convert.ToInt64(binValue, 2);
            }
            return cores;
        }

        /// <summary>
        /// Runs one data service call and appends its reply to response only on success, so callers
        /// pass an empty builder to receive the reply alone. Returns false when bCheckAlert finds a
        /// server alert, which has already been shown, or when the error text matches the
        /// server-error pattern. Other failures are rethrown with the method name, message and
        /// stack trace.
        /// </summary>
        public bool PostRequest(string strAZServiceType, string ServiceMethodName, string strCommand, StringBuilder response, bool bCheckAlert)
        {
            AZClientTools.AZDataServiceCall call = this.m_workspace.NewDataServiceCall();
            call.ServiceName = strAZServiceType; // define with constants
            call.ServiceMethod = ServiceMethodName;
            call.CommandText = strCommand;
            // Keeps this call's events away from the handlers attached in
            // registerEventToWorkspace.
            call.SendEventsToWorkspace = false;

            try
            {
                // Execution errors arrive as exceptions and are sorted out in the catch below.
                call.Execute(false); // don't show beginWork

                if (bCheckAlert)
                {
                    // An alert reply counts as a failure: the message box has already been shown,
                    // and nothing is appended to response.
                    bool bStatus = ShowServerAlertMessage(call.ResponseText);
                    if (bStatus)
                    {
                        return false;
                    }                   
                }
            }
            catch (System.Exception ee)
            {
                string msg = string.Empty;
                // the request is for setting hyperlink property, for ZTX, error caused by 
                // features not supported for ZTX doesn't need to show dialog.

                if (String.Compare(ServiceMethodName, CommonUtil.COMPAREDOCUMENTS_CALL_METHOD, true) == 0)
                {
                    msg = "Request Failure: Failed to send " + ServiceMethodName + " request to server Error: " + ee.Message+ ee.StackTrace;
                    throw new System.Exception(msg);
                }
            
                // get Server error message                 
                Match m = Regex.Match(ee.Message, CommonUtil.SERVERERRORMSG);
                // Group 1 of SERVERERRORMSG is taken as the server's own message. A match always
                // returns false, and the text is shown only when dialogs are not suppressed and it
                // does not contain "Warning", which is checked case-sensitively.
                if (m != null && m.Success && m.Groups.Count > 0)
                {
                    msg = m.Groups[1].Value;
                    if (!m_SuppressDialog && !msg.Contains("Warning"))
                    {
                        MessageBox.Show(msg, CommonUtil.PRODUCTNAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    return false;
                }
                else
                {
                    // Errors that do not match the server pattern reach the caller;
                    // PostRequestSuppressException catches them at its own level.
                    msg = "Request Failure: Failed to send " + ServiceMethodName + " request to server Error: " + ee.Message + ee.StackTrace;
                    throw new System.Exception(msg);
                }
                
            }
            response.Append(call.ResponseText);
            return true;
        }

        /// <summary>
        /// Works like PostRequest but returns false instead of throwing and hides the server-error
        /// dialog. The flag is reset in finally, so an exception cannot leave later calls silent.
        /// Alerts found by ShowServerAlertMessage are still shown when bCheckAlert is true, since
        /// that path does not read the flag.
        /// </summary>
        public bool PostRequestSuppressException(string strAZServiceType, string ServiceMethodName, string strCommand, StringBuilder response, bool bCheckAlert)
        {
            m_SuppressDialog = true;
            bool status = false;
            try
            {
                status = PostRequest(strAZServiceType, ServiceMethodName, strCommand, response, bCheckAlert);
            }
            catch (System.Exception)
            {
                status = false;
            }
            finally 
           { 
               m_SuppressDialog = false; 
           } 
           return status;
        }
        /// <summary>
        /// This function parses the response and displays server initiated alert messages.
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        private bool ShowServerAlertMessage(string response)
        {
            // See if Server initiated Alert occurred then display it.
            if (response.Length > 5)
            {
                // Only replies longer than five characters whose first five are "<?xml", in any
                // case, are examined; anything else, including a plain-text reply, returns false.
                string xmlHeader = response.Substring(0, 5);
                if (xmlHeader.Equals("<?xml", StringComparison.OrdinalIgnoreCase))
                {
                    //check if warning message is xml, might not be xml
                    XPathDocument xpdoc = null;
                    bool bOk = true;
                    try
                    {
                        // A reply that starts like XML but fails to parse is treated as having no
                        // alert rather than as an error.
                        xpdoc = new XPathDocument(new StringReader(response));
                    }
                    catch (Exception)
                    {
                        bOk = false;
                    }
                    if (bOk && xpdoc != null)
                    {
                        XPathNavigator nav = xpdoc.CreateNavigator();
                        // Only the first Message element anywhere in the document is inspected;
                        // later Message elements are ignored.
                        XPathExpression expr = XPathExpression.Compile("//Message");
                        XPathNavigator mesNav = nav.SelectSingleNode(expr);
                        if (mesNav != null)
                        {
                            string strMessageType = mesNav.GetAttribute("MessageType", "");
                            // Alert message arrived then show it and dont need respond xml
                            if (strMessageType.Length > 0 && strMessageType.Equals("ALERT", StringComparison.OrdinalIgnoreCase))
                            {
                                // Example: <Message MessageType="alert">Row locked</Message>
                                // matches ALERT ignoring case and has non-empty InnerXml, so "Row
                                // locked" is shown. With empty content the attribute named by
                                // CommonUtil.TEXT is used, and if that is empty too, an empty box
                                // is still shown.
                                string alert = string.Empty;
                                // Inner XML gives adequate information for DB Warnings
                                if (mesNav.InnerXml.Length != 0)
                                {
                                    alert = mesNav.InnerXml;
                                }
                            
                                // For other types of Warning, the Text attribute of Message element gives details.
                                else if (mesNav.GetAttribute(CommonUtil.TEXT, CommonUtil.NOTHING).Length != 0)    
                                {
                                    alert = mesNav.GetAttribute(CommonUtil.TEXT, CommonUtil.NOTHING);
                                }
                               
                                MessageBox.Show(alert, "Server Alert", MessageBoxButtons.OK, MessageBoxIcon.Warning);                                
                                // True tells PostRequest to report failure and skip appending the
                                // reply.
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }        

        /// <summary>
        /// Shows the KB selection dialog and runs what the user picks. In method mode the object
        /// and document IDs go to the dialog, and the chosen method runs on iOBJid. In rule mode
        /// iOBJid becomes the DocumentOID, iDOCid is not read, and the chosen rule runs. Cancel
        /// runs nothing, and the connected flag is not checked.
        /// </summary>
        public void DisplayKBDlg(int iDOCid, int iOBJid, bool bRule)
        {
            AZCGenericSvcs.AZCSelectKBDlg kbDlg = new AZCGenericSvcs.AZCSelectKBDlg();
            if (!bRule)
            {
                kbDlg.OID = iOBJid;
                kbDlg.DocumentOID = iDOCid;
                if (kbDlg.ShowDialog(this.m_workspace, ParentHwnd))
                {
                    kbDlg.RunMethod(kbDlg.Selection, iOBJid, this.m_workspace, ParentHwnd, true);
                }
            }
            else
            {
                kbDlg.DocumentOID = iOBJid;
                if (kbDlg.ShowDialog(this.m_workspace, ParentHwnd))
                {
                    kbDlg.RunRule(kbDlg.Selection, this.m_workspace, ParentHwnd, true);
                }
            }
        }

        /// <summary>
        /// Runs a named method on nOID. With CheckIfImplemented, the object's method list is loaded
        /// and searched from index 1 to Count for a case-insensitive match, and the list's own
        /// spelling is used; with no match nothing runs and no error is raised. Example: bstrName
        /// "calcsize" with "CalcSize" in the list runs "CalcSize". A docOID of -1 leaves the
        /// document unset.
        /// </summary>
        public void RunMethod(string bstrName, int nOID, bool CheckIfImplemented, int docOID)
        {
	        AZCGenericSvcs.AZCSelectKBDlg kbDlg = new AZCGenericSvcs.AZCSelectKBDlg();
            bool bImplemented = true;
            string sMethodName = bstrName;
	        if (CheckIfImplemented)
	        {						
		        bImplemented = false;
                kbDlg.OID = nOID;
		
                // Load the list of Methods for the OID
                kbDlg.LoadList(this.m_workspace);
		        for (int i = 1; i <= kbDlg.Count; i++)
		        {
                    string sName = kbDlg[i];
			        if (sName.Equals(bstrName, StringComparison.InvariantCultureIgnoreCase))
			        {
			            sMethodName = sName;
				        bImplemented = true;
				        break;
			        }
		        }
	        }

			// DocumentOID is set only after the list has been loaded, so the lookup above sees the
			// OID alone.
			if (docOID != -1)
			{
				kbDlg.DocumentOID = docOID;		
			}
            if (bImplemented)
            {
                 kbDlg.RunMethod(sMethodName, nOID, this.m_workspace, ParentHwnd, true);                
            }
        }

        /// <summary>
        /// Returns the first selected unit set, or an empty string on cancel; not gated on the
        /// connected flag.
        /// </summary>
        public string DisplayUnitSetDialog()
        {
            AZCGenericSvcs.AZCSelectUnitSetDlg dlg = new AZCGenericSvcs.AZCSelectUnitSetDlg();

            if (dlg.ShowDialog(m_workspace, ParentHwnd))
                return dlg[CommonUtil.ONE];

            return string.Empty;            
        }

        /// <summary>
        /// Claims whichever object and claim the dialog reports as selected, which need not be oID
        /// itself; a cancel does nothing. Missing.Value fills the optional COM argument, and any
        /// failure is rethrown with oID in the message.
        /// </summary>
        public void ShowClaimDialog(int oID)
        {
            try
            {
                AZCGenericSvcs.AZCClaimDlg dlg = new AZCGenericSvcs.AZCClaimDlg();
                dlg.Initialize(m_workspace, oID, Missing.Value);
                if (dlg.ShowDialog(ParentHwnd))
                {
                    dlg.ClaimObject(m_workspace, dlg.SelectedOID, dlg.SelectedClaim);
                }
            }
            catch (System.Exception ee)
            {
                throw new System.Exception("Claim Failure: Failed to claim the object with ID: " +
                        oID.ToString() + " Error: " + ee.Message + ee.StackTrace);
            }            
        }

        /// <summary>
        /// Unlike the claim dialog, this unclaims the oID passed in rather than a dialog selection;
        /// failures are rethrown with that ID.
        /// </summary>
        public void ShowUnclaimDialog(int oID)
        {
            try
            {
                AZCGenericSvcs.AZCUnClaimDlg dlg = new AZCGenericSvcs.AZCUnClaimDlg();
                dlg.Initialize(m_workspace, oID);
                if (dlg.ShowDialog(ParentHwnd))
                {
                    dlg.UnClaimObject(m_workspace, oID);
                }
            }
            catch (System.Exception ee)
            {
                throw new System.Exception("Unclaim Failure: Failed to unclaim the object with ID: " +
                        oID.ToString() + " Error: " + ee.Message + ee.StackTrace);
            }

        }

        /// <summary>
        /// Returns true when replacing SLASH with NOTHING shortens the workspace name by exactly
        /// four characters; any other difference, larger or smaller, gives false.
        /// </summary>
        public bool IsProject()
        {
            // remove all the / in the workspace
            string workspace = this.m_workspace.Workspace;
            string workspaceToCompare = workspace.Replace(CommonUtil.SLASH, CommonUtil.NOTHING);
            // have four: if it is a project db, and it is projects
            if ((workspace.Length - workspaceToCompare.Length) == 4)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Either creates a new hold from the name and reason entered in the dialog and returns
        /// CreateHold's result, or returns the selected existing hold; cancel gives
        /// CommonUtil.ERROR.
        /// </summary>
        public int SelectAssoHold()
        {
            AZCGenericSvcs.AZCAssocHoldDlg dlg = new AZCGenericSvcs.AZCAssocHoldDlg();
            if (dlg.ShowDialog(m_workspace, ParentHwnd))
            {
                if (dlg.Create)
                {
                    return dlg.CreateHold(m_workspace, dlg.Name, dlg.Reason, Missing.Value);
                }

                // come here, then have existing holds selected
                return dlg.Selection;
            }

            // cancelled
            return CommonUtil.ERROR;
        }

        /// <summary>
        /// Builds the status text from the workspace name and the user value held at index 2 of the
        /// workspace's Extra array. For example, user u1 with workspace W1 gives "UserName: u1
        /// Server: W1", and an empty user gives "Server: W1".
        /// </summary>
        public string GetStatusBarMessage()
        {
            string statusBarMsg = string.Empty;
            string db;
            string user;
            object extra = this.m_workspace.Extra;

            user = GetStringFromArray(extra, 2);
            db = this.m_workspace.Workspace;

            if (user.Length > 0) 
            { 
                statusBarMsg = "UserName: " + user + " Server: " + db; 
            }
            else 
            { 
                statusBarMsg = "Server: " + db; 
            }
            return statusBarMsg;
        }

        /// <summary>
        /// The array is generated by the late binding
        /// </summary>
        /// <param name="array"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        private static string GetStringFromArray(Object array, int index)
        {
            // array must be an object, and index must be an int
            MethodInfo mGetValue = array.GetType().GetMethod("GetValue", new Type[] { typeof(int) });
            // GetValue is found by reflection with a single int parameter, so any object exposing
            // that method works; without one, mGetValue is null and the Invoke line throws. The
            // element must be non-null because ToString is called on it.
            object oIndex = mGetValue.Invoke(array, new object[] { index });
            return oIndex.ToString();
        }
        /// <summary>
        /// Get description from the formatter
        /// </summary>
        private void setDescriptiveTexts()
        {
            
            // Each SortedList keys a string by itself, giving a sorted copy. Add throws
            // ArgumentException for a repeated string and ArgumentNullException for null, so each
            // formatter list must hold distinct non-null entries.
            SortedList<string, string> prefixArray = new SortedList<string, string>();
            SortedList<string, string> postfixArray = new SortedList<string, string>();
            SortedList<string, string> substitutionArray = new SortedList<string, string>();

            string temp = string.Empty;
            // Indexing runs from CommonUtil.ONE up to and including Length, so the formatter
            // arrays are read with that lower bound.
            for (int i = CommonUtil.ONE; i <= this.m_FieldFormatter.PrefixStrings.Length; i++)
            {
                temp = (string)this.m_FieldFormatter.PrefixStrings.GetValue(i);
                prefixArray.Add(temp, temp);
            }
            for (int i = CommonUtil.ONE; i <= this.m_FieldFormatter.PostfixStrings.Length; i++)
            {
                temp = (string)this.m_FieldFormatter.PostfixStrings.GetValue(i);
                postfixArray.Add(temp, temp);
            }
            for (int i = CommonUtil.ONE; i <= this.m_FieldFormatter.SubstitutionStrings.Length; i++)
            {
                temp = (string)this.m_FieldFormatter.SubstitutionStrings.GetValue(i);
                substitutionArray.Add(temp, temp);
            }

            List<string> temppPrefixs = new List<string>();
            List<string> temppPostfixs = new List<string>();
            List<string> temppSubstitutions = new List<string>();

            //add one blank element in each of the arrays
            temppPrefixs.Add("");
            temppPostfixs.Add("");
            temppSubstitutions.Add("");

            for (int i = 0; i < prefixArray.Count; i++)
            {
                temppPrefixs.Add(prefixArray.Keys[i]);
            }
            for (int i = 0; i < postfixArray.Count; i++)
            {
                temppPostfixs.Add(postfixArray.Keys[i]);
            }
            for (int i = 0; i < substitutionArray.Count; i++)
            {
                temppSubstitutions.Add(substitutionArray.Keys[i]);
            }

            // These static arrays are replaced on each open, so code reading CommonUtil sees the
            // lists of the most recently opened workspace.
            CommonUtil.PREFIXS = temppPrefixs.ToArray<string>();
            CommonUtil.POSTFIXS = temppPostfixs.ToArray<string>();
            CommonUtil.SUBSTITUTIONS = temppSubstitutions.ToArray<string>();

        }

        /// <summary>
        /// NaN stands for no value: the formatter receives an empty string in its place instead of
        /// the number.
        /// </summary>
        public string FormatRealField(double value, string prefix, string postfix, string substitution, string format)
        {            
            // Empty formats are OK, as long as at least a prefix or postfix is defined
            if (double.IsNaN(value))
            {
                return this.m_FieldFormatter.FormatReal(string.Empty, prefix, postfix, substitution, format);
            }

            return this.m_FieldFormatter.FormatReal(value, prefix, postfix, substitution, format);
        }

        // unformat a value.
        public double UnFormatRealField(string value, ref string format,
            out string prefix, out string postfix, out string substitution)
        {
            double doubleValue;

            // The formatter returns an object and fills format, prefix, postfix and substitution.
            // A null result, or text that double.TryParse rejects under the current culture,
            // becomes NaN, the same no-value marker FormatRealField accepts.
            Object oValue = this.m_FieldFormatter.UnformatReal(value, ref format, out prefix, out postfix, out substitution);

            if(oValue == null || ! Double.TryParse(oValue.ToString(), out doubleValue))
            {
                doubleValue = Double.NaN;
            }

            return doubleValue;
        }

        public string FormatIntegerField(int value, string prefix, string postfix, string substitution, string format)
        {            
            return this.m_FieldFormatter.FormatInteger(value, prefix, postfix, substitution, format);
        }

        public int UnFormatIntegerField(string value, ref string format,
            out string prefix, out string postfix, out string substitution)
        {
            // There is no special marker here: a null or non-integer result returns 0, so callers
            // cannot tell 0 from an unparsable field.
            Object oValue = this.m_FieldFormatter.UnformatInteger(value, ref format, out prefix, out postfix, out substitution);

            int retInt = 0;
            int pIntValue;

            if (oValue != null && Int32.TryParse(oValue.ToString(), out pIntValue))
            {
                retInt = pIntValue;
            }
            return retInt;
        }

        /// <summary>
        /// Bool, date and integer formatting go straight to the formatter with no extra handling;
        /// the date arrives as a double.
        /// </summary>
        public string FormatBoolField(string value, string format)
        {            
            return this.m_FieldFormatter.FormatBool(value, format); 
        }

        public string FormatDateField(double value, string format)
        {            
            return this.m_FieldFormatter.FormatDate(value, format);
        }

        /// <summary>
        /// Returns the workspace moniker while connected, or an empty string when not.
        /// </summary>
        public string getWorkspaceMoniker()
        {
            if (this.m_bConnected == true)
            {
                return this.m_global.GetWorkspaceMoniker(this.m_workspace); 
            }
            else
                return "";
        }

        /// <summary>
        /// Exposes the workspace object itself; the field is never reassigned, so the same instance
        /// survives close, and callers check IsConnected before using it.
        /// </summary>
        public AZClientTools.AZWorkspace WORKSPACE
        {
            get { return this.m_workspace; }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="strTemplateId"></param>
        /// <param name="strCheckNum"></param>
        /// <returns></returns>
        public string GetZTXTemplate(string strTemplateId, string strCheckNum)
        {
            // Returns the local path of a template file, fetching and decoding it from the server
            // when the file keeper does not know the file name yet. Returns an empty string when
            // the post fails, the reply is empty or decoding fails; strCheckNum must not be null.
            string strPath = string.Empty;
            string strTPath = GlobalConfig.GetInstance().TEMPPATH;
            char sep = Path.PathSeparator;
            // Path.PathSeparator separates the entries of a path list and is not the directory
            // separator. It is stripped along with every invalid file-name and path character, so
            // "Pump/A" becomes "PumpA".
            strTemplateId = strTemplateId.Replace(sep.ToString(), string.Empty);
            // Remove all illegal characters                
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                strTemplateId = strTemplateId.Replace(c.ToString(), string.Empty);
            }

            foreach (char c in Path.GetInvalidPathChars())
            {
                strTemplateId = strTemplateId.Replace(c.ToString(), string.Empty);
            }

            string fileName = string.Empty;
            if (strCheckNum.Length == 0) //only template name 
            {
                fileName = strTemplateId + CommonUtil.ZTX_EXT; // portal template
            }
            else
            {
                // With a check number the name is id, UNDERSCORE_SIGN, check number and extension,
                // so different check numbers of one template get different local files.
                fileName = strTemplateId + CommonUtil.UNDERSCORE_SIGN + strCheckNum + CommonUtil.ZTX_EXT; // AD/Stored Doc
            }
            // No separator is inserted, so TEMPPATH has to end with a directory separator for the
            // file to land inside it.
            strPath = strTPath + fileName;

            // check locally first
            if (FileKeeper.GetInstance().GetFilePath(fileName) == null)
            {
                // Reached only when the keeper has no entry. A known name skips the download, and
                // the method still returns the strPath built here rather than the path the keeper
                // stored.
                StringBuilder request = new StringBuilder();
                StringBuilder response = new StringBuilder();
                if (strCheckNum.Length == 0)  
                {
                    if (!PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN, CommonUtil.GETSOURCEFILE_REQUEST_METHOD, strTemplateId + CommonUtil.ZTX_EXT, response, true))
                    {
                        return string.Empty;
                    }
                }

                else // from AD/Stored docs, actually checkNum won't be null in this branch.
                {
                    // The template id is HTML-encoded before it goes into the request format,
                    // while the plain-name branch sends the file name itself as the command text.
                    request.AppendFormat(CommonUtil.GETSOURCEFROMDB_REQUEST, HttpUtility.HtmlEncode(strTemplateId), strCheckNum);

                    if (!PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN, CommonUtil.GETSOURCEFROMDB_METHOD, request.ToString(), response, true))
                    {
                        return string.Empty;
                    }
                }
           
                if (response.Length <= 0)
                {
                    return string.Empty;
                }

                // hex string
                DecoderClass dec = new DecoderClass();
                // A decode or write failure returns an empty string and leaves the keeper without
                // an entry, so the next call tries the download again.
                try
                {
                    // write the chunk to the file 

                    dec.DecodeToFile(response.ToString(), strPath, 0);
                    // set the file path

                    FileKeeper.GetInstance().SetFileInfo(fileName, strPath);
                }
                catch (System.Exception) { return string.Empty; }
            }
            return strPath;							           
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public List<string> GetUnits(string strPageId, string strDSId, string strUnitId)
        {            
            // Fills the unit request with the datasheet ID, page ID and unit ID in that order,
            // which differs from the parameter order. It posts the request and collects the text
            // of every element named by CommonUtil.VALUE anywhere in the reply. A failed post
            // gives an empty list, and a reply that is not XML throws.
            StringBuilder request = new StringBuilder();
            request.AppendFormat(CommonUtil.GETUNITS_REQUEST, strDSId, strPageId, strUnitId);
            List<string> response = new List<string>();

            StringBuilder sbResponse = new StringBuilder();
            if (RequestDelegate.GetInstance().PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN,
                    CommonUtil.GETUNITS_REQUEST_METHOD, 
                    request.ToString(), sbResponse, true))
            {
                // set the response
                XPathDocument xpdoc = new XPathDocument(new StringReader(sbResponse.ToString()));
                // Get all qulified units
                XPathNavigator nav = xpdoc.CreateNavigator();
                XPathNodeIterator nodeIter = nav.Select("//" + CommonUtil.VALUE);                
                while (nodeIter.MoveNext())
                {
                    // Current.Value is the concatenated text of the element and all its
                    // descendants.
                    response.Add(nodeIter.Current.Value);
                }

            }
            return response;            
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public List<string> GetUnitSets()
        {           
            StringBuilder request = new StringBuilder();
            List<string> list = new List<string>();

            StringBuilder response = new StringBuilder();
            // Posts an empty command to the generic service and returns the text of every UnitSet
            // element in document order, or an empty list when the post fails.
            if (RequestDelegate.GetInstance().PostRequest(CommonUtil.AZDBGENERICSVCS_MAIN, CommonUtil.LISTUNIT_SET_REQUEST_METHOD,
                    "", response, true))
            {
                XPathDocument xpdoc = new XPathDocument(new StringReader(response.ToString()));
                XPathNavigator nav = xpdoc.CreateNavigator();
                XPathNodeIterator node_iter = nav.Select("//UnitSet"); 
                while (node_iter.MoveNext())
                {  
                    list.Add(node_iter.Current.Value);                  
                }
            }
            return list;        
        }

        /// <summary>
        /// Fset dimensions
        /// </summary>
        /// <returns></returns>
        public List<string> GetDimensions(string DocId)
        {            
            // Lists the Name attribute of every Dimension element in the reply. An element without
            // Name contributes an empty string, because GetAttribute returns empty for a missing
            // attribute, and a failed post gives an empty list.
            StringBuilder request = new StringBuilder();
            request.AppendFormat(CommonUtil.LISTDATASHEET_DIMENSIONS_REQUEST, DocId);
          
            List<string> list = new List<string>();

            StringBuilder response = new StringBuilder();
            if (RequestDelegate.GetInstance().PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN, CommonUtil.LISTDATASHEET_DIMENSIONS_METHOD,
                    request.ToString(), response, true))
            {
                XPathDocument xpdoc = new XPathDocument(new StringReader(response.ToString()));
                XPathNavigator nav = xpdoc.CreateNavigator();
                XPathNodeIterator nodeIter = nav.Select("//Dimension");
                while (nodeIter.MoveNext())
                {
                    list.Add(nodeIter.Current.GetAttribute("Name", ""));
                }
            }
            return list; 
        }

 
    }
}
