/*
 * Runs a WPF window that shows a device's current firmware next to a firmware hex file and starts
 * the update of that device. The device and its Firmware object come from the constructor, and the
 * window listens both to that firmware's change event and to the app model's ModelChanged event.
 * Both handlers queue a refresh on the UI dispatcher that re-reads the device, looks up the hex
 * file for the firmware ID, redraws the state labels and progress bar, and recomputes which
 * buttons are enabled. The start button passes through an optional password check, notices and a
 * confirmation before handing the device location and file path to
 * ModelAccessWrapper.UpdateFirmware. Both subscriptions are removed when the window is closing or
 * closed.
 */
using System;
using System.Windows;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media;

using System.IO;
using Microsoft.Win32;


using GartarioWCFLibrary.Model;
using GartarioWCFLibrary.ExternalController;
using WelriRix.Language;

namespace WelriRix
{
    /// <summary>
    /// Interaction logic for FirmwareUpdateWindow.xaml
    /// </summary>
    public partial class FirmwareUpdateWindow : Window
    {
        /// <summary>
        /// Device shown by the window; UpdateDevice swaps it for the model's current object with
        /// the same strLocation.
        /// </summary>
        private Device m_oDevice;
        private string m_strFilename;
        /// <summary>
        /// Firmware of m_oDevice whose m_eFirmwareChanged event this window is subscribed to; it is
        /// set to null once the window closes.
        /// </summary>
        private Firmware m_oFirmware;
        /// <summary>
        /// Firmware info parsed from the selected hex file, or null when no file was parsed or
        /// parsing gave nothing; Start stays disabled while it is null.
        /// </summary>
        private Firmware m_oFirmwareFile;
        /// <summary>
        /// Firmware ID for which the file path was last looked up; it starts at 0, so the first
        /// non-zero ID always triggers a lookup.
        /// </summary>
        private uint m_unFirmwareID;

        /// <summary>
        /// Progress code seen on the previous refresh; it lets the success and failure
        /// notifications pop up once per transition instead of on every refresh.
        /// </summary>
        private ReturnCode m_oRC_Progress_Old;

        /// <summary>
        /// Only subscribes to events here; the first display happens in Window_Loaded, once the
        /// XAML controls exist.
        /// </summary>
        public
        FirmwareUpdateWindow(Device oDevice)
        {
            m_oDevice = oDevice;
            m_oFirmware = oDevice.oFirmware;

            InitializeComponent();

            m_oFirmware.m_eFirmwareChanged += Event_FirmwareChanged;
            App.MyModelAccess.ModelChanged += Event_ModelChanged;
        }

        private void
        UpdateDevice()
        {
            Device oDevice;

            // With no device there is no location to look up, so nothing is refreshed.
            if (m_oDevice == null)
                return;

            // Looks the device up again by location, because after a model change the model can
            // hold a different Device object for the same location.
            oDevice = App.MyModelAccess.GetDevice(m_oDevice.strLocation);
            if (oDevice == null)
            {
                // The device is gone from the model; only the buttons are refreshed, and Start is
                // disabled because UpdateButtonState also needs GetDevice to find the location.
                UpdateButtonState();
                return;
            }

            /* If devices differ, update it */
            if (m_oDevice != oDevice)
                m_oDevice = oDevice;

            /* If firmware devices differ, update it */
            if (m_oFirmware != m_oDevice.oFirmware)
            {
                // The handler is moved from the old Firmware object to the new one, so events from
                // a stale object stop driving this window and the new one's events reach it.
                m_oFirmware.m_eFirmwareChanged -= Event_FirmwareChanged;
                m_oFirmware = m_oDevice.oFirmware;
                m_oFirmware.m_eFirmwareChanged += Event_FirmwareChanged;
            }

            // Order matters: the ID may load a new hex file, the state labels read m_oFirmware,
            // and the buttons compare the device against the loaded file.
            UpdateFirmwareID();
            UpdateFirmwareState();
            UpdateButtonState();
        }

