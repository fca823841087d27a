/*
 * Reads device, subdevice, parameter assembly and data logger data through request telegrams and
 * turns the replies into the management model objects. ReadDataDevice builds a Device with its
 * firmware and GroupSubDevices. ReadDataSubDevice fills in one SubDevice, calling
 * ReadParamAssembly and then ReadParamAssemblyValue for each parameter assembly it lists. Every
 * reply is length-checked before it is parsed, and any failed telegram or malformed reply makes
 * the read return null or false instead of a partial result. ReadParamAssemblyValue and
 * ReadDataLoggerEntry change model data only while holding m_oLockData and report changes through
 * m_oInform.
 */
using System;
using System.Linq;
using System.Net.Sockets;

using GartarioServiceLibrary.HelperClass;
using GartarioServiceLibrary.Management;
using GartarioServiceLibrary.Management.Model;
using GartarioServiceLibrary.Data;

using System.ServiceModel.Configuration;

namespace GartarioServiceLibrary.Management
{
    /// <summary>
    /// Update class reading data
    /// </summary>
    class PortReadData : PortUpdate
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public PortReadData()
        {
        }

        /// <summary>
        /// Clear change state of a single change state bit
        /// </summary>
        /// <param name="oLink">link for SubDevice</param>
        /// <param name="oChangeState">change state to clear</param>
        internal void ClearChangeState(Link oLink, Data.ChangeState oChangeState)
        {
            // ChangeState.None has no bits to clear, so no telegram is sent at all.
            if (oChangeState == ChangeState.None)
            {
                return;
            }
            byte[] aucData = new byte[2];
            // The change state flags, cast to a byte, go in the first data byte; the request is
            // built with a count of 1.
            aucData[0] = (byte)oChangeState;
            Telegram oTelRq = new Telegram(FC.ClearChangeState, oLink, 1, aucData);
            // The reply is not inspected, so a failed clear never stops the caller's read
            // sequence.
            oTelRq = SendTelegram(oTelRq);
        }

