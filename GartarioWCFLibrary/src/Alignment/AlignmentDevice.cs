using System;
using System.Threading;

namespace GartarioWCFLibrary.Alignment
{
	/// <summary>
	/// One sub-device to align. Each job runs on its own thread; Alignment joins oThread and takes
	/// oThreadRC.
	/// </summary>
	public class AlignmentDevice
	{
		private string m_strLocation;
		private Model.Link m_oLink;
		private DeviceType m_oDeviceType = DeviceType.UNKNOWN;
		private Cal m_oCal;
		private Thread m_oThread;
		private Model.ReturnCode m_oThreadRC = Model.ReturnCode.UNKNOWN;

		public DeviceType oDeviceType { get { return m_oDeviceType; } }
		public Thread oThread { get { return m_oThread; } }
		public Model.ReturnCode oThreadRC { get { return m_oThreadRC; } }

		/// <summary>
		/// Sets the sub-device and the calibration of its generation
		/// </summary>
		internal Model.ReturnCode SetSubDevice(IMeasureSignal oIMS, string strLocation, Model.Link oLink)
		{
			if (oIMS == null)
				return Model.ReturnCode.IOSignalNoMeasureInterface;

			m_strLocation = strLocation;
			m_oLink = new Model.Link(oLink);
			m_oDeviceType = DeviceType.G0;
			m_oCal = new Cal_G0(m_oLink);
			m_oCal.m_strLocation = strLocation;
			m_oCal.m_oLink = m_oLink;
			m_oCal.m_oIMS = oIMS;
			return Model.ReturnCode.OK;
		}

		internal void SetDefaultAll()
		{
			StartThread(() => m_oCal.SetDefaultAll());
		}

		internal void CalUIOffset(IO_Signal oIOS, double dStartMaxAbs, double dEndMaxAbs)
		{
			StartThread(() => m_oCal.CalOffset(oIOS, dStartMaxAbs, dEndMaxAbs));
		}

		internal void CalUIScaleInside(IO_Signal oIOS, double dStartMaxRel, double dEndMaxRel)
		{
			StartThread(() => m_oCal.CalScaleInside(oIOS, dStartMaxRel, dEndMaxRel));
		}

		internal void CalUIScaleTransformer(IO_Signal oIOS, double dStartMaxRel, double dEndMaxRel)
		{
			StartThread(() => m_oCal.CalScaleTransformer(oIOS, dStartMaxRel, dEndMaxRel));
		}

		internal void CalUIOffsetEff(IO_Signal oIOS, double dStartMaxAbs, double dEndMaxAbs)
		{
			StartThread(() => m_oCal.CalOffsetEff(oIOS, dStartMaxAbs, dEndMaxAbs));
		}

		internal void CalAnalogOutput(IO_Signal oIOS, double dStartMaxRel, double dEndMaxRel)
		{
			StartThread(() => m_oCal.CalAnalogOutput(oIOS, dStartMaxRel, dEndMaxRel));
		}

		internal void CalSetpoint(IO_Signal oIOS, double dStartMaxRel, double dEndMaxRel)
		{
			StartThread(() => m_oCal.CalSetpoint(oIOS, dStartMaxRel, dEndMaxRel));
		}

		internal void CalTemperature(IO_Signal oIOS, double dStartMaxAbs, double dEndMaxAbs)
		{
			StartThread(() => m_oCal.CalTemperature(oIOS, dStartMaxAbs, dEndMaxAbs));
		}

		/// <summary>
		/// Writes back the originals the hardware settings of this sub-device replaced
		/// </summary>
		internal void RestoreParam()
		{
			StartThread(() => HWParam.RestoreParam(m_strLocation, m_oLink));
		}

		/// <summary>
		/// Runs the job on a new thread. An exception of the job ends it with ReturnCode.Exception.
		/// </summary>
		private void StartThread(Func<Model.ReturnCode> oJob)
		{
			m_oThreadRC = Model.ReturnCode.UNKNOWN;
			m_oThread = new Thread(() =>
			{
				try
				{
					m_oThreadRC = oJob();
				}
				catch (Exception e)
				{
					HelperClass.Helper.ConsoleWriteLine("Exception AlignmentDevice: " + e.Message);
					m_oThreadRC = Model.ReturnCode.Exception;
				}
			});
			m_oThread.IsBackground = true;
			m_oThread.Start();
		}
	}
}
