using System;
using System.Windows.Forms;

namespace LorriNor.DatasheetPrinter
{
    /// <summary>Asks for the print options before the printable workbook is made.</summary>
    class PrePrintDialog : Form
    {
        public static PrePrintOptions GetPrePrintOptions(int totalPages)
        {
            throw new NotImplementedException();
        }
    }
}
