/*
 * Represents an attachment cell on a sheet page and passes the shared area properties and most
 * operations straight to a wrapped SketchArea. Its own work is in Init and SetValue, which take
 * the encoded attachment out of a field node's Value attribute and decode it into a uniquely named
 * temporary file. They then register that file with FileKeeper and keep its name and path in
 * FileName and FilePath. DeleteObject reverses this by clearing the cell and removing that file.
 * Select, edit, paste and insert do nothing here, and both PerformSave overloads return true.
 */
using System;
using System.Windows.Forms;
using System.Xml.XPath;
using System.IO;
using Excel = Microsoft.Office.Interop.Excel;

namespace LorriNor
{
    class SketchAreaAttachment : ISketchArea, ICloneable
    {
        /// <summary>
        /// All facade properties and delegated methods read and write this wrapped area, so state
        /// such as READONLY and State is stored there.
        /// </summary>
        SketchArea m_sketchArea;

        public string FileName;
        public string FilePath;
     
        public SketchAreaAttachment(SketchArea sketchArea)
        {
            this.m_sketchArea = sketchArea;
        }

        #region AreaFacade
        public Excel.Range RANGE { get { return this.m_sketchArea.RANGE; } set { this.m_sketchArea.RANGE = value; } }
        public Page MyPage { get { return this.m_sketchArea.MyPage; } set { this.m_sketchArea.MyPage = value; } }
        public bool READONLY { get { return this.m_sketchArea.READONLY; } set { this.m_sketchArea.READONLY = value; } }
        /// <summary>
        /// State and TargetId are private pass-throughs that only this class uses.
        /// </summary>
        private string State { get { return this.m_sketchArea.State; } set { this.m_sketchArea.State = value; } }
        private string TargetId { get { return this.m_sketchArea.TargetId; } set { this.m_sketchArea.TargetId = value; } }
        public string ID { get { return this.m_sketchArea.ID; } }
        public string PAGE_ID { get { return this.m_sketchArea.PAGE_ID; } }

        public int ROW { get { return this.m_sketchArea.ROW; } set { this.m_sketchArea.ROW = value; } }
        public int COLUMN { get { return this.m_sketchArea.COLUMN; } set { this.m_sketchArea.COLUMN = value; } }
        public double ROWHEIGHT { get { return this.m_sketchArea.ROWHEIGHT; } set { this.m_sketchArea.ROWHEIGHT = value; }}
        public double RANGEHEIGHT { get { return this.m_sketchArea.RANGEHEIGHT; } set { this.m_sketchArea.RANGEHEIGHT = value; }}
        public double COLWIDTH { get { return this.m_sketchArea.COLWIDTH; } set { this.m_sketchArea.COLWIDTH = value; }}
        public double RANGEWIDTH { get { return this.m_sketchArea.RANGEWIDTH; } set { this.m_sketchArea.RANGEWIDTH = value; }}

        //A1-style reference to this range.
        //The address is always returned using dollar signs. For example, Selection.Address might return $A$1:$B$4,
        //not A1:B4. Also, this property returns an absolute address. For a relative address, use the Offset property for a Range object.
        public string ADDRESS { get { return this.m_sketchArea.ADDRESS; } }
        public int REPEATINDEX { get { return this.m_sketchArea.REPEATINDEX; } set { this.m_sketchArea.REPEATINDEX = value; } }
        public bool SHOWSPECIALMASK { get { return this.m_sketchArea.SHOWSPECIALMASK; } }
        #endregion

        public void dispose()
        {
            this.m_sketchArea.dispose();
        }


        public String GetFieldId()
        {
            return this.m_sketchArea.GetFieldId();
        }

        public bool CopyFrom(String sValue, bool bShowErrMessage)
        {
            return this.m_sketchArea.CopyFrom(sValue, bShowErrMessage);
        }

        public void SetReferenceValueToNull(int nRepeatCount, bool bCheckTextBox)
        {
            this.m_sketchArea.SetReferenceValueToNull(nRepeatCount, bCheckTextBox);
        }

        /// <summary>
        /// Returns the wrapped area's clone, not a new SketchAreaAttachment, so FileName and
        /// FilePath are not carried over.
        /// </summary>
        public object Clone()
        {
            return this.m_sketchArea.Clone();
        }


        public void SetRangeDimensions()
        {
            this.m_sketchArea.SetRangeDimensions();
        }

        public String getPageName()
        {
            return this.m_sketchArea.getPageName();
        }        
        
        public void Paste()
        {
        }

        public void InsertObject()
        {
        }

