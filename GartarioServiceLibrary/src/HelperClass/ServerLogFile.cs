/*
 * Writes debug messages to a fixed log file from a background thread. The constructor reports
 * debug mode to the event log, empties any existing file, and starts ThreadLoop. AddInfo queues
 * each non-null message and signals; ThreadLoop takes the entries one by one and has NewInfo
 * append each one. The finalizer clears m_bContinue and signals so the loop can end.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections;
using System.Diagnostics;

namespace GartarioServiceLibrary.HelperClass
{
    internal class ServerLogFile
    {
        protected Thread m_oThread;
        protected EventWaitHandle m_waitHandle = new AutoResetEvent(false);
        protected Queue m_oInfoQueue = new Queue();
        bool m_bContinue = true;
        string m_strLogFile = "C:\\Tool\\ServerLog.txt";

        public ServerLogFile()
        {
            Helper.AddApplicationEventLogEntry("Server in debug mode", EventLogEntryType.Warning);

            if (File.Exists(m_strLogFile))
            {
                FileStream oFileStream = new FileStream(m_strLogFile, FileMode.Open);
                oFileStream.Seek(0, SeekOrigin.Begin);
                // Truncates to the current position, which is 0 after the Seek, so each instance
                // starts with an empty file.
                oFileStream.SetLength(oFileStream.Position);
                oFileStream.Flush();
                oFileStream.Close();
            }

            m_oThread = new Thread(new ThreadStart(ThreadLoop));
            m_oThread.Name = "ServerLogFileThread";
            // A background thread does not keep the process alive.
            m_oThread.IsBackground = true;
            m_oThread.Start();
        }

        ~ServerLogFile()
        {
            m_bContinue = false;
            m_waitHandle.Set();
        }

        private static string DateTimeToLog()
        {
            return "";
        }

        public void AddInfo(string strLogMessage)
        {
            if(strLogMessage != null)
            {
                lock (m_oInfoQueue)
                {
                    // DateTimeToLog returns an empty string, so the message is stored unchanged.
                    m_oInfoQueue.Enqueue(DateTimeToLog() + strLogMessage);
                    // Signals on every message; a Set made while the thread is still writing stays
                    // pending on the AutoResetEvent, so the loop checks the queue again.
                    m_waitHandle.Set();
                }
            }
        }

        private string GetNextInformation()
        {
            string strReturn = null;
            lock (m_oInfoQueue)
            {
                if (m_oInfoQueue.Count > 0)
                {
                    strReturn = (string)m_oInfoQueue.Dequeue();
                }
            }
            return strReturn;
        }

        private void ThreadLoop()
        {
            while (m_bContinue)
            {
                string strInfo;
                // m_bContinue is checked before each entry, so once it is cleared the remaining
                // queued entries are not written.
                while (m_bContinue && (strInfo = GetNextInformation()) != null)
                {
                    NewInfo(strInfo);
                }
                try
                {
                    if (m_bContinue)
                    {
                        m_waitHandle.WaitOne();
                    }
                }
                catch (ThreadInterruptedException)
                {
                }
            }
        }

        private void NewInfo(string strInfo)
        {
            try
            {
                StreamWriter oFile;
                if (!File.Exists(m_strLogFile))
                {
                    oFile = new StreamWriter(m_strLogFile);        // neues File wird erstellt
                }
                else
                {
                    oFile = File.AppendText(m_strLogFile);         // File zum Anhängen wird gesucht
                }

                try
                {
                    // Each message is followed by an empty line, and the file is closed again
                    // after every message.
                    oFile.WriteLine(strInfo);
                    oFile.WriteLine();
                }
                catch
                {
                }
                oFile.Close();
            }
            catch (Exception e)
            {
                Helper.TraceWriteLine("ServerLogFile " + e.Message);
            }
        }
    }
}
