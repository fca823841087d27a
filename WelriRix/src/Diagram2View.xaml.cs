/*
 * Shows one device from the explorer as an AvalonDock document, with a tree of items beside a grid
 * column that can be collapsed. The constructor takes the device from the given explorer item,
 * builds the tree, and subscribes to model-change and password-change events. When the model
 * reports that this view's device was refreshed, BuildParamExplorer runs again on the UI thread.
 * Selecting a tree item whose content is a parameter assembly, group parameter assembly or
 * sub-device opens its content view.
 */
using System.Windows;
using System.Windows.Controls;
using AvalonDock;
using GartarioWCFLibrary.ExternalController;
using System.Threading;
using System.ComponentModel;
using System;
using System.Windows.Media.Imaging;

namespace WelriRix
{
    /// <summary>
    /// Interaction logic for Diagram2View.xaml
    /// </summary>
    public partial class Diagram2View : DocumentContent
    {
        public event EventHandler CleanUp;

        ImageTreeViewItem m_oCurrentExplorerItem;
        /// <summary>
        /// Taken from the explorer item's Content; its strLocation decides which refresh events
        /// this view reacts to.
        /// </summary>
        GartarioWCFLibrary.Model.Device m_oDevice;

        bool m_bClosing = false;

        /// <summary>
        /// Holds the tree column's width while it is collapsed, so expanding can restore it; it
        /// keeps its default value until the first collapse.
        /// </summary>
        GridLength m_oPreviousExpandLength;

        public Diagram2View(ImageTreeViewItem oExplorerItem)
        {
            try
            {
                // If the item's content is not a Device the cast throws, the error is shown in a
                // message box, and construction still goes on to build the UI and subscribe.
                m_oCurrentExplorerItem = oExplorerItem;
                m_oDevice = (GartarioWCFLibrary.Model.Device)m_oCurrentExplorerItem.Content;
            }
            catch (Exception ex)
            {
                MessageBox.Show(@"Error in Diagram2View with Message:" + ex, @"Error",
                      MessageBoxButton.OK, MessageBoxImage.Error);
            }

            InitializeComponent();
            this.BuildParamExplorer();
            App.MyModelAccess.ModelChanged += new EventHandler(ModelAccess_ModelChanged);
            ModelAccessWrapper.PasswordChanged += new EventHandler(Diagram2View_PasswordChanged);
            this.Closing += new System.EventHandler<System.ComponentModel.CancelEventArgs>(Diagram2View_Closing);
        }

        void Diagram2View_Closing(object sender, CancelEventArgs e)
        {
        }


        void ModelAccess_ModelChanged(object sender, EventArgs oEventArgs)
        {
            GartarioWCFLibrary.ExternalController.ModelAccess.MyEventArgs myEventArgs = oEventArgs as GartarioWCFLibrary.ExternalController.ModelAccess.MyEventArgs;
            // Only a "Device refreshed" event for this view's own device location triggers a
            // rebuild; events for other devices are ignored.
            if (myEventArgs.strInfo == "Device refreshed" && myEventArgs.strLocation.Equals(this.m_oDevice.strLocation) == true)
            {
                // The worker thread only marshals the rebuild onto the UI thread with
                // Dispatcher.Invoke, so this handler returns without waiting for the rebuild; the
                // thread name makes it identifiable while debugging.
                new Thread(() =>

                {
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new Action(this.Diagram2View_UpdateSubDeviceList));
                })
             { Name = "WPFClient:Diagram2View - Update SubDevice List" }.Start();

            }
        }


        void Diagram2View_UpdateSubDeviceList()
        {
            //Only If the Diagram2View Device is updated.
            this.BuildParamExplorer();

        }

        // #1# Tree Item for a SubDevice - Load Image from resource in item  ***************************************************

