using System;

namespace GartarioWCFLibrary.Model
{
    /// <summary>
    /// Return codes. They travel as uint, so every name the service knows has the service's value
    /// (GartarioServiceLibrary.Data.ReturnCode); the client's own names have values of their own.
    /// Codes from 0x3200 on are warnings.
    /// </summary>
    public enum ReturnCode : uint
    {
        OK = 0x0000,

        UNKNOWN = 0x1000,
        ERROR = 0x1001,
        Exception = 0x1002,
        IOException = 0x1003,

        // connection to the server (client only)
        DisconnectFromServer = 0x1010,
        CommunicationException = 0x1011,
        TimeoutException = 0x1012,
        FaultException = 0x1013,
        SecurityAccessDeniedException = 0x1014,
        CommunicationObjectAbortedException = 0x1015,
        ObjectDisposedException = 0x1016,
        InvalidOperationException = 0x1017,
        ConnectAbort = 0x1018,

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
        Unknown_GroupSubDevice = 0x3004,
        Unknown_SubDevice = 0x3005,
        Unknown_GroupParamAssembly = 0x3006,
        Unknown_ParamAssembly = 0x3007,
        Unknown_Param = 0x3008,
        Unknown_Location = 0x3009,
        Unknown_Object = 0x300A,
        Unknown_File = 0x300B,

        OrderDataLength = 0x3010,
        OrderLocation = 0x3011,
        OrderState = 0x3012,

        // model, copy and transfer (client only)
        Link = 0x3020,
        NotPosibleWithFile = 0x3021,
        NotPosibleWithPort = 0x3022,
        NotSame_GroupSubDeviceID = 0x3023,
        NotSame_Type = 0x3024,
        NotSame_ObjectType = 0x3025,
        NotSame_ParamDevice = 0x3026,
        NotSame_Hardware = 0x3027,
        NotExist_Hardware = 0x3028,
        NotExist_ParamDevice = 0x3029,
        ObjectType_NotPermittet = 0x302A,
        ParamPW_Different = 0x302B,

        // model files (client only)
        FileIsOpen = 0x3030,
        FileIsNotOpen = 0x3031,
        FileCantClose = 0x3032,
        FileAccessDenied = 0x3033,
        TypeFileIsOpen = 0x3034,
        TypeFileCantOpen = 0x3035,

        ComPort_CantOpen = 0x3100,
        ComPort_DeviceIsNotFromLANNEREL = 0x3101,
        ComPort_NotOpen = 0x3102,

        FirmwareError = 0x3150,
        FirmwareCRCFileTransfer = 0x3151,
        // firmware file (client only)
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

        // alignment (client only)
        IOSignalNoMeasureInterface = 0x3180,
        IOSignalToHiAbsStart = 0x3181,
        IOSignalToHiAbsEnd = 0x3182,
        IOSignalToHiRelStart = 0x3183,
        IOSignalToHiRelEnd = 0x3184,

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

