using System;
using System.Collections.Generic;

namespace GartarioWCFLibrary.Alignment
{
	/// <summary>
	/// Calibration of one sub-device. The signal lists hold the signals the device generation
	/// offers; the derived class does the steps.
	/// </summary>
	abstract class Cal
	{
		/// <summary>
		/// Wait (ms) after a write, before the device is read again
		/// </summary>
		private const int s_iTimeWait = 1000;

		internal string m_strLocation;
		internal Model.Link m_oLink;
		internal IMeasureSignal m_oIMS;

		internal List<SignalUI> m_listSignalUI = new List<SignalUI>();
		internal List<SignalSP> m_listSignalSP = new List<SignalSP>();
		internal List<SignalAO> m_listSignalAO = new List<SignalAO>();
		internal List<SignalTemp> m_listSignalTemp = new List<SignalTemp>();

		internal abstract Model.ReturnCode SetDefaultAll();
		internal abstract Model.ReturnCode CalOffset(IO_Signal oIOS, double dStartMaxAbs, double dEndMaxAbs);
		internal abstract Model.ReturnCode CalOffsetEff(IO_Signal oIOS, double dStartMaxAbs, double dEndMaxAbs);
		internal abstract Model.ReturnCode CalScaleInside(IO_Signal oIOS, double dStartMaxRel, double dEndMaxRel);
		internal abstract Model.ReturnCode CalScaleTransformer(IO_Signal oIOS, double dStartMaxRel, double dEndMaxRel);
		internal abstract Model.ReturnCode CalAnalogOutput(IO_Signal oIOS, double dStartMaxRel, double dEndMaxRel);
		internal abstract Model.ReturnCode CalSetpoint(IO_Signal oIOS, double dStartMaxRel, double dEndMaxRel);
		internal abstract Model.ReturnCode CalTemperature(IO_Signal oIOS, double dStartMaxAbs, double dEndMaxAbs);

		internal Model.ReturnCode GetSignalUI(IO_Signal oIOS, ref SignalUI oSignalUI)
		{
			oSignalUI = m_listSignalUI.Find(e => e.m_oIOS == oIOS);
			return PrepareSignal(oSignalUI);
		}

		internal Model.ReturnCode GetSignalAO(IO_Signal oIOS, ref SignalAO oSignalAO)
		{
			oSignalAO = m_listSignalAO.Find(e => e.m_oIOS == oIOS);
			return PrepareSignal(oSignalAO);
		}

		internal Model.ReturnCode GetSignalSP(IO_Signal oIOS, ref SignalSP oSignalSP)
		{
			oSignalSP = m_listSignalSP.Find(e => e.m_oIOS == oIOS);
			return PrepareSignal(oSignalSP);
		}

		internal Model.ReturnCode GetSignalTemp(IO_Signal oIOS, ref SignalTemp oSignalTemp)
		{
			oSignalTemp = m_listSignalTemp.Find(e => e.m_oIOS == oIOS);
			return PrepareSignal(oSignalTemp);
		}

		/// <summary>
		/// A signal the device does not have gives Unknown_Object, one with a missing parameter
		/// name Unknown_Param. Otherwise its hardware settings for the calibration are applied
		/// (RestoreParam undoes them).
		/// </summary>
		private Model.ReturnCode PrepareSignal(Signal oSignal)
		{
			if (oSignal == null)
				return Model.ReturnCode.Unknown_Object;

			if (!oSignal.m_bStatusOK)
				return Model.ReturnCode.Unknown_Param;

			return oSignal.SetHardware(m_strLocation);
		}

		internal int GetTimeWait(Signal oSignal)
		{
			return s_iTimeWait;
		}

		/// <summary>
		/// Gets the reference value of the signal from the measure interface of the caller
		/// </summary>
		internal Model.ReturnCode GetAV(Signal oSignal, ref float fValue)
		{
			if (m_oIMS == null)
				return Model.ReturnCode.IOSignalNoMeasureInterface;

			return m_oIMS.GetAV(m_strLocation, m_oLink, oSignal.m_oIOS, ref fValue);
		}

		/// <summary>
		/// OK, if the value is at most dMaxAbs away from 0
		/// </summary>
		internal Model.ReturnCode CheckToleranceAbs(double dValue, double dMaxAbs)
		{
			if (Math.Abs(dValue) <= dMaxAbs)
				return Model.ReturnCode.OK;
			return Model.ReturnCode.ERROR;
		}

		/// <summary>
		/// OK, if the value is at most dMaxAbs away from the reference
		/// </summary>
		internal Model.ReturnCode CheckToleranceAbs(float fReference, float fValue, double dMaxAbs)
		{
			return CheckToleranceAbs((double)fValue - fReference, dMaxAbs);
		}

		/// <summary>
		/// OK, if the value is at most dMaxRel (a fraction, 0.01 = 1 %) of the reference away from
		/// the reference
		/// </summary>
		internal Model.ReturnCode CheckToleranceRel(float fReference, float fValue, double dMaxRel)
		{
			if (Math.Abs((double)fValue - fReference) <= Math.Abs(fReference) * dMaxRel)
				return Model.ReturnCode.OK;
			return Model.ReturnCode.ERROR;
		}
	}
}
