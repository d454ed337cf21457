using System;
using System.Xml.XPath;

namespace LorriNor
{
    /// <summary>A check box of the template that stands for one bool field.</summary>
    class CheckboxShape
    {
        public CheckboxShape(string targetId, Page page, string id)
        {
        }

        public bool SetValue(XPathNavigator node) { throw new NotImplementedException(); }
        public bool PerformSave(string value) { throw new NotImplementedException(); }
        public void UpdateModifiableColor() { throw new NotImplementedException(); }
    }
}
