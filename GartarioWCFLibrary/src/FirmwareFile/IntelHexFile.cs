/*
 * Loads an Intel HEX file from disk: it opens the file exclusively for reading, passes the stream
 * to the IntelHex base for parsing, and closes the reader and the file afterwards, whatever the
 * parse result was.
 */
namespace GartarioWCFLibrary.FirmwareFile
{
    using System.IO;
    using GartarioWCFLibrary.Model;

    public class IntelHexFile : IntelHex
    {
        private string m_strFile;
        private FileStream m_oFileStream;

        public IntelHexFile()
        {
        }

        public ReturnCode LoadFile(string strFile)
        {
            m_strFile = strFile;
            // Clears the addresses and buffer of any earlier load before opening. A file that
            // cannot be opened gives Unknown_File.
            ClearAll();
            if (!Open())
                return ReturnCode.Unknown_File;
            ReturnCode oReturnCode = ReadAll();
            Close();
            return oReturnCode;
        }

        // Oeffnen der Datei
        public bool Open()
        {
            // A stream that is already open is kept and reused.
            if (m_oFileStream == null)
            {
                try
                {
                    // FileShare.None makes any other attempt to open the file fail while it is
                    // being read.
                    m_oFileStream = File.Open(m_strFile, FileMode.Open, FileAccess.Read, FileShare.None);
                    if (!OpenStream(m_oFileStream))
                    {
                        m_oFileStream.Close();
                        m_oFileStream = null;
                        return false;
                    }
                }
                catch
                {
                    m_oFileStream = null;
                    return false;
                }
            }
            return true;
        }

        // Schliessen der Datei
        public void Close()
        {
            CloseStream();
            if (m_oFileStream != null)
            {
                try
                {
                    m_oFileStream.Close();
                }
                catch { }
                m_oFileStream = null;
            }
        }
    }
}
