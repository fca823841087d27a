/*
 * Shows the current connection as the root of a WPF tree, with one child per location from the
 * model, the device at that location beneath it, and a fixed set of option entries beneath each
 * device, and runs device commands from a shared context menu. Model notifications (selected
 * ModelChanged messages, and value changes of two parameters per device) start a short thread that
 * hands UpdatePortList to the UI dispatcher. UpdatePortList first prunes port items the model no
 * longer lists, then finds or adds each port item and reconciles its device through
 * UpdateDeviceList, which removes stale device items and refreshes options, label and icon of the
 * rest. Each tree item's Content holds the model object it shows, and both the rebuild code and
 * the menu handlers read the Location or Device back from it. Removing a device item closes the
 * view object held by each of its option entries and detaches the parameter handlers that
 * UpdateDeviceOptions attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Threading;
using System.ComponentModel;

using GartarioWCFLibrary.Model;
using WelriRix.Language;

namespace WelriRix
{
    /// <summary>
    /// Interaction logic for PortExplorer.xaml
    /// </summary>
    public partial class PortExplorerHandler : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Root item of the tree, set once in the constructor; every port item is a direct child of
        /// it, and UpdatePortList and UpdatePortListRemoveOld walk its Items.
        /// </summary>
        private TreeViewItem m_oRootItem = null;
        /// <summary>
        /// Builds the root item, hides developer-only context menu entries when the developer
        /// switch is off, and subscribes to model changes. No port items are created here; they
        /// appear only when UpdatePortList runs.
        /// </summary>
        public PortExplorerHandler()
        {
            InitializeComponent();

            // The root carries null Content. Only its children are compared with the location
            // list, so that null is never cast to Location.
            ImageTreeViewItem oRootTreeViewItem = new ImageTreeViewItem(24, 24, null);
            oRootTreeViewItem.Text = App.MyConnectionHandler.GetCurrentConnectionAdress();
            
            BitmapImage oComputerMediaImage = new BitmapImage();
            oComputerMediaImage.BeginInit();
            oComputerMediaImage.UriSource = new Uri("pack://application:,,,/Resources/Icons/Computer.png");
            oComputerMediaImage.EndInit();

            oRootTreeViewItem.IsExpanded = true;
            oRootTreeViewItem.SelectedImage = oComputerMediaImage;
            oRootTreeViewItem.Margin = new Thickness(5.0, 5.0, 0.0, 0.0);

            PortExplorerTreeView.Items.Add(oRootTreeViewItem);

            // The root was the first and only item added, so Items[0] is that same item.
            m_oRootItem = (TreeViewItem)PortExplorerTreeView.Items[0];
            
            // The context menu is a single resource instance that AddDeviceToList also hands to
            // every device item, so collapsing entries here hides them for all devices.
            // PortExplorerTreeView_ContextMenuOpening skips collapsed entries, so they are never
            // re-enabled there.
            if (!App.DeveloperVersionSwitch)
            {
                ContextMenu oContextMenu = PortExplorerTreeView.Resources["PortExplorerSubDeviceContextMenu"] as ContextMenu;
                // The loop casts every entry to MenuItem, so this menu resource must hold only
                // MenuItem entries or the cast throws.
                foreach (MenuItem oMenuItem in oContextMenu.Items)
                {
                    switch (oMenuItem.Name)
                    {
                        case "ContextMenuLoadDefault":
                            oMenuItem.Visibility = Visibility.Collapsed;
                            break;
                        case "ContextMenuSaveFactory":
                            oMenuItem.Visibility = Visibility.Collapsed;
                            break;
                        case "ContextMenuRegulatorOn":
                            oMenuItem.Visibility = Visibility.Collapsed;
                            break;
                        case "ContextMenuRegulatorOff":
                            oMenuItem.Visibility = Visibility.Collapsed;
                            break;
                        case "ContextMenuStartHwTest":
                            oMenuItem.Visibility = Visibility.Collapsed;
                            break;
                    }
                }
            }
            // Only a fixed set of info strings in the handler leads to a tree rebuild; every other
            // model change is ignored.
            App.MyModelAccess.ModelChanged += new EventHandler(ModelAccess_ModelChanged);
        }

        /// <summary>
        /// The arguments are cast with "as", so they must be the library's MyEventArgs; any other
        /// type leaves oMyEventArgs null and reading strInfo throws.
        /// </summary>
        private void ModelAccess_ModelChanged(object Sender, EventArgs oEventArgs)
        {
            GartarioWCFLibrary.ExternalController.ModelAccess.MyEventArgs oMyEventArgs = oEventArgs as GartarioWCFLibrary.ExternalController.ModelAccess.MyEventArgs;
            if(oMyEventArgs.strInfo == "Disconnect from Server" || oMyEventArgs.strInfo == "Port added" || oMyEventArgs.strInfo == "Port removed" || oMyEventArgs.strInfo == "Device refreshed" || oMyEventArgs.strInfo == "SubDevice refreshed" || oMyEventArgs.strInfo == "SubDevice Clear Flags changed")
            {
                // A short named thread does nothing but a synchronous Dispatcher.Invoke.
                // UpdatePortList therefore runs on the UI thread that owns the tree items, while
                // the thread raising ModelChanged returns without waiting for the rebuild.
                new Thread((ThreadStart)(() =>
                {
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Action)this.UpdatePortList);
                })) { Name = "WPFClient:PortExplorer UpdatePortListThread" }.Start();
            }
        }
    
        /// <summary>
        /// Must run on the UI thread, because it adds and removes tree items. Stale ports are
        /// removed before new ones are matched, so the search below only sees ports the model still
        /// lists. Each remaining location is matched to an existing port item or gets a new one,
        /// and its device subtree is then reconciled.
        /// </summary>
        public void UpdatePortList()
        {
            LocationList oLocationList = null;

            // Get Ports
            oLocationList = App.MyModelAccess.GetLocationList();

            // Remove old Ports
            UpdatePortListRemoveOld(oLocationList);

            // After pruning, an empty location list leaves only the root, and nothing more is
            // done.
            if (oLocationList.listLocation.Count == 0)
                return;

            // Add new Ports
            foreach (Location oPort in oLocationList.listLocation)
            {
                // Locations whose strLocation contains a backslash are skipped here and never get
                // a port item of their own.
                if (!oPort.strLocation.Contains("\\"))
                {
                    bool bPortIsExist = false;
                    ImageTreeViewItem oPortImageTreeViewItem = null;
                    // With no port items yet the search is skipped; both the empty-root branch and
                    // the not-found branch add a new port item and then fill its device.
                    if (m_oRootItem.Items.Count != 0)
                    {
                        // Every child of the root is cast to ImageTreeViewItem; this holds because
                        // port items are only created by AddPortToList.
                        foreach (ImageTreeViewItem oImageTreeViewItem in m_oRootItem.Items)
                        {
                            // Matching uses the == operator of Location, while
                            // UpdatePortListRemoveOld uses List.Contains, which goes through
                            // Equals. Both must agree on what counts as the same port, or an item
                            // could be both kept and added a second time.
                            if (oPort == oImageTreeViewItem.Content as Location)
                            {
                                bPortIsExist = true;
                                oPortImageTreeViewItem = oImageTreeViewItem;
                                break;
                            }
                        }
                        if (bPortIsExist && oPortImageTreeViewItem != null)
                        {
                            // The fresh Location replaces the old Content, so the next removal
                            // check and the context menu handlers read the current model object.
                            oPortImageTreeViewItem.Content = oPort;
                            UpdateDeviceList(oPortImageTreeViewItem, oPort);
                        }
                        else
                        {
                            oPortImageTreeViewItem = AddPortToList(oPort, m_oRootItem);
                            UpdateDeviceList(oPortImageTreeViewItem, oPort);
                        }
                    }
                    else
                    {
                        oPortImageTreeViewItem = AddPortToList(oPort, m_oRootItem);
                        UpdateDeviceList(oPortImageTreeViewItem, oPort);
                    }
                }
            }
        }

        /// <summary>
        /// Walks the root's children from the last index down to 0, so removing an item never
        /// shifts an item that has not been visited yet. For example, with three port items and
        /// only two still listed, it checks indexes 2, 1 and 0 and removes just the unlisted one.
        /// </summary>
        public void UpdatePortListRemoveOld(GartarioWCFLibrary.Model.LocationList oLocationList)
        {
            for (int iTree = m_oRootItem.Items.Count - 1; iTree >= 0; iTree = iTree - 1)
            {
                ImageTreeViewItem oCompItem = (ImageTreeViewItem)m_oRootItem.Items[iTree];
                // if not found remove it
                if (!oLocationList.listLocation.Contains((Location)oCompItem.Content))
                {
                    // An empty device list makes UpdateDeviceListRomoveOld drop every device under
                    // this port. This closes their option views and detaches their parameter
                    // handlers before the port item itself is removed.
                    List<GartarioWCFLibrary.Model.Device> listDevice = new List<Device>();
                    UpdateDeviceListRomoveOld(oCompItem, listDevice);
                    m_oRootItem.Items.Remove(oCompItem);
                }
            }
        }

        /// <summary>
        /// A location holds at most one device (oLocation.oDevice), so the wanted list has one
        /// entry or none. When oDevice is null, the removal step clears every device item under the
        /// port and the method returns without adding anything.
        /// </summary>
        public void UpdateDeviceList(ImageTreeViewItem oPortItem, Location oLocation)
        {
            Device oDevice = null;
            List<GartarioWCFLibrary.Model.Device> listDeviceNew = new List<Device>();

            oDevice = oLocation.oDevice;
            if (oDevice != null)
            {
                listDeviceNew.Add(oDevice);
            }
            // first ... remove old
            UpdateDeviceListRomoveOld(oPortItem, listDeviceNew);
            
            // second ... add new
            if (listDeviceNew.Count == 0)
                return;
            UpdateDeviceListAddNew(oPortItem, listDeviceNew);
        }

        /// <summary>
        /// For each device, the child whose Content equals it is reused, or a new child is created.
        /// Then its option entries, label and tooltip, and icon are refreshed in that order.
        /// oDeviceItem is reassigned in every pass by one of the two branches, so it never carries
        /// a previous device's item.
        /// </summary>
        public void UpdateDeviceListAddNew(ImageTreeViewItem oPortItem, List<Device> listDevice)
        {
            bool bSubDeviceExisting = false;
            ImageTreeViewItem oDeviceItem = null;
            foreach (Device oDevice in listDevice)
            {
                bSubDeviceExisting = false;
                foreach (ImageTreeViewItem oItem in oPortItem.Items)
                {
                    // already existing .. update
                    if (oItem.Content as Device == oDevice)
                    {
                        bSubDeviceExisting = true;
                        oDeviceItem = oItem;
                        break;
                    }
                }
                // if not existing add item to tree
                if (!bSubDeviceExisting)
                {
                    oDeviceItem = AddDeviceToList(oDevice, oPortItem);
                }
                if (oDeviceItem != null)
                {
                    UpdateDeviceOptions(oDeviceItem);
                    UpdateDeviceInfo(oDeviceItem);
                    UpdateDeviceBitmap(oDeviceItem);
                }
            } // foreach SubDevice
        }

        /// <summary>
        /// Sets the item text to the device name. When the name is empty, it falls back to the
        /// localized firmware resource string, or "?" when there is no firmware object. When the
        /// first sub device exists, it also sets the tooltip from the parameter at link
        /// "x_x_0_0_11".
        /// </summary>
        public void UpdateDeviceInfo(ImageTreeViewItem oDeviceItem)
        {
            // Device Info
            Device oDevice;
            SubDevice oSubDevice;
            string strDeviceName = "";

            // The cast throws if Content is a non-null object of another type; device items are
            // always built with a Device by AddDeviceToList.
            oDevice = (Device)oDeviceItem.Content;
            if (oDevice == null)
                return;
            // only single device supported
            oSubDevice = oDevice.oFirstSubDevice;
            
            // GetDeviceName must not return null, because the result is compared with Equals("")
            // next.
            strDeviceName = oDevice.GetDeviceName();

            // for unknown device, write firmware id
            if (strDeviceName.Equals(""))
            {
                if (oDevice.oFirmware != null)
                {
                    strDeviceName = App.MyLanguageHandler.GetLocalizedString(oDevice.oFirmware.strFirmwareResource);
                }
                else
                {
                    strDeviceName = "?";
                }
            }
                
            oDeviceItem.Text = strDeviceName;

            // Get Tooltip Info
            if (oSubDevice != null)
            {
                // GetParam is called once to test for null and again to read the value, so both
                // calls must return the same parameter.
                if (App.MyModelAccess.GetParam(oSubDevice.strLocation, new Link(oSubDevice.oLink, "x_x_0_0_11")) != null)
                    oDeviceItem.SetToolTip = App.MyModelAccess.GetParam(oSubDevice.strLocation, new Link(oSubDevice.oLink, "x_x_0_0_11")).ValueToStringConverter(true);
            }
        }
       
        /// <summary>
        /// Picks the device icon and stores it as SelectedImage. Every path, including the outer
        /// catch, sets oImage before the final assignment, so the item never loses its icon to an
        /// exception.
        /// </summary>
        public void UpdateDeviceBitmap(ImageTreeViewItem oDeviceItem)
        {
            Device oDevice;
            SubDevice oSubDevice;
            BitmapImage oComputerBitmap = null;
            ImageSource oImage = null;

            oDevice = (Device)oDeviceItem.Content;
            if (oDevice == null)
                return;

            // only single device
            oSubDevice = oDevice.oFirstSubDevice;
            // A device with a first sub device takes its icon name from the link's resource
            // string, and an overlay marks outdated firmware. Without a sub device, the name comes
            // from the firmware ID, and an overlay marks the BootMode flag.
            oComputerBitmap = new BitmapImage();
            try
            {
                if (oSubDevice != null)
                {
                    // If building the URI or initializing the image throws, the icon falls back to
                    // Default.png in the catch below.
                    try
                    {
                        oComputerBitmap.BeginInit();
                        oComputerBitmap.UriSource = new Uri("pack://application:,,,/Resources/Icons/Device/" + oSubDevice.oLink.GetResourceString() + ".png");
                        oComputerBitmap.EndInit();
                    }
                    catch
                    {
                        // A new BitmapImage is needed, because BeginInit may only be called once
                        // on an instance, and the failed one has already been initialized.
                        oComputerBitmap = new BitmapImage();
                        oComputerBitmap.BeginInit();
                        oComputerBitmap.UriSource = new Uri("pack://application:,,,/Resources/Icons/Device/Default.png");
                        oComputerBitmap.EndInit();
                    }

                    // Update needed
                    if (!App.s_oFirmwareFileVersion.IsFirmwareUpToDate(oDevice.oFirmware))
                    {
                        // CombineBitmap places the new-firmware overlay over the device icon; any
                        // exception it throws is handled by the outer catch, which shows
                        // Default.png without an overlay.
                        oImage = Util.BitmapUtil.CombineBitmap(oComputerBitmap, new BitmapImage(new Uri("pack://application:,,,/Resources/Icons/Device/OverlayNewFirmware.png")));
                    }
                    // Firmware is up to date, check if GartarioTool can be updated and start Update window
                    else
                    {
                        // This call is reached on every refresh of an up-to-date device, not only
                        // the first one.
                        App.s_oFirmwareFileVersion.ShowGartarioToolUpdateAvailable();
                        oImage = oComputerBitmap;
                    }
                }
                // Boot Mode
                else
                {
                    try
                    {
                        string strImageName;
                        // oDevice.oFirmware is read here without a null check. A null firmware is
                        // caught by the inner catch, which loads Default.png, and then throws
                        // again at the BootMode test, so the outer catch sets Default.png.
                        strImageName = App.s_oFirmwareFileVersion.GetFirmwareResourceString(oDevice.oFirmware.unFirmwareID);

                        oComputerBitmap.BeginInit();
                        oComputerBitmap.UriSource = new Uri("pack://application:,,,/Resources/Icons/Device/" + strImageName + ".png");
                        oComputerBitmap.EndInit();
                    }
                    catch
                    {
                        oComputerBitmap = new BitmapImage();
                        oComputerBitmap.BeginInit();
                        oComputerBitmap.UriSource = new Uri("pack://application:,,,/Resources/Icons/Device/Default.png");
                        oComputerBitmap.EndInit();
                    }

                    // The bitwise AND is nonzero only when the BootMode flag bit is set in the
                    // firmware state.
                    if ((oDevice.oFirmware.oFirmwareState & GartarioWCFLibrary.Model.FirmwareState.BootMode) > 0)
                    {
                        oImage = Util.BitmapUtil.CombineBitmap(oComputerBitmap, new BitmapImage(new Uri("pack://application:,,,/Resources/Icons/Device/" + "OverlayBootMode.png")));
                    }
                    else
                    {
                        oImage = oComputerBitmap;
                    }
                }
            }
            catch (Exception oException)
            {
                // Any failure in the branches above ends with a plain Default.png and no overlay.
                Console.WriteLine("WPFClient: PortExplorer AddSubDeviceToList Exception" + oException);
                oComputerBitmap = new BitmapImage();
                oComputerBitmap.BeginInit();
                oComputerBitmap.UriSource = new Uri("pack://application:,,,/Resources/Icons/Device/Default.png");
                oComputerBitmap.EndInit();
                oImage = oComputerBitmap;
            }
            oDeviceItem.SelectedImage = oImage;
        }

        /// <summary>
        /// Goes from the last child down to index 0, so removals do not skip items. Each device
        /// item whose Device is not in listDevice first has its option entries torn down, then is
        /// removed from the port.
        /// </summary>
        public void UpdateDeviceListRomoveOld(ImageTreeViewItem oPortItem, List<Device> listDevice)
        {
            for (int iTree = oPortItem.Items.Count - 1; iTree >= 0; iTree = iTree - 1)
            {
                ImageTreeViewItem oDeviceItem = (ImageTreeViewItem)oPortItem.Items[iTree];
                // if not found remove it
                if (!listDevice.Contains((Device)oDeviceItem.Content))
                {
                    UpdateDeviceOptionsRemoveAll(oDeviceItem);
                    oPortItem.Items.Remove(oDeviceItem);
                }
            }
        }

        /// <summary>
        /// Keeps the option entries under a device item in step with the model. It records which
        /// named entries already exist, points each of them at the current Device, and adds any
        /// that are missing. A device without a first sub device loses all of its options instead.
        /// </summary>
        public void UpdateDeviceOptions(ImageTreeViewItem oDeviceItem)
        {
            Device oDevice;
            SubDevice oSubDevice;
            bool bParametersExisting = false;
            bool bActualValuesExisting = false;
            bool bDataLoggerExisting = false;
            bool bDiagramExisting = false;
            bool bParamLoggerExisting = false;

            // Device Info
            oDevice = (Device)oDeviceItem.Content;
            if (oDevice == null)
                return;
            
            // only one SubDevice
            oSubDevice = oDevice.oFirstSubDevice;
            if (oSubDevice == null)
            {
                UpdateDeviceOptionsRemoveAll(oDeviceItem);
                return;
            }

            // Update all subtree-items
            foreach (ImageTreeViewItem oSubItem in oDeviceItem.Items)
            {
                // Existing entries are recognized only by Name. A child whose Name does not match
                // one of these strings counts as missing, so its option is added again.
                switch (oSubItem.Name)
                {
                    case "Parameters":
                        bParametersExisting = true;
                        break;
                    case "ActualValues":
                        bActualValuesExisting = true;
                        break;
                    case "DataLogger":
                        bDataLoggerExisting = true;
                        break;
                    case "Diagrams":
                        bDiagramExisting = true;
                        break;
                    case "ParamLogger":
                        bParamLoggerExisting = true;
                        break;
                }
                // Each option entry's Content is reset to the current Device object, so views
                // opened from it later read the latest device.
                oSubItem.Content = oDevice;
            }
            // add subtree-items
            if (oSubDevice != null)
            {
                // Handlers are attached only while the device item has no children, which happens
                // on the first build of its options. UpdateDeviceOptionsRemoveAll clears the
                // children and detaches the same handlers, so each build registers them once.
                if (oDeviceItem.Items.Count <= 0)
                {
                    // register for ParamChange and ParamAllChange
                    Param oParam = App.MyModelAccess.GetParam(oDevice.strLocation, new Link(oSubDevice.oLink, "x_x_0_0_19"));
                    if (oParam != null)
                    {
                        // A change to either watched parameter triggers a full UpdatePortList
                        // through the handlers below.
                        oParam.ParamValueChanged += new EventHandler(PortExplorerHandler_ParamValueChanged);
                        oParam.ParamAllChanged += new EventHandler(PortExplorerHandler_ParamAllChanged);
                    }
                    oParam = App.MyModelAccess.GetParam(oDevice.strLocation, new Link(oSubDevice.oLink, "x_x_0_0_11"));
                    if (oParam != null)
                    {
                        oDeviceItem.SetToolTip = oParam.ValueToStringConverter(true);
                        oParam.ParamValueChanged += new EventHandler(PortExplorerHandler_ParamValueChanged);
                        oParam.ParamAllChanged += new EventHandler(PortExplorerHandler_ParamAllChanged);
                    }
                }

                // i is the position argument handed to each add method. It advances past every
                // option that is present or was just added; an absent data logger or param logger
                // does not advance it. For example, with no data logger and the developer switch
                // off, Parameters gets 0, ActualValues 1 and Diagrams 2.
                int i = 0;
                if (!bParametersExisting)
                {
                    GenericExplorer.AddParametersOptionToList(oDevice, oDeviceItem, i);
                }
                i++;
                if (!bActualValuesExisting)
                {
                    GenericExplorer.AddActualValuesOptionToList(oDevice, oDeviceItem, i);
                }
                i++;
                if (!bDataLoggerExisting)
                {
                    // The DataLogger entry is offered only when the first sub device has a data
                    // logger object.
                    if (oDevice.oFirstSubDevice.oDataLogger != null)
                    {
                        GenericExplorer.AddDataLoggerOptionToList(oDevice, oDeviceItem, i);
                        i++;
                    }
                }
                else
                {
                    i++;
                }
 
                if (!bDiagramExisting)
                {
                    GenericExplorer.AddDiagramsOptionToList(oDevice, oDeviceItem, i);
                }
                i++;
                if (!bParamLoggerExisting)
                {
                    // The ParamLogger entry is added only in the developer version; an entry that
                    // already exists is kept either way.
                    if (App.DeveloperVersionSwitch)
                    {
                        GenericExplorer.AddParamLoggerOptionToList(oDevice, oDeviceItem, i);
                        i++;
                    }
                }
                else
                {
                    i++;
                }
            }
        }

        /// <summary>
        /// Tears down every option entry of a device item, going from the last child down to index
        /// 0. Each entry's current view is closed before the entry is removed. Then the two
        /// parameter handlers attached in UpdateDeviceOptions are detached.
        /// </summary>
        public void UpdateDeviceOptionsRemoveAll(ImageTreeViewItem oDeviceItem)
        {
            for (int i = oDeviceItem.Items.Count - 1; i >= 0; i = i - 1)
            {
                ImageTreeViewItem oSubItem = (ImageTreeViewItem)oDeviceItem.Items[i];

                // Close Bindings
                if (oSubItem.m_oCurrentView != null)
                {
                    try
                    {
                        // The view is chosen by its runtime type name, so a subclass with another
                        // name falls to the default branch. If the "as" cast there yields null,
                        // the resulting exception is caught and only logged, and the entry is
                        // still removed.
                        switch (oSubItem.m_oCurrentView.GetType().Name)
                        {
                            case "ParameterView":
                                (oSubItem.m_oCurrentView as ParameterView).Close();
                                break;
                            case "ActualValuesView":
                                (oSubItem.m_oCurrentView as ActualValuesView).Close();
                                break;
                            case "DataLoggerView":
                                (oSubItem.m_oCurrentView as DataLoggerView).Close();
                                break;
                            case "DiagramView":
                                (oSubItem.m_oCurrentView as DiagramView).Close();
                                break;
                            case "Diagram2View":
                                (oSubItem.m_oCurrentView as Diagram2View).Close();
                                break;
                            case "ParamLoggerView":
                                (oSubItem.m_oCurrentView as ParamLoggerView).Close();
                                break;
                            default:
                                (oSubItem.m_oCurrentView as AvalonDock.DocumentContent).Close();
                                break;
                        }
                    }
                    catch (Exception oException)
                    {
                        Console.WriteLine("WPFClient: PortExplorer UpdateSubDeviceList Exception: " + oException.Message);
                    }
                }
                // The entry is removed even when closing its view failed, because the catch above
                // only logs.
                oDeviceItem.Items.Remove(oSubItem);
            }
            // Errors while detaching are swallowed. For example, a null Content throws on reading
            // oFirstSubDevice, and in that case the handlers simply stay attached.
            try
            {
                Device oDevice = (Device)oDeviceItem.Content;
                SubDevice oSubDevice = oDevice.oFirstSubDevice;
                if (oSubDevice != null)
                {
                    Param oParam = App.MyModelAccess.GetParam(oDevice.strLocation, new Link(oSubDevice.oLink, "x_x_0_0_11"));
                    if (oParam != null)
                    {
                        // A new delegate for the same method on this same instance compares equal
                        // to the one added earlier, so "-=" removes that earlier subscription.
                        oParam.ParamValueChanged -= new EventHandler(PortExplorerHandler_ParamValueChanged);
                        oParam.ParamAllChanged -= new EventHandler(PortExplorerHandler_ParamAllChanged);
                    }
                    oParam = App.MyModelAccess.GetParam(oDevice.strLocation, new Link(oSubDevice.oLink, "x_x_0_0_19"));
                    if (oParam != null)
                    {
                        oParam.ParamValueChanged -= new EventHandler(PortExplorerHandler_ParamValueChanged);
                        oParam.ParamAllChanged -= new EventHandler(PortExplorerHandler_ParamAllChanged);
                    }
                }
            }
            catch
            {
            }
        }

		/// <summary>
		/// Creates a device item whose Content is the Device and adds it under the port. It gets
		/// Default.png until UpdateDeviceBitmap sets the real icon, and it uses the shared sub
		/// device context menu.
		/// </summary>
		private ImageTreeViewItem AddDeviceToList(Device oDevice, TreeViewItem oPortItem)
        {
            // Assigning an explicit Style with no setters means an implicit ImageTreeViewItem
            // style from the resources is not applied to this item.
            Style oItemStyle = new Style(typeof(ImageTreeViewItem));
            ImageTreeViewItem oDeviceItem = new ImageTreeViewItem(24, 24, oDevice);
            oDeviceItem.Style = oItemStyle;
            try
            {
                BitmapImage oComputerBitmap = new BitmapImage();
                oComputerBitmap.BeginInit();
                oComputerBitmap.UriSource = new Uri("pack://application:,,,/Resources/Icons/Device/" + "Default.png");
                oComputerBitmap.EndInit();
                oDeviceItem.SelectedImage = oComputerBitmap;
            }
            catch (Exception oException)
            {
                Console.WriteLine("WPFClient: PortExplorer AddSubDeviceToList Exception" + oException);
            }

            // Every device item gets the same ContextMenu instance. The handlers learn which
            // device was clicked from the menu's PlacementTarget, not from the menu itself.
            oDeviceItem.ContextMenu = PortExplorerTreeView.Resources["PortExplorerSubDeviceContextMenu"] as ContextMenu;
            oPortItem.Items.Add(oDeviceItem);

            return oDeviceItem;
        }

		/// <summary>
		/// Creates a port item labelled with the location string, picks an icon by location type,
		/// adds it under the root, and re-sorts the root's children by TextSort in ascending order.
		/// </summary>
		private ImageTreeViewItem AddPortToList(GartarioWCFLibrary.Model.Location location, TreeViewItem oRootItem)
        {
            Style oItemStyle = new Style(typeof(ImageTreeViewItem));
            ImageTreeViewItem oPortItem = new ImageTreeViewItem(24,24, location);
            oPortItem.Style = oItemStyle;
            oPortItem.IsExpanded = true;
            oPortItem.Text = location.strLocation;
            if (location.oLocationType == LocationType.Ethernet)
            {
                try
                {
                    // For Ethernet, each dot-separated part is left-padded with zeros to three
                    // characters, and the parts are joined into the TextSort value. Any exception
                    // during this is swallowed, and TextSort is left unset.
                    string[] strIp = location.strLocation.Split('.');
                    for (int i = 0; i < strIp.Length; i++)
                    {
                        while (strIp[i].Length < 3)
                        {
                            strIp[i] = "0" + strIp[i];
                        }
                    }
                    oPortItem.TextSort = String.Concat(strIp);
                }
                catch
                {
                }
            }

            BitmapImage oComputeBitmap = new BitmapImage();
            oComputeBitmap.BeginInit();
            switch (location.oLocationType)
            {
                case LocationType.USB:
                    oComputeBitmap.UriSource = new Uri("pack://application:,,,/Resources/Icons/USB_Port.png");
                    break;
                case LocationType.RS232:
                    oComputeBitmap.UriSource = new Uri("pack://application:,,,/Resources/Icons/Gartario.ico");
                    break;
                case LocationType.Ethernet:
                    oComputeBitmap.UriSource = new Uri("pack://application:,,,/Resources/Icons/Ethernet_Port.png");
                    break;
                case LocationType.Default:
                    oComputeBitmap.UriSource = new Uri("pack://application:,,,/Resources/Icons/Unknown_Port.png");
                    break;
                case LocationType.TUsb:
                case LocationType.EUsb:
                    oComputeBitmap.UriSource = new Uri("pack://application:,,,/Resources/Icons/Gartario.ico");
                    break;
                default:
                    oComputeBitmap.UriSource = new Uri("pack://application:,,,/Resources/Icons/Unknown_Port.png");
                    break;
            }
            oComputeBitmap.EndInit();
            oPortItem.SelectedImage = oComputeBitmap;
            oRootItem.Items.Add(oPortItem);
            // Clearing first keeps repeated calls from stacking several identical sort
            // descriptions on the root's Items.
            oRootItem.Items.SortDescriptions.Clear();
            oRootItem.Items.SortDescriptions.Add(new SortDescription("TextSort", ListSortDirection.Ascending));

            return oPortItem;
        }

        #region left view port explorer
        /// <summary>
        /// Like most handlers below, this one finds the device through the clicked MenuItem's
        /// parent ContextMenu and its PlacementTarget, so the menu item must be a direct child of
        /// the menu. The first sub device's link is copied, and the copy is replaced by a default
        /// Link when its group sub device ID is nonzero.
        /// </summary>
        private void SubDeviceContextMenuLoadCustomer_Click(object sender, RoutedEventArgs e)
        {
            MenuItem oMenuItem = sender as MenuItem;
            if (oMenuItem != null)
            {
                ContextMenu oContextMenu = oMenuItem.Parent as ContextMenu;
                ImageTreeViewItem oItem = oContextMenu.PlacementTarget as ImageTreeViewItem;

                Link oLink = new Link((oItem.Content as Device).oFirstSubDevice.oLink);
                if (oLink.uc1GroupSubDeviceID != 0)
                    oLink = new Link();
                ModelAccessWrapper.LoadCustomer((oItem.Content as Device).strLocation, oLink);
            }
        }

        /// <summary>
        /// Same lookup and link rule as the customer load handler; it saves through
        /// ModelAccessWrapper.Save.
        /// </summary>
        private void SubDeviceContextMenuSaveCustomer_Click(object sender, RoutedEventArgs e)
        {
            MenuItem oMenuItem = sender as MenuItem;
            if (oMenuItem != null)
            {
                ContextMenu oContextMenu = oMenuItem.Parent as ContextMenu;
                ImageTreeViewItem oItem = oContextMenu.PlacementTarget as ImageTreeViewItem;

                Link oLink = new Link((oItem.Content as Device).oFirstSubDevice.oLink);
                if (oLink.uc1GroupSubDeviceID != 0)
                    oLink = new Link();
                ModelAccessWrapper.Save((oItem.Content as Device).strLocation, oLink);
            }
        }

        /// <summary>
        /// Same lookup and link rule; the entry itself is collapsed outside the developer version
        /// by the constructor.
        /// </summary>
        private void SubDeviceContextMenuLoadDefault_Click(object sender, RoutedEventArgs e)
        {
            MenuItem oMenuItem = sender as MenuItem;
            if (oMenuItem != null)
            {
                ContextMenu oContextMenu = oMenuItem.Parent as ContextMenu;
                ImageTreeViewItem oItem = oContextMenu.PlacementTarget as ImageTreeViewItem;

                Link oLink = new Link((oItem.Content as Device).oFirstSubDevice.oLink);
                if (oLink.uc1GroupSubDeviceID != 0)
                    oLink = new Link();
                ModelAccessWrapper.LoadDefault((oItem.Content as Device).strLocation, oLink);
            }
        }

        /// <summary>
        /// Same lookup and link rule, calling LoadFactory.
        /// </summary>
        private void SubDeviceContextMenuLoadFactory_Click(object sender, RoutedEventArgs e)
        {
            MenuItem oMenuItem = sender as MenuItem;
            if (oMenuItem != null)
            {
                ContextMenu oContextMenu = oMenuItem.Parent as ContextMenu;
                ImageTreeViewItem oItem = oContextMenu.PlacementTarget as ImageTreeViewItem;

                Link oLink = new Link((oItem.Content as Device).oFirstSubDevice.oLink);
                if (oLink.uc1GroupSubDeviceID != 0)
                    oLink = new Link();
                ModelAccessWrapper.LoadFactory((oItem.Content as Device).strLocation, oLink);
            }
        }

        /// <summary>
        /// Same lookup and link rule, calling SaveFactory; the constructor collapses this entry
        /// outside the developer version.
        /// </summary>
        private void SubDeviceContextMenuSaveFactory_Click(object sender, RoutedEventArgs e)
        {
            MenuItem oMenuItem = sender as MenuItem;
            if (oMenuItem != null)
            {
                ContextMenu oContextMenu = oMenuItem.Parent as ContextMenu;
                ImageTreeViewItem oItem = oContextMenu.PlacementTarget as ImageTreeViewItem;

                Link oLink = new Link((oItem.Content as Device).oFirstSubDevice.oLink);
                if (oLink.uc1GroupSubDeviceID != 0)
                    oLink = new Link();
                ModelAccessWrapper.SaveFactory((oItem.Content as Device).strLocation, oLink);
            }
        }

        /// <summary>
        /// Lets the user pick a .gartario file, starting in the remembered parameter folder when it
        /// still exists. On confirmation it stores the chosen folder and sends the file to the
        /// device's location.
        /// </summary>
        private void SubDeviceContextMenuLoadTypeFile_Click(object sender, RoutedEventArgs e)
        {
            MenuItem oMenuItem = sender as MenuItem;
            if (oMenuItem != null)
            {
                ContextMenu oContextMenu = oMenuItem.Parent as ContextMenu;
                ImageTreeViewItem oItem = oContextMenu.PlacementTarget as ImageTreeViewItem;

                // Create Open-File Dialog Window
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
                dlg.FileName = "GartarioFile";
                dlg.DefaultExt = App.GartarioFileExtension;
                dlg.Filter = "Gartario Files (.gartario)|*.gartario";

                // Set Loadable Directory to CachedParamDirectory
                Settings oSettings = new Settings();
                if (System.IO.Directory.Exists(oSettings.strParamPath))
                {
                    dlg.InitialDirectory = oSettings.strParamPath;
                }

                // Show Open-File Dialog Window
                bool? bResult;
                // An exception from ShowDialog is treated like a cancelled dialog, so nothing is
                // sent.
                try
                {
                    bResult = dlg.ShowDialog();
                }
                catch
                {
                    bResult = false;
                }

                // Load File
                if (bResult == true)
                {
                    string strFileName = dlg.FileName;
                    // Save path, try because of potential Read-Access Denied
                    try
                    {
                        // The folder is written back before sending. A failure to store it is
                        // ignored and does not stop the transfer.
                        oSettings.strParamPath = System.IO.Path.GetDirectoryName(strFileName);
                    }
                    catch { }
                    // The sub device instance is set to 0 before the group check. When the group
                    // sub device ID is nonzero, the default Link replaces the copy anyway. The
                    // unmodified sub device link is passed as the last argument.
                    Link oLink = new Link((oItem.Content as Device).oFirstSubDevice.oLink);
                    oLink.uc2SubDeviceInstance = 0;
                    if (oLink.uc1GroupSubDeviceID != 0)
                        oLink = new Link();
                    ModelAccessWrapper.TransmitTypeFileTo(strFileName, oLink, (oItem.Content as Device).strLocation, (oItem.Content as Device).oFirstSubDevice.oLink);
                }
            }
        }

        /// <summary>
        /// Copies the clicked device by location with a default Link. A success message followed by
        /// the location is added to the main window's message list in light green.
        /// </summary>
        private void SubDeviceContextMenuCopy_Click(object sender, RoutedEventArgs e)
        {
            Link oLink = new Link();
            string strLocation = "";
            MenuItem oMenuItem = sender as MenuItem;
            if (oMenuItem != null)
            {
                ContextMenu oContextMenu = oMenuItem.Parent as ContextMenu;
                ImageTreeViewItem oItem = oContextMenu.PlacementTarget as ImageTreeViewItem;

                Device oDevice = oItem.Content as Device;
                if (oDevice != null)
                {
                    strLocation = oDevice.strLocation;
                }
                // Without a Device behind the item, strLocation stays empty and nothing is copied.
                if (!strLocation.Equals(""))
                {
                    if (ReturnCode.OK == ModelAccessWrapper.CopyItem(strLocation, oLink))
                    {
                        List<Object> oContent = new List<Object>();
                        oContent.Add(LanguageHelper.GetTranslatorBinding("MessageAreaMessageCopyItem"));
                        oContent.Add(" --> " + strLocation);
                        Util.ListUtil.AddListItem(((WelriRixMainWindow)System.Windows.Application.Current.MainWindow).MessageListBox, oContent, System.Windows.Media.Brushes.LightGreen, true);
                    }
                }
            }
        }

        /// <summary>
        /// Pastes into the clicked device's location only after CheckPasteItemTo returns OK for the
        /// same location and default Link.
        /// </summary>
        private void SubDeviceContextMenuPaste_Click(object sender, RoutedEventArgs e)
        {
            Link oLink = new Link();
            string strLocation = "";
            MenuItem oMenuItem = sender as MenuItem;
            if (oMenuItem != null)
            {
                ContextMenu oContextMenu = oMenuItem.Parent as ContextMenu;
                ImageTreeViewItem oItem = oContextMenu.PlacementTarget as ImageTreeViewItem;

                Device oDevice = oItem.Content as Device;
                if (oDevice != null)
                {
                    strLocation = oDevice.strLocation;
                }
                if (!strLocation.Equals(""))
                {
                    if (oLink != null)
                    {
                        ReturnCode returnCode = ModelAccessWrapper.CheckPasteItemTo(strLocation, oLink, false);
                        if (returnCode == ReturnCode.OK)
                        {
                            // The wait cursor is shown only while PasteItemTo runs, and the arrow
                            // cursor is set again right after the call returns.
                            Mouse.SetCursor(Cursors.Wait);
                            returnCode = ModelAccessWrapper.PasteItemTo(strLocation, oLink);
                            Mouse.SetCursor(Cursors.Arrow);
                            if (returnCode == ReturnCode.OK)
                            {
                                List<Object> oContent = new List<Object>();
                                oContent.Add(LanguageHelper.GetTranslatorBinding("MessageAreaMessagePasteItem"));
                                oContent.Add(" --> " + strLocation + " : " + oLink.GetString());
                                Util.ListUtil.AddListItem(((WelriRixMainWindow)System.Windows.Application.Current.MainWindow).MessageListBox, oContent, System.Windows.Media.Brushes.LightGreen, true);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the load and save handlers, this passes the first sub device's link unchanged,
        /// without the group sub device ID check.
        /// </summary>
        private void SubDeviceContextMenuRegulatorOn_Click(object sender, RoutedEventArgs e)
        {
            MenuItem oMenuItem = sender as MenuItem;
            if (oMenuItem != null)
            {
                ContextMenu oContextMenu = oMenuItem.Parent as ContextMenu;
                ImageTreeViewItem oItem = oContextMenu.PlacementTarget as ImageTreeViewItem;

                ModelAccessWrapper.RegulatorOn((oItem.Content as Device).strLocation, (oItem.Content as Device).oFirstSubDevice.oLink);
            }
        }

        /// <summary>
        /// Same lookup as RegulatorOn, passing the sub device link unchanged to RegulatorOff.
        /// </summary>
        private void SubDeviceContextMenuRegulatorOff_Click(object sender, RoutedEventArgs e)
        {
            MenuItem oMenuItem = sender as MenuItem;
            if (oMenuItem != null)
            {
                ContextMenu oContextMenu = oMenuItem.Parent as ContextMenu;
                ImageTreeViewItem oItem = oContextMenu.PlacementTarget as ImageTreeViewItem;

                ModelAccessWrapper.RegulatorOff((oItem.Content as Device).strLocation, (oItem.Content as Device).oFirstSubDevice.oLink);
            }
        }

        /// <summary>
        /// Same lookup, passing the sub device link unchanged to Quit.
        /// </summary>
        private void SubDeviceContextMenuQuit_Click(object sender, RoutedEventArgs e)
        {
            MenuItem oMenuItem = sender as MenuItem;
            if (oMenuItem != null)
            {
                ContextMenu oContextMenu = oMenuItem.Parent as ContextMenu;
                ImageTreeViewItem oItem = oContextMenu.PlacementTarget as ImageTreeViewItem;

                ModelAccessWrapper.Quit((oItem.Content as Device).strLocation, (oItem.Content as Device).oFirstSubDevice.oLink);
            }
        }

        /// <summary>
        /// Resolves a Device from the item's Content, which may be a Location, Device or SubDevice,
        /// by runtime type name. Any other type, or a null device, ends the handler. Otherwise it
        /// opens the firmware update window modally, owned by this control's window.
        /// </summary>
        private void SubDeviceContextMenuUpdateFirmware_Click(object sender, RoutedEventArgs e)
        {
            MenuItem oMenuItem = sender as MenuItem;
            if (oMenuItem != null)
            {
                ContextMenu oContextMenu = oMenuItem.Parent as ContextMenu;
                ImageTreeViewItem oItem = oContextMenu.PlacementTarget as ImageTreeViewItem;

                Device oDevice = null;

                string strType = oItem.Content.GetType().Name;
                switch (strType)
                {
                    case "Location":
                        oDevice = ((Location)oItem.Content).oDevice;
                        break;
                    case "Device":
                        oDevice = (Device)oItem.Content;
                        break;
                    case "SubDevice":
                        // For a SubDevice, the device is reached through its oParentGSD and then
                        // that object's oParentD.
                        oDevice = ((SubDevice)oItem.Content).oParentGSD.oParentD;
                        break;
                    default:
                        return;
                }

                if (oDevice == null)
                {
                    return;
                }

                FirmwareUpdateWindow oFirmwareUpdateWindow = new FirmwareUpdateWindow(oDevice);

                String strIcon = "pack://application:,,,/Resources/Icons/ParameterManualQuery.png";
                
                oFirmwareUpdateWindow.SetBinding(Window.TitleProperty, LanguageHelper.GetTranslatorBinding("FirmwareUpdateTitle")); 
                oFirmwareUpdateWindow.Icon = new ImageSourceConverter().ConvertFromString(strIcon) as ImageSource;
                oFirmwareUpdateWindow.Owner = Window.GetWindow(this);
                oFirmwareUpdateWindow.ShowDialog();
            }
        }

        /// <summary>
        /// Uses the same Content resolution as the firmware update handler and opens the firmware
        /// ID window modally.
        /// </summary>
        private void SubDeviceContextMenuChangeFwIDs_Click(object sender, RoutedEventArgs e)
        {
            MenuItem oMenuItem = sender as MenuItem;
            if (oMenuItem != null)
            {
                ContextMenu oContextMenu = oMenuItem.Parent as ContextMenu;
                ImageTreeViewItem oItem = oContextMenu.PlacementTarget as ImageTreeViewItem;

                Device oDevice = null;

                string strType = oItem.Content.GetType().Name;
                switch (strType)
                {
                    case "Location":
                        oDevice = ((Location)oItem.Content).oDevice;
                        break;
                    case "Device":
                        oDevice = (Device)oItem.Content;
                        break;
                    case "SubDevice":
                        oDevice = ((SubDevice)oItem.Content).oParentGSD.oParentD;
                        break;
                    default:
                        return;
                }

                if (oDevice == null)
                {
                    return;
                }

                ChangeFwIdsWindow oChangeFwIdsWindow = new ChangeFwIdsWindow(oDevice);

                String strIcon = "pack://application:,,,/Resources/Icons/ChangeFwIDs.png";

                oChangeFwIdsWindow.SetBinding(Window.TitleProperty, LanguageHelper.GetTranslatorBinding("ChangeFwIdsWindowTitle"));
                oChangeFwIdsWindow.Icon = new ImageSourceConverter().ConvertFromString(strIcon) as ImageSource;
                oChangeFwIdsWindow.Owner = Window.GetWindow(this);
                oChangeFwIdsWindow.ShowDialog();
            }
        }

        /// <summary>
        /// Same lookup and link rule as the load and save handlers, calling StartHwTest; the
        /// constructor collapses this entry outside the developer version.
        /// </summary>
        private void SubDeviceContextMenuStartHwTest_Click(object sender, RoutedEventArgs e)
        {
            MenuItem oMenuItem = sender as MenuItem;
            if (oMenuItem != null)
            {
                ContextMenu oContextMenu = oMenuItem.Parent as ContextMenu;
                ImageTreeViewItem oItem = oContextMenu.PlacementTarget as ImageTreeViewItem;

                Link oLink = new Link((oItem.Content as Device).oFirstSubDevice.oLink);
                if (oLink.uc1GroupSubDeviceID != 0)
                    oLink = new Link();
                ModelAccessWrapper.StartHwTest((oItem.Content as Device).strLocation, oLink);
            }
        }

        /// <summary>
        /// Same lookup as the regulator handlers, passing the sub device link unchanged to Reset.
        /// </summary>
        private void SubDeviceContextMenuReset_Click(object sender, RoutedEventArgs e)
        {
            MenuItem oMenuItem = sender as MenuItem;
            if (oMenuItem != null)
            {
                ContextMenu oContextMenu = oMenuItem.Parent as ContextMenu;
                ImageTreeViewItem oItem = oContextMenu.PlacementTarget as ImageTreeViewItem;

                ModelAccessWrapper.Reset((oItem.Content as Device).strLocation, (oItem.Content as Device).oFirstSubDevice.oLink);
            }
        }


        /// <summary>
        /// Opens a comparison view for the clicked device, or a view without a device if the sender
        /// is not a MenuItem. The view is added to the main window's document area and shown on its
        /// dock manager.
        /// </summary>
        private void SubDeviceContextMenuCompareParameterSets_Click(object sender, RoutedEventArgs e)
        {
            ComparisonView oDocumentView = new ComparisonView();
            MenuItem oMenuItem = sender as MenuItem;
            if (oMenuItem != null)
            {
                ContextMenu oContextMenu = oMenuItem.Parent as ContextMenu;
                ImageTreeViewItem oItem = oContextMenu.PlacementTarget as ImageTreeViewItem;
                oDocumentView = new ComparisonView(oItem.Content as GartarioWCFLibrary.Model.Device);
            }
            else
            {
                oDocumentView = new ComparisonView();
            }
            // The title and icon are set before the view is added and shown, so the document
            // appears with them already in place.
            oDocumentView.SetBinding(AvalonDock.ManagedContent.TitleProperty, LanguageHelper.GetTranslatorBinding("ComparisonViewTitle"));

            String strIcon = "pack://application:,,,/Resources/Icons/ParameterComparison.png";
            oDocumentView.Icon = new ImageSourceConverter().ConvertFromString(strIcon) as ImageSource;
            // after set binding, that the Window is the top of Display and Visible
            ((WelriRixMainWindow)System.Windows.Application.Current.MainWindow).DocumentArea.Items.Add(oDocumentView);
            oDocumentView.Show(((WelriRixMainWindow)System.Windows.Application.Current.MainWindow).dockManager);
            oDocumentView.Focus();
        }

        /// <summary>
        /// Each change starts a new thread that queues UpdatePortList with BeginInvoke and returns
        /// at once. Several quick changes therefore queue several full rebuilds. The catch covers
        /// only creating and starting the thread, not the rebuild itself.
        /// </summary>
        private void PortExplorerHandler_ParamValueChanged(object sender, EventArgs e)
        {
            try
            {
                new Thread((ThreadStart)(() =>
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                        (System.Action)(() =>
                        {
                            UpdatePortList();
                        }));
                })) { Name = "WPFClient: PortExplorer-ParamValueChanged Thread " + System.DateTime.Now.ToString() }.Start();
            }
            catch (System.Exception oException)
            {
                Console.WriteLine("WPFClient: PortExplorer-ParamValueChanged Exception: " + oException.Message);
            }
        }

        /// <summary>
        /// Same as the value-changed handler: each notification queues one asynchronous
        /// UpdatePortList on the dispatcher.
        /// </summary>
        private void PortExplorerHandler_ParamAllChanged(object sender, EventArgs e)
        {
            try
            {
                new Thread((ThreadStart)(() =>
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                        (System.Action)(() =>
                        {
                            UpdatePortList();
                        }));
                })) { Name = "WPFClient: PortExplorer-ParamAllChangedThread" + System.DateTime.Now.ToString() }.Start();
            }
            catch (System.Exception oException)
            {
                Console.WriteLine("WPFClient: PortExplorer-ParamAllChanged Exception: " + oException.Message);
            }
        
        }
        #endregion // left view port explorer

        #region left port explorer PortExplorerSubDeviceContextMenu

        /// <summary>
        /// Walks up the visual tree from the clicked element until it reaches a TreeViewItem. It
        /// returns null when the click was outside any item.
        /// </summary>
        TreeViewItem PortExplorer_VisualUpwardSearch(DependencyObject source)
        {
            while (source != null && !(source is TreeViewItem))
                source = System.Windows.Media.VisualTreeHelper.GetParent(source);

            return source as TreeViewItem;
        }

        /// <summary>
        /// Runs before the shared menu opens and sets each visible entry's enabled state for the
        /// item under the mouse. Port and root items carry a Location or null rather than a Device,
        /// so all device entries are disabled for them.
        /// </summary>
        private void PortExplorerTreeView_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            ContextMenu oContextMenu = PortExplorerTreeView.Resources["PortExplorerSubDeviceContextMenu"] as ContextMenu;

            GartarioWCFLibrary.Model.Device oDevice = null;
            GartarioWCFLibrary.Model.SubDevice oSubDevice = null;
            DependencyObject obj = e.OriginalSource as DependencyObject;
            // make sure the TreeView is clicked
            TreeViewItem oTreeViewItem = PortExplorer_VisualUpwardSearch(obj);

            if (oTreeViewItem != null)
            {
                // The found item is cast to ImageTreeViewItem; every item this control creates is
                // of that type.
                oDevice = (oTreeViewItem as ImageTreeViewItem).Content as Device;

            }
            if (oDevice != null)
            {
                oSubDevice = oDevice.oFirstSubDevice;
            }

            // Entries collapsed in the constructor are skipped, so their state is never changed
            // here.
            foreach (MenuItem oMenuItem in oContextMenu.Items)
            {
                if (oMenuItem.Visibility == Visibility.Collapsed)
                {
                    continue;
                }
                switch (oMenuItem.Name)
                {
                    case "ContextMenuLoadCustomer":
                        // Most entries are enabled only when a first sub device exists and the
                        // device's aoFC list contains the matching FC value.
                        oMenuItem.IsEnabled = oSubDevice != null ? oDevice.aoFC.Contains(FC.LoadCustomer) : false;
                        continue;
                    case "ContextMenuSaveCustomer":
                        oMenuItem.IsEnabled = oSubDevice != null ? oDevice.aoFC.Contains(FC.SaveCustomer) : false;
                        continue;
                    case "ContextMenuLoadDefault":
                        oMenuItem.IsEnabled = oSubDevice != null ? oDevice.aoFC.Contains(FC.LoadDefault) : false;
                        continue;
                    case "ContextMenuLoadFactory":
                        oMenuItem.IsEnabled = oSubDevice != null ? oDevice.aoFC.Contains(FC.LoadFactory) : false;
                        continue;
                    case "ContextMenuSaveFactory":
                        oMenuItem.IsEnabled = oSubDevice != null ? oDevice.aoFC.Contains(FC.SaveFactory) : false;
                        continue;
                    case "ContextMenuLoadTypeFile":
                        // Requires an active password and a sub device whose group ID is
                        // GartarioMaster or GartarioSlave.
                        oMenuItem.IsEnabled = (ModelAccessWrapper.IsPasswordActive() && (oSubDevice != null && (oSubDevice.oLink.uc1GroupSubDeviceID == (int)GartarioWCFLibrary.Model.GroupSubDeviceIDState.GartarioMaster || oSubDevice.oLink.uc1GroupSubDeviceID == (int)GartarioWCFLibrary.Model.GroupSubDeviceIDState.GartarioSlave)));
                        continue;
                    case "ContextMenuCopy":
                        oMenuItem.IsEnabled = oSubDevice != null;
                        continue;
                    case "ContextMenuPaste":
                        if (oSubDevice != null)
                        {
                            // Paste is enabled only when CheckPasteItemTo reports OK for the sub
                            // device's location, so the check runs each time the menu opens.
                            oMenuItem.IsEnabled = ReturnCode.OK == ModelAccessWrapper.CheckPasteItemTo(oSubDevice.strLocation, new Link(), false);
                        }
                        else
                        {
                            oMenuItem.IsEnabled = false;
                        }
                        continue;
                    case "ContextMenuRegulatorOn":
                        oMenuItem.IsEnabled = oSubDevice != null ? oDevice.aoFC.Contains(FC.RegulatorOn) : false;
                        continue;
                    case "ContextMenuRegulatorOff":
                        oMenuItem.IsEnabled = oSubDevice != null ? oDevice.aoFC.Contains(FC.RegulatorOff) : false;
                        continue;
                    case "ContextMenuQuit":
                        oMenuItem.IsEnabled = oSubDevice != null ? oDevice.aoFC.Contains(FC.Quit) : false;
                        continue;
                    case "ContextMenuCompareParameterSets":
                        oMenuItem.IsEnabled = oSubDevice != null;
                        continue;
                    case "ContextMenuUpdateFirmware":
                        // Unlike the other entries, this needs only a Device and no sub device.
                        // Besides the firmware check, the device must offer either peer-to-peer or
                        // block transfer.
                        oMenuItem.IsEnabled = (oDevice != null && App.s_oFirmwareFileVersion.IsFirmwareUpdatePossible(oDevice.oFirmware) &&
                           (oDevice.aoFC.Contains(FC.PeerToPeerTransmisson) ||
                            oDevice.aoFC.Contains(FC.BlockTransferRequest)));
                        continue;
                    case "ContextMenuChangeFwIDs":
                        // Visibility of this entry is decided on every opening by the debug
                        // switch, and it uses the same transfer rule as the firmware update entry.
                        if (App.DebugVersionSwitch == true)
                        {
                            oMenuItem.Visibility = Visibility.Visible;
                            oMenuItem.IsEnabled = (oDevice != null && App.s_oFirmwareFileVersion.IsChangeFwIdPossible(oDevice.oFirmware) &&
                                (oDevice.aoFC.Contains(FC.PeerToPeerTransmisson) ||
                                 oDevice.aoFC.Contains(FC.BlockTransferRequest)));
                        }
                        else
                        {
                            oMenuItem.Visibility = Visibility.Collapsed;
                            oMenuItem.IsEnabled = false;
                        }
                        continue;
                    case "ContextMenuStartHwTest":
                        oMenuItem.IsEnabled = oSubDevice != null ? oDevice.aoFC.Contains(FC.StartHardwareTest) : false;
                        continue;
                    default:
                        continue;
                }
            }

        }

        #endregion // left port explorer PortExplorerSubDeviceContextMenu
    }
}
