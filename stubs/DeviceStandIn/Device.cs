// Stands in for the device hardware: the small device the stand-in keeps (device number, FC
// lists, group sub-devices, parameter assemblies, data logger, actual values, firmware and
// bootloader) and its answer to each telegram the service sends.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace DeviceStandIn
{
    /// <summary>
    /// Function codes of a telegram (values as GartarioServiceLibrary.Data.FC)
    /// </summary>
    internal enum FC : byte
    {
        Read_DeviceNumber = 1,
        Read_FC = 2,
        Read_InstantName = 3,
        ReadParamAssemblyValue = 4,
        READ_VALUE = 5,
        Read_ConnectionName = 6,
        ReadStruct = 7,
        ReadStructCS = 8,
        READ_CHANGE_STATE = 9,
        ClearChangeState = 10,
        ReadDataLoggerEntry = 11,
        READ_ASSEMBLY_GROUP = 12,
        WRITE_VALUE = 17,
        BOOTLOADER_Get_Status = 0x40,
        BootloaderReadFirmwareId = 0x41,
        BootloaderReadFirmwareStruct = 0x42,
        BootloaderReadFirmwareState = 0x43,
        BootloaderReadFirmwareDateTime = 0x44,
        BootloaderReadVersion = 0x45,
        BootloaderStartBootloader = 0x46,
        BootloaderErase = 0x47,
        BootloaderWrite = 0x48,
        BootloaderRun = 0x49,
        BootloaderSetFwId = 0x4A,
        CommandSequence = 126,
        CommandStatus = 127,
        SAVE_CUSTOMER = 128,
        LOAD_CUSTOMER = 129,
        SAVE_FACTORY = 130,
        LOAD_FACTORY = 131,
        LOAD_DEFAULT = 132,
        QUIT = 133,
        RESET = 134,
        REGULATOR_OFF = 135,
        REGULATOR_ON = 136,
        DELETE_OPERATING_HOUR = 137,
        DELETE_ENERGIE_COUNTER = 138,
        DELETE_DL = 139,
        START_BOOTLOADER = 140,
        START_HW_TEST = 141,
    }

    /// <summary>
    /// One parameter: id, property, default, min, max, symbol and the values it keeps
    /// </summary>
    internal class Param
    {
        public byte m_ucID;
        public uint m_unProperty;
        public uint m_unDefault;
        public uint m_unMin;
        public uint m_unMax;
        public string m_strSymbol;
        public uint m_unValue;
        public uint m_unCustomer;
        public uint m_unFactory;

        public Param(byte ucID, uint unProperty, uint unDefault, uint unMin, uint unMax, string strSymbol)
        {
            m_ucID = ucID;
            m_unProperty = unProperty;
            m_unDefault = m_unValue = m_unCustomer = m_unFactory = unDefault;
            m_unMin = unMin;
            m_unMax = unMax;
            m_strSymbol = strSymbol;
        }

        /// <summary>
        /// Settings only: writable (0x08), no actual value (0x10), no clock (unit TIME_UTC)
        /// </summary>
        public bool bSetting
        {
            get { return ((m_unProperty & 0x18) == 0x08) && (((m_unProperty >> 13) & 0x3F) != Device.c_ucUnitTimeUtc); }
        }

        /// <summary>
        /// min &lt;= value &lt;= max, compared as the type of the property (bits 8-12)
        /// </summary>
        public bool IsInRange(uint unValue)
        {
            switch ((m_unProperty >> 8) & 0x1F)
            {
                case 4:     // S8
                    return ((sbyte)m_unMin <= (sbyte)unValue) && ((sbyte)unValue <= (sbyte)m_unMax) && ((int)unValue == (sbyte)unValue);
                case 5:     // S16
                    return ((short)m_unMin <= (short)unValue) && ((short)unValue <= (short)m_unMax) && ((int)unValue == (short)unValue);
                case 6:     // S32
                    return ((int)m_unMin <= (int)unValue) && ((int)unValue <= (int)m_unMax);
                case 8:     // F32
                    float fValue = BitConverter.ToSingle(BitConverter.GetBytes(unValue), 0);
                    return (BitConverter.ToSingle(BitConverter.GetBytes(m_unMin), 0) <= fValue) && (fValue <= BitConverter.ToSingle(BitConverter.GetBytes(m_unMax), 0));
                default:
                    return (m_unMin <= unValue) && (unValue <= m_unMax);
            }
        }
    }

    /// <summary>
    /// One instance of a group param assembly
    /// </summary>
    internal class ParamAssembly
    {
        public byte m_ucGroupID;
        public string m_strGroupName;
        public byte m_ucInstance;
        public string m_strName;
        public List<Param> m_listParam = new List<Param>();

        public ParamAssembly(byte ucGroupID, string strGroupName, byte ucInstance, string strName)
        {
            m_ucGroupID = ucGroupID;
            m_strGroupName = strGroupName;
            m_ucInstance = ucInstance;
            m_strName = strName;
        }
    }

    /// <summary>
    /// One instance of a group sub-device with its assemblies and change state bits
    /// </summary>
    internal class SubDevice
    {
        public byte m_ucGroupID;
        public byte m_ucInstance;
        public byte[] m_aucDeviceNumber;
        public string m_strName;
        public string m_strConnectionName;
        public byte m_ucChangeState;
        public List<ParamAssembly> m_listAssembly = new List<ParamAssembly>();

        public ParamAssembly GetAssembly(byte ucGroupID, byte ucInstance)
        {
            return m_listAssembly.Find(e => (e.m_ucGroupID == ucGroupID) && (e.m_ucInstance == ucInstance));
        }

        public Param GetParam(byte ucGroupID, byte ucInstance, byte ucParamID)
        {
            ParamAssembly oAssembly = GetAssembly(ucGroupID, ucInstance);
            return (oAssembly == null) ? null : oAssembly.m_listParam.Find(e => e.m_ucID == ucParamID);
        }
    }

    /// <summary>
    /// The device: its table, its answers and its state file
    /// </summary>
    internal class Device
    {
        // reply statuses (Telegram.cs)
        private const byte c_ucOK = 0;
        private const byte c_ucData = 1;
        private const byte c_ucDataLength = 2;
        private const byte c_ucFC = 3;
        private const byte c_ucDatalogger = 4;
        private const byte c_ucCommandStarted = 5;
        private const byte c_ucCommandRunning = 6;
        private const byte c_ucIDNotSet = 7;

        // change state bits
        private const byte c_ucStruct = 0x01;
        private const byte c_ucParam = 0x02;
        private const byte c_ucDataLogger = 0x08;

        public const byte c_ucUnitTimeUtc = 35;

        // property words: display Eth/LCD 0x06, writable 0x08, actual value 0x10; typ << 8; unit << 13
        private const uint c_unU8 = 0x0006, c_unU16 = 0x0106, c_unU32 = 0x0206, c_unS16 = 0x0506, c_unF32 = 0x0806;
        private const uint c_unWrite = 0x08, c_unActual = 0x10, c_unF32Write = 0x080E;
        // units (PropertyUnit): energy Ws, on/off, °C, s, V
        private const uint c_unWs = 9 << 13, c_unOnOff = 22 << 13, c_unDegreeC = 27 << 13, c_unSeconds = 33 << 13, c_unVolt = 36 << 13;
        // the clock is a live value too (0x10), so the service reads it with READ_VALUE
        private const uint c_unClock = 0x0206 | 0x08 | 0x10 | (c_ucUnitTimeUtc << 13);

        // assemblies with a meaning of their own
        private const byte c_ucSettings = 1, c_ucClockID = 5;
        private const byte c_ucActual = 2, c_ucOpSeconds = 0, c_ucEnergy = 1, c_ucRegulator = 2, c_ucTemperature = 3;
        private const byte c_ucLogger = 192;
        private const int c_nLoggerPeriod = 10;     // one logger entry per 10 operating seconds
        // the signals of the alignment (assembly 3: readings, calibration, hardware settings) and
        // the physical values around the device that an external meter sees (assembly 4)
        private const byte c_ucCalibration = 3, c_ucUIAV = 0, c_ucUIOffset = 1, c_ucUIOffsetEff = 2, c_ucUIScaleInside = 3, c_ucUIScaleTransformer = 4;
        private const byte c_ucAOOutputValue = 12, c_ucAOOffset = 13, c_ucAOCal = 14, c_ucSPAV = 18, c_ucSPCal = 19, c_ucTempAV = 20, c_ucTempOffset = 21;
        private const byte c_ucPhysical = 4, c_ucUIInput = 0, c_ucSPInput = 1, c_ucTempInput = 2, c_ucAOMeasured = 3;
        // the hardware's own errors, which the alignment corrects; inputs and output reach 10 V
        // at the full scale of 0x8000 counts
        private const float c_fFullScale = 10f, c_fUIGain = 0.96f, c_fUIZero = 0.12f, c_fUIOffsetStep = 0.05f;
        private const float c_fAOGain = 1.03f, c_fAOZero = 0.1f, c_fSPGain = 0.97f, c_fTempError = -1.5f;
        private const uint c_unLoggerKeep = 64;     // entries the logger holds

        // firmware struct: ID block, boot block, program block (address 8 + length 4 each)
        private const ulong c_ulIdBlockAdr = 0x00004000, c_ulBootBlockAdr = 0x00008000, c_ulProgramBlockAdr = 0x00010000;
        private const uint c_unIdBlockLength = 0x100, c_unBootBlockLength = 0x840, c_unProgramBlockLength = 0x30000;
        private static readonly byte[] s_aucFwDateDefault = { 0x07, 0xE3, 0x05, 0x0A, 0x0C, 0x1E, 0x00, 0x32 };  // 2019-05-10 12:30:00.50
        private static readonly byte[] s_aucBootloaderVersion = { 0x07, 0xE2, 0x03, 0x01 };                      // 2018-03-01
        private const ushort c_usEraseTime = 50;    // ms

        private byte m_ucGroup;
        private byte[] m_aucDeviceNumber;
        private byte[] m_aucFCDevice;
        private byte[] m_aucFCSubDevice;
        private string m_strGroupName;
        private List<SubDevice> m_listSubDevice = new List<SubDevice>();
        private byte m_ucDeviceChangeState;

        private bool m_bBootMode;
        private bool m_bFwIdSet = true;
        private uint m_unFwId;
        private byte[] m_aucFwDate = (byte[])s_aucFwDateDefault.Clone();
        private byte[] m_aucWrittenDate = new byte[8];
        private byte m_ucWrittenMask;               // bit n: byte n of the date was written since the erase

        private uint m_unLoggerFirst = 1;
        private uint m_unLoggerLast = 5;
        private int m_nHwTest;                      // 2 started, 1 running, 0 idle
        private DateTime m_oLastTick = DateTime.UtcNow;
        private string m_strStatePath;

        public byte ucGroup { get { return m_ucGroup; } }
        public string strStatePath { get { return m_strStatePath; } }

        /// <summary>
        /// Builds the table for group ucGroup with instances 0 and 1, then loads the state file
        /// </summary>
        public Device(byte ucGroup, byte ucDeviceType, byte ucVersion, string strStatePath)
        {
            m_ucGroup = ucGroup;
            m_strStatePath = strStatePath;
            m_aucDeviceNumber = new byte[] { 0x47, 0x41, ucGroup, 0x01 };
            // a firmware ID of the WPF program's firmware file table (FirmwareIDs), for the group it plays
            m_unFwId = (ucGroup == 1) ? 20u : (ucGroup == 101) ? 38u : (ucGroup == 201) ? 18u : (ucVersion == 2) ? 24u : 2u;
            m_strGroupName = "Gartario_L" + ucGroup;
            // 0x51: the firmware block transfer (BlockTransferRequest) the bootloader telegrams serve
            m_aucFCDevice = new byte[] { 1, 2, 3, 6, 8, 9, 10, 0x40, 0x51, 126, 127,
                                         128, 129, 130, 131, 132, 133, 134, 135, 136, 137, 138, 139, 140, 141 };
            m_aucFCSubDevice = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 17,
                                            128, 129, 130, 131, 132, 133, 134, 135, 136, 137, 138, 139, 140, 141 };
            uint unNow = (uint)(DateTime.Now - new DateTime(1970, 1, 1)).TotalSeconds;

            for (byte ucInstance = 0; ucInstance < 2; ucInstance++)
            {
                SubDevice oSD = new SubDevice();
                oSD.m_ucGroupID = ucGroup;
                oSD.m_ucInstance = ucInstance;
                oSD.m_aucDeviceNumber = new byte[] { ucGroup, ucInstance, 0x10, 0x01 };
                oSD.m_strName = "Axis" + ucInstance;
                oSD.m_strConnectionName = "Port_" + (char)('A' + ucInstance);

                ParamAssembly oPA = new ParamAssembly(0, "Identity", 0, "Identity");
                oPA.m_listParam.Add(new Param(0, c_unU8, ucDeviceType, 0, 255, "DEVTYPE"));
                oPA.m_listParam.Add(new Param(1, c_unU8, ucVersion, 0, 255, "VERSION"));
                oPA.m_listParam.Add(new Param(2, c_unU32, 100200u + ucInstance, 0, 0xFFFFFFFF, "SERIAL"));
                oSD.m_listAssembly.Add(oPA);

                oPA = new ParamAssembly(c_ucSettings, "Settings", 0, "Settings");
                oPA.m_listParam.Add(new Param(0, c_unU16 | c_unWrite, 1500, 0, 3000, "SPEED"));
                oPA.m_listParam.Add(new Param(1, c_unU16 | c_unWrite, 200, 10, 1000, "ACCEL"));
                oPA.m_listParam.Add(new Param(2, c_unS16 | c_unWrite, 0, unchecked((uint)-100), 100, "OFFSET"));
                oPA.m_listParam.Add(new Param(3, c_unF32Write, FloatBits(1.5f), FloatBits(0f), FloatBits(10f), "GAIN"));
                oPA.m_listParam.Add(new Param(4, c_unU8 | c_unWrite, 1, 0, 3, "MODE"));
                oPA.m_listParam.Add(new Param(c_ucClockID, c_unClock, 0, 0, 0xFFFFFFFF, "CLOCK"));
                oSD.m_listAssembly.Add(oPA);

                oPA = new ParamAssembly(c_ucActual, "ActualValues", 0, "Actual");
                oPA.m_listParam.Add(new Param(c_ucOpSeconds, c_unU32 | c_unActual | c_unSeconds, 0, 0, 0xFFFFFFFF, "OPSEC"));
                oPA.m_listParam.Add(new Param(c_ucEnergy, c_unU32 | c_unActual | c_unWs, 0, 0, 0xFFFFFFFF, "ENERGY"));
                oPA.m_listParam.Add(new Param(c_ucRegulator, c_unU8 | c_unActual | c_unOnOff, 1, 0, 1, "REGON"));
                oPA.m_listParam.Add(new Param(c_ucTemperature, c_unS16 | c_unActual | c_unDegreeC, 215, unchecked((uint)-400), 1500, "TEMP"));
                oSD.m_listAssembly.Add(oPA);

                // universal input, analog output, setpoint input and temperature as the alignment
                // uses them; the hardware settings are kept like any other parameter
                oPA = new ParamAssembly(c_ucCalibration, "Calibration", 0, "Calibration");
                oPA.m_listParam.Add(new Param(c_ucUIAV, c_unF32 | c_unActual | c_unVolt, 0, FloatBits(-100f), FloatBits(100f), "UIAV"));
                oPA.m_listParam.Add(new Param(c_ucUIOffset, c_unU8 | c_unWrite, 0, 0, 255, "UIOFS"));
                oPA.m_listParam.Add(new Param(c_ucUIOffsetEff, c_unF32Write | c_unVolt, 0, FloatBits(-1f), FloatBits(1f), "UIOFSEFF"));
                oPA.m_listParam.Add(new Param(c_ucUIScaleInside, c_unF32Write, FloatBits(1f), FloatBits(0.5f), FloatBits(2f), "UISCIN"));
                oPA.m_listParam.Add(new Param(c_ucUIScaleTransformer, c_unF32Write, FloatBits(1f), FloatBits(0.5f), FloatBits(2f), "UISCTR"));
                oPA.m_listParam.Add(new Param(5, c_unU8 | c_unWrite, 4, 0, 15, "AOAVG"));
                oPA.m_listParam.Add(new Param(6, c_unU8 | c_unWrite, 1, 0, 3, "AORANGE"));
                oPA.m_listParam.Add(new Param(7, c_unU8 | c_unWrite, 0, 0, 3, "AOPHASE"));
                oPA.m_listParam.Add(new Param(8, c_unU8 | c_unWrite, 2, 0, 15, "AOVALUE"));
                oPA.m_listParam.Add(new Param(9, c_unU8 | c_unWrite, 0, 0, 3, "AOVALPH"));
                oPA.m_listParam.Add(new Param(10, c_unF32Write, FloatBits(0f), FloatBits(-1000f), FloatBits(1000f), "AOSCMIN"));
                oPA.m_listParam.Add(new Param(11, c_unF32Write, FloatBits(100f), FloatBits(-1000f), FloatBits(1000f), "AOSCMAX"));
                oPA.m_listParam.Add(new Param(c_ucAOOutputValue, c_unU16 | c_unWrite, 0, 0, 0x8000, "AOOUT"));
                oPA.m_listParam.Add(new Param(c_ucAOOffset, c_unS16 | c_unWrite, 0, unchecked((uint)-4096), 4095, "AOOFS"));
                oPA.m_listParam.Add(new Param(c_ucAOCal, c_unF32Write, FloatBits(1f), FloatBits(0.5f), FloatBits(2f), "AOCAL"));
                oPA.m_listParam.Add(new Param(15, c_unU8 | c_unWrite, 1, 0, 3, "SPRANGE"));
                oPA.m_listParam.Add(new Param(16, c_unU16 | c_unWrite, 0, 0, 10000, "SPSCMIN"));
                oPA.m_listParam.Add(new Param(17, c_unU16 | c_unWrite, 100, 0, 10000, "SPSCMAX"));
                oPA.m_listParam.Add(new Param(c_ucSPAV, c_unU16 | c_unActual, 0, 0, 0xFFFF, "SPAV"));
                oPA.m_listParam.Add(new Param(c_ucSPCal, c_unF32Write, FloatBits(1f), FloatBits(0.5f), FloatBits(2f), "SPCAL"));
                oPA.m_listParam.Add(new Param(c_ucTempAV, c_unF32 | c_unActual | c_unDegreeC, 0, FloatBits(-100f), FloatBits(300f), "TEMPAV"));
                oPA.m_listParam.Add(new Param(c_ucTempOffset, c_unF32Write | c_unDegreeC, 0, FloatBits(-10f), FloatBits(10f), "TEMPOFS"));
                oSD.m_listAssembly.Add(oPA);

                // the simulated world around the device: the inputs applied to it (set by the
                // operator, here the caller) and its analog output as a meter measures it
                oPA = new ParamAssembly(c_ucPhysical, "Physical", 0, "Physical");
                oPA.m_listParam.Add(new Param(c_ucUIInput, c_unF32Write | c_unVolt, 0, FloatBits(-20f), FloatBits(20f), "UIIN"));
                oPA.m_listParam.Add(new Param(c_ucSPInput, c_unF32Write | c_unVolt, FloatBits(5f), FloatBits(0f), FloatBits(10f), "SPIN"));
                oPA.m_listParam.Add(new Param(c_ucTempInput, c_unF32Write | c_unDegreeC, FloatBits(25f), FloatBits(-40f), FloatBits(150f), "TEMPIN"));
                oPA.m_listParam.Add(new Param(c_ucAOMeasured, c_unF32 | c_unActual | c_unVolt, 0, FloatBits(-20f), FloatBits(20f), "AOMEAS"));
                oSD.m_listAssembly.Add(oPA);

                // the data logger (ReadDataLoggerEntry carries no link, so only instance 0 has one)
                if (ucInstance == 0)
                {
                    oPA = new ParamAssembly(c_ucLogger, "DataLogger", 0, "Logger");
                    oPA.m_listParam.Add(new Param(0, c_unU32, 0, 0, 0xFFFFFFFF, "DLCOUNT"));
                    oPA.m_listParam.Add(new Param(1, c_unU32 | c_unSeconds, 0, 0, 0xFFFFFFFF, "DLOPSEC"));
                    oPA.m_listParam.Add(new Param(2, c_unS16 | c_unDegreeC, 0, unchecked((uint)-400), 1500, "DLTEMP"));
                    oSD.m_listAssembly.Add(oPA);
                }
                m_listSubDevice.Add(oSD);
            }
            Load();
            SetLoggerValues();
            m_listSubDevice.ForEach(e => Measure(e));
            // the clock runs on while the device is off
            m_listSubDevice.ForEach(e => e.GetParam(c_ucSettings, 0, c_ucClockID).m_unValue = unNow);
            SetStructChanged();
        }

        /// <summary>
        /// State file: GARTARIO_DEVICE_STATE (a file, or a folder to put it in), else the temp folder
        /// </summary>
        public static string GetStatePath(string strName, byte ucGroup, bool bTcp)
        {
            string strFile = "Gartario_" + strName + "_" + ucGroup + (bTcp ? "_tcp" : "") + ".state";
            string strEnv = Environment.GetEnvironmentVariable("GARTARIO_DEVICE_STATE");
            if (string.IsNullOrEmpty(strEnv))
            {
                return Path.Combine(Path.GetTempPath(), strFile);
            }
            if (Directory.Exists(strEnv))
            {
                return Path.Combine(strEnv, strFile);
            }
            return strEnv;
        }

        /// <summary>
        /// Answers one request. aucLink is null for a request without link.
        /// Returns the status, aucOut the data of the reply.
        /// </summary>
        public byte Request(byte ucFC, byte[] aucLink, byte[] aucData, out byte[] aucOut)
        {
            aucOut = null;
            if (aucLink == null)
            {
                aucLink = new byte[] { 255, 255, 255, 255, 255 };
            }
            Tick();
            if ((ucFC >= (byte)FC.BOOTLOADER_Get_Status) && (ucFC <= (byte)FC.BootloaderSetFwId))
            {
                return Bootloader((FC)ucFC, aucData, out aucOut);
            }
            if (m_bBootMode && (ucFC != (byte)FC.READ_CHANGE_STATE) && (ucFC != (byte)FC.ClearChangeState) && (ucFC != (byte)FC.CommandStatus))
            {
                // only the bootloader runs; the change state tells the service to read the device
                // again, and the command status ends the service's wait after START_BOOTLOADER
                return c_ucFC;
            }
            if ((ucFC >= (byte)FC.SAVE_CUSTOMER) && (ucFC <= (byte)FC.START_HW_TEST))
            {
                return Function((FC)ucFC, aucLink);
            }

            bool bDevice = (aucLink[0] == 255);
            SubDevice oSD = m_listSubDevice.Find(e => (e.m_ucGroupID == aucLink[0]) && (e.m_ucInstance == aucLink[1]));
            ParamAssembly oPA = (oSD == null) ? null : oSD.GetAssembly(aucLink[2], aucLink[3]);
            Param oParam = (oPA == null) ? null : oPA.m_listParam.Find(e => e.m_ucID == aucLink[4]);
            switch ((FC)ucFC)
            {
                case FC.Read_DeviceNumber:
                case FC.Read_FC:
                case FC.Read_InstantName:
                case FC.Read_ConnectionName:
                case FC.ReadStructCS:
                case FC.READ_CHANGE_STATE:
                case FC.ClearChangeState:
                    if (!bDevice && (oSD == null))
                    {
                        return c_ucData;
                    }
                    break;
                case FC.ReadStruct:
                case FC.ReadParamAssemblyValue:
                case FC.READ_ASSEMBLY_GROUP:
                    if (oPA == null)
                    {
                        return c_ucData;
                    }
                    break;
                case FC.READ_VALUE:
                case FC.WRITE_VALUE:
                    if (oParam == null)
                    {
                        return c_ucData;
                    }
                    break;
            }

            MemoryStream oOut = new MemoryStream();
            switch ((FC)ucFC)
            {
                case FC.Read_DeviceNumber:
                    aucOut = bDevice ? m_aucDeviceNumber : oSD.m_aucDeviceNumber;
                    return c_ucOK;
                case FC.Read_FC:
                    byte[] aucFC = bDevice ? m_aucFCDevice : m_aucFCSubDevice;
                    oOut.WriteByte((byte)aucFC.Length);
                    oOut.Write(aucFC, 0, aucFC.Length);
                    break;
                case FC.Read_InstantName:
                    WriteName(oOut, bDevice ? m_strGroupName : oSD.m_strName, 16);
                    break;
                case FC.Read_ConnectionName:
                    WriteName(oOut, bDevice ? "Gartario" : oSD.m_strConnectionName, 15);
                    break;
                case FC.ReadStructCS:
                    if (bDevice)
                    {
                        // [G] then per group [groupID][15 name][n][n instances]
                        oOut.WriteByte(1);
                        oOut.WriteByte(m_ucGroup);
                        WriteName(oOut, m_strGroupName, 15);
                        oOut.WriteByte((byte)m_listSubDevice.Count);
                        m_listSubDevice.ForEach(e => oOut.WriteByte(e.m_ucInstance));
                    }
                    else
                    {
                        // [A] then per group param assembly [gpaID][15 name][n][n instances]
                        List<byte> listGroup = new List<byte>();
                        oSD.m_listAssembly.ForEach(e => { if (!listGroup.Contains(e.m_ucGroupID)) listGroup.Add(e.m_ucGroupID); });
                        oOut.WriteByte((byte)listGroup.Count);
                        foreach (byte ucGroupID in listGroup)
                        {
                            List<ParamAssembly> listPA = oSD.m_listAssembly.FindAll(e => e.m_ucGroupID == ucGroupID);
                            oOut.WriteByte(ucGroupID);
                            WriteName(oOut, listPA[0].m_strGroupName, 15);
                            oOut.WriteByte((byte)listPA.Count);
                            listPA.ForEach(e => oOut.WriteByte(e.m_ucInstance));
                        }
                    }
                    break;
                case FC.READ_CHANGE_STATE:
                    oOut.WriteByte(bDevice ? m_ucDeviceChangeState : oSD.m_ucChangeState);
                    break;
                case FC.ClearChangeState:
                    if (aucData.Length < 1)
                    {
                        return c_ucDataLength;
                    }
                    if (bDevice)
                    {
                        m_ucDeviceChangeState &= (byte)~aucData[0];
                    }
                    else
                    {
                        oSD.m_ucChangeState &= (byte)~aucData[0];
                    }
                    break;
                case FC.ReadStruct:
                    // [15 name][n] + n * [id][property 4][default 4][min 4][max 4][symbol 8]
                    WriteName(oOut, oPA.m_strName, 15);
                    oOut.WriteByte((byte)oPA.m_listParam.Count);
                    foreach (Param oP in oPA.m_listParam)
                    {
                        oOut.WriteByte(oP.m_ucID);
                        WriteInt(oOut, oP.m_unProperty);
                        WriteInt(oOut, oP.m_unDefault);
                        WriteInt(oOut, oP.m_unMin);
                        WriteInt(oOut, oP.m_unMax);
                        WriteName(oOut, oP.m_strSymbol, 8);
                    }
                    break;
                case FC.ReadParamAssemblyValue:
                case FC.READ_ASSEMBLY_GROUP:
                    WriteValues(oOut, oPA.m_listParam, null);
                    break;
                case FC.READ_VALUE:
                    WriteInt(oOut, oParam.m_unValue);
                    break;
                case FC.WRITE_VALUE:
                    if (aucData.Length != 4)
                    {
                        return c_ucDataLength;
                    }
                    uint unValue = GetInt(aucData, 0);
                    if (!oParam.IsInRange(unValue))
                    {
                        return c_ucData;
                    }
                    if (oParam.m_unValue != unValue)
                    {
                        oParam.m_unValue = unValue;
                        oSD.m_ucChangeState |= c_ucParam;
                    }
                    Measure(oSD);
                    Save();
                    break;
                case FC.ReadDataLoggerEntry:
                    if (aucData.Length != 4)
                    {
                        return c_ucDataLength;
                    }
                    uint unEntry = GetInt(aucData, 0);
                    if ((unEntry < m_unLoggerFirst) || (unEntry > m_unLoggerLast))
                    {
                        return c_ucDatalogger;
                    }
                    // [n][id, value 4] * n; the first value is the entry number
                    WriteValues(oOut, m_listSubDevice[0].GetAssembly(c_ucLogger, 0).m_listParam, LoggerEntry(unEntry));
                    break;
                case FC.CommandSequence:
                    byte ucStatus = c_ucOK;
                    foreach (byte ucCommand in aucData)
                    {
                        byte ucFunction = (byte)(ucCommand + 128);
                        if ((ucFunction < (byte)FC.SAVE_CUSTOMER) || (ucFunction > (byte)FC.START_HW_TEST))
                        {
                            return c_ucFC;
                        }
                        byte ucRet = Function((FC)ucFunction, aucLink);
                        ucStatus = (ucRet != c_ucOK) ? ucRet : ucStatus;
                    }
                    return ucStatus;
                case FC.CommandStatus:
                    if (m_nHwTest > 0)
                    {
                        return (m_nHwTest-- == 2) ? c_ucCommandRunning : c_ucOK;
                    }
                    break;
                default:
                    return c_ucFC;
            }
            aucOut = oOut.ToArray();
            return c_ucOK;
        }

        /// <summary>
        /// Function codes 128..141 on every sub-device the link names (255 = all); the load
        /// codes may name an assembly or one parameter
        /// </summary>
        private byte Function(FC oFC, byte[] aucLink)
        {
            List<SubDevice> listSD = m_listSubDevice.FindAll(e => ((aucLink[0] == 255) || (aucLink[0] == e.m_ucGroupID))
                && ((aucLink[0] == 255) || (aucLink[1] == 255) || (aucLink[1] == e.m_ucInstance)));
            if (listSD.Count == 0)
            {
                return c_ucData;
            }
            byte ucStatus = c_ucOK;
            foreach (SubDevice oSD in listSD)
            {
                Param oActual;
                foreach (ParamAssembly oPA in oSD.m_listAssembly)
                {
                    foreach (Param oP in oPA.m_listParam)
                    {
                        if (!oP.bSetting || ((aucLink[2] != 255) && (aucLink[2] != oPA.m_ucGroupID))
                            || ((aucLink[3] != 255) && (aucLink[3] != oPA.m_ucInstance)) || ((aucLink[4] != 255) && (aucLink[4] != oP.m_ucID)))
                        {
                            continue;
                        }
                        uint unOld = oP.m_unValue;
                        switch (oFC)
                        {
                            case FC.SAVE_CUSTOMER: oP.m_unCustomer = oP.m_unValue; break;
                            case FC.LOAD_CUSTOMER: oP.m_unValue = oP.m_unCustomer; break;
                            case FC.SAVE_FACTORY: oP.m_unFactory = oP.m_unValue; break;
                            case FC.LOAD_FACTORY: oP.m_unValue = oP.m_unFactory; break;
                            case FC.LOAD_DEFAULT: oP.m_unValue = oP.m_unDefault; break;
                        }
                        if (unOld != oP.m_unValue)
                        {
                            oSD.m_ucChangeState |= c_ucParam;
                        }
                    }
                }
                Measure(oSD);
                switch (oFC)
                {
                    case FC.REGULATOR_OFF:
                    case FC.REGULATOR_ON:
                        oActual = oSD.GetParam(c_ucActual, 0, c_ucRegulator);
                        oActual.m_unValue = (oFC == FC.REGULATOR_ON) ? 1u : 0u;
                        oSD.m_ucChangeState |= c_ucParam;
                        break;
                    case FC.DELETE_OPERATING_HOUR:
                        oSD.GetParam(c_ucActual, 0, c_ucOpSeconds).m_unValue = 0;
                        oSD.m_ucChangeState |= c_ucParam;
                        break;
                    case FC.DELETE_ENERGIE_COUNTER:
                        oSD.GetParam(c_ucActual, 0, c_ucEnergy).m_unValue = 0;
                        oSD.m_ucChangeState |= c_ucParam;
                        break;
                    case FC.DELETE_DL:
                        if (oSD.GetAssembly(c_ucLogger, 0) != null)
                        {
                            m_unLoggerFirst = 1;
                            m_unLoggerLast = 0;
                            SetLoggerValues();
                            oSD.m_ucChangeState |= c_ucParam | c_ucDataLogger;
                        }
                        break;
                    case FC.START_BOOTLOADER:
                        m_bBootMode = true;
                        SetStructChanged();
                        break;
                    case FC.START_HW_TEST:
                        m_nHwTest = 2;
                        ucStatus = c_ucCommandStarted;
                        break;
                }
            }
            Save();
            return ucStatus;
        }

        /// <summary>
        /// Bootloader telegrams; erase, write and the firmware IDs only in boot mode
        /// </summary>
        private byte Bootloader(FC oFC, byte[] aucData, out byte[] aucOut)
        {
            MemoryStream oOut = new MemoryStream();
            aucOut = null;
            switch (oFC)
            {
                case FC.BOOTLOADER_Get_Status:
                    WriteInt(oOut, m_bBootMode ? 1u : 0u);
                    break;
                case FC.BootloaderReadFirmwareId:
                    if (!m_bFwIdSet)
                    {
                        return c_ucIDNotSet;
                    }
                    WriteInt(oOut, m_unFwId);
                    break;
                case FC.BootloaderReadFirmwareStruct:
                    WriteLong(oOut, c_ulIdBlockAdr);
                    WriteInt(oOut, c_unIdBlockLength);
                    WriteLong(oOut, c_ulBootBlockAdr);
                    WriteInt(oOut, c_unBootBlockLength);
                    WriteLong(oOut, c_ulProgramBlockAdr);
                    WriteInt(oOut, c_unProgramBlockLength);
                    break;
                case FC.BootloaderReadFirmwareState:
                    WriteInt(oOut, m_bBootMode ? 1u : 0u);      // FirmwareState.BootMode
                    break;
                case FC.BootloaderReadFirmwareDateTime:
                    // [address 8][0][count]: only the date of the boot block is there to read
                    if (aucData.Length != 10)
                    {
                        return c_ucDataLength;
                    }
                    if ((GetLong(aucData, 0) != c_ulBootBlockAdr + 12) || (aucData[9] != 8))
                    {
                        return c_ucData;
                    }
                    oOut.Write(m_aucFwDate, 0, 8);
                    break;
                case FC.BootloaderReadVersion:
                    oOut.Write(s_aucBootloaderVersion, 0, 4);
                    break;
                case FC.BootloaderStartBootloader:
                    m_bBootMode = true;
                    SetStructChanged();
                    Save();
                    break;
                case FC.BootloaderErase:
                    if (!m_bBootMode)
                    {
                        return c_ucData;
                    }
                    // No memory is erased, unlike the erase of a real bootloader. The call only
                    // forgets which date bytes were written, so the date already stored stays
                    // until a complete set of eight bytes is written and BootloaderRun copies it.
                    // The reply always carries the constant erase time, not a time the erase took.
                    m_ucWrittenMask = 0;
                    Save();
                    oOut.WriteByte((byte)(c_usEraseTime >> 8));
                    oOut.WriteByte((byte)c_usEraseTime);
                    break;
                case FC.BootloaderWrite:
                    // [address 8][count 2][bytes]; of the bytes only the date of the boot block is kept
                    if (!m_bBootMode)
                    {
                        return c_ucData;
                    }
                    if ((aucData.Length < 10) || (aucData.Length != 10 + ((aucData[8] << 8) | aucData[9])))
                    {
                        return c_ucDataLength;
                    }
                    ulong ulAdr = GetLong(aucData, 0);
                    for (int ii = 10; ii < aucData.Length; ii++, ulAdr++)
                    {
                        if ((ulAdr >= c_ulBootBlockAdr + 12) && (ulAdr < c_ulBootBlockAdr + 20))
                        {
                            m_aucWrittenDate[ulAdr - c_ulBootBlockAdr - 12] = aucData[ii];
                            m_ucWrittenMask |= (byte)(1 << (int)(ulAdr - c_ulBootBlockAdr - 12));
                        }
                    }
                    Save();
                    break;
                case FC.BootloaderRun:
                    if (m_bBootMode && (m_ucWrittenMask == 0xFF))
                    {
                        m_aucFwDate = (byte[])m_aucWrittenDate.Clone();
                    }
                    m_bBootMode = false;
                    m_ucWrittenMask = 0;
                    SetStructChanged();
                    Save();
                    break;
                case FC.BootloaderSetFwId:
                    // 4..128 bytes, a multiple of 4; the first 4 are the firmware ID
                    if (!m_bBootMode)
                    {
                        return c_ucData;
                    }
                    if ((aucData.Length < 4) || (aucData.Length > 128) || ((aucData.Length % 4) != 0))
                    {
                        return c_ucDataLength;
                    }
                    m_unFwId = GetInt(aucData, 0);
                    m_bFwIdSet = true;
                    Save();
                    break;
            }
            aucOut = oOut.ToArray();
            return c_ucOK;
        }

        /// <summary>
        /// What the device does by itself, once per elapsed second: the clock runs, the operating
        /// seconds count, energy grows while the regulator is on, the temperature moves, and every
        /// 10 operating seconds instance 0 logs an entry, which sets the DataLogger and Param bits.
        /// The actual values change without a Param bit: the service polls them by itself on real
        /// ports, and each Param bit costs every client a refresh message (Mono's net.tcp client
        /// takes at most about 20 messages a second).
        /// </summary>
        private void Tick()
        {
            int nSeconds = (int)(DateTime.UtcNow - m_oLastTick).TotalSeconds;
            if (nSeconds <= 0)
            {
                return;
            }
            m_oLastTick = m_oLastTick.AddSeconds(nSeconds);
            if (m_bBootMode)
            {
                return;
            }
            bool bLogged = false;
            foreach (SubDevice oSD in m_listSubDevice)
            {
                oSD.GetParam(c_ucSettings, 0, c_ucClockID).m_unValue += (uint)nSeconds;
                Param oOpSeconds = oSD.GetParam(c_ucActual, 0, c_ucOpSeconds);
                bool bRegulator = oSD.GetParam(c_ucActual, 0, c_ucRegulator).m_unValue != 0;
                for (int ii = 0; ii < Math.Min(nSeconds, 3600); ii++)
                {
                    oOpSeconds.m_unValue++;
                    if (bRegulator)
                    {
                        oSD.GetParam(c_ucActual, 0, c_ucEnergy).m_unValue += 3;
                    }
                    if ((oSD.GetAssembly(c_ucLogger, 0) != null) && ((oOpSeconds.m_unValue % c_nLoggerPeriod) == 0))
                    {
                        m_unLoggerLast++;
                        if (m_unLoggerLast - m_unLoggerFirst >= c_unLoggerKeep)
                        {
                            m_unLoggerFirst = m_unLoggerLast - c_unLoggerKeep + 1;
                        }
                        bLogged = true;
                        oSD.m_ucChangeState |= c_ucDataLogger | c_ucParam;
                    }
                }
                // The temperature is made up, not measured: 400 plus operating seconds mod 7 while
                // the regulator is on (400..406), 215 plus the same while it is off (215..221).
                // Any value written to it is overwritten on the next tick that sees at least one
                // elapsed second.
                oSD.GetParam(c_ucActual, 0, c_ucTemperature).m_unValue = (uint)(bRegulator ? 400 : 215) + (oOpSeconds.m_unValue % 7);
            }
            if (bLogged)
            {
                SetLoggerValues();
                Save();
            }
        }

        /// <summary>
        /// The readings of the alignment's signals, from the physical inputs, the hardware's own
        /// errors and the calibration written: the universal input (V) is scaled after its offset
        /// steps and effective offset, the setpoint input reads in counts (0x8000 = full scale)
        /// times its gain, the temperature adds its offset; the analog output (V) comes from the
        /// output value times its gain plus its offset in units of 8 counts
        /// </summary>
        private static void Measure(SubDevice oSD)
        {
            Func<byte, byte, float> Value = (ucGroupID, ucParamID) => FloatFromBits(oSD.GetParam(ucGroupID, 0, ucParamID).m_unValue);
            // The readings come from the simulated inputs of assembly 4 and fixed hardware errors,
            // not from a measurement. For example, at UIIN = 5 V on instance 0, with no offset
            // steps, effective offset 0 and both scales 1, UIAV = 5 × 0.96 + 0.12 = 4.92 V.
            // Instance 1 reads 0.01 V higher.
            float fUI = (Value(c_ucPhysical, c_ucUIInput) * c_fUIGain + c_fUIZero + 0.01f * oSD.m_ucInstance
                - oSD.GetParam(c_ucCalibration, 0, c_ucUIOffset).m_unValue * c_fUIOffsetStep - Value(c_ucCalibration, c_ucUIOffsetEff))
                * Value(c_ucCalibration, c_ucUIScaleInside) * Value(c_ucCalibration, c_ucUIScaleTransformer);
            oSD.GetParam(c_ucCalibration, 0, c_ucUIAV).m_unValue = FloatBits(fUI);
            double dSP = Value(c_ucPhysical, c_ucSPInput) / c_fFullScale * 0x8000 * c_fSPGain * Value(c_ucCalibration, c_ucSPCal);
            oSD.GetParam(c_ucCalibration, 0, c_ucSPAV).m_unValue = (uint)Math.Max(0, Math.Min(0xFFFF, Math.Round(dSP)));
            oSD.GetParam(c_ucCalibration, 0, c_ucTempAV).m_unValue = FloatBits(Value(c_ucPhysical, c_ucTempInput) + c_fTempError + Value(c_ucCalibration, c_ucTempOffset));
            double dCounts = oSD.GetParam(c_ucCalibration, 0, c_ucAOOutputValue).m_unValue * Value(c_ucCalibration, c_ucAOCal)
                + (short)oSD.GetParam(c_ucCalibration, 0, c_ucAOOffset).m_unValue * 8;
            oSD.GetParam(c_ucPhysical, 0, c_ucAOMeasured).m_unValue = FloatBits((float)(dCounts / 0x8000 * c_fFullScale * c_fAOGain + c_fAOZero));
        }

        /// <summary>
        /// A (re)start, into the bootloader or back, shows as a changed structure everywhere
        /// </summary>
        private void SetStructChanged()
        {
            m_ucDeviceChangeState |= c_ucStruct;
            m_listSubDevice.ForEach(e => e.m_ucChangeState |= c_ucStruct);
        }

        /// <summary>
        /// Values of logger entry unEntry: entry number, operating seconds, temperature
        /// </summary>
        private uint[] LoggerEntry(uint unEntry)
        {
            // Entries are computed from their number, not recorded, so they need not match what
            // the actual values showed when the entry was made. For example, entry 3 gives
            // operating seconds 30 and temperature 200 + 21 % 50 = 221. The temperature only
            // cycles through 200..249, whatever the temperature parameter held at the time.
            return new uint[] { unEntry, unEntry * c_nLoggerPeriod, 200 + (unEntry * 7) % 50 };
        }

        /// <summary>
        /// Assembly (g,0,192,0) shows the count (last entry number) and the last entry's values
        /// </summary>
        private void SetLoggerValues()
        {
            List<Param> listParam = m_listSubDevice[0].GetAssembly(c_ucLogger, 0).m_listParam;
            uint[] aunValue = (m_unLoggerLast >= m_unLoggerFirst) ? LoggerEntry(m_unLoggerLast) : new uint[] { 0, 0, 0 };
            for (int ii = 0; ii < listParam.Count; ii++)
            {
                listParam[ii].m_unValue = aunValue[ii];
            }
            listParam[0].m_unValue = m_unLoggerLast;
        }

        #region State file
        /// <summary>
        /// Keeps boot mode, firmware, logger and every parameter value in the state file
        /// </summary>
        public void Save()
        {
            StringBuilder oSB = new StringBuilder();
            oSB.AppendLine("boot " + (m_bBootMode ? 1 : 0));
            oSB.AppendLine("fwid " + (m_bFwIdSet ? m_unFwId.ToString("X8") : "-"));
            oSB.AppendLine("fwdate " + BitConverter.ToString(m_aucFwDate).Replace("-", ""));
            oSB.AppendLine("written " + m_ucWrittenMask.ToString("X2") + " " + BitConverter.ToString(m_aucWrittenDate).Replace("-", ""));
            oSB.AppendLine("logger " + m_unLoggerFirst + " " + m_unLoggerLast);
            foreach (SubDevice oSD in m_listSubDevice)
            {
                foreach (ParamAssembly oPA in oSD.m_listAssembly)
                {
                    foreach (Param oP in oPA.m_listParam)
                    {
                        oSB.AppendLine("p " + oSD.m_ucGroupID + "_" + oSD.m_ucInstance + "_" + oPA.m_ucGroupID + "_" + oPA.m_ucInstance + "_" + oP.m_ucID
                            + " " + oP.m_unValue + " " + oP.m_unCustomer + " " + oP.m_unFactory);
                    }
                }
            }
            try
            {
                File.WriteAllText(m_strStatePath, oSB.ToString());
            }
            catch (Exception oException)
            {
                Console.Error.WriteLine("DeviceStandIn: state not saved: " + oException.Message);
            }
        }

        /// <summary>
        /// Reads the state file; a missing or broken file leaves the fresh state
        /// </summary>
        private void Load()
        {
            if (!File.Exists(m_strStatePath))
            {
                return;
            }
            try
            {
                foreach (string strLine in File.ReadAllLines(m_strStatePath))
                {
                    string[] astrPart = strLine.Split(' ');
                    switch (astrPart[0])
                    {
                        case "boot":
                            m_bBootMode = (astrPart[1] == "1");
                            break;
                        case "fwid":
                            m_bFwIdSet = (astrPart[1] != "-");
                            m_unFwId = m_bFwIdSet ? uint.Parse(astrPart[1], NumberStyles.HexNumber) : 0;
                            break;
                        case "fwdate":
                            m_aucFwDate = FromHex(astrPart[1]);
                            break;
                        case "written":
                            m_ucWrittenMask = byte.Parse(astrPart[1], NumberStyles.HexNumber);
                            m_aucWrittenDate = FromHex(astrPart[2]);
                            break;
                        case "logger":
                            m_unLoggerFirst = uint.Parse(astrPart[1]);
                            m_unLoggerLast = uint.Parse(astrPart[2]);
                            break;
                        case "p":
                            string[] astrLink = astrPart[1].Split('_');
                            SubDevice oSD = m_listSubDevice.Find(e => (e.m_ucGroupID == byte.Parse(astrLink[0])) && (e.m_ucInstance == byte.Parse(astrLink[1])));
                            Param oP = (oSD == null) ? null : oSD.GetParam(byte.Parse(astrLink[2]), byte.Parse(astrLink[3]), byte.Parse(astrLink[4]));
                            if (oP != null)
                            {
                                oP.m_unValue = uint.Parse(astrPart[2]);
                                oP.m_unCustomer = uint.Parse(astrPart[3]);
                                oP.m_unFactory = uint.Parse(astrPart[4]);
                            }
                            break;
                    }
                }
            }
            catch (Exception oException)
            {
                Console.Error.WriteLine("DeviceStandIn: state file " + m_strStatePath + " not read: " + oException.Message);
            }
        }
        #endregion

        #region Helper
        private static uint FloatBits(float fValue)
        {
            return BitConverter.ToUInt32(BitConverter.GetBytes(fValue), 0);
        }

        private static float FloatFromBits(uint unValue)
        {
            return BitConverter.ToSingle(BitConverter.GetBytes(unValue), 0);
        }

        private static byte[] FromHex(string strHex)
        {
            byte[] aucData = new byte[strHex.Length / 2];
            for (int ii = 0; ii < aucData.Length; ii++)
            {
                aucData[ii] = byte.Parse(strHex.Substring(ii * 2, 2), NumberStyles.HexNumber);
            }
            return aucData;
        }

        /// <summary>
        /// Name padded with 0 (or cut) to nLength bytes
        /// </summary>
        private static void WriteName(Stream oOut, string strName, int nLength)
        {
            byte[] aucName = new byte[nLength];
            byte[] aucText = Encoding.ASCII.GetBytes(strName);
            Array.Copy(aucText, aucName, Math.Min(aucText.Length, (nLength == 16) ? 15 : nLength));
            oOut.Write(aucName, 0, nLength);
        }

        /// <summary>
        /// [n][id, value 4] * n, values from the params or from aunValue
        /// </summary>
        private static void WriteValues(Stream oOut, List<Param> listParam, uint[] aunValue)
        {
            oOut.WriteByte((byte)listParam.Count);
            for (int ii = 0; ii < listParam.Count; ii++)
            {
                oOut.WriteByte(listParam[ii].m_ucID);
                WriteInt(oOut, (aunValue == null) ? listParam[ii].m_unValue : aunValue[ii]);
            }
        }

        private static void WriteInt(Stream oOut, uint unValue)
        {
            for (int nShift = 24; nShift >= 0; nShift -= 8)
            {
                oOut.WriteByte((byte)(unValue >> nShift));
            }
        }

        private static void WriteLong(Stream oOut, ulong ulValue)
        {
            for (int nShift = 56; nShift >= 0; nShift -= 8)
            {
                oOut.WriteByte((byte)(ulValue >> nShift));
            }
        }

        private static uint GetInt(byte[] aucData, int nPos)
        {
            return (uint)((aucData[nPos] << 24) | (aucData[nPos + 1] << 16) | (aucData[nPos + 2] << 8) | aucData[nPos + 3]);
        }

        private static ulong GetLong(byte[] aucData, int nPos)
        {
            return ((ulong)GetInt(aucData, nPos) << 32) | GetInt(aucData, nPos + 4);
        }
        #endregion
    }
}
