using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Printing;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

using GartarioWCFLibrary.Model;

using WelriRix.Language;

namespace WelriRix
{
    ///-------------------------------------------------------------------------------------------------
    /// <summary>   A view showing the parameter change history of a SubDevice. </summary>
    ///-------------------------------------------------------------------------------------------------
    public partial class ParamLoggerViewContent : ContentControl
    {
        ImageTreeViewItem m_oCurrentExplorerItem = null;
        ParamLoggerView m_oCurrentParent = null;
        GartarioWCFLibrary.Model.Device m_oDevice = null;
        GartarioWCFLibrary.Model.SubDevice m_oSubDevice = null;
        bool m_bHandlersDetached = false;

        string currentLocation;
        public string CurrentLocation { get { return currentLocation; } }
        GartarioWCFLibrary.Model.Link currentSubDeviceLink;
        GartarioWCFLibrary.Model.ChangeHistory currentChangeHistory;
        /// <summary>
        /// Index into listParamChangeEntry of the entry whose date is shown; UpdateContent changes
        /// it only for a valid index.
        /// </summary>
        int currentDataEntryIndex = 0;
        /// <summary>
        /// Holds columns "0".."7" for the cells and "EntryID" for row lookup.
        /// </summary>
        private DataTable dataTable = new DataTable();

        // Datagrid context menu index names    
        readonly string[] m_astrColumnHeader = 
        {
            "ParamLoggerViewCounter",           // 0 Counter
            "ParamLoggerViewDateTime",          // 1 Date Time
            "ParamLoggerViewInstancName",       // 2 Instance Name
            "ParamLoggerViewSymbol",            // 3 Symbol
            "ParamLoggerViewName",              // 4 Name
            "ParamLoggerViewValueNew",          // 5 Value
            "ParamLoggerViewValueOld",          // 6 Value
            "ParamLoggerViewDiff",              // 7 Diff
        };

        #region Events

        public event EventHandler CleanUp;

        #endregion      // Events

        #region Constructor

        /// --------------------------------------------------------------------------------
        /// <summary>   Default constructor. </summary>
        /// <param name="oPortExplorerItem">    The parent explorer item. </param>
        /// <param name="oParent">              The parent. </param>
        /// --------------------------------------------------------------------------------
        public ParamLoggerViewContent(ImageTreeViewItem oPortExplorerItem, ParamLoggerView oParent)
        {
            try
            {
                m_oCurrentExplorerItem = oPortExplorerItem;
                m_oCurrentParent = oParent;
                m_oDevice = ((GartarioWCFLibrary.Model.SubDevice)m_oCurrentExplorerItem.Content).oParentGSD.oParentD;
                m_oSubDevice = (GartarioWCFLibrary.Model.SubDevice)m_oCurrentExplorerItem.Content;

                currentLocation = ((GartarioWCFLibrary.Model.SubDevice)m_oCurrentExplorerItem.Content).strLocation;    // This reference will change in the SubDevice! It behooves to store it!
                currentSubDeviceLink = ((GartarioWCFLibrary.Model.SubDevice)m_oCurrentExplorerItem.Content).oLink;
                currentChangeHistory = ((GartarioWCFLibrary.Model.SubDevice)m_oCurrentExplorerItem.Content).oChangeHistory;
            }
            catch (System.Exception Exc)
            {
                MessageBox.Show("Error in ParamLoggerViewContent with Message:" + Exc, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }            

            // Must run before BuildParamLoggerViewContent, which uses the named DataGrid and its
            // ContextMenu declared in XAML.
            InitializeComponent();

            BuildParamLoggerViewContent();
            App.MyLanguageHandler.LanguageChanged += new Language.LanguageHandler.LanguageUpdatedHandler(ParamLoggerViewContent_LanguageChanged);
            // The view stays attached to the history object captured above; its add, remove and
            // clear events keep the table in step with it.
            currentChangeHistory.ChangeHistoryChanged +=new EventHandler(CurrentChangeHistory_ChangeHistoryChanged);
            this.ParamLoggerDataGrid.SelectedCellsChanged += ParamLoggerDataGrid_SelectedCellsChanged;
            this.Loaded += ParamLoggerViewContent_Loaded;
            this.Unloaded += ParamLoggerViewContent_Unloaded;
        }

        #endregion      // Constructor

        #region Construction of dynamic content of the control

        private void ContextMenu_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            e.Handled = true;
        }