        /// <summary>
        /// Read device data
        /// </summary>
        /// <returns>Device</returns>
        internal Device ReadDataDevice()
        {
            byte[] aucByte;
            byte[] aucGroupSubDeviceName;
            int iByte, iCountDataIn, iPos;
            bool bBootMode = false;

            // create return structure with DeviceNumber
            InfoDevice oInfo = new InfoDevice();
            // A default-constructed Link is used for every device-level request in this method,
            // while SubDevices later get a Link built from their group ID.
            aucByte = ReadDeviceNumber(new Link());
            // With no device number, the device may still answer in boot mode; then the device
            // number becomes the single byte 0 and reading continues.
            if (aucByte == null)
            {
                // try if firmware in boot mode
                bBootMode = IsFirmwareInBootMode();
                if (!bBootMode)
                {
                    return null;
                }
                aucByte = new byte[] { 0 };
            }
            oInfo.aucDeviceNumber = aucByte;

            // read FC of SubDevice
            oInfo.aucFC = ReadFC(new Link());
            if (oInfo.aucFC == null)
            {
                // In boot mode, a missing FC list is replaced by a fixed list of seven function
                // codes, so the firmware check below can still find BOOTLOADER_Get_Status.
                if (bBootMode)
                {
                    oInfo.aucFC = new byte[] { 0x40, 0x41, 0x42, 0x43, 0x44, 0x45, 0x46 };
                }
                else
                {
                    return null;
                }
            }

            // create device with DeviceNo and FCs
            Device oDevice = new Device(oInfo, m_strPortName);

            // read firmware info
            if (Array.IndexOf(oInfo.aucFC, (byte)FC.BOOTLOADER_Get_Status) >= 0) // check, if FW is supported
            {
                // Firmware is read only when the FC list contains BOOTLOADER_Get_Status, and a
                // null result aborts the whole device read rather than returning a device without
                // firmware.
                Management.Model.Firmware oFirmware = ReadFirmware();
                if (oFirmware == null)
                {
                    return null;
                }
                oDevice.AddFirmware(oFirmware);
            }

            // if boot mode is active, skip reading remaining configuration
            if (bBootMode || (oDevice.oFirmware != null && (oDevice.oFirmware.oFirmwareState & FirmwareState.POWER) > 0))
            {
                // In boot mode, or when the firmware state has the POWER flag set, the device is
                // returned with only its number, FC list and firmware and no GroupSubDevices; the
                // change state clear and structure read are skipped.
                return oDevice;
            }

            // clear all change state bits
            ClearChangeState(new Link(), ChangeState.Struct | ChangeState.Param | ChangeState.MinMax);

            // read structure of Device
            Link oLink = new Link();
            // The reply starts with a GroupSubDevice count; each entry is 1 ID byte, 15 name
            // bytes, a count byte n, and then n SubDevice instance bytes.
            Telegram oTelRq = new Telegram(FC.ReadStructCS, oLink);
            oTelRq = SendTelegram(oTelRq);
            if (oTelRq == null || oTelRq.GetStatus() != ReturnCode.OK)
            {
                return null;
            }
            aucByte = oTelRq.GetDataIn();
            if (aucByte == null)
            {
                return null;
            }
            if (aucByte.Length < 1) // no info available because no SubDevice connected
            {
                return null;
            }
            // First pass only walks the entries to check the total length, so the second pass can
            // index the array without further checks.
            iByte = 0;
            int iCountGSD = aucByte[iByte++];
            iPos = iByte;
            for (int iGSD = 0; iGSD < iCountGSD; iGSD++)
            {
                // Skips the ID and name to land on the count byte; the walk stops if the array is
                // shorter than these 16 fixed bytes.
                iPos += 16;
                if (aucByte.Length < iPos)
                {
                    return null;
                }
                // Jumps over the n instance bytes, and the increment after it steps past the count
                // byte itself. Example: one entry with 2 SubDevices gives iPos 1, then 17, then
                // 19, then 20, matching a 20-byte reply.
                iPos += aucByte[iPos];
                iPos++;
            }
            // Any trailing or missing bytes reject the whole reply.
            if (aucByte.Length != iPos)
            {
                return null;
            }

            // create GroupSubDevice
            for (int iGSD = 0; iGSD < iCountGSD; iGSD++)
            {
                InfoGroupSubDevice oGroupSubDevice = new InfoGroupSubDevice();
                oGroupSubDevice.ucGroupSubDeviceID = aucByte[iByte++];
                // Only 15 name bytes are copied into a 16-byte buffer, so the buffer always ends
                // in a zero byte.
                aucGroupSubDeviceName = new byte[16];
                for (int iCount = 0; iCount < 15; iCount++)
                {
                    aucGroupSubDeviceName[iCount] = aucByte[iByte++];
                }
                oGroupSubDevice.strGroupSubDeviceName = Helper.ByteArrayToString(aucGroupSubDeviceName);
                // This count byte gives how many SubDevice instance bytes follow for this
                // GroupSubDevice.
                iCountDataIn = aucByte[iByte++];
                Management.Model.GroupSubDevice oGSD = new Management.Model.GroupSubDevice(oGroupSubDevice, m_strPortName);
                oDevice.AddGroupSubDevice(oGSD);

                // create SubDevice
                for (int iSD = 0; iSD < iCountDataIn; iSD++)
                {
                    // Each SubDevice gets its instance byte and a Link holding the group ID; its
                    // details are read later through ReadDataSubDevice.
                    Management.Model.SubDevice oSubDevice = new Management.Model.SubDevice(
                        aucByte[iByte++], new Link(oGSD.ucGroupSubDeviceID), m_strPortName);
                    oGSD.AddSubDevice(oSubDevice);
                }
            }
            return oDevice;
        }

