/*
 * Shows a fixed page of live values for one sub-device. Each row looks up a parameter by the
 * device's link with three address bytes overwritten. If the parameter exists, the row gets a
 * translated label, a tooltip and a unit text box; if not, the row is disabled and hidden. Two
 * parameters also drive a slider and a progress bar on a tenfold scale, and dragging a slider
 * writes the value back through its text box. Three message lists start or stop blinking
 * storyboards, three temperature rows color a progress bar by value band, and every subscription
 * made while building is removed when the parent raises CleanUp.
 */
#region

using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using GartarioWCFLibrary;
using GartarioWCFLibrary.Model;
using WelriRix.Language;

#endregion

namespace WelriRix
{
  /// <summary>
  ///   Interaction logic for ActualValuesViewStaticContent_00.xaml
  /// </summary>
  public partial class ActualValuesViewStaticContent_00 : ContentControl, ActualValuesView_Interface
  {
    /// <summary>
    /// Mask for the status parameter's raw value: only bits outside it start the status storyboard.
    /// For example, a value of 0x400001 gives 0x400001 &amp; ~0x400001 = 0, so nothing blinks,
    /// while 0x400003 leaves 0x2 and blinking starts.
    /// </summary>
    private const ulong c_ulStatusMask = 0x400001;

    /// <summary>
    /// Sub-device taken from the tree item in the constructor. Its oLink is the template for every
    /// parameter address built below, and its strLocation tells App.MyModelAccess where to look
    /// each parameter up.
    /// </summary>
    private SubDevice m_oSubDevice;

    /// <summary>
    /// Parent view whose CleanUp event starts this control's unsubscribing; the handler is removed
    /// from it again at the end of that cleanup.
    /// </summary>
    ActualValuesViewContent m_oCurrentParent;

    // Handler
    ActualValuesView_TextBoxHandler MyMasterTextBoxHandler, MyMopoTextBoxHandler;
    /// <summary>
    /// Handler for the error message list. It is kept in a field because cleanup must remove the
    /// m_eMessagesChanged subscription, and it stays null when the parameter is absent, which
    /// cleanup checks.
    /// </summary>
    ActualValuesView_ItemsControlHandler MyErrorItemsControlHandler;
    /// <summary>
    /// Handler for the status message list. Its parameter's raw ulValue, masked with
    /// c_ulStatusMask, decides blinking, not whether messages are present.
    /// </summary>
    ActualValuesView_ItemsControlHandler MyStatusItemsControlHandler;
    /// <summary>
    /// Handler for the monitor message list, which is wired like the error list.
    /// </summary>
    ActualValuesView_ItemsControlHandler MyMonitorItemsControlHandler;
    /// <summary>
    /// Temperature handlers are kept because their parameters carry the progress bar subscriptions
    /// that cleanup removes. Each one stays null when its parameter is absent.
    /// </summary>
    ActualValuesView_TextBoxHandler MyTemperature1TextBoxHandler;
    ActualValuesView_TextBoxHandler MyTemperature2TextBoxHandler;
    ActualValuesView_TextBoxHandler MyTemperature3TextBoxHandler;

    // Temperaturbereich
    private const int TempMin = -10;
    /// <summary>
    /// Fixed range used for every temperature bar instead of the parameter's own limits. A
    /// ProgressBar clamps its Value to this range, so a reading of 130 is stored as 120.
    /// </summary>
    private const int TempMax = 120;
    /// <summary>
    /// Band borders for the bar color: up to 5 is blue, above 5 up to 90 is green, above 90 up to
    /// 100 is yellow, and above 100 is red. Each border belongs to the lower band, so exactly 90 is
    /// green and exactly 100 is yellow.
    /// </summary>
    private const int FirstTempBorder = 5;
    private const int SecondTempBorder = 90;
    private const int ThirdTempBorder = 100;

    // Variables
    private bool MasterSliderEditMode;
    /// <summary>
    /// This flag and the Master flag above are set in PreviewMouseDown and cleared in
    /// PreviewMouseUp. The slider's ValueChanged handler writes only while the flag is set, and the
    /// parameter's value handler moves the slider only while it is clear, so each direction is
    /// skipped while the other is active.
    /// </summary>
    private bool MopoSliderEditMode;

    /// <summary>
    /// Blinking animations looked up by resource key after InitializeComponent. TryFindResource
    /// returns null for a missing key, and the as cast gives null for an object that is not a
    /// Storyboard.
    /// </summary>
    private Storyboard ErrorBlinkingStoryboard, StatusBlinkingStoryboard, MonitorBlinkingStoryboard;

    /// <summary>
    /// The order of steps matters: read the sub-device, create the XAML controls, load the
    /// storyboards, build the rows, then subscribe to the parent. The storyboards must exist before
    /// building, because building may Begin them at once when messages are already present.
    /// </summary>
    public ActualValuesViewStaticContent_00(ImageTreeViewItem myPortExplorerItem, ActualValuesViewContent myParent)
    {
      // If the tree item's content cannot be cast, the exception is written to the console and
      // construction carries on.
      try
      {
        m_oSubDevice = (SubDevice)myPortExplorerItem.Content;
        m_oCurrentParent = myParent;
      }
      catch (Exception oException)
      {
        Console.WriteLine("WPFClient: ActualValuesViewStaticContent_00 Exception" + oException);
      }

      // Creates the named XAML controls used by every later step, so it must come before resource
      // lookup and building.
      InitializeComponent();

      // The lookup goes from this control up through the element tree to the application
      // resources, so each key may be defined at any of these levels.
      ErrorBlinkingStoryboard = TryFindResource("BlinkingError") as Storyboard;
      StatusBlinkingStoryboard = TryFindResource("BlinkingStatus") as Storyboard;
      MonitorBlinkingStoryboard = TryFindResource("BlinkingMonitor") as Storyboard;

      // Rows are built once; later parameter events only update slider, progress bar and
      // storyboard state, never the row layout.
      BuildActualValuesStatic();
      // The subscription is made after building, so by the time cleanup can run, the handler
      // fields already hold whatever building assigned.
      m_oCurrentParent.CleanUp += ActualValuesViewStaticContent_00_CleanUp;
    }

    /// <summary>
    /// Raises this control's own m_eCleanUp first so that listeners added through CleanUpAdd can
    /// detach. It then removes every subscription made in BuildActualValuesStatic, skipping rows
    /// whose handler field stayed null, and finally unsubscribes from the parent.
    /// </summary>
    private void ActualValuesViewStaticContent_00_CleanUp(object sender, EventArgs e)
    {
      // The null check avoids raising the event when no listener has been added.
      if (m_eCleanUp != null)
      {
        m_eCleanUp(this, new EventArgs());
      }

      if (MyMasterTextBoxHandler != null)
      {
        // The handlers are removed from the Param the handler returns now; removing them has an
        // effect only if it is the same object they were added to during building.
        MyMasterTextBoxHandler.GetCurrentParameter().ParamValueChanged -= MasterSlider_ParamValueChanged;
        MyMasterTextBoxHandler.GetCurrentParameter().ParamAllChanged -= MasterSlider_ParamAllChanged;
        // The slider mouse handlers were added in the same branch as the parameter subscriptions,
        // so they are removed under the same null check.
        MasterSlider.PreviewMouseDown -= MasterSlider_PreviewMouseDown;
        MasterSlider.PreviewMouseUp -= MasterSlider_PreviewMouseUp;
      }

      if (MyMopoTextBoxHandler != null)
      {
        MyMopoTextBoxHandler.GetCurrentParameter().ParamValueChanged -= MopoSlider_ParamValueChanged;
        MyMopoTextBoxHandler.GetCurrentParameter().ParamAllChanged -= MopoSlider_ParamAllChanged;
        MopoSlider.PreviewMouseDown -= MopoSlider_PreviewMouseDown;
        MopoSlider.PreviewMouseUp -= MopoSlider_PreviewMouseUp;
      }

      // Message list rows had only their changed event attached, so that is all that is removed
      // here.
      if (MyErrorItemsControlHandler != null)
      {
        MyErrorItemsControlHandler.m_eMessagesChanged -= ErrorItemsControlHandler_MessagesChanged;
      }

      if (MyStatusItemsControlHandler != null)
      {
        MyStatusItemsControlHandler.m_eMessagesChanged -= StatusItemsControlHandler_MessagesChanged;
      }

      if (MyMonitorItemsControlHandler != null)
      {
        MyMonitorItemsControlHandler.m_eMessagesChanged -= MonitorItemsControlHandler_MessagesChanged;
      }

      // Temperature rows subscribed both the value and the full-change handlers of their bar, and
      // both are removed.
      if (MyTemperature1TextBoxHandler != null)
      {
        MyTemperature1TextBoxHandler.GetCurrentParameter().ParamValueChanged -= TL1ProgressBar_ParamValueChanged;
        MyTemperature1TextBoxHandler.GetCurrentParameter().ParamAllChanged -= TL1ProgressBar_ParamAllChanged;
      }

      if (MyTemperature2TextBoxHandler != null)
      {
        MyTemperature2TextBoxHandler.GetCurrentParameter().ParamValueChanged -= TL2ProgressBar_ParamValueChanged;
        MyTemperature2TextBoxHandler.GetCurrentParameter().ParamAllChanged -= TL2ProgressBar_ParamAllChanged;
      }

      if (MyTemperature3TextBoxHandler != null)
      {
        MyTemperature3TextBoxHandler.GetCurrentParameter().ParamValueChanged -= TL3ProgressBar_ParamValueChanged;
        MyTemperature3TextBoxHandler.GetCurrentParameter().ParamAllChanged -= TL3ProgressBar_ParamAllChanged;
      }

      // Detaching from the parent last means this method no longer runs if the parent raises
      // CleanUp again.
      m_oCurrentParent.CleanUp -= ActualValuesViewStaticContent_00_CleanUp;
    }

