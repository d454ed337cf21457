/*
 * Reads and writes OLE structured storage (compound) files directly through ole32, so embedded
 * objects can be saved or extracted. Save activates an Excel OLE object's server when needed, gets
 * its IPersistStorage and has OleSave write into a new docfile. SaveWorkbenchCompatible writes
 * that docfile again behind a CArchivePrefix header. ExtractFileFromStorage goes the other way: it
 * reads the storage's class id, turns it into a ProgID to choose an output name, and writes the
 * first recognised content stream to that file. COM references obtained along the way are handed
 * to ExcelBandageBase.Release once the method is done with them.
 */
using ExcelBandage;
using Microsoft.Office.Interop.Excel;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Serialization;
using LorriNor;
using IStream = System.Runtime.InteropServices.ComTypes.IStream;

namespace LorriNor
{
	#region OLE support

	/// <summary>
	/// Do OLE structured storage here to avoid requiring Word PIA 
	/// </summary>
	internal class StructuredStorageFile
	{
		/// <summary>
		/// Interface id of IPersistStorage; it is the same value as the Guid attribute on the
		/// IPersistStorage interface declared below.
		/// </summary>
		Guid IID_IPersistStorage = new Guid("{0000010A-0000-0000-C000-000000000046}");

		/// <summary>
		/// Standard Windows clipboard format numbers, used as the out type of ReadFmtUserTypeStg.
		/// </summary>
		internal enum CLIPFORMAT
		{
			CF_TEXT = 1,
			CF_BITMAP = 2,
			CF_METAFILEPICT = 3,
			CF_SYLK = 4,
			CF_DIF = 5,
			CF_TIFF = 6,
			CF_OEMTEXT = 7,
			CF_DIB = 8,
			CF_PALETTE = 9,
			CF_PENDATA = 10,
			CF_RIFF = 11,
			CF_WAVE = 12,
			CF_UNICODETEXT = 13,
			CF_ENHMETAFILE = 14,
			CF_HDROP = 15,
			CF_LOCALE = 16,
			CF_MAX = 17,
			CF_OWNERDISPLAY = 0x80,

			CF_DSPTEXT = 0x81,
			CF_DSPBITMAP = 0x82,
			CF_DSPMETAFILEPICT = 0x83,
			CF_DSPENHMETAFILE = 0x8E
		}

		public enum STGTY
		{
			STORAGE = 1,
			STREAM = 2,
			LOCKBYTES = 3,
			PROPERTY = 4
		}

		/// <summary>
		/// Indexed by STGTY value minus one, so the order must follow the enum: 1 is STORAGE, 4 is
		/// PROPERTY.
		/// </summary>
		static string[] sSTGTY = new string[] { "STORAGE", "STREAM", "LOCKBYTES", "PROPERTY" };

		/// <summary>
		/// Flags used to open or create streams and storages.
		/// </summary>
		[Flags]
		public enum STGM
		{
			/// <summary>
			/// DIRECT, READ and FAILIFTHERE are all zero, so OR-ing them in changes nothing; they
			/// name the default mode when no other bit in their group is set.
			/// </summary>
			DIRECT = 0x00000000,       // Direct IO
			TRANSACTED = 0x00010000,       // Transacted IO
			SIMPLE = 0x08000000,
			READ = 0x00000000,
			WRITE = 0x00000001,
			READWRITE = 0x00000002,
			SHARE_DENY_NONE = 0x00000040,
			SHARE_DENY_READ = 0x00000030,
			SHARE_DENY_WRITE = 0x00000020,
			SHARE_EXCLUSIVE = 0x00000010,
			PRIORITY = 0x00040000,
			DELETEONRELEASE = 0x04000000,
			NOSCRATCH = 0x00100000,
			CREATE = 0x00001000,       // Create a new storage
			CONVERT = 0x00020000,       // Reserved for future use must be 0
			FAILIFTHERE = 0x00000000,	// Opens fails if STGM_CREATE specified and storage already exists
			NOSNAPSHOT = 0x00200000,   // Open without snapshot (RSS)
			DIRECT_SWMR = 0x00400000
		}

