/*
 * Shows one option text chosen by a parameter's current value in a bordered, read-only Label. The
 * constructor styles the label, fills it through UpdateComboBox, and then subscribes to the
 * parameter's value and all-changed events. Both handlers start a thread that only queues
 * UpdateComboBox onto this object's dispatcher. A language change only raises PropertyChanged,
 * since the content is bound through a translator binding. The parent's cleanup event removes
 * these subscriptions.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using GartarioWCFLibrary.Model;
using WelriRix.Language;

namespace WelriRix
{
    class DataEntry_ComboBox : DispatcherObject
    {
        private Label _selection;
        private Param _currentParam;
        private string MySubDeviceLocation;
        public Object MyParent;
        /// <summary>
        /// When true, the parameter's change events are not attached, so the label keeps its first
        /// value.
        /// </summary>
        private Boolean ExplicitWithoutEvents;

        public DataEntry_ComboBox(Param myParam, string myLocation, Object myParent, ref EventHandler myParentCleanUpEvent, bool explicitWithoutEvents = false)
        {
            _currentParam = myParam;
            MySubDeviceLocation = myLocation;
            this.MyParent = myParent;
            this.ExplicitWithoutEvents = explicitWithoutEvents;

            _selection = new Label();
            _selection.VerticalAlignment = VerticalAlignment.Stretch;
            _selection.HorizontalAlignment = HorizontalAlignment.Stretch;
            _selection.VerticalContentAlignment = VerticalAlignment.Center;

            var converter = new System.Windows.Media.BrushConverter();
            // The border brush is parsed from an ARGB hex string by BrushConverter.
            var brush = (Brush)converter.ConvertFrom("#99999999");
            _selection.BorderBrush = brush;
            // Thickness runs left, top, right, bottom, so the left edge is half as thick as the
            // others.
            _selection.BorderThickness = new Thickness(0.5, 1, 1, 1);

            // The foreground is set only here; later updates change just the content and
            // background.
            if (!_currentParam.oProperty.bActualValue && !_currentParam.ShowParam())
            {
                _selection.Foreground = SystemColors.GrayTextBrush; //Grey
            }
            else
            {
                _selection.Foreground = SystemColors.ControlTextBrush; //Black
            }

            UpdateComboBox();

            if (!this.ExplicitWithoutEvents)
            {
                _currentParam.ParamValueChanged += new EventHandler(_currentParam_ParamValueChanged);
                _currentParam.ParamAllChanged += new EventHandler(_currentParam_ParamAllChanged);
            }

            App.MyLanguageHandler.LanguageChanged += LanguageChanged;

            // Passed by ref so that the += reaches the caller's delegate field, which then calls
            // MyParent_CleanUp.
            myParentCleanUpEvent += MyParent_CleanUp;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void MyParent_CleanUp(object sender, EventArgs e)
        {
            if (!this.ExplicitWithoutEvents)
            {
                // A new delegate for the same method and target compares equal, so this removes
                // the handler added in the constructor.
                _currentParam.ParamValueChanged -= new EventHandler(_currentParam_ParamValueChanged);
                _currentParam.ParamAllChanged -= new EventHandler(_currentParam_ParamAllChanged);
            }

            App.MyLanguageHandler.LanguageChanged -= LanguageChanged;
        }

        private void _currentParam_ParamAllChanged(object sender, EventArgs e)
        {
            try
            {
                Thread dynamicContentAllChangedThread = new Thread(new ThreadStart(delegate ()
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate ()
                    {
                        UpdateComboBox();
                    });
                }));

                dynamicContentAllChangedThread.Name = _currentParam.strSymbol + "-DynamicContentAllChangedThread:ComboBox-" + DateTime.Now.ToString();
                dynamicContentAllChangedThread.Start();
            }
            catch (Exception exc)
            {
                System.Console.WriteLine("WPFClient: DataEntry_ComboBox (Type:ComboBox) Exception: " + exc.Message);
            }

            // Raised right away, before the queued UpdateComboBox has run on the dispatcher.
            Changed("Value");
        }

        private void _currentParam_ParamValueChanged(object sender, EventArgs e)
        {
            try
            {
                Thread dynamicContentValueChangedThread = new Thread(new ThreadStart(delegate ()
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate ()
                    {
                        UpdateComboBox();
                    });
                }));

                dynamicContentValueChangedThread.Name = _currentParam.strSymbol + "-DynamicContentValueChangedThread:ComboBox-" + DateTime.Now.ToString();
                dynamicContentValueChangedThread.Start();
            }
            catch (Exception exc)
            {
                System.Console.WriteLine("WPFClient: DataEntry_ComboBox (Type:ComboBox) Exception: " + exc.Message);
            }
        }

        private void UpdateComboBox()
        {
            // The value is used as an index into the option texts: a value of 2 shows
            // strResourceOptions[2] translated. A value outside the list throws.
            _selection.SetBinding(ContentControl.ContentProperty, LanguageHelper.GetTranslatorBinding(_currentParam.strResourceOptions[(int)Convert.ToInt64(_currentParam.GetValue())]));

            _selection.Background = MyBrushes.GetBackground(_currentParam);
        }


        private void LanguageChanged(object sender, LanguageUpdatedArgs ca)
        {
            // The content already follows the language through its binding; this only notifies
            // listeners.
            Changed("Value");
        }

        private void Changed(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public Label Selection
        {
            get
            {
                return _selection;
            }
        }
    }
}
