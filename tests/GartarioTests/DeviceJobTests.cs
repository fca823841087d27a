using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using GartarioServiceLibrary.Data;
using GartarioServiceLibrary.Service.COM;
using GartarioServiceLibrary.Service.WCF;
using Xunit;

namespace GartarioTests
{
    /// <summary>
    /// One session for the tests of DeviceJobTests: Mono's net.tcp client takes a message about
    /// every 50 ms, and each new session first gets the whole structure of every open port
    /// </summary>
    public class DeviceJobSession : IDisposable
    {
        public readonly ServiceSession m_oSession = new ServiceSession();

        public void Dispose()
        {
            m_oSession.Dispose();
        }
    }

    /// <summary>
    /// The service's device jobs through its WCF operations, on virtual devices (the stand-in run
    /// by the service as Resources\Virtual_L*.exe) and on the Ethernet stand-in at 127.0.0.1. The
    /// service keeps ports open between sessions, so the tests share the ports they open; a job
    /// that changes a device for good (bootloader, close) gets a port and stand-in of its own and
    /// closes it at the end.
    /// </summary>
    [Collection("Service")]
    public class DeviceJobTests : IClassFixture<DeviceJobSession>
    {
        private const string c_strVirtual = "\\tmp\\x\\dev.gartario";
        private const string c_strEthernet = "127.0.0.1";
        private const string c_strNoPort = "\\tmp\\x\\none.gartario";
        private static readonly byte[] s_aucVirtual = { 2, 255, 255, 1, 1 };   // Virtual_L2, device 1, version 1

        private readonly ServiceSession m_oSession;
        private readonly IGartarioService m_oService;
        private readonly int m_nFrom;                       // information before this index came before the test

        /// <summary>
        /// Each test signs on: ContinuousTelegramm opens the telegram gate
        /// </summary>
        public DeviceJobTests(DeviceJobSession oFixture)
        {
            m_oSession = oFixture.m_oSession;
            m_oService = m_oSession.m_oService;
            lock (m_oSession.m_listInformation)
            {
                m_nFrom = m_oSession.m_listInformation.Count;
            }
            SignOn(m_oSession);
        }

        #region Helper
        private static void SignOn(ServiceSession oSession)
        {
            Assert.Equal((uint)ReturnCode.OK, oSession.m_oService.DoOrder(null, null, (byte)OrderCode.ContinuousTelegramm));
            // as the client library does: clients of version 0 get no SendFunction
            Assert.Equal((uint)ReturnCode.OK, oSession.m_oService.DoOrder("1", null, (byte)OrderCode.SetVersion));
        }

        /// <summary>
        /// Opens a virtual port (aucLink given) or the Ethernet port by its IP, unless it is open,
        /// and waits until the device's structure is read (its serial number can be read)
        /// </summary>
        private static void Open(IGartarioService oService, string strPort, byte[] aucLink = null)
        {
            uint unRC = (aucLink == null) ? oService.DoOrder(strPort, null, (byte)OrderCode.CheckIPAddress)
                                          : oService.DoOrder(strPort, aucLink, (byte)OrderCode.VirtualOpen);
            Assert.True((unRC == (uint)ReturnCode.OK) || (unRC == (uint)ReturnCode.ComPort_IsOpen), "open: " + (ReturnCode)unRC);
            byte[] aucSerial = { (aucLink == null) ? (byte)2 : aucLink[0], 0, 0, 0, 2 };
            Assert.True(WaitUntil(() => oService.ReadParam(strPort, aucSerial).m_unRC == (uint)ReturnCode.OK), strPort + " does not open");
        }

        private static bool WaitUntil(Func<bool> oCondition, int nTimeoutMs = 20000)
        {
            Stopwatch oWatch = Stopwatch.StartNew();
            while (!oCondition())
            {
                if (oWatch.ElapsedMilliseconds > nTimeoutMs)
                {
                    return false;
                }
                Thread.Sleep(200);
            }
            return true;
        }

        /// <summary>
        /// Waits for an Information of this type and port (since the test began, in the shared
        /// session), with this link if one is given and a payload that fits, and returns its payload
        /// </summary>
        private static T Wait<T>(ServiceSession oSession, int nFrom, InformationTyp oTyp, string strPort, byte[] aucLink = null, Func<T, bool> oMatch = null, int nTimeoutMs = 20000) where T : class
        {
            Predicate<Information> oFits = o => (o.m_unInfoTyp == (uint)oTyp) && (o.m_strPortName == strPort)
                && ((aucLink == null) || ((o.m_aucLink != null) && o.m_aucLink.SequenceEqual(aucLink)))
                && ((o.m_oObject is T) || (typeof(T) == typeof(object))) && ((oMatch == null) || oMatch(o.m_oObject as T));
            Information oInfo = null;
            Assert.True(WaitUntil(() =>
            {
                lock (oSession.m_listInformation)
                {
                    int nIndex = oSession.m_listInformation.FindIndex(nFrom, oFits);
                    oInfo = (nIndex < 0) ? null : oSession.m_listInformation[nIndex];
                }
                return oInfo != null;
            }, nTimeoutMs), oTyp + " " + strPort + ((aucLink == null) ? "" : " " + string.Join(",", aucLink)) + " not received");
            return oInfo.m_oObject as T;
        }

