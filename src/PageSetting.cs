/*
 * Reads an Excel worksheet's page setup to give a printable page height in points and a scale
 * ratio based on the sheet's print zoom. GetPaperHeight maps the paper size to a fixed height and
 * subtracts the vertical margins. GetCoordinateRatio reads the zoom, using Excel 4 macros when the
 * sheet is set to fit to pages, and may rewrite the page setup as a side effect. The two methods
 * share no state.
 */
using System;
using Excel = Microsoft.Office.Interop.Excel;

namespace LorriNor
{
    class PageSetting
    {
        #region 获得布局页面区域
        /// <summary>
        /// 获得打印页面的高度（单位：point）
        /// 按纸张尺寸取得页面高度，再减去上下边白区域
        /// </summary>
        /// <param name="worksheet"></param>
        /// <returns></returns>
        public double GetPaperHeight(Excel.Worksheet worksheet)
        {
            double pageHeight = 0;
            Excel.PageSetup pageSetup = worksheet.PageSetup;
            double topMargin = pageSetup.TopMargin;
            double bottomMargin = pageSetup.BottomMargin;
            // Tabloid and 11x17 share one value, 11 × 72 + 0.099 = 792.099 points before margins.
            if (pageSetup.PaperSize == Excel.XlPaperSize.xlPaper11x17 || pageSetup.PaperSize == Excel.XlPaperSize.xlPaperTabloid)
            {
                pageHeight = 11.0 * 72.0 + 0.099;
            }
            else if (pageSetup.PaperSize == Excel.XlPaperSize.xlPaperA4)
            {
                pageHeight = 595.35;
            }
            else if (pageSetup.PaperSize == Excel.XlPaperSize.xlPaperLetter)
            {
                // This works out to 8.5 × 72 + 0.0765 = 612.0765 points before margins.
                pageHeight = 8.5 * 72.0 + 0.0765;
            }
            else
            {
                //不认识的打印尺寸都按A4尺寸设计
                pageHeight = 595.35;
            }
            // Margins come from the sheet, so A4 with 72-point top and bottom margins gives 595.35
            // − 144 = 451.35.
            pageHeight -= topMargin;
            pageHeight -= bottomMargin;
            return pageHeight;
        }

        /// <summary>
        ///修正坐标转换比
        /// </summary>
        /// <param name="worksheet">需要修正的工作表</param>
        /// <returns>坐标转换比</returns>
        public double GetCoordinateRatio(Excel.Worksheet worksheet, int repeatDirection)
        {
            int zoom;
            try
            {
                // Zoom is a Boolean when the sheet scales to fit a page count instead of a
                // percentage, so the percentage has to be obtained another way.
                if (string.Compare(worksheet.PageSetup.Zoom.GetType().ToString(), "System.Boolean", true) == 0)
                {
                    int pagesTallNum = 0;
                    int pagesWideNum = 0;
                    string pagesTall;
                    string pagesWide;
                    // A Boolean here means no page count is set in that direction, and #N/A is
                    // kept so the restoring PAGE.SETUP call leaves that direction unconstrained.
                    if (string.Compare(worksheet.PageSetup.FitToPagesWide.GetType().ToString(), "System.Boolean", true) == 0)
                    {
                        pagesWide = "#N/A";
                    }
                    else
                    {
                        pagesWideNum = (int)worksheet.PageSetup.FitToPagesWide;
                        pagesWide = pagesWideNum.ToString();
                    }

                    if (string.Compare(worksheet.PageSetup.FitToPagesTall.GetType().ToString(), "System.Boolean", true) == 0)
                    {
                        pagesTall = "#N/A";
                    }
                    else
                    {
                        pagesTallNum = (int)worksheet.PageSetup.FitToPagesTall;
                        pagesTall = pagesTallNum.ToString();
                    }

                    Excel.Application app = worksheet.Application;

                    //PAGE.SETUP([cells],[headerText],[footerText],[leftMargin],[rightMargin],[topMargin],[bottomMargin],[header],[footer],[hCenter],[vCenter],[orientation],[start],[paperSize],[scale],[pages] )
                    app.ExecuteExcel4Macro("PAGE.SETUP(,,,,,,,,,,,,{#N/A,#N/A})");
                    zoom = Convert.ToInt32(app.ExecuteExcel4Macro("GET.DOCUMENT(62)"));
                    app.ExecuteExcel4Macro("PAGE.SETUP(,,,,,,,,,,,,{" + pagesWide + "," + pagesTall + "})");
                }
                else
                {
                    zoom = (int)worksheet.PageSetup.Zoom;
                }
                // The zoom is read before RepeatIgnore forces one page wide and tall, so the
                // returned ratio reflects the zoom from before that change.
                if (repeatDirection == RepeatDirectionValues.RepeatIgnore)
                {
                    worksheet.PageSetup.Zoom = false;
                    worksheet.PageSetup.FitToPagesWide = 1;
                    worksheet.PageSetup.FitToPagesTall = 1;
                }
            }
            catch (Exception) //对于嵌在word中的Excel是不能正确取得打印信息的
            {
                // A failure anywhere in the try block, including the page setup writes, falls back
                // to 100 percent.
                zoom = 100;
            }
            // The ratio scales linearly with zoom, so 80 percent gives 3.52777 × 80 / 100 =
            // 2.822216 and the fallback gives 3.52777.
            return 3.52777 * zoom / 100.0;
        }

        #endregion

        #region 无限纸张(废弃)
        /// <summary>
        /// 打印设置为无限页面
        /// </summary>
        /// <param name="worksheet"></param>
        public void SetInfinitePage(Excel.Worksheet worksheet)
        {
        }
        #endregion
    }
}
