using System;
using System.IO;
using System.Linq;
using Xunit;

namespace LorriNor.Tests
{
    public class CodecTests
    {
        [Fact]
        public void TemplateFileComesBackFromItsBase64Text()
        {
            // Multiplying by 7 and casting to byte wraps modulo 256. Because 7 is odd, the first
            // 256 values already hit every byte value, so the file holds all 0..255 (for example,
            // i = 37 gives 259, stored as 3).
            byte[] bytes = Enumerable.Range(0, 1000).Select(i => (byte)(i * 7)).ToArray();
            string source = Path.GetTempFileName(), target = Path.GetTempFileName();
            File.WriteAllBytes(source, bytes);
            DecoderClass coder = new DecoderClass();
            string text = coder.Encode(source);
            // Encode must give exactly the standard Base64 of the file's bytes, so any Base64
            // reader can take the text.
            Assert.Equal(Convert.ToBase64String(bytes), text);
            coder.DecodeToFile(text, target, 1);
            Assert.Equal(bytes, File.ReadAllBytes(target));
        }

        [Fact]
        public void LongTitleIsShortenedWithEllipsisAndKeepsTheId()
        {
            // The brackets, the colon and the arrow are all rewritten. The expected start and end
            // below show "[" becoming "(", ": " becoming ", " and "->" becoming " to ".
            string title = "Pump [P-101]: " + new string('x', 200) + " -> end";
            string newTitle;
            new Datasheet().TruncateTitle(title, out newTitle);
            Assert.StartsWith("(Pump (P-101), xxx", newTitle);
            Assert.Contains("...", newTitle);
            // The title carries no id here, so the kept tail ends in an empty "DatasheetID="
            // before the extension.
            Assert.EndsWith("x  to  end(DatasheetID=)).xlsm", newTitle);
            Assert.True(newTitle.Length < 120);
        }

        [Fact]
        public void SketchDataReadsBackWhatWasWritten()
        {
            string picture = Path.GetTempFileName(), attachment = Path.GetTempFileName();
            File.WriteAllBytes(picture, new byte[] { 1, 2, 3, 4, 5 });
            File.WriteAllText(attachment, "spec sheet");
            // With no OLE file, OleFileLength is 0. The picture and the attachment text then sit
            // back to back from DataBeginIndex on.
            string data = SketchDataEncoder.Encode(picture, "pump.bmp", attachment, "spec.txt", null);
            SketchDataParser parser = new SketchDataParser(data);
            Assert.Equal("pump.bmp", parser.PictureFileName);
            Assert.Equal("spec.txt", parser.AttachmentFileName);
            Assert.Equal(Convert.ToBase64String(new byte[] { 1, 2, 3, 4, 5 }), data.Substring(parser.DataBeginIndex, parser.PictureLength));
            Assert.Equal(Convert.ToBase64String(File.ReadAllBytes(attachment)), data.Substring(parser.DataBeginIndex + parser.PictureLength, parser.FileLength));
            Assert.Equal(0, parser.OleFileLength);
            // Cutting off three characters must be refused, so the lengths in the header have to
            // match the data that follows.
            Assert.Throws<InvalidDataException>(() => new SketchDataParser(data.Substring(0, data.Length - 3)));
            // A "!" in a file name has to survive. A null attachment with an empty name leaves
            // only the picture.
            data = SketchDataEncoder.Encode(picture, "pump!v2.bmp", null, "", null);
            parser = new SketchDataParser(data);
            Assert.Equal("pump!v2.bmp", parser.PictureFileName);
            Assert.Equal(Convert.ToBase64String(new byte[] { 1, 2, 3, 4, 5 }), data.Substring(parser.DataBeginIndex, parser.PictureLength));
        }
    }
}
