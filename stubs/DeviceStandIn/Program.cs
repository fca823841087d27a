// Stands in for the device hardware, which is not here. This program plays the device side of
// the telegram protocol (frame layout: comment at the top of
// GartarioServiceLibrary/src/Data/Telegram.cs), written from the service's side of it.
//   no arguments        virtual device on stdin/stdout in ChannelVirtual's hex format
//                       ("12,3C," both ways, no newline); the service starts it as
//                       Resources\Virtual_L1a.exe ... Virtual_L201.exe and the name gives the
//                       first group sub-device it plays
//   --tcp [port]        Ethernet device on 127.0.0.1:8552 (loopback only, one client at a time,
//                       raw frame bytes); --group N picks the group (default 2)
// State that must outlive a restart is kept in a file (see Device.GetStatePath).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;

namespace DeviceStandIn
{
    /// <summary>
    /// Start and the two transports of the device stand-in
    /// </summary>
    internal class Program
    {
        private const int c_nPortDefault = 8552;
        private static readonly byte[] s_aucHex = { (byte)'0', (byte)'1', (byte)'2', (byte)'3', (byte)'4', (byte)'5', (byte)'6', (byte)'7',
                                                    (byte)'8', (byte)'9', (byte)'A', (byte)'B', (byte)'C', (byte)'D', (byte)'E', (byte)'F' };

        private static int Main(string[] astrArgs)
        {
            bool bTcp = false;
            int nPort = c_nPortDefault;
            int nGroup = -1;

            for (int ii = 0; ii < astrArgs.Length; ii++)
            {
                if (astrArgs[ii] == "--tcp")
                {
                    bTcp = true;
                    if ((ii + 1 < astrArgs.Length) && int.TryParse(astrArgs[ii + 1], out nPort))
                    {
                        ii++;
                    }
                    else
                    {
                        nPort = c_nPortDefault;
                    }
                }
                else if ((astrArgs[ii] == "--group") && (ii + 1 < astrArgs.Length))
                {
                    nGroup = byte.Parse(astrArgs[++ii]);
                }
                else
                {
                    Console.Error.WriteLine("usage: DeviceStandIn.exe [--tcp [port]] [--group N]");
                    return 1;
                }
            }

            // Virtual_L<group>[a|b][v<version>]: the name the service starts it by (no Regex:
            // it slows the start, and the service waits only ~66 ms per attempt for the answer)
            string strName = Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location);
            byte ucGroup = 2;
            byte ucVersion = 1;
            string strVariant = "";
            if (strName.StartsWith("Virtual_L", StringComparison.OrdinalIgnoreCase))
            {
                string strRest = strName.Substring(9).ToLower();
                int nDigits = 0;
                while ((nDigits < strRest.Length) && char.IsDigit(strRest[nDigits]))
                {
                    nDigits++;
                }
                int nVersion = strRest.IndexOf('v');
                if ((nDigits > 0) && byte.TryParse(strRest.Substring(0, nDigits), out ucGroup))
                {
                    strVariant = strRest.Substring(nDigits, ((nVersion < 0) ? strRest.Length : nVersion) - nDigits);
                    if ((nVersion < 0) || !byte.TryParse(strRest.Substring(nVersion + 1), out ucVersion))
                    {
                        ucVersion = 1;
                    }
                }
                else
                {
                    ucGroup = 2;
                }
            }
            if (nGroup >= 0)
            {
                ucGroup = (byte)nGroup;
            }
            // device type (g,0,0,0,0): Virtual_L1a serves devices 2,3 and Virtual_L1b 4..8
            byte ucDeviceType = (byte)((strVariant == "b") ? 4 : ((ucGroup == 1) ? 2 : 1));

            Device oDevice = new Device(ucGroup, ucDeviceType, ucVersion, Device.GetStatePath(strName, ucGroup, bTcp));
            if (bTcp)
            {
                RunTcp(oDevice, nPort);
            }
            else
            {
                RunVirtual(oDevice);
            }
            return 0;
        }

        /// <summary>
        /// Virtual device: hex digits in, each byte ended by one char below '0'; the reply goes
        /// out as two uppercase hex digits and a ',' per byte, flushed at once
        /// </summary>
        private static void RunVirtual(Device oDevice)
        {
            Stream oIn = Console.OpenStandardInput();
            Stream oOut = Console.OpenStandardOutput();
            FrameReader oReader = new FrameReader();
            byte[] aucBuffer = new byte[512];
            int nValue = 0;
            int nDigits = 0;
            int nRead;

            while ((nRead = oIn.Read(aucBuffer, 0, aucBuffer.Length)) > 0)
            {
                bool bRequest = false;
                for (int ii = 0; ii < nRead; ii++)
                {
                    int nChar = aucBuffer[ii];
                    if (nChar < '0')
                    {
                        // a separator ends a byte; CR/LF or a double separator bring nothing
                        if (nDigits > 0)
                        {
                            bRequest |= oReader.Add((byte)nValue);
                        }
                        nValue = 0;
                        nDigits = 0;
                    }
                    else
                    {
                        nValue = (nValue << 4) + ((nChar <= '9') ? (nChar - '0') : ((nChar >= 'a') ? (nChar - 'a' + 10) : (nChar - 'A' + 10)));
                        nDigits++;
                    }
                }
                if (bRequest)
                {
                    byte[] aucReply = oReader.Answer(oDevice);
                    byte[] aucHex = new byte[aucReply.Length * 3];
                    for (int nPos = 0; nPos < aucReply.Length; nPos++)
                    {
                        aucHex[nPos * 3] = s_aucHex[aucReply[nPos] >> 4];
                        aucHex[nPos * 3 + 1] = s_aucHex[aucReply[nPos] & 0x0F];
                        aucHex[nPos * 3 + 2] = (byte)',';
                    }
                    oOut.Write(aucHex, 0, aucHex.Length);
                    oOut.Flush();
                }
            }
            oDevice.Save();
        }

