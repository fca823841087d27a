/*
 * Runs one WCF session per client: it forwards device calls to the shared port list and carries
 * out client orders, including a staged firmware transfer. The constructor creates a PublisherWCF
 * on the callback channel and a one-second timer that polls started firmware updates, and the
 * publisher gets CompleteInit at the end of each DoOrder. A firmware update must go through
 * UpdateClear, which creates a FileUpdate, then UpdateFilePart for each chunk, then UpdateStart,
 * which checks size and CRC and hands the file to the port list, with UpdateCheckDone reading the
 * state at any point. Started updates wait in a list that the timer polls; each is removed when it
 * is done or has failed, and the client is then told. Dispose and the finalizer share DoDispose,
 * which stops the timer, calls Server.Down once and closes the publisher queue.
 */
using GartarioServiceLibrary.Data;
using GartarioServiceLibrary.Management;
using GartarioServiceLibrary.Distribution;

using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Diagnostics;
using System;
using System.Security.Permissions;

using System.Collections.Generic;

namespace GartarioServiceLibrary.Service.WCF
{
    /// <summary>
    /// One instance per client session, and calls may reenter while a callback runs.
    /// </summary>
    [ServiceBehavior(ConcurrencyMode = ConcurrencyMode.Reentrant, UseSynchronizationContext = false, InstanceContextMode = InstanceContextMode.PerSession)]
    public class GartarioService : IGartarioService, IDisposable
    {
        //
        // Publisher object to publish information to WCF client
        private PublisherWCF m_oPublisherWCF;

        //
        // Dispose protection variable
        private bool m_bDisposed = false;

        //
        // Info object for file transfer
        private FileUpdate m_oFileUpdate = null;

        //
        // Firmware update transfer
        private List<FileUpdate> m_listFileUpdate = new List<FileUpdate>();
        /// <summary>
        /// Polls m_listFileUpdate through CheckStatus every 1000 ms on a timer thread, so it can
        /// run at the same time as DoOrder; DoDispose disposes it and sets it to null.
        /// </summary>
        private System.Threading.Timer m_oStateTimer = null;