        /// --------------------------------------------------------------------------------
        /// <summary>   Builds the content of the dynamic items of this control. </summary>
        /// --------------------------------------------------------------------------------
        private void BuildParamLoggerViewContent()
        {
            int i = 0;
            int intValue = 0;

            // unique column "Counter entry" in first column
            MenuItem contextMenuItem = new MenuItem();
            {
                contextMenuItem.Tag = i;
                contextMenuItem.SetBinding(MenuItem.HeaderProperty, LanguageHelper.GetTranslatorBinding(m_astrColumnHeader[i]));
                contextMenuItem.IsCheckable = true;
                contextMenuItem.StaysOpenOnClick = true;
                contextMenuItem.Checked += ContextMenuItem_Checked;
                contextMenuItem.Unchecked += ContextMenuItem_Unchecked;
            }
            DataColumn dataColumn = new DataColumn();
            {
                dataColumn.DataType = intValue.GetType();
                // Column names are the index as text ("0".."7"); the same index is the menu item's
                // Tag and the binding path in AddDataGridColumn, so all three must stay in step
                // with m_astrColumnHeader.
                dataColumn.ColumnName = i.ToString();
            }
            // The counter menu item is disabled after creation, and it is checked below, so the
            // counter column is always shown and can't be hidden.
            contextMenuItem.IsEnabled = false;
            this.ParamLoggerDataGrid.ContextMenu.Items.Add(contextMenuItem);
            dataTable.Columns.Add(dataColumn);

            for (i = 1; i < m_astrColumnHeader.Count(); i++)
            {
                contextMenuItem = new MenuItem();
                {
                    contextMenuItem.Tag = i;

                    contextMenuItem.SetBinding(MenuItem.HeaderProperty, LanguageHelper.GetTranslatorBinding(m_astrColumnHeader[i]));
                    contextMenuItem.IsCheckable = true;
                    contextMenuItem.StaysOpenOnClick = true;
                    contextMenuItem.Checked += ContextMenuItem_Checked;
                    contextMenuItem.Unchecked += ContextMenuItem_Unchecked;
                }

                dataColumn = new DataColumn();
                {
                    dataColumn.DataType = System.Type.GetType("System.String");
                    dataColumn.ColumnName = i.ToString();
                }
                
                contextMenuItem.IsEnabled = true;
                this.ParamLoggerDataGrid.ContextMenu.Items.Add(contextMenuItem);
                dataTable.Columns.Add(dataColumn);     
            }
            // Extra column not offered in the menu; it keeps each row's entry ID so
            // RemoveDataGridRow can find the row by ID.
            DataColumn columnDataLoggerEntryID = new DataColumn();
            columnDataLoggerEntryID.ColumnName = "EntryID";
            columnDataLoggerEntryID.DataType = typeof(UInt64);
            dataTable.Columns.Add(columnDataLoggerEntryID);

            //Set the Table's locale
            dataTable.Locale = new CultureInfo(App.MyLanguageHandler.CurrentLanguageCode);

            // Create the datatable array
            FillDataTable();
            // The ItemsSource is set before the menu items are checked, because each check adds a
            // grid column bound into this view. Items are checked in index order, so the columns
            // appear in order 0..7.
            this.ParamLoggerDataGrid.ItemsSource = dataTable.DefaultView;

            // Switch on default columns in
            if (this.ParamLoggerDataGrid.ContextMenu.Items.Count > 0)
            {
                ((MenuItem)this.ParamLoggerDataGrid.ContextMenu.Items[0]).IsChecked = true;    // Counter

                if (this.ParamLoggerDataGrid.ContextMenu.Items.Count > 1)
                {
                    ((MenuItem)this.ParamLoggerDataGrid.ContextMenu.Items[1]).IsChecked = true;    // Date/time
                }
                if (this.ParamLoggerDataGrid.ContextMenu.Items.Count > 2)
                {
                    ((MenuItem)this.ParamLoggerDataGrid.ContextMenu.Items[2]).IsChecked = true;    // Instance Name
                }
                if (this.ParamLoggerDataGrid.ContextMenu.Items.Count > 3)
                {
                    ((MenuItem)this.ParamLoggerDataGrid.ContextMenu.Items[3]).IsChecked = true;    // Symbol
                }
                if (this.ParamLoggerDataGrid.ContextMenu.Items.Count > 4)
                {
                    ((MenuItem)this.ParamLoggerDataGrid.ContextMenu.Items[4]).IsChecked = true;    // Name
                }
                if (this.ParamLoggerDataGrid.ContextMenu.Items.Count > 5)
                {
                    ((MenuItem)this.ParamLoggerDataGrid.ContextMenu.Items[5]).IsChecked = true;    // New Value
                }
                if (this.ParamLoggerDataGrid.ContextMenu.Items.Count > 6)
                {
                    ((MenuItem)this.ParamLoggerDataGrid.ContextMenu.Items[6]).IsChecked = true;    // Old Value
                }
                if (this.ParamLoggerDataGrid.ContextMenu.Items.Count > 7)
                {
                    ((MenuItem)this.ParamLoggerDataGrid.ContextMenu.Items[7]).IsChecked = true;    // Diff
                }
            }

            // Select the latest entry in the list
            int intListIndex = this.ParamLoggerDataGrid.Items.Count;
            // Row i is taken as list entry i because FillDataTable adds one row per entry in list
            // order and no sort has been applied yet.
            if (intListIndex > 0)
            {
                UpdateContent(intListIndex - 1);
                // The selection is set before SelectedCellsChanged is subscribed in the
                // constructor, so UpdateContent above is called explicitly instead of through the
                // handler.
                this.ParamLoggerDataGrid.SelectedItem = this.ParamLoggerDataGrid.Items[intListIndex - 1];
                this.ParamLoggerDataGrid.ScrollIntoView(this.ParamLoggerDataGrid.Items[intListIndex - 1]);
            }
            else
            {
                UpdateContent(-1);
            }
          
        }

