// Stand-in for the Visiblox chart control (the real library is not available here).
// Holds its axes, series, behaviour and legend settings; it draws nothing.
using System.Windows.Controls;

namespace Visiblox.Charts
{
    /// <summary>Where the legend stands</summary>
    public enum LegendPosition
    {
        Bottom,
    }

    /// <summary>
    /// A chart: axes, series, behaviour and legend settings
    /// </summary>
    public class Chart : Control
    {
        public Chart()
        {
            Series = new SeriesCollection<IChartSeries>();
        }

        public IAxis XAxis { get; set; }
        public IAxis YAxis { get; set; }
        public IAxis SecondaryXAxis { get; set; }
        public IAxis SecondaryYAxis { get; set; }
        public SeriesCollection<IChartSeries> Series { get; private set; }
        public BehaviourBase Behaviour { get; set; }
        public LegendPosition LegendPosition { get; set; }
        public ControlTemplate LegendTemplate { get; set; }
    }
}
