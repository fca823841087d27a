using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using GartarioWCFLibrary.Model;
using WelriRix.Language;

namespace WelriRix
{
    public partial class ActualValuesViewStaticContent_3 : ContentControl, ActualValuesView_Interface
    {
        #region members
        /// <summary>
        /// Bits in this mask are cleared before the status value is tested, so on their own they
        /// never start the status blink. Example: a status value of 0x4_0000 masks to 0 and the
        /// storyboard is not started, while 0x4_0001 masks to 1 and it blinks. The build code and
        /// StatusItemsControlHandler_MessagesChanged both use this mask, so they change together.
        /// </summary>
        private const ulong c_ulStatusMask = 0xA04_0000;     // Status bits that do not start the blinking

        #region private members
        /// <summary>
        ///     Current sub device to access model and TreeView item.
        /// </summary>
        private SubDevice m_oSubDevice;

        /// <summary>
        ///     Current parent ActualValuesViewContent the ActualValuesViewNode is stored in.
        /// </summary>
        private ActualValuesViewContent m_oCurrentParent;

        /// <summary>
        ///     TextBoxHandler for the Master slider.
        /// </summary>
        private ActualValuesView_TextBoxHandler m_oMasterTextBoxHandler;

        /// <summary>
        ///     ItemsControlHandler for Error list handling.
        /// </summary>
        private ActualValuesView_ItemsControlHandler m_oErrorItemsControlHandler;

        /// <summary>
        ///     ItemsControlHandler for Status list handling.
        /// </summary>
        private ActualValuesView_ItemsControlHandler m_oStatusItemsControlHandler;

        /// <summary>
        ///     ItemsControlHandler for Monitor list handling.
        /// </summary>
        private ActualValuesView_ItemsControlHandler m_oMonitorItemsControlHandler;

        /// <summary>
        ///     TextBoxHandler for Temperature 1.
        /// </summary>
        private ActualValuesView_TextBoxHandler m_oTemperature1TextBoxHandler;

        /// <summary>
        ///     TextBoxHandler for Temperature 2.
        /// </summary>
        private ActualValuesView_TextBoxHandler m_oTemperature2TextBoxHandler;

        /// <summary>
        ///     TextBoxHandler for Temperature 3.
        /// </summary>
        private ActualValuesView_TextBoxHandler m_oTemperature3TextBoxHandler;

        /// <summary>
        ///     Range borders for temperature ProgressBars.
        /// </summary>
        private const int c_nTempMin = -10, c_nTempMax = 120, c_nFirstTempBorder = 5, c_nSecondTempBorder = 90, c_nThirdTempBorder = 100;

        /// <summary>
        ///     Value for edit mode of Master Slider
        /// </summary>
        private bool m_bMasterSliderEditMode = false;

        /// <summary>
        ///     Backlight stroyboard for displaying that there are error messages present.
        /// </summary>
        private Storyboard m_oErrorBlinkingStoryboard;

        /// <summary>
        ///     Backlight stroyboard for displaying that there are Status messages present.
        /// </summary>
        private Storyboard m_oStatusBlinkingStoryboard;

        /// <summary>
        ///     Backlight stroyboard for displaying that there are Monitor messages present.
        /// </summary>
        private Storyboard m_oMonitorBlinkingStoryboard;

        /// <summary>
        ///     Event raised on clean up.
        /// </summary>
        private event EventHandler m_eCleanUp;
        #endregion
        #endregion


        #region constructor & destructor
        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="oPortExplorerItem"> Current TreeViewItem as ImageTreeViewItem. </param>
        /// <param name="oParent"> Current parent ActualValuesViewContent the ActualValuesViewNode is stored in. </param>
        public ActualValuesViewStaticContent_3(ImageTreeViewItem oPortExplorerItem, ActualValuesViewContent oParent)
        {
            // get current SubDevice from ImageTreeViewItem and store ActualValuesViewContent
            try
            {
                // A failure here, for example Content not being a SubDevice, is only written to
                // the console. Construction continues with whatever had been assigned before the
                // failure.
                m_oSubDevice = (SubDevice)oPortExplorerItem.Content;         // subdevice
                m_oCurrentParent = oParent;                                  // actualvaluesviewcontent
            }
            catch (Exception ex)
            {
                Console.WriteLine("WPFClient: ActualValuesViewStaticContent_3 Exception" + ex);
            }
            // Must run before anything touches the named elements from the XAML;
            // BuildActualValuesStatic relies on them.
            InitializeComponent();
            // Fetched before BuildActualValuesStatic, which starts a storyboard when messages are
            // present at build time. TryFindResource returns null when no resource with the key is
            // in scope, and the as-cast also gives null for a resource of another type.
            m_oErrorBlinkingStoryboard = TryFindResource("BlinkingError") as Storyboard;
            m_oStatusBlinkingStoryboard = TryFindResource("BlinkingStatus") as Storyboard;
            m_oMonitorBlinkingStoryboard = TryFindResource("BlinkingMonitor") as Storyboard;

            // build content
            BuildActualValuesStatic();
            // Subscribed last, so clean-up runs only for a view whose build finished. The handler
            // removes itself at its end.
            m_oCurrentParent.CleanUp += new System.EventHandler(this.ActualValuesViewStaticContent_3_CleanUp);
        }

        /// <summary>
        ///     Clean up handler
        /// </summary>
        private void ActualValuesViewStaticContent_3_CleanUp(object sender, EventArgs e)
        {
            // Handlers added through CleanUpAdd run first, while every model subscription of this
            // view is still in place.
            if (m_eCleanUp != null)
            {
                m_eCleanUp(this, new System.EventArgs());
            }

            if (m_oMasterTextBoxHandler != null)
            {
                // Removing a new delegate instance matches the one added in
                // BuildActualValuesStatic, because delegates compare equal by target and method.
                // MasterSlider_ValueChanged is not listed, since it is attached only between mouse
                // down and mouse up.
                m_oMasterTextBoxHandler.GetCurrentParameter().ParamValueChanged -= new System.EventHandler(this.MasterSlider_ParamValueChanged);
                m_oMasterTextBoxHandler.GetCurrentParameter().ParamAllChanged -= new System.EventHandler(this.MasterSlider_ParamAllChanged);
                MasterSlider.PreviewMouseDown -= new MouseButtonEventHandler(this.MasterSlider_PreviewMouseDown);
                MasterSlider.PreviewMouseUp -= new MouseButtonEventHandler(this.MasterSlider_PreviewMouseUp);
            }

            // Handlers exist only for parameters that were found at build time, hence the null
            // checks.
            if (m_oErrorItemsControlHandler != null)
            {
                m_oErrorItemsControlHandler.m_eMessagesChanged -= new EventHandler(this.ErrorItemsControlHandler_MessagesChanged);
            }
            if (m_oStatusItemsControlHandler != null)
            {
                m_oStatusItemsControlHandler.m_eMessagesChanged -= new EventHandler(this.StatusItemsControlHandler_MessagesChanged);
            }
            if (m_oMonitorItemsControlHandler != null)
            {
                m_oMonitorItemsControlHandler.m_eMessagesChanged -= new EventHandler(this.MonitorItemsControlHandler_MessagesChanged);
            }

            if (m_oTemperature1TextBoxHandler != null)
            {
                m_oTemperature1TextBoxHandler.GetCurrentParameter().ParamValueChanged -= new System.EventHandler(this.TL1ProgressBar_ParamValueChanged);
                m_oTemperature1TextBoxHandler.GetCurrentParameter().ParamAllChanged -= new System.EventHandler(this.TL1ProgressBar_ParamAllChanged);
            }
            if (m_oTemperature2TextBoxHandler != null)
            {
                m_oTemperature2TextBoxHandler.GetCurrentParameter().ParamValueChanged -= new System.EventHandler(this.TL2ProgressBar_ParamValueChanged);
                m_oTemperature2TextBoxHandler.GetCurrentParameter().ParamAllChanged -= new System.EventHandler(this.TL2ProgressBar_ParamAllChanged);
            }
            if (m_oTemperature3TextBoxHandler != null)
            {
                m_oTemperature3TextBoxHandler.GetCurrentParameter().ParamValueChanged -= new System.EventHandler(this.TL3ProgressBar_ParamValueChanged);
                m_oTemperature3TextBoxHandler.GetCurrentParameter().ParamAllChanged -= new System.EventHandler(this.TL3ProgressBar_ParamAllChanged);
            }

            // Removed last, so a later CleanUp from the parent does not run this body again.
            m_oCurrentParent.CleanUp -= new System.EventHandler(this.ActualValuesViewStaticContent_3_CleanUp);
        }
        #endregion