        /// --------------------------------------------------------------------------------
        /// <summary>   Sets the content of the entry date label   </summary>
        /// <param name="myEntryIndex">     Zero-based index of entry in the change histories list param
        ///                                 change entry list. </param>
        /// --------------------------------------------------------------------------------
        private void UpdateContent(int myEntryIndex)
        {
            // For an out-of-range index the label is blanked and currentDataEntryIndex keeps its
            // last valid value.
            if ((myEntryIndex > -1) 
                && (myEntryIndex < currentChangeHistory.listParamChangeEntry.Count)
                && currentChangeHistory.listParamChangeEntry.Count != 0)
            {
                // The date uses the long date and time patterns of the current thread culture, not
                // the table's Locale.
                this.ParamLoggerViewContentEntryDateContentLabel.Content = (currentChangeHistory.listParamChangeEntry[myEntryIndex].oDateTime.ToLongDateString() + " " + currentChangeHistory.listParamChangeEntry[myEntryIndex].oDateTime.ToLongTimeString());
                currentDataEntryIndex = myEntryIndex;
            }
            else
            {
                this.ParamLoggerViewContentEntryDateContentLabel.Content = "";
            }
        }

        /// ---------------------------------------------------------------------
        /// <summary>   Fill data table. </summary>
        /// ---------------------------------------------------------------------
        private void FillDataTable()
        {
            // Appends rows only; callers must clear the table first or every entry would appear
            // twice.
            foreach (GartarioWCFLibrary.Model.ParamChangeEntry oParamChangeEntry in currentChangeHistory.listParamChangeEntry)
            {
                AddDataGridRow(oParamChangeEntry.intEntryID);
            }
        }

