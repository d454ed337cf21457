using System;

namespace LorriNor
{
    // Copy and paste of values, the keyboard shortcuts, annotations and markups, sketches.
    internal partial class DatasheetFacade
    {
        public void KBCopyValueEventHandler() { throw new NotImplementedException(); }
        public void KBPasteValueEventHandler() { throw new NotImplementedException(); }
        public void ClearPasteCache() { throw new NotImplementedException(); }
        public void UnhookKeyboard() { throw new NotImplementedException(); }
        public void SaveChangesOfOLEObjectToWorkspace() { throw new NotImplementedException(); }
        public void Annotate() { throw new NotImplementedException(); }
        public void Markup() { throw new NotImplementedException(); }
    }
}
