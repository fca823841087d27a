using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace WelriRix
{
    /// <summary>
    /// Tree item data representing a RootItem.
    /// </summary>
    public partial class RootItem
    {
    }

    /// <summary>
    /// Tree item data representing a DiagramsItem.
    /// </summary>
    public partial class DiagramsItem
    {
        
    }

    /// <summary>
    /// Tree item data representing an UnitSelectorItem.
    /// </summary>
    public class UnitSelectorItem
    {
        /// <summary>
        /// Created on first read. Because the getter replaces null, assigning null only makes the
        /// next read return a new empty list.
        /// </summary>
        List<UnitItem> m_listContent;
        public List<UnitItem> listContent
        {
            get
            {
                if(m_listContent == null)
                    m_listContent = new List<UnitItem>();
                return m_listContent;
            }
            set
            {
                m_listContent = value;
            }
        }
    }

    /// <summary>
    /// Tree item data representing an UnitItem.
    /// </summary>
    public partial class UnitItem
    {

    }
}
