/*
 * Builds the diagram area for one subdevice: a Diagram control placed in a grid, and a small tree
 * whose root mirrors the subdevice's explorer item and whose three children stand for charts 0 to
 * 2. The constructor subscribes to the parent DiagramView's CleanUp event. When the parent swaps
 * content, this class raises its own CleanUp, closes the subdevice diagram, clears the tree item's
 * view reference and then unsubscribes, so the teardown runs once. The other handlers resize the
 * explorer column on collapse and expand, collapse or expand the chart items, and mark selection
 * and check events as handled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GartarioWCFLibrary.Model;
using WelriRix.Language;
using System.Windows.Input;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using AvalonDock;
using System.Security.Cryptography;
using GartarioWCFLibrary;
using Visiblox.Charts;
using System.Windows.Media.Effects;

namespace WelriRix
{
    /// <summary>
    /// Interaction logic for DiagramViewContent.xaml
    /// </summary>
    public partial class DiagramViewContent : ContentControl
    {
        #region VARIABLES

        /// <summary>
        /// This is the subdevice's explorer item; its Content is the SubDevice, and its
        /// m_oCurrentView points back to this object until cleanup.
        /// </summary>
        private ImageTreeViewItem m_oImageTreeViewItemSD;
        /// <summary>
        /// This is the owning view, whose CleanUp event triggers this object's teardown.
        /// </summary>
        DiagramView m_oCurrentParent;

        private Device m_oDevice;
        private SubDevice m_oSubDevice;
        /// <summary>
        /// Root of the diagrams tree; its Selected handler is detached again in
        /// CleanUpDiagramViewContent.
        /// </summary>
        public ImageTreeViewItem m_oDiagramsRootItem;
        private Diagram m_oDiagram;
   
        /// <summary>
        /// Width of the diagrams tree column, saved on collapse and restored on expand.
        /// </summary>
        private GridLength m_oPreviousExpandLength;
        #endregion VARIABLES

        #region EVENTS

        /// <summary>
        /// Occurs when the content of the Diagram View is cleaned up
        /// </summary>
        public event EventHandler CleanUp;

        #endregion EVENTS

        #region CONSTRUCTOR
        /// <summary>
        /// Constructs the UI Part of the Diagram View with the given SubDevice Imagetreeview item
        /// </summary>
        /// <param name="oImageTreeViewItemSD">The Explorer Item where the Diagram should be displayed</param>
        public DiagramViewContent(ImageTreeViewItem oImageTreeViewItemSD, DiagramView oParent)
        {
            try
            {
                m_oImageTreeViewItemSD = oImageTreeViewItemSD;
                m_oCurrentParent = oParent;
                // The device is reached by walking from the subdevice up through its group
                // (oParentGSD) to its device (oParentD).
                m_oDevice = ((SubDevice)m_oImageTreeViewItemSD.Content).oParentGSD.oParentD;
                m_oSubDevice = (SubDevice)m_oImageTreeViewItemSD.Content; 
            }
            catch (Exception ex)
            {
                // On failure the error is only shown in a message box, and construction continues.
                MessageBox.Show("Error in DiagramViewContent with Message:" + ex, "Error", MessageBoxButton.OK, MessageBoxImage.Error); 
            }

            // InitializeComponent has to run before testGrid and DiagramsTreeView are used below.
            InitializeComponent();

            m_oDiagram = new Diagram(m_oImageTreeViewItemSD);
            // The diagram is placed in row 1 of testGrid.
            Grid.SetRow(m_oDiagram, 1);
            testGrid.Children.Add(m_oDiagram);

            // BuildDiagramsExplorer reads m_oDiagram.oSubdeviceDiagram, so the diagram has to
            // exist first.
            BuildDiagramsExplorer();

            // DiagramView raises CleanUp from ShowContentView before it replaces this content.
            m_oCurrentParent.CleanUp += DiagramViewContent_CleanUp;
        }

        #endregion CONSTRUCTOR

        #region EVENTHANDLER

        /// <summary>
        /// Eventhandler for cleanup event
        /// </summary>
        private void DiagramViewContent_CleanUp(object sender, EventArgs e)
        {
            // CleanUpDiagramViewContent raises this object's own CleanUp before closing the
            // diagram.
            CleanUpDiagramViewContent();

            // Event Dergeistigung
            m_oCurrentParent.CleanUp -= DiagramViewContent_CleanUp;
        }

        #endregion EVENTHANDLER

        #region PRIVATE_METHODS

        private void CleanUpDiagramViewContent()
        {
            // Announce Cleanup to Subscribers
            if (CleanUp != null)
            {
                // Subscribers are notified before the diagram is closed, while it is still usable.
                CleanUp(this, new System.EventArgs());
            }

            try
            {
                //Cleanup Subdevice diagram
                m_oDiagram.oSubdeviceDiagram.Close();
                // Clears the back-reference set by DiagramView.ShowContentView.
                m_oImageTreeViewItemSD.m_oCurrentView = null;

                //Cleanup of Diagrams Treeview
                m_oDiagramsRootItem.Selected -= DiagramsViewImageTreeViewItem_Selected;

                // The collect, wait-for-finalizers, collect sequence also reclaims objects that
                // are released only by finalizers.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                
            }
            catch (Exception ex)
            {
                // Any failure in these steps is only logged, so the steps after the failing one
                // are skipped silently.
                Console.WriteLine("WPFClient: DiagramsView Closing Exception " + ex.ToString());
            }
        }

        private void BuildDiagramsExplorer()
         {
             Mouse.SetCursor(Cursors.Wait);

            // Diagrams RootItem
            Binding oBinding = new Binding("Text");
            // The root's label is bound to the Text property of the subdevice's explorer item, so
            // the label follows that item's text.
            oBinding.Source = m_oImageTreeViewItemSD;
            m_oDiagramsRootItem = new ImageTreeViewItem(25, 25, (SubDevice)m_oImageTreeViewItemSD.Content);
            m_oDiagramsRootItem.SetLabelContentBinding =  oBinding; 
            m_oDiagramsRootItem.IsExpanded = true;
            // The root reuses the subdevice item's icon.
            m_oDiagramsRootItem.SelectedImage = m_oImageTreeViewItemSD.SelectedImage;
            m_oDiagramsRootItem.Margin = new Thickness(0, 0, 5, 0);
            // Register an event handler for a root xbw selection
            m_oDiagramsRootItem.Selected += new RoutedEventHandler(DiagramsViewImageTreeViewItem_Selected);
            // The root is the only top-level item of DiagramsTreeView.
            DiagramsTreeView.Items.Add(m_oDiagramsRootItem);

            // Create Context Menue
            MenuItem oMenueItemCollapse = new MenuItem();
            oMenueItemCollapse.SetBinding(MenuItem.HeaderProperty, LanguageHelper.GetTranslatorBinding("DiagramsExplorerParameterItemContextMenueCollapse"));
            Image oIconCollapse = new Image();
            oIconCollapse.Source = new BitmapImage(new Uri("/WelriRix;component/Resources/Icons/CollapseTree.png", UriKind.Relative));
            oIconCollapse.Height = 20;
            oMenueItemCollapse.Icon = oIconCollapse;

            MenuItem oMenueItemExand = new MenuItem();
            oMenueItemExand.SetBinding(MenuItem.HeaderProperty, LanguageHelper.GetTranslatorBinding("DiagramsExplorerParameterItemContextMenueExpand"));
            Image oIconExpand = new Image();
            oIconExpand.Source = new BitmapImage(new Uri("/WelriRix;component/Resources/Icons/ExpandTree.png", UriKind.Relative));
            oIconExpand.Height = 20;
            oMenueItemExand.Icon = oIconExpand;

            // build the Context Menue
            ContextMenu myContextMenue = new System.Windows.Controls.ContextMenu();
            MenuItem oMenuItemOptions = new MenuItem();
            myContextMenue.Items.Add(oMenueItemCollapse);
            myContextMenue.Items.Add(oMenueItemExand);
            myContextMenue.Items.Add(oMenuItemOptions);
            //Placeholder for Option Menue item
            oMenuItemOptions.SetBinding(MenuItem.HeaderProperty, LanguageHelper.GetTranslatorBinding("DiagramsExplorerParameterItemContextMenueOptions"));

            // Create first Diagram Treeviewitem
            DiagramsTreeViewItem oDiagramsTreeViewItem1 = new DiagramsTreeViewItem(m_oDiagramsRootItem, 0, m_oDiagram);
            // Each child gets the root, its chart index (0, 1 or 2) and the shared Diagram.
            // Because oCharts is indexed up to 2, it needs at least three entries.
            oDiagramsTreeViewItem1.Text = "Diagram 1";
            // For a null chart, the checkbox keeps its default state instead of reading oVisible.
            if (m_oDiagram.oSubdeviceDiagram.oCharts[0] != null)
            {
                oDiagramsTreeViewItem1.m_oCheckBox.IsChecked = m_oDiagram.oSubdeviceDiagram.oCharts[0].oVisible;
            }

            // Create second Diagram Treeviewitem
            DiagramsTreeViewItem oDiagramsTreeViewItem2 = new DiagramsTreeViewItem(m_oDiagramsRootItem, 1, m_oDiagram);
            oDiagramsTreeViewItem2.Text = "Diagram 2";
            if (m_oDiagram.oSubdeviceDiagram.oCharts[1] != null)
            {
                oDiagramsTreeViewItem2.m_oCheckBox.IsChecked = m_oDiagram.oSubdeviceDiagram.oCharts[1].oVisible;
            }

            // Create third Diagram Treeviewitem
            DiagramsTreeViewItem oDiagramsTreeViewItem3 = new DiagramsTreeViewItem(m_oDiagramsRootItem, 2, m_oDiagram);
            oDiagramsTreeViewItem3.Text = "Diagram 3";
            if (m_oDiagram.oSubdeviceDiagram.oCharts[2] != null)
            {
                oDiagramsTreeViewItem3.m_oCheckBox.IsChecked = m_oDiagram.oSubdeviceDiagram.oCharts[2].oVisible;
            }


            // add the items to the Roottree item
            m_oDiagramsRootItem.Items.Add(oDiagramsTreeViewItem1);
            m_oDiagramsRootItem.Items.Add(oDiagramsTreeViewItem2);
            m_oDiagramsRootItem.Items.Add(oDiagramsTreeViewItem3);

            // The cursor is reset only if the whole build succeeds, because nothing here catches
            // exceptions.
            Mouse.SetCursor(Cursors.Arrow);
        }

        #endregion PRIVATE_METHODS

        #region EVENT HANDLER

        /// <summary>
        /// Event handeler to adapt the width of the treeview when expander expands 
        /// </summary>
        private void DiagramsExplorer_Expanded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Restores the width saved by DiagramsExplorer_Collapsed, then brings back the
            // 100-unit minimum and re-enables the splitter.
            DiagramViewValueGrid.ColumnDefinitions[0].Width = m_oPreviousExpandLength;
            DiagramsTreeViewColumnDefinition.MinWidth = 100;
            GridSplitter1.IsEnabled = true;
        }

        /// <summary>
        /// Event handeler to adapt the width of the treeview when expander collapses 
        /// </summary>
        private void DiagramsExplorer_Collapsed(object sender, System.Windows.RoutedEventArgs e)
        {
            // The width is saved before the column switches to Auto, so the user's width can be
            // restored; MinWidth drops to 0 so the column can shrink.
            m_oPreviousExpandLength = DiagramViewValueGrid.ColumnDefinitions[0].Width; //This contains information about the width of the column
            DiagramViewValueGrid.ColumnDefinitions[0].Width = GridLength.Auto;
            DiagramsTreeViewColumnDefinition.MinWidth = 0;
            GridSplitter1.IsEnabled = false;
        }

        /// <summary>
        /// Event handler for the Click event of the RootItemContextMenueCollpaseItem control.
        /// </summary>
        private void RootItemContextMenueCollapse_Click(object sender, RoutedEventArgs e)
        {
            // Only the chart items are collapsed; the root stays open, so the items remain
            // visible.
            if (m_oDiagramsRootItem.Items.Count != 0)
            {
                foreach (TreeViewItem rootItem in m_oDiagramsRootItem.Items)
                {
                    rootItem.IsExpanded = false;
                }
            }
        }

        /// <summary>
        /// Event handler for the Click event of the RootItemContextMenueExpandItem control.
        /// </summary>
        private void RootItemContextMenueExpand_Click(object sender, RoutedEventArgs e)
        {
            // The root is opened first so the chart items become visible, then each chart item is
            // expanded.
            if (m_oDiagramsRootItem.IsExpanded == false)
            {
                m_oDiagramsRootItem.IsExpanded = true;
            }
            try
            {
                if (m_oDiagramsRootItem.Items.Count != 0)
                {
                    foreach (TreeViewItem rootItem in m_oDiagramsRootItem.Items)
                    {
                        rootItem.IsExpanded = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception in DiagramsView by expand Treeitems " + ex);
            }
        }

        /// <summary>
        /// Returns the parent explorer item
        /// </summary>
        public ImageTreeViewItem GetParent()
        {
            // DiagramView uses this item to clear its back-reference when it swaps content.
            return m_oImageTreeViewItemSD;
        }

        public void DiagramsViewImageTreeViewItem_Selected(object sender, RoutedEventArgs e)
        {
            // Stops the root's Selected event from bubbling further up the element tree; selecting
            // the root does nothing else.
            e.Handled = true;
        }

        #endregion Event Handler

        public void DiagramsTreeItemOnChecked(object sender, RoutedEventArgs e)
        {
            // Checking a chart item's checkbox is only marked handled here, which stops the event
            // from bubbling; this class does nothing else with it.
            e.Handled = true;
        }

        public void DiagramsTreeItemOnUnchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking is handled the same way as checking: the event is only marked handled.
            e.Handled = true;
        }

    }
}
