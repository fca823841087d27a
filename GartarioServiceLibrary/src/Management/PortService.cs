/*
 * Carries out requests on one open port. Each method builds a Telegram from a Link, sends it
 * through SendTelegram, turns a null reply into ComPort_NotOpen and otherwise takes the reply
 * status as the result. Replies are checked for length and layout before any cached value is
 * touched. The cached parameter or assembly is looked up once without a lock, to reject unknown
 * links before sending, and again under m_oLockData after the reply arrives; only the entry from
 * that second lookup is read or updated. Confirmed changes are then reported to m_oInform
 * listeners.
 */
using System;
using System.Linq;
using System.Threading;
using GartarioServiceLibrary.Data;
using GartarioServiceLibrary.HelperClass;
using GartarioServiceLibrary.Management.Model;

namespace GartarioServiceLibrary.Management
{
    class PortService : PortReadCyclic
    {
        public PortService(PortInformation oPortInformation)
        {
            InitChannel(oPortInformation);
            TelegramLog.WriteString(m_strPortName, "--- Create port ---", true);
        }

        ~PortService()
        {
        }

        internal ReturnCode ChangeAddress(Link oLink, byte ucNewAddress)
        {
            return ReturnCode.UNKNOWN;
        }

        /// <summary>
        /// Reads one parameter value. The result starts at return code Unknown_Param and keeps it when the
        /// link names no parameter known to this port.
        /// </summary>
        internal ReturnReadParam ReadParam(Link oLink)
        {
            ReturnReadParam oReturnReadParam = new ReturnReadParam();
            oReturnReadParam.m_unRC = (uint)ReturnCode.Unknown_Param;

            Param oParam = GetParam(oLink);
            if (oParam == null)
            {
                 return oReturnReadParam;
            }

            // send telegram read param value from device
            Telegram oTelegram = new Telegram(FC.READ_VALUE, oLink);
            // SendTelegram gives back the reply telegram, or null when no exchange took place;
            // null is mapped to ComPort_NotOpen.
            oTelegram = SendTelegram(oTelegram);
            if (oTelegram == null)
            {
                oReturnReadParam.m_unRC = (uint)ReturnCode.ComPort_NotOpen;
                return oReturnReadParam;
            }
            oReturnReadParam.m_unRC = (uint)oTelegram.GetStatus();
            if (oReturnReadParam.m_unRC != (uint)ReturnCode.OK)
            {
                return oReturnReadParam;
            }

            byte[] aucDataIn = oTelegram.GetDataIn();
            if (aucDataIn == null)
            {
                oReturnReadParam.m_unRC = (uint)ReturnCode.Data;
                return oReturnReadParam;
            }
            // A single-value reply must be exactly 4 bytes long; any other length, including an
            // empty reply, yields the Data code.
            if (aucDataIn.Length != 4)
            {
                oReturnReadParam.m_unRC = (uint)ReturnCode.Data;
                return oReturnReadParam;
            }

            lock (m_oLockData)
            {
                // The parameter is looked up again under m_oLockData, so the value is converted
                // with the entry that is current while the lock is held. If the entry is gone by
                // now, the result keeps Unknown_Param even though the device answered.
                oParam = GetParam(oLink);
                if (oParam != null)
                {
                    oReturnReadParam.m_unRC = (uint)ReturnCode.OK;
                    // The 4 bytes from offset 0 are read as an integer and passed through this
                    // parameter's CheckSigned before being returned.
                    oReturnReadParam.m_ulValue = oParam.CheckSigned(Helper.GetIntFromArray(aucDataIn, 0));
                }
            }
            return oReturnReadParam;
        }

