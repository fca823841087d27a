using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Data;
using System.ComponentModel;
using System.Windows.Threading;
using GartarioWCFLibrary.Model;
using WelriRix.Language;
using Visiblox.Charts;

namespace WelriRix
{
    /// <summary>
    /// This Class is a another TreeViewItem. The label has name and checkbox.
    /// 
    /// Class has two constructor.
    /// the first constructor - used for a new chart.
    /// the second constructor - used for exists chart.
    /// 
    /// </summary>
    class DiagramSeriesTreeItem : TreeViewItem, INotifyPropertyChanged
    {
        private object m_oContent;                              //The content of the treeViewItem.
        private Label m_oTextLabel;                             //Label with Name (different translations).
        private CheckBox m_oCheckBox;                           //Check for select chart.
        private ImageTreeViewItem m_oImageTreeViewItemSD;       //ImageTreeViewItem with subdeviceinformation.
        private int m_nParamNr;                                 //Nr of param in array.
        private ActualValues m_oActualValues;                   //oActualValues from current Subdevice.
        private Link m_oLink;                                   //oLink object.
        private BindingBase m_oBinding;                         //BindingBase for labelcontent.
        private Diagram m_oDiagram;                             //oDiagram object.
        private DiscontinuousLineSeries m_oSeries;              //all XY data with available points.
        private DiagramMultiBindings m_oBindingHelper;          //helper object for several bindings.
        private int m_nAxisNr;                                  //Nr of Chart in array of Charts.
        private int m_nChartNr;                                 //nr of chart.
        private ContextMenu m_oMenu;                            //menu for more functionality.
        private Brush m_oBrush;                               //helper for brush.
        private double m_dThickness;                            //helper for thickness.
        private int m_nPosition;                                //helper for position.
        
