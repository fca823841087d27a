/*
 * Models one device parameter whose default, minimum, maximum and current value arrive as raw
 * 64-bit words. Their meaning comes from the Property type and unit: GetObject turns a raw word
 * into a typed value, the converters turn typed values into display text and parse user input
 * back. Parameters can be chained through previous and next links, so multi-word values such as
 * character strings and MAC addresses are assembled from several parameters. Changed flags and
 * change events travel back along that chain. Instances are built from service InfoParam data and
 * updated through ValueChanged and AllChanged.
 */
using System;
using System.Linq;
using GartarioWCFLibrary.GartarioServiceReference;
using System.Net;
using System.Net.NetworkInformation;
using System.Collections.Generic;
using GartarioWCFLibrary.HelperClass;

namespace GartarioWCFLibrary.Model {
    [Serializable()]
    public class Param {
        /// <summary>
        /// Event data that carries only a text tag naming the event being raised.
        /// </summary>
        private class ParamEventArgs : EventArgs {
            public string info;
            public ParamEventArgs(string myInfo) {
                info = myInfo;
            }
        }
        #region varaibles
        private string m_strSymbol;
        private Property m_oProperty;
        private UInt64 m_ulDefault;
        private UInt64 m_ulMin;
        private UInt64 m_ulMax;
        private UInt64 m_ulValue;
        private bool m_bChanged;
        private Link m_oLink;
        /// <summary>
        /// Not serialized, so a deserialized instance has no parent assembly, and GetLinkReference
        /// then returns null.
        /// </summary>
        [NonSerialized]
        private ParamAssembly m_oParentPA;
        private bool m_bShow;
        /// <summary>
        /// The neighbouring parameters in a multi-part value. They are set only through
        /// SetPreviousParam and SetNextParam, and the copy constructor leaves them null.
        /// </summary>
        private Param m_oPreviousParam = null;
        private Param m_oNextParam = null;
        #endregion

        #region Properties
        public byte ucParamID { get { return m_oLink.uc5ParamID; } }
        public string strSymbol { get { return m_strSymbol; } }
        public Property oProperty { get { return m_oProperty; } }
        public UInt64 ulDefault { get { return m_ulDefault; } }
        public UInt64 ulMin { get { return m_ulMin; } }
        public UInt64 ulMax { get { return m_ulMax; } }
        public UInt64 ulValue { get { return m_ulValue; } }
        public bool bChanged { get { return m_bChanged; } }
        /// <summary>
        /// Returns a new Link each time, so changing the returned object leaves this parameter's
        /// own link untouched.
        /// </summary>
        public Link oLink { get { return new Link(m_oLink); } }
        internal bool bShow { get { return m_bShow; } }
        public string strResourceName { get { return oLink.GetResourceString() + "_Name"; } }
        public string strResourceToolTip { get { return oLink.GetResourceString() + "_ToolTip"; } }
        public string[] strResourceOptions {
            get {
                switch (m_oProperty.oUnit) {
                    case PropertyUnit.ON_OFF:
                        return new string[1] { oLink.GetResourceString() + "_0" };
                    case PropertyUnit.BITFIELD:
                    case PropertyUnit.COMBO:
                        {
                            // Packs the low 32 bits of min and the low 32 bits of max into one
                            // 64-bit option mask. For example, min 0x5 and max 0x1 set bits 0, 2
                            // and 32, which yields keys ending _0, _2 and _32.
                            UInt64 ulValues = (this.m_ulMin & 0xFFFFFFFFu) + (this.m_ulMax << 32);
                            // Slots for unset bits stay null, and slot 64 is always null, so the
                            // array ends with a null entry.
                            string[] strOptions = new string[65];
                            for (int i = 0; i < 64; i++) {
                                if ((ulValues & 0x0000000000000001) > 0) {
                                    strOptions[i] = oLink.GetResourceString() + "_" + i;
                                }
                                ulValues = ulValues >> 1;
                            }
                            strOptions[64] = null;
                            return strOptions;
                        }
                    case PropertyUnit.INFO_SELECTION:
                        // Values of 256 and above have no option key, so the result is a single
                        // null entry.
                        if (ulValue < 256)
                            return new string[1] { oLink.GetResourceString() + "_" + ((byte)ulValue) };
                        return new string[1] { null };
                    default:
                        return new string[0];
                }
            }
        }
        public string strResourceUnit {
            get {
                switch (this.m_oProperty.oUnit) {
                    case PropertyUnit.VOLTAGE_V:
                    case PropertyUnit.CURRENT_MA:
                    case PropertyUnit.CURRENT_A:
                    case PropertyUnit.POWER_W:
                    case PropertyUnit.ENERGIE_WS:
                    case PropertyUnit.TIME_MS:
                    case PropertyUnit.TIME_S:
                    case PropertyUnit.TIME_H:
                    case PropertyUnit.TIME_US:
                    case PropertyUnit.TIME_PERIODS:
                    case PropertyUnit.DEGREE_EL:
                    case PropertyUnit.TEMP_DEGREE_C:
                    case PropertyUnit.PERCENT:
                    case PropertyUnit.RESISTANCE_OHM:
                    case PropertyUnit.FREQUENCY:
                    case PropertyUnit.DEGREE_EL_PER_PER:
                    case PropertyUnit.BITS15_PERCENT:
                    case PropertyUnit.ENERGIE_KWH:
                    case PropertyUnit.TEMP_DEGREE_F:
                    case PropertyUnit.TEMP_K:
                        // The key suffix is the numeric value of the unit enum cast to a byte.
                        return "UnitName_" + ((byte)this.m_oProperty.oUnit);
                    default:
                        return null;
                }
            }
        }
        public ParamAssembly oParentPA { get { return m_oParentPA; } }
        #endregion

