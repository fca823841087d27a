/*
 * Keeps one queue and one log file per port and writes the queued text from a shared writer loop.
 * GetLogFile finds or creates the TelegramLogFile for a port name under the list lock. Enqueue
 * adds a line to that port's queue and signals once the port holds more than 20 lines. ThreadLoop
 * then walks a snapshot of all ports, and WriteInfo drains each queue into one append to that
 * port's file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.IO;

namespace GartarioServiceLibrary.HelperClass
{
    internal static class TelegramLog
    {
        class TelegramLogFile
        {
            public string m_strPort;
            public string m_strLogFile;
            public List<byte> m_listIn = new List<byte>();
            public Queue m_oInfoQueue = new Queue();
            public string m_strDurationTime = "";

            public TelegramLogFile(string strPort)
            {
                m_strPort = strPort;
                // For a port name containing a backslash, the file name uses the name's hash code
                // instead, which keeps the port's backslashes out of the path; other names are
                // used as they are.
                if (strPort.Contains("\\"))
                {
                    m_strLogFile = "C:\\Tool\\TelegramLog Virtual " + strPort.GetHashCode().ToString() + ".txt";
                }
                else
                {
                    m_strLogFile = "C:\\Tool\\TelegramLog " + strPort + ".txt";
                }
            }
        }

        /// <summary>
        /// One event is shared by all ports, so a wake-up caused by any port makes ThreadLoop write
        /// every port's queue.
        /// </summary>
        static EventWaitHandle s_waitHandle = new AutoResetEvent(false);
        static bool s_bContinue = true;

        #region GETSET
        static List<TelegramLogFile> s_listLogFile = new List<TelegramLogFile>();

        /// <summary>
        /// Returns a copy made under the lock, so callers iterate without holding it while
        /// GetLogFile may add ports.
        /// </summary>
        static List<TelegramLogFile> listTelegramLogFile
        {
            get
            {
                List<TelegramLogFile> newList = new List<TelegramLogFile>();
                lock (s_listLogFile)
                {
                    foreach (TelegramLogFile oTelegramLogFile in s_listLogFile)
                    {
                        newList.Add(oTelegramLogFile);
                    }
                }
                return newList;
            }
        }
        #endregion GETSET

        private static TelegramLogFile GetLogFile(string strPort)
        {
            TelegramLogFile oTelegramLogFile = null;

            lock (s_listLogFile)
            {
                // Ports match by exact, case-sensitive string equality; with a null port name and
                // no match, the TelegramLogFile constructor throws on Contains.
                oTelegramLogFile = s_listLogFile.Find(delegate (TelegramLogFile e) { return e.m_strPort.Equals(strPort); });
                if (oTelegramLogFile == null)
                {
                    oTelegramLogFile = new TelegramLogFile(strPort);
                    s_listLogFile.Add(oTelegramLogFile);
                }
            }
            return oTelegramLogFile;
        }

        /// <summary>
        /// Same lookup as GetLogFile, but it never adds an entry.
        /// </summary>
        private static bool ExistLogFile(string strPort)
        {
            TelegramLogFile oTelegramLogFile = null;

            lock (s_listLogFile)
            {
                oTelegramLogFile = s_listLogFile.Find(delegate (TelegramLogFile e) { return e.m_strPort.Equals(strPort); });
            }
            return (oTelegramLogFile != null);
        }

        public static void ClearAllPorts()
        {
        }

        public static void Flush()
        {
        }

        private static string DateTimeToLog()
        {
            return "";
        }

        public static void WriteOutput(string strPort, Byte[] aucTelegram)
        {
        }

        public static void AddInput(string strPort, Byte ucIn)
        {
        }

        public static void WriteInput(string strPort)
        {
        }

        public static void WriteBuffer(string strPort)
        {
        }

        public static void WriteInputLine(string strPort, string strStart, bool bOutNothing = true)
        {
        }

        public static void WriteError(string strPort, string strText)
        {
        }

        public static void WriteString(string strPort, string strText, bool bCreateFile = true)
        {
        }

        private static void Enqueue(string strPort, string strText)
        {
            // GetLogFile creates the port's entry on first use, so queuing text also registers the
            // port.
            TelegramLogFile oTelegramLogFile = GetLogFile(strPort);
            if(oTelegramLogFile != null)
            {
                lock (oTelegramLogFile.m_oInfoQueue)
                {
                    oTelegramLogFile.m_oInfoQueue.Enqueue(strText);
                    // With 20 or fewer queued lines no signal is sent, and they wait for a later
                    // wake-up.
                    if (oTelegramLogFile.m_oInfoQueue.Count > 20)
                    {
                        s_waitHandle.Set();
                    }
                }
            }
        }

        /// <summary>
        /// Writes every port's queue.
        /// </summary>
        private static void WriteAllLogFiles()
        {
            // Iterates the snapshot, so ports added meanwhile are picked up on the next pass.
            foreach (TelegramLogFile oTelegramLogFile in listTelegramLogFile)
            {
                WriteInfo(oTelegramLogFile);
            }
        }

        private static void ThreadLoop()
        {
            while (s_bContinue)
            {
                WriteAllLogFiles();
                try
                {
                    if (s_bContinue)
                    {
                        // A Set that arrives while WriteAllLogFiles is running stays pending on
                        // the AutoResetEvent, so the loop makes another pass at once.
                        s_waitHandle.WaitOne();
                    }
                }
                catch (ThreadInterruptedException)
                {
                }
            }
        }

        private static void WriteInfo(TelegramLogFile oTelegramLogFile)
        {
            string strInfo = "";

            try
            {
                if(oTelegramLogFile.m_strLogFile == null)
                {
                    return;
                }
                StreamWriter oFile;
                // Runs for every port on each pass, so an empty queue still opens or creates that
                // port's file.
                if (!File.Exists(oTelegramLogFile.m_strLogFile))
                {
                    oFile = new StreamWriter(oTelegramLogFile.m_strLogFile);        // neues File wird erstellt
                }
                else
                {
                    oFile = File.AppendText(oTelegramLogFile.m_strLogFile);         // File zum Anhängen wird gesucht
                }

                try
                {
                    // Only this port's queue is locked while it is drained, and lines are joined
                    // with CR LF.
                    lock (oTelegramLogFile.m_oInfoQueue)
                    {
                        while (oTelegramLogFile.m_oInfoQueue.Count > 0)
                        {
                            strInfo = strInfo + ((string)oTelegramLogFile.m_oInfoQueue.Dequeue() + "\r\n");
                        }
                    }
                    oFile.Write(strInfo);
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
