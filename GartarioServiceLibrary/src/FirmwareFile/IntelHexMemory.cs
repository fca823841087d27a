/*
 * Reads a firmware file that a FileUpdate holds in memory through the IntelHex parser. LoadFile
 * clears the previous result, wraps the buffer in a read-only MemoryStream, binds it with
 * OpenStream and runs ReadAll. It then closes both the reader and the stream, so the parsed image
 * stays in the base class while no stream remains open.
 */
namespace GartarioServiceLibrary.FirmwareFile
{
    using System.IO;
    using GartarioServiceLibrary.Data;
    using GartarioServiceLibrary.Service.WCF;

    /// <summary>
    /// Binds IntelHex to the Intel-HEX file received by a FileUpdate, read from its buffer in
    /// memory.
    /// </summary>
    public class IntelHexMemory : IntelHex
    {
        private byte[] m_aucFile;
        private MemoryStream m_oMemoryStream;

        public IntelHexMemory()
        {
        }

        public ReturnCode LoadFile(FileUpdate oFileUpdate)
        {
            m_aucFile = oFileUpdate.GetBuffer();
            ClearAll();
            // Unknown_File when no stream could be opened; otherwise ReadAll's code, returned
            // after Close.
            if (!Open())
                return ReturnCode.Unknown_File;
            ReturnCode oReturnCode = ReadAll();
            Close();
            return oReturnCode;
        }

        // Oeffnen des Speichers als Stream
        public bool Open()
        {
            // An existing stream is reused, so a second Open without Close keeps reading the first
            // buffer.
            if (m_oMemoryStream == null)
            {
                try
                {
                    // Passing false makes the stream read-only over the given array.
                    m_oMemoryStream = new MemoryStream(m_aucFile, false);
                    if (!OpenStream(m_oMemoryStream))
                    {
                        m_oMemoryStream.Close();
                        m_oMemoryStream = null;
                        return false;
                    }
                }
                catch
                {
                    m_oMemoryStream = null;
                    return false;
                }
            }
            return true;
        }

        // Schliessen des Stream
        public void Close()
        {
            // The reader is closed first; the stream is then closed and cleared so the next Open
            // builds a new one.
            CloseStream();
            if (m_oMemoryStream != null)
            {
                try
                {
                    m_oMemoryStream.Close();
                }
                catch { }
                m_oMemoryStream = null;
            }
        }
    }
}