        /// ---------------------------------------------------------------------
        /// <summary>   Adds a ParamLoggerDataGrid row when a new logg entry is added to the logg list</summary>
        /// <param name="myEntryIDInListParamSetEntry"> The my reference list entry in list param set
        ///                                             entry. </param>
        /// ---------------------------------------------------------------------
        private void AddDataGridRow(int myEntryIDInListParamSetEntry)
        {
            string strLogView;

            DataRow myDataRow = dataTable.NewRow();

            // The row is located by entry ID rather than by position, since the ID is what the
            // change events supply.
            int? entryIndex = currentChangeHistory.listParamChangeEntry // Get the index of the entry based on the intEntryID of that entry
                .Select((item, i) => new { Item = item, Index = (int?)i })
                .Where(pair => pair.Item.intEntryID == myEntryIDInListParamSetEntry)
                .Select(pair => pair.Index)
                .FirstOrDefault();

            if (entryIndex != null)
            {
                var column = 0;
                GartarioWCFLibrary.Model.Param[] oParam = new GartarioWCFLibrary.Model.Param[2];
                // Index 0 is always the new param and index 1 the old one; every two-step loop
                // below writes new into column 5, then old into column 6.
                oParam[0] = currentChangeHistory.listParamChangeEntry[System.Convert.ToInt32(entryIndex)].oParamNew;   // The Param that changed the value
                oParam[1] = currentChangeHistory.listParamChangeEntry[System.Convert.ToInt32(entryIndex)].oParamOld;   // The previous value of the Param

                myDataRow[column.ToString()] = currentChangeHistory.listParamChangeEntry[System.Convert.ToInt32(entryIndex)].intEntryID;                       // Counter entry
                column++;
                // The DateTime is converted to text when stored in this string column, so its
                // format follows the table's Locale at fill time; that is why a language change
                // resets the Locale and refills the table.
                myDataRow[column.ToString()] = currentChangeHistory.listParamChangeEntry[System.Convert.ToInt32(entryIndex)].m_oDateTime;                       // Time of entry
                column++;
                myDataRow[column.ToString()] = App.MyLanguageHandler.GetLocalizedString(m_oSubDevice.GetParamAssembly(oParam[0].oLink).strResourceName);        // Assembly
                column++;
                myDataRow[column.ToString()] = m_oSubDevice.GetParam(oParam[0].oLink).strSymbol;                                                               // Symbol
                column++;
                myDataRow[column.ToString()] = App.MyLanguageHandler.GetLocalizedString(m_oSubDevice.GetParam(oParam[0].oLink).strResourceName);                // Name
                column++;

                // Values
                if (oParam[0].oProperty.IsPropertyUnitInSpecialGroup())
                {
                    // Both value cells start as "" because a new DataRow holds DBNull, and the
                    // Bitfield and link branches cast the cell to string and append to it; casting
                    // DBNull to string would throw.
                    myDataRow[column.ToString()] = "";                                                                                          // New value
                    myDataRow[(column + 1).ToString()] = "";
                    switch (oParam[0].oProperty.oUnit)
                    {
                        case PropertyUnit.BooleanAsTermEx:                                                                              // Convert boolean to string in case of BooleanAsTermEx
                            for (int j = 0; j < 2; j++)
                            {
                                // The resource key is the link's resource string, "_" and the raw
                                // value, so each value needs its own translated entry.
                                myDataRow[column.ToString()] = App.MyLanguageHandler.GetLocalizedString(oParam[j].oLink.GetResourceString() + "_" + oParam[j].ulValue);
                                column++;
                            }
                            break;
                        case PropertyUnit.Boolean:                                                                                      // Convert boolean to string in case of Boolean
                            {
                                for (int j = 0; j < 2; j++)
                                {
                                    // Any nonzero value counts as On. The cell reads as the
                                    // translated first option, " : ", then the translated On or
                                    // Off text.
                                    strLogView = App.MyLanguageHandler.GetLocalizedString((Convert.ToBoolean(oParam[j].ulValue) ? "ParamLoggerViewContentDataGridOptionOn" : "ParamLoggerViewContentDataGridOptionOff"));
                                    myDataRow[column.ToString()] = App.MyLanguageHandler.GetLocalizedString(oParam[j].strResourceOptions[0]) + " : " + strLogView;
                                    column++;
                                }
                            }
                            break;
                        case PropertyUnit.Bitfield:                                                                                     // Convert bitmask to string in case of Bitmask
                            {
                                for (int j = 0; j < 2; j++)
                                {
                                    // Bit n of the value selects option n of strResourceOptions;
                                    // null options are skipped but still advance the bit index.
                                    // For example, a value of 5 sets bits 0 and 2, so options 0
                                    // and 2 are shown, separated by a newline. The BitArray holds
                                    // eight bits per byte of the value, so the option count must
                                    // stay within that.
                                    BitArray BitArrayRes = new BitArray(BitConverter.GetBytes(oParam[j].ulValue));
                                    int count = 0;
                                    foreach (string strRes in oParam[j].strResourceOptions)
                                    {
                                        if ((strRes != null) && (BitArrayRes[count]))
                                        {
                                            if ((string)myDataRow[column.ToString()] == "")
                                            {
                                                myDataRow[column.ToString()] = myDataRow[column.ToString()]?.ToString() + App.MyLanguageHandler.GetLocalizedString(strRes);
                                            }
                                            else
                                            {
                                                myDataRow[column.ToString()] = myDataRow[column.ToString()]?.ToString() + Convert.ToString('\n') + App.MyLanguageHandler.GetLocalizedString(strRes);
                                            }
                                        }
                                        count++;
                                    }
                                    column++;
                                }
                            }
                            break;
                        case PropertyUnit.LinkShortEx:                                                                                  // Convert LinkShort to string in case of LinkShortEx
                            for (int j = 0; j < 2; j++)
                            {
                                myDataRow[column.ToString()] = App.MyLanguageHandler.GetLocalizedString(oParam[j].oLink.GetResourceString() + "_" + oParam[j].ulValue);
                                column++;
                            }
                            break;
                        case PropertyUnit.ModuleOrParent:                                                                               // Convert LinkShortEx to string of LinkReference
                        case PropertyUnit.LinkShort:
                        case PropertyUnit.Link:
                        case PropertyUnit.LinkSlave:
                        case PropertyUnit.LinkMasterInstance:
                        case PropertyUnit.LinkMasterGroup:
                        case PropertyUnit.LinkSlaveInstance:
                        case PropertyUnit.LinkSlaveGroup:
                            for (int s = 0; s < 2; s++)                                                                                 // First take each for the 2 params (New/Old)
                            {
                                LinkShort linkShort = (LinkShort)oParam[s].GetValue();                                                  // should contain the same LinkShort, share cachedLinkReference#!? But it can be different!!!
                                List<LinkReferencePart> listStringAndId = oParam[s].GetLinkReference();                                 // the cachedLinkReference from previousLinkShort/currentLinkShort may contain an orphaned half-cachedLinkReference

                                // Each of the three calls appends one line to the same cell and
                                // passes the returned child list to the next call, so every turn
                                // descends one level of the link reference.
                                for (int c = 0; c < 3; c++)                                                                             // going down max 3 levels deep in the LinkReference to get the starting name, this is very very slow!!!
                                {
                                    listStringAndId = SetDataRowSLink(oParam[s], c, listStringAndId, myDataRow, column);            // Get the linkShorts matching index upwards to see which one is correct
                                }
                                // Column advances only once per param, after all levels, so the
                                // new link goes to column 5 and the old link to column 6.
                                column++;                                                                                                                       // Update column count after the two params have been read.
                            }
                            break;
                        default:
                            for (int s = 0; s < 2; s++)
                            {
                                // Inside the special group this is the raw converted value,
                                // without ValueToStringConverter formatting.
                                myDataRow[column.ToString()] = oParam[s].GetValueFromValue(oParam[s].ulValue);
                                column++;
                            }
                            break;
                    }
                }
                else
                {
                    for (int s = 0; s < 2; s++)
                    {
                        myDataRow[column.ToString()] = oParam[s].ValueToStringConverter(oParam[s].GetValueFromValue(oParam[s].ulValue), true);
                        column++;
                    }
                }

                // Difference betweem old and new param
                strLogView = (oParam[0].ulMin != oParam[1].ulMin ? App.MyLanguageHandler.GetLocalizedString("ParamLoggerViewDiffMin") + " " : "");
                strLogView += (oParam[0].ulMax != oParam[1].ulMax ? App.MyLanguageHandler.GetLocalizedString("ParamLoggerViewDiffMax") + " " : "");
                strLogView += (oParam[0].ulDefault != oParam[1].ulDefault ? App.MyLanguageHandler.GetLocalizedString("ParamLoggerViewDiffDefault") + " " : "");
                strLogView += (oParam[0].oProperty.ulProperty != oParam[1].oProperty.ulProperty ? App.MyLanguageHandler.GetLocalizedString("ParamLoggerViewDiffProperty") : "");
                myDataRow[column.ToString()] = strLogView;
                column++;

                // Also store the internal entry id, to find the row later
                myDataRow["EntryID"] = myEntryIDInListParamSetEntry;
                //Add The Row To the Table dataTable
                dataTable.Rows.Add(myDataRow);
            }
        }

