/*
 * The add-in's entry points for COM callers that reach it through COMAddIn.Object. Because the
 * interface is dual, callers can use late binding through IDispatch as well as the vtable. The
 * fixed Guid and the member order define that vtable, so reordering or changing signatures breaks
 * early-bound callers.
 */
using System;
using System.Runtime.InteropServices;

namespace LorriNor
{
    /// <summary>
    /// The add-in's calls for other programs (VBA behind the templates' controls, the Annotation Editor),
    /// reached through COMAddIn.Object.
    /// </summary>
    [ComVisible(true), Guid("38000302-ED56-4EAF-BEE3-9E5492A2B73A"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IAddInUtilities
    {
        void OpenWorksheet(int oid, string workspaceMoniker, int status, int action);
        void LoadWorksheet(int oid, int status);
        void CompareDatasheets(string workspaceMoniker, int doc1Oid, int doc1Status, int doc2Oid, int doc2Status);
        void UpdateRadioGroup(string strDatasheetID, string strGroupID, string strGroupValue);
        void UpdateCheckBox(string strDatasheetID, string strFieldID, string strCheckValue);
        void UpdateQualifierRadioGroup(string strDatasheetID, string strGroupID, string strGroupValue);
        string getWorkspaceMoniker();
        /// <summary>
        /// COM interop marshals the int arrays in this interface as SAFEARRAYs by default.
        /// </summary>
        void OpenDatasheets(int[] oids, string workspaceMoniker, int status);
        void SaveDataheets(int[] oids, string workspaceMoniker, int status, string pathToSaveTo);
        void PrintDatasheets(int[] oids, string workspaceMoniker, int status);
        string SaveDataheet(int oid, string workspaceMoniker, int status, string pathToSaveTo);
        void OpenWorksheetByWorkspaceType(string docType, string workspaceMoniker);
    }
}
