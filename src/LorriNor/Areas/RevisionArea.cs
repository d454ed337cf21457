using System;
using System.Xml.XPath;
using Microsoft.Office.Interop.Excel;

namespace LorriNor
{
    /// <summary>A revision field: shows the datasheet's revision and cannot be edited.</summary>
    class RevisionArea : ValueArea, IArea, ICloneable
    {
        private readonly string m_fieldName;

        public RevisionArea(string fieldName, string id, Range range, string targetId, Page page, int idx) : base(id, range, targetId, page, idx)
        {
            m_fieldName = fieldName;
        }

        public override string ParseDisplayText(XPathNavigator node)
        {
            throw new NotImplementedException();
        }

        public string ValueFromRange()
        {
            throw new NotImplementedException();
        }

        public bool PerformEdit()
        {
            throw new NotImplementedException();
        }

        public new bool PerformSave()
        {
            throw new NotImplementedException();
        }

        public void SetProperties(PropertyDlgUniformSelection dlg)
        {
        }
    }
}
