/*
 * Models one sub-device under a GroupSubDevice: its identity data, the GroupParamAssembly objects
 * sorted by ID, and attached stores for a data logger, actual values, change history and a saved
 * diagram. Link lookups run top-down: level 3 picks the group here, and the group and assembly
 * resolve the lower levels. Incoming device data updates Params, records before/after snapshots in
 * the change history and keeps one sub-device-wide changed flag, raising
 * SubDeviceParamValueChanged only when that flag flips. The stores marked NonSerialized are null
 * after deserialization, so the methods that check for null do nothing then.
 */
using GartarioWCFLibrary.GartarioServiceReference;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GartarioWCFLibrary.HelperClass;
using System.ServiceModel;

namespace GartarioWCFLibrary.Model
{
    [System.Serializable]
    public class SubDevice
    {
        /// <summary>
        /// The field: target keeps subscribed handlers out of serialization.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler SubDeviceParamValueChanged;

        #region Memberattribute

        private byte[] m_aucDeviceNumber;
        private FC[] m_aoFC;
        private string m_strInstanceName;
        private string m_strConnectionName;

        private List<GroupParamAssembly> m_listGroupParamAssembly;

        /// <summary>
        /// True while a param that is not an actual value has changed; set in ParamChanged and
        /// cleared by ClearChanged only once no param reports bChanged.
        /// </summary>
        [System.NonSerialized]
        private bool m_bParamChanged;

        private Link m_oLink;

        [System.NonSerialized]
        private GroupSubDevice m_oParentGSD;

        /// <summary>
        /// Null until AddDataLogger is called; the logger methods skip their work while it is null.
        /// </summary>
        [System.NonSerialized]
        private DataLogger m_oDataLogger;

        /// <summary>
        /// Null until AddActualValues is called.
        /// </summary>
        [System.NonSerialized]
        private ActualValues m_oActualValues;

        [System.NonSerialized]
        private ChangeHistory m_oChangeHistory;

        [System.NonSerialized]
        private SavedDiagram m_oDiagram;

        #endregion

        #region Properties
        public byte ucInstance
        {
            get
            {
                return m_oLink.uc2SubDeviceInstance;
            }
        }

        /// <summary>
        /// Returns a fresh clone on every read, so callers cannot alter the stored bytes.
        /// </summary>
        public byte[] aucDeviceNumber
        {
            get { return (byte[])m_aucDeviceNumber.Clone(); }
        }

        public FC[] aoFC
        {
            get { return (FC[])m_aoFC.Clone(); }
        }

        public string strInstanceName
        {
            get { return m_strInstanceName; }
        }

        public string strConnectionName
        {
            get { return m_strConnectionName; }
        }

        /// <summary>
        /// Snapshot taken under the list lock; the group objects themselves are the stored ones.
        /// </summary>
        public List<GroupParamAssembly> listGroupParamAssembly
        {
            get
            {
                List<GroupParamAssembly> listReturn = new List<GroupParamAssembly>();

                lock (m_listGroupParamAssembly)
                {
                    foreach (GroupParamAssembly oGroupParamAssembly in m_listGroupParamAssembly)
                    {
                        listReturn.Add(oGroupParamAssembly);
                    }
                }

                return listReturn;
            }
        }

        public DataLogger oDataLogger
        {
            get { return m_oDataLogger; }
        }

        public ActualValues oActualValues
        {
            get { return m_oActualValues; }
        }

        public ChangeHistory oChangeHistory
        {
            get { return m_oChangeHistory; }
        }

        public SavedDiagram oDiagram
        {
            get { return m_oDiagram; }
        }

        public Link oLink
        {
            get { return new Link(m_oLink); }
        }

        /// <summary>
        /// Walks the parent chain, so it throws when the parent is null, as on a deserialized
        /// instance.
        /// </summary>
        public string strLocation
        {
            get { return oParentGSD.oParentD.strLocation; }
        }

        public bool bParamChanged
        {
            get { return m_bParamChanged; }
        }

        public GroupSubDevice oParentGSD
        {
            get { return m_oParentGSD; }
        }


        public string strResourceName
        {
            get
            {
                string strTemp = Helper.StringToResource(m_strInstanceName);

                return oLink.GetResourceString() + "_InstanceName_" + strTemp;
            }
        }

        public string strResourceToolTip
        {
            get
            {
                string strTemp = Helper.StringToResource(m_strInstanceName);

                return oLink.GetResourceString() + "_InstanceToolTip_" + strTemp;
            }
        }
        #endregion

        #region Konstruktoren

