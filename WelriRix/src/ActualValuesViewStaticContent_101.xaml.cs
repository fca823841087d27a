/*
 * Builds and maintains a fixed grid of live readings for one sub-device. The constructor takes the
 * sub-device from the explorer item and a parent view, then BuildActualValuesStatic fills the
 * grid. For each slot it looks up a parameter by a Link built from the sub-device's link with
 * three fields overwritten. A slot whose parameter is found gets a bound label, a tooltip and a
 * text box produced by a handler; otherwise the slot is disabled and, in most rows, hidden. Master
 * and Mopo add sliders scaled by ten, the TL rows add coloured progress bars, and three message
 * lists drive blinking storyboards. Event handlers queue their UI work on the Dispatcher, and the
 * parent's CleanUp event undoes every subscription.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using WelriRix.Language;

namespace WelriRix
{
    /// <summary>
    /// Interaction logic for ActualValuesViewStaticContent_101.xaml
    /// </summary>
    public partial class ActualValuesViewStaticContent_101 : ContentControl, ActualValuesView_Interface
    {
        #region Constructor
        /// <summary>
        /// Order matters here: the sub-device and parent are stored first, the XAML is loaded, the
        /// storyboards are looked up, the grid is built, and only then does the control hook the
        /// parent's CleanUp so that cleanup can find everything that was built.
        /// </summary>
        public ActualValuesViewStaticContent_101(ImageTreeViewItem oPortExplorerItem, ActualValuesViewContent oParent)
        {
            try
            {
                // The explorer item's Content must be a SubDevice; its strLocation and oLink feed
                // every parameter lookup in BuildActualValuesStatic.
                m_oSubDevice = (GartarioWCFLibrary.Model.SubDevice)oPortExplorerItem.Content;
                m_oCurrentParent = oParent;
            }
            catch (Exception ex)
            {
                // A failed cast or assignment is only written to the console and construction
                // carries on into InitializeComponent.
                System.Console.WriteLine("WPFClient: ActualValuesViewStaticContent_101 Exception" + ex);
            }

            // InitializeComponent must run before anything else touches the named XAML elements or
            // resources, because it creates those elements and loads the resources that
            // TryFindResource reads below.
            InitializeComponent();
            // TryFindResource returns null when no resource has the key, and "as Storyboard" also
            // gives null when the resource has another type. Each storyboard field therefore holds
            // either the storyboard or null.
            m_oErrorBlinkingStoryboard = TryFindResource("BlinkingError") as Storyboard;
            m_oStatusBlinkingStoryboard = TryFindResource("BlinkingStatus") as Storyboard;
            m_oMonitorBlinkingStoryboard = TryFindResource("BlinkingMonitor") as Storyboard;

            // The grid is built once, here. Later changes reach the controls only through the
            // parameter events subscribed inside the build.
            BuildActualValuesStatic();

            // Subscribing last means the cleanup handler runs only on a control whose build has
            // finished. The handler removes this subscription itself.
            m_oCurrentParent.CleanUp += new EventHandler(ActualValuesViewStaticContent_101_CleanUp);
        }
        #endregion
        #region CleanUp
        /// <summary>
        /// Runs when the parent raises CleanUp. It first forwards the event to any handlers
        /// registered through CleanUpAdd, then removes every subscription the build made on
        /// parameters, sliders and message handlers, and finally detaches from the parent.
        /// </summary>
        private void ActualValuesViewStaticContent_101_CleanUp(object sender, EventArgs e)
        {
            if (m_eCleanUp != null)
            {
                // The control itself is passed as sender, with fresh empty EventArgs, to every
                // handler added through CleanUpAdd.
                m_eCleanUp(this, new System.EventArgs());
            }

            // The handler fields are set only when their parameter was found during the build, so
            // a null field marks a slot whose events were never hooked and must not be unhooked.
            if (m_oMasterTextBoxHandler != null)
            {
                // Removes the same two parameter listeners that the Master block of
                // BuildActualValuesStatic added, so the parameter no longer calls back into this
                // control after it is discarded.
                m_oMasterTextBoxHandler.GetCurrentParameter().ParamValueChanged -= MasterSlider_ParamValueChanged;
                m_oMasterTextBoxHandler.GetCurrentParameter().ParamAllChanged -= MasterSlider_ParamAllChanged;
                // The mouse hooks are removed too. PreviewMouseDown would otherwise keep
                // reattaching ValueChanged and touching the Master handler's parameter.
                MasterSlider.PreviewMouseDown -= MasterSlider_PreviewMouseDown;
                MasterSlider.PreviewMouseUp -= MasterSlider_PreviewMouseUp;
            }
            if (m_oMopoTextBoxHandler != null)
            {
                // Mirrors the Master block for the Mopo slider and its parameter.
                m_oMopoTextBoxHandler.GetCurrentParameter().ParamValueChanged -= MopoSlider_ParamValueChanged;
                m_oMopoTextBoxHandler.GetCurrentParameter().ParamAllChanged -= MopoSlider_ParamAllChanged;
                MopoSlider.PreviewMouseDown -= MopoSlider_PreviewMouseDown;
                MopoSlider.PreviewMouseUp -= MopoSlider_PreviewMouseUp;
            }
            // Only the MessagesChanged listeners added in the build are removed here. The list
            // boxes themselves stay owned by the item control handlers.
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
            // The three TL bars each subscribed to both parameter events during the build; each
            // pair is removed only if its handler field was set.
            if (m_oTemperature1TextBoxHandler != null)
            {
                m_oTemperature1TextBoxHandler.GetCurrentParameter().ParamValueChanged -= TL1ProgressBar_ParamValueChanged;
                m_oTemperature1TextBoxHandler.GetCurrentParameter().ParamAllChanged -= TL1ProgressBar_ParamAllChanged;
            }
            if (m_oTemperature2TextBoxHandler != null)
            {
                m_oTemperature2TextBoxHandler.GetCurrentParameter().ParamValueChanged -= TL2ProgressBar_ParamValueChanged;
                m_oTemperature2TextBoxHandler.GetCurrentParameter().ParamAllChanged -= TL2ProgressBar_ParamAllChanged;
            }
            if (m_oTemperature3TextBoxHandler != null)
            {
                m_oTemperature3TextBoxHandler.GetCurrentParameter().ParamValueChanged -= TL3ProgressBar_ParamValueChanged;
                m_oTemperature3TextBoxHandler.GetCurrentParameter().ParamAllChanged -= TL3ProgressBar_ParamAllChanged;
            }
            // Unhooking itself from the parent means a second CleanUp from the parent cannot run
            // this teardown again on the same control.
            m_oCurrentParent.CleanUp -= ActualValuesViewStaticContent_101_CleanUp;
        }
        #endregion
        #region Build Static Actual Values ContentArea
        /// <summary>
        /// Fills every slot of the grid in a fixed order. For each slot a new Link is made from the
        /// sub-device's link with uc3GroupParamAssemblyID, uc4ParamAssemblyInstance and uc5ParamID
        /// set, and the parameter is fetched through GetCurrentParam. A found parameter gets a
        /// label binding, a translated tooltip and a TextBoxWithUnit from an
        /// ActualValuesView_TextBoxHandler. A missing one disables the slot and hides its panel, or
        /// its grid for the TL rows. The message rows are only disabled.
        /// </summary>
        public void BuildActualValuesStatic()
        {
            // Reused by every slot; each block overwrites it before reading it.
            GartarioWCFLibrary.Model.Param oCurrentParam;
            GartarioWCFLibrary.Model.Link oCurrentLink;
            // One DiagramMultiBindings instance serves every slot whose label uses
            // getBindingByLink. The other slots bind their labels through
            // LanguageHelper.GetTranslatorBinding instead.
            DiagramMultiBindings oDiagramBindings = new DiagramMultiBindings();
            // Set only by the UL1 block and read by the ULdc and ILdc blocks. It is true when
            // UL1's parameter is missing or marked internal, and false otherwise.
            bool bInternal = false;

            #region Row One
            #region UL1StackPanel
            // Group 130 with instances 0, 1 and 2 is used by the first four rows and by the TL
            // row, with the parameter ID picking the slot within each row.
            oCurrentLink = new GartarioWCFLibrary.Model.Link(m_oSubDevice.oLink);
            oCurrentLink.uc3GroupParamAssemblyID = 130;
            oCurrentLink.uc4ParamAssemblyInstance = 0;
            oCurrentLink.uc5ParamID = 8;
            // A null result means the sub-device has no such parameter. That decides between the
            // visible branch and the hidden branch below.
            oCurrentParam = GetCurrentParam(oCurrentLink);
            if (oCurrentParam != null)
            {
                // The label's content comes from a binding built from both the link and the
                // parameter, not from fixed text.
                UL1Label.SetBinding(System.Windows.Controls.ContentControl.ContentProperty, oDiagramBindings.getBindingByLink(oCurrentLink, oCurrentParam));
                // CreateLabelWithBinding returns a new Label whose content is bound to the tooltip
                // resource key, so each slot gets its own tooltip element.
                UL1Label.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
                // This handler is kept only in a local variable. Slots that need to reach their
                // handler later, such as Master, Mopo and the TL rows, store it in a field
                // instead.
                ActualValuesView_TextBoxHandler oCurrentTextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
                // The border hosts whatever TextBoxWithUnit the handler returns; the label and the
                // value box are separate elements.
                UL1TextBoxBorder.Child = oCurrentTextBoxHandler.GetCurrentTextBoxWithUnit();
                // UL1's visibility ignores the internal flag and only records it, so that the ULdc
                // slot can be shown or hidden based on it.
                bInternal = oCurrentParam.oProperty.bInternal;
            }
            else
            {
                UL1Label.IsEnabled = false;
                UL1TextBoxBorder.IsEnabled = false;
                UL1StackPanel.Visibility = System.Windows.Visibility.Hidden;
                // A missing UL1 parameter counts as internal, so ULdc can still appear when UL1 is
                // absent.
                bInternal = true;
            }
            #endregion
            #region UL2StackPanel
            oCurrentLink = new GartarioWCFLibrary.Model.Link(m_oSubDevice.oLink);
            oCurrentLink.uc3GroupParamAssemblyID = 130;
            oCurrentLink.uc4ParamAssemblyInstance = 1;
            oCurrentLink.uc5ParamID = 8;
            oCurrentParam = GetCurrentParam(oCurrentLink);
            // Instances 1 and 2 need both a parameter and a false internal flag. An existing but
            // internal parameter is hidden exactly like a missing one.
            if (oCurrentParam != null && oCurrentParam.oProperty.bInternal == false)
            {
                UL2Label.SetBinding(System.Windows.Controls.ContentControl.ContentProperty, oDiagramBindings.getBindingByLink(oCurrentLink, oCurrentParam));
                UL2Label.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
                ActualValuesView_TextBoxHandler oCurrentTextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
                UL2TextBoxBorder.Child = oCurrentTextBoxHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                // Disabling the label and border and hiding the panel with Hidden rather than
                // Collapsed keeps the panel's space in the layout, so the other slots do not
                // shift.
                UL2Label.IsEnabled = false;
                UL2TextBoxBorder.IsEnabled = false;
                UL2StackPanel.Visibility = System.Windows.Visibility.Hidden;
            }
            #endregion
            #region UL3StackPanel
            oCurrentLink = new GartarioWCFLibrary.Model.Link(m_oSubDevice.oLink);
            oCurrentLink.uc3GroupParamAssemblyID = 130;
            oCurrentLink.uc4ParamAssemblyInstance = 2;
            oCurrentLink.uc5ParamID = 8;
            oCurrentParam = GetCurrentParam(oCurrentLink);
            if (oCurrentParam != null && oCurrentParam.oProperty.bInternal == false)
            {
                UL3Label.SetBinding(System.Windows.Controls.ContentControl.ContentProperty, oDiagramBindings.getBindingByLink(oCurrentLink, oCurrentParam));
                UL3Label.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
                ActualValuesView_TextBoxHandler oCurrentTextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
                UL3TextBoxBorder.Child = oCurrentTextBoxHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                UL3Label.IsEnabled = false;
                UL3TextBoxBorder.IsEnabled = false;
                UL3StackPanel.Visibility = System.Windows.Visibility.Hidden;
            }
            #endregion
            #region ULdcStackPanel
            // ULdc uses instance 0 with parameter ID 9, next to UL1's ID 8 on the same instance.
            oCurrentLink = new GartarioWCFLibrary.Model.Link(m_oSubDevice.oLink);
            oCurrentLink.uc3GroupParamAssemblyID = 130;
            oCurrentLink.uc4ParamAssemblyInstance = 0;
            oCurrentLink.uc5ParamID = 9;
            oCurrentParam = GetCurrentParam(oCurrentLink);
            // ULdc appears only if its own parameter exists and is not internal and UL1 set
            // bInternal. For example, UL1 present and not internal leaves bInternal false, so ULdc
            // is hidden. UL1 internal or absent leaves bInternal true, so ULdc shows if its own
            // parameter qualifies.
            if (oCurrentParam != null && oCurrentParam.oProperty.bInternal == false && bInternal)
            {
                ULdcLabel.SetBinding(System.Windows.Controls.ContentControl.ContentProperty, oDiagramBindings.getBindingByLink(oCurrentLink, oCurrentParam));
                ULdcLabel.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
                ActualValuesView_TextBoxHandler oCurrentTextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
                ULdcTextBoxBorder.Child = oCurrentTextBoxHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                ULdcLabel.IsEnabled = false;
                ULdcTextBoxBorder.IsEnabled = false;
                ULdcStackPanel.Visibility = System.Windows.Visibility.Hidden;
            }
            #endregion
            #endregion
            #region Row Two
            #region UML1StackPanel
            // Row two repeats the three-instance pattern with parameter ID 4 and has no dc slot.
            oCurrentLink = new GartarioWCFLibrary.Model.Link(m_oSubDevice.oLink);
            oCurrentLink.uc3GroupParamAssemblyID = 130;
            oCurrentLink.uc4ParamAssemblyInstance = 0;
            oCurrentLink.uc5ParamID = 4;
            oCurrentParam = GetCurrentParam(oCurrentLink);
            // Instance 0 slots test only for null. Unlike instances 1 and 2, the internal flag
            // does not hide them.
            if (oCurrentParam != null)
            {
                UML1Label.SetBinding(System.Windows.Controls.ContentControl.ContentProperty, oDiagramBindings.getBindingByLink(oCurrentLink, oCurrentParam));
                UML1Label.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
                ActualValuesView_TextBoxHandler oCurrentTextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
                UML1TextBoxBorder.Child = oCurrentTextBoxHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                UML1Label.IsEnabled = false;
                UML1TextBoxBorder.IsEnabled = false;
                UML1StackPanel.Visibility = System.Windows.Visibility.Hidden;
            }
            #endregion
            #region UML2StackPanel
            oCurrentLink = new GartarioWCFLibrary.Model.Link(m_oSubDevice.oLink);
            oCurrentLink.uc3GroupParamAssemblyID = 130;
            oCurrentLink.uc4ParamAssemblyInstance = 1;
            oCurrentLink.uc5ParamID = 4;
            oCurrentParam = GetCurrentParam(oCurrentLink);
            if (oCurrentParam != null && oCurrentParam.oProperty.bInternal == false)
            {
                UML2Label.SetBinding(System.Windows.Controls.ContentControl.ContentProperty, oDiagramBindings.getBindingByLink(oCurrentLink, oCurrentParam));
                UML2Label.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
                ActualValuesView_TextBoxHandler oCurrentTextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
                UML2TextBoxBorder.Child = oCurrentTextBoxHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                UML2Label.IsEnabled = false;
                UML2TextBoxBorder.IsEnabled = false;
                UML2StackPanel.Visibility = System.Windows.Visibility.Hidden;
            }
            #endregion
            #region UML3StackPanel
            oCurrentLink = new GartarioWCFLibrary.Model.Link(m_oSubDevice.oLink);
            oCurrentLink.uc3GroupParamAssemblyID = 130;
            oCurrentLink.uc4ParamAssemblyInstance = 2;
            oCurrentLink.uc5ParamID = 4;
            oCurrentParam = GetCurrentParam(oCurrentLink);
            if (oCurrentParam != null && oCurrentParam.oProperty.bInternal == false)
            {
                UML3Label.SetBinding(System.Windows.Controls.ContentControl.ContentProperty, oDiagramBindings.getBindingByLink(oCurrentLink, oCurrentParam));
                UML3Label.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
                ActualValuesView_TextBoxHandler oCurrentTextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
                UML3TextBoxBorder.Child = oCurrentTextBoxHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                UML3Label.IsEnabled = false;
                UML3TextBoxBorder.IsEnabled = false;
                UML3StackPanel.Visibility = System.Windows.Visibility.Hidden;
            }
            #endregion
            #endregion
            #region Row Three
            #region IL1StackPanel
            // Row three uses parameter ID 20 for instances 0 to 2 and, in its dc slot, ID 21.
            oCurrentLink = new GartarioWCFLibrary.Model.Link(m_oSubDevice.oLink);
            oCurrentLink.uc3GroupParamAssemblyID = 130;
            oCurrentLink.uc4ParamAssemblyInstance = 0;
            oCurrentLink.uc5ParamID = 20;
            oCurrentParam = GetCurrentParam(oCurrentLink);
            if (oCurrentParam != null)
            {
                IL1Label.SetBinding(System.Windows.Controls.ContentControl.ContentProperty, oDiagramBindings.getBindingByLink(oCurrentLink, oCurrentParam));
                IL1Label.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
                ActualValuesView_TextBoxHandler oCurrentTextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
                IL1TextBoxBorder.Child = oCurrentTextBoxHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                IL1Label.IsEnabled = false;
                IL1TextBoxBorder.IsEnabled = false;
                IL1StackPanel.Visibility = System.Windows.Visibility.Hidden;
            }
            #endregion
            #region IL2StackPanel
            oCurrentLink = new GartarioWCFLibrary.Model.Link(m_oSubDevice.oLink);
            oCurrentLink.uc3GroupParamAssemblyID = 130;
            oCurrentLink.uc4ParamAssemblyInstance = 1;
            oCurrentLink.uc5ParamID = 20;
            oCurrentParam = GetCurrentParam(oCurrentLink);
            if (oCurrentParam != null && oCurrentParam.oProperty.bInternal == false)
            {
                IL2Label.SetBinding(System.Windows.Controls.ContentControl.ContentProperty, oDiagramBindings.getBindingByLink(oCurrentLink, oCurrentParam));
                IL2Label.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
                ActualValuesView_TextBoxHandler oCurrentTextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
                IL2TextBoxBorder.Child = oCurrentTextBoxHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                IL2Label.IsEnabled = false;
                IL2TextBoxBorder.IsEnabled = false;
                IL2StackPanel.Visibility = System.Windows.Visibility.Hidden;
            }
            #endregion
            #region IL3StackPanel
            oCurrentLink = new GartarioWCFLibrary.Model.Link(m_oSubDevice.oLink);
            oCurrentLink.uc3GroupParamAssemblyID = 130;
            oCurrentLink.uc4ParamAssemblyInstance = 2;
            oCurrentLink.uc5ParamID = 20;
            oCurrentParam = GetCurrentParam(oCurrentLink);
            if (oCurrentParam != null && oCurrentParam.oProperty.bInternal == false)
            {
                IL3Label.SetBinding(System.Windows.Controls.ContentControl.ContentProperty, oDiagramBindings.getBindingByLink(oCurrentLink, oCurrentParam));
                IL3Label.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
                ActualValuesView_TextBoxHandler oCurrentTextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
                IL3TextBoxBorder.Child = oCurrentTextBoxHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                IL3Label.IsEnabled = false;
                IL3TextBoxBorder.IsEnabled = false;
                IL3StackPanel.Visibility = System.Windows.Visibility.Hidden;
            }
            #endregion
            #region ILdcStackPanel
            // ILdc reads the same bInternal that UL1 set in row one. Row three's own IL1 block
            // does not change it, so both dc slots follow the UL1 parameter.
            oCurrentLink = new GartarioWCFLibrary.Model.Link(m_oSubDevice.oLink);
            oCurrentLink.uc3GroupParamAssemblyID = 130;
            oCurrentLink.uc4ParamAssemblyInstance = 0;
            oCurrentLink.uc5ParamID = 21;
            oCurrentParam = GetCurrentParam(oCurrentLink);
            if (oCurrentParam != null && oCurrentParam.oProperty.bInternal == false && bInternal)
            {
                ILdcLabel.SetBinding(System.Windows.Controls.ContentControl.ContentProperty, oDiagramBindings.getBindingByLink(oCurrentLink, oCurrentParam));
                ILdcLabel.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
                ActualValuesView_TextBoxHandler oCurrentTextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
                ILdcTextBoxBorder.Child = oCurrentTextBoxHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                ILdcLabel.IsEnabled = false;
                ILdcTextBoxBorder.IsEnabled = false;
                ILdcStackPanel.Visibility = System.Windows.Visibility.Hidden;
            }
            #endregion
            #endregion
            #region Row Four
            #region RL1StackPanel
            // Row four uses parameter ID 25 with the same rules as row two: instance 0 needs only
            // a parameter, and instances 1 and 2 must also not be internal.
            oCurrentLink = new GartarioWCFLibrary.Model.Link(m_oSubDevice.oLink);
            oCurrentLink.uc3GroupParamAssemblyID = 130;
            oCurrentLink.uc4ParamAssemblyInstance = 0;
            oCurrentLink.uc5ParamID = 25;
            oCurrentParam = GetCurrentParam(oCurrentLink);
            if (oCurrentParam != null)
            {
                RL1Label.SetBinding(System.Windows.Controls.ContentControl.ContentProperty, oDiagramBindings.getBindingByLink(oCurrentLink, oCurrentParam));
                RL1Label.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
                ActualValuesView_TextBoxHandler oCurrentTextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
                RL1TextBoxBorder.Child = oCurrentTextBoxHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                RL1Label.IsEnabled = false;
                RL1TextBoxBorder.IsEnabled = false;
                RL1StackPanel.Visibility = System.Windows.Visibility.Hidden;
            }
            #endregion
            #region RL2StackPanel
            oCurrentLink = new GartarioWCFLibrary.Model.Link(m_oSubDevice.oLink);
            oCurrentLink.uc3GroupParamAssemblyID = 130;
            oCurrentLink.uc4ParamAssemblyInstance = 1;
            oCurrentLink.uc5ParamID = 25;
            oCurrentParam = GetCurrentParam(oCurrentLink);
            if (oCurrentParam != null && oCurrentParam.oProperty.bInternal == false)
            {
                RL2Label.SetBinding(System.Windows.Controls.ContentControl.ContentProperty, oDiagramBindings.getBindingByLink(oCurrentLink, oCurrentParam));
                RL2Label.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
                ActualValuesView_TextBoxHandler oCurrentTextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
                RL2TextBoxBorder.Child = oCurrentTextBoxHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                RL2Label.IsEnabled = false;
                RL2TextBoxBorder.IsEnabled = false;
                RL2StackPanel.Visibility = System.Windows.Visibility.Hidden;
            }
            #endregion
            #region RL3StackPanel
            oCurrentLink = new GartarioWCFLibrary.Model.Link(m_oSubDevice.oLink);
            oCurrentLink.uc3GroupParamAssemblyID = 130;
            oCurrentLink.uc4ParamAssemblyInstance = 2;
            oCurrentLink.uc5ParamID = 25;
            oCurrentParam = GetCurrentParam(oCurrentLink);
            if (oCurrentParam != null && oCurrentParam.oProperty.bInternal == false)
            {
                RL3Label.SetBinding(System.Windows.Controls.ContentControl.ContentProperty, oDiagramBindings.getBindingByLink(oCurrentLink, oCurrentParam));
                RL3Label.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
                ActualValuesView_TextBoxHandler oCurrentTextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
                RL3TextBoxBorder.Child = oCurrentTextBoxHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                RL3Label.IsEnabled = false;
                RL3TextBoxBorder.IsEnabled = false;
                RL3StackPanel.Visibility = System.Windows.Visibility.Hidden;
            }
            #endregion
            #endregion
            #region Row Five
            #region PL1StackPanel
            // Row five starts with three slots for parameter ID 24 and then switches to group 128
            // for its remaining slots.
            oCurrentLink = new GartarioWCFLibrary.Model.Link(m_oSubDevice.oLink);
            oCurrentLink.uc3GroupParamAssemblyID = 130;
            oCurrentLink.uc4ParamAssemblyInstance = 0;
            oCurrentLink.uc5ParamID = 24;
            oCurrentParam = GetCurrentParam(oCurrentLink);
            if (oCurrentParam != null)
            {
                PL1Label.SetBinding(System.Windows.Controls.ContentControl.ContentProperty, oDiagramBindings.getBindingByLink(oCurrentLink, oCurrentParam));
                PL1Label.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
                ActualValuesView_TextBoxHandler oCurrentTextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
                PL1TextBoxBorder.Child = oCurrentTextBoxHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                PL1Label.IsEnabled = false;
                PL1TextBoxBorder.IsEnabled = false;
                PL1StackPanel.Visibility = System.Windows.Visibility.Hidden;
            }
            #endregion
            #region PL2StackPanel
            oCurrentLink = new GartarioWCFLibrary.Model.Link(m_oSubDevice.oLink);
            oCurrentLink.uc3GroupParamAssemblyID = 130;
            oCurrentLink.uc4ParamAssemblyInstance = 1;
            oCurrentLink.uc5ParamID = 24;
            oCurrentParam = GetCurrentParam(oCurrentLink);
            if (oCurrentParam != null && oCurrentParam.oProperty.bInternal == false)
            {
                PL2Label.SetBinding(System.Windows.Controls.ContentControl.ContentProperty, oDiagramBindings.getBindingByLink(oCurrentLink, oCurrentParam));
                PL2Label.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
                ActualValuesView_TextBoxHandler oCurrentTextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
                PL2TextBoxBorder.Child = oCurrentTextBoxHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                PL2Label.IsEnabled = false;
                PL2TextBoxBorder.IsEnabled = false;
                PL2StackPanel.Visibility = System.Windows.Visibility.Hidden;
            }
            #endregion
            #region PL3StackPanel
            oCurrentLink = new GartarioWCFLibrary.Model.Link(m_oSubDevice.oLink);
            oCurrentLink.uc3GroupParamAssemblyID = 130;
            oCurrentLink.uc4ParamAssemblyInstance = 2;
            oCurrentLink.uc5ParamID = 24;
            oCurrentParam = GetCurrentParam(oCurrentLink);
            if (oCurrentParam != null && oCurrentParam.oProperty.bInternal == false)
            {
                PL3Label.SetBinding(System.Windows.Controls.ContentControl.ContentProperty, oDiagramBindings.getBindingByLink(oCurrentLink, oCurrentParam));
                PL3Label.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
                ActualValuesView_TextBoxHandler oCurrentTextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
                PL3TextBoxBorder.Child = oCurrentTextBoxHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                PL3Label.IsEnabled = false;
                PL3TextBoxBorder.IsEnabled = false;
                PL3StackPanel.Visibility = System.Windows.Visibility.Hidden;
            }
            #endregion
            #region PTotalStackPanel
            // PTotal and the slots after it use group 128, instance 0. They test only for null, so
            // the internal flag has no effect on them.
            oCurrentLink = new GartarioWCFLibrary.Model.Link(m_oSubDevice.oLink);
            oCurrentLink.uc3GroupParamAssemblyID = 128;
            oCurrentLink.uc4ParamAssemblyInstance = 0;
            oCurrentLink.uc5ParamID = 0;
            oCurrentParam = GetCurrentParam(oCurrentLink);
            if (oCurrentParam != null)
            {
                PTotalLabel.SetBinding(System.Windows.Controls.ContentControl.ContentProperty, oDiagramBindings.getBindingByLink(oCurrentLink, oCurrentParam));
                PTotalLabel.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
                ActualValuesView_TextBoxHandler oCurrentTextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
                PTotalTextBoxBorder.Child = oCurrentTextBoxHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                PTotalLabel.IsEnabled = false;
                PTotalTextBoxBorder.IsEnabled = false;
                PTotalStackPanel.Visibility = System.Windows.Visibility.Hidden;
            }
            #endregion
            #region OutStackPanel
            oCurrentLink = new GartarioWCFLibrary.Model.Link(m_oSubDevice.oLink);
            oCurrentLink.uc3GroupParamAssemblyID = 128;
            oCurrentLink.uc4ParamAssemblyInstance = 0;
            oCurrentLink.uc5ParamID = 3;
            oCurrentParam = GetCurrentParam(oCurrentLink);
            if (oCurrentParam != null)
            {
                // From here on, labels bind to the translated strResourceName rather than to
                // getBindingByLink, with the exception of the TL row.
                OutLabel.SetBinding(System.Windows.Controls.ContentControl.ContentProperty, LanguageHelper.GetTranslatorBinding(oCurrentParam.strResourceName));
                OutLabel.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
                ActualValuesView_TextBoxHandler oCurrentTextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
                OutTextBoxBorder.Child = oCurrentTextBoxHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                OutLabel.IsEnabled = false;
                OutTextBoxBorder.IsEnabled = false;
                OutStackPanel.Visibility = System.Windows.Visibility.Hidden;
            }
            #endregion
            #region TSStackPanel
            oCurrentLink = new GartarioWCFLibrary.Model.Link(m_oSubDevice.oLink);
            oCurrentLink.uc3GroupParamAssemblyID = 128;
            oCurrentLink.uc4ParamAssemblyInstance = 0;
            oCurrentLink.uc5ParamID = 2;
            oCurrentParam = GetCurrentParam(oCurrentLink);
            if (oCurrentParam != null)
            {
                // TS uses parameter 2 of group 128 and Alpha, below, uses parameter 1. Both follow
                // the same plain pattern as Out.
                TSLabel.SetBinding(System.Windows.Controls.ContentControl.ContentProperty, LanguageHelper.GetTranslatorBinding(oCurrentParam.strResourceName));
                TSLabel.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
                ActualValuesView_TextBoxHandler oCurrentTextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
                TSTextBoxBorder.Child = oCurrentTextBoxHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                TSLabel.IsEnabled = false;
                TSTextBoxBorder.IsEnabled = false;
                TSStackPanel.Visibility = System.Windows.Visibility.Hidden;
            }
            #endregion
            #region AlphaStackPanel
            oCurrentLink = new GartarioWCFLibrary.Model.Link(m_oSubDevice.oLink);
            oCurrentLink.uc3GroupParamAssemblyID = 128;
            oCurrentLink.uc4ParamAssemblyInstance = 0;
            oCurrentLink.uc5ParamID = 1;
            oCurrentParam = GetCurrentParam(oCurrentLink);
            if (oCurrentParam != null)
            {
                AlphaLabel.SetBinding(System.Windows.Controls.ContentControl.ContentProperty, LanguageHelper.GetTranslatorBinding(oCurrentParam.strResourceName));
                AlphaLabel.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
                ActualValuesView_TextBoxHandler oCurrentTextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
                AlphaTextBoxBorder.Child = oCurrentTextBoxHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                AlphaLabel.IsEnabled = false;
                AlphaTextBoxBorder.IsEnabled = false;
                AlphaStackPanel.Visibility = System.Windows.Visibility.Hidden;
            }
            #endregion
            #endregion
            #region Row Six
            #region MasterStackPanel
            // Row six uses group 80. Master and Mopo add a slider and a progress bar to the usual
            // label and text box.
            oCurrentLink = new GartarioWCFLibrary.Model.Link(m_oSubDevice.oLink);
            oCurrentLink.uc3GroupParamAssemblyID = 80;
            oCurrentLink.uc4ParamAssemblyInstance = 0;
            oCurrentLink.uc5ParamID = 4;
            oCurrentParam = GetCurrentParam(oCurrentLink);
            if (oCurrentParam != null)
            {
                MasterLabel.SetBinding(System.Windows.Controls.ContentControl.ContentProperty, LanguageHelper.GetTranslatorBinding(oCurrentParam.strResourceName));
                MasterLabel.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
                // Passes true where every other slot passes false. The handler is kept in a field
                // because the slider events and CleanUp use it later.
                m_oMasterTextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, true, this);
                // Slider and bar work in tenths of the parameter's unit. The parameter's min, max
                // and start value are converted to strings, parsed, multiplied by ten and
                // truncated.
                double temp;
                if (double.TryParse(oCurrentParam.ValueToStringConverter(oCurrentParam.GetMin(), false), out temp))
                {
                    // Example: a min string of "0.5" gives 5 and a max of "100.0" gives 1000, so
                    // the slider runs from 5 to 1000. The parse uses the current culture, so the
                    // string must be in that culture's number format.
                    MasterSlider.Minimum = Math.Truncate(temp * 10);
                    MasterProgressBar.Minimum = Math.Truncate(temp * 10);
                }
                else
                {
                    // An unparsable bound becomes 0. If both bounds fail, the slider and bar span
                    // 0 to 0 and the Value set below is held at 0 by RangeBase's coercion.
                    MasterSlider.Minimum = 0.0;
                    MasterProgressBar.Minimum = 0.0;
                }
                if (double.TryParse(oCurrentParam.ValueToStringConverter(oCurrentParam.GetMax(), false), out temp))
                {
                    MasterSlider.Maximum = Math.Truncate(temp * 10);
                    MasterProgressBar.Maximum = Math.Truncate(temp * 10);
                }
                else
                {
                    MasterSlider.Maximum = 0.0;
                    MasterProgressBar.Maximum = 0.0;
                }
                // GetStartValue returns an empty string when the parameter has no value, which
                // TryParse rejects, so the slider starts at 0. A start of "37.25" gives
                // Math.Truncate(372.5) = 372. The progress bar's Value is not set here.
                if (double.TryParse(GetStartValue(oCurrentParam), out temp))
                {
                    MasterSlider.Value = Math.Truncate(temp * 10);
                }
                else
                {
                    MasterSlider.Value = 0.0;
                }
                // These two hooks switch the slider in and out of edit mode around a mouse drag;
                // see MasterSlider_PreviewMouseDown.
                MasterSlider.PreviewMouseDown += MasterSlider_PreviewMouseDown;
                MasterSlider.PreviewMouseUp += MasterSlider_PreviewMouseUp;
                // ParamValueChanged moves the slider when the value changes; ParamAllChanged
                // recomputes min, max and start value.
                oCurrentParam.ParamValueChanged += MasterSlider_ParamValueChanged;
                oCurrentParam.ParamAllChanged += MasterSlider_ParamAllChanged;
                MasterTextBoxBorder.Child = m_oMasterTextBoxHandler.GetCurrentTextBoxWithUnit();
                m_oMasterTextBoxHandler.GetCurrentTextBoxWithUnit().FontWeight = FontWeights.Bold;
            }
            else
            {
                MasterLabel.IsEnabled = false;
                MasterTextBoxBorder.IsEnabled = false;
                // The handler field stays null in this branch, which is what lets CleanUp and
                // nothing else skip the Master unhooking.
                MasterStackPanel.Visibility = System.Windows.Visibility.Hidden;
            }
            #endregion
            #region Analog1StackPanel
            oCurrentLink = new GartarioWCFLibrary.Model.Link(m_oSubDevice.oLink);
            oCurrentLink.uc3GroupParamAssemblyID = 80;
            oCurrentLink.uc4ParamAssemblyInstance = 0;
            oCurrentLink.uc5ParamID = 2;
            oCurrentParam = GetCurrentParam(oCurrentLink);
            if (oCurrentParam != null)
            {
                Analog1Label.SetBinding(System.Windows.Controls.ContentControl.ContentProperty, LanguageHelper.GetTranslatorBinding(oCurrentParam.strResourceName));
                Analog1Label.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
                ActualValuesView_TextBoxHandler oCurrentTextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
                Analog1TextBoxBorder.Child = oCurrentTextBoxHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                Analog1Label.IsEnabled = false;
                Analog1TextBoxBorder.IsEnabled = false;
                Analog1StackPanel.Visibility = System.Windows.Visibility.Hidden;
            }
            #endregion
            #region MopoStackPanel
            // Mopo repeats the Master setup on parameter 3 of group 80, with its own handler
            // field, slider, bar and edit-mode flag.
            oCurrentLink = new GartarioWCFLibrary.Model.Link(m_oSubDevice.oLink);
            oCurrentLink.uc3GroupParamAssemblyID = 80;
            oCurrentLink.uc4ParamAssemblyInstance = 0;
            oCurrentLink.uc5ParamID = 3;
            oCurrentParam = GetCurrentParam(oCurrentLink);
            if (oCurrentParam != null)
            {
                MopoLabel.SetBinding(System.Windows.Controls.ContentControl.ContentProperty, LanguageHelper.GetTranslatorBinding(oCurrentParam.strResourceName));
                MopoLabel.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
                // Stored in a field for the Mopo slider events and for CleanUp, as with Master.
                m_oMopoTextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, true, this);
                double temp;
                // Same tenths scaling and zero fallback as the Master block.
                if (double.TryParse(oCurrentParam.ValueToStringConverter(oCurrentParam.GetMin(), false), out temp))
                {
                    MopoSlider.Minimum = Math.Truncate(temp * 10);
                    MopoProgressBar.Minimum = Math.Truncate(temp * 10);
                }
                else
                {
                    MopoSlider.Minimum = 0.0;
                    MopoProgressBar.Minimum = 0.0;
                }
                if (double.TryParse(oCurrentParam.ValueToStringConverter(oCurrentParam.GetMax(), false), out temp))
                {
                    MopoSlider.Maximum = Math.Truncate(temp * 10);
                    MopoProgressBar.Maximum = Math.Truncate(temp * 10);
                }
                else
                {
                    MopoSlider.Maximum = 0.0;
                    MopoProgressBar.Maximum = 0.0;
                }
                if (double.TryParse(GetStartValue(oCurrentParam), out temp))
                {
                    MopoSlider.Value = Math.Truncate(temp * 10);
                }
                else
                {
                    MopoSlider.Value = 0.0;
                }
                // Hooks Mopo's drag edit mode and parameter listeners, mirroring Master.
                MopoSlider.PreviewMouseDown += MopoSlider_PreviewMouseDown;
                MopoSlider.PreviewMouseUp += MopoSlider_PreviewMouseUp;
                oCurrentParam.ParamValueChanged += MopoSlider_ParamValueChanged;
                oCurrentParam.ParamAllChanged += MopoSlider_ParamAllChanged;
                MopoTextBoxBorder.Child = m_oMopoTextBoxHandler.GetCurrentTextBoxWithUnit();
                m_oMopoTextBoxHandler.GetCurrentTextBoxWithUnit().FontWeight = FontWeights.Bold;
            }
            else
            {
                MopoLabel.IsEnabled = false;
                MopoTextBoxBorder.IsEnabled = false;
                MopoStackPanel.Visibility = System.Windows.Visibility.Hidden;
            }
            #endregion
            #region TempRegStackPanel
            // TempReg and Total follow the plain pattern of a translated label, a tooltip and a
            // local text box handler.
            oCurrentLink = new GartarioWCFLibrary.Model.Link(m_oSubDevice.oLink);
            oCurrentLink.uc3GroupParamAssemblyID = 80;
            oCurrentLink.uc4ParamAssemblyInstance = 0;
            oCurrentLink.uc5ParamID = 1;
            oCurrentParam = GetCurrentParam(oCurrentLink);
            if (oCurrentParam != null)
            {
                TempRegLabel.SetBinding(System.Windows.Controls.ContentControl.ContentProperty, LanguageHelper.GetTranslatorBinding(oCurrentParam.strResourceName));
                TempRegLabel.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
                ActualValuesView_TextBoxHandler oCurrentTextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
                TempRegTextBoxBorder.Child = oCurrentTextBoxHandler.GetCurrentTextBoxWithUnit();

            }
            else
            {
                TempRegLabel.IsEnabled = false;
                TempRegTextBoxBorder.IsEnabled = false;
                TempRegStackPanel.Visibility = System.Windows.Visibility.Hidden;
            }
            #endregion
            #region TotalStackPanel
            oCurrentLink = new GartarioWCFLibrary.Model.Link(m_oSubDevice.oLink);
            oCurrentLink.uc3GroupParamAssemblyID = 80;
            oCurrentLink.uc4ParamAssemblyInstance = 0;
            oCurrentLink.uc5ParamID = 20;
            oCurrentParam = GetCurrentParam(oCurrentLink);
            if (oCurrentParam != null)
            {
                TotalLabel.SetBinding(System.Windows.Controls.ContentControl.ContentProperty, LanguageHelper.GetTranslatorBinding(oCurrentParam.strResourceName));
                TotalLabel.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
                ActualValuesView_TextBoxHandler oCurrentTextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
                TotalTextBoxBorder.Child = oCurrentTextBoxHandler.GetCurrentTextBoxWithUnit();
            }
            else
            {
                TotalLabel.IsEnabled = false;
                TotalTextBoxBorder.IsEnabled = false;
                TotalStackPanel.Visibility = System.Windows.Visibility.Hidden;
            }
            #endregion
            #endregion
            #region Row Seven
            #region ErrorControls
            // Row seven holds three message lists, Error, Status and Monitor, for parameters 13,
            // 14 and 15 of group 128.
            oCurrentLink = new GartarioWCFLibrary.Model.Link(m_oSubDevice.oLink);
            oCurrentLink.uc3GroupParamAssemblyID = 128;
            oCurrentLink.uc4ParamAssemblyInstance = 0;
            oCurrentLink.uc5ParamID = 13;
            oCurrentParam = GetCurrentParam(oCurrentLink);
            if (oCurrentParam != null)
            {
                ErrorMessageLabel.SetBinding(System.Windows.Controls.ContentControl.ContentProperty, LanguageHelper.GetTranslatorBinding(oCurrentParam.strResourceName));
                ErrorMessageLabel.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
                // The items control handler gets the parameter and the list box it fills. It
                // raises m_eMessagesChanged, which starts or stops the blinking.
                m_oErrorItemsControlHandler = new ActualValuesView_ItemsControlHandler(oCurrentParam, ErrorMessageListBox, this);
                m_oErrorItemsControlHandler.m_eMessagesChanged += new EventHandler(ErrorItemsControlHandler_MessagesChanged);
                // Sets the blink state once at build time, because the MessagesChanged handler
                // only reacts to later changes. The result Begin is called on a storyboard that
                // may be null if the resource was missing.
                if (m_oErrorItemsControlHandler.AreMessagesPresent()) m_oErrorBlinkingStoryboard.Begin();
            }
            else
            {
                // Unlike other slots, a missing message parameter only disables the label and list
                // box; nothing is hidden.
                ErrorMessageLabel.IsEnabled = false;
                ErrorMessageListBox.IsEnabled = false;
            }
            #endregion
            #region StatusControls
            oCurrentLink = new GartarioWCFLibrary.Model.Link(m_oSubDevice.oLink);
            oCurrentLink.uc3GroupParamAssemblyID = 128;
            oCurrentLink.uc4ParamAssemblyInstance = 0;
            oCurrentLink.uc5ParamID = 14;
            oCurrentParam = GetCurrentParam(oCurrentLink);
            if (oCurrentParam != null)
            {
                StatusMessageLabel.SetBinding(System.Windows.Controls.ContentControl.ContentProperty, LanguageHelper.GetTranslatorBinding(oCurrentParam.strResourceName));
                StatusMessageLabel.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
                m_oStatusItemsControlHandler = new ActualValuesView_ItemsControlHandler(oCurrentParam, StatusMessageListBox, this);
                m_oStatusItemsControlHandler.m_eMessagesChanged += new EventHandler(StatusItemsControlHandler_MessagesChanged);
                // Status blinks only when a bit above the low four is set in ulValue. For example,
                // 0x5 & ~0xF = 0, so there is no blink, while 0x13 & ~0xF = 0x10, so it blinks.
                // This differs from Error and Monitor, which blink on any message.
                if ((m_oStatusItemsControlHandler.GetCurrentParameter().ulValue & ~c_ulStatusMask) > 0) m_oStatusBlinkingStoryboard.Begin();
            }
            else
            {
                StatusMessageLabel.IsEnabled = false;
                StatusMessageListBox.IsEnabled = false;
            }
            #endregion
            #region MonitorControls
            oCurrentLink = new GartarioWCFLibrary.Model.Link(m_oSubDevice.oLink);
            oCurrentLink.uc3GroupParamAssemblyID = 128;
            oCurrentLink.uc4ParamAssemblyInstance = 0;
            oCurrentLink.uc5ParamID = 15;
            oCurrentParam = GetCurrentParam(oCurrentLink);
            if (oCurrentParam != null)
            {
                MonitorMessageLabel.SetBinding(System.Windows.Controls.ContentControl.ContentProperty, LanguageHelper.GetTranslatorBinding(oCurrentParam.strResourceName));
                MonitorMessageLabel.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
                m_oMonitorItemsControlHandler = new ActualValuesView_ItemsControlHandler(oCurrentParam, MonitorMessageListBox, this);
                m_oMonitorItemsControlHandler.m_eMessagesChanged += new EventHandler(MonitorItemsControlHandler_MessagesChanged);
                // Monitor uses the same any-message test as Error.
                if (m_oMonitorItemsControlHandler.AreMessagesPresent()) m_oMonitorBlinkingStoryboard.Begin();
            }
            else
            {
                MonitorMessageLabel.IsEnabled = false;
                MonitorMessageListBox.IsEnabled = false;
            }
            #endregion
            #endregion
            #region Row Eight
            #region TL1StackPanel
            // Row eight's TL slots, parameter 28 of group 130 for instances 0 to 2, add a progress
            // bar behind a transparent, borderless text box, coloured by value bands.
            oCurrentLink = new GartarioWCFLibrary.Model.Link(m_oSubDevice.oLink);
            oCurrentLink.uc3GroupParamAssemblyID = 130;
            oCurrentLink.uc4ParamAssemblyInstance = 0;
            oCurrentLink.uc5ParamID = 28;
            oCurrentParam = GetCurrentParam(oCurrentLink);
            if (oCurrentParam != null)
            {
                TL1Label.SetBinding(System.Windows.Controls.ContentControl.ContentProperty, oDiagramBindings.getBindingByLink(oCurrentLink, oCurrentParam));
                TL1Label.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
                // Stored in a field so that CleanUp can reach the parameter through
                // GetCurrentParameter and unhook the two listeners added next.
                m_oTemperature1TextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
                oCurrentParam.ParamValueChanged += TL1ProgressBar_ParamValueChanged;
                oCurrentParam.ParamAllChanged += TL1ProgressBar_ParamAllChanged;
                TL1TextBoxBorder.Child = m_oTemperature1TextBoxHandler.GetCurrentTextBoxWithUnit();
                // Making the box transparent and removing its border lets the coloured progress
                // bar behind it show through.
                m_oTemperature1TextBoxHandler.GetCurrentTextBoxWithUnit().Background = Brushes.Transparent;
                m_oTemperature1TextBoxHandler.GetCurrentTextBoxWithUnit().BorderThickness = new System.Windows.Thickness(0);
                // The bar's range is the fixed span from c_nTempMin to c_nTempMax, -10 to 120, and
                // does not use the parameter's own min and max.
                TL1ProgressBar.Minimum = c_nTempMin;
                TL1ProgressBar.Maximum = c_nTempMax;
                // A direct call sets the bar's starting value and colour, because the parameter
                // events only fire on later changes.
                TL1ProgressBar_ParamValueChanged(this, new System.EventArgs());
            }
            else
            {
                TL1Label.IsEnabled = false;
                TL1ProgressBar.IsEnabled = false;
                TL1TextBoxBorder.IsEnabled = false;
                // A missing TL parameter hides the whole Temperature grid, so the bar, label and
                // box vanish together.
                Temperature1Grid.Visibility = System.Windows.Visibility.Hidden;
            }
            #endregion
            #region TL2StackPanel
            oCurrentLink = new GartarioWCFLibrary.Model.Link(m_oSubDevice.oLink);
            oCurrentLink.uc3GroupParamAssemblyID = 130;
            oCurrentLink.uc4ParamAssemblyInstance = 1;
            oCurrentLink.uc5ParamID = 28;
            oCurrentParam = GetCurrentParam(oCurrentLink);
            // TL2 and TL3 also require the parameter to be non-internal, like the other instance 1
            // and 2 slots.
            if (oCurrentParam != null && oCurrentParam.oProperty.bInternal == false)
            {
                TL2Label.SetBinding(System.Windows.Controls.ContentControl.ContentProperty, oDiagramBindings.getBindingByLink(oCurrentLink, oCurrentParam));
                TL2Label.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
                m_oTemperature2TextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
                oCurrentParam.ParamValueChanged += TL2ProgressBar_ParamValueChanged;
                oCurrentParam.ParamAllChanged += TL2ProgressBar_ParamAllChanged;
                TL2TextBoxBorder.Child = m_oTemperature2TextBoxHandler.GetCurrentTextBoxWithUnit();
                m_oTemperature2TextBoxHandler.GetCurrentTextBoxWithUnit().Background = Brushes.Transparent;
                m_oTemperature2TextBoxHandler.GetCurrentTextBoxWithUnit().BorderThickness = new System.Windows.Thickness(0);
                TL2ProgressBar.Minimum = c_nTempMin;
                TL2ProgressBar.Maximum = c_nTempMax;
                TL2ProgressBar_ParamValueChanged(this, new System.EventArgs());
            }
            else
            {
                TL2Label.IsEnabled = false;
                TL2ProgressBar.IsEnabled = false;
                TL2TextBoxBorder.IsEnabled = false;
                Temperature2Grid.Visibility = System.Windows.Visibility.Hidden;
            }
            #endregion
            #region TL3StackPanel
            oCurrentLink = new GartarioWCFLibrary.Model.Link(m_oSubDevice.oLink);
            oCurrentLink.uc3GroupParamAssemblyID = 130;
            oCurrentLink.uc4ParamAssemblyInstance = 2;
            oCurrentLink.uc5ParamID = 28;
            oCurrentParam = GetCurrentParam(oCurrentLink);
            if (oCurrentParam != null && oCurrentParam.oProperty.bInternal == false)
            {
                TL3Label.SetBinding(System.Windows.Controls.ContentControl.ContentProperty, oDiagramBindings.getBindingByLink(oCurrentLink, oCurrentParam));
                TL3Label.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
                m_oTemperature3TextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
                oCurrentParam.ParamValueChanged += TL3ProgressBar_ParamValueChanged;
                oCurrentParam.ParamAllChanged += TL3ProgressBar_ParamAllChanged;
                TL3TextBoxBorder.Child = m_oTemperature3TextBoxHandler.GetCurrentTextBoxWithUnit();
                m_oTemperature3TextBoxHandler.GetCurrentTextBoxWithUnit().Background = Brushes.Transparent;
                m_oTemperature3TextBoxHandler.GetCurrentTextBoxWithUnit().BorderThickness = new System.Windows.Thickness(0);
                TL3ProgressBar.Minimum = c_nTempMin;
                TL3ProgressBar.Maximum = c_nTempMax;
                TL3ProgressBar_ParamValueChanged(this, new System.EventArgs());
            }
            else
            {
                TL3Label.IsEnabled = false;
                TL3ProgressBar.IsEnabled = false;
                TL3TextBoxBorder.IsEnabled = false;
                Temperature3Grid.Visibility = System.Windows.Visibility.Hidden;
            }
            #endregion
            #endregion
        }
        #endregion
        #region Slider Events
        /// <summary>
        /// Attached only between PreviewMouseDown and PreviewMouseUp, and it also checks the edit
        /// flag. It writes the slider position back to the parameter through the text box. Example:
        /// slider 372.9 truncates to 372, divided by 10 gives 37.2, and is written as "37.20".
        /// </summary>
        private void MasterSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (m_bMasterSliderEditMode) ((TextBoxWithUnit)MasterTextBoxBorder.Child).WriteParamFromOutsideControl(String.Format("{0:F2}", Math.Truncate(MasterSlider.Value) / 10));
        }
        /// <summary>
        /// Starts a drag: slider movement is now written to the parameter, and the two
        /// ParamValueChanged listeners that would push the parameter back into the text box and
        /// slider are removed. This keeps incoming updates from fighting the user's drag.
        /// </summary>
        private void MasterSlider_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.MasterSlider.ValueChanged += MasterSlider_ValueChanged;
            m_oMasterTextBoxHandler.GetCurrentParameter().ParamValueChanged -= m_oMasterTextBoxHandler.TextBoxHandler_ParamValueChanged;
            m_oMasterTextBoxHandler.GetCurrentParameter().ParamValueChanged -= MasterSlider_ParamValueChanged;
            // The flag also blocks MasterSlider_ParamValueChanged for any queued call already
            // subscribed, because that handler checks it first.
            m_bMasterSliderEditMode = true;
        }
        /// <summary>
        /// Ends a drag by reversing PreviewMouseDown and then resynchronising once. The text box
        /// and slider are refreshed from the parameter's current value, because updates that
        /// arrived during the drag were ignored.
        /// </summary>
        private void MasterSlider_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.MasterSlider.ValueChanged -= MasterSlider_ValueChanged;
            m_oMasterTextBoxHandler.GetCurrentParameter().ParamValueChanged += m_oMasterTextBoxHandler.TextBoxHandler_ParamValueChanged;
            m_oMasterTextBoxHandler.GetCurrentParameter().ParamValueChanged += MasterSlider_ParamValueChanged;
            // Cleared before the two manual calls; otherwise MasterSlider_ParamValueChanged would
            // return at its guard and the slider would not resync.
            m_bMasterSliderEditMode = false;
            m_oMasterTextBoxHandler.TextBoxHandler_ParamValueChanged(this, new System.EventArgs());
            MasterSlider_ParamValueChanged(this, new System.EventArgs());
        }
        /// <summary>
        /// Marking every key press as handled stops keyboard changes to the slider, which would
        /// bypass the mouse-driven edit mode that writes values to the parameter.
        /// </summary>
        private void MasterSlider_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            e.Handled = true;
        }
        /// <summary>
        /// Recomputes the Master slider's range and value when the parameter reports a full change,
        /// using the same tenths scaling and zero fallbacks as the build.
        /// </summary>
        private void MasterSlider_ParamAllChanged(object sender, System.EventArgs e)
        {
            try
            {
                // The new thread only queues the delegate on the control's Dispatcher, so all
                // slider work runs on the UI thread whichever thread raised the event. The catch
                // covers creating and starting the thread, not the queued delegate.
                System.Threading.Thread oBackgroundThread = new System.Threading.Thread((System.Threading.ThreadStart)delegate()
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate()
                    {
                        // The parameter is read through the handler when the delegate runs, so the
                        // values reflect the parameter at that time, not when the event fired.
                        GartarioWCFLibrary.Model.Param oCurrentParam = m_oMasterTextBoxHandler.GetCurrentParameter();
                        double dTemp;
                        if (double.TryParse(oCurrentParam.ValueToStringConverter(oCurrentParam.GetMin(), false), out dTemp))
                        {
                            MasterSlider.Minimum = Math.Truncate(dTemp * 10);
                            MasterProgressBar.Minimum = Math.Truncate(dTemp * 10);
                        }
                        else
                        {
                            MasterSlider.Minimum = 0.0;
                            MasterProgressBar.Minimum = 0.0;
                        }
                        if (double.TryParse(oCurrentParam.ValueToStringConverter(oCurrentParam.GetMax(), false), out dTemp))
                        {
                            MasterSlider.Maximum = Math.Truncate(dTemp * 10);
                            MasterProgressBar.Maximum = Math.Truncate(dTemp * 10);
                        }
                        else
                        {
                            MasterSlider.Maximum = 0.0;
                            MasterProgressBar.Maximum = 0.0;
                        }
                        if (double.TryParse(GetStartValue(oCurrentParam), out dTemp))
                        {
                            // Unlike the edit-mode flag, ParamAllChanged is not checked here, so a
                            // full change during a drag still moves the slider.
                            MasterSlider.Value = Math.Truncate(dTemp * 10);
                        }
                        else
                        {
                            MasterSlider.Value = 0.0;
                        }

                    }));
                });
                oBackgroundThread.Name = "MasterSlider_101_AllChangedThread";//naming thread  
                oBackgroundThread.Start();
            }
            catch (Exception exc)
            {
                System.Console.WriteLine("WPFClient: ActualValuesViewStaticContent_101 (Type:MasterSlider) Exception: " + exc.Message);
            }
        }
        /// <summary>
        /// Moves the Master slider to follow the parameter unless a drag is in progress; during a
        /// drag this listener is also unsubscribed.
        /// </summary>
        private void MasterSlider_ParamValueChanged(object sender, System.EventArgs e)
        {
            // The flag is read on the raising thread before any work is queued. A false value lets
            // the update proceed even if a drag starts before the queued delegate runs.
            if (m_bMasterSliderEditMode == false)
            {
                try
                {
                    System.Threading.Thread oBackgroundThread = new System.Threading.Thread((System.Threading.ThreadStart)delegate()
                    {
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate()
                        {
                            double dTemp;
                            if (double.TryParse(m_oMasterTextBoxHandler.GetCurrentParameter().ValueToStringConverter(true), out dTemp))
                            {
                                // Not truncated, unlike the build and ParamAllChanged: "37.25"
                                // gives 372.5. RangeBase coerces the value into the slider's
                                // Minimum to Maximum, and an unparsable string leaves the slider
                                // where it was.
                                MasterSlider.Value = dTemp * 10;
                            }

                        }));
                    });
                    oBackgroundThread.Name = "MasterSlider_101_ValueChangedThread";//naming thread  
                    oBackgroundThread.Start();
                }
                catch (Exception exc)
                {
                    System.Console.WriteLine("WPFClient: ActualValuesViewStaticContent_101 (Type:MasterSlider) Exception: " + exc.Message);
                }
            }
        }

        /// <summary>
        /// Mopo counterpart of MasterSlider_ValueChanged, with the same truncate-then-divide-by-ten
        /// write.
        /// </summary>
        private void MopoSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (m_bMopoSliderEditMode) ((TextBoxWithUnit)MopoTextBoxBorder.Child).WriteParamFromOutsideControl(String.Format("{0:F2}", Math.Truncate(MopoSlider.Value) / 10));
        }
        /// <summary>
        /// Same drag handling as Master, applied to the Mopo handler's parameter.
        /// </summary>
        private void MopoSlider_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.MopoSlider.ValueChanged += MopoSlider_ValueChanged;
            m_oMopoTextBoxHandler.GetCurrentParameter().ParamValueChanged -= m_oMopoTextBoxHandler.TextBoxHandler_ParamValueChanged;
            m_oMopoTextBoxHandler.GetCurrentParameter().ParamValueChanged -= MopoSlider_ParamValueChanged;
            m_bMopoSliderEditMode = true;
        }
        /// <summary>
        /// Same end of drag and resync as MasterSlider_PreviewMouseUp, including clearing the flag
        /// before the manual calls.
        /// </summary>
        private void MopoSlider_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.MopoSlider.ValueChanged -= MopoSlider_ValueChanged;
            m_oMopoTextBoxHandler.GetCurrentParameter().ParamValueChanged += m_oMopoTextBoxHandler.TextBoxHandler_ParamValueChanged;
            m_oMopoTextBoxHandler.GetCurrentParameter().ParamValueChanged += MopoSlider_ParamValueChanged;
            m_bMopoSliderEditMode = false;
            m_oMopoTextBoxHandler.TextBoxHandler_ParamValueChanged(this, new System.EventArgs());
            MopoSlider_ParamValueChanged(this, new System.EventArgs());
        }
        /// <summary>
        /// Blocks keyboard input on the Mopo slider, as for Master.
        /// </summary>
        private void MopoSlider_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            e.Handled = true;
        }
        /// <summary>
        /// Same range and start-value recomputation as MasterSlider_ParamAllChanged, for Mopo.
        /// </summary>
        private void MopoSlider_ParamAllChanged(object sender, System.EventArgs e)
        {
            try
            {
                System.Threading.Thread oBackgroundThread = new System.Threading.Thread((System.Threading.ThreadStart)delegate()
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate()
                    {
                        GartarioWCFLibrary.Model.Param oCurrentParam = m_oMopoTextBoxHandler.GetCurrentParameter();
                        double dTemp;
                        if (double.TryParse(oCurrentParam.ValueToStringConverter(oCurrentParam.GetMin(), false), out dTemp))
                        {
                            MopoSlider.Minimum = Math.Truncate(dTemp * 10);
                            MopoProgressBar.Minimum = Math.Truncate(dTemp * 10);
                        }
                        else
                        {
                            MopoSlider.Minimum = 0.0;
                            MopoProgressBar.Minimum = 0.0;
                        }
                        if (double.TryParse(oCurrentParam.ValueToStringConverter(oCurrentParam.GetMax(), false), out dTemp))
                        {
                            MopoSlider.Maximum = Math.Truncate(dTemp * 10);
                            MopoProgressBar.Maximum = Math.Truncate(dTemp * 10);
                        }
                        else
                        {
                            MopoSlider.Maximum = 0.0;
                            MopoProgressBar.Maximum = 0.0;
                        }
                        if (double.TryParse(GetStartValue(oCurrentParam), out dTemp))
                        {
                            MopoSlider.Value = Math.Truncate(dTemp * 10);
                        }
                        else
                        {
                            MopoSlider.Value = 0.0;
                        }

                    }));
                });
                oBackgroundThread.Name = "MopoSlider_101_AllChangedThread";//naming thread  
                oBackgroundThread.Start();
            }
            catch (Exception exc)
            {
                System.Console.WriteLine("WPFClient: ActualValuesViewStaticContent_101 (Type:MopoSlider) Exception: " + exc.Message);
            }
        }
        /// <summary>
        /// Same guarded, dispatcher-queued follow of the parameter as
        /// MasterSlider_ParamValueChanged, without truncation.
        /// </summary>
        private void MopoSlider_ParamValueChanged(object sender, System.EventArgs e)
        {
            if (m_bMopoSliderEditMode == false)
            {
                try
                {
                    System.Threading.Thread oBackgroundThread = new System.Threading.Thread((System.Threading.ThreadStart)delegate()
                    {
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate()
                        {
                            double dTemp;
                            if (double.TryParse(m_oMopoTextBoxHandler.GetCurrentParameter().ValueToStringConverter(true), out dTemp))
                            {
                                MopoSlider.Value = dTemp * 10;
                            }

                        }));
                    });
                    oBackgroundThread.Name = "MopoSlider_101_ValueChangedThread";//naming thread  
                    oBackgroundThread.Start();
                }
                catch (Exception exc)
                {
                    System.Console.WriteLine("WPFClient: ActualValuesViewStaticContent_101 (Type:MopoSlider) Exception: " + exc.Message);
                }
            }
        }
        #endregion
        #region ErrorControls

        /// <summary>
        /// Keeps the Error storyboard in step with the list: it begins while messages are present
        /// and stops once none remain.
        /// </summary>
        private void ErrorItemsControlHandler_MessagesChanged(object sender, System.EventArgs e)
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
        /// Re-applies the build-time Status test on each change, so only bits outside
        /// c_ulStatusMask keep the storyboard running.
        /// </summary>
        private void StatusItemsControlHandler_MessagesChanged(object sender, System.EventArgs e)
        {
            // The sender is cast to the items control handler, so this must stay subscribed only
            // to ActualValuesView_ItemsControlHandler instances.
            if ((((ActualValuesView_ItemsControlHandler)sender).GetCurrentParameter().ulValue & ~c_ulStatusMask) > 0)
            {
                m_oStatusBlinkingStoryboard.Begin();
            }
            else
            {
                m_oStatusBlinkingStoryboard.Stop();
            }
        }
        /// <summary>
        /// Same begin and stop logic as the Error list, applied to Monitor.
        /// </summary>
        private void MonitorItemsControlHandler_MessagesChanged(object sender, System.EventArgs e)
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
        #endregion
        #region Temperature-CProgressBars
        /// <summary>
        /// On a full parameter change, resets TL1's fixed range and reruns the value handler. That
        /// handler in turn starts its own thread to queue the colour update.
        /// </summary>
        private void TL1ProgressBar_ParamAllChanged(object sender, System.EventArgs e)
        {
            try
            {
                System.Threading.Thread oBackgroundThread = new System.Threading.Thread((System.Threading.ThreadStart)delegate()
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate()
                    {
                        GartarioWCFLibrary.Model.Param oCurrentParam = m_oTemperature1TextBoxHandler.GetCurrentParameter();
                        TL1ProgressBar.Minimum = c_nTempMin;
                        TL1ProgressBar.Maximum = c_nTempMax;
                        // Called from inside a dispatched delegate, so the value and colour update
                        // is queued again and runs after this delegate finishes.
                        TL1ProgressBar_ParamValueChanged(this, new System.EventArgs());
                    }));
                });
                oBackgroundThread.Name = "TL1ProgressBar_101_AllChangedThread";//naming thread  
                oBackgroundThread.Start();
            }
            catch (Exception exc)
            {
                System.Console.WriteLine("WPFClient: ActualValuesViewStaticContent_101 (Type:TL1ProgressBar) Exception: " + exc.Message);
            }
        }
        /// <summary>
        /// Sets the TL1 bar's value and colour band from the number shown in the text box, not from
        /// the parameter, so the bar follows whatever text the box holds when the queued delegate
        /// runs.
        /// </summary>
        private void TL1ProgressBar_ParamValueChanged(object sender, System.EventArgs e)
        {
            try
            {
                System.Threading.Thread oBackgroundThread = new System.Threading.Thread((System.Threading.ThreadStart)delegate()
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate()
                    {
                        double dTemp;
                        // The text must parse as a number in the current culture; anything else,
                        // such as a unit or an empty box, gives 0.
                        if (double.TryParse(((TextBoxWithUnit)TL1TextBoxBorder.Child).ParamTextBox.Text, out dTemp))
                        {
                            // RangeBase coerces the value into -10 to 120 before the band checks
                            // read it back: a text of 130 becomes 120 (red), and -20 becomes -10
                            // (blue).
                            TL1ProgressBar.Value = dTemp;
                        }
                        else
                        {
                            TL1ProgressBar.Value = 0;
                        }
                        // The bands are inclusive at the top: 5 or below is blue, above 5 up to 90
                        // green, above 90 up to 100 yellow, and above 100 red. For example, 95
                        // falls in yellow. Each brush is new, at half opacity.
                        if (TL1ProgressBar.Value <= c_nFirstTempBorder)
                        {
                            SolidColorBrush oColorBrush = new SolidColorBrush(Colors.Blue);
                            oColorBrush.Opacity = 0.5;
                            TL1ProgressBar.Foreground = oColorBrush;
                            ((TextBoxWithUnit)TL1TextBoxBorder.Child).Background = Brushes.Transparent;
                        }
                        else if (TL1ProgressBar.Value > c_nFirstTempBorder && TL1ProgressBar.Value <= c_nSecondTempBorder)
                        {
                            // Green covers values above c_nFirstTempBorder up to and including
                            // c_nSecondTempBorder, such as 5.1 to 90.
                            SolidColorBrush oColorBrush = new SolidColorBrush(Colors.Green);
                            oColorBrush.Opacity = 0.5;
                            TL1ProgressBar.Foreground = oColorBrush;
                            ((TextBoxWithUnit)TL1TextBoxBorder.Child).Background = Brushes.Transparent;
                        }
                        else if (TL1ProgressBar.Value > c_nSecondTempBorder && TL1ProgressBar.Value <= c_nThirdTempBorder)
                        {
                            // Yellow covers values above c_nSecondTempBorder up to and including
                            // c_nThirdTempBorder, such as 90.5 or 100.
                            SolidColorBrush oColorBrush = new SolidColorBrush(Colors.Yellow);
                            oColorBrush.Opacity = 0.5;
                            TL1ProgressBar.Foreground = oColorBrush;
                            ((TextBoxWithUnit)TL1TextBoxBorder.Child).Background = Brushes.Transparent;
                        }
                        else if (TL1ProgressBar.Value > c_nThirdTempBorder)
                        {
                            // Red covers everything above c_nThirdTempBorder; with the range
                            // coercion, that means above 100 up to 120.
                            SolidColorBrush oColorBrush = new SolidColorBrush(Colors.Red);
                            oColorBrush.Opacity = 0.5;
                            TL1ProgressBar.Foreground = oColorBrush;
                            ((TextBoxWithUnit)TL1TextBoxBorder.Child).Background = Brushes.Transparent;
                        }
                    }));
                });
                oBackgroundThread.Name = "TL1ProgressBar_101_ValueChangedThread";//naming thread  
                oBackgroundThread.Start();
            }
            catch (Exception exc)
            {
                System.Console.WriteLine("WPFClient: ActualValuesViewStaticContent_101 (Type:TL1ProgressBar) Exception: " + exc.Message);
            }
        }

        /// <summary>
        /// TL2 counterpart of TL1ProgressBar_ParamAllChanged, using the second handler's fixed
        /// range.
        /// </summary>
        private void TL2ProgressBar_ParamAllChanged(object sender, System.EventArgs e)
        {
            try
            {
                System.Threading.Thread oBackgroundThread = new System.Threading.Thread((System.Threading.ThreadStart)delegate()
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate()
                    {
                        GartarioWCFLibrary.Model.Param oCurrentParam = m_oTemperature2TextBoxHandler.GetCurrentParameter();
                        TL2ProgressBar.Minimum = c_nTempMin;
                        TL2ProgressBar.Maximum = c_nTempMax;
                        TL2ProgressBar_ParamValueChanged(this, new System.EventArgs());
                    }));
                });
                oBackgroundThread.Name = "TL2ProgressBar_101_AllChangedThread";//naming thread  
                oBackgroundThread.Start();
            }
            catch (Exception exc)
            {
                System.Console.WriteLine("WPFClient: ActualValuesViewStaticContent_101 (Type:TL2ProgressBar) Exception: " + exc.Message);
            }
        }
        /// <summary>
        /// Same text-driven value and colour bands as TL1, applied to TL2's bar and text box.
        /// </summary>
        private void TL2ProgressBar_ParamValueChanged(object sender, System.EventArgs e)
        {
            try
            {
                System.Threading.Thread oBackgroundThread = new System.Threading.Thread((System.Threading.ThreadStart)delegate()
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate()
                    {
                        double dTemp;
                        if (double.TryParse(((TextBoxWithUnit)TL2TextBoxBorder.Child).ParamTextBox.Text, out dTemp))
                        {
                            TL2ProgressBar.Value = dTemp;
                        }
                        else
                        {
                            TL2ProgressBar.Value = 0;
                        }
                        if (TL2ProgressBar.Value <= c_nFirstTempBorder)
                        {
                            SolidColorBrush oColorBrush = new SolidColorBrush(Colors.Blue);
                            oColorBrush.Opacity = 0.5;
                            TL2ProgressBar.Foreground = oColorBrush;
                            ((TextBoxWithUnit)TL2TextBoxBorder.Child).Background = Brushes.Transparent;
                        }
                        else if (TL2ProgressBar.Value > c_nFirstTempBorder && TL2ProgressBar.Value <= c_nSecondTempBorder)
                        {
                            SolidColorBrush oColorBrush = new SolidColorBrush(Colors.Green);
                            oColorBrush.Opacity = 0.5;
                            TL2ProgressBar.Foreground = oColorBrush;
                            ((TextBoxWithUnit)TL2TextBoxBorder.Child).Background = Brushes.Transparent;
                        }
                        else if (TL2ProgressBar.Value > c_nSecondTempBorder && TL2ProgressBar.Value <= c_nThirdTempBorder)
                        {
                            SolidColorBrush oColorBrush = new SolidColorBrush(Colors.Yellow);
                            oColorBrush.Opacity = 0.5;
                            TL2ProgressBar.Foreground = oColorBrush;
                            ((TextBoxWithUnit)TL2TextBoxBorder.Child).Background = Brushes.Transparent;
                        }
                        else if (TL2ProgressBar.Value > c_nThirdTempBorder)
                        {
                            SolidColorBrush oColorBrush = new SolidColorBrush(Colors.Red);
                            oColorBrush.Opacity = 0.5;
                            TL2ProgressBar.Foreground = oColorBrush;
                            ((TextBoxWithUnit)TL2TextBoxBorder.Child).Background = Brushes.Transparent;
                        }
                    }));
                });
                oBackgroundThread.Name = "TL2ProgressBar_101_ValueChangedThread";//naming thread  
                oBackgroundThread.Start();
            }
            catch (Exception exc)
            {
                System.Console.WriteLine("WPFClient: ActualValuesViewStaticContent_101 (Type:TL2ProgressBar) Exception: " + exc.Message);
            }
        }

        /// <summary>
        /// TL3 counterpart of the full-change reset.
        /// </summary>
        private void TL3ProgressBar_ParamAllChanged(object sender, System.EventArgs e)
        {
            try
            {
                System.Threading.Thread oBackgroundThread = new System.Threading.Thread((System.Threading.ThreadStart)delegate()
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate()
                    {
                        GartarioWCFLibrary.Model.Param oCurrentParam = m_oTemperature3TextBoxHandler.GetCurrentParameter();
                        TL3ProgressBar.Minimum = c_nTempMin;
                        TL3ProgressBar.Maximum = c_nTempMax;
                        TL3ProgressBar_ParamValueChanged(this, new System.EventArgs());
                    }));
                });
                oBackgroundThread.Name = "TL3ProgressBar_101_AllChangedThread";//naming thread  
                oBackgroundThread.Start();
            }
            catch (Exception exc)
            {
                System.Console.WriteLine("WPFClient: ActualValuesViewStaticContent_101 (Type:TL3ProgressBar) Exception: " + exc.Message);
            }
        }
        /// <summary>
        /// Same text-driven value and colour bands as TL1, applied to TL3's bar and text box.
        /// </summary>
        private void TL3ProgressBar_ParamValueChanged(object sender, System.EventArgs e)
        {
            try
            {
                System.Threading.Thread oBackgroundThread = new System.Threading.Thread((System.Threading.ThreadStart)delegate()
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate()
                    {
                        double dTemp;
                        if (double.TryParse(((TextBoxWithUnit)TL3TextBoxBorder.Child).ParamTextBox.Text, out dTemp))
                        {
                            TL3ProgressBar.Value = dTemp;
                        }
                        else
                        {
                            TL3ProgressBar.Value = 0;
                        }
                        if (TL3ProgressBar.Value <= c_nFirstTempBorder)
                        {
                            SolidColorBrush oColorBrush = new SolidColorBrush(Colors.Blue);
                            oColorBrush.Opacity = 0.5;
                            TL3ProgressBar.Foreground = oColorBrush;
                            ((TextBoxWithUnit)TL3TextBoxBorder.Child).Background = Brushes.Transparent;
                        }
                        else if (TL3ProgressBar.Value > c_nFirstTempBorder && TL3ProgressBar.Value <= c_nSecondTempBorder)
                        {
                            SolidColorBrush oColorBrush = new SolidColorBrush(Colors.Green);
                            oColorBrush.Opacity = 0.5;
                            TL3ProgressBar.Foreground = oColorBrush;
                            ((TextBoxWithUnit)TL3TextBoxBorder.Child).Background = Brushes.Transparent;
                        }
                        else if (TL3ProgressBar.Value > c_nSecondTempBorder && TL3ProgressBar.Value <= c_nThirdTempBorder)
                        {
                            SolidColorBrush oColorBrush = new SolidColorBrush(Colors.Yellow);
                            oColorBrush.Opacity = 0.5;
                            TL3ProgressBar.Foreground = oColorBrush;
                            ((TextBoxWithUnit)TL3TextBoxBorder.Child).Background = Brushes.Transparent;
                        }
                        else if (TL3ProgressBar.Value > c_nThirdTempBorder)
                        {
                            SolidColorBrush oColorBrush = new SolidColorBrush(Colors.Red);
                            oColorBrush.Opacity = 0.5;
                            TL3ProgressBar.Foreground = oColorBrush;
                            ((TextBoxWithUnit)TL3TextBoxBorder.Child).Background = Brushes.Transparent;
                        }
                    }));
                });
                oBackgroundThread.Name = "TL3ProgressBar_101_ValueChangedThread";//naming thread  
                oBackgroundThread.Start();
            }
            catch (Exception exc)
            {
                System.Console.WriteLine("WPFClient: ActualValuesViewStaticContent_101 (Type:TL3ProgressBar) Exception: " + exc.Message);
            }
        }
        #endregion
        #region Data Access Helper
        /// <summary>
        /// Looks up a whole parameter assembly through App.MyModelAccess for this sub-device's
        /// location and the given link.
        /// </summary>
        private GartarioWCFLibrary.Model.ParamAssembly GetCurrentParamAssembly(GartarioWCFLibrary.Model.Link oSubDeviceLink)
        {
            return App.MyModelAccess.GetParamAssembly(m_oSubDevice.strLocation, oSubDeviceLink);
        }
        /// <summary>
        /// Every slot in BuildActualValuesStatic goes through here, scoped to the sub-device's
        /// strLocation. Callers treat null as an absent parameter and disable the slot.
        /// </summary>
        private GartarioWCFLibrary.Model.Param GetCurrentParam(GartarioWCFLibrary.Model.Link oSubDeviceLink)
        {
            return App.MyModelAccess.GetParam(m_oSubDevice.strLocation, oSubDeviceLink);
        }

        /// <summary>
        /// Gives the slider blocks a parseable start string when the parameter has a value.
        /// </summary>
        private string GetStartValue(GartarioWCFLibrary.Model.Param oParam)
        {
            if (oParam.GetValue() != null)
            {
                return oParam.ValueToStringConverter(true);
            }
            // An empty string makes the callers' double.TryParse fail, so the slider falls back to
            // 0 when the parameter has no value.
            return "";
        }
        #endregion
        #region Helper
        /// <summary>
        /// Static because it uses no instance state. Each call returns a new Label whose content is
        /// the translator binding for the given key, ready to serve as a ToolTip.
        /// </summary>
        static private System.Windows.Controls.Label CreateLabelWithBinding(string strStringToTranslate)
        {
            System.Windows.Controls.Label oNewLabelWithBinding = new System.Windows.Controls.Label();
            oNewLabelWithBinding.SetBinding(System.Windows.Controls.ContentControl.ContentProperty, LanguageHelper.GetTranslatorBinding(strStringToTranslate));
            return oNewLabelWithBinding;
        }
        #endregion
        #region EventHandling
        /// <summary>
        /// Lets other objects join this control's cleanup. They are called at the start of the
        /// handler for the parent's CleanUp, before this control unhooks its own listeners. A null
        /// handler is ignored.
        /// </summary>
        public void CleanUpAdd(EventHandler oEventHandler)
        {
            if (oEventHandler != null)
                m_eCleanUp += oEventHandler;
        }
        /// <summary>
        /// Removes a handler added through CleanUpAdd; null is ignored, and removing one that was
        /// never added does nothing.
        /// </summary>
        public void CleanUpSub(EventHandler oEventHandler)
        {
            if (oEventHandler != null)
                m_eCleanUp -= oEventHandler;
        }
        #endregion
        #region Private Attributes
        /// <summary>
        /// Raised only from ActualValuesViewStaticContent_101_CleanUp, with this control as sender.
        /// </summary>
        private event System.EventHandler m_eCleanUp;
        /// <summary>
        /// Masks the low four bits out of the Status value, so only higher bits make the Status
        /// storyboard blink.
        /// </summary>
        private const ulong c_ulStatusMask = 0xF; //binary 1111

        /// <summary>
        /// Set by the constructor cast; its strLocation and oLink feed every lookup and every text
        /// box handler.
        /// </summary>
        private GartarioWCFLibrary.Model.SubDevice m_oSubDevice;
        /// <summary>
        /// The parent whose CleanUp event starts teardown; kept so the handler can detach itself
        /// from it afterwards.
        /// </summary>
        private ActualValuesViewContent m_oCurrentParent;

        /// <summary>
        /// Non-null only when the Master parameter was found. The slider events and CleanUp use it
        /// to reach the parameter.
        /// </summary>
        private ActualValuesView_TextBoxHandler m_oMasterTextBoxHandler;
        private ActualValuesView_TextBoxHandler m_oMopoTextBoxHandler;
        /// <summary>
        /// Each items control handler field is set only if its message parameter exists; CleanUp
        /// uses the null check to skip absent ones.
        /// </summary>
        private ActualValuesView_ItemsControlHandler m_oErrorItemsControlHandler;
        private ActualValuesView_ItemsControlHandler m_oStatusItemsControlHandler;
        private ActualValuesView_ItemsControlHandler m_oMonitorItemsControlHandler;
        /// <summary>
        /// Set only for TL slots that were shown; used to reach each parameter at cleanup and in
        /// the ParamAllChanged handlers.
        /// </summary>
        private ActualValuesView_TextBoxHandler m_oTemperature1TextBoxHandler;
        private ActualValuesView_TextBoxHandler m_oTemperature2TextBoxHandler;
        private ActualValuesView_TextBoxHandler m_oTemperature3TextBoxHandler;

        /// <summary>
        /// Fixed range of every TL bar, independent of the parameters' own limits.
        /// </summary>
        private const int c_nTempMin = -10;
        private const int c_nTempMax = 120;
        /// <summary>
        /// Upper bounds, inclusive, of the blue, green and yellow bands; values above the last one
        /// are red.
        /// </summary>
        private const int c_nFirstTempBorder = 5;
        private const int c_nSecondTempBorder = 90;
        private const int c_nThirdTempBorder = 100;

        /// <summary>
        /// True only between a slider's PreviewMouseDown and PreviewMouseUp. It gates writing
        /// slider values to the parameter and blocks the parameter's updates to the slider.
        /// </summary>
        private bool m_bMasterSliderEditMode;
        private bool m_bMopoSliderEditMode;

        /// <summary>
        /// Found by key after InitializeComponent; each may be null if its resource is missing, and
        /// they are started and stopped by the message handlers.
        /// </summary>
        private Storyboard m_oErrorBlinkingStoryboard;
        private Storyboard m_oStatusBlinkingStoryboard;
        private Storyboard m_oMonitorBlinkingStoryboard;
        #endregion
    }
}
