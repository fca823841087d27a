// Stand-in for the Visiblox series types (the real library is not available here).
// A series holds its data series, Y axis and line settings; it draws nothing.
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media;
using Visiblox.Charts.Primitives;

namespace Visiblox.Charts
{
    /// <summary>How null points are drawn</summary>
    public enum NullHandlingMode
    {
        Gap,
    }

    /// <summary>A series of a chart</summary>
    public interface IChartSeries
    {
    }

    /// <summary>The data of a series, with the title the legend shows</summary>
    public interface IDataSeries : System.Collections.IEnumerable
    {
        object Title { get; set; }
    }

    /// <summary>The series of a chart</summary>
    public class SeriesCollection<T> : ObservableCollection<T>
    {
    }

    /// <summary>A line series that leaves gaps for null points</summary>
    public class DiscontinuousLineSeries : ChartSeriesCommonBase
    {
        public DiscontinuousLineSeries()
        {
            LineStroke = new SolidColorBrush(Colors.Black);
            LineStrokeThickness = 1.0;
        }

        public Brush LineStroke { get; set; }
        public double LineStrokeThickness { get; set; }
        public ControlTemplate LegendItemTemplate { get; set; }
        public NullHandlingMode NullHandlingMode { get; set; }
        public bool ShowPoints { get; set; }
    }
}

namespace Visiblox.Charts.Primitives
{
    /// <summary>
    /// Common part of the series: data series and Y axis
    /// </summary>
    public class ChartSeriesCommonBase : Control, IChartSeries
    {
        public IDataSeries DataSeries { get; set; }
        public IAxis YAxis { get; set; }

        /// <summary>X range of the series; the stand-in keeps no X axis per series</summary>
        public IRange XRange
        {
            get { return null; }
        }

        /// <summary>Y range of the series: the actual range of its Y axis</summary>
        public IRange YRange
        {
            get { return YAxis != null ? YAxis.ActualRange : null; }
        }
    }
}
