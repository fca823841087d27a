/*
 * Lists the first sub-device of each location that has a device in a data grid, and lets the user
 * read, edit, write and save one parameter of the selected sub-device, addressed by the link text
 * the user types. The grid is filled from the model's location list. It is refilled on the UI
 * thread whenever the model reports a disconnect, port or sub-device change, and the previous
 * selection is then restored. Selecting a row, editing the link text or pressing Receive looks up
 * the parameter and shows its value, colouring the link text green when found and red when not. A
 * flag set by edits to the value box stops a reselection from overwriting a value the user has
 * typed but not yet sent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Data;
using WelriRix.Language;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using WelriRix.Util;
using GartarioWCFLibrary.Model;

namespace WelriRix
{
    public partial class ManualParameterQueryWindow : Window
    {
        /// <summary>
        /// Backing table for the grid: one row per listed sub-device. The SubDevice object is
        /// stored in the fourth column, and other methods read it by position as ItemArray[3], so
        /// the order of the Columns.Add calls must be kept.
        /// </summary>
        private DataTable SubDeviceDataTable;

        /// <summary>
        /// Sub-device of the selected row, or null when nothing is selected. Every lookup, write
        /// and save goes through it.
        /// </summary>
        private SubDevice CurrentSelectedSubDevice;

        /// <summary>
        /// Parameter last resolved from the link text for the selected sub-device. It is null when
        /// that lookup found nothing, and Send does nothing while it is null.
        /// </summary>
        private Param CurrentParam = null;
        /// <summary>
        /// True once the value box has changed while a sub-device and parameter were current. Each
        /// path that fills the box from the model resets it after the fill, because the fill itself
        /// raises TextChanged and sets it.
        /// </summary>
        private bool m_bParamChanged = false;

        public ManualParameterQueryWindow()
        {
            InitializeComponent();

            SubDeviceDataTable = new DataTable();
            SubDeviceDataTable.Columns.Add("Name", typeof(string));
            SubDeviceDataTable.Columns.Add("Source", typeof(string));
            SubDeviceDataTable.Columns.Add("CustomerName", typeof(string));
            SubDeviceDataTable.Columns.Add("SubDevice", typeof(SubDevice));

            // Grid columns bind to table columns by name, so their display order (customer name,
            // source, name) can differ from the table's column order.
            DataGridTextColumn CustomerNameColumn = new DataGridTextColumn();

            Label CustomerNameLabel = new Label();
            CustomerNameLabel.SetBinding(ContentProperty, LanguageHelper.GetTranslatorBinding("ComparisonSelectionWindowCustomerNameLabel"));
            CustomerNameColumn.Header = CustomerNameLabel;
            CustomerNameColumn.IsReadOnly = true;
            CustomerNameColumn.MinWidth = 20;
            CustomerNameColumn.Binding = new Binding("CustomerName");

            ManualParameterQueryDataGrid.Columns.Add(CustomerNameColumn);

            DataGridTextColumn SourceColumn = new DataGridTextColumn();

            Label SourceNameLabel = new Label();
            SourceNameLabel.SetBinding(ContentProperty, LanguageHelper.GetTranslatorBinding("ComparisonSelectionWindowSourceLabel"));
            SourceColumn.Header = SourceNameLabel;
            SourceColumn.IsReadOnly = true;
            SourceColumn.MinWidth = 20;
            SourceColumn.Binding = new Binding("Source");

            ManualParameterQueryDataGrid.Columns.Add(SourceColumn);

            DataGridTextColumn NameColumn = new DataGridTextColumn();

            Label NameLabel = new Label();
            NameLabel.SetBinding(ContentProperty, LanguageHelper.GetTranslatorBinding("ComparisonSelectionWindowNameLabel"));
            NameColumn.Header = NameLabel;
            NameColumn.IsReadOnly = true;
            NameColumn.MinWidth = 20;
            NameColumn.Binding = new Binding("Name");

            ManualParameterQueryDataGrid.Columns.Add(NameColumn);

            DataGridTextColumn SubDeviceColumn = new DataGridTextColumn();
            SubDeviceColumn.IsReadOnly = true;
            // The SubDevice column stays in the grid but hidden, so each row keeps its object
            // without the user seeing it.
            SubDeviceColumn.Visibility = Visibility.Hidden;
            SubDeviceColumn.MinWidth = 20;
            SubDeviceColumn.Binding = new Binding("SubDevice");

            ManualParameterQueryDataGrid.Columns.Add(SubDeviceColumn);

            // The model access is application-wide, so this subscription is removed again in the
            // Closing handler; otherwise model events would keep refilling a closed window.
            App.MyModelAccess.ModelChanged += ModelAccess_ModelChanged;
            Closing += ManualParameterQueryWindow_Closing;

            // Runs before ItemsSource is set, so the grid has no items yet and the
            // selection-restore loop inside does nothing on this first fill.
            UpdateSubDeviceList();

            ManualParameterQueryDataGrid.ItemsSource = SubDeviceDataTable.DefaultView;
            ManualParameterQueryDataGrid.SelectionChanged += ManualParameterQueryDataGrid_SelectionChanged;

            // Text handlers are attached last, so setting up the window does not trigger parameter
            // lookups.
            ManualParameterQueryLinkTextBox.TextChanged += ManualParameterQueryLinkTextBox_TextChanged;
            ManualParameterQueryValueTextBox.TextChanged += ManualParameterQueryValueTextBox_TextChanged;
        }

        private void ManualParameterQueryWindow_Closing(object sender, CancelEventArgs e)
        {
            App.MyModelAccess.ModelChanged -= ModelAccess_ModelChanged;
            Closing -= ManualParameterQueryWindow_Closing;
        }

        private void ModelAccess_ModelChanged(object sender, EventArgs myEventArgs)
        {
            // Only MyEventArgs carries the strInfo text that decides whether the list must be
            // rebuilt.
            GartarioWCFLibrary.ExternalController.ModelAccess.MyEventArgs e = myEventArgs as GartarioWCFLibrary.ExternalController.ModelAccess.MyEventArgs;

            if (e.strInfo == "Disconnect from Server" ||
                    e.strInfo == "Port added" ||
                    e.strInfo == "Port removed" ||
                    e.strInfo == "SubDevice refreshed" ||
                    e.strInfo == "SubDevice Clear Flags changed")
            {
                // The event may be raised off the UI thread. A short-lived thread hands the
                // rebuild to the Dispatcher and blocks until it has run, so the grid and table are
                // only touched on the UI thread and the event raiser does not wait.
                new Thread(() => { Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(UpdateSubDeviceList)); })
                { Name = "WPFClient: ManualParameterQueryWindow - Update SubDevice List" }.Start();
            }
        }

        private void UpdateSubDeviceList()
        {
            // Saved before Clear, because emptying the table can clear the grid's selection, and
            // SelectionChanged then sets CurrentSelectedSubDevice to null.
            SubDevice oSelectedSubDevice = CurrentSelectedSubDevice;

            SubDeviceDataTable.Clear();

            foreach (GartarioWCFLibrary.Model.Location oLocation in App.MyModelAccess.GetLocationList().listLocation)
            {
                if (oLocation.oDevice != null)
                {
                    SubDevice oSubDevice = oLocation.oDevice.oFirstSubDevice;

                    if (oSubDevice != null)
                    {
                        DataRow row = SubDeviceDataTable.NewRow();

                        row["CustomerName"] = GetDeviceCustomName(oLocation.oDevice);

                        if (App.MyModelAccess.GetLocationList().GetLocation(oSubDevice.strLocation).bIsFile)
                        {
                            row["Source"] = oSubDevice.strLocation.Substring(oSubDevice.strLocation.LastIndexOf("\\") + 1);
                        }
                        else
                        {
                            row["Source"] = oSubDevice.strLocation;
                        }

                        row["Name"] = GetDeviceUnitName(oLocation.oDevice);

                        row["SubDevice"] = oSubDevice;

                        SubDeviceDataTable.Rows.Add(row);
                    }
                }
            }

            // Restores the previous selection by finding the row whose stored SubDevice equals the
            // saved one. Setting SelectedItem raises SelectionChanged again, which reloads the
            // parameter for that row.
            if (oSelectedSubDevice != null)
            {
                for (int i = 0; i < ManualParameterQueryDataGrid.Items.Count; i++)
                {
                    if ((SubDevice)((DataRowView)ManualParameterQueryDataGrid.Items[i]).Row.ItemArray[3] == oSelectedSubDevice)
                    {
                        ManualParameterQueryDataGrid.SelectedItem = ManualParameterQueryDataGrid.Items[i];
                        CurrentSelectedSubDevice = oSelectedSubDevice;
                    }
                }
            }
        }

        private void ManualParameterQueryDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ManualParameterQueryDataGrid.SelectedItem != null)
            {
                // Only DataRowView items carry the sub-device in column 3; any other item type is
                // left without action.
                if (ManualParameterQueryDataGrid.SelectedItem.GetType() == typeof(DataRowView))
                {
                    DataRow row = ((DataRowView)ManualParameterQueryDataGrid.SelectedItem).Row;

                    CurrentSelectedSubDevice = (SubDevice)row.ItemArray[3];

                    ManualParameterQueryReceiveButton.IsEnabled = true;
                    ManualParameterQuerySendButton.IsEnabled = true;
                    ManualParameterQuerySaveButton.IsEnabled = true;
                    ManualParameterQueryLinkTextBox.IsEnabled = true;
                    ManualParameterQueryValueTextBox.IsEnabled = true;

                    try
                    {
                        Param oOldParam = CurrentParam;
                        // The previous parameter is kept so the check below can tell a reselection
                        // of the same parameter from a change to a different one.
                        if ((CurrentParam = App.MyModelAccess.GetParam(CurrentSelectedSubDevice.strLocation, new Link(CurrentSelectedSubDevice.oLink, ManualParameterQueryLinkTextBox.Text))) != null)
                        {
                            // The displayed value is overwritten only for a different parameter or
                            // when the user has not edited the value box. This keeps typed but
                            // unsent input when the list refreshes and reselects the same row.
                            if ((CurrentParam != oOldParam) || !m_bParamChanged)
                            {
                                ManualParameterQueryValueTextBox.Text = App.MyModelAccess.GetParam(CurrentSelectedSubDevice.strLocation, new Link(CurrentSelectedSubDevice.oLink, ManualParameterQueryLinkTextBox.Text)).ValueToStringConverter(false);

                                ManualParameterQueryLinkTextBox.Foreground = Brushes.Green;
                                // Must come after the Text assignment above, because that
                                // assignment raises the value box's TextChanged, which sets the
                                // flag to true.
                                m_bParamChanged = false;
                            }
                        }
                        else
                        {
                            // A link that resolves to no parameter is marked red and its value
                            // cleared. CurrentParam is now null, so Send is a no-op.
                            ManualParameterQueryLinkTextBox.Foreground = Brushes.Red;
                            ManualParameterQueryValueTextBox.Text = "";
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("WPFClient: ManualParameterQueryWindow SelectionChanged-Receive Exception " + ex.ToString());
                        ManualParameterQueryValueTextBox.Text = "";
                        ManualParameterQueryLinkTextBox.Foreground = Brushes.Red;
                    }
                }
            }
            else
            {
                CurrentSelectedSubDevice = null;

                ManualParameterQueryReceiveButton.IsEnabled = false;
                ManualParameterQuerySendButton.IsEnabled = false;
                ManualParameterQuerySaveButton.IsEnabled = false;
                ManualParameterQueryLinkTextBox.IsEnabled = false;
                ManualParameterQueryValueTextBox.IsEnabled = false;
            }
        }

        private void ManualParameterQueryReceiveButton_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentSelectedSubDevice != null)
            {
                try
                {
                    // Rereads the parameter for the current link text and replaces the value box
                    // unconditionally, discarding any unsent edit.
                    if ((CurrentParam = App.MyModelAccess.GetParam(CurrentSelectedSubDevice.strLocation, new Link(CurrentSelectedSubDevice.oLink, ManualParameterQueryLinkTextBox.Text))) != null)
                    {
                        ManualParameterQueryValueTextBox.Text = App.MyModelAccess.GetParam(CurrentSelectedSubDevice.strLocation, new Link(CurrentSelectedSubDevice.oLink, ManualParameterQueryLinkTextBox.Text)).ValueToStringConverter(false);

                        ManualParameterQueryLinkTextBox.Foreground = Brushes.Green;
                    }
                    else
                    {
                        ManualParameterQueryLinkTextBox.Foreground = Brushes.Red;
                        ManualParameterQueryValueTextBox.Text = "";
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("WPFClient: ManualParameterQueryWindow Receive Exception " + ex.ToString());
                    ManualParameterQueryValueTextBox.Text = "";
                    ManualParameterQueryLinkTextBox.Foreground = Brushes.Red;
                }
            }
            else
            {
                ManualParameterQueryLinkTextBox.Foreground = Brushes.Red;
                ManualParameterQueryValueTextBox.Text = "";
            }
            // Reset last, after the value box assignments above have set the flag through
            // TextChanged.
            m_bParamChanged = false;
        }

        private void ManualParameterQueryLinkTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (CurrentSelectedSubDevice != null)
            {
                try
                {
                    // Runs on every keystroke in the link box, so the lookup and the green or red
                    // colouring follow the text as it is typed.
                    if ((CurrentParam = App.MyModelAccess.GetParam(CurrentSelectedSubDevice.strLocation, new Link(CurrentSelectedSubDevice.oLink, ManualParameterQueryLinkTextBox.Text))) != null)
                    {
                        ManualParameterQueryValueTextBox.Text = App.MyModelAccess.GetParam(CurrentSelectedSubDevice.strLocation, new Link(CurrentSelectedSubDevice.oLink, ManualParameterQueryLinkTextBox.Text)).ValueToStringConverter(false);

                        ManualParameterQueryLinkTextBox.Foreground = Brushes.Green;
                    }
                    else
                    {
                        ManualParameterQueryLinkTextBox.Foreground = Brushes.Red;
                        ManualParameterQueryValueTextBox.Text = "";
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("WPFClient: ManualParameterQueryWindow TextChanged-Receive Exception " + ex.ToString());
                    ManualParameterQueryLinkTextBox.Foreground = Brushes.Red;
                    ManualParameterQueryValueTextBox.Text = "";
                }
            }
            else
            {
                ManualParameterQueryLinkTextBox.Foreground = Brushes.Red;
                ManualParameterQueryValueTextBox.Text = "";
            }
            // As in Receive, this clears the flag that filling the value box has just set, so a
            // freshly loaded value does not count as an edit.
            m_bParamChanged = false;
        }

        private void ManualParameterQueryValueTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A change counts as a user edit only while there is a parameter to write it to;
            // otherwise the flag is cleared.
            if ((CurrentSelectedSubDevice != null) && (CurrentParam != null))
            {
                m_bParamChanged = true;
            }
            else
            {
                m_bParamChanged = false;
            }
        }

        private void ManualParameterQuerySendButton_Click(object sender, RoutedEventArgs e)
        {
            if ((CurrentSelectedSubDevice != null) && (CurrentParam != null))
            {
                // The write runs through the Dispatcher on the UI thread, so WriteParamToModel can
                // read the value box and open dialogs. The click handler returns before the write
                // runs.
                new Thread(() => { this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(WriteParamToModel)); }) { Name = "WPFClientWriteParamThread: ManualParameterQuery" }.Start();
            }
            m_bParamChanged = false;
        }

        private void WriteParamToModel()
        {
            ReturnCode eErrorCode;

            try
            {
                // Converting the typed text uses CurrentParam's own converter. A conversion or
                // write exception is turned into ReturnCode.ExceptionError, so it reaches the
                // error notification below.
                eErrorCode = ModelAccessWrapper.WriteParam(CurrentSelectedSubDevice.strLocation, CurrentParam.oLink, CurrentParam.StringToValueConverter(ManualParameterQueryValueTextBox.Text, false));
            }
            catch
            {
                eErrorCode = ReturnCode.ExceptionError;
            };

            // Success shows a green modal notice owned by the main window. Any other code except
            // UnitNotAccessibleError and LinkNotWritableError shows a red notice and logs a
            // message; those two codes show nothing from this method.
            if (eErrorCode == ReturnCode.NoError)
            {
                new NotificationWindow("NotificationWindowParameterSuccessfullySent", false, false, true, Brushes.LimeGreen) { Owner = Application.Current.MainWindow }.ShowDialog();
            }
            else if ((eErrorCode != ReturnCode.UnitNotAccessibleError) && (eErrorCode != ReturnCode.LinkNotWritableError))
            {
                new NotificationWindow("NotificationWindowParameterNotWritten", true, false, false, Brushes.Tomato) { Owner = Application.Current.MainWindow }.ShowDialog();
                // Requires the application's main window to be a WelriRixMainWindow,
                // otherwise this cast throws.
                ListUtil.AddListItem(((WelriRixMainWindow)Application.Current.MainWindow).MessageListBox, LanguageHelper.GetTranslatorBinding("MessageAreaMessageParameterNotWritten"), Brushes.Red, true);
            }
        }

        private void ManualParameterQuerySaveButton_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentSelectedSubDevice != null)
            {
                // Passes the sub-device's own link, not the link typed in the text box, to the
                // save call.
                ModelAccessWrapper.Save(CurrentSelectedSubDevice.strLocation, CurrentSelectedSubDevice.oLink);
            }
            m_bParamChanged = false;
        }

        private void ManualParameterQueryExitButton_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Returns the value of parameter "x_x_0_0_11" of the device's first sub-device, or an
        /// empty string when the device, its first sub-device or that parameter is missing.
        /// </summary>
        private string GetDeviceUnitName(Device oDevice)
        {
            string strDeviceName;
            if ((oDevice != null) && (oDevice.oFirstSubDevice != null))
            {
                strDeviceName = "";
                // The lookup is repeated: once to test for null and once to read the value.
                if (App.MyModelAccess.GetParam(oDevice.strLocation,
                    new Link(oDevice.oFirstSubDevice.oLink, "x_x_0_0_11")) != null)
                {
                    strDeviceName =
                        App.MyModelAccess.GetParam(oDevice.strLocation,
                        new Link(oDevice.oFirstSubDevice.oLink, "x_x_0_0_11")).ValueToStringConverter(true);
                }

                return strDeviceName;
            }

            return "";
        }

        /// <summary>
        /// Picks the first non-empty of three names: the device's own name, then the localized
        /// firmware resource string, then "?" when there is no firmware. The device is dereferenced
        /// without a null check; the only caller passes a device it has already checked for null.
        /// </summary>
        private string GetDeviceCustomName(Device oDevice)
        {
            string strDeviceName = oDevice.GetDeviceName();

            if (strDeviceName.Equals(""))
            {
                if (oDevice.oFirmware != null)
                {
                    strDeviceName = App.MyLanguageHandler.GetLocalizedString(oDevice.oFirmware.strFirmwareResource);
                }
                else
                {
                    strDeviceName = "?";
                }
            }

            return strDeviceName;

        }
    }
}
