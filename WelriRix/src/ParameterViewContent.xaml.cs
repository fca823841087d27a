/*
 * Builds a parameter grid for one explorer tree item on a worker thread. A synchronous UI-thread
 * step first flattens the selected SubDevice, GroupParamAssembly or ParamAssembly into a typed
 * list. The worker then walks that list and marshals each grid row, header and data-row control
 * onto the UI thread, with a shared row counter tying each placed control to the row definition
 * added just before it. Cleanup runs through InitCleanUp, which raises the CleanUp event the data
 * rows receive by reference. The unload handler triggers that cleanup when the owning view reports
 * AtClosing, and it also drops the tree item's view reference.
 */
#region Imports

using GartarioWCFLibrary.Model;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Collections.Generic;
using WelriRix.Language;

#endregion Imports


namespace WelriRix
{
    /// <summary>
    /// Interaction logic of the ParameterViewContent. 
    /// This class is responsible for the Content in the ParameterView. 
    /// </summary>
    public partial class ParameterViewContent : ContentControl
    {
        #region Local variables

        /// <summary>
        /// Tree item whose Content decides what gets built: a SubDevice or GroupParamAssembly with
        /// children, or a single ParamAssembly. Any other content, or a device or group without
        /// children, leaves the grid empty. GetParent returns it, and it is read on the UI thread
        /// during the build.
        /// </summary>
        private ImageTreeViewItem CurrentParamExplorerItem;
        /// <summary>
        /// Owning view. Its GetParent() result supplies the device location (its Content as a
        /// Device) and the SubDevice title source (its Parent as an ImageTreeViewItem). Its
        /// AtClosing flag gates cleanup on unload.
        /// </summary>
        private ParameterView ParentParameterView;

        /// <summary>
        /// Delegate for CleanUp method.
        /// </summary>
        public delegate void initCleanUp();
        /// <summary>
        /// Instance of initClean Delegate.
        /// </summary>
        public initCleanUp InitCleanUp;

        /// <summary>
        /// Tags each list entry with the type it was added as, so the build loop picks a rendering
        /// branch by ObjectType alone. It is a value type, so List.Add stores a copy and one local
        /// can be refilled and added again.
        /// </summary>
        private struct ParamListStruct
        {
            /// <summary>
            /// Compared with ==, so only the exact types SubDevice, GroupParamAssembly and
            /// ParamAssembly produce output in the build loop.
            /// </summary>
            public Type ObjectType;
            /// <summary>
            /// The model object itself, cast back to the type named in ObjectType when rendered; a
            /// mismatch throws inside the per-entry try and ends that entry.
            /// </summary>
            public Object ListElement;
        }

        /// <summary>
        /// CleanUp EventHandler
        /// </summary>
        public event EventHandler CleanUp;

        /// <summary>
        /// Device location handed to every data row; stays null when the constructor's lookup
        /// fails.
        /// </summary>
        private String currentLocation;

        /// <summary>
        /// Filled only by BuildParameterViewContent on the UI thread. Entries are only
        /// appended, and their order is the order of sections in the grid.
        /// </summary>
        private List<ParamListStruct> ParamAssemblyList = new List<ParamListStruct>();

        #endregion Local variables

        #region Constructors

