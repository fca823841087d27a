/*
 * Stores the saved state of one chart axis: its number, series count, current and overall min/max
 * and the series plotted on it. Change overwrites the scalar values but appends the given series
 * to the existing list instead of replacing it. Close resets everything but the number to zero and
 * empties the series list.
 */
using System;
using System.Collections.Generic;

namespace GartarioWCFLibrary.Model
{
    public class SavedAxis
    {
        #region Member

        private int mNo;
        private int mCountSerie;
        /// <summary>
        /// The bounds are IComparable so an axis can hold any comparable value type; the
        /// constructors and Close store a boxed int 0.
        /// </summary>
        private IComparable mActMin;
        private IComparable mActMax;
        private IComparable mMin;
        private IComparable mMax;
        private List<SavedSerie> mSeries;

        #endregion

        #region Property

        public int oNo
        {
            get { return mNo; }
            set { mNo = value; }
        }

        public int oCountSerie
        {
            get { return mCountSerie; }
            set { mCountSerie = value; }
        }

        public IComparable oActMin
        {
            get { return mActMin; }
            set { mActMin = value; }
        }

        public IComparable oActMax
        {
            get { return mActMax; }
            set { mActMax = value; }
        }

        public IComparable oMin
        {
            get { return mMin; }
            set { mMin = value; }
        }

        public IComparable oMax
        {
            get { return mMax; }
            set { mMax = value; }
        }

        public List<SavedSerie> oSeries
        {
            get { return mSeries; }
        }
        #endregion

        #region Konstruktoren

        public SavedAxis(int _no)
        {
            mNo = _no;
            mCountSerie = 0;
            mActMin = 0;
            mActMax = 0;
            mMin = 0;
            mMax = 0;
            mSeries = new List<SavedSerie>();
        }

        /// <summary>
        /// Copies the series into a new list, so later changes to the caller's list do not reach
        /// this axis; a null list throws on the foreach.
        /// </summary>
        public SavedAxis(int _no, int _countSerie, IComparable _actMin, IComparable _actMax, IComparable _min, IComparable _max, List<SavedSerie> _series)
        {
            mNo = _no;
            mCountSerie = _countSerie;
            mActMin = _actMin;
            mActMax = _actMax;
            mMin = _min;
            mMax = _max;
            mSeries = new List<SavedSerie>();
            foreach (SavedSerie aSerie in _series)
            {
                mSeries.Add(aSerie);
            }
        }
        #endregion

        #region Methoden

        /// <summary>
        /// mCountSerie is set from the argument, not from the list length. Example: an axis holding
        /// 2 series that gets Change with 3 series and _countSerie 3 ends up with 5 stored series
        /// and a count of 3.
        /// </summary>
        public void Change(int _no, int _countSerie, IComparable _actMin, IComparable _actMax, IComparable _min, IComparable _max, List<SavedSerie> _series)
        {
            mNo = _no;
            mCountSerie = _countSerie;
            mActMin = _actMin;
            mActMax = _actMax;
            mMin = _min;
            mMax = _max;
            // A null list leaves the stored series untouched; the X-axis update in SubDevice
            // relies on this.
            if (_series != null)
            {
                foreach (SavedSerie aSerie in _series)
                {
                    mSeries.Add(aSerie);
                }
            }
        }

        /// <summary>
        /// Keeps mNo, so the axis stays at its slot in the chart after a reset.
        /// </summary>
        public void Close()
        {
            mCountSerie = 0;
            mActMin = 0;
            mActMax = 0;
            mMin = 0;
            mMax = 0;
            mSeries.Clear();
        }
        #endregion
    }
}
