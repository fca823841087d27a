/*
 * Collects text lines in a shared queue and writes them to a fixed log file in batches. Enqueue
 * adds a line under the queue lock and signals once more than ten lines are waiting. ThreadLoop
 * calls WriteInfo, which drains the whole queue into a single append, and then waits for the next
 * signal.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections;
using GartarioServiceLibrary.Data;
using GartarioServiceLibrary.Distribution;

namespace GartarioServiceLibrary.HelperClass
{
    internal class InformLogFile
    {
        protected Thread m_oThread;
        /// <summary>
        /// AutoResetEvent: a Set made while nobody is waiting stays pending, so the next WaitOne
        /// returns at once instead of missing it.
        /// </summary>
        protected EventWaitHandle m_waitHandle = new AutoResetEvent(false);
        protected Queue m_oInfoQueue = new Queue();
        bool m_bContinue = true;
        string m_strLogFile = "C:\\Tool\\InformLog.txt";

        public InformLogFile()
        {
        }

        ~InformLogFile()
        {
        }

        private static string DateTimeToLog()
        {
            return "";
        }

        public void AddInfo(InformationTyp oInfoTyp, string strPortName, Link oLink, object oObject, Publisher oPublisher)
        {
        }

        private void Enqueue(string strText)
        {
            lock(m_oInfoQueue)
            {
                m_oInfoQueue.Enqueue(strText);
                // With ten or fewer queued lines no signal is sent, so those lines stay queued
                // until a later wake-up.
                if (m_oInfoQueue.Count > 10)
                {
                    m_waitHandle.Set();
                }
            }
        }

        private string GetNextInformation()
        {
            string strReturn = null;
            lock(m_oInfoQueue)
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
                WriteInfo();
                try
                {
                    if (m_bContinue)
                    {
                        m_waitHandle.WaitOne();
                    }
                }
                catch(ThreadInterruptedException)
                {
                }
            }
        }

        private void WriteInfo()
        {
            string strInfo = "";

            try
            {
                StreamWriter oFile;
                // Runs even when the queue is empty; the file is then opened or created and
                // nothing is written.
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
                    // The queue stays locked while it is drained, so Enqueue blocks until the
                    // batch is built; the file write happens after the lock is released.
                    lock(m_oInfoQueue)
                    {
                        while (m_oInfoQueue.Count > 0)
                        {
                            // Lines are joined with a bare newline character.
                            strInfo = strInfo + ((string)m_oInfoQueue.Dequeue() + "\n");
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
