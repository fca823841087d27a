/*
 * Dialog that shows a device's current firmware type and offers, by name, the other firmware IDs
 * that the firmware file lists for it. The chosen name is mapped back to an ID, and the model is
 * asked to switch the device. The list is rebuilt on opening and whenever the model reports a
 * server disconnect or a port being added or removed. The ModelChanged subscription is removed
 * when the window closes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Windows.Controls;
using System.ComponentModel;
using GartarioWCFLibrary.ExternalController;
using GartarioWCFLibrary.Model;
using GartarioWCFLibrary.HelperClass;

namespace WelriRix
{
    public partial class ChangeFwIdsWindow : Window
    {
        private Device m_oDevice = null;
        /// <summary>
        /// The IDs returned for the device's current firmware, kept so the click handler can turn
        /// the chosen name back into an ID.
        /// </summary>
        private FirmwareIDs[] m_oFirmwareIDs;

        public ChangeFwIdsWindow(Device oDevice)
        {
            InitializeComponent();
            m_oDevice = oDevice;
            App.MyModelAccess.ModelChanged += ModelAccess_ModelChanged;
            this.Closing += ChangeFwIdsWindow_Closing;
            UpdateWindow();
        }

        private void ChangeFwIdsWindow_Closing(object sender, CancelEventArgs e)
        {
            // unregister event handlers on window closing
            App.MyModelAccess.ModelChanged -= ModelAccess_ModelChanged;
            this.Closing -= ChangeFwIdsWindow_Closing;
        }

        private void ModelAccess_ModelChanged(object Sender, EventArgs myEventArgs)
        {
            ModelAccess.MyEventArgs oMyEventArgs = myEventArgs as ModelAccess.MyEventArgs;

            // Only these three notifications trigger a refresh; all others are ignored.
            if (oMyEventArgs.strInfo == "Disconnect from Server" ||
                oMyEventArgs.strInfo == "Port added" ||
                oMyEventArgs.strInfo == "Port removed")
            {
                // The helper thread blocks in Dispatcher.Invoke until UpdateWindow has run on the
                // window's own thread, which owns the controls.
                System.Threading.Thread iTempThread = new System.Threading.Thread((System.Threading.ThreadStart)(() =>
                {
                    Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                    {
                        UpdateWindow();
                    }
                   ));
                }
                ));
                iTempThread.Name = "WPFClient:ChangeFwIdsWindow - Update SubDevice List";
                iTempThread.Start();
            }
        }

        private void UpdateWindow()
        {
            // Aktuellen Geraetetyp anzeigen
            FirmwareIDs iFirmwareID = (FirmwareIDs)m_oDevice.oFirmware.unFirmwareID;
            m_oFirmwareIDs = App.s_oFirmwareFileVersion.GetFwIdArray(iFirmwareID);

            // Liste der moeglichen Geraetetypen anzeigen
            comboBoxNew.ItemsSource = null;
            // The ItemsSource was cleared just above, so with no ID array the combo box stays
            // empty rather than keeping a stale list.
            if (m_oFirmwareIDs == null)
            {
                return;
            }

            List<Label> iFirmwaresList = new List<Label>();
            foreach (FirmwareIDs iPossibleFirmwareID in m_oFirmwareIDs)
            {
                Label iLabel = new Label();
                // ID 0 and IDs without a known name are skipped. The current ID fills the
                // old-value label instead of the list, so only real changes are offered. Example:
                // array {A, B, 0} with current A lists only B.
                if (iPossibleFirmwareID != 0)
                {
                    string strFirmwareName = App.s_oFirmwareFileVersion.GetFirmwareName((uint)iPossibleFirmwareID);
                    if (strFirmwareName != null)
                    {
                        if (iPossibleFirmwareID == iFirmwareID)
                        {
                            FirmwareOldValue.Content = strFirmwareName;
                        }
                        else
                        {
                            iLabel.SetValue(ContentControl.ContentProperty, strFirmwareName);
                            iFirmwaresList.Add(iLabel);
                        }
                    }
                }
            }

            comboBoxNew.ItemsSource = iFirmwaresList;
        }

        private void comboBoxNew_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Once a selection has been made, this handler never disables the button again.
            ChangeFwIdsChangeButton.IsEnabled = true;
        }

        private void ChangeFwIdsChangeButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Ausgewaehlter ComboBox-Eintrag ist der neue Firmwaretyp
                string strFirmware = (string)((Label)comboBoxNew.SelectedValue).Content;
                if (strFirmware == null)
                {
                    return;
                }

                // Names are matched to find the ID, and the first ID in the array with that name
                // wins. After that match the method returns whether the change succeeded or not,
                // and the window stays open when it fails.
                foreach (FirmwareIDs iPossibleFirmwareID in m_oFirmwareIDs)
                {
                    string strFirmwareName = App.s_oFirmwareFileVersion.GetFirmwareName((uint)iPossibleFirmwareID);
                    if (strFirmwareName != null)
                    {
                        if (strFirmwareName.Equals(strFirmware) == true)
                        {
                            if (ModelAccessWrapper.ChangeFirmwareID(m_oDevice.strLocation, iPossibleFirmwareID) == ReturnCode.OK)
                            {
                                Close();
                            }
                            return;
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                // Any exception, for example a null SelectedValue when nothing is selected, is
                // logged here rather than propagated.
                Helper.ConsoleWriteLine("Exception ChangeFwIdsWindow.ChangeFwIdsChangeButton_Click: " + Ex.Message);
            }
        }

        private void ChangeFwIdsExitButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
