/*
 * Runs one background thread per PortReadCyclic that drives the port about every 500 ms until its
 * own flag or Server.s_bContinue is cleared. Dispose clears the flag and waits for the thread to
 * end.
 */
using System;
using System.Threading;
using System.Management;
using System.Timers;
using System.IO.Ports;
using System.Diagnostics;

using GartarioServiceLibrary.Management.Model;
using GartarioServiceLibrary.Data;
using GartarioServiceLibrary.HelperClass;

namespace GartarioServiceLibrary.Management
{
    class ThreadReadCyclic : IDisposable
    {
        Thread m_oThreadReadCyclic;

        PortReadCyclic m_oPort;

        public bool m_bContinue = true;



        public ThreadReadCyclic(PortReadCyclic oPort)
        {
            m_oPort = oPort;

            try
            {

                // --------------------------------
                // Start Thread Read cyclic

                m_oThreadReadCyclic = new Thread(ThreadLoop);
                m_oThreadReadCyclic.Name = "ServerReadCyclicThread_" + oPort.m_strPortName;
                m_oThreadReadCyclic.IsBackground = true;
                m_oThreadReadCyclic.Start();
            }
            catch (Exception e)
            {
                GartarioServiceLibrary.HelperClass.Helper.AddServerDebugLogEntry(e);
            }
        }


        public void Dispose()
        {
            m_bContinue = false;

            // Blocks until the current pass ends, which can include a running update loop and a
            // sleep of up to 500 ms.
            m_oThreadReadCyclic.Join();
        }


       
        void ThreadLoop()
        {
            try
            {
                while ((m_bContinue) && (Server.s_bContinue))
                {
                    DateTime oStart = DateTime.Now;


                    try
                    {
                        // While the port reports bUpdate, UpdateLoop is called again and again
                        // with no pause; otherwise one NextCycle runs per pass. Exceptions are
                        // logged and the loop goes on.
                        if (m_oPort.bUpdate == true)
                        {
                            while (m_oPort.bUpdate == true)
                            {
                                m_oPort.UpdateLoop();
                            }
                        }
                        else
                        {
                            m_oPort.NextCycle();
                        }
                    }
                    catch (Exception eE)
                    {
                        GartarioServiceLibrary.HelperClass.Helper.AddServerDebugLogEntry(eE);
                    }

                    TimeSpan oDiff = DateTime.Now - oStart;
                    // Pads each pass to 500 ms with a 50 ms floor: 120 ms of work sleeps 380 ms,
                    // 480 ms sleeps 50 ms, and work over 500 ms still sleeps 50 ms.
                    double dWait = 500 - oDiff.TotalMilliseconds;
                    int nWait = (dWait < 50) ? 50 : (int)dWait;

                    Thread.Sleep(nWait);
                }
            }
            catch (ThreadAbortException e)
            {
                // An abort of the thread ends the loop and is written to the application event log
                // as an error.
                GartarioServiceLibrary.HelperClass.Helper.AddApplicationEventLogEntry("ThreadReadCyclic:ThreadLoop ThreadAbortException\r\nEvent:" + e, EventLogEntryType.Error);
            }
        }
        
    }
}
