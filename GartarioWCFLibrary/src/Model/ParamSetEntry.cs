using System;
using GartarioWCFLibrary.GartarioServiceReference;

namespace GartarioWCFLibrary.Model
{
    /// <summary>
    /// One received value list with its time; the float values are present only when the second
    /// constructor was used, otherwise afValue is null.
    /// </summary>
    public class ParamSetEntry
    {
        #region Memberattribute

        private DateTime m_oDateTime;
        private UInt64[] m_aulValue;
        private float[] m_afValue;
        private int m_intEntryID;

        #endregion

        #region Properties

        /// <summary>
        /// Zeit des Datenempfangs
        /// </summary>
        public DateTime oDateTime
        {
            get { return m_oDateTime; }
        }

        /// <summary>
        /// Clont den Wert, wird der Wert auf ulong zugegriffen
        /// </summary>
        public UInt64[] aulValue
        {
            get
            {
                if (m_aulValue != null)
                {
                    // Clones on every read so callers cannot modify the stored values; a null
                    // array stays null.
                    return (UInt64[])m_aulValue.Clone();
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Clont den Wert, wird der Wert auf float zugegriffen
        /// </summary>
        public float[] afValue
        {
            get
            {
                if (m_afValue != null)
                {
                    return (float[])m_afValue.Clone();
                }
                else
                {
                    return null;
                }
            }
        }

        public int intEntryID
        {
            get { return m_intEntryID; }
        }

        #endregion

        #region Konstruktoren

        /// <summary>
        /// Erzeugt einen ParamSetEntry von einem ParamValueList
        /// </summary>
        /// <param name="oInfo">Anzeigewert</param>
        public ParamSetEntry(InfoParamValueList oInfo, int intEntryID)
        {
            //Zeit und Wert setzen
            m_oDateTime = oInfo.oDateTime;
            // The array is stored without cloning, so it is shared with oInfo; only the getters
            // hand out copies.
            m_aulValue = oInfo.aulValue;
            m_intEntryID = intEntryID;
        }

        /// <summary>
        /// Erzeugt einen ParamSetEntry von einem ParamValueList
        /// </summary>
        /// <param name="oInfo">Anzeigewert</param>
        /// <param name="afInValue">fValue</param>
        public ParamSetEntry(InfoParamValueList oInfo, int intEntryID, float[] afInValue)
        {
            //Zeit und Wert setzen
            m_oDateTime = oInfo.oDateTime;
            m_aulValue = oInfo.aulValue;
            // The float array is also stored as passed, and its length is not checked against
            // aulValue.
            m_afValue = afInValue;
            m_intEntryID = intEntryID;
        }

        #endregion

    }
}