        /// ---------------------------------------------------------------------
        /// <summary>   Removes a ParamLoggerDataGrid row when a logg entry is removed from the logg
        ///             list </summary>
        /// <param name="myEntryIDInListParamSetEntry"> The listentry id in the ParamSetEntry list. </param>
        /// ---------------------------------------------------------------------
        private void RemoveDataGridRow(int myEntryIDInListParamSetEntry)
        {

            // When no row has that ID, nothing is removed.
            DataRow[] row = dataTable.Select("EntryID =" + myEntryIDInListParamSetEntry.ToString());
            if (row.Count() > 0)
            {
                var rowIndex = dataTable.Rows.IndexOf(row.First());
                // Removing from Rows deletes the row outright rather than marking it as deleted,
                // so it leaves the view at once.
                dataTable.Rows.RemoveAt(rowIndex);
            }
        }

        /// ---------------------------------------------------------------------
        /// <summary>   Add a column in the ParamLoggerDataGrid </summary>
        /// <param name="myIndexInParamList">   The my index in the ColumnNames Resource string list. </param>
        /// ---------------------------------------------------------------------
        private void AddDataGridColumn(int myIndexInParamList)
        {
            DataGridTextColumn dataGridTextColumn = new DataGridTextColumn();
            Label localLabelName = new Label();
            // The header is a Label bound to the translator, so it follows language changes
            // without rebuilding the column.
            localLabelName.SetBinding(ContentControl.ContentProperty, LanguageHelper.GetTranslatorBinding(m_astrColumnHeader[myIndexInParamList]));
            dataGridTextColumn.Header = localLabelName;
            dataGridTextColumn.IsReadOnly = true;
            dataGridTextColumn.MinWidth = 20;
            // DisplayIndex is set only while it is within the current column count; otherwise the
            // column is appended at the end. For example, with columns 0, 1 and 3 shown,
            // re-checking 2 places it at position 2.
            if (myIndexInParamList < this.ParamLoggerDataGrid.Columns.Count)
            {
                dataGridTextColumn.DisplayIndex = myIndexInParamList;
            }
            dataGridTextColumn.Binding = new Binding(myIndexInParamList.ToString());
            
            this.ParamLoggerDataGrid.Columns.Add(dataGridTextColumn);
        }

        /// ---------------------------------------------------------------------
        /// <summary>   Remove a colomn from the ParamLoggerDataGrid </summary>
        /// <param name="myIndexInParamList">   The my index in the ColumnNames Resource string list. </param>
        /// ---------------------------------------------------------------------
        private void RemoveDataGridColumn(int myIndexInParamList)
        {
            foreach (DataGridColumn column in this.ParamLoggerDataGrid.Columns)
            {
                // Columns are matched by header text against the current translation, so this
                // relies on the header binding already showing the current language.
                if (((Label)column.Header).Content.ToString() == App.MyLanguageHandler.GetLocalizedString(m_astrColumnHeader[myIndexInParamList]))
                {
                    this.ParamLoggerDataGrid.Columns.Remove(column);
                    // Returning right after Remove ends the foreach before it can advance over the
                    // modified Columns collection, which would throw; it also removes only the
                    // first matching column.
                    return;
                }
            }
        }

