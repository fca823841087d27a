/*
 * Models one parameter assembly inside a GroupParamAssembly: its instance name, its Param objects
 * and four visibility flags built up from those params. AddParam either creates a Param, folds its
 * flags in and re-sorts the list by parameter ID, or passes the new info to the Param already
 * stored under that ID. ShowParamAssembly combines the flags with the global access rights in
 * AllData.m_oAccessRights. The param list is also the lock object for every list access. The
 * assembly's own link takes its parent's link, sets the level-4 instance and puts 255 at the param
 * level, which ClearChanged treats as "every param".
 */
using GartarioWCFLibrary.HelperClass;
using GartarioWCFLibrary.GartarioServiceReference;
using System.Collections.Generic;

namespace GartarioWCFLibrary.Model
{
    [System.Serializable]
    public class ParamAssembly
    {
        #region Memberattribute

        private string m_strInstanceName;

        /// <summary>
        /// Kept in ascending ucParamID order because every insert is followed by a sort.
        /// </summary>
        private List<Param> m_listParam;

        /// <summary>
        /// Each of the four flags turns true once at least one shown, non-actual-value param has
        /// that password/internal combination: bShow for neither, bShowPW for password only,
        /// bShowInt for internal only, bShowPWInt for both.
        /// </summary>
        private bool m_bShow;
        private bool m_bShowInt;
        private bool m_bShowPW;
        private bool m_bShowPWInt;

        /// <summary>
        /// Address of this assembly; the param level is 255, not a real parameter ID.
        /// </summary>
        private Link m_oLink;

        /// <summary>
        /// Not serialized, so this back-reference is null on a deserialized instance.
        /// </summary>
        [System.NonSerialized]
        private GroupParamAssembly m_oParentGPA;

        #endregion

        #region Properties
        public byte ucInstance
        {
            get
            {
                return m_oLink.uc4ParamAssemblyInstance;
            }
        }

        public string strInstanceName
        {
            get { return m_strInstanceName; }
        }



        /// <summary>
        /// Returns a snapshot list built under the lock, so callers can iterate it while params are
        /// added; the Param objects in it are the stored ones.
        /// </summary>
        public List<Param> listParam
        {
            get
            {
                List<Param> listReturn = new List<Param>();

                lock (m_listParam)
                {
                    foreach (Param oParam in m_listParam)
                    {
                        listReturn.Add(oParam);
                    }
                }

                return listReturn;
            }
        }

        /// <summary>
        /// Hands out a new Link built from the field rather than the field itself, so callers such
        /// as UpdateFlags can change the returned link's levels without touching this assembly's
        /// address.
        /// </summary>
        public Link oLink
        {
            get
            {
                return new Link(m_oLink);
            }
        }

        internal bool bShow
        {
            get { return m_bShow; }
        }

        internal bool bShowInt
        {
            get { return m_bShowInt; }
        }

        internal bool bShowPW
        {
            get { return m_bShowPW; }
        }

