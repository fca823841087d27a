/*
 * Holds the Param objects of one parameter assembly and finds, adds and resets them by the
 * parameter ID in byte 5 of a Link. Its own Link is built from the parent's, with byte 4 set to
 * the instance and byte 5 set to 255, the value ClearChanged treats as all parameters.
 */
using System.Collections.Generic;
using GartarioServiceLibrary.Data;

namespace GartarioServiceLibrary.Management.Model
{
    public class ParamAssembly
    {
        public byte ucInstance { get { return m_oLink.uc4ParamAssemblyInstance; } }

        string m_strInstanceName;
        public string strInstanceName { get { return m_strInstanceName; } }

        List<Param> m_listParam;
        public List<Param> listParam
        {
            get
            {
                // Copied under the lock, so callers can iterate while parameters are being added.
                List<Param> newList = new List<Param>();
                lock (m_listParam)
                {
                    foreach (Param oParam in m_listParam)
                    {
                        newList.Add(oParam);
                    }
                }
                return newList;
            }
        }

        Link m_oLink;
        /// <summary>
        /// Hands out a new Link built from the stored one, not the stored instance itself.
        /// </summary>
        public Link oLink { get { return new Link(m_oLink); } }

        public ParamAssembly(InfoParamAssembly oInfo, Link oLinkParent)
        {
            m_strInstanceName = oInfo.strInstanceName;
            m_listParam = new List<Param>();
            m_oLink = new Link(oLinkParent);
            m_oLink.uc4ParamAssemblyInstance = oInfo.ucInstance;
            m_oLink.uc5ParamID = 255;
        }

        /// <summary>
        /// Sucht nach dem Param
        /// </summary>
        /// <param name="oLink">enthält ParamID</param>
        /// <returns> gefundenes oder null</returns>
        internal Param GetParam(Link oLink)
        {
            Param oParam;

            lock (m_listParam)
            {
                // Compares the link's byte 5 with each Param's ucParamID and returns null when
                // none match.
                oParam = m_listParam.Find(delegate (Param e) { return e.ucParamID == oLink.uc5ParamID; });
            }
            return oParam;
        }

        internal void AddParam(InfoParam oInfo)
        {
            lock (m_listParam)
            {
                // A Param whose ID is already present is ignored, and the first one stays.
                if (m_listParam.Find(delegate (Param e) { return e.ucParamID == oInfo.ucParamID; }) == null)
                {
                    // Passes the oLink property, so the new Param gets its own Link object built
                    // from this assembly's Link.
                    Param oParam = new Param(oInfo, oLink);
                    m_listParam.Add(oParam);
                }
            }
        }

        /// <summary>
        /// Löscht die als geändert markierten Params
        /// </summary>
        ///<param name="oLink">ParamID 0xFF für alle Parameter</param>
        internal void ClearChanged(Link oLink)
        {
            lock (m_listParam)
            {
                foreach (Param oParam in m_listParam)
                {
                    // Parameters are selected by the ParamID in their own Link, not by ucParamID.
                    if (oLink.uc5ParamID == 255 || oLink.uc5ParamID == oParam.oLink.uc5ParamID)
                    {
                        oParam.ClearChanged();
                    }
                }
            }
        }
    }
}
