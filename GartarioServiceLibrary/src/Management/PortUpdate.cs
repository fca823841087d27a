/*
 * Drives a firmware update over a serial telegram link as a step-by-step state machine, and also
 * reads the device's firmware identity on its own. Update loads an Intel-hex file and arms the
 * machine, and the caller then calls UpdateLoop repeatedly. Each call runs one step and returns
 * FirmwareUpdateIsRunning until the update finishes or aborts. The steps are: read firmware, start
 * the bootloader, erase, write the program area, write the boot block, and reset. Each state has
 * its own retry counter, and a failed step restarts from US_START. Progress goes out through
 * UpdateInform, which also mirrors it into the FileUpdate that Update stored.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using GartarioServiceLibrary.Data;
using GartarioServiceLibrary.Management.Model;
using GartarioServiceLibrary.HelperClass;
using GartarioServiceLibrary.FirmwareFile;
using GartarioServiceLibrary.Service.WCF;


namespace GartarioServiceLibrary.Management
{
    class PortUpdate : Port
    {
        /// <summary>
        /// Firmware read from the device in the US_READ_Firmware step, and used later to decide
        /// whether the bootloader must be started.
        /// </summary>
        private Firmware        m_oFirmware;
        /// <summary>
        /// True from a successful Update until the machine finishes or aborts.
        /// </summary>
        private bool            m_bUpdate;
        /// <summary>
        /// Parsed hex image for the pending update; null means no update is armed, and UpdateLoop
        /// then ends with FirmwareError.
        /// </summary>
        private IntelHex        m_oIntelHex;
        /// <summary>
        /// Current step; UpdateLoop advances it with ++, so the steps rely on the declaration order
        /// of UpdateState.
        /// </summary>
        private UpdateState     m_oUpdateState;
        /// <summary>
        /// Consecutive failure count per state, indexed by (int)UpdateState; the seven slots cover
        /// US_START through US_RESET.
        /// </summary>
        private int[]           m_anErrorCount = new int[7];
        private FileUpdate      m_oFileUpdate;

        /// <summary>
        /// Last code and percent sent by UpdateInform, kept so identical progress reports are not
        /// sent twice.
        /// </summary>
        private ReturnCode      m_oInformRC;
        private byte            m_ucInformPercent;

        public bool bUpdate { get { return m_bUpdate; } }

        /// <summary>
        /// Reads ID, layout, state, build time and bootloader version in sequence, and returns null
        /// on the first hard failure or on any exception. The build time is only read when none of
        /// the BootMode, ErrorBootBlock or Debug bits are set, so a device in bootloader mode skips
        /// it.
        /// </summary>
        internal Firmware ReadFirmware()
        {
            Firmware oRet;

            try
            {
                oRet = new Firmware();

                if (ReadFirmwareId(oRet) != ReturnCode.OK) return null;
                if (!ReadFirmwareStruct(oRet)) return null;
                if (!ReadFirmwareState(oRet)) return null;
                if (((oRet.oFirmwareState &
                    (FirmwareState.BootMode | FirmwareState.ErrorBootBlock | FirmwareState.Debug)) == 0) && !ReadFirmwareDateTime(oRet)) return null;
                // A missing bootloader version is not an error; the Firmware is returned with its
                // bootloader date cleared by ReadVersion.
                if (!ReadVersion(oRet)) return oRet; //keine BL Version vorhanden
            }
            catch { return null; }
            return oRet;
        }

        /// <summary>
        /// Returns ComPort_NotOpen when no reply arrives, and treats BOOTLOADER_IDNotSet as OK
        /// without setting any ID.
        /// </summary>
        internal ReturnCode ReadFirmwareId(Firmware oFirmware)
        {
            ReturnCode oRC;
            byte[] aucData;
            uint uiID = 0;

            Telegram oTelOut;
            Telegram oTelIn;

            oTelOut = new Telegram(FC.BootloaderReadFirmwareId);
            oTelIn = SendTelegram(oTelOut);
            if (oTelIn == null) return ReturnCode.ComPort_NotOpen;

            oRC = oTelIn.GetStatus();
            if (oRC != ReturnCode.OK)
            {
                if (oRC == ReturnCode.BOOTLOADER_IDNotSet) return ReturnCode.OK;//keine ID vorhanden
                return oRC;
            }

            aucData = oTelIn.GetDataIn();
            if (aucData == null)
            {
                TelegramLog.WriteError(m_strPortName, "ReadFirmwareId no Data\n");
                return ReturnCode.DataLength;
            }
            if (aucData.Length != 4)
            {
                TelegramLog.WriteError(m_strPortName, "ReadFirmwareId wrong Data length\n");
                return ReturnCode.DataLength;
            }

            // Packs the four reply bytes most significant first, so 01 02 03 04 becomes
            // 0x01020304.
            for (int i = 0; i < 4; i++) uiID = (uiID << 8) + aucData[i];

            oFirmware.SetId(uiID);
            return ReturnCode.OK;
        }

        /// <summary>
        /// Requires exactly 36 reply bytes, and leaves the parsing and its success result to
        /// SetFlashStruct.
        /// </summary>
        internal bool ReadFirmwareStruct(Firmware oFirmware)
        {
            byte[] aucData;
            Telegram oTelOut;
            Telegram oTelIn;

            oTelOut = new Telegram(FC.BootloaderReadFirmwareStruct);
            oTelIn = SendTelegram(oTelOut);
            if (oTelIn == null || oTelIn.GetStatus() != ReturnCode.OK) return false;

            aucData = oTelIn.GetDataIn();
            if (aucData == null)
            {
                TelegramLog.WriteError(m_strPortName, "ReadFirmwareStruct no Data\n");
                return false;
            }
            if (aucData.Length != 36)
            {
                TelegramLog.WriteError(m_strPortName, "ReadFirmwareStruct wrong Data length\n");
                return false;
            }

            return oFirmware.SetFlashStruct(aucData);
        }

        /// <summary>
        /// The reply must be exactly 4 bytes; SetState decodes the flags that ReadFirmware and
        /// UpdateLoop test later.
        /// </summary>
        internal bool ReadFirmwareState(Firmware oFirmware)
        {
            byte[] aucData;
            Telegram oTelOut = new Telegram(FC.BootloaderReadFirmwareState);
            Telegram oTelIn = SendTelegram(oTelOut);
            if (oTelIn == null || oTelIn.GetStatus() != ReturnCode.OK) return false;

            aucData = oTelIn.GetDataIn();
            if (aucData == null)
            {
                TelegramLog.WriteError(m_strPortName, "ReadFirmwareState no Data\n");
                return false;
            }
            if (aucData.Length != 4)
            {
                TelegramLog.WriteError(m_strPortName, "ReadFirmwareState wrong Data length\n");
                return false;
            }

            return oFirmware.SetState(aucData);
        }

        /// <summary>
        /// Requests 8 bytes starting 12 bytes past the boot block address that ReadFirmwareStruct
        /// stored, so that call must come first.
        /// </summary>
        internal bool ReadFirmwareDateTime(Firmware oFirmware)
        {
            byte[] aucData = new byte[10];

            // Bytes 0 to 7 carry the address and bytes 8 and 9 the count, the same layout as the
            // write telegrams; only byte 9 is set to 8, matching the 8-byte reply check below.
            Helper.GetArrayFromLong(oFirmware.ulBootBlockAdr + 12).CopyTo(aucData, 0);
            aucData[9] = 8;
            Telegram oTelOut = new Telegram(FC.BootloaderReadFirmwareDateTime, 10, aucData);
            Telegram oTelIn = SendTelegram(oTelOut);
            if (oTelIn == null || oTelIn.GetStatus() != ReturnCode.OK) return false;

            aucData = oTelIn.GetDataIn();
            if (aucData == null)
            {
                TelegramLog.WriteError(m_strPortName, "ReadFirmwareDateTime no Data\n");
                return false;
            }
            if (aucData.Length != 8)
            {
                TelegramLog.WriteError(m_strPortName, "ReadFirmwareDateTime wrong Data length\n");
                return false;
            }
            return oFirmware.SetFirmwareDateTime(aucData);
        }

        /// <summary>
        /// Returns FirmwareError if no reply arrives. Once any reply is received, the port is
        /// closed, the method waits one second and reopens it, and only then reports the reply's
        /// status, even if that status is not OK.
        /// </summary>
        private ReturnCode StartBootloader()
        {
            Telegram oTelOut = new Telegram(FC.BootloaderStartBootloader);
            Telegram oTelIn = SendTelegram(oTelOut);
            if (oTelIn == null) return ReturnCode.FirmwareError;
            Close();
            Thread.Sleep(1000);
            Open();
            return oTelIn.GetStatus();
        }

        /// <summary>
        /// Starts the erase, then polls it. The 2-byte reply gives a limit that the loop counts
        /// down in 100 ms sleeps, so a limit of 3000 allows about 30 polls.
        /// </summary>
        private ReturnCode EraseFlash()
        {
            byte[] aucData;

            Telegram oTelOut = new Telegram(FC.BootloaderErase);
            Telegram oTelIn = SendTelegram(oTelOut);
            if (oTelIn == null) return ReturnCode.ComPort_NotOpen;

            ReturnCode oRC = oTelIn.GetStatus();
            if (oRC != ReturnCode.OK) return oRC;

            aucData = oTelIn.GetDataIn();
            if (aucData == null)
            {
                TelegramLog.WriteError(m_strPortName, "EraseFlash no Data\n");
                return ReturnCode.DataLength;
            }
            if (aucData.Length != 2)
            {
                TelegramLog.WriteError(m_strPortName, "EraseFlash wrong Data length\n");
                return ReturnCode.DataLength;
            }

            int iCountMax = Helper.GetShortFromArray(aucData, 0);
            int iCount = 0;
            // The loop ends either when CheckEraseDone reports true or when the limit runs out; OK
            // is returned in both cases. A limit of 0 skips polling entirely.
            while (iCount < iCountMax)
            {
                // Erase takes the first 0 to 4 percent of progress: with a limit of 3000, a count
                // of 2900 gives (byte)(5*2900/3000) = 4.
                UpdateInform(ReturnCode.FirmwareUpdateIsEraseFlash, (byte)(5.0f * iCount / iCountMax));

                Thread.Sleep(100);
                iCount += 100;

                if (CheckEraseDone())
                {
                    Thread.Sleep(10);
                    break;
                }
            }
            return ReturnCode.OK;
        }

        /// <summary>
        /// Writes the program area from lAddressFirmwareStart up to lAddressEnd. iAdr is an offset
        /// into the image, which begins at lAddressStart. The device address sent is lAddressStart
        /// plus that offset.
        /// </summary>
        private ReturnCode WriteFirmware(IntelHex oIntelHex)
        {
            int iWriteCount;
            int iAdr = 0;
            int iLen;
            int iTotal;
            long lAdrStart = oIntelHex.lAddressStart;
            long lAdrEnd = oIntelHex.lAddressEnd;
            long lAdrFirmware = oIntelHex.lAddressFirmwareStart;

            // 138 bytes holds the 10-byte header (8-byte address and 2-byte count) plus a full
            // 128-byte chunk.
            byte[] aucData = new byte[138];
            Telegram oTelIn;
            ReturnCode oRC;

            iTotal = iLen = (int)(lAdrEnd - lAdrFirmware);
            iAdr = (int)(lAdrFirmware - lAdrStart);


            // Sends chunks of at most 128 bytes; a length of 1000 gives seven 128-byte chunks and
            // a final 104-byte chunk.
            while (iLen > 0)
            {
                // Called before every chunk, so each write telegram is preceded by this call on
                // the stored FileUpdate; this method therefore needs Update to have set
                // m_oFileUpdate.
                m_oFileUpdate.SetDateTime();
                if (iLen < 128)
                {
                    iWriteCount = (ushort)iLen;
                }
                else
                {
                    iWriteCount = 128;
                }
                byte[] aucFirmware = oIntelHex.GetFirmwarePart(iAdr, iWriteCount);

                Array.Copy(Helper.GetArrayFromLong((ulong)lAdrStart + (ulong)iAdr), 0, aucData, 0, 8);
                Array.Copy(Helper.GetArrayFromShort((ushort)iWriteCount), 0, aucData, 8, 2);
                Array.Copy(aucFirmware, 0, aucData, 10, iWriteCount);

                Telegram oTelOut = new Telegram(FC.BootloaderWrite, (ushort)(iWriteCount + 10), aucData);
                oTelIn = SendTelegram(oTelOut);
                if (oTelIn == null) return ReturnCode.ComPort_NotOpen;
                oRC = oTelIn.GetStatus();
                if (oRC != ReturnCode.OK) return oRC;

                // Progress runs from 5 up to below 98 and counts only bytes written before this
                // chunk. With a total of 1000, the first chunk reports 5 and the last reports 5 +
                // 93*896/1000 = 88.
                UpdateInform(ReturnCode.FirmwareUpdateIsProgrammingFlash, (byte)(5 + (93.0f * (iTotal - iLen)) / iTotal));

                iAdr += iWriteCount;
                iLen -= iWriteCount;
            }
            return ReturnCode.OK;
        }

        /// <summary>
        /// Writes the image from its first byte (offset 0) up to lAddressBootblockEnd, using the
        /// same chunked telegram format as WriteFirmware. UpdateLoop runs it after the program
        /// area.
        /// </summary>
        private ReturnCode WriteBootblock(IntelHex oIntelHex)
        {
            int iWriteCount;
            int iLen;
            int iAdr = 0;
            long lAdrStart = oIntelHex.lAddressStart;

            byte[] aucData = new byte[138];
            Telegram oTelIn;
            ReturnCode oRC;

            iLen = (int)(oIntelHex.lAddressBootblockEnd - lAdrStart);

            while (iLen > 0)
            {
                m_oFileUpdate.SetDateTime();
                if (iLen < 128)
                {
                    iWriteCount = (ushort)iLen;
                }
                else
                {
                    iWriteCount = 128;
                }
                byte[] aucFirmware = oIntelHex.GetFirmwarePart(iAdr, iWriteCount);

                Array.Copy(Helper.GetArrayFromLong((ulong)lAdrStart + (ulong)iAdr), 0, aucData, 0, 8);
                Array.Copy(Helper.GetArrayFromShort((ushort)iWriteCount), 0, aucData, 8, 2);
                Array.Copy(aucFirmware, 0, aucData, 10, iWriteCount);

                Telegram oTelOut = new Telegram(FC.BootloaderWrite, (ushort)(iWriteCount + 10), aucData);
                oTelIn = SendTelegram(oTelOut);
                if (oTelIn == null) return ReturnCode.ComPort_NotOpen;
                oRC = oTelIn.GetStatus();
                if (oRC != ReturnCode.OK) return oRC;

                iAdr += iWriteCount;
                iLen -= iWriteCount;
            }
            // Reports 99 percent so that only the final reset remains before completion.
            UpdateInform(ReturnCode.FirmwareUpdateIsProgrammingFlash, 99);
            return ReturnCode.OK;
        }

        /// <summary>
        /// Unlike StartBootloader, the port is closed and reopened only when the run command
        /// returns OK; any other status is returned with the port left as it was.
        /// </summary>
        private ReturnCode Reset()
        {
            ReturnCode oRC;

            Telegram oTelOut = new Telegram(FC.BootloaderRun);
            Telegram oTelIn = SendTelegram(oTelOut);
            if (oTelIn == null) return ReturnCode.ComPort_NotOpen;

            oRC = oTelIn.GetStatus();
            if (oRC != ReturnCode.OK) return oRC;

            Close();
            Thread.Sleep(1000);
            Open();

            return ReturnCode.OK;
        }

        /// <summary>
        /// Clears all update state first, so a null file or a failed load leaves nothing armed.
        /// Returns the load result, and m_bUpdate becomes true only when the load succeeds.
        /// </summary>
        internal ReturnCode Update(FileUpdate oFileUpdate)
        {
            m_oIntelHex = null;
            m_bUpdate = false;
            m_anErrorCount = new int[7];
            m_oUpdateState = UpdateState.US_START;
            m_oFileUpdate = null;

            if (oFileUpdate == null)
            {
                return ReturnCode.FirmwareError;
            }
            // Uses the FileUpdate's own array as the error counters (arrays are shared by
            // reference), so counts made by UpdateLoop are kept in that FileUpdate.
            m_anErrorCount = oFileUpdate.m_anErrorCount;

            IntelHexMemory oIntelHex = new IntelHexMemory();
            ReturnCode oRC = oIntelHex.LoadFile(oFileUpdate);

            m_oInformRC = ReturnCode.OK;
            m_ucInformPercent = 0;

            if (oRC == ReturnCode.OK)
            {
                m_oFileUpdate = oFileUpdate;
                m_oIntelHex = oIntelHex;
                m_bUpdate = true;
            }

            // Flags the device's structure and parameters as changed whether or not the file
            // loaded.
            m_oDevice.oDeviceChangeState |= ChangeState.Struct | ChangeState.Param;
            return oRC;
        }

        /// <summary>
        /// A non-null m_oFileUpdate means an update is still armed, so a second one is refused
        /// rather than replacing it.
        /// </summary>
        internal ReturnCode UpdateRestart(FileUpdate oFileUpdate)
        {
            if (m_oFileUpdate != null)
            {
                return ReturnCode.FirmwareUpdateIsRunning;
            }

            return Update(oFileUpdate);
        }

        /// <summary>
        /// Each group sub-device is removed under the data lock, and listeners get a Link carrying
        /// only its ID. One refresh is sent at the end, and only if anything was removed.
        /// </summary>
        private void RemoveAllGroupSubDevice()
        {
            Link oLink;
            bool bChange = false;

            foreach (GroupSubDevice oGroupSubDevice in m_oDevice.listGroupSubDevice)
            {
                lock (m_oLockData)
                {
                    m_oDevice.RemoveGroupSubDevice(oGroupSubDevice.oLink);
                    oLink = new Link();
                    oLink.uc1GroupSubDeviceID = oGroupSubDevice.ucGroupSubDeviceID;
                    m_oInform.InformRemoveGroupSubDevice(m_strPortName, oLink, null);
                    bChange = true;
                }
            }
            if (bChange) m_oInform.InformDeviceRefresh(m_strPortName, null);
        }

        /// <summary>
        /// Runs one step per call. A failing step increments its own counter and restarts at
        /// US_START. Once any counter exceeds 3, i.e. after four consecutive failures of one step,
        /// the next call aborts with FirmwareError.
        /// </summary>
        internal ReturnCode UpdateLoop()
        {
            ReturnCode oRC;

            if (m_oIntelHex == null)
            {
                oRC = ReturnCode.FirmwareError;
                UpdateDone(oRC);
                return oRC;
            }

            foreach (int i in m_anErrorCount)
            {
                if (i > 3)
                {
                    oRC = ReturnCode.FirmwareError;
                    UpdateDone(oRC);
                    return oRC;
                }
            }

            switch (m_oUpdateState)
            {
                case UpdateState.US_START:
                    m_oUpdateState++;
                    break;

                case UpdateState.US_READ_Firmware:
                    m_oFirmware = ReadFirmware();
                    if (m_oFirmware == null)
                    {
                        m_anErrorCount[(int)UpdateState.US_READ_Firmware]++;
                        m_oUpdateState = UpdateState.US_START;
                        break;
                    }

                    // A hex image that does not match the device is a final failure, not a retry.
                    oRC = m_oIntelHex.CheckFirmware(m_oFirmware);
                    if (oRC != ReturnCode.OK)
                    {
                        UpdateDone(oRC);
                        return oRC;
                    }
                    m_anErrorCount[(int)UpdateState.US_READ_Firmware] = 0;

                    // The image matches the device's build time and no block error bit is set. The
                    // device is either already current (not in boot mode), in which case the
                    // update ends here, or still sitting in its bootloader, in which case only a
                    // reset is needed.
                    if (m_oIntelHex.IsDateTimeSame(m_oFirmware) &&
                        (m_oFirmware.oFirmwareState & (FirmwareState.ErrorIdBlock | FirmwareState.ErrorBootBlock | FirmwareState.ErrorProgramBlock)) == 0)
                    {
                        if ((m_oFirmware.oFirmwareState & FirmwareState.BootMode) == 0)
                        {
                            oRC = ReturnCode.OK;
                            UpdateDone(oRC);
                            return oRC;
                        }

                        m_oUpdateState = UpdateState.US_RESET;
                        break; //via RESET eine BL vorhanden ist, direkt RESET aufrufen
                    }

                    // Records the newly read firmware on the device and informs listeners when it
                    // differs from what the device held.
                    if (!m_oDevice.oFirmware.Equals(m_oFirmware))
                    {
                        lock (m_oLockData)
                        {
                            m_oDevice.AddFirmware(m_oFirmware);
                            m_oInform.InformAddFirmware(m_strPortName, m_oDevice.oFirmware, null);
                            m_oInform.InformDeviceRefresh(m_strPortName, null);
                        }
                    }

                    m_oUpdateState++;
                    break;

                case UpdateState.US_START_BOOTLOADER:
                    // Outside boot mode, the bootloader is started and, on success, the update
                    // state is cleared and OK returned at once. This happens without UpdateDone,
                    // so no 100 percent report is sent. A device already in boot mode goes
                    // straight on to erase.
                    if ((m_oFirmware.oFirmwareState & FirmwareState.BootMode) == 0)
                    {
                        oRC = StartBootloader();

                        Helper.TraceWriteLine("US_START_BOOTLOADER: " + oRC.ToString());

                        if (oRC != ReturnCode.OK)
                        {
                            m_anErrorCount[(int)UpdateState.US_START_BOOTLOADER]++;
                        }
                        else
                        {
                            m_anErrorCount[(int)UpdateState.US_START_BOOTLOADER] = 0;
                            m_oFileUpdate.SetDateTime();
                            m_oFileUpdate = null; 
                            m_oIntelHex = null;
                            m_bUpdate = false;
                            RemoveAllGroupSubDevice();
                            return ReturnCode.OK;
                        }
                        // Sub-devices are dropped after a failed start too, before the retry from
                        // US_START.
                        RemoveAllGroupSubDevice();
                        m_oUpdateState = UpdateState.US_START;
                        break;
                    }

                    m_anErrorCount[(int)UpdateState.US_START_BOOTLOADER] = 0;
                    m_oUpdateState++;
                    break;

                case UpdateState.US_ERASE_FLASH:
                    oRC = EraseFlash();
                    if (oRC != ReturnCode.OK)
                    {
                        m_anErrorCount[(int)UpdateState.US_ERASE_FLASH]++;
                        m_oUpdateState = UpdateState.US_START;
                        break;
                    }

                    m_anErrorCount[(int)UpdateState.US_ERASE_FLASH] = 0;
                    m_oUpdateState++;
                    break;

                // Only this step catches exceptions, logging them and counting them as a write
                // failure.
                case UpdateState.US_WRITE_FIRMWARE:
                    try
                    {
                        oRC = WriteFirmware(m_oIntelHex);
                        if (oRC != ReturnCode.OK)
                        {
                            m_anErrorCount[(int)UpdateState.US_WRITE_FIRMWARE]++;
                            m_oUpdateState = UpdateState.US_START;
                            break;
                        }
                        m_anErrorCount[(int)UpdateState.US_WRITE_FIRMWARE] = 0;
                    }
                    catch (Exception e)
                    {
                        Helper.AddServerDebugLogEntry(e, null);
                        m_anErrorCount[(int)UpdateState.US_WRITE_FIRMWARE]++;
                        m_oUpdateState = UpdateState.US_START;
                        break;
                    }
                    m_oUpdateState++;
                    break;

                case UpdateState.US_WRITE_BOOTBLOCK:
                    oRC = WriteBootblock(m_oIntelHex);
                    if (oRC != ReturnCode.OK)
                    {
                        m_anErrorCount[(int)UpdateState.US_WRITE_BOOTBLOCK]++;
                        m_oUpdateState = UpdateState.US_START;
                        break;
                    }

                    m_anErrorCount[(int)UpdateState.US_WRITE_BOOTBLOCK] = 0;
                    m_oUpdateState++;
                    break;

                case UpdateState.US_RESET:
                    oRC = Reset();
                    if (oRC != ReturnCode.OK)
                    {
                        m_anErrorCount[(int)UpdateState.US_RESET]++;
                        m_oUpdateState = UpdateState.US_START;
                        break;
                    }
                    // Finishing through reset clears the same state as UpdateDone but sends no
                    // final report. SetDateTime must run before m_oFileUpdate is nulled.
                    m_oFileUpdate.SetDateTime();
                    m_oFileUpdate = null;
                    m_oIntelHex = null;
                    m_bUpdate = false;
                    RemoveAllGroupSubDevice();
                    return ReturnCode.OK;

                default:
                    oRC = ReturnCode.FirmwareError;
                    UpdateDone(oRC);
                    return oRC;
            }

            // Any step that did not end the update asks the caller to call again.
            return ReturnCode.FirmwareUpdateIsRunning;
        }

        /// <summary>
        /// Skips the report when both code and percent equal the last one sent. It updates the
        /// stored values before informing, and the stored FileUpdate also receives the state
        /// whenever one is set.
        /// </summary>
        private void UpdateInform(ReturnCode oInformRC, byte ucInformPercent)
        {
            if ((m_oInformRC == oInformRC) && (m_ucInformPercent == ucInformPercent)) return;

            m_oInformRC = oInformRC;
            m_ucInformPercent = ucInformPercent;

            m_oInform.InformUpdateFirmware(m_strPortName, oInformRC, ucInformPercent, null);
            if (m_oFileUpdate != null)
            {
                m_oFileUpdate.SetUpdateState(oInformRC, ucInformPercent);
            }
        }

        /// <summary>
        /// Turns OK into FirmwareUpdateIsDone and reports 100 percent. This happens before
        /// m_oFileUpdate is cleared, so the FileUpdate still receives the final state.
        /// </summary>
        private void UpdateDone(ReturnCode oRC)
        {
            m_bUpdate = false;
            if (oRC == ReturnCode.OK) oRC = ReturnCode.FirmwareUpdateIsDone;
            UpdateInform(oRC, 100);
            m_oFileUpdate = null;
            m_oIntelHex = null;
        }

        /// <summary>
        /// Does nothing if the device is already in boot mode and returns OK. It returns UNKNOWN
        /// when the firmware cannot be read or the bootloader start fails.
        /// </summary>
        internal ReturnCode DoStartBootloader(string strPortName)
        {
            ReturnCode oRC = ReturnCode.OK;

            Firmware oFirmware = ReadFirmware();
            if (oFirmware == null)
            {
                return ReturnCode.UNKNOWN;
            }
            if ((oFirmware.oFirmwareState & FirmwareState.BootMode) == 0)
            {
                oRC = StartBootloader();
                if (oRC != ReturnCode.OK)
                {
                    return ReturnCode.UNKNOWN;
                }
                RemoveAllGroupSubDevice();
            }

            return oRC;
        }

        /// <summary>
        /// Sends the given bytes unchanged as the new firmware IDs. This is only allowed while the
        /// device is in boot mode, and UNKNOWN is returned otherwise or when reading fails.
        /// </summary>
        internal ReturnCode ChangeFwIds(string strPortName, byte[] aucData)
        {
            ReturnCode oRC = ReturnCode.OK;
            Telegram oTelIn;
            Firmware oFirmware = ReadFirmware();

            if (oFirmware == null)
            {
                return ReturnCode.UNKNOWN;
            }

            if ((oFirmware.oFirmwareState & FirmwareState.BootMode) == 0)
            {
                return ReturnCode.UNKNOWN;
            }

            Telegram oTelOut = new Telegram(FC.BootloaderSetFwId, (ushort)aucData.Length, aucData);
            oTelIn = SendTelegram(oTelOut);
            if (oTelIn == null) return ReturnCode.ComPort_NotOpen;

            oRC = oTelIn.GetStatus();
            return oRC;
        }

        /// <summary>
        /// Every failure path clears the bootloader date with null before returning false, so a
        /// stale value never remains on the Firmware.
        /// </summary>
        internal bool ReadVersion(Firmware oFirmware)
        {
            byte[] aucData;
            Telegram oTelOut = new Telegram(FC.BootloaderReadVersion);
            Telegram oTelIn = SendTelegram(oTelOut);
            if (oTelIn == null || oTelIn.GetStatus() != ReturnCode.OK)
            {
                oFirmware.SetFirmwareDateTimeBL(null);
                return false;
            }

            aucData = oTelIn.GetDataIn();
            if (aucData == null)
            {
                TelegramLog.WriteError(m_strPortName, "ReadFirmwareState no Data\n");
                oFirmware.SetFirmwareDateTimeBL(null);
                return false;
            }
            if (aucData.Length != 4)
            {
                TelegramLog.WriteError(m_strPortName, "ReadFirmwareState wrong Data length\n");
                oFirmware.SetFirmwareDateTimeBL(null);
                return false;
            }

            return oFirmware.SetFirmwareDateTimeBL(aucData);
        }

    }
}
