using System;
using System.Collections.Generic;
using System.Xml.XPath;
using Microsoft.Office.Interop.Excel;

namespace LorriNor
{
    /// <summary>A qualifier: one of several values, chosen by option buttons or by striking out the others.</summary>
    class QualifierArea
    {
        public QualifierArea(string targetId, string id, Page page) : this(targetId, id, page, null)
        {
        }

        public QualifierArea(string targetId, string id, Page page, SortedDictionary<string, Range> strikeCells)
        {
        }

        public bool ISRADIOBUTTON { get; set; }
        public bool SetValue(XPathNavigator node, bool bInit) { throw new NotImplementedException(); }
        public bool PerformSave(string value) { throw new NotImplementedException(); }
    }
}
