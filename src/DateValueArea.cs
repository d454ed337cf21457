/*
 * Handles one Excel range holding a date field. It turns a server node's numeric value into
 * display text, reads the cell back, and posts edits to the datasheet service. ParseDisplayText
 * stores the field's format in m_Format, which PerformSave later uses to reformat the cell. Dates
 * go to the service as whole day numbers taken from DateTime.ToOADate.
 */
using System;
using System.Xml.XPath;
using Microsoft.Office.Interop.Excel;
using System.Text;
using System.Globalization;
using System.Windows.Forms;

namespace LorriNor
{
    class DateValueArea : ValueArea, IArea, ICloneable
    {
        public override string ParseDisplayText(XPathNavigator node)
        {
            if (node == null)
            {
                return CommonUtil.NOTHING;
            }
            string valueString = "";
            try
            {
                valueString = node.GetAttribute(CommonUtil.VALUE, "");

                // Remembered for PerformSave, which reformats an edited date with it.
                m_Format = node.GetAttribute(CommonUtil.FORMAT, "");
            }
            catch (Exception)
            {
                return CommonUtil.NOTHING;
            }
            if (valueString.Length == 0)
            {
                return CommonUtil.NOTHING;
            }
            // Parsing with en-US number rules makes '.' the decimal separator in every user
            // culture, so a value such as 45000.5 reads the same everywhere.
            NumberFormatInfo numberFormatInfo = new CultureInfo("en-US", false).NumberFormat;
            double value = double.Parse(valueString, numberFormatInfo);
            return RequestDelegate.GetInstance().FormatDateField(value, m_Format);
        }

        public string ValueFromRange()
        {
            StringBuilder valueBuf = new StringBuilder();
            if (m_range.Value2 == null)
                return valueBuf.ToString();

            Type type = m_range.Value2.GetType();
            // A multi-cell range returns a 2-D array indexed from 1, so only the top-left cell is
            // used.
            if (type.IsArray)
            {
                object[,] objArray = (object[,])m_range.Value2;
                object obj = objArray[1, 1];
                valueBuf.Append(obj);
            }
            else
            {
                valueBuf.Append(m_range.Value2);
            }
            return valueBuf.ToString();
        }

        public DateValueArea(string id, Range range, string targetId, Page page, int idx) : base(id, range, targetId, page, idx) { }

        public bool PerformEdit()
        {
            // Only on a CURRENT page is the read-only flag refreshed from the cell's Locked
            // property. Returns true when the field must not be edited.
            if (m_page.STATUS == DatasheetStatus.CURRENT)
            {
                m_bReadOnly = Convert.ToBoolean(m_range.Locked);
            }
            if (m_bReadOnly)
            {
                return true;
            }
            return false;
        }

