namespace LorriNor
{
    /// <summary>
    /// Class for Data modification
    /// </summary>
    internal class DummyData
    {
        public string[] dummy;
        public DummyData()
        {
            // Always eight slots, each null until a caller assigns it.
            dummy = new string[8];
        }
    }
}