		/// <summary>
		/// StgIsStorageFile returns S_OK for a compound file and S_FALSE for any other readable
		/// file; both map to a bool, while any other HRESULT, such as a missing file, is raised as
		/// a COMException.
		/// </summary>
		public static bool IsStorageFile(string filepath)
		{
			int hr = StgIsStorageFile(filepath);
			if (hr != (int)HResult.Ok && hr != (int)HResult.False)
			{
				throw new System.Runtime.InteropServices.COMException("Can't access " + filepath, hr);
			}
			return hr == (int)HResult.Ok;
		}

		/// <summary>
		/// Opens read-write with exclusive sharing, so the call fails while another process holds
		/// the file; every non-S_OK result becomes a COMException instead of a null storage.
		/// </summary>
		static IStorage OpenStorage(string fileName)
		{
			IStorage storage = null;

			int hr = StgOpenStorage
			(
				fileName,
				null,
				STGM.READWRITE | STGM.SHARE_EXCLUSIVE,
				IntPtr.Zero,
				0,
				out storage
			);
			if (hr != (int)HResult.Ok)
			{
				throw new System.Runtime.InteropServices.COMException
				(
					String.Format("Can't open {0} as structured storage", fileName),
					hr
				);
			}
			return storage;
		}

		/// <summary>
		/// Maps a STGTY number to its name, e.g. 2 gives "STREAM"; 0, 5 or negative values give
		/// "*Invalid*".
		/// </summary>
		internal static string getSTGTYName(int i)
		{
			if (i >= 1 && i <= 4) { return sSTGTY[i - 1]; };
			return "*Invalid*";
		}

		static void TestStorage(IStorage iStorage)
		{
			IEnumSTATSTG pEnumSTATSTG;

			iStorage.EnumElements(0, IntPtr.Zero, 0, out pEnumSTATSTG);
			System.Runtime.InteropServices.ComTypes.STATSTG[] rgelt = new System.Runtime.InteropServices.ComTypes.STATSTG[1];
			uint celtFetched;
			do
			{
				pEnumSTATSTG.Next(1, rgelt, out celtFetched);

				if (celtFetched != 0)
				{
					string s = rgelt[0].pwcsName;
				}
			} while (celtFetched > 0);

			ExcelBandageBase.Release(pEnumSTATSTG);
		}