        #region Events
        [field: NonSerialized]
        public event EventHandler ParamValueChanged;
        [field: NonSerialized]
        public event EventHandler ParamAllChanged;
        #endregion

        #region Converter
        //PropertyUnit enum; value to string -> convert to display
        public string ValueToStringConverter(object myValueObject, bool doRounding = true) {
            // Unlike the parameterless overload, a null input gives null here and does not fall
            // back to the current value.
            if (myValueObject == null)
                return null;
            return GenericValueToStringConverter(myValueObject, doRounding);
        }
        //PropertyUnit enum; value to string -> convert to display
        public string ValueToStringConverter(bool doRounding = true) {
            return GenericValueToStringConverter(null, doRounding);
        }
        //PropertyUnit enum; value to string -> convert to display
        private string GenericValueToStringConverter(object myNewValueObject, bool doRounding) {
            object myValueObject;
            if (myNewValueObject == null) {
                myValueObject = this.GetValue();
            } else {
                myValueObject = myNewValueObject;
            }

            if (myValueObject != null) {

                switch (this.m_oProperty.oUnit) {
                    case PropertyUnit.TIME_UTC:
                        return Convert.ToString((DateTime)myValueObject);
                    case PropertyUnit.MAC:
                        {
                            string rString = "";
                            byte[] bTmp = ((PhysicalAddress)myValueObject).GetAddressBytes();
                            for (int i = 0; i < bTmp.Length; i++) {
                                rString += bTmp[i].ToString("X2");
                                if (i != bTmp.Length - 1)
                                    rString += "-";
                            }
                            return rString;
                        }
                    case PropertyUnit.IP:
                        return ((IPAddress)myValueObject).ToString();
                    case PropertyUnit.STRING:
                        if ((this.oProperty.oTyp == PropertyTyp.CHAR_START) || (this.oProperty.oTyp == PropertyTyp.CHAR_MIDDLE) || (this.oProperty.oTyp == PropertyTyp.CHAR_END)) {
                            // Character parameters return a char array built from the whole chain,
                            // and the text stops at the first NUL; for example ['a','b','\0','x']
                            // becomes "ab".
                            string cTmp = new string((char[])myValueObject);
                            if (cTmp.Contains('\0'))
                                cTmp = cTmp.Remove(cTmp.IndexOf('\0'));
                            return cTmp;
                        } else {
                            if (this.GetObject(this.ulValue) != null) {
                                return this.GetObject(this.ulValue).ToString();
                            } else {
                                return "";
                            }
                        }
                    default:
                        switch (Type.GetTypeCode(myValueObject.GetType())) {
                            case TypeCode.Single:
                                {
                                    Single value = (Single)myValueObject;
                                    if (Single.IsNaN(value)) {
                                        return "---";
                                    } else if (Single.IsNegativeInfinity(value)) {
                                        return "-∞";
                                    } else if (Single.IsPositiveInfinity(value)) {
                                        return "+∞";
                                    } else if (doRounding) {
                                        try {
                                            // Convert.ToDecimal throws for values outside the
                                            // decimal range, such as very large floats, and that
                                            // case displays "error".
                                            return GetRoundedString(Convert.ToDecimal(value));
                                        } catch {
                                            return "error";
                                        }
                                    } else {
                                        return value.ToString();
                                    }
                                }
                            case TypeCode.Double: {
                                    Double value = (Double)myValueObject;
                                    if (Double.IsNaN(value)) {
                                        return "---";
                                    } else if (Double.IsNegativeInfinity(value)) {
                                        return "-∞";
                                    } else if (Double.IsPositiveInfinity(value)) {
                                        return "+∞";
                                    } else if (doRounding) {
                                        try {
                                            return GetRoundedString(Convert.ToDecimal(value));
                                        } catch {
                                            return "error";
                                        }
                                    } else {
                                        return value.ToString();
                                    }
                                }
                            default:
                                return myValueObject.ToString();
                        }
                }
            }
            return null;
        }
        /// <summary>
        /// Ohm values keep three decimals and every other unit keeps two, rounding midpoints away
        /// from zero; for example 2.345 gives 2.35, using the current culture's decimal separator.
        /// </summary>
        private string GetRoundedString(decimal dValue) {
            string strRounded;
            if (this.m_oProperty.oUnit == PropertyUnit.RESISTANCE_OHM) {
                strRounded = String.Format("{0:F3}", Math.Round(dValue, 3, MidpointRounding.AwayFromZero));
            } else {
                strRounded = String.Format("{0:F2}", Math.Round(dValue, 2, MidpointRounding.AwayFromZero));
            }
            return strRounded;
        }
        //PropertyUnit enum; string to value -> convert user input to single value
        public object StringToValueConverter(string myValueString, bool MinMaxValidation) {
            switch (this.oProperty.oUnit) {
                case PropertyUnit.TIME_UTC:
                    try {
                        return Convert.ToDateTime(myValueString);
                    } catch {
                        return null;
                    }
                // The percent unit is checked in displayed percent, not raw counts. GetMin and
                // GetMax go through GetObject, which scales unsigned raw limits to percent, and
                // Convert.ToSingle accepts whichever numeric type comes back. Property types not
                // listed fall out of the switch and return null.
                case PropertyUnit.BITS15_PERCENT:
                    switch (this.oProperty.oTyp) {
                        case PropertyTyp.U8:
                        case PropertyTyp.U16:
                        case PropertyTyp.U32:
                        case PropertyTyp.U64:
                        case PropertyTyp.S8:
                        case PropertyTyp.S16:
                        case PropertyTyp.S32:
                        case PropertyTyp.S64:
                        case PropertyTyp.F32:
                            try {
                                if (MinMaxValidation) {
                                    float fTemp = float.Parse(myValueString);
                                    if ((fTemp >= Convert.ToSingle(this.GetMin())) && (fTemp <= Convert.ToSingle(this.GetMax()))) {
                                        return fTemp;
                                    } else {
                                        return null;
                                    }
                                } else {
                                    return float.Parse(myValueString);
                                }
                            } catch {
                                return null;
                            }
                    }
                    break;
                case PropertyUnit.MAC:
                    try {
                        return PhysicalAddress.Parse(myValueString);
                    } catch {
                        return null;
                    }
                case PropertyUnit.STRING:
                    // The result is not checked against any length limit.
                    return myValueString.ToCharArray();
                case PropertyUnit.IP:
                    try {
                        return IPAddress.Parse(myValueString);
                    } catch {
                        return null;
                    }
                default:
                    // Parse errors, values out of range and failed unboxing of the limits all land
                    // in the catch blocks and return null. Parsing uses the current culture.
                    switch (this.m_oProperty.oTyp) {
                        case PropertyTyp.U8:
                        case PropertyTyp.U16:
                        case PropertyTyp.U32:
                        case PropertyTyp.U64:
                            try {
                                if (MinMaxValidation) {
                                    UInt64 tmp = UInt64.Parse(myValueString);
                                    // GetMin and GetMax return boxed UInt64 values for unsigned
                                    // types, including the fixed option ranges, so the unboxing
                                    // casts match.
                                    if ((tmp >= (UInt64)this.GetMin()) && (tmp <= (UInt64)this.GetMax())) {
                                        return tmp;
                                    } else {
                                        return null;
                                    }
                                } else {
                                    return UInt64.Parse(myValueString);
                                }
                            } catch {
                                return null;
                            }
                        case PropertyTyp.S8:
                        case PropertyTyp.S16:
                        case PropertyTyp.S32:
                        case PropertyTyp.S64:
                            try {
                                if (MinMaxValidation) {
                                    Int64 tmp = Int64.Parse(myValueString);
                                    if ((tmp >= (Int64)this.GetMin()) && (tmp <= (Int64)this.GetMax())) {
                                        return tmp;
                                    } else {
                                        return null;
                                    }
                                } else {
                                    return Int64.Parse(myValueString);
                                }
                            } catch {
                                return null;
                            }
                        case PropertyTyp.F32:
                            try {
                                if (MinMaxValidation) {
                                    Single dTmp = Single.Parse(myValueString);
                                    if ((dTmp >= (Single)this.GetMin()) && (dTmp <= (Single)this.GetMax())) {
                                        return dTmp;
                                    } else {
                                        return null;
                                    }
                                } else {
                                    return Single.Parse(myValueString);
                                }
                            } catch {
                                return null;
                            }
                        default:
                            return null;
                    }
            }
            return null;
        }
        #endregion

