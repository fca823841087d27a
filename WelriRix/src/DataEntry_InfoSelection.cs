/*
 * Shows the first option text of a parameter in a bordered, read-only Label, whatever the
 * parameter's value is. InitializeDataEntry_InfoSelection styles the label and fills it through
 * UpdateInfoSelection. The parameter's value and all-changed events start a thread that only
 * queues the refresh onto this object's dispatcher. The parent's cleanup event removes the change
 * and language subscriptions.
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
    class DataEntry_InfoSelection : DispatcherObject
    {
        private Label _infoselection = new Label();
        private Param _currentParam;
        private string MySubDeviceLocation;
        public Object MyParent;
        /// <summary>
        /// When true, the parameter's change events are not attached, so the text and background
        /// stay as first built.
        /// </summary>
        private Boolean ExplicitWithoutEvents;
        public DataEntry_InfoSelection(Param myParam, string myLocation, Object myParent, ref EventHandler myParentCleanUpEvent, bool explicitWithoutEvents = false)
        {
            _currentParam = myParam;
            MySubDeviceLocation = myLocation;
            this.MyParent = myParent;
            this.ExplicitWithoutEvents = explicitWithoutEvents;

            // Styling and content are set before the events are attached.
            InitializeDataEntry_InfoSelection();

            if (!this.ExplicitWithoutEvents)
            {
                _currentParam.ParamValueChanged += new EventHandler(_currentParam_ParamValueChanged);
                _currentParam.ParamAllChanged += new EventHandler(_currentParam_ParamAllChanged);
            }

            App.MyLanguageHandler.LanguageChanged += LanguageChanged;

            // The ref parameter lets += replace the caller's delegate, so the caller's cleanup
            // event reaches MyParent_CleanUp.
            myParentCleanUpEvent += MyParent_CleanUp;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void MyParent_CleanUp(object sender, EventArgs e)
        {
            if (!this.ExplicitWithoutEvents)
            {
                // Delegate equality matches target and method, so these new delegates remove the
                // ones added in the constructor.
                _currentParam.ParamValueChanged -= new EventHandler(_currentParam_ParamValueChanged);
                _currentParam.ParamAllChanged -= new EventHandler(_currentParam_ParamAllChanged);
            }

            App.MyLanguageHandler.LanguageChanged -= LanguageChanged;
        }

        private void InitializeDataEntry_InfoSelection()
        {
            _infoselection.VerticalAlignment = VerticalAlignment.Stretch;
            _infoselection.HorizontalAlignment = HorizontalAlignment.Stretch;
            _infoselection.VerticalContentAlignment = VerticalAlignment.Center;

            var converter = new System.Windows.Media.BrushConverter();
            // BrushConverter parses the ARGB hex string into the border brush.
            var brush = (Brush)converter.ConvertFrom("#99999999");
            _infoselection.BorderBrush = brush;
            _infoselection.BorderThickness = new Thickness(0.5, 1, 1, 1);

            // Grey is used only when the parameter has neither an actual value nor ShowParam
            // returning true.
            if (!_currentParam.oProperty.bActualValue && !_currentParam.ShowParam())
            {
                _infoselection.Foreground = SystemColors.GrayTextBrush; //Grey
            }
            else
            {
                _infoselection.Foreground = SystemColors.ControlTextBrush; //Black
            }

            UpdateInfoSelection();
        }

        private void _currentParam_ParamAllChanged(object sender, EventArgs e)
        {
            try
            {
                Thread dynamicContentAllChangedThread = new Thread(new ThreadStart(delegate ()
                {
                    // Only the all-changed path re-runs styling, so a changed ShowParam or
                    // bActualValue updates the foreground here and not on a plain value change.
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate ()
                    {
                        try
                        {
                            InitializeDataEntry_InfoSelection();
                            UpdateInfoSelection();
                        }
                        catch (Exception exc)
                        {
                            System.Console.WriteLine("WPFClient: DataEntry_InfoSelection (Type:InfoSelection) Exception: " + exc.Message);
                        }
                    });
                }));

                dynamicContentAllChangedThread.Name = _currentParam.strSymbol + "-DynamicContentAllChangedThread:InfoSelection-" + DateTime.Now.ToString();
                dynamicContentAllChangedThread.Start();
            }
            catch (Exception exc)
            {
                System.Console.WriteLine("WPFClient: DataEntry_InfoSelection (Type:InfoSelection) Exception: " + exc.Message);
            }

            // Fires before the queued refresh has run on the dispatcher.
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
                        UpdateInfoSelection();
                    });
                }));

                // The thread name joins the parameter symbol with the current time, marking which
                // parameter and event started it.
                dynamicContentValueChangedThread.Name = _currentParam.strSymbol + "-DynamicContentValueChangedThread:InfoSelection-" + DateTime.Now.ToString();
                dynamicContentValueChangedThread.Start();
            }
            catch (Exception exc)
            {
                System.Console.WriteLine("WPFClient: DataEntry_InfoSelection (Type:InfoSelection) Exception: " + exc.Message);
            }
        }

        private void UpdateInfoSelection()
        {
            // Always option 0, so the text is independent of the value. An empty option list
            // throws here.
            _infoselection.SetBinding(ContentControl.ContentProperty, LanguageHelper.GetTranslatorBinding(_currentParam.strResourceOptions[0]));

            // The background is recomputed on every refresh, which is what a plain value change
            // visibly updates.
            _infoselection.Background = MyBrushes.GetBackground(_currentParam);
        }

        private void LanguageChanged(object sender, LanguageUpdatedArgs ca)
        {
            // The text is already language-bound; this only raises PropertyChanged for Value.
            Changed("Value");
        }

        private void Changed(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public Label InfoSelection
        {
            get
            {
                return _infoselection;
            }
        }
    }
}
