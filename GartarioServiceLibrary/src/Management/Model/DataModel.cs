/*
 * Builds the in-memory model of a device: a Device holds GroupSubDevice objects, a GroupSubDevice
 * holds SubDevice objects, a GroupParamAssembly holds ParamAssembly objects, and a Param holds one
 * value with its limits. Each node carries a Link whose numbered levels serve as lookup keys for
 * the Get, Add and Remove methods. Child lists are guarded by locking the list itself, and list
 * properties return new lists that callers can enumerate outside the lock. Firmware stores a flash
 * layout, a state and two build times parsed from raw byte arrays, and each setter rejects data of
 * the wrong length.
 */
using System;
using System.Collections.Generic;

using GartarioServiceLibrary.Data;
using GartarioServiceLibrary.HelperClass;

namespace GartarioServiceLibrary.Management.Model
{
    /// <summary>
    /// Clones its number and FC arrays both when built and on every read, so callers cannot change
    /// the stored arrays; a null array in the info becomes an empty one.
    /// </summary>
    public class Device
    {
        byte[] m_aucDeviceNumber;
        public byte[] aucDeviceNumber
        {
            get
            {
                return (byte[])m_aucDeviceNumber.Clone();
            }
        }

        FC[] m_aoFC;
        public FC[] aoFC
        {
            get
            {
                return (FC[])m_aoFC.Clone();
            }
        }


        List<GroupSubDevice> m_listGroupSubDevice;
        public List<GroupSubDevice> listGroupSubDevice
        {
            get
            {
                List<GroupSubDevice> listCopy = new List<GroupSubDevice>();

                lock (m_listGroupSubDevice)
                {
                    foreach (GroupSubDevice oGSD in m_listGroupSubDevice)
                    {
                        listCopy.Add(oGSD);
                    }
                }


                return listCopy;
            }
        }

        string m_strLocation;
        public string strLocation
        {
            get { return m_strLocation; }
        }

        Firmware m_oFirmware;
        public Firmware oFirmware
        {
            get { return m_oFirmware; }
        }


        /// <summary>
        /// Every new device starts in the Struct change state.
        /// </summary>
        public ChangeState oDeviceChangeState = ChangeState.Struct;

        public Device(InfoDevice oInfo, string strMyLocation)
        {
            if (oInfo.aucDeviceNumber == null)
            {
                m_aucDeviceNumber = new byte[0];
            }
            else
            {
                m_aucDeviceNumber = (byte[])oInfo.aucDeviceNumber.Clone();
            }

            if (oInfo.aucFC == null)
            {
                m_aoFC = new FC[0];
            }
            else
            {
                m_aoFC = (FC[])oInfo.aucFC.Clone();
            }

            m_listGroupSubDevice = new List<GroupSubDevice>();

            m_strLocation = strMyLocation;
        }


        /// <summary>
        /// Replaces any earlier record without copying, so later changes to the passed object show
        /// through oFirmware.
        /// </summary>
        internal void AddFirmware(Firmware oFirmware)
        {
            m_oFirmware = oFirmware;
        }


        /// <summary>
        /// Matches only level 1 of the link and returns null when no group has that ID.
        /// </summary>
        public GroupSubDevice GetGroupSubDevice(Link oLink)
        {
            GroupSubDevice oGSD = null;

            lock (m_listGroupSubDevice)
            {
                oGSD = m_listGroupSubDevice.Find(
                    delegate(GroupSubDevice e)
                    {
                        return (e.ucGroupSubDeviceID == oLink.uc1GroupSubDeviceID);
                    }
                    );
            }

            return oGSD;
        }


        /// <summary>
        /// Adds the group only when no group with the same ID exists; a duplicate is ignored and
        /// the first one stays.
        /// </summary>
        internal void AddGroupSubDevice(GroupSubDevice oGSD)
        {
            lock (m_listGroupSubDevice)
            {
                GroupSubDevice oFind = m_listGroupSubDevice.Find(
                    delegate(GroupSubDevice e)
                    {
                        return (e.ucGroupSubDeviceID == oGSD.ucGroupSubDeviceID);
                    }
                    );

                if (oFind == null)
                {
                    m_listGroupSubDevice.Add(oGSD);
                }
            }
        }


