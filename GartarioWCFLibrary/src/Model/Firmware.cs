using System;
using GartarioWCFLibrary.GartarioServiceReference;
using GartarioWCFLibrary.HelperClass;

namespace GartarioWCFLibrary.Model
{
    /// <summary>
    /// Holds the firmware layout and update progress of one device and raises m_eFirmwareChanged on
    /// every update, including failed parses.
    /// </summary>
    public class Firmware
    {
        /// <summary>
        /// First number 0=Resource:0 1=Resource:1 2=Resource:2 ...
        /// </summary>
        private uint m_unFirmwareID;
        /// <summary>
        /// Start address of ID-Block in memory (if available)
        /// </summary>
        private ulong m_ulIDBlockAdr;
        /// <summary>
        /// Length of ID-Block (Bytes)
        /// </summary>
        private uint m_unIDBlockLength;
        /// <summary>
        /// Start address of boot-block in memory (if available)
        /// </summary>
        private ulong m_ulBootBlockAdr;
        /// <summary>
        /// Length of boot flash (Bytes)
        /// </summary>
        private uint m_unBootBlockLength;
        /// <summary>
        /// If available, programblock is start address in memory
        /// </summary>
        private ulong m_ulProgramBlockAdr;
        /// <summary>
        /// If available, programblock is length of flash (Bytes)
        /// </summary>
        private uint m_unProgramBlockLength;
        /// <summary>
        /// What is the current state of the device?
        /// </summary>
        private FirmwareState m_oFirmwareState;

        /// <summary>
        /// Date and time of the firmware when it has been created
        /// </summary>
        private DateTime m_oDateTime = new DateTime(0);
        /// <summary>
        /// Date and time if bootblock, too. can be zero.
        /// </summary>
        private DateTime m_oDateTimeBL = new DateTime(0);

        // progress
        private byte m_ucProgress;
        /// <summary>
        /// Last return code from the update process; ProgressClear only resets it from OK,
        /// FirmwareUpdateIsDone or FirmwareError.
        /// </summary>
        private ReturnCode m_oRC_Progress;

        /// <summary>
        /// The event is excluded from serialization so subscribers are not serialized with the
        /// object.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler m_eFirmwareChanged;
        public class FirmwareEventArgs : EventArgs
        {
            public string info;
            public FirmwareEventArgs(String myInfo) { info = myInfo; }
        }

        /// <summary>
        /// Resource name of the instance belonging to this firmware
        /// </summary>
        public string strFirmwareResource
        {
            get
            {
                // The ID is used as an index; IDs past the table, including the UInt32.MaxValue
                // error marker, get the fixed unknown name. IDs inside the table may map to an
                // empty string.
                if (m_unFirmwareID < c_astrInstanceName.Length)
                {
                    return c_astrInstanceName[m_unFirmwareID];
                }
                return "DeviceFirmwareNameUnknown";
            }
        }

        /// <summary>
        /// Number in array of possible firmware output. Each number has exactly
        /// one entry in this instance.
        /// </summary>
        public uint unFirmwareID
        {
            get { return m_unFirmwareID; }
        }

        /// <summary>
        /// Start address of ID flash
        /// </summary>
        public UInt64 ulIDBlockAdr
        {
            get { return m_ulIDBlockAdr; }
        }

        /// <summary>
        /// Length of ID flash
        /// </summary>
        public UInt32 unIDBlockLength
        {
            get { return m_unIDBlockLength; }
        }

        /// <summary>
        /// Start address of boot flash
        /// </summary>
        public UInt64 ulBootBlockAdr
        {
            get { return m_ulBootBlockAdr; }
        }

        /// <summary>
        /// Length of boot flash
        /// </summary>
        public UInt32 unBootBlockLength
        {
            get { return m_unBootBlockLength; }
        }

        /// <summary>
        /// Start address of program flash
        /// </summary>
        public UInt64 ulProgramBlockAdr
        {
            get { return m_ulProgramBlockAdr; }
        }

        /// <summary>
        /// Length of program flash
        /// </summary>
        public UInt32 unProgramBlockLength
        {
            get { return m_unProgramBlockLength; }
        }

        /// <summary>
        /// What state does the firmware request in regard to device update progress?
        /// </summary>
        public FirmwareState oFirmwareState
        {
            get { return m_oFirmwareState; }
        }

        /// <summary>
        /// Date and time
        /// </summary>
        public DateTime oDateTime
        {
            get { return m_oDateTime; }
        }

        /// <summary>
        /// Date and time of bootblock
        /// </summary>
        public DateTime oDateTimeBL
        {
            get { return m_oDateTimeBL; }
        }

        /// <summary>
        /// Current progress in percent
        /// </summary>
        public Byte ucProgress
        {
            get { return m_ucProgress; }
        }

        /// <summary>
        /// Current return code in gui
        /// </summary>
        public ReturnCode oRC_Progress
        {
            get { return m_oRC_Progress; }
        }

