/*
 * Holds the process-wide service state in static fields: the stop flag, the port-checking thread,
 * the publisher list, the port list, a pending direct-command byte and a count of live service
 * objects. The static constructor subscribes to power-mode changes and to unhandled exceptions the
 * first time any member is used. Up and Down are called in pairs around each service object's
 * lifetime (GartarioServiceCom calls them from its constructor and Dispose) and change the count
 * under a lock. The power handler maintains bSuspend, which other code can poll to see whether the
 * machine is suspending.
 */
using System;
using System.Diagnostics;

using System.Threading;
using Microsoft.Win32;

using GartarioServiceLibrary.Management;
using GartarioServiceLibrary.Distribution;

namespace GartarioServiceLibrary
{
    internal static class Server
    {
        //
        // Server

        // Server behavior, continue ore shutdown
        static public bool s_bContinue = true;                                                      

        //
        // ThreadCheckPorts
        static public ThreadCheckPorts s_oThreadCheckPorts = new ThreadCheckPorts();

        //
        // PublisherList
        static public PublisherList s_oPublisherList = new PublisherList();                         

        //
        // PortListService
        static public PortListService s_oPortList;                                               

        //
        // Direct command
        static public byte s_ucNextTelegramm = 0;

        //
        // Service counter
        static private object s_oLockCounter = new object();
        /// <summary>
        /// Number of live service objects. It is changed only inside s_oLockCounter.
        /// </summary>
        static private int s_nCounter = 0;
        static public int nCounter { get { return s_nCounter; } }

        //
        // Unhandled exception
        static public bool s_bUnhandledException = false;

        //
        // Suspend handling
        static private bool s_bSuspend = false;
        static public bool bSuspend { get { return s_bSuspend; } }

        /// <summary>
        /// Runs once, before the first access to any Server member, so both handlers are registered
        /// as soon as the class is used.
        /// </summary>
        static Server()
        {
            //
            // Register EventHandler for suspend event
            Microsoft.Win32.SystemEvents.PowerModeChanged += new Microsoft.Win32.PowerModeChangedEventHandler(SystemEvents_PowerModeChangedEvent);

            //
            // Unhandled exception event
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException); 
        }

        static private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            // The flag is set before logging, so it is already visible if the logging itself
            // fails.
            s_bUnhandledException = true;
            Exception oException = (Exception)args.ExceptionObject;

            // Null checks on sender and exception keep the message building itself from throwing.
            GartarioServiceLibrary.HelperClass.Helper.AddApplicationEventLogEntry("UnhandledException\r\n" +
                                                                       "Sender:" + (sender != null ? sender.ToString() : null) +
                                                                       "\r\nEvent:" + (oException != null ? oException.ToString() : null),
                                                                       EventLogEntryType.Error);

            GartarioServiceLibrary.HelperClass.Helper.AddServerDebugLogEntry(oException, "UnhandledException");
        }

        static private void SystemEvents_PowerModeChangedEvent(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
        {
            GartarioServiceLibrary.HelperClass.Helper.AddServerDebugLogEntry(null, "SystemEvents_PowerModeChangedEvent: " + e.Mode.ToString());
            // Modes other than Resume and Suspend are only logged.
            switch (e.Mode)
            {
                // Exit Suspend => Resume
                case PowerModes.Resume:
                    // The flag is cleared only after a 1 s delay, and this handler blocks during
                    // that time.
                    Thread.Sleep(1000);
                    s_bSuspend = false;
                    break;

                // Enter Suspend: Service is stopped by SCM with the known timing
                case PowerModes.Suspend:
                    // The flag is raised first, so pollers see the suspend during the following 3
                    // s delay.
                    s_bSuspend = true;
                    Thread.Sleep(3000);
                    break;
            }
        }

        static public void Up()
        {
            lock (s_oLockCounter)
            {
                // Incrementing under the lock keeps concurrent create and dispose calls from
                // losing counts. Log-file failures are ignored so they cannot break the caller.
                s_nCounter++;
                GartarioServiceLibrary.HelperClass.Helper.TraceWriteLine("Server.Up: Counter = " + s_nCounter);

                try
                {
                    GartarioServiceLibrary.HelperClass.Helper.WriteStringToLogFile("Up Counter = " + s_nCounter);
                }
                catch
                {
                }
            }
        }

        static public void Down()
        {
            lock (s_oLockCounter)
            {
                // Example: one Up and two Downs give 1, 0, -1. The -1 goes to the event log and
                // debug log as an error instead of the log file.
                s_nCounter--;

                GartarioServiceLibrary.HelperClass.Helper.TraceWriteLine("Server.Down: Counter = " + s_nCounter);

                // What's happen with internal error => log it
                if (s_nCounter < 0)
                {
                    try
                    {
                        GartarioServiceLibrary.HelperClass.Helper.AddApplicationEventLogEntry("Connection counter is to low.\r\n Counter = " + s_nCounter, EventLogEntryType.Error);
                        GartarioServiceLibrary.HelperClass.Helper.AddServerDebugLogEntry(new Exception("Counter down to low"), "Down Counter = " + s_nCounter);
                    }
                    catch
                    {
                    }
                }                
                else
                {
                    try
                    {
                        GartarioServiceLibrary.HelperClass.Helper.WriteStringToLogFile("Down Counter = " + s_nCounter);
                    }
                    catch
                    {
                    }
                }
            }
        }    
    }
}
