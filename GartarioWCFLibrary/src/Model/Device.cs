using System;
using System.Collections.Generic;
using System.Linq;

using GartarioWCFLibrary.GartarioServiceReference;
using GartarioWCFLibrary.HelperClass;
using System.Threading;

namespace GartarioWCFLibrary.Model
{
    /// <summary>
    /// A device that has been parstet by the InfoParser.
    /// This class makes everything transactable.
    /// </summary>
    [Serializable]
    public class Device
    {
        #region Variables

        /// <summary>
        /// array of single numbers that identifies that device wrapper.
        /// Eg. SL30 1AL is identified as {0,3,0,1}
        /// </summary>
        private byte[] m_aucDeviceNumber; // array of single numbers that identifies that device wrapper. Eg. SL30 1AL is identified as {0,3,0,1}

        /// <summary>
        /// Array of propertys that can be requested by the wrapper instead
        /// of the link, but are not part of the wrappers link.
        /// </summary>
        private FC[] m_aoFC; // Array of propertys that can be requested by the wrapper instead of the link, but are not part of the wrappers link.

        /// <summary>
        /// List of groups consisting of subdevices.
        /// Usually used is only the 1st group in that list.
        /// The Gartario-B has a group for the ammeter 1 and a second for ammeter 2.
        /// </summary>
        private List<GroupSubDevice> m_listGroupSubDevice; // List of groups consisting of subdevices. Usually used is only the 1st group in that list.
                                                           // The Gartario-B has a group for the ammeter 1 and a second for ammeter 2.

        /// <summary>
        /// Location that contains instances of this device.
        /// </summary>
        [NonSerialized]
        private Location m_oParentL;	// Location that contains instances of this device.

        /// <summary>
        /// To be populated by presenter. Contains all info about links to this device.
        /// </summary>
        [NonSerialized]
        private LinkReference m_oLinkReference;	// To be populated by presenter.

        /// <summary>
        /// Is true while device is working on set() and get()
        /// </summary>
        public bool bDeviceUpToDate;	// Is true while device is working on set() and get()

        /// <summary>
        /// Firmware object to be used by update
        /// </summary>
        [NonSerialized]
        private Firmware m_oFirmware = new Firmware(); // Firmware object to be used by update
        #endregion // Variables

        #region Propertys
        /// <summary>
        /// Array of single numbers that identifies that device wrapper
        /// </summary>
        public byte[] aucDeviceNumber
        {
            // Returns a copy so callers cannot alter the stored identifier; InitAll guarantees the
            // field is never null, only empty.
            get { return (byte[])m_aucDeviceNumber.Clone(); }
        }

        /// <summary>
        /// Array of propertys that can be requested by the wrapper instead
        /// of the link, but are not part of the wrappers link.
        /// </summary>
        public FC[] aoFC
        {
            // Returns a copy of the array; after InitAll this is an empty array, never null, when
            // the parser sent no FC data.
            get { return (FC[])m_aoFC.Clone(); }
        }

        /// <summary>
        /// List of groups consisting of subdevices.
        /// Usually used is only the 1st group in that list.
        /// The Gartario-B has a group for the ammeter 1 and a second for ammeter 2.
        /// </summary>
        public List<GroupSubDevice> listGroupSubDevice
        {
            get
            {
                // A snapshot copy is handed out so callers can enumerate without holding the lock
                // while other threads add or remove groups.
                List<GroupSubDevice> listReturn = new List<GroupSubDevice>();
                // The list object itself is the lock for every access to the groups; any new
                // access must lock it too.
                lock (m_listGroupSubDevice)
                {
                    foreach (GroupSubDevice oGroupSubDevice in m_listGroupSubDevice)
                    {
                        listReturn.Add(oGroupSubDevice);
                    }
                }
                return listReturn;
            }
        }

        /// <summary>
        /// String for assigning devices.
        /// Points to the last string of the location this device was found.
        /// </summary>
        public string strLocation
        {
            // Throws if the device was built with a null location; this property does not check
            // for that.
            get { return m_oParentL.strLocation; }
        }

        /// <summary>
        /// Parent object
        /// </summary>
        public Location oParentL
        {
            get { return m_oParentL; }
        }

