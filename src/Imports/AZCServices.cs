/*
 * Declares COM interfaces that the runtime binds to external components by the GUIDs shown:
 * several dialogs with a ShowDialog method taking a workspace object and a parent window handle,
 * claim and unclaim dialogs, a globals object and a task list. Setup goes in through write-only
 * properties and Load or Initialize methods, and results come back through count properties,
 * indexers and get_ methods. Workspace events come out through IAZWorkspaceEvents_Event. Its
 * provider finds the workspace's connection point for the events interface and advises one sink
 * per added handler. The workspace then calls the sink's dispatch methods, and each sink forwards
 * only the calls whose delegate type matches its handler.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace AZCGenericSvcs
{
    /// <summary>
    /// ComImport interfaces without an InterfaceType attribute default to dual, so early-bound
    /// calls go through vtable slots in declaration order. Reordering or inserting members here
    /// shifts every later slot.
    /// </summary>
    [Guid("38000102-A35F-4D89-960A-B075AD91A15F")]
    [ComImport]
    public interface IAZCSelectClassDlg
    {
        /// <summary>
        /// ClassView has only a setter, so .NET code can write it but not read it back; the string
        /// crosses as a BSTR.
        /// </summary>
        [DispId(1610743810)]
        string ClassView
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743810)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(1610743812)]
        int ClassCount
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743812)]
            get;
        }


        /// <summary>
        /// IndexerName makes this indexer visible as a property named Class outside C#, while C#
        /// code still calls it as dlg[i].
        /// </summary>
        [IndexerName("Class")]
        [DispId(1610743813)]
        string this[[In] int iIndex]
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743813)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// Declared as a method marked SpecialName because C# cannot declare a named property that
        /// takes an argument, so C# callers write get_Selection(i).
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(1610743815)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string get_Selection([In] int iIndex);


        /// <summary>
        /// The workspace is marshalled as an IDispatch pointer, so the argument must be a COM
        /// object that supports IDispatch.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610744065)]
        void LoadClassList([In][MarshalAs(UnmanagedType.IDispatch)] object pWorkspace);

        /// <summary>
        /// When lParentHWnd is omitted it is 0; the bool result is marshalled as a VARIANT_BOOL,
        /// the COM interop default.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610744066)]
        bool ShowDialog([In][MarshalAs(UnmanagedType.IDispatch)] object pWorkspace, [In] int lParentHWnd = 0);

        [DispId(1610743817)]
        string ClassesMappedToField
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743817)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

    }


    /// <summary>
    /// All three filter and selection options here are set-only, and selections come back as int
    /// values rather than strings.
    /// </summary>
    [Guid("38000103-A35F-4D89-960A-B075AD91A15F")]
    [ComImport]
    public interface IAZCSelectObjectDlg
    {
        [DispId(1610743810)]
        string FilterClassView
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743810)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(1610743811)]
        string FilterRule
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743811)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(1610743812)]
        bool MultiSelect
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743812)]
            set;
        }

        [DispId(1610743813)]
        int SelectionCount
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743813)]
            get;
        }

        /// <summary>
        /// The COM-visible name of this int indexer is Selection; SelectionCount is read separately
        /// through its own getter.
        /// </summary>
        [IndexerName("Selection")]
        [DispId(1610743814)]
        int this[[In] int iIndex]
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743814)]
            get;
        }


        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610744077)]
        bool ShowDialog([In][MarshalAs(UnmanagedType.IDispatch)] object pWorkspace, [In] int lParentHWnd = 0);
    }


    /// <summary>
    /// Only a string selection indexer and ShowDialog are declared, so nothing can be set on this
    /// dialog before showing it.
    /// </summary>
    [Guid("3800010B-A35F-4D89-960A-B075AD91A15F")]
    [ComImport]
    public interface IAZCSelectUnitSetDlg
    {
        [IndexerName("Selection")]
        [DispId(1610743811)]
        string this[[In] int iIndex]
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743811)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610744071)]
        bool ShowDialog([In][MarshalAs(UnmanagedType.IDispatch)] object pWorkspace, [In] int lParentHWnd = 0);
    }


    /// <summary>
    /// Same shape as the unit-set dialog, but its Selection indexer yields an int instead of a
    /// BSTR.
    /// </summary>
    [Guid("38000111-A35F-4D89-960A-B075AD91A15F")]
    [ComImport]
    public interface IAZCSelectDatasheetDlg
    {
        [IndexerName("Selection")]
        [DispId(1610743811)]
        int this[[In] int iIndex]
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743811)]
            get;
        }

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610744082)]
        bool ShowDialog([In][MarshalAs(UnmanagedType.IDispatch)] object pWorkspace, [In] int lParentHWnd = 0);
    }


    [Guid("38000104-A35F-4D89-960A-B075AD91A15F")]
    [ComImport]
    public interface IAZCSelectCaseDlg
    {
        [IndexerName("Selection")]
        [DispId(1610743811)]
        int this[[In] int iIndex]
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743811)]
            get;
        }

        [DispId(1610743813)]
        int CaseCount
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743813)]
            get;
        }


        /// <summary>
        /// Uses the same SpecialName pattern as get_Selection: an argument-taking getter exposed to
        /// C# as the method get_CaseID(lCase).
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(1610743815)]
        int get_CaseID([In] int lCase);

        /// <summary>
        /// Write-only flag; nothing declared here reads its value back.
        /// </summary>
        [DispId(1610743817)]
        bool RestrictedCases
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743817)]
            set;
        }


        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610744065)]
        bool ShowDialog([In][MarshalAs(UnmanagedType.IDispatch)] object pWorkspace, [In] int lParentHWnd = 0);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610744067)]
        void LoadCaseList([In][MarshalAs(UnmanagedType.IDispatch)] object pWorkspace);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610744068)]
        void AppendContext([In] int lOID);
    }


    /// <summary>
    /// Its members include both a write-only OID and a read-write DocumentOID, plus RunRule and
    /// RunMethod calls that return VARIANT results.
    /// </summary>
    [Guid("38000106-A35F-4D89-960A-B075AD91A15F")]
    [ComImport]
    public interface IAZCSelectKBDlg
    {
        [DispId(1610743809)]
        int OID
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743809)]
            set;
        }

        [DispId(1610743810)]
        int Count
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743810)]
            get;
        }


        /// <summary>
        /// Without IndexerName this indexer takes the default COM-visible name Item.
        /// </summary>
        [DispId(1610743811)]
        string this[[In] int iIndex]
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743811)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }


        [DispId(1610743812)]
        string Selection
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743812)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// The getter and setter share one DispId, as a COM property get and put pair do.
        /// </summary>
        [DispId(1610743815)]
        int DocumentOID
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743815)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743815)]
            [param: In]
            set;
        }


        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610744065)]
        void LoadList([In][MarshalAs(UnmanagedType.IDispatch)] object pWorkspace);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610744066)]
        bool ShowDialog([In][MarshalAs(UnmanagedType.IDispatch)] object pWorkspace, [In] int lParentHWnd = 0);

        /// <summary>
        /// MarshalAs Struct on an object return means a VARIANT, so callers receive a boxed value
        /// of whatever type the component returns and must check it before casting.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610744067)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object RunRule([In][MarshalAs(UnmanagedType.BStr)] string bstrName, [In][MarshalAs(UnmanagedType.IDispatch)] object pWorkspace, [In] int lParentHWnd, [In] bool bInteractiveAllowed);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610744068)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object RunMethod([In][MarshalAs(UnmanagedType.BStr)] string bstrName, [In] int nOID, [In][MarshalAs(UnmanagedType.IDispatch)] object pWorkspace, [In] int lParentHWnd, [In] bool bInteractiveAllowed);
    }


    /// <summary>
    /// ShowDialog here takes only a parent handle, so Initialize is the only declared way to give
    /// this dialog a workspace and OID.
    /// </summary>
    [Guid("3800010F-A35F-4D89-960A-B075AD91A15F")]
    [ComImport]
    public interface IAZCClaimDlg
    {
        [DispId(1610743810)]
        int SelectedOID
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743810)]
            get;
        }

        [DispId(1610743811)]
        bool SelectedClaim
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743811)]
            get;
        }


        /// <summary>
        /// The Optional parameters are VARIANTs; when a C# caller omits one, the compiler passes
        /// Type.Missing, which reaches COM as a missing-parameter VARIANT.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610744065)]
        void Initialize([In][MarshalAs(UnmanagedType.IDispatch)] object pWorkspace, [In] int iOID, [In][Optional][MarshalAs(UnmanagedType.Struct)] object vAttributeName);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610744066)]
        bool ShowDialog([In] int lParentHWnd = 0);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610744067)]
        void ClaimObject([In][MarshalAs(UnmanagedType.IDispatch)] object pWorkspace, [In][Optional][MarshalAs(UnmanagedType.Struct)] object vOID, [In][Optional][MarshalAs(UnmanagedType.Struct)] object vClaimExclusive);
    }


    /// <summary>
    /// Unlike the claim dialog, Initialize here returns a bool, marshalled as a VARIANT_BOOL.
    /// </summary>
    [Guid("38000110-A35F-4D89-960A-B075AD91A15F")]
    [ComImport]
    public interface IAZCUnClaimDlg
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610744065)]
        bool Initialize([In][MarshalAs(UnmanagedType.IDispatch)] object pWorkspace, [In] int iOID);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610744066)]
        bool ShowDialog([In] int lParentHWnd = 0);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610744067)]
        void UnClaimObject([In][MarshalAs(UnmanagedType.IDispatch)] object pWorkspace, [In][Optional][MarshalAs(UnmanagedType.Struct)] object vOID);
    }


}

namespace AZClientTools
{
    /// <summary>
    /// DefaultMember and DispId(0) together make Version the default member, which late-bound
    /// clients get when they read the object without naming a member.
    /// </summary>
    [DefaultMember("Version")]
    [Guid("38000103-66B0-497D-8F84-D7113FBDFDA6")]
    [ComImport]
    public interface IGlobals
    {
        [DispId(0)]
        string Version
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }


        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610744067)]
        void ShowStandardAboutDialog([In] int ParentHWnd = 0);

        /// <summary>
        /// The workspace is passed as an AZWorkspace interface pointer rather than as IDispatch,
        /// unlike the dialog interfaces above.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610744068)]
        bool ShowLogonDialog([In][MarshalAs(UnmanagedType.Interface)] AZWorkspace Workspace, [In] int ParentHWnd = 0);

        /// <summary>
        /// Description is required, Headline and Title may be omitted as missing VARIANTs, and
        /// ParentHWnd defaults to 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610744069)]
        void ShowErrorDialog([In][MarshalAs(UnmanagedType.BStr)] string Description, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Headline, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Title, [In] int ParentHWnd = 0);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610744084)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetWorkspaceMoniker([In][MarshalAs(UnmanagedType.Interface)] AZWorkspace pWSpace);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610744085)]
        void ConnectWorkspaceUsingMoniker([In][MarshalAs(UnmanagedType.Interface)] AZWorkspace pWSpace, [In][MarshalAs(UnmanagedType.BStr)] string strMoniker);
    }

    /// <summary>
    /// Each delegate's parameters mirror the matching IAZWorkspaceEvents method, so a sink can pass
    /// the arguments through unchanged.
    /// </summary>
    public delegate void IAZWorkspaceEvents_OnWarningMessageEventHandler([In][MarshalAs(UnmanagedType.BStr)] string pMessage);

    public delegate void IAZWorkspaceEvents_OnErrorMessageEventHandler([In][MarshalAs(UnmanagedType.BStr)] string pMessage);

    public delegate void IAZWorkspaceEvents_OnDSUpdateEventEventHandler([In][MarshalAs(UnmanagedType.BStr)] string pHeader, [In][MarshalAs(UnmanagedType.BStr)] string pBody);

    public delegate void IAZWorkspaceEvents_OnKBDialogRequestEventHandler([MarshalAs(UnmanagedType.IDispatch)] object pKBDialogRequest);

    /// <summary>
    /// ComEventInterface ties these .NET events to the source dispinterface and to the provider
    /// class that implements add and remove.
    /// </summary>
    [ComEventInterface(typeof(IAZWorkspaceEvents), typeof(IAZWorkspaceEvents_EventProvider))]
    public interface IAZWorkspaceEvents_Event
    {
        event IAZWorkspaceEvents_OnWarningMessageEventHandler OnWarningMessage;

        event IAZWorkspaceEvents_OnErrorMessageEventHandler OnErrorMessage;

        event IAZWorkspaceEvents_OnDSUpdateEventEventHandler OnDSUpdateEvent;

        event IAZWorkspaceEvents_OnKBDialogRequestEventHandler OnKBDialogRequest;
    }

    /// <summary>
    /// As a pure dispinterface, the workspace reaches sinks only through IDispatch::Invoke by
    /// DispId, so the ids 4, 5, 7 and 8 must match the source's, while method order does not
    /// matter.
    /// </summary>
    [Guid("38000107-66B0-497D-8F84-D7113FBDFDA6")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComImport]
    public interface IAZWorkspaceEvents
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(4)]
        void OnWarningMessage([In][MarshalAs(UnmanagedType.BStr)] string pMessage);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(5)]
        void OnErrorMessage([In][MarshalAs(UnmanagedType.BStr)] string pMessage);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(7)]
        void OnDSUpdateEvent([In][MarshalAs(UnmanagedType.BStr)] string pHeader, [In][MarshalAs(UnmanagedType.BStr)] string pBody);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(8)]
        void OnKBDialogRequest([MarshalAs(UnmanagedType.IDispatch)] object pKBDialogRequest);
    }

    // hooks the handlers added to IAZWorkspaceEvents_Event to the workspace's connection point, a sink for each handler
    internal sealed class IAZWorkspaceEvents_EventProvider : IAZWorkspaceEvents_Event, IDisposable
    {
        /// <summary>
        /// Set once in the constructor; FindConnectionPoint reports a failed HRESULT as a
        /// COMException, so a provider without a connection point is never built.
        /// </summary>
        private readonly IConnectionPoint m_connectionPoint;
        /// <summary>
        /// Lists every sink currently advised and also serves as the lock object, so Advise,
        /// Unadvise and Dispose never run at the same time on one provider.
        /// </summary>
        private readonly System.Collections.ArrayList m_sinks = new System.Collections.ArrayList();

        /// <summary>
        /// The cast throws InvalidCastException if source does not implement
        /// IConnectionPointContainer.
        /// </summary>
        public IAZWorkspaceEvents_EventProvider(object source)
        {
            Guid iid = typeof(IAZWorkspaceEvents).GUID;
            ((IConnectionPointContainer)source).FindConnectionPoint(ref iid, out m_connectionPoint);
        }

        public event IAZWorkspaceEvents_OnWarningMessageEventHandler OnWarningMessage { add { Advise(value); } remove { Unadvise(value); } }

        public event IAZWorkspaceEvents_OnErrorMessageEventHandler OnErrorMessage { add { Advise(value); } remove { Unadvise(value); } }

        public event IAZWorkspaceEvents_OnDSUpdateEventEventHandler OnDSUpdateEvent { add { Advise(value); } remove { Unadvise(value); } }

        public event IAZWorkspaceEvents_OnKBDialogRequestEventHandler OnKBDialogRequest { add { Advise(value); } remove { Unadvise(value); } }

        /// <summary>
        /// Every add builds a fresh sink, so adding the same handler twice advises twice and the
        /// handler runs twice per event.
        /// </summary>
        private void Advise(Delegate handler)
        {
            lock (m_sinks)
            {
                IAZWorkspaceEvents_SinkHelper sink = new IAZWorkspaceEvents_SinkHelper(handler);
                // The out argument writes the cookie straight into the sink's field. Advising
                // before Add means a throwing Advise leaves no entry in m_sinks.
                m_connectionPoint.Advise(sink, out sink.m_dwCookie);
                m_sinks.Add(sink);
            }
        }

        /// <summary>
        /// Delegate.Equals is true for the same target and method, so a new delegate instance for
        /// the same method still matches. Only the first match is removed, and a handler that was
        /// never added is ignored.
        /// </summary>
        private void Unadvise(Delegate handler)
        {
            lock (m_sinks)
            {
                foreach (IAZWorkspaceEvents_SinkHelper sink in m_sinks)
                {
                    if (sink.m_handler.Equals(handler))
                    {
                        m_connectionPoint.Unadvise(sink.m_dwCookie);
                        // The return right after Remove is needed because continuing the foreach
                        // over a modified ArrayList throws InvalidOperationException. If Unadvise
                        // throws first, the sink stays listed.
                        m_sinks.Remove(sink);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Unadvises every sink and empties the list, but keeps the connection point, so a later
        /// add on this provider advises again.
        /// </summary>
        public void Dispose()
        {
            lock (m_sinks)
            {
                foreach (IAZWorkspaceEvents_SinkHelper sink in m_sinks)
                {
                    m_connectionPoint.Unadvise(sink.m_dwCookie);
                }
                m_sinks.Clear();
            }
        }
    }

    // the workspace's events for one handler
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class IAZWorkspaceEvents_SinkHelper : IAZWorkspaceEvents
    {
        /// <summary>
        /// Public and writable because Advise fills it through an out argument; this cookie is the
        /// only value Unadvise needs to drop the connection.
        /// </summary>
        public int m_dwCookie;
        /// <summary>
        /// Holds the delegate exactly as it was added, which may be any of the four handler types.
        /// </summary>
        public readonly Delegate m_handler;

        internal IAZWorkspaceEvents_SinkHelper(Delegate handler)
        {
            m_handler = handler;
        }

        /// <summary>
        /// The source may call any of the four methods on any sink, so each one casts m_handler to
        /// its own delegate type. For example, a sink made for an error handler gets a warning: the
        /// cast yields null and nothing runs.
        /// </summary>
        public void OnWarningMessage(string pMessage)
        {
            (m_handler as IAZWorkspaceEvents_OnWarningMessageEventHandler)?.Invoke(pMessage);
        }

        public void OnErrorMessage(string pMessage)
        {
            (m_handler as IAZWorkspaceEvents_OnErrorMessageEventHandler)?.Invoke(pMessage);
        }

        public void OnDSUpdateEvent(string pHeader, string pBody)
        {
            (m_handler as IAZWorkspaceEvents_OnDSUpdateEventEventHandler)?.Invoke(pHeader, pBody);
        }

        public void OnKBDialogRequest(object pKBDialogRequest)
        {
            (m_handler as IAZWorkspaceEvents_OnKBDialogRequestEventHandler)?.Invoke(pKBDialogRequest);
        }
    }

}

namespace AZCIGEFrameworkSvcs
{
    [Guid("3800010F-7CAF-422A-A2E2-AA314A11A2A9")]
    [ComImport]
    public interface IAZCTaskList
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610744065)]
        void Initialize([In][MarshalAs(UnmanagedType.IDispatch)] object pWorkspace);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610744066)]
        bool Show([In] int lParentHWnd = 0);
    }

}