        /// <summary>
        ///	Erzeugt ein SubDevice aus einem InfoSubDevice-Objekt
        /// </summary>
        /// <param name="oInfo">Infos über das SubDevice</param>
        public SubDevice(InfoSubDevice oInfo, GroupSubDevice oParentGSD)
        {
            m_oParentGSD = oParentGSD;

            // Null arrays from the service become empty arrays, so the cloning getters never hit
            // null.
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

            m_strInstanceName = oInfo.strInstanceName;
            m_strConnectionName = oInfo.strConnectionName;
            m_listGroupParamAssembly = new List<GroupParamAssembly>();

            // Only levels 1 and 2 are set; the lower levels keep whatever a new Link() holds.
            m_oLink = new Link();
            m_oLink.uc1GroupSubDeviceID = oParentGSD.oLink.uc1GroupSubDeviceID;
            m_oLink.uc2SubDeviceInstance = oInfo.ucInstance;

            m_bParamChanged = false;
            // History and diagram exist from the start; the data logger and actual values are
            // created later.
            m_oChangeHistory = new ChangeHistory();

            m_oDiagram = new SavedDiagram();
        }

        #endregion

        #region Methoden
        /// <summary>
        /// Compares only the level-3 ID and returns null when no group matches.
        /// </summary>
        public GroupParamAssembly GetGroupParamAssembly(Link oLink)
        {
            GroupParamAssembly oGPA = null;

            lock (m_listGroupParamAssembly)
            {
                oGPA = m_listGroupParamAssembly.Find(delegate(GroupParamAssembly g)
                {
                    return g.ucGroupParamAssemblyID == oLink.uc3GroupParamAssemblyID;
                });
            }

            return oGPA;
        }

        public ParamAssembly GetParamAssembly(Link oLink)
        {
            GroupParamAssembly oGPA = GetGroupParamAssembly(oLink);

            if (oGPA == null)
            {
                return null;
            }

            return oGPA.GetParamAssembly(oLink);
        }

        /// <summary>
        /// Each lookup level returns null on a miss, so an unknown link at any level gives null
        /// rather than an exception.
        /// </summary>
        public Param GetParam(Link oLink)
        {
            ParamAssembly oPA = GetParamAssembly(oLink);

            if (oPA == null)
            {
                return null;
            }

            return oPA.GetParam(oLink);
        }

        /// <summary>
        /// Fügt ein neues Assembly hinzu
        /// </summary>
        /// <param name="oInfo">Infos zum Assembly</param>
        internal void AddGroupParamAssembly(InfoGroupParamAssembly oInfo)
        {
            // A group ID that already exists is ignored completely, not updated; new groups are
            // inserted and the list is re-sorted by ID.
            lock (m_listGroupParamAssembly)
            {
                GroupParamAssembly oGPA = m_listGroupParamAssembly.Find(delegate(GroupParamAssembly g)
                {
                    return g.ucGroupParamAssemblyID == oInfo.ucGroupParamAssemblyID;
                });

                if (oGPA == null)
                {
                    m_listGroupParamAssembly.Add(new GroupParamAssembly(oInfo, this));

                    m_listGroupParamAssembly.Sort(delegate(GroupParamAssembly x, GroupParamAssembly y)
                    {
                        return x.ucGroupParamAssemblyID.CompareTo(y.ucGroupParamAssemblyID);
                    });
                }
            }
        }


        /// <summary>
        /// Replaces any existing logger, discarding its entries.
        /// </summary>
        internal void AddDataLogger(InfoParamLinkList oInfo)
        {
            m_oDataLogger = new DataLogger(oInfo);
        }

        internal void AddDataLoggerEntry(InfoParamValueList oInfo)
        {
            if (m_oDataLogger != null)
            {
                // The value count must equal the logger's link count exactly, or the whole entry
                // is dropped silently. Example: a logger with 4 links that receives 3 values
                // stores nothing and updates no param.
                if (oInfo.aulValue.Length == m_oDataLogger.listLink.Count)
                {
                    Param oP;
                    int i = 0;

                    // Value i belongs to link i. A link without a matching Param is skipped, but
                    // the index still advances so the later values stay aligned, and the entry is
                    // still logged.
                    foreach (Link oLink in m_oDataLogger.listLink)
                    {
                        //Kann auf Param null sein!
                        oP = GetParam(oLink);

                        if (oP != null)
                        {
                            oP.ValueChanged(oInfo.aulValue[i], false);
                        }

                        i++;
                    }

                    m_oDataLogger.AddEntry(oInfo);
                }
            }
        }

