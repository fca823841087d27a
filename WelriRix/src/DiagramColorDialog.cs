/*
 * Builds a small modal WPF window entirely in code. It has three sliders from 0 to 255 for red,
 * green and blue, one slider from 0.5 to 10 for the line thickness, a preview bar that follows
 * them, and OK and Cancel buttons. The chosen values are not stored apart from the sliders: both
 * properties read the sliders when asked, and they can be read after ShowDialog returns.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace WelriRix
{
    /// <summary>
    /// Dialog to choose colour (red, green, blue) and thickness of a series line. ShowDialog gives true
    /// on OK; SelectedColor and oStrokeThickness hold the choice.
    /// </summary>
    class DiagramColorDialog : Window
    {
        private Slider m_oSliderR;
        private Slider m_oSliderG;
        private Slider m_oSliderB;
        private Slider m_oSliderThickness;
        private Rectangle m_oPreview;

        public DiagramColorDialog(Color oColor, double dStrokeThickness)
        {
            Title = "Line";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            StackPanel oPanel = new StackPanel();
            oPanel.Margin = new Thickness(10);

            m_oSliderR = AddSlider(oPanel, "R", 0, 255, oColor.R);
            m_oSliderG = AddSlider(oPanel, "G", 0, 255, oColor.G);
            m_oSliderB = AddSlider(oPanel, "B", 0, 255, oColor.B);
            // The thickness slider starts at the caller's value. The Slider clamps a value outside
            // 0.5 to 10 to the nearer end, so 12 comes out as 10.
            m_oSliderThickness = AddSlider(oPanel, "—", 0.5, 10, dStrokeThickness);

            m_oPreview = new Rectangle();
            m_oPreview.Height = 20;
            m_oPreview.Margin = new Thickness(0, 5, 0, 5);
            oPanel.Children.Add(m_oPreview);

            StackPanel oButtons = new StackPanel();
            oButtons.Orientation = Orientation.Horizontal;
            oButtons.HorizontalAlignment = HorizontalAlignment.Right;
            Button oOkButton = new Button() { Content = "OK", IsDefault = true, MinWidth = 70, Margin = new Thickness(5, 0, 0, 0) };
            // Setting DialogResult closes the window, and ShowDialog then returns true. IsDefault
            // lets Enter act as OK. IsCancel lets Escape or Cancel close the window with false.
            oOkButton.Click += (s, e) => DialogResult = true;
            Button oCancelButton = new Button() { Content = "Cancel", IsCancel = true, MinWidth = 70, Margin = new Thickness(5, 0, 0, 0) };
            oButtons.Children.Add(oOkButton);
            oButtons.Children.Add(oCancelButton);
            oPanel.Children.Add(oButtons);

            Content = oPanel;
            // The sliders are given their start values before their ValueChanged handlers are
            // attached, so this call is what first paints the preview. It also replaces the height
            // of 20 set above.
            UpdatePreview();
        }

        /// <summary>Colour chosen</summary>
        public Color SelectedColor
        {
            // The casts to byte drop the fraction, because the sliders do not snap to whole
            // numbers. For example, 127.8 gives 127.
            get { return Color.FromRgb((byte)m_oSliderR.Value, (byte)m_oSliderG.Value, (byte)m_oSliderB.Value); }
        }

        /// <summary>Line thickness chosen</summary>
        public double oStrokeThickness
        {
            get { return m_oSliderThickness.Value; }
        }

        private Slider AddSlider(StackPanel oPanel, string strLabel, double dMin, double dMax, double dValue)
        {
            DockPanel oRow = new DockPanel();
            Label oLabel = new Label() { Content = strLabel, Width = 30 };
            DockPanel.SetDock(oLabel, Dock.Left);
            oRow.Children.Add(oLabel);
            Slider oSlider = new Slider() { Minimum = dMin, Maximum = dMax, Value = dValue, Width = 200, VerticalAlignment = VerticalAlignment.Center };
            // The handler is attached only after Value is set in the initializer, so creating the
            // slider does not trigger a preview update.
            oSlider.ValueChanged += (s, e) => UpdatePreview();
            oRow.Children.Add(oSlider);
            oPanel.Children.Add(oRow);
            return oSlider;
        }

        private void UpdatePreview()
        {
            // Until the constructor has created the rectangle there is nothing to repaint, so an
            // early call does nothing.
            if (m_oPreview == null)
                return;
            m_oPreview.Fill = new SolidColorBrush(SelectedColor);
            // The bar grows with the thickness: 2 gives a height of 12, and 10 gives 20.
            m_oPreview.Height = 10 + oStrokeThickness;
        }
    }
}
