/*
 * Computes a 32-bit CRC over firmware bytes by packing them big-endian into 4-byte words and
 * folding each word into the register with a table step that handles 4 bits per lookup. CalcCRC
 * resets the state and feeds the requested range through NextByte, after which callers read the
 * register with GetCRC; NextInt and NextLong fold whole words directly. The register starts at
 * 0xffffffff, and GetCRC returns it with no final transformation.
 */
using GartarioWCFLibrary.Model;

namespace GartarioWCFLibrary.FirmwareFile
{
    class CRC32_Firmware
    {
        private uint m_unCRC;
        private uint m_unLength;
        /// <summary>
        /// m_unPart collects up to three bytes between words, and m_nPos counts them.
        /// </summary>
        private uint m_unPart;
        private int m_nPos;

        public void ResetCRC()
        {
            m_unCRC = 0xffffffff;
            m_unLength = 0;
            m_nPos = 0;
            m_unPart = 0;
        }

        public uint GetCRC()
        {
            return m_unCRC;
        }

        /// <summary>
        /// Reads past the array end return 0xff for up to three bytes and then fail: with 100
        /// bytes, start 96 and length 8, bytes 100–102 are padding and byte 103 returns
        /// FirmwareError. Only whole 4-byte words reach the CRC, so a length of 10 covers 8 bytes.
        /// A negative start throws on indexing and yields FirmwareCRCException.
        /// </summary>
        public ReturnCode CalcCRC(byte[] aucData, int nPosStart, int nLength)
        {
            int nPos;

            ResetCRC();
            try
            {
                for (nPos = 0; nPos < nLength; nPos++)
                {
                    if (nPosStart + nPos < aucData.Length)
                    {
                        NextByte(aucData[nPosStart + nPos]);
                    }
                    else
                    {
                        if (nPosStart + nPos < aucData.Length + 3)
                        {
                            NextByte(0xff);
                        }
                        else
                        {
                            return ReturnCode.FirmwareError;
                        }
                    }
                }
            }
            catch
            {
                return ReturnCode.FirmwareCRCException;
            }
            return ReturnCode.OK;
        }

        void NextByte(uint unIn)
        {
            // A value above 0xff acts as a flush, padding the pending partial word with 0xff until
            // it completes.
            if (unIn > 0xff)
            {
                while (m_nPos > 0)
                {
                    NextByte(0xff);
                }
                return;
            }
            m_unPart = (m_unPart << 8) + unIn;
            m_nPos++;
            if (m_nPos > 3)
            {
                m_unCRC = Crc32Fast(m_unCRC, m_unPart);
                m_unLength++;
                m_nPos = 0;
                m_unPart = 0;
            }
        }

        public void NextInt(uint unIn)
        {
            m_unCRC = Crc32Fast(m_unCRC, unIn);
            m_unLength++;
        }

        public void NextLong(ulong ulIn)
        {
            m_unCRC = Crc32Fast(m_unCRC, (uint)(ulIn >> 32));
            m_unLength++;
            m_unCRC = Crc32Fast(m_unCRC, (uint)(ulIn & 0xffffffff));
            m_unLength++;
        }

        public uint Crc32Fast(uint unCrc, uint unData)
        {
            uint[] Crc32Lookup = {
0x00000000, 0x04C11DB7, 0x09823B6E, 0x0D4326D9,
0x130476DC, 0x17C56B6B, 0x1A864DB2, 0x1E475005,
0x2608EDB8, 0x22C9F00F, 0x2F8AD6D6, 0x2B4BCB61,
0x350C9B64, 0x31CD86D3, 0x3C8EA00A, 0x384FBDBD };

            // Each of the eight steps shifts out the top nibble and XORs in its table entry, so
            // the eight steps together consume all 32 bits.
            unCrc ^= unData;
            unCrc = (unCrc << 4) ^ Crc32Lookup[unCrc >> 28];
            unCrc = (unCrc << 4) ^ Crc32Lookup[unCrc >> 28];
            unCrc = (unCrc << 4) ^ Crc32Lookup[unCrc >> 28];
            unCrc = (unCrc << 4) ^ Crc32Lookup[unCrc >> 28];
            unCrc = (unCrc << 4) ^ Crc32Lookup[unCrc >> 28];
            unCrc = (unCrc << 4) ^ Crc32Lookup[unCrc >> 28];
            unCrc = (unCrc << 4) ^ Crc32Lookup[unCrc >> 28];
            unCrc = (unCrc << 4) ^ Crc32Lookup[unCrc >> 28];
            return unCrc;
        }
    }
}
