/*
 * Builds a setpoint signal: the range and scale limits become hardware settings with their ulong
 * values, and the reading and gain names become m_oActualValue and m_oSPCal. Any null name leaves
 * all of them out and sets m_bStatusOK to false.
 */
namespace GartarioWCFLibrary.Alignment
{
	class SignalSP : Signal
	{
		internal SignalSP(IO_Signal oIOS, bool bMasterOnly, float fMaxValue,
			string strRange, ulong ulRangeValue,
			string strScaleMin, ulong ulScaleMinValue,
			string strScaleMax, ulong ulScaleMaxValue,
			string strActualValue,
			string strSPCal)
		{
			this.m_oIOS = oIOS;
			this.m_bMasterOnly = bMasterOnly;
			this.m_fMaxValue = fMaxValue;

			if (strRange == null || strActualValue == null || strScaleMin == null || strScaleMax == null || strSPCal == null)
			{
				this.m_bStatusOK = false;
			}
			else
			{
				this.m_listHWParam.Add(new HWParam(new Model.Link(strRange), ulRangeValue));
				this.m_listHWParam.Add(new HWParam(new Model.Link(strScaleMin), ulScaleMinValue));
				this.m_listHWParam.Add(new HWParam(new Model.Link(strScaleMax), ulScaleMaxValue));
				this.m_oActualValue = new Model.Link(strActualValue);
				this.m_oSPCal = new Model.Link(strSPCal);
			}
		}
	}
}
