/*
 * Calibrates the signals of a G0 sub-device by writing parameters through Alignment.s_oModelAccess
 * at m_strLocation, pausing, and reading results back. The constructor fills the inherited signal
 * lists with parameter names built from the sub-device link. Each Cal* method looks up one signal,
 * resets the settings it will compute, measures, writes a correction derived from that measurement
 * and then measures again. Measurements are checked against a start tolerance before the
 * correction and an end tolerance after it, and a failing check returns an IOSignalToHi* code
 * instead of the check's own code. Any other error from a lookup, write or read is returned
 * unchanged and ends the method at that point.
 */
using System;
using System.Threading;

namespace GartarioWCFLibrary.Alignment
{
    class Cal_G0 : Cal
	{
        /// <summary>
        /// The signals of a G0 sub-device and the parameters each uses, on the sub-device's own
        /// link. Assembly 3 holds the readings, the calibration and the hardware settings that a
        /// calibration applies; inputs and the output reach 10 at full scale.
        /// </summary>
        internal Cal_G0(Model.Link oLink)
        {
            // The argument order follows each signal constructor: SignalAO and SignalSP take a
            // name followed by the value to apply for each hardware setting, then the names of the
            // links that calibration reads and writes.
            m_listSignalUI.Add(new SignalUI(IO_Signal.UI, false, 10f,
                GetParamLink(oLink, "x_x_3_0_0"),           // reading (F32)
                GetParamLink(oLink, "x_x_3_0_1"),           // offset steps (U8)
                GetParamLink(oLink, "x_x_3_0_2"),           // offset eff (F32)
                GetParamLink(oLink, "x_x_3_0_3"),           // scale inside (F32)
                GetParamLink(oLink, "x_x_3_0_4")));         // scale transformer (F32)
            // Parameters 5 to 11 become hardware settings; 12, 13 and 14 become m_oOutputValue,
            // m_oAOOffset and m_oAOCal, which CalAnalogOutput drives and writes.
            m_listSignalAO.Add(new SignalAO(IO_Signal.AO, false, 10f,
                GetParamLink(oLink, "x_x_3_0_5"), 0,        // average: none
                GetParamLink(oLink, "x_x_3_0_6"), 0,        // range: 0..10
                GetParamLink(oLink, "x_x_3_0_7"), 0,        // phase
                GetParamLink(oLink, "x_x_3_0_8"), 0,        // value: the output value below
                GetParamLink(oLink, "x_x_3_0_9"), 0,        // value phase
                GetParamLink(oLink, "x_x_3_0_10"), 0f,      // scale min
                GetParamLink(oLink, "x_x_3_0_11"), 10f,     // scale max
                GetParamLink(oLink, "x_x_3_0_12"),          // output value (U16 counts)
                GetParamLink(oLink, "x_x_3_0_13"),          // offset (S16, 8 counts)
                GetParamLink(oLink, "x_x_3_0_14")));        // gain (F32)
            // Parameters 15 to 17 become hardware settings; 18 becomes m_oActualValue and 19
            // becomes m_oSPCal, the link CalSetpoint writes its gain to.
            m_listSignalSP.Add(new SignalSP(IO_Signal.SP, false, 10f,
                GetParamLink(oLink, "x_x_3_0_15"), 0,       // range: 0..10
                GetParamLink(oLink, "x_x_3_0_16"), 0,       // scale min
                GetParamLink(oLink, "x_x_3_0_17"), 1000,    // scale max
                GetParamLink(oLink, "x_x_3_0_18"),          // reading (U16 counts)
                GetParamLink(oLink, "x_x_3_0_19")));        // gain (F32)
            // The temperature signal has no hardware settings; 20 is the reading CalTemperature
            // reads and 21 is the offset it writes.
            m_listSignalTemp.Add(new SignalTemp(IO_Signal.TEMP, false,
                GetParamLink(oLink, "x_x_3_0_20"),          // reading (F32)
                GetParamLink(oLink, "x_x_3_0_21")));        // offset (F32)
        }