		/// <summary>
		/// Writes the embedded content of an OLE storage file to a sibling file and reports the
		/// object's ProgID. Returns true whenever it finishes without an exception; failures to
		/// open the storage or read its class id surface as exceptions.
		/// </summary>
		internal static bool ExtractFileFromStorage(string inFileName, out string OLEType, out string strFileNameExtracted)
		{
			OLEType = string.Empty;
			strFileNameExtracted = string.Empty;

			IStorage iStorage = OpenStorage(inFileName);

			string sClsidType = null;
			Guid g = new Guid();
			// Declared with PreserveSig = false, so a failure here throws before the try block
			// below is reached.
			ReadClassStg(iStorage, out g);

			// A class id with no registered ProgID is only traced; sClsidType then stays null and
			// is treated as an empty type.
			try
			{
				ProgIDFromCLSID(ref g, out sClsidType);
			}
			catch (COMException cex)
			{
				Trace.WriteLine(cex);
			}

			bool bOfficeVer = false;
			if (sClsidType == null)
			{
				sClsidType = String.Empty;
			}
			else
			{
				// The last dot-separated part is read as a version, e.g. "Word.Document.12" splits
				// to Word, Document, 12, giving u = 12 and an Office match; "Excel.Sheet.8" gives
				// 8 and no match; a single-part name keeps u = 0.
				string[] astrSplit = sClsidType.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
				uint u = 0;
				if (astrSplit.Length > 1)
				{
					UInt32.TryParse(astrSplit[astrSplit.Length - 1], out u);
				}

				bOfficeVer = u >= 12 && (String.Compare(astrSplit[0], "Excel", StringComparison.OrdinalIgnoreCase) == 0 || String.Compare(astrSplit[0], "Word", StringComparison.OrdinalIgnoreCase) == 0 || String.Compare(astrSplit[0], "PowerPoint", StringComparison.OrdinalIgnoreCase) == 0);
			}

			// The output name is the input path plus "_extracted" and an extension chosen by
			// ProgID prefix; the first matching prefix wins, and if none matches the name stays
			// the input path.
			string outFileName = inFileName;
			if (sClsidType.StartsWith(CommonUtil.PROGID_PBRUSH, StringComparison.OrdinalIgnoreCase))
			{
				outFileName = outFileName + "_extracted" + CommonUtil.EXT_DIB;
			}
			else if (sClsidType.StartsWith(CommonUtil.PROGID_DIB, StringComparison.OrdinalIgnoreCase))
			{
				outFileName = outFileName + "_extracted" + CommonUtil.EXT_DIB;
			}
			else if (sClsidType.StartsWith(CommonUtil.PROGID_ACRO_DOCUMENT, StringComparison.OrdinalIgnoreCase))
			{
				outFileName = outFileName + "_extracted" + CommonUtil.EXT_ACRO_DOCUMENT;
			}
			else if (sClsidType.StartsWith(CommonUtil.PROGID_VISIO_DRAWING, StringComparison.OrdinalIgnoreCase))
			{
				outFileName = outFileName + "_extracted" + CommonUtil.EXT_VISIO_DRAWING;
			}
			else if (sClsidType.StartsWith(CommonUtil.PROGID_PACKAGE, StringComparison.OrdinalIgnoreCase))
			{
				outFileName = outFileName + "_extracted" + CommonUtil.EXT_PACKAGE;
			}
			else if (sClsidType.StartsWith(CommonUtil.PROGID_METAFILE_PIC, StringComparison.OrdinalIgnoreCase))
			{
				outFileName = outFileName + "_extracted" + CommonUtil.EXT_METAFILE_PIC;
			}
			else if (sClsidType.StartsWith(CommonUtil.PROGID_AUTOCAD_DRAWING, StringComparison.OrdinalIgnoreCase))
			{
				outFileName = outFileName + "_extracted" + CommonUtil.EXT_AUTOCAD_DRAWING;
			}
			else if (bOfficeVer)
			{
				// Office 2007-and-later Word objects get a .docx extension; Excel and PowerPoint
				// ones get no extension.
				if (sClsidType.StartsWith("Word"))
				{
					outFileName += "_extracted.docx";
				}
				else
				{
					outFileName += "_extracted";
				}
			}

			OLEType = sClsidType;
			IEnumSTATSTG pEnumSTATSTG;
			// Enumerates the root storage's elements one at a time and stops after the first
			// stream it can extract.
			iStorage.EnumElements(0, IntPtr.Zero, 0, out pEnumSTATSTG);
			System.Runtime.InteropServices.ComTypes.STATSTG[] rgelt = new System.Runtime.InteropServices.ComTypes.STATSTG[1];
			uint celtFetched;
			do
			{
				pEnumSTATSTG.Next(1, rgelt, out celtFetched);

				if (celtFetched != 0)
				{
					int iStartPoint = -1;
					// iStartPoint 0 means the stream is copied whole; 4 means it begins with a
					// four-byte length; -1 means the element is skipped. A Package stream counts
					// only for Office 2007-and-later objects.
					if (String.Compare(rgelt[0].pwcsName, "CONTENTS", StringComparison.OrdinalIgnoreCase) == 0)
					{
						iStartPoint = 0;
					}
					else if (rgelt[0].pwcsName == "\x0001Ole10Native")
					{
						iStartPoint = 4;
					}
					else if (bOfficeVer && String.Compare(rgelt[0].pwcsName, "Package", StringComparison.OrdinalIgnoreCase) == 0)
					{
						iStartPoint = 0;
					}
					if (iStartPoint != -1)
					{
						IStream pStream = null;
						// The stream size from the enumeration sizes the buffer, so the whole
						// stream fits in pv.
						iStorage.OpenStream(rgelt[0].pwcsName, IntPtr.Zero, STGM.READWRITE | STGM.SHARE_EXCLUSIVE, 0, out pStream);
						byte[] pv = new byte[(int)rgelt[0].cbSize];
						IntPtr pcbRead = IntPtr.Zero;
						int iBytesToRead = (int)rgelt[0].cbSize;
						// The four-byte header is read into pv[0..3] and decoded little-endian,
						// e.g. bytes 10 00 00 00 give 16. A length that is negative after the int
						// cast, or larger than the stream, falls back to the full stream size.
						if (iStartPoint > 0 && pv.Length >= iStartPoint)
						{
							pStream.Read(pv, iStartPoint, pcbRead);
							iBytesToRead = (int)((((UInt32)pv[0])) | (((UInt32)pv[1]) << 8) | (((UInt32)pv[2]) << 16) | (((UInt32)pv[3]) << 24));
							if (iBytesToRead < 0 || iBytesToRead > pv.Length)
							{
								iBytesToRead = pv.Length;
							}
						}
						// Reads from the current stream position, just past the header when one
						// was read, into pv from index 0, overwriting the header bytes.
						pStream.Read(pv, iBytesToRead, pcbRead);
						using (FileStream fs = File.Open(outFileName, FileMode.Create))
						{
							fs.Write(pv, 0, iBytesToRead);
						}
						ExcelBandageBase.Release(pStream);
						// Only the first matching stream is written out.
						break;
					}
				}
			} while (celtFetched > 0);

			// When the chosen name ends in .vsd, the whole input file is copied to that path.
			if (outFileName.EndsWith(".vsd"))
			{
				File.Copy(inFileName, outFileName);
			}

			ExcelBandageBase.Release(pEnumSTATSTG);
			ExcelBandageBase.Release(iStorage);
			strFileNameExtracted = outFileName;
			return true;
		}

