using System;
using System.Collections;
using System.Windows.Forms;

namespace LorriNor
{
    /// <summary>The alignment of the selected fields.</summary>
    internal class FormatFieldDlg : Form
    {
        public FormatFieldDlg(ArrayList fields)
        {
            throw new NotImplementedException();
        }

        public void getAlignment(out int nAlignment) { throw new NotImplementedException(); }
    }
}