        /// <summary>
        /// Returns the text form of a link made from the sub-device link and a parameter name; the
        /// signal constructors turn that text back into a Model.Link.
        /// </summary>
        private static string GetParamLink(Model.Link oLink, string strParam)
        {
            return new Model.Link(oLink, strParam).GetString();
        }

        /// <see cref="GartarioWCFLibrary.Alignment.Cal.SetDefaultAll" />
		internal override Model.ReturnCode SetDefaultAll()
		{
			// Resets the UI, SP and AO signals in that order and returns the first error; signals
			// reset before the failing one keep their defaults. Temperature signals are not in
			// these loops, and CalTemperature resets its own signal.
			Model.ReturnCode oReturnCode;

			foreach (SignalUI oSignalUI in m_listSignalUI)
			{
				oReturnCode = oSignalUI.SetDefault(m_strLocation);

				if (HelperClass.Helper.IsError(oReturnCode))
					return oReturnCode;
			}

			foreach (SignalSP oSignalSP in m_listSignalSP)
			{
				oReturnCode = oSignalSP.SetDefault(m_strLocation);

				if (HelperClass.Helper.IsError(oReturnCode))
					return oReturnCode;
			}

			foreach (SignalAO oSignalAO in m_listSignalAO)
			{
				oReturnCode = oSignalAO.SetDefault(m_strLocation);

				if (HelperClass.Helper.IsError(oReturnCode))
					return oReturnCode;
			}

            return Model.ReturnCode.OK;
		}

        /// <see cref="GartarioWCFLibrary.Alignment.Cal.CalOffset" />
		internal override Model.ReturnCode CalOffset(IO_Signal oIOS, double dStartMaxAbs, double dEndMaxAbs)
		{
			// Looks up the UI signal for oIOS, writes 0 to its offset-steps parameter and leaves
			// the step search to CalOffsetU8; a lookup or write error is returned before any
			// search starts.
			Model.ReturnCode oReturnCode;
			SignalUI oSignalUI = null;

			// Get IO-Object
			oReturnCode = GetSignalUI(oIOS, ref oSignalUI);

			if (HelperClass.Helper.IsError(oReturnCode))
				return oReturnCode;


			// Null the offset
            oReturnCode = Alignment.s_oModelAccess.WriteParam(this.m_strLocation, oSignalUI.m_oOffset, (ulong)0);

			if (HelperClass.Helper.IsError(oReturnCode))
				return oReturnCode;

			return CalOffsetU8(oSignalUI, dStartMaxAbs, dEndMaxAbs);
		}

