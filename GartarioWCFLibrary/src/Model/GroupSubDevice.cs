using System;
using System.Collections.Generic;
using System.Linq;
using GartarioWCFLibrary.GartarioServiceReference;
using GartarioWCFLibrary.HelperClass;

namespace GartarioWCFLibrary.Model
{
    /// <summary>
    /// This class contains all subdevice that have the same logic.
    /// </summary>
    [Serializable]
    public class GroupSubDevice
    {
        #region Variables
        /// <summary>
        /// Name of this group
        /// </summary>
        private String m_strGroupSubDeviceName;
        /// <summary>
        /// List of subdevices belonging to this group
        /// </summary>
        private List<SubDevice> m_listSubDevice;
        /// <summary>
        /// Outline to area in IP
        /// </summary>
        private Link m_oLink;

        /// <summary>
        /// Link to parent
        /// </summary>
        [NonSerialized]
        private Device m_oParentD;
        #endregion // Variables

        #region propertys
        /// <summary>
        /// Group number
        /// </summary>
        public byte ucGroupSubDeviceID
        {
            // The group ID lives only in the link, set once in the constructor.
            get { return m_oLink.uc1GroupSubDeviceID; }
        }

        /// <summary>
        /// Name of group
        /// </summary>
        public String strGroupSubDeviceName
        {
            get { return m_strGroupSubDeviceName; }
        }

        /// <summary>
        /// list of subdevices in this group
        /// </summary>
        public List<SubDevice> listSubDevice
        {
            get
            {
                // A snapshot copy, so callers can index or enumerate it while subdevices are added
                // or removed.
                List<SubDevice> listReturn = new List<SubDevice>();
                lock (m_listSubDevice)
                {
                    foreach (SubDevice oSubDevice in m_listSubDevice)
                    {
                        listReturn.Add(oSubDevice);
                    }
                }
                return listReturn;
            }
        }

        /// <summary>
        /// Link to outline data
        /// </summary>
        public Link oLink
        {
            // Returns a copy so the stored link cannot be changed from outside.
            get { return new Link(m_oLink); }
        }

        /// <summary>
        /// Function to return a string usable for a trnaslator
        /// </summary>
        public String strResourceName
        {
            get { return (oLink.GetResourceString() + "_GroupName"); }
        }

        /// <summary>
        /// Adress of location for tooltip function
        /// </summary>
        public String strLocation
        {
            // Goes through the parent device, so the group needs a device that has a location.
            get { return m_oParentD.strLocation; }
        }

        /// <summary>
        /// Link to parent object
        /// </summary>
        public Device oParentD
        {
            get { return m_oParentD; }
        }
        #endregion // Propertys

        /// <summary>
        /// Constructor, is called when a Device object is built-up
        /// </summary>
        /// <param name="oInfo">Information about subdevice number</param>
        /// <param name="oParentD">Link to parent object</param>
        public GroupSubDevice(InfoGroupSubDevice oInfo, Device oParentD)
        {
            m_oParentD = oParentD;
            m_strGroupSubDeviceName = oInfo.strGroupSubDeviceName;
            m_listSubDevice = new List<SubDevice>();
            // The link holds only the group level; lower levels stay at the Link default.
            m_oLink = new Link(oInfo.ucGroupSubDeviceID);
        }

        /// <summary>
        /// Find subdevice in list from link
        /// </summary>
        /// <param name="oLink">number to identify subdevice</param>
        /// <returns>SubDevice or NULL</returns>
        public SubDevice GetSubDevice(Link oLink)
        {
            SubDevice oReturn;
            lock (m_listSubDevice)
            {
                // Matches on the subdevice instance only; the group was already chosen by the
                // caller.
                oReturn = m_listSubDevice.Find(x => x.ucInstance == oLink.uc2SubDeviceInstance);
            }
            return oReturn;
        }

        // ----------------------------------------------------------------------
        // add, remove
        // ----------------------------------------------------------------------

        /// <summary>
        /// Add new subdevice instance with information from parser.
        /// </summary>
        /// <param name="oInfo">information about this instance</param>
        internal void AddSubDevice(InfoSubDevice oInfo)
        {
            lock (m_listSubDevice)
            {
                // A duplicate instance is ignored, and the list is kept sorted by instance after
                // each add.
                if (m_listSubDevice.Find(x => x.ucInstance == oInfo.ucInstance) == null)
                {
                    m_listSubDevice.Add(new SubDevice(oInfo, this));
                    m_listSubDevice.Sort((x, y) => x.ucInstance.CompareTo(y.ucInstance));
                }
            }
        }

        /// <summary>
        /// Remove subdevice from list data
        /// </summary>
        /// <param name="oLink">information for identification of number</param>
        internal void RemoveSubDevice(Link oLink)
        {
            lock (m_listSubDevice)
            {
                // Removes at most one entry; an unknown instance is ignored.
                SubDevice oSubDevice = m_listSubDevice.Find(x => x.ucInstance == oLink.uc2SubDeviceInstance);
                if (oSubDevice != null)
                {
                    m_listSubDevice.Remove(oSubDevice);
                }
            }
        }

        // ----------------------------------------------------------------------
        // flags
        // ----------------------------------------------------------------------

        /// <summary>
        /// Update all flags
        /// </summary>
        internal void UpdateAllFlags()
        {
            // The lock is held for the whole pass, so the list cannot change during the recompute.
            lock (m_listSubDevice)
            {
                foreach (SubDevice oSubDevice in m_listSubDevice)
                {
                    oSubDevice.UpdateAllFlags();
                }
            }
        }
    }
}