        private void
        UpdateFirmwareNoDevice()
        {
            if ((m_oDevice != null) && (m_oDevice.oFirmware != null))
            {
                /* Since the device has been disconnected,
                 * the firmware state is unkonwn */
                m_oDevice.oFirmware.FirmwareChangedNoDevice();
                // Redraws from the model, which either finds the device again or only updates the
                // buttons.
                UpdateDevice();
            }
        }

        private void
        UpdateFirmwareID()
        {
            string strFirmwarePath;
            uint unFwID;

            strFirmwarePath = "";

            // When Is_3A_With_12A_ID matches, the device is treated as FW_IMAUOD12A, so the hex
            // file looked up and the ID compared in UpdateButtonState are those of FW_IMAUOD12A.
            unFwID = m_oFirmware.unFirmwareID;
            if (Is_3A_With_12A_ID())
                unFwID = (uint)FirmwareIDs.FW_IMAUOD12A;

            // The lookup only runs when the ID changes and is non-zero; repeated refreshes with
            // the same ID keep the file the user picked.
            if ((m_unFirmwareID != unFwID) && (unFwID != 0))
            {
                m_unFirmwareID = unFwID;

                strFirmwarePath = App.s_oFirmwareFileVersion.GetFirmwarePath(m_unFirmwareID);
                // A missing path becomes an empty string, which UpdateFileState ignores once a
                // file name has been stored.
                if (strFirmwarePath == null)
                    strFirmwarePath = "";

                UpdateFileState(strFirmwarePath);
            }
        }

        private void
        UpdateFirmwareState()
        {
            string strID;

            // The device name is preferred; when it is empty the localized firmware resource name
            // is used, or "?" when the device has no firmware.
            strID = m_oDevice.GetDeviceName();
            if (strID.Equals(""))
            {
                if (m_oDevice.oFirmware != null)
                    strID = App.MyLanguageHandler.GetLocalizedString(m_oDevice.oFirmware.strFirmwareResource);
                else
                    strID = "?";
            }

            FirmwareUpdateDeviceValue.ClearValue(Label.ContentProperty);
            FirmwareUpdateDeviceValue.Content = strID;

            if (m_oFirmware == null)
            {
                FirmwareUpdateFwIdValue.Content = "";
                FirmwareUpdateFwDateValue.Content = "";
                FirmwareUpdateFwTimeValue.Content = "";
                FirmwareUpdateFwStateValue.SetBinding(Label.ContentProperty, LanguageHelper.GetTranslatorBinding("FirmwareUpdateStateUnknown"));
                FirmwareUpdateProgressBar.Value = 0;
            }
            else
            {
                FirmwareUpdateFwIdValue.Content = m_oFirmware.unFirmwareID;

                // A firmware timestamp before the year 2000 is shown as a blank date and time.
                if (m_oFirmware.oDateTime.Year < 2000)
                {
                    FirmwareUpdateFwDateValue.Content = "";
                    FirmwareUpdateFwTimeValue.Content = "";
                }
                else
                {
                    FirmwareUpdateFwDateValue.Content = m_oFirmware.oDateTime.ToShortDateString();
                    FirmwareUpdateFwTimeValue.Content = m_oFirmware.oDateTime.ToShortTimeString();
                }

                strID = "";
                // A progress code from the update sequence picks the state text; for any other
                // code strID stays empty and the firmware state below chooses it.
                switch (m_oFirmware.oRC_Progress)
                {
                    /* Boot Mode Progress */
                    case ReturnCode.PROGRESS_START:
                        strID = "FirmwareUpdateStateStart";
                        break;

                    case ReturnCode.PROGRESS_INIT:
                        strID = "FirmwareUpdateStateInit";
                        break;

                    case ReturnCode.PROGRESS_ERASEFLASH:
                        strID = "FirmwareUpdateStateEraseFlash";
                        break;

                    case ReturnCode.PROGRESS_PROGRAMMINGFLASH:
                        strID = "FirmwareUpdateStateProgrammingFlash";
                        break;

                    case ReturnCode.PROGRESS_DONE:
                        // The dialog is queued with BeginInvoke, so this refresh is not blocked by
                        // the modal window, and it is only shown when the previous refresh had a
                        // different code.
                        if (m_oRC_Progress_Old != ReturnCode.PROGRESS_DONE)
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                (Action)(() =>
                                {
                                    NotificationWindow oNW = new NotificationWindow("NotificationWindowUpdateSuccessful", true, false, false, Brushes.LimeGreen);
                                    oNW.Owner = System.Windows.Application.Current.MainWindow;
                                    oNW.ShowDialog();
                                })
                            );
                        }

                        strID = "FirmwareUpdateStateDone";
                        break;

                    case ReturnCode.PROGRESS_ERROR:
                        if (m_oRC_Progress_Old != ReturnCode.PROGRESS_ERROR)
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                                (Action)(() =>
                                {
                                    NotificationWindow oNW = new NotificationWindow("NotificationWindowUpdateNotSuccessful", true, false, false, Brushes.Tomato);
                                    oNW.Owner = System.Windows.Application.Current.MainWindow;
                                    oNW.ShowDialog();
                                })
                            );
                        }

