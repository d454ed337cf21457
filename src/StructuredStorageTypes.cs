using System;

namespace LorriNor
{
    /// <summary>S_OK and S_FALSE of the structured storage calls.</summary>
    internal enum HResult
    {
        Ok = 0,
        False = 1
    }

    /// <summary>An OLE object that cannot be kept in a sketch field.</summary>
    internal class STSException : Exception
    {
        public STSException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The 22-byte archive header written before a sketch's storage body: 18 header bytes, then the body length.
    /// The reader (SketchAreaOle) skips exactly these 22 bytes.
    /// </summary>
    internal class CArchivePrefix
    {
        private const int PREFIXLENGTH = 22;
        private readonly uint m_bodyLength;

        public CArchivePrefix(uint bodyLength)
        {
            m_bodyLength = bodyLength;
        }

        public byte[] GetBytes()
        {
            byte[] bytes = new byte[PREFIXLENGTH];
            BitConverter.GetBytes(m_bodyLength).CopyTo(bytes, PREFIXLENGTH - 4);
            return bytes;
        }
    }
}