        /// <summary>
        /// Reads every parameter of an assembly in one telegram. The result starts at return code
        /// Unknown_ParamAssembly and keeps it when the link names no assembly known to this port.
        /// </summary>
        internal ReturnReadParamAssembly ReadParamAssembly(Link oLink)
        {
            ReturnReadParamAssembly oReturnReadParamAssembly = new ReturnReadParamAssembly();
            oReturnReadParamAssembly.m_unRC = (uint)ReturnCode.Unknown_ParamAssembly;
            ParamAssembly oParamAssembly;

            oParamAssembly = GetParamAssembly(oLink);
            if (oParamAssembly == null)
            {
                return oReturnReadParamAssembly;
            }

            // send telegram read paramassembly values from device
            Telegram oTelegram = new Telegram(FC.ReadParamAssemblyValue, oLink);
            oTelegram = SendTelegram(oTelegram);
            if (oTelegram == null)
            {
                oReturnReadParamAssembly.m_unRC = (uint)ReturnCode.ComPort_NotOpen;
                return oReturnReadParamAssembly;
            }
            oReturnReadParamAssembly.m_unRC = (uint)oTelegram.GetStatus();
            if (oReturnReadParamAssembly.m_unRC != (uint)ReturnCode.OK)
            {
                return oReturnReadParamAssembly;
            }

            byte[] aucDataIn = oTelegram.GetDataIn();
            if (aucDataIn == null)
            {
                oReturnReadParamAssembly.m_unRC = (uint)ReturnCode.Data;
                return oReturnReadParamAssembly;
            }
            if (aucDataIn.Length < 1)
            {
                oReturnReadParamAssembly.m_unRC = (uint)ReturnCode.Data;
                return oReturnReadParamAssembly;
            }

            // Reply layout: one count byte, then for each parameter one ID byte and four value
            // bytes; a count of 3 therefore needs 1 + 3 * 5 = 16 bytes.
            int iPosIn = 0;
            int nCount = aucDataIn[iPosIn++];
            if (aucDataIn.Length != 1 + nCount * 5)
            {
                oReturnReadParamAssembly.m_unRC = (uint)ReturnCode.Data;
                return oReturnReadParamAssembly;
            }

            lock (m_oLockData)
            {
                oParamAssembly = GetParamAssembly(oLink);
                if (oParamAssembly != null)
                {
                    // Both arrays are sized from the cached assembly before the count check, so a
                    // count mismatch returns them allocated but unfilled.
                    oReturnReadParamAssembly.m_aucParamID = new byte[oParamAssembly.listParam.Count];
                    oReturnReadParamAssembly.m_aulValue = new ulong[oParamAssembly.listParam.Count];

                    if (oParamAssembly.listParam.Count != nCount)
                    {
                        oReturnReadParamAssembly.m_unRC = (uint)ReturnCode.Data;
                        return oReturnReadParamAssembly;
                    }

                    for (int ii = 0; ii < nCount; ii++)
                    {
                        // Each reply ID is written into the caller's oLink, so the link is left
                        // holding the last ID read.
                        oLink.uc5ParamID = aucDataIn[iPosIn++];
                        if (oParamAssembly.listParam[ii].ucParamID != oLink.uc5ParamID)
                        {
                            // The reply must list the parameters in the same order as the cached
                            // assembly. On the first mismatch the method returns with the Data
                            // code, and the filled entries are kept.
                            oReturnReadParamAssembly.m_unRC = (uint)ReturnCode.Data;
                            return oReturnReadParamAssembly;
                        }
                        oReturnReadParamAssembly.m_aucParamID[ii] = oLink.uc5ParamID;
                        oReturnReadParamAssembly.m_aulValue[ii] = oParamAssembly.listParam[ii].CheckSigned(Helper.GetIntFromArray(aucDataIn, iPosIn));
                        // The 4-byte value follows the ID byte; after this step iPosIn points at
                        // the next entry's ID.
                        iPosIn += 4;
                    }
                    oReturnReadParamAssembly.m_unRC = (uint)ReturnCode.OK;
                }
            }
            return oReturnReadParamAssembly;
        }

