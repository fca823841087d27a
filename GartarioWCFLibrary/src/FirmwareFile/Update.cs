/*
 * Sends a raw firmware file to one device location through ModelAccess as three orders:
 * UpdateClear with the file length, UpdateFilePart in blocks of at most 1024 bytes in file order,
 * and UpdateStart with a CRC32 of the whole file. DoUpdate runs these steps in sequence, stops at
 * the first code that is not OK and returns that code.
 */
namespace GartarioWCFLibrary.FirmwareFile
{
    using System;
    using System.IO;
    using GartarioWCFLibrary.ExternalController;
    using GartarioWCFLibrary.HelperClass;
    using GartarioWCFLibrary.Model;

    internal class Update
    {
        private string m_strFile;
        private FileStream m_oStream;
        private byte[] m_aucData;
        private ModelAccess m_oModelAccess;
        private string m_strLocation = "";

        internal ReturnCode DoUpdate(ModelAccess oModelAccess, string strLocation, string strFile)
        {
            // The fields are overwritten on each call, so one instance serves one update at a
            // time.
            m_strFile = strFile;
            m_oModelAccess = oModelAccess;
            m_strLocation = strLocation;
            ReturnCode oReturnCode = ReadFileIn();
            if (oReturnCode == ReturnCode.OK)
                oReturnCode = UpdateInit();
            if (oReturnCode == ReturnCode.OK)
                oReturnCode = UpdateSendFile();
            if (oReturnCode == ReturnCode.OK)
                oReturnCode = UpdateStart();
            return oReturnCode;
        }

        // Datei zum Lesen oeffnen
        public ReturnCode OpenFile()
        {
            if (m_oStream == null)
            {
                try
                {
                    m_oStream = File.Open(m_strFile, FileMode.Open, FileAccess.Read, FileShare.None);
                }
                catch
                {
                    m_oStream = null;
                    return ReturnCode.ERROR;
                }
            }
            return ReturnCode.OK;
        }

        // Datei schliessen
        public void CloseFile()
        {
            if (m_oStream != null)
            {
                try
                {
                    m_oStream.Close();
                }
                catch { }
                m_oStream = null;
            }
        }

        private ReturnCode ReadFileIn()
        {
            ReturnCode oReturnCode = OpenFile();
            if (oReturnCode == ReturnCode.OK)
            {
                // Grenze des zu aendernden Firmwarebereichs(Auch Bootbock) 3.000.000 Bytes - Stand 17.04.2013
                if (m_oStream.Length > 3000000)
                {
                    CloseFile();
                    return ReturnCode.ERROR;
                }
            }
            if (oReturnCode == ReturnCode.OK)
            {
                try
                {
                    // The cast to int holds because of the size limit above. The whole file is
                    // read in a single Read call.
                    m_aucData = new byte[m_oStream.Length];
                    m_oStream.Read(m_aucData, 0, (int)m_oStream.Length);
                }
                catch (Exception)
                {
                    oReturnCode = ReturnCode.ERROR;
                }
            }
            // Runs whatever happened above. On the size-limit path the file is already closed, and
            // CloseFile does nothing when the stream is null.
            CloseFile();
            return oReturnCode;
        }

        private ReturnCode UpdateInit()
        {
            // The device gets the total byte count before any block is sent.
            return m_oModelAccess.SendOrder(m_strLocation, Helper.GetArrayFromInt((uint)m_aucData.Length), OrderCode.UpdateClear);
        }

        private ReturnCode UpdateSendFile()
        {
            ReturnCode oReturnCode = ReturnCode.OK;
            // Firmware blockweise senden
            int nLen = m_aucData.Length;
            int nPos = 0;
            // For example, 2500 bytes go out as blocks of 1024, 1024 and 452. A failed block ends
            // the loop and returns its code.
            while (nLen > nPos && oReturnCode == ReturnCode.OK)
            {
                int nNowLen = nLen - nPos;
                if (nNowLen > 1024)
                    nNowLen = 1024;
                byte[] aucSend = new byte[nNowLen];
                Array.Copy(m_aucData, nPos, aucSend, 0, nNowLen);
                oReturnCode = m_oModelAccess.SendOrder(m_strLocation, aucSend, OrderCode.UpdateFilePart);
                nPos += nNowLen;
            }
            return oReturnCode;
        }

        private ReturnCode UpdateStart()
        {
            CRC32_Firmware oCrc = new CRC32_Firmware();
            // The CRC covers the same bytes that were sent, from index 0 to the end.
            oCrc.CalcCRC(m_aucData, 0, m_aucData.Length);
            return m_oModelAccess.SendOrder(m_strLocation, Helper.GetArrayFromInt(oCrc.GetCRC()), OrderCode.UpdateStart);
        }
    }
}