        #region public methods
        /// <summary>
        ///     Method to build static content of actualvalues view.
        /// </summary>
        public void BuildActualValuesStatic()
        {
            // For each entry of this view, builds a link from the sub device's link and looks the
            // parameter up. A parameter that is found gets its label, tooltip and value textbox
            // wired; one that is absent gets its row disabled and hidden. m_oSubDevice must be
            // set, since every lookup dereferences it. This is called from the constructor after
            // InitializeComponent and after the storyboards are fetched, because the notification
            // section may call Begin on them.
            Param oParam;
            DiagramMultiBindings oMultiBindings = new DiagramMultiBindings();

            #region V1 - Voltages Load
            // V_L1 (sg: 130, param: 1) - Voltage Load 1
            Link tLink = new Link(m_oSubDevice.oLink);      // first we need a copy of the current sub device link
            tLink.uc3GroupParamAssemblyID = 130;            // then we modify this copy to match our parameter
            tLink.uc4ParamAssemblyInstance = 0;             //      uc3GroupParamAssemblyID should be 130 to have a valid link for the Initialize Method
            tLink.uc5ParamID = 1;                           //      uc4ParamAssemblyInstance should be 0 for Load voltages
                                                            //      uc5ParamID should be 1 for first voltage
            if ((oParam = GetCurrentParam(tLink)) != null)  // if this parameter is existing in the list, show it up
            {
                // This row is shown whenever the parameter exists; there is no bInternal check
                // here. The label text comes from the link-based MultiBinding. The TS, Alpha,
                // setpoint and message labels use the translated resource name instead.
                UL1Label.SetBinding(ContentControl.ContentProperty, (MultiBinding)oMultiBindings.getBindingByLink(tLink, oParam));

                UL1Label.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                ActualValuesView_TextBoxHandler m_oTextBoxHandler = new ActualValuesView_TextBoxHandler(oParam, m_oSubDevice.strLocation, false, this);
                UL1TextBoxBorder.Child = m_oTextBoxHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                UL1Label.IsEnabled = false;
                UL1TextBoxBorder.IsEnabled = false;
                // Hidden rather than Collapsed keeps the row's space, so the remaining rows and
                // the two columns keep their positions when a parameter is absent.
                UL1StackPanel.Visibility = Visibility.Hidden;
            }


            // V_L2 (sg: 130, param: 1) - Voltage Load 2
            tLink = new Link(m_oSubDevice.oLink);           // first we need a copy of the current sub device link
            tLink.uc3GroupParamAssemblyID = 130;            // then we modify this copy to match our parameter
            tLink.uc4ParamAssemblyInstance = 1;             //      uc3GroupParamAssemblyID should be 130 to have a valid link for the Initialize Method
            tLink.uc5ParamID = 1;                           //      uc4ParamAssemblyInstance should be 1 for Load voltages
                                                            //      uc5ParamID should be 1 for first voltage
            Param oParamVL2 = GetCurrentParam(tLink);       // get current param from Model
            oParam = oParamVL2;
            // The null test must stay first: && short-circuits, so oParam.oProperty is not read
            // when the parameter is missing. Parameters flagged bInternal are handled like missing
            // ones and their row is hidden.
            if ((oParamVL2 != null) && !oParam.oProperty.bInternal)
            // if this parameter is existing in the list and we want to show it up
            {
                UL2Label.SetBinding(ContentControl.ContentProperty, (MultiBinding)oMultiBindings.getBindingByLink(tLink, oParam));

                UL2Label.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                ActualValuesView_TextBoxHandler m_oTextBoxHandler = new ActualValuesView_TextBoxHandler(oParam, m_oSubDevice.strLocation, false, this);
                UL2TextBoxBorder.Child = m_oTextBoxHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                UL2Label.IsEnabled = false;
                UL2TextBoxBorder.IsEnabled = false;
                UL2StackPanel.Visibility = Visibility.Hidden;
            }


            // V_L3 (sg: 130, param: 1) - Voltage Load 3
            tLink = new Link(m_oSubDevice.oLink);           // first we need a copy of the current sub device link
            tLink.uc3GroupParamAssemblyID = 130;            // then we modify this copy to match our parameter
            tLink.uc4ParamAssemblyInstance = 2;             //      uc3GroupParamAssemblyID should be 130 to have a valid link for the Initialize Method
            tLink.uc5ParamID = 1;                           //      uc4ParamAssemblyInstance should be 2 for Load voltages
                                                            //      uc5ParamID should be 1 for first voltage
            Param oParamVL3 = GetCurrentParam(tLink);       // get current param from Model
            oParam = oParamVL3;
            if ((oParamVL3 != null) && !oParam.oProperty.bInternal)
            // if this parameter is existing in the list and we want to show it up
            {
                UL3Label.SetBinding(ContentControl.ContentProperty, (MultiBinding)oMultiBindings.getBindingByLink(tLink, oParam));

                UL3Label.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                ActualValuesView_TextBoxHandler m_oTextBoxHandler = new ActualValuesView_TextBoxHandler(oParam, m_oSubDevice.strLocation, false, this);
                UL3TextBoxBorder.Child = m_oTextBoxHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                UL3Label.IsEnabled = false;
                UL3TextBoxBorder.IsEnabled = false;
                UL3StackPanel.Visibility = Visibility.Hidden;
            }

            #endregion

            #region U - Voltages Main
            // U_L1 (sg: 130, param: 0) - Voltage Main 1
            tLink = new Link(m_oSubDevice.oLink);           // first we need a copy of the current sub device link
            tLink.uc3GroupParamAssemblyID = 130;            // then we modify this copy to match our parameter
            tLink.uc4ParamAssemblyInstance = 0;             //      uc3GroupParamAssemblyID should be 130 to have a valid link for the Initialize Method
            tLink.uc5ParamID = 0;                           //      uc4ParamAssemblyInstance should be 0 for Main voltages
                                                            //      uc5ParamID should be 0 for first voltage
            if ((oParam = GetCurrentParam(tLink)) != null)  // if this parameter is existing in the list, show it up
            {
                UML1Label.SetBinding(ContentControl.ContentProperty, (MultiBinding)oMultiBindings.getBindingByLink(tLink, oParam));

                UML1Label.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                ActualValuesView_TextBoxHandler m_oTextBoxHandler = new ActualValuesView_TextBoxHandler(oParam, m_oSubDevice.strLocation, false, this);
                UML1TextBoxBorder.Child = m_oTextBoxHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                UML1Label.IsEnabled = false;
                UML1TextBoxBorder.IsEnabled = false;
                UML1StackPanel.Visibility = Visibility.Hidden;
            }


            // U_L2 (sg: 130, param: 0) - Voltage Main 2
            tLink = new Link(m_oSubDevice.oLink);           // first we need a copy of the current sub device link
            tLink.uc3GroupParamAssemblyID = 130;            // then we modify this copy to match our parameter
            tLink.uc4ParamAssemblyInstance = 1;             //      uc3GroupParamAssemblyID should be 130 to have a valid link for the Initialize Method
            tLink.uc5ParamID = 0;                           //      uc4ParamAssemblyInstance should be 1 for Main voltages
                                                            //      uc5ParamID should be 0 for first voltage
            Param oParamUL2 = GetCurrentParam(tLink);       // get current param from Model
            oParam = oParamUL2;
            if ((oParamUL2 != null) && !oParam.oProperty.bInternal)
            // if this parameter is existing in the list and we want to show it up
            {
                UML2Label.SetBinding(ContentControl.ContentProperty, (MultiBinding)oMultiBindings.getBindingByLink(tLink, oParam));

                UML2Label.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                ActualValuesView_TextBoxHandler m_oTextBoxHandler = new ActualValuesView_TextBoxHandler(oParam, m_oSubDevice.strLocation, false, this);
                UML2TextBoxBorder.Child = m_oTextBoxHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                UML2Label.IsEnabled = false;
                UML2TextBoxBorder.IsEnabled = false;
                UML2StackPanel.Visibility = Visibility.Hidden;
            }


            // U_L3 (sg: 130, param: 0) - Voltage Main 3
            tLink = new Link(m_oSubDevice.oLink);           // first we need a copy of the current sub device link
            tLink.uc3GroupParamAssemblyID = 130;            // then we modify this copy to match our parameter
            tLink.uc4ParamAssemblyInstance = 2;             //      uc3GroupParamAssemblyID should be 130 to have a valid link for the Initialize Method
            tLink.uc5ParamID = 0;                           //      uc4ParamAssemblyInstance should be 2 for Main voltages
                                                            //      uc5ParamID should be 0 for first voltage
            Param oParamUL3 = GetCurrentParam(tLink);       // get current param from Model
            oParam = oParamUL3;
            if ((oParamUL3 != null) && !oParam.oProperty.bInternal)
            // if this parameter is existing in the list and we want to show it up
            {
                UML3Label.SetBinding(ContentControl.ContentProperty, (MultiBinding)oMultiBindings.getBindingByLink(tLink, oParam));

                UML3Label.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                ActualValuesView_TextBoxHandler m_oTextBoxHandler = new ActualValuesView_TextBoxHandler(oParam, m_oSubDevice.strLocation, false, this);
                UML3TextBoxBorder.Child = m_oTextBoxHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                UML3Label.IsEnabled = false;
                UML3TextBoxBorder.IsEnabled = false;
                UML3StackPanel.Visibility = Visibility.Hidden;
            }
            #endregion

            #region I - Currents
            // I_L1 (sg: 130, param: 5) - Current Load 1
            tLink = new Link(m_oSubDevice.oLink);           // first we need a copy of the current sub device link
            tLink.uc3GroupParamAssemblyID = 130;            // then we modify this copy to match our parameter
            tLink.uc4ParamAssemblyInstance = 0;             //      uc3GroupParamAssemblyID should be 130 to have a valid link for the Initialize Method
            tLink.uc5ParamID = 5;                           //      uc4ParamAssemblyInstance should be 0 for Load currents
                                                            //      uc5ParamID should be 5 for first current
            Param oParamIL1 = GetCurrentParam(tLink);       // get current param from Model
            oParam = oParamIL1;
            if ((oParamIL1 != null) && !oParam.oProperty.bInternal)
            // if this parameter is existing in the list and we want to show it up
            {
                IL1Label.SetBinding(ContentControl.ContentProperty, (MultiBinding)oMultiBindings.getBindingByLink(tLink, oParam));

                IL1Label.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                ActualValuesView_TextBoxHandler m_oTextBoxHandler = new ActualValuesView_TextBoxHandler(oParam, m_oSubDevice.strLocation, false, this);
                IL1TextBoxBorder.Child = m_oTextBoxHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                IL1Label.IsEnabled = false;
                IL1TextBoxBorder.IsEnabled = false;
                IL1StackPanel.Visibility = Visibility.Hidden;
            }


            // I_L2 (sg: 130, param: 5) - Current Load 2
            tLink = new Link(m_oSubDevice.oLink);           // first we need a copy of the current sub device link
            tLink.uc3GroupParamAssemblyID = 130;            // then we modify this copy to match our parameter
            tLink.uc4ParamAssemblyInstance = 1;             //      uc3GroupParamAssemblyID should be 130 to have a valid link for the Initialize Method
            tLink.uc5ParamID = 5;                           //      uc4ParamAssemblyInstance should be 1 for Load currents
                                                            //      uc5ParamID should be 5 for first current
            Param oParamIL2 = GetCurrentParam(tLink);       // get current param from Model
            oParam = oParamIL2;
            if ((oParamIL2 != null) && !oParam.oProperty.bInternal)
            // if this parameter is existing in the list and we want to show it up
            {
                IL2Label.SetBinding(ContentControl.ContentProperty, (MultiBinding)oMultiBindings.getBindingByLink(tLink, oParam));

                IL2Label.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                ActualValuesView_TextBoxHandler m_oTextBoxHandler = new ActualValuesView_TextBoxHandler(oParam, m_oSubDevice.strLocation, false, this);
                IL2TextBoxBorder.Child = m_oTextBoxHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                IL2Label.IsEnabled = false;
                IL2TextBoxBorder.IsEnabled = false;
                IL2StackPanel.Visibility = Visibility.Hidden;
            }


            // I_L3 (sg: 130, param: 5) - Current Load 3
            tLink = new Link(m_oSubDevice.oLink);           // first we need a copy of the current sub device link
            tLink.uc3GroupParamAssemblyID = 130;            // then we modify this copy to match our parameter
            tLink.uc4ParamAssemblyInstance = 2;             //      uc3GroupParamAssemblyID should be 130 to have a valid link for the Initialize Method
            tLink.uc5ParamID = 5;                           //      uc4ParamAssemblyInstance should be 2 for Load currents
                                                            //      uc5ParamID should be 5 for first current
            Param oParamIL3 = GetCurrentParam(tLink);       // get current param from Model
            oParam = oParamIL3;
            if ((oParamIL3 != null) && !oParam.oProperty.bInternal)
            // if this parameter is existing in the list and we want to show it up
            {
                IL3Label.SetBinding(ContentControl.ContentProperty, (MultiBinding)oMultiBindings.getBindingByLink(tLink, oParam));

                IL3Label.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                ActualValuesView_TextBoxHandler m_oTextBoxHandler = new ActualValuesView_TextBoxHandler(oParam, m_oSubDevice.strLocation, false, this);
                IL3TextBoxBorder.Child = m_oTextBoxHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                IL3Label.IsEnabled = false;
                IL3TextBoxBorder.IsEnabled = false;
                IL3StackPanel.Visibility = Visibility.Hidden;
            }
            #endregion

            #region R - Resistance
            // R_L1 (sg: 130, param: 11) - Resistance 1
            tLink = new Link(m_oSubDevice.oLink);           // first we need a copy of the current sub device link
            tLink.uc3GroupParamAssemblyID = 130;            // then we modify this copy to match our parameter
            tLink.uc4ParamAssemblyInstance = 0;             //      uc3GroupParamAssemblyID should be 130 to have a valid link for the Initialize Method
            tLink.uc5ParamID = 11;                          //      uc4ParamAssemblyInstance should be 0 for Resistance
                                                            //      uc5ParamID should be 11 for first one
            Param oParamRL1 = GetCurrentParam(tLink);       // get current param from Model
            oParam = oParamRL1;
            if ((oParamRL1 != null) && !oParam.oProperty.bInternal)
            // if this parameter is existing in the list and we want to show it up
            {
                RL1Label.SetBinding(ContentControl.ContentProperty, (MultiBinding)oMultiBindings.getBindingByLink(tLink, oParam));

                RL1Label.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                ActualValuesView_TextBoxHandler m_oTextBoxHandler = new ActualValuesView_TextBoxHandler(oParam, m_oSubDevice.strLocation, false, this);
                RL1TextBoxBorder.Child = m_oTextBoxHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                RL1Label.IsEnabled = false;
                RL1TextBoxBorder.IsEnabled = false;
                RL1StackPanel.Visibility = Visibility.Hidden;
            }

            // R_L2 (sg: 130, param: 11) - Resistance 2
            tLink = new Link(m_oSubDevice.oLink);           // first we need a copy of the current sub device link
            tLink.uc3GroupParamAssemblyID = 130;            // then we modify this copy to match our parameter
            tLink.uc4ParamAssemblyInstance = 1;             //      uc3GroupParamAssemblyID should be 130 to have a valid link for the Initialize Method
            tLink.uc5ParamID = 11;                          //      uc4ParamAssemblyInstance should be 1 for Resistance
                                                            //      uc5ParamID should be 11 for first one
            Param oParamRL2 = GetCurrentParam(tLink);       // get current param from Model
            oParam = oParamRL2;
            if ((oParamRL2 != null) && !oParam.oProperty.bInternal)
            // if this parameter is existing in the list and we want to show it up
            {
                RL2Label.SetBinding(ContentControl.ContentProperty, (MultiBinding)oMultiBindings.getBindingByLink(tLink, oParam));

                RL2Label.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                ActualValuesView_TextBoxHandler m_oTextBoxHandler = new ActualValuesView_TextBoxHandler(oParam, m_oSubDevice.strLocation, false, this);
                RL2TextBoxBorder.Child = m_oTextBoxHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                RL2Label.IsEnabled = false;
                RL2TextBoxBorder.IsEnabled = false;
                RL2StackPanel.Visibility = Visibility.Hidden;
            }

            // R_L3 (sg: 130, param: 11) - Resistance 3
            tLink = new Link(m_oSubDevice.oLink);           // first we need a copy of the current sub device link
            tLink.uc3GroupParamAssemblyID = 130;            // then we modify this copy to match our parameter
            tLink.uc4ParamAssemblyInstance = 2;             //      uc3GroupParamAssemblyID should be 130 to have a valid link for the Initialize Method
            tLink.uc5ParamID = 11;                          //      uc4ParamAssemblyInstance should be 2 for Resistance
                                                            //      uc5ParamID should be 11 for first one
            Param oParamRL3 = GetCurrentParam(tLink);       // get current param from Model
            oParam = oParamRL3;
            if ((oParamRL3 != null) && !oParam.oProperty.bInternal)
            // if this parameter is existing in the list and we want to show it up
            {
                RL3Label.SetBinding(ContentControl.ContentProperty, (MultiBinding)oMultiBindings.getBindingByLink(tLink, oParam));

                RL3Label.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                ActualValuesView_TextBoxHandler m_oTextBoxHandler = new ActualValuesView_TextBoxHandler(oParam, m_oSubDevice.strLocation, false, this);
                RL3TextBoxBorder.Child = m_oTextBoxHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                RL3Label.IsEnabled = false;
                RL3TextBoxBorder.IsEnabled = false;
                RL3StackPanel.Visibility = Visibility.Hidden;
            }
            #endregion

            #region P - Power
            // P_L1 (sg: 130, param: 9) - Power 1
            tLink = new Link(m_oSubDevice.oLink);           // first we need a copy of the current sub device link
            tLink.uc3GroupParamAssemblyID = 130;            // then we modify this copy to match our parameter
            tLink.uc4ParamAssemblyInstance = 0;             //      uc3GroupParamAssemblyID should be 130 to have a valid link for the Initialize Method
            tLink.uc5ParamID = 9;                           //      uc4ParamAssemblyInstance should be 0 for Power
                                                            //      uc5ParamID should be 9 for first one
            Param oParamPL1 = GetCurrentParam(tLink);       // get current param from Model
            oParam = oParamPL1;
            if ((oParamPL1 != null) && !oParam.oProperty.bInternal)
            // if this parameter is existing in the list and we want to show it up
            {
                PL1Label.SetBinding(ContentControl.ContentProperty, (MultiBinding)oMultiBindings.getBindingByLink(tLink, oParam));

                PL1Label.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                ActualValuesView_TextBoxHandler m_oTextBoxHandler = new ActualValuesView_TextBoxHandler(oParam, m_oSubDevice.strLocation, false, this);
                PL1TextBoxBorder.Child = m_oTextBoxHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                PL1Label.IsEnabled = false;
                PL1TextBoxBorder.IsEnabled = false;
                PL1StackPanel.Visibility = Visibility.Hidden;
            }

            // P_L2 (sg: 130, param: 9) - Power 2
            tLink = new Link(m_oSubDevice.oLink);           // first we need a copy of the current sub device link
            tLink.uc3GroupParamAssemblyID = 130;            // then we modify this copy to match our parameter
            tLink.uc4ParamAssemblyInstance = 1;             //      uc3GroupParamAssemblyID should be 130 to have a valid link for the Initialize Method
            tLink.uc5ParamID = 9;                           //      uc4ParamAssemblyInstance should be 1 for Power
                                                            //      uc5ParamID should be 9 for first one
            Param oParamPL2 = GetCurrentParam(tLink);       // get current param from Model
            oParam = oParamPL2;
            if ((oParamPL2 != null) && !oParam.oProperty.bInternal)
            // if this parameter is existing in the list and we want to show it up
            {
                PL2Label.SetBinding(ContentControl.ContentProperty, (MultiBinding)oMultiBindings.getBindingByLink(tLink, oParam));

                PL2Label.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                ActualValuesView_TextBoxHandler m_oTextBoxHandler = new ActualValuesView_TextBoxHandler(oParam, m_oSubDevice.strLocation, false, this);
                PL2TextBoxBorder.Child = m_oTextBoxHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                PL2Label.IsEnabled = false;
                PL2TextBoxBorder.IsEnabled = false;
                PL2StackPanel.Visibility = Visibility.Hidden;
            }

            // P_L3 (sg: 130, param: 9) - Power 3
            tLink = new Link(m_oSubDevice.oLink);           // first we need a copy of the current sub device link
            tLink.uc3GroupParamAssemblyID = 130;            // then we modify this copy to match our parameter
            tLink.uc4ParamAssemblyInstance = 2;             //      uc3GroupParamAssemblyID should be 130 to have a valid link for the Initialize Method
            tLink.uc5ParamID = 9;                           //      uc4ParamAssemblyInstance should be 2 for Power
                                                            //      uc5ParamID should be 9 for first one
            Param oParamPL3 = GetCurrentParam(tLink);       // get current param from Model
            oParam = oParamPL3;
            if ((oParamPL3 != null) && !oParam.oProperty.bInternal)
            // if this parameter is existing in the list and we want to show it up
            {
                PL3Label.SetBinding(ContentControl.ContentProperty, (MultiBinding)oMultiBindings.getBindingByLink(tLink, oParam));

                PL3Label.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                ActualValuesView_TextBoxHandler m_oTextBoxHandler = new ActualValuesView_TextBoxHandler(oParam, m_oSubDevice.strLocation, false, this);
                PL3TextBoxBorder.Child = m_oTextBoxHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                PL3Label.IsEnabled = false;
                PL3TextBoxBorder.IsEnabled = false;
                PL3StackPanel.Visibility = Visibility.Hidden;
            }

            // P_total (sg: 128, param: 0) - Power Total
            tLink = new Link(m_oSubDevice.oLink);           // first we need a copy of the current sub device link
            tLink.uc3GroupParamAssemblyID = 128;            // then we modify this copy to match our parameter
            tLink.uc4ParamAssemblyInstance = 0;             //      uc3GroupParamAssemblyID should be 128 for Power Total
            tLink.uc5ParamID = 0;                           //      uc4ParamAssemblyInstance should be 0 for Power Total
                                                            //      uc5ParamID should be 0 for first one
            Param oParamPTotal = GetCurrentParam(tLink);    // get current param from Model
            oParam = oParamPTotal;
            if ((oParamPTotal != null) && !oParam.oProperty.bInternal)
            // if this parameter is existing in the list and we want to show it up
            {
                PTotalLabel.SetBinding(ContentControl.ContentProperty, (MultiBinding)oMultiBindings.getBindingByLink(tLink, oParam));

                PTotalLabel.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                ActualValuesView_TextBoxHandler m_oTextBoxHandler = new ActualValuesView_TextBoxHandler(oParam, m_oSubDevice.strLocation, false, this);
                PTotalTextBoxBorder.Child = m_oTextBoxHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                PTotalLabel.IsEnabled = false;
                PTotalTextBoxBorder.IsEnabled = false;
                PTotalStackPanel.Visibility = Visibility.Hidden;
            }
            #endregion

            #region TS/Alpha - Temperature Setpoint
            // TS (sg: 128, param: 2) - Temperature Setpoint
            tLink = new Link(m_oSubDevice.oLink);           // first we need a copy of the current sub device link
            tLink.uc3GroupParamAssemblyID = 128;            // then we modify this copy to match our parameter
            tLink.uc4ParamAssemblyInstance = 0;             //      uc3GroupParamAssemblyID should be 128 for Temperature Setpoint
            tLink.uc5ParamID = 2;                           //      uc4ParamAssemblyInstance should be 0 for Temperature Setpoint
                                                            //      uc5ParamID should be 2 for Setpoint
            Param oParamTS = GetCurrentParam(tLink);        // get current param from Model
            oParam = oParamTS;
            if ((oParamTS != null) && !oParam.oProperty.bInternal)
            // if this parameter is existing in the list and we want to show it up
            {
                // The label is the translated resource name, not the link-based MultiBinding used
                // for the measured values above.
                TSLabel.SetBinding(ContentControl.ContentProperty, LanguageHelper.GetTranslatorBinding(oParam.strResourceName));

                TSLabel.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                ActualValuesView_TextBoxHandler m_oTextBoxHandler = new ActualValuesView_TextBoxHandler(oParam, m_oSubDevice.strLocation, false, this);
                TSTextBoxBorder.Child = m_oTextBoxHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                TSLabel.IsEnabled = false;
                TSTextBoxBorder.IsEnabled = false;
                TSStackPanel.Visibility = Visibility.Hidden;
            }


            // Alpha (sg: 128, param: 1) - Temperature Alpha
            tLink = new Link(m_oSubDevice.oLink);           // first we need a copy of the current sub device link
            tLink.uc3GroupParamAssemblyID = 128;            // then we modify this copy to match our parameter
            tLink.uc4ParamAssemblyInstance = 0;             //      uc3GroupParamAssemblyID should be 128 for Temperature Alpha
            tLink.uc5ParamID = 1;                           //      uc4ParamAssemblyInstance should be 0 for Temperature Alpha
                                                            //      uc5ParamID should be 1 for Alpha
            Param oParamAlpha = GetCurrentParam(tLink);     // get current param from Model
            oParam = oParamAlpha;
            if ((oParamAlpha != null) && !oParam.oProperty.bInternal)
            // if this parameter is existing in the list and we want to show it up
            {
                AlphaLabel.SetBinding(ContentControl.ContentProperty, LanguageHelper.GetTranslatorBinding(oParam.strResourceName));

                AlphaLabel.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                ActualValuesView_TextBoxHandler m_oTextBoxHandler = new ActualValuesView_TextBoxHandler(oParam, m_oSubDevice.strLocation, false, this);
                AlphaTextBoxBorder.Child = m_oTextBoxHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                AlphaLabel.IsEnabled = false;
                AlphaTextBoxBorder.IsEnabled = false;
                AlphaStackPanel.Visibility = Visibility.Hidden;
            }
            #endregion

            #region Setpoints
            // S_Master (sg: 80, param: 4) - Master setpoint
            tLink = new Link(m_oSubDevice.oLink);                           // first we need a copy of the current sub device link
            tLink.uc3GroupParamAssemblyID = 80;                             // then we modify this copy to match our parameter
            tLink.uc4ParamAssemblyInstance = 0;                             //      uc3GroupParamAssemblyID should be 80 to have a valid link
            tLink.uc5ParamID = 4;                                           //      uc4ParamAssemblyInstance should be 0 for Master setpoint
                                                                            //      uc5ParamID should be 4 for Master setpoint
            if ((oParam = GetCurrentParam(tLink)) != null)  // if this parameter is existing in the list
            {
                MasterLabel.SetBinding(ContentControl.ContentProperty, LanguageHelper.GetTranslatorBinding(oParam.strResourceName));
                MasterLabel.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);
                // Kept in a field, unlike most of the textbox handlers here, because the slider
                // handlers and clean-up reach the parameter through it. It is the only handler
                // built with true as the third argument.
                m_oMasterTextBoxHandler = new ActualValuesView_TextBoxHandler(oParam, m_oSubDevice.strLocation, true, this);     // create a new TextBoxHandler

                double tValue;
                // set minimal and starting value
                if(Double.TryParse(oParam.ValueToStringConverter(oParam.GetMin(), false), out tValue))
                {
                    // Slider units are tenths of the parameter value, truncated toward zero, so a
                    // minimum of 0.0 gives 0 and 2.57 gives 25. The XAML Maximum of 1000 therefore
                    // stands for 100.0 in parameter units. Double.TryParse uses the current
                    // culture, so the converter's text must be formatted in that culture or the
                    // fallback of 0 applies.
                    MasterSlider.Minimum = Math.Truncate(tValue * 10);
                    MasterProgressBar.Minimum = Math.Truncate(tValue * 10);
                } else
                {
                    MasterSlider.Minimum = 0;
                    MasterProgressBar.Minimum = 0;
                }
                if (Double.TryParse(GetStartValue(oParam), out tValue))
                {
                    // Example: a start value of 45.67 gives Math.Truncate(456.7) = 456. When
                    // dragged, MasterSlider_ValueChanged maps 456 back to "45.60".
                    MasterSlider.Value = Math.Truncate(tValue * 10);
                } else
                {
                    MasterSlider.Value = 0;
                }

                // set a callback to update the text box border only when slider is really dragged
                MasterSlider.PreviewMouseDown += MasterSlider_PreviewMouseDown;
                // These mouse handlers are attached only when the Master parameter exists, so the
                // press and release handlers never run with a null m_oMasterTextBoxHandler. Every
                // key is marked handled in MasterSlider_PreviewKeyDown, which leaves press, drag
                // and release as the only way the user can move the slider and write the
                // parameter. MasterSlider_ValueChanged casts MasterTextBoxBorder.Child to
                // TextBoxWithUnit, so that border must keep holding the handler's textbox.
                MasterSlider.PreviewMouseUp += MasterSlider_PreviewMouseUp;
                // Subscribed after Minimum and Value are set, so those initial assignments reach
                // no model handler. ValueChanged is not attached yet either, so building the view
                // never writes to the parameter.
                oParam.ParamValueChanged += MasterSlider_ParamValueChanged;
                oParam.ParamAllChanged += MasterSlider_ParamAllChanged;

                // insert it into the TextBoxBorder
                MasterTextBoxBorder.Child = m_oMasterTextBoxHandler.GetCurrentTextBoxWithUnit();

                // increase font weight of textbox because the masterdiagram shows also bold values
                m_oMasterTextBoxHandler.GetCurrentTextBoxWithUnit().FontWeight = FontWeights.Bold;
            }
            else
            {
                // No mouse or model handlers are attached in this case. m_oMasterTextBoxHandler
                // stays null, and clean-up skips the slider part.
                MasterLabel.IsEnabled = false;
                MasterTextBoxBorder.IsEnabled = false;
                MasterStackPanel.Visibility = Visibility.Hidden;
            }

