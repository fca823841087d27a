/*
 * Builds the tree node for one chart of a diagram: a checkbox and a label in the header, with two
 * DiagramUnitSelectTreeItem children for Y axes 0 and 1 of the same chart. Checking the box shows
 * the chart through the Diagram. Unchecking first resets both axis selectors to their none entry
 * and then hides the chart.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using WelriRix.Language;

namespace WelriRix
{
    class DiagramsTreeViewItem : TreeViewItem, INotifyPropertyChanged
    {
        public Label m_oTextLabel;
        public CheckBox m_oCheckBox;
        private int m_nDiagramNr;
        private Diagram m_oDiagram;

        ImageTreeViewItem m_oImageTreeViewItemSD;

        private DiagramUnitSelectTreeItem m_oYAxes0;
        private DiagramUnitSelectTreeItem m_oYAxes1;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// nDiagramNr serves both as the number passed to showDiagram and hideDiagram and as the
        /// chart index the children read from oSubdeviceDiagram.oCharts.
        /// </summary>
        public DiagramsTreeViewItem(ImageTreeViewItem oImageTreeViewItemSD, int nDiagramNr, Diagram oDiagram)
        {
            m_oDiagram = oDiagram;
            m_nDiagramNr = nDiagramNr;
            m_oImageTreeViewItemSD = oImageTreeViewItemSD;

            StackPanel oStackPanel = new StackPanel();
            oStackPanel.Orientation = Orientation.Horizontal;

            m_oCheckBox = new CheckBox();
            // These handlers fire only on state changes; a new CheckBox starts unchecked, so
            // neither runs during construction.
            m_oCheckBox.Checked += new RoutedEventHandler(OnChecked);
            m_oCheckBox.Unchecked += new RoutedEventHandler(OnUnChecked);
            m_oCheckBox.VerticalAlignment = VerticalAlignment.Center;
            oStackPanel.Children.Add(m_oCheckBox);

            m_oTextLabel = new Label();
            m_oTextLabel.VerticalAlignment = VerticalAlignment.Center;
            oStackPanel.Children.Add(m_oTextLabel);

            // Both children query the same subdevice and chart and differ only in axis index, so
            // each preselects the unit of its own axis's first series.
            m_oYAxes0 = new DiagramUnitSelectTreeItem(oImageTreeViewItemSD, 0, m_oDiagram, nDiagramNr);
            m_oYAxes1 = new DiagramUnitSelectTreeItem(oImageTreeViewItemSD, 1, m_oDiagram, nDiagramNr);

            this.Items.Add(m_oYAxes0);
            this.Items.Add(m_oYAxes1);
            
            Header = oStackPanel;
        }

        public string Text
        {
            // Calls ToString on the label content, so Text or a binding must have set it first.
            get => m_oTextLabel.Content.ToString();
            set
            {
                m_oTextLabel.Content = value;
                OnPropertyChanged("Text");
            }
        }

        public string SetLanguageTextBinding
        {
            set => m_oTextLabel.SetBinding(Label.ContentProperty, LanguageHelper.GetTranslatorBinding(value.ToString()));
        }

        public System.Windows.Data.Binding SetLabelContentBinding
        {
            set => m_oTextLabel.SetBinding(Label.ContentProperty, value);
        }

        public int GetDiagramNr() => m_nDiagramNr;

        public string SetToolTip
        {
            set => this.ToolTip = value;
        }

        public string SetToolTipBinding
        {
            set
            {
                var label = new Label();
                label.SetBinding(Label.ContentProperty, LanguageHelper.GetTranslatorBinding(value.ToString()));
                this.ToolTip = label;
            }
        }

        private void OnChecked(object Sender, RoutedEventArgs args)
        {
            m_oDiagram.showDiagram(m_nDiagramNr);
        }

        private void OnUnChecked(object Sender, RoutedEventArgs args)
        {
            // Index 0 is the none placeholder in each child's ComboBox, so both axes lose their
            // unit choice before the chart is hidden.
            m_oYAxes0.oComboBox.SelectedIndex = 0;
            m_oYAxes1.oComboBox.SelectedIndex = 0;
            m_oDiagram.hideDiagram(m_nDiagramNr);
        }

        /// <summary>
        /// Copies the handler before invoking it; only the Text setter raises it.
        /// </summary>
        private void OnPropertyChanged(string strInfo)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(strInfo));
        }
    }
}
