/*
 * Shows a link-type parameter as three read-only labels stacked vertically, one per level of a
 * link reference path. The constructor builds the labels, fills them once through UpdateLink and
 * then subscribes to the parameter's change events, the language event and the parent's cleanup
 * event. Each parameter change starts a short thread whose only job is to queue UpdateLink on the
 * dispatcher of the thread that created this object. UpdateLink walks the reference tree from the
 * top, and InitLabel hands the child list it matched at one level to the next level. The
 * all-changed and language events also raise PropertyChanged for "Value".
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using GartarioWCFLibrary.Model;
using WelriRix.Language;

namespace WelriRix
{
    /// <summary>
    /// Read-only three-level link path. One label per level is stacked vertically, and each level
    /// is looked up in the child list of the level above.
    /// </summary>
    class DataEntry_Link : DispatcherObject
    {
        /// <summary>
        /// Index n holds the label for level n of the path, with 0 at the top. UpdateLink and the
        /// constructor loop both assume exactly three entries.
        /// </summary>
        private Label[] m_aoLabel = new Label[3];
        private StackPanel m_oStackPanel = new StackPanel();
        private Param _currentParam;
        private string m_strLocation;
        public Object m_oParent;
        private bool ExplicitWithoutEvents;

        /// <summary>
        /// myParentCleanUpEvent is passed by ref so that the += at the end writes the combined
        /// delegate back to the caller's variable. When explicitWithoutEvents is true, the
        /// parameter events are not subscribed, and only the language and cleanup hooks are
        /// attached.
        /// </summary>
        public DataEntry_Link(Param oParam, string strLocation, Object oParent, ref EventHandler myParentCleanUpEvent, bool explicitWithoutEvents = false)
        {
            _currentParam = oParam;
            m_strLocation = strLocation;
            this.m_oParent = oParent;
            this.ExplicitWithoutEvents = explicitWithoutEvents;

            // Replaces the instances from the field initializers. The labels must exist before
            // UpdateLink runs.
            m_oStackPanel = new StackPanel();
            m_aoLabel = new Label[3];

            for (int nLink = 0; nLink < 3; nLink++)
            {
                m_aoLabel[nLink] = new Label();

                m_oStackPanel.Children.Add(m_aoLabel[nLink]);

                m_aoLabel[nLink].VerticalAlignment = VerticalAlignment.Stretch;
                m_aoLabel[nLink].HorizontalAlignment = HorizontalAlignment.Stretch;
                m_aoLabel[nLink].VerticalContentAlignment = VerticalAlignment.Center;

                var converter = new System.Windows.Media.BrushConverter();
                var brush = (Brush)converter.ConvertFrom("#99999999");
                m_aoLabel[nLink].BorderBrush = brush;
                // Thickness takes left, top, right, bottom, so each label has a thinner left edge
                // than its other sides.
                m_aoLabel[nLink].BorderThickness = new Thickness(0.5, 1, 1, 1);

                // The foreground colour is set only here. UpdateLink changes only content and
                // background, so a later change to bActualValue or ShowParam does not recolour the
                // labels.
                if (!_currentParam.oProperty.bActualValue && !_currentParam.ShowParam())
                {
                    m_aoLabel[nLink].Foreground = SystemColors.GrayTextBrush; //Grey
                }
                else
                {
                    m_aoLabel[nLink].Foreground = SystemColors.ControlTextBrush; //Black
                }
            }

            m_oStackPanel.Orientation = Orientation.Vertical;

            // This runs synchronously on the constructing thread before any handler is attached,
            // so the labels have text before the first event arrives.
            UpdateLink();

            if (!this.ExplicitWithoutEvents)
            {
                _currentParam.ParamValueChanged += new EventHandler(_currentParam_ParamValueChanged);
                _currentParam.ParamAllChanged += new EventHandler(_currentParam_ParamAllChanged);
            }

            App.MyLanguageHandler.LanguageChanged += LanguageChanged;

            myParentCleanUpEvent += MyParent_CleanUp;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Removing a new EventHandler works because delegates compare equal by target and method.
        /// The same ExplicitWithoutEvents check as in the constructor makes it remove only what was
        /// added.
        /// </summary>
        private void MyParent_CleanUp(object sender, EventArgs e)
        {
            if (!this.ExplicitWithoutEvents)
            {
                _currentParam.ParamValueChanged -= new EventHandler(_currentParam_ParamValueChanged);
                _currentParam.ParamAllChanged -= new EventHandler(_currentParam_ParamAllChanged);
            }

            App.MyLanguageHandler.LanguageChanged -= LanguageChanged;
        }

        /// <summary>
        /// This does the same work as the value handler, and also raises PropertyChanged. That
        /// notification fires before the queued UpdateLink runs.
        /// </summary>
        private void _currentParam_ParamAllChanged(object sender, EventArgs e)
        {
            try
            {
                Thread dynamicContentAllChangedThread = new Thread(new ThreadStart(delegate ()
                {
                    // The work is queued on the dispatcher that owns the labels. The helper thread
                    // ends as soon as the item is queued.
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate ()
                    {
                        UpdateLink();
                    });
                }));

                dynamicContentAllChangedThread.Name = _currentParam.strSymbol + "-DynamicContentAllChangedThread:ComboBox-" + DateTime.Now.ToString();
                dynamicContentAllChangedThread.Start();
            }
            catch (Exception exc)
            {
                System.Console.WriteLine("WPFClient: DataEntry_Link (Type:Link) Exception: " + exc.Message);
            }

            Changed("Value");
        }

        /// <summary>
        /// Nothing is read on the raising thread. UpdateLink reads the value when the dispatcher
        /// runs it, so several quick changes may all show the latest value. The try covers only
        /// creating and starting the thread, not the queued update.
        /// </summary>
        private void _currentParam_ParamValueChanged(object sender, EventArgs e)
        {
            try
            {
                Thread dynamicContentValueChangedThread = new Thread(new ThreadStart(delegate ()
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)delegate ()
                    {
                        UpdateLink();
                    });
                }));

                dynamicContentValueChangedThread.Name = _currentParam.strSymbol + "-DynamicContentValueChangedThread:ComboBox-" + DateTime.Now.ToString();
                dynamicContentValueChangedThread.Start();
            }
            catch (Exception exc)
            {
                System.Console.WriteLine("WPFClient: DataEntry_Link (Type:Link) Exception: " + exc.Message);
            }
        }

        private void UpdateLink()
        {
            LinkShort oLink = (LinkShort)_currentParam.GetValue();

            // With no argument this gives the top-level list, which level 0 searches.
            List<LinkReferencePart> listStringAndId = _currentParam.GetLinkReference();

            // Each level's returned child list feeds the next level. A null return makes the next
            // level fall back to its own lookup or show nothing.
            for (int nTurn = 0; nTurn < 3; nTurn++)
            {
                // Example: if level 0 matches entry A, A's child list is searched at level 1. If
                // level 1 then returns null, level 2 gets a null list, skips every lookup
                // including the fallback, and shows a single space.
                listStringAndId = InitLabel(_currentParam, nTurn, listStringAndId, m_aoLabel[nTurn]);
            }
        }

        /// <summary>
        /// Returns the child list of the matched entry, for use by the next level, or null when
        /// nothing matched.
        /// </summary>
        private List<LinkReferencePart> InitLabel(Param oParam, int nTurn, List<GartarioWCFLibrary.Model.LinkReferencePart> listStringAndId, Label oLabel)
        {
            List<GartarioWCFLibrary.Model.LinkReferencePart> listReturn = null;
            LinkShort oLink;
            string strContent = null;

            if ((oParam == null) || (oLabel == null))
            {
                oLabel.Content = " ";
                oLabel.Background = MyBrushes.GetBackground(_currentParam);

                return null;
            }

            // With no link value the label keeps its previous content and background.
            oLink = (LinkShort)oParam.GetValue();

            // Every level reads the same value. When it is null, all three labels keep their
            // previous text and background.
            if (oLink == null)
            {
                return listReturn;
            }

            if (!(listStringAndId == null))
            {
                // An entry for the same instance is preferred over one that is merely a parent of
                // the link.
                foreach (GartarioWCFLibrary.Model.LinkReferencePart stringAndID in listStringAndId)
                {
                    // The first entry in list order that passes the test wins, because of the
                    // break below.
                    if (oLink.IsParrantLinkSameInstance(stringAndID.m_oLink))
                    {
                        // Text starting with "L" is looked up as a resource key; other text is
                        // shown as it is. The string is resolved here, so a language change alone
                        // does not rerun this.
                        if (stringAndID.m_strText.StartsWith("L"))
                        {
                            strContent = App.MyLanguageHandler.GetLocalizedString(stringAndID.m_strText);
                        }
                        else
                        {
                            strContent = stringAndID.m_strText;
                        }

                        // This child list becomes the input for the next level down.
                        listReturn = stringAndID.m_listStringAndID;
                        break;
                    }
                }

                // This second pass runs only when no same-instance entry matched. It takes the
                // first entry for which the link is a parent.
                if (strContent == null)
                {
                    foreach (GartarioWCFLibrary.Model.LinkReferencePart stringAndID in listStringAndId)
                    {
                        if (oLink.IsParrantLink(stringAndID.m_oLink))
                        {
                            if (stringAndID.m_strText.StartsWith("L"))
                            {
                                strContent = App.MyLanguageHandler.GetLocalizedString(stringAndID.m_strText);
                            }
                            else
                            {
                                strContent = stringAndID.m_strText;
                            }

                            listReturn = stringAndID.m_listStringAndID;
                            break;
                        }
                    }
                }

                if (strContent == null)
                {
                    // Fallback: starting from the reference list for this link, follow the first
                    // entry down nTurn levels. For nTurn 2 this descends twice and shows the first
                    // entry at the third level. For nTurn 0 it shows the first top-level entry.
                    List<GartarioWCFLibrary.Model.LinkReferencePart> listLevel = oParam.GetLinkReference(oLink);

                    // Trace for nTurn 1: at counter 0 the loop descends once, and at counter 1 it
                    // breaks. A null or empty level stops the descent with null, and the label
                    // then shows a space.
                    for (int nTurnCounter = 0; nTurnCounter < 3; nTurnCounter++)
                    {
                        if (nTurn <= nTurnCounter)
                        {
                            break;
                        }
                        
                        if (!(listLevel == null) && (listLevel.Count > 0))
                        {
                            listLevel = listLevel.First().m_listStringAndID;
                        }
                        else
                        {
                            listLevel = null;
                        }
                    }
                    
                    // The fallback entry's child list is also returned, so the next level searches
                    // below that first entry.
                    if (!(listLevel == null) && (listLevel.Count > 0))
                    {
                        GartarioWCFLibrary.Model.LinkReferencePart oStringAndID = listLevel.First();

                        if (oStringAndID.m_strText.StartsWith("L"))
                        {
                            strContent = App.MyLanguageHandler.GetLocalizedString(oStringAndID.m_strText);
                        }
                        else
                        {
                            strContent = oStringAndID.m_strText;
                        }

                        listReturn = oStringAndID.m_listStringAndID;
                    }
                }
            }

            // Missing or empty text becomes a single space rather than empty content.
            if ((strContent == null) || (strContent.Length <= 0))
            {
                strContent = " ";
            }

            // Content is written on every successful lookup, even when it is only the placeholder
            // space.
            oLabel.Content = strContent;

            // The background is recomputed from the parameter on every call, so it follows the
            // parameter's state even when the text stays the same.
            oLabel.Background = MyBrushes.GetBackground(_currentParam);

            return listReturn;
        }

        /// <summary>
        /// The labels hold strings that were already resolved, so this only notifies listeners of
        /// "Value" and does not translate the labels again.
        /// </summary>
        private void LanguageChanged(object sender, LanguageUpdatedArgs ca)
        {
            Changed("Value");
        }

        /// <summary>
        /// The event is raised with the given name only when a handler is attached. With no
        /// handler, nothing happens.
        /// </summary>
        private void Changed(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// The same panel instance is returned on every call. Its labels are updated in place, so
        /// holders of this panel see each change.
        /// </summary>
        public StackPanel Selection
        {
            get
            {
                return m_oStackPanel;
            }
        }
    }
}
