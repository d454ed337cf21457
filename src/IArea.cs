using System;
using System.Xml.XPath;
using Microsoft.Office.Interop.Excel;

namespace LorriNor
{
    /// <summary>
    /// A field area of a page: the cells of one field and what it does with them.
    /// </summary>
    internal interface IArea : ICloneable
    {
        string ID { get; }
        string PAGE_ID { get; }
        string ADDRESS { get; }
        Range RANGE { get; set; }
        int ROW { get; set; }
        int COLUMN { get; set; }
        double ROWHEIGHT { get; set; }
        double RANGEHEIGHT { get; set; }
        double COLWIDTH { get; set; }
        double RANGEWIDTH { get; set; }
        int REPEATINDEX { get; set; }
        bool READONLY { get; set; }
        bool SHOWSPECIALMASK { get; }
        /// <summary>
        /// This is not IDisposable.Dispose: a using block will not call it, so owners must call it
        /// themselves.
        /// </summary>
        void dispose();
        string GetFieldId();
        bool CopyFrom(string sValue, bool bShowErrMessage);
        void SetReferenceValueToNull(int nRepeatCount, bool bCheckTextBox);
        void SetRangeDimensions();
        string getPageName();
        void Init(XPathNavigator node, bool bProcessValueAndLabel);
        bool SetValue(XPathNavigator node, bool bInit);
        void ActionSelect();
        void ActionUnSelect();
        bool PerformEdit();
        bool PerformSave();
        string ValueFromRange();
        void UpdateFieldStyle(bool bSelected, bool bOption, bool bWM);
        void CleanBeforeDel();
        void SetProperties(PropertyDlgUniformSelection dlg);
    }

    /// <summary>
    /// A sketch field area: a picture, an attachment or an OLE object in the field's cells.
    /// </summary>
    internal interface ISketchArea : IArea
    {
        void Paste();
        void InsertObject();
        bool DeleteObject();
        /// <summary>
        /// This overload stands beside the parameterless PerformSave inherited from IArea, and an
        /// implementing class must supply both.
        /// </summary>
        bool PerformSave(bool ByUserRequest);
    }
}