        private T Wait<T>(InformationTyp oTyp, string strPort, byte[] aucLink = null, Func<T, bool> oMatch = null, int nTimeoutMs = 20000) where T : class
        {
            return Wait(m_oSession, m_nFrom, oTyp, strPort, aucLink, oMatch, nTimeoutMs);
        }

        /// <summary>
        /// CRC32_Firmware (CRC-32 0x04C11DB7, MSB first, start 0xFFFFFFFF, over whole big-endian words)
        /// </summary>
        private static uint Crc(byte[] aucData, int nPos, int nLength)
        {
            uint unCrc = 0xFFFFFFFF;
            for (int ii = nPos; ii + 3 < nPos + nLength; ii += 4)
            {
                unCrc ^= (uint)((aucData[ii] << 24) | (aucData[ii + 1] << 16) | (aucData[ii + 2] << 8) | aucData[ii + 3]);
                for (int nBit = 0; nBit < 32; nBit++)
                {
                    unCrc = ((unCrc & 0x80000000) != 0) ? (unCrc << 1) ^ 0x04C11DB7 : (unCrc << 1);
                }
            }
            return unCrc;
        }

        private static void PutInt(byte[] aucData, int nPos, ulong ulValue, int nBytes = 4)
        {
            for (int ii = 0; ii < nBytes; ii++)
            {
                aucData[nPos + ii] = (byte)(ulValue >> (8 * (nBytes - 1 - ii)));
            }
        }

        /// <summary>
        /// Intel HEX file of a boot block at 0x8000 (length, CRC, mode, date at offset 12, firmware
        /// table at 64 with block 0 = unFwId) and 64 firmware bytes at 0x8840, ending below 0x40000
        /// </summary>
        private static byte[] HexFile(uint unFwId, byte[] aucDate)
        {
            byte[] aucImage = Enumerable.Repeat((byte)0xFF, 0x880).ToArray();
            Array.Clear(aucImage, 0, 64);
            PutInt(aucImage, 0, 56);                                  // boot block CRC covers 8..63
            Array.Copy(aucDate, 0, aucImage, 12, 8);
            for (int ii = 0x840; ii < 0x880; ii++)
            {
                aucImage[ii] = (byte)ii;
            }
            PutInt(aucImage, 64, unFwId);
            PutInt(aucImage, 68, 64);                                 // firmware block 0: length, source, destination, CRC
            PutInt(aucImage, 72, 0x8840, 8);
            PutInt(aucImage, 80, 0x10000, 8);
            PutInt(aucImage, 88, Crc(aucImage, 0x840, 64));
            PutInt(aucImage, 4, Crc(aucImage, 8, 56));

            StringBuilder oSB = new StringBuilder(":020000040000FA\r\n");
            for (int nPos = 0; nPos < aucImage.Length; nPos += 32)
            {
                byte[] aucLine = new byte[37];                       // count, address 2, type 0, 32 bytes, checksum
                aucLine[0] = 32;
                PutInt(aucLine, 1, (ulong)(0x8000 + nPos), 2);
                Array.Copy(aucImage, nPos, aucLine, 4, 32);
                aucLine[36] = (byte)(0 - aucLine.Take(36).Sum(e => e));
                oSB.Append(":" + BitConverter.ToString(aucLine).Replace("-", "") + "\r\n");
            }
            oSB.Append(":00000001FF\r\n");
            return Encoding.ASCII.GetBytes(oSB.ToString());
        }
        #endregion