        /// <see cref="GartarioWCFLibrary.Alignment.Cal_G0.CalOffset" />
		internal Model.ReturnCode CalOffsetU8(Signal oSignal, double dStartMaxAbs, double dEndMaxAbs)
        {
			// Searches the integer offset step upward from 0. Each step is written, read after the
			// pause from GetTimeWait and checked against dStartMaxAbs, and the search stops at the
			// first reading of 0.05 or less. A failed check at any step ends the search with
			// IOSignalToHiAbsStart.
			GartarioServiceReference.ReturnReadParam oReturnReadParam;
            Model.ReturnCode oReturnCode;
            double dValue;
            int iValue;
            int iTimeWait = this.GetTimeWait(oSignal);

            iValue = 0;

            // The loop ends only on a reading of 0.05 or below, including any negative reading, or
            // on an error.
            do
            {
				oReturnCode = Alignment.s_oModelAccess.WriteParam(this.m_strLocation, oSignal.m_oOffset, (ulong)iValue);

				if (HelperClass.Helper.IsError(oReturnCode))
					return oReturnCode;

                Thread.Sleep(iTimeWait);

				oReturnReadParam = Alignment.s_oModelAccess.ReadParam(this.m_strLocation, oSignal.m_oActualValue);

				oReturnCode = (Model.ReturnCode)oReturnReadParam.m_unRC;

				if (HelperClass.Helper.IsError(oReturnCode))
					return oReturnCode;

                // The reading parameter is F32, so the raw word is decoded with GetF32 rather than
                // cast.
                dValue = HelperClass.DataType.GetF32(oReturnReadParam.m_ulValue);

                oReturnCode = this.CheckToleranceAbs(dValue, dStartMaxAbs);

                if (HelperClass.Helper.IsError(oReturnCode))
					return Model.ReturnCode.IOSignalToHiAbsStart;

                iValue++;
            }
            while (dValue > 0.05);

            // iValue was incremented once more after the step that reached 0.05, so subtracting 2
            // selects the last step whose reading was still above 0.05. Example: readings 0.3, 0.2
            // and 0.04 at steps 0, 1 and 2 leave iValue at 3, and step 1 is written back.
            iValue -= 2;

            // If step 0 already read 0.05 or less, iValue is 1 - 2 = -1, which is clamped to step
            // 0.
            if (iValue < 0)
                iValue = 0;

			// The chosen step is written and measured once more, and this final reading must pass
			// dEndMaxAbs.
			oReturnCode = Alignment.s_oModelAccess.WriteParam(this.m_strLocation, oSignal.m_oOffset, (ulong)iValue);

			if (HelperClass.Helper.IsError(oReturnCode))
				return oReturnCode;

            Thread.Sleep(iTimeWait);

			oReturnReadParam = Alignment.s_oModelAccess.ReadParam(this.m_strLocation, oSignal.m_oActualValue);

			oReturnCode = (Model.ReturnCode)oReturnReadParam.m_unRC;

			if (HelperClass.Helper.IsError(oReturnCode))
				return oReturnCode;

            dValue = HelperClass.DataType.GetF32(oReturnReadParam.m_ulValue);

            oReturnCode = this.CheckToleranceAbs(dValue, dEndMaxAbs);

            if (HelperClass.Helper.IsError(oReturnCode))
				return Model.ReturnCode.IOSignalToHiAbsEnd;

            return Model.ReturnCode.OK;
        }

        /// <see cref="GartarioWCFLibrary.Alignment.Cal.CalOffsetEff" />
		internal override Model.ReturnCode CalOffsetEff(IO_Signal oIOS, double dStartMaxAbs, double dEndMaxAbs)
		{
			// Measures with the effective offset set to 0 and writes that reading itself as the
			// new effective offset. For example, a reading of 0.12 with offset 0 stores 0.12, and
			// the reading taken after the pause must then pass dEndMaxAbs. Zeroing first keeps an
			// earlier offset out of the measured value.
			GartarioServiceReference.ReturnReadParam oReturnReadParam;
			Model.ReturnCode oReturnCode;
            float fValue;
			int iTimeWait;
			SignalUI oSignalUI = null;

			// Get IO-Object
			oReturnCode = GetSignalUI(oIOS, ref oSignalUI);

            if (HelperClass.Helper.IsError(oReturnCode))
				return oReturnCode;

            iTimeWait = GetTimeWait(oSignalUI);

            // Null the offset
            oReturnCode = Alignment.s_oModelAccess.WriteParam(this.m_strLocation, oSignalUI.m_oOffsetEff, 0f);

			if (HelperClass.Helper.IsError(oReturnCode))
				return oReturnCode;

			Thread.Sleep(iTimeWait);

			oReturnReadParam = Alignment.s_oModelAccess.ReadParam(this.m_strLocation, oSignalUI.m_oActualValue);

			oReturnCode = (Model.ReturnCode)oReturnReadParam.m_unRC;

            if (HelperClass.Helper.IsError(oReturnCode))
				return oReturnCode;

            fValue = HelperClass.DataType.GetF32(oReturnReadParam.m_ulValue);

            oReturnCode = this.CheckToleranceAbs(fValue, dStartMaxAbs);

            if (HelperClass.Helper.IsError(oReturnCode))
				return Model.ReturnCode.IOSignalToHiAbsStart;

			oReturnCode = Alignment.s_oModelAccess.WriteParam(this.m_strLocation, oSignalUI.m_oOffsetEff, fValue);

			if (HelperClass.Helper.IsError(oReturnCode))
				return oReturnCode;

			Thread.Sleep(iTimeWait);

			oReturnReadParam = Alignment.s_oModelAccess.ReadParam(this.m_strLocation, oSignalUI.m_oActualValue);

			oReturnCode = (Model.ReturnCode)oReturnReadParam.m_unRC;

			if (HelperClass.Helper.IsError(oReturnCode))
				return oReturnCode;

            fValue = HelperClass.DataType.GetF32(oReturnReadParam.m_ulValue);

            oReturnCode = this.CheckToleranceAbs(fValue, dEndMaxAbs);

            if (HelperClass.Helper.IsError(oReturnCode))
				return Model.ReturnCode.IOSignalToHiAbsEnd;

            return Model.ReturnCode.OK;
        }

