using System;
using System.Collections.Generic;

namespace LorriNor
{
    /// <summary>
    /// Keeps the open datasheets: opens them, undoes a failed open, and replays the server's updates
    /// that could not be applied when they came.
    /// </summary>
    internal class DatasheetDirector
    {
        private readonly List<Datasheet> m_datasheets = new List<Datasheet>();

        public List<Datasheet> DATASHEETS
        {
            get { return m_datasheets; }
        }

        public Datasheet COPIEDDATASHEET { get; set; }

        /// <summary>Closes a datasheet's workbook without saving; the datasheet closes with it.</summary>
        public void CloseDatasheet(Datasheet datasheet)
        {
            throw new NotImplementedException();
        }

        /// <summary>An update the server pushes for an open datasheet.</summary>
        public void OnDSUpdateEvent(string header, string body)
        {
            throw new NotImplementedException();
        }

        public void RecyclingIfOpenFailed(Datasheet datasheet)
        {
            throw new NotImplementedException();
        }

        public void ProcessUnhandledMessage()
        {
            throw new NotImplementedException();
        }

        public int getHWND()
        {
            return DatasheetFacade.GetInstance().Application.Hwnd;
        }
    }
}
