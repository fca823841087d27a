using GartarioServiceLibrary.Data;
using GartarioServiceLibrary.Management;

using System;
using System.Security.Permissions;

/*
 * Local service implementation for com object
 */
namespace GartarioServiceLibrary.Service.COM
{
    /// <summary>
    /// The com protocol class
    /// </summary>
    public class GartarioServiceCom : IDisposable
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public GartarioServiceCom()
        {
            // Each instance must be disposed once to keep the session counter balanced.
            Server.Up();
        }

        /// <summary>
        /// Dispose for com object: down the counter
        /// </summary>
        public void Dispose()
        {
            Server.Down();
        }

        /// <summary>
        /// Implementation of GartarioCom::ChangeAddress
        /// </summary>
        /// <param name="strPortName">The port name</param>
        /// <param name="aucLink">The link</param>
        /// <param name="ucNewAddress">The new address</param>
        /// <returns>return code</returns>
        public ReturnCode ChangeAddress(string strPortName, byte[] aucLink, byte ucNewAddress)
        {
            return Server.s_oPortList.ChangeAddress(strPortName, new GartarioServiceLibrary.Data.Link(aucLink), ucNewAddress);
        }

        /// <summary>
        /// Implementation of GartarioCom::ReadParam
        /// </summary>
        /// <param name="strPortName">The port name</param>
        /// <param name="aucLink">The link</param>
        /// <returns>ReturnReadParam</returns>
        public ReturnReadParam ReadParam(string strPortName, byte[] aucLink)
        {
            return Server.s_oPortList.ReadParam(strPortName, new GartarioServiceLibrary.Data.Link(aucLink));
        }

        /// <summary>
        /// Implementation of GartarioCom::ReadParam
        /// </summary>
        /// <param name="strPortName">The port name</param>
        /// <param name="aucLink">The link</param>
        /// <returns>ReturnReadParamAssembly</returns>
        public ReturnReadParamAssembly ReadParamAssembly(string strPortName, byte[] aucLink)
        {
            return Server.s_oPortList.ReadParamAssembly(strPortName, new GartarioServiceLibrary.Data.Link(aucLink));
        }

        /// <summary>
        /// Implementation of GartarioCom::WriteParam
        /// </summary>
        /// <param name="strPortName">The port name</param>
        /// <param name="aucLink">The link</param>
        /// <param name="ulValue">The write value</param>
        /// <returns>return code</returns>
        public ReturnCode WriteParam(string strPortName, byte[] aucLink, ulong ulValue)
        {
            return Server.s_oPortList.WriteParam(strPortName, new Link(aucLink), ulValue);
        }

        /// <summary>
        /// Implementation of GartarioCom::SendFunctionCode
        /// </summary>
        /// <param name="strPortName">The port name</param>
        /// <param name="aucLink">The link</param>
        /// <param name="ucFC">The function code</param>
        /// <returns>return code</returns>
        public ReturnCode SendFunctionCode(string strPortName, byte[] aucLink, byte ucFC)
        {
            return Server.s_oPortList.SendFunctionCode(strPortName, new Link(aucLink), (FC)ucFC);
        }

        /// <summary>
        /// Implementation of GartarioService::DoOrder
        /// </summary>
        /// <param name="strPortName"></param>
        /// <param name="aucLink"></param>
        /// <param name="ucOC"></param>
        /// <returns>Return code</returns>
        public ReturnCode DoOrder(string strPortName, byte[] aucLink, byte ucOC)
        {
            // Zero is ignored, so a zero order never resets the next telegram value.
            if (ucOC != 0)
            {
                Server.s_ucNextTelegramm = ucOC;
            }
            return ReturnCode.OK;
        }

        /// <summary>
        /// Implementation of GartarioCom::GetServerDateTime
        /// </summary>
        /// <returns>Server DateTime</returns>
        public DateTime GetServerDateTime()
        {
            return DateTime.Now;
        }
    }
}
