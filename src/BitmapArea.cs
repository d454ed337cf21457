/*
 * Places an image inside a worksheet range, downloading and decoding it from the service only when
 * no local copy is registered under its file name. The constructor stores the target range, and
 * Init fetches the file and inserts the picture in one pass. If the request fails, Init returns
 * before any picture is added.
 */
using System;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Core;
using System.Xml.XPath;
using System.Windows.Forms;
using System.Web;
using ExcelBandage;

namespace LorriNor
{
    class BitmapArea
    {
        Range m_range;

        public BitmapArea(Range range)
        {
            m_range = range;
        }

        public void Init(double dColumnRatio, string strFilename)
        {
            string strFolder = GlobalConfig.GetInstance().TEMPPATH;
            string strPath = strFolder + strFilename;

            // A null result means no path is registered for this name yet; after a download the
            // decoded file's path is registered under the file name.
            string strPathQuery = FileKeeper.GetInstance().GetFilePath(strFilename);
            if(strPathQuery == null)
            {
                System.Text.StringBuilder response = new System.Text.StringBuilder();
                string strImageUrlString = HttpUtility.HtmlEncode(strFilename);
                if (!RequestDelegate.GetInstance().PostRequest(CommonUtil.AZDBDATASHEETSVCS_MAIN, CommonUtil.GETBITMAP_REQUEST_METHOD, strImageUrlString, response, true))
                    return;

                DecoderClass dc = new DecoderClass();
                dc.DecodeToFile(response.ToString(), strPath, 1);
                FileKeeper.GetInstance().SetFileInfo(strFilename, strPath);
            }

            // The picture is inset 6 points from the range's top-left corner and sized to 85% of
            // the range, with a floor of 1 point; a 100 by 40 point range gives an 85 by 34
            // picture. Aspect lock is then turned off so the picture keeps that stretch, and
            // move-and-size placement makes it follow cell resizing.
            Microsoft.Office.Interop.Excel.Shape shp = m_range.Worksheet.Shapes.AddPicture(strPath, MsoTriState.msoFalse, MsoTriState.msoTrue, (float)(double)m_range.Left + 6.0f, (float)(double)m_range.Top + 6.0f, (float)Math.Max(1d, (double)m_range.Width * 0.85), (float)Math.Max(1d, (double)m_range.Height * 0.85));
            shp.LockAspectRatio = MsoTriState.msoFalse;
            shp.Placement = XlPlacement.xlMoveAndSize;
            shp.DrawingObject.PrintObject = true;
        }
    }
}