        /// <see cref="GartarioWCFLibrary.Alignment.Cal_G0.CalScaleInside" />
        /// <see cref="GartarioWCFLibrary.Alignment.Cal_G0.CalScaleTransformer" />
        private Model.ReturnCode CalScale(Signal oSignal, Model.Link oScale, double dStartMaxRel, double dEndMaxRel)
        {
			// The scale is first set to 1 so the reading is uncorrected; the new scale is then the
			// ratio of the value GetAV gives to that reading. CalScaleInside and
			// CalScaleTransformer differ only in the oScale link they pass.
			GartarioServiceReference.ReturnReadParam oReturnReadParam;
			Model.ReturnCode oReturnCode;
            float fValue;
            float fActualValue;
            int iTimeWait;
            float fAV = 1;

            iTimeWait = GetTimeWait(oSignal);

			// Writing 1 first makes the measured ratio the whole correction rather than a
			// correction applied on top of an earlier scale.
			oReturnCode = Alignment.s_oModelAccess.WriteParam(this.m_strLocation, oScale, 1f);

			if (HelperClass.Helper.IsError(oReturnCode))
				return oReturnCode;

			Thread.Sleep(iTimeWait);

            // fAV and the device reading are both taken after the same pause and are checked
            // together against dStartMaxRel.
            oReturnCode = GetAV(oSignal, ref fAV);

            if (HelperClass.Helper.IsError(oReturnCode))
				return oReturnCode;

			oReturnReadParam = Alignment.s_oModelAccess.ReadParam(this.m_strLocation, oSignal.m_oActualValue);

			oReturnCode = (Model.ReturnCode)oReturnReadParam.m_unRC;

            if (HelperClass.Helper.IsError(oReturnCode))
				return oReturnCode;

            fActualValue = HelperClass.DataType.GetF32(oReturnReadParam.m_ulValue);

            oReturnCode = this.CheckToleranceRel(fAV, fActualValue, dStartMaxRel);

            if (HelperClass.Helper.IsError(oReturnCode))
				return Model.ReturnCode.IOSignalToHiRelStart;

            // Dividing by 1.0 leaves the reading unchanged, so the scale is fAV / reading.
            // Example: fAV 10.0 and a reading of 9.8 give 10.0 / 9.8 ≈ 1.0204.
            fValue = (float)(fAV / (fActualValue / 1.0));

			oReturnCode = Alignment.s_oModelAccess.WriteParam(this.m_strLocation, oScale, fValue);

			if (HelperClass.Helper.IsError(oReturnCode))
				return oReturnCode;

			Thread.Sleep(iTimeWait);

            // Both values are taken again with the new scale in place and must agree within
            // dEndMaxRel.
            oReturnCode = GetAV(oSignal, ref fAV);

            if (HelperClass.Helper.IsError(oReturnCode))
				return oReturnCode;

			oReturnReadParam = Alignment.s_oModelAccess.ReadParam(this.m_strLocation, oSignal.m_oActualValue);

			oReturnCode = (Model.ReturnCode)oReturnReadParam.m_unRC;

            if (HelperClass.Helper.IsError(oReturnCode))
				return oReturnCode;

            fActualValue = HelperClass.DataType.GetF32(oReturnReadParam.m_ulValue);

            oReturnCode = this.CheckToleranceRel(fAV, fActualValue, dEndMaxRel);

            if (HelperClass.Helper.IsError(oReturnCode))
				return Model.ReturnCode.IOSignalToHiRelEnd;

            return Model.ReturnCode.OK;
        }

