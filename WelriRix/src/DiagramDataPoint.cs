using System;

namespace WelriRix
{
    /// <summary>
    /// One point of a plotted series: time and value
    /// </summary>
    class DiagramDataPoint
    {
        public DateTime X { get; set; }
        public double Y { get; set; }
    }
}
