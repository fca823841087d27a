/*
 * Turns each change of the service's model into the payload the clients expect and passes it on,
 * with its port name and link, to the shared static Server.s_oPublisherList. The device and
 * sub-device methods walk the model tree depth first. A single call therefore announces a whole
 * device as a run of messages in which every parent comes before its children, so a client can
 * always hang an item under one it already has. Calls about changes read from the device go to all
 * clients. The methods that take a publisher can replay the same messages to a single client.
 */
using System;
using System.Collections.Generic;
using GartarioServiceLibrary.Data;
using GartarioServiceLibrary.HelperClass;
using GartarioServiceLibrary.Management.Model;

namespace GartarioServiceLibrary.Data
{
    /// <summary>
    /// Turns each change of the model into the Information that the clients expect and hands it
    /// to the PublisherList. A publisher of null means all clients.
    /// </summary>
    internal class Inform
    {
        /// <summary>
        /// Every message except the alive signal funnels through this one call, so the order of Add
        /// calls is the order in which clients receive the messages.
        /// </summary>
        private void Add(InformationTyp oTyp, string strPortName, Link oLink, object oObject, Distribution.Publisher oPublisher)
        {
            Server.s_oPublisherList.AddInformation(oTyp, strPortName, oLink, oObject, oPublisher);
        }

        internal void InformAlive(Distribution.Publisher oPublisher)
        {
            // This call goes straight to the publisher, not through the list, so oPublisher must
            // not be null here.
            oPublisher.AddInformationAlive();
        }

        internal void InformAddPort(string strPortName, Distribution.Publisher oPublisher)
        {
            Add(InformationTyp.AddPort, strPortName, null, null, oPublisher);
        }

        internal void InformRemovePort(string strPortName, Distribution.Publisher oPublisher)
        {
            Add(InformationTyp.RemovePort, strPortName, null, null, oPublisher);
        }

        /// <summary>
        /// The device with its firmware, group sub-devices and all that lies below them
        /// </summary>
        internal void InformAddDevice(string strPortName, Device oDevice, Distribution.Publisher oPublisher = null)
        {
            InfoDevice oInfo = new InfoDevice();
            oInfo.aucDeviceNumber = oDevice.aucDeviceNumber;
            oInfo.aucFC = Array.ConvertAll(oDevice.aoFC, oFC => (byte)oFC);
            // The device itself is sent first, before its firmware and group sub-devices, so that
            // they have a parent on the client.
            Add(InformationTyp.AddDevice, strPortName, null, oInfo, oPublisher);
            if (oDevice.oFirmware != null)
            {
                InformAddFirmware(strPortName, oDevice.oFirmware, oPublisher);
            }
            foreach (GroupSubDevice oGSD in oDevice.listGroupSubDevice)
            {
                InformAddGroupSubDevice(strPortName, oGSD, oPublisher);
            }
        }

        /// <summary>
        /// Removals take no publisher, so they always reach every client. A device removal carries
        /// no link, only the port name.
        /// </summary>
        internal void InformRemoveDevice(string strPortName)
        {
            Add(InformationTyp.RemoveDevice, strPortName, null, null, null);
        }

        internal void InformAddGroupSubDevice(string strPortName, GroupSubDevice oGSD, Distribution.Publisher oPublisher = null)
        {
            InfoGroupSubDevice oInfo = new InfoGroupSubDevice();
            oInfo.ucGroupSubDeviceID = oGSD.ucGroupSubDeviceID;
            oInfo.strGroupSubDeviceName = oGSD.strGroupSubDeviceName;
            // The link of a group sub-device is built from its ID alone.
            Add(InformationTyp.AddGroupSubDevice, strPortName, new Link(oGSD.ucGroupSubDeviceID), oInfo, oPublisher);
            foreach (SubDevice oSD in oGSD.listSubDevice)
            {
                // a sub-device not read yet (no FCs, no device number) is announced once it is read
                // (PortReadCyclic.ReadNewSubDevice), which sends no RemoveSubDevice for it before
                if ((oSD.aoFC.Length > 0) && (oSD.aucDeviceNumber.Length > 0))
                {
                    InformAddSubDevice(strPortName, oSD, oPublisher);
                }
            }
        }

        internal void InformRemoveGroupSubDevice(string strPortName, Link oLink, Distribution.Publisher oPublisher = null)
        {
            Add(InformationTyp.RemoveGroupSubDevice, strPortName, oLink, null, oPublisher);
        }