        /// <see cref="GartarioWCFLibrary.Alignment.Cal.CalScaleInside" />
        /// <see cref="GartarioWCFLibrary.Alignment.Cal_G0.CalScale" />
		internal override Model.ReturnCode CalScaleInside(IO_Signal oIOS, double dStartMaxRel, double dEndMaxRel)
		{
			Model.ReturnCode oReturnCode;
			SignalUI oSignalUI = null;

			// Get IO-Object
			oReturnCode = GetSignalUI(oIOS, ref oSignalUI);

			if (HelperClass.Helper.IsError(oReturnCode))
				return oReturnCode;

			// Uses the UI signal's inside-scale link; CalScaleTransformer below is the same except
			// that it uses the transformer-scale link.
			return CalScale(oSignalUI, oSignalUI.m_oScaleInside, dStartMaxRel, dEndMaxRel);
		}

        /// <see cref="GartarioWCFLibrary.Alignment.Cal.CalScaleTransformer" />
        /// <see cref="GartarioWCFLibrary.Alignment.Cal_G0.CalScale" />
		internal override Model.ReturnCode CalScaleTransformer(IO_Signal oIOS, double dStartMaxRel, double dEndMaxRel)
		{
			Model.ReturnCode oReturnCode;
			SignalUI oSignalUI = null;

			// Get IO-Object
			oReturnCode = GetSignalUI(oIOS, ref oSignalUI);

			if (HelperClass.Helper.IsError(oReturnCode))
				return oReturnCode;

			return CalScale(oSignalUI, oSignalUI.m_oScaleTransformer, dStartMaxRel, dEndMaxRel);
		}

