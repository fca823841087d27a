/*
 * Collects a firmware image sent in chunks for one port, verifies it by CRC and tracks the state
 * of the resulting update. Callers go Init with a 4-byte size, then AddFilePart repeatedly, then
 * IsStreamComplete with a 4-byte CRC. Most failed checks call Clear, which drops the port and
 * data, so the transfer must start again from Init. After verification GetBuffer returns the
 * image. SetUpdateState, SetDateTime and CheckStatus then follow the programming run, and
 * CheckStatus asks Server.s_oPortList to restart an update when SetDateTime has not been called
 * for a while.
 */
using GartarioServiceLibrary;
using GartarioServiceLibrary.Data;
using GartarioServiceLibrary.FirmwareFile;
using GartarioServiceLibrary.HelperClass;
using GartarioServiceLibrary.Management;
using GartarioWCFLibrary.FirmwareFile;

using System;

using System.IO;

namespace GartarioServiceLibrary.Service.WCF
{
    /// <summary>
    /// The class FileUpdate
    /// </summary>
    public class FileUpdate
    {
        //
        // Port name
        private string m_strPortName = "";

        //
        // Returncode
        private ReturnCode m_oRC_State = ReturnCode.FirmwareUpdateClear;

        //
        // Datetime
        private DateTime m_oDateTime = DateTime.Now;


        /// <summary>
        /// One retry counter per update step; PortUpdate takes this array over, so the counts
        /// carry over when an update is started again.
        /// </summary>
        public int[] m_anErrorCount = new Int32[7];

        //
        // Steam length
        private uint m_unFileSize = 0;

        //
        // Actual stream position
        private uint m_unInPos = 0;

        //
        // Memory stream buffer
        private byte[] m_aucFileBuffer = null;

        //
        // Memory stream
        private MemoryStream m_oMemoryStream = null;

        /// <summary>
        /// Percentage passed on by InformUpdateFirmware. It is kept across Clear and only replaced
        /// by a SetUpdateState call whose percent is not 255.
        /// </summary>
        private byte m_ucInformPercent = 0;

        /// <summary>
        /// Resets the transfer but leaves m_anErrorCount, m_oDateTime and m_ucInformPercent
        /// untouched.
        /// </summary>
        private void Clear()
        {
            m_strPortName = "";
            m_unFileSize = 0;
            m_unInPos = 0;
            m_aucFileBuffer = null;
            m_oMemoryStream = null;
            m_oRC_State = ReturnCode.FirmwareUpdateClear;
        }

        /// <summary>
        /// Initialize a new file transfer
        /// </summary>
        /// <param name="strPortName">The port name</param>
        /// <param name="aucData">The data</param>
        /// <returns>ReturnCode: OK on success, else error code</returns>
        internal ReturnCode Init(string strPortName, byte[] aucData)
        {
            // Clearing first means even a rejected Init ends the previous transfer, and later
            // parts fail until a valid Init arrives.
            Clear();
            if (aucData.Length != 4)
            {
                return ReturnCode.OrderDataLength;
            }

            m_strPortName = strPortName;

            // Total expected bytes, decoded from the 4 bytes by Helper.GetIntFromArray.
            m_unFileSize = Helper.GetIntFromArray(aucData, 0);

            m_aucFileBuffer = null;
            m_oMemoryStream = new MemoryStream();

            m_oRC_State = ReturnCode.FirmwareUpdateIsInit;

            return ReturnCode.OK;
        }

        /// <summary>
        /// Get the file buffer
        /// </summary>
        public byte[] GetBuffer()
        {
            return m_aucFileBuffer;
        }

        /// <summary>
        /// Add a file part
        /// </summary>
        /// <param name="strPortName">The port name</param>
        /// <param name="aucData">The data</param>
        /// <returns>ReturnCode: OK on success, else error code</returns>
        internal ReturnCode AddFilePart(string strPortName, byte[] aucData)
        {
            // A chunk naming another port aborts the transfer in progress as well.
            if (!m_strPortName.Equals(strPortName))
            {
                Clear();
                return ReturnCode.OrderLocation;
            }

            if (m_oMemoryStream == null)
            {
                Clear();
                return ReturnCode.OrderState;
            }

            if (aucData.Length < 1)
            {
                Clear();
                return ReturnCode.OrderDataLength;
            }

            // The sum is uint plus int, which C# computes as long, so it cannot wrap. Example:
            // size 1000 with 900 received accepts a 100-byte chunk but rejects and clears on a
            // 150-byte one.
            if (m_unFileSize < m_unInPos + aucData.Length)
            {
                Clear();
                return ReturnCode.OrderDataLength;
            }

            try
            {
                m_oMemoryStream.Write(aucData, 0, aucData.Length);
            }
            catch
            {
                Clear();
                return ReturnCode.FirmwareError;
            }

            // IsStreamComplete requires this count to equal the announced size exactly.
            m_unInPos += (uint)aucData.Length;

            return ReturnCode.OK;
        }