		/// <summary>
		/// Serialises an Excel-hosted OLE object into a new compound file at filename. The server
		/// is activated first for non-Excel objects, so their Object property can be reached.
		/// </summary>
		internal static void Save(string filename, OLEObject oleObject)
		{
			string strProgID = oleObject.progID;

			// Paint objects are refused outright with a message to the user.
			if (strProgID == "Paint.Picture")
			{
				throw new STSException("Object cannot be saved to sketch field.  Embed in Word document attached to sketch field.");
			}

			// Word, Visio and Acrobat objects get the primary verb; other non-Excel objects get
			// the open verb.
			if (strProgID.Contains("Excel") == false)
			{
				if (
					strProgID.StartsWith(CommonUtil.PROGID_WORD_DOCUMENT, StringComparison.OrdinalIgnoreCase) ||
					strProgID.StartsWith(CommonUtil.PROGID_VISIO_DRAWING, StringComparison.OrdinalIgnoreCase) ||
					strProgID.StartsWith(CommonUtil.PROGID_ACRO_DOCUMENT, StringComparison.OrdinalIgnoreCase)
					)
				{
					((_OLEObject)oleObject).Verb(XlOLEVerb.xlVerbPrimary);
				}
				else
				{
					((_OLEObject)oleObject).Verb(XlOLEVerb.xlVerbOpen);
				}
			}

			// The runtime callable wrapper is unwrapped so the underlying COM object can be cast
			// to IPersistStorage; objects without that interface cannot be saved.
			object iUnk = ExcelBandageBase.Unwrap(oleObject.Object);
			IPersistStorage iPersistStorage = iUnk as IPersistStorage;

			if (iPersistStorage == null)
			{
				throw new STSException(String.Format("Cannot serialize \"{0}\"", oleObject.progID));
			}

			IStorage iStorage = null;
			// STGM.CREATE replaces any existing file at filename.
			int iHR = StgCreateDocfile(filename, STGM.READWRITE | STGM.SHARE_EXCLUSIVE | STGM.CREATE, 0, out iStorage);
			if (iHR != (int)HResult.Ok)
			{
				throw new System.Runtime.InteropServices.COMException(String.Format("Can't create {0} as structured storage", filename), iHR);
			}

			// The HRESULT is checked only after the releases below, so the COM references are let
			// go even when saving fails.
			iHR = StructuredStorageFile.OleSave(iPersistStorage, iStorage, false);

			// After OleSave, the OLE protocol requires SaveCompleted so the object leaves its
			// no-write state; null tells it to keep its current storage.
			iPersistStorage.SaveCompleted(null);

			// Each release sits in its own try, so a failure releasing one reference does not skip
			// the others.
			try
			{
				if (iUnk != null)
				{
					ExcelBandageBase.Release(iUnk);
					iUnk = null;
				}
			}
			catch (Exception) { }
			try
			{
				if (iStorage != null)
				{
					ExcelBandageBase.Release(iStorage);
					iStorage = null;
				}
			}
			catch (Exception) { }
			try
			{
				if (iPersistStorage != null)
				{
					ExcelBandageBase.Release(iPersistStorage);
					iPersistStorage = null;
				}
			}
			catch (Exception) { }
			if (iHR != (int)HResult.Ok)
			{
				throw new System.Runtime.InteropServices.COMException(String.Format("Can't save {0} to {1}", strProgID, filename), iHR);
			}
		}

