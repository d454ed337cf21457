namespace LorriNor
{
    /// <summary>Two strings: a key or name (v1) and its title or unit (v2).</summary>
    internal struct StringPair
    {
        /// <summary>
        /// SortDlg stores a sort's name in v1 and its displayed title in v2.
        /// </summary>
        public string v1;
        public string v2;
    }

    /// <summary>Three strings: an object name, an attribute and its value.</summary>
    internal struct StringTriple
    {
        public string v1;
        public string v2;
        public string v3;
    }
}