        #region Constructor
        /// <summary>
        /// The Property must be assigned before the values, because CheckSigned reads its type to
        /// sign-extend them. The link is copied from the parent assembly's link and then given this
        /// parameter's ID.
        /// </summary>
        public Param(InfoParam oInfo, ParamAssembly oPA) {
            this.m_strSymbol = oInfo.strSymbol;
            this.m_oProperty = new Property(oInfo.ulProperty);
            this.m_ulDefault = CheckSigned(oInfo.ulDefault);
            this.m_ulMin = CheckSigned(oInfo.ulMin);
            this.m_ulMax = CheckSigned(oInfo.ulMax);
            this.m_ulValue = CheckSigned(oInfo.ulValue);
            this.m_oParentPA = oPA;
            this.m_bChanged = false;
            this.m_oLink = new Link(this.m_oParentPA.oLink);
            this.m_oLink.uc5ParamID = oInfo.ucParamID;
            UpdateFlags();
        }
        /// <summary>
        /// Used when no parent assembly exists, so GetLinkReference on such an instance returns
        /// null.
        /// </summary>
        public Param(InfoParam oInfo, Link oParantLink) {
            this.m_strSymbol = oInfo.strSymbol;
            this.m_oProperty = new Property(oInfo.ulProperty);
            this.m_ulDefault = CheckSigned(oInfo.ulDefault);
            this.m_ulMin = CheckSigned(oInfo.ulMin);
            this.m_ulMax = CheckSigned(oInfo.ulMax);
            this.m_ulValue = CheckSigned(oInfo.ulValue);
            this.m_oParentPA = null;
            this.m_bChanged = false;
            this.m_oLink = new Link(oParantLink);
            this.m_oLink.uc5ParamID = oInfo.ucParamID;
            UpdateFlags();
        }
        /// <summary>
        /// Shares the source's parent assembly and copies its values and changed flag. Neighbour
        /// links and event subscribers are not copied, so chain-based values (strings, MAC) cannot
        /// be assembled from the copy.
        /// </summary>
        public Param(Param oParam) {
            this.m_strSymbol = oParam.strSymbol;
            this.m_oProperty = new Property(oParam.m_oProperty.ulProperty);
            this.m_ulDefault = CheckSigned(oParam.ulDefault);
            this.m_ulMin = CheckSigned(oParam.ulMin);
            this.m_ulMax = CheckSigned(oParam.ulMax);
            this.m_ulValue = CheckSigned(oParam.ulValue);
            this.m_oParentPA = oParam.m_oParentPA;
            this.m_bChanged = oParam.m_bChanged;
            this.m_oLink = new Link(oParam.m_oLink);
            UpdateFlags();
        }
        #endregion

