/*
 * Shows a docked pane for one device: a tree on the left with one node for each subdevice that has
 * a change history, and a ParamLoggerViewContent on the right for the selected node. The
 * constructor reads the device from the explorer item's Content, builds the tree and subscribes to
 * model-change and password-change events. The Closing handler removes those subscriptions and
 * takes the pane out of the main window's DocumentArea. A "Device refreshed" event for this
 * device's location clears the right side and rebuilds the tree, and a password change rebuilds
 * the right side. Only one content view exists at a time. It is held in
 * currentParamLoggerViewContent and also in the owning tree item's m_oCurrentView.
 */
using System;
using System.Windows.Media.Imaging;
using AvalonDock;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.ComponentModel;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using GartarioWCFLibrary.Model;
using System.Windows.Markup;
using WelriRix;

namespace WelriRix
{
    /// <summary>
    /// Interaction logic for ParamLoggerView.xaml
    /// </summary>
    public partial class ParamLoggerView : DocumentContent
    {
        #region declaration

        //from whom I am child
        private ImageTreeViewItem m_oCurrentExplorerItem;

        //the current device
        private GartarioWCFLibrary.Model.Device m_oDevice;


        /// <summary>
        /// Set to true when the Closing handler starts and never reset; read through AtClosing.
        /// </summary>
        private bool atClosing = false;


        //the current type of view on right side
        //add new views here
        private ParamLoggerViewContent currentParamLoggerViewContent;


        /// <summary>
        /// Width of the tree column, saved on collapse and restored on expand; until the first
        /// collapse it holds the struct's default value.
        /// </summary>
        private GridLength previousExpandLength;


        /// <summary>
        /// Raised by ShowContentView just before the current content view is dropped, so listeners
        /// can let go of what they hold for it.
        /// </summary>
        public event EventHandler CleanUp;

        #endregion

        #region public

        /// <summary>
        /// If the explorer item's Content is not a Device, the cast throws and a message box shows
        /// the error, but construction goes on with m_oDevice null; BuildParamExplorer then catches
        /// its own exception and the tree stays empty.
        /// </summary>
        public ParamLoggerView(ImageTreeViewItem oExplorerItem)
        {
            try
            {
                //the treeviewitem I am child of in Explorer
                m_oCurrentExplorerItem = oExplorerItem;
                //device shorter
                m_oDevice = (Device)m_oCurrentExplorerItem.Content;

            }
            catch (Exception E)
            {
                MessageBox.Show("Error in ParamLoggerView with Message:" + E, "Error", MessageBoxButton.OK, MessageBoxImage.Error);

            }

            // Must run before BuildParamExplorer, because the tree control ParamLoggerViewView is
            // created from the XAML here.
            InitializeComponent();

            this.BuildParamExplorer();

            // The event sources hold a reference to this view until the end of the Closing handler
            // removes these handlers again.
            App.MyModelAccess.ModelChanged += ModelAccess_ModelChanged;
            ModelAccessWrapper.PasswordChanged += ParamLoggerView_PasswordChanged;
            this.Closing += ParamLoggerView_Closing;
        }

        /// <summary>
        /// The sender is this view itself. Order: detach the content, remove the pane from the
        /// document area, clear the explorer item's back-reference, force a collection, then
        /// unsubscribe.
        /// </summary>
        void ParamLoggerView_Closing(object sender, CancelEventArgs e)
        {
            ParamLoggerView oView = sender as ParamLoggerView;

            // Set first, so the flag is already true while the rest of the teardown runs.
            this.AtClosing = true;

            try
            {
                // After this and the next step, this view holds no reference to the dynamically
                // created content.
                ParamLoggerViewContentScrollViewer.Content = null;

                //nicht löschen wegen dynamischer Erzeugung in ParamLoggerViewContent
                currentParamLoggerViewContent = null;

                //remove the whole view
                ((WelriRixMainWindow)Application.Current.MainWindow).DocumentArea.Items.Remove(oView);
                // Clears the reference the explorer item keeps to this pane.
                m_oCurrentExplorerItem.m_oCurrentView = null;

                // Collect, wait for finalizers, then collect again; the second pass reclaims
                // objects whose finalizers ran in between.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();

            }
            catch (Exception ex)
            {

                Console.WriteLine("WPFClient: ParamLoggerView Closing Exception " + ex.ToString());

            }

            // Outside the try, so the handlers are removed even when the removal above throws.
            App.MyModelAccess.ModelChanged -= ModelAccess_ModelChanged;
            ModelAccessWrapper.PasswordChanged -= ParamLoggerView_PasswordChanged;
            this.Closing -= ParamLoggerView_Closing;
        }


