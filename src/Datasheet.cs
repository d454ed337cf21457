/*
 * Turns one datasheet from the datasheet service into an Excel workbook and carries the user's
 * commands on it back to that service. Initialize parses the service's XML, fetches each template
 * file, copies the first page's template to a temp path, opens it, and reorders, copies and
 * deletes its sheets to match the page list. GeneratePages must run after Initialize, because it
 * reads the page definitions, template paths and class views that Initialize collects. It pulls in
 * sheets from the other templates, names each sheet, and builds one Page per sheet in m_pages.
 * HookEvents then ties Excel's sheet-activate, before-close and workbook-activate events to this
 * object, and these events keep m_curPage current. Most other commands fill a CommonUtil format
 * string with m_ID and the current page's ID, post it through RequestDelegate and show the message
 * that comes back.
 */
namespace LorriNor
{
    using ExcelBandage;

    using Office = Microsoft.Office.Core;
    using Excel = Microsoft.Office.Interop.Excel;


    using System;
    using System.Text;
    using System.Collections;
    using System.Windows.Forms;
    using System.Xml.XPath;
    using System.Xml;
    using System.IO;
    using System.Diagnostics;
    using System.Web;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Holds the state of one open datasheet: its workbook, its pages in order, the current page
    /// and the flags parsed from the service. Disposing it disposes the pages and the
    /// custom-property helper and releases the workbook.
    /// </summary>
    internal class Datasheet : IDisposable
    {

        #region Properties

        /// <summary>
        /// Filled from the CurrentDimensionSet attribute in ParseMessage and pushed to the ribbon
        /// there; ApplicationWorkbookActivateHandler pushes the current datasheet's value again
        /// whenever a workbook is activated.
        /// </summary>
        private string m_DimensionSet;
        public string DimSet
        {
            get { return m_DimensionSet; }
            set { m_DimensionSet = value; }
        }

        /// <summary>
        /// Convert.ToInt32 turns a null string into 0 and throws FormatException for non-numeric
        /// text; the integer is cast with no range check, so any number becomes a DatasheetStatus
        /// value.
        /// </summary>
        static public DatasheetStatus getStatusFromID(string index)
        {
            return (DatasheetStatus)Convert.ToInt32(index);
        }

        public bool ISSHOWCLAIMED
        {
            get { return m_bShowClaimed; }
        }

        public string HelpUrl
        {
            get;
            private set;
        }

        /// <summary>
        /// The setter ignores null, so once a page has been copied this property can be replaced
        /// but never cleared through it; HandleCopyValueEvent is the shown caller.
        /// </summary>
        public Page COPIEDPAGE
        {
            get { return m_copiedPage; }
            set
            {
                if (value != null)
                {
                    m_copiedPage = value;
                }
            }
        }

        /// <summary>
        /// Null assignments are ignored here too, so the director set first stays until another
        /// non-null one is assigned; Workbook_BeforeClose and Issue use it without a null check.
        /// </summary>
        public DatasheetDirector DATASHEETDIRECTOR
        {
            get { return m_dataSheetDirector; }
            set
            {
                if (value != null)
                {
                    m_dataSheetDirector = value;
                }
            }
        }

        public bool RENAMEENABLED
        {
            get { return m_bRenameEnabled; }
            set { m_bRenameEnabled = value; }
        }

        public string LASTTITLE
        {
            get { return m_lastTitle; }
            set { m_lastTitle = value; }
        }

        public string LASTNAME
        {
            get { return m_lastName; }
            set { m_lastName = value; }
        }

        /// <summary>
        /// Stored inverted in m_LoadDataOnly, which starts false, so a new datasheet is
        /// interactive. When false, GeneratePages builds areas for every page and activates each
        /// sheet, and the sketch-saving steps on close are skipped.
        /// </summary>
        public bool InteractiveMode
        {
            get { return !m_LoadDataOnly; }
            set { m_LoadDataOnly = !value; }
        }

        /// <summary>
        /// Null until UpdateWorkbookStructure creates it during Initialize.
        /// </summary>
        public DocumentCustomProperty ZTXProps
        {
            get { return m_documentProp; }
        }

        public bool PrintLandscape
        {
            get { return m_bPrintLandscape; }
            set { m_bPrintLandscape = value; }
        }

