/*
 * Base type for one signal that can be calibrated: it holds the links that calibration reads and
 * writes, a full-scale value and a list of hardware settings. The subclass constructors set only
 * the links their signal uses and leave the others null, and SetDefault and SetHardware act only
 * on what was set. SetHardware applies the settings through HWParam, which saves each parameter's
 * earlier value for a later restore.
 */
using System.Collections.Generic;

namespace GartarioWCFLibrary.Alignment
{
	class Signal
	{
		internal IO_Signal m_oIOS;
		internal bool m_bMasterOnly;
        /// <summary>
        /// A subclass constructor sets this to false when any parameter name it was given is null,
        /// and its links are then left null.
        /// </summary>
        internal bool m_bStatusOK = true;
        /// <summary>
        /// Full-scale value; the calibration methods derive expected readings and unit conversions
        /// from it.
        /// </summary>
        internal float m_fMaxValue;
		internal Model.Link m_oActualValue;
		internal Model.Link m_oOffset;
		internal Model.Link m_oScaleInside;
		internal Model.Link m_oScaleTransformer;
		internal Model.Link m_oOffsetEff;
		internal Model.Link m_oSPCal;
		internal Model.Link m_oAOCal;
		internal Model.Link m_oAOOffset;
		internal Model.Link m_oOutputValue;
		internal Model.Link m_oTempOffset;

		/// <summary>
		/// Filled by the subclass constructors with the settings SetHardware applies, in list
		/// order.
		/// </summary>
		protected List<HWParam> m_listHWParam = new List<HWParam>();

		internal Model.ReturnCode SetDefault(string strLocation)
		{
			Model.ReturnCode oReturnCode;

			// Offsets are written as 0 and scales and gains as 1, in the order below. A null link
			// is skipped, and the first failing write is returned, leaving the later links
			// unchanged.
			if (this.m_oOffset != null)
            {
                oReturnCode = Alignment.s_oModelAccess.WriteParam(strLocation, this.m_oOffset, (ulong)0);

				if (HelperClass.Helper.IsError(oReturnCode))
					return oReturnCode;
            }

			if (this.m_oScaleInside != null)
			{
				oReturnCode = Alignment.s_oModelAccess.WriteParam(strLocation, this.m_oScaleInside, 1f);

				if (HelperClass.Helper.IsError(oReturnCode))
					return oReturnCode;
			}

			if (this.m_oScaleTransformer != null)
			{
				oReturnCode = Alignment.s_oModelAccess.WriteParam(strLocation, this.m_oScaleTransformer, 1f);

				if (HelperClass.Helper.IsError(oReturnCode))
					return oReturnCode;
			}

			if (this.m_oOffsetEff != null)
			{
				oReturnCode = Alignment.s_oModelAccess.WriteParam(strLocation, this.m_oOffsetEff, 0f);

				if (HelperClass.Helper.IsError(oReturnCode))
					return oReturnCode;
			}

			if (this.m_oSPCal != null)
			{
				oReturnCode = Alignment.s_oModelAccess.WriteParam(strLocation, this.m_oSPCal, 1f);

				if (HelperClass.Helper.IsError(oReturnCode))
					return oReturnCode;
			}

			if (this.m_oAOCal != null)
			{
				oReturnCode = Alignment.s_oModelAccess.WriteParam(strLocation, this.m_oAOCal, 1f);

				if (HelperClass.Helper.IsError(oReturnCode))
					return oReturnCode;
			}

			if (this.m_oAOOffset != null)
			{
				oReturnCode = Alignment.s_oModelAccess.WriteParam(strLocation, this.m_oAOOffset, 0L);

				if (HelperClass.Helper.IsError(oReturnCode))
					return oReturnCode;
			}

			if (this.m_oTempOffset != null)
			{
				oReturnCode = Alignment.s_oModelAccess.WriteParam(strLocation, this.m_oTempOffset, 0f);

				if (HelperClass.Helper.IsError(oReturnCode))
					return oReturnCode;
			}

			return Model.ReturnCode.OK;
		}

		internal Model.ReturnCode SetHardware(string strLocation)
		{
			Model.ReturnCode oReturnCode;

			// Each setting goes through HWParam.SetHWParam. The first error stops the loop, and
			// settings already applied stay changed and stay recorded for HWParam.RestoreParam.
			foreach (HWParam oHWParam in this.m_listHWParam)
			{
				oReturnCode = oHWParam.SetHWParam(strLocation);

				if (HelperClass.Helper.IsError(oReturnCode))
					return oReturnCode;
			}

			return Model.ReturnCode.OK;
		}
	}
}