        /// <see cref="GartarioWCFLibrary.Alignment.Cal.CalAnalogOutput" />
        internal override Model.ReturnCode CalAnalogOutput(IO_Signal oIOS, double dStartMaxRel, double dEndMaxRel)
        {
			// Calibrates an analog output by driving two known output counts, measuring each with
			// GetAV, and solving for a gain and an offset from the two points.
			Model.ReturnCode oReturnCode;
            long lValue;
            // With a full range of 0x8000 = 32768 counts, 8192 (0x2000) is one quarter of full
            // scale and 0x6000 = 24576 is three quarters. This is why the checks compare the
            // readings with m_fMaxValue / 4 and m_fMaxValue * 3 / 4, which are 2.5 and 7.5 for the
            // 10 that Cal_G0 gives.
            long lZeroLow = 8192;
            long lZeroHigh = 0x6000;
            long lRange = 0x8000;
            float fValue;
            float fZeroLowValue = 1f;
            float fZeroHighValue = 1f;
            int iTimeWait;
			SignalAO oSignalAO = null;

			// Get IO-Object
			oReturnCode = GetSignalAO(oIOS, ref oSignalAO);

			if (HelperClass.Helper.IsError(oReturnCode))
				return oReturnCode;

			iTimeWait = GetTimeWait(oSignalAO);

			// SetDefault writes gain 1 and offset 0 to this signal's m_oAOCal and m_oAOOffset, so
			// the two-point measurement sees the uncorrected output.
			oReturnCode = oSignalAO.SetDefault(this.m_strLocation);

			if (HelperClass.Helper.IsError(oReturnCode))
				return oReturnCode;

			oReturnCode = Alignment.s_oModelAccess.WriteParam(this.m_strLocation, oSignalAO.m_oOutputValue, (ulong)lZeroLow);

			if (HelperClass.Helper.IsError(oReturnCode))
				return oReturnCode;

			Thread.Sleep(iTimeWait);

            oReturnCode = GetAV(oSignalAO, ref fZeroLowValue);

            if (HelperClass.Helper.IsError(oReturnCode))
				return oReturnCode;

			oReturnCode = Alignment.s_oModelAccess.WriteParam(this.m_strLocation, oSignalAO.m_oOutputValue, (ulong)lZeroHigh);

			if (HelperClass.Helper.IsError(oReturnCode))
				return oReturnCode;

			Thread.Sleep(iTimeWait);

            oReturnCode = GetAV(oSignalAO, ref fZeroHighValue);

            if (HelperClass.Helper.IsError(oReturnCode))
				return oReturnCode;

            // Both points are checked against dStartMaxRel before any correction is written; a
            // failure at either one returns IOSignalToHiRelStart.
            oReturnCode = this.CheckToleranceRel(oSignalAO.m_fMaxValue * 3f / 4f, fZeroHighValue, dStartMaxRel);

            if (HelperClass.Helper.IsError(oReturnCode))
				return Model.ReturnCode.IOSignalToHiRelStart;

            oReturnCode = this.CheckToleranceRel(oSignalAO.m_fMaxValue / 4f, fZeroLowValue, dStartMaxRel);

            if (HelperClass.Helper.IsError(oReturnCode))
				return Model.ReturnCode.IOSignalToHiRelStart;

            // The ideal distance between the two points is half of full scale, so the gain is that
            // span divided by the measured span. Example with m_fMaxValue 10: readings of 2.6 and
            // 7.4 give 5 / 4.8 ≈ 1.0417.
            fValue = oSignalAO.m_fMaxValue / 2f / (fZeroHighValue - fZeroLowValue);
            // The offset is the count difference between the high point and where the gained high
            // reading lands, divided by 8 because the offset parameter counts in steps of 8.
            // Continuing the example: 7.4 / 10 * 32768 * 1.0417 ≈ 25258 counts, 24576 - 25258 =
            // -682, and integer division gives -85.
            lValue = (lZeroHigh - (long)(fZeroHighValue / oSignalAO.m_fMaxValue * lRange * fValue)) / 8;

			// The offset is written before the gain, and both are in place before the two points
			// are driven again for the end checks against dEndMaxRel.
			oReturnCode = Alignment.s_oModelAccess.WriteParam(this.m_strLocation, oSignalAO.m_oAOOffset, lValue);

			if (HelperClass.Helper.IsError(oReturnCode))
				return oReturnCode;

			oReturnCode = Alignment.s_oModelAccess.WriteParam(this.m_strLocation, oSignalAO.m_oAOCal, fValue);

			if (HelperClass.Helper.IsError(oReturnCode))
				return oReturnCode;

			oReturnCode = Alignment.s_oModelAccess.WriteParam(this.m_strLocation, oSignalAO.m_oOutputValue, (ulong)lZeroLow);

			if (HelperClass.Helper.IsError(oReturnCode))
				return oReturnCode;

			Thread.Sleep(iTimeWait);

            oReturnCode = GetAV(oSignalAO, ref fZeroLowValue);

            if (HelperClass.Helper.IsError(oReturnCode))
				return oReturnCode;

			oReturnCode = Alignment.s_oModelAccess.WriteParam(this.m_strLocation, oSignalAO.m_oOutputValue, (ulong)lZeroHigh);

			if (HelperClass.Helper.IsError(oReturnCode))
				return oReturnCode;

			Thread.Sleep(iTimeWait);

            oReturnCode = GetAV(oSignalAO, ref fZeroHighValue);

            if (HelperClass.Helper.IsError(oReturnCode))
				return oReturnCode;

            oReturnCode = this.CheckToleranceRel(oSignalAO.m_fMaxValue * 3f / 4f, fZeroHighValue, dEndMaxRel);

            if (HelperClass.Helper.IsError(oReturnCode))
				return Model.ReturnCode.IOSignalToHiRelEnd;

            oReturnCode = this.CheckToleranceRel(oSignalAO.m_fMaxValue / 4f, fZeroLowValue, dEndMaxRel);

            if (HelperClass.Helper.IsError(oReturnCode))
				return Model.ReturnCode.IOSignalToHiRelEnd;

            return Model.ReturnCode.OK;
        }