        [Fact]
        public void VirtualOpenPublishesTheDeviceStructure()
        {
            // a port of its own, so its structure comes while the session looks on
            const string c_strPort = "\\tmp\\x\\struct.gartario";
            byte[] aucLink = { 2, 255, 255, 1, 2 };                            // version 2: Virtual_L2v2.exe
            Assert.Equal((uint)ReturnCode.FileCanSwitchToVirtual, m_oService.DoOrder(c_strPort, aucLink, (byte)OrderCode.VirtualCanOpen));
            Open(m_oService, c_strPort, aucLink);
            Assert.Equal((uint)ReturnCode.ComPort_IsOpen, m_oService.DoOrder(c_strPort, aucLink, (byte)OrderCode.VirtualOpen));

            Wait<object>(InformationTyp.AddPort, c_strPort);
            Wait<InfoDevice>(InformationTyp.AddDevice, c_strPort, null, o => o.aucDeviceNumber.SequenceEqual(new byte[] { 0x47, 0x41, 2, 1 }));
            Wait<InfoOther>(InformationTyp.SendOtherInfos, c_strPort, null, o => o.m_unInfoOtherTyp == (uint)InfoOtherTyp.AddFirmware && o.astrData[0] == "24");     // FWID_GARTARIO_PX_V2
            Wait<InfoGroupSubDevice>(InformationTyp.AddGroupSubDevice, c_strPort, new byte[] { 2, 255, 255, 255, 255 }, o => o.strGroupSubDeviceName == "Gartario_L2");
            Wait<InfoSubDevice>(InformationTyp.AddSubDevice, c_strPort, new byte[] { 2, 1, 255, 255, 255 }, o => o.strInstanceName == "Axis1" && o.strConnectionName == "Port_B");
            Wait<InfoGroupParamAssembly>(InformationTyp.AddGroupParamAssembly, c_strPort, new byte[] { 2, 0, 255, 255, 255 }, o => o.strGroupParamAssemblyName == "Settings");
            Wait<InfoParamAssembly>(InformationTyp.AddParamAssembly, c_strPort, new byte[] { 2, 0, 1, 255, 255 }, o => o.strInstanceName == "Settings");
            Wait<InfoParam>(InformationTyp.AddParam, c_strPort, new byte[] { 2, 0, 1, 0, 0 }, o => o.strSymbol == "SPEED" && o.ulMax == 3000);
            Wait<InfoParam>(InformationTyp.AddParam, c_strPort, new byte[] { 2, 0, 0, 0, 1 }, o => o.strSymbol == "VERSION" && o.ulValue == 2);
            Wait<InfoParamLinkList>(InformationTyp.AddDatalogger, c_strPort, new byte[] { 2, 0, 255, 255, 255 });
            Wait<InfoParamLinkList>(InformationTyp.AddActualValues, c_strPort, new byte[] { 2, 1, 255, 255, 255 });
            // no RemoveDevice for a device that was not known before
            lock (m_oSession.m_listInformation)
            {
                Assert.DoesNotContain(m_oSession.m_listInformation, o => o.m_unInfoTyp == (uint)InformationTyp.RemoveDevice && o.m_strPortName == c_strPort);
            }
            Assert.Equal((uint)ReturnCode.OK, m_oService.DoOrder(c_strPort, null, (byte)OrderCode.VirtualClose));
        }

        [Theory]
        [InlineData(2, 1, 1, ReturnCode.FileCanSwitchToVirtual)]   // Virtual_L2 plays any device
        [InlineData(1, 3, 1, ReturnCode.FileCanSwitchToVirtual)]   // Virtual_L1a: devices 2, 3
        [InlineData(1, 9, 1, ReturnCode.Unknown_Device)]           // no simulator for device 9 of group 1
        [InlineData(7, 1, 1, ReturnCode.Unknown_Device)]           // no simulator for group 7
        [InlineData(2, 1, 3, ReturnCode.ERROR)]                    // Virtual_L2v3.exe is not there
        public void VirtualCanOpenFindsTheSimulator(byte ucGroup, byte ucDevice, byte ucVersion, ReturnCode oExpected)
        {
            Assert.Equal((uint)oExpected, m_oService.DoOrder(c_strNoPort, new byte[] { ucGroup, 255, 255, ucDevice, ucVersion }, (byte)OrderCode.VirtualCanOpen));
        }

        [Fact]
        public void EthernetDeviceOpensByItsIPAddress()
        {
            Open(m_oService, c_strEthernet);
            // from the session's start: the port came then, if it was open before, or later
            Wait<object>(m_oSession, 0, InformationTyp.AddPort, c_strEthernet);
            Wait<InfoDevice>(m_oSession, 0, InformationTyp.AddDevice, c_strEthernet, null, o => o.aucDeviceNumber.SequenceEqual(new byte[] { 0x47, 0x41, 2, 1 }));
            Wait<InfoParam>(m_oSession, 0, InformationTyp.AddParam, c_strEthernet, new byte[] { 2, 1, 1, 0, 1 }, o => o.strSymbol == "ACCEL");
        }

        [Theory]
        [InlineData(c_strVirtual)]
        [InlineData(c_strEthernet)]
        public void ReadParamAndReadParamAssembly(string strPort)
        {
            Open(m_oService, strPort, (strPort == c_strVirtual) ? s_aucVirtual : null);
            ReturnReadParam oRead = m_oService.ReadParam(strPort, new byte[] { 2, 1, 0, 0, 2 });
            Assert.Equal((uint)ReturnCode.OK, oRead.m_unRC);
            Assert.Equal(100201UL, oRead.m_ulValue);
            ReturnReadParamAssembly oAssembly = m_oService.ReadParamAssembly(strPort, new byte[] { 2, 0, 0, 0, 255 });
            Assert.Equal((uint)ReturnCode.OK, oAssembly.m_unRC);
            Assert.Equal(new byte[] { 0, 1, 2 }, oAssembly.m_aucParamID);
            Assert.Equal(new ulong[] { 1, 1, 100200 }, oAssembly.m_aulValue);
        }

