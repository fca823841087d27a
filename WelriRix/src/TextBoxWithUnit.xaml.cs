/*
 * A WPF user control that shows one parameter's current value, minimum, maximum or actual value as
 * text and, when editable, lets the user change it and write it back. The constructor fills the
 * text and tooltip from the parameter and picks an input mask by unit and data type. Typed and
 * pasted input is checked against that mask, TextChanged marks the box as edited with a gold
 * background, and losing focus converts the text and queues WriteParamToModel on the dispatcher.
 * Escape, or leaving the box without an edit, restores the stored value through
 * UpdateValueTextBox, which detaches TextChanged while it writes so a refresh is not taken for a
 * user edit. A rejected value opens a warning popup that closes itself after three seconds.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using GartarioWCFLibrary.Model;

namespace WelriRix
{
    /// <summary>
    /// This class is the editable TextBoxWithUnit for parameters
    /// </summary>
    public partial class TextBoxWithUnit : UserControl
    {
        /// <summary>
        /// Selects what the control shows: MIN and MAX show the parameter's limits, while VALUE and
        /// ACTUAL_VALUE show its own value. ACTUAL_VALUE also takes its background from the
        /// actual-value brush instead of the normal or changed brush.
        /// </summary>
        public enum TextBoxWithUnitType {
            VALUE,
            MIN,
            MAX,
            ACTUAL_VALUE
        }

        /// <summary>
        /// Parameter shown by this control; its converters turn the value into text and parse typed
        /// text back into a value.
        /// </summary>
        private Param m_oParam;
        /// <summary>
        /// Input mask shared by GotFocus, PreviewTextInput and Pasting. The input checks clear it
        /// before rebuilding it, so it holds no state between keystrokes.
        /// </summary>
        private MaskedTextProvider m_oMaskedTextProvider;
        /// <summary>
        /// Converted value kept from LostFocus or WriteParamFromOutsideControl until
        /// WriteParamToModel reads it later on the dispatcher, so it must not change in between.
        /// </summary>
        private Object m_oValueObject;
        private TextBoxWithUnitType m_oType;

        /// <summary>
        /// Set by the constructor and ParamTextBox_SetEditable; TextChanged ignores changes while
        /// this is false.
        /// </summary>
        private Boolean m_bIsEditable = false;
        /// <summary>
        /// Set by TextChanged and cleared by Escape, restores and writes; LostFocus writes only
        /// while it is true.
        /// </summary>
        private Boolean m_bIsInEditMode = false;

        /// <summary>
        /// Auto-close timer for the warning popup, recreated each time the popup opens.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _popupTimer;
        //Is a flag for outside methods to check for text box edit mode
        public Boolean IsTextBoxInEditMode
        {
            get
            {
                return m_bIsInEditMode;
            }
        }

        /// <summary>
        /// Display text for the chosen value. A null from the converter becomes an empty string so
        /// the TextBox is never given null.
        /// </summary>
        private string GetText()
        {
            string ret;
            // VALUE and ACTUAL_VALUE both fall to the default branch and format the parameter's
            // own value.
            switch (m_oType)
            {
                case TextBoxWithUnitType.MIN:
                    ret = m_oParam.ValueToStringConverter(m_oParam.GetMin(), true);
                    break;
                case TextBoxWithUnitType.MAX:
                    ret = m_oParam.ValueToStringConverter(m_oParam.GetMax(), true);
                    break;
                default:
                    ret = m_oParam.ValueToStringConverter(true);
                    break;
            }

            if (ret == null)
                ret = "";

            return ret;
        }

        /// <summary>
        /// Same selection as GetText, but the converter is called with false instead of true for
        /// the tooltip text.
        /// </summary>
        private string GetToolTip()
        {
            string ret;
            switch (m_oType)
            {
                case TextBoxWithUnitType.MIN:
                    ret = m_oParam.ValueToStringConverter(m_oParam.GetMin(), false);
                    break;
                case TextBoxWithUnitType.MAX:
                    ret = m_oParam.ValueToStringConverter(m_oParam.GetMax(), false);
                    break;
                default:
                    ret = m_oParam.ValueToStringConverter(false);
                    break;
            }

            if (ret == null)
                ret = "";

            return ret;
        }


        /// <summary>
        /// This method changes the values of the text
        /// </summary>
        public void ChangeValue()
        {
            // Unlike UpdateValueTextBox, this leaves TextChanged attached, so on an editable box a
            // changed text marks the control as edited and turns it gold.
            this.ParamTextBox.Text = this.GetText();
            this.ParamTextBox.ToolTip = this.GetToolTip();
        }

        /// <summary>
        /// Constructor for the user control
        /// </summary>
        /// <param name="oParam"></param>
        /// <param name="Editable"></param>
        /// <param name="oType"></param>
        public TextBoxWithUnit(Param oParam, Boolean Editable, TextBoxWithUnitType oType = TextBoxWithUnitType.VALUE)
        {
            m_oType = oType;
            InitializeComponent();

            m_bIsEditable = Editable;
            m_oParam = oParam;
            // Undo is turned off, so the box keeps no history of earlier texts.
            ParamTextBox.UndoLimit = 0;
            ParamTextBox.IsUndoEnabled = false;

            //Text
            ParamTextBox.Text = GetText();
            ParamTextBox.ToolTip = GetToolTip();

            // The mask length caps how many characters can be entered. For example, UINT8 uses
            // "9999": four optional digits, so a fifth digit makes Add fail and the keystroke is
            // dropped. '#' also accepts plus and minus signs, and '&' accepts any character.
            switch (oParam.oProperty.oUnit)
            {
                case PropertyUnit.UintNumber_Bool:
                case PropertyUnit.UintNumber_Current_mA:
                case PropertyUnit.UintNumber_Phaseangle_deg:
                case PropertyUnit.UintNumber_Power:
                case PropertyUnit.UintNumber_Voltage_V:
                case PropertyUnit.UintNumber_Ohm:
                case PropertyUnit.UintNumber_Frequency_Hz:
                case PropertyUnit.DintNumber_Phaseangle_deg:
                case PropertyUnit.UintNumber_Celsius:
                    switch (oParam.oProperty.oTyp)
                    {
                        case PropertyTyp.UINT8:
                            m_oMaskedTextProvider = new MaskedTextProvider("9999", CultureInfo.CurrentCulture);
                            break;
                        case PropertyTyp.INT8:
                            m_oMaskedTextProvider = new MaskedTextProvider("######", CultureInfo.CurrentCulture);
                            break;
                        case PropertyTyp.UINT16:
                            m_oMaskedTextProvider = new MaskedTextProvider("99999999999", CultureInfo.CurrentCulture);
                            break;
                        case PropertyTyp.INT16:
                            m_oMaskedTextProvider = new MaskedTextProvider("#####################", CultureInfo.CurrentCulture);
                            break;
                        case PropertyTyp.UINT32:
                            m_oMaskedTextProvider = new MaskedTextProvider("##########", CultureInfo.CurrentCulture);
                            break;
                        case PropertyTyp.INT32:
                            m_oMaskedTextProvider = new MaskedTextProvider("###########", CultureInfo.CurrentCulture);
                            break;
                        case PropertyTyp.UINT64:
                            m_oMaskedTextProvider = new MaskedTextProvider("####################", CultureInfo.CurrentCulture);
                            break;
                        case PropertyTyp.INT64:
                            m_oMaskedTextProvider = new MaskedTextProvider("#####################", CultureInfo.CurrentCulture);
                            break;
                        case PropertyTyp.Text32:
                            m_oMaskedTextProvider = new MaskedTextProvider("&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&", CultureInfo.CurrentCulture);
                            break;
                        case PropertyTyp.Text64:
                            m_oMaskedTextProvider = new MaskedTextProvider("&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&", CultureInfo.CurrentCulture);
                            break;
                        default:
                            m_oMaskedTextProvider = new MaskedTextProvider("&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&", CultureInfo.CurrentCulture);
                            break;
                    }
                    break;
                // Units in this group accept any input of up to 32 characters, whatever their data
                // type.
                case PropertyUnit.UintNumber_Date:
                case PropertyUnit.UintNumber_Time:
                case PropertyUnit.UintNumber_Second:
                case PropertyUnit.UintNumber_Hz:
                case PropertyUnit.General_UintNumber:
                case PropertyUnit.UintNumber_Percent:
                case PropertyUnit.UintNumber_Power100:
                case PropertyUnit.UintNumber_Degrees:
                case PropertyUnit.UintNumber_DegreesPerSecond:
                case PropertyUnit.UintNumber_Firmware:
                case PropertyUnit.UintNumber_Delay:
                case PropertyUnit.UIntNumber_Index:
                case PropertyUnit.UIntNumber_CounterControlSystem:
                case PropertyUnit.UIntNumber_SCRFault:
                case PropertyUnit.UintNumber_Imagesize:
                case PropertyUnit.UintNumber_Loop:
                case PropertyUnit.General_DintNumber:
                case PropertyUnit.UintNumber_Control_Cooling:
                case PropertyUnit.UintNumber_Moduletype:
                    m_oMaskedTextProvider = new MaskedTextProvider("&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&", CultureInfo.CurrentCulture);
                    break;
                // For text units the mask is as long as the current value, read as a char array.
                // For example, a 10-character value allows at most 10 characters. An empty array
                // gives an empty mask, which falls back to 16 characters.
                case PropertyUnit.Text:
                    if (oParam.GetValue() != null)
                    {
                        string tempString = new string('&', ((Char[])oParam.GetValue()).Length);
                        if (tempString == "")
                            tempString = "&&&&&&&&&&&&&&&&";
                        m_oMaskedTextProvider = new MaskedTextProvider(tempString, CultureInfo.CurrentCulture);
                    }
                    else
                        m_oMaskedTextProvider = new MaskedTextProvider("&&&&&&&&&&&&&&&&", CultureInfo.CurrentCulture);
                    break;
                // Any unit not listed above, and Localization_Language, get the 32-character
                // any-input mask.
                default:
                case PropertyUnit.Localization_Language:
                    m_oMaskedTextProvider = new MaskedTextProvider("&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&", CultureInfo.CurrentCulture);
                    break;
            }

            // Attached even on read-only boxes; the handler itself checks m_bIsEditable.
            this.ParamTextBox.TextChanged += ParamTextBox_TextChanged;

            //Handlers for editing; otherwise the text box is read only
            if (m_bIsEditable)
            {
                this.ParamTextBox.PreviewKeyUp += ParamTextBox_PreviewKeyUp;
                this.ParamTextBox.GotFocus += ParamTextBox_GotFocus;
                this.ParamTextBox.LostFocus += ParamTextBox_LostFocus;
            }
            else
            {
                ParamTextBox.IsReadOnly = true;
            }
        }

        /// <summary>
        /// Reloads the text, tooltip and background from the parameter. TextChanged is detached
        /// around the write so the refresh does not set edit mode or the gold background.
        /// </summary>
        public void UpdateValueTextBox()
        {
            this.ParamTextBox.TextChanged -= ParamTextBox_TextChanged;
            this.ParamTextBox.Text = GetText();
            this.ParamTextBox.ToolTip = this.GetToolTip();

            if (this.m_oType == TextBoxWithUnitType.ACTUAL_VALUE)
            {
                this.Background = MyBrushes.GetBackgroundActualValues(m_oParam);
            }
            else
            {
                this.Background = MyBrushes.GetBackground(m_oParam);
            }
            this.ParamTextBox.TextChanged += ParamTextBox_TextChanged;
        }

        /// <summary>
        /// Fill the mask provider
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ParamTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Loads the text shown when the box gets focus into the mask.
            m_oMaskedTextProvider.Add(ParamTextBox.Text);
        }

        /// <summary>
        /// Writes the parameter when value was changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ParamTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Clears the mask before the write or restore decision.
            m_oMaskedTextProvider.Clear();

            //If change was made, then write param
            if (m_bIsInEditMode && m_oParam.GetValue() != null)
            {
                //Convert input to its defined value type
                if ((m_oValueObject = m_oParam.StringToValueConverter(ParamTextBox.Text, true)) != null)
                {
                    //Do write it to the model in a seperate thread so the gui stays fast
                    Thread _thread = new Thread(() => { Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(WriteParamToModel)); })
                    { Name = "WPFClientWriteParamThread: TextBox" };
                    // The worker thread only calls Dispatcher.Invoke, so WriteParamToModel runs on
                    // the UI thread, where it may touch the control. It runs after this handler
                    // has returned, and only the worker waits for it.
                    _thread.Start();
                    return;
                }
                //Conversion failed (value not allowed), therefore show the warning and stay in edit mode
                else
                {
                    // The typed text is kept and edit mode stays on, so the next loss of focus
                    // tries the conversion again.
                    ParamWarningPopUp.IsOpen = true;
                    this.Background = Brushes.Gold;
                    m_bIsInEditMode = true;
                    return;
                }
            }
            else
            {
                // With no edit, or no value to write, the stored value is shown again.
                m_bIsInEditMode = false;
                //Write old value back
                UpdateValueTextBox();
            }
        }

        /// <summary>
        /// Handles the keyboard events
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ParamTextBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            //Escape handling: writes the old parameter value back
            if (e.Key == Key.Escape)
            {
                // Edit mode is cleared before the restore; UpdateValueTextBox does not raise
                // TextChanged, so it stays cleared.
                m_bIsInEditMode = false;
                UpdateValueTextBox();
                e.Handled = true;
            }
            //Handles the return key: it moves the focus to the next element like the tab key
            else if (e.Key == Key.Return)
            {
                // Moving focus on Return makes this box lose focus, which runs the LostFocus write
                // path like Tab would.
                UIElement oUI = Keyboard.FocusedElement as UIElement;
                if (oUI != null)
                {
                    TraversalRequest oTraversalRequest = new TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next);
                    oUI.MoveFocus(oTraversalRequest);

                }
                e.Handled = true;
            }
        }


        /// <summary>
        /// Handles the text changed event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ParamTextBox_TextChanged(Object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Fires for any text change while TextChanged is attached, including writes from code
            // that do not detach it first.
            if (m_bIsEditable)
            {
                if (this.ParamWarningPopUp.IsOpen)
                {
                    this.ParamWarningPopUp.IsOpen = false;
                }
                this.Background = Brushes.Gold;
                m_bIsInEditMode = true;    
            }
        }

        /// <summary>
        /// Does nothing when the flag is unchanged, so handlers are never attached or removed
        /// twice.
        /// </summary>
        private void ParamTextBox_SetEditable(Boolean myEditAbleFlag)
        {
            if (myEditAbleFlag != m_bIsEditable)
            {
                if (myEditAbleFlag == true)
                {
                    m_bIsEditable = true;

                    ParamTextBox.IsReadOnly = false;
                    this.ParamUnitLabel.IsEnabled = true;
                    m_bIsEditable = true;

                    // When editing is turned on here, the key handler is attached to
                    // PreviewKeyDown.
                    ParamTextBox.PreviewKeyDown += this.ParamTextBox_PreviewKeyUp;
                    this.ParamTextBox.GotFocus += ParamTextBox_GotFocus;
                    this.ParamTextBox.LostFocus += ParamTextBox_LostFocus;
                }
                else
                {
                    m_bIsEditable = false;

                    ParamTextBox.IsReadOnly = true;
                    this.ParamUnitLabel.IsEnabled = false;
                    m_bIsEditable = false;
                    ParamTextBox.PreviewKeyDown -= this.ParamTextBox_PreviewKeyUp;
                    this.ParamTextBox.GotFocus -= ParamTextBox_GotFocus;
                    this.ParamTextBox.LostFocus -= ParamTextBox_LostFocus;

                }
            }
        }

        /// <summary>
        /// Handles the preview of the keyboard input; Allows input only for the current input mask
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rebuilds the mask from the current text with the new input added at the end. If any
            // character does not fit or the mask is full, Add fails and the input is dropped.
            this.m_oMaskedTextProvider.Clear();

            if (!m_oMaskedTextProvider.Add(ParamTextBox.Text + e.Text))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Handles the paste function; Allows input only for the current input mask
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            m_oMaskedTextProvider.Clear();
            // Pasted data without string content is always rejected; string content is checked as
            // if added to the end of the current text.
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                String oOriginalText = (String)e.DataObject.GetData(typeof(String));
                if (!m_oMaskedTextProvider.Add(ParamTextBox.Text + oOriginalText))
                {
                    e.CancelCommand();
                    return;
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        /// <summary>
        /// This method writes a value from the Outside to the control
        /// </summary>
        /// <param name="myOutsideTextToWrite"></param>
        public void WriteParamFromOutsideControl(string myOutsideTextToWrite)

        {
            // Edit mode is cleared and TextChanged detached so outside text is not shown as a user
            // edit. The text is then converted and written like a manual entry.
            m_bIsInEditMode = false;
            //Write text to input box
            ParamTextBox.TextChanged -= this.ParamTextBox_TextChanged;
            ParamTextBox.Text = myOutsideTextToWrite;
            ParamTextBox.TextChanged += this.ParamTextBox_TextChanged;

            if ((m_oValueObject = m_oParam.StringToValueConverter(ParamTextBox.Text, true)) != null)
            {
                //Do write it to the model in a seperate thread so the gui stays fast
                Thread _thread = new Thread(() => { Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(WriteParamToModel)); })
                { Name = "WPFClientWriteParamThread: TextBox" };
                _thread.Start();
                return;
            }
            //Conversion failed (value not allowed), therefore write old text to textbox to show no change has been made and return
            else
            {
                // On a rejected value the popup opens and the stored value is shown again, so the
                // outside text does not stay.
                ParamWarningPopUp.IsOpen = true;
                this.UpdateValueTextBox();
            }

        }

        /// <summary>
        /// Runs on the UI dispatcher. It clears edit mode first, then writes m_oValueObject to the
        /// location found through the parameter's chain of parents. Any exception counts as
        /// GeneralWriteError and takes the notification branch.
        /// </summary>
        private void WriteParamToModel()
        {
            m_bIsInEditMode = false;
            ReturnCode myRC;
            try
            {
                myRC = WelriRix.ModelAccessWrapper.WriteParam(m_oParam.oParentPA.oParentGPA.oParentSD.oParentGSD.oParentD.oParentL.strLocation, m_oParam.oLink, m_oValueObject);
            }
            catch
            {
                myRC = ReturnCode.GeneralWriteError;
            }
            //Update gui
            if (myRC == ReturnCode.RequestOk)
            {
                if (m_oType == TextBoxWithUnitType.ACTUAL_VALUE)
                {
                    this.Background = MyBrushes.GetBackgroundActualValues(m_oParam);
                }
                else
                {
                    this.Background = MyBrushes.GetBackgroundChanged(m_oParam);
                }
            }
            else if (myRC == ReturnCode.ParameterAccessDenied || myRC == ReturnCode.ParameteroutOfRangeMax)
            {
                UpdateValueTextBox();
            }
            else
            {
                // Other failures show a modal notice owned by the main window, add a red entry to
                // its message list, then restore the value. The main window must be a
                // WelriRixMainWindow.
                NotificationWindow notification = new NotificationWindow("NotificationWindowParameterNotWritten", true, false, false, Brushes.Tomato)
                {
                    Owner = Application.Current.MainWindow
                };
                // ShowDialog blocks until the notice is closed, so the message entry and the
                // restore follow after that.
                notification.ShowDialog();

                Util.ListUtil.AddListItem(((WelriRixMainWindow)Application.Current.MainWindow).MessageListBox, WelriRix.Language.LanguageHelper.GetTranslatorBinding("MessageAreaMessageParameterNotWritten"), Brushes.Red, true);

                UpdateValueTextBox();
            }
        }

        /// <summary>
        /// This method closes the warning popup and stops the _popuptimer
        /// </summary>
        private void ParamWarningPopUp_LostFocus(object sender, RoutedEventArgs e)
        {
            // Stops the timer created in ParamWarningPopUp_Opened.
            this.ParamWarningPopUp.IsOpen = false;
            _popupTimer.Stop();
        }

        /// <summary>
        /// This method starts the _popuptimer
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ParamWarningPopUp_Opened(object sender, EventArgs e)
        {
            //set focus to the Label
            ((Label)((Border)ParamWarningPopUp.Child).Child).Focus();
            // The previous timer is stopped before it is replaced, so its tick cannot close a
            // popup that was opened again.
            if (_popupTimer != null)
            {
                _popupTimer.Stop();
            }
            _popupTimer = new System.Windows.Threading.DispatcherTimer(DispatcherPriority.Normal);
            // The popup closes after 3000 ms (three seconds) unless it loses focus first.
            _popupTimer.Interval = TimeSpan.FromMilliseconds(3000);
            _popupTimer.Tick += delegate (object objectSender, EventArgs eventArgs)
            {
                ((System.Windows.Threading.DispatcherTimer)objectSender).Stop();
                ParamWarningPopUp.IsOpen = false;
            };
            _popupTimer.Start();
        }
    }
}
