/*
 * Models one sub-device: its identifying data, its GroupParamAssembly list, and optional
 * DataLogger and ActualValues objects. Lookups go down a Link level by level.
 * GetGroupParamAssembly matches byte 3, GetParamAssembly asks the group it found, and GetParam
 * asks the ParamAssembly it found for byte 5. Each level returns null at the first miss.
 * AddDataLoggerEntry and AddActualValuesEntry spread an entry's values over the parameters named
 * by the attached object's link list, then store the entry there.
 */
using System.Collections.Generic;
using GartarioServiceLibrary.Data;
using System;
using System.Linq;
using GartarioServiceLibrary.Distribution;

namespace GartarioServiceLibrary.Management.Model
{
    public class SubDevice
    {
        public byte ucInstance { get { return m_oLink.uc2SubDeviceInstance; } }
            
        byte[] m_aucDeviceNumber;
        /// <summary>
        /// The array getters return clones, so callers cannot change the stored arrays.
        /// </summary>
        public byte[] aucDeviceNumber { get { return (byte[])m_aucDeviceNumber.Clone(); } }

        FC[] m_aoFC;
        public FC[] aoFC { get { return (FC[])m_aoFC.Clone(); } }

        string m_strInstanceName;
        public string strInstanceName { get { return m_strInstanceName; } }

        string m_strConnectionName;
        public string strConnectionName { get { return m_strConnectionName; } }

        List<GroupParamAssembly> m_listGroupParamAssembly;
        public List<GroupParamAssembly> listGroupParamAssembly
        {
            get
            {
                // Copied under the lock, so callers iterate without blocking
                // AddGroupParamAssembly.
                List<GroupParamAssembly> newList = new List<GroupParamAssembly>();
                lock (m_listGroupParamAssembly)
                {
                    foreach (GroupParamAssembly oGroupParamAssembly in m_listGroupParamAssembly)
                    {
                        newList.Add(oGroupParamAssembly);
                    }
                }
                return newList;
            }
        }


        Link m_oLink;
        public Link oLink { get { return new Link(m_oLink); } }

        string m_strLocation;
        public string strLocation { get { return m_strLocation; } }

        DataLogger m_oDataLogger;
        public DataLogger oDataLogger { get { return m_oDataLogger; } }
        public ChangeState oSubDeviceChangeState = ChangeState.Struct;

        ActualValues m_oActualValues;
        public ActualValues oActualValues { get { return m_oActualValues; } }


        public SubDevice(byte ucInstance, Link oLinkParent, string strMyLocation)
        {
            m_aucDeviceNumber = new byte[0];
            m_aoFC = new FC[0];
            m_strInstanceName = "";
            m_strConnectionName = "";
            m_listGroupParamAssembly = new List<GroupParamAssembly>();
            // Only bytes 1 and 2 of the new Link are set here: the group ID taken from the parent,
            // and this instance.
            m_oLink = new Link();
            m_oLink.uc1GroupSubDeviceID = oLinkParent.uc1GroupSubDeviceID;
            m_oLink.uc2SubDeviceInstance = ucInstance;
            m_strLocation = strMyLocation;
        }

        public SubDevice(InfoSubDevice oInfo, Link oLinkParent, string strMyLocation)
        {
            // Null arrays in oInfo become empty arrays and non-null ones are cloned, so the stored
            // arrays are never null.
            if(oInfo.aucDeviceNumber==null)
            {
                m_aucDeviceNumber = new byte[0];
            }
            else
            {
                m_aucDeviceNumber = (byte[])oInfo.aucDeviceNumber.Clone();
            }

            if(oInfo.aucFC == null)
            {
                m_aoFC = new FC[0];
            }
            else
            {
                m_aoFC = (FC[])oInfo.aucFC.Clone();
            }

            m_strInstanceName = oInfo.strInstanceName;
            m_strConnectionName = oInfo.strConnectionName;
            m_listGroupParamAssembly = new List<GroupParamAssembly>();
            m_oLink = new Link();
            m_oLink.uc1GroupSubDeviceID = oLinkParent.uc1GroupSubDeviceID;
            m_oLink.uc2SubDeviceInstance = oInfo.ucInstance;
            m_strLocation = strMyLocation;
        }

        public GroupParamAssembly GetGroupParamAssembly(Link oLink)
        {
            GroupParamAssembly oGroupParamAssembly;

            lock (m_listGroupParamAssembly)
            {
                // Returns null if no group has the ID in the link's byte 3.
                oGroupParamAssembly = m_listGroupParamAssembly.Find(delegate (GroupParamAssembly e) { return e.ucGroupParamAssemblyID == oLink.uc3GroupParamAssemblyID; });
            }
            return oGroupParamAssembly;
        }

