/*
 * Port wraps one communication channel, chosen by InitChannel as Ethernet, virtual, COM or the
 * base Channel, and drives all device traffic through it. Start probes baud rates, opening the
 * channel and accepting it only when the peer returns a device number or reports boot mode. After
 * that it creates the device model and a cyclic reader. SendTelegram serialises every exchange on
 * m_oLockChannel and retries until a success-like status. The Read helpers validate reply lengths
 * and return null on any mismatch. InitChannel must run before any other member, because the
 * forwarding properties and every channel call dereference m_oChannel.
 */
using System;
using System.Linq;
using GartarioServiceLibrary.Management.Model;
using GartarioServiceLibrary.Data;
using GartarioServiceLibrary.HelperClass;
using System.Net;

namespace GartarioServiceLibrary.Management
{
	internal class Port
	{
		/// <summary>
		/// Guards m_oInform and m_oDevice in InformAll; it is separate from m_oLockChannel, so
		/// publishing never waits on channel I/O.
		/// </summary>
		protected object m_oLockData = new object();
		internal Inform m_oInform = new Inform();
		public string m_strPortName { get { return m_oChannel.m_strPortName; } }
		public int[] m_anBaudRate { get { return m_oChannel.m_anBaudRate; } }
		public string m_strDeviceID { get { return m_oChannel.m_strDeviceID; } }
		public IPAddress m_oIPAddress { get { return m_oChannel.m_oIPAddress; } }
		public Boolean bVirtual { get { return m_oChannel.bVirtual; } }

		private Channel m_oChannel;
		private object m_oLockChannel = new object();
		private ThreadReadCyclic m_oThreadReadCyclic;

		internal Device m_oDevice;

		public Port()
		{ }

		/// <summary>
		/// Checks run in a fixed order, so the first that applies wins: null info gives a base
		/// Channel, an IP address gives Ethernet, and an m_ucFirstSubDevice other than 0xff gives
		/// virtual. A name containing "COM" in any case gives a COM port; anything else gives a
		/// base Channel. Example: name "com3" with no IP and 0xff yields ChannelComPort.
		/// </summary>
		protected void InitChannel(PortInformation oPortInformation)
		{
			if (oPortInformation == null)
			{
				m_oChannel = new Channel();
				return;
			}

			if (oPortInformation.m_oIPAddress != null)
			{
				m_oChannel = new ChannelEthernet(oPortInformation);
				return;
			}

			if (oPortInformation.m_ucFirstSubDevice != 0xff)
			{
				m_oChannel = new ChannelVirtual(oPortInformation);
				return;
			}

			// Reached only without an IP and with 0xff, so m_strPortName must be non-null here or
			// ToUpper throws; only this branch closes a previous channel first.
			if (oPortInformation.m_strPortName.ToUpper().Contains("COM"))
			{
				if (m_oChannel != null)
				{
					m_oChannel.Close();
					m_oChannel = null;
				}
				m_oChannel = new ChannelComPort(oPortInformation);
				return;
			}
			m_oChannel = new Channel();
		}

		/// <summary>
		/// Runs entirely under m_oLockChannel. An already open channel returns ComPort_WasOpen
		/// without probing. On success the device is created once and reused on later starts, while
		/// a new cyclic reader is made every time. On failure Stop re-enters the same lock, which
		/// Monitor allows on the owning thread.
		/// </summary>
		internal ReturnCode Start()
		{
			ReturnCode oReturnCode;

			lock (m_oLockChannel)
			{
				TelegramLog.WriteString(m_strPortName, "--- Port started ---", true);
				if (m_oChannel.IsOpen())
				{
					return ReturnCode.ComPort_WasOpen;
				}
				oReturnCode = CheckConnection();
				if (oReturnCode == ReturnCode.ComPort_IsOpen)
				{
					if (m_oDevice == null)
					{
						m_oDevice = new Device(new InfoDevice(), m_strPortName);
						// The cast requires this object to be a PortService, otherwise it throws
						// InvalidCastException.
						m_oThreadReadCyclic = new ThreadReadCyclic((PortService)this);
						m_oDevice.oDeviceChangeState = ChangeState.Struct;
					}
					else
					{
						m_oThreadReadCyclic = new ThreadReadCyclic((PortService)this);
						m_oDevice.oDeviceChangeState = ChangeState.Struct;
					}
				}
				else
				{
					Stop();
				}
			}
			return oReturnCode;
		}