        internal ReturnCode WriteParam(Link oLink, ulong ulValue)
        {
            Param oParam = GetParam(oLink);
            if (oParam == null)
            {
                return ReturnCode.Unknown_Param;
            }

            // The value goes through CheckSigned, is cut to 32 bits and turned into a byte array,
            // which is sent together with its length.
            byte[] aucValue = Helper.GetArrayFromInt((uint)oParam.CheckSigned(ulValue));

            Telegram oTelegram = new Telegram(FC.WRITE_VALUE, oLink, (ushort)aucValue.Length, aucValue);
            oTelegram = SendTelegram(oTelegram);
            if (oTelegram == null)
            {
                return ReturnCode.ComPort_NotOpen;
            }

            ReturnCode eRC = oTelegram.GetStatus();
            if (eRC != ReturnCode.OK)
            {
                return eRC;
            }

            // inform who is interested
            lock (m_oLockData)
            {
                // After a successful write, the cached parameter is fetched again under the lock
                // before its value is changed.
                oParam = GetParam(oLink);
                if (oParam == null)
                {
                    return ReturnCode.Unknown_Param;
                }
                eRC = ReturnCode.OK;
                // The comparison uses the caller's ulValue, not the CheckSigned form sent to the
                // device. An equal cached value returns ParameterNotChanged and sends no
                // notification.
                if (oParam.ulValue == ulValue)
                {
                    return ReturnCode.ParameterNotChanged;
                }

                oParam.ValueChanged(ulValue, true);

                m_oInform.InformParamChanged(m_strPortName, oParam);
            }
            return eRC;
        }

        internal ReturnCode SendFunctionCode(Link oLink, FC ucFC)
        {
            int iTryReset;
            ReturnCode eRC;

            // The telegram is built before the range check, but only codes of 128 and above are
            // sent; lower codes return ReturnCode.FC.
            Telegram oTelegram = new Telegram(ucFC, oLink);
            if (((byte)ucFC) < 128)
            {
                return ReturnCode.FC;
            }
            oTelegram = SendTelegram(oTelegram);
            if (oTelegram == null)
            {
                return ReturnCode.ComPort_NotOpen;
            }
            eRC = oTelegram.GetStatus();

            // Ask reset status for TA reset connections
            if (m_oDevice.aoFC.Contains((FC)127))
            {
                if (eRC == ReturnCode.OK || eRC == ReturnCode.CommandStarted || eRC == ReturnCode.CommandRunning)
                {
                    // The loop polls at most 30 times, each after a 100 ms pause, so for about 3
                    // seconds. It stops at the first status other than started or running; if it
                    // never stops early, that last started or running status is returned below as
                    // a failure.
                    for (iTryReset = 0; iTryReset < 30; iTryReset++)
                    {
                        Thread.Sleep(100);
                        oTelegram = new Telegram((FC)127);
                        oTelegram = SendTelegram(oTelegram);
                        if (oTelegram == null)
                        {
                            return ReturnCode.ComPort_NotOpen;
                        }
                        eRC = oTelegram.GetStatus();
                        if (eRC != ReturnCode.CommandStarted && eRC != ReturnCode.CommandRunning)
                        {
                            break;
                        }
                    }
                }
            }
            // End of reset check

            if (eRC != ReturnCode.OK)
            {
                return eRC;
            }

            // inform who is interested
            lock (m_oLockData)
            {
                // Cached state is updated under m_oLockData, and the notification to m_oInform
                // that follows is sent outside the lock.
                InformFC(oLink, ucFC);
            }
            m_oInform.InformSendFunction(m_strPortName, oLink, ucFC);
            return ReturnCode.OK;
        }

