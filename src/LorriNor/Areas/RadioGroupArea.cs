using System;
using System.Xml.XPath;

namespace LorriNor
{
    /// <summary>A group of option buttons of the template that stand for one field's value.</summary>
    class RadioGroupArea
    {
        public RadioGroupArea(string targetId, Page page, string id, string optionSpec, string linkedSpec)
        {
        }

        public bool SetValue(XPathNavigator node, bool bInit) { throw new NotImplementedException(); }
        public bool PerformSave(string value) { throw new NotImplementedException(); }
        public void UpdateModifiableColor() { throw new NotImplementedException(); }
    }
}