                        // Clears the progress on the Firmware object after an error; strID stays
                        // empty, so the firmware state below decides the label.
                        m_oFirmware.ProgressClear();
                        break;
                }

                /* Firmware State */
                if (strID.Equals(""))
                {
                    // PROC_RUN must match the whole state value, while DEBUG and PROC_BOOT are bit
                    // tests, checked in this order; for example a state with both DEBUG and
                    // PROC_BOOT bits shows Debug.
                    if (m_oFirmware.oFirmwareState == FirmwareState.FW_STATE_PROC_RUN)
                    {
                        strID = "FirmwareUpdateStateRun";  
                    }
                    else if ((m_oFirmware.oFirmwareState & FirmwareState.FW_STATE_DEBUG) > 0)
                    {
                        strID = "FirmwareUpdateStateDebug";  
                    }
                    else if ((m_oFirmware.oFirmwareState & FirmwareState.FW_STATE_PROC_BOOT) > 0)
                    {
                        strID = "FirmwareUpdateStateBootMode";
                    }
                    else
                    {
                        strID = "FirmwareUpdateStateUnknown";
                    }
                }

                if (!strID.Equals(""))
                {
                    FirmwareUpdateFwStateValue.SetBinding(ContentProperty, LanguageHelper.GetTranslatorBinding(strID));
                    FirmwareUpdateProgressBar.Value = m_oFirmware.ucProgress;
                }
                else
                {
                    FirmwareUpdateFwStateValue.SetBinding(ContentProperty, LanguageHelper.GetTranslatorBinding("FirmwareUpdateStateUnknown"));  
                    FirmwareUpdateProgressBar.Value = m_oFirmware.ucProgress;
                }

                // Saved after the switch, so on the next refresh the DONE and ERROR cases can tell
                // a new result from one already reported.
                m_oRC_Progress_Old = m_oFirmware.oRC_Progress;
            }

            // The label mirrors the bar; a bar value of 42 shows as "42 %".
            FirmwareUpdateProgressValue.Content = FirmwareUpdateProgressBar.Value.ToString() + " %";
        }

        private void
        UpdateFileState(string strFilename)
        {
            // The first call, with no file name stored yet, is treated as the initial load: it is
            // not filtered by the checks below and shows no success notice.
            bool bFromScratch = false;

            if (m_strFilename == null)
                bFromScratch = true;
            else if ((strFilename == null) || (strFilename.Equals("")) || (strFilename.Equals(m_strFilename)))
                return;

            m_strFilename = strFilename;

            FirmwareUpdateFwPathValue.Content = Path.GetFileName(m_strFilename);

            m_oFirmwareFile = ModelAccessWrapper.GetFirmwareInfoFromHexFile(m_strFilename);

            // Progress on the device firmware is cleared whenever a new file is taken, so an old
            // done or error result does not carry over.
            m_oFirmware.ProgressClear();

            // The hex file gave no firmware info: the file fields are blanked and a modal error
            // notice is shown, and m_oFirmwareFile stays null, which keeps Start disabled.
            if (m_oFirmwareFile == null)
            {
                FirmwareUpdateFileIdValue.Content = "";
                FirmwareUpdateFileDateValue.Content = "";
                FirmwareUpdateFileTimeValue.Content = "";

                NotificationWindow oNW = new NotificationWindow("NotificationWindowUpdateHexFileWrong", true, false, false, Brushes.Tomato);
                oNW.Owner = System.Windows.Application.Current.MainWindow;
                oNW.ShowDialog();

                return;
            }

            FirmwareUpdateFileIdValue.Content = m_oFirmwareFile.unFirmwareID;
            FirmwareUpdateFileDateValue.Content = m_oFirmwareFile.oDateTime.ToShortDateString();
            FirmwareUpdateFileTimeValue.Content = m_oFirmwareFile.oDateTime.ToShortTimeString();

            // Only a file picked after the initial load gets the modal confirmation that it was
            // read.
            if (!bFromScratch)
            {
                NotificationWindow oNW = new NotificationWindow("NotificationWindowUpdateHexFileCorrect", false, false, true, Brushes.LimeGreen);
                oNW.Owner = System.Windows.Application.Current.MainWindow;
                oNW.ShowDialog();
            }
        }

        private void
        UpdateButtonState()
        {
            bool bUpdate;
            bool bSelectFile;

            bUpdate = false;
            bSelectFile = false;

            // Both buttons stay disabled unless the progress code is SUCCESS or PROGRESS_DONE.
            if ((m_oFirmware.oRC_Progress == ReturnCode.SUCCESS) || (m_oFirmware.oRC_Progress == ReturnCode.PROGRESS_DONE))
            {
                // Start also needs the device not to be in debug state and a parsed hex file.
                if (((m_oFirmware.oFirmwareState & FirmwareState.FW_STATE_DEBUG) == 0) &&
                    (m_oFirmware != null) && (m_oFirmwareFile != null))
                {
                    uint unFwID;

                    unFwID = m_oFirmware.unFirmwareID;
                    if (Is_3A_With_12A_ID())
                        unFwID = (uint)FirmwareIDs.FW_IMAUOD12A;

                    // The device ID, adjusted like in UpdateFirmwareID, must equal the file's ID;
                    // for example a device with ID 9 and a file with ID 9 passes, a file with ID
                    // 10 does not.
                    if (unFwID == m_oFirmwareFile.unFirmwareID)
                    {
                        /* Update also if state is in bootmode or unknown state */
                        if ((m_oFirmware.oFirmwareState & (FirmwareState.FW_STATE_BOOTMODE | FirmwareState.FW_STATE_PROC_UNKNOWN)) > 0)
                        {
                            bUpdate = App.MyModelAccess.GetDevice(m_oDevice.strLocation) != null;
                        }
                        else if (!m_oFirmware.oDateTime.Equals(m_oFirmwareFile.oDateTime))
                        {
                            bUpdate = App.MyModelAccess.GetDevice(m_oDevice.strLocation) != null;
                        }

                    }
                }

                // File selection is enabled whenever no update is running, even if Start is not.
                bSelectFile = true;
            }

            FirmwareUpdateStartButton.IsEnabled = bUpdate;
            FirmwareUpdateSelectFileButton.IsEnabled = bSelectFile;
        }

        private void
        Event_ModelChanged(object sender, EventArgs oEventArgs)
        {
            GartarioWCFLibrary.ExternalController.ModelAccess.MyEventArgs oMyEvent;
            string strInfo = "";

            /* Extract bus parameter */
            try
            {
                // A null location, or one that differs from this window's device, is ignored; with
                // no device every event with a location passes.
                oMyEvent = oEventArgs as GartarioWCFLibrary.ExternalController.ModelAccess.MyEventArgs;

                if ((oMyEvent.strLocation == null) ||
                    (m_oDevice != null && !oMyEvent.strLocation.Equals(m_oDevice.strLocation)))
                {
                    return;
                }

                // If the arguments are not MyEventArgs the cast gives null, the exception is
                // written to the console, strInfo stays empty and UpdateDevice is still queued
                // below.
                strInfo = oMyEvent.strInfo;
            }
            catch (Exception exc)
            {
                Console.WriteLine("WPFClient: FirmwareUpdateWindow Exception: " + exc.Message);
            }

            try
            {
                // This string from the model selects the disconnect path, which marks the firmware
                // state unknown before refreshing.
                if ((strInfo != null) && (strInfo.Equals("UpdateFirmware no Device")))
                {
                    // The thread only queues the work on the window's Dispatcher, so the control
                    // updates always run on the UI thread, whatever thread raised the event.
                    new Thread(delegate()
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                            (Action)(() =>
                            {
                                try
                                {
                                    UpdateFirmwareNoDevice();
                                }
                                catch (Exception exc)
                                {
                                    Console.WriteLine("WPFClient: FirmwareUpdateWindow Exception: " + exc.Message);
                                }
                            })
                        );
                    })
                    { Name = "FirmwareUpdateWindowThread" }.Start();
                }
                else
                {
                    new Thread(delegate()
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                            (Action)(() =>
                            {
                                try
                                {
                                    UpdateDevice();
                                }
                                catch (Exception exc)
                                {
                                    Console.WriteLine("WPFClient: FirmwareUpdateWindow Exception: " + exc.Message);
                                }
                            })
                        );
                    })
                    { Name = "FirmwareUpdateWindowThread" }.Start();
                }
            }
            catch (Exception exc)
            {
                Console.WriteLine("WPFClient: FirmwareUpdateWindow Exception: " + exc.Message);
            }
        }

        /* Event will be received when a firmware related event happens */
        private void
        Event_FirmwareChanged(object sender, EventArgs oEventArgs)
        {
            try
            {
                new Thread(delegate()
                {
                    // Same dispatcher hand-off as in Event_ModelChanged; the device is not re-read
                    // here, only the current firmware is redrawn.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                        (Action)(() =>
                        {
                            try
                            {
                                UpdateFirmwareID();
                                UpdateFirmwareState();
                                UpdateButtonState();
                            }
                            catch (Exception exc)
                            {
                                Console.WriteLine("WPFClient: FirmwareUpdateWindow Exception: " + exc.Message);
                            }
                        })
                    );
                })
                { Name = "FirmwareUpdateWindowThread" }.Start();
            }
            catch (Exception exc)
            {
                Console.WriteLine("WPFClient: FirmwareUpdateWindow Exception: " + exc.Message);
            }
        }

        public void
        FirmwareUpdateSelectFileButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog oFileDialog = new OpenFileDialog();

            oFileDialog.DefaultExt = ".hex";
            oFileDialog.Filter = "Hex Files (.hex)|*.hex";
            try
            {
                // Opens the dialog at the current file; any exception from the path handling is
                // swallowed so the dialog opens with its defaults.
                oFileDialog.InitialDirectory = Path.GetDirectoryName(m_strFilename);
                oFileDialog.FileName = Path.GetFileName(m_strFilename);
            }
            catch
            {
                ;
            }

            bool? bDialogResult = null;
            try
            {
                // A failure to show the dialog counts as a cancel.
                bDialogResult = oFileDialog.ShowDialog();
            }
            catch
            {
                bDialogResult = false;
            }
            if (bDialogResult == true)
            {
                // The buttons are refreshed after the file, since Start depends on the parsed
                // file.
                UpdateFileState(oFileDialog.FileName);
                UpdateButtonState();
            }
        }

        private void
        FirmwareUpdateStartButton_Click(object sender, RoutedEventArgs e)
        {
            // Firmware IDs from FW_IMAULS9A to FW_IMAUOD13A, limits included, go through an extra
            // check and a notice before the common confirmation.
            if ((m_oFirmware.unFirmwareID >= (uint)FirmwareIDs.FW_IMAULS9A) && (m_oFirmware.unFirmwareID <= (uint)FirmwareIDs.FW_IMAUOD13A))
            {
                DateTime oFirmwareUpdate2020;
                bool bPrompt2020 = false;

                // Only a file older than the device's firmware leads to the cutoff check; the
                // cutoff date is picked by ID, a separate one for FW_IMAUOD12A and FW_IMAUOD11A.
                if (m_oFirmwareFile.oDateTime.CompareTo(m_oFirmware.oDateTime) < 0)
                {
                    if ((m_oFirmware.unFirmwareID != (uint)FirmwareIDs.FW_IMAUOD12A) &&
                        (m_oFirmware.unFirmwareID != (uint)FirmwareIDs.FW_IMAUOD11A))
                        oFirmwareUpdate2020 = new DateTime(2020, 09, 12);
                    else
                        oFirmwareUpdate2020 = new DateTime(2020, 12, 05);

                    // A file older than the cutoff needs a passed password check; any result other
                    // than true cancels the update.
                    if (m_oFirmwareFile.oDateTime.CompareTo(oFirmwareUpdate2020) < 0)
                    {
                        PasswordCheckWindow oPW = new PasswordCheckWindow(true);
                        oPW.Owner = System.Windows.Application.Current.MainWindow;
                        if (oPW.ShowDialog() != true)
                            return;
                    }
                }

                // The notice about updating all units is shown unless the device has the parameter
                // at link 3_0_1_0_10 with a value of 1 or less.
                bPrompt2020 = true;
                if (m_oDevice != null)
                {
                    Param oParam;
                    oParam = m_oDevice.GetParam(new Link("3_0_1_0_10"));
                    if ((oParam != null) && (oParam.ulValue <= 1))
                        bPrompt2020 = false;
                }
                if (bPrompt2020)
                {
                    NotificationWindow oNW = new NotificationWindow("NotificationWindowUpdateAllUnits", true, false, false, Brushes.Gold);
                    oNW.Owner = System.Windows.Application.Current.MainWindow;
                    oNW.ShowDialog();
                }
            }


            NotificationWindow oNW2 = new NotificationWindow("NotificationWindowUpdateSure", true, true, false, Brushes.Gold);
            oNW2.Owner = System.Windows.Application.Current.MainWindow;
            // Only an explicit false cancels; a null result from the confirmation dialog still
            // continues.
            if (oNW2.ShowDialog() == false)
                return;

            /* If it is iMA/UOD, try to change ID
             * If change fails, do not update FW */
            if (Is_3A_With_12A_ID() &&
                (ModelAccessWrapper.ChangeFirmwareID(m_oDevice.strLocation, FirmwareIDs.FW_IMAUOD12A) != ReturnCode.SUCCESS))
                return;

            // Starts the update by location and file path; progress then comes back through the
            // firmware change events and refreshes the window.
            ModelAccessWrapper.UpdateFirmware(m_oDevice.strLocation, m_strFilename);
        }

        private void
        FirmwareUpdateExitButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void
        Window_Closed(object sender, EventArgs e)
        {
            // Closing and Closed both unsubscribe; the second time m_oFirmware is null, and
            // removing a handler that is not attached does nothing.
            if (m_oFirmware != null)
            {
                m_oFirmware.m_eFirmwareChanged -= Event_FirmwareChanged;
                m_oFirmware = null;
            }

            App.MyModelAccess.ModelChanged -= Event_ModelChanged;
        }

        private void
        Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (m_oFirmware != null)
            {
                m_oFirmware.m_eFirmwareChanged -= Event_FirmwareChanged;
                m_oFirmware = null;
            }

            App.MyModelAccess.ModelChanged -= Event_ModelChanged;
        }

        private void
        Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Initial display: the first ID lookup stores a file without the success notice, then
            // the labels and buttons are filled.
            UpdateFirmwareID();
            UpdateFirmwareState();
            UpdateButtonState();
        }

        private bool
        Is_3A_With_12A_ID()
        {
            // Only firmware FW_IMAULS9A can match; it is then checked against three exact build
            // timestamps, and a match makes callers treat it as FW_IMAUOD12A and change its ID
            // before updating.
            if (m_oFirmware.unFirmwareID != (uint)FirmwareIDs.FW_IMAULS9A)
                return false;

            /* IM-07-0301-A / A3F19E9BF6BB */
            if (m_oFirmware.oDateTime == new DateTime(2017, 03, 23, 13, 47, 29, 590))
                return true;

            /* IM-07-0301-A / EC293FF2F6E9 */
            if (m_oFirmware.oDateTime == new DateTime(2017, 03, 29, 10, 14, 52, 230))
                return true;

            /* IM-07-0301-A / B0E757D4C208 */
            if (m_oFirmware.oDateTime == new DateTime(2017, 05, 09, 17, 42, 22, 650))
                return true;


            return false;
        }
    }
}
