/*
 * Builds, in code, the grid that shows the actual values of one sub-device chosen in an explorer
 * tree. The constructor takes the sub-device and its link list from the tree item.
 * BuildActualValuesView reorders the links so that instances of the same parameter sit next to
 * each other. BuildDynamicPart then walks that order, adding rows for group titles, headers and
 * parameters, and an extra column for each further instance. Each value cell is an entry control
 * chosen by the parameter's unit, and each receives this control's CleanUp event by reference;
 * when the parent cleans up, this control raises CleanUp and then detaches from the parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using System.ServiceModel;
using GartarioWCFLibrary.Model;
using WelriRix.Language;
using GartarioWCFLibrary.HelperClass;


namespace WelriRix
{
    /// <summary>
    /// Interaktionslogik für ActualValuesViewDynamicContent.xaml
    /// </summary>
    public partial class ActualValuesViewDynamicContent : ContentControl
    {
        /// <summary>
        /// Tree item whose Content is cast to SubDevice here and again for every model lookup in
        /// BuildDynamicPart.
        /// </summary>
        private ImageTreeViewItem m_oCurrentExplorerItem;
        private ActualValuesViewContent m_oCurrentParent;
        /// <summary>
        /// Device above the sub-device, reached through oParentGSD.oParentD; its location, not the
        /// sub-device's, is what the entry controls receive.
        /// </summary>
        private Device m_oDevice;
        private string m_strLocation;
        private SubDevice m_oCurrentSD;
        /// <summary>
        /// Links as the sub-device delivers them; BuildActualValuesView reads this list and leaves
        /// it unchanged.
        /// </summary>
        private List<Link> m_listCurrentLinkListOrigin;
        /// <summary>
        /// Reordered links built by BuildActualValuesView and consumed by BuildDynamicPart, which
        /// depends on instances of one parameter being adjacent.
        /// </summary>
        private List<Link> m_listCurrentLinkListSorted;

        /// <summary>
        /// Raised only from ActualValuesViewDynamicContent_CleanUp; its delegate is handed by ref
        /// to every entry control built below, so the called constructors can change what it holds.
        /// </summary>
        private event EventHandler CleanUp;

        public ActualValuesViewDynamicContent(ImageTreeViewItem myPortExplorerItem, ActualValuesViewContent myParent)
        {
            // A failed cast or lookup here is only logged; construction goes on and the fields
            // after the failing step keep their defaults.
            try
            {
                m_oCurrentExplorerItem = myPortExplorerItem;
                m_oCurrentParent = myParent;

                m_oDevice = ((SubDevice)m_oCurrentExplorerItem.Content).oParentGSD.oParentD;
                m_strLocation = m_oDevice.strLocation;

                m_oCurrentSD = (SubDevice)m_oCurrentExplorerItem.Content;
                m_listCurrentLinkListOrigin = m_oCurrentSD.oActualValues.listLink;
            }
            catch (Exception e)
            {
                Console.WriteLine("WPFClient: ActualValuesViewDynamicContent Exception" + e?.ToString());
            }

            // Must run before BuildActualValuesView, because BuildDynamicPart adds rows, columns
            // and children to ActualValuesViewDynamicContentGrid.
            InitializeComponent();

            BuildActualValuesView();

            //register at the parent CleanUp event so you do not forget to remove the handlers
            m_oCurrentParent.CleanUp += new EventHandler(ActualValuesViewDynamicContent_CleanUp);
        }

        /// <summary>
        /// Passes the parent's clean-up on to the registered handlers and unregisters from the parent.
        /// </summary>
        private void ActualValuesViewDynamicContent_CleanUp(object sender, EventArgs e)
        {
            // With no entry control attached there is nothing to raise, and the parent
            // subscription is still removed below.
            if (CleanUp != null)
            {
                CleanUp(this, new EventArgs());
            }

            //remove yourself from the Parent CleanUp event, otherwise memory space will not be free
            m_oCurrentParent.CleanUp -= new EventHandler(ActualValuesViewDynamicContent_CleanUp);
        }

        /// <summary>
        /// Copies the link list so that each link follows the last link with the same group and
        /// parameter IDs and a lower instance number. Example: origin (G1,P1,I1), (G1,P2,I1),
        /// (G1,P1,I2) gives [A], then [A,B] because P2 has no match, then C matches A and is
        /// inserted at index 1, giving [A,C,B]. Grouping depends on lower instances coming first:
        /// an I1 that follows its I2 finds no lower instance and is appended at the end.
        /// </summary>
        private void BuildActualValuesView()
        {
            m_listCurrentLinkListSorted = new List<Link>();

            // Index of the matching link; the new link is inserted just after it.
            int help = 0;

            foreach (Link myCurrentLink in m_listCurrentLinkListOrigin)
            {
                // FindLast returns the latest matching link already placed. For instances 1, 2 and
                // 3 in order, instance 3 lands after instance 2 rather than after instance 1, so
                // ascending order is kept.
                if (null == m_listCurrentLinkListSorted.FindLast(
                            delegate (Link myLink)
                            {
                                if ((myLink.uc3GroupParamAssemblyID == myCurrentLink.uc3GroupParamAssemblyID) &&
                                    (myLink.uc5ParamID == myCurrentLink.uc5ParamID) &&
                                    (myLink.uc4ParamAssemblyInstance < myCurrentLink.uc4ParamAssemblyInstance))
                                    return true;
                                else
                                    return false;
                            })) //not found
                {
                    // First instance of a parameter, or one with no lower instance placed yet,
                    // goes to the end.
                    m_listCurrentLinkListSorted.Add(myCurrentLink);
                }
                else
                {//the two links belong together

                    // Repeats the same search to get the position of the matching link; IndexOf
                    // finds its first occurrence in the sorted list.
                    help = m_listCurrentLinkListSorted.IndexOf(m_listCurrentLinkListSorted.FindLast(
                                                                delegate (Link myLink)
                                                                {
                                                                    if ((myLink.uc3GroupParamAssemblyID == myCurrentLink.uc3GroupParamAssemblyID) &&
                                                                        (myLink.uc5ParamID == myCurrentLink.uc5ParamID) &&
                                                                        (myLink.uc4ParamAssemblyInstance < myCurrentLink.uc4ParamAssemblyInstance))
                                                                        return true;
                                                                    else
                                                                        return false;
                                                                })
                                                                );

                    // Places the link directly behind its lower instance, so BuildDynamicPart sees
                    // the two as neighbours.
                    m_listCurrentLinkListSorted.Insert(help + 1, myCurrentLink);
                }
            }



            //Build Dynamic part of ActualValuesView
            try
            {
                BuildDynamicPart();
            }
            catch (Exception e)
            {
                Helper.ConsoleWriteLine("Exception ActualValuesViewDynamicContent.BuildActualValuesView: " + e.Message);
            }
        }

        /// <summary>
        /// Walks the sorted links once and fills the grid row by row. A link that starts a new
        /// group adds a title row and a header row, then its own value row. A link that starts a
        /// new parameter in the same group adds only a value row. A further instance of the same
        /// parameter adds a header label and a value control in the next column, on the row of the
        /// previous link. Any lookup returning null ends the whole build, and the catch-all at the
        /// end swallows exceptions, so the grid can be left partly filled.
        /// </summary>
        private void BuildDynamicPart()
        {
            // Rows already defined for the grid are kept; new rows are numbered after them.
            int iRow = ActualValuesViewDynamicContentGrid.RowDefinitions.Count;
            int iColumn = ActualValuesViewDynamicContentGrid.ColumnDefinitions.Count;
            // Row index of the header row of the current group; instance header labels are placed
            // there.
            int itemp = iRow;
            Link oCurrentLink = null;
            GroupParamAssembly myGroupParamAssembly = null;
            ParamAssembly myParamAssembly = null;
            Param myParam = null;
            // Both flags start true, so the first link always opens a group, which also creates
            // the header row that itemp points to.
            bool bGroupAssemblyInfo = true;
            bool bAssemblyInfo = true;
            // Instance number of the current link within its parameter; 1 is the value in column
            // 2.
            int inewcolumn = 1;
            // Highest instance number for which a column has been added so far, shared by all
            // parameters in the grid.
            int iMostInstance = 1;


            try
            {
                if (m_listCurrentLinkListSorted != null)
                {
                    for (int i = 0; i < m_listCurrentLinkListSorted.Count; i++)
                    {
                        oCurrentLink = m_listCurrentLinkListSorted[i];

                        // From the second link on, each flag is set by comparing the link with the
                        // one just before it in the sorted list: a different group ID opens a new
                        // group, and a different parameter ID starts a new parameter row.
                        if (i != 0)
                        {//check if it is a new paramlist
                            if (oCurrentLink.uc3GroupParamAssemblyID != m_listCurrentLinkListSorted[m_listCurrentLinkListSorted.IndexOf(oCurrentLink) - 1].uc3GroupParamAssemblyID)
                            {
                                bGroupAssemblyInfo = true;
                            }
                            else
                            {
                                bGroupAssemblyInfo = false;
                            }

                            //else ist for better understanding
                            if (oCurrentLink.uc5ParamID != m_listCurrentLinkListSorted[m_listCurrentLinkListSorted.IndexOf(oCurrentLink) - 1].uc5ParamID) //neue Param
                            {
                                bAssemblyInfo = true;
                            }
                            else //gleiche Param verschiedene instanzen
                            {
                                bAssemblyInfo = false;
                            }
                        }


                        // New group: adds the title row and the header row, then falls through to
                        // the value-row code below, because the instance branch needs both flags
                        // false.
                        if (bGroupAssemblyInfo == true)
                        {//build assembly information
                            // Model lookups use the sub-device's location, while the entry
                            // controls use the device location from m_strLocation.
                            myGroupParamAssembly = App.MyModelAccess.GetGroupParamAssembly(((SubDevice)m_oCurrentExplorerItem.Content).strLocation, oCurrentLink);
                            if (myGroupParamAssembly == null)
                                return;

                            //row for Information assembly
                            RowDefinition newrow = new RowDefinition();
                            newrow.Height = GridLength.Auto;
                            ActualValuesViewDynamicContentGrid.RowDefinitions.Add(newrow);

                            Label newlabel = new Label();
                            newlabel.Style = (Style)FindResource("ActualValuesViewDynamicContentGridGroupParamAssemblyStyle");
                            ActualValuesViewDynamicContentGrid.Children.Add(newlabel);
                            Grid.SetRow(newlabel, iRow);
                            // The group title spans the symbol, name and first-value columns.
                            Grid.SetColumnSpan(newlabel, 3);
                            Grid.SetColumn(newlabel, 0);

                            newlabel.SetBinding(Label.ContentProperty, LanguageHelper.GetTranslatorBinding(myGroupParamAssembly.strResourceName));

                            // The title row stays in the grid but with zero height when the group
                            // is not to be shown, unless the debug switch forces all parameters
                            // visible.
                            if ((myGroupParamAssembly.ShowGroupParamAssembly() == false) && (App.ShowAllParamsDebugSwitch == false))
                            {
                                newrow.Height = new GridLength(0.00);
                            }

                            iRow++;

                            //row for descriptors instances
                            myParamAssembly = App.MyModelAccess.GetParamAssembly(((SubDevice)m_oCurrentExplorerItem.Content).strLocation, oCurrentLink);
                            // A missing assembly or parameter ends the whole build, not only this
                            // link.
                            if (myParamAssembly == null)
                                return;
                            //descriptor for characteristic instances
                            myParam = App.MyModelAccess.GetParam(((SubDevice)m_oCurrentExplorerItem.Content).strLocation, oCurrentLink);
                            if (myParam == null)
                                return;

                            // Header row holding the symbol and name captions and the first
                            // instance's assembly caption; it is zero height under the same rule
                            // as the parameter rows.
                            RowDefinition newrow3 = new RowDefinition();
                            newrow3.Height = GridLength.Auto;

                            if ((myParam.oProperty.bActualValue == false) && (myParam.ShowParam() == false) && (App.ShowAllParamsDebugSwitch == false))
                            {
                                newrow3.Height = new GridLength(0.00);
                            }

                            ActualValuesViewDynamicContentGrid.RowDefinitions.Add(newrow3);

                            Label newlabel3 = new Label();
                            newlabel3.SetBinding(Label.ContentProperty, LanguageHelper.GetTranslatorBinding("ParamContentViewSymbol"));
                            newlabel3.Style = (Style)FindResource("ActualValuesViewDynamicContentGridHeaderStyle");
                            ActualValuesViewDynamicContentGrid.Children.Add(newlabel3);
                            Grid.SetRow(newlabel3, iRow);
                            Grid.SetColumn(newlabel3, 0);

                            Label newlabel25 = new Label();
                            newlabel25.SetBinding(Label.ContentProperty, LanguageHelper.GetTranslatorBinding("ParamContentViewName"));
                            newlabel25.Style = (Style)FindResource("ActualValuesViewDynamicContentGridHeaderStyle");
                            ActualValuesViewDynamicContentGrid.Children.Add(newlabel25);
                            Grid.SetRow(newlabel25, iRow);
                            Grid.SetColumn(newlabel25, 1);

                            Label newlabel2 = new Label();
                            // The assembly name above column 2 titles the first instance; later
                            // instances add their own captions to this row.
                            newlabel2.SetBinding(Label.ContentProperty, LanguageHelper.GetTranslatorBinding(myParamAssembly.strResourceName));
                            newlabel2.SetBinding(Label.ToolTipProperty, LanguageHelper.GetTranslatorBinding(myParamAssembly.strResourceToolTip));

                            newlabel2.Style = (Style)FindResource("ActualValuesViewDynamicContentGridHeaderStyle");
                            ActualValuesViewDynamicContentGrid.Children.Add(newlabel2);
                            Grid.SetRow(newlabel2, iRow);
                            Grid.SetColumn(newlabel2, 2);

                            // Remembered so that instance captions of every parameter in this
                            // group go to this one header row, even after value rows have been
                            // added beneath it.
                            itemp = iRow;
                            iRow++;
                        }



                        // Same group and same parameter as the previous link, so this is another
                        // instance: it goes beside the previous value instead of on a new row.
                        if ((bGroupAssemblyInfo == false) && (bAssemblyInfo == false))
                        {//another instance of the same characteristic
                            myParamAssembly = App.MyModelAccess.GetParamAssembly(((SubDevice)m_oCurrentExplorerItem.Content).strLocation, oCurrentLink);
                            if (myParamAssembly == null)
                                return;
                            myParam = App.MyModelAccess.GetParam(((SubDevice)m_oCurrentExplorerItem.Content).strLocation, oCurrentLink);
                            if (myParam == null)
                                return;

                            // The second instance gives inewcolumn 2 and column 3, the third gives
                            // 3 and column 4, and so on.
                            inewcolumn++;

                            Label newlabel2 = new Label();
                            newlabel2.SetBinding(Label.ContentProperty, LanguageHelper.GetTranslatorBinding(myParamAssembly.strResourceName));
                            newlabel2.SetBinding(Label.ToolTipProperty, LanguageHelper.GetTranslatorBinding(myParamAssembly.strResourceToolTip));
                            newlabel2.Style = (Style)FindResource("ActualValuesViewDynamicContentGridHeaderStyle");
                            ActualValuesViewDynamicContentGrid.Children.Add(newlabel2);

                            // A column is added only when an instance number appears for the first
                            // time in the grid; a later parameter with the same number of
                            // instances reuses it. Each new column is at least 50 wide and sizes
                            // to its content.
                            if (inewcolumn > iMostInstance)
                            {
                                iMostInstance = inewcolumn;
                                ColumnDefinition newcol = new ColumnDefinition();
                                newcol.Name = "Instance" + Convert.ToString(inewcolumn);
                                newcol.Width = GridLength.Auto;
                                newcol.MinWidth = 50.0;
                                ActualValuesViewDynamicContentGrid.ColumnDefinitions.Add(newcol);
                            }
                            
                            // The caption goes to the group's header row, not the current row.
                            Grid.SetRow(newlabel2, itemp);
                            Grid.SetColumn(newlabel2, 1 + inewcolumn);


                            // Same unit-to-control mapping as for instance 1 below, placed in the
                            // instance's column.
                            switch (myParam.oProperty.oUnit)
                            {
                                case PropertyUnit.OnOff:
                                    {
                                        DataEntry_OnOff myOnOff = new DataEntry_OnOff(myParam, m_strLocation, this, ref CleanUp, false);
                                        ActualValuesViewDynamicContentGrid.Children.Add(myOnOff.OnOff);
                                        // iRow has already moved past the value row of the
                                        // previous link, so iRow - 1 is the row that holds
                                        // instance 1 of this parameter.
                                        Grid.SetRow(myOnOff.OnOff, iRow - 1);
                                        Grid.SetColumn(myOnOff.OnOff, 1 + inewcolumn);
                                    }
                                    break;
                                case PropertyUnit.BitField:
                                    {
                                        DataEntry_BitField myBitfield = new DataEntry_BitField(myParam, m_strLocation, this, ref CleanUp, false);
                                        ActualValuesViewDynamicContentGrid.Children.Add(myBitfield.BitField);
                                        Grid.SetRow(myBitfield.BitField, iRow - 1);
                                        Grid.SetColumn(myBitfield.BitField, 1 + inewcolumn);
                                    }
                                    break;

                                case PropertyUnit.Selection:
                                    {
                                        DataEntry_ComboBox mySelectionComboBox = new DataEntry_ComboBox(myParam, m_strLocation, this, ref CleanUp, false);
                                        ActualValuesViewDynamicContentGrid.Children.Add(mySelectionComboBox.Selection);
                                        Grid.SetRow(mySelectionComboBox.Selection, iRow - 1);
                                        Grid.SetColumn(mySelectionComboBox.Selection, 1 + inewcolumn);
                                    }
                                    break;
                                case PropertyUnit.InfoSelection:
                                    {
                                        DataEntry_InfoSelection myInfoSelectionComboBox = new DataEntry_InfoSelection(myParam, m_strLocation, this, ref CleanUp, false);
                                        ActualValuesViewDynamicContentGrid.Children.Add(myInfoSelectionComboBox.InfoSelection);
                                        Grid.SetRow(myInfoSelectionComboBox.InfoSelection, iRow - 1);
                                        Grid.SetColumn(myInfoSelectionComboBox.InfoSelection, 1 + inewcolumn);
                                    }
                                    break;

                                case PropertyUnit.Date:
                                case PropertyUnit.Time:
                                case PropertyUnit.DateTime:
                                case PropertyUnit.ActualValueDate:
                                case PropertyUnit.ActualValueTime:
                                case PropertyUnit.ActualValueDateTime:
                                case PropertyUnit.TextValue:
                                case PropertyUnit.HexTextValue:
                                    {
                                        DataEntry_Link myData = new DataEntry_Link(myParam, m_strLocation, this, ref CleanUp, false);
                                        ActualValuesViewDynamicContentGrid.Children.Add(myData.Selection);
                                        Grid.SetRow(myData.Selection, iRow - 1);
                                        Grid.SetColumn(myData.Selection, 1 + inewcolumn);
                                    }
                                    break;

                                default:
                                    {
                                        DataEntry_Value myValue = new DataEntry_Value(myParam, m_strLocation, this, ref CleanUp, false);
                                        ActualValuesViewDynamicContentGrid.Children.Add(myValue.Value);
                                        Grid.SetRow(myValue.Value, iRow - 1);
                                        Grid.SetColumn(myValue.Value, 1 + inewcolumn);
                                    }
                                    break;
                            }

                            // Skips the value-row code, so no new row is added and inewcolumn
                            // keeps counting for the next instance.
                            continue;
                        }


                        // Value row for a new parameter, reached by a new group or a new parameter
                        // ID.
                        myParam = App.MyModelAccess.GetParam(((SubDevice)m_oCurrentExplorerItem.Content).strLocation, oCurrentLink);
                        if (myParam == null)
                            return;

                        //row for description
                        RowDefinition newrow2 = new RowDefinition();
                        newrow2.Height = GridLength.Auto;

                        // A parameter that is neither an actual value nor to be shown gets a
                        // zero-height row, unless the debug switch is on; its controls are still
                        // created.
                        if ((myParam.oProperty.bActualValue == false) && (myParam.ShowParam() == false) && (App.ShowAllParamsDebugSwitch == false))
                        {
                            newrow2.Height = new GridLength(0.00);
                        }

                        ActualValuesViewDynamicContentGrid.RowDefinitions.Add(newrow2);

                        //symbol
                        Label newlabelSymbol = new Label();
                        newlabelSymbol.VerticalAlignment = VerticalAlignment.Stretch;
                        newlabelSymbol.HorizontalAlignment = HorizontalAlignment.Stretch;
                        newlabelSymbol.VerticalContentAlignment = VerticalAlignment.Center;

                        var converter = new BrushConverter();
                        newlabelSymbol.BorderBrush = (Brush)converter.ConvertFrom("#99999999");
                        // The symbol has a border of 1 on the outer left and 0.5 on the right; the
                        // title has 0.5 on each side, so where the two meet the halves add up to
                        // one divider of width 1.
                        newlabelSymbol.BorderThickness = new Thickness(1.0, 1.0, 0.5, 1.0);

                        newlabelSymbol.Content = myParam.strSymbol;
                        newlabelSymbol.SetBinding(Label.ToolTipProperty, LanguageHelper.GetTranslatorBinding(myParam.strResourceToolTip));
                        newlabelSymbol.IsTabStop = false;

                        //Title
                        Label newlabelTitle = new Label();
                        newlabelTitle.SetBinding(Label.ContentProperty, LanguageHelper.GetTranslatorBinding(myParam.strResourceName));
                        newlabelTitle.SetBinding(Label.ToolTipProperty, LanguageHelper.GetTranslatorBinding(myParam.strResourceToolTip));
                        newlabelTitle.VerticalAlignment = VerticalAlignment.Stretch;
                        newlabelTitle.HorizontalAlignment = HorizontalAlignment.Stretch;
                        newlabelTitle.VerticalContentAlignment = VerticalAlignment.Center;

                        newlabelTitle.BorderBrush = (Brush)converter.ConvertFrom("#99999999");
                        newlabelTitle.BorderThickness = new Thickness(0.5, 1.0, 0.5, 1.0);

                        newlabelTitle.IsTabStop = false;

                        ActualValuesViewDynamicContentGrid.Children.Add(newlabelSymbol);
                        Grid.SetRow(newlabelSymbol, iRow);
                        Grid.SetColumn(newlabelSymbol, 0);

                        ActualValuesViewDynamicContentGrid.Children.Add(newlabelTitle);
                        Grid.SetRow(newlabelTitle, iRow);
                        Grid.SetColumn(newlabelTitle, 1);

                        //Instanz 1
                        switch (myParam.oProperty.oUnit)
                        {
                            // Instance 1 always goes to column 2. The unit picks the control:
                            // on/off, bit field, selection and info selection have their own
                            // controls; date, time and text units share DataEntry_Link; all other
                            // units use DataEntry_Value.
                            case PropertyUnit.OnOff:
                                {
                                    DataEntry_OnOff myOnOff = new DataEntry_OnOff(myParam, m_strLocation, this, ref CleanUp, false);
                                    ActualValuesViewDynamicContentGrid.Children.Add(myOnOff.OnOff);
                                    Grid.SetRow(myOnOff.OnOff, iRow);
                                    Grid.SetColumn(myOnOff.OnOff, 2);
                                }
                                break;

                            case PropertyUnit.BitField:
                                {
                                    DataEntry_BitField myBitfield = new DataEntry_BitField(myParam, m_strLocation, this, ref CleanUp, false);
                                    ActualValuesViewDynamicContentGrid.Children.Add(myBitfield.BitField);
                                    Grid.SetRow(myBitfield.BitField, iRow);
                                    Grid.SetColumn(myBitfield.BitField, 2);
                                }
                                break;

                            case PropertyUnit.Selection:
                                {
                                    DataEntry_ComboBox mySelectionComboBox = new DataEntry_ComboBox(myParam, m_strLocation, this, ref CleanUp, false);
                                    ActualValuesViewDynamicContentGrid.Children.Add(mySelectionComboBox.Selection);
                                    Grid.SetRow(mySelectionComboBox.Selection, iRow);
                                    Grid.SetColumn(mySelectionComboBox.Selection, 2);
                                }
                                break;

                            case PropertyUnit.InfoSelection:
                                {
                                    DataEntry_InfoSelection myInfoSelectionComboBox = new DataEntry_InfoSelection(myParam, m_strLocation, this, ref CleanUp, false);
                                    ActualValuesViewDynamicContentGrid.Children.Add(myInfoSelectionComboBox.InfoSelection);
                                    Grid.SetRow(myInfoSelectionComboBox.InfoSelection, iRow);
                                    Grid.SetColumn(myInfoSelectionComboBox.InfoSelection, 2);
                                }
                                break;

                            case PropertyUnit.Date:
                            case PropertyUnit.Time:
                            case PropertyUnit.DateTime:
                            case PropertyUnit.ActualValueDate:
                            case PropertyUnit.ActualValueTime:
                            case PropertyUnit.ActualValueDateTime:
                            case PropertyUnit.TextValue:
                            case PropertyUnit.HexTextValue:
                                {
                                    DataEntry_Link myData = new DataEntry_Link(myParam, m_strLocation, this, ref CleanUp, false);
                                    ActualValuesViewDynamicContentGrid.Children.Add(myData.Selection);
                                    Grid.SetRow(myData.Selection, iRow);
                                    Grid.SetColumn(myData.Selection, 2);
                                }
                                break;

                            default:
                                {
                                    DataEntry_Value myValue = new DataEntry_Value(myParam, m_strLocation, this, ref CleanUp, false);
                                    ActualValuesViewDynamicContentGrid.Children.Add(myValue.Value);
                                    Grid.SetRow(myValue.Value, iRow);
                                    Grid.SetColumn(myValue.Value, 2);
                                }
                                break;
                        }
                        // Resets the count so that the next instance of this parameter lands in
                        // column 3; iRow then moves past this value row, which the instance branch
                        // reaches as iRow - 1.
                        inewcolumn = 1;
                        iRow++;
                    }
                }
            }
            catch
            { }
        }
    }
}
