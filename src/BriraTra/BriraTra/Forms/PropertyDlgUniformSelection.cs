using System;
using System.Collections;
using System.Text;
using System.Windows.Forms;

namespace LorriNor
{
    /// <summary>The properties of fields of one kind: format, descriptive texts, alignment and status.</summary>
    internal class PropertyDlgUniformSelection : Form
    {
        internal PropertyDlgUniformSelection(Datasheet datasheet, ArrayList fields)
        {
            throw new NotImplementedException();
        }

        public bool ValueChanged { get; private set; }
        public string NewDateValue { get; private set; }
        public bool GetAlignment(ref string alignment) { throw new NotImplementedException(); }
        public int GetVerticalAlignment() { throw new NotImplementedException(); }
        public bool GetFormat(ref string format) { throw new NotImplementedException(); }
        public bool GetEditValue(ref StringBuilder prefix, ref string postfix, ref string substitution, ref string editValue, string currentValue) { throw new NotImplementedException(); }
        public bool GetRealGroup(ref string format, ref string precision, ref string exponent, ref bool showGroup, ref bool showPlus) { throw new NotImplementedException(); }
        public bool GetIntGroup(ref bool showGroup, ref bool showPlus) { throw new NotImplementedException(); }
        public bool GetApplyDescriptiveTextAndStatus() { throw new NotImplementedException(); }
    }
}
