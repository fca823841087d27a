namespace GartarioWCFLibrary.Alignment
{
	class SignalUI : Signal
	{
		/// <summary>
		/// Universal input. Only the actual value is required; a null name means the input has no
		/// such calibration parameter.
		/// </summary>
		internal SignalUI(IO_Signal oIOS, bool bMasterOnly, float fMaxValue,
			string strActualValue,
			string strOffset,
			string strOffsetEff,
			string strScaleInside,
			string strScaleTransformer)
		{
			this.m_oIOS = oIOS;
			this.m_bMasterOnly = bMasterOnly;
			this.m_fMaxValue = fMaxValue;

			if (strActualValue == null)
			{
				this.m_bStatusOK = false;
			}
			else
			{
				this.m_oActualValue = new Model.Link(strActualValue);
				if (strOffset != null)
					this.m_oOffset = new Model.Link(strOffset);
				if (strOffsetEff != null)
					this.m_oOffsetEff = new Model.Link(strOffsetEff);
				if (strScaleInside != null)
					this.m_oScaleInside = new Model.Link(strScaleInside);
				if (strScaleTransformer != null)
					this.m_oScaleTransformer = new Model.Link(strScaleTransformer);
			}
		}
	}
}