        public ParamAssembly GetParamAssembly(Link oLink)
        {
            GroupParamAssembly oGroupParamAssembly = GetGroupParamAssembly(oLink);

            if (oGroupParamAssembly != null)
            {
                // Choosing the ParamAssembly inside the group is up to
                // GroupParamAssembly.GetParamAssembly.
                return oGroupParamAssembly.GetParamAssembly(oLink);
            }
            return null;
        }

        public Param GetParam(Link oLink)
        {
            ParamAssembly oParamAssembly = GetParamAssembly(oLink);

            if (oParamAssembly != null)
            {
                return oParamAssembly.GetParam(oLink);
            }
            return null;
        }

        internal void AddGroupParamAssembly(GroupParamAssembly oGPA)
        {
            lock (m_listGroupParamAssembly)
            {
                // A group whose ID is already present is ignored, and the first one added stays.
                if (m_listGroupParamAssembly.Find(delegate (GroupParamAssembly e) {
                    return e.ucGroupParamAssemblyID == oGPA.ucGroupParamAssemblyID;
                }) == null)
                {
                    m_listGroupParamAssembly.Add(oGPA);
                }
            }
        }

        /// <summary>
        /// Fügt bestehenden DataLogger beim SubDevice hinzu
        /// </summary>
        /// <param name="oDL"></param>
        internal void AddDataLogger(DataLogger oDL)
        {
            // Replaces any DataLogger attached before; with null, AddDataLoggerEntry and
            // ClearDataLoggerEntrys do nothing.
            m_oDataLogger = oDL;
        }

        internal void AddDataLoggerEntry(ParamSetEntry oPSE)
        {
            // The entry is used only if its value count equals the logger's link count; otherwise
            // it is dropped without notice.
            if (m_oDataLogger != null && oPSE.aulValue.Length == m_oDataLogger.listLink.Count)
            {
                Param oParam;
                int nNum = 0;

                foreach (Link oLink in m_oDataLogger.listLink)
                {
                    oParam = GetParam(oLink);
                    if (oParam != null)
                    {
                        // Setzt Values
                        oParam.ValueChanged(oPSE.aulValue[nNum], true);
                    }

                    // The index advances even when no Param is found, so values stay aligned with
                    // links: with links A, B, C, values 10, 20, 30 and no Param for B, A gets 10
                    // and C gets 30.
                    nNum++;
                }
                // The entry is stored only after the parameter values have been set.
                m_oDataLogger.AddEntry(oPSE);
            }
        }

        /// <summary>
        /// Löscht nur die Werte die aufgelaufen sind, alle Einstellungen bleiben gleich
        /// </summary>
        internal void ClearDataLoggerEntrys()
        {
            if(m_oDataLogger != null)
            {
                m_oDataLogger.ClearEntrys();
            }
        }

        /// <summary>
        /// Fügt bestehenden ActualValues beim SubDevice hinzu
        /// </summary>
        /// <param name="oAV"></param>
        internal void AddActualValues(ActualValues oAV)
        {
            m_oActualValues = oAV;
        }

        internal void AddActualValuesEntry(ParamSetEntry oPSE)
        {
            // Same rule as for the DataLogger: a count mismatch or no ActualValues object drops
            // the entry, and values map to links by position.
            if (m_oActualValues != null && oPSE.aulValue.Length == m_oActualValues.listLink.Count)
            {
                Param oParam;
                int nNum = 0;

                foreach (Link oLink in m_oActualValues.listLink)
                {
                    oParam = GetParam(oLink);
                    if (oParam != null)
                    {
                        // Setzt Values
                        oParam.ValueChanged(oPSE.aulValue[nNum], true);
                    }

                    nNum++;
                }
                m_oActualValues.AddEntry(oPSE);
            }
        }

        /// <summary>
        /// Löscht im SubDevice die als geändert markierten Objekte
        /// </summary>
        /// <param name="oLink"></param>
        internal void ClearChanged(Link oLink)
        {
            // Iterates a snapshot of the groups; 255 in byte 3 selects every group, and the whole
            // link is passed on unchanged.
            foreach (GroupParamAssembly oGroupParamAssembly in listGroupParamAssembly)
            {
                if (oLink.uc3GroupParamAssemblyID == 255 || oLink.uc3GroupParamAssemblyID == oGroupParamAssembly.oLink.uc3GroupParamAssemblyID)
                {
                    oGroupParamAssembly.ClearChanged(oLink);
                }
            }
        }
    }
}
