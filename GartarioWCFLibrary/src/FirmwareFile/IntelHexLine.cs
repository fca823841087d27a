/*
 * Parses and checks one Intel HEX record line. SetNewLine clears the earlier fields and checks the
 * characters. ParseLine then decodes the hex pairs, verifies the checksum and validates record
 * types 0, 1, 4 and 5. The results are byte count, address offset, type, data and, for type 4, the
 * shifted base address, which IntelHex reads.
 */
namespace GartarioWCFLibrary.FirmwareFile
{
    using System;
    using System.Linq;
    using System.Text.RegularExpressions;
    using GartarioWCFLibrary.Model;

    public class IntelHexLine
    {
        internal byte m_ucByteCount;
        internal int m_nAdressePart;
        internal long m_lAdresseStart;
        internal byte m_ucTyp;
        internal byte m_ucCRC;
        internal byte[] m_aucDatenfeld = new byte[0];
        protected string m_strLine = "";

        internal IntelHexLine()
        {
        }

        // Kontrolle der Zeichen
        private ReturnCode CheckChars()
        {
            // ist Doppelpunkt am Anfang
            if (m_strLine.IndexOf(":") != 0)
                return ReturnCode.FirmwareLineNoColon;

            // ist nur 1 Doppelpunkt massgebend
            if (m_strLine.IndexOf(":", 1) > 0)
                return ReturnCode.FirmwareLineToManyColon;

            // sind nur gueltige Zeichen enthalten
            if (!Regex.IsMatch(m_strLine, @"^[a-zA-Z0-9:]+$"))
                return ReturnCode.FirmwareLineWrongChar;
            // Letters beyond A to F pass this check. They make Convert.ToByte throw in ParseLine,
            // which ReadNextLine reports as FirmwareException.
            return ReturnCode.OK;
        }

        // alle Variable loeschen
        private void ClearAll()
        {
            m_strLine = "";
            m_ucByteCount = 0;
            m_nAdressePart = 0;
            m_lAdresseStart = 0;
            // 0xFF matches none of the handled record types.
            m_ucTyp = 0xFF;
            m_aucDatenfeld = null;
            m_ucCRC = 0;
        }

        // neue Zeile umsetzen
        public ReturnCode SetNewLine(string strLine)
        {
            ClearAll();
            m_strLine = strLine;
            ReturnCode oReturnCode = CheckChars();
            if (oReturnCode != ReturnCode.OK)
                return oReturnCode;
            oReturnCode = ParseLine();
            if (oReturnCode != ReturnCode.OK)
                return oReturnCode;
            return ReturnCode.OK;
        }

        // Zeile parsen
        private ReturnCode ParseLine()
        {
            int i;
            // A colon followed by whole hex pairs has an odd length. For example, the end-of-file
            // record ":00000001FF" has 11 characters, which decode to 5 bytes.
            char[] achChars = m_strLine.ToArray();
            // Laenge der Zeile(mind. nur ein geradzahliges Vielfaches in Bytes)
            if ((achChars.Length & 1) == 0)
                return ReturnCode.FirmwareLineLength;
            // Bytes auslesen
            byte[] aucBytes = new byte[(achChars.Length - 1) / 2];
            for (i = 0; i < aucBytes.Length; i++)
            {
                aucBytes[i] = CharsToByte(achChars[1 + i * 2], achChars[2 + i * 2]);
            }
            // einzelne Bestandteile einer Zeile auslesen
            if (aucBytes.Length < 5 || aucBytes.Length < 5 + aucBytes[0])
                return ReturnCode.FirmwareLineLength;
            m_ucByteCount = aucBytes[0];
            m_nAdressePart = (aucBytes[1] << 8) + aucBytes[2];
            m_ucTyp = aucBytes[3];
            m_aucDatenfeld = new byte[m_ucByteCount];
            for (i = 0; i < m_ucByteCount; i++)
                m_aucDatenfeld[i] = aucBytes[4 + i];
            // After the loop i equals m_ucByteCount, so the checksum is the byte at index 4 plus
            // the count.
            m_ucCRC = aucBytes[4 + i];
            // CRC Pruefung
            byte ucCRC = 0;
            // The checksum is the two's complement of the byte sum. For ":00000001FF", 00+00+00+01
            // = 1 and 0-1 as a byte is 0xFF, which matches.
            for (i = 0; i < (4 + m_ucByteCount); i++)
                ucCRC += aucBytes[i];
            ucCRC = (byte)(0 - ucCRC);
            if (ucCRC != m_ucCRC)
                return ReturnCode.FirmwareLineCRC;

            // Kontrolle des Inhalts
            switch (m_ucTyp)
            {
                case 0: // Code
                    break;
                case 1: // Ende
                    break;
                case 4: // Bereich
                    if (m_ucByteCount != 2)
                        return ReturnCode.FirmwareLineLength;
                    if (m_nAdressePart != 0)
                        return ReturnCode.FirmwareLineAddress;
                    // The two data bytes give the upper 16 address bits. For example, 00 01
                    // becomes 0x0001, which the shift turns into 0x00010000.
                    m_lAdresseStart = ((long)m_aucDatenfeld[0] << 8) + m_aucDatenfeld[1];
                    m_lAdresseStart <<= 16;
                    if (m_lAdresseStart < 0)
                        return ReturnCode.FirmwareLineAddress;
                    break;
                case 5: // Startadresse
                    if (m_ucByteCount != 4)
                        return ReturnCode.FirmwareLineLength;
                    if (m_nAdressePart != 0)
                        return ReturnCode.FirmwareLineAddress;
                    break;
                default:
                    return ReturnCode.FirmwareLineTyp;
            }
            return ReturnCode.OK;
        }

        // Umwandlung von 2 Zeichen in ein Byte
        private byte CharsToByte(char c1, char c2)
        {
            return Convert.ToByte(c1.ToString() + c2.ToString(), 16);
        }
    }
}
