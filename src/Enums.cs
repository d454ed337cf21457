namespace LorriNor
{
    /// <summary>Where FixWorkbook puts a page taken from a template: at the end, or before or after a page.</summary>
    internal enum PageAddOptions
    {
        Append,
        Before,
        After
    }

    /// <summary>What a paste takes its values from: nothing, the add-in's own copied fields, or the clipboard's text.</summary>
    internal enum xldsePasteSource
    {
        /// <summary>
        /// 0 means no paste takes place.
        /// </summary>
        xldsePasteSource_No = 0,
        xldsePasteSource_Internal,
        xldsePasteSource_External
    }

    /// <summary>Page.RepeatDirection of a continuous list: none, rows (down) or columns (across).</summary>
    internal static class RepeatDirectionValues
    {
        /// <summary>
        /// -1 marks a page that does not repeat; only 0 and 1 give a direction.
        /// </summary>
        public const int RepeatIgnore = -1;
        public const int Down = 0;
        public const int Across = 1;
    }

    /// <summary>Bits of a field's State: 256 marks a value changed since the last issue.</summary>
    internal enum DatasheetCellStyle
    {
        /// <summary>
        /// Test with State &amp; 0x0100; the other bits of State carry other flags, such as 0x0800,
        /// which FieldPropertyModel reads as read-only.
        /// </summary>
        STYLE_CELL_MODIFIED_MASK = 0x0100
    }
}
