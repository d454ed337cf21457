/*
 * Fetches the display and format properties of one field from the datasheet service and keeps them
 * as public fields for a properties dialog. The constructor reads the current page, builds a
 * GetFieldProperties message in requestPropertiesData, and passes the parsed reply to
 * parseResponse, so every field is filled before the constructor returns. The PopProperties
 * element of the reply supplies the text attributes, state bits, alignment and a type-specific
 * format. For Real fields with units, the data elements become UnitsPairList, along with the
 * position of the current unit. When the request fails, all fields keep their defaults.
 */
using System;
using System.Text;
using System.Xml.XPath;
using System.Collections;


namespace LorriNor
{
    class FieldPropertyModel
    {

        /// <summary>
        /// The numeric values match the integers read from the VerticalAlignment attribute, and the
        /// cast in parseResponse relies on them, so reordering them changes how responses map.
        /// </summary>
        public enum VerticalAlignmentEnum { Bottom=0, Center=1, Top=2 };

        private Datasheet m_datasheet;
        /// <summary>
        /// The field whose properties are requested; its ID and REPEATINDEX go into the request
        /// message.
        /// </summary>
        public IArea m_field;
        private Page m_curPage;

        public string Type;
        public string ClassName;
        public string AttributeName;
        public string CaseName;
        public string Disciplines;
        public string Documentation;
        public string Alignment;
        public VerticalAlignmentEnum VerticalAlignmentIndex;
        public string IssuedValue;
        public string ActualValue;
        /// <summary>
        /// Keeps the raw integer string of a Date field's value, because ActualValue is replaced
        /// with the formatted date.
        /// </summary>
        public string DateValueIntFormat;
        public string ActualUnits;
        /// <summary>
        /// Position in UnitsPairList of the entry whose units equal ActualUnits; it stays 0 when
        /// none matches or the list is not built.
        /// </summary>
        public int ActualSelectedUnitIndex;
        public string Prefix { get; set; }
        public string Postfix { get; set; }
        public string Substitution;
        public string Format;
        public bool ApplyDescriptiveTextAndStatus = true;
        public bool ReadOnly;

        public FormatDescriptor FormatDescriptor;

        /// <summary>
        /// Holds StringPair entries, with v1 from the value attribute and v2 from the units
        /// attribute of each data element; it is built only for Real fields with units and is
        /// otherwise null.
        /// </summary>
        public ArrayList UnitsPairList;
        public FieldPropertyModel(Datasheet ds, IArea field)
        {
            m_datasheet = ds;
            m_field = field;
            // The page is read once here, so later page changes do not affect which page the
            // request names.
            m_curPage = m_datasheet.GetCurrentPage();

            parseResponse(requestPropertiesData());

        }

        // the first parameter is DataSheet, Page, or Field
        // because all of these objects has the same xpath source for datasheet-page-field.
        private XPathNavigator requestPropertiesData()
        {

            XPathNavigator xp = null;
            StringBuilder sb = new StringBuilder();

            // A negative REPEATINDEX leaves out the Index attribute; for example, index 2 adds
            // Index="2" to the request.
            if (m_field.REPEATINDEX >= 0)
            {
                sb.AppendFormat("<XMLMessage TargetId=\"{0}\" Status=\"1\"> <GetFieldProperties PageId=\"{1}\" FieldId=\"{2}\" Index=\"{3}\"/></XMLMessage>",
                m_datasheet.ID, m_curPage.ID, m_field.ID, m_field.REPEATINDEX);
            }
            else
            {
                sb.AppendFormat("<XMLMessage TargetId=\"{0}\" Status=\"1\"> <GetFieldProperties PageId=\"{1}\" FieldId=\"{2}\"/></XMLMessage>",
                m_datasheet.ID, m_curPage.ID, m_field.ID);
            }

            StringBuilder responseSB = new StringBuilder();
            // Returns null when PostRequest reports failure, and parseResponse treats that as no
            // data.
            if (RequestDelegate.GetInstance().PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN, CommonUtil.GETFIELDPROPERTIES_REQUEST_METHOD, sb.ToString(), responseSB, true))
            {
                XPathDocument request = new XPathDocument(new System.IO.StringReader(responseSB.ToString()));
                xp = request.CreateNavigator();
            }

