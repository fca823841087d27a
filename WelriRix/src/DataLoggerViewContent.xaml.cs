/*
 * Builds a data-logger grid from a list of parameters: a parameter becomes one grid row whose
 * cells come from a row object chosen by its unit, and a header row is inserted whenever the unit
 * grouping changes from the previous parameter. The constructor stores the lists and the parent
 * view's location, wires the cleanup event, and then builds the grid right away, so the XAML parts
 * must be initialized before BuildDataLoggerViewContent runs. Each row object gets the CleanUp
 * event field by reference. Invoking InitCleanUp raises CleanUp, after which this control's own
 * handler unsubscribes and clears InitCleanUp.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using WelriRix.Language;
using GartarioWCFLibrary.Model;

namespace WelriRix
{
    public partial class DataLoggerViewContent : ContentControl
    {
        /// <summary>
        /// Raised only through FireEventCleanUp. The constructor adds DataLoggerViewContent_CleanUp
        /// to it, and BuildDataLoggerViewContent passes this field by reference to every row object
        /// it creates.
        /// </summary>
        public event EventHandler CleanUp;
        /// <summary>
        /// Parameterless, result-less delegate type for InitCleanUp, so outside code can trigger
        /// cleanup without raising the event itself.
        /// </summary>
        public delegate void initCleanUp();

        /// <summary>
        /// Parameters in display order. The header logic compares each entry with the one before
        /// it, so reordering this list changes where header rows appear.
        /// </summary>
        List<Param> currentParamList;
        List<ParamSetEntry> currentParamSetEntry;

        /// <summary>
        /// Used only in the constructor, to read CurrentLocation.
        /// </summary>
        DataLoggerView ParentDataLoggerView;

        /// <summary>
        /// Read once from the parent view at construction and handed to every row object. A later
        /// change of the parent's CurrentLocation is not seen here.
        /// </summary>
        private string currentLocation;

        /// <summary>
        /// Points at FireEventCleanUp until cleanup has run, then it is null, so a caller must
        /// check it before invoking.
        /// </summary>
        public DataLoggerViewContent.initCleanUp InitCleanUp;


        public DataLoggerViewContent(List<Param> myParamList, List<ParamSetEntry> myParamSetEntryList, DataLoggerView myDataLoggerView)
        {
            // Only these assignments are guarded. A null myDataLoggerView makes the
            // CurrentLocation read throw, which shows an error box and leaves currentLocation
            // null, while construction goes on and the grid is still built.
            try
            {
                currentParamList = myParamList;
                currentParamSetEntry = myParamSetEntryList;
                this.ParentDataLoggerView = myDataLoggerView;
                currentLocation = this.ParentDataLoggerView.CurrentLocation;
            }
            catch (Exception ex) 
            {
                MessageBox.Show("Error in DataLoggerViewContent with Message:" + ex, "Error", MessageBoxButton.OK, MessageBoxImage.Error); 
            }

            // An event can only be raised from inside its class, so this delegate gives other code
            // a way to fire CleanUp.
            InitCleanUp = new initCleanUp(FireEventCleanUp);

            // Must run before the build, which fills DataLoggerContentGrid and sets row spans on
            // the GridSplitter parts declared in the XAML.
            InitializeComponent();
            // Subscribed before the build, so this handler comes ahead of any handler added
            // afterwards and runs first when CleanUp is raised.
            CleanUp += new System.EventHandler(DataLoggerViewContent_CleanUp);
			
			BuildDataLoggerViewContent();
        }
				
        /// <summary>
        /// Removing this handler and clearing InitCleanUp means cleanup can't be triggered again
        /// through InitCleanUp. Removing itself during the call does not stop the other handlers of
        /// that same call, because a delegate's invocation list is fixed when Invoke starts.
        /// </summary>
        private void DataLoggerViewContent_CleanUp(object sender, EventArgs e)
        {
            CleanUp -= new System.EventHandler(DataLoggerViewContent_CleanUp);
            InitCleanUp = null;
        }

        /// <summary>
        /// The null check covers an event with no handlers left, where Invoke on null would throw.
        /// </summary>
        private void FireEventCleanUp()
        {
            if (CleanUp != null)
                CleanUp.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Walks currentParamList once, in order, and appends header and content rows to
        /// DataLoggerContentGrid. Nothing here clears the grid first, so each call adds to the rows
        /// already present. A header row appears when i is 0, when the parameter's special-group
        /// status differs from the previous one, or when both are special but their units differ.
        /// Two neighbouring parameters of the same special unit therefore share one header.
        /// </summary>
        public void BuildDataLoggerViewContent()
        {
            // Grid row index for the next cells. It is advanced after the remaining header labels
            // or a content row are placed, not when the Symbol/Name header row definition is
            // added.
            int rowNumber = 0;

            try
            {
                // Example: A and B with units outside the special group, then C with
                // INFOTEXT_PERCENT_NAMED_SELECTION, then D with ERROR_NAMED_BIT. A gets headers
                // Symbol to Max in row 0 and its cells in row 1. B needs no header and goes in row
                // 2. C follows a non-special entry, so row 3 holds the Symbol, Name and Selection
                // headers and row 4 its cells. D has a different special unit, so row 5 holds the
                // Code header and row 6 its cells.
                for (int i = 0; i < currentParamList.Count; i++)
                {
                    Param myParam = currentParamList[i];
                    // Null entries add nothing and leave rowNumber unchanged.
                    if (myParam != null)
                    {
                        /* If the current Parameter has Specific-Unit with a different Group comparing to the previous Parameter, a Row with Grid Headers will be rendered in the Grid */
                        if (i == 0 || 

                            ((myParam.oProperty.IsPropertyUnitInSpecialGroup()  && !currentParamList[i-1].oProperty.IsPropertyUnitInSpecialGroup()) ||
                            (!myParam.oProperty.IsPropertyUnitInSpecialGroup()  &&  currentParamList[i - 1].oProperty.IsPropertyUnitInSpecialGroup()) ||
                            (myParam.oProperty.IsPropertyUnitInSpecialGroup()   && currentParamList[i - 1].oProperty.IsPropertyUnitInSpecialGroup() 
                                                                               && myParam.oProperty.oUnit != currentParamList[i-1].oProperty.oUnit)))
                        {

                            // One auto-height row definition serves the whole header row. Only
                            // Symbol and Name are placed here, and rowNumber stays put, so the
                            // unit-specific branch below adds its own header labels into this same
                            // row and then advances.
                            RowDefinition headerRow = new RowDefinition();
                            headerRow.Height = GridLength.Auto;
                            DataLoggerContentGrid.RowDefinitions.Add(headerRow);

                            Label symbol = CreateLabelWithBinding("ParamContentViewSymbol");
                            // FindResource throws when the style key can't be found. That
                            // exception lands in the catch below and ends the build.
                            symbol.Style = (Style)this.FindResource("DataLoggerContentGridHeaderStyle");
                            DataLoggerContentGrid.Children.Add(symbol);
                            Grid.SetRow(symbol, rowNumber);
                            Grid.SetColumn(symbol, 0);

                            Label name = CreateLabelWithBinding("ParamContentViewName");
                            name.Style = (Style)this.FindResource("DataLoggerContentGridHeaderStyle");
                            DataLoggerContentGrid.Children.Add(name);
                            Grid.SetRow(name, rowNumber);
                            Grid.SetColumn(name, 1);

                        }

                        /* If the current Parameter has a Unit outside the special Group, the Value, Min and Max columns will be rendered after the Row with Grid Headers has been rendered */
                        if (myParam.oProperty.IsPropertyUnitInSpecialGroup() == false)
                        {
                            // Here the parameter is not special, so this reduces to i == 0 or a
                            // special predecessor, which are exactly the cases where the block
                            // above opened the header row.
                            if (i == 0 ||  /* show header only if it's the first entry in list or any other ... */

                            ((myParam.oProperty.IsPropertyUnitInSpecialGroup()   && !currentParamList[i - 1].oProperty.IsPropertyUnitInSpecialGroup()) ||
                            (!myParam.oProperty.IsPropertyUnitInSpecialGroup()   &&  currentParamList[i - 1].oProperty.IsPropertyUnitInSpecialGroup()) ||
                            (myParam.oProperty.IsPropertyUnitInSpecialGroup()    &&  currentParamList[i - 1].oProperty.IsPropertyUnitInSpecialGroup()
                                                                                && myParam.oProperty.oUnit != currentParamList[i-1].oProperty.oUnit)))
                            {
                                // Value, Min and Max headers take columns 2 to 4, beside Symbol
                                // and Name in columns 0 and 1.
                                Label value = CreateLabelWithBinding("ParamContentViewValue");
                                value.Style = (Style)this.FindResource("DataLoggerContentGridHeaderStyle");
                                DataLoggerContentGrid.Children.Add(value);
                                Grid.SetRow(value, rowNumber);
                                Grid.SetColumn(value, 2);

                                Label min = CreateLabelWithBinding("ParamContentViewMin");
                                min.Style = (Style)this.FindResource("DataLoggerContentGridHeaderStyle");
                                DataLoggerContentGrid.Children.Add(min);
                                Grid.SetRow(min, rowNumber);
                                Grid.SetColumn(min, 3);

                                Label max = CreateLabelWithBinding("ParamContentViewMax");
                                max.Style = (Style)this.FindResource("DataLoggerContentGridHeaderStyle");
                                DataLoggerContentGrid.Children.Add(max);
                                Grid.SetRow(max, rowNumber);
                                Grid.SetColumn(max, 4);

                                // Moves past the header row so the content cells below land in the
                                // next row.
                                rowNumber++;
                            }


                            // Each content row gets its own auto-height definition, added before
                            // its cells are placed so the Grid.SetRow index exists.
                            RowDefinition contentRow = new RowDefinition();
                            contentRow.Height = GridLength.Auto;
                            DataLoggerContentGrid.RowDefinitions.Add(contentRow);

                            // CleanUp is passed by reference, so the row object can change this
                            // control's handler list rather than a copy of it.
                            DataRow_ValueMinMax vm = new DataRow_ValueMinMax(myParam, currentLocation, this, ref CleanUp, true);

                            // Cells go in columns 0 to 4 in the same order as the header labels:
                            // Symbol, Name, Value, Min, Max.
                            DataLoggerContentGrid.Children.Add(vm.Symbol);
                            Grid.SetRow(vm.Symbol, rowNumber);
                            Grid.SetColumn(vm.Symbol, 0);

                            DataLoggerContentGrid.Children.Add(vm.Name);
                            Grid.SetRow(vm.Name, rowNumber);
                            Grid.SetColumn(vm.Name, 1);

                            DataLoggerContentGrid.Children.Add(vm.Value);
                            Grid.SetRow(vm.Value, rowNumber);
                            Grid.SetColumn(vm.Value, 2);

                            DataLoggerContentGrid.Children.Add(vm.Min);
                            Grid.SetRow(vm.Min, rowNumber);
                            Grid.SetColumn(vm.Min, 3);

                            DataLoggerContentGrid.Children.Add(vm.Max);
                            Grid.SetRow(vm.Max, rowNumber);
                            Grid.SetColumn(vm.Max, 4);
                            rowNumber++;
                        }

                        /* If the current Parameter has a Unit of a special Group which demands for specific-value handling */
                        else
                        {
                            if (myParam.oProperty.IsPropertyUnitInSpecialGroup())
                            {
                                // Each special unit picks its row type and its header label. The
                                // header test repeats the one above, which here reduces to i == 0,
                                // a non-special predecessor, or a predecessor with a different
                                // unit.
                                switch (myParam.oProperty.oUnit)
                                {
                                    // These units get no content row. At most the Symbol/Name
                                    // header placed above is added, and rowNumber is not advanced,
                                    // so the next parameter's cells start in that same row index.
                                    case PropertyUnit.NONE:
                                    case PropertyUnit.NAMED_NUMBER:
                                    case PropertyUnit.HWADC_NAMED_NUMBER:
                                    case PropertyUnit.PERCENT_NAMED_PERCENT:
                                    case PropertyUnit.GROUP_NAMED_GROUP:
                                    case PropertyUnit.RAMPSELECTION_NAMED_CHANNEL:
                                    case PropertyUnit.USERLEVEL_NAMED_LEVEL:
                                    case PropertyUnit.ON_OFF_NAMED_BOOLEAN:
                                        break;

                                    case PropertyUnit.INFOTEXT_PERCENT_NAMED_SELECTION:

                                        // True exactly when the Symbol/Name header was opened
                                        // above, so the Selection label completes that header row.
                                        if (i == 0 ||

                                        ((myParam.oProperty.IsPropertyUnitInSpecialGroup() && !currentParamList[i - 1].oProperty.IsPropertyUnitInSpecialGroup()) ||
                                        (!myParam.oProperty.IsPropertyUnitInSpecialGroup() && currentParamList[i - 1].oProperty.IsPropertyUnitInSpecialGroup()) ||
                                        (myParam.oProperty.IsPropertyUnitInSpecialGroup() && currentParamList[i - 1].oProperty.IsPropertyUnitInSpecialGroup()
                                                                             && myParam.oProperty.oUnit != currentParamList[i-1].oProperty.oUnit)))
                                        {
                                            Label selection = CreateLabelWithBinding("ParamContentViewSelection");
                                            selection.Style = (Style)this.FindResource("DataLoggerContentGridHeaderStyle");
                                            DataLoggerContentGrid.Children.Add(selection);
                                            Grid.SetRow(selection, rowNumber);
                                            // Spanning 3 columns from column 2 covers columns 2 to
                                            // 4, the width used for Value, Min and Max in
                                            // non-special rows.
                                            Grid.SetColumnSpan(selection, 3);
                                            Grid.SetColumn(selection, 2);

                                            rowNumber++;
                                        }

                                        RowDefinition contentRow = new RowDefinition();
                                        contentRow.Height = GridLength.Auto;
                                        DataLoggerContentGrid.RowDefinitions.Add(contentRow);

                                        // The combo-box row yields three cells. Its Selection cell
                                        // takes the same three-column span as its header.
                                        DataRow_ComboBox vt = new DataRow_ComboBox(myParam, currentLocation, this, ref CleanUp, true);

                                        DataLoggerContentGrid.Children.Add(vt.Symbol);
                                        Grid.SetRow(vt.Symbol, rowNumber);
                                        Grid.SetColumn(vt.Symbol, 0);

                                        DataLoggerContentGrid.Children.Add(vt.Name);
                                        Grid.SetRow(vt.Name, rowNumber);
                                        Grid.SetColumn(vt.Name, 1);

                                        DataLoggerContentGrid.Children.Add(vt.Selection);
                                        Grid.SetRow(vt.Selection, rowNumber);
                                        Grid.SetColumnSpan(vt.Selection, 3);
                                        Grid.SetColumn(vt.Selection, 2);

                                        rowNumber++;

                                        break;

                                    // Shows on/off bits in one cell spanning columns 2 to 4, under
                                    // a Status header.
                                    case PropertyUnit.BITS_ON_OFF_NAMED_BITNUMBER:

                                        if (i == 0 ||

                                            ((myParam.oProperty.IsPropertyUnitInSpecialGroup() && !currentParamList[i - 1].oProperty.IsPropertyUnitInSpecialGroup()) ||
                                            (!myParam.oProperty.IsPropertyUnitInSpecialGroup() && currentParamList[i - 1].oProperty.IsPropertyUnitInSpecialGroup()) ||
                                            (myParam.oProperty.IsPropertyUnitInSpecialGroup() && currentParamList[i - 1].oProperty.IsPropertyUnitInSpecialGroup()
                                                                                 && myParam.oProperty.oUnit != currentParamList[i-1].oProperty.oUnit)))
                                        {
                                            // The same Status key is used for
                                            // INFONUMBER_NAMED_INFORMATION. A switch between the
                                            // two units still adds a new header row, because the
                                            // test compares units.
                                            Label status = CreateLabelWithBinding("ParamContentViewStatus");
                                            status.Style = (Style)this.FindResource("DataLoggerContentGridHeaderStyle");
                                            DataLoggerContentGrid.Children.Add(status);
                                            Grid.SetRow(status, rowNumber);
                                            Grid.SetColumnSpan(status, 3);
                                            Grid.SetColumn(status, 2);

                                            rowNumber++;
                                        }

                                        RowDefinition contentRow1 = new RowDefinition();
                                        contentRow1.Height = GridLength.Auto;
                                        DataLoggerContentGrid.RowDefinitions.Add(contentRow1);

                                        // CleanUp goes by reference here too, as with every row
                                        // object in this method.
                                        DataRow_OnOff vo = new DataRow_OnOff(myParam, currentLocation, this, ref CleanUp, true);

                                        DataLoggerContentGrid.Children.Add(vo.Symbol);
                                        Grid.SetRow(vo.Symbol, rowNumber);
                                        Grid.SetColumn(vo.Symbol, 0);

                                        DataLoggerContentGrid.Children.Add(vo.Name);
                                        Grid.SetRow(vo.Name, rowNumber);
                                        Grid.SetColumn(vo.Name, 1);

                                        DataLoggerContentGrid.Children.Add(vo.OnOff);
                                        Grid.SetRow(vo.OnOff, rowNumber);
                                        Grid.SetColumnSpan(vo.OnOff, 3);
                                        Grid.SetColumn(vo.OnOff, 2);

                                        rowNumber++;

                                        break;

                                    // Shows the parameter as a bit field under a Code header,
                                    // again spanning columns 2 to 4.
                                    case PropertyUnit.ERROR_NAMED_BIT:

                                        if (i == 0 ||

                                            ((myParam.oProperty.IsPropertyUnitInSpecialGroup() && !currentParamList[i - 1].oProperty.IsPropertyUnitInSpecialGroup()) ||
                                            (!myParam.oProperty.IsPropertyUnitInSpecialGroup() && currentParamList[i - 1].oProperty.IsPropertyUnitInSpecialGroup()) ||
                                            (myParam.oProperty.IsPropertyUnitInSpecialGroup() && currentParamList[i - 1].oProperty.IsPropertyUnitInSpecialGroup()
                                                                             && myParam.oProperty.oUnit != currentParamList[i-1].oProperty.oUnit)))
                                        {
                                            Label code = CreateLabelWithBinding("ParamContentViewCode");
                                            code.Style = (Style)this.FindResource("DataLoggerContentGridHeaderStyle");
                                            DataLoggerContentGrid.Children.Add(code);
                                            Grid.SetRow(code, rowNumber);
                                            Grid.SetColumnSpan(code, 3);
                                            Grid.SetColumn(code, 2);

                                            rowNumber++;
                                        }

                                        RowDefinition contentRow2 = new RowDefinition();
                                        contentRow2.Height = GridLength.Auto;
                                        DataLoggerContentGrid.RowDefinitions.Add(contentRow2);

                                        // The BitField cell fills columns 2 to 4, with Symbol and
                                        // Name in columns 0 and 1 as in every row.
                                        DataRow_BitField vc = new DataRow_BitField(myParam, currentLocation, this, ref CleanUp, true);

                                        DataLoggerContentGrid.Children.Add(vc.Symbol);
                                        Grid.SetRow(vc.Symbol, rowNumber);
                                        Grid.SetColumn(vc.Symbol, 0);

                                        DataLoggerContentGrid.Children.Add(vc.Name);
                                        Grid.SetRow(vc.Name, rowNumber);
                                        Grid.SetColumn(vc.Name, 1);

                                        DataLoggerContentGrid.Children.Add(vc.BitField);
                                        Grid.SetRow(vc.BitField, rowNumber);
                                        Grid.SetColumnSpan(vc.BitField, 3);
                                        Grid.SetColumn(vc.BitField, 2);

                                        rowNumber++;

                                        break;

                                    // Shows information text in one spanning cell, under the same
                                    // Status header key as the on/off bits.
                                    case PropertyUnit.INFONUMBER_NAMED_INFORMATION:

                                        if (i == 0 ||

                                        ((myParam.oProperty.IsPropertyUnitInSpecialGroup() && !currentParamList[i - 1].oProperty.IsPropertyUnitInSpecialGroup()) ||
                                        (!myParam.oProperty.IsPropertyUnitInSpecialGroup() && currentParamList[i - 1].oProperty.IsPropertyUnitInSpecialGroup()) ||
                                        (myParam.oProperty.IsPropertyUnitInSpecialGroup() && currentParamList[i - 1].oProperty.IsPropertyUnitInSpecialGroup()
                                                                            && myParam.oProperty.oUnit != currentParamList[i-1].oProperty.oUnit)))
                                        {
                                            Label status = CreateLabelWithBinding("ParamContentViewStatus");
                                            status.Style = (Style)this.FindResource("DataLoggerContentGridHeaderStyle");
                                            DataLoggerContentGrid.Children.Add(status);
                                            Grid.SetRow(status, rowNumber);
                                            Grid.SetColumnSpan(status, 3);
                                            Grid.SetColumn(status, 2);

                                            rowNumber++;
                                        }

                                        RowDefinition contentRow3 = new RowDefinition();
                                        contentRow3.Height = GridLength.Auto;
                                        DataLoggerContentGrid.RowDefinitions.Add(contentRow3);

                                        // The InfoSelection cell spans three columns from column
                                        // 2, like the other single-cell special rows.
                                        DataRow_InfoSelection vi = new DataRow_InfoSelection(myParam, currentLocation, this, ref CleanUp, true);

                                        DataLoggerContentGrid.Children.Add(vi.Symbol);
                                        Grid.SetRow(vi.Symbol, rowNumber);
                                        Grid.SetColumn(vi.Symbol, 0);

                                        DataLoggerContentGrid.Children.Add(vi.Name);
                                        Grid.SetRow(vi.Name, rowNumber);
                                        Grid.SetColumn(vi.Name, 1);

                                        DataLoggerContentGrid.Children.Add(vi.InfoSelection);
                                        Grid.SetRow(vi.InfoSelection, rowNumber);
                                        Grid.SetColumnSpan(vi.InfoSelection, 3);
                                        Grid.SetColumn(vi.InfoSelection, 2);

                                        rowNumber++;

                                        break;

                                    // These eight units share the Link row and the Selection
                                    // header. A switch between two of them still adds a header
                                    // row, because their unit values differ, even though the
                                    // header text is the same.
                                    case PropertyUnit.BITS_ON_OFF_NAMED_CHANNEL:
                                    case PropertyUnit.ONSELECTED_OFFUNSELECTED_NAMED_CHANNEL:
                                    case PropertyUnit.ASSIGNED_UNASSIGNED_NAMED_CHANNEL:
                                    case PropertyUnit.RAMPSET_NAMED_RAMPNUMBER:
                                    case PropertyUnit.TYPE_NAMED_MODUL:
                                    case PropertyUnit.GROUPTYPE_NAMED_GROUP:
                                    case PropertyUnit.TYPE_NAMED_DRIVER:
                                    case PropertyUnit.COMMANDSET_NAMED_COMMAND:

                                        if (i == 0 ||

                                            ((myParam.oProperty.IsPropertyUnitInSpecialGroup() && !currentParamList[i - 1].oProperty.IsPropertyUnitInSpecialGroup()) ||
                                            (!myParam.oProperty.IsPropertyUnitInSpecialGroup() && currentParamList[i - 1].oProperty.IsPropertyUnitInSpecialGroup()) ||
                                            (myParam.oProperty.IsPropertyUnitInSpecialGroup() && currentParamList[i - 1].oProperty.IsPropertyUnitInSpecialGroup()
                                                                            && myParam.oProperty.oUnit != currentParamList[i-1].oProperty.oUnit)))
                                        {
                                            Label selection = CreateLabelWithBinding("ParamContentViewSelection");
                                            selection.Style = (Style)this.FindResource("DataLoggerContentGridHeaderStyle");
                                            DataLoggerContentGrid.Children.Add(selection);
                                            Grid.SetRow(selection, rowNumber);
                                            Grid.SetColumnSpan(selection, 3);
                                            Grid.SetColumn(selection, 2);

                                            rowNumber++;
                                        }

                                        RowDefinition contentRow4 = new RowDefinition();
                                        contentRow4.Height = GridLength.Auto;
                                        DataLoggerContentGrid.RowDefinitions.Add(contentRow4);

                                        // The link row's Selection cell spans columns 2 to 4, like
                                        // its header label above.
                                        DataRow_Link vl = new DataRow_Link(myParam, currentLocation, this, ref CleanUp, true);

                                        DataLoggerContentGrid.Children.Add(vl.Symbol);
                                        Grid.SetRow(vl.Symbol, rowNumber);
                                        Grid.SetColumn(vl.Symbol, 0);

                                        DataLoggerContentGrid.Children.Add(vl.Name);
                                        Grid.SetRow(vl.Name, rowNumber);
                                        Grid.SetColumn(vl.Name, 1);

                                        DataLoggerContentGrid.Children.Add(vl.Selection);
                                        Grid.SetRow(vl.Selection, rowNumber);
                                        Grid.SetColumnSpan(vl.Selection, 3);
                                        Grid.SetColumn(vl.Selection, 2);

                                        rowNumber++;

                                        break;

                                    // A special unit not listed above adds no content row and
                                    // leaves rowNumber unchanged, the same as the first group of
                                    // cases.
                                    default:

                                        break;
                                }
                            }

                            else
                            {
                                MessageBox.Show("Error: No plausible UNIT found in Parameter: " + myParam.strSymbol + " with Link: " + myParam.oLink);
                                if (i == 0 ||

                                    ((myParam.oProperty.IsPropertyUnitInSpecialGroup() && !currentParamList[i - 1].oProperty.IsPropertyUnitInSpecialGroup()) ||
                                    (!myParam.oProperty.IsPropertyUnitInSpecialGroup() && currentParamList[i - 1].oProperty.IsPropertyUnitInSpecialGroup()) ||
                                    (myParam.oProperty.IsPropertyUnitInSpecialGroup() && currentParamList[i - 1].oProperty.IsPropertyUnitInSpecialGroup()
                                                                        && myParam.oProperty.oUnit != currentParamList[i-1].oProperty.oUnit)))
                                {
                                    rowNumber++;
                                }
                            }
                        }
                    }
                }                
            }
            catch (Exception e)
            {
                // Any exception ends the loop. Rows added before it stay in the grid, and the
                // splitter spans below are still set.
                Console.WriteLine("WPFClient: DataLoggerViewContent Build Exception" + e);
            }

            // Every row added here gets at least two children, so the child count is never below
            // the number of those rows, and WPF limits a row span to the rows that exist. Each of
            // the four splitters therefore reaches down through the built rows.
            GridSplitter1.SetValue(Grid.RowSpanProperty, DataLoggerContentGrid.Children.Count);
            GridSplitter2.SetValue(Grid.RowSpanProperty, DataLoggerContentGrid.Children.Count);
            GridSplitter3.SetValue(Grid.RowSpanProperty, DataLoggerContentGrid.Children.Count);
            GridSplitter4.SetValue(Grid.RowSpanProperty, DataLoggerContentGrid.Children.Count);
        }


        /// <summary>
        /// Header labels get their text through a binding instead of a fixed string, so the
        /// translator binding decides what the text shows.
        /// </summary>
        private static Label CreateLabelWithBinding(string myStringToTranslate)
        {
            Label myLabel = new Label();
            // The key is passed to LanguageHelper.GetTranslatorBinding. Every header label in this
            // class is made here, and each one is styled by its caller.
            myLabel.SetBinding(Label.ContentProperty, LanguageHelper.GetTranslatorBinding(myStringToTranslate));

            return myLabel;
        }
    }
}
