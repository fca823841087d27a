/*
 * Lets the user pick one source device and one or more target devices from two grids and copy
 * parameters from the source to each target, colouring each target row by result. The constructor
 * builds two parallel tables with the same rows, binds each to a grid and subscribes to model
 * changes, which rebuild both tables through UpdateDeviceList while keeping the current selection.
 * The two selection handlers keep the selected source device and the list of selected target
 * devices in fields, and enable the execute button only when both are set. The execute handler
 * reads those fields, checks and runs the transfer for each target, and must detach the target
 * selection handler while it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Data;
using System.ComponentModel;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Data;
using GartarioWCFLibrary.ExternalController;
using GartarioWCFLibrary.Model;

namespace WelriRix
{
    /// <summary>
    /// Interaktionslogik für ParameterTransferWindow.xaml
    /// </summary>
    public partial class ParameterTransferWindow : Window
    {
        /// <summary>
        /// Holds one row per device for the source grid; columns are Name, Source, CustomerName and
        /// Device in that order, so ItemArray[3] everywhere below is the Device object.
        /// </summary>
        private DataTable m_oDeviceSourceDataTable;
        /// <summary>
        /// Same columns and same rows as the source table, kept separate so each grid has its own
        /// view and selection.
        /// </summary>
        private DataTable m_oDeviceTargetDataTable;
        /// <summary>
        /// Null when no source row is selected; set by the source selection handler and restored by
        /// UpdateDeviceList.
        /// </summary>
        private Device m_oCurrentSelectedSourceDevice = null;
        /// <summary>
        /// Rebuilt from the grid's SelectedItems on every target selection change; the execute
        /// handler works on a copy of it.
        /// </summary>
        private List<Device> m_listCurrentSelectedTargetDevices = new List<Device>();
        public ParameterTransferWindow()
        {
            this.InitializeComponent();
            m_oDeviceSourceDataTable = new System.Data.DataTable();
            m_oDeviceTargetDataTable = new System.Data.DataTable();
            // The column order here fixes the ItemArray indices used by the lookups; adding a
            // column before Device would shift index 3.
            m_oDeviceSourceDataTable.Columns.Add("Name", typeof(string));
            m_oDeviceSourceDataTable.Columns.Add("Source", typeof(string));
            m_oDeviceSourceDataTable.Columns.Add("CustomerName", typeof(string));
            m_oDeviceSourceDataTable.Columns.Add("Device", typeof(Device));
            m_oDeviceTargetDataTable.Columns.Add("Name", typeof(string));
            m_oDeviceTargetDataTable.Columns.Add("Source", typeof(string));
            m_oDeviceTargetDataTable.Columns.Add("CustomerName", typeof(string));
            m_oDeviceTargetDataTable.Columns.Add("Device", typeof(Device));

            DataGridTextColumn oCustomerNameColumn = new DataGridTextColumn();
            Label oCustomerNameColumnLabel = new Label();
            // The header is a Label bound through the translator, so the column title follows the
            // current language instead of a fixed string.
            oCustomerNameColumnLabel.SetBinding(ContentProperty, WelriRix.Language.LanguageHelper.GetTranslatorBinding("ComparisonSelectionWindowCustomerNameLabel"));
            oCustomerNameColumn.Header = oCustomerNameColumnLabel;

            oCustomerNameColumn.IsReadOnly = true;
            oCustomerNameColumn.MinWidth = 20;
            oCustomerNameColumn.Binding = new Binding("CustomerName");
            // Grid columns are added in the order CustomerName, Source, Name, then the hidden
            // Device column, which differs from the table's column order.
            this.ParameterTransferSourceDataGrid.Columns.Add(oCustomerNameColumn);

            // Each grid needs its own column and header instances, because one DataGridColumn or
            // Label cannot belong to two grids.
            DataGridTextColumn oCustomerNameColumn2 = new DataGridTextColumn();
            Label oCustomerNameColumnLabel2 = new Label();
            oCustomerNameColumnLabel2.SetBinding(ContentProperty, WelriRix.Language.LanguageHelper.GetTranslatorBinding("ComparisonSelectionWindowCustomerNameLabel"));
            oCustomerNameColumn2.Header = oCustomerNameColumnLabel2;
            oCustomerNameColumn2.IsReadOnly = true;
            oCustomerNameColumn2.MinWidth = 20;
            oCustomerNameColumn2.Binding = new Binding("CustomerName");
            this.ParameterTransferTargetDataGrid.Columns.Add(oCustomerNameColumn2);

            DataGridTextColumn oSourceColumn = new DataGridTextColumn();
            Label oSourceColumnLabel = new Label();
            oSourceColumnLabel.SetBinding(ContentProperty, WelriRix.Language.LanguageHelper.GetTranslatorBinding("ComparisonSelectionWindowSourceLabel"));
            oSourceColumn.Header = oSourceColumnLabel;
            
            oSourceColumn.IsReadOnly = true;
            oSourceColumn.MinWidth = 20;
            oSourceColumn.Binding = new Binding("Source");
            this.ParameterTransferSourceDataGrid.Columns.Add(oSourceColumn);

            DataGridTextColumn oSourceColumn2 = new DataGridTextColumn();
            Label oSourceColumnLabel2 = new Label();
            oSourceColumnLabel2.SetBinding(ContentProperty, WelriRix.Language.LanguageHelper.GetTranslatorBinding("ComparisonSelectionWindowSourceLabel"));
            oSourceColumn2.Header = oSourceColumnLabel2;
            oSourceColumn2.IsReadOnly = true;
            oSourceColumn2.MinWidth = 20;
            oSourceColumn2.Binding = new Binding("Source");
            this.ParameterTransferTargetDataGrid.Columns.Add(oSourceColumn2);

            DataGridTextColumn oNameColumn = new DataGridTextColumn();
            Label oNameColumnLabel = new Label();
            oNameColumnLabel.SetBinding(ContentProperty, WelriRix.Language.LanguageHelper.GetTranslatorBinding("ComparisonSelectionWindowNameLabel"));
            oNameColumn.Header = oNameColumnLabel;
            oNameColumn.IsReadOnly = true;
            oNameColumn.MinWidth = 20;
            oNameColumn.Binding = new Binding("Name");
            this.ParameterTransferSourceDataGrid.Columns.Add(oNameColumn);

            DataGridTextColumn oNameColumn2 = new DataGridTextColumn();
            Label oNameColumnLabel2 = new Label();
            oNameColumnLabel2.SetBinding(ContentProperty, WelriRix.Language.LanguageHelper.GetTranslatorBinding("ComparisonSelectionWindowNameLabel"));
            oNameColumn2.Header = oNameColumnLabel2;
            oNameColumn2.IsReadOnly = true;
            oNameColumn2.MinWidth = 20;
            oNameColumn2.Binding = new Binding("Name");
            this.ParameterTransferTargetDataGrid.Columns.Add(oNameColumn2);

            DataGridTextColumn oDeviceColumn = new DataGridTextColumn();
            oDeviceColumn.IsReadOnly = true;
            // The Device column is hidden; it only carries the object so selected rows can be
            // mapped back to devices.
            oDeviceColumn.Visibility = Visibility.Hidden;
            oDeviceColumn.MinWidth = 20;
            oDeviceColumn.Binding = new Binding("Device");
            this.ParameterTransferSourceDataGrid.Columns.Add(oDeviceColumn);

            DataGridTextColumn oDeviceColumn2 = new DataGridTextColumn();
            oDeviceColumn2.IsReadOnly = true;
            oDeviceColumn2.Visibility = Visibility.Hidden;
            oDeviceColumn2.MinWidth = 20;
            oDeviceColumn2.Binding = new Binding("Device");
            this.ParameterTransferTargetDataGrid.Columns.Add(oDeviceColumn2);

            // The subscription is removed again in the Closing handler.
            App.MyModelAccess.ModelChanged += this.ModelAccess_ModelChanged;
            this.Closing += ParameterTransferWindow_Closing;

            // Fills the tables before ItemsSource is set, so the grids are still empty here and no
            // selection is restored on this first call.
            UpdateDeviceList();
            this.ParameterTransferSourceDataGrid.ItemsSource = this.m_oDeviceSourceDataTable.DefaultView;
            this.ParameterTransferTargetDataGrid.ItemsSource = this.m_oDeviceTargetDataTable.DefaultView;
            // The selection handlers are attached last, so filling and binding the tables does not
            // run them.
            this.ParameterTransferSourceDataGrid.SelectionChanged += ParameterTransferSourceDataGrid_SelectionChanged;
            this.ParameterTransferTargetDataGrid.SelectionChanged += ParameterTransferTargetDataGrid_SelectionChanged;
        }



        private void ParameterTransferWindow_Closing(object sender, CancelEventArgs e)
        {
            // Unsubscribing lets the model stop calling into this window once it closes, and stops
            // it from keeping a reference to the window.
            App.MyModelAccess.ModelChanged -= this.ModelAccess_ModelChanged;
            this.Closing -= ParameterTransferWindow_Closing;
        }

        private void ModelAccess_ModelChanged(object sender, EventArgs myEventArgs)
        {
            // The cast yields null for any other EventArgs type, and e.strInfo is then read
            // without a check.
            ModelAccess.MyEventArgs e = myEventArgs as ModelAccess.MyEventArgs;
            
            // Only these listed model events change which devices exist or how they are shown, so
            // only they trigger a rebuild.
            if(e.strInfo == "Disconnect from Server" || e.strInfo == "Port added" || e.strInfo == "Port removed" || e.strInfo == "SubDevice refreshed" || e.strInfo == "SubDevice Clear Flags changed")
            {
                // The new thread returns control to the code raising the event at once, while
                // Dispatcher.Invoke runs UpdateDeviceList on the UI thread that owns the grids and
                // tables.
                Thread tListUpdate = new Thread(() =>
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Normal,
                    new Action(UpdateDeviceList));
                });
                tListUpdate.Name = "WPFClient:ParameterTransferWindow - Update Device List";
                tListUpdate.Start();
            }            
            
        }

        private void UpdateDeviceList()
        {
            // The selection is saved before the tables are cleared, because clearing the rows can
            // raise the selection handlers, which reset the field and the list.
            Device oSelectedSourceDeviceTemp = m_oCurrentSelectedSourceDevice;
            // ToList takes a copy, since m_listCurrentSelectedTargetDevices is cleared and
            // refilled further down.
            List<Device> listSelectedTargetDevicesTemp = this.m_listCurrentSelectedTargetDevices.ToList();
            m_oDeviceSourceDataTable.Clear();
            m_oDeviceTargetDataTable.Clear();

            // Only locations whose device has a first subdevice get a row; every other location is
            // skipped in both tables, so both tables always have the same rows in the same order.
            foreach (Location oLocation in App.MyModelAccess.GetLocationList().listLocation)
            {
                if (oLocation.oDevice != null && oLocation.oDevice.oFirstSubDevice != null)
                {
                    DataRow oSourceRow = m_oDeviceSourceDataTable.NewRow();
                    DataRow oTargetRow = m_oDeviceTargetDataTable.NewRow();

                    Device oDevice = oLocation.oDevice;
                    oSourceRow["CustomerName"] = GetDeviceCustomName(oDevice);
                    if (App.MyModelAccess.GetLocationList().GetLocation(oDevice.strLocation).bIsFile)
                    {
                        oSourceRow["Source"] = oDevice.strLocation.Substring(oDevice.strLocation.LastIndexOf(@"\") + 1);
                    }
                    else
                    {
                        oSourceRow["Source"] = oDevice.strLocation;
                    }
                    oSourceRow["Name"] = GetDeviceUnitName(oDevice);
                    oSourceRow["Device"] = oDevice;

                    oTargetRow["CustomerName"] = GetDeviceCustomName(oDevice);
                    if (App.MyModelAccess.GetLocationList().GetLocation(oDevice.strLocation).bIsFile)
                    {
                        oTargetRow["Source"] = oDevice.strLocation.Substring(oDevice.strLocation.LastIndexOf(@"\") + 1);
                    }
                    else
                    {
                        oTargetRow["Source"] = oDevice.strLocation;
                    }
                    oTargetRow["Name"] = GetDeviceUnitName(oDevice);
                    oTargetRow["Device"] = oDevice;

                    // Rows are added only after all their fields are set.
                    m_oDeviceSourceDataTable.Rows.Add(oSourceRow);
                    m_oDeviceTargetDataTable.Rows.Add(oTargetRow);
                }
            }

            // Restores the source selection by finding the row whose Device matches the saved
            // object; if the device no longer has a row, nothing is selected.
            if (oSelectedSourceDeviceTemp != null)
            {
                for (int i = 0; i < this.ParameterTransferSourceDataGrid.Items.Count; i++)
                {
                    if ((Device)((DataRowView)this.ParameterTransferSourceDataGrid.Items[i]).Row.ItemArray[3] == oSelectedSourceDeviceTemp)
                    {
                        this.ParameterTransferSourceDataGrid.SelectedItem = this.ParameterTransferSourceDataGrid.Items[i];
                        // The field is set again because selecting the row raised the source
                        // handler, and after the Clear above it may have been null.
                        m_oCurrentSelectedSourceDevice = oSelectedSourceDeviceTemp;
                    }
                }
            }
            // The list is emptied before the saved targets are selected again, so it ends up
            // holding only devices that still have rows.
            m_listCurrentSelectedTargetDevices.Clear();
            if (listSelectedTargetDevicesTemp != null && listSelectedTargetDevicesTemp.Count > 0)
            {
                for (int i = 0; i < this.ParameterTransferTargetDataGrid.Items.Count; i++)
                {
                    foreach (Device selectedTargetDevice in listSelectedTargetDevicesTemp)
                    {
                        if ((Device)((DataRowView)this.ParameterTransferTargetDataGrid.Items[i]).Row.ItemArray[3] == selectedTargetDevice)
                        {
                            // Selecting an item raises the target selection handler, which
                            // rebuilds the list from SelectedItems; this check keeps a device from
                            // being added to the selection twice.
                            if(!m_listCurrentSelectedTargetDevices.Contains(selectedTargetDevice))
                            {
                                this.ParameterTransferTargetDataGrid.SelectedItems.Add(ParameterTransferTargetDataGrid.Items[i]);
                            }                            
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Choosing a new source clears the result colours from all target rows, then records the
        /// source device and updates the execute button.
        /// </summary>
        private void ParameterTransferSourceDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            for (int i = 0; i < this.ParameterTransferTargetDataGrid.Items.Count; i++)
            {
                // ContainerFromIndex returns null for rows whose visual row has not been
                // generated, such as rows scrolled out of view, so only generated rows are reset.
                DataGridRow oRow = (DataGridRow)this.ParameterTransferTargetDataGrid.ItemContainerGenerator.ContainerFromIndex(i);
                if (oRow != null)
                {
                    oRow.Background = Brushes.White;
                }
            }
            if (ParameterTransferSourceDataGrid.SelectedItem != null)
            {
                // Items that are not DataRowView rows are skipped, and in that case the field and
                // the button are left unchanged.
                if (ParameterTransferSourceDataGrid.SelectedItem.GetType() == typeof(DataRowView))
                {
                    DataRow oSelectedRow = ((DataRowView)ParameterTransferSourceDataGrid.SelectedItem).Row;

                    m_oCurrentSelectedSourceDevice = (Device)oSelectedRow.ItemArray[3];

                    // The button needs both a source and at least one selected target.
                    if (ParameterTransferTargetDataGrid.SelectedItem != null)
                    {
                        this.ParameterTransferExecuteButton.IsEnabled = true;
                    }
                    else
                    {
                        this.ParameterTransferExecuteButton.IsEnabled = false;
                    }
                }
            }
            else
            {
                // With no source selected, the device field is cleared and the button is disabled.
                m_oCurrentSelectedSourceDevice = null;
                this.ParameterTransferExecuteButton.IsEnabled = false;
            }
        }

        /// <summary>
        /// Rebuilds the target device list from the grid's current selection after resetting all
        /// generated row colours to white.
        /// </summary>
        private void ParameterTransferTargetDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The list is emptied first, so deselected devices drop out; it is filled again only
            // from SelectedItems.
            m_listCurrentSelectedTargetDevices.Clear();
            for (int i = 0; i < this.ParameterTransferTargetDataGrid.Items.Count; i++)
            {
                DataGridRow oRow = (DataGridRow)this.ParameterTransferTargetDataGrid.ItemContainerGenerator.ContainerFromIndex(i);
                if (oRow != null)
                {
                    oRow.Background = Brushes.White;
                }
            }
            // Either test is enough for the grid to have a selection; the loop then reads every
            // selected row.
            if (ParameterTransferTargetDataGrid.SelectedItem != null || ParameterTransferTargetDataGrid.SelectedItems.Count > 0)
            {
                for (int i = 0; i < ParameterTransferTargetDataGrid.SelectedItems.Count; i++)
                {
                    if (ParameterTransferTargetDataGrid.SelectedItems[i].GetType() == typeof(DataRowView))
                    {
                        DataRow oSelectedRow = ((DataRowView)ParameterTransferTargetDataGrid.SelectedItems[i]).Row;
                        m_listCurrentSelectedTargetDevices.Add((Device)oSelectedRow.ItemArray[3]);
                    }
                }
                
                // The button is enabled only if a source is also selected.
                if (ParameterTransferSourceDataGrid.SelectedItem != null)
                {
                    this.ParameterTransferExecuteButton.IsEnabled = true;
                }
                else
                {
                    this.ParameterTransferExecuteButton.IsEnabled = false;
                }
            }
            else
            {
                this.ParameterTransferExecuteButton.IsEnabled = false;
            }
        }

        private void ParameterTransferExecuteButton_Click(object sender, RoutedEventArgs e)
        {
            // Works on a copy so that selection changes during the loop cannot alter the list
            // being walked.
            List<Device> listParameterCopyTargetDeviceTemp = this.m_listCurrentSelectedTargetDevices.ToList();
            // Detached because deselecting rows below would otherwise raise the handler, which
            // clears the target list and repaints every row white, wiping the result colours.
            ParameterTransferTargetDataGrid.SelectionChanged -= ParameterTransferTargetDataGrid_SelectionChanged;
            
            // Does nothing unless a source and at least one target are set.
            if (m_oCurrentSelectedSourceDevice != null && listParameterCopyTargetDeviceTemp != null && listParameterCopyTargetDeviceTemp.Count != 0)
            {
                foreach (Device oTargetDevice in listParameterCopyTargetDeviceTemp)
                {
                    if (oTargetDevice != null && m_oCurrentSelectedSourceDevice != null)
                    {
                        try
                        {
                            // Null when the row has no generated container; the transfer still
                            // runs, only the colouring and scrolling are skipped.
                            DataGridRow oTargetDgr = GetTargetRowFromDevice(oTargetDevice);
                            if (oTargetDgr != null)
                            {
                                oTargetDgr.BringIntoView();
                            }
                            // A target that is also the source is not transferred; its row is only
                            // deselected below and keeps its current colour.
                            if (m_oCurrentSelectedSourceDevice != oTargetDevice)
                            {
                                if (oTargetDgr != null)
                                {
                                    // Gold marks the row being processed until the outcome
                                    // replaces it.
                                    oTargetDgr.Background = Brushes.Gold;
                                    oTargetDgr.IsSelected = false;
                                }
                                ReturnCode retTemp = ReturnCode.INVALID_RETURN_CODE;

                                // Checks first whether the transfer between the two
                                // first-subdevice links is possible; only ReturnCode.OK leads to
                                // the actual transfer.
                                retTemp = ModelAccessWrapper.CheckTransmitTo(m_oCurrentSelectedSourceDevice.strLocation, m_oCurrentSelectedSourceDevice.oFirstSubDevice.oLink, oTargetDevice.strLocation, oTargetDevice.oFirstSubDevice.oLink);
                                if (retTemp == ReturnCode.OK)
                                {
                                    // The wait cursor shows while TransmitTo runs on the UI
                                    // thread, and is reset right after the call returns.
                                    Mouse.SetCursor(Cursors.Wait);
                                    ModelAccessWrapper.TransmitTo(m_oCurrentSelectedSourceDevice.strLocation, new Link(), oTargetDevice.strLocation, new Link());

                                    Mouse.SetCursor(Cursors.Arrow);

                                    if (oTargetDgr != null)
                                    {
                                        // Light green marks a target whose transfer was run.
                                        oTargetDgr.Background = Brushes.LightGreen;
                                    }
                                }
                                else if (retTemp == ReturnCode.TRANSMIT_NOT_POSSIBLE)
                                {
                                    // TRANSMIT_NOT_POSSIBLE and every other return code both mark
                                    // the row coral, so the user cannot tell them apart from the
                                    // colour.
                                    if (oTargetDgr != null)
                                    {
                                        oTargetDgr.Background = Brushes.Coral;
                                    }
                                }
                                else
                                {
                                    if (oTargetDgr != null)
                                    {
                                        oTargetDgr.Background = Brushes.Coral;
                                    }
                                }
                            }
                            // Deselects the row so the finished targets are no longer highlighted
                            // by the selection.
                            if (oTargetDgr != null)
                            {
                                oTargetDgr.IsSelected = false;
                            }
                        }
                        catch (Exception oEx)
                        {
                            // An exception for one target is logged and the cursor reset, and the
                            // loop goes on with the next target.
                            Console.WriteLine("WPFClient: ParameterTransfer Execution Exception: " + oEx.Message);
                            ParameterTransferTargetDataGrid.SelectionChanged += ParameterTransferTargetDataGrid_SelectionChanged;
                            Mouse.SetCursor(Cursors.Arrow);
                        }
                    }
                }
            }
            // Re-attaches the selection handler once all targets are processed.
            ParameterTransferTargetDataGrid.SelectionChanged += ParameterTransferTargetDataGrid_SelectionChanged;
        }

        private void ParameterTransferCancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Maps a device to the target grid's visual row by checking the hidden Device cell of
        /// every item; if several match, the last one wins.
        /// </summary>
        private DataGridRow GetTargetRowFromDevice(Device oDevice)
        {
            DataGridRow oFoundTargetRow = null;
            for (int i = 0; i < this.ParameterTransferTargetDataGrid.Items.Count; i++)
            {
                if ((Device)((DataRowView)this.ParameterTransferTargetDataGrid.Items[i]).Row.ItemArray[3] == oDevice)
                {
                    // Can be null even when the device matches, if the row's container has not
                    // been generated.
                    oFoundTargetRow = (DataGridRow)this.ParameterTransferTargetDataGrid.ItemContainerGenerator.ContainerFromIndex(i);
                }
            }
            return oFoundTargetRow;
        }

        private string GetDeviceUnitName(Device oDevice)
        {
            // Returns an empty string when the device or its first subdevice is missing, or when
            // the parameter is not found.
            if (oDevice != null && oDevice.oFirstSubDevice != null)
            {
                string strUnitName = "";
                //To get UnitName (always Index 0-0-11)
                if (App.MyModelAccess.GetParam(oDevice.strLocation, new Link(oDevice.oFirstSubDevice.oLink, "x_x_0_0_11")) != null)
                {
                    // The parameter is looked up again here rather than reusing the result of the
                    // check above.
                    strUnitName = App.MyModelAccess.GetParam(oDevice.strLocation, new Link(oDevice.oFirstSubDevice.oLink, "x_x_0_0_11")).ValueToStringConverter(true);
                }
                return strUnitName;
            }
            return "";
        }

        /// <summary>
        /// Expects a non-null device, since GetDeviceName is called on it without a check.
        /// </summary>
        private string GetDeviceCustomName(Device oDevice)
        {
            string strCustomName = oDevice.GetDeviceName();

            // An empty device name falls back to the localized firmware resource name, and to "?"
            // when no firmware is set.
            if (strCustomName.Equals(""))
            {
                if (oDevice.oFirmware != null)
                {
                    strCustomName = App.MyLanguageHandler.GetLocalizedString(oDevice.oFirmware.strFirmwareResource);
                }
                else
                {
                    strCustomName = "?";
                }
            }
            return strCustomName;
        }
    }
}