		/// <summary>
		/// First calls SwitchBaudRate(true), then keeps calling SwitchBaudRate(false) and retrying.
		/// It returns on the first ComPort_IsOpen, or when SwitchBaudRate returns false, in which
		/// case the last failing code is returned.
		/// </summary>
		private ReturnCode CheckConnection()
		{
			ReturnCode oReturnCode;

			m_oChannel.SwitchBaudRate(true);
			oReturnCode = TryConnect();
			while (oReturnCode != ReturnCode.ComPort_IsOpen)
			{
				if (!m_oChannel.SwitchBaudRate(false))
				{
					return oReturnCode;
				}
				oReturnCode = TryConnect();
			}
			return oReturnCode;
		}

		/// <summary>
		/// Closes first so every attempt reopens with the current settings. An open code other than
		/// ComPort_IsOpen passes through unchanged, while an open port whose peer answers neither
		/// query becomes ComPort_DeviceIsNotFromLANNEREL.
		/// </summary>
		internal ReturnCode TryConnect()
		{
			ReturnCode oReturnCode;

			m_oChannel.Close();
			oReturnCode = m_oChannel.Open();
			if (oReturnCode == ReturnCode.ComPort_IsOpen)
			{
				if (ReadDeviceNumber(new Link()) == null)
				{
					if (!IsFirmwareInBootMode())
					{
						oReturnCode = ReturnCode.ComPort_DeviceIsNotFromLANNEREL;
					}
				}
			}
			return oReturnCode;
		}

		/// <summary>
		/// m_oChannel.Stop is called before taking m_oLockChannel, so it runs even while another
		/// thread holds that lock in SendTelegram or Start.
		/// </summary>
		internal void Stop()
		{
			m_oChannel.Stop();
			lock (m_oLockChannel)
			{
				if (m_oThreadReadCyclic != null)
				{
					m_oThreadReadCyclic.m_bContinue = false;
				}
				m_oThreadReadCyclic = null;
				m_oChannel.Close();
				TelegramLog.Flush();
				TelegramLog.WriteString(m_strPortName, "--- Port stoped ---", true);
			}
		}

		internal void Open()
		{
			lock (m_oLockChannel)
			{
				m_oChannel.Open();
				TelegramLog.Flush();
				TelegramLog.WriteString(m_strPortName, "--- Port Open ---", true);
			}
		}

		internal void Close()
		{
			lock (m_oLockChannel)
			{
				m_oChannel.Close();
				TelegramLog.Flush();
				TelegramLog.WriteString(m_strPortName, "--- Port Close ---", true);
			}
		}

		/// <summary>
		/// Each pass clears and resends the telegram. OK, Datalogger, CommandStarted,
		/// CommandRunning and the two bootloader statuses return at once, while null replies and
		/// other statuses repeat. This method never changes nRetryCounter, so the loop ends only
		/// when the Telegram members advance it. A counter already at its maximum sends nothing and
		/// returns null.
		/// </summary>
		protected Telegram SendTelegram(Telegram oTelegram)
		{
			Telegram oTelegramIn;
			ReturnCode nStatus = ReturnCode.OK;

			oTelegramIn = null;
			lock (m_oLockChannel)
			{
				while (oTelegram.nRetryCounter < oTelegram.nRetryCounterMax)
				{
					oTelegram.ClearTelegram();
					oTelegramIn = m_oChannel.SendTelegram(oTelegram);
					if (oTelegramIn != null)
					{
						nStatus = oTelegramIn.GetStatus();
						switch (nStatus)
						{
							case ReturnCode.OK:
							case ReturnCode.Datalogger:
							case ReturnCode.CommandStarted:
							case ReturnCode.CommandRunning:
							case ReturnCode.BOOTLOADER_IDNotSet:
							case ReturnCode.BOOTLOADER_VersionUnknown:
								return oTelegramIn;
						}
					}
				}
				// nStatus holds the status of the last non-null reply only, and the returned
				// telegram may carry an error status, so callers must check GetStatus.
				if ((oTelegram.nRetryCounter >= oTelegram.nRetryCounterMax) && (oTelegramIn != null) && (nStatus != ReturnCode.OK))
				{
					Helper.AddServerDebugLogEntry(null, " Port=" + m_strPortName + "  " + oTelegramIn.GetDebugInfo());
				}
			}
			return oTelegramIn;
		}

