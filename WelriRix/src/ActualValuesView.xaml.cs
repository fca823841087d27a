/*
 * Shows a dockable document with a tree of the device's subdevices that carry actual values, and
 * shows an ActualValuesViewContent for the selected tree node in the scroll viewer beside it. The
 * device comes from the explorer item passed to the constructor, and BuildParamExplorer fills the
 * tree from it. A "Device refreshed" model change for the same location, or a password change,
 * rebuilds the tree through ActualValuesView_UpdateSubDeviceList, which first clears the shown
 * content and then reselects the previously selected subdevice. Closing removes the view from the
 * main window's document area, drops its references and unsubscribes its handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using AvalonDock;
using GartarioWCFLibrary.Model;
using GartarioWCFLibrary.ExternalController;

namespace WelriRix
{
    /// <summary>
    /// Interaction logic for ActualValuesView.xaml
    /// </summary>
    public partial class ActualValuesView : DocumentContent
    {
        //Object-Functions
        private ImageTreeViewItem  m_oCurrentExplorerItem;
        /// <summary>
        /// Device taken from the explorer item's Content; its listGroupSubDevice feeds the tree and
        /// its strLocation filters model change notifications.
        /// </summary>
        private Device m_oDevice;
        /// <summary>
        /// Set to true at the start of closing; in this class it is only written and exposed
        /// through AtClosing.
        /// </summary>
        private bool atClosing = false;
        /// <summary>
        /// Content currently shown in the scroll viewer, or null when nothing is selected; only
        /// ShowContentView and the closing handler change it.
        /// </summary>
        private ActualValuesViewContent currentActualValuesViewContent = null;
        /// <summary>
        /// Width of the tree column saved when the explorer collapses, so that expanding it again
        /// restores the user's splitter position.
        /// </summary>
        private System.Windows.GridLength previousExpandLength;

        #region Events
        /// <summary>
        /// Raised by ShowContentView before the current content is discarded; each
        /// ActualValuesViewContent subscribes to it to remove its child controls.
        /// </summary>
        public event System.EventHandler CleanUp;
        #endregion

        #region Constructor
        /// <summary>
        /// If the explorer item's Content is not a Device, an error box is shown but construction
        /// continues with m_oDevice null, so BuildParamExplorer then fails inside its own try and
        /// only logs.
        /// </summary>
        public ActualValuesView(ImageTreeViewItem oExplorerItem)
        {
            try
            {
                m_oCurrentExplorerItem  = oExplorerItem;
                m_oDevice               = (Device)m_oCurrentExplorerItem.Content;
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show("Error in ActualValuesView with Message:" + e, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // Must run before BuildParamExplorer, which fills the ActualValuesViewView tree
            // declared in XAML.
            InitializeComponent();
            
            BuildParamExplorer();

            //Eventbinding
            App.MyModelAccess.ModelChanged              += new EventHandler(ModelAccess_ModelChanged);
            // These subscriptions are undone at the end of ActualValuesView_Closing.
            ModelAccessWrapper.PasswordChanged          += new EventHandler(ActualValuesView_PasswordChanged);
            this.Closing                                += new EventHandler<System.ComponentModel.CancelEventArgs>(ActualValuesView_Closing);
        }


        #endregion

        #region Functions

        /// <summary>
        /// Tears down the view in order: flag closing, clear the shown content, remove the view
        /// from the document area, break the explorer item's link to it, force a collection, then
        /// unsubscribe.
        /// </summary>
        private void ActualValuesView_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ActualValuesView win = sender as ActualValuesView;
            // Set before anything else so that code checking AtClosing sees the view as closing
            // during the teardown below.
            AtClosing = true; //try to prevent exception at showContentView() (use after closing)

            try
            {
                //clean up all open ActualValuesViewContent singals
                ActualValuesViewContentScrollViewer.Content = null;
                currentActualValuesViewContent = null;


                ((WelriRixMainWindow)System.Windows.Application.Current.MainWindow).DocumentArea.Items.Remove(win);
                // Clears the explorer item's back reference so the closed view is no longer
                // reachable from the tree.
                m_oCurrentExplorerItem.m_oCurrentView = null;


                //dispose program only in closing event
                GC.Collect();
                // Waiting for finalizers between two collections lets objects released by
                // finalizers be collected by the second pass.
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
            catch(Exception ex)
            {
                Console.WriteLine("WPFClient: ActualValuesView Closing Exception" + ex.ToString());
            }

            // Runs after the try/catch, so the handlers are removed even when cleanup throws;
            // removing with new delegate instances works because delegates with the same target
            // and method compare equal.
            App.MyModelAccess.ModelChanged              -= new EventHandler(ModelAccess_ModelChanged);
            ModelAccessWrapper.PasswordChanged          -= new EventHandler(ActualValuesView_PasswordChanged);
            this.Closing                                -= new EventHandler<System.ComponentModel.CancelEventArgs>(ActualValuesView_Closing);
        }

        /// <summary>
        /// Reacts only to "Device refreshed" notifications whose location matches this view's
        /// device; other model changes are ignored.
        /// </summary>
        private void ModelAccess_ModelChanged(object sender, EventArgs myEventArgs)
        {
            GartarioWCFLibrary.ExternalController.ModelAccess.MyEventArgs e = myEventArgs as
                        GartarioWCFLibrary.ExternalController.ModelAccess.MyEventArgs;

            if (e.strInfo == "Device refreshed" && e.strLocation.Equals(m_oDevice.strLocation))
            {
                //NOtes: New Thread becaused of time intencive rebuild of tree view
                //       Actived Wait Cursor

                Thread SubDeviceListFunctionThread = new Thread(() =>
                {
                    // The thread only marshals the work back to the UI thread with
                    // Dispatcher.Invoke, so the rebuild itself runs on the UI thread while the
                    // worker thread waits for it.
                    Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                            new Action(ActualValuesView_UpdateSubDeviceList));
                });
                SubDeviceListFunctionThread.Name = "WPFClient:ActualValuesView - Update SubDevice List";

                SubDeviceListFunctionThread.Start();
            }
        }

        /// <summary>
        /// Rebuilds the tree while keeping the user's place: remembers the selected subdevice,
        /// clears the shown content, rebuilds, then selects the matching new item.
        /// </summary>
        private void ActualValuesView_UpdateSubDeviceList()
        {
            //Save current selected subdevice
            Link saveSelectedSubDevice = null;

            if (currentActualValuesViewContent != null)
            {
                ImageTreeViewItem parent = null;

                // The tree item the current content was built for.
                parent = currentActualValuesViewContent.GetParent();

                //Remove current subdevice ActualValues - View
                ShowContentView(null);

                //save current subdevice in local variable
                if (parent != null)
                {
                    if (parent.Content != null)
                    {
                        // Only a SubDevice selection is remembered; a selected GroupParamAssembly
                        // or ParamAssembly is not restored after the rebuild.
                        if (parent.Content.GetType().Name == "SubDevice")
                        {
                            // Copies the link so it can still be matched against the new items
                            // after BuildParamExplorer replaces the old ones.
                            saveSelectedSubDevice = new Link(((SubDevice)parent.Content).oLink);
                        }
                        else
                        {
                            saveSelectedSubDevice = null;
                        }
                    }
                }
            }

            //Update View with new Content
            BuildParamExplorer();


            //Set Item select to the selected subdevice from save
            if (saveSelectedSubDevice != null)
            {
                // Selecting the found item fires its Selected event, which goes through
                // ActualValuesViewImageTreeViewItem_Selected and ShowContentView and so builds the
                // content again.
                ImageTreeViewItem tv = GetImageTreeViewItem(saveSelectedSubDevice);
                if (tv != null)
                {
                    tv.IsSelected = true;
                }
            }
        }

        //with treview dll and custom images
        private ImageTreeViewItem GetImageTreeViewItemSD(SubDevice oSubDevice)
        {
            //init treeViewItem
            ImageTreeViewItem imageTreeViewItem = new ImageTreeViewItem(25, 25, oSubDevice);

            // Text and tooltip come from the subdevice's resource names.
            imageTreeViewItem.SetLanguageTextBinding = oSubDevice.strResourceName;
            imageTreeViewItem.SetToolTipBinding = oSubDevice.strResourceToolTip;

            BitmapImage logo = new BitmapImage();
            try
            {
                logo.BeginInit();
                // Icon file name is the link's resource string; if loading fails, the catch falls
                // back to Default.png.
                logo.UriSource = new Uri("pack://application:,,,/Resources/Icons/Device/"+ oSubDevice.oLink.GetResourceString() +".png");
                logo.EndInit();
            }
            catch (Exception ex)
            {
                Console.WriteLine("WPFClient: ActualValuesView GetImageTreeViewItemSD Exception" + ex);

                logo = null;

                logo = new BitmapImage();
                logo.BeginInit();
                logo.UriSource = new Uri("pack://application:,,,/Resources/Icons/Device/Default.png");
                logo.EndInit();
            }

            // Items start expanded and show the subdevice icon.
            imageTreeViewItem.IsExpanded = true;
            imageTreeViewItem.SelectedImage = logo;
            imageTreeViewItem.Margin = new Thickness(0, 0, 5, 0);

            // Each item gets the Selected handler, so selection anywhere in the tree reaches
            // ShowContentView.
            imageTreeViewItem.Selected += new RoutedEventHandler(ActualValuesViewImageTreeViewItem_Selected);
            
            return imageTreeViewItem;
        }

        /// <summary>
        /// Finds the tree item for a link level by level: subdevice by uc1 and uc2, then
        /// GroupParamAssembly by uc3, then ParamAssembly by uc4; 255 in uc3 stops at the subdevice
        /// and 255 in uc4 stops at the group. For example, a link with uc1=3, uc2=0 and uc3=255
        /// returns the item of subdevice 3/0. It returns null when nothing matches or any lookup
        /// throws.
        /// </summary>
        private ImageTreeViewItem GetImageTreeViewItem(Link oLink)
        {
            try
            {
                //search sub device level
                foreach (ImageTreeViewItem itemSubDevice in ActualValuesViewView.Items)
                {
                    // Every top-level item is expected to hold a SubDevice; another Content type
                    // throws and the catch returns null.
                    Link linkSubDevice = ((SubDevice)itemSubDevice.Content).oLink;
                    if (oLink.uc1GroupSubDeviceID == linkSubDevice.uc1GroupSubDeviceID &&
                        oLink.uc2SubDeviceInstance == linkSubDevice.uc2SubDeviceInstance)
                    {
                        if (oLink.uc3GroupParamAssemblyID == 255)
                        {
                            //select current subdevice
                            return itemSubDevice;
                        }
                        else // search GroupParamAssembly level
                        {
                            foreach (ImageTreeViewItem itemType in itemSubDevice.Items)
                            {
                                // Children of a subdevice are either GroupParamAssembly nodes
                                // holding ParamAssembly nodes, or ParamAssembly nodes placed
                                // directly under the subdevice.
                                if (itemType.Content.GetType().Name == "GroupParamAssembly")
                                {
                                    Link linkType = ((GroupParamAssembly)itemType.Content).oLink;
                                    if (oLink.uc3GroupParamAssemblyID == linkType.uc3GroupParamAssemblyID)
                                    {
                                        if (oLink.uc4ParamAssemblyInstance == 255)
                                        {
                                            //select current GroupParamAssembly
                                            return itemType;
                                        }
                                        else //search ParamAssembly Level
                                        {
                                            foreach (ImageTreeViewItem itemAssambly in itemType.Items)
                                            {
                                                Link linkAssambly = ((ParamAssembly)itemAssambly.Content).oLink;
                                                if (oLink.uc4ParamAssemblyInstance == linkAssambly.uc4ParamAssemblyInstance)
                                                {
                                                    //select current ParamAssembly
                                                    return itemAssambly;
                                                }
                                            }

                                            //Error: ParamAssembly instance search failed                                            
                                            return null;
                                        }
                                    }
                                }
                                else //without GroupParamAssembly
                                {
                                    // A direct ParamAssembly child matching the group ID but not
                                    // the instance ends the whole search with null; later siblings
                                    // are not checked.
                                    Link linkAssambly = ((ParamAssembly)itemType.Content).oLink;
                                    if (oLink.uc3GroupParamAssemblyID == linkAssambly.uc3GroupParamAssemblyID)
                                    {
                                        if (oLink.uc4ParamAssemblyInstance == linkAssambly.uc4ParamAssemblyInstance)
                                        {
                                            //select current subdevice
                                            return itemType;
                                        }
                                        else //search ParamAssembly Level
                                        {
                                            //Error: ParamAssembly instance search failed (neveter should call this branch)
                                            return null;
                                        }
                                    }
                                }
                            }

                            //Error: GroupParamAssembly level search failed
                            return null;
                        }
                    }
                }

            }
            catch
            {
                return null;
            }

            //Search Failed
            return null;
        }

        /// <summary>
        /// Rebuilds the top level of the tree from scratch, adding one item per subdevice whose
        /// actual values hold at least one link; the wait cursor is shown during the rebuild.
        /// </summary>
        private void BuildParamExplorer()
        {
            Mouse.SetCursor(Cursors.Wait);  //Notes Load dougent refresh mouse pointer

            // Clearing drops every old item together with its Selected subscription.
            ActualValuesViewView.Items.Clear();

            try
            {
                foreach (GroupSubDevice groupSubDevice in m_oDevice.listGroupSubDevice)
                {

                    foreach (SubDevice subDevice in groupSubDevice.listSubDevice)
                    {
                        //Onley add subdevive with actualvalues
                        if (subDevice.oActualValues != null &&
                            subDevice.oActualValues.listLink != null &&
                            subDevice.oActualValues.listLink.Count > 0)    // Add only with Content
                        {
                            ImageTreeViewItem imageTreeViewItem = GetImageTreeViewItemSD(subDevice);
                            ActualValuesViewView.Items.Add(imageTreeViewItem);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                 // An exception part way leaves the items added so far in the tree; it is only
                 // logged.
                 Mouse.SetCursor(Cursors.Arrow);
                 Console.WriteLine("WPFClient: ActualValuesView BuildParamExplorer Exception" + e);
            }

            Mouse.SetCursor(Cursors.Arrow);
        }

        /// <summary>
        /// Collapses the first two tree levels; deeper items keep their expanded state.
        /// </summary>
        private void RootItemContextMenueCollapse_Click(object sender, RoutedEventArgs e)
        {
            foreach (ImageTreeViewItem item in ActualValuesViewView.Items)
            {
                if (item.IsExpanded)
                {
                    item.IsExpanded = false;
                }

                //collaps all second level
                if(item.Items.Count != 0)
                {
                    // Every child is cast to ImageTreeViewItem, so a child of another type would
                    // throw here.
                    foreach(object subItem in item.Items)
                    {
                        ((ImageTreeViewItem)subItem).IsExpanded = false;
                    }
                }   
            }
        }

        private void RootItemContextMenueExpand_Click(object sender, RoutedEventArgs e)
        {
            foreach (ImageTreeViewItem item in ActualValuesViewView.Items)
            {
                if (!item.IsExpanded)
                {
                    item.IsExpanded = true;
                }

                //expand all second level
                if (item.Items.Count != 0)
                {
                    foreach (object subItem in item.Items)
                    {
                        ((ImageTreeViewItem)subItem).IsExpanded = true;
                    }
                }
            }
        }
     
        /// <summary>
        /// Returns the explorer item this view was opened for.
        /// </summary>
        public ImageTreeViewItem GetParent()
        {
            return m_oCurrentExplorerItem;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Set when the view starts closing.
        /// </summary>
        public bool AtClosing
        {
            get { return atClosing; }
            set { atClosing = value; }
        }
        #endregion

        #region UI-Events
        /// <summary>
        /// Restores the column width saved on collapse and lets the splitter resize the tree again
        /// with a minimum width of 100.
        /// </summary>
        private void ActualValuesTreeExplorer_Expanded(object sender, RoutedEventArgs e)
        {
            this.ActualValuesViewGrid.ColumnDefinitions[0].Width = previousExpandLength;
            this.ActualValuesViewColumnDefinition.MinWidth = 100;
            this.GridSplitter1.IsEnabled = true;
        }

        /// <summary>
        /// Saves the current width first, then shrinks the column to its content and disables the
        /// splitter so the collapsed column cannot be dragged.
        /// </summary>
        private void ActualValuesTreeExplorer_Collapsed(object sender, RoutedEventArgs e)
        {
            previousExpandLength = this.ActualValuesViewGrid.ColumnDefinitions[0].Width;
            this.ActualValuesViewGrid.ColumnDefinitions[0].Width = GridLength.Auto;
            this.ActualValuesViewColumnDefinition.MinWidth = 0;
            this.GridSplitter1.IsEnabled = false;
        }

        /// <summary>
        /// Shows content only for ParamAssembly, GroupParamAssembly or SubDevice items; other item
        /// types are ignored.
        /// </summary>
        public void ActualValuesViewImageTreeViewItem_Selected(object sender, RoutedEventArgs e)
        {
            ImageTreeViewItem currentItem = sender as ImageTreeViewItem;
            Type type = currentItem.Content.GetType();

            if(type == typeof(ParamAssembly) || type == typeof(GroupParamAssembly) || type == typeof(SubDevice))
            {
                ShowContentView(currentItem);
            }
            

            // Selected bubbles to ancestor items, which carry the same handler; without this the
            // parent's handler would run next and replace the content with the parent's.
            e.Handled = true;   //Prevent access from ActualValuesView.ActualValuesViewImageTreeViewItem_Selected (Bubble up event)
        }

        /// <summary>
        /// Replaces the shown content: raises CleanUp and drops the current content, then, unless
        /// the item is null, builds a new ActualValuesViewContent for it. Passing null only clears
        /// the view.
        /// </summary>
        private void ShowContentView(ImageTreeViewItem myItem)
        {
            if (currentActualValuesViewContent != null)
            {
                if (CleanUp != null)
                {
                    // Raised before the content is dropped so the subscribed content can remove
                    // its child controls and unsubscribe.
                    CleanUp(this, new EventArgs());
                }
                // Clears the back reference on the item the old content belonged to.
                currentActualValuesViewContent.GetParent().m_oCurrentView = null;
                currentActualValuesViewContent = null;
                ActualValuesViewContentScrollViewer.Content = null;
                ActualValuesViewContentScrollViewer.ScrollToTop();
            }

            if (myItem == null) { return; }

            // The new content is stored on the tree item as well as in the field, so both point to
            // the same view.
            ActualValuesViewContent oView = new ActualValuesViewContent(myItem, this);
            myItem.m_oCurrentView = oView;

            currentActualValuesViewContent = (ActualValuesViewContent)myItem.m_oCurrentView;
            ActualValuesViewContentScrollViewer.Content = (ActualValuesViewContent)myItem.m_oCurrentView;
            // Each new content starts at the top of the scroll viewer.
            ActualValuesViewContentScrollViewer.ScrollToTop();


            //enable menue item Print in MainWindow
            ((WelriRixMainWindow)System.Windows.Application.Current.MainWindow).MenueItemPrint.IsEnabled = true;
            ((WelriRixMainWindow)System.Windows.Application.Current.MainWindow).MenueItemPrintPreview.IsEnabled = true;
        }

        /// <summary>
        /// A password change rebuilds the tree through the same path as a device refresh, keeping
        /// the selected subdevice.
        /// </summary>
        private void ActualValuesView_PasswordChanged(object sender, EventArgs e)
        {
            // lock/unlock all operation panels
            ActualValuesView_UpdateSubDeviceList();
        }
        #endregion
    }
}