        /// <summary>
        /// Read subdevice data
        /// </summary>
        /// <param name="oLink">link for SubDevice</param>
        /// <returns>subdevice</returns>
        internal Management.Model.SubDevice ReadDataSubDevice(Link oLink)
        {
            byte[] aucDevceNumber;
            byte[] aucData, aucTmp;
            string strName;
            int iGroupParamAssemblyCount, iParamAssemblyCount, iPos, iByte;
            GartarioServiceLibrary.Data.Link oParamLink;

            // create return structure with DeviceNumber
            InfoSubDevice oInfo = new InfoSubDevice();
            // The SubDevice instance comes from the caller's link and is not read from the device.
            oInfo.ucInstance = oLink.uc2SubDeviceInstance;
            aucDevceNumber = ReadDeviceNumber(oLink);
            // Each step below logs the failing request before returning null, so the log shows
            // where a partial read stopped.
            if (aucDevceNumber == null)
            {
                TelegramLog.WriteError(m_strPortName, "ReadDataSubDevice no DeviceNumber\n");
                return null;
            }
            oInfo.aucDeviceNumber = aucDevceNumber;

            // read FC of SubDevice
            oInfo.aucFC = ReadFC(oLink);
            if (oInfo.aucFC == null)
            {
                TelegramLog.WriteError(m_strPortName, "ReadDataSubDevice no FC list\n");
                return null;
            }

            // clear all change state bits
            ClearChangeState(oLink, ChangeState.Struct | ChangeState.Param | ChangeState.MinMax);

            // read instance name
            strName = ReadInstantName(oLink);
            if (strName == null)
            {
                TelegramLog.WriteError(m_strPortName, "ReadDataSubDevice no InstantName\n");
                return null;
            }
            oInfo.strInstanceName = strName;

            // read connection name
            strName = ReadConnectionName(oLink, oInfo.aucFC);
            if (strName == null)
            {
                TelegramLog.WriteError(m_strPortName, "ReadDataSubDevice no ConnectionName\n");
                return null;
            }
            oInfo.strConnectionName = strName;

            // create new structure
            Management.Model.SubDevice oSubDevice = new Management.Model.SubDevice(oInfo, oLink, "");

            // read structure of SubDevice
            Telegram oTelRq = new Telegram(FC.ReadStructCS, oLink);
            oTelRq = SendTelegram(oTelRq);
            if (oTelRq == null || oTelRq.GetStatus() != ReturnCode.OK)
            {
                return null;
            }
            aucData = oTelRq.GetDataIn();
            if (aucData == null)
            {
                TelegramLog.WriteError(m_strPortName, "ReadDataSubDevice read struct no Data\n");
                return null;
            }
            if (aucData.Length < 1)
            {
                TelegramLog.WriteError(m_strPortName, "ReadDataSubDevice read struct no Data\n");
                return null;
            }
            
            // count GroupParamAssembly
            iPos = 0;
            // Same layout as the device structure: a count, then per group 1 ID byte, 15 name
            // bytes, a count byte n and n ParamAssembly instance bytes; this first pass only
            // checks that the lengths add up exactly.
            iGroupParamAssemblyCount = aucData[iPos++];
            iByte = iPos;
            for (int i = 0; i < iGroupParamAssemblyCount; i++)
            {
                iByte += 16;
                if (aucData.Length < iByte)
                {
                    TelegramLog.WriteError(m_strPortName, "ReadDataSubDevice read struct wrong Data length\n");
                    return null;
                }
                iByte += aucData[iByte];
                iByte++;
            }
            if (aucData.Length != iByte)
            {
                TelegramLog.WriteError(m_strPortName, "ReadDataSubDevice read struct wrong Data length\n");
                return null;
            }

            // create GroupParamAssembly and ParamAssembly
            oParamLink = new GartarioServiceLibrary.Data.Link(oLink);
            for (int i = 0; i < iGroupParamAssemblyCount; i++)
            {
                InfoGroupParamAssembly oGroupParamAssembly = new InfoGroupParamAssembly();
                oGroupParamAssembly.ucGroupParamAssemblyID = aucData[iPos++];
                oParamLink.uc3GroupParamAssemblyID = oGroupParamAssembly.ucGroupParamAssemblyID;
                aucTmp = new byte[16];
                // As with the device structure, 15 name bytes go into a 16-byte buffer, leaving
                // the last byte zero.
                for (int iCount = 0; iCount < 15; iCount++)
                {
                    aucTmp[iCount] = aucData[iPos++];
                }
                oGroupParamAssembly.strGroupParamAssemblyName = Helper.ByteArrayToString(aucTmp);
                Management.Model.GroupParamAssembly oGPA = new Management.Model.GroupParamAssembly(oGroupParamAssembly, oParamLink);
                iParamAssemblyCount = aucData[iPos++];
                for (int iCount = 0; iCount < iParamAssemblyCount; iCount++)
                {
                    oParamLink.uc4ParamAssemblyInstance = aucData[iPos];
                    iPos++;
                    // The structure must be read before the values, because ReadParamAssemblyValue
                    // checks the reply against the parameter list built here; either failure
                    // aborts the whole SubDevice read.
                    Management.Model.ParamAssembly oPA = ReadParamAssembly(oParamLink);
                    if (oPA == null)
                    {
                        TelegramLog.WriteError(m_strPortName, "ReadDataSubDevice ReadParamAssembly\n");
                        return null;
                    }
                    if (!ReadParamAssemblyValue(oPA))
                    {
                        TelegramLog.WriteError(m_strPortName, "ReadDataSubDevice ReadParamAssemblyValue\n");
                        return null;
                    }
                    oGPA.AddParamAssembly(oPA);
                }
                oSubDevice.AddGroupParamAssembly(oGPA);
            }

            // After a complete read the model's change state is reset to None, matching the clear
            // sent to the device earlier.
            oSubDevice.oSubDeviceChangeState = ChangeState.None;

            return oSubDevice;
        }