        [Theory]
        [InlineData("ReadParam", c_strVirtual, new byte[] { 2, 0, 1, 0, 255 }, 8194u)]              // one param needs every field
        [InlineData("ReadParam", c_strVirtual, new byte[] { 255, 0, 1, 0, 0 }, 8194u)]
        [InlineData("ReadParam", c_strNoPort, new byte[] { 2, 0, 1, 0, 0 }, 12290u)]                // port not open
        [InlineData("ReadParam", c_strVirtual, new byte[] { 2, 0, 1, 0, 77 }, 12296u)]              // Unknown_Param
        [InlineData("ReadParamAssembly", c_strVirtual, new byte[] { 2, 0, 1, 0, 0 }, 8194u)]        // param must be 255
        [InlineData("ReadParamAssembly", c_strVirtual, new byte[] { 2, 0, 255, 0, 255 }, 8194u)]
        [InlineData("ReadParamAssembly", c_strNoPort, new byte[] { 2, 0, 1, 0, 255 }, 12290u)]
        [InlineData("ReadParamAssembly", c_strVirtual, new byte[] { 2, 0, 9, 0, 255 }, 12295u)]     // unknown assembly
        [InlineData("WriteParam", c_strVirtual, new byte[] { 2, 0, 1, 255, 0 }, 8194u)]
        [InlineData("WriteParam", c_strNoPort, new byte[] { 2, 0, 1, 0, 0 }, 12290u)]
        [InlineData("WriteParam", c_strVirtual, new byte[] { 2, 0, 1, 0, 77 }, 12296u)]
        [InlineData("SendFunctionCode", c_strVirtual, new byte[] { 2, 0, 1, 255, 255 }, 8194u)]     // SAVE_CUSTOMER: whole sub-devices only
        [InlineData("SendFunctionCode", c_strNoPort, new byte[] { 2, 0, 255, 255, 255 }, 12290u)]
        public void LinkAndPortRules(string strOperation, string strPort, byte[] aucLink, uint unExpected)
        {
            Open(m_oService, c_strVirtual, s_aucVirtual);
            switch (strOperation)
            {
                case "ReadParam":
                    Assert.Equal(unExpected, m_oService.ReadParam(strPort, aucLink).m_unRC);
                    break;
                case "ReadParamAssembly":
                    Assert.Equal(unExpected, m_oService.ReadParamAssembly(strPort, aucLink).m_unRC);
                    break;
                case "WriteParam":
                    Assert.Equal(unExpected, m_oService.WriteParam(strPort, aucLink, 100));
                    break;
                default:
                    Assert.Equal(unExpected, m_oService.SendFunctionCode(strPort, aucLink, (byte)FC.SAVE_CUSTOMER));
                    break;
            }
        }

        [Theory]
        [InlineData(c_strVirtual)]
        [InlineData(c_strEthernet)]
        public void WriteParamPushesParamChanged(string strPort)
        {
            byte[] aucAccel = { 2, 1, 1, 0, 1 };                    // ACCEL of instance 1, 10..1000
            Open(m_oService, strPort, (strPort == c_strVirtual) ? s_aucVirtual : null);
            ulong ulValue = (m_oService.ReadParam(strPort, aucAccel).m_ulValue == 300) ? 301UL : 300UL;

            Assert.Equal((uint)ReturnCode.OK, m_oService.WriteParam(strPort, aucAccel, ulValue));
            Wait<InfoParamValue>(InformationTyp.ParamChanged, strPort, aucAccel, o => o.ulValue == ulValue && o.bChanged);
            Assert.Equal(ulValue, m_oService.ReadParam(strPort, aucAccel).m_ulValue);
            Assert.Equal((uint)ReturnCode.ParameterNotChanged, m_oService.WriteParam(strPort, aucAccel, ulValue));
            if (strPort == c_strVirtual)
            {
                // the device refuses a value above max (three refusals in a row: the Ethernet
                // channel would take a fourth error as a lost connection)
                Assert.Equal((uint)ReturnCode.Data, m_oService.WriteParam(strPort, aucAccel, 5000));
            }
        }

