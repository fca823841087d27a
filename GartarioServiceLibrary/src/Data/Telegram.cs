// Telegram frame (all multi-byte values big-endian):
//
//   request:  F0 | FC | L | [link 5 bytes, only if L = 1] | CB | LEN_HI LEN_LO | DATA (LEN bytes) | 0F
//   reply:    F0 | FC | CB | STATUS | LEN_HI LEN_LO | DATA (LEN bytes) | 0F
//
// F0 / 0F are GlobalConstant.START_CONDITION / STOP_CONDITION. FC is the function code of the
// request, L says whether the 5 link bytes (group sub-device, instance, group param assembly,
// assembly instance, param; 255 = unset) follow. CB is the control byte set by SetCB; the device
// echoes FC and CB in its reply. STATUS 0 is OK; any other status s is ReturnCode 0x1100 + s
// (1 Data, 2 DataLength, 3 FC, 4 Datalogger, 5 CommandStarted, 6 CommandRunning,
// 7 BOOTLOADER_IDNotSet, 8 BOOTLOADER_VersionUnknown). The data is length-delimited, so no byte
// inside it is escaped. A reply whose start, FC, CB or stop byte does not fit is refused (ERROR).
using System;
using System.Text;
using GartarioServiceLibrary.Management;

namespace GartarioServiceLibrary.Data
{
    /// <summary>
    /// One telegram: the request to a device and the reply that comes back for it
    /// </summary>
    public class Telegram
    {
        private const int c_nReplyHeader = 6;       // F0 FC CB STATUS LEN_HI LEN_LO

        public int nRetryCounter = 0;
        public int nRetryCounterMax = 3;

        private FC m_oFC;
        private Link m_oLink;
        private byte[] m_aucDataOut;
        private byte m_ucCB;

        private byte[] m_aucIn = new byte[c_nReplyHeader];
        private int m_nInCount;
        private byte[] m_aucDataIn;
        private ReturnCode m_oStatus;

        public Telegram(FC oFC) : this(oFC, null, 0, null)
        {
        }

        public Telegram(FC oFC, Link oLink) : this(oFC, oLink, 0, null)
        {
        }

        public Telegram(FC oFC, ushort usLen, byte[] aucData) : this(oFC, null, usLen, aucData)
        {
        }

        public Telegram(FC oFC, Link oLink, ushort usLen, byte[] aucData)
        {
            m_oFC = oFC;
            m_oLink = oLink;
            // only len bytes of the buffer are payload
            m_aucDataOut = new byte[usLen];
            if (aucData != null)
            {
                Array.Copy(aucData, m_aucDataOut, Math.Min(usLen, aucData.Length));
            }
            ClearInput();
        }

        /// <summary>
        /// Prepares a new attempt: the reply is cleared and the retry counter advanced
        /// </summary>
        public void ClearTelegram()
        {
            nRetryCounter++;
            ClearInput();
        }

        private void ClearInput()
        {
            m_nInCount = 0;
            m_aucDataIn = null;
            m_oStatus = ReturnCode.UNKNOWN;
        }

        public void SetCB(byte ucCB)
        {
            m_ucCB = ucCB;
        }

        public byte[] GetOutput()
        {
            int nLinkLen = (m_oLink != null) ? 5 : 0;
            byte[] aucOut = new byte[7 + nLinkLen + m_aucDataOut.Length];
            int nPos = 0;

            aucOut[nPos++] = GlobalConstant.START_CONDITION;
            aucOut[nPos++] = (byte)m_oFC;
            aucOut[nPos++] = (byte)(nLinkLen > 0 ? 1 : 0);
            if (m_oLink != null)
            {
                Array.Copy(m_oLink.GetArray(), 0, aucOut, nPos, 5);
                nPos += 5;
            }
            aucOut[nPos++] = m_ucCB;
            aucOut[nPos++] = (byte)(m_aucDataOut.Length >> 8);
            aucOut[nPos++] = (byte)m_aucDataOut.Length;
            Array.Copy(m_aucDataOut, 0, aucOut, nPos, m_aucDataOut.Length);
            nPos += m_aucDataOut.Length;
            aucOut[nPos] = GlobalConstant.STOP_CONDITION;
            return aucOut;
        }

        /// <summary>
        /// Takes the next byte of the reply. Returns true while more bytes are expected.
        /// </summary>
        public bool SetNewInput(byte ucData)
        {
            if (m_oStatus != ReturnCode.UNKNOWN)
            {
                return false;
            }
            if (m_nInCount < c_nReplyHeader)
            {
                m_aucIn[m_nInCount++] = ucData;
                if (((m_nInCount == 1) && (ucData != GlobalConstant.START_CONDITION))
                    || ((m_nInCount == 2) && (ucData != (byte)m_oFC))
                    || ((m_nInCount == 3) && (ucData != m_ucCB)))
                {
                    m_oStatus = ReturnCode.ERROR;
                    return false;
                }
                if (m_nInCount == c_nReplyHeader)
                {
                    m_aucDataIn = new byte[(m_aucIn[4] << 8) | m_aucIn[5]];
                }
                return true;
            }
            int nPos = m_nInCount - c_nReplyHeader;
            m_nInCount++;
            if (nPos < m_aucDataIn.Length)
            {
                m_aucDataIn[nPos] = ucData;
                return true;
            }
            if (ucData != GlobalConstant.STOP_CONDITION)
            {
                m_oStatus = ReturnCode.ERROR;
                return false;
            }
            m_oStatus = (m_aucIn[3] == 0) ? ReturnCode.OK : (ReturnCode)(0x1100 + m_aucIn[3]);
            return false;
        }

        /// <summary>
        /// Status of the reply; UNKNOWN while no complete reply came, ERROR for a broken frame
        /// </summary>
        public ReturnCode GetStatus()
        {
            return m_oStatus;
        }

        /// <summary>
        /// Data of a complete reply, else null
        /// </summary>
        public byte[] GetDataIn()
        {
            if ((m_oStatus == ReturnCode.UNKNOWN) || (m_oStatus == ReturnCode.ERROR))
            {
                return null;
            }
            return m_aucDataIn;
        }

        public string GetDebugInfo()
        {
            StringBuilder oSB = new StringBuilder();
            oSB.Append("FC=" + m_oFC + " CB=" + m_ucCB + " Retry=" + nRetryCounter + "/" + nRetryCounterMax + " Status=" + m_oStatus);
            if (m_oLink != null)
            {
                oSB.Append(" Link=" + BitConverter.ToString(m_oLink.GetArray()));
            }
            oSB.Append(" Out=" + BitConverter.ToString(m_aucDataOut));
            if (m_aucDataIn != null)
            {
                oSB.Append(" In=" + BitConverter.ToString(m_aucDataIn));
            }
            return oSB.ToString();
        }
    }
}
