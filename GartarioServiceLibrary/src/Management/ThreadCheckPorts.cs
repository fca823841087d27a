/*
 * Watches USB plug and unplug events through WMI and keeps the shared port list in
 * Server.s_oPortList current. The constructor creates the port list and the watcher and starts a
 * background loop. The watcher runs only while Server.nCounter is non-zero: the loop calls Start
 * when the counter leaves zero and Stop when it returns to zero. WMI events either set
 * m_bCheckPortList for the loop or close a removed device's ports directly, and AddRestorePort
 * queues port names that the loop then closes. Dispose clears Server.s_bContinue, which also ends
 * the cyclic read loops.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Management;
using System.Threading;
using System.Timers;
using System.ServiceModel;

namespace GartarioServiceLibrary.Management
{
    class ThreadCheckPorts : IDisposable
    {
        Thread m_oThreadManagement;

        ManagementEventWatcher m_oWatcher;

        /// <summary>
        /// Holds port names queued by AddRestorePort; the queue also serves as the lock when the
        /// event handler sets m_bCheckPortList.
        /// </summary>
        Queue m_oRemovePortQueue = new Queue();


        public ThreadCheckPorts()
        {
            Server.s_oPortList = new PortListService();

            try
            {
                // Asks WMI, polling every second, for creation, deletion or modification of USB
                // controller-device associations.
                WqlEventQuery query = new WqlEventQuery();
                query.EventClassName = "__InstanceOperationEvent";
                query.WithinInterval = new TimeSpan(0, 0, 0, 1);
                query.Condition = @"TargetInstance ISA 'Win32_USBControllerDevice'";

                ManagementScope oManagementScope = new ManagementScope(@"root\CIMV2");
                oManagementScope.Options.EnablePrivileges = true;

                m_oWatcher = new ManagementEventWatcher(oManagementScope, query);
                m_oWatcher.EventArrived += new EventArrivedEventHandler(HandleEvent);
               

                m_oThreadManagement = new Thread(ThreadLoopManagement);
                m_oThreadManagement.Name = "ServerManagementThread";
                m_oThreadManagement.IsBackground = true;
                m_oThreadManagement.Start();
            }
            catch (Exception e)
            {
                GartarioServiceLibrary.HelperClass.Helper.AddServerDebugLogEntry(e);
            }
        }


        /// <summary>
        /// Clearing the flag makes the loop exit at its next check; Stop then shuts the watcher,
        /// checks the list one last time and clears logged ports.
        /// </summary>
        public void Dispose()
        {
            Server.s_bContinue = false;

            Stop();

            m_oWatcher = null;
            
        }

    
        void Start()
        {
            try
            {
                Server.s_oPortList.CheckPortList();

                m_oWatcher.Start();
            }
            catch (Exception e)
            {
                GartarioServiceLibrary.HelperClass.Helper.AddServerDebugLogEntry(e);
            }
        }


        void Stop()
        {
            try
            {
                // Each step is followed by a 500 ms wait before the final port-list check and
                // before all logged ports are cleared.
                m_oWatcher.Stop();
                Thread.Sleep(500);

                Server.s_oPortList.CheckPortList();
                Thread.Sleep(500);

                GartarioServiceLibrary.HelperClass.TelegramLog.ClearAllPorts();
            }
            catch (Exception e)
            {
                GartarioServiceLibrary.HelperClass.Helper.AddServerDebugLogEntry(e);
            }
        }

        /// <summary>
        /// Set by a WMI creation event or by the loop's idle counter, and consumed by the loop when
        /// it rechecks the port list.
        /// </summary>
        bool m_bCheckPortList;

        public void AddRestorePort(string strPort)
        {
            lock (m_oRemovePortQueue) m_oRemovePortQueue.Enqueue(strPort);

            GartarioServiceLibrary.HelperClass.Helper.WriteStringToLogFile("AddRestorePort " + strPort);
        }


        /// <summary>
        /// Runs on a WMI thread. Only properties that hold an embedded object, such as the target
        /// instance, trigger handling, and the class name of the whole event picks the case.
        /// </summary>
        void HandleEvent(object sender, EventArrivedEventArgs e)
        {
            try
            {
                foreach (PropertyData pd in e.NewEvent.Properties)
                {
                    ManagementBaseObject mbo = null;
                    if ((mbo = (pd.Value as ManagementBaseObject)) != null)
                    {
                        string strClassName = e.NewEvent.ClassPath.ClassName;
                        GartarioServiceLibrary.HelperClass.Helper.TraceWriteLine(strClassName.ToString() + " event occurred.");

                        switch (strClassName)
                        {
                            case "__InstanceCreationEvent":
                                GartarioServiceLibrary.HelperClass.Helper.WriteStringToLogFile("__InstanceCreationEvent");
                                lock (m_oRemovePortQueue) m_bCheckPortList = true;
                                break;

                            case "__InstanceDeletionEvent":
                                GartarioServiceLibrary.HelperClass.Helper.WriteStringToLogFile("__InstanceDeletionEvent");
                                
                                // Dependent is the reference to the device attached to the USB
                                // controller; its ports are closed at once instead of waiting for
                                // the loop.
                                string strDependent = mbo["Dependent"] as string;
                                if (strDependent != null)
                                {
                                    Server.s_oPortList.DeviceIDMustClose(strDependent);
                                }
                                
                                break;

                            case "__InstanceModificationEvent":
                                GartarioServiceLibrary.HelperClass.Helper.WriteStringToLogFile("__InstanceModificationEvent");
                                break;
                        }

                        // When Server.nCounter is zero the loop skips port checks, so the list is
                        // checked here instead.
                        if (Server.nCounter == 0)
                        {
                            Server.s_oPortList.CheckPortList();
                        }
                    }
                }
            }
            catch (Exception oException)
            {
                GartarioServiceLibrary.HelperClass.Helper.AddServerDebugLogEntry(oException);
            }
        }


        /// <summary>
        /// Runs a pass every 500 ms until Server.s_bContinue is cleared; exceptions are logged and
        /// the loop continues.
        /// </summary>
        void ThreadLoopManagement()
        {
            int nCounterOld = 0;
            int nCheckPortListCount = 0;
            
            while (Server.s_bContinue)
            {
                try
                {
                    int nCounter = Server.nCounter;
                    // Only transitions matter: reaching zero stops the watcher and leaving zero
                    // starts it, while a change between two non-zero counts does nothing.
                    if (nCounterOld != nCounter)
                    {
                        if (nCounter == 0)
                        {
                            Stop();
                        }
                        else if (nCounterOld == 0)
                        {
                           Start();
                        }
                    }
                    nCounterOld = nCounter;


                    if (nCounterOld > 0)
                    {
                        // A pending request is served after a further 500 ms pause and resets the
                        // idle counter.
                        if ((Server.bSuspend == false) && (m_bCheckPortList))
                        {
                            m_bCheckPortList = false;

                            Thread.Sleep(500);

                            Server.s_oPortList.CheckPortList();

                            nCheckPortListCount = 0;
                        }
                        else
                        {
                            // Without a request, the fifth idle pass raises one, so the list is
                            // also rechecked on the following pass, about every 3 s. While
                            // suspended, the flag stays set and only the counter runs.
                            ++nCheckPortListCount;
                            if (nCheckPortListCount > 4)
                            {
                                nCheckPortListCount = 0;
                                m_bCheckPortList = true;
                            }
                        }


                        int nRemove;
                        lock (m_oRemovePortQueue)
                        {
                            nRemove = m_oRemovePortQueue.Count;
                        }

                        // Each name is dequeued under the lock but closed outside it, so
                        // AddRestorePort is not blocked while a port closes. Because the count is
                        // reread, names queued meanwhile are drained in the same pass.
                        while (nRemove > 0)
                        {
                            string strPort;
                            lock (m_oRemovePortQueue)
                            {
                                strPort = (string)m_oRemovePortQueue.Dequeue();

                                nRemove = m_oRemovePortQueue.Count;
                            }

                            Server.s_oPortList.PortMustClose(strPort);
                        }
                    }
                    else
                    {
                        // With the counter at zero, queued names and pending requests are dropped.
                        lock (m_oRemovePortQueue)
                        {
                            m_oRemovePortQueue.Clear();
                        }

                        m_bCheckPortList = false;
                    }
                   

                    Thread.Sleep(500);
                }
                catch (Exception e)
                {
                    GartarioServiceLibrary.HelperClass.Helper.AddServerDebugLogEntry(e);
                }

            }
        }
    }
}
