/*
 * Wraps one parameter in a TextBoxWithUnit that shows its actual value and keeps that display
 * current as the parameter and the display language change. When a new value arrives while the
 * user is not editing, the text box is refreshed. While editing, the text is left alone and a gold
 * popup below the box reports the change, closing itself after three seconds through a
 * DispatcherTimer. An all-changed event discards the popup and timer and rebuilds them, along with
 * the unit label and styling. MyParent_CleanUp, handed to the parent, removes the three
 * subscriptions.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using GartarioWCFLibrary.Model;
using WelriRix.Language;
using GartarioWCFLibrary.ExternalController;

namespace WelriRix
{
    internal class ActualValuesView_TextBoxHandler : System.Windows.Threading.DispatcherObject
    {
        private Param CurrentParam;
        private String CurrentSaveLocation;
        private Boolean IsTextBoxEditable;
        private TextBoxWithUnit CurrentTextbox;
        private ActualValuesView_Interface m_oParentInterface;
        /// <summary>
        /// Both are replaced on every all-changed event, so any reference kept elsewhere would
        /// point at a discarded instance.
        /// </summary>
        Popup valueChangedPopUp;
        DispatcherTimer popupTimer;

        public ActualValuesView_TextBoxHandler(Param myParam, String mySaveLocation, Boolean myIsEditable, ActualValuesView_Interface myParent)
        {
            CurrentParam = myParam;
            CurrentSaveLocation = mySaveLocation;
            IsTextBoxEditable = myIsEditable;
            m_oParentInterface = myParent;
            // Created once and kept across all-changed events; only its popup, unit label and
            // styling are reapplied.
            CurrentTextbox = new TextBoxWithUnit(CurrentParam, IsTextBoxEditable, TextBoxWithUnit.TextBoxWithUnitType.ACTUAL_VALUE);
            InitializeTextBoxHandler();
            CurrentParam.ParamValueChanged += TextBoxHandler_ParamValueChanged;
            CurrentParam.ParamAllChanged += TextBoxHandler_ParamAllChanged;
            App.MyLanguageHandler.LanguageChanged += LanguageChanged;
            m_oParentInterface.CleanUpAdd(MyParent_CleanUp);
        }

        private void MyParent_CleanUp(object sender, EventArgs e)
        {
            CurrentParam.ParamValueChanged -= TextBoxHandler_ParamValueChanged;
            CurrentParam.ParamAllChanged -= TextBoxHandler_ParamAllChanged;
            App.MyLanguageHandler.LanguageChanged -= LanguageChanged;
            m_oParentInterface.CleanUpSub(MyParent_CleanUp);
        }

        private void InitializeTextBoxHandler()
        {
            valueChangedPopUp = new Popup();
            valueChangedPopUp.Child = CreateLabelWithBinding("ValueChangedDuringEditMode");
            ((Label)valueChangedPopUp.Child).Background = Brushes.Gold;
            valueChangedPopUp.IsOpen = false;
            valueChangedPopUp.StaysOpen = true;
            valueChangedPopUp.Placement = PlacementMode.Bottom;
            valueChangedPopUp.PlacementTarget = CurrentTextbox;

            popupTimer = new DispatcherTimer(DispatcherPriority.Normal);
            popupTimer.Interval = TimeSpan.FromMilliseconds(3000);
            // Each tick closes the popup and stops the timer, so one Start yields at most one
            // tick.
            popupTimer.Tick += delegate (object objectSender, EventArgs eventArgs)
            {
                valueChangedPopUp.IsOpen = false;
                popupTimer.Stop();
            };

            // Without a resource key the unit label keeps whatever TextBoxWithUnit gave it.
            if (CurrentParam.strResourceUnit != null)
            {
                CurrentTextbox.ParamUnitLabel.Content = CreateLabelWithBinding(CurrentParam.strResourceUnit);
            }
            CurrentTextbox.Background = Brushes.White;
            CurrentTextbox.BorderThickness = new Thickness() { Bottom = 1, Left = 1, Top = 1, Right = 1 };
        }

        private void TextBoxHandler_ParamAllChanged(object sender, EventArgs e)
        {
            try
            {
                Thread iTempThread = new Thread((ThreadStart)(() =>
                {
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                    {
                        // The old popup is closed before the reference is dropped, because nothing
                        // would be left to close it afterwards.
                        valueChangedPopUp.IsOpen = false;
                        popupTimer.Stop();
                        valueChangedPopUp = null;
                        popupTimer = null;
                        InitializeTextBoxHandler();
                    }
                    ));
                }
                ));
                iTempThread.Name = "" + CurrentParam.strSymbol + "-TextBoxHandler_ParamAllChanged-" + System.DateTime.Now.ToString();
                iTempThread.Start();
            }
            catch (Exception Ex)
            {
                System.Console.WriteLine("WPFClient: TextBoxHandler_ParamAllChanged (Type:TextBox) Exception: " + Ex.Message);
            }
        }

        public void TextBoxHandler_ParamValueChanged(object sender, EventArgs e)
        {
            try
            {
                // This edit-mode check runs on the thread that raised the event, before anything
                // is queued.
                if (CurrentTextbox.IsTextBoxInEditMode == false)
                {
                    Thread iTempThread = new Thread((ThreadStart)(() =>
                    {
                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                        {
                            CurrentTextbox.UpdateValueTextBox();
                        })
                        );
                    }
                    ));
                    iTempThread.Name = "" + CurrentParam.strSymbol + "-TextBoxHandler_ParamValueChanged-" + System.DateTime.Now.ToString();
                    iTempThread.Start();
                }
                else
                {
                    Thread iTempThread = new Thread((ThreadStart)(() =>
                    {
                        // Unlike the other branch, this uses the blocking Invoke, so the helper
                        // thread waits until the popup work has run.
                        Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                        {
                            if (valueChangedPopUp.IsOpen == false)
                            {
                                valueChangedPopUp.IsOpen = true;
                                popupTimer.Start();
                            }
                            else
                            {
                                // Restarting measures the full three seconds from the latest
                                // change: changes at 0 s and 2 s close the popup at 5 s.
                                popupTimer.Stop();
                                popupTimer.Start();
                                valueChangedPopUp.IsOpen = true;
                            }
                        })
                        );
                    }
                    ));
                    iTempThread.Name = "" + CurrentParam.strSymbol + "-TextBoxHandler_ParamValueChanged-" + System.DateTime.Now.ToString();
                    iTempThread.Start();
                }
            }
            catch (Exception Ex)
            {
                System.Console.WriteLine("WPFClient: TextBoxHandler_ParamValueChanged (Type:TextBox) Exception: " + Ex.Message);
            }
        }

        private void LanguageChanged(object sender, LanguageUpdatedArgs myEventArgs)
        {
            // Skipped while the parameter has no value. Otherwise the text box redraws its value
            // after the language switch.
            if (CurrentParam.GetValue() != null)
            {
                CurrentTextbox.UpdateValueTextBox();
            }
        }

        public Param GetCurrentParameter()
        {
            return CurrentParam;
        }

        public TextBoxWithUnit GetCurrentTextBoxWithUnit()
        {
            return CurrentTextbox;
        }

        /// <summary>
        /// The label's content is bound through the translator, so it follows language changes by
        /// itself, unlike the value text, which LanguageChanged refreshes explicitly.
        /// </summary>
        private static System.Windows.Controls.Label CreateLabelWithBinding(String myStringToTranslate)
        {
            var lMyLabel = new System.Windows.Controls.Label();
            lMyLabel.SetBinding(ContentControl.ContentProperty, LanguageHelper.GetTranslatorBinding(myStringToTranslate));
            return lMyLabel;
        }
    }
}
