using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using AvalonDock;
using GartarioWCFLibrary.Model;
using Microsoft.Win32;

namespace WelriRix
{
    /// <summary>
    /// Main window: port explorer on the left, documents (views) on the right, messages below. It sets the
    /// language, connects to the server and opens the windows that have no other caller.
    /// </summary>
    public partial class WelriRixMainWindow : Window
    {
        /// <summary>The top-level item "Files" of the port explorer tree; one node per open file beneath it</summary>
        private ImageTreeViewItem m_oFilesItem = null;

        public WelriRixMainWindow()
        {
            // The language is set before the controls are built, so their texts resolve at once.
            App.MyLanguageHandler.SetLanguageResource(App.MySettings.strLanguageCode);

            InitializeComponent();

            AddFilesItem();
            IPAddressComboBox.ItemsSource = App.MySettings.GetIPList();
        }

        private void WelriRixMainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            ConnectToServer();
        }

        /// <summary>
        /// Asks whether to close; on OK disconnects from the server.
        /// </summary>
        private void WelriRixMainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            CloseApplicationWindow oCloseApplicationWindow = new CloseApplicationWindow();
            oCloseApplicationWindow.Owner = this;
            if (oCloseApplicationWindow.ShowDialog() != true)
            {
                e.Cancel = true;
                return;
            }
            App.MyConnectionHandler.DisconnectFromServer();
        }

        #region connection

        /// <summary>
        /// Connects to the current server of the connection list (localhost:8550 unless changed) in a
        /// thread of its own, since connecting blocks, and writes the result to the message list.
        /// </summary>
        private void ConnectToServer()
        {
            ConnectionHandler.ConnectionElement oConnection = App.MyConnectionHandler.GetConnectionByAdress(App.MyConnectionHandler.GetCurrentConnectionAdress());

            new Thread(() =>
            {
                ReturnCode oRC = App.MyConnectionHandler.ConnectToServer(oConnection.ConnectionName, oConnection.AdressString, oConnection.PortNumber, null, null, null);
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    Util.ListUtil.AddListItem(MessageListBox, oConnection.AdressString + ":" + oConnection.PortNumber + " " + oRC.ToString(),
                        oRC == ReturnCode.OK ? Brushes.LightGreen : Brushes.Tomato, true);
                }));
            }) { Name = "WPFClient:MainWindow ConnectThread", IsBackground = true }.Start();
        }

        private void MenuItemConnect_Click(object sender, RoutedEventArgs e)
        {
            ConnectToServer();
        }

        private void MenuItemDisconnect_Click(object sender, RoutedEventArgs e)
        {
            ReturnCode oRC = App.MyConnectionHandler.DisconnectFromServer();
            Util.ListUtil.AddListItem(MessageListBox, App.MyConnectionHandler.GetCurrentConnectionAdress() + " " + oRC.ToString(), Brushes.LightGreen, true);
        }

        #endregion connection

        #region ethernet

        /// <summary>
        /// Opens the Ethernet device at the address typed or chosen in the tool bar and puts the address first
        /// in the saved list. An empty address is refused: the server would take it for the broadcast scan.
        /// </summary>
        private void ToolBarOpenIPAddress_Click(object sender, RoutedEventArgs e)
        {
            string strIPAddress = IPAddressComboBox.Text.Trim();
            if (strIPAddress == "")
            {
                Util.ListUtil.AddListItem(MessageListBox, "Enter an IP address to open", Brushes.Tomato, true);
                return;
            }

            App.MySettings.AddIP2List(strIPAddress);
            IPAddressComboBox.ItemsSource = App.MySettings.GetIPList();
            IPAddressComboBox.Text = strIPAddress;

            ReturnCode oRC = App.MyModelAccess.DoOrder(strIPAddress, new Link(), OrderCode.CheckIPAddress);
            Util.ListUtil.AddListItem(MessageListBox, strIPAddress + " " + oRC.ToString(), oRC == ReturnCode.OK ? Brushes.LightGreen : Brushes.Tomato, true);
        }

        #endregion ethernet

        #region file

        /// <summary>
        /// Opens a parameter file (also called by the comparison partner dialog).
        /// </summary>
        public void MenuItemFileOpen_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog oOpenFileDialog = new OpenFileDialog();
            oOpenFileDialog.DefaultExt = App.GartarioFileExtension;
            oOpenFileDialog.Filter = "Gartario Files (" + App.GartarioFileExtension + ")|*" + App.GartarioFileExtension;
            if (Directory.Exists(App.MySettings.strParamPath))
                oOpenFileDialog.InitialDirectory = App.MySettings.strParamPath;

            if (oOpenFileDialog.ShowDialog() == true)
            {
                ModelAccessWrapper.LoadFile(oOpenFileDialog.FileName);
                App.MySettings.strParamPath = System.IO.Path.GetDirectoryName(oOpenFileDialog.FileName);
            }
        }

        /// <summary>
        /// Saves the device of the active parameter view (or of the device selected in the port explorer).
        /// </summary>
        private void MenuItemSave_Click(object sender, RoutedEventArgs e)
        {
            Device oDevice = GetSelectedDevice();
            if (oDevice == null)
                return;

            ModelAccessWrapper.Save(oDevice.strLocation, new Link());
            MenueItemSave.IsEnabled = false;
            ToolBarSaveButton.IsEnabled = false;
        }

        /// <summary>
        /// Saves the device of the active parameter view (or of the device selected in the port explorer) to a file.
        /// </summary>
        private void MenuItemSaveAs_Click(object sender, RoutedEventArgs e)
        {
            Device oDevice = GetSelectedDevice();
            if (oDevice == null)
                return;

            ModelAccessWrapper.SaveAs(oDevice.strLocation, new Link());
        }

        /// <summary>
        /// Lists the open files; clicking one closes it.
        /// </summary>
        private void MenuItemFileClose_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            MenuItemFileClose.Items.Clear();
            foreach (Location oLocation in App.MyModelAccess.GetLocationList().listLocation)
            {
                if (!oLocation.bIsFile)
                    continue;

                MenuItem oMenuItem = new MenuItem();
                oMenuItem.Header = oLocation.strLocation;
                string strLocation = oLocation.strLocation;
                oMenuItem.Click += (s, args) => ModelAccessWrapper.CloseFile(strLocation);
                MenuItemFileClose.Items.Add(oMenuItem);
            }
            if (MenuItemFileClose.Items.Count == 0)
                MenuItemFileClose.Items.Add(new MenuItem() { Header = "-", IsEnabled = false });
        }

        /// <summary>
        /// Prints the active document.
        /// </summary>
        private void MenuItemPrint_Click(object sender, RoutedEventArgs e)
        {
            DocumentContent oDocument = DocumentArea.SelectedItem as DocumentContent;
            if (oDocument == null)
                return;

            PrintDialog oPrintDialog = new PrintDialog();
            if (oPrintDialog.ShowDialog() == true)
                oPrintDialog.PrintVisual(oDocument, oDocument.Title);
        }

        /// <summary>
        /// Shows the active document as it would be printed.
        /// </summary>
        private void MenuItemPrintPreview_Click(object sender, RoutedEventArgs e)
        {
            DocumentContent oDocument = DocumentArea.SelectedItem as DocumentContent;
            if (oDocument == null)
                return;

            Rectangle oPage = new Rectangle();
            oPage.Width = oDocument.ActualWidth;
            oPage.Height = oDocument.ActualHeight;
            oPage.Fill = new VisualBrush(oDocument);

            Window oPreviewWindow = new Window();
            oPreviewWindow.Title = oDocument.Title;
            oPreviewWindow.Owner = this;
            oPreviewWindow.Width = 800;
            oPreviewWindow.Height = 600;
            oPreviewWindow.Content = new Viewbox() { Child = oPage };
            oPreviewWindow.ShowDialog();
        }

        private void MenuItemExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The device of the active parameter view, else the device selected in the port explorer, else null
        /// </summary>
        private Device GetSelectedDevice()
        {
            ParameterView oParameterView = DocumentArea.SelectedItem as ParameterView;
            if (oParameterView != null)
                return oParameterView.GetParent().Content as Device;

            ImageTreeViewItem oSelectedItem = PortExplorer.PortExplorerTreeView.SelectedItem as ImageTreeViewItem;
            // a file node holds its Location: its device is saved
            if (oSelectedItem != null && oSelectedItem.Content is Location && ((Location)oSelectedItem.Content).bIsFile)
                return ((Location)oSelectedItem.Content).oDevice;
            if (oSelectedItem != null)
                return oSelectedItem.Content as Device;

            return null;
        }

        #endregion file

        #region open files

        /// <summary>
        /// Adds the item "Files" beside the server item of the port explorer, so the file nodes use its context
        /// menus and views, and keeps it current on the same ModelChanged texts the port explorer reacts to.
        /// </summary>
        private void AddFilesItem()
        {
            m_oFilesItem = new ImageTreeViewItem(24, 24, null);
            m_oFilesItem.Text = "Files";
            m_oFilesItem.IsExpanded = true;
            m_oFilesItem.Margin = new Thickness(5.0, 5.0, 0.0, 0.0);
            PortExplorer.PortExplorerTreeView.Items.Add(m_oFilesItem);

            App.MyModelAccess.ModelChanged += new EventHandler(ModelAccess_ModelChanged);
        }

        private void ModelAccess_ModelChanged(object Sender, EventArgs oEventArgs)
        {
            GartarioWCFLibrary.ExternalController.ModelAccess.MyEventArgs oMyEventArgs = oEventArgs as GartarioWCFLibrary.ExternalController.ModelAccess.MyEventArgs;
            if (oMyEventArgs.strInfo == "Disconnect from Server" || oMyEventArgs.strInfo == "Port added" || oMyEventArgs.strInfo == "Port removed" || oMyEventArgs.strInfo == "Device refreshed" || oMyEventArgs.strInfo == "SubDevice refreshed" || oMyEventArgs.strInfo == "SubDevice Clear Flags changed")
            {
                // BeginInvoke: the thread that raised ModelChanged does not wait for the tree
                Dispatcher.BeginInvoke((Action)UpdateFileList);
            }
        }

        /// <summary>
        /// One node per open file (Location.bIsFile) beneath "Files", filled by the port explorer. The node of a
        /// closed file is emptied (its views are closed) and removed.
        /// </summary>
        private void UpdateFileList()
        {
            List<Location> listLocation = App.MyModelAccess.GetLocationList().listLocation;

            for (int iTree = m_oFilesItem.Items.Count - 1; iTree >= 0; iTree = iTree - 1)
            {
                ImageTreeViewItem oFileItem = (ImageTreeViewItem)m_oFilesItem.Items[iTree];
                if (!listLocation.Contains((Location)oFileItem.Content))
                {
                    PortExplorer.UpdateDeviceListRomoveOld(oFileItem, new List<Device>());
                    m_oFilesItem.Items.Remove(oFileItem);
                }
            }

            foreach (Location oLocation in listLocation)
            {
                if (!oLocation.bIsFile)
                    continue;

                ImageTreeViewItem oFileItem = null;
                foreach (ImageTreeViewItem oItem in m_oFilesItem.Items)
                {
                    if (oItem.Content == oLocation)
                        oFileItem = oItem;
                }
                if (oFileItem == null)
                {
                    oFileItem = new ImageTreeViewItem(24, 24, oLocation);
                    oFileItem.Text = oLocation.strLocation;
                    oFileItem.IsExpanded = true;
                    oFileItem.ContextMenu = FindResource("FileContextMenu") as ContextMenu;
                    m_oFilesItem.Items.Add(oFileItem);
                }
                PortExplorer.UpdateDeviceList(oFileItem, oLocation);
            }
        }

        /// <summary>
        /// The location of the file node the file context menu was opened on
        /// </summary>
        private static string GetFileLocation(object sender)
        {
            ContextMenu oContextMenu = (sender as MenuItem).Parent as ContextMenu;
            return ((oContextMenu.PlacementTarget as ImageTreeViewItem).Content as Location).strLocation;
        }

        private void FileContextMenuSave_Click(object sender, RoutedEventArgs e)
        {
            ModelAccessWrapper.Save(GetFileLocation(sender), new Link());
        }

        private void FileContextMenuClose_Click(object sender, RoutedEventArgs e)
        {
            ModelAccessWrapper.CloseFile(GetFileLocation(sender));
        }

        /// <summary>
        /// Asks and opens the file's device as a virtual device (ModelAccessWrapper.SwitchToVirtual); the result
        /// goes to the message list.
        /// </summary>
        private void FileContextMenuSwitchToVirtual_Click(object sender, RoutedEventArgs e)
        {
            string strLocation = GetFileLocation(sender);
            ReturnCode oRC = ModelAccessWrapper.SwitchToVirtual(strLocation);
            Util.ListUtil.AddListItem(MessageListBox, strLocation + " " + oRC.ToString(), oRC == ReturnCode.OK ? Brushes.LightGreen : Brushes.Tomato, true);
        }

        #endregion open files

        #region tools

        private void MenuItemManualParameterQuery_Click(object sender, RoutedEventArgs e)
        {
            ManualParameterQueryWindow oManualParameterQueryWindow = new ManualParameterQueryWindow();
            oManualParameterQueryWindow.Owner = this;
            oManualParameterQueryWindow.ShowDialog();
        }

        private void MenuItemParameterTransfer_Click(object sender, RoutedEventArgs e)
        {
            ParameterTransferWindow oParameterTransferWindow = new ParameterTransferWindow();
            oParameterTransferWindow.Owner = this;
            oParameterTransferWindow.ShowDialog();
        }

        private void MenuItemPassword_Click(object sender, RoutedEventArgs e)
        {
            PasswordCheckWindow oPasswordCheckWindow = new PasswordCheckWindow(false);
            oPasswordCheckWindow.Owner = this;
            oPasswordCheckWindow.ShowDialog();
        }

        private void MenuItemDeactivatePassword_Click(object sender, RoutedEventArgs e)
        {
            ModelAccessWrapper.DeactivatePassword();
        }

        private void MenuItemAbout_Click(object sender, RoutedEventArgs e)
        {
            AboutWindow oAboutWindow = new AboutWindow();
            oAboutWindow.Owner = this;
            oAboutWindow.ShowDialog();
        }

        #endregion tools
    }
}
