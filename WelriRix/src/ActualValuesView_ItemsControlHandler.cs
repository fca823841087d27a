/*
 * Shows which options of one parameter are active by adding one list item per translated option
 * string to an ItemsControl and making visible only the items that the current value selects,
 * either as set bits of a 64-bit mask or as a single chosen index. The constructor builds the
 * items and subscribes to the parameter's events. A value change only toggles visibility of the
 * existing items, while an all-changed event clears and rebuilds them. Both handlers queue their
 * work on the dispatcher that owns this object.
 */
using System.Collections;
using System.Windows.Controls;
using GartarioWCFLibrary.Model;
using WelriRix.Language;
using System.Threading;
using GartarioWCFLibrary.ExternalController;
using System;

namespace WelriRix
{
    /// <summary>
    /// Deriving from DispatcherObject makes Dispatcher refer to the thread that created the
    /// handler, which is the thread allowed to touch the ItemsControl.
    /// </summary>
    internal class ActualValuesView_ItemsControlHandler : System.Windows.Threading.DispatcherObject
    {
        private Param m_oCurrentParam;
        private ItemsControl m_oCurrentItemsControl;
        /// <summary>
        /// True when the last build or update made at least one item visible; read through
        /// AreMessagesPresent.
        /// </summary>
        private Boolean m_bMessagesPresent;
        /// <summary>
        /// Raised only at the end of UpdateItemsControl, not after the initial build or a rebuild.
        /// </summary>
        public event System.EventHandler m_eMessagesChanged;
        private ActualValuesView_Interface m_oParentInterface;

        public ActualValuesView_ItemsControlHandler(Param oParam, ItemsControl oItemsControl, ActualValuesView_Interface oParent)
        {
            m_oCurrentParam = oParam;
            m_oCurrentItemsControl = oItemsControl;
            m_oParentInterface = oParent;
            InitializeItemsControl();
            m_oCurrentParam.ParamValueChanged += ItemsControlHandler_ParamValueChanged;
            m_oCurrentParam.ParamAllChanged += ItemsControlHandler_ParamAllChanged;
            // Hands the cleanup method to the parent so these subscriptions can be undone; while
            // subscribed, the parameter keeps this handler and its ItemsControl reachable.
            m_oParentInterface.CleanUpAdd(Parent_CleanUp);
        }

        private void Parent_CleanUp(object sender, EventArgs e)
        {
            m_oCurrentParam.ParamValueChanged -= ItemsControlHandler_ParamValueChanged;
            m_oCurrentParam.ParamAllChanged -= ItemsControlHandler_ParamAllChanged;
            m_oParentInterface.CleanUpSub(Parent_CleanUp);
        }

        private void InitializeItemsControl()
        {
            UInt64 iInt64Value = (UInt64)m_oCurrentParam.GetValue();
            // The bytes come in BitConverter's machine order. On a little-endian machine index i
            // is bit i of the value, so the 64 entries cover option indices 0 to 63. Example:
            // value 5 (binary 101) selects the items tagged 0 and 2.
            BitArray iMyBits = new BitArray(BitConverter.GetBytes(iInt64Value));
            // Advances for null option entries too, so tags keep the option's position across
            // gaps: options {"A", null, "C"} give items tagged 0 and 2.
            int iConst = 0;
            m_bMessagesPresent = false;

            foreach (string iResourceString in m_oCurrentParam.strResourceOptions)
            {
                if (iResourceString != null)
                {
                    var iListViewItem = new ListBoxItem();
                    // UpdateItemsControl reads this index back to test the bit or compare with the
                    // value.
                    iListViewItem.Tag = (iConst);
                    // The content is a translator binding on the resource key, so the text follows
                    // language changes without rebuilding the item.
                    iListViewItem.SetBinding(ContentControl.ContentProperty, LanguageHelper.GetTranslatorBinding(iResourceString));
                    switch (m_oCurrentParam.oProperty.oUnit)
                    {
                        case GartarioWCFLibrary.Model.PropertyUnit.xBitMask:
                            if (iMyBits[iConst])
                            {
                                iListViewItem.Visibility = System.Windows.Visibility.Visible;
                                m_bMessagesPresent = true;
                            }
                            else
                            {
                                iListViewItem.Visibility = System.Windows.Visibility.Collapsed;
                            }

                            break;
                        case GartarioWCFLibrary.Model.PropertyUnit.SingleSelectionOption:
                            // The value is truncated to 32 bits and compared with the index. Value
                            // 3 shows only the item tagged 3.
                            if ((Int32)iInt64Value == iConst)
                            {
                                iListViewItem.Visibility = System.Windows.Visibility.Visible;
                                m_bMessagesPresent = true;
                            }
                            else
                            {
                                iListViewItem.Visibility = System.Windows.Visibility.Collapsed;
                            }

                            break;
                        // For any other unit the item keeps its default visibility and does not
                        // set m_bMessagesPresent.
                        default:
                            break;
                    }

                    m_oCurrentItemsControl.Items.Add(iListViewItem);
                }

                iConst += 1;
            }
        }

