using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using WelriRix.Language;

namespace WelriRix
{
    /// <summary>
    /// Tree entry with an image and a text. Content holds the model object the entry stands for
    /// (Location, Device, SubDevice, ...), m_oCurrentView the view opened from it.
    /// </summary>
    public class ImageTreeViewItem : TreeViewItem
    {
        /// <summary>Text shown beside the image</summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(ImageTreeViewItem), new FrameworkPropertyMetadata(""));

        private Image m_oImage;
        private TextBlock m_oTextBlock;
        private object m_oContent;
        private string m_strTextSort;

        /// <summary>The view opened from this entry, null while none is open</summary>
        public object m_oCurrentView;

        /// <summary>
        /// Builds the header of an image of nWidth x nHeight and the text block bound to Text.
        /// </summary>
        public ImageTreeViewItem(int nWidth, int nHeight, object oContent)
        {
            m_oContent = oContent;

            StackPanel oStackPanel = new StackPanel();
            oStackPanel.Orientation = Orientation.Horizontal;

            m_oImage = new Image();
            m_oImage.Width = nWidth;
            m_oImage.Height = nHeight;
            m_oImage.VerticalAlignment = VerticalAlignment.Center;
            oStackPanel.Children.Add(m_oImage);

            // a TextBlock, not a Label: a Label would take an underscore in the text for an access key
            m_oTextBlock = new TextBlock();
            m_oTextBlock.VerticalAlignment = VerticalAlignment.Center;
            m_oTextBlock.Margin = new Thickness(5, 0, 5, 0);
            m_oTextBlock.SetBinding(TextBlock.TextProperty, new Binding("Text") { Source = this });
            oStackPanel.Children.Add(m_oTextBlock);

            Header = oStackPanel;
        }

        /// <summary>
        /// The model object of this entry
        /// </summary>
        public object Content
        {
            get { return m_oContent; }
            set { m_oContent = value; }
        }

        public ImageSource SelectedImage
        {
            get { return m_oImage.Source; }
            set { m_oImage.Source = value; }
        }

        /// <summary>
        /// The text shown; it follows a language or label binding set on it
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// Sort key of the entry; the text unless one is set
        /// </summary>
        public string TextSort
        {
            get { return m_strTextSort ?? Text; }
            set { m_strTextSort = value; }
        }

        /// <summary>
        /// Binds the text to the translation of the given key
        /// </summary>
        public string SetLanguageTextBinding
        {
            set { SetBinding(TextProperty, LanguageHelper.GetTranslatorBinding(value)); }
        }

        /// <summary>
        /// Binds the text to the given binding
        /// </summary>
        public Binding SetLabelContentBinding
        {
            set { SetBinding(TextProperty, value); }
        }

        public string SetToolTip
        {
            set { ToolTip = value; }
        }

        /// <summary>
        /// Tooltip with the translation of the given key
        /// </summary>
        public string SetToolTipBinding
        {
            set
            {
                Label oContentTooltip = new Label();
                oContentTooltip.SetBinding(Label.ContentProperty, LanguageHelper.GetTranslatorBinding(value));
                ToolTip = oContentTooltip;
            }
        }
    }
}
