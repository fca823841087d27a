/*
 * One plotted series: its legend position and the Link of the parameter it shows. The constructor,
 * setter and Change store the given Link itself, without building a new one.
 */
namespace GartarioWCFLibrary.Model
{
    public class SavedSerie
    {
        #region Member

        private int mPositionLegend;
        private Link mLink;

        #endregion

        #region Property

        public int oPositionLegend
        {
            get { return mPositionLegend; }
            set { mPositionLegend = value; }
        }

        public Link oLink
        {
            get { return mLink; }
            set { mLink = value; }
        }


        #endregion

        #region Konstruktoren

        public SavedSerie(int _position, Link _link)
        {
            mPositionLegend = _position;
            mLink = _link;
        }

        #endregion

        #region Methoden

        /// <summary>
        /// Overwrites both values; nothing here checks the link or the legend position.
        /// </summary>
        public void Change(int _position, Link _link)
        {
            mPositionLegend = _position;
            mLink = _link;
        }

        #endregion
    }
}
