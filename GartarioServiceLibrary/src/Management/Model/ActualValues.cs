/*
 * Holds the links and telegram descriptions used for reading actual values, plus a rolling history
 * of ParamSetEntry records fed by AddEntry. The constructor deep-copies links through the Link
 * copy constructor but keeps telegram objects by reference. Each public list property returns a
 * new list, and the history and telegram copies are built under the same lock that AddEntry holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GartarioServiceLibrary.Data;
using GartarioServiceLibrary.HelperClass;
using GartarioServiceLibrary.Management;

namespace GartarioServiceLibrary.Management.Model
{
    public class ActualValuesTelegram
    {
        public Link oLink;
        public int nAssemblyParamCount;
        public List<int> listPos;
        public int nDataSetPos;
    }


    public class ActualValues 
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
        /// Returns a snapshot of the history in insertion order, oldest first; the entries
        /// themselves are shared, not copied.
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

        List<ActualValuesTelegram> m_listTelegram;
        public List<ActualValuesTelegram> listTelegram
        {
            get
            {
                List<ActualValuesTelegram> listCopy = new List<ActualValuesTelegram>();

                lock (m_listParamSetEntry)
                {
                    foreach (ActualValuesTelegram oValue in m_listTelegram)
                    {
                        listCopy.Add(oValue);
                    }
                }


                return listCopy;
            }
        }

        public ActualValues(List<Link> listLinkNew, List<ActualValuesTelegram> listTelegramNew)
        {
            m_listLink = new List<Link>();
            if (listLinkNew != null)
            {
                foreach (Link oLink in listLinkNew)
                {
                    m_listLink.Add(new Link(oLink));
                }
            }


            m_listTelegram = new List<ActualValuesTelegram>();
            if (listTelegramNew != null)
            {
                foreach (ActualValuesTelegram oValue in listTelegramNew)
                {
                    m_listTelegram.Add(oValue);
                }
            }


            m_listParamSetEntry = new List<ParamSetEntry>();
        }


        /// <summary>
        /// Appends the entry and then trims from the front, so index 0 always holds the oldest
        /// entry still kept.
        /// </summary>
        internal void AddEntry(ParamSetEntry oNewEntry)
        {
            lock (m_listParamSetEntry)
            {
                m_listParamSetEntry.Add(oNewEntry);

                // Hard cap: adding the 1001st entry drops the oldest one.
                if (m_listParamSetEntry.Count > 1000)
                {
                    m_listParamSetEntry.RemoveAt(0);
                }

                ParamSetEntry oEntry = m_listParamSetEntry.First();
                // Age trimming keeps at least 32 entries and stops at the first entry younger than
                // 15 minutes. For example, 40 entries whose first 10 are older than 15 minutes
                // lose 8 and leave 32. First() cannot fail here because an entry was just added.
                while ((m_listParamSetEntry.Count > 32) && (DateTime.Now.Subtract(oEntry.oDateTime).TotalMinutes >= 15))
                {
                    m_listParamSetEntry.RemoveAt(0);

                    oEntry = m_listParamSetEntry.First();
                }
            }
        }
    }
}