        /// <summary>
        /// The sub-device with its assemblies, parameters, data logger and actual values
        /// </summary>
        internal void InformAddSubDevice(string strPortName, SubDevice oSD, Distribution.Publisher oPublisher = null)
        {
            InfoSubDevice oInfo = new InfoSubDevice();
            oInfo.ucInstance = oSD.ucInstance;
            oInfo.aucDeviceNumber = oSD.aucDeviceNumber;
            oInfo.aucFC = Array.ConvertAll(oSD.aoFC, oFC => (byte)oFC);
            oInfo.strInstanceName = oSD.strInstanceName;
            oInfo.strConnectionName = oSD.strConnectionName;
            // The sub-device goes out before its assemblies, and each level comes before the level
            // below it: group assembly, then assembly, then parameter.
            Add(InformationTyp.AddSubDevice, strPortName, oSD.oLink, oInfo, oPublisher);
            foreach (GroupParamAssembly oGPA in oSD.listGroupParamAssembly)
            {
                InfoGroupParamAssembly oInfoGPA = new InfoGroupParamAssembly();
                oInfoGPA.ucGroupParamAssemblyID = oGPA.ucGroupParamAssemblyID;
                oInfoGPA.strGroupParamAssemblyName = oGPA.strGroupParamAssemblyName;
                // The group assembly message carries the sub-device's link, because the group has
                // no place on the client until this message arrives.
                Add(InformationTyp.AddGroupParamAssembly, strPortName, oSD.oLink, oInfoGPA, oPublisher);
                foreach (ParamAssembly oPA in oGPA.listParamAssembly)
                {
                    InfoParamAssembly oInfoPA = new InfoParamAssembly();
                    oInfoPA.ucInstance = oPA.ucInstance;
                    oInfoPA.strInstanceName = oPA.strInstanceName;
                    // Each assembly carries the link of its group assembly. Parameters carry their
                    // own links in InformAddParam.
                    Add(InformationTyp.AddParamAssembly, strPortName, oGPA.oLink, oInfoPA, oPublisher);
                    foreach (Param oParam in oPA.listParam)
                    {
                        InformAddParam(strPortName, oParam, oPublisher);
                    }
                }
            }
            // The data logger is announced only if the object exists and its bExist flag is set.
            // Its payload is the list of links it records.
            if (oSD.oDataLogger != null && oSD.oDataLogger.bExist)
            {
                Add(InformationTyp.AddDatalogger, strPortName, oSD.oLink, GetParamLinkList(oSD.oDataLogger.listLink), oPublisher);
            }
            if (oSD.oActualValues != null)
            {
                InformAddActualValues(strPortName, oSD.oLink, oSD.oActualValues, oPublisher);
            }
        }

        internal void InformRemoveSubDevice(string strPortName, Link oLink)
        {
            Add(InformationTyp.RemoveSubDevice, strPortName, oLink, null, null);
        }

        internal void InformAddParam(string strPortName, Param oParam, Distribution.Publisher oPublisher = null)
        {
            InfoParam oInfo = new InfoParam();
            oInfo.ucParamID = oParam.ucParamID;
            oInfo.ulProperty = oParam.oProperty.ulProperty;
            oInfo.ulDefault = oParam.ulDefault;
            oInfo.ulMin = oParam.ulMin;
            oInfo.ulMax = oParam.ulMax;
            oInfo.ulValue = oParam.ulValue;
            oInfo.strSymbol = oParam.strSymbol;
            oInfo.bChanged = oParam.bChanged;
            Add(InformationTyp.AddParam, strPortName, oParam.oLink, oInfo, oPublisher);
        }

        internal void InformParamChanged(string strPortName, Param oParam)
        {
            InfoParamValue oInfo = new InfoParamValue();
            oInfo.ulValue = oParam.ulValue;
            oInfo.bChanged = oParam.bChanged;
            // The time stamp is taken when the message is built, not when the device was read.
            oInfo.oDateTime = DateTime.Now;
            Add(InformationTyp.ParamChanged, strPortName, oParam.oLink, oInfo, null);
        }

        internal void InformSendFunction(string strPortName, Link oLink, FC oFC)
        {
            InfoSendFunction oInfo = new InfoSendFunction();
            oInfo.ucFC = (byte)oFC;
            Add(InformationTyp.SendFunction, strPortName, oLink, oInfo, null);
        }

