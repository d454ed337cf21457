/*
 * Converts between files and base64 text using the standard 64-character alphabet. The constructor
 * builds a 256-entry table from character code to 6-bit value. DecodeToFile walks the text four
 * characters at a time and writes up to three bytes per group to a new file; DecodeToFileA feeds
 * it the text of an encoded file. The two Encode overloads read a file three bytes at a time and
 * emit four characters per group, padding a short last group with '='. ReadZTFTemplate and
 * SaveZTFTemplate read and write a whole text file unchanged.
 */
using System;
using System.Text;
using System.IO;

namespace LorriNor
{
    class DecoderClass
    {
        const string base64Digits = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
        /// <summary>
        /// Maps a byte to its 6-bit digit value, to 254 for a byte that is not a base64 digit, or
        /// to 255 for the '=' pad.
        /// </summary>
        private byte[] decodeTable = new Byte[256];
        public DecoderClass()
        {
            // Initialize the blanket with 254, which means
            // character does not represent a base64 digit
            for (int i = 0; i < decodeTable.GetLength(0); i++)
            {
                decodeTable[i] = 254;
            }

            for (int i = 0; i < 64; i++)
            {
                decodeTable[(int)base64Digits[i]] = (byte)i;
                // The same value is stored at the code with bit 7 set, so such a byte decodes like
                // the plain digit.
                decodeTable[((int)base64Digits[i]) | 0x80] = (byte)i;
                // Set the high bit anyway. Since this base64 values do
                // not use high-bit-set characters, we do not need to 
                // worry about using '&' operation to ensure the lookup
                // table does not jump-out of index.
            }
            // 255 equals Byte.MaxValue, which DecodeToFile tests to detect padding.
            decodeTable[(int)'=']       = 255;
            decodeTable[((int)'=')|128] = 255;
        }
        /// <summary>
        /// Decodes string to file
        /// </summary>
        /// <param name="buf">String to be decoded to file</param>
        /// <param name="fileName">Filename, to which the string to be decoded</param>
        public void DecodeToFile(string buf, string fileName, int bDecode)
        {
            // Base64 digits and '=' are single ASCII bytes in UTF-8, so each byte indexes the
            // table directly.
            byte[] bufASCII = System.Text.Encoding.UTF8.GetBytes(buf);
            byte[] decodeBuf = new byte[4];

            // FileMode.Create replaces any existing file of that name.
            using (FileStream fs = new FileStream(fileName,  FileMode.Create, FileAccess.Write, FileShare.None))
            {
                // Steps four characters at a time; a trailing group of one to three characters is
                // not decoded.
                for (int pos = 0; pos <= bufASCII.GetLength(0) - 4; pos += 4)
                {
                    // Convert the i-th letter to its lookup byte code.
                    // Read 4 bytes from buf.
                    for (int i = 0; i < 4; i++)
                    {
                        decodeBuf[i] = decodeTable[bufASCII[pos + i]];
                    }

                    // Now, prepare the 3 bytes of data from these 4 bytes.
                    // Indicate the last byte of our data will be 3 bytes, otherwise
                    // set it to 2 bytes, if '===' pattern appears, it will be set to one.
                    // Also, any trailing '=' is not necesary for the decoding process.
                    int bytesInBuffer = 4;
                    int output_elements = 3;
                    byte[] outputBuffer = new byte[3];

                    // A pad in the last slot leaves two output bytes, and a pad in the third slot
                    // as well leaves one. Pads are set to 0 so the shifts below add no bits.
                    if (Byte.MaxValue == decodeBuf[3])
                    {
                        decodeBuf[3] = 0;
                        bytesInBuffer--;
                        output_elements--;
                    }
                    if (Byte.MaxValue == decodeBuf[2])
                    {
                        decodeBuf[2] = 0;
                        bytesInBuffer--;
                        output_elements--;
                    }
                    // Rebuilds bytes from the four 6-bit values. For "TWE=" the values 19, 22, 4
                    // and a pad give (19<<2)|(22>>4)=77 and ((22<<4)&0xFF)|(4>>2)=97, so 'M' and
                    // 'a' are written. A compound shift on a byte keeps only the low eight bits,
                    // which drops bits already used.
                    outputBuffer[0] = decodeBuf[0];
                    outputBuffer[0] <<= 2;
                    byte tempHigh = decodeBuf[1];
                    tempHigh >>= 4;
                    tempHigh &= 0x03;
                    outputBuffer[0] |= tempHigh;
                    outputBuffer[1] = decodeBuf[1];
                    outputBuffer[1] <<= 4;
                    tempHigh = decodeBuf[2];
                    tempHigh >>= 2;
                    tempHigh &= 0x0F;
                    outputBuffer[1] |= tempHigh;
                    outputBuffer[2] = decodeBuf[2];
                    outputBuffer[2] <<= 6;
                    tempHigh = decodeBuf[3];
                    tempHigh &= 0x3F;
                    outputBuffer[2] |= tempHigh;

                    fs.Write(outputBuffer, 0, output_elements);
                }


                fs.Close();
            }
        }