		/// <summary>
		/// Writes outFileName as a CArchivePrefix built from the body length, followed by the
		/// unchanged bytes of inFilename.
		/// </summary>
		static void PrependCArchivePrefix(string inFilename, string outFileName)
		{
			byte[] BodyBytes = File.ReadAllBytes(inFilename);

			CArchivePrefix pre = new CArchivePrefix((uint)BodyBytes.Length);
			FileStream fsOut = File.Open(outFileName, FileMode.Create);

			byte[] preBytes = pre.GetBytes();

			fsOut.Write(preBytes, 0, preBytes.Length);
			fsOut.Write(BodyBytes, 0, BodyBytes.Length);
			fsOut.Close();
		}

		/// <summary>
		/// Saves to a temporary "_sts" file next to fileName, prefixes it into fileName, then
		/// deletes the temporary file; the prefix needs the finished docfile's length, hence the
		/// two steps.
		/// </summary>
		internal static void SaveWorkbenchCompatible(string fileName, OLEObject oleObject)
		{
			string tempFilePath = fileName + "_sts";
			Save(tempFilePath, oleObject);

			PrependCArchivePrefix(tempFilePath, fileName);
			File.Delete(tempFilePath);
		}

		#region StgOpenStorage

		/// <summary>
		/// Native ole32 entry points. Those that return int hand back a raw HRESULT the caller must
		/// check; those declared with PreserveSig = false return void and throw on failure instead.
		/// </summary>
		[DllImport("ole32.dll")]
		private static extern int StgIsStorageFile([MarshalAs(UnmanagedType.LPWStr)] string pwcsName);

		[DllImport("ole32.dll")]
		static extern int StgOpenStorage
		(
			[MarshalAs(UnmanagedType.LPWStr)] string pwcsName,
			IStorage pstgPriority,
			STGM grfMode,
			IntPtr snbExclude,
			uint reserved,
			out IStorage ppstgOpen
		);

		[DllImport("ole32.dll")]
		static extern int StgCreateDocfile([MarshalAs(UnmanagedType.LPWStr)] string pwcsName,
			STGM grfMode, uint reserved,
			out IStorage ppstgOpen);

		#endregion

		#region OLE code

		[DllImport("ole32.dll")]
		static extern int OleLoadFromStream(System.Runtime.InteropServices.ComTypes.IStream pStm,
				   [In]
				   ref Guid riid,
				   [MarshalAs(UnmanagedType.IUnknown)]
				   out object ppvObj);

		[DllImport("ole32.dll")]
		static extern int OleLoad(IStorage pStg,
				 [In]
				 ref Guid riid, IOleClientSite pClientSite,
				 [MarshalAs(UnmanagedType.IUnknown)]
				 out object ppvObj);

		/// <summary>
		/// Reads the clipboard format and user type name stored in a storage; throws on failure.
		/// </summary>
		[DllImport("ole32.dll", ExactSpelling = true, CharSet = CharSet.Unicode, PreserveSig = false)]
		static extern void ReadFmtUserTypeStg(IStorage pStg, out CLIPFORMAT pcf, 
			[MarshalAs(UnmanagedType.LPWStr)]
				out string lplpszUserType);

		[DllImport("ole32.dll")]
		static extern int OleSave(IPersistStorage pPS, IStorage pStg, bool fSameAsLoad); // return value is HRESULT

		/// <summary>
		/// Reads the CLSID stored in a storage's root.
		/// </summary>
		[DllImport("ole32.dll", ExactSpelling = true, CharSet = CharSet.Unicode, PreserveSig = false)]
		static extern void ReadClassStg(IStorage pstg, out System.Guid pclsid);

		[DllImport("ole32.dll", ExactSpelling = true, CharSet = CharSet.Unicode, PreserveSig = false)]
		static extern void ProgIDFromCLSID([In] ref Guid clsid, 
			[MarshalAs(UnmanagedType.LPWStr)]
			out string lplpszProgID);

		#endregion