        // names the WPF client uses: aliases of the members above with the same meaning
        Ok = OK,
        returnOK = OK,
        SUCCESS = OK,
        SS_NoError = OK,
        RequestOk = OK,
        NoError = OK,
        Error = ERROR,
        ExceptionError = Exception,
        Timeout = TimeoutException,
        TransmitAccessDenied = FileAccessDenied,
        TransmitAdressedParamNotAvailable = Unknown_Param,
        TransmitParamPWDifferent = ParamPW_Different,
        TransmitVirtualOffline = FileCanSwitchToVirtual,
        PROGRESS_START = FirmwareUpdateIsRunning,
        PROGRESS_INIT = FirmwareUpdateIsInit,
        PROGRESS_ERASEFLASH = FirmwareUpdateIsEraseFlash,
        PROGRESS_PROGRAMMINGFLASH = FirmwareUpdateIsProgrammingFlash,
        PROGRESS_DONE = FirmwareUpdateIsDone,
        PROGRESS_ERROR = FirmwareError,
        // the WPF client's own codes (errors it sets itself or device statuses nothing here produces)
        Cancel = 0x3040,
        INVALID_RETURN_CODE = 0x3041,
        TRANSMIT_NOT_POSSIBLE = 0x3042,
        GeneralWriteError = 0x3043,
        OperationFailed = 0x3044,
        DEVICE_CComm_ERROR = 0x3045,
        G_DeviceLost = 0x3046,
        LinkNotWritableError = 0x3047,
        UnitNotAccessibleError = 0x3048,
        ParameterAccessDenied = 0x3049,
        ParameterNoAccess = 0x304A,
        ParameterNoRights = 0x304B,
        ParameteroutOfRangeMax = 0x304C,
        MODEL_PAR_ISREADONLY = 0x304D,
        MODEL_PAR_PROTECTED = 0x304E,
        DH_ParamLockedByDevice = 0x304F,
        SH_ParamMaximumExceeded = 0x3050,
    }

    /// <summary>
    /// Orders of DoOrder (same values as the service's OrderCode)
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

