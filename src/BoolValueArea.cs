/*
 * Keeps one worksheet cell in step with a server-side boolean field, translating between the table
 * keys "1", "0" and "2" and the display texts of the field's format. Init applies alignment and
 * state, then loads the first value through SetValue. Selecting the cell builds an in-cell
 * drop-down from the format table, and PerformSave turns the chosen text back into a value and
 * posts it. Paste goes through CopyFrom, which raises a flag so the following save runs even
 * without a drop-down. The format table, the raw format code and the stored display value m_value
 * are shared by these paths.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml.XPath;
using System.Text;
using System.Web;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Core;
using ExcelBandage;

namespace LorriNor
{
    class BoolValueArea : ValueArea, IArea, ICloneable
    {
        /// <summary>
        /// Holds the range's Validation once InitializeDataValidation has added a list; PerformSave
        /// declines to save while it is null unless a paste is pending, and dispose releases it.
        /// </summary>
        private Validation m_Validation;
        private StringBuilder m_Options = new StringBuilder();
        /// <summary>
        /// Maps the keys "1", "0" and "2" to display texts; ParseBoolFormat refills it, and a count
        /// of zero means no format has been loaded yet.
        /// </summary>
        private Dictionary<string, string> m_Formats = new Dictionary<string, string>();
        /// <summary>
        /// Format code in effect: one of the four codes ParseBoolFormat stores, or the Format
        /// attribute read in Init. InitializeDataValidation rebuilds the list when this is empty or
        /// differs from m_validationFormat.
        /// </summary>
        private string m_rawFieldFormat = "";
        private string m_validationFormat = "";
        /// <summary>
        /// Set by CopyFrom and cleared by the next PerformSave, so a pasted value is saved even
        /// when no drop-down list exists.
        /// </summary>
        private bool CopyInProgress;

        public BoolValueArea(string id, Range range, string targetId, Page page, int idx) :
            base(id, range, targetId, page, idx)
        {
        }

        public override void Init(XPathNavigator messageNode, bool bProcessValueAndLabel)
        {
            base.Init(messageNode, bProcessValueAndLabel);

            // Only a current datasheet takes read-only from the cell's Locked flag; otherwise the
            // value set by base.Init stands.
            if (m_page.STATUS == DatasheetStatus.CURRENT)
                m_bReadOnly = Convert.ToBoolean(m_range.Locked);

            string strAlign = messageNode.GetAttribute(CommonUtil.ALIGNMENT, CommonUtil.NOTHING);
            SetAlignment(strAlign);

            // The attribute must hold an integer; when it is absent, GetAttribute yields an empty
            // string and int.Parse throws.
            FieldPropertyModel.VerticalAlignmentEnum verticalAlign = (FieldPropertyModel.VerticalAlignmentEnum)int.Parse(messageNode.GetAttribute("VerticalAlignment", string.Empty));
            SetVerticalAlignment(verticalAlign);

            // Get current state of this field.
            string strState = messageNode.GetAttribute(CommonUtil.STATE, CommonUtil.NOTHING);

            // Forcing -1 makes the state comparison in SetValue see a change, so SetValue
            // refreshes font and field status from the node's state.
            m_strState = "-1"; // use the current font state instead of the state passed in.
            if (!m_bReadOnly && strState != null && strState.Length > 0)
            {
                int states = int.Parse(strState);
                // Bit 2048 of the state flags forces read-only; for example a state of 2052 (2048
                // + 4) sets it, while 516 does not.
                if ((states & 2048) > 0)
                {
                    m_bReadOnly = true;
                }
            }

            if (bProcessValueAndLabel && messageNode != null)
            {
                SetValue(messageNode, true);
            }

            // Restores the node's state after SetValue; the Format attribute read next then
            // replaces any code ParseBoolFormat stored during SetValue.
            m_strState = strState; // revert string state back to original

            // signify raw string has been processed already.
            m_rawFieldFormat = messageNode.GetAttribute("Format", CommonUtil.NOTHING);
        }

        public override void dispose()
        {
            base.dispose();
            // Releasing and nulling the validation makes a later PerformSave return false unless a
            // paste is pending.
            if (m_Validation != null)
            {
                ExcelBandageBase.Release(m_Validation, false);
                m_Validation = null;
            }
        }

        public override void ActionSelect()
        {
            base.ActionSelect();
            // Selecting the cell builds its drop-down list, unless the field is read-only.
            PerformEdit();
        }

        /// <summary>
        /// Returns false when the field is read-only or no validation list could be built, and true
        /// otherwise, including when a COM error interrupts the list setup.
        /// </summary>
        public bool PerformEdit()
        {
            if (m_bReadOnly)
                return false;

            // The list is built inside the scope returned by UnprotectPage, which is disposed on
            // each way out of the block, including the early returns.
            using (m_page.UnprotectPage())
            {
                // populate drop down list
                try
                {
                    InitializeDataValidation();
                    if (m_Validation == null)
                        return false;
                }
                catch (COMException)
                {
                    return true;
                }
            }

            return true;
        }

        /// <summary>
        /// Reads the cell text. A null Value2 gives an empty string, and a multi-cell range, whose
        /// Value2 is a 1-based two-dimensional array, contributes only its top-left cell.
        /// </summary>
        public string ValueFromRange()
        {
            StringBuilder sbValue = new StringBuilder();
            if (m_range.Value2 == null)
                return sbValue.ToString();

            Type valueType = m_range.Value2.GetType();
            if (valueType.IsArray)
            {
                object[,] values = (object[,])m_range.Value2;
                object firstValue = values[1, 1];
                sbValue.Append(firstValue);
            }
            else
            {
                sbValue.Append(m_range.Value2);
            }

            return sbValue.ToString();
        }

        /// <summary>
        /// Perform save.
        /// </summary>
        /// <returns></returns>
        public bool PerformSave()
        {
            // Saving proceeds only after a drop-down was built or CopyFrom set the paste flag;
            // once past this check the flag is cleared, whatever the outcome.
            if (m_Validation == null && !CopyInProgress)
                return false;
            CopyInProgress = false;

            string strValue = ValueFromRange();
            // An empty cell with NOTHING stored means there is no value to send.
            if (strValue.Length == 0 && m_value == CommonUtil.NOTHING)
                return false;

            string strValueToCheck = strValue;

            // The CLEAR text counts as empty when compared with the stored value.
            if (strValueToCheck.Equals(CommonUtil.CLEAR))
                strValueToCheck = "";

            // An unchanged value sends no request; when it is empty the cell is blanked, which
            // also removes a CLEAR text still shown.
            if (m_value.Equals(strValueToCheck))
            {
                if (strValueToCheck.Length == 0)
                {
                    m_range.Value2 = "";
                }
                return true; // we are done.
            }

            // store new value. Once stored, regardless of update succeeds or not, we should not update it again.
            // otherwise the changed value from server be treated as new value and pushed back to server.
            if (strValue.Equals(CommonUtil.CLEAR))
                m_value = CommonUtil.NOTHING;
            else
                m_value = strValue;

            // The repeat-index variant adds the index to the request. GetValueFromDisplay converts
            // the display text, and NOTHING fills the format slot, where SetProperties passes
            // format text.
            StringBuilder sbRequest = new StringBuilder();
            if (m_iRepeatIndex == CommonUtil.NOREPEATINDEX)
                sbRequest.AppendFormat(CommonUtil.SETBOOLFIELD_REQUEST, m_targetId, m_pageId, ID, GetValueFromDisplay(strValue), CommonUtil.NOTHING);
            else
                sbRequest.AppendFormat(CommonUtil.SETBOOLFIELD_REQUEST_CL, m_targetId, m_pageId, ID, GetValueFromDisplay(strValue), m_iRepeatIndex.ToString(), CommonUtil.NOTHING);

            // check the copy base class
            StringBuilder sbResponse = new StringBuilder();

            // for copy/paste, we do not check response code during paste.
            if (m_page.CopyPasteBaseClass.Length > 0)
            {
                // The HTML-encoded copy base class is placed as a CONFIRMEDCLASS element in front
                // of every PAGEID occurrence in the request.
                StringBuilder sbRequest1 = new StringBuilder();
                string strTemp = HttpUtility.HtmlEncode(m_page.CopyPasteBaseClass);
                sbRequest1.AppendFormat(CommonUtil.CONFIRMEDCLASS, strTemp);
                sbRequest.Replace(CommonUtil.PAGEID, sbRequest1.ToString() + CommonUtil.PAGEID);

                StringBuilder response = new StringBuilder();
                // During paste, the post result is returned directly and the response is not
                // checked.
                return RequestDelegate.GetInstance().PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN, CommonUtil.SETBOOLFIELD_REQUEST_METHOD, sbRequest.ToString(), response, true);
            }
            else
            {
                // The response is checked only when the post succeeds, and the method returns true
                // either way.
                if (RequestDelegate.GetInstance().PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN, CommonUtil.SETBOOLFIELD_REQUEST_METHOD, sbRequest.ToString(), sbResponse, true))
                {
                    CheckResponseFromServer(CommonUtil.AZDBDATASHEETSVCS_MAIN, CommonUtil.SETBOOLFIELD_REQUEST_METHOD, sbRequest, sbResponse.ToString(), m_range);
                }

                return true;
            }
        }

        /// <summary>
        /// Applies a ShowBoolField node to the cell; any other node name or FieldId, both compared
        /// without case, returns false.
        /// </summary>
        public override bool SetValue(XPathNavigator node, bool bInit)
        {
            using (m_page.UnprotectPage())
            {
                try
                {
                    /*<ShowBoolField FieldId=""StartReading"" FieldValue=""0"" FieldState=""516"" />
                     */
                    if ((string.Compare(node.Name, CommonUtil.SHOWBOOLFIELD, true) != 0) ||
                        (string.Compare(node.GetAttribute("FieldId", ""), ID, true) != 0))
                        return false;
                }
                catch (System.Exception)
                {
                    return false;
                }

                try
                {
                    // Get field value.
                    string strValue = "";
                    try
                    {
                        strValue = node.GetAttribute(CommonUtil.VALUE, "");
                    }
                    catch (System.Exception) { }

                    // Alignment, Format have been set already.
                    string strFormat = node.GetAttribute(CommonUtil.FORMAT, "");
                    if (strFormat == null)
                        strFormat = "";
                    
                    // A Format attribute is parsed directly. Without one, the table is fetched
                    // from the server when a code was known before, or when a value arrives with
                    // no code known; a table that is still empty ends with false.
                    if (strFormat.Length > 0)
                    {
                        ParseBoolFormat(strFormat);
                    }
                    else if (!strFormat.Equals(m_rawFieldFormat) || ((strValue.Length > 0 && m_rawFieldFormat.Length == 0)))
                    {
                        // no format string in XML. 
                        // Could be one from GetProperty request being set just now.
                        string boolFormat = GetBoolFormatFromWorkspace();
                        ParseBoolFormat(boolFormat);
                        if (m_Formats.Count == 0)
                            return false;
                    }

                    // set value
                    if (strValue.Length > 0)
                    {
                        // The node value is looked up as a key, so "1" becomes the first display
                        // text of the chosen array. An unknown key keeps the current m_value, and
                        // the cell is written only when the text changes.
                        string setString = m_value;
                        if (m_Formats.ContainsKey(strValue))
                            setString = m_Formats[strValue];

                        // A CLEAR entry is shown as NOTHING.
                        if (setString.Equals(CommonUtil.CLEAR))
                            setString = CommonUtil.NOTHING;

                        if (string.Compare(m_value, setString, false) != 0)
                        {
                            m_range.Value2 = setString;
                            m_value = setString; // m_value in display string format
                        }
                    }
                    else
                    {
                        // An empty node value clears both the cell and the stored value.
                        m_range.Value2 = CommonUtil.NOTHING;
                        m_value = CommonUtil.NOTHING; // m_value in display string format
                    }

                    // set state
                    string strState = node.GetAttribute(CommonUtil.STATE, "");
                    // A changed state, compared without case, refreshes font and field status;
                    // InitFont receives !bInit as its first argument.
                    if (string.Compare(strState, m_strState, true) != 0)
                    {
                        m_strState = strState;
                        InitFont(!bInit, false, false);
                        InitFieldStatus();
                    }

                    return true;
                }
                catch (System.Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Applies the property dialog: alignment and format changes rebuild the field format, and
        /// an edited value is posted together with that format.
        /// </summary>
        public void SetProperties(PropertyDlgUniformSelection dlg)
        {
            if (!m_bReadOnly)
            {
                StringBuilder sbAlignTitleFormat = new StringBuilder();
                StringBuilder sbFormat = new StringBuilder();
                sbFormat.Append(CommonUtil.PERCENT);

                string strFormat = null;
                string strAlign = null;
                bool bNeedRefresh = dlg.GetAlignment(ref strAlign);

                // GetFormat is called first so it runs even when the alignment has already flagged
                // a refresh.
                bNeedRefresh = dlg.GetFormat(ref strFormat) || bNeedRefresh;
                // Format entries 1 to 3 of BOOLFORMATS select the Y, T and O codes, and anything
                // else selects Ylc; each code follows PERCENT.
                if(strFormat.Equals(CommonUtil.BOOLFORMATS[1]))
                    sbFormat.Append(CommonUtil.Y);
                else if(strFormat.Equals(CommonUtil.BOOLFORMATS[2]))
                    sbFormat.Append(CommonUtil.T);
                else if(strFormat.Equals(CommonUtil.BOOLFORMATS[3]))
                    sbFormat.Append(CommonUtil.O);
                else
                    sbFormat.Append(CommonUtil.Ylc);

                sbAlignTitleFormat.AppendFormat(CommonUtil.FORMAT2, sbFormat.ToString());

                if (bNeedRefresh)
                {
                    UpdateFormat(ParseAlignment(strAlign) + sbAlignTitleFormat.ToString() + string.Format(CommonUtil.VERTICAL_ALIGNMENT, dlg.GetVerticalAlignment()));
                }

                StringBuilder sbValue = new StringBuilder();
                string strPostfix = null;
                string strSubstitution = null;
                string strValue = null;
                bool bValueChanged = dlg.GetEditValue(ref sbValue, ref strPostfix, ref strSubstitution, ref strValue, m_value);

                if (bValueChanged)
                {
                    // Update format
                    sbValue.Remove(0, sbValue.Length);
                    sbValue.AppendFormat(CommonUtil.FORMAT1, sbFormat.ToString());
                    string strValueToSet = null;
                    // Dialog text is matched case-sensitively against index 0 or 1 of the four
                    // value arrays, giving ONE or ZERO, otherwise NOTHING; GetValueFromDisplay
                    // does the same match without case.
                    if (strValue == CommonUtil.BOOLVALUES1[0] || strValue == CommonUtil.BOOLVALUES2[0] || strValue == CommonUtil.BOOLVALUES3[0] || strValue == CommonUtil.BOOLVALUES4[0])
                        strValueToSet = CommonUtil.ONE;
                    else if (strValue == CommonUtil.BOOLVALUES1[1] || strValue == CommonUtil.BOOLVALUES2[1] || strValue == CommonUtil.BOOLVALUES3[1] || strValue == CommonUtil.BOOLVALUES4[1])
                        strValueToSet = CommonUtil.ZERO;
                    else
                        strValueToSet = CommonUtil.NOTHING;

                    StringBuilder sbRequest = new StringBuilder();
                    if(m_iRepeatIndex == CommonUtil.NOREPEATINDEX)
                        sbRequest.AppendFormat(CommonUtil.SETBOOLFIELD_REQUEST, m_targetId, m_pageId, ID, strValueToSet, sbValue.ToString());
                    else
                        sbRequest.AppendFormat(CommonUtil.SETBOOLFIELD_REQUEST_CL, m_targetId, m_pageId, ID, strValueToSet, m_iRepeatIndex.ToString(), sbValue.ToString());
                    StringBuilder sbResponse = new StringBuilder();
                    // The post result and response are not examined.
                    RequestDelegate.GetInstance().PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN, CommonUtil.SETBOOLFIELD_REQUEST_METHOD, sbRequest.ToString(), sbResponse, true);
                }
            }
        }

        /// <summary>
        /// Writes a pasted text into the cell and returns true only when it equals a display text
        /// of the table, case included. Read-only fields report true without writing, an empty text
        /// is tried as CLEAR, and an unmatched text or an exception returns false.
        /// </summary>
        public override bool CopyFrom(string sValue, bool bShowErrMessage)
        {
            if (m_bReadOnly)
                return true;

            try
            {
                // we need to overcome one problem: Drop Down List setting so that it will not trigger SetPropertyNotify
                CopyInProgress = true;
                // The paste flag is already set here and stays set even when no text matches, so
                // the next PerformSave still runs.
                if (sValue != null)
                {
                    if (sValue.Length == 0)
                        sValue = CommonUtil.CLEAR;

                    // An empty table is loaded from the server before matching.
                    if (m_Formats.Count == 0)
                    {
                        string boolFormat = GetBoolFormatFromWorkspace();
                        ParseBoolFormat(boolFormat);
                    }

                    foreach (string format in m_Formats.Values)
                    {
                        if (string.Compare(format, sValue, false) == 0)
                        {
                            m_range.Value2 = sValue;
                            return true;
                        }
                    }
                }
            }
            catch (System.Exception )
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Requests the field properties and returns the BOOLFORMAT attribute of the POPPROPERTIES
        /// element, or NOTHING when the post fails or an exception occurs.
        /// </summary>
        public string GetBoolFormatFromWorkspace()
        {
            try
            {
                StringBuilder sbRequest = new StringBuilder();
                if(m_iRepeatIndex == CommonUtil.NOREPEATINDEX)
                    sbRequest.AppendFormat(CommonUtil.GETFIELDPROPERTIES_REQUEST, m_targetId, m_pageId, m_Id);
                else
                    sbRequest.AppendFormat(CommonUtil.GETFIELDPROPERTIES_REQUEST_CL, m_targetId, m_pageId, m_Id, m_iRepeatIndex.ToString());
                StringBuilder sbResponse = new StringBuilder();

                // During export or save, or outside interactive mode, the exception-suppressing
                // post variant is used.
                if (m_page.ExportOrSaveInProgress || !m_page.InteractiveMode)
                {
                    if (!RequestDelegate.GetInstance().PostRequestSuppressException(CommonUtil.AZDBDATASHEETSVCS_MAIN, CommonUtil.GETFIELDPROPERTIES_REQUEST_METHOD, sbRequest.ToString(), sbResponse, true))
                        return CommonUtil.NOTHING;
                }
                else
                {
                    if (!RequestDelegate.GetInstance().PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN, CommonUtil.GETFIELDPROPERTIES_REQUEST_METHOD, sbRequest.ToString(), sbResponse, true))
                        return CommonUtil.NOTHING;
                }

                XPathDocument doc = new XPathDocument(new System.IO.StringReader(sbResponse.ToString()));
                XPathNavigator path = doc.CreateNavigator();

                return XPathHelper.GetInstance().GetAttrValueFromDoc(path, CommonUtil.POPPROPERTIES, CommonUtil.BOOLFORMAT);
            }
            catch (System.Exception)
            {
                return CommonUtil.NOTHING;
            }
        }

        /// <summary>
        /// Turns a node's value and format into text through FormatBoolField; a null node or an
        /// empty value gives NOTHING, and a failed attribute read gives an empty string.
        /// </summary>
        public override string ParseDisplayText(XPathNavigator node)
        {
            if (node == null)
            {
                return CommonUtil.NOTHING;
            }

            string text = string.Empty;
            // get values setting
            string value = "";
            string format = "";
            try
            {
                value = node.GetAttribute(CommonUtil.VALUE, "");
                format = node.GetAttribute(CommonUtil.FORMAT, "");
            }
            catch (System.Exception)
            {
                return text;
            }

            if (value.Length > 0)
            {
                text = RequestDelegate.GetInstance().FormatBoolField(value, format);
            }
            else
            {
                text = CommonUtil.NOTHING;
            }
            return text;
        }
        /// <summary>
        /// Converts display text back to a server value by case-insensitive match with index 0
        /// (ONE) or index 1 (ZERO) of the four value arrays; any other text gives NOTHING.
        /// </summary>
        private string GetValueFromDisplay(string sDisplay)
        {
            if (String.Compare(CommonUtil.BOOLVALUES1[0], sDisplay, true) == 0 || String.Compare(CommonUtil.BOOLVALUES2[0], sDisplay, true) == 0 || String.Compare(CommonUtil.BOOLVALUES3[0], sDisplay, true) == 0 || String.Compare(CommonUtil.BOOLVALUES4[0], sDisplay, true) == 0)
                return CommonUtil.ONE;
            else if (String.Compare(CommonUtil.BOOLVALUES1[1], sDisplay, true) == 0 || String.Compare(CommonUtil.BOOLVALUES2[1], sDisplay, true) == 0 || String.Compare(CommonUtil.BOOLVALUES3[1], sDisplay, true) == 0 || String.Compare(CommonUtil.BOOLVALUES4[1], sDisplay, true) == 0)
                return CommonUtil.ZERO;

            return CommonUtil.NOTHING;
        }

        /// <summary>
        /// Check if field format is changed.
        /// </summary>
        private void InitializeDataValidation()
        {
            try
            {
                // The list is rebuilt when no format code is known or the code differs from the
                // one the current list was built for. An existing table is reused; only an empty
                // one is fetched from the server.
                if (m_rawFieldFormat.Length == 0 || !m_rawFieldFormat.Equals(m_validationFormat))
                {
                    // retrieve from server first.
                    if (m_Formats.Count == 0)
                    {
                        string boolFormat = GetBoolFormatFromWorkspace();
                        ParseBoolFormat(boolFormat);
                    }

                    if (m_Formats.Count > 0)
                    {
                        // remove current Data Validation if any.
                        if (m_Validation != null)
                        {
                            try
                            {
                                // Errors from deleting the old validation are ignored so the new
                                // list can still be added.
                                m_Validation.Delete();
                            }
                            catch { }
                        }
                        m_Options = new StringBuilder();
                        string opt = string.Empty;

                        // Each display text is followed by ListSeparator, so with a comma
                        // separator and texts A and B the list source is "A,B,".
                        foreach (KeyValuePair<string, string> kp in m_Formats)
                        {
                            m_Options.Append(kp.Value);
                            opt = opt + kp.Value + ListSeparator;
                        }

                        // create new
                        if (opt.Length > 0)
                        {
                            // 1 = XlDVType.xlValidateList
                            // 1 = XlDVAlertStyle.xlValidAlertStop. 
                            // 3 = xlEqual
                            m_range.Validation.Add(XlDVType.xlValidateList, XlDVAlertStyle.xlValidAlertStop, XlFormatConditionOperator.xlEqual, opt, "");
                            // m_validationFormat is recorded only after the list is added; any
                            // exception in this method is swallowed and leaves m_Validation as it
                            // was.
                            m_Validation = m_range.Validation;
                            m_Validation.ErrorMessage = "Entered value is not part of option list.";
                            // signify that we have processed.
                            m_validationFormat = m_rawFieldFormat;
                        }
                    }
                }
            }
            catch (System.Exception) { }
        }

        /// <summary>
        /// Picks the display array from the format string: Y is checked case-sensitively first,
        /// then O and T ignoring case, and otherwise BOOLVALUES1 is used. The matching code is
        /// recorded in m_rawFieldFormat.
        /// </summary>
        private void ParseBoolFormat(string strBoolFormat)
        {
            // reset first
            m_Formats.Clear();

            string[] values = null;
            if (strBoolFormat.IndexOf(CommonUtil.Y, StringComparison.InvariantCulture) >= 0)
            {
                values = CommonUtil.BOOLVALUES4;
                m_rawFieldFormat = "%Y";
            }
            else if (strBoolFormat.IndexOf(CommonUtil.O, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                values = CommonUtil.BOOLVALUES2;
                m_rawFieldFormat = "%o";
            }
            else if (strBoolFormat.IndexOf(CommonUtil.T, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                values = CommonUtil.BOOLVALUES3;
                m_rawFieldFormat = "%t";
            }
            else
            {
                values = CommonUtil.BOOLVALUES1;
                m_rawFieldFormat = "%y";
            }

            // Index 0 becomes key "1", index 1 key "0" and index 2 key "2". Later entries are
            // dropped because key "2" already exists, so a four-entry array yields three pairs.
            for (int i = 0; i < values.Length; i++)
            {
                if (i.Equals(0) && !m_Formats.ContainsKey("1"))
                {
                    m_Formats.Add("1", values.GetValue(i).ToString());
                }
                else if (i.Equals(1) && !m_Formats.ContainsKey("0"))
                {
                    m_Formats.Add("0", values.GetValue(i).ToString());
                }
                else if (!m_Formats.ContainsKey("2"))
                {
                    m_Formats.Add("2", values.GetValue(i).ToString());
                }
            }
        }
    }
}