        [Theory]
        [InlineData(FC.SAVE_CUSTOMER, 2, 0, 255, 255, 255)]
        [InlineData(FC.LOAD_CUSTOMER, 2, 0, 1, 0, 1)]             // the load codes take any link
        [InlineData(FC.SAVE_FACTORY, 2, 255, 255, 255, 255)]
        [InlineData(FC.LOAD_FACTORY, 2, 0, 1, 255, 255)]
        [InlineData(FC.LOAD_DEFAULT, 2, 0, 1, 0, 2)]
        [InlineData(FC.QUIT, 2, 0, 255, 255, 255)]
        [InlineData(FC.RESET, 2, 1, 255, 255, 255)]
        [InlineData(FC.REGULATOR_OFF, 2, 1, 255, 255, 255)]
        [InlineData(FC.REGULATOR_ON, 2, 1, 255, 255, 255)]
        [InlineData(FC.DELETE_OPERATING_HOUR, 2, 0, 255, 255, 255)]
        [InlineData(FC.DELETE_ENERGIE_COUNTER, 2, 0, 255, 255, 255)]
        [InlineData(FC.DELETE_DL, 2, 0, 255, 255, 255)]
        [InlineData(FC.START_HW_TEST, 2, 0, 255, 255, 255)]       // CommandStarted, then polled with FC 127
        public void FunctionCodeIsSentAndPublished(FC oFC, byte uc1, byte uc2, byte uc3, byte uc4, byte uc5)
        {
            byte[] aucLink = { uc1, uc2, uc3, uc4, uc5 };
            Open(m_oService, c_strVirtual, s_aucVirtual);
            Assert.Equal((uint)ReturnCode.OK, m_oService.SendFunctionCode(c_strVirtual, aucLink, (byte)oFC));
            Wait<InfoSendFunction>(InformationTyp.SendFunction, c_strVirtual, aucLink, o => o.ucFC == (byte)oFC);
            if (oFC == FC.DELETE_DL)
            {
                Wait<object>(InformationTyp.ClearDataloggerEntrys, c_strVirtual, aucLink);
            }
        }

        [Theory]
        [InlineData(FC.READ_VALUE, ReturnCode.FC)]               // not a function code (below 128)
        [InlineData((FC)200, ReturnCode.FC)]                     // not in the service's list
        [InlineData(FC.START_BOOTLOADER, ReturnCode.InformationLinkInvalid)]
        public void FunctionCodeRules(FC oFC, ReturnCode oExpected)
        {
            Assert.Equal((uint)oExpected, m_oService.SendFunctionCode(c_strVirtual, new byte[] { 2, 0, 1, 0, 255 }, (byte)oFC));
        }

        [Fact]
        public void CommandSequenceRunsEachCommand()
        {
            byte[] aucRegulator = { 2, 0, 2, 0, 2 };
            Open(m_oService, c_strVirtual, s_aucVirtual);
            // command b is function code 128 + b: REGULATOR_ON, then REGULATOR_OFF
            Assert.Equal((uint)ReturnCode.OK, m_oService.DoOrder(c_strVirtual, new byte[] { 8, 7 }, (byte)OrderCode.CommandSequence));
            Wait<InfoSendFunction>(InformationTyp.SendFunction, c_strVirtual, null, o => o.ucFC == (byte)FC.REGULATOR_OFF);
            Assert.Equal(0UL, m_oService.ReadParam(c_strVirtual, aucRegulator).m_ulValue);
            Assert.Equal((uint)ReturnCode.OK, m_oService.DoOrder(c_strVirtual, new byte[] { 8 }, (byte)OrderCode.CommandSequence));
            Assert.Equal(1UL, m_oService.ReadParam(c_strVirtual, aucRegulator).m_ulValue);

            Assert.Equal((uint)ReturnCode.FC, m_oService.DoOrder(c_strVirtual, new byte[] { 100 }, (byte)OrderCode.CommandSequence));
            Assert.Equal((uint)ReturnCode.InformationDataInvalid, m_oService.DoOrder(c_strVirtual, null, (byte)OrderCode.CommandSequence));
            Assert.Equal((uint)ReturnCode.Unknown_Port, m_oService.DoOrder(c_strNoPort, new byte[] { 8 }, (byte)OrderCode.CommandSequence));
        }

        [Fact]
        public void ChangePollingBringsAValueTheDeviceChanged()
        {
            byte[] aucSpeed = { 2, 1, 1, 0, 0 };                    // SPEED of instance 1, default 1500
            Open(m_oService, c_strVirtual, s_aucVirtual);
            ulong ulValue = (m_oService.ReadParam(c_strVirtual, aucSpeed).m_ulValue == 2500) ? 2400UL : 2500UL;
            Assert.Equal((uint)ReturnCode.OK, m_oService.WriteParam(c_strVirtual, aucSpeed, ulValue));
            // the device sets its default; the service's model learns it only by polling the change state
            Assert.Equal((uint)ReturnCode.OK, m_oService.SendFunctionCode(c_strVirtual, aucSpeed, (byte)FC.LOAD_DEFAULT));
            Wait<InfoParamValue>(InformationTyp.ParamChanged, c_strVirtual, aucSpeed, o => o.ulValue == 1500);
        }

