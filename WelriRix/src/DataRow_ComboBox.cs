/*
 * Builds one row of a parameter list: a symbol label, a translated name label and a ComboBox whose
 * items are the parameter's translated option strings. The parameter value and the combo index are
 * mapped through m_listBindingsId, which skips null option entries. A choice made in the open
 * dropdown is written back through ModelAccessWrapper.WriteParam. While the dropdown is open,
 * IsInEditMode is set, and a model value change then shows a gold popup for three seconds instead
 * of moving the selection. Model events are handed to a new thread that queues the work on this
 * object's Dispatcher, and the owner must raise the clean-up event it passed in to detach every
 * subscription.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using GartarioWCFLibrary.Model;

namespace WelriRix
{
    /// <summary>
    /// The DispatcherObject base fixes the Dispatcher of the creating thread; every handler runs
    /// its UI work through it.
    /// </summary>
    class DataRow_ComboBox : DispatcherObject
    {
        /// <summary>
        /// Raised through Changed with "Value", "Selection" or "Name"; listeners subscribe to this
        /// event directly.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private Label _symbol;
        private Label _name;
        private ComboBox _selection = new ComboBox();

        private Param _currentParam = null;
        private string MySubDeviceLocation;
        private Object MyParent = null;
        private Boolean IsExplicitReadOnly;
        /// <summary>
        /// The popup and its timer are replaced by InitializeDataRow_ComboBox on each all-changed
        /// event, and they are null for a moment during that rebuild.
        /// </summary>
        private System.Windows.Controls.Primitives.Popup valueChangedPopUp;
        private DispatcherTimer popupTimer;
        /// <summary>
        /// True from DropDownOpened until DropDownClosed reverts or WriteParamToModel writes; while
        /// it is true, model value changes leave the selection untouched.
        /// </summary>
        private Boolean IsInEditMode = false;

        // indizes of bindings, for example binding "0x0000" or "SAV in dB SPL"
        private System.Collections.Generic.List<short> m_listBindingsId;
        
        /// <summary>
        /// Because the clean-up event is passed by ref, the row adds its handler to the caller's
        /// own event field. With explicitReadOnly set, no dropdown or key handlers are attached, so
        /// the box never enters edit mode.
        /// </summary>
        public DataRow_ComboBox(Param myParam, string myLocation, Object myParent, ref System.EventHandler myParentCleanUpEvent, Boolean explicitReadOnly = false)
        {
            _currentParam = myParam;
            MySubDeviceLocation = myLocation;
            MyParent = myParent;
            IsExplicitReadOnly = explicitReadOnly;

            _symbol = new Label();
            _symbol.VerticalAlignment = VerticalAlignment.Stretch;
            _symbol.HorizontalAlignment = HorizontalAlignment.Stretch;
            _symbol.VerticalContentAlignment = VerticalAlignment.Center;

            System.Windows.Media.BrushConverter myColorConverter = new System.Windows.Media.BrushConverter();

            _symbol.BorderBrush = (System.Windows.Media.Brush)myColorConverter.ConvertFrom("#99999999");
            _symbol.BorderThickness = new System.Windows.Thickness(1, 1, 0.5, 1);

            _symbol.Content = (App.DebugVersionSwitch ? _currentParam.oLink.GetResourceString() + " " : "") + _currentParam.strSymbol;
            _symbol.ToolTip = CreateLabelWithBinding(_currentParam.strResourceToolTip);
            _symbol.IsTabStop = false;

            _name = CreateLabelWithBinding(_currentParam.strResourceName);
            _name.ToolTip = CreateLabelWithBinding(_currentParam.strResourceToolTip);
            _name.VerticalAlignment = VerticalAlignment.Stretch;
            _name.HorizontalAlignment = HorizontalAlignment.Stretch;
            _name.VerticalContentAlignment = VerticalAlignment.Center;

            _name.BorderBrush = (System.Windows.Media.Brush)myColorConverter.ConvertFrom("#99999999");
            _name.BorderThickness = new System.Windows.Thickness(0.5, 1, 0.5, 1);
            _name.IsTabStop = false;

            // This runs before the parameter events are subscribed, so the popup, timer and
            // binding list exist before any handler can use them.
            InitializeDataRow_ComboBox();

            _currentParam.ParamValueChanged += new EventHandler(_currentParam_ParamValueChanged);
            _currentParam.ParamAllChanged += new EventHandler(_currentParam_ParamAllChanged);

            if (!IsExplicitReadOnly)
            {
                _selection.DropDownOpened += new EventHandler(_selection_DropDownOpened);
                _selection.DropDownClosed += new EventHandler(_selection_DropDownClosed);
                _selection.PreviewKeyDown += _selection_PreviewKeyDown; // Ignore all keys without dropdown opened
            }
            myParentCleanUpEvent += MyParent_CleanUp;
                        
            App.MyLanguageHandler.LanguageChanged += LanguageChanged;
		}

		/// <summary>
		/// Removal with new delegate instances works because delegate equality compares target and
		/// method. Only subscriptions are detached; the controls keep their last state.
		/// </summary>
		private void MyParent_CleanUp(Object sender, EventArgs e)
		{
			_currentParam.ParamValueChanged -= new EventHandler(_currentParam_ParamValueChanged);
			_currentParam.ParamAllChanged -= new EventHandler(_currentParam_ParamAllChanged);

            if (!IsExplicitReadOnly)
            {
                _selection.DropDownOpened -= new EventHandler(_selection_DropDownOpened);
                _selection.DropDownClosed -= new EventHandler(_selection_DropDownClosed);
                _selection.PreviewKeyDown -= _selection_PreviewKeyDown; // Ignore all keys without dropdown opened
            }

			App.MyLanguageHandler.LanguageChanged -= LanguageChanged;
		}

		/// <summary>
		/// Called from the constructor and again on each ParamAllChanged, so it replaces the popup,
		/// timer, id list and items rather than adding to them.
		/// </summary>
		private void InitializeDataRow_ComboBox()
        {
            _selection.Focusable = true;

            valueChangedPopUp = new System.Windows.Controls.Primitives.Popup();
            valueChangedPopUp.Child = CreateLabelWithBinding("ValueChangedDuringEditMode");
            ((Label)valueChangedPopUp.Child).Background = System.Windows.Media.Brushes.Gold;
            valueChangedPopUp.IsOpen = false;
            // StaysOpen keeps the popup up when the user clicks elsewhere; only the timer tick or
            // DropDownClosed closes it.
            valueChangedPopUp.StaysOpen = true;
            valueChangedPopUp.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            valueChangedPopUp.PlacementTarget = _selection;

            //auto-close the "Popup" after 3 seconds
            popupTimer = new DispatcherTimer(DispatcherPriority.Normal);
            popupTimer.Interval = TimeSpan.FromMilliseconds(3000);
            // The tick closes the popup and stops the timer, so each start gives exactly one tick.
            popupTimer.Tick += delegate (object objectSender, EventArgs eventArgs)
            {
                valueChangedPopUp.IsOpen = false;
                popupTimer.Stop();
            };

            System.Collections.Generic.List<Label> convertedOptionLabelsToDisplay = new System.Collections.Generic.List<Label>();

            // A position in this list is the combo index, and the stored id is the position in
            // strResourceOptions, which is the parameter value. For example, options {"A", null,
            // "B"} give items "A","B" and ids [0, 2], so the value 2 shows index 1.
            m_listBindingsId = new System.Collections.Generic.List<short>();

            int myCounter = 0;
            foreach (string myOptionString in _currentParam.strResourceOptions)
            {
                // No binding if options are empty strings!
                if (myOptionString != null)
                {
                    convertedOptionLabelsToDisplay.Add(CreateLabelWithBinding(myOptionString));
                    // Fill up binding indizes list
                    m_listBindingsId.Add((short)myCounter);
                }

                // Incremented for skipped null entries too, so the ids keep the original option
                // positions.
                myCounter++;
            }

            _selection.ItemsSource = null; // remove first itemsource before adding, in case of allparamschanged and item already existing
            _selection.ItemsSource = convertedOptionLabelsToDisplay;

            UpdateComboBox();
        }

        /// <summary>
        /// Rebuilds the box on the UI thread after the parameter's whole definition changed.
        /// Changed("Value") is raised synchronously here, so listeners can see it before the queued
        /// rebuild has run.
        /// </summary>
        private void _currentParam_ParamAllChanged(object sender, EventArgs e)
        {
			try
            {
                // The helper thread only queues the work with BeginInvoke and then ends, so this
                // handler never waits for the UI thread.
                System.Threading.Thread myAllChangedThread = new System.Threading.Thread(delegate ()
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate ()
                    {
                        //Sanity Check here -> on allparamschanged model can initiate cleanup before this event comes up. Yes i know its a bit dirty, but its okay for now.
                        if (popupTimer != null) popupTimer.Stop();
                        if (valueChangedPopUp != null) valueChangedPopUp.IsOpen = false;
                        // The old timer's tick reads these fields, so it is stopped first;
                        // otherwise it could close the new popup and stop the new timer.
                        valueChangedPopUp = null;
                        popupTimer = null;

                        try
                        {

                            InitializeDataRow_ComboBox();
                        }
                        catch (Exception myEx)
                        {
                            // Rebuild failures are only written to the console; the box keeps
                            // whatever state the failed rebuild left.
                            System.Console.WriteLine("WPFClient: DataRow_ComboBox (Type:ComboBox) Exception: " + myEx.Message);
                        }
                    });
                });

                myAllChangedThread.Name = "WPFClientAllChangedThread: ComboBox with Symbol " + _currentParam.strSymbol;
                myAllChangedThread.Start();
            }
            catch (Exception myEx)
            {
                System.Console.WriteLine("WPFClient: DataRow_ComboBox (Type:ComboBox) Exception: " + myEx.Message);
            }

            Changed("Value");
        }
        
		/// <summary>
		/// Outside edit mode the selection follows the model value asynchronously. Inside edit mode
		/// only the popup is shown, so the user's open choice is not overwritten.
		/// </summary>
		private void _currentParam_ParamValueChanged(object sender, EventArgs e)
        {
            if (!IsInEditMode )
            {
                System.Threading.Thread myValueChangedThread = new System.Threading.Thread(delegate ()
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate ()
                    {
                        UpdateComboBox();
                    });
                });

                myValueChangedThread.Name = "WPFClientValueChangedThread: ComboBox";
                myValueChangedThread.Start();
            }
            else
            {
                System.Threading.Thread myValueChangedThread = new System.Threading.Thread(delegate ()
                {
                    // Invoke blocks only the helper thread until the popup code has run on the UI
                    // thread.
                    Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate ()
                    {
                        if (!valueChangedPopUp.IsOpen)
                        {
                            valueChangedPopUp.IsOpen = true;
                            popupTimer.Start();
                        }
                        else
                        {
                            // Stop then Start restarts the 3000 ms interval. Changes at 0 s and 2
                            // s therefore close the popup at 5 s.
                            popupTimer.Stop();
                            popupTimer.Start();
                            valueChangedPopUp.IsOpen = true;
                        }
                    });
                });

                myValueChangedThread.Name = "WPFClientValueChangedThread: ComboBox";
                myValueChangedThread.Start();
            }
        }

        /// <summary>
        /// Re-reads the model value into the selection and reapplies the enabled state, text colour
        /// and background.
        /// </summary>
        private void UpdateComboBox()
        {
            // A value with no matching id gives -1, which leaves the box with no selection.
            _selection.SelectedIndex = ConvertValueToSelectedIndex((int)Convert.ToInt64(_currentParam.GetValue()));
            _selection.FontWeight = FontWeights.Bold;

            // There are three outcomes. A non-writable parameter, with neither the debug override
            // nor explicit read-only, is grey and disabled. Explicit read-only keeps the normal
            // text colour but is disabled. Every other case is enabled.
            if (!_currentParam.oProperty.bCanWrite && !App.EditAllParamsDebugSwitch && !IsExplicitReadOnly) // ReadOnly
            {
                _selection.Foreground = SystemColors.GrayTextBrush;
                _selection.IsEnabled = false;
            }
            else // Editable
            {
                _selection.Foreground = SystemColors.ControlTextBrush;
                _selection.IsEnabled = !IsExplicitReadOnly;
            }

            _selection.Background = MyBrushes.GetBackground(_currentParam);
        }

        private void _selection_DropDownOpened(object sender, EventArgs e)
        {
            // Detaching the key filter lets arrows and Return move through the open list;
            // DropDownClosed attaches it again.
            _selection.PreviewKeyDown -= _selection_PreviewKeyDown;
            IsInEditMode = true;
            _selection.Background = System.Windows.Media.Brushes.Gold; //unused in normal mode, so safe to use
        }

        private void _selection_DropDownClosed(object sender, EventArgs e)
        {
            // If edit mode was already cleared, the box is left as it is and only the key filter
            // is restored.
            if (IsInEditMode) // only write, if IsInEditMode was set to true, otherwise just revert
            {
                if (valueChangedPopUp.IsOpen)
                {
                    valueChangedPopUp.IsOpen = false;
                    popupTimer.Stop();
                }

                // No selection, or a null item, counts as no choice, and the model value is
                // restored.
                if (_selection.SelectedValue != null && _selection.SelectedIndex != -1)
                {
                    // only write if changed
                    if (ConvertSelectedIndexToValue(_selection.SelectedIndex) != (long)(ulong)_currentParam.GetValue())
                    {
                        // write new value using new thread
                        System.Threading.Thread myWriteParamThread = new System.Threading.Thread(delegate ()
                        {
                            // Invoke from the helper thread queues the write behind this handler.
                            // IsInEditMode stays true until WriteParamToModel clears it, so model
                            // changes in between still only raise the popup.
                            Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate ()
                            {
                                WriteParamToModel();
                            });
                        });

                        myWriteParamThread.Name = "WPFClientWriteParamThread: ComboBox";
                        myWriteParamThread.Start();
                    }
                    else
                    {
                        // revert the selected index.
                        IsInEditMode = false;
                        UpdateComboBox();
                    }
                }
                else
                {
                    // revert the selected index.
                    IsInEditMode = false;
                    UpdateComboBox();
                }
            }

            // Attached again on every close, matching the removal in DropDownOpened.
            _selection.PreviewKeyDown += _selection_PreviewKeyDown;
        }

        /// <summary>
        /// Linear search of the id list; it returns the position of the first id equal to the
        /// value, or -1 when none matches or the list is null.
        /// </summary>
        private int ConvertValueToSelectedIndex(int unValue)
        {
            int myReturnValue = 0;
            if (m_listBindingsId != null)
            {
                // Is value in binding range?
                foreach (short myBindingId in m_listBindingsId)
                {
                    if (unValue == myBindingId)
                    {
                        return myReturnValue;
                    }
                    myReturnValue++;
                }
            }

            // value not in binding range
            return -1;
        }

        /// <summary>
        /// The inverse of ConvertValueToSelectedIndex; it returns -1 when the index is past the end
        /// of the list. Callers pass only indices already checked against -1.
        /// </summary>
        private int ConvertSelectedIndexToValue(int unIndex)
        {
            // index out of range
            if(m_listBindingsId != null && m_listBindingsId.Count > unIndex) {
                return m_listBindingsId[unIndex];
            }
            return -1;
        }

        private void WriteParamToModel()
        {
            // Cleared before the write so that later model events update the selection again.
            IsInEditMode = false;
            if (_selection.SelectedIndex != -1)
            {
                ReturnCode myReturnValue;
                try
                {
                    myReturnValue = ModelAccessWrapper.WriteParam(MySubDeviceLocation, _currentParam.oLink, Convert.ToUInt64(ConvertSelectedIndexToValue(_selection.SelectedIndex)));
                }
                catch
                {
                    // Any exception is treated as a lost device and ends in the error branch
                    // below.
                    myReturnValue = ReturnCode.G_DeviceLost;
                }

                if (myReturnValue == ReturnCode.SS_NoError)
                {
                    Changed("Selection");
                    _selection.Background = MyBrushes.GetBackgroundChanged(_currentParam);
                }
                else if (myReturnValue == ReturnCode.DH_ParamLockedByDevice || myReturnValue == ReturnCode.SH_ParamMaximumExceeded)
                {
                    UpdateComboBox();
                }
                else
                {
                    // ShowDialog blocks until closed, so the box is reverted only afterwards. The
                    // main window must be a WelriRixMainWindow or the cast throws.
                    new NotificationWindow("NotificationWindowParameterNotWritten", true, false, false, System.Windows.Media.Brushes.Tomato) { Owner = Application.Current.MainWindow }.ShowDialog();
                    Util.ListUtil.AddListItem(((WelriRixMainWindow)Application.Current.MainWindow).MessageListBox, Language.LanguageHelper.GetTranslatorBinding("MessageAreaMessageParameterNotWritten"), System.Windows.Media.Brushes.Red, true);
                    UpdateComboBox();
                }
            }
            else
            {
                UpdateComboBox();
            }
        }

        /// <summary>
        /// Attached only while the dropdown is closed. Down, Up, Return and Space open the list
        /// instead of stepping the value. Every key but Tab is marked handled, so a closed box
        /// cannot change its value by keyboard, yet Tab still moves focus.
        /// </summary>
        private void _selection_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if ((e.Key == System.Windows.Input.Key.Down || e.Key == System.Windows.Input.Key.Up || e.Key == System.Windows.Input.Key.Return || e.Key == System.Windows.Input.Key.Space))
            {
                _selection.IsDropDownOpen = true;
            }
            if(e.Key != System.Windows.Input.Key.Tab)
            {
                //don't preview any keys 
                e.Handled = true;
            }
        }

        private void LanguageChanged(object sender, Language.LanguageUpdatedArgs ca)
        {
            // Maybe bug in .NET ComboBox, under rare circumstances the items are
            // not refreshed by the binding changes (maybe because the Binding Values
            // were the same as before) - so we force a refresh by updating the
            // binding: this triggers an ItemsChanged Event, which re-reads the
            // text by (not very 'bindingsmäßig' done) using .ToString)
            int mySelectedIndex = _selection.SelectedIndex;
            _selection.SelectedItem = null;

            // set SelectedItem again only if valid SelectedIndex
            if (mySelectedIndex != -1)
            {
                // Guarded because Items[-1] would throw when nothing was selected.
                _selection.SelectedItem = _selection.Items[mySelectedIndex];
            }
            Changed("Name");
        }

        #region PublicMembers

        /// <summary>
        /// Raises PropertyChanged only when a listener is attached.
        /// </summary>
        private void Changed(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        public Label Symbol
        {
            get { return _symbol; }
        }

        public Label Name
        {
            get { return _name; }
        }

        //for ParameterList
        public ComboBox Selection
        {
            get { return _selection; }
        }

        #endregion

        #region Support methods

        /// <summary>
        /// Focusable is false, so option labels and tooltips never take keyboard focus inside the
        /// combo.
        /// </summary>
        private static Label CreateLabelWithBinding(string myStringToTranslate)
        {
            // use binding so content is automatically translated on language change
            Label myReturnLabel = new Label
            {
                Focusable = false
            };
            myReturnLabel.SetBinding(Label.ContentProperty, Language.LanguageHelper.GetTranslatorBinding(myStringToTranslate));
            return myReturnLabel;
        }

        #endregion

    }
}
