using System;
using System.Collections.Generic;
using System.Linq;

using GartarioWCFLibrary.GartarioServiceReference;
using GartarioWCFLibrary.HelperClass;

namespace GartarioWCFLibrary.Model
{
    /// <summary>
    /// Groups the paramassemblies
    /// </summary>
    [Serializable]
    public class GroupParamAssembly
    {
        /// <summary>
        /// Name of the wrapper globally usable
        /// </summary>
        private string m_strGroupParamAssemblyName;
        /// <summary>
        /// List of containing paramassemblies
        /// </summary>
        private List<ParamAssembly> m_listParamAssembly;
        /// <summary>
        /// Link to that object
        /// </summary>
        private Link m_oLink; // link by combining subdevice groupnumber with number in info parser of wrappers
        /// <summary>
        /// Take all flags from contained paramassemblies to get overview
        /// </summary>
        private Boolean m_bShow;
        /// <summary>
        /// Take all flags from contained paramassemblies to get overview
        /// </summary>
        private Boolean m_bShowInt;
        /// <summary>
        /// Take all flags from contained paramassemblies to get overview
        /// </summary>
        private Boolean m_bShowPW;
        /// <summary>
        /// Take all flags from contained paramassemblies to get overview
        /// </summary>
        private Boolean m_bShowPWInt;

        /// <summary>
        /// Parent object
        /// </summary>
        [NonSerialized]
        private SubDevice m_oParentSD; // parent object

        #region Propertys

        /// <summary>
        /// Short cut to link
        /// </summary>
        public byte ucGroupParamAssemblyID
        {
            // The ID is taken from the link, so the link is the only place it is stored.
            get { return m_oLink.uc3GroupParamAssemblyID; }
        }

        /// <summary>
        /// Name of the object comming from default
        /// </summary>
        public string strGroupParamAssemblyName
        {
            get { return m_strGroupParamAssemblyName; }
        }

        /// <summary>
        /// Property that returns a list of all contained paramassemblies
        /// </summary>
        public List<ParamAssembly> listParamAssembly
        {
            get
            {
                // A snapshot copy, so callers can enumerate without holding the list lock.
                List<ParamAssembly> listReturn = new List<ParamAssembly>();
                lock (m_listParamAssembly)
                {
                    foreach (ParamAssembly oParamAssembly in m_listParamAssembly)
                    {
                        listReturn.Add(oParamAssembly);
                    }
                }
                return listReturn;
            }
        }

        /// <summary>
        /// Link for this object
        /// </summary>
        public Link oLink
        {
            // Returns a copy so callers cannot change this object's stored address.
            get { return new Link(m_oLink); }
        }

        /// <summary>
        /// Get respource string
        /// </summary>
        public String strResourceName
        {
            get
            {
                // The result of this call is not used; the returned name depends only on the link.
                Helper.StringToResource(m_strGroupParamAssemblyName);
                return (oLink.GetResourceString() + "_GroupName");
            }
        }

        /// <summary>
        /// Tooltip of paramassembly
        /// </summary>
        public String strResourceToolTip
        {
            get
            {
                Helper.StringToResource(m_strGroupParamAssemblyName);
                return (oLink.GetResourceString() + "_GroupToolTip");
            }
        }

        /// <summary>
        /// Get parent object
        /// </summary>
        public SubDevice oParentSD
        {
            get { return m_oParentSD; }
        }
        #endregion Propertys

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="oInfo">Informatin provided by info parser</param>
        /// <param name="oParentSD">Container object</param>
        public GroupParamAssembly(InfoGroupParamAssembly oInfo, SubDevice oParentSD)
        {
            // input
            m_oParentSD = oParentSD;
            // calculation
            m_strGroupParamAssemblyName = oInfo.strGroupParamAssemblyName;
            m_listParamAssembly = new List<ParamAssembly>();
            // The parent must be set and have a link; its group and instance numbers are copied
            // into this link.
            Link oLinkParentSD = m_oParentSD.oLink;
            // flags
            m_bShow = false;
            m_bShowInt = false;
            m_bShowPW = false;
            m_bShowPWInt = false;
            m_oLink = new Link();
            m_oLink.uc1GroupSubDeviceID = oLinkParentSD.uc1GroupSubDeviceID;
            m_oLink.uc2SubDeviceInstance = oLinkParentSD.uc2SubDeviceInstance;
            // Levels 1 to 3 of the address are filled in; deeper levels stay at the Link default.
            m_oLink.uc3GroupParamAssemblyID = oInfo.ucGroupParamAssemblyID;
        }

        /// <summary>
        /// Search finder from link
        /// </summary>
        /// <param name="oLink">Outline information to identify object</param>
        /// <returns>Object or null</returns>
        public ParamAssembly GetParamAssembly(Link oLink)
        {
            ParamAssembly oReturn;
            lock (m_listParamAssembly)
            {
                // Matches on the param assembly instance only; the higher link levels were already
                // resolved by the caller.
                oReturn = m_listParamAssembly.Find(x => x.ucInstance == oLink.uc4ParamAssemblyInstance);
            }
            return oReturn;
        }