        internal bool bShowPWInt
        {
            get { return m_bShowPWInt; }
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

        public GroupParamAssembly oParentGPA
        {
            get { return m_oParentGPA; }
        }

        #endregion

        #region Konstruktoren

        /// <summary>
        /// The parent link is read before anything else because the assembly's own link is derived
        /// from it; only level 4 and level 5 are then overwritten.
        /// </summary>
        public ParamAssembly(InfoParamAssembly oInfo, GroupParamAssembly oGPA)
        {
            m_strInstanceName = oInfo.strInstanceName;
            m_listParam = new List<Param>();

            Link tempLink = oGPA.oLink;
            m_oParentGPA = oGPA;
            m_bShow = false;
            m_bShowInt = false;
            m_bShowPW = false;
            m_bShowPWInt = false;

            m_oLink = new Link(tempLink);
            m_oLink.uc4ParamAssemblyInstance = oInfo.ucInstance;
            m_oLink.uc5ParamID = 255;
        }

        #endregion

        #region Methoden
        /// <summary>
        /// Matches on the level-5 param ID only; the higher link levels are ignored, so the caller
        /// must already have routed the link to this assembly. Returns null when no param has that
        /// ID.
        /// </summary>
        public Param GetParam(Link oLink)
        {
            Param oParam = null;

            lock (m_listParam)
            {
                oParam = m_listParam.Find(delegate(Param g)
                {
                    return g.ucParamID == oLink.uc5ParamID;
                });
            }

            return oParam;
        }

        /// <summary>
        /// Fügt einen neuen Parameter hinzu
        /// </summary>
        /// <param name="oInfo">Infos zum Parameter</param>
        internal void AddParam(InfoParam oInfo)
        {
            lock (m_listParam)
            {
                Param oParam = m_listParam.Find(delegate(Param g)
                {
                    return g.ucParamID == oInfo.ucParamID;
                });

                // A new ID is inserted; an existing one is updated in place further down.
                if (oParam == null)
                {
                    oParam = new Param(oInfo, this);
                    // Runs before the Add, so when the new param is hidden its predecessor lookup
                    // searches only the params already stored.
                    UpdateFlags(oParam);
                    m_listParam.Add(oParam);

                    // Re-sorting after each insert keeps the ascending-ID order that the listing
                    // relies on, whatever order params arrive in.
                    m_listParam.Sort(delegate(Param x, Param y)
                    {
                        return x.ucParamID.CompareTo(y.ucParamID);
                    });
                }
                else
                {
                    // The show flags are not re-evaluated on this path; UpdateAllFlags rebuilds
                    // them.
                    oParam.AllChanged(oInfo);
                }
            }
        }



        /// <summary>
        /// Gibt an ob die ParameterAssembly angezeigt werden soll.
        /// </summary>
        public bool ShowParamAssembly()
        {
            // Checks the four visibility classes in turn. Example: if the only shown params are
            // password-protected and the user has bPassword but not bInternal, the first check
            // fails and the second returns true.
            if (m_bShow == true)
            {
                return true;
            }

            if (m_bShowPW == true && AllData.m_oAccessRights.bPassword == true)
            {
                return true;
            }

            if (m_bShowInt == true && AllData.m_oAccessRights.bInternal == true)
            {
                return true;
            }

            return m_bShowPWInt == true && AllData.m_oAccessRights.bPassword == true && AllData.m_oAccessRights.bInternal == true;
        }



        /// <summary>
        /// A link whose param level is 255 clears every param; otherwise only the param with the
        /// matching ID is cleared.
        /// </summary>
        internal void ClearChanged(Link oLink)
        {
            lock (m_listParam)
            {
                foreach (Param oParam in m_listParam)
                {
                    if (oLink.uc5ParamID == 255 ||
                        oLink.uc5ParamID == oParam.oLink.uc5ParamID)
                    {
                        oParam.SetChanged(false, true);
                    }
                }
            }
        }

        /// <summary>
        /// Resets all four flags and rebuilds them from scratch, because UpdateFlags can only OR
        /// flags on. Each param refreshes its own flags first so the aggregate uses current values.
        /// The nested lock taken by GetParam is on the same object and thread, so Monitor re-entry
        /// prevents a deadlock.
        /// </summary>
        internal void UpdateAllFlags()
        {
            lock (m_listParam)
            {
                m_bShow = false;
                m_bShowPW = false;
                m_bShowInt = false;
                m_bShowPWInt = false;

                foreach (Param oParam in m_listParam)
                {
                    oParam.UpdateFlags();
                    UpdateFlags(oParam);
                }
            }
        }

        /// <summary>
        /// Shown params that are not actual values add their password/internal class to the flags.
        /// A hidden param is instead chained to the param whose ID is one lower. Example: hidden
        /// param 7 looks up param 6, then 6 gets 7 as its next param and 7 gets 6 as its previous
        /// one; if 6 does not exist, nothing is linked.
        /// </summary>
        internal void UpdateFlags(Param oP)
        {
            if (oP.bShow)
            {
                if (!oP.oProperty.bActualValue)
                {
                    m_bShow |= (oP.oProperty.bPassword == false && oP.oProperty.bInternal == false);
                    m_bShowPW |= (oP.oProperty.bPassword == true && oP.oProperty.bInternal == false);
                    m_bShowInt |= (oP.oProperty.bPassword == false && oP.oProperty.bInternal == true);
                    m_bShowPWInt |= (oP.oProperty.bPassword == true && oP.oProperty.bInternal == true);
                }
            }
            else
            {
                //Vorgänger holen
                Link oLink = oP.oLink;
                // Changes only the link returned by oP.oLink, which is used here just to look up
                // the predecessor's ID.
                oLink.uc5ParamID--;

                Param oParam = GetParam(oLink);

                if (oParam != null)
                {
                    //Vorher und Nachher setzen
                    oParam.SetNextParam(oP);
                    oP.SetPreviousParam(oParam);
                }
            }
        }

        #endregion
    }
}