        /// <summary>
        /// File.Exists returns false for a null or missing path, so no file is deleted before
        /// SetValue has set FilePath; the method returns true either way.
        /// </summary>
        public bool DeleteObject()
        {
            this.RANGE.Value2 = String.Empty;
            if (File.Exists(FilePath))
                File.Delete(FilePath);

            return true;
        }

        public bool PerformSave(bool ByUserRequest)
        {
            return true;
        }

        public void Init(XPathNavigator node,bool bProcessValueAndLabel)
        {
            // The cell is reset first, so a null node leaves it showing CommonUtil.NOTHING. A node
            // is loaded with bInit true so that its file name is written into the cell.
            RANGE.Value2 =CommonUtil.NOTHING;
            if (node != null)
            {
                SetValue(node, true);
            }

        }

        public Boolean SetValue(XPathNavigator node,bool bInit)
        {
            // Everything runs inside the scope returned by UnprotectPage, which is disposed on
            // every return, including the early false returns.
            using (this.MyPage.UnprotectPage())
            {
                String tempState= XPathHelper.GetInstance().GetAttrValueFromNode(node, CommonUtil.STATE);

                // State is compared case-insensitively. READONLY changes only when the state
                // differs and parses as an integer, and a state without the SketchContentReadOnly
                // bit clears it.
                if (String.Compare(this.State, tempState, true) != 0)
                {
                    this.State = tempState;

                    int nState = -1;
                    if (Int32.TryParse(this.State, out nState))
                    {
                        this.READONLY = ((nState & (int)SketchState.SketchContentReadOnly) > 0);
                    }
                    
                }

                // The cell is unlocked on every call before the value checks, so even a node
                // without data leaves it unlocked.
                this.RANGE.Locked = false;

                String Value = XPathHelper.GetInstance().GetAttrValueFromNode(node, CommonUtil.VALUE);
                // An empty Value, or a payload with zero file length, returns false and leaves
                // FileName, FilePath and the cell unchanged.
                if (Value.Length == 0)
                    return false;

                SketchDataParser tempDataParser = new SketchDataParser(Value);
                if (tempDataParser.FileLength == 0)
                    return false;
                // The file data follows the picture data; for example, DataBeginIndex 10,
                // PictureLength 200 and FileLength 50 take 50 characters starting at position 210.
                int nDataIndex = tempDataParser.DataBeginIndex + tempDataParser.PictureLength;
                String dataSegment = Value.Substring(nDataIndex, tempDataParser.FileLength);

                String TempFolder = GlobalConfig.GetInstance().TEMPPATH;
                // A new GUID in N form names each temporary file and keeps the attachment's
                // extension; for example, report.pdf becomes a 32-hex-digit name ending in .pdf
                // inside TEMPPATH.
                String TempFilePath = Path.ChangeExtension(Path.Combine(TempFolder, Guid.NewGuid().ToString("N")), Path.GetExtension(tempDataParser.AttachmentFileName));
                if (File.Exists(TempFilePath))
                    File.Delete(TempFilePath);

                DecoderClass b642Decoder = new DecoderClass();
                b642Decoder.DecodeToFile(dataSegment, TempFilePath, 1);

                // Registers the attachment name against its temporary path before FileName and
                // FilePath are updated.
                FileKeeper.GetInstance().SetFileInfo(tempDataParser.AttachmentFileName, TempFilePath);

                this.FileName = tempDataParser.AttachmentFileName;
                this.FilePath = TempFilePath;

                // Only initial loads put the file name in the cell; other calls refresh the file
                // but leave the cell text as it is.
                if (bInit)
                {
                    RANGE.Value2 = tempDataParser.AttachmentFileName;
                }
            }

            return true;
        }

        #region ILevel1Area メンバ

        public void ActionSelect()
        {
        }

        public void ActionUnSelect()
        {
        }

        #endregion

        #region ILevel3Area メンバ

        /// <summary>
        /// Returns false without doing anything.
        /// </summary>
        public bool PerformEdit()
        {
            return false;
        }

        public bool PerformSave()
        {
            return true;
        }

        #endregion

        #region IArea メンバ

        public void SetProperties(PropertyDlgUniformSelection dialog)
        {
        }

        #endregion

        #region ISketchArea メンバ


        public void CleanBeforeDel()
        {
        }
        #endregion

        #region ILevel1Area メンバ


        public void UpdateFieldStyle(bool bValue, bool bOption, bool bWM)
        {
        }

        public string ValueFromRange()
        {
            return string.Empty;
        }

        #endregion


    }
}
