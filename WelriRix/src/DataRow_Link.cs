/*
 * Shows a link parameter as a symbol label, a translated name label and three stacked combo boxes.
 * Each box lists the link targets beneath the entry selected in the box above it. InitComboBox
 * walks the reference tree and hands each level's child list to the next box, while UpdateLink
 * rebuilds and styles all three. Opening a drop-down starts edit mode; closing it with a selection
 * writes the combined link through ModelAccessWrapper. Value changes arriving during edit mode
 * show a popup for three seconds instead of rebuilding the boxes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using GartarioWCFLibrary.Model;
using WelriRix.Language;
using WelriRix.Util;
using System.Printing;
using System.Runtime.Remoting;
using System.ServiceModel;
using System.ComponentModel;

namespace WelriRix
{
    /// <summary>
    /// Class for Generating ComboBoxes Links (Type:ENUM).
    /// </summary>
    class DataRow_Link : DispatcherObject
    {
        private Label _symbol;
        private Label _name;
        private Popup m_oValueChangedPopUp;

        #region Interface IPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region member variables

        Param _currentParam;
        /// <summary>
        /// Index 0 is the top level, and each lower box lists the children of the entry selected
        /// above it. The constructor fills all three and adds them to m_oStackPanel in that order.
        /// </summary>
        private ComboBox[] m_aoComboBox = new ComboBox[3];
        private StackPanel m_oStackPanel = new StackPanel();
        private string m_strLocation;
        private object m_oParent;
        /// <summary>
        /// When true, every box is disabled and gets no drop-down or key handlers, so edit mode
        /// cannot start.
        /// </summary>
        private bool IsExplicitReadOnly;
        /// <summary>
        /// Closes m_oValueChangedPopUp after three seconds. It is recreated along with the popup on
        /// every InitializeDataRow_Link call.
        /// </summary>
        private DispatcherTimer popupTimer;
        /// <summary>
        /// Set when a drop-down opens. Cleared when a drop-down closes with no selection, or when
        /// WriteParamToModel starts. While it is set, value notifications show the popup instead of
        /// rebuilding the boxes.
        /// </summary>
        private Boolean IsInEditMode;

        #endregion

        #region constructor & destructor

        /// <summary>
        /// Both labels and all three boxes are built before InitializeDataRow_Link, which targets
        /// the popup at box 0 and fills the boxes. The parameter events are always subscribed; only
        /// the interactive handlers depend on explicitReadOnly.
        /// </summary>
        public DataRow_Link(Param oParam, string strLocation, Object oParent, ref EventHandler myParentCleanUpEvent, bool explicitReadOnly = false)
        {
            _currentParam = oParam;
            m_strLocation = strLocation;
            m_oParent = oParent;
            IsExplicitReadOnly = explicitReadOnly;

            m_oStackPanel = new StackPanel();
            m_aoComboBox = new ComboBox[3];

            for (int i = 0; i < 3; i++)
            {
                m_aoComboBox[i] = new ComboBox();
                m_oStackPanel.Children.Add(m_aoComboBox[i]);
            }

            m_oStackPanel.Orientation = System.Windows.Controls.Orientation.Vertical;

            _symbol = new Label();
            _symbol.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            _symbol.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            _symbol.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;

            BrushConverter myBrushconverter = new BrushConverter();
            _symbol.BorderBrush = (Brush)myBrushconverter.ConvertFrom("#99999999");
            _symbol.BorderThickness = new Thickness(1, 1, 0.5, 1);

            // With App.DebugVersionSwitch on, the content is the link's resource string, a space
            // and then the symbol; otherwise it is just the symbol. The symbol text is never
            // translated, only its tooltip.
            _symbol.Content = (App.DebugVersionSwitch ? _currentParam.oLink.GetResourceString() + " " : "") + _currentParam.strSymbol;
            _symbol.ToolTip = CreateLabelWithBinding(_currentParam.strResourceToolTip);
            _symbol.IsTabStop = false;

            _name = CreateLabelWithBinding(_currentParam.strResourceName);
            _name.ToolTip = CreateLabelWithBinding(_currentParam.strResourceToolTip);
            _name.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            _name.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            _name.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
            _name.BorderBrush = (Brush)myBrushconverter.ConvertFrom("#99999999");
            _name.BorderThickness = new Thickness(0.5, 1, 0.5, 1);
            _name.IsTabStop = false;
            
            InitializeDataRow_Link();

            _currentParam.ParamValueChanged += _currentParam_ParamValueChanged;
            _currentParam.ParamAllChanged += _currentParam_ParamAllChanged;

            if (!IsExplicitReadOnly)
            {
                foreach (ComboBox oCurrentComboBox in m_aoComboBox)
                {
                    oCurrentComboBox.DropDownOpened += _selection_DropDownOpened;
                    oCurrentComboBox.DropDownClosed += _selection_DropDownClosed;
                    oCurrentComboBox.PreviewKeyDown += _selection_PreviewKeyDown;
                }
            }
            myParentCleanUpEvent += MyParent_CleanUp;
            App.MyLanguageHandler.LanguageChanged += LanguageChanged;
        }

        /// <summary>
        /// Mirrors the constructor exactly: parameter events always, box handlers only when not
        /// read-only, and the language handler always.
        /// </summary>
        void MyParent_CleanUp(object sender, EventArgs e)
        {
            _currentParam.ParamValueChanged -= _currentParam_ParamValueChanged;
            _currentParam.ParamAllChanged -= _currentParam_ParamAllChanged;
            if (!IsExplicitReadOnly)
            {
                foreach (ComboBox oCurrentComboBox in m_aoComboBox)
                {
                    oCurrentComboBox.DropDownOpened -= _selection_DropDownOpened;
                    oCurrentComboBox.DropDownClosed -= _selection_DropDownClosed;
                    oCurrentComboBox.PreviewKeyDown -= _selection_PreviewKeyDown;
                }
            }
            App.MyLanguageHandler.LanguageChanged -= LanguageChanged;
        }

        #endregion

        #region Initialization
        /// <summary>
        /// Initializes the ComboBox with the Items.
        /// </summary>
        private void InitializeDataRow_Link()
        {
            m_aoComboBox[0].Focusable = true;

            // The popup and timer are created anew on every call. The all-changed handler stops
            // and closes the previous pair before calling this method.
            m_oValueChangedPopUp = new Popup();
            m_oValueChangedPopUp.Child = CreateLabelWithBinding("ValueChangedDuringEditMode");
            ((Label)m_oValueChangedPopUp.Child).Background = Brushes.Gold;
            m_oValueChangedPopUp.IsOpen = false;
            m_oValueChangedPopUp.StaysOpen = true;
            m_oValueChangedPopUp.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            m_oValueChangedPopUp.PlacementTarget = m_aoComboBox[0];

            popupTimer = new DispatcherTimer(DispatcherPriority.Normal);
            popupTimer.Interval = TimeSpan.FromMilliseconds(3000);
            // Closes the popup and stops the timer, so each Start produces a single tick.
            popupTimer.Tick += delegate(Object objectSender, EventArgs eventArgs)
            {
                m_oValueChangedPopUp.IsOpen = false;
                popupTimer.Stop();
            }; // Stopping the Timer and closing the PopUp.

            // Fills the three boxes from the current value and applies their enablement and
            // colours.
            UpdateLink();
        }

        /// <summary>
        /// Each pass clears a box's ItemsSource, fills the box, and receives the child list of its
        /// selected entry for the next box. When a level finds nothing, the returned null leaves
        /// every lower box empty. Example: with a top list [A, B] and the value lying under B, box
        /// 0 shows [A, B] with B selected, and box 1 lists B's children.
        /// </summary>
        private void InitComboBox()
        {
            // The cast throws when GetValue returns a non-null object that is not a LinkShort; a
            // null value empties all three boxes.
            LinkShort oParamValue = (LinkShort)_currentParam.GetValue();
            List<LinkReferencePart> listStringAndId = _currentParam.GetLinkReference();

            for (int i = 0; i < 3; i++)
            {
                m_aoComboBox[i].ItemsSource = null;
                listStringAndId = InitComboBox(oParamValue, listStringAndId, m_aoComboBox[i]);
            }
        }

        /// <summary>
        /// Returns the child list of the entry in listStringAndId for which
        /// oLinkShort.IsParrantLink is true. If several entries match, the last one wins. When
        /// nothing matches and no fallback entry is found, it returns null.
        /// </summary>
        private List<LinkReferencePart> InitComboBox(LinkShort oLinkShort, List<LinkReferencePart> listStringAndId, ComboBox oComboBox)
        {
            int nIndexSelected = -1;
            List<LinkReferencePart> listStringAndIdExpanded = null;
            List<Label> listLabel = new List<Label>();

            // A null value or list empties this box and returns null, which in turn empties every
            // box below it.
            if (oLinkShort == null || listStringAndId == null || oComboBox == null)
            {
                oComboBox.ItemsSource = null;
                oComboBox.SelectedIndex = -1;

                return null;
            }

            foreach (LinkReferencePart oEnumerationValue in listStringAndId)
            {
                Label tempMyComboBoxItem = new Label();
                tempMyComboBoxItem.Focusable = false;
                // The Name carries the full link string behind a "Link" prefix. WriteParamToModel
                // strips that prefix to rebuild a LinkShort, so the two must stay in step.
                tempMyComboBoxItem.Name = "Link" + oEnumerationValue.m_oLink.GetStringFull();
                // Text starting with "L" is treated as a translation key and bound; any other text
                // is shown literally.
                if (oEnumerationValue.m_strText.StartsWith("L"))
                {
                    tempMyComboBoxItem.SetBinding(Label.ContentProperty, LanguageHelper.GetTranslatorBinding(oEnumerationValue.m_strText));
                }
                else
                {
                    tempMyComboBoxItem.Content = oEnumerationValue.m_strText;
                }
                listLabel.Add(tempMyComboBoxItem);

                if (oLinkShort.IsParrantLink(oEnumerationValue.m_oLink))
                {
                    nIndexSelected = (listLabel.Count - 1);
                    listStringAndIdExpanded = oEnumerationValue.m_listStringAndID;
                }
            }

            if (nIndexSelected >= 0)
            {
                oComboBox.SelectedIndex = nIndexSelected;
            }
            else
            {
                // No listed entry matched. The code walks the value's own reference list, stepping
                // into the first entry's children once for each box that already has items. Box k
                // was cleared just before this call, so box 0 takes zero steps and box 1 takes
                // one. Whatever remains supplies its first entry, which is inserted at the top and
                // selected.
                List<LinkReferencePart> listReferencePartTemp = _currentParam.GetLinkReference(oLinkShort);
                for (int i = 0; i < 3; i++)
                {
                    if(m_aoComboBox[i].ItemsSource == null)
                    {
                        break;
                    }
                    if (listReferencePartTemp != null && listReferencePartTemp.Count > 0)
                    {
                        listReferencePartTemp = listReferencePartTemp.First().m_listStringAndID;
                    }
                    else
                    {
                        listReferencePartTemp = null;
                    }
                }
                if (listReferencePartTemp != null && listReferencePartTemp.Count > 0)
                {
                    LinkReferencePart oReferencePartTemp;
                    Label tempMyComboBoxItem = new Label();
                    oReferencePartTemp = listReferencePartTemp.First();
                    tempMyComboBoxItem.Focusable = false;
                    tempMyComboBoxItem.Name = "Link" + oReferencePartTemp.m_oLink.GetStringFull();
                    if (oReferencePartTemp.m_strText.StartsWith("L"))
                    {
                        tempMyComboBoxItem.SetBinding(Label.ContentProperty, LanguageHelper.GetTranslatorBinding(oReferencePartTemp.m_strText));
                    }
                    else
                    {
                        tempMyComboBoxItem.Content = oReferencePartTemp.m_strText;
                    }
                    listLabel.Insert(0, tempMyComboBoxItem);
                    nIndexSelected = 0;
                    listStringAndIdExpanded = oReferencePartTemp.m_listStringAndID;
                }
            } // Setting 'SelectedIndex' of the selected item in ComboBox.
            oComboBox.ItemsSource = null; // Re-Set 'ItemsSource' to 'null' to make sure that Refresh is done.
            oComboBox.ItemsSource = listLabel;

            // Selection is applied after ItemsSource is assigned, because setting ItemsSource to
            // null above clears any earlier selection.
            if (nIndexSelected >= 0)
            {
                oComboBox.SelectedIndex = nIndexSelected;
            }

            return listStringAndIdExpanded;
        }

        
        #endregion

        #region eventhandler

        /// <summary>
        /// On the dispatcher, the current timer is stopped and the popup closed and dropped before
        /// InitializeDataRow_Link creates new ones. Because the tick handler reads the fields, a
        /// running old timer would otherwise close the replacement popup. Changed fires before this
        /// posted work runs.
        /// </summary>
        void _currentParam_ParamAllChanged(object sender, EventArgs e)
        {
            try
            {
                Thread MyAllParamsChangedDynamicContentThread = new Thread(() =>
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, (System.Action)(() =>
                    {
                        if (popupTimer != null) popupTimer.Stop();
                        if (m_oValueChangedPopUp != null) m_oValueChangedPopUp.IsOpen = false;
                        m_oValueChangedPopUp = null;
                        popupTimer = null;
                        try
                        {
                            InitializeDataRow_Link();
                        }
                        catch (Exception myException)
                        {
                            Console.WriteLine("WPFClient: DataRow_Link (Type:Link) Exception: " + myException.Message);
                        }                        
                    })); // BeginInvoke.
                }); // ThreadStart.
                MyAllParamsChangedDynamicContentThread.Name = "WPFClientAllChangedThread: ComboBox with Symbol " + _currentParam.strSymbol;
                MyAllParamsChangedDynamicContentThread.Start();
               
            }
            catch(Exception myException)
            {
                Console.WriteLine("WPFClient: DataRow_Link (Type:Link) Exception: " + myException.Message);
            }
            Changed("Value");
        }
        /// <summary>
        /// Outside edit mode, the boxes are rebuilt on the dispatcher. During edit mode they are
        /// left as they are so the open selection is kept, and the popup is shown instead. That
        /// path uses the synchronous Invoke, so the helper thread waits for it.
        /// </summary>
        void _currentParam_ParamValueChanged(object sender, EventArgs e)
        {                       
            if (!IsInEditMode)
            {
                Thread ValueChangedDynamicContentThread = new Thread(() =>
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, (System.Action)(() =>
                    {
                        UpdateLink();
                    })); // BeginInvoke.
                }); // ThreadStart.
                ValueChangedDynamicContentThread.Name = "WPFClientValueChangedThread: ComboBox";
                ValueChangedDynamicContentThread.Start();
            }
            else
            {
                Thread ValueChangedDynamicContentThread = new Thread(() =>
                    {
                        Dispatcher.Invoke(DispatcherPriority.Normal, (System.Action)(() =>
                        {
                            if (!m_oValueChangedPopUp.IsOpen)
                            {
                                m_oValueChangedPopUp.IsOpen = true;
                                popupTimer.Start();
                            }
                            else
                            {
                                // Stop followed by Start restarts the interval, so the popup stays
                                // open for a full three seconds after the latest change.
                                popupTimer.Stop();
                                popupTimer.Start();
                                m_oValueChangedPopUp.IsOpen = true;
                            }
                        })); // Invoke.
                    }); // ThreadStart
                ValueChangedDynamicContentThread.Name = "WPFClientValueChangedThread: ComboBox";
                ValueChangedDynamicContentThread.Start();
            }
        }
        
        /// <summary>
        /// Always rebuilds all three boxes first. They are greyed and disabled only when the
        /// parameter cannot be written, the edit-all debug switch is off and the row is not
        /// explicitly read-only. An explicitly read-only row keeps the normal text colour but is
        /// still disabled.
        /// </summary>
        private void UpdateLink()
        {
            InitComboBox();

            if (!_currentParam.oProperty.bCanWrite && !App.EditAllParamsDebugSwitch && !IsExplicitReadOnly)
            {
                for (int i = 0; i < 3; i++)
                {
                    m_aoComboBox[i].FontWeight = System.Windows.FontWeights.Bold;
                    m_aoComboBox[i].Foreground = SystemColors.GrayTextBrush;
                    m_aoComboBox[i].IsEnabled = false;
                    m_aoComboBox[i].Background = MyBrushes.GetBackground(_currentParam);
                }
            }
            else
            {
                for (int i = 0; i < 3; i++)
                {
                    m_aoComboBox[i].FontWeight = System.Windows.FontWeights.Bold;
                    m_aoComboBox[i].Foreground = SystemColors.ControlTextBrush;
                    m_aoComboBox[i].IsEnabled = !IsExplicitReadOnly;
                    m_aoComboBox[i].Background = MyBrushes.GetBackground(_currentParam);
                }
            }
        }

        /// <summary>
        /// Enters edit mode for the box that opened. Its key handler is removed while the box is
        /// open, because that handler marks every key except Tab as handled, which would block
        /// navigating the list.
        /// </summary>
        void _selection_DropDownOpened(object sender, EventArgs e)
        {
            for(int i = 0; i < 3; i++)
            {
                if (m_aoComboBox[i] == (ComboBox)sender)
                {
                    m_aoComboBox[i].PreviewKeyDown -= _selection_PreviewKeyDown;
                    IsInEditMode = true;
                    m_aoComboBox[i].Background = Brushes.Gold;
                }
            }
        }
        /// <summary>
        /// Acts only after a drop-down has started edit mode. It closes any pending popup, then
        /// either writes the selection or, with nothing selected, leaves edit mode and rebuilds the
        /// boxes. The key handler is restored in both cases.
        /// </summary>
        void _selection_DropDownClosed(object sender, EventArgs e)
        {
            if (IsInEditMode)
            {
                for (int i = 0; i < 3; i++)
                {
                    if (m_aoComboBox[i] == (ComboBox)sender)
                    {
                        if(m_oValueChangedPopUp.IsOpen)
                        {
                            m_oValueChangedPopUp.IsOpen = false;
                            popupTimer.Stop();
                        }
                        if (m_aoComboBox[i].SelectedIndex != -1 && m_aoComboBox[i].SelectedValue != null)
                        {
                            // The helper thread's Invoke runs the write on the dispatcher after
                            // this handler returns, so IsInEditMode stays set until
                            // WriteParamToModel begins.
                            Thread MyWriteParamThread = new Thread(() =>
                            {
                                Dispatcher.Invoke(DispatcherPriority.Normal, (System.Action)(() =>
                                {
                                    WriteParamToModel();
                                })); // Invoke.
                            }); // ThreadStart.
                            MyWriteParamThread.Name = "WPFClientWriteParamThread: ComboBox";
                            MyWriteParamThread.Start();
                        } // if a new item is selected -> save the new index.
                        else
                        {
                            IsInEditMode = false;
                            UpdateLink();
                        } // selection was aborted
                        m_aoComboBox[i].PreviewKeyDown += _selection_PreviewKeyDown;
                    }
                }
            } // if we ask for true IsInSelection
        }
        /// <summary>
        /// Builds the new link from the top box and refines it level by level. The middle box
        /// supplies uc3 and uc4 only when its uc1 and uc2 match the top choice. The bottom box
        /// supplies uc5 only when its uc3 and uc4 match. Example: the top gives uc1=1 and uc2=0,
        /// and a middle item with uc1=1, uc2=0, uc3=4, uc4=2 adds 4 and 2; a middle item with uc1=2
        /// would add nothing.
        /// </summary>
        private void WriteParamToModel()
        {
            ReturnCode returnCode;
            LinkShort oNewValue = new LinkShort();

            // Edit mode ends before any return below, so later value notifications rebuild the
            // boxes again.
            IsInEditMode = false;               

            if(m_aoComboBox[0].SelectedIndex != -1)
            {
                try
                {
                    // Parses the selected Label's Name, with the "Link" text removed, back into a
                    // LinkShort.
                    oNewValue = new LinkShort(((Label)m_aoComboBox[0].SelectedItem).Name.Replace("Link",""));
                    if (m_aoComboBox[1].SelectedIndex != -1)
                    {
                        LinkShort oTempNewValue = new LinkShort(((Label)m_aoComboBox[1].SelectedItem).Name.Replace("Link", ""));
                        if (oTempNewValue.uc1GroupSubDeviceID == oNewValue.uc1GroupSubDeviceID
                            && oTempNewValue.uc2SubDeviceInstance == oNewValue.uc2SubDeviceInstance)
                        {
                            oNewValue.uc3GroupParamAssemblyID = oTempNewValue.uc3GroupParamAssemblyID;
                            oNewValue.uc4ParamAssemblyInstance = oTempNewValue.uc4ParamAssemblyInstance;
                            if(m_aoComboBox[2].SelectedIndex != -1)
                            {
                                oTempNewValue = new LinkShort(((Label)m_aoComboBox[2].SelectedItem).Name.Replace("Link",""));
                                if (oTempNewValue.uc3GroupParamAssemblyID == oNewValue.uc3GroupParamAssemblyID
                                    && oTempNewValue.uc4ParamAssemblyInstance == oNewValue.uc4ParamAssemblyInstance)
                                    {
                                        oNewValue.uc5ParamID = oTempNewValue.uc5ParamID;
                                    }
                            }
                        }
                    }
                }
                catch
                {
            }

                // An unchanged value skips the write and just restores the display from the
                // parameter.
                if (_currentParam.ulValue == oNewValue.unLinkShortFull)
                {
                    UpdateLink();
                    return;
                } // if nothing changes we have finished

                try
                {
                    // Any exception from the write counts as OperationFailed, which leads to the
                    // error dialog below.
                    returnCode = ModelAccessWrapper.WriteParam(m_strLocation, _currentParam.oLink, Convert.ToUInt32(oNewValue.unLinkShortFull));
                }
                catch
                {
                    returnCode = ReturnCode.OperationFailed;
                }

                if (returnCode == ReturnCode.OK)
                {
                    // On success, the boxes keep the user's choice and get the changed background;
                    // no rebuild happens on this path.
                    Changed("Selection");
                    for(int i = 0; i < 3; i++)
                    {
                        m_aoComboBox[i].Background = MyBrushes.GetBackgroundChanged(_currentParam);
                    }
                    return;
                } // Writing OK?
                else if (returnCode == ReturnCode.ParameterNoRights || returnCode == ReturnCode.ParameterNoAccess)
                {
                    // A lack of rights or access gives no message; the boxes are just reset to the
                    // current value.
                    UpdateLink();
                    return;
                }
                else
                {
                    // Any other code opens a modal notification owned by the main window, then
                    // adds a red entry to its message list before resetting the boxes.
                    NotificationWindow oNotificationWindow = new NotificationWindow("NotificationWindowParameterNotWritten", true, false, false, Brushes.Tomato);
                    oNotificationWindow.Owner = System.Windows.Application.Current.MainWindow;
                    oNotificationWindow.ShowDialog();

                    ListUtil.AddListItem(((WelriRixMainWindow)System.Windows.Application.Current.MainWindow).MessageListBox, LanguageHelper.GetTranslatorBinding("MessageAreaMessageParameterNotWritten"), Brushes.Red, true);
                    UpdateLink();
                    return;
                } // Writing not OK?
            }
            // Reached when the top box has no selection. Nothing is written and the boxes are
            // rebuilt.
            UpdateLink();
            return;
        }

        /// <summary>
        /// Down, Up, Return or Space opens the sender's drop-down. Every key except Tab is marked
        /// handled, so a closed box cannot change its selection by keyboard, while Tab still moves
        /// focus.
        /// </summary>
        void _selection_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down || e.Key == Key.Up || e.Key == Key.Return || e.Key == Key.Space)
            {
                for(int i = 0; i < 3; i++)
                {
                    if(m_aoComboBox[i] == (ComboBox)sender)
                    {
                        m_aoComboBox[i].IsDropDownOpen = true;
                    }
                }
            }
            if (e.Key != Key.Tab)
            {
                e.Handled = true;
            }
        }
        
        /// <summary>
        /// Each box's item at its old index is re-assigned as the selected item. Boxes that had no
        /// selection remain empty. "Name" is raised afterwards.
        /// </summary>
        void LanguageChanged(object sender, LanguageUpdatedArgs ca)
        {
            for (int i = 0; i < 3; i++)
            {
                int nOldSelectedIndex = m_aoComboBox[i].SelectedIndex;
                m_aoComboBox[i].SelectedItem = null;
                if (nOldSelectedIndex >= 0)
                {
                    m_aoComboBox[i].SelectedItem = m_aoComboBox[i].Items[nOldSelectedIndex];
                } //Refreshing the Combo-Box
            }
            Changed("Name");
        }
        /// <summary>
        /// Raises PropertyChanged only when at least one handler is attached.
        /// </summary>
        private void Changed(String propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
        /// <summary>
        /// The symbol label built once in the constructor; it is not rebuilt by later
        /// notifications.
        /// </summary>
        public Label Symbol
        {
            get
            {
                return _symbol;
            }
        }
        /// <summary>
        /// The translator-bound name label built once in the constructor.
        /// </summary>
        public Label Name
        {
            get
            {
                return _name;
            }
        }
        /// <summary>
        /// The panel holding the three boxes, top level first; the same instance for the row's
        /// whole life.
        /// </summary>
        public StackPanel Selection
        {
            get
            {
                return m_oStackPanel;
            }
        }

        #region helper functions
        /// <summary>
        /// Every call creates a new non-focusable Label bound through LanguageHelper to the given
        /// key.
        /// </summary>
        private static System.Windows.Controls.Label CreateLabelWithBinding(string strStringToTranslate)
        {
            Label myLabelWithBinding;
            
            myLabelWithBinding = new System.Windows.Controls.Label();
            myLabelWithBinding.Focusable = false;
            myLabelWithBinding.SetBinding(System.Windows.Controls.ContentControl.ContentProperty, LanguageHelper.GetTranslatorBinding(strStringToTranslate));

            return myLabelWithBinding;
        }

        /// <summary>
        /// Like the one-argument form, but also sets the Label's Name. A one-argument call never
        /// reaches this overload, because C# prefers the candidate that needs no default argument.
        /// </summary>
        private static System.Windows.Controls.Label CreateLabelWithBinding(string strStringToTranslate, string strLink = "")
        {
            Label myLabelWithBinding;

            myLabelWithBinding = new System.Windows.Controls.Label();
            myLabelWithBinding.Focusable = false;
            myLabelWithBinding.Name = strLink;
            myLabelWithBinding.SetBinding(System.Windows.Controls.ContentControl.ContentProperty, LanguageHelper.GetTranslatorBinding(strStringToTranslate));

            return myLabelWithBinding;
        }
        #endregion
    }
}
