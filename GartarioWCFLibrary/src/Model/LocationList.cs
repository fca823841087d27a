/*
 * Keeps a shared list of Location objects and resolves a location name plus a Link down the model
 * tree: location, device, group of sub-devices, sub-device, group of parameter assemblies,
 * parameter assembly and parameter. Each resolver calls the level above it and returns null as
 * soon as any level is missing. All reads and writes of the list lock on the list itself, so
 * callers on other threads see a consistent list.
 */
using System;
using System.Collections.Generic;

namespace GartarioWCFLibrary.Model {
    public class LocationList {
        
        #region Properties

        /// <summary>
        /// Builds a new list on each read, under the lock, holding only the entries that are files
        /// or devices. Callers can enumerate the result while the shared list keeps changing.
        /// </summary>
        public List<Location> listLocation {
            get{
                List<Location> listL = new List<Location>();
                lock (m_listLocation) {
                    foreach (Location oLoc in m_listLocation) {
                        if (oLoc.bIsFile || oLoc.bIsDevice) {
                            listL.Add(oLoc);
                        }
                    }
                }
                return listL;
            }
        }
        /// <summary>
        /// Serves as both the storage and the lock object for every method here, so it must not be
        /// swapped out after construction.
        /// </summary>
        private List<Location> m_listLocation = new List<Location>();
        #endregion

        #region Construktor
        public LocationList() { }
        /// <summary>
        /// Stores the caller's list reference, not a copy, so later additions and removals made
        /// through this class also change the caller's list. A null argument keeps the empty
        /// default.
        /// </summary>
        public LocationList(List<Location> listLocation) {
            if (listLocation != null) {
                m_listLocation = listLocation;
            }
        }
        #endregion

        #region get
        /// <summary>
        /// List.Find returns the first entry whose name matches exactly (case-sensitive), or null
        /// when none does.
        /// </summary>
        public Location GetLocation(string strLocation) {
            Location oLocation;
            lock (m_listLocation) {
                oLocation = m_listLocation.Find(e => e.strLocation.Equals(strLocation));
            }
            return oLocation;
        }
        /// <summary>
        /// A FILE2VIRTUAL location has no device, so it is treated the same as an unknown name.
        /// </summary>
        public Device GetDevice(string strLocation) {
            Location oLocation = this.GetLocation(strLocation);
            if (oLocation == null || oLocation.oLocationType == LocationType.FILE2VIRTUAL) {
                return null;
            } else {
                return oLocation.oDevice;
            }
        }
        public Firmware GetFirmware(string strLocation) {
            Device oDevice = this.GetDevice(strLocation);
            if (oDevice == null) {
                return null;
            } else {
                return oDevice.oFirmware;
            }
        }
        /// <summary>
        /// Each step of this resolver chain passes the same Link to the next level, and each level
        /// picks out only the part of the Link it needs.
        /// </summary>
        public GroupSubDevice GetGroupSubDevice(string strLocation, Link oLink) {
            Device oDevice = this.GetDevice(strLocation);
            if (oDevice == null) {
                return null;
            } else {
                return oDevice.GetGroupSubDevice(oLink);
            }
        }
        public SubDevice GetSubDevice(string strLocation, Link oLink) {
            GroupSubDevice oGroupSubDevice = this.GetGroupSubDevice(strLocation, oLink);
            if (oGroupSubDevice == null) {
                return null;
            } else {
                return oGroupSubDevice.GetSubDevice(oLink);
            }
        }
        public GroupParamAssembly GetGroupParamAssembly(string strLocation, Link oLink) {
            SubDevice oSubDevice = this.GetSubDevice(strLocation, oLink);
            if (oSubDevice == null) {
                return null;
            } else {
                return oSubDevice.GetGroupParamAssembly(oLink);
            }
        }
        public ParamAssembly GetParamAssembly(string strLocation, Link oLink) {
            GroupParamAssembly oGroupPA = this.GetGroupParamAssembly(strLocation, oLink);
            if (oGroupPA == null) {
                return null;
            } else {
                return oGroupPA.GetParamAssembly(oLink);
            }
        }
        public Param GetParam(string strLocation, Link oLink) {
            ParamAssembly oPA = this.GetParamAssembly(strLocation, oLink);
            if (oPA == null) {
                return null;
            } else {
                return oPA.GetParam(oLink);
            }
        }
        public DataLogger GetDataLogger(string strLocation, Link oLink) {
            SubDevice oSubDevice = this.GetSubDevice(strLocation, oLink);
            if (oSubDevice == null) {
                return null;
            } else {
                return oSubDevice.oDataLogger;
            }
        }
        public ActualValues GetActualValues(string strLocation, Link oLink) {
            SubDevice oSubDevice = this.GetSubDevice(strLocation, oLink);
            if (oSubDevice == null) {
                return null;
            } else {
                return oSubDevice.oActualValues;
            }
        }
        #endregion

        #region list manipulate
        /// <summary>
        /// The existence check and the add take the lock separately.
        /// </summary>
        internal void AddLocation(string strLocation) {
            if (this.GetLocation(strLocation) == null) {
                lock (m_listLocation) {
                    m_listLocation.Add(new Location(strLocation));
                }
            }
        }
        /// <summary>
        /// The file is closed before the entry is removed from the list. Returns false when the
        /// name is not found.
        /// </summary>
        internal bool RemoveLocation(string strLocation) {
            Location oLocation = this.GetLocation(strLocation);
            if (oLocation != null) {
                lock (m_listLocation) {
                    oLocation.CloseFile();
                    m_listLocation.Remove(oLocation);
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Removes every entry whose bChangeRemote is set. When a prefix is given, only names
        /// starting with it are removed; null means no name filter. For example, with COM1 (flag
        /// set), COM2 (not set), COM3 (flag set) and prefix "COM", pass one removes COM1, pass two
        /// removes COM3, pass three finds nothing and the method returns true.
        /// </summary>
        internal bool RemoveAllPorts(string strStartsWith = null) {
            bool bRemoved = false;
            bool bChanged = true;
            lock (m_listLocation) {
                while (bChanged) {
                    bChanged = false;
                    foreach (Location oL in m_listLocation) {
                        bChanged = oL.bChangeRemote;
                        if (strStartsWith != null) {
                            if (!oL.strLocation.StartsWith(strStartsWith)) {
                                bChanged = false;
                            }
                        }
                        if (bChanged) {
                            m_listLocation.Remove(oL);
                            bRemoved = true;
                            // A List cannot be changed while a foreach runs over it, so the scan
                            // stops after each removal and the while loop starts a fresh pass.
                            break;
                        }
                    }
                }
            }
            return bRemoved;
        }
        #endregion
    }
}