        /// ---------------------------------------------------------------------
        /// <summary>   Set data row slink. </summary>
        /// <param name="oParam">               The parameter. </param>
        /// <param name="nTurn">                The n turn. Level of the nested SLink param. turn=0 is
        ///                                     root,unused </param>
        /// <param name="listStringAndId">      The list string and identifier. </param>
        /// <param name="oDataRow">             The data row. </param>
        /// <param name="k">                    zero-based index of the column number. </param>
        ///
        /// <returns>   Returns the listID to be tested with the next param </returns>
        /// ---------------------------------------------------------------------
        private List<LinkReferencePart> SetDataRowSLink(Param oParam, int nTurn, List<LinkReferencePart> listStringAndId, DataRow oDataRow, int k)
        {
            List<LinkReferencePart> listStringAndIDNext = null;
            LinkShort strSLink;
            string strSLinkName = null;
            if ((oParam == null) || (oDataRow == null))
            {
                // Returns before appending anything, so no line is added to the cell for this
                // turn.
                return null;
            }
            strSLink = (LinkShort)oParam.GetValue();
            if (strSLink == null)
            {
                return null;
            }
            if (listStringAndId != null)
            {
                foreach (LinkReferencePart stringAndId in listStringAndId)
                {
                    // First choice: a reference part whose link is the parent within the same
                    // instance; second choice below: any parent link; last resort: descend nTurn
                    // levels of the param's own reference, taking the first part at each level.
                    if (strSLink.IsParrantLinkSameInstance(stringAndId.m_oLink))
                    {// Get the match in the same intance for a subdevice
                        // Texts starting with "L" are treated as resource keys and translated; any
                        // other text is shown as it is.
                        if (stringAndId.m_strText.StartsWith("L"))
                        {
                            strSLinkName = App.MyLanguageHandler.GetLocalizedString(stringAndId.m_strText);
                        }
                        else
                        {
                            strSLinkName = stringAndId.m_strText;
                        }
                        listStringAndIDNext = stringAndId.m_listStringAndID;
                        break;
                    }
                }
                if (strSLinkName == null)
                {
                    foreach (LinkReferencePart stringAndId in listStringAndId)
                    {
                        //Get the first mach linksamevalue?
                        if (strSLink.IsParrantLink(stringAndId.m_oLink))
                        {
                            if (stringAndId.m_strText.StartsWith("L"))
                            {
                                strSLinkName = App.MyLanguageHandler.GetLocalizedString(stringAndId.m_strText);
                            }
                            else
                            {
                                strSLinkName = stringAndId.m_strText;
                            }
                            listStringAndIDNext = stringAndId.m_listStringAndID;
                            break;
                        }
                    }
                }
                if (strSLinkName == null)
                {
                    List<LinkReferencePart> listStringAndIDthis = oParam.GetLinkReference(strSLink);
                    // Descends min(nTurn, 3) levels, always taking the first part. With nTurn 0 no
                    // level is descended; with nTurn 2 it takes first().children twice. An empty
                    // or null level stops the search with no name.
                    for (int i = 0; i < 3; i++)
                    {//For nested SLink params, have to look into the deeper nested level to find the match param entry
                        if (nTurn <= i)
                        {//ever case at least 1 turn.
                            break;
                        }
                        if ((listStringAndIDthis != null) && (listStringAndIDthis.Count > 0))
                        {
                            listStringAndIDthis = (listStringAndIDthis.First()).m_listStringAndID;
                        }
                        else
                        {
                            listStringAndIDthis = null;
                        }
                    }
                    if ((listStringAndIDthis != null) && (listStringAndIDthis.Count > 0))
                    {//For nested SLink, the designed param must have been done enought turns toifind it.
                        LinkReferencePart stringAndId = listStringAndIDthis.First();
                        if (stringAndId.m_strText.StartsWith("L"))
                        {
                            strSLinkName = App.MyLanguageHandler.GetLocalizedString(stringAndId.m_strText);
                        }
                        else
                        {
                            strSLinkName = stringAndId.m_strText;
                        }
                        listStringAndIDNext = stringAndId.m_listStringAndID;
                    }
                }
            }
            if ((strSLinkName == null) || (strSLinkName.Length <= 0))
            {//In case of not found, use a blank name
                strSLinkName = " ";    // Spaces are needed, otherwise problem with Visibility!
            }

            // The first line is written without a leading newline; later lines are joined with
            // '\n'.
            if ((string)oDataRow[k.ToString()] == "")
            {
                oDataRow[k.ToString()] = oDataRow[k.ToString()]?.ToString() + strSLinkName;
            }
            else
            {
                oDataRow[k.ToString()] = oDataRow[k.ToString()]?.ToString() + Convert.ToString('\n') + strSLinkName;
            }
            // Returns the children of the matched part, or null when nothing matched; a null list
            // makes the next turn append only the blank name.
            return listStringAndIDNext;
        }

