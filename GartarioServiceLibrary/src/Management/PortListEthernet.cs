/*
 * Finds devices on the local networks by UDP broadcast and hands each responding address to
 * Server.s_oPortList.CheckEthernetIsOpen on its own thread. CheckIPs closes the sockets of an
 * earlier run, then has BroadCastSend send a fixed ASCII request to port 8552 on the broadcast
 * address of every unicast address of each interface. BroadCastSend records each socket in
 * m_oBroadcastInfoList before starting an asynchronous receive. MessageReceivedCallback finds the
 * entry by its state object, lets StartEthernet accept only an exact response datagram, and
 * re-arms the receive. StopCheckIPs, started at the end of CheckIPs, waits 2 s and closes sockets
 * older than 1 s, while CheckIP checks a single address directly.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using GartarioServiceLibrary.Data;
using System.IO.Ports;
using GartarioServiceLibrary.HelperClass;
using System.Net.Sockets;
using System.Net;
using System.Net.NetworkInformation;

namespace GartarioServiceLibrary.Management
{
    /// <summary>
    /// Eine Liste der im Server verwalteten Ports
    /// </summary>
    internal class PortListEthernet : PortList
    {

        /// <summary>
        /// Holds one entry per broadcast socket that is still listening. BroadCastSend adds
        /// entries, and CheckIPs or StopCheckIPs closes their sockets and removes them.
        /// </summary>
        List<BroadcastInfo> m_oBroadcastInfoList = new List<BroadcastInfo>();
        /// <summary>
        /// Guards m_oBroadcastInfoList across the discovery threads and the receive callbacks.
        /// </summary>
        Object m_oLockBIL = new Object();

        /// <summary>
        /// An unparsable string is ignored. Otherwise Server.s_oPortList.CheckEthernetIsOpen runs
        /// on a new thread so the caller does not wait, and its exceptions are only traced.
        /// </summary>
        public void CheckIP(string strIP)
        {
            IPAddress oIPAddress;
            try
            {
                oIPAddress = IPAddress.Parse(strIP);
            }
            catch
            {
                return;
            }
            try
            {
                Thread oThread = new Thread(() =>
                {
                    try
                    {
                        Server.s_oPortList.CheckEthernetIsOpen(oIPAddress);
                    }
                    catch (Exception e)
                    {
                        Helper.TraceWriteLine("Helper.NewEventLogEntry Exception: " + e.Message);
                    }
                });
                oThread.Name = "CheckIPThread " + oIPAddress.ToString();
                oThread.Start();
            }
            catch (Exception e)
            {
                Helper.TraceWriteLine("Helper.NewEventLogEntry Exception: " + e.Message);
            }
        }

        public void CheckIPs()
        {
            try
            {
                // Everything runs on its own thread. The sockets of an earlier run are closed and
                // dropped first, so replies to that run are no longer handled.
                Thread oThread = new Thread(() =>
                {
                    lock (m_oLockBIL)
                    {
                        while (m_oBroadcastInfoList.Count > 0)
                        {
                            m_oBroadcastInfoList[0].m_oSocket.Close();
                            m_oBroadcastInfoList.RemoveAt(0);
                        }
                    }
                    try
                    {
                        // An exception while enumerating interfaces stops the scan silently, but
                        // cleanup is still scheduled below.
                        foreach (NetworkInterface item in NetworkInterface.GetAllNetworkInterfaces())
                        {
                            foreach (UnicastIPAddressInformation oAddressInformation in item.GetIPProperties().UnicastAddresses)
                            {
                                Console.WriteLine(oAddressInformation.Address);
                                BroadCastSend(oAddressInformation.Address, oAddressInformation.IPv4Mask);
                            }
                        }
                    }
                    catch
                    { }

                    // Cleanup is scheduled only after all broadcasts have been sent.
                    StopCheckIPs();
                });
                oThread.Name = "CheckIPsStartThread";
                oThread.Start();
            }
            catch (Exception e)
            {
                Helper.TraceWriteLine("Helper.NewEventLogEntry Exception: " + e.Message);
            }
        }

        public void StopCheckIPs()
        {
            try
            {
                Thread oThread = new Thread(() =>
                {
                    // Replies are accepted for about 2 s after the last broadcast before sockets
                    // are closed.
                    Thread.Sleep(2000);
                    lock (m_oLockBIL)
                    {
                        DateTime oTime = DateTime.Now;
                        TimeSpan oTimeSpan;
                        BroadcastInfo oBroadcastInfo;
                        // The loop walks backwards so RemoveAt does not shift entries that have
                        // not been visited yet.
                        for (int i = m_oBroadcastInfoList.Count - 1; i >= 0; i--)
                        {
                            oBroadcastInfo = m_oBroadcastInfoList[i];
                            oTimeSpan = oTime - oBroadcastInfo.oDateTime;
                            // Entries created more than 1 s before the check are closed and
                            // removed. With the 2 s wait this covers every socket of the run that
                            // just finished, while sockets added within the last second by a newer
                            // run remain.
                            if (oTimeSpan.TotalMilliseconds > 1000)
                            {
                                oBroadcastInfo.m_oSocket.Close();
                                m_oBroadcastInfoList.RemoveAt(i);
                            }
                        }
                    }
                });
                oThread.Name = "CheckIPsStopThread";
                oThread.Start();
            }
            catch (Exception e)
            {
                Helper.TraceWriteLine("Helper.NewEventLogEntry Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Holds the state of one broadcast: its socket, addresses, receive buffer and the creation
        /// time that StopCheckIPs compares.
        /// </summary>
        internal class BroadcastInfo
        {
            // Socket
            internal Socket m_oSocket;
            internal IPEndPoint m_oIPEndPoint;
            /// <summary>
            /// Passed by ref to BeginReceiveFrom, starting as any address on the socket's own port.
            /// </summary>
            internal EndPoint m_oBindEndPoint;
            internal int m_nPortReceive;
            // Adresse
            internal IPAddress m_oIP;
            internal IPAddress m_oSubnetMask;
            // Rest
            internal IAsyncResult m_oIAsyncResult;
            /// <summary>
            /// A 1024-byte receive buffer whose start StartEthernet compares with the expected
            /// response.
            /// </summary>
            internal byte[] m_aucBuffer = new byte[1024];
            /// <summary>
            /// A distinct object per entry, passed as the async state; MessageReceivedCallback
            /// finds the entry by reference equality on it.
            /// </summary>
            internal Object m_oState = new Object();
            // Zeit
            internal DateTime oDateTime;
        }

        /// <summary>
        /// Sends the request to the subnet's broadcast address and keeps the socket listening for
        /// replies.
        /// </summary>
        private void BroadCastSend(IPAddress oIP, IPAddress oSubnetMask)
        {
            BroadcastInfo oBroadcastInfo = new BroadcastInfo();
            string str = "Gartario-Request";
            Byte[] aucSendBytes = Encoding.ASCII.GetBytes(str);
            int nPort = 8552;
            IPAddress oBroadcast = GetBroadcastAddress(oIP, oSubnetMask);
            // Without a broadcast address, for example when the mask length differs from the
            // address length, no socket is created.
            if (oBroadcast == null)
            {
                return;
            }
            try
            {
                // identify network interface
                oBroadcastInfo.m_oIP = oIP;
                oBroadcastInfo.m_oSubnetMask = oSubnetMask;
                // prepare socket
                oBroadcastInfo.m_oSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                oBroadcastInfo.m_oIPEndPoint = new IPEndPoint(oBroadcast, nPort);
                // Sending to a broadcast address requires the Broadcast option.
                oBroadcastInfo.m_oSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                // broadcast
                oBroadcastInfo.m_oSocket.SendTo(aucSendBytes, oBroadcastInfo.m_oIPEndPoint);
                Console.WriteLine("Broadcast sent :" + oBroadcastInfo.m_oSocket.LocalEndPoint.ToString());
                // prepare receive
                oBroadcastInfo.m_nPortReceive = ((IPEndPoint)oBroadcastInfo.m_oSocket.LocalEndPoint).Port;
                // SendTo bound the socket to a local port, and replies to the broadcast arrive on
                // that same port.
                oBroadcastInfo.m_oBindEndPoint = new IPEndPoint(IPAddress.Any, oBroadcastInfo.m_nPortReceive);
                // Added before BeginReceiveFrom so the callback can always find the entry by its
                // state object.
                lock (m_oLockBIL)
                {
                    // The timestamp is set under the lock and later read by StopCheckIPs.
                    oBroadcastInfo.oDateTime = DateTime.Now;
                    m_oBroadcastInfoList.Add(oBroadcastInfo);
                }
                oBroadcastInfo.m_oIAsyncResult = oBroadcastInfo.m_oSocket.BeginReceiveFrom(oBroadcastInfo.m_aucBuffer, 0, oBroadcastInfo.m_aucBuffer.Length, SocketFlags.None, ref oBroadcastInfo.m_oBindEndPoint, new AsyncCallback(MessageReceivedCallback), oBroadcastInfo.m_oState);
            }
            catch (Exception e)
            {
                Helper.TraceWriteLine("BroadCastSend: " + e.Message);
            }
        }

        /// <summary>
        /// Calculates the broadcast address from the specified address and subnetmask.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="subnetMask">The subnet mask.</param>
        private IPAddress GetBroadcastAddress(IPAddress address, IPAddress subnetMask)
        {
            // A null address or mask gives null.
            if ((address == null) || (subnetMask == null))
            {
                return null;
            }
            Byte[] bytesAddress = address.GetAddressBytes();
            Byte[] bytesSubnetMask = subnetMask.GetAddressBytes();

            if (bytesAddress.Length != bytesSubnetMask.Length)
            {
                return null;
            }
            Byte[] broadcastAddress = new Byte[bytesAddress.Length];
            for (int i = 0; i < broadcastAddress.Length; i++)
            {
                broadcastAddress[i] = Convert.ToByte(bytesAddress[i] | (bytesSubnetMask[i] ^ 255));
            }
            return new IPAddress(broadcastAddress);
        }

        /// <summary>
        /// Runs for each completed receive on any socket in the list.
        /// </summary>
        private void MessageReceivedCallback(IAsyncResult result)
        {
            try
            {
                Helper.TraceWriteLine("MessageReceivedCallback");
                BroadcastInfo oBroadcastInfo = null;
                lock (m_oLockBIL)
                {
                    // Matching on the state object passed to BeginReceiveFrom links the completed
                    // receive to its socket, even when it completes before its IAsyncResult is
                    // stored.
                    foreach (BroadcastInfo item in m_oBroadcastInfoList)
                    {
                        if (item.m_oState == result.AsyncState)
                        {
                            // Called with the list lock held; StartEthernet only starts a thread
                            // for the check, so the lock is not held during the check itself.
                            StartEthernet(result, item);
                            oBroadcastInfo = item;
                        }
                    }
                    // A socket already closed and removed by CheckIPs or StopCheckIPs finds no
                    // entry, so its receive is neither ended nor re-armed.
                    if (oBroadcastInfo != null)
                    {
                        // The receive is re-armed on the same socket, so one broadcast can gather
                        // replies from several devices.
                        oBroadcastInfo.m_oIAsyncResult = oBroadcastInfo.m_oSocket.BeginReceiveFrom(oBroadcastInfo.m_aucBuffer, 0, oBroadcastInfo.m_aucBuffer.Length, SocketFlags.None, ref oBroadcastInfo.m_oBindEndPoint, new AsyncCallback(MessageReceivedCallback), oBroadcastInfo.m_oState);
                    }
                }
            }
            catch (SocketException ex)
            {
                Console.WriteLine("Error: {0} {1}", ex.ErrorCode, ex.Message);
                return;
            }
        }

        /// <summary>
        /// Ends the receive and checks the sender's address only for an exact response datagram.
        /// </summary>
        void StartEthernet(System.IAsyncResult result, BroadcastInfo oBroadcastInfo)
        {

            byte[] oResponse = Encoding.ASCII.GetBytes("Gartario-Response");
            Helper.TraceWriteLine("StartEthernet");
            try
            {
                if (oBroadcastInfo == null)
                {
                    return;
                }
                // EndReceiveFrom replaces this with the sender's address.
                EndPoint oStationEndPoint = new IPEndPoint(0, 0);
                int nReceived;
                IPAddress a_ipGartario;
                nReceived = oBroadcastInfo.m_oSocket.EndReceiveFrom(result, ref oStationEndPoint);
                a_ipGartario = ((IPEndPoint)oStationEndPoint).Address;
                // Accepts only a datagram whose length and bytes exactly equal "Gartario-Response".
                if (nReceived == oResponse.Length)
                {
                    for (int i = 0; i < nReceived; i++)
                    {
                        // The first differing byte rejects the datagram without starting a check.
                        if (oBroadcastInfo.m_aucBuffer[i] != oResponse[i])
                        {
                            return;
                        }
                    }
                    try
                    {
                        // The check runs on its own thread, one per matching reply, so the
                        // callback returns and re-arms without waiting.
                        Thread oThread = new Thread(() =>
                        {
                            try
                            {
                                Server.s_oPortList.CheckEthernetIsOpen(a_ipGartario);
                            }
                            catch (Exception e)
                            {
                                Helper.TraceWriteLine("Helper.NewEventLogEntry Exception: " + e.Message);
                            }
                        });
                        oThread.Name = "CheckIPThread " + a_ipGartario.ToString();
                        oThread.Start();

                    }
                    catch (Exception e)
                    {
                        Helper.TraceWriteLine("Helper.NewEventLogEntry Exception: " + e.Message);
                    }
                }

            }
            catch (SocketException ex)
            {
                Console.WriteLine("Error: {0} {1}", ex.ErrorCode, ex.Message);
                return;
            }
        }
    }
}
