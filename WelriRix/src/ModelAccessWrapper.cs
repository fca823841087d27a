/*
 * Wraps calls to App.MyModelAccess for device and file operations in modal WPF feedback. Each
 * wrapper forwards its arguments to the method of the same purpose, then opens a
 * NotificationWindow owned by the main window: a LimeGreen success notice, a Tomato failure
 * notice, or a Gold question before risky steps. Writes and transfers first go through
 * SwitchToVirtual, which may ask to switch the target location before anything is sent. Password
 * changes fire the static PasswordChanged event, whatever their outcome. Every dialog is shown
 * with ShowDialog, so these methods block until the user closes it, and they must run on the WPF
 * UI thread.
 */
using System;
using System.Linq;
using GartarioWCFLibrary.Model;
using GartarioWCFLibrary.HelperClass;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;

namespace WelriRix
{
    /// <summary>
    /// Holds no instance state. The only shared state is the PasswordChanged event and whatever
    /// App.MyModelAccess keeps between calls, such as the last exception read in Save and SaveAs.
    /// </summary>
    static class ModelAccessWrapper
    {
        /// <summary>
        /// HRESULT compared with Marshal.GetHRForException in SaveAs. A match selects the
        /// notification for a file held by another process instead of the generic fatal-error
        /// message box.
        /// </summary>
        private const int HRESULT_SHARING_VIOLATION = -2147024864;

        /// <summary>
        /// Raised by InformPasswordChanged after every CheckPassword and DeactivatePassword call,
        /// with a null sender and null event args. Handlers must not rely on either argument.
        /// </summary>
        public static event EventHandler PasswordChanged;

