/*
 * Builds a temperature signal with only a reading link and an offset link; m_fMaxValue stays 0 and
 * the signal has no hardware settings.
 */
namespace GartarioWCFLibrary.Alignment
{
	class SignalTemp : Signal
	{
		internal SignalTemp(IO_Signal oIOS, bool bMasterOnly, string strActualValue, string strTempOffset)
		{
			this.m_oIOS = oIOS;
			this.m_bMasterOnly = bMasterOnly;

			if (strActualValue == null || strTempOffset == null)
			{
				this.m_bStatusOK = false;
			}
			else
			{
				this.m_oActualValue = new Model.Link(strActualValue);
				this.m_oTempOffset = new Model.Link(strTempOffset);
			}
		}
	}
}
