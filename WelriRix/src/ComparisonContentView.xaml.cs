/*
 * Renders a flat, merged list of elements compared between two devices as rows of a WPF grid. The
 * constructor stores the list, both devices and the parent view, wires the clean-up delegate and
 * event, builds the grid once, and then enables printing in the main window. Each entry is
 * classified by the runtime type name of whichever side is present. Heading kinds become
 * full-width translated labels, a parameter assembly adds a title row plus a column header row,
 * and a parameter gets symbol and name cells plus one editor per device in columns 2 and 3.
 * Calling InitCleanUp raises CleanUp, whose own handler then detaches itself and clears the
 * delegate; an empty list shows a single "data equal" row instead.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System;
using GartarioWCFLibrary.Model;
using System.Windows.Media;
using WelriRix.Language;

namespace WelriRix
{
    public partial class ComparisonContentView : System.Windows.Controls.ContentControl
    {
        /// <summary>
        /// Owning comparison view, taken from the constructor's last argument and assigned once.
        /// </summary>
        private ComparisonView ParentComparisonView = null;

        /// <summary>
        /// Signature of the clean-up trigger: no arguments and no result.
        /// </summary>
        public delegate void initCleanUp();
        /// <summary>
        /// Public trigger for clean-up; it points at FireEventCleanUp after construction and is set
        /// to null once CleanUp has been raised, so callers must null-check it before invoking.
        /// </summary>
        public initCleanUp InitCleanUp;
        /// <summary>
        /// Raised only through FireEventCleanUp; the view's own handler is attached in the
        /// constructor, and the field is also passed by reference to every editor created for a
        /// parameter row.
        /// </summary>
        public event EventHandler CleanUp;

        /// <summary>
        /// Supplies the location string for the editors in column 2; only strLocation is read from
        /// it.
        /// </summary>
        private Device m_oDevice1 = null;
        /// <summary>
        /// Supplies the location string for the editors in column 3; only strLocation is read from
        /// it.
        /// </summary>
        private Device m_oDevice2 = null;

        /// <summary>
        /// Replaced by the constructor argument; null builds nothing, while an empty list produces
        /// the "data equal" row.
        /// </summary>
        List<ComparisonView.ComparedObjectStruct> m_listMergedFlat = new List<ComparisonView.ComparedObjectStruct>();

        /// <summary>
        /// Order matters here: fields first, then the delegate, the XAML tree, the own clean-up
        /// handler and the build, and finally the menu items.
        /// </summary>
        public ComparisonContentView(Device oDevice1, Device oDevice2, List<ComparisonView.ComparedObjectStruct> listMergedFlat, ComparisonView myComparisonView)
        {
            try
            {
                m_listMergedFlat = listMergedFlat;
                ParentComparisonView = myComparisonView;
                m_oDevice1 = oDevice1;
                m_oDevice2 = oDevice2;
            }
            catch (Exception ex)
            {
                // Failures in the field assignments are only logged to the console; construction
                // still continues to the build.
                System.Console.WriteLine("WPFClient: ComparisonContentView Exception: " + ex.Message);
            }
            
            // Bound before anything else so that InitCleanUp is usable from the moment the view
            // exists.
            InitCleanUp = FireEventCleanUp;
            // Creates ComparisonContentGrid from the XAML; BuildComparisonContentView dereferences
            // it, so this call must precede the build.
            InitializeComponent();
            // Subscribed before the build, so this handler sits ahead of any handlers added to
            // CleanUp later and runs first when the event is raised.
            CleanUp += ComparisonContentView_CleanUp;
            // The grid is filled exactly once, here; nothing in this class rebuilds or clears it
            // afterwards.
            BuildComparisonContentView();

            ((WelriRixMainWindow)Application.Current.MainWindow).MenueItemPrint.IsEnabled = true;
            ((WelriRixMainWindow)Application.Current.MainWindow).MenueItemPrintPreview.IsEnabled = true;
        }

        /// <summary>
        /// One-shot handler: it removes itself and nulls InitCleanUp, so the trigger cannot fire
        /// this path twice. Removing it during the raise does not change the invocation already in
        /// progress, because delegates are immutable.
        /// </summary>
        private void ComparisonContentView_CleanUp(object sender, EventArgs e)
        {
            // Only this handler is removed; anything else subscribed to CleanUp stays attached.
            CleanUp -= ComparisonContentView_CleanUp;
            InitCleanUp = null;
        }

        /// <summary>
        /// Raises CleanUp with this view as sender, and only if at least one handler is attached.
        /// </summary>
        private void FireEventCleanUp()
        {
            if (CleanUp != null)
            {
                CleanUp(this, new EventArgs());
            }
        }

        /// <summary>
        /// Appends rows for every entry of m_listMergedFlat. Each entry yields zero, one or two
        /// rows, depending on which element kind the classification switches select.
        /// </summary>
        private void BuildComparisonContentView()
        {
            // Starts below any rows already defined in XAML. For example, with one predefined row,
            // the first added row gets index 1. From then on the counter always equals the index
            // of the next RowDefinition.
            int iCurrentRow = ComparisonContentGrid.RowDefinitions.Count;
            // Exactly one of these locals (or the parameter pair) is set per entry; the else-if
            // chain below picks the row layout from them.
            GroupSubDevice oGroupSubDevice = null;
            SubDevice oSubDevice = null;
            GroupParamAssembly oGroupParamAssembly = null;
            ParamAssembly oParamAssembly = null;
            Param oParam1 = null;
            Param oParam2 = null;

            if (m_listMergedFlat != null)
            {
                if (m_listMergedFlat.Count != 0)
                {
                    for (int i = 0; i < m_listMergedFlat.Count; i++)
                    {
                        // Reset on each iteration so that an element found in the previous entry
                        // cannot select a layout for this one.
                        oGroupSubDevice = null;
                        oSubDevice = null;
                        oGroupParamAssembly = null;
                        oParamAssembly = null;
                        oParam1 = null;
                        oParam2 = null;

                        // Both sides present: the entry is classified by element 1. For heading
                        // kinds only element 1 is used, while a Param keeps both sides so that
                        // both value columns are filled.
                        if (m_listMergedFlat[i].ComparedElement1 != null && m_listMergedFlat[i].ComparedElement2 != null)
                        {
                            // Matching is on the exact runtime type name. A derived type or any
                            // other class hits default, leaves every local null, and so produces
                            // no row.
                            switch (m_listMergedFlat[i].ComparedElement1.GetType().Name)
                            {
                                case "GroupSubDevice":
                                    oGroupSubDevice = (GroupSubDevice)m_listMergedFlat[i].ComparedElement1;
                                    break;
                                case "SubDevice":
                                    oSubDevice = (SubDevice)m_listMergedFlat[i].ComparedElement1;
                                    break;
                                case "GroupParamAssembly":
                                    oGroupParamAssembly = (GroupParamAssembly)m_listMergedFlat[i].ComparedElement1;
                                    break;
                                case "ParamAssembly":
                                    oParamAssembly = (ParamAssembly)m_listMergedFlat[i].ComparedElement1;
                                    break;
                                case "Param":
                                    oParam1 = (Param)m_listMergedFlat[i].ComparedElement1;
                                    oParam2 = (Param)m_listMergedFlat[i].ComparedElement2;
                                    break;
                                default:
                                    break;
                            }
                        }

                        // Only device 1 has this element: oParam2 stays null, so column 3 of a
                        // parameter row stays empty.
                        if (m_listMergedFlat[i].ComparedElement1 != null && m_listMergedFlat[i].ComparedElement2 == null)
                        {
                            // Same type-name classification as above, applied to element 1 alone.
                            switch (m_listMergedFlat[i].ComparedElement1.GetType().Name)
                            {
                                case "GroupSubDevice":
                                    oGroupSubDevice = (GroupSubDevice)m_listMergedFlat[i].ComparedElement1;
                                    break;
                                case "SubDevice":
                                    oSubDevice = (SubDevice)m_listMergedFlat[i].ComparedElement1;
                                    break;
                                case "GroupParamAssembly":
                                    oGroupParamAssembly = (GroupParamAssembly)m_listMergedFlat[i].ComparedElement1;
                                    break;
                                case "ParamAssembly":
                                    oParamAssembly = (ParamAssembly)m_listMergedFlat[i].ComparedElement1;
                                    break;
                                case "Param":
                                    oParam1 = (Param)m_listMergedFlat[i].ComparedElement1;
                                    break;
                                default:
                                    break;
                            }
                        }

                        // Only device 2 has this element: it is classified by element 2, and
                        // column 2 of a parameter row stays empty. An entry with both sides null
                        // sets nothing and adds no row.
                        if (m_listMergedFlat[i].ComparedElement1 == null && m_listMergedFlat[i].ComparedElement2 != null)
                        {
                            // A Param found here fills only oParam2; the symbol, name and tooltip
                            // then come from device 2's parameter.
                            switch (m_listMergedFlat[i].ComparedElement2.GetType().Name)
                            {
                                case "GroupSubDevice":
                                    oGroupSubDevice = (GroupSubDevice)m_listMergedFlat[i].ComparedElement2;
                                    break;
                                case "SubDevice":
                                    oSubDevice = (SubDevice)m_listMergedFlat[i].ComparedElement2;
                                    break;
                                case "GroupParamAssembly":
                                    oGroupParamAssembly = (GroupParamAssembly)m_listMergedFlat[i].ComparedElement2;
                                    break;
                                case "ParamAssembly":
                                    oParamAssembly = (ParamAssembly)m_listMergedFlat[i].ComparedElement2;
                                    break;
                                case "Param":
                                    oParam2 = (Param)m_listMergedFlat[i].ComparedElement2;
                                    break;
                                default:
                                    break;
                            }
                        }

                        // GROUP
                        if (oGroupSubDevice != null)
                        {
                            // Heading row: one Auto-height row holding a label that spans columns
                            // 0 to 3, with its style looked up by resource key. FindResource
                            // throws if the key is not found.
                            RowDefinition myRow = new RowDefinition();
                            myRow.Height = GridLength.Auto;
                            this.ComparisonContentGrid.RowDefinitions.Add(myRow);
                            Label myPane = new Label();
                            myPane.Style = (Style)FindResource("ComparisonContentGridGroupSubDeviceStyle");
                            this.ComparisonContentGrid.Children.Add(myPane);
                            // Row and column are attached properties, so setting them after the
                            // child is added to the grid still positions it.
                            Grid.SetRow(myPane, iCurrentRow);
                            Grid.SetColumnSpan(myPane, 4);
                            Grid.SetColumn(myPane, 0);
                            // The label content is a translation binding keyed by the element's
                            // resource name, not a fixed string.
                            myPane.SetBinding(Label.ContentProperty, LanguageHelper.GetTranslatorBinding(oGroupSubDevice.strResourceName));
                            // Advanced after each added row so that the counter stays aligned with
                            // the RowDefinitions index.
                            iCurrentRow++;
                        }

                        // SUBPANEL
                        else if (oSubDevice != null)
                        {
                            // Same single-row heading layout as the group row, with a different
                            // style key.
                            RowDefinition myRow = new RowDefinition();
                            myRow.Height = GridLength.Auto;
                            this.ComparisonContentGrid.RowDefinitions.Add(myRow);
                            Label myPane = new Label();
                            myPane.Style = (Style)FindResource("ComparisonContentGridSubDeviceStyle");
                            this.ComparisonContentGrid.Children.Add(myPane);
                            Grid.SetRow(myPane, iCurrentRow);
                            Grid.SetColumnSpan(myPane, 4);
                            Grid.SetColumn(myPane, 0);
                            myPane.SetBinding(Label.ContentProperty, LanguageHelper.GetTranslatorBinding(oSubDevice.strResourceName));
                            iCurrentRow++;
                        }

                        // GROUPPARAMASSEMBLY
                        else if (oGroupParamAssembly != null)
                        {
                            // Same single-row heading layout, using the group parameter assembly
                            // style.
                            RowDefinition myRow = new RowDefinition();
                            myRow.Height = GridLength.Auto;
                            this.ComparisonContentGrid.RowDefinitions.Add(myRow);
                            Label myPane = new Label();
                            myPane.Style = (Style)FindResource("ComparisonContentGridGroupParamAssemblyStyle");
                            this.ComparisonContentGrid.Children.Add(myPane);
                            Grid.SetRow(myPane, iCurrentRow);
                            Grid.SetColumnSpan(myPane, 4);
                            Grid.SetColumn(myPane, 0);

                            if (oGroupParamAssembly != null)
                                myPane.SetBinding(Label.ContentProperty, LanguageHelper.GetTranslatorBinding(oGroupParamAssembly.strResourceName));
                            iCurrentRow++;
                        }

                        //  PARAMASSEMBLY
                        else if (oParamAssembly != null)
                        {
                            // A parameter assembly takes two rows: its translated title, then a
                            // header row naming the four columns used by the parameter rows that
                            // follow.
                            RowDefinition PARAMASSEMBLYROW = null;

                            PARAMASSEMBLYROW = new RowDefinition();
                            PARAMASSEMBLYROW.Height = GridLength.Auto;
                            this.ComparisonContentGrid.RowDefinitions.Add(PARAMASSEMBLYROW);
                            Label PARAMASSEMBLYLABEL = new Label();
                            PARAMASSEMBLYLABEL.Style = (Style)FindResource("ComparisonContentGridParamAssemblyStyle");
                            this.ComparisonContentGrid.Children.Add(PARAMASSEMBLYLABEL);
                            Grid.SetRow(PARAMASSEMBLYLABEL, iCurrentRow);
                            Grid.SetColumnSpan(PARAMASSEMBLYLABEL, 5);
                            Grid.SetColumn(PARAMASSEMBLYLABEL, 0);

                            if (oParamAssembly != null)
                                PARAMASSEMBLYLABEL.SetBinding(Label.ContentProperty, LanguageHelper.GetTranslatorBinding(oParamAssembly.strResourceName));
                            iCurrentRow++;

                            // PARAMASSEMBLY HEADER: Symbol, Name, Device 1, Device 2
                            RowDefinition myRowHeader = new RowDefinition();
                            myRowHeader.Height = GridLength.Auto;
                            this.ComparisonContentGrid.RowDefinitions.Add(myRowHeader);

                            Label mySymbolHeader = new Label();
                            // Binding sits before Style here; the order has no effect on which row
                            // or column the label lands in.
                            mySymbolHeader.SetBinding(System.Windows.Controls.Label.ContentProperty, LanguageHelper.GetTranslatorBinding("ParamContentViewSymbol"));
                            mySymbolHeader.Style = (Style)this.FindResource("ComparisonContentGridHeaderStyle");
                            this.ComparisonContentGrid.Children.Add(mySymbolHeader);
                            Grid.SetRow(mySymbolHeader, iCurrentRow);
                            Grid.SetColumn(mySymbolHeader, 0);

                            Label myNameHeader = new Label();
                            myNameHeader.SetBinding(System.Windows.Controls.Label.ContentProperty, LanguageHelper.GetTranslatorBinding("ParamContentViewName"));
                            myNameHeader.Style = (Style)this.FindResource("ComparisonContentGridHeaderStyle");
                            this.ComparisonContentGrid.Children.Add(myNameHeader);
                            Grid.SetRow(myNameHeader, iCurrentRow);
                            Grid.SetColumn(myNameHeader, 1);

                            Label myDevice1Header = new Label();
                            myDevice1Header.SetBinding(System.Windows.Controls.Label.ContentProperty, LanguageHelper.GetTranslatorBinding("ComparisonContentViewSelection1"));
                            myDevice1Header.Style = (Style)this.FindResource("ComparisonContentGridHeaderStyle");
                            this.ComparisonContentGrid.Children.Add(myDevice1Header);
                            Grid.SetRow(myDevice1Header, iCurrentRow);
                            Grid.SetColumn(myDevice1Header, 2);

                            Label myDevice2Header = new Label();
                            myDevice2Header.SetBinding(System.Windows.Controls.Label.ContentProperty, LanguageHelper.GetTranslatorBinding("ComparisonContentViewSelection2"));
                            myDevice2Header.Style = (Style)this.FindResource("ComparisonContentGridHeaderStyle");
                            this.ComparisonContentGrid.Children.Add(myDevice2Header);
                            Grid.SetRow(myDevice2Header, iCurrentRow);
                            Grid.SetColumn(myDevice2Header, 3);

                            // Second increment for this entry. For example, entering at row 5 puts
                            // the title on row 5 and the header on row 6, and the next entry
                            // starts at row 7.
                            iCurrentRow++;
                        }

                        // Param with Symbol left in col 0 and Name right in col 1 and DataEntryField for Value in col 2 and 3
                        else if (oParam1 != null || oParam2 != null)
                        {
                            // Parameter row: symbol in column 0, name in column 1, and one editor
                            // per device in columns 2 and 3, all on a single Auto-height row.
                            RowDefinition PARAMROW = new RowDefinition();
                            PARAMROW.Height = GridLength.Auto;
                            this.ComparisonContentGrid.RowDefinitions.Add(PARAMROW);
                            Label ParamSymbolLabel = new Label();
                            ParamSymbolLabel.VerticalAlignment = VerticalAlignment.Stretch;
                            ParamSymbolLabel.HorizontalAlignment = HorizontalAlignment.Stretch;
                            ParamSymbolLabel.VerticalContentAlignment = VerticalAlignment.Center;
                            // The converter parses the border colour string into a Brush; the same
                            // converter instance is reused for the name label below.
                            System.Windows.Media.BrushConverter bc = new System.Windows.Media.BrushConverter();
                            ParamSymbolLabel.BorderBrush = (Brush)bc.ConvertFrom("#99999999");
                            // Thickness is given as left, top, right, bottom. The 0.5 right edge
                            // here meets the name label's 0.5 left edge, so the shared border
                            // between the two cells adds up to 1.
                            ParamSymbolLabel.BorderThickness = new Thickness(1, 1, 0.5, 1);

                            // Symbol and tooltip come from device 1's parameter when present,
                            // otherwise from device 2's. The symbol is shown as a raw string,
                            // while the tooltip is a translation binding.
                            if (oParam1 != null)
                            {
                                ParamSymbolLabel.Content = oParam1.strSymbol;
                                ParamSymbolLabel.SetBinding(Label.ToolTipProperty, LanguageHelper.GetTranslatorBinding(oParam1.strResourceToolTip));

                                // A parameter for which ShowParam returns false is still listed,
                                // but drawn in the system gray text colour.
                                if (!oParam1.ShowParam())
                                {
                                    ParamSymbolLabel.Foreground = SystemColors.GrayTextBrush;
                                }
                            }
                            else if (oParam2 != null)
                            {
                                ParamSymbolLabel.Content = oParam2.strSymbol;
                                ParamSymbolLabel.SetBinding(Label.ToolTipProperty, LanguageHelper.GetTranslatorBinding(oParam2.strResourceToolTip));

                                if (!oParam2.ShowParam())
                                {
                                    ParamSymbolLabel.Foreground = SystemColors.GrayTextBrush;
                                }
                            }

                            // Keeps the label out of the keyboard tab order.
                            ParamSymbolLabel.IsTabStop = false;

                            Label ParamNameLabel = new Label();
                            ParamNameLabel.VerticalAlignment = VerticalAlignment.Stretch;
                            ParamNameLabel.HorizontalAlignment = HorizontalAlignment.Stretch;
                            ParamNameLabel.VerticalContentAlignment = VerticalAlignment.Center;
                            ParamNameLabel.BorderBrush = (Brush)bc.ConvertFrom("#99999999");
                            // A 0.5 left and right edge on both sides, so each border this label
                            // shares with a neighbouring cell adds up to 1.
                            ParamNameLabel.BorderThickness = new Thickness(0.5, 1, 0.5, 1);
                            // The name follows the same preference as the symbol: device 1's
                            // parameter first, then device 2's, and it is grayed under the same
                            // ShowParam rule.
                            if (oParam1 != null)
                            {
                                ParamNameLabel.SetBinding(Label.ContentProperty, LanguageHelper.GetTranslatorBinding(oParam1.strResourceName));
                                ParamNameLabel.SetBinding(Label.ToolTipProperty, LanguageHelper.GetTranslatorBinding(oParam1.strResourceToolTip));

                                if (!oParam1.ShowParam())
                                {
                                    ParamNameLabel.Foreground = SystemColors.GrayTextBrush;
                                }
                            }
                            else if (oParam2 != null)
                            {
                                ParamNameLabel.SetBinding(Label.ContentProperty, LanguageHelper.GetTranslatorBinding(oParam2.strResourceName));
                                ParamNameLabel.SetBinding(Label.ToolTipProperty, LanguageHelper.GetTranslatorBinding(oParam2.strResourceToolTip));

                                if (!oParam2.ShowParam())
                                {
                                    ParamNameLabel.Foreground = SystemColors.GrayTextBrush;
                                }
                            }

                            // Kept out of the tab order, like the symbol label.
                            ParamNameLabel.IsTabStop = false;

                            // Both labels are added only after their content and style are set;
                            // row and column are then assigned through the grid's attached
                            // properties.
                            this.ComparisonContentGrid.Children.Add(ParamSymbolLabel);
                            Grid.SetRow(ParamSymbolLabel, iCurrentRow);
                            Grid.SetColumn(ParamSymbolLabel, 0);

                            this.ComparisonContentGrid.Children.Add(ParamNameLabel);
                            Grid.SetRow(ParamNameLabel, iCurrentRow);
                            Grid.SetColumn(ParamNameLabel, 1);


                            // The editor type is chosen by the unit of the parameter's property.
                            // Each editor gets the parameter, device 1's location, this view,
                            // CleanUp by reference, and true; its exposed control is placed in
                            // column 2. A null m_oDevice1 would throw here.
                            if (oParam1 != null)
                            {
                                switch (oParam1.oProperty.oUnit)
                                {
                                    case PropertyUnit.logical:
                                        // Logical units get the on/off editor; its OnOff control
                                        // is the element placed in the grid.
                                        DataEntry_OnOff oItemOnOff = new DataEntry_OnOff(oParam1, m_oDevice1.strLocation, this, ref CleanUp, true);

                                        this.ComparisonContentGrid.Children.Add(oItemOnOff.OnOff);
                                        Grid.SetRow(oItemOnOff.OnOff, iCurrentRow);
                                        Grid.SetColumn(oItemOnOff.OnOff, 2);
                                        break;

                                    case PropertyUnit.bitcombination:
                                        // Bit-combination units get the bit-field editor; its
                                        // BitField control is the element placed in the grid.
                                        DataEntry_BitField oItemBitField = new DataEntry_BitField(oParam1, m_oDevice1.strLocation, this, ref CleanUp, true);

                                        this.ComparisonContentGrid.Children.Add(oItemBitField.BitField);
                                        Grid.SetRow(oItemBitField.BitField, iCurrentRow);
                                        Grid.SetColumn(oItemBitField.BitField, 2);
                                        break;

                                    case PropertyUnit.selection:
                                        // Selection units get the combo-box editor; its Selection
                                        // control is placed in the grid.
                                        DataEntry_ComboBox oItemComboBox = new DataEntry_ComboBox(oParam1, m_oDevice1.strLocation, this, ref CleanUp, true);

                                        this.ComparisonContentGrid.Children.Add(oItemComboBox.Selection);
                                        Grid.SetRow(oItemComboBox.Selection, iCurrentRow);
                                        Grid.SetColumn(oItemComboBox.Selection, 2);
                                        break;

                                    case PropertyUnit.infoselection:
                                        // Info-selection units get their own editor, whose
                                        // InfoSelection control is placed in the grid.
                                        DataEntry_InfoSelection oItemInfoSelection = new DataEntry_InfoSelection(oParam1, m_oDevice1.strLocation, this, ref CleanUp, true);

                                        this.ComparisonContentGrid.Children.Add(oItemInfoSelection.InfoSelection);
                                        Grid.SetRow(oItemInfoSelection.InfoSelection, iCurrentRow);
                                        Grid.SetColumn(oItemInfoSelection.InfoSelection, 2);
                                        break;

                                    // All of these signal and link units share DataEntry_Link,
                                    // whose Selection control is placed in the grid.
                                    case PropertyUnit.io_link_signal:
                                    case PropertyUnit.ent_invokelist:
                                    case PropertyUnit.opc_signal_pc:
                                    case PropertyUnit.opc_link_pc:
                                    case PropertyUnit.opc_signal_tpu:
                                    case PropertyUnit.opc_link_tpu:
                                    case PropertyUnit.opc_link_metric:
                                    case PropertyUnit.opc_link_inch:
                                        DataEntry_Link oItemLink = new DataEntry_Link(oParam1, m_oDevice1.strLocation, this, ref CleanUp, true);

                                        this.ComparisonContentGrid.Children.Add(oItemLink.Selection);
                                        Grid.SetRow(oItemLink.Selection, iCurrentRow);
                                        Grid.SetColumn(oItemLink.Selection, 2);
                                        break;

                                    // The colour units fall through to default together with every
                                    // unit not matched above, so all of them get the plain value
                                    // editor.
                                    case PropertyUnit.colordef_default:
                                    case PropertyUnit.color_rgb:
                                    case PropertyUnit.color_8080:
                                    case PropertyUnit.color_tk:
                                    case PropertyUnit.color_master:
                                    case PropertyUnit.color_tc:
                                    case PropertyUnit.color_fl:
                                    case PropertyUnit.color_hg:
                                    default:
                                        DataEntry_Value oItemDefault = new DataEntry_Value(oParam1, m_oDevice1.strLocation, this, ref CleanUp, true);
                                        this.ComparisonContentGrid.Children.Add(oItemDefault.Value);
                                        Grid.SetRow(oItemDefault.Value, iCurrentRow);
                                        Grid.SetColumn(oItemDefault.Value, 2);

                                        // UpdateValueTextBox is called only after the value
                                        // control has been added to the grid and positioned.
                                        oItemDefault.Value.UpdateValueTextBox();
                                        break;
                                }
                            }

                            // Mirrors the device 1 block, using device 2's location and column 3;
                            // a null m_oDevice2 would throw when oParam2 is set.
                            if (oParam2 != null)
                            {
                                switch (oParam2.oProperty.oUnit)
                                {
                                    case PropertyUnit.logical:
                                        DataEntry_OnOff oItemOnOff = new DataEntry_OnOff(oParam2, m_oDevice2.strLocation, this, ref CleanUp, true);

                                        this.ComparisonContentGrid.Children.Add(oItemOnOff.OnOff);
                                        Grid.SetRow(oItemOnOff.OnOff, iCurrentRow);
                                        Grid.SetColumn(oItemOnOff.OnOff, 3);
                                        break;

                                    case PropertyUnit.bitcombination:
                                        DataEntry_BitField oItemBitField = new DataEntry_BitField(oParam2, m_oDevice2.strLocation, this, ref CleanUp, true);

                                        this.ComparisonContentGrid.Children.Add(oItemBitField.BitField);
                                        Grid.SetRow(oItemBitField.BitField, iCurrentRow);
                                        Grid.SetColumn(oItemBitField.BitField, 3);
                                        break;

                                    case PropertyUnit.selection:
                                        DataEntry_ComboBox oItemComboBox = new DataEntry_ComboBox(oParam2, m_oDevice2.strLocation, this, ref CleanUp, true);

                                        this.ComparisonContentGrid.Children.Add(oItemComboBox.Selection);
                                        Grid.SetRow(oItemComboBox.Selection, iCurrentRow);
                                        Grid.SetColumn(oItemComboBox.Selection, 3);
                                        break;

                                    case PropertyUnit.infoselection:
                                        DataEntry_InfoSelection oItemInfoSelection = new DataEntry_InfoSelection(oParam2, m_oDevice2.strLocation, this, ref CleanUp, true);

                                        this.ComparisonContentGrid.Children.Add(oItemInfoSelection.InfoSelection);
                                        Grid.SetRow(oItemInfoSelection.InfoSelection, iCurrentRow);
                                        Grid.SetColumn(oItemInfoSelection.InfoSelection, 3);
                                        break;

                                    case PropertyUnit.io_link_signal:
                                    case PropertyUnit.ent_invokelist:
                                    case PropertyUnit.opc_signal_pc:
                                    case PropertyUnit.opc_link_pc:
                                    case PropertyUnit.opc_signal_tpu:
                                    case PropertyUnit.opc_link_tpu:
                                    case PropertyUnit.opc_link_metric:
                                    case PropertyUnit.opc_link_inch:
                                        DataEntry_Link oItemLink = new DataEntry_Link(oParam2, m_oDevice2.strLocation, this, ref CleanUp, true);

                                        this.ComparisonContentGrid.Children.Add(oItemLink.Selection);
                                        Grid.SetRow(oItemLink.Selection, iCurrentRow);
                                        Grid.SetColumn(oItemLink.Selection, 3);
                                        break;

                                    case PropertyUnit.colordef_default:
                                    case PropertyUnit.color_rgb:
                                    case PropertyUnit.color_8080:
                                    case PropertyUnit.color_tk:
                                    case PropertyUnit.color_master:
                                    case PropertyUnit.color_tc:
                                    case PropertyUnit.color_fl:
                                    case PropertyUnit.color_hg:
                                    default:
                                        DataEntry_Value oItemDefault = new DataEntry_Value(oParam2, m_oDevice2.strLocation, this, ref CleanUp, true);

                                        this.ComparisonContentGrid.Children.Add(oItemDefault.Value);
                                        Grid.SetRow(oItemDefault.Value, iCurrentRow);
                                        Grid.SetColumn(oItemDefault.Value, 3);

                                        // Same call as for device 1, again made only after the
                                        // control is in the grid.
                                        oItemDefault.Value.UpdateValueTextBox();

                                        break;
                                }
                            }

                            // One row per parameter entry, whether one or both devices supplied a
                            // value.
                            iCurrentRow++;
                        }
                    }
                }
                else // Empty List == Equal data
                {
                    // An empty list means no differences were found: one full-width row with a
                    // translated "data equal" message, styled like a group parameter assembly
                    // heading.
                    RowDefinition myRow = new RowDefinition();
                    myRow.Height = GridLength.Auto;
                    this.ComparisonContentGrid.RowDefinitions.Add(myRow);
                    Label myPane = new Label();
                    myPane.Style = (Style)FindResource("ComparisonContentGridGroupParamAssemblyStyle");
                    this.ComparisonContentGrid.Children.Add(myPane);
                    Grid.SetRow(myPane, iCurrentRow);
                    Grid.SetColumnSpan(myPane, 4);
                    Grid.SetColumn(myPane, 0);

                    // Uses a fixed translation key, so the message follows the current language
                    // binding.
                    myPane.SetBinding(Label.ContentProperty, LanguageHelper.GetTranslatorBinding("ComparisonContentViewDataEqual"));
                    iCurrentRow++;
                }
            }
        }
    }
}
