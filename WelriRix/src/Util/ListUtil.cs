using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace WelriRix.Util
{
    /// <summary>
    /// Helpers for list boxes
    /// </summary>
    public static class ListUtil
    {
        /// <summary>
        /// Adds a line to the list box on oBackground. oContent is a string, a binding (its text follows
        /// the binding) or a List&lt;object&gt; of both, shown one after another.
        /// bScrollIntoView shows the new line.
        /// </summary>
        public static void AddListItem(ListBox oListBox, object oContent, Brush oBackground, bool bScrollIntoView)
        {
            StackPanel oStackPanel = new StackPanel();
            oStackPanel.Orientation = Orientation.Horizontal;

            List<object> listParts = oContent as List<object>;
            if (listParts == null)
                listParts = new List<object> { oContent };

            foreach (object oPart in listParts)
            {
                TextBlock oTextBlock = new TextBlock();
                BindingBase oBinding = oPart as BindingBase;
                if (oBinding != null)
                    oTextBlock.SetBinding(TextBlock.TextProperty, oBinding);
                else
                    oTextBlock.Text = oPart == null ? "" : oPart.ToString();
                oStackPanel.Children.Add(oTextBlock);
            }

            ListBoxItem oItem = new ListBoxItem();
            oItem.Content = oStackPanel;
            oItem.Background = oBackground;
            oListBox.Items.Add(oItem);

            if (bScrollIntoView)
                oListBox.ScrollIntoView(oItem);
        }
    }
}
