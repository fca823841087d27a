/*
 * Checks or unchecks, from context-menu items, every toggle button in the control's wrap panel.
 * After each state change it raises a Click event on that button so its Click handlers run as for
 * a user click. Children that are not toggle buttons are skipped.
 */
using System.Windows;
using System.Windows.Controls;

namespace WelriRix
{
    /// <summary>
    /// Interaction logic for BitFieldControl.xaml
    /// </summary>
    
    
    public partial class BitFieldControl : UserControl
    {

        #region constructor
        public BitFieldControl()
        {
            // Loads the XAML, which creates ParamWrapPanel, so this must run before either handler
            // can use it.
            InitializeComponent();

        }
        #endregion

        #region event handling

        // select all params menue event handling
        private void BitFieldControlContextMenueSelectAllItem_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in ParamWrapPanel.Children)
            {
                // Setting IsChecked alone raises no Click, so the raise below is what informs
                // Click listeners.
                if (item is System.Windows.Controls.Primitives.ToggleButton)
                {
                    (item as System.Windows.Controls.Primitives.ToggleButton).IsChecked = true;
                    (item as System.Windows.Controls.Primitives.ToggleButton).RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ToggleButton.ClickEvent));
                }
            }
        }

        // unselect all params menue event handling
        private void BitFieldControlContextMenueUnselectAllItem_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in ParamWrapPanel.Children)
            {
                // Raising Click directly does not toggle the state back, so every button stays
                // unchecked.
                if (item is System.Windows.Controls.Primitives.ToggleButton)
                {
                    (item as System.Windows.Controls.Primitives.ToggleButton).IsChecked = false;
                    (item as System.Windows.Controls.Primitives.ToggleButton).RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ToggleButton.ClickEvent));
                }
            }
        }

        #endregion
    }
}