        public bool PerformSave()
        {
            try
            {
                string range_value = ValueFromRange();

                StringBuilder requestBuf = new StringBuilder();
                requestBuf.AppendFormat(CommonUtil.GETFIELDFORMAT_REQUEST, m_targetId, m_pageId, ID);
                StringBuilder responseBuf = new StringBuilder();

                // The field-format request must succeed before anything is compared or saved; if
                // it fails, the method returns false and the cell is left as typed.
                if (RequestDelegate.GetInstance().PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN, CommonUtil.GETFIELDFORMAT_REQUEST_METHOD, requestBuf.ToString(), responseBuf, true))
                {
                    XPathDocument doc = new XPathDocument(new System.IO.StringReader(responseBuf.ToString()));
                    XPathNavigator node = doc.CreateNavigator();
                    string format = XPathHelper.GetInstance().GetAttrValueFromDoc(node, CommonUtil.POPFORMAT, CommonUtil.DATEFORMAT);

                    // Cases in order are: empty cell with no stored value, unchanged text, a
                    // parsable new date, unparsable text, and a cleared date. Every path after the
                    // format request returns true.
                    if (range_value.Length == 0 && m_value == CommonUtil.NOTHING) // no change
                    {
                        return true;
                    }
                    if (range_value.Equals(m_value))
                    {
                        if (range_value.Length == 0)
                        {
                            m_range.Value2 = "";
                        }
                        return true;
                    }

                    if (range_value.Length > 0)
                    {
                        DateTime dateValue;

                        // DateTime.TryParse uses the current culture, so the accepted input
                        // layouts follow the user's regional settings.
                        if (DateTime.TryParse(range_value, out dateValue))
                        {
                            // Casting the OLE Automation date to int drops the time of day; for
                            // example, an OADate of 45000.75 becomes day number 45000.
                            int dayNumber = (int)dateValue.ToOADate();
                            string value = dayNumber.ToString();

                            NumberFormatInfo numberFormatInfo = new CultureInfo("en-US", false).NumberFormat;
                            double fValue = double.Parse(value, numberFormatInfo);
                            string formattedString = RequestDelegate.GetInstance().FormatDateField(fValue, m_Format);
                            // The cell is rewritten only when its text differs from the formatted
                            // date, for example when the user typed another date layout.
                            if (!formattedString.Equals(range_value))
                            {
                                m_range.Value2 = formattedString;
                            }
                            StringBuilder requestBuf2 = new StringBuilder();
                            requestBuf2.AppendFormat(CommonUtil.SETDATEFIELD_REQUEST, m_targetId, m_pageId, ID, value);
                            StringBuilder responseBuf2 = new StringBuilder();
                            RequestDelegate.GetInstance().PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN, CommonUtil.SETDATEFIELD_REQUEST_METHOD, requestBuf2.ToString(), responseBuf2, true);
                        }

                        else
                        {
                            // Invalid text is replaced by the last known value, and nothing is
                            // sent to the service.
                            m_range.Value2 = m_value;
                            MessageBox.Show("Enter a valid date in the prescribed date format. Right-click to view field properties for more information", CommonUtil.PRODUCTNAME, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                    }
                    else
                    {
                        // the date was cleared
                        StringBuilder requestBuf2 = new StringBuilder();
                        // A cleared cell is sent as the NOTHING value.
                        requestBuf2.AppendFormat(CommonUtil.SETDATEFIELD_REQUEST, m_targetId, m_pageId, ID, CommonUtil.NOTHING);
                        RequestDelegate.GetInstance().PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN, CommonUtil.SETDATEFIELD_REQUEST_METHOD, requestBuf2.ToString(), new StringBuilder(), true);
                    }

                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override bool SetValue(XPathNavigator node, bool bInit)
        {
            try
            {
                // Accepts only a SHOWDATEFIELD node whose FieldId matches this area's ID, with
                // both compared ignoring case. A null node throws inside the try and also yields
                // false.
                if (String.Compare(node.Name, CommonUtil.SHOWDATEFIELD, true) != 0 // invalid command
                || String.Compare(node.GetAttribute("FieldId", ""), ID, true) != 0)
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return base.SetValue(node, bInit);
        }

        public void SetProperties(PropertyDlgUniformSelection dlg)
        {
            StringBuilder formatBuf = new StringBuilder();
            string newFormat = null;
            dlg.GetFormat(ref newFormat);
            int idx = 0;
            // The chosen name's index in DATEFORMATS selects the entry at the same position in
            // DATEFORMATS1, so the two arrays must stay aligned. An unknown name falls back to
            // index 0.
            for (int i = 0; i < CommonUtil.DATEFORMATS.Length; i++)
            {
                string item = CommonUtil.DATEFORMATS[i];
                if (String.Compare(item, newFormat, true) == 0)
                {
                    idx = i;
                    break;
                }
            }
            formatBuf.AppendFormat(CommonUtil.FORMAT5, CommonUtil.DATEFORMATS1[idx]);
            string alignment = null;
            dlg.GetAlignment(ref alignment);
            formatBuf.Append(ParseAlignment(alignment));
            // Format, horizontal alignment and vertical alignment are joined into one string and
            // applied in a single UpdateFormat call.
            UpdateFormat(formatBuf.ToString() + String.Format(CommonUtil.VERTICAL_ALIGNMENT, dlg.GetVerticalAlignment()));

            // A new date value from the dialog is posted only when the dialog reports a change,
            // and the response is not checked.
            if (dlg.ValueChanged)
            {
                StringBuilder setTextFieldRequestBuf = new StringBuilder();
                setTextFieldRequestBuf.AppendFormat(CommonUtil.SETDATEFIELD_REQUEST, m_targetId, m_pageId, ID, dlg.NewDateValue);
                StringBuilder setTextFieldResponseBuf = new StringBuilder();
                RequestDelegate.GetInstance().PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN, CommonUtil.SETDATEFIELD_REQUEST_METHOD, setTextFieldRequestBuf.ToString(), setTextFieldResponseBuf, true);
            }
        }
    }
}