        /// <summary>
        /// Reads structure from param assembly
        /// </summary>
        /// <param name="oLink">link for param assembly instance</param>
        /// <returns>ParamAssembly</returns>
        private Management.Model.ParamAssembly ReadParamAssembly(GartarioServiceLibrary.Data.Link oLink)
        {
            byte[] aucName = new byte[16];
            byte[] aucData;
            string strName;
            int iCount, iPos;
            UInt32 uiD;
            
            // create structure
            InfoParamAssembly oInfo = new InfoParamAssembly();
            
            // read values
            Telegram oTelRq = new Telegram(FC.ReadStruct, oLink);
            oTelRq = SendTelegram(oTelRq);
            if (oTelRq == null || oTelRq.GetStatus() != ReturnCode.OK)
            {
                return null;
            }
            aucData = oTelRq.GetDataIn();
            if (aucData == null)
            {
                TelegramLog.WriteError(m_strPortName, "ReadParamAssembly read struct no Data\n");
                return null;
            }
            // At least 16 bytes are needed: 15 name bytes and the parameter count byte.
            if (aucData.Length < 16)
            {
                TelegramLog.WriteError(m_strPortName, "ReadParamAssembly read struct wrong Data length\n");
                return null;
            }
            iPos = 0;

            // read instance name
            for (int i = 0; i < 15; i++)
            {
                aucName[i] = aucData[iPos++];
            }
            // The assembly instance comes from the link rather than from the reply.
            oInfo.ucInstance = oLink.uc4ParamAssemblyInstance;
            oInfo.strInstanceName = Helper.ByteArrayToString(aucName);

            // create new structure
            Management.Model.ParamAssembly oParamAssembly = new Management.Model.ParamAssembly(oInfo, oLink);

            iCount = aucData[iPos++];
            // Each parameter takes 25 bytes: 1 ID byte, four 4-byte values (property, default,
            // min, max) and an 8-byte symbol. Example: 2 parameters need 16 + 50 = 66 bytes; any
            // other length is rejected.
            if (aucData.Length != 16 + iCount * 25)
            {
                TelegramLog.WriteError(m_strPortName, "ReadParamAssembly read struct wrong Data length\n");
                return null;
            }
            for (int i = 0; i < iCount; i++)
            {
                InfoParam oPar = new InfoParam();
                
                oPar.ucParamID = aucData[iPos++];
                // Each 4-byte field is read at iPos and iPos is then moved on by 4 by hand.
                uiD = Helper.GetIntFromArray(aucData, iPos);
                oPar.ulProperty = uiD;
                iPos += 4;
                uiD = Helper.GetIntFromArray(aucData, iPos);
                oPar.ulDefault = uiD;
                iPos += 4;
                uiD = Helper.GetIntFromArray(aucData, iPos);
                oPar.ulMin = uiD;
                iPos += 4;
                uiD = Helper.GetIntFromArray(aucData, iPos);
                oPar.ulMax = uiD;
                iPos += 4;
                // The 8 symbol bytes go into a 9-byte buffer, so the buffer always ends in a zero
                // byte.
                aucName = new byte[9];
                for (int iC = 0; iC < 8; iC++)
                {
                    aucName[iC] = aucData[iPos++];
                }
                strName = Helper.ByteArrayToString(aucName);
                oPar.strSymbol = strName;
                oParamAssembly.AddParam(oPar);
            }
            
            return oParamAssembly;
        }