        public bool IsMixedDatasheets
        {
            get { return m_bMixedDatasheets; }
            set { m_bMixedDatasheets = value; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Posts the datasheet ID as the whole request body to the list-template-pages method and
        /// parses the reply into pageArray. It returns false only when the post fails; an empty
        /// reply still yields true with whatever the parser added.
        /// </summary>
        private bool GetTemplatePages(ArrayList pageArray)
        {
            StringBuilder strbuilder = new StringBuilder();
            if (!RequestDelegate.GetInstance().
                PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN,
                CommonUtil.LISTTEMPLATEPAGES_REQUEST_METHOD,
                m_ID, strbuilder, true))
            {
                return false;
            }
            XPathHelper.GetInstance().ParsePagesFromServer(strbuilder.ToString(), pageArray);

            return true;
        }

        /// <summary>
        /// Linear search by exact, case-sensitive page name. The ref argument is overwritten on
        /// every pass, so on a false return it holds the last page examined, or stays unchanged
        /// when there are no pages; callers must test the result before using it.
        /// </summary>
        private bool FindPage(string pagename, ref Page page)
        {
            for (int i = 0; i < m_pages.Count; i++)
            {
                page = (Page)m_pages[i];
                if (page.PAGENAME == pagename)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Matches on the server page ID, not the sheet name, and stops at the first hit.
        /// </summary>
        private bool PageExist(string pageId)
        {
            for (int i = 0; i < m_pages.Count; i++)
            {
                if (((Page)m_pages[i]).ID == pageId)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Excel's Worksheets collection is 1-based, hence the loop from 1 to Count. The name test
        /// uses ==, so it is case-sensitive, unlike GetWorkSheetFromWorkBook.
        /// </summary>
        private bool WorksheetExist(string worksheetname)
        {
            for (int i = 1; i <= m_workbook.Worksheets.Count; i++)
            {
                var sheet = (Excel.Worksheet)m_workbook.Worksheets[i];
                if (sheet.Name == worksheetname)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds one INSERTPAGES_PAGE fragment per chosen template page, with the template ID
        /// HTML-encoded, joins them, and wraps them in an INSERTPAGES_REQUEST anchored on the
        /// current page. The reply text is not read; the result only says whether the post
        /// succeeded.
        /// </summary>
        private bool InsertPagesToWorkspace(bool bAfter, ArrayList pageArray)
        {
            var sbfPages = new StringBuilder();
            for (int i = 0; i < pageArray.Count; i++)
            {
                var pageString = new StringBuilder();
                pageString.AppendFormat(CommonUtil.INSERTPAGES_PAGE,
                    ((TemplatePage)pageArray[i]).m_ObjectId,
                    HttpUtility.HtmlEncode(((TemplatePage)pageArray[i]).m_TemplateId),
                    ((TemplatePage)pageArray[i]).m_TemplatePageId);
                sbfPages.Append(pageString);
            }

            var strInserted = new StringBuilder();
            var strInsertPages = new StringBuilder();
            // The flag is sent inverted: bAfter true becomes ZERO and false becomes ONE. MovePage
            // encodes its after/before choice the same way.
            strInsertPages.AppendFormat(CommonUtil.INSERTPAGES_REQUEST,
                                          m_ID,
                                          bAfter ? CommonUtil.ZERO : CommonUtil.ONE,
                                          m_curPage.ID,
                                          sbfPages.ToString());

            if (!RequestDelegate.GetInstance().PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN,
                 CommonUtil.INSERTPAGES_REQUEST_METHOD,
                 strInsertPages.ToString(), strInserted, true))
            {
                return false;
            }

            return true;
        }

        #endregion Methods

        #region privates


        /// <summary>
        /// Case-insensitive name match over the 1-based Worksheets collection; returns the first
        /// matching sheet or null. RenamePage relies on the case-insensitive test to reject names
        /// that differ from an existing sheet only in case.
        /// </summary>
        private Excel.Worksheet GetWorkSheetFromWorkBook(string sheetName)
        {
            for (int i = 1; i <= m_workbook.Worksheets.Count; i++)
            {
                var curSheet = (Excel.Worksheet)m_workbook.Worksheets[i];
                if (String.Compare(curSheet.Name, sheetName, true) == 0)
                {
                    return curSheet;
                }
            }
            return null;
        }

        /// <summary>
        /// An area counts as already listed when both its field ID and its page ID match a listed
        /// area, whatever object instance it is.
        /// </summary>
        private bool IsAreaExistInReport(IArea area)
        {
            for (int i = 0; i < m_reportAreas.Count; i++)
            {
                var curArea = (IArea)m_reportAreas[i];
                if (area.ID == curArea.ID && area.PAGE_ID == curArea.PAGE_ID)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion privates


        #region IDatasheet Members

        #region Properties

        /// <summary>
        /// The raw ID string from the service; Oid is its integer form.
        /// </summary>
        public string ID { get { return m_ID; } }

        public ArrayList PAGES { get { return m_pages; } }

        public DatasheetStatus STATUS { get { return m_status; } }

        public Excel.Workbook WORKBOOK { get { return m_workbook; } }

        public string FULLPATH { get { return m_fullpath; } set { m_fullpath = value; } }

        /// <summary>
        /// Reads true for both summary kinds parsed from the type attribute, but the setter only
        /// changes the plain-summary flag, so assigning false leaves a project summary reporting
        /// true.
        /// </summary>
        public bool ISSUMMARY { get { return m_bSummary || m_bProjectSummary; } set { m_bSummary = value; } }

        public bool ISProjectSummary { get { return m_bProjectSummary; } }

        public string NAME { get { return m_strName; } set { m_strName = value; } }

        public string TITLE { get { return m_strTitle; } set { m_strTitle = value; } }

        public bool READONLY { get { return m_bReadOnly; } set { m_bReadOnly = value; } }

        public bool SCOPED { get { return m_bScoped; } }

        public bool CONTINUOUS { get { return m_bContinuousSheet; } }

        public bool IsClosing { get { return m_workbookClosing; } }

        /// <summary>
        /// A null assignment is ignored, so the table can be replaced but never removed.
        /// </summary>
        public Hashtable QUANTITYTYPES { get { return m_QuantityTypes; } set { if (value != null) { m_QuantityTypes = value; } } }

        /// <summary>
        /// Set by GeneratePages to the XML it was given, so it holds the last document pages were
        /// generated from.
        /// </summary>
        public XPathDocument Document { get; set; }

        #endregion Properties

        /// <summary>
        /// Convert.ToInt32 throws for a non-numeric ID and returns 0 when the ID is null.
        /// </summary>
        public int Oid { get { return Convert.ToInt32(m_ID); } }

        public bool PrintFormatted { get; set; }

        /// <summary>
        /// Runs on every sheet activation in the workbook once HookEvents has attached it. It turns
        /// off screen updating, events, animations and automatic calculation, finds the Page for
        /// the activated sheet, makes it current, and builds its areas. Screen updating and events
        /// come back on in the finally block whichever way the method leaves, including the early
        /// returns.
        /// </summary>
        public void SheetActivateEventHandler(object Sh)
        {
            // The sender is first passed through ExcelBandageBase.Resolve, and the resolved object
            // is what the type checks below examine.
            Sh = ExcelBandageBase.Resolve(Sh);

            Page selectedpage = null;
            try
            {
                DatasheetFacade.GetInstance().SetScreenUpdating(false);
                //Since Office2010, the following attributies of Worksheet will be automatically set to default
                //even if they have been assigned with new value in the procedure or function that opened datasheet
                //EnableEvents
                //EnableAnimations
                //Calculation

                m_workbook.Application.EnableEvents = false;
                m_workbook.Application.EnableAnimations = false;
                m_workbook.Application.Calculation = Excel.XlCalculation.xlCalculationManual;

                // Only plain worksheets are pages, so chart sheets and other sheet types are left
                // alone; the finally block still turns events back on for them.
                if (!(Sh is Excel.Worksheet) || ((Excel.Worksheet)Sh).Type != Excel.XlSheetType.xlWorksheet)
                {
                    return;
                }

                // A sheet whose name matches no page, such as one the user added, leaves the
                // current page unchanged.
                if (!FindPage(((Excel.Worksheet)Sh).Name, ref selectedpage))
                {
                    return;
                }

                // The page becomes current before its areas are built, so even if GenerateAreas
                // fails or throws, m_curPage points at it and the catch block can use it.
                m_curPage = selectedpage;

                if (!selectedpage.GenerateAreas())
                {
                    return;
                }

                // Events come back on before the first sketch field is selected and the
                // page-linked ribbon buttons are refreshed; the finally block sets them on again
                // regardless.
                m_workbook.Application.EnableEvents = true;

                selectedpage.selectFirstSketchFieldIfAvailable();

                DatasheetFacade.GetInstance().InvalidateContextSensitiveButtonsLinkedToPage();
            }
            catch (Exception ex)
            {
                // A failure is reported to the user with the workbook window as owner, and the
                // datasheet is handed back to the director for recycling only when both a director
                // and a current page exist.
                ExceptionMessage.getInstance().ShowMsg("Select Page Failed",
                    ex, m_workbook.Application.Hwnd);
                if (this.DATASHEETDIRECTOR != null &&
                    this.m_curPage != null)
                {
                    this.DATASHEETDIRECTOR.RecyclingIfOpenFailed(this.m_curPage.DATASHEET);
                }
                MessageBox.Show(CommonUtil.ERR_OPEN_DATASHEET_FAILED,
                        CommonUtil.PRODUCTNAME, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally
            {
                // This always runs, so a failed activation never leaves Excel with events or
                // screen updating switched off.
                m_workbook.Application.EnableEvents = true;
                DatasheetFacade.GetInstance().SetScreenUpdating(true);
            }
        }

        /// <summary>
        /// Saves the OLE sketch objects of every page into the workspace once, before the workspace
        /// closes. It does nothing without a workbook, after a save has already started, or outside
        /// interactive mode.
        /// </summary>
        public void SaveSketchesBeforeCloseWorkspace()
        {
            if (m_workbook == null)
            {
                return;
            }
            // The flag is shared with Workbook_BeforeClose, so whichever of the two runs first
            // does the saving and the other skips it.
            if (m_bSaveSketchesBeforeCloseWorkspace)
            {
                return;
            }
            if (!InteractiveMode)
            {
                return;
            }

            try
            {
                DatasheetFacade.GetInstance().SetScreenUpdating(false);
                // The flag is set before the check on ENABLESAVESKETCH, so when sketch saving is
                // disabled the close handler also treats the save as done.
                m_bSaveSketchesBeforeCloseWorkspace = true;

                if (DatasheetFacade.GetInstance().ENABLESAVESKETCH)
                {
                    foreach (Page curPage in m_pages)
                    {
                        curPage.SaveChangesOfOLEObjectToWorkspace(false);
                    }
                }
            }
            catch (Exception)
            {
                // On failure the flag is cleared again so that a later call, or the close handler,
                // tries the save once more.
                m_bSaveSketchesBeforeCloseWorkspace = false;
                return;
            }
            finally
            {
                // The inner try keeps a failure to restore screen updating from escaping the
                // finally block and hiding the earlier return.
                try
                {
                    DatasheetFacade.GetInstance().SetScreenUpdating(true);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Excel's before-close handler. It never cancels the close; it saves sketches if no one
        /// has yet, tells the service the document is closed, removes this datasheet from the
        /// director's list, and marks the workbook saved so Excel does not ask to save the
        /// temporary copy.
        /// </summary>
        private void Workbook_BeforeClose(ref Boolean Cancel)
        {
            // Set first so that every return path below lets the close proceed.
            Cancel = false;
            if (m_workbook == null)
            {
                return;
            }
            // A second BeforeClose for the same workbook, for example when Excel raises it again,
            // returns at once instead of posting the close request twice.
            if (m_workbookClosing)
            {
                return;
            }
            try
            {
                DatasheetFacade.GetInstance().SetScreenUpdating(false);
                #region ClosingOps
                // Set before any other step, so UpdateFieldValue ignores updates arriving while
                // the workbook is going away, and IsClosing reports true.
                m_workbookClosing = true;

                // Same conditions as SaveSketchesBeforeCloseWorkspace, written inline because this
                // handler has already set m_workbookClosing.
                if ((InteractiveMode) && (DatasheetFacade.GetInstance().ENABLESAVESKETCH) && (!m_bSaveSketchesBeforeCloseWorkspace))
                {
                    foreach (Page curPage in m_pages)
                    {
                        curPage.SaveChangesOfOLEObjectToWorkspace(false);
                    }
                    m_bSaveSketchesBeforeCloseWorkspace = true;
                }

                try
                {
                    // Errors from the close request are swallowed so the datasheet is still
                    // removed from the director's list below.
                    Close();
                }
                catch (Exception)
                {
                }

                // After this the director no longer tracks the datasheet; a failure before it is
                // shown to the user and leaves the datasheet in the list.
                m_dataSheetDirector.DATASHEETS.Remove(this);
            }
                #endregion ClosingOps
            catch (Exception ex)
            {
                ExceptionMessage.getInstance().ShowMsg("Close Datasheet Failed", ex, m_workbook.Application.Hwnd);
            }
            finally
            {
                try
                {
                    // Marking the workbook saved and turning alerts off keeps Excel from prompting
                    // to save the temp copy; errors here are swallowed because the workbook may
                    // already be partly torn down.
                    m_workbook.Saved = true;
                    m_workbook.Application.DisplayAlerts = false;

                    DatasheetFacade.GetInstance().SetScreenUpdating(true);
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion IDatasheet Members

        #region Variables
        /// <summary>
        /// Set from the STATUS attribute in ParseMessage; it selects the file-name suffix in
        /// Initialize, whether check numbers are read, which annotations are allowed, and the
        /// status number sent by Close.
        /// </summary>
        DatasheetStatus m_status;
        /// <summary>
        /// The service's document ID as text; every request in this class is keyed on it.
        /// </summary>
        string m_ID;
        Excel.Workbook m_workbook;
        /// <summary>
        /// True from the start of Workbook_BeforeClose onward; it guards the close handler against
        /// re-entry and makes UpdateFieldValue a no-op.
        /// </summary>
        bool m_workbookClosing;
        bool m_LoadDataOnly;
        /// <summary>
        /// Shared guard between SaveSketchesBeforeCloseWorkspace and Workbook_BeforeClose so the
        /// sketch save runs once.
        /// </summary>
        bool m_bSaveSketchesBeforeCloseWorkspace;
        /// <summary>
        /// The page the user is working on. Sheet activation, GeneratePages, UpdateFieldValue,
        /// SetCurrentPage and UpdatePagesStyle change it, and most page-level commands read it
        /// without a null check.
        /// </summary>
        Page m_curPage;
        string m_fullpath;
        bool m_bShowClaimed;
        bool m_bSummary;
        bool m_bProjectSummary;
        string m_strName;
        /// <summary>
        /// Set only through SetCompareInfo; when non-null, GeneratePages passes the compare target
        /// to each page and does not load the first page's own data.
        /// </summary>
        string m_comparedDocID;
        string m_comparedDocStatus;
        string m_strTitle;
        bool m_bReadOnly;
        Page m_copiedPage;
        DatasheetDirector m_dataSheetDirector;
        bool m_bContinuousSheet;
        bool m_bPrintLandscape;
        bool m_bMixedDatasheets;
        DocumentCustomProperty m_documentProp;

        /// <summary>
        /// Pages in workbook order as GeneratePages created them; FindPage, PageExist, the update
        /// methods and Dispose walk this list.
        /// </summary>
        ArrayList m_pages = new ArrayList();


        /// <summary>
        /// Fields the user has picked for the ad hoc report, unique by field ID and page ID;
        /// GenerateReport reads them.
        /// </summary>
        ArrayList m_reportAreas = new ArrayList();

        /// <summary>
        /// Starts true; ParseMessage clears it unless the scoped attribute is ONE. When false, the
        /// radio group and check box updates are ignored.
        /// </summary>
        bool m_bScoped = true;
        /// <summary>
        /// Holds the last after/before choice from the insert-page dialog.
        /// </summary>
        bool m_bAfter = true;
        bool m_bRenameEnabled = true;
        string m_lastTitle = CommonUtil.NOTHING;
        string m_lastName = CommonUtil.NOTHING;


        /// <summary>
        /// Clones of each page element from the service XML, in document order; GeneratePages
        /// builds one Page per entry.
        /// </summary>
        List<XPathNavigator> m_PageDefinitions = new List<XPathNavigator>();
        /// <summary>
        /// Sheet names given out during one GeneratePages run, used to detect name clashes; cleared
        /// at the start of each run.
        /// </summary>
        List<string> m_pageNames = new List<string>();
        /// <summary>
        /// Template ID of the first page in the service message; its template is the workbook that
        /// is opened, and all other templates are merged into it.
        /// </summary>
        string m_baseTemplateName = string.Empty;
        /// <summary>
        /// Counts how often each template page appears, keyed by template ID and template page ID
        /// joined with no separator, so "T1" plus "12" and "T11" plus "2" share a key.
        /// </summary>
        IDictionary<string, uint> m_TemplateRepeatitionCounter = new Dictionary<string, uint>();
        /// <summary>
        /// Maps a 0-based position among the base-template pages to a template page ID. The second
        /// and later uses of the same template page get the value "d-" plus the ID, marking a sheet
        /// that must be copied. Example: pages 5, 7, 5 give {0: "5", 1: "7", 2: "d-5"}.
        /// </summary>
        SortedDictionary<int, string> m_indexidpair = new SortedDictionary<int, string>();

        Hashtable m_repeatTempPageIds = new Hashtable();

        /// <summary>
        /// True for every status except CURRENT; only then are check numbers read from the page
        /// elements and passed when fetching templates.
        /// </summary>
        bool m_getCheckNum = true;
        /// <summary>
        /// Template ID to check number, one entry per distinct template ID; the first page seen
        /// with that template supplies the check number.
        /// </summary>
        Hashtable m_tempIDcheckNumPairs = new Hashtable();

        //store template ID and file path
        Hashtable m_filePaths = new Hashtable();

        /// <summary>
        /// Template name to class view name, filled from the base workbook in
        /// UpdateWorkbookStructure and from each merged template in FixWorkbook; GeneratePages
        /// looks up each page's view here.
        /// </summary>
        Hashtable m_classView = new Hashtable();

        /// <summary>
        /// Replaced only through the QUANTITYTYPES property, which ignores null.
        /// </summary>
        Hashtable m_QuantityTypes = new Hashtable();

        #endregion Variables

        #region Constructor and Inialization

        /// <summary>
        /// Both flags already default to false; the constructor only makes that explicit.
        /// Initialize does the real set-up.
        /// </summary>
        public Datasheet()
        {
            m_workbookClosing = false;
            m_bSaveSketchesBeforeCloseWorkspace = false;
        }

        /// <summary>
        /// Standard dispose pattern: the finalizer is suppressed once cleanup has run here.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The page-definition and page-name lists are cleared only on an explicit Dispose. Pages,
        /// the custom-property helper and the workbook are cleaned up on both the explicit and the
        /// finalizer path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_PageDefinitions.Clear();
                m_pageNames.Clear();
            }

            // Entries that are not Page objects are skipped; the list is emptied after each page
            // is disposed.
            if (m_pages != null)
            {
                for (int i = 0; i < m_pages.Count; i++)
                {
                    var curPage = m_pages[i] as Page;
                    if (curPage != null)
                    {
                        curPage.Dispose();
                    }
                }
                m_pages.Clear();
            }

            if (m_documentProp != null)
            {
                m_documentProp.Dispose();
            }

            // Errors releasing the workbook are swallowed so Dispose never throws.
            try
            {
                if (m_workbook != null)
                {
                    m_workbook.Release(true);
                }
            }
            catch (Exception)
            {
            }
        }

        ~Datasheet()
        {
            Dispose(false);
        }

        /// <summary>
        /// Builds the workbook for a datasheet from the service's XML: parse the message, fetch
        /// every template file, copy the base template to a file named after the datasheet, open
        /// it, and reshape its sheets. It throws ApplicationException when parsing fails, no
        /// template is listed, no template path is recorded, or no workbook was opened.
        /// GeneratePages must follow it.
        /// </summary>
        public void Initialize(XPathDocument xpathdoc, Excel.Workbooks wbs)
        {
            //Parse page info
            if (!ParseMessage(xpathdoc))
            {
                throw new ApplicationException("ParseMessage failed.");
            }

            // With no page elements, the template table stays empty and there is nothing to open.
            if (m_tempIDcheckNumPairs.Count == 0)
            {
                throw new ApplicationException("Failed to find ZTX template.");
            }

            // Hashtable enumeration order is unspecified, so template files are fetched in no
            // particular order; only the base template is opened here.
            var enumerator = m_tempIDcheckNumPairs.GetEnumerator();
            bool baseOpened = false;
            string shortTitle;
            // a stored revision is named by its status too, so that it can be open beside the current datasheet
            string fullTitle = TruncateTitle(m_status == DatasheetStatus.CURRENT ? m_strTitle : m_strTitle + " " + new[] { "", "", CommonUtil.SUBMITTED, CommonUtil.CHECKED, CommonUtil.ISSUED }[(int)m_status], out shortTitle);
            // FULLPATH takes the temp-folder path with the cleaned title. The short name returned
            // alongside it is what FileKeeper records.
            this.FULLPATH = fullTitle;

            while (enumerator.MoveNext())
            {
                // An empty check number here means the datasheet is in CURRENT status, because
                // ParseMessage stored empty strings in that case.
                string strcheckNumber = enumerator.Value.ToString().Trim();
                string templateid = enumerator.Key.ToString();

                string ztxPath = string.Empty;
                // Fetches or locates the template file and returns its local path; an empty path
                // means no file, and such a template is recorded but never opened.
                ztxPath = RequestDelegate.GetInstance().GetZTXTemplate(templateid, strcheckNumber);

                // Paths are recorded for every template so FixWorkbook can open the non-base ones
                // in GeneratePages.
                if (!m_filePaths.ContainsKey(templateid))
                {
                    m_filePaths.Add(templateid, ztxPath);
                }

                // Only the template whose ID matches the base name, compared without case, becomes
                // the workbook. The others wait for GeneratePages, which merges their sheets one
                // page at a time.
                if (String.Compare(m_baseTemplateName, templateid, true) == 0 && ztxPath.Length != 0)
                {
                    // Events are turned off before Excel opens the file so workbook events do not
                    // fire during the open.
                    wbs.Application.EnableEvents = false;

                    // The first matching template is copied and opened as a file; a later ID that
                    // also matches the base name, differing only in case, gets a new workbook
                    // created from its template instead.
                    if (baseOpened)
                    {
                        m_workbook = wbs.Add(ztxPath);
                    }
                    else
                    {
                        // File.Copy without the overwrite flag throws when the target exists, so a
                        // leftover copy from an earlier open is deleted first; File.Delete does
                        // nothing if the file is absent.
                        File.Delete(fullTitle);
                        File.Copy(ztxPath, fullTitle);
                        FileKeeper.GetInstance().SetFileInfo(shortTitle, fullTitle);

                        // Runs before the open so Excel always opens the file in the macro-enabled
                        // format its .xlsm name promises.
                        ConvertToXlsmIfNeeded(wbs, fullTitle);

                        m_workbook = wbs.Open(fullTitle, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                            Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                            Type.Missing, Type.Missing, Type.Missing);
                        baseOpened = true;
                    }
                }
            }

            // Reached only when no template ID was enumerated at all.
            if (m_filePaths.Count == 0)
            {
                throw new ApplicationException("Failed to find ZTX template.");
            }

            if (m_workbook == null)
            {
                throw new ApplicationException("Failed to create workbook.");
            }

            Excel._Application app = m_workbook.Application;

            // These application settings stay in force for UpdateWorkbookStructure, which moves,
            // copies and deletes many sheets.
            app.DisplayAlerts = false;
            app.EnableEvents = false;
            app.EnableAnimations = false;
            app.Calculation = Excel.XlCalculation.xlCalculationManual;

            // Must run with m_indexidpair already filled by ParseMessage, since it places sheets
            // by those positions.
            UpdateWorkbookStructure();

            // Releases only this local reference to the application object; the workbook keeps its
            // own.
            app.Release(false);
        }

        // ZTXs may have been saved as xls format file,
        // need to convert their formats into xlsm for 2007 and beyond
        private void ConvertToXlsmIfNeeded(Excel.Workbooks wbs, string xlsmPath)
        {
            // xlsm format always starts with 'PK' chars (ascii 80,75)
            byte[] tstHdr = new byte[2];
            // Reads the first two bytes of the copied template. A file shorter than two bytes
            // leaves the buffer zeroed, matches neither header, and is left as it is.
            using (FileStream fs = File.OpenRead(xlsmPath))
            {
                fs.Read(tstHdr, 0, 2);
                if (tstHdr[0] == 0x50 && tstHdr[1] == 0x4B)
                    return;
            }

            // check for OLE doc (xls), ascii, 208, 207, else punt...
            if (tstHdr[0] == 0xD0 && tstHdr[1] == 0xCF)
            {
                // An old binary-format file is renamed to .xls, opened, saved back under the
                // original path in the macro-enabled Open XML format, closed, and the .xls copy
                // removed.
                string xlsPath = Path.ChangeExtension(xlsmPath, "xls");
                // File.Move fails when the target exists, so any leftover .xls from an earlier run
                // is deleted first.
                File.Delete(xlsPath);
                File.Move(xlsmPath, xlsPath);
                Excel.Workbook xlsWb = wbs.Open(xlsPath, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing);
                // Saving to xlsmPath recreates the file the caller will open next, now in the
                // format its name says.
                xlsWb.SaveAs(xlsmPath, Excel.XlFileFormat.xlOpenXMLWorkbookMacroEnabled, Type.Missing, Type.Missing, Type.Missing,
                    false, Excel.XlSaveAsAccessMode.xlNoChange, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing);

                xlsWb.Close(false, Type.Missing, Type.Missing);
                // The intermediate .xls is no longer needed once the converted copy exists and the
                // workbook opened from it is closed.
                File.Delete(xlsPath);
            }
        }

        /// <summary>
        /// Reshapes the opened base workbook to match the page list. It reads the workbook's custom
        /// properties to learn which sheet holds which template page, records the class view and
        /// help URL, and marks the document connected. It then walks m_indexidpair in position
        /// order, copying sheets for repeated pages and moving sheets into place, and finally
        /// deletes every sheet that no listed page uses.
        /// </summary>
        private void UpdateWorkbookStructure()
        {
            Hashtable templateHash = new Hashtable();

            m_documentProp = new DocumentCustomProperty();
            // When the custom properties cannot be parsed, the workbook is left unchanged, though
            // m_documentProp still holds the new helper.
            if (!m_documentProp.ParseCustomProperties(m_workbook))
            {
                return;
            }

            // Sheet name to template page ID, as stored in the workbook's own properties.
            templateHash = m_documentProp.TEMPLATEPAGEIDS;

            // Collect the class view info for each template
            string templateName;
            string viewName;
            // Records the base template's class view once; FixWorkbook adds the views of merged
            // templates.
            m_documentProp.getBaseTemplateNames(m_workbook, out templateName, out viewName);
            if (!m_classView.Contains(templateName))
            {
                m_classView.Add(templateName, viewName);
            }

            // Collect help url value from ds template if page level exports is on
            // Assume URL is in the datasheet independent of pages
            if (string.IsNullOrEmpty(HelpUrl))
            {
                // Only the first template that supplies a help URL sets it; FixWorkbook also fills
                // it when it is still empty.
                HelpUrl = m_documentProp.getHelpUrl(m_workbook);
            }

            // The connected marker is written before any sheet moves, using the status parsed in
            // ParseMessage.
            SetPropertyToConnected();

            Excel.Sheets shs = m_workbook.Worksheets;
            // SortedDictionary enumerates keys in ascending order, so sheets are placed from the
            // first position onward, and each step sees the earlier positions already settled.
            IDictionaryEnumerator enumerator = m_indexidpair.GetEnumerator();
            while (enumerator.MoveNext())
            {
                int targetposition = Convert.ToInt32(enumerator.Key);
                int targetid = 0;
                bool bTarIsExtra = false;
                // Any value starting with "d" is treated as the "d-" form: Substring(2) drops the
                // two-character prefix, so "d-5" gives page 5 and marks it as a repeat that needs
                // its own copy.
                if (!enumerator.Value.ToString().StartsWith("d"))
                {
                    targetid = Convert.ToInt32(enumerator.Value);
                }
                else
                {
                    targetid = Convert.ToInt32(enumerator.Value.ToString().Substring(2));
                    bTarIsExtra = true;
                }

                // Looks up which sheet holds the template page; a page with no sheet in the
                // template is skipped.
                string srcSheetName = GetTargetWorksheetName(templateHash, targetid);

                if (srcSheetName.Length != 0)
                {
                    //The source position
                    var srcSheet = (Excel.Worksheet)shs[srcSheetName];

                    // Excel's Index is 1-based and the target position is 0-based, so a sheet at
                    // Index 3 is already in place for position 2 and needs no work.
                    if (!targetposition.Equals(srcSheet.Index - 1))
                    {
                        //The target workbook
                        Excel.Worksheet nextSheet = null;
                        Excel.Worksheet prevSheet = null;
                        // For a repeated page the source sheet stays where it is, and a copy is
                        // made for the new position.
                        if (bTarIsExtra)
                        {
                            prevSheet = (Excel.Worksheet)shs[targetposition];
                            // Copying after the sheet at 1-based index targetposition puts the
                            // copy at 1-based targetposition + 1, which is the 0-based
                            // targetposition. Example: target 2 copies after sheet 2, and the copy
                            // becomes sheet 3.
                            srcSheet.Copy(System.Reflection.Missing.Value, prevSheet);
                            if (shs.Count >= targetposition + 1)
                            {
                                var copiedSheet = (Excel.Worksheet)shs[targetposition + 1];
                                var customProps = copiedSheet.CustomProperties;

                                // Sheet copies do not carry the source's custom properties here,
                                // so each is added to the copy by hand; the copy is found at the
                                // index computed above.
                                foreach (Excel.CustomProperty order in srcSheet.CustomProperties)
                                {
                                    customProps.Add(order.Name, order.Value);
                                    order.Release();
                                }
                                copiedSheet.Release();
                            }
                        }
                        else
                        {
                            // Note the names: nextSheet is given the sheet before the source and
                            // prevSheet the sheet after it. Both flags start true and are cleared
                            // when a neighbour is not the page that belongs beside the source.
                            bool bMoveForward = true;
                            bool bMoveBackward = true;

                            //Judge if the move operation is correct now
                            nextSheet = (Excel.Worksheet)srcSheet.Previous;
                            prevSheet = (Excel.Worksheet)srcSheet.Next;

                            // With a sheet before the source, that sheet's target position must be
                            // exactly one less than the source's target, or the source is out of
                            // place. A name not found in the table is tried again without Excel's
                            // " (n)" copy suffix; if no suffix can be stripped, this position is
                            // skipped.
                            if (nextSheet != null)
                            {
                                string sheetName = nextSheet.Name;
                                if (!templateHash.ContainsKey(sheetName))
                                {
                                    sheetName = GetNonDuplicateName(sheetName);
                                    if (sheetName.Length == 0)
                                    {
                                        continue;
                                    }
                                }
                                string sheetId = templateHash[sheetName].ToString();
                                int nextPos = GetWorksheetPosition(m_indexidpair, sheetId);
                                // Example: target 3 needs the sheet before it to belong at 2; if
                                // it belongs at 5, the source must move.
                                if (nextPos != targetposition - 1)
                                {
                                    bMoveForward = false;
                                }
                            }
                            else
                            {
                                // The source is the first sheet, so only the sheet after it is
                                // checked: it must belong at the source's target plus one.
                                string sheetId = templateHash[prevSheet.Name].ToString();
                                int prevPos = GetWorksheetPosition(m_indexidpair, sheetId);
                                if (prevPos != targetposition + 1)
                                {
                                    bMoveBackward = false;
                                }
                            }


                            // The source moves when the sheet before it is wrong, or, for a first
                            // sheet, when the sheet after it is wrong. The middle test never adds
                            // a case, because it needs bMoveForward false, which the last test
                            // already covers.
                            if (((nextSheet == null) && (!bMoveBackward)) ||
                                ((prevSheet == null) && (!bMoveForward)) ||
                                (!bMoveForward))
                            {
                                //Move the source page to the target, if the position is not correct.
                                if (targetposition == 0)
                                {
                                    // Position 0 means the very front, so the sheet is moved
                                    // before the current first sheet.
                                    prevSheet = (Excel.Worksheet)shs[1];
                                    srcSheet.Move(prevSheet, System.Reflection.Missing.Value);

                                }
                                else
                                {
                                    // Moving after the sheet at 1-based index targetposition lands
                                    // the source at 0-based targetposition, as for the copy above.
                                    nextSheet = (Excel.Worksheet)shs[targetposition];
                                    srcSheet.Move(System.Reflection.Missing.Value, nextSheet);
                                }
                            }
                        }
                        // These references are COM objects taken in this iteration and are
                        // released before the next one.
                        srcSheet.Release();
                        if (nextSheet != null)
                            nextSheet.Release();
                        if (prevSheet != null)
                            prevSheet.Release();
                    }
                }
            }

            // Second pass: every sheet whose name, with or without a " (n)" suffix, is not in the
            // template table is deleted. So is every sheet whose template page no position lists;
            // a page listed only in "d-" form is still kept by its plain entry.
            foreach (Excel.Worksheet wsSrc in shs)
            {
                String s = wsSrc.Name;
                if (!templateHash.ContainsKey(s))
                {
                    s = GetNonDuplicateName(s);
                }

                // GetNonDuplicateName returns an empty string for names without a trailing ")", so
                // such unknown sheets are deleted too.
                if (s.Length == 0 || !templateHash.ContainsKey(s))
                {
                    wsSrc.Delete();
                }
                else
                {
                    string pid = templateHash[s].ToString();
                    if (!m_indexidpair.ContainsValue(pid))
                    {
                        wsSrc.Delete();
                    }
                    wsSrc.Release();
                }
            }
            shs.Release();
        }

        /// <summary>
        /// Reverse lookup in the sheet-name-to-ID table: returns the first sheet name whose value
        /// converts to targetid, or an empty string when none does. Values are converted with
        /// Convert.ToInt32, so they must be numeric.
        /// </summary>
        private string GetTargetWorksheetName(Hashtable pair, int targetid)
        {
            IDictionaryEnumerator enumerator = pair.GetEnumerator();
            while (enumerator.MoveNext())
            {
                string sheetName = enumerator.Key.ToString();
                if (Convert.ToInt32(enumerator.Value).Equals(targetid))
                {
                    return sheetName;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Finds the 0-based position of a template page ID. When the plain ID is not present, the
        /// "d-" form is tried, so a page listed only as a repeat is still found. Returns -1 if
        /// neither form appears; with {0: "5", 2: "d-9"}, looking up "9" returns 2.
        /// </summary>
        private int GetWorksheetPosition(SortedDictionary<int, string> pair, string pageId)
        {
            if (!pair.ContainsValue(pageId))
            {
                pageId = "d-" + pageId;
            }
            IDictionaryEnumerator enumerator = pair.GetEnumerator();
            while (enumerator.MoveNext())
            {
                int pos = Convert.ToInt32(enumerator.Key);
                string id = enumerator.Value.ToString();

                if (id.Equals(pageId))
                {
                    return pos;
                }
            }
            return -1;
        }

        /// <summary>
        /// Strips an Excel-style copy suffix: "Data (2)" gives "Data", cut at the last "(" with
        /// trailing whitespace trimmed. A name not ending in ")" gives an empty string, which
        /// callers read as no match.
        /// </summary>
        private string GetNonDuplicateName(string orgname)
        {
            string replacename = string.Empty;
            if (orgname.EndsWith(")"))
            {
                int number = orgname.LastIndexOf('(');
                replacename = orgname.Substring(0, number).TrimEnd(new char[0]);
            }
            return replacename;
        }

        /// <summary>
        /// Counts one more occurrence of the template page; the first sighting stores 1.
        /// </summary>
        private void CountTemplates(string templateId, string templatePageId)
        {
            string keyname = templateId + templatePageId;
            if (m_TemplateRepeatitionCounter.ContainsKey(keyname))
            {
                m_TemplateRepeatitionCounter[keyname]++;
            }
            else
            {
                m_TemplateRepeatitionCounter.Add(keyname, 1);
            }
        }

        //Parse the message from AZDBDataSheet service
        private bool ParseMessage(XPathDocument xpathdoc)
        {
            // Reads the document element and its page elements from the service XML into this
            // object's fields. Returns false when the element is missing or has no attributes.
            // Every list it fills is cleared first, so calling it again starts from scratch.
            bool bRet = false;
            string typeVal = string.Empty;
            string scopedVal = string.Empty;
            string templatePgID = string.Empty;
            string showClaim = string.Empty;
            string readOnly = string.Empty;
            {
                XPathNavigator xpathNavi = xpathdoc.CreateNavigator();
                XPathExpression xpathexpr = XPathExpression.Compile(CommonUtil.DOCUMENT_NODE_PATH);
                XPathNavigator navigator = xpathNavi.SelectSingleNode(xpathexpr);

                // A missing document element leaves bRet false, so the method returns false below.
                if (navigator != null)
                {
                    if (navigator.HasAttributes)
                    {
                        //Get datasheet id
                        m_strName = navigator.GetAttribute(CommonUtil.NAME, CommonUtil.NOTHING);
                        // NAME, ID and the dimension set are read straight from attributes;
                        // GetAttribute returns an empty string for a missing attribute.
                        m_ID = navigator.GetAttribute(CommonUtil.DOCUMENTID, CommonUtil.NOTHING);
                        m_DimensionSet = navigator.GetAttribute("CurrentDimensionSet", String.Empty);
                        // The ribbon's dimension set follows the datasheet being parsed.
                        Connect.RibbonMgr.DimSet = m_DimensionSet;

                        //Get the page and the template information
                        m_status = getStatusFromID(navigator.GetAttribute(CommonUtil.STATUS, CommonUtil.NOTHING));
                        // Check numbers are collected only for stored revisions, so for a CURRENT
                        // datasheet every stored check number is an empty string.
                        m_getCheckNum = !(m_status == DatasheetStatus.CURRENT);

                        //Get the datasheet title
                        m_strTitle = navigator.GetAttribute(CommonUtil.TITLE, CommonUtil.NOTHING);

                        //Fix the path cannot be saved issue
                        //Remove the path splitter
                        char splitter = Path.PathSeparator;
                        // Every Path.PathSeparator character is removed from the title before it
                        // becomes part of a file name.
                        m_strTitle = m_strTitle.Replace(splitter.ToString(), String.Empty);

                        //Get the datasheet type
                        typeVal = navigator.GetAttribute(CommonUtil.TYPE, CommonUtil.NOTHING);

                        //Get the information for whether scoped or not
                        scopedVal = navigator.GetAttribute(CommonUtil.SCOPED, CommonUtil.NOTHING);

                        //Get the information for whether show claimed object
                        showClaim = navigator.GetAttribute(CommonUtil.SHOWCLAIMED, CommonUtil.NOTHING);

                        //Get the information for whether read-only or not
                        readOnly = navigator.GetAttribute(CommonUtil.READONLY, CommonUtil.NOTHING);

                        //Get the page from the stream xml returned by server
                        XPathNodeIterator nodeIterator =
                          navigator.SelectDescendants(CommonUtil.PAGE, CommonUtil.NOTHING, false);

                        // All page-derived state is reset before the loop so a second parse does
                        // not mix old and new pages.
                        m_PageDefinitions.Clear();
                        m_tempIDcheckNumPairs.Clear();
                        m_indexidpair.Clear();
                        m_TemplateRepeatitionCounter.Clear();
                        m_repeatTempPageIds.Clear();
                        int pagecount = 0;
                        string tempPgId = string.Empty;
                        int index = 0;
                        while (nodeIterator.MoveNext())
                        {
                            XPathNavigator tempNavigator = nodeIterator.Current;
                            string templatePageID = tempNavigator.GetAttribute(CommonUtil.TEMPLATEPAGEID, CommonUtil.NOTHING);
                            // The navigator is cloned because the iterator's Current moves on with
                            // each MoveNext; the clone keeps pointing at this page element for
                            // GeneratePages.
                            XPathNavigator clonedNavigator = tempNavigator.Clone();
                            m_PageDefinitions.Add(clonedNavigator);

                            string templatename = tempNavigator.GetAttribute(CommonUtil.TEMPLATEID, CommonUtil.NOTHING);
                            CountTemplates(templatename, templatePageID);
                            // The first page's template becomes the base template, so page 0
                            // always belongs to the base workbook; GeneratePages depends on this
                            // when it reaches back to sheet i for later pages.
                            if (pagecount == 0)
                            {
                                m_baseTemplateName = templatename;
                            }
                            if (String.Compare(m_baseTemplateName, templatename, true) == 0)
                            {
                                // The first use of a template page gets its plain ID, and later
                                // uses get "d-" plus the ID. Example: pages 5, 7, 5 of the base
                                // template give "5", "7", "d-5".
                                if (!m_indexidpair.ContainsValue(templatePageID))
                                {
                                    m_indexidpair.Add(index, templatePageID);
                                }
                                else
                                {
                                    m_indexidpair.Add(index, "d-" + templatePageID);
                                }
                                // The position advances only for base-template pages, so positions
                                // count base pages only and skip merged ones.
                                index++;
                            }

                            string checknumber = string.Empty;

                            if (m_getCheckNum)
                            {
                                checknumber = tempNavigator.GetAttribute(CommonUtil.CHECKNUMBER, CommonUtil.NOTHING);
                            }

                            // Only the first check number seen for a template is kept.
                            if (!m_tempIDcheckNumPairs.Contains(templatename))
                            {
                                m_tempIDcheckNumPairs.Add(templatename, checknumber);
                            }

                            tempPgId = templatePageID;
                            pagecount++;
                        }
                        bRet = true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            if (!bRet)
            {
                return false;
            }

            // Type TWO marks a summary sheet and THREE a project summary; any other value,
            // including a missing attribute, clears both flags.
            m_bSummary = true;
            if (!typeVal.Equals(CommonUtil.TWO))
            {
                m_bSummary = false;
            }

            m_bProjectSummary = true;
            if (!typeVal.Equals(CommonUtil.THREE))
            {
                m_bProjectSummary = false;
            }

            // Scoped stays true only when the attribute is exactly ONE.
            if (!scopedVal.Equals(CommonUtil.ONE))
            {
                m_bScoped = false;
            }

            // The claimed and read-only flags are only ever set here, never cleared, so a value
            // from an earlier parse survives a later message that omits it.
            if (showClaim.Equals(CommonUtil.ONE))
            {
                m_bShowClaimed = true;
            }

            if (readOnly.Equals(CommonUtil.ONE))
            {
                m_bReadOnly = true;
            }
            return bRet;
        }

        /// <summary>
        /// Does nothing until UpdateWorkbookStructure has created the property helper.
        /// </summary>
        public void SetConnectedProperty(string strVal)
        {
            if (m_documentProp != null)
            {
                m_documentProp.SetConnectedProperty(strVal);
            }
        }

        /// <summary>
        /// Builds a safe file name for the datasheet and returns the full temp-folder path. The
        /// short name goes out through newTitle. Arrows become " to ", colons commas, and square
        /// brackets round ones. The title is shortened to 80 characters, wrapped with the datasheet
        /// ID and the xlsm extension, and stripped of every invalid file-name or path character.
        /// </summary>
        public string TruncateTitle(string oldTitle, out string newTitle)
        {
            string newstring = oldTitle;
            newstring = newstring.Replace("->", " to ");
            newstring = newstring.Replace(":", ",");
            newstring = newstring.Replace("[", "(");
            newstring = newstring.Replace("]", ")");

            StringBuilder titleString = new StringBuilder();
            titleString.Append(CommonUtil.LEFTBRACKET);
            // The 80-character limit applies to the title only; the ID and extension are appended
            // after it.
            titleString.Append(EllipseName(newstring, 80));
            titleString.Append("(DatasheetID=");
            titleString.Append(m_ID);
            titleString.Append(CommonUtil.RIGHTBRACKET);
            titleString.Append(CommonUtil.RIGHTBRACKET);
            titleString.Append(CommonUtil.XLSM_EXT);

            string returnString = titleString.ToString();

            // Characters are removed, not replaced, so a title made only of invalid characters
            // leaves little more than the ID part.
            char[] invalidChars = Path.GetInvalidFileNameChars();
            foreach (char invalidChar in invalidChars)
            {
                returnString = returnString.Replace(invalidChar.ToString(), string.Empty);
            }

            char[] invalidPathChars = Path.GetInvalidPathChars();
            foreach (char invalidPathChar in invalidPathChars)
            {
                returnString = returnString.Replace(invalidPathChar.ToString(), string.Empty);
            }

            newTitle = returnString;

            // TEMPPATH is joined by plain concatenation, so it must already end with a directory
            // separator.
            return GlobalConfig.GetInstance().TEMPPATH + returnString;
        }

        //Truncate string to specified length with elipsis contained inside
        static private string EllipseName(string longName, int len)
        {
            // Names up to len characters come back unchanged; longer ones keep their first and
            // last halves around "...".
            if (longName.Length <= len)
            {
                return longName;
            }

            int len_of_ellipsis = "...".Length;

            len -= len_of_ellipsis;		// Allow for ellipsis appended
            StringBuilder newstr = new StringBuilder();
            // With len 80 and a 100-character name, len becomes 77 and 77 / 2 = 38, so the result
            // is 38 + 3 + 38 = 79 characters; integer division can make it one shorter than len.
            newstr.Append(longName.Substring(0, (len / 2)));
            newstr.Append("...");
            newstr.Append(longName.Substring(longName.Length - (len / 2), len / 2));
            return newstr.ToString();
        }

        /// <summary>
        /// Builds the Page objects after Initialize. Each page definition is matched to worksheet i
        /// + 1 and given its page name; a sheet for a page from another template is first merged in
        /// after sheet i. For interactive use only the first page loads data and builds areas,
        /// unless bOpenAll is set. Any failure is rethrown with the message and stack trace, and
        /// screen updating is restored.
        /// </summary>
        public IEnumerable<Page> GeneratePages(XPathDocument xpathDoc, bool bOpenAll)
        {
            // Kept so other code can reach the XML the pages were generated from.
            Document = xpathDoc;
            var retPgs = new List<Page>();
            try
            {
                DatasheetFacade.GetInstance().SetScreenUpdating(false);

                Page lastpage = null;
                m_pageNames.Clear();
                List<string> arrWS = new List<string>();
                foreach (Excel.Worksheet wsWith in m_workbook.Worksheets)
                    arrWS.Add(wsWith.Name);
                for (int i = 0; i < m_PageDefinitions.Count; i++)
                {
                    XPathNavigator tempNavigator = m_PageDefinitions[i];
                    string tplId = tempNavigator.GetAttribute(CommonUtil.TEMPLATEID, CommonUtil.NOTHING);
                    string templatePageId = tempNavigator.GetAttribute(CommonUtil.TEMPLATEPAGEID, CommonUtil.NOTHING);
                    string pagename = tempNavigator.GetAttribute(CommonUtil.NAME, CommonUtil.NOTHING);
                    string ds_pageId = tempNavigator.GetAttribute(CommonUtil.PAGEID, CommonUtil.NOTHING);
                    string checknumber = string.Empty;

                    // Same rule as in ParseMessage: check numbers only for stored revisions.
                    if (m_getCheckNum)
                    {
                        checknumber = tempNavigator.GetAttribute(CommonUtil.CHECKNUMBER, CommonUtil.NOTHING);
                    }

                    Excel.Sheets shs = m_workbook.Worksheets; ;
                    // For base-template pages after the first, the repeat count of that template
                    // page is lowered by one each time another use is seen.
                    if ((String.Compare(tplId, m_baseTemplateName, true) == 0) &&
                        (m_TemplateRepeatitionCounter[tplId + templatePageId] > 1) && (i != 0))
                    {
                        --m_TemplateRepeatitionCounter[tplId + templatePageId];
                    }

                    // Pages from other templates have no sheet in the base workbook yet. Their
                    // sheet is taken from the template file and placed right after sheet i, so
                    // that it becomes sheet i + 1 for this page.
                    if (String.Compare(tplId, m_baseTemplateName, true) != 0)
                    {
                        // Every template ID was given a path in Initialize, but a template that
                        // could not be fetched has an empty one, which stops the whole generation.
                        string filepath = m_filePaths[tplId].ToString();
                        if (filepath.Length == 0)
                        {
                            throw new ApplicationException("Failed to find template path.");
                        }
                        // Sheet i is the previous page's sheet. Page 0 is always from the base
                        // template, so a merged page always has i of at least 1 and shs[i] is
                        // valid.
                        Excel.Worksheet prevSheet = (Excel.Worksheet)shs[i];
                        FixWorkbook(filepath, Convert.ToInt32(templatePageId), prevSheet, PageAddOptions.Append);
                        prevSheet.Release();
                    }

                    string classViewName = m_classView[tplId] as string;

                    Excel.Worksheet worksheet = null;
                    try
                    {
                        // The workbook's sheets must be in page order by now; a missing sheet is
                        // reported with its 1-based index and the sheet count.
                        worksheet = (Excel.Worksheet)shs[i + 1];
                    }
                    catch (Exception ex)
                    {
                        int index = i + 1;
                        throw new Exception(ex.Message + ": accessing worksheet " + index + ", Count: " + shs.Count);

                    }
                    shs.Release();
                    // The sheet name is fixed only when it differs from the page name other than
                    // in case, so a case-only difference keeps the sheet's name.
                    if (String.Compare(worksheet.Name, pagename, true) != 0)
                    {
                        // a later page's sheet may still have its template or Excel's copy name: it gives the name up
                        // and takes its own page's name in its turn
                        Excel.Worksheet later = GetWorkSheetFromWorkBook(pagename);
                        // A later sheet that already carries this page's name gives it up: it is
                        // renamed to its own page ID, and it takes its own page's name when its
                        // turn comes.
                        if (later != null && later.Index > i + 1)
                            later.Name = ds_pageId;
                        // If the name is still taken, by an earlier page or by a sheet that kept
                        // it, the page ID is appended in brackets. Example: a second "Pump" page
                        // with ID 42 becomes "Pump" plus the bracketed 42, using the LEFTBRACKET
                        // and RIGHTBRACKET characters.
                        if (m_pageNames.Contains(pagename) || WorksheetExist(pagename))
                        {
                            pagename = pagename + CommonUtil.LEFTBRACKET.ToString()
                                + ds_pageId + CommonUtil.RIGHTBRACKET.ToString();
                        }
                        worksheet.Name = pagename;
                    }
                    // The final name is recorded, so later pages in this run see it as taken.
                    m_pageNames.Add(pagename);

                    // Each Page takes the datasheet ID, the worksheet and the datasheet status,
                    // then copies this datasheet's scope, read-only and interactive flags and a
                    // back reference.
                    lastpage = new Page(ds_pageId, m_ID, worksheet, pagename, m_status);
                    lastpage.SCOPED = m_bScoped;
                    lastpage.READONLY = m_bReadOnly;
                    lastpage.ClassViewName = classViewName;
                    lastpage.InteractiveMode = InteractiveMode;
                    lastpage.DATASHEET = this;
                    // Outside interactive mode each sheet is activated as it is built; activation
                    // goes through SheetActivateEventHandler when events are hooked.
                    if (!InteractiveMode && worksheet != null)
                        worksheet.Activate();
                    if (m_comparedDocID != null)
                    {
                        lastpage.SetCompareInfo(m_comparedDocID, m_comparedDocStatus);
                    }
                    // Page content is written while the sheet is unprotected; disposing the
                    // returned object ends that span even if loading throws.
                    using (lastpage.UnprotectPage())
                    {
                        // Only the first page loads its data from this XML, and only when not
                        // comparing; a compared page gets its content elsewhere.
                        if (i == 0)
                        {
                            //Loading first page - display page, data, sketch, whatever... (a compared page comes from ComparePage)
                            if (m_comparedDocID == null)
                                lastpage.LoadPageData(xpathDoc, true);
                            lastpage.GenerateAreas();
                        }
                        else if (bOpenAll || !InteractiveMode)
                        {
                            // Later pages are built now only when all pages were asked for or
                            // nobody is watching; otherwise SheetActivateEventHandler builds each
                            // page's areas when the user first opens it.
                            lastpage.OverrideInitOptions = true;
                            lastpage.GenerateAreas();
                        }
                    }
                    // The page goes into both the datasheet's list and the list returned to the
                    // caller, in the same order.
                    m_pages.Add(lastpage);
                    retPgs.Add(lastpage);
                }

                arrWS.Clear();

                //Select the first page as the active (a datasheet opened to print or save has one too)
                m_curPage = (Page)m_pages[0];
                // With no page definitions m_pages is empty and the line above throws, which the
                // catch below rewraps.
                if (InteractiveMode)
                {
                    Excel._Worksheet firstsheet = m_workbook.Worksheets[1];
                    firstsheet.Activate();
                    // A first page with a repeat direction marks the datasheet as continuous; this
                    // is only checked in interactive mode.
                    if (m_curPage.RepeatDirection != CommonUtil.ERROR)
                    {
                        m_bContinuousSheet = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // The rewrapped exception keeps the inner message and stack trace as text, but not
                // the original exception object.
                throw new Exception("Generate pages: " + ex.Message + ", " + ex.StackTrace);
            }
            finally
            {
                DatasheetFacade.GetInstance().SetScreenUpdating(true);
            }

            return retPgs;
        }

        /// <summary>
        /// Merges one sheet from a template file into this workbook. It opens the template as a new
        /// scratch workbook and moves sheet pageID + 1 next to prevws, on either side depending on
        /// mode. It also records the template's class view and, if still missing, the help URL. The
        /// return value is a 1-based position: 1 for Append, otherwise the position computed from
        /// prevws.
        /// </summary>
        private int FixWorkbook(string filepath, int pageID, Excel.Worksheet prevws,
            PageAddOptions mode)
        {
            Excel._Application application = null;
            try
            {
                application = m_workbook.Application;
                Excel.Workbooks wbs = application.Workbooks;
                // Workbooks.Add with a file path creates a new unsaved workbook based on that
                // file, so the template file itself is never modified.
                Excel.Workbook wb = wbs.Add(filepath);

                var docProps = new DocumentCustomProperty();
                string templateName, viewName;
                docProps.getBaseTemplateNames(wb, out templateName, out viewName);
                if (!m_classView.Contains(templateName))
                {
                    m_classView.Add(templateName, viewName);
                }

                // Collect help url value from external ds template if page level exports is on
                // Assume URL is in the datasheet independent of pages
                if (string.IsNullOrEmpty(HelpUrl))
                {
                    // The URL is read from the merged workbook using the helper created in
                    // UpdateWorkbookStructure, so Initialize must have run.
                    HelpUrl = m_documentProp.getHelpUrl(wb);
                }

                Excel.Sheets shs = wb.Worksheets;
                // The template page ID is treated as 0-based, while Excel's sheet index is
                // 1-based: page 0 is sheet 1.
                Excel.Worksheet tmpws = (Excel.Worksheet)shs[pageID + 1];

                if (prevws != null)
                {
                    // Append and After place the sheet after prevws and Before places it in front;
                    // with a null prevws the sheet is not moved into this workbook.
                    if (mode.Equals(PageAddOptions.Append) || mode.Equals(PageAddOptions.After))
                    {
                        tmpws.Move(System.Reflection.Missing.Value, prevws);
                    }
                    else if (mode.Equals(PageAddOptions.Before))
                    {
                        tmpws.Move(prevws, System.Reflection.Missing.Value);
                    }
                }
                shs.Release();
                try
                {
                    // The scratch workbook is closed without saving once the sheet has been moved
                    // out. A close failure is only traced, so the move still counts.
                    wb.Close(false, "scratch", false);
                }
                catch (Exception e)
                {
                    Trace.WriteLine(e.Message + " on temporary workbook close");
                }
                // Now that the temp workbook is closed regardless of prior exception thrown or not,
                // release it, which should do the actual COM object release.
                wb.Release();
                // Append skips the search and returns 1.
                int prevpos = 1;
                if (mode.Equals(PageAddOptions.Append) == false)
                {
                    Excel.Sheets shsprev = m_workbook.Worksheets;
                    for (int i = 1; i <= shsprev.Count; i++)
                    {
                        Excel.Worksheet wsprev = (Excel.Worksheet)shsprev[i];
                        // Finds the 1-based index of prevws. If it is not found, the search leaves
                        // prevpos at 1.
                        if (prevws.Equals(wsprev))
                        {
                            prevpos = i;
                            break;
                        }
                    }

                    // Example: with prevws at index 3, Before gives 2 and After gives 4; Before on
                    // the first sheet is clamped to 1.
                    if (mode.Equals(PageAddOptions.Before))
                    {
                        prevpos--;
                        if (prevpos <= 0)
                        {
                            prevpos = 1;
                        }
                    }
                    else
                    {
                        prevpos++;
                    }
                    shsprev.Release();
                }
                wbs.Release();
                tmpws.Release();
                return prevpos;
            }
            catch (COMException e)
            {
                // For this one COM error code the user is told the file cannot be opened and Excel
                // is asked to quit; every COM error, this one included, is then rethrown as a
                // plain Exception naming the template path.
                if (e.ErrorCode == -2146827284)
                {
                    MessageBox.Show(
                        "Attempt to open invalid datasheet. Excel will close.",
                        "File format compatibility error",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                    application.Quit();
                }
                string strerr = "Failed to insert template page: " + filepath + e;
                throw new Exception(strerr);
            }
            finally
            {
                // Runs on every path, releasing the application reference taken at the start.
                application.Release(false);
            }
        }

        /// <summary>
        /// Builds the areas of every page in list order with screen updating off; any failure
        /// propagates to the caller after screen updating is restored.
        /// </summary>
        public void InitAllPage()
        {
            try
            {
                DatasheetFacade.GetInstance().SetScreenUpdating(false);
                for (int i = 0; i < m_pages.Count; i++)
                {
                    Page curPage = (Page)m_pages[i];
                    curPage.GenerateAreas();
                }
            }
            catch (Exception excp)
            {
                throw excp;
            }
            finally
            {
                DatasheetFacade.GetInstance().SetScreenUpdating(true);
            }
        }

        /// <summary>
        /// Rewrites a whole page from server nodes. With both arguments null it redraws the current
        /// page with no node list. Otherwise it updates the first page with the given ID that is
        /// already initialised; an uninitialised page is left for its first activation to build.
        /// </summary>
        public void UpdatePage(string pageid, List<XPathNavigator> nodeList)
        {
            // The workbook is activated first so the page's worksheet operations act on this
            // workbook.
            if (pageid == null && nodeList == null)
            {
                m_workbook.Activate();
                using (m_curPage.UnprotectPage())
                {
                    try
                    {
                        // Value-change events and page events are off while the page is rewritten,
                        // so the update is not reported back as user edits. The finally block
                        // turns them on again in reverse order, before the unprotected span ends.
                        m_curPage.UnregisterValueChangeEvent();
                        m_curPage.DisableEvents();

                        m_curPage.UpdateWholePage(null);
                    }
                    finally
                    {
                        m_curPage.EnableEvents();
                        m_curPage.RegisterValueChangeEvent();
                    }
                }
                return;
            }
            // Only the first matching initialised page is updated, then the loop stops.
            for (int i = 0; i < m_pages.Count; i++)
            {
                Page curPage = (Page)m_pages[i];
                if (curPage.ID == pageid && curPage.INITED)
                {
                    m_workbook.Activate();
                    using (curPage.UnprotectPage())
                    {
                        try
                        {
                            curPage.UnregisterValueChangeEvent();
                            curPage.DisableEvents();

                            curPage.UpdateWholePage(nodeList);
                        }
                        finally
                        {
                            curPage.EnableEvents();
                            curPage.RegisterValueChangeEvent();
                        }
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Applies field updates from the service to the open pages. The page named by pageid is
        /// refreshed first, as a whole and then by update type. Nodes meant for other initialised
        /// pages are then applied to those pages. Nothing happens while the workbook is closing,
        /// when pageid is null or empty, or when no node belongs to pageid.
        /// </summary>
        public void UpdateFieldValue(List<XPathNavigator> ndlst, string pageid, DSUpdateType updateType)
        {
            //Change field value
            try
            {
                if (m_workbookClosing)
                {
                    return;
                }

                DatasheetFacade.GetInstance().SetScreenUpdating(false);

                if (pageid != null && pageid.Length > 0)
                {
                    ArrayList refreshedNodes = XPathHelper.GetInstance().GetNodesFromNodeList(CommonUtil.PAGEID,
                        pageid, ndlst);
                    // When no node belongs to the named page, the nodes for other pages are not
                    // applied either.
                    if (refreshedNodes != null && refreshedNodes.Count > 0)
                    {
                        // Count is remembered because UpdateWholePage may change the shared list;
                        // if it does, the nodes for this page are collected again.
                        int oldCount = ndlst.Count;
                        // Update the fields of the returning page first.
                        for (int i = 0; i < m_pages.Count; i++)
                        {
                            Page curPage = (Page)m_pages[i];
                            // Page IDs are compared case-sensitively, and pages that have not been
                            // initialised are skipped.
                            if (String.Compare(curPage.ID, pageid) == 0 && curPage.INITED)
                            {
                                // Select the page first.
                                if (!m_curPage.Equals(curPage))
                                {
                                    // The page is activated and made current before editing;
                                    // activation may run SheetActivateEventHandler when events are
                                    // hooked.
                                    curPage.WORKSHEET.Activate();
                                    m_curPage = curPage;
                                }
                                using (curPage.UnprotectPage())
                                {
                                    try
                                    {
                                        curPage.UnregisterValueChangeEvent();

                                        curPage.DisableEvents();

                                        curPage.UpdateWholePage(ndlst);
                                        if (ndlst.Count != oldCount)
                                        {
                                            refreshedNodes = XPathHelper.GetInstance().GetNodesFromNodeList(
                                                CommonUtil.PAGEID, pageid, ndlst);
                                        }
                                        // An update type not listed here changes nothing beyond
                                        // the whole-page refresh above.
                                        switch (updateType)
                                        {
                                            case DSUpdateType.DataField:
                                                curPage.UpdateDatafieldValue(refreshedNodes);
                                                break;
                                            case DSUpdateType.UnitField:
                                                curPage.UpdateUnitfieldValue(refreshedNodes);
                                                break;
                                            case DSUpdateType.Annotation:
                                                curPage.UpdateAnnotation(refreshedNodes);
                                                break;
                                        }
                                        // This break ends the page loop after the first matching
                                        // page; the finally block still restores events.
                                        break;
                                    }
                                    finally
                                    {
                                        curPage.EnableEvents();
                                        curPage.RegisterValueChangeEvent();
                                    }
                                }
                            }
                        }

                        // Nodes left over after the named page's own nodes belong to other pages,
                        // which are then updated in list order.
                        if (refreshedNodes.Count < ndlst.Count)
                        {
                            // Update the fields from other pages.
                            for (int i = 0; i < m_pages.Count; i++)
                            {
                                Page curPage = (Page)m_pages[i];
                                // Page status must be >= __INIT, otherwise, can't set the fiels.
                                if (String.Compare(curPage.ID, pageid) != 0 && curPage.INITED)
                                {
                                    // Each other initialised page takes only the nodes carrying
                                    // its own page ID; a page with none is not activated.
                                    ArrayList restNodes = XPathHelper.GetInstance().GetNodesFromNodeList(
                                        CommonUtil.PAGEID, curPage.ID, ndlst);
                                    if (restNodes != null && restNodes.Count > 0)
                                    {
                                        // Select the page first.
                                        if (!m_curPage.Equals(curPage))
                                        {
                                            curPage.WORKSHEET.Activate();
                                            m_curPage = curPage;
                                        }

                                        using (curPage.UnprotectPage())
                                        {
                                            curPage.UnregisterValueChangeEvent();

                                            curPage.DisableEvents();
                                            try
                                            {
                                                switch (updateType)
                                                {
                                                    case DSUpdateType.DataField:
                                                        curPage.UpdateDatafieldValue(restNodes);
                                                        break;
                                                    case DSUpdateType.UnitField:
                                                        curPage.UpdateUnitfieldValue(restNodes);
                                                        break;
                                                    case DSUpdateType.Annotation:
                                                        curPage.UpdateAnnotation(restNodes);
                                                        break;
                                                }
                                            }
                                            finally
                                            {
                                                curPage.EnableEvents();
                                                curPage.RegisterValueChangeEvent();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception execp)
            {
                throw execp;
            }
            finally
            {
                DatasheetFacade.GetInstance().SetScreenUpdating(true);
            }
        }

        /// <summary>
        /// Tells the service this document is closed. Status numbers are CURRENT ONE, SUBMITTED
        /// TWO, CHECKED THREE and ISSUED FOUR; any other status leaves strStatus null, which
        /// AppendFormat writes as an empty string.
        /// </summary>
        public void Close()
        {
            StringBuilder strBldRslt = new StringBuilder();
            StringBuilder strBldArgs = new StringBuilder();


            string strStatus = null;
            if (m_status == DatasheetStatus.CURRENT)
            {
                strStatus = CommonUtil.ONE;
            }
            else if (m_status == DatasheetStatus.SUBMITTED)
            {
                strStatus = CommonUtil.TWO;
            }
            else if (m_status == DatasheetStatus.CHECKED)
            {
                strStatus = CommonUtil.THREE;
            }
            else if (m_status == DatasheetStatus.ISSUED)
            {
                strStatus = CommonUtil.FOUR;
            }

            strBldArgs.AppendFormat(CommonUtil.CLOSEDOCUMENTS_CALL,
                    m_ID, strStatus);

            // The reply and the success flag are ignored.
            RequestDelegate.GetInstance().PostRequest(
                CommonUtil.AZDBDATASHEETSVCS_MAIN,
                CommonUtil.CLOSEDOCUMENTS_CALL_METHOD,
                strBldArgs.ToString(),
                strBldRslt,
                true);
        }

        // Open the template list for user to insert.
        public void InsertPage()
        {
            // Offers the template pages the service lists, lets the user pick some and a side, and
            // posts the insert. Nothing happens if the list request fails or nothing is picked.
            ArrayList pageArray = new ArrayList();
            if (!GetTemplatePages(pageArray))
            {
                return;
            }


            // Show the insert page dialog.
            PageInsert pageins = new PageInsert();
            pageins.PAGEARRAY = pageArray;
            pageins.DATASHEETID = m_ID;
            bool enableBtn = true;
            // In a project summary whose current page has RepeatIgnore, the dialog's enabling flag
            // is passed as false.
            if (m_bProjectSummary && GetCurrentPage().RepeatDirection == RepeatDirectionValues.RepeatIgnore)
            {
                enableBtn = false;
            }
            pageins.InitPageList(enableBtn);
            pageins.ShowDialog();
            // The dialog's side choice is stored even when nothing is then inserted.
            m_bAfter = pageins.AFTER;

            ArrayList indexArray = pageins.INDEXARRAY;

            if (indexArray.Count == 0)
            {
                return;
            }

            ArrayList addPages = new ArrayList();

            for (int i = 0; i < indexArray.Count; i++)
            {
                int index = (int)indexArray[i];
                // The dialog returns indexes into pageArray, so the chosen template pages keep the
                // dialog's order.
                addPages.Add(pageArray[index]);
            }

            // The success result of the insert is not checked here.
            InsertPagesToWorkspace(m_bAfter, addPages);
        }

        /// <summary>
        /// Asks for confirmation using the current sheet's name, then posts the delete for the
        /// current page; the local sheet is not removed here.
        /// </summary>
        public void DeletePage()
        {
            DialogResult result = MessageBox.Show(
                string.Format("Are you sure you want to delete {0}?", m_curPage.WORKSHEET.Name),
                "Confirm Page Delete", MessageBoxButtons.YesNo);
            if (result == DialogResult.Yes)
            {
                DeletePageFromWorkspace(m_curPage);
            }
        }

        /// <summary>
        /// Asks for a new page name, expands the page-index placeholder, drops PERCENT characters,
        /// rejects names already used by a sheet, and posts the rename. The sheet itself is not
        /// renamed here.
        /// </summary>
        public void RenamePage()
        {
            // Show the rename dialog.
            RenamePageDlg renamepgdlg = new RenamePageDlg(m_curPage.PAGENAME);
            renamepgdlg.ShowDialog();
            string newname = renamepgdlg.NAME;
            // A null name means the dialog was cancelled.
            if (newname == null)
            {
                return;
            }
            // The placeholder becomes the sheet's 1-based workbook position, and the page is
            // marked as numerically named. Example: on the third sheet, "Line" plus the
            // placeholder becomes "Line3".
            if (newname.Contains(CommonUtil.FORMAT_CONTROL_FOR_PAGE_INDEX))
            {
                int pageSequenceNum = m_curPage.WORKSHEET.Index;
                newname = newname.Replace(CommonUtil.FORMAT_CONTROL_FOR_PAGE_INDEX, pageSequenceNum.ToString());
                this.m_curPage.NUMERICPAGENAME = true;
            }
            else
            {
                this.m_curPage.NUMERICPAGENAME = false;

            }

            newname = newname.Replace(CommonUtil.PERCENT, CommonUtil.NOTHING);

            // The conflict check is case-insensitive and includes the current sheet, so renaming a
            // page to its own name in any casing is refused.
            Excel.Worksheet matchedSheet = GetWorkSheetFromWorkBook(newname);
            if (matchedSheet != null)
            {
                MessageBox.Show("This name conflicts with the exist Worksheet!", CommonUtil.PRODUCTNAME, MessageBoxButtons.OK);
                return;
            }

            StringBuilder strBuild = new StringBuilder();
            // The new name is HTML-encoded before it goes into the request text.
            strBuild.AppendFormat(CommonUtil.RENAMEPAGE_REQUEST,
                 m_ID,
                 m_curPage.ID,
                 HttpUtility.HtmlEncode(newname));
            StringBuilder strBuildRes = new StringBuilder();
            RequestDelegate.GetInstance().PostRequest(
                        CommonUtil.AZDBDATASHEETSVCS_MAIN,
                        CommonUtil.RENAMEPAGE_REQUEST_METHOD,
                        strBuild.ToString(),
                        strBuildRes, true);
        }

        /// <summary>
        /// Asks for a new datasheet name and posts it HTML-encoded; a null name means cancel. The
        /// reply is not read and m_strName is not changed here.
        /// </summary>
        public void RenameDatasheet()
        {
            // Show the rename dialog.
            RenameDatasheetDlg renamedsdlg = new RenameDatasheetDlg(m_strName);
            renamedsdlg.ShowDialog();
            string newname = renamedsdlg.NAME;
            if (newname == null)
            {
                return;
            }
            StringBuilder strBuild = new StringBuilder();
            strBuild.AppendFormat(CommonUtil.RENAMEDOCUMENTS_CALL,
                 m_ID, HttpUtility.HtmlEncode(newname));
            StringBuilder strBuildRes = new StringBuilder();
            RequestDelegate.GetInstance().PostRequest(
                          CommonUtil.AZDBDATASHEETSVCS_MAIN,
                          CommonUtil.RENAMEDOCUMENTS_CALL_METHOD,
                          strBuild.ToString(),
                          strBuildRes, true);
        }

        /// <summary>
        /// Moves the current page's sheet before or after a page the user picks, then tells the
        /// service. The sheet is moved locally before the request is posted.
        /// </summary>
        public void MovePage()
        {
            ArrayList namelist = new ArrayList();

            // With fewer than two pages there is no target to offer.
            if (m_pages.Count < 2)
            {
                MessageBox.Show("The Datasheet only has one page!", CommonUtil.PRODUCTNAME, MessageBoxButtons.OK);
                return;
            }

            for (int i = 0; i < m_pages.Count; i++)
            {
                Page page = (Page)m_pages[i];
                // The list offers every page except those named exactly like the current one.
                if (String.Compare(m_curPage.PAGENAME, page.PAGENAME) != 0)
                {
                    namelist.Add(page.PAGENAME);
                }
            }

            // Show the move page dialog.
            MovePageDlg movepgdlg = new MovePageDlg();
            movepgdlg.NAMELIST = namelist;
            movepgdlg.ShowDialog();

            // A null page name means the dialog was cancelled.
            if (movepgdlg.PAGENAME != null)
            {
                Page page = null;
                FindPage(movepgdlg.PAGENAME, ref page);
                try
                {
                    //Prevent selected worksheet reset to 1.
                    DatasheetFacade.GetInstance().ProtectWorkbook(false);

                    // Workbook protection is lifted for the move and always restored in the
                    // finally block, even if the move throws.
                    if (movepgdlg.AFTER)
                    {
                        m_curPage.WORKSHEET.Move(System.Reflection.Missing.Value, page.WORKSHEET);
                    }
                    else
                    {
                        m_curPage.WORKSHEET.Move(page.WORKSHEET, System.Reflection.Missing.Value);
                    }
                }
                finally
                {
                    DatasheetFacade.GetInstance().ProtectWorkbook(true);
                }

                StringBuilder strBldArgs = new StringBuilder();
                // After is sent as ZERO and before as ONE, matching InsertPagesToWorkspace.
                strBldArgs.AppendFormat(CommonUtil.MOVEPAGE_REQUEST,
                     m_ID, m_curPage.ID, ((movepgdlg.AFTER) ? CommonUtil.ZERO : CommonUtil.ONE),
                     page.ID);
                StringBuilder strBldRes = new StringBuilder();
                RequestDelegate.GetInstance().PostRequest(
                           CommonUtil.AZDBDATASHEETSVCS_MAIN,
                           CommonUtil.MOVEPAGE_REQUEST_METHOD,
                           strBldArgs.ToString(),
                           strBldRes, true);
            }
        }

        /// <summary>
        /// Lets the user pick a case for the objects on this datasheet and posts it for the whole
        /// datasheet. Without objects nothing is asked, and CommonUtil.ERROR from the picker means
        /// no case was chosen.
        /// </summary>
        public void SetCase()
        {
            List<int> list = GetObjectIds();
            if (list.Count == 0)
            {
                return;
            }

            int caseId = RequestDelegate.GetInstance().SelectCase(0, false, list);
            if (caseId == CommonUtil.ERROR)
            {
                return;
            }

            StringBuilder strBldArgs = new StringBuilder();
            strBldArgs.AppendFormat(CommonUtil.RECASEDOCUMENT_REQUEST, m_ID, caseId.ToString());

            StringBuilder strBldRes = new StringBuilder();
            RequestDelegate.GetInstance().PostRequest(
                CommonUtil.AZDBDATASHEETSVCS_MAIN,
                CommonUtil.RECASEDOCUMENT_REQUEST_METHOD,
                strBldArgs.ToString(), strBldRes, true);
        }

        /// <summary>
        /// Same as SetCase, but the chosen case is posted for the current page only.
        /// </summary>
        public void SetCasePage()
        {
            List<int> list = GetObjectIds();
            if (list.Count == 0)
            {
                return;
            }

            int caseId = RequestDelegate.GetInstance().SelectCase(0, false, list);
            if (caseId == CommonUtil.ERROR)
            {
                return;
            }

            StringBuilder strBldArgs = new StringBuilder();
            strBldArgs.AppendFormat(CommonUtil.SETCASEPAGE_REQUEST, m_ID, m_curPage.ID, caseId.ToString());

            StringBuilder strBldRes = new StringBuilder();
            RequestDelegate.GetInstance().PostRequest(
                CommonUtil.AZDBDATASHEETSVCS_MAIN,
                CommonUtil.SETCASEPAGE_REQUEST_METHOD,
                strBldArgs.ToString(), strBldRes, true);
        }

        /// <summary>
        /// Asks the service for the datasheet's objects and returns their IDs from every ObjectId
        /// element, in document order. Returns an empty list when the request fails or the reply is
        /// empty; a non-numeric value throws.
        /// </summary>
        private List<int> GetObjectIds()
        {
            List<int> list = new List<int>();

            StringBuilder strBldArgs = new StringBuilder();
            StringBuilder strBldRes = new StringBuilder();
            if (!RequestDelegate.GetInstance().
                PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN,
                CommonUtil.LISTDATASHEETOBJECTS_METHOD,
                m_ID, strBldRes, true))
            {
                return list;
            }

            if (strBldRes.ToString().Length == 0)
            {
                return list;
            }

            XPathDocument doc = new System.Xml.XPath.XPathDocument(new StringReader(strBldRes.ToString()));
            XPathNavigator nav = doc.CreateNavigator();
            System.Xml.XPath.XPathExpression exp = System.Xml.XPath.XPathExpression.Compile("//ObjectId");
            System.Xml.XPath.XPathNodeIterator iter = nav.Select(exp);
            while (iter.MoveNext())
            {
                XPathNavigator objectNav = iter.Current;
                list.Add(Convert.ToInt32(objectNav.Value));
            }
            return list;
        }

        /// <summary>
        /// Plain annotations are allowed only on CURRENT datasheets; markups are allowed on any
        /// status except ISSUED. Anything else only shows a message.
        /// </summary>
        public void CreateAnnotationInCurPage(bool bmarkup)
        {
            if ((!bmarkup && m_status == DatasheetStatus.CURRENT) ||
                (bmarkup && m_status != DatasheetStatus.ISSUED))
            {
                m_curPage.CreateAnnotation(bmarkup);
            }
            else
            {
                MessageBox.Show("Annotation or Markup cannot be added!", CommonUtil.PRODUCTNAME, MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Reads the current page directly, so it throws when no page is current.
        /// </summary>
        public string GetActivePageID()
        {
            return m_curPage.ID;
        }

        public Page GetCurrentPage()
        {
            return m_curPage;
        }

        public void SetCurrentPage(Page curPage)
        {
            m_curPage = curPage;
        }

        /// <summary>
        /// Passes the current page's field ID and repeat index through; false means no field is
        /// selected.
        /// </summary>
        public bool GetActiveFieldID(StringBuilder strFieldID, ref int intIndex)
        {
            if (!m_curPage.GetCurrentFieldID(strFieldID, ref intIndex))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds the current page's selected fields to the report list, skipping nulls and fields
        /// already listed with the same field and page IDs. A null selection adds nothing.
        /// </summary>
        public void AddFieldForReport()
        {
            ArrayList areaList = m_curPage.GetSelectedFields();
            if (areaList == null)
            {
                return;
            }

            for (int i = 0; i < areaList.Count; i++)
            {
                IArea area = (IArea)areaList[i];
                if (area != null)
                {
                    if (!this.IsAreaExistInReport(area))
                    {
                        m_reportAreas.Add(area);
                    }
                }
            }
        }

        /// <summary>
        /// Removes selected fields from the report list. The existence check matches by IDs, but
        /// ArrayList.Remove removes the first entry equal to the selected object itself.
        /// </summary>
        public void DeleteFieldForReport()
        {
            ArrayList areaList = m_curPage.GetSelectedFields();
            if (areaList == null)
            {
                return;
            }

            for (int i = 0; i < areaList.Count; i++)
            {
                IArea area = (IArea)areaList[i];
                if (area != null)
                {
                    if (this.IsAreaExistInReport(area))
                    {
                        m_reportAreas.Remove(area);
                    }
                }
            }
        }

        /// <summary>
        /// Asks the service for each reported field's object names, attributes, units and values,
        /// then writes them to a tab-separated text file the user chooses. Attributes are columns
        /// and object names are rows. Each column is padded with tabs to the width of its longest
        /// entry so the columns line up. With no fields picked it only warns.
        /// </summary>
        public void GenerateReport()
        {
            if (m_reportAreas.Count <= 0)
            {
                MessageBox.Show(CommonUtil.EMPTYREPORTAREA,
                    CommonUtil.PRODUCTNAME, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            StringBuilder fieldArrays = new StringBuilder();
            for (int i = 0; i < m_reportAreas.Count; i++)
            {
                IArea area = (IArea)m_reportAreas[i];
                string fieldId = area.ID;
                string pageId = area.PAGE_ID;

                StringBuilder strBuilder = new StringBuilder();
                // Each report field contributes one fragment carrying its field ID and page ID.
                strBuilder.AppendFormat(CommonUtil.REPORTFIELD, fieldId, pageId);
                fieldArrays.Append(strBuilder);
            }

            StringBuilder strBldArgs = new StringBuilder();
            strBldArgs.AppendFormat(CommonUtil.GETINFOFORREPORT_REQUEST, m_ID, fieldArrays.ToString());

            StringBuilder strBldRes = new StringBuilder();
            if (!RequestDelegate.GetInstance().PostRequest(
                CommonUtil.AZDBDATASHEETSVCS_MAIN,
                CommonUtil.GETINFOFORREPORT_REQUEST_METHOD,
                strBldArgs.ToString(), strBldRes, true))
            {
                return;
            }

            // The reply is parsed as XML; every ObjectInfo element gives one object name with one
            // attribute, its unit and its value.
            XPathDocument infoDoc = new System.Xml.XPath.XPathDocument(new StringReader(strBldRes.ToString()));
            XPathNavigator infoNav = infoDoc.CreateNavigator();

            ArrayList tripleArray = new ArrayList();
            ArrayList nameArray = new ArrayList();
            List<string> listArray = new List<string>();
            XPathNodeIterator nodeIterator =
                infoNav.Select("//ObjectInfo");

            while (nodeIterator.MoveNext())
            {
                XPathNavigator infoNavi = nodeIterator.Current;
                // SelectSingleNode returns null for a missing child, so every ObjectInfo must have
                // AttributeName, UOM and Value children.
                string name = infoNavi.GetAttribute("Name", "");

                XPathNavigator navigator;
                navigator = infoNavi.SelectSingleNode("AttributeName");
                string attrName = navigator.Value;

                navigator = infoNavi.SelectSingleNode("UOM");
                string attrUom = navigator.Value;

                navigator = infoNavi.SelectSingleNode("Value");
                string attrValue = navigator.Value;

                StringPair nameUom;
                nameUom.v1 = attrName;
                nameUom.v2 = attrUom;

                StringTriple valueTriple;
                valueTriple.v1 = name;
                valueTriple.v2 = attrName;
                valueTriple.v3 = attrValue;

                tripleArray.Add(valueTriple);

                // Attributes become columns in the order first seen; a name that matches an
                // earlier one without regard to case keeps the first name and unit.
                bool bFound = false;
                for (int i = 0; i < nameArray.Count; i++)
                {
                    StringPair pair = (StringPair)nameArray[i];
                    if (String.Compare(pair.v1, nameUom.v1, true) == 0)
                    {
                        bFound = true;
                        break;
                    }
                }
                if (!bFound)
                {
                    nameArray.Add(nameUom);
                }

                // Object names become rows in the order first seen, compared case-sensitively here
                // but case-insensitively when values are matched to rows.
                if (!listArray.Contains(name))
                {
                    listArray.Add(name);
                }
            }

            // The dialog starts in the user's documents folder with the default name AdHocReport.
            SaveFileDialog sfd = new SaveFileDialog();
            try
            {
                sfd.InitialDirectory = Environment.GetFolderPath(
                    Environment.SpecialFolder.Personal);
                sfd.FileName = "AdHocReport";
                sfd.Filter = "TAB delimited text file(*.txt)|*.txt";
            }
            catch (ArgumentException except)
            {
                throw new Exception("Failed to get directory for saving report. Error: " + except.Message
                    + except.StackTrace);
            }
            if (sfd.ShowDialog() == DialogResult.OK)
            {
                string filepath = sfd.FileName;
                // The file is written only when the user confirms; cancelling discards the fetched
                // data.
                StreamWriter writer = new StreamWriter(filepath);

                //Write the header
                StringBuilder name_line = new StringBuilder("Name" + CommonUtil.TAB);
                StringBuilder uom_line = new StringBuilder("UOM" + CommonUtil.TAB);
                ArrayList lengthList = new ArrayList();
                int tabcount = 0;
                // Column width is the longest of the attribute name, its unit and any value of
                // that attribute for a listed row. Each column's width is seeded once from the
                // name and unit, then raised by longer values.
                foreach (string row_name in listArray)
                {
                    for (int i = 0; i < nameArray.Count; i++)
                    {
                        StringPair uomPair = (StringPair)nameArray[i];
                        string attr_name = uomPair.v1;
                        if (lengthList.Count < i + 1)
                        {
                            lengthList.Add(uomPair.v1.Length > uomPair.v2.Length ?
                                uomPair.v1.Length : uomPair.v2.Length);
                        }
                        for (int j = 0; j < tripleArray.Count; j++)
                        {
                            StringTriple triple = (StringTriple)tripleArray[j];
                            if ((String.Compare(triple.v1, row_name, true) == 0) &&
                                (String.Compare(triple.v2, attr_name, true) == 0) &&
                                (triple.v3.Length > (int)lengthList[i]))
                            {
                                lengthList[i] = triple.v3.Length;
                            }
                        }
                    }
                }


                for (int i = 0; i < nameArray.Count; i++)
                {
                    StringPair pair = (StringPair)nameArray[i];
                    name_line.Append(pair.v1);
                    if (pair.v1.Length < (int)lengthList[i])
                    {
                        // Padding is the difference in whole tab stops plus one separating tab.
                        // Example, with T the tab length: a column 2T + 3 wide and a name 3 long
                        // gets 2 - 0 = 2 tabs, then the separator.
                        tabcount = (int)lengthList[i] / CommonUtil.TABLENGTHFORREPORT - pair.v1.Length / CommonUtil.TABLENGTHFORREPORT;
                        for (int tabIndex = 0; tabIndex < tabcount; tabIndex++)
                        {
                            name_line.Append(CommonUtil.TAB);
                        }
                    }
                    name_line.Append(CommonUtil.TAB);

                    uom_line.Append(pair.v2);
                    if (pair.v2.Length < (int)lengthList[i])
                    {
                        tabcount = (int)lengthList[i] / CommonUtil.TABLENGTHFORREPORT - pair.v2.Length / CommonUtil.TABLENGTHFORREPORT;
                        for (int tabIndex = 0; tabIndex < tabcount; tabIndex++)
                        {
                            uom_line.Append(CommonUtil.TAB);
                        }
                    }
                    uom_line.Append(CommonUtil.TAB);
                }

                writer.WriteLine(name_line.ToString());
                writer.WriteLine(uom_line.ToString());
                writer.Flush();

                //write the data
                foreach (string row_name in listArray)
                {
                    // Each row starts with the object name and a single tab; the name column is
                    // not padded.
                    StringBuilder data_line = new StringBuilder();
                    data_line.Append(row_name);
                    data_line.Append(CommonUtil.TAB);

                    for (int i = 0; i < nameArray.Count; i++)
                    {
                        StringPair uomPair = (StringPair)nameArray[i];
                        string attr_name = uomPair.v1;
                        int lineLength = data_line.Length;

                        for (int j = 0; j < tripleArray.Count; j++)
                        {
                            StringTriple triple = (StringTriple)tripleArray[j];
                            if ((String.Compare(triple.v1, row_name, true) == 0) &&
                                (String.Compare(triple.v2, attr_name, true) == 0) && data_line.Length == lineLength)
                            {
                                // Only the first value found for a row and attribute is written;
                                // the length check keeps later duplicates out of the cell.
                                data_line.Append(triple.v3);
                                if (triple.v3.Length < (int)lengthList[i])
                                {
                                    tabcount = (int)lengthList[i] / CommonUtil.TABLENGTHFORREPORT - triple.v3.Length / CommonUtil.TABLENGTHFORREPORT;
                                    for (int tabIndex = 0; tabIndex < tabcount; tabIndex++)
                                    {
                                        data_line.Append(CommonUtil.TAB);
                                    }
                                }
                                data_line.Append(CommonUtil.TAB);
                            }
                        }
                        // When a row has no value for this column, width / T + 1 tabs are
                        // inserted. Example: a column 2T + 3 wide gets 3 tabs, the most a value
                        // could need.
                        if (data_line.Length == lineLength)
                        {
                            // no value of this attribute for the row: an empty column keeps the others in place
                            data_line.Insert(lineLength, CommonUtil.TAB, (int)lengthList[i] / CommonUtil.TABLENGTHFORREPORT + 1);
                        }
                    }
                    writer.WriteLine(data_line);
                    writer.Flush();
                }
                writer.Close();
            }
        }

        /// <summary>
        /// Sorts the list behind the current field in the given direction. Several selected fields
        /// must all be of the same area type, or only a message is shown. The request uses the
        /// field's repeat index when it has one, and the service's message is shown afterwards.
        /// </summary>
        public void SortCL(string direction)
        {
            StringBuilder fieldId = new StringBuilder();

            IArea area = m_curPage.GetCurrentField();
            if (area == null)
            {
                return;
            }

            ArrayList fieldIdArray = m_curPage.SelectedFields;
            // Each selected field's runtime type is compared with the current field's; the first
            // mismatch shows the message and stops the sort.
            if (fieldIdArray.Count > 1)
            {

                Type type = area.GetType();
                bool bValid = true;
                foreach (IArea a in fieldIdArray)
                {
                    if (!type.Equals(a.GetType()))
                    {
                        bValid = false;
                        MessageBox.Show("Sort cannot be based on different field types.",
                            "Invalid Sort Option",
                            MessageBoxButtons.OK);
                        break;
                    }
                }

                if (!bValid)
                {
                    return;
                }
            }
            fieldId.Append(area.ID);

            StringBuilder strBldArgs = new StringBuilder();
            // A field outside a repeat uses the plain request; a field inside one also sends its
            // repeat index.
            if (area.REPEATINDEX == CommonUtil.NOREPEATINDEX)
            {
                strBldArgs.AppendFormat(CommonUtil.APPLYSORT_REQUEST,
                    m_ID, m_curPage.ID, fieldId.ToString(), direction);
            }
            else
            {
                strBldArgs.AppendFormat(CommonUtil.APPLYSORT_REQUEST_CL,
                   m_ID, m_curPage.ID, fieldId.ToString(), direction, area.REPEATINDEX.ToString());
            }

            StringBuilder strBldRes = new StringBuilder();
            RequestDelegate.GetInstance().PostRequest(
                                CommonUtil.AZDBDATASHEETSVCS_MAIN,
                                CommonUtil.APPLYSORT_REQUEST_METHOD,
                                strBldArgs.ToString(),
                                strBldRes, false);
            // An empty reply means no message to show.
            if (strBldRes.Length <= 0)
            {
                return;
            }
            XPathDocument doc = new XPathDocument(new StringReader(strBldRes.ToString()));
            XPathNavigator Nav = doc.CreateNavigator();
            string strMessage = XPathHelper.GetInstance().GetInnerValueFromNode(Nav, CommonUtil.MESSAGE);
            DatasheetFacade.GetInstance().ShowMessageBox(strMessage);
        }

        /// <summary>
        /// Lists the saved sorts for the current field, lets the user pick one, applies it by name
        /// and shows the service's message. It stops when the list request fails, the dialog cannot
        /// load the list, or the user cancels, which leaves SORTNAME null.
        /// </summary>
        public void SortObject()
        {
            StringBuilder fieldId = new StringBuilder();

            IArea area = m_curPage.GetCurrentField();
            if (area == null)
            {
                return;
            }

            fieldId.Append(area.ID);

            StringBuilder strBldArgs = new StringBuilder();
            if (area.REPEATINDEX == CommonUtil.NOREPEATINDEX)
            {
                strBldArgs.AppendFormat(CommonUtil.LISTSORT_REQUEST,
                    m_ID, m_curPage.ID, fieldId.ToString());
            }
            else
            {
                strBldArgs.AppendFormat(CommonUtil.LISTSORT_REQUEST_CL,
                    m_ID, m_curPage.ID, fieldId.ToString(), area.REPEATINDEX.ToString());
            }

            StringBuilder strBldRes = new StringBuilder();
            if (!RequestDelegate.GetInstance().PostRequest(
                                CommonUtil.AZDBDATASHEETSVCS_MAIN,
                                CommonUtil.LISTSORT_REQUEST_METHOD,
                                strBldArgs.ToString(),
                                strBldRes, true))
            {
                return;
            }

            SortDlg dlg = new SortDlg();
            // InitSorts returning false means the reply could not fill the dialog, so the dialog
            // is never shown.
            if (dlg.InitSorts(strBldRes.ToString()))
            {
                dlg.ShowDialog();

                if (dlg.SORTNAME != null)
                {
                    StringBuilder strBldApplyArgs = new StringBuilder();
                    if (area.REPEATINDEX == CommonUtil.NOREPEATINDEX)
                    {
                        strBldApplyArgs.AppendFormat(CommonUtil.APPLYSORT_REQUEST,
                            m_ID, m_curPage.ID, fieldId.ToString(), HttpUtility.HtmlEncode(dlg.SORTNAME));
                    }
                    else
                    {
                        strBldApplyArgs.AppendFormat(CommonUtil.APPLYSORT_REQUEST_CL,
                            m_ID, m_curPage.ID, fieldId.ToString(), HttpUtility.HtmlEncode(dlg.SORTNAME),
                                                    area.REPEATINDEX.ToString());
                    }
                    StringBuilder strBldApplyRes = new StringBuilder();

                    RequestDelegate.GetInstance().PostRequest(
                                        CommonUtil.AZDBDATASHEETSVCS_MAIN,
                                        CommonUtil.APPLYSORT_REQUEST_METHOD,
                                        strBldApplyArgs.ToString(),
                                        strBldApplyRes, false);
                    if (strBldApplyRes.Length <= 0)
                    {
                        return;
                    }

                    XPathDocument doc = new XPathDocument(new StringReader(strBldApplyRes.ToString()));
                    XPathNavigator Nav = doc.CreateNavigator();
                    string strMessage = XPathHelper.GetInstance().GetInnerValueFromNode(Nav, CommonUtil.MESSAGE);
                    DatasheetFacade.GetInstance().ShowMessageBox(strMessage);
                }
            }
        }

        /// <summary>
        /// Lists the filters for the current field, lets the user pick one and whether it stays
        /// attached, applies it, and shows the service's message. An empty filter name is always
        /// sent as not attached.
        /// </summary>
        public void FilterObject()
        {
            StringBuilder fieldId = new StringBuilder();

            IArea area = m_curPage.GetCurrentField();
            if (area == null)
            {
                return;
            }

            fieldId.Append(area.ID);

            StringBuilder strBldArgs = new StringBuilder();
            if (area.REPEATINDEX == CommonUtil.NOREPEATINDEX)
            {
                strBldArgs.AppendFormat(CommonUtil.LISTFILTER_REQUEST,
                	m_ID, m_curPage.ID, fieldId.ToString());
            }
            else
            {
                strBldArgs.AppendFormat(CommonUtil.LISTFILTER_REQUEST_CL,
                    m_ID, m_curPage.ID, fieldId.ToString(), area.REPEATINDEX.ToString());
            }

            StringBuilder strBldRes = new StringBuilder();
            if (!RequestDelegate.GetInstance().PostRequest(
                                CommonUtil.AZDBDATASHEETSVCS_MAIN,
                                CommonUtil.LISTFILTER_REQUEST_METHOD,
                                strBldArgs.ToString(),
                                strBldRes, true))
            {
                return;
            }
            FilterDlg dlg = new FilterDlg();
            if (dlg.InitFilters(strBldRes.ToString()))
            {
                dlg.ShowDialog();
                if (dlg.FILTERNAME != null)
                {
                    // A filter with no name cannot stay attached, so the flag is cleared before
                    // the dialog stores it.
                    if (dlg.FILTERNAME.Length == 0)
                    {
                        dlg.ATTACHED = false;
                    }
                    dlg.StoreAttachedStatus();
                    StringBuilder strBldApplyArgs = new StringBuilder();
                    string attached = dlg.ATTACHED ? CommonUtil.ONE : CommonUtil.ZERO;
                    if (area.REPEATINDEX == CommonUtil.NOREPEATINDEX)
                    {
                        strBldApplyArgs.AppendFormat(CommonUtil.APPLYFILTER_REQUEST,
                            m_ID, m_curPage.ID, fieldId.ToString(), HttpUtility.HtmlEncode(dlg.FILTERNAME),
                                                attached);
                    }
                    else
                    {
                        // The two format strings take their arguments in different orders: the
                        // repeat-index form puts the index before the filter name.
                        strBldApplyArgs.AppendFormat(CommonUtil.APPLYFILTER_REQUEST_CL,
                            m_ID, m_curPage.ID, fieldId.ToString(), area.REPEATINDEX.ToString(),
                                                HttpUtility.HtmlEncode(dlg.FILTERNAME), attached);
                    }
                    StringBuilder strBldApplyRes = new StringBuilder();

                    RequestDelegate.GetInstance().PostRequest(
                                      CommonUtil.AZDBDATASHEETSVCS_MAIN,
                                      CommonUtil.APPLYFILTER_REQUEST_METHOD,
                                      strBldApplyArgs.ToString(),
                                      strBldApplyRes, false);
                    if (strBldApplyRes.Length <= 0)
                    {
                        return;
                    }

                    XPathDocument doc = new XPathDocument(new StringReader(strBldApplyRes.ToString()));
                    XPathNavigator Nav = doc.CreateNavigator();
                    string strMessage = XPathHelper.GetInstance().GetInnerValueFromNode(Nav, CommonUtil.MESSAGE);
                    DatasheetFacade.GetInstance().ShowMessageBox(strMessage);
                }
            }
        }

        /// <summary>
        /// Asks the service to pack the objects of the current field's list and shows the reply's
        /// message in a plain message box. A failed or empty reply shows nothing.
        /// </summary>
        public void PackObjects()
        {
            StringBuilder fieldId = new StringBuilder();

            IArea area = m_curPage.GetCurrentField();
            if (area == null)
            {
                return;
            }

            fieldId.Append(area.ID);

            StringBuilder strBldArgs = new StringBuilder();
            if (area.REPEATINDEX == CommonUtil.NOREPEATINDEX)
            {
                strBldArgs.AppendFormat(CommonUtil.PACK_REQUEST,
                    m_ID, m_curPage.ID, fieldId.ToString());
            }
            else
            {
                strBldArgs.AppendFormat(CommonUtil.PACK_REQUEST_CL,
                    m_ID, m_curPage.ID, fieldId.ToString(), area.REPEATINDEX.ToString());
            }

            StringBuilder strBldRes = new StringBuilder();
            if (RequestDelegate.GetInstance().PostRequest(
                                CommonUtil.AZDBDATASHEETSVCS_MAIN,
                                CommonUtil.PACK_REQUEST_METHOD,
                                strBldArgs.ToString(),
                                strBldRes, false))
            {
                if (strBldRes.Length <= 0)
                {
                    return;
                }
                XPathDocument doc = new XPathDocument(new StringReader(strBldRes.ToString()));
                XPathNavigator Nav = doc.CreateNavigator();
                string strMessage = XPathHelper.GetInstance().GetInnerValueFromNode(Nav, CommonUtil.MESSAGE);
                MessageBox.Show(strMessage, CommonUtil.PRODUCTNAME, MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Posts a new dimension set by name without asking the user; a null name does nothing. The
        /// reply is not read and m_DimensionSet is not updated here.
        /// </summary>
        public void DimensionSet(string strUnitSet)
        {
            if (strUnitSet != null)
            {
                StringBuilder strBldArgs = new StringBuilder();
                strBldArgs.AppendFormat(CommonUtil.CHANGEDIMSET_REQUEST, m_ID, strUnitSet);

                StringBuilder strBldRes = new StringBuilder();
                RequestDelegate.GetInstance().PostRequest(
                                    CommonUtil.AZDBDATASHEETSVCS_MAIN,
                                    CommonUtil.CHANGEDIMSET_REQUEST_METHOD,
                                    strBldArgs.ToString(),
                                    strBldRes, true);
            }
        }

        /// <summary>
        /// Shows the unit-set picker and posts the choice. It returns the chosen set only when the
        /// post succeeds, and an empty string otherwise or when nothing is picked.
        /// </summary>
        public string DimensionSet()
        {
            string rtnStr = "";
            string selectedUnitSet = RequestDelegate.GetInstance().DisplayUnitSetDialog();
            if (selectedUnitSet.Length > 0)
            {
                StringBuilder strBldArgs = new StringBuilder();
                strBldArgs.AppendFormat(CommonUtil.CHANGEDIMSET_REQUEST, m_ID, selectedUnitSet);

                StringBuilder strBldRes = new StringBuilder();
                if (RequestDelegate.GetInstance().PostRequest(
                                    CommonUtil.AZDBDATASHEETSVCS_MAIN,
                                    CommonUtil.CHANGEDIMSET_REQUEST_METHOD,
                                    strBldArgs.ToString(),
                                    strBldRes, true))
                {
                    rtnStr = selectedUnitSet;
                }
            }
            return rtnStr;
        }

        /// <summary>
        /// Three dialogs in sequence: pick a dimension from the datasheet's list, pick a unit from
        /// that dimension's list, then post the new unit for the dimension. Any failed request,
        /// unreadable list or cancelled dialog ends it without a change.
        /// </summary>
        public void DimensionUnits()
        {
            StringBuilder strBldArgs = new StringBuilder();
            strBldArgs.AppendFormat(CommonUtil.LISTDSDIM_REQUEST, m_ID);

            StringBuilder strBldRes = new StringBuilder();
            if (!RequestDelegate.GetInstance().PostRequest(
                                         CommonUtil.AZDBDATASHEETSVCS_MAIN,
                                         CommonUtil.LISTDSDIM_REQUEST_METHOD,
                                         strBldArgs.ToString(),
                                         strBldRes, true))
            {
                return;
            }
            SelectDimDlg selectDim = new SelectDimDlg();
            if (selectDim.InitDims(strBldRes.ToString()))
            {
                selectDim.ShowDialog();

                if (selectDim.DIMNAME != null)
                {
                    StringBuilder strUnitArgs = new StringBuilder();
                    strUnitArgs.AppendFormat(CommonUtil.LISTDSDIMUNIT_REQUEST, m_ID, selectDim.DIMNAME);
                    StringBuilder strUnitRes = new StringBuilder();
                    if (!RequestDelegate.GetInstance().PostRequest(
                                        CommonUtil.AZDBDATASHEETSVCS_MAIN,
                                        CommonUtil.LISTDSDIMUNIT_REQUEST_METHOD,
                                        strUnitArgs.ToString(),
                                        strUnitRes, true))
                    {
                        return;
                    }

                    SelectUnitDlg selectUnit = new SelectUnitDlg();
                    if (selectUnit.InitUnits(strUnitRes.ToString()))
                    {
                        selectUnit.ShowDialog();

                        if (selectUnit.UNITNAME != null)
                        {
                            StringBuilder strBldApplyArgs = new StringBuilder();
                            strBldApplyArgs.AppendFormat(CommonUtil.CHANGEDSDIMUNIT_REQUEST,
                                m_ID, selectDim.DIMNAME, selectUnit.UNITNAME);
                            StringBuilder strBldApplyRes = new StringBuilder();

                            RequestDelegate.GetInstance().PostRequest(
                                           CommonUtil.AZDBDATASHEETSVCS_MAIN,
                                           CommonUtil.CHANGEDSDIMUNIT_REQUEST_METHOD,
                                           strBldApplyArgs.ToString(),
                                           strBldApplyRes, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Toggles whether claimed objects are shown on the current page of a summary sheet. A
        /// project summary is refused because only the plain-summary flag is tested, and the
        /// CANMODIFYSUMMARY privilege is required.
        /// </summary>
        public void ShowHideClaim()
        {
            if (!m_bSummary)
            {
                MessageBox.Show("Please open a non-project summary sheet", CommonUtil.PRODUCTNAME, MessageBoxButtons.OK);
                return;
            }

            if (m_bSummary && (!PrivilegeCheck.GetInstance().CANMODIFYSUMMARY))
            {
                MessageBox.Show("Can Modify privilege is required to perform this operation",
                    CommonUtil.PRODUCTNAME, MessageBoxButtons.OK);
                return;
            }

            StringBuilder strBldApplyArgs = new StringBuilder();

            // The local flag flips before the request is sent, so it changes even if the post then
            // fails.
            if (m_bShowClaimed)
            {
                m_bShowClaimed = false;
                strBldApplyArgs.AppendFormat(CommonUtil.HIDECLAIM_REQUEST,
                    m_ID, m_curPage.ID);
            }
            else
            {
                m_bShowClaimed = true;
                strBldApplyArgs.AppendFormat(CommonUtil.SHOWCLAIM_REQUEST,
                    m_ID, m_curPage.ID);
            }

            StringBuilder strBldApplyRes = new StringBuilder();
            // The show and hide requests go through the filter service method; the reply's message
            // is shown only when the post succeeds.
            if (RequestDelegate.GetInstance().PostRequest(
                                 CommonUtil.AZDBDATASHEETSVCS_MAIN,
                                 CommonUtil.APPLYFILTER_REQUEST_METHOD,
                                 strBldApplyArgs.ToString(),
                                 strBldApplyRes, false))
            {
                XPathDocument doc = new XPathDocument(new StringReader(strBldApplyRes.ToString()));
                XPathNavigator Nav = doc.CreateNavigator();
                string strMessage = XPathHelper.GetInstance().GetInnerValueFromNode(Nav, CommonUtil.MESSAGE);
                MessageBox.Show(strMessage, CommonUtil.PRODUCTNAME, MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Asks the service to make a summary datasheet project-wide. It is refused outside a
        /// summary, in the root project, without the modify-summary privilege, or when the current
        /// context is not a project. On success the datasheet is marked a summary.
        /// </summary>
        public void MakeProjectWide()
        {
            if (!ISSUMMARY)
            {
                MessageBox.Show("Please open summary datasheet!", CommonUtil.PRODUCTNAME, MessageBoxButtons.OK);
                return;
            }

            if (PrivilegeCheck.GetInstance().ISROOTPROJECT ||
                !PrivilegeCheck.GetInstance().CANMODIFYSUMMARY)
            {
                MessageBox.Show("Please open project!", CommonUtil.PRODUCTNAME, MessageBoxButtons.OK);
                return;
            }

            if (!RequestDelegate.GetInstance().IsProject())
            {
                MessageBox.Show("Please open a project!", CommonUtil.PRODUCTNAME, MessageBoxButtons.OK);
                return;
            }

            StringBuilder strBldArgs = new StringBuilder();
            strBldArgs.AppendFormat(CommonUtil.MAKEPROJECTWIDE_REQUEST, m_ID);

            StringBuilder strBldRes = new StringBuilder();
            if (RequestDelegate.GetInstance().PostRequest(
                                         CommonUtil.AZDBDATASHEETSVCS_MAIN,
                                         CommonUtil.MAKEPROJECTWIDE_REQUEST_METHOD,
                                         strBldArgs.ToString(),
                                         strBldRes, true))
            {
                // This sets only the plain-summary flag; the project-summary flag comes from the
                // parsed message and is unchanged.
                ISSUMMARY = true;
            }
        }

        /// <summary>
        /// Deletes the objects behind the selected fields in two rounds. The first request lists
        /// the fields with flag ZERO. If the reply's message type is QUESTION, each returned
        /// message is put to the user, and the fields and objects answered Yes are posted again
        /// with flag ONE. No and Cancel both leave an item out.
        /// </summary>
        public void DeleteObject()
        {
            ArrayList fieldIdArray = m_curPage.SelectedFields;
            StringBuilder strBldApplyArgs = new StringBuilder();

            StringBuilder fieldIdArgs = null;

            if (fieldIdArray.Count == 0)
            {
                return;
            }
            fieldIdArgs = new StringBuilder();

            for (int i = 0; i < fieldIdArray.Count; i++)
            {
                IArea area = (IArea)fieldIdArray[i];
                if (area != null)
                {
                    // The repeat-index form is chosen by the page's repeat direction, not by each
                    // field's own index.
                    if (m_curPage.RepeatDirection == CommonUtil.ERROR)
                    {
                        fieldIdArgs.AppendFormat(CommonUtil.FIELDOBJOPERATE_REQUEST_PART2, area.ID);
                    }
                    else
                    {
                        fieldIdArgs.AppendFormat(CommonUtil.FIELDOBJOPERATE_REQUEST_PART2_CL, area.ID, area.REPEATINDEX.ToString());
                    }
                }
            }

            // The request is three parts: a head naming the method, page and flag, the field
            // fragments, and a closing part naming the method again.
            strBldApplyArgs.AppendFormat(CommonUtil.FIELDOBJOPERATE_REQUEST_PATRT1, m_ID,
                CommonUtil.DELETEFIELDOBJ_REQUEST_METHOD, m_curPage.ID, CommonUtil.ZERO);
            strBldApplyArgs.Append(fieldIdArgs);
            strBldApplyArgs.AppendFormat(CommonUtil.FIELDOBJOPERATE_REQUEST_PART3, CommonUtil.DELETEFIELDOBJ_REQUEST_METHOD);

            StringBuilder strBldApplyRes = new StringBuilder();
            if (!RequestDelegate.GetInstance().PostRequest(
                                 CommonUtil.AZDBDATASHEETSVCS_MAIN,
                                 CommonUtil.DELETEFIELDOBJ_REQUEST_METHOD,
                                 strBldApplyArgs.ToString(),
                                 strBldApplyRes, true))
            {
                return;
            }

            if (strBldApplyRes.Length <= 0)
            {
                return;
            }

            XPathDocument doc = new XPathDocument(new StringReader(strBldApplyRes.ToString()));
            XPathNavigator Nav = doc.CreateNavigator();
            string mType = XPathHelper.GetInstance().GetAttrValueFromDoc(Nav, CommonUtil.MESSAGE, CommonUtil.MESSAGETYPE);
            // Only a QUESTION reply starts the confirmation round; any other message type ends the
            // command.
            if (mType.Equals(CommonUtil.QUESTION))
            {
                bool bRepeatIndexOn = false;
                if (m_curPage.RepeatDirection != CommonUtil.ERROR)
                {
                    bRepeatIndexOn = true;
                }

                StringBuilder strBldDetachArgs = new StringBuilder();
                System.Xml.XPath.XPathNodeIterator iter = Nav.Select("//" + CommonUtil.MESSAGE);
                while (iter.MoveNext())
                {
                    XPathNavigator indexNav = iter.Current;
                    string strText = string.Empty;
                    string strObjectId = string.Empty;
                    string strFiledId = string.Empty;
                    string strIndex = string.Empty;
                    strText = indexNav.GetAttribute(CommonUtil.TEXT, "");
                    if (MessageBox.Show(strText, CommonUtil.PRODUCTNAME,
                           MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning) == DialogResult.Yes)
                    {
                        strObjectId = indexNav.GetAttribute(CommonUtil.OBJECTID, "");
                        strFiledId = indexNav.GetAttribute(CommonUtil.FIELDID, "");
                        if (bRepeatIndexOn)
                        {
                            strIndex = indexNav.GetAttribute(CommonUtil.INDEX, "");
                            strBldDetachArgs.AppendFormat(CommonUtil.FIELDOBJOPERATE_REQUEST_PART2_CL_CONFIRMED,
                                strFiledId, strObjectId, strIndex);
                        }
                        else
                        {
                            strBldDetachArgs.AppendFormat(CommonUtil.FIELDOBJOPERATE_REQUEST_PART2_CONFIRMED,
                                strFiledId, strObjectId);
                        }
                    }
                }

                // Once the reply was a question, the second request is posted even if the user
                // confirmed nothing, in which case its field list is empty.
                StringBuilder applyDetachArgs = new StringBuilder();
                applyDetachArgs.AppendFormat(CommonUtil.FIELDOBJOPERATE_REQUEST_PATRT1, m_ID,
                    CommonUtil.DELETEFIELDOBJ_REQUEST_METHOD, m_curPage.ID, CommonUtil.ONE);
                applyDetachArgs.Append(strBldDetachArgs);
                applyDetachArgs.AppendFormat(CommonUtil.FIELDOBJOPERATE_REQUEST_PART3, CommonUtil.DELETEFIELDOBJ_REQUEST_METHOD);

                StringBuilder strBldDetachRes = new StringBuilder();

                RequestDelegate.GetInstance().PostRequest(
                                     CommonUtil.AZDBDATASHEETSVCS_MAIN,
                                     CommonUtil.DELETEFIELDOBJ_REQUEST_METHOD,
                                     applyDetachArgs.ToString(),
                                     strBldDetachRes, true);
            }
        }

        /// <summary>
        /// Same two-round flow as DeleteObject, using the hide method: the first pass names the
        /// selected fields, and a QUESTION reply leads to a per-item Yes/No/Cancel and a second
        /// request with the confirmed items.
        /// </summary>
        public void HideObject()
        {
            ArrayList fieldIdArray = m_curPage.SelectedFields;
            StringBuilder strBldApplyArgs = new StringBuilder();

            StringBuilder fieldIdArgs = null;

            if (fieldIdArray.Count == 0)
            {
                return;
            }
            fieldIdArgs = new StringBuilder();

            for (int i = 0; i < fieldIdArray.Count; i++)
            {
                IArea area = (IArea)fieldIdArray[i];
                if (area != null)
                {
                    if (m_curPage.RepeatDirection == CommonUtil.ERROR)
                    {
                        fieldIdArgs.AppendFormat(CommonUtil.FIELDOBJOPERATE_REQUEST_PART2, area.ID);
                    }
                    else
                    {
                        fieldIdArgs.AppendFormat(CommonUtil.FIELDOBJOPERATE_REQUEST_PART2_CL, area.ID, area.REPEATINDEX.ToString());
                    }
                }
            }

            strBldApplyArgs.AppendFormat(CommonUtil.FIELDOBJOPERATE_REQUEST_PATRT1, m_ID,
                CommonUtil.HIDEFIELDOBJ_REQUEST_METHOD, m_curPage.ID, CommonUtil.ZERO);
            strBldApplyArgs.Append(fieldIdArgs);
            strBldApplyArgs.AppendFormat(CommonUtil.FIELDOBJOPERATE_REQUEST_PART3, CommonUtil.HIDEFIELDOBJ_REQUEST_METHOD);

            StringBuilder strBldApplyRes = new StringBuilder();
            if (!RequestDelegate.GetInstance().PostRequest(
                                 CommonUtil.AZDBDATASHEETSVCS_MAIN,
                                 CommonUtil.HIDEFIELDOBJ_REQUEST_METHOD,
                                 strBldApplyArgs.ToString(),
                                 strBldApplyRes, true))
            {
                return;
            }

            if (strBldApplyRes.Length <= 0)
            {
                return;
            }

            XPathDocument doc = new XPathDocument(new StringReader(strBldApplyRes.ToString()));
            XPathNavigator Nav = doc.CreateNavigator();
            string mType = XPathHelper.GetInstance().GetAttrValueFromDoc(Nav, CommonUtil.MESSAGE, CommonUtil.MESSAGETYPE);
            if (mType.Equals(CommonUtil.QUESTION))
            {
                bool bRepeatIndexOn = false;
                if (m_curPage.RepeatDirection != CommonUtil.ERROR)
                {
                    bRepeatIndexOn = true;
                }

                StringBuilder strBldDetachArgs = new StringBuilder();
                System.Xml.XPath.XPathNodeIterator iter = Nav.Select("//" + CommonUtil.MESSAGE);
                while (iter.MoveNext())
                {
                    XPathNavigator indexNav = iter.Current;
                    string strText = string.Empty;
                    string strObjectId = string.Empty;
                    string strFiledId = string.Empty;
                    string strIndex = string.Empty;
                    strText = indexNav.GetAttribute(CommonUtil.TEXT, "");
                    if (MessageBox.Show(strText, CommonUtil.PRODUCTNAME,
                           MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning) == DialogResult.Yes)
                    {
                        strObjectId = indexNav.GetAttribute(CommonUtil.OBJECTID, "");
                        strFiledId = indexNav.GetAttribute(CommonUtil.FIELDID, "");
                        if (bRepeatIndexOn)
                        {
                            strIndex = indexNav.GetAttribute(CommonUtil.INDEX, "");
                            strBldDetachArgs.AppendFormat(CommonUtil.FIELDOBJOPERATE_REQUEST_PART2_CL_CONFIRMED,
                                strFiledId, strObjectId, strIndex);
                        }
                        else
                        {
                            strBldDetachArgs.AppendFormat(CommonUtil.FIELDOBJOPERATE_REQUEST_PART2_CONFIRMED,
                                strFiledId, strObjectId);
                        }
                    }
                }

                StringBuilder applyDetachArgs = new StringBuilder();
                applyDetachArgs.AppendFormat(CommonUtil.FIELDOBJOPERATE_REQUEST_PATRT1, m_ID,
                    CommonUtil.HIDEFIELDOBJ_REQUEST_METHOD, m_curPage.ID, CommonUtil.ONE);
                applyDetachArgs.Append(strBldDetachArgs);
                applyDetachArgs.AppendFormat(CommonUtil.FIELDOBJOPERATE_REQUEST_PART3, CommonUtil.HIDEFIELDOBJ_REQUEST_METHOD);

                StringBuilder strBldDetachRes = new StringBuilder();

                RequestDelegate.GetInstance().PostRequest(
                                     CommonUtil.AZDBDATASHEETSVCS_MAIN,
                                     CommonUtil.HIDEFIELDOBJ_REQUEST_METHOD,
                                     applyDetachArgs.ToString(),
                                     strBldDetachRes, true);
            }
        }

        /// <summary>
        /// Lets the user choose which object the current field shows. When the service returns a
        /// class view, the object is picked through that view. Otherwise the service lists
        /// candidate objects for a dialog. Either way the choice is posted as a show-field-object
        /// request, with the repeat index when the field has one.
        /// </summary>
        public void ShowObject()
        {
            StringBuilder fieldId = new StringBuilder();

            IArea area = m_curPage.GetCurrentField();
            if (area == null)
            {
                return;
            }
            fieldId.Append(area.ID);

            StringBuilder strBldApplyArgs = new StringBuilder();
            if (area.REPEATINDEX == CommonUtil.NOREPEATINDEX)
            {
                strBldApplyArgs.AppendFormat(CommonUtil.SHOWPRIMARYOBJ_REQUEST,
                    m_ID, m_curPage.ID, fieldId.ToString());
            }
            else
            {
                strBldApplyArgs.AppendFormat(CommonUtil.SHOWPRIMARYOBJ_REQUEST_CL,
                    m_ID, m_curPage.ID, fieldId.ToString(), area.REPEATINDEX.ToString());
            }

            StringBuilder strBldApplyRes = new StringBuilder();
            if (!RequestDelegate.GetInstance().PostRequest(
                                CommonUtil.AZDBDATASHEETSVCS_MAIN,
                                CommonUtil.SHOWPRIMARYOBJ_REQUEST_METHOD,
                                strBldApplyArgs.ToString(),
                                strBldApplyRes, true))
            {
                return;
            }

            XPathDocument doc = new XPathDocument(new StringReader(strBldApplyRes.ToString()));
            XPathNavigator Nav = doc.CreateNavigator();
            // A non-empty class view means the object picker is driven by that view; an empty one
            // falls back to the service's candidate list.
            string classView = XPathHelper.GetInstance().GetAttrValueFromDoc(Nav,
                CommonUtil.SHOWPRIMARYOBJ, CommonUtil.CLASSVIEW);
            if (classView.Length > 0)
            {
                // CommonUtil.ERROR from the picker means the user chose nothing.
                int objId = RequestDelegate.GetInstance().SelectObjByClassView(classView);
                if (objId != CommonUtil.ERROR)
                {
                    StringBuilder strBldApplySelArgs = new StringBuilder();
                    if (area.REPEATINDEX == CommonUtil.NOREPEATINDEX)
                    {
                        strBldApplySelArgs.AppendFormat(CommonUtil.SHOWFIELDOBJ_REQUEST,
                               m_ID, m_curPage.ID, fieldId.ToString(), objId.ToString());
                    }
                    else
                    {
                        strBldApplySelArgs.AppendFormat(CommonUtil.SHOWFIELDOBJ_REQUEST_INDEX,
                               m_ID, m_curPage.ID, fieldId.ToString(), objId.ToString(), area.REPEATINDEX.ToString());
                    }

                    StringBuilder strBldApplySelRes = new StringBuilder();
                    RequestDelegate.GetInstance().PostRequest(
                                       CommonUtil.AZDBDATASHEETSVCS_MAIN,
                                       CommonUtil.SHOWFIELDOBJ_REQUEST_METHOD,
                                       strBldApplySelArgs.ToString(),
                                       strBldApplySelRes, true);
                }
            }
            else
            {
                StringBuilder strBldApplyArgs1 = new StringBuilder();
                if (area.REPEATINDEX == CommonUtil.NOREPEATINDEX)
                {
                    strBldApplyArgs1.AppendFormat(CommonUtil.SHOWFIELDOBJ_NOCV_REQUEST,
                        m_ID, m_curPage.ID, fieldId.ToString());
                }
                else
                {
                    strBldApplyArgs1.AppendFormat(CommonUtil.SHOWFIELDOBJ_NOCV_REQUEST_INDEX,
                        m_ID, m_curPage.ID, fieldId.ToString(), area.REPEATINDEX.ToString());
                }

                StringBuilder strBldApplyRes1 = new StringBuilder();
                if (!RequestDelegate.GetInstance().PostRequest(
                                 CommonUtil.AZDBDATASHEETSVCS_MAIN,
                                 CommonUtil.SHOWFIELDOBJ_REQUEST_METHOD,
                                 strBldApplyArgs1.ToString(),
                                 strBldApplyRes1, true))
                {
                    return;
                }

                if (strBldApplyRes1.Length <= 0)
                {
                    return;
                }

                SelectObjDlg objdlg = new SelectObjDlg();
                if (objdlg.InitObjs(strBldApplyRes1.ToString()))
                {
                    objdlg.ShowDialog();
                    // A null OBJID means the dialog was cancelled.
                    if (objdlg.OBJID != null)
                    {
                        StringBuilder strBldApplySelArgs = new StringBuilder();
                        if (area.REPEATINDEX == CommonUtil.NOREPEATINDEX)
                        {
                            strBldApplySelArgs.AppendFormat(CommonUtil.SHOWFIELDOBJ_REQUEST,
                                m_ID, m_curPage.ID, fieldId.ToString(), objdlg.OBJID);
                        }
                        else
                        {
                            strBldApplySelArgs.AppendFormat(CommonUtil.SHOWFIELDOBJ_REQUEST_INDEX,
                                m_ID, m_curPage.ID, fieldId.ToString(), objdlg.OBJID, area.REPEATINDEX.ToString());
                        }

                        StringBuilder strBldApplySelRes = new StringBuilder();
                        RequestDelegate.GetInstance().PostRequest(
                                           CommonUtil.AZDBDATASHEETSVCS_MAIN,
                                           CommonUtil.SHOWFIELDOBJ_REQUEST_METHOD,
                                           strBldApplySelArgs.ToString(),
                                           strBldApplySelRes, true);
                    }
                }
            }
        }

        /// <summary>
        /// Changes the case shown in the current field. It fetches the field's object ID, or uses
        /// -1 when there is none, then asks the service whether a change is allowed. If the service
        /// sends a message, the user must answer Yes. The user then picks a case and the choice is
        /// posted.
        /// </summary>
        public void ShowCase()
        {
            StringBuilder fieldId = new StringBuilder();
            int index = CommonUtil.NOREPEATINDEX;
            if (!m_curPage.GetCurrentFieldID(fieldId, ref index))
            {
                return;
            }

            StringBuilder strBldApplyArgs = new StringBuilder();
            if (index == CommonUtil.NOREPEATINDEX)
            {
                strBldApplyArgs.AppendFormat(CommonUtil.GETFIELDOBJECT_REQUEST,
                    m_ID, m_curPage.ID, fieldId.ToString(), CommonUtil.ZERO);
            }
            else
            {
                strBldApplyArgs.AppendFormat(CommonUtil.GETFIELDOBJECT_REQUEST_CL,
                    m_ID, m_curPage.ID, fieldId.ToString(), index.ToString(), CommonUtil.ZERO);
            }

            StringBuilder strBldApplyRes = new StringBuilder();
            if (!RequestDelegate.GetInstance().PostRequest(
                                CommonUtil.AZDBDATASHEETSVCS_MAIN,
                                CommonUtil.GETFIELDOBJECT_REQUEST_METHOD,
                                strBldApplyArgs.ToString(),
                                strBldApplyRes, true))
            {
                return;
            }

            // The case picker always gets a one-item list: the field's object ID, or -1 when the
            // reply is empty or has no object ID.
            List<int> list = new List<int>();
            if (strBldApplyRes.Length == 0)
            {
                list.Add(-1);
            }
            else
            {
                XPathDocument doc = new XPathDocument(new StringReader(strBldApplyRes.ToString()));
                XPathNavigator nav = doc.CreateNavigator();
                string objId = XPathHelper.GetInstance().GetAttrValueFromDoc(nav,
                    CommonUtil.FIELDOBJECT, CommonUtil.OBJECTID);
                if (objId.Length != 0)
                {
                    list.Add(Convert.ToInt32(objId));
                }
                else
                {
                    list.Add(-1);
                }
            }


            StringBuilder caseArgs = new StringBuilder();
            StringBuilder strBldRes = new StringBuilder();
            caseArgs.AppendFormat(CommonUtil.SHOWFIELDCASE_REQUEST, m_ID, m_curPage.ID, fieldId.ToString());
            if (!RequestDelegate.GetInstance().PostRequest(
                                 CommonUtil.AZDBDATASHEETSVCS_MAIN,
                                 CommonUtil.SHOWFIELDCASE_REQUEST_METHOD,
                                 caseArgs.ToString(), strBldRes, true))
            {
                return;
            }

            if (strBldRes.Length == 0)
            {
                return;
            }
            XPathDocument doc1 = new XPathDocument(new StringReader(strBldRes.ToString()));
            XPathNavigator Nav = doc1.CreateNavigator();
            string strMessage = XPathHelper.GetInstance().GetInnerValueFromNode(Nav, CommonUtil.MESSAGE);
            DialogResult result = DialogResult.Yes;
            // No message means no confirmation is needed, so result stays Yes.
            if (strMessage.Length > 0)
            {
                result = MessageBox.Show(
                     strMessage,
                     CommonUtil.PRODUCTNAME,
                     MessageBoxButtons.YesNo);
            }

            if (result == DialogResult.Yes)
            {
                // CommonUtil.ERROR from the picker means no case was chosen and nothing is posted.
                int caseId = RequestDelegate.GetInstance().SelectCase(0, false, list);
                if (caseId != CommonUtil.ERROR)
                {
                    StringBuilder arguments = new StringBuilder();
                    arguments.AppendFormat(CommonUtil.SHOWFIELDCASE_CASEID_REQUEST,
                        m_ID, m_curPage.ID, fieldId.ToString(), caseId.ToString());

                    StringBuilder strBldApplySelRes = new StringBuilder();
                    RequestDelegate.GetInstance().PostRequest(
                                       CommonUtil.AZDBDATASHEETSVCS_MAIN,
                                       CommonUtil.SHOWFIELDCASE_REQUEST_METHOD,
                                       arguments.ToString(),
                                       strBldApplySelRes, true);
                }
            }
        }

        /// <summary>
        /// Asks the service to hide the case of the current field. The post's result is not
        /// checked; a reply is read whenever it is non-empty, and its message is shown only when
        /// the type is ALERT.
        /// </summary>
        public void HideCase()
        {
            StringBuilder fieldId = new StringBuilder();
            int index = CommonUtil.NOREPEATINDEX;
            if (!m_curPage.GetCurrentFieldID(fieldId, ref index))
            {
                return;
            }

            StringBuilder caseArgs = new StringBuilder();
            StringBuilder strBldRes = new StringBuilder();
            caseArgs.AppendFormat(CommonUtil.HIDECASE_REQUEST,
                m_ID, m_curPage.ID, fieldId.ToString());
            RequestDelegate.GetInstance().PostRequest(
                                    CommonUtil.AZDBDATASHEETSVCS_MAIN,
                                    CommonUtil.HIDECASE_REQUEST_METHOD,
                                    caseArgs.ToString(), strBldRes, false);

            if (strBldRes.ToString() != string.Empty)
            {
                XPathDocument doc1 = new XPathDocument(new StringReader(strBldRes.ToString()));
                XPathNavigator Nav = doc1.CreateNavigator();
                string mType = XPathHelper.GetInstance().GetAttrValueFromDoc(Nav, CommonUtil.MESSAGE, CommonUtil.MESSAGETYPE);
                if (mType.Equals(CommonUtil.ALERT))
                {
                    string strMessage = XPathHelper.GetInstance().GetInnerValueFromNode(Nav, CommonUtil.MESSAGE);
                    MessageBox.Show(strMessage, CommonUtil.PRODUCTNAME, MessageBoxButtons.OK);
                }
            }
        }

        /// <summary>
        /// Copies a case into the current field in two requests. The first announces the copy;
        /// after the user picks from the restricted case list, the second sends the chosen case ID.
        /// The repeat-index form is used for both when the field has an index.
        /// </summary>
        public void CopyCase()
        {
            StringBuilder fieldId = new StringBuilder();
            int index = CommonUtil.NOREPEATINDEX;
            bool bChangeIndex = false;
            if (!m_curPage.GetCurrentFieldID(fieldId, ref index))
            {
                return;
            }
            StringBuilder applyArgs = new StringBuilder();
            if (index.Equals(CommonUtil.NOREPEATINDEX))
            {
                applyArgs.AppendFormat(CommonUtil.COPYCASE_REQUEST,
                    m_ID, m_curPage.ID, fieldId.ToString());
            }
            else
            {
                applyArgs.AppendFormat(CommonUtil.COPYCASE_REQUEST_CL,
                        m_ID, m_curPage.ID, fieldId.ToString(), index.ToString());
                bChangeIndex = true;
            }

            StringBuilder applyRes = new StringBuilder();
            if (!RequestDelegate.GetInstance().PostRequest(
                                    CommonUtil.AZDBDATASHEETSVCS_MAIN,
                                    CommonUtil.COPYCASE_REQUEST_METHOD,
                                    applyArgs.ToString(), applyRes, true))
            {
                return;
            }

            // CommonUtil.ERROR from the restricted picker ends the copy after only the first
            // request.
            int resId = RequestDelegate.GetInstance().SelectRestrictedCase();
            if (resId != CommonUtil.ERROR)
            {
                StringBuilder strBldArgs = new StringBuilder();
                if (!bChangeIndex)
                {
                    strBldArgs.AppendFormat(CommonUtil.COPYCASE_CASEID_REQUEST,
                        m_ID, m_curPage.ID, fieldId.ToString(), resId.ToString());
                }
                else
                {
                    strBldArgs.AppendFormat(CommonUtil.COPYCASE_CASEID_REQUEST_CL,
                        m_ID, m_curPage.ID, fieldId.ToString(), index.ToString(), resId.ToString());
                }

                StringBuilder strBldRes = new StringBuilder();
                RequestDelegate.GetInstance().PostRequest(
                                   CommonUtil.AZDBDATASHEETSVCS_MAIN,
                                   CommonUtil.COPYCASE_REQUEST_METHOD,
                                   strBldArgs.ToString(),
                                   strBldRes, true);
            }
        }

        /// <summary>
        /// Maps each distinct field ID in the list to its repeat index as text; for a field ID seen
        /// twice, the first area's index is kept.
        /// </summary>
        private Hashtable GetSelectedFieldIDs(ArrayList list)
        {
            Hashtable hashTable = new Hashtable();

            for (int i = 0; i < list.Count; i++)
            {
                IArea area = (IArea)list[i];
                string fieldId = area.ID;
                string index = area.REPEATINDEX.ToString();
                if (hashTable.ContainsKey(fieldId))
                {
                    continue;
                }
                hashTable.Add(fieldId, index);
            }
            return hashTable;
        }

        /// <summary>
        /// Returns the request text for one field's status; nothing is posted. The plain form is
        /// chosen when the repeat index equals CommonUtil.ERROR.
        /// </summary>
        private string GetStatusForSingleField(IArea area)
        {
            StringBuilder strBldArgs = new StringBuilder();
            if (area.REPEATINDEX == CommonUtil.ERROR)
            {
                strBldArgs.AppendFormat(CommonUtil.GETFIELDSTATUS_REQUEST,
                    m_ID, m_curPage.ID, area.ID);
            }
            else
            {
                strBldArgs.AppendFormat(CommonUtil.GETFIELDSTATUS_REQUEST_CL,
                    m_ID, m_curPage.ID, area.ID, area.REPEATINDEX.ToString());
            }
            return strBldArgs.ToString();
        }

        /// <summary>
        /// Wraps the given field fragments between the two parts of the multiple-field status
        /// request; nothing is posted.
        /// </summary>
        private string GetStatusForMultipleFields(StringBuilder strFileds)
        {
            StringBuilder strBldArgs = new StringBuilder();
            strBldArgs.AppendFormat(CommonUtil.GETFIELDSTATUS_MULTIPLE_PART1, m_ID, m_curPage.ID);
            strBldArgs.Append(strFileds.ToString());
            strBldArgs.Append(CommonUtil.GETFIELDSTATUS_MULTIPLE_PART2);
            return strBldArgs.ToString();
        }

        /// <summary>
        /// Posts the overspill request for the current page; the reply is not read.
        /// </summary>
        public void Overspill()
        {
            StringBuilder strBldArgs = new StringBuilder();
            strBldArgs.AppendFormat(CommonUtil.DATASHEETOVERSPILL_REQUEST,
                m_ID, m_curPage.ID);
            StringBuilder strBldRes = new StringBuilder();
            RequestDelegate.GetInstance().PostRequest(
                CommonUtil.AZDBDATASHEETSVCS_MAIN,
                CommonUtil.DATASHEETOVERSPILL_REQUEST_METHOD,
                strBldArgs.ToString(),
                strBldRes, true);
        }

        /// <summary>
        /// Opens the property dialog for the current page's selected value fields: integer, real,
        /// boolean, date and string areas. Other selected fields are dropped. One shared type gets
        /// the uniform dialog, and mixed types get the non-uniform one.
        /// </summary>
        public void FieldProperties()
        {
            var page = GetCurrentPage();
            if (page != null)
            {
                ArrayList selectedFields = page.SelectedFields;
                if (selectedFields != null && selectedFields.Count > 0 && page.SelectedFieldsHaveProperties())
                {
                    var subSelectedFields = new ArrayList();
                    var selectedFieldTypes = new HashSet<Type>();

                    foreach (var field in selectedFields)
                    {
                        if ((field is IntegerValueArea) ||
                            (field is RealValueArea) ||
                            (field is BoolValueArea) ||
                            (field is DateValueArea) ||
                            (field is StringValueArea))
                        {
                            subSelectedFields.Add(field);
                            selectedFieldTypes.Add(field.GetType());
                        }
                    }

                    if (subSelectedFields.Count == 0)
                    {
                        return;
                    }

                    Form dlg = null;

                    // The HashSet holds each distinct runtime type once, so a count of 1 means all
                    // kept fields share one area type.
                    if (selectedFieldTypes.Count == 1)
                    {
                        dlg = new PropertyDlgUniformSelection(this, subSelectedFields);
                    }
                    else
                    {
                        dlg = new PropertyDlgNonUniformSelection(this, subSelectedFields);
                    }
                    dlg.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Rebuilds areas and restyles every page in order, then activates the page that was
        /// current before and makes it current again. Any failure is rethrown.
        /// </summary>
        public void UpdatePagesStyle()
        {
            try
            {
                Page curPage = GetCurrentPage();
                for (int i = 0; i < m_pages.Count; i++)
                {
                    Page page = (Page)m_pages[i];
                    page.GenerateAreas();
                    page.UpdateStyle();
                }

                // Restyling may change which sheet is active and which page is current, so both
                // are restored from the page saved before the loop.
                curPage.WORKSHEET.Activate();
                SetCurrentPage(curPage);
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        public void SelectAllFieldInCurPage()
        {
            m_curPage.SelectAllField();
        }

        /// <summary>
        /// Must be called before GeneratePages for the comparison to take effect, since pages
        /// receive the compare target as they are built.
        /// </summary>
        public void SetCompareInfo(string comparedDocID, string comparedDocStatus)
        {
            m_comparedDocID = comparedDocID;
            m_comparedDocStatus = comparedDocStatus;
        }

        /// <summary>
        /// Posts only the page ID as the request body; the local sheet and Page object are
        /// untouched here.
        /// </summary>
        public void DeletePageFromWorkspace(Page page)
        {
            StringBuilder strBldRes = new StringBuilder();
            RequestDelegate.GetInstance().PostRequest(
                CommonUtil.AZDBDATASHEETSVCS_MAIN,
                CommonUtil.DELETEPAGE_REQUEST_METHOD,
                page.ID, strBldRes, true);
        }

        /// <summary>
        /// Ignored on read-only or unscoped datasheets; otherwise passed to the current page.
        /// </summary>
        public void UpdateRadioGroup(string strGroupID, string strGroupValue)
        {
            if (m_bReadOnly ||
                !m_bScoped)
            {
                return;
            }
            Page curpage = GetCurrentPage();

            curpage.UpdateRadioGroup(strGroupID, strGroupValue);
        }

        /// <summary>
        /// Same gate as UpdateRadioGroup: read-only or unscoped datasheets ignore the change.
        /// </summary>
        public void UpdateCheckBox(string strFieldID, string strCheckValue)
        {
            if (m_bReadOnly ||
                !m_bScoped)
            {
                return;
            }
            Page curpage = GetCurrentPage();

            curpage.UpdateCheckBox(strFieldID, strCheckValue);
        }

        /// <summary>
        /// Same read-only and scope gate, for qualifier radio groups.
        /// </summary>
        public void UpdateQualifierRadioGroup(string strGroupID, string strGroupValue)
        {
            if (m_bReadOnly ||
                !m_bScoped)
            {
                return;
            }
            Page curpage = GetCurrentPage();

            curpage.UpdateQualifierRadioGroup(strGroupID, strGroupValue);
        }

        /// <summary>
        /// Starts a copy: the paste cache is cleared, this datasheet and its current page are
        /// recorded as the copy source, and the page copies its values. Because COPIEDPAGE ignores
        /// null, a missing current page keeps any older source.
        /// </summary>
        public void HandleCopyValueEvent()
        {
            DatasheetFacade.GetInstance().ClearPasteCache();

            this.DATASHEETDIRECTOR.COPIEDDATASHEET = this;
            this.COPIEDPAGE = this.m_curPage;
            this.m_curPage.CopyValue();
        }

        /// <summary>
        /// Pasting always goes into the current page, whichever datasheet was the copy source.
        /// </summary>
        public void HandlePasteValueEvent(string ClipboardContents, xldsePasteSource pstSource)
        {
            this.m_curPage.PasteValue(ClipboardContents, pstSource);
        }

        /// <summary>
        /// Submits the datasheet in two steps. A ZERO request checks first; if the reply has a
        /// message, the user must answer Yes. A ONE request then submits, and its message is shown.
        /// Returns true only after a successful second post; a failed first post returns false
        /// silently.
        /// </summary>
        public bool Submit()
        {
            StringBuilder buildCheckCallRes = new StringBuilder();
            StringBuilder checkArgs = new StringBuilder();
            checkArgs.AppendFormat(CommonUtil.SUBMIT_REQUEST, CommonUtil.ZERO, m_ID);
            if (!RequestDelegate.GetInstance().
                PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN, CommonUtil.SUBMIT_REQUEST_METHOD,
                checkArgs.ToString(), buildCheckCallRes, true))
            {
                return false;
            }

            try
            {
                XPathDocument doc = new XPathDocument(new StringReader(buildCheckCallRes.ToString()));
                XPathNavigator Nav = doc.CreateNavigator();
                string strMessage = XPathHelper.GetInstance().GetInnerValueFromNode(Nav, CommonUtil.MESSAGE);
                DialogResult result;
                // An empty message means the check raised nothing, so the submit goes ahead
                // without asking.
                if (strMessage.Length > 0)
                {
                    result = MessageBox.Show(
                         strMessage,
                         CommonUtil.PRODUCTNAME,
                         MessageBoxButtons.YesNoCancel);
                }
                else
                {
                    result = DialogResult.Yes;
                }

                if (result == DialogResult.Yes)
                {
                    StringBuilder buildCallRes = new StringBuilder();
                    StringBuilder args = new StringBuilder();
                    args.AppendFormat(CommonUtil.SUBMIT_REQUEST, CommonUtil.ONE, m_ID);

                    // A failed submit post shows the zero-documents message and returns false.
                    if (!RequestDelegate.GetInstance().
                        PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN, CommonUtil.SUBMIT_REQUEST_METHOD,
                        args.ToString(), buildCallRes, false))
                    {
                        MessageBox.Show(CommonUtil.SUBMIT_ZERO_DOCUMENT, CommonUtil.PRODUCTNAME,
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return false;
                    }
                    XPathDocument doc1 = new XPathDocument(new StringReader(buildCallRes.ToString()));
                    XPathNavigator Nav1 = doc1.CreateNavigator();
                    string strMessage1 = XPathHelper.GetInstance().GetInnerValueFromNode(Nav1, CommonUtil.MESSAGE);
                    MessageBox.Show(strMessage1, CommonUtil.PRODUCTNAME,
                        MessageBoxButtons.OK, MessageBoxIcon.Information);

                    return true;
                }
                // No or Cancel at the question also ends with the zero-documents message.
                MessageBox.Show(CommonUtil.SUBMIT_ZERO_DOCUMENT, CommonUtil.PRODUCTNAME,
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
            catch (Exception ex)
            {
                ExceptionMessage.getInstance().ShowMsg("Submit Datasheet Failure",
                    ex, m_workbook.Application.Hwnd);
                return false;
            }
        }

        /// <summary>
        /// Issues the datasheet. When the framework's revise path is supported, this datasheet is
        /// closed through the director and the revise is started with the saved ID. Otherwise the
        /// user enters a revision and a reason, which are HTML-encoded and posted.
        /// </summary>
        public bool Issue()
        {
            if (RequestDelegate.GetInstance().tefSupport.isTefReviseSupported())
            {
                // The ID is copied before the datasheet is closed, so the revise call does not
                // depend on this object afterwards.
                string dsid = m_ID;
                m_dataSheetDirector.CloseDatasheet(this);
                RequestDelegate.GetInstance().tefSupport.FrameworkRevise(dsid);
                return true;
            }

            RevDlg dlg = new RevDlg();
            dlg.ShowDialog();
            string strRev = dlg.REV;
            string strReason = dlg.REASON;
            // A null revision or reason means the dialog was cancelled.
            if (strRev == null || strReason == null)
            {
                return false;
            }
            StringBuilder buildRes = new StringBuilder();
            StringBuilder issueArgs = new StringBuilder();
            issueArgs.AppendFormat(CommonUtil.ISSUE_REQUEST, HttpUtility.HtmlEncode(strRev),
                HttpUtility.HtmlEncode(strReason), m_ID);
            // A failed post shows the zero-documents message; a successful one shows the service's
            // message and returns true.
            if (RequestDelegate.GetInstance().
                PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN, CommonUtil.ISSUE_REQUEST_METHOD,
                issueArgs.ToString(), buildRes, false))
            {
                try
                {
                    XPathDocument doc = new XPathDocument(new StringReader(buildRes.ToString()));
                    XPathNavigator Nav = doc.CreateNavigator();
                    string strMessage = XPathHelper.GetInstance().GetInnerValueFromNode(Nav, CommonUtil.MESSAGE);
                    MessageBox.Show(strMessage, CommonUtil.PRODUCTNAME,
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return true;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.getInstance().ShowMsg("Issue Datasheet Failure",
                        ex, m_workbook.Application.Hwnd);
                    return false;
                }
            }
            else
            {
                MessageBox.Show(CommonUtil.ISSUE_ZERO_DOCUMENT, CommonUtil.PRODUCTNAME,
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
        }

        /// <summary>
        /// Posts the check request once: success shows the service's message and returns true, a
        /// failed post shows the zero-documents message, and a reply that cannot be parsed is
        /// reported and returns false.
        /// </summary>
        public bool Check()
        {
            StringBuilder buildRes = new StringBuilder();
            StringBuilder checkArgs = new StringBuilder();
            checkArgs.AppendFormat(CommonUtil.CHECK_REQUEST, m_ID);
            if (RequestDelegate.GetInstance().
                PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN, CommonUtil.CHECK_REQUEST_METHOD,
                checkArgs.ToString(), buildRes, false))
            {
                try
                {
                    XPathDocument doc = new XPathDocument(new StringReader(buildRes.ToString()));
                    XPathNavigator Nav = doc.CreateNavigator();
                    string strMessage = XPathHelper.GetInstance().GetInnerValueFromNode(Nav, CommonUtil.MESSAGE);
                    MessageBox.Show(strMessage, CommonUtil.PRODUCTNAME,
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return true;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.getInstance().ShowMsg("Check Datasheet Failure",
                        ex, m_workbook.Application.Hwnd);
                    return false;
                }
            }
            else
            {
                MessageBox.Show(CommonUtil.CHECK_ZERO_DOCUMENT, CommonUtil.PRODUCTNAME,
                       MessageBoxButtons.OK, MessageBoxIcon.Information);
                return false;
            }
        }

        /// <summary>
        /// Withdraws the datasheet with the same two-step pattern as Submit: a ZERO request, a
        /// Yes/No/Cancel question when the reply has a message, then a ONE request. Here the result
        /// of the second post is not checked before its reply is parsed, and a failed first post
        /// returns false without a message.
        /// </summary>
        public bool Withdraw()
        {
            StringBuilder buildCheckCallRes = new StringBuilder();
            StringBuilder checkArgs = new StringBuilder();
            checkArgs.AppendFormat(CommonUtil.WITHDRAW_REQUEST, CommonUtil.ZERO, m_ID);
            if (RequestDelegate.GetInstance().
                PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN, CommonUtil.WITHDRAW_REQUEST_METHOD,
                checkArgs.ToString(), buildCheckCallRes, true))
            {
                try
                {
                    XPathDocument doc = new XPathDocument(new StringReader(buildCheckCallRes.ToString()));
                    XPathNavigator Nav = doc.CreateNavigator();
                    string strMessage = XPathHelper.GetInstance().GetInnerValueFromNode(Nav, CommonUtil.MESSAGE);
                    // The Cancel default is always replaced: by the user's answer when there is a
                    // message, or by Yes when there is none.
                    DialogResult result = DialogResult.Cancel;
                    if (strMessage.Length > 0)
                    {
                        result = MessageBox.Show(
                             strMessage,
                             CommonUtil.PRODUCTNAME,
                             MessageBoxButtons.YesNoCancel);
                    }
                    else
                    {
                        result = DialogResult.Yes;
                    }

                    if (result == DialogResult.Yes)
                    {
                        StringBuilder buildCallRes = new StringBuilder();
                        StringBuilder args = new StringBuilder();
                        args.AppendFormat(CommonUtil.WITHDRAW_REQUEST, CommonUtil.ONE, m_ID);

                        RequestDelegate.GetInstance().
                            PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN, CommonUtil.WITHDRAW_REQUEST_METHOD,
                            args.ToString(), buildCallRes, false);
                        XPathDocument doc1 = new XPathDocument(new StringReader(buildCallRes.ToString()));
                        XPathNavigator Nav1 = doc1.CreateNavigator();
                        string strMessage1 = XPathHelper.GetInstance().GetInnerValueFromNode(Nav1, CommonUtil.MESSAGE);
                        MessageBox.Show(strMessage1, CommonUtil.PRODUCTNAME,
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return true;
                    }
                    MessageBox.Show(CommonUtil.WITHDRAW_ZERO_DOCUMENT, CommonUtil.PRODUCTNAME,
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return false;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.getInstance().ShowMsg("Withdraw Datasheet Failure",
                        ex, m_workbook.Application.Hwnd);
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Writes "ID:status" into the connected property, with the status as its integer value.
        /// Example: ID "1234" with a status whose value is 2 gives "1234:2". It does nothing before
        /// the property helper exists.
        /// </summary>
        public void SetPropertyToConnected()
        {
            string val = m_ID + ":" + ((int)m_status);

            if (m_documentProp != null)
            {
                m_documentProp.SetConnectedProperty(val);
            }
        }

        /// <summary>
        /// Runs on every workbook activation in the application once hooked. The activated workbook
        /// is resolved but not consulted; the ribbon takes the dimension set of whichever datasheet
        /// the facade reports as current.
        /// </summary>
        private void ApplicationWorkbookActivateHandler(Excel.Workbook wb)
        {
            wb = (Excel.Workbook)ExcelBandageBase.Resolve(wb);

            var dsFacd = DatasheetFacade.GetInstance();
            var curDs = dsFacd.getCurrentDatasheet();
            if (curDs != null)
                Connect.RibbonMgr.DimSet = curDs.m_DimensionSet;
        }


        #endregion IDatasheetPagesOps Members
        /// <summary>Listens to Excel for the datasheet's workbook: its sheets, its closing, and workbook switches.</summary>
        internal void HookEvents(bool bHook)
        {
            // Every handler is detached first, so repeated calls never attach a handler twice, and
            // HookEvents(false) just detaches.
            Excel.WorkbookEvents_Event workbookEvents = (Excel.WorkbookEvents_Event)m_workbook;
            Excel.AppEvents_Event appEvents = (Excel.AppEvents_Event)m_workbook.Application;
            workbookEvents.SheetActivate -= SheetActivateEventHandler;
            workbookEvents.BeforeClose -= Workbook_BeforeClose;
            appEvents.WorkbookActivate -= ApplicationWorkbookActivateHandler;
            if (bHook)
            {
                workbookEvents.SheetActivate += SheetActivateEventHandler;
                workbookEvents.BeforeClose += Workbook_BeforeClose;
                appEvents.WorkbookActivate += ApplicationWorkbookActivateHandler;
            }
        }

        /// <summary>
        /// Activates the application's active window and then this workbook, and restores the
        /// window to normal size if it is minimized.
        /// </summary>
        public void BringToFront()
        {
            WORKBOOK.Application.ActiveWindow.Activate();
            WORKBOOK.Activate();
            if (WORKBOOK.Application.ActiveWindow.WindowState == Excel.XlWindowState.xlMinimized)
            {
                WORKBOOK.Application.ActiveWindow.WindowState = Excel.XlWindowState.xlNormal;
            }
        }
    }
}
