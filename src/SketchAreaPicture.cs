/*
 * Shows a picture, decoded from an XML node's sketch data, inside an Excel cell range, and
 * forwards all other sketch-area behavior to a wrapped SketchArea. SetValue reads the node's state
 * and value attributes and sets the range's lock from the read-only flag. It then uses
 * SketchDataParser to find the base64 picture in the value, decodes it to a uniquely named temp
 * file and records it with FileKeeper. When called through Init it also inserts that file as a
 * worksheet shape fitted to the range and named after the file path. FindShape finds that shape
 * again by position and name, so FilePath must still hold the previous path whenever the old
 * picture is to be located and deleted.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;
using System;
using System.Drawing;
using System.IO;
using System.Xml.XPath;
using Excel = Microsoft.Office.Interop.Excel;
using Shape = Microsoft.Office.Interop.Excel.Shape;
using Shapes = Microsoft.Office.Interop.Excel.Shapes;

namespace LorriNor
{
    class SketchAreaPicture: ISketchArea
    {
        #region Member Variables
        /// <summary>
        /// The wrapped area holding range, page, state and layout; every property below and most
        /// methods simply forward to it.
        /// </summary>
        private SketchArea m_sketchArea;
        /// <summary>
        /// Picture file name taken from the sketch data header; DeleteObject uses it as the key to
        /// remove from FileKeeper.
        /// </summary>
        public string FileName;
        /// <summary>
        /// Temp path the picture was decoded to; it is also set as the shape's Name, which is how
        /// FindShape tells this picture apart from other shapes on the sheet.
        /// </summary>
        public string FilePath;
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor of the class
        /// </summary>
        /// <param name="sketchArea">The sketch area to wrap</param>
        public SketchAreaPicture(SketchArea sketchArea)
        {
            m_sketchArea = sketchArea;
        }

        #endregion

        #region Member Properties

        public Excel.Range RANGE
        {
            get
            {
                return m_sketchArea.RANGE;
            }
            set
            {
                m_sketchArea.RANGE = value;
            }

        }

        public Page MyPage
        {
            get
            {
                return m_sketchArea.MyPage;
            }
            set
            {
                m_sketchArea.MyPage = value;
            }
        }

        public bool READONLY
        {
            get
            {
                return m_sketchArea.READONLY;
            }
            set
            {
                m_sketchArea.READONLY = value;
            }
        }
        /// <summary>
        /// Used by SetValue to compare against the incoming state attribute before recomputing
        /// READONLY.
        /// </summary>
        private string State
        {
            get
            {
                return m_sketchArea.State;
            }
            set
            {
                m_sketchArea.State = value;
            }
        }

        private string TargetId
        {
            get
            {
                return m_sketchArea.TargetId;
            }
            set
            {
                m_sketchArea.TargetId = value;
            }
        }

        public String ID
        {
            get
            {
                return m_sketchArea.ID;
            }
        }
        public String PAGE_ID
        {
            get
            {
                return m_sketchArea.PAGE_ID;
            }
        }

        public Int32 ROW
        {
            get
            {
                return m_sketchArea.ROW;
            }
            set
            {
                m_sketchArea.ROW = value;
            }
        }

        public Int32 COLUMN
        {
            get
            {
                return m_sketchArea.COLUMN;
            }
            set
            {
                m_sketchArea.COLUMN = value;
            }
        }

        public Double ROWHEIGHT
        {
            get
            {
                return m_sketchArea.ROWHEIGHT;
            }
            set
            {
                m_sketchArea.ROWHEIGHT = value;
            }
        }

        public Double RANGEHEIGHT
        {
            get
            {
                return m_sketchArea.RANGEHEIGHT;
            }
            set
            {
                m_sketchArea.RANGEHEIGHT = value;
            }
        }

        public Double COLWIDTH
        {
            get
            {
                return m_sketchArea.COLWIDTH;
            }
            set
            {
                m_sketchArea.COLWIDTH = value;
            }
        }

        public Double RANGEWIDTH
        {
            get
            {
                return m_sketchArea.RANGEWIDTH;
            }
            set
            {
                m_sketchArea.RANGEWIDTH = value;
            }
        }

        public String ADDRESS
        {
            get
            {
                return m_sketchArea.ADDRESS;
            }
        }

        public Int32 REPEATINDEX
        {
            get
            {
                return m_sketchArea.REPEATINDEX;
            }
            set
            {
                m_sketchArea.REPEATINDEX = value;
            }
        }

        public Boolean SHOWSPECIALMASK
        {
            get
            {
                return m_sketchArea.SHOWSPECIALMASK;
            }
        }

        #endregion

        #region Member Methods

        /// <summary>
        /// Dispose the underlying sketch area
        /// </summary>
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

        public Object Clone()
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
        /// Perform paste operation on the field
        /// </summary>
        public void Paste()
        {

        }

        /// <summary>
        /// Insert object at the destination
        /// </summary>
        public void InsertObject()
        {

        }

        /// <summary>
        /// Delete the picture from the sketch. 
        /// </summary>
        /// <returns>true, if success</returns>
        public Boolean DeleteObject()
        {
            // The search goes by FilePath, so this removes the shape last drawn by SetValue for
            // this range.
            Shape shape = FindShape();

            if (shape != null)
            {
                shape.Delete();
            }

            shape = null;

            //remove information from the keeper
            FileKeeper.GetInstance().Remove(FileName);

            // Returns true whether or not a shape was found.
            return true;
        }

        /// <summary>
        ///  Save picture to the sketch
        /// </summary>
        /// <param name="ByUserRequest">indicate either by user save request</param>
        public bool PerformSave(bool ByUserRequest)
        {
            // Reports success without doing any work.
            return true;
        }

        public void Init(XPathNavigator node, bool bProcessValueAndLabel)
        {
            //init the data to empty first
            RANGE.Value2 = CommonUtil.NOTHING;

            // With a null node the range is left empty and no picture is drawn.
            if (node != null) //init from node
            {
                // Passing true is what makes SetValue insert the picture shape; with false it only
                // decodes the file.
                SetValue(node, true);
            }
        }

        public bool SetValue(XPathNavigator node, bool bInit)
        {
            // Every sheet edit below, including the early returns, runs inside this block, so the
            // object from UnprotectPage is disposed on each exit path.
            using (MyPage.UnprotectPage())
            {
                //delete the picture in the sketch
                Shape shape = FindShape();

                // The old picture is removed before the new value is checked, so an empty or
                // picture-less value leaves the range with no picture.
                if (shape != null)
                {
                    shape.Delete();
                }

                shape = null;

                string sState = XPathHelper.GetInstance().GetAttrValueFromNode(node, CommonUtil.STATE);
                // Case-insensitive comparison; READONLY is recomputed only when the state text has
                // changed.
                if (string.Compare(State, sState, true) != 0)
                {
                    State = sState;
                    int nState = -1;
                    // A state that does not parse as an integer leaves READONLY as it was.
                    if (Int32.TryParse(State, out nState))
                    {
                        // Read-only exactly when the SketchContentReadOnly bit is set in the
                        // parsed state.
                        READONLY = ((nState & (int)SketchState.SketchContentReadOnly) > 0);
                    }
                }

                // Applied on every call, even when the state did not change.
                RANGE.Locked = READONLY;

                string sValue = XPathHelper.GetInstance().GetAttrValueFromNode(node, CommonUtil.VALUE);
                if (sValue.Length == 0)
                {
                    return false;
                }

                //get the picture and file format.
                SketchDataParser parser = new SketchDataParser(sValue);
                // Index just past the header's closing '!', where the picture's base64 begins
                // because the picture comes first in the encoded data.
                int nStartPos = parser.DataBeginIndex;

                // Zero both when the header declares no picture and when the data does not start
                // with '!', which the parser treats as OLE-only content.
                if (parser.PictureLength == 0)
                {
                    return false;
                }

                //get the data
                string sBase64Picture = sValue.Substring(nStartPos, parser.PictureLength);

                //save it to the temp directory
                string tempDir = GlobalConfig.GetInstance().TEMPPATH;

                // A fresh GUID in "N" form gives a distinct name on each call, and the extension
                // comes from the original picture file name so the image loader and Excel see the
                // right file type.
                string tempFile = Path.ChangeExtension(
                                            Path.Combine(tempDir,
                                                         Guid.NewGuid().ToString("N")),
                                            Path.GetExtension(parser.PictureFileName)
                                          );
                //delete the file, if exists
                if (File.Exists(tempFile))
                {
                    File.Delete(tempFile);
                }

                DecoderClass dec = new DecoderClass();
                dec.DecodeToFile(sBase64Picture, tempFile, 1);

                //keep the file in the keeper
                FileKeeper.GetInstance().SetFileInfo(parser.PictureFileName, tempFile);

                //store the file info
                FileName = parser.PictureFileName;
                // Assigned only after decoding, so the FindShape call above still looked for the
                // previous picture's path.
                FilePath = tempFile;

                // Only the Init path inserts a shape; other callers get the decoded file and
                // keeper entry but no picture on the sheet.
                if (bInit)
                {
                    //calculate the aspect ratio
                    double asp = 1.0;
                    // The stream is closed after reading, so the file is no longer held open when
                    // Excel adds it below.
                    using (Stream stream = File.Open(FilePath, FileMode.Open))
                    {
                        System.Drawing.Image img = System.Drawing.Image.FromStream(stream);
                        // Height over width; for example a 200x100 image gives 0.5 and a 100x200
                        // image gives 2.
                        asp = (float)img.Height / (float)img.Width;
                        img.Dispose();
                        img = null;
                    }

                    //calculate the picture's height and width in points
                    double width = RANGE.Width, height = RANGE.Height;

                    // Shrinks the range box toward the image's proportions: for a 100x60 point
                    // range, asp 0.5 gives 100x30 and asp 2 gives 50x60.
                    if (asp > 1)
                        width /= asp;
                    else
                        height *= asp;

                    Shapes shps = RANGE.Worksheet.Shapes;
                    // The picture is not linked to the file and is saved in the workbook; it is
                    // offset 6 points into the range and shrunk by 12, leaving a 6-point margin
                    // per side, e.g. 100x30 becomes 88x18, while Math.Max keeps each size at least
                    // 1 point in small ranges.
                    Shape shp = shps.AddPicture(FilePath,
                                                MsoTriState.msoFalse,
                                                MsoTriState.msoTrue,
                                                (float)(double)RANGE.Left + 6,
                                                (float)(double)RANGE.Top + 6,
                                                (float)Math.Max(1, width - 12),
                                                (float)Math.Max(1, height - 12));

                    // Later resizes keep the image from being distorted.
                    shp.LockAspectRatio = MsoTriState.msoTrue;
                    // The picture moves and resizes with the cells under it.
                    shp.Placement = XlPlacement.xlMoveAndSize;
                    shp.DrawingObject.PrintObject = true;
                    // Naming the shape by its temp path is what lets FindShape match it later.
                    shp.Name = FilePath;

                    shp = null;
                }
            }

            return true;
        }

        /// <summary>
        /// Scans the range's worksheet shapes for one named FilePath whose top-left corner lies
        /// inside the range, allowing it to start up to CommonUtil.TOLERANCE points left of or
        /// above the range; returns null if none matches.
        /// </summary>
        private Shape FindShape()
        {
            Worksheet ws = RANGE.Worksheet;
            Shapes shps = ws.Shapes;

            // Shapes.Item is 1-based, hence i + 1.
            for (int i = 0; i < shps.Count; i++)
            {
                Shape shp = shps.Item(i + 1);

                if (RANGE.Left - shp.Left < CommonUtil.TOLERANCE && shp.Left - RANGE.Left < RANGE.Width)
                {
                    if (RANGE.Top - shp.Top < CommonUtil.TOLERANCE && shp.Top - RANGE.Top < RANGE.Height)
                    {
                        if (shp.Name == FilePath)
                        {
                            // The sheet and collection wrappers are released here; the returned
                            // shape is left to the caller, which deletes it.
                            ExcelBandage.ExcelBandageBase.Release(shps, false);
                            ExcelBandage.ExcelBandageBase.Release(ws, false);
                            return shp;
                        }
                        // Each shape in the range that has another name is released before moving
                        // on.
                        ExcelBandage.ExcelBandageBase.Release(shp, false);
                        continue;
                    }
                }

                // Shapes outside the range are released as well, so only the returned one stays
                // referenced.
                ExcelBandage.ExcelBandageBase.Release(shp, false);
            }

            ExcelBandage.ExcelBandageBase.Release(shps, false);
            ExcelBandage.ExcelBandageBase.Release(ws, false);
            return null;
        }

        public void ActionSelect()
        {
        }

        public void ActionUnSelect()
        {
        }
        public bool PerformEdit()
        {
            // Editing is not offered for pictures; this always returns false.
            return false;

        }

        public bool PerformSave()
        {
            return true;
        }

        public void SetProperties(PropertyDlgUniformSelection dialog)
        {

        }

        public void CleanBeforeDel()
        {
        }


        /// <summary>
        /// Update the background style based on the wh, value and option
        /// </summary>
        /// <param name="bValue">indicate whether there is a value</param>
        /// <param name="bOption">indicate whether there is a option</param>
        /// <param name="bWM">indicate whether that area should display the watermark</param>
        public void UpdateFieldStyle(Boolean bValue, Boolean bOption, Boolean bWM)
        {


        }

        /// <summary>
        /// Get the value from RANGE for copy.
        /// </summary>
        /// <returns>string format value</returns>
        public string ValueFromRange()
        {
            // Copying from this area yields an empty string.
            return string.Empty;
        }

        #endregion
    }
}