        /// <summary>
        /// Reads values from param assembly without structure
        /// </summary>
        /// <param name="oPA">values</param>
        /// <param name="bInform">true, inform about changes</param>
        /// <param name="bChanged">true, value was changed in SubDevice</param>
        /// <returns>true if successful</returns>
        internal bool ReadParamAssemblyValue(Management.Model.ParamAssembly oPA, bool bInform = false, bool bChanged = false)
        {
            UInt64 uiD;
            byte[] aucData;
            int iCount, iPos;

            // read values                
            GartarioServiceLibrary.Data.Link oLink = new GartarioServiceLibrary.Data.Link(oPA.oLink);
            // The request uses a new Link built from the assembly's link; this new Link is the one
            // whose uc5ParamID is set in the loop below.
            Telegram oTelRq = new Telegram(FC.ReadParamAssemblyValue, oLink);
            oTelRq = SendTelegram(oTelRq);
            if (oTelRq == null || oTelRq.GetStatus() != ReturnCode.OK)
            {
                return false;
            }
            aucData = oTelRq.GetDataIn();
            if (aucData == null)
            {
                TelegramLog.WriteError(m_strPortName, "ReadParamAssemblyValue no Data\n");
                return false;
            }
            if (aucData.Length < 1)
            {
                TelegramLog.WriteError(m_strPortName, "ReadParamAssemblyValue no Data\n");
                return false;
            }
            iPos = 0;

            // check length known
            iCount = aucData[iPos++];
            // The reply must list exactly as many parameters as the structure read found, so
            // ReadParamAssembly must have filled listParam first.
            if (oPA.listParam.Count != iCount)
            {
                TelegramLog.WriteError(m_strPortName, "ReadParamAssemblyValue wrong Param count\n");
                return false;
            }
            // Each value entry is 1 ID byte plus a 4-byte value. Example: 3 parameters need 1 + 15
            // = 16 bytes.
            if (aucData.Length != 1 + iCount * 5)
            {
                TelegramLog.WriteError(m_strPortName, "ReadParamAssemblyValue wrong Data length\n");
                return false;
            }
            // update
            lock (m_oLockData)
            {
                // Parameters must come back in the same order as listParam; a mismatched ID
                // returns false part-way through, leaving the earlier parameters already updated.
                for (int i = 0; i < iCount; i++)
                {
                    oLink.uc5ParamID = aucData[iPos++];
                    if (oPA.listParam[i].ucParamID != oLink.uc5ParamID)
                    {
                        TelegramLog.WriteError(m_strPortName, "ReadParamAssemblyValue wrong ParamID\n");
                        return false;
                    }
                    uiD = Helper.GetIntFromArray(aucData, iPos);
                    // ValueChanged is called in both branches; the inform branch is taken only
                    // when bInform is set and the value differs from the stored one.
                    if (bInform && oPA.listParam[i].ulValue != uiD)
                    {
                        // information
                        oPA.listParam[i].ValueChanged(uiD, bChanged);
                        // Even then, InformParamChanged is sent only for parameters whose property
                        // is not an actual value, or is internal.
                        if (!oPA.listParam[i].oProperty.bActualValue || oPA.listParam[i].oProperty.bInternal)
                        {
                            m_oInform.InformParamChanged(m_strPortName, oPA.listParam[i]);
                        }
                    }
                    else
                    {
                        // update, no inform
                        oPA.listParam[i].ValueChanged(uiD, bChanged);
                    }
                    // The 4-byte value was read at iPos but iPos is only moved on here, after the
                    // update.
                    iPos += 4;
                }
            }
            return true;
        }

