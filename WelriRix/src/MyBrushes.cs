/*
 * Chooses the background brush for a displayed Param. An unchanged value gets Cornsilk; a changed
 * one gets Coral when its property is writable, or PeachPuff when it is read-only. GetBackground
 * checks bChanged first, GetBackgroundChanged assumes a change, and GetBackgroundActualValues
 * ignores its argument.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WelriRix
{
    public sealed class MyBrushes
    {
        public static SolidColorBrush DataUnchanged { get { return Brushes.Cornsilk; } }
        public static SolidColorBrush DataChangedReadWrite { get { return Brushes.Coral; } }
        public static SolidColorBrush DataChangedReadOnly { get { return Brushes.PeachPuff; } }

        public static Brush GetBackground(GartarioWCFLibrary.Model.Param oParam)
        {
            // oProperty is only read when bChanged is true, so an unchanged Param never touches
            // it.
            if (oParam.bChanged)
            {
                if (oParam.oProperty.bCanWrite)
                {
                    return MyBrushes.DataChangedReadWrite;
                }
                else
                {
                    return MyBrushes.DataChangedReadOnly;
                }
            }
            return MyBrushes.DataUnchanged;
        }

        public static Brush GetBackgroundChanged(GartarioWCFLibrary.Model.Param oParam)
        {
            if (oParam.oProperty.bCanWrite)
            {
                return MyBrushes.DataChangedReadWrite;
            }
            else
            {
                return MyBrushes.DataChangedReadOnly;
            }
        }

        public static Brush GetBackgroundActualValues(GartarioWCFLibrary.Model.Param oParam)
        {
            return MyBrushes.DataUnchanged;
        }
    }
}
