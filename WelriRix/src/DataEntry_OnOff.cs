/*
 * Shows one parameter as a toggle button that is always disabled. Its caption is a translator
 * binding on the parameter's first resource option, and its checked state and background follow
 * the parameter's value. Unless the caller switches events off, value and all-changed
 * notifications from the parameter are posted onto this object's dispatcher to refresh the button.
 * Language changes only raise PropertyChanged for "Value". Every subscription is removed when the
 * parent's clean-up event, passed by reference so this instance can add itself to it, is raised.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using GartarioWCFLibrary.Model;
using WelriRix.Language;

namespace WelriRix
{
    /// <summary>
    /// Class for Generating OnOff-Buttons belonging to Links (Type:ENUM / BOOL).
    /// </summary>
    class DataEntry_OnOff : DispatcherObject
    {
        /// <summary>
        /// Created once and reused. Each re-initialisation restyles this same instance, so the
        /// control handed out by OnOff stays valid.
        /// </summary>
        private ToggleButton _onoff = new ToggleButton();

        #region Interface IPropertyChanged
        /// <summary>
        /// Raised with "Value" after an all-changed notification and after a language change; a
        /// value change alone does not raise it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region member variables

        Param _currentParam;
        String MySubDeviceLocation;
        public object MyParent;
        /// <summary>
        /// When true, the constructor skips the parameter subscriptions and the clean-up handler
        /// skips their removal, so both read this same flag.
        /// </summary>
        bool ExplicitWithoutEvents;

        #endregion

        #region constructor & destructor

        /// <summary>
        /// The clean-up event is taken by ref so that adding MyParent_CleanUp changes the caller's
        /// own delegate. Initialisation runs before any subscription, so the first display comes
        /// from the current value rather than from an event.
        /// </summary>
        public DataEntry_OnOff(Param myParam, String myLocation, object myParent, ref EventHandler myParentCleanUpEvent, bool explicitWithoutEvents = false)
        {
            _currentParam = myParam;
            MySubDeviceLocation = myLocation;
            MyParent = myParent;
            ExplicitWithoutEvents = explicitWithoutEvents;

            InitializeDataEntry_OnOff();

            if (!ExplicitWithoutEvents)
            {
                _currentParam.ParamValueChanged += _currentParam_ParamValueChanged;
                _currentParam.ParamAllChanged += _currentParam_ParamAllChanged;
            }

            App.MyLanguageHandler.LanguageChanged += LanguageChanged;
            myParentCleanUpEvent += MyParent_CleanUp;
        }

        /// <summary>
        /// Mirrors the constructor. The language handler is detached unconditionally because it is
        /// attached unconditionally.
        /// </summary>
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

        private void InitializeDataEntry_OnOff()
        {
            _onoff.IsEnabled = false;
            // Only the first entry of strResourceOptions becomes the caption; an empty collection
            // throws here.
            _onoff.SetBinding(ContentControl.ContentProperty, LanguageHelper.GetTranslatorBinding(_currentParam.strResourceOptions[0]));
            // FindResource throws when the style key cannot be found from the button's resource
            // lookup.
            _onoff.Style = (Style)_onoff.FindResource("ToggleButtonOnOffStyle");

            // Text is greyed only when bActualValue is false and ShowParam also returns false;
            // either one being true gives the normal text colour.
            if (!_currentParam.oProperty.bActualValue && !_currentParam.ShowParam())
            {
                _onoff.Foreground = SystemColors.GrayTextBrush;
            }
            else
            {
                _onoff.Foreground = SystemColors.ControlTextBrush;
            }

            UpdateOnOff();
        }

        #region eventhandler

        /// <summary>
        /// The notification may arrive on any thread, so the helper thread only posts the
        /// re-initialisation to this object's dispatcher and then ends. Changed fires at once,
        /// before the posted work has run.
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
                            InitializeDataEntry_OnOff();
                            UpdateOnOff();
                        }
                        catch (Exception myException)
                        {
                            Console.WriteLine("WPFClient: DataEntry_OnOff (Type:OnOff) Exception: " + myException.Message);
                        }
                    })); // BeginInvoke.
                }); // ThreadStart.
                MyAllParamsChangedDynamicContentThread.Name = _currentParam.strSymbol + "-DynamicContentAllChangedThread:OnOff-" + DateTime.Now.ToString();
                MyAllParamsChangedDynamicContentThread.Start();
            }
            catch (Exception myException)
            {
                Console.WriteLine("WPFClient: DataEntry_OnOff (Type:OnOff) Exception: " + myException.Message);
            }
            Changed("Value");
        }
        /// <summary>
        /// Posts only the value refresh. Unlike the all-changed path, this raises no
        /// PropertyChanged.
        /// </summary>
        void _currentParam_ParamValueChanged(object sender, EventArgs e)
        {
            try
            {
                Thread MyValueChangedDynamicContentThread = new Thread(() =>
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, (System.Action)(() =>
                    { 
                        try
                        {
                            UpdateOnOff();
                        }
                        catch (Exception myException)
                        {
                            Console.WriteLine("WPFClient: DataEntry_OnOff (Type:OnOff) Exception: " + myException.Message);
                        }
                    })); // BeginInvoke.
                }); // ThreadStart.
                MyValueChangedDynamicContentThread.Name = _currentParam.strSymbol + "-DynamicContentValueChangedThread:OnOff-" + DateTime.Now.ToString();
                MyValueChangedDynamicContentThread.Start();
            }
            catch (Exception myException)
            {
                Console.WriteLine("WPFClient: DataEntry_OnOff (Type:OnOff) Exception: " + myException.Message);
            }
        }
        private void UpdateOnOff()
        {
            // Convert.ToBoolean gives false for null, treats a numeric value as true when
            // non-zero, and accepts "True"/"False" strings. Any other string throws; on the event
            // paths that exception is caught and written to the console.
            bool bOnOffValue = Convert.ToBoolean(_currentParam.GetValue());

            _onoff.IsChecked = bOnOffValue;
            // The background comes from MyBrushes for this parameter and is reapplied on every
            // refresh.
            _onoff.Background = MyBrushes.GetBackground(_currentParam);
            
        }

        void LanguageChanged(object sender, LanguageUpdatedArgs ca)
        {
            // Only notifies. The caption already follows the language through its translator
            // binding.
            Changed("Value");
        }
        
        #region PropertyChanged
        private void Changed(String propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #endregion
        /// <summary>
        /// The single button instance to place in the layout; it is never replaced.
        /// </summary>
        public ToggleButton OnOff
        {
            get
            {
                return _onoff;
            }
        }
    }
}
