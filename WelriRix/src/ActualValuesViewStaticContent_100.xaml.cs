/*
 * Builds and keeps live a fixed panel of measured values, setpoints, message lists and
 * temperatures for one sub-device taken from a tree item. The constructor loads the XAML layout
 * and three blinking storyboards, then BuildActualValuesStatic looks up each row's parameter in
 * the model by a Link and either wires a text box handler into the row or disables and hides it.
 * Two setpoints also drive a slider and progress bar, and three temperatures drive coloured
 * progress bars, all refreshed from parameter events through the dispatcher. While a slider is
 * dragged, parameter-driven updates to it are paused and slider moves are written back as text.
 * When the parent raises CleanUp, the control forwards it to its own subscribers and detaches the
 * handlers it attached.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GartarioWCFLibrary.Model;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using GartarioWCFLibrary;
using WelriRix.Language;

namespace WelriRix
{
	public partial class ActualValuesViewStaticContent_100 : ContentControl, ActualValuesView_Interface
	{
		/// <summary>
		/// Mask for the lowest four bits of the status value. The status blink test ANDs the value
		/// with ~c_ulStatusMask, so only bits above these four count: 0x05 gives 0 and no blink,
		/// while 0x15 gives 0x10 and starts the blink.
		/// </summary>
		private const UInt64 c_ulStatusMask = 0xFUL;
		/// <summary>
		/// Storyboards looked up by resource key in the constructor; each is null if no Storyboard
		/// is found under its key. The message handlers below start and stop them, and each
		/// storyboard belongs to one message list.
		/// </summary>
		private Storyboard m_oErrorBlinkingStoryboard;
		private Storyboard m_oStatusBlinkingStoryboard;
		private Storyboard m_oMonitorBlinkingStoryboard;
		
		/// <summary>
		/// Sub-device whose location and Link address every parameter lookup in this view; it is
		/// taken once from the tree item's content and never replaced.
		/// </summary>
		private SubDevice m_oSubDevice;
		/// <summary>
		/// Parent whose CleanUp event triggers the teardown in
		/// ActualValuesViewStaticContent_100_CleanUp; the constructor subscribes to it after the
		/// rows are built.
		/// </summary>
		private ActualValuesViewContent m_oCurrentParent;
		
		/// <summary>
		/// Kept as a field, unlike most row handlers, because the slider handlers need its
		/// parameter and text box later and cleanup must detach from that parameter; it stays null
		/// when the Master parameter is not found.
		/// </summary>
		private ActualValuesView_TextBoxHandler m_oMasterTextBoxHandler;
		
		/// <summary>
		/// Same role as the Master handler for the Mopo slider row; null when the Mopo parameter is
		/// not found, which also leaves the Mopo slider hooks unattached.
		/// </summary>
		private ActualValuesView_TextBoxHandler m_oMopoTextBoxHandler;
		
		/// <summary>
		/// Handlers for the error, status and monitor lists; their m_eMessagesChanged events start
		/// or stop the matching storyboard, and cleanup detaches only those that were created.
		/// </summary>
		private ActualValuesView_ItemsControlHandler m_oErrorItemsControlHandler;
		
		private ActualValuesView_ItemsControlHandler m_oStatusItemsControlHandler;
		
		private ActualValuesView_ItemsControlHandler m_oMonitorItemsControlHandler;
		
		/// <summary>
		/// Temperature handlers are kept so cleanup can remove the progress bar handlers from their
		/// parameters; each stays null when its row is hidden.
		/// </summary>
		private ActualValuesView_TextBoxHandler m_oTemperature1TextBoxHandler;
		private ActualValuesView_TextBoxHandler m_oTemperature2TextBoxHandler;
		
		private ActualValuesView_TextBoxHandler m_oTemperature3TextBoxHandler;
		
		/// <summary>
		/// Fixed range of every temperature progress bar. The bar's value is coerced into -10 to
		/// 120, so a reading outside it is drawn at the nearest end before a colour is chosen.
		/// </summary>
		private const int c_nTempMin = -10;
		private const int c_nTempMax = 120;
		/// <summary>
		/// Colour bands for the temperature bars, each upper end inclusive: up to 5 is blue, above
		/// 5 up to 90 green, above 90 up to 100 yellow, above 100 red. For example 95 is yellow and
		/// 5 is still blue.
		/// </summary>
		private const int c_nFirstTempBorder = 5;
		private const int c_nSecondTempBorder = 90;
		private const int c_nThirdTempBorder = 100;
		
		/// <summary>
		/// True only between PreviewMouseDown and PreviewMouseUp on the Master slider; while set,
		/// slider moves are written to the parameter and parameter value changes do not move the
		/// slider.
		/// </summary>
		private bool m_bMasterSliderEditMode = false;
		
		/// <summary>
		/// Edit flag for the Mopo slider, with the same meaning and lifetime as the Master flag.
		/// </summary>
		private bool m_bMopoSliderEditMode = false;
		
		/// <summary>
		/// Raised first in cleanup, so parts registered through CleanUpAdd can detach before this
		/// control removes its own handlers.
		/// </summary>
		private event EventHandler m_eCleanUp;
		
		/// <summary>
		/// Resolves the sub-device and parent, loads the layout, loads the storyboards and builds
		/// the rows, in that order. BuildActualValuesStatic writes to named XAML elements, so it
		/// needs InitializeComponent first, and it may start storyboards, so they must be loaded
		/// before it runs.
		/// </summary>
		public ActualValuesViewStaticContent_100(ImageTreeViewItem oPortExplorerItem, ActualValuesViewContent oParent)
		{
			// If the tree item's content is not a SubDevice the cast throws, the error is only
			// printed, and both m_oSubDevice and m_oCurrentParent stay null because the parent is
			// assigned after the cast in the same try.
			try
			{
				//-----------------------
				//---get sub-device
				//-----------------------
				m_oSubDevice = (SubDevice)oPortExplorerItem.Content;
				//-----------------------
				//---set ParentControl
				//-----------------------
				m_oCurrentParent = oParent;
			}
			catch (Exception ex)
			{
				Console.WriteLine("WPFClient: ActualValuesViewStaticContent_100 Exception" + ex);
			}
			
			// Creates the named elements from the XAML; every row field used by
			// BuildActualValuesStatic exists only after this call.
			this.InitializeComponent();
			
			// TryFindResource returns null instead of throwing when the key is absent, and the as
			// cast also yields null for a resource that is not a Storyboard.
			m_oErrorBlinkingStoryboard = TryFindResource("BlinkingError") as Storyboard;
			m_oStatusBlinkingStoryboard = TryFindResource("BlinkingStatus") as Storyboard;
			m_oMonitorBlinkingStoryboard = TryFindResource("BlinkingMonitor") as Storyboard;
			
			//***********************************************************************************************************************
			//---build dynamic content
			BuildActualValuesStatic();
			//***********************************************************************************************************************	
			
			m_oCurrentParent.CleanUp += new EventHandler(ActualValuesViewStaticContent_100_CleanUp);
		}

		/// <summary>
		/// Teardown run when the parent raises CleanUp. It first raises m_eCleanUp for this
		/// control's subscribers, then removes every handler BuildActualValuesStatic attached,
		/// testing each handler field for null because rows without a parameter never created one.
		/// Detaching matters because an event keeps a reference to each attached subscriber, so
		/// parameters would otherwise keep this control reachable and keep calling it. Last it
		/// unsubscribes from the parent, so a later CleanUp from the same parent does not run it
		/// again.
		/// </summary>
		void ActualValuesViewStaticContent_100_CleanUp(object sender, EventArgs e)
		{
			// Raised with this control as sender before anything is detached, so subscribers still
			// see a fully wired control.
			if (m_eCleanUp != null)  m_eCleanUp(this, new EventArgs());
			
			if (m_oMasterTextBoxHandler != null)
			{
				// Removal only affects the Param the handlers were added to; removing a handler
				// that is not attached, as can happen if a drag is in progress, is a no-op.
				m_oMasterTextBoxHandler.GetCurrentParameter().ParamValueChanged -= MasterSlider_ParamValueChanged;
				m_oMasterTextBoxHandler.GetCurrentParameter().ParamAllChanged -= MasterSlider_ParamAllChanged;
				// Also removes the mouse hooks that switch the slider into and out of edit mode.
				MasterSlider.PreviewMouseDown -= MasterSlider_PreviewMouseDown;
				MasterSlider.PreviewMouseUp -= MasterSlider_PreviewMouseUp;
			}
		
			if (m_oMopoTextBoxHandler != null)
			{
				// Mopo teardown mirrors the Master block: both parameter handlers and both mouse
				// hooks.
				m_oMopoTextBoxHandler.GetCurrentParameter().ParamValueChanged -= MopoSlider_ParamValueChanged;
				m_oMopoTextBoxHandler.GetCurrentParameter().ParamAllChanged -= MopoSlider_ParamAllChanged;
				MopoSlider.PreviewMouseDown -= MopoSlider_PreviewMouseDown;
				MopoSlider.PreviewMouseUp -= MopoSlider_PreviewMouseUp;
			}
		
			if (m_oErrorItemsControlHandler != null)
			{
				// Once removed, changes in the error list no longer start or stop the error blink.
				m_oErrorItemsControlHandler.m_eMessagesChanged -= this.ErrorItemsControlHandler_MessagesChanged;
			}
		
			if (m_oStatusItemsControlHandler != null)
			{
				m_oStatusItemsControlHandler.m_eMessagesChanged -= this.StatusItemsControlHandler_MessagesChanged;
			}
	
			if (m_oMonitorItemsControlHandler != null)
			{
				m_oMonitorItemsControlHandler.m_eMessagesChanged -= this.MonitorItemsControlHandler_MessagesChanged;
			}	
		
			// Temperature rows detach both the value handler and the full-change handler that
			// redraw their progress bar.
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
			
			// Self-removal comes last so nothing from this teardown is left on the parent.
			m_oCurrentParent.CleanUp -= ActualValuesViewStaticContent_100_CleanUp;
		}
		
		/// <summary>
		/// Fills every predefined row. Each row builds a new Link from the sub-device's link, sets
		/// its assembly ID, instance and parameter ID, and asks the model for that Param. On
		/// success the label gets a content binding, a translated tooltip is set and the text box
		/// from a new ActualValuesView_TextBoxHandler goes into the row's Border. On failure the
		/// label and border are disabled and the row's panel is set to Hidden, which in WPF keeps
		/// its layout space so the other rows do not shift.
		/// </summary>
		public void BuildActualValuesStatic()
		{
			Link oLink;
			Param oCurrentParam;
			// bUL1Hidden decides whether the DC rows appear: ULdc and ILdc are shown only when
			// it is true. Only UL1 assigns it. Inside the visible UL1 branch bInternal is false,
			// so it becomes false there, and it is true when UL1 is missing or internal. The DC
			// rows therefore show only when the UL1 row is hidden.
			bool bUL1Hidden = false; //---if one predefined type has not been found already
			// One DiagramMultiBindings object supplies the label bindings for the measured-value
			// rows; the control, setpoint and message rows bind their labels through the
			// translator with the parameter's resource name instead.
			DiagramMultiBindings oDiagramMultiBindings = new DiagramMultiBindings();
			
			//##################################################################
			//---Voltage Load
			//##################################################################
			//-----------------------
			//---predefined: UL1
			//-----------------------
			oLink = new Link(m_oSubDevice.oLink);
			// Assembly 130 with instance 0, 1 or 2 feeds the three phase rows of each measured
			// quantity; parameter IDs 0, 1, 2, 5, 6, 9, 11 and 12 on this assembly feed the rows
			// of this method.
			oLink.uc3GroupParamAssemblyID = 130;
			oLink.uc4ParamAssemblyInstance = 0;
			oLink.uc5ParamID = 1;
			oCurrentParam = GetCurrentParam(oLink);
			// Rows in this group are shown only when the parameter exists and its property is not
			// marked internal.
			if ((oCurrentParam != null) && (oCurrentParam.oProperty.bInternal == false))
			{
				UL1Label.SetBinding(Label.ContentProperty, oDiagramMultiBindings.getBindingByLink(oLink, oCurrentParam));
				UL1Label.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
				// Display-only rows pass false as the third handler argument; only the Master and
				// Mopo setpoints pass true.
				ActualValuesView_TextBoxHandler tmpActualValuesView_TextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
				UL1TextBoxBorder.Child = tmpActualValuesView_TextBoxHandler.GetCurrentTextBoxWithUnit();
				bUL1Hidden = oCurrentParam.oProperty.bInternal;
			}
			else
			{
				UL1Label.IsEnabled = false;
				UL1TextBoxBorder.IsEnabled = false;
				// Hidden rather than Collapsed, so the empty row still takes its place in the
				// layout.
				UL1StackPanel.Visibility = Visibility.Hidden;
				bUL1Hidden = true;
			}
			
			//-----------------------
			//---predefined: UL2
			//-----------------------
			oLink = new Link(m_oSubDevice.oLink);
			oLink.uc3GroupParamAssemblyID = 130;
			// Instance 1 of the same parameter ID gives the second row; instance 2 below gives the
			// third.
			oLink.uc4ParamAssemblyInstance = 1;
			oLink.uc5ParamID = 1;
			oCurrentParam = GetCurrentParam(oLink);
			if ((oCurrentParam != null) && (oCurrentParam.oProperty.bInternal == false))
			{
				UL2Label.SetBinding(Label.ContentProperty, oDiagramMultiBindings.getBindingByLink(oLink, oCurrentParam));
				UL2Label.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
				ActualValuesView_TextBoxHandler tmpActualValuesView_TextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
				UL2TextBoxBorder.Child = tmpActualValuesView_TextBoxHandler.GetCurrentTextBoxWithUnit();
			}
			else
			{
				UL2Label.IsEnabled = false;
				UL2TextBoxBorder.IsEnabled = false;
				UL2StackPanel.Visibility = Visibility.Hidden;
			}
			
			//-----------------------
			//---predefined: UL3
			//-----------------------
			oLink = new Link(m_oSubDevice.oLink);
			oLink.uc3GroupParamAssemblyID = 130;
			oLink.uc4ParamAssemblyInstance = 2;
			oLink.uc5ParamID = 1;
			oCurrentParam = GetCurrentParam(oLink);
			if ((oCurrentParam != null) && (oCurrentParam.oProperty.bInternal == false))
			{
				UL3Label.SetBinding(Label.ContentProperty, oDiagramMultiBindings.getBindingByLink(oLink, oCurrentParam));
				UL3Label.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
				ActualValuesView_TextBoxHandler tmpActualValuesView_TextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
				UL3TextBoxBorder.Child = tmpActualValuesView_TextBoxHandler.GetCurrentTextBoxWithUnit();
			}
			else
			{
				UL3Label.IsEnabled = false;
				UL3TextBoxBorder.IsEnabled = false;
				UL3StackPanel.Visibility = Visibility.Hidden;
			}
			
			//-----------------------
			//---predefined: ULdc
			//-----------------------
			oLink = new Link(m_oSubDevice.oLink);
			oLink.uc3GroupParamAssemblyID = 130;
			oLink.uc4ParamAssemblyInstance = 0;
			// Same instance as UL1 but parameter 2, which gates on the UL1 result computed above.
			oLink.uc5ParamID = 2;
			oCurrentParam = GetCurrentParam(oLink);
			// Besides the usual null and internal checks, this row is shown only when the UL1 row
			// was hidden (bUL1Hidden true).
			if ((oCurrentParam != null) && (oCurrentParam.oProperty.bInternal == false) && (bUL1Hidden == true))
			{
				ULdcLabel.SetBinding(Label.ContentProperty, oDiagramMultiBindings.getBindingByLink(oLink, oCurrentParam));
				ULdcLabel.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
				ActualValuesView_TextBoxHandler tmpActualValuesView_TextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
				ULdcTextBoxBorder.Child = tmpActualValuesView_TextBoxHandler.GetCurrentTextBoxWithUnit();
			}
			else
			{
				ULdcLabel.IsEnabled = false;
				ULdcTextBoxBorder.IsEnabled = false;
				ULdcStackPanel.Visibility = Visibility.Hidden;
			}
			
			
			//##################################################################
			//---Voltage Main
			//##################################################################
			//-----------------------
			//---predefined: UML1
			//-----------------------
			oLink = new Link(m_oSubDevice.oLink);
			oLink.uc3GroupParamAssemblyID = 130;
			oLink.uc4ParamAssemblyInstance = 0;
			// Parameter 0 on instances 0 to 2 feeds UML1 to UML3.
			oLink.uc5ParamID = 0;
			oCurrentParam = GetCurrentParam(oLink);
			// The UML rows test only for a missing parameter, so a parameter marked internal is
			// still shown here.
			if (oCurrentParam != null)
			{
				UML1Label.SetBinding(Label.ContentProperty, oDiagramMultiBindings.getBindingByLink(oLink, oCurrentParam));
				UML1Label.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
				ActualValuesView_TextBoxHandler tmpActualValuesView_TextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
				UML1TextBoxBorder.Child = tmpActualValuesView_TextBoxHandler.GetCurrentTextBoxWithUnit();
			}
			else
			{
				UML1Label.IsEnabled = false;
				UML1TextBoxBorder.IsEnabled = false;
				UML1StackPanel.Visibility = Visibility.Hidden;
			}
			
			//-----------------------
			//---predefined: UML2
			//-----------------------
			oLink = new Link(m_oSubDevice.oLink);
			oLink.uc3GroupParamAssemblyID = 130;
			oLink.uc4ParamAssemblyInstance = 1;
			oLink.uc5ParamID = 0;
			oCurrentParam = GetCurrentParam(oLink);
			if (oCurrentParam != null)
			{
				UML2Label.SetBinding(Label.ContentProperty, oDiagramMultiBindings.getBindingByLink(oLink, oCurrentParam));
				UML2Label.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
				ActualValuesView_TextBoxHandler tmpActualValuesView_TextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
				UML2TextBoxBorder.Child = tmpActualValuesView_TextBoxHandler.GetCurrentTextBoxWithUnit();
			}
			else
			{
				UML2Label.IsEnabled = false;
				UML2TextBoxBorder.IsEnabled = false;
				UML2StackPanel.Visibility = Visibility.Hidden;
			}
			
			//-----------------------
			//---predefined: UML3
			//-----------------------
			oLink = new Link(m_oSubDevice.oLink);
			oLink.uc3GroupParamAssemblyID = 130;
			oLink.uc4ParamAssemblyInstance = 2;
			oLink.uc5ParamID = 0;
			oCurrentParam = GetCurrentParam(oLink);
			if (oCurrentParam != null)
			{
				UML3Label.SetBinding(Label.ContentProperty, oDiagramMultiBindings.getBindingByLink(oLink, oCurrentParam));
				UML3Label.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
				ActualValuesView_TextBoxHandler tmpActualValuesView_TextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
				UML3TextBoxBorder.Child = tmpActualValuesView_TextBoxHandler.GetCurrentTextBoxWithUnit();
			}
			else
			{
				UML3Label.IsEnabled = false;
				UML3TextBoxBorder.IsEnabled = false;
				UML3StackPanel.Visibility = Visibility.Hidden;
			}
			
			//##################################################################
			//---Current
			//##################################################################
			//-----------------------
			//---predefined: IL1
			//-----------------------
			oLink = new Link(m_oSubDevice.oLink);
			oLink.uc3GroupParamAssemblyID = 130;
			oLink.uc4ParamAssemblyInstance = 0;
			// Parameter 5 on instances 0 to 2 feeds IL1 to IL3; ILdc below uses parameter 6 on
			// instance 0.
			oLink.uc5ParamID = 5;	
			oCurrentParam = GetCurrentParam(oLink);
			if ((oCurrentParam != null) && (oCurrentParam.oProperty.bInternal == false))
			{
				IL1Label.SetBinding(Label.ContentProperty, oDiagramMultiBindings.getBindingByLink(oLink, oCurrentParam));
				IL1Label.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
				ActualValuesView_TextBoxHandler tmpActualValuesView_TextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
				IL1TextBoxBorder.Child = tmpActualValuesView_TextBoxHandler.GetCurrentTextBoxWithUnit();
			}
			else
			{
				IL1Label.IsEnabled = false;
				IL1TextBoxBorder.IsEnabled = false;
				IL1StackPanel.Visibility = Visibility.Hidden;
			}
			
			//-----------------------
			//---predefined: IL2
			//-----------------------
			oLink = new Link(m_oSubDevice.oLink);
			oLink.uc3GroupParamAssemblyID = 130;
			oLink.uc4ParamAssemblyInstance = 1;
			oLink.uc5ParamID = 5;			
			oCurrentParam = GetCurrentParam(oLink);
			if ((oCurrentParam != null) && (oCurrentParam.oProperty.bInternal == false))
			{
				IL2Label.SetBinding(Label.ContentProperty, oDiagramMultiBindings.getBindingByLink(oLink, oCurrentParam));
				IL2Label.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
				ActualValuesView_TextBoxHandler tmpActualValuesView_TextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
				IL2TextBoxBorder.Child = tmpActualValuesView_TextBoxHandler.GetCurrentTextBoxWithUnit();
			}
			else
			{
				IL2Label.IsEnabled = false;
				IL2TextBoxBorder.IsEnabled = false;
				IL2StackPanel.Visibility = Visibility.Hidden;
			}
			
			//-----------------------
			//---predefined: IL3
			//-----------------------
			oLink = new Link(m_oSubDevice.oLink);
			oLink.uc3GroupParamAssemblyID = 130;
			oLink.uc4ParamAssemblyInstance = 2;
			oLink.uc5ParamID = 5;	
			oCurrentParam = GetCurrentParam(oLink);
			if ((oCurrentParam != null) && (oCurrentParam.oProperty.bInternal == false))
			{
				IL3Label.SetBinding(Label.ContentProperty, oDiagramMultiBindings.getBindingByLink(oLink, oCurrentParam));
				IL3Label.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
				ActualValuesView_TextBoxHandler tmpActualValuesView_TextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
				IL3TextBoxBorder.Child = tmpActualValuesView_TextBoxHandler.GetCurrentTextBoxWithUnit();
			}
			else
			{
				IL3Label.IsEnabled = false;
				IL3TextBoxBorder.IsEnabled = false;
				IL3StackPanel.Visibility = Visibility.Hidden;
			}
			
			//-----------------------
			//---predefined: ILdc
			//-----------------------
			oLink = new Link(m_oSubDevice.oLink);
			oLink.uc3GroupParamAssemblyID = 130;
			oLink.uc4ParamAssemblyInstance = 0;
			oLink.uc5ParamID = 6;
			oCurrentParam = GetCurrentParam(oLink);
			// Same DC gating as ULdc: while UL1 is visible, ILdc stays hidden even when its
			// parameter exists.
			if ((oCurrentParam != null) && (oCurrentParam.oProperty.bInternal == false) && (bUL1Hidden == true))
			{
				ILdcLabel.SetBinding(Label.ContentProperty, oDiagramMultiBindings.getBindingByLink(oLink, oCurrentParam));
				ILdcLabel.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
				ActualValuesView_TextBoxHandler tmpActualValuesView_TextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
				ILdcTextBoxBorder.Child = tmpActualValuesView_TextBoxHandler.GetCurrentTextBoxWithUnit();
			}
			else
			{
				ILdcLabel.IsEnabled = false;
				ILdcTextBoxBorder.IsEnabled = false;
				ILdcStackPanel.Visibility = Visibility.Hidden;
			}
			
			//##################################################################
			//---Resistance
			//##################################################################
			//-----------------------
			//---predefined: RL1
			//-----------------------
			oLink = new Link(m_oSubDevice.oLink);
			oLink.uc3GroupParamAssemblyID = 130;
			oLink.uc4ParamAssemblyInstance = 0;
			oLink.uc5ParamID = 11;
			oCurrentParam = GetCurrentParam(oLink);
			// RL1, PL1 and PT test only for null, while RL2, RL3, PL2 and PL3 also require a
			// non-internal parameter.
			if (oCurrentParam != null)
			{
				RL1Label.SetBinding(Label.ContentProperty, oDiagramMultiBindings.getBindingByLink(oLink, oCurrentParam));
				RL1Label.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
				ActualValuesView_TextBoxHandler tmpActualValuesView_TextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
				RL1TextBoxBorder.Child = tmpActualValuesView_TextBoxHandler.GetCurrentTextBoxWithUnit();
			}
			else
			{
				RL1Label.IsEnabled = false;
				RL1TextBoxBorder.IsEnabled = false;
				RL1StackPanel.Visibility = Visibility.Hidden;
			}
			
			//-----------------------
			//---predefined: RL2
			//-----------------------
			oLink = new Link(m_oSubDevice.oLink);
			oLink.uc3GroupParamAssemblyID = 130;
			oLink.uc4ParamAssemblyInstance = 1;
			oLink.uc5ParamID = 11;
			oCurrentParam = GetCurrentParam(oLink);
			if ((oCurrentParam != null) && (oCurrentParam.oProperty.bInternal == false))
			{
				RL2Label.SetBinding(Label.ContentProperty, oDiagramMultiBindings.getBindingByLink(oLink, oCurrentParam));
				RL2Label.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
				ActualValuesView_TextBoxHandler tmpActualValuesView_TextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
				RL2TextBoxBorder.Child = tmpActualValuesView_TextBoxHandler.GetCurrentTextBoxWithUnit();
			}
			else
			{
				RL2Label.IsEnabled = false;
				RL2TextBoxBorder.IsEnabled = false;
				RL2StackPanel.Visibility = Visibility.Hidden;
			}
			
			//-----------------------
			//---predefined: RL3
			//-----------------------
			oLink = new Link(m_oSubDevice.oLink);
			oLink.uc3GroupParamAssemblyID = 130;
			oLink.uc4ParamAssemblyInstance = 2;
			oLink.uc5ParamID = 11;
			oCurrentParam = GetCurrentParam(oLink);
			if ((oCurrentParam != null) && (oCurrentParam.oProperty.bInternal == false))
			{
				RL3Label.SetBinding(Label.ContentProperty, oDiagramMultiBindings.getBindingByLink(oLink, oCurrentParam));
				RL3Label.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
				ActualValuesView_TextBoxHandler tmpActualValuesView_TextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
				RL3TextBoxBorder.Child = tmpActualValuesView_TextBoxHandler.GetCurrentTextBoxWithUnit();
			}
			else
			{
				RL3Label.IsEnabled = false;
				RL3TextBoxBorder.IsEnabled = false;
				RL3StackPanel.Visibility = Visibility.Hidden;
			}
			
			//##################################################################
			//---Power
			//##################################################################
			//-----------------------
			//---predefined: PL1
			//-----------------------
			oLink = new Link(m_oSubDevice.oLink);
			oLink.uc3GroupParamAssemblyID = 130;
			oLink.uc4ParamAssemblyInstance = 0;
			oLink.uc5ParamID = 9;
			oCurrentParam = GetCurrentParam(oLink);
			if (oCurrentParam != null)
			{
				PL1Label.SetBinding(Label.ContentProperty, oDiagramMultiBindings.getBindingByLink(oLink, oCurrentParam));
				PL1Label.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
				ActualValuesView_TextBoxHandler tmpActualValuesView_TextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
				PL1TextBoxBorder.Child = tmpActualValuesView_TextBoxHandler.GetCurrentTextBoxWithUnit();
			}
			else
			{
				PL1Label.IsEnabled = false;
				PL1TextBoxBorder.IsEnabled = false;
				PL1StackPanel.Visibility = Visibility.Hidden;
			}
			
			//-----------------------
			//---predefined: PL2
			//-----------------------
			oLink = new Link(m_oSubDevice.oLink);
			oLink.uc3GroupParamAssemblyID = 130;
			oLink.uc4ParamAssemblyInstance = 1;
			oLink.uc5ParamID = 9;
			oCurrentParam = GetCurrentParam(oLink);
			if ((oCurrentParam != null) && (oCurrentParam.oProperty.bInternal == false))
			{
				PL2Label.SetBinding(Label.ContentProperty, oDiagramMultiBindings.getBindingByLink(oLink, oCurrentParam));
				PL2Label.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
				ActualValuesView_TextBoxHandler tmpActualValuesView_TextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
				PL2TextBoxBorder.Child = tmpActualValuesView_TextBoxHandler.GetCurrentTextBoxWithUnit();
			}
			else
			{
				PL2Label.IsEnabled = false;
				PL2TextBoxBorder.IsEnabled = false;
				PL2StackPanel.Visibility = Visibility.Hidden;
			}
			
			//-----------------------
			//---predefined: PL3
			//-----------------------
			oLink = new Link(m_oSubDevice.oLink);
			oLink.uc3GroupParamAssemblyID = 130;
			oLink.uc4ParamAssemblyInstance = 2;
			oLink.uc5ParamID = 9;
			oCurrentParam = GetCurrentParam(oLink);
			if ((oCurrentParam != null) && (oCurrentParam.oProperty.bInternal == false))
			{
				PL3Label.SetBinding(Label.ContentProperty, oDiagramMultiBindings.getBindingByLink(oLink, oCurrentParam));
				PL3Label.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
				ActualValuesView_TextBoxHandler tmpActualValuesView_TextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
				PL3TextBoxBorder.Child = tmpActualValuesView_TextBoxHandler.GetCurrentTextBoxWithUnit();
			}
			else
			{
				PL3Label.IsEnabled = false;
				PL3TextBoxBorder.IsEnabled = false;
				PL3StackPanel.Visibility = Visibility.Hidden;
			}
			
			//---------------------
			//---predefined: PT
			//---------------------
			oLink = new Link(m_oSubDevice.oLink);
			// PT is read from assembly 128, the assembly that also holds the control values and
			// the three message lists.
			oLink.uc3GroupParamAssemblyID = 128;
			oLink.uc4ParamAssemblyInstance = 0;
			oLink.uc5ParamID = 0;
			oCurrentParam = GetCurrentParam(oLink);
			if (oCurrentParam != null)
			{
				PTotalLabel.SetBinding(Label.ContentProperty, oDiagramMultiBindings.getBindingByLink(oLink, oCurrentParam));
				PTotalLabel.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
				ActualValuesView_TextBoxHandler tmpActualValuesView_TextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
				PTotalTextBoxBorder.Child = tmpActualValuesView_TextBoxHandler.GetCurrentTextBoxWithUnit();
			}
			else
			{
				PTotalLabel.IsEnabled = false;
				PTotalTextBoxBorder.IsEnabled = false;
				PTotalStackPanel.Visibility = Visibility.Hidden;
			}
			
			//################################################################
			//---Control
			//################################################################
			//-----------------------
			//---predefined: Out
			//-----------------------
			oLink = new Link(m_oSubDevice.oLink);
			oLink.uc3GroupParamAssemblyID = 128;
			oLink.uc4ParamAssemblyInstance = 0;
			oLink.uc5ParamID = 3;	
			oCurrentParam = GetCurrentParam(oLink);
			if (oCurrentParam != null)
			{
				// Control rows label themselves through the translator with the parameter's
				// resource name instead of the diagram bindings.
				OutLabel.SetBinding(Label.ContentProperty, LanguageHelper.GetTranslatorBinding(oCurrentParam.strResourceName));
				OutLabel.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
				ActualValuesView_TextBoxHandler tmpActualValuesView_TextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
				OutTextBoxBorder.Child = tmpActualValuesView_TextBoxHandler.GetCurrentTextBoxWithUnit();
			}
			else
			{
				OutLabel.IsEnabled = false;
				OutTextBoxBorder.IsEnabled = false;
				OutStackPanel.Visibility = Visibility.Hidden;
			}
			
			//-----------------------
			//---predefined: TS
			//-----------------------
			oLink = new Link(m_oSubDevice.oLink);
			oLink.uc3GroupParamAssemblyID = 128;
			oLink.uc4ParamAssemblyInstance = 0;
			oLink.uc5ParamID = 2;	
			oCurrentParam = GetCurrentParam(oLink);
			if (oCurrentParam != null)
			{
				TSLabel.SetBinding(Label.ContentProperty, LanguageHelper.GetTranslatorBinding(oCurrentParam.strResourceName));
				TSLabel.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
				ActualValuesView_TextBoxHandler tmpActualValuesView_TextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
				TSTextBoxBorder.Child = tmpActualValuesView_TextBoxHandler.GetCurrentTextBoxWithUnit();
			}
			else
			{
				TSLabel.IsEnabled = false;
				TSTextBoxBorder.IsEnabled = false;
				TSStackPanel.Visibility = Visibility.Hidden;
			}
			
			//-----------------------
			//---predefined: Alpha
			//-----------------------
			oLink = new Link(m_oSubDevice.oLink);
			oLink.uc3GroupParamAssemblyID = 128;
			oLink.uc4ParamAssemblyInstance = 0;
			oLink.uc5ParamID = 1;	
			oCurrentParam = GetCurrentParam(oLink);
			if (oCurrentParam != null)
			{
				AlphaLabel.SetBinding(Label.ContentProperty, LanguageHelper.GetTranslatorBinding(oCurrentParam.strResourceName));
				AlphaLabel.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
				ActualValuesView_TextBoxHandler tmpActualValuesView_TextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
				AlphaTextBoxBorder.Child = tmpActualValuesView_TextBoxHandler.GetCurrentTextBoxWithUnit();
			}
			else
			{
				AlphaLabel.IsEnabled = false;
				AlphaTextBoxBorder.IsEnabled = false;
				AlphaStackPanel.Visibility = Visibility.Hidden;
			}
			

			//###################################################################
			//---Setpoints
			//###################################################################
			//-----------------------
			//---predefined: Master
			//-----------------------
			oLink = new Link(m_oSubDevice.oLink);
			// Setpoints come from assembly 80. Master is the first of two slider rows: its handler
			// is stored, and the slider and progress bar ranges are derived from the parameter
			// limits.
			oLink.uc3GroupParamAssemblyID = 80;
			oLink.uc4ParamAssemblyInstance = 0;
			oLink.uc5ParamID = 4;
			oCurrentParam = GetCurrentParam(oLink);
			if (oCurrentParam != null)
			{
				MasterLabel.SetBinding(Label.ContentProperty, LanguageHelper.GetTranslatorBinding(oCurrentParam.strResourceName));
				MasterLabel.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
				// true as the third argument sets this handler apart from the display-only rows;
				// the same handler's text box later receives the slider's writes.
				m_oMasterTextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, true, this);	
				Double dMin;
				// Limits are read as text through the parameter's converter and parsed with the
				// current culture, then multiplied by ten and truncated toward zero, so the slider
				// works in tenths. A minimum of 2.57 gives 25.7 and then 25; -2.57 gives -25; text
				// that fails to parse sets the bound to 0.
				if (Double.TryParse(oCurrentParam.ValueToStringConverter(oCurrentParam.GetMin(), false), out dMin) == true)
				{
					MasterSlider.Minimum = Math.Truncate(dMin * 10);
					MasterProgressBar.Minimum = Math.Truncate(dMin * 10);
				}
				else
				{
					MasterSlider.Minimum = 0;
					MasterProgressBar.Minimum = 0;
				}
				
				Double dMax;
				// Same scaling for the maximum; a failed parse sets both the slider's and the
				// bar's maximum to 0.
				if (Double.TryParse(oCurrentParam.ValueToStringConverter(oCurrentParam.GetMax(), false), out dMax) == true)
				{
					MasterSlider.Maximum = Math.Truncate(dMax * 10);
					MasterProgressBar.Maximum = Math.Truncate(dMax * 10);
				}
				else
				{
					MasterSlider.Maximum = 0;
					MasterProgressBar.Maximum = 0;
				}
				
				Double dStart;
				// GetStartValue returns an empty string when the parameter has no value, which
				// fails to parse and puts the slider at 0; otherwise a value of 12.34 becomes
				// 123.4 and is truncated to 123.
				if (Double.TryParse(GetStartValue(oCurrentParam), out dStart) == true)
				{
					MasterSlider.Value = Math.Truncate(dStart * 10);
				}
				else
				{
					MasterSlider.Value = 0;
				}
				
			 	// Mouse hooks switch the slider into and out of edit mode; the parameter hooks
			 	// keep it in step with value changes and with changed limits.
			 	MasterSlider.PreviewMouseDown += this.MasterSlider_PreviewMouseDown;
			 	MasterSlider.PreviewMouseUp += this.MasterSlider_PreviewMouseUp;
				oCurrentParam.ParamValueChanged += this.MasterSlider_ParamValueChanged;
				oCurrentParam.ParamAllChanged += this.MasterSlider_ParamAllChanged;
				
				// GetCurrentTextBoxWithUnit is called twice; the bold weight lands on the placed
				// text box only if both calls return the same instance.
				MasterTextBoxBorder.Child = m_oMasterTextBoxHandler.GetCurrentTextBoxWithUnit();
				m_oMasterTextBoxHandler.GetCurrentTextBoxWithUnit().FontWeight = System.Windows.FontWeights.Bold;
			}
			else
			{
				MasterLabel.IsEnabled = false;
				MasterTextBoxBorder.IsEnabled = false;
				MasterStackPanel.Visibility = Visibility.Hidden;
			}

			//-----------------------
			//---predefined: Analog1
			//-----------------------
			oLink = new Link(m_oSubDevice.oLink);
			oLink.uc3GroupParamAssemblyID = 80;
			oLink.uc4ParamAssemblyInstance = 0;
			oLink.uc5ParamID = 2;
			oCurrentParam = GetCurrentParam(oLink);
			if (oCurrentParam != null)
			{
				Analog1Label.SetBinding(Label.ContentProperty, LanguageHelper.GetTranslatorBinding(oCurrentParam.strResourceName));
				Analog1Label.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
				ActualValuesView_TextBoxHandler tmpActualValuesView_TextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
				Analog1TextBoxBorder.Child = tmpActualValuesView_TextBoxHandler.GetCurrentTextBoxWithUnit();
			}
			else
			{
				Analog1Label.IsEnabled = false;
				Analog1TextBoxBorder.IsEnabled = false;
				Analog1StackPanel.Visibility = Visibility.Hidden;
			}
			
			//-----------------------
			//---predefined: Mopo
			//-----------------------
			oLink = new Link(m_oSubDevice.oLink);
			oLink.uc3GroupParamAssemblyID = 80;
			oLink.uc4ParamAssemblyInstance = 0;
			oLink.uc5ParamID = 3;
			oCurrentParam = GetCurrentParam(oLink);
			if (oCurrentParam != null)
			{
				MopoLabel.SetBinding(Label.ContentProperty, LanguageHelper.GetTranslatorBinding(oCurrentParam.strResourceName));
				MopoLabel.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
				// Mopo repeats the Master setup with its own slider, progress bar, handler and
				// edit flag, so a change to one block usually has to be made in the other.
				m_oMopoTextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, true, this);	
				Double dMin;
				// Same tenths scaling and zero fallback as for Master.
				if (Double.TryParse(oCurrentParam.ValueToStringConverter(oCurrentParam.GetMin(), false), out dMin) == true)
				{
					MopoSlider.Minimum = Math.Truncate(dMin * 10);
					MopoProgressBar.Minimum = Math.Truncate(dMin * 10);
				}
				else
				{
					MopoSlider.Minimum = 0;
					MopoProgressBar.Minimum = 0;
				}
				
				Double dMax;
				if (Double.TryParse(oCurrentParam.ValueToStringConverter(oCurrentParam.GetMax(), false), out dMax) == true)
				{
					MopoSlider.Maximum = Math.Truncate(dMax * 10);
					MopoProgressBar.Maximum = Math.Truncate(dMax * 10);
				}
				else
				{
					MopoSlider.Maximum = 0;
					MopoProgressBar.Maximum = 0;
				}
				
				Double dStart;
				if (Double.TryParse(GetStartValue(oCurrentParam), out dStart) == true)
				{
					MopoSlider.Value = Math.Truncate(dStart * 10);
				}
				else
				{
					MopoSlider.Value = 0;
				}
				
			 	MopoSlider.PreviewMouseDown += this.MopoSlider_PreviewMouseDown;
			 	MopoSlider.PreviewMouseUp += this.MopoSlider_PreviewMouseUp;
				oCurrentParam.ParamValueChanged += this.MopoSlider_ParamValueChanged;
				oCurrentParam.ParamAllChanged += this.MopoSlider_ParamAllChanged;
				
				MopoTextBoxBorder.Child = m_oMopoTextBoxHandler.GetCurrentTextBoxWithUnit();
				m_oMopoTextBoxHandler.GetCurrentTextBoxWithUnit().FontWeight = System.Windows.FontWeights.Bold;
			}
			else
			{
				MopoLabel.IsEnabled = false;
				MopoTextBoxBorder.IsEnabled = false;
				MopoStackPanel.Visibility = Visibility.Hidden;
			}
			
			//-----------------------
			//---predefined: TempReg
			//-----------------------
			oLink = new Link(m_oSubDevice.oLink);
			oLink.uc3GroupParamAssemblyID = 80;
			oLink.uc4ParamAssemblyInstance = 0;
			oLink.uc5ParamID = 1;
			oCurrentParam = GetCurrentParam(oLink);
			if (oCurrentParam != null)
			{
				TempRegLabel.SetBinding(Label.ContentProperty, LanguageHelper.GetTranslatorBinding(oCurrentParam.strResourceName));
				TempRegLabel.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
				ActualValuesView_TextBoxHandler tmpActualValuesView_TextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
				TempRegTextBoxBorder.Child = tmpActualValuesView_TextBoxHandler.GetCurrentTextBoxWithUnit();
			}
			else
			{
				TempRegLabel.IsEnabled = false;
				TempRegTextBoxBorder.IsEnabled = false;
				TempRegStackPanel.Visibility = Visibility.Hidden;
			}
			
			//-----------------------
			//---predefined: pt
			//-----------------------
			oLink = new Link(m_oSubDevice.oLink);
			oLink.uc3GroupParamAssemblyID = 80;
			oLink.uc4ParamAssemblyInstance = 0;
			oLink.uc5ParamID = 20;
			oCurrentParam = GetCurrentParam(oLink);
			if (oCurrentParam != null)
			{
				TotalLabel.SetBinding(Label.ContentProperty, LanguageHelper.GetTranslatorBinding(oCurrentParam.strResourceName));
				TotalLabel.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
				ActualValuesView_TextBoxHandler tmpActualValuesView_TextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
				TotalTextBoxBorder.Child = tmpActualValuesView_TextBoxHandler.GetCurrentTextBoxWithUnit();
			}
			else
			{
				TotalLabel.IsEnabled = false;
				TotalTextBoxBorder.IsEnabled = false;
				TotalStackPanel.Visibility = Visibility.Hidden;
			}
			
			//###################################################################
			//---Notifications
			//###################################################################
			//-----------------------
			//---predefined: error
			//-----------------------
			oLink = new Link(m_oSubDevice.oLink);
			oLink.uc3GroupParamAssemblyID = 128;
			oLink.uc4ParamAssemblyInstance = 0;
			oLink.uc5ParamID = 13;
			oCurrentParam = GetCurrentParam(oLink);
			if (oCurrentParam != null)
			{
				ErrorMessageLabel.SetBinding(Label.ContentProperty, LanguageHelper.GetTranslatorBinding(oCurrentParam.strResourceName));
				ErrorMessageLabel.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
				// The items-control handler is given ErrorMessageListBox and the parameter; the
				// blink is started at once when messages are already present, so an initially
				// non-empty list blinks without waiting for a change event.
				m_oErrorItemsControlHandler = new ActualValuesView_ItemsControlHandler(oCurrentParam, ErrorMessageListBox, this);
				m_oErrorItemsControlHandler.m_eMessagesChanged += new EventHandler(this.ErrorItemsControlHandler_MessagesChanged);
				if (m_oErrorItemsControlHandler.AreMessagesPresent() == true) m_oErrorBlinkingStoryboard.Begin();
			}
			else
			{
				// Message rows are only disabled when their parameter is missing; unlike the value
				// rows they are not hidden.
				ErrorMessageLabel.IsEnabled = false;
				ErrorMessageListBox.IsEnabled = false;
			}
			
			//-----------------------
			//---predefined: status
			//-----------------------
			oLink = new Link(m_oSubDevice.oLink);
			oLink.uc3GroupParamAssemblyID = 128;
			oLink.uc4ParamAssemblyInstance = 0;
			oLink.uc5ParamID = 14;
			oCurrentParam = GetCurrentParam(oLink);
			if (oCurrentParam != null)
			{
				StatusMessageLabel.SetBinding(Label.ContentProperty, LanguageHelper.GetTranslatorBinding(oCurrentParam.strResourceName));
				StatusMessageLabel.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
				m_oStatusItemsControlHandler = new ActualValuesView_ItemsControlHandler(oCurrentParam, StatusMessageListBox, this);
				m_oStatusItemsControlHandler.m_eMessagesChanged += new EventHandler(this.StatusItemsControlHandler_MessagesChanged);
				// Status blinks by a different rule from the other two lists: any set bit above
				// the lowest four of the raw value. A value of 0x0F gives 0 and no blink; 0x1F
				// gives 0x10 and starts it.
				if ((m_oStatusItemsControlHandler.GetCurrentParameter().ulValue & ~c_ulStatusMask) > 0) m_oStatusBlinkingStoryboard.Begin();
			}
			else
			{
				StatusMessageLabel.IsEnabled = false;
				StatusMessageListBox.IsEnabled = false;
			}
			
			//-----------------------
			//---predefined: monitor	
			//-----------------------
			oLink = new Link(m_oSubDevice.oLink);
			oLink.uc3GroupParamAssemblyID = 128;
			oLink.uc4ParamAssemblyInstance = 0;
			oLink.uc5ParamID = 15;
			oCurrentParam = GetCurrentParam(oLink);
			if (oCurrentParam != null)
			{
				MonitorMessageLabel.SetBinding(Label.ContentProperty, LanguageHelper.GetTranslatorBinding(oCurrentParam.strResourceName));
				MonitorMessageLabel.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
				m_oMonitorItemsControlHandler = new ActualValuesView_ItemsControlHandler(oCurrentParam, MonitorMessageListBox, this);
				m_oMonitorItemsControlHandler.m_eMessagesChanged += new EventHandler(this.MonitorItemsControlHandler_MessagesChanged);
				// Monitor uses message presence, like the error list.
				if (m_oMonitorItemsControlHandler.AreMessagesPresent() == true) m_oMonitorBlinkingStoryboard.Begin();
			}
			else
			{
				MonitorMessageLabel.IsEnabled = false;
				MonitorMessageListBox.IsEnabled = false;
			}
			

			//###################################################################
			//---Temperatures
			//###################################################################
			//-----------------------
			//---predefined: TL1
			//-----------------------
			oLink = new Link(m_oSubDevice.oLink);
			oLink.uc3GroupParamAssemblyID = 130;
			oLink.uc4ParamAssemblyInstance = 0;
			oLink.uc5ParamID = 12;
			oCurrentParam = GetCurrentParam(oLink);
			// TL1 needs only a parameter; TL2 and TL3 also require it to be non-internal.
			if (oCurrentParam != null)
			{
				TL1Label.SetBinding(Label.ContentProperty, oDiagramMultiBindings.getBindingByLink(oLink, oCurrentParam));
				TL1Label.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
				// Kept in a field so cleanup can remove the progress bar handlers from this
				// parameter.
				m_oTemperature1TextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
				oCurrentParam.ParamValueChanged += this.TL1ProgressBar_ParamValueChanged;
				oCurrentParam.ParamAllChanged += this.TL1ProgressBar_ParamAllChanged;
				TL1TextBoxBorder.Child = m_oTemperature1TextBoxHandler.GetCurrentTextBoxWithUnit();
				// The temperature text box is drawn without background or border; the value
				// handler also resets its background to Transparent on every redraw.
				m_oTemperature1TextBoxHandler.GetCurrentTextBoxWithUnit().Background = System.Windows.Media.Brushes.Transparent;
				m_oTemperature1TextBoxHandler.GetCurrentTextBoxWithUnit().BorderThickness = new Thickness(0);
				//---initial setting
				TL1ProgressBar.Minimum = c_nTempMin;
				TL1ProgressBar.Maximum = c_nTempMax;
				// Called directly once so the bar gets a value and colour before any parameter
				// event; the call only queues the redraw, which runs once the dispatcher reaches
				// it.
				TL1ProgressBar_ParamValueChanged(this, new EventArgs());
			}
			else
			{
				TL1Label.IsEnabled = false;
				TL1ProgressBar.IsEnabled = false;
				TL1TextBoxBorder.IsEnabled = false;
				Temperature1Grid.Visibility = Visibility.Hidden;
			}
			
			//-----------------------
			//---predefined: TL2
			//-----------------------
			oLink = new Link(m_oSubDevice.oLink);
			oLink.uc3GroupParamAssemblyID = 130;
			oLink.uc4ParamAssemblyInstance = 1;
			oLink.uc5ParamID = 12;
			oCurrentParam = GetCurrentParam(oLink);
			// Rows TL2 and TL3 share the TL1 layout: kept handler, two parameter hooks,
			// transparent text box, fixed range and an initial redraw.
			if ((oCurrentParam != null) && (oCurrentParam.oProperty.bInternal == false))
			{
				TL2Label.SetBinding(Label.ContentProperty, oDiagramMultiBindings.getBindingByLink(oLink, oCurrentParam));
				TL2Label.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
				m_oTemperature2TextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
				oCurrentParam.ParamValueChanged += this.TL2ProgressBar_ParamValueChanged;
				oCurrentParam.ParamAllChanged += this.TL2ProgressBar_ParamAllChanged;
				TL2TextBoxBorder.Child = m_oTemperature2TextBoxHandler.GetCurrentTextBoxWithUnit();
				m_oTemperature2TextBoxHandler.GetCurrentTextBoxWithUnit().Background = System.Windows.Media.Brushes.Transparent;
				m_oTemperature2TextBoxHandler.GetCurrentTextBoxWithUnit().BorderThickness = new Thickness(0);
				//---initial setting
				TL2ProgressBar.Minimum = c_nTempMin;
				TL2ProgressBar.Maximum = c_nTempMax;
				TL2ProgressBar_ParamValueChanged(this, new EventArgs());
			}
			else
			{
				TL2Label.IsEnabled = false;
				TL2ProgressBar.IsEnabled = false;
				TL2TextBoxBorder.IsEnabled = false;
				Temperature2Grid.Visibility = Visibility.Hidden;
			}
			
			//-----------------------
			//---predefined: TL3
			//-----------------------
			oLink = new Link(m_oSubDevice.oLink);
			oLink.uc3GroupParamAssemblyID = 130;
			oLink.uc4ParamAssemblyInstance = 2;
			oLink.uc5ParamID = 12;
			oCurrentParam = GetCurrentParam(oLink);
			if ((oCurrentParam != null) && (oCurrentParam.oProperty.bInternal == false))
			{
				TL3Label.SetBinding(Label.ContentProperty, oDiagramMultiBindings.getBindingByLink(oLink, oCurrentParam));
				TL3Label.ToolTip = CreateLabelWithBinding(oCurrentParam.strResourceToolTip);
				m_oTemperature3TextBoxHandler = new ActualValuesView_TextBoxHandler(oCurrentParam, m_oSubDevice.strLocation, false, this);
				oCurrentParam.ParamValueChanged += this.TL3ProgressBar_ParamValueChanged;
				oCurrentParam.ParamAllChanged += this.TL3ProgressBar_ParamAllChanged;
				TL3TextBoxBorder.Child = m_oTemperature3TextBoxHandler.GetCurrentTextBoxWithUnit();
				m_oTemperature3TextBoxHandler.GetCurrentTextBoxWithUnit().Background = System.Windows.Media.Brushes.Transparent;
				m_oTemperature3TextBoxHandler.GetCurrentTextBoxWithUnit().BorderThickness = new Thickness(0);
				//---initial setting
				TL3ProgressBar.Minimum = c_nTempMin;
				TL3ProgressBar.Maximum = c_nTempMax;
				TL3ProgressBar_ParamValueChanged(this, new EventArgs());
			}
			else
			{
				TL3Label.IsEnabled = false;
				TL3ProgressBar.IsEnabled = false;
				TL3TextBoxBorder.IsEnabled = false;
				Temperature3Grid.Visibility = Visibility.Hidden;
			}
		}
		
		//#######################################################################
		//---Slider Events
		//#######################################################################
		private void MasterSlider_ValueChanged(Object sender, RoutedPropertyChangedEventArgs<Double> e)
		{
			// Attached only while the mouse is down, and also guarded by the edit flag. The slider
			// value is truncated, divided by ten and formatted with two decimals in the current
			// culture before being written through the text box: 123.6 becomes 123, then 12.3,
			// sent as 12.30.
			if (m_bMasterSliderEditMode == true) ((TextBoxWithUnit)MasterTextBoxBorder.Child).WriteParamFromOutsideControl(String.Format("{0:F2}", Math.Truncate(MasterSlider.Value) / 10));
		}
		
		/// <summary>
		/// Enters edit mode: starts forwarding slider moves and detaches both the text box's and
		/// the slider's parameter-value handlers, so value updates from the parameter do not pull
		/// the slider or text box back during the drag. Delegate removal matches by target and
		/// method, so the new EventHandler instances remove the existing subscriptions.
		/// </summary>
		private void MasterSlider_PreviewMouseDown(Object sender, MouseButtonEventArgs e)
		{
			MasterSlider.ValueChanged += MasterSlider_ValueChanged;
			m_oMasterTextBoxHandler.GetCurrentParameter().ParamValueChanged -= new EventHandler(m_oMasterTextBoxHandler.TextBoxHandler_ParamValueChanged);
			m_oMasterTextBoxHandler.GetCurrentParameter().ParamValueChanged -= new EventHandler(MasterSlider_ParamValueChanged);
			m_bMasterSliderEditMode = true;
		}
		
		/// <summary>
		/// Leaves edit mode in reverse order, then calls both handlers directly so the text box and
		/// slider catch up with any value that arrived while their handlers were detached.
		/// </summary>
		private void MasterSlider_PreviewMouseUp(Object sender, MouseButtonEventArgs e)
		{
			MasterSlider.ValueChanged -= MasterSlider_ValueChanged;
			m_oMasterTextBoxHandler.GetCurrentParameter().ParamValueChanged += new EventHandler(m_oMasterTextBoxHandler.TextBoxHandler_ParamValueChanged);
			m_oMasterTextBoxHandler.GetCurrentParameter().ParamValueChanged += new EventHandler(MasterSlider_ParamValueChanged);
			m_bMasterSliderEditMode = false;
			// These direct calls come after the flag is cleared, because
			// MasterSlider_ParamValueChanged does nothing while the flag is true.
			m_oMasterTextBoxHandler.TextBoxHandler_ParamValueChanged(this, new EventArgs());
			MasterSlider_ParamValueChanged(this, new EventArgs());
		}
		
		/// <summary>
		/// Marking the tunnelling key event handled keeps the slider from reacting to keys, so its
		/// value changes only through the mouse path that manages edit mode.
		/// </summary>
		private void MasterSlider_PreviewKeyDown(Object sender, KeyEventArgs e)
		{
			e.Handled = true;
		}
		
		/// <summary>
		/// Runs when the parameter reports a full change: recomputes slider and bar ranges and the
		/// slider position with the same scaling as BuildActualValuesStatic.
		/// </summary>
		private void MasterSlider_ParamAllChanged(Object sender, EventArgs e)
		{
			// The new thread only posts a delegate with BeginInvoke and ends, so the work runs
			// later on the UI thread that owns the slider; this catch covers creating and starting
			// the thread, not exceptions inside the queued delegate.
			try
			{
				//---put this in a thread because of blocking problems
				(new System.Threading.Thread(delegate(){this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action) delegate()
				{
					//---get current parameter
					Param oCurrentParam = m_oMasterTextBoxHandler.GetCurrentParameter();
					
					Double dMin;
					// Limits times ten, truncated toward zero, 0 when the converted text does not
					// parse.
					if (Double.TryParse(oCurrentParam.ValueToStringConverter(oCurrentParam.GetMin(), false), out dMin) == true)
					{
						MasterSlider.Minimum = Math.Truncate(dMin * 10);
						MasterProgressBar.Minimum = Math.Truncate(dMin * 10);
					}
					else
					{
						MasterSlider.Minimum = 0;
						MasterProgressBar.Minimum = 0;
					}
					
					Double dMax;
					if (Double.TryParse(oCurrentParam.ValueToStringConverter(oCurrentParam.GetMax(), false), out dMax) == true)
					{
						MasterSlider.Maximum = Math.Truncate(dMax * 10);
						MasterProgressBar.Maximum = Math.Truncate(dMax * 10);
					}
					else
					{
						MasterSlider.Maximum = 0;
						MasterProgressBar.Maximum = 0;
					}
					
					Double dStart;
					// There is no edit-flag check here, so a full change repositions the slider
					// even during a drag.
					if (Double.TryParse(GetStartValue(oCurrentParam), out dStart) == true)
					{
						MasterSlider.Value = Math.Truncate(dStart * 10);
					}
					else
					{
						MasterSlider.Value = 0;
					}
				});}) {Name="MasterSlider_100_AllChangedThread"}).Start();	
			}
			catch (Exception ex)
			{
				Console.WriteLine("WPFClient: ActualValuesViewStaticContent_100 (Type:MasterSlider) Exception: " + ex.Message);
			}
		}
		
		/// <summary>
		/// Follows parameter value changes while the user is not dragging; the flag is tested on
		/// the calling thread before the update is queued.
		/// </summary>
		private void MasterSlider_ParamValueChanged(Object sender, EventArgs e)
		{
			if (m_bMasterSliderEditMode == false)
			{
				try
				{
					//---put this in a thread because of blocking problems
					(new System.Threading.Thread(delegate(){this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action) delegate()
					{
						Double dVal;
						if (Double.TryParse(m_oMasterTextBoxHandler.GetCurrentParameter().ValueToStringConverter(true), out dVal) == true)
						{
							// Unlike the setup path, this value is not truncated: 1.25 gives 12.5
							// here, where setup would give 12.
							MasterSlider.Value = dVal * 10;
						}
					});}) {Name="MasterSlider_100_ValueChangedThread"}).Start();
				}
				catch (Exception ex)
				{
					Console.WriteLine("WPFClient: ActualValuesViewStaticContent_100 (Type:MasterSlider) Exception: " + ex.Message);
				}
			}
		}
		//***********************************************************************

		private void MopoSlider_ValueChanged(Object sender, RoutedPropertyChangedEventArgs<Double> e)
		{
			// Mirror of the Master slider: the same truncate, divide by ten and two-decimal
			// format, written through the Mopo text box.
			if (m_bMopoSliderEditMode == true) ((TextBoxWithUnit)MopoTextBoxBorder.Child).WriteParamFromOutsideControl(String.Format("{0:F2}", Math.Truncate(MopoSlider.Value) / 10));
		}
		
		/// <summary>
		/// Same edit-mode entry as for Master, acting on the Mopo handler and flag.
		/// </summary>
		private void MopoSlider_PreviewMouseDown(Object sender, MouseButtonEventArgs e)
		{
			MopoSlider.ValueChanged += MopoSlider_ValueChanged;
			m_oMopoTextBoxHandler.GetCurrentParameter().ParamValueChanged -= new EventHandler(m_oMopoTextBoxHandler.TextBoxHandler_ParamValueChanged);
			m_oMopoTextBoxHandler.GetCurrentParameter().ParamValueChanged -= new EventHandler(MopoSlider_ParamValueChanged);
			m_bMopoSliderEditMode = true;
		}
		
		/// <summary>
		/// Same exit and direct resync as for Master, in the same order.
		/// </summary>
		private void MopoSlider_PreviewMouseUp(Object sender, MouseButtonEventArgs e)
		{
			MopoSlider.ValueChanged -= MopoSlider_ValueChanged;
			m_oMopoTextBoxHandler.GetCurrentParameter().ParamValueChanged += new EventHandler(m_oMopoTextBoxHandler.TextBoxHandler_ParamValueChanged);
			m_oMopoTextBoxHandler.GetCurrentParameter().ParamValueChanged += new EventHandler(MopoSlider_ParamValueChanged);
			m_bMopoSliderEditMode = false;
			m_oMopoTextBoxHandler.TextBoxHandler_ParamValueChanged(this, new EventArgs());
			MopoSlider_ParamValueChanged(this, new EventArgs());
		}
		
		/// <summary>
		/// Blocks keyboard changes to the Mopo slider, as for Master.
		/// </summary>
		private void MopoSlider_PreviewKeyDown(Object sender, KeyEventArgs e)
		{
			e.Handled = true;
		}
		
		/// <summary>
		/// Recomputes the Mopo ranges and position on a full parameter change, with the same
		/// scaling and fallbacks as the Master version.
		/// </summary>
		private void MopoSlider_ParamAllChanged(Object sender, EventArgs e)
		{
			try
			{
				//---put this in a thread because of blocking problems
				(new System.Threading.Thread(delegate(){this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action) delegate()
				{
					//---get current parameter
					Param oCurrentParam = m_oMopoTextBoxHandler.GetCurrentParameter();
					
					Double dMin;
					if (Double.TryParse(oCurrentParam.ValueToStringConverter(oCurrentParam.GetMin(), false), out dMin) == true)
					{
						MopoSlider.Minimum = Math.Truncate(dMin * 10);
						MopoProgressBar.Minimum = Math.Truncate(dMin * 10);
					}
					else
					{
						MopoSlider.Minimum = 0;
						MopoProgressBar.Minimum = 0;
					}
					
					Double dMax;
					if (Double.TryParse(oCurrentParam.ValueToStringConverter(oCurrentParam.GetMax(), false), out dMax) == true)
					{
						MopoSlider.Maximum = Math.Truncate(dMax * 10);
						MopoProgressBar.Maximum = Math.Truncate(dMax * 10);
					}
					else
					{
						MopoSlider.Maximum = 0;
						MopoProgressBar.Maximum = 0;
					}
					
					Double dStart;
					if (Double.TryParse(GetStartValue(oCurrentParam), out dStart) == true)
					{
						MopoSlider.Value = Math.Truncate(dStart * 10);
					}
					else
					{
						MopoSlider.Value = 0;
					}
				});}) {Name="MopoSlider_100_AllChangedThread"}).Start();	

			}
			catch (Exception ex)
			{
				Console.WriteLine("WPFClient: ActualValuesViewStaticContent_100 (Type:MopoSlider) Exception: " + ex.Message);
			}
		}
		
		/// <summary>
		/// Applies parameter value changes to the Mopo slider outside edit mode, without
		/// truncation, through a queued dispatcher call.
		/// </summary>
		private void MopoSlider_ParamValueChanged(Object sender, EventArgs e)
		{
			if (m_bMopoSliderEditMode == false)
			{
				try
				{
					//---put this in a thread because of blocking problems
					(new System.Threading.Thread(delegate(){this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action) delegate()
					{
						
						Double dVal;
						if (Double.TryParse(m_oMopoTextBoxHandler.GetCurrentParameter().ValueToStringConverter(true), out dVal) == true)
						{
							MopoSlider.Value = dVal * 10;
						}
					});}) {Name="MopoSlider_100_ValueChangedThread"}).Start();
				}
				catch (Exception ex)
				{
					Console.WriteLine("WPFClient: ActualValuesViewStaticContent_100 (Type:MopoSlider) Exception: " + ex.Message);
				}
			}
		}
		
		/// <summary>
		/// Starts the error blink while the sending handler reports messages and stops it when none
		/// remain; the sender is the handler that raised m_eMessagesChanged.
		/// </summary>
		private void ErrorItemsControlHandler_MessagesChanged(Object sender, EventArgs e)
		{
			if (((ActualValuesView_ItemsControlHandler)sender).AreMessagesPresent() == true) 
				m_oErrorBlinkingStoryboard.Begin();
			else
				m_oErrorBlinkingStoryboard.Stop();
		}
		
		/// <summary>
		/// Uses the raw parameter value rather than message presence: set bits above the lowest
		/// four start the blink, and a value with set bits only in the lowest four stops it.
		/// </summary>
		private void StatusItemsControlHandler_MessagesChanged(Object sender, EventArgs e)
		{
			if ((((ActualValuesView_ItemsControlHandler)sender).GetCurrentParameter().ulValue & ~c_ulStatusMask) > 0) 
				m_oStatusBlinkingStoryboard.Begin();
			else
				m_oStatusBlinkingStoryboard.Stop();			
		}
		
		/// <summary>
		/// Same presence rule as the error list, applied to the monitor storyboard.
		/// </summary>
		private void MonitorItemsControlHandler_MessagesChanged(Object sender, EventArgs e)
		{
			if (((ActualValuesView_ItemsControlHandler)sender).AreMessagesPresent() == true) 
				m_oMonitorBlinkingStoryboard.Begin();
			else
				m_oMonitorBlinkingStoryboard.Stop();	
		}
		
		//***********************************************************************
		
		private void TL1ProgressBar_ParamAllChanged(Object sender, EventArgs e)
		{
			// On a full parameter change the bar range is reset to the fixed -10 to 120, not to
			// parameter limits, and the value redraw is called from inside the queued delegate,
			// which queues it once more.
			try
			{
				//---put this in a thread because of blocking problems
				(new System.Threading.Thread(delegate(){this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action) delegate()
				{
					//---get current parameter
					m_oTemperature1TextBoxHandler.GetCurrentParameter();
					//---initial setting
					TL1ProgressBar.Minimum = c_nTempMin;
					TL1ProgressBar.Maximum = c_nTempMax;
					TL1ProgressBar_ParamValueChanged(this, new EventArgs());
				});}) {Name="TL1ProgressBar_100_AllChangedThread"}).Start();
			}
			catch (Exception ex)
			{
				Console.WriteLine("WPFClient: ActualValuesViewStaticContent_100 (Type:TL1ProgressBar) Exception: " + ex.Message);
			}
		}
		
		/// <summary>
		/// Redraws the first temperature bar from the text shown in its text box rather than from
		/// the parameter value, so bar and text agree. Text that does not parse, such as an empty
		/// box, sets 0, which is in the blue band. The bar coerces its value to -10 to 120 before
		/// the test, so 130 is read back as 120 and shows red.
		/// </summary>
		private void TL1ProgressBar_ParamValueChanged(Object sender, EventArgs e)
		{	
			try
			{
				//---put this in a thread because of blocking problems
				(new System.Threading.Thread(delegate(){this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action) delegate()
				{
					Double dTextBoxValue;
					// Parsed with the current culture, like the slider values.
					if (Double.TryParse(((TextBoxWithUnit)TL1TextBoxBorder.Child).ParamTextBox.Text, out dTextBoxValue) == true)
					{
						TL1ProgressBar.Value = dTextBoxValue;
					}
					else
					{
						TL1ProgressBar.Value = 0;
					}
					
					// Bands are tested in rising order on the coerced value, each upper end
					// inclusive: 5 is blue, 5.5 green, 90 green, 90.5 yellow, 100 yellow, 100.5
					// red.
					if (TL1ProgressBar.Value <= c_nFirstTempBorder)
					{
						Color oColor = Colors.Blue;
						System.Windows.Media.SolidColorBrush oSolidBrush = new System.Windows.Media.SolidColorBrush(oColor);
						// A new half-transparent brush is made on every redraw; the text box
						// background is reset to Transparent in every band.
						oSolidBrush.Opacity = 0.5;
						TL1ProgressBar.Foreground = oSolidBrush;
						((TextBoxWithUnit)TL1TextBoxBorder.Child).Background = System.Windows.Media.Brushes.Transparent;
					}
					else if ((TL1ProgressBar.Value > c_nFirstTempBorder) && (TL1ProgressBar.Value <= c_nSecondTempBorder))
					{
						Color oColor = Colors.Green;
						System.Windows.Media.SolidColorBrush oSolidBrush = new System.Windows.Media.SolidColorBrush(oColor);
						oSolidBrush.Opacity = 0.5;
						TL1ProgressBar.Foreground = oSolidBrush;
						((TextBoxWithUnit)TL1TextBoxBorder.Child).Background = System.Windows.Media.Brushes.Transparent;
					}
					else if ((TL1ProgressBar.Value > c_nSecondTempBorder) && (TL1ProgressBar.Value <= c_nThirdTempBorder))
					{
						Color oColor = Colors.Yellow;
						System.Windows.Media.SolidColorBrush oSolidBrush = new System.Windows.Media.SolidColorBrush(oColor);
						oSolidBrush.Opacity = 0.5;
						TL1ProgressBar.Foreground = oSolidBrush;
						((TextBoxWithUnit)TL1TextBoxBorder.Child).Background = System.Windows.Media.Brushes.Transparent;
					}
					else if (TL1ProgressBar.Value > c_nThirdTempBorder)
					{
						Color oColor = Colors.Red;
						System.Windows.Media.SolidColorBrush oSolidBrush = new System.Windows.Media.SolidColorBrush(oColor);
						oSolidBrush.Opacity = 0.5;
						TL1ProgressBar.Foreground = oSolidBrush;
						((TextBoxWithUnit)TL1TextBoxBorder.Child).Background = System.Windows.Media.Brushes.Transparent;
					}
				});}) {Name="TL1ProgressBar_100_ValueChangedThread"}).Start();
			}
			catch (Exception ex)
			{
				Console.WriteLine("WPFClient: ActualValuesViewStaticContent_100 (Type:TL1ProgressBar) Exception: " + ex.Message);
			}
		}
		
		//***********************************************************************
		
		private void TL2ProgressBar_ParamAllChanged(Object sender, EventArgs e)
		{
			// Full-change handling for the second bar, identical to TL1.
			try
			{
				//---put this in a thread because of blocking problems
				(new System.Threading.Thread(delegate(){this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action) delegate()
				{
					//---get current parameter
					m_oTemperature2TextBoxHandler.GetCurrentParameter();
					//---initial setting
					TL2ProgressBar.Minimum = c_nTempMin;
					TL2ProgressBar.Maximum = c_nTempMax;
					TL2ProgressBar_ParamValueChanged(this, new EventArgs());
				});}) {Name="TL2ProgressBar_100_AllChangedThread"}).Start();
			}
			catch (Exception ex)
			{
				Console.WriteLine("WPFClient: ActualValuesViewStaticContent_100 (Type:TL2ProgressBar) Exception: " + ex.Message);
			}
		}
		
		/// <summary>
		/// Redraw of the second bar with the same parsing, zero fallback and colour bands as TL1.
		/// </summary>
		private void TL2ProgressBar_ParamValueChanged(Object sender, EventArgs e)
		{	
			try
			{
				//---put this in a thread because of blocking problems
				(new System.Threading.Thread(delegate(){this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action) delegate()
				{
					Double dTextBoxValue;
					if (Double.TryParse(((TextBoxWithUnit)TL2TextBoxBorder.Child).ParamTextBox.Text, out dTextBoxValue) == true)
					{
						TL2ProgressBar.Value = dTextBoxValue;
					}
					else
					{
						TL2ProgressBar.Value = 0;
					}
					
					if (TL2ProgressBar.Value <= c_nFirstTempBorder)
					{
						Color oColor = Colors.Blue;
						System.Windows.Media.SolidColorBrush oSolidBrush = new System.Windows.Media.SolidColorBrush(oColor);
						oSolidBrush.Opacity = 0.5;
						TL2ProgressBar.Foreground = oSolidBrush;
						((TextBoxWithUnit)TL2TextBoxBorder.Child).Background = System.Windows.Media.Brushes.Transparent;
					}
					else if ((TL2ProgressBar.Value > c_nFirstTempBorder) && (TL2ProgressBar.Value <= c_nSecondTempBorder))
					{
						Color oColor = Colors.Green;
						System.Windows.Media.SolidColorBrush oSolidBrush = new System.Windows.Media.SolidColorBrush(oColor);
						oSolidBrush.Opacity = 0.5;
						TL2ProgressBar.Foreground = oSolidBrush;
						((TextBoxWithUnit)TL2TextBoxBorder.Child).Background = System.Windows.Media.Brushes.Transparent;
					}
					else if ((TL2ProgressBar.Value > c_nSecondTempBorder) && (TL2ProgressBar.Value <= c_nThirdTempBorder))
					{
						Color oColor = Colors.Yellow;
						System.Windows.Media.SolidColorBrush oSolidBrush = new System.Windows.Media.SolidColorBrush(oColor);
						oSolidBrush.Opacity = 0.5;
						TL2ProgressBar.Foreground = oSolidBrush;
						((TextBoxWithUnit)TL2TextBoxBorder.Child).Background = System.Windows.Media.Brushes.Transparent;
					}
					else if (TL2ProgressBar.Value > c_nThirdTempBorder)
					{
						Color oColor = Colors.Red;
						System.Windows.Media.SolidColorBrush oSolidBrush = new System.Windows.Media.SolidColorBrush(oColor);
						oSolidBrush.Opacity = 0.5;
						TL2ProgressBar.Foreground = oSolidBrush;
						((TextBoxWithUnit)TL2TextBoxBorder.Child).Background = System.Windows.Media.Brushes.Transparent;
					}
				});}) {Name="TL2ProgressBar_100_ValueChangedThread"}).Start();
			}
			catch (Exception ex)
			{
				Console.WriteLine("WPFClient: ActualValuesViewStaticContent_100 (Type:TL2ProgressBar) Exception: " + ex.Message);
			}
		}
		
		//***********************************************************************
		
		private void TL3ProgressBar_ParamAllChanged(Object sender, EventArgs e)
		{
			// Full-change handling for the third bar, identical to TL1.
			try
			{
				//---put this in a thread because of blocking problems
				(new System.Threading.Thread(delegate(){this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action) delegate()
				{
					//---get current parameter
					m_oTemperature3TextBoxHandler.GetCurrentParameter();
					//---initial setting
					TL3ProgressBar.Minimum = c_nTempMin;
					TL3ProgressBar.Maximum = c_nTempMax;
					TL3ProgressBar_ParamValueChanged(this, new EventArgs());
				});}) {Name="TL3ProgressBar_100_AllChangedThread"}).Start();
			}
			catch (Exception ex)
			{
				Console.WriteLine("WPFClient: ActualValuesViewStaticContent_100 (Type:TL3ProgressBar) Exception: " + ex.Message);
			}
		}
		
		/// <summary>
		/// Redraw of the third bar with the same parsing, zero fallback and colour bands as TL1.
		/// </summary>
		private void TL3ProgressBar_ParamValueChanged(Object sender, EventArgs e)
		{	
			try
			{
				//---put this in a thread because of blocking problems
				(new System.Threading.Thread(delegate(){this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action) delegate()
				{
					Double dTextBoxValue;
					if (Double.TryParse(((TextBoxWithUnit)TL3TextBoxBorder.Child).ParamTextBox.Text, out dTextBoxValue) == true)
					{
						TL3ProgressBar.Value = dTextBoxValue;
					}
					else
					{
						TL3ProgressBar.Value = 0;
					}
					
					if (TL3ProgressBar.Value <= c_nFirstTempBorder)
					{
						Color oColor = Colors.Blue;
						System.Windows.Media.SolidColorBrush oSolidBrush = new System.Windows.Media.SolidColorBrush(oColor);
						oSolidBrush.Opacity = 0.5;
						TL3ProgressBar.Foreground = oSolidBrush;
						((TextBoxWithUnit)TL3TextBoxBorder.Child).Background = System.Windows.Media.Brushes.Transparent;
					}
					else if ((TL3ProgressBar.Value > c_nFirstTempBorder) && (TL3ProgressBar.Value <= c_nSecondTempBorder))
					{
						Color oColor = Colors.Green;
						System.Windows.Media.SolidColorBrush oSolidBrush = new System.Windows.Media.SolidColorBrush(oColor);
						oSolidBrush.Opacity = 0.5;
						TL3ProgressBar.Foreground = oSolidBrush;
						((TextBoxWithUnit)TL3TextBoxBorder.Child).Background = System.Windows.Media.Brushes.Transparent;
					}
					else if ((TL3ProgressBar.Value > c_nSecondTempBorder) && (TL3ProgressBar.Value <= c_nThirdTempBorder))
					{
						Color oColor = Colors.Yellow;
						System.Windows.Media.SolidColorBrush oSolidBrush = new System.Windows.Media.SolidColorBrush(oColor);
						oSolidBrush.Opacity = 0.5;
						TL3ProgressBar.Foreground = oSolidBrush;
						((TextBoxWithUnit)TL3TextBoxBorder.Child).Background = System.Windows.Media.Brushes.Transparent;
					}
					else if (TL3ProgressBar.Value > c_nThirdTempBorder)
					{
						Color oColor = Colors.Red;
						System.Windows.Media.SolidColorBrush oSolidBrush = new System.Windows.Media.SolidColorBrush(oColor);
						oSolidBrush.Opacity = 0.5;
						TL3ProgressBar.Foreground = oSolidBrush;
						((TextBoxWithUnit)TL3TextBoxBorder.Child).Background = System.Windows.Media.Brushes.Transparent;
					}
				});}) {Name="TL3ProgressBar_100_ValueChangedThread"}).Start();
			}
			catch (Exception ex)
			{
				Console.WriteLine("WPFClient: ActualValuesViewStaticContent_100 (Type:TL3ProgressBar) Exception: " + ex.Message);
			}
		}
		
		//#######################################################################
		//---Helper
		//#######################################################################
		
		private ParamAssembly GetCurrentParamAssembly(Link oSubDeviceLink)
		{
			// Looks up a parameter assembly by sub-device location and Link through the shared
			// model access object.
			return App.MyModelAccess.GetParamAssembly(m_oSubDevice.strLocation, oSubDeviceLink);
		}
		
		private Param GetCurrentParam(Link oSubDeviceLink)
		{
			// Every row lookup goes through here; a null result is what disables and hides a row
			// in BuildActualValuesStatic.
			return App.MyModelAccess.GetParam(m_oSubDevice.strLocation, oSubDeviceLink);
		}
		
		/// <summary>
		/// Returns the parameter's formatted value, or an empty string when it has none, which
		/// callers fail to parse and turn into slider position 0.
		/// </summary>
		private String GetStartValue(Param oParam)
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
		/// Builds a tooltip Label whose content is bound through the translator, so the text
		/// follows the binding rather than a fixed string; it is static because it uses no instance
		/// state.
		/// </summary>
		private static Label CreateLabelWithBinding(String strStringToTranslate)
		{
			Label oLabel = new Label();
			oLabel.SetBinding(Label.ContentProperty, LanguageHelper.GetTranslatorBinding(strStringToTranslate));
			return oLabel;
		}
		
		/// <summary>
		/// A null handler is ignored; subscribers run when this control's cleanup raises
		/// m_eCleanUp.
		/// </summary>
		public void CleanUpAdd(EventHandler oEventHandler) {if (oEventHandler != null) m_eCleanUp += oEventHandler;}

		/// <summary>
		/// Removes a subscriber added with CleanUpAdd; a null handler is ignored.
		/// </summary>
		public void CleanUpSub(EventHandler oEventHandler) {if (oEventHandler != null) m_eCleanUp -= oEventHandler;}
	}
}