        internal void InformAddActualValues(string strPortName, Link oLink, ActualValues oAV, Distribution.Publisher oPublisher = null)
        {
            Add(InformationTyp.AddActualValues, strPortName, oLink, GetParamLinkList(oAV.listLink), oPublisher);
        }

        internal void InformAddActualValuesEntry(string strPortName, Link oLink, ParamSetEntry oEntry)
        {
            // Actual value entries always go to all clients. Data logger entries can be aimed at
            // one publisher.
            Add(InformationTyp.AddActualValuesEntry, strPortName, oLink, GetParamValueList(oEntry), null);
        }

        internal void InformAddDataloggerEntry(string strPortName, Link oLink, ParamSetEntry oEntry, Distribution.Publisher oPublisher)
        {
            Add(InformationTyp.AddDataloggerEntry, strPortName, oLink, GetParamValueList(oEntry), oPublisher);
        }

        internal void InformClearDataloggerEntrys(string strPortName, Link oLink)
        {
            // the client removes the entries of the sub-device the link names; no payload is needed
            Add(InformationTyp.ClearDataloggerEntrys, strPortName, oLink, new InfoParamValueList(), null);
        }

        internal void InformSubDeviceRefresh(string strPortName, Link oLink)
        {
            Add(InformationTyp.SubDeviceRefresh, strPortName, oLink, null, null);
        }

        internal void InformSubDeviceClearChanged(string strPortName, Link oLink, Distribution.Publisher oPublisher = null)
        {
            Add(InformationTyp.SubDeviceClearChanged, strPortName, oLink, null, oPublisher);
        }

        internal void InformDeviceRefresh(string strPortName, Distribution.Publisher oPublisher = null)
        {
            Add(InformationTyp.DeviceRefresh, strPortName, null, null, oPublisher);
        }

        internal void InformDeviceUpToDate(string strPortName)
        {
            Add(InformationTyp.DeviceUpToDate, strPortName, null, null, null);
        }

        /// <summary>
        /// Firmware data as strings: id, ID block adr/len, boot block adr/len, program block adr/len,
        /// state, date and bootloader date
        /// </summary>
        internal void InformAddFirmware(string strPortName, Firmware oFirmware, Distribution.Publisher oPublisher = null)
        {
            InfoOther oInfo = new InfoOther();
            oInfo.m_unInfoOtherTyp = (uint)InfoOtherTyp.AddFirmware;
            // The client reads these strings by position, so the order here is part of the
            // protocol. Adding or moving a field shifts every later index.
            oInfo.astrData = new string[] {
                oFirmware.unFirmwareID.ToString(),
                oFirmware.ulIDBlockAdr.ToString(), oFirmware.unIDBlockLength.ToString(),
                oFirmware.ulBootBlockAdr.ToString(), oFirmware.unBootBlockLength.ToString(),
                oFirmware.ulProgramBlockAdr.ToString(), oFirmware.unProgramBlockLength.ToString(),
                ((uint)oFirmware.oFirmwareState).ToString(),
                Helper.DateTimeToString(oFirmware.oDateTime),
                Helper.DateTimeToString(oFirmware.oDateTimeBL) };
            Add(InformationTyp.SendOtherInfos, strPortName, null, oInfo, oPublisher);
        }

        internal void InformUpdateFirmware(string strPortName, ReturnCode oRC, byte ucPercent, Distribution.Publisher oPublisher = null)
        {
            InfoOther oInfo = new InfoOther();
            oInfo.m_unInfoOtherTyp = (uint)InfoOtherTyp.UpdateFirmware;
            oInfo.m_unReturnCode = (uint)oRC;
            // The percentage travels as a single byte, and the return code travels in
            // m_unReturnCode.
            oInfo.aucData = new byte[] { ucPercent };
            Add(InformationTyp.SendOtherInfos, strPortName, null, oInfo, oPublisher);
        }

        private static InfoParamLinkList GetParamLinkList(List<Link> listLink)
        {
            InfoParamLinkList oInfo = new InfoParamLinkList();
            // Each link becomes its byte array. For example, a list of two links gives a
            // byte[2][]; an empty list gives an empty outer array.
            oInfo.aucValue = listLink.ConvertAll(oLink => oLink.GetArray()).ToArray();
            return oInfo;
        }

        private static InfoParamValueList GetParamValueList(ParamSetEntry oEntry)
        {
            InfoParamValueList oInfo = new InfoParamValueList();
            oInfo.aulValue = oEntry.aulValue;
            oInfo.oDateTime = oEntry.oDateTime;
            return oInfo;
        }
    }
}