        public void DecodeToFileA(string enCodedFileName, string deCodedFileName)
        {
            StreamReader encodedFileReader = new StreamReader(enCodedFileName);
            string buf = encodedFileReader.ReadToEnd();
            encodedFileReader.Close();
            DecodeToFile(buf, deCodedFileName, 1);
        }

        public string ReadZTFTemplate(string encodedFileName)
        {
            StreamReader encodedFileReader = new StreamReader(encodedFileName);
            string buf = encodedFileReader.ReadToEnd();
            encodedFileReader.Close();
            return buf;
        }
		public void SaveZTFTemplate(string encodedFileName, string ztf)
		{
			// Passing false overwrites any existing file rather than appending.
			StreamWriter encodedFileWriter = new StreamWriter(encodedFileName, false);
			encodedFileWriter.Write(ztf);
			encodedFileWriter.Close();
		}

		public void Encode(string inFileName, string encodedFileName)
        {
            using (FileStream inFileStream = new FileStream(inFileName, FileMode.Open, FileAccess.Read))
            using (StreamWriter encodedFileWriter = new StreamWriter(encodedFileName))
            {
                byte[] bufIn = new byte[3];
                int total = 0;
                // Each read fills up to three bytes, and total is how many were read. bufIn is
                // zeroed after every group, so a short final read encodes zeros in the unused
                // slots.
                while ((total = inFileStream.Read(bufIn, 0, bufIn.GetLength(0))) > 0)
                {
                        byte[] bufOut = new byte[4];
                        for (int i = 0; i < bufIn.GetLength(0); i++)
                        {
                            // Splits the three bytes into four 6-bit values, each masked with 0x3F
                            // so it indexes base64Digits.
                            bufOut[0] = bufIn[0];
                            bufOut[0] >>= 2;

                            bufOut[1] = bufIn[0];
                            bufOut[1] <<= 4;
                            byte readIn = bufIn[1];
                            readIn >>= 4;
                            readIn &= 0x0F;
                            bufOut[1] |= readIn;
                            bufOut[1] &= 0x3F;

                            bufOut[2] = bufIn[1];
                            bufOut[2] <<= 2;
                            readIn = bufIn[2];
                            readIn >>= 6;
                            readIn &= 0x03;
                            bufOut[2] |= readIn;
                            bufOut[2] &= 0x3F;

                            bufOut[3] = bufIn[2];
                            bufOut[3] &= 0x3F;
                        }
                        // Writes total+1 digits and then 3-total pads. One input byte gives two
                        // digits and "==", two bytes give three digits and "=", and three give
                        // four digits.
                        for (int i = 0; i <= total; i++)
                        {
                            encodedFileWriter.Write(base64Digits[bufOut[i]]);
                        }
                        for (int i = total; i < bufIn.GetLength(0); i++)
                        {
                            encodedFileWriter.Write('=');
                        }
                        bufIn[0] = 0;
                        bufIn[1] = 0;
                        bufIn[2] = 0;
                }
                inFileStream.Close();
                encodedFileWriter.Close();
            }
        }

        public string Encode(string inFileName)
        {
            StringBuilder encodedContent = new StringBuilder();

            using (FileStream inFileStream = new FileStream(inFileName, FileMode.Open, FileAccess.Read))
            {
                byte[] bufIn = new byte[3];
                byte[] bufOut = new byte[4];
                char[] outBuffer = new char[4];
                int total = 0;
                // Example: a final read of the single byte 77 gives 77>>2=19 and
                // ((77<<4)&0xFF)&0x3F=16, which are digits 'T' and 'Q'. The padding below then
                // makes the group "TQ==".
                while ((total = inFileStream.Read(bufIn, 0, bufIn.GetLength(0))) > 0)
                {
                        bufOut[0] = bufIn[0];
                        bufOut[0] >>= 2;

                        bufOut[1] = bufIn[0];
                        bufOut[1] <<= 4;
                        byte readIn = bufIn[1];
                        readIn >>= 4;
                        readIn &= 0x0F;
                        bufOut[1] |= readIn;
                        bufOut[1] &= 0x3F;

                        bufOut[2] = bufIn[1];
                        bufOut[2] <<= 2;
                        readIn = bufIn[2];
                        readIn >>= 6;
                        readIn &= 0x03;
                        bufOut[2] |= readIn;
                        bufOut[2] &= 0x3F;

                        bufOut[3] = bufIn[2];
                        bufOut[3] &= 0x3F;


                        outBuffer[0] = base64Digits[bufOut[0]];
                        outBuffer[1] = base64Digits[bufOut[1]];
                        outBuffer[2] = base64Digits[bufOut[2]];
                        outBuffer[3] = base64Digits[bufOut[3]];

                        // Digits that come only from zero fill are replaced by '=': two for a
                        // one-byte group and one for a two-byte group.
                        if (total == 1)
                        {
                            outBuffer[2] = '=';
                            outBuffer[3] = '=';
                        }
                        else if (total == 2)
                        {
                            outBuffer[3] = '=';
                        }

                        encodedContent.Append(outBuffer);

                        bufIn[0] = 0;
                        bufIn[1] = 0;
                        bufIn[2] = 0;
                }
            }
            // The result is one string with no line breaks.
            return encodedContent.ToString();
        }

    }
}
