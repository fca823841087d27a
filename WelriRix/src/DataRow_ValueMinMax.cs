/*
 * Builds one table row for a parameter that has a value plus a minimum and maximum, made of two
 * labels and three TextBoxWithUnit controls, and keeps that row in step with the parameter. The
 * constructor lays out the labels, runs the initializer, and subscribes to the parameter's
 * value-changed and all-changed events, the language event and the parent's cleanup event. Cleanup
 * removes the first three subscriptions. A value change refreshes the value box, or, while the
 * user is editing it, shows a gold popup for three seconds instead of overwriting the input. An
 * all-changed event discards the popup and timer and reruns the initializer, and every handler
 * posts its UI work to the row's Dispatcher from a new thread.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using WelriRix.Language;
using GartarioWCFLibrary.Model;


namespace WelriRix
{
    /// <summary>
    /// Deriving from DispatcherObject ties Dispatcher to the thread that created the row, so
    /// BeginInvoke and Invoke calls from worker threads land on that thread.
    /// </summary>
    class DataRow_ValueMinMax : DispatcherObject
    {
        private Label _symbol;
        private Label _name;
        private TextBoxWithUnit _value;
        private TextBoxWithUnit _min;
        private TextBoxWithUnit _max;
        private Param _currentParam;
        private string MySubDeviceLocation;
        private object MyParent;
        private Popup valueChangedPopUp;
        private DispatcherTimer popupTimer;

        /// <summary>
        /// When true, the value box is created non-editable whatever the write rights are, it is
        /// not bold, and it skips the grey styling used for rows that cannot be written.
        /// </summary>
        private bool IsExplicitReadOnly;

        /// <summary>
        /// The handlers in this class raise it through Changed, always with "Value".
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// myParentCleanUpEvent is taken by ref because delegates are immutable: the += at the end
        /// must replace the caller's own delegate, or the subscription would land on a local copy
        /// and cleanup would never run.
        /// </summary>
        public DataRow_ValueMinMax(Param myParam, string myLocation, object myParent, ref EventHandler myParentCleanUpEvent, bool explicitReadOnly = false)
        {
            //Assign Parameters
            _currentParam = myParam;
            MySubDeviceLocation = myLocation;
            this.MyParent = myParent;
            IsExplicitReadOnly = explicitReadOnly;

            //Assign Values of Row
            _symbol = new Label();
            _symbol.VerticalAlignment = VerticalAlignment.Stretch;
            _symbol.HorizontalAlignment = HorizontalAlignment.Stretch;
            _symbol.VerticalContentAlignment = VerticalAlignment.Center;
            BrushConverter converter = new BrushConverter();
            _symbol.BorderBrush = (Brush)converter.ConvertFrom("#99999999");
            _symbol.BorderThickness = new Thickness(1.0, 1.0, 0.5, 1.0);

            // With DebugVersionSwitch on, the resource string of oLink is shown before the symbol.
            _symbol.Content = (App.DebugVersionSwitch ? _currentParam.oLink.GetResourceString() + " " : "") + _currentParam.strSymbol;
            // Tooltips are labels with a translator binding rather than fixed text.
            _symbol.ToolTip = CreateLabelWithBinding(_currentParam.strResourceToolTip);

            _symbol.IsTabStop = false;

            _name = CreateLabelWithBinding(_currentParam.strResourceName);
            _name.ToolTip = CreateLabelWithBinding(_currentParam.strResourceToolTip);
            _name.VerticalAlignment = VerticalAlignment.Stretch;
            _name.HorizontalAlignment = HorizontalAlignment.Stretch;
            _name.VerticalContentAlignment = VerticalAlignment.Center;
            _name.BorderBrush = (Brush)converter.ConvertFrom("#99999999");
            _name.BorderThickness = new Thickness(0.5, 1.0, 0.5, 1.0);

            _name.IsTabStop = false;

            // Runs after _currentParam and IsExplicitReadOnly are set, because the initializer
            // reads both; on this first call all three boxes are still null, so it creates them.
            InitializeDataRow_ValueMinMax();

            _currentParam.ParamValueChanged += _currentParam_ParamValueChanged;
            _currentParam.ParamAllChanged += _currentParam_ParamAllChanged;

            App.MyLanguageHandler.LanguageChanged += LanguageChanged;

            myParentCleanUpEvent += MyParent_CleanUp;
        }

        /// <summary>
        /// After this runs, the parameter and the language handler no longer call into the row.
        /// </summary>
        private void MyParent_CleanUp(object sender, EventArgs e)
        {
            _currentParam.ParamValueChanged -= _currentParam_ParamValueChanged;
            _currentParam.ParamAllChanged -= _currentParam_ParamAllChanged;

            App.MyLanguageHandler.LanguageChanged -= LanguageChanged;
        }

        /// <summary>
        /// Initializes the row for ValueMinMax parameter type
        /// </summary>
        private void InitializeDataRow_ValueMinMax()
        {
            //Set Value
            if (_value == null)
            {
                // && binds tighter than ||, so this reads (not writable and no edit-all switch) or
                // explicit read-only. For example, bCanWrite false with EditAllParamsDebugSwitch
                // true and the flag false gives an editable box.
                if (!_currentParam.oProperty.bCanWrite && !App.EditAllParamsDebugSwitch || IsExplicitReadOnly)
                {
                    _value = new TextBoxWithUnit(_currentParam, false, TextBoxWithUnit.TextBoxWithUnitType.VALUE);
                }
                else
                {
                    _value = new TextBoxWithUnit(_currentParam, true, TextBoxWithUnit.TextBoxWithUnitType.VALUE);
                }
            }
            else
            {
                // On reinitialization the existing box is kept and only ChangeValue is called, so
                // the instance returned by Value stays the same.
                _value.ChangeValue();
            }

            // Only rows that are read-only because of the parameter's rights, not because of the
            // explicit flag, are locked and greyed here. Explicit read-only rows were already
            // built non-editable above and keep the normal colours.
            if (!_currentParam.oProperty.bCanWrite && !App.EditAllParamsDebugSwitch && !IsExplicitReadOnly)
            {
                _value.ParamTextBox.IsReadOnly = true;
                _value.ParamUnitLabel.IsEnabled = false;

                if (!IsExplicitReadOnly)
                {
                    _value.ParamTextBox.Background = new SolidColorBrush(Color.FromRgb(224, 223, 227));
                    _value.ParamTextBox.Foreground = SystemColors.GrayTextBrush;

                    _value.ParamUnitLabel.Background = new SolidColorBrush(Color.FromRgb(224, 223, 227));
                    _value.ParamUnitLabel.Foreground = SystemColors.GrayTextBrush;
                }
            }

            if (!IsExplicitReadOnly)
            {
                _value.FontWeight = FontWeights.Bold; 
            }

            //Set Unit for Value
            if (_currentParam.strResourceUnit != null)
            {
                _value.ParamUnitLabel.Content = CreateLabelWithBinding(_currentParam.strResourceUnit); 
            }

            //Set Background Color of changed
            if (_currentParam.bChanged)
            {
                // The highlight brush is chosen by MyBrushes from the parameter.
                _value.Background = MyBrushes.GetBackgroundChanged(_currentParam); 
            }

            // A new popup is built on every initializer call. The all-changed handler closes the
            // old one and sets it to null before calling again.
            valueChangedPopUp = new Popup();
            valueChangedPopUp.Child = CreateLabelWithBinding("ValueChangedDuringEditMode");
            (valueChangedPopUp.Child as Label).Background = Brushes.Gold;
            valueChangedPopUp.IsOpen = false;
            // StaysOpen true keeps the popup up when the user clicks elsewhere, so only the timer
            // closes it.
            valueChangedPopUp.StaysOpen = true;
            valueChangedPopUp.Placement = PlacementMode.Bottom;
            valueChangedPopUp.PlacementTarget = _value;

            popupTimer = new DispatcherTimer(DispatcherPriority.Normal);
            popupTimer.Interval = TimeSpan.FromMilliseconds(3000);/* 3 Seks*/
            // The tick closes the popup and stops the timer, so each Start gives exactly one
            // three-second display.
            popupTimer.Tick += (objectSender, eventArgs) =>
            {
                valueChangedPopUp.IsOpen = false;
                popupTimer.Stop();
            };

            //Set Min
            if (this._min == null)
            {
                // Min and max are always built non-editable, set read-only and left out of the tab
                // order, whatever the write rights or flags are.
                _min = new TextBoxWithUnit(_currentParam, false, TextBoxWithUnit.TextBoxWithUnitType.MIN);
            }
            else
            {
                _min.ChangeValue();
            }
            _min.ParamTextBox.IsReadOnly = true;
            //Disable Tabstop
            _min.ParamTextBox.IsTabStop = false; 
            if (_currentParam.strResourceUnit != null)
            {
                _min.ParamUnitLabel.Content = CreateLabelWithBinding(_currentParam.strResourceUnit); 
            }

            //Set Max
            if (this._max == null)
            {
                _max = new TextBoxWithUnit(_currentParam, false, TextBoxWithUnit.TextBoxWithUnitType.MAX);
            }
            else
            {
                _max.ChangeValue();
            }
            _max.ParamTextBox.IsReadOnly = true;
            //Disable Tabstop
            _max.ParamTextBox.IsTabStop = false; 
            if (_currentParam.strResourceUnit != null)
            {
                _max.ParamUnitLabel.Content = CreateLabelWithBinding(_currentParam.strResourceUnit); 
            }
        }

        /// <summary>
        /// The new thread only queues the rebuild with BeginInvoke and returns at once. Because of
        /// that, Changed("Value") at the end is raised before the rebuild has run on the
        /// dispatcher.
        /// </summary>
        private void _currentParam_ParamAllChanged(object sender, EventArgs e)
        {
            try
            {
                new Thread(
                    new ThreadStart(() =>
                    {
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            if (valueChangedPopUp != null) valueChangedPopUp.IsOpen = false;
                            popupTimer?.Stop();
                            // Setting both to null before the rebuild means the initializer
                            // creates a fresh popup and timer tied to the current _value.
                            valueChangedPopUp = null;
                            popupTimer = null;

                            try
                            {
                                InitializeDataRow_ValueMinMax();
                            }
                            catch (Exception exception)
                            {
                                // A failing rebuild is logged and swallowed, and the row keeps
                                // whatever controls it had.
                                Console.WriteLine("WPFClient: DataRow_ValueMinMax (Type:TextBox) Exception: " + exception.Message);
                            }
                        }));
                    }))
                { Name = "WPFClientAllChangedThread: TextBox with Symbol " + _currentParam.strSymbol }.Start();
            }

            catch (Exception ex)
            {
                // This catch covers only creating and starting the thread; errors inside the
                // queued work go to the inner catch.
                Console.WriteLine("WPFClient: DataRow_ValueMinMax (Type:TextBox) Exception: " + ex.Message);
            }
            Changed("Value");
        }

        /// <summary>
        /// The branch depends on whether the user is editing the value box. If not, the refresh is
        /// queued without waiting and Changed is raised. If so, the text is left alone and the
        /// popup is shown instead.
        /// </summary>
        private void _currentParam_ParamValueChanged(object sender, EventArgs e)
        {
            if (!_value.IsTextBoxInEditMode)
            {
                new Thread(
                new ThreadStart(() =>
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(_value.UpdateValueTextBox));

                })) { Name = "WPFClientValueChangedThread: TextBox with Symbol " + _currentParam.strSymbol }.Start();
                Changed("Value");
            }
            else
            {
                //If TextBox is in EditMode show Popup for 3 sec
                new Thread(
                new ThreadStart(() =>
                {
                    // Invoke, unlike BeginInvoke, blocks the worker thread until the popup has
                    // been shown.
                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        if (!valueChangedPopUp.IsOpen)
                        {
                            valueChangedPopUp.IsOpen = true;
                            popupTimer.Start();
                        }
                        else
                        {
                            // Stop followed by Start restarts the interval, so the popup closes
                            // three seconds after the latest change: changes at 0 s and 2 s close
                            // it at 5 s.
                            popupTimer.Stop();
                            popupTimer.Start();
                            valueChangedPopUp.IsOpen = true;
                        }
                    }));
                })) { Name = "WPFClientValueChangedThread: TextBox with Symbol " + _currentParam.strSymbol }.Start();
            }
        }

        /// <summary>
        /// Each box is redrawn only if the matching value, min or max is non-null, so a missing
        /// value leaves its box unchanged.
        /// </summary>
        private void LanguageChanged(object sender, LanguageUpdatedArgs ca)
        {
            if (_currentParam.GetValue() != null)
            {
                _value.UpdateValueTextBox();
            }

            if (_currentParam.GetMin() != null)
            {
                _min.UpdateValueTextBox();
            }

            if (_currentParam.GetMax() != null)
            {
                _max.UpdateValueTextBox(); 
            }

            Changed("Value");

        }

        public void Changed(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public Label Symbol { get { return _symbol; } }
        public Label Name { get { return _name; } }
        public TextBoxWithUnit Value { get { return _value; } }
        public TextBoxWithUnit Min { get { return _min; } }
        public TextBoxWithUnit Max { get { return _max; } }

        /// <summary>
        /// Content comes from the binding returned by LanguageHelper.GetTranslatorBinding for the
        /// given key rather than from a fixed string.
        /// </summary>
        private static Label CreateLabelWithBinding(string myStringToTranslate)
        {
            var label = new Label();

            // Add data binding to the label
            label.SetBinding(ContentControl.ContentProperty,
                LanguageHelper.GetTranslatorBinding(myStringToTranslate));

            return label;
        }
    }
}
