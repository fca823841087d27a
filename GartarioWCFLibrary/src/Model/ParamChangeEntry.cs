/*
 * Records one parameter change: when it happened, the Param before and after, and an entry ID. The
 * constructor stores, and both getters return, new Param objects built from the given ones, so the
 * entry neither keeps nor hands out the caller's instances.
 */
using System;

namespace GartarioWCFLibrary.Model
{
    public class ParamChangeEntry
    {
        #region Memberattribute

        /// <summary>
        /// Public field, so the timestamp can be overwritten directly, unlike the other members,
        /// which are read-only.
        /// </summary>
        public DateTime m_oDateTime;
        private Param m_oParamOld;
        private Param m_oParamNew;
        /// <summary>
        /// Assigned by the caller; this class does not check it for uniqueness.
        /// </summary>
        private int m_intEntryID;

        #endregion

        #region Properties
        public DateTime oDateTime
        {
            get { return m_oDateTime; }
        }

        public Param oParamOld
        {
            get { return new Param(m_oParamOld); }
        }

        public Param oParamNew
        {
            get { return new Param(m_oParamNew); }
        }

        public int intEntryID
        {
            get { return m_intEntryID; }
        }
        #endregion

        #region Konstruktoren

        /// <summary>
        /// Erzeugt einen ParamChangeEntry
        /// </summary>
        /// <param name="oDateTime">Zeit des Datenempfangs/Änderung</param>
        /// <param name="oParamOld">Alter Wert</param>
        /// <param name="oParamNew">Neuer Wert</param>
        public ParamChangeEntry(DateTime oDateTime, Param oParamOld, Param oParamNew, int intEntryID)
        {
            m_oDateTime = oDateTime;
            m_oParamOld = new Param(oParamOld);
            m_oParamNew = new Param(oParamNew);
            m_intEntryID = intEntryID;
        }

        #endregion
    }
}