    /// <summary>
    /// Every row follows one pattern. A new Link is built from the sub-device's link, the group
    /// assembly id, instance and param id are set, and the Param is looked up. On success, the
    /// label and tooltip are bound and the handler's text box goes into the row's border. On
    /// failure, the label and border are disabled and the row's panel is hidden. Rows differ only
    /// in where the label text comes from and in extra wiring for sliders, message lists and
    /// temperature bars.
    /// </summary>
    public void BuildActualValuesStatic()
    {
      {
        // The assignment inside each if condition both fetches this row's parameter and tests it
        // for null.
        Param myCurrentParam;
        // For plain value rows only the text box this handler returns is kept; the handler itself
        // is replaced by the next row.
        ActualValuesView_TextBoxHandler TextBoxHandler;

        // One DiagramMultiBindings instance builds the MultiBinding labels for the rows in group
        // 0x82 and for PTotal. The other rows bind through LanguageHelper instead.
        DiagramMultiBindings DMB = new DiagramMultiBindings();
        // Each row gets a new Link object, so the reference handed to getBindingByLink for one row
        // is not changed when the next row sets its address bytes.
        Link MyLink = new Link(m_oSubDevice.oLink);
        // The UL rows use instances 0 to 2 with param id 0. The same three instances come back
        // with param ids 5, 1, 7, 2 and 6 for the UML, IL, RL, PL and TL rows.
        MyLink.uc3GroupParamAssemblyID = 0x82;
        MyLink.uc4ParamAssemblyInstance = 0;
        MyLink.uc5ParamID = 0;
        
        // GetCurrentParam returns null when the model has no parameter at this address; that null
        // picks the disabled branch.
        if (null != (myCurrentParam = GetCurrentParam(MyLink)))
        {
          // The cast requires getBindingByLink to return a MultiBinding for this link; any other
          // type throws InvalidCastException here.
          UL1Label.SetBinding(ContentProperty, (MultiBinding)DMB.getBindingByLink(MyLink, myCurrentParam));
          // The tooltip is a Label whose content is bound to the translated tooltip resource,
          // built by CreateLabelWithBinding.
          UL1Label.ToolTip = CreateLabelWithBinding(myCurrentParam.strResourceToolTip);

          // Plain rows pass false as the third argument and the two slider rows pass true. Every
          // handler also receives the sub-device location and this control.
          TextBoxHandler = new ActualValuesView_TextBoxHandler(myCurrentParam, m_oSubDevice.strLocation, false, this);
          // Setting the border's Child places the handler's TextBoxWithUnit in the layout; the
          // slider and temperature code later casts Child back to TextBoxWithUnit.
          UL1TextBoxBorder.Child = TextBoxHandler.GetCurrentTextBoxWithUnit();
        }
        else
        {
          // Visibility.Hidden hides the panel but keeps its space in the layout, so the other rows
          // stay in place. The label and border are also disabled.
          UL1Label.IsEnabled = false;
          UL1TextBoxBorder.IsEnabled = false;
          UL1StackPanel.Visibility = Visibility.Hidden;
        }

        MyLink = new Link(m_oSubDevice.oLink);
        MyLink.uc3GroupParamAssemblyID = 0x82;
        MyLink.uc4ParamAssemblyInstance = 1;
        MyLink.uc5ParamID = 0;

        if (null != (myCurrentParam = GetCurrentParam(MyLink)))
        {
          UL2Label.SetBinding(ContentProperty, (MultiBinding)DMB.getBindingByLink(MyLink, myCurrentParam));
          UL2Label.ToolTip = CreateLabelWithBinding(myCurrentParam.strResourceToolTip);

          TextBoxHandler = new ActualValuesView_TextBoxHandler(myCurrentParam, m_oSubDevice.strLocation, false, this);
          UL2TextBoxBorder.Child = TextBoxHandler.GetCurrentTextBoxWithUnit();
        }
        else
        {
          UL2Label.IsEnabled = false;
          UL2TextBoxBorder.IsEnabled = false;
          UL2StackPanel.Visibility = Visibility.Hidden;
        }

        MyLink = new Link(m_oSubDevice.oLink);
        MyLink.uc3GroupParamAssemblyID = 0x82;
        MyLink.uc4ParamAssemblyInstance = 2;
        MyLink.uc5ParamID = 0;

        if (null != (myCurrentParam = GetCurrentParam(MyLink)))
        {
          UL3Label.SetBinding(ContentProperty, (MultiBinding)DMB.getBindingByLink(MyLink, myCurrentParam));
          UL3Label.ToolTip = CreateLabelWithBinding(myCurrentParam.strResourceToolTip);

          TextBoxHandler = new ActualValuesView_TextBoxHandler(myCurrentParam, m_oSubDevice.strLocation, false, this);
          UL3TextBoxBorder.Child = TextBoxHandler.GetCurrentTextBoxWithUnit();
        }
        else
        {
          UL3Label.IsEnabled = false;
          UL3TextBoxBorder.IsEnabled = false;
          UL3StackPanel.Visibility = Visibility.Hidden;
        }

        // Param id 5 across instances 0 to 2 fills the UML rows, which are wired the same way as
        // the UL rows.
        MyLink = new Link(m_oSubDevice.oLink);
        MyLink.uc3GroupParamAssemblyID = 0x82;
        MyLink.uc4ParamAssemblyInstance = 0;
        MyLink.uc5ParamID = 5;

        if (null != (myCurrentParam = GetCurrentParam(MyLink)))
        {
          UML1Label.SetBinding(ContentProperty, (MultiBinding)DMB.getBindingByLink(MyLink, myCurrentParam));
          UML1Label.ToolTip = CreateLabelWithBinding(myCurrentParam.strResourceToolTip);

          TextBoxHandler = new ActualValuesView_TextBoxHandler(myCurrentParam, m_oSubDevice.strLocation, false, this);
          UML1TextBoxBorder.Child = TextBoxHandler.GetCurrentTextBoxWithUnit();
        }
        else
        {
          UML1Label.IsEnabled = false;
          UML1TextBoxBorder.IsEnabled = false;
          UML1StackPanel.Visibility = Visibility.Hidden;
        }

        MyLink = new Link(m_oSubDevice.oLink);
        MyLink.uc3GroupParamAssemblyID = 0x82;
        MyLink.uc4ParamAssemblyInstance = 1;
        MyLink.uc5ParamID = 5;

        if (null != (myCurrentParam = GetCurrentParam(MyLink)))
        {
          UML2Label.SetBinding(ContentProperty, (MultiBinding)DMB.getBindingByLink(MyLink, myCurrentParam));
          UML2Label.ToolTip = CreateLabelWithBinding(myCurrentParam.strResourceToolTip);

          TextBoxHandler = new ActualValuesView_TextBoxHandler(myCurrentParam, m_oSubDevice.strLocation, false, this);
          UML2TextBoxBorder.Child = TextBoxHandler.GetCurrentTextBoxWithUnit();
        }
        else
        {
          UML2Label.IsEnabled = false;
          UML2TextBoxBorder.IsEnabled = false;
          UML2StackPanel.Visibility = Visibility.Hidden;
        }

        MyLink = new Link(m_oSubDevice.oLink);
        MyLink.uc3GroupParamAssemblyID = 0x82;
        MyLink.uc4ParamAssemblyInstance = 2;
        MyLink.uc5ParamID = 5;

        if (null != (myCurrentParam = GetCurrentParam(MyLink)))
        {
          UML3Label.SetBinding(ContentProperty, (MultiBinding)DMB.getBindingByLink(MyLink, myCurrentParam));
          UML3Label.ToolTip = CreateLabelWithBinding(myCurrentParam.strResourceToolTip);

          TextBoxHandler = new ActualValuesView_TextBoxHandler(myCurrentParam, m_oSubDevice.strLocation, false, this);
          UML3TextBoxBorder.Child = TextBoxHandler.GetCurrentTextBoxWithUnit();
        }
        else
        {
          UML3Label.IsEnabled = false;
          UML3TextBoxBorder.IsEnabled = false;
          UML3StackPanel.Visibility = Visibility.Hidden;
        }

        // Param id 1 fills the IL rows.
        MyLink = new Link(m_oSubDevice.oLink);
        MyLink.uc3GroupParamAssemblyID = 0x82;
        MyLink.uc4ParamAssemblyInstance = 0;
        MyLink.uc5ParamID = 1;

        if (null != (myCurrentParam = GetCurrentParam(MyLink)))
        {
          IL1Label.SetBinding(ContentProperty, (MultiBinding)DMB.getBindingByLink(MyLink, myCurrentParam));
          IL1Label.ToolTip = CreateLabelWithBinding(myCurrentParam.strResourceToolTip);

          TextBoxHandler = new ActualValuesView_TextBoxHandler(myCurrentParam, m_oSubDevice.strLocation, false, this);
          IL1TextBoxBorder.Child = TextBoxHandler.GetCurrentTextBoxWithUnit();
        }
        else
        {
          IL1Label.IsEnabled = false;
          IL1TextBoxBorder.IsEnabled = false;
          IL1StackPanel.Visibility = Visibility.Hidden;
        }

        MyLink = new Link(m_oSubDevice.oLink);
        MyLink.uc3GroupParamAssemblyID = 0x82;
        MyLink.uc4ParamAssemblyInstance = 1;
        MyLink.uc5ParamID = 1;

        if (null != (myCurrentParam = GetCurrentParam(MyLink)))
        {
          IL2Label.SetBinding(ContentProperty, (MultiBinding)DMB.getBindingByLink(MyLink, myCurrentParam));
          IL2Label.ToolTip = CreateLabelWithBinding(myCurrentParam.strResourceToolTip);

          TextBoxHandler = new ActualValuesView_TextBoxHandler(myCurrentParam, m_oSubDevice.strLocation, false, this);
          IL2TextBoxBorder.Child = TextBoxHandler.GetCurrentTextBoxWithUnit();
        }
        else
        {
          IL2Label.IsEnabled = false;
          IL2TextBoxBorder.IsEnabled = false;
          IL2StackPanel.Visibility = Visibility.Hidden;
        }

        MyLink = new Link(m_oSubDevice.oLink);
        MyLink.uc3GroupParamAssemblyID = 0x82;
        MyLink.uc4ParamAssemblyInstance = 2;
        MyLink.uc5ParamID = 1;

        if (null != (myCurrentParam = GetCurrentParam(MyLink)))
        {
          IL3Label.SetBinding(ContentProperty, (MultiBinding)DMB.getBindingByLink(MyLink, myCurrentParam));
          IL3Label.ToolTip = CreateLabelWithBinding(myCurrentParam.strResourceToolTip);

          TextBoxHandler = new ActualValuesView_TextBoxHandler(myCurrentParam, m_oSubDevice.strLocation, false, this);
          IL3TextBoxBorder.Child = TextBoxHandler.GetCurrentTextBoxWithUnit();
        }
        else
        {
          IL3Label.IsEnabled = false;
          IL3TextBoxBorder.IsEnabled = false;
          IL3StackPanel.Visibility = Visibility.Hidden;
        }

        // Param id 7 fills the RL rows.
        MyLink = new Link(m_oSubDevice.oLink);
        MyLink.uc3GroupParamAssemblyID = 0x82;
        MyLink.uc4ParamAssemblyInstance = 0;
        MyLink.uc5ParamID = 7;

        if (null != (myCurrentParam = GetCurrentParam(MyLink)))
        {
          RL1Label.SetBinding(ContentProperty, (MultiBinding)DMB.getBindingByLink(MyLink, myCurrentParam));
          RL1Label.ToolTip = CreateLabelWithBinding(myCurrentParam.strResourceToolTip);

          TextBoxHandler = new ActualValuesView_TextBoxHandler(myCurrentParam, m_oSubDevice.strLocation, false, this);
          RL1TextBoxBorder.Child = TextBoxHandler.GetCurrentTextBoxWithUnit();
        }
        else
        {
          RL1Label.IsEnabled = false;
          RL1TextBoxBorder.IsEnabled = false;
          RL1StackPanel.Visibility = Visibility.Hidden;
        }

        MyLink = new Link(m_oSubDevice.oLink);
        MyLink.uc3GroupParamAssemblyID = 0x82;
        MyLink.uc4ParamAssemblyInstance = 1;
        MyLink.uc5ParamID = 7;

        if (null != (myCurrentParam = GetCurrentParam(MyLink)))
        {
          RL2Label.SetBinding(ContentProperty, (MultiBinding)DMB.getBindingByLink(MyLink, myCurrentParam));
          RL2Label.ToolTip = CreateLabelWithBinding(myCurrentParam.strResourceToolTip);

          TextBoxHandler = new ActualValuesView_TextBoxHandler(myCurrentParam, m_oSubDevice.strLocation, false, this);
          RL2TextBoxBorder.Child = TextBoxHandler.GetCurrentTextBoxWithUnit();
        }
        else
        {
          RL2Label.IsEnabled = false;
          RL2TextBoxBorder.IsEnabled = false;
          RL2StackPanel.Visibility = Visibility.Hidden;
        }

        MyLink = new Link(m_oSubDevice.oLink);
        MyLink.uc3GroupParamAssemblyID = 0x82;
        MyLink.uc4ParamAssemblyInstance = 2;
        MyLink.uc5ParamID = 7;

        if (null != (myCurrentParam = GetCurrentParam(MyLink)))
        {
          RL3Label.SetBinding(ContentProperty, (MultiBinding)DMB.getBindingByLink(MyLink, myCurrentParam));
          RL3Label.ToolTip = CreateLabelWithBinding(myCurrentParam.strResourceToolTip);

          TextBoxHandler = new ActualValuesView_TextBoxHandler(myCurrentParam, m_oSubDevice.strLocation, false, this);
          RL3TextBoxBorder.Child = TextBoxHandler.GetCurrentTextBoxWithUnit();
        }
        else
        {
          RL3Label.IsEnabled = false;
          RL3TextBoxBorder.IsEnabled = false;
          RL3StackPanel.Visibility = Visibility.Hidden;
        }

        // Param id 2 fills the PL rows, the last rows in group 0x82 before the temperature rows.
        MyLink = new Link(m_oSubDevice.oLink);
        MyLink.uc3GroupParamAssemblyID = 0x82;
        MyLink.uc4ParamAssemblyInstance = 0;
        MyLink.uc5ParamID = 2;

        if (null != (myCurrentParam = GetCurrentParam(MyLink)))
        {
          PL1Label.SetBinding(ContentProperty, (MultiBinding)DMB.getBindingByLink(MyLink, myCurrentParam));
          PL1Label.ToolTip = CreateLabelWithBinding(myCurrentParam.strResourceToolTip);

          TextBoxHandler = new ActualValuesView_TextBoxHandler(myCurrentParam, m_oSubDevice.strLocation, false, this);
          PL1TextBoxBorder.Child = TextBoxHandler.GetCurrentTextBoxWithUnit();
        }
        else
        {
          PL1Label.IsEnabled = false;
          PL1TextBoxBorder.IsEnabled = false;
          PL1StackPanel.Visibility = Visibility.Hidden;
        }

        MyLink = new Link(m_oSubDevice.oLink);
        MyLink.uc3GroupParamAssemblyID = 0x82;
        MyLink.uc4ParamAssemblyInstance = 1;
        MyLink.uc5ParamID = 2;

        if (null != (myCurrentParam = GetCurrentParam(MyLink)))
        {
          PL2Label.SetBinding(ContentProperty, (MultiBinding)DMB.getBindingByLink(MyLink, myCurrentParam));
          PL2Label.ToolTip = CreateLabelWithBinding(myCurrentParam.strResourceToolTip);

          TextBoxHandler = new ActualValuesView_TextBoxHandler(myCurrentParam, m_oSubDevice.strLocation, false, this);
          PL2TextBoxBorder.Child = TextBoxHandler.GetCurrentTextBoxWithUnit();
        }
        else
        {
          PL2Label.IsEnabled = false;
          PL2TextBoxBorder.IsEnabled = false;
          PL2StackPanel.Visibility = Visibility.Hidden;
        }

        MyLink = new Link(m_oSubDevice.oLink);
        MyLink.uc3GroupParamAssemblyID = 0x82;
        MyLink.uc4ParamAssemblyInstance = 2;
        MyLink.uc5ParamID = 2;

        if (null != (myCurrentParam = GetCurrentParam(MyLink)))
        {
          PL3Label.SetBinding(ContentProperty, (MultiBinding)DMB.getBindingByLink(MyLink, myCurrentParam));
          PL3Label.ToolTip = CreateLabelWithBinding(myCurrentParam.strResourceToolTip);

          TextBoxHandler = new ActualValuesView_TextBoxHandler(myCurrentParam, m_oSubDevice.strLocation, false, this);
          PL3TextBoxBorder.Child = TextBoxHandler.GetCurrentTextBoxWithUnit();
        }
        else
        {
          PL3Label.IsEnabled = false;
          PL3TextBoxBorder.IsEnabled = false;
          PL3StackPanel.Visibility = Visibility.Hidden;
        }

        // Group 0x80 with instance 0 serves PTotal, Out, TS, Alpha and the three message lists;
        // these differ only in param id.
        MyLink = new Link(m_oSubDevice.oLink);
        MyLink.uc3GroupParamAssemblyID = 0x80;
        MyLink.uc4ParamAssemblyInstance = 0;
        MyLink.uc5ParamID = 0;

        if (null != (myCurrentParam = GetCurrentParam(MyLink)))
        {
          PTotalLabel.SetBinding(ContentProperty, (MultiBinding)DMB.getBindingByLink(MyLink, myCurrentParam));
          PTotalLabel.ToolTip = CreateLabelWithBinding(myCurrentParam.strResourceToolTip);

          TextBoxHandler = new ActualValuesView_TextBoxHandler(myCurrentParam, m_oSubDevice.strLocation, false, this);
          PTotalTextBoxBorder.Child = TextBoxHandler.GetCurrentTextBoxWithUnit();
        }
        else
        {
          PTotalLabel.IsEnabled = false;
          PTotalTextBoxBorder.IsEnabled = false;
          PTotalStackPanel.Visibility = Visibility.Hidden;
        }

        MyLink = new Link(m_oSubDevice.oLink);
        MyLink.uc3GroupParamAssemblyID = 0x80;
        MyLink.uc4ParamAssemblyInstance = 0;
        MyLink.uc5ParamID = 3;

        if (null != (myCurrentParam = GetCurrentParam(MyLink)))
        {
          // From this row on, labels are bound to the parameter's own strResourceName through
          // LanguageHelper instead of a MultiBinding built from the link.
          OutLabel.SetBinding(ContentProperty, LanguageHelper.GetTranslatorBinding(myCurrentParam.strResourceName));
          OutLabel.ToolTip = CreateLabelWithBinding(myCurrentParam.strResourceToolTip);

          TextBoxHandler = new ActualValuesView_TextBoxHandler(myCurrentParam, m_oSubDevice.strLocation, false, this);
          OutTextBoxBorder.Child = TextBoxHandler.GetCurrentTextBoxWithUnit();
        }
        else
        {
          OutLabel.IsEnabled = false;
          OutTextBoxBorder.IsEnabled = false;
          OutStackPanel.Visibility = Visibility.Hidden;
        }

        MyLink = new Link(m_oSubDevice.oLink);
        MyLink.uc3GroupParamAssemblyID = 0x80;
        MyLink.uc4ParamAssemblyInstance = 0;
        MyLink.uc5ParamID = 2;

        if (null != (myCurrentParam = GetCurrentParam(MyLink)))
        {
          TSLabel.SetBinding(ContentProperty, LanguageHelper.GetTranslatorBinding(myCurrentParam.strResourceName));
          TSLabel.ToolTip = CreateLabelWithBinding(myCurrentParam.strResourceToolTip);

          TextBoxHandler = new ActualValuesView_TextBoxHandler(myCurrentParam, m_oSubDevice.strLocation, false, this);
          TSTextBoxBorder.Child = TextBoxHandler.GetCurrentTextBoxWithUnit();
        }
        else
        {
          TSLabel.IsEnabled = false;
          TSTextBoxBorder.IsEnabled = false;
          TSStackPanel.Visibility = Visibility.Hidden;
        }

        MyLink = new Link(m_oSubDevice.oLink);
        MyLink.uc3GroupParamAssemblyID = 0x80;
        MyLink.uc4ParamAssemblyInstance = 0;
        MyLink.uc5ParamID = 1;

        if (null != (myCurrentParam = GetCurrentParam(MyLink)))
        {
          AlphaLabel.SetBinding(ContentProperty, LanguageHelper.GetTranslatorBinding(myCurrentParam.strResourceName));

          AlphaLabel.ToolTip = CreateLabelWithBinding(myCurrentParam.strResourceToolTip);

          TextBoxHandler = new ActualValuesView_TextBoxHandler(myCurrentParam, m_oSubDevice.strLocation, false, this);
          AlphaTextBoxBorder.Child = TextBoxHandler.GetCurrentTextBoxWithUnit();
        }
        else
        {
          AlphaLabel.IsEnabled = false;
          AlphaTextBoxBorder.IsEnabled = false;
          AlphaStackPanel.Visibility = Visibility.Hidden;
        }

        // The Master row is instance 0 of group 0x52 and param id 0.
        MyLink = new Link(m_oSubDevice.oLink);
        MyLink.uc3GroupParamAssemblyID = 0x52;
        MyLink.uc4ParamAssemblyInstance = 0;
        MyLink.uc5ParamID = 0;

        if (null != (myCurrentParam = GetCurrentParam(MyLink)))
        {
          // The label and tooltip come from the ParamAssembly at this link, not from the Param,
          // and the assembly is looked up again for each use.
          MasterLabel.SetBinding(ContentProperty, LanguageHelper.GetTranslatorBinding(GetCurrentParamAssembly(MyLink).strResourceName));
          MasterLabel.ToolTip = CreateLabelWithBinding(GetCurrentParamAssembly(MyLink).strResourceToolTip);
          // This handler is kept in a field because the slider's mouse handlers detach and
          // reattach its TextBoxHandler_ParamValueChanged while a drag is in progress.
          MyMasterTextBoxHandler = new ActualValuesView_TextBoxHandler(myCurrentParam, m_oSubDevice.strLocation, true, this);
          double scale;
          // The parameter's minimum is turned into text, parsed, multiplied by ten and truncated
          // toward zero. For example, "-5.25" gives -52.5 and then -52. If the text does not
          // parse, the minimum becomes 0. The slider and the progress bar share this range.
          if (double.TryParse(myCurrentParam.ValueToStringConverter(myCurrentParam.GetMin(), false), out scale))
          {
            MasterSlider.Minimum = Math.Truncate(scale * 10);
            MasterProgressBar.Minimum = Math.Truncate(scale * 10);
          }
          else
          {
            MasterSlider.Minimum = 0;
            MasterProgressBar.Minimum = 0;
          }

          // The maximum is scaled the same way: "99.99" gives 999.9 and then 999. If the text does
          // not parse, the maximum becomes 0.
          if (double.TryParse(myCurrentParam.ValueToStringConverter(myCurrentParam.GetMax(), false), out scale))
          {
            MasterSlider.Maximum = Math.Truncate(scale * 10);
            MasterProgressBar.Maximum = Math.Truncate(scale * 10);
          }
          else
          {
            MasterSlider.Maximum = 0;
            MasterProgressBar.Maximum = 0;
          }

          // GetStartValue returns an empty string when the parameter has no value. That fails to
          // parse and leaves the slider at 0; a value of "12.34" puts it at 123.
          if (double.TryParse(GetStartValue(myCurrentParam), out scale))
          {
            MasterSlider.Value = Math.Truncate(scale * 10);
          }
          else
          {
            MasterSlider.Value = 0;
          }

          // The mouse handlers switch the slider into edit mode for the length of a drag.
          MasterSlider.PreviewMouseDown += MasterSlider_PreviewMouseDown;
          MasterSlider.PreviewMouseUp += MasterSlider_PreviewMouseUp;

          // Parameter events keep the slider in step: value changes move it, and full changes
          // recompute its range and value.
          myCurrentParam.ParamValueChanged += MasterSlider_ParamValueChanged;
          myCurrentParam.ParamAllChanged += MasterSlider_ParamAllChanged;

          MasterTextBoxBorder.Child = MyMasterTextBoxHandler.GetCurrentTextBoxWithUnit();
          // The slider rows' values are shown in bold to set them apart from the plain rows.
          MyMasterTextBoxHandler.GetCurrentTextBoxWithUnit().FontWeight = FontWeights.Bold;
        }
        else
        {
          MasterLabel.IsEnabled = false;
          MasterTextBoxBorder.IsEnabled = false;
          MasterStackPanel.Visibility = Visibility.Hidden;
        }

        MyLink = new Link(m_oSubDevice.oLink);
        // The Analog rows are group 0x51, instances 0 and 1, param id 4. As with Master, their
        // labels come from the parameter assembly.
        MyLink.uc3GroupParamAssemblyID = 0x51;
        MyLink.uc4ParamAssemblyInstance = 0;
        MyLink.uc5ParamID = 4;

        if (null != (myCurrentParam = GetCurrentParam(MyLink)))
        {
          Analog1Label.SetBinding(ContentProperty,LanguageHelper.GetTranslatorBinding(GetCurrentParamAssembly(MyLink).strResourceName));

          Analog1Label.ToolTip = CreateLabelWithBinding(GetCurrentParamAssembly(MyLink).strResourceToolTip);

          TextBoxHandler = new ActualValuesView_TextBoxHandler(myCurrentParam, m_oSubDevice.strLocation, false, this);
          Analog1TextBoxBorder.Child = TextBoxHandler.GetCurrentTextBoxWithUnit();
        }
        else
        {
          Analog1Label.IsEnabled = false;
          Analog1TextBoxBorder.IsEnabled = false;
          Analog1StackPanel.Visibility = Visibility.Hidden;
        }

        MyLink = new Link(m_oSubDevice.oLink);
        MyLink.uc3GroupParamAssemblyID = 0x51;
        MyLink.uc4ParamAssemblyInstance = 1;
        MyLink.uc5ParamID = 4;

        if (null != (myCurrentParam = GetCurrentParam(MyLink)))
        {
          Analog2Label.SetBinding(ContentProperty, LanguageHelper.GetTranslatorBinding(GetCurrentParamAssembly(MyLink).strResourceName));
          Analog2Label.ToolTip = CreateLabelWithBinding(GetCurrentParamAssembly(MyLink).strResourceToolTip);

          TextBoxHandler = new ActualValuesView_TextBoxHandler(myCurrentParam, m_oSubDevice.strLocation, false, this);
          Analog2TextBoxBorder.Child = TextBoxHandler.GetCurrentTextBoxWithUnit();
        }
        else
        {
          Analog2Label.IsEnabled = false;
          Analog2TextBoxBorder.IsEnabled = false;
          Analog2StackPanel.Visibility = Visibility.Hidden;
        }

        // Mopo
        MyLink = new Link(m_oSubDevice.oLink);
        // Mopo is instance 1 of the same group 0x52 as Master. It is wired the same way, with its
        // own slider, progress bar, edit flag and handlers.
        MyLink.uc3GroupParamAssemblyID = 0x52;
        MyLink.uc4ParamAssemblyInstance = 1;
        MyLink.uc5ParamID = 0;

        if (null != (myCurrentParam = GetCurrentParam(MyLink)))
        {
          MopoLabel.SetBinding(ContentProperty, LanguageHelper.GetTranslatorBinding(GetCurrentParamAssembly(MyLink).strResourceName));
          MopoLabel.ToolTip = CreateLabelWithBinding(GetCurrentParamAssembly(MyLink).strResourceToolTip);
          MyMopoTextBoxHandler = new ActualValuesView_TextBoxHandler(myCurrentParam, m_oSubDevice.strLocation, true, this);

          double scale;
          if (double.TryParse(myCurrentParam.ValueToStringConverter(myCurrentParam.GetMin(), false), out scale))
          {
            MopoSlider.Minimum = Math.Truncate(scale * 10);
            MopoProgressBar.Minimum = Math.Truncate(scale * 10);
          }
          else
          {
            MopoSlider.Minimum = 0;
            MopoProgressBar.Minimum = 0;
          }

          if (double.TryParse(myCurrentParam.ValueToStringConverter(myCurrentParam.GetMax(), false), out scale))
          {
            MopoSlider.Maximum = Math.Truncate(scale * 10);
            MopoProgressBar.Maximum = Math.Truncate(scale * 10);
          }
          else
          {
            MopoSlider.Maximum = 0;
            MopoProgressBar.Maximum = 0;
          }

          if (double.TryParse(GetStartValue(myCurrentParam), out scale))
          {
            MopoSlider.Value = Math.Truncate(scale * 10);
          }
          else
          {
            MopoSlider.Value = 0;
          }

          MopoSlider.PreviewMouseDown += MopoSlider_PreviewMouseDown;
          MopoSlider.PreviewMouseUp += MopoSlider_PreviewMouseUp;

          myCurrentParam.ParamValueChanged += MopoSlider_ParamValueChanged;
          myCurrentParam.ParamAllChanged += MopoSlider_ParamAllChanged;

          MopoTextBoxBorder.Child = MyMopoTextBoxHandler.GetCurrentTextBoxWithUnit();
          MyMopoTextBoxHandler.GetCurrentTextBoxWithUnit().FontWeight = FontWeights.Bold;
        }
        else
        {
          MopoLabel.IsEnabled = false;
          MopoTextBoxBorder.IsEnabled = false;
          MopoStackPanel.Visibility = Visibility.Hidden;
        }

        MyLink = new Link(m_oSubDevice.oLink);
        // The Total row is group 0x50, param id 4, labelled by the parameter's own resource name.
        MyLink.uc3GroupParamAssemblyID = 0x50;
        MyLink.uc4ParamAssemblyInstance = 0;
        MyLink.uc5ParamID = 4;

        if (null != (myCurrentParam = GetCurrentParam(MyLink)))
        {
          TotalLabel.SetBinding(ContentProperty, LanguageHelper.GetTranslatorBinding(myCurrentParam.strResourceName));
          TotalLabel.ToolTip = CreateLabelWithBinding(myCurrentParam.strResourceToolTip);

          TextBoxHandler = new ActualValuesView_TextBoxHandler(myCurrentParam, m_oSubDevice.strLocation, false, this);
          TotalTextBoxBorder.Child = TextBoxHandler.GetCurrentTextBoxWithUnit();
        }
        else
        {
          TotalLabel.IsEnabled = false;
          TotalTextBoxBorder.IsEnabled = false;
          TotalStackPanel.Visibility = Visibility.Hidden;
        }

        MyLink = new Link(m_oSubDevice.oLink);
        // Error messages are param id 7. The handler is given the ListBox to fill. Blinking starts
        // at once if messages are already present, and later changes go through
        // ErrorItemsControlHandler_MessagesChanged.
        MyLink.uc3GroupParamAssemblyID = 0x80;
        MyLink.uc4ParamAssemblyInstance = 0;
        MyLink.uc5ParamID = 7;

        if (null != (myCurrentParam = GetCurrentParam(MyLink)))
        {
          ErrorMessageLabel.SetBinding(ContentProperty, LanguageHelper.GetTranslatorBinding(myCurrentParam.strResourceName));
          ErrorMessageLabel.ToolTip = CreateLabelWithBinding(myCurrentParam.strResourceToolTip);

          MyErrorItemsControlHandler = new ActualValuesView_ItemsControlHandler(myCurrentParam, ErrorMessageListBox, this);
          MyErrorItemsControlHandler.m_eMessagesChanged += ErrorItemsControlHandler_MessagesChanged;

          if (MyErrorItemsControlHandler.AreMessagesPresent())
          {
            ErrorBlinkingStoryboard.Begin();
          }
        }
        else
        {
          // When a message parameter is absent, its label and list are disabled but stay visible,
          // unlike the value rows.
          ErrorMessageLabel.IsEnabled = false;
          ErrorMessageListBox.IsEnabled = false;
        }

        MyLink = new Link(m_oSubDevice.oLink);
        MyLink.uc3GroupParamAssemblyID = 0x80;
        MyLink.uc4ParamAssemblyInstance = 0;
        MyLink.uc5ParamID = 8;

        if (null != (myCurrentParam = GetCurrentParam(MyLink)))
        {
          StatusMessageLabel.SetBinding(ContentProperty, LanguageHelper.GetTranslatorBinding(myCurrentParam.strResourceName));
          StatusMessageLabel.ToolTip = CreateLabelWithBinding(myCurrentParam.strResourceToolTip);
          MyStatusItemsControlHandler = new ActualValuesView_ItemsControlHandler(myCurrentParam, StatusMessageListBox, this);
          MyStatusItemsControlHandler.m_eMessagesChanged += StatusItemsControlHandler_MessagesChanged;
          // Status blinking tests the raw ulValue against c_ulStatusMask instead of calling
          // AreMessagesPresent, so bits inside the mask on their own never start it.
          if ((MyStatusItemsControlHandler.GetCurrentParameter().ulValue & ~c_ulStatusMask) > 0)
          {
            StatusBlinkingStoryboard.Begin();
          }
        }
        else
        {
          StatusMessageLabel.IsEnabled = false;
          StatusMessageListBox.IsEnabled = false;
        }

        MyLink = new Link(m_oSubDevice.oLink);
        MyLink.uc3GroupParamAssemblyID = 0x80;
        MyLink.uc4ParamAssemblyInstance = 0;
        MyLink.uc5ParamID = 9;

        if (null != (myCurrentParam = GetCurrentParam(MyLink)))
        {
          MonitorMessageLabel.SetBinding(ContentProperty, LanguageHelper.GetTranslatorBinding(myCurrentParam.strResourceName));
          MonitorMessageLabel.ToolTip = CreateLabelWithBinding(myCurrentParam.strResourceToolTip);

          MyMonitorItemsControlHandler = new ActualValuesView_ItemsControlHandler(myCurrentParam, MonitorMessageListBox, this);
          MyMonitorItemsControlHandler.m_eMessagesChanged += MonitorItemsControlHandler_MessagesChanged;

          // Monitor messages are param id 9 and follow the same present-or-not blinking rule as
          // errors.
          if (MyMonitorItemsControlHandler.AreMessagesPresent())
          {
            MonitorBlinkingStoryboard.Begin();
          }
        }
        else
        {
          MonitorMessageLabel.IsEnabled = false;
          MonitorMessageListBox.IsEnabled = false;
        }

        MyLink = new Link(m_oSubDevice.oLink);
        // The temperature rows are group 0x82, param id 6, instances 0 to 2.
        MyLink.uc3GroupParamAssemblyID = 0x82;
        MyLink.uc4ParamAssemblyInstance = 0;
        MyLink.uc5ParamID = 6;

        if (null != (myCurrentParam = GetCurrentParam(MyLink)))
        {
          TL1Label.SetBinding(ContentProperty, (MultiBinding)DMB.getBindingByLink(MyLink, myCurrentParam));
          TL1Label.ToolTip = CreateLabelWithBinding(myCurrentParam.strResourceToolTip);

          // The handler is kept in a field so that cleanup can reach the parameter and remove the
          // bar's subscriptions.
          MyTemperature1TextBoxHandler = new ActualValuesView_TextBoxHandler(myCurrentParam, m_oSubDevice.strLocation, false, this);
          // The bar follows the parameter through these two handlers, which are separate from the
          // text box handler's own updates.
          myCurrentParam.ParamValueChanged += TL1ProgressBar_ParamValueChanged;
          myCurrentParam.ParamAllChanged += TL1ProgressBar_ParamAllChanged;

          TL1TextBoxBorder.Child = MyTemperature1TextBoxHandler.GetCurrentTextBoxWithUnit();
          // With a transparent background and no border, the value text blends into the
          // temperature row.
          MyTemperature1TextBoxHandler.GetCurrentTextBoxWithUnit().Background = Brushes.Transparent;
          MyTemperature1TextBoxHandler.GetCurrentTextBoxWithUnit().BorderThickness = new Thickness(0);

          // Progressbar Initialisierung
          TL1ProgressBar.Minimum = TempMin;
          TL1ProgressBar.Maximum = TempMax;

          // A direct call sets the first value and color. Its work is queued on the dispatcher, so
          // it runs only after the current build on the UI thread has finished.
          TL1ProgressBar_ParamValueChanged(this, new EventArgs());
        }
        else
        {
          // When the parameter is absent, the whole temperature grid is hidden, not just a stack
          // panel.
          TL1Label.IsEnabled = false;
          TL1ProgressBar.IsEnabled = false;
          TL1TextBoxBorder.IsEnabled = false;

          Temperature1Grid.Visibility = Visibility.Hidden;
        }

        MyLink = new Link(m_oSubDevice.oLink);
        MyLink.uc3GroupParamAssemblyID = 0x82;
        MyLink.uc4ParamAssemblyInstance = 1;
        MyLink.uc5ParamID = 6;

        if (null != (myCurrentParam = GetCurrentParam(MyLink)))
        {
          TL2Label.SetBinding(ContentProperty, (MultiBinding)DMB.getBindingByLink(MyLink, myCurrentParam));
          TL2Label.ToolTip = CreateLabelWithBinding(myCurrentParam.strResourceToolTip);

          MyTemperature2TextBoxHandler = new ActualValuesView_TextBoxHandler(myCurrentParam, m_oSubDevice.strLocation, false, this);
          myCurrentParam.ParamValueChanged += TL2ProgressBar_ParamValueChanged;
          myCurrentParam.ParamAllChanged += TL2ProgressBar_ParamAllChanged;

          TL2TextBoxBorder.Child = MyTemperature2TextBoxHandler.GetCurrentTextBoxWithUnit();
          MyTemperature2TextBoxHandler.GetCurrentTextBoxWithUnit().Background = Brushes.Transparent;
          MyTemperature2TextBoxHandler.GetCurrentTextBoxWithUnit().BorderThickness = new Thickness(0);

          // Progressbar Initialisierung
          TL2ProgressBar.Minimum = TempMin;
          TL2ProgressBar.Maximum = TempMax;

          TL2ProgressBar_ParamValueChanged(this, new EventArgs());
        }
        else
        {
          TL2Label.IsEnabled = false;
          TL2ProgressBar.IsEnabled = false;
          TL2TextBoxBorder.IsEnabled = false;

          Temperature2Grid.Visibility = Visibility.Hidden;
        }

        MyLink = new Link(m_oSubDevice.oLink);
        MyLink.uc3GroupParamAssemblyID = 0x82;
        MyLink.uc4ParamAssemblyInstance = 2;
        MyLink.uc5ParamID = 6;

        if (null != (myCurrentParam = GetCurrentParam(MyLink)))
        {
          TL3Label.SetBinding(ContentProperty, (MultiBinding)DMB.getBindingByLink(MyLink, myCurrentParam));
          TL3Label.ToolTip = CreateLabelWithBinding(myCurrentParam.strResourceToolTip);

          MyTemperature3TextBoxHandler = new ActualValuesView_TextBoxHandler(myCurrentParam, m_oSubDevice.strLocation, false, this);
          myCurrentParam.ParamValueChanged += TL3ProgressBar_ParamValueChanged;
          myCurrentParam.ParamAllChanged += TL3ProgressBar_ParamAllChanged;

          TL3TextBoxBorder.Child = MyTemperature3TextBoxHandler.GetCurrentTextBoxWithUnit();
          MyTemperature3TextBoxHandler.GetCurrentTextBoxWithUnit().Background = Brushes.Transparent;
          MyTemperature3TextBoxHandler.GetCurrentTextBoxWithUnit().BorderThickness = new Thickness(0);

          // Progressbar Initialisierung
          TL3ProgressBar.Minimum = TempMin;
          TL3ProgressBar.Maximum = TempMax;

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
    }

    /// <summary>
    /// This handler is attached only between mouse down and mouse up. It converts slider units back
    /// into a parameter value as Truncate(value) / 10 with two decimals: 123.7 becomes 123, then
    /// 12.3, then "12.30", using the current culture's separator. The result is passed to the row's
    /// text box through WriteParamFromOutsideControl.
    /// </summary>
    private void MasterSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
      if (MasterSliderEditMode)
      {
        ((TextBoxWithUnit)MasterTextBoxBorder.Child).WriteParamFromOutsideControl(String.Format("{0:F2}", Math.Truncate(MasterSlider.Value) / 10));
      }
    }

    /// <summary>
    /// Attaches ValueChanged and detaches both the text box's and the slider's parameter value
    /// handlers. Parameter updates during the drag then neither overwrite the text box nor move the
    /// slider under the mouse. Finally it sets edit mode.
    /// </summary>
    private void MasterSlider_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      MasterSlider.ValueChanged += MasterSlider_ValueChanged;
      MyMasterTextBoxHandler.GetCurrentParameter().ParamValueChanged -= MyMasterTextBoxHandler.TextBoxHandler_ParamValueChanged;
      MyMasterTextBoxHandler.GetCurrentParameter().ParamValueChanged -= MasterSlider_ParamValueChanged;
      MasterSliderEditMode = true;
    }