        #region function
        internal void SetPreviousParam(Param oP) {
            m_oPreviousParam = oP;
        }
        internal void SetNextParam(Param oP) {
            m_oNextParam = oP;
        }
        internal void ValueChanged(InfoParamValue oInfo) {
            ValueChanged(oInfo.ulValue, oInfo.bChanged);
        }


        /// <summary>
        /// Recurses to the previous parameter first, so in a chain A&lt;-B&lt;-C a call on C raises
        /// the event on A, then B, then C. Handler exceptions are caught and written to the
        /// console, so one failing subscriber does not stop the rest of the chain.
        /// </summary>
        internal void SentEventAllChanged() {
            if (m_oPreviousParam != null) {
                m_oPreviousParam.SentEventAllChanged();
            }
            if (ParamAllChanged != null) {
                try {
                    ParamEventArgs e = new ParamEventArgs("ParamAllChanged");
                    ParamAllChanged(this, e);
                } catch (Exception ex) {
                    HelperClass.Helper.ConsoleWriteLine("Exception Param.SentEventAllChanged: " + ex.Message);
                }
            }
        }
        internal void SentEventValueChanged() {
            if (m_oPreviousParam != null) {
                m_oPreviousParam.SentEventValueChanged();
            }
            if (ParamValueChanged != null) {
                try {
                    ParamEventArgs e = new ParamEventArgs("ParamValueChanged");
                    ParamValueChanged(this, e);
                } catch (Exception ex) {
                    HelperClass.Helper.ConsoleWriteLine("Exception Param.SentEventValueChanged: " + ex.Message);
                }
            }
        }
        /// <summary>
        /// Replaces the property and every raw value, setting the property first so CheckSigned
        /// uses the new type. The changed flag is updated quietly, and then one AllChanged
        /// notification goes along the chain.
        /// </summary>
        internal void AllChanged(InfoParam oInfo) {
            this.m_oProperty = new Property(oInfo.ulProperty);
            this.m_ulDefault = CheckSigned(oInfo.ulDefault);
            this.m_ulMin = CheckSigned(oInfo.ulMin);
            this.m_ulMax = CheckSigned(oInfo.ulMax);
            this.m_ulValue = CheckSigned(oInfo.ulValue);
            SetChanged(oInfo.bChanged, false);
            SentEventAllChanged();
        }
        /// <summary>
        /// When the normalized value differs from the stored one, the flag is set quietly and one
        /// value event is raised. When the value is the same, only the flag is updated, and that
        /// raises an event only if the flag itself flips.
        /// </summary>
        public void ValueChanged(UInt64 ulNewValue, bool bChanged = true) {
            UInt64 newValue = CheckSigned(ulNewValue);
            if (m_ulValue != newValue) {
                m_ulValue = newValue;
                SetChanged(bChanged, false);
                SentEventValueChanged();
            } else {
                SetChanged(bChanged, true);
            }
        }
        /// <summary>
        /// Actual values that are not internal are never marked changed. A real flip is copied back
        /// through every previous parameter, so all parts of a multi-part value share one flag.
        /// </summary>
        internal void SetChanged(bool bChanged, bool bSendEvent = true) {
            if (this.oProperty.bActualValue && (!this.oProperty.bInternal)) {
                bChanged = false;
            }
            if (m_bChanged != bChanged) {
                m_bChanged = bChanged;
                if (m_oPreviousParam != null) {
                    m_oPreviousParam.SetChanged(bChanged, bSendEvent);
                }
                if (bSendEvent) {
                    SentEventValueChanged();
                }
            }
        }
        /// <summary>
        /// A parameter is shown only when it heads its chain, is not an actual value, and the
        /// access rights allow its password and internal flags.
        /// </summary>
        public bool ShowParam() {
            if (m_bShow && !m_oProperty.bActualValue) {
                if ((!m_oProperty.bPassword) || AllData.m_oAccessRights.bPassword) {
                    return (!m_oProperty.bInternal) || AllData.m_oAccessRights.bInternal;
                }
            }
            return false;
        }
        /// <summary>
        /// A CHAR_MIDDLE or CHAR_END part walks back over other middle or end parts to its
        /// CHAR_START and uses that start's visibility. If the walk reaches something else first,
        /// the code falls through to this part's own checks, which fail because m_bShow is false
        /// for such parts.
        /// </summary>
        public bool ShowParamCopy() {
            if ((this.m_oProperty.oTyp == PropertyTyp.CHAR_MIDDLE) || (this.m_oProperty.oTyp == PropertyTyp.CHAR_END)) {
                Param oTmp = this;
                while (oTmp.m_oPreviousParam != null) {
                    oTmp = oTmp.m_oPreviousParam;
                    if ((oTmp.m_oProperty.oTyp != PropertyTyp.CHAR_MIDDLE) && (oTmp.m_oProperty.oTyp != PropertyTyp.CHAR_END)) {
                        if (oTmp.m_oProperty.oTyp == PropertyTyp.CHAR_START) {
                            if (oTmp.m_bShow && !oTmp.m_oProperty.bActualValue) {
                                if ((!oTmp.m_oProperty.bPassword) || AllData.m_oAccessRights.bPassword) {
                                    return (!oTmp.m_oProperty.bInternal) || AllData.m_oAccessRights.bInternal;
                                }
                            }
                            return false;
                        } else {
                            break;
                        }
                    }
                }
            }
            if (m_bShow && !m_oProperty.bActualValue) {
                if ((!m_oProperty.bPassword) || AllData.m_oAccessRights.bPassword) {
                    return (!m_oProperty.bInternal) || AllData.m_oAccessRights.bInternal;
                }
            }
            return false;
        }
        public object GetValue() {
            return GetObject(this.ulValue);
        }
        public object GetValueFromValue(UInt64 oValue) {
            return GetObject(oValue);
        }
        /// <summary>
        /// Option-style units have fixed ranges (ON_OFF 0..1, BITFIELD and COMBO 0..63,
        /// INFO_SELECTION 0..255), and non-numeric units have no limit. All other units interpret
        /// the stored raw minimum or maximum.
        /// </summary>
        public object GetMin() {
            switch (this.m_oProperty.oUnit) {
                case PropertyUnit.ON_OFF:
                case PropertyUnit.BITFIELD:
                case PropertyUnit.COMBO:
                case PropertyUnit.INFO_SELECTION:
                    return 0ul;
                case PropertyUnit.TIME_UTC:
                case PropertyUnit.MAC:
                case PropertyUnit.STRING:
                case PropertyUnit.IP:
                    return null;
                default:
                    return GetObject(this.m_ulMin);
            }
        }
        public object GetMax() {
            switch (this.m_oProperty.oUnit) {
                case PropertyUnit.ON_OFF:
                    return 1ul;
                case PropertyUnit.BITFIELD:
                case PropertyUnit.COMBO:
                    return 63ul;
                case PropertyUnit.INFO_SELECTION:
                    return 255ul;
                case PropertyUnit.TIME_UTC:
                case PropertyUnit.MAC:
                case PropertyUnit.STRING:
                case PropertyUnit.IP:
                    return null;
                default:
                    return GetObject(this.m_ulMax);
            }
        }
        /// <summary>
        /// The default flag matters only for character and MAC chains, where neighbouring
        /// parameters also supply their default words.
        /// </summary>
        public object GetDefault() {
            return GetObject(ulDefault, true);
        }
        /// <summary>
        /// Turns a raw word into a typed value. Signed types reinterpret the sign-extended word;
        /// for example an S8 raw 0xFF is stored as all ones and read as -1. For unsigned types,
        /// TIME_UTC counts seconds from 1970-01-01, BITS15_PERCENT maps 32768 to 100 (16384 gives
        /// 50.0), and COMBO and INFO_SELECTION clamp to one past their maximum.
        /// </summary>
        private object GetObject(UInt64 ulIn, bool bDefault = false) {
            switch (this.m_oProperty.oTyp) {
                case PropertyTyp.S8:
                case PropertyTyp.S16:
                case PropertyTyp.S32:
                case PropertyTyp.S64:
                    return (Int64)ulIn;
                case PropertyTyp.U8:
                case PropertyTyp.U16:
                case PropertyTyp.U32:
                case PropertyTyp.U64:
                    switch (this.m_oProperty.oUnit) {
                        case PropertyUnit.TIME_UTC:
                            return new DateTime(1970, 1, 1, 0, 0, 0, 0).AddSeconds((double)ulIn);
                        case PropertyUnit.IP:
                            // IPAddress(long) takes the first octet from the lowest byte, so
                            // 0x0100007F gives 127.0.0.1.
                            return new IPAddress((long)ulIn);
                        case PropertyUnit.BITS15_PERCENT:
                            return (Single)(100.0 * ulIn / 32768.0);
                        case PropertyUnit.COMBO:
                            return (ulIn < 64) ? ulIn : 64;
                        case PropertyUnit.INFO_SELECTION:
                            return (ulIn < 256) ? ulIn : 256;
                        default:
                            return ulIn;
                    }
                case PropertyTyp.F32:
                    return DataType.GetF32(ulIn);
                case PropertyTyp.CHAR_START:
                    char[] cTmpLocal = new char[0];
                    if (m_oProperty.oUnit == PropertyUnit.MAC) {
                        // Takes the low three bytes of this word and then of the next parameter,
                        // lowest byte first. For example 0x563412 and 0xBC9A78 give
                        // 12-34-56-78-9A-BC. Without a next parameter there is no MAC and the
                        // method returns null.
                        byte[] macTmp = new byte[6];
                        if (m_oNextParam == null) {
                            return null;
                        }
                        macTmp[0] = (byte)ulIn;
                        macTmp[1] = (byte)(ulIn >> 8);
                        macTmp[2] = (byte)(ulIn >> 16);
                        ulIn = bDefault ? m_oNextParam.ulDefault : m_oNextParam.ulValue;
                        macTmp[3] = (byte)ulIn;
                        macTmp[4] = (byte)(ulIn >> 8);
                        macTmp[5] = (byte)(ulIn >> 16);
                        return new PhysicalAddress(macTmp);
                    }

                    // Appends the bytes of this parameter and of every following parameter in the
                    // chain to build one character array.
                    Param paTmp = this;
                    do {
                        cTmpLocal = AddChars(paTmp, cTmpLocal, bDefault);
                        paTmp = paTmp.m_oNextParam;
                    } while (paTmp != null);
                    return cTmpLocal;
                case PropertyTyp.LINK_SHORT:
                    return new LinkShort((UInt32)ulIn);
                default:
                    return null;
            }
        }
        /// <summary>
        /// The number of characters taken from a parameter equals the number of bytes needed to
        /// hold its maximum, lowest byte first. For example, max 0xFFFFFF and value 0x434241 append
        /// 'A','B','C', while a max of 0 appends nothing.
        /// </summary>
        private char[] AddChars(Param oP, char[] acIn, bool bDefault) {
            if (oP == null) {
                return acIn;
            }
            int iTemp = 0;
            int iCounter = 0;
            UInt64 ulTemp;
            UInt64 ulMaxTemp;
            char[] cNew;
            ulMaxTemp = oP.ulMax;
            ulTemp = bDefault ? oP.m_ulDefault : oP.ulValue;
            while (ulMaxTemp > 0) {
                ulMaxTemp >>= 8;
                iCounter++;
            }
            cNew = new char[acIn.Length + iCounter];
            for (iTemp = 0; iTemp < acIn.Length; iTemp++) {
                cNew[iTemp] = acIn[iTemp];
            }
            while (iTemp < cNew.Length) {
                cNew[iTemp] = (char)(ulTemp & 0xFF);
                ulTemp >>= 8;
                iTemp++;
            }
            return cNew;
        }