		///
		/// Interfaces of storage / streams
		///
		[ComImport, Guid("0000000d-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IEnumSTATSTG
		{
			// The user needs to allocate an STATSTG array whose size is celt.
			[PreserveSig]
			uint Next(
				uint celt,
				[MarshalAs(UnmanagedType.LPArray), Out] System.Runtime.InteropServices.ComTypes.STATSTG[] rgelt,
				out uint pceltFetched);

			/// <summary>
			/// Next is declared with PreserveSig, so it returns its HRESULT; callers here loop
			/// until pceltFetched is zero rather than checking that value.
			/// </summary>
			void Skip(uint celt);

			void Reset();

			[return: MarshalAs(UnmanagedType.Interface)]
			IEnumSTATSTG Clone();
		}

		/// <summary>
		/// Members of ComImport interfaces must stay in the native vtable order; reordering or
		/// removing a method here breaks every call after it.
		/// </summary>
		[ComImport, Guid("0000000b-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IStorage
		{
			void CreateStream(
				string pwcsName,
				STGM grfMode,
				uint reserved1,
				uint reserved2,
				out System.Runtime.InteropServices.ComTypes.IStream ppstm);

			/// <summary>
			/// reserved1 and reserved2 must be zero; callers pass IntPtr.Zero and 0.
			/// </summary>
			void OpenStream(
				string pwcsName,
				// void *reserved1, RemSNB *reserved2, DWORD reserved3, IStream **ppstm);
				IntPtr reserved1, 
				STGM grfMode,
				uint reserved2,
				out System.Runtime.InteropServices.ComTypes.IStream ppstm);

			void CreateStorage(
				string pwcsName,
				STGM grfMode,
				uint reserved1,
				uint reserved2,
				out IStorage ppstg);

			void OpenStorage
			(
				string pwcsName,
				IStorage pstgPriority,
				STGM grfMode,
				IntPtr snbExclude,
				uint reserved,
				out IStorage ppstg
			);

			void CopyTo(
				uint ciidExclude,
				Guid rgiidExclude,
				IntPtr snbExclude,
				IStorage pstgDest);

			void MoveElementTo(
				string pwcsName,
				IStorage pstgDest,
				string pwcsNewName,
				uint grfFlags);

			void Commit(uint grfCommitFlags);

			void Revert();

			/// <summary>
			/// All three reserved arguments must be zero.
			/// </summary>
			void EnumElements(
				uint reserved1,
				IntPtr reserved2,
				uint reserved3,
				out IEnumSTATSTG ppenum);

			void DestroyElement(
				string pwcsName);

			void RenameElement(
				string pwcsOldName,
				string pwcsNewName);

			void SetElementTimes(
				string pwcsName,
				System.Runtime.InteropServices.ComTypes.FILETIME pctime,
				System.Runtime.InteropServices.ComTypes.FILETIME patime,
				System.Runtime.InteropServices.ComTypes.FILETIME pmtime);

			void SetClass(
				Guid clsid);

			void SetStateBits(uint grfStateBits, uint grfMask);

			void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, uint grfStatFlag);
		}

		/// <summary>
		/// Declared so OleLoad can take a client site.
		/// </summary>
		[ComImport, Guid("00000118-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IOleClientSite
		{
			void SaveObject();

			void GetMoniker(
				uint dwAssign,
				uint dwWhichMoniker,
				ref object ppmk);

			void GetContainer(
				ref object ppContainer);

			void ShowObject();

			void OnShowWindow(bool fShow);

			void RequestNewObjectLayout();
		}

		/// <summary>
		/// Its Guid matches the IID_IPersistStorage field above. Save uses this interface to detect
		/// objects that can be written to a storage.
		/// </summary>
		[ComImport, Guid("0000010a-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface IPersistStorage
		{
			int GetClassID(out Guid classID);

			/// <summary>
			/// PreserveSig keeps the raw result: S_OK when there are unsaved changes, S_FALSE
			/// otherwise.
			/// </summary>
			[PreserveSig]
			int IsDirty();

			void InitNew(IStorage pStg);

			void Load(IStorage pStg);

			void Save(IStorage pStgSave, bool fSameAsLoad);

			void SaveCompleted(IStorage pStgNew);

			void HandsOffStorage();
		}

	}
	#endregion
}