        internal ReturnCode SendCommandSequence(byte[] aucCS)
        {
            int iTryReset;

            // aucCS must not be null, since its Length is read here;
            // PortListService.SendCommandSequence checks that. The whole sequence is sent as the
            // data of one telegram with code 126.
            Telegram oTelegram = new Telegram((FC)126, (ushort)aucCS.Length, aucCS);

            oTelegram = SendTelegram(oTelegram);
            if (oTelegram == null)
            {
                return ReturnCode.ComPort_NotOpen;
            }
            ReturnCode eRC = oTelegram.GetStatus();

            // Ask reset status for TA reset connections
            if (m_oDevice.aoFC.Contains((FC)127))
            {
                // Same status polling as in SendFunctionCode: up to 30 polls at 100 ms intervals
                // while the device reports started or running.
                if (eRC == ReturnCode.OK || eRC == ReturnCode.CommandStarted || eRC == ReturnCode.CommandRunning)
                {
                    for (iTryReset = 0; iTryReset < 30; iTryReset++)
                    {
                        Thread.Sleep(100);
                        oTelegram = new Telegram((FC)127);
                        oTelegram = SendTelegram(oTelegram);
                        if (oTelegram == null)
                        {
                            return ReturnCode.ComPort_NotOpen;
                        }
                        eRC = oTelegram.GetStatus();
                        if (eRC != ReturnCode.CommandStarted && eRC != ReturnCode.CommandRunning)
                        {
                            break;
                        }
                    }
                }
            }
            // End of reset check
            if (eRC != ReturnCode.OK)
            {
                return eRC;
            }

            // inform who is interested
            lock (m_oLockData)
            {
                // Each sequence byte is mapped to a function code by adding 128 and truncating to
                // a byte: 5 becomes 133, while 200 wraps to 72. Each byte is applied with a fresh
                // Link.
                for (int ii = 0; ii < aucCS.Length; ii++)
                {
                    InformFC(new Link(), (FC)(byte)(aucCS[ii] + 128));
                }
            }
            return ReturnCode.OK;
        }

        /// <summary>
        /// Applies the local effects of a confirmed function code to the cached device model and
        /// always finishes by reporting the code to m_oInform; codes without a case here change no
        /// state.
        /// </summary>
        private void InformFC(Link oLink, FC ucFC)
        {
            SubDevice oSubDevice;
            switch (ucFC)
            {
                case FC.SAVE_CUSTOMER:
                    {
                        // SAVE_CUSTOMER flags the addressed sub device and clears its changed
                        // marks; when no sub device matches, listeners are still told, using an
                        // empty Link.
                        oSubDevice = GetSubDevice(oLink);
                        if (oSubDevice != null)
                        {
                            oSubDevice.oSubDeviceChangeState |= ChangeState.ClearChanged;
                            oSubDevice.ClearChanged(new Link());
                            m_oInform.InformSubDeviceClearChanged(m_strPortName, oLink, null);
                        }
                        else
                        {
                            m_oInform.InformSubDeviceClearChanged(m_strPortName, new Link(), null);
                        }
                    }
                    break;
                case FC.LOAD_CUSTOMER:
                    foreach (GroupSubDevice oGroupSubDevice in m_oDevice.listGroupSubDevice)
                    {
                        // A 255 in the link's group ID or sub-device instance acts as a wildcard,
                        // so every matching sub device is flagged and cleared with the caller's
                        // link.
                        if (oLink.uc1GroupSubDeviceID == 255 || oLink.uc1GroupSubDeviceID == oGroupSubDevice.oLink.uc1GroupSubDeviceID)
                        {
                            foreach (SubDevice oSubDeviceS in oGroupSubDevice.listSubDevice)
                            {
                                if (oLink.uc2SubDeviceInstance == 255 || oLink.uc2SubDeviceInstance == oSubDeviceS.oLink.uc2SubDeviceInstance)
                                {
                                    oSubDeviceS.oSubDeviceChangeState |= ChangeState.ClearChanged;
                                    oSubDeviceS.ClearChanged(oLink);
                                }
                            }
                        }
                    }
                    m_oInform.InformSubDeviceClearChanged(m_strPortName, oLink, null);
                    break;
                case FC.DELETE_DL:
                    // Clears the datalogger entries of the addressed sub device when it exists;
                    // listeners are informed in both cases.
                    oSubDevice = GetSubDevice(oLink);
                    if (oSubDevice != null)
                    {
                        oSubDevice.ClearDataLoggerEntrys();
                    }
                    m_oInform.InformClearDataloggerEntrys(m_strPortName, oLink);
                    break;
                // The factory and default codes change nothing in the cache and lead only to the
                // final notification.
                case FC.SAVE_FACTORY:
                    break;
                case FC.LOAD_FACTORY:
                    break;
                case FC.LOAD_DEFAULT:
                    break;
            }
            m_oInform.InformSendFunction(m_strPortName, oLink, ucFC);
        }
    }
}
