/*
 * Builds a row for a two-state parameter: a symbol label, a translated name label and a
 * ToggleButton that is checked when the value is non-zero. A click compares the new toggle state
 * with the model and, if they differ, writes 1 or 0 through ModelAccessWrapper.WriteParam on the
 * UI thread. The result then decides between a changed background, a silent revert and an error
 * dialog. There is no edit mode here: each model value change reapplies the toggle state directly.
 * The owner's clean-up event detaches every subscription.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using GartarioWCFLibrary.Model;

namespace WelriRix
{
    /// <summary>
    /// The DispatcherObject base provides the Dispatcher of the creating thread, through which all
    /// UI updates and writes run.
    /// </summary>
    class DataRow_OnOff : DispatcherObject
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private Label _symbol;
        private Label _name;
        private ToggleButton _onoff = new ToggleButton();

        private Param _currentParam = null;
        private string MySubDeviceLocation = null;
        private Object MyParent = null;
        private Boolean IsExplicitReadOnly;

        /// <summary>
        /// With explicitReadOnly set, Click is never attached, so the toggle cannot start a write.
        /// </summary>
        public DataRow_OnOff(Param myParam, string myLocation, Object myParent, ref System.EventHandler myParentCleanUpEvent, Boolean explicitReadOnly = false)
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

            // Runs before subscribing so the toggle is styled and set before any model event
            // arrives.
            InitializeDataRow_OnOff();

            _currentParam.ParamValueChanged += new EventHandler(_currentParam_ParamValueChanged);
            _currentParam.ParamAllChanged += new EventHandler(_currentParam_ParamAllChanged);
            if (!IsExplicitReadOnly)
            {
                _onoff.Click += new RoutedEventHandler(_onoff_Click);
            }
			// The ref parameter adds the handler to the caller's own event field.
			myParentCleanUpEvent += MyParent_CleanUp;
            App.MyLanguageHandler.LanguageChanged += LanguageChanged;
		}

		/// <summary>
		/// Mirrors the constructor, including the condition on explicit read-only for the Click
		/// handler.
		/// </summary>
		private void MyParent_CleanUp(Object sender, EventArgs e)
		{
			_currentParam.ParamValueChanged -= new EventHandler(_currentParam_ParamValueChanged);
			_currentParam.ParamAllChanged -= new EventHandler(_currentParam_ParamAllChanged);
            if (!IsExplicitReadOnly)
            {
                _onoff.Click -= new RoutedEventHandler(_onoff_Click);
			}
			App.MyLanguageHandler.LanguageChanged -= LanguageChanged;
		}

		private void InitializeDataRow_OnOff()
        {
            _onoff.Focusable = true;
            // Label.ContentProperty is the inherited ContentControl.ContentProperty, so this binds
            // the toggle's caption to the first option's translation. The caption does not change
            // with the state.
            _onoff.SetBinding(Label.ContentProperty, Language.LanguageHelper.GetTranslatorBinding(_currentParam.strResourceOptions[0]));
            // FindResource throws when no resource with this key is reachable from the toggle.
            _onoff.Style = (Style)_onoff.FindResource("ToggleButtonOnOffStyle");
            UpdateOnOff();
        }

        /// <summary>
        /// Changed("Value") is raised synchronously, before the queued re-initialisation runs on
        /// the UI thread.
        /// </summary>
        private void _currentParam_ParamAllChanged(object sender, EventArgs e)
        {
            try
            {
                // The helper thread only queues the work with BeginInvoke and ends, so the model's
                // event call does not wait.
                System.Threading.Thread myAllChangedThread = new System.Threading.Thread(delegate ()
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate ()
                    {

                        try
                        {
                            InitializeDataRow_OnOff();
                        }
                        catch (Exception myEx)
                        {
							Console.WriteLine("WPFClient: DataRow_OnOff (Type:OnOff) Exception: " + myEx.Message);
                        }
                    });
                });
                myAllChangedThread.Name = "WPFClientAllChangedThread: OnOff with Symbol " + _currentParam.strSymbol;
                myAllChangedThread.Start();
            }
            catch (Exception myEx)
            {
                Console.WriteLine("WPFClient: DataRow_OnOff (Type:OnOff) Exception: " + myEx.Message);
            }

            Changed("Value");
		}

        /// <summary>
        /// No edit guard here: every model change overwrites the toggle, even right after a click.
        /// </summary>
        private void _currentParam_ParamValueChanged(object sender, EventArgs e)
        {
            System.Threading.Thread myValueChangedThread = new System.Threading.Thread(delegate ()
            {
                // Invoke blocks only the helper thread until the update has run on the UI thread.
                Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate ()
                {
                    UpdateOnOff();
                });
            });

            myValueChangedThread.Name = "WPFClientValueChangedThread: OnOff";
            myValueChangedThread.Start();
        }

        private void UpdateOnOff()
        {
            // Convert.ToBoolean maps 0 to unchecked and any non-zero value, such as 5, to checked.
            _onoff.IsChecked = Convert.ToBoolean(_currentParam.GetValue());

            // A non-writable parameter without the debug override or explicit read-only is grey
            // and disabled; explicit read-only keeps the normal colour but is disabled.
            if (!_currentParam.oProperty.bCanWrite && !App.EditAllParamsDebugSwitch && !IsExplicitReadOnly) // ReadOnly
            {
                _onoff.Foreground = SystemColors.GrayTextBrush;
                _onoff.IsEnabled = false;
            }
            else // Editable
            {
                _onoff.Foreground = SystemColors.ControlTextBrush;
                _onoff.IsEnabled = !IsExplicitReadOnly;
            }

            _onoff.Background = MyBrushes.GetBackground(_currentParam);
        }

        private void _onoff_Click(object sender, RoutedEventArgs e)
        {
            // ToggleButton flips IsChecked before raising Click, so IsChecked is already the
            // requested state. Checking a parameter whose value is 0 compares 1 with 0 and starts
            // a write. Equal values simply resync the toggle.
            if (Convert.ToUInt64(_onoff.IsChecked) != (ulong)_currentParam.GetValue())
            {
                System.Threading.Thread myWriteParamThread = new System.Threading.Thread(delegate ()
                {
                    Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate ()
                    {
                        WriteParamToModel();
                    });
                });

                myWriteParamThread.Name = "WPFClientWriteParamThread: OnOff";
                myWriteParamThread.Start();
            }
            else
            {
                UpdateOnOff();
            }

            // Marked handled so the Click does not bubble on to ancestor elements.
            e.Handled = true;
        }

        private void WriteParamToModel()
        {
            // The value written comes from the toggle's current IsChecked, read when the queued
            // call runs.
            ReturnCode myReturnValue;
            try
            {
                myReturnValue = ModelAccessWrapper.WriteParam(MySubDeviceLocation, _currentParam.oLink, Convert.ToUInt64(_onoff.IsChecked));
            }
            catch
            {
                // Any exception is treated as a lost device and ends in the error branch.
                myReturnValue = ReturnCode.G_DeviceLost;
            }
            
			if (myReturnValue == ReturnCode.SS_NoError)
            {
                Changed("OnOff");
                _onoff.Background = MyBrushes.GetBackgroundChanged(_currentParam);
            }
            else if(myReturnValue == ReturnCode.DH_ParamLockedByDevice || myReturnValue == ReturnCode.SH_ParamMaximumExceeded)
            {
                UpdateOnOff();
            }
            else
            {
                // The modal notification comes first, then the message-list entry, then the toggle
                // is reset; the cast requires the main window to be a WelriRixMainWindow.
                new NotificationWindow("NotificationWindowParameterNotWritten", true, false, false, System.Windows.Media.Brushes.Tomato) { Owner = Application.Current.MainWindow }.ShowDialog();
                Util.ListUtil.AddListItem(((WelriRixMainWindow)Application.Current.MainWindow).MessageListBox, Language.LanguageHelper.GetTranslatorBinding("MessageAreaMessageParameterNotWritten"), System.Windows.Media.Brushes.Red, true);            
                UpdateOnOff();
            }
        }

        /// <summary>
        /// The labels retranslate through their bindings, so only listeners are notified.
        /// </summary>
        private void LanguageChanged(object sender, Language.LanguageUpdatedArgs ca)
        {
            Changed("Name");
        }

        #region PublicMembers

        /// <summary>
        /// Raises PropertyChanged with "Value", "OnOff" or "Name" when a listener is attached.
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
        public ToggleButton OnOff
        {
            get { return _onoff; }
        }

        #endregion

        #region Support methods

        /// <summary>
        /// The binding keeps the tooltip and name text in step with the current language.
        /// </summary>
        private static Label CreateLabelWithBinding(string myStringToTranslate)
        {
            // use binding so content is automatically translated on language change
            Label myReturnLabel = new Label();
            myReturnLabel.SetBinding(Label.ContentProperty, Language.LanguageHelper.GetTranslatorBinding(myStringToTranslate));
            return myReturnLabel;
        }

        #endregion

    }
}