        [Fact]
        public void DataLoggerEntriesAndActualValuesArriveFromTheEthernetPort()
        {
            Open(m_oService, c_strEthernet);
            InfoParamValueList oActual = Wait<InfoParamValueList>(InformationTyp.AddActualValuesEntry, c_strEthernet, new byte[] { 2, 0, 255, 255, 255 });
            // clock, operating seconds, energy, regulator, temperature; the alignment's UI, SP and
            // temperature readings and the analog output as measured
            Assert.Equal(9, oActual.aulValue.Length);
            // the stand-in logs an entry every 10 operating seconds: [entry number, its seconds, temperature]
            InfoParamValueList oEntry = Wait<InfoParamValueList>(InformationTyp.AddDataloggerEntry, c_strEthernet, new byte[] { 2, 0, 255, 255, 255 }, null, 25000);
            Assert.Equal(oEntry.aulValue[0] * 10, oEntry.aulValue[1]);
        }

        [Fact]
        public void StartBootloaderThenChangeFirmwareIds()
        {
            const string c_strPort = "\\tmp\\x\\boot.gartario";
            byte[] aucNewId = { 0x4C, 0x00, 0x01, 0x07 };
            Open(m_oService, c_strPort, new byte[] { 1, 255, 255, 5, 1 });     // Virtual_L1b
            Assert.Equal((uint)ReturnCode.UNKNOWN, m_oService.DoOrder(c_strPort, aucNewId, (byte)OrderCode.ChangeFwIds));   // IDs only in boot mode

            Assert.Equal((uint)ReturnCode.OK, m_oService.DoOrder(c_strPort, null, (byte)OrderCode.StartBootloader));
            Wait<object>(InformationTyp.RemoveGroupSubDevice, c_strPort, new byte[] { 1, 255, 255, 255, 255 });
            // in boot mode the device shows as number {0} with the firmware in state BootMode
            Wait<InfoDevice>(InformationTyp.AddDevice, c_strPort, null, o => o.aucDeviceNumber.SequenceEqual(new byte[] { 0 }));
            Wait<InfoOther>(InformationTyp.SendOtherInfos, c_strPort, null, o => o.m_unInfoOtherTyp == (uint)InfoOtherTyp.AddFirmware && o.astrData[7] == "1");

            Assert.Equal((uint)ReturnCode.OK, m_oService.DoOrder(c_strPort, aucNewId, (byte)OrderCode.ChangeFwIds));
            Wait<InfoOther>(InformationTyp.SendOtherInfos, c_strPort, null, o => o.m_unInfoOtherTyp == (uint)InfoOtherTyp.AddFirmware && o.astrData[0] == 0x4C000107u.ToString());
            Assert.Equal((uint)ReturnCode.OK, m_oService.DoOrder(c_strPort, null, (byte)OrderCode.StartBootloader));   // already there

            Assert.Equal((uint)ReturnCode.DataLength, m_oService.DoOrder(c_strPort, new byte[] { 1, 2, 3 }, (byte)OrderCode.ChangeFwIds));
            Assert.Equal((uint)ReturnCode.DataLength, m_oService.DoOrder(c_strPort, new byte[132], (byte)OrderCode.ChangeFwIds));
            Assert.Equal((uint)ReturnCode.Unknown_Port, m_oService.DoOrder(c_strNoPort, aucNewId, (byte)OrderCode.ChangeFwIds));
            Assert.Equal((uint)ReturnCode.Unknown_Port, m_oService.DoOrder(c_strNoPort, null, (byte)OrderCode.StartBootloader));
            Assert.Equal((uint)ReturnCode.OK, m_oService.DoOrder(c_strPort, null, (byte)OrderCode.VirtualClose));
        }