        #endregion      // Construction of dynamic content of the control

        #region Event handlers

        /// --------------------------------------------------------------------------------
        /// <summary>   Context menu item unchecked. </summary>
        /// <param name="sender">   Source of the event. </param>
        /// <param name="e">        Routed event information. </param>
        /// --------------------------------------------------------------------------------
        private void ContextMenuItem_Unchecked(object sender, RoutedEventArgs e)
        {
            RemoveDataGridColumn((int)((MenuItem)sender).Tag);
        }

        /// --------------------------------------------------------------------------------
        /// <summary>   Context menu item checked. </summary>
        /// <param name="sender">   Source of the event. </param>
        /// <param name="e">        Routed event information. </param>
        /// --------------------------------------------------------------------------------
        private void ContextMenuItem_Checked(object sender, RoutedEventArgs e)
        {
            AddDataGridColumn((int)((MenuItem)sender).Tag);
        }

        /// --------------------------------------------------------------------------------
        /// <summary>   Data logger data grid selected cells changed. </summary>
        /// <param name="sender">   Source of the event. </param>
        /// <param name="e">        Selected cells changed event information. </param>
        /// --------------------------------------------------------------------------------
        private void ParamLoggerDataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            ulong myCounterEntry;
            int? entryIndex;

            // Only DataRowView items carry a counter to look up; any other selection leaves the
            // date label as it is.
            if ((this.ParamLoggerDataGrid.SelectedItem != null) && (this.ParamLoggerDataGrid.SelectedItem.GetType() == typeof(DataRowView)))
            {
                var selectedRowData = ((DataRowView)this.ParamLoggerDataGrid.SelectedItem).Row; //create a data row from selected item
                // The counter column is typed int, so the boxed value must be unboxed as int
                // before widening; a direct (ulong) cast of the boxed int would throw
                // InvalidCastException.
                myCounterEntry = (ulong)(int)selectedRowData.ItemArray[0];                      // get the first column = index

                entryIndex = currentChangeHistory.listParamChangeEntry                          // Get the index of the entry based on the intEntryID of that entry
                   .Select((item, i) => new { Item = item, Index = (int?)i })
                   .Where(pair => pair.Item.intEntryID == (long)myCounterEntry)
                   .Select(pair => pair.Index)
                   .First();

                if (entryIndex != null)
                {
                    UpdateContent((int)entryIndex);
                }
            }
        }