        /// <summary>
        /// Short cut to group 0.
        /// Contains always one subdevice.
        /// </summary>
        public GroupSubDevice oFirstGroupSubDevice
        {
            get 
            {
                // Group 0 is the first entry because AddGroupSubDevice keeps the earliest entry at
                // the front of the list.
                lock (m_listGroupSubDevice)
                {
                    if (m_listGroupSubDevice.Count >= 1)
                    {
                        return m_listGroupSubDevice[0];
                    }
                }
                // Null while no group has been added yet, for example right after construction.
                return null; 
            }
        }

        /// <summary>
        /// Short cut to firt subdevice, is available in all devices so far
        /// </summary>
        public SubDevice oFirstSubDevice
        {
            get
            {
                // Works on the snapshot from listSubDevice, so a concurrent removal cannot
                // invalidate the index used below.
                GroupSubDevice oGroupSubDevice = oFirstGroupSubDevice;
                if (oGroupSubDevice != null)
                {
                    List<SubDevice> listSubDevice = oGroupSubDevice.listSubDevice;
                    if (listSubDevice.Count >= 1)
                    {
                        return listSubDevice[0];
                    }
                }
                // Null if there is no group or the first group has no subdevice; callers must
                // check for this.
                return null;
            }
        }

        /// <summary>
        /// Frimware object of this device
        /// </summary>
        public Firmware oFirmware
        {
            get { return m_oFirmware; }
        }
        #endregion // Propertys

        #region Functions
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="oInfo">Retrieved data</param>
        /// <param name="oParentL">Containing location</param>
        public Device(InfoDevice oInfo, Location oParentL)
        {
            // All field setup is in InitAll so the same code can refill an existing instance.
            InitAll(oInfo, oParentL);
        }

        /// <summary>
        /// Init the list with informations of the infoparser.
        /// Called within device constructor.
        /// </summary>
        /// <param name="oInfo">Retrieved data</param>
        /// <param name="oParentL">Containing location</param>
        public void InitAll(InfoDevice oInfo, Location oParentL)
        {
            // A missing number becomes an empty array, so the properties can always clone without
            // a null check.
            if (oInfo.aucDeviceNumber == null)
            {
                m_aucDeviceNumber = new byte[0];
            }
            else
            {
                // Copied so later changes to the parser's array do not reach this device.
                m_aucDeviceNumber = (byte[])oInfo.aucDeviceNumber.Clone();
            }
            if (oInfo.aucFC == null)
            {
                m_aoFC = new FC[0];
            }
            else
            {
                // Same copying rule as for the device number; null becomes an empty array.
                m_aoFC = (FC[])oInfo.aucFC.Clone();
            }
            // Groups are always reset here, so calling InitAll again drops every group added
            // before.
            m_listGroupSubDevice = new List<GroupSubDevice>();
            m_oParentL = oParentL;
        }

        // ----------------------------------------------------------------------
        // find
        // ----------------------------------------------------------------------

        /// <summary>
        /// Return the group whose number was given in the link
        /// </summary>
        /// <param name="oLink">link outline</param>
        /// <returns>object found or null</returns>
        public GroupSubDevice GetGroupSubDevice(Link oLink)
        {
            GroupSubDevice oReturn;
            lock (m_listGroupSubDevice)
            {
                // Matches on group ID only; the other parts of the link are ignored at this level.
                oReturn = m_listGroupSubDevice.Find(x => x.ucGroupSubDeviceID == oLink.uc1GroupSubDeviceID);
            }
            return oReturn;
        }

        /// <summary>
        /// Search subdevice from its link
        /// </summary>
        /// <param name="oLink">link to find object</param>
        /// <returns>object found or null</returns>
        public SubDevice GetSubDevice(Link oLink)
        {
            // Each Get* method walks one level down the link and returns null as soon as a level
            // is missing.
            GroupSubDevice oGroupSubDevice = GetGroupSubDevice(oLink);
            if (oGroupSubDevice == null) { return null; }
            return oGroupSubDevice.GetSubDevice(oLink);
        }

        /// <summary>
        /// Search groupparamassembly from its link
        /// </summary>
        /// <param name="oLink">link to find object</param>
        /// <returns>object found or null</returns>
        public GroupParamAssembly GetGroupParamAssembly(Link oLink)
        {
            SubDevice oSubDevice = GetSubDevice(oLink);
            if (oSubDevice == null) { return null; }
            return oSubDevice.GetGroupParamAssembly(oLink);
        }

