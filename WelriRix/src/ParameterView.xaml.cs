/*
 * Shows one device as a dockable document: a tree of its sub-devices, group param assemblies and
 * param assemblies on the left, and a ParameterViewContent for the selected node on the right. The
 * constructor takes the explorer item whose Content is the Device, builds the tree, and subscribes
 * to the model's ModelChanged, the wrapper's PasswordChanged and every sub-device's
 * SubDeviceParamValueChanged; the Closing handler undoes each of these subscriptions. A device
 * refresh for this device's location, or a password change, rebuilds the tree and reselects the
 * previously shown node by its link. Context-menu commands copy, paste and load through
 * ModelAccessWrapper, using the link and location of the selected node.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using static GartarioWCFLibrary.ExternalController.ModelAccess;
using GartarioWCFLibrary.Model;
using System.ComponentModel;
using AvalonDock;
using System.Collections.Generic;
using System.Threading;
using WelriRix.Util;
using WelriRix.Language;
using System.Windows.Media;

namespace WelriRix
{
    public partial class ParameterView : DocumentContent
    {
        #region private members

        /// <summary>
        /// Explorer item that opened this view; GetParent returns it, and the Closing handler
        /// clears its m_oCurrentView.
        /// </summary>
        private ImageTreeViewItem m_oCurrentExplorerItem;
        /// <summary>
        /// Device taken from the explorer item's Content; it supplies the tree, the sub-devices
        /// whose events are watched, and the strLocation that ModelChanged events are matched
        /// against.
        /// </summary>
        private Device m_oDevice;
        /// <summary>
        /// Set to true at the start of the Closing handler; this class only reads it through
        /// AtClosing.
        /// </summary>
        private bool atClosing = false;
        /// <summary>
        /// The single content view shown in ParamContentScrollViewer, or null when nothing is
        /// shown; ShowContentView cleans it up before replacing it.
        /// </summary>
        private ParameterViewContent currentParameterViewContent = null;
        /// <summary>
        /// Width of the first grid column, saved when the explorer collapses and restored when it
        /// expands; it keeps its default value until the first collapse.
        /// </summary>
        private GridLength previousExpandLength;
        #endregion

        /// <summary>
        /// The fields are set before InitializeComponent, and BuildParamExplorer runs after it
        /// because it fills the named ParamTreeView. Each subscription made here has a matching
        /// removal in ParameterView_Closing.
        /// </summary>
        public ParameterView(ImageTreeViewItem oExplorerItem)
        {
            try
            {
                m_oCurrentExplorerItem = oExplorerItem;

                // Content must be a Device; a failed cast only shows a message box, and
                // construction continues.
                m_oDevice = (Device)m_oCurrentExplorerItem.Content;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error in ParameterView with Message:" + ex, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            this.InitializeComponent();

            BuildParamExplorer();

            App.MyModelAccess.ModelChanged += ModelAccess_ModelChanged;
            ModelAccessWrapper.PasswordChanged += ParameterView_PasswordChanged;

            // Each sub-device gets the handler so that value edits can enable Save;
            // ParameterView_UpdateSubDeviceList removes and re-adds these subscriptions around a
            // rebuild.
            foreach (GroupSubDevice oGSD in m_oDevice.listGroupSubDevice)
            {
                foreach (SubDevice oSD in oGSD.listSubDevice)
                {
                    oSD.SubDeviceParamValueChanged += ParameterView_SubDeviceParamValueChanged;
                }
            }

            // The handler removes itself at its end, so the teardown runs once per close.
            this.Closing += ParameterView_Closing;

        }
        /// <summary>
        /// Tears down the view: detaches the menu handlers, marks the view as closing, drops the
        /// content view, removes the document from the main window, then unsubscribes from every
        /// event that the constructor wired.
        /// </summary>
        private void ParameterView_Closing(object sender, CancelEventArgs e)
        {
            this.RootItemContextMenueCollpaseItem.Click -= RootItemContextMenueCollapse_Click;
            this.RootItemContextMenueExpandItem.Click -= RootItemContextMenueExpand_Click;

            // The sender is the document being closed; it is the object removed from DocumentArea
            // below.
            ParameterView view = sender as ParameterView;
            // Set before any teardown, so code that checks AtClosing during removal sees the view
            // as closing.
            this.AtClosing = true;
            try
            {
                // The scroll viewer and the field both stop referencing the content view before
                // the document is removed.
                this.ParamContentScrollViewer.Content = null;
                currentParameterViewContent = null;

                ((WelriRixMainWindow)Application.Current.MainWindow).DocumentArea.Items.Remove(view);

                // The explorer item no longer refers to this view after closing.
                m_oCurrentExplorerItem.m_oCurrentView = null;

                // A full collection, a wait for pending finalizers and a second collection, so
                // objects released by finalizers are reclaimed in the second pass.
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
                System.GC.Collect();
            }
            catch (Exception ex)
            {
                // Failures are only logged; the unsubscriptions below sit outside the try and
                // still run.
                Console.WriteLine("WPFClient: ParameterView Closing Exception" + ex.ToString());
            }
            // These removals mirror the constructor's subscriptions one for one.
            App.MyModelAccess.ModelChanged -= ModelAccess_ModelChanged;
            ModelAccessWrapper.PasswordChanged -= ParameterView_PasswordChanged;

            foreach (GroupSubDevice oGSD in m_oDevice.listGroupSubDevice)
            {
                foreach (SubDevice oSD in oGSD.listSubDevice)
                {
                    oSD.SubDeviceParamValueChanged -= ParameterView_SubDeviceParamValueChanged;
                }
            }

            this.Closing -= ParameterView_Closing;
        }

        /// <summary>
        /// Reacts only to a "Device refreshed" notification whose location equals this device's
        /// location; every other notification is ignored.
        /// </summary>
        private void ModelAccess_ModelChanged(object sender, EventArgs myEventArgs)
        {
            MyEventArgs myArgs = myEventArgs as MyEventArgs;

            if (myArgs.strInfo == "Device refreshed" && myArgs.strLocation.Equals(m_oDevice.strLocation))
            {
                // A new thread blocks on the synchronous Dispatcher.Invoke, so the rebuild runs on
                // the UI thread while the thread that raised the event goes on at once.
                Thread oThread = new Thread(delegate ()
                {
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(this.ParameterView_UpdateSubDeviceList));

                });
                oThread.Name = "WPFClient:ParameterView - Update SubDevice List";
                oThread.Start();
            }
        }
        /// <summary>
        /// Rebuilds the tree while keeping the selection: it unsubscribes from the sub-devices,
        /// remembers the link of the node behind the current content view, closes that view,
        /// rebuilds, reselects the matching new node and subscribes again.
        /// </summary>
        private void ParameterView_UpdateSubDeviceList()
        {
            Link selectedLink = null;

            // Unsubscribing first and subscribing at the end, over the list as it stands after the
            // rebuild, leaves each sub-device with the handler once.
            foreach (GroupSubDevice oGSD in m_oDevice.listGroupSubDevice)
            {
                foreach (SubDevice oSD in oGSD.listSubDevice)
                {
                    oSD.SubDeviceParamValueChanged -= ParameterView_SubDeviceParamValueChanged;
                }
            }
            if (currentParameterViewContent != null)
            {
                ImageTreeViewItem oTreeViewitem = null;

                // Tree node that the current content view was created for.
                oTreeViewitem = currentParameterViewContent.GetParent();

                // Passing null only cleans up the current view and leaves the panel empty.
                this.ShowContentView(null);

                if (oTreeViewitem != null)
                {
                    if (oTreeViewitem.Content != null)
                    {
                        // BuildParamExplorer discards the old nodes, so only a new Link built from
                        // the node's content is kept and used to find the matching new node.
                        switch (oTreeViewitem.Content.GetType().Name)
                        {
                            case "SubDevice":
                                 selectedLink = new Link(((SubDevice)oTreeViewitem.Content).oLink);
                                break;
                            case "GroupParamAssembly":
                                selectedLink = new Link(((GroupParamAssembly)oTreeViewitem.Content).oLink);
                                break;
                            case "ParamAssembly":
                                selectedLink = new Link(((ParamAssembly)oTreeViewitem.Content).oLink);
                                break;
                            // Any other content leaves nothing to reselect.
                            default:
                                selectedLink = null;
                                break;
                        }
                    }
                }
            }
            this.BuildParamExplorer();

            if (selectedLink != null)
            {
                // Setting IsSelected raises Selected on the new node, which opens a fresh content
                // view through ParameterViewImageTreeViewItem_Selected.
                ImageTreeViewItem item = GetImageTreeViewItem(selectedLink);
                if (item != null)
                {
                    item.IsSelected = true;
                }
            }

            foreach (GroupSubDevice oGSD in m_oDevice.listGroupSubDevice)
            {
                foreach (SubDevice oSD in oGSD.listSubDevice)
                {
                    oSD.SubDeviceParamValueChanged += ParameterView_SubDeviceParamValueChanged;
                }
            }
        }
        /// <summary>
        /// After a parameter value change, enables the Save menu item and toolbar button, or keeps
        /// them disabled in the demo version, but only while this document is the active one.
        /// </summary>
        private void ParameterView_SubDeviceParamValueChanged(object sender, EventArgs e)
        {
            SubDevice oSD = sender as SubDevice;

            // Same pattern as in ModelAccess_ModelChanged: a worker thread waits on
            // Dispatcher.Invoke so that the main-window controls are touched on the UI thread.
            Thread oThread = new Thread(delegate ()
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                {
                    // Views in the background leave the main window's Save controls unchanged.
                    if (this.IsActiveDocument)
                    {
                        if (oSD != null)
                        {
                            // In the demo version Save stays disabled even after an edit.
                            if (App.DemoVersionSwitch)
                            {
                                ((WelriRixMainWindow)Application.Current.MainWindow).MenueItemSave.IsEnabled = false;
                                ((WelriRixMainWindow)Application.Current.MainWindow).ToolBarSaveButton.IsEnabled = false;
                            }
                            else
                            {
                                ((WelriRixMainWindow)Application.Current.MainWindow).MenueItemSave.IsEnabled = true;
                                ((WelriRixMainWindow)Application.Current.MainWindow).ToolBarSaveButton.IsEnabled = true;
                            }
                        }
                    }
                }));
            });
            oThread.Name = "SubDeviceParamValueChangedThread";
            oThread.Start();
        }

        /// <summary>
        /// Builds the top-level node for a sub-device with its language and tooltip bindings, its
        /// icon, expanded state and Selected handler; the caller adds the children.
        /// </summary>
        private ImageTreeViewItem GetImageTreeViewItemSD(SubDevice oSubDevice)
        {
            ImageTreeViewItem oRootItem = new ImageTreeViewItem(25, 25, oSubDevice);
            oRootItem.SetLanguageTextBinding = oSubDevice.strResourceName;
            oRootItem.SetToolTipBinding = oSubDevice.strResourceToolTip;

            BitmapImage image = new BitmapImage();
            try
            {
                image.BeginInit();
                // The icon is Resources/Icons/Device/<link resource string>.png; if loading
                // throws, a fresh image is built from Default.png, and an exception from that
                // fallback reaches the caller.
                image.UriSource = new Uri("pack://application:,,,/Resources/Icons/Device/" + oSubDevice.oLink.GetResourceString() + ".png");
                image.EndInit();
            }
            catch (Exception ex)
            {
                Console.WriteLine("WPFClient: ParameterView GetImageTreeViewItemSD Exception" + ex);
                image = null;
                image = new BitmapImage();
                image.BeginInit();
                image.UriSource = new Uri("pack://application:,,,/Resources/Icons/Device/Default.png");
                image.EndInit();
            }

            // Root nodes start expanded so their groups are visible at once.
            oRootItem.IsExpanded = true;
            oRootItem.SelectedImage = image;
            oRootItem.Margin = new Thickness(0, 0, 5, 0);
            oRootItem.Selected += ParameterViewImageTreeViewItem_Selected;
            return oRootItem;
        }
        /// <summary>
        /// Finds the node for a link by matching its fields level by level: uc1 and uc2 pick the
        /// root, uc3 picks a group and uc4 picks an assembly. A value of 255 in uc3 returns the
        /// root, and 255 in uc4 returns the group. Second-level nodes can also be ParamAssembly
        /// nodes moved up by AddSubDeviceToList. Any exception, such as a failed cast, gives null.
        /// </summary>
        private ImageTreeViewItem GetImageTreeViewItem(Link oLink)
        {
            try
            {
                Link oEvaluationLink = null;

                foreach (ImageTreeViewItem oItem in this.ParamTreeView.Items)
                {
                    // Every top-level node holds a SubDevice, as BuildParamExplorer creates them.
                    oEvaluationLink = ((SubDevice)oItem.Content).oLink;
                    if (oLink.uc1GroupSubDeviceID == oEvaluationLink.uc1GroupSubDeviceID && oLink.uc2SubDeviceInstance == oEvaluationLink.uc2SubDeviceInstance)
                    {
                        // Example: uc1=2, uc2=0, uc3=255 returns the root whose link has uc1=2 and
                        // uc2=0.
                        if (oLink.uc3GroupParamAssemblyID == 255)
                        {
                            return oItem;
                        }

                        foreach (ImageTreeViewItem oSubItem in oItem.Items)
                        {
                            // A second-level node is either a group node or a single assembly
                            // moved up from its group; the type name decides which link to
                            // compare.
                            if (oSubItem.Content.GetType().Name == "GroupParamAssembly")
                            {
                                oEvaluationLink = ((GroupParamAssembly)oSubItem.Content).oLink;
                                if (oLink.uc3GroupParamAssemblyID != oEvaluationLink.uc3GroupParamAssemblyID)
                                {
                                    continue;
                                }
                                else
                                {
                                    if (oLink.uc4ParamAssemblyInstance == 255)
                                    {
                                        return oSubItem;
                                    }

                                    foreach (ImageTreeViewItem oSubSubItem in oSubItem.Items)
                                    {
                                        oEvaluationLink = ((ParamAssembly)oSubSubItem.Content).oLink;

                                        if (oLink.uc4ParamAssemblyInstance == oEvaluationLink.uc4ParamAssemblyInstance)
                                        {
                                            return oSubSubItem;
                                        }
                                    }
                                    // Once the group with the matching id is found, the search
                                    // ends there, whether or not an assembly matched.
                                    return null;
                                }
                            }
                            else
                            {
                                // A moved-up assembly must match both uc3 and uc4; if uc3 matches
                                // but uc4 does not, the search ends with null.
                                oEvaluationLink = ((ParamAssembly)oSubItem.Content).oLink;
                                if (oLink.uc3GroupParamAssemblyID == oEvaluationLink.uc3GroupParamAssemblyID)
                                {
                                    if (oLink.uc4ParamAssemblyInstance == oEvaluationLink.uc4ParamAssemblyInstance)
                                    {
                                        return oSubItem;
                                    }
                                    else
                                    {
                                        return null;
                                    }
                                }
                            }
                        }
                        // The root matched but nothing below it did; the other roots are not
                        // searched.
                        return null;
                    }
                }
            }
            catch
            {
                return null;
            }
            return null;

        }
        /// <summary>
        /// Clears the tree and adds one fully built root per sub-device, in the order of the
        /// device's group and sub-device lists, with a wait cursor during the build. An exception
        /// stops the loop and leaves the roots added so far.
        /// </summary>
        private void BuildParamExplorer()
        {
            Mouse.SetCursor(Cursors.Wait);

            this.ParamTreeView.Items.Clear();    // remove all items from param tree view
            try
            {

                foreach (GroupSubDevice oChildGSD in this.m_oDevice.listGroupSubDevice)  // subdevice loop
                {
                    foreach (SubDevice oChildSD in oChildGSD.listSubDevice)
                    {
                        // Children are attached before the root is added to the tree.
                        ImageTreeViewItem oParamRootItem = GetImageTreeViewItemSD(oChildSD);
                        this.AddSubDeviceToList(oChildSD, oParamRootItem);
                        this.ParamTreeView.Items.Add(oParamRootItem);
                    }

                }
            }
            catch (Exception ex)
            {
                Mouse.SetCursor(Cursors.Arrow);
                Console.WriteLine("WPFClient: ParameterView BuildParamExplorer Exception" + ex);
            }
            Mouse.SetCursor(Cursors.Arrow);
        }
        /// <summary>
        /// Adds the groups and assemblies under a sub-device root. Assemblies whose
        /// ShowParamAssembly is false still get nodes but are disabled and collapsed unless
        /// ShowAllParamsDebugSwitch is on, and a group with no shown assembly is hidden the same
        /// way. A group with exactly one child node is replaced in the root by that child.
        /// </summary>
        private void AddSubDeviceToList(SubDevice oSubDevice, ImageTreeViewItem oParamRootItem)
        {
            try
            {
                List<GroupParamAssembly> listGPA = oSubDevice.listGroupParamAssembly;

                // A sub-device without group param assemblies stays a childless root.
                if (listGPA.Count != 0)  // check for group param assemblies
                {
                    foreach (GroupParamAssembly oGroupParamAssembly in listGPA)
                    {
                        ImageTreeViewItem TreeViewItem = null;
                        TreeViewItem = this.AddGroupParamAssemblyToList(oGroupParamAssembly, oParamRootItem);

                        // A group with an empty assembly list is added as a visible node without
                        // children.
                        if (oGroupParamAssembly.listParamAssembly.Count != 0)
                        {
                            bool bInclude = false;

                            foreach (ParamAssembly myParamAssembly in oGroupParamAssembly.listParamAssembly)
                            {
                                ImageTreeViewItem oItem = null;

                                // Hidden assemblies get nodes as well, so the debug switch can
                                // show them and the child count below includes them.
                                if (myParamAssembly.ShowParamAssembly())
                                {
                                    oItem = this.AddParamAssemblyToList(myParamAssembly, TreeViewItem);
                                    bInclude = true;
                                }
                                else
                                {
                                    oItem = this.AddParamAssemblyToList(myParamAssembly, TreeViewItem);
                                    if (!App.ShowAllParamsDebugSwitch)
                                    {
                                        oItem.IsEnabled = false;
                                        oItem.Visibility = Visibility.Collapsed;
                                    }
                                }
                            }

                            // bInclude stays false when no assembly in the group is shown, which
                            // hides the group node.
                            if (TreeViewItem.Items.Count == 0 || !bInclude)
                            {
                                if (!App.ShowAllParamsDebugSwitch)
                                {
                                    TreeViewItem.IsEnabled = false;
                                    TreeViewItem.Visibility = Visibility.Collapsed;
                                }
                            }

                            // Example: root items [A, G, B] with G holding only C. C is removed
                            // from G and inserted at G's index 1, giving [A, C, G, B], and then G
                            // at index 2 is removed, leaving [A, C, B]. Hidden children count too,
                            // and a moved child keeps its hidden state.
                            if (TreeViewItem.Items.Count == 1)  // only one child
                            {
                                ImageTreeViewItem TVOSubItem = (ImageTreeViewItem)TreeViewItem.Items[0];
                                // The child is taken out of the group first, because a WPF element
                                // cannot sit in two item collections at once.
                                TreeViewItem.Items.RemoveAt(0);

                                if (TreeViewItem.Parent != null)
                                {
                                    int iPos = ((TreeViewItem)TreeViewItem.Parent).Items.IndexOf(TreeViewItem);
                                    ((TreeViewItem)TreeViewItem.Parent).Items.Insert(iPos, TVOSubItem);
                                    ((TreeViewItem)TreeViewItem.Parent).Items[iPos + 1] = null;
                                    ((TreeViewItem)TreeViewItem.Parent).Items.RemoveAt(iPos + 1);
                                }
                            }

                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Mouse.SetCursor(Cursors.Arrow);
                Console.WriteLine("WPFClient: ParameterView AddSubDeviceToList Exception" + ex);
            }
            Mouse.SetCursor(Cursors.Arrow);
        }
        /// <summary>
        /// Creates a leaf node for a param assembly with its bindings, icon and Selected handler,
        /// appends it to the given parent, and returns it so the caller can hide it.
        /// </summary>
        private ImageTreeViewItem AddParamAssemblyToList(ParamAssembly myParamAssembly, TreeViewItem item)
        {
            // Assigning an explicit empty Style means no implicit ImageTreeViewItem style from
            // resources applies to this node.
            Style newStyle = new Style(typeof(ImageTreeViewItem));

            ImageTreeViewItem TreeViewItem = new ImageTreeViewItem(20, 20, myParamAssembly);
            TreeViewItem.Style = newStyle;
            TreeViewItem.SetLanguageTextBinding = myParamAssembly.strResourceName;
            TreeViewItem.SetToolTipBinding = myParamAssembly.strResourceToolTip;

            BitmapImage image = new BitmapImage();
            try
            {
                image.BeginInit();
                // The icon comes from Resources/Icons/ParamAssembly/<link resource string>.png,
                // with Default.png from the same folder as the fallback.
                image.UriSource = new Uri("pack://application:,,,/Resources/Icons/ParamAssembly/" + myParamAssembly.oLink.GetResourceString() + ".png");
                image.EndInit();
            }
            catch (Exception ex)
            {
                image = null;
                image = new BitmapImage();
                Console.WriteLine("WPFClient: ParameterView AddParamAssemblyToList Exception" + ex);
                image.BeginInit();
                image.UriSource = new Uri("pack://application:,,,/Resources/Icons/ParamAssembly/Default.png");
                image.EndInit();
            }

            TreeViewItem.SelectedImage = image;
            TreeViewItem.Selected += ParameterViewImageTreeViewItem_Selected;

            item.Items.Add(TreeViewItem);
            return TreeViewItem;
        }
        /// <summary>
        /// Same as AddParamAssemblyToList, but for a group node, with the icon taken from
        /// Resources/Icons/ParamGroup.
        /// </summary>
        private ImageTreeViewItem AddGroupParamAssemblyToList(GroupParamAssembly myGroupParamAssembly, TreeViewItem item)
        {
            Style newStyle = new Style(typeof(ImageTreeViewItem));

            ImageTreeViewItem TreeViewItem = new ImageTreeViewItem(24, 24, myGroupParamAssembly);
            TreeViewItem.Style = newStyle;
            TreeViewItem.SetLanguageTextBinding = myGroupParamAssembly.strResourceName;
            TreeViewItem.SetToolTipBinding = myGroupParamAssembly.strResourceToolTip;

            BitmapImage image = new BitmapImage();
            try
            {
                image.BeginInit();
                image.UriSource = new Uri("pack://application:,,,/Resources/Icons/ParamGroup/" + myGroupParamAssembly.oLink.GetResourceString() + ".png");
                image.EndInit();
            }
            catch (Exception ex)
            {
                image = null;
                image = new BitmapImage();
                Console.WriteLine("WPFClient: ParameterView AddGroupParamAssemblyToList Exception" + ex);
                image.BeginInit();
                image.UriSource = new Uri("pack://application:,,,/Resources/Icons/ParamGroup/Default.png");
                image.EndInit();
            }
            TreeViewItem.SelectedImage = image;
            TreeViewItem.Selected += ParameterViewImageTreeViewItem_Selected;
            item.Items.Add(TreeViewItem);
            return TreeViewItem;
        }
        /// <summary>
        /// Collapses every root and its direct children; deeper nodes are not touched.
        /// </summary>
        private void RootItemContextMenueCollapse_Click(object sender, RoutedEventArgs e)
        {
            foreach (ImageTreeViewItem item in this.ParamTreeView.Items)
            {
                if (item.IsExpanded)
                {
                    item.IsExpanded = false;
                }

                if (item.Items.Count != 0)
                {
                    foreach (ImageTreeViewItem subitem in item.Items)
                    {
                        subitem.IsExpanded = false;
                    }
                }
            }
        }
        /// <summary>
        /// Expands every root and its direct children, the counterpart of
        /// RootItemContextMenueCollapse_Click.
        /// </summary>
        private void RootItemContextMenueExpand_Click(object sender, RoutedEventArgs e)
        {
            foreach (ImageTreeViewItem item in this.ParamTreeView.Items)
            {
                if (!item.IsExpanded)
                {
                    item.IsExpanded = true;
                }

                if (item.Items.Count != 0)
                {
                    foreach (ImageTreeViewItem subitem in item.Items)
                    {
                        subitem.IsExpanded = true;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the explorer item that opened this view.
        /// </summary>
        public ImageTreeViewItem GetParent()
        {
            return this.m_oCurrentExplorerItem;
        }

        #region public properties
        public bool AtClosing
        {
            get
            {
                return this.atClosing;
            }
            set
            {
                this.atClosing = value;
            }

        }
        /// <summary>
        /// Setting this replaces the reference only; unlike ShowContentView, it neither calls
        /// InitCleanUp nor changes the scroll viewer.
        /// </summary>
        public ParameterViewContent CurrentParamContentView
        {
            get
            {
                return this.currentParameterViewContent;

            }
            set
            {
                this.currentParameterViewContent = value;
            }
        }
        #endregion

        #region controls eventhandler

        /// <summary>
        /// Restores the width saved on collapse, the 100-pixel minimum and the splitter.
        /// </summary>
        private void ParamExplorer_Expanded(object sender, RoutedEventArgs e)
        {
            //restore previous width
            ParameterViewGrid.ColumnDefinitions[0].Width = this.previousExpandLength;
            ParamTreeViewColumnDefinition.MinWidth = 100.0;
            GridSplitter1.IsEnabled = true;
        }
        /// <summary>
        /// The Auto width lets the column shrink to the collapsed explorer; MinWidth 0 allows a
        /// width below 100, and the disabled splitter keeps the column from being dragged.
        /// </summary>
        private void ParamExplorer_Collapsed(object sender, RoutedEventArgs e)
        {
            //save actual width
            previousExpandLength = ParameterViewGrid.ColumnDefinitions[0].Width;
            ParameterViewGrid.ColumnDefinitions[0].Width = GridLength.Auto;
            ParamTreeViewColumnDefinition.MinWidth = 0;
            GridSplitter1.IsEnabled = false;
        }

        #endregion

        #region Param Items
        /// <summary>
        /// Every node carries this handler and Selected bubbles up the tree, so marking the event
        /// handled stops ancestor nodes from replacing the view with their own content.
        /// </summary>
        public void ParameterViewImageTreeViewItem_Selected(object sender, RoutedEventArgs e)
        {
            ImageTreeViewItem item = sender as ImageTreeViewItem;

            Type contentType = item.Content.GetType();

            // Nodes with any other content show nothing, but the event is still marked handled.
            if ((contentType == typeof(ParamAssembly))
                || (contentType == typeof(GroupParamAssembly))
                || (contentType == typeof(SubDevice)))
            {
                this.ShowContentView(item);
            }
            e.Handled = true;
        }
        /// <summary>
        /// Cleans up the current content view, clears its node's back reference and empties the
        /// panel; then, unless the item is null, creates a new content view for the item. Print and
        /// print preview are enabled when a view is shown; this method does not disable them.
        /// </summary>
        private void ShowContentView(ImageTreeViewItem myItem)
        {
            if (this.currentParameterViewContent != null)
            {
                this.currentParameterViewContent.InitCleanUp();
                this.currentParameterViewContent.GetParent().m_oCurrentView = null;
                this.currentParameterViewContent = null;
                this.ParamContentScrollViewer.Content = null;
                this.ParamContentScrollViewer.ScrollToTop();
            }
            if (myItem == null)
            {
                return;
            }
            // The new view gets the node and this view, and the node keeps a reference to it,
            // which the cleanup step clears later.
            ParameterViewContent oContentView = new ParameterViewContent(myItem, this);
            myItem.m_oCurrentView = oContentView;
            this.currentParameterViewContent = (ParameterViewContent)myItem.m_oCurrentView;
            this.ParamContentScrollViewer.Content = (ParameterViewContent)myItem.m_oCurrentView;
            this.ParamContentScrollViewer.ScrollToTop();

            ((WelriRixMainWindow)Application.Current.MainWindow).MenueItemPrint.IsEnabled = true;
            ((WelriRixMainWindow)Application.Current.MainWindow).MenueItemPrintPreview.IsEnabled = true;
        }
        #endregion

        #region Param Items ContextMenue
        /// <summary>
        /// Rebuilds the tree and keeps the selection, as after a device refresh, but runs directly
        /// on the thread that raised the event.
        /// </summary>
        private void ParameterView_PasswordChanged(object sender, EventArgs e)
        {
            this.ParameterView_UpdateSubDeviceList();
        }
        /// <summary>
        /// Plain paste; the calibration variant below differs only in the flag.
        /// </summary>
        private void RootItemContextMenuePasteItem_Click(object sender, RoutedEventArgs e)
        {
            this.RootItemContextMenuePasteItemDo(sender, e, false);
        }
        private void RootItemContextMenuePasteCalItem_Click(object sender, RoutedEventArgs e)
        {
            this.RootItemContextMenuePasteItemDo(sender, e, true);
        }
        /// <summary>
        /// Reads the selected node from the TreeView that the menu was opened on;
        /// ParamTreeView_ContextMenuOpening focuses the node under the pointer, which selects it.
        /// The node's link and its sub-device's location are taken, the paste is checked, then
        /// performed, and a green entry is added to the message list on success.
        /// </summary>
        private void RootItemContextMenuePasteItemDo(object sender, RoutedEventArgs e, bool bCal)
        {
            MenuItem item = sender as MenuItem;

            // first read out the selected item
            // selected item is stored inside target property of ContextMenue Parent
            // if ContextMenue is opend with right click over an item, not over an inner item, not over the name but on the item, then the
            // first standard routed event marks the item as selected
            // the second handling of the right mouse click should that Menue will open with target on the this same item

            SubDevice oSubDevice = null;
            GroupParamAssembly oGroupParamAssembly = null;
            ParamAssembly oParamAssembly = null; ;

            Link oLink = null;

            string strTargetLocation = "";

            if (item != null)
            {
                // PlacementTarget is the TreeView the context menu belongs to, and its
                // SelectedItem is the node focused when the menu opened.
                ImageTreeViewItem oItemTmp = (((ContextMenu)item.Parent).PlacementTarget as TreeView).SelectedItem as ImageTreeViewItem;
                oSubDevice = oItemTmp.Content as SubDevice;
                oGroupParamAssembly = oItemTmp.Content as GroupParamAssembly;
                oParamAssembly = oItemTmp.Content as ParamAssembly;
            }

            if (oSubDevice !=null)
            {
                oLink = new Link(oSubDevice.oLink);
                strTargetLocation = oSubDevice.strLocation;
            }
            else if (oGroupParamAssembly != null)
            {
                oLink = new Link(oGroupParamAssembly.oLink);

                // A group takes its location from its parent sub-device, and an assembly takes it
                // from its group's sub-device.
                strTargetLocation = oGroupParamAssembly.oParentSD.strLocation;
            }
            else if (oParamAssembly != null)
            {
                oLink = new Link(oParamAssembly.oLink);

                strTargetLocation = oParamAssembly.oParentGPA.oParentSD.strLocation;
            }
            // An empty location means the selected node holds none of the three content types.
            if (!strTargetLocation.Equals("") && oLink != null)
            {
                // Called with true here, while the menu enabling in
                // ParamTreeView_ContextMenuOpening passes false; the paste runs only if this check
                // returns returnOK.
                ReturnCode rc = ModelAccessWrapper.CheckPasteItemTo(strTargetLocation, oLink, true);
                if (rc == ReturnCode.returnOK)
                {
                    Mouse.SetCursor(Cursors.Wait);
                    if (bCal)
                    {
                        rc = ModelAccessWrapper.PasteCalItemTo(strTargetLocation, oLink);
                    }
                    else
                    {
                        rc = ModelAccessWrapper.PasteItemTo(strTargetLocation, oLink);
                    }
                    Mouse.SetCursor(Cursors.Arrow);
                    if (rc == ReturnCode.returnOK)
                    {
                        // Example entry: the translated paste text followed by " --> ", the
                        // location, " : " and the link string.
                        List<object> messageList = new List<object> { LanguageHelper.GetTranslatorBinding(bCal?"MessageAreaMessagePasteCalItem": "MessageAreaMessagePasteItem"), " --> " +  strTargetLocation
                            + " : " + oLink.GetString() };
                        ListUtil.AddListItem(((WelriRixMainWindow)Application.Current.MainWindow).MessageListBox, messageList, Brushes.LightGreen, true);
                    }

                }
            }
        }
        /// <summary>
        /// Copies the selected node through ModelAccessWrapper.CopyItem, resolving link and
        /// location as in RootItemContextMenuePasteItemDo, and logs a green message on success.
        /// </summary>
        private void RootItemContextMenueCopyItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;

            SubDevice oSubDevice = null;
            GroupParamAssembly oGroupParamAssembly = null;
            ParamAssembly oParamAssembly = null; ;

            Link oLink = null;

            string strTargetLocation = "";

            if (item != null)
            {
                ImageTreeViewItem oItemTmp = (((ContextMenu)item.Parent).PlacementTarget as TreeView).SelectedItem as ImageTreeViewItem;
                oSubDevice = oItemTmp.Content as SubDevice;
                oGroupParamAssembly = oItemTmp.Content as GroupParamAssembly;
                oParamAssembly = oItemTmp.Content as ParamAssembly;
            }

            if (oSubDevice != null)
            {
                oLink = new Link(oSubDevice.oLink);
                strTargetLocation = oSubDevice.strLocation;
            }
            else if (oGroupParamAssembly != null)
            {
                oLink = new Link(oGroupParamAssembly.oLink);
                strTargetLocation = oGroupParamAssembly.oParentSD.strLocation;
            }
            else if (oParamAssembly != null)
            {
                oLink = new Link(oParamAssembly.oLink);
                strTargetLocation = oParamAssembly.oParentGPA.oParentSD.strLocation;
            }
            if (!strTargetLocation.Equals("") && oLink != null)
            {
                ReturnCode rc = ModelAccessWrapper.CopyItem(strTargetLocation, oLink);
                if (rc == ReturnCode.returnOK)
                {
                    List<object> messageList = new List<object> { LanguageHelper.GetTranslatorBinding("MessageAreaMessageCopyItem"), " --> " +  strTargetLocation + " : " + oLink.GetString() };
                    ListUtil.AddListItem(((WelriRixMainWindow)Application.Current.MainWindow).MessageListBox, messageList, Brushes.LightGreen, true);
                }
            }
        }
        /// <summary>
        /// Walks up the visual tree from the clicked element to the nearest TreeViewItem; it
        /// returns null for a click outside every node.
        /// </summary>
        private TreeViewItem ParamTreeView_VisualUpwardSearch(DependencyObject source)
        {
            while (source != null && !(source is TreeViewItem))
                source = VisualTreeHelper.GetParent(source);

            return source as TreeViewItem;
        }
        /// <summary>
        /// Focuses the node under the pointer so that the click handlers find it as SelectedItem,
        /// then sets IsEnabled on each visible menu item from that node's link and location.
        /// </summary>
        private void ParamTreeView_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            ContextMenu oContextMenue = this.ParamTreeViewContextMenu;

            SubDevice oSubDevice = null;
            GroupParamAssembly oGroupParamAssembly = null;
            ParamAssembly oParamAssembly = null; ;

            Link oLink = null;

            string strTargetLocation = "";

            Location targetloc = null;

            // OriginalSource is the innermost element under the pointer, such as the text inside a
            // node.
            DependencyObject originalsource = e.OriginalSource as DependencyObject;

            TreeViewItem sourceitem = this.ParamTreeView_VisualUpwardSearch(originalsource);
            if (sourceitem != null)
            {
                oSubDevice = ((ImageTreeViewItem)sourceitem).Content as SubDevice;
                oGroupParamAssembly = ((ImageTreeViewItem)sourceitem).Content as GroupParamAssembly;
                oParamAssembly = ((ImageTreeViewItem)sourceitem).Content as ParamAssembly;
                sourceitem.Focus();
            }

            if (oSubDevice != null)
            {
                oLink = new Link(oSubDevice.oLink);
                strTargetLocation = oSubDevice.strLocation;
            }
            else if (oGroupParamAssembly != null)
            {
                oLink = new Link(oGroupParamAssembly.oLink);
                strTargetLocation = oGroupParamAssembly.oParentSD.strLocation;
            }
            else if (oParamAssembly != null)
            {
                oLink = new Link(oParamAssembly.oLink);
                strTargetLocation = oParamAssembly.oParentGPA.oParentSD.strLocation;
            }

            targetloc = App.MyModelAccess.GetLocation(strTargetLocation);

            foreach (Object item in oContextMenue.Items)
            {
                // Collapsed menu items keep their current enabled state.
                if ( ((MenuItem)item).Visibility == Visibility.Collapsed )
                {
                    continue;
                }
                switch (((MenuItem)item).Name)
                {
                    case "RootItemContextMenueCopyItem":
                        ((MenuItem)item).IsEnabled = oLink != null;
                        break;
                    case "RootItemContextMenuePasteItem":
                        ((MenuItem)item).IsEnabled = ModelAccessWrapper.CheckPasteItemTo(strTargetLocation, oLink, false) == ReturnCode.returnOK;
                        break;
                    case "RootItemContextMenuePasteCalItem":
                        ((MenuItem)item).IsEnabled = (!ModelAccessWrapper.IsPasswordActive()) ? false :  ModelAccessWrapper.CheckPasteItemTo(strTargetLocation, oLink, false) == ReturnCode.returnOK;
                        break;
                    case "RootItemContextMenueLoadCustomerItem":
                        ((MenuItem)item).IsEnabled = (targetloc != null )?( (oLink.uc1GroupSubDeviceID == 3 )?( (oLink.uc3GroupParamAssemblyID == 255)?true: false): true ): false;
                        break;
                    case "RootItemContextMenueLoadFactoryItem":
                        ((MenuItem)item).IsEnabled = ((targetloc != null) && targetloc.bIsFile == false )? ((oLink.uc1GroupSubDeviceID == 3) ? ((oLink.uc3GroupParamAssemblyID == 255) ? true : false) : true) : false;
                        break;
                    case "RootItemContextMenueLoadDefaultItem":
                        ((MenuItem)item).IsEnabled = (targetloc != null) ? ((oLink.uc1GroupSubDeviceID == 3) ? ((oLink.uc3GroupParamAssemblyID == 255) ? true : false) : true) : false;
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Loads customer values for the selected node's link and location; unlike copy and paste,
        /// it adds no message.
        /// </summary>
        private void  RootItemContextMenueLoadCustomerItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;

            SubDevice oSubDevice = null;
            GroupParamAssembly oGroupParamAssembly = null;
            ParamAssembly oParamAssembly = null; ;

            Link oLink = null;

            string strTargetLocation = "";

            if (item != null)
            {
                ImageTreeViewItem oItemTmp = (((ContextMenu)item.Parent).PlacementTarget as TreeView).SelectedItem as ImageTreeViewItem;
                oSubDevice = oItemTmp.Content as SubDevice;
                oGroupParamAssembly = oItemTmp.Content as GroupParamAssembly;
                oParamAssembly = oItemTmp.Content as ParamAssembly;
            }

            if (oSubDevice != null)
            {
                oLink = new Link(oSubDevice.oLink);
                strTargetLocation = oSubDevice.strLocation;
            }
            else if (oGroupParamAssembly != null)
            {
                oLink = new Link(oGroupParamAssembly.oLink);
                strTargetLocation = oGroupParamAssembly.oParentSD.strLocation;
            }
            else if (oParamAssembly != null)
            {
                oLink = new Link(oParamAssembly.oLink);
                strTargetLocation = oParamAssembly.oParentGPA.oParentSD.strLocation;
            }
            if (!strTargetLocation.Equals("") && oLink != null)
            {
                ModelAccessWrapper.LoadCustomer(strTargetLocation, oLink);
            }
        }
        /// <summary>
        /// Loads factory values for the selected node's link and location, resolved the same way as
        /// for the customer load.
        /// </summary>
        private void RootItemContextMenueLoadFactoryItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;

            SubDevice oSubDevice = null;
            GroupParamAssembly oGroupParamAssembly = null;
            ParamAssembly oParamAssembly = null; ;

            Link oLink = null;

            string strTargetLocation = "";

            if (item != null)
            {
                ImageTreeViewItem oItemTmp = (((ContextMenu)item.Parent).PlacementTarget as TreeView).SelectedItem as ImageTreeViewItem;
                oSubDevice = oItemTmp.Content as SubDevice;
                oGroupParamAssembly = oItemTmp.Content as GroupParamAssembly;
                oParamAssembly = oItemTmp.Content as ParamAssembly;
            }

            if (oSubDevice != null)
            {
                oLink = new Link(oSubDevice.oLink);
                strTargetLocation = oSubDevice.strLocation;
            }
            else if (oGroupParamAssembly != null)
            {
                oLink = new Link(oGroupParamAssembly.oLink);
                strTargetLocation = oGroupParamAssembly.oParentSD.strLocation;
            }
            else if (oParamAssembly != null)
            {
                oLink = new Link(oParamAssembly.oLink);
                strTargetLocation = oParamAssembly.oParentGPA.oParentSD.strLocation;
            }
            if (!strTargetLocation.Equals("") && oLink != null)
            {
                ModelAccessWrapper.LoadFactory(strTargetLocation, oLink);
            }
        }
        /// <summary>
        /// Loads default values for the selected node's link and location, resolved the same way as
        /// for the customer load.
        /// </summary>
        private void RootItemContextMenueLoadDefaultItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;

            SubDevice oSubDevice = null;
            GroupParamAssembly oGroupParamAssembly = null;
            ParamAssembly oParamAssembly = null; ;

            Link oLink = null;

            string strTargetLocation = "";

            if (item != null)
            {
                ImageTreeViewItem oItemTmp = (((ContextMenu)item.Parent).PlacementTarget as TreeView).SelectedItem as ImageTreeViewItem;
                oSubDevice = oItemTmp.Content as SubDevice;
                oGroupParamAssembly = oItemTmp.Content as GroupParamAssembly;
                oParamAssembly = oItemTmp.Content as ParamAssembly;
            }

            if (oSubDevice != null)
            {
                oLink = new Link(oSubDevice.oLink);
                strTargetLocation = oSubDevice.strLocation;
            }
            else if (oGroupParamAssembly != null)
            {
                oLink = new Link(oGroupParamAssembly.oLink);
                strTargetLocation = oGroupParamAssembly.oParentSD.strLocation;
            }
            else if (oParamAssembly != null)
            {
                oLink = new Link(oParamAssembly.oLink);
                strTargetLocation = oParamAssembly.oParentGPA.oParentSD.strLocation;
            }
            if (!strTargetLocation.Equals("") && oLink != null)
            {
                ModelAccessWrapper.LoadDefault(strTargetLocation, oLink);
            }
        }

        #endregion
    }
}