        private DiagramUnitSelectTreeItem m_oParent;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Constructor for nonready observed Charts. You don't know the Axis, the Chart and the Link.
        /// It's a new Subdevice.
        /// </summary>
        /// <param name="oContent">The Content has all needed data.</param>
        /// <param name="oImageTreeViewItemSD">The TreeViewItem of subdevice in Diagram menu tree.</param>
        /// <param name="oLink">Link of current item.</param>
        /// <param name="nAxisNr">Nr of yAxis.</param>
        /// <param name="oDiagram">Connection to the Diagram</param>
        public DiagramSeriesTreeItem(int nPosition, object oContent, ImageTreeViewItem oImageTreeViewItemSD, Link oLink, int nAxisNr, Diagram oDiagram)
        {
            //send data to the this Class.
            m_oImageTreeViewItemSD = oImageTreeViewItemSD;
            // For a new subdevice: no parent is stored, so checking does not propagate upward, and
            // the box starts unchecked.
            m_oLink = oLink;
            m_nAxisNr = nAxisNr;
            m_oDiagram = oDiagram;
            m_oContent = oContent;
            m_nPosition = nPosition;
            m_nChartNr = 9999;
            // The subdevice item's Content must be a SubDevice, or this cast throws.
            m_oActualValues = ((SubDevice)m_oImageTreeViewItemSD.Content).oActualValues;
            // IndexOf gives -1 when the link is not in listLink. convertValueToDouble then indexes
            // both lists with -1 and throws.
            m_nParamNr = m_oActualValues.listLink.IndexOf(oLink);   //find param in values.

            m_dThickness = 0;

            m_oBindingHelper = new DiagramMultiBindings();

            //set checkbox.
            m_oCheckBox = new CheckBox();
            m_oCheckBox.VerticalAlignment = VerticalAlignment.Center;

            //set the label.
            m_oTextLabel = new Label();
            m_oTextLabel.VerticalAlignment = VerticalAlignment.Center;

            //Event-Handling.
            m_oCheckBox.Checked += new RoutedEventHandler(CheckBox_Checked);
            m_oCheckBox.Unchecked += new RoutedEventHandler(CheckBox_Unchecked);

            //Bindings.
            Param oParam = App.MyModelAccess.GetParam(((SubDevice)m_oImageTreeViewItemSD.Content).strLocation, m_oLink);
            string strParamUnit = oParam.oProperty.oUnit.ToString();

            //Call the MultiBinding.
            SetLabelBinding(
                (MultiBinding)m_oBindingHelper.getBindingByLink(m_oLink, oParam)
                );

            //tooltip
            SetToolTipBinding = oParam.strResourceToolTip;

            //Helper for the positioning
            this.SetValue(FrameworkElement.TagProperty, nPosition);

            buildContextMenu();

            //Add the each element to a StackPanel.
            StackPanel oStackPanel = new StackPanel();
            oStackPanel.Orientation = Orientation.Horizontal;
            oStackPanel.Children.Add(m_oCheckBox);
            oStackPanel.Children.Add(m_oTextLabel);

            //Set the content.
            this.Header = oStackPanel;
        }
        /// <summary>
        /// Constructor for readied Charts. This object was available. 
        /// </summary>
        /// <param name="nPosition">Saved on drag and drop. First child(drag) or last child.</param>
        /// <param name="oContent">The Content has all needed data.</param>
        /// <param name="oImageTreeViewItemSD">The TreeViewItem of subdevice in Diagram menu tree.</param>
        /// <param name="oLink">Link of current item.</param>
        /// <param name="nAxisNr">Nr of yAxis.</param>
        /// <param name="nChartNr">Nr of Chart(grid).</param>
        /// <param name="oDiagram">Connection to the Diagram</param>
        /// <param name="oParent">The parent is a DiagramUnitSelectTreeItem.</param>
        public DiagramSeriesTreeItem(int nPosition, object oContent, ImageTreeViewItem oImageTreeViewItemSD, Link oLink, int nAxisNr, int nChartNr, Diagram oDiagram, DiagramUnitSelectTreeItem oParent)
        {
            //send data to the this Class.
            m_oImageTreeViewItemSD = oImageTreeViewItemSD;
            // Unlike the first constructor, this one stores the chart number and the parent. It
            // also checks the box for links that already have a series on that axis.
            m_oLink = oLink;
            m_nAxisNr = nAxisNr;
            m_oDiagram = oDiagram;
            m_oContent = oContent;
            m_nPosition = nPosition;
            m_oParent = oParent;
            m_nChartNr = nChartNr;
            m_oActualValues = ((SubDevice)m_oImageTreeViewItemSD.Content).oActualValues;
            m_nParamNr = m_oActualValues.listLink.IndexOf(oLink);   //find param in values.

            m_dThickness = 0;

            m_oBindingHelper = new DiagramMultiBindings();

            //set checkbox.
            m_oCheckBox = new CheckBox();
            m_oCheckBox.VerticalAlignment = VerticalAlignment.Center;

            //set the label.
            m_oTextLabel = new Label();
            m_oTextLabel.VerticalAlignment = VerticalAlignment.Center;

            //Event-Handling.
            m_oCheckBox.Checked += new RoutedEventHandler(CheckBox_Checked);
            m_oCheckBox.Unchecked += new RoutedEventHandler(CheckBox_Unchecked);

            //Bindings.
            Param oParam = App.MyModelAccess.GetParam(((SubDevice)m_oImageTreeViewItemSD.Content).strLocation, m_oLink);
            string strParamUnit = oParam.oProperty.oUnit.ToString();

            //Call the MultiBinding.
            SetLabelBinding(
                (MultiBinding)m_oBindingHelper.getBindingByLink(m_oLink, oParam)
                );

            //tooltip
            SetToolTipBinding = oParam.strResourceToolTip;

            //Helper for the positioning
            this.SetValue(FrameworkElement.TagProperty, nPosition);

            buildContextMenu();

            //Add the each element to a StackPanel.
            StackPanel oStackPanel = new StackPanel();
            oStackPanel.Orientation = Orientation.Horizontal;
            oStackPanel.Children.Add(m_oCheckBox);
            oStackPanel.Children.Add(m_oTextLabel);

            //Set the content.
            this.Header = oStackPanel;

            //Check against series.
            for (int nI = 0; nI < oDiagram.oSubdeviceDiagram.oCharts[nChartNr].oYAxis[nAxisNr].oCountSerie; nI++)
            {
                // Setting IsChecked here raises Checked, which adds the series to the chart. So
                // this loop must run after the handlers, the label binding and m_oParent are set.
                // A second matching link changes nothing, because IsChecked is already true and
                // Checked is not raised again.
                if (oLink.Equals(oDiagram.oSubdeviceDiagram.oCharts[nChartNr].oYAxis[nAxisNr].oSeries[nI].oLink))
                {
                    m_oCheckBox.IsChecked = true;
                }
            }
        }
        /// <summary>
        /// External change of CheckBox.
        /// </summary>
        /// <param name="isChecked">true or false.</param>
        public void CheckState(bool isChecked)
        {
                m_oCheckBox.IsChecked = isChecked;
        }
        /// <summary>
        /// Checkbox for unchecked. Chart will be deleted and backup color,thickness.
        /// </summary>
        /// <param name="sender">CheckBox.</param>
        /// <param name="e">Routed event.</param>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // Brush and thickness are kept before the series leaves the chart, so the next Checked
            // can restore them. m_oSeries is set only in CheckBox_Checked, so this relies on a
            // Checked having come first.
            m_oBrush = m_oSeries.LineStroke;
            m_dThickness = m_oSeries.LineStrokeThickness;

