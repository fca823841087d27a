using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace WelriRix.Util
{
    /// <summary>
    /// Helpers for bitmaps
    /// </summary>
    public static class BitmapUtil
    {
        /// <summary>
        /// Draws oOverlay over oBase, both at the size of oBase
        /// </summary>
        public static ImageSource CombineBitmap(BitmapImage oBase, BitmapImage oOverlay)
        {
            Rect oRect = new Rect(0, 0, oBase.Width, oBase.Height);
            DrawingGroup oDrawingGroup = new DrawingGroup();
            oDrawingGroup.Children.Add(new ImageDrawing(oBase, oRect));
            oDrawingGroup.Children.Add(new ImageDrawing(oOverlay, oRect));
            return new DrawingImage(oDrawingGroup);
        }
    }
}
