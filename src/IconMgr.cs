/*
 * Loads an image embedded in this assembly and turns it into an OLE IPictureDisp. GetIcon scans
 * the manifest resource names for the first one ending with the requested name. It reads .ico
 * resources through Icon and .bmp or .png ones as bitmaps, then hands the result to ConvertImage.
 * Any other name returns null.
 */
using System;
using System.Text;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

namespace LorriNor
{
    internal class IconMgr
    {
        System.Reflection.Assembly thisAssembly = System.Reflection.Assembly.GetExecutingAssembly();
        string[] resources = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceNames();

        public stdole.IPictureDisp GetIcon(string resourceName)
        {
            foreach (string resource in this.resources)
            {
                if (resource.EndsWith(resourceName))
                {

                    using (BinaryReader br = new BinaryReader(this.thisAssembly.GetManifestResourceStream(resource)))
                    if (br != null)
                    {
                        if (resourceName.ToUpper().EndsWith(".ICO"))
                        {
                            using (Icon icon = new Icon(br.BaseStream))
                            using (Bitmap bitmap = icon.ToBitmap())
                                return ConvertImage.Convert(bitmap);
                        }
                        else if (resourceName.ToUpper().EndsWith(".BMP") || resourceName.ToUpper().EndsWith(".PNG"))
                        {


                            using (Bitmap bm = new Bitmap(br.BaseStream))
                            {
                                // Every pixel with the top-left pixel's colour becomes
                                // transparent, so the background colour must be in that corner.
                                bm.MakeTransparent(bm.GetPixel(0, 0));
                                return ConvertImage.Convert(bm);
                            }
                        }
                    }
                }
            }
            return null;
        }

    }

    /// <summary>
    /// Derives from AxHost only to reach its protected static GetIPictureDispFromPicture; the
    /// private constructor keeps it from being instantiated.
    /// </summary>
    sealed internal class ConvertImage : AxHost
    {
        private ConvertImage()
            : base(null)
        {
        }
        public static stdole.IPictureDisp Convert(System.Drawing.Image image)
        {
            return (stdole.IPictureDisp)AxHost.GetIPictureDispFromPicture(image);
        }
    }
}
