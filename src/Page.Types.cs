/*
 * Declares two nested types of Page: an enum of field message tags numbered consecutively from
 * one, and a struct of boolean flags, one per menu button.
 */
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Core;
using System;
using System.Windows.Forms;
using ExcelBandage;

namespace LorriNor
{
    internal partial class Page : IDisposable
    {
        #region Protected types
        enum FieldMessageTags
        {
            /// <summary>
            /// Starting at 1 means a default enum value of 0 matches no tag; the rest count up, so
            /// Qualifier is 12.
            /// </summary>
            String = 1,
            Real,
            Integer,
            Revision,
            Unit,
            Radio,
            Bool,
            CheckBox,
            Date,
            Sketch,
            Annotation,
            Qualifier
        }

        /// <summary>
        /// Being a struct, a default value has every flag false.
        /// </summary>
        struct MenuButtons
        {
            public bool Pack;
            public bool Sort;
            public bool Filter;
            public bool Overspill;
            public bool ObjectDelete;
            public bool ObjectHide;
            public bool ObjectShow;
            public bool FieldProperties;
            public bool FieldStatus;
            public bool FieldMethod;
            public bool FieldHide;
            public bool FieldShow;
            public bool FieldCopy;
        } ;
        #endregion
    } // class
} // namespace
