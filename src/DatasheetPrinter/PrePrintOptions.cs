namespace LorriNor.DatasheetPrinter
{
    /// <summary>What the user chose before printing: colours, margins in inches, orientation and the pages.</summary>
    class PrePrintOptions
    {
        public bool BlackAndWhite;
        /// <summary>
        /// Margins are in inches; the dialog accepts 0 to 5.
        /// </summary>
        public double TopMargin = 0.75;
        public double BottomMargin = 0.75;
        public double LeftMargin = 0.7;
        public double RightMargin = 0.7;
        public bool OverrideOrientation;
        /// <summary>
        /// True means portrait, as set from the Portrait button.
        /// </summary>
        public bool UserSelectedOrientation = true;
        public int StartPage = 1;
        public int EndPage = 1;
    }
}
