// Stand-in for the Visiblox axes, ranges and zoom (the real library is not available here).
// An axis holds its range, zoom and title; its actual range is the range it was given.
using System;
using System.Windows;
using Visiblox.Charts.Primitives;

namespace Visiblox.Charts
{
    /// <summary>Range of an axis</summary>
    public interface IRange
    {
        IComparable Minimum { get; set; }
        IComparable Maximum { get; set; }
        IComparable EffectiveMinimum { get; }
        IComparable EffectiveMaximum { get; }
    }

    /// <summary>An axis of a chart</summary>
    public interface IAxis
    {
        IRange Range { get; set; }
        IRange ActualRange { get; }
        IRange ActualRenderedRange { get; }
        bool Rendered { get; }
        Zoom Zoom { get; }
        object Title { get; set; }
        IRange CreateRange();
    }

    /// <summary>Zoom of an axis: scale 1 and offset 0 show the whole range</summary>
    public class Zoom
    {
        public Zoom()
        {
            Scale = 1.0;
            Offset = 0.0;
        }

        public Zoom(Zoom oZoom)
        {
            Scale = oZoom.Scale;
            Offset = oZoom.Offset;
        }

        public double Scale { get; set; }
        public double Offset { get; set; }
    }

    /// <summary>Axis of double values</summary>
    public class LinearAxis : AxisBase
    {
        public override IRange CreateRange()
        {
            return new ValueRange(0.0, 0.0);
        }
    }

    /// <summary>Axis of DateTime values</summary>
    public class DateTimeAxis : AxisBase
    {
        public override IRange CreateRange()
        {
            return new ValueRange(DateTime.MinValue, DateTime.MinValue);
        }
    }

    /// <summary>
    /// Sets axes to a zoom
    /// </summary>
    public static class ZoomHelper
    {
        /// <summary>
        /// Gives each axis its zoom (at once, the stand-in does not animate) and then calls oCompleted
        /// </summary>
        public static void AnimateZoomTo(System.Collections.Generic.IDictionary<IAxis, Zoom> dicDesiredZooms, double dDuration, EventHandler oCompleted)
        {
            foreach (System.Collections.Generic.KeyValuePair<IAxis, Zoom> oPair in dicDesiredZooms)
            {
                AxisBase oAxis = oPair.Key as AxisBase;
                if (oAxis != null)
                    oAxis.SetCurrentValue(AxisBase.ZoomProperty, new Zoom(oPair.Value));
            }
            if (oCompleted != null)
                oCompleted(null, EventArgs.Empty);
        }
    }

    /// <summary>A range with a minimum and a maximum</summary>
    internal class ValueRange : IRange
    {
        public ValueRange(IComparable oMinimum, IComparable oMaximum)
        {
            Minimum = oMinimum;
            Maximum = oMaximum;
        }

        public IComparable Minimum { get; set; }
        public IComparable Maximum { get; set; }
        public IComparable EffectiveMinimum { get { return Minimum; } }
        public IComparable EffectiveMaximum { get { return Maximum; } }
    }
}

namespace Visiblox.Charts.Primitives
{
    /// <summary>
    /// Common part of the axes: range, zoom, title and grid line setting
    /// </summary>
    public abstract class AxisBase : System.Windows.Controls.Control, IAxis
    {
        public static readonly DependencyProperty RangeProperty =
            DependencyProperty.Register("Range", typeof(IRange), typeof(AxisBase), new PropertyMetadata(null));
        public static readonly DependencyProperty ZoomProperty =
            DependencyProperty.Register("Zoom", typeof(Zoom), typeof(AxisBase), new PropertyMetadata(null));
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(object), typeof(AxisBase), new PropertyMetadata(null));
        public static readonly DependencyProperty ShowMajorGridlinesProperty =
            DependencyProperty.Register("ShowMajorGridlines", typeof(bool), typeof(AxisBase), new PropertyMetadata(true));

        protected AxisBase()
        {
            Zoom = new Zoom();
        }

        public IRange Range
        {
            get { return (IRange)GetValue(RangeProperty); }
            set { SetValue(RangeProperty, value); }
        }

        public Zoom Zoom
        {
            get { return (Zoom)GetValue(ZoomProperty); }
            set { SetValue(ZoomProperty, value); }
        }

        public object Title
        {
            get { return GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public bool ShowMajorGridlines
        {
            get { return (bool)GetValue(ShowMajorGridlinesProperty); }
            set { SetValue(ShowMajorGridlinesProperty, value); }
        }

        /// <summary>The range the axis shows: the range it was given</summary>
        public IRange ActualRange
        {
            get { return Range; }
        }

        public IRange ActualRenderedRange
        {
            get { return Range; }
        }

        /// <summary>True once the axis is loaded in a window</summary>
        public bool Rendered
        {
            get { return IsLoaded; }
        }

        public abstract IRange CreateRange();
    }
}
