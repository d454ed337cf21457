namespace LorriNor
{
    /// <summary>Bits of a sketch field's State.</summary>
    internal enum SketchState
    {
        /// <summary>
        /// A bit of the numeric State; SketchAreaPicture tests it with a bitwise and.
        /// </summary>
        SketchContentReadOnly = 0x0800
    }
}
