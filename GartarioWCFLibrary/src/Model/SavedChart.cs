/*
 * Stores one saved chart: its number, visibility, two Y axes and one X axis. Close hides the chart
 * and resets all three axes, keeping the chart number.
 */
namespace GartarioWCFLibrary.Model
{
    public class SavedChart
    {
        #region Member

        private int mNo;
        /// <summary>
        /// Public field that shares its value with the oVisible property.
        /// </summary>
        public bool mVisible;
        private SavedAxis[] mYAxis;
        private SavedAxis mXAxis;

        #endregion

        #region Property

        public int oNo
        {
            get { return mNo; }
            set { mNo = value; }
        }

        public bool oVisible
        {
            get { return mVisible; }
            set { mVisible = value; }
        }

        public SavedAxis[] oYAxis
        {
            get { return mYAxis; }
        }

        public SavedAxis oXAxis
        {
            get { return mXAxis; }
        }

        #endregion

        #region Konstruktoren

        public SavedChart(int _no, bool _visible)
        {
            mNo = _no;
            mVisible = _visible;
            // Exactly two Y axes, numbered 0 and 1; SubDevice addresses them by index.
            mYAxis = new SavedAxis[2];
            mYAxis[0] = new SavedAxis(0);
            mYAxis[1] = new SavedAxis(1);
            mXAxis = new SavedAxis(0);
        }

        /// <summary>
        /// Stores the given array and axis as they are; Close expects at least two Y axes and a
        /// non-null X axis.
        /// </summary>
        public SavedChart(int _no, bool _visible, SavedAxis[] _YAxis, SavedAxis _XAxis)
        {
            mNo = _no;
            mVisible = _visible;
            mYAxis = _YAxis;
            mXAxis = _XAxis;
        }
        #endregion

        #region Methoden

        public void Change(int _no, bool _visible)
        {
            mNo = _no;
            mVisible = _visible;
        }

        public void Close()
        {
            mVisible = false;
            mXAxis.Close();
            mYAxis[0].Close();
            mYAxis[1].Close();
        }
        #endregion
    }
}
