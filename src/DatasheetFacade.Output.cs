using System;

namespace LorriNor
{
    // Report, print, export, options, dimension set and units.
    internal partial class DatasheetFacade
    {
        public void AddFields() { throw new NotImplementedException(); }
        public void RemoveFields() { throw new NotImplementedException(); }
        public void GenerateReport() { throw new NotImplementedException(); }
        public void Print() { throw new NotImplementedException(); }
        public void CreateCdForPrint() { throw new NotImplementedException(); }
        public void ExportCurrentWorkbook() { throw new NotImplementedException(); }
        public void SetOption() { throw new NotImplementedException(); }
        public string DimensionSet() { throw new NotImplementedException(); }
        public void DimensionUnits() { throw new NotImplementedException(); }
    }
}