    /// <summary>
    /// Undoes mouse down in reverse. The flag is cleared before the two direct calls, because
    /// MasterSlider_ParamValueChanged does nothing while it is set. The calls then bring the text
    /// box and slider back in line with the parameter's current value, since updates were not
    /// delivered during the drag.
    /// </summary>
    private void MasterSlider_PreviewMouseUp(object sender, MouseButtonEventArgs e)
    {
      MasterSlider.ValueChanged -= MasterSlider_ValueChanged;
      MyMasterTextBoxHandler.GetCurrentParameter().ParamValueChanged += MyMasterTextBoxHandler.TextBoxHandler_ParamValueChanged;
      MyMasterTextBoxHandler.GetCurrentParameter().ParamValueChanged += MasterSlider_ParamValueChanged;
      MasterSliderEditMode = false;
      MyMasterTextBoxHandler.TextBoxHandler_ParamValueChanged(this, new EventArgs());
      MasterSlider_ParamValueChanged(this, new EventArgs());

    }

    /// <summary>
    /// Marks every key press on the slider as handled, so only mouse drags, which go through edit
    /// mode, can change its value.
    /// </summary>
    private void MasterSlider_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      e.Handled = true;
    }

    /// <summary>
    /// Recomputes the slider and progress bar range and the slider value the same way building
    /// does. A new thread only queues the work on this control's Dispatcher, so all control access
    /// happens on the UI thread and the event may be raised from any thread. The catch covers
    /// creating and starting the thread, not the queued work.
    /// </summary>
    private void MasterSlider_ParamAllChanged(object sender, EventArgs e)
    {
      try
      {
        Thread MasterSliderThread = new Thread(() =>
        {
          Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                   {
                     Param myParam = MyMasterTextBoxHandler.GetCurrentParameter();
                     double scale;
                     if (double.TryParse(myParam.ValueToStringConverter(myParam.GetMin(), false), out scale))
                     {
                       MasterSlider.Minimum = Math.Truncate(scale * 10);
                       MasterProgressBar.Minimum = Math.Truncate(scale * 10);
                     }
                     else
                     {
                       MasterSlider.Minimum = 0;
                       MasterProgressBar.Minimum = 0;
                     }

                     if (double.TryParse(myParam.ValueToStringConverter(myParam.GetMax(), false), out scale))
                     {
                       MasterSlider.Maximum = Math.Truncate(scale * 10);
                       MasterProgressBar.Maximum = Math.Truncate(scale * 10);
                     }
                     else
                     {
                       MasterSlider.Maximum = 0;
                       MasterProgressBar.Maximum = 0;
                     }

                     if (double.TryParse(GetStartValue(myParam), out scale))
                     {
                       MasterSlider.Value = Math.Truncate(scale * 10);
                     }
                     else
                     {
                       MasterSlider.Value = 0;
                     }
                   }));
        })
        { Name = "MasterSlider_00_AllChangedThread" };

