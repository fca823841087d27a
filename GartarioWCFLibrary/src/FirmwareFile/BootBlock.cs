/*
 * Parses and checks a boot block from a firmware image. SetData reads a big-endian length and CRC
 * from the first 8 bytes and verifies that CRC with CRC32_Firmware. It then decodes the mode and a
 * packed date and time, and fills the FIRMWARE_MAX-entry table of FirmwareBlock objects, each
 * non-empty one checking its own image data. ulAddressStart is only passed through to the entries,
 * which use it to turn flash addresses into array offsets; the first failing ReturnCode ends
 * parsing.
 */
using GartarioWCFLibrary.HelperClass;
using GartarioWCFLibrary.Model;
using System;

namespace GartarioWCFLibrary.FirmwareFile
{
    public class BootBlock
    {
        public const int FIRMWARE_MAX = 32;

        internal uint m_unBootBlockLength;
        internal uint m_unBootBlockCRC;
        internal uint m_unBootMode;
        internal uint m_unBootBlockDate;
        internal uint m_unBootBlockTime;
        internal DateTime m_oDateTime;

        internal FirmwareBlock[] m_aoFirmwareBlock;

        internal BootBlock()
        {
            ClearAll();
        }

        private void ClearAll()
        {
            m_unBootBlockLength = 0;
            m_unBootBlockCRC = 0;
            m_unBootMode = 0;
            m_unBootBlockDate = 0;
            m_unBootBlockTime = 0;
            m_aoFirmwareBlock = new FirmwareBlock[FIRMWARE_MAX];
        }

        internal ReturnCode SetData(byte[] aucData, ulong ulAddressStart)
        {
            int nI;
            ReturnCode enRC;
            CRC32_Firmware oCRC32 = new CRC32_Firmware();

            ClearAll();
            m_unBootBlockLength = Helper.GetIntFromArray(aucData, 0);
            m_unBootBlockCRC = Helper.GetIntFromArray(aucData, 4);
            // The CRC covers m_unBootBlockLength bytes starting right after the length and CRC
            // fields, so it also protects the mode and date fields read below.
            enRC = oCRC32.CalcCRC(aucData, 8, (int)m_unBootBlockLength);
            if (enRC != ReturnCode.OK)
            {
                return enRC;
            }
            if (oCRC32.GetCRC() != m_unBootBlockCRC)
            {
                return ReturnCode.FirmwareCRCBootBlock;
            }
            m_unBootMode = Helper.GetIntFromArray(aucData, 8);
            m_unBootBlockDate = Helper.GetIntFromArray(aucData, 12);
            m_unBootBlockTime = Helper.GetIntFromArray(aucData, 16);
            // The year is big-endian in bytes 12–13, followed by month, day, hour, minute and
            // second, and byte 19 holds hundredths, so 45 gives 450 ms; DateTime throws on
            // out-of-range parts, and that exception leaves SetData.
            m_oDateTime = new DateTime((aucData[12] << 8) + aucData[13], aucData[14], aucData[15], aucData[16], aucData[17], aucData[18], aucData[19] * 10);

            for (nI = 0; nI < FIRMWARE_MAX; nI++)
            {
                m_aoFirmwareBlock[nI] = new FirmwareBlock();
                // Entries start at offset 64 and are 64 bytes apart, so entry 2 sits at 192; after
                // an error the remaining slots stay null.
                enRC = m_aoFirmwareBlock[nI].SetData(aucData, 64 + nI * 16 * 4, ulAddressStart);
                if (enRC != ReturnCode.OK)
                {
                    return enRC;
                }
            }
            return ReturnCode.OK;
        }
    }
}