        /// ---------------------------------------------------------------------
        /// <summary>   Event handler called when the datalogger is changed. </summary>
        /// <param name="sender">   Source of the event. </param>
        /// <param name="e">        Event information. </param>
        /// ---------------------------------------------------------------------
        private void CurrentChangeHistory_ChangeHistoryChanged(object sender, EventArgs e)
        {
            try
            {
                Thread thread = new Thread(delegate () 
                { 
                    // All DataTable and grid changes are posted to the UI Dispatcher. BeginInvoke
                    // queues the work and does not wait, so exceptions thrown inside the lambda
                    // are not caught by the catch below; that catch only covers creating and
                    // starting the thread.
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                    {
                        // Update the list
                        if (((GartarioWCFLibrary.Model.ChangeHistory.ChangeHistoryEventArgs)e).info == "ChangeHistoryEntryAdded")
                        {
                            AddDataGridRow(((GartarioWCFLibrary.Model.ChangeHistory.ChangeHistoryEventArgs)e).entryID);
                        }
                        else if (((GartarioWCFLibrary.Model.ChangeHistory.ChangeHistoryEventArgs)e).info == "ChangeHistoryEntryRemoved")
                        {
                            RemoveDataGridRow(((GartarioWCFLibrary.Model.ChangeHistory.ChangeHistoryEventArgs)e).entryID);
                        }
                        else if (((GartarioWCFLibrary.Model.ChangeHistory.ChangeHistoryEventArgs)e).info == "ChangeHistoryEntryCleared")
                        {
                            // Only the grid rows are cleared; the date label keeps its previous
                            // text.
                            dataTable.Clear();
                        }
                        
                        // Update the view to show the latest possible entry if autoupdate is checked
                        if ((this.ParamLoggerViewContentUpdateButton.IsChecked == true) || (currentChangeHistory.listParamChangeEntry.Count == 0))
                        {
                            int intListIndex = this.ParamLoggerDataGrid.Items.Count;
                            if (intListIndex > 0)
                            {
                                this.ParamLoggerDataGrid.SelectedItem = this.ParamLoggerDataGrid.Items[intListIndex - 1];
                                this.ParamLoggerDataGrid.ScrollIntoView(this.ParamLoggerDataGrid.SelectedItem);
                            }
                        }

                    }));
                });
                // Each change event starts a new thread whose only work is to post the update to
                // the Dispatcher.
                thread.Name = "ParamLoggerChangedThread " + DateTime.Now.ToString();
                thread.Start();
            }
            catch (System.Exception Exc)
            {
                System.Console.WriteLine("WPFClient: ParamLoggerViewContent Changed Exception: " + Exc.Message);
            }
        }

        /// ---------------------------------------------------------------------
        /// <summary>   Event handler called when the update button is checked. </summary>
        /// <param name="sender">   Source of the event. </param>
        /// <param name="e">        Event information. </param>
        /// ---------------------------------------------------------------------
        private void ParamLoggerViewContentUpdateButton_Checked(object sender, RoutedEventArgs e)
        {
            // Only the look changes here; the auto-follow step reads IsChecked directly when a
            // change event arrives.
            ParamLoggerViewContentUpdateButton.Foreground = Brushes.Green;
            ParamLoggerViewContentUpdateButton.FontWeight = FontWeights.Bold;
        }

        /// ---------------------------------------------------------------------
        /// <summary>   Event handler called when the update button is unchecked. </summary>
        /// <param name="sender">   Source of the event. </param>
        /// <param name="e">        Event information. </param>
        /// ---------------------------------------------------------------------
        private void ParamLoggerViewContentUpdateButton_Unchecked(object sender, RoutedEventArgs e)
        {
            ParamLoggerViewContentUpdateButton.Foreground = Brushes.Black;
            ParamLoggerViewContentUpdateButton.FontWeight = FontWeights.Normal;
        }

        /// ---------------------------------------------------------------------
        /// <summary>   Event handler called when the language is changed. </summary>
        /// <param name="sender">   Source of the event. </param>
        /// <param name="e">        Event information. </param>
        /// ---------------------------------------------------------------------
        private void ParamLoggerViewContent_LanguageChanged(object sender, Language.LanguageUpdatedArgs e)
        {
            this.ParamLoggerDataGrid.Language = XmlLanguage.GetLanguage(App.MyLanguageHandler.CurrentLanguageCode);
            dataTable.Locale = new CultureInfo(App.MyLanguageHandler.CurrentLanguageCode);
            // Cell texts are translated and formatted when rows are filled, so the table is
            // cleared and refilled in the new language, and the date label is redrawn for the last
            // shown entry.
            dataTable.Clear();
            FillDataTable();
            UpdateContent(currentDataEntryIndex);
        }

        private void ParamLoggerViewContent_Unloaded(object sender, RoutedEventArgs e)
        {
            App.MyLanguageHandler.LanguageChanged -= new Language.LanguageHandler.LanguageUpdatedHandler(ParamLoggerViewContent_LanguageChanged);
            currentChangeHistory.ChangeHistoryChanged -= new EventHandler(CurrentChangeHistory_ChangeHistoryChanged);
            m_bHandlersDetached = true;
        }

        private void ParamLoggerViewContent_Loaded(object sender, RoutedEventArgs e)
        {
            if (m_bHandlersDetached)
            {
                m_bHandlersDetached = false;
                App.MyLanguageHandler.LanguageChanged += new Language.LanguageHandler.LanguageUpdatedHandler(ParamLoggerViewContent_LanguageChanged);
                currentChangeHistory.ChangeHistoryChanged += new EventHandler(CurrentChangeHistory_ChangeHistoryChanged);
                ParamLoggerViewContent_LanguageChanged(this, null);
            }
        }

        /// <summary>
        /// Makes a copy of the current param.
        /// </summary>
        /// <param name="myLink"></param>
        /// <returns></returns>
        private Param GetCurrentParamClone(Link myLink)
        {
            // The location is read from the SubDevice at call time, not taken from the
            // CurrentLocation captured at construction.
            return new GartarioWCFLibrary.Model.Param(App.MyModelAccess.GetParam(((GartarioWCFLibrary.Model.SubDevice)m_oCurrentExplorerItem.Content).strLocation, myLink));
        }

        /// -------------------------------------------------------------------------------------------------
        /// <summary>   Event when pushed button "Clear Log Button". </summary>
        /// <param name="sender">   Source of the event. </param>
        /// <param name="e">        Routed event information. </param>
        /// -------------------------------------------------------------------------------------------------
        private void ParamLoggerViewContentClearButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // This only asks the model to clear its history; the table is emptied when the
                // resulting ChangeHistoryEntryCleared event arrives.
                ModelAccessWrapper.ClearChangeHistory(CurrentLocation, currentSubDeviceLink); //Clear the logg entry list in the active SubDevice
            }
            catch (System.Exception Exc)
            {
                System.Console.WriteLine("WPFClient: ParamLoggerViewContent ClearLog Exception: " + Exc.Message);
            }
        }

        #endregion      // Event handlers

        #region Information hiding

        /// <summary>
        /// Returns the explorer item passed to the constructor, not the ParamLoggerView parent.
        /// </summary>
        public ImageTreeViewItem GetParent()
        {
            return m_oCurrentExplorerItem;
        }

        #endregion      // Information hiding
    }
}
