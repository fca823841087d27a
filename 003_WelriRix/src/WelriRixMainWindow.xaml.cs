using System;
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
        public WelriRixMainWindow()
        {
            // The language is set before the controls are built, so their texts resolve at once.
            App.MyLanguageHandler.SetLanguageResource(App.MySettings.strLanguageCode);

            InitializeComponent();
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
            if (oSelectedItem != null)
                return oSelectedItem.Content as Device;

            return null;
        }

        #endregion file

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