        MasterSliderThread.Start();
      }
      catch (Exception oException)
      {
        Console.WriteLine("WPFClient: ActualValuesViewStaticContent_00 (Type:MasterSlider) Exception: " + oException.Message);
      }
    }

    /// <summary>
    /// Does nothing in edit mode, checked when the event arrives. Otherwise it queues an update
    /// that parses the parameter's string and sets the slider to ten times that value without
    /// truncating, so "12.34" gives 123.4, which the Slider clamps to its range. If parsing fails,
    /// the slider keeps its old value.
    /// </summary>
    private void MasterSlider_ParamValueChanged(object sender, EventArgs e)
    {
      if (!MasterSliderEditMode)
      {
        try
        {
          Thread MasterSliderThread = new Thread(() =>
                     {
                       Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                       {
                         double scale;
                         if (double.TryParse(MyMasterTextBoxHandler.GetCurrentParameter().ValueToStringConverter(true), out scale))
                         {
                           MasterSlider.Value = scale*10;
                         }
                       }));
                     })
          { Name = "MasterSlider_00_ValueChangedThread" };

          MasterSliderThread.Start();
        }
        catch (Exception oException)
        {
          Console.WriteLine("WPFClient: ActualValuesViewStaticContent_00 (Type:MasterSlider) Exception: " + oException.Message);
        }
      }
    }

    /// <summary>
    /// Mopo counterpart of MasterSlider_ValueChanged with the same scaling: 45.6 in slider units
    /// writes "4.50".
    /// </summary>
    private void MopoSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
      if (MopoSliderEditMode)
      {
        ((TextBoxWithUnit)MopoTextBoxBorder.Child).WriteParamFromOutsideControl(String.Format("{0:F2}", Math.Truncate(MopoSlider.Value) / 10));
      }
    }

    /// <summary>
    /// Same swap as the Master mouse down, applied to the Mopo text box handler, slider handler and
    /// flag.
    /// </summary>
    private void MopoSlider_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      MopoSlider.ValueChanged += MopoSlider_ValueChanged;
      MyMopoTextBoxHandler.GetCurrentParameter().ParamValueChanged -= MyMopoTextBoxHandler.TextBoxHandler_ParamValueChanged;
      MyMopoTextBoxHandler.GetCurrentParameter().ParamValueChanged -= MopoSlider_ParamValueChanged;
      MopoSliderEditMode = true;
    }

    /// <summary>
    /// Reattaches the Mopo handlers, clears the flag, and then resyncs the text box and slider with
    /// the parameter, in the same order as for Master.
    /// </summary>
    private void MopoSlider_PreviewMouseUp(object sender, MouseButtonEventArgs e)
    {
      MopoSlider.ValueChanged -= MopoSlider_ValueChanged;
      MyMopoTextBoxHandler.GetCurrentParameter().ParamValueChanged += MyMopoTextBoxHandler.TextBoxHandler_ParamValueChanged;
      MyMopoTextBoxHandler.GetCurrentParameter().ParamValueChanged += MopoSlider_ParamValueChanged;
      MopoSliderEditMode = false;
      MyMopoTextBoxHandler.TextBoxHandler_ParamValueChanged(this, new EventArgs());
      MopoSlider_ParamValueChanged(this, new EventArgs());
    }

    /// <summary>
    /// Blocks keyboard input on the Mopo slider in the same way as for Master.
    /// </summary>
    private void MopoSlider_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      e.Handled = true;
    }

    /// <summary>
    /// Rebuilds the Mopo range and value on the UI thread through a short-lived thread that only
    /// queues the work.
    /// </summary>
    private void MopoSlider_ParamAllChanged(object sender, EventArgs e)
    {
      try
      {
        Thread MopoSliderThread = new Thread(() =>
        {
          Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
               {
                 Param myParam = MyMopoTextBoxHandler.GetCurrentParameter();
                 double scale;
                 if (double.TryParse(myParam.ValueToStringConverter(myParam.GetMin(), false), out scale))
                 {
                   MopoSlider.Minimum = Math.Truncate(scale * 10);
                   MopoProgressBar.Minimum = Math.Truncate(scale * 10);
                 }
                 else
                 {
                   MopoSlider.Minimum = 0;
                   MopoProgressBar.Minimum = 0;
                 }

                 if (double.TryParse(myParam.ValueToStringConverter(myParam.GetMax(), false), out scale))
                 {
                   MopoSlider.Maximum = Math.Truncate(scale * 10);
                   MopoProgressBar.Maximum = Math.Truncate(scale * 10);
                 }
                 else
                 {
                   MopoSlider.Maximum = 0;
                   MopoProgressBar.Maximum = 0;
                 }

                 if (double.TryParse(GetStartValue(myParam), out scale))
                 {
                   MopoSlider.Value = Math.Truncate(scale * 10);
                 }
                 else
                 {
                   MopoSlider.Value = 0;
                 }
               }));
        })
        { Name = "MopoSlider_00_AllChangedThread" };

        MopoSliderThread.Start();
      }
      catch (Exception oException)
      {
        Console.WriteLine("WPFClient: ActualValuesViewStaticContent_00 (Type:MopoSlider) Exception: " + oException.Message);
      }
    }

    /// <summary>
    /// Moves the Mopo slider to ten times the parameter's parsed value unless a drag is in
    /// progress. A value that does not parse leaves the slider unchanged.
    /// </summary>
    private void MopoSlider_ParamValueChanged(object sender, EventArgs e)
    {
      if (!MopoSliderEditMode)
      {
        try
        {
          Thread MopoSliderThread = new Thread(() =>
                     {
                       Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                       {
                         double scale;
                         if (double.TryParse(MyMopoTextBoxHandler.GetCurrentParameter().ValueToStringConverter(true), out scale))
                         {
                           MopoSlider.Value = scale * 10;
                         }
                       }));
                     })
          { Name = "MopoSlider_00_ValueChangedThread" };

          MopoSliderThread.Start();
        }
        catch (Exception oException)
        {
          Console.WriteLine("WPFClient: ActualValuesViewStaticContent_00 (Type:MopoSlider) Exception: " + oException.Message);
        }
      }
    }

    /// <summary>
    /// The sender must be an ActualValuesView_ItemsControlHandler, since it is cast to one. Begin
    /// restarts the storyboard from the start, and Stop ends it when the list has no messages.
    /// </summary>
    private void ErrorItemsControlHandler_MessagesChanged(object sender, EventArgs e)
    {
      if (((ActualValuesView_ItemsControlHandler)sender).AreMessagesPresent())
      {
        ErrorBlinkingStoryboard.Begin();
      }
      else
      {
        ErrorBlinkingStoryboard.Stop();
      }
    }

    /// <summary>
    /// Uses the same masked test as building: any set bit outside c_ulStatusMask keeps the status
    /// storyboard running, and none stops it.
    /// </summary>
    private void StatusItemsControlHandler_MessagesChanged(object sender, EventArgs e)
    {
      if ((((ActualValuesView_ItemsControlHandler)sender).GetCurrentParameter().ulValue & ~c_ulStatusMask) > 0)
      {
        StatusBlinkingStoryboard.Begin();
      }
      else
      {
        StatusBlinkingStoryboard.Stop();
      }
    }

    /// <summary>
    /// The monitor list blinks exactly while its handler reports messages.
    /// </summary>
    private void MonitorItemsControlHandler_MessagesChanged(object sender, EventArgs e)
    {
      if (((ActualValuesView_ItemsControlHandler)sender).AreMessagesPresent())
      {
        MonitorBlinkingStoryboard.Begin();
      }
      else
      {
        MonitorBlinkingStoryboard.Stop();
      }
    }

    /// <summary>
    /// Resets the fixed range, then reapplies value and color by calling the value handler, which
    /// queues a second dispatcher action of its own.
    /// </summary>
    private void TL1ProgressBar_ParamAllChanged(object sender, EventArgs e)
    {
      try
      {
        Thread TL1ProgressBarThread = new Thread(() =>
        {
          Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
               {
                 Param myParam = MyTemperature1TextBoxHandler.GetCurrentParameter();
                 TL1ProgressBar.Minimum = TempMin;
                 TL1ProgressBar.Maximum = TempMax;
                 TL1ProgressBar_ParamValueChanged(this, new EventArgs());
               }));
        })
        { Name = "TL1ProgressBar_00_AllChangedThread" };

        TL1ProgressBarThread.Start();
      }
      catch (Exception oException)
      {
        Console.WriteLine("WPFClient: ActualValuesViewStaticContent_00 (Type:TL1ProgressBar) Exception: " + oException.Message);
      }
    }

    /// <summary>
    /// Reads the displayed text of the row's text box, not the parameter. It parses that text, sets
    /// the bar (clamped to -10..120), and picks a half-transparent foreground by band. Text that
    /// does not parse gives 0, which is blue.
    /// </summary>
    private void TL1ProgressBar_ParamValueChanged(object sender, EventArgs e)
    {
      try
      {
        Thread TL1ProgressBarThread = new Thread(() =>
        {
          Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
          {
            double scale;
            if (double.TryParse(((TextBoxWithUnit)TL1TextBoxBorder.Child).ParamTextBox.Text, out scale))
            {
              TL1ProgressBar.Value = scale;
            }
            else
            {
              TL1ProgressBar.Value = 0;
            }


            // The comparisons use Value after the ProgressBar has clamped it. Text "130" becomes
            // 120 and shows red, "-20" becomes -10 and shows blue, "90" shows green, and "95.5"
            // shows yellow.
            if (TL1ProgressBar.Value <= FirstTempBorder)
            {
              // A new brush is made for each update, with opacity 0.5, and the text box background
              // is set back to transparent in every band.
              SolidColorBrush aSolidColorBrush = new SolidColorBrush(Colors.Blue);
              aSolidColorBrush.Opacity = 0.5;
              TL1ProgressBar.Foreground = aSolidColorBrush;
              ((TextBoxWithUnit)TL1TextBoxBorder.Child).Background = Brushes.Transparent;
            }
            else if (TL1ProgressBar.Value > FirstTempBorder && TL1ProgressBar.Value <= SecondTempBorder)
            {
              SolidColorBrush aSolidColorBrush = new SolidColorBrush(Colors.Green);
              aSolidColorBrush.Opacity = 0.5;
              TL1ProgressBar.Foreground = aSolidColorBrush;
              ((TextBoxWithUnit)TL1TextBoxBorder.Child).Background = Brushes.Transparent;
            }
            else if (TL1ProgressBar.Value > SecondTempBorder && TL1ProgressBar.Value <= ThirdTempBorder)
            {
              SolidColorBrush aSolidColorBrush = new SolidColorBrush(Colors.Yellow);
              aSolidColorBrush.Opacity = 0.5;
              TL1ProgressBar.Foreground = aSolidColorBrush;
              ((TextBoxWithUnit)TL1TextBoxBorder.Child).Background = Brushes.Transparent;
            }
            else if (TL1ProgressBar.Value > ThirdTempBorder)
            {
              SolidColorBrush aSolidColorBrush = new SolidColorBrush(Colors.Red);
              aSolidColorBrush.Opacity = 0.5;
              TL1ProgressBar.Foreground = aSolidColorBrush;
              ((TextBoxWithUnit)TL1TextBoxBorder.Child).Background = Brushes.Transparent;
            }
          }));
        })
        { Name = "TL1ProgressBar_00_ValueChangedThread" };

        TL1ProgressBarThread.Start();
      }
      catch (Exception oException)
      {
        Console.WriteLine("WPFClient: ActualValuesViewStaticContent_00 (Type:TL1ProgressBar) Exception: " + oException.Message);
      }
    }

    /// <summary>
    /// Second temperature row; the same reset-then-reapply sequence as the first.
    /// </summary>
    private void TL2ProgressBar_ParamAllChanged(object sender, EventArgs e)
    {
      try
      {
        Thread TL2ProgressBarThread = new Thread(() =>
        {
          Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
               {
                 Param myParam = MyTemperature2TextBoxHandler.GetCurrentParameter();
                 TL2ProgressBar.Minimum = TempMin;
                 TL2ProgressBar.Maximum = TempMax;
                 TL2ProgressBar_ParamValueChanged(this, new EventArgs());
               }));
        })
        { Name = "TL2ProgressBar_00_AllChangedThread" };

        TL2ProgressBarThread.Start();
      }
      catch (Exception oException)
      {
        Console.WriteLine("WPFClient: ActualValuesViewStaticContent_00 (Type:TL2ProgressBar) Exception: " + oException.Message);
      }
    }

    /// <summary>
    /// Second temperature row; the same text parsing, clamping and color bands as the first.
    /// </summary>
    private void TL2ProgressBar_ParamValueChanged(object sender, EventArgs e)
    {
      try
      {
        Thread TL2ProgressBarThread = new Thread(() =>
        {
          Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
          {
            double scale;
            if (double.TryParse(((TextBoxWithUnit)TL2TextBoxBorder.Child).ParamTextBox.Text, out scale))
            {
              TL2ProgressBar.Value = scale;
            }
            else
            {
              TL2ProgressBar.Value = 0;
            }

            if (TL2ProgressBar.Value <= FirstTempBorder)
            {
              SolidColorBrush aSolidColorBrush = new SolidColorBrush(Colors.Blue);
              aSolidColorBrush.Opacity = 0.5;
              TL2ProgressBar.Foreground = aSolidColorBrush;
              ((TextBoxWithUnit)TL2TextBoxBorder.Child).Background = Brushes.Transparent;
            }
            else if (TL2ProgressBar.Value > FirstTempBorder && TL2ProgressBar.Value <= SecondTempBorder)
            {
              SolidColorBrush aSolidColorBrush = new SolidColorBrush(Colors.Green);
              aSolidColorBrush.Opacity = 0.5;
              TL2ProgressBar.Foreground = aSolidColorBrush;
              ((TextBoxWithUnit)TL2TextBoxBorder.Child).Background = Brushes.Transparent;
            }
            else if (TL2ProgressBar.Value > SecondTempBorder && TL2ProgressBar.Value <= ThirdTempBorder)
            {
              SolidColorBrush aSolidColorBrush = new SolidColorBrush(Colors.Yellow);
              aSolidColorBrush.Opacity = 0.5;
              TL2ProgressBar.Foreground = aSolidColorBrush;
              ((TextBoxWithUnit)TL2TextBoxBorder.Child).Background = Brushes.Transparent;
            }
            else if (TL2ProgressBar.Value > ThirdTempBorder)
            {
              SolidColorBrush aSolidColorBrush = new SolidColorBrush(Colors.Red);
              aSolidColorBrush.Opacity = 0.5;
              TL2ProgressBar.Foreground = aSolidColorBrush;
              ((TextBoxWithUnit)TL2TextBoxBorder.Child).Background = Brushes.Transparent;
            }
          }));
        })
        { Name = "TL2ProgressBar_00_ValueChangedThread" };

        TL2ProgressBarThread.Start();
      }
      catch (Exception oException)
      {
        Console.WriteLine("WPFClient: ActualValuesViewStaticContent_00 (Type:TL2ProgressBar) Exception: " + oException.Message);
      }
    }

    /// <summary>
    /// Third temperature row; the same reset-then-reapply sequence as the first.
    /// </summary>
    private void TL3ProgressBar_ParamAllChanged(object sender, EventArgs e)
    {
      try
      {
        Thread TL3ProgressBarThread = new Thread(() =>
        {
          Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
               {
                 Param myParam = MyTemperature3TextBoxHandler.GetCurrentParameter();
                 TL3ProgressBar.Minimum = TempMin;
                 TL3ProgressBar.Maximum = TempMax;
                 TL3ProgressBar_ParamValueChanged(this, new EventArgs());
               }));
        })
        { Name = "TL3ProgressBar_00_AllChangedThread" };

        TL3ProgressBarThread.Start();
      }
      catch (Exception oException)
      {
        Console.WriteLine("WPFClient: ActualValuesViewStaticContent_00 (Type:TL3ProgressBar) Exception: " + oException.Message);
      }
    }

    /// <summary>
    /// Third temperature row; the same text parsing, clamping and color bands as the first.
    /// </summary>
    private void TL3ProgressBar_ParamValueChanged(object sender, EventArgs e)
    {
      try
      {
        Thread TL3ProgressBarThread = new Thread(() =>
        {
          Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
          {
            double scale;

            if (double.TryParse(((TextBoxWithUnit)TL3TextBoxBorder.Child).ParamTextBox.Text, out scale))
            {
              TL3ProgressBar.Value = scale;
            } else
            {
              TL3ProgressBar.Value = 0;
            }

            if (TL3ProgressBar.Value <= FirstTempBorder)
            {
              SolidColorBrush aSolidColorBrush = new SolidColorBrush(Colors.Blue);
              aSolidColorBrush.Opacity = 0.5;
              TL3ProgressBar.Foreground = aSolidColorBrush;
              ((TextBoxWithUnit)TL3TextBoxBorder.Child).Background = Brushes.Transparent;
            }
            else if (TL3ProgressBar.Value > FirstTempBorder && TL3ProgressBar.Value <= SecondTempBorder)
            {
              SolidColorBrush aSolidColorBrush = new SolidColorBrush(Colors.Green);
              aSolidColorBrush.Opacity = 0.5;
              TL3ProgressBar.Foreground = aSolidColorBrush;
              ((TextBoxWithUnit)TL3TextBoxBorder.Child).Background = Brushes.Transparent;
            }
            else if (TL3ProgressBar.Value > SecondTempBorder && TL3ProgressBar.Value <= ThirdTempBorder)
            {
              SolidColorBrush aSolidColorBrush = new SolidColorBrush(Colors.Yellow);
              aSolidColorBrush.Opacity = 0.5;
              TL3ProgressBar.Foreground = aSolidColorBrush;
              ((TextBoxWithUnit)TL3TextBoxBorder.Child).Background = Brushes.Transparent;
            }
            else if (TL3ProgressBar.Value > ThirdTempBorder)
            {
              SolidColorBrush aSolidColorBrush = new SolidColorBrush(Colors.Red);
              aSolidColorBrush.Opacity = 0.5;
              TL3ProgressBar.Foreground = aSolidColorBrush;
              ((TextBoxWithUnit)TL3TextBoxBorder.Child).Background = Brushes.Transparent;
            }
          }));
        })
        { Name = "TL3ProgressBar_00_ValueChangedThread" };

        TL3ProgressBarThread.Start();
      }
      catch (Exception oException)
      {
        Console.WriteLine("WPFClient: ActualValuesViewStaticContent_00 (Type:TL3ProgressBar) Exception: " + oException.Message);
      }
    }

    /// <summary>
    /// Looks up the parameter assembly at the link through App.MyModelAccess for the sub-device's
    /// location; its names serve as labels for the Master, Analog and Mopo rows.
    /// </summary>
    private ParamAssembly GetCurrentParamAssembly(Link mySubDeviceLink)
    {
      return App.MyModelAccess.GetParamAssembly(m_oSubDevice.strLocation, mySubDeviceLink);
    }
    /// <summary>
    /// Looks up the parameter at the link for the sub-device's location; a null result makes the
    /// caller disable the row.
    /// </summary>
    private Param GetCurrentParam(Link mySubDeviceLink)
    {
      return App.MyModelAccess.GetParam(m_oSubDevice.strLocation, mySubDeviceLink);
    }

    /// <summary>
    /// Gives an empty string when the parameter has no value. Callers pass the result to
    /// double.TryParse, so that case ends up as 0.
    /// </summary>
    private string GetStartValue(Param myParam)
    {
      return myParam.GetValue() != null ? myParam.ValueToStringConverter(true) : "";
    }

    /// <summary>
    /// Static helper that builds a tooltip Label whose content is bound through LanguageHelper's
    /// translator binding instead of holding a fixed string.
    /// </summary>
    private static Label CreateLabelWithBinding(string myStringToTranslate)
    {
      Label aLabel = new Label();
      aLabel.SetBinding(ContentProperty, LanguageHelper.GetTranslatorBinding(myStringToTranslate));

      return aLabel;
    }

    /// <summary>
    /// Raised first thing in cleanup with this control as sender. Listeners are managed only
    /// through CleanUpAdd and CleanUpSub.
    /// </summary>
    private event EventHandler m_eCleanUp;
    /// <summary>
    /// Adds a cleanup listener; a null handler is ignored.
    /// </summary>
    public void CleanUpAdd(EventHandler oEventHandler)
    {
      if (oEventHandler != null)
      {
        this.m_eCleanUp += oEventHandler;
      }
    }
    /// <summary>
    /// Removes a cleanup listener; a null handler is ignored, and removing one that was never added
    /// has no effect.
    /// </summary>
    public void CleanUpSub(EventHandler oEventHandler)
    {
      if (oEventHandler != null)
      {
        this.m_eCleanUp -= oEventHandler;
      }
    }
  }
}