        /// <summary>
        /// ParameterViewContent controller.
        /// </summary>
        /// <param name="myParamExplorerItem">ImageTreeViewItem in the ParameterExplorer containing the ParamElement.</param>
        /// <param name="myParameterView">ParameterView the ParameterViewContent is initialized.</param>
        public ParameterViewContent(ImageTreeViewItem myParamExplorerItem, ParameterView myParameterView)
        {
            // Wires the public trigger to the private raiser first, so InitCleanUp raises CleanUp
            // until ParameterViewContent_CleanUp clears it.
            InitCleanUp += FireEventCleanUp;

            this.InitializeComponent();
            // Both references must be set before BuildParameterViewContent, whose UI-thread step
            // reads CurrentParamExplorerItem right away.
            this.CurrentParamExplorerItem = myParamExplorerItem;
            this.ParentParameterView = myParameterView;

            // Catch errors in Design Mode
            try
            {
                // Reads the location from the owning view's parent item, whose Content must be a
                // Device. A failed cast or a null reference lands in the catch.
                this.currentLocation = ((Device)ParentParameterView.GetParent().Content).strLocation;

            }
            catch
            {
                // Construction continues after the message, with currentLocation left null for
                // every data row created later.
                MessageBox.Show("Can't get location of parameter!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // Removed again by ParameterViewContent_CleanUp, so this subscription has a matching
            // unsubscription.
            ParamContentGrid.PreviewMouseWheel += ParamContentGrid_PreviewMouseWheel;

            // Subscribed before the build, so it sits ahead of any handler attached later through
            // the ref CleanUp passed to the data rows. A delegate's invocation list is fixed when
            // it is raised, so this handler's self-removal does not stop those later handlers in
            // the same raise.
            CleanUp += ParameterViewContent_CleanUp;
            
            // Returns as soon as the worker thread starts, so the grid fills after the constructor
            // has already returned.
            BuildParameterViewContent();
        }

        /// <summary>
        /// Last cleanup step for this control. It detaches the wheel handler and itself, then
        /// clears InitCleanUp so a repeated unload finds nothing to fire.
        /// </summary>
        private void ParameterViewContent_CleanUp(object sender, EventArgs e)
        {
            ParamContentGrid.PreviewMouseWheel -= ParamContentGrid_PreviewMouseWheel;
            CleanUp -= ParameterViewContent_CleanUp;

            // Clearing this while InitCleanUp is still running does not interrupt it, because the
            // running call already holds its delegate; later null checks then skip cleanup.
            this.InitCleanUp = null;
        }

        /// <summary>
        /// Triggers the CleanUp EventHandler.
        /// </summary>
        private void FireEventCleanUp()
        {
            // Null once no handler remains, for example after the last subscriber has removed
            // itself.
            if (this.CleanUp != null)
            {
                // Reads the field once and invokes that snapshot, so a handler that unsubscribes
                // during the call does not keep the others in the snapshot from running.
                this.CleanUp(this, new EventArgs());
            }
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Cleanup runs only when the owning view reports AtClosing. An unload for any other reason
        /// leaves the handlers, data rows and tree item reference attached. The sender is expected
        /// to be this control.
        /// </summary>
        void ParameterViewContent_Unloaded(object sender, RoutedEventArgs e)
        {
            var myParameterViewContent = sender as ParameterViewContent;

            if (myParameterViewContent.GetParentParameterView().AtClosing == true)
            {
                try
                {
                    // Taken before cleanup so the tree item's view reference can be cleared
                    // afterwards.
                    var myImageTreeViewItem = myParameterViewContent.GetParent();
                    
                    // Detached first so a later unload of the same instance does not run cleanup
                    // again.
                    this.Unloaded -= ParameterViewContent_Unloaded;

                    #region InitCleanUp

                    // Null after an earlier cleanup, because ParameterViewContent_CleanUp clears
                    // it.
                    if (this.InitCleanUp != null)
                    {
                        // Raises CleanUp through FireEventCleanUp. ParameterViewContent_CleanUp,
                        // subscribed in the constructor, runs among its handlers.
                        this.InitCleanUp();
                    }
                    #endregion InitCleanUp
                    
                    // Drops the tree item's reference to its current view, so the item no longer
                    // holds this content.
                    myImageTreeViewItem.m_oCurrentView = null;
                    // Forces a full collection, waits for the finalizers it queued, then collects
                    // again so objects released by those finalizers are reclaimed too.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                }
                catch (Exception ex)
                {
                    // Cleanup exceptions are only written to the console; the unload itself
                    // carries on.
                    Console.WriteLine("WPFClient: ParameterViewContent Unloaded Exception" + ex.ToString());
                }
            }
        }

        #region ParameterViewContent

        /// <summary>
        /// Builds the Parameter View Content
        /// </summary>
        public void BuildParameterViewContent()
        {
            // Runs the whole build on a dedicated thread. Every grid and control change is
            // marshalled with Dispatcher.Invoke, which blocks until done, so the captured
            // rowCounter and ListCounter are read and updated in strict sequence; with BeginInvoke
            // the loop could advance before a delegate read them. Expects one call per instance:
            // neither ParamAssemblyList nor the grid is cleared, so a second call would append the
            // selection again and re-render the earlier entries as well.
            System.Threading.Thread myBuildParameterViewContentThread = new System.Threading.Thread((System.Threading.ThreadStart)delegate
            {
                // Set inside the queued UI callback below, and only when a SubDevice with children
                // is selected. Otherwise it stays null and nothing is closed at the end.
                NotificationWindow myNote = null;

                #region CurrentIconTreeViewItem
                // Flattens the selection into ParamAssemblyList on the UI thread, where the tree
                // item's Items may be read. The worker waits here until the list is complete.
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate
                {
                //Load  all params if a custom device is selected.
                if (CurrentParamExplorerItem.Content.GetType() == typeof(SubDevice)
                    && CurrentParamExplorerItem.Items.Count > 0)
                {
                    // Queued rather than invoked, because ShowDialog blocks until the window
                    // closes; the dialog's nested message loop keeps handling the worker's later
                    // Invoke calls. It is queued at Normal priority ahead of those calls, so it
                    // runs first and myNote is set before the final check.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate
                    {
                        myNote = new NotificationWindow("NotificationWindowLoadingAllParameters", false, false, false, Brushes.LimeGreen);
                        // Owned by the main window so it stays in front of it while modal.
                        myNote.Owner = Application.Current.MainWindow;
                        // Returns only when myNote.Close runs at the end of the build.
                        myNote.ShowDialog();
                    });
                    // Entry order is the SubDevice first, then each direct child ParamAssembly,
                    // and for each qualifying group the group followed by its children. Children
                    // of any other type add nothing.
                    ParamListStruct myParamListElement;

                    myParamListElement.ObjectType = typeof(SubDevice);
                    myParamListElement.ListElement = CurrentParamExplorerItem.Content;
                    // The struct is copied into the list, so refilling the same local for the
                    // children below leaves this entry unchanged.
                    this.ParamAssemblyList.Add(myParamListElement);

                    foreach (ImageTreeViewItem oTreeItem in CurrentParamExplorerItem.Items)
                    {
                        // Exact type match, so subclasses of ParamAssembly are not picked up here.
                        if (oTreeItem.Content.GetType() == typeof(ParamAssembly))
                        {
                            myParamListElement.ObjectType = typeof(ParamAssembly);
                            myParamListElement.ListElement = oTreeItem.Content;
                            this.ParamAssemblyList.Add(myParamListElement);

                        }
                        else if (oTreeItem.Content.GetType() == typeof(GroupParamAssembly)
                                 && oTreeItem.Items.Count > 0
                                 && ((ImageTreeViewItem)oTreeItem.Items[0]).Content.GetType() == typeof(ParamAssembly))
                        {
                            // A group qualifies only when its first child is a ParamAssembly;
                            // every child is then tagged ParamAssembly without checking its own
                            // type. Example: a device with children P1, group G holding P2 and P3,
                            // and P4 yields SubDevice, P1, G, P2, P3, P4.
                            myParamListElement.ObjectType = typeof(GroupParamAssembly);
                            myParamListElement.ListElement = oTreeItem.Content;
                            this.ParamAssemblyList.Add(myParamListElement);

                            // Children go directly after their group in tree order, so the group
                            // title precedes their sections in the grid.
                            foreach (ImageTreeViewItem oGroupedTreeItem in oTreeItem.Items)
                            {
                                myParamListElement.ObjectType = typeof(ParamAssembly);
                                myParamListElement.ListElement = oGroupedTreeItem.Content;
                                this.ParamAssemblyList.Add(myParamListElement);
                            }
                        }
                    }
                }

                //Load  Group params if a Group ParamAssembly is selected.
                else if (CurrentParamExplorerItem.Content.GetType() == typeof(GroupParamAssembly)
                         && CurrentParamExplorerItem.Items.Count > 0)
                {
                    // A selected group with children always adds its own title entry; its children
                    // follow only when the first of them is a ParamAssembly.
                    ParamListStruct myParamListElement;

                    myParamListElement.ObjectType = typeof(GroupParamAssembly);
                    myParamListElement.ListElement = CurrentParamExplorerItem.Content;
                    this.ParamAssemblyList.Add(myParamListElement);

                    // Only the first child is type-checked. A group whose first child is anything
                    // else contributes its title alone.
                    if (((ImageTreeViewItem)CurrentParamExplorerItem.Items[0]).Content.GetType() == typeof(ParamAssembly))
                    {
                        foreach (ImageTreeViewItem oGroupedTreeItem in CurrentParamExplorerItem.Items)
                        {
                            myParamListElement.ObjectType = typeof(ParamAssembly);
                            myParamListElement.ListElement = oGroupedTreeItem.Content;
                            this.ParamAssemblyList.Add(myParamListElement);
                        }
                    }
                }

                //Load Normal ParamAssembly if a normal ParamAssembly is selected.
                else if (CurrentParamExplorerItem.Content.GetType() == typeof(ParamAssembly))
                {
                    // A single selected ParamAssembly yields a one-entry list, which renders as
                    // its title row followed by its parameters.
                    ParamListStruct myParamListElement;

                    myParamListElement.ObjectType = typeof(ParamAssembly);
                    myParamListElement.ListElement = CurrentParamExplorerItem.Content;
                    this.ParamAssemblyList.Add(myParamListElement);
                }
                });
                #endregion

                #region List element iteration

                // ListCounter indexes parameters within the current assembly and is reset by the
                // for loop. rowCounter is the grid row the next control goes into; it only grows,
                // across all entries.
                int ListCounter = 0;
                int rowCounter = 0;
                // The list is complete here because the Invoke above has returned; from now on the
                // worker only reads it.
                foreach (ParamListStruct myParamElement in this.ParamAssemblyList)
                {
                    // Try-catch is for building params on the fly.
                    try
                    {
                        #region SubDevice (deprecated)

                        // Adds one auto-height title row across all five columns. Its label
                        // content is bound to the Text property of the owning view's parent tree
                        // item.
                        if (myParamElement.ObjectType == typeof(SubDevice))
                        {
                            // Create a title row which is the ParamAssembly Text
                            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate
                            {
                                RowDefinition rowDefinitionSubDeviceTitle = new RowDefinition();
                                rowDefinitionSubDeviceTitle.Height = GridLength.Auto;
                                ParamContentGrid.RowDefinitions.Add(rowDefinitionSubDeviceTitle);


                                // Parameter Assembly title - Label
                                Label mySubDeviceTitle = new Label();
                                mySubDeviceTitle.Style = (Style)this.FindResource("ParamContentGridTitleStyle");
                                ParamContentGrid.Children.Add(mySubDeviceTitle);
                                Grid.SetRow(mySubDeviceTitle, rowCounter);
                                // A span of 5 covers the symbol, name, value, min and max columns
                                // used by the data rows.
                                Grid.SetColumnSpan(mySubDeviceTitle, 5);
                                Grid.SetColumn(mySubDeviceTitle, 0);

                                // Binding the Title to the ListElement of the ParameterViewContent.
                                var myBinding = new Binding("Text");
                                // The cast expects that parent to be an ImageTreeViewItem; if it
                                // fails, only this entry is lost.
                                myBinding.Source = (ImageTreeViewItem)(ParentParameterView.GetParent().Parent);
                                mySubDeviceTitle.SetBinding(ContentProperty, myBinding);
                            });
                            // Increment the GRID row Counter.
                            rowCounter++;
                        }
                        #endregion SubDevice

                        #region Parameter Assemblies (Group)

                        // Group entries contribute only a title row. The group's parameters come
                        // from the ParamAssembly entries that follow it in the list.
                        if (myParamElement.ObjectType == typeof(GroupParamAssembly))
                        {
                            // Declared outside the UI delegate so the visibility check below, made
                            // on the worker thread, can collapse the row after it was added.
                            RowDefinition rowDefGroupParamTitle = null;
                            // Create a title row which is the ParamAssembly Text
                            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate
                            {
                                rowDefGroupParamTitle = new RowDefinition();
                                rowDefGroupParamTitle.Height = GridLength.Auto;
                                ParamContentGrid.RowDefinitions.Add(rowDefGroupParamTitle);

                                // GroupParamAssembly title - Label
                                var myGroupParamTitle = CreateLabelWithBinding(
                                    ((GroupParamAssembly)myParamElement.ListElement).strResourceName);
                                // FindResource searches from this control up through the resource
                                // tree and throws when the key is missing.
                                myGroupParamTitle.Style = (Style)this.FindResource("ParamContentGridGroupParamAssemblyStyle");
                                ParamContentGrid.Children.Add(myGroupParamTitle);
                                Grid.SetRow(myGroupParamTitle, rowCounter);
                                Grid.SetColumnSpan(myGroupParamTitle, 5);
                                Grid.SetColumn(myGroupParamTitle, 0);
                            });

                            // A hidden title keeps its row at height 0 instead of being left out,
                            // so rowCounter and the row indexes of all later controls are the same
                            // whether or not the title shows. App.ShowAllParamsDebugSwitch
                            // overrides the check and keeps the row visible.
                            if (!((GroupParamAssembly)(myParamElement.ListElement)).ShowGroupParamAssembly() && !(App.ShowAllParamsDebugSwitch))
                            {
                                // The height change is marshalled because the RowDefinition
                                // belongs to the UI thread.
                                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                (Action)(() => { rowDefGroupParamTitle.Height = new GridLength(0); }));
                            }

                            // Increment the GRID row Counter.
                            rowCounter++;
                        }

                        #endregion Parameter Assemblies

                        #region Parameter Assemblies

                        // Renders the assembly title row, then walks its parameters. A column
                        // header row is inserted whenever a parameter cannot share the previous
                        // one's header, and every parameter gets one data row.
                        if (myParamElement.ObjectType == typeof(ParamAssembly))
                        {

                            // Counted once; the loop below indexes listParam directly up to this
                            // bound.
                            int ListCounterMax = ((ParamAssembly)myParamElement.ListElement).listParam.Count();

                            RowDefinition rowDefTitle = null;
                            // Create a title row which is the ParamAssembly Text
                            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate
                            {
                                // The title row is added before its label, so the row at
                                // rowCounter exists when the label is placed.
                                rowDefTitle = new RowDefinition();
                                rowDefTitle.Height = GridLength.Auto;
                                ParamContentGrid.RowDefinitions.Add(rowDefTitle);

                                // Parameter Assembly title - Label
                                var myParameterAssemblyTitle = CreateLabelWithBinding(
                                    ((ParamAssembly)myParamElement.ListElement).strResourceName);
                                myParameterAssemblyTitle.Style = (Style)this.FindResource("ParamContentGridParamAssemblyStyle");
                                ParamContentGrid.Children.Add(myParameterAssemblyTitle);
                                Grid.SetRow(myParameterAssemblyTitle, rowCounter);
                                Grid.SetColumnSpan(myParameterAssemblyTitle, 5);
                                Grid.SetColumn(myParameterAssemblyTitle, 0);
                            });

                            // Same zero-height rule as the group title: the row stays so later
                            // indexes are unchanged.
                            if (!((ParamAssembly)(myParamElement.ListElement)).ShowParamAssembly() && !(App.ShowAllParamsDebugSwitch))
                            {
                                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                    (Action)(() => { rowDefTitle.Height = new GridLength(0); }));
                            }

                            // Incremet the GRID row counter.
                            rowCounter++;

                            #region Parameters

                            // Each parameter is handled in one synchronous UI call. ListCounter is
                            // a single captured variable, so each delegate sees the right value
                            // only because Invoke waits for it to finish.
                            for (ListCounter = 0; ListCounter < ListCounterMax; ListCounter++)
                            {
                                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate
                                {
                                    // The parameter for this iteration, read inside the delegate
                                    // through the captured ListCounter.
                                    Param oParamElement = ((ParamAssembly)myParamElement.ListElement).listParam[ListCounter];

                                    // Starts a header row for the first parameter, when this
                                    // parameter and the previous one differ in
                                    // IsPropertyUnitInSpecialGroup, or when both are special with
                                    // different units. ListCounter == 0 is tested first so index
                                    // -1 is never read. Example, with N for any non-special unit:
                                    // N, N, PU_SELECT, PU_SELECT, PU_ON_OFF, N opens headers
                                    // before indexes 0, 2, 4 and 5.
                                    if (ListCounter == 0 || (oParamElement.oProperty.IsPropertyUnitInSpecialGroup()
                                        && !((ParamAssembly)myParamElement.ListElement).listParam[ListCounter - 1].oProperty.IsPropertyUnitInSpecialGroup()
                                        || (!oParamElement.oProperty.IsPropertyUnitInSpecialGroup()
                                        && ((ParamAssembly)myParamElement.ListElement).listParam[ListCounter - 1].oProperty.IsPropertyUnitInSpecialGroup()
                                        || (oParamElement.oProperty.IsPropertyUnitInSpecialGroup()
                                        && ((ParamAssembly)myParamElement.ListElement).listParam[ListCounter - 1].oProperty.IsPropertyUnitInSpecialGroup()
                                        && oParamElement.oProperty.oUnit != ((ParamAssembly)myParamElement.ListElement).listParam[ListCounter - 1].oProperty.oUnit))))
                                    {
                                        // This block adds only the row and the Symbol and Name
                                        // headers in columns 0 and 1. The branch below fills the
                                        // remaining header columns of the same row and increments
                                        // rowCounter.
                                        RowDefinition rowDefParameterViewGrid = new RowDefinition();

                                        rowDefParameterViewGrid.Height = GridLength.Auto;
                                        // The header row takes its visibility from the first
                                        // parameter of the run it introduces; if that parameter is
                                        // hidden, the row collapses to height 0.
                                        if (!(oParamElement.ShowParam()) && !(App.ShowAllParamsDebugSwitch))
                                        {
                                            rowDefParameterViewGrid.Height = new GridLength(0);
                                        }
                                        ParamContentGrid.RowDefinitions.Add(rowDefParameterViewGrid);

                                        // Parameter Symbol - Label
                                        var myParameterSymbolTitle = CreateLabelWithBinding("ParamContentViewSymbol");
                                        myParameterSymbolTitle.Style = (Style)this.FindResource("ParamContentGridHeaderStyle");
                                        ParamContentGrid.Children.Add(myParameterSymbolTitle);
                                        Grid.SetRow(myParameterSymbolTitle, rowCounter);
                                        Grid.SetColumn(myParameterSymbolTitle, 0);

                                        // Parameter Name - Label
                                        var myParameterNameTitle = CreateLabelWithBinding("ParamContentViewName");
                                        myParameterNameTitle.Style = (Style)this.FindResource("ParamContentGridHeaderStyle");
                                        ParamContentGrid.Children.Add(myParameterNameTitle);
                                        Grid.SetRow(myParameterNameTitle, rowCounter);
                                        Grid.SetColumn(myParameterNameTitle, 1);
                                    }
                                    #region IntegerReal

                                    // Every non-special unit renders with DataRow_ValueMinMax:
                                    // value, min and max each in their own column.
                                    if (!oParamElement.oProperty.IsPropertyUnitInSpecialGroup())
                                    {
                                        // Same test as above. With the current unit non-special it
                                        // reduces to "first parameter, or previous parameter
                                        // special", and it puts the Value, Min and Max headers
                                        // into the row opened above.
                                        if (ListCounter == 0 || (oParamElement.oProperty.IsPropertyUnitInSpecialGroup()
                                            && !((ParamAssembly)myParamElement.ListElement).listParam[ListCounter - 1].oProperty.IsPropertyUnitInSpecialGroup()
                                            || (!oParamElement.oProperty.IsPropertyUnitInSpecialGroup()
                                            && ((ParamAssembly)myParamElement.ListElement).listParam[ListCounter - 1].oProperty.IsPropertyUnitInSpecialGroup()
                                            || (oParamElement.oProperty.IsPropertyUnitInSpecialGroup()
                                            && ((ParamAssembly)myParamElement.ListElement).listParam[ListCounter - 1].oProperty.IsPropertyUnitInSpecialGroup()
                                            && oParamElement.oProperty.oUnit != ((ParamAssembly)myParamElement.ListElement).listParam[ListCounter - 1].oProperty.oUnit))))
                                        {

                                            // Parameter Value - Label
                                            var myParameterValueTitle = CreateLabelWithBinding("ParamContentViewValue");
                                            // Value, Min and Max headers take columns 2, 3 and 4,
                                            // one each, matching the three value controls of
                                            // DataRow_ValueMinMax.
                                            myParameterValueTitle.Style = (Style)this.FindResource("ParamContentGridHeaderStyle");
                                            ParamContentGrid.Children.Add(myParameterValueTitle);
                                            Grid.SetRow(myParameterValueTitle, rowCounter);
                                            Grid.SetColumn(myParameterValueTitle, 2);

                                            // Parameter MIN - Label
                                            var myParameterMinTitle = CreateLabelWithBinding("ParamContentViewMin");
                                            myParameterMinTitle.Style = (Style)this.FindResource("ParamContentGridHeaderStyle");
                                            ParamContentGrid.Children.Add(myParameterMinTitle);
                                            Grid.SetRow(myParameterMinTitle, rowCounter);
                                            Grid.SetColumn(myParameterMinTitle, 3);

                                            // Parameter MAX - Label
                                            var myParameterMaxTitle = CreateLabelWithBinding("ParamContentViewMax");
                                            myParameterMaxTitle.Style = (Style)this.FindResource("ParamContentGridHeaderStyle");
                                            ParamContentGrid.Children.Add(myParameterMaxTitle);
                                            Grid.SetRow(myParameterMaxTitle, rowCounter);
                                            Grid.SetColumn(myParameterMaxTitle, 4);

                                            // Incremet the Grid row counter.
                                            rowCounter++;
                                        }

                                        // Each parameter gets its own data row after any header
                                        // row, so rows follow the order in which the
                                        // RowDefinitions were added.
                                        RowDefinition rowDefParameterViewGridIntegerReal = new RowDefinition();

                                        rowDefParameterViewGridIntegerReal.Height = GridLength.Auto;
                                        // A hidden parameter keeps a 0-height row, so rowCounter
                                        // still matches the number of rows added.
                                        if (!(oParamElement.ShowParam()) && !(App.ShowAllParamsDebugSwitch))
                                        {
                                            rowDefParameterViewGridIntegerReal.Height = new GridLength(0);
                                        }

                                        // The row is added before the controls are placed on it.
                                        // The data row built next receives CleanUp by ref, so its
                                        // constructor can change this control's CleanUp delegate
                                        // list directly, and a later raise reaches whatever it
                                        // attached.
                                        ParamContentGrid.RowDefinitions.Add(rowDefParameterViewGridIntegerReal);

                                        #region DataRow_ValueMinMax
                                        // All Parameters with Value, Min and Max values.
                                        DataRow_ValueMinMax dataRowIntegerReal = new DataRow_ValueMinMax(oParamElement, this.currentLocation, this,
                                                                                                                 ref CleanUp, false);

                                        // Parameter Symbol - Label
                                        ParamContentGrid.Children.Add(dataRowIntegerReal.Symbol);
                                        // Symbol, Name, Value, Min and Max go to columns 0 to 4 of
                                        // the same row, under the headers placed when the run
                                        // started.
                                        Grid.SetRow(dataRowIntegerReal.Symbol, rowCounter);
                                        Grid.SetColumn(dataRowIntegerReal.Symbol, 0);

                                        // Parameter Name - Label
                                        ParamContentGrid.Children.Add(dataRowIntegerReal.Name);
                                        Grid.SetRow(dataRowIntegerReal.Name, rowCounter);
                                        Grid.SetColumn(dataRowIntegerReal.Name, 1);

                                        // Parameter Value - Textbox or Label (ReadOnly)
                                        ParamContentGrid.Children.Add(dataRowIntegerReal.Value);
                                        // The value column holds the data row's Value control,
                                        // whichever control type it is.
                                        Grid.SetRow(dataRowIntegerReal.Value, rowCounter);
                                        Grid.SetColumn(dataRowIntegerReal.Value, 2);

                                        // Parameter Min Value - Label
                                        ParamContentGrid.Children.Add(dataRowIntegerReal.Min);
                                        Grid.SetRow(dataRowIntegerReal.Min, rowCounter);
                                        Grid.SetColumn(dataRowIntegerReal.Min, 3);

                                        // Parameter Max Value - Label
                                        ParamContentGrid.Children.Add(dataRowIntegerReal.Max);
                                        Grid.SetRow(dataRowIntegerReal.Max, rowCounter);
                                        Grid.SetColumn(dataRowIntegerReal.Max, 4);
                                        #endregion DataRow_ValueMinMax

                                        // Advances past the data row, so the next parameter's
                                        // header or data starts on a new row.
                                        rowCounter++; // Increment Row-Counter
                                    }
                                    else if (oParamElement.oProperty.IsPropertyUnitInSpecialGroup())
                                    {

                                        // Special units choose a dedicated data row type. A unit
                                        // named in no case leaves the switch without adding a
                                        // header or a data row here.
                                        switch (oParamElement.oProperty.oUnit)
                                        {
                                            #region String
                                            // Most special group of them all - Not used so far.
                                            case PropertyUnit.PU_STRING_MIN:
                                            case PropertyUnit.PU_STRING_MAX:
                                            case PropertyUnit.PU_STRING:
                                            case PropertyUnit.PU_STRING20:
                                            case PropertyUnit.PU_STRING22:
                                            case PropertyUnit.PU_COMMENTS:
                                            case PropertyUnit.PU_STRING_EXIST:
                                            case PropertyUnit.PU_STRING140:
                                            case PropertyUnit.PU_STRING200:
                                                // String units add no data row and leave rowCounter
                                                // unchanged.
                                                break;

                                            #endregion String

                                            #region ComboBox
                                            case PropertyUnit.PU_SELECT:
                                                // For PU_SELECT, a new run puts a single Selection
                                                // header over columns 2 to 4, where the combo box
                                                // will sit.
                                                if (ListCounter == 0 || (oParamElement.oProperty.IsPropertyUnitInSpecialGroup()
                                                    && !((ParamAssembly)myParamElement.ListElement).listParam[ListCounter - 1].oProperty.IsPropertyUnitInSpecialGroup()
                                                    || (!oParamElement.oProperty.IsPropertyUnitInSpecialGroup()
                                                    && ((ParamAssembly)myParamElement.ListElement).listParam[ListCounter - 1].oProperty.IsPropertyUnitInSpecialGroup()
                                                    || (oParamElement.oProperty.IsPropertyUnitInSpecialGroup()
                                                    && ((ParamAssembly)myParamElement.ListElement).listParam[ListCounter - 1].oProperty.IsPropertyUnitInSpecialGroup()
                                                    && oParamElement.oProperty.oUnit != ((ParamAssembly)myParamElement.ListElement).listParam[ListCounter - 1].oProperty.oUnit))))
                                                {
                                                    // Parameter Value - Label
                                                    var myParameterSelectionTitle = CreateLabelWithBinding("ParamContentViewSelection");
                                                    myParameterSelectionTitle.Style = (Style)this.FindResource("ParamContentGridHeaderStyle");
                                                    ParamContentGrid.Children.Add(myParameterSelectionTitle);
                                                    Grid.SetRow(myParameterSelectionTitle, rowCounter);
                                                    // A span of 3 starting at column 2 covers the Value,
                                                    // Min and Max columns used by non-special rows.
                                                    Grid.SetColumnSpan(myParameterSelectionTitle, 3);
                                                    Grid.SetColumn(myParameterSelectionTitle, 2);

                                                    // Incremet the Grid row counter.
                                                    rowCounter++;
                                                }

                                                RowDefinition rowDefParameterViewGridComboBox = new RowDefinition();

                                                rowDefParameterViewGridComboBox.Height = GridLength.Auto;
                                                if (!(oParamElement.ShowParam()) && !(App.ShowAllParamsDebugSwitch))
                                                {
                                                    rowDefParameterViewGridComboBox.Height = new GridLength(0);
                                                }

                                                // Same pattern as DataRow_ValueMinMax: the row
                                                // first, then a data row constructed with ref
                                                // CleanUp, then its parts placed on rowCounter.
                                                ParamContentGrid.RowDefinitions.Add(rowDefParameterViewGridComboBox);

                                                #region DataRow_ComboBox
                                                // ComboBox - Select
                                                var dataRowComboBoxSelect = new DataRow_ComboBox(oParamElement, this.currentLocation, this, 
                                                                                                                 ref CleanUp, false);

                                                // Parameter Symbol - Label
                                                ParamContentGrid.Children.Add(dataRowComboBoxSelect.Symbol);
                                                Grid.SetRow(dataRowComboBoxSelect.Symbol, rowCounter);
                                                Grid.SetColumn(dataRowComboBoxSelect.Symbol, 0);

                                                // Parameter Name - Label
                                                ParamContentGrid.Children.Add(dataRowComboBoxSelect.Name);
                                                Grid.SetRow(dataRowComboBoxSelect.Name, rowCounter);
                                                Grid.SetColumn(dataRowComboBoxSelect.Name, 1);

                                                // Parameter Value - ComboBox (HasSelection)
                                                ParamContentGrid.Children.Add(dataRowComboBoxSelect.Selection);
                                                // The selection control takes the three right-hand
                                                // columns in place of value, min and max.
                                                Grid.SetRow(dataRowComboBoxSelect.Selection, rowCounter);
                                                Grid.SetColumnSpan(dataRowComboBoxSelect.Selection, 3);
                                                Grid.SetColumn(dataRowComboBoxSelect.Selection, 2);
                                                #endregion DataRow_ComboBox

                                                // Increment the Grid Row Counter.
                                                rowCounter++;
                                                break;
                                            #endregion

                                            #region OnOff
                                            case PropertyUnit.PU_ON_OFF:
                                                // PU_ON_OFF runs get a Status header over columns 2
                                                // to 4.
                                                if (ListCounter == 0 || (oParamElement.oProperty.IsPropertyUnitInSpecialGroup()
                                                    && !((ParamAssembly)myParamElement.ListElement).listParam[ListCounter - 1].oProperty.IsPropertyUnitInSpecialGroup()
                                                    || (!oParamElement.oProperty.IsPropertyUnitInSpecialGroup()
                                                    && ((ParamAssembly)myParamElement.ListElement).listParam[ListCounter - 1].oProperty.IsPropertyUnitInSpecialGroup()
                                                    || (oParamElement.oProperty.IsPropertyUnitInSpecialGroup()
                                                    && ((ParamAssembly)myParamElement.ListElement).listParam[ListCounter - 1].oProperty.IsPropertyUnitInSpecialGroup()
                                                    && oParamElement.oProperty.oUnit != ((ParamAssembly)myParamElement.ListElement).listParam[ListCounter - 1].oProperty.oUnit))))
                                                {
                                                    // Parameter Value - Label
                                                    var myParameterStatusTitle = CreateLabelWithBinding("ParamContentViewStatus");
                                                    myParameterStatusTitle.Style = (Style)this.FindResource("ParamContentGridHeaderStyle");
                                                    ParamContentGrid.Children.Add(myParameterStatusTitle);

                                                    Grid.SetRow(myParameterStatusTitle, rowCounter);
                                                    Grid.SetColumnSpan(myParameterStatusTitle, 3);
                                                    Grid.SetColumn(myParameterStatusTitle, 2);

                                                    // Incremet the Grid row counter.
                                                    rowCounter++;
                                                }

                                                RowDefinition rowDefParameterViewGridOnOff = new RowDefinition();

                                                rowDefParameterViewGridOnOff.Height = GridLength.Auto;
                                                if (!(oParamElement.ShowParam()) && !(App.ShowAllParamsDebugSwitch))
                                                {
                                                    rowDefParameterViewGridOnOff.Height = new GridLength(0);
                                                }

                                                // DataRow_OnOff exposes its value control as OnOff,
                                                // which is placed like the combo box above.
                                                ParamContentGrid.RowDefinitions.Add(rowDefParameterViewGridOnOff);

                                                #region DataRow_OnOff
                                                // Data Row - On/Off
                                                var dataRowComboBoxOnOff = new DataRow_OnOff(oParamElement, this.currentLocation, this, ref CleanUp, false);

                                                // Parameter Symbol - Label
                                                ParamContentGrid.Children.Add(dataRowComboBoxOnOff.Symbol);
                                                Grid.SetRow(dataRowComboBoxOnOff.Symbol, rowCounter);
                                                Grid.SetColumn(dataRowComboBoxOnOff.Symbol, 0);

                                                // Parameter Name - Label
                                                ParamContentGrid.Children.Add(dataRowComboBoxOnOff.Name);
                                                Grid.SetRow(dataRowComboBoxOnOff.Name, rowCounter);
                                                Grid.SetColumn(dataRowComboBoxOnOff.Name, 1);

                                                // Parameter Value - ComboBox (ON/OFF)
                                                ParamContentGrid.Children.Add(dataRowComboBoxOnOff.OnOff);
                                                Grid.SetRow(dataRowComboBoxOnOff.OnOff, rowCounter);
                                                Grid.SetColumnSpan(dataRowComboBoxOnOff.OnOff, 3);
                                                Grid.SetColumn(dataRowComboBoxOnOff.OnOff, 2);
                                                #endregion DataRow_OnOff

                                                // Incremet the Grid row counter.
                                                rowCounter++;
                                                break;
                                            #endregion

                                            #region Code
                                            case PropertyUnit.PU_CODE:
                                                // PU_CODE runs get a Code header. The value is a
                                                // DataRow_BitField whose BitField control spans the
                                                // three right-hand columns.
                                                if (ListCounter == 0 || (oParamElement.oProperty.IsPropertyUnitInSpecialGroup()
                                                    && !((ParamAssembly)myParamElement.ListElement).listParam[ListCounter - 1].oProperty.IsPropertyUnitInSpecialGroup()
                                                    || (!oParamElement.oProperty.IsPropertyUnitInSpecialGroup()
                                                    && ((ParamAssembly)myParamElement.ListElement).listParam[ListCounter - 1].oProperty.IsPropertyUnitInSpecialGroup()
                                                    || (oParamElement.oProperty.IsPropertyUnitInSpecialGroup()
                                                    && ((ParamAssembly)myParamElement.ListElement).listParam[ListCounter - 1].oProperty.IsPropertyUnitInSpecialGroup()
                                                    && oParamElement.oProperty.oUnit != ((ParamAssembly)myParamElement.ListElement).listParam[ListCounter - 1].oProperty.oUnit))))
                                                {
                                                    // Parameter Value - Label
                                                    var myParameterCodeTitle = CreateLabelWithBinding("ParamContentViewCode");
                                                    myParameterCodeTitle.Style = (Style)this.FindResource("ParamContentGridHeaderStyle");
                                                    ParamContentGrid.Children.Add(myParameterCodeTitle);
                                                    Grid.SetRow(myParameterCodeTitle, rowCounter);
                                                    Grid.SetColumnSpan(myParameterCodeTitle, 3);
                                                    Grid.SetColumn(myParameterCodeTitle, 2);

                                                    // Incremet the Grid row counter.
                                                    rowCounter++;
                                                }

                                                RowDefinition rowDefParameterViewGridBitField = new RowDefinition();

                                                rowDefParameterViewGridBitField.Height = GridLength.Auto;
                                                if (!(oParamElement.ShowParam()) && !(App.ShowAllParamsDebugSwitch))
                                                {
                                                    rowDefParameterViewGridBitField.Height = new GridLength(0);
                                                }

                                                ParamContentGrid.RowDefinitions.Add(rowDefParameterViewGridBitField);

                                                #region DataRow_BitField
                                                // Created after its row definition, as in every
                                                // branch, and given the same ref CleanUp.
                                                var dataRowCodeBitField = new DataRow_BitField(oParamElement, this.currentLocation, this, ref CleanUp, false);

                                                // Parameter Symbol - Label
                                                ParamContentGrid.Children.Add(dataRowCodeBitField.Symbol);
                                                Grid.SetRow(dataRowCodeBitField.Symbol, rowCounter);
                                                Grid.SetColumn(dataRowCodeBitField.Symbol, 0);

                                                // Parameter Name - Label
                                                ParamContentGrid.Children.Add(dataRowCodeBitField.Name);
                                                Grid.SetRow(dataRowCodeBitField.Name, rowCounter);
                                                Grid.SetColumn(dataRowCodeBitField.Name, 1);

                                                // Parameter Value - CheckBoxes (BITFIELD)
                                                ParamContentGrid.Children.Add(dataRowCodeBitField.BitField);
                                                Grid.SetRow(dataRowCodeBitField.BitField, rowCounter);
                                                Grid.SetColumnSpan(dataRowCodeBitField.BitField, 3);
                                                Grid.SetColumn(dataRowCodeBitField.BitField, 2);
                                                #endregion DataRow_BitField

                                                // Incremet the Grid row counter.
                                                rowCounter++;
                                                break;
                                            #endregion

                                            #region State
                                            // State & InfoSelection?
                                            case PropertyUnit.PU_SELECT_STATE:
                                                // PU_SELECT_STATE uses the same Status header text
                                                // as PU_ON_OFF but is a different unit. A switch
                                                // between the two therefore still opens a new header
                                                // row.
                                                if (ListCounter == 0 || (oParamElement.oProperty.IsPropertyUnitInSpecialGroup()
                                                    && !((ParamAssembly)myParamElement.ListElement).listParam[ListCounter - 1].oProperty.IsPropertyUnitInSpecialGroup()
                                                    || (!oParamElement.oProperty.IsPropertyUnitInSpecialGroup()
                                                    && ((ParamAssembly)myParamElement.ListElement).listParam[ListCounter - 1].oProperty.IsPropertyUnitInSpecialGroup()
                                                    || (oParamElement.oProperty.IsPropertyUnitInSpecialGroup()
                                                    && ((ParamAssembly)myParamElement.ListElement).listParam[ListCounter - 1].oProperty.IsPropertyUnitInSpecialGroup()
                                                    && oParamElement.oProperty.oUnit != ((ParamAssembly)myParamElement.ListElement).listParam[ListCounter - 1].oProperty.oUnit))))
                                                {
                                                    // Parameter Value - Label
                                                    var myParameterStatusTitle = CreateLabelWithBinding("ParamContentViewStatus");
                                                    myParameterStatusTitle.Style = (Style)this.FindResource("ParamContentGridHeaderStyle");
                                                    ParamContentGrid.Children.Add(myParameterStatusTitle);
                                                    Grid.SetRow(myParameterStatusTitle, rowCounter);
                                                    Grid.SetColumnSpan(myParameterStatusTitle, 3);
                                                    Grid.SetColumn(myParameterStatusTitle, 2);

                                                    // Incremet the Grid row counter.
                                                    rowCounter++;
                                                }

                                                RowDefinition rowDefParameterViewGridState = new RowDefinition();

                                                rowDefParameterViewGridState.Height = GridLength.Auto;
                                                if (!(oParamElement.ShowParam()) && !(App.ShowAllParamsDebugSwitch))
                                                {
                                                    rowDefParameterViewGridState.Height = new GridLength(0);
                                                }

                                                ParamContentGrid.RowDefinitions.Add(rowDefParameterViewGridState);

                                                #region DataRow_InviSelection
                                                // DataRow_InfoSelection exposes its value control as
                                                // InfoSelection.
                                                var dataRowStateInfoSelection = new DataRow_InfoSelection(oParamElement, this.currentLocation, this,
                                                                                                                          ref CleanUp, false);

                                                // Parameter Symbol - Label
                                                ParamContentGrid.Children.Add(dataRowStateInfoSelection.Symbol);
                                                Grid.SetRow(dataRowStateInfoSelection.Symbol, rowCounter);
                                                Grid.SetColumn(dataRowStateInfoSelection.Symbol, 0);

                                                // Parameter Name - Label
                                                ParamContentGrid.Children.Add(dataRowStateInfoSelection.Name);
                                                Grid.SetRow(dataRowStateInfoSelection.Name, rowCounter);
                                                Grid.SetColumn(dataRowStateInfoSelection.Name, 1);

                                                // Parameter Value - Textbox or ComboBox (HasSelection)
                                                ParamContentGrid.Children.Add(dataRowStateInfoSelection.InfoSelection);
                                                Grid.SetRow(dataRowStateInfoSelection.InfoSelection, rowCounter);
                                                Grid.SetColumnSpan(dataRowStateInfoSelection.InfoSelection, 3);
                                                Grid.SetColumn(dataRowStateInfoSelection.InfoSelection, 2);
                                                #endregion DataRow_InviSelection

                                                // Incremet the Grid row counter.
                                                rowCounter++;
                                                break;
                                            #endregion

                                            #region SpinnerButton
                                            //SpinnerButton only & Spinner and ComboBox?
                                            case PropertyUnit.PU_SPINNER_BUTTON_MODE: // R/W Output Only
                                            case PropertyUnit.PU_SPINNER_BUTTON_FIRMWARE_UPDATE: // R/W Function Only
                                            case PropertyUnit.PU_UPDATE: // R/W Function Only
                                            case PropertyUnit.PU_SPINNER_BUTTON: // R/W
                                            case PropertyUnit.PU_REPEAT_FUNC_00: // R/W Function Only No Structure
                                            case PropertyUnit.PU_REPEAT_FUNC_01: // R/W Function Only No Structure
                                            case PropertyUnit.PU_SINGLE_FUNC_00: // R/W Function Only No Structure
                                            case PropertyUnit.PU_SINGLE_FUNC_01: // R/W Function Only No Structure
                                                // These eight units share one DataRow_Link and a
                                                // Selection header. They are distinct units, so two
                                                // adjacent parameters with different units from this
                                                // group each open a header row.
                                                if (ListCounter == 0 || (oParamElement.oProperty.IsPropertyUnitInSpecialGroup()
                                                    && !((ParamAssembly)myParamElement.ListElement).listParam[ListCounter - 1].oProperty.IsPropertyUnitInSpecialGroup()
                                                    || (!oParamElement.oProperty.IsPropertyUnitInSpecialGroup()
                                                    && ((ParamAssembly)myParamElement.ListElement).listParam[ListCounter - 1].oProperty.IsPropertyUnitInSpecialGroup()
                                                    || (oParamElement.oProperty.IsPropertyUnitInSpecialGroup()
                                                    && ((ParamAssembly)myParamElement.ListElement).listParam[ListCounter - 1].oProperty.IsPropertyUnitInSpecialGroup()
                                                    && oParamElement.oProperty.oUnit != ((ParamAssembly)myParamElement.ListElement).listParam[ListCounter - 1].oProperty.oUnit))))
                                                {
                                                    // Parameter Value - Label
                                                    var myParameterSelectionTitle = CreateLabelWithBinding("ParamContentViewSelection");
                                                    myParameterSelectionTitle.Style = (Style)this.FindResource("ParamContentGridHeaderStyle");
                                                    ParamContentGrid.Children.Add(myParameterSelectionTitle);
                                                    Grid.SetRow(myParameterSelectionTitle, rowCounter);
                                                    Grid.SetColumnSpan(myParameterSelectionTitle, 3);
                                                    Grid.SetColumn(myParameterSelectionTitle, 2);

                                                    // Incremet the Grid row counter.
                                                    rowCounter++;
                                                }

                                                RowDefinition rowDefParameterViewGridLink = new RowDefinition();

                                                rowDefParameterViewGridLink.Height = GridLength.Auto;
                                                if (!(oParamElement.ShowParam()) && !(App.ShowAllParamsDebugSwitch))
                                                {
                                                    rowDefParameterViewGridLink.Height = new GridLength(0);
                                                }

                                                ParamContentGrid.RowDefinitions.Add(rowDefParameterViewGridLink);

                                                #region DataRow_Link
                                                // Link, SpinnerButton, CommandLink
                                                var dataRowLinkSpinnerButtonCommandLink = new DataRow_Link(oParamElement, this.currentLocation, this, ref CleanUp, false);

                                                // Parameter Symbol - Label
                                                ParamContentGrid.Children.Add(dataRowLinkSpinnerButtonCommandLink.Symbol);
                                                Grid.SetRow(dataRowLinkSpinnerButtonCommandLink.Symbol, rowCounter);
                                                Grid.SetColumn(dataRowLinkSpinnerButtonCommandLink.Symbol, 0);

                                                // Parameter Name - Label
                                                ParamContentGrid.Children.Add(dataRowLinkSpinnerButtonCommandLink.Name);
                                                Grid.SetRow(dataRowLinkSpinnerButtonCommandLink.Name, rowCounter);
                                                Grid.SetColumn(dataRowLinkSpinnerButtonCommandLink.Name, 1);

                                                // Parameter Value - SwinnerButton or CommandLink
                                                ParamContentGrid.Children.Add(dataRowLinkSpinnerButtonCommandLink.Selection);
                                                // The link row's Selection spans columns 2 to 4,
                                                // like the other special rows.
                                                Grid.SetRow(dataRowLinkSpinnerButtonCommandLink.Selection, rowCounter);
                                                Grid.SetColumnSpan(dataRowLinkSpinnerButtonCommandLink.Selection, 3);
                                                Grid.SetColumn(dataRowLinkSpinnerButtonCommandLink.Selection, 2);
                                                #endregion DataRow_Link

                                                // Incremet the Grid row counter.
                                                rowCounter++;
                                                break;
                                            #endregion
                                        }
                                    }
                                    #endregion IntegerReal
                                    else
                                    {
                                        // Shows the parameter's symbol and link in a modal box
                                        // from inside the UI call, which holds up the build until
                                        // it is dismissed.
                                        MessageBox.Show("Error: No plausible UNIT found in Parameter: " + oParamElement.strSymbol + " with Link: " + oParamElement.oLink);
                                        // When this parameter started a run, the header row opened
                                        // above is stepped over so the next parameter does not
                                        // reuse its index.
                                        if (ListCounter == 0 || (oParamElement.oProperty.IsPropertyUnitInSpecialGroup()
                                        && !((ParamAssembly)myParamElement.ListElement).listParam[ListCounter - 1].oProperty.IsPropertyUnitInSpecialGroup()
                                        || (!oParamElement.oProperty.IsPropertyUnitInSpecialGroup()
                                        && ((ParamAssembly)myParamElement.ListElement).listParam[ListCounter - 1].oProperty.IsPropertyUnitInSpecialGroup()
                                        || (oParamElement.oProperty.IsPropertyUnitInSpecialGroup()
                                        && ((ParamAssembly)myParamElement.ListElement).listParam[ListCounter - 1].oProperty.IsPropertyUnitInSpecialGroup()
                                        && oParamElement.oProperty.oUnit != ((ParamAssembly)myParamElement.ListElement).listParam[ListCounter - 1].oProperty.oUnit))))
                                        {
                                            // Increment the Grid row counter.
                                            rowCounter++;
                                        }
                                    }
                                });
                            }
                            #endregion Parameters
                        }
                        #endregion Parameter Assemblies
                    }
                    catch (Exception ex)
                    {
                        // Logs the exception and moves on to the next list entry; the rest of the
                        // current entry's parameters are skipped, because their loop sits inside
                        // this try. Exceptions thrown in the invoked delegates arrive here through
                        // Invoke.
                        Console.WriteLine("WPFClient: ParameterViewContent Build Exception" + ex);
                    }

                }
                #endregion List element iteration

