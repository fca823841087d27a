/*
 * Modal dialog that asks for a password and sets DialogResult to true when the entry passes. In
 * normal mode the entry goes to ModelAccessWrapper.CheckPassword. In downgrade mode it is compared
 * with a fixed string, and a green or red NotificationWindow reports the outcome first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WelriRix
{
    /// <summary>
    /// Interaction logic for PasswordCheckWindow.xaml
    /// compare password of the current user with entered password
    /// </summary>
    public partial class PasswordCheckWindow : Window
    {
        /// <summary>
        /// Fixed at construction; it selects which prompt text is visible and which check Unlock
        /// runs.
        /// </summary>
        private bool m_bDowngrade;

        public PasswordCheckWindow(bool bDowngrade = false)
        {

            this.m_bDowngrade = bDowngrade;

            InitializeComponent();

            if (bDowngrade == false)
            {
                PasswordCheckTextBlock.Visibility = Visibility.Visible;
                PasswordDowngradeTextBlock.Visibility = Visibility.Hidden;
            }
            else
            {

                PasswordCheckTextBlock.Visibility = Visibility.Hidden;
                PasswordDowngradeTextBlock.Visibility = Visibility.Visible;
            }

            PasswordCheckPasswordBox.Focus();
        }

        /// <summary>
        /// With an empty box Unlock is disabled and Enter goes to Cancel; once text is typed, Enter
        /// goes to Unlock.
        /// </summary>
        private void PasswordCheckPasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (PasswordCheckPasswordBox.Password != "")
            {
                PasswordCheckUnlockButton.IsEnabled = true;
                PasswordCheckUnlockButton.IsDefault = true;
                PasswordCheckCancelButton.IsDefault = false;
            }
            else
            {
                PasswordCheckUnlockButton.IsEnabled = false;
                PasswordCheckUnlockButton.IsDefault = false;
                PasswordCheckCancelButton.IsDefault = true;
            }
        }

        /// <summary>
        /// Setting DialogResult closes a window shown with ShowDialog, so a wrong password returns
        /// false and closes the dialog rather than allowing a retry.
        /// </summary>
        private void PasswordCheckUnlockButton_Click(object sender, RoutedEventArgs e)
        {
            bool bState = false;
            if (this.m_bDowngrade == false)
            {

                if (this.m_bDowngrade == false && ModelAccessWrapper.CheckPassword(PasswordCheckPasswordBox.Password))
                {
                    bState = true;
                }
            }
            else
            {
                // String CompareTo uses the current culture; a result of 0 counts as a match.
                if (PasswordCheckPasswordBox.Password.CompareTo("DOWNGRADE_PASSWORD_PLACEHOLDER") == 0)
                {


                    NotificationWindow oInfo = new NotificationWindow("NotificationWindowPasswordCorrect", false, false, true, Brushes.LimeGreen);
                    oInfo.Owner = Application.Current.MainWindow;
                    oInfo.ShowDialog();


                    bState = true;
                }
                else
                {


                    NotificationWindow oInfo = new NotificationWindow("NotificationWindowPasswordWrong", true, false, false, Brushes.Tomato);
                    oInfo.Owner = Application.Current.MainWindow;
                    oInfo.ShowDialog();

                }
            }



            this.DialogResult = bState;
            return;
        }

        private void PasswordCheckCancelButton_Click(object sender, RoutedEventArgs e)
        {
            return;
        }

    }
}