		/// <summary>
		/// The payload is a count byte followed by that many codes. Example: {3,a,b,c} gives
		/// {a,b,c}, {3,a,b} is logged and gives null, and {0} gives an empty array.
		/// </summary>
		protected byte[] ReadFC(Link oLink)
		{
			byte[] anFC;
			int nCount;
			Telegram oTelegramIn;
			Telegram oTelegramOut = new Telegram(FC.Read_FC, oLink);

			oTelegramIn = SendTelegram(oTelegramOut);
			if ((oTelegramIn == null) || (oTelegramIn.GetStatus() != ReturnCode.OK))
			{
				return null;
			}
			anFC = oTelegramIn.GetDataIn();
			if (anFC == null)
			{
				TelegramLog.WriteError(m_strPortName, "ReadFC no Data\n");
				return null;
			}
			if (anFC.Length < 1)
			{
				TelegramLog.WriteError(m_strPortName, "ReadFC no Data\n");
				return null;
			}
			nCount = anFC[0];
			if (anFC.Length != (nCount + 1))
			{
				TelegramLog.WriteError(m_strPortName, "ReadFC wrong Data length\n");
				return null;
			}
			byte[] anFCMinimal = new byte[nCount];
			for (int ndx = 0; ndx < nCount; ndx++)
			{
				anFCMinimal[ndx] = anFC[1 + ndx];
			}
			return anFCMinimal;
		}

		protected byte[] ReadDeviceNumber(Link oLink)
		{
			byte[] anDeviceNumber;
			Telegram oTelegramIn;
			Telegram oTelegramOut = new Telegram(FC.Read_DeviceNumber, oLink);

			oTelegramIn = SendTelegram(oTelegramOut);
			if ((oTelegramIn == null) || (oTelegramIn.GetStatus() != ReturnCode.OK))
			{
				return null;
			}
			anDeviceNumber = oTelegramIn.GetDataIn();
			if (anDeviceNumber == null)
			{
				TelegramLog.WriteError(m_strPortName, "ReadDeviceNumber no Data\n");
				return null;
			}
			// Accepts 1 to 32 bytes and returns the payload array unchanged.
			if ((anDeviceNumber.Length < 1) || (anDeviceNumber.Length > 32))
			{
				TelegramLog.WriteError(m_strPortName, "ReadDeviceNumber wrong Data length\n");
				return null;
			}
			return anDeviceNumber;
		}

		/// <summary>
		/// Sent without a Link. It needs exactly 4 payload bytes and tests bit 0 of the integer
		/// built by Helper.GetIntFromArray: a value of 1 or 3 gives true, 2 gives false.
		/// </summary>
		protected Boolean IsFirmwareInBootMode()
		{
			byte[] anStatus;
			Telegram oTelegramIn;
			Telegram oTelegramOut = new Telegram(FC.BOOTLOADER_Get_Status);

			oTelegramIn = SendTelegram(oTelegramOut);
			if ((oTelegramIn == null) || (oTelegramIn.GetStatus() != ReturnCode.OK))
			{
				return false;
			}
			anStatus = oTelegramIn.GetDataIn();
			if (anStatus == null)
			{
				TelegramLog.WriteError(m_strPortName, "IsFirmwareInBootMode no Data\n");
				return false;
			}
			if (anStatus.Length != 4)
			{
				TelegramLog.WriteError(m_strPortName, "IsFirmwareInBootMode wrong Data length\n");
				return false;
			}
			return (Helper.GetIntFromArray(anStatus, 0) & 0x00000001) > 0;
		}

		/// <summary>
		/// A 16-byte reply carries up to 15 name bytes and a zero terminator. The copy leaves
		/// anName[15] at zero, and a non-zero 16th byte rejects the reply.
		/// </summary>
		protected String ReadInstantName(Link oLink)
		{
			byte[] anName;
			byte[] anData;
			int ndx;
			Telegram oTelegramIn;
			Telegram oTelegramOut = new Telegram(FC.Read_InstantName, oLink);

			oTelegramIn = SendTelegram(oTelegramOut);
			if ((oTelegramIn == null) || (oTelegramIn.GetStatus() != ReturnCode.OK))
			{
				return null;
			}
			anData = oTelegramIn.GetDataIn();
			if (anData == null)
			{
				TelegramLog.WriteError(m_strPortName, "ReadInstantName no Data\n");
				return null;
			}
			if (anData.Length != 16)
			{
				TelegramLog.WriteError(m_strPortName, "ReadInstantName wrong Data length\n");
				return null;
			}
			ndx = 0;
			anName = new byte[16];
			for (int nDataCounter = 0; nDataCounter < 15; nDataCounter++)
			{
				anName[nDataCounter] = anData[ndx++];
			}
			if (anData[ndx++] != 0)
			{
				TelegramLog.WriteError(m_strPortName, "ReadInstantName wrong Param count\n");
				return null;
			}
			return Helper.ByteArrayToString(anName);
		}

