/*
 * Holds the saved diagram settings of a sub-device: three charts plus streaming and full-graph
 * flags. The constructor starts with streaming on, full graph off and all charts hidden, and Close
 * restores exactly these defaults and resets every chart.
 */
namespace GartarioWCFLibrary.Model
{
    public class SavedDiagram
    {
        #region Member

        private SavedChart[] mCharts;
        private bool mStreaming;
        private bool mFullGraph;

        #endregion

        #region Property

        public bool oStreaming
        {
            get { return mStreaming; }
            set { mStreaming = value; }
        }

        public bool oFullGraph
        {
            get { return mFullGraph; }
            set { mFullGraph = value; }
        }

        public SavedChart[] oCharts
        {
            get { return mCharts; }
        }

        #endregion

        #region Konstruktoren

        public SavedDiagram()
        {
            mStreaming = true;
            mFullGraph = false;
            // Always three charts, so valid chart numbers for SubDevice's diagram methods are 0 to
            // 2.
            mCharts = new SavedChart[3];
            mCharts[0] = new SavedChart(0, false);
            mCharts[1] = new SavedChart(1, false);
            mCharts[2] = new SavedChart(2, false);
        }

        #endregion

        #region Methoden

        /// <summary>
        /// Updates only the two flags; chart state is changed through the charts themselves.
        /// </summary>
        public void Change(bool _streaming, bool _fullGraph)
        {
            mStreaming = _streaming;
            mFullGraph = _fullGraph;
        }

        public void Close()
        {
            mStreaming = true;
            mFullGraph = false;
            foreach (SavedChart aChart in mCharts)
            {
                aChart.Close();
            }
        }
        #endregion
    }
}
