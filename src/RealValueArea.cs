/*
 * Holds one numeric field of a datasheet that sits in an Excel range, and moves its value between
 * the field's XML, the cell text and a datasheet service. ParseDisplayText reads a field node and
 * stores the raw value, the format string and the prefix, postfix and substitution texts, then
 * builds the cell text from them. PerformSave and CopyFrom turn cell or pasted text back into a
 * number and descriptive parts through RequestDelegate, and PerformSave posts the result.
 * SetProperties builds a format string from the property dialog; ParsePreExpFromFormat reads that
 * same layout back. PerformSave compares against and sends the state that ParseDisplayText last
 * stored.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Xml.XPath;
using System.IO;
using System.Threading;

using Excel = Microsoft.Office.Interop.Excel;

namespace LorriNor
{
   /// <summary>
   /// This class represents a real value area contained in a datasheet.
   /// </summary>
   internal class RealValueArea: ValueArea, IArea, ICloneable
   {
      /// <summary>
      /// Format families picked by ParsePreExpFromFormat. CommonUtil.G maps to Default,
      /// CommonUtil.F to Decimal, CommonUtil.E to Scientific and CommonUtil.H to Engineering.
      /// </summary>
      public enum Formats
      {
         Scientific,
         Engineering,
         Decimal,
         Default
      }

      /// <summary>
      /// Starts with the same values that ParseDisplayText restores for a null node: Default
      /// format, precision 2 and exponent 0.
      /// </summary>
      private Formats currentFormat = Formats.Default;      
      private int format_exponent;
      private int format_precision = 2;
      /// <summary>
      /// The prefix, postfix and substitution are set by ParseDisplayText and overwritten by
      /// PerformSave when the edited cell text carries different descriptive parts.
      /// </summary>
      private string m_Prefix = String.Empty;
      private string m_Postfix = String.Empty;
      private string m_Substitution = string.Empty;
      /// <summary>
      /// True when the format is empty or has CommonUtil.ASTERISK after its first character;
      /// ParseDisplayText uses it to decide whether the descriptive parts are passed to
      /// FormatRealField.
      /// </summary>
      private bool m_ShowDescriptiveText = true;
      /// <summary>
      /// Set to true only by PopulateOptionList after it runs a client method; this class never
      /// sets it back to false.
      /// </summary>
      private bool fieldMethodWasInitialized;
      private bool CopyInProgress;

      /// <summary>
      /// Exponent value as displayed in the format type.
      /// </summary>
      public int EXPONENT
      {
         get { return format_exponent; }
      }

      /// <summary>
      /// Precision value as specified in the format.
      /// </summary>
      public int PRECISION
      {
         get { return format_precision; }
      }

      /// <summary>
      /// Specifies the format type.
      /// </summary>
      public Formats FORMAT_TYPE
      {
         get { return currentFormat; }
      }
      
      /// <summary>
      /// Returns m_value, which PerformSave compares with the edited cell text and writes back into
      /// the cell when an edit is rejected.
      /// </summary>
      public override string VALUE
      {
         get { return m_value; }
      }

      /// <summary>
      /// Returns a true if the field was set through the class Field Method.
      /// </summary>
      public bool HAS_FIELD_METHOD
      {
         get { return fieldMethodWasInitialized; }
      }


      /// <summary>
      /// Constructor.
      /// </summary>
      public RealValueArea(string id , Excel.Range range, string targetId, Page page, int idx) 
         : base(id , range, targetId, page, idx)
      {
      }
      

      /// <summary>
      /// Splits a format string into family, precision, exponent and display flags. A marker only
      /// counts when IndexOf returns more than 0, so a marker in the first character is ignored.
      /// The format strings built by SetProperties start with CommonUtil.PERCENT, which places
      /// every later marker past that first position.
      /// </summary>
      public static FormatDescriptor ParsePreExpFromFormat(string strFormat)
      {
         FormatDescriptor fd = new FormatDescriptor();
         fd.showPrecision = false;
         fd.showExponent = false;
         string strPrecision = "";
         string strExponent = "";

         int iPower;
         // The families are tested in this order, so a string that holds more than one marker
         // takes the first match. The Default branch fixes precision at 2 and exponent at 0.
         if (strFormat.IndexOf(CommonUtil.G) > 0)
         {
            fd.format = Formats.Default;
            fd.precision = 2;
            fd.exponent = 0;
         }
         else if (strFormat.IndexOf(CommonUtil.F) > 0)
         {
            fd.format = Formats.Decimal;
            fd.showPrecision = true;
            // Splitting on POINT and F leaves the precision text in tokens[1]. For example,
            // PERCENT, POINT, "3", F splits into PERCENT, "3" and an empty token, which gives a
            // precision of 3.
            char[] splitter = { CommonUtil.POINT, CommonUtil.F };
            string[] tokens = strFormat.Split(splitter);
            if (tokens[1].Length > 0)
            {
               strPrecision = tokens[1];
            }
         }
         else if (strFormat.IndexOf(CommonUtil.E) > 0)
         {
            fd.format = Formats.Scientific;
            fd.showPrecision = true;
            fd.showExponent = true;

            bool hasPoint = strFormat.Contains(".");
            bool hasComma = strFormat.Contains(",");
            // With both separators present, tokens[1] is the precision and tokens[2] is the
            // exponent. For example, PERCENT, POINT, "3", COMMA, "2", E splits into PERCENT, "3",
            // "2" and an empty token, which gives precision 3 and exponent 2.
            if (hasPoint && hasComma)
            {
               char[] splitter = { CommonUtil.POINT, CommonUtil.COMMA, CommonUtil.E };
               string[] tokens = strFormat.Split(splitter);
               strPrecision = tokens[1];
               if (tokens[2] != "")
               {
                  strExponent = tokens[2];
               }
            }
            else
            {
               // With only one separator, the number is the text between that separator and
               // CommonUtil.E. A point gives the precision and a comma gives the exponent.
               if (hasPoint)
               {
                  strPrecision = strFormat.Substring(strFormat.IndexOf(CommonUtil.POINT) + 1,
                     strFormat.IndexOf(CommonUtil.E) - strFormat.IndexOf(CommonUtil.POINT) - 1);
               }
               if (hasComma)
               {
                  strExponent = strFormat.Substring(strFormat.IndexOf(CommonUtil.COMMA) + 1,
                     strFormat.IndexOf(CommonUtil.E) - strFormat.IndexOf(CommonUtil.COMMA) - 1);
               }
            }
         }
         else if (strFormat.IndexOf(CommonUtil.H) > 0)
         {
            fd.format = Formats.Engineering;
            fd.showPrecision = true;
            // Engineering reads only a precision, taken from between the point and CommonUtil.H;
            // it never sets showExponent.
            if (strFormat.Contains("."))
            {
               strPrecision = strFormat.Substring(strFormat.IndexOf(CommonUtil.POINT) + 1,
                  strFormat.IndexOf(CommonUtil.H) - strFormat.IndexOf(CommonUtil.POINT) - 1);
            }
         }


         // Text that is empty or not an integer leaves fd.precision and fd.exponent as they were,
         // so the Default branch's 2 and 0 survive.
         if (strPrecision.Length > 0
             && Int32.TryParse(strPrecision, out iPower))
         {
            fd.precision = iPower;
         }
         if (strExponent.Length > 0
             && Int32.TryParse(strExponent, out iPower))
         {
            fd.exponent = iPower;
         }

         // An empty format also counts as showing descriptive text, and ParseDisplayText applies
         // this same rule.
         if (strFormat.Length == 0
             || strFormat.IndexOf(CommonUtil.ASTERISK) > 0)
         {
            fd.showDescriptiveText = true;
         }
         else
         {
            fd.showDescriptiveText = false;
         }
         fd.showPlusSign = strFormat.Contains(CommonUtil.ADD);

         return fd;
      }

      /// <summary>
      /// Fills this area's state from a field node and returns the text to show in the cell. A null
      /// node resets every format field to its starting value and returns CommonUtil.NOTHING.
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
            format_exponent = 0;
            format_precision = 2;
            currentFormat = Formats.Default;
            return CommonUtil.NOTHING;
         }

         // Getting the string value and the format required to extract
         // the formatting information.
         string strRealValue =
            XPathHelper.GetInstance().GetAttrValueFromNode(node, CommonUtil.VALUE);
         m_realValue = strRealValue;
         string strFormat =
            XPathHelper.GetInstance().GetAttrValueFromNode(node, CommonUtil.FORMAT);
         m_Format = strFormat;

         FormatDescriptor fd = ParsePreExpFromFormat(m_Format);
         currentFormat = fd.format;
         format_precision = fd.precision;
         format_exponent = fd.exponent;

         if (m_Format.Length == 0
            || m_Format.IndexOf(CommonUtil.ASTERISK) > 0)
         {
            m_ShowDescriptiveText = true;
         }
         else
         {
            m_ShowDescriptiveText = false;
         }


         // Get prefix, postfix and substitution information
         string strSubstitution =
            XPathHelper.GetInstance().GetAttrValueFromNode(node, CommonUtil.SUBSTITUTION);
         m_Substitution = strSubstitution;

         string strPrefix =
            XPathHelper.GetInstance().GetAttrValueFromNode(node, CommonUtil.PREFIX);
         string strPostfix =
            XPathHelper.GetInstance().GetAttrValueFromNode(node, CommonUtil.POSTFIX);

         m_Prefix = strPrefix;
         m_Postfix = strPostfix;

         string strText = null;

         if (strRealValue.Length > 0)
         {
            // The raw value is parsed with the invariant culture. Text that is not a number in
            // that culture makes Double.Parse throw, and nothing in this method catches it.
            double realValue = Double.Parse(strRealValue, System.Globalization.CultureInfo.InvariantCulture);

            if (m_ShowDescriptiveText)
            {
               strText = RequestDelegate.GetInstance().FormatRealField(realValue,
                  m_Prefix, m_Postfix, m_Substitution,
                  m_Format);
            }
            else
            {
               // Descriptive text is off, but a prefix, postfix or substitution exists. m_Format
               // is then replaced with "%*.0f" so those parts are still printed. The replacement
               // stays in m_Format, and PerformSave and CopyFrom work with it afterwards.
               if (m_Prefix != "" || m_Postfix != "" || m_Substitution != "")
               {
                  m_Format = "%*.0f";
                  strText = RequestDelegate.GetInstance().FormatRealField(realValue,
                     m_Prefix, m_Postfix, m_Substitution,
                     m_Format);
               }
               else
               {
                  strText = RequestDelegate.GetInstance().FormatRealField(realValue,
                     null, null, null,
                     m_Format);

               }
            }

            string browerCulture = Thread.CurrentThread.CurrentCulture.Name;
            strText = strText.ToString(new System.Globalization.CultureInfo(browerCulture));
         }
         else
         {
            // With no number, only descriptive text can be shown. A substitution wins over prefix
            // and postfix; otherwise the two are joined with a space, so prefix "ca." and postfix
            // "kg" give "ca. kg".
            if (m_ShowDescriptiveText)
            {
               if (m_Prefix != "" || m_Postfix != "" || m_Substitution != "")
               {
                  if (m_Substitution != "")
                  {
                     strText = m_Substitution;
                  }
                  else
                  {
                     strText = m_Prefix + " " + m_Postfix;
                  }
               }
               else
               {
                  strText = CommonUtil.NOTHING;
               }
            }
            else
            {
               strText = CommonUtil.NOTHING;
            }
         }

         return strText;
      }

      /// <summary>
      /// This method is called when the value for this real area object is changed.
      /// Since the actual work of saving the data is done in PerformSave method, this
      /// method returns a value to decide if PerformSave needs to be called if edit 
      /// is successful.
      /// </summary>
      public bool PerformEdit()
      {
         if (m_bReadOnly)
         {
            return true;
         }

         // PopulateOptionList may run a client method and sets OnClientCall, which is not read
         // here. Once it has run, false is returned whether it succeeded or not, so only a
         // read-only area returns true.
         bool OnClientCall = false;
         if (!PopulateOptionList(out OnClientCall))
         {
            return false;
         }

         return false;
      }

      /// <summary>
      /// Reads the cell as text, or an empty string when Value2 is null. For a multi-cell range,
      /// Value2 is a 1-based two-dimensional array, and only the top-left element [1, 1] is used.
      /// </summary>
      public string ValueFromRange()
      {
         StringBuilder builder = new StringBuilder();
         if (m_range.Value2 != null)
         {
            if (m_range.Value2.GetType().IsArray)
            {
               object[,] array = (object[,])m_range.Value2;
               object value = array[1, 1];
               builder.Append(value);
            }
            else
            {
               builder.Append(m_range.Value2);
            }
         }
         return builder.ToString();
      }

      /// <summary>
      /// Sends the edited cell value to the datasheet service. Returning true means there is
      /// nothing to undo; returning false means the edit was rejected. A cleared cell on an area
      /// that already holds CommonUtil.NOTHING, or text equal to m_value after trimming (compared
      /// case-sensitively), returns true without posting anything.
      /// </summary>
      public bool PerformSave()
      {
         string strRange = ValueFromRange();
         if (IsHidden(strRange))
         {
            return true;
         }

         string newValue = CheckFormula(strRange);

         if (newValue.Length == 0 && m_value == CommonUtil.NOTHING)
         {
            return true;
         }

         StringBuilder sbReq = new StringBuilder();
         string rvalue = string.Empty;
         string format = string.Empty;
         double dNewValue = 0;

         if (newValue.Length > 0)
         {
            // descFmtChanged records whether the parsed prefix, postfix or substitution differs
            // from the stored ones. Together with parseErr, it decides whether unparseable text is
            // accepted as a descriptive-only edit.
            bool descFmtChanged = false;
            bool parseErr = false;

            string tmpPrefix = string.Empty;
            string tmpPostfix = string.Empty;
            string tmpSubstitution = string.Empty;

            // Only do number unformat if new value is different than original one
            if (String.Compare(newValue.Trim(),
                  m_value.Trim(),
                  false) == 0)
            {
               return true;
            }

            string strTmpFormat = m_Format;

            // UnFormatRealField may rewrite strTmpFormat through ref. Any exception only sets
            // parseErr, so the text can still be accepted if it changed the descriptive parts.
            try
            {
               dNewValue = RequestDelegate.GetInstance().UnFormatRealField(newValue, ref strTmpFormat,
                  out tmpPrefix, out tmpPostfix, out tmpSubstitution);
            }
            catch (Exception)
            {
               // For a real field with invalid format
               parseErr = true;
            }

            if (tmpPrefix == null)
            {
               tmpPrefix = CommonUtil.NOTHING;
            }
            if (String.Compare(tmpPrefix, m_Prefix, false) != 0)
            {
               if (tmpPrefix.Length > 0)
               {
                  m_Prefix = tmpPrefix;
               }
               else
               {
                  m_Prefix = CommonUtil.NOTHING;
               }
               descFmtChanged = true;
            }

            if (tmpPostfix == null)
            {
               tmpPostfix = CommonUtil.NOTHING;
            }
            if (String.Compare(tmpPostfix, m_Postfix, false) != 0)
            {
               if (tmpPostfix.Length > 0)
               {
                  m_Postfix = tmpPostfix;
               }
               else
               {
                  m_Postfix = CommonUtil.NOTHING;
               }
               descFmtChanged = true;
            }

            if (tmpSubstitution == null)
            {
               tmpSubstitution = CommonUtil.NOTHING;
            }
            if (String.Compare(tmpSubstitution, m_Substitution, false) != 0)
            {
               if (tmpSubstitution.Length > 0)
               {
                  m_Substitution = tmpSubstitution;
               }
               else
               {
                  m_Substitution = CommonUtil.NOTHING;
               }
               descFmtChanged = true;
            }
            
            // When the parse returned no descriptive parts at all, the change flag is cleared.
            // Unparseable text is then handled as invalid even if it cleared previously stored
            // parts.
            if (tmpPrefix == CommonUtil.NOTHING
                && tmpPostfix == CommonUtil.NOTHING
                && tmpSubstitution == CommonUtil.NOTHING)
            {
               descFmtChanged = false;
            }

            // The edit is rejected only when the text neither parsed as a number nor changed the
            // descriptive text. The cell is restored to m_value.
            if ((!descFmtChanged) && parseErr)
            {
               MessageBox.Show("Invalid descriptive text!", CommonUtil.PRODUCTNAME, MessageBoxButtons.OK);
               m_range.Value2 = m_value;
               return false;
            }

            // Set the request that will be used to send the real field value and description
            // for processing
            StringBuilder sb = new StringBuilder();
            // With a substitution, the stored m_Format is kept, and the number sent is m_realValue
            // from the last ParseDisplayText rather than anything parsed from the cell. The format
            // fragment is added only when m_Format is non-empty.
            if (m_Substitution != CommonUtil.NOTHING)
            {
               if (m_Format.Length > 0)
               {
                  StringBuilder sb0 = new StringBuilder();
                  sb0.AppendFormat(CommonUtil.FORMAT1, System.Web.HttpUtility.HtmlEncode(m_Format));
                  sb.Append(sb0.ToString());
               }
               StringBuilder sb2 = new StringBuilder();
               sb2.AppendFormat(CommonUtil.SUBSTITUTION1, System.Web.HttpUtility.HtmlEncode(m_Substitution));
               sb.Append(sb2.ToString());
               if (m_realValue.Length > 0)
               {
                  rvalue = m_realValue;
               }
               else
               {
                  rvalue = CommonUtil.NOTHING;
               }
            }
            else
            {
               // Without a substitution, the format returned by UnFormatRealField becomes the
               // stored format. Prefix and postfix fragments are added only when they are not
               // CommonUtil.NOTHING.
               m_Format = strTmpFormat;
               if (m_Prefix != CommonUtil.NOTHING)
               {
                  StringBuilder sb0 = new StringBuilder();
                  sb0.AppendFormat(CommonUtil.PREFIX1, System.Web.HttpUtility.HtmlEncode(m_Prefix));
                  sb.Append(sb0.ToString());
               }
               if (m_Postfix != CommonUtil.NOTHING)
               {
                  StringBuilder sb0 = new StringBuilder();
                  sb0.AppendFormat(CommonUtil.POSTFIX1, System.Web.HttpUtility.HtmlEncode(m_Postfix));
                  sb.Append(sb0.ToString());
               }
               if (m_Format != null)
               {
                  StringBuilder sb0 = new StringBuilder();
                  sb0.AppendFormat(CommonUtil.FORMAT1, System.Web.HttpUtility.HtmlEncode(m_Format));
                  sb.Append(sb0.ToString());
               }
               // The number is written with the invariant culture. A parse error or a NaN result
               // sends CommonUtil.NOTHING instead.
               if (!parseErr)
               {
                  if (Double.IsNaN(dNewValue))
                  {
                     rvalue = CommonUtil.NOTHING;
                  }
                  else
                  {
                     rvalue = (dNewValue.ToString(System.Globalization.CultureInfo.InvariantCulture));
                  }
               }
               else
               {
                  rvalue = CommonUtil.NOTHING;
               }
            }
            
            format = sb.ToString();
         }
         else
         {
            rvalue = CommonUtil.NOTHING;
            format = CommonUtil.NOTHING;
         }

         // Done processing real field value and description
         if (m_iRepeatIndex == CommonUtil.NOREPEATINDEX)
         {
            // The _CL template is used for repeated rows. It takes the repeat index as an extra
            // argument before the format fragment.
            sbReq.AppendFormat(CommonUtil.SETREALFIELD_REQUEST,
               this.m_targetId, this.m_pageId, this.ID, rvalue, format);
         }
         else
         {
            sbReq.AppendFormat(CommonUtil.SETREALFIELD_REQUEST_CL,
               this.m_targetId, this.m_pageId, this.ID, rvalue, this.m_iRepeatIndex.ToString(), format);
         }

         StringBuilder sbResp = new StringBuilder();

         // When the page has a copy-paste base class, a CONFIRMEDCLASS fragment is inserted before
         // every CommonUtil.PAGEID in the request. The post's own result is returned, and its
         // response is not checked.
         if (m_page.CopyPasteBaseClass.Length > 0)
         {
            // Confirm class
            StringBuilder cc = new StringBuilder();
            cc.AppendFormat(CommonUtil.CONFIRMEDCLASS, System.Web.HttpUtility.HtmlEncode(m_page.CopyPasteBaseClass));
            sbReq.Replace(CommonUtil.PAGEID, cc.ToString() + CommonUtil.PAGEID);
            StringBuilder response = new StringBuilder();
            return RequestDelegate.GetInstance().PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN,
                                                CommonUtil.SETREALFIELD_REQUEST_METHOD,
                                                sbReq.ToString(),
                                                response, true);
         }
         else
         {
            // A failed post still returns true, after putting m_value back into the cell if the
            // cell now shows something else.
            if (!(RequestDelegate.GetInstance().PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN,
                                                CommonUtil.SETREALFIELD_REQUEST_METHOD,
                                                sbReq.ToString(),
                                                sbResp, true)))
            {
               string rangeText = ValueFromRange();
               if (!(m_value.Equals(rangeText)))
               {
                  m_range.Value2 = m_value;
               }
               return true;
            }

            // verify the response and extract the required value.
            if (!CheckResponseFromServer(CommonUtil.AZDBDATASHEETSVCS_MAIN,
                                      CommonUtil.SETREALFIELD_REQUEST_METHOD,
                                      sbReq,
                                      sbResp.ToString(),
                                      m_range))
            {
               // CheckResponseFromServer receives the range along with the response; a false
               // result from it is passed on to the caller.
               return false;
            }
         }

         return true;
      }

      /// <summary>
      /// Accepts only a CommonUtil.SHOWREALFIELD node whose FieldId attribute equals this area's
      /// ID; both comparisons ignore case. Any exception while reading the node, such as with a
      /// null node, returns false instead of calling the base.
      /// </summary>
      public override bool SetValue(XPathNavigator node, bool bInit)
      {
         try
         {
            if (!((string.Compare(node.Name, CommonUtil.SHOWREALFIELD, true) == 0) &&
                  (string.Compare(node.GetAttribute("FieldId", ""), ID, true) == 0)))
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
      
      /// <summary>
      /// Applies the property dialog to this area, and does nothing when the area is read-only. A
      /// format and alignment change goes to UpdateFormat. An edited value with descriptive text is
      /// posted to the service, and the post's result and response are not used.
      /// </summary>
      public void SetProperties(PropertyDlgUniformSelection dlg)
      {
         if (!m_bReadOnly)
         {
            // Parse modified values from dialog
            StringBuilder sbPrefix = new StringBuilder();
            string strPostfix = null, strSubstitution = null, editValue = null;
            bool dialogEditValueChanged =
               dlg.GetEditValue(ref sbPrefix, ref strPostfix, ref strSubstitution, ref editValue, m_realValue);

            string realFormat = null;
            string precision = "";
            string exponent = "";
            bool showAsterisk = false;
            bool showPlus = false;
            bool dialogFormatPropChanged = false;
            dialogFormatPropChanged =
               dlg.GetRealGroup(ref realFormat, ref precision, ref exponent, ref showAsterisk, ref showPlus);

            // The format is built as PERCENT, then ASTERISK when descriptive text is shown and ADD
            // when a plus sign is shown, then the family part. This is the layout that
            // ParsePreExpFromFormat reads back.
            StringBuilder sbTemp = new StringBuilder();
            sbTemp.Append(CommonUtil.PERCENT);
            if (showAsterisk)
            {
               sbTemp.Append(CommonUtil.ASTERISK);
            }
            if (showPlus)
            {
               sbTemp.Append(CommonUtil.ADD);
            }

            // REALFORMATS indexes 0 to 3 map to the G, F, E and H families. The Scientific entry
            // carries both precision and exponent, and any other value leaves only the flag
            // markers.
            if (realFormat.Equals(CommonUtil.REALFORMATS[0]))
            {
               sbTemp.Append(CommonUtil.G);
            }
            else if (realFormat.Equals(CommonUtil.REALFORMATS[1]))
            {
               sbTemp.Append(CommonUtil.POINT);
               sbTemp.Append(precision);
               sbTemp.Append(CommonUtil.F);
            }
            else if (realFormat.Equals(CommonUtil.REALFORMATS[2]))
            {
               sbTemp.Append(CommonUtil.POINT);
               sbTemp.Append(precision);
               sbTemp.Append(CommonUtil.COMMA);
               sbTemp.Append(exponent);
               sbTemp.Append(CommonUtil.E);
            }
            else if (realFormat.Equals(CommonUtil.REALFORMATS[3]))
            {
               sbTemp.Append(CommonUtil.POINT);
               sbTemp.Append(precision);
               sbTemp.Append(CommonUtil.H);
            }

            StringBuilder sbFormat = new StringBuilder();
            sbFormat.AppendFormat(CommonUtil.FORMAT4, System.Web.HttpUtility.HtmlEncode(sbTemp.ToString()));

            string alignment = null;
            // The non-short-circuit | makes GetAlignment run on every call, so alignment is filled
            // in even when GetRealGroup already reported a change.
            dialogFormatPropChanged =
               (dlg.GetAlignment(ref alignment) | dialogFormatPropChanged);

            if (dialogFormatPropChanged)
            {
               UpdateFormat(
                  ParseAlignment(alignment)
                  + sbFormat.ToString()
                  + String.Format(CommonUtil.VERTICAL_ALIGNMENT, dlg.GetVerticalAlignment())
                  );
            }

            // The non-short-circuit & calls GetApplyDescriptiveTextAndStatus even when the edit
            // value did not change.
            if (dialogEditValueChanged
               & dlg.GetApplyDescriptiveTextAndStatus())
            {
               // Send edited prefix, postfix, and substitution values to the server
               StringBuilder sb = new StringBuilder();
               // The same format text is reused, but wrapped with FORMAT1, the template
               // PerformSave uses for requests, rather than the FORMAT4 given to UpdateFormat.
               sbFormat.Remove(0, sbFormat.Length);
               sbFormat.AppendFormat(CommonUtil.FORMAT1, System.Web.HttpUtility.HtmlEncode(sbTemp.ToString()));
               sb.Append(sbFormat.ToString());

               // A non-empty substitution is sent alone. Otherwise the prefix and postfix are both
               // sent, even if empty.
               if (strSubstitution.Length > 0)
               {
                  StringBuilder sbEdit = new StringBuilder();
                  sbEdit.AppendFormat(CommonUtil.SUBSTITUTION1, System.Web.HttpUtility.HtmlEncode(strSubstitution));
                  sb.Append(sbEdit.ToString());
               }
               else
               {
                  StringBuilder sbEdit = new StringBuilder();
                  sbEdit.AppendFormat(CommonUtil.PREFIX1, System.Web.HttpUtility.HtmlEncode(sbPrefix.ToString()));
                  sb.Append(sbEdit.ToString());
                  StringBuilder sbEdit2 = new StringBuilder();
                  sbEdit2.AppendFormat(CommonUtil.POSTFIX1, System.Web.HttpUtility.HtmlEncode(strPostfix));
                  sb.Append(sbEdit2.ToString());
               }

               StringBuilder sbReq = new StringBuilder();
               if (m_iRepeatIndex == CommonUtil.NOREPEATINDEX)
               {
                  // Every COMMA in the edited value is replaced with POINT before the value goes
                  // into the request.
                  sbReq.AppendFormat(CommonUtil.SETREALFIELD_REQUEST,
                     this.m_targetId, this.m_pageId, this.ID,
                     editValue.Replace(CommonUtil.COMMA, CommonUtil.POINT), sb.ToString());
               }
               else
               {
                  sbReq.AppendFormat(CommonUtil.SETREALFIELD_REQUEST_CL,
                     this.m_targetId, this.m_pageId, this.ID,
                     editValue.Replace(CommonUtil.COMMA, CommonUtil.POINT), this.m_iRepeatIndex.ToString(), sb.ToString());
               }

               StringBuilder sbResp = new StringBuilder();
               RequestDelegate.GetInstance().PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN,
                                                         CommonUtil.SETREALFIELD_REQUEST_METHOD,
                                                         sbReq.ToString(),
                                                         sbResp, true);
            }
         }
      }

      /// <summary>
      /// Class Copy method. ALL clones must implement this method.
      /// </summary>
      public override bool CopyFrom(string sValue, bool bShowErrMessage)
      {
         if (m_bReadOnly)
         {
            return true;
         }

         // Pastes text into the cell by parsing it and formatting it again, so it displays the way
         // a real field would. Empty text with a range clears the cell to CommonUtil.NOTHING. A
         // null range or null text changes nothing and returns true.
         if (RANGE != null && sValue != null && sValue.Length > 0)
         {
            try
            {
               sValue.Trim();
               string prfix = CommonUtil.NOTHING, pstfix = CommonUtil.NOTHING,
                      substitution = CommonUtil.NOTHING, formatted = CommonUtil.NOTHING, updFmt = CommonUtil.NOTHING;
               // updFmt starts as CommonUtil.NOTHING and is filled in by UnFormatRealField through
               // ref. It is not the area's own m_Format.
               double dTmpDbl = RequestDelegate.GetInstance().UnFormatRealField(sValue, ref updFmt,
                  out prfix, out pstfix, out substitution);

               // The first '*' and '+' are removed from the returned format, so FormatRealField
               // gets the format without those two markers.
               if( updFmt.Contains(CommonUtil.ASTERISK) )
                  updFmt = updFmt.Remove(updFmt.IndexOf('*'), 1);
               if( updFmt.Contains(CommonUtil.ADD) )
                  updFmt = updFmt.Remove(updFmt.IndexOf('+'), 1);

               formatted = RequestDelegate.GetInstance().FormatRealField(dTmpDbl, prfix, pstfix, substitution, updFmt);
               m_range.Value2 = formatted;
            }
            catch (Exception)
            {
               // Any failure in parsing or formatting leaves the cell as it was and returns false.
               // A message is shown only when bShowErrMessage is set.
               if (bShowErrMessage)
               {
                  MessageBox.Show(CommonUtil.ERR_PASTE_FAILED_TYPE_NOT_MATCH, CommonUtil.PRODUCTNAME,
                                       MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
               }
               return false;
            }
         }
         else if (RANGE != null && sValue != null)
         {
            m_range.Value2 = CommonUtil.NOTHING;
         }
         return true;
      }

      /// <summary>
      /// Fetches the field's options and, if the response holds an element whose text is
      /// ONCLIENTCALL, runs the named client method. It returns false only when the request fails
      /// or the checked response comes back empty.
      /// </summary>
      private bool PopulateOptionList(out bool OnClientCall)
      {
         bool bRet = false;
         OnClientCall = false;

         // get form property definition to display modal form
         StringBuilder sbReq = new StringBuilder();
         if (m_iRepeatIndex == CommonUtil.NOREPEATINDEX)
         {
            sbReq.AppendFormat(CommonUtil.GETOPTIONS_REQUEST,
               this.m_targetId, this.m_pageId, this.ID);
         }
         else
         {
            sbReq.AppendFormat(CommonUtil.GETOPTIONS_REQUEST_CL,
               this.m_targetId, this.m_pageId, this.ID, this.m_iRepeatIndex.ToString());
         }

         StringBuilder sbResp = new StringBuilder();
         
         // During export or save, the exception-suppressing post is used and
         // CheckResponseFromServer is skipped. The response is then parsed as it arrived.
         if (m_page.ExportOrSaveInProgress)
         {
            if (!RequestDelegate.GetInstance().PostRequestSuppressException(CommonUtil.AZDBDATASHEETSVCS_MAIN,
                                          CommonUtil.GETOPTIONS_REQUEST_METHOD,
                                          sbReq.ToString(),
                                          sbResp, true))
            {
               return bRet;
            }
         }
         else if (!(RequestDelegate.GetInstance().PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN,
                                          CommonUtil.GETOPTIONS_REQUEST_METHOD,
                                          sbReq.ToString(),
                                          sbResp, true)))
         {
            return bRet;
         }

         string requestResponse = sbResp.ToString();
         // A non-empty response that lacks "<XMLMessage" is passed through
         // CheckResponseFromServer. An empty result from that check returns false.
         if (!m_page.ExportOrSaveInProgress &&
               requestResponse.Length > 0 &&
               !requestResponse.Contains("<XMLMessage"))
         {
            requestResponse = CheckResponseFromServer(CommonUtil.AZDBDATASHEETSVCS_MAIN,
                                                      CommonUtil.GETOPTIONS_REQUEST_METHOD,
                                                      sbReq,
                                                      requestResponse);
            if (requestResponse.Length == 0)
            {
               return false;
            }
         }

         // datasheetId stays -1 when the datasheet has no ID. A non-numeric ID makes Int32.Parse
         // throw.
         int datasheetId = -1;
         if (m_page.DATASHEET.ID != null)
         {
            datasheetId = Int32.Parse(m_page.DATASHEET.ID);
         }

         XPathDocument doc = new XPathDocument(new StringReader(requestResponse));
         XPathNavigator nav = doc.CreateNavigator();
         XPathNavigator userSelectOnClientCallNode =
            nav.SelectSingleNode("//*[text()=\"ONCLIENTCALL\"]");

         if (userSelectOnClientCallNode != null)
         {
            // The method is not run during export, save or copy, but OnClientCall is still set to
            // true below.
            if (!m_page.ExportOrSaveInProgress && !CopyInProgress)
            {
               string funcName = string.Empty;
               string objectId = string.Empty;
               // Option nodes are read in document order. The first is skipped, the second gives
               // the object id and the third the function name, and any later ones are ignored.
               XPathNodeIterator it = nav.Select("//Option");
               int ii = 0;
               while (it.MoveNext())
               {
                  ii++;
                  if (ii == 1)
                     continue;
                  if (ii == 2)
                     objectId = it.Current.Value;
                  if (ii == 3)
                     funcName = it.Current.Value;
               }
               // With fewer than two Option nodes, objectId stays empty, and Convert.ToInt32
               // throws on it.
               RequestDelegate.GetInstance().RunMethod(funcName,
                  System.Convert.ToInt32(objectId), false, datasheetId);
               fieldMethodWasInitialized = true;
            }
            OnClientCall = true;
            return true;
         }

         return true;
      }
   }
}