        /// <see cref="GartarioWCFLibrary.Alignment.Cal.CalSetpoint" />
        internal override Model.ReturnCode CalSetpoint(IO_Signal oIOS, double dStartMaxRel, double dEndMaxRel)
        {
			// Calibrates the setpoint input by comparing the value GetAV gives with the device's
			// raw count reading and writing their ratio as m_oSPCal.
			Model.ReturnCode oReturnCode;
            float fValue;
            int iTimeWait;
            long lOutputMax = 0x8000;
            float fAV = 1f;
            float fActualValue;
			GartarioServiceReference.ReturnReadParam oReturnReadParam;
			SignalSP oSignalSP = null;

			// Get IO-Object
			oReturnCode = GetSignalSP(oIOS, ref oSignalSP);

			if (HelperClass.Helper.IsError(oReturnCode))
				return oReturnCode;

			iTimeWait = GetTimeWait(oSignalSP);

			// SetDefault writes 1 to m_oSPCal, the only default link SignalSP sets, so the first
			// reading is uncorrected.
			oReturnCode = oSignalSP.SetDefault(this.m_strLocation);

			if (HelperClass.Helper.IsError(oReturnCode))
				return oReturnCode;

            Thread.Sleep(iTimeWait);

            oReturnCode = GetAV(oSignalSP, ref fAV);

            if (HelperClass.Helper.IsError(oReturnCode))
				return oReturnCode;

			oReturnReadParam = Alignment.s_oModelAccess.ReadParam(this.m_strLocation, oSignalSP.m_oActualValue);

			oReturnCode = (Model.ReturnCode)oReturnReadParam.m_unRC;

			if (HelperClass.Helper.IsError(oReturnCode))
				return oReturnCode;

            // The setpoint reading is in U16 counts, so the raw value is cast to float rather than
            // decoded as F32.
            fActualValue = (float)oReturnReadParam.m_ulValue;

            // Counts convert to units as m_fMaxValue * counts / 32768. For example, 16000 counts
            // with a maximum of 10 read as about 4.883.
            oReturnCode = this.CheckToleranceRel(fAV, oSignalSP.m_fMaxValue * fActualValue / lOutputMax, dStartMaxRel);

            if (HelperClass.Helper.IsError(oReturnCode))
                return Model.ReturnCode.IOSignalToHiRelStart;

            // The gain is the count expected for fAV divided by the measured count. With fAV 5, a
            // maximum of 10 and 16000 counts, it is 5 / 10 * 32768 / 16000 = 1.024.
            fValue = fAV / oSignalSP.m_fMaxValue * lOutputMax / fActualValue;

			oReturnCode = Alignment.s_oModelAccess.WriteParam(this.m_strLocation, oSignalSP.m_oSPCal, fValue);

			if (HelperClass.Helper.IsError(oReturnCode))
				return oReturnCode;

			Thread.Sleep(iTimeWait);

            // The reference value and the reading are taken again with the gain written, then
            // checked against dEndMaxRel.
            oReturnCode = GetAV(oSignalSP, ref fAV);

            if (HelperClass.Helper.IsError(oReturnCode))
				return oReturnCode;

			oReturnReadParam = Alignment.s_oModelAccess.ReadParam(this.m_strLocation, oSignalSP.m_oActualValue);

			oReturnCode = (Model.ReturnCode)oReturnReadParam.m_unRC;

			if (HelperClass.Helper.IsError(oReturnCode))
				return oReturnCode;

            fActualValue = (float)oReturnReadParam.m_ulValue;

            oReturnCode = this.CheckToleranceRel(fAV, oSignalSP.m_fMaxValue * fActualValue / lOutputMax, dEndMaxRel);

            if (HelperClass.Helper.IsError(oReturnCode))
				return Model.ReturnCode.IOSignalToHiRelEnd;

            return Model.ReturnCode.OK;
        }

