/*
 * Shows a sketch, stored as encoded text in an XML value attribute, as an embedded OLE object or a
 * metafile picture laid over an Excel range, and turns it back into a file when saving. A wrapped
 * SketchArea holds the range, page, state and stored coordinates; most members here just forward
 * to it. SetValue decodes the value into temp files, pulls the content out of structured storage,
 * and inserts it as an embedded workbook, a picture shape or another OLE object. It then sizes
 * that object from the TLX/TLY/BRX/BRY attributes divided by DRatio. PerformSave finds the object
 * again by its position over the range, writes its bounds back multiplied by DRatio, produces a
 * file in FilePath and removes the object from the sheet. m_bMetaData tells the save path whether
 * to look for a picture shape or an OLE object; m_SketchIsDirty and m_UserOverrideSave decide
 * whether an interactive save asks the user first.
 */
using ExcelBandage;
using System;
using System.IO;
using Microsoft.Office.Interop.Excel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;
using System.Windows.Forms;
using System.Xml.XPath;
using System.Runtime.InteropServices;
using static ExcelBandage.ExcelBandageBase;

namespace LorriNor
{
    /// <summary>
    /// Adds the sheet object's lifecycle (load, insert, edit, save, delete) on top of a SketchArea.
    /// Objects are never held between calls: each method finds them again by where they sit
    /// relative to RANGE.
    /// </summary>
    internal class SketchAreaOle : ISketchArea, IArea, ICloneable
    {
        /// <summary>
        /// True only while PerformSave(bool) runs, and reset in its finally block; when set, an
        /// interactive save of a current datasheet goes ahead without asking.
        /// </summary>
        private bool m_UserOverrideSave;
        private bool m_bInit;
        /// <summary>
        /// The wrapped area. Every forwarding property below reads and writes it, so the
        /// coordinates written through iLeft..iBottom end up stored there.
        /// </summary>
        private SketchArea m_sketchArea;
        /// <summary>
        /// True when the loaded sketch was placed as a picture shape rather than an OLE object;
        /// PerformSave uses it to choose FindShape or FindOleObject.
        /// </summary>
        private bool m_bMetaData;
        /// <summary>
        /// Set by PerformSave only when a save actually happens, and by InsertObject; it keeps its
        /// old value when a save is declined.
        /// </summary>
        public string FilePath;

        /// <summary>
        /// The OLE part of the last loaded sketch value. PerformSave treats an empty string as a
        /// blank sketch and saves it without asking.
        /// </summary>
        private string m_strEncodedValue = "";
        /// <summary>
        /// Decoded file kept on disk for a picture shape (or the file written by InsertObject).
        /// PerformSave hands it back unchanged for shapes, and deletes it once a save writes a
        /// different file.
        /// </summary>
        private string m_sOriginalFilepath = CommonUtil.NOTHING;

        /// <summary>
        /// Added 06/21/21 to force saving microsoft excel sketch objects that were modified by user. 
        /// This flag is set on when user clicks anywhere in the sheet sketch. 
        /// This way we force saving as opposed to the old flow that saved sketches that previously inserted
        /// into excel app which is avoiding saving but causes bugs for complex sketches.
        /// </summary>
        private bool m_SketchIsDirty = true;


        /// <summary>
        /// Stores the wrapped area. The properties below go through it with no null check, so it
        /// must be set before any of them is used.
        /// </summary>
        public SketchAreaOle(SketchArea sketchArea)
        {
            m_sketchArea = sketchArea;
        }

        /// <summary>
        /// The target range. FindOleObject, FindShape and CheckSketchPos all measure objects
        /// against its Left, Top, Width and Height in points.
        /// </summary>
        public Range RANGE
        {
            get { return m_sketchArea.RANGE; }
            set { m_sketchArea.RANGE = value; }
        }

        public Page MyPage
        {
            get { return m_sketchArea.MyPage; }
            set { m_sketchArea.MyPage = value; }
        }

        public bool READONLY
        {
            get { return m_sketchArea.READONLY; }
            set { m_sketchArea.READONLY = value; }
        }

        private string State
        {
            get { return m_sketchArea.State; }
            set { m_sketchArea.State = value; }
        }

        private string TargetId
        {
            get { return m_sketchArea.TargetId; }
            set { m_sketchArea.TargetId = value; }
        }

        public string ID
        {
            get { return m_sketchArea.ID; }
        }

        public string PAGE_ID
        {
            get { return m_sketchArea.PAGE_ID; }
        }

        /// <summary>
        /// The four stored bounds are in sketch units, that is, points multiplied by DRatio, as
        /// PerformSave and InsertObject write them.
        /// </summary>
        private int iLeft
        {
            get { return m_sketchArea.Left; }
            set { m_sketchArea.Left = value; }
        }

        private int iTop
        {
            get { return m_sketchArea.Top; }
            set { m_sketchArea.Top = value; }
        }

        private int iRight
        {
            get { return m_sketchArea.Right; }
            set { m_sketchArea.Right = value; }
        }

        private int iBottom
        {
            get { return m_sketchArea.Bottom; }
            set { m_sketchArea.Bottom = value; }
        }

        public int ROW
        {
            get { return m_sketchArea.ROW; }
            set { m_sketchArea.ROW = value; }
        }

