/*
 * Builds the content shown for one selected subdevice: a dynamic part in one grid and, chosen by
 * the subdevice's group ID, a static part in another grid, with an expander whose state depends on
 * whether a static part exists. The content subscribes to its parent view's CleanUp once; when
 * that fires, it raises its own CleanUp for its child controls, removes both parts and
 * unsubscribes. Expanding the expander scrolls the parent scroll viewer past the static part.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media;
using System.Xml.Linq;
using System.Collections.Generic;
using GartarioWCFLibrary.ExternalController;
using GartarioWCFLibrary.Model;
using System.Linq;

namespace WelriRix
{
    /// <summary>
    /// Interaction logic for ActualValuesViewContent.xaml
    /// </summary>
    public partial class ActualValuesViewContent : ContentControl
    {
        //Init Class
        private ImageTreeViewItem m_oCurrentExplorerItem;
        /// <summary>
        /// Parent view whose CleanUp event triggers this content's teardown.
        /// </summary>
        private ActualValuesView m_oCurrentParent;
        private Device m_oDevice;
        /// <summary>
        /// Subdevice shown here; stays null when the item's Content is not a SubDevice, which
        /// leaves only the default layout.
        /// </summary>
        private SubDevice m_oSubDevice;

        /// <summary>
        /// Static part chosen by the group ID, or null when the ID has no matching class.
        /// </summary>
        private ContentControl m_oStaticContentControl;
        private ContentControl m_oDynamicContentControl;

        #region Events
        public event System.EventHandler CleanUp;
        #endregion

        #region Constructor
        /// <summary>
        /// The cast of Content to SubDevice throws before m_oSubDevice is set when the item holds
        /// another type; the error box is shown and the build continues with no dynamic or static
        /// part.
        /// </summary>
        public ActualValuesViewContent(ImageTreeViewItem myPortExplorerItem, ActualValuesView myParent)
        {
            try
            {
                m_oCurrentExplorerItem = myPortExplorerItem;

                m_oCurrentParent = myParent;
                m_oDevice = ((SubDevice)m_oCurrentExplorerItem.Content).oParentGSD.oParentD;
                m_oSubDevice = (SubDevice)m_oCurrentExplorerItem.Content;
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show("Error in ActualValuesViewContent with Message:" + e, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            InitializeComponent();

            BuildActualValuesViewContent();
            // Subscribed after the build, so the content is only torn down when the parent view
            // raises CleanUp.
            m_oCurrentParent.CleanUp += new EventHandler(ActualValuesViewContent_CleanUp);
        }
        #endregion

        #region Functions
        /// <summary>
        /// Handles CleanUp once: it cleans up and then unsubscribes itself from the parent.
        /// </summary>
        private void ActualValuesViewContent_CleanUp(object sender, EventArgs e)
        {
            CleanUpActualValuesViewContent();
            m_oCurrentParent.CleanUp -= new EventHandler(ActualValuesViewContent_CleanUp);
        }

        /// <summary>
        /// Raises this content's own CleanUp before removing the parts, so child controls
        /// subscribed to it can release first.
        /// </summary>
        private void CleanUpActualValuesViewContent()
        {
            if (CleanUp != null)
            {
                CleanUp(this, new EventArgs());
            }
            if (m_oStaticContentControl != null)
            {
                this.ActualValuesViewContentGrid.Children.Remove(m_oStaticContentControl);
                m_oStaticContentControl = null;
            }

            if (m_oDynamicContentControl != null)
            {
                this.ActualValuesViewContentDynamicContentGrid.Children.Remove(m_oDynamicContentControl);
                m_oDynamicContentControl = null;
            }
        }

        private void BuildActualValuesViewContent()
        {
            // 256 is used when there is no subdevice; unless an enum member equals 256, the switch
            // then takes the default case.
            int uc1GroupSubDeviceID = 256;

            if (m_oSubDevice != null)
            {
                uc1GroupSubDeviceID = m_oSubDevice.oLink.uc1GroupSubDeviceID;

                m_oDynamicContentControl = new ActualValuesViewDynamicContent(m_oCurrentExplorerItem, this);
                ActualValuesViewContentDynamicContentGrid.Children.Add(m_oDynamicContentControl);
                // The dynamic part always sits in the first row of its own grid.
                Grid.SetRow(m_oDynamicContentControl, 0); //first grid row is always correkt
            }

            // Picks the static content class by the subdevice's group ID; any other ID leaves no
            // static part.
            switch (uc1GroupSubDeviceID)
            {
                case (int)DEF.enuGroupSubDeviceIDs.DEVICE:
                    m_oStaticContentControl = new ActualValuesViewStaticContent_00(m_oCurrentExplorerItem, this);
                    break;

                case (int)DEF.enuGroupSubDeviceIDs.THYFLOW:
                    m_oStaticContentControl = new ActualValuesViewStaticContent_2(m_oCurrentExplorerItem, this);
                    break;

                case (int)DEF.enuGroupSubDeviceIDs.THYMO:
                    m_oStaticContentControl = new ActualValuesViewStaticContent_3(m_oCurrentExplorerItem, this);
                    break;

                case (int)DEF.enuGroupSubDeviceIDs.DI:
                    m_oStaticContentControl = new ActualValuesViewStaticContent_100(m_oCurrentExplorerItem, this);
                    break;
                    
                case (int)DEF.enuGroupSubDeviceIDs.DO:
                    m_oStaticContentControl = new ActualValuesViewStaticContent_101(m_oCurrentExplorerItem, this);
                    break;
                case (int)DEF.enuGroupSubDeviceIDs.USBDISPENCER:
                    m_oStaticContentControl = new ActualValuesViewStaticContent_205(m_oCurrentExplorerItem, this);
                    break;

                default:
                    m_oStaticContentControl = null;
                    break;
            }
            
            // With a static part the expander starts collapsed, otherwise it starts expanded so
            // the dynamic part is visible.
            if (m_oStaticContentControl != null)
            {
                ActualValuesContentExpander.IsExpanded = false;  //Prevent Scroll with full expanded ActualValuesViewContentStaticContent
                ActualValuesViewContentGrid.Children.Add(m_oStaticContentControl);
                Grid.SetRow(m_oStaticContentControl, 0);
            }
            else
            {
                ActualValuesContentExpander.IsExpanded = true;
            }
        }

        #endregion

        #region UI-Events
        /// <summary>
        /// On expanding, scrolls the parent scroll viewer down by the static part's height, for
        /// example 300 pixels for a 300-pixel static part, so the part just opened comes into view.
        /// </summary>
        private void ActualValuesContentExpander_Expanded(object sender, RoutedEventArgs e)
        {
            //Change Scroll-Position from ActualValuesViewContentScrollViewer to current visibol ScollPos on older ScrollVewer
            //This ensure that allready visiblef Content does not scroll away

            if (m_oStaticContentControl != null)
            {
                // Transforming the grid to itself changes nothing, so the point is just the margin
                // and only the static part's height is used.
                Point myPoint = this.ActualValuesViewContentGrid.TransformToVisual(this.ActualValuesViewContentGrid).Transform(new Point(this.Margin.Left, this.Margin.Top));
                Rect myRect = new Rect(myPoint, m_oStaticContentControl.RenderSize);

                double offset = myRect.Height;

                // The parent is the view's scroll viewer, since ShowContentView sets this content
                // as its Content.
                if (this.Parent != null)
                {
                    ((ScrollViewer)this.Parent).ScrollToVerticalOffset(offset);
                }
            }
        }

        private void ActualValuesContentExpander_Collapsed(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Returns the tree item this content was built for.
        /// </summary>
        public ImageTreeViewItem GetParent()
        {
            return m_oCurrentExplorerItem;
        }
        #endregion
    }
}
