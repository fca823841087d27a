/*
 * Keeps a data logger's links, copied on construction, and a history of at most 64 ParamSetEntry
 * records in arrival order. The two entry-number fields are plain public state that ClearEntrys
 * resets together with the history. bExist reports whether any link was supplied.
 */
using System.Collections.Generic;

using GartarioServiceLibrary.Data;
using GartarioServiceLibrary.HelperClass;

namespace GartarioServiceLibrary.Management.Model
{
    public class DataLogger
    {
        List<Link> m_listLink;
        public List<Link> listLink
        {
            get
            {
                List<Link> listCopy = new List<Link>();

                foreach (Link oLink in m_listLink)
                {
                    listCopy.Add(oLink);
                }

                return listCopy;
            }
        }

        List<ParamSetEntry> m_listParamSetEntry;
        /// <summary>
        /// Returns a snapshot taken under the lock; the entries themselves are shared, not copied.
        /// </summary>
        public List<ParamSetEntry> listParamSetEntry
        {
            get 
            {
                List<ParamSetEntry> listCopy = new List<ParamSetEntry>();

                lock (m_listParamSetEntry)
                {
                    foreach (ParamSetEntry oEntry in m_listParamSetEntry)
                    {
                        listCopy.Add(oEntry);
                    }
                }


                return listCopy; 
            }
        }

        public ulong ulNextEntryNo;
        public ulong ulMaxEntryNo;

        public bool bExist
        {
            get
            {
                return m_listLink.Count > 0;
            }
        }


        public DataLogger(List<Link> listLinkNew)
        {
            m_listLink = new List<Link>();
            if (listLinkNew != null)
            {
                foreach (Link oLink in listLinkNew)
                {
                    m_listLink.Add(new Link(oLink));
                }
            }


            m_listParamSetEntry = new List<ParamSetEntry>();
        }


        internal void AddEntry(ParamSetEntry oNewEntry)
        {
            lock (m_listParamSetEntry)
            {
                m_listParamSetEntry.Add(oNewEntry);

                // Adding the 65th entry drops index 0, so only the newest 64 remain.
                if (m_listParamSetEntry.Count > 64)
                {
                    m_listParamSetEntry.RemoveAt(0);
                }
            }
        }


        /// <summary>
        /// Clears the history and zeroes both entry numbers inside one lock, so this cannot
        /// interleave with AddEntry or the list getter.
        /// </summary>
        internal void ClearEntrys()
        {
            lock (m_listParamSetEntry)
            {
                m_listParamSetEntry.Clear();

                ulNextEntryNo = 0;
                ulMaxEntryNo = 0;
            }
        }
    }
}