        /// <summary>
        /// Sign-extends the low 8, 16 or 32 bits for the smaller signed types, so that casting to
        /// Int64 later gives the right sign. For example, S16 raw 0xFFFE becomes
        /// 0xFFFFFFFFFFFFFFFE, which reads as -2. Other types pass through unchanged.
        /// </summary>
        internal UInt64 CheckSigned(UInt64 ulValue) {
            switch (this.m_oProperty.oTyp) {
                case PropertyTyp.S8:
                    return (UInt64)(sbyte)ulValue;
                case PropertyTyp.S16:
                    return (UInt64)(Int16)ulValue;
                case PropertyTyp.S32:
                    return (UInt64)(Int32)ulValue;
                default:
                    return ulValue;
            }
        }
        public bool EqualsValue(Param oParam) {
            if (this.oLink == null) {
                return false;
            }
            switch (this.m_oProperty.oTyp) {
                case PropertyTyp.F32:
                case PropertyTyp.F64:
                    // Floating-point values are compared by raw bit pattern and count as equal
                    // when the two words differ by fewer than 15. Every other type needs an exact
                    // match.
                    return Math.Abs((Int64)(this.m_ulValue - oParam.m_ulValue)) < 15;
                default:
                    return this.m_ulValue == oParam.m_ulValue;
            }
        }
        /// <summary>
        /// Climbs from the parent assembly through the parent group, sub-device and sub-device
        /// group up to the device. A missing parent or any exception along the way gives null.
        /// </summary>
        public List<LinkReferencePart> GetLinkReference() {
            try {
                return this.m_oParentPA.oParentGPA.oParentSD.oParentGSD.oParentD.GetLinkReference(this.m_oProperty.oUnit);
            }catch { }
            return null;
        }
        
        public List<LinkReferencePart> GetLinkReference(LinkShort oLinkShort) {
            try {
                return this.m_oParentPA.oParentGPA.oParentSD.oParentGSD.oParentD.GetLinkReference(this.m_oProperty.oUnit, oLinkShort);
            }catch { }
            return null;
        }
        /// <summary>
        /// Marks only non-continuation parts as showable, so a multi-part string or MAC is listed
        /// once, at its CHAR_START.
        /// </summary>
        internal void UpdateFlags() {
            this.m_bShow = (this.oProperty.oTyp != PropertyTyp.CHAR_MIDDLE) && (this.oProperty.oTyp != PropertyTyp.CHAR_END);
        }
        #endregion
    }
}