            //Delete Chart.
            m_oDiagram.RemoveSeries(m_nChartNr, m_oSeries, m_oLink);
        }
        /// <summary>
        /// Checkbox for checked. Chart will be added and save or set color,thickness.
        /// </summary>
        /// <param name="sender">CheckBox.</param>
        /// <param name="e">Routed event.</param>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // use the parents method. otherwise the stackoverflow exception is given.
            var oParent = m_oParent != null ? (DiagramsTreeViewItem)m_oParent.Parent : null;
            // Only items built with the second constructor have m_oParent. For them the
            // grandparent must be a DiagramsTreeViewItem, or the cast throws. A missing
            // grandparent skips the propagation.
            if (oParent != null)
            {
                oParent.m_oCheckBox.SetValue(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty,true);
            }

            //Chart with the settings from the XMLDiagramFile.
            m_oSeries = m_oDiagram.AddSeries(m_nPosition, m_nChartNr, m_nAxisNr, m_oLink);
            // The title is a copy of the label text at the moment of checking. Later language
            // changes reach the label but not this title.
            m_oSeries.DataSeries.Title = m_oTextLabel.Content.ToString();

            //for ready charts.
            if (m_oBrush != null && m_dThickness != 0)
            {
                m_oSeries.LineStroke = m_oBrush;
                m_oSeries.LineStrokeThickness = m_dThickness;
            }
        }
        /// <summary>
        /// Property for the TextLabel.
        /// </summary>
        public string Text 
        {
            get 
            {
                // Returns the label's current text, whether it came from the binding or from the
                // setter. A null label content throws here.
                return m_oTextLabel.Content.ToString();
            }
            set
            {
                // A local value replaces the translated label binding, so after this the text no
                // longer follows language changes. m_oBinding still holds the old binding.
                m_oTextLabel.Content = value;
                OnPropertyChanged("Text");
            }
        }
        /// <summary>
        /// The context menu for Diagram-options.
        /// </summary>
        private void buildContextMenu()
        {

            m_oMenu = new ContextMenu();

            MenuItem oMenuItemOptions = new MenuItem();

            oMenuItemOptions.Click += new RoutedEventHandler(DiagramOptionsItem_clicked);

            // The header binds through the translator, so the menu text follows the language.
            oMenuItemOptions.SetBinding(MenuItem.HeaderProperty, LanguageHelper.GetTranslatorBinding("DiagramsExplorerParameterItemContextMenueOptions"));


            m_oMenu.Items.Add(oMenuItemOptions);

            this.ContextMenu = m_oMenu;

        }
        /// <summary>
        /// This event is called, if you klick rightt on and the then select "options".
        /// It opens the DiagramOptions dialog.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">RouteEvent</param>
        private void DiagramOptionsItem_clicked(object sender, RoutedEventArgs e)
        {

            // m_oSeries exists only after the first check, so until then this menu entry does
            // nothing.
            if (m_oSeries != null)
            {
                // The dialog needs the line brush to be a SolidColorBrush; any other brush makes
                // this cast throw.
                DiagramColorDialog dgDiagramOptions = new DiagramColorDialog(((SolidColorBrush)m_oSeries.LineStroke).Color, m_oSeries.LineStrokeThickness);
                dgDiagramOptions.Owner = GetParentWindow(this);

                // ShowDialog gives false when the dialog closes without acceptance, so only
                // accepted choices reach the series.
                if ((dgDiagramOptions.ShowDialog()).Value == true)
                {
                    // A new brush is assigned rather than the old one being changed, so a brush
                    // saved in m_oBrush by an earlier uncheck keeps its colour.
                    m_oSeries.LineStroke = new SolidColorBrush(dgDiagramOptions.SelectedColor);
                    m_oSeries.LineStrokeThickness = dgDiagramOptions.oStrokeThickness;
                }             
            }
        }
        /// <summary>
        /// When the dialog called, you need the parent. this is the main_window.
        /// </summary>
        /// <param name="oChild">the child</param>
        /// <returns></returns>
        public static Window GetParentWindow(DependencyObject oChild)
        {

            // Walks up the visual tree one level per call. Returns null when no Window is above
            // the item; the dialog then opens without an owner.
            DependencyObject oParent = VisualTreeHelper.GetParent(oChild);
            if (oParent == null)
                return null;

            Window window = oParent as Window;
            if (window != null)
                return window;

            return GetParentWindow(oParent);
        }
        /// <summary>
        /// Multilanguage binding for label.
        /// </summary>
        /// <param name="oBinding"></param>
        public void SetLabelBinding(BindingBase oBinding)
        {
            // m_oBinding keeps the binding last set here. SetLabelContentBinding and the Text
            // setter do not update it.
            m_oTextLabel.SetBinding(ContentControl.ContentProperty, oBinding);
            m_oBinding = oBinding;
        }
        /// <summary>
        /// Property for Label.
        /// </summary>
        public Binding SetLabelContentBinding
        {
            set
            {
                m_oTextLabel.SetBinding(ContentControl.ContentProperty, value);
            }
        }
        /// <summary>
        /// Property for ReferenceID
        /// </summary>
        public string SetToolTip
        {
            set
            {
                // A plain string replaces any translated tooltip and does not follow language
                // changes.
                ToolTip = value;
            }
        }
        /// <summary>
        /// Property for TooltipBinding.
        /// </summary>
        public string SetToolTipBinding
        {
            set
            {
                Label oContentTooltip = new Label();
                // The value is a resource key, not text. The tooltip Label binds it through the
                // translator, so it follows the current language.
                oContentTooltip.SetBinding(Label.ContentProperty, LanguageHelper.GetTranslatorBinding(value));
                ToolTip = oContentTooltip;
            }
        }
        /// <summary>
        /// Property for content.
        /// </summary>
        public Object Content
        {
            get
            {
                return m_oContent;
            }
            set
            {
                m_oContent = value;
            }
        }
        /// <summary>
        /// Create GetDiagramNr.
        /// </summary>
        /// <returns>Number.</returns>
        private int GetDiagramNr()
        {
            if (Parent != null)
            {
                // Parent is the logical parent and must be a DiagramUnitSelectTreeItem whose
                // parent is a DiagramsTreeViewItem, else a cast throws. With no parent or no
                // grandparent the number is 0.
                DiagramsTreeViewItem oDiagramsTreeViewItem = (DiagramsTreeViewItem)((DiagramUnitSelectTreeItem)Parent).Parent;
                if (oDiagramsTreeViewItem != null)
                    return oDiagramsTreeViewItem.GetDiagramNr();
            }
            return 0;
        }
        /// <summary>
        /// On Selected. To are needed, because the TViewItem and the Label are unknown .
        /// </summary>
        /// <param name="args">RouteEvent.</param>
        protected override void OnSelected(RoutedEventArgs args)
        {
            base.OnSelected(args);
        }
        /// <summary>
        /// Not selected.
        /// </summary>
        /// <param name="args">Routedeven.</param>
        protected override void OnUnselected(RoutedEventArgs args)
        {
            base.OnUnselected(args);
        }
        /// <summary>
        /// on ProperChanged for NotifyPropertyChanged.
        /// </summary>
        /// <param name="strInfo">String.</param>
        private void OnPropertyChanged(string strInfo)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(strInfo));
        }

        /// <summary>
        /// Convert a ulong into a double.
        /// </summary>
        /// <param name="ulValue">the ulong value.</param>
        /// <param name="oParamSetEntry">the param for parameter infos.</param>
        /// <returns>double type.</returns>
        public double convertValueToDouble(ulong ulValue, ParamSetEntry oParamSetEntry)
        {
            Param oParam = App.MyModelAccess.GetParam(((SubDevice)m_oImageTreeViewItemSD.Content).strLocation, m_oActualValues.listLink[m_nParamNr]);
            // The raw value is read at m_nParamNr, the same index as the link in listLink. The
            // float cast drops to single precision before widening to double, so a value of 0.1
            // comes back as about 0.10000000149.
            double dY = (float)oParam.GetValueFromValue(oParamSetEntry.aulValue[m_nParamNr]);

            return dY;
        }
        /// <summary>
        /// Helperfunction.
        /// </summary>
        /// <param name="oLink">Link object.</param>
        /// <returns>True or false.</returns>
        private bool FindLink(Link oLink)
        {
            if (oLink.uc1GroupSubDeviceID == m_oLink.uc1GroupSubDeviceID)
            {
                if (oLink.uc2SubDeviceInstance == m_oLink.uc2SubDeviceInstance)
                {
                    if (oLink.uc3GroupParamAssemblyID == m_oLink.uc3GroupParamAssemblyID)
                    {
                        if (oLink.uc4ParamAssemblyInstance == m_oLink.uc4ParamAssemblyInstance)
                        {
                            if (oLink.uc5ParamID == m_oLink.uc5ParamID)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

    }
}
