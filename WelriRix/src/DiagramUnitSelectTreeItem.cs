/*
 * Builds a tree-view row for choosing the measurement unit of one Y axis of a diagram. The header
 * is a horizontal panel holding a ComboBox and a Label. The ComboBox starts with a translated
 * "none" entry, followed in a fixed order by one DiagramComboBoxItem for each PropertyUnit that at
 * least one actual-value link of the subdevice carries; DHD and dh share a single entry. The
 * four-argument constructor also preselects the entry matching the unit of the first series
 * already on that chart axis, and falls back to "none" otherwise. Label text and tooltip can be
 * set directly or through translator bindings, and Text changes raise PropertyChanged.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using GartarioWCFLibrary.Model;
using WelriRix.Language;

namespace WelriRix
{
    /// <summary>
    /// Implements INotifyPropertyChanged so that bindings on Text are refreshed whenever the Text
    /// setter runs.
    /// </summary>
    class DiagramUnitSelectTreeItem : TreeViewItem, INotifyPropertyChanged
    {
        private Label m_oTextLabel;
        private ComboBox m_oComboBox;
        /// <summary>
        /// Its Content is cast to SubDevice in hasUnitElements, which reads the actual-value links
        /// and location from it, so this item must hold a SubDevice or the cast fails.
        /// </summary>
        private ImageTreeViewItem m_oImageTreeViewItemSD;
        private DiagramMultiBindings m_oBindingHelper;

        public event PropertyChangedEventHandler PropertyChanged;

        private Diagram m_oDiagram;
        /// <summary>
        /// Y-axis index within the chart; DiagramsTreeViewItem creates one item with 0 and one with
        /// 1.
        /// </summary>
        private int m_nAxisNr;
        /// <summary>
        /// Index into oSubdeviceDiagram.oCharts; only the four-argument constructor assigns it, so
        /// the three-argument one leaves it at 0.
        /// </summary>
        private int m_nChartNr;
        
        /// <summary>
        /// Three-argument form: fills the list of available units, selects only the none entry, and
        /// uses the DiagramComboBoxItem overloads that take no chart number.
        /// </summary>
        public DiagramUnitSelectTreeItem(ImageTreeViewItem oImageTreeViewItemSD, int nAxisNr, Diagram oDiagram)
        {
            m_oBindingHelper = new DiagramMultiBindings();
            m_oDiagram = oDiagram;
            m_nAxisNr = nAxisNr;
            m_oImageTreeViewItemSD = oImageTreeViewItemSD;

            StackPanel oStackPanel = new StackPanel();
            oStackPanel.Orientation = Orientation.Horizontal;

            // Must be created before the first hasUnitElements call, because that method reads the
            // ComboBox's SelectedItem.
            m_oComboBox = new ComboBox();
            m_oComboBox.VerticalAlignment = VerticalAlignment.Center;

            // Index 0 always holds this placeholder, whose text comes from the translator key;
            // callers such as DiagramsTreeViewItem return to it by setting SelectedIndex to 0.
            var oComboboxItemNone = new ComboBoxItem();
            oComboboxItemNone.SetBinding(ComboBoxItem.ContentProperty, LanguageHelper.GetTranslatorBinding("DiagramsUnitComboBoxItemNone"));
            m_oComboBox.Items.Add(oComboboxItemNone);

            // Each check rescans the subdevice's links, costing up to one GetParam call per link
            // for every candidate unit.
            if (hasUnitElements(PropertyUnit.Hall))
                m_oComboBox.Items.Add(new DiagramComboBoxItem(PropertyUnit.Hall, this, m_oImageTreeViewItemSD, m_nAxisNr, m_oDiagram));
            
            if (hasUnitElements(PropertyUnit.Wasser))
                m_oComboBox.Items.Add(new DiagramComboBoxItem(PropertyUnit.Wasser, this, m_oImageTreeViewItemSD, m_nAxisNr, m_oDiagram));

            if (hasUnitElements(PropertyUnit.Temperatur))
                m_oComboBox.Items.Add(new DiagramComboBoxItem(PropertyUnit.Temperatur, this, m_oImageTreeViewItemSD, m_nAxisNr, m_oDiagram));
            
            if (hasUnitElements(PropertyUnit.Druck))
                m_oComboBox.Items.Add(new DiagramComboBoxItem(PropertyUnit.Druck, this, m_oImageTreeViewItemSD, m_nAxisNr, m_oDiagram));
            
            if (hasUnitElements(PropertyUnit.Sauerstoff))
                m_oComboBox.Items.Add(new DiagramComboBoxItem(PropertyUnit.Sauerstoff, this, m_oImageTreeViewItemSD, m_nAxisNr, m_oDiagram));
            
            if (hasUnitElements(PropertyUnit.Durchfluss))
                m_oComboBox.Items.Add(new DiagramComboBoxItem(PropertyUnit.Durchfluss, this, m_oImageTreeViewItemSD, m_nAxisNr, m_oDiagram));
            
            if (hasUnitElements(PropertyUnit.Leitwert))
                m_oComboBox.Items.Add(new DiagramComboBoxItem(PropertyUnit.Leitwert, this, m_oImageTreeViewItemSD, m_nAxisNr, m_oDiagram));
            
            if (hasUnitElements(PropertyUnit.Kapazitaet))
                m_oComboBox.Items.Add(new DiagramComboBoxItem(PropertyUnit.Kapazitaet, this, m_oImageTreeViewItemSD, m_nAxisNr, m_oDiagram));

            if (hasUnitElements(PropertyUnit.Niveau))
                m_oComboBox.Items.Add(new DiagramComboBoxItem(PropertyUnit.Niveau, this, m_oImageTreeViewItemSD, m_nAxisNr, m_oDiagram));

            if (hasUnitElements(PropertyUnit.Ph))
                m_oComboBox.Items.Add(new DiagramComboBoxItem(PropertyUnit.Ph, this, m_oImageTreeViewItemSD, m_nAxisNr, m_oDiagram));

            if (hasUnitElements(PropertyUnit.PhM))
                m_oComboBox.Items.Add(new DiagramComboBoxItem(PropertyUnit.PhM, this, m_oImageTreeViewItemSD, m_nAxisNr, m_oDiagram));

            if (hasUnitElements(PropertyUnit.PhA))
                m_oComboBox.Items.Add(new DiagramComboBoxItem(PropertyUnit.PhA, this, m_oImageTreeViewItemSD, m_nAxisNr, m_oDiagram));

            if (hasUnitElements(PropertyUnit.Alkalinitaet))
                m_oComboBox.Items.Add(new DiagramComboBoxItem(PropertyUnit.Alkalinitaet, this, m_oImageTreeViewItemSD, m_nAxisNr, m_oDiagram));

            if (hasUnitElements(PropertyUnit.Hydrostatisch))
                m_oComboBox.Items.Add(new DiagramComboBoxItem(PropertyUnit.Hydrostatisch, this, m_oImageTreeViewItemSD, m_nAxisNr, m_oDiagram));

            // DHD and dh are offered as one entry, built with the two-unit overload, and it
            // appears if either unit occurs.
            if (hasUnitElements(PropertyUnit.DHD) || hasUnitElements(PropertyUnit.dh))
                m_oComboBox.Items.Add(new DiagramComboBoxItem(PropertyUnit.DHD, PropertyUnit.dh, this, m_oImageTreeViewItemSD, m_nAxisNr, m_oDiagram));

            if (hasUnitElements(PropertyUnit.Ansaugdruck))
                m_oComboBox.Items.Add(new DiagramComboBoxItem(PropertyUnit.Ansaugdruck, this, m_oImageTreeViewItemSD, m_nAxisNr, m_oDiagram));

            if (hasUnitElements(PropertyUnit.Spannung))
                m_oComboBox.Items.Add(new DiagramComboBoxItem(PropertyUnit.Spannung, this, m_oImageTreeViewItemSD, m_nAxisNr, m_oDiagram));

            if (hasUnitElements(PropertyUnit.Kohlendioxid))
                m_oComboBox.Items.Add(new DiagramComboBoxItem(PropertyUnit.Kohlendioxid, this, m_oImageTreeViewItemSD, m_nAxisNr, m_oDiagram));

            if (hasUnitElements(PropertyUnit.Hauptmodus))
                m_oComboBox.Items.Add(new DiagramComboBoxItem(PropertyUnit.Hauptmodus, this, m_oImageTreeViewItemSD, m_nAxisNr, m_oDiagram));

            if (hasUnitElements(PropertyUnit.Submodus))
                m_oComboBox.Items.Add(new DiagramComboBoxItem(PropertyUnit.Submodus, this, m_oImageTreeViewItemSD, m_nAxisNr, m_oDiagram));

            if (hasUnitElements(PropertyUnit.Frequenz))
                m_oComboBox.Items.Add(new DiagramComboBoxItem(PropertyUnit.Frequenz, this, m_oImageTreeViewItemSD, m_nAxisNr, m_oDiagram));

            // The selection is set before the handler is attached, so this initial choice does not
            // raise ComboboxSelectionChanged.
            m_oComboBox.SelectedIndex = 0;
            m_oComboBox.SelectionChanged += ComboboxSelectionChanged;
            oStackPanel.Children.Add(m_oComboBox);

            m_oTextLabel = new Label();
            m_oTextLabel.VerticalAlignment = VerticalAlignment.Center; 
            oStackPanel.Children.Add(m_oTextLabel);

            Header = oStackPanel;
        }

        /// <summary>
        /// Four-argument form used per chart: it also reads this chart's axis to preselect the unit
        /// already in use there.
        /// </summary>
        public DiagramUnitSelectTreeItem(ImageTreeViewItem oImageTreeViewItemSD, int nAxisNr, Diagram oDiagram, int nChartNr)
        {
            m_oBindingHelper = new DiagramMultiBindings();
            m_oDiagram = oDiagram;
            m_nAxisNr = nAxisNr;
            m_nChartNr = nChartNr;
            m_oImageTreeViewItemSD = oImageTreeViewItemSD;

            StackPanel oStackPanel = new StackPanel();
            oStackPanel.Orientation = Orientation.Horizontal;

            m_oComboBox = new ComboBox();
            m_oComboBox.VerticalAlignment = VerticalAlignment.Center;

            var oComboboxItemNone = new ComboBoxItem();
            oComboboxItemNone.SetBinding(ComboBoxItem.ContentProperty, LanguageHelper.GetTranslatorBinding("DiagramsUnitComboBoxItemNone"));
            m_oComboBox.Items.Add(oComboboxItemNone);

            Param oParam = null;
            // Only the first series of this axis decides the preselection, and only if it has a
            // link; with no series or a null link, oParam stays null and no unit entry gets
            // selected.
            if (oDiagram.oSubdeviceDiagram.oCharts[nChartNr].oYAxis[m_nAxisNr].oSeries.Count > 0 && oDiagram.oSubdeviceDiagram.oCharts[nChartNr].oYAxis[m_nAxisNr].oSeries[0].oLink != null)
            {
                Link oLink = oDiagram.oSubdeviceDiagram.oCharts[nChartNr].oYAxis[m_nAxisNr].oSeries[0].oLink;
                // Resolves the parameter through the diagram's own subdevice item, walking group
                // assembly, then assembly, then parameter with the same link.
                oParam = ((SubDevice)m_oDiagram.oImageTreeViewItemSD.Content).GetGroupParamAssembly(oLink).GetParamAssembly(oLink).GetParam(oLink);    
            }

            bool bSelectedItem = false;

            if(m_nAxisNr == 0)
                bSelectedItem = false;

            // Each call adds the unit's entry when present and returns true only if it also
            // selected that entry; OR-ing keeps the flag set once any entry matched. Example: a
            // first series with unit Druck selects that entry, and the later calls, which return
            // false, leave the flag true.
            bSelectedItem |= AddElementIfExist(oParam, PropertyUnit.Hall);
            bSelectedItem |= AddElementIfExist(oParam, PropertyUnit.Wasser);
            bSelectedItem |= AddElementIfExist(oParam, PropertyUnit.Temperatur);
            bSelectedItem |= AddElementIfExist(oParam, PropertyUnit.Druck);
            bSelectedItem |= AddElementIfExist(oParam, PropertyUnit.Sauerstoff);
            bSelectedItem |= AddElementIfExist(oParam, PropertyUnit.Durchfluss);
            bSelectedItem |= AddElementIfExist(oParam, PropertyUnit.Leitwert);
            bSelectedItem |= AddElementIfExist(oParam, PropertyUnit.Kapazitaet);
            bSelectedItem |= AddElementIfExist(oParam, PropertyUnit.Niveau);
            bSelectedItem |= AddElementIfExist(oParam, PropertyUnit.Ph);
            bSelectedItem |= AddElementIfExist(oParam, PropertyUnit.PhM);
            bSelectedItem |= AddElementIfExist(oParam, PropertyUnit.PhA);
            bSelectedItem |= AddElementIfExist(oParam, PropertyUnit.Alkalinitaet);
            bSelectedItem |= AddElementIfExist(oParam, PropertyUnit.Hydrostatisch);

            // Handled inline because the shared DHD/dh entry must match the parameter on either
            // unit, which AddElementIfExist cannot express; its position matches the order used by
            // the three-argument constructor.
            if (hasUnitElements(PropertyUnit.DHD) || hasUnitElements(PropertyUnit.dh))
            {
                var oComboBoxItem = new DiagramComboBoxItem(PropertyUnit.DHD, PropertyUnit.dh, this, m_oImageTreeViewItemSD, m_nAxisNr, m_oDiagram, m_nChartNr, this);
                m_oComboBox.Items.Add(oComboBoxItem);

                if (oParam != null && (oParam.oProperty.oUnit == PropertyUnit.DHD || oParam.oProperty.oUnit == PropertyUnit.dh))
                {
                    m_oComboBox.SelectedItem = oComboBoxItem;
                    bSelectedItem = true;
                }
            }

            bSelectedItem |= AddElementIfExist(oParam, PropertyUnit.Ansaugdruck);
            bSelectedItem |= AddElementIfExist(oParam, PropertyUnit.Spannung);
            bSelectedItem |= AddElementIfExist(oParam, PropertyUnit.Kohlendioxid);
            bSelectedItem |= AddElementIfExist(oParam, PropertyUnit.Hauptmodus);
            bSelectedItem |= AddElementIfExist(oParam, PropertyUnit.Submodus);
            bSelectedItem |= AddElementIfExist(oParam, PropertyUnit.Frequenz);

            // With no matching entry, the none placeholder at index 0 is shown.
            if (!bSelectedItem)
                m_oComboBox.SelectedIndex = 0;

            // Attached after the preselection, so choosing the initial entry does not reach the
            // handler.
            m_oComboBox.SelectionChanged += ComboboxSelectionChanged;
            oStackPanel.Children.Add(m_oComboBox);

            m_oTextLabel = new Label();
            m_oTextLabel.VerticalAlignment = VerticalAlignment.Center;
            oStackPanel.Children.Add(m_oTextLabel);
             
            Header = oStackPanel;
        }

        /// <summary>
        /// Appends the entry for one unit if the subdevice has it, and selects it when oParam
        /// carries that unit; a null oParam only adds the entry. Returns whether it selected.
        /// </summary>
        private bool AddElementIfExist(Param oParam, PropertyUnit oPropertyUnit)
        {
            bool bSelectedItem = false;

            if (hasUnitElements(oPropertyUnit))
            {
                var oComboBoxItem = new DiagramComboBoxItem(oPropertyUnit, this, m_oImageTreeViewItemSD, m_nAxisNr, m_oDiagram, m_nChartNr, this);
                m_oComboBox.Items.Add(oComboBoxItem);

                if (oParam != null && oParam.oProperty.oUnit == oPropertyUnit)
                {
                    m_oComboBox.SelectedItem = oComboBoxItem;
                    bSelectedItem = true;
                }
            }

            return bSelectedItem;
        }

        /// <summary>
        /// Exposed so the parent item can reset the selection, as DiagramsTreeViewItem does when
        /// its checkbox is cleared.
        /// </summary>
        public ComboBox oComboBox
        {
            get => m_oComboBox;
        }

        private void ComboboxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Returns true at the first actual-value link whose parameter, looked up by the
        /// subdevice's location, has the given unit; an empty link list gives false.
        /// </summary>
        private bool hasUnitElements(PropertyUnit oPropertyUnit)
        {
            var oListLink = ((SubDevice)m_oImageTreeViewItemSD.Content).oActualValues.listLink;

            var oItem = (DiagramComboBoxItem)m_oComboBox.SelectedItem;

            foreach (var oLink in oListLink)
            {
                var oParam = App.MyModelAccess.GetParam(((SubDevice)m_oImageTreeViewItemSD.Content).strLocation, oLink);

                if (oParam.oProperty.oUnit == oPropertyUnit)
                {
                    return true;
                }
            }

            return false;
        }

        public string Text
        {
            // Reads the label content directly, so Text or a binding must have filled the label
            // first; null content makes ToString throw.
            get => m_oTextLabel.Content.ToString();
            set
            {
                m_oTextLabel.Content = value;
                OnPropertyChanged("Text");
            }
        }

        /// <summary>
        /// Write-only: the value is a translator key, and the label then follows the bound
        /// translation; a later Text assignment replaces this binding with a local value.
        /// </summary>
        public string SetLanguageTextBinding
        {
            set => m_oTextLabel.SetBinding(Label.ContentProperty, LanguageHelper.GetTranslatorBinding(value.ToString()));
        }

        public System.Windows.Data.Binding SetLabelContentBinding
        {
            set => m_oTextLabel.SetBinding(Label.ContentProperty, value);
        }

        public string SetToolTip
        {
            set => this.ToolTip = value;
        }

        /// <summary>
        /// The tooltip is a Label so that it can carry a translator binding for the given key;
        /// plain strings go through SetToolTip instead.
        /// </summary>
        public string SetToolTipBinding
        {
            set
            {
                var label = new Label();
                label.SetBinding(Label.ContentProperty, LanguageHelper.GetTranslatorBinding(value.ToString()));
                this.ToolTip = label;
            }
        }

        protected override void OnSelected(RoutedEventArgs args)
        {
            base.OnSelected(args);
        }

        protected override void OnUnselected(RoutedEventArgs args)
        {
            base.OnUnselected(args);
        }

        /// <summary>
        /// Copies the handler to a local first, so a subscriber removed between the null check and
        /// the call cannot cause a null invocation; only the Text setter raises it.
        /// </summary>
        private void OnPropertyChanged(string strInfo)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(strInfo));
        }
    }
}
