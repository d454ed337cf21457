using System;

namespace LorriNor
{
    partial class Page
    {
        /// <summary>Builds the page's areas the first time the page is shown; false when it cannot.</summary>
        public bool GenerateAreas()
        {
            throw new NotImplementedException();
        }

        /// <summary>Listens again to the sheet's changes once every caller that stopped listening is done.</summary>
        public void RegisterValueChangeEvent()
        {
            throw new NotImplementedException();
        }

        /// <summary>Stops listening to the sheet's changes; calls nest.</summary>
        public void UnregisterValueChangeEvent()
        {
            throw new NotImplementedException();
        }

        private void AddExtraRow(int nIndex, int nNum, int nRepeatCount)
        {
            throw new NotImplementedException();
        }

        private void AddExtraColumn(int nIndex, int nNum, int nRepeatCount)
        {
            throw new NotImplementedException();
        }

        private void RemoveRow(int nIndex, int nNum)
        {
            throw new NotImplementedException();
        }

        private void RemoveColumn(int nIndex, int nNum)
        {
            throw new NotImplementedException();
        }
    }
}