        /// <summary>
        /// The WCf service implementation
        /// </summary>
        public GartarioService()
        {
            //
            // counter
            Server.Up();

            // OperationContext.Current is only set while WCF is dispatching a call, so the session
            // must be built inside a client request. The timer is created after the publisher in
            // the same try, so a session whose callback channel fails has no timer either.
            try
            {
                //
                // get CallbackchanmnelHandler
                m_oPublisherWCF = new PublisherWCF(OperationContext.Current.GetCallbackChannel<IGartarioServiceCallback>());
                //
                // timer
                m_oStateTimer = new System.Threading.Timer(CheckStatus, null, 1000, 1000);
            }
            catch (Exception oException)
            {
                // Only the message text is logged, not the stack, in the application event log as
                // an error.
                GartarioServiceLibrary.HelperClass.Helper.AddApplicationEventLogEntry("Exception Service.WCF: Couldn't open callback channel.\r\n" + oException.Message, EventLogEntryType.Error);
                // With no publisher, DoOrder fails when it calls CompleteInit and this session
                // gets no messages.
                m_oPublisherWCF = null;
            }
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~GartarioService()
        {
            // DoDispose may run from both Dispose and the finalizer; each step checks its field
            // first, so a second run does nothing.
            DoDispose();
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            DoDispose();
        }

        /// <summary>
        /// Doing the dispose job for publisher wcf object
        /// </summary>
        protected void DoDispose()
        {
            //
            // dispose firmware update timer
            if (m_oStateTimer != null)
            {
                // Stopping the timer first means no new CheckStatus poll is scheduled; a poll
                // already running on the timer thread may still finish.
                m_oStateTimer.Dispose();
                m_oStateTimer = null;
            }

            // This flag guards only Server.Down, so the count raised by Server.Up in the
            // constructor is lowered exactly once, however often DoDispose runs.
            if (!m_bDisposed)
            {
                m_bDisposed = true;
                Server.Down();
            }

            if (m_oPublisherWCF != null)
            {
                try
                {
                    // An exception from CloseQueue is logged and the field is still cleared below,
                    // so a later DoDispose does not try to close the queue again.
                    m_oPublisherWCF.CloseQueue();
                }
                catch (Exception oException)
                {
                    GartarioServiceLibrary.HelperClass.Helper.AddApplicationEventLogEntry("Exception Service.WCF: DoDispose.\r\n" + oException.Message, EventLogEntryType.Error);
                }
                m_oPublisherWCF = null;
            }
        }

        /// <summary>
        /// Implementation of GartarioService::ChangeAddress
        /// </summary>
        /// <param name="strPortName"></param>
        /// <param name="aucLink"></param>
        /// <param name="ucNewAddress"></param>
        /// <returns></returns>
        [PrincipalPermission(SecurityAction.Demand, Role = "GartarioToolGroup")]
        public UInt32 ChangeAddress(string strPortName, byte[] aucLink, byte ucNewAddress)
        {
            // The body runs only after the PrincipalPermission demand for the role has passed;
            // UNKNOWN is returned only when building the Link or the port list call throws.
            UInt32 unRC = (UInt32)ReturnCode.UNKNOWN;

            try
            {
                unRC = (uint)Server.s_oPortList.ChangeAddress(strPortName, new Link(aucLink), ucNewAddress);
            }
            catch (Exception oException)
            {
                GartarioServiceLibrary.HelperClass.Helper.AddApplicationEventLogEntry("Exception Service.WCF: ChangeAddress.\r\n" + oException.Message, EventLogEntryType.Error);
            }
            return unRC;
        }

        /// <summary>
        /// Implementation of GartarioService::ReadParam
        /// </summary>
        /// <param name="strPortName"></param>
        /// <param name="aucLink"></param>
        /// <returns></returns>
        [PrincipalPermission(SecurityAction.Demand, Role = "GartarioToolGroup")]
        public ReturnReadParam ReadParam(string strPortName, byte[] aucLink)
        {
            // This UNKNOWN result is returned only if an exception occurs; otherwise it is
            // replaced by the object the port list returns.
            ReturnReadParam oRRP = new ReturnReadParam();
            oRRP.m_unRC = (uint)ReturnCode.UNKNOWN;

            try
            {
                oRRP = Server.s_oPortList.ReadParam(strPortName, new Link(aucLink));
            }
            catch (Exception oException)
            {
                GartarioServiceLibrary.HelperClass.Helper.AddApplicationEventLogEntry("Exception Service.WCF: ReadParam.\r\n" + oException.Message, EventLogEntryType.Error);
            }

            return oRRP;
        }

        /// <summary>
        /// Implementation of GartarioService::ReadParamAssembly
        /// </summary>
        /// <param name="strPortName"></param>
        /// <param name="aucLink"></param>
        /// <returns></returns>
        [PrincipalPermission(SecurityAction.Demand, Role = "GartarioToolGroup")]
        public ReturnReadParamAssembly ReadParamAssembly(string strPortName, byte[] aucLink)
        {
            // As in ReadParam, the UNKNOWN default survives only when the port list call or the
            // Link construction throws.
            ReturnReadParamAssembly oRRP = new ReturnReadParamAssembly();
            oRRP.m_unRC = (uint)ReturnCode.UNKNOWN;

            try
            {
                oRRP = Server.s_oPortList.ReadParamAssembly(strPortName, new Link(aucLink));
            }
            catch (Exception oException)
            {
                GartarioServiceLibrary.HelperClass.Helper.AddApplicationEventLogEntry("Exception Service.WCF: ReadParamAssembly.\r\n" + oException.Message, EventLogEntryType.Error);
            }

            return oRRP;
        }

        /// <summary>
        /// Implementation of GartarioService::WriteParam
        /// </summary>
        /// <param name="strPortName"></param>
        /// <param name="aucLink"></param>
        /// <param name="ulValue"></param>
        /// <returns></returns>
        [PrincipalPermission(SecurityAction.Demand, Role = "GartarioToolGroup")]
        public UInt32 WriteParam(string strPortName, byte[] aucLink, UInt64 ulValue)
        {
            // The 64-bit value is passed on unchanged; the port list decides how much of it the
            // parameter uses.
            UInt32 unRC = (UInt32)ReturnCode.UNKNOWN;

            try
            {
                unRC = (uint)Server.s_oPortList.WriteParam(strPortName, new Link(aucLink), ulValue);
            }
            catch (Exception oException)
            {
                GartarioServiceLibrary.HelperClass.Helper.AddApplicationEventLogEntry("Exception Service.WCF: WriteParam.\r\n" + oException.Message, EventLogEntryType.Error);
            }
            return unRC;
        }

        /// <summary>
        /// Implementation of GartarioService::SendFunctionCode
        /// </summary>
        /// <param name="strPortName"></param>
        /// <param name="aucLink"></param>
        /// <param name="ucFC"></param>
        /// <returns></returns>
        [PrincipalPermission(SecurityAction.Demand, Role = "GartarioToolGroup")]
        public UInt32 SendFunctionCode(string strPortName, byte[] aucLink, byte ucFC)
        {
            UInt32 unRC = (UInt32)ReturnCode.UNKNOWN;

            try
            {
                // The cast to FC does not check that the byte is a defined member, so any value
                // from 0 to 255 reaches the port list.
                unRC = (uint)Server.s_oPortList.SendFunctionCode(strPortName, new Link(aucLink), (FC)ucFC);
            }
            catch (Exception oException)
            {
                GartarioServiceLibrary.HelperClass.Helper.AddApplicationEventLogEntry("Exception Service.WCF: SendFunctionCode.\r\n" + oException.Message, EventLogEntryType.Error);
            }
            return unRC;
        }

        /// <summary>
        /// Implementation of GartarioService::DoOrder
        /// </summary>
        /// <param name="strPortName"></param>
        /// <param name="aucLink"></param>
        /// <param name="ucOC"></param>
        /// <returns></returns>
        [PrincipalPermission(SecurityAction.Demand, Role = "GartarioToolGroup")]
        public UInt32 DoOrder(string strPortName, byte[] aucLink, byte ucOC)
        {
            // OK is the default, so CheckAlive, the telegram modes, CheckIPAddress and SetVersion
            // report OK unless they throw.
            ReturnCode oRC = ReturnCode.OK;

            try
            {
                // Any exception becomes UNKNOWN, e.g. a short aucLink for the Virtual orders or a
                // port name that is not a number for SetVersion.
                switch ((OrderCode)ucOC)
                {
                    case OrderCode.CheckAlive:
                        // Passes this session's publisher, which is null if the callback channel
                        // could not be opened in the constructor.
                        Server.s_oPortList.InformAlive(m_oPublisherWCF);
                        break;

                    case OrderCode.OneTelegramm:
                    case OrderCode.ContinuousTelegramm:
                        // The raw order byte goes into a static field, so this setting is shared
                        // by every session, and the last caller wins.
                        Server.s_ucNextTelegramm = ucOC;
                        break;

                    case OrderCode.CheckIPAddress:
                        // A null or empty port name checks every port; otherwise only the named
                        // one.
                        if ((strPortName == null) || (strPortName.Equals("")))
                        {
                            Server.s_oPortList.CheckIPs();
                        }
                        else
                        {
                            Server.s_oPortList.CheckIP(strPortName);
                        }
                        break;

                    case OrderCode.SetVersion:
                        // For this order the port name field carries the client version number.
                        m_oPublisherWCF.SetVersion(uint.Parse(strPortName));
                        break;

                    case OrderCode.UpdateClear:
                        {
                            // Replaces any transfer already in progress in this session; one that
                            // has started stays in m_listFileUpdate.
                            m_oFileUpdate = new FileUpdate();
                            // aucLink must be exactly four bytes holding the announced file size;
                            // with any other length Init returns OrderDataLength and the new
                            // FileUpdate stays cleared.
                            oRC = m_oFileUpdate.Init(strPortName, aucLink);
                        }
                        break;

                    case OrderCode.UpdateFilePart:
                        if (m_oFileUpdate == null)
                        {
                            oRC = ReturnCode.OrderState;
                        }
                        else
                        {
                            // The port name must match the one from UpdateClear; a mismatch, an
                            // empty chunk or a chunk past the announced size clears the whole
                            // transfer.
                            oRC = m_oFileUpdate.AddFilePart(strPortName, aucLink);
                        }
                        break;

                    case OrderCode.UpdateStart:
                        if (m_oFileUpdate == null)
                        {
                            oRC = ReturnCode.OrderState;
                        }
                        else
                        {
                            // Needs the received size to equal the announced one and a four-byte
                            // CRC in aucLink; for example, 1000 bytes announced and 900 received
                            // gives OrderState and clears the transfer.
                            oRC = m_oFileUpdate.IsStreamComplete(strPortName, aucLink);
                            if (oRC == ReturnCode.OK)
                            {
                                oRC = Server.s_oPortList.UpdateFirmware(strPortName, m_oFileUpdate);
                                if (oRC == ReturnCode.OK)
                                {
                                    // Only started updates go into the list, so the timer reports
                                    // only those to the client.
                                    m_oFileUpdate.SetUpdateState(ReturnCode.FirmwareUpdateIsRunning);
                                    // Starts the clock for the five- and twenty-second limits that
                                    // FileUpdate.CheckStatus applies while the update is running.
                                    m_oFileUpdate.SetDateTime();
                                    m_listFileUpdate.Add(m_oFileUpdate);
                                }
                                else
                                {
                                    // The failure is stored so UpdateCheckDone reports it; the
                                    // update is not added to the list, so the timer never informs
                                    // the client about it.
                                    m_oFileUpdate.SetUpdateState(oRC);
                                }
                            }
                        }
                        break;

                    case OrderCode.UpdateCheckDone:
                        if (m_oFileUpdate == null)
                        {
                            oRC = ReturnCode.OrderState;
                        }
                        else
                        {
                            // Returns OrderLocation when asked about a port other than the one
                            // given in UpdateClear.
                            oRC = m_oFileUpdate.GetUpdateState(strPortName);
                        }
                        break;

                    case OrderCode.ChangeFwIds:
                        oRC = Server.s_oPortList.ChangeFwIds(strPortName, aucLink);
                        break;

                    case OrderCode.VirtualCanOpen:
                        // Only bytes 0, 3 and 4 of aucLink are passed on; bytes 1 and 2 are not
                        // used by this order.
                        oRC = Server.s_oPortList.VirtualCanOpen(strPortName, aucLink[0], aucLink[3], aucLink[4]);
                        break;

                    case OrderCode.VirtualOpen:
                        oRC = Server.s_oPortList.VirtualOpen(strPortName, aucLink[0], aucLink[3], aucLink[4]);
                        break;

                    case OrderCode.VirtualClose:
                        oRC = Server.s_oPortList.VirtualClose(strPortName);
                        break;

                    case OrderCode.StartBootloader:
                        oRC = Server.s_oPortList.StartBootloader(strPortName);
                        break;

                    case OrderCode.CommandSequence:
                        oRC = Server.s_oPortList.SendCommandSequence(strPortName, aucLink);
                        break;
                    default:
                        // An undefined order code still falls through to CompleteInit below.
                        oRC = ReturnCode.Unknown_Order;
                        break;
                }
            }
            catch (Exception oException)
            {
                // The real return code of a partly run order is lost here; the client sees only
                // UNKNOWN.
                oRC = ReturnCode.UNKNOWN;

                GartarioServiceLibrary.HelperClass.Helper.AddApplicationEventLogEntry("Exception Service.WCF: DoOrder.\r\n" + oException.Message, EventLogEntryType.Error);
            }

            // The first DoOrder lets the publisher thread begin sending, whatever the order or its
            // result.
            m_oPublisherWCF.CompleteInit();

            // The ReturnCode is sent as its numeric value, as in the other service methods.
            return (uint)oRC;
        }

        /// <summary>
        /// Implementation of GartarioService::GetServerDateTime
        /// </summary>
        /// <returns></returns>
        [PrincipalPermission(SecurityAction.Demand, Role = "GartarioToolGroup")]
        public DateTime GetServerDateTime()
        {
            // Local server time, not UTC, with no role-free path: the demand above applies here
            // too.
            return DateTime.Now;
        }

        /// <summary>
        /// Timer callback; stateInfo is the null passed when the timer was created.
        /// </summary>
        private void CheckStatus(Object stateInfo)
        {
            bool bNextLoop = true;

            try
            {
                // The list is changed inside the foreach, so the loop breaks and starts again
                // after each removal.
                while (bNextLoop)
                {
                    bNextLoop = false;
                    foreach (FileUpdate aFileUpdate in m_listFileUpdate)
                    {
                        // FileUpdate.CheckStatus may ask the port list to restart a stalled update
                        // after five seconds, or set FirmwareError after twenty seconds with an
                        // unknown port, before returning the current state.
                        ReturnCode oRC = aFileUpdate.CheckStatus();
                        if ((oRC == ReturnCode.FirmwareUpdateIsDone) ||
                            (oRC == ReturnCode.FirmwareError))
                        {
                            // Removed before the client is told, so a finished update is reported
                            // only once.
                            m_listFileUpdate.Remove(aFileUpdate);
                            // If informing throws, the catch below ends this tick silently, and
                            // since the update was already removed it is not reported again.
                            aFileUpdate.InformUpdateFirmware();
                            bNextLoop = true;
                            break;
                        }
                    }
                }
            }
            catch
            {
            }
        }
    }
}
