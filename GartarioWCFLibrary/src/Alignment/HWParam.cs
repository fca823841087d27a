/*
 * Changes device parameters and records their earlier values so that those values can be written
 * back later. An instance held in a signal's list describes one change: either a value to write or
 * a mask and bits to merge into the current value, and SetHWParam applies it through ChangeParam.
 * The first time a location and link are changed, ChangeParam saves the parameter's current value
 * in the shared static list s_listHWParam. RestoreParam and ClearParam later take those saved
 * entries out again, with or without writing them back. All access to the shared list in this
 * class happens under s_oLock.
 */
using System.Collections.Generic;

namespace GartarioWCFLibrary.Alignment
{
	// this class looks like a ModelAccess.Param
	// but we store the complete working space value
    class HWParam
    {
        /// <summary>
        /// Holds the saved original values; entries here always come from the location constructor,
        /// and ChangeParam adds one only when no entry with the same location and link exists.
        /// </summary>
        internal static List<HWParam> s_listHWParam = new List<HWParam>();
        internal static object s_oLock = new object();

        internal string m_strLocation;
		internal Model.Link m_oLink;
		internal object m_oObject;
        /// <summary>
        /// Used only when m_oObject is null: bits set in m_ulMask are cleared from the current
        /// value and m_ulValue is ORed in.
        /// </summary>
        internal ulong m_ulMask;
        internal ulong m_ulValue;

        internal HWParam(Model.Link oLink, object oObject)
		{
			this.m_oLink = oLink;
			this.m_oObject = oObject;
		}

		internal HWParam(string strLocation, GartarioWCFLibrary.Model.Link oLink, object oObject)
        {
            this.m_strLocation = strLocation;
            this.m_oLink = oLink;
            this.m_oObject = oObject;
        }

        internal HWParam(Model.Link oLink, ulong ulMask, ulong ulValue)
        {
            this.m_oLink = oLink;
            this.m_ulMask = ulMask;
            this.m_ulValue = ulValue;
        }

        internal Model.ReturnCode SetHWParam(string strLocation)
        {
            Model.ReturnCode oReturnCode;

            // A non-null object is written exactly as it is.
            if (this.m_oObject != null)
            {
                oReturnCode = ChangeParam(strLocation, this.m_oObject);
            }
            else
            {
                Model.Param oParam = Alignment.s_oModelAccess.GetParam(strLocation, this.m_oLink);

                if (oParam == null)
                    return Model.ReturnCode.Unknown_Param;

                // The cast unboxes, so GetValue must return a boxed ulong here or the cast throws.
                ulong uValue = (ulong)oParam.GetValue();

                // Example: current 0b1011, mask 0b0110 and value 0b0100 give (0b1011 & 0b1001) |
                // 0b0100 = 0b1101. m_ulValue is not masked, so any bit it has outside the mask is
                // set as well.
                uValue = (uValue & (~this.m_ulMask)) | this.m_ulValue;

                oReturnCode = ChangeParam(strLocation, uValue);
            }

            return oReturnCode;
        }

        private Model.ReturnCode ChangeParam(string strLocation, object oObject)
        {
            Model.ReturnCode oReturnCode = Model.ReturnCode.OK;

            // Finding, saving and writing under one lock keeps two callers from both saving a
            // value for the same parameter.
            lock (s_oLock)
            {
                // no add if already exists
                if (s_listHWParam.Find(e => e.m_strLocation.Equals(strLocation) && e.m_oLink.Equals(this.m_oLink)) == null)
                {
                    // Only the first change of a parameter saves its value, so a later restore
                    // returns to the value from before any change, not to an intermediate one.
                    Model.Param oParam = Alignment.s_oModelAccess.GetParam(strLocation, this.m_oLink);

                    if (oParam == null)
                    {
                        oReturnCode = Model.ReturnCode.Unknown_Param;
                    }
                    else
                    {
                        object oOldValue = oParam.GetValue();

                        if (oOldValue == null)
                        {
                            oReturnCode = Model.ReturnCode.Unknown_Param;
                        }
                        else
                        {
                            s_listHWParam.Add(new HWParam(strLocation, new Model.Link(this.m_oLink), oOldValue));
                        }
                    }
                }

                // The new value is written only when the old value was saved now or was already on
                // record; an unknown parameter or a null old value is returned without writing.
                if (!HelperClass.Helper.IsError(oReturnCode))
                {
                    oReturnCode = Alignment.s_oModelAccess.WriteParam(strLocation, this.m_oLink, oObject);
                }
            }

            return oReturnCode;
        }

        internal static Model.ReturnCode RestoreParam(string strLocation, Model.Link oLinkIn)
        {
            List<HWParam> listHWParam;

            lock (s_oLock)
            {
                // Matching entries are copied to a separate list so that removing them from
                // s_listHWParam does not alter the list being enumerated.
                listHWParam = GetHWParamListSubDevice(strLocation, oLinkIn);

                foreach (HWParam oHWParam in listHWParam)
                {
                    // On the first failed write the loop stops; that entry and any after it stay
                    // in the list, and the method still returns OK.
                    if (HelperClass.Helper.IsError(Alignment.s_oModelAccess.WriteParam(oHWParam.m_strLocation, oHWParam.m_oLink, oHWParam.m_oObject)))
                        break;

                    s_listHWParam.Remove(oHWParam);
                }
            }

            return Model.ReturnCode.OK;
        }

        internal static void ClearParam(string strLocation, Model.Link oLinkIn)
        {
            List<HWParam> listHWParam;

            // A null location removes every saved entry, whatever oLinkIn is.
            if (strLocation == null)
            {
                // The null-location path clears the whole list.
                lock (s_oLock)
                {
                    s_listHWParam.Clear();
                }
                return;
            }

            lock (s_oLock)
            {
                // Entries are dropped here without their values being written back.
                listHWParam = GetHWParamListSubDevice(strLocation, oLinkIn);

                foreach (HWParam oHWParam in listHWParam)
                {
                    s_listHWParam.Remove(oHWParam);
                }
            }
        }

        /// <summary>
        /// Callers hold s_oLock. A null location or a null link matches everything on that side.
        /// Otherwise an entry matches when its location is equal and its link has the same group
        /// sub-device ID and sub-device instance, so every saved parameter of that sub-device
        /// instance is selected.
        /// </summary>
        private static List<HWParam> GetHWParamListSubDevice(string strLocation, Model.Link oLinkIn)
        {
            List<HWParam> listHWParam = new List<HWParam>();

            foreach (HWParam oHWParam in s_listHWParam)
            {
                if (strLocation == null || oHWParam.m_strLocation.Equals(strLocation))
                {
                    if (oLinkIn == null || (oHWParam.m_oLink.uc1GroupSubDeviceID == oLinkIn.uc1GroupSubDeviceID
                        && oHWParam.m_oLink.uc2SubDeviceInstance == oLinkIn.uc2SubDeviceInstance))
                    {
                        listHWParam.Add(oHWParam);
                    }
                }
            }

            return listHWParam;
        }
    }
}
