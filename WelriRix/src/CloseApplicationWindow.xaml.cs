using System.Windows;

namespace WelriRix
{
    public partial class CloseApplicationWindow : Window
    {
        /// <summary>
        /// CloseApplicationWindow Constructor
        /// </summary>
        public CloseApplicationWindow()
        {
            // OK sets DialogResult, which closes the window and makes ShowDialog return true.
            // Cancel is marked IsCancel, so Cancel or Escape closes a modal dialog with false.
            InitializeComponent();
        }

        #region event handling
        /// <summary>
        /// Ok button event handling [Close]
        /// </summary>
        /// <param name="sender">ok button</param>
        /// <param name="e"></param>
        private void CloseApplicationOkButton_Click(object sender, RoutedEventArgs e)
        {
            // close application           
            DialogResult = true;
        }
        #endregion

        /// <summary>
        /// Cancel button event handling [Return]
        /// </summary>
        /// <param name="sender">cancel button</param>
        /// <param name="e"></param>
        private void CloseApplicationCancelButton_Click(object sender, RoutedEventArgs e)
        {
            
        }
    }
}