        /// <summary>
        /// Ethernet device: raw frame bytes with one client at a time on the loopback address
        /// </summary>
        private static void RunTcp(Device oDevice, int nPort)
        {
            TcpListener oListener = new TcpListener(IPAddress.Loopback, nPort);
            byte[] aucBuffer = new byte[512];

            oListener.Start();
            Console.WriteLine("DeviceStandIn: group " + oDevice.ucGroup + " on 127.0.0.1:" + nPort + ", state " + oDevice.strStatePath);
            for (; ; )
            {
                using (TcpClient oClient = oListener.AcceptTcpClient())
                {
                    FrameReader oReader = new FrameReader();
                    int nRead;
                    try
                    {
                        oClient.NoDelay = true;
                        NetworkStream oStream = oClient.GetStream();
                        while ((nRead = oStream.Read(aucBuffer, 0, aucBuffer.Length)) > 0)
                        {
                            bool bRequest = false;
                            for (int ii = 0; ii < nRead; ii++)
                            {
                                bRequest |= oReader.Add(aucBuffer[ii]);
                            }
                            if (bRequest)
                            {
                                byte[] aucReply = oReader.Answer(oDevice);
                                oStream.Write(aucReply, 0, aucReply.Length);
                            }
                        }
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }
    }

    /// <summary>
    /// Collects requests F0|FC|L|[link 5]|CB|LEN_HI LEN_LO|DATA|0F and builds the reply
    /// F0|FC|CB|STATUS|LEN_HI LEN_LO|DATA|0F to the last whole one. The service has one request
    /// out at a time, so a request with a newer one behind it was given up (e.g. while the
    /// virtual process was still starting) and gets no answer, which would only be stale input.
    /// </summary>
    internal class FrameReader
    {
        private const byte c_ucStart = 0xF0;
        private const byte c_ucStop = 0x0F;

        private List<byte> m_listIn = new List<byte>();
        private List<byte> m_listRequest;

        /// <summary>
        /// Takes the next byte; true when a whole request is there. A broken frame is dropped
        /// and the next 0xF0 starts a new one.
        /// </summary>
        public bool Add(byte ucData)
        {
            if ((m_listIn.Count == 0) && (ucData != c_ucStart))
            {
                return false;
            }
            m_listIn.Add(ucData);
            if ((m_listIn.Count == 3) && (ucData > 1))
            {
                m_listIn.Clear();
                return false;
            }
            // F0 FC L [link 5] CB LEN_HI LEN_LO
            int nHeader = 6 + ((m_listIn.Count >= 3) ? 5 * m_listIn[2] : 0);
            if (m_listIn.Count < nHeader + 1)
            {
                return false;
            }
            int nLength = (m_listIn[nHeader - 2] << 8) | m_listIn[nHeader - 1];
            if (m_listIn.Count < nHeader + nLength + 1)
            {
                return false;
            }
            if (ucData != c_ucStop)
            {
                m_listIn.Clear();
                return false;
            }
            m_listRequest = m_listIn;
            m_listIn = new List<byte>();
            return true;
        }

        /// <summary>
        /// Lets the device answer the last request collected by Add and returns the reply frame
        /// </summary>
        public byte[] Answer(Device oDevice)
        {
            byte ucFC = m_listRequest[1];
            byte[] aucLink = null;
            int nPos = 3;
            if (m_listRequest[2] == 1)
            {
                aucLink = m_listRequest.GetRange(nPos, 5).ToArray();
                nPos += 5;
            }
            byte ucCB = m_listRequest[nPos++];
            int nLength = (m_listRequest[nPos] << 8) | m_listRequest[nPos + 1];
            byte[] aucData = m_listRequest.GetRange(nPos + 2, nLength).ToArray();

            byte[] aucDataOut;
            byte ucStatus = oDevice.Request(ucFC, aucLink, aucData, out aucDataOut);
            if (aucDataOut == null)
            {
                aucDataOut = new byte[0];
            }
            byte[] aucOut = new byte[7 + aucDataOut.Length];
            aucOut[0] = c_ucStart;
            aucOut[1] = ucFC;
            aucOut[2] = ucCB;
            aucOut[3] = ucStatus;
            aucOut[4] = (byte)(aucDataOut.Length >> 8);
            aucOut[5] = (byte)aucDataOut.Length;
            Array.Copy(aucDataOut, 0, aucOut, 6, aucDataOut.Length);
            aucOut[aucOut.Length - 1] = c_ucStop;
            return aucOut;
        }
    }
}
