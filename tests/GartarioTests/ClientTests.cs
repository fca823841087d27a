/*
 * Runs the client library's jobs through one shared ModelAccess against the service on the local
 * machine and the simulated device at c_strIP. ClientFixture connects and signs on, asks the
 * service for the device, and records every ModelChanged event so tests can check that an action
 * was reported. Device tests write or order, then read back, and poll the model with WaitUntil,
 * because cached values and events arrive after the call returns. File tests save the device into
 * the test directory, open that file as its own location and close it again. The Rules region
 * checks parsing and conversion on Param, Link and IntelHexFile objects built locally, without the
 * service.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using GartarioWCFLibrary.Alignment;
using GartarioWCFLibrary.ExternalController;
using GartarioWCFLibrary.FirmwareFile;
using GartarioWCFLibrary.GartarioServiceReference;
using GartarioWCFLibrary.Model;
using Xunit;

namespace GartarioTests
{
    /// <summary>
    /// One ModelAccess for the client tests (its connection is static): connected, signed on as
    /// the WPF program's ConnectionHandler does, with the Ethernet stand-in opened by its IP, and the model
    /// events it received
    /// </summary>
    public class ClientFixture : IDisposable
    {
        /// <summary>
        /// Every call uses this string as the device's location key; the CheckIPAddress order in
        /// Open adds that location to the model.
        /// </summary>
        public const string c_strIP = "127.0.0.1";
        /// <summary>
        /// Backslash form of the test directory, used for every path handed to ModelAccess and
        /// IntelHexFile; the fixture and HexFile create and write files through the forward-slash
        /// form of the same directory.
        /// </summary>
        public const string c_strDir = "\\tmp\\gartariotest\\";
        /// <summary>
        /// xUnit creates one fixture for the whole test class, so a test that disconnects leaves
        /// this instance disconnected until the next Open reconnects it.
        /// </summary>
        public readonly ModelAccess m_oModelAccess = new ModelAccess();
        /// <summary>
        /// Grows for the life of the fixture and is never cleared, so HasEvent also finds events
        /// raised during earlier tests.
        /// </summary>
        public readonly List<ModelAccess.MyEventArgs> m_listEvent = new List<ModelAccess.MyEventArgs>();

        public ClientFixture()
        {
            // The handler and HasEvent take the same lock on the list, so an event added while a
            // test searches the list cannot disturb the search.
            m_oModelAccess.ModelChanged += (s, e) => { lock (m_listEvent) m_listEvent.Add((ModelAccess.MyEventArgs)e); };
            // Deletes the test directory recursively with its files, so each run starts empty:
            // SaveAs writes new files and LoadFile of none.gartario finds nothing.
            if (Directory.Exists("/tmp/gartariotest"))
            {
                Directory.Delete("/tmp/gartariotest", true);
            }
            Directory.CreateDirectory("/tmp/gartariotest");
        }

        /// <summary>
        /// Connects and signs on unless connected, then opens the device by its IP unless it is in
        /// the model, and waits until its parameters are there
        /// </summary>
        public ModelAccess Open()
        {
            // Every test begins with Open, so connecting and sign-on happen only while the
            // connection is down, for example after ConnectDisconnectAbortAndServerTime has closed
            // it.
            if (!m_oModelAccess.IsConnected())
            {
                Assert.Equal(ReturnCode.OK, m_oModelAccess.ConnectServer("localhost", 8550));
                // The sign-on order goes to the service itself, which is why both the location and
                // the Link are empty.
                Assert.Equal(ReturnCode.OK, m_oModelAccess.DoOrder("", new Link(), OrderCode.SERVER_SIGNON));
            }
            // Parameter 2_1_2_0_3 serves as the sign that the device is in the model; only while
            // it is missing does the CheckIPAddress order ask the service to look for a device at
            // c_strIP.
            if (m_oModelAccess.GetParam(c_strIP, new Link("2_1_2_0_3")) == null)
            {
                Assert.Equal(ReturnCode.OK, m_oModelAccess.DoOrder(c_strIP, new Link(), OrderCode.CheckIPAddress));
            }
            // The parameters come in after the order returns, so Open polls for up to the default
            // 20 seconds and fails the test with this message if none arrive.
            Assert.True(WaitUntil(() => m_oModelAccess.GetParam(c_strIP, new Link("2_1_2_0_3")) != null), "no device on " + c_strIP);
            return m_oModelAccess;
        }

        /// <summary>
        /// Both texts must match exactly; a null strLocation matches only events whose location is
        /// null, as the disconnect event is.
        /// </summary>
        public bool HasEvent(string strInfo, string strLocation)
        {
            lock (m_listEvent)
            {
                return m_listEvent.Exists(e => e.strInfo == strInfo && e.strLocation == strLocation);
            }
        }

        public static bool WaitUntil(Func<bool> oCondition, int nTimeoutMs = 20000)
        {
            // The condition is checked before any sleep, so one that already holds returns at
            // once; otherwise it is checked every 100 ms, and false comes back only after a failed
            // check made when more than nTimeoutMs have passed, so the wait can overrun by up to
            // one sleep plus one check.
            Stopwatch oWatch = Stopwatch.StartNew();
            while (!oCondition())
            {
                if (oWatch.ElapsedMilliseconds > nTimeoutMs)
                {
                    return false;
                }
                Thread.Sleep(100);
            }
            return true;
        }

        public void Dispose()
        {
            // Runs once after the last test of the class and closes the connection that Open made.
            m_oModelAccess.DisconnectServer();
        }
    }

    /// <summary>
    /// The client library's jobs through ModelAccess against the service and the device stand-in,
    /// and the rules they rest on
    /// </summary>
    [Collection("Service")]
    public class ClientTests : IClassFixture<ClientFixture>
    {
        /// <summary>
        /// The same constant as the fixture's, so the tests and Open address one location.
        /// </summary>
        private const string c_strIP = ClientFixture.c_strIP;
        private readonly ClientFixture m_oFixture;

        public ClientTests(ClientFixture oFixture)
        {
            m_oFixture = oFixture;
        }

        #region Helper
        /// <summary>
        /// Writes a value to the device and waits until the model has it (the service pushes
        /// ParamChanged after the write)
        /// </summary>
        private static void Write(ModelAccess oMA, Link oLink, object oValue)
        {
            // The wait compares the model's cached ulValue with the raw value the device returns,
            // not with oValue, so writes whose raw form differs from the written object still
            // match; a short -20, for example, reads back sign-extended to 64 bits.
            Assert.Equal(ReturnCode.OK, oMA.WriteParam(c_strIP, oLink, oValue));
            ulong ulValue = oMA.ReadParam(c_strIP, oLink).m_ulValue;
            Assert.True(ClientFixture.WaitUntil(() => oMA.GetParam(c_strIP, oLink).ulValue == ulValue));
        }

        /// <summary>
        /// The device saved to a new file, opened as a file location
        /// </summary>
        private string SavedFile(ModelAccess oMA, string strName)
        {
            // SaveAs with an empty Link saves the whole device; LoadFile then opens the file as a
            // location keyed by this path, which the caller must close, since a second LoadFile of
            // an open file gives FileIsOpen.
            string strFile = ClientFixture.c_strDir + strName;
            Assert.Equal(ReturnCode.OK, oMA.SaveAs(c_strIP, new Link(), strFile));
            Assert.Equal(ReturnCode.OK, oMA.LoadFile(strFile));
            return strFile;
        }

        private static void PutInt(byte[] aucData, int nPos, ulong ulValue, int nBytes = 4)
        {
            // Big-endian, highest byte first: PutInt(a, 72, 0x8840, 8) stores 00 00 00 00 00 00 88
            // 40 at offsets 72 to 79; the byte cast drops any bits above nBytes * 8.
            for (int ii = 0; ii < nBytes; ii++)
            {
                aucData[nPos + ii] = (byte)(ulValue >> (8 * (nBytes - 1 - ii)));
            }
        }

        /// <summary>
        /// CRC32_Firmware: 0x04C11DB7, MSB first, start 0xFFFFFFFF, over whole big-endian words
        /// </summary>
        private static uint Crc(byte[] aucData, int nPos, int nLength)
        {
            // No final XOR is applied, and the loop runs only while a whole four-byte word
            // remains, so trailing bytes short of a word stay out of the CRC; both calls in
            // HexFile pass multiples of 4 (64 and 56).
            uint unCrc = 0xFFFFFFFF;
            for (int ii = nPos; ii + 3 < nPos + nLength; ii += 4)
            {
                // Each word is read big-endian and XORed into the register, which is then shifted
                // left 32 times, XORing the polynomial each time the bit leaving the top was set.
                unCrc ^= (uint)((aucData[ii] << 24) | (aucData[ii + 1] << 16) | (aucData[ii + 2] << 8) | aucData[ii + 3]);
                for (int nBit = 0; nBit < 32; nBit++)
                {
                    unCrc = ((unCrc & 0x80000000) != 0) ? (unCrc << 1) ^ 0x04C11DB7 : (unCrc << 1);
                }
            }
            return unCrc;
        }

        /// <summary>
        /// Intel HEX file: boot block at 0x8000 (length 56, CRC, date at 12, firmware table at 64
        /// with block 0 = unFwId) and 64 firmware bytes at 0x8840
        /// </summary>
        private static string HexFile(string strName, uint unFwId, byte[] aucDate)
        {
            // The image covers 0x880 bytes from address 0x8000; everything starts as 0xFF, then
            // the boot block's first 64 bytes are zeroed so fields not set below read 0.
            byte[] aucImage = Enumerable.Repeat((byte)0xFF, 0x880).ToArray();
            Array.Clear(aucImage, 0, 64);
            PutInt(aucImage, 0, 56);
            Array.Copy(aucDate, 0, aucImage, 12, 8);
            // Firmware table entry at offset 64: the id, length 64, start address 0x8840 as eight
            // bytes at 72, a second eight-byte value at 80, and at 88 the CRC of the 64 image
            // bytes at offset 0x840, where address 0x8840 falls (0x8000 + 0x840); those bytes
            // remain 0xFF.
            PutInt(aucImage, 64, unFwId);
            PutInt(aucImage, 68, 64);
            PutInt(aucImage, 72, 0x8840, 8);
            PutInt(aucImage, 80, 0x10000, 8);
            PutInt(aucImage, 88, Crc(aucImage, 0x840, 64));
            // The boot block CRC covers the 56 bytes from offset 8, the length stored at offset 0,
            // so the length and CRC fields themselves are outside it, and so is the table at 64;
            // the two CRCs therefore do not depend on each other's order.
            PutInt(aucImage, 4, Crc(aucImage, 8, 56));
            // The file opens with a type-04 record setting the upper 16 address bits to 0;
            // HexFileParsing shows that data before such a record is refused.
            StringBuilder oSB = new StringBuilder(":020000040000FA\r\n");
            // 0x880 / 32 gives 68 data records of 32 bytes each.
            for (int nPos = 0; nPos < aucImage.Length; nPos += 32)
            {
                // Record bytes: count, two address bytes, record type (left 0, a data record), 32
                // data bytes and the checksum, 37 in all.
                byte[] aucLine = new byte[37];
                aucLine[0] = 32;
                PutInt(aucLine, 1, (ulong)(0x8000 + nPos), 2);
                Array.Copy(aucImage, nPos, aucLine, 4, 32);
                // The checksum is the low byte of the negated sum of the 36 bytes before it, so
                // all 37 bytes sum to 0 modulo 256, as LoadFile checks.
                aucLine[36] = (byte)(0 - aucLine.Take(36).Sum(e => e));
                // BitConverter.ToString gives uppercase hex pairs joined by hyphens; removing the
                // hyphens leaves the 74 hex digits that follow the colon.
                oSB.Append(":" + BitConverter.ToString(aucLine).Replace("-", "") + "\r\n");
            }
            // The end-of-file record closes the text; the returned path uses the backslash
            // directory form that ModelAccess receives.
            File.WriteAllText("/tmp/gartariotest/" + strName, oSB + ":00000001FF\r\n");
            return ClientFixture.c_strDir + strName;
        }

        /// <summary>
        /// The caller's measurement for the alignment, an external meter: it measures the stand-in's
        /// simulated physical value (assembly 4: UI input, SP input, temperature, AO output), not
        /// the device's reading; with m_oRC set it fails
        /// </summary>
        private class MeasureSignal : IMeasureSignal
        {
            /// <summary>
            /// Set by each test to the ModelAccess under test; GetAV reads the simulated values
            /// through it.
            /// </summary>
            public ModelAccess m_oMA;
            public ReturnCode m_oRC = ReturnCode.OK;

            public ReturnCode GetAV(string strLocation, Link oLink, IO_Signal oIOS, ref float fValue)
            {
                // While m_oRC holds an error, every measurement fails with that code before any
                // read, which lets a test check that the meter's error comes back from each
                // calibration.
                if (m_oRC != ReturnCode.OK)
                {
                    return m_oRC;
                }
                // The signal's place in the list picks the assembly-4 parameter: UI 0, SP 1, TEMP
                // 2, AO 3; a signal not in the list gives index -1.
                ReturnReadParam oRead = m_oMA.ReadParam(strLocation, new Link(oLink, "x_x_4_0_" + new[] { IO_Signal.UI, IO_Signal.SP, IO_Signal.TEMP, IO_Signal.AO }.ToList().IndexOf(oIOS)));
                // fValue is set from the raw value even when the read failed; the caller learns of
                // the failure only from the returned code.
                fValue = GartarioWCFLibrary.HelperClass.DataType.GetF32(oRead.m_ulValue);
                return (ReturnCode)oRead.m_unRC;
            }
        }

        /// <summary>
        /// The operator applies fVolt to the universal input of every sub-device the alignment takes
        /// </summary>
        private static void ApplyUIInput(ModelAccess oMA, float fVolt)
        {
            // Only device locations are walked, so open files are skipped, and every sub-device of
            // every group gets the value, so whichever sub-devices the alignment picks have the
            // input applied.
            foreach (Location oLocation in oMA.GetLocationList().listLocation.Where(e => e.bIsDevice))
            {
                foreach (SubDevice oSD in oLocation.oDevice.listGroupSubDevice.SelectMany(e => e.listSubDevice))
                {
                    // Parameter 0 of assembly 4 is what MeasureSignal reads for IO_Signal.UI, so
                    // the meter reads back the applied voltage.
                    Assert.False(GartarioWCFLibrary.HelperClass.Helper.IsError(oMA.WriteParam(oLocation.strLocation, new Link(oSD.oLink, "x_x_4_0_0"), fVolt)));
                }
            }
        }

        private static float ReadF32(ModelAccess oMA, string strLink)
        {
            // Reads the device itself rather than the model's cache and turns the raw bits into a
            // float.
            return GartarioWCFLibrary.HelperClass.DataType.GetF32(oMA.ReadParam(c_strIP, new Link(strLink)).m_ulValue);
        }

        private static void AssertAllOK(List<ReturnCode> listRC)
        {
            // Alignment calls return a list of codes, all of which must be OK; an empty list
            // passes too.
            Assert.All(listRC, e => Assert.Equal(ReturnCode.OK, e));
        }
        #endregion

        [Fact]
        public void ConnectDisconnectAbortAndServerTime()
        {
            ModelAccess oMA = m_oFixture.Open();
            Assert.True(oMA.IsConnected());
            // Server and client clocks must agree within one minute.
            Assert.True(Math.Abs((oMA.GetServerDateTime() - DateTime.Now).TotalMinutes) < 1);
            TimeSpan oAge = DateTime.Now - ModelAccess.oBuildTimeServer;        // a real build time, not a hash
            Assert.True(oAge >= TimeSpan.Zero && oAge < TimeSpan.FromDays(1), ModelAccess.oBuildTimeServer.ToString());

            // Disconnecting drops the model: the device is gone, the disconnect event carries no
            // location, and later calls report codes.
            Assert.Equal(ReturnCode.OK, oMA.DisconnectServer());
            Assert.False(oMA.IsConnected());
            Assert.Null(oMA.GetDevice(c_strIP));
            Assert.True(m_oFixture.HasEvent("Disconnect from Server", null));
            Assert.Equal(ReturnCode.DisconnectFromServer, oMA.DoOrder("", new Link(), OrderCode.CheckAlive));
            Assert.Equal(ReturnCode.Unknown_Location, oMA.Reset(c_strIP, new Link("2")));      // no exception
            // After AbortConnectServer, a connect to a port with no service must fail and leave
            // the client disconnected; the next test's Open reconnects.
            Assert.Equal(ReturnCode.OK, oMA.AbortConnectServer());
            Assert.NotEqual(ReturnCode.OK, oMA.ConnectServer("localhost", 8549));     // no service there
            Assert.False(oMA.IsConnected());
        }

        [Fact]
        public void TheModelAndItsEvents()
        {
            ModelAccess oMA = m_oFixture.Open();
            // "Port added" was already recorded during Open; "SubDevice refreshed" may come later,
            // so it is polled.
            Assert.True(m_oFixture.HasEvent("Port added", c_strIP));
            Assert.True(ClientFixture.WaitUntil(() => m_oFixture.HasEvent("SubDevice refreshed", c_strIP)));
            // Links name levels by depth: "2" a group of sub-devices, "2_0" a sub-device,
            // "2_0_192" a group of assemblies, "2_1_1_0" an assembly and five parts a parameter.
            Assert.Contains(oMA.GetLocationList().listLocation, e => e.strLocation == c_strIP && e.oLocationType == LocationType.IP);
            Device oDevice = oMA.GetDevice(c_strIP);
            Assert.Equal(new byte[] { 0x47, 0x41, 2, 1 }, oDevice.aucDeviceNumber);
            Assert.Equal("Gartario_L2", oMA.GetGroupSubDevice(c_strIP, new Link("2")).strGroupSubDeviceName);
            Assert.Equal(2, oMA.GetGroupSubDevice(c_strIP, new Link("2")).listSubDevice.Count);
            Assert.Equal("Settings", oMA.GetParamAssembly(c_strIP, new Link("2_1_1_0")).strInstanceName);
            Assert.Equal(6, oMA.GetSubDevice(c_strIP, new Link("2_0")).listGroupParamAssembly.Count);
            Assert.Equal("DataLogger", oMA.GetGroupParamAssembly(c_strIP, new Link("2_0_192")).strGroupParamAssemblyName);
            Param oParam = oMA.GetParam(c_strIP, new Link("2_1_0_0_2"));
            Assert.Equal("SERIAL", oParam.strSymbol);
            Assert.Equal(100201UL, oParam.ulValue);
            Assert.Equal(2u, oMA.GetFirmware(c_strIP).unFirmwareID);      // Gartario_PX_CE.hex of the WPF table
            Assert.Contains(FC.BlockTransferRequest, oMA.GetDevice(c_strIP).aoFC);
            Assert.Equal(PropertyUnit.TEMP_DEGREE_C, oMA.GetParam(c_strIP, new Link("2_1_2_0_3")).oProperty.oUnit);
            // Parameter 9 does not exist: the model lookup gives null instead of throwing.
            Assert.Null(oMA.GetParam(c_strIP, new Link("2_1_0_0_9")));
            // the service's code of a read comes through
            Assert.Equal(ReturnCode.Unknown_Param, (ReturnCode)oMA.ReadParam(c_strIP, new Link("2_1_0_0_9")).m_unRC);
            // An unknown location gives null from GetDevice as well.
            Assert.Null(oMA.GetDevice("192.0.2.1"));
        }

        [Theory]
        [InlineData("2_0_1_0_0", (ushort)1234, "1234")]               // U16
        [InlineData("2_0_1_0_2", (short)-7, "-7")]                     // S16
        [InlineData("2_0_1_0_3", 2.5f, "2.50")]                        // F32
        [InlineData("2_0_1_0_5", "2030-01-02 03:04:05", null)]         // U32 TIME_UTC: a date (the device's clock runs on)
        public void ReadAndWriteTypedValuesOnTheDevice(string strLink, object oValue, string strShown)
        {
            ModelAccess oMA = m_oFixture.Open();
            Link oLink = new Link(strLink);
            Param oParam = oMA.GetParam(c_strIP, oLink);
            // By default a value counts as written when its display text equals strShown, so 2.5f
            // must show as "2.50".
            Func<object, bool> oIsWritten = o => oParam.ValueToStringConverter(o) == strShown;
            // InlineData cannot hold a DateTime, so the date arrives as text and is parsed here;
            // the device clock keeps running, so the check allows 5 seconds either way.
            if (oValue is string)
            {
                DateTime oDate = DateTime.Parse((string)oValue);
                oValue = oDate;
                oIsWritten = o => Math.Abs(((DateTime)o - oDate).TotalSeconds) < 5;
            }
            Assert.Equal(ReturnCode.OK, oMA.WriteParam(c_strIP, oLink, oValue));
            // Checked twice: the device's raw value converted by GetValueFromValue, then the
            // model's cached value, which arrives later and is polled.
            ReturnReadParam oRead = oMA.ReadParam(c_strIP, oLink);
            Assert.Equal((uint)ReturnCode.OK, oRead.m_unRC);
            Assert.True(oIsWritten(oParam.GetValueFromValue(oRead.m_ulValue)));
            Assert.True(ClientFixture.WaitUntil(() => oIsWritten(oParam.GetValue())));

            // A value of the wrong numeric type and an object of no supported type give two
            // different codes.
            Assert.Equal(ReturnCode.NotSame_Type, oMA.WriteParam(c_strIP, oLink, (byte)1));
            Assert.Equal(ReturnCode.NotSame_ObjectType, oMA.WriteParam(c_strIP, oLink, new object()));
        }

        [Fact]
        public void ReadAndWriteStringAndIPInAFile()
        {
            // the stand-in has no string or IP parameter: a file has them (CHAR_START/STRING with
            // 4 characters, U32/IP, both writable)
            const string c_strFile = ClientFixture.c_strDir + "typed.gartario";
            // A minimal model file with one sub-device 5_0 and assembly 5_0_1_0; Min and Max span
            // 0 to 4294967295, so no limit stands in the way of the values written below.
            File.WriteAllText("/tmp/gartariotest/typed.gartario", "<Device lang=\"en-US\" Version=\"1\"><SubDevice id=\"5_0\" DeviceID=\"0\" GSDN=\"T\" SDIN=\"T\">"
                + "<Params><Assembly id=\"5_0_1_0\" Name=\"Typed\">"
                + "<Param id=\"5_0_1_0_0\" Symbol=\"NAME\" Value=\"0\" Property=\"" + 0x34A0E + "\" Default=\"0\" Min=\"0\" Max=\"4294967295\"/>"
                + "<Param id=\"5_0_1_0_1\" Symbol=\"ADDR\" Value=\"0\" Property=\"" + 0x1820E + "\" Default=\"0\" Min=\"0\" Max=\"4294967295\"/>"
                + "</Assembly></Params></SubDevice></Device>");
            ModelAccess oMA = m_oFixture.Open();
            Assert.Equal(ReturnCode.OK, oMA.LoadFile(c_strFile));
            // The finally closes the file even when an assertion fails, so a later LoadFile of the
            // same path does not get FileIsOpen.
            try
            {
                Link oName = new Link("5_0_1_0_0");
                Link oAddress = new Link("5_0_1_0_1");
                Assert.Equal(ReturnCode.OK, oMA.WriteParam(c_strFile, oName, "AB".ToCharArray()));
                // Characters are packed first character in the low byte: 'A' is 0x41 and 'B' is
                // 0x42, giving 0x4241.
                Assert.Equal(0x4241UL, oMA.ReadParam(c_strFile, oName).m_ulValue);
                Assert.Equal("AB", oMA.GetParam(c_strFile, oName).ValueToStringConverter());
                Assert.Equal(ReturnCode.NotSame_ObjectType, oMA.WriteParam(c_strFile, oName, "ABCDE".ToCharArray()));   // longer than the parameter

                Assert.Equal(ReturnCode.OK, oMA.WriteParam(c_strFile, oAddress, IPAddress.Parse("192.168.1.20")));
                // The first octet lands in the low byte and the last in the high byte, so the raw
                // value reads the octets in reverse order.
                Assert.Equal(0x1401A8C0UL, oMA.ReadParam(c_strFile, oAddress).m_ulValue);
                Assert.Equal("192.168.1.20", oMA.GetParam(c_strFile, oAddress).ValueToStringConverter());
                // A parameter absent from the file gives Unknown_Param from the read, as on the
                // device.
                Assert.Equal(ReturnCode.Unknown_Param, (ReturnCode)oMA.ReadParam(c_strFile, new Link("5_0_1_0_7")).m_unRC);
            }
            finally
            {
                Assert.Equal(ReturnCode.OK, oMA.CloseFile(c_strFile));
            }
        }

        [Fact]
        public void FunctionCodesAndOrders()
        {
            ModelAccess oMA = m_oFixture.Open();
            Link oSD = new Link("2_1");
            Link oAccel = new Link("2_1_1_0_1");
            Link oRegulator = new Link("2_1_2_0_2");
            // Save stores the current values as the customer set; LoadDefault then brings back the
            // default 200 and LoadCustomer the saved 555, so the two sets are kept apart.
            Assert.Equal(ReturnCode.OK, oMA.WriteParam(c_strIP, oAccel, (ushort)555));
            Assert.Equal(ReturnCode.OK, oMA.Save(c_strIP, oSD));
            Assert.Equal(ReturnCode.OK, oMA.LoadDefault(c_strIP, oSD));
            Assert.Equal(200UL, oMA.ReadParam(c_strIP, oAccel).m_ulValue);
            Assert.Equal(ReturnCode.OK, oMA.LoadCustomer(c_strIP, oSD));
            Assert.Equal(555UL, oMA.ReadParam(c_strIP, oAccel).m_ulValue);
            Assert.Equal(ReturnCode.OK, oMA.SaveFactory(c_strIP, oSD));
            Assert.Equal(ReturnCode.OK, oMA.LoadFactory(c_strIP, oSD));

            // Regulator parameter 2_1_2_0_2 shows the state: 0 after RegulatorOff, 1 after the
            // one-byte command sequence.
            Assert.Equal(ReturnCode.OK, oMA.RegulatorOff(c_strIP, oSD));
            Assert.Equal(0UL, oMA.ReadParam(c_strIP, oRegulator).m_ulValue);
            Assert.Equal(ReturnCode.OK, oMA.SendCommandSequence(c_strIP, new byte[] { 8 }));   // 128 + 8: REGULATOR_ON
            Assert.Equal(1UL, oMA.ReadParam(c_strIP, oRegulator).m_ulValue);
            Assert.Equal(ReturnCode.OK, oMA.RegulatorOn(c_strIP, oSD));
            Assert.Equal(ReturnCode.OK, oMA.Quit(c_strIP, oSD));
            Assert.Equal(ReturnCode.OK, oMA.Reset(c_strIP, oSD));
            Assert.Equal(ReturnCode.OK, oMA.ClearOperatingHour(c_strIP, oSD));
            Assert.Equal(ReturnCode.OK, oMA.ClearEnergyCounter(c_strIP, oSD));
            Assert.Equal(ReturnCode.OK, oMA.StartHwTest(c_strIP, oSD));

            // Nine bytes are refused with DataLength, while the one-byte sequence above was
            // accepted.
            Assert.Equal(ReturnCode.DataLength, oMA.SendCommandSequence(c_strIP, new byte[9]));
            Assert.Equal(ReturnCode.Unknown_Location, oMA.Quit("192.0.2.1", oSD));
            // Orders to an unknown location give Unknown_Location, while CheckAlive to the empty
            // location goes to the service and succeeds.
            Assert.Equal(ReturnCode.Unknown_Location, oMA.DoOrder("192.0.2.1", oSD, OrderCode.StartBootloader));
            Assert.Equal(ReturnCode.OK, oMA.DoOrder("", new Link(), OrderCode.CheckAlive));
        }

        [Fact]
        public void ModelFiles()
        {
            ModelAccess oMA = m_oFixture.Open();
            Link oSpeed = new Link("2_1_1_0_0");
            // Write waits until the model holds 2100, so the file saved next contains it.
            Write(oMA, oSpeed, (ushort)2100);
            string strFile = SavedFile(oMA, "dev.gartario");
            Assert.Equal(LocationType.FILE, oMA.GetLocation(strFile).oLocationType);
            // Opening a file that is already open is refused.
            Assert.Equal(ReturnCode.FileIsOpen, oMA.LoadFile(strFile));
            Assert.Equal(2100UL, oMA.GetParam(strFile, oSpeed).ulValue);
            // GetSubDeviceFromFile gives the file's sub-device, whose parameters are reached by
            // the full link.
            Assert.Equal("SERIAL", oMA.GetSubDeviceFromFile(strFile).GetParam(new Link("2_0_0_0_2")).strSymbol);

            // a file is changed here, not on a device
            Assert.Equal(ReturnCode.OK, oMA.WriteParam(strFile, oSpeed, (ushort)2200));
            // A write to a file changes only the model and marks the sub-device changed; device
            // orders such as Quit and CheckAlive are refused for file locations.
            Assert.True(oMA.GetSubDevice(strFile, oSpeed).bParamChanged);
            Assert.Equal(ReturnCode.NotPosibleWithFile, oMA.Quit(strFile, oSpeed));
            Assert.Equal(ReturnCode.NotPosibleWithFile, oMA.DoOrder(strFile, new Link(), OrderCode.CheckAlive));
            // Save writes the file and clears the changed flag, which the "SubDevice Clear Flags
            // changed" event reports.
            Assert.Equal(ReturnCode.OK, oMA.Save(strFile, new Link()));
            Assert.True(m_oFixture.HasEvent("SubDevice Clear Flags changed", strFile));
            Assert.False(oMA.GetSubDevice(strFile, oSpeed).bParamChanged);
            // Closing removes the location and reports "Port removed"; a second close gives
            // FileIsNotOpen.
            Assert.Equal(ReturnCode.OK, oMA.CloseFile(strFile));
            Assert.Null(oMA.GetLocation(strFile));
            Assert.True(m_oFixture.HasEvent("Port removed", strFile));
            Assert.Equal(ReturnCode.FileIsNotOpen, oMA.CloseFile(strFile));

            // Reopened, the file holds the 2200 it was saved with while the device still holds
            // 2100, so the file write never reached the device.
            Assert.Equal(ReturnCode.OK, oMA.LoadFile(strFile));
            Assert.Equal(2200UL, oMA.GetParam(strFile, oSpeed).ulValue);
            Assert.Equal(2100UL, oMA.GetParam(c_strIP, oSpeed).ulValue);
            Assert.Equal(ReturnCode.OK, oMA.CloseFile(strFile));
            // A missing file gives Exception rather than a file-specific code.
            Assert.Equal(ReturnCode.Exception, oMA.LoadFile(ClientFixture.c_strDir + "none.gartario"));
        }

        [Fact]
        public void TransmitAFileToTheDevice()
        {
            ModelAccess oMA = m_oFixture.Open();
            Link oSD = new Link("2_0");
            Link oOffset = new Link("2_0_1_0_2");
            Write(oMA, oOffset, (short)10);
            string strFile = SavedFile(oMA, "transmit.gartario");
            // The check passes for the same sub-device link but fails with
            // NotSame_GroupSubDeviceID when the target lies in group 3.
            Assert.Equal(ReturnCode.OK, oMA.CheckTransmitTo(strFile, oSD, c_strIP, oSD));
            Assert.Equal(ReturnCode.NotSame_GroupSubDeviceID, oMA.CheckTransmitTo(strFile, oSD, c_strIP, new Link("3_0")));

            // Only the file gets -20; TransmitTo copies the file's values onto the device, whose
            // raw value then reads -20 sign-extended to 64 bits.
            Assert.Equal(ReturnCode.OK, oMA.WriteParam(strFile, oOffset, (short)-20));
            Assert.Equal(ReturnCode.OK, oMA.TransmitTo(strFile, oSD, c_strIP, oSD));
            Assert.Equal(unchecked((ulong)-20L), oMA.ReadParam(c_strIP, oOffset).m_ulValue);
            // TransmitTo_TryAllSD is expected to return an empty collection for this file and
            // device.
            Assert.Empty(oMA.TransmitTo_TryAllSD(strFile, oSD, c_strIP, oSD));

            // a type file: opened, copied and closed again
            Assert.Equal(ReturnCode.OK, oMA.Save(strFile, new Link()));
            // The device is moved to 30 after the close, so a reading of -20 afterwards can only
            // come from the file.
            Assert.Equal(ReturnCode.OK, oMA.CloseFile(strFile));
            Write(oMA, oOffset, (short)30);
            // Empty Links take the whole file and the whole device.
            Assert.Equal(ReturnCode.OK, oMA.TransmitTypeFileTo(strFile, new Link(), c_strIP, new Link()));
            Assert.Equal(unchecked((ulong)-20L), oMA.ReadParam(c_strIP, oOffset).m_ulValue);
            Assert.Null(oMA.GetLocation(strFile));
        }

        [Fact]
        public void CopyAndPaste()
        {
            ModelAccess oMA = m_oFixture.Open();
            Link oMode0 = new Link("2_0_1_0_4");
            Link oMode1 = new Link("2_1_1_0_4");
            // The two mode parameters start different, 3 and 0, so a 3 in the second after pasting
            // can only come from the copy.
            Write(oMA, oMode0, (byte)3);
            Write(oMA, oMode1, (byte)0);
            Assert.Equal(ReturnCode.OK, oMA.CopyItem(c_strIP, new Link("2_0_1_0")));
            Assert.Equal(ReturnCode.OK, oMA.CheckPasteItemTo(c_strIP, new Link("2_1_1_0")));
            Assert.Equal(ReturnCode.OK, oMA.PasteItemTo(c_strIP, new Link("2_1_1_0")));
            Assert.Equal(3UL, oMA.ReadParam(c_strIP, oMode1).m_ulValue);

            // The copied item is an assembly, so pasting it onto a parameter link gives
            // NotSame_Type.
            Assert.Equal(ReturnCode.NotSame_Type, oMA.PasteItemTo(c_strIP, new Link("2_1_1_0_4")));
            // Copying a parameter that does not exist fails with UNKNOWN, and afterwards the paste
            // that worked before fails as well, so the failed copy left nothing to paste.
            Assert.Equal(ReturnCode.UNKNOWN, oMA.CopyItem(c_strIP, new Link("2_1_1_0_9")));
            Assert.Equal(ReturnCode.UNKNOWN, oMA.PasteItemTo(c_strIP, new Link("2_1_1_0")));
        }

        [Fact]
        public void SwitchASavedFileToAVirtualDevice()
        {
            ModelAccess oMA = m_oFixture.Open();
            Link oSpeed = new Link("2_0_1_0_0");
            // The file is open as a FILE location; SwitchToVirtual turns the same location, still
            // keyed by its path, into VIRTUAL.
            string strFile = SavedFile(oMA, "virtual.gartario");
            Assert.Equal(ReturnCode.OK, oMA.WriteParam(strFile, oSpeed, (ushort)2345));
            Assert.Equal(ReturnCode.OK, oMA.SwitchToVirtual(strFile));
            Assert.Equal(LocationType.VIRTUAL, oMA.GetLocation(strFile).oLocationType);
            // the file's values went to the virtual device
            Assert.Equal(2345UL, oMA.ReadParam(strFile, oSpeed).m_ulValue);
            // Unlike a file, the virtual device accepts device orders such as Quit; CloseFile
            // still removes it.
            Assert.Equal(ReturnCode.OK, oMA.Quit(strFile, new Link("2_0")));
            Assert.Equal(ReturnCode.OK, oMA.CloseFile(strFile));
            Assert.Null(oMA.GetLocation(strFile));

            // a file value that the device refuses (above SPEED's maximum 3000) fails the switch
            strFile = SavedFile(oMA, "refused.gartario");
            // WriteParamLong puts the raw 5000 into the file, which takes it; only the switch,
            // which sends the file's values to the virtual device, fails.
            Assert.Equal(ReturnCode.OK, oMA.WriteParamLong(strFile, oSpeed, 5000));
            Assert.NotEqual(ReturnCode.OK, oMA.SwitchToVirtual(strFile));
            Assert.Equal(ReturnCode.OK, oMA.CloseFile(strFile));
        }

        [Fact]
        public void FirmwareInfoAndUpdate()
        {
            ModelAccess oMA = m_oFixture.Open();
            // The eight date bytes must come back as the DateTime asserted below; the last byte 45
            // becomes 450 milliseconds, so it counts tens of milliseconds.
            string strHex = HexFile("fw.hex", 2, new byte[] { 0x07, 0xE8, 6, 1, 10, 20, 30, 45 });
            Firmware oInfo = oMA.GetFirmwareInfoFromHexFile(strHex);
            Assert.Equal(2u, oInfo.unFirmwareID);
            // The boot block address is that of the first data record, 0x8000.
            Assert.Equal(0x8000UL, oInfo.ulBootBlockAdr);
            Assert.Equal(new DateTime(2024, 6, 1, 10, 20, 30, 450), oInfo.oDateTime);
            string strFile = SavedFile(oMA, "nofw.gartario");
            // A file location refuses both a firmware update and a firmware ID change.
            Assert.Equal(ReturnCode.NotPosibleWithFile, oMA.UpdateFirmware(strFile, strHex));
            Assert.Equal(ReturnCode.NotPosibleWithFile, oMA.ChangeFirmwareIDs(strFile, new byte[4]));
            Assert.Equal(ReturnCode.OK, oMA.CloseFile(strFile));

            // the HEX file goes to the service, which checks it against the device: another
            // device's firmware is refused and the device keeps running
            string strOther = HexFile("other.hex", 20, new byte[] { 0x07, 0xE8, 6, 1, 10, 20, 30, 45 });
            // UpdateFirmware returns OK once the job is handed over; the refusal of id 20, which
            // differs from the device's id 2, shows up later, so both the done check and the
            // firmware's progress code are polled.
            Assert.Equal(ReturnCode.OK, oMA.UpdateFirmware(c_strIP, strOther));
            Assert.True(ClientFixture.WaitUntil(() => oMA.CheckUpdateFirmwareDone(c_strIP) == ReturnCode.FirmwareIDWrong));
            Assert.True(ClientFixture.WaitUntil(() => oMA.GetFirmware(c_strIP).oRC_Progress == ReturnCode.FirmwareIDWrong));
            // The device's parameters are still in the model after the refused update.
            Assert.NotNull(oMA.GetParam(c_strIP, new Link("2_1_2_0_3")));
        }

        [Fact]
        public void AlignmentCalibratesEachSignalWithTheCallersMeasurement()
        {
            ModelAccess oMA = m_oFixture.Open();
            using (Alignment oAlignment = new Alignment(oMA))
            {
                // Without a measurement interface the alignment refuses to start.
                Assert.Equal(ReturnCode.IOSignalNoMeasureInterface, oAlignment.GetSubDevices(null));
                // DeviceType.G0 selects the sub-devices for listAD; at least two are expected.
                Assert.Equal(ReturnCode.OK, oAlignment.GetSubDevices(new MeasureSignal() { m_oMA = oMA }, DeviceType.G0));
                Assert.True(oAlignment.listAD.Count >= 2);
                // Defaults are set first, so each calibration starts from default values.
                AssertAllOK(oAlignment.SetDefaultAll());

                // input shorted: the offset steps, then the effective offset bring the reading to 0
                ApplyUIInput(oMA, 0f);
                // The asserts after each calibration read only sub-device 2_0's assembly-3
                // parameters, though the alignment works on every sub-device in listAD.
                AssertAllOK(oAlignment.CalUIOffset(IO_Signal.UI, 0.5, 0.1));
                Assert.NotEqual(0UL, oMA.ReadParam(c_strIP, new Link("2_0_3_0_1")).m_ulValue);
                AssertAllOK(oAlignment.CalUIOffsetEff(IO_Signal.UI, 0.5, 0.001));
                Assert.NotEqual(0f, ReadF32(oMA, "2_0_3_0_2"));
                // Assert.Equal with precision 3 compares the floats rounded to three decimals, so
                // the reading must be 0 to within about 0.0005.
                Assert.Equal(0f, ReadF32(oMA, "2_0_3_0_0"), 3);

                // 5 V applied: the transformer scale brings the reading to the meter's value, and
                // the inside scale then has nothing left to correct
                ApplyUIInput(oMA, 5f);
                AssertAllOK(oAlignment.CalUIScaleTransformer(IO_Signal.UI, 0.1, 0.001));
                Assert.NotEqual(1f, ReadF32(oMA, "2_0_3_0_4"));
                AssertAllOK(oAlignment.CalUIScaleInside(IO_Signal.UI, 0.1, 0.001));
                Assert.Equal(1f, ReadF32(oMA, "2_0_3_0_3"), 3);
                Assert.Equal(5f, ReadF32(oMA, "2_0_3_0_0"), 3);

                // the analog output: gain and offset; it keeps its hardware settings until restored
                AssertAllOK(oAlignment.CalAnalogOutput(IO_Signal.AO, 0.1, 0.01));
                // Gain 14 and offset 13 both moved from their start values, while parameter 5
                // reads 0 during the alignment.
                Assert.NotEqual(1f, ReadF32(oMA, "2_0_3_0_14"));
                Assert.NotEqual(0UL, oMA.ReadParam(c_strIP, new Link("2_0_3_0_13")).m_ulValue);
                Assert.Equal(0UL, oMA.ReadParam(c_strIP, new Link("2_0_3_0_5")).m_ulValue);

                AssertAllOK(oAlignment.CalSetpoint(IO_Signal.SP, 0.1, 0.001));
                Assert.NotEqual(1f, ReadF32(oMA, "2_0_3_0_19"));

                // the second run starts from the offset the first one wrote
                AssertAllOK(oAlignment.CalTemperature(IO_Signal.TEMP, 3, 0.1));
                // After a second run the offset must match the first run's within three decimals,
                // so the second run finds nothing more to change.
                float fOffset = ReadF32(oMA, "2_0_3_0_21");
                Assert.NotEqual(0f, fOffset);
                AssertAllOK(oAlignment.CalTemperature(IO_Signal.TEMP, 3, 0.1));
                Assert.Equal(fOffset, ReadF32(oMA, "2_0_3_0_21"), 3);

                // RestoreParam sets parameter 5 back to 4 from the 0 it read during the alignment;
                // leaving the using block then disposes the alignment.
                AssertAllOK(oAlignment.RestoreParam());
                Assert.Equal(4UL, oMA.ReadParam(c_strIP, new Link("2_0_3_0_5")).m_ulValue);
            }
        }

        [Fact]
        public void AlignmentRefusesAReadingOutOfToleranceAndHandsBackTheMeasurementError()
        {
            ModelAccess oMA = m_oFixture.Open();
            // Kept in a variable so the test can make the meter fail partway through.
            MeasureSignal oMeasure = new MeasureSignal() { m_oMA = oMA };
            using (Alignment oAlignment = new Alignment(oMA))
            {
                Assert.Equal(ReturnCode.OK, oAlignment.GetSubDevices(oMeasure, DeviceType.G0));
                // 2 V left on the input: the first reading is past the start tolerance
                ApplyUIInput(oMA, 2f);
                // Every sub-device reports IOSignalToHiAbsStart, since the input sits at 2 V
                // instead of 0.
                Assert.All(oAlignment.CalUIOffset(IO_Signal.UI, 0.5, 0.1), e => Assert.Equal(ReturnCode.IOSignalToHiAbsStart, e));
                // From here GetAV returns TimeoutException without reading, and CalTemperature
                // hands that code back for every sub-device.
                oMeasure.m_oRC = ReturnCode.TimeoutException;
                Assert.All(oAlignment.CalTemperature(IO_Signal.TEMP, 3, 0.1), e => Assert.Equal(ReturnCode.TimeoutException, e));
            }
        }

        [Fact]
        public void DataLoggerActualValuesAndChangeHistory()
        {
            ModelAccess oMA = m_oFixture.Open();
            Link oSD = new Link("2_0");
            SubDevice oSubDevice = oMA.GetSubDevice(c_strIP, oSD);
            // Actual values and data logger entries arrive from the service over time, so both are
            // polled, the logger for up to 30 seconds.
            Assert.True(ClientFixture.WaitUntil(() => oSubDevice.oActualValues != null && oSubDevice.oActualValues.listParamSetEntry.Count > 0));
            Assert.True(ClientFixture.WaitUntil(() => oSubDevice.oDataLogger != null && oSubDevice.oDataLogger.listParamSetEntry.Count > 0, 30000));
            // The logger records three parameter links.
            Assert.Equal(3, oSubDevice.oDataLogger.listLink.Count);

            // The logger list empties only later and is polled, whereas the actual-values list is
            // already empty when ClearActualValues returns.
            Assert.Equal(ReturnCode.OK, oMA.ClearDatalogger(c_strIP, oSD));
            Assert.True(ClientFixture.WaitUntil(() => oSubDevice.oDataLogger.listParamSetEntry.Count == 0));
            Assert.Equal(ReturnCode.OK, oMA.ClearActualValues(c_strIP, oSD));
            Assert.Empty(oSubDevice.oActualValues.listParamSetEntry);

            Assert.Equal(ReturnCode.OK, oMA.ClearChangeHistory(c_strIP, oSD));
            Assert.Empty(oSubDevice.oChangeHistory.listParamChangeEntry);
            // Writes 301 if acceleration is already 300 and 300 otherwise, so the write is always
            // a change and must appear in the cleared history.
            ulong ulAccel = oMA.ReadParam(c_strIP, new Link("2_0_1_0_1")).m_ulValue == 300 ? 301UL : 300UL;
            Assert.Equal(ReturnCode.OK, oMA.WriteParam(c_strIP, new Link("2_0_1_0_1"), (ushort)ulAccel));
            Assert.True(ClientFixture.WaitUntil(() => oSubDevice.oChangeHistory.listParamChangeEntry.Count > 0));
        }

        [Fact]
        public void SetPasswordRefusesAWrongPassword()
        {
            ModelAccess oMA = m_oFixture.Open();
            Assert.True(ModelAccess.bDemo);                  // no product key in the registry
            // Both overloads return false for a wrong password, and no password becomes active.
            Assert.False(oMA.SetPassword("wrong"));
            Assert.False(oMA.SetPassword("wrong", null));
            Assert.False(oMA.IsPasswordActive());
        }

        #region Rules
        [Theory]
        [InlineData(0x0106u, "1500", (ulong)1500, "1500")]                  // U16
        [InlineData(0x0506u, "-3", 0xFFFFFFFFFFFFFFFDUL, "-3")]             // S16, sign extended
        [InlineData(0x080Eu, "2.5", 0x40200000UL, "2.50")]                  // F32
        [InlineData(0x1820Eu, "10.0.0.1", 0x0100000AUL, "10.0.0.1")]        // U32 IP
        [InlineData(0x4620Eu, "1970-01-02 00:00:00", 86400UL, null)]        // U32 TIME_UTC
        public void ValueConversion(uint unProperty, string strInput, ulong ulRaw, string strShown)
        {
            // Built without the service: InfoParam gives the property that selects the type, and
            // limits 0 to 0xFFFFFFFF leave the range open.
            Param oParam = new Param(new InfoParam { ulProperty = unProperty, ulMax = 0xFFFFFFFF, ulMin = 0 }, new Link("2_0_1_0_0"));
            // Each case is checked three ways: parsed from strInput, produced from ulRaw, and
            // shown as strShown.
            object oValue = oParam.StringToValueConverter(strInput, false);
            Assert.NotNull(oValue);
            // For example, 2.5 as F32 has the IEEE 754 bits 0x40200000, -3 as S16 comes from
            // 0xFFFFFFFFFFFFFFFD, and 86400 is one day after the Unix epoch in seconds.
            Assert.Equal(oValue, oParam.GetValueFromValue(ulRaw));
            // For TIME_UTC no fixed text is given, so the shown text is compared with
            // Convert.ToString of the parsed value.
            Assert.Equal(strShown ?? Convert.ToString(oValue), oParam.ValueToStringConverter(oValue));
        }

        [Fact]
        public void SignedPercentIsCheckedAgainstItsLimits()
        {
            // S16 (5 << 8) in BITS15_PERCENT (2 << 13), limits -32768 and 32767
            Param oParam = new Param(new InfoParam { ulProperty = 0x4506u, ulMin = 0xFFFF8000UL, ulMax = 0x7FFFUL }, new Link("2_0_1_0_0"));
            // 50 lies inside the signed limits, so the conversion returns it as the float 50.
            Assert.Equal(50f, oParam.StringToValueConverter("50", true));
        }

        [Theory]
        [InlineData("00000001FF", ReturnCode.FirmwareLineNoColon)]
        [InlineData(":00000001FF:", ReturnCode.FirmwareLineToManyColon)]
        [InlineData(":000000 01FF", ReturnCode.FirmwareLineWrongChar)]
        [InlineData(":00000001FE", ReturnCode.FirmwareLineCRC)]
        [InlineData(":00000001F", ReturnCode.FirmwareLineLength)]
        [InlineData(":0300000011", ReturnCode.FirmwareLineLength)]          // three data bytes announced, none there
        [InlineData(":00000002FE", ReturnCode.FirmwareLineTyp)]
        [InlineData(":0100000000FF", ReturnCode.FirmwareLineAddress)]      // data before the first type-04 record
        [InlineData(":020000040000FA\r\n:00000001FF", ReturnCode.OK)]
        public void HexFileParsing(string strLines, ReturnCode oExpected)
        {
            // A valid record's bytes, checksum included, sum to 0 modulo 256: 02+00+00+04+00+00+FA
            // is 0x100 in the passing case, while 00+00+00+01+FE is 0xFF and fails with
            // FirmwareLineCRC; ":00000002FE" sums correctly but is refused for its record type 02.
            File.WriteAllText("/tmp/gartariotest/rule.hex", strLines + "\r\n");
            Assert.Equal(oExpected, new IntelHexFile().LoadFile(ClientFixture.c_strDir + "rule.hex"));
        }

        [Theory]
        [InlineData("2_0_1_0_5", new byte[] { 2, 0, 1, 0, 5 }, "2_0_1_0_5", typeof(Param))]
        [InlineData("2_1_192", new byte[] { 2, 1, 192, 255, 255 }, "2_1_192", typeof(GroupParamAssembly))]
        [InlineData("2", new byte[] { 2, 255, 255, 255, 255 }, "2", typeof(GroupSubDevice))]
        [InlineData("", new byte[] { 255, 255, 255, 255, 255 }, "", typeof(Device))]
        public void LinkParsing(string strLink, byte[] aucArray, string strBack, Type oType)
        {
            // Levels missing from the string are 255 in the five-byte array, and the depth gives
            // the model type: one part a group of sub-devices, three a group of assemblies, five a
            // parameter, none the device.
            Link oLink = new Link(strLink);
            Assert.Equal(aucArray, oLink.GetArray());
            Assert.Equal(strBack, oLink.GetString());
            Assert.Equal(oType, oLink.GetLinkType());
            // A Link built from the array equals one built from the string, so Links compare by
            // value.
            Assert.Equal(oLink, new Link(aucArray));
        }

        [Fact]
        public void ModelXmlRoundTrip()
        {
            ModelAccess oMA = m_oFixture.Open();
            string strFile = SavedFile(oMA, "roundtrip.gartario");
            try
            {
                // Parameters of several types are compared by symbol, property and limits, so
                // saving and reopening a file keeps these fields.
                foreach (string strLink in new[] { "2_0_0_0_2", "2_0_1_0_2", "2_0_1_0_3", "2_0_1_0_5", "2_1_1_0_1" })
                {
                    Param oDevice = oMA.GetParam(c_strIP, new Link(strLink));
                    Param oFile = oMA.GetParam(strFile, new Link(strLink));
                    Assert.Equal(oDevice.strSymbol, oFile.strSymbol);
                    Assert.Equal(oDevice.oProperty.ulProperty, oFile.oProperty.ulProperty);
                    Assert.Equal(oDevice.ulMin, oFile.ulMin);
                    Assert.Equal(oDevice.ulMax, oFile.ulMax);
                }
                // The instance name of data-logger assembly 2_0_192_0 must come through as well.
                Assert.Equal(oMA.GetParamAssembly(c_strIP, new Link("2_0_192_0")).strInstanceName, oMA.GetParamAssembly(strFile, new Link("2_0_192_0")).strInstanceName);
            }
            finally
            {
                // Closed even on failure, as in ReadAndWriteStringAndIPInAFile.
                Assert.Equal(ReturnCode.OK, oMA.CloseFile(strFile));
            }
        }
        #endregion
    }
}