        /// <summary>
        /// Is the stream complete. Check all parameter and CRC checksum
        /// </summary>
        /// <param name="strPortName">The port name</param>
        /// <param name="aucData">Data buffer</param>
        /// <returns>ReturnCode: OK on success, else error code</returns>
        internal ReturnCode IsStreamComplete(string strPortName, byte[] aucData)
        {
            if (!m_strPortName.Equals(strPortName))
            {
                Clear();
                return ReturnCode.OrderLocation;
            }

            if (m_oMemoryStream == null)
            {
                Clear();
                return ReturnCode.OrderState;
            }

            if (m_unFileSize != m_unInPos)
            {
                Clear();
                return ReturnCode.OrderState;
            }

            if (aucData.Length != 4)
            {
                Clear();
                return ReturnCode.OrderDataLength;
            }

            uint unCRC = Helper.GetIntFromArray(aucData, 0);

            // The buffer is set before the CRC checks, so GetBuffer returns the data even when
            // verification fails.
            m_aucFileBuffer = m_oMemoryStream.ToArray();

            CRC32_Firmware oCRC32_table = new CRC32_Firmware();

            // Two checks: CalcCRC over the whole image must return 0, and GetCRC must then match
            // the value the client sent.
            if (oCRC32_table.CalcCRC(m_aucFileBuffer, 0, (int)m_unFileSize) != 0)
            {
                // A CRC failure does not call Clear, so port, buffer and state are kept.
                return ReturnCode.FirmwareCRCFileTransfer;
            }

            if (unCRC != oCRC32_table.GetCRC())
            {
                return ReturnCode.FirmwareCRCFileTransfer;
            }

            return ReturnCode.OK;
        }

        /// <summary>
        /// Set the actual update state
        /// </summary>
        /// <param name="oRC">Returncode</param>
        internal void SetUpdateState(ReturnCode oRC, byte ucInformPercent=255)
        {            
            m_oRC_State = oRC;
            // 255 means keep the previous percentage, and it is the default when no percent is
            // given.
            if (255 != ucInformPercent) { m_ucInformPercent = ucInformPercent; }
        }

        internal ReturnCode GetUpdateState(string strPortName)
        {
            if (!m_strPortName.Equals(strPortName))
            {
                // A query for another port gets OrderLocation and leaves the state unchanged.
                return ReturnCode.OrderLocation;
            }

            return m_oRC_State;
        }

        internal ReturnCode CheckStatus()
        {
            if (m_oRC_State == ReturnCode.FirmwareUpdateIsRunning)
            {
                // Example: 12 s since the last SetDateTime with an unknown port asks for a restart
                // and keeps running, while at 21 s the state becomes FirmwareError. m_oDateTime is
                // not refreshed here, so every call after 5 s asks for a restart again.
                TimeSpan aTimeSpan = DateTime.Now - m_oDateTime;
                if (aTimeSpan.TotalSeconds > 5)
                {
                    if (Server.s_oPortList.UpdateFirmwareRestart(m_strPortName, this) == ReturnCode.Unknown_Port)
                    {
                        if (aTimeSpan.TotalSeconds > 20)
                        {
                            SetUpdateState(ReturnCode.FirmwareError);
                        }
                    }
                }
            }
            else if (m_oRC_State == ReturnCode.FirmwareUpdateIsProgrammingFlash)
            {
                // Same 5 s and 20 s rule as the running state.
                TimeSpan aTimeSpan = DateTime.Now - m_oDateTime;
                if (aTimeSpan.TotalSeconds > 5)
                {
                    if (Server.s_oPortList.UpdateFirmwareRestart(m_strPortName, this) == ReturnCode.Unknown_Port)
                    {
                        if (aTimeSpan.TotalSeconds > 20)
                        {
                            SetUpdateState(ReturnCode.FirmwareError);
                        }
                    }
                }
            }

            // Returns the state after any change to FirmwareError made above.
            return m_oRC_State;
        }

        public void SetDateTime()
        {
            m_oDateTime = DateTime.Now;
        }

        /// <summary>
        /// Inform firmware update service is done
        /// </summary>
        public void InformUpdateFirmware()
        {
            Inform aInform = new Inform();
            // Reports the port, the current state and the last stored percentage.
            aInform.InformUpdateFirmware(m_strPortName, m_oRC_State, m_ucInformPercent);
        }
    }
}
