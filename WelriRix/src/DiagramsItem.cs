/*
 * Models a named diagram that owns a list of UnitSelectorItem entries and can notify listeners of
 * property changes. A new instance starts with two default entries already in its list.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace WelriRix
{
    public partial class DiagramsItem : INotifyPropertyChanged
    {
        private string m_strName;
        private List<UnitSelectorItem> m_listContent;

        public DiagramsItem()
        {
            // Seeds two default selector entries so that each new diagram starts with two slots.
            m_listContent = new List<UnitSelectorItem>();
            m_listContent.Add(new UnitSelectorItem());
            m_listContent.Add(new UnitSelectorItem());
        }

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
            }
        }
        public List<UnitSelectorItem> listContent
        {
            get
            {
                // A null assigned through the setter is replaced here by a fresh empty list, so
                // readers of this property never get null.
                if (m_listContent == null)
                    m_listContent = new List<UnitSelectorItem>();
                return m_listContent;
            }
            set
            {
                m_listContent = value;
            }
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string strPropertyName)
        {
            // Skips raising the event when nothing has subscribed.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(strPropertyName));
        }
    }
}