        // the WPF client's name of the order that opens the telegram gate
        SERVER_SIGNON = ContinuousTelegramm,
    }

    /// <summary>
    /// Function codes of a telegram (same values as the service's FC). Codes from 128 on are
    /// function codes a client may send.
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

        // names the WPF client uses: aliases of the members above with the same meaning
        SaveCustomer = SAVE_CUSTOMER,
        LoadCustomer = LOAD_CUSTOMER,
        SaveFactory = SAVE_FACTORY,
        LoadFactory = LOAD_FACTORY,
        LoadDefault = LOAD_DEFAULT,
        Quit = QUIT,
        RegulatorOff = REGULATOR_OFF,
        RegulatorOn = REGULATOR_ON,
        StartHardwareTest = START_HW_TEST,
        // firmware transfer capabilities a device lists in its function codes (the WPF client offers a
        // firmware update only to a device that lists one of them)
        PeerToPeerTransmisson = 0x50,
        BlockTransferRequest = 0x51,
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
        CHAR_START = 10,
        CHAR_MIDDLE = 11,
        CHAR_END = 12,
        LINK = 13,
        LINK_SHORT = 14,

        // names the WPF client uses: aliases of the members above with the same meaning
        UINT8 = U8,
        UINT16 = U16,
        UINT32 = U32,
        UINT64 = U64,
        INT8 = S8,
        INT16 = S16,
        INT32 = S32,
        INT64 = S64,
        // the WPF client's names with no counterpart here, outside the 0..31 a property carries
        Text32 = 32,
        Text64 = 33,
        LocalizedStringID = 34,
        LocalizedStringIndex = 35,
    }

    /// <summary>
    /// Unit of a parameter, bits 13-18 of its property
    /// </summary>
    public enum PropertyUnit : byte
    {
        BITFIELD = 1,
        BITS15_PERCENT = 2,
        COMBO = 3,
        CURRENT_A = 4,
        CURRENT_MA = 5,
        DEGREE_EL = 6,
        DEGREE_EL_PER_PER = 7,
        ENERGIE_KWH = 8,
        ENERGIE_WS = 9,
        FREQUENCY = 10,
        INFO_SELECTION = 11,
        IP = 12,
        LINK_INFO = 13,
        LINK_PULL_AV = 14,
        LINK_PULL_P = 15,
        LINK_PULL_P_AV = 16,
        LINK_PUSH_P = 17,
        LINK_PUSH_P_AI = 18,
        LINK_PUSH_P_AVSEL = 19,
        LINK_PUSH_P_AVSEL_AI = 20,
        MAC = 21,
        ON_OFF = 22,
        PERCENT = 23,
        POWER_W = 24,
        RESISTANCE_OHM = 25,
        STRING = 26,
        TEMP_DEGREE_C = 27,
        TEMP_DEGREE_F = 28,
        TEMP_K = 29,
        TIME_H = 30,
        TIME_MS = 31,
        TIME_PERIODS = 32,
        TIME_S = 33,
        TIME_US = 34,
        TIME_UTC = 35,
        VOLTAGE_V = 36,

        // names the WPF client uses: aliases of the members above with the same meaning
        OnOff = ON_OFF,
        Boolean = ON_OFF,
        logical = ON_OFF,
        PU_ON_OFF = ON_OFF,
        BitField = BITFIELD,
        Bitfield = BITFIELD,
        bitcombination = BITFIELD,
        Enumeration_Set = BITFIELD,
        xBitMask = BITFIELD,
        PU_CODE = BITFIELD,
        Selection = COMBO,
        selection = COMBO,
        SingleSelectionOption = COMBO,
        PU_SELECT = COMBO,
        InfoSelection = INFO_SELECTION,
        infoselection = INFO_SELECTION,
        PU_SELECT_STATE = INFO_SELECTION,
        TextValue = STRING,
        PU_STRING = STRING,
        DateTime = TIME_UTC,
        Temperatur = TEMP_DEGREE_C,
        Spannung = VOLTAGE_V,
        Frequenz = FREQUENCY,
        // the WPF client's names with no counterpart here: values of their own, outside the 0..63 a property
        // carries, so no device unit turns into one of them; NONE is the unit 0 (no unit)
        NONE = 0,
        ActualValueDate = 64,
        ActualValueDateTime = 65,
        ActualValueTime = 66,
        Date = 67,
        Time = 68,
        HexTextValue = 69,
        Hall = 70,
        Wasser = 71,
        Druck = 72,
        Sauerstoff = 73,
        Durchfluss = 74,
        Leitwert = 75,
        Kapazitaet = 76,
        Niveau = 77,
        Ph = 78,
        PhM = 79,
        PhA = 80,
        Alkalinitaet = 81,
        Hydrostatisch = 82,
        DHD = 83,
        dh = 84,
        Ansaugdruck = 85,
        Kohlendioxid = 86,
        Hauptmodus = 87,
        Submodus = 88,
        BooleanAsTermEx = 89,
        LinkShortEx = 90,
        ModuleOrParent = 91,
        LinkShort = 92,
        Link = 93,
        LinkSlave = 94,
        LinkMasterInstance = 95,
        LinkMasterGroup = 96,
        LinkSlaveInstance = 97,
        LinkSlaveGroup = 98,
        Modulformat = 99,
        ReceiveSensor = 100,
        Meßbereich_A = 101,
        Meßbereich_P = 102,
        Meßbereich_T = 103,
        Meßbereich_TAYE = 104,
        Meßbereich_TAYF = 105,
        Meßbereich_TCYA = 106,
        Meßbereich_TCYS = 107,
        Meßbereich_TYPN = 108,
        NAMED_NUMBER = 109,
        HWADC_NAMED_NUMBER = 110,
        PERCENT_NAMED_PERCENT = 111,
        GROUP_NAMED_GROUP = 112,
        RAMPSELECTION_NAMED_CHANNEL = 113,
        USERLEVEL_NAMED_LEVEL = 114,
        ON_OFF_NAMED_BOOLEAN = 115,
        INFOTEXT_PERCENT_NAMED_SELECTION = 116,
        BITS_ON_OFF_NAMED_BITNUMBER = 117,
        ERROR_NAMED_BIT = 118,
        INFONUMBER_NAMED_INFORMATION = 119,
        BITS_ON_OFF_NAMED_CHANNEL = 120,
        ONSELECTED_OFFUNSELECTED_NAMED_CHANNEL = 121,
        ASSIGNED_UNASSIGNED_NAMED_CHANNEL = 122,
        RAMPSET_NAMED_RAMPNUMBER = 123,
        TYPE_NAMED_MODUL = 124,
        GROUPTYPE_NAMED_GROUP = 125,
        TYPE_NAMED_DRIVER = 126,
        COMMANDSET_NAMED_COMMAND = 127,
        PU_STRING_MIN = 128,
        PU_STRING_MAX = 129,
        PU_STRING20 = 130,
        PU_STRING22 = 131,
        PU_COMMENTS = 132,
        PU_STRING_EXIST = 133,
        PU_STRING140 = 134,
        PU_STRING200 = 135,
        PU_SPINNER_BUTTON_MODE = 136,
        PU_SPINNER_BUTTON_FIRMWARE_UPDATE = 137,
        PU_UPDATE = 138,
        PU_SPINNER_BUTTON = 139,
        PU_REPEAT_FUNC_00 = 140,
        PU_REPEAT_FUNC_01 = 141,
        PU_SINGLE_FUNC_00 = 142,
        PU_SINGLE_FUNC_01 = 143,
        UintNumber_Bool = 144,
        UintNumber_Current_mA = 145,
        UintNumber_Phaseangle_deg = 146,
        UintNumber_Power = 147,
        UintNumber_Voltage_V = 148,
        UintNumber_Ohm = 149,
        UintNumber_Frequency_Hz = 150,
        DintNumber_Phaseangle_deg = 151,
        UintNumber_Celsius = 152,
        UintNumber_Date = 153,
        UintNumber_Time = 154,
        UintNumber_Second = 155,
        UintNumber_Hz = 156,
        General_UintNumber = 157,
        UintNumber_Percent = 158,
        UintNumber_Power100 = 159,
        UintNumber_Degrees = 160,
        UintNumber_DegreesPerSecond = 161,
        UintNumber_Firmware = 162,
        UintNumber_Delay = 163,
        UIntNumber_Index = 164,
        UIntNumber_CounterControlSystem = 165,
        UIntNumber_SCRFault = 166,
        UintNumber_Imagesize = 167,
        UintNumber_Loop = 168,
        General_DintNumber = 169,
        UintNumber_Control_Cooling = 170,
        UintNumber_Moduletype = 171,
        Text = 172,
        Localization_Language = 173,
        io_link_signal = 174,
        ent_invokelist = 175,
        opc_signal_pc = 176,
        opc_link_pc = 177,
        opc_signal_tpu = 178,
        opc_link_tpu = 179,
        opc_link_metric = 180,
        opc_link_inch = 181,
        colordef_default = 182,
        color_rgb = 183,
        color_8080 = 184,
        color_tk = 185,
        color_master = 186,
        color_tc = 187,
        color_fl = 188,
        color_hg = 189,
    }

    /// <summary>
    /// The units whose values are no plain numbers (selections, on/off, bit fields, text, date,
    /// addresses), the ones Param gives no numeric min/max. Property.IsPropertyUnitInSpecialGroup
    /// compares by name, so each name is a PropertyUnit name.
    /// </summary>
    public enum SpecialPropertyUnit : byte
    {
        BITFIELD = PropertyUnit.BITFIELD,
        COMBO = PropertyUnit.COMBO,
        INFO_SELECTION = PropertyUnit.INFO_SELECTION,
        IP = PropertyUnit.IP,
        MAC = PropertyUnit.MAC,
        ON_OFF = PropertyUnit.ON_OFF,
        STRING = PropertyUnit.STRING,
        TIME_UTC = PropertyUnit.TIME_UTC,

        // the WPF client's names of these units: IsPropertyUnitInSpecialGroup compares by the name that
        // PropertyUnit.ToString() returns, which may be any name of the value
        OnOff = PropertyUnit.ON_OFF,
        Boolean = PropertyUnit.ON_OFF,
        logical = PropertyUnit.ON_OFF,
        PU_ON_OFF = PropertyUnit.ON_OFF,
        BitField = PropertyUnit.BITFIELD,
        Bitfield = PropertyUnit.BITFIELD,
        bitcombination = PropertyUnit.BITFIELD,
        Enumeration_Set = PropertyUnit.BITFIELD,
        xBitMask = PropertyUnit.BITFIELD,
        PU_CODE = PropertyUnit.BITFIELD,
        Selection = PropertyUnit.COMBO,
        selection = PropertyUnit.COMBO,
        SingleSelectionOption = PropertyUnit.COMBO,
        PU_SELECT = PropertyUnit.COMBO,
        InfoSelection = PropertyUnit.INFO_SELECTION,
        infoselection = PropertyUnit.INFO_SELECTION,
        PU_SELECT_STATE = PropertyUnit.INFO_SELECTION,
        TextValue = PropertyUnit.STRING,
        PU_STRING = PropertyUnit.STRING,
        DateTime = PropertyUnit.TIME_UTC,
    }

    /// <summary>
    /// Kind of a location: a model file, a file switched to a virtual device, or a port
    /// </summary>
    public enum LocationType
    {
        FILE,
        FILE2VIRTUAL,
        VIRTUAL,
        COM,
        IP,
        UNKNOWN,

        // names the WPF client uses: aliases of the members above with the same meaning
        RS232 = COM,
        Ethernet = IP,
        // the WPF client's port kinds with no counterpart here
        USB = 6,
        TUsb = 7,
        EUsb = 8,
        Default = 9,
    }

    /// <summary>
    /// Firmware state word (same bits as the service's FirmwareState), plus DONE (bit 6) and
    /// ERROR (bit 7) of an update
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
        DONE = 0x40,
        ERROR = 0x80,

        // names the WPF client uses: aliases of the members above with the same meaning
        FW_STATE_BOOTMODE = BootMode,
        FW_STATE_PROC_BOOT = BootMode,
        FW_STATE_DEBUG = Debug,
        FwHasError = ErrorIdBlock | ErrorBootBlock | ErrorProgramBlock,
        // the WPF client's own states: no bit set (the firmware runs) and a bit the service never sends
        FW_STATE_PROC_RUN = 0,
        FW_STATE_PROC_UNKNOWN = 0x100,
    }

    /// <summary>
    /// Firmware state bits under their short names
    /// </summary>
    public static class FiState
    {
        /// <summary>
        /// The device runs its bootloader and can take an update
        /// </summary>
        public const FirmwareState Update = FirmwareState.BootMode;
    }

    /// <summary>
    /// Firmware IDs (Firmware.unFirmwareID), the index of the WPF client's firmware file table
    /// </summary>
    public enum FirmwareIDs : uint
    {
        FWID_NONE = 0,
        FWID_GARTARIO_1A2A_2015 = 8,
        FWID_GARTARIO_3A_2015 = 10,
        FWID_GARTARIO_Aplus_1A2A = 28,
        FWID_GARTARIO_Aplus_3A = 30,
        // iMA / UOD parts: no file in the table (IDs past its 48 entries), in this order
        FW_IMAULS9A = 48,
        FW_IMAUOD11A = 49,
        FW_IMAUOD12A = 50,
        FW_IMAUOD13A = 51,
    }

    /// <summary>
    /// Group sub-device IDs (Link.uc1GroupSubDeviceID) of the master and the slave of a Gartario group;
    /// the WPF client loads type files only to these
    /// </summary>
    public enum GroupSubDeviceIDState : byte
    {
        GartarioMaster = 1,
        GartarioSlave = 3,
    }

    /// <summary>
    /// Information types the client feeds to its own model (same values as InformationTyp)
    /// </summary>
    public enum InfoLevel : uint
    {
        PORT_CLOSE = 1,
        PARAM = 10,
        PARAM_CHANGED = 11,
        FILE_SAVED = 18,
    }
}

namespace GartarioWCFLibrary.ParsingCode
{
    /// <summary>
    /// Type of an Information pushed by the service (same values as the service's InformationTyp)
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
}
