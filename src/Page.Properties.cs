/*
 * Holds the per-page state of a worksheet-backed datasheet page and loads that page's fields from
 * an XML message. LoadPageData measures the template's used range and coordinate ratio, then picks
 * the page node. It walks that node's element descendants whose page id matches this page. It
 * creates field areas for unindexed or index-0 nodes and derives RepeatCount from the highest
 * indexed value. SetOtherMenuItemStatus computes the enablement flags stored in MenuButtonsStatus,
 * which getMenuButtonStatus then reads back by button name. setDefaultProtection swaps the
 * protection manager only when the protection type actually changes.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Microsoft.Office.Interop.Excel;
using System.Xml.XPath;
using System.Diagnostics;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
using LorriNor.DatasheetPrinter;
using System.Drawing.Imaging;
using System.Reflection;


namespace LorriNor
{
    using System.Runtime.InteropServices;
    using WorksheetContextManager;


    partial class Page : IDisposable
    {
        /// <summary>
        /// Maps a button name to its flag in MenuButtonsStatus; the flags themselves are computed
        /// by SetOtherMenuItemStatus.
        /// </summary>
        public bool getMenuButtonStatus(string name){
            bool value= true;
            switch(name){
                case "Pack":
                    value = MenuButtonsStatus.Pack;
                    break;
                case "Sort":
                    value = MenuButtonsStatus.Sort;
                    break;
                case "Filter":
                    value = MenuButtonsStatus.Filter;
                    break;
                case "Overspill":
                    value = MenuButtonsStatus.Overspill;
                    break;
                case "FieldProperties":
                    value = MenuButtonsStatus.FieldProperties;
                    break;  
                case "FieldStatus":
                    value = MenuButtonsStatus.FieldStatus;
                    break;  
                case "FieldMethod":
                    value = MenuButtonsStatus.FieldMethod;
                    break;
                case "ObjectShow":
                    value = MenuButtonsStatus.ObjectShow;
                    break;
                case "ObjectDelete":
                    value = MenuButtonsStatus.ObjectDelete;
                    break;
                case "ObjectHide":
                    value = MenuButtonsStatus.ObjectHide;
                    break;
                case "FieldHide":
                    value = MenuButtonsStatus.FieldHide;
                    break;
                case "FieldShow":
                    value = MenuButtonsStatus.FieldShow;
                    break;
                case "FieldCopy":
                    value = MenuButtonsStatus.FieldCopy;
                    break;
                // A name matching no case keeps the initial true, so an unrecognised or misspelled
                // name reports the button as enabled.
                default:
                    break;
            }
            return value;
        }



        /// <summary>
        /// Enablement flags written only by SetOtherMenuItemStatus in this code and read back by
        /// name through getMenuButtonStatus.
        /// </summary>
        private MenuButtons MenuButtonsStatus;
        string  m_ID;
        string  m_datasheetID;
        string m_pageName;
        Microsoft.Office.Interop.Excel.Worksheet m_worksheet = null;
        bool m_LoadDatasheetOnly=false;
        bool m_OverrideInitOptions = false;
        public Watermark Watermark;

        bool m_bInit;
        double m_RowOriginalHeight=0.0;
        double m_ColOriginalWidth=0.0;
        DatasheetStatus m_status = DatasheetStatus.DS_NEW;
        double m_dRatio;
        int m_Top;
        int m_Bottom;
        int m_Left;
        int m_Right;
        /// <summary>
        /// Stays -1 until LoadPageData finds a page node; after the field loop it holds the highest
        /// valued index plus one.
        /// </summary>
        int m_iRepeatCount=-1;
        string m_comparedDocID=String.Empty;
        string m_comparedDocStatus = String.Empty;
        bool m_bReadOnly;
        bool m_bNumericPageName;

        List<IArea> m_ContListFields = new List<IArea>();
        Microsoft.Office.Interop.Excel.Range m_lastSelectedRangeForCopy=null;//In order to avoid to go throught Excel to retrieve this parameter
        int m_templateMaxRow;
        int m_templateMaxColumn;

        public Datasheet DATASHEET
        { 
            get
            {
                return m_datasheet;
            }  
            set
            {
                m_datasheet = value;
            }   
        }
        /// <summary>
        /// Sets and configures the worksheet to the default protection in the application.
        /// </summary>
        /// <param name="isProtected"><c>true</c> to protect, <c>false</c> to subsequently unprotect.</param>
        public void setDefaultProtection(bool isProtected) {
            // Both managers are built through ProtectPage or UnprotectPage before the comparison
            // decides whether the existing manager is kept.
            WorksheetProtectionManager protection = isProtected ? ProtectPage() : UnprotectPage();

            // On the first call no manager exists yet, so the new one is stored without disposing
            // anything.
            if (protectionManager != null) {
                // Don't do anything as the protection type wasn't changed.
                if (protection.GetType().Equals(protectionManager.GetType())) return;

                // Dispose the old manager, as it is being replaced.
                protectionManager.Dispose();
            }

            // Setup the new protection.
            protectionManager = protection;
        }
        Datasheet  m_datasheet;

        public Hashtable UOMTYPES{
            get{return m_UOMType;}
        }
        
        bool            m_PageIsDisposed;

        XPathNavigator m_docNode;

        bool m_HaveFields=false;
        object m_oSheetFontName = null;
        object m_oSheetFontSize = null;

        bool ExportOrSaveMode;
        bool EventsAreDisabled = false;
        int registeredCount = 0;

          public object SHEETFONTSIZE 
        {
            get{return m_oSheetFontSize;}
        }
        public object SHEETFONTNAME
        {
            get { return m_oSheetFontName; }
        }
        public string ID
        {
            get { return m_ID; }
        }
        public String PAGENAME
        {
            get { return this.m_pageName; }
            set
            {
                this.m_pageName = value;
            }
        }
        public Microsoft.Office.Interop.Excel.Worksheet WORKSHEET
        {
            get { return m_worksheet; }            
        }

        /// <summary>
        /// Replaces the whole selection with the first sketch area; with no sketch areas the
        /// current selection is left untouched.
        /// </summary>
        public void selectFirstSketchFieldIfAvailable()
        {
            if (m_sketchAreas.Count>0)
            {
                m_selectedFields.Clear();
                m_selectedFields.Add(m_sketchAreas[0]);
            }
        }
        public DatasheetStatus STATUS
        {
            get{ return m_status;}
        }
        public bool SCOPED
        {
            get { return m_bScoped; }
            set
            {
                m_bScoped = value;
            }
        }
        public bool INITED
        {
            get { return m_bInit; }
        }
        public bool READONLY
        {
            get { return m_bReadOnly; }
            set
            {
                m_bReadOnly = value;
            }
        }
        public bool NUMERICPAGENAME
        {
            get { return m_bNumericPageName; }
            set
            {
                m_bNumericPageName = value;
            }
        }        

        public ArrayList COPIEDFIELDS
        {
            get { return m_copiedFields;}
            set {
                // A null assignment is ignored, so the previous list stays in place; use
                // ClearCopiedFields to empty it.
                if (value != null)
                    m_copiedFields = value;
            }
        }

        public double ROWORIGINALHEIGHT
        {
            get{return this.m_RowOriginalHeight;}
            set{this.m_RowOriginalHeight=value;}
        }
        
        public double COLORIGINALWIDTH
        {
            get{return m_ColOriginalWidth;}
            set{m_ColOriginalWidth=value;}
        }
        public bool RepeatAreasOnSameRorC
        {
            get{return this.m_bRepeatAreasOnSameRows;}
            set{this.m_bRepeatAreasOnSameRows=value;}
        }

        public Microsoft.Office.Interop.Excel.Range LASTSELECTEDRANGEFORCOPY
        {
            get
            {
                return m_lastSelectedRangeForCopy;
            }
        }
        public int TemplateMaxRow
        {
            get { return m_templateMaxRow; }
        }
        public int TemplateMaxColumn
        {
            get { return m_templateMaxColumn; }
        }

        public int RepeatDirection
        {
            get { return m_repeatType; }
        }

        /// <summary>
        /// m_PageFields maps the page-number key to a cell address string, which is resolved
        /// against this worksheet; returns null when the page has no such field.
        /// </summary>
        public Microsoft.Office.Interop.Excel.Range PageCell
        {
            get
            {
                if (m_PageFields.Contains(CommonUtil.PAGENUMBER))
                {
                    string coord = m_PageFields[CommonUtil.PAGENUMBER] as string;
                    return this.m_worksheet.Range[coord, Type.Missing];
                }
                return null;
            }
        }

        /// <summary>
        /// Same lookup as PageCell, but for the total-pages field.
        /// </summary>
        public Microsoft.Office.Interop.Excel.Range NumberOfPagesCell
        {
            get
            {
                if (m_PageFields.Contains(CommonUtil.NUMBEROFPAGES))
                {
                    string coord = m_PageFields[CommonUtil.NUMBEROFPAGES] as string;
                    return this.m_worksheet.Range[coord, Type.Missing];
                }
                return null;
            }
        }

        public int RepeatAreaTemplateTop
        {
            get { return this.m_Top; }
        }
        public int RepeatAreaTemplateBottom
        {
            get { return this.m_Bottom; }
        }
        public int RepeatAreaTemplateLeft
        {
            get { return this.m_Left; }
        }
        public int RepeatAreaTemplateRight
        {
            get { return this.m_Right; }
        }
        public int RepeatCount
        {
            get { return this.m_iRepeatCount; }
        }
        public ArrayList SelectedFields
        {
            get { return m_selectedFields; }
        }

        public string ClassViewName
        {
            get { return this.m_ClassViewName; }
            set { this.m_ClassViewName = value; }
        }

        WorksheetProtectionManager protectionManager = null;


        public bool ExportOrSaveInProgress
        {
            get
            {
                return ExportOrSaveMode;
            }
            set
            {
                ExportOrSaveMode = value;
            }
        }

        /// <summary>
        /// Stored inverted in m_LoadDatasheetOnly; LoadPageData activates the worksheet only when
        /// this is true.
        /// </summary>
        public bool InteractiveMode
        {
            get
            {
                return !m_LoadDatasheetOnly;
            }
            set
            {
                m_LoadDatasheetOnly = !value;
            }
        }

        public bool OverrideInitOptions
        {
            get
            {
                return m_OverrideInitOptions;
            }
            set
            {
                m_OverrideInitOptions = value;
            }
        }

        /// <summary>
        /// Treats a null list and an empty list alike as having nothing copied.
        /// </summary>
        public bool HaveCopiedFields
        {
            get
            {
                if (m_copiedFields == null || m_copiedFields.Count <= 0)
                    return false;

                return true;
            }
        }

        public void ClearCopiedFields()
        {
            if(m_copiedFields != null && m_copiedFields.Count > 0)
                m_copiedFields.Clear();
        }


        /// <summary>
        /// Returns true at the first selected field that is one of the five value-area types; an
        /// empty selection or one with only other field types gives false.
        /// </summary>
        public bool SelectedFieldsHaveProperties()
        {
            foreach (Object field in m_selectedFields)
            {
                if (field is RealValueArea  ||
                    field is IntegerValueArea ||
                    field is BoolValueArea    ||
                    field is DateValueArea    ||
                    field is StringValueArea)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sets the field context flags straight from bEnable, then derives the main-menu flags
        /// from the datasheet's summary, project-summary and continuous settings and from
        /// m_repeatType.
        /// </summary>
        public void SetOtherMenuItemStatus(bool bEnable)
        {
            //for "Inserted Field" context
            this.MenuButtonsStatus.FieldProperties = bEnable && SelectedFieldsHaveProperties();
            this.MenuButtonsStatus.FieldStatus = bEnable;
            this.MenuButtonsStatus.FieldMethod = bEnable;
            this.MenuButtonsStatus.FieldShow = bEnable;
            this.MenuButtonsStatus.FieldCopy = bEnable;
            this.MenuButtonsStatus.FieldHide = bEnable;

            //for inside main menu
            if (bEnable)
            {
                // Sorting starts enabled only for non-summary sheets and is switched off for any
                // repeat type of 0 or above.
                bool bEnableSort = !m_datasheet.ISSUMMARY;
                if (bEnableSort && m_repeatType >= 0) bEnableSort = false;

                // Example: a non-summary, non-repeating sheet (m_repeatType -1) gives bEnableSort
                // true and bEnableSortForWBS equal to ISProjectSummary; Sort and the object flags
                // become true, Filter follows ISProjectSummary, Overspill is !CONTINUOUS and Pack
                // is true.
                bool bEnableSortForWBS = m_datasheet.ISProjectSummary || !bEnableSort;
                if (!bEnableSortForWBS && m_datasheet.ISSUMMARY && PrivilegeCheck.GetInstance().CANMODIFYSUMMARY)//can edit Summary template
                    bEnableSortForWBS = true;
                bool bEnableObjects = bEnableSort | bEnableSortForWBS;

                this.MenuButtonsStatus.Sort = bEnableObjects;
                if (this.m_repeatType > -1 && bEnableSort)
                {
                    this.MenuButtonsStatus.Filter = true;
                    this.MenuButtonsStatus.Overspill = false;
                }
                else
                {
                    // Example: a non-summary sheet with m_repeatType 0 gives bEnableSort false and
                    // bEnableSortForWBS true, so Filter is true, Overspill is !CONTINUOUS and Pack
                    // ends false.
                    this.MenuButtonsStatus.Filter = bEnableSortForWBS;
                    this.MenuButtonsStatus.Overspill = !m_datasheet.CONTINUOUS;
                }
                this.MenuButtonsStatus.ObjectHide = bEnableObjects;
                this.MenuButtonsStatus.ObjectShow = bEnableObjects;
                this.MenuButtonsStatus.ObjectDelete = bEnableObjects;
                // Pack is withheld from every repeating page even when the object buttons are
                // enabled.
                if (this.m_repeatType > -1)
                    bEnableObjects = false;
                this.MenuButtonsStatus.Pack = bEnableObjects;
            }
            else
            {
                this.MenuButtonsStatus.Pack = false;
                this.MenuButtonsStatus.Sort = false;
                this.MenuButtonsStatus.Filter = false;
                this.MenuButtonsStatus.ObjectDelete = false;
                this.MenuButtonsStatus.ObjectHide = false;
                this.MenuButtonsStatus.ObjectShow = false;
                this.MenuButtonsStatus.Overspill = false;
            }
      
            // Called last, once every flag has been written, so the invalidation sees the complete
            // new state.
            DatasheetFacade.GetInstance().InvalidateContextSensitiveButtonsLinkedToPage();
            
        }

        /// <summary>
        /// bFirstPage selects which node of the message holds the page, so a caller must pass the
        /// matching message kind for that flag.
        /// </summary>
        public void LoadPageData(XPathDocument xpathDoc, bool bFirstPage)
        {
            ParseSheetProperties();

            PageSetting pgSetting = new PageSetting();
            
            // Fills m_templateMaxRow and m_templateMaxColumn through out parameters, exposed as
            // TemplateMaxRow and TemplateMaxColumn.
            LorriNor.DatasheetPrinter.RangeHelper.GetUsedRowAndColumn(m_worksheet, out m_templateMaxRow, out m_templateMaxColumn);
        
            this.m_dRatio = pgSetting.GetCoordinateRatio(m_worksheet, m_repeatType);
            // Reset before parsing so that reloading a page does not carry over the previous
            // repeat count.
            this.m_iRepeatCount = -1;

            XPathNavigator nav = xpathDoc.CreateNavigator();
            XPathNavigator pageNode = null;
            if (bFirstPage)
            {
                XPathExpression exp = XPathExpression.Compile(CommonUtil.DOCUMENT_NODE_PATH);
                pageNode = nav.SelectSingleNode(exp);
            }
            else
            {
                XPathExpression exp1 = XPathExpression.Compile("/XMLMessage/OpenPage");
                pageNode = nav.SelectSingleNode(exp1);        
            }
            // With no page node the method returns early: the worksheet is not activated, bitmaps
            // are not initialised and RepeatCount stays -1.
            if (pageNode == null) return;

            // The page node is kept only for repeating pages.
            if (this.m_repeatType != CommonUtil.NOREPEATINDEX)
            {
                this.m_docNode = pageNode;
            }
            
            if (this.InteractiveMode) 
                this.m_worksheet.Activate();

            // Process priority and boost are raised for the field loop and put back to Normal and
            // the saved boost setting afterwards.
            if (pageNode.HasAttributes)
            {
                Process proc = Process.GetCurrentProcess();
                bool orgBoost = proc.PriorityBoostEnabled;
                proc.PriorityBoostEnabled = true;
                proc.PriorityClass = ProcessPriorityClass.High;
                // Passing false excludes the page node itself; elements at every depth below it
                // are visited.
                XPathNodeIterator nodesIt = pageNode.SelectDescendants(XPathNodeType.Element, false);
                while (nodesIt.MoveNext())
                {   
                    // Cloned so the navigator handed to CreateFieldAreaFromNode does not move when
                    // the iterator advances.
                    XPathNavigator curNode = nodesIt.Current.Clone();
                    if (curNode.Name.Equals(CommonUtil.PAGE)) continue;
                    // GetAttribute returns an empty string for a missing attribute, so nodes
                    // without a page id are skipped unless m_ID is empty as well.
                    if (curNode.GetAttribute(CommonUtil.PAGEID, CommonUtil.NOTHING) != m_ID) continue;
                    string indexText = curNode.GetAttribute("Index", "");
                    int iIndex = -1;
                    if (indexText.Length>0)
                    {
                        // Convert.ToInt32 throws FormatException on a non-numeric Index attribute,
                        // which ends the load partway through.
                        iIndex = Convert.ToInt32(indexText);
                        string value = curNode.GetAttribute("Value", "");
                        // Only indexed nodes carrying a non-empty Value raise the repeat count, so
                        // empty repeat rows at the end are not counted.
                        if (value.Length > 0 && iIndex > this.m_iRepeatCount) 
                            m_iRepeatCount = iIndex;
                    }
                    else
                    {
                        indexText = "-1";
                    }
                    // Areas are created only for unindexed nodes (-1) and index 0; higher indexes
                    // only feed the count. Example: valued indexes 0, 1 and 2 create the index-0
                    // area and give RepeatCount 3.
                    if (iIndex <= 0)
                    {
                        this.CreateFieldAreaFromNode(curNode, iIndex);
                    }
                }
                // Turns the highest index into a count: highest 2 gives 3, and no valued index
                // (-1) gives 0.
                this.m_iRepeatCount++;

          
                m_HaveFields = true;
                // Runs after the loop so that every created area is considered.
                this.RepeatAreasOnSameRorC = FindIfRepeatFieldsOnSameRows(m_repeatType);

                proc.PriorityClass = ProcessPriorityClass.Normal;
                proc.PriorityBoostEnabled = orgBoost;
            }
            // Reached whenever a page node exists, even when it has no attributes and no fields
            // were parsed.
            InitializeBitMaps();
        }
   }
}