		/// <summary>
		/// Returns "" without sending when aucFC (as from ReadFC) is null or lacks
		/// Read_ConnectionName, but returns null on a failed exchange, so callers can tell
		/// unsupported from failed. A valid reply is exactly 15 bytes.
		/// </summary>
		protected String ReadConnectionName(Link oLink, byte[] aucFC)
		{
			byte[] anData;
			Telegram oTelegramIn;
			Telegram oTelegramOut = new Telegram(FC.Read_ConnectionName, oLink);

			if ((aucFC == null) || (Array.IndexOf(aucFC, (byte)FC.Read_ConnectionName) < 0))
			{
				return "";
			}
			oTelegramIn = SendTelegram(oTelegramOut);
			if ((oTelegramIn == null) || (oTelegramIn.GetStatus() != ReturnCode.OK))
			{
				return null;
			}
			anData = oTelegramIn.GetDataIn();
			if (anData == null)
			{
				TelegramLog.WriteError(m_strPortName, "ReadConnectionName no Data\n");
				return null;
			}
			if (anData.Length != 15)
			{
				TelegramLog.WriteError(m_strPortName, "ReadConnectionName wrong Data length\n");
				return null;
			}
			return Helper.ByteArrayToString(anData);
		}

		internal void InformAll(Distribution.Publisher oPublisher)
		{
			lock (m_oLockData)
			{
				m_oInform.InformAddPort(m_strPortName, oPublisher);
				if (m_oDevice != null)
				{
					m_oInform.InformAddDevice(m_strPortName, m_oDevice, oPublisher);
				}
			}
		}

		/// <summary>
		/// Each lookup level filters by one Link field and returns null as soon as a level is
		/// missing. List.Find takes the first match, so duplicate IDs resolve to the earliest
		/// entry. These reads take no lock.
		/// </summary>
		internal GroupSubDevice GetGroupSubDevice(Link oLink)
		{
			if (m_oDevice == null)
			{
				return null;
			}
			return m_oDevice.listGroupSubDevice.Find(e => e.ucGroupSubDeviceID == oLink.uc1GroupSubDeviceID);
		}

		internal SubDevice GetSubDevice(Link oLink)
		{
			GroupSubDevice oGroupSubDevice;
			oGroupSubDevice = GetGroupSubDevice(oLink);
			if (oGroupSubDevice == null)
			{
				return null;
			}
			return oGroupSubDevice.listSubDevice.Find(e => e.ucInstance == oLink.uc2SubDeviceInstance);
		}

		internal GroupParamAssembly GetGroupParamAssembly(Link oLink)
		{
			SubDevice oSubDevice;
			oSubDevice = GetSubDevice(oLink);
			if (oSubDevice == null)
			{
				return null;
			}
			return oSubDevice.listGroupParamAssembly.Find(e => e.ucGroupParamAssemblyID == oLink.uc3GroupParamAssemblyID);
		}

		internal ParamAssembly GetParamAssembly(Link oLink)
		{
			GroupParamAssembly oGroupParamAssembly;
			oGroupParamAssembly = GetGroupParamAssembly(oLink);
			if (oGroupParamAssembly == null)
			{
				return null;
			}
			return oGroupParamAssembly.listParamAssembly.Find(e => e.ucInstance == oLink.uc4ParamAssemblyInstance);
		}

		internal Param GetParam(Link oLink)
		{
			ParamAssembly oParamAssembly;
			oParamAssembly = GetParamAssembly(oLink);
			if (oParamAssembly == null)
			{
				return null;
			}
			return oParamAssembly.listParam.Find(e => e.ucParamID == oLink.uc5ParamID);
		}

		/// <summary>
		/// Holds m_oLockChannel so the check cannot interleave with a telegram exchange.
		/// </summary>
		protected Boolean CheckEraseDone()
		{
			Boolean bBool;
			lock (m_oLockChannel)
			{
				bBool = m_oChannel.CheckEraseDone();
			}
			return bBool;
		}
	}
}