        /// <summary>
        /// Removes the group whose ID equals level 1 of the link and does nothing when none
        /// matches.
        /// </summary>
        internal void RemoveGroupSubDevice(Link oLink)
        {
            lock (m_listGroupSubDevice)
            {

                GroupSubDevice oFindGSD = m_listGroupSubDevice.Find(
                    delegate(GroupSubDevice e)
                    {
                        return (e.ucGroupSubDeviceID == oLink.uc1GroupSubDeviceID);
                    }
                    );

                if (oFindGSD != null)
                {
                    m_listGroupSubDevice.Remove(oFindGSD);
                }
            }
        }
    }


    /// <summary>
    /// Starts with ID uint.MaxValue, zero addresses and lengths, and both times at tick zero until
    /// the Set methods fill them in.
    /// </summary>
    public class Firmware
    {
        uint m_unFirmwareID;
        public uint unFirmwareID
        {
            get { return m_unFirmwareID; }
        }


        ulong m_ulIDBlockAdr;
        public ulong ulIDBlockAdr
        {
            get { return m_ulIDBlockAdr; }
        }


        uint m_unIDBlockLength;
        public uint unIDBlockLength
        {
            get { return m_unIDBlockLength; }
        }


        ulong m_ulBootBlockAdr;
        public ulong ulBootBlockAdr
        {
            get { return m_ulBootBlockAdr; }
        }


        uint m_unBootBlockLength;
        public uint unBootBlockLength
        {
            get { return m_unBootBlockLength; }
        }


        ulong m_ulProgramBlockAdr;
        public ulong ulProgramBlockAdr
        {
            get { return m_ulProgramBlockAdr; }
        }


        uint m_unProgramBlockLength;
        public uint unProgramBlockLength
        {
            get { return m_unProgramBlockLength; }
        }

        FirmwareState m_oFirmwareState;
        public FirmwareState oFirmwareState
        {
            get { return m_oFirmwareState; }
        }

        DateTime m_oDateTime = new DateTime(0);
        public DateTime oDateTime
        {
            get { return m_oDateTime; }
        }


        DateTime m_oDateTimeBL = new DateTime(0);
        public DateTime oDateTimeBL
        {
            get { return m_oDateTimeBL; }
        }

        public Firmware()
        {
            m_unFirmwareID = uint.MaxValue;
        }

        /// <summary>
        /// The same firmware: same ID, layout, state and dates (a fresh read is compared with the
        /// record to tell whether the firmware changed)
        /// </summary>
        public override bool Equals(object obj)
        {
            Firmware oFirmware = obj as Firmware;
            return (oFirmware != null) && (m_unFirmwareID == oFirmware.m_unFirmwareID)
                && (m_ulIDBlockAdr == oFirmware.m_ulIDBlockAdr) && (m_unIDBlockLength == oFirmware.m_unIDBlockLength)
                && (m_ulBootBlockAdr == oFirmware.m_ulBootBlockAdr) && (m_unBootBlockLength == oFirmware.m_unBootBlockLength)
                && (m_ulProgramBlockAdr == oFirmware.m_ulProgramBlockAdr) && (m_unProgramBlockLength == oFirmware.m_unProgramBlockLength)
                && (m_oFirmwareState == oFirmware.m_oFirmwareState) && (m_oDateTime == oFirmware.m_oDateTime) && (m_oDateTimeBL == oFirmware.m_oDateTimeBL);
        }

        /// <summary>
        /// Uses only the ID and the build time, both of which Equals also compares, so equal
        /// records always hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)m_unFirmwareID ^ m_oDateTime.GetHashCode();
        }

        public void SetId(uint unID)
        {
            m_unFirmwareID = unID;
        }

        /// <summary>
        /// Expects exactly 36 bytes laid out as three address-then-length blocks. The offsets are:
        /// ID address 0, ID length 8, boot address 12, boot length 20, program address 24, program
        /// length 32, which leaves 8 bytes for each address and 4 for each length. On a wrong
        /// length nothing changes and the method returns false.
        /// </summary>
        public bool SetFlashStruct(byte[] aucData)
        {
            if (aucData == null || aucData.Length != 4 * 9)
            {
                return false;
            }
            
            m_ulIDBlockAdr = Helper.GetLongFromArray(aucData, 0);
            m_unIDBlockLength = Helper.GetIntFromArray(aucData, 4 * 2 * 1);

            m_ulBootBlockAdr = Helper.GetLongFromArray(aucData, 4 * 2 * 1 + 4 * 1);
            m_unBootBlockLength = Helper.GetIntFromArray(aucData, 4 * 3 * 1 + 4 * 2 * 1);

            m_ulProgramBlockAdr = Helper.GetLongFromArray(aucData, 4 * 3 * 2);
            m_unProgramBlockLength = Helper.GetIntFromArray(aucData, 4 * 3 * 2 + 4 * 2 * 1);

            return true;
        }