        [Theory]
        [InlineData("\\tmp\\x\\fw.gartario", 45)]                    // Virtual_L101: restarts its process
        [InlineData(c_strEthernet, 46)]                                // the TCP stand-in: the service reconnects
        public void FirmwareUpdateFromAnIntelHexFile(string strPort, byte ucHundredths)
        {
            byte[] aucLink = (strPort == c_strEthernet) ? null : new byte[] { 101, 255, 255, 1, 1 };
            byte[] aucDate = { 0x07, 0xE8, 6, 1, 10, 20, 30, ucHundredths };  // 2024-06-01 10:20:30
            Open(m_oService, strPort, aucLink);
            // the file must carry the device's firmware ID (another test may have changed the stand-in's)
            InfoOther oFirmware = null;
            lock (m_oSession.m_listInformation)
            {
                oFirmware = m_oSession.m_listInformation.Where(o => o.m_strPortName == strPort && (o.m_oObject as InfoOther) != null
                    && ((InfoOther)o.m_oObject).m_unInfoOtherTyp == (uint)InfoOtherTyp.AddFirmware).Select(o => (InfoOther)o.m_oObject).LastOrDefault();
            }
            byte[] aucFile = HexFile(uint.Parse(oFirmware.astrData[0]), aucDate);
            byte[] aucSize = new byte[4];
            PutInt(aucSize, 0, (ulong)aucFile.Length);
            Assert.Equal((uint)ReturnCode.OK, m_oService.DoOrder(strPort, aucSize, (byte)OrderCode.UpdateClear));
            for (int nPos = 0; nPos < aucFile.Length; nPos += 1024)
            {
                Assert.Equal((uint)ReturnCode.OK, m_oService.DoOrder(strPort, aucFile.Skip(nPos).Take(1024).ToArray(), (byte)OrderCode.UpdateFilePart));
            }
            byte[] aucCrc = new byte[4];
            PutInt(aucCrc, 0, Crc(aucFile, 0, aucFile.Length));
            Assert.Equal((uint)ReturnCode.OK, m_oService.DoOrder(strPort, aucCrc, (byte)OrderCode.UpdateStart));

            // into the bootloader, restarted after 5 s, erase, write, run, read again after 5 s
            Wait<InfoOther>(InformationTyp.SendOtherInfos, strPort, null, o => o.m_unInfoOtherTyp == (uint)InfoOtherTyp.UpdateFirmware
                && o.m_unReturnCode == (uint)ReturnCode.FirmwareUpdateIsProgrammingFlash && o.aucData[0] == 99, 30000);
            Wait<InfoOther>(InformationTyp.SendOtherInfos, strPort, null, o => o.m_unInfoOtherTyp == (uint)InfoOtherTyp.UpdateFirmware
                && o.m_unReturnCode == (uint)ReturnCode.FirmwareUpdateIsDone && o.aucData[0] == 100, 30000);
            Assert.Equal((uint)ReturnCode.FirmwareUpdateIsDone, m_oService.DoOrder(strPort, null, (byte)OrderCode.UpdateCheckDone));
            Wait<InfoOther>(InformationTyp.SendOtherInfos, strPort, null, o => o.m_unInfoOtherTyp == (uint)InfoOtherTyp.AddFirmware
                && o.astrData[8] == "2024.06.01 10:20:30 " + (ucHundredths * 10).ToString("D3") + "0");
            Open(m_oService, strPort, aucLink);                                 // out of boot mode again
            if (aucLink != null)
            {
                Assert.Equal((uint)ReturnCode.OK, m_oService.DoOrder(strPort, null, (byte)OrderCode.VirtualClose));
            }
        }

        [Fact]
        public void UpdateOrdersRefuseWrongData()
        {
            Assert.Equal((uint)ReturnCode.OrderDataLength, m_oService.DoOrder(c_strVirtual, new byte[] { 0, 4 }, (byte)OrderCode.UpdateClear));
            Assert.Equal((uint)ReturnCode.OrderLocation, m_oService.DoOrder(c_strVirtual, new byte[] { 1 }, (byte)OrderCode.UpdateFilePart));     // no file begun

            Assert.Equal((uint)ReturnCode.OK, m_oService.DoOrder(c_strVirtual, new byte[] { 0, 0, 0, 4 }, (byte)OrderCode.UpdateClear));
            Assert.Equal((uint)ReturnCode.OrderDataLength, m_oService.DoOrder(c_strVirtual, new byte[5], (byte)OrderCode.UpdateFilePart));   // more than announced
            Assert.Equal((uint)ReturnCode.OrderLocation, m_oService.DoOrder(c_strVirtual, new byte[] { 1 }, (byte)OrderCode.UpdateFilePart));  // that ended the file

            Assert.Equal((uint)ReturnCode.OK, m_oService.DoOrder(c_strVirtual, new byte[] { 0, 0, 0, 4 }, (byte)OrderCode.UpdateClear));
            Assert.Equal((uint)ReturnCode.OrderLocation, m_oService.DoOrder(c_strNoPort, new byte[] { 1, 2, 3, 4 }, (byte)OrderCode.UpdateFilePart));

            Assert.Equal((uint)ReturnCode.OK, m_oService.DoOrder(c_strVirtual, new byte[] { 0, 0, 0, 4 }, (byte)OrderCode.UpdateClear));
            Assert.Equal((uint)ReturnCode.OK, m_oService.DoOrder(c_strVirtual, new byte[] { 1, 2, 3, 4 }, (byte)OrderCode.UpdateFilePart));
            Assert.Equal((uint)ReturnCode.FirmwareUpdateIsInit, m_oService.DoOrder(c_strVirtual, null, (byte)OrderCode.UpdateCheckDone));
            Assert.Equal((uint)ReturnCode.FirmwareCRCFileTransfer, m_oService.DoOrder(c_strVirtual, new byte[] { 0, 0, 0, 0 }, (byte)OrderCode.UpdateStart));
        }