                // Expand the GridSplitters with the number of rows in the Content-Grid.
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate
                {
                    // RowSpan must be at least 1, hence Math.Max. An empty selection adds no rows
                    // and still gets span 1, while a grid with 12 rows gets span 12, so each
                    // splitter runs the full height.
                    GridSplitter1.SetValue(Grid.RowSpanProperty, Math.Max(1, ParamContentGrid.RowDefinitions.Count));
                    GridSplitter2.SetValue(Grid.RowSpanProperty, Math.Max(1, ParamContentGrid.RowDefinitions.Count));
                    GridSplitter3.SetValue(Grid.RowSpanProperty, Math.Max(1, ParamContentGrid.RowDefinitions.Count));
                    GridSplitter4.SetValue(Grid.RowSpanProperty, Math.Max(1, ParamContentGrid.RowDefinitions.Count));
                });

                //closes the notification window
                if (myNote != null)
                {
                    // Closing the dialog ends the ShowDialog call in the callback queued at the
                    // start of the build.
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)delegate
                    {
                        myNote.Close();
                    });
                }

            });

            // STA apartment. IsBackground is left false, so this thread keeps the process alive
            // until the build finishes.
            myBuildParameterViewContentThread.SetApartmentState(System.Threading.ApartmentState.STA);
            myBuildParameterViewContentThread.Name = "WPFClient: ParameterViewParamContentThread";
            // Started last; the constructor does not wait for it.
            myBuildParameterViewContentThread.Start();

        }

        #endregion ParameterViewContent

        #region Helpers
        /// <summary>
        /// Needed to scroll via the scrollwheel. Ignore the Grid or anything else with an own scroll Implementation.
        /// </summary>
        /// <param name="sender">sending element</param>
        /// <param name="e">event parameter</param>
        private void ParamContentGrid_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // Scrolls the parent, which must be a ScrollViewer, only while it has focus. Delta / 3
            // is integer division, so a Delta of 120 lowers the offset by 40 (scrolling up) and
            // -120 raises it by 40. e.Handled is left false, so the event keeps its normal
            // routing.
            if (this.Parent != null && ((ScrollViewer)this.Parent).IsFocused)
            {
                ((ScrollViewer)this.Parent).ScrollToVerticalOffset(((ScrollViewer)this.Parent).VerticalOffset - e.Delta / 3);
            }
        }

        /// <summary>
        /// Eliminate duplicate code.
        /// Used for creating a Label with a dynamic Text binding,
        /// based on the Language Manager.
        /// </summary>
        /// <param name="myStringToTranslate">string to Translate e.g. PARAM_SLGEN_ANALOG_SELECT</param>
        /// <returns>A label with a text binding to the Language Manger.</returns>
        private static Label CreateLabelWithBinding(String myStringToTranslate)
        {
            // Static, so it uses no instance state. The label's Content is bound rather than set,
            // so its text comes from whatever LanguageHelper.GetTranslatorBinding returns for the
            // key.
            var myLabel = new Label();
            // ContentProperty is the one inherited from ContentControl, the same dependency
            // property Label uses for its Content.
            myLabel.SetBinding(ContentProperty, LanguageHelper.GetTranslatorBinding(myStringToTranslate));
            return myLabel;
        }
        /// <summary>
        /// This Method returns the the ImageTreeViewItem of this ParameterViewContent.
        /// Important to get the Reference to the ParameterView,
        /// because ImageTreeViewItem contains the link to the ParameterView.
        /// ImageTreeViewItem.m_oCurrentView;
        /// </summary>
        /// <returns>the ImageTreeViewItem</returns>
        public ImageTreeViewItem GetParent()
        {
            // The same tree item given to the constructor; the unload handler uses it to clear
            // m_oCurrentView.
            return CurrentParamExplorerItem;
        }




        #endregion Helpers

        /// <summary>
        /// GetParentParameterView
        /// </summary>
        /// <returns></returns>
        public ParameterView GetParentParameterView()
        {
            // Read by the unload handler to check AtClosing before any cleanup runs.
            return this.ParentParameterView;
        }
        #endregion
    }
}
