/*
 * Imports a COM interface by GUID. Its read-only properties report the dialog's results, while
 * ShowDialog and CreateHold take a workspace passed as IDispatch.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.Expando;

namespace AZCGenericSvcs
{

	[ComImport,
	 Guid("3800010C-A35F-4D89-960A-B075AD91A15F")]
	public interface IAZCAssocHoldDlg
	{
		/// <summary>
		/// Each DispId must match the COM server's, since late-bound calls are dispatched by these
		/// numbers.
		/// </summary>
		[DispId(1610743810)]
		bool Create
		{
			[MethodImpl(MethodImplOptions.InternalCall), DispId(1610743810)]
			get;
		}

		[DispId(1610743811)]
		string Reason
		{
			[MethodImpl(MethodImplOptions.InternalCall), DispId(1610743811)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		[DispId(1610743812)]
		int Selection
		{
			[MethodImpl(MethodImplOptions.InternalCall), DispId(1610743812)]
			get;
		}

		[DispId(1610743813)]
		string Name
		{
			[MethodImpl(MethodImplOptions.InternalCall), DispId(1610743813)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		[MethodImpl(MethodImplOptions.InternalCall), DispId(1610744065)]
		bool ShowDialog([In, MarshalAs(UnmanagedType.IDispatch)] object pWorkspace, [In] int lParentHWnd = 0);

		/// <summary>
		/// The optional last argument is marshalled as a VARIANT (UnmanagedType.Struct) and may be
		/// omitted.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall), DispId(1610744066)]
		int CreateHold([In, MarshalAs(UnmanagedType.IDispatch)] object pWorkspace, [In, MarshalAs(UnmanagedType.BStr)] string bstrName, [In, MarshalAs(UnmanagedType.BStr)] string bstrReason, [MarshalAs(UnmanagedType.Struct), Optional, In] object bstrClass);
	}
}
