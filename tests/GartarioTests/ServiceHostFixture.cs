/*
 * Starts the service executable and the DeviceStandIn executable as mono child processes for the
 * "Service" test collection. It waits until ports 8550 and 8552 accept connections and kills both
 * processes in Dispose. A per-run state directory reaches the children through an environment
 * variable, which must be set before they start. ServiceSession is the client side: it opens a
 * duplex net.tcp channel with the service's binding and collects every callback Information in a
 * list that tests poll with WaitFor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using GartarioServiceLibrary.Data;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GartarioTests
{
    /// <summary>
    /// Starts GartarioServiceLibrary.exe and the Ethernet device stand-in (127.0.0.1:8552) under
    /// mono as the README does, both with a fresh device state, and ends them by their ids
    /// </summary>
    public class ServiceHostFixture : IDisposable
    {
        public static readonly string s_strRoot = FindRoot();
        /// <summary>
        /// A new directory per fixture, so no device state from an earlier run carries over.
        /// </summary>
        public readonly string m_strStateDir = Path.Combine(Path.GetTempPath(), "GartarioTests_" + Guid.NewGuid().ToString("N"));
        private Process m_oProcess;
        private Process m_oDevice;

        public ServiceHostFixture()
        {
            Directory.CreateDirectory(m_strStateDir);
            // This is set on the test process so that the children started next inherit it; set
            // after StartMono, it would not reach them.
            Environment.SetEnvironmentVariable("GARTARIO_DEVICE_STATE", m_strStateDir);
            string strExe = Path.Combine(s_strRoot, "GartarioServiceLibrary", "bin", BuildConfiguration(), "net48", "GartarioServiceLibrary.exe");
            try
            {
                m_oProcess = StartMono(strExe);
                m_oDevice = StartMono(Path.Combine(s_strRoot, "stubs", "DeviceStandIn", "bin", BuildConfiguration(), "net48", "DeviceStandIn.exe"), "--tcp");
                // If either port fails to open, the wait throws TimeoutException, and the catch
                // below cleans up and rethrows.
                WaitForPort(8550);
                WaitForPort(8552);
            }
            catch (Exception)
            {
                // xunit does not dispose a fixture whose constructor threw
                Dispose();
                throw;
            }
        }

        public static string BuildConfiguration()
        {
            // Picks Release when the test binaries run from a Release folder and Debug otherwise,
            // so the executables come from the matching build.
            return AppDomain.CurrentDomain.BaseDirectory.Contains(Path.DirectorySeparatorChar + "Release" + Path.DirectorySeparatorChar) ? "Release" : "Debug";
        }

        public static Process StartMono(string strExe, string strArguments = "")
        {
            // The executable path is quoted so that a directory containing spaces stays one
            // argument.
            ProcessStartInfo oInfo = new ProcessStartInfo("mono", "\"" + strExe + "\" " + strArguments);
            oInfo.UseShellExecute = false;
            oInfo.RedirectStandardOutput = true;
            oInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            Process oProcess = Process.Start(oInfo);
            // Output is read asynchronously so the child never blocks on a full pipe; no handler
            // is attached, so the lines are dropped.
            oProcess.BeginOutputReadLine();
            return oProcess;
        }

        public static void WaitForPort(int nPort)
        {
            // Up to 100 attempts 200 ms apart, about 20 seconds in all; a successful connect
            // returns at once and closes the probe client.
            for (int ii = 0; ii < 100; ii++)
            {
                try
                {
                    using (TcpClient oClient = new TcpClient("127.0.0.1", nPort))
                    {
                        return;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(200);
                }
            }
            throw new TimeoutException("port " + nPort + " does not open");
        }

        private static string FindRoot()
        {
            DirectoryInfo oDir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the test binary folder to the first directory that holds
            // Gartario.slnx.
            while (oDir != null && !File.Exists(Path.Combine(oDir.FullName, "Gartario.slnx")))
            {
                oDir = oDir.Parent;
            }
            return oDir.FullName;
        }

        public void Dispose()
        {
            foreach (Process oProcess in new Process[] { m_oProcess, m_oDevice })
            {
                // A process is null when the constructor failed before starting it.
                if (oProcess == null)
                {
                    continue;
                }
                try
                {
                    oProcess.Kill();
                    oProcess.WaitForExit(5000);
                }
                catch (InvalidOperationException)
                {
                }
            }
        }
    }

    /// <summary>
    /// Every test class marked [Collection("Service")] shares one ServiceHostFixture, created
    /// before its first test and disposed after its last.
    /// </summary>
    [CollectionDefinition("Service")]
    public class ServiceCollection : ICollectionFixture<ServiceHostFixture>
    {
    }

    /// <summary>
    /// A WCF session as a client opens it, with the callbacks it receives
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Reentrant, UseSynchronizationContext = false)]
    public class ServiceSession : IGartarioServiceCallback, IDisposable
    {
        public readonly List<Information> m_listInformation = new List<Information>();
        public readonly IGartarioService m_oService;
        private DuplexChannelFactory<IGartarioService> m_oFactory;

        public ServiceSession(string strAddress = "net.tcp://localhost:8550/GartarioServiceLibrary")
        {
            // The InstanceContext wraps this object, so the service's callbacks arrive at NewInfo.
            m_oFactory = new DuplexChannelFactory<IGartarioService>(new InstanceContext(this), CreateBinding(), new EndpointAddress(strAddress));
            m_oService = m_oFactory.CreateChannel();
        }

        /// <summary>
        /// The binding of the service's App.config: net.tcp with text encoding
        /// </summary>
        public static System.ServiceModel.Channels.Binding CreateBinding()
        {
            System.ServiceModel.Channels.TextMessageEncodingBindingElement oEncoding = new System.ServiceModel.Channels.TextMessageEncodingBindingElement();
            oEncoding.ReaderQuotas.MaxArrayLength = 1048576;
            System.ServiceModel.Channels.TcpTransportBindingElement oTransport = new System.ServiceModel.Channels.TcpTransportBindingElement();
            oTransport.MaxReceivedMessageSize = 1048576;
            return new System.ServiceModel.Channels.CustomBinding(oEncoding, oTransport);
        }

        public void NewInfo(Information oInformation)
        {
            // This lock pairs with the one in WaitFor, because callbacks arrive on other threads.
            lock (m_listInformation)
            {
                m_listInformation.Add(oInformation);
            }
        }

        /// <summary>
        /// Waits until an Information fits, and returns it (null after the timeout)
        /// </summary>
        public Information WaitFor(Predicate<Information> oMatch, int nTimeoutMs = 20000)
        {
            Stopwatch oWatch = Stopwatch.StartNew();
            while (oWatch.ElapsedMilliseconds < nTimeoutMs)
            {
                lock (m_listInformation)
                {
                    // The search covers the whole list and nothing is ever removed, so an
                    // Information that arrived before the call also matches; the earliest match is
                    // returned.
                    Information oFound = m_listInformation.Find(oMatch);
                    if (oFound != null)
                    {
                        return oFound;
                    }
                }
                Thread.Sleep(50);
            }
            return null;
        }

        public void Dispose()
        {
            // Mono's net.tcp duplex session does not finish a Close (it times out after a minute),
            // so the session is aborted; the service ends it the same way
            ((ICommunicationObject)m_oService).Abort();
            m_oFactory.Abort();
        }
    }
}
