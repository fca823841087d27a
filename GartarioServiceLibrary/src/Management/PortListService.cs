/*
 * Forwards each per-port request to the open PortService whose name matches, after checking the
 * link or data arguments, and returns Unknown_Port when no such port is in the open-port list.
 * Argument checks run before the port lookup, so a bad link or buffer is reported even for an
 * unknown port. The lookup reads m_oOpenPortList under m_oLock, both inherited from the base
 * class. The virtual region maps a sub-device group ID, device number and version to an executable
 * in the Resources folder beside this assembly, checks that the file can be opened, and then
 * passes the port name and path to CheckVirtualIsOpen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using GartarioServiceLibrary.Data;
using GartarioServiceLibrary.HelperClass;
using GartarioServiceLibrary.Service;
using GartarioServiceLibrary.Service.WCF;

namespace GartarioServiceLibrary.Management
{
    class PortListService : PortListEthernet
    {
        /// <summary>
        /// Static table shared by all instances, filled once by the static constructor and
        /// afterwards only read by VirtualGetProcessName.
        /// </summary>
        static List<StVirtualDevice> s_oListVirtualDevice;
        /// <summary>
        /// One row of the virtual-device table: a group sub-device ID, the base file name of its
        /// executable and the device numbers the row covers.
        /// </summary>
        struct StVirtualDevice
        {
            public byte uc1GroupSubDeviceID;
            public string strFileName;
            /// <summary>
            /// Device numbers this row matches; an entry of 255 matches any device number.
            /// </summary>
            public byte[] aucDevice;


            public StVirtualDevice(byte uc1GroupSubDeviceID, string strFileName, byte[] aucDevice)
            {
                this.uc1GroupSubDeviceID = uc1GroupSubDeviceID;
                this.strFileName = strFileName;
                this.aucDevice = aucDevice;

            }
        }

        /// <summary>
        /// Several rows may share a group ID, as the two rows for ID 1 do, and are then told apart
        /// by device number: device 3 picks Virtual_L1a and device 6 picks Virtual_L1b. The rows
        /// for IDs 2, 101 and 201 hold 255, so they match every device.
        /// </summary>
        static PortListService()
        {
            s_oListVirtualDevice = new List<StVirtualDevice>();
            s_oListVirtualDevice.Add(new StVirtualDevice(1, "Virtual_L1a", new byte[] { 2, 3 }));
            s_oListVirtualDevice.Add(new StVirtualDevice(1, "Virtual_L1b", new byte[] { 4, 5, 6, 7, 8 }));
            s_oListVirtualDevice.Add(new StVirtualDevice(2, "Virtual_L2", new byte[] { 255 }));
            s_oListVirtualDevice.Add(new StVirtualDevice(101, "Virtual_L101", new byte[] { 255 }));
            s_oListVirtualDevice.Add(new StVirtualDevice(201, "Virtual_L201", new byte[] { 255 }));
        }

        /// <summary>
        /// Unlike the other forwarding methods, no link check runs here; the result comes straight
        /// from the port, or is Unknown_Port when no port matches.
        /// </summary>
        public ReturnCode ChangeAddress(string strPortName, Link oLink, byte ucNewAddress)
        {
            ReturnCode eRC = ReturnCode.Unknown_Port;
            PortService oPortService = GetPort(strPortName);
            if (oPortService != null)
            {
                eRC = oPortService.ChangeAddress(oLink, ucNewAddress);
            }
            return eRC;
        }

        public ReturnReadParam ReadParam(string strPortName, Link oLink)
        {
            ReturnReadParam oReturnReadParam = new ReturnReadParam();
            // Unknown_Port is returned when the port is not open, InformationLinkInvalid for an invalid
            // link.
            oReturnReadParam.m_unRC = (uint)ReturnCode.Unknown_Port;

            // Every one of the five link fields must hold a concrete value; a null link or 255 in
            // any field is rejected before the port is looked up.
            if (oLink == null || oLink.uc1GroupSubDeviceID == 255 || oLink.uc2SubDeviceInstance == 255 || oLink.uc3GroupParamAssemblyID == 255 || oLink.uc4ParamAssemblyInstance == 255 || oLink.uc5ParamID == 255)  // all invalid information are not allowed
            {
                oReturnReadParam.m_unRC = (uint)ReturnCode.InformationLinkInvalid;
                return oReturnReadParam;
            }

            PortService oPortService = GetPort(strPortName);
            if (oPortService != null)
            {
                oReturnReadParam = oPortService.ReadParam(oLink);
            }
            return oReturnReadParam;
        }

        public ReturnReadParamAssembly ReadParamAssembly(string strPortName, Link oLink)
        {
            ReturnReadParamAssembly oReturnReadParamAssembly = new ReturnReadParamAssembly();
            oReturnReadParamAssembly.m_unRC = (uint)ReturnCode.Unknown_Port;

            // An assembly read needs the first four fields concrete and uc5ParamID equal to 255,
            // the reverse of the single-parameter rule, so a link naming one parameter is rejected
            // here.
            if (oLink == null || oLink.uc1GroupSubDeviceID == 255 || oLink.uc2SubDeviceInstance == 255 || oLink.uc3GroupParamAssemblyID == 255 || oLink.uc4ParamAssemblyInstance == 255 || oLink.uc5ParamID != 255)  // all invalid information are not allowed
            {
                oReturnReadParamAssembly.m_unRC = (uint)ReturnCode.InformationLinkInvalid;
                return oReturnReadParamAssembly;
            }

            PortService oPortService = GetPort(strPortName);
            if (oPortService != null)
            {
                oReturnReadParamAssembly = oPortService.ReadParamAssembly(oLink);
            }
            return oReturnReadParamAssembly;
        }

        public ReturnCode WriteParam(string strPortName, Link oLink, ulong ulValue)
        {
            ReturnCode eRC = ReturnCode.Unknown_Port;
            // Same rule as ReadParam: a write must name one concrete parameter, so 255 in any of
            // the five fields is rejected.
            if (oLink == null || oLink.uc1GroupSubDeviceID == 255 || oLink.uc2SubDeviceInstance == 255 || oLink.uc3GroupParamAssemblyID == 255 || oLink.uc4ParamAssemblyInstance == 255 || oLink.uc5ParamID == 255)  // all invalid information are not allowed
            {
                return ReturnCode.InformationLinkInvalid;
            }

            PortService oPortService = GetPort(strPortName);
            if (oPortService != null)
            {
                eRC = oPortService.WriteParam(oLink, ulValue);
            }
            return eRC;
        }

        public ReturnCode SendFunctionCode(string strPortName, Link oLink, FC ucFC)
        {
            ReturnCode eRC = ReturnCode.Unknown_Port;
            if (oLink == null)
            {
                return ReturnCode.InformationLinkInvalid;
            }

            // Function codes are grouped by the kind of link they accept; any code not listed
            // returns ReturnCode.FC without touching the port.
            switch (ucFC)
            {
                case FC.SAVE_CUSTOMER:
                case FC.QUIT:
                case FC.RESET:
                case FC.REGULATOR_OFF:
                case FC.REGULATOR_ON:
                case FC.DELETE_OPERATING_HOUR:
                case FC.DELETE_ENERGIE_COUNTER:
                case FC.SAVE_FACTORY:
                case FC.DELETE_DL:
                case FC.START_BOOTLOADER:
                case FC.START_HW_TEST:
                    // These codes act on a whole sub device, so the assembly, instance and
                    // parameter fields must all be 255, while the group and sub-device instance
                    // may hold any value.
                    if (oLink.uc3GroupParamAssemblyID != 255 || oLink.uc4ParamAssemblyInstance != 255 || oLink.uc5ParamID != 255)  // only commando to complete list is valid
                    {
                        return ReturnCode.InformationLinkInvalid;
                    }
                    break;
                // The load codes pass with any link, so the scope they act on is decided by the
                // port.
                case FC.LOAD_CUSTOMER:
                case FC.LOAD_FACTORY:
                case FC.LOAD_DEFAULT:
                    break;
                default:
                    return ReturnCode.FC;
            }

            PortService oPortService = GetPort(strPortName);
            if (oPortService != null)
            {
                eRC = oPortService.SendFunctionCode(oLink, ucFC);
            }
            return eRC;
        }

        public ReturnCode SendCommandSequence(string strPortName, byte[] aucCS)
        {
            ReturnCode eRC = ReturnCode.Unknown_Port;
            // Only null is checked here; an empty array is passed on to the port as it is.
            if (aucCS == null)
            {
                return ReturnCode.InformationDataInvalid;
            }

            PortService oPortService = GetPort(strPortName);
            if (oPortService != null)
            {
                eRC = oPortService.SendCommandSequence(aucCS);
            }
            return eRC;
        }

        public ReturnCode UpdateFirmware(string strPortName, FileUpdate oFileUpdate)
        {
            ReturnCode eRC = ReturnCode.Unknown_Port;
            PortService oPortService = GetPort(strPortName);
            if (oPortService != null)
            {
                eRC = oPortService.Update(oFileUpdate);
            }
            return eRC;
        }

        public ReturnCode UpdateFirmwareRestart(string strPortName, FileUpdate oFileUpdate)
        {
            ReturnCode eRC = ReturnCode.Unknown_Port;
            PortService oPortService = GetPort(strPortName);
            if (oPortService != null)
            {
                eRC = oPortService.UpdateRestart(oFileUpdate);
            }
            return eRC;
        }

        public ReturnCode ChangeFwIds(string strPortName, byte[] aucData)
        {
            ReturnCode eRC = ReturnCode.Unknown_Port;
            if (aucData == null)
            {
                return ReturnCode.Data;
            }
            // The data must be 1 to 128 bytes in whole 4-byte units: 8 or 128 bytes pass, 6 fails
            // the modulo test and 132 exceeds the limit, so at most 32 units are sent.
            if (aucData.Length == 0 || aucData.Length > 128 || aucData.Length % 4 != 0)
            {
                return ReturnCode.DataLength;
            }

            PortService oPortService = GetPort(strPortName);
            if (oPortService != null)
            {
                eRC = oPortService.ChangeFwIds(strPortName, aucData);
            }
            return eRC;
        }

        public ReturnCode StartBootloader(string strPortName)
        {
            ReturnCode eRC = ReturnCode.Unknown_Port;
            PortService oPortService = GetPort(strPortName);
            if (oPortService != null)
            {
                eRC = oPortService.DoStartBootloader(strPortName);
            }
            return eRC;
        }

        // search in port and return it. If there is no port return null 
        private PortService GetPort(string strPortName)
        {
            PortService oPortService;
            // Find returns null when no open port has a name equal to strPortName, and every
            // caller turns that into Unknown_Port; string.Equals compares case sensitively.
            lock (m_oLock)
            {
                oPortService = m_oOpenPortList.Find(delegate(PortService n)
                {
                    return n.m_strPortName.Equals(strPortName);
                });
            }
            return oPortService;
        }
        #region Virtual

        /// <summary>
        /// Scans every table row and every device entry without stopping at the first hit, so the
        /// last matching row wins; an empty string is returned when nothing matches.
        /// </summary>
        private string VirtualGetProcessName(string strPortName, byte ucFirstSubDevice, byte ucDevice, byte ucVersion)
        {
            string strPath = "";
            foreach (StVirtualDevice oVirtualDevice in s_oListVirtualDevice)
            {
                if (oVirtualDevice.uc1GroupSubDeviceID == ucFirstSubDevice)
                {
                    foreach (byte ucListDevice in oVirtualDevice.aucDevice)
                    {
                        if (ucListDevice == ucDevice || ucListDevice == 255)
                        {
                            // The folder is that of the executing assembly, taken from its
                            // CodeBase URI converted to a local path.
                            strPath = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
                            // Versions 0 and 1 use the plain name, and higher versions add a
                            // suffix: group 1, device 5, version 3 gives
                            // Resources\Virtual_L1bv3.exe, while version 1 gives
                            // Resources\Virtual_L1b.exe.
                            if (ucVersion <= 1)
                            {
                                strPath += "\\Resources\\" + oVirtualDevice.strFileName + ".exe";
                            }
                            else
                            {
                                strPath += "\\Resources\\" + oVirtualDevice.strFileName + "v" + ucVersion + ".exe";
                            }
                        }
                    }
                }
            }
            return strPath;
        }

        /// <summary>
        /// Returns Unknown_Device when no table row matches, FileCanSwitchToVirtual when the
        /// resolved file opens for reading, and ERROR, after logging, when opening throws, for
        /// example because the file is missing.
        /// </summary>
        public ReturnCode VirtualCanOpen(string strPortName, byte ucFirstSubDevice, byte ucDevice, byte ucVersion)
        {
            ReturnCode eRC = ReturnCode.Unknown_Device;
            try
            {
                string strFileName = VirtualGetProcessName(strPortName, ucFirstSubDevice, ucDevice, ucVersion);
                if (!strFileName.Equals(""))
                {
                    Helper.WriteStringToLogFile("__VirtualCanOpen File name: " + strFileName);
                    // The file is opened and closed at once, only to prove it exists and can be
                    // read.
                    File.OpenRead(strFileName).Close();
                    eRC = ReturnCode.FileCanSwitchToVirtual;
                }
            }
            catch (Exception oExeption)
            {
                Helper.WriteStringToLogFile("__VirtualCanOpen exception: " + oExeption.Message);
                eRC = ReturnCode.ERROR;
            }
            return eRC;
        }

        /// <summary>
        /// The result starts as ComPort_IsOpen and is returned unchanged when a port of that name
        /// is already open. Otherwise the result of VirtualCanOpen is returned, replaced by OK once
        /// the resolved path has been passed to CheckVirtualIsOpen.
        /// </summary>
        public ReturnCode VirtualOpen(string strPortName, byte ucFirstSubDevice, byte ucDevice, byte ucVersion)
        {
            ReturnCode eRC = ReturnCode.ComPort_IsOpen;
            PortService oPortService = GetPort(strPortName);
            if (oPortService == null)
            {
                eRC = VirtualCanOpen(strPortName, ucFirstSubDevice, ucDevice, ucVersion);
                if (eRC == ReturnCode.FileCanSwitchToVirtual)
                {
                    string strApp = VirtualGetProcessName(strPortName, ucFirstSubDevice, ucDevice, ucVersion);
                    CheckVirtualIsOpen(strPortName, ucFirstSubDevice, strApp);
                    oPortService = GetPort(strPortName);
                    eRC = ReturnCode.OK;
                }
            }

            return eRC;
        }
        /// <summary>
        /// Closes through PortMustClose only when the port is currently in the open list; otherwise
        /// returns Unknown_Port.
        /// </summary>
        public ReturnCode VirtualClose(string strPortName)
        {
            ReturnCode eRC = ReturnCode.Unknown_Port;
            PortService oPortService = GetPort(strPortName);
            if (oPortService != null)
            {
                PortMustClose(strPortName);
                eRC = ReturnCode.OK;
            }

            return eRC;
        }
        #endregion
    }
}
