/*
 * Shows three live values of one sub-device: an error message list, a status message list and a
 * temperature reading with a coloured progress bar. The constructor takes the sub-device from the
 * tree item, builds the view, and subscribes to the parent's CleanUp event.
 * BuildActualValuesStatic looks up each parameter by address; a found parameter gets a handler
 * plus event subscriptions, and a missing one disables or hides its controls. Later message and
 * value changes restart or stop blinking storyboards and recolour the bar. On cleanup, listeners
 * registered through CleanUpAdd are raised first, and then every subscription made here is
 * removed.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.IO.Ports;
using WelriRix.Language;
using System.Threading;
using System.Windows.Threading;

namespace WelriRix
{
    /// <summary>
    /// Interaction logic for ActualValuesViewStaticContent_2.xaml
    /// </summary>
    public partial class ActualValuesViewStaticContent_2 : ContentControl, ActualValuesView_Interface
    {
        /// <summary>
        /// Bits set in this mask are ignored when deciding whether the status heading blinks; the
        /// test is (ulValue &amp; ~mask) &gt; 0.
        /// </summary>
        const ulong c_ulStatusMask = 0x0;

        /// <summary>
        /// Sub-device whose parameters are shown; its location and link address every lookup in
        /// GetCurrentParam.
        /// </summary>
        private GartarioWCFLibrary.Model.SubDevice m_oSubDevice;

        /// <summary>
        /// Parent view whose CleanUp event drives the teardown in
        /// ActualValuesViewStaticContent_2_CleanUp.
        /// </summary>
        private ActualValuesViewContent m_oCurrentParent;

        /// <summary>
        /// Each handler stays null when its parameter is not found, so cleanup checks them before
        /// unsubscribing.
        /// </summary>
        private ActualValuesView_ItemsControlHandler MyErrorItemsControlHandler;
        private ActualValuesView_ItemsControlHandler MyStatusItemsControlHandler;
        private ActualValuesView_TextBoxHandler MyTemperature1TextBoxHandler;

        /// <summary>
        /// Minimum and Maximum of the temperature progress bar; WPF coerces a Value outside this
        /// range to the nearer end.
        /// </summary>
        private const int TempMin = -10;
        private const int TempMax = 120;

        /// <summary>
        /// Colour thresholds: up to 5 blue, above 5 up to 90 green, above 90 up to 100 yellow,
        /// above 100 red.
        /// </summary>
        private const int FirstTempBorder = 5;
        private const int SecondTempBorder = 90;
        private const int ThirdTempBorder = 100;

        /// <summary>
        /// Looked up by key from resources in the constructor; TryFindResource returns null if a
        /// key is absent.
        /// </summary>
        private Storyboard ErrorBlinkingStoryboard;
        private Storyboard StatusBlinkingStoryboard;

        /// <summary>
        /// Raised at the start of cleanup so that objects registered via CleanUpAdd can unhook
        /// before this view does.
        /// </summary>
        private event EventHandler m_eCleanUp;

        //**************************************** Constructor ********************************************************************
        public ActualValuesViewStaticContent_2(ImageTreeViewItem myPortExplorerItem, ActualValuesViewContent myParent)
        {
            // A failed cast is only written to the console, and construction then goes on with
            // whatever fields were set.
            try
            {
                m_oSubDevice = (GartarioWCFLibrary.Model.SubDevice)myPortExplorerItem.Content;
                m_oCurrentParent = myParent;
            }
            catch (Exception e)
            {
                Console.WriteLine("WPFClient: " + "ActualValuesViewStaticContent_2 Exception" + e);
            }

            // Must run before the named XAML elements and resources are used below.
            InitializeComponent();

            this.ErrorBlinkingStoryboard = this.TryFindResource("BlinkingError") as Storyboard;
            this.StatusBlinkingStoryboard = this.TryFindResource("BlinkingStatus") as Storyboard;

            // Storyboards must already be assigned here, because BuildActualValuesStatic may start
            // them.
            BuildActualValuesStatic();

            m_oCurrentParent.CleanUp += new System.EventHandler(this.ActualValuesViewStaticContent_2_CleanUp);
        }

        /// <summary>
        /// Unsubscribing with a new delegate works because delegates compare equal by target and
        /// method.
        /// </summary>
        private void ActualValuesViewStaticContent_2_CleanUp(object sender, EventArgs e)
        {
            // Listeners are notified before this view drops its own subscriptions.
            if (m_eCleanUp != null)
            {
                m_eCleanUp(this, new EventArgs());
            }

            if (MyErrorItemsControlHandler != null)
            {
                MyErrorItemsControlHandler.m_eMessagesChanged -= this.ErrorItemsControlHandler_MessagesChanged;
            }
            if (MyStatusItemsControlHandler != null)
            {
                MyStatusItemsControlHandler.m_eMessagesChanged -= this.StatusItemsControlHandler_MessagesChanged;
            }

            if (MyTemperature1TextBoxHandler != null)
            {
                // The parameter's events are removed so it no longer calls back into this view.
                MyTemperature1TextBoxHandler.GetCurrentParameter().ParamValueChanged -= this.TL1ProgressBar_ParamValueChanged;
                MyTemperature1TextBoxHandler.GetCurrentParameter().ParamAllChanged -= this.TL1ProgressBar_ParamAllChanged;
            }

            m_oCurrentParent.CleanUp -= new System.EventHandler(this.ActualValuesViewStaticContent_2_CleanUp);
        }

        //***************************************** Methods *********************************************************************
        public void BuildActualValuesStatic()
        {
            GartarioWCFLibrary.Model.Param pCurrentParam = null;
            GartarioWCFLibrary.Model.Link pCurrentSubDeviceLink = null;
            // Used only for the TL1 label, whose content comes from a MultiBinding built for the
            // link and parameter.
            DiagramMultiBindings oSubDeviceMultiBindings = new DiagramMultiBindings();

            pCurrentSubDeviceLink = new GartarioWCFLibrary.Model.Link(m_oSubDevice.oLink);
            const int GroupParamAssemblyID = 128;
            const int ParamAssemblyInstance = 0;
            const int ParamID = 13; //Error
            pCurrentSubDeviceLink.uc3GroupParamAssemblyID = GroupParamAssemblyID;
            pCurrentSubDeviceLink.uc4ParamAssemblyInstance = ParamAssemblyInstance;
            pCurrentSubDeviceLink.uc5ParamID = ParamID;
            if ((pCurrentParam = GetCurrentParam(pCurrentSubDeviceLink)) != null)
            {
                // Heading text and tooltip are bound through the language translator, so they
                // follow a language switch.
                ErrorMessageLabel.SetBinding(Label.ContentProperty, LanguageHelper.GetTranslatorBinding(pCurrentParam.strResourceName));
                ErrorMessageLabel.ToolTip = CreateLabelWithBinding(pCurrentParam.strResourceToolTip);

                // The handler fills ErrorMessageListBox from the parameter and raises
                // m_eMessagesChanged when the shown messages change.
                MyErrorItemsControlHandler = new ActualValuesView_ItemsControlHandler(pCurrentParam, this.ErrorMessageListBox, this);
                MyErrorItemsControlHandler.m_eMessagesChanged += this.ErrorItemsControlHandler_MessagesChanged;
                // Sets the initial blink state; later changes arrive through
                // ErrorItemsControlHandler_MessagesChanged.
                if (MyErrorItemsControlHandler.AreMessagesPresent())
                {
                    this.ErrorBlinkingStoryboard.Begin();
                }
            }
            else
            {
                this.ErrorMessageLabel.IsEnabled = false;
                this.ErrorMessageListBox.IsEnabled = false;
            }

            pCurrentSubDeviceLink = new GartarioWCFLibrary.Model.Link(m_oSubDevice.oLink);
            const int GroupParamAssemblyID2 = 128;
            const int ParamAssemblyInstance2 = 0;
            const int ParamID2 = 14; //Status
            pCurrentSubDeviceLink.uc3GroupParamAssemblyID = GroupParamAssemblyID2;
            pCurrentSubDeviceLink.uc4ParamAssemblyInstance = ParamAssemblyInstance2;
            pCurrentSubDeviceLink.uc5ParamID = ParamID2;
            if ((pCurrentParam = GetCurrentParam(pCurrentSubDeviceLink)) != null)
            {
                this.StatusMessageLabel.SetBinding(Label.ContentProperty, LanguageHelper.GetTranslatorBinding(pCurrentParam.strResourceName));
                this.StatusMessageLabel.ToolTip = CreateLabelWithBinding(pCurrentParam.strResourceToolTip);

                MyStatusItemsControlHandler = new ActualValuesView_ItemsControlHandler(pCurrentParam, this.StatusMessageListBox, this);
                MyStatusItemsControlHandler.m_eMessagesChanged += this.StatusItemsControlHandler_MessagesChanged;
                // Same test as StatusItemsControlHandler_MessagesChanged, run once for the value
                // present at build time.
                if ((MyStatusItemsControlHandler.GetCurrentParameter().ulValue & ~c_ulStatusMask) > 0)
                {
                    this.StatusBlinkingStoryboard.Begin();
                }
            }
            else
            {
                this.StatusMessageLabel.IsEnabled = false;
                this.StatusMessageListBox.IsEnabled = false;
            }

            pCurrentSubDeviceLink = new GartarioWCFLibrary.Model.Link(m_oSubDevice.oLink);
            const int GroupParamAssemblyID3 = 128;
            const int ParamAssemblyInstance3 = 0;
            const int ParamID3 = 7; //TL1
            pCurrentSubDeviceLink.uc3GroupParamAssemblyID = GroupParamAssemblyID3;
            pCurrentSubDeviceLink.uc4ParamAssemblyInstance = ParamAssemblyInstance3;
            pCurrentSubDeviceLink.uc5ParamID = ParamID3;
            if ((pCurrentParam = GetCurrentParam(pCurrentSubDeviceLink)) != null)
            {
                this.TL1Label.SetBinding(Label.ContentProperty, (System.Windows.Data.MultiBinding)oSubDeviceMultiBindings.getBindingByLink(pCurrentSubDeviceLink, pCurrentParam));
                this.TL1Label.ToolTip = CreateLabelWithBinding(pCurrentParam.strResourceToolTip);

                // The text box handler shows the temperature text that
                // TL1ProgressBar_ParamValueChanged later parses.
                MyTemperature1TextBoxHandler = new ActualValuesView_TextBoxHandler(pCurrentParam, m_oSubDevice.strLocation, false, this);
                pCurrentParam.ParamValueChanged += this.TL1ProgressBar_ParamValueChanged;
                pCurrentParam.ParamAllChanged += this.TL1ProgressBar_ParamAllChanged;

                // The handler's text box is placed into the border; the value handler casts this
                // child back to TextBoxWithUnit.
                this.TL1TextBoxBorder.Child = MyTemperature1TextBoxHandler.GetCurrentTextBoxWithUnit();
                MyTemperature1TextBoxHandler.GetCurrentTextBoxWithUnit().Background = Brushes.Transparent;
                MyTemperature1TextBoxHandler.GetCurrentTextBoxWithUnit().BorderThickness = new Thickness(0.0);
                TL1ProgressBar.Minimum = TempMin;
                TL1ProgressBar.Maximum = TempMax;
                // Called once directly so the bar gets its initial value and colour before any
                // change event.
                this.TL1ProgressBar_ParamValueChanged(this, new EventArgs());
            }
            else
            {
                this.TL1Label.IsEnabled = false;
                this.TL1ProgressBar.IsEnabled = false;
                this.TL1TextBoxBorder.IsEnabled = false;
                // Collapsing the grid removes the temperature row from layout, unlike the error
                // and status parts, which stay visible but disabled.
                this.Temperature1Grid.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Blinks the error heading while the handler reports any message and stops it when none
        /// remain.
        /// </summary>
        private void ErrorItemsControlHandler_MessagesChanged(object sender, EventArgs e)
        {
            if (((ActualValuesView_ItemsControlHandler)sender).AreMessagesPresent())
            {
                this.ErrorBlinkingStoryboard.Begin();
            }
            else
            {
                this.ErrorBlinkingStoryboard.Stop();
            }
        }

        private void StatusItemsControlHandler_MessagesChanged(object sender, EventArgs e)
        {
            // c_ulStatusMask masks out no bit, so the status heading blinks whenever any
            // bit of the raw value is set. The error heading instead follows AreMessagesPresent.
            if ((((ActualValuesView_ItemsControlHandler)sender).GetCurrentParameter().ulValue & ~c_ulStatusMask) > 0)
            {
                this.StatusBlinkingStoryboard.Begin();
            }
            else
            {
                this.StatusBlinkingStoryboard.Stop();
            }
        }

        /// <summary>
        /// Resets the bar range and reruns the value logic. The new thread only queues the work on
        /// the dispatcher, so the control updates run on the UI thread.
        /// </summary>
        private void TL1ProgressBar_ParamAllChanged(object sender, EventArgs e)
        {
            try
            {
                Thread ViewThread = new Thread(delegate ()
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        GartarioWCFLibrary.Model.Param pCurrentParam = MyTemperature1TextBoxHandler.GetCurrentParameter();
                        TL1ProgressBar.Minimum = TempMin;
                        TL1ProgressBar.Maximum = TempMax;
                        this.TL1ProgressBar_ParamValueChanged(this, new EventArgs());
                    }));
                });
                ViewThread.Name = "TL1ProgressBar_2_AllChangedThread";
                ViewThread.Start();
            }
            catch (Exception e2)
            {
                Console.WriteLine("WPFClient: ActualValuesViewStaticContent_2 (Type:TL1ProgressBar)" + " Exception: " + e2.Message);
            }
        }

        /// <summary>
        /// The value is taken from the text box text, not from the parameter. Example: text "95"
        /// parses to 95, above 90 and up to 100, so the bar turns yellow; text that does not parse
        /// sets 0 and turns blue.
        /// </summary>
        private void TL1ProgressBar_ParamValueChanged(object sender, EventArgs e)
        {
            try
            {
                Thread ViewThread = new Thread(delegate ()
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        double dResult;
                        // TryParse uses the current culture, so the decimal separator must match
                        // the one shown in the text box.
                        if (Double.TryParse(((TextBoxWithUnit)this.TL1TextBoxBorder.Child).ParamTextBox.Text, out dResult))
                        {
                            // Assigning a value outside -10..120 is coerced; 130 becomes 120,
                            // which is still above 100 and therefore red.
                            TL1ProgressBar.Value = dResult;
                        }
                        else
                        {
                            TL1ProgressBar.Value = 0;
                        }

                        // Negative readings down to the minimum also fall into the blue band.
                        if (TL1ProgressBar.Value <= FirstTempBorder)
                        {
                            SolidColorBrush pSolidColorBrush = new SolidColorBrush(Colors.Blue);
                            pSolidColorBrush.Opacity = 0.50;
                            TL1ProgressBar.Foreground = pSolidColorBrush;
                            ((TextBoxWithUnit)this.TL1TextBoxBorder.Child).Background = Brushes.Transparent;
                        }
                        else if (TL1ProgressBar.Value > FirstTempBorder && TL1ProgressBar.Value <= SecondTempBorder)
                        {
                            SolidColorBrush pSolidColorBrush = new SolidColorBrush(Colors.Green);
                            pSolidColorBrush.Opacity = 0.50;
                            TL1ProgressBar.Foreground = pSolidColorBrush;
                            ((TextBoxWithUnit)this.TL1TextBoxBorder.Child).Background = Brushes.Transparent;
                        }
                        else if (TL1ProgressBar.Value > SecondTempBorder && TL1ProgressBar.Value <= ThirdTempBorder)
                        {
                            SolidColorBrush pSolidColorBrush = new SolidColorBrush(Colors.Yellow);
                            pSolidColorBrush.Opacity = 0.50;
                            TL1ProgressBar.Foreground = pSolidColorBrush;
                            ((TextBoxWithUnit)this.TL1TextBoxBorder.Child).Background = Brushes.Transparent;
                        }
                        else if (TL1ProgressBar.Value > ThirdTempBorder)
                        {
                            SolidColorBrush pSolidColorBrush = new SolidColorBrush(Colors.Red);
                            pSolidColorBrush.Opacity = 0.50;
                            TL1ProgressBar.Foreground = pSolidColorBrush;
                            ((TextBoxWithUnit)this.TL1TextBoxBorder.Child).Background = Brushes.Transparent;
                        }
                    }));
                });
                // Thread names differ per handler, which helps tell them apart in a debugger.
                ViewThread.Name = "TL1ProgressBar_2_ValueChangedThread";
                ViewThread.Start();
            }
            catch (Exception e2)
            {
                Console.WriteLine("WPFClient: ActualValuesViewStaticContent_2 (Type:TL1ProgressBar)" + " Exception: " + e2.Message);
            }
        }

        //**************************************** GetCurrentDataStuff *********************************************************************
        private GartarioWCFLibrary.Model.ParamAssembly GetCurrentParamAssembly(GartarioWCFLibrary.Model.Link mySubDeviceLink)
        {
            // Looks up the parameter assembly at the sub-device's location for the given link.
            return App.MyModelAccess.GetParamAssembly(m_oSubDevice.strLocation, mySubDeviceLink);
        }

        private GartarioWCFLibrary.Model.Param GetCurrentParam(GartarioWCFLibrary.Model.Link mySubDeviceLink)
        {
            // Returns null when the model has no parameter for the link; BuildActualValuesStatic
            // relies on that to disable controls.
            return App.MyModelAccess.GetParam(m_oSubDevice.strLocation, mySubDeviceLink);
        }

        //**************************************** Helper *********************************************************************
        private string GetStartValue(GartarioWCFLibrary.Model.Param myParam)
        {
            // An empty string is returned when the parameter has no value yet, instead of
            // converting a null value.
            if (myParam.GetValue() != null)
            {
                return myParam.ValueToStringConverter(true);
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// Returns a new Label whose content is bound to the translated text for the resource key;
        /// used as a tooltip.
        /// </summary>
        private static Label CreateLabelWithBinding(string myStringToTranslate)
        {
            Label pLabel = new Label();
            pLabel.SetBinding(Label.ContentProperty, LanguageHelper.GetTranslatorBinding(myStringToTranslate));
            return pLabel;
        }

        //**************************************** Events *********************************************************************
        public void CleanUpAdd(EventHandler oEventHandler)
        {
            if (oEventHandler != null)
            {
                m_eCleanUp += oEventHandler;
            }
        }

        /// <summary>
        /// Removing a handler that was never added leaves the event unchanged.
        /// </summary>
        public void CleanUpSub(EventHandler oEventHandler)
        {
            if (oEventHandler != null)
            {
                m_eCleanUp -= oEventHandler;
            }
        }
    }
}