        /// <summary>
        /// Search paramassemlby from its link
        /// </summary>
        /// <param name="oLink">link to find object</param>
        /// <returns>object found or null</returns>
        public ParamAssembly GetParamAssembly(Link oLink)
        {
            GroupParamAssembly oGroupParamAssembly = GetGroupParamAssembly(oLink);
            if (oGroupParamAssembly == null) { return null; }
            return oGroupParamAssembly.GetParamAssembly(oLink);
        }
        
        /// <summary>
        /// Search param from its link
        /// </summary>
        /// <param name="oLink">link to find object</param>
        /// <returns>object found or null</returns>
        public Param GetParam(Link oLink)
        {
            ParamAssembly oParamAssembly = GetParamAssembly(oLink);
            if (oParamAssembly == null) { return null; }
            return oParamAssembly.GetParam(oLink);
        }

        public object GetObject(Link oLink)
        {
            // Dispatches on the type name that the link reports for itself; an unknown name gives
            // null, not an exception.
            switch (oLink.GetLinkType().Name)
            {
                case "Device":
                    return this;
                case "GroupSubDevice":
                    return GetGroupSubDevice(oLink);
                case "SubDevice":
                    return GetSubDevice(oLink);
                case "GroupParamAssembly":
                    return GetGroupParamAssembly(oLink);
                case "ParamAssembly":
                    return GetParamAssembly(oLink);
                case "Param":
                    return GetParam(oLink);
                default:
                    return null;
            }
        }

        // ----------------------------------------------------------------------
        // other
        // ----------------------------------------------------------------------

        /// <summary>
        /// Get the name of this device as presented by the presenter
        /// </summary>
        /// <returns></returns>
        public string GetDeviceName() 
        {
            string strReturn = "";
            GroupSubDevice oGroudSubDevice = oFirstGroupSubDevice;
            // The name is read from the first subdevice only; devices with several groups use
            // group 0 for this.
            SubDevice oSubDevice = oFirstSubDevice; // SD = Gartario

            {   // local definition - start
                string strPrefix = "";
                string strDeviceName = "";
                
                

                // With no subdevice the result stays an empty string.
                if (oSubDevice != null)
                {
                    // Connection name, if any
                    if (oSubDevice.strConnectionName != null
                     && oSubDevice.strConnectionName != "")
                    {
                        // A trailing space separates the connection name from the device name read
                        // below.
                        strPrefix = oSubDevice.strConnectionName + " ";
                    }

                    
                    // Reads a parameter through a link built from the subdevice's own link and a
                    // fixed address string.
                    Param oParam = GetParam(new Link(oSubDevice.oLink, "x_x_0_0_19"));
                    if (oParam != null)
                    {
                        strDeviceName = oParam.ValueToStringConverter(true);
                    }

                    

                    strReturn = strPrefix + strDeviceName;

                    // in case we did not find any information about the name of the device
                    if (strReturn == "")
                    {
                        String strGroupName = ""; // the group name is used for the instance -NA-
                        if (oGroudSubDevice != null) 
                        { 
                            strGroupName = oGroudSubDevice.strGroupSubDeviceName; 
                        }
                        strReturn = strGroupName + "-" + oSubDevice.strInstanceName;
                    }
                }
            }   // local definition - end
            return strReturn;
        }	// GetDeviceName

        // ----------------------------------------------------------------------
        // add, remove
        // ----------------------------------------------------------------------

        /// <summary>
        /// Create a new subdevice group with data from the InfoParser
        /// </summary>
        /// <param name="oInfo">informatin for new object</param>
        internal void AddGroupSubDevice(InfoGroupSubDevice oInfo)
        {
            // Checking and inserting under one lock stops two threads from both adding the same
            // group ID.
            lock (m_listGroupSubDevice)
            {
                // Allways try first to find the subdevice to prevent doubling
                if (m_listGroupSubDevice.Find(x => x.ucGroupSubDeviceID == oInfo.ucGroupSubDeviceID) == null)
                {
                    if (m_listGroupSubDevice.Count == 0)
                    {
                        m_listGroupSubDevice.Add(new GroupSubDevice(oInfo, this));
                    }
                    else
                    {
                        // sort (not using ListSort because simpler sorting)
                        int nCount = 0;
                        // Search matching GroupSubDevice
                        foreach (GroupSubDevice oGroupSubDevice in m_listGroupSubDevice)
                        {
                            // The first entry is never compared, so a new group is always placed
                            // after it and index 0 keeps its group. Example: IDs [0, 2, 5] plus 3
                            // gives [0, 2, 3, 5].
                            if (nCount > 0
                             && oGroupSubDevice.oLink.uc1GroupSubDeviceID > oInfo.ucGroupSubDeviceID)
                            {
                                break;
                            }
                            nCount++;
                        }
                        // If no later ID is larger, nCount equals Count and Insert appends at the
                        // end.
                        m_listGroupSubDevice.Insert(nCount, new GroupSubDevice(oInfo, this));
                    }
                }
            }
        }