        public int COLUMN
        {
            get { return m_sketchArea.COLUMN; }
            set { m_sketchArea.COLUMN = value; }
        }

        public double ROWHEIGHT
        {
            get { return m_sketchArea.ROWHEIGHT; }
            set { m_sketchArea.ROWHEIGHT = value; }
        }

        public double RANGEHEIGHT
        {
            get { return m_sketchArea.RANGEHEIGHT; }
            set { m_sketchArea.RANGEHEIGHT = value; }
        }

        public double COLWIDTH
        {
            get { return m_sketchArea.COLWIDTH; }
            set { m_sketchArea.COLWIDTH = value; }
        }

        public double RANGEWIDTH
        {
            get { return m_sketchArea.RANGEWIDTH; }
            set { m_sketchArea.RANGEWIDTH = value; }
        }

        public string ADDRESS
        {
            get { return m_sketchArea.ADDRESS; }
        }

        public int REPEATINDEX
        {
            get { return m_sketchArea.REPEATINDEX; }
            set { m_sketchArea.REPEATINDEX = value; }
        }

        public bool SHOWSPECIALMASK
        {
            get { return m_sketchArea.SHOWSPECIALMASK; }
        }

        /// <summary>
        /// Scale between stored sketch coordinates and Excel points: SetValue divides by it and
        /// saving multiplies by it. With DRatio 1.5, TLX 300 becomes Left 200 points, and a Left of
        /// 200 saves back as 300.
        /// </summary>
        public double DRatio
        {
            get { return m_sketchArea.DRatio; }
            set { m_sketchArea.DRatio = value; }
        }

        public void dispose()
        {
            m_sketchArea.dispose();
        }

        public string GetFieldId()
        {
            return m_sketchArea.GetFieldId();
        }

        public bool CopyFrom(string sValue, bool bShowErrMessage)
        {
            return m_sketchArea.CopyFrom(sValue, bShowErrMessage);
        }

        public void SetReferenceValueToNull(int nRepeatCount, bool bCheckTextBox)
        {
            m_sketchArea.SetReferenceValueToNull(nRepeatCount, bCheckTextBox);
        }

        /// <summary>
        /// Returns a clone of the wrapped SketchArea, not a new SketchAreaOle.
        /// </summary>
        public object Clone()
        {
            return m_sketchArea.Clone();
        }

        public void SetRangeDimensions()
        {
            m_sketchArea.SetRangeDimensions();
        }

        public string getPageName()
        {
            return m_sketchArea.getPageName();
        }

        /// <summary>
        /// Clears the cell value under the sketch first, then loads the object only when a node is
        /// given; a null node leaves the range empty.
        /// </summary>
        public void Init(XPathNavigator msgNode, bool bProcessValueAndLabel)
        {
            RANGE.Value2 = CommonUtil.NOTHING;

            if (msgNode != null)
            {
                SetValue(msgNode, true);
            }
        }

