/*
 * Shows a device's data logger as a WPF document tab, with a grid holding one row per logged
 * parameter set and a detail panel for the selected entry. The constructor resolves the device,
 * its first sub-device's link and logger, and builds one Param per logger link.
 * BuildDataLoggerView then creates a DataTable column and a checkable context-menu item for each
 * param, both keyed by the param's list index, fills rows from the logger entries and binds the
 * grid. Checking a menu item adds the visible grid column for that index, and unchecking removes
 * it. Selecting a row pushes that entry's raw values into the params through UpdateContent. Logger
 * notifications and language changes are run on the UI dispatcher and extend, shrink or refill the
 * table, and Closing detaches the handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

using AvalonDock;

using WelriRix.Language;

using GartarioWCFLibrary.Model;

namespace WelriRix
{
    #region Public Class
    /// <summary>
    /// Interaction logic for DataLoggerView.xaml
    /// </summary>
    public partial class DataLoggerView : DocumentContent
    {
        #region Member
        /// <summary>
        /// Explorer node whose Content is cast to the Device; Closing clears its m_oCurrentView so
        /// the node no longer points at this view.
        /// </summary>
        private ImageTreeViewItem m_oCurrentExplorerItem;
        private Device m_oDevice;
        private SubDevice m_oSubDevice;

        private string currentLocation;

        private Link currentSubDeviceLink;
        private DataLogger currentDataLogger;

        /// <summary>
        /// One Param per logger link, in link order. Position i here is also the DataTable column
        /// name "i", the menu item Tag and the index into each entry's aulValue array, so these
        /// four must stay aligned.
        /// </summary>
        private List<Param> clonedParamList;

        /// <summary>
        /// Index into listParamSetEntry of the entry shown in the detail panel. It changes only
        /// when UpdateContent gets a valid index, and it is reused after a language change to
        /// redraw the same entry.
        /// </summary>
        private int currentDataEntryIndex;

        /// <summary>
        /// Backing table for the grid. It holds columns named "0", "1", … per param plus "EntryID",
        /// and cells hold already localized display text or converted values.
        /// </summary>
        private DataTable dataTable = new DataTable();

        private DataLoggerViewContent currentDataLoggerContentView;
        #endregion Member

        #region Get Set
        public string CurrentLocation
        {
            get { return currentLocation; }
        }

        public DataLoggerViewContent CurrentDataLoggerContentView
        {
            get { return currentDataLoggerContentView; }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Everything up to the clone loop is inside try, so a failure there only shows a message
        /// box; construction then goes on to build the UI with whatever fields were set.
        /// </summary>
        public DataLoggerView(ImageTreeViewItem myPortExplorerItem)
        {
            try
            {
                m_oCurrentExplorerItem = myPortExplorerItem;
                m_oDevice = (Device)m_oCurrentExplorerItem.Content;
                m_oSubDevice = m_oDevice.oFirstSubDevice;

                currentLocation = m_oDevice.strLocation;

                currentSubDeviceLink = m_oSubDevice.oLink;
                currentDataLogger = m_oSubDevice.oDataLogger;

                clonedParamList = new List<Param>();

                if (currentDataLogger != null)
                {
                    // Each link of the logger gets its own Param built from the model.
                    // UpdateContent later writes logged values into these instances, not into
                    // params reached through other paths.
                    foreach (Link currentLink in currentDataLogger.listLink)
                    {
                        clonedParamList.Add(GetCurrentParamClone(currentLink));
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error in DataLoggerView with Message:" + ex, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }


            // InitializeComponent must run before BuildDataLoggerView, because that method uses
            // DataLoggerDataGrid, its ContextMenu and DataLoggerViewContentBorder, which come from
            // the XAML.
            InitializeComponent();

            BuildDataLoggerView();

            // These subscriptions are undone in DataLoggerView_Closing. Removing with a new
            // delegate instance works because delegate equality compares target and method.
            App.MyLanguageHandler.LanguageChanged += new LanguageHandler.LanguageUpdatedHandler(DataLoggerView_LanguageChanged);
            currentDataLogger.DataLoggerChanged += new EventHandler(CurrentDataLogger_DataLoggerChanged);
            DataLoggerDataGrid.SelectedCellsChanged += DataLoggerDataGrid_SelectedCellsChanged;

            this.Closing += new EventHandler<System.ComponentModel.CancelEventArgs>(DataLoggerView_Closing);
        }

        /// <summary>
        /// Marks the routed ContextMenuClosing event as handled so no further routed handlers
        /// process it.
        /// </summary>
        private void ContextMenu_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            e.Handled = true;
        }

        void DataLoggerView_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The closing sender is expected to be this view; it is the item removed from the main
            // window's DocumentArea.
            DataLoggerView dataLoggerView = sender as DataLoggerView;

            try
            {
                currentDataLoggerContentView.InitCleanUp();

                ((WelriRixMainWindow) Application.Current.MainWindow).DocumentArea.Items.Remove(dataLoggerView);
                m_oCurrentExplorerItem.m_oCurrentView = null;

                // Runs a full collection, waits for finalizers, then collects again, so objects
                // freed by finalizers are also reclaimed right after the tab is removed.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
            catch (Exception exception)
            {
                Console.WriteLine("WPFClient: DataLoggerView Closing Exception " + exception.ToString());
            }

            App.MyLanguageHandler.LanguageChanged -= new LanguageHandler.LanguageUpdatedHandler(DataLoggerView_LanguageChanged);
            currentDataLogger.DataLoggerChanged -= new EventHandler(CurrentDataLogger_DataLoggerChanged);

            this.Closing -= new EventHandler<System.ComponentModel.CancelEventArgs>(DataLoggerView_Closing);
        }
        #endregion Constructor

        #region Private Methods
        /// <summary>
        /// Builds the structure of data grid and labels.
        /// </summary>
        private void BuildDataLoggerView()
        {
            // Null params get neither a menu item nor a DataColumn. The column name is still the
            // param index, so names can skip numbers.
            for (int i = 0; i <= clonedParamList.Count - 1; i++)
            {
                if (clonedParamList[i] != null)
                {
                    //contextmenu item
                    MenuItem item = new MenuItem();
                    item.Tag = i;
                    item.SetBinding(MenuItem.HeaderProperty, LanguageHelper.GetTranslatorBinding(clonedParamList[i].strResourceName));
                    item.IsCheckable = true;
                    item.StaysOpenOnClick = true;
                    item.Checked += new RoutedEventHandler(ContextMenuItem_Checked);
                    item.Unchecked += new RoutedEventHandler(ContextMenuItem_Unchecked);

                    //datagrid column
                    DataColumn column = new DataColumn();
                    // Special-group units and localized string types are stored as strings,
                    // because AddDataGridRow writes localized text for them. Other params take the
                    // runtime type of their current value, which means GetValue must return
                    // non-null at build time.
                    if(clonedParamList[i].oProperty.IsPropertyUnitInSpecialGroup()){
                        column.DataType = Type.GetType("System.String");
                    } else if (clonedParamList[i].oProperty.oTyp == PropertyTyp.LocalizedStringID || clonedParamList[i].oProperty.oTyp == PropertyTyp.LocalizedStringIndex)
                    {
                        column.DataType = Type.GetType("System.String");
                    }
                    else
                    {
                        column.DataType = clonedParamList[i].GetValue().GetType();
                    }
                    
                    column.ColumnName = i.ToString();

                    // The first param's menu item is disabled so the user cannot toggle it. It is
                    // checked below, so its column is always shown.
                    if (i == 0)
                    {
                        item.IsEnabled = false;
                    }

                    DataLoggerDataGrid.ContextMenu.Items.Add(item);
                    dataTable.Columns.Add(column);
                }
            }

            //id column
            DataColumn idColumn = new DataColumn();
            idColumn.ColumnName = "EntryID";
            idColumn.DataType = typeof(UInt64);
            dataTable.Columns.Add(idColumn);

            // Sets the table locale to the current UI language; DataLoggerView_LanguageChanged
            // updates it again later.
            dataTable.Locale = new CultureInfo(App.MyLanguageHandler.CurrentLanguageCode);

            FillDataTable();

            DataLoggerDataGrid.ItemsSource = dataTable.DefaultView;

            // Checking a menu item raises Checked, which calls AddDataGridColumn. This cascade
            // therefore shows the columns of the first up to five menu items, in menu order, when
            // the view opens.
            if (DataLoggerDataGrid.ContextMenu.Items.Count > 0)
            {
                ((MenuItem)DataLoggerDataGrid.ContextMenu.Items[0]).IsChecked = true;

                if (DataLoggerDataGrid.ContextMenu.Items.Count > 1)
                {
                    ((MenuItem)DataLoggerDataGrid.ContextMenu.Items[1]).IsChecked = true;

                    if (DataLoggerDataGrid.ContextMenu.Items.Count > 2)
                    {
                        ((MenuItem)DataLoggerDataGrid.ContextMenu.Items[2]).IsChecked = true;

                        if (DataLoggerDataGrid.ContextMenu.Items.Count > 3)
                        {
                            ((MenuItem)DataLoggerDataGrid.ContextMenu.Items[3]).IsChecked = true;

                            if (DataLoggerDataGrid.ContextMenu.Items.Count > 4)
                            {
                                ((MenuItem)DataLoggerDataGrid.ContextMenu.Items[4]).IsChecked = true;
                            }
                        }
                    }
                }
            }

            //interal labels to view params
            currentDataLoggerContentView = new DataLoggerViewContent(clonedParamList, currentDataLogger.listParamSetEntry, this);
            DataLoggerViewContentBorder.Child = currentDataLoggerContentView;

            // Rows are added in listParamSetEntry order, so the last grid row matches the last
            // list entry. Its index is therefore count−1, for example 12 rows give entry index 11.
            // With no rows, −1 makes UpdateContent disable the detail panel.
            int dataGridItemCount = DataLoggerDataGrid.Items.Count;
            if (dataGridItemCount > 0)
            {
                UpdateContent(dataGridItemCount - 1);
                DataLoggerDataGrid.SelectedItem = DataLoggerDataGrid.Items[dataGridItemCount - 1];
                DataLoggerDataGrid.ScrollIntoView(DataLoggerDataGrid.Items[dataGridItemCount - 1]);
            }
            else
            {
                UpdateContent(-1);
            }
        }

        /// <summary>
        /// Fills a list of entries to current datatable.
        /// </summary>
        private void FillDataTable()
        {
            foreach (ParamSetEntry entry in currentDataLogger.listParamSetEntry)
            {
                AddDataGridRow(entry.intEntryID);
            }
        }

        /// <summary>
        /// Adds an entry from the list of param set entries to current datatable.
        /// </summary>
        /// <param name="myEntryIDInListParamSetEntry">Entry ID</param>
        private void AddDataGridRow(int myEntryIDInListParamSetEntry)
        {
            // Finds the list position of the first entry whose intEntryID matches. The index is
            // made int? so a "not found" null can be tested below.
            var alKParamSetEntry = currentDataLogger.listParamSetEntry
                .Select((item, i) => new { Item = item, Index = (int?)i })
                .Where(pair => pair.Item.intEntryID == myEntryIDInListParamSetEntry)
                .Select(pair => pair.Index)
                .First();

            if (alKParamSetEntry != null)
            {
                DataRow currentDatarow = dataTable.NewRow();

                // One cell is filled per param index, and aulValue[i] is read at the same index,
                // so each entry's value array follows clonedParamList order.
                for (int i = 0; i <= clonedParamList.Count - 1; i++)
                {
                    if (clonedParamList[i].oProperty.IsPropertyUnitInSpecialGroup())
                    {
                        // Starting with an empty string lets the Enumeration_Set branch test for
                        // the first appended option.
                        currentDatarow[i.ToString()] = "";

                        switch (clonedParamList[i].oProperty.oUnit)
                        {
                            case PropertyUnit.Modulformat:
                                // The resource key is the link's resource string, an underscore
                                // and the raw value. For example, raw value 3 looks up
                                // "<resource>_3". The same scheme is used for ReceiveSensor and
                                // the measuring-range units below.
                                currentDatarow[i.ToString()] = App.MyLanguageHandler.GetLocalizedString(clonedParamList[i].oLink.GetResourceString() + "_" + currentDataLogger.listParamSetEntry[Convert.ToInt32(alKParamSetEntry)].aulValue[i].ToString());
                                break;

                            case PropertyUnit.Boolean:
                                // The cell shows the first option's localized name followed by a
                                // localized On or Off, chosen from the converted raw value.
                                if (Convert.ToBoolean(clonedParamList[i].GetValueFromValue(currentDataLogger.listParamSetEntry[Convert.ToInt32(alKParamSetEntry)].aulValue[i])))
                                {
                                    currentDatarow[i.ToString()] = App.MyLanguageHandler.GetLocalizedString(clonedParamList[i].strResourceOptions[0]) + " : " + App.MyLanguageHandler.GetLocalizedString("DataLoggerViewDataGridOptionOn");
                                }
                                else
                                {
                                    currentDatarow[i.ToString()] = App.MyLanguageHandler.GetLocalizedString(clonedParamList[i].strResourceOptions[0]) + " : " + App.MyLanguageHandler.GetLocalizedString("DataLoggerViewDataGridOptionOff");
                                }
                                break;

                            case PropertyUnit.Enumeration_Set:
                                // Each option index is tested against the bit of the same number
                                // in the raw value's bytes, where bit 0 is the lowest bit of the
                                // first byte. For example, value 5 sets bits 0 and 2, so options 0
                                // and 2 are listed. Null option slots are skipped, but they still
                                // advance the index.
                                var intBitArray = new BitArray(BitConverter.GetBytes(currentDataLogger.listParamSetEntry[Convert.ToInt32(alKParamSetEntry)].aulValue[i]));

                                int intValueIndex = 0;
                                foreach(string strResource in clonedParamList[i].strResourceOptions)
                                {
                                    if (strResource != null && intBitArray[intValueIndex])
                                    {
                                        if (((string) currentDatarow[i.ToString()]) == "")
                                        {
                                            currentDatarow[i.ToString()] = currentDatarow[i.ToString()] + App.MyLanguageHandler.GetLocalizedString(strResource);
                                        }
                                        else
                                        {
                                            // Later options are put on a new line, so a
                                            // multi-option cell shows one option per line.
                                            currentDatarow[i.ToString()] = currentDatarow[i.ToString()] + Convert.ToString('\n') + App.MyLanguageHandler.GetLocalizedString(strResource);
                                        }

                                    }
                                    intValueIndex++;
                                }
                                break;

                            case PropertyUnit.ReceiveSensor:
                                currentDatarow[i.ToString()] = App.MyLanguageHandler.GetLocalizedString(clonedParamList[i].oLink.GetResourceString() + "_" + currentDataLogger.listParamSetEntry[Convert.ToInt32(alKParamSetEntry)].aulValue[i].ToString());
                                break;

                            case PropertyUnit.Meßbereich_A:
                            case PropertyUnit.Meßbereich_P:
                            case PropertyUnit.Meßbereich_T:
                            case PropertyUnit.Meßbereich_TAYE:
                            case PropertyUnit.Meßbereich_TAYF:
                            case PropertyUnit.Meßbereich_TCYA:
                            case PropertyUnit.Meßbereich_TCYS:
                            case PropertyUnit.Meßbereich_TYPN:
                                currentDatarow[i.ToString()] = App.MyLanguageHandler.GetLocalizedString(clonedParamList[i].oLink.GetResourceString() + "_" + currentDataLogger.listParamSetEntry[Convert.ToInt32(alKParamSetEntry)].aulValue[i].ToString());
                                break;

                            default:
                                // Any other special-group unit stores the converted value
                                // unformatted.
                                currentDatarow[i.ToString()] = clonedParamList[i].GetValueFromValue(currentDataLogger.listParamSetEntry[Convert.ToInt32(alKParamSetEntry)].aulValue[i]);
                                break;
                        }

                    }
                    else
                    {
                            // Params outside the special group are stored as the string from the
                            // param's own value-to-text converter.
                            currentDatarow[i.ToString()] = clonedParamList[i].ValueToStringConverter(clonedParamList[i].GetValueFromValue(currentDataLogger.listParamSetEntry[Convert.ToInt32(alKParamSetEntry)].aulValue[i]),true);
                    }
                }

                currentDatarow["EntryID"] = myEntryIDInListParamSetEntry;
                dataTable.Rows.Add(currentDatarow);
            }
        }

        /// <summary>
        /// Removes all handled entry ids from datatable.
        /// </summary>
        /// <param name="myEntryIDInListParamSetEntry">Entry ID</param>
        private void RemoveDataGridRow(int myEntryIDInListParamSetEntry)
        {
            DataRow[] foundrows;
            // Uses a DataTable filter expression on EntryID. Only the first matching row is
            // removed.
            foundrows = dataTable.Select("EntryID =" + myEntryIDInListParamSetEntry.ToString());

            if (foundrows.Length != 0)
            {
                var row = dataTable.Rows.IndexOf(foundrows.First());
                dataTable.Rows.RemoveAt(row);
            }
        }

        /// <summary>
        /// Adds a column of datagrid from current datatable.
        /// </summary>
        /// <param name="myIndexInParamList">Index in param list</param>
        private void AddDataGridColumn(int myIndexInParamList)
        {
            var newDataGridColumn = new DataGridTextColumn();

            Label newLabel = new Label();
            newLabel.SetBinding(ContentProperty, LanguageHelper.GetTranslatorBinding(clonedParamList[myIndexInParamList].strResourceName));
            newDataGridColumn.Header = newLabel;

            newDataGridColumn.IsReadOnly = true;
            newDataGridColumn.MinWidth = 20;

            // DisplayIndex is set to the param index only while it is within the current column
            // count. Otherwise the column is added at the end, for example param 7 when only 3
            // columns are shown.
            if (myIndexInParamList < DataLoggerDataGrid.Columns.Count)
                newDataGridColumn.DisplayIndex = myIndexInParamList;

            // The binding path is the DataTable column name, so the cell shows column "index" of
            // the row's DataRowView.
            newDataGridColumn.Binding = new System.Windows.Data.Binding(myIndexInParamList.ToString());

            DataLoggerDataGrid.Columns.Add(newDataGridColumn);
        }

        /// <summary>
        /// Removes a column of datagrid from current datatable.
        /// </summary>
        /// <param name="myIndexInParamList">Index in param list</param>
        private void RemoveDataGridColumn(int myIndexInParamList)
        {
            foreach (DataGridColumn dataGridColumn in DataLoggerDataGrid.Columns)
            {
                // Columns are matched by their header text against the param's localized name.
                // Removal leaves the loop at once, because the column collection is being
                // enumerated.
                if (((Label)dataGridColumn.Header).Content.ToString() == App.MyLanguageHandler.GetLocalizedString(clonedParamList[myIndexInParamList].strResourceName))
                {
                    DataLoggerDataGrid.Columns.Remove(dataGridColumn);
                    return;
                }
            }
        }
        #endregion Private Methods

        #region Events
        /// <summary>
        /// Remove column event handler.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ContextMenuItem_Unchecked(object sender, RoutedEventArgs e)
        {
            // Tag holds the param index set in BuildDataLoggerView, not the item's position in the
            // menu.
            RemoveDataGridColumn((int)((MenuItem)sender).Tag);
        }


        /// <summary>
        /// Add column event handler.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ContextMenuItem_Checked(object sender, RoutedEventArgs e)
        {
            AddDataGridColumn((int)((MenuItem)sender).Tag);
        }

        /// <summary>
        /// Selected cell changed event handler.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataLoggerDataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            // Only DataRowView items map to logger entries; any other selected item is ignored.
            if (DataLoggerDataGrid.SelectedItem != null && DataLoggerDataGrid.SelectedItem.GetType() == typeof(DataRowView))
            {
                DataRow rowView = ((DataRowView) DataLoggerDataGrid.SelectedItem).Row;
                // Treats the row's first cell as a UInt64 and looks up the list entry whose first
                // raw value equals it, so the first param's value acts as the key that ties a row
                // to an entry.
                UInt64 intRowCounterEntry = (UInt64) rowView.ItemArray[0];

                var intLogEntry = currentDataLogger.listParamSetEntry
                    .Select((item, i) => new { Item = item, Index = (int?) i })
                    .Where(pair => pair.Item.aulValue[0] == intRowCounterEntry)
                    .Select(pair => pair.Index)
                    .First();

                if (intLogEntry != null)
                {
                    UpdateContent(intLogEntry.Value);
                }
            }
        }

        /// <summary>
        /// Updates current param values.
        /// </summary>
        /// <param name="myEntryIndex"></param>
        private void UpdateContent(int myEntryIndex)
        {
            // Any index from −1 up, or at or beyond the entry count, collapses and disables the
            // detail panel and leaves currentDataEntryIndex unchanged.
            if (myEntryIndex > -1 && myEntryIndex < currentDataLogger.listParamSetEntry.Count && currentDataLogger.listParamSetEntry.Count != 0)
            {
                DataLoggerExpander.IsEnabled = true;

                // Each raw value goes into the Param at the same index; the false argument is
                // passed through to Param.ValueChanged unchanged.
                for (int i = 0; i < currentDataLogger.listParamSetEntry[myEntryIndex].aulValue.Length; i++)
                {
                    if (clonedParamList[i] != null)
                    {
                        clonedParamList[i].ValueChanged(currentDataLogger.listParamSetEntry[myEntryIndex].aulValue[i], false);
                    }
                }

                DataLoggerViewEntryDateContentLabel.Content = (
                                currentDataLogger.listParamSetEntry[myEntryIndex].oDateTime.ToLongDateString() + " " +
                                currentDataLogger.listParamSetEntry[myEntryIndex].oDateTime.ToLongTimeString());

                currentDataEntryIndex = myEntryIndex;
            }
            else
            {
                DataLoggerExpander.IsExpanded = false;
                DataLoggerExpander.IsEnabled = false;
                DataLoggerViewEntryDateContentLabel.Content = "";
            }
        }



        /// <summary>
        /// Returns the explorer node this view was opened from.
        /// </summary>
        public ImageTreeViewItem GetParent()
        {
            return m_oCurrentExplorerItem;
        }
        #endregion Events

        #region Event Event Handling
        /// <summary>
        /// Regarding DatalogChanged Event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CurrentDataLogger_DataLoggerChanged(Object sender, EventArgs e)
        {
            try
            {
                // The new thread only posts work to the view's Dispatcher. The table and grid are
                // therefore changed on the UI thread, and the event source's thread does not wait
                // for the UI update.
                var newthread = new Thread((ThreadStart) delegate
                    {
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                        {
                            // e is cast to DataLogger.DataLoggerEventArgs; info selects add,
                            // remove or clear, and entryID names the affected entry.
                            if (((DataLogger.DataLoggerEventArgs)e).info == "DataLoggerEntryAdded")
                            {
                                AddDataGridRow(((DataLogger.DataLoggerEventArgs) e).entryID);
                            }

                            if (((DataLogger.DataLoggerEventArgs)e).info == "DataLoggerEntryRemoved")
                            {
                                RemoveDataGridRow(((DataLogger.DataLoggerEventArgs)e).entryID);
                            }

                            if (((DataLogger.DataLoggerEventArgs)e).info == "DataLoggerEntryCleared")
                            {
                                dataTable.Clear();
                            }

                            // The last row is selected and scrolled to only when the update toggle
                            // is checked or the log is empty. Selecting it raises
                            // SelectedCellsChanged, which refreshes the detail panel.
                            if (DataLoggerViewUpdateButton.IsChecked == true || currentDataLogger.listParamSetEntry.Count == 0)
                            {
                                int dataGridItemCount = DataLoggerDataGrid.Items.Count;

                                if (dataGridItemCount > 0)
                                {
                                    DataLoggerDataGrid.SelectedItem = DataLoggerDataGrid.Items[dataGridItemCount - 1];
                                    DataLoggerDataGrid.ScrollIntoView(DataLoggerDataGrid.SelectedItem);
                                }
                            }
                            return;
                        }));
                    }) {Name = "DataLoggerChangedThread " + DateTime.Now.ToString()};

                newthread.Start();

            }
            catch (Exception ex)
            {
                Console.WriteLine("WPFClient: DataLoggerView Changed Exception: " + ex.Message);
            }
        }
        #endregion Event Event Handling

        #region UI Event Handling
        /// <summary>
        /// UpdateButton style configuration.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataLoggerViewUpdateButton_Checked(object sender, RoutedEventArgs e)
        {
            // Green bold text marks that auto-follow of new entries is on; the Unchecked handler
            // restores black normal text.
            DataLoggerViewUpdateButton.Foreground = Brushes.Green;
            DataLoggerViewUpdateButton.FontWeight = FontWeights.Bold;
        }

        /// <summary>
        /// UpdateButton style configuration.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataLoggerViewUpdateButton_Unchecked(object sender, RoutedEventArgs e)
        {
            DataLoggerViewUpdateButton.Foreground = Brushes.Black;
            DataLoggerViewUpdateButton.FontWeight = FontWeights.Normal;
        }
        #endregion UI Event Handling

        #region Local Events
        /// <summary>
        /// Occures when language has changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="ca"></param>
        private void DataLoggerView_LanguageChanged(object sender, LanguageUpdatedArgs ca)
        {
            // Localized text is written into cells when rows are built, so the table is cleared
            // and refilled in the new language. The current entry is then drawn again.
            DataLoggerDataGrid.Language = System.Windows.Markup.XmlLanguage.GetLanguage(App.MyLanguageHandler.CurrentLanguageCode);

            dataTable.Locale = new CultureInfo(App.MyLanguageHandler.CurrentLanguageCode);

            dataTable.Clear();
            FillDataTable();

            UpdateContent(currentDataEntryIndex);
        }
        #endregion Local Events

        private Param GetCurrentParamClone(Link myLink)
        {
            // Builds a new Param from the model's param for this device's location and the given
            // link.
            return new Param(App.MyModelAccess.GetParam(m_oDevice.strLocation, myLink));
        }

        private void DataLoggerViewClearButton_Click(object sender, RoutedEventArgs e)
        {
	        try
	        {
		        // Asks the model to clear this sub-device's logger and does not touch the table
		        // itself. The grid empties when a DataLoggerEntryCleared notification reaches
		        // CurrentDataLogger_DataLoggerChanged, and failures are only written to the
		        // console.
		        ModelAccessWrapper.ClearDatalogger(CurrentLocation, currentSubDeviceLink);
	        }
	        catch (Exception exception)
	        {
		        Console.WriteLine("WPFClient: DataLoggerView ClearLog Exception: " + exception.Message);
	        }
        }

        private void DataLoggerExpander_Expanded(object sender, RoutedEventArgs e)
        {
        }

        private void DataLoggerExpander_Collapsed(object sender, RoutedEventArgs e)
        {
        }
    }
    #endregion Public Class
}