        /// <summary>
        /// Reads one integer and casts it to FirmwareState, so the call accepts any value, even one
        /// that has no named member.
        /// </summary>
        public bool SetState(byte[] aucData)
        {
            if (aucData == null || aucData.Length != 4)
            {
                return false;
            }

            m_oFirmwareState = (FirmwareState)Helper.GetIntFromArray(aucData, 0);

            return true;
        }

        /// <summary>
        /// Takes eight bytes: year high byte, year low byte, month, day, hour, minute, second and
        /// hundredths. The year is big-endian, so bytes 0x07 and 0xD0 give 7*256+208 = 2000. Year,
        /// month and day are checked first. A day too large for its month, an hour above 23, or a
        /// last byte above 99 (which gives 1000 ms or more) makes the DateTime constructor throw,
        /// and the method returns false. On any failure the previous time stays.
        /// </summary>
        public bool SetFirmwareDateTime(byte[] aucData)
        {
            if (aucData == null || aucData.Length != 8)
            {
                return false;
            }

            int nYear = (aucData[0] << 8) + aucData[1];
            if (nYear < 2000 || nYear > 3000)
            {
                return false;
            }

            if (aucData[2] == 0 || aucData[2] > 12)
            {
                return false;
            }

            if (aucData[3] == 0 || aucData[3] > 31)
            {
                return false;
            }


            try
            {
                m_oDateTime = new DateTime((aucData[0] << 8) + aucData[1], aucData[2], aucData[3],
                        aucData[4], aucData[5], aucData[6], aucData[7] * 10);
            }
            catch
            {
                return false;
            }


            return true;
        }

