/*
 * Reads an Intel HEX firmware image from a stream into one contiguous byte array and parses its
 * boot-block data. ReadAll makes two passes over the stream. The first pass feeds each record to
 * AddAddressArea to find the lowest and highest addresses. The second pass allocates a buffer for
 * that range, pre-filled with 0xFF, and AddCode copies the data records into it. Type 4 records
 * set the shared base m_lAddress in both passes. After a successful read, CheckFirmware and
 * GetFirmwareInfo parse the boot block from the start of the buffer, and GetFirmwarePart returns
 * slices of it.
 */
namespace GartarioWCFLibrary.FirmwareFile
{
    using System;
    using System.IO;
    using GartarioWCFLibrary.Model;

    public class IntelHex
    {
        private StreamReader m_oStreamReader;
        private Stream m_oStream;
        /// <summary>
        /// Base address from the last type 4 record, already shifted into the upper 16 bits. It
        /// stays -1 until such a record is read, and data records that come before one are
        /// rejected.
        /// </summary>
        protected long m_lAddress = -1;
        protected long m_lAddressStart = -1;
        /// <summary>
        /// The value -1 means no data record has been seen yet. Otherwise it is one past the last
        /// byte of the highest record, because AddAddressArea computes it as record start plus byte
        /// count.
        /// </summary>
        protected long m_lAddressEnd = -1;
        protected byte[] m_aucData;
        protected IntelHexLine m_oIntelHexLine = new IntelHexLine();
        protected BootBlock m_oBootBlock = new BootBlock();
        public long lAddressStart
        {
            get { return m_lAddressStart; }
        }
        public long lAddressEnd
        {
            get { return m_lAddressEnd; }
        }
        public long lAddressBootblockEnd
        {
            // Computed as a fixed offset from the image start, not from the boot block's own
            // length field.
            get { return m_lAddressStart + 64 + 2048; }
        }
        public long lAddressFirmwareStart
        {
            // Reads the first firmware block of the boot block as last parsed by SetData, so it is
            // only meaningful after CheckFirmware or GetFirmwareInfo has run.
            get { return (long)m_oBootBlock.m_aoFirmwareBlock[0].m_ulFlashSourceAdr; }
        }

        // *** Helper *************************************************
        protected void ClearAll()
        {
            // Resets the address range and the buffer before a new load. The stream, the current
            // line and the boot block are left as they are.
            m_lAddress = -1;
            m_lAddressStart = -1;
            m_lAddressEnd = -1;
            m_aucData = null;
        }

        // Oeffnen einer Datei als Stream
        public bool OpenStream(Stream oStream)
        {
            m_oStream = oStream;
            // An existing reader is reused, so call CloseStream before opening a different stream.
            if (m_oStreamReader == null)
            {
                try
                {
                    m_oStreamReader = new StreamReader(m_oStream);
                }
                catch
                {
                    m_oStreamReader = null;
                    return false;
                }
            }
            return true;
        }
        // Schliessen des Stream
        public void CloseStream()
        {
            if (m_oStreamReader != null)
            {
                try
                {
                    m_oStreamReader.Close();
                }
                catch { }
                m_oStreamReader = null;
            }
        }

        // Daten(Firmware) und Adressbereich im Intel-Hex-Format lesen
        protected ReturnCode ReadAll()
        {
            // Starts as FirmwareError, so an empty stream, which skips the first loop entirely,
            // returns that error.
            ReturnCode oReturnCode = ReturnCode.FirmwareError;
            try
            {
                m_oStream.Position = 0;
                while (!m_oStreamReader.EndOfStream)
                {
                    oReturnCode = ReadNextLine();
                    if (oReturnCode != ReturnCode.OK)
                        break;
                    oReturnCode = AddAddressArea();
                    if (oReturnCode != ReturnCode.OK)
                        break;
                }
                if (oReturnCode == ReturnCode.OK)
                {
                    // Rewinds for the second pass, which fills a buffer sized from the range found
                    // in the first pass.
                    m_oStream.Position = 0;
                    // For example, a single 16-byte record at 0x1000 gives start 0x1000 and end
                    // 0x1010. The buffer then has 17 bytes, and any byte not written by a record
                    // keeps the value 0xFF.
                    m_aucData = new byte[m_lAddressEnd - m_lAddressStart + 1];
                    for (int i = 0; i < m_aucData.Length; i++)
                    {
                        m_aucData[i] = 0xFF;
                    }
                    while (!m_oStreamReader.EndOfStream)
                    {
                        oReturnCode = ReadNextLine();
                        if (oReturnCode != ReturnCode.OK)
                            break;
                        oReturnCode = AddCode();
                        if (oReturnCode != ReturnCode.OK)
                            break;
                    }
                }
            }
            catch
            {
                return ReturnCode.FirmwareException;
            }
            return oReturnCode;
        }

        // Naechste Zeile aus der Datei lesen
        private ReturnCode ReadNextLine()
        {
            string strLine = "";
            ReturnCode oReturnCode;
            if (m_oStreamReader != null)
            {
                try
                {
                    // The parsed fields are stored in m_oIntelHexLine, where AddAddressArea and
                    // AddCode read them. An exception during reading or parsing becomes
                    // FirmwareException.
                    strLine = m_oStreamReader.ReadLine();
                    oReturnCode = m_oIntelHexLine.SetNewLine(strLine);
                }
                catch
                {
                    oReturnCode = ReturnCode.FirmwareException;
                }
            }
            else
                return ReturnCode.OK;
            return oReturnCode;
        }

