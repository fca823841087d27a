/*
 * Reads one 64-byte slot of the boot block's firmware table and verifies the image data that slot
 * describes. SetData decodes the slot fields big-endian and treats an ID of 0xffffffff as an empty
 * slot that passes without checks; otherwise it runs CRC32_Firmware over the flash range and
 * compares the result with the stored CRC.
 */
using GartarioWCFLibrary.HelperClass;
using GartarioWCFLibrary.Model;

namespace GartarioWCFLibrary.FirmwareFile
{
    public class FirmwareBlock
    {
        internal uint m_unFWID;
        internal uint m_unFlashLength;
        internal ulong m_ulFlashSourceAdr;
        internal ulong m_ulFlashDestimationAdr;
        internal uint m_unCRC;

        internal FirmwareBlock()
        {
            ClearAll();
        }

        private void ClearAll()
        {
            m_unFWID = 0xffffffff;
            m_unFlashLength = 0;
            m_ulFlashSourceAdr = 0;
            m_ulFlashDestimationAdr = 0;
            m_unCRC = 0;
        }

        internal ReturnCode SetData(byte[] aucData, int nPos, ulong ulAddressStart)
        {
            ReturnCode enRC;
            CRC32_Firmware oCRC32;

            oCRC32 = new CRC32_Firmware();
            ClearAll();
            m_unFWID = Helper.GetIntFromArray(aucData, nPos);
            if (m_unFWID == 0xffffffff) { return ReturnCode.OK; } // letzter Eintrag bzw. nicht mehr belegt

            m_unFlashLength = Helper.GetIntFromArray(aucData, nPos + 4);
            m_ulFlashSourceAdr = Helper.GetLongFromArray(aucData, nPos + 8);
            m_ulFlashDestimationAdr = Helper.GetLongFromArray(aucData, nPos + 16);
            m_unCRC = Helper.GetIntFromArray(aucData, nPos + 24);

            // The flash source address minus the image start address gives the array offset, so
            // source 0x08004000 with start 0x08000000 checks m_unFlashLength bytes from offset
            // 0x4000.
            enRC = oCRC32.CalcCRC(aucData, (int)(m_ulFlashSourceAdr - ulAddressStart), (int)m_unFlashLength);
            if (enRC != ReturnCode.OK)
            {
                return enRC;
            }
            if (oCRC32.GetCRC() != m_unCRC)
            {
                // A mismatch here returns the same error code as a boot block CRC failure.
                return ReturnCode.FirmwareCRCBootBlock;
            }
            return ReturnCode.OK;
        }
    }
}
