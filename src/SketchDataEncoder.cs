using System.Linq;
using System.Text;

namespace LorriNor
{
    /// <summary>
    /// Encode data in the format: !R{picture filename length}:{picture filename}{picture data length}
    /// R{attachment filename length}:{attachment filename}{attachment data length}P{ole data length}!
    /// followed by pictureBase64 + fileBase64 + oleFileBase64
    /// </summary>
    public class SketchDataEncoder
    {
        /// <summary>
        /// Encode the picture and attachment files' content into string format
        /// </summary>
        /// <param name="PictureFilePath">The picture file path</param>
        /// <param name="PictureFileName">The picture file name</param>
        /// <param name="AttachmentFilePath">The Attachment file path</param>
        /// <param name="AttachmentFileName">The Attachment file name</param>
        /// <param name="OleFilePath">The Ole file path</param>
        public static string Encode(string PictureFilePath, string PictureFileName, string AttachmentFilePath, string AttachmentFileName, string OleFilePath)
        {
            DecoderClass coder = new DecoderClass();
            string sPictureBase64 = string.Empty, sFileBase64 = string.Empty, sOleFileBase64 = string.Empty;

            StringBuilder buf = new StringBuilder();

            if (!string.IsNullOrEmpty(PictureFilePath))
            {
                sPictureBase64 = coder.Encode(PictureFilePath);
            }

            if (!string.IsNullOrEmpty(AttachmentFilePath))
            {
                sFileBase64 = coder.Encode(AttachmentFilePath);
            }

            if (!string.IsNullOrEmpty(OleFilePath))
            {
                sOleFileBase64 = coder.Encode(OleFilePath);
            }            

            // The header is written only when a picture or attachment exists. OLE-only input
            // yields bare base64, which the parser reads as old-format OLE data; with no input at
            // all the result is empty.
            if (!string.IsNullOrEmpty(sPictureBase64) || !string.IsNullOrEmpty(sFileBase64))
            {
                string sPictureFileName = PictureFileName ?? string.Empty;
                string sAttachmentFileName = AttachmentFileName ?? string.Empty;
                // A picture "a.png" with 8 base64 characters and no attachment or OLE gives
                // "!R5:a.png8R0:0P0!". Lengths count base64 characters, not bytes.
                buf.AppendFormat("!R{0}:{1}{2}R{3}:{4}{5}P{6}!", sPictureFileName.Length, sPictureFileName, sPictureBase64.Length,
                                                                    sAttachmentFileName.Length, sAttachmentFileName, sFileBase64.Length,
                                                                    sOleFileBase64.Length);
            }

            // The blocks follow in the order picture, attachment, OLE; the parser's offsets depend
            // on this order.
            if (sPictureBase64.Length > 0)
            {
                buf.Append(sPictureBase64);
            }

            if (sFileBase64.Length > 0)
            {
                buf.Append(sFileBase64);
            }

            if (sOleFileBase64.Length > 0)
            {
                buf.Append(sOleFileBase64);
            }

            return buf.ToString();
        }
    }
}