            return xp;
        }

        private void parseResponse(XPathNavigator xp)
        {

            // On a failed request every field keeps its default: strings are null, ReadOnly is
            // false and ApplyDescriptiveTextAndStatus is true.
            if (xp == null){
                return;
            }

            XPathNavigator p = xp.SelectSingleNode("//PopProperties");
            ClassName = p.GetAttribute("Class", "");
            Type = p.GetAttribute("Type", "");
            AttributeName = p.GetAttribute("Attribute", "");
            Documentation = p.GetAttribute("Documentation", "");
            Disciplines = p.GetAttribute("Disciplines", "");
            CaseName = p.GetAttribute("Case", "");
            ActualUnits = p.GetAttribute("Units", "");
            IssuedValue = p.GetAttribute("IssuedValue", "");
            ActualValue = p.GetAttribute("Value", "");
            string state = p.GetAttribute("State", "");
            // Read-only is assumed when State is missing or not an integer. A parsed state clears
            // it unless bit 0x0800 is set; for example, 2049 gives true and 1 gives false.
            ReadOnly = true;
            int nState;
            if (Int32.TryParse(state, out nState))
            {
                ReadOnly = (nState & 0x0800) == 0x0800;
            }

            // Both alignment attributes must hold integers, because Int32.Parse throws otherwise,
            // and Alignment must also be a valid index into CommonUtil.ALIGNS.
            this.Alignment = CommonUtil.ALIGNS[Int32.Parse(p.GetAttribute("Alignment", ""))];
            this.VerticalAlignmentIndex = (VerticalAlignmentEnum)Int32.Parse(p.GetAttribute("VerticalAlignment", ""));

            // Type comparisons are case-sensitive. Only Real and Integer set FormatDescriptor, and
            // types other than these four leave Format null too.
            if (Type.Equals("Real"))
            {
                this.Format = p.GetAttribute("RealFormat", "");
                this.FormatDescriptor = RealValueArea.ParsePreExpFromFormat(this.Format);
            }
            else if (Type.Equals("Integer"))
            {
                this.Format = p.GetAttribute("IntegerFormat", "");
                this.FormatDescriptor = IntegerValueArea.ParseFormat(this.Format);
            }
            else if (Type.Equals("Date"))
            {
                DateValueIntFormat = ActualValue;
                this.Format = p.GetAttribute("DateFormat", "");
                int intValue;
                // Only a value that parses as an integer is formatted; otherwise ActualValue keeps
                // the raw text.
                if (int.TryParse(ActualValue, out intValue))
                {
                    ActualValue = RequestDelegate.GetInstance().FormatDateField(intValue, this.Format);
                }
            }
            else if (Type.Equals("Boolean"))
            {
                this.Format = p.GetAttribute("BoolFormat", "");
            }

            this.Prefix = p.GetAttribute("Prefix", "");
            this.Postfix = p.GetAttribute("Postfix", "");
            this.Substitution = p.GetAttribute("Substitution", "");

            if (ActualUnits.Length > 0 && Type.Equals("Real"))
            {
                UnitsPairList = new ArrayList();
                // The leading // searches the whole response document, not just the PopProperties
                // subtree.
                XPathNodeIterator xpni = p.Select("//" + CommonUtil.DATA);
                int index = 0;
                while (xpni.MoveNext())
                {
                    XPathNavigator xpn = xpni.Current;
                    string v1 = xpn.GetAttribute(CommonUtil.VALUE, "");
                    string v2 = xpn.GetAttribute(CommonUtil.UNITS, "");

                    StringPair sp;
                    sp.v1 = v1;
                    sp.v2 = v2;
                    UnitsPairList.Add(sp);

                    // Each match overwrites the index, so with duplicate units the last one wins;
                    // for example, units m, ft, in with ActualUnits ft gives 1.
                    if (ActualUnits.Equals(v2))
                    {
                        ActualSelectedUnitIndex = index;
                    }
                    index++;
                }
            }

        }

    }


}