            // S_ANA1 (sg: 80, param: 2) - Analog 1
            tLink = new Link(m_oSubDevice.oLink);           // first we need a copy of the current sub device link
            tLink.uc3GroupParamAssemblyID = 80;             // then we modify this copy to match our parameter
            tLink.uc4ParamAssemblyInstance = 0;             //      uc3GroupParamAssemblyID should be 80 to have a valid link
            tLink.uc5ParamID = 2;                           //      uc4ParamAssemblyInstance should be 0 for Analog 1 value
                                                            //      uc5ParamID should be 2 for Analog 1 value
            if ((oParam = GetCurrentParam(tLink)) != null)   // if this parameter is existing in the list
            {
                Analog1Label.SetBinding(ContentControl.ContentProperty, LanguageHelper.GetTranslatorBinding(oParam.strResourceName));
                Analog1Label.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);
                ActualValuesView_TextBoxHandler m_oTextBoxHandler = new ActualValuesView_TextBoxHandler(oParam, m_oSubDevice.strLocation, false, this);     // create a new TextBoxHandler
                Analog1TextBoxBorder.Child = m_oTextBoxHandler.GetCurrentTextBoxWithUnit();            // put content into borderbox
            }
            else
            {
                Analog1Label.IsEnabled = false;
                Analog1TextBoxBorder.IsEnabled = false;
                Analog1StackPanel.Visibility = Visibility.Hidden;
            }

