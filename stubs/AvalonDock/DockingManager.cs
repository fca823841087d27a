// Stand-in for AvalonDock 1.x DockingManager and DocumentPane (the real library is not available here).
// The manager is a plain content control; the pane is a tab control whose tabs show each content's
// Title and a close button that calls ManagedContent.Close(). No splitting, floating or docking.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

namespace AvalonDock
{
    /// <summary>
    /// Holds the document pane (its Content)
    /// </summary>
    [ContentProperty("Content")]
    public class DockingManager : ContentControl
    {
        /// <summary>
        /// The first DocumentPane in the content, where Show puts new contents
        /// </summary>
        internal DocumentPane MainDocumentPane
        {
            get { return FindPane(Content as DependencyObject); }
        }

        private static DocumentPane FindPane(DependencyObject oElement)
        {
            if (oElement == null)
                return null;
            if (oElement is DocumentPane)
                return (DocumentPane)oElement;
            foreach (object oChild in LogicalTreeHelper.GetChildren(oElement))
            {
                DocumentPane oPane = FindPane(oChild as DependencyObject);
                if (oPane != null)
                    return oPane;
            }
            return null;
        }
    }

    /// <summary>
    /// Shows its ManagedContent items as tabs
    /// </summary>
    public class DocumentPane : TabControl
    {
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            ManagedContent oContent = item as ManagedContent;
            TabItem oTabItem = element as TabItem;
            if (oContent == null || oTabItem == null)
                return;

            // tab header: title and a button that closes the content
            StackPanel oHeader = new StackPanel();
            oHeader.Orientation = Orientation.Horizontal;
            TextBlock oTitle = new TextBlock();
            oTitle.VerticalAlignment = VerticalAlignment.Center;
            oTitle.SetBinding(TextBlock.TextProperty, new Binding("Title") { Source = oContent });
            oHeader.Children.Add(oTitle);
            Button oCloseButton = new Button();
            oCloseButton.Content = "x";
            oCloseButton.Margin = new Thickness(6, 0, 0, 0);
            oCloseButton.Padding = new Thickness(3, 0, 3, 0);
            oCloseButton.Click += (s, e) => oContent.Close();
            oHeader.Children.Add(oCloseButton);
            oTabItem.Header = oHeader;
        }
    }
}
