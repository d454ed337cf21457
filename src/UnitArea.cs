/*
 * Binds an Excel cell range to a datasheet's unit-of-measure field, keeping the cell text, the
 * cached value m_value and the server's stored unit in step. Init records the lock state,
 * alignment and the cell's original bottom border, then loads the value from the message node
 * through SetValue. PerformEdit installs an in-cell dropdown list validation built from the
 * quantity type's unit list. PopulateHashForQuantityType fetches that list once through
 * RequestDelegate and caches it in the datasheet's shared QUANTITYTYPES table. PerformSave reads
 * the cell back, maps the text to an index in that same cached list and posts a set-unit request,
 * restoring m_value in the cell if the post fails. Errors raised during export or save are kept
 * for the caller to read through ExportErrors and ExportKey.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Office.Interop.Excel;
using System.Windows.Forms;
using System.Drawing;
using LorriNor;
using System.Xml.XPath;
using ExcelBandage;

namespace LorriNor
{
    class UnitArea : ValueArea, IArea, ICloneable
    {
       
        /// <summary>
        /// Validation object of the cell once a dropdown is found or installed; while it is null,
        /// PerformEdit tries again, and dispose releases it.
        /// </summary>
        private Validation m_validation = null;
        private string m_UOMs = String.Empty;
        /// <summary>
        /// Number of characters by which the option list goes past 255; set only when an export or
        /// save skips the list.
        /// </summary>
        private int m_LongValidationExceedsLimitBy = 0;
        /// <summary>
        /// Placeholders: {0} is the quantity type from m_ExportKey, {1} the worksheet name, {2} the
        /// overshoot count.
        /// </summary>
        private string m_LongValidationWarningFormat = "Option list for \"{0}\" on page {1} exceeds Excel's 255 character limit by {2} and cannot be exported";
        /// <summary>
        /// Can only become true outside export or save, because during export a list longer than
        /// 255 characters never reaches the install branch.
        /// </summary>
        private bool m_ValidationExceedsLengthLimit = false;
        /// <summary>
        /// Placeholders: {0} is this area's ID, {1} the worksheet name.
        /// </summary>
        private string m_LongValidationErrorFormat = "Failed to install option list for Unit of Measure {0} on page {1}. List is longer than Excel's 255 character limit.";
        /// <summary>
        /// Holds the most recent error message only; each new error overwrites the last, and it
        /// stays null until one is recorded.
        /// </summary>
        private string m_ExportErrors;
        /// <summary>
        /// Quantity type string for this unit, set by PopulateHashForQuantityType and used as the
        /// key in the export warning.
        /// </summary>
        private string m_ExportKey;

        public UnitArea(string id, Range range, string targetId, Page page, int idx)
            : base( id, range, targetId, page, idx)
        {
        }

        public override void Init(XPathNavigator messageNode, bool bProcessValueAndLabel)
        {
            // Only current datasheets take read-only from the cell's Locked flag; other statuses
            // keep the inherited m_bReadOnly.
            if (m_page.STATUS == DatasheetStatus.CURRENT)
            {
                m_bReadOnly = Convert.ToBoolean(m_range.Locked);
            }

            // get the alignment
            string alignment = messageNode.GetAttribute(CommonUtil.ALIGNMENT, CommonUtil.NOTHING);
            SetAlignment(alignment);

            #region Init Lower-line format
            // Only a non-repeated instance (repeat index zero or less) records the tab's own
            // underline, which UpdateFieldStyle later restores when underlines are turned off.
            if (m_iRepeatIndex <= 0)
            {
                Border bBottom = m_range.Borders[XlBordersIndex.xlEdgeBottom];
                if (bBottom != null)
                {
                    if ((XlLineStyle)bBottom.LineStyle != XlLineStyle.xlLineStyleNone)
                    {
                        m_bHasOriginalTabUnderline = true;
                        m_OriginalTabUnderlineProperty = new BorderProperty();
                        m_OriginalTabUnderlineProperty.Color = bBottom.Color;
                        m_OriginalTabUnderlineProperty.LineStyle = bBottom.LineStyle;
                        m_OriginalTabUnderlineProperty.Weight = bBottom.Weight;
                    }
                }

                // The border COM object is released whether or not a line style was captured.
                ExcelBandageBase.Release( bBottom );
            }
            #endregion

            // mimic the line style information
            InitUnderLine(false);

            // Value loading is optional, so a caller can set up formatting alone.
            if (bProcessValueAndLabel)
            {
                // set range value
                if (messageNode != null)
                {
                    SetValue(messageNode, true);
                }
            }
        }

        public override void dispose()
        {
            base.dispose();
            if (m_validation != null)
            {
                ExcelBandageBase.Release( m_validation );
                m_validation = null;
            }
        }

        /// <summary>
        /// call this function when the value node of certain ID is modified
        /// </summary>
        /// <param name="node"></param>
        /// <returns></returns>
        public override bool SetValue(XPathNavigator node, bool bInit)
        {
            #region sanity check
            try
            {
                // The node is handled only when it is a SHOWUNIT element whose UnitId matches this
                // area's ID, ignoring case; any navigator exception counts as "not for this area".
                if ((String.Compare(node.Name, CommonUtil.SHOWUNIT, true) != 0)
                    || (String.Compare(node.GetAttribute("UnitId", ""), ID, true) != 0))
                {
                    return false;
                }
            }
            catch (System.Exception)
            {
                return false;
            }

            string v = "";
            try
            {
                v = node.GetAttribute(CommonUtil.VALUE, "");
            }
            catch (System.Exception)
            {
                return false;
            } 

            #endregion

            // update the value into range
            if (String.Compare(v, m_value, false) != 0)
            {
                // The cell is written only when the text differs (case-sensitive). The page stays
                // unprotected for the span of the using block, and m_value follows the cell.
                using (m_page.UnprotectPage())
                {
                    m_range.Value2 = v;
                    m_value = v;
                }
            }
            return true;
        }

        /// <summary>
        /// Always returns true; it returns early for non-current datasheets, read-only cells, an
        /// existing dropdown or an empty unit list.
        /// </summary>
        public bool PerformEdit()
        {
            if (m_page.STATUS != DatasheetStatus.CURRENT)
            {
                return true;
            }

            if (m_bReadOnly)
            {
                return true;
            }

            using (m_page.UnprotectPage())
            {
                if (m_validation == null)
                {
                    // Reading Validation on a cell that has none throws, so the exception is
                    // swallowed and m_validation stays null, which leads to installing a new list
                    // below.
                    try
                    {
                        if (m_range.Validation.InCellDropdown == true)
                        {
                            m_validation = m_range.Validation;
                        }
                    }
                    catch (System.Exception)
                    { }
                }
                if (m_validation == null)
                {
                    List<string> unitsList = PopulateHashForQuantityType();

                    if (unitsList == null || unitsList.Count == 0)
                    {
                        return true;
                    }

                    // Each unit has ListSeparator swapped for SubListSeparator so a unit cannot
                    // split the list. With ',' as separator, units "m" and "cm" build "m,cm,", and
                    // Remove drops the trailing comma to give "m,cm".
                    string comboItems = string.Empty;
                    foreach (string unit in unitsList)
                    {
                        string s = unit.Replace(ListSeparator, SubListSeparator);
                        comboItems = comboItems + s + ListSeparator;
                    }

                    string items = comboItems.Remove(comboItems.Length - 1);

                    // Same as "not exporting, or the list fits in 255 characters": outside export
                    // a longer list is still attempted, and Excel's failure then shows the length
                    // error below.
                    if
                    (
                        !m_page.ExportOrSaveInProgress
                        ||
                        (
                            m_page.ExportOrSaveInProgress 
                            &&
                            items.Length <= 255
                        )
                    )
                    {
                        try
                        {
                            m_range.Validation.Add( XlDVType.xlValidateList, XlDVAlertStyle.xlValidAlertStop, XlFormatConditionOperator.xlEqual, items, "" );
                            m_validation = m_range.Validation;
                            m_validation.ErrorMessage = "Entered unit of measure does not agree with defined quantity type.";
                            m_UOMs = items;
                            m_ValidationExceedsLengthLimit = items.Length > 255;
                        }
                        catch (System.Exception ex)
                        {
                            // A long list gets the limit dialog. Other failures become a message
                            // stored for an interactive export, or a dialog otherwise.
                            if (items.Length > 255)
                            {
                                StringBuilder sb = new StringBuilder();
                                sb.AppendFormat(m_LongValidationErrorFormat, m_Id, m_page.WORKSHEET.Name);
                                MessageBox.Show(sb.ToString(), "Error Unit of Measure List", MessageBoxButtons.OK);
                            }
                            else
                            {
                                StringBuilder sb = new StringBuilder();
                                sb.AppendFormat("Error setting data validation for Unit of Measure {0} ({1})" + ":{2} ", m_Id, items, ex.Message);

                                if (m_page.ExportOrSaveInProgress && m_page.InteractiveMode)
                                {
                                    m_ExportErrors = sb.ToString();
                                }
                                else
                                {
                                    MessageBox.Show(sb.ToString(), "Error During Export", MessageBoxButtons.OK);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Reached only while exporting with a list over 255 characters; for
                        // example a 300-character list records 45 here. The warning is stored only
                        // in interactive mode.
                        if ( m_page.ExportOrSaveInProgress && items.Length > 255 )
                        {
                            m_LongValidationExceedsLimitBy = items.Length - 255;
                            if (m_page.InteractiveMode)
                            {
                                StringBuilder sb = new StringBuilder();
                                sb.AppendFormat(m_LongValidationWarningFormat, m_ExportKey, m_page.WORKSHEET.Name, m_LongValidationExceedsLimitBy);
                                m_ExportErrors = sb.ToString();
                            }

                            try
                            {
                                m_validation.Delete();
                                m_validation = null;
                            }
                            catch (System.Exception )
                            {
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Resolves this area's quantity type through the page's UOMTYPES and serves its unit list
        /// from the shared cache, asking RequestDelegate on a miss. Only non-empty lists are
        /// cached, so a null or empty result is fetched again next time. A null result is reported,
        /// as a stored error during export or save and as a dialog otherwise. An empty list is
        /// returned without a report.
        /// </summary>
        private List<string> PopulateHashForQuantityType()
        {
            string strUnitsType = m_page.UOMTYPES[m_Id].ToString();
            m_ExportKey = strUnitsType;
            System.Collections.Hashtable hash = m_page.DATASHEET.QUANTITYTYPES;
            List<string> unitsList = null;

            if (!hash.ContainsKey(strUnitsType))
            {
                // The request identifies the unit by page, target and area ID, not by the quantity
                // type string used as the cache key.
                unitsList = RequestDelegate.GetInstance().GetUnits(m_pageId, m_targetId, m_Id);
                if (unitsList != null &&
                    unitsList.Count > 0)
                {
                    hash.Add(strUnitsType, unitsList);
                }
            }
            else
            {
                unitsList = hash[strUnitsType] as List<string>;
            }

            if (unitsList == null)
            {
                string errorString = "Retrieval of unit measure for quantity type " + strUnitsType + " failed";
                if (m_page.ExportOrSaveInProgress)
                {
                    m_ExportErrors = errorString;
                }
                else
                {
                    MessageBox.Show(errorString, "Failed to retrieve quantity type", MessageBoxButtons.OK);
                }
            }

            return unitsList;
        }

        /// <summary>
        //  this function returns the value string1:string2:string3:... from the range
        /// </summary>
        /// <returns></returns>
        public string ValueFromRange()
        {
            // Value2 is a 1-based 2-D array for a multi-cell range, hence element [1,1]. For a
            // single cell the cast fails or a null value throws, and the fallback reads the scalar
            // instead. A null Value2 yields "". A failure in the fallback is rethrown with a
            // "Failed to access unit of measure" message.
            string value = "";
            try
            {
                object[,] objRetValArr = (object[,])m_range.Value2;
                value = objRetValArr.GetValue(1, 1).ToString();
            }
            catch (System.Exception)
            {
                // Excel might give us an array in return with the first element
                // being the value we want.
                try
                {
                    StringBuilder sb = new StringBuilder();
                    if (m_range.Value2 == null)
                        return value;

                    Type type = m_range.Value2.GetType();
                    if (type.IsArray)
                    {
                        object[,] objRetValArr = (object[,])m_range.Value2;
                        object o = objRetValArr[1, 1];
                        sb.Append( o );
                    }
                    else
                    {
                        sb.Append(m_range.Value2);
                    }

                    value = sb.ToString(); ;
                }
                catch (System.Exception ex1)
                {
                    throw new System.Exception("Failed to access unit of measure: " + ex1.Message);
                }
            }
             
            return value;
        }

        /// <summary>
        /// Always returns true. It either sends the unit index to the server or puts m_value back
        /// into the cell, and it does not change m_value itself.
        /// </summary>
        public bool PerformSave()
        {
            string v = "";
            string originalValue = "";
            v = ValueFromRange();
            originalValue = v;

            System.Collections.Hashtable hash = m_page.DATASHEET.QUANTITYTYPES;
            string strUnitsType = m_page.UOMTYPES[m_Id].ToString();
            // A Hashtable returns null for a missing key, so an uncached quantity type falls
            // through to PopulateHashForQuantityType.
            List<string> unitsList = hash[strUnitsType] as List<string>;
            if (unitsList == null)
            {
                unitsList = PopulateHashForQuantityType();
            }

            if (unitsList == null)
            {
                return true;
            }

            // The cell may show a unit in its dropdown form, with SubListSeparator in place of
            // ListSeparator. This pass maps such text back to the raw list entry so the index
            // search below can match it.
            bool requiredChange = !unitsList.Contains(v);

            if (requiredChange)
            {
                #region First pass, find an exact match.
                foreach (string unitValue in unitsList)
                {
                    string s = unitValue.Replace(ListSeparator, SubListSeparator);
                    if (s.Equals(v))
                    {
                        v = unitValue;
                        break;
                    }
                }
                #endregion
            }
            // compare the value first
            if (!m_value.Equals(v))
            {
                int index = -1;
                #region find the index
                for (int i = 0; i < unitsList.Count; ++i)
                {
                    string str = "";
                    str = unitsList[i];
                    if (str.Equals(v))
                    {
                        index = i;
                        break;
                    }
                }

                #endregion

                if (index >= 0)
                {
                    // form a request string and send the request
                    StringBuilder sbTemp = new StringBuilder();
                    sbTemp.AppendFormat(CommonUtil.SETUNIT_REQUEST, m_targetId, m_pageId, m_Id, index);
                    StringBuilder sbTempRespn = new StringBuilder();

                    // make a web request
                     if (
                        !RequestDelegate.GetInstance().PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN, CommonUtil.SETUNIT_REQUEST_METHOD, sbTemp.ToString(), sbTempRespn, true))
                     {

                         // response is not "OK", we go back to the original value
                         // get the original string from range
                         string originalV = m_range.Value2.ToString();

                         // compare with the original value
                         if (!m_value.Equals(originalV))
                         {
                             m_range.Value2 = m_value;
                         }
                     }
                }
            }
            else
            {
                if (!originalValue.Equals(m_value))
                {
                    m_range.Value2 = m_value;
                }
            }

            return true;
        }

        public void SetProperties(PropertyDlgUniformSelection dlg)
        {
        }

        #region IArea Members

        public override void ActionSelect()
        {
        }

        public override void ActionUnSelect()
        {
        }

        public override void CleanBeforeDel()
        {
        }

        #endregion

        //
        // use option to judge the default line style
        // or use the original settings
        //
        // sets lower-line style
        //
        public override void UpdateFieldStyle(bool bValue, bool bOption, bool bWM)
        {
            if (bOption)
            {
                if (GlobalConfig.GetInstance().GetShowFieldUnderline())
                {
                    // default line style, not considering the tab changes
                    InitUnderLine(false);
                }
                else
                {
                    Border sd = m_range.Borders[XlBordersIndex.xlEdgeBottom];
                    if (m_bHasOriginalTabUnderline)
                    {
                        sd.LineStyle = m_OriginalTabUnderlineProperty.LineStyle;
                        sd.Color = m_OriginalTabUnderlineProperty.Color;
                        sd.Weight = m_OriginalTabUnderlineProperty.Weight;
                    }
                    else
                    {
                        sd.LineStyle = XlLineStyle.xlLineStyleNone;
                    }
                    ExcelBandageBase.Release( sd );
                }
            }
        }

        /// <summary>
        /// Returns the cached m_value and ignores the node.
        /// </summary>
        public override string ParseDisplayText(XPathNavigator node)
        {
            // unit doesn't have non-assemble string, it's a simple of TextBox ( logically)
            return m_value;
        }

        /// <summary>
        /// Null until an error has been recorded during edit, export or quantity-type lookup.
        /// </summary>
        public string ExportErrors()
        {
            return m_ExportErrors;
        }

        /// <summary>
        /// Null until PopulateHashForQuantityType has run for this area.
        /// </summary>
        public string ExportKey()
        {
            return m_ExportKey;
        }
    }
}
