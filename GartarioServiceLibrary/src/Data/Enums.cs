using System;

namespace GartarioServiceLibrary.Data
{
    /// <summary>
    /// Return codes of the service. They travel as uint, so the client's ReturnCode
    /// (GartarioWCFLibrary.Model) has the same values. Codes from 0x3200 on are warnings.
    /// Device statuses of a telegram reply are 0x1100 + status byte (see Telegram).
    /// </summary>
    public enum ReturnCode : uint
    {
        OK = 0x0000,
        Ok = OK,
        Okay = OK,

        UNKNOWN = 0x1000,
        ERROR = 0x1001,

        // device statuses, 0x1100 + status byte of the reply
        Data = 0x1101,
        DataLength = 0x1102,
        FC = 0x1103,
        Datalogger = 0x1104,
        CommandStarted = 0x1105,
        CommandRunning = 0x1106,
        BOOTLOADER_IDNotSet = 0x1107,
        BOOTLOADER_VersionUnknown = 0x1108,

        InformationTypInvalid = 0x2001,
        InformationLinkInvalid = 0x2002,
        InformationPortNameInvalid = 0x2003,
        InformationObjectInvalid = 0x2004,
        InformationDataInvalid = 0x2005,

        Unknown_Order = 0x3001,
        Unknown_Port = 0x3002,
        Unknown_Device = 0x3003,
        Unknown_ParamAssembly = 0x3007,
        Unknown_Param = 0x3008,
        Unknown_File = 0x300B,

        OrderDataLength = 0x3010,
        OrderLocation = 0x3011,
        OrderState = 0x3012,

        ComPort_CantOpen = 0x3100,
        ComPort_DeviceIsNotFromLANNEREL = 0x3101,
        ComPort_NotOpen = 0x3102,

        FirmwareError = 0x3150,
        FirmwareCRCFileTransfer = 0x3151,
        FirmwareException = 0x3152,
        FirmwareCRCException = 0x3153,
        FirmwareCRCBootBlock = 0x3154,
        FirmwareIDWrong = 0x3155,
        FirmwareLineAddress = 0x3160,
        FirmwareLineCRC = 0x3161,
        FirmwareLineLength = 0x3162,
        FirmwareLineNoColon = 0x3163,
        FirmwareLineToManyColon = 0x3164,
        FirmwareLineTyp = 0x3165,
        FirmwareLineWrongChar = 0x3166,

        // warnings
        ParameterNotChanged = 0x3200,
        ComPort_IsOpen = 0x3201,
        ComPort_WasOpen = 0x3202,
        FileCanSwitchToVirtual = 0x3203,
        FirmwareUpdateIsDone = 0x3210,
        FirmwareUpdateClear = 0x3211,
        FirmwareUpdateIsInit = 0x3212,
        FirmwareUpdateIsRunning = 0x3213,
        FirmwareUpdateIsEraseFlash = 0x3214,
        FirmwareUpdateIsProgrammingFlash = 0x3215,
    }

    /// <summary>
    /// Telegram statuses as GetStatus returns them
    /// </summary>
    public static class TELEGRAM_STATUS
    {
        public const ReturnCode OK = ReturnCode.OK;
    }

    /// <summary>
    /// Function codes of a telegram. Codes from 128 on are function codes a client may send.
    /// </summary>
    public enum FC : byte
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
    /// Orders of DoOrder. OneTelegramm lets one telegram pass, ContinuousTelegramm (2) opens the gate.
    /// </summary>
    public enum OrderCode : byte
    {
        CheckAlive = 0,
        OneTelegramm = 1,
        ContinuousTelegramm = 2,
        CheckIPAddress = 3,
        SetVersion = 4,
        UpdateClear = 5,
        UpdateFilePart = 6,
        UpdateStart = 7,
        UpdateCheckDone = 8,
        ChangeFwIds = 9,
        VirtualCanOpen = 10,
        VirtualOpen = 11,
        VirtualClose = 12,
        StartBootloader = 13,
        CommandSequence = 14,
    }

    /// <summary>
    /// Type of an Information pushed to the clients
    /// </summary>
    public enum InformationTyp : uint
    {
        AddPort = 0,
        RemovePort = 1,
        AddDevice = 2,
        RemoveDevice = 3,
        AddGroupSubDevice = 4,
        RemoveGroupSubDevice = 5,
        AddSubDevice = 6,
        RemoveSubDevice = 7,
        AddGroupParamAssembly = 8,
        AddParamAssembly = 9,
        AddParam = 10,
        ParamChanged = 11,
        AddDatalogger = 12,
        AddDataloggerEntry = 13,
        ClearDataloggerEntrys = 14,
        AddActualValues = 15,
        AddActualValuesEntry = 16,
        SubDeviceRefresh = 17,
        SubDeviceClearChanged = 18,
        DeviceUpToDate = 19,
        SendOtherInfos = 20,
        SendFunction = 128,
        DeviceRefresh = 240,
    }

    /// <summary>
    /// Type of an InfoOther
    /// </summary>
    public enum InfoOtherTyp : uint
    {
        AddFirmware = 1,
        UpdateFirmware = 2,
    }

    /// <summary>
    /// Change bits of READ_CHANGE_STATE; the device bits lie in the low byte
    /// </summary>
    [Flags]
    public enum ChangeState : uint
    {
        None = 0,
        Struct = 0x01,
        Param = 0x02,
        MinMax = 0x04,
        DataLogger = 0x08,
        ClearChanged = 0x100,
    }

    /// <summary>
    /// Firmware state word of BootloaderReadFirmwareState
    /// </summary>
    [Flags]
    public enum FirmwareState : uint
    {
        BootMode = 0x01,
        Debug = 0x02,
        ErrorIdBlock = 0x04,
        ErrorBootBlock = 0x08,
        ErrorProgramBlock = 0x10,
        POWER = 0x20,
    }

    /// <summary>
    /// Steps of a firmware update, in this order
    /// </summary>
    internal enum UpdateState
    {
        US_START,
        US_READ_Firmware,
        US_START_BOOTLOADER,
        US_ERASE_FLASH,
        US_WRITE_FIRMWARE,
        US_WRITE_BOOTBLOCK,
        US_RESET,
    }

    /// <summary>
    /// Data type of a parameter, bits 8-12 of its property
    /// </summary>
    public enum PropertyTyp : byte
    {
        U8 = 0,
        U16 = 1,
        U32 = 2,
        U64 = 3,
        S8 = 4,
        S16 = 5,
        S32 = 6,
        S64 = 7,
        F32 = 8,
        F64 = 9,
    }

    /// <summary>
    /// Unit of a parameter, bits 13-18 of its property (same values as the client's PropertyUnit)
    /// </summary>
    public enum PropertyUnit : byte
    {
        TIME_UTC = 35,
    }
}
