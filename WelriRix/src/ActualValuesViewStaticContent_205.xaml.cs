/*
 * Builds and maintains a WPF panel of live values for one sub-device. The constructor resolves
 * each parameter through the application model by a link path, binds every one it finds to a label
 * and a value box, and disables or collapses the row of any parameter that is missing. A master
 * slider and progress bar mirror one parameter at ten times its value. The slider follows the
 * parameter until the user drags it, and then writes back instead. Seven message lists each start
 * or stop a blinking storyboard from their change events, and two tune buttons write 1 or 0 to a
 * fixed parameter. The hosting parent's CleanUp event first forwards this control's own CleanUp
 * event to outside subscribers and then detaches every handler this control attached.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using GartarioWCFLibrary.Model;
using WelriRix.Language;

namespace WelriRix
{
    /// <summary>
    /// Interaction logic for ActualValuesViewStaticContent_205.xaml
    /// </summary>
    public partial class ActualValuesViewStaticContent_205 : ContentControl, ActualValuesView_Interface
    {
        /// <summary>
        /// Bits kept out of the status blink test: the status storyboard blinks when any bit above
        /// the low four (0xF) is set in the status value.
        /// </summary>
        private const ulong c_ulStatusMask = (ulong)0xF;
        /// <summary>
        /// Bit set for the control list, tested against 1 shifted by the control value. 0x7E has
        /// bits 1 through 6 set, so values 1 to 6 blink and 0 or 7 do not.
        /// </summary>
        private const ulong c_ulControlMask = (ulong)0x7E;
        /// <summary>
        /// Bit set for the tune list, used like the control mask. 0xDF8 has bits 3 to 8, 10 and 11
        /// set, so a tune value of 9 or 2 does not blink and 4 does.
        /// </summary>
        private const ulong c_ulTuneMask = (ulong)0xDF8;
        /// <summary>
        /// Shared bit set for the heat and cool lists. 0x1F &lt;&lt; 2 is 0x7C, bits 2 through 6,
        /// so values 2 to 6 blink and 0, 1 or 7 do not.
        /// </summary>
        private const ulong c_ulHeatCoolMask = (ulong)0x1F << 2;

        /// <summary>
        /// Sub-device shown by this view, taken from the explorer item's Content. Its link is
        /// copied as the base of every parameter path, and its location is passed to the model
        /// lookups and the text box handlers.
        /// </summary>
        private SubDevice m_oSubDevice;
        private ActualValuesViewContent m_oCurrentParent;   // Parent controll where this UI Element is hosted in.
        /// <summary>
        /// Handler for the master parameter. It is stored in a field because the slider handlers
        /// and the cleanup code reach the parameter through it. It stays null when the master
        /// parameter is missing, and cleanup tests for that.
        /// </summary>
        private ActualValuesView_TextBoxHandler m_oMasterTextBoxHandler;
        /// <summary>
        /// The seven message list handlers are kept so that cleanup can detach their
        /// m_eMessagesChanged subscriptions. Each stays null when its parameter is not found.
        /// </summary>
        private ActualValuesView_ItemsControlHandler m_oErrorItemsControlHandler;
        private ActualValuesView_ItemsControlHandler m_oStatusItemsControlHandler;
        private ActualValuesView_ItemsControlHandler m_oMonitorItemsControlHandler;
        private ActualValuesView_ItemsControlHandler m_oControlItemsControlHandler;
        private ActualValuesView_ItemsControlHandler m_oTuneItemsControlHandler;
        private ActualValuesView_ItemsControlHandler m_oHeatItemsControlHandler;
        private ActualValuesView_ItemsControlHandler m_oCoolItemsControlHandler;
        /// <summary>
        /// Setpoint and limit handlers are stored, unlike the plain row handlers, and are created
        /// with the same true flag as the master handler. Their text boxes are shown in bold.
        /// </summary>
        private ActualValuesView_TextBoxHandler m_oTuneSetpointTextBoxHandler;
        private ActualValuesView_TextBoxHandler m_oTuneLimitTextBoxHandler;

        private const int c_nTempMin = -10;
        private const int c_nTempMax = 120;

        private const int c_nFirstTempBorder = 5;

        private const int c_nSecondTempBorder = 90;
        private const int c_nThirdTempBorder = 100;

        /// <summary>
        /// True while the mouse is held on the master slider. While it is set, incoming parameter
        /// values do not move the slider, and slider moves are written to the parameter.
        /// </summary>
        private bool m_bMasterSliderEditMode = false;
        /// <summary>
        /// Blinking storyboards, one per message list, looked up by resource key in the
        /// constructor. The message handlers begin or stop them.
        /// </summary>
        private Storyboard m_oErrorBlinkingStoryboard;
        private Storyboard m_oStatusBlinkingStoryboard;
        private Storyboard m_oMonitorBlinkingStoryboard;
        private Storyboard m_oControlBlinkingStoryboard;
        private Storyboard m_oTuneBlinkingStoryboard;
        private Storyboard m_oHeatBlinkingStoryboard;
        private Storyboard m_oCoolBlinkingStoryboard;

        /// <summary>
        /// Takes the sub-device from the explorer item and registers with the parent's CleanUp
        /// event. Construction order matters: the XAML elements and resources must exist before the
        /// storyboards are looked up and the rows are bound.
        /// </summary>
        public ActualValuesViewStaticContent_205(ImageTreeViewItem oPortExplorerItem, ActualValuesViewContent oParent)
        {
            try
            {
                // The explicit cast throws if Content is not a SubDevice, and a null item throws
                // as well. Either exception lands in the catch below.
                m_oSubDevice = (SubDevice)(oPortExplorerItem.Content);
                m_oCurrentParent = oParent;
            }
            catch (Exception ex)
            {
                // The exception text is written to the console and construction goes on to
                // InitializeComponent.
                System.Console.WriteLine("WPFClient: ActualValuesViewStaticContent_205 Exception" + ex);
            }

            // Creates the named XAML elements (labels, borders, list boxes, slider) that
            // BuildActualValuesStatic and the storyboard lookups below use.
            InitializeComponent();

            // TryFindResource searches this element's resources and then its ancestors' and the
            // application's. It returns null when the key is absent, and the as cast also yields
            // null for a resource that is not a Storyboard.
            m_oErrorBlinkingStoryboard = TryFindResource("BlinkingError") as Storyboard;
            m_oStatusBlinkingStoryboard = TryFindResource("BlinkingStatus") as Storyboard;
            m_oMonitorBlinkingStoryboard = TryFindResource("BlinkingMonitor") as Storyboard;
            m_oControlBlinkingStoryboard = TryFindResource("BlinkingControl") as Storyboard;
            m_oTuneBlinkingStoryboard = TryFindResource("BlinkingTune") as Storyboard;
            m_oHeatBlinkingStoryboard = TryFindResource("BlinkingHeat") as Storyboard;
            m_oCoolBlinkingStoryboard = TryFindResource("BlinkingCool") as Storyboard;

            // build ActualValuesView
            BuildActualValuesStatic();

            // install an Event Handler for the source tab's clean up event
            m_oCurrentParent.CleanUp += new EventHandler(ActualValuesViewStaticContent_205_CleanUp);
        }

        /// <summary>
        /// Runs when the hosting parent raises CleanUp. Outside subscribers are notified first,
        /// then every subscription made while the view was built is undone, so that the parameters
        /// and message handlers no longer call back into this view.
        /// </summary>
        void ActualValuesViewStaticContent_205_CleanUp(object sender, EventArgs e)
        {

            // Raised before any detaching, so subscribers added through CleanUpAdd still see this
            // control fully wired.
            if (m_eCleanUp != null)
            {
                m_eCleanUp(this, new EventArgs());
            }

            // The master slider handlers were attached only when the master parameter was found. A
            // non-null handler is the marker that they need removing.
            if (m_oMasterTextBoxHandler != null)
            {
                m_oMasterTextBoxHandler.GetCurrentParameter().ParamValueChanged -= MasterSlider_ParamValueChanged;
                m_oMasterTextBoxHandler.GetCurrentParameter().ParamAllChanged -= MasterSlider_ParamAllChanged;
                MasterSlider.PreviewMouseDown -= MasterSlider_PreviewMouseDown;
                MasterSlider.PreviewMouseUp -= MasterSlider_PreviewMouseUp;
            }

            // Each message list unsubscribe is guarded the same way, because a list whose
            // parameter was missing never got a handler.
            if (m_oErrorItemsControlHandler != null)
            {
                m_oErrorItemsControlHandler.m_eMessagesChanged -= ErrorItemsControlHandler_MessagesChanged;
            }

            if (m_oStatusItemsControlHandler != null)
            {
                m_oStatusItemsControlHandler.m_eMessagesChanged -= StatusItemsControlHandler_MessagesChanged;
            }

            if (m_oMonitorItemsControlHandler != null)
            {
                m_oMonitorItemsControlHandler.m_eMessagesChanged -= MonitorItemsControlHandler_MessagesChanged;
            }

            if (m_oControlItemsControlHandler != null)
            {
                m_oControlItemsControlHandler.m_eMessagesChanged -= ControlItemsControlHandler_MessagesChanged;
            }

            if (m_oTuneItemsControlHandler != null)
            {
                m_oTuneItemsControlHandler.m_eMessagesChanged -= TuneItemsControlHandler_MessagesChanged;
            }

            if (m_oHeatItemsControlHandler != null)
            {
                m_oHeatItemsControlHandler.m_eMessagesChanged -= HeatItemsControlHandler_MessagesChanged;
            }

            if (m_oCoolItemsControlHandler != null)
            {
                m_oCoolItemsControlHandler.m_eMessagesChanged -= CoolItemsControlHandler_MessagesChanged;
            }

            // Removing itself from the parent's event stops this method from running a second time
            // if the parent raises CleanUp again.
            m_oCurrentParent.CleanUp -= ActualValuesViewStaticContent_205_CleanUp;
        }

        /// <summary>
        /// Resolves each row's parameter through GetCurrentParam by a link path and binds the
        /// label, tooltip and value box of every row it finds. Missing rows are disabled, and most
        /// of them are also collapsed. The rows are independent, so they can be reordered, but each
        /// one needs its own fresh Link.
        /// </summary>
        public void BuildActualValuesStatic()
        {
            Param oParam;
            Link oSubDeviceLink;
            // One DiagramMultiBindings instance serves the first sixteen rows. Their labels come
            // from getBindingByLink, while the later rows bind the translated resource name
            // instead.
            DiagramMultiBindings oMultiBindings = new DiagramMultiBindings();

            // Device SubDevice 100.130.0.0
            oSubDeviceLink = new Link(m_oSubDevice.oLink);
            // A fresh Link is built from the sub-device link for every row, so fields set for an
            // earlier row do not carry over.
            oSubDeviceLink.uc1GroupSubDeviceID = (byte)DEF.enuGroupSubDeviceIDs.DI;
            // Assembly 130, instance 0, parameter 1. The next fifteen blocks keep assembly 130 and
            // vary only the instance (0, 1, 2) and the parameter ID (1, 0, 5, 11, 9), which makes
            // a grid of five row kinds by three instances.
            oSubDeviceLink.uc3GroupParamAssemblyID = 130;
            oSubDeviceLink.uc4ParamAssemblyInstance = 0;
            oSubDeviceLink.uc5ParamID = 1;

            // A null result means the model has no such parameter for this sub-device location,
            // and the else branch hides the row.
            if ((oParam = GetCurrentParam(oSubDeviceLink)) != null)
            {
                // The label content comes from a multi-binding built from this link and parameter,
                // rather than from the translated resource name used by the rows further down.
                this.UL1Label.SetBinding(ContentProperty, oMultiBindings.getBindingByLink(oSubDeviceLink, oParam));
                this.UL1Label.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                // A display handler created with the false flag. Only its text box is kept, placed
                // in the border, and the handler itself is not stored.
                ActualValuesView_TextBoxHandler oHandler = new ActualValuesView_TextBoxHandler(oParam, m_oSubDevice.strLocation, false, this);
                this.UL1TextBoxBorder.Child = oHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                // The label and border are disabled, and collapsing the stack panel removes the
                // row from the layout altogether.
                this.UL1Label.IsEnabled = false;
                this.UL1TextBoxBorder.IsEnabled = false;
                UL1StackPanel.Visibility = Visibility.Collapsed;
            }

            // Device SubDevice 100.130.1.0
            oSubDeviceLink = new Link(m_oSubDevice.oLink);
            oSubDeviceLink.uc1GroupSubDeviceID = (byte)DEF.enuGroupSubDeviceIDs.DI;
            oSubDeviceLink.uc3GroupParamAssemblyID = 130;
            oSubDeviceLink.uc4ParamAssemblyInstance = 1;
            oSubDeviceLink.uc5ParamID = 1;

            if ((oParam = GetCurrentParam(oSubDeviceLink)) != null)
            {
                this.UL2Label.SetBinding(ContentProperty, oMultiBindings.getBindingByLink(oSubDeviceLink, oParam));
                this.UL2Label.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                ActualValuesView_TextBoxHandler oHandler = new ActualValuesView_TextBoxHandler(oParam, m_oSubDevice.strLocation, false, this);
                this.UL2TextBoxBorder.Child = oHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                this.UL2Label.IsEnabled = false;
                this.UL2TextBoxBorder.IsEnabled = false;
                UL2StackPanel.Visibility = Visibility.Collapsed;
            }
            // Device SubDevice 100.130.2.0
            oSubDeviceLink = new Link(m_oSubDevice.oLink);
            oSubDeviceLink.uc1GroupSubDeviceID = (byte)DEF.enuGroupSubDeviceIDs.DI;
            oSubDeviceLink.uc3GroupParamAssemblyID = 130;
            oSubDeviceLink.uc4ParamAssemblyInstance = 2;
            oSubDeviceLink.uc5ParamID = 1;

            if ((oParam = GetCurrentParam(oSubDeviceLink)) != null)
            {
                this.UL3Label.SetBinding(ContentProperty, oMultiBindings.getBindingByLink(oSubDeviceLink, oParam));
                this.UL3Label.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                ActualValuesView_TextBoxHandler oHandler = new ActualValuesView_TextBoxHandler(oParam, m_oSubDevice.strLocation, false, this);
                this.UL3TextBoxBorder.Child = oHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                this.UL3Label.IsEnabled = false;
                this.UL3TextBoxBorder.IsEnabled = false;
                UL3StackPanel.Visibility = Visibility.Collapsed;
            }
            // Device SubDevice 100.130.0.0
            oSubDeviceLink = new Link(m_oSubDevice.oLink);
            oSubDeviceLink.uc1GroupSubDeviceID = (byte)DEF.enuGroupSubDeviceIDs.DI;
            oSubDeviceLink.uc3GroupParamAssemblyID = 130;
            oSubDeviceLink.uc4ParamAssemblyInstance = 0;
            // Same instance as the first row but parameter ID 0. The UML rows use IDs 0, the UL
            // rows 1, the IL rows 5, the RL rows 11 and the PL rows 9.
            oSubDeviceLink.uc5ParamID = 0;

            if ((oParam = GetCurrentParam(oSubDeviceLink)) != null)
            {
                this.UML1Label.SetBinding(ContentProperty, oMultiBindings.getBindingByLink(oSubDeviceLink, oParam));
                this.UML1Label.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                ActualValuesView_TextBoxHandler oHandler = new ActualValuesView_TextBoxHandler(oParam, m_oSubDevice.strLocation, false, this);
                this.UML1TextBoxBorder.Child = oHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                this.UML1Label.IsEnabled = false;
                this.UML1TextBoxBorder.IsEnabled = false;
                UML1StackPanel.Visibility = Visibility.Collapsed;
            }
            // Device SubDevice 100.130.1.0
            oSubDeviceLink = new Link(m_oSubDevice.oLink);
            oSubDeviceLink.uc1GroupSubDeviceID = (byte)DEF.enuGroupSubDeviceIDs.DI;
            oSubDeviceLink.uc3GroupParamAssemblyID = 130;
            oSubDeviceLink.uc4ParamAssemblyInstance = 1;
            oSubDeviceLink.uc5ParamID = 0;

            if ((oParam = GetCurrentParam(oSubDeviceLink)) != null)
            {
                this.UML2Label.SetBinding(ContentProperty, oMultiBindings.getBindingByLink(oSubDeviceLink, oParam));
                this.UML2Label.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                ActualValuesView_TextBoxHandler oHandler = new ActualValuesView_TextBoxHandler(oParam, m_oSubDevice.strLocation, false, this);
                this.UML2TextBoxBorder.Child = oHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                this.UML2Label.IsEnabled = false;
                this.UML2TextBoxBorder.IsEnabled = false;
                UML2StackPanel.Visibility = Visibility.Collapsed;
            }
            // Device SubDevice 100.130.2.0
            oSubDeviceLink = new Link(m_oSubDevice.oLink);
            oSubDeviceLink.uc1GroupSubDeviceID = (byte)DEF.enuGroupSubDeviceIDs.DI;
            oSubDeviceLink.uc3GroupParamAssemblyID = 130;
            oSubDeviceLink.uc4ParamAssemblyInstance = 2;
            oSubDeviceLink.uc5ParamID = 0;

            if ((oParam = GetCurrentParam(oSubDeviceLink)) != null)
            {
                this.UML3Label.SetBinding(ContentProperty, oMultiBindings.getBindingByLink(oSubDeviceLink, oParam));
                this.UML3Label.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                ActualValuesView_TextBoxHandler oHandler = new ActualValuesView_TextBoxHandler(oParam, m_oSubDevice.strLocation, false, this);
                this.UML3TextBoxBorder.Child = oHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                this.UML3Label.IsEnabled = false;
                this.UML3TextBoxBorder.IsEnabled = false;
                UML3StackPanel.Visibility = Visibility.Collapsed;
            }

            // Device SubDevice 100.130.0.0
            oSubDeviceLink = new Link(m_oSubDevice.oLink);
            oSubDeviceLink.uc1GroupSubDeviceID = (byte)DEF.enuGroupSubDeviceIDs.DI;
            oSubDeviceLink.uc3GroupParamAssemblyID = 130;
            oSubDeviceLink.uc4ParamAssemblyInstance = 0;
            // IL rows: parameter ID 5 in instances 0, 1 and 2.
            oSubDeviceLink.uc5ParamID = 5;

            if ((oParam = GetCurrentParam(oSubDeviceLink)) != null)
            {
                this.IL1Label.SetBinding(ContentProperty, oMultiBindings.getBindingByLink(oSubDeviceLink, oParam));
                this.IL1Label.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                ActualValuesView_TextBoxHandler oHandler = new ActualValuesView_TextBoxHandler(oParam, m_oSubDevice.strLocation, false, this);
                this.IL1TextBoxBorder.Child = oHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                this.IL1Label.IsEnabled = false;
                this.IL1TextBoxBorder.IsEnabled = false;
                IL1StackPanel.Visibility = Visibility.Collapsed;
            }
            // Device SubDevice 100.130.1.0
            oSubDeviceLink = new Link(m_oSubDevice.oLink);
            oSubDeviceLink.uc1GroupSubDeviceID = (byte)DEF.enuGroupSubDeviceIDs.DI;
            oSubDeviceLink.uc3GroupParamAssemblyID = 130;
            oSubDeviceLink.uc4ParamAssemblyInstance = 1;
            oSubDeviceLink.uc5ParamID = 5;

            if ((oParam = GetCurrentParam(oSubDeviceLink)) != null)
            {
                this.IL2Label.SetBinding(ContentProperty, oMultiBindings.getBindingByLink(oSubDeviceLink, oParam));
                this.IL2Label.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                ActualValuesView_TextBoxHandler oHandler = new ActualValuesView_TextBoxHandler(oParam, m_oSubDevice.strLocation, false, this);
                this.IL2TextBoxBorder.Child = oHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                this.IL2Label.IsEnabled = false;
                this.IL2TextBoxBorder.IsEnabled = false;
                IL2StackPanel.Visibility = Visibility.Collapsed;
            }
            // Device SubDevice 100.130.2.0
            oSubDeviceLink = new Link(m_oSubDevice.oLink);
            oSubDeviceLink.uc1GroupSubDeviceID = (byte)DEF.enuGroupSubDeviceIDs.DI;
            oSubDeviceLink.uc3GroupParamAssemblyID = 130;
            oSubDeviceLink.uc4ParamAssemblyInstance = 2;
            oSubDeviceLink.uc5ParamID = 5;

            if ((oParam = GetCurrentParam(oSubDeviceLink)) != null)
            {
                this.IL3Label.SetBinding(ContentProperty, oMultiBindings.getBindingByLink(oSubDeviceLink, oParam));
                this.IL3Label.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                ActualValuesView_TextBoxHandler oHandler = new ActualValuesView_TextBoxHandler(oParam, m_oSubDevice.strLocation, false, this);
                this.IL3TextBoxBorder.Child = oHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                this.IL3Label.IsEnabled = false;
                this.IL3TextBoxBorder.IsEnabled = false;
                IL3StackPanel.Visibility = Visibility.Collapsed;
            }

            // Device SubDevice 100.130.0.0
            oSubDeviceLink = new Link(m_oSubDevice.oLink);
            oSubDeviceLink.uc1GroupSubDeviceID = (byte)DEF.enuGroupSubDeviceIDs.DI;
            oSubDeviceLink.uc3GroupParamAssemblyID = 130;
            oSubDeviceLink.uc4ParamAssemblyInstance = 0;
            // RL rows: parameter ID 11 in instances 0, 1 and 2.
            oSubDeviceLink.uc5ParamID = 11;

            if ((oParam = GetCurrentParam(oSubDeviceLink)) != null)
            {
                this.RL1Label.SetBinding(ContentProperty, oMultiBindings.getBindingByLink(oSubDeviceLink, oParam));
                this.RL1Label.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                ActualValuesView_TextBoxHandler oHandler = new ActualValuesView_TextBoxHandler(oParam, m_oSubDevice.strLocation, false, this);
                this.RL1TextBoxBorder.Child = oHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                this.RL1Label.IsEnabled = false;
                this.RL1TextBoxBorder.IsEnabled = false;
                RL1StackPanel.Visibility = Visibility.Collapsed;
            }
            // Device SubDevice 100.130.1.0
            oSubDeviceLink = new Link(m_oSubDevice.oLink);
            oSubDeviceLink.uc1GroupSubDeviceID = (byte)DEF.enuGroupSubDeviceIDs.DI;
            oSubDeviceLink.uc3GroupParamAssemblyID = 130;
            oSubDeviceLink.uc4ParamAssemblyInstance = 1;
            oSubDeviceLink.uc5ParamID = 11;

            if ((oParam = GetCurrentParam(oSubDeviceLink)) != null)
            {
                this.RL2Label.SetBinding(ContentProperty, oMultiBindings.getBindingByLink(oSubDeviceLink, oParam));
                this.RL2Label.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                ActualValuesView_TextBoxHandler oHandler = new ActualValuesView_TextBoxHandler(oParam, m_oSubDevice.strLocation, false, this);
                this.RL2TextBoxBorder.Child = oHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                this.RL2Label.IsEnabled = false;
                this.RL2TextBoxBorder.IsEnabled = false;
                RL2StackPanel.Visibility = Visibility.Collapsed;
            }
            // Device SubDevice 100.130.2.0
            oSubDeviceLink = new Link(m_oSubDevice.oLink);
            oSubDeviceLink.uc1GroupSubDeviceID = (byte)DEF.enuGroupSubDeviceIDs.DI;
            oSubDeviceLink.uc3GroupParamAssemblyID = 130;
            oSubDeviceLink.uc4ParamAssemblyInstance = 2;
            oSubDeviceLink.uc5ParamID = 11;

            if ((oParam = GetCurrentParam(oSubDeviceLink)) != null)
            {
                this.RL3Label.SetBinding(ContentProperty, oMultiBindings.getBindingByLink(oSubDeviceLink, oParam));
                this.RL3Label.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                ActualValuesView_TextBoxHandler oHandler = new ActualValuesView_TextBoxHandler(oParam, m_oSubDevice.strLocation, false, this);
                this.RL3TextBoxBorder.Child = oHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                this.RL3Label.IsEnabled = false;
                this.RL3TextBoxBorder.IsEnabled = false;
                RL3StackPanel.Visibility = Visibility.Collapsed;
            }

            // Device SubDevice 100.130.0.0
            oSubDeviceLink = new Link(m_oSubDevice.oLink);
            oSubDeviceLink.uc1GroupSubDeviceID = (byte)DEF.enuGroupSubDeviceIDs.DI;
            oSubDeviceLink.uc3GroupParamAssemblyID = 130;
            oSubDeviceLink.uc4ParamAssemblyInstance = 0;
            // PL rows: parameter ID 9 in instances 0, 1 and 2.
            oSubDeviceLink.uc5ParamID = 9;

            if ((oParam = GetCurrentParam(oSubDeviceLink)) != null)
            {
                this.PL1Label.SetBinding(ContentProperty, oMultiBindings.getBindingByLink(oSubDeviceLink, oParam));
                this.PL1Label.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                ActualValuesView_TextBoxHandler oHandler = new ActualValuesView_TextBoxHandler(oParam, m_oSubDevice.strLocation, false, this);
                this.PL1TextBoxBorder.Child = oHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                this.PL1Label.IsEnabled = false;
                this.PL1TextBoxBorder.IsEnabled = false;
                PL1StackPanel.Visibility = Visibility.Collapsed;
            }
            // Device SubDevice 100.130.1.0
            oSubDeviceLink = new Link(m_oSubDevice.oLink);
            oSubDeviceLink.uc1GroupSubDeviceID = (byte)DEF.enuGroupSubDeviceIDs.DI;
            oSubDeviceLink.uc3GroupParamAssemblyID = 130;
            oSubDeviceLink.uc4ParamAssemblyInstance = 1;
            oSubDeviceLink.uc5ParamID = 9;

            if ((oParam = GetCurrentParam(oSubDeviceLink)) != null)
            {
                this.PL2Label.SetBinding(ContentProperty, oMultiBindings.getBindingByLink(oSubDeviceLink, oParam));
                this.PL2Label.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                ActualValuesView_TextBoxHandler oHandler = new ActualValuesView_TextBoxHandler(oParam, m_oSubDevice.strLocation, false, this);
                this.PL2TextBoxBorder.Child = oHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                this.PL2Label.IsEnabled = false;
                this.PL2TextBoxBorder.IsEnabled = false;
                PL2StackPanel.Visibility = Visibility.Collapsed;
            }
            // Device SubDevice 100.130.2.0
            oSubDeviceLink = new Link(m_oSubDevice.oLink);
            oSubDeviceLink.uc1GroupSubDeviceID = (byte)DEF.enuGroupSubDeviceIDs.DI;
            oSubDeviceLink.uc3GroupParamAssemblyID = 130;
            oSubDeviceLink.uc4ParamAssemblyInstance = 2;
            oSubDeviceLink.uc5ParamID = 9;

            if ((oParam = GetCurrentParam(oSubDeviceLink)) != null)
            {
                this.PL3Label.SetBinding(ContentProperty, oMultiBindings.getBindingByLink(oSubDeviceLink, oParam));
                this.PL3Label.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                ActualValuesView_TextBoxHandler oHandler = new ActualValuesView_TextBoxHandler(oParam, m_oSubDevice.strLocation, false, this);
                this.PL3TextBoxBorder.Child = oHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                this.PL3Label.IsEnabled = false;
                this.PL3TextBoxBorder.IsEnabled = false;
                PL3StackPanel.Visibility = Visibility.Collapsed;
            }

            // Device SubDevice 100.128.0.0
            oSubDeviceLink = new Link(m_oSubDevice.oLink);
            oSubDeviceLink.uc1GroupSubDeviceID = (byte)DEF.enuGroupSubDeviceIDs.DI;
            // The total row switches to assembly 128, instance 0, parameter 0, and still uses the
            // multi-binding label.
            oSubDeviceLink.uc3GroupParamAssemblyID = 128;
            oSubDeviceLink.uc4ParamAssemblyInstance = 0;
            oSubDeviceLink.uc5ParamID = 0;

            if ((oParam = GetCurrentParam(oSubDeviceLink)) != null)
            {
                this.PTotalLabel.SetBinding(ContentProperty, oMultiBindings.getBindingByLink(oSubDeviceLink, oParam));
                this.PTotalLabel.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                ActualValuesView_TextBoxHandler oHandler = new ActualValuesView_TextBoxHandler(oParam, m_oSubDevice.strLocation, false, this);
                this.PTotalTextBoxBorder.Child = oHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                this.PTotalLabel.IsEnabled = false;
                this.PTotalTextBoxBorder.IsEnabled = false;
                PTotalStackPanel.Visibility = Visibility.Collapsed;
            }

            // Device SubDevice 100.128.0.0
            oSubDeviceLink = new Link(m_oSubDevice.oLink);
            // No group sub-device ID is set here, so this path keeps the ID copied from the
            // sub-device's own link instead of DI.
            oSubDeviceLink.uc3GroupParamAssemblyID = 128;
            oSubDeviceLink.uc4ParamAssemblyInstance = 0;
            oSubDeviceLink.uc5ParamID = 1;

            if ((oParam = GetCurrentParam(oSubDeviceLink)) != null)
            {
                // From here on the labels show the translated resource name of the parameter
                // through LanguageHelper.
                this.ProcessLabel.SetBinding(ContentProperty, LanguageHelper.GetTranslatorBinding(oParam.strResourceName));
                this.ProcessLabel.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                ActualValuesView_TextBoxHandler oHandler = new ActualValuesView_TextBoxHandler(oParam, m_oSubDevice.strLocation, false, this);
                this.ProcessTextBoxBorder.Child = oHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                this.ProcessLabel.IsEnabled = false;
                this.ProcessTextBoxBorder.IsEnabled = false;
                ProcessStackPanel.Visibility = Visibility.Collapsed;
            }

            // Device SubDevice 100.128.0.0
            oSubDeviceLink = new Link(m_oSubDevice.oLink);
            // Same assembly, instance and parameter as the Out row below. This one keeps the
            // sub-device's group ID, while the Out row sets DI, so the two rows can resolve to
            // different parameters.
            oSubDeviceLink.uc3GroupParamAssemblyID = 128;
            oSubDeviceLink.uc4ParamAssemblyInstance = 0;
            oSubDeviceLink.uc5ParamID = 3;

            if ((oParam = GetCurrentParam(oSubDeviceLink)) != null)
            {
                this.ActuatorLabel.SetBinding(ContentProperty, LanguageHelper.GetTranslatorBinding(oParam.strResourceName));
                this.ActuatorLabel.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                ActualValuesView_TextBoxHandler oHandler = new ActualValuesView_TextBoxHandler(oParam, m_oSubDevice.strLocation, false, this);
                this.ActuatorTextBoxBorder.Child = oHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                this.ActuatorLabel.IsEnabled = false;
                this.ActuatorTextBoxBorder.IsEnabled = false;
                ActuatorStackPanel.Visibility = Visibility.Collapsed;
            }

            // Device SubDevice 100.128.0.0
            oSubDeviceLink = new Link(m_oSubDevice.oLink);
            // Out row: assembly 128, parameter 3 under the DI group ID.
            oSubDeviceLink.uc1GroupSubDeviceID = (byte)DEF.enuGroupSubDeviceIDs.DI;
            oSubDeviceLink.uc3GroupParamAssemblyID = 128;
            oSubDeviceLink.uc4ParamAssemblyInstance = 0;
            oSubDeviceLink.uc5ParamID = 3;

            if ((oParam = GetCurrentParam(oSubDeviceLink)) != null)
            {
                this.OutLabel.SetBinding(ContentProperty, LanguageHelper.GetTranslatorBinding(oParam.strResourceName));
                this.OutLabel.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                ActualValuesView_TextBoxHandler oHandler = new ActualValuesView_TextBoxHandler(oParam, m_oSubDevice.strLocation, false, this);
                this.OutTextBoxBorder.Child = oHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                this.OutLabel.IsEnabled = false;
                this.OutTextBoxBorder.IsEnabled = false;
                OutStackPanel.Visibility = Visibility.Collapsed;
            }

            // Device SubDevice 100.80.0.0
            oSubDeviceLink = new Link(m_oSubDevice.oLink);
            // The master parameter, 80.0.16 under the sub-device's own group ID. It drives the
            // text box, the slider and the progress bar together.
            oSubDeviceLink.uc3GroupParamAssemblyID = 80;
            oSubDeviceLink.uc4ParamAssemblyInstance = 0;
            oSubDeviceLink.uc5ParamID = 16;

            if ((oParam = GetCurrentParam(oSubDeviceLink)) != null)
            {
                this.MasterLabel.SetBinding(ContentProperty, LanguageHelper.GetTranslatorBinding(oParam.strResourceName));
                this.MasterLabel.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                // Stored and created with the true flag, unlike the display rows. Its parameter's
                // ParamValueChanged event is also what the slider mouse handlers toggle.
                m_oMasterTextBoxHandler = new ActualValuesView_TextBoxHandler(oParam, m_oSubDevice.strLocation, true, this);

                double nValue;
                // The slider and progress bar work in tenths. A minimum string of "-1.25" parses
                // to -1.25, times 10 gives -12.5, and Math.Truncate (toward zero) gives -12. An
                // unparsable minimum falls back to 0.
                if (double.TryParse(oParam.ValueToStringConverter(oParam.GetMin(), false), out nValue))
                {
                    this.MasterSlider.Minimum = Math.Truncate(nValue * 10);
                    this.MasterProgressBar.Minimum = Math.Truncate(nValue * 10);
                }
                else
                {
                    this.MasterSlider.Minimum = 0;
                    this.MasterProgressBar.Minimum = 0;
                }

                // The maximum is scaled the same way, so "50" gives 500. An unparsable maximum
                // falls back to 100.
                if (double.TryParse(oParam.ValueToStringConverter(oParam.GetMax(), false), out nValue))
                {
                    this.MasterSlider.Maximum = Math.Truncate(nValue * 10);
                    this.MasterProgressBar.Maximum = Math.Truncate(nValue * 10);
                }
                else
                {
                    this.MasterSlider.Maximum = 100;
                    this.MasterProgressBar.Maximum = 100;
                }
                // GetStartValue returns an empty string when the parameter has no value, TryParse
                // then fails, and the slider starts at 0. A value of "23.75" starts the slider at
                // 237.
                if (double.TryParse(this.GetStartValue(oParam), out nValue))
                {
                    this.MasterSlider.Value = Math.Truncate(nValue * 10);
                }
                else
                {
                    this.MasterSlider.Value = 0;
                }

                // The mouse handlers switch the slider between edit and follow modes. The
                // parameter events keep the slider in step with the device, and cleanup removes
                // all four.
                MasterSlider.PreviewMouseDown += new MouseButtonEventHandler(MasterSlider_PreviewMouseDown);
                MasterSlider.PreviewMouseUp += new MouseButtonEventHandler(MasterSlider_PreviewMouseUp);
                oParam.ParamValueChanged += new EventHandler(MasterSlider_ParamValueChanged);
                oParam.ParamAllChanged += new EventHandler(MasterSlider_ParamAllChanged);

                // The same text box instance is put in the border and then made bold.
                // MasterSlider_ValueChanged later reads it back from this border's Child.
                this.MasterTextBoxBorder.Child = m_oMasterTextBoxHandler.GetCurrentTextBoxWithUnit();

                m_oMasterTextBoxHandler.GetCurrentTextBoxWithUnit().FontWeight = FontWeights.Bold;
            }
            else
            {
                this.MasterLabel.IsEnabled = false;
                this.MasterTextBoxBorder.IsEnabled = false;
                MasterStackPanel.Visibility = Visibility.Collapsed;
            }

            // Device SubDevice 100.80.0.0
            oSubDeviceLink = new Link(m_oSubDevice.oLink);
            oSubDeviceLink.uc3GroupParamAssemblyID = 80;
            oSubDeviceLink.uc4ParamAssemblyInstance = 0;
            // Analog input row, 80.0.12, shown through a display-only handler.
            oSubDeviceLink.uc5ParamID = 12;

            if ((oParam = GetCurrentParam(oSubDeviceLink)) != null)
            {
                this.Analog1Label.SetBinding(ContentProperty, LanguageHelper.GetTranslatorBinding(oParam.strResourceName));
                this.Analog1Label.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                ActualValuesView_TextBoxHandler oHandler = new ActualValuesView_TextBoxHandler(oParam, m_oSubDevice.strLocation, false, this);
                this.Analog1TextBoxBorder.Child = oHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                this.Analog1Label.IsEnabled = false;
                this.Analog1TextBoxBorder.IsEnabled = false;
                Analog1StackPanel.Visibility = Visibility.Collapsed;
            }

            // Device SubDevice 100.80.0.0
            oSubDeviceLink = new Link(m_oSubDevice.oLink);
            oSubDeviceLink.uc3GroupParamAssemblyID = 80;
            oSubDeviceLink.uc4ParamAssemblyInstance = 0;
            // Parameter 30 of assembly 80 is a separate lookup from parameter 30 of assembly 128,
            // which the control message list below uses.
            oSubDeviceLink.uc5ParamID = 30;

            if ((oParam = GetCurrentParam(oSubDeviceLink)) != null)
            {
                this.TotalLabel.SetBinding(ContentProperty, LanguageHelper.GetTranslatorBinding(oParam.strResourceName));
                this.TotalLabel.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                ActualValuesView_TextBoxHandler oHandler = new ActualValuesView_TextBoxHandler(oParam, m_oSubDevice.strLocation, false, this);
                this.TotalTextBoxBorder.Child = oHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                this.TotalLabel.IsEnabled = false;
                this.TotalTextBoxBorder.IsEnabled = false;
                TotalStackPanel.Visibility = Visibility.Collapsed;
            }

            // Device SubDevice 100.80.0.0
            oSubDeviceLink = new Link(m_oSubDevice.oLink);
            oSubDeviceLink.uc3GroupParamAssemblyID = 80;
            oSubDeviceLink.uc4ParamAssemblyInstance = 0;
            // Tune setpoint, 80.0.17. It is handled like the master text box but has no slider.
            oSubDeviceLink.uc5ParamID = 17;

            if ((oParam = GetCurrentParam(oSubDeviceLink)) != null)
            {
                this.TuneSetpointLabel.SetBinding(ContentProperty, LanguageHelper.GetTranslatorBinding(oParam.strResourceName));
                this.TuneSetpointLabel.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                m_oTuneSetpointTextBoxHandler = new ActualValuesView_TextBoxHandler(oParam, m_oSubDevice.strLocation, true, this);
                this.TuneSetpointTextBoxBorder.Child = m_oTuneSetpointTextBoxHandler.GetCurrentTextBoxWithUnit();

                m_oTuneSetpointTextBoxHandler.GetCurrentTextBoxWithUnit().FontWeight = FontWeights.Bold;
            }
            else
            {
                this.TuneSetpointLabel.IsEnabled = false;
                this.TuneSetpointTextBoxBorder.IsEnabled = false;
                TuneSetpointStackPanel.Visibility = Visibility.Collapsed;
            }

            // Device SubDevice 100.16.0.0
            oSubDeviceLink = new Link(m_oSubDevice.oLink);
            // Tune limit comes from assembly 16, the same assembly the tune start and stop buttons
            // write to.
            oSubDeviceLink.uc3GroupParamAssemblyID = 16;
            oSubDeviceLink.uc4ParamAssemblyInstance = 0;
            oSubDeviceLink.uc5ParamID = 7;

            if ((oParam = GetCurrentParam(oSubDeviceLink)) != null)
            {
                this.TuneLimitLabel.SetBinding(ContentProperty, LanguageHelper.GetTranslatorBinding(oParam.strResourceName));
                this.TuneLimitLabel.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);
                m_oTuneLimitTextBoxHandler = new ActualValuesView_TextBoxHandler(oParam, m_oSubDevice.strLocation, true, this);
                this.TuneLimitTextBoxBorder.Child = m_oTuneLimitTextBoxHandler.GetCurrentTextBoxWithUnit();

                m_oTuneLimitTextBoxHandler.GetCurrentTextBoxWithUnit().FontWeight = FontWeights.Bold;
            }
            else
            {
                this.TuneLimitLabel.IsEnabled = false;
                this.TuneLimitTextBoxBorder.IsEnabled = false;
                TuneLimitStackPanel.Visibility = Visibility.Collapsed;
            }

            // Device SubDevice 100.128.0.0
            oSubDeviceLink = new Link(m_oSubDevice.oLink);
            oSubDeviceLink.uc1GroupSubDeviceID = (byte)DEF.enuGroupSubDeviceIDs.DI;
            oSubDeviceLink.uc3GroupParamAssemblyID = 128;
            oSubDeviceLink.uc4ParamAssemblyInstance = 0;
            // Error messages, 128.0.13 under DI. From here down each list gets an items-control
            // handler instead of a text box.
            oSubDeviceLink.uc5ParamID = 13;

            if ((oParam = GetCurrentParam(oSubDeviceLink)) != null)
            {
                this.ErrorMessageLabel.SetBinding(ContentProperty, LanguageHelper.GetTranslatorBinding(oParam.strResourceName));
                this.ErrorMessageLabel.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                // The handler fills ErrorMessageListBox from the parameter, and its
                // m_eMessagesChanged event drives the blink state from then on.
                m_oErrorItemsControlHandler = new ActualValuesView_ItemsControlHandler(oParam, ErrorMessageListBox, this);
                m_oErrorItemsControlHandler.m_eMessagesChanged += ErrorItemsControlHandler_MessagesChanged;

                // Sets the initial blink state so that messages already present blink before any
                // change event arrives.
                if (m_oErrorItemsControlHandler.AreMessagesPresent())
                {
                    m_oErrorBlinkingStoryboard.Begin();
                }
            }
            else
            {
                this.ErrorMessageLabel.IsEnabled = false;
                // Missing message lists are only disabled, not collapsed, so they keep their place
                // in the layout.
                this.ErrorMessageListBox.IsEnabled = false;
            }

            // Device SubDevice 100.128.0.0
            oSubDeviceLink = new Link(m_oSubDevice.oLink);
            oSubDeviceLink.uc1GroupSubDeviceID = (byte)DEF.enuGroupSubDeviceIDs.DI;
            oSubDeviceLink.uc3GroupParamAssemblyID = 128;
            oSubDeviceLink.uc4ParamAssemblyInstance = 0;
            oSubDeviceLink.uc5ParamID = 14;

            if ((oParam = GetCurrentParam(oSubDeviceLink)) != null)
            {
                this.StatusMessageLabel.SetBinding(ContentProperty, LanguageHelper.GetTranslatorBinding(oParam.strResourceName));
                this.StatusMessageLabel.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                m_oStatusItemsControlHandler = new ActualValuesView_ItemsControlHandler(oParam, StatusMessageListBox, this);
                m_oStatusItemsControlHandler.m_eMessagesChanged += StatusItemsControlHandler_MessagesChanged;

                // Initial status blink: a value of 0x5 masks to 0 and does not blink, while 0x12
                // keeps 0x10 and blinks. The same test is repeated in
                // StatusItemsControlHandler_MessagesChanged.
                if ((m_oStatusItemsControlHandler.GetCurrentParameter().ulValue & ~c_ulStatusMask) > 0)
                {
                    m_oStatusBlinkingStoryboard.Begin();
                }
            }
            else
            {
                this.StatusMessageLabel.IsEnabled = false;
                this.StatusMessageListBox.IsEnabled = false;
            }

            // Device SubDevice 100.128.0.0
            oSubDeviceLink = new Link(m_oSubDevice.oLink);
            oSubDeviceLink.uc1GroupSubDeviceID = (byte)DEF.enuGroupSubDeviceIDs.DI;
            oSubDeviceLink.uc3GroupParamAssemblyID = 128;
            oSubDeviceLink.uc4ParamAssemblyInstance = 0;
            oSubDeviceLink.uc5ParamID = 15;

            if ((oParam = GetCurrentParam(oSubDeviceLink)) != null)
            {
                this.MonitorMessageLabel.SetBinding(ContentProperty, LanguageHelper.GetTranslatorBinding(oParam.strResourceName));
                this.MonitorMessageLabel.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                m_oMonitorItemsControlHandler = new ActualValuesView_ItemsControlHandler(oParam, MonitorMessageListBox, this);
                m_oMonitorItemsControlHandler.m_eMessagesChanged += MonitorItemsControlHandler_MessagesChanged;

                if (m_oMonitorItemsControlHandler.AreMessagesPresent())
                {
                    m_oMonitorBlinkingStoryboard.Begin();
                }
            }
            else
            {
                this.MonitorMessageLabel.IsEnabled = false;
                this.MonitorMessageListBox.IsEnabled = false;
            }

            // Device SubDevice 100.128.0.0
            oSubDeviceLink = new Link(m_oSubDevice.oLink);
            oSubDeviceLink.uc3GroupParamAssemblyID = 128;
            oSubDeviceLink.uc4ParamAssemblyInstance = 0;
            oSubDeviceLink.uc5ParamID = 30;

            if ((oParam = GetCurrentParam(oSubDeviceLink)) != null)
            {
                this.ControlMessageLabel.SetBinding(ContentProperty, LanguageHelper.GetTranslatorBinding(oParam.strResourceName));
                this.ControlMessageLabel.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                m_oControlItemsControlHandler = new ActualValuesView_ItemsControlHandler(oParam, ControlMessageListBox, this);
                m_oControlItemsControlHandler.m_eMessagesChanged += ControlItemsControlHandler_MessagesChanged;
                // The value is treated as a bit index. A control value of 3 gives 1 << 3 = 8, and
                // 8 & 0x7E is non-zero, so the list blinks. For a ulong, C# uses only the low six
                // bits of the shift count, so 65 tests the same bit as 1.
                if ((((ulong)1 << (int)m_oControlItemsControlHandler.GetCurrentParameter().ulValue) & c_ulControlMask) > 0)
                {
                    m_oControlBlinkingStoryboard.Begin();
                }
            }
            else
            {
                this.ControlMessageLabel.IsEnabled = false;
                this.ControlMessageListBox.IsEnabled = false;
            }

            // TUNE message items
            // Device SubDevice 100.128.0.0
            oSubDeviceLink = new Link(m_oSubDevice.oLink);
            oSubDeviceLink.uc3GroupParamAssemblyID = 128;
            oSubDeviceLink.uc4ParamAssemblyInstance = 0;
            oSubDeviceLink.uc5ParamID = 31;

            if ((oParam = GetCurrentParam(oSubDeviceLink)) != null)
            {
                this.TuneMessageLabel.SetBinding(ContentProperty, LanguageHelper.GetTranslatorBinding(oParam.strResourceName));
                this.TuneMessageLabel.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                m_oTuneItemsControlHandler = new ActualValuesView_ItemsControlHandler(oParam, TuneMessageListBox, this);
                m_oTuneItemsControlHandler.m_eMessagesChanged += TuneItemsControlHandler_MessagesChanged;
                  // A tune value of 4 gives 0x10, which is inside 0xDF8, so it blinks. A value of
                  // 9 gives 0x200, which is outside the mask, so it does not.
                  if ((((ulong)1 << (int)m_oTuneItemsControlHandler.GetCurrentParameter().ulValue) & c_ulTuneMask) > 0)
                {
                    m_oTuneBlinkingStoryboard.Begin();
                }
            }
            else
            {
                this.TuneMessageLabel.IsEnabled = false;
                this.TuneMessageListBox.IsEnabled = false;
            }

            // HEAT message items
            // Device SubDevice 100.128.0.0
            oSubDeviceLink = new Link(m_oSubDevice.oLink);
            oSubDeviceLink.uc3GroupParamAssemblyID = 128;
            oSubDeviceLink.uc4ParamAssemblyInstance = 0;
            oSubDeviceLink.uc5ParamID = 40;

            if ((oParam = GetCurrentParam(oSubDeviceLink)) != null)
            {
                this.HeatMessageLabel.SetBinding(ContentProperty, LanguageHelper.GetTranslatorBinding(oParam.strResourceName));
                this.HeatMessageLabel.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                m_oHeatItemsControlHandler = new ActualValuesView_ItemsControlHandler(oParam, HeatMessageListBox, this);
                m_oHeatItemsControlHandler.m_eMessagesChanged += HeatItemsControlHandler_MessagesChanged;
                // A heat value of 4 gives 0x10, which is inside 0x7C, so it blinks. A value of 1
                // gives 0x2 and does not.
                if ((((ulong)1 << (int)m_oHeatItemsControlHandler.GetCurrentParameter().ulValue) & c_ulHeatCoolMask) > 0)
                {
                    m_oHeatBlinkingStoryboard.Begin();
                }
            }
            else
            {
                this.HeatMessageLabel.IsEnabled = false;
                this.HeatMessageListBox.IsEnabled = false;
            }

            // COOL message items
            // Device SubDevice 100.128.0.0
            oSubDeviceLink = new Link(m_oSubDevice.oLink);
            oSubDeviceLink.uc3GroupParamAssemblyID = 128;
            oSubDeviceLink.uc4ParamAssemblyInstance = 0;
            oSubDeviceLink.uc5ParamID = 50;

            if ((oParam = GetCurrentParam(oSubDeviceLink)) != null)
            {
                this.CoolMessageLabel.SetBinding(ContentProperty, LanguageHelper.GetTranslatorBinding(oParam.strResourceName));
                this.CoolMessageLabel.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                m_oCoolItemsControlHandler = new ActualValuesView_ItemsControlHandler(oParam, CoolMessageListBox, this);
                m_oCoolItemsControlHandler.m_eMessagesChanged += CoolItemsControlHandler_MessagesChanged;
                // Cool uses the same mask as heat, so both lists blink for the same range of
                // values.
                if ((((ulong)1 << (int)m_oCoolItemsControlHandler.GetCurrentParameter().ulValue) & c_ulHeatCoolMask) > 0)
                {
                    m_oCoolBlinkingStoryboard.Begin();
                }
            }
            else
            {
                this.CoolMessageLabel.IsEnabled = false;
                this.CoolMessageListBox.IsEnabled = false;
            }
        }

        /// <summary>
        /// Attached only between mouse-down and mouse-up, so only dragging writes the slider
        /// position to the device. The edit-mode check also guards a late event after the flag is
        /// cleared.
        /// </summary>
        private void MasterSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<Double> e)
        {
            if (m_bMasterSliderEditMode == true)
            {
                TextBoxWithUnit oTextboxWithUnit = (TextBoxWithUnit)MasterTextBoxBorder.Child;
                // Converts tenths back to the parameter's scale: a slider at 237.6 is truncated to
                // 237, divided by 10 to 23.7, and formatted as "23.70" with the current culture's
                // decimal separator.
                oTextboxWithUnit.WriteParamFromOutsideControl(string.Format("{0:F2}", (Math.Truncate(MasterSlider.Value) / 10)));
            }
        }

        /// <summary>
        /// Enters edit mode. While dragging, incoming parameter values must not overwrite the text
        /// box or jump the slider under the pointer. Mouse-down and mouse-up have to alternate so
        /// that each handler ends up subscribed exactly once.
        /// </summary>
        private void MasterSlider_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The user's moves now reach MasterSlider_ValueChanged and are written out.
            MasterSlider.ValueChanged += MasterSlider_ValueChanged;

            // Disable textbox writes in edit mode
            m_oMasterTextBoxHandler.GetCurrentParameter().ParamValueChanged -= m_oMasterTextBoxHandler.TextBoxHandler_ParamValueChanged;

            // Disable slider updates in edit mode
            m_oMasterTextBoxHandler.GetCurrentParameter().ParamValueChanged -= MasterSlider_ParamValueChanged;

            // Set after the unsubscribing, and it also makes any parameter event already queued
            // through the dispatcher skip its slider update.
            m_bMasterSliderEditMode = true;
        }

        /// <summary>
        /// Leaves edit mode by undoing each step of the mouse-down, then resyncs both the text box
        /// and the slider with the parameter's current value.
        /// </summary>
        private void MasterSlider_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            MasterSlider.ValueChanged -= MasterSlider_ValueChanged;

            // Enable textbox writes in normal mode
            m_oMasterTextBoxHandler.GetCurrentParameter().ParamValueChanged += m_oMasterTextBoxHandler.TextBoxHandler_ParamValueChanged;

            // Enable slider updates in normal mode
            m_oMasterTextBoxHandler.GetCurrentParameter().ParamValueChanged += MasterSlider_ParamValueChanged;

            // Must be cleared before the manual call below, because MasterSlider_ParamValueChanged
            // does nothing while edit mode is set.
            m_bMasterSliderEditMode = false;

            // Both handlers are called directly because value events that arrived during the drag
            // were missed while they were unsubscribed.
            m_oMasterTextBoxHandler.TextBoxHandler_ParamValueChanged(this, new EventArgs());
            MasterSlider_ParamValueChanged(this, new EventArgs());
        }

        /// <summary>
        /// Marking key presses handled keeps the slider from moving by keyboard, so it changes only
        /// through the mouse path that writes to the parameter.
        /// </summary>
        private void MasterSlider_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // ignore keyboard
            e.Handled = true;
        }

        /// <summary>
        /// Invoked when a parameter with changed all status.
        /// Necessary for call back events send from WebRefernece service
        /// (NotifyEvent)
        /// </summary>
        private void MasterSlider_ParamAllChanged(object sender, EventArgs e)
        {
            // Recomputes the slider and progress bar range and the slider position when the whole
            // parameter changes, using the same scaling and fallbacks as BuildActualValuesStatic.
            try
            {
                // The worker thread only posts the delegate with BeginInvoke and then ends. The
                // actual updates run later on the UI thread, which owns the slider.
                Thread thread = new Thread(new ThreadStart(delegate
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                        new Action(
                            delegate
                            {
                                // Read inside the dispatched delegate, so the parameter's state is
                                // taken at the time the UI thread runs it.
                                Param oParam = m_oMasterTextBoxHandler.GetCurrentParameter();

                                double nValue;
                                if (double.TryParse(oParam.ValueToStringConverter(oParam.GetMin(), false), out nValue))
                                {
                                    this.MasterSlider.Minimum = Math.Truncate(nValue * 10);
                                    this.MasterProgressBar.Minimum = Math.Truncate(nValue * 10);
                                }
                                else
                                {
                                    this.MasterSlider.Minimum = 0;
                                    this.MasterProgressBar.Minimum = 0;
                                }

                                if (double.TryParse(oParam.ValueToStringConverter(oParam.GetMax(), false), out nValue))
                                {
                                    this.MasterSlider.Maximum = Math.Truncate(nValue * 10);
                                    this.MasterProgressBar.Maximum = Math.Truncate(nValue * 10);
                                }
                                else
                                {
                                    this.MasterSlider.Maximum = 100;
                                    this.MasterProgressBar.Maximum = 100;
                                }

                                if (double.TryParse(this.GetStartValue(oParam), out nValue))
                                {
                                    this.MasterSlider.Value = Math.Truncate(nValue * 10);
                                }
                                else
                                {
                                    this.MasterSlider.Value = 0;
                                }

                            }));
                }))
                { Name = "MasterSlider_205_AllChangedThread" };
                // The catch below covers creating and starting the thread. An exception thrown
                // inside the dispatched delegate is raised on the dispatcher, not here.
                thread.Start();
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("WPFClient: ActualValuesViewStaticContent_205 (Type:MasterSlider) Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Invoked when a parameter with changed "Value" status.
        /// Necessary for call back events send from WebRefernece service
        /// (NotifyEvent)
        /// </summary>
        private void MasterSlider_ParamValueChanged(object sender, EventArgs e)
        {
            // Updates the slider position from a new parameter value, except while the user is
            // dragging, when the update is skipped entirely.
            if (m_bMasterSliderEditMode != true)
            {
                try
                {
                    Thread thread = new Thread(new ThreadStart(delegate
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                            new Action(
                                delegate
                                {
                                    double nValue;
                                    if (double.TryParse(m_oMasterTextBoxHandler.GetCurrentParameter().ValueToStringConverter(true), out nValue))
                                    {
                                        // No truncation here, unlike the start-up and range code:
                                        // "23.75" sets the slider to 237.5. If parsing fails, the
                                        // slider keeps its old value.
                                        this.MasterSlider.Value = nValue * 10;
                                    }
                                }));
                    }))
                    { Name = "MasterSlider_205_ValueChangedThread" };
                    thread.Start();
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("WPFClient: ActualValuesViewStaticContent_205 (Type:MasterSlider) Exception: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Blinks the error list while its handler reports messages present and stops the animation
        /// otherwise. The sender is the handler that raised m_eMessagesChanged.
        /// </summary>
        private void ErrorItemsControlHandler_MessagesChanged(object sender, EventArgs e)
        {
            if (((ActualValuesView_ItemsControlHandler)sender).AreMessagesPresent())
            {
                m_oErrorBlinkingStoryboard.Begin();
            }
            else
            {
                m_oErrorBlinkingStoryboard.Stop();
            }
        }

        /// <summary>
        /// Re-evaluates the status blink from the parameter's value, not from the list contents,
        /// using the mask test also used at start-up.
        /// </summary>
        private void StatusItemsControlHandler_MessagesChanged(object sender, EventArgs e)
        {
            if ((((ActualValuesView_ItemsControlHandler)sender).GetCurrentParameter().ulValue & ~c_ulStatusMask) > 0)
            {
                m_oStatusBlinkingStoryboard.Begin();
            }
            else
            {
                m_oStatusBlinkingStoryboard.Stop();
            }
        }

        private void MonitorItemsControlHandler_MessagesChanged(object sender, EventArgs e)
        {
            if (((ActualValuesView_ItemsControlHandler)sender).AreMessagesPresent())
            {
                m_oMonitorBlinkingStoryboard.Begin();
            }
            else
            {
                m_oMonitorBlinkingStoryboard.Stop();
            }
        }

        /// <summary>
        /// The control list blinks while 1 shifted by the current value falls inside 0x7E.
        /// </summary>
        private void ControlItemsControlHandler_MessagesChanged(object sender, EventArgs e)
        {
            if ((((ulong)1 << (int)((ActualValuesView_ItemsControlHandler)sender).GetCurrentParameter().ulValue) & c_ulControlMask) > 0)
            {
                m_oControlBlinkingStoryboard.Begin();
            }
            else
            {
                m_oControlBlinkingStoryboard.Stop();
            }
        }

        /// <summary>
        /// The tune list blinks while 1 shifted by the current value falls inside 0xDF8.
        /// </summary>
        private void TuneItemsControlHandler_MessagesChanged(object sender, EventArgs e)
        {
            if ((((ulong)1 << (int)((ActualValuesView_ItemsControlHandler)sender).GetCurrentParameter().ulValue) & c_ulTuneMask) > 0)
            {
                m_oTuneBlinkingStoryboard.Begin();
            }
            else
            {
                m_oTuneBlinkingStoryboard.Stop();
            }
        }
        /// <summary>
        /// The heat list blinks while 1 shifted by the current value falls inside 0x7C.
        /// </summary>
        private void HeatItemsControlHandler_MessagesChanged(object sender, EventArgs e)
        {
            if ((((ulong)1 << (int)((ActualValuesView_ItemsControlHandler)sender).GetCurrentParameter().ulValue) & c_ulHeatCoolMask) > 0)
            {
                m_oHeatBlinkingStoryboard.Begin();
            }
            else
            {
                m_oHeatBlinkingStoryboard.Stop();
            }
        }
        /// <summary>
        /// Same test as heat, against the cool parameter's value.
        /// </summary>
        private void CoolItemsControlHandler_MessagesChanged(object sender, EventArgs e)
        {
            if ((((ulong)1 << (int)((ActualValuesView_ItemsControlHandler)sender).GetCurrentParameter().ulValue) & c_ulHeatCoolMask) > 0)
            {
                m_oCoolBlinkingStoryboard.Begin();
            }
            else
            {
                m_oCoolBlinkingStoryboard.Stop();
            }
        }

        /// <summary>
        /// Looks up the parameter assembly for a link under this sub-device's location through the
        /// application-wide model access.
        /// </summary>
        private ParamAssembly GetCurrentParamAssembly(Link oSubDeviceLink)
        {
            return App.MyModelAccess.GetParamAssembly(m_oSubDevice.strLocation, oSubDeviceLink);
        }

        /// <summary>
        /// Every row lookup goes through here. A null result is what sends a row to its disabled
        /// branch in BuildActualValuesStatic.
        /// </summary>
        private Param GetCurrentParam(Link oSubDeviceLink)
        {
            return App.MyModelAccess.GetParam(m_oSubDevice.strLocation, oSubDeviceLink);
        }

        /// <summary>
        /// Returns the converted value text, or an empty string when the parameter holds no value.
        /// Callers then fail TryParse and set the slider to 0.
        /// </summary>
        private string GetStartValue(Param oParam)
        {
            if (oParam.GetValue() != null)
            {
                return oParam.ValueToStringConverter(true);
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Builds a new Label whose content is bound to the translator, so each tooltip follows
        /// language changes. A fresh instance is created for every tooltip.
        /// </summary>
        private static Label CreateLabelWithBinding(string strStringToTranslate)
        {
            Label oLabel = new Label();
            oLabel.SetBinding(ContentProperty, LanguageHelper.GetTranslatorBinding(strStringToTranslate));
            return oLabel;
        }

        #region CleanUp Event
        ///<summary>This is the CleanUp event handler for ActualValuesViewStaticContent_205 UI control.<summary>
        private event EventHandler m_eCleanUp;

        /// <summary>
        /// This function adds an event handler for CleanUp event of ActualValuesViewStaticContent_205.
        /// This function will be called by mimic view. This function shouldn't be called from inside.
        /// </summary>
        public void CleanUpAdd(EventHandler oEventHandler)
        {
            // Null handlers are ignored. Handlers added here run at the start of this control's
            // cleanup.
            if (oEventHandler != null)
            {
                m_eCleanUp += oEventHandler;
            }
        }

        /// <summary>
        /// This function subtracts an event handler for CleanUp event of ActualValuesViewStaticContent_205.
        /// This function should be called only by mimic view.
        /// This function shouldn't be called from inside.
        /// </summary>
        public void CleanUpSub(EventHandler oEventHandler)
        {
            // Null handlers are ignored, and removing a handler that was never added leaves the
            // event unchanged.
            if (oEventHandler != null)
            {
                m_eCleanUp -= oEventHandler;
            }
        }
        #endregion CleanUp Event

        /// <summary>
        /// Asks for confirmation and, if the user does not decline, writes 1 to parameter 16.0.15.
        /// Dispatcher.Invoke runs the body on the UI thread while the worker thread waits until it
        /// finishes, including the modal dialog.
        /// </summary>
        private void TuneStartButton_Click(object sender, RoutedEventArgs e)
        {
            new Thread(delegate()
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                {
                    Link oLink = new Link(m_oSubDevice.oLink);

                    oLink.uc3GroupParamAssemblyID = 16;
                    oLink.uc4ParamAssemblyInstance = 0;
                    oLink.uc5ParamID = 15;
                    // The value written to the tune parameter. TuneStopButton_Click writes 0 to
                    // the same path.
                    ulong ulValue = (ulong)1;

                    // The dialog text comes from the resource key. Owning it by the main window
                    // keeps it above that window while it is modal.
                    NotificationWindow oQuestionDialog = new NotificationWindow("NotificationWindowTuneStartSure", true, true, false, Brushes.Gold);
                    oQuestionDialog.Owner = Application.Current.MainWindow;

                    // ShowDialog blocks until the dialog closes, and it runs on the UI thread
                    // because of the Invoke above.
                    bool? oDialogResult = oQuestionDialog.ShowDialog();

                    // no was pressed
                    if (oDialogResult == false)
                    {
                        // Only an explicit false cancels here. A null result still continues to
                        // the write.
                        return;
                    }

                    try
                    {
                        // The write targets the location of the sub-device's ancestor chain rather
                        // than m_oSubDevice.strLocation, which the lookups use. Any exception from
                        // the write is caught and dropped here.
                        ModelAccessWrapper.WriteParam(
                            m_oSubDevice.oParentGSD.oParentD.oParentL.strLocation,
                            oLink,
                            ulValue);
                    }
                    catch
                    {
                    }
                }
                ));
            }) { Name = "ActualValuesViewStaticContent_205: StopButton" }.Start();
        }

        /// <summary>
        /// Writes 0 to the same tune parameter as the start button. There is no confirmation
        /// dialog, and it runs on the UI thread the same way.
        /// </summary>
        private void TuneStopButton_Click(object sender, RoutedEventArgs e)
        {
            new Thread(delegate()
            {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                {
                    Link oLink = new Link(m_oSubDevice.oLink);

                    oLink.uc3GroupParamAssemblyID = 16;
                    oLink.uc4ParamAssemblyInstance = 0;
                    oLink.uc5ParamID = 15;
                    // Zero is the value written by the stop button, paired with the 1 written by
                    // the start button.
                    ulong ulValue = (ulong)0;

                    try
                    {
                        ModelAccessWrapper.WriteParam(
                            m_oSubDevice.oParentGSD.oParentD.oParentL.strLocation,
                            oLink,
                            ulValue);
                    }
                    catch
                    {
                    }
                }
                ));
            }) { Name = "ActualValuesViewStaticContent_205: StopButton" }.Start();
        }
    }
}
