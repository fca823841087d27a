/*
 * Shows one device's supported subdevices in a tree and hosts a DiagramViewContent for the item
 * selected in that tree. The constructor reads the device from the explorer item, builds the tree,
 * and subscribes to model-change, password-change and closing events. A "Device refreshed" model
 * change for this device's location clears the current content and rebuilds the tree on the UI
 * thread. A password change recreates the content for the selected item. ShowContentView swaps
 * content by raising CleanUp so the old content can detach, then links the new content to both
 * this view and its tree item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Management;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AvalonDock;
using GartarioWCFLibrary.Model;
using WelriRix.Language;
using System.Windows.Threading;
using System.Security.Cryptography;
using GartarioWCFLibrary;
using Visiblox.Charts;

namespace WelriRix
{
    /// <summary>
    /// Interaktionslogik für DiagramView.xaml
    /// </summary>
    public partial class DiagramView : DocumentContent
    {
        #region VARIABLES

        // Root
        private ImageTreeViewItem m_oCurrentExplorerItem; // ExplorerItem of the current device

        // save data
        private Device m_oDevice;

        // Closing
        private bool m_bClosing;

        // view
        private DiagramViewContent m_oCurrentDiagramViewContent;
        /// <summary>
        /// Width of the tree column, saved when the explorer collapses and restored when it
        /// expands; until the first collapse it holds the default GridLength.
        /// </summary>
        private GridLength m_oPreviousExpandLength;

        #endregion VARIABLES

        #region EVENTS

        /// <summary>
        /// Event gets thrown, when the current content view is replaced => Cleanup.
        /// </summary>
        public event EventHandler CleanUp;

        #endregion EVENTS

        #region CONSTRUCTOR

        /// <summary>
        /// Constructor of DiagramView.
        /// </summary>
        /// <param name="oExplorerItem">The current Explorer Item which was selected in explorer pane</param>
        public DiagramView(ImageTreeViewItem oExplorerItem)
        {
            // If the explorer item's content cannot be cast to Device, the error is shown in a
            // message box and construction continues.
            try
            {
                m_oCurrentExplorerItem = oExplorerItem;
                // The explorer item's Content is expected to be a Device; BuildParamExplorer and
                // the location check in ModelAccess_ModelChanged both read from this field.
                m_oDevice = (Device)(m_oCurrentExplorerItem.Content);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error in DiagramView with Message:" + ex, "Error", MessageBoxButton.OK, MessageBoxImage.Error); 
            }

            // InitializeComponent has to run before BuildParamExplorer, which fills the
            // DiagramViewView tree declared in XAML.
            InitializeComponent();

            BuildParamExplorer();

            // Event: Notify, if ModelAccess has new Data
            App.MyModelAccess.ModelChanged += new EventHandler(ModelAccess_ModelChanged);

            // Event: Notification of Password Change
            ModelAccessWrapper.PasswordChanged += new EventHandler(DiagramView_PasswordChanged);

            // Each subscription made here is removed again at the end of DiagramView_Closing.
            Closing += new EventHandler<System.ComponentModel.CancelEventArgs>(DiagramView_Closing);
        }

        /// <summary>
        /// Eventhandler for closing event.
        /// </summary>
        private void DiagramView_Closing(object sender, CancelEventArgs e)
        {
            DiagramView oCloseView = sender as DiagramView;
            // The flag is set before teardown starts, so code reading bClosing sees the view as
            // closing while the steps below run.
            bClosing = true;

            try
            {
                // The hosted content is detached from the control and the field, so this view
                // holds no reference to it afterwards.
                DiagramViewContentControlSD.Content = null;
                m_oCurrentDiagramViewContent = null;

                // remove connections

                ((WelriRixMainWindow)App.Current.MainWindow).DocumentArea.Items.Remove(oCloseView);
                // Clears the explorer item's back-reference to this view, so the item no longer
                // points at a closed document.
                m_oCurrentExplorerItem.m_oCurrentView = null;

                // The first collection queues unreachable objects for finalization,
                // WaitForPendingFinalizers runs them, and the second collection reclaims what the
                // finalizers released.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
            catch (Exception ex)
            {
                // Failures during teardown are only logged, and the unsubscribing below still
                // runs.
                Console.WriteLine("WPFClient: DiagramView Closing Exception" + ex.ToString());
            }

            // Event rem setting
            App.MyModelAccess.ModelChanged -= new EventHandler(ModelAccess_ModelChanged);
            // Removing with a newly created delegate works because delegates compare equal when
            // target and method match; this stops the constructor's subscriptions from calling
            // into a closed view.
            ModelAccessWrapper.PasswordChanged -= new EventHandler(DiagramView_PasswordChanged);
            Closing -= new EventHandler<System.ComponentModel.CancelEventArgs>(DiagramView_Closing);
        }

        #endregion CONSTRUCTOR

        #region METHODS

        /// <summary>
        /// Eventhandler for model change.
        /// </summary>
        private void ModelAccess_ModelChanged(object sender, EventArgs oEventArgs)
        {
            // The model raises its own event-args type: strInfo names the kind of change, and
            // strLocation identifies the device it concerns.
            GartarioWCFLibrary.ExternalController.ModelAccess.MyEventArgs args = oEventArgs as GartarioWCFLibrary.ExternalController.ModelAccess.MyEventArgs;

            // Only a refresh of this view's own device, matched by location, triggers a rebuild;
            // every other change is ignored.
            if (((args.strInfo == "Device refreshed") && (args.strLocation.Equals(m_oDevice.strLocation))))
            {
                // The new thread only marshals DiagramView_UpdateSubDeviceList onto the UI thread
                // with Dispatcher.Invoke and waits there. The code that raised ModelChanged
                // therefore returns at once, while the tree is still touched only on the UI
                // thread.
                Thread oUpdateSubDeviceListThread = new Thread(() => this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(DiagramView_UpdateSubDeviceList))) { Name = "WPFClient:DiagramView - Update SubDevice List" };
                oUpdateSubDeviceListThread.Start();
            }
        }

        /// <summary>
        /// refreshes subdevicelist.
        /// </summary>
        private void DiagramView_UpdateSubDeviceList()
        {
            ImageTreeViewItem oItem = null;

            // With no content shown, there is nothing to tear down and only the tree is rebuilt.
            if (m_oCurrentDiagramViewContent != null)
            {
                oItem = m_oCurrentDiagramViewContent.GetParent();

                // Passing null raises CleanUp and clears the current content without showing
                // anything new.
                ShowContentView(null);
            }

            // The tree is rebuilt from m_oDevice, so it reflects the refreshed subdevice lists.
            BuildParamExplorer();
        }

        private ImageTreeViewItem GetImageTreeViewItemSD(SubDevice oSubDevice)
        {
            // The subdevice becomes the item's Content, which
            // DiagramViewImageTreeViewItem_Selected later checks by type.
            ImageTreeViewItem oItem = new ImageTreeViewItem(25, 25, oSubDevice);

            oItem.SetLanguageTextBinding = oSubDevice.strResourceName;
            oItem.SetToolTipBinding = oSubDevice.strResourceToolTip;
            System.Windows.Media.Imaging.BitmapImage oBitmapImageSD = new System.Windows.Media.Imaging.BitmapImage();

            try
            {

                oBitmapImageSD.BeginInit();
                // The icon file name comes from the subdevice's link resource string; for example,
                // a string "Abc" gives .../Resources/Icons/Device/Abc.png.
                oBitmapImageSD.UriSource = new Uri("pack://application:,,,/Resources/Icons/Device/" + oSubDevice.oLink.GetResourceString() + ".png");
                oBitmapImageSD.EndInit();

            }
            catch (Exception ex)
            {
                // If building or loading that icon throws, a new BitmapImage pointing to
                // Default.png is used instead.
                Console.WriteLine("WPFClient: DiagramView GetImageTreeViewItemSD Exception" + ex.ToString());
                oBitmapImageSD = null;
                oBitmapImageSD = new System.Windows.Media.Imaging.BitmapImage();
                oBitmapImageSD.BeginInit();
                oBitmapImageSD.UriSource = new Uri("pack://application:,,,/Resources/Icons/Device/Default.png");
                oBitmapImageSD.EndInit();

            }

            oItem.IsExpanded = true;
            oItem.SelectedImage = oBitmapImageSD;
            oItem.Margin = new Thickness(0, 0, 5, 0);
            // Every "subdevice" explorer pane item gets a event thrower when selected
            oItem.Selected += new RoutedEventHandler(DiagramViewImageTreeViewItem_Selected);
            return oItem;
         
        }

        private void BuildParamExplorer()
        {
            // The wait cursor is reset in the catch block and again after it. An exception stops
            // the rest of the subdevices from being added, but the items added so far stay in the
            // tree.
            Mouse.SetCursor(Cursors.Wait);

            // clear current tree
            DiagramViewView.Items.Clear();

            try
            {
                // The tree is flat: each group's subdevices are added directly at the top level,
                // and the groups themselves get no item.
                foreach (GroupSubDevice oGSD in m_oDevice.listGroupSubDevice)
                {
                    foreach (SubDevice oSD in oGSD.listSubDevice)
                    {
                        //this shows only subdevices, that are supported by the model
                        if (oSD.oActualValues.listLink != null && oSD.oActualValues.listLink.Count > 0)
                        {
                            // A subdevice with a null or empty oActualValues.listLink is skipped,
                            // so it never gets a tree item.
                            ImageTreeViewItem oItemSD = GetImageTreeViewItemSD(oSD);

                            DiagramViewView.Items.Add(oItemSD);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Mouse.SetCursor(Cursors.Arrow);
                Console.WriteLine("WPFClient: DiagramView BuildParamExplorer Exception" + ex.ToString());
            }

            Mouse.SetCursor(Cursors.Arrow);
        }

        #region PARAMEXPLORER

        /// <summary>
        /// Event handler for the Click event of the RootItemContextMenueCollpaseItem control.
        /// </summary>
        private void RootItemContextMenueCollapse_Click(object sender, RoutedEventArgs e)
        {
            // Each item is cast to ImageTreeViewItem, which matches what BuildParamExplorer adds.
            // Only the top-level items and their direct children are collapsed; deeper levels keep
            // their state.
            foreach (ImageTreeViewItem rootItem in DiagramViewView.Items)
            {
                if (rootItem.IsExpanded == true)
                {
                    rootItem.IsExpanded = false;
                }
                if (rootItem.Items.Count != 0)
                {
                    foreach (ImageTreeViewItem childItem in rootItem.Items)
                    {
                        childItem.IsExpanded = false;
                    }
                }
            }
        }

        /// <summary>
        /// Event handler for the Click event of the RootItemContextMenueExpandItem control.
        /// </summary>
        private void RootItemContextMenueExpand_Click(object sender, RoutedEventArgs e)
        {
            // This mirrors the collapse handler: it expands the top-level items and their direct
            // children, and leaves deeper levels unchanged.
            foreach (ImageTreeViewItem rootItem in DiagramViewView.Items)
            {
                if (rootItem.IsExpanded == false)
                {
                    rootItem.IsExpanded = true;
                }
                if (rootItem.Items.Count != 0)
                {
                    foreach (ImageTreeViewItem childItem in rootItem.Items)
                    {
                        childItem.IsExpanded = true;
                    }
                }
            }
        }

        #endregion PARAMEXPLORER

        /// <summary>
        /// Returns the parent explorer item
        /// </summary>
        public ImageTreeViewItem GetParent()
        {
            return m_oCurrentExplorerItem;
        }

        /// <summary>
        /// Getter/Setter for Property bClosing
        /// </summary>
        public bool bClosing
        {
            get { return m_bClosing; }
            set { m_bClosing = value; }
        }

        #endregion METHODS

        #region EVENT HANDLER

        /// <summary>
        /// Event handeler to adapt the width of the treeview when expander expands 
        /// </summary>
        private void DiagramTreeExplorer_Expanded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Restores the width saved by DiagramTreeExplorer_Collapsed, then brings back the
            // 100-unit minimum and re-enables the splitter.
            DiagramViewGrid.ColumnDefinitions[0].Width = m_oPreviousExpandLength;
            DiagramViewColumnDefinition.MinWidth = 100;
            GridSplitter1.IsEnabled = true;
        }

        /// <summary>
        /// Event handeler to adapt the width of the treeview when expander collapses 
        /// </summary>
        private void DiagramTreeExplorer_Collapsed(object sender, System.Windows.RoutedEventArgs e)
        {
            // The width is saved before the column switches to Auto, so the column can shrink to
            // the collapsed expander and still return to the user's width later. MinWidth has to
            // drop to 0, or the column could not get narrower than 100.
            m_oPreviousExpandLength = DiagramViewGrid.ColumnDefinitions[0].Width; //This contains information about the width of the column
            DiagramViewGrid.ColumnDefinitions[0].Width = GridLength.Auto;
            DiagramViewColumnDefinition.MinWidth = 0;
            GridSplitter1.IsEnabled = false;
        }

        public void DiagramViewImageTreeViewItem_Selected(object sender, RoutedEventArgs e)
        {
            ImageTreeViewItem oEventThrower = sender as ImageTreeViewItem;
            Type oContentType = oEventThrower.Content.GetType();

            // Only these three content types open a diagram view; selecting anything else leaves
            // the current content in place.
            if ((oContentType == typeof(ParamAssembly)) || ((oContentType == typeof(GroupParamAssembly))) || ((oContentType == typeof(SubDevice))))
            {
                ShowContentView(oEventThrower);
            }

            // Selected bubbles up through parent TreeViewItems, so marking it handled keeps
            // ancestors from reacting to the same selection.
            e.Handled = true;
        }

        /// <summary>
        /// Adds a DiagramViewContent to the Diagram View for the selected Subdevice
        /// </summary>
        private void ShowContentView(ImageTreeViewItem oItem)
        {
            // Cleanup of old content
            if (m_oCurrentDiagramViewContent != null)
            {
                // Announce Cleanup to Subscribers
                if (CleanUp != null)
                {
                    // CleanUp is raised before the references are dropped, so each
                    // DiagramViewContent that subscribed in its constructor can close its diagram
                    // and unsubscribe itself.
                    CleanUp(this, new System.EventArgs());
                }

                // Call Cleanup of old content
                  m_oCurrentDiagramViewContent.GetParent().m_oCurrentView = null;
                  // The old tree item's back-reference is cleared first, so that item no longer
                  // points to discarded content.
                  m_oCurrentDiagramViewContent = null;
                  DiagramViewContentControlSD.Content = null;
            }

            // A null item only clears the content, which DiagramView_UpdateSubDeviceList relies
            // on.
            if (oItem == null)
            {
                return;
            }

            // create new item view and associate it with the ImageTreeViewItem
            // the view in the tree item dispose if the parameter manager is closed
            DiagramViewContent oDiagramViewContent = new DiagramViewContent(oItem, this);
            // The tree item keeps a back-reference to its view; both this class and
            // DiagramViewContent set it back to null during cleanup.
            oItem.m_oCurrentView = oDiagramViewContent;
            m_oCurrentDiagramViewContent = (DiagramViewContent)oItem.m_oCurrentView;

            // Once content is shown, the main window's print and print-preview menu items are
            // enabled.
            DiagramViewContentControlSD.Content = (DiagramViewContent)oItem.m_oCurrentView;

            ((WelriRixMainWindow)App.Current.MainWindow).MenueItemPrint.IsEnabled = true;
            ((WelriRixMainWindow)App.Current.MainWindow).MenueItemPrintPreview.IsEnabled = true;
        }

        private void DiagramView_PasswordChanged(object sender, EventArgs e)
        {
            // Only content that is already showing is rebuilt, using the tree's selected item. If
            // nothing is selected, ShowContentView receives null and only clears the content.
            if (m_oCurrentDiagramViewContent != null)
            {
                //Refresh current view
                ShowContentView((ImageTreeViewItem)DiagramViewView.SelectedItem);
            }
        }


        #endregion EVENT

    }
}
