/*
 * Reads template page ids from each worksheet's custom properties and reads the workbook's custom
 * document properties, pushing field-emphasis flags into the global config. It also keeps a live
 * reference to the "Connected" document property so that its value can be changed later.
 * ParseCustomProperties must run first: it fills the template page id table and finds or creates
 * the held property that SetConnectedProperty writes to. getBaseTemplateNames and getHelpUrl are
 * standalone lookups on the same workbook properties. Objects fetched during iteration are
 * released through ExcelBandageBase as they are used, except the held property, which Dispose or
 * the finalizer releases.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Excel = Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;
using ExcelBandage;


namespace LorriNor
{
    /// <summary>
    /// Class for CustomDocumentProperty
    /// </summary>
    internal class DocumentCustomProperty : IDisposable
    {
        /// <summary>
        /// Set by ParseCustomProperties and kept out of the per-item release there, so it stays
        /// usable by SetConnectedProperty until Dispose.
        /// </summary>
        private Office.DocumentProperty m_ConnectedProp = null;
        /// <summary>
        /// Maps template name to page id and is filled only by ParseCustomProperties, which keeps
        /// both the names and the page ids unique.
        /// </summary>
        private Hashtable m_TemplatePageIds = new Hashtable();

        /// <summary>
        /// obtain the Template Page ID list from the CustomDocumentProperty
        /// </summary>
        public Hashtable TEMPLATEPAGEIDS
        {
            get
            {
                return m_TemplatePageIds;
            }
        }

        /// <summary>
        /// constructor
        /// </summary>
        public DocumentCustomProperty()
        {
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing">true if this is for disposing</param>
        protected virtual void Dispose(bool disposing)
        {
            // On the finalizer path (disposing false) the table is left alone, but the held
            // property is still released.
            if (disposing)
            {
                m_TemplatePageIds.Clear();
            }
            if (m_ConnectedProp != null)
            {
                ExcelBandageBase.Release(m_ConnectedProp, true);
                m_ConnectedProp = null;
            }
        }

        /// <summary>
        /// destructor
        /// </summary>
        ~DocumentCustomProperty()
        {
            Dispose(false);
        }

        /// <summary>
        /// parse the custom properties in the workbook
        /// </summary>
        /// <param name="wb">the workbook object</param>
        /// <returns>true if the custom properties are obtained properly</returns>
        public bool ParseCustomProperties(Excel.Workbook wb)
        {
            // Cleared first, so parsing another workbook does not mix its results with earlier
            // ones.
            m_TemplatePageIds.Clear();
            Excel.Sheets sheets = wb.Worksheets;

            foreach (Excel.Worksheet worksheet in sheets)
            {
                Excel.CustomProperties customProperties = worksheet.CustomProperties;
                bool found = false;
                foreach (Excel.CustomProperty customProperty in customProperties)
                {
                    // A substring match, so any property whose name contains the marker counts;
                    // the break below stops at the first such property on each sheet.
                    if (customProperty.Name.Contains(CommonUtil.TEMPLATEPAGEID))
                    {
                        found = true;

                        // obtain template page ids
                        string templateInfo = customProperty.Value.ToString();
                        // The value is split on "!!", so "Budget!!42" gives template name "Budget"
                        // and page id "42".
                        string[] tempStrs = templateInfo.Split(new string[] { "!!" }, StringSplitOptions.RemoveEmptyEntries);
                        string templateName = tempStrs.GetValue(0).ToString();
                        string pageId = tempStrs.GetValue(1).ToString();
                        // If a later sheet repeats a template name or a page id, its entry is
                        // skipped, so the first sheet wins.
                        if (pageId.Length > 0 && !m_TemplatePageIds.ContainsKey(templateName) && !m_TemplatePageIds.ContainsValue(pageId))
                            m_TemplatePageIds.Add(templateName, pageId);
                    }
                    // Each property is released whether or not it matched, and the break comes
                    // after the release.
                    ExcelBandageBase.Release(customProperty);
                    if (found)
                        break;
                }
                ExcelBandageBase.Release(customProperties);
                ExcelBandageBase.Release(worksheet);
            }

            // A workbook that has sheets but no page ids is rejected; the sheets are released
            // before the throw.
            if (sheets.Count > 0)
            {
                if (m_TemplatePageIds.Count == 0)
                {
                    ExcelBandageBase.Release(sheets);
                    throw new Exception(wb.Name + " format error.  ZTX format required for versions 7.2 EP1 and later.");
                }
            }
            ExcelBandageBase.Release(sheets);

            // These global settings are the defaults, kept when the workbook lacks the matching
            // emphasis properties.
            bool bEmpModified = GlobalConfig.GetInstance().GetFieldModified();
            bool bEmpBold = GlobalConfig.GetInstance().GetFieldBold();
            bool bEmpItalic = GlobalConfig.GetInstance().GetFieldItalic();
            bool bEmpUnderline = GlobalConfig.GetInstance().GetModifiedFieldUnderline();

            // connect to doc property if it's there
            object docProps = wb.CustomDocumentProperties;

            // initialize and build

            foreach (Office.DocumentProperty docProp in (Office.DocumentProperties)docProps)
            {
                // Names are compared case-insensitively; for the emphasis entries, a value of "T"
                // in any case means on and any other string means off.
                if (String.Compare("Connected", docProp.Name, true) == 0)
                {
                    m_ConnectedProp = docProp;

                }
                else if (string.Compare("FieldEmphasis", docProp.Name, true) == 0)
                {
                    bEmpModified = String.Equals((string)docProp.Value, "T", StringComparison.OrdinalIgnoreCase);
                }
                else if (string.Compare("FieldEmphasisBold", docProp.Name, true) == 0)
                {
                    bEmpBold = String.Equals((string)docProp.Value, "T", StringComparison.OrdinalIgnoreCase);
                }
                else if (string.Compare("FieldEmphasisItalic", docProp.Name, true) == 0)
                {
                    bEmpItalic = String.Equals((string)docProp.Value, "T", StringComparison.OrdinalIgnoreCase);
                }
                else if (string.Compare("FieldEmphasisUnderline", docProp.Name, true) == 0)
                {
                    bEmpUnderline = String.Equals((string)docProp.Value, "T", StringComparison.OrdinalIgnoreCase);
                }
                // Every property except the held "Connected" one is released here.
                if (docProp != m_ConnectedProp)
                    ExcelBandageBase.Release(docProp);
            }

            // Writes the merged workbook and global flags back so that later formatting uses them.
            GlobalConfig.GetInstance().SetFieldEmphasisConfig(bEmpModified, bEmpBold, bEmpItalic, bEmpUnderline);
            // Make connected property
            if (m_ConnectedProp == null)
                m_ConnectedProp = ((Office.DocumentProperties)docProps).Add("Connected", false, Office.MsoDocProperties.msoPropertyTypeString, "1", System.Reflection.Missing.Value);

            // Only the collection is released here; the held property stays live.
            ExcelBandageBase.Release(docProps);
            return true;
        }

        /// <summary>
        /// retrieve the template name
        /// </summary>
        /// <param name="wb">the workbook object</param>
        /// <param name="templateID">template id</param>
        /// <param name="classViewName">template class view name</param> 
        public void getBaseTemplateNames(Excel.Workbook wb, out string templateID, out string classViewName)
        {
            // Both outputs stay empty when the matching property is absent.
            templateID = "";
            classViewName = "";
            
            bool foundID = false;
            bool foundClassViewName = false;

            foreach (Office.DocumentProperty docProps in (Office.DocumentProperties)wb.CustomDocumentProperties)
            {
                if (!foundClassViewName && String.Compare("TemplateClassViewName", docProps.Name, true) == 0)
                {
                    classViewName = docProps.Value as string;
                    foundClassViewName = true;
                    continue;
                }

                // The value is split on ":"; "T100:7" sets templateID to "T100". Any other number
                // of parts leaves templateID empty but still marks the id as found.
                if (!foundID && String.Compare("TempIDAndCheckNum", docProps.Name, true) == 0)
                {
                   string strTemplate = docProps.Value as string;
                   if (strTemplate != null)
                   {
                       string[] tempStrs = strTemplate.Split(new string[] { ":" }, StringSplitOptions.None);
                       // in case monsters from the past shows their heads again
                       if (tempStrs.Length == 2)
                       {
                           templateID = tempStrs[0];
                       }
                       foundID = true;
                   }
                   continue;
                }
                // Only reached on items that matched neither name, because the matches above use
                // continue.
                if (foundID && foundClassViewName) // got all we need
                    break;
            }
        }

        public string getHelpUrl(Excel.Workbook wb)
        {
            Office.DocumentProperties documentProperties = (wb.CustomDocumentProperties as Office.DocumentProperties);
            Office.DocumentProperty docProps = null;
            string helpUrl = "";
            try
            {
                // A missing name raises ArgumentException, which the catch logs; the method then
                // returns an empty string.
                docProps = documentProperties["AZHelpFile"];
                helpUrl = (string)docProps.Value;
            }
            catch (ArgumentException e)
            {
                Trace.WriteLine(String.Format("{0}: \"AZHelpFile\" DocumentProperty not found in \"{1}\"", e.Message, wb.FullName));
            }

            ExcelBandageBase.Release(documentProperties);

            if (docProps != null)
                ExcelBandageBase.Release(docProps);
            return helpUrl;        
        }

        /// <summary>
        /// set the value of the "Connected" custom property
        /// </summary>
        /// <param name="strVal">the value to be set</param>
        public void SetConnectedProperty( string strVal)
        {
            // Has no effect before ParseCustomProperties has run or after Dispose.
            if (m_ConnectedProp != null)
                m_ConnectedProp.Value = strVal;
        }
    }
}