            // S_TOTAL (sg: 80, param: 20) - Total setpoint
            tLink = new Link(m_oSubDevice.oLink);           // first we need a copy of the current sub device link
            tLink.uc3GroupParamAssemblyID = 80;             // then we modify this copy to match our parameter
            tLink.uc4ParamAssemblyInstance = 0;             //      uc3GroupParamAssemblyID should be 80 to have a valid link
            tLink.uc5ParamID = 20;                          //      uc4ParamAssemblyInstance should be 0 for Total setpoint
                                                            //      uc5ParamID should be 20 for Total setpoint
            if ((oParam = GetCurrentParam(tLink)) != null)   // if this parameter is existing in the list
            {
                TotalLabel.SetBinding(ContentControl.ContentProperty, LanguageHelper.GetTranslatorBinding(oParam.strResourceName));
                TotalLabel.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);
                ActualValuesView_TextBoxHandler m_oTextBoxHandler = new ActualValuesView_TextBoxHandler(oParam, m_oSubDevice.strLocation, false, this);     // create a new TextBoxHandler
                TotalTextBoxBorder.Child = m_oTextBoxHandler.GetCurrentTextBoxWithUnit();            // put content into borderbox
            }
            else
            {
                TotalLabel.IsEnabled = false;
                TotalTextBoxBorder.IsEnabled = false;
                TotalStackPanel.Visibility = Visibility.Hidden;
            }
            #endregion

            #region Notifications
            // ErrorMessages (sg: 128, param: 13) - Error Messages
            tLink = new Link(m_oSubDevice.oLink);           // first we need a copy of the current sub device link
            tLink.uc3GroupParamAssemblyID = 128;            // then we modify this copy to match our parameter
            tLink.uc4ParamAssemblyInstance = 0;             //      uc3GroupParamAssemblyID should be 128 for Error messages
            tLink.uc5ParamID = 13;                          //      uc4ParamAssemblyInstance should be 0 for Error Messages
                                                            //      uc5ParamID should be 13 for Error Messages
            if ((oParam = GetCurrentParam(tLink)) != null)   // if this parameter is existing in the list
            {
                ErrorMessageLabel.SetBinding(ContentControl.ContentProperty, LanguageHelper.GetTranslatorBinding(oParam.strResourceName));

                ErrorMessageLabel.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);
                // Kept in a field so clean-up can detach m_eMessagesChanged.
                m_oErrorItemsControlHandler = new ActualValuesView_ItemsControlHandler(oParam, ErrorMessageListBox, this);
                m_oErrorItemsControlHandler.m_eMessagesChanged += new System.EventHandler(this.ErrorItemsControlHandler_MessagesChanged);

                // The subscription above covers only later changes, so the state already present
                // at build time is checked here once to start the blink.
                if (m_oErrorItemsControlHandler.AreMessagesPresent())
                {
                    m_oErrorBlinkingStoryboard.Begin();
                }
            }
            else
            {
                // Without the parameter this column stays visible but disabled; the value rows
                // above are also hidden.
                ErrorMessageLabel.IsEnabled = false;
                ErrorMessageListBox.IsEnabled = false;
            }


            // StatusMessages (sg: 128, param: 14) - Status Messages
            tLink = new Link(m_oSubDevice.oLink);           // first we need a copy of the current sub device link
            tLink.uc3GroupParamAssemblyID = 128;            // then we modify this copy to match our parameter
            tLink.uc4ParamAssemblyInstance = 0;             //      uc3GroupParamAssemblyID should be 128 for Status messages
            tLink.uc5ParamID = 14;                          //      uc4ParamAssemblyInstance should be 0 for Status Messages
                                                            //      uc5ParamID should be 14 for Status Messages
            if ((oParam = GetCurrentParam(tLink)) != null)   // if this parameter is existing in the list
            {
                StatusMessageLabel.SetBinding(ContentControl.ContentProperty, LanguageHelper.GetTranslatorBinding(oParam.strResourceName));

                StatusMessageLabel.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                m_oStatusItemsControlHandler = new ActualValuesView_ItemsControlHandler(oParam, StatusMessageListBox, this);
                m_oStatusItemsControlHandler.m_eMessagesChanged += new System.EventHandler(this.StatusItemsControlHandler_MessagesChanged);

                // Status uses the masked raw value instead of AreMessagesPresent, so bits in
                // c_ulStatusMask do not start the blink by themselves. ~c_ulStatusMask flips all
                // 64 bits, so every bit outside the mask is kept.
                ulong ulParam = m_oStatusItemsControlHandler.GetCurrentParameter().ulValue & ~c_ulStatusMask;
                if ((ulParam) > 0)
                {
                    m_oStatusBlinkingStoryboard.Begin();
                }
            }
            else
            {
                StatusMessageLabel.IsEnabled = false;
                StatusMessageListBox.IsEnabled = false;
            }


            // Monitor Messages (sg: 128, param: 15) - Monitor Messages
            tLink = new Link(m_oSubDevice.oLink);            // first we need a copy of the current sub device link
            tLink.uc3GroupParamAssemblyID = 128;            // then we modify this copy to match our parameter
            tLink.uc4ParamAssemblyInstance = 0;             //      uc3GroupParamAssemblyID should be 128 for Monitor messages
            tLink.uc5ParamID = 15;                          //      uc4ParamAssemblyInstance should be 0 for Monitor Messages
                                                            //      uc5ParamID should be 15 for Monitor Messages
            if ((oParam = GetCurrentParam(tLink)) != null)    // if this parameter is existing in the list
            {
                MonitorMessageLabel.SetBinding(ContentControl.ContentProperty, LanguageHelper.GetTranslatorBinding(oParam.strResourceName));

                MonitorMessageLabel.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);

                m_oMonitorItemsControlHandler = new ActualValuesView_ItemsControlHandler(oParam, MonitorMessageListBox, this);
                m_oMonitorItemsControlHandler.m_eMessagesChanged += new System.EventHandler(this.MonitorItemsControlHandler_MessagesChanged);

                if (m_oMonitorItemsControlHandler.AreMessagesPresent())
                {
                    m_oMonitorBlinkingStoryboard.Begin();
                }
            }
            else
            {
                MonitorMessageLabel.IsEnabled = false;
                MonitorMessageListBox.IsEnabled = false;
            }
            #endregion

            #region Temperatures
            // T_L1 (sg: 130, param: 12) - Temperature Load 1
            tLink = new Link(m_oSubDevice.oLink);           // first we need a copy of the current sub device link
            tLink.uc3GroupParamAssemblyID = 130;            // then we modify this copy to match our parameter
            tLink.uc4ParamAssemblyInstance = 0;             //      uc3GroupParamAssemblyID should be 130 to have a valid link for the Initialize Method
            tLink.uc5ParamID = 12;                          //      uc4ParamAssemblyInstance should be 0 for Temperatures
                                                            //      uc5ParamID should be 12 for first profile
            if ((oParam = GetCurrentParam(tLink)) != null)   // if this parameter is existing in the list, show it up
            {
                TL1Label.SetBinding(ContentControl.ContentProperty, (MultiBinding)oMultiBindings.getBindingByLink(tLink, oParam));

                TL1Label.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);
                m_oTemperature1TextBoxHandler = new ActualValuesView_TextBoxHandler(oParam, m_oSubDevice.strLocation, false, this);

                // Clean-up detaches these through
                // m_oTemperature1TextBoxHandler.GetCurrentParameter(), which has to return this
                // same parameter for the removal to match.
                oParam.ParamValueChanged += new System.EventHandler(this.TL1ProgressBar_ParamValueChanged);
                oParam.ParamAllChanged += new System.EventHandler(this.TL1ProgressBar_ParamAllChanged);
                // The textbox must be in the border before the call to
                // TL1ProgressBar_ParamValueChanged below, because that handler reads its text from
                // TL1TextBoxBorder.Child.
                TL1TextBoxBorder.Child = m_oTemperature1TextBoxHandler.GetCurrentTextBoxWithUnit();

                // The value textbox sits over the ProgressBar in the same grid row, centred. A
                // transparent background and zero border let the coloured bar show through behind
                // the text.
                m_oTemperature1TextBoxHandler.GetCurrentTextBoxWithUnit().Background = Brushes.Transparent;
                m_oTemperature1TextBoxHandler.GetCurrentTextBoxWithUnit().BorderThickness = new Thickness(0);

                // Fixed range of -10 to 120. Values outside it are coerced to the nearest end by
                // the ProgressBar.
                TL1ProgressBar.Minimum = c_nTempMin;
                TL1ProgressBar.Maximum = c_nTempMax;
                // Run once by hand so the bar and its colour show the value already present before
                // any change event arrives.
                TL1ProgressBar_ParamValueChanged(this, new System.EventArgs());     // set visible values to start value
            }
            else
            {
                TL1Label.IsEnabled = false;
                TL1ProgressBar.IsEnabled = false;
                TL1TextBoxBorder.IsEnabled = false;
                Temperature1Grid.Visibility = Visibility.Hidden;
            }


            // T_L2 (sg: 130, param: 12) - Temperature Load 2
            tLink = new Link(m_oSubDevice.oLink);           // first we need a copy of the current sub device link
            tLink.uc3GroupParamAssemblyID = 130;            // then we modify this copy to match our parameter
            tLink.uc4ParamAssemblyInstance = 1;             //      uc3GroupParamAssemblyID should be 130 to have a valid link for the Initialize Method
            tLink.uc5ParamID = 12;                          //      uc4ParamAssemblyInstance should be 1 for Temperatures
                                                            //      uc5ParamID should be 12 for second profile
            Param oParamTL2 = GetCurrentParam(tLink);       // get current param from Model
            oParam = oParamTL2;
            // Same gating as the middle rows: the null test comes first, and bInternal parameters
            // are treated as absent.
            if ((oParamTL2 != null) && !oParam.oProperty.bInternal)   // if this parameter is existing in the list, show it up
            {
                TL2Label.SetBinding(ContentControl.ContentProperty, (MultiBinding)oMultiBindings.getBindingByLink(tLink, oParam));

                TL2Label.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);
                m_oTemperature2TextBoxHandler = new ActualValuesView_TextBoxHandler(oParam, m_oSubDevice.strLocation, false, this);

                oParam.ParamValueChanged += new System.EventHandler(this.TL2ProgressBar_ParamValueChanged);
                oParam.ParamAllChanged += new System.EventHandler(this.TL2ProgressBar_ParamAllChanged);
                TL2TextBoxBorder.Child = m_oTemperature2TextBoxHandler.GetCurrentTextBoxWithUnit();

                m_oTemperature2TextBoxHandler.GetCurrentTextBoxWithUnit().Background = Brushes.Transparent;
                m_oTemperature2TextBoxHandler.GetCurrentTextBoxWithUnit().BorderThickness = new Thickness(0);

                TL2ProgressBar.Minimum = c_nTempMin;
                TL2ProgressBar.Maximum = c_nTempMax;
                TL2ProgressBar_ParamValueChanged(this, new System.EventArgs());     // set visible values to start value
            }
            else
            {
                TL2Label.IsEnabled = false;
                TL2ProgressBar.IsEnabled = false;
                TL2TextBoxBorder.IsEnabled = false;
                Temperature2Grid.Visibility = Visibility.Hidden;
            }


            // T_L3 (sg: 130, param: 12) - Temperature Load 3
            tLink = new Link(m_oSubDevice.oLink);           // first we need a copy of the current sub device link
            tLink.uc3GroupParamAssemblyID = 130;            // then we modify this copy to match our parameter
            tLink.uc4ParamAssemblyInstance = 2;             //      uc3GroupParamAssemblyID should be 130 to have a valid link for the Initialize Method
            tLink.uc5ParamID = 12;                          //      uc4ParamAssemblyInstance should be 2 for Temperatures
                                                            //      uc5ParamID should be 12 for third profile
            Param oParamTL3 = GetCurrentParam(tLink);       // get current param from Model
            oParam = oParamTL3;
            if ((oParamTL3 != null) && !oParam.oProperty.bInternal)   // if this parameter is existing in the list, show it up
            {
                TL3Label.SetBinding(ContentControl.ContentProperty, (MultiBinding)oMultiBindings.getBindingByLink(tLink, oParam));

                TL3Label.ToolTip = CreateLabelWithBinding(oParam.strResourceToolTip);
                m_oTemperature3TextBoxHandler = new ActualValuesView_TextBoxHandler(oParam, m_oSubDevice.strLocation, false, this);

                oParam.ParamValueChanged += new System.EventHandler(this.TL3ProgressBar_ParamValueChanged);
                oParam.ParamAllChanged += new System.EventHandler(this.TL3ProgressBar_ParamAllChanged);
                TL3TextBoxBorder.Child = m_oTemperature3TextBoxHandler.GetCurrentTextBoxWithUnit();

                m_oTemperature3TextBoxHandler.GetCurrentTextBoxWithUnit().Background = Brushes.Transparent;
                m_oTemperature3TextBoxHandler.GetCurrentTextBoxWithUnit().BorderThickness = new Thickness(0);

                TL3ProgressBar.Minimum = c_nTempMin;
                TL3ProgressBar.Maximum = c_nTempMax;
                TL3ProgressBar_ParamValueChanged(this, new System.EventArgs());     // set visible values to start value
            }
            else
            {
                TL3Label.IsEnabled = false;
                TL3ProgressBar.IsEnabled = false;
                TL3TextBoxBorder.IsEnabled = false;
                Temperature3Grid.Visibility = Visibility.Hidden;
            }
            #endregion
        }
        #endregion


        #region event handler
        /// <summary>
        ///     Callback handler when master slider is changed.
        /// </summary>
        /// <param name="sender"> Object which is calling. </param>
        /// <param name="e"> Event args. </param>
        private void MasterSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // update TextBox Border only when slider was directly dragged
            if (m_bMasterSliderEditMode)
            {
                // set parameter and let control increase it correctly
                ((TextBoxWithUnit)MasterTextBoxBorder.Child).WriteParamFromOutsideControl(
                    String.Format("{0:F2}", (Math.Truncate(MasterSlider.Value)/10)));
            }
        }

        /// <summary>
        ///     Callback handler to begin enter the edit mode of master slider.
        /// </summary>
        /// <param name="sender"> Object which is calling. </param>
        /// <param name="e"> Mouse event args. </param>
        private void MasterSlider_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // This handler is attached only for the length of one press. MasterSlider_ValueChanged
            // therefore writes to the parameter only for changes the user makes with the mouse,
            // never for the MasterSlider.Value assignments made from the model. It writes the
            // slider value in tenths: 456 goes out as "45.60". The format always has two decimals,
            // although slider steps give only one. PreviewMouseDown tunnels, so this runs before
            // the Slider reacts to the same press and catches a value jump caused by that click.
            MasterSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(this.MasterSlider_ValueChanged);
            // While dragging, the model's echo of each written value is kept away from both the
            // textbox and the slider. Otherwise the slider would be pulled back under the mouse
            // and the textbox text overwritten mid-drag. Removing a freshly created delegate works
            // because delegates compare equal by target and method.
            m_oMasterTextBoxHandler.GetCurrentParameter().ParamValueChanged -= new EventHandler(m_oMasterTextBoxHandler.TextBoxHandler_ParamValueChanged);
            m_oMasterTextBoxHandler.GetCurrentParameter().ParamValueChanged -= new EventHandler(this.MasterSlider_ParamValueChanged);
            // Set last. MasterSlider_ValueChanged writes only while this is true, and
            // MasterSlider_ParamValueChanged ignores model updates while it is true.
            m_bMasterSliderEditMode = true;
        }

        /// <summary>
        ///     Callback handler to wait for completion of setpoint incrementation
        /// </summary>
        /// <param name="sender"> Object which is calling. </param>
        /// <param name="e"> Mouse event args. </param>
        private void MasterSlider_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // remove click event
            MasterSlider.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(this.MasterSlider_ValueChanged);
            // bind again change event from model to textbox handler
            m_oMasterTextBoxHandler.GetCurrentParameter().ParamValueChanged += new EventHandler(m_oMasterTextBoxHandler.TextBoxHandler_ParamValueChanged);
            // bind again change event from model
            m_oMasterTextBoxHandler.GetCurrentParameter().ParamValueChanged += new EventHandler(this.MasterSlider_ParamValueChanged);
            // exit edit mode
            m_bMasterSliderEditMode = false;
            // The flag is cleared before these two calls on purpose.
            // MasterSlider_ParamValueChanged does nothing while m_bMasterSliderEditMode is true.
            // Both model handlers were detached for the whole drag, so any value change that
            // arrived meanwhile was never shown. Calling them once here brings the textbox and the
            // slider back to the parameter's current value.
            m_oMasterTextBoxHandler.TextBoxHandler_ParamValueChanged(this, new System.EventArgs());
            MasterSlider_ParamValueChanged(this, new System.EventArgs());
        }

        /// <summary>
        ///     Callback handler to track key input
        /// </summary>
        /// <param name="sender"> Object which is calling. </param>
        /// <param name="e"> Callback args. </param>
        private void MasterSlider_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // to prevent the slider using the keys, a e.Handled for these arrow keys, but especially for up down is
            //      helpful
            // slider values will not be changed... if changes needed - change this
            e.Handled = true;
        }

        /// <summary>
        ///     Callback handler to track model changed event for master slider.
        /// </summary>
        /// <param name="sender"> Object which is calling. </param>
        /// <param name="e"> Callback args. </param>
        private void MasterSlider_ParamAllChanged(Object sender, EventArgs e)
        {
            // Rebuilds slider range and position when the parameter reports a full change. It uses
            // the same tenths scaling as BuildActualValuesStatic; the two copies must stay
            // identical or the slider jumps when a full change arrives.
            try
            {
                // The worker thread only queues the lambda on the UI dispatcher and then ends, so
                // all control access happens on the UI thread whatever thread raised the model
                // event. The catch below sees only failures in creating or starting the thread.
                // Exceptions thrown inside the lambda surface later on the UI thread, not here.
                new Thread(() =>    // build thread
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(() =>      // dispatch content
                    {
                        Param oParam = m_oMasterTextBoxHandler.GetCurrentParameter();

                        // update slider start value
                        double tValue;
                        // set minimal and starting value
                        if(Double.TryParse(oParam.ValueToStringConverter(oParam.GetMin(), false), out tValue))
                        {
                            // Tenths, truncated toward zero: a minimum of 2.57 gives 25 and -1.25
                            // gives -12. The bar's minimum must match the slider's, because the
                            // bar's Value is bound to the slider's Value and both maxima are fixed
                            // at 1000 in XAML.
                            MasterSlider.Minimum = Math.Truncate(tValue * 10);
                            MasterProgressBar.Minimum = Math.Truncate(tValue * 10);
                        }
                        else
                        {
                            MasterSlider.Minimum = 0;
                            MasterProgressBar.Minimum = 0;
                        }

                        if (Double.TryParse(GetStartValue(oParam), out tValue))
                        {
                            // A start value that does not parse puts the slider at 0.
                            // GetStartValue returns an empty string when the parameter has no
                            // value. The Slider then coerces 0 up to Minimum if Minimum is
                            // positive.
                            MasterSlider.Value = Math.Truncate(tValue * 10);
                        }
                        else
                        {
                            MasterSlider.Value = 0;
                        }
                    }));
                })
                { Name = "MasterSlider_3_AllChangedThread" }.Start();    // start thread
            }
            catch (Exception ex)
            {
                // only debug in output
                Console.WriteLine("WPFClient: ActualValuesViewStaticContent_3 (Type:MasterSlider) Exception: " + ex.Message);
            }
        }

        /// <summary>
        ///     Callback handler to track model changed event for master slider.
        /// </summary>
        /// <param name="sender"> Object which is calling. </param>
        /// <param name="e"> Callback args. </param>
        private void MasterSlider_ParamValueChanged(Object sender, EventArgs e)
        {
            // Model updates are dropped during a drag. PreviewMouseUp calls this handler itself
            // once the flag is clear, to catch up.
            if (!m_bMasterSliderEditMode)       // on edit mode we want the slider not to follow the changes of the textbox
            {
                // update slider value
                try
                {
                    new Thread(() =>// build thread
                    {
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(() =>  // dispatch content
                        {
                            // parse current value of sender parameter
                            double x;
                            // Parsed with the current culture. Text that does not parse leaves the
                            // slider where it is, while the build and all-changed paths fall back
                            // to 0.
                            if(Double.TryParse(m_oMasterTextBoxHandler.GetCurrentParameter().ValueToStringConverter(true), out x))
                            {
                                // No truncation here: 45.67 becomes 456.7, while the build and
                                // all-changed paths would set 456. A parameter value above 100.0
                                // is coerced to the slider Maximum of 1000.
                                MasterSlider.Value = x * 10;
                            }
                        }));
                    })
                    { Name = "MasterSlider_3_ValueChangedThread" }.Start(); // start thread
                }
                catch (Exception ex)
                {
                    // only debug in output
                    Console.WriteLine("WPFClient: ActualValuesViewStaticContent_3 (Type:MasterSlider) Exception: " + ex.Message);
                }
            }
        }

        /// <summary>
        ///     Callback handler to track model event for error item control handler.
        /// </summary>
        /// <param name="sender"> Object which is calling. </param>
        /// <param name="e"> Callback args. </param>
        private void ErrorItemsControlHandler_MessagesChanged(Object sender, EventArgs e)
        {
            // sender must be an ActualValuesView_ItemsControlHandler or the cast throws. This
            // handler is subscribed only to m_oErrorItemsControlHandler.
            if (((ActualValuesView_ItemsControlHandler)sender).AreMessagesPresent())    // if there are messages
            {
                m_oErrorBlinkingStoryboard.Begin();     // start blinking storyboard
            }
            else
            {
                m_oErrorBlinkingStoryboard.Stop();      // stop blinking storyboard
            }
        }

        /// <summary>
        ///     Callback handler to track model event for status item control handler.
        /// </summary>
        /// <param name="sender"> Object which is calling. </param>
        /// <param name="e"> Callback args. </param>
        private void StatusItemsControlHandler_MessagesChanged(Object sender, EventArgs e)
        {
            // Same masking as at build time. A value holding only masked bits stops the blink, and
            // any other set bit starts it.
            ulong ulParam = ((ActualValuesView_ItemsControlHandler)sender).GetCurrentParameter().ulValue & ~c_ulStatusMask;

            if (ulParam > 0)    // if there are messages
            {
                m_oStatusBlinkingStoryboard.Begin();     // start blinking storyboard
            }
            else
            {
                m_oStatusBlinkingStoryboard.Stop();      // stop blinking storyboard
            }
        }

        /// <summary>
        ///     Callback handler to track model event for monitor item control handler.
        /// </summary>
        /// <param name="sender"> Object which is calling. </param>
        /// <param name="e"> Callback args. </param>
        private void MonitorItemsControlHandler_MessagesChanged(Object sender, EventArgs e)
        {
            // Like the error list, the monitor list blinks on AreMessagesPresent; only the status
            // list applies the mask.
            if (((ActualValuesView_ItemsControlHandler)sender).AreMessagesPresent())    // if there are messages
            {
                m_oMonitorBlinkingStoryboard.Begin();     // start blinking storyboard
            }
            else
            {
                m_oMonitorBlinkingStoryboard.Stop();      // stop blinking storyboard
            }
        }

        /// <summary>
        ///     Callback handler to track model changed event for T1 progress bar.
        /// </summary>
        /// <param name="sender"> Object which is calling. </param>
        /// <param name="e"> Callback args. </param>
        private void TL1ProgressBar_ParamAllChanged(Object sender, EventArgs e)
        {
            try
            {
                // The bounds come from constants, not from the parameter, so a full parameter
                // change only resets the range and re-reads the displayed value.
                new Thread(() =>    // build thread
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(() =>      // dispatch content
                    {
                        Param oParam = m_oTemperature1TextBoxHandler.GetCurrentParameter();

                        TL1ProgressBar.Minimum = c_nTempMin;
                        TL1ProgressBar.Maximum = c_nTempMax;

                        // Called from inside the dispatched lambda, so it queues a second
                        // dispatcher operation. The bar repaints after this one has finished.
                        TL1ProgressBar_ParamValueChanged(this, new System.EventArgs());     // set visible values to start value
                    }));
                })
                { Name = "TL1ProgressBar_3_AllChangedThread" }.Start();    // start thread
            }
            catch (Exception ex)
            {
                // only debug in output
                Console.WriteLine("WPFClient: ActualValuesViewStaticContent_3 (Type:TL1ProgressBar) Exception: " + ex.Message);
            }
        }

        /// <summary>
        ///     Callback handler to track model changed event for T1 progress bar.
        /// </summary>
        /// <param name="sender"> Object which is calling. </param>
        /// <param name="e"> Callback args. </param>
        private void TL1ProgressBar_ParamValueChanged(Object sender, EventArgs e)
        {
            try
            {
                // Same dispatch pattern as the master slider: the thread only queues work on the
                // UI dispatcher, and the catch covers thread creation and start only.
                new Thread(() =>    // build thread
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(() =>      // dispatch content
                    {
                        // parse current value of sender parameter
                        double x;
                        // Reads the text the textbox shows, not the parameter, so the bar always
                        // matches the displayed number. Text that does not parse in the current
                        // culture sets the bar to 0, which falls in the blue band.
                        if (Double.TryParse(((TextBoxWithUnit)TL1TextBoxBorder.Child).ParamTextBox.Text, out x))
                        {
                            // ProgressBar coerces Value into [Minimum, Maximum], here -10 to 120.
                            // The colour checks read the coerced value, so 130 shows as 120 in red
                            // and -20 shows as -10 in blue.
                            TL1ProgressBar.Value = x;
                        }
                        else
                        {
                            TL1ProgressBar.Value = 0;
                        }

                        // get color
                        if (TL1ProgressBar.Value <= c_nFirstTempBorder)
                        {
                            // Colour bands for value v: v ≤ 5 is blue, 5 < v ≤ 90 green, 90 < v ≤
                            // 100 yellow, v > 100 red. Example: 95 and 100 are yellow, 100.1 is
                            // red. The bands cover every value, so exactly one branch runs. A new
                            // half-transparent brush is created on each update.
                            SolidColorBrush tBrush = new SolidColorBrush(Colors.Blue);
                            tBrush.Opacity = 0.5;
                            TL1ProgressBar.Foreground = tBrush;
                            ((TextBoxWithUnit)TL1TextBoxBorder.Child).Background = Brushes.Transparent;
                        }
                        else if ((TL1ProgressBar.Value > c_nFirstTempBorder) && (TL1ProgressBar.Value <= c_nSecondTempBorder))
                        {
                            SolidColorBrush tBrush = new SolidColorBrush(Colors.Green);
                            tBrush.Opacity = 0.5;
                            TL1ProgressBar.Foreground = tBrush;
                            ((TextBoxWithUnit)TL1TextBoxBorder.Child).Background = Brushes.Transparent;
                        }
                        else if ((TL1ProgressBar.Value > c_nSecondTempBorder) && (TL1ProgressBar.Value <= c_nThirdTempBorder))
                        {
                            SolidColorBrush tBrush = new SolidColorBrush(Colors.Yellow);
                            tBrush.Opacity = 0.5;
                            TL1ProgressBar.Foreground = tBrush;
                            ((TextBoxWithUnit)TL1TextBoxBorder.Child).Background = Brushes.Transparent;
                        }
                        else if (TL1ProgressBar.Value > c_nThirdTempBorder)
                        {
                            SolidColorBrush tBrush = new SolidColorBrush(Colors.Red);
                            tBrush.Opacity = 0.5;
                            TL1ProgressBar.Foreground = tBrush;
                            ((TextBoxWithUnit)TL1TextBoxBorder.Child).Background = Brushes.Transparent;
                        }
                    }));
                })
                { Name = "TL1ProgressBar_3_ValueChangedThread" }.Start();    // start thread
            }
            catch (Exception ex)
            {
                // only debug in output
                Console.WriteLine("WPFClient: ActualValuesViewStaticContent_3 (Type:TL1ProgressBar) Exception: " + ex.Message);
            }
        }

        /// <summary>
        ///     Callback handler to track model changed event for T2 progress bar.
        /// </summary>
        /// <param name="sender"> Object which is calling. </param>
        /// <param name="e"> Callback args. </param>
        private void TL2ProgressBar_ParamAllChanged(Object sender, EventArgs e)
        {
            try
            {
                // Same as the TL1 full-change handler, for the second bar.
                new Thread(() =>    // build thread
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(() =>      // dispatch content
                    {
                        Param oParam = m_oTemperature2TextBoxHandler.GetCurrentParameter();

                        TL2ProgressBar.Minimum = c_nTempMin;
                        TL2ProgressBar.Maximum = c_nTempMax;

                        TL2ProgressBar_ParamValueChanged(this, new System.EventArgs());     // set visible values to start value
                    }));
                })
                { Name = "TL2ProgressBar_3_AllChangedThread" }.Start();    // start thread
            }
            catch (Exception ex)
            {
                // only debug in output
                Console.WriteLine("WPFClient: ActualValuesViewStaticContent_3 (Type:TL2ProgressBar) Exception: " + ex.Message);
            }
        }

        /// <summary>
        ///     Callback handler to track model changed event for T2 progress bar.
        /// </summary>
        /// <param name="sender"> Object which is calling. </param>
        /// <param name="e"> Callback args. </param>
        private void TL2ProgressBar_ParamValueChanged(Object sender, EventArgs e)
        {
            try
            {
                // Same as TL1ProgressBar_ParamValueChanged, reading TL2TextBoxBorder and painting
                // TL2ProgressBar with the same bands and coercion.
                new Thread(() =>    // build thread
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(() =>      // dispatch content
                    {
                        // parse current value of sender parameter
                        double x;
                        if (Double.TryParse(((TextBoxWithUnit)TL2TextBoxBorder.Child).ParamTextBox.Text, out x))
                        {
                            TL2ProgressBar.Value = x;
                        }
                        else
                        {
                            TL2ProgressBar.Value = 0;
                        }

                        // get color
                        if (TL2ProgressBar.Value <= c_nFirstTempBorder)
                        {
                            SolidColorBrush tBrush = new SolidColorBrush(Colors.Blue);
                            tBrush.Opacity = 0.5;
                            TL2ProgressBar.Foreground = tBrush;
                            ((TextBoxWithUnit)TL2TextBoxBorder.Child).Background = Brushes.Transparent;
                        }
                        else if ((TL2ProgressBar.Value > c_nFirstTempBorder) && (TL2ProgressBar.Value <= c_nSecondTempBorder))
                        {
                            SolidColorBrush tBrush = new SolidColorBrush(Colors.Green);
                            tBrush.Opacity = 0.5;
                            TL2ProgressBar.Foreground = tBrush;
                            ((TextBoxWithUnit)TL2TextBoxBorder.Child).Background = Brushes.Transparent;
                        }
                        else if ((TL2ProgressBar.Value > c_nSecondTempBorder) && (TL2ProgressBar.Value <= c_nThirdTempBorder))
                        {
                            SolidColorBrush tBrush = new SolidColorBrush(Colors.Yellow);
                            tBrush.Opacity = 0.5;
                            TL2ProgressBar.Foreground = tBrush;
                            ((TextBoxWithUnit)TL2TextBoxBorder.Child).Background = Brushes.Transparent;
                        }
                        else if (TL2ProgressBar.Value > c_nThirdTempBorder)
                        {
                            SolidColorBrush tBrush = new SolidColorBrush(Colors.Red);
                            tBrush.Opacity = 0.5;
                            TL2ProgressBar.Foreground = tBrush;
                            ((TextBoxWithUnit)TL2TextBoxBorder.Child).Background = Brushes.Transparent;
                        }
                    }));
                })
                { Name = "TL2ProgressBar_3_ValueChangedThread" }.Start();    // start thread
            }
            catch (Exception ex)
            {
                // only debug in output
                Console.WriteLine("WPFClient: ActualValuesViewStaticContent_3 (Type:TL2ProgressBar) Exception: " + ex.Message);
            }
        }

        /// <summary>
        ///     Callback handler to track model changed event for T3 progress bar.
        /// </summary>
        /// <param name="sender"> Object which is calling. </param>
        /// <param name="e"> Callback args. </param>
        private void TL3ProgressBar_ParamAllChanged(Object sender, EventArgs e)
        {
            try
            {
                // Same as the TL1 full-change handler, for the third bar.
                new Thread(() =>    // build thread
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(() =>      // dispatch content
                    {
                        Param oParam = m_oTemperature3TextBoxHandler.GetCurrentParameter();

                        TL3ProgressBar.Minimum = c_nTempMin;
                        TL3ProgressBar.Maximum = c_nTempMax;

                        TL3ProgressBar_ParamValueChanged(this, new System.EventArgs());     // set visible values to start value
                    }));
                })
                { Name = "TL3ProgressBar_3_AllChangedThread" }.Start();    // start thread
            }
            catch (Exception ex)
            {
                // only debug in output
                Console.WriteLine("WPFClient: ActualValuesViewStaticContent_3 (Type:TL3ProgressBar) Exception: " + ex.Message);
            }
        }

        /// <summary>
        ///     Callback handler to track model changed event for T3 progress bar.
        /// </summary>
        /// <param name="sender"> Object which is calling. </param>
        /// <param name="e"> Callback args. </param>
        private void TL3ProgressBar_ParamValueChanged(Object sender, EventArgs e)
        {
            try
            {
                // Same as TL1ProgressBar_ParamValueChanged, reading TL3TextBoxBorder and painting
                // TL3ProgressBar with the same bands and coercion.
                new Thread(() =>    // build thread
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new System.Action(() =>      // dispatch content
                    {
                        // parse current value of sender parameter
                        double x;
                        if (Double.TryParse(((TextBoxWithUnit)TL3TextBoxBorder.Child).ParamTextBox.Text, out x))
                        {
                            TL3ProgressBar.Value = x;
                        }
                        else
                        {
                            TL3ProgressBar.Value = 0;
                        }

                        // get color
                        if (TL3ProgressBar.Value <= c_nFirstTempBorder)
                        {
                            SolidColorBrush tBrush = new SolidColorBrush(Colors.Blue);
                            tBrush.Opacity = 0.5;
                            TL3ProgressBar.Foreground = tBrush;
                            ((TextBoxWithUnit)TL3TextBoxBorder.Child).Background = Brushes.Transparent;
                        }
                        else if ((TL3ProgressBar.Value > c_nFirstTempBorder) && (TL3ProgressBar.Value <= c_nSecondTempBorder))
                        {
                            SolidColorBrush tBrush = new SolidColorBrush(Colors.Green);
                            tBrush.Opacity = 0.5;
                            TL3ProgressBar.Foreground = tBrush;
                            ((TextBoxWithUnit)TL3TextBoxBorder.Child).Background = Brushes.Transparent;
                        }
                        else if ((TL3ProgressBar.Value > c_nSecondTempBorder) && (TL3ProgressBar.Value <= c_nThirdTempBorder))
                        {
                            SolidColorBrush tBrush = new SolidColorBrush(Colors.Yellow);
                            tBrush.Opacity = 0.5;
                            TL3ProgressBar.Foreground = tBrush;
                            ((TextBoxWithUnit)TL3TextBoxBorder.Child).Background = Brushes.Transparent;
                        }
                        else if (TL3ProgressBar.Value > c_nThirdTempBorder)
                        {
                            SolidColorBrush tBrush = new SolidColorBrush(Colors.Red);
                            tBrush.Opacity = 0.5;
                            TL3ProgressBar.Foreground = tBrush;
                            ((TextBoxWithUnit)TL3TextBoxBorder.Child).Background = Brushes.Transparent;
                        }
                    }));
                })
                { Name = "TL3ProgressBar_3_ValueChangedThread" }.Start();    // start thread
            }
            catch (Exception ex)
            {
                // only debug in output
                Console.WriteLine("WPFClient: ActualValuesViewStaticContent_3 (Type:TL3ProgressBar) Exception: " + ex.Message);
            }
        }
        #endregion


        #region helper functions
        /// <summary>
        ///     Method to get current param assembly from model.
        /// </summary>
        /// <param name="oSubDeviceLink">Link of the subdevice.</param>
        /// <returns> If success, returns current ParamAssembly, otherwise null. </returns>
        private ParamAssembly GetCurrentParamAssembly(Link oSubDeviceLink)
        {
            return App.MyModelAccess.GetParamAssembly(m_oSubDevice.strLocation, oSubDeviceLink);
        }

        /// <summary>
        ///     Method to get current param from model.
        /// </summary>
        /// <param name="oSubDeviceLink">Link of the subdevice.</param>
        /// <returns> If success, returns current param, otherwise null. </returns>
        private Param GetCurrentParam(Link oSubDeviceLink)
        {
            // Every entry of the view goes through this lookup, and a null result is what hides a
            // row.
            return App.MyModelAccess.GetParam(m_oSubDevice.strLocation, oSubDeviceLink);
        }

        /// <summary>
        ///     Method to get start value of param as string.
        /// </summary>
        /// <param name="oParam">Param to get the start value.</param>
        /// <returns></returns>
        private string GetStartValue(Param oParam)
        {
            // An empty string makes Double.TryParse fail in the callers, which then put the slider
            // at 0.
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
        ///     Method to create small helper labels with translation.
        /// </summary>
        /// <param name="strStringToTranslate">The string that is need to be shown in the label.</param>
        /// <returns></returns>
        private static Label CreateLabelWithBinding(String strStringToTranslate)
        {
            // A new Label per call, because each tooltip needs its own element; a WPF element can
            // have only one logical parent.
            Label oLabel = new Label();
            oLabel.SetBinding(Label.ContentProperty,
                                    LanguageHelper.GetTranslatorBinding(strStringToTranslate));
            return oLabel;
        }

        /// <summary>
        ///     Method to add method to event to CleanUp it
        /// </summary>
        /// <param name="oEventHandler">eventhandler.</param>
        public void CleanUpAdd(EventHandler oEventHandler)
        {
            // Null is ignored. The same handler may be added more than once; it then runs once per
            // addition and needs as many CleanUpSub calls to be removed.
            if (oEventHandler != null)
            {
                this.m_eCleanUp += oEventHandler;

            }
        }

        /// <summary>
        ///     Method to remove method from event to CleanUp it
        /// </summary>
        /// <param name="oEventHandler">eventhandler.</param>
        public void CleanUpSub(EventHandler oEventHandler)
        {
            // Removes one occurrence. Removing a handler that was never added changes nothing.
            if (oEventHandler != null)
            {
                this.m_eCleanUp -= oEventHandler;
            }
        }
        #endregion
    }
}
