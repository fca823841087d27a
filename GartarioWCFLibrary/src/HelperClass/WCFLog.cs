/*
 * Buffers log text per port and writes it to files from a background loop. Records live in a
 * shared static list guarded by its own lock. Enqueue finds or creates the record for a port,
 * appends a line to its queue, and signals an auto-reset event once more than 20 lines are
 * waiting. ThreadLoop writes every record's queue to its file and then blocks on that event until
 * the next signal, while WriteInfo drains a queue under the queue's lock and appends the lines to
 * the record's file in one write.
 */
using GartarioWCFLibrary.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace GartarioWCFLibrary.HelperClass
{
    static class WCFLog
    {
        class WCFLogFile
        {
            public string m_strPort;
            public string m_strLogFile;
            public string m_strLogFilePath;
            public DateTime m_oDateTime = DateTime.Now;
            public List<byte> m_listIn = new List<byte>();
            public Queue m_oInfoQueue = new Queue();
            public string m_strDurationTime = "";

            public WCFLogFile(string strPort)
            {

            }
        }
        /// <summary>
        /// Each Set releases one WaitOne, and several Sets before the loop waits collapse into a
        /// single wake-up.
        /// </summary>
        static private EventWaitHandle s_waitHandle = new AutoResetEvent(false);

        /// <summary>
        /// ThreadLoop runs while this is true, and it checks the flag again before waiting, so a
        /// stop set during a write pass does not block.
        /// </summary>
        static private bool s_bContinue = true;

        static private List<WCFLogFile> s_listLogFile = new List<WCFLogFile>();

        /// <summary>
        /// Returns a snapshot taken under the list lock, so file writing iterates without holding
        /// that lock and records added meanwhile cannot break the enumeration.
        /// </summary>
        static private List<WCFLogFile> listWCFLogFile
        {
            get
            {
                List<WCFLogFile> listCopy = new List<WCFLogFile>();
                lock (s_listLogFile)
                {
                    foreach (WCFLogFile oListLogFile in s_listLogFile)
                    {
                        listCopy.Add(oListLogFile);
                    }
                }
                return listCopy;
            }
        }

        static WCFLogFile GetLogFile(string strPort)
        {
            WCFLogFile oWCFLogFiles;

            // Search and insert run under one lock, so they cannot interleave with other changes
            // to the list.
            lock (s_listLogFile)
            {
                oWCFLogFiles = s_listLogFile.Find
                (
                    delegate (WCFLogFile oWCFLogFile)
                    {
                        return oWCFLogFile.m_strPort.Equals(strPort);
                    }
                );
                if (oWCFLogFiles == null)
                {
                    oWCFLogFiles = new WCFLogFile(strPort);
                    s_listLogFile.Add(oWCFLogFiles);
                }
            }
            return oWCFLogFiles;
        }

        static bool ExistLogFile(string strPort)
        {
            WCFLogFile oWCFLogFiles;

            lock (s_listLogFile)
            {
                oWCFLogFiles = s_listLogFile.Find
                (
                    delegate (WCFLogFile oWCFLogFile)
                    {
                        return oWCFLogFile.m_strPort.Equals(strPort);
                    }
                );
            }
            return (oWCFLogFiles != null);
        }

        static public void ClearAllPorts() { }

        static public void Flush()
        {
        }

        static string DateTimeToLog()
        {
            return "";
        }

        static public void WriteOutput(string strPort, Byte[] aucTelegram) { }


        static public void AddInput(string strPort, byte ucIn) { }

        /// <summary>
        /// Writes the input.
        /// </summary>
        /// <param name="strPort">serial port.</param>
        static public void WriteInput(string strPort) { }

        /// <summary>
        /// Writes the input buffer.
        /// </summary>
        /// <param name="strPort">serial port.</param>
        static public void WriteBuffer(string strPort) { }

        /// <summary>
        /// Writes the input line.
        /// </summary>
        /// <param name="strPort">serial port.</param>
        /// <param name="strStart">Find string with data.</param>
        static public void WriteInputLine(string strPort, String strStart, bool bOutNothing = true) { }

        /// <summary>
        /// Writes an error.
        /// </summary>
        /// <param name="strPort">serial port.</param>
        /// <param name="strText">error text.</param>
        static public void WriteError(string strPort, String strText) { }

        static public void WriteString(string strPort, String strText, bool bCreateFile = true) { }

        static void Enqueue(string strPort, String strText)
        {
            // Ports containing a backslash are dropped without queuing anything.
            if (strPort.Contains("\\")) { return; }
            WCFLogFile oWCFLogFile;

            oWCFLogFile = GetLogFile(strPort);
            if (oWCFLogFile != null)
            {
                lock (oWCFLogFile.m_oInfoQueue)
                {
                    oWCFLogFile.m_oInfoQueue.Enqueue(strText);
                    // The 21st pending line is the first to signal; smaller batches wait for a
                    // later wake-up.
                    if (oWCFLogFile.m_oInfoQueue.Count > 20)
                    {
                        s_waitHandle.Set();
                    }
                }
            }
        }

        static void WriteAllLogFiles()
        {
            foreach (WCFLogFile oWCFLogFile in listWCFLogFile)
            {
                WriteInfo(oWCFLogFile);
            }
        }

        static void ThreadLoop()
        {
            while (s_bContinue)
            {
                WCFLog.WriteAllLogFiles();
                try
                {
                    if (s_bContinue)
                    {
                        // An interrupted wait throws ThreadInterruptedException, which is caught
                        // so the loop re-checks s_bContinue instead of ending the thread with an
                        // exception.
                        s_waitHandle.WaitOne();
                    }
                }
                catch (ThreadInterruptedException)
                {
                }
            }
        }

        static void WriteInfo(WCFLogFile oWCFLogFile)
        {
            string strHelp = "";

            try
            {
                // Records without a file name keep their queued lines.
                if (oWCFLogFile.m_strLogFile == null)
                {
                    return;
                }
                StreamWriter log;
                // Both branches open the file for appending, and the first also creates it when it
                // is missing.
                if (!File.Exists(oWCFLogFile.m_strLogFile))
                {
                    log = new StreamWriter(oWCFLogFile.m_strLogFile, true);
                }
                else
                {
                    log = File.AppendText(oWCFLogFile.m_strLogFile);
                }
                try
                {
                    lock (oWCFLogFile.m_oInfoQueue)
                    {
                        // Lines are joined with CRLF under the queue lock and written after the
                        // lock is released, so Enqueue is not blocked by file I/O.
                        while (oWCFLogFile.m_oInfoQueue.Count > 0)
                        {
                            strHelp = strHelp + (String)oWCFLogFile.m_oInfoQueue.Dequeue() + "\r\n";
                        }
                    }
                    log.Write(strHelp);
                }
                catch
                {
                }
                log.Close();
            }
            catch (Exception err)
            {
                // Open failures are reported to the console, and the queued lines remain for the
                // next pass.
                Console.WriteLine("WCFLogFile " + err.Message);
            }
        }
    }
}