        // ----------------------------------------------------------------------
        // add
        // ----------------------------------------------------------------------

        /// <summary>
        /// Parameter afforded by the info parser in order to make a param assembly
        /// Adds new instance to list.
        /// </summary>
        /// <param name="oInfo">Information provided by the parser.</param>
        internal void AddParamAssembly(InfoParamAssembly oInfo)
        {
            lock (m_listParamAssembly)
            {
                // A duplicate instance number is ignored, so repeated parser messages do not
                // create doubles.
                if (m_listParamAssembly.Find(x => x.ucInstance == oInfo.ucInstance) == null)
                {
                    m_listParamAssembly.Add(new ParamAssembly(oInfo, this));
                    // The list is re-sorted after each add, so it always stays in ascending
                    // instance order.
                    m_listParamAssembly.Sort((x, y) => x.ucInstance.CompareTo(y.ucInstance));
                }
            }
        }

        /// <summary>
        /// Add a param to a param assembly. Params are being added in a two step
        /// process, because they have to sent to the wrapper as well as to the object
        /// in exactly the same order.
        /// </summary>
        /// <param name="oLink">name of object to add param to</param>
        /// <param name="oInfo">parameter to be pushed into that instance</param>
        internal void AddParam(Link oLink, InfoParam oInfo)
        {
            lock (m_listParamAssembly)
            {
                // Finding and adding under one lock keeps the param order in step with the order
                // of calls.
                ParamAssembly oParamAssembly = m_listParamAssembly.Find(x => x.ucInstance == oLink.uc4ParamAssemblyInstance);
                if (oParamAssembly != null)
                {
                    oParamAssembly.AddParam(oInfo);
                    // Flags are only OR-ed in here, so adding params can set flags but never clear
                    // them; UpdateAllFlags recomputes them from scratch.
                    UpdateFlags(oParamAssembly);
                }
            }
        }

        // ----------------------------------------------------------------------
        // flags
        // ----------------------------------------------------------------------

        /// <summary>
        /// Do I really have to show that object, if not is still should be visible
        /// </summary>
        /// <returns></returns>
        public Boolean ShowGroupParamAssembly()
        {
            // Visible if the plain flag is set, or if a restricted flag is set and the user has
            // the matching rights: password, internal, or both.
            bool bReturn = true;
            // Flag checks
            if (!m_bShow)
            {
                if (!m_bShowPW || !AllData.m_oAccessRights.bPassword)
                {
                    if (!m_bShowInt || !AllData.m_oAccessRights.bInternal)
                    {
                        if (!m_bShowPWInt || !AllData.m_oAccessRights.bPassword || !AllData.m_oAccessRights.bInternal)
                        {
                            bReturn = false;
                        }
                    }
                }
            }
            return (bReturn);
        }

        /// <summary>
        /// Reset bChanged flag of the given instance
        /// </summary>
        /// <param name="oLink">address to find object</param>
        internal void ClearChanged(Link oLink)
        {
            lock (m_listParamAssembly)
            {
                // Sets flags in all object instances of this class
                foreach (ParamAssembly oParamAssembly in m_listParamAssembly)
                {
                    // Instance 255 acts as a wildcard and clears every param assembly in the
                    // group.
                    if (oLink.uc4ParamAssemblyInstance == 255 || oLink.uc4ParamAssemblyInstance == oParamAssembly.oLink.uc4ParamAssemblyInstance)
                    {
                        oParamAssembly.ClearChanged(oLink);
                    }
                }
            }
        }

        /// <summary>
        /// Update visibility flags
        /// </summary>
        internal void UpdateAllFlags()
        {
            lock (m_listParamAssembly)
            {
                // Reset first, because UpdateFlags only ORs; without this a flag could never turn
                // false again.
                m_bShow = false;
                m_bShowPW = false;
                m_bShowInt = false;
                m_bShowPWInt = false;
                foreach (ParamAssembly oParamAssembly in m_listParamAssembly)
                {
                    // Children are recomputed before their flags are merged, so the group reflects
                    // their current state.
                    oParamAssembly.UpdateAllFlags();
                    UpdateFlags(oParamAssembly);
                }
            }
        }

        /// <summary>
        /// Refresh flags
        /// </summary>
        /// <param name="oPA">Paramassembly that has new flags.</param>
        internal void UpdateFlags(ParamAssembly oPA)
        {
            // OR-combining: the group is shown in a mode as soon as any child is shown in it.
            m_bShow |= oPA.bShow;
            m_bShowPW |= oPA.bShowPW;
            m_bShowInt |= oPA.bShowInt;
            m_bShowPWInt |= oPA.bShowPWInt;
        }
    }
}
