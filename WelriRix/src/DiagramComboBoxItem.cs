using System.Collections.Generic;
using System.Windows.Controls;
using GartarioWCFLibrary.Model;
using WelriRix.Language;

namespace WelriRix
{
    /// <summary>
    /// Unit entry of the combo box of a DiagramUnitSelectTreeItem. While it is the selected entry, the
    /// select tree item holds one DiagramSeriesTreeItem (check box) for each actual value of the sub
    /// device with this unit; checking one plots it on the axis of the select tree item.
    /// </summary>
    class DiagramComboBoxItem : ComboBoxItem
    {
        private List<PropertyUnit> m_listUnit;
        private DiagramUnitSelectTreeItem m_oSelectTreeItem;
        private ImageTreeViewItem m_oImageTreeViewItemSD;
        private int m_nAxisNr;
        private Diagram m_oDiagram;
        private int m_nChartNr;
        private DiagramUnitSelectTreeItem m_oParent;

        /// <summary>
        /// Entry for one unit; its series items are built without a chart number (new chart).
        /// </summary>
        public DiagramComboBoxItem(PropertyUnit oPropertyUnit, DiagramUnitSelectTreeItem oSelectTreeItem, ImageTreeViewItem oImageTreeViewItemSD, int nAxisNr, Diagram oDiagram)
            : this(new List<PropertyUnit> { oPropertyUnit }, oSelectTreeItem, oImageTreeViewItemSD, nAxisNr, oDiagram, -1, null)
        {
        }

        /// <summary>
        /// One entry for two units (named after the first); its series items are built without a chart number.
        /// </summary>
        public DiagramComboBoxItem(PropertyUnit oPropertyUnit1, PropertyUnit oPropertyUnit2, DiagramUnitSelectTreeItem oSelectTreeItem, ImageTreeViewItem oImageTreeViewItemSD, int nAxisNr, Diagram oDiagram)
            : this(new List<PropertyUnit> { oPropertyUnit1, oPropertyUnit2 }, oSelectTreeItem, oImageTreeViewItemSD, nAxisNr, oDiagram, -1, null)
        {
        }

        /// <summary>
        /// Entry for one unit of axis nAxisNr of chart nChartNr; its series items have oParent as parent.
        /// </summary>
        public DiagramComboBoxItem(PropertyUnit oPropertyUnit, DiagramUnitSelectTreeItem oSelectTreeItem, ImageTreeViewItem oImageTreeViewItemSD, int nAxisNr, Diagram oDiagram, int nChartNr, DiagramUnitSelectTreeItem oParent)
            : this(new List<PropertyUnit> { oPropertyUnit }, oSelectTreeItem, oImageTreeViewItemSD, nAxisNr, oDiagram, nChartNr, oParent)
        {
        }

        /// <summary>
        /// One entry for two units (named after the first) on axis nAxisNr of chart nChartNr; its series items have oParent as parent.
        /// </summary>
        public DiagramComboBoxItem(PropertyUnit oPropertyUnit1, PropertyUnit oPropertyUnit2, DiagramUnitSelectTreeItem oSelectTreeItem, ImageTreeViewItem oImageTreeViewItemSD, int nAxisNr, Diagram oDiagram, int nChartNr, DiagramUnitSelectTreeItem oParent)
            : this(new List<PropertyUnit> { oPropertyUnit1, oPropertyUnit2 }, oSelectTreeItem, oImageTreeViewItemSD, nAxisNr, oDiagram, nChartNr, oParent)
        {
        }

        /// <summary>
        /// nChartNr -1 (and oParent null) builds the series items with the constructor for a new chart.
        /// </summary>
        private DiagramComboBoxItem(List<PropertyUnit> listUnit, DiagramUnitSelectTreeItem oSelectTreeItem, ImageTreeViewItem oImageTreeViewItemSD, int nAxisNr, Diagram oDiagram, int nChartNr, DiagramUnitSelectTreeItem oParent)
        {
            m_listUnit = listUnit;
            m_oSelectTreeItem = oSelectTreeItem;
            m_oImageTreeViewItemSD = oImageTreeViewItemSD;
            m_nAxisNr = nAxisNr;
            m_oDiagram = oDiagram;
            m_nChartNr = nChartNr;
            m_oParent = oParent;

            // Same key as the title of a plotted series (Diagram.AddSeries)
            SetBinding(ContentProperty, LanguageHelper.GetTranslatorBinding("UnitName_" + (int)listUnit[0]));

            // The combo box exists before its entries are added; its selection decides which entry
            // shows its series, also for the preselection made while the select tree item is built.
            m_oSelectTreeItem.oComboBox.SelectionChanged += ComboBox_SelectionChanged;
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Contains(this))
            {
                RemoveSeriesItems();
            }
            if (e.AddedItems.Contains(this))
            {
                AddSeriesItems();
            }
        }

        /// <summary>
        /// Adds a series item for each actual value of the sub device whose unit is one of this entry.
        /// </summary>
        private void AddSeriesItems()
        {
            SubDevice oSubDevice = (SubDevice)m_oImageTreeViewItemSD.Content;
            int nPosition = 0;

            foreach (Link oLink in oSubDevice.oActualValues.listLink)
            {
                Param oParam = App.MyModelAccess.GetParam(oSubDevice.strLocation, oLink);
                if (oParam == null || !m_listUnit.Contains(oParam.oProperty.oUnit))
                    continue;

                DiagramSeriesTreeItem oSeriesTreeItem;
                if (m_oParent == null)
                    oSeriesTreeItem = new DiagramSeriesTreeItem(nPosition, oParam, m_oImageTreeViewItemSD, oLink, m_nAxisNr, m_oDiagram);
                else
                    oSeriesTreeItem = new DiagramSeriesTreeItem(nPosition, oParam, m_oImageTreeViewItemSD, oLink, m_nAxisNr, m_nChartNr, m_oDiagram, m_oParent);
                m_oSelectTreeItem.Items.Add(oSeriesTreeItem);
                nPosition++;
            }
            m_oSelectTreeItem.IsExpanded = true;
        }

        /// <summary>
        /// Unchecks the series items (which takes their series out of the chart) and removes them.
        /// </summary>
        private void RemoveSeriesItems()
        {
            foreach (object oItem in m_oSelectTreeItem.Items)
            {
                DiagramSeriesTreeItem oSeriesTreeItem = oItem as DiagramSeriesTreeItem;
                if (oSeriesTreeItem != null)
                    oSeriesTreeItem.CheckState(false);
            }
            m_oSelectTreeItem.Items.Clear();
        }
    }
}