        private void ItemsControlHandler_ParamAllChanged(object sender, EventArgs e)
        {
            try
            {
                // The new thread only queues the delegate with BeginInvoke. The clearing and
                // rebuilding run later on the dispatcher's thread, and the thread that raised the
                // event returns at once.
                Thread iTempThread = new Thread((ThreadStart)(() =>
                {
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                    {
                        // InitializeItemsControl only appends, so without this clear each
                        // all-changed event would duplicate the list.
                        m_oCurrentItemsControl.Items.Clear();
                        InitializeItemsControl();
                    }
                    ));
                }
                ));
                iTempThread.Name = "" + m_oCurrentParam.strSymbol + "-ItemsControlHandler_ParamAllChanged-" + System.DateTime.Now.ToString();
                iTempThread.Start();
            }
            catch (Exception Ex)
            {
                System.Console.WriteLine("WPFClient: ItemsControlHandler_ParamAllChanged (Type:ItemsControl) Exception: " + Ex.Message);
            }
        }

        public void ItemsControlHandler_ParamValueChanged(object sender, EventArgs e)
        {
            try
            {
                Thread iTempThread = new Thread((ThreadStart)(() =>
                {
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                    {
                        UpdateItemsControl();
                    }
                    ));
                }
                ));
                iTempThread.Name = "" + m_oCurrentParam.strSymbol + "-ItemsControlHandler_ParamValueChanged-" + System.DateTime.Now.ToString();
                iTempThread.Start();
            }
            catch (Exception Ex)
            {
                System.Console.WriteLine("WPFClient: ItemsControlHandler_ParamValueChanged (Type:ItemsControl) Exception: " + Ex.Message);
            }
        }

        private void UpdateItemsControl()
        {
            UInt64 iInt64Value = (UInt64)m_oCurrentParam.GetValue();
            BitArray iMyBits = new BitArray(BitConverter.GetBytes(iInt64Value));
            m_bMessagesPresent = false;
            // Walks the existing items rather than the option list, so option changes take effect
            // only after ParamAllChanged rebuilds.
            for (int i = 0; i < m_oCurrentItemsControl.Items.Count; ++i)
            {
                switch (m_oCurrentParam.oProperty.oUnit)
                {
                    case GartarioWCFLibrary.Model.PropertyUnit.xBitMask:
                        // Casting each item to ListBoxItem and its Tag to Int32 matches how
                        // InitializeItemsControl created them.
                        if (iMyBits[(Int32)((System.Windows.Controls.ListBoxItem)m_oCurrentItemsControl.Items[i]).Tag])
                        {
                            ((System.Windows.Controls.ListBoxItem)m_oCurrentItemsControl.Items[i]).Visibility = System.Windows.Visibility.Visible;
                            m_bMessagesPresent = true;
                        }
                        else
                        {
                            ((System.Windows.Controls.ListBoxItem)m_oCurrentItemsControl.Items[i]).Visibility = System.Windows.Visibility.Collapsed;
                        }
                        break;
                    case GartarioWCFLibrary.Model.PropertyUnit.SingleSelectionOption:
                        if ((Int32)iInt64Value == (Int32)((System.Windows.Controls.ListBoxItem)m_oCurrentItemsControl.Items[i]).Tag)
                        {
                            ((System.Windows.Controls.ListBoxItem)m_oCurrentItemsControl.Items[i]).Visibility = System.Windows.Visibility.Visible;
                            m_bMessagesPresent = true;
                        }
                        else
                        {
                            ((System.Windows.Controls.ListBoxItem)m_oCurrentItemsControl.Items[i]).Visibility = System.Windows.Visibility.Collapsed;
                        }

                        break;
                    default:
                        break;
                }
            }
            // Fired after every item is updated, so listeners calling AreMessagesPresent see the
            // final state.
            if (m_eMessagesChanged != null) m_eMessagesChanged(this, new EventArgs());
        }

        public Param GetCurrentParameter()
        {
            return m_oCurrentParam;
        }

        public ItemsControl GetCurrentItemsControl()
        {
            return m_oCurrentItemsControl;
        }

        public Boolean AreMessagesPresent()
        {
            return m_bMessagesPresent;
        }
    }
}