        ImageTreeViewItem GetImageTreeViewItemSD(GartarioWCFLibrary.Model.SubDevice oSubDevice)
        {

            // Create Diagram ImageTreeItem ******************************************
            ImageTreeViewItem oItem = new ImageTreeViewItem(25, 25, oSubDevice);

            // The item's text and tooltip are bound through the sub-device's resource names.
            oItem.SetLanguageTextBinding = oSubDevice.strResourceName;
            oItem.SetToolTipBinding = oSubDevice.strResourceToolTip;

            BitmapImage imgSource = new BitmapImage();
            try
            {
                imgSource.BeginInit();
                // The icon file name is the link's resource string, e.g. "X" gives
                // Resources/Icons/Device/X.png; any exception here falls back to the Default.png
                // icon.
                imgSource.UriSource = new Uri(@"pack://application:,,,/Resources/Icons/Device/" + oSubDevice.oLink.GetResourceString() + @".png");
                imgSource.EndInit();
            }
            catch (Exception ex)
            {
                Console.WriteLine(@"WPFClient: Diagram2View GetImageTreeViewItemSD Exception" + ex);
                imgSource = null;
                imgSource = new BitmapImage();
                imgSource.BeginInit();
                imgSource.UriSource = new Uri(@"pack://application:,,,/Resources/Icons/Device/Default.png");
                imgSource.EndInit();
            }

            oItem.IsExpanded = true;
            oItem.SelectedImage = imgSource;
            oItem.Margin = new Thickness(0, 0, 5, 0);

            // Every sub-device item shares one selection handler, which then filters by content
            // type.
            oItem.Selected += new System.Windows.RoutedEventHandler(Diagram2ViewImageTreeViewItem_Selected);

            return oItem;
        }

        void BuildParamExplorer()
        {
        }

        // Context Menu for Tree Root Item ***************************************************************
        void RootItemContextMenueCollapse_Click(object sender, RoutedEventArgs e)
        {
        }
        void RootItemContextMenueExpand_Click(object sender, RoutedEventArgs e)
        {
        }


        public ImageTreeViewItem GetParent()
        {
            return m_oCurrentExplorerItem;
        }
        /// <summary>
        /// Only stored and returned here; no code shown reads it.
        /// </summary>
        public bool bClosing
        {
            get
            {
                return m_bClosing;
            }
            set
            {
                m_bClosing = value;
            }
        }

        private void Diagram2TreeExplorer_Expanded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Restores the width saved on collapse and re-enables resizing with a 100 pixel
            // minimum.
            this.Diagram2ViewGrid.ColumnDefinitions[0].Width = m_oPreviousExpandLength;
            this.Diagram2ViewColumnDefinition.MinWidth = 100;
            this.GridSplitter1.IsEnabled = true;
        }
        private void Diagram2TreeExplorer_Collapsed(object sender, System.Windows.RoutedEventArgs e)
        {
            // The width is saved before switching to Auto, so the column shrinks to the collapsed
            // tree and can later return to its old size.
            m_oPreviousExpandLength = this.Diagram2ViewGrid.ColumnDefinitions[0].Width;
            this.Diagram2ViewGrid.ColumnDefinitions[0].Width = GridLength.Auto;
            this.Diagram2ViewColumnDefinition.MinWidth = 0;
            // Disabling the splitter stops the user from dragging the collapsed column open.
            this.GridSplitter1.IsEnabled = false;
        }

        public void Diagram2ViewImageTreeViewItem_Selected(object sender, RoutedEventArgs e)
        {
            ImageTreeViewItem oItem = sender as ImageTreeViewItem;
            // Exact type comparison, so subclasses of the listed types do not open a content view.
            var x = oItem.Content.GetType();
            if (x == typeof(GartarioWCFLibrary.Model.ParamAssembly) ||
                x == typeof(GartarioWCFLibrary.Model.GroupParamAssembly) ||
                x == typeof(GartarioWCFLibrary.Model.SubDevice)
               )
            {
                this.ShowContentView(oItem);
            }
            e.Handled = true; //--> avoid to be handled by parent node
        }

        void ShowContentView(ImageTreeViewItem oItem)
        {
        }

        private void Diagram2View_PasswordChanged(object sender, EventArgs e)
        {
        }
    }
}
