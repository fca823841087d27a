/*
 * Models the top of a tree: a named root that owns a list of DiagramsItem, and each of those owns
 * UnitSelectorItem entries. Construction builds a default tree of three diagrams, and each
 * diagram's own constructor adds two selector entries, so a new root holds six entries in all.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace WelriRix
{
    public partial class RootItem : INotifyPropertyChanged
    {
        private string m_strName;
        private List<DiagramsItem> m_listContent;

        #region Constructors
        public RootItem()
        {
            m_listContent = new List<DiagramsItem>();
            m_listContent.Add(new DiagramsItem { strName = "Diagram 1" });
            m_listContent.Add(new DiagramsItem { strName = "Diagram 2" });
            m_listContent.Add(new DiagramsItem { strName = "Diagram 3" });
        }
        #endregion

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
        public List<DiagramsItem> listContent
        {
            get
            {
                // Replaces a null that was set through the setter with an empty list, so callers
                // get an empty list instead of null.
                if (m_listContent == null)
                    m_listContent = new List<DiagramsItem>();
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
            // Does nothing when there are no subscribers.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(strPropertyName));
        }
    }
}
