/*
 * Builds the per-device child nodes of the explorer tree: Parameters, Actual Values, Data Logger,
 * Param Logger and two Diagrams nodes. Each node gets its own icon, localized label and handlers.
 * A double-click or Enter on a node toggles its expansion and opens the matching docked view,
 * creating it once and reusing it afterwards through the node's m_oCurrentView field. Only
 * Parameters nodes take part in drag and drop. A left press records the start state in three
 * static fields, a move past the system drag distance starts a copy drag, and dropping one
 * Parameters node on another asks ModelAccessWrapper to check and then perform a transmit between
 * the two devices. All state is static and shared, so only one drag can be tracked at a time
 * across every Parameters node.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using GartarioWCFLibrary.Model;
using System;
using System.Data;


namespace WelriRix
{
    /// <summary>
    /// Stateless apart from the drag fields below; every method is either a node factory called
    /// from elsewhere or an event handler that a factory attaches.
    /// </summary>
    internal static class GenericExplorer
    {
        #region MemberVariables

        // drag and drop related class members

        private static Point startPoint;
        /// <summary>
        /// Set by a left press on a Parameters node and cleared on release or after a drag
        /// completes. Together with startPoint (the press position) and the item below, it decides
        /// whether a later MouseMove may start a drag.
        /// </summary>
        private static bool dragStarted = false;
        /// <summary>
        /// Holds the node that received the last left press. MouseMove only starts a drag when its
        /// sender is this same node, so moving over a different node with the button still down
        /// does not drag it.
        /// </summary>
        private static ImageTreeViewItem dragStartedImageTreeViewItem = null;

        #endregion MemberVariables

        #region Parameter

        /// <summary>
        /// Creates the Parameters node for oDevice and adds it under item at position nPos, or
        /// appends it when nPos is out of range. Unlike the other factories, it also makes the node
        /// a drag source and drop target. Returns the new node so the caller can keep or adjust it.
        /// </summary>
        public static ImageTreeViewItem AddParametersOptionToList(Device oDevice, TreeViewItem item, int nPos)
        {
            // An empty Style with no setters, assigned explicitly to the node; the same pattern
            // appears in every factory in this class.
            Style Groupstyle = new Style(typeof(ImageTreeViewItem));
            ImageTreeViewItem myItem = new ImageTreeViewItem(20, 20, oDevice);
            myItem.Style = Groupstyle;
            myItem.SetLanguageTextBinding = "GenericExplorerParamsLabel";
            // BitmapImage needs UriSource set between BeginInit and EndInit; setting it after
            // EndInit would not load the icon.
            BitmapImage myImage = new BitmapImage();
            myImage.BeginInit();
            myImage.UriSource = new Uri("pack://application:,,,/Resources/Icons/Parameters.png");
            myImage.EndInit();
            myItem.SelectedImage = myImage;

            // A 1-pixel border is reserved here so the drag-over handlers only have to change
            // BorderBrush (green on a valid target, null on leave or drop) without shifting the
            // layout.
            myItem.BorderThickness = new System.Windows.Thickness(1);
            // Without AllowDrop the node would never receive the PreviewDragEnter, PreviewDragOver
            // and Drop events wired below.
            myItem.AllowDrop = true;

            // some event handlers for dragging
            myItem.PreviewDragEnter += new System.Windows.DragEventHandler(GenericExplorerImageTreeViewItemParams_PreviewDragEnter);
            myItem.PreviewDragLeave += new System.Windows.DragEventHandler(GenericExplorerImageTreeViewItemParams_PreviewDragLeave);
            myItem.PreviewDragOver += new System.Windows.DragEventHandler(GenericExplorerImageTreeViewItemParams_PreviewDragOver);
            myItem.Drop += new System.Windows.DragEventHandler(GenericExplorerImageTreeViewItemParams_Drop);

            // The press, move and release handlers form the drag-source side: the press records
            // the start state, the move starts the drag, and the release cancels it.
            myItem.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(GenericExplorerImageTreeViewItemParams_PreviewMouseLeftButtonDown);
            myItem.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(GenericExplorerImageTreeViewItemParams_PreviewMouseLeftButtonUp);            
            myItem.MouseMove += new MouseEventHandler(GenericExplorerImageTreeViewItemParams_MouseMove);
            myItem.MouseDoubleClick += new MouseButtonEventHandler(GenericExplorerImageTreeViewItemParams_MouseDoubleClick);
            myItem.PreviewKeyUp += new KeyEventHandler(GenericExplorerImageTreeViewItemParams_PreviewKeyUp);
            // The Name values set by the factories differ per node kind ("Diagrams" vs
            // "Diagrams2"), while the label key may be shared.
            myItem.Name = "Parameters";

            // Inserts only when nPos is a valid existing index; otherwise it appends. Example:
            // with 3 children, nPos 1 inserts at index 1, while nPos 3 or -1 both append as the
            // fourth child.
            if ((item.Items.Count > nPos) && (nPos >= 0))
                item.Items.Insert(nPos, myItem);
            else
                item.Items.Add(myItem);

            return myItem;
        }

        /// <summary>
        /// Starts the drag once the pointer has moved far enough from the press point. It is marked
        /// handled on every call, pressed or not.
        /// </summary>
        private static void GenericExplorerImageTreeViewItemParams_MouseMove(object sender, MouseEventArgs e)
        {
            // Position is taken relative to the root (null), the same reference used for
            // startPoint at press time, so the subtraction compares like with like.
            Point mousePos = e.GetPosition(null);
            Vector diff = startPoint - mousePos;

            // All three must hold: the left button is still down, a press was recorded and not yet
            // cleared, and this move belongs to the node that was pressed.
            if ((e.LeftButton == MouseButtonState.Pressed) &&
                dragStarted &&
                (dragStartedImageTreeViewItem == (sender as ImageTreeViewItem)))
            {
                // do not start drag&drop if mouse cursor out of drag distance
                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    (sender as ImageTreeViewItem).GiveFeedback += new GiveFeedbackEventHandler(GenericExplorer_GiveFeedback);
                    // The dragged payload is the tree item itself, so drop targets fetch it with
                    // GetData(typeof(ImageTreeViewItem)) and reach its Device through Content.
                    DataObject data = new DataObject(sender as ImageTreeViewItem);
                    // DoDragDrop runs the drag synchronously and returns only when it ends, so the
                    // reset that follows happens after the drop or cancel. The GiveFeedback
                    // handler is attached only for this call and is removed afterwards by delegate
                    // equality. Example: if the horizontal threshold were 4 and the pointer moved
                    // 5 pixels right, diff.X is -5, and |-5| > 4 starts the drag.
                    DragDrop.DoDragDrop(sender as ImageTreeViewItem, data, DragDropEffects.Copy);
   

                    // reset                                   
                    dragStarted = false;
                    (sender as ImageTreeViewItem).GiveFeedback -= new GiveFeedbackEventHandler(GenericExplorer_GiveFeedback);
                }
            }
            // Marking the move handled stops it from reaching handlers further along the route for
            // every move over a Parameters node, including moves with no button pressed.
            e.Handled = true;
        }

        /// <summary>
        /// Runs repeatedly during a drag started from a Parameters node and swaps in the custom
        /// parameter cursor loaded from the application resources.
        /// </summary>
        private static void GenericExplorer_GiveFeedback(object sender, System.Windows.GiveFeedbackEventArgs e)
        {
            // The cursor is loaded from the pack resource stream on each feedback event rather
            // than being cached.
            Mouse.SetCursor(new Cursor(App.GetResourceStream(new Uri("pack://application:,,,/Resources/Icons/ParamCursor.cur")).Stream));
            // Turning off default cursors keeps WPF from replacing the cursor just set with its
            // own copy or no-drop cursor.
            e.UseDefaultCursors = false;
            e.Handled = true;
        }

        /// <summary>
        /// Records where and on which node the press happened; it does not mark the event handled,
        /// so normal selection on press still takes place.
        /// </summary>
        private static void GenericExplorerImageTreeViewItemParams_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            startPoint = e.GetPosition(null);
            dragStarted = true;
            dragStartedImageTreeViewItem = sender as ImageTreeViewItem;
        }

        /// <summary>
        /// A release before the move threshold is reached cancels the pending drag, so a simple
        /// click never starts one.
        /// </summary>
        private static void GenericExplorerImageTreeViewItemParams_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // After clearing the flag, the main window cursor is set back to the arrow in case it
            // was changed during a drag or transmit.
            dragStarted = false;
            // reset the cursor of the application
            Application.Current.MainWindow.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Decides whether the node under the pointer accepts the drag and highlights it green if
        /// so.
        /// </summary>
        private static void GenericExplorerImageTreeViewItemParams_PreviewDragEnter(object sender, System.Windows.DragEventArgs e)
        {
            try
            {
                // A drop is refused when the data holds no ImageTreeViewItem, when the event
                // source is the node itself, or when the node is the item being dragged, so a node
                // cannot be dropped onto itself.
                if ((e.Data.GetDataPresent(typeof(ImageTreeViewItem)) == false) ||
                    (sender == e.Source) ||
                    (sender == (e.Data.GetData(typeof(ImageTreeViewItem)) as ImageTreeViewItem)))
                {
                    e.Effects = DragDropEffects.None;
                }
                else
                {
                    // Copy matches the only effect the drag source allows in DoDragDrop; the green
                    // border is cleared again by DragLeave or Drop.
                    e.Effects = DragDropEffects.Copy;
                    (sender as ImageTreeViewItem).BorderBrush = Brushes.Green;
                }
            }
            catch (Exception ex)
            {
                // Failures while reading the drag data are written to the console and swallowed,
                // so a bad drag only leaves the effect unchanged.
                Console.WriteLine("WPFClient: GenericExplorer DragEnter Exception: " + ex.Message);
            }
            // Set outside the try so the event is marked handled even after an exception.
            e.Handled = true;
        }

        /// <summary>
        /// Clears the highlight set by DragEnter/DragOver. The cast assumes the sender is an
        /// ImageTreeViewItem, which holds because the handler is attached only in
        /// AddParametersOptionToList.
        /// </summary>
        private static void GenericExplorerImageTreeViewItemParams_PreviewDragLeave(object sender, System.Windows.DragEventArgs e)
        {
            (sender as ImageTreeViewItem).BorderBrush = null;
            e.Handled = true;
        }

        /// <summary>
        /// Repeats the DragEnter test on every move over the node, because WPF asks for the effect
        /// again on each DragOver. Without it the effect would fall back to what the framework
        /// computes.
        /// </summary>
        private static void GenericExplorerImageTreeViewItemParams_PreviewDragOver(object sender, System.Windows.DragEventArgs e)
        {
            try
            {
                // Uses the same three rejection conditions as DragEnter, so the two handlers must
                // be kept in step.
                if ((e.Data.GetDataPresent(typeof(ImageTreeViewItem)) == false) ||
                    (sender == e.Source) ||
                    (sender == (e.Data.GetData(typeof(ImageTreeViewItem)) as ImageTreeViewItem)))
                {
                    e.Effects = DragDropEffects.None;
                }
                else
                {
                    e.Effects = DragDropEffects.Copy;
                    (sender as ImageTreeViewItem).BorderBrush = Brushes.Green;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("WPFClient: GenericExplorer DragOver Exception: " + ex.Message);
            }
            e.Handled = true;

        }

        /// <summary>
        /// Performs the actual transfer when a Parameters node is dropped on another Parameters
        /// node. Both nodes' Content must be a Device with a non-null oFirstSubDevice for the casts
        /// and link reads to succeed.
        /// </summary>
        private static void GenericExplorerImageTreeViewItemParams_Drop(object sender, System.Windows.DragEventArgs e)
        {
            try
            {
                // Only the dropped-on-self case is excluded here; unlike DragOver, e.Source is not
                // compared.
                if (e.Data.GetDataPresent(typeof(ImageTreeViewItem)) &&
                    (sender != (e.Data.GetData(typeof(ImageTreeViewItem)) as ImageTreeViewItem)))
                {
                    ImageTreeViewItem droppedData = e.Data.GetData(typeof(ImageTreeViewItem)) as ImageTreeViewItem;
                    ImageTreeViewItem target = sender as ImageTreeViewItem;

                    // Starts as Error so that only an explicit Ok from the check below allows the
                    // transmit.
                    GartarioWCFLibrary.Model.ReturnCode errorReturn = GartarioWCFLibrary.Model.ReturnCode.Error;
                    // The check is given each device's strLocation together with the oLink of its
                    // first sub-device, source first and target second.
                    errorReturn = ModelAccessWrapper.CheckTransmitTo(((Device)droppedData.Content).strLocation, ((Device)droppedData.Content).oFirstSubDevice.oLink, ((Device)target.Content).strLocation, ((Device)target.Content).oFirstSubDevice.oLink);

                    // Any result other than Ok leaves the devices untouched and the drop silently
                    // ends.
                    if (errorReturn == GartarioWCFLibrary.Model.ReturnCode.Ok)
                    {
                        // TransmitTo runs on the UI thread, so the wait cursor is shown for its
                        // duration and set back to the arrow afterwards.
                        Mouse.SetCursor(Cursors.Wait);
                        // The transmit call passes the same two locations but a freshly
                        // constructed Link for each side rather than the links used in the check.
                        ModelAccessWrapper.TransmitTo(((Device)droppedData.Content).strLocation, new Link(), ((Device)target.Content).strLocation, new Link());
                        Mouse.SetCursor(Cursors.Arrow);
                    }
                }

                // reset the border at last                
                (sender as ImageTreeViewItem).BorderBrush = null;
            }
            catch (Exception ex)
            {
                // Exceptions from the casts, the check or the transmit are logged to the console
                // and not rethrown.
                Console.WriteLine("WPFClient: GenericExplorer Drop Exception: " + ex.Message);
            }
            // Marked handled in all cases so the drop does not also reach enclosing tree items.
            e.Handled = true;
        }

        #endregion Parameter

        #region ActualValues

        /// <summary>
        /// Creates the Actual Values node. It has no drag support, only double-click and Enter
        /// handlers that open the actual values view. Insertion follows the same nPos rule as the
        /// Parameters node.
        /// </summary>
        public static ImageTreeViewItem AddActualValuesOptionToList(Device oDevice, TreeViewItem item, int nPos)
        {
            Style Groupstyle = new Style(typeof(ImageTreeViewItem));
            ImageTreeViewItem myItem = new ImageTreeViewItem(20, 20, oDevice);
            myItem.Style = Groupstyle;
            myItem.SetLanguageTextBinding = "GenericExplorerActualValuesLabel";
            BitmapImage myImage = new BitmapImage();
            myImage.BeginInit();
            myImage.UriSource = new Uri("pack://application:,,,/Resources/Icons/ActualValues.png");
            myImage.EndInit();
            myItem.SelectedImage = myImage;
            // These handlers are the only path to OpenActualValuesView, which also checks that the
            // node's Text matches the Actual Values label.
            myItem.MouseDoubleClick += new MouseButtonEventHandler(GenericExplorerImageTreeViewItemActualValues_MouseDoubleClick);
            myItem.PreviewKeyUp += new KeyEventHandler(GenericExplorerImageTreeViewItemActualValues_PreviewKeyUp);
            myItem.Name = "ActualValues";

            // Inserts only when nPos is an existing index; otherwise it appends.
            if ((item.Items.Count > nPos) && (nPos >= 0))
                item.Items.Insert(nPos, myItem);
            else
                item.Items.Add(myItem);

            return myItem;
        }

        #endregion ActualValues

        #region DataLogger

        /// <summary>
        /// Creates the Data Logger node with its icon, label key and open handlers. It uses the
        /// same nPos insertion rule and has no drag support.
        /// </summary>
        public static ImageTreeViewItem AddDataLoggerOptionToList(Device oDevice, TreeViewItem item, int nPos)
        {
            Style Groupstyle = new Style(typeof(ImageTreeViewItem));
            ImageTreeViewItem myItem = new ImageTreeViewItem(20, 20, oDevice);
            myItem.Style = Groupstyle;
            myItem.SetLanguageTextBinding = "GenericExplorerDataLoggerLabel";
            BitmapImage myImage = new BitmapImage();
            myImage.BeginInit();
            myImage.UriSource = new Uri("pack://application:,,,/Resources/Icons/DataLogger.png");
            myImage.EndInit();
            myItem.SelectedImage = myImage;
            myItem.MouseDoubleClick += new MouseButtonEventHandler(GenericExplorerImageTreeViewItemDataLogger_MouseDoubleClick);
            myItem.PreviewKeyUp += new KeyEventHandler(GenericExplorerImageTreeViewItemDataLogger_PreviewKeyUp);
            myItem.Name = "DataLogger";

            if ((item.Items.Count > nPos) && (nPos >= 0))
                item.Items.Insert(nPos, myItem);
            else
                item.Items.Add(myItem);

            return myItem;
        }

        #endregion DataLogger

        #region ParamLogger

        /// <summary>
        /// Creates the Param Logger node. Its double-click and Enter handlers open ParamLoggerView,
        /// and insertion follows the same nPos rule.
        /// </summary>
        public static ImageTreeViewItem AddParamLoggerOptionToList(Device oDevice, TreeViewItem item, int nPos)
        {
            Style Groupstyle = new Style(typeof(ImageTreeViewItem));
            ImageTreeViewItem myItem = new ImageTreeViewItem(20, 20, oDevice);
            myItem.Style = Groupstyle;
            myItem.SetLanguageTextBinding = "GenericExplorerParamLoggerLabel";
            BitmapImage myImage = new BitmapImage();
            myImage.BeginInit();
            myImage.UriSource = new Uri("pack://application:,,,/Resources/Icons/ParamLogger.png");
            myImage.EndInit();
            myItem.SelectedImage = myImage;
            myItem.MouseDoubleClick += new MouseButtonEventHandler(GenericExplorerImageTreeViewItemParamLogger_MouseDoubleClick);
            myItem.PreviewKeyUp += new KeyEventHandler(GenericExplorerImageTreeViewItemParamLogger_PreviewKeyUp);
            myItem.Name = "ParamLogger";

            if ((item.Items.Count > nPos) && (nPos >= 0))
                item.Items.Insert(nPos, myItem);
            else
                item.Items.Add(myItem);

            return myItem;
        }

        #endregion ParamLogger

        #region Diagram

        /// <summary>
        /// Creates the first Diagrams node, whose handlers open DiagramView. Insertion follows the
        /// same nPos rule.
        /// </summary>
        public static ImageTreeViewItem AddDiagramsOptionToList(Device oDevice, TreeViewItem item, int nPos)
        {
            Style Groupstyle = new Style(typeof(ImageTreeViewItem));
            ImageTreeViewItem myItem = new ImageTreeViewItem(20, 20, oDevice);
            myItem.Style = Groupstyle;
            myItem.SetLanguageTextBinding = "GenericExplorerDiagramsLabel";
            BitmapImage myImage = new BitmapImage();
            myImage.BeginInit();
            myImage.UriSource = new Uri("pack://application:,,,/Resources/Icons/Diagrams.png");
            myImage.EndInit();
            myItem.SelectedImage = myImage;
            myItem.MouseDoubleClick += new MouseButtonEventHandler(GenericExplorerImageTreeViewItemDiagrams_MouseDoubleClick);
            myItem.PreviewKeyUp += new KeyEventHandler(GenericExplorerImageTreeViewItemDiagrams_PreviewKeyUp);
            myItem.Name = "Diagrams";

            if ((item.Items.Count > nPos) && (nPos >= 0))
                item.Items.Insert(nPos, myItem);
            else
                item.Items.Add(myItem);

            return myItem;
        }

        /// <summary>
        /// Creates a second Diagrams node that looks the same as the first but whose handlers open
        /// Diagram2View instead.
        /// </summary>
        public static ImageTreeViewItem AddDiagrams2OptionToList(Device oDevice, TreeViewItem item, int nPos)
        {
            Style Groupstyle = new Style(typeof(ImageTreeViewItem));
            ImageTreeViewItem myItem = new ImageTreeViewItem(20, 20, oDevice);
            myItem.Style = Groupstyle;
            // Shares the Diagrams label key with AddDiagramsOptionToList, so OpenDiagramView and
            // OpenDiagram2View both pass their label check for either node. Which view opens is
            // decided only by which handlers the node was given.
            myItem.SetLanguageTextBinding = "GenericExplorerDiagramsLabel";
            BitmapImage myImage = new BitmapImage();
            myImage.BeginInit();
            myImage.UriSource = new Uri("pack://application:,,,/Resources/Icons/Diagrams.png");
            myImage.EndInit();
            myItem.SelectedImage = myImage;
            myItem.MouseDoubleClick += new MouseButtonEventHandler(GenericExplorerImageTreeViewItemDiagrams2_MouseDoubleClick);
            myItem.PreviewKeyUp += new KeyEventHandler(GenericExplorerImageTreeViewItemDiagrams2_PreviewKeyUp);
            // A distinct Name keeps this node apart from the first Diagrams node, since their
            // label and icon are identical.
            myItem.Name = "Diagrams2";

            if ((item.Items.Count > nPos) && (nPos >= 0))
                item.Items.Insert(nPos, myItem);
            else
                item.Items.Add(myItem);

            return myItem;
        }
        #endregion Diagram

        #region Param

        /// <summary>
        /// On a selected node, a double-click toggles expansion and marks the event handled. The
        /// parameter view is then opened whether or not the node was selected.
        /// </summary>
        public static void GenericExplorerImageTreeViewItemParams_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // expand or collapse when selected and mouse double clicker
            ImageTreeViewItem myItem = sender as ImageTreeViewItem;
            // The toggle needs the node to be selected already, so a double-click on an unselected
            // node only opens the view.
            if (myItem != null)
                if (myItem.IsSelected)
                {
                    // Toggles IsExpanded. Example: an expanded node collapses and a collapsed node
                    // expands.
                    if (myItem.IsExpanded)
                    {
                        myItem.IsExpanded = false;
                    }
                    else
                    {
                        myItem.IsExpanded = true;
                    }
                    e.Handled = true;
                }

            // now open the view
            OpenParameterView((ImageTreeViewItem)sender);
        }

        /// <summary>
        /// Keyboard counterpart of the double-click handler. Only key-up of Enter toggles expansion
        /// and opens the view; any other key passes through untouched.
        /// </summary>
        public static void GenericExplorerImageTreeViewItemParams_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // PreviewKeyUp fires for every key, so the Enter test keeps other keys from opening
            // the view.
            if(e.Key == System.Windows.Input.Key.Enter)
            {
                // expand or collapse when selected and mouse double clicker
                ImageTreeViewItem myItem = sender as ImageTreeViewItem;
                if (myItem != null)
                    if (myItem.IsSelected)
                    {
                        if (myItem.IsExpanded)
                        {
                            myItem.IsExpanded = false;
                        }
                        else
                        {
                            myItem.IsExpanded = true;
                        }
                        e.Handled = true;
                    }

                // now open the view
                OpenParameterView((ImageTreeViewItem)sender);
            }
        }

        /// <summary>
        /// Opens the parameter view for a node, creating it only once per node. Later calls reuse
        /// the stored view and show it again if it is no longer loaded.
        /// </summary>
        private static void OpenParameterView(ImageTreeViewItem myItem)
        {
            // Proceeds only when the node's Text equals the localized Parameters label. Because
            // that is the same key the factory bound, a view can only open from a node whose label
            // is the Parameters label in the current language.
            if ((myItem != null) && (myItem.Text == App.MyLanguageHandler.GetLocalizedString("GenericExplorerParamsLabel")))
            {
                // if current view does not exist - create new one and show it
                if (myItem.m_oCurrentView == null)
                {
                    // The view is constructed with the tree node, so it can reach the node and
                    // through it the device.
                    ParameterView newParameterView = new ParameterView(myItem);
                    // The docked tab title is bound to the parent node's Text, so the tab follows
                    // the parent's label. The cast requires the parent to be an ImageTreeViewItem.
                    System.Windows.Data.Binding binding = new System.Windows.Data.Binding("Text");
                    // Binding.Source is set to the parent node rather than this node, so the tab
                    // shows the parent's label, not "Parameters".
                    binding.Source = (ImageTreeViewItem)myItem.Parent;
                    newParameterView.SetBinding(AvalonDock.ManagedContent.TitleProperty, binding);

                    // create the icon
                    newParameterView.Icon = new ImageSourceConverter().ConvertFromString("pack://application:,,,/Resources/Icons/Parameters.png") as ImageSource;

                    ((WelriRixMainWindow)Application.Current.MainWindow).DocumentArea.Items.Add(newParameterView);
                    // The view is added to DocumentArea before Show is called with the main
                    // window's dockManager.
                    newParameterView.Show(((WelriRixMainWindow)Application.Current.MainWindow).dockManager);
                    newParameterView.Focus();

                    // Storing the view on the node is what makes later double-clicks reuse it
                    // instead of opening a duplicate.
                    myItem.m_oCurrentView = newParameterView;
                }
                else // otherwise show existing one
                {
                    // A stored view that is no longer loaded is shown again in the dock manager.
                    // Either way it then receives focus. The cast requires m_oCurrentView to be a
                    // ParameterView, which holds while only this method assigns it for Parameters
                    // nodes.
                    if (((ParameterView)myItem.m_oCurrentView).IsLoaded == false)
                    {
                        ((ParameterView)myItem.m_oCurrentView).Show(((WelriRixMainWindow)Application.Current.MainWindow).dockManager);
                    }
                    ((ParameterView)myItem.m_oCurrentView).Focus();
                }
            }
        }

        #endregion Param

        #region ActualValues

        /// <summary>
        /// Same toggle-then-open behaviour as the Parameters double-click handler, but it opens the
        /// actual values view.
        /// </summary>
        public static void GenericExplorerImageTreeViewItemActualValues_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // expand or collapse when selected and mouse double clicker
            ImageTreeViewItem myItem = sender as ImageTreeViewItem;
            if (myItem != null)
                if (myItem.IsSelected)
                {
                    if (myItem.IsExpanded)
                    {
                        myItem.IsExpanded = false;
                    }
                    else
                    {
                        myItem.IsExpanded = true;
                    }
                    e.Handled = true;
                }

            // now open the view
            OpenActualValuesView((ImageTreeViewItem)sender);
        }

        /// <summary>
        /// On key-up of Enter, toggles a selected node's expansion and opens the actual values
        /// view.
        /// </summary>
        public static void GenericExplorerImageTreeViewItemActualValues_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                // expand or collapse when selected and mouse double clicker
                ImageTreeViewItem myItem = sender as ImageTreeViewItem;
                if (myItem != null)
                    if (myItem.IsSelected)
                    {
                        if (myItem.IsExpanded)
                        {
                            myItem.IsExpanded = false;
                        }
                        else
                        {
                            myItem.IsExpanded = true;
                        }
                        e.Handled = true;
                    }

                // now open the view
                OpenActualValuesView((ImageTreeViewItem)sender);
            }
        }

        /// <summary>
        /// Creates the actual values view on first use and stores it on the node. Later calls show
        /// it again if it is not loaded and focus it.
        /// </summary>
        private static void OpenActualValuesView(ImageTreeViewItem myItem)
        {
            // The Text check compares against the Actual Values label key, the same key bound by
            // AddActualValuesOptionToList.
            if ((myItem != null) && (myItem.Text == App.MyLanguageHandler.GetLocalizedString("GenericExplorerActualValuesLabel")))
            {
                // if current view does not exist - create new one and show it
                if (myItem.m_oCurrentView == null)
                {
                    ActualValuesView newActualValuesView = new ActualValuesView(myItem);
                    System.Windows.Data.Binding binding = new System.Windows.Data.Binding("Text");
                    binding.Source = (ImageTreeViewItem)myItem.Parent;
                    newActualValuesView.SetBinding(AvalonDock.ManagedContent.TitleProperty, binding);

                    // create the icon
                    newActualValuesView.Icon = new ImageSourceConverter().ConvertFromString("pack://application:,,,/Resources/Icons/ActualValues.png") as ImageSource;

                    ((WelriRixMainWindow)Application.Current.MainWindow).DocumentArea.Items.Add(newActualValuesView);
                    newActualValuesView.Show(((WelriRixMainWindow)Application.Current.MainWindow).dockManager);
                    newActualValuesView.Focus();

                    myItem.m_oCurrentView = newActualValuesView;
                }
                else // otherwise show existing one
                {
                    if (((ActualValuesView)myItem.m_oCurrentView).IsLoaded == false)
                    {
                        ((ActualValuesView)myItem.m_oCurrentView).Show(((WelriRixMainWindow)Application.Current.MainWindow).dockManager);
                    }
                    ((ActualValuesView)myItem.m_oCurrentView).Focus();
                }
            }
        }

        #endregion ActualValues

        #region DataLogger

        /// <summary>
        /// Same toggle-then-open behaviour as the other double-click handlers, opening the data
        /// logger view.
        /// </summary>
        public static void GenericExplorerImageTreeViewItemDataLogger_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // expand or collapse when selected and mouse double clicker
            ImageTreeViewItem myItem = sender as ImageTreeViewItem;
            if (myItem != null)
                if (myItem.IsSelected)
                {
                    if (myItem.IsExpanded)
                    {
                        myItem.IsExpanded = false;
                    }
                    else
                    {
                        myItem.IsExpanded = true;
                    }
                    e.Handled = true;
                }

            // now open the view
            OpenDataLoggerView((ImageTreeViewItem)sender);
        }

        /// <summary>
        /// On key-up of Enter, toggles a selected node's expansion and opens the data logger view.
        /// </summary>
        public static void GenericExplorerImageTreeViewItemDataLogger_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                // expand or collapse when selected and mouse double clicker
                ImageTreeViewItem myItem = sender as ImageTreeViewItem;
                if (myItem != null)
                    if (myItem.IsSelected)
                    {
                        if (myItem.IsExpanded)
                        {
                            myItem.IsExpanded = false;
                        }
                        else
                        {
                            myItem.IsExpanded = true;
                        }
                        e.Handled = true;
                    }

                // now open the view
                OpenDataLoggerView((ImageTreeViewItem)sender);
            }
        }

        /// <summary>
        /// Creates or reuses the node's DataLoggerView in the same way as OpenParameterView. The
        /// title is bound to the parent node's Text, and the view is stored in m_oCurrentView.
        /// </summary>
        private static void OpenDataLoggerView(ImageTreeViewItem myItem)
        {
            if ((myItem != null) && (myItem.Text == App.MyLanguageHandler.GetLocalizedString("GenericExplorerDataLoggerLabel")))
            {
                // if current view does not exist - create new one and show it
                if (myItem.m_oCurrentView == null)
                {
                    DataLoggerView newDataLoggerView = new DataLoggerView(myItem);
                    System.Windows.Data.Binding binding = new System.Windows.Data.Binding("Text");
                    binding.Source = (ImageTreeViewItem)myItem.Parent;
                    newDataLoggerView.SetBinding(AvalonDock.ManagedContent.TitleProperty, binding);

                    // create the icon
                    newDataLoggerView.Icon = new ImageSourceConverter().ConvertFromString("pack://application:,,,/Resources/Icons/DataLogger.png") as ImageSource;

                    ((WelriRixMainWindow)Application.Current.MainWindow).DocumentArea.Items.Add(newDataLoggerView);
                    newDataLoggerView.Show(((WelriRixMainWindow)Application.Current.MainWindow).dockManager);
                    newDataLoggerView.Focus();

                    myItem.m_oCurrentView = newDataLoggerView;
                }
                else // otherwise show existing one
                {
                    if (((DataLoggerView)myItem.m_oCurrentView).IsLoaded == false)
                    {
                        ((DataLoggerView)myItem.m_oCurrentView).Show(((WelriRixMainWindow)Application.Current.MainWindow).dockManager);
                    }
                    ((DataLoggerView)myItem.m_oCurrentView).Focus();
                }
            }
        }

        #endregion DataLogger

        #region ParamLogger

        /// <summary>
        /// Same toggle-then-open behaviour as the other double-click handlers, opening the param
        /// logger view.
        /// </summary>
        public static void GenericExplorerImageTreeViewItemParamLogger_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // expand or collapse when selected and mouse double clicker
            ImageTreeViewItem myItem = sender as ImageTreeViewItem;
            if (myItem != null)
                if (myItem.IsSelected)
                {
                    if (myItem.IsExpanded)
                    {
                        myItem.IsExpanded = false;
                    }
                    else
                    {
                        myItem.IsExpanded = true;
                    }
                    e.Handled = true;
                }

            // now open the view
            OpenParamLoggerView((ImageTreeViewItem)sender);
        }

        /// <summary>
        /// On key-up of Enter, toggles a selected node's expansion and opens the param logger view.
        /// </summary>
        public static void GenericExplorerImageTreeViewItemParamLogger_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                // expand or collapse when selected and mouse double clicker
                ImageTreeViewItem myItem = sender as ImageTreeViewItem;
                if (myItem != null)
                    if (myItem.IsSelected)
                    {
                        if (myItem.IsExpanded)
                        {
                            myItem.IsExpanded = false;
                        }
                        else
                        {
                            myItem.IsExpanded = true;
                        }
                        e.Handled = true;
                    }

                // now open the view
                OpenParamLoggerView((ImageTreeViewItem)sender);
            }
        }

        /// <summary>
        /// Creates or reuses the node's ParamLoggerView. It needs the node's Text to match the
        /// Param Logger label and its parent to be an ImageTreeViewItem for the title binding.
        /// </summary>
        private static void OpenParamLoggerView(ImageTreeViewItem myItem)
        {
            if ((myItem != null) && (myItem.Text == App.MyLanguageHandler.GetLocalizedString("GenericExplorerParamLoggerLabel")))
            {
                // if current view does not exist - create new one and show it
                if (myItem.m_oCurrentView == null)
                {
                    ParamLoggerView newParamLoggerView = new ParamLoggerView(myItem);
                    System.Windows.Data.Binding binding = new System.Windows.Data.Binding("Text");
                    binding.Source = (ImageTreeViewItem)myItem.Parent;
                    newParamLoggerView.SetBinding(AvalonDock.ManagedContent.TitleProperty, binding);

                    // create the icon
                    newParamLoggerView.Icon = new ImageSourceConverter().ConvertFromString("pack://application:,,,/Resources/Icons/ParamLogger.png") as ImageSource;

                    ((WelriRixMainWindow)Application.Current.MainWindow).DocumentArea.Items.Add(newParamLoggerView);
                    newParamLoggerView.Show(((WelriRixMainWindow)Application.Current.MainWindow).dockManager);
                    newParamLoggerView.Focus();

                    myItem.m_oCurrentView = newParamLoggerView;
                }
                else // otherwise show existing one
                {
                    if (((ParamLoggerView)myItem.m_oCurrentView).IsLoaded == false)
                    {
                        ((ParamLoggerView)myItem.m_oCurrentView).Show(((WelriRixMainWindow)Application.Current.MainWindow).dockManager);
                    }
                    ((ParamLoggerView)myItem.m_oCurrentView).Focus();
                }
            }
        }

        #endregion ParamLogger

        #region Diagram

        /// <summary>
        /// Double-click handler attached only to the first Diagrams node; it toggles expansion on a
        /// selected node and opens DiagramView.
        /// </summary>
        public static void GenericExplorerImageTreeViewItemDiagrams_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // expand or collapse when selected and mouse double clicker
            ImageTreeViewItem myItem = sender as ImageTreeViewItem;
            if (myItem != null)
                if (myItem.IsSelected)
                {
                    if (myItem.IsExpanded)
                    {
                        myItem.IsExpanded = false;
                    }
                    else
                    {
                        myItem.IsExpanded = true;
                    }
                    e.Handled = true;
                }

            // now open the view
            OpenDiagramView((ImageTreeViewItem)sender);
        }

        /// <summary>
        /// On key-up of Enter, toggles a selected node's expansion and opens DiagramView.
        /// </summary>
        public static void GenericExplorerImageTreeViewItemDiagrams_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                // expand or collapse when selected and mouse double clicker
                ImageTreeViewItem myItem = sender as ImageTreeViewItem;
                if (myItem != null)
                    if (myItem.IsSelected)
                    {
                        if (myItem.IsExpanded)
                        {
                            myItem.IsExpanded = false;
                        }
                        else
                        {
                            myItem.IsExpanded = true;
                        }
                        e.Handled = true;
                    }

                // now open the view
                OpenDiagramView((ImageTreeViewItem)sender);
            }
        }

        /// <summary>
        /// Creates or reuses the node's DiagramView. The cast in the reuse branch requires
        /// m_oCurrentView to hold a DiagramView.
        /// </summary>
        private static void OpenDiagramView(ImageTreeViewItem myItem)
        {
            if ((myItem != null) && (myItem.Text == App.MyLanguageHandler.GetLocalizedString("GenericExplorerDiagramsLabel")))
            {
                // if current view does not exist - create new one and show it
                if (myItem.m_oCurrentView == null)
                {
                    DiagramView newDiagramView = new DiagramView(myItem);
                    System.Windows.Data.Binding binding = new System.Windows.Data.Binding("Text");
                    binding.Source = (ImageTreeViewItem)myItem.Parent;
                    newDiagramView.SetBinding(AvalonDock.ManagedContent.TitleProperty, binding);

                    // create the icon
                    newDiagramView.Icon = new ImageSourceConverter().ConvertFromString("pack://application:,,,/Resources/Icons/Diagrams.png") as ImageSource;

                    ((WelriRixMainWindow)Application.Current.MainWindow).DocumentArea.Items.Add(newDiagramView);
                    newDiagramView.Show(((WelriRixMainWindow)Application.Current.MainWindow).dockManager);
                    newDiagramView.Focus();

                    myItem.m_oCurrentView = newDiagramView;
                }
                else // otherwise show existing one
                {
                    if (((DiagramView)myItem.m_oCurrentView).IsLoaded == false)
                    {
                        ((DiagramView)myItem.m_oCurrentView).Show(((WelriRixMainWindow)Application.Current.MainWindow).dockManager);
                    }
                    ((DiagramView)myItem.m_oCurrentView).Focus();
                }
            }
        }

        /// <summary>
        /// Double-click handler attached only to the Diagrams2 node; it toggles expansion on a
        /// selected node and opens Diagram2View.
        /// </summary>
        public static void GenericExplorerImageTreeViewItemDiagrams2_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // expand or collapse when selected and mouse double clicker
            ImageTreeViewItem myItem = sender as ImageTreeViewItem;
            if (myItem != null)
                if (myItem.IsSelected)
                {
                    if (myItem.IsExpanded)
                    {
                        myItem.IsExpanded = false;
                    }
                    else
                    {
                        myItem.IsExpanded = true;
                    }
                    e.Handled = true;
                }

            // now open the view
            OpenDiagram2View((ImageTreeViewItem)sender);
        }

        /// <summary>
        /// On key-up of Enter, toggles a selected node's expansion and opens Diagram2View.
        /// </summary>
        public static void GenericExplorerImageTreeViewItemDiagrams2_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                // expand or collapse when selected and mouse double clicker
                ImageTreeViewItem myItem = sender as ImageTreeViewItem;
                if (myItem != null)
                    if (myItem.IsSelected)
                    {
                        if (myItem.IsExpanded)
                        {
                            myItem.IsExpanded = false;
                        }
                        else
                        {
                            myItem.IsExpanded = true;
                        }
                        e.Handled = true;
                    }

                // now open the view
                OpenDiagram2View((ImageTreeViewItem)sender);
            }
        }

        /// <summary>
        /// Creates or reuses the node's Diagram2View, using the same Diagrams label check and
        /// Diagrams icon as OpenDiagramView.
        /// </summary>
        private static void OpenDiagram2View(ImageTreeViewItem myItem)
        {
            // This label check cannot tell the two Diagrams nodes apart, since both bind the same
            // key; the wiring in AddDiagrams2OptionToList ensures only that node reaches here.
            if ((myItem != null) && (myItem.Text == App.MyLanguageHandler.GetLocalizedString("GenericExplorerDiagramsLabel")))
            {
                // if current view does not exist - create new one and show it
                if (myItem.m_oCurrentView == null)
                {
                    Diagram2View newDiagramView = new Diagram2View(myItem);
                    System.Windows.Data.Binding binding = new System.Windows.Data.Binding("Text");
                    binding.Source = (ImageTreeViewItem)myItem.Parent;
                    newDiagramView.SetBinding(AvalonDock.ManagedContent.TitleProperty, binding);

                    // create the icon
                    newDiagramView.Icon = new ImageSourceConverter().ConvertFromString("pack://application:,,,/Resources/Icons/Diagrams.png") as ImageSource;

                    ((WelriRixMainWindow)Application.Current.MainWindow).DocumentArea.Items.Add(newDiagramView);
                    newDiagramView.Show(((WelriRixMainWindow)Application.Current.MainWindow).dockManager);
                    newDiagramView.Focus();

                    myItem.m_oCurrentView = newDiagramView;
                }
                else // otherwise show existing one
                {
                    // The cast requires m_oCurrentView to hold a Diagram2View, which holds because
                    // only this method assigns it for the Diagrams2 node.
                    if (((Diagram2View)myItem.m_oCurrentView).IsLoaded == false)
                    {
                        ((Diagram2View)myItem.m_oCurrentView).Show(((WelriRixMainWindow)Application.Current.MainWindow).dockManager);
                    }
                    ((Diagram2View)myItem.m_oCurrentView).Focus();
                }
            }
        }
        #endregion Diagram



    }
}
