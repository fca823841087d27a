namespace GartarioWCFLibrary.Alignment
{
	/// <summary>
	/// Kind of a calibratable signal of a sub-device: universal input, analog output, setpoint,
	/// temperature
	/// </summary>
	public enum IO_Signal
	{
		UNKNOWN,
		UI,
		AO,
		SP,
		TEMP,
	}

	/// <summary>
	/// Device generation, which decides the calibration steps (G0: Cal_G0). UNKNOWN selects all.
	/// </summary>
	public enum DeviceType
	{
		UNKNOWN,
		G0,
	}

	/// <summary>
	/// External measurement, handed in by the caller of Alignment.GetSubDevices. It gives the
	/// reference value of a signal of one sub-device.
	/// </summary>
	public interface IMeasureSignal
	{
		/// <summary>
		/// Measures the reference (actual) value of a signal
		/// </summary>
		/// <param name="strLocation">Location of the device</param>
		/// <param name="oLink">Link of the sub-device</param>
		/// <param name="oIOS">Signal to measure</param>
		/// <param name="fValue">Measured value</param>
		/// <returns>ReturnCode.OK, if measured</returns>
		Model.ReturnCode GetAV(string strLocation, Model.Link oLink, IO_Signal oIOS, ref float fValue);
	}
}