        /// <summary>
        /// Read Datalogger from SubDevice
        /// </summary>
        /// <param name="oSD">SubDevice to read </param>
        /// <returns>True if Datalogger is read</returns>
        internal bool ReadDataLoggerEntry(Management.Model.SubDevice oSD)
        {
            UInt64 ulValue;
            byte[] aucData;
            int iCount, iPos;
            Management.Model.ParamSetEntry oParamSetEntry;
            GartarioServiceLibrary.Data.Link oLink = new GartarioServiceLibrary.Data.Link();
            UInt64[] auiValue;
            int i, iRetry = 0;
            ReturnCode eReturnCode;

            do
            {
                // ulNextEntryNo is cast to uint, so only its low 32 bits are sent as the requested
                // entry number.
                aucData = Helper.GetArrayFromInt((uint)oSD.oDataLogger.ulNextEntryNo);
                Telegram oTelRq = new Telegram(FC.ReadDataLoggerEntry, (UInt16)aucData.Length, aucData);
                oTelRq = SendTelegram(oTelRq);
                if (oTelRq == null)
                {
                    return false;
                }
                eReturnCode = oTelRq.GetStatus();
                // A Datalogger return code skips the requested entry by moving ulNextEntryNo on
                // and still reports success; any other non-Okay status fails.
                if (eReturnCode != ReturnCode.Okay)
                {
                    if (eReturnCode == ReturnCode.Datalogger)
                    {
                        oSD.oDataLogger.ulNextEntryNo += 1;
                        return true;
                    }
                    return false;
                }
                aucData = oTelRq.GetDataIn();
                // An Okay reply without data is asked for again, up to 10 requests in all; if the
                // tenth is still empty, the checks below return false.
                iRetry++;
            } while ((aucData == null || aucData.Length < 1) && iRetry < 10);

            if (aucData == null)
            {
                return false; 
            }
            if (aucData.Length < 1)
            {
                return false;
            }
            iPos = 0;

            // check length known
            iCount = aucData[iPos++];
            // Each logged value is 1 parameter ID byte plus a 4-byte value, and the count must
            // match the number of links configured in the SubDevice's data logger.
            if (aucData.Length != 1 + iCount * 5)
            {
                return false;
            }
            if (oSD.oDataLogger.listLink.Count != iCount)
            {
                return false;
            }
            // update
            auiValue = new UInt64[iCount];
            i = 0;
            // Values are matched to listLink in order, and every ID byte must equal that link's
            // uc5ParamID.
            foreach(GartarioServiceLibrary.Data.Link oL in oSD.oDataLogger.listLink)
            {
                if (oL.uc5ParamID != aucData[iPos++])
                {
                    return false;
                }
                ulValue = Helper.GetIntFromArray(aucData, iPos);
                auiValue[i] = ulValue;
                iPos += 4;
                i++;
                // oLink keeps the group and instance of the last link, and that is the link passed
                // to InformAddDataloggerEntry.
                oLink.uc1GroupSubDeviceID = oL.uc1GroupSubDeviceID;
                oLink.uc2SubDeviceInstance = oL.uc2SubDeviceInstance;
            }
            // The first logged value must equal the requested entry number; otherwise the error is
            // logged and ulNextEntryNo is left unchanged.
            if (auiValue[0] != oSD.oDataLogger.ulNextEntryNo)
            {
                TelegramLog.WriteError(m_strPortName, ReturnCode.Datalogger.ToString() + " ID\n");
                return false;
            }
            oSD.oDataLogger.ulNextEntryNo += 1;
            // The entry is stamped with the local time at which it is read, not a time taken from
            // the device.
            oParamSetEntry = new Management.Model.ParamSetEntry(DateTime.Now, auiValue);

            lock (m_oLockData)
            {
                // The entry is added and reported under m_oLockData, the same lock
                // ReadParamAssemblyValue takes for its updates.
                oSD.AddDataLoggerEntry(oParamSetEntry);
                m_oInform.InformAddDataloggerEntry(m_strPortName, oLink, oParamSetEntry, null);
            }
            return true;
        }
    }
}
