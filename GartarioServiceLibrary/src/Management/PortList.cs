/*
 * PortList keeps the open PortService objects and reconciles them with the ports that are present.
 * CheckPortList reads Plug and Play entities through WMI and keeps those with a "(COMn)" name
 * whose ID matches a known device entry or the registry use list. It then closes COM ports that
 * vanished and opens new ones. Each opening runs on its own thread, tracked per port name so one
 * port is never opened twice at once. A successful opener adds its port to m_oOpenPortList under
 * m_oLock, the lock every list change takes. Ethernet and virtual ports enter through
 * CheckEthernetIsOpen and CheckVirtualIsOpen, and the vanished-port pass skips them.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using System.Reflection;
using System.Threading;
using GartarioServiceLibrary.Distribution;
using GartarioServiceLibrary.Data;
using GartarioServiceLibrary.HelperClass;
using System.Net;

namespace GartarioServiceLibrary.Management
{
	internal class PortList
	{
		/// <summary>
		/// Match rule used in GetPortList: with a non-empty strDeviceIdEnd, the device ID must end
		/// with it. Otherwise the ID must start with strDeviceIdStart and, when strManufacturer is
		/// non-empty, the manufacturer must start with it. anBaudRate always has three elements.
		/// </summary>
		private struct USBDevice
		{
			public string strDeviceIdStart;
			public string strDeviceIdEnd;
			public string strManufacturer;
			public int[] anBaudRate;

			public USBDevice(string strManufacturer, string strDeviceIdStart, string strDeviceIdEnd, int nBaudRate1, int nBaudRate2, int nBaudRate3)
			{
				this.strManufacturer = strManufacturer;
				this.strDeviceIdStart = strDeviceIdStart;
				this.strDeviceIdEnd = strDeviceIdEnd;
				anBaudRate = new int[3];
				anBaudRate[0] = nBaudRate1;
				anBaudRate[1] = nBaudRate2;
				anBaudRate[2] = nBaudRate3;
			}
		}

		private List<USBDevice> m_oUSBDeviceList = new List<USBDevice>();
		/// <summary>
		/// Supplies only its baud rates, and only to ports named in the registry use list.
		/// </summary>
		private USBDevice m_oUSBDeviceDefault = new USBDevice("", "", "", 115200, 3000000, 38400);

		protected List<PortService> m_oOpenPortList = new List<PortService>();
		protected object m_oLock = new object();

		/// <summary>
		/// Records the port name and creation time of an opener thread so later scans can age it.
		/// </summary>
		private class USBThread
		{
			public Thread oThread;
			public DateTime oDateTime;
			public string strPort;

			public USBThread(Thread oThread, string strPort)
			{
				this.oThread = oThread;
				oDateTime = DateTime.Now;
				this.strPort = strPort;
			}
		}

		private class ListUSBThread
		{
			private List<USBThread> m_listUSBThread = new List<USBThread>();

			public USBThread Get(string strPort)
			{
				foreach (USBThread oUSBThread in m_listUSBThread)
				{
					if (oUSBThread.strPort.Equals(strPort))
					{
						return oUSBThread;
					}
				}
				return null;
			}

			/// <summary>
			/// Walks backwards so Remove does not shift entries not yet visited. Stopped threads
			/// are removed. Threads older than 10 seconds get Join(10), which waits at most 10 ms
			/// and does not remove them, so a hung opener keeps its port name blocked until it
			/// ends.
			/// </summary>
			public void Stop()
			{
				for (int ndx = m_listUSBThread.Count - 1; ndx >= 0; ndx--)
				{
					USBThread oUSBThread = m_listUSBThread.ElementAt(ndx);

					if (oUSBThread.oThread.ThreadState == System.Threading.ThreadState.Stopped)
					{
						Helper.WriteStringToLogFile("__CheckPortIsOpen " + oUSBThread.oThread.ThreadState.ToString());
						m_listUSBThread.Remove(oUSBThread);
					}
					else if ((DateTime.Now - oUSBThread.oDateTime).TotalSeconds > 10)
					{
						Helper.WriteStringToLogFile("__ListUSBThread Join " + (DateTime.Now - oUSBThread.oDateTime).TotalSeconds.ToString());
						oUSBThread.oThread.Join(10);
					}
					Helper.WriteStringToLogFile("__CheckPortIsOpen Stop " + m_listUSBThread.Count.ToString());
				}
			}

			/// <summary>
			/// Null entries are ignored.
			/// </summary>
			public void Add(USBThread oUSBThread)
			{
				if (oUSBThread != null)
				{
					m_listUSBThread.Add(oUSBThread);
				}
			}
		}

		private ListUSBThread m_oListUSBThread = new ListUSBThread();

		/// <summary>
		/// Order matters because GetPortList takes the first match. A device ID
		/// "USB\VID_0483&amp;PID_5740\GARTARIO-XD" from an STMicroelectronics manufacturer matches
		/// the third entry before the GARTARIO-XD entry is tried.
		/// </summary>
		internal PortList()
		{
			m_oUSBDeviceList.Add(new USBDevice("", "ACPI\\PNP0501", "", 115200, 38400, 0)); //MS DVM
			m_oUSBDeviceList.Add(new USBDevice("Texas Instruments", "USB\\VID_2047&PID_0300", "", 115200, 0, 0)); //GartarioAS-Master (USB) VID_2047&PID_0300
			m_oUSBDeviceList.Add(new USBDevice("STMicroelectronics", "USB\\VID_0483&PID_5740", "", 115200, 0, 0)); //GartarioModule (USB) VID_0483&PID_5740 STMicroelectronics
			m_oUSBDeviceList.Add(new USBDevice("", "", "PID_5740\\GARTARIO-AS", 115200, 0, 0)); //GARTARIO-AS
			m_oUSBDeviceList.Add(new USBDevice("", "", "PID_5740\\GARTARIO-AS_S", 115200, 0, 0)); //GARTARIO-AS_S
			m_oUSBDeviceList.Add(new USBDevice("", "", "PID_5740\\GARTARIO-XD", 115200, 0, 0)); //GARTARIO-XD
			m_oUSBDeviceList.Add(new USBDevice("", "", "PID_5740\\BBMV2", 115200, 0, 0)); //BBMV2
			m_oUSBDeviceList.Add(new USBDevice("", "", "PID_5740\\DX_BMV1", 115200, 0, 0)); //DX-BMV1
			m_oUSBDeviceList.Add(new USBDevice("FTDI", "FTDIBUS", "", 115200, 0, 0));
			m_oUSBDeviceList.Add(new USBDevice("Prolific", "USB\\VID_067B&PID_2303", "", 115200, 38400, 0));
			m_oUSBDeviceList.Add(new USBDevice("Moxa Inc.", "MXUPSER\\MXUPORT", "", 115200, 0, 0)); //Moxa Inc. Multiport Serial Board (Driver Version: v4.0.120 build 12020709 May 30 2013)
		}

		/// <summary>
		/// The IP text becomes the port name, and the non-null address later makes InitChannel
		/// choose Ethernet; a null address throws at ToString.
		/// </summary>
		public void CheckEthernetIsOpen(IPAddress oIPAddress)
		{
			List<PortInformation> oPortList = new List<PortInformation>();
			PortInformation oPort = new PortInformation();

			oPort.m_oIPAddress = oIPAddress;
			oPort.m_strPortName = oPort.m_oIPAddress.ToString();
			oPortList.Add(oPort);
			lock (m_oLock)
			{
				CheckPortIsOpen(oPortList);
			}
		}

		/// <summary>
		/// A ucFirstSubDevice other than 0xff makes InitChannel choose the virtual channel; passing
		/// 0xff falls through to the COM-name check instead.
		/// </summary>
		public void CheckVirtualIsOpen(string strPortName, byte ucFirstSubDevice, string strProcessName )
		{
			List<PortInformation> oPortList = new List<PortInformation>();
			PortInformation oPort = new PortInformation();

			oPort.m_strPortName = strPortName;
			oPort.m_ucFirstSubDevice = ucFirstSubDevice;
			oPort.m_strProcessName = strProcessName;
			oPortList.Add(oPort);
			lock (m_oLock)
			{
				CheckPortIsOpen(oPortList);
			}
		}

		/// <summary>
		/// Callers hold m_oLock. Ports already open by name are skipped, and the slow Start probe
		/// runs on the new thread outside the lock. That thread re-takes m_oLock to add its port,
		/// so the add waits until the current scan releases it.
		/// </summary>
		private void CheckPortIsOpen(List<PortInformation> oNewPortList)
		{
			try
			{
				for (int ndx = 0; ndx < oNewPortList.Count; ndx++)
				{
					PortInformation oPortNew = oNewPortList[ndx];
					if (m_oOpenPortList.Find(e => e.m_strPortName.Equals(oPortNew.m_strPortName)) == null)
					{
						// oPortNew is declared inside the loop body, so each thread captures its
						// own PortInformation.
						Thread oThread = new Thread(() =>
						{
							PortService oPortService = null;
							try
							{
								oPortService = new PortService(oPortNew);
								ReturnCode oRC = oPortService.Start();
								if (oRC == ReturnCode.ComPort_IsOpen)
								{
									Helper.TraceWriteLine("Open new port " + oPortNew.m_strPortName);

									// Opener threads add to the list under m_oLock, the same
									// lock held by the scan and close calls.
									lock (m_oLock)
									{
										m_oOpenPortList.Add(oPortService);
										oPortService.m_oInform.InformAddPort(oPortService.m_strPortName, null);
									}
								}
								else
								{
									Helper.TraceWriteLine("Can't open new port " + oPortNew.m_strPortName);
									// A port that fails to start is closed and never added, so the
									// next scan may try it again.
									oPortService.Stop();
								}
							}
							catch (ThreadAbortException oEx)
							{
								Helper.AddApplicationEventLogEntry("PortList:CheckPortIsOpen ThreadAbortException\r\nEvent:" + oEx, EventLogEntryType.Error);
							}
							catch (Exception oEx)
							{
								Helper.TraceWriteLine("Can't open new port " + oPortNew.m_strPortName + "/n/r" + oEx.Message);
							}
						});
						oThread.Name = "OpenPort " + oPortNew.m_strPortName;
						// Pruning first lets a finished opener's name be reused. If a tracked
						// thread for the name remains, this new Thread is discarded unstarted,
						// which also covers duplicate names in one input list.
						m_oListUSBThread.Stop();
						if (m_oListUSBThread.Get(oPortNew.m_strPortName) == null)
						{
							USBThread oUSBThread = new USBThread(oThread, oPortNew.m_strPortName);
							oThread.Start();
							m_oListUSBThread.Add(oUSBThread);
						}
					}
				}
			}
			catch (ThreadAbortException oEx)
			{
				Helper.AddApplicationEventLogEntry("PortList:CheckPortIsOpen ThreadAbortException\r\nEvent:" + oEx, EventLogEntryType.Error);
			}
		}

		/// <summary>
		/// Restarts the foreach after each removal, because removing from a List during enumeration
		/// makes the enumerator throw InvalidOperationException. Only non-Ethernet, non-virtual
		/// ports absent from the new list are stopped. Each is locked on the port object while
		/// stopping and notifying.
		/// </summary>
		private void CheckPortMustClose(List<PortInformation> oNewPortList)
		{
			bool bChanged = true;

			while (bChanged)
			{
				bChanged = false;
				foreach (PortService oPortOld in m_oOpenPortList)
				{
					if ((oPortOld.m_oIPAddress == null) && (!oPortOld.bVirtual))
					{
						if (oNewPortList.Find(e => e.m_strPortName.Equals(oPortOld.m_strPortName)) == null)
						{
							lock (oPortOld)
							{
								oPortOld.Stop();
								m_oOpenPortList.Remove(oPortOld);
								oPortOld.m_oInform.InformRemovePort(oPortOld.m_strPortName, null);
								Helper.TraceWriteLine("Close port " + oPortOld.m_strPortName);
							}
							bChanged = true;
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Uses the same restart-after-removal loop as CheckPortMustClose but closes every port,
		/// Ethernet and virtual included.
		/// </summary>
		private void CloseAll()
		{
			bool bChanged = true;

			while (bChanged)
			{
				bChanged = false;
				foreach (PortService oPortOld in m_oOpenPortList)
				{
					lock (oPortOld)
					{
						oPortOld.Stop();
						m_oOpenPortList.Remove(oPortOld);
						oPortOld.m_oInform.InformRemovePort(oPortOld.m_strPortName, (Publisher)null);
						Helper.TraceWriteLine("Close port " + oPortOld.m_strPortName);
					}
					bChanged = true;
					break;
				}
			}
		}

		/// <summary>
		/// Collapses doubled backslashes, then closes the first port whose DeviceID occurs inside
		/// the argument. Example: "USB\\\\VID_2047" becomes "USB\\VID_2047" before matching. The
		/// break ends enumeration right after Remove.
		/// </summary>
		internal void DeviceIDMustClose(string strDeviceID) 
		{
			string strSaveDevicenID = "";

			lock (m_oLock)
			{
				try
				{
					strSaveDevicenID = strDeviceID.Replace("\\\\", "\\");
				}
				catch (Exception oEx)
				{
					Helper.AddServerDebugLogEntry(oEx);
				}

				try
				{
					foreach (PortService oPortOld in m_oOpenPortList)
					{
						if ((oPortOld.m_strDeviceID != null) && (strSaveDevicenID.Contains(oPortOld.m_strDeviceID)))
						{
							lock (oPortOld)
							{
								oPortOld.Stop();
								m_oOpenPortList.Remove(oPortOld);
								oPortOld.m_oInform.InformRemovePort(oPortOld.m_strPortName, null);
								Helper.TraceWriteLine("Close port " + oPortOld.m_strPortName);
								break;
							}
						}
					}
				}
				catch (Exception oEx)
				{
					Helper.AddServerDebugLogEntry(oEx);
				}
			}
		}

		/// <summary>
		/// Needs an exact name match and returns straight after the first removal, so the
		/// enumeration never continues over the changed list.
		/// </summary>
		internal void PortMustClose(string strPort)
		{
			lock (m_oLock)
			{
				foreach (PortService oPortOld in m_oOpenPortList)
				{
					if (strPort.Equals(oPortOld.m_strPortName))
					{
						lock (oPortOld)
						{
							oPortOld.Stop();
							m_oOpenPortList.Remove(oPortOld);
							oPortOld.m_oInform.InformRemovePort(oPortOld.m_strPortName, null);
							Helper.TraceWriteLine("Close port " + oPortOld.m_strPortName);
							return;
						}
					}
				}
			}
		}

		/// <summary>
		/// ReturnImmediately false makes the query wait for the full result set. An entity passes
		/// only with a Manufacturer, a DeviceID equal to its PNPDeviceID, and a Name containing
		/// "(COM". Example: "USB Serial Port (COM7)" is cut to "COM7)" and then to "COM7". Only
		/// ObjectDisposedException is caught here, yielding an empty list; other exceptions reach
		/// CheckPortList.
		/// </summary>
		private List<PortInformation> GetPortList()
		{
			List<PortInformation> oNewPortList = new List<PortInformation>();

			ManagementScope oManagementScope = new ManagementScope("\\\\localhost\\root\\cimv2");
			oManagementScope.Connect();
			ObjectQuery oObjectQuery = new ObjectQuery("SELECT * FROM Win32_PNPEntity");
			EnumerationOptions oEnumerationOptions = new EnumerationOptions();
			oEnumerationOptions.ReturnImmediately = false;
			ManagementObjectSearcher oObjectSearcher = new ManagementObjectSearcher(oManagementScope, oObjectQuery, oEnumerationOptions);
			ManagementObjectCollection oManagementObjects = oObjectSearcher.Get();
			try
			{
				string[] astrPortBlock = GartarioWCFLibrary.HelperClass.MyRegistry.astrPortBlock;
				string[] astrPortUse = GartarioWCFLibrary.HelperClass.MyRegistry.astrPortUse;

				foreach (ManagementObject oManagementObject in oManagementObjects)
				{
					PortInformation oNewPort = new PortInformation();

					oNewPort.m_strManufacturer = oManagementObject["Manufacturer"] as string;
					if (oNewPort.m_strManufacturer != null)
					{
						oNewPort.m_strDeviceID = oManagementObject["DeviceID"] as string;
						if (oNewPort.m_strDeviceID != null)
						{
							string strPNPDeviceID = oManagementObject["PNPDeviceID"] as string;
							if ((strPNPDeviceID != null) && (strPNPDeviceID == oNewPort.m_strDeviceID))
							{
								oNewPort.m_strName = oManagementObject["Name"] as string;
								if (oNewPort.m_strName != null)
								{
									int ndx = oNewPort.m_strName.IndexOf("(COM");
									if (ndx >= 0)
									{
										string strPortName = oNewPort.m_strName.Substring(ndx + 1);
										ndx = strPortName.IndexOf(")");
										if (ndx > 0)
										{
											oNewPort.m_strPortName = strPortName.Substring(0, ndx);
											// Blocked names are dropped even when they also appear
											// in the use list, and use-list names skip device
											// matching entirely.
											if (astrPortBlock.Contains(oNewPort.m_strPortName))
											{
											}
											else if (astrPortUse.Contains(oNewPort.m_strPortName))
											{
												oNewPort.m_anBaudRate = m_oUSBDeviceDefault.anBaudRate;
												oNewPortList.Add(oNewPort);
											}
											else
											{
												foreach (USBDevice oUSBDevice in m_oUSBDeviceList)
												{
													if (((!oUSBDevice.strDeviceIdEnd.Equals("")) && (oNewPort.m_strDeviceID.EndsWith(oUSBDevice.strDeviceIdEnd))) || ((oUSBDevice.strDeviceIdEnd.Equals("")) && (oNewPort.m_strDeviceID.StartsWith(oUSBDevice.strDeviceIdStart)) && ((oUSBDevice.strManufacturer.Equals("")) || (oNewPort.m_strManufacturer.StartsWith(oUSBDevice.strManufacturer)))))
													{
														oNewPort.m_anBaudRate = oUSBDevice.anBaudRate;
														oNewPortList.Add(oNewPort);
														break;
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			catch (ObjectDisposedException oEx)
			{
				Helper.AddServerDebugLogEntry(oEx);
				oNewPortList = new List<PortInformation>();
			}
			return oNewPortList;
		}

		/// <summary>
		/// Scans before deciding anything. When Server.nCounter is below 1, every port is closed
		/// and the method returns. An empty scan first sends a "COM*" removal through a new Port's
		/// Inform, then removals run before openings within a single hold of m_oLock. Any exception
		/// is only logged.
		/// </summary>
		internal void CheckPortList()
		{
			Helper.WriteStringToLogFile("__CheckPortList");
			try
			{
				List<PortInformation> oNewPortList = GetPortList();
				if (Server.nCounter < 1)
				{
					lock (m_oLock)
					{
						CloseAll();
					}
					return;
				}
				if (oNewPortList.Count < 1)
				{
					// Only m_oInform of this Port is used; its channel is never touched, so
					// InitChannel is not needed.
					new Port().m_oInform.InformRemovePort("COM*", (Publisher)null);
				}
				lock (m_oLock)
				{
					CheckPortMustClose(oNewPortList);
					CheckPortIsOpen(oNewPortList);
				}
			}
			catch (Exception oEx)
			{
				Helper.AddServerDebugLogEntry(oEx);
			}
		}

		/// <summary>
		/// First sends a removal notice named "Start " plus the assembly build time, then each open
		/// port's own port and device information under m_oLock.
		/// </summary>
		public void InformAll(Publisher oPublisher)
		{
			Inform oInform = new Inform();
			oInform.InformRemovePort("Start "+ Helper.DateTimeToString(HelperClass.BuildDateTime.GetBuildDateTime(Assembly.GetExecutingAssembly())), oPublisher);
			lock (m_oLock)
			{
				foreach (PortService oPortService in m_oOpenPortList)
				{
					oPortService.InformAll(oPublisher);
				}
			}
		}

		/// <summary>
		/// Forwards the alive notice only for a non-null publisher.
		/// </summary>
		public void InformAlive(Publisher oPublisher)
		{
			Inform oInform = new Inform();
			if (oPublisher != null)
			{
				oInform.InformAlive(oPublisher);
			}
		}
	}
}
