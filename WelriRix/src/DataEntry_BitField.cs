/*
 * Shows a parameter's integer value as a read-only set of labelled toggle buttons, one per bit,
 * where only the set bits stay visible. InitializeDataEntry_BitField builds the buttons from the
 * option texts and the current value. The parameter's change events either rebuild everything or
 * just refresh check states through UpdateBitField. Both handlers start a short thread that only
 * queues the work back onto this object's dispatcher, so the handler returns at once. The parent's
 * cleanup event detaches every subscription made in the constructor.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using GartarioWCFLibrary.Model;
using WelriRix.Language;
using WelriRix.Util;

namespace WelriRix
{
    class DataEntry_BitField : DispatcherObject
    {
        private BitFieldControl _bitfield = new BitFieldControl();
        private Param _currentParam;
        private string MySubDeviceLocation;
        public Object MyParent;
        /// <summary>
        /// Holds the 64 bits of the last value read; the value-changed handler writes it and
        /// UpdateBitField reads it by each button's Tag.
        /// </summary>
        private BitArray MyBitFieldBitArray;
        /// <summary>
        /// When true, the parameter's change events are neither subscribed nor removed, so the
        /// buttons keep the state built at construction.
        /// </summary>
        private bool ExplicitWithoutEvents;
        /// <summary>
        /// Set to true by any set bit that has an option button; it decides whether
        /// ParamNothingLabel is shown.
        /// </summary>
        private bool AnyActivatedParams;

        /// <summary>
        /// The buttons are built before the change events are attached, so the first refresh always
        /// finds a filled panel.
        /// </summary>
        public DataEntry_BitField(Param myParam, string myLocation, Object myParent, ref EventHandler myParentCleanUpEvent, bool explicitWithoutEvents = false)
        {
            _currentParam = myParam;
            MySubDeviceLocation = myLocation;
            this.MyParent = myParent;
            this.ExplicitWithoutEvents = explicitWithoutEvents;

            InitializeDataEntry_BitField();

            if (!this.ExplicitWithoutEvents)
            {
                _currentParam.ParamValueChanged += new EventHandler(_currentParam_ParamValueChanged);
                _currentParam.ParamAllChanged += new EventHandler(_currentParam_ParamAllChanged);
            }

            App.MyLanguageHandler.LanguageChanged += LanguageChanged;

            // The event is passed by ref because += creates a new delegate, and only through ref
            // does it reach the caller's field, which later raises MyParent_CleanUp.
            myParentCleanUpEvent += MyParent_CleanUp;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void MyParent_CleanUp(object sender, EventArgs e)
        {
            if (!this.ExplicitWithoutEvents)
            {
                // Removing a freshly created delegate works because delegate equality compares
                // target and method, so it matches the one added in the constructor.
                _currentParam.ParamValueChanged -= new EventHandler(_currentParam_ParamValueChanged);
                _currentParam.ParamAllChanged -= new EventHandler(_currentParam_ParamAllChanged);
            }

            App.MyLanguageHandler.LanguageChanged -= LanguageChanged;
        }

        private void InitializeDataEntry_BitField()
        {
            ListUtil.AddListItem(((WelriRixMainWindow)Application.Current.MainWindow).MessageListBox, "ParamAllChanged: " + _currentParam.oLink.GetString() + " " + _currentParam.GetValue()?.ToString(), Brushes.LightGreen, true);

            // Clearing first keeps a rebuild from ParamAllChanged from adding a second set of
            // buttons.
            _bitfield.ParamWrapPanel.Children.Clear();
            _bitfield.ParamWrapPanel.MaxWidth = 200;

            // The unboxing cast needs GetValue to return a boxed UInt64; any other boxed type
            // throws InvalidCastException. The 8 bytes give 64 bits, and on a little-endian
            // machine index 0 is the least significant bit.
            MyBitFieldBitArray = new BitArray(BitConverter.GetBytes((UInt64)(_currentParam.GetValue())));

            int counter = 0;
            // counter advances for null entries too, so option i always maps to bit i. For
            // example, options ["A", null, "C"] with value 5 (binary 101) give button A checked,
            // no button for bit 1, and C checked. More than 64 options would index past the
            // BitArray and throw.
            foreach (string myBitField in _currentParam.strResourceOptions)
            {
                if (myBitField != null)
                {
                    ToggleButton toggleButton = new ToggleButton();

                    // The Tag keeps the bit index, because skipped null options mean a child's
                    // position in the panel can differ from its bit.
                    toggleButton.Tag = counter;
                    toggleButton.Background = Brushes.Transparent;
                    toggleButton.Style = (Style)this._bitfield.FindResource("ToggleButtonBitFieldStyle");
                    toggleButton.SetBinding(ContentControl.ContentProperty, LanguageHelper.GetTranslatorBinding(myBitField));
                    // The buttons only display state; clicks cannot change the value.
                    toggleButton.IsEnabled = false;

                    // Text is greyed only when the parameter has neither an actual value nor
                    // ShowParam returning true.
                    if (!_currentParam.oProperty.bActualValue && !_currentParam.ShowParam())
                    {
                        toggleButton.Foreground = SystemColors.GrayTextBrush; //Grey
                    }
                    else
                    {
                        toggleButton.Foreground = SystemColors.ControlTextBrush; //Black
                    }

                    if (MyBitFieldBitArray[counter])
                    {
                        toggleButton.IsChecked = true;
                        AnyActivatedParams = true;
                    }
                    else
                    {
                        toggleButton.IsChecked = false;
                        // Unset bits are hidden rather than shown unchecked, so only active flags
                        // appear.
                        toggleButton.Visibility = Visibility.Collapsed;
                    }

                    _bitfield.ParamWrapPanel.Children.Add(toggleButton);
                }
                counter++;
            }

            _bitfield.Background = MyBrushes.GetBackground(_currentParam);

            // With no visible button, the label stands in so the field is not blank.
            if (AnyActivatedParams == false)
            {
                _bitfield.ParamNothingLabel.Visibility = Visibility.Visible;

                if (!_currentParam.oProperty.bActualValue && !_currentParam.ShowParam())
                {
                    _bitfield.ParamNothingLabel.Foreground = SystemColors.GrayTextBrush; //Grey
                }
                else
                {
                    _bitfield.ParamNothingLabel.Foreground = SystemColors.ControlTextBrush; //Black
                }
            }

            _bitfield.ParamWrapPanel.IsEnabled = false;

            ListUtil.AddListItem(((WelriRixMainWindow)Application.Current.MainWindow).MessageListBox, "ParamAllChanged end: " + _currentParam.oLink.GetString() + " " + _currentParam.GetValue()?.ToString(), Brushes.LightGreen, true);
        }

        /// <summary>
        /// The thread only queues the rebuild on the dispatcher, so Changed("Value") below fires
        /// before the buttons are rebuilt.
        /// </summary>
        private void _currentParam_ParamAllChanged(object sender, EventArgs e)
        {
            try
            {
                Thread dynamicContentAllChangedThread = new Thread(new ThreadStart(delegate ()
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate ()
                    {
                        try
                        {
                            // The rebuild rereads the value and recreates all buttons, so new
                            // option texts are picked up, and UpdateBitField then fixes visibility
                            // and the label.
                            InitializeDataEntry_BitField();
                            UpdateBitField();
                        }
                        catch (Exception exc)
                        {
                            System.Console.WriteLine("WPFClient: DataEntry_BitField (Type:BitField) Exception: " + exc.Message);
                        }
                    });
                }));

                dynamicContentAllChangedThread.Name = _currentParam.strSymbol + "-DynamicContentAllChangedThread:BitField-" + DateTime.Now.ToString();
                dynamicContentAllChangedThread.Start();
            }
            catch (Exception exc)
            {
                System.Console.WriteLine("WPFClient: DataEntry_BitField (Type:BitField) Exception: " + exc.Message);
            }

            Changed("Value");
        }

        private void _currentParam_ParamValueChanged(object sender, EventArgs e)
        {
            try
            {
                // The bit array is refreshed on the raising thread before queuing, so the queued
                // UpdateBitField reads the new bits.
                MyBitFieldBitArray = new BitArray(BitConverter.GetBytes((UInt64)(_currentParam.GetValue())));

                Thread dynamicContentValueChangedThread = new Thread(new ThreadStart(delegate ()
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate ()
                    {
                        UpdateBitField();
                    });
                }));

                dynamicContentValueChangedThread.Name = _currentParam.strSymbol + "-DynamicContentValueChangedThread:BitField-" + DateTime.Now.ToString();
                dynamicContentValueChangedThread.Start();
            }
            catch (Exception exc)
            {
                System.Console.WriteLine("WPFClient: DataEntry_BitField (Type:BitField) Exception: " + exc.Message);
            }
        }

        /// <summary>
        /// Updates all toggled control items.
        /// </summary>
        private void UpdateBitField()
        {
            ListUtil.AddListItem(((WelriRixMainWindow)Application.Current.MainWindow).MessageListBox, "ParamValueChanged: " + _currentParam.oLink.GetString() + " " + _currentParam.GetValue()?.ToString(), Brushes.LightGreen, true);

            AnyActivatedParams = false;

            // Each child is a ToggleButton whose Tag holds its bit index, set in
            // InitializeDataEntry_BitField.
            for (int i = 0; i < _bitfield.ParamWrapPanel.Children.Count; i++)
            {
                if (MyBitFieldBitArray[(int)((ToggleButton)_bitfield.ParamWrapPanel.Children[i]).Tag])
                {
                    ((ToggleButton)_bitfield.ParamWrapPanel.Children[i]).IsChecked = true;
                    // Unlike the build step, this pass also makes buttons visible again for bits
                    // that became set.
                    AnyActivatedParams = true;
                    ((ToggleButton)_bitfield.ParamWrapPanel.Children[i]).Visibility = Visibility.Visible;
                }
                else
                {
                    ((ToggleButton)_bitfield.ParamWrapPanel.Children[i]).IsChecked = false;
                    ((ToggleButton)_bitfield.ParamWrapPanel.Children[i]).Visibility = Visibility.Collapsed;
                }
            }

            _bitfield.Background = MyBrushes.GetBackground(_currentParam);

            // The label is collapsed here as well, so it disappears once any bit turns on.
            if (AnyActivatedParams == false)
            {
                _bitfield.ParamNothingLabel.Visibility = Visibility.Visible;
            }
            else
            {
                _bitfield.ParamNothingLabel.Visibility = Visibility.Collapsed;
            }

            ListUtil.AddListItem(((WelriRixMainWindow)Application.Current.MainWindow).MessageListBox, "ParamValueChanged: " + _currentParam.oLink.GetString() + " " + _currentParam.GetValue()?.ToString(), Brushes.LightGreen, true);
        }

        private void LanguageChanged(object sender, LanguageUpdatedArgs ca)
        {
            // Button texts already follow the language through translator bindings; this only
            // tells listeners that Value changed.
            Changed("Value");
        }

        private void Changed(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Parents place this control in their layout; it is created once and rebuilt in place.
        /// </summary>
        public BitFieldControl BitField
        {
            get
            {
                return _bitfield;
            }
        }
    }
}