        internal void ClearDataLoggerEntrys()
        {
            if (m_oDataLogger != null)
            {
                m_oDataLogger.ClearEntrys();
            }
        }

        /// <summary>
        /// Old entries are cleared before the instance is replaced with one for the new link list
        /// and port.
        /// </summary>
        internal void AddActualValues(InfoParamLinkList oInfo, string strPortName)
        {
            if (m_oActualValues != null)
            {
                ClearActualValues();
            }
            m_oActualValues = new ActualValues(oInfo, strPortName);
        }

        internal void ClearActualValues()
        {
            if (m_oActualValues != null)
            {
                m_oActualValues.ClearEntrys();
            }
        }

        internal void AddActualValuesEntry(InfoParamValueList oInfo)
        {
            if (m_oActualValues != null)
            {
                // Same length rule and positional mapping as the data logger.
                if (oInfo.aulValue.Length == m_oActualValues.listLink.Count)
                {
                    Param oP;
                    int i = 0;

                    foreach (Link oLink in m_oActualValues.listLink)
                    {
                        oP = GetParam(oLink);

                        if (oP != null)
                        {
                            oP.ValueChanged(oInfo.aulValue[i], false);
                        }

                        i++;
                    }

                    m_oActualValues.AddEntry(oInfo);
                }
            }
        }

        internal void ClearChangeHistory()
        {
            if (m_oChangeHistory != null)
            {
                m_oChangeHistory.ClearEntrys();
            }
        }

        internal void AddChangeHistoryEntry(DateTime oDateTime, Param oParamOld, Param oParamNew)
        {
            if (m_oChangeHistory != null)
            {
                // Stores new Param objects built from the given ones, not the caller's instances.
                m_oChangeHistory.AddEntry(oDateTime, new Param(oParamOld), new Param(oParamNew));
            }
        }

        //oDiagram
        internal void AddYAxisEntry(int _noChart, int _noAxis, int _iCountSerie, IComparable _ActMin, IComparable _ActMax, IComparable _Min, IComparable _Max, List<SavedSerie> _serieList)
        {
            // _noChart must be 0 to 2 and _noAxis 0 or 1, or the array access throws. The series
            // are appended to the axis's existing list.
            if (m_oDiagram != null && m_oDiagram.oCharts[_noChart].oYAxis[_noAxis] != null)
            {
                m_oDiagram.oCharts[_noChart].oYAxis[_noAxis].Change(_noAxis, _iCountSerie, _ActMin, _ActMax, _Min, _Max, _serieList);
            }
        }

        internal void AddXAxisEntry(int _noChart, IComparable _ActMin, IComparable _ActMax, IComparable _Min, IComparable _Max)
        {
            if (m_oDiagram != null && m_oDiagram.oCharts[_noChart].oXAxis != null)
            {
                // Passes number 0, count 0 and a null series list, so the X axis keeps its series.
                m_oDiagram.oCharts[_noChart].oXAxis.Change(0, 0, _ActMin, _ActMax, _Min, _Max, null);
            }
        }

        internal void AddChartEntry(int _noChart, bool _visible)
        {
            if (m_oDiagram != null && m_oDiagram.oCharts[_noChart] != null)
            {
                m_oDiagram.oCharts[_noChart].Change(_noChart, _visible);
            }
        }

        internal void AddDiagramEntry(bool _streaming, bool _fullGraph)
        {
            if (m_oDiagram != null)
            {
                m_oDiagram.Change(_streaming, _fullGraph);
            }
        }
        //oDiagram

        /// <summary>
        /// Setzt einen Param.
        /// Methode wird aufgerufen wenn Auskunft angefordert wird
        /// </summary>
        /// <param name="oLink">Link des GartarioWCFLibrary.GartarioServiceReference.InfoParam's</param>
        /// <param name="oInfo">GartarioWCFLibrary.GartarioServiceReference.Infos zum Parameter</param>
        internal void AddParam(Link oLink, InfoParam oInfo)
        {
            // Takes a snapshot of the param before the update, because GetParam returns the stored
            // object, which may be changed in place. A history entry is written only when the
            // param existed both before and after and the snapshots differ, so a first insertion
            // records nothing.
            GroupParamAssembly oGPA = GetGroupParamAssembly(oLink);

            if (oGPA != null)
            {
                Param oParamOld = GetParam(oLink);

                if (oParamOld != null)
                {
                    oParamOld = new Param(oParamOld);
                }

                oGPA.AddParam(oLink, oInfo);


                Param oParamNew = GetParam(oLink);

                if (oParamNew != null && oParamOld != null)
                {
                    oParamNew = new Param(oParamNew);

                    //Änderungshistory nur wenn ein Property Flag geändert wurde
                    if (!oParamOld.Equals(oParamNew) && m_oChangeHistory != null)
                    {
                        m_oChangeHistory.AddEntry(DateTime.Now, oParamOld, oParamNew);
                    }
                }
            }
        }

