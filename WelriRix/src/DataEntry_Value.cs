/*
 * Presents one parameter's value in a TextBoxWithUnit. The text is greyed and the unit label
 * disabled when the parameter neither has an actual value nor passes ShowParam, and the background
 * is tinted when the parameter is flagged as changed. Unless the caller switches events off,
 * parameter notifications are posted onto this object's dispatcher to re-apply that styling or
 * refresh the text, and each of these paths raises PropertyChanged for "Value". A language change
 * refreshes the text when a value is present. The parent's clean-up event, passed by reference,
 * detaches every subscription.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using GartarioWCFLibrary.Model;
using WelriRix.Language;

namespace WelriRix
{
    class DataEntry_Value : DispatcherObject
    {
        /// <summary>
        /// Must exist before InitializeDataEntry_Value runs, since that method styles its
        /// ParamTextBox and ParamUnitLabel.
        /// </summary>
        private TextBoxWithUnit _value;

        #region Interface IPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region member variables

        Param _currentParam;
        String MySubDeviceLocation;
        public object MyParent;
        /// <summary>
        /// When true, neither the constructor subscribes nor the clean-up handler unsubscribes the
        /// parameter events; the language subscription is unaffected.
        /// </summary>
        bool ExplicitWithoutEvents;

        #endregion

        #region constructor & destructor

        /// <summary>
        /// The order matters: the text box is built, then styled, and only then are events
        /// attached, so the first display reflects the current parameter state.
        /// </summary>
        public DataEntry_Value(Param myParam, string myLocation, object myParent, ref EventHandler myParentCleanUpEvent, bool explicitWithoutEvents = false)
        {
            _currentParam = myParam;
            MySubDeviceLocation = myLocation;
            MyParent = myParent;
            ExplicitWithoutEvents = explicitWithoutEvents;

            _value = new TextBoxWithUnit(_currentParam, false, TextBoxWithUnit.TextBoxWithUnitType.VALUE);

            InitializeDataEntry_Value();

            if (!ExplicitWithoutEvents)
            {
                _currentParam.ParamValueChanged += _currentParam_ParamValueChanged;
                _currentParam.ParamAllChanged += _currentParam_ParamAllChanged;
            }

            App.MyLanguageHandler.LanguageChanged += LanguageChanged;
            myParentCleanUpEvent += MyParent_CleanUp;
        }

        void MyParent_CleanUp(object sender, EventArgs e)
        {
            if (!ExplicitWithoutEvents)
            {
                _currentParam.ParamValueChanged -= _currentParam_ParamValueChanged;
                _currentParam.ParamAllChanged -= _currentParam_ParamAllChanged;
            }

            App.MyLanguageHandler.LanguageChanged -= LanguageChanged;
        }

        #endregion
        
        private void InitializeDataEntry_Value()
        {
            // Greyed only when both bActualValue is false and ShowParam returns false. The unit
            // label is disabled and enabled together with that choice, so the two always agree.
            if (!_currentParam.oProperty.bActualValue && !_currentParam.ShowParam())
            {
                _value.ParamTextBox.Foreground = SystemColors.GrayTextBrush;
                _value.ParamUnitLabel.IsEnabled = false;
            }
            else
            {
                _value.ParamTextBox.Foreground = SystemColors.ControlTextBrush;
                _value.ParamUnitLabel.IsEnabled = true;
            }

            // Without a unit resource, the unit label keeps whatever content TextBoxWithUnit gave
            // it. With one, a new translator-bound Label replaces that content on every
            // re-initialisation.
            if (_currentParam.strResourceUnit != null)
            {
                _value.ParamUnitLabel.Content = CreateLabelWithBinding(_currentParam.strResourceUnit);
            }

            // Only ever sets the changed background. When bChanged is false, this method leaves
            // the current background as it is.
            if (_currentParam.bChanged)
            {
                _value.Background = MyBrushes.GetBackgroundChanged(_currentParam);
            }
        }
        
        #region eventhandler

        /// <summary>
        /// Re-applies the styling and then refreshes the text on the dispatcher; the helper thread
        /// only posts the work. Changed fires before the posted work has run.
        /// </summary>
        void _currentParam_ParamAllChanged(object sender, EventArgs e)
        {
            try
            {
                Thread MyAllParamsChangedDynamicContentThread = new Thread(() =>
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, (System.Action)(() =>
                    {
                        try
                        {
                            InitializeDataEntry_Value();
                            _value.UpdateValueTextBox();

                        }
                        catch (Exception myException)
                        {
                            Console.WriteLine("WPFClient: DataEntry_Value (Type:Value) Exception: " + myException.Message);
                        }
                    })); // BeginInvoke.
                }); // ThreadStart.
                MyAllParamsChangedDynamicContentThread.Name = _currentParam.strSymbol + "-DynamicContentAllChangedThread:TextBox-" + DateTime.Now.ToString();
                MyAllParamsChangedDynamicContentThread.Start();
            }
            catch (Exception myException)
            {
                Console.WriteLine("WPFClient: DataEntry_Value (Type:Value) Exception: " + myException.Message);
            }
            Changed("Value");
        }
        /// <summary>
        /// Here the try surrounds the BeginInvoke call on the helper thread rather than the posted
        /// refresh itself. As on the all-changed path, "Value" is raised immediately.
        /// </summary>
        void _currentParam_ParamValueChanged(object sender, EventArgs e)
        {
            try
            {
                Thread MyValueChangedDynamicContentThread = new Thread(() =>
                {
                    try
                    {
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, (System.Action)(() =>
                        {
                            _value.UpdateValueTextBox();
                        })); // BeginInvoke.
                    }
                    catch (Exception myException)
                    {
                        Console.WriteLine("WPFClient: DataEntry_Value (Type:TextBox) Exception: " + myException.Message);
                    }
                }); // ThreadStart.
                MyValueChangedDynamicContentThread.Name = _currentParam.strSymbol + "-DynamicContentValueChangedThread:TextBox-" + DateTime.Now.ToString();
                MyValueChangedDynamicContentThread.Start();
            }
            catch (Exception myException)
            {
                Console.WriteLine("WPFClient: DataEntry_Value (Type:TextBox) Exception: " + myException.Message);
            }
            Changed("Value");
        }
        
        /// <summary>
        /// Runs on whatever thread raises LanguageChanged and touches the text box directly. The
        /// text is rebuilt only when GetValue is non-null, so the displayed text is left unchanged
        /// while the value is null, but Changed always fires.
        /// </summary>
        void LanguageChanged(object sender, LanguageUpdatedArgs ca)
        {
            if (_currentParam.GetValue() != null)
            {
                _value.UpdateValueTextBox();
            }
            Changed("Value");
        }

        #region helper functions
        /// <summary>
        /// Each call creates a new Label whose content is bound through LanguageHelper to the given
        /// key, so the label retranslates by itself.
        /// </summary>
        private static System.Windows.Controls.Label CreateLabelWithBinding(string myStringToTranslate)
        {
            System.Windows.Controls.Label tempLabelWithBinding = new System.Windows.Controls.Label();
            tempLabelWithBinding.SetBinding(System.Windows.Controls.ContentControl.ContentProperty, LanguageHelper.GetTranslatorBinding(myStringToTranslate));
            return tempLabelWithBinding;
        }
        #endregion

        #region PropertyChanged
        /// <summary>
        /// Public, so code outside this class can raise PropertyChanged too. Nothing happens when
        /// no handler is attached.
        /// </summary>
        public void Changed(String propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// The same TextBoxWithUnit instance for the object's whole life; handlers update it in
        /// place.
        /// </summary>
        public TextBoxWithUnit Value
        {
            get
            {
                return _value;
            }
        }
    }

}
