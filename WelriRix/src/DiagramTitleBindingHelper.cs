using System.Windows;
using Visiblox.Charts;

namespace WelriRix
{
    /// <summary>
    /// Carries a title binding to a chart object that is no FrameworkElement: the title of a data series
    /// (legend text) or, for a line series, the title of its Y axis (unit name).
    /// </summary>
    class DiagramTitleBindingHelper : FrameworkElement
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(object), typeof(DiagramTitleBindingHelper), new PropertyMetadata(null, OnTitleChanged));

        private DiagramLiteDataSeries m_oDataSeries;
        private DiscontinuousLineSeries m_oSeries;

        /// <summary>
        /// oSeries is a DiagramLiteDataSeries or a DiscontinuousLineSeries
        /// </summary>
        public DiagramTitleBindingHelper(object oSeries)
        {
            m_oDataSeries = oSeries as DiagramLiteDataSeries;
            m_oSeries = oSeries as DiscontinuousLineSeries;
        }

        public DiagramLiteDataSeries oDataSeries
        {
            get { return m_oDataSeries; }
        }

        public DiscontinuousLineSeries oSeries
        {
            get { return m_oSeries; }
        }

        public object Title
        {
            get { return GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        private static void OnTitleChanged(DependencyObject oSender, DependencyPropertyChangedEventArgs e)
        {
            DiagramTitleBindingHelper oHelper = (DiagramTitleBindingHelper)oSender;
            if (oHelper.m_oDataSeries != null)
                oHelper.m_oDataSeries.Title = e.NewValue;
            if (oHelper.m_oSeries != null && oHelper.m_oSeries.YAxis != null)
                oHelper.m_oSeries.YAxis.Title = e.NewValue;
        }
    }
}
