/*
 * A WPF dialog lists, for each loaded location with a device, that device's first sub-device in a
 * grid, and hands the chosen one back to its parent comparison view. The constructor builds a
 * DataTable and matching grid columns, subscribes to the model's change event and fills the table
 * once. UpdateSubDeviceList rebuilds the rows on every refresh while keeping the user's selection.
 * Model events on other threads are marshalled onto the UI thread before the rebuild. Apply passes
 * the selected device to the parent together with the selection slot given at construction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;
using System.Threading;
using System.Windows.Threading;
using GartarioWCFLibrary.Model;
using static GartarioWCFLibrary.ExternalController.ModelAccess;
using WelriRix.Language;

namespace WelriRix
{
    /// <summary>
    /// Interaction logic for ComparisonSelectionWindow.xaml
    /// </summary>
    public partial class ComparisonSelectionWindow : Window
    {
        /// <summary>
        /// Backing table for the grid; column 3 holds the SubDevice object itself, which is why
        /// rows are read through ItemArray[3] elsewhere.
        /// </summary>
        DataTable SubDeviceDataTable;
        ComparisonView ParentView;
        /// <summary>
        /// Opaque slot number received from the parent and returned unchanged in SetSelection.
        /// </summary>
        int SelectionID;

        public ComparisonSelectionWindow(ComparisonView myParent, int mySelectionID)
        {
            InitializeComponent();
            ParentView = myParent;
            SelectionID = mySelectionID;

            SubDeviceDataTable = new DataTable();
            SubDeviceDataTable.Columns.Add("Name", typeof(string));
            SubDeviceDataTable.Columns.Add("Source", typeof(string));
            SubDeviceDataTable.Columns.Add("CustomerName", typeof(string));
            SubDeviceDataTable.Columns.Add("SubDevice", typeof(SubDevice));

            // Each header is a Label bound through the translator so its text follows the language
            // setting.
            DataGridTextColumn MyDataGridCustomerName = new DataGridTextColumn();
            Label MyCustomerName = new Label();
            MyCustomerName.SetBinding(ContentProperty, LanguageHelper.GetTranslatorBinding("ComparisonSelectionWindowCustomerNameLabel"));
            MyDataGridCustomerName.Header = MyCustomerName;
            MyDataGridCustomerName.IsReadOnly = true;
            MyDataGridCustomerName.MinWidth = 20;
            MyDataGridCustomerName.Binding = new Binding("CustomerName");
            ComparisonSelectionDataGrid.Columns.Add(MyDataGridCustomerName);


            DataGridTextColumn MyDataGridSource = new DataGridTextColumn();
            Label MySource = new Label();
            MySource.SetBinding(ContentProperty, LanguageHelper.GetTranslatorBinding("ComparisonSelectionWindowSourceLabel"));
            MyDataGridSource.Header = MySource;
            MyDataGridSource.IsReadOnly = true;
            MyDataGridSource.MinWidth = 20;
            MyDataGridSource.Binding = new Binding("Source");
            ComparisonSelectionDataGrid.Columns.Add(MyDataGridSource);


            DataGridTextColumn MyDataGridName = new DataGridTextColumn();
            Label MyName = new Label();
            MyName.SetBinding(ContentProperty, LanguageHelper.GetTranslatorBinding("ComparisonSelectionWindowNameLabel"));
            MyDataGridName.Header = MyName;
            MyDataGridName.IsReadOnly = true;
            MyDataGridName.MinWidth = 20;
            MyDataGridName.Binding = new Binding("Name");
            ComparisonSelectionDataGrid.Columns.Add(MyDataGridName);

            // Hidden column keeps the SubDevice reachable from each row without showing it to the
            // user.
            DataGridTextColumn MyDataGridSubDevice = new DataGridTextColumn();
            MyDataGridSubDevice.IsReadOnly = true;
            MyDataGridSubDevice.Visibility = Visibility.Hidden;
            MyDataGridSubDevice.MinWidth = 20;
            MyDataGridSubDevice.Binding = new Binding("SubDevice");
            ComparisonSelectionDataGrid.Columns.Add(MyDataGridSubDevice);


            // This subscription keeps the window reachable from the model until Closing removes
            // it, so the handler must stay paired with the unsubscribe there.
            App.MyModelAccess.ModelChanged += new EventHandler(ModelAccess_ModelChanged);
            this.Closing += new System.ComponentModel.CancelEventHandler(ComparisonSelectionWindow_Closing);

            // The table is filled before being attached as ItemsSource, so the grid's first render
            // already shows the rows.
            UpdateSubDeviceList();
            ComparisonSelectionDataGrid.ItemsSource = SubDeviceDataTable.DefaultView;
        }

        private void ComparisonSelectionWindow_Closing(object sender, CancelEventArgs e)
        {
            // A freshly built delegate still removes the earlier one because delegate equality
            // compares target and method.
            App.MyModelAccess.ModelChanged -= new EventHandler(ModelAccess_ModelChanged);
            this.Closing -= new System.ComponentModel.CancelEventHandler(ComparisonSelectionWindow_Closing);
        }

        /// <summary>
        /// Check if the event from the model needs a redraw of the list
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="myEventArgs"></param>
        private void ModelAccess_ModelChanged(object sender, EventArgs myEventArgs)
        {
            MyEventArgs myModelEventArgs = myEventArgs as MyEventArgs;

            // Only these event texts change which devices or locations exist, so other model
            // events cause no rebuild.
            if ((myModelEventArgs.strInfo == "Disconnect from Server") ||
                (myModelEventArgs.strInfo == "Port added") ||
                (myModelEventArgs.strInfo == "Port removed") ||
                (myModelEventArgs.strInfo == "SubDevice refreshed") ||
                (myModelEventArgs.strInfo == "SubDevice Clear Flags changed"))
            {
                // Dispatcher.Invoke blocks until the UI thread runs the update, so running it from
                // a new thread lets the thread that raised the event return without waiting on the
                // UI.
                Thread MyModelEventThread = new Thread(delegate ()
                {
                    // The rebuild touches the grid's bound table and its SelectedIndex, so it has
                    // to run on the UI thread.
                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action(UpdateSubDeviceList));
                })
                {
                    Name = "WPFClient:ComparisonSelectionWindow - Update SubDevice List"
                };
                MyModelEventThread.Start();
            }
        }

        private void UpdateSubDeviceList()
        {
            GartarioWCFLibrary.Model.SubDevice SelectedSubDevice = null;
            int RowCounter = 0;

            // The selection is captured before Clear, because clearing the table also drops the
            // grid's selected item.
            if (ComparisonSelectionDataGrid.SelectedItem != null && ComparisonSelectionDataGrid.SelectedItem.GetType() == typeof(DataRowView))
            {
                SelectedSubDevice = (GartarioWCFLibrary.Model.SubDevice)((DataRowView)ComparisonSelectionDataGrid.SelectedItem).Row.ItemArray[3];
            }

            // The table is rebuilt from scratch on each call rather than updated row by row.
            SubDeviceDataTable.Clear();

            foreach (GartarioWCFLibrary.Model.Location MyLocation in App.MyModelAccess.GetLocationList().listLocation)
            {
                if (MyLocation.oDevice != null)
                {
                    // Only the first sub-device of each device gets a row; locations without a
                    // device or sub-device are skipped.
                    GartarioWCFLibrary.Model.SubDevice MySubDevice = MyLocation.oDevice.oFirstSubDevice;

                    if (MySubDevice != null)
                    {
                        DataRow myDataRow = SubDeviceDataTable.NewRow();

                        myDataRow["CustomerName"] = ParentView.GetDeviceCustomName(MyLocation.oDevice);

                        // For file locations only the part after the last backslash is shown, e.g.
                        // "C:\data\run1.xml" becomes "run1.xml"; with no backslash LastIndexOf
                        // gives -1 and the whole string is kept.
                        if (App.MyModelAccess.GetLocationList().GetLocation(MyLocation.strLocation).bIsFile)
                        {
                            myDataRow["Source"] = MySubDevice.strLocation.Substring(MySubDevice.strLocation.LastIndexOf("\\") + 1);
                        }
                        else
                        {
                            myDataRow["Source"] = MySubDevice.strLocation;
                        }
                        myDataRow["Name"] = ParentView.GetDeviceUnitName(MyLocation.oDevice);
                        myDataRow["SubDevice"] = MySubDevice;
                        SubDeviceDataTable.Rows.Add(myDataRow);
                    }
                }
            }

            // Selection is restored by matching strLocation, not object identity, so a re-created
            // SubDevice for the same location is re-selected.
            if (SelectedSubDevice != null)
            {
                foreach (DataRowView objDataRow in SubDeviceDataTable.DefaultView)
                {
                    if (((GartarioWCFLibrary.Model.SubDevice)objDataRow.Row.ItemArray[3]).strLocation.Equals(SelectedSubDevice.strLocation))
                    {
                        // RowCounter is the matched row's position in the sorted view the grid shows.
                        ComparisonSelectionDataGrid.SelectedIndex = RowCounter;
                        break;
                    }
                    RowCounter++;
                }
            }
        }

        private void ComparisonSelectionApplyButton_Click(object sender, RoutedEventArgs e)
        {
            // Without a selected row nothing is sent to the parent, but the window still closes.
            if (ComparisonSelectionDataGrid.SelectedItem != null && ComparisonSelectionDataGrid.SelectedItem.GetType() == typeof(DataRowView))
            {
                GartarioWCFLibrary.Model.SubDevice MySubDevice = (GartarioWCFLibrary.Model.SubDevice)((DataRowView)ComparisonSelectionDataGrid.SelectedItem).Row.ItemArray[3];
                // The parent receives the device two levels above the sub-device, reached through
                // oParentGSD and then oParentD, not the sub-device itself.
                ParentView.SetSelection(MySubDevice.oParentGSD.oParentD ,SelectionID);
            }
            Close();
        }

        /// <summary>
        /// Opening a file goes through the main window's menu handler, and the list is rebuilt
        /// straight afterwards so a newly loaded file can appear without waiting for a model event.
        /// </summary>
        private void ComparisonSelectionOpenFileButton_Click(object sender, RoutedEventArgs e)
        {
            ((WelriRixMainWindow)App.Current.MainWindow).MenuItemFileOpen_Click(this, new RoutedEventArgs());
            UpdateSubDeviceList();
        }

        private void ComparisonSelectionCancelButton_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
