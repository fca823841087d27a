/*
 * Builds an analog-output signal from parameter names and the values to apply. The seven
 * name-value pairs become hardware settings in the order given, and the last three names become
 * the links for the output value, its offset and its gain.
 */
namespace GartarioWCFLibrary.Alignment
{
	class SignalAO : Signal
	{
		internal SignalAO(IO_Signal oIOS, bool bMasterOnly, float fMaxValue,
			string strAverage, ulong ulAverageValue,
			string strRange, ulong ulRangeValue,
			string strPhase, ulong ulPhaseValue,
			string strValue, ulong ulValueValue,
			string strValuePh, ulong ulValuePhValue,
			string strScaleMin, float fScaleMinValue,
			string strScaleMax, float fScaleMaxValue,
			string strOutputValue,
			string strAOOffset,
			string strAOCal)
		{
			this.m_oIOS = oIOS;
			this.m_bMasterOnly = bMasterOnly;
			this.m_fMaxValue = fMaxValue;

			// If any of the ten names is null, nothing is added or linked and m_bStatusOK is
			// false, so SetDefault and SetHardware have nothing to act on.
			if (strAverage == null || strRange == null || strPhase == null || strValue == null || strValuePh == null 
				|| strScaleMin == null || strScaleMax == null || strOutputValue == null || strAOOffset == null || strAOCal == null)
			{
				this.m_bStatusOK = false;
			}
			else
			{
				// The ulong and float values box into the object overload of HWParam, so
				// SetHWParam writes them directly instead of merging them under a mask.
				this.m_listHWParam.Add(new HWParam(new Model.Link(strAverage), ulAverageValue));
				this.m_listHWParam.Add(new HWParam(new Model.Link(strRange), ulRangeValue));
				this.m_listHWParam.Add(new HWParam(new Model.Link(strPhase), ulPhaseValue));
				this.m_listHWParam.Add(new HWParam(new Model.Link(strValue), ulValueValue));
				this.m_listHWParam.Add(new HWParam(new Model.Link(strValuePh), ulValuePhValue));
				this.m_listHWParam.Add(new HWParam(new Model.Link(strScaleMin), fScaleMinValue));
				this.m_listHWParam.Add(new HWParam(new Model.Link(strScaleMax), fScaleMaxValue));
				this.m_oOutputValue = new Model.Link(strOutputValue);
				this.m_oAOOffset = new Model.Link(strAOOffset);
				this.m_oAOCal = new Model.Link(strAOCal);
			}
		}
	}
}
