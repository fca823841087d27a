/*
 * Shows one bit-field parameter as a row of WPF controls: a symbol label, a translated name label
 * and a BitFieldControl that lists only the options whose bits are set in the parameter's 64-bit
 * value. Clicking the row, or pressing Return or Space on it, opens an edit popup with a second
 * BitFieldControl where every option is a toggle working on a copy of the bits. When the popup
 * closes, a changed value is written through ModelAccessWrapper, unless Escape cancelled the edit.
 * While editing, model updates do not overwrite the pending bits; a gold notice appears for three
 * seconds instead. The parent's clean-up event removes the handlers the constructor attached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using GartarioWCFLibrary.Model;
using WelriRix.Language;
using WelriRix.Util;

namespace WelriRix
{
    internal class DataRow_BitField : DispatcherObject
    {
        /// <summary>
        /// Raised through Changed with "Value", "BitField" or "Name" so bindings on this row
        /// refresh.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged ;

        private Label _symbol;

        private Label _name;

        /// <summary>
        /// In-row display: only set options are visible, and its panel is disabled so it takes no
        /// input.
        /// </summary>
        private BitFieldControl _bitfield = new BitFieldControl();

        /// <summary>
        /// Edit control inside ParamEditPopUp. It exists only from openParamEditPopUp until
        /// ParamEditPopUp_Closed sets it back to null.
        /// </summary>
        private BitFieldControl _bitfieldPopUp;

        private Param _currentParam;

        private string MySubDeviceLocation;

        private object MyParent;

        /// <summary>
        /// Notice shown when the model value changes during an edit. It stays open until popupTimer
        /// or the close handler shuts it.
        /// </summary>
        private Popup valueChangedPopUp;

        private DispatcherTimer popupTimer;

        /// <summary>
        /// True from the moment the popup opens until the edit is discarded or WriteParamToModel
        /// runs. While true, ParamValueChanged shows the notice instead of redrawing.
        /// </summary>
        private bool IsInEditMode = false;

        private bool IsExplicitReadOnly;

        /// <summary>
        /// Bits currently shown in the row, built from the 8 bytes of the UInt64 value, so there
        /// are always 64 entries.
        /// </summary>
        private BitArray MyBitFieldBitArray;

        /// <summary>
        /// Pending bits edited in the popup. It starts as a clone, so toggling never touches
        /// MyBitFieldBitArray before commit.
        /// </summary>
        private BitArray MyBitFieldPopUpBitArray;

        /// <summary>
        /// Set by Escape in the popup so ParamEditPopUp_Closed discards the edit. It is reset after
        /// every close.
        /// </summary>
        private bool UnDo = false;

        private bool AnyActivatedParams = false;

        /// <summary>
        /// myParentCleanUpEvent is passed by ref, so the += below adds MyParent_CleanUp to the
        /// caller's own delegate variable, not to a copy.
        /// </summary>
        public DataRow_BitField(Param myParam, string myLocation, object myParent, ref EventHandler myParentCleanUpEvent, bool explicitReadOnly = false)
        {
            this._currentParam = myParam;
            this.MySubDeviceLocation = myLocation;
            this.MyParent = myParent;
            this.IsExplicitReadOnly = explicitReadOnly;

            _symbol = new Label();
            _symbol.VerticalAlignment = VerticalAlignment.Stretch;
            _symbol.HorizontalAlignment = HorizontalAlignment.Stretch;
            _symbol.VerticalContentAlignment = VerticalAlignment.Center;
            BrushConverter Converter = new BrushConverter();
            _symbol.BorderBrush = (Brush)Converter.ConvertFrom("#99999999");
            // Thicknesses are set so that where the symbol and name cells meet, the two 0.5 halves
            // add up to the same 1-unit line as the outer edges.
            _symbol.BorderThickness = new Thickness(1, 1, 0.5, 1);
            // With the debug switch on, the link's resource string is shown before the symbol.
            _symbol.Content = (App.DebugVersionSwitch ? _currentParam.oLink.GetResourceString() + " " : "") + _currentParam.strSymbol;
            _symbol.ToolTip = CreateLabelWithBinding(_currentParam.strResourceToolTip);
            _symbol.IsTabStop = false;

            _name = CreateLabelWithBinding(_currentParam.strResourceName);
            _name.ToolTip = CreateLabelWithBinding(_currentParam.strResourceToolTip);
            _name.VerticalAlignment = VerticalAlignment.Stretch;
            _name.HorizontalAlignment = HorizontalAlignment.Stretch;
            _name.VerticalContentAlignment = VerticalAlignment.Center;
            _name.BorderBrush = (Brush)Converter.ConvertFrom("#99999999");
            _name.BorderThickness = new Thickness(0.5, 1, 0.5, 1);
            _name.IsTabStop = false;

            InitializeDataRow_BitField();

            _currentParam.ParamValueChanged += _currentParam_ParamValueChanged;
            _currentParam.ParamAllChanged += _currentParam_ParamAllChanged;

            // Explicitly read-only rows never attach the open handlers, so their edit popup can
            // never be opened.
            if (!IsExplicitReadOnly)
            {
                _bitfield.ParamEditPopUp.Closed += ParamEditPopUp_Closed;
                _bitfield.MouseLeftButtonUp += _bitfield_MouseLeftButtonUp;
                _bitfield.PreviewKeyUp += _bitfield_PreviewKeyUp;
            }

            myParentCleanUpEvent += MyParent_CleanUp;

            App.MyLanguageHandler.LanguageChanged += LanguageChanged;
        }

        /// <summary>
        /// Undoes every subscription made in the constructor, including the read-only condition, so
        /// the parameter and language handler no longer hold this row.
        /// </summary>
        private void MyParent_CleanUp(object sender, EventArgs e)
        {
            _currentParam.ParamValueChanged -= _currentParam_ParamValueChanged;
            _currentParam.ParamAllChanged -= _currentParam_ParamAllChanged;

            if (!IsExplicitReadOnly)
            {
                _bitfield.ParamEditPopUp.Closed -= ParamEditPopUp_Closed;
                _bitfield.MouseLeftButtonUp -= _bitfield_MouseLeftButtonUp;
                _bitfield.PreviewKeyUp -= _bitfield_PreviewKeyUp;
            }

            App.MyLanguageHandler.LanguageChanged -= LanguageChanged;
        }

        /// <summary>
        /// Builds or rebuilds the row from the model. It is called from the constructor and again
        /// from ParamAllChanged after that handler has nulled the notice popup and timer, which is
        /// why both are recreated here.
        /// </summary>
        private void InitializeDataRow_BitField()
        {
            // At construction _bitfieldPopUp is still null. On a rebuild during an edit, this
            // reattaches the popup that is currently open.
            _bitfield.ParamEditPopUp.Child = _bitfieldPopUp;
            _bitfield.IsTabStop = true;

            valueChangedPopUp = new Popup();
            valueChangedPopUp.Child = CreateLabelWithBinding("ValueChangedDuringEditMode");
            (valueChangedPopUp.Child as Label).Background = Brushes.Gold;
            valueChangedPopUp.IsOpen = false;
            valueChangedPopUp.StaysOpen = true;
            valueChangedPopUp.Placement = PlacementMode.Bottom;
            valueChangedPopUp.PlacementTarget = _bitfield;

            popupTimer = new DispatcherTimer();
            popupTimer.Interval = TimeSpan.FromMilliseconds(3000);
            // One-shot: the first tick closes the notice and stops the timer. ParamValueChanged
            // restarts it to extend the time shown.
            popupTimer.Tick += delegate (object objectSender, EventArgs eventArgs)
            {
                valueChangedPopUp.IsOpen = false;
                popupTimer.Stop();
            };

            MyBitFieldBitArray = new BitArray(BitConverter.GetBytes((UInt64)_currentParam.GetValue()));

            int ParamCounter = 0;
            AnyActivatedParams = false;

            _bitfield.ParamWrapPanel.Children.Clear();
            // ParamCounter advances even for null entries, so a toggle's Tag is always its bit
            // index. With options ["A", null, "C"] and value 5 (bits 0 and 2), toggles tagged 0
            // and 2 are both checked and no toggle exists for bit 1.
            foreach (string labelStringToTranslate in _currentParam.strResourceOptions)
            {
                if (labelStringToTranslate != null)
                {
                    ToggleButton myLabel = new ToggleButton();
                    myLabel.Tag = ParamCounter;
                    myLabel.Background = Brushes.Transparent;
                    myLabel.Style = (Style)_bitfield.FindResource("ToggleButtonBitFieldStyle");
                    myLabel.SetBinding(ContentControl.ContentProperty, LanguageHelper.GetTranslatorBinding(labelStringToTranslate));
                    // A non-writable parameter gets disabled, grey options. An explicitly
                    // read-only row keeps normal text colour but is disabled by the else branch.
                    if (!_currentParam.oProperty.bCanWrite && !IsExplicitReadOnly)
                    {
                        myLabel.IsEnabled = false;
                        myLabel.Foreground = SystemColors.GrayTextBrush;
                    }
                    else
                    {
                        myLabel.IsEnabled = !IsExplicitReadOnly;
                        myLabel.Foreground = SystemColors.ControlTextBrush;
                    }

                    // Unset options are collapsed, so the row lists only the active choices.
                    if (MyBitFieldBitArray[ParamCounter] == true)
                    {
                        myLabel.IsChecked = true;
                        AnyActivatedParams = true;
                    }
                    else
                    {
                        myLabel.IsChecked = false;
                        myLabel.Visibility = Visibility.Collapsed;
                    }
                    _bitfield.ParamWrapPanel.Children.Add(myLabel);
                }
                ParamCounter++;
            }
            _bitfield.Background = MyBrushes.GetBackground(_currentParam);

            // With no bit set among the listed options, ParamNothingLabel takes the place of the
            // empty panel.
            if (!AnyActivatedParams)
            {
                _bitfield.ParamNothingLabel.Visibility = Visibility.Visible;
            }
            else
            {
                _bitfield.ParamNothingLabel.Visibility = Visibility.Collapsed;
            }

            // disable mouse scrolling
            _bitfield.ParamWrapPanel.IsEnabled = false;
        }

        /// <summary>
        /// Rebuilds the whole row after the parameter's definition or value set changes. The
        /// rebuild is queued on the UI dispatcher from a short-lived thread, as the comment below
        /// explains.
        /// </summary>
        private void _currentParam_ParamAllChanged(object sender, EventArgs e)
        {
            try
            {
                // if use write thread it will jump back to the main window list and scroll it to top
                // can be solved with this loading states use an extra thread for every param and update the 
                // value if param value has been changed.
                new System.Threading.Thread(() =>
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, (System.Action)(() =>
                    {
                        // An open notice and a running timer are shut before being dropped,
                        // because InitializeDataRow_BitField replaces both objects.
                        if (popupTimer != null) popupTimer.Stop();
                        if (valueChangedPopUp != null) valueChangedPopUp.IsOpen = false;
                        valueChangedPopUp = null;
                        popupTimer = null;
                        try
                        {
                            InitializeDataRow_BitField();

                            // If an edit is in progress, the popup's toggles are rebuilt as well.
                            // That reclones the pending bits from the refreshed row bits, so
                            // unsaved toggles are lost.
                            if (_bitfieldPopUp != null)
                            {
                                UpdateBitFieldPopUp();
                            }
                        }
                        catch (Exception exception)
                        {
                            Console.WriteLine("WPFClient: DataRow_BitField (Type:OnOff) Exception: " + exception.Message);
                        }
                    }));
                })
                { Name = "WPFClientAllChangedThread: BitField with Symbol " + _currentParam.strSymbol }.Start();
            }
            catch (Exception exception)
            {
                Console.WriteLine("WPFClient: DataRow_BitField (Type:OnOff) Exception: " + exception.Message);
            }

            // need to change to launch the bindings
            Changed("Value");
        }

        /// <summary>
        /// Reacts to a new model value; what happens depends on whether the user is editing.
        /// </summary>
        private void _currentParam_ParamValueChanged(object sender, EventArgs e)
        {
            if (!IsInEditMode)
            {
                // The row bits are refreshed here on the caller's thread; UpdateBitField then
                // reads the model again on the UI thread.
                MyBitFieldBitArray = new BitArray(BitConverter.GetBytes((UInt64)_currentParam.GetValue()));

                new System.Threading.Thread(() =>
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, (System.Action)(() =>
                    {
                        UpdateBitField();
                    }));

                })
                { Name = "WPFClientValueChangedThread: BitField" }.Start();
            }
            else
            {
                // During an edit the pending bits are left alone and the user is only told that
                // the device value moved.
                new System.Threading.Thread(() =>
                {
                    Dispatcher.Invoke(DispatcherPriority.Normal, (System.Action)(() =>
                    {
                        // first param notification may not be seen in edit mode
                        if (!valueChangedPopUp.IsOpen)
                        {
                            valueChangedPopUp.IsOpen = true;
                            popupTimer.Start();
                        }
                        // resetting the timer
                        else
                        {
                            popupTimer.Stop();
                            popupTimer.Start();
                            valueChangedPopUp.IsOpen = true;
                        }
                    }));
                })
                { Name = "WPFClientValueChangedThread: BitField" }.Start();
            }
        }

        /// <summary>
        /// Redraws the row from the current model value.
        /// </summary>
        private void UpdateBitField()
        {
            UpdateBitField(true);
        }

        /// <summary>
        /// With UpdateFromModel false, the current MyBitFieldBitArray is shown as it is.
        /// ParamEditPopUp_Closed uses this to show committed bits before the write completes.
        /// </summary>
        private void UpdateBitField(bool UpdateFromModel)
        {
            if (UpdateFromModel)
            {
                MyBitFieldBitArray = new BitArray(BitConverter.GetBytes((UInt64)_currentParam.GetValue()));
            }

            AnyActivatedParams = false;
            // Child index and bit index can differ when options are null, so each toggle's Tag is
            // used as the bit index: with ["A", null, "C"], child 1 has Tag 2.
            for (int ParamCounter = 0; ParamCounter < _bitfield.ParamWrapPanel.Children.Count; ParamCounter++)
            {
                if (MyBitFieldBitArray[(int)((ToggleButton)_bitfield.ParamWrapPanel.Children[ParamCounter]).Tag] == true)
                {
                    ((ToggleButton)_bitfield.ParamWrapPanel.Children[ParamCounter]).IsChecked = true;
                    AnyActivatedParams = true;

                    ((ToggleButton)_bitfield.ParamWrapPanel.Children[ParamCounter]).Visibility = Visibility.Visible;

                    // The enabled state is refreshed only for options that become visible.
                    // Collapsed ones keep their earlier state.
                    if (!_currentParam.oProperty.bCanWrite && !IsExplicitReadOnly)
                    {
                        ((ToggleButton)_bitfield.ParamWrapPanel.Children[ParamCounter]).IsEnabled = false;
                        ((ToggleButton)_bitfield.ParamWrapPanel.Children[ParamCounter]).Foreground = SystemColors.GrayTextBrush;
                    }
                    else
                    {
                        ((ToggleButton)_bitfield.ParamWrapPanel.Children[ParamCounter]).IsEnabled = !IsExplicitReadOnly;
                        ((ToggleButton)_bitfield.ParamWrapPanel.Children[ParamCounter]).Foreground = SystemColors.ControlTextBrush;
                    }
                }
                else
                {
                    ((ToggleButton)_bitfield.ParamWrapPanel.Children[ParamCounter]).IsChecked = false;
                    ((ToggleButton)_bitfield.ParamWrapPanel.Children[ParamCounter]).Visibility = Visibility.Collapsed;
                }
            }

            _bitfield.Background = MyBrushes.GetBackground(_currentParam);

            if (!AnyActivatedParams)
            {
                _bitfield.ParamNothingLabel.Visibility = Visibility.Visible;
            }
            else
            {
                _bitfield.ParamNothingLabel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Creates a fresh edit control for each opening, with the row's background and a 400-unit
        /// scroll height limit, and fills it with toggles.
        /// </summary>
        private void CreateBitFieldPopUp()
        {
            _bitfieldPopUp = new BitFieldControl();
            _bitfieldPopUp.Background = _bitfield.Background;
            _bitfieldPopUp.ParamScrollViewer.MaxHeight = 400;
            _bitfield.ParamEditPopUp.Child = _bitfieldPopUp;

            UpdateBitFieldPopUp();
        }

        /// <summary>
        /// Detaches handlers from any old toggles before clearing them, so a rebuild during an edit
        /// leaves no duplicate Click handlers, then lists every option.
        /// </summary>
        private void UpdateBitFieldPopUp()
        {
            if (_bitfieldPopUp != null)
            {
                foreach (ToggleButton myLabel in _bitfieldPopUp.ParamWrapPanel.Children)
                {
                    myLabel.Click -= BitFieldOption_Click;
                    myLabel.PreviewKeyDown -= BitFieldOption_PreviewKeyDown;
                }
                _bitfieldPopUp.ParamWrapPanel.Children.Clear();
            }

            // Pending edits start from the bits shown in the row, not from a new read of the
            // model.
            MyBitFieldPopUpBitArray = (BitArray)MyBitFieldBitArray.Clone();

            int ParamCounter = 0;
            foreach (string labelStringToTranslate in _currentParam.strResourceOptions)
            {
                if (labelStringToTranslate != null)
                {
                    ToggleButton myLabel = new ToggleButton();
                    myLabel.Tag = ParamCounter;
                    myLabel.Background = Brushes.Transparent;
                    myLabel.Style = (Style)_bitfieldPopUp.FindResource("ToggleButtonBitFieldStyle");
                    myLabel.SetBinding(ContentControl.ContentProperty, LanguageHelper.GetTranslatorBinding(labelStringToTranslate));
                    // Unlike the row, the popup enables options of non-writable parameters when
                    // the edit-all debug switch is on. Explicit read-only still disables them.
                    if (!_currentParam.oProperty.bCanWrite && !App.EditAllParamsDebugSwitch)
                    {
                        myLabel.IsEnabled = false;
                        myLabel.Foreground = SystemColors.GrayTextBrush;
                    }
                    else
                    {
                        myLabel.IsEnabled = !IsExplicitReadOnly;
                        myLabel.Foreground = SystemColors.ControlTextBrush;
                    }
                    // The popup shows all options checked or unchecked; none are collapsed, unlike
                    // the row.
                    myLabel.IsChecked = MyBitFieldPopUpBitArray[ParamCounter];
                    myLabel.Click += BitFieldOption_Click;
                    myLabel.PreviewKeyDown += BitFieldOption_PreviewKeyDown;
                    _bitfieldPopUp.ParamWrapPanel.Children.Add(myLabel);
                }
                ParamCounter++;
            }

            // disable mouse scrolling
            if ((!_currentParam.oProperty.bCanWrite && !App.EditAllParamsDebugSwitch))
            {
                _bitfieldPopUp.ParamWrapPanel.IsEnabled = false;
            }
        }

        /// <summary>
        /// Commits or discards the edit, then restores the row to its idle state. Escape, Return,
        /// or the popup closing any other way all end here.
        /// </summary>
        private void ParamEditPopUp_Closed(object sender, EventArgs e)
        {
            // A write is attempted only when writing is allowed (writable, or the debug switch)
            // and Escape was not pressed.
            if ((_currentParam.oProperty.bCanWrite && !UnDo) || (App.EditAllParamsDebugSwitch && !UnDo))
            {
                Boolean BitFieldMatch = true;
                for (int counter = 0; counter < MyBitFieldBitArray.Length; counter++)
                {
                    if (MyBitFieldBitArray[counter] != MyBitFieldPopUpBitArray[counter])
                    {
                        BitFieldMatch = false;
                    }
                }

                // Both tests must fail: the pending bits differ from the row's bits, and the
                // pending value differs from the model's current value. With the model at 5 and
                // pending 7, this writes; with pending 5 after toggling twice, it does not.
                if (BitFieldMatch == false && GetBitfieldPopUpValue() != (UInt64)_currentParam.GetValue())
                {
                    MyBitFieldBitArray = (BitArray)MyBitFieldPopUpBitArray.Clone();
                    // Shows the committed bits at once. IsInEditMode stays true until
                    // WriteParamToModel, so a value change arriving before the write shows the
                    // notice instead of redrawing the old bits.
                    UpdateBitField(false);

                    if (valueChangedPopUp.IsOpen)
                    {
                        valueChangedPopUp.IsOpen = false;
                        popupTimer.Stop();
                    }

                    // The write is handed to a new thread that blocks in Dispatcher.Invoke, so
                    // WriteParamToModel itself runs on the UI thread.
                    new System.Threading.Thread(() =>
                    {
                        Dispatcher.Invoke(DispatcherPriority.Normal, (System.Action)(() =>
                        {
                            WriteParamToModel();
                        }));

                    })
                    { Name = "WPFClientWriteParamThread: BitField" }.Start();
                }
                else
                {
                    // Nothing to write: the row is redrawn from the model, and edit mode ends here
                    // rather than in WriteParamToModel.
                    UpdateBitField();
                    IsInEditMode = false;
                }
            }
            else
            {
                UpdateBitField();
                IsInEditMode = false;
            }

            // Drops the popup's handlers and the popup itself. The next opening builds a new one.
            foreach (ToggleButton myLabel in _bitfieldPopUp.ParamWrapPanel.Children)
            {
                myLabel.Click -= BitFieldOption_Click;
                myLabel.PreviewKeyDown -= BitFieldOption_PreviewKeyDown;
            }
            _bitfieldPopUp.PreviewKeyUp -= _bitfieldPopUp_PreviewKeyUp;
            _bitfieldPopUp = null;

            // Reattaches the open handlers that openParamEditPopUp removed, so each is subscribed
            // once again.
            _bitfield.PreviewKeyUp += _bitfield_PreviewKeyUp;
            _bitfield.MouseLeftButtonUp += _bitfield_MouseLeftButtonUp;
            UnDo = false;

            valueChangedPopUp.PlacementTarget = _bitfield;
            _bitfield.Focus();
        }

        /// <summary>
        /// Writes the row's bits to the device. Any exception counts as a communication error and
        /// takes the failure branch.
        /// </summary>
        private void WriteParamToModel()
        {
            IsInEditMode = false;

            ReturnCode returnCode;
            try
            {
                returnCode = ModelAccessWrapper.WriteParam(MySubDeviceLocation, _currentParam.oLink, GetBitfieldValue());
            }
            catch
            {
                returnCode = ReturnCode.DEVICE_CComm_ERROR;
            }

            if (returnCode == ReturnCode.OK)
            {
                Changed("BitField");
                // The changed-value background marks a successful write until the next redraw.
                _bitfield.Background = MyBrushes.GetBackgroundChanged(_currentParam);
            }
            else if (returnCode == ReturnCode.MODEL_PAR_ISREADONLY || returnCode == ReturnCode.MODEL_PAR_PROTECTED)
            {
                // A read-only or protected refusal silently restores the model value.
                UpdateBitField();
            }
            else
            {
                // Any other failure shows a modal notice owned by the main window and adds a red
                // entry to its message list before restoring the model value.
                NotificationWindow ParamNotWrittenNotificationWindow = new NotificationWindow("NotificationWindowParameterNotWritten", true, false, false, Brushes.Tomato);
                ParamNotWrittenNotificationWindow.Owner = Application.Current.MainWindow;
                ParamNotWrittenNotificationWindow.ShowDialog();

                ListUtil.AddListItem(((WelriRixMainWindow)Application.Current.MainWindow).MessageListBox, LanguageHelper.GetTranslatorBinding("MessageAreaMessageParameterNotWritten"), Brushes.Red, true);
                UpdateBitField();
            }
        }

        private void _bitfield_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Space)
            {
                openParamEditPopUp();

                e.Handled = true;
            }
        }

        /// <summary>
        /// Escape closes the popup with UnDo set, so the edit is discarded. Return closes it
        /// normally, so ParamEditPopUp_Closed may commit.
        /// </summary>
        private void _bitfieldPopUp_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                UnDo = true;
                _bitfield.ParamEditPopUp.IsOpen = false;
                e.Handled = true;
            }
            if (e.Key == Key.Return)
            {
                _bitfield.ParamEditPopUp.IsOpen = false;
                e.Handled = true;
            }
        }

        private void _bitfield_MouseLeftButtonUp(object sender, MouseEventArgs e)
        {
            openParamEditPopUp();

            e.Handled = true;
        }

        /// <summary>
        /// Opens the editor. The row's open handlers are removed first, so clicks or keys on the
        /// row cannot rebuild the popup while it is open.
        /// </summary>
        private void openParamEditPopUp()
        {
            _bitfield.MouseLeftButtonUp -= _bitfield_MouseLeftButtonUp;
            _bitfield.PreviewKeyUp -= _bitfield_PreviewKeyUp;

            CreateBitFieldPopUp();
            _bitfieldPopUp.PreviewKeyUp += _bitfieldPopUp_PreviewKeyUp;

            // Closing before opening makes the popup open again even if it is already marked as
            // open.
            _bitfield.ParamEditPopUp.IsOpen = false;
            _bitfield.ParamEditPopUp.IsOpen = true;

            // The value-changed notice now sits under the popup, where the user is looking during
            // the edit.
            valueChangedPopUp.PlacementTarget = _bitfieldPopUp;
            _bitfieldPopUp.Focus();

            _bitfield.Background = Brushes.Silver;

            IsInEditMode = true;
        }

        /// <summary>
        /// Return key-down is swallowed so a focused option does not act on it. The key-up then
        /// closes the popup through _bitfieldPopUp_PreviewKeyUp.
        /// </summary>
        private void BitFieldOption_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Copies the toggle's new state into the pending bit at its Tag index. The background
        /// turns gold when the pending value differs from the model: model 5, clicking option 1
        /// gives 7 and gold, clicking again gives 5 and the normal background.
        /// </summary>
        private void BitFieldOption_Click(object sender, RoutedEventArgs e)
        {
            MyBitFieldPopUpBitArray[(int)((ToggleButton)sender).Tag] = ((ToggleButton)sender).IsChecked.Value;

            if (GetBitfieldPopUpValue() != (UInt64)_currentParam.GetValue())
            {
                _bitfieldPopUp.Background = Brushes.Gold;
            }
            else
            {
                _bitfieldPopUp.Background = MyBrushes.GetBackground(_currentParam);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Only "Name" is raised; the labels themselves follow the language through their
        /// translator bindings.
        /// </summary>
        private void LanguageChanged(object sender, LanguageUpdatedArgs ca)
        {
            Changed("Name");
        }

        /// <summary>
        /// Raises PropertyChanged only when something is subscribed.
        /// </summary>
        private void Changed(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public Label Symbol
        {
            get
            {
                return _symbol;
            }
        }

        public Label Name
        {
            get
            {
                return _name;
            }
        }

        public Control BitField
        {
            get
            {
                return _bitfield;
            }
        }

        /// <summary>
        /// Returns a label whose content is bound to the translation of the given resource key, so
        /// it follows language changes.
        /// </summary>
        private static Label CreateLabelWithBinding(string myStringToTranslate)
        {
            Label myLabel = new Label();
            myLabel.SetBinding(ContentControl.ContentProperty, LanguageHelper.GetTranslatorBinding(myStringToTranslate));
            return myLabel;
        }

        /// <summary>
        /// Packs the 64 row bits back into 8 bytes and a UInt64. BitConverter.GetBytes and ToUInt64
        /// share byte order, so bit n comes back as 2^n: bits 0 and 2 give 5.
        /// </summary>
        private UInt64 GetBitfieldValue()
        {
            byte[] bitFieldArray = new byte[8];
            MyBitFieldBitArray.CopyTo(bitFieldArray, 0);
            return BitConverter.ToUInt64(bitFieldArray, 0);
        }

        /// <summary>
        /// Same packing as GetBitfieldValue, for the pending popup bits. It is compared with the
        /// model value to detect a real change.
        /// </summary>
        private UInt64 GetBitfieldPopUpValue()
        {
            byte[] bitFieldArray = new byte[8];
            MyBitFieldPopUpBitArray.CopyTo(bitFieldArray, 0);
            return BitConverter.ToUInt64(bitFieldArray, 0);
        }
    }
}
