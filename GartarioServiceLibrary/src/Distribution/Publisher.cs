/*
 * Delivers queued Information items to a consumer on a background thread, one publisher per
 * consumer. The thread idles, polling every 100 ms, until CompleteInit is called, then adds itself
 * to Server.s_oPublisherList. After that it alternates between draining the queue into the
 * overridable NewInformation and blocking on an auto-reset event, which AddInformation and
 * CloseQueue signal. The queue and the timestamp of the last addition are shared with callers
 * under m_oLock. SetVersion controls whether SendFunction items are delivered, and CloseQueue
 * unregisters the publisher, empties the queue and ends the thread.
 */
using System;
using System.Threading;
using System.Collections;

using GartarioServiceLibrary.Data;

namespace GartarioServiceLibrary.Distribution
{
    /// <summary>
    /// The distribution publisher class
    /// </summary>
    internal class Publisher
    {
        // Information queue
        private Queue m_oInformationQueue = new Queue();
        
        //
        // Thread
        private Thread m_oThread = null;
        private bool m_bContinue = true;
        /// <summary>
        /// Each Set releases one WaitOne. A Set issued while the thread is still draining leaves
        /// the event signalled, so the next WaitOne returns at once and items added during a drain
        /// are not left waiting.
        /// </summary>
        private EventWaitHandle m_waitHandle = new AutoResetEvent(false);
        /// <summary>
        /// Time of the last AddInformation. AddInformationAlive measures the quiet period from it.
        /// </summary>
        private DateTime m_oDateTime = DateTime.Now;
        /// <summary>
        /// Set by CompleteInit. Until then the thread neither registers nor delivers.
        /// </summary>
        protected bool m_bInit;
        /// <summary>
        /// Stays 0 until SetVersion is called, and while it is 0 SendFunction items are discarded.
        /// </summary>
        protected UInt32 m_unVersion;
        /// <summary>
        /// Serializes access to the queue, the timestamp and the event signalling between callers
        /// and the publisher thread.
        /// </summary>
        private Object m_oLock = new Object();

        /// <summary>
        /// The constructor
        /// </summary>
        public Publisher()
        {
            try
            {
                m_oThread = new Thread(new ThreadStart(ThreadLoop));
                m_oThread.Name = "ServerPublisherThread";
                // A background thread does not keep the process alive at shutdown.
                m_oThread.IsBackground = true;
                m_oThread.Start();
            }
            catch (Exception oException)
            {
                GartarioServiceLibrary.HelperClass.Helper.AddServerDebugLogEntry(oException);
            }
        }

        /// <summary>
        /// Closing the publisher
        /// </summary>
        public void CloseQueue()
        {
            // Unregistering comes first, so the server stops handing new items to a publisher that
            // is closing.
            Server.s_oPublisherList.Remove(this);

            lock (m_oLock)
            {
                //
                // Clean up queue
                try
                {
                    m_oInformationQueue.Clear();
                }
                catch (Exception oException)
                {
                    GartarioServiceLibrary.HelperClass.Helper.AddServerDebugLogEntry(oException);
                }

                // The flag is cleared under the lock before the Set, so the woken thread always
                // sees false and leaves its loop.
                m_bContinue = false;

                try
                {
                    m_waitHandle.Set();
                }
                catch (Exception oException)
                {
                    GartarioServiceLibrary.HelperClass.Helper.AddServerDebugLogEntry(oException);
                }
            }
        }

        internal void AddInformationAlive()
        {
            Information oInformation = new Information();

            // Example: last add at 0 ms, call at 1500 ms gives 1500 > 1200, so a marker is queued.
            // A call at 1000 ms queues nothing, and since queuing resets the timestamp, markers
            // repeat at most once per 1.2 s of silence.
            if ((DateTime.Now - m_oDateTime).TotalMilliseconds > 1200)
            {
                // Marker item of type 65535 with no port, link or object.
                oInformation.m_unInfoTyp = 65535u;
                oInformation.m_strPortName = null;
                oInformation.m_aucLink = null;
                oInformation.m_oObject = null;
                AddInformation(oInformation);
            }
        }

        /// <summary>
        /// Add an information
        /// </summary>
        /// <param name="oInformation"></param>
        internal void AddInformation(Information oInformation)
        {
            if (oInformation != null)
            {
                lock (m_oLock)
                {
                    // Refreshing here means any real item also postpones the next keep-alive
                    // marker.
                    m_oDateTime = DateTime.Now;

                    m_oInformationQueue.Enqueue(oInformation);

                    try
                    {
                        m_waitHandle.Set();
                    }
                    catch (Exception oException)
                    {
                        GartarioServiceLibrary.HelperClass.Helper.AddServerDebugLogEntry(oException);
                    }
                }
            }
        }

        private Information GetNextInformation()
        {
            lock (m_oLock)
            {
                if (m_oInformationQueue.Count > 0)
                {
                    Information oInformation;

                    oInformation = (Information)m_oInformationQueue.Dequeue();
                    // Clients with version 0 never get SendFunction; such items are dropped and the
                    // next one is taken.
                    if ((m_unVersion <= 0) && (oInformation.m_unInfoTyp == (uint)InformationTyp.SendFunction))
                    {
                        // Version 0 clients skip this information type
                        return GetNextInformation();
                    }
                    else
                    {
                        return oInformation;
                    }
                }
            }

            // Null tells ThreadLoop the queue is empty and it should wait.
            return null;
        }

        /// <summary>
        /// Thread execution
        /// </summary>
        private void ThreadLoop()
        {
            // If CloseQueue runs before CompleteInit, the thread ends here without ever
            // registering.
            while (!m_bInit)
            {
                if (!m_bContinue) { return; }
                Thread.Sleep(100);
            }
            
            Server.s_oPublisherList.Add(this);                   

            do
            {                
                Information oInformation;
                // The inner loop drains until the queue is empty or a stop is requested, and the
                // outer loop then waits for the next signal.
                while (m_bContinue)
                {
                    oInformation = GetNextInformation();
                    if (oInformation == null) { break; }

                    NewInformation(oInformation);
                }

                try
                {
                    if (m_bContinue)
                    {
                        // The wait is skipped once a stop is requested, so the loop can end
                        // without another signal.
                        m_waitHandle.WaitOne();
                    }
                }
                catch (ThreadInterruptedException oException)
                {
                    GartarioServiceLibrary.HelperClass.Helper.AddServerDebugLogEntry(oException);
                }
                catch (Exception oException)
                {
                    GartarioServiceLibrary.HelperClass.Helper.AddServerDebugLogEntry(oException);
                }
            }
            while (m_bContinue);
        }

        public void SetVersion(uint unVersion)
        {
            // Takes effect for items dequeued after this call.
            m_unVersion = unVersion;
        }

        /// <summary>
        /// Complete information for first call
        /// </summary>
        public void CompleteInit()
        {
            m_bInit = true;
        }

        /// <summary>
        /// Called on the publisher thread, outside m_oLock, once per delivered item. The base class
        /// discards the item.
        /// </summary>
        protected virtual void NewInformation(Information oInformation)
        {
        }
    }
}
