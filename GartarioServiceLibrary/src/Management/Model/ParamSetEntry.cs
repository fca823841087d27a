/*
 * Stores a time stamp and an array of ulong values copied at construction.
 */
using System;
using System.Linq;
using GartarioServiceLibrary.HelperClass;
using GartarioServiceLibrary.Management.Model;
using GartarioServiceLibrary.Data;

namespace GartarioServiceLibrary.Management.Model
{
    public class ParamSetEntry
    {
        public System.DateTime m_oDateTime;
        public System.DateTime oDateTime { get { return m_oDateTime; } }

        ulong[] m_aulValue;
        /// <summary>
        /// Returns a clone, so changing the returned array leaves the stored values untouched.
        /// </summary>
        public ulong[] aulValue { get { return (ulong[])m_aulValue.Clone(); } }

        public ParamSetEntry(System.DateTime oDateTime, ulong[] aulValue)
        {
            m_oDateTime = oDateTime;

            // A null array becomes an empty one; otherwise the elements are copied one by one, so
            // later changes to the caller's array do not reach this entry.
            if (aulValue == null)
            {
                m_aulValue = new ulong[0];
            }
            else
            {
                m_aulValue = new ulong[aulValue.Count()];
                for (int Num = 0; Num < aulValue.Count(); Num++)
                {
                    m_aulValue[Num] = aulValue[Num];
                }
            }
        }
    }
}
