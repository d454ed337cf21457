/*
 * Draws a diagonal, light-gray status text image sized to a page's template area and sets it as
 * the Excel worksheet background, or clears the background when configuration says not to show it.
 * SetBackground is the entry point: it wraps the page in a Watermark, checks ShouldDisplay, then
 * sets or removes the picture. WatermarkFilename builds the image lazily through MakeWatermark,
 * saves it under the configured temp path with a name taken from a static counter shared by all
 * instances, and caches that path. The finalizer later tries to delete the file. Drawing failures
 * are stored in the static Error, which shows a message only when no earlier error is stored.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using LorriNor.DatasheetPrinter;
using Microsoft.Office.Interop.Excel;
using Font = System.Drawing.Font;

namespace LorriNor
{
    internal class Watermark
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="Watermark" /> class.
        /// </summary>
        /// <param name="page">The page.</param>
        public Watermark(Page page)
        {
            _page = page;
        }

        /// <summary>
        /// Source of the worksheet, datasheet options, status, template size and repeat direction
        /// used for every decision in this class.
        /// </summary>
        private readonly Page _page;

        /// <summary>
        /// Shared counter that gives each instance's image its own file name: TempWatermark0.jpg,
        /// then TempWatermark1.jpg, and so on.
        /// </summary>
        private static int _watermarkID;

        /// <summary>
        ///     Applies a background to a worksheet.
        /// </summary>
        /// <param name="page">The page.</param>
        public static void SetBackground(Page page)
        {
            Watermark watermark = new Watermark(page);
            // The configuration lookup is keyed by the datasheet's PrintFormatted setting and the
            // page status cast to its integer value.
            if (watermark.ShouldDisplay)
            {
                watermark.SetBackgroundImage(page.WORKSHEET);
            }
            else
            {
                watermark.RemoveWatermark(page.WORKSHEET);
            }
        }

        /// <summary>
        ///     Gets a value indicating whether this <see cref="Watermark" /> should be displayed.
        /// </summary>
        public bool ShouldDisplay => GlobalConfig.GetInstance().GetConfigurationForOptionSetting(
            _page.DATASHEET.PrintFormatted, (int)_page.STATUS);

        /// <summary>
        ///     Gets the watermark filename.
        /// </summary>
        public string WatermarkFilename
        {
            get
            {
                // A null path means the image has not been built yet or the last build failed, so
                // a failed build is retried on the next access.
                if (_watermarkFilename == null)
                {
                    Image watermark = null;
                    try
                    {
                        watermark = MakeWatermark();
                    }
                    catch (Exception e)
                    {
                        // Callers receive null here and pass an empty string to Excel in its
                        // place.
                        Error = e;
                        return null;
                    }

                    _watermarkFilename = GlobalConfig.GetInstance().TEMPPATH + @"\TempWatermark" + _watermarkID +
                                         ".jpg";
                    // The counter advances only after a successful build, so failed builds consume
                    // no number.
                    _watermarkID++;
                    watermark.Save(_watermarkFilename);
                    // Only the in-memory bitmap is released; the file stays on disk for Excel
                    // until the finalizer deletes it.
                    watermark.Dispose();
                }

                return _watermarkFilename;
            }
        }

        /// <summary>
        ///     Gets the error.
        /// </summary>
        public static Exception Error
        {
            get => _error;
            set
            {
                // The message appears only while no error is stored, so repeated failures don't
                // raise repeated dialogs, although the newest exception still replaces the stored
                // one.
                if (_error == null)
                {
                    ExceptionMessage.getInstance().ShowMsg("Exception occurred while generating watermark.\n",
                        value, DatasheetFacade.GetInstance().Application.Hwnd);
                }

                _error = value;
            }
        }

        /// <summary>
        ///     Removes the watermark from a worksheet.
        /// </summary>
        /// <param name="worksheet">The worksheet.</param>
        public void RemoveWatermark(Worksheet worksheet)
        {
            worksheet.SetBackgroundPicture("");
        }

        /// <summary>
        ///     Gets the watermark text.
        /// </summary>
        public string WatermarkText => WatermarkTextMap[_page.STATUS];

        /// <summary>
        ///     Sets the header image.
        /// </summary>
        /// <param name="worksheet">The worksheet.</param>
        public void SetHeaderImage(Worksheet worksheet)
        {
            // The picture file must be assigned before the header text that references it.
            worksheet.PageSetup.CenterHeaderPicture.Filename = WatermarkFilename ?? "";
            // Uses Excel header codes: &C selects the center section and &G inserts the header
            // picture, with the line breaks pushing the picture down the page.
            worksheet.PageSetup.CenterHeader = "&C\n\n\n\n\n\n\n\n\n\n\n&G";
        }

        /// <summary>
        ///     Sets the background image.
        /// </summary>
        /// <param name="worksheet">The worksheet.</param>
        public void SetBackgroundImage(Worksheet worksheet)
        {
            worksheet.SetBackgroundPicture(WatermarkFilename ?? "");
        }

        private static Exception _error = null;

        private string _watermarkFilename;

        private Image MakeWatermark()
        {
            // Zoom is a percentage, so 85 becomes 0.85, and the template range's size is scaled to
            // match the window.
            double zoomRate = (double)_page.WORKSHEET.Application.ActiveWindow.Zoom / 100.0;
            Range r = RangeHelper.GetRangeFromIndices(_page.WORKSHEET, 1, 1, _page.TemplateMaxRow,
                _page.TemplateMaxColumn);
            int width = Convert.ToInt32(Convert.ToDouble(r.Width) * zoomRate);
            int height = Convert.ToInt32(Convert.ToDouble(r.Height) * zoomRate);

            if (_page.RepeatDirection == RepeatDirectionValues.Down)
            {
                // For downward-repeating pages the height is forced to 70% of the width, e.g.
                // width 600 gives height 420.
                height = width * 7 / 10;
            }

            Font drawFont = new Font("Times New Roman", 250, FontStyle.Bold);

            // The canvas is 4/3 of the target size in each direction, e.g. 600×420 becomes
            // 800×560. It is filled white because the 24-bit format has no alpha channel.
            Bitmap bitmap =
                new Bitmap(width * 4 / 3, height * 4 / 3,
                    System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            Graphics g = Graphics.FromImage(bitmap);
            using (Brush background = new SolidBrush(Color.White))
                g.FillRectangle(background, 0, 0, width * 4 / 3,
                    height * 4 / 3);
            SizeF size = g.MeasureString(WatermarkText, drawFont);
            double tan = Convert.ToDouble(height) / width;

            // The text is laid along the rectangle's diagonal: for 600×420, atan(0.7) ≈ 34.99°,
            // which truncates to 34.
            int angle = (int)(Math.Atan(tan) * 180 / 3.1415926);
            // Vertical extent of the text's bounding box once rotated by angle.
            int maxWidth = (int)(size.Width * Math.Sin(angle * 3.1415926 / 180) +
                                 size.Height * Math.Cos(angle * 3.1415926 / 180));
            // Unless repetition is ignored, the font shrinks from 250 points in 5-point steps
            // until the text fits the height. After the first step the extent is scaled by 0.8, so
            // the loop stops once 80% of it fits.
            if (_page.RepeatDirection != RepeatDirectionValues.RepeatIgnore)
            {
                while (maxWidth > height)
                {
                    // The replaced font is disposed as soon as its smaller successor exists.
                    Font largerFont = drawFont;
                    drawFont = new Font("Times New Roman", largerFont.Size - 5, FontStyle.Bold);
                    largerFont.Dispose();
                    size = g.MeasureString(WatermarkText, drawFont);
                    maxWidth = (int)((size.Width * Math.Sin(angle * 3.1415926 / 180) +
                                      size.Height * Math.Cos(angle * 3.1415926 / 180)) * 0.8);
                }
            }

            // Horizontal extent of the rotated text. It is shrunk the same way to fit the width,
            // whether or not the height loop ran.
            int orignalTextHeight =
                (int)(size.Width * Math.Cos(angle * 3.1415926 / 180) +
                      size.Height * Math.Sin(angle * 3.1415926 / 180));
            while (orignalTextHeight > width)
            {
                Font largerFont = drawFont;
                drawFont = new Font("Times New Roman", largerFont.Size - 5, FontStyle.Bold);
                largerFont.Dispose();
                size = g.MeasureString(WatermarkText, drawFont);
                orignalTextHeight =
                    (int)((size.Width * Math.Cos(angle * 3.1415926 / 180) +
                           size.Height * Math.Sin(angle * 3.1415926 / 180)) * 0.8);
            }

            // For wide areas, the origin is shifted by a fraction of the width and height chosen
            // from the height/width band. For example, 600×300 gives a ratio of 0.5, spaceRate
            // 0.25 and xRate 0.62, so the translation is (150, 186).
            if (width > height)
            {
                float spaceRate = 1;
                float xRate = 1;
                float brushRate = Convert.ToSingle(height) / width;
                if (brushRate >= 0.7)
                {
                    spaceRate = (1 - brushRate) / 2;
                    xRate = brushRate + 0.08F;
                }
                else if (brushRate >= 0.6 && brushRate < 0.7)
                {
                    spaceRate = (1 - brushRate) / 2;
                    xRate = brushRate + 0.1F;
                }
                else if (brushRate >= 0.5 && brushRate < 0.6)
                {
                    spaceRate = (1 - brushRate) / 2;
                    xRate = brushRate + 0.12F;
                }
                else if (brushRate >= 0.4 && brushRate < 0.5)
                {
                    spaceRate = (1 - brushRate) / 2;
                    xRate = brushRate + 0.15F;
                }
                else if (brushRate >= 0.3 && brushRate < 0.4)
                {
                    spaceRate = (1 - brushRate) / 2;
                    xRate = brushRate + 0.19F;
                }
                else if (brushRate >= 0.2 && brushRate < 0.3)
                {
                    spaceRate = (1 - brushRate) / 2;
                    xRate = 0.8F - brushRate;
                }
                else if (brushRate >= 0.1 && brushRate < 0.2)
                {
                    spaceRate = (1 - brushRate) / 2;
                    xRate = 0.6F - brushRate;
                }
                else if (brushRate < 0.1)
                {
                    spaceRate = (1 - brushRate) / 2;
                    xRate = 0.5F - brushRate;
                }

                g.TranslateTransform(Convert.ToSingle(width * spaceRate), Convert.ToSingle(height * xRate));
            }
            else
            {
                // For tall or square areas, the text starts at the bottom-left corner.
                g.TranslateTransform(0, Convert.ToSingle(height));
            }

            // GDI+ rotates clockwise for positive angles, so 360 − angle tilts the text upward
            // from left to right along the diagonal.
            g.RotateTransform(360 - angle);
            // The alpha of 235 blends the gray text slightly with the white fill.
            using (Brush textBrush = new SolidBrush(Color.FromArgb(235, 180, 180, 180)))
                g.DrawString(WatermarkText, drawFont, textBrush, 0, 0);
            g.Dispose();
            drawFont.Dispose();
            return bitmap;
        }

        /// <summary>
        /// A status missing from this map makes WatermarkText throw KeyNotFoundException, which
        /// WatermarkFilename catches and records in Error.
        /// </summary>
        private static readonly
            Dictionary<DatasheetStatus, string> WatermarkTextMap =
                new Dictionary<DatasheetStatus, string>
                {
                    { DatasheetStatus.CURRENT, CommonUtil.DRAFT },
                    { DatasheetStatus.CHECKED, CommonUtil.CHECKED },
                    { DatasheetStatus.SUBMITTED, CommonUtil.SUBMITTED },
                    { DatasheetStatus.ISSUED, CommonUtil.ISSUED }
                };

        /// <summary>
        /// Runs only when the garbage collector finalizes the instance, so when the file is removed
        /// is not controlled by the worksheet.
        /// </summary>
        ~Watermark()
        {
            try
            {
                if (_watermarkFilename != null)
                {
                    File.Delete(_watermarkFilename);
                }
            }
            catch (IOException)
            {
                /* File is in use by Excel. Either the datasheets that use this TempWatermark.jpg have been closed
                 * and Excel just hasn't released the file, or a current datasheet is using it. Either way we can't
                 * delete it right now. */
            }
        }
    }
}
