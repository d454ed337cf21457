/*
 * Represents an integer field on a sheet that is tied to an Excel range and swaps formatted values
 * with a remote data sheet service. ParseDisplayText reads the value, format, prefix, postfix and
 * substitution attributes from an XML node and builds the cell text. PerformSave reads the cell
 * back, unformats it through RequestDelegate and posts a set-integer request with the numeric
 * value and descriptor attributes. SetProperties builds a new format from dialog choices and posts
 * it, and CopyFrom reformats pasted text into the cell. PerformEdit asks the service for options,
 * which may name a client method to run. The prefix, postfix, substitution and format fields carry
 * state from ParseDisplayText into PerformSave, so each save is compared with what was last parsed
 * or saved.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Office.Interop.Excel;
using System.Xml.XPath;
using System.Xml;
using System.IO;
using System.Web;
using System.Windows.Forms;

namespace LorriNor
{
    /// <summary>
    /// Integer field area that uses m_value, m_realValue, m_Format, m_range, m_page and the request
    /// identifiers from ValueArea, since none of them are declared here.
    /// </summary>
    internal class IntegerValueArea : ValueArea, IArea, ICloneable
    {
        /// <summary>
        /// Descriptive text parts, last parsed from a node or adopted during a save. They start
        /// empty and are reset to empty when ParseDisplayText gets a null node.
        /// </summary>
        private string m_Prefix = string.Empty;
        private string m_Postfix = string.Empty;
        private string m_Substitution = string.Empty;

        /// <summary>
        /// Set by ParseDisplayText and decides whether prefix, postfix and substitution go to the
        /// formatter or are left out.
        /// </summary>
        private bool m_ShowDescriptiveText;

        /// <summary>
        /// Becomes true only after PopulateOptionList has run a client method named in an options
        /// response, and is read through HAS_FIELD_METHOD.
        /// </summary>
        private bool fieldMethodWasInitialized = false;

        /// <summary>
        /// Exposes m_value. PerformSave compares the cell text with it and writes it back to the
        /// cell when a save is rejected. It is separate from m_realValue, which holds the node's
        /// raw value attribute.
        /// </summary>
        public override string VALUE
        {
            get
            {
                return m_value;
            }
        }

        public bool HAS_FIELD_METHOD
        {
            get
            {
                return fieldMethodWasInitialized;
            }
        }

        /// <summary>
        /// Builds the cell text for a field node and records its raw value, format and descriptive
        /// parts for later saves. A null node clears all of that state and yields NOTHING.
        /// </summary>
        public override string ParseDisplayText(XPathNavigator node)
        {
            if (node == null)
            {
                m_realValue = CommonUtil.NOTHING;
                m_Prefix = string.Empty;
                m_Postfix = string.Empty;
                m_Substitution = string.Empty;
                m_Format = string.Empty;
                return CommonUtil.NOTHING;
            }

            string sValue = XPathHelper.GetInstance().GetAttrValueFromNode(node, CommonUtil.VALUE);
            m_realValue = sValue;
            m_Format = XPathHelper.GetInstance().GetAttrValueFromNode(node, CommonUtil.FORMAT);

            // For example, a format of "%*d" has its asterisk at index 1, so descriptive text is
            // shown. A format with the asterisk at index 0 gives IndexOf 0, which fails the > 0
            // test, so unless the format is empty it does not turn descriptive text on.
            if (m_Format.Length == 0 || m_Format.IndexOf(CommonUtil.ASTERISK) > 0)
            {
                m_ShowDescriptiveText = true;
            }
            else
            {
                m_ShowDescriptiveText = false;
            }

            // The descriptive attributes are stored even when they are not displayed, so
            // PerformSave can still compare against them.
            m_Substitution = XPathHelper.GetInstance().GetAttrValueFromNode(node, CommonUtil.SUBSTITUTION);
            string prefix = XPathHelper.GetInstance().GetAttrValueFromNode(node, CommonUtil.PREFIX);
            string postfix = XPathHelper.GetInstance().GetAttrValueFromNode(node, CommonUtil.POSTFIX);
            m_Prefix = prefix;
            m_Postfix = postfix;

            string displayText;
            if (sValue.Length > 0)
            {
                // Int32.Parse throws on text that is not an integer or is outside the Int32 range,
                // and nothing here catches it, so the exception reaches the caller.
                int number = Int32.Parse(sValue);
                if (m_ShowDescriptiveText)
                {
                    displayText = RequestDelegate.GetInstance().FormatIntegerField(number, m_Prefix, m_Postfix, m_Substitution, m_Format);
                }
                else
                {
                    // With descriptive text off, only the format is applied and the three
                    // descriptive parts are passed as null.
                    displayText = RequestDelegate.GetInstance().FormatIntegerField(number, null, null, null, m_Format);
                }
            }
            else if (m_ShowDescriptiveText && (m_Prefix != "" || m_Postfix != "" || m_Substitution != ""))
            {
                if (m_Substitution != "")
                    displayText = m_Substitution;
                else
                    displayText = m_Prefix + " " + m_Postfix;
            }
            else
            {
                displayText = CommonUtil.NOTHING;
            }

            return displayText;
        }

        /// <summary>
        /// Passes all identifiers and the range straight to ValueArea. Format state is filled later
        /// by ParseDisplayText.
        /// </summary>
        public IntegerValueArea(string id, Range range, string targetId, Page page, int idx)
            : base(id, range, targetId, page, idx)
        {
        }

        /// <summary>
        /// In read-only mode this returns true without any request. Otherwise it queries the field
        /// options, which may run a client method as a side effect, and then returns false whether
        /// option population failed or succeeded.
        /// </summary>
        public bool PerformEdit()
        {

            // Integer edit method is not supported in readonly mode
            if (m_bReadOnly)
                return true;

            bool OnClientCall;
            if (!PopulateOptionList(out OnClientCall))
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Returns the cell contents as text, or an empty string when Value2 is null. A multi-cell
        /// range gives a 1-based object[,], so [1,1] is the top-left cell.
        /// </summary>
        public string ValueFromRange()
        {
            StringBuilder text = new StringBuilder();
            if (m_range.Value2 != null)
            {
                Type valueType = m_range.Value2.GetType();
                if (valueType.IsArray)
                {
                    object[,] range = (object[,])m_range.Value2;
                    object valueObject = range[1, 1];

                    text.Append(valueObject);
                }
                else
                {
                    text.Append(m_range.Value2);
                }
            }

            return text.ToString();
        }

        /// <summary>
        /// Declared with new, so it hides ValueArea.PerformSave only for calls made through an
        /// IntegerValueArea reference. It returns true when nothing needs sending, and false when
        /// the user's text is rejected or the server response check fails.
        /// </summary>
        public new bool PerformSave()
        {
            string sTemp = ValueFromRange();

            // Hidden cells are treated as saved and send nothing.
            if (IsHidden(sTemp))
            {
                return true;
            }

            // Everything compared and sent below is the text that CheckFormula returns for the
            // cell contents.
            string sValue = CheckFormula(sTemp);

            //Ignore blank macro cells
            if (sValue.Length == 0 && m_value == CommonUtil.NOTHING)
            {
                return true;
            }

            StringBuilder sbRequest = new StringBuilder();
            string descriptor = string.Empty;
            string descriptorFormat = string.Empty;
            // Stays 0 when unformatting throws, and in that case it is not sent as the descriptor.
            int val = 0;

            if (sValue.Length > 0)
            {
                bool descFmtChanged = false;
                bool bUnformatError = false;

                string tempprefix = string.Empty;
                string temppostfix = string.Empty;
                string tempsubstitution = string.Empty;

                // Text that matches the stored value after trimming, compared case-sensitively,
                // counts as unchanged, so no request is posted.
                if (String.Compare(sValue.Trim(), m_value.Trim(), false) == 0)
                {
                    return true;
                }

                // A copy of the format passed by ref, so the unformatter may replace it. m_Format
                // takes it over only in the non-substitution branch further down.
                string s = m_Format;

                try
                {
                    // An exception is not rethrown. It only sets bUnformatError, which is weighed
                    // together with descFmtChanged below.
                    val = RequestDelegate.GetInstance().UnFormatIntegerField(sValue, ref s, out tempprefix, out temppostfix, out tempsubstitution);

                }
                catch (Exception)
                {
                    bUnformatError = true;
                }

                // Each of the three blocks takes over a part that differs from the stored one,
                // maps null to NOTHING and marks descFmtChanged.
                if (String.Compare(tempprefix, m_Prefix, false) != 0)
                {
                    if (tempprefix != null)
                        m_Prefix = tempprefix;
                    else
                        m_Prefix = CommonUtil.NOTHING;
                    descFmtChanged = true;
                }

                if (String.Compare(temppostfix, m_Postfix, false) != 0)
                {
                    if (temppostfix != null)
                        m_Postfix = temppostfix;
                    else
                        m_Postfix = CommonUtil.NOTHING;
                    descFmtChanged = true;
                }

                if (String.Compare(tempsubstitution, m_Substitution, false) != 0)
                {
                    if (tempsubstitution != null)
                        m_Substitution = tempsubstitution;
                    else
                        m_Substitution = CommonUtil.NOTHING;
                    descFmtChanged = true;
                }

                // When all three returned parts equal NOTHING, the text is treated as having no
                // descriptive change, even if stored parts were just cleared.
                if (tempprefix == CommonUtil.NOTHING && temppostfix == CommonUtil.NOTHING && tempsubstitution == CommonUtil.NOTHING)
                {
                    descFmtChanged = false;
                }
                // An error is reported only when unformatting failed and the descriptive text did
                // not change. The cell is then put back to m_value. When the descriptive text did
                // change, the failure is tolerated and an empty descriptor is sent.
                if (!descFmtChanged && bUnformatError) // user error
                {
                    MessageBox.Show("Invalid descriptive text!", CommonUtil.PRODUCTNAME, MessageBoxButtons.OK);
                    m_range.Value2 = m_value;
                    return false;
                }

                StringBuilder p = new StringBuilder();
                // With a substitution set, the request carries the current format and the
                // substitution. The descriptor is the raw node value from m_realValue, not the
                // number parsed from the cell.
                if (m_Substitution != CommonUtil.NOTHING)
                {
                    // send back format string associated with substitution  
                    if (m_Format.Length > 0)
                    {
                        StringBuilder sbFormatString = new StringBuilder();
                        sbFormatString.AppendFormat(CommonUtil.FORMAT1, HttpUtility.HtmlEncode(m_Format));
                        p.Append(sbFormatString.ToString());
                    }
                    StringBuilder sbSubstString = new StringBuilder();
                    sbSubstString.AppendFormat(CommonUtil.SUBSTITUTION1, HttpUtility.HtmlEncode(m_Substitution));
                    p.Append(sbSubstString.ToString());
                    if (m_realValue.Length > 0)
                        descriptor = m_realValue;
                    else
                        descriptor = CommonUtil.NOTHING;

                    // 'normal' format and an associated descriptive text
                }
                else
                {
                    // Without a substitution, the format returned by the unformatter is adopted,
                    // prefix and postfix are added only when non-empty, and the parsed number is
                    // sent. For example, text that unformats to 42 with no descriptive parts sends
                    // descriptor "42".
                    m_Format = s;
                    if (m_Prefix != CommonUtil.NOTHING)
                    {
                        StringBuilder sbPrefixString = new StringBuilder();
                        sbPrefixString.AppendFormat(CommonUtil.PREFIX1, HttpUtility.HtmlEncode(m_Prefix));
                        p.Append(sbPrefixString.ToString());
                    }
                    if (m_Postfix != CommonUtil.NOTHING)
                    {
                        StringBuilder sbPostfixString = new StringBuilder();
                        sbPostfixString.AppendFormat(CommonUtil.POSTFIX1, HttpUtility.HtmlEncode(m_Postfix));
                        p.Append(sbPostfixString.ToString());
                    }

                    //Always present format string
                    if (m_Format != null)
                    {
                        StringBuilder sbFormatString = new StringBuilder();
                        sbFormatString.AppendFormat(CommonUtil.FORMAT1, HttpUtility.HtmlEncode(m_Format));
                        p.Append(sbFormatString.ToString());
                    }

                    //decide whether to send numeric value back
                    if (!bUnformatError)
                        descriptor = val.ToString();
                    else
                        descriptor = CommonUtil.NOTHING;
                }
                // The HTML-encoded attribute fragments are joined in the order they were appended
                // and go into the request's format slot.
                descriptorFormat = p.ToString();

            }
            else
            {
                // An emptied cell whose stored value is not empty sends an empty descriptor and
                // format, which clears the field.
                descriptor = CommonUtil.NOTHING;
                descriptorFormat = CommonUtil.NOTHING;
            }

            // Repeated fields use the _CL template, which takes the repeat index as an extra
            // argument before the format.
            if (m_iRepeatIndex == CommonUtil.NOREPEATINDEX)
            {
                sbRequest.AppendFormat(CommonUtil.SETINTEGERFIELD_REQUEST,
                m_targetId, m_pageId, ID, descriptor, descriptorFormat);
            }
            else
            {
                sbRequest.AppendFormat(CommonUtil.SETINTEGERFIELD_REQUEST_CL,
                    m_targetId, m_pageId, ID, descriptor, m_iRepeatIndex.ToString(), descriptorFormat);
            }

            StringBuilder sbResponse = new StringBuilder();
            // When the page has a copy-paste base class, a confirmed-class fragment is placed
            // before every PAGEID occurrence, because StringBuilder.Replace replaces all of them.
            // The post result is then returned directly and the response is not checked.
            if (m_page.CopyPasteBaseClass.Length > 0) // Breakdown 2739
            {
                StringBuilder sbConfirmed = new StringBuilder();
                sbConfirmed.AppendFormat(CommonUtil.CONFIRMEDCLASS, HttpUtility.HtmlEncode(m_page.CopyPasteBaseClass));
                sbRequest.Replace(CommonUtil.PAGEID, sbConfirmed.ToString() + CommonUtil.PAGEID);

                StringBuilder sbTemp = new StringBuilder();
                return RequestDelegate.GetInstance().PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN, CommonUtil.SETINTEGERFIELD_REQUEST_METHOD, sbRequest.ToString(), sbTemp, true);
            }
            else
            {
                // If the post fails, the cell is put back to m_value when it differs, and the
                // method still returns true. A response that fails CheckResponseFromServer returns
                // false.
                if (!RequestDelegate.GetInstance().PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN, CommonUtil.SETINTEGERFIELD_REQUEST_METHOD, sbRequest.ToString(), sbResponse, true))
                {
                    string val_str = ValueFromRange();
                    if (!m_value.Equals(val_str))
                    {
                        m_range.Value2 = m_value;
                    }
                }
                else if (!CheckResponseFromServer(CommonUtil.AZDBDATASHEETSVCS_MAIN, CommonUtil.SETINTEGERFIELD_REQUEST_METHOD, sbRequest, sbResponse.ToString(), m_range))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Accepts only a node whose name matches SHOWINTFIELD and whose FieldId equals this
        /// field's ID, both compared case-insensitively. Any other node returns false so the caller
        /// can try another area. Errors raised while checking are rethrown with the node's inner
        /// XML added.
        /// </summary>
        public override bool SetValue(System.Xml.XPath.XPathNavigator node, bool bInit)
        {
            try
            {
                if (String.Compare(node.Name, CommonUtil.SHOWINTFIELD, true) != 0
                    || String.Compare(node.GetAttribute("FieldId", ""), ID, true) != 0)
                    return false;
            }
            catch (Exception e)
            {
                throw new Exception("Fatal error validating message <" + node.InnerXml + "> against field object: " + e.Message);
            }

            return base.SetValue(node, bInit);
        }

        /// <summary>
        /// Does nothing in read-only mode. Otherwise it posts alignment and format changes and,
        /// when asked for, the descriptive text, all taken from the property dialog.
        /// </summary>
        public void SetProperties(PropertyDlgUniformSelection dlg)
        {
            if (!m_bReadOnly)
            {
                StringBuilder prefix = new StringBuilder();
                string postfix = null;
                string substitution = null;
                string sValueAttr = null;

                // The return value tells whether the dialog edited the descriptive values, and
                // sValueAttr becomes the value sent with them.
                bool bFormatUpdate = dlg.GetEditValue(ref prefix, ref postfix, ref substitution, ref sValueAttr, m_realValue);

                string alignment = null;
                bool alignUpdate = dlg.GetAlignment(ref alignment);

                bool bShowAsterisk = false;
                bool bAddPlusSign = false;
                // Uses the non-short-circuit |, so GetIntGroup is always called and its flags are
                // read even when the alignment already changed.
                alignUpdate = dlg.GetIntGroup(ref bShowAsterisk, ref bAddPlusSign) | alignUpdate;

                // The format is built in a fixed order from percent, an optional asterisk, an
                // optional plus and D, so the asterisk never comes first.
                StringBuilder sbFormatNoDescrip = new StringBuilder();
                sbFormatNoDescrip.Append(CommonUtil.PERCENT);
                if (bShowAsterisk)
                    sbFormatNoDescrip.Append(CommonUtil.ASTERISK);
                if (bAddPlusSign)
                    sbFormatNoDescrip.Append(CommonUtil.ADD);
                sbFormatNoDescrip.Append(CommonUtil.D);

                StringBuilder sbTemp = new StringBuilder();
                sbTemp.AppendFormat(CommonUtil.FORMAT3, HttpUtility.HtmlEncode(sbFormatNoDescrip.ToString()));
                // An alignment or group change sends horizontal alignment, the FORMAT3 fragment
                // and vertical alignment together through UpdateFormat.
                if (alignUpdate)
                {
                    UpdateFormat(ParseAlignment(alignment) + sbTemp.ToString() +
                        String.Format(CommonUtil.VERTICAL_ALIGNMENT, dlg.GetVerticalAlignment()));
                }

                // The & evaluates both sides, so GetApplyDescriptiveTextAndStatus is called even
                // when no descriptive value was edited.
                if (bFormatUpdate & dlg.GetApplyDescriptiveTextAndStatus())
                {
                    StringBuilder stringF = new StringBuilder();

                    // sbTemp is emptied and reused, this time with the FORMAT1 template that the
                    // set-integer request expects.
                    sbTemp.Remove(0, sbTemp.Length);
                    sbTemp.AppendFormat(CommonUtil.FORMAT1, HttpUtility.HtmlEncode(sbFormatNoDescrip.ToString()));
                    stringF.Append(sbTemp.ToString());

                    // A non-empty substitution replaces prefix and postfix, which are sent only
                    // when there is no substitution, the same rule that PerformSave applies.
                    if (substitution.Length > 0)
                    {
                        StringBuilder sbSub = new StringBuilder();
                        sbSub.AppendFormat(CommonUtil.SUBSTITUTION1, HttpUtility.HtmlEncode(substitution));
                        stringF.Append(sbSub.ToString());
                    }
                    else
                    {
                        StringBuilder sbPre = new StringBuilder();
                        sbPre.AppendFormat(CommonUtil.PREFIX1, HttpUtility.HtmlEncode(prefix.ToString()));
                        stringF.Append(sbPre.ToString());
                        StringBuilder sbPost = new StringBuilder();
                        sbPost.AppendFormat(CommonUtil.POSTFIX1, HttpUtility.HtmlEncode(postfix));
                        stringF.Append(sbPost.ToString());

                    }

                    StringBuilder sRequest = new StringBuilder();
                    // Picks the same plain or repeated request template that PerformSave uses.
                    if (m_iRepeatIndex == CommonUtil.NOREPEATINDEX)
                    {
                        sRequest.AppendFormat(CommonUtil.SETINTEGERFIELD_REQUEST,
                m_targetId, m_pageId, ID, sValueAttr, stringF.ToString());
                    }
                    else
                    {
                        sRequest.AppendFormat(CommonUtil.SETINTEGERFIELD_REQUEST_CL,
                            m_targetId, m_pageId, ID, sValueAttr, m_iRepeatIndex.ToString(), stringF.ToString());
                    }

                    // The response is collected but not read.
                    StringBuilder sResponse = new StringBuilder();
                    // we ignore fails in case this is a far page - bug 2012
                    RequestDelegate.GetInstance().PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN,
                        CommonUtil.SETINTEGERFIELD_REQUEST_METHOD, sRequest.ToString(), sResponse, true);
                }
            }
        }

        /// <summary>
        /// Applies the same descriptive-text rule as ParseDisplayText. The plus sign may be
        /// anywhere. For example, "%+d" gives showPlusSign true and showDescriptiveText false,
        /// while an empty format gives true and false.
        /// </summary>
        public static FormatDescriptor ParseFormat(string format)
        {
            FormatDescriptor ret = new FormatDescriptor();

            if (format.Length == 0 || format.IndexOf(CommonUtil.ASTERISK) > 0)
            {
                ret.showDescriptiveText = true;
            }
            else
            {
                ret.showDescriptiveText = false;
            }
            ret.showPlusSign = format.Contains(CommonUtil.ADD);

            return ret;

        }

        /// <summary>
        /// Read-only fields accept a paste without changing anything. The page stays unprotected
        /// for the whole block and is re-protected when the using scope disposes it.
        /// </summary>
        public override bool CopyFrom(string sValue, bool bShowErrMessage)
        {
            if (m_bReadOnly)
            {
                return true;
            }

            using (m_page.UnprotectPage())
            {
                try
                {
                    // The length check runs before trimming, so a whitespace-only paste reaches
                    // the unformatter as an empty string.
                    if (RANGE != null && sValue != null && sValue.Length > 0)
                    {
                        sValue = sValue.Trim();
                        string tempprefix = CommonUtil.NOTHING;
                        string temppostfix = CommonUtil.NOTHING;
                        string tempsubstitution = CommonUtil.NOTHING;
                        string format = CommonUtil.NOTHING;
                        string formatStr = CommonUtil.NOTHING;
                        // The format starts as NOTHING and is filled by the unformatter through
                        // ref.
                        int val = RequestDelegate.GetInstance().UnFormatIntegerField(sValue, ref format, out tempprefix, out temppostfix, out tempsubstitution);

                        //strip asterisk & plus sign from format string, is done since server doesnt like them.
                        if (format.Contains(CommonUtil.ASTERISK))
                            format = format.Remove(format.IndexOf('*'), 1);
                        // Each Remove deletes only the first occurrence, so "%*+d" becomes "%+d"
                        // and then "%d".
                        if (format.Contains(CommonUtil.ADD))
                            format = format.Remove(format.IndexOf('+'), 1);

                        // The pasted text is rebuilt with the cleaned format and written to the
                        // cell as text. Nothing is posted here.
                        formatStr = RequestDelegate.GetInstance().FormatIntegerField(val, tempprefix, temppostfix, tempsubstitution, format);
                        m_range.Value2 = formatStr;
                    }
                    else if (RANGE != null && sValue != null)
                    {
                        m_range.Value2 = CommonUtil.NOTHING;
                    }
                }
                catch (Exception)
                {
                    // Any failure, including unformatting, returns false. The message is shown
                    // only when the caller asks for it.
                    if (bShowErrMessage)
                    {
                        MessageBox.Show(CommonUtil.ERR_PASTE_FAILED_TYPE_NOT_MATCH, CommonUtil.PRODUCTNAME, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Requests the field's option list and returns false only when the post fails or a
        /// non-XMLMessage response fails the server check. Otherwise it returns true and sets
        /// OnClientCall when the response names a client call.
        /// </summary>
        private bool PopulateOptionList(out bool OnClientCall)
        {
            bool bRetVal = false;
            OnClientCall = false;

            StringBuilder optionsRequest = new StringBuilder();
            // This form is always used for save
            if (m_iRepeatIndex == CommonUtil.NOREPEATINDEX)
            {
                optionsRequest.AppendFormat(CommonUtil.GETOPTIONS_REQUEST,
                    m_targetId, m_pageId, ID);
            }
            else
            {
                optionsRequest.AppendFormat(CommonUtil.GETOPTIONS_REQUEST_CL,
                    m_targetId, m_pageId, ID, m_iRepeatIndex.ToString());
            }

            StringBuilder optionsResponse = new StringBuilder();
            if (m_page.ExportOrSaveInProgress)
            {
                // Suppress exceptions to attempt to workaround new cleanup issues in C server.
                // Workaround is just to post request more than once (it usually works 2nd time!).
                // Life is complicated by fact that when this method is called from ValueArea.PerformSave() (which happens after export)
                // m_page.ExportOrSaveInProgress has already been set to false (defensive async SAVE statement!).

                if (!RequestDelegate.GetInstance().PostRequestSuppressException(
                    CommonUtil.AZDBDATASHEETSVCS_MAIN, CommonUtil.GETOPTIONS_REQUEST_METHOD,
                    optionsRequest.ToString(), optionsResponse, true))
                    return bRetVal;
            }
            else
            {
                // Outside export or save, a normal PostRequest is used, and its exceptions are not
                // suppressed.
                if (!RequestDelegate.GetInstance().PostRequest(
                    CommonUtil.AZDBDATASHEETSVCS_MAIN, CommonUtil.GETOPTIONS_REQUEST_METHOD,
                    optionsRequest.ToString(), optionsResponse,
                    true))
                    return bRetVal;
            }

            string sResponse = optionsResponse.ToString();
            // Responses are checked only outside export or save. Text that contains "<XMLMessage"
            // is treated as a normal response and skips the check.
            if (!m_page.ExportOrSaveInProgress)
            {
                if (sResponse.Length > 0)
                {
                    // Error response is not an XMLMessage
                    if (!sResponse.Contains("<XMLMessage"))
                    {
                        sResponse = CheckResponseFromServer(CommonUtil.AZDBDATASHEETSVCS_MAIN,
                            CommonUtil.GETOPTIONS_REQUEST_METHOD, optionsRequest, sResponse);
                        if (sResponse.Length == 0)
                        {
                            return false;
                        }
                    }
                }
            }

            // datasheetId stays -1 when the data sheet has no ID. A non-numeric ID makes
            // Int32.Parse throw.
            int datasheetId = -1;
            if (m_page.DATASHEET.ID != null)
            {
                datasheetId = Int32.Parse(m_page.DATASHEET.ID);
            }

            // Ok, got valid response, parse it for .NET method reflection
            XPathDocument doc;
            XPathNavigator nav;

            // Try to open the response XML.
            doc = new XPathDocument(new StringReader(sResponse));
            nav = doc.CreateNavigator();
            // Matches any element whose text is exactly ONCLIENTCALL, anywhere in the response.
            XPathNavigator onClientCallNode = nav.SelectSingleNode("//*[text()=\"ONCLIENTCALL\"]");


            if (onClientCallNode != null)
            {
                if (!m_page.ExportOrSaveInProgress) // Suppress on export
                {
                    string methodString = string.Empty;
                    string objectId = string.Empty;

                    // Option elements are read in document order: the first is skipped, the second
                    // gives the object id and the third gives the method name, and any later ones
                    // are ignored. For example, options "x", "17", "Run" lead to RunMethod("Run",
                    // 17, false, datasheetId).
                    XPathNodeIterator all_options = nav.Select("//Option");
                    int p = 0;
                    while (all_options.MoveNext())
                    {
                        p = p + 1;
                        if (p != 1)
                        {
                            if (p == 2)
                            {
                                objectId = all_options.Current.Value;
                            }

                            if (p == 3)
                            {
                                methodString = all_options.Current.Value;
                            }
                        }
                    }

                    // The client method is run only outside export or save, and only then is the
                    // field-method flag set.
                    RequestDelegate.GetInstance().RunMethod(methodString, System.Convert.ToInt32(objectId), false, datasheetId);
                    fieldMethodWasInitialized = true; // workaround for NI203928
                }

                // OnClientCall is reported even during export, when the method itself was not run.
                OnClientCall = true;
                return true;
            }

            // A response with no client call still counts as success.
            return true;
        }
    }
}
