/*
 * Builds a display-only row: a symbol label, a translated name label and a third label that shows
 * the translated text of the parameter's first option string. The third label is not tied to the
 * parameter value. Model events only reapply that translation, the enabled state and the
 * background on the UI thread. There is no write path; the owner's clean-up event detaches the
 * parameter and language subscriptions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using GartarioWCFLibrary.Model;

namespace WelriRix
{
    /// <summary>
    /// The DispatcherObject base provides the Dispatcher of the creating thread, which the
    /// model-event handlers use for UI work.
    /// </summary>
    class DataRow_InfoSelection : DispatcherObject
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private Label _symbol;
        private Label _name;
        private Label _infoselection = new Label();

        private Param _currentParam = null;
        private string MySubDeviceLocation;
        private Object MyParent = null;
        bool IsExplicitReadOnly;

        /// <summary>
        /// The clean-up event is passed by ref so the row adds MyParent_CleanUp to the caller's own
        /// event field.
        /// </summary>
        public DataRow_InfoSelection(Param myParam, string myLocation, Object myParent, ref System.EventHandler myParentCleanUpEvent, Boolean explicitReadOnly = false)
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

            // Runs before the parameter events are subscribed, so the label is set up before any
            // handler touches it.
            InitializeDataRow_InfoSelection();

            _currentParam.ParamValueChanged += new EventHandler(_currentParam_ParamValueChanged);
            _currentParam.ParamAllChanged += new EventHandler(_currentParam_ParamAllChanged);

            myParentCleanUpEvent += MyParent_CleanUp;
            
            App.MyLanguageHandler.LanguageChanged += LanguageChanged;
		}

		/// <summary>
		/// Detaches only the three subscriptions made in the constructor; no control handlers exist
		/// here.
		/// </summary>
		private void MyParent_CleanUp(Object sender, EventArgs e)
		{
			_currentParam.ParamValueChanged -= new EventHandler(_currentParam_ParamValueChanged);
			_currentParam.ParamAllChanged -= new EventHandler(_currentParam_ParamAllChanged);
			App.MyLanguageHandler.LanguageChanged -= LanguageChanged;
		}

		/// <summary>
		/// Called from the constructor and on each ParamAllChanged; it sets the same properties
		/// each time, so repeated calls do not add state.
		/// </summary>
		private void InitializeDataRow_InfoSelection()
        {
            _infoselection.Focusable = true;
            _infoselection.VerticalAlignment = VerticalAlignment.Stretch;
            _infoselection.HorizontalAlignment = HorizontalAlignment.Stretch;
            _infoselection.VerticalContentAlignment = VerticalAlignment.Center;

            System.Windows.Media.BrushConverter myColorConverter = new System.Windows.Media.BrushConverter();

            _infoselection.BorderBrush = (System.Windows.Media.Brush)myColorConverter.ConvertFrom("#99999999");
            // This label has the full-width border on its right edge; the symbol label has it on
            // its left.
            _infoselection.BorderThickness = new System.Windows.Thickness(0.5, 1, 1, 1);

            UpdateInfoSelection();
        }

        /// <summary>
        /// Changed("Value") is raised synchronously here, before the queued re-initialisation has
        /// run on the UI thread.
        /// </summary>
        private void _currentParam_ParamAllChanged(object sender, EventArgs e)
        {
            try
            {
                // The helper thread only queues the work with BeginInvoke, so the model's event
                // call returns at once.
                System.Threading.Thread myAllChangedThread = new System.Threading.Thread(delegate ()
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate ()
                    {
                        try
                        {
                            InitializeDataRow_InfoSelection();                            
                        }
                        catch (Exception myEx)
                        {
							Console.WriteLine("WPFClient: DataRow_InfoSelection (Type:InfoSelection) Exception: " + myEx.Message);
                        }
                    });
                });

                myAllChangedThread.Name = "WPFClientAllChangedThread: InfoSelection with Symbol " + _currentParam.strSymbol;
                myAllChangedThread.Start();
            }
            catch (Exception myEx)
            {
                Console.WriteLine("WPFClient: DataRow_InfoSelection (Type:InfoSelection) Exception: " + myEx.Message);
            }

            Changed("Value");
        }

        /// <summary>
        /// The handler returns once the helper thread starts; Invoke then blocks only that helper
        /// until UpdateInfoSelection has run on the UI thread.
        /// </summary>
        private void _currentParam_ParamValueChanged(object sender, EventArgs e)
        {
            System.Threading.Thread myValueChangedThread = new System.Threading.Thread(delegate ()
            {
                Dispatcher.Invoke(DispatcherPriority.Normal, (Action)delegate ()
                {
                    UpdateInfoSelection();
                });
            });

            myValueChangedThread.Name = "WPFClientValueChangedThread: InfoSelection";
            myValueChangedThread.Start();
        }

        /// <summary>
        /// Requires strResourceOptions to hold at least one entry. Index 0 is used whatever the
        /// value is, and SetBinding replaces the previous binding.
        /// </summary>
        private void UpdateInfoSelection()
        {
            _infoselection.SetBinding(Label.ContentProperty, Language.LanguageHelper.GetTranslatorBinding(_currentParam.strResourceOptions[0]));

            // A non-writable parameter without the debug override or explicit read-only is grey
            // and disabled; explicit read-only keeps the normal colour but is disabled.
            if (!_currentParam.oProperty.bCanWrite && !App.EditAllParamsDebugSwitch && !IsExplicitReadOnly) // ReadOnly
            {
                _infoselection.Foreground = SystemColors.GrayTextBrush;
                _infoselection.IsEnabled = false;
            }
            else // Editable
            {
                _infoselection.Foreground = SystemColors.ControlTextBrush;
                _infoselection.IsEnabled = !IsExplicitReadOnly;
            }
            _infoselection.Background = MyBrushes.GetBackground(_currentParam);
        }

        /// <summary>
        /// The labels retranslate through their bindings, so only listeners are notified.
        /// </summary>
        private void LanguageChanged(object sender, Language.LanguageUpdatedArgs ca)
        {
            Changed("Name");
        }

        #region PublicMembers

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
        public Label InfoSelection
        {
            get { return _infoselection; }
        }

        #endregion

        #region Support methods

        /// <summary>
        /// The binding keeps the content in step with the current language without further calls.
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
