/*
 * Plain data record for one port; a non-null IP address or an m_ucFirstSubDevice other than 0xff
 * selects the channel type.
 */
using System.Net;

namespace GartarioServiceLibrary.Management
{
	internal class PortInformation
	{
		internal string m_strManufacturer;
		internal string m_strDeviceID;
		internal string m_strName;
		internal string m_strPortName;
		internal int[] m_anBaudRate;
		internal IPAddress m_oIPAddress;
		internal string m_strProcessName = "";
		internal byte m_ucFirstSubDevice = 0xff;
	}
}