        [Fact]
        public void VirtualCloseEndsThePort()
        {
            const string c_strPort = "\\tmp\\x\\close.gartario";
            Open(m_oService, c_strPort, new byte[] { 1, 255, 255, 2, 1 });      // Virtual_L1a
            // the function code START_BOOTLOADER, which no other port may get: the device turns up in boot mode
            Assert.Equal((uint)ReturnCode.OK, m_oService.SendFunctionCode(c_strPort, new byte[] { 1, 255, 255, 255, 255 }, (byte)FC.START_BOOTLOADER));
            Wait<InfoDevice>(InformationTyp.AddDevice, c_strPort, null, o => o.aucDeviceNumber.SequenceEqual(new byte[] { 0 }));

            Assert.Equal((uint)ReturnCode.OK, m_oService.DoOrder(c_strPort, null, (byte)OrderCode.VirtualClose));
            Wait<object>(InformationTyp.RemovePort, c_strPort);
            Assert.Equal((uint)ReturnCode.Unknown_Port, m_oService.DoOrder(c_strPort, null, (byte)OrderCode.VirtualClose));
            Assert.Equal((uint)ReturnCode.Unknown_Port, m_oService.ReadParamAssembly(c_strPort, new byte[] { 1, 0, 1, 0, 255 }).m_unRC);
        }

        /// <summary>
        /// GartarioServiceCom shares the static Server only with a GartarioService in its own
        /// process, so this test hosts the WCF service itself (net.tcp port 8551), opens a virtual
        /// device through it, and then works on that port through the COM-style class.
        /// </summary>
        [Fact]
        public void GartarioServiceComWorksOnAPortOfItsProcess()
        {
            const string c_strPort = "\\tmp\\x\\com.gartario";
            const string c_strAddress = "net.tcp://localhost:8551/GartarioServiceLibrary";
            // the service looks for its simulators in Resources beside its assembly
            string strResources = Path.Combine(Path.GetDirectoryName(new Uri(typeof(GartarioServiceCom).Assembly.CodeBase).LocalPath), "Resources");
            Directory.CreateDirectory(strResources);
            File.Copy(Path.Combine(ServiceHostFixture.s_strRoot, "GartarioServiceLibrary", "bin", ServiceHostFixture.BuildConfiguration(), "net48", "Resources", "Virtual_L201.exe"),
                      Path.Combine(strResources, "Virtual_L201.exe"), true);

            ServiceHost oHost = new ServiceHost(typeof(GartarioService));
            oHost.AddServiceEndpoint(typeof(IGartarioService), ServiceSession.CreateBinding(), c_strAddress);
            oHost.Open();
            try
            {
                using (GartarioServiceCom oCom = new GartarioServiceCom())
                using (ServiceSession oSession = new ServiceSession(c_strAddress))
                {
                    byte[] aucSerial = { 201, 1, 0, 0, 2 };
                    byte[] aucAccel = { 201, 0, 1, 0, 1 };
                    Assert.True(Math.Abs((oCom.GetServerDateTime() - DateTime.Now).TotalMinutes) < 1);
                    Assert.Equal((uint)ReturnCode.Unknown_Port, oCom.ReadParam(c_strPort, aucSerial).m_unRC);
                    // the COM sign-on opens the gate of this process's Server; the session only opens the port
                    Assert.Equal(ReturnCode.OK, oCom.DoOrder(null, null, (byte)OrderCode.ContinuousTelegramm));
                    Assert.Equal((uint)ReturnCode.OK, oSession.m_oService.DoOrder(c_strPort, new byte[] { 201, 255, 255, 1, 1 }, (byte)OrderCode.VirtualOpen));
                    Assert.True(WaitUntil(() => oCom.ReadParam(c_strPort, aucSerial).m_unRC == (uint)ReturnCode.OK));

                    Assert.Equal(100201UL, oCom.ReadParam(c_strPort, aucSerial).m_ulValue);
                    Assert.Equal((uint)ReturnCode.OK, oCom.ReadParamAssembly(c_strPort, new byte[] { 201, 1, 0, 0, 255 }).m_unRC);
                    Assert.Equal(ReturnCode.OK, oCom.WriteParam(c_strPort, aucAccel, 321));
                    Assert.Equal(321UL, oCom.ReadParam(c_strPort, aucAccel).m_ulValue);
                    Assert.Equal(ReturnCode.OK, oCom.SendFunctionCode(c_strPort, aucAccel, (byte)FC.LOAD_DEFAULT));
                    Assert.Equal(200UL, oCom.ReadParam(c_strPort, aucAccel).m_ulValue);
                    Assert.Equal(ReturnCode.InformationLinkInvalid, oCom.WriteParam(c_strPort, new byte[] { 201, 0, 1, 0, 255 }, 1));
                    Assert.Equal(ReturnCode.Unknown_Port, oCom.ChangeAddress(c_strNoPort, aucAccel, 3));

                    Assert.Equal((uint)ReturnCode.OK, oSession.m_oService.DoOrder(c_strPort, null, (byte)OrderCode.VirtualClose));
                }
            }
            finally
            {
                oHost.Abort();
            }
        }
    }
}
