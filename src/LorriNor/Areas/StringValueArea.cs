using System;
using System.Text;
using System.Web;
using System.Xml.XPath;
using Microsoft.Office.Interop.Excel;

namespace LorriNor
{
    /// <summary>A text field; an enumeration field offers the server's options as a drop-down list.</summary>
    class StringValueArea : ValueArea, IArea, ICloneable
    {
        public StringValueArea(string id, Range range, string targetId, Page page, int idx) : base(id, range, targetId, page, idx) { }

        public bool ISENUMERATION { get; private set; }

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

        public string ExportErrors()
        {
            throw new NotImplementedException();
        }

        public void SetProperties(PropertyDlgUniformSelection dlg)
        {
            throw new NotImplementedException();
        }
    }
}
