// Stand-in for the Visiblox data filter strategies (the real library is not available here).
// Each strategy holds its settings; the stand-in filters nothing.
using System.Collections.Generic;

namespace Visiblox.Charts
{
    /// <summary>How a dynamic filter picks its strategy</summary>
    public enum DynamicFilterMode
    {
        Aggressive,
    }

    /// <summary>A strategy that thins out the points of a series</summary>
    public interface IFilterStrategy
    {
    }

    /// <summary>Picks one of its strategies by zoom scale</summary>
    public class DynamicFilterStrategy : IFilterStrategy
    {
        public DynamicFilterStrategy()
        {
            FilterStrategies = new List<FilterStrategyZoomScale>();
        }

        public DynamicFilterMode FilterMode { get; set; }
        public List<FilterStrategyZoomScale> FilterStrategies { get; private set; }
    }

    /// <summary>A strategy and the zoom scale it is used from</summary>
    public class FilterStrategyZoomScale
    {
        public IFilterStrategy FilterStrategy { get; set; }
        public double ZoomScale { get; set; }
    }

    public class IterativeEndPointFitFilterStrategy : IFilterStrategy
    {
        public double MaximumDistanceFromLineSegment { get; set; }
    }

    public class RenderProximityFilterStrategy : IFilterStrategy
    {
        public double Tolerance { get; set; }
    }

    public class SimpleSamplingFilterStrategy : IFilterStrategy
    {
        public int SampleRate { get; set; }
    }

    public class WindowedFilterStrategy : IFilterStrategy
    {
    }
}