        /// <summary>
        /// Takes four bytes: big-endian year, month and day, with the same range checks as
        /// SetFirmwareDateTime.
        /// </summary>
        public bool SetFirmwareDateTimeBL(byte[] aucData)
        {
            // This reset runs before validation, so any failed call leaves this fixed value
            // instead of the earlier time.
            m_oDateTimeBL = new DateTime(2000, 1, 1);
            if (aucData == null || aucData.Length != 4)
            {
                return false;
            }

            int nYear = (aucData[0] << 8) + aucData[1];
            if (nYear < 2000 || nYear > 3000)
            {
                return false;
            }

            if (aucData[2] == 0 || aucData[2] > 12)
            {
                return false;
            }

            if (aucData[3] == 0 || aucData[3] > 31)
            {
                return false;
            }


            try
            {
                m_oDateTimeBL = new DateTime((aucData[0] << 8) + aucData[1], aucData[2], aucData[3]);
            }
            catch
            {
                return false;
            }


            return true;
        }
    }


    /// <summary>
    /// Its link takes levels 1 and 2 from the parent and level 3 from the info; its ParamAssembly
    /// children are keyed by instance, which is level 4.
    /// </summary>
    public class GroupParamAssembly
    {
        string m_strGroupParamAssemblyName;
        List<ParamAssembly> m_listParamAssembly;
        Link m_oLink;

        public byte ucGroupParamAssemblyID
        {
            get { return m_oLink.uc3GroupParamAssemblyID; }
        }

        public string strGroupParamAssemblyName
        {
            get { return m_strGroupParamAssemblyName; }
        }

        public List<ParamAssembly> listParamAssembly
        {
            get 
            {
                List<ParamAssembly> listCopy = new List<ParamAssembly>();

                lock (m_listParamAssembly)
                {
                    foreach (ParamAssembly oPA in m_listParamAssembly)
                    {
                        listCopy.Add(oPA);
                    }
                }


                return listCopy; 
            }
        }

        public Link oLink
        {
            get
            {
                return new Link(m_oLink);
            }
        }

        public GroupParamAssembly(InfoGroupParamAssembly oInfo, Link oLinkParent)
        {
            m_strGroupParamAssemblyName = oInfo.strGroupParamAssemblyName;
            m_listParamAssembly = new List<ParamAssembly>();
            m_oLink = new Link();
            m_oLink.uc1GroupSubDeviceID = oLinkParent.uc1GroupSubDeviceID;
            m_oLink.uc2SubDeviceInstance = oLinkParent.uc2SubDeviceInstance;
            m_oLink.uc3GroupParamAssemblyID = oInfo.ucGroupParamAssemblyID;
        }


        /// <summary>
        /// Compares only level 4 of the given link and does not check levels 1 to 3; returns null
        /// when no assembly has that instance.
        /// </summary>
        public ParamAssembly GetParamAssembly(Link oLink)
        {
            ParamAssembly oPA = null;

            lock (m_listParamAssembly)
            {
                oPA = m_listParamAssembly.Find(
                    delegate(ParamAssembly e)
                    {
                        return (e.ucInstance == oLink.uc4ParamAssemblyInstance);
                    }
                    );
            }

            return oPA;
        }


        /// <summary>
        /// Only an assembly of this group is added: a copy of its link with the instance level set
        /// to 0xFF must equal the group's link. The assembly itself is unchanged.
        /// </summary>
        internal void AddParamAssembly(ParamAssembly oPA)
        {
            Link oLinkPA = oPA.oLink;
            oLinkPA.uc4ParamAssemblyInstance = 0xFF;
            if (!oLinkPA.Equals(m_oLink))
            {
                return;
            }

            lock (m_listParamAssembly)
            {
                ParamAssembly oFind = m_listParamAssembly.Find(
                    delegate(ParamAssembly e)
                    {
                        return (e.ucInstance == oPA.ucInstance);
                    }
                    );

                // A second assembly with an instance already present is ignored, so the first one
                // stays.
                if (oFind == null)
                {
                    m_listParamAssembly.Add(oPA);
                }
            }
        }


        /// <summary>
        /// A level-4 value of 0xFF acts as a wildcard that reaches every assembly; any other value
        /// reaches only the assembly with that instance. The link is passed on unchanged to each
        /// match.
        /// </summary>
        internal void ClearChanged(Link oLink)
        {
            lock (m_listParamAssembly)
            {
                foreach (ParamAssembly oPA in m_listParamAssembly)
                {
                    if ((oLink.uc4ParamAssemblyInstance == 0xFF)
                      || (oLink.uc4ParamAssemblyInstance == oPA.oLink.uc4ParamAssemblyInstance))
                    {
                        oPA.ClearChanged(oLink);
                    }
                }
            }
        }
    }


    /// <summary>
    /// Its link holds only the group ID, and its sub-devices are keyed by instance, which is level
    /// 2.
    /// </summary>
    public class GroupSubDevice
    {
        string m_strGroupSubDeviceName;
        List<SubDevice> m_listSubDevice;
        Link m_oLink;
        string m_strLocation;

        public byte ucGroupSubDeviceID
        {
            get { return m_oLink.uc1GroupSubDeviceID; }
        }

        public string strGroupSubDeviceName
        {
            get { return m_strGroupSubDeviceName; }
        }

        public List<SubDevice> listSubDevice
        {
            get 
            {
                List<SubDevice> listCopy = new List<SubDevice>();

                lock (m_listSubDevice)
                {
                    foreach (SubDevice oSD in m_listSubDevice)
                    {
                        listCopy.Add(oSD);
                    }
                }


                return listCopy; 
            }
        }

        public Link oLink
        {
            get
            {
                return new Link(m_oLink);
            }
        }

        public string strLocation
        {
            get { return m_strLocation; }
        }

        public GroupSubDevice(InfoGroupSubDevice oInfo, string strMyLocation)
        {
            m_strGroupSubDeviceName = oInfo.strGroupSubDeviceName;
            m_listSubDevice = new List<SubDevice>();
            m_oLink = new Link(oInfo.ucGroupSubDeviceID);
            m_strLocation = strMyLocation;
        }

        /// <summary>
        /// Compares only level 2 of the link and returns null when no sub-device has that instance.
        /// </summary>
        public SubDevice GetSubDevice(Link oLink)
        {
            SubDevice oSD = null;

            lock (m_listSubDevice)
            {
                oSD = m_listSubDevice.Find(
                    delegate(SubDevice e)
                    {
                        return (e.ucInstance == oLink.uc2SubDeviceInstance);
                    }
                    );
            }

            return oSD;
        }


        /// <summary>
        /// A sub-device whose instance is already present is ignored, so the first one stays.
        /// </summary>
        internal void AddSubDevice(SubDevice oSD)
        {
            lock (m_listSubDevice)
            {
                SubDevice oFind = m_listSubDevice.Find(
                    delegate(SubDevice e)
                    {
                        return (e.ucInstance == oSD.ucInstance);
                    }
                    );

                if (oFind == null)
                {
                    m_listSubDevice.Add(oSD);
                }
            }
        }


        /// <summary>
        /// Removes the sub-device whose instance equals level 2 of the link and does nothing when
        /// none matches.
        /// </summary>
        internal void RemoveSubDevice(Link oLink)
        {
            lock (m_listSubDevice)
            {

                SubDevice oFindSD = m_listSubDevice.Find(
                    delegate(SubDevice e)
                    {
                        return (e.ucInstance == oLink.uc2SubDeviceInstance);
                    }
                    );

                if (oFindSD != null)
                {
                    m_listSubDevice.Remove(oFindSD);
                }
            }
        }
    }


    /// <summary>
    /// Keeps a value together with its default, min and max. Each one passes through CheckSigned,
    /// so signed types are stored sign-extended to 64 bits. bChanged stays set until ClearChanged,
    /// or a ValueChanged call with false, clears it.
    /// </summary>
    public class Param
    {
        string m_strSymbol;
        public string strSymbol
        {
            get { return m_strSymbol; }
        }


        Property m_oProperty;
        public Property oProperty
        {
            get { return m_oProperty; }
        }


        ulong m_ulDefault;
        public ulong ulDefault
        {
            get { return m_ulDefault; }
        }


        ulong m_ulMin;
        public ulong ulMin
        {
            get { return m_ulMin; }
        }


        ulong m_ulMax;
        public ulong ulMax
        {
            get { return m_ulMax; }
        }


        ulong m_ulValue;
        public ulong ulValue
        {
            get { return m_ulValue; }
        }


        bool m_bChanged;
        public bool bChanged
        {
            get { return m_bChanged; }
        }

        Link m_oLink;
        public byte ucParamID
        {
            get { return m_oLink.uc5ParamID; }
        }

        public Link oLink
        {
            get
            {
                return new Link(m_oLink);
            }
        }

        /// <summary>
        /// m_oProperty is assigned before the four CheckSigned calls because CheckSigned reads its
        /// type.
        /// </summary>
        public Param(InfoParam oInfo, Link oLinkParent)
        {
            m_strSymbol = oInfo.strSymbol;
            m_oProperty = new Property(oInfo.ulProperty);

            m_ulDefault = CheckSigned(oInfo.ulDefault);
            m_ulMin = CheckSigned(oInfo.ulMin);
            m_ulMax = CheckSigned(oInfo.ulMax);
            m_ulValue = CheckSigned(oInfo.ulValue);
            m_bChanged = false;

            // Copies the parent link and sets level 5, so the param carries its full key path.
            m_oLink = new Link(oLinkParent);
            m_oLink.uc5ParamID = oInfo.ucParamID;
        }


        /// <summary>
        /// Stores the value and sets the flag to the argument even when the value is unchanged;
        /// passing false records a value without flagging it.
        /// </summary>
        internal void ValueChanged(ulong ulValue, bool bChanged = true)
        {
            m_ulValue = CheckSigned(ulValue);
            m_bChanged = bChanged;
        }


        /// <summary>
        /// The property is replaced first so that the new type governs the sign handling of all
        /// four numbers. The changed flag is only ever raised here, never cleared, and only when
        /// the sign-extended value differs from the stored one.
        /// </summary>
        internal void AllChanged(ulong ulValue, ulong ulMin, ulong ulMax, ulong ulDefault, ulong ulProperty)
        {
            m_oProperty = new Property(ulProperty);

            m_ulDefault = CheckSigned(ulDefault);
            m_ulMin = CheckSigned(ulMin);
            m_ulMax = CheckSigned(ulMax);

            ulong ulNewValue = CheckSigned(ulValue);
            if (m_ulValue != ulNewValue)
            {
                m_ulValue = ulNewValue;
                m_bChanged = true;
            }
        }


        internal void ClearChanged()
        {
            m_bChanged = false;
        }


        /// <summary>
        /// Sign-extends according to the current property type. For S8, 0xFF becomes (sbyte)-1 and
        /// then 0xFFFFFFFFFFFFFFFF; for S16, 0x8000 becomes 0xFFFFFFFFFFFF8000. Bits above the type
        /// width are dropped before extension, so 0x1FF as S8 also gives -1. All other types pass
        /// through unchanged.
        /// </summary>
        internal ulong CheckSigned(ulong ulValue)
        {
            switch (m_oProperty.oTyp)
            {
                case PropertyTyp.S8:
                    return (ulong)((SByte)ulValue);
                case PropertyTyp.S16:
                    return (ulong)((Int16)ulValue);
                case PropertyTyp.S32:
                    return (ulong)((Int32)ulValue);


                default:
                    return ulValue;
            }
        }
    }
}
