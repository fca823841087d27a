/*
 * Runs one polling cycle for the device on this port. It first reads change-state flags from the
 * device and from each sub device, then re-reads whatever structure, limits or parameter values
 * those flags mark as changed, and finally, unless the connection is virtual, polls the data
 * logger and the actual values. The ChangeState flags on m_oDevice and on each SubDevice are the
 * shared state: the Read...ChangeState methods OR bits into them, and the ReadNew... methods clear
 * them once the matching data has been read. Changes are written into the local model under
 * m_oLockData and reported through m_oInform with the port name. A failed read in the structure
 * steps returns before its flags are cleared, so the next cycle tries again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GartarioServiceLibrary.Data;
using GartarioServiceLibrary.HelperClass;
using GartarioServiceLibrary.Management.Model;

namespace GartarioServiceLibrary.Management
{
    /// <summary>
    /// Implementation of cyclically reading.
    /// (This file is part of port thread.)
    /// </summary>
    internal class PortReadCyclic : PortReadData
    {
        /// <summary>
        /// Set by ReadNewDevice and ReadNewSubDevice when structure or parameter properties
        /// changed. NextCycle reports it through InformDeviceRefresh and resets it, so several
        /// changes in one cycle give a single refresh notice.
        /// </summary>
        private bool m_bDeviceRefresh;

        public PortReadCyclic()
            : base()
		{}

        /// <summary>
        /// The order matters. Change states are read first so that the flags are current.
        /// CheckDeviceChangeState then acts on them. If any of its steps fails, the refresh notice,
        /// the up-to-date check and all logger and actual value polling are skipped for this cycle.
        /// </summary>
        internal void NextCycle()
        {
            ReadDeviceChangeState();

            ReadSubDeviceChangeState();

            if (CheckDeviceChangeState())
            {
                #region m_bDeviceRefresh
                if (m_bDeviceRefresh)
                {
                    m_oInform.InformDeviceRefresh(m_strPortName);
                    m_bDeviceRefresh = false;
                }
                #endregion
                #region Device up to date
                // This is reported on every successful cycle in which no structure, limit or
                // parameter flag is pending, not only when the state changes.
                if (IsDeviceUpToDate())
                    m_oInform.InformDeviceUpToDate(m_strPortName);
                #endregion
                #region Read data logger and actual values (only if device has no virtual connection)
                // Virtual devices skip all value polling. Their structure and parameters are still
                // kept in sync by the steps above.
                if (!bVirtual)
                {
                    ReadDataLogger();
                    ReadActualValues();
                }
                #endregion
            }
        }

        #region Device change state
        /// <summary>
        /// Reads the device-level change bits. Array.Find returns the default FC when the code is
        /// absent, so the comparison detects a device that does not list READ_CHANGE_STATE.
        /// </summary>
        private void ReadDeviceChangeState()
        {
            Telegram oTelegram;
            Link oLink = new Link();

            if (Array.Find(m_oDevice.aoFC, (e => (e == FC.READ_CHANGE_STATE))) != FC.READ_CHANGE_STATE)
            {
                // If the device has no sub devices yet, it is forced into Struct so that
                // ReadNewDevice reads its layout. After sub devices exist, an unsupported or
                // silent device is simply not flagged.
                if (m_oDevice.listGroupSubDevice.Count <= 0)
                    //Treat device as changed if READ_CHANGE_STATE is not supported
                    m_oDevice.oDeviceChangeState |= ChangeState.Struct;
                return;
            }

            // Read ChangeState structure and ChangeState params
            oTelegram = new Telegram(FC.READ_CHANGE_STATE, oLink);

            oTelegram = SendTelegram(oTelegram);
            if (oTelegram == null)
            {
                if (m_oDevice.listGroupSubDevice.Count <= 0)
                    //Treat device as changed if READ_CHANGE_STATE is not responding
                    m_oDevice.oDeviceChangeState |= ChangeState.Struct;
                return;
            }

            // A reply with a non-OK status leaves the flags unchanged and does not force a
            // structure read.
            if (oTelegram.GetStatus() != TELEGRAM_STATUS.OK)
                return;

            byte[] aucDataIn = oTelegram.GetDataIn();
            // Byte 0 of the reply is a ChangeState bit mask. The bits are ORed in, so bits already
            // pending from an earlier cycle are kept. The same bits are then passed to
            // ClearChangeState with this link.
            if (aucDataIn[0] != 0)
            {
                m_oDevice.oDeviceChangeState |= (ChangeState)aucDataIn[0];
                ClearChangeState(oLink, (ChangeState)(aucDataIn[0]));
            }
        }

        /// <summary>
        /// Does the same as ReadDeviceChangeState, for each sub device. Each group gets a fresh
        /// link carrying its ID, and the instance is overwritten for every sub device in it.
        /// </summary>
        private void ReadSubDeviceChangeState()
        {
            Telegram oTelegram;
            Link oLink = new Link();
            byte[] aucDataIn;

            foreach (GroupSubDevice oGSD in m_oDevice.listGroupSubDevice)
            {
                oLink = new Link();
                oLink.uc1GroupSubDeviceID = oGSD.ucGroupSubDeviceID;
                foreach (SubDevice oSD in oGSD.listSubDevice)
                {
                    oLink.uc2SubDeviceInstance = oSD.ucInstance;

                    // Every break here leaves the inner loop. An unsupported code, no reply or a
                    // bad status on one sub device therefore skips the remaining sub devices of
                    // that group for this cycle. The next group is still polled.
                    if (Array.Find(oSD.aoFC, (e => (e == FC.READ_CHANGE_STATE))) != FC.READ_CHANGE_STATE)
                        break;

                    // Read ChangeState structure and ChangeState params
                    oTelegram = new Telegram(FC.READ_CHANGE_STATE, oLink);
                    oTelegram = SendTelegram(oTelegram);
                    if (oTelegram == null)
                        break;

                    if (oTelegram.GetStatus() != TELEGRAM_STATUS.OK)
                        break;

                    aucDataIn = oTelegram.GetDataIn();
                    // As at device level, a non-zero byte 0 is ORed into the sub device's flags
                    // and then passed to ClearChangeState.
                    if (aucDataIn[0] != 0)
                    {
                        oSD.oSubDeviceChangeState |= (ChangeState)aucDataIn[0];
                        ClearChangeState(oLink, (ChangeState)(aucDataIn[0]));
                    }
                }
            }
        }
        #endregion

        #region Device up to date
        /// <summary>
        /// The three steps run in order and short-circuit. A failure in the device step skips the
        /// sub-device and parameter steps, because they walk the lists that the device step may
        /// have just replaced.
        /// </summary>
        private bool CheckDeviceChangeState()
        {
            if (!ReadNewDevice() ||
                !ReadAllNewSubDevice() ||
                !ReadNewParam())
                return false;
            return true;
        }

        /// <summary>
        /// Only Struct on the device, and Param, Struct or MinMax on a sub device, count as
        /// pending. DataLogger and ClearChanged bits do not block the up-to-date report.
        /// </summary>
        private bool IsDeviceUpToDate()
        {
            if ((m_oDevice.oDeviceChangeState & ChangeState.Struct) != 0)
                return false;

            foreach (GroupSubDevice oGSD in m_oDevice.listGroupSubDevice)
            {
                foreach (SubDevice oSD in oGSD.listSubDevice)
                {
                    if ((oSD.oSubDeviceChangeState & ChangeState.Param) != 0 ||
                        (oSD.oSubDeviceChangeState & ChangeState.Struct) != 0 ||
                        (oSD.oSubDeviceChangeState & ChangeState.MinMax) != 0)
                        return false;
                }
            }
            return true;
        }
        #endregion

        #region Read new structures
        /// <summary>
        /// Runs only when the device Struct flag is set. It reads the whole device description and
        /// merges it into m_oDevice. Returning false leaves the flag set. With no Struct flag it
        /// returns true without sending anything.
        /// </summary>
        private bool ReadNewDevice()
        {
            Device oDevice;

            if ((m_oDevice.oDeviceChangeState & ChangeState.Struct) != 0)
            {
                // Read data
                lock (m_oLockData)
                {
                    // Read Device structure
                    oDevice = ReadDataDevice();
                    if (oDevice == null)
                        return false;

                    // Device Number changed?
                    bool bDeviceNumberChanged = false;
                    // Device numbers are compared by length and then byte by byte. A null local
                    // number, as on a device not read before, counts as a change.
                    if ((m_oDevice.aucDeviceNumber == null) || (m_oDevice.aucDeviceNumber.Count() != oDevice.aucDeviceNumber.Count()))
                        bDeviceNumberChanged = true;
                    else
                        for (int j = 0; j < oDevice.aucDeviceNumber.Count(); j++)
                            if (m_oDevice.aucDeviceNumber[j] != oDevice.aucDeviceNumber[j])
                            {
                                bDeviceNumberChanged = true;
                                break;
                            }

                    // A different device number means another device is on the port. The whole
                    // freshly read object replaces m_oDevice, so the group merge below then
                    // compares the new device with itself.
                    if (bDeviceNumberChanged)
                        // Device Number changed, remove and create new device
                    {
                        lock (m_oLockData)
                        {
                            if (m_oDevice.aucDeviceNumber.Length > 0)
                                m_oInform.InformRemoveDevice(m_strPortName);
                            m_oDevice = oDevice;
                            m_oInform.InformAddDevice(m_strPortName, m_oDevice);
                        }
                    }

                    // Firmware changed?
                    if (oDevice.oFirmware != null)
                        if (m_oDevice.oFirmware == null ||
                            !m_oDevice.oFirmware.Equals(oDevice.oFirmware))
                            // Firmware changed
                        {
                            lock (m_oLockData)
                            {
                                m_oDevice.AddFirmware(oDevice.oFirmware);
                                m_oInform.InformAddFirmware(m_strPortName, oDevice.oFirmware);
                            }
                        }

                    // Remove GroupSubDevice, if not existing
                    foreach (GroupSubDevice oOldGSD in m_oDevice.listGroupSubDevice)
                    {
                        if (oDevice.listGroupSubDevice.Find(delegate(GroupSubDevice e) { return e.ucGroupSubDeviceID.Equals(oOldGSD.ucGroupSubDeviceID); }) == null)
                            lock (m_oLockData)
                            {
                                m_oDevice.RemoveGroupSubDevice(oOldGSD.oLink);
                                Link oLink = new Link();
                                oLink.uc1GroupSubDeviceID = oOldGSD.ucGroupSubDeviceID;
                                m_oInform.InformRemoveGroupSubDevice(m_strPortName, oLink);
                            }
                    }

                    // Groups absent locally are added whole, with their sub devices. Groups that
                    // exist on both sides are reconciled sub device by sub device, matched on
                    // instance.
                    foreach (GroupSubDevice oNewGSD in oDevice.listGroupSubDevice)
                    {
                        GroupSubDevice oGSD = m_oDevice.listGroupSubDevice.Find(delegate(GroupSubDevice e) { return e.ucGroupSubDeviceID.Equals(oNewGSD.ucGroupSubDeviceID); });
                        if (oGSD == null)
                        {
                            lock (m_oLockData)
                            {
                                m_oDevice.AddGroupSubDevice(oNewGSD);
                                Link oLink = new Link();
                                oLink.uc1GroupSubDeviceID = oNewGSD.ucGroupSubDeviceID;
                                m_oInform.InformAddGroupSubDevice(m_strPortName, oNewGSD);
                            }
                            oGSD = oNewGSD;
                        }
                        else
                        {
                            // Remove SubDevice, if not existing
                            foreach (SubDevice oOldSD in oGSD.listSubDevice)
                            {
                                if (oNewGSD.listSubDevice.Find(delegate(SubDevice e) { return e.ucInstance.Equals(oOldSD.ucInstance); }) == null)
                                    lock (m_oLockData)
                                    {
                                        oGSD.RemoveSubDevice(oOldSD.oLink);
                                        Link oLink = new Link();
                                        oLink.uc1GroupSubDeviceID = oGSD.ucGroupSubDeviceID;
                                        oLink.uc2SubDeviceInstance = oOldSD.ucInstance;
                                        m_oInform.InformRemoveSubDevice(m_strPortName, oLink);
                                    }
                            }
                        }

                        // New sub devices are added without an inform call here. Their structure
                        // and values are reported when ReadNewSubDevice reads them.
                        foreach (SubDevice oNewSD in oNewGSD.listSubDevice)
                        {
                            if (oGSD.listSubDevice.Find(delegate(SubDevice e) { return e.ucInstance.Equals(oNewSD.ucInstance); }) == null)
                                lock (m_oLockData)
                                {
                                    oGSD.AddSubDevice(oNewSD);
                                    m_oDevice.oDeviceChangeState = ChangeState.Struct;
                                }
                        }
                    }
                    // After the merge the device flag is cleared, and the refresh flag makes
                    // NextCycle send one refresh notice for everything merged above.
                    m_oDevice.oDeviceChangeState = ChangeState.None;
                    m_bDeviceRefresh = true;
                }
            }
            return true;
        }

        /// <summary>
        /// Stops at the first group whose sub devices cannot be read. Later groups keep their flags
        /// for the next cycle.
        /// </summary>
        private bool ReadAllNewSubDevice()
        {
            foreach (GroupSubDevice oGSD in m_oDevice.listGroupSubDevice)
            {
                if (!ReadNewSubDevice(oGSD))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Re-reads each sub device flagged Struct or MinMax. If its parameter layout differs, the
        /// whole sub device is replaced; otherwise only the changed parameter properties and values
        /// are copied into the existing objects.
        /// </summary>
        private bool ReadNewSubDevice(GroupSubDevice oGSD)
        {
            SubDevice oNewSubDevice;
            Link oLink = new Link();
            bool bRepeat = true;
            bool bDBstateChanged = false;
            oLink.uc1GroupSubDeviceID = oGSD.ucGroupSubDeviceID;

            // Replacing a sub device changes oGSD.listSubDevice while it is being enumerated,
            // which a List enumerator does not allow. The replace path therefore breaks out, and
            // this loop walks the list again from the start. A replaced sub device has fresh
            // flags, so it is not read twice.
            while (bRepeat)
            {
                bRepeat = false;

                foreach (SubDevice oSD in oGSD.listSubDevice)
                {
                    oLink.uc2SubDeviceInstance = oSD.ucInstance;
                    if (((oSD.oSubDeviceChangeState & ChangeState.Struct) != 0) || ((oSD.oSubDeviceChangeState & ChangeState.MinMax) != 0))
                    {
                        lock (m_oLockData)
                        {
                            bool bNewSubDeviceStruct = false;

                            // Read SubDevice structure
                            oNewSubDevice = ReadDataSubDevice(oLink);
                            // A failed read aborts the whole method and leaves this sub device's
                            // flags set.
                            if (oNewSubDevice == null)
                                return false;

                            // Compare structures
                            if (oSD.listGroupParamAssembly.Count != oNewSubDevice.listGroupParamAssembly.Count)
                                bNewSubDeviceStruct = true;
                            else
                                for (int j = 0; j < oSD.listGroupParamAssembly.Count; j++)
                                {
                                    GroupParamAssembly oOldGPA = oSD.listGroupParamAssembly[j];
                                    GroupParamAssembly oNewGPA = oNewSubDevice.listGroupParamAssembly[j];
                                    if (!oOldGPA.oLink.Equals(oNewGPA.oLink) || oOldGPA.listParamAssembly.Count != oNewGPA.listParamAssembly.Count)
                                        bNewSubDeviceStruct = true;
                                    else
                                        for (int k = 0; k < oOldGPA.listParamAssembly.Count; k++)
                                        {
                                            ParamAssembly oOldPA = oOldGPA.listParamAssembly[k];
                                            ParamAssembly oNewPA = oNewGPA.listParamAssembly[k];
                                            if (!oOldPA.oLink.Equals(oNewPA.oLink) || oOldPA.listParam.Count != oNewPA.listParam.Count)
                                                bNewSubDeviceStruct = true;
                                            else
                                                for (int l = 0; l < oOldPA.listParam.Count; l++)
                                                {
                                                    Param oOldParam = oOldPA.listParam[l];
                                                    Param oNewParam = oNewPA.listParam[l];
                                                    if (!oOldParam.oLink.Equals(oNewParam.oLink))
                                                        bNewSubDeviceStruct = true;
                                                }
                                        }
                                }

                            // On a structure change the device clock may be set, the old sub
                            // device is removed and the new one is added with freshly built data
                            // logger and actual value lists. The remove is only reported to
                            // m_oInform when the old entry had function codes and a device number.
                            if (bNewSubDeviceStruct)
                            {
                                CheckRTC(oNewSubDevice, oLink);
                                oGSD.RemoveSubDevice(oSD.oLink);
                                if ((oSD.aoFC.Count() > 0) &&
                                    (oSD.aucDeviceNumber.Count() > 0))
                                    m_oInform.InformRemoveSubDevice(m_strPortName, oSD.oLink);
                                oGSD.AddSubDevice(oNewSubDevice);
                                GenerateDataLoggerLinkList(oNewSubDevice);
                                GenerateActualValuesLinkList(oNewSubDevice);
                                m_oInform.InformAddSubDevice(m_strPortName, oNewSubDevice);
                                bRepeat = true; //Database version changed; restart foreach
                                m_bDeviceRefresh = true;
                                break;
                            }

                            // The structures match here, so indexing the new lists with the old
                            // counts stays in range.
                            for (int i = 0; i < oSD.listGroupParamAssembly.Count; i++)
                            {
                                GroupParamAssembly oOldGPA = oSD.listGroupParamAssembly[i];
                                GroupParamAssembly oNewGPA = oNewSubDevice.listGroupParamAssembly[i];
                                // Compare ParamValues
                                for (int j = 0; j < oOldGPA.listParamAssembly.Count; j++)
                                {
                                    ParamAssembly oOldPA = oOldGPA.listParamAssembly[j];
                                    ParamAssembly oNewPA = oNewGPA.listParamAssembly[j];
                                    for (int k = 0; k < oOldPA.listParam.Count; k++)
                                    {
                                        Param oOldParam = oOldPA.listParam[k];
                                        Param oNewParam = oNewPA.listParam[k];
                                        #region ParamStruct changed
                                        // A change in property, default, min or max replaces all
                                        // of them, including the value, and is reported as an
                                        // added parameter. Only a property change also requests a
                                        // device refresh.
                                        if ((oOldParam.oProperty.ulProperty != oNewParam.oProperty.ulProperty) ||
                                            (oOldParam.ulDefault != oNewParam.ulDefault) ||
                                            (oOldParam.ulMin != oNewParam.ulMin) ||
                                            (oOldParam.ulMax != oNewParam.ulMax))
                                        {
                                            if (oOldParam.oProperty.ulProperty != oNewParam.oProperty.ulProperty) bDBstateChanged = true;
                                            oOldParam.AllChanged(oNewParam.ulValue, oNewParam.ulMin, oNewParam.ulMax, oNewParam.ulDefault, oNewParam.oProperty.ulProperty);
                                            m_oInform.InformAddParam(m_strPortName, oOldParam);
                                        }
                                        #endregion
                                        #region ParamValue changed
                                        else if (oOldParam.ulValue != oNewParam.ulValue)
                                        {
                                            oOldParam.ValueChanged(oNewParam.ulValue, true);
                                            m_oInform.InformParamChanged(m_strPortName, oOldParam);
                                        }
                                        #endregion
                                    }
                                }
                            }
                            // The actual value list is built for the freshly read copy. It is
                            // taken over only when its length differs from the stored one. A
                            // change that keeps the length keeps the old list.
                            GenerateActualValuesLinkList(oNewSubDevice);
                            if (oNewSubDevice.oActualValues.listLink.Count != oSD.oActualValues.listLink.Count)
                            {
                                oSD.AddActualValues(oNewSubDevice.oActualValues);
                                m_oInform.InformAddActualValues(m_strPortName, oLink, oSD.oActualValues);
                            }
                            // All three bits are cleared together, so ReadNewParam does not read
                            // the same values again in this cycle.
                            oSD.oSubDeviceChangeState &= ~ChangeState.Struct;
                            oSD.oSubDeviceChangeState &= ~ChangeState.MinMax;
                            oSD.oSubDeviceChangeState &= ~ChangeState.Param; //Struct read, so ChangeState.Param read too
                        }
                    }
                    if (bDBstateChanged)
                    {
                        bDBstateChanged = false;
                        m_bDeviceRefresh = true;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Reads the values of every sub device flagged Param, one assembly at a time. A failed
        /// assembly read returns false at once and leaves the Param flag set for a retry.
        /// </summary>
        private bool ReadNewParam()
        {
            Link oLink;

            foreach (GroupSubDevice oGSD in m_oDevice.listGroupSubDevice)
            {
                oLink = new Link(oGSD.ucGroupSubDeviceID);
                foreach (SubDevice oSD in oGSD.listSubDevice)
                {
                    // When ClearChanged is set, bColoredParam is false. The values are then read
                    // without marking them, and afterwards a clear-changed notice is sent instead
                    // of a refresh.
                    bool bColoredParam = ((oSD.oSubDeviceChangeState & ChangeState.ClearChanged) == 0);
                    oLink.uc2SubDeviceInstance = oSD.ucInstance;
                    if ((oSD.oSubDeviceChangeState & ChangeState.Param) != 0)
                    {
                        #region Check for new Params

                        foreach (GroupParamAssembly oGPA in oSD.listGroupParamAssembly)
                        {
                            foreach (ParamAssembly oPA in oGPA.listParamAssembly)
                            {
                                if (!ReadParamAssemblyValue(oPA, true, bColoredParam))
                                    return false;
                            }
                        }

                        // Setting both assembly fields to 255 turns the link into one that
                        // addresses the whole sub device for the notice below.
                        oLink.uc3GroupParamAssemblyID = 255;
                        oLink.uc4ParamAssemblyInstance = 255;
                        oSD.oSubDeviceChangeState &= ~ChangeState.Param; //Method ReadParamAssemblyValue already treated deletion of ChangeState.Param
                        if (bColoredParam)
                            m_oInform.InformSubDeviceRefresh(m_strPortName, oLink);
                        else
                        {
                            oSD.oSubDeviceChangeState &= ~ChangeState.ClearChanged;
                            m_oInform.InformSubDeviceClearChanged(m_strPortName, oLink);
                        }

                        #endregion
                    }
                }
            }
            return true;
        }
        #endregion

        #region Data logger
        /// <summary>
        /// Builds the data logger once, from assembly 192 instance 0 of the sub device. It does
        /// nothing if a logger already exists or the sub device has no such assembly. The logger's
        /// link list holds every parameter of that assembly.
        /// </summary>
        private void GenerateDataLoggerLinkList(SubDevice oSD)
        {
            Link oLink = new Link(new Link() { uc1GroupSubDeviceID = oSD.oLink.uc1GroupSubDeviceID, uc2SubDeviceInstance = oSD.oLink.uc2SubDeviceInstance });
            oLink.uc3GroupParamAssemblyID = 192;
            oLink.uc4ParamAssemblyInstance = 0;

            if (oSD.oDataLogger == null)
            {
                ParamAssembly oPA = GetParamAssembly(oLink);
                if (oPA != null)
                {
                    List<Link> listLink = new List<Link>();

                    foreach (Param oParam in oPA.listParam)
                    {
                        oLink.uc5ParamID = oParam.ucParamID;
                        listLink.Add(new Link(oLink));
                    }

                    // Create data logger and init num entries
                    oLink.uc5ParamID = 0;
                    // Parameter 0 of the assembly holds the entry counter. Without it the logger
                    // is created with a null link list.
                    Param oNumEntriesParam = GetParam(oLink);
                    DataLogger oDataLogger;
                    if (oNumEntriesParam != null)
                    {
                        oDataLogger = new DataLogger(listLink);
                        // The start is placed so that at most the last 64 entries, counter
                        // included, are read. For example, a counter of 100 gives a start of 37,
                        // and reading 37 to 100 is 64 entries. Below 63 the reading starts at 0.
                        if (oNumEntriesParam.ulValue < 63)
                            oDataLogger.ulNextEntryNo = 0;
                        else
                            oDataLogger.ulNextEntryNo = oNumEntriesParam.ulValue - 63;
                        oDataLogger.ulMaxEntryNo = oNumEntriesParam.ulValue;
                    }
                    else
                        oDataLogger = new DataLogger(null);
                    oSD.AddDataLogger(oDataLogger);
                }
            }
        }

        /// <summary>
        /// For each sub device with an existing logger, this refreshes the entry counter when
        /// needed and then reads the entries from ulNextEntryNo up to ulMaxEntryNo. It is also
        /// called before every actual value telegram, so the logger keeps being polled during long
        /// actual value reads.
        /// </summary>
        private void ReadDataLogger()
        {
            Link oLink, oLink2;

            foreach (GroupSubDevice oGSD in m_oDevice.listGroupSubDevice)
            {
                oLink2 = new Link();
                oLink2.uc1GroupSubDeviceID = oGSD.ucGroupSubDeviceID;
                foreach (SubDevice oSD in oGSD.listSubDevice)
                {
                    oLink2.uc2SubDeviceInstance = oSD.ucInstance;
                    oLink = new Link(oLink2);
                    oLink.uc3GroupParamAssemblyID = 192;
                    oLink.uc4ParamAssemblyInstance = 0;

                    if ((oSD.oDataLogger != null) &&
                        (oSD.oDataLogger.bExist))
                    {
                        oLink.uc5ParamID = 0;
                        // Read data logger state only if data logger is enabled or if max entry is not available
                        if (((oSD.oSubDeviceChangeState & ChangeState.DataLogger) != 0) ||
                            (oSD.oDataLogger.ulMaxEntryNo == 0xFFFFFFFFFFFFFFFF))
                        {
                            // If the counter read fails, the break skips the rest of this group's
                            // sub devices for this call. The DataLogger flag stays set, so the
                            // counter is read again next time.
                            if (!ReadDataLoggerCounter(oLink))
                                break;
                            oSD.oSubDeviceChangeState &= ~ChangeState.DataLogger;
                        }

                        // Update data logger param
                        oLink.uc5ParamID = 0;
                        // The local maximum only grows. If the parameter value drops below it, the
                        // old maximum is kept. A maximum that was not available gives way to the
                        // counter just read, and reading starts again from its last 64 entries.
                        ulong ulMaxEntryNo = GetParam(oLink).ulValue;
                        if (oSD.oDataLogger.ulMaxEntryNo == 0xFFFFFFFFFFFFFFFF)
                            oSD.oDataLogger.ulNextEntryNo = oSD.oDataLogger.ulMaxEntryNo = 0;
                        if (oSD.oDataLogger.ulMaxEntryNo < ulMaxEntryNo)
                            oSD.oDataLogger.ulMaxEntryNo = ulMaxEntryNo;

                        // When more than 64 entries are behind, the start jumps ahead to keep only
                        // the newest 64. For example, a max of 500 and a next entry of 10 give a
                        // next entry of 437. The loop ends only when ulNextEntryNo passes
                        // ulMaxEntryNo or an entry read returns false.
                        while (oSD.oDataLogger.ulNextEntryNo <= oSD.oDataLogger.ulMaxEntryNo)
                        {
                            if (oSD.oDataLogger.ulMaxEntryNo - oSD.oDataLogger.ulNextEntryNo >= 64)
                                oSD.oDataLogger.ulNextEntryNo = oSD.oDataLogger.ulMaxEntryNo - 63;
                            if (!ReadDataLoggerEntry(oSD))
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads parameter 0 of the logger assembly and stores it in the local parameter. The reply
        /// must be exactly 4 bytes. Any other length, no reply or a bad status returns false and
        /// leaves the local value unchanged.
        /// </summary>
        private bool ReadDataLoggerCounter(Link oLink)
        {
            byte[] aucDataIn;
            Telegram oTelegram;

            oTelegram = new Telegram(FC.READ_VALUE, oLink);
            oTelegram = SendTelegram(oTelegram);
            if (oTelegram == null)
                return false;

            if (oTelegram.GetStatus() != TELEGRAM_STATUS.OK)
                return false;

            aucDataIn = oTelegram.GetDataIn();
            if (aucDataIn == null)
                return false;

            if (aucDataIn.Length != 4)
                return false;

            oLink.uc5ParamID = 0;
            GetParam(oLink).ValueChanged(Helper.GetIntFromArray(aucDataIn, 0));

            return true;
        }
        #endregion

        #region Actual values
        /// <summary>
        /// Built once per sub device. It creates a flat list with one link for each parameter that
        /// is an actual value and not internal. For each assembly holding at least one such
        /// parameter, it adds a telegram descriptor with the positions inside the assembly, the
        /// start index in the flat list and the assembly's parameter count.
        /// </summary>
        private void GenerateActualValuesLinkList(SubDevice oSD)
        {
            Link oLink;
            Link oLink2 = new Link();
            oLink2.uc1GroupSubDeviceID = oSD.oLink.uc1GroupSubDeviceID;
            oLink2.uc2SubDeviceInstance = oSD.oLink.uc2SubDeviceInstance;

            if (oSD.oActualValues == null)
            {
                // Build linklist
                oLink = new Link(oLink2);

                List<Link> listActualValue = new List<Link>();
                List<ActualValuesTelegram> listActualValuesTelegram = new List<ActualValuesTelegram>();

                ActualValuesTelegram oAVT;

                foreach (GroupParamAssembly oGPA in oSD.listGroupParamAssembly)
                {
                    oLink.uc3GroupParamAssemblyID = oGPA.ucGroupParamAssemblyID;
                    foreach (ParamAssembly oPA in oGPA.listParamAssembly)
                    {
                        oLink.uc4ParamAssemblyInstance = oPA.ucInstance;
                        oLink.uc5ParamID = 255;

                        // Check, if GroupParamAssembly contains actual values
                        oAVT = new ActualValuesTelegram();
                        oAVT.oLink = new Link(oLink);
                        oAVT.listPos = new List<int>();
                        // nDataSetPos is the number of actual value links collected so far, so
                        // each assembly's values fill their own slice of the flat array. For
                        // example, an assembly with parameters [A (actual), B, C (actual)] after
                        // two earlier links gets positions {0, 2}, a start index of 2, and adds A
                        // and C as flat entries 2 and 3.
                        oAVT.nDataSetPos = listActualValue.Count;

                        for (int i = 0; i < oPA.listParam.Count; i++)
                        {
                            Param oParam = oPA.listParam[i];
                            if ((oParam.oProperty.bActualValue) &&
                                (!oParam.oProperty.bInternal))
                            {
                                oAVT.listPos.Add(i);
                                oLink.uc5ParamID = oParam.ucParamID;
                                listActualValue.Add(new Link(oLink));
                            }
                        }
                        oAVT.nAssemblyParamCount = oPA.listParam.Count;
                        if (oAVT.listPos.Count > 0)
                        {
                            // With exactly one actual value, the telegram link addresses that
                            // parameter, so ReadActualValues can read it singly. Otherwise the
                            // parameter ID stays 255, and the whole assembly group is read.
                            if (oAVT.listPos.Count == 1)
                                oAVT.oLink.uc5ParamID = oLink.uc5ParamID;
                            listActualValuesTelegram.Add(oAVT);
                        }
                    }
                }

                ActualValues oActualValue = new ActualValues(listActualValue, listActualValuesTelegram);
                oSD.AddActualValues(oActualValue);
            }
        }

        /// <summary>
        /// Builds one timestamped entry per sub device from all of its telegrams. If any telegram
        /// fails, the remaining ones are skipped and no entry is stored for that sub device in this
        /// cycle. A sub device with no telegrams also stores nothing, because bSuccess stays false.
        /// The method itself always returns true.
        /// </summary>
        private bool ReadActualValues()
        {
            Link oLink;

            foreach (GroupSubDevice oGSD in m_oDevice.listGroupSubDevice)
            {
                oLink = new Link();
                oLink.uc1GroupSubDeviceID = oGSD.ucGroupSubDeviceID;
                foreach (SubDevice oSD in oGSD.listSubDevice)
                {
                    oLink.uc2SubDeviceInstance = oSD.ucInstance;
                    if (oSD.oActualValues != null)
                    {
                        bool bSuccess = false;
                        ParamSetEntry oParamSetEntry;
                        // There is one slot per actual value link, in the order built by
                        // GenerateActualValuesLinkList. Each telegram writes only its own slice.
                        ulong[] aulValues = new ulong[oSD.oActualValues.listLink.Count];

                        foreach (ActualValuesTelegram oAVT in oSD.oActualValues.listTelegram)
                        {
                            ReadDataLogger();
                            if (oAVT.listPos.Count == 1)
                                // ParamAssembly contains only one actual value -> Read it
                                bSuccess = ReadAV(aulValues, oAVT);
                            else
                                // ParamAssembly contains more than one actual value -> Read assembly group entry
                                bSuccess = ReadAVGroup(aulValues, oAVT);
                            if (!bSuccess)
                                break;
                        }

                        if (bSuccess)
                        {
                            oParamSetEntry = new ParamSetEntry(DateTime.Now, aulValues);
                            lock (m_oLockData)
                            {
                                oSD.AddActualValuesEntry(oParamSetEntry);
                                m_oInform.InformAddActualValuesEntry(m_strPortName, oLink, oParamSetEntry);
                            }
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Reads one value with READ_VALUE. The reply must be exactly 4 bytes. The value decoded
        /// from offset 0 goes to the telegram's start slot, which is its only slot, since it is
        /// used only when listPos holds one position.
        /// </summary>
        internal bool ReadAV(ulong[] aulValues, ActualValuesTelegram oAVT)
        {
            byte[] aucDataIn;
            Telegram oTelegram;
            UInt64 ulValue;

            oTelegram = new Telegram(FC.READ_VALUE, oAVT.oLink);
            oTelegram = SendTelegram(oTelegram);
            if (oTelegram == null)
                return false;

            if (oTelegram.GetStatus() != TELEGRAM_STATUS.OK)
                return false;

            aucDataIn = oTelegram.GetDataIn();
            if (aucDataIn == null)
                return false;

            if (aucDataIn.Length != 4)
                return false;

            foreach (int nPos in oAVT.listPos)
            {
                ulValue = Helper.GetIntFromArray(aucDataIn, 0);
                aulValues[oAVT.nDataSetPos] = ulValue;
            }

            return true;
        }

        /// <summary>
        /// Reads a whole assembly group. The reply is a count byte followed by that many 5-byte
        /// records, so its length must be 1 + 5 × count, and the count must equal the parameter
        /// count seen when the telegram was built. Any mismatch returns false without writing.
        /// </summary>
        internal bool ReadAVGroup(ulong[] aulValues, ActualValuesTelegram oAVT)
        {
            byte[] aucDataIn;
            Telegram oTelegram;
            int nCount, nPos;
            ulong ulValue;

            oTelegram = new Telegram(FC.READ_ASSEMBLY_GROUP, oAVT.oLink);
            oTelegram = SendTelegram(oTelegram);
            if (oTelegram == null)
                return false;

            if (oTelegram.GetStatus() != TELEGRAM_STATUS.OK)
                return false;

            aucDataIn = oTelegram.GetDataIn();
            if (aucDataIn == null)
                return false;

            if (aucDataIn.Length < 1)
                return false;

            nPos = 0;
            nCount = aucDataIn[nPos++];
            if (aucDataIn.Length != 1 + (nCount * 5))
                return false;

            if (oAVT.nAssemblyParamCount != nCount)
                return false;

            int nIndex = 0;
            // Get Position
            foreach (int nPosition in oAVT.listPos)
            {
                // Each value is decoded starting one byte into its record. For example, with count
                // 3 (16 bytes), position 2 is read from offset 1 + 1 + 10 = 12. The values fill
                // consecutive slots from nDataSetPos onward.
                ulValue = Helper.GetIntFromArray(aucDataIn, nPos + 1 + 5 * nPosition);
                aulValues[oAVT.nDataSetPos + nIndex] = ulValue;
                nIndex++;
            }

            return true;
        }
        #endregion

        /// <summary>
        /// Used when a replaced sub device is added. If its parameter at this link has the TIME_UTC
        /// unit, the value is compared with the current seconds since the epoch, and the device is
        /// written when the difference is more than 5 seconds. The group and instance from the link
        /// are copied into the fixed link before the lookup.
        /// </summary>
        private bool CheckRTC(SubDevice oSubDevice, Link oLink)
        {
            Link oLinkTime = new Link("0_0_1_0_5");
            oLinkTime.uc1GroupSubDeviceID = oLink.uc1GroupSubDeviceID;
            oLinkTime.uc2SubDeviceInstance = oLink.uc2SubDeviceInstance;
            Param oParam = oSubDevice.GetParam(oLinkTime);
            if (oParam != null)
                if (oParam.oProperty.oUnit == PropertyUnit.TIME_UTC)
                {
                    uint unSeconds;
                    DateTime dateEpoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                    unSeconds = (uint)((DateTime.Now - dateEpoch).TotalSeconds);
                    // The window is inclusive. For example, with 1000 seconds now, stored values
                    // from 995 to 1005 are left alone. The local parameter is only updated after
                    // the device accepts the write with an OK status.
                    if ((oParam.ulValue < unSeconds - 5) || (oParam.ulValue > unSeconds + 5))
                    {
                        byte[] abytNewTimeData = Helper.GetArrayFromInt(unSeconds);
                        Telegram oTelegram = new Telegram(FC.WRITE_VALUE, oLinkTime, (ushort)abytNewTimeData.Length, abytNewTimeData);
                        oTelegram = SendTelegram(oTelegram);
                        if (oTelegram == null)
                            return false;

                        if (oTelegram.GetStatus() != TELEGRAM_STATUS.OK)
                            return false;
                        oParam.ValueChanged(unSeconds);
                    }
                }
            return true;
        }
    }
}