        /// <summary>
        /// Search the subdevice and remove it from the list
        /// </summary>
        /// <param name="oLink">link of the object to be removed</param>
        internal void RemoveGroupSubDevice(Link oLink)
        {
            lock (m_listGroupSubDevice)
            {
                // Removes at most one entry; an unknown ID is silently ignored.
                GroupSubDevice oGroupSubDevice = m_listGroupSubDevice.Find(x => x.ucGroupSubDeviceID == oLink.uc1GroupSubDeviceID);
                if (oGroupSubDevice != null)
                {
                    m_listGroupSubDevice.Remove(oGroupSubDevice);
                }
            }
        }

        /// <summary>
        /// Call LinkReference constructor for own object.
        /// </summary>
        internal void GenerateLinkReference()
        {
            // Must be called before GetLinkReference, which otherwise returns null.
            m_oLinkReference = new LinkReference(this); // create my link reference
        }

        /// <summary>
        /// Call GetLinkReference for the requested property
        /// </summary>
        /// <param name="oPropertyUnit"></param>
        /// <returns></returns>
        internal List<LinkReferencePart> GetLinkReference(PropertyUnit oPropertyUnit)
        {
            // Null until GenerateLinkReference has run; this field is not serialized, so it is
            // also null after deserialization.
            if (m_oLinkReference != null) { return m_oLinkReference.GetLinkReference(oPropertyUnit); }
            return null;
        }

        /// <summary>
        /// Call GetLinkReference for the requested property.
        /// This version delivers only information about specific object.
        /// </summary>
        /// <param name="oPropertyUnit">Is this unit that is displayed for this parameter?</param>
        /// <param name="oLinkShort">Which part for linking?</param>
        /// <returns>Descriptive information about the param</returns>
        internal List<LinkReferencePart> GetLinkReference(PropertyUnit oPropertyUnit, LinkShort oLinkShort)
        {
            if (m_oLinkReference != null) { return m_oLinkReference.GetLinkReference(oPropertyUnit, oLinkShort, this); }
            return null;
        }

        // ----------------------------------------------------------------------
        // flags
        // ----------------------------------------------------------------------

        /// <summary>
        /// Update all group flags by calling the suitable function
        /// for the subdevice instances.
        /// </summary>
        internal void UpdateAllFlags()
        {
            // Holds the group lock during the whole pass, so groups cannot change while their
            // flags are recomputed.
            lock (m_listGroupSubDevice)
            {
                foreach (GroupSubDevice oGroupSubDevice in m_listGroupSubDevice)
                {
                    oGroupSubDevice.UpdateAllFlags();
                }
            }
        }

        // ----------------------------------------------------------------------
        // up to date
        // ----------------------------------------------------------------------
        
        /// <summary>
        /// Check final sending who copmpletely has been proceeded.
        /// </summary>
        /// <param name="unTimeOut_ms">what time out is allowed?</param>
        /// <returns>Sucessfully all proceeded? False: Timeout</returns>
        internal bool WaitUpToDate(uint unTimeOut_ms)
        {
            // Waits for another thread to set bDeviceUpToDate to true; this method itself only
            // clears it.
            int nIndex;
            uint unTime_ms = 0;

            // I really had to do this. There are rare cases, when the semaphore
            // is broken.
            for (nIndex = 0; nIndex < 2; nIndex++)
            {
                // Wait for semaphore
                bDeviceUpToDate = false;
                while (!bDeviceUpToDate)
                {
                    // wait and check maximum time
                    Thread.Sleep(10);
                    // The elapsed time is summed over both passes, so the timeout covers the whole
                    // wait. Sleep can run longer than 10 ms, so the real wait may exceed the
                    // limit.
                    unTime_ms += 10;
                    // bail out when not reach it for too long
                    if (unTime_ms > unTimeOut_ms) { return false; }
                }
            }
            return true;
        }
        #endregion // Functions
    }
}
