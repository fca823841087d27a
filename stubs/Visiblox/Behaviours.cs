// Stand-in for the Visiblox chart behaviours (the real library is not available here).
// The behaviours hold their settings; the stand-in chart does not act on the mouse.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Input;

namespace Visiblox.Charts
{
    /// <summary>Axes a zoom acts on</summary>
    public enum ZoomMode
    {
        XY,
    }

    /// <summary>
    /// Base of the behaviours; BehaviourActivator holds what starts the behaviour
    /// </summary>
    public class BehaviourBase : DependencyObject
    {
        public static readonly DependencyProperty BehaviourActivatorProperty =
            DependencyProperty.Register("BehaviourActivator", typeof(object), typeof(BehaviourBase), new PropertyMetadata(null));
    }

    /// <summary>Holds several behaviours of one chart</summary>
    public class BehaviourManager : BehaviourBase
    {
        public BehaviourManager()
        {
            Behaviours = new ObservableCollection<BehaviourBase>();
        }

        public bool AllowMultipleEnabled { get; set; }
        public ObservableCollection<BehaviourBase> Behaviours { get; private set; }
    }

    /// <summary>Zoom by mouse</summary>
    public class ZoomBehaviour : BehaviourBase
    {
        /// <summary>Raised when a zoom ended</summary>
        public event EventHandler ZoomEnded;

        public bool AnimationEnabled { get; set; }
        public bool DisableAxisRendering { get; set; }
        public bool DisableDataLabelRendering { get; set; }
        public ZoomMode ZoomMode { get; set; }
    }

    /// <summary>Pan by mouse</summary>
    public class PanBehaviour : BehaviourBase
    {
        public bool XPanEnabled { get; set; }
        public bool YPanEnabled { get; set; }
    }

    /// <summary>
    /// Turns "LeftMouse" / "RightMouse" into the MouseButton that activates a behaviour
    /// </summary>
    public class StringToActivatorConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string strValue = value as string;
            if (strValue == null)
                return base.ConvertFrom(context, culture, value);
            if (strValue.EndsWith("Mouse"))
                strValue = strValue.Substring(0, strValue.Length - "Mouse".Length);
            return (MouseButton)Enum.Parse(typeof(MouseButton), strValue);
        }
    }
}