        /// <summary>
        /// Instance names of the firmwares, indexed by the firmware number
        /// </summary>
        private static readonly string[] c_astrInstanceName =
            {
                /*            0 */ "",
                /*            1 */ "",
                /*            2 */ "L2_InstanceName_Gartario-PX",
                /*            3 */ "",
                /*            4 */ "L200_InstanceName_Card_Small_dASM",
                /*            5 */ "",
                /*            6 */ "L110_InstanceName_IO",
                /*            7 */ "",
                /*            8 */ "L3_InstanceName_Gartario-A_2015",
                /*            9 */ "",
                /*           10 */ "L3_InstanceName_Gartario-A_2015",
                /*           11 */ "",
                /*           12 */ "L3_InstanceName_Gartario-A_2015",
                /*           13 */ "",
                /*           14 */ "",
                /*           15 */ "",
                /*           16 */ "",
                /*           17 */ "",
                /*           18 */ "L201_InstanceName_DC_Elimination",
                /*           19 */ "",
                /*           20 */ "L1_InstanceName_BasicBusmodule",
                /*           21 */ "",
                /*           22 */ "",
                /*           23 */ "",
                /*           24 */ "L2_InstanceName_Gartario-PX",
                /*           25 */ "",
                /*           26 */ "",
                /*           27 */ "",
                /*           28 */ "L0_InstanceName_Aplus",
                /*           29 */ "",
                /*           30 */ "L0_InstanceName_Aplus",
                /*           31 */ "",
                /*           32 */ "",
                /*           33 */ "",
                /*           34 */ "L0_InstanceName_Aplus",
                /*           35 */ "",
            };

        /// <summary>
        /// Constructor
        /// Don't use this as standard way to construct object. This constructor is for a device error.
        /// </summary>
        public Firmware()
        {
            // Set this as a sign for error
            m_unFirmwareID = UInt32.MaxValue;
        }

        /// <summary>
        /// Add internal information about firmware. Min. length 9.
        /// </summary>
        /// <param name="oInfoOther">Basic information about this resource</param>
        /// <returns>OK?</returns>
        internal bool AllChanged(InfoOther oInfoOther)
        {
            // Fields are assigned one after another, so a conversion failure part way through
            // leaves the earlier fields already updated.
            bool bOK = true;
            // checks are inside the class, Suggestion: Set dummy string[] to fix properties not send
            try
            {
                // First number 0=getResource:0 1=getResource:1 2=getResource:2 ...
                if (oInfoOther.astrData.Length >= 9)
                {
                    m_unFirmwareID = Convert.ToUInt32(oInfoOther.astrData[0]);
                    m_ulIDBlockAdr = Convert.ToUInt64(oInfoOther.astrData[1]);
                    m_unIDBlockLength = Convert.ToUInt32(oInfoOther.astrData[2]);
                    m_ulBootBlockAdr = Convert.ToUInt64(oInfoOther.astrData[3]);
                    m_unBootBlockLength = Convert.ToUInt32(oInfoOther.astrData[4]);
                    m_ulProgramBlockAdr = Convert.ToUInt64(oInfoOther.astrData[5]);
                    m_unProgramBlockLength = Convert.ToUInt32(oInfoOther.astrData[6]);
                    // The number is cast without a range check, so values outside the enum are
                    // stored as they come.
                    m_oFirmwareState = (FirmwareState)Convert.ToUInt32(oInfoOther.astrData[7]);
                    m_oDateTime = Helper.StringToDateTime(oInfoOther.astrData[8]);
                    if (oInfoOther.astrData.Length >= 10)
                    {
                        m_oDateTimeBL = Helper.StringToDateTime(oInfoOther.astrData[9]);
                    }
                    else
                    {
                        // Reset so a boot block date from an earlier message does not survive when
                        // this one has none.
                        m_oDateTimeBL = new DateTime(0); // optional
                    }
                }
                else
                {
                    bOK = false;  // something was wrong
                }
            }
            catch
            {
                bOK = false;
            }

            // The event fires even when parsing failed, so subscribers must check the data or the
            // return value themselves.
            if (m_eFirmwareChanged != null)
            {
                FirmwareEventArgs eEvent = new FirmwareEventArgs("FirmwareAllChanged");
                m_eFirmwareChanged(this, eEvent);
            }
            return (bOK);
        }	// AllChanged

