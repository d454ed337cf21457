/*
 * Reads the lock, secure and hold state of a set of selected fields and later writes chosen values
 * back to the datasheet service. The constructor posts a GetFieldStatus message listing the
 * selected fields and fills the public status fields from the PopStatus element of the reply. A
 * caller edits those fields between construction and ApplyValues, which sends them in a
 * SetFieldStatus message, either for every listed field or for only the first. Status values are
 * 0, 1 or 2, and 2 is also what a failed read leaves.
 */
using System;
using System.Text;
using System.Xml.XPath;
using System.Collections;


namespace LorriNor
{
    class FieldStatusModel
    {
        Datasheet m_datasheet;

        /// <summary>
        /// The same list is used to build both the read request and the write request, so both name
        /// the same fields.
        /// </summary>
        private ArrayList m_SelectedFields;

        public int m_Locked;
        public int m_Secured;
        public int m_Held;
        /// <summary>
        /// The hold to associate when setting the hold flag. It is never read from the response, so
        /// it stays 0 unless a caller assigns it.
        /// </summary>
        public int m_holdID;
        public string m_strHoldReason;

        public FieldStatusModel(Datasheet ds, ArrayList selectedFields)
        {
            // Set first so the reason is an empty string rather than null, even when the request
            // fails and the constructor returns early.
            this.m_strHoldReason = "";

            this.m_datasheet = ds;
            this.m_SelectedFields = selectedFields;
            String requestStr = formatRequest();
            StringBuilder responseSB = new StringBuilder();
            if (!RequestDelegate.GetInstance().PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN, CommonUtil.GETFIELDSTATUS_REQUEST_METHOD, requestStr, responseSB, true))
            {
                m_Locked = m_Secured = m_Held = 2; // unknown: shown undecided and left as it is
                return;
            }
            XPathDocument request = new XPathDocument(new System.IO.StringReader(responseSB.ToString()));
            XPathNavigator xp = request.CreateNavigator();
            XPathNavigator popStatus = xp.SelectSingleNode("//" + CommonUtil.POPSTATUS);
            // Each status attribute must be an integer, because Int32.Parse throws otherwise.
            m_Locked = Int32.Parse(popStatus.GetAttribute(CommonUtil.LOCK, ""));
            m_Secured = Int32.Parse(popStatus.GetAttribute(CommonUtil.SECURE, ""));
            m_Held = Int32.Parse(popStatus.GetAttribute(CommonUtil.HOLD, ""));
            m_strHoldReason = popStatus.GetAttribute(CommonUtil.HOLDREASON, "");
        }

        private string formatRequest()
        {
            StringBuilder sb = new StringBuilder();
            Page curPage = m_datasheet.GetCurrentPage();
            sb.AppendFormat("<XMLMessage TargetId=\"{0}\" Status=\"1\"> <GetFieldStatus PageId=\"{1}\">",m_datasheet.ID, curPage.ID);
            foreach (Object o in m_SelectedFields)
            {
                // Entries that are not ValueArea objects are skipped without error.
                ValueArea va = (o as ValueArea);
                if (va != null)
                {
                    // Only repeating fields carry an Index; for example, field F1 with repeat
                    // index 3 becomes <FieldId ID="F1" Index="3"/>.
                    if (va.REPEATINDEX == CommonUtil.NOREPEATINDEX)
                    {
                        sb.AppendFormat("<FieldId ID=\"{0}\"/>",va.ID);
                    }
                    else
                    {
                        sb.AppendFormat("<FieldId ID=\"{0}\" Index=\"{1}\"/>",va.ID,va.REPEATINDEX);
                    }
                }
            }
            sb.Append("</GetFieldStatus></XMLMessage>");
            return sb.ToString();
        }

        public void ApplyValues(bool firstOnly)
        {
            Datasheet DS = m_datasheet;
            Page curPage = DS.GetCurrentPage();

            StringBuilder sb = new StringBuilder();

            // 2 (mixed, left undecided) leaves each field's own state as it is
            sb.AppendFormat("<XMLMessage TargetId=\"{0}\" Status=\"1\"> <SetFieldStatus PageId=\"{1}\" IsLocked=\"{2}\" IsHeld=\"{3}\" HoldId=\"{4}\" IsSecured=\"{5}\">",
                DS.ID, curPage.ID, m_Locked, m_Held, m_holdID, m_Secured);

            foreach (ValueArea va in m_SelectedFields)
            {
                if (va != null)
                {
                    if (va.REPEATINDEX == CommonUtil.NOREPEATINDEX)
                    {
                        sb.AppendFormat("<FieldId ID=\"{0}\"/>",va.ID);
                    }
                    else
                    {
                        sb.AppendFormat("<FieldId ID=\"{0}\" Index=\"{1}\"/>",va.ID,va.REPEATINDEX);
                    }
                }
                // With firstOnly the loop stops after the first list entry, so the message names
                // at most that one field.
                if (firstOnly)
                {
                    break;
                }
            }
            sb.Append("</SetFieldStatus></XMLMessage>");

            StringBuilder responseSB = new StringBuilder();
            RequestDelegate.GetInstance().PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN, CommonUtil.SETFIELDSTATUS_REQUEST_METHOD, sb.ToString(),responseSB, true);
        }
    }
}
