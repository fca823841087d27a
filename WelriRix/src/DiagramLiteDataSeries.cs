using System.Collections.Generic;
using Visiblox.Charts;

namespace WelriRix
{
    /// <summary>
    /// Points of a plotted series, a null point is a gap; Title is the legend text
    /// </summary>
    class DiagramLiteDataSeries : List<DiagramDataPoint>, IDataSeries
    {
        public object Title { get; set; }
    }
}