        /// <summary>
        /// Only "Device refreshed" events whose location equals this device's location cause work.
        /// The rebuild runs on a new named thread that hands it back to the UI dispatcher through
        /// Dispatcher.Invoke, so this handler returns without waiting for it.
        /// </summary>
        private void ModelAccess_ModelChanged(Object sender, EventArgs myEventArgs)
        {
            GartarioWCFLibrary.ExternalController.ModelAccess.MyEventArgs MyArgs;
            MyArgs = myEventArgs as GartarioWCFLibrary.ExternalController.ModelAccess.MyEventArgs;

            //im  ParamLoggerView interessieren nur events for device refresh
            if (MyArgs.strInfo == "Device refreshed" && MyArgs.strLocation.Equals(m_oDevice.strLocation))
            {
                Thread oThread = new Thread(() => Dispatcher.Invoke(DispatcherPriority.Normal, (Action)this.ParamLoggerView_UpdateSubDeviceList))
                {
                    Name = "WPFClient:ParamLoggerView - Update SubDevice List"
                };
                oThread.Start();
            }
        }

        /// <summary>
        /// Drops any shown content view through ShowContentView(null), which also raises CleanUp,
        /// then rebuilds the tree from the device's current subdevice lists.
        /// </summary>
        private void ParamLoggerView_UpdateSubDeviceList()
        {

            ImageTreeViewItem oContent = null;
            if (currentParamLoggerViewContent != null)
            {

                oContent = currentParamLoggerViewContent.GetParent() as ImageTreeViewItem;

                //remove the whole view
                ShowContentView(null);
            }
            //build anew
            BuildParamExplorer();
        }

        #endregion

        #region private

        private ImageTreeViewItem GetImageTreeViewItemSD(GartarioWCFLibrary.Model.SubDevice oSubDevice)
        {
            ImageTreeViewItem oLocalTreeViewItem = new ImageTreeViewItem(25, 25, oSubDevice);

            oLocalTreeViewItem.SetLanguageTextBinding = oSubDevice.strResourceName;
            oLocalTreeViewItem.SetToolTipBinding = oSubDevice.strResourceToolTip;

            BitmapImage myBitmapImage = new BitmapImage();
            // If loading that icon throws, Default.png from the same folder is used instead; an
            // exception while loading the default is not caught here.
            try
            {
                myBitmapImage.BeginInit();
                myBitmapImage.UriSource = new Uri(@"pack://application:,,,/Resources/Icons/Device/" + oSubDevice.oLink.GetResourceString() + ".png");
                myBitmapImage.EndInit();
            }
            catch (Exception E)
            {
                Console.WriteLine("WPFClient: ParamLoggerView GetImageTreeViewItemSD Exception" + E);
                //default
                myBitmapImage = null;
                myBitmapImage = new BitmapImage();
                myBitmapImage.BeginInit();
                myBitmapImage.UriSource = new Uri(@"pack://application:,,,/Resources/Icons/Device/Default.png");
                myBitmapImage.EndInit();

            }

            oLocalTreeViewItem.IsExpanded = true;
            oLocalTreeViewItem.SelectedImage = myBitmapImage;
            oLocalTreeViewItem.Margin = new Thickness(0, 0, 5, 0);


            // Selecting the node routes to ParamLoggerViewImageTreeViewItem_Selected, which
            // accepts SubDevice content.
            oLocalTreeViewItem.Selected += new RoutedEventHandler(ParamLoggerViewImageTreeViewItem_Selected);

            return oLocalTreeViewItem;
        }