        /// <summary>
        /// Add progress to the firmware. Min length = 1
        /// </summary>
        /// <param name="oInfoOther">Detailed information about 
        /// a progress state</param>
        /// <returns>OK?</returns>
        internal bool ProgressChanged(InfoOther oInfoOther)
        {
            bool bOK = true;
            // checks are inside the class, Suggestion: Set dummy string[] to fix properties not send
            try
            {
                // The return code is stored before the data check, so it updates even when the
                // progress byte is missing.
                m_oRC_Progress = (ReturnCode)oInfoOther.m_unReturnCode;
                if (oInfoOther.aucData.Length >= 1)
                {
                    // Only the first byte is used, as a percentage.
                    m_ucProgress = oInfoOther.aucData[0];
                }
                else
                {
                    bOK = false;  // something was wrong
                }
            }
            catch
            {
                bOK = false;
            }
            if (m_eFirmwareChanged != null)
            {
                FirmwareEventArgs eEvent = new FirmwareEventArgs("FirmwareProgressChanged");
                m_eFirmwareChanged(this, eEvent);
            }
            return (bOK);
        }	//ProgressChanged

        /// <summary>
        /// Called, when no device was found to do bootinitialize
        /// </summary>
        public void FirmwareChangedNoDevice()
        {
            // Marks the update as failed; ProgressClear later accepts this state.
            m_oRC_Progress = ReturnCode.FirmwareError;
            if (m_eFirmwareChanged != null)
            {
                FirmwareEventArgs eEvent = new FirmwareEventArgs("FirmwareProgressChanged");
                m_eFirmwareChanged(this, eEvent);
            }
        }

        /// <summary>
        /// Sheet progress info, if finished or failed
        /// </summary>
        /// <returns>sucessfully cleared progress</returns>
        public Boolean ProgressClear()
        {
            bool bOK = true;
            // checks are inside the class, Suggestion: Set dummy string[] to fix properties not send
            try
            {
                // Only states that mark a finished or failed update may be cleared; any other code
                // returns false at once, without raising the event.
                switch (oRC_Progress)
                {
                    case ReturnCode.OK:
                    case ReturnCode.FirmwareUpdateIsDone:
                        // this is finished
                        m_oRC_Progress = ReturnCode.OK;
                        // Progress is zeroed only on success; after an error the last percentage
                        // stays visible.
                        m_ucProgress = 0;
                        break;
                    case ReturnCode.FirmwareError:
                        // This is an error.
                        m_oRC_Progress = ReturnCode.OK;
                        break;
                    default:
                        // Something strange is going on
                        return (false);
                }
            }
            catch
            {
                bOK = false;
            }

            // Reached only for the cleared states, so subscribers are told the progress was reset.
            if (m_eFirmwareChanged != null)
            {
                FirmwareEventArgs eEvent = new FirmwareEventArgs("FirmwareProgressChanged");
                m_eFirmwareChanged(this, eEvent);
            }
            return (bOK);
        }

        /// <summary>
        /// Structure property unId.
        /// </summary>
        /// <param name="unFirmwareID">Structure property unId.</param>
        internal void SetFirmwareID(uint unFirmwareID)
        {
            // The setters below change a single field and do not raise m_eFirmwareChanged; only
            // AllChanged and the progress methods notify.
            m_unFirmwareID = unFirmwareID;
        }

        /// <summary>
        /// Set the adress and length of the id block.
        /// </summary>
        /// <param name="ulIDBlockAdr">Adress of ID_Block in memory (if available)</param>
        /// <param name="unIDBlockLength">Length of this block (Bytes)</param>
        internal void SetIDBlockAdr(ulong ulIDBlockAdr, uint unIDBlockLength)
        {
            m_ulIDBlockAdr = ulIDBlockAdr;
            m_unIDBlockLength = unIDBlockLength;
        }

        /// <summary>
        /// Set the address and length of the bootblock.
        /// </summary>
        /// <param name="ulBootBlockAdr">Adress of boot block in memory (if available)</param>
        /// <param name="unBootBlockLength">Length of boot block (Bytes)</param>
        internal void SetBootBlock(ulong ulBootBlockAdr, uint unBootBlockLength)
        {
            m_ulBootBlockAdr = ulBootBlockAdr;
            m_unBootBlockLength = unBootBlockLength;
        }

        /// <summary>
        /// Set the address and length of the programblock.
        /// </summary>
        /// <param name="ulProgramBlockAdr">If available, programblock has a adress</param>
        /// <param name="unProgramBlockLength">If availalbe, programblock has a length (Bytes)</param>
        internal void SetProgramBlock(ulong ulProgramBlockAdr, uint unProgramBlockLength)
        {
            m_ulProgramBlockAdr = ulProgramBlockAdr;
            m_unProgramBlockLength = unProgramBlockLength;
        }

        /// <summary>
        /// Set the state of the device.
        /// </summary>
        /// <param name="oFirmwareState">State of the device (e.g. Device_Boot)</param>
        internal void SetFirmwareState(FirmwareState oFirmwareState)
        {
            m_oFirmwareState = oFirmwareState;
        }

        /// <summary>
        /// Set date time.
        /// </summary>
        /// <param name="oDateTime">Date and time of the firmware when it has been created.</param>
        internal void SetDateTime(DateTime oDateTime)
        {
            m_oDateTime = oDateTime;
        }
    }
}