        /// <see cref="GartarioWCFLibrary.Alignment.Cal.CalTemperature" />
        internal override Model.ReturnCode CalTemperature(IO_Signal oIOS, double dStartMaxAbs, double dEndMaxAbs)
        {
			// Sets the temperature offset to the difference between the value GetAV gives and the
			// device's F32 reading, after SetDefault has reset that offset to 0.
			Model.ReturnCode oReturnCode;
            float fOffset;
            int iTimeWait;
            float fAT = 1f;
            float fActualValue;
			GartarioServiceReference.ReturnReadParam oReturnReadParam;
			SignalTemp oSignalTemp = null;

			// Get IO-Object
			oReturnCode = GetSignalTemp(oIOS, ref oSignalTemp);

			if (HelperClass.Helper.IsError(oReturnCode))
				return oReturnCode;

			iTimeWait = GetTimeWait(oSignalTemp);

			oReturnCode = oSignalTemp.SetDefault(this.m_strLocation);

			if (HelperClass.Helper.IsError(oReturnCode))
				return oReturnCode;

            Thread.Sleep(iTimeWait);

            oReturnCode = GetAV(oSignalTemp, ref fAT);

            if (HelperClass.Helper.IsError(oReturnCode))
				return oReturnCode;

			oReturnReadParam = Alignment.s_oModelAccess.ReadParam(this.m_strLocation, oSignalTemp.m_oActualValue);

			oReturnCode = (Model.ReturnCode)oReturnReadParam.m_unRC;

            if (HelperClass.Helper.IsError(oReturnCode))
				return oReturnCode;

            fActualValue = HelperClass.DataType.GetF32(oReturnReadParam.m_ulValue);

            // This check compares two values, unlike the single-value CheckToleranceAbs that the
            // offset methods use; a failure returns IOSignalToHiAbsStart.
            oReturnCode = this.CheckToleranceAbs(fAT, fActualValue, dStartMaxAbs);

            if (HelperClass.Helper.IsError(oReturnCode))
				return Model.ReturnCode.IOSignalToHiAbsStart;

            // Because the offset was 0 while measuring, the difference is the whole correction.
            // Example: 25.0 from GetAV and a reading of 24.6 give an offset of 0.4.
            fOffset = fAT - fActualValue;

			oReturnCode = Alignment.s_oModelAccess.WriteParam(this.m_strLocation, oSignalTemp.m_oTempOffset, fOffset);

			if (HelperClass.Helper.IsError(oReturnCode))
				return oReturnCode;

			Thread.Sleep(iTimeWait);

			oReturnCode = GetAV(oSignalTemp, ref fAT);

            if (HelperClass.Helper.IsError(oReturnCode))
				return oReturnCode;

			oReturnReadParam = Alignment.s_oModelAccess.ReadParam(this.m_strLocation, oSignalTemp.m_oActualValue);

			oReturnCode = (Model.ReturnCode)oReturnReadParam.m_unRC;

            if (HelperClass.Helper.IsError(oReturnCode))
				return oReturnCode;

            fActualValue = HelperClass.DataType.GetF32(oReturnReadParam.m_ulValue);

            // The end check uses a fresh GetAV value and a fresh reading, both taken after the
            // offset is written.
            oReturnCode = this.CheckToleranceAbs(fAT, fActualValue, dEndMaxAbs);

            if (HelperClass.Helper.IsError(oReturnCode))
				return Model.ReturnCode.IOSignalToHiAbsEnd;

            return Model.ReturnCode.OK;
        }
    }
}