        /// <summary>
        /// Returns false and changes nothing when this page's worksheet is not Excel's active sheet
        /// (names compared case-insensitively), or when reading either name throws.
        /// </summary>
        public bool SetValue(XPathNavigator node, bool bInit)
        {
            try
            {
                string sheetname = MyPage.WORKSHEET.Name;

                if (string.Compare(sheetname, ((Worksheet)MyPage.WORKSHEET.Application.ActiveSheet).Name, true) != 0)
                    return false;
            }
            catch (Exception)
            {
                return false;
            }

            // Every change to the range lock and to the sheet objects below happens inside this
            // using block, while the page is unprotected.
            using (MyPage.UnprotectPage())
            {
                try
                {
                    string state = XPathHelper.GetInstance().GetAttrValueFromNode(node, CommonUtil.STATE);
                    // State is applied only when it differs case-insensitively. A state that
                    // doesn't parse as an integer keeps the previous READONLY, yet the range lock
                    // is still set from it.
                    if (string.Compare(State, state, true) != 0)
                    {
                        State = state;

                        int istate = -1;

                        if (int.TryParse(State, out istate))
                        {
                            // Any state whose bits overlap SketchContentReadOnly makes the area
                            // read-only; all other numeric states make it editable.
                            if ((istate & (int)SketchState.SketchContentReadOnly) > 0)
                            {
                                READONLY = true;
                            }
                            else
                            {
                                READONLY = false;
                            }
                        }

                        RANGE.Locked = READONLY;
                    }

                    string sketchValue = XPathHelper.GetInstance().GetAttrValueFromNode(node, CommonUtil.VALUE);

                    // An empty value returns false after any state change, and the existing object
                    // is left in place, because it is only removed further down.
                    if (sketchValue.Length == 0)
                        return false;

                    string path = GlobalConfig.GetInstance().TEMPPATH;
                    // The decoded file gets a GUID name, and the trimmed copy adds a "_trimmed"
                    // suffix, so each load writes new temp files.
                    string extractedFilePath = path + Guid.NewGuid().ToString("N");
                    string encodedFilePath = path + (new Random()).Next().ToString() + (new Random()).Next().ToString();
                    string extractedFilePathTrimmed = extractedFilePath + "_trimmed";

                    //Check for MetaData section in sketch value
                    SketchDataParser ds = new SketchDataParser(sketchValue);

                    // The OLE section follows the header, picture and file sections. Example:
                    // DataBeginIndex 10, PictureLength 100 and FileLength 0 start it at index 110,
                    // running for OleFileLength characters; a section past the end makes Substring
                    // throw, which is reported by the outer catch.
                    int iOffset = ds.DataBeginIndex + ds.PictureLength + ds.FileLength;

                    m_strEncodedValue = sketchValue.Substring(iOffset, ds.OleFileLength);

                    try
                    {
                        // Leftover files are removed first, and deletion errors are ignored so
                        // that a stale locked file doesn't stop the load.
                        if (File.Exists(extractedFilePath))
                            File.Delete(extractedFilePath);

                        if (File.Exists(extractedFilePathTrimmed))
                            File.Delete(extractedFilePathTrimmed);
                    }
                    catch (Exception)
                    {
                    }

                    DecoderClass decoder = new DecoderClass();
                    // Writes the decoded binary content of the OLE section to extractedFilePath.
                    decoder.DecodeToFile(m_strEncodedValue, extractedFilePath, 1);

                    // Get the content
                    byte[] sBinaryData = File.ReadAllBytes(extractedFilePath);

                    FileStream fsOutput = File.Open(extractedFilePathTrimmed, FileMode.Create);
                    // Copies everything except the first 22 bytes into the trimmed file that the
                    // storage extraction reads. A decoded file shorter than 22 bytes gives a
                    // negative count, so Write throws into the outer catch.
                    fsOutput.Write(sBinaryData, 22, sBinaryData.Length - 22);
                    fsOutput.Close();

                    string strFileType = string.Empty;
                    string strExtractedFileName = string.Empty;

                    // The old object is removed before extraction is checked. If
                    // ExtractFileFromStorage fails, the area is left empty and the method still
                    // returns true.
                    RemoveExistingOleObject();

                    if (StructuredStorageFile.ExtractFileFromStorage(extractedFilePathTrimmed, out strFileType, out strExtractedFileName))
                    {
                        // When extraction produced a separate file, the trimmed copy is no longer
                        // needed. When the two paths are the same, that file is deleted later as
                        // strExtractedFileName.
                        if (strExtractedFileName != extractedFilePathTrimmed)
                        {
                            File.Delete(extractedFilePathTrimmed);
                        }

                        Worksheet ws = RANGE.Worksheet;

                        OLEObjects oleobjs = ws.OLEObjects();
                        OLEObject oleobj = null;
                        Shape shape = null;

                        // Types containing "Excel" open the workbook and embed it, the metafile
                        // prog ID becomes a picture shape, and anything else is embedded straight
                        // from the file.
                        if (strFileType.Contains("Excel"))
                        {
                            oleobj = InsertExcelOleObject(strExtractedFileName, ws, oleobjs, oleobj);
                        }
                        else if (string.Compare(strFileType, CommonUtil.PROGID_METAFILE_PIC, true) == 0)
                        {
                            // A COMException gets one retry after half a second; a second failure
                            // goes to the outer catch.
                            try
                            {
                                Shapes shapes = MyPage.WORKSHEET.Shapes;

                                // Range geometry comes back as a boxed double, so it is unboxed to
                                // double before narrowing to float.
                                float left = (float)(double)RANGE.Left;
                                float top = (float)(double)RANGE.Top;
                                float width = (float)(double)RANGE.Width;
                                float height = (float)(double)RANGE.Height;

                                shape = shapes.AddPicture(strExtractedFileName, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoTrue, left, top, width, height);
                            }
                            catch (COMException)
                            {
                                System.Threading.Thread.Sleep(500);
                                Shapes shapes = MyPage.WORKSHEET.Shapes;

                                float left = (float)(double)RANGE.Left;
                                float top = (float)(double)RANGE.Top;
                                float width = (float)(double)RANGE.Width;
                                float height = (float)(double)RANGE.Height;

                                shape = shapes.AddPicture(strExtractedFileName, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoTrue, left, top, width, height);
                            }

                            long tick = DateTime.UtcNow.Ticks;

                            // The name must start with PROGID_METAFILE_PIC because FindShape only
                            // matches such names. The suffix is current UTC ticks divided (integer
                            // division) by int.MaxValue and then by short.MaxValue.
                            shape.Name = CommonUtil.PROGID_METAFILE_PIC + (tick / int.MaxValue / short.MaxValue).ToString();
                            m_bMetaData = true;
                            // The decoded, untrimmed file is not deleted here; PerformSave later
                            // returns it as the saved file for this shape.
                            m_sOriginalFilepath = extractedFilePath;
                        }
                        else
                        {
                            /// Check if for Image or other Microsoft Office (Word, PowerPoint)
                            try
                            {
                                oleobj = oleobjs.Add(Type.Missing, strExtractedFileName, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, RANGE.Left, RANGE.Top, RANGE.Width, RANGE.Height);
                            }
                            catch (COMException)
                            {
                                System.Threading.Thread.Sleep(500); // Wait 0.5 second
                                oleobj = oleobjs.Add(Type.Missing, strExtractedFileName, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, RANGE.Left, RANGE.Top, RANGE.Width, RANGE.Height);
                            }


                            // A generic OLE object is saved from its live content, so no original
                            // file is kept for it.
                            m_bMetaData = false;
                            m_sOriginalFilepath = CommonUtil.NOTHING;
                        }

                        // The extracted content is now embedded in the sheet, so its temp file is
                        // removed.
                        File.Delete(strExtractedFileName);

                        //Position the sketch area
                        string sTLX = XPathHelper.GetInstance().GetAttrValueFromNode(node, "TLX");
                        string sTLY = XPathHelper.GetInstance().GetAttrValueFromNode(node, "TLY");
                        string sBRX = XPathHelper.GetInstance().GetAttrValueFromNode(node, "BRX");
                        string sBRY = XPathHelper.GetInstance().GetAttrValueFromNode(node, "BRY");

                        if (oleobj != null)
                        {
                            oleobj.BringToFront();
                            oleobj.Border.LineStyle = XlLineStyle.xlLineStyleNone;

                            // Make sure the size follows the definition
                            oleobj.ShapeRange.LockAspectRatio = Microsoft.Office.Core.MsoTriState.msoFalse;

                            // Example: TLX 100, BRX 500 and DRatio 2 give Left 50 and Width 200
                            // points.
                            oleobj.Left = int.Parse(sTLX) / DRatio;
                            oleobj.Top = int.Parse(sTLY) / DRatio;
                            oleobj.Width = (int.Parse(sBRX) - int.Parse(sTLX)) / DRatio;
                            oleobj.Height = (int.Parse(sBRY) - int.Parse(sTLY)) / DRatio;

                            // Embedding a workbook can leave an untitled workbook open; it is
                            // closed before and again after the position check.
                            if (oleobj.progID.Contains("Excel"))
                            {
                                closeTemporaryWorkbookInMemory(ws);
                            }

                            // Make sure the sketch is located in the right position
                            CheckSketchPos(oleobj);

                            if (oleobj.progID.Contains("Excel"))
                            {
                                closeTemporaryWorkbookInMemory(ws);
                            }

                            //Lock or unlock OleObject
                            if (READONLY)
                            {
                                oleobj.Locked = true;
                            }
                            else
                            {
                                oleobj.Locked = false;
                            }
                        }
                        else if (shape != null)
                        {
                            // Same scaling as for OLE objects, narrowed to float for the Shape
                            // API.
                            shape.Left = (float)(int.Parse(sTLX) / DRatio);
                            shape.Top = (float)(int.Parse(sTLY) / DRatio);
                            shape.Width = (float)((int.Parse(sBRX) - int.Parse(sTLX)) / DRatio);
                            shape.Height = (float)((int.Parse(sBRY) - int.Parse(sTLY)) / DRatio);

                            // Make sure the sketch is located in the right position
                            CheckSketchPos(shape);

                            //Lock or unlock OleObject
                            if (READONLY)
                            {
                                shape.Locked = true;
                            }
                            else
                            {
                                shape.Locked = false;
                            }
                        }

                        // Marks the area as loaded once an object or shape has been placed.
                        m_bInit = true;

                        // Drops the COM references taken in this method; the objects themselves
                        // stay on the sheet.
                        Release(oleobj, false);
                        Release(oleobjs, false);
                        Release(ws, false);
                        Release(shape, false);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure shows the full exception text and returns false; an object
                    // inserted before the failure stays on the sheet.
                    MessageBox.Show(ex.ToString(), CommonUtil.PRODUCTNAME, MessageBoxButtons.OK);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Opens the extracted workbook in the same Excel instance, embeds the file over the range
        /// (with one retry after 500 ms), then closes the opened workbook without saving and closes
        /// any leftover untitled workbook. The incoming oleobj value is replaced by the new object.
        /// </summary>
        private OLEObject InsertExcelOleObject(string extractedFileName, Worksheet worksheet, OLEObjects oleobjs, OLEObject oleobj)
        {
            Workbook workbook = worksheet.Parent;
            Workbooks workbooks = worksheet.Application.Workbooks;

            Workbook extractedWorkbook = workbooks.Open(extractedFileName);

            try
            {
                oleobj = oleobjs.Add(Type.Missing, extractedFileName, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, RANGE.Left, RANGE.Top, RANGE.Width, RANGE.Height);
            }
            catch (COMException)
            {
                System.Threading.Thread.Sleep(500); // Wait 0.5 second
                oleobj = oleobjs.Add(Type.Missing, extractedFileName, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, RANGE.Left, RANGE.Top, RANGE.Width, RANGE.Height);
            }

            extractedWorkbook.Close(false);

            closeTemporaryWorkbookInMemory(worksheet);

            Release(workbook, false);
            Release(workbooks, false);
            Release(extractedWorkbook, true);

            // An embedded workbook is saved from its live content, so no original file path is
            // kept.
            m_bMetaData = false;
            m_sOriginalFilepath = CommonUtil.NOTHING;

            return oleobj;
        }

        /// <summary>
        /// Deletes the first OLE object and the first metafile shape found over the range, each
        /// only if present, so a new load never stacks on top of an old one.
        /// </summary>
        private void RemoveExistingOleObject()
        {
            OLEObject oleobj = FindOleObject();
            Shape shape = FindShape();
            if (oleobj != null)
            {
                oleobj.Delete();
                Release(oleobj, false);
            }
            if (shape != null)
            {
                shape.Delete();
                Release(shape, false);
            }
        }

        public string ValueFromRange()
        {
            return "";
        }

        /// <summary>
        /// Returns true without saving when the area is read-only, the page is issued or the range
        /// is locked. Failures other than STSException are rethrown to the caller.
        /// </summary>
        public bool PerformSave()
        {
            if (READONLY || MyPage.STATUS == DatasheetStatus.ISSUED)
                return true;

            if (RANGE != null)
            {
                if (RANGE.Locked)
                    return true;
            }

            Worksheet worksheet = null;
            OLEObject oleobj = null;
            Shape shape = null;

            using (MyPage.UnprotectPage())
            {
                try
                {
                    worksheet = RANGE.Worksheet;

                    string path = GlobalConfig.GetInstance().TEMPPATH;
                    // Temp target for an OLE object's content; for a picture shape it is replaced
                    // by the original decoded file.
                    string strFile = path + (new Random()).Next().ToString() + CommonUtil.CTR_EXT;

                    if (m_bMetaData)
                    {
                        shape = FindShape();

                        if (shape != null)
                        {
                            // Points are converted to sketch units and truncated by the int cast.
                            // Example: Left 50.7 with DRatio 2 stores 101.
                            iLeft = (int)(shape.Left * DRatio);
                            iTop = (int)(shape.Top * DRatio);
                            iRight = (int)((shape.Left + shape.Width) * DRatio);
                            iBottom = (int)((shape.Top + shape.Height) * DRatio);

                            shape.Locked = READONLY;

                            strFile = m_sOriginalFilepath;
                        }
                    }
                    else
                    {
                        oleobj = FindOleObject();

                        if (oleobj != null)
                        {
                            // The page's sheet is activated before the object's geometry is read
                            // and its content saved.
                            MyPage.WORKSHEET.Activate();

                            iLeft = (int)(oleobj.Left * DRatio);
                            iTop = (int)(oleobj.Top * DRatio);
                            iRight = (int)((oleobj.Left + oleobj.Width) * DRatio);
                            iBottom = (int)((oleobj.Top + oleobj.Height) * DRatio);

                            oleobj.Locked = READONLY;
                        }
                    }

                    if (oleobj != null || shape != null)
                    {
                        // Outside interactive mode every save goes ahead. In interactive mode it
                        // stays false unless the datasheet is current and the sketch is dirty. For
                        // example, a dirty sketch on a non-current datasheet is not saved.
                        bool bSaveSketch = !MyPage.InteractiveMode;

                        //In the interactive mode, do not always save the latest sketch for the current version datasheet. Ask the user to confirm if the 
                        //sketch should be saved. (Yes, No buttons)
                        if (MyPage.InteractiveMode && MyPage.DATASHEET.STATUS == DatasheetStatus.CURRENT && m_SketchIsDirty)
                        {
                            if (m_strEncodedValue.Length == 0 //if sketch is blank, save without asking
                            || m_UserOverrideSave // Force saving the target sketch, this is coming from applications that do not use the ENp events (e.g. IPADs)
                                )
                            {
                                bSaveSketch = true;
                            }
                            else
                            {
                                bSaveSketch = true;

                                StringBuilder sb = new StringBuilder();
                                sb.AppendFormat("Should sketch in Field{0} Named Range be saved?", ID);

                                StringBuilder sb1 = new StringBuilder();
                                sb1.AppendFormat("Sketch on sheet {0} for Current Datasheet", MyPage.PAGENAME);

                                // Only a Yes answer saves; No leaves the object on the sheet and
                                // FilePath unchanged.
                                bSaveSketch = (MessageBox.Show(sb.ToString(), sb1.ToString(),
                                  MessageBoxButtons.YesNo).Equals(DialogResult.Yes));

                            }
                        }

                        if (bSaveSketch)
                        {
                            //Make sure there is not an existing temp file (a metafile picture is sent from its original file)
                            try
                            {
                                // The stale-file cleanup applies only to OLE objects; for shapes
                                // strFile is the original picture file, which has to stay.
                                if (oleobj != null && File.Exists(strFile))
                                    File.Delete(strFile);
                            }
                            catch (Exception)
                            {
                            }


                            // Only OLE objects are written here; a picture shape relies on the
                            // file already at strFile.
                            if (oleobj != null)
                                StructuredStorageFile.SaveWorkbenchCompatible(strFile, oleobj);

                            // After a save to a different file, the older original is deleted and
                            // forgotten. For shapes the two paths are equal, so the file is kept.
                            if (m_sOriginalFilepath.Length > 0
                                && !strFile.Equals(m_sOriginalFilepath, StringComparison.CurrentCultureIgnoreCase)
                                && File.Exists(m_sOriginalFilepath))
                            {
                                // Delete the original shape file after previous save opearation
                                try
                                {
                                    File.Delete(m_sOriginalFilepath);
                                }
                                catch (Exception)
                                { }

                                m_sOriginalFilepath = "";
                            }

                            if (oleobj != null && oleobj.progID.Contains("Excel"))
                            {
                                closeTemporaryWorkbookInMemory(worksheet);
                            }

                            //Remove existing ole object to decrease the workbook size
                            if (oleobj != null)
                            {
                                // Removing the object after saving means it appears again only
                                // when SetValue is run with the saved value.
                                oleobj.Delete();
                            }
                            else if (shape != null)
                            {
                                shape.Delete();
                            }

                            FilePath = strFile;
                        }
                    }
                }
                catch (STSException sts)
                {
                    MessageBox.Show(sts.Message, "LorriNor Warning",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                catch (Exception error)
                {
                    Exception myException = new Exception("Save changed value for sketch field " + ID.ToString() + " Failed. Error: " + error.Message);
                    throw;
                }
            }

            // References are released after the unprotect block, whether or not a save took place.
            Release(oleobj, false);
            Release(worksheet, false);
            Release(shape, false);

            return true;
        }

        /// <summary>
        /// Walks the workbooks by 1-based index, skipping the sheet's own workbook. It closes
        /// without saving only an unsaved workbook (empty Path) at the last index; others are only
        /// released. Example: with the host, unsaved Book2 and unsaved Book3, only Book3 is closed.
        /// Every error is swallowed.
        /// </summary>
        private void closeTemporaryWorkbookInMemory(Worksheet worksheet)
        {
            Workbook workbook = null;
            Workbook parent = null;

            try
            {
                parent = worksheet.Parent;
                Workbooks workbooks = worksheet.Application.Workbooks;

                // Count is read again on each pass, so closing the last workbook ends the loop.
                for (int i = 1; i <= workbooks.Count; i++)
                {
                    workbook = workbooks[i];

                    if (parent != workbook)
                    {
                        if (String.Compare(workbook.Path, string.Empty, true) == 0)
                        {
                            if (i == workbooks.Count)
                            {
                                try
                                {
                                    workbook.Close(false);
                                }
                                catch (Exception)
                                {
                                }

                                Release(workbook, true);
                            }
                            else
                                Release(workbook, false);
                        }
                        else
                            Release(workbook, false);
                    }
                    else
                        Release(workbook, false);
                }

                Release(parent, false);
                Release(workbooks, false);
            }
            catch (Exception)
            {
            }
        }

        public void SetProperties(PropertyDlgUniformSelection dlg)
        {
        }

        /// <summary>
        /// Selection marks the sketch dirty only in interactive mode and when no export or save is
        /// running, so changes made during those steps don't trigger the save prompt.
        /// </summary>
        public void ActionSelect()
        {
            if (MyPage.InteractiveMode && !MyPage.ExportOrSaveInProgress)
            {
                //Flag sketch as dirty for save on next save key on sheet event, this protects unmodified and un-saved sketch from being saved as changed, which causes bugs with complex sketches.
                m_SketchIsDirty = true;
            }
        }

        /// <summary>
        /// Throws when no OLE object sits over the range; FindOleObject doesn't look at shapes, so
        /// this also happens when the sketch is a picture shape.
        /// </summary>
        public void ActionUnSelect()
        {
            OLEObject oleobj = FindOleObject();

            if (oleobj == null)
                throw new System.InvalidOperationException();
        }

        public void CleanBeforeDel()
        {
        }

        public void UpdateFieldStyle(bool bValue, bool bOption, bool bWM)
        {
        }

        /// <summary>
        /// The return value is always false, whether or not the sketch was marked dirty.
        /// </summary>
        public bool PerformEdit()
        {
            //Flag sketch as dirty for save on next save key on sheet event, this protects unmodified and un-saved sketch from being saved as changed, which causes bugs with complex sketches.
            if(MyPage.InteractiveMode && !MyPage.ExportOrSaveInProgress)
                m_SketchIsDirty = true;

                return false;
        }

        /// <summary>
        /// Returns the first object, in collection order, whose top-left corner is no more than
        /// TOLERANCE before the range start and before the range's far edge on each axis. Example:
        /// with range Left 100 and Width 200, an object at Left 150 matches and one at Left 300
        /// does not. The caller owns the returned reference.
        /// </summary>
        private OLEObject FindOleObject()
        {
            Worksheet worksheet = RANGE.Worksheet;
            OLEObjects oleobjs = worksheet.OLEObjects();
            OLEObject oleobj = null;

            for (int i = 0; i < oleobjs.Count; i++)
            {
                // OLEObjects.Item is 1-based, hence i + 1.
                oleobj = (OLEObject)oleobjs.Item(i + 1);
                if (oleobj != null)
                {
                    if (RANGE.Left - oleobj.Left < CommonUtil.TOLERANCE && oleobj.Left - RANGE.Left < RANGE.Width &&
                    RANGE.Top - oleobj.Top < CommonUtil.TOLERANCE && oleobj.Top - RANGE.Top < RANGE.Height)
                    {
                        Release(oleobjs, false);
                        Release(worksheet, false);

                        return oleobj;
                    }

                    Release(oleobj, false);
                }
            }

            Release(oleobjs, false);
            Release(worksheet, false);

            return null;
        }

        /// <summary>
        /// Uses the same position test as FindOleObject, and also requires the name prefix given to
        /// metafile pictures in SetValue. That prefix keeps other shapes over the range, including
        /// the shapes behind OLE objects, from matching.
        /// </summary>
        private Shape FindShape()
        {
            Worksheet worksheet = RANGE.Worksheet;
            Shapes shapes = worksheet.Shapes;
            for (int i = 0; i < shapes.Count; i++)
            {
                Shape shape = shapes.Item(i + 1);
                if (RANGE.Left - shape.Left < CommonUtil.TOLERANCE && shape.Left - RANGE.Left < RANGE.Width &&
                    RANGE.Top - shape.Top < CommonUtil.TOLERANCE && shape.Top - RANGE.Top < RANGE.Height)
                {
                    if (shape.Name.StartsWith(CommonUtil.PROGID_METAFILE_PIC, StringComparison.OrdinalIgnoreCase))
                    {
                        Release(shapes, false);
                        Release(worksheet, false);

                        return shape;
                    }
                }

                Release(shape, false);
            }

            Release(shapes, false);
            Release(worksheet, false);

            return null;
        }

        /// <summary>
        /// Clamps the start and the size separately. Example: range Left 100, Width 200 and an
        /// object at Left 90, Width 250 become Left 101, Width 199, ending at 300.
        /// </summary>
        private void CheckSketchPos(OLEObject oleobj)
        {
            if (oleobj != null)
            {
                // Make sure the sketch right postion is the same as the target range
                if (oleobj.Left < RANGE.Left)
                    oleobj.Left = RANGE.Left + 1;

                if (oleobj.Width > RANGE.Width)
                    oleobj.Width = RANGE.Width - 1;

                if (oleobj.Top < RANGE.Top)
                    oleobj.Top = RANGE.Top + 1;

                if (oleobj.Height > RANGE.Height)
                    oleobj.Height = RANGE.Height - 1;
            }
        }

        /// <summary>
        /// Shape version of the same clamp, with values narrowed to float.
        /// </summary>
        private void CheckSketchPos(Shape shape)
        {
            if (shape != null)
            {
                // Make sure the sketch right postion is the same as the target range
                if (shape.Left < RANGE.Left)
                    shape.Left = (float)(RANGE.Left + 1);

                if (shape.Width > RANGE.Width)
                    shape.Width = (float)(RANGE.Width - 1);

                if (shape.Top < RANGE.Top)
                    shape.Top = (float)(RANGE.Top + 1);

                if (shape.Height > RANGE.Height)
                    shape.Height = (float)(RANGE.Height - 1);
            }
        }

        #region Windows API
        [DllImport("user32.dll", ExactSpelling = true, SetLastError = true)]
        private static extern bool OpenClipboard(IntPtr hWnd);
        [DllImport("user32.dll", ExactSpelling = true, SetLastError = true)]
        private static extern bool CloseClipboard();
        [DllImport("user32.dll", ExactSpelling = true, SetLastError = true)]
        private static extern IntPtr GetClipboardData(int uFormat);
        [DllImport("user32.dll", ExactSpelling = true, SetLastError = true)]
        private static extern short IsClipboardFormatAvailable(int uFormat);

        /// <summary>
        /// Standard Windows clipboard format number for an enhanced metafile.
        /// </summary>
        private static int CF_ENHMETAFILE = 14;
        #endregion

        public void Paste()
        {

        }

        /// <summary>
        /// Reads the clipboard's "Link" format and reports true only when its text starts with
        /// "Excel"; if the format is missing or is not a MemoryStream, the result is false.
        /// </summary>
        private bool ClipboardHasExcelContent()
        {
            IDataObject iData = Clipboard.GetDataObject();

            using (MemoryStream ms = iData.GetData("Link") as MemoryStream)
            {
                if (ms == null)
                {
                    return false;
                }

                using (var sr = new StreamReader(ms))
                {
                    var s = sr.ReadToEnd();
                    return s.StartsWith("Excel");
                }
            }
        }

        private void PasteClipboardExcelContent()
        {
            //We will create a temp file, then use a temp excel/workbook to run the paste. Once the paste is over, we save
            //the temp workbook to the temp file and use this temp file to OleObject insert then delete the temp file.

            string filename = System.IO.Path.ChangeExtension(Guid.NewGuid().ToString(), "xlsx");
            // Temp workbook path under TEMPPATH with a GUID name and an xlsx extension.
            string path = System.IO.Path.Combine(GlobalConfig.GetInstance().TEMPPATH, filename);

            var workbook = RANGE.Application.Workbooks.Add();

            Worksheet worksheet = workbook.ActiveSheet;
            Range range = worksheet.Cells[1, 1];
            range.Select();

            // Pastes into cell A1 of a new workbook, which Close(true, path) then saves to the
            // temp file.
            worksheet.Paste();

            workbook.Close(true, path);
            Release(range, false);
            Release(worksheet, false);
            Release(workbook, false);

            worksheet = RANGE.Worksheet;
            var oleobjs = worksheet.OLEObjects();
            OLEObject oleobj = null;

            // The saved workbook is embedded over the range, after which its temp file is deleted.
            oleobj = InsertExcelOleObject(path, worksheet, oleobjs, oleobj);

            File.Delete(path);

            oleobj.BringToFront();
            oleobj.Border.LineStyle = XlLineStyle.xlLineStyleNone;

            Release(worksheet, false);
            Release(oleobjs, false);
            Release(oleobj, false);
        }

        /// <summary>
        /// Saves the clipboard's enhanced metafile as a BMP file when one is present. The Metafile
        /// takes ownership of the handle (second argument true), and the clipboard is closed only
        /// if it was opened.
        /// </summary>
        private void SaveMetaFile(IntPtr hwnd, string tmpFilepath)
        {
            if (OpenClipboard(hwnd))
            {
                if (IsClipboardFormatAvailable(CF_ENHMETAFILE) != 0)
                {
                    IntPtr hClipboardData = GetClipboardData(CF_ENHMETAFILE);

                    Metafile metafile = new Metafile(hClipboardData, true);
                    metafile.Save(tmpFilepath, System.Drawing.Imaging.ImageFormat.Bmp);
                }

                CloseClipboard();
            }
        }

        /// <summary>
        /// Uses the same guards as PerformSave. An existing object is opened with its primary verb;
        /// otherwise Excel's Insert Object dialog runs, and if an object now sits over the range
        /// its bounds are recorded and its content is saved to a temp file.
        /// </summary>
        public void InsertObject()
        {
            if (READONLY || MyPage.STATUS == DatasheetStatus.ISSUED)
                return;

            if (RANGE != null)
            {
                if (RANGE.Locked)
                    return;
            }

            try
            {
                using (MyPage.UnprotectPage())
                {
                    OLEObject oleobj = FindOleObject();
                    if (oleobj != null)
                    {
                        oleobj.Verb(XlOLEVerb.xlVerbPrimary);
                    }
                    else
                    {
                        DatasheetFacade.GetInstance().Application.Dialogs[XlBuiltInDialog.xlDialogInsertObject].Show();

                        m_bMetaData = false;
                        m_sOriginalFilepath = CommonUtil.NOTHING;

                        oleobj = FindOleObject();
                        // Cancelling the dialog leaves no object over the range, so nothing is
                        // recorded or saved.
                        if (oleobj != null)	//Should avoid the user to cancel this dialog without input something
                        {
                            string progID = oleobj.progID;
                            //Copy the OleObject content to temp file
                            if (progID != null && progID.Length > 0)
                            {
                                Worksheet worksheet = null;
                                string path = GlobalConfig.GetInstance().TEMPPATH;
                                string strFile = path + (new Random()).Next().ToString() + CommonUtil.CTR_EXT;
                                try
                                {
                                    worksheet = RANGE.Worksheet;

                                    // Bounds are stored in sketch units, as PerformSave does.
                                    iLeft = (int)(oleobj.Left * DRatio);
                                    iTop = (int)(oleobj.Top * DRatio);
                                    iRight = (int)((oleobj.Left + oleobj.Width) * DRatio);
                                    iBottom = (int)((oleobj.Top + oleobj.Height) * DRatio);

                                    oleobj.Locked = false;
                                    oleobj.Border.LineStyle = XlLineStyle.xlLineStyleNone;

                                    StructuredStorageFile.SaveWorkbenchCompatible(strFile, oleobj);

                                    // The same temp file becomes both FilePath and the original
                                    // path, so a later save that writes a different file deletes
                                    // this one. Errors in this block are swallowed.
                                    FilePath = m_sOriginalFilepath = strFile;

                                    if (oleobj.progID.Contains("Excel"))
                                    {
                                        closeTemporaryWorkbookInMemory(RANGE.Worksheet);
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures outside the inner block are shown with Excel's window handle as owner.
                ExceptionMessage.getInstance().ShowMsg("Insert object for sketch failed.", ex, RANGE.Application.Hwnd);
            }
        }

        /// <summary>
        /// Returns false when no OLE object is over the range or deletion throws. The sheet is
        /// unprotected only when an object is found, and untitled workbooks are closed first for
        /// Excel prog IDs.
        /// </summary>
        public bool DeleteObject()
        {
            OLEObject oleobj = FindOleObject();

            if (oleobj != null)
            {
                using (MyPage.UnprotectPage())
                {
                    try
                    {
                        if (oleobj.progID.StartsWith(CommonUtil.OFFICE_EXCEL_PROG_MAJOR, StringComparison.OrdinalIgnoreCase))
                        {
                            closeTemporaryWorkbookInMemory(RANGE.Worksheet);
                        }

                        oleobj.Delete();
                        Release(oleobj, true);
                        return true;
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }
            else
                return false;
        }

        /// <summary>
        /// Sets the override flag for a single PerformSave call, skips the save when RANGE is null,
        /// swallows every exception and always returns true.
        /// </summary>
        public bool PerformSave(bool ByUserRequest)
        {
            m_UserOverrideSave = ByUserRequest;

            try
            {
                if(RANGE != null)
                {
                    PerformSave();
                }
            }
            catch(Exception)
            {
                //All exceptions here are handled. 
                //Exceptions with PerformSave(bool) are not captured in the PerformSave() function.
                //Also, if the user tries to save a blank sketch and its still set to blank this wont let the user in. skip away this exception.
            }
            finally
            {
                m_UserOverrideSave = false;
            }

            //Return confirmation that the call was made by the return value. this function is always executed.
            return true;
        }
    }
}