        /// <summary>
        /// Returns the model's ReturnCode unchanged, so callers can act on the exact failure. The
        /// user only sees a success or a failure notice.
        /// </summary>
        public static ReturnCode ClearDatalogger(String strLocation, Link oLink)
        {
            ReturnCode oRC = App.MyModelAccess.ClearDatalogger(strLocation, oLink);
            // Only ReturnCode.Ok counts as success. Every other code, including Cancel or Timeout,
            // gets the same failure notification.
            if (oRC == ReturnCode.Ok)
            {
                // The notification is modal and owned by the main window. Execution resumes at the
                // return only after the user closes it.
                NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowClearDataLoggerSuccessful",
                    false, false, true,
                    Brushes.LimeGreen);
                MyNotificationWindow.Owner = Application.Current.MainWindow;
                MyNotificationWindow.ShowDialog();
            }
            else
            {
                NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowClearDataLoggerNotSuccessful",
                    true, false, false,
                    Brushes.Tomato);
                MyNotificationWindow.Owner = Application.Current.MainWindow;
                MyNotificationWindow.ShowDialog();
            }
            return oRC;
        }

        /// <summary>
        /// Same pattern as ClearDatalogger: forward the call to the model, show a success or
        /// failure notice, and return the model's code unchanged.
        /// </summary>
        public static ReturnCode ClearChangeHistory(String strLocation, Link oLink)
        {
            ReturnCode oRC = App.MyModelAccess.ClearChangeHistory(strLocation, oLink);
            if (oRC == ReturnCode.Ok)
            {
                NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowClearChangeHistorySuccessful",
                    false, false, true,
                    Brushes.LimeGreen);
                MyNotificationWindow.Owner = Application.Current.MainWindow;
                MyNotificationWindow.ShowDialog();
            }
            else
            {
                NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowClearChangeHistoryNotSuccessful",
                    true, false, false,
                    Brushes.Tomato);
                MyNotificationWindow.Owner = Application.Current.MainWindow;
                MyNotificationWindow.ShowDialog();
            }
            return oRC;
        }

        /// <summary>
        /// Same pattern as ClearDatalogger, using the actual-values resource keys. The model's code
        /// is passed back to the caller.
        /// </summary>
        public static ReturnCode ClearActualValues(String strLocation, Link oLink)
        {
            ReturnCode oRC = App.MyModelAccess.ClearActualValues(strLocation, oLink);
            if (oRC == ReturnCode.Ok)
            {
                NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowClearActualValuesSuccessful",
                    false, false, true,
                    Brushes.LimeGreen);
                MyNotificationWindow.Owner = Application.Current.MainWindow;
                MyNotificationWindow.ShowDialog();
            }
            else
            {
                NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowClearActualValuesNotSuccessful",
                    true, false, false,
                    Brushes.Tomato);
                MyNotificationWindow.Owner = Application.Current.MainWindow;
                MyNotificationWindow.ShowDialog();
            }
            return oRC;
        }

        /// <summary>
        /// Returns nothing, so callers learn the outcome only through the notification shown here.
        /// The model's result is tested inline and then dropped.
        /// </summary>
        public static void ClearEnergyCounter(String strLocation, Link oLink)
        {
            if (App.MyModelAccess.ClearEnergyCounter(strLocation, oLink) == ReturnCode.Ok)
            {
                NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowClearEnergyCounterSuccessful",
                    false, false, true,
                    Brushes.LimeGreen);
                MyNotificationWindow.Owner = Application.Current.MainWindow;
                MyNotificationWindow.ShowDialog();
            }
            else
            {
                NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowClearEnergyCounterNotSuccessful",
                    true, false, false,
                    Brushes.Tomato);
                MyNotificationWindow.Owner = Application.Current.MainWindow;
                MyNotificationWindow.ShowDialog();
            }
        }

        /// <summary>
        /// Same void pattern as ClearEnergyCounter: the model result decides which notice appears
        /// and is not passed back.
        /// </summary>
        public static void ClearOperatingHour(String strLocation, Link oLink)
        {
            if (App.MyModelAccess.ClearOperatingHour(strLocation, oLink) == ReturnCode.Ok)
            {
                NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowClearOperatingHourSuccessful",
                    false, false, true,
                    Brushes.LimeGreen);
                MyNotificationWindow.Owner = Application.Current.MainWindow;
                MyNotificationWindow.ShowDialog();
            }
            else
            {
                NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowClearOperatingHourNotSuccessful",
                    true, false, false,
                    Brushes.Tomato);
                MyNotificationWindow.Owner = Application.Current.MainWindow;
                MyNotificationWindow.ShowDialog();
            }
        }

        /// <summary>
        /// Reports only whether the model accepted the start request. Anything that happens after
        /// the call returns is not observed here.
        /// </summary>
        public static void StartHwTest(String strLocation, Link oLink)
        {
            if (App.MyModelAccess.StartHwTest(strLocation, oLink) == ReturnCode.Ok)
            {
                NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowStartHwTestSuccessful",
                    false, false, true,
                    Brushes.LimeGreen);
                MyNotificationWindow.Owner = Application.Current.MainWindow;
                MyNotificationWindow.ShowDialog();
            }
            else
            {
                NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowStartHwTestNotSuccessful",
                    true, false, false,
                    Brushes.Tomato);
                MyNotificationWindow.Owner = Application.Current.MainWindow;
                MyNotificationWindow.ShowDialog();
            }
        }

        /// <summary>
        /// Takes only a location, with no Link, because the model closes by location. The code is
        /// returned so callers can decide whether to update their views.
        /// </summary>
        public static ReturnCode CloseFile(String strLocation)
        {
            ReturnCode oRC = App.MyModelAccess.CloseFile(strLocation);
            if (oRC == ReturnCode.Ok)
            {
                NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowCloseFileSuccessful",
                    false, false, true,
                    Brushes.LimeGreen);
                MyNotificationWindow.Owner = Application.Current.MainWindow;
                MyNotificationWindow.ShowDialog();
            }
            else
            {
                NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowCloseFileNotSuccessful",
                    true, false, false,
                    Brushes.Tomato);
                MyNotificationWindow.Owner = Application.Current.MainWindow;
                MyNotificationWindow.ShowDialog();
            }
            return oRC;
        }

        /// <summary>
        /// Asks for confirmation before loading. Unlike SwitchToVirtual, only an explicit false
        /// result stops it, so a true or null dialog result continues to the load.
        /// </summary>
        public static void LoadCustomer(String strLocation, Link oLink)
        {
            bool? result = null;

            NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowLoadCustomerSure",
                true, true, false,
                Brushes.Gold);
            MyNotificationWindow.Owner = Application.Current.MainWindow;
            result = MyNotificationWindow.ShowDialog();


            // Returns silently with no notification when the user declines. The model is never
            // called in that case.
            if (result == false)
            {
                return;
            }

            // A second window variable is used because the confirmation window above is still in
            // scope in this method.
            if (App.MyModelAccess.LoadCustomer(strLocation, oLink) == ReturnCode.Ok)
            {
                NotificationWindow MyNotificationWindow1 = new NotificationWindow("NotificationWindowLoadCustomerSuccessful",
                    false, false, true,
                    Brushes.LimeGreen);
                MyNotificationWindow1.Owner = Application.Current.MainWindow;
                MyNotificationWindow1.ShowDialog();
            }
            else
            {
                NotificationWindow MyNotificationWindow1 = new NotificationWindow("NotificationWindowLoadCustomerNotSuccessful",
                    true, false, false,
                    Brushes.Tomato);
                MyNotificationWindow1.Owner = Application.Current.MainWindow;
                MyNotificationWindow1.ShowDialog();
            }
        }

        /// <summary>
        /// Skips the confirmation question that LoadCustomer and LoadFactory ask, but first lets
        /// SwitchToVirtual prompt for a location switch.
        /// </summary>
        public static void LoadDefault(String strLocation, Link oLink)
        {
            ReturnCode oRC = SwitchToVirtual(strLocation);
            // Only Cancel stops the load. Other non-Ok codes from SwitchToVirtual still let
            // LoadDefault run.
            if (oRC == ReturnCode.Cancel)
            {
                return;
            }

            if (App.MyModelAccess.LoadDefault(strLocation, oLink) == ReturnCode.Ok)
            {
                NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowLoadDefaultSuccessful",
                    false, false, true,
                    Brushes.LimeGreen);
                MyNotificationWindow.Owner = Application.Current.MainWindow;
                MyNotificationWindow.ShowDialog();
            }
            else
            {
                NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowLoadDefaultNotSuccessful",
                    true, false, false,
                    Brushes.Tomato);
                MyNotificationWindow.Owner = Application.Current.MainWindow;
                MyNotificationWindow.ShowDialog();
            }
        }

        /// <summary>
        /// Same confirm-then-act flow as LoadCustomer: a Gold question first, then the model call,
        /// then a success or failure notice.
        /// </summary>
        public static void LoadFactory(String strLocation, Link oLink)
        {
            bool? result = null;

            NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowLoadFactorySure",
                true, true, false,
                Brushes.Gold);
            MyNotificationWindow.Owner = Application.Current.MainWindow;
            result = MyNotificationWindow.ShowDialog();


            // A false dialog result aborts before the model is touched. True or null proceeds.
            if (result == false)
            {
                return;
            }

            if (App.MyModelAccess.LoadFactory(strLocation, oLink) == ReturnCode.Ok)
            {
                NotificationWindow MyNotificationWindow1 = new NotificationWindow("NotificationWindowLoadFactorySuccessful",
                    false, false, true,
                    Brushes.LimeGreen);
                MyNotificationWindow1.Owner = Application.Current.MainWindow;
                MyNotificationWindow1.ShowDialog();
            }
            else
            {
                NotificationWindow MyNotificationWindow1 = new NotificationWindow("NotificationWindowLoadFactoryNotSuccessful",
                    true, false, false,
                    Brushes.Tomato);
                MyNotificationWindow1.Owner = Application.Current.MainWindow;
                MyNotificationWindow1.ShowDialog();
            }
        }

        /// <summary>
        /// Separates three outcomes: Ok, TransmitAccessDenied, and any other failure. The code is
        /// returned so the caller can react to the file being open or not.
        /// </summary>
        public static ReturnCode LoadFile(String strLocation)
        {
            ReturnCode oRC = App.MyModelAccess.LoadFile(strLocation);
            if (oRC == ReturnCode.Ok)
            {
                NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowOpenSuccessful",
                    false, false, true,
                    Brushes.LimeGreen);
                MyNotificationWindow.Owner = Application.Current.MainWindow;
                MyNotificationWindow.ShowDialog();
            }
            else if (oRC == ReturnCode.TransmitAccessDenied)
            {
                // Access denied gets its own resource key, so the user sees a specific reason
                // rather than the generic open failure.
                NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowAccessDenied",
                    true, false, false,
                    Brushes.Tomato);
                MyNotificationWindow.Owner = Application.Current.MainWindow;
                MyNotificationWindow.ShowDialog();
            }
            else
            {
                NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowOpenNotSuccessful",
                    true, false, false,
                    Brushes.Tomato);
                MyNotificationWindow.Owner = Application.Current.MainWindow;
                MyNotificationWindow.ShowDialog();
            }
            return oRC;
        }

        /// <summary>
        /// Void wrapper: the model's result picks the notice and is then discarded.
        /// </summary>
        public static void Quit(String strLocation, Link oLink)
        {
            if (App.MyModelAccess.Quit(strLocation, oLink) == ReturnCode.Ok)
            {
                NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowQuitSuccessful",
                    false, false, true,
                    Brushes.LimeGreen);
                MyNotificationWindow.Owner = Application.Current.MainWindow;
                MyNotificationWindow.ShowDialog();
            }
            else
            {
                NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowQuitNotSuccessful",
                    true, false, false,
                    Brushes.Tomato);
                MyNotificationWindow.Owner = Application.Current.MainWindow;
                MyNotificationWindow.ShowDialog();
            }
        }

        /// <summary>
        /// The success key says the update was started. The wrapper reports only whether the model
        /// accepted the firmware file, not whether the update finished.
        /// </summary>
        public static void UpdateFirmware(String strLocation, String strFile)
        {
            if (App.MyModelAccess.UpdateFirmware(strLocation, strFile) == ReturnCode.Ok)
            {
                NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowUpdateStartedSuccessful",
                    false, false, true,
                    Brushes.LimeGreen);
                MyNotificationWindow.Owner = Application.Current.MainWindow;
                MyNotificationWindow.ShowDialog();
            }
            else
            {
                NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowUpdateStartedNotSuccessful",
                    true, false, false,
                    Brushes.Tomato);
                MyNotificationWindow.Owner = Application.Current.MainWindow;
                MyNotificationWindow.ShowDialog();
            }
        }

        /// <summary>
        /// Pure pass-through with no dialog. Any failure handling is left to the caller and to what
        /// the model returns.
        /// </summary>
        public static Firmware GetFirmwareInfoFromHexFile(string strFile)
        {
            return App.MyModelAccess.GetFirmwareInfoFromHexFile(strFile);
        }

        /// <summary>
        /// Converts the FirmwareIDs enum to the byte array the model expects, then reports and
        /// returns the model's code.
        /// </summary>
        public static ReturnCode ChangeFirmwareID(String strLocation, FirmwareIDs oFirmwareIDs)
        {
            // The enum value is cast to uint before conversion, so the bytes come from its numeric
            // value. Byte layout is decided by Helper.GetArrayFromInt.
            byte[] oFwId = Helper.GetArrayFromInt((uint)oFirmwareIDs);
            ReturnCode oRC = App.MyModelAccess.ChangeFirmwareIDs(strLocation, oFwId);
            if (oRC == ReturnCode.Ok)
            {
                NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowChangeFwIdSuccessful",
                    false, false, true,
                    Brushes.LimeGreen);
                MyNotificationWindow.Owner = Application.Current.MainWindow;
                MyNotificationWindow.ShowDialog();
            }
            else
            {
                NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowChangeFwIdNotSuccessful",
                    true, false, false,
                    Brushes.Tomato);
                MyNotificationWindow.Owner = Application.Current.MainWindow;
                MyNotificationWindow.ShowDialog();
            }
            return oRC;
        }

        /// <summary>
        /// Void wrapper for the reset command. The outcome is visible only through the
        /// notification.
        /// </summary>
        public static void Reset(String strLocation, Link oLink)
        {
            if (App.MyModelAccess.Reset(strLocation, oLink) == ReturnCode.Ok)
            {
                NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowResetSuccessful",
                    false, false, true,
                    Brushes.LimeGreen);
                MyNotificationWindow.Owner = Application.Current.MainWindow;
                MyNotificationWindow.ShowDialog();
            }
            else
            {
                NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowResetNotSuccessful",
                    true, false, false,
                    Brushes.Tomato);
                MyNotificationWindow.Owner = Application.Current.MainWindow;
                MyNotificationWindow.ShowDialog();
            }
        }
                
        /// <summary>
        /// Confirms first, then saves. Failures split into three paths: timeout, a failure with a
        /// recorded exception, and a failure without one.
        /// </summary>
        public static void Save(String strLocation, Link oLink)
        {
            bool? result = null;

            NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowSaveSure",
                true, true, false,
                Brushes.Gold);
            MyNotificationWindow.Owner = Application.Current.MainWindow;
            result = MyNotificationWindow.ShowDialog();


            // Only an explicit false from the confirmation skips the save.
            if (result == false)
            {
                return;
            }

            // The code is kept in a variable because the Timeout branch and the generic failure
            // branch treat it differently.
            ReturnCode oRC = App.MyModelAccess.Save(strLocation, oLink);
            if (oRC == ReturnCode.Ok)
            {
                NotificationWindow MyNotificationWindow1 = new NotificationWindow("NotificationWindowSaveSuccessful",
                    false, false, true,
                    Brushes.LimeGreen);
                MyNotificationWindow1.Owner = Application.Current.MainWindow;
                MyNotificationWindow1.ShowDialog();
            }
            else if (oRC == ReturnCode.Timeout)
            {
                // A timeout shows the ordinary failure notice without consulting GetLastException.
                NotificationWindow MyNotificationWindow2 = new NotificationWindow("NotificationWindowSaveNotSuccessful",
                    true, false, false,
                    Brushes.Tomato);
                MyNotificationWindow2.Owner = Application.Current.MainWindow;
                MyNotificationWindow2.ShowDialog();
            }
            else
            {
                // For non-timeout failures the model's last exception decides the feedback. When
                // one exists, its message and stack trace go into a message box and the method
                // returns without the notification.
                System.Exception ex = App.MyModelAccess.GetLastException();
                if (ex != null)
                {
                    MessageBox.Show("Sorry for inconvenience! Please contact the developers with the following information:\n\n"
                        + ex.Message + ex.StackTrace, "Fatal Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                NotificationWindow MyNotificationWindow2 = new NotificationWindow("NotificationWindowSaveNotSuccessful",
                    true, false, false,
                    Brushes.Tomato);
                MyNotificationWindow2.Owner = Application.Current.MainWindow;
                MyNotificationWindow2.ShowDialog();
            }
        }

        /// <summary>
        /// Proposes a file name built from device data, shows a Save dialog, and saves through the
        /// model. Returns Cancel when no file was chosen, otherwise the model's code. The last-used
        /// folder is stored in Settings for the next call.
        /// </summary>
        public static ReturnCode SaveAs(String strLocation, Link oLink)
        {
            // create file name
            SubDevice oSubDevice = App.MyModelAccess.GetSubDevice(strLocation, oLink);
            // When the link does not resolve to a subdevice, it falls back to the first subdevice
            // of the first group of the device. At least one group with one subdevice must exist
            // for that fallback.
            if (oSubDevice == null)
            {
                oSubDevice = App.MyModelAccess.GetDevice(strLocation).listGroupSubDevice[0].listSubDevice[0];
            }
            string strFileName;
            char[] arrInvalidFileChars = Path.GetInvalidFileNameChars();

            String strAxisTag = "";
            String strApplicationSpecificTag = "";
            // The axis tag is used only when the connection name is non-null and non-empty. A
            // trailing space separates it from the application tag.
            if (oSubDevice.strConnectionName != null)
            {
                if (oSubDevice.strConnectionName != "")
                {
                    strAxisTag = oSubDevice.strConnectionName + " ";
                }
            }
            // The parameter is used only when the model returns it. It is fetched a second time on
            // the next line to read its string value.
            if (App.MyModelAccess.GetParam(oSubDevice.strLocation, new Link(oSubDevice.oLink, "x_x_0_0_19")) != null)
            {
                strApplicationSpecificTag = App.MyModelAccess.GetParam(oSubDevice.strLocation, new Link(oSubDevice.oLink, "x_x_0_0_19")).ValueToStringConverter(true);
            }
            // Example: connection name "Axis1" and application tag "Pump" give "Axis1 Pump". With
            // no connection name and no parameter the result is empty.
            strFileName = strAxisTag + strApplicationSpecificTag;
            // An empty name falls back to group name, dash, and instance name. With no group
            // found, the name starts with the dash, for example "-Inst2".
            if (strFileName == "")
            {
                GroupSubDevice oGroupSubDevice = App.MyModelAccess.GetGroupSubDevice(strLocation, oLink);
                String strDeviceName = "";
                if (oGroupSubDevice != null)
                {
                    strDeviceName = oGroupSubDevice.strGroupSubDeviceName;
                }
                strFileName = strDeviceName + "-" + oSubDevice.strInstanceName;
            }
            // Strips every character that Path.GetInvalidFileNameChars reports. The name is edited
            // in place, so the loop index has to be corrected after each removal.
            for (int i = 0; i < strFileName.Length; i++)
            {
                if (arrInvalidFileChars.Contains(strFileName[i]))
                {
                    strFileName = strFileName.Remove(i, 1);
                    // Stepping back re-checks the character that moved into position i. Example:
                    // "A//B" loses both slashes and becomes "AB"; without the step back, the
                    // second slash would be skipped.
                    i--;
                }
            }

            SaveFileDialog oSaveParamFileDlg = new SaveFileDialog();
            // An underscore and a yyyyMMdd-HHmm timestamp from local time are appended. Saves made
            // in different minutes therefore propose different names.
            oSaveParamFileDlg.FileName = strFileName + "_" + DateTime.Now.ToString("yyyyMMdd-HHmm");
            oSaveParamFileDlg.DefaultExt = App.GartarioFileExtension;
            oSaveParamFileDlg.Filter = "Gartario Files (.gartario)|*.gartario";

            Settings oSettings = new Settings();

            // The stored folder is used only if it still exists. Otherwise the dialog picks its
            // own start folder.
            if (Directory.Exists(oSettings.strParamPath))
                oSaveParamFileDlg.InitialDirectory = oSettings.strParamPath;

            // Show save file dialog box
            bool? result;
            // ShowDialog may throw. The first failure is reported with the dialog settings and
            // retried with a plain dialog; a second failure counts as a cancel.
            try
            {
                result = oSaveParamFileDlg.ShowDialog();
            }
            catch (Exception ex)
            {
                // The report includes FileName, DefaultExt, Filter and InitialDirectory, so the
                // failing dialog settings can be seen. The button the user presses here is not
                // used.
                MessageBox.Show("Sorry for inconvenience! Please contact the developers with the following information:\n\n"
                    + ex.Message + "\n" + ex.StackTrace + "\n" + "FileName: " + oSaveParamFileDlg.FileName.ToString() + "\n" + "DefaultExt: " + oSaveParamFileDlg.DefaultExt.ToString() + "\n" + "Filter: " + oSaveParamFileDlg.Filter.ToString() + "\n" + "InitialDirectory: " + oSaveParamFileDlg.InitialDirectory.ToString(),
                    "Application Error", MessageBoxButton.OKCancel, MessageBoxImage.Error);
                // The retry dialog has no InitialDirectory and uses a generic "Gartario-" name
                // with the timestamp. This removes the device-derived name and the stored folder
                // as possible causes.
                oSaveParamFileDlg = new SaveFileDialog();
                oSaveParamFileDlg.FileName = "Gartario-" + DateTime.Now.ToString("yyyyMMdd-HHmm");
                oSaveParamFileDlg.DefaultExt = App.GartarioFileExtension;
                oSaveParamFileDlg.Filter = "Gartario Files (.gartario)|*.gartario";
                try
                {
                    result = oSaveParamFileDlg.ShowDialog();
                }
                catch (Exception ex1)
                {
                    // A second failure is only logged. Setting result to false makes the method
                    // return Cancel.
                    Helper.ConsoleWriteLine("Exception SaveAs show dialog: " + ex1.Message);
                    result = false;
                }
            }

            // Only an explicit true means a file was chosen. False or null returns Cancel without
            // touching the model.
            if (result == true)
            {
                // Saves to the full path chosen in the dialog. The meaning of the last argument
                // belongs to the model's SaveAs.
                ReturnCode oRC = App.MyModelAccess.SaveAs(strLocation, oLink, oSaveParamFileDlg.FileName, true);

                try
                {
                    // The folder is remembered whatever the save result, so the next dialog opens
                    // there. Errors from path parsing or from the Settings setter are swallowed.
                    oSettings.strParamPath = Path.GetDirectoryName(oSaveParamFileDlg.FileName);
                }
                catch { }

                // Even on Ok the last exception is checked. If the model recorded one, the fatal
                // message appears before the success notice, and both are shown.
                if (oRC == ReturnCode.Ok)
                {
                    System.Exception ex = App.MyModelAccess.GetLastException();
                    if (ex != null)
                    {
                        MessageBox.Show("Sorry for inconvenience! Please contact the developers with the following information :\n\n"
                            + ex.Message + ex.StackTrace, "Fatal Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }

                    NotificationWindow MyNotificationWindow1 = new NotificationWindow("NotificationWindowSaveSuccessful",
                        false, false, true,
                        Brushes.LimeGreen);
                    MyNotificationWindow1.Owner = Application.Current.MainWindow;
                    MyNotificationWindow1.ShowDialog();
                }
                else
                {
                    // On failure the recorded exception picks the feedback. A sharing violation
                    // gets the another-process notice, any other exception gets a message box with
                    // the stack trace, and a missing exception gets the generic failure notice.
                    System.Exception ex = App.MyModelAccess.GetLastException();
                    if (ex != null)
                    {
                        if (Marshal.GetHRForException(ex) == HRESULT_SHARING_VIOLATION)
                        {
                            NotificationWindow MyNotificationWindow1 = new NotificationWindow("NotificationWindowSaveNotSuccessfulAnotherProcess",
                                    true, false, false,
                                    Brushes.Tomato);
                            MyNotificationWindow1.Owner = Application.Current.MainWindow;
                            MyNotificationWindow1.ShowDialog();
                        }
                        else
                        {
                            MessageBox.Show("Sorry for inconvenience! Please contact the developers with the following information:\n\n"
                                    + ex.Message + ex.StackTrace, "Fatal Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                    else
                    {
                        NotificationWindow MyNotificationWindow1 = new NotificationWindow("NotificationWindowSaveNotSuccessful",
                                true, false, false,
                                Brushes.Tomato);
                        MyNotificationWindow1.Owner = Application.Current.MainWindow;
                        MyNotificationWindow1.ShowDialog();
                    }

                }

                return oRC;
            }
            else
            {
                // Reached when the dialog was cancelled, closed without a choice, or failed twice.
                // The model's SaveAs is never called.
                return ReturnCode.Cancel;
            }
        }

        /// <summary>
        /// Same confirm-then-act flow as Save, but with a single failure notice and no timeout or
        /// exception branches.
        /// </summary>
        public static void SaveFactory(String strLocation, Link oLink)
        {
            bool? result = null;

            NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowSaveFactorySure",
                true, true, false,
                Brushes.Gold);
            MyNotificationWindow.Owner = Application.Current.MainWindow;
            result = MyNotificationWindow.ShowDialog();


            // A false confirmation returns without calling SaveFactory. True or null proceeds.
            if (result == false)
            {
                return;
            }

            if (App.MyModelAccess.SaveFactory(strLocation, oLink) == ReturnCode.Ok)
            {
                NotificationWindow MyNotificationWindow1 = new NotificationWindow("NotificationWindowSaveFactorySuccessful",
                    false, false, true,
                    Brushes.LimeGreen);
                MyNotificationWindow1.Owner = Application.Current.MainWindow;
                MyNotificationWindow1.ShowDialog();
            }
            else
            {
                NotificationWindow MyNotificationWindow1 = new NotificationWindow("NotificationWindowSaveFactoryNotSuccessful",
                    true, false, false,
                    Brushes.Tomato);
                MyNotificationWindow1.Owner = Application.Current.MainWindow;
                MyNotificationWindow1.ShowDialog();
            }
        }

        /// <summary>
        /// Writes a parameter value without any notification. The only dialog is the possible
        /// switch question from SwitchToVirtual.
        /// </summary>
        public static ReturnCode WriteParam(String strLocation, Link oLinkIn, Object oValue)
        {
            // Cancel from the switch question is returned to the caller so it can tell a refusal
            // apart from a write failure.
            ReturnCode oRC = SwitchToVirtual(strLocation);
            if (oRC == ReturnCode.Cancel)
            {
                return oRC;
            }

            // Any non-Cancel code from SwitchToVirtual is overwritten by the write result.
            oRC = App.MyModelAccess.WriteParam(strLocation, oLinkIn, oValue);
            return oRC;
        }

        /// <summary>
        /// Checks whether a transfer from source to destination is allowed. A differing parameter
        /// password becomes a Yes/No question rather than a failure.
        /// </summary>
        public static ReturnCode CheckTransmitTo(String strLocationSource, Link oLinkSource, String strLocationDestination, Link oLinkDestination)
        {
            // Ok shows a success notice and returns Ok. Other failures show the failure notice and
            // return the model's code.
            ReturnCode oRC = App.MyModelAccess.CheckTransmitTo(strLocationSource, oLinkSource, strLocationDestination, oLinkDestination);
            if (oRC == ReturnCode.Ok)
            {
                NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowCheckTransmitToSuccessful",
                    false, false, true,
                    Brushes.LimeGreen);
                MyNotificationWindow.Owner = Application.Current.MainWindow;
                MyNotificationWindow.ShowDialog();
            }
            else if (oRC == ReturnCode.TransmitParamPWDifferent)
            {
                // For TransmitParamPWDifferent the answer replaces the model code. Yes returns Ok
                // and anything else returns Cancel, so callers can go on as with a normal Ok.
                bool? result = null;

                NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowCheckTransmitParamPWDifferent",
                    true, true, false,
                    Brushes.Gold);
                MyNotificationWindow.Owner = Application.Current.MainWindow;
                result = MyNotificationWindow.ShowDialog();

                //If user clicked 'Yes'
                if (result == true)
                    return ReturnCode.Ok;
                else
                    return ReturnCode.Cancel;
            }
            else
            {
                // Failure codes other than the password mismatch fall through to here and are
                // returned unchanged after the notice.
                NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowCheckTransmitToNotSuccessful",
                    true, false, false,
                    Brushes.Tomato);
                MyNotificationWindow.Owner = Application.Current.MainWindow;
                MyNotificationWindow.ShowDialog();
            }
            return oRC;
        }

        /// <summary>
        /// Transfers type data to the destination after the destination location has passed the
        /// switch check. Unlike TransmitTo, it returns the transfer result itself.
        /// </summary>
        public static ReturnCode TransmitTypeFileTo(String strLocationSource, Link oLinkSource, String strLocationDestination, Link oLinkDestination)
        {
            {
                // The inner block limits this oRC to the switch check. The transfer result is held
                // in a separately named variable.
                ReturnCode oRC = SwitchToVirtual(strLocationDestination);
                if (oRC == ReturnCode.Cancel)
                {
                    return oRC;
                }
            }

            // Ok gives the success notice. Any other code gives the failure notice and is returned
            // as is.
            ReturnCode oRCrc = App.MyModelAccess.TransmitTypeFileTo(strLocationSource, oLinkSource, strLocationDestination, oLinkDestination);
            if (oRCrc == ReturnCode.Ok)
            {
                NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowTransmitTypeToSuccessful",
                    false, false, true,
                    Brushes.LimeGreen);
                MyNotificationWindow.Owner = Application.Current.MainWindow;
                MyNotificationWindow.ShowDialog();
            }
            else
            {
                NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowTransmitTypeToNotSuccessful",
                    true, false, false,
                    Brushes.Tomato);
                MyNotificationWindow.Owner = Application.Current.MainWindow;
                MyNotificationWindow.ShowDialog();
            }
            return oRCrc;
        }

        /// <summary>
        /// Transfers to the destination through TransmitTo_TryAllSD, which returns a list of errors
        /// instead of a single code. An empty list means success.
        /// </summary>
        public static ReturnCode TransmitTo(String strLocationSource, Link oLinkSource, String strLocationDestination, Link oLinkDestination)
        {
            // The switch check runs against the destination location, because that is where data
            // is written.
            ReturnCode oRC = SwitchToVirtual(strLocationDestination);
            if (oRC == ReturnCode.Cancel)
            {
                return oRC;
            }

            // Each TransmitToError carries its own code, resource name and instance name. These
            // are used below to build one message line per failing item.
            System.Collections.Generic.List<TransmitToError> lstTransmitToError = App.MyModelAccess.TransmitTo_TryAllSD(strLocationSource, oLinkSource, strLocationDestination, oLinkDestination);
            // The empty-list case is handled first. The later branch can then read element 0
            // without an index error.
            if (lstTransmitToError.Count == 0)
            {
                NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowTransmitToSuccessful",
                    false, false, true,
                    Brushes.LimeGreen);
                MyNotificationWindow.Owner = Application.Current.MainWindow;
                MyNotificationWindow.ShowDialog();
            }
            else if ((lstTransmitToError.Count > 1) 
                || (lstTransmitToError[0].oRC == ReturnCode.TransmitAdressedParamNotAvailable)
                )
            {
                // Used when several items failed, or when the single failure is
                // TransmitAdressedParamNotAvailable. A single failure of any other kind uses the
                // generic notice instead.
                int iCounter = 0;
                // One slot for the header key plus one per error. For example, 2 errors give 3
                // keys: the header at index 0 and the errors at 1 and 2.
                String[] strResourceKey = new String[1 + lstTransmitToError.Count];
                strResourceKey[iCounter++] = "NotificationWindowTransmitToHWDifferent";
                foreach (TransmitToError oTransmitToError in lstTransmitToError)
                {
                    // Each key joins the resource name, "_InstanceName_" and the instance name, so
                    // the NotificationWindow key array can name the affected instance.
                    strResourceKey[iCounter++] = oTransmitToError.strResourceName + "_InstanceName_" + oTransmitToError.strInstanceName;
                }
                NotificationWindow MyNotificationWindow = new NotificationWindow(strResourceKey, true, false, false, Brushes.Tomato);
                MyNotificationWindow.Owner = Application.Current.MainWindow;
                MyNotificationWindow.ShowDialog();
            }
            else
            {
                // Exactly one error whose code is not TransmitAdressedParamNotAvailable: only the
                // generic failure notice is shown, and the per-item detail is not used.
                NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowTransmitToNotSuccessful",
                    true, false, false,
                    Brushes.Tomato);
                MyNotificationWindow.Owner = Application.Current.MainWindow;
                MyNotificationWindow.ShowDialog();
            }
            return oRC;
        }

        /// <summary>
        /// Pure pass-through with no dialog. The model keeps whatever was copied for the later
        /// PasteItemTo and PasteCalItemTo calls.
        /// </summary>
        public static ReturnCode CopyItem(String strLocationSource, Link oLinkSource)
        {
            return App.MyModelAccess.CopyItem(strLocationSource, oLinkSource);
        }

        /// <summary>
        /// Pastes the copied item to the destination, with the same error-list handling as
        /// TransmitTo. It passes false as the last argument, where PasteCalItemTo passes true.
        /// </summary>
        public static ReturnCode PasteItemTo(String strLocationDestination, Link oLinkDestination)
        {
            ReturnCode oRC = SwitchToVirtual(strLocationDestination);
            if (oRC == ReturnCode.Cancel)
            {
                return oRC;
            }

            // An empty list means success. The branches below rely on that to read element 0
            // safely.
            System.Collections.Generic.List<TransmitToError> lstTransmitToError = App.MyModelAccess.PasteItemTo_TryAllSD(strLocationDestination, oLinkDestination, false);
            if (lstTransmitToError.Count == 0)
            {
                NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowPasteItemToSuccessful",
                    false, false, true,
                    Brushes.LimeGreen);
                MyNotificationWindow.Owner = Application.Current.MainWindow;
                MyNotificationWindow.ShowDialog();
            }
            else if ((lstTransmitToError.Count > 1) 
                || (lstTransmitToError[0].oRC == ReturnCode.TransmitAdressedParamNotAvailable)
                )
            {
                // Builds one header key plus one key per failing item, as in TransmitTo, but with
                // the paste header.
                int iCounter = 0;
                String[] strResourceKey = new String[1 + lstTransmitToError.Count];
                strResourceKey[iCounter++] = "NotificationWindowPasteItemToHWDifferent";
                foreach (TransmitToError oTransmitToError in lstTransmitToError)
                {
                    strResourceKey[iCounter++] = oTransmitToError.strResourceName + "_InstanceName_" + oTransmitToError.strInstanceName;
                }
                NotificationWindow MyNotificationWindow = new NotificationWindow(strResourceKey, true, false, false, Brushes.Tomato);
                MyNotificationWindow.Owner = Application.Current.MainWindow;
                MyNotificationWindow.ShowDialog();
            }
            else
            {
                NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowPasteItemToNotSuccessful",
                    true, false, false,
                    Brushes.Tomato);
                MyNotificationWindow.Owner = Application.Current.MainWindow;
                MyNotificationWindow.ShowDialog();
            }
            return oRC;
        }

        /// <summary>
        /// Identical to PasteItemTo except for the true argument to PasteItemTo_TryAllSD and the
        /// PasteCalItemTo resource keys.
        /// </summary>
        public static ReturnCode PasteCalItemTo(String strLocationDestination, Link oLinkDestination)
        {
            ReturnCode oRC = SwitchToVirtual(strLocationDestination);
            if (oRC == ReturnCode.Cancel)
            {
                return oRC;
            }

            // The true argument is the only difference in the model call between this method and
            // PasteItemTo.
            System.Collections.Generic.List<TransmitToError> lstTransmitToError = App.MyModelAccess.PasteItemTo_TryAllSD(strLocationDestination, oLinkDestination, true);
            if (lstTransmitToError.Count == 0)
            {
                NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowPasteCalItemToSuccessful",
                    false, false, true,
                    Brushes.LimeGreen);
                MyNotificationWindow.Owner = Application.Current.MainWindow;
                MyNotificationWindow.ShowDialog();
            }
            else if ((lstTransmitToError.Count > 1) 
                || (lstTransmitToError[0].oRC == ReturnCode.TransmitAdressedParamNotAvailable)
                )
            {
                int iCounter = 0;
                String[] strResourceKey = new String[1 + lstTransmitToError.Count];
                strResourceKey[iCounter++] = "NotificationWindowPasteCalItemToHWDifferent";
                foreach (TransmitToError oTransmitToError in lstTransmitToError)
                {
                    strResourceKey[iCounter++] = oTransmitToError.strResourceName + "_InstanceName_" + oTransmitToError.strInstanceName;
                }
                NotificationWindow MyNotificationWindow = new NotificationWindow(strResourceKey, true, false, false, Brushes.Tomato);
                MyNotificationWindow.Owner = Application.Current.MainWindow;
                MyNotificationWindow.ShowDialog();
            }
            else
            {
                NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowPasteCalItemToNotSuccessful",
                    true, false, false,
                    Brushes.Tomato);
                MyNotificationWindow.Owner = Application.Current.MainWindow;
                MyNotificationWindow.ShowDialog();
            }
            return oRC;
        }

        /// <summary>
        /// Checks a paste without success or failure notices. Only a password mismatch may prompt,
        /// and only when bShowPWDifferent is true.
        /// </summary>
        public static ReturnCode CheckPasteItemTo(String strLocationDestination, Link oLinkDestination, bool bShowPWDifferent = false)
        {
            ReturnCode oRC = App.MyModelAccess.CheckPasteItemTo(strLocationDestination, oLinkDestination);
            if (oRC == ReturnCode.Ok)
            {
                return oRC;
            }
            else if (oRC == ReturnCode.TransmitParamPWDifferent)
            {
                // With the flag set, the user decides: Yes returns Ok, anything else returns
                // Cancel.
                if (bShowPWDifferent)
                {
                    bool? result = null;

                    NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowCheckPasteItemToParamPWDifferent",
                        true, true, false,
                        Brushes.Gold);
                    MyNotificationWindow.Owner = Application.Current.MainWindow;
                    result = MyNotificationWindow.ShowDialog();

                    //If user clicked 'Yes'
                    if (result == true)
                        return ReturnCode.Ok;
                    else
                        return ReturnCode.Cancel;
                }
                else
                {
                    // With the flag left at its default false, a password mismatch is treated as
                    // Ok and no question is asked.
                    return ReturnCode.Ok;
                }
            }
            else
            {
                // Other failure codes are returned without any dialog, so the caller must report
                // them.
                return oRC;
            }
        }

        #region 3-point-controller
        /// <summary>
        /// Void wrapper: the model's result picks the success or failure notice and is not
        /// returned.
        /// </summary>
        public static void RegulatorOn(String strLocation, Link oLink)
        {
            if (App.MyModelAccess.RegulatorOn(strLocation, oLink) == ReturnCode.Ok)
            {
                NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowRegulatorOnSuccessful",
                    false, false, true,
                    Brushes.LimeGreen);
                MyNotificationWindow.Owner = Application.Current.MainWindow;
                MyNotificationWindow.ShowDialog();
            }
            else
            {
                NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowRegulatorOnNotSuccessful",
                    true, false, false,
                    Brushes.Tomato);
                MyNotificationWindow.Owner = Application.Current.MainWindow;
                MyNotificationWindow.ShowDialog();
            }
        }
        /// <summary>
        /// Mirror of RegulatorOn with the off resource keys. The result is shown, not returned.
        /// </summary>
        public static void RegulatorOff(String strLocation, Link oLink)
        {
            if (App.MyModelAccess.RegulatorOff(strLocation, oLink) == ReturnCode.Ok)
            {
                NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowRegulatorOffSuccessful",
                    false, false, true,
                    Brushes.LimeGreen);
                MyNotificationWindow.Owner = Application.Current.MainWindow;
                MyNotificationWindow.ShowDialog();
            }
            else
            {
                NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowRegulatorOffNotSuccessful",
                    true, false, false,
                    Brushes.Tomato);
                MyNotificationWindow.Owner = Application.Current.MainWindow;
                MyNotificationWindow.ShowDialog();
            }
        }
        #endregion

        #region password
        /// <summary>
        /// The company code defaults to "quavira" and becomes "ca" only when AssemblyCompanyImage
        /// equals "CA". The current language table is checked first. The default table is consulted
        /// only if the key is absent there, not if it holds another value.
        /// </summary>
        public static bool CheckPassword(String strPassword)
        {
            String strCompanyCode = "quavira";
            if (App.MyLanguageHandler.LanguageStrings.ContainsKey("AssemblyCompanyImage"))
            {
                if (App.MyLanguageHandler.LanguageStrings["AssemblyCompanyImage"].Equals("CA"))
                    strCompanyCode = "ca";
            }
            else if (App.MyLanguageHandler.DefaultLanguageStrings.ContainsKey("AssemblyCompanyImage"))
            {
                if (App.MyLanguageHandler.DefaultLanguageStrings["AssemblyCompanyImage"].Equals("CA"))
                    strCompanyCode = "ca";
            }
                
            // The password and the selected code go to the two-argument SetPassword. Its bool
            // result decides the notice and the return value.
            if (App.MyModelAccess.SetPassword(strPassword, strCompanyCode))
            {
                NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowPasswordCorrect",
                    false, false, true,
                    Brushes.LimeGreen);
                MyNotificationWindow.Owner = Application.Current.MainWindow;
                MyNotificationWindow.ShowDialog();
                // The event fires before returning, so subscribers can refresh. It is raised here
                // and after a wrong password alike.
                InformPasswordChanged();
                return true;
            }
            else
            {
                NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowPasswordWrong",
                    true, false, false,
                    Brushes.Tomato);
                MyNotificationWindow.Owner = Application.Current.MainWindow;
                MyNotificationWindow.ShowDialog();
                // Raised on failure too, because a failed attempt may still change the model's
                // password state.
                InformPasswordChanged();
                return false;
            }
        }

        /// <summary>
        /// Clears the password through the one-argument SetPassword with no notification.
        /// PasswordChanged is raised whatever the outcome.
        /// </summary>
        public static bool DeactivatePassword()
        {
            if (App.MyModelAccess.SetPassword(""))
            {
                InformPasswordChanged();
                return true;
            }
            else
            {
                InformPasswordChanged();
                return false;
            }
        }

        /// <summary>
        /// Central place that raises PasswordChanged, so no handler exception can reach the
        /// password methods.
        /// </summary>
        private static void InformPasswordChanged()
        {
            // With no subscribers the event is null, and Invoke would throw without this check.
            if (PasswordChanged != null)
            {
                try
                {
                    // Invoke runs the handlers one after another. If one throws, the ones after it
                    // do not run, and the exception is logged.
                    PasswordChanged.Invoke(null, null);
                }
                catch (System.Exception ex)
                {
                    Helper.ConsoleWriteLine("Exception Param.SentEventValueChanged: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Pass-through with no dialog. It reads the state that CheckPassword and
        /// DeactivatePassword change.
        /// </summary>
        public static bool IsPasswordActive()
        {
            return App.MyModelAccess.IsPasswordActive();
        }
        #endregion

        /// <summary>
        /// Gate used before every write to a location. Only TransmitVirtualOffline from the check
        /// leads to a question; every other check result is returned unchanged without a dialog.
        /// </summary>
        public static ReturnCode SwitchToVirtual(String strLocation)
        {
            // Asks the model whether a switch is needed. Callers only stop on Cancel, so Ok and
            // other codes both let them go on.
            ReturnCode oRC = App.MyModelAccess.CanSwitchToVirtual(strLocation);
            // Only this code triggers the question. The model performs no switch unless the user
            // agrees.
            if (oRC == ReturnCode.TransmitVirtualOffline)
            {
                bool? result = null;

                NotificationWindow MyNotificationWindow = new NotificationWindow("NotificationWindowSwitchToVirtualSure",
                    true, true, false,
                    Brushes.Gold);
                MyNotificationWindow.Owner = Application.Current.MainWindow;
                result = MyNotificationWindow.ShowDialog();

                //If user clicked 'Yes'
                if (result == true)
                {
                    // After Yes, the method returns the switch result itself, which may be a
                    // failure code other than Cancel.
                    oRC = App.MyModelAccess.SwitchToVirtual(strLocation);
                }
                else
                {
                    // Any answer other than an explicit true, including null, becomes Cancel.
                    // Callers then stop before writing.
                    return ReturnCode.Cancel;
                }
            }
            // Reached either with the original check result or with the result of an approved
            // switch.
            return oRC;
        }
    }
}
