using System;
using System.Linq;
using System.Text;
using System.IO;

namespace LorriNor
{
    /// <summary>
    /// Parser for sketch data 
    /// </summary>
    public class SketchDataParser
    {
        /// <summary>
        /// Get the picture file's command
        /// </summary>
        public char PictureCommand;
        /// <summary>
        /// Get Attachment file's command
        /// </summary>
        public char FileCommand;

        /// <summary>
        /// Get the OleObject file's command
        /// </summary>
        public char OleFileCommand;
        /// <summary>
        /// Get the picture file's length
        /// </summary>
        public int PictureLength;

        /// <summary>
        /// Get the attachment file's length
        /// </summary>
        public int FileLength;

        /// <summary>
        /// Get the OleObject file's length
        /// </summary>
        public int OleFileLength;

        /// <summary>
        /// Get Picture file name
        /// </summary>
        public String PictureFileName { get; private set; }

        /// <summary>
        /// Get file name
        /// </summary>
        public String AttachmentFileName { get; private set; }

        /// <summary>
        /// Get the start index of the picture data
        /// </summary>
        public int DataBeginIndex;
        /// <summary>
        /// Construct a new sketch data parser
        /// </summary>
        /// <param name="data">The received sketch data</param>
        public SketchDataParser(string data)
        {
            // With no data, every length stays 0 and both file names stay null.
            if (String.IsNullOrEmpty(data))
            {
                return;
            }

            // Without a leading '!', the whole string counts as OLE data and DataBeginIndex stays
            // 0.
            if (data[0] != '!')
            {
                //old sketch format
                OleFileLength = data.Length;
                OleFileCommand = 'R';
                return;
            }
            // The closing '!' must lie within the first 2048 characters. Index 0, the opening '!',
            // is never taken as the close.
            int nPos = -1;
            // the header ends at its last '!' (a file name may hold one; the base64 data after it holds none)
            for (int i = Math.Min(data.Length, 2048) - 1; i > 0; i--)
            {
                if (data[i] == '!')
                {
                    nPos = i;
                    break;
                }
            }

            if (nPos == -1)
            {
                throw new InvalidDataException("Received sketch data format is invalid");
            }

            string sHeader = data.Substring(0, nPos);

            DataBeginIndex = nPos + 1;

            nPos = 1;
            // Command characters are read by position and not checked. For "!R5:a.png8R0:0P0!" the
            // commands are 'R', 'R' and 'P'.
            PictureCommand = sHeader[nPos++];
            StringBuilder buf = new StringBuilder();

            for (; nPos < sHeader.Length && Char.IsDigit(sHeader[nPos]); nPos++)
            {
                buf.Append(sHeader[nPos]);
            }

            int nFileNameLength = int.Parse(buf.ToString());
            // Skips the ':' after the name length.
            nPos++;

            // The name is cut by its length, so it may contain digits, ':' or '!'.
            PictureFileName = sHeader.Substring(nPos, nFileNameLength);
            nPos += nFileNameLength;


            buf.Clear();
            for (; nPos < sHeader.Length && Char.IsDigit(sHeader[nPos]); nPos++)
            {
                buf.Append(sHeader[nPos]);
            }

            // int.Parse throws FormatException when no digits stand at this position.
            PictureLength = Int32.Parse(buf.ToString());

            FileCommand = sHeader[nPos++];
            buf.Clear();
            for (; nPos < sHeader.Length && Char.IsDigit(sHeader[nPos]); nPos++)
            {
                buf.Append(sHeader[nPos]);
            }

            nFileNameLength = Int32.Parse(buf.ToString());
            nPos++;

            AttachmentFileName = sHeader.Substring(nPos, nFileNameLength);
            nPos += nFileNameLength;

            buf.Clear();
            for (; nPos < sHeader.Length && Char.IsDigit(sHeader[nPos]); nPos++)
            {
                buf.Append(sHeader[nPos]);
            }

            FileLength = Int32.Parse(buf.ToString());

            OleFileCommand = sHeader[nPos++];
            buf.Clear();
            for (; nPos < sHeader.Length && Char.IsDigit(sHeader[nPos]); nPos++)
            {
                buf.Append(sHeader[nPos]);
            }

            OleFileLength = Int32.Parse(buf.ToString());

            // All three blocks must fit after the header; trailing characters beyond them are
            // allowed.
            if (DataBeginIndex + PictureLength + FileLength + OleFileLength > data.Length)
            {
                throw new InvalidDataException("Received sketch data format is invalid");
            }
        }
    }
}