        /// <summary>
        /// Setzt den ValueCurrent eines Parameters
        /// </summary>
        /// <param name="oLink">Link des GartarioWCFLibrary.GartarioServiceReference.InfoParam's</param>
        /// <param name="oInfo">Der neue Wert</param>
        internal void ParamChanged(Link oLink, InfoParamValue oInfo)
        {
            // Acts only when the incoming value differs from the stored one. Example: stored 5 and
            // incoming 7 gives a history entry from 5 to 7; if the param then reports bChanged and
            // is not an actual value, the sub-device is marked changed. Incoming 5 does nothing.
            Param oP = GetParam(new Link(oLink));

            if (oP != null)
            {

                if (oInfo.ulValue != oP.ulValue)
                {
                    Param oPOld = new Param(oP);

                    oP.ValueChanged(oInfo);

                    Param oPNew = new Param(oP);

                    if (m_oChangeHistory != null)
                    {
                        m_oChangeHistory.AddEntry(DateTime.Now, oPOld, oPNew);
                    }

                    if (oP.bChanged && !(oP.oProperty.bActualValue))
                    {
                        Helper.ConsoleWriteLine("ParamChanged " + oLink.GetString() + "  " + oPOld.ulValue.ToString() + "  " + oPNew.ulValue.ToString());

                        // SetChanged raises the event only on a transition, so the flag is set
                        // once until it is cleared again.
                        if (m_bParamChanged == false)
                        {
                            SetChanged(true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// First clears the matching groups (255 at level 3 means all), then scans every param of
        /// the device. Example: clearing only group 2 while a param in group 1 is still changed
        /// returns early and leaves the flag set.
        /// </summary>
        internal void ClearChanged(Link oLink)
        {
            foreach (GroupParamAssembly oGPA in listGroupParamAssembly)
            {
                if (oLink.uc3GroupParamAssemblyID == 255 ||
                    oLink.uc3GroupParamAssemblyID == oGPA.oLink.uc3GroupParamAssemblyID)
                {
                    oGPA.ClearChanged(oLink);
                }
            }

            foreach (GroupParamAssembly oGPA in listGroupParamAssembly)
            {
                foreach (ParamAssembly oPA in oGPA.listParamAssembly)
                {
                    foreach (Param oParam in oPA.listParam)
                    {
                        if (oParam.bChanged == true)
                        {
                            //Ein kommt noch vor
                            return;
                        }
                    }
                }
            }

            SetChanged(false);
        }

        /// <summary>
        /// The event is raised only when the value actually flips, and only if a handler is
        /// attached.
        /// </summary>
        internal void SetChanged(bool bChanged)
        {
            if (m_bParamChanged != bChanged)
            {
                m_bParamChanged = bChanged;

                if (SubDeviceParamValueChanged != null)
                {
                    SubDeviceEventArgs oSubDevice_InfomationEventArgs = new SubDeviceEventArgs("SubDeviceParamValueChanged");
                    SubDeviceParamValueChanged(this, oSubDevice_InfomationEventArgs);
                }
            }
        }

        /// <summary>
        /// listGroupParamAssembly locks the same list again inside this lock; Monitor re-entry on
        /// the same thread lets that go through.
        /// </summary>
        internal void UpdateAllFlags()
        {
            lock (m_listGroupParamAssembly)
            {
                foreach (GroupParamAssembly oGPA in listGroupParamAssembly)
                {
                    oGPA.UpdateAllFlags();
                }
            }
        }

        #endregion

        #region EventArgs

        /// <summary>
        /// EventArgs-Klasse für das Übergeben von Infos Anwendungsinfos -> wenn Param zu ändern zugewiesen wird
        /// </summary>
        public class SubDeviceEventArgs : EventArgs
        {
            /// <summary>
            /// Carries the event name string passed by SetChanged.
            /// </summary>
            public string info;

            /// <summary>
            /// Erzeugt einen neuen SubDeviceEventArg
            /// </summary>
            /// <param name="myInfo">Übergabestring</param>
            public SubDeviceEventArgs(string myInfo)
            {
                info = myInfo;
            }

        }

        #endregion
    }
}