        // Firmware-Teil an Byte-Stelle und Anzahl
        public byte[] GetFirmwarePart(long lArryPos, int nLength)
        {
            byte[] aucResult = new byte[nLength];
            // Returns null when nothing has been loaded or when the requested range runs past the
            // end of the buffer.
            if (m_aucData == null || m_aucData.Length < (lArryPos + nLength))
                return null;
            for (int i = 0; i < nLength; i++)
            {
                aucResult[i] = m_aucData[lArryPos + i];
            }
            return aucResult;
        }

        // Ueberpruefen, ob die Informationen ueber die Firmware im FirmwareFile und HexFile uebereinstimmen
        public ReturnCode CheckFirmware(Firmware oFirmware)
        {
            // The stored boot block address must equal the lowest address in the file.
            if (oFirmware.ulBootBlockAdr != (ulong)m_lAddressStart)
                return ReturnCode.FirmwareLineAddress;
            // Rejects the file when the stored program block ends before the image end.
            if ((oFirmware.ulProgramBlockAdr + oFirmware.unProgramBlockLength) < (ulong)m_lAddressEnd)
                return ReturnCode.FirmwareLineAddress;
            
            // Parses the boot block from the loaded buffer, then compares the firmware ID of its
            // first firmware block with the stored one.
            ReturnCode oReturnCode = m_oBootBlock.SetData(m_aucData, (ulong)m_lAddressStart);
            if (oReturnCode != ReturnCode.OK)
                return oReturnCode;

            if (oFirmware.unFirmwareID != m_oBootBlock.m_aoFirmwareBlock[0].m_unFWID)
                return ReturnCode.FirmwareIDWrong;
            return ReturnCode.OK;
        }

        // Ueberpruefen, ob die aktuelle Firmware mit in der Datenbank gespeicherten Firmware identisch(gleicher Firmware–Version) ist
        public bool IsDateTimeSame(Firmware oFirmware)
        {
            // Same firmware version means the boot block's timestamp equals the stored timestamp
            // under ==.
            if (oFirmware.oDateTime == m_oBootBlock.m_oDateTime)
                return true;

            return false;
        }

        // Adressanfang und -ende bestimmen
        protected ReturnCode AddAddressArea()
        {
            // Type 0 widens the range, type 4 sets the base, and types 1 and 5 are accepted with
            // no effect; any other type fails. For example, base 0x00010000 plus a record at
            // offset 0x0100 with 16 bytes gives start 0x00010100 and end 0x00010110.
            switch (m_oIntelHexLine.m_ucTyp)
            {
                case 0: // Code
                    if (m_lAddress < 0)
                        return ReturnCode.FirmwareLineAddress;
                    long lAdr = m_lAddress + m_oIntelHexLine.m_nAdressePart;
                    if (m_lAddressStart < 0 || lAdr < m_lAddressStart)
                        m_lAddressStart = lAdr;
                    lAdr += m_oIntelHexLine.m_ucByteCount;
                    if (lAdr > m_lAddressEnd)
                        m_lAddressEnd = lAdr;
                    break;
                case 1: // Ende
                    break;
                case 4: // Bereich
                    m_lAddress = m_oIntelHexLine.m_lAdresseStart;
                    break;
                case 5: // Startadresse
                    break;
                default:
                    return ReturnCode.FirmwareLineTyp;
            }
            return ReturnCode.OK;
        }

        // Daten-Speicher aufbauen
        protected ReturnCode AddCode()
        {
            // Each data record must lie inside the range found in the first pass, and its bytes
            // are copied to an index relative to m_lAddressStart. For example, with start
            // 0x00010100, a record at 0x00010110 lands at index 0x10.
            switch (m_oIntelHexLine.m_ucTyp)
            {
                case 0: // Code
                    if (m_lAddress < 0)
                        return ReturnCode.FirmwareLineAddress;
                    long lAdr = m_lAddress + m_oIntelHexLine.m_nAdressePart;
                    if (m_lAddressStart < 0 || lAdr < m_lAddressStart)
                        return ReturnCode.FirmwareLineAddress;
                    if ((lAdr + m_oIntelHexLine.m_ucByteCount) > m_lAddressEnd)
                        return ReturnCode.FirmwareLineAddress;
                    lAdr -= m_lAddressStart;
                    for (int i = 0; i < m_oIntelHexLine.m_ucByteCount; i++)
                    {
                        if ((lAdr + i) >= m_aucData.Length)
                            return ReturnCode.FirmwareLineAddress;
                        m_aucData[lAdr + i] = m_oIntelHexLine.m_aucDatenfeld[i];
                    }
                    break;
                case 1: // Ende
                    break;
                case 4: // Bereich
                    m_lAddress = m_oIntelHexLine.m_lAdresseStart;
                    break;
                case 5: // Startadresse
                    break;
                default:
                    return ReturnCode.FirmwareLineTyp;
            }
            return ReturnCode.OK;
        }

        internal Firmware GetFirmwareInfo()
        {
            // Requires a successful ReadAll, because it parses m_aucData. It returns null when
            // SetData fails or any step throws.
            Firmware oFirmware = new Firmware();
            try
            {
                ReturnCode oReturnCode = m_oBootBlock.SetData(m_aucData, (ulong)m_lAddressStart);
                if (oReturnCode != ReturnCode.OK)
                    return null;

                oFirmware.SetFirmwareID(m_oBootBlock.m_aoFirmwareBlock[0].m_unFWID);
                oFirmware.SetBootBlock((ulong)m_lAddressStart, m_oBootBlock.m_unBootBlockLength);
                oFirmware.SetProgramBlock((ulong)lAddressFirmwareStart, 0xFFFFFFFF);
                oFirmware.SetDateTime(m_oBootBlock.m_oDateTime);
            }
            catch
            {
                return null;
            }

            return oFirmware;
        }
    }
}
