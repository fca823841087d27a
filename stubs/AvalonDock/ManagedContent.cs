// Stand-in for AvalonDock 1.x ManagedContent and DocumentContent (the real library is not available here).
// Holds title and icon, shows itself as the selected item of a DocumentPane and closes with a cancelable
// Closing event. No floating, no docking.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AvalonDock
{
    /// <summary>
    /// Content that a DocumentPane shows as one tab
    /// </summary>
    public class ManagedContent : ContentControl
    {
        /// <summary>Title shown on the tab</summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(ManagedContent), new FrameworkPropertyMetadata(null));

        /// <summary>Icon shown on the tab</summary>
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(ImageSource), typeof(ManagedContent), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Raised by Close() before the content leaves its pane; Cancel keeps it
        /// </summary>
        public event EventHandler<CancelEventArgs> Closing;

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public ImageSource Icon
        {
            get { return (ImageSource)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        /// <summary>
        /// The pane that holds this content (its logical parent), or null
        /// </summary>
        internal DocumentPane ContainerPane
        {
            get { return LogicalTreeHelper.GetParent(this) as DocumentPane; }
        }

        /// <summary>
        /// True while this content is the selected one of its pane
        /// </summary>
        public bool IsActiveDocument
        {
            get
            {
                DocumentPane oPane = ContainerPane;
                return oPane != null && oPane.SelectedItem == this;
            }
        }

        /// <summary>
        /// Shows the content: adds it to the manager's document pane when it is in no pane yet and selects it
        /// </summary>
        public void Show(DockingManager oManager)
        {
            DocumentPane oPane = ContainerPane;
            if (oPane == null && oManager != null)
            {
                oPane = oManager.MainDocumentPane;
                if (oPane != null)
                    oPane.Items.Add(this);
            }
            if (oPane != null)
                oPane.SelectedItem = this;
        }

        /// <summary>
        /// Raises Closing and, unless cancelled, removes the content from its pane
        /// </summary>
        public void Close()
        {
            CancelEventArgs oArgs = new CancelEventArgs();
            if (Closing != null)
                Closing(this, oArgs);
            if (oArgs.Cancel)
                return;

            DocumentPane oPane = ContainerPane;
            if (oPane != null)
                oPane.Items.Remove(this);
        }
    }

    /// <summary>
    /// A document (one tab of a DocumentPane)
    /// </summary>
    public class DocumentContent : ManagedContent
    {
    }
}
