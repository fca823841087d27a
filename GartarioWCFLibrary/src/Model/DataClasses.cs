/*
 * Keeps client-side copies of data from the Gartario service: a rolling list of actual-value
 * samples with per-link extremes, a data-logger sample list, a parameter change history, and
 * static shared state. Each list class locks on its own private list, hands out copies from its
 * getters, and numbers new entries with a wrapping counter. It notifies subscribers through an
 * event carrying an info string and an entry ID, and trims old entries by a count cap and by age.
 * ActualValues decodes raw samples through the Param resolved for each link from
 * AllData.m_oLocationList, so that list must be able to resolve the links before an ActualValues
 * is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GartarioWCFLibrary.HelperClass;
using GartarioWCFLibrary;

namespace GartarioWCFLibrary.Model
{
    /// <summary>
    /// Holds a flag recording whether the last password check passed; bInternal and bWriteAll both
    /// report the same m_bDeveloper field.
    /// </summary>
    internal class AccessRights
    {
        private bool m_bPassword;
        private bool m_bDeveloper;
        public bool bPassword { get { return m_bPassword; } }
        public bool bInternal { get { return m_bDeveloper; } }
        public bool bWriteAll { get { return m_bDeveloper; } }
        /// <summary>
        /// Starts with the password flag cleared, because SetPassword with null arguments always
        /// yields false.
        /// </summary>
        internal AccessRights()
        {
            SetPassword(null, null);
        }

        /// <summary>
        /// Only assigns when the value differs; the end state is the same as a plain assignment.
        /// </summary>
        private void ChangePassword(bool bPW)
        {
            if (bPW != m_bPassword)
            {
                m_bPassword = bPW;
            }
        }

        /// <summary>
        /// Accepts the password only if, ignoring case, it equals strAssembly followed by the local
        /// day of month and hour, two digits each. For example, strAssembly "Abc" on the 5th at
        /// 14:xx expects "abc0514". The result is stored either way, so a failed or null call also
        /// clears an earlier success.
        /// </summary>
        internal bool SetPassword(string strPassword, string strAssembly)
        {
            bool bPW = false;

            if (strPassword != null && strAssembly != null)
            {
                string strHash;
                // DateTime.Now is local time, so the expected string follows the machine clock and
                // time zone and changes every hour, while the stored flag keeps its value until
                // the next call.
                DateTime oTimeNow = DateTime.Now;
                strHash = strPassword.ToLower();

                bPW = (strAssembly + oTimeNow.ToString("ddHH")).ToLower().Equals(strHash);
            }

            ChangePassword(bPW);

            return bPW;
        }
    }

    /// <summary>
    /// Represents actual values for all subscribed links on server. Order of parameters always matches order of subscription.
    /// </summary>
    public class ActualValues
    {
        /// <summary>
        /// Holds the port name given to the constructor, the same name used to resolve each link's
        /// Param.
        /// </summary>
        private string m_strLocation = "";
        /// <summary>
        /// Holds the last entry ID handed out; the first added entry gets 1, and after int.MaxValue
        /// the counter wraps to 0.
        /// </summary>
        private int m_intEntryCounter;

        /// <summary>
        /// m_listLink and m_listParam are parallel lists: index i of each describes position i of
        /// every incoming sample, in subscription order.
        /// </summary>
        private List<Link> m_listLink;
        private List<Param> m_listParam;
        /// <summary>
        /// Besides holding the samples, this list is the lock object for the getters of links and
        /// of the float extremes.
        /// </summary>
        private List<ParamSetEntry> m_listParamSetEntry;

        /// <summary>
        /// Per-link extremes kept as raw received values and decoded again through the Param on
        /// every sample, so comparisons happen in the parameter's decoded type rather than on the
        /// raw ulong.
        /// </summary>
        private ulong[] m_aulMinValue;
        private ulong[] m_aulMaxValue;

        /// <summary>
        /// Holds the same extremes as floats, which afMinValue and afMaxValue expose.
        /// </summary>
        private float[] m_afMinValue;
        private float[] m_afMaxValue;

        /// <summary>
        /// Each entry stays true until a link's first usable sample, which then sets both min and
        /// max regardless of the 0 and 1 starting values.
        /// </summary>
        private bool[] m_abFirstValue;

        /// <summary>
        /// Gives 86400 entries, one day of samples at one per second.
        /// </summary>
        private const int MAX_ENTRY = 24 * 3600; // 1 Hz

        /// <summary>
        /// Get the links
        /// </summary>
        public List<Link> listLink
        {
            // Returns a new list so callers can enumerate without holding the lock; the Link
            // objects themselves are shared, not copied.
            get
            {
                List<Link> listR = new List<Link>();

                lock (m_listParamSetEntry)
                {
                    foreach (Link oLink in m_listLink)
                    {
                        listR.Add(oLink);
                    }
                }

                return listR;
            }
        }

        /// <summary>
        /// Get the actual values data
        /// </summary>
        public List<ParamSetEntry> listParamSetEntry
        {
            // Takes a snapshot under the lock, so a caller's list does not change when AddEntry or
            // ClearEntrys runs later.
            get
            {
                List<ParamSetEntry> listR = new List<ParamSetEntry>();

                lock (m_listParamSetEntry)
                {
                    foreach (ParamSetEntry oParamSetEntry in m_listParamSetEntry)
                    {
                        listR.Add(oParamSetEntry);
                    }
                }

                return listR;
            }
        }

        /// <summary>
        /// Returns a clone taken under the list lock, so the caller's array is not updated by later
        /// samples.
        /// </summary>
        public float[] afMinValue
        {
            get
            {
                float[] clone;
                lock (m_listParamSetEntry)
                {
                    clone = (float[])m_afMinValue.Clone();
                }

                return clone;
            }
        }

        /// <summary>
        /// Like afMinValue, this returns a fresh copy on every read, so repeated reads allocate
        /// each time.
        /// </summary>
        public float[] afMaxValue
        {
            get
            {
                float[] clone;
                lock (m_listParamSetEntry)
                {
                    clone = (float[])m_afMaxValue.Clone();
                }

                return clone;
            }
        }

        public uint unMaxEntry
        {
            get
            {
                return MAX_ENTRY;
            }
        }

        /// <summary>
        /// Events for subscribing to changes of the actual values data
        /// </summary>
        public event EventHandler ActualValueChanged;

        /// <summary>
        /// Event args when actual values are changing (add, clear)
        /// </summary>
        public class ActualValueEventArgs : EventArgs
        {
            /// <summary>
            /// info is "ActualValueEntryAdded" with the new entry's ID, or
            /// "ActualValueEntryCleared" with -1.
            /// </summary>
            public string info;
            public int entryID;
            public ActualValueEventArgs(string myInfo, int myEntryID)
            {
                info = myInfo;
                entryID = myEntryID;
            }
        }
        /// <summary>
        /// Builds one Link and its resolved Param per element of oInfo.aucValue, keeping
        /// subscription order. It then sizes all extreme arrays to the link count, with a 0..1
        /// starting range and the first-value flag set.
        /// </summary>
        public ActualValues(GartarioServiceReference.InfoParamLinkList oInfo, string strPortName)
        {
            m_strLocation = strPortName;

            m_listLink = new List<Link>();
            m_listParam = new List<Param>();

            for (int count = 0; count < oInfo.aucValue.ToList().Count(); count++)
            {
                Link oLink = new Link(oInfo.aucValue[count]);
                // Resolves the Param through the shared location list by port name; CheckMinMax
                // later uses this Param to decode every raw value at the same index.
                Param oParam = AllData.m_oLocationList.GetParam(strPortName, oLink);

                m_listLink.Add(oLink);
                m_listParam.Add(oParam);
            }

            m_aulMinValue = new ulong[m_listLink.Count()];
            m_aulMaxValue = new ulong[m_listLink.Count()];
            m_afMinValue = new float[m_listLink.Count()];
            m_afMaxValue = new float[m_listLink.Count()];
            m_abFirstValue = new bool[m_listLink.Count()];
            for (int count = 0; count < m_listLink.Count(); count++)
            {
                m_aulMinValue[count] = 0;
                m_aulMaxValue[count] = 1;
                m_afMinValue[count] = 0;
                m_afMaxValue[count] = 1;
                m_abFirstValue[count] = true;
            }

            m_listParamSetEntry = new List<ParamSetEntry>();
        }

        /// <summary>
        /// Empties the list and raises a cleared event with ID -1 while still holding the lock. The
        /// extremes and the entry counter are kept, so IDs continue from where they were after a
        /// clear.
        /// </summary>
        internal void ClearEntrys()
        {
            lock (m_listParamSetEntry)
            {
                m_listParamSetEntry.Clear();
                // If a subscriber throws, the exception is logged and swallowed, so the clear
                // still counts as done.
                try
                {
                    if (ActualValueChanged != null)
                    {
                        ActualValueEventArgs oArgs = new ActualValueEventArgs("ActualValueEntryCleared", -1);
                        ActualValueChanged(this, oArgs);
                    }
                }
                catch (Exception err)
                {
                    Helper.ConsoleWriteLine("Exception ActualValueEntry.Clear: " + err.Message);
                }
            }
        }

        /// <summary>
        /// Updates the extremes from the sample first. A sample whose value count differs from the
        /// tracked count gets null back and is dropped, with no entry and no event.
        /// </summary>
        internal void AddEntry(GartarioServiceReference.InfoParamValueList oInfo)
        {
            float[] afValue;
            afValue = CheckMinMax(oInfo);
            if (afValue == null)
                return;

            lock (m_listParamSetEntry)
            {
                // Wraps before overflow: a counter at int.MaxValue becomes 0, and any other value
                // advances by one.
                if ((m_intEntryCounter >= int.MaxValue) || (m_intEntryCounter < 0))
                    m_intEntryCounter = 0;
                else
                    m_intEntryCounter++;


                m_listParamSetEntry.Add(new ParamSetEntry(oInfo, m_intEntryCounter));
                // Handlers run while the lock is held and already see the new entry; if one
                // throws, it is logged and the trimming below still runs.
                try
                {
                    if (ActualValueChanged != null)
                    {
                        ActualValueEventArgs oArgs = new ActualValueEventArgs("ActualValueEntryAdded", m_intEntryCounter);
                        ActualValueChanged(this, oArgs);
                    }
                }
                catch (Exception err)
                {
                    Helper.ConsoleWriteLine("Exception DataLogger.AddEntry: " + err.Message);
                }
                // An add can put the list at most one over the cap, so removing the single oldest
                // entry restores MAX_ENTRY.
                if (m_listParamSetEntry.Count > MAX_ENTRY)
                {
                    m_listParamSetEntry.RemoveAt(0);
                }

                // This loop trims by age. While more than 32 entries remain and the oldest is at
                // least one whole day older than the new sample, it drops the oldest. With 40
                // entries and the oldest 25 hours back, entries go until the oldest is under 24
                // hours old or only 32 remain. TimeSpan.Days truncates, so 23h59m counts as 0.
                ParamSetEntry oParamSetEntry = m_listParamSetEntry.First();
                while ((m_listParamSetEntry.Count > 32) && (oInfo.oDateTime.Subtract(oParamSetEntry.oDateTime).Days >= 1))
                {
                    m_listParamSetEntry.RemoveAt(0);
                    // First() cannot fail here because the loop only removes while more than 32
                    // entries exist.
                    oParamSetEntry = m_listParamSetEntry.First();
                }
            }
        }

        /// <summary>
        /// Decodes each raw ulong of the sample through its link's Param and widens the decoded
        /// value to float for the returned array. It also updates the raw and float extremes per
        /// link. The runtime type of the decoded minimum picks the branch, and all three decoded
        /// values are cast to that type.
        /// </summary>
        private float[] CheckMinMax(GartarioServiceReference.InfoParamValueList oInfo)
        {
            // If no extreme arrays exist yet, they are sized from the sample with the same 0..1
            // start the constructor uses.
            if (m_aulMinValue == null)
            {
                m_aulMinValue = new ulong[oInfo.aulValue.Count()];
                m_aulMaxValue = new ulong[oInfo.aulValue.Count()];
                m_afMinValue = new float[oInfo.aulValue.ToList().Count()];
                m_afMaxValue = new float[oInfo.aulValue.ToList().Count()];
                m_abFirstValue = new bool[oInfo.aulValue.Count()];
                for (int count = 0; count < oInfo.aulValue.ToList().Count(); count++)
                {
                    m_aulMinValue[count] = 0;
                    m_aulMaxValue[count] = 1;
                    m_afMinValue[count] = 0;
                    m_afMaxValue[count] = 1;
                    m_abFirstValue[count] = true;
                }
            }
            else if (m_aulMinValue.Count() != oInfo.aulValue.Count())
                return null;

            // Slots the switch below does not set, such as unknown types or rejected floats, stay
            // 0 in the result.
            float[] af = new float[oInfo.aulValue.Count()];

            for (int count = 0; count < oInfo.aulValue.ToList().Count(); count++)
            {
                // Indexes m_listParam by sample position, so the sample order must match the
                // subscription order.
                Param oParam = m_listParam.ElementAt(count);
                object oMin = oParam.GetValueFromValue(m_aulMinValue[count]);
                object oMax = oParam.GetValueFromValue(m_aulMaxValue[count]);

                object oActual = oParam.GetValueFromValue(oInfo.aulValue[count]);

                switch (Type.GetTypeCode(oMin.GetType()))
                {
                    case TypeCode.SByte:
                        {
                            // Every branch follows the same pattern. A first sample of 5 sets min
                            // and max to 5 and clears the first flag; a later 3 lowers only min,
                            // and a later 9 raises only max.
                            if (((sbyte)oMin > (sbyte)oActual) || m_abFirstValue[count])
                            {
                                // The raw value is stored alongside the float so the next
                                // comparison can decode it again in the parameter's type.
                                m_aulMinValue[count] = oInfo.aulValue[count];
                                m_afMinValue[count] = (sbyte)oActual;
                            }
                            if (((sbyte)oMax < (sbyte)oActual) || m_abFirstValue[count])
                            {
                                m_aulMaxValue[count] = oInfo.aulValue[count];
                                m_afMaxValue[count] = (sbyte)oActual;
                            }
                            af[count] = (sbyte)oActual;
                            m_abFirstValue[count] = false;
                            break;
                        }
                    case TypeCode.Byte:
                        {
                            if (((byte)oMin > (byte)oActual) || m_abFirstValue[count])
                            {
                                m_aulMinValue[count] = oInfo.aulValue[count];
                                m_afMinValue[count] = (byte)oActual;
                            }
                            if (((byte)oMax < (byte)oActual) || m_abFirstValue[count])
                            {
                                m_aulMaxValue[count] = oInfo.aulValue[count];
                                m_afMaxValue[count] = (byte)oActual;
                            }
                            af[count] = (byte)oActual;
                            m_abFirstValue[count] = false;
                            break;
                        }
                    case TypeCode.Int16:
                        {
                            if (((Int16)oMin > (Int16)oActual) || m_abFirstValue[count])
                            {
                                m_aulMinValue[count] = oInfo.aulValue[count];
                                m_afMinValue[count] = (Int16)oActual;
                            }
                            if (((Int16)oMax < (Int16)oActual) || m_abFirstValue[count])
                            {
                                m_aulMaxValue[count] = oInfo.aulValue[count];
                                m_afMaxValue[count] = (Int16)oActual;
                            }
                            af[count] = (Int16)oActual;
                            m_abFirstValue[count] = false;
                            break;
                        }
                    case TypeCode.UInt16:
                        {
                            if (((UInt16)oMin > (UInt16)oActual) || m_abFirstValue[count])
                            {
                                m_aulMinValue[count] = oInfo.aulValue[count];
                                m_afMinValue[count] = (UInt16)oActual;
                            }
                            if (((UInt16)oMax < (UInt16)oActual) || m_abFirstValue[count])
                            {
                                m_aulMaxValue[count] = oInfo.aulValue[count];
                                m_afMaxValue[count] = (UInt16)oActual;
                            }
                            af[count] = (UInt16)oActual;
                            m_abFirstValue[count] = false;
                            break;
                        }
                    case TypeCode.Int32:
                        {
                            if (((Int32)oMin > (Int32)oActual) || m_abFirstValue[count])
                            {
                                m_aulMinValue[count] = oInfo.aulValue[count];
                                m_afMinValue[count] = (Int32)oActual;
                            }
                            if (((Int32)oMax < (Int32)oActual) || m_abFirstValue[count])
                            {
                                m_aulMaxValue[count] = oInfo.aulValue[count];
                                m_afMaxValue[count] = (Int32)oActual;
                            }
                            af[count] = (Int32)oActual;
                            m_abFirstValue[count] = false;
                            break;
                        }
                    case TypeCode.UInt32:
                        {
                            if (((UInt32)oMin > (UInt32)oActual) || m_abFirstValue[count])
                            {
                                m_aulMinValue[count] = oInfo.aulValue[count];
                                m_afMinValue[count] = (UInt32)oActual;
                            }
                            if (((UInt32)oMax < (UInt32)oActual) || m_abFirstValue[count])
                            {
                                m_aulMaxValue[count] = oInfo.aulValue[count];
                                m_afMaxValue[count] = (UInt32)oActual;
                            }
                            af[count] = (UInt32)oActual;
                            m_abFirstValue[count] = false;
                            break;
                        }
                    case TypeCode.Int64:
                        {
                            if (((Int64)oMin > (Int64)oActual) || m_abFirstValue[count])
                            {
                                m_aulMinValue[count] = oInfo.aulValue[count];
                                m_afMinValue[count] = (Int64)oActual;
                            }
                            if (((Int64)oMax < (Int64)oActual) || m_abFirstValue[count])
                            {
                                m_aulMaxValue[count] = oInfo.aulValue[count];
                                m_afMaxValue[count] = (Int64)oActual;
                            }
                            af[count] = (Int64)oActual;
                            m_abFirstValue[count] = false;
                            break;
                        }
                    case TypeCode.UInt64:
                        {
                            if (((UInt64)oMin > (UInt64)oActual) || m_abFirstValue[count])
                            {
                                m_aulMinValue[count] = oInfo.aulValue[count];
                                m_afMinValue[count] = (UInt64)oActual;
                            }
                            if (((UInt64)oMax < (UInt64)oActual) || m_abFirstValue[count])
                            {
                                m_aulMaxValue[count] = oInfo.aulValue[count];
                                m_afMaxValue[count] = (UInt64)oActual;
                            }
                            af[count] = (UInt64)oActual;
                            m_abFirstValue[count] = false;
                            break;
                        }
                    case TypeCode.Single:
                        {
                            // NaN and infinities are skipped entirely: the extremes and the first
                            // flag stay as they were, and the returned slot stays 0.
                            if (Single.IsNaN((Single)oActual) || Single.IsInfinity((Single)oActual))
                                break;
                            if ((Single)oMin > (Single)oActual || m_abFirstValue[count])
                            {
                                m_aulMinValue[count] = oInfo.aulValue[count];
                                m_afMinValue[count] = (Single)oActual;
                            }
                            if ((Single)oMax < (Single)oActual || m_abFirstValue[count])
                            {
                                m_aulMaxValue[count] = oInfo.aulValue[count];
                                m_afMaxValue[count] = (Single)oActual;
                            }
                            af[count] = (Single)oActual;
                            m_abFirstValue[count] = false;
                            break;
                        }
                    default:
                        {
                            // Unsupported types get a fixed 0..1 float range and 0 in the returned
                            // array; their raw extremes are not touched.
                            m_afMinValue[count] = 0;
                            m_afMaxValue[count] = 1;
                            m_abFirstValue[count] = false;
                            break;
                        }
                }
            }
            return af;
        }
    }

    /// <summary>
    /// Holds process-wide static state shared by the model classes.
    /// </summary>
    internal static class AllData
    {
        /// <summary>
        /// ActualValues uses this to resolve each Link to a Param for a given port.
        /// </summary>
        internal static LocationList m_oLocationList = new LocationList();

        /// <summary>
        /// Holds the single shared AccessRights instance, which starts with the password flag
        /// cleared.
        /// </summary>
        internal static AccessRights m_oAccessRights = new AccessRights();

        /// <summary>
        /// Both timestamps start at type initialization and are read and written only under m_oLock
        /// through the properties below.
        /// </summary>
        private static DateTime m_oDateTimeServerBuild = DateTime.Now;
        private static DateTime m_oDateTimeLastInfo = DateTime.Now;

        internal static DateTime oDateTimeLastInfo
        {
            get
            {
                DateTime oRet;
                lock (m_oLock)
                {
                    oRet = m_oDateTimeLastInfo;
                }

                return oRet;
            }

            set
            {
                lock (m_oLock)
                {
                    m_oDateTimeLastInfo = value;
                }
            }
        }

        internal static DateTime oDateTimeServerBuild
        {
            get
            {
                DateTime oRet;
                lock (m_oLock)
                {
                    oRet = m_oDateTimeServerBuild;
                }

                return oRet;
            }

            set
            {
                lock (m_oLock)
                {
                    m_oDateTimeServerBuild = value;
                }
            }
        }

        /// <summary>
        /// Holds the model-change callback slot; it is null until something assigns it.
        /// </summary>
        public static ModelChanged MyModelChanged = null;

        public delegate void ModelChanged(string myInfo, string strLocation, Link oLink);

        /// <summary>
        /// Static initializers all finish before any property is used, so declaring the lock after
        /// the fields it guards does not matter.
        /// </summary>
        private static object m_oLock = new object();
    }

    /// <summary>
    /// Represents parameter history data on server. The list contains a special log entry type "save" which indicates that parameters were stored to hard disk on server at that moment.
    /// </summary>
    public class ChangeHistory
    {
        /// <summary>
        /// Keeps entries oldest first; the list is also the lock object for every access to it.
        /// </summary>
        private List<ParamChangeEntry> m_listParamChangeEntry;
        /// <summary>
        /// Follows the same wrapping rule as ActualValues: the first entry gets ID 1, and the
        /// counter goes back to 0 after int.MaxValue.
        /// </summary>
        private int m_intEntryCounter = 0;

        /// <summary>
        /// Caps the history at 500 entries.
        /// </summary>
        private const int MAX_ENTRY = 500;

        /// <summary>
        /// info is "ChangeHistoryEntryAdded", "ChangeHistoryEntryRemoved" with the ID of the entry
        /// about to go, or "ChangeHistoryEntryCleared" with -1.
        /// </summary>
        public event EventHandler ChangeHistoryChanged;

        /// <summary>
        /// Get the parameter history data
        /// </summary>
        public List<ParamChangeEntry> listParamChangeEntry
        {
            // Copies under the lock so callers can enumerate while new changes are being added.
            get
            {
                List<ParamChangeEntry> listR = new List<ParamChangeEntry>();

                lock (m_listParamChangeEntry)
                {
                    foreach (ParamChangeEntry oParamChangeEntry in m_listParamChangeEntry)
                    {
                        listR.Add(oParamChangeEntry);
                    }
                }

                return listR;
            }
        }

        public uint unMaxEntry
        {
            get
            {
                return MAX_ENTRY;
            }
        }

        /// <summary>
        /// Event args when parameter history data is changing (add, remove)
        /// </summary>
        public class ChangeHistoryEventArgs : EventArgs
        {
            public string info;
            public int entryID;
            public ChangeHistoryEventArgs(string myInfo, int myEntryID)
            {
                info = myInfo;
                entryID = myEntryID;
            }
        }

        public ChangeHistory()
        {
            m_listParamChangeEntry = new List<ParamChangeEntry>();
        }

        /// <summary>
        /// Clears the list and raises the cleared event with ID -1 inside the lock; a throwing
        /// handler is logged and ignored.
        /// </summary>
        internal void ClearEntrys()
        {
            lock (m_listParamChangeEntry)
            {
                m_listParamChangeEntry.Clear();
                try
                {
                    if (ChangeHistoryChanged != null)
                    {
                        ChangeHistoryEventArgs oArgs = new ChangeHistoryEventArgs("ChangeHistoryEntryCleared", -1);
                        ChangeHistoryChanged(this, oArgs);
                    }
                }
                catch (Exception err)
                {
                    Helper.ConsoleWriteLine("Exception ChangeHistory.Clear: " + err.Message);
                }
            }
        }

        /// <summary>
        /// Records nothing if either parameter is null or either one's property carries the
        /// actual-value flag, so only parameters without that flag reach the history.
        /// </summary>
        internal void AddEntry(DateTime oDateTime, Param oParamOld, Param oParamNew)
        {
            if ((oParamOld == null) || (oParamNew == null))
                return;

            if (oParamOld.oProperty.bActualValue || oParamNew.oProperty.bActualValue)
                return;

            lock (m_listParamChangeEntry)
            {
                // Entry IDs advance by one per recorded change and wrap to 0 after int.MaxValue.
                if ((m_intEntryCounter >= int.MaxValue) || (m_intEntryCounter < 0))
                    m_intEntryCounter = 0;
                else
                    m_intEntryCounter++;

                m_listParamChangeEntry.Add(new ParamChangeEntry(oDateTime, oParamOld, oParamNew, m_intEntryCounter));
                // Handlers run with the lock held; an exception from them is logged and does not
                // stop the cap and age trimming.
                try
                {
                    if (ChangeHistoryChanged != null)
                    {
                        ChangeHistoryEventArgs oArgs = new ChangeHistoryEventArgs("ChangeHistoryEntryAdded", m_intEntryCounter);
                        ChangeHistoryChanged(this, oArgs);
                    }
                }
                catch (Exception err)
                {
                    Helper.ConsoleWriteLine("Exception ChangeHistory.AddEntry: " + err.Message);
                }
                // One add can exceed the cap by at most one, so one removal is enough.
                if (m_listParamChangeEntry.Count > MAX_ENTRY)
                {
                    m_listParamChangeEntry.RemoveAt(0);
                }

                // This is the same age trim as ActualValues, keeping at least 32 entries. Each
                // removal is announced first, with the ID of the entry still at index 0, while
                // that entry is still in the list.
                ParamChangeEntry oParamChangeEntry = m_listParamChangeEntry.First();
                while ((m_listParamChangeEntry.Count > 32) && (oDateTime.Subtract(oParamChangeEntry.oDateTime).Days >= 1))
                {
                    try
                    {
                        if (ChangeHistoryChanged != null)
                        {
                            ChangeHistoryEventArgs oArgs = new ChangeHistoryEventArgs("ChangeHistoryEntryRemoved", m_listParamChangeEntry[0].intEntryID);
                            ChangeHistoryChanged(this, oArgs);
                        }
                    }
                    catch (Exception err)
                    {
                        Helper.ConsoleWriteLine("Exception ChangeHistory.RemoveEntry: " + err.Message);
                    }

                    m_listParamChangeEntry.RemoveAt(0);
                    oParamChangeEntry = m_listParamChangeEntry.First();
                }
            }
        }
    }

    /// <summary>
    /// Represents data logger history data on server. Two special log entries are included:
    /// 1) "on" indicates that data logger was switched on
    /// 2) "off" inditcates that data logger was switched off
    /// The log data contains parameter values (not values from parameter history)
    /// </summary>
    public class DataLogger
    {
        /// <summary>
        /// Holds links in subscription order, fixed by the constructor; the listLink getter copies
        /// them without locking.
        /// </summary>
        private List<Link> m_listLink;
        /// <summary>
        /// Keeps samples oldest first; the list is also the lock object for every access.
        /// </summary>
        private List<ParamSetEntry> m_listParamSetEntry;
        private int m_intEntryCounter = 0;
        /// <summary>
        /// Caps the logger at 1000 samples.
        /// </summary>
        private const int MAX_ENTRY = 1000;

        /// <summary>
        /// Get the links
        /// </summary>
        public List<Link> listLink
        {
            get
            {
                List<Link> listR = new List<Link>();

                foreach (Link oLink in m_listLink)
                {
                    listR.Add(oLink);
                }

                return listR;
            }
        }

        /// <summary>
        /// Get the data logger history data
        /// </summary>
        public List<ParamSetEntry> listParamSetEntry
        {
            get
            {
                List<ParamSetEntry> listR = new List<ParamSetEntry>();

                lock (m_listParamSetEntry)
                {
                    foreach (ParamSetEntry oParamSetEntry in m_listParamSetEntry)
                    {
                        listR.Add(oParamSetEntry);
                    }
                }

                return listR;
            }
        }

        public uint unMaxEntry
        {
            get
            {
                return MAX_ENTRY;
            }
        }

        /// <summary>
        /// Events for subscribing to changes of the data logger data
        /// </summary>
        public event EventHandler DataLoggerChanged;

        /// <summary>
        /// Event args when data logger data are changing (add, remove, clear)
        /// </summary>
        public class DataLoggerEventArgs : EventArgs
        {
            /// <summary>
            /// info is "DataLoggerEntryAdded", "DataLoggerEntryRemoved" or
            /// "DataLoggerEntryCleared"; entryID is the affected entry, or -1 for a clear.
            /// </summary>
            public string info;
            public int entryID;
            public DataLoggerEventArgs(string myInfo, int myEntryID)
            {
                info = myInfo;
                entryID = myEntryID;
            }
        }

        /// <summary>
        /// Creates one Link per element of oInfo.aucValue. Unlike ActualValues, it resolves no
        /// Param and tracks no extremes.
        /// </summary>
        public DataLogger(GartarioServiceReference.InfoParamLinkList oInfo)
        {
            m_listLink = new List<Link>();

            for (int count = 0; count < oInfo.aucValue.ToList().Count(); count++)
            {
                m_listLink.Add(new Link(oInfo.aucValue[count]));
            }

            m_listParamSetEntry = new List<ParamSetEntry>();
        }

        /// <summary>
        /// Stores every sample as received, without decoding, then raises an added event with the
        /// new ID. Unlike ActualValues, it also announces every removal, both from the cap and from
        /// the age trim.
        /// </summary>
        internal void AddEntry(GartarioServiceReference.InfoParamValueList oInfo)
        {
            lock (m_listParamSetEntry)
            {
                // Uses the same counter rule as the other lists: the first ID is 1, and the
                // counter wraps to 0 after int.MaxValue.
                if ((m_intEntryCounter >= int.MaxValue) || (m_intEntryCounter < 0))
                    m_intEntryCounter = 0;
                else
                    m_intEntryCounter++;


                m_listParamSetEntry.Add(new ParamSetEntry(oInfo, m_intEntryCounter));
                try
                {
                    if (DataLoggerChanged != null)
                    {
                        DataLoggerEventArgs oArgs = new DataLoggerEventArgs("DataLoggerEntryAdded", m_intEntryCounter);
                        DataLoggerChanged(this, oArgs);
                    }
                }
                catch (Exception err)
                {
                    Helper.ConsoleWriteLine("Exception DataLogger.AddEntry: " + err.Message);
                }
                // When over the cap, subscribers get the removal event with the oldest ID while
                // that entry is still in the list; then it is removed.
                if (m_listParamSetEntry.Count > MAX_ENTRY)
                {
                    try
                    {
                        if (DataLoggerChanged != null)
                        {
                            DataLoggerEventArgs oArgs = new DataLoggerEventArgs("DataLoggerEntryRemoved", m_listParamSetEntry[0].intEntryID);
                            DataLoggerChanged(this, oArgs);
                        }
                    }
                    catch (Exception err)
                    {
                        Helper.ConsoleWriteLine("Exception DataLogger.RemoveEntry: " + err.Message);
                    }
                    m_listParamSetEntry.RemoveAt(0);
                }

                // Same age trim as the other lists: with more than 32 entries, it drops each entry
                // that is at least one whole day older than the new sample, announcing each one
                // first.
                ParamSetEntry oParamSetEntry = m_listParamSetEntry.First();
                while ((m_listParamSetEntry.Count > 32) && (oInfo.oDateTime.Subtract(oParamSetEntry.oDateTime).Days >= 1))
                {
                    try
                    {
                        if (DataLoggerChanged != null)
                        {
                            DataLoggerEventArgs oArgs = new DataLoggerEventArgs("DataLoggerEntryRemoved", m_listParamSetEntry[0].intEntryID);
                            DataLoggerChanged(this, oArgs);
                        }
                    }
                    catch (Exception err)
                    {
                        Helper.ConsoleWriteLine("Exception DataLogger.RemoveEntry: " + err.Message);
                    }
                    m_listParamSetEntry.RemoveAt(0);
                    oParamSetEntry = m_listParamSetEntry.First();
                }

            }
        }

        /// <summary>
        /// Clears the list and raises the cleared event with ID -1 inside the lock. The handler
        /// call has no try/catch here, so an exception from it reaches the caller after the list is
        /// already empty.
        /// </summary>
        internal void ClearEntrys()
        {
            lock (m_listParamSetEntry)
            {
                m_listParamSetEntry.Clear();
                DataLoggerEventArgs oArgs = new DataLoggerEventArgs("DataLoggerEntryCleared", -1);
                if (DataLoggerChanged != null)
                {
                    DataLoggerChanged(this, oArgs);
                }
            }
        }
    }
}
