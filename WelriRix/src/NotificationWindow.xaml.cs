/*
 * Shows a popup with translated text on a caller-chosen background, optionally with OK and Cancel
 * buttons. In auto-close mode the Loaded and MouseDown handlers stay attached: loading starts a
 * two-second timer that closes the window, and any mouse press closes it at once. Otherwise the
 * constructors detach both handlers. Closing turns the cancel flag into DialogResult, so only the
 * Cancel button yields false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WelriRix.Language;
using System;
using System.Windows.Threading;
using GartarioWCFLibrary.Model;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace WelriRix
{
    public partial class NotificationWindow : Window
    {

        /// <summary>
        /// Set only by the Cancel button and read in the Closing handler.
        /// </summary>
        private bool bCancel = false;
        private DispatcherTimer _popupTimer;

        public NotificationWindow(string myStringToTranslate, bool withOkButton, bool withCancelButton, bool withAutoClose, System.Windows.Media.Brush myBackgroundBrush)
        {
            InitializeComponent();
            if (withOkButton)
            {
                this.NotificationOkButton.Visibility = Visibility.Visible;
            }
            if (withCancelButton)
            {
                this.NotificationCancelButton.Visibility = Visibility.Visible;
            }
            // Showing either button turns auto-close off even when withAutoClose is true; only
            // withAutoClose true with no buttons keeps both handlers attached.
            if (!withAutoClose || withOkButton || withCancelButton)
            {
                //the auto close functionality
                this.Loaded -= NotificationWindow_Loaded;
                this.MouseDown -= NotificationWindow_MouseDown;
            }

            this.NotificationTextBlock.SetBinding(TextBlock.TextProperty, LanguageHelper.GetTranslatorBinding(myStringToTranslate));
            this.NotificationBorder.Background = myBackgroundBrush;
        }

        public NotificationWindow(string[] astrStringToTranslate, bool withOkButton, bool withCancelButton, bool withAutoClose, System.Windows.Media.Brush myBackgroundBrush)
        {
            InitializeComponent();
            if (withOkButton)
            {
                this.NotificationOkButton.Visibility = Visibility.Visible;
            }
            if (withCancelButton)
            {
                this.NotificationCancelButton.Visibility = Visibility.Visible;
            }
            if (!withAutoClose || withOkButton || withCancelButton)
            {
                //the auto close functionality
                this.Loaded -= NotificationWindow_Loaded;
                this.MouseDown -= NotificationWindow_MouseDown;
            }
            // The strings go through a translator multi-binding with '\n' passed as the separator.
            this.NotificationTextBlock.SetBinding(TextBlock.TextProperty, LanguageHelper.GetTranslatorMultiBinding(astrStringToTranslate, '\n'));

            this.NotificationBorder.Background = myBackgroundBrush;
        }
 

        private void NotificationOkButton_Click(object sender, RoutedEventArgs e)
        {
            this._popupTimer = null;
            Close();
        }

        private void NotificationCancelButton_Click(object sender, RoutedEventArgs e)
        {
            bCancel = true;
            this._popupTimer = null;
            bCancel = true;
            Close();
        }

        private void NotificationWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Created only when the Loaded handler is still attached, that is in auto-close mode;
            // every close path clears this field before calling Close.
            _popupTimer = new DispatcherTimer(DispatcherPriority.Normal);
            // Two seconds after loading, the tick closes the window unless a mouse press closed it
            // earlier.
            _popupTimer.Interval = (TimeSpan.FromMilliseconds(2000));
            _popupTimer.Tick += (objectSender, eventArgs) =>
            {
                this._popupTimer = null;
                Close();
            };
            _popupTimer.Start();
            

        }

        private void NotificationWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this._popupTimer = null;
            Close();
        }



        private void NotificationWindow_Closing(object sender, CancelEventArgs e)
        {
            // Every path except the Cancel button, including the timer, a mouse press and OK,
            // reports true.
            if (bCancel)
            {
                DialogResult = false;
            }
            else
            {
                DialogResult = true;
            }
        }
    }
}