        /// <summary>
        /// Clears the tree, then adds a node for each subdevice in every group whose oChangeHistory
        /// is non-null. The wait cursor shows for the duration. An exception part way through keeps
        /// the nodes added so far and is only logged.
        /// </summary>
        private void BuildParamExplorer()
        {


            Mouse.SetCursor(Cursors.Wait);

            ParamLoggerViewView.Items.Clear();
            //iterate group subdevices
            try
            {
                foreach (GroupSubDevice oLocalGroupSubDevice in m_oDevice.listGroupSubDevice)
                {
                    //iterate subdevices
                    foreach (SubDevice oLocalSubDevice in oLocalGroupSubDevice.listSubDevice)
                    {
                        //nur dort anzeigen, wo der parameterlogger verfügbar ist
                        //der parameterlogger ist nicht für alle subdevices verfügbar, deshalb muss hier geprüft werden
                        if (oLocalSubDevice.oChangeHistory != null)
                        {
                            ImageTreeViewItem oLocalSubDeviceTreeViewItem = GetImageTreeViewItemSD(oLocalSubDevice);

                            ParamLoggerViewView.Items.Add(oLocalSubDeviceTreeViewItem);

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The arrow cursor is restored here and again after the catch, so it comes back on
                // both success and failure.
                Mouse.SetCursor(Cursors.Arrow);

                Console.WriteLine("WPFClient: ParamLoggerView BuildParamExplorer Exception" + ex);
            }
            Mouse.SetCursor(Cursors.Arrow);

        }

        #region events
        /// <summary>
        /// Collapses each top-level node and its direct children; deeper levels keep their state.
        /// Every child is cast to ImageTreeViewItem.
        /// </summary>
        private void RootItemContextMenueCollapse_Click(object sender, RoutedEventArgs e)
        {
            foreach (ImageTreeViewItem oLocalItem in ParamLoggerViewView.Items)
            {
                if (oLocalItem.IsExpanded)
                {
                    oLocalItem.IsExpanded = false;
                }

                if (oLocalItem.Items.Count != 0)
                {
                    foreach (Object oItem in oLocalItem.Items)
                    {
                        (oItem as ImageTreeViewItem).IsExpanded = false;
                    }
                }


            }
        }

        /// <summary>
        /// Mirror of the collapse handler: expands top-level nodes and their direct children only.
        /// </summary>
        private void RootItemContextMenueExpand_Click(object sender, RoutedEventArgs e)
        {
            foreach (ImageTreeViewItem oLocalItem in ParamLoggerViewView.Items)
            {
                if (oLocalItem.IsExpanded == false)
                {
                    oLocalItem.IsExpanded = true;
                }

                if (oLocalItem.Items.Count != 0)
                {
                    foreach (Object oItem in oLocalItem.Items)
                    {
                        (oItem as ImageTreeViewItem).IsExpanded = true;
                    }
                }


            }
        }

        #endregion

        #endregion

        #region external routines

        /// <summary>
        /// Returns the explorer tree item this pane was opened from.
        /// </summary>
        public ImageTreeViewItem GetParent()
        {
            return m_oCurrentExplorerItem;
        }

        #endregion

        #region properties
        public bool AtClosing
        {
            get { return this.atClosing; }
            set { this.atClosing = value; }
        }
        #endregion

        #region expander stuff

        /// <summary>
        /// Restores the saved width, sets a 100-pixel minimum again and unlocks the splitter.
        /// </summary>
        private void ParamLoggerTreeExplorer_Expanded(object sender, RoutedEventArgs e)
        {
            //restore previously saved layout
            this.ParamLoggerViewGrid.ColumnDefinitions[0].Width = this.previousExpandLength;
            this.ParamLoggerViewColumnDefinition.MinWidth = 100;
            this.GridSplitter1.IsEnabled = true;

        }

        /// <summary>
        /// The saved width must be read before the column is changed to Auto.
        /// </summary>
        private void ParamLoggerTreeExplorer_Collapsed(object sender, RoutedEventArgs e)
        {
            //save layout before collapsing
            this.previousExpandLength = this.ParamLoggerViewGrid.ColumnDefinitions[0].Width;

            //change layout to be small while collapsed
            this.ParamLoggerViewGrid.ColumnDefinitions[0].Width = GridLength.Auto;
            // A zero minimum lets the column shrink to the collapsed expander, and the disabled
            // splitter stops it being dragged open.
            this.ParamLoggerViewColumnDefinition.MinWidth = 0;
            this.GridSplitter1.IsEnabled = false;

        }
        #endregion expander stuff

        #region Explorer Zeug
        /// <summary>
        /// Only Content whose type is exactly ParamAssembly, GroupParamAssembly or SubDevice opens
        /// a view; derived types do not match.
        /// </summary>
        public void ParamLoggerViewImageTreeViewItem_Selected(object sender, RoutedEventArgs e)
        {
            ImageTreeViewItem oItem = sender as ImageTreeViewItem;

            Type oContent = oItem.Content.GetType();


            if (oContent == typeof(ParamAssembly) ||
                oContent == typeof(GroupParamAssembly) ||
                oContent == typeof(SubDevice))
            {
                ShowContentView(oItem);
            }

            // Stops the routed Selected event from bubbling to parent nodes, so one click opens
            // one view.
            e.Handled = true;

        }

        /// <summary>
        /// Tears down any current view, then builds a new one for myItem; null only tears down.
        /// </summary>
        private void ShowContentView(ImageTreeViewItem myItem)
        {
            //remove current view from rht side
            if (this.currentParamLoggerViewContent != null)
            {
                if (this.CleanUp != null)
                {
                    this.CleanUp(this, new System.EventArgs());
                }
                // The old view's parent item loses its back-reference before the field is cleared.
                currentParamLoggerViewContent.GetParent().m_oCurrentView = null;
                currentParamLoggerViewContent = null;

                ParamLoggerViewContentScrollViewer.Content = null;
                ParamLoggerViewContentScrollViewer.ScrollToTop();
            }
            //if no new content selected, then return, we already removed current view
            if (myItem == null)
            {
                return;
            }
            ParamLoggerViewContent oView = new ParamLoggerViewContent(myItem, this);

            //give new content reference
            myItem.m_oCurrentView = oView;

            // From here the field, the item's m_oCurrentView and the scroll viewer's content all
            // point to the same instance.
            currentParamLoggerViewContent = myItem.m_oCurrentView as ParamLoggerViewContent;

            ParamLoggerViewContentScrollViewer.Content = myItem.m_oCurrentView as ParamLoggerViewContent;

            ParamLoggerViewContentScrollViewer.ScrollToTop();
            ((WelriRixMainWindow)Application.Current.MainWindow).MenueItemPrint.IsEnabled = true;
            ((WelriRixMainWindow)Application.Current.MainWindow).MenueItemPrintPreview.IsEnabled = true;
        }

        #endregion
        #region Password

        /// <summary>
        /// refresh view after change of the password.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ParamLoggerView_PasswordChanged(object sender, EventArgs e)
        {
            // Rebuilds the shown view for the currently selected node. If nothing is selected,
            // null is passed and the view is only cleared.
            if (currentParamLoggerViewContent != null)
                ShowContentView((ImageTreeViewItem)ParamLoggerViewView.SelectedItem);
        }

        #endregion
    }



}
