/*
 * Holds a unit's name and raises PropertyChanged whenever the name is set, so bound views can
 * refresh.
 */
using System.ComponentModel;

namespace WelriRix
{
    public partial class UnitItem : INotifyPropertyChanged
    {
        private string m_strName;


        #region Properties
        public string strName
        {
            get
            {
                return m_strName;
            }
            set
            {
                m_strName = value;
                // Raised on every assignment, even when the new value equals the old one.
                OnPropertyChanged("strName");
            }
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string strPropertyName)
        {
            // Does nothing while no handler is attached.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(strPropertyName));
        }
    }
}
