/*
 * Shows a sub-device's recorded parameter values in three stacked charts and lets the user switch
 * between a live view and a full-history view with two checkboxes. The constructor reads the
 * sub-device's ActualValues (sample list, link list, per-parameter extremes) and its SavedDiagram,
 * then builds the timer, layout, charts and zoom behaviours in that order. A 500 ms
 * DispatcherTimer appends every sample from m_nDatapointIndex onward to each series, trims each
 * series to m_nMaxPoints and widens the Y ranges. AddSeries and RemoveSeries place or take away
 * series and keep the SavedDiagram's series lists, legend positions and axis ranges in step.
 * showDiagram and hideDiagram expand or collapse the chart rows.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Visiblox.Charts;
using Visiblox.Charts.Primitives;
using GartarioWCFLibrary.Model;
using System.Printing;
using System.Windows.Data;
using GartarioWCFLibrary.HelperClass;
using System.Windows.Threading;

namespace WelriRix
{
    /// <summary>
    /// A UserControl whose single content is m_oLayoutRoot; all chart, series and saved-state
    /// indices (0..2) refer to the same chart in m_listCharts and in m_oSubdeviceDiagram.oCharts.
    /// </summary>
    internal class Diagram : UserControl
    {
        #region Member Data
        /// <summary>
        /// Tree item whose Content is cast to SubDevice wherever the actual values, saved diagram
        /// or location string are needed.
        /// </summary>
        private ImageTreeViewItem m_oImageTreeViewItemSD;
        /// <summary>
        /// Sample source shared by every series: listParamSetEntry holds the entries, listLink maps
        /// a parameter index to its link, and afMaxValue/afMinValue are indexed by a series'
        /// nParamIndex.
        /// </summary>
        private ActualValues m_oCurrentActualValues;
        /// <summary>
        /// Holds exactly three charts after BuildCharts; chart n sits in layout row n + 1.
        /// </summary>
        private List<Visiblox.Charts.Chart> m_listCharts;
        /// <summary>
        /// Keeps the title binding helpers referenced; each series gets one helper keyed by its
        /// data series (setDataSeries) and one keyed by the series itself (AddSeries), and
        /// RemoveSeries drops both.
        /// </summary>
        private List<DiagramTitleBindingHelper> m_listDiagramHelper;
        private Grid m_oLayoutRoot;
        private Grid m_oLayoutControls;
        /// <summary>
        /// Upper bound on points kept per series in live mode, enforced when loading the tail in
        /// addPointsToSeries and when appending in Timer_Tick.
        /// </summary>
        private int m_nMaxPoints;
        private GridLengthConverter m_oLengthConverter = new GridLengthConverter();
        /// <summary>
        /// Public so callers can read or drive the live-view state; its Checked/Unchecked handlers
        /// start or stop the timer and persist oStreaming.
        /// </summary>
        public System.Windows.Controls.CheckBox m_oBtnStreamingOnOf;
        /// <summary>
        /// Public full-history toggle; its handlers rebuild every series from the whole sample list
        /// or back to the last m_nMaxPoints entries.
        /// </summary>
        public System.Windows.Controls.CheckBox m_oCkbFullGraph;
        private SavedDiagram m_oSubdeviceDiagram;
        /// <summary>
        /// Index of the first entry in listParamSetEntry that the timer has not yet appended;
        /// Timer_Tick sets it to the list count after each pass, and leaving full-graph mode resets
        /// it the same way.
        /// </summary>
        private int m_nDatapointIndex;
        private DiagramMultiBindings m_oBindingHelper;
        private DispatcherTimer m_oTimer;
        /// <summary>
        /// Static, so it is shared by all Diagram instances; PrintAll bumps it on each call to give
        /// every dump run distinct file names.
        /// </summary>
        static int s_nDupePos = 0;
        #endregion Member Data

        #region Initialization
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="oImageTreeViewItemSD"></param>
        public Diagram(ImageTreeViewItem oImageTreeViewItemSD)
        {
            m_listDiagramHelper = new List<DiagramTitleBindingHelper>();
            m_oImageTreeViewItemSD = oImageTreeViewItemSD;
            m_oBindingHelper = new DiagramMultiBindings();
            // The cast assumes the tree item's Content is a SubDevice; any other content type
            // throws InvalidCastException here.
            m_oCurrentActualValues = ((SubDevice)m_oImageTreeViewItemSD.Content).oActualValues;
            // With the 500 ms tick, 3600 points cover about 30 minutes only if one entry arrives
            // per tick; the cap counts points, not time.
            m_nMaxPoints = 3600;

            m_oSubdeviceDiagram = ((SubDevice)m_oImageTreeViewItemSD.Content).oDiagram;

            // The timer starts here, before any chart exists, but a DispatcherTimer ticks on this
            // thread's dispatcher, so the first tick can only run after the constructor returns.
            SetupTimer();

            // BuildLayout must come first: BuildCharts adds the charts to m_oLayoutRoot, and
            // SetZoomBehaviour needs the charts and their DateTimeAxis X axes.
            BuildLayout();
            BuildCharts();

            SetZoomBehaviour();

            // Setting a saved true value raises Checked, which unchecks full graph and starts the
            // timer. Full graph is restored second, so if both flags were saved true, its Checked
            // handler unchecks streaming again and the full-history view wins, leaving oStreaming
            // saved as false.
            m_oBtnStreamingOnOf.IsChecked = m_oSubdeviceDiagram.oStreaming;
            m_oCkbFullGraph.IsChecked = m_oSubdeviceDiagram.oFullGraph;
        }
        #endregion Initialization

        #region Initial Layout Setup
        /// <summary>
        /// Methode zum erstellen des Layouts.
        /// </summary>
        private void BuildLayout()
        {
            // Hauptlayout
            m_oLayoutRoot = new Grid();
            // Row 0 holds the checkboxes and sizes to them; rows 1 to 3 hold charts 0 to 2 and
            // start at height 0 until showDiagram gives them a star height.
            m_oLayoutRoot.RowDefinitions.Add(new RowDefinition());
            m_oLayoutRoot.RowDefinitions.Add(new RowDefinition());
            m_oLayoutRoot.RowDefinitions.Add(new RowDefinition());
            m_oLayoutRoot.RowDefinitions.Add(new RowDefinition());
            // Zeile 0
            m_oLayoutRoot.RowDefinitions[0].Height = (GridLength)m_oLengthConverter.ConvertFromString("Auto");
            // Zeile 1
            m_oLayoutRoot.RowDefinitions[1].Height = new GridLength(0);
            // Zeile 2
            m_oLayoutRoot.RowDefinitions[2].Height = new GridLength(0);
            // Zeile 3
            m_oLayoutRoot.RowDefinitions[3].Height = new GridLength(0);

            m_oLayoutRoot.ShowGridLines = false;
            // The root grid becomes this control's single content.
            this.AddChild(m_oLayoutRoot);

            //Layout wo die Buttons drinnen platziert werden
            m_oLayoutControls = new Grid();
            Grid.SetRow(m_oLayoutControls, 0);
            m_oLayoutRoot.Children.Add(m_oLayoutControls);
            // Three auto-sized columns; the two checkboxes take columns 0 and 1.
            m_oLayoutControls.ColumnDefinitions.Add(new ColumnDefinition());
            m_oLayoutControls.ColumnDefinitions.Add(new ColumnDefinition());
            m_oLayoutControls.ColumnDefinitions.Add(new ColumnDefinition());
            m_oLayoutControls.ColumnDefinitions[0].Width = (GridLength)m_oLengthConverter.ConvertFromString("Auto");
            m_oLayoutControls.ColumnDefinitions[1].Width = (GridLength)m_oLengthConverter.ConvertFromString("Auto");
            m_oLayoutControls.ColumnDefinitions[2].Width = (GridLength)m_oLengthConverter.ConvertFromString("Auto");

            // Button für das Streaming (Live Darstellung)
            m_oBtnStreamingOnOf = new CheckBox();
            m_oBtnStreamingOnOf.IsChecked = false;
            // The label is bound through the translator so it follows the selected language
            // instead of a fixed string.
            m_oBtnStreamingOnOf.SetBinding(CheckBox.ContentProperty, WelriRix.Language.LanguageHelper.GetTranslatorBinding("DiagramsStreamingCheckBox"));
            m_oBtnStreamingOnOf.Margin = new Thickness(10);
            Grid.SetColumn(m_oBtnStreamingOnOf, 0);
            m_oLayoutControls.Children.Add(m_oBtnStreamingOnOf);
            // Handlers are attached after the initial IsChecked = false, so only later changes,
            // including the restore in the constructor, reach them.
            m_oBtnStreamingOnOf.Checked += mBtnStreamingOnOf_Checked;
            m_oBtnStreamingOnOf.Unchecked += mBtnStreamingOnOf_Unchecked;

            // Button für die darstellung des Kompleten Graphen
            m_oCkbFullGraph = new CheckBox();
            m_oBtnStreamingOnOf.IsChecked = false;
            m_oCkbFullGraph.SetBinding(CheckBox.ContentProperty, WelriRix.Language.LanguageHelper.GetTranslatorBinding("DiagramsFullGraphCheckBox"));
            m_oCkbFullGraph.Margin = new Thickness(10);
            Grid.SetColumn(m_oCkbFullGraph, 1);
            m_oLayoutControls.Children.Add(m_oCkbFullGraph);
            // Same pattern as the streaming box: label from the translator binding, handlers for
            // both directions.
            m_oCkbFullGraph.Checked += mCkbFullGraph_Checked;
            m_oCkbFullGraph.Unchecked += mCkbFullGraph_Unchecked;
        }
        #endregion Initial Layout Setup
        #region Control Eventhandlers
        /// <summary>
        /// Button zum Drucken des ersten Diagramms.
        /// </summary>
        /// <param name="oSender"></param>
        /// <param name="e"></param>
        private void mBtnPrint_Click(object oSender, RoutedEventArgs e)
        {
            // Prints chart 0 on a page-sized grid with a fixed header row and the chart below it.
            PrintDialog dlg = new PrintDialog();
            dlg.PageRangeSelection = PageRangeSelection.AllPages;
            dlg.UserPageRangeEnabled = true;
            if (dlg.ShowDialog() == true)
            {
                Visiblox.Charts.Chart oPrintChart = m_listCharts[0];
                PrintCapabilities capabilities = dlg.PrintQueue.GetPrintCapabilities(dlg.PrintTicket);

                // The grid takes the printer's imageable size reported for the chosen ticket, so
                // the chart fills the printable area of the page.
                double PageWidth = capabilities.PageImageableArea.OriginWidth;
                double PageHeight = capabilities.PageImageableArea.OriginHeight;

                Grid oPrint = new Grid() { Height = PageHeight, Width = PageWidth };

                oPrint.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(75) });
                // The header row takes 75 units and the chart row the rest; an imageable height of
                // 1000 gives a 925-unit chart row.
                oPrint.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(PageHeight - 75) });

                TextBlock oPrintHeader = new TextBlock()
                {
                    Padding = new Thickness(0, 10, 0, 0),
                    Text = "Newly Constructed Chart",
                    TextAlignment = TextAlignment.Center,
                    FontSize = 16,
                    FontWeight = FontWeights.Bold,
                };
                Grid.SetRow(oPrintHeader, 0);
                Grid.SetRow(oPrintChart, 1);

                oPrint.Children.Add(oPrintHeader);
                oPrint.Children.Add(oPrintChart);
                // PrintVisual lays out and sends the grid as one page under the given job name.
                dlg.PrintVisual(oPrint, "My First Print Job");
            }
        }

        /// <summary>
        /// Stopping the timer freezes m_nDatapointIndex, so when streaming resumes the next tick
        /// appends every entry that arrived meanwhile and no samples are skipped.
        /// </summary>
        private void mBtnStreamingOnOf_Unchecked(object oSender, RoutedEventArgs e)
        {
            m_oTimer.Stop();
            m_oSubdeviceDiagram.oStreaming = false;
        }


        private void mBtnStreamingOnOf_Checked(object oSender, RoutedEventArgs e)
        {
            // Guarded because the full-graph box is created after this one in BuildLayout.
            // Unchecking it runs mCkbFullGraph_Unchecked, which reloads the last m_nMaxPoints
            // entries, resets m_nDatapointIndex and starts the timer.
            if (m_oCkbFullGraph != null)
            {
                m_oCkbFullGraph.IsChecked = false;
            }
            m_oSubdeviceDiagram.oStreaming = true;
            m_oTimer.Start();
        }

        /// <summary>
        /// Stops live updates and rebuilds every series from the complete sample list, without the
        /// m_nMaxPoints cap, under a wait cursor.
        /// </summary>
        private void mCkbFullGraph_Checked(object oSender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            m_oTimer.Stop();
            m_oSubdeviceDiagram.oFullGraph = true;
            List<ParamSetEntry> oParamSetEntryList = m_oCurrentActualValues.listParamSetEntry;

            //Neu exemplar, da die referenz(Pointer) gefährlich ist
            foreach (Visiblox.Charts.Chart oCharts in m_listCharts)
            {
                foreach (DiscontinuousLineSeries firstLineSeries in oCharts.Series)
                {
                    ((DiagramLiteDataSeries)firstLineSeries.DataSeries).Clear();
                    DiagramLiteDataSeries oDataSeries = (DiagramLiteDataSeries)firstLineSeries.DataSeries;
                    foreach (ParamSetEntry oParamSetEntry in oParamSetEntryList)
                    {
                        // nParamIndex, stored in the series tag by AddSeries, selects which column
                        // of each entry's raw values belongs to this series.
                        double dValue = convertValueToDouble(oParamSetEntry, ((DiagramSeriesData)firstLineSeries.Tag).nParamIndex);
                        if (!double.IsNaN(dValue))
                        {
                            oDataSeries.Add(new DiagramDataPoint { X = oParamSetEntry.oDateTime, Y = dValue });
                        }
                        else
                        {
                            // A null point leaves a gap, because AddSeries sets
                            // NullHandlingMode.Gap on every series.
                            oDataSeries.Add(null);
                        }
                    }
                    firstLineSeries.DataSeries = oDataSeries;
                    // The Y axis object is shared by all series on it, so forcing the minimum to 0
                    // applies to the whole axis.
                    firstLineSeries.YAxis.Range.Minimum = 0.0;
                }
            }
            // Unchecking streaming raises its Unchecked handler, which stops the timer again and
            // saves oStreaming as false.
            m_oBtnStreamingOnOf.IsChecked = false;
            Mouse.OverrideCursor = null;

        }

        /// <summary>
        /// Leaves the full-history view: each series is reloaded with at most the last m_nMaxPoints
        /// entries, all current entries are marked as shown, and live streaming resumes.
        /// </summary>
        private void mCkbFullGraph_Unchecked(object oSender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            List<ParamSetEntry> oParamSetEntryListCheck = m_oCurrentActualValues.listParamSetEntry;
            m_oSubdeviceDiagram.oFullGraph = false;

            foreach (Visiblox.Charts.Chart oCharts in m_listCharts)
            {
                //Neu exemplar, da die referenz(Pointer) gefährlich ist
                List<ParamSetEntry> oParamSetEntryList = m_oCurrentActualValues.listParamSetEntry;
                foreach (DiscontinuousLineSeries firstLineSeries in oCharts.Series)
                {
                    // addPointsToSeries clears the series first, so the full history loaded before
                    // is replaced, not extended.
                    addPointsToSeries(firstLineSeries, oParamSetEntryList, oCharts);
                }
                // Setting the index to the list count keeps the next tick from appending entries
                // that addPointsToSeries has just loaded.
                m_nDatapointIndex = oParamSetEntryListCheck.Count;
                // Checking streaming raises its Checked handler, which saves oStreaming as true;
                // the full-graph box is already unchecked, so no further event follows.
                m_oBtnStreamingOnOf.IsChecked = true;
                Mouse.OverrideCursor = null;
                m_oTimer.Start();
            }
        }

        /// <summary>
        /// Eine ähnliche Methode ist auch in der Methode Timer_Tick zu finden. Evtl. Änderungen können auch in der Tick_Timer übernommen werden.
        /// </summary>
        /// <param name="_Series"></param>
        /// <param name="_DataList"></param>
        /// <param name="oChart"></param>
        private void addPointsToSeries(DiscontinuousLineSeries _Series, List<ParamSetEntry> _DataList, Visiblox.Charts.Chart oChart)
        {


            // Both bounds start at 0 and are only pushed outward, so the axis range computed here
            // always contains 0.
            double dMaxRange = 0.0;
            double dMinRange = 0.0;
            int nAxisNr = ((DiagramSeriesData)_Series.Tag).nAxisNr;

            // The range can still be null before the axis has been given one; creating it lets
            // createRange and later code write its bounds.
            if (_Series.YAxis.Range == null)
            {
                _Series.YAxis.Range = _Series.YAxis.CreateRange();
            }

            //Iteration durch alle Serien um die Max/Min zu finden.
            foreach (DiscontinuousLineSeries visibloxLineSeries in oChart.Series)
            {
                // Takes the widest actual range among all series of this chart on the same Y axis,
                // skipping axes that have no actual range yet.
                if (((DiagramSeriesData)visibloxLineSeries.Tag).nAxisNr == nAxisNr && visibloxLineSeries.YAxis.ActualRange != null)
                {
                    if (dMaxRange < (double)visibloxLineSeries.YAxis.ActualRange.Maximum)
                    {
                        dMaxRange = (double)visibloxLineSeries.YAxis.ActualRange.Maximum;
                    }
                    if (dMinRange > (double)visibloxLineSeries.YAxis.ActualRange.Minimum)
                    {
                        dMinRange = (double)visibloxLineSeries.YAxis.ActualRange.Minimum;
                    }
                }
            }

            ((DiagramLiteDataSeries)_Series.DataSeries).Clear();
            // The same data series object is reused after clearing, so the reference held by its
            // binding helper stays valid.
            DiagramLiteDataSeries firstLineSeriesData = (DiagramLiteDataSeries)_Series.DataSeries;

            int iCount = _DataList.Count;

            // The parameter's recorded extremes are widened by 10 percent: a max of 50 becomes 55
            // and a min of -20 becomes -22, while any min at or above -0.001 is set to 0.
            double dSeriesMax = m_oCurrentActualValues.afMaxValue[((DiagramSeriesData)_Series.Tag).nParamIndex];
            double dSeriesMin = m_oCurrentActualValues.afMinValue[((DiagramSeriesData)_Series.Tag).nParamIndex];

            dSeriesMax *= 1.1;
            if (dSeriesMin < -0.001)
            {
                dSeriesMin *= 1.1;
            }
            else
            {
                dSeriesMin = 0.0;
            }

            bool bCreate = false;
            // The range is rewritten only when the widened extremes go past what the axis already
            // shows: with an axis max of 40 and a parameter max of 50 the range becomes 0 to 55,
            // and with an axis max of 80 nothing changes.
            if (dSeriesMax > dMaxRange)
            {
                dMaxRange = dSeriesMax;

                bCreate = true;
            }

            if (dSeriesMin < dMinRange)
            {
                dMinRange = dSeriesMin;

                bCreate = true;
            }

            if (bCreate)
            {
                createRange(_Series, dMaxRange, dMinRange);
            }
            // Walks backwards from the newest entry and inserts each point at the front, so the
            // series keeps list order and holds at most the last m_nMaxPoints entries; 5000
            // entries load entries 1400 to 4999, and an empty list leaves the series empty.
            while (iCount > 0 && firstLineSeriesData.Count < m_nMaxPoints)
            {
                iCount--;
                double dValue = convertValueToDouble(_DataList[iCount], ((DiagramSeriesData)_Series.Tag).nParamIndex);
                if (!double.IsNaN(dValue))
                {
                    firstLineSeriesData.Insert(0, new DiagramDataPoint { X = _DataList[iCount].oDateTime, Y = dValue });
                }
                else
                {
                    firstLineSeriesData.Insert(0, null);
                }
            }


        }
        #endregion // Control Eventhandlers

        #region Building the Charts
        /// <summary>
        /// Methode erstellt die neuen 3 Diagramme mit den jeweiligen Einstellungen.
        /// </summary>
        private void BuildCharts()
        {
            // Creates three charts and places them in rows 1 to 3 of column 0, matching
            // showDiagram's row index nChartNr + 1.
            m_listCharts = new List<Visiblox.Charts.Chart>();
            m_listCharts.Add(new Visiblox.Charts.Chart());
            m_listCharts.Add(new Visiblox.Charts.Chart());
            m_listCharts.Add(new Visiblox.Charts.Chart());


            Grid.SetColumn(m_listCharts[0], 0);
            Grid.SetRow(m_listCharts[0], 1);
            Grid.SetColumn(m_listCharts[1], 0);
            Grid.SetRow(m_listCharts[1], 2);
            Grid.SetColumn(m_listCharts[2], 0);
            Grid.SetRow(m_listCharts[2], 3);

            int nLoop = 0;
            // Wichtige Einstellungen für die 3 Charts.
            foreach (Visiblox.Charts.Chart firstChart in m_listCharts)
            {
                // A DateTimeAxis is needed because every point's X is the entry's oDateTime, and
                // SetZoomBehaviour casts the X axis to DateTimeAxis.
                firstChart.XAxis = new DateTimeAxis();
                // Der Abstand vom Rand nach innen.
                firstChart.Margin = new Thickness(20);
                // Setzt die Legende mittig und die TemplateLegende auf Horizontal
                firstChart.LegendPosition = LegendPosition.Bottom;
                // Templates are looked up from application resources by key, so these keys must
                // exist in the application's resource dictionary.
                firstChart.LegendTemplate = (System.Windows.Controls.ControlTemplate)System.Windows.Application.Current.Resources["HorizontalLegend"];
                // YAxis wird erstellt und das Legende auf einen Styles zugewiesen.
                LinearAxis oLinearAxis = new LinearAxis();
                // Both Y axes start with the empty template, and AddSeries compares an axis'
                // template against this resource to see whether the axis is still unused;
                // RemoveSeries puts such an axis back when its last series goes.
                oLinearAxis.Template = (System.Windows.Controls.ControlTemplate)System.Windows.Application.Current.Resources["YAxisTemplateEmpty"];
                firstChart.YAxis = oLinearAxis;

                // Secondary YAxis wird erstellt und das Legende auf einen Styles zugewiesen.
                LinearAxis oSecondaryLinearAxis = new LinearAxis();
                oSecondaryLinearAxis.Template = (System.Windows.Controls.ControlTemplate)System.Windows.Application.Current.Resources["YAxisTemplateEmpty"];
                firstChart.SecondaryYAxis = oSecondaryLinearAxis;

                m_oLayoutRoot.Children.Add(firstChart);
                nLoop++;
            }
        }

        /// <summary>
        /// Start des TimerTicks bzw der Aktualisierung des Live Testes in den Diagrammen.
        /// </summary>
        private void SetupTimer()
        {
            // Ticks every 500 ms on the dispatcher of the creating thread, which is also the
            // control's thread.
            m_oTimer = new DispatcherTimer();
            m_oTimer.Tick += Timer_Tick;
            m_oTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            m_oTimer.Start();
        }

        /// <summary>
        /// Erstellt eine Y-Achse mit dem Template für die linke bzw. rechte Seite und ohne Gitterlinien.
        /// </summary>
        /// <param name="nAxisNr"></param>
        private LinearAxis getAxis(int nAxisNr)
        {
            // Axis 0 gets the left-side template and any other axis number the right-side one;
            // major gridlines are off for both.
            LinearAxis newAxis = new LinearAxis();

            if (nAxisNr == 0)
            {
                newAxis.Template = (System.Windows.Controls.ControlTemplate)System.Windows.Application.Current.Resources["YAxisTemplateLeft"];
                newAxis.ShowMajorGridlines = false;

            }
            else
            {
                newAxis.Template = (System.Windows.Controls.ControlTemplate)System.Windows.Application.Current.Resources["YAxisTemplateRight"];
                newAxis.ShowMajorGridlines = false;
            }

            return newAxis;
        }

        // Verschiedene Grundeinstellungen für die Diagramme
        # region Behaviours
        /// <summary>
        /// Einstellungen für die Diagramme und ihre draufklick Funktionen.
        /// </summary>
        private void SetZoomBehaviour()
        {
            // Converter wird erstellt um die Diagramme an die Key zu binden
            StringToActivatorConverter converter = new StringToActivatorConverter();

            //Diagram 1----------------
            // Behaviour für das 1.Diagramm wird erstellt.
            BehaviourManager behaviourManager = new BehaviourManager();
            // AllowMultipleEnabled lets the zoom and pan behaviours be active on the same chart at
            // once.
            behaviourManager.AllowMultipleEnabled = true;
            ZoomBehaviour zoomBehaviour = new ZoomBehaviour();
            // ZoomEndedEvent runs after each zoom so the live view can pause while zoomed in and
            // resume when zoomed back out.
            zoomBehaviour.ZoomEnded += ZoomEndedEvent;
            m_listCharts[0].Behaviour = behaviourManager;
            zoomBehaviour.AnimationEnabled = true;
            zoomBehaviour.DisableAxisRendering = true;
            zoomBehaviour.DisableDataLabelRendering = true;
            // The converter turns the string into the activator that limits zooming to the left
            // mouse button; pan uses the right mouse button.
            zoomBehaviour.SetValue(BehaviourBase.BehaviourActivatorProperty, converter.ConvertFromString("LeftMouse"));
            // ZoomMode.XY lets a drag zoom both axes together.
            zoomBehaviour.ZoomMode = ZoomMode.XY;
            behaviourManager.Behaviours.Add(zoomBehaviour);

            // Behaviour für bewegung verursachen. Erhöht die Möglichkeiten im Diagramm
            PanBehaviour panBehaviour = new PanBehaviour();
            // Panning is allowed along both axes while the right mouse button is held.
            panBehaviour.XPanEnabled = true;
            panBehaviour.YPanEnabled = true;
            panBehaviour.SetValue(BehaviourBase.BehaviourActivatorProperty, converter.ConvertFromString("RightMouse"));
            behaviourManager.Behaviours.Add(panBehaviour);
            m_listCharts[0].Behaviour = behaviourManager;


            //Diagram 2----------------
            // Behaviour für das 2.Diagramm wird erstellt.
            BehaviourManager behaviourManager1 = new BehaviourManager();
            behaviourManager1.AllowMultipleEnabled = true;
            ZoomBehaviour zoomBehaviour1 = new ZoomBehaviour();
            zoomBehaviour1.ZoomEnded += ZoomEndedEvent;
            m_listCharts[1].Behaviour = behaviourManager1;
            // Chart 1's X zoom follows chart 0's through this binding, and chart 2 is later bound
            // to chart 1, forming a chain from chart 0 down to chart 2.
            Binding oBinding = new Binding("Zoom") { Source = m_listCharts[0].XAxis };
            ((DateTimeAxis)m_listCharts[1].XAxis).SetBinding(DateTimeAxis.ZoomProperty, oBinding);
            zoomBehaviour1.AnimationEnabled = true;
            zoomBehaviour1.DisableAxisRendering = true;
            zoomBehaviour1.DisableDataLabelRendering = true;
            zoomBehaviour1.SetValue(BehaviourBase.BehaviourActivatorProperty, converter.ConvertFromString("LeftMouse"));
            zoomBehaviour1.ZoomMode = ZoomMode.XY;
            behaviourManager1.Behaviours.Add(zoomBehaviour1);

            // Behaviour für bewegung verursachen.
            PanBehaviour panBehaviour1 = new PanBehaviour();
            panBehaviour1.XPanEnabled = true;
            panBehaviour1.YPanEnabled = true;
            panBehaviour1.SetValue(BehaviourBase.BehaviourActivatorProperty, converter.ConvertFromString("RightMouse"));
            behaviourManager1.Behaviours.Add(panBehaviour1);

            //Diagram 3----------------
            // Behaviour für das 3.Diagramm wird erstellt.
            BehaviourManager behaviourManager2 = new BehaviourManager();
            behaviourManager2.AllowMultipleEnabled = true;
            ZoomBehaviour zoomBehaviour2 = new ZoomBehaviour();
            zoomBehaviour2.ZoomEnded += ZoomEndedEvent;
            m_listCharts[2].Behaviour = behaviourManager2;
            // Binding to chart 1 instead of chart 0 means chart 2 receives chart 0's X zoom
            // through chart 1.
            Binding oBinding2 = new Binding("Zoom") { Source = m_listCharts[1].XAxis };
            ((DateTimeAxis)m_listCharts[2].XAxis).SetBinding(DateTimeAxis.ZoomProperty, oBinding2);
            zoomBehaviour2.AnimationEnabled = true;
            zoomBehaviour2.DisableAxisRendering = true;
            zoomBehaviour2.DisableDataLabelRendering = true;
            zoomBehaviour2.SetValue(BehaviourBase.BehaviourActivatorProperty, converter.ConvertFromString("LeftMouse"));
            zoomBehaviour2.ZoomMode = ZoomMode.XY;
            behaviourManager2.Behaviours.Add(zoomBehaviour2);

            // Behaviour für bewegung verursachen.
            PanBehaviour panBehaviour2 = new PanBehaviour();
            panBehaviour2.XPanEnabled = true;
            panBehaviour2.YPanEnabled = true;
            panBehaviour2.SetValue(BehaviourBase.BehaviourActivatorProperty, converter.ConvertFromString("RightMouse"));
            behaviourManager2.Behaviours.Add(panBehaviour2);
        }

        /// <summary>
        /// Stoppt das Streaming, wenn hineingezoomt wurde, und startet es sonst wieder.
        /// </summary>
        private void ZoomEndedEvent(Object oSender, EventArgs e)
        {
            // Acts only outside the full-history view and decides from chart 0's X zoom, whichever
            // chart raised the event.
            if (m_oCkbFullGraph.IsChecked == false)
            {
                // A scale below 1.0 means zoomed in, e.g. 0.5 shows half the X range, so streaming
                // stops and the view stays put; at 1.0 or more the timer restarts. Changing the
                // checkbox raises its handler, which saves the new oStreaming value.
                if (m_listCharts[0].XAxis.Zoom.Scale < 1.0)
                {
                    m_oTimer.Stop();
                    m_oBtnStreamingOnOf.IsChecked = false;
                }
                else
                {
                    m_oTimer.Start();
                    m_oBtnStreamingOnOf.IsChecked = true;
                }
            }
        }
        #endregion Behaviours
        #region Filter Strategies
        /// <summary>
        /// Erstellung der Dynamischen Filtereinstellungen.
        /// </summary>
        /// <returns></returns>
        private DynamicFilterStrategy buildDynamicFilterStrategy()
        {
            // Aggressive dynamic filtering with three filters, each paired with a zoom scale of 1,
            // 0.5 or 0.25 at which it applies.
            return new DynamicFilterStrategy
            {
                FilterMode = DynamicFilterMode.Aggressive,
                FilterStrategies =
                {
                    new FilterStrategyZoomScale
                    {
                        FilterStrategy = new IterativeEndPointFitFilterStrategy
                        {
                            MaximumDistanceFromLineSegment = 50
                        },
                        ZoomScale = 1,
                    },
                    new FilterStrategyZoomScale
                    {
                        FilterStrategy = new RenderProximityFilterStrategy
                        {
                            Tolerance = 10
                        },
                        ZoomScale = 0.5
                    },
                    new FilterStrategyZoomScale
                    {
                        FilterStrategy = new SimpleSamplingFilterStrategy
                        {
                            SampleRate = 1
                        },
                        ZoomScale = 0.25,
                    }
                }
            };
        }

        /// <summary>
        /// Erstellung der Standart Filtereinstellungen.
        /// </summary>
        /// <returns></returns>
        private DynamicFilterStrategy buildStandardFilterStrategy()
        {
            // Aggressive dynamic filtering with a single sampling filter at sample rate 1 for zoom
            // scale 1.
            return new DynamicFilterStrategy
            {
                FilterMode = DynamicFilterMode.Aggressive,
                FilterStrategies =
                {
                    new FilterStrategyZoomScale
                    {
                        FilterStrategy = new SimpleSamplingFilterStrategy
                        {
                            SampleRate = 1
                        },
                        ZoomScale = 1
                    }
                }
            };
        }

        /// <summary>
        /// Erstellung der Windowed Filtereinstellungen.
        /// </summary>
        /// <returns></returns>
        private WindowedFilterStrategy buildWindowedFilterStrategy()
        {
            // A windowed filter strategy with its default settings.
            return new WindowedFilterStrategy();
        }
        #endregion // Filter Strategies


        #endregion // Building the Charts

        #region Chart Methods
        /// <summary>
        /// Entfernt die Serie im Diagramm(Visiblox.Charts.Chart)
        /// </summary>
        /// <param name="nChartNr"></param>
        /// <param name="oSeriesToDelete"></param>
        /// <param name="oLink"></param>
        public void RemoveSeries(int nChartNr, DiscontinuousLineSeries oSeriesToDelete, Link oLink)
        {

            // Removes a series in three steps: saved entries with the same link, then both title
            // helpers, then the chart series. If the axis is left with no series, it is replaced
            // by an empty-template axis and its range is saved.
            int nAxisNr = ((DiagramSeriesData)oSeriesToDelete.Tag).nAxisNr;
            // The bound re-reads oCountSerie on each pass, so it shrinks as matching saved entries
            // are removed.
            for (int nLoop = 0; nLoop < m_oSubdeviceDiagram.oCharts[nChartNr].oYAxis[nAxisNr].oCountSerie; nLoop++)
            {
                SavedSerie oSeries = m_oSubdeviceDiagram.oCharts[nChartNr].oYAxis[nAxisNr].oSeries[nLoop];
                // Matching is by Link.Equals, the same test AddSeries and SortSeries use to find a
                // series' saved entry.
                if (oSeries.oLink.Equals(oLink))
                {
                    m_oSubdeviceDiagram.oCharts[nChartNr].oYAxis[nAxisNr].oSeries.Remove(oSeries);
                    m_oSubdeviceDiagram.oCharts[nChartNr].oYAxis[nAxisNr].oCountSerie--;
                }
            }

            // Leaving each loop with break right after Remove is required, because continuing a
            // foreach over a List that has just been changed throws InvalidOperationException.
            foreach (DiagramTitleBindingHelper oDTBHelper in m_listDiagramHelper)
            {
                // This finds the helper created by setDataSeries, which wraps the series' data
                // series.
                if (oDTBHelper.oDataSeries == oSeriesToDelete.DataSeries)
                {
                    m_listDiagramHelper.Remove(oDTBHelper);
                    break;
                }
            }
            foreach (DiagramTitleBindingHelper oDTBHelper in m_listDiagramHelper)
            {
                // This finds the unit-title helper created in AddSeries, which wraps the series
                // itself.
                if (oDTBHelper.oSeries == oSeriesToDelete)
                {
                    m_listDiagramHelper.Remove(oDTBHelper);
                    break;
                }
            }

            m_listCharts[nChartNr].Series.Remove(oSeriesToDelete);

            // Entferne den Axis eines Diagrammes wenn es keine Serien dafür gibt.
            int nAxisCounter = 0;
            // Counts the series that remain on the same Y axis; any count above zero keeps the
            // axis as it is.
            foreach (IChartSeries firstLineSeries in m_listCharts[nChartNr].Series)
            {
                if (((DiagramSeriesData)((DiscontinuousLineSeries)firstLineSeries).Tag).nAxisNr == nAxisNr)
                {
                    nAxisCounter++;
                }
            }
            if (nAxisCounter == 0)
            {
                // An axis with the empty template marks the slot as unused again, so the next
                // AddSeries on this axis number installs a fresh axis from getAxis.
                Visiblox.Charts.LinearAxis oLinearAxis = new Visiblox.Charts.LinearAxis();
                oLinearAxis.Template = (System.Windows.Controls.ControlTemplate)System.Windows.Application.Current.Resources["YAxisTemplateEmpty"];
                if (nAxisNr == 0)
                {
                    m_listCharts[nChartNr].YAxis = oLinearAxis;
                    // A freshly created axis may have no actual range or range yet; saved values
                    // are only overwritten when the new axis already reports them.
                    if (oLinearAxis.ActualRange != null)
                    {
                        m_oSubdeviceDiagram.oCharts[nChartNr].oYAxis[0].oActMin = oLinearAxis.ActualRange.EffectiveMinimum;
                        m_oSubdeviceDiagram.oCharts[nChartNr].oYAxis[0].oActMax = oLinearAxis.ActualRange.EffectiveMaximum;
                    }
                    if (oLinearAxis.Range != null)
                    {
                        m_oSubdeviceDiagram.oCharts[nChartNr].oYAxis[0].oMin = oLinearAxis.Range.Minimum;
                        m_oSubdeviceDiagram.oCharts[nChartNr].oYAxis[0].oMax = oLinearAxis.Range.Maximum;
                    }

                }
                else
                {
                    // Any axis number other than 0 is treated as the secondary axis and saved
                    // under index 1.
                    m_listCharts[nChartNr].SecondaryYAxis = oLinearAxis;
                    if (oLinearAxis.ActualRange != null)
                    {
                        m_oSubdeviceDiagram.oCharts[nChartNr].oYAxis[1].oActMin = oLinearAxis.ActualRange.EffectiveMinimum;
                        m_oSubdeviceDiagram.oCharts[nChartNr].oYAxis[1].oActMax = oLinearAxis.ActualRange.EffectiveMaximum;
                    }
                    if (oLinearAxis.Range != null)
                    {
                        m_oSubdeviceDiagram.oCharts[nChartNr].oYAxis[1].oMin = oLinearAxis.Range.Minimum;
                        m_oSubdeviceDiagram.oCharts[nChartNr].oYAxis[1].oMax = oLinearAxis.Range.Maximum;
                    }
                }
            }
        }

        /// <summary>
        /// Fügt ein eine Serie im Diagram hinzu.
        /// </summary>
        /// <param name="nPosition"></param>
        /// <param name="nChartNr"></param>
        /// <param name="nAxisNr"></param>
        /// <param name="oLink"></param>
        /// <returns></returns>
        public Visiblox.Charts.DiscontinuousLineSeries AddSeries(int nPosition, int nChartNr, int nAxisNr, Link oLink)
        {
            // Builds a series, attaches it to the chosen Y axis of chart nChartNr, records it in
            // the SavedDiagram, fills it with data and restores the chart's earlier zoom. For a
            // chart number outside 0 to 2 it returns a series with only its look and tag set.
            Visiblox.Charts.DiscontinuousLineSeries oSeries = new DiscontinuousLineSeries();
            // Das Aussehen im Diagram (Visiblox.Charts.Chart) wird eingestellt.
            oSeries.LegendItemTemplate = (ControlTemplate)Application.Current.Resources["WrappingTextTemplate"];
            oSeries.NullHandlingMode = NullHandlingMode.Gap;
            //Datenzuordnung im Visiblox.Charts.Chart Objekt. YAxis Nummer und Position sowie welchen Parameter der Link hat.

            DiagramSeriesData oSeriesData = new DiagramSeriesData(nPosition, nAxisNr,
                    m_oCurrentActualValues.listLink.IndexOf(oLink));
            // The tag carries position, axis number and the link's index in listLink
            // (List.IndexOf); other methods cast Tag to DiagramSeriesData, so every series in
            // these charts needs it.
            oSeries.Tag = oSeriesData;

            oSeries.ShowPoints = false;
            if (nChartNr >= 0 && nChartNr < 3)
            {
                // Copies of the current X and primary Y zoom are taken before anything changes, so
                // they can be animated back once the series is in place.
                Visiblox.Charts.Zoom oXZoom = new Visiblox.Charts.Zoom(m_listCharts[nChartNr].XAxis.Zoom);
                Visiblox.Charts.Zoom oYZoom = new Visiblox.Charts.Zoom(m_listCharts[nChartNr].YAxis.Zoom);
                if (nAxisNr == 0)
                {
                    // The empty template marks an unused axis; only then is it replaced, so series
                    // added later share the axis already shown.
                    if (((Visiblox.Charts.LinearAxis)m_listCharts[nChartNr].YAxis).Template == (System.Windows.Controls.ControlTemplate)System.Windows.Application.Current.Resources["YAxisTemplateEmpty"])
                    {
                        m_listCharts[nChartNr].YAxis = getAxis(nAxisNr);
                    }
                    oSeries.YAxis = m_listCharts[nChartNr].YAxis;
                }
                else
                {
                    // For the secondary axis, X, primary Y and secondary Y are first animated to
                    // scale 1 and offset 0, i.e. the full unzoomed view, before the series is
                    // attached.
                    Visiblox.Charts.Zoom oActZoom = new Visiblox.Charts.Zoom();
                    oActZoom.Scale = 1;
                    oActZoom.Offset = 0;

                    IDictionary<Visiblox.Charts.IAxis, Visiblox.Charts.Zoom> oXDesiredAxisZooms = new Dictionary<Visiblox.Charts.IAxis, Visiblox.Charts.Zoom>();
                    oXDesiredAxisZooms.Add(m_listCharts[nChartNr].XAxis, oActZoom);
                    Dictionary<Visiblox.Charts.IAxis, Visiblox.Charts.Zoom> oYDesiredAxisZooms = new Dictionary<Visiblox.Charts.IAxis, Visiblox.Charts.Zoom>();
                    oYDesiredAxisZooms.Add(m_listCharts[nChartNr].YAxis, oActZoom);

                    ZoomHelper.AnimateZoomTo(oXDesiredAxisZooms, 1, ZoomEndedEvent);
                    ZoomHelper.AnimateZoomTo(oYDesiredAxisZooms, 1, ZoomEndedEvent);
                    // Same unused-axis test as for axis 0, applied to the secondary Y axis.
                    if (((Visiblox.Charts.LinearAxis)m_listCharts[nChartNr].SecondaryYAxis).Template == (System.Windows.Controls.ControlTemplate)System.Windows.Application.Current.Resources["YAxisTemplateEmpty"])
                    {
                        m_listCharts[nChartNr].SecondaryYAxis = getAxis(nAxisNr);
                    }
                    oSeries.YAxis = m_listCharts[nChartNr].SecondaryYAxis;
                    Dictionary<Visiblox.Charts.IAxis, Visiblox.Charts.Zoom> oYDesiredAxisZooms1 = new Dictionary<Visiblox.Charts.IAxis, Visiblox.Charts.Zoom>();
                    oYDesiredAxisZooms1.Add(m_listCharts[nChartNr].SecondaryYAxis, oActZoom);
                    ZoomHelper.AnimateZoomTo(oYDesiredAxisZooms1, 1, ZoomEndedEvent);
                }
                // A saved entry is added only if none with an equal link exists on this axis, so
                // re-adding series from a restored SavedDiagram does not duplicate them;
                // oCountSerie is raised together with the list.
                bool bFound = false;
                foreach (SavedSerie tmpSaveSerie in m_oSubdeviceDiagram.oCharts[nChartNr].oYAxis[nAxisNr].oSeries)
                {
                    if (tmpSaveSerie.oLink.Equals(oLink))
                    {
                        bFound = true;
                    }
                }
                if (!bFound)
                {
                    m_oSubdeviceDiagram.oCharts[nChartNr].oYAxis[nAxisNr].oSeries.Add(new SavedSerie(nPosition, oLink));
                    m_oSubdeviceDiagram.oCharts[nChartNr].oYAxis[nAxisNr].oCountSerie++;
                }

                // SortSeries is what inserts the series into the chart, at the index matching its
                // position, before data is loaded.
                SortSeries(oSeries, nChartNr, oLink);

                // The parameter's unit selects a translator key such as UnitName_3 for unit value
                // 3, and the helper binds that text as a title of this series.
                Param oParam = App.MyModelAccess.GetParam(((SubDevice)m_oImageTreeViewItemSD.Content).strLocation, oLink);
                PropertyUnit unit = oParam.oProperty.oUnit;
                DiagramTitleBindingHelper oTitleHelper = new DiagramTitleBindingHelper(oSeries);
                m_listDiagramHelper.Add(oTitleHelper);
                oTitleHelper.SetBinding(DiagramTitleBindingHelper.TitleProperty, WelriRix.Language.LanguageHelper.GetTranslatorBinding("UnitName_" + (int)unit));

                // Runs after SortSeries so addPointsToSeries sees this series among the chart's
                // series on its axis when computing the range.
                setDataSeries(oSeries, oLink, m_listCharts[nChartNr]);

                // Animates back to the X and Y zoom captured before the change; the secondary axis
                // below also receives the zoom captured from the primary axis.
                IDictionary<Visiblox.Charts.IAxis, Visiblox.Charts.Zoom> oDesiredAxisZoom = new Dictionary<Visiblox.Charts.IAxis, Visiblox.Charts.Zoom>();
                oDesiredAxisZoom.Add(m_listCharts[nChartNr].XAxis, oXZoom);
                Dictionary<Visiblox.Charts.IAxis, Visiblox.Charts.Zoom> oDesiredAxisZoom1 = new Dictionary<Visiblox.Charts.IAxis, Visiblox.Charts.Zoom>();
                oDesiredAxisZoom1.Add(m_listCharts[nChartNr].YAxis, oYZoom);
                ZoomHelper.AnimateZoomTo(oDesiredAxisZoom, 1, ZoomEndedEvent);
                ZoomHelper.AnimateZoomTo(oDesiredAxisZoom1, 1, ZoomEndedEvent);
                if (nAxisNr != 0)
                {
                    Dictionary<Visiblox.Charts.IAxis, Visiblox.Charts.Zoom> oDesiredAxisZoom2 = new Dictionary<Visiblox.Charts.IAxis, Visiblox.Charts.Zoom>();
                    oDesiredAxisZoom2.Add(m_listCharts[nChartNr].SecondaryYAxis, oYZoom);
                    ZoomHelper.AnimateZoomTo(oDesiredAxisZoom2, 1, ZoomEndedEvent);
                }

                //Speichert die Min- und Max-Werte der Achsen ab.
                if (nAxisNr == 0)
                {
                    if (m_listCharts[nChartNr].YAxis.ActualRange != null)
                    {
                        m_oSubdeviceDiagram.oCharts[nChartNr].oYAxis[0].oActMin = m_listCharts[nChartNr].YAxis.ActualRange.EffectiveMinimum;
                        m_oSubdeviceDiagram.oCharts[nChartNr].oYAxis[0].oActMax = m_listCharts[nChartNr].YAxis.ActualRange.EffectiveMaximum;
                    }
                    if (m_listCharts[nChartNr].YAxis.Range != null)
                    {
                        m_oSubdeviceDiagram.oCharts[nChartNr].oYAxis[0].oMin = m_listCharts[nChartNr].YAxis.Range.Minimum;
                        m_oSubdeviceDiagram.oCharts[nChartNr].oYAxis[0].oMax = m_listCharts[nChartNr].YAxis.Range.Maximum;
                    }
                }
                else
                {
                    if (m_listCharts[nChartNr].SecondaryYAxis.ActualRange != null)
                    {
                        m_oSubdeviceDiagram.oCharts[nChartNr].oYAxis[1].oActMin = m_listCharts[nChartNr].SecondaryYAxis.ActualRange.EffectiveMinimum;
                        m_oSubdeviceDiagram.oCharts[nChartNr].oYAxis[1].oActMax = m_listCharts[nChartNr].SecondaryYAxis.ActualRange.EffectiveMaximum;
                    }
                    if (m_listCharts[nChartNr].SecondaryYAxis.Range != null)
                    {
                        m_oSubdeviceDiagram.oCharts[nChartNr].oYAxis[1].oMin = m_listCharts[nChartNr].SecondaryYAxis.Range.Minimum;
                        m_oSubdeviceDiagram.oCharts[nChartNr].oYAxis[1].oMax = m_listCharts[nChartNr].SecondaryYAxis.Range.Maximum;
                    }
                }

                if (m_listCharts[nChartNr].XAxis.ActualRange != null)
                {
                    m_oSubdeviceDiagram.oCharts[nChartNr].oXAxis.oActMin = m_listCharts[nChartNr].XAxis.ActualRange.EffectiveMinimum;
                    m_oSubdeviceDiagram.oCharts[nChartNr].oXAxis.oActMax = m_listCharts[nChartNr].XAxis.ActualRange.EffectiveMaximum;
                }
            }
            return oSeries;
        }

        /// <summary>
        /// Sortiert die Visiblox Serie und speichert die nachträgliche Sortierung im Diagram(Model) ab. -  Position
        /// </summary>
        /// <param name="oSeriesToSort"></param>
        /// <param name="nChartNr"></param>
        /// <param name="oLink"></param>
        private void SortSeries(Visiblox.Charts.DiscontinuousLineSeries oSeriesToSort, int nChartNr, Link oLink)
        {
            // Inserts the series at the index given by its axis and position and records that
            // index as its legend position. All axis-0 series come before axis-1 series, ordered
            // by nPosition within each axis.
            int nCounter = 0;
            int nPosition = ((DiagramSeriesData)oSeriesToSort.Tag).nPosition;
            int nAxisNr = ((DiagramSeriesData)oSeriesToSort.Tag).nAxisNr;
            SavedSerie oSavedSerieToSort = null;
            // Picks the saved entry with the same link; if several match, the last one wins, and
            // if none matches the legend positions stay unchanged.
            foreach (SavedSerie oSavedSerie1 in m_oSubdeviceDiagram.oCharts[nChartNr].oYAxis[nAxisNr].oSeries)
            {
                if (oSavedSerie1.oLink.Equals(oLink))
                {
                    oSavedSerieToSort = oSavedSerie1;
                }
            }
            // Suche nach der richtigen Stelle in der Visiblox Chart Serie.
            SeriesCollection<IChartSeries> refSeriesCollection = new SeriesCollection<IChartSeries>();
            foreach (DiscontinuousLineSeries firstLineSeries in m_listCharts[nChartNr].Series)
            {
                // For axis 0 the walk stops at the first series on another axis or with a larger
                // position. With series [a0 pos1, a0 pos3, a1 pos2], a new axis-0 series at
                // position 2 lands at index 1.
                if (nAxisNr == 0)
                {
                    if (((DiagramSeriesData)firstLineSeries.Tag).nAxisNr != nAxisNr)
                    {
                        break;
                    }
                    if (((DiagramSeriesData)firstLineSeries.Tag).nPosition > nPosition)
                    {
                        break;
                    }
                }
                // For axis 1 the walk passes all axis-0 series and stops at the first axis-1
                // series with a larger position; in the example above, a new axis-1 series at
                // position 1 lands at index 2.
                if (((DiagramSeriesData)firstLineSeries.Tag).nAxisNr == nAxisNr)
                {
                    if (((DiagramSeriesData)firstLineSeries.Tag).nPosition > nPosition)
                    {
                        break;
                    }
                }
                nCounter++;
            }

            m_listCharts[nChartNr].Series.Insert(nCounter, oSeriesToSort);
            if (oSavedSerieToSort != null)
            {
                // Every saved entry at or past the insertion index moves one place down, then this
                // entry takes the index; with legend positions 0, 1, 2 and an insertion at 1 they
                // become 0, 2, 3 and the new entry gets 1.
                foreach (SavedSerie oSavedSerie in m_oSubdeviceDiagram.oCharts[nChartNr].oYAxis[nAxisNr].oSeries)
                {
                    if (oSavedSerie.oPositionLegend >= nCounter)
                    {
                        oSavedSerie.oPositionLegend++;
                    }
                }
                oSavedSerieToSort.oPositionLegend = nCounter;
            }
        }
        #endregion // Chart Methods

        #region Print to txt
        /// <summary>
        /// Eine Methode zum drucken aller Daten. Diente früher zum herausfinen des Fehlers "Zoom Out" speichert alle Daten in einer Textdatei ab.
        /// </summary>
        void PrintAll()
        {
            // Writes a text dump per chart: the chart, its series with their X and Y ranges, the X
            // axis and its ranges and zoom, the secondary X axis, the series again, then the Y
            // axes. Each chart's first write starts a new file and the rest append to it.
            ++s_nDupePos;
            int nCount = 0;
            foreach (Visiblox.Charts.Chart firstChart in m_listCharts)
            {
                // The file name combines the chart index and the static call counter, so each call
                // writes three new files.
                String path = @"d:\Dump_" + nCount + "_" + s_nDupePos + ".txt";
                ObjectDumper odump = new ObjectDumper(1);
                ObjectDumper.Write(firstChart, 1, path, false);
                foreach (DiscontinuousLineSeries firstLineSeries in firstChart.Series)
                {
                    ObjectDumper.Write(firstLineSeries, 1, path, true);
                    if (((ChartSeriesCommonBase)firstLineSeries).XRange != null)
                    {
                        ObjectDumper.Write(((ChartSeriesCommonBase)firstLineSeries).XRange, 1, path, true);
                    }
                    if (((ChartSeriesCommonBase)firstLineSeries).YRange != null)
                    {
                        ObjectDumper.Write(((ChartSeriesCommonBase)firstLineSeries).YRange, 1, path, true);
                    }
                }
                if (firstChart.XAxis != null)
                {
                    ObjectDumper.Write(firstChart.XAxis, 1, path, true);
                    ObjectDumper.Write(firstChart.XAxis.ActualRange, 1, path, true);
                    ObjectDumper.Write(firstChart.XAxis.ActualRenderedRange, 1, path, true);
                    ObjectDumper.Write(firstChart.XAxis.Range, 1, path, true);
                    ObjectDumper.Write(firstChart.XAxis.Rendered, 1, path, true);
                    ObjectDumper.Write(firstChart.XAxis.Zoom, 1, path, true);
                }
                if (firstChart.SecondaryXAxis != null)
                {
                    ObjectDumper.Write(firstChart.SecondaryXAxis, 1, path, true);
                }

                foreach (DiscontinuousLineSeries firstLineSeries in firstChart.Series)
                {
                    ObjectDumper.Write(firstLineSeries, 1, path, true);
                    if (((ChartSeriesCommonBase)firstLineSeries).XRange != null)
                    {
                        ObjectDumper.Write(((ChartSeriesCommonBase)firstLineSeries).XRange, 1, path, true);
                    }
                    if (((ChartSeriesCommonBase)firstLineSeries).YRange != null)
                    {
                        ObjectDumper.Write(((ChartSeriesCommonBase)firstLineSeries).YRange, 1, path, true);
                    }
                }
                if (firstChart.YAxis != null)
                {
                    ObjectDumper.Write(firstChart.YAxis, 1, path, true);
                    ObjectDumper.Write(firstChart.YAxis.ActualRange, 1, path, true);
                    ObjectDumper.Write(firstChart.YAxis.ActualRenderedRange, 1, path, true);
                    ObjectDumper.Write(firstChart.YAxis.Range, 1, path, true);
                    ObjectDumper.Write(firstChart.YAxis.Rendered, 1, path, true);
                    ObjectDumper.Write(firstChart.YAxis.Zoom, 1, path, true);
                }
                if (firstChart.SecondaryYAxis != null)
                {
                    ObjectDumper.Write(firstChart.SecondaryYAxis, 1, path, true);
                }
                nCount++;
            }
        }
        #endregion // Print to txt

        #region DataPoint Methodes
        /// <summary>
        /// Die Methode wird aufgerufen, wenn eine Serie im Diagramm(Visiblox.Charts.Chart) angelegt wird.
        /// Es werden bis zu 3600 Daten aus dem Model in die Serie übernommen.
        /// </summary>
        /// <param name="oSeries"></param>
        /// <param name="oLink"></param>
        /// <param name="oChart"></param>
        public void setDataSeries(Visiblox.Charts.DiscontinuousLineSeries oSeries, Link oLink, Visiblox.Charts.Chart oChart)
        {

            // Creates and fills the data series for a new series: a helper binds its title from
            // the link, the series gets the last m_nMaxPoints entries, and in live mode the
            // entries still due for the next tick are taken off again.
            Mouse.SetCursor(Cursors.Wait);
            Param oParam = App.MyModelAccess.GetParam(((SubDevice)m_oImageTreeViewItemSD.Content).strLocation, oLink);
            PropertyUnit unit = oParam.oProperty.oUnit;
            // The helper owns the new data series and is kept in m_listDiagramHelper, where
            // RemoveSeries finds it by comparing oDataSeries.
            DiagramTitleBindingHelper bindingHelper = new DiagramTitleBindingHelper(new DiagramLiteDataSeries());
            m_listDiagramHelper.Add(bindingHelper);
            bindingHelper.SetBinding(DiagramTitleBindingHelper.TitleProperty, m_oBindingHelper.getBindingByLink(oLink, oParam));
            oSeries.DataSeries = bindingHelper.oDataSeries;


            List<ParamSetEntry> oParamSetEntryList = m_oCurrentActualValues.listParamSetEntry;
            // Loads the newest entries and may widen the axis range through addPointsToSeries.
            addPointsToSeries(oSeries, oParamSetEntryList, oChart);
            // Entries from m_nDatapointIndex on are appended to every series by the next tick, so
            // while the full graph is off they are taken out of this series again.
            if (m_oCkbFullGraph.IsChecked != true)
            {
                DiagramLiteDataSeries oNewData = (DiagramLiteDataSeries)oSeries.DataSeries;
                // With m_nDatapointIndex at 100 and 103 entries, the last three points are removed
                // so the next tick can append entries 100 to 102 without doubling them; removal
                // stops early if the series runs empty.
                for (int nPending = m_nDatapointIndex; nPending < oParamSetEntryList.Count && oNewData.Count > 0; nPending++)
                {
                    oNewData.RemoveAt(oNewData.Count - 1);
                }
            }


            Mouse.SetCursor(Cursors.Arrow);
        }

        /// <summary>
        /// Erstellung der Range im Chart
        /// </summary>
        /// <param name="oSeries"></param>
        /// <param name="dMaxRange"></param>
        /// <param name="dMinRange"></param>
        private void createRange(DiscontinuousLineSeries oSeries, double dMaxRange, double dMinRange = 0)
        {
            // Overwrites both bounds of the axis range shared by every series on that Y axis; the
            // minimum defaults to 0 when omitted.
            if (oSeries.YAxis.Range == null)
            {
                oSeries.YAxis.Range = oSeries.YAxis.CreateRange();
            }
            oSeries.YAxis.Range.Maximum = dMaxRange;
            oSeries.YAxis.Range.Minimum = dMinRange;
        }

        /// <summary>
        /// Hier wird aktualisiert der im Taktzyklus von 500ms alle Charts mit Daten gefüllt. Außerdem wird die Range angepasst wenn sich die Daten verändern.
        /// </summary>
        /// <param name="oSender"></param>
        /// <param name="e"></param>
        private void Timer_Tick(object oSender, EventArgs e)
        {
            // Model Daten
            List<ParamSetEntry> oParamSetEntryList = m_oCurrentActualValues.listParamSetEntry;
            // i follows the chart's position in m_listCharts and selects the matching saved chart
            // in m_oSubdeviceDiagram.oCharts.
            int i = 0;
            foreach (Visiblox.Charts.Chart oCharts in m_listCharts)
            {
                // Index 0 holds the primary and index 1 the secondary axis; both start at 0 for
                // every chart, so series on the same axis build up one shared bound.
                List<double> dMaxRange = new List<double>();
                List<double> dMinRange = new List<double>();
                dMaxRange.Add(0);
                dMaxRange.Add(0);
                dMinRange.Add(0);
                dMinRange.Add(0);
                //Iteration für die Ersten paar Daten in Chart wenn die Visiblox Serie befüllt ist. (Max/Min)
                foreach (DiscontinuousLineSeries firstLineSeries in oCharts.Series)
                {
                    int nAxisNr = ((DiagramSeriesData)firstLineSeries.Tag).nAxisNr;
                    double dSeriesMax = m_oCurrentActualValues.afMaxValue[((DiagramSeriesData)firstLineSeries.Tag).nParamIndex];
                    double dSeriesMin = m_oCurrentActualValues.afMinValue[((DiagramSeriesData)firstLineSeries.Tag).nParamIndex];
                    // Überprüfung ob die neuen Ranges in Y-Axis sind.
                    if (firstLineSeries.YAxis.Range != null)
                    {
                        // The axis' current range is the starting point, so bounds set by earlier
                        // series on the same axis are carried forward.
                        dMaxRange[nAxisNr] = (double)firstLineSeries.YAxis.Range.Maximum;
                        dMinRange[nAxisNr] = (double)firstLineSeries.YAxis.Range.Minimum;
                    }

                    // Same widening as in addPointsToSeries: max times 1.1, min times 1.1 when
                    // below -0.001, otherwise 0.
                    dSeriesMax *= 1.1;
                    if (dSeriesMin < -0.001)
                    {
                        dSeriesMin *= 1.1;
                    }
                    else
                    {
                        dSeriesMin = 0.0;
                    }
                    // Wenns sich um einen größeren Wert als die Range handelt, ändert sich die Range.
                    bool bCreate = false;
                    // The range only grows: a bound is replaced when the widened parameter extreme
                    // lies outside it, e.g. a max of 50 becomes 55 when the axis shows 0 to 40.
                    if (dMaxRange[nAxisNr] < dSeriesMax)
                    {
                        dMaxRange[nAxisNr] = dSeriesMax;

                        bCreate = true;
                    }

                    if (dMinRange[nAxisNr] > dSeriesMin)
                    {
                        dMinRange[nAxisNr] = dSeriesMin;

                        bCreate = true;
                    }

                    if (bCreate)
                    {
                        createRange(firstLineSeries, dMaxRange[nAxisNr], dMinRange[nAxisNr]);
                    }

                    // An axis bound more than 10 percent beyond the computed one is kept: computed
                    // max 100 and axis max 120 keeps 120 because 120 > 110; for a min of -20 the
                    // axis min must be below -22.
                    if ((double)firstLineSeries.YAxis.Range.Maximum > dMaxRange[nAxisNr] + dMaxRange[nAxisNr] * 0.1)
                    {
                        dMaxRange[nAxisNr] = (double)firstLineSeries.YAxis.Range.Maximum;
                    }
                    if ((double)firstLineSeries.YAxis.Range.Minimum < dMinRange[nAxisNr] + dMinRange[nAxisNr] * 0.1)
                    {
                        dMinRange[nAxisNr] = (double)firstLineSeries.YAxis.Range.Minimum;
                    }

                    // wenn neue Werte im Model Daten vorhanden sind, werden neue Werte ebenfalls in Diagram vorhanden
                    for (int nActCount = m_nDatapointIndex; nActCount < oParamSetEntryList.Count; nActCount++)
                    {
                        ParamSetEntry oParamSetEntry = oParamSetEntryList[nActCount];
                        double dValue = convertValueToDouble(oParamSetEntry, ((DiagramSeriesData)firstLineSeries.Tag).nParamIndex);
                        if (!double.IsNaN(dValue))
                        {
                            // Tick runs on this control's dispatcher thread, so Invoke executes
                            // the delegate at once and the point is in the series before the count
                            // check below.
                            this.Dispatcher.Invoke((Action<DiscontinuousLineSeries>)((fls) =>
                            {
                                ((DiagramLiteDataSeries)fls.DataSeries).Add(new DiagramDataPoint { X = oParamSetEntry.oDateTime, Y = dValue });
                            }), firstLineSeries);
                        }
                        else
                        {
                            this.Dispatcher.Invoke((Action<DiscontinuousLineSeries>)((fls) =>
                            {
                                ((DiagramLiteDataSeries)fls.DataSeries).Add(null);
                            }), firstLineSeries);
                        }

                        // At most one point is dropped per append, so a series already at 3600
                        // points goes to 3601 and back to 3600, keeping a sliding window of the
                        // newest entries.
                        if (((DiagramLiteDataSeries)firstLineSeries.DataSeries).Count > m_nMaxPoints)
                        {
                            this.Dispatcher.Invoke((Action<DiscontinuousLineSeries>)((fls) =>
                            {
                                ((DiagramLiteDataSeries)fls.DataSeries).RemoveAt(0);
                            }), firstLineSeries);
                        }
                    }

                    // Writing the accumulated bounds for every series means the last series on an
                    // axis leaves the widest bounds seen among that axis' series.
                    createRange(firstLineSeries, dMaxRange[nAxisNr], dMinRange[nAxisNr]);
                }

                // Speichert bei veränderung, der Achsen, die ActuaRange und die Range gebunden an die Serien ab.
                if (m_listCharts[i].YAxis.ActualRange != null)
                {
                    m_oSubdeviceDiagram.oCharts[i].oYAxis[0].oActMin = oCharts.YAxis.ActualRange.EffectiveMinimum;
                    m_oSubdeviceDiagram.oCharts[i].oYAxis[0].oActMax = oCharts.YAxis.ActualRange.EffectiveMaximum;
                }
                if (m_listCharts[i].YAxis.Range != null)
                {
                    m_oSubdeviceDiagram.oCharts[i].oYAxis[0].oMin = oCharts.YAxis.Range.Minimum;
                    m_oSubdeviceDiagram.oCharts[i].oYAxis[0].oMax = oCharts.YAxis.Range.Maximum;
                }

                if (m_listCharts[i].SecondaryYAxis.ActualRange != null)
                {
                    m_oSubdeviceDiagram.oCharts[i].oYAxis[1].oActMin = oCharts.SecondaryYAxis.ActualRange.EffectiveMinimum;
                    m_oSubdeviceDiagram.oCharts[i].oYAxis[1].oActMax = oCharts.SecondaryYAxis.ActualRange.EffectiveMaximum;
                }
                if (m_listCharts[i].SecondaryYAxis.Range != null)
                {
                    m_oSubdeviceDiagram.oCharts[i].oYAxis[1].oMin = oCharts.SecondaryYAxis.Range.Minimum;
                    m_oSubdeviceDiagram.oCharts[i].oYAxis[1].oMax = oCharts.SecondaryYAxis.Range.Maximum;
                }

                if (m_listCharts[i].XAxis.ActualRange != null)
                {
                    m_oSubdeviceDiagram.oCharts[i].oXAxis.oActMin = oCharts.XAxis.ActualRange.EffectiveMinimum;
                    m_oSubdeviceDiagram.oCharts[i].oXAxis.oActMax = oCharts.XAxis.ActualRange.EffectiveMaximum;
                }
                if (m_listCharts[i].XAxis.Range != null)
                {
                    m_oSubdeviceDiagram.oCharts[i].oXAxis.oMin = oCharts.XAxis.Range.Minimum;
                    m_oSubdeviceDiagram.oCharts[i].oXAxis.oMax = oCharts.XAxis.Range.Maximum;
                }

                i++;
            }
            // Marks all current entries as shown; setDataSeries and leaving full-graph mode rely
            // on this index to know which entries the next tick will append.
            m_nDatapointIndex = oParamSetEntryList.Count;
        }

        #endregion // DataPoint Methodes

        #region Tools
        /// <summary>
        /// Konvertierung der Serie zu einem Double-Wert
        /// </summary>
        /// <param name="oParamSetEntry"></param>
        /// <param name="nIndex"></param>
        /// <returns></returns>
        public double convertValueToDouble(ParamSetEntry oParamSetEntry, int nIndex)
        {
            // Looks up the parameter for the link at nIndex and converts the entry's raw value at
            // the same index into a number rounded to three decimals; a missing parameter or any
            // exception gives 0.
            Param oParamTmp = App.MyModelAccess.GetParam(((SubDevice)m_oImageTreeViewItemSD.Content).strLocation,
                m_oCurrentActualValues.listLink[nIndex]);
            if (oParamTmp != null)
            {
                try
                {
                    object oNewValue = oParamTmp.GetValueFromValue(oParamSetEntry.aulValue[nIndex]);
                    float fValue;
                    // The boxed result is handled as ulong, long (narrowed to int first) or float;
                    // a boxed value of any other type makes the unboxing cast throw, and the catch
                    // returns 0.
                    if (oNewValue.GetType() == typeof(ulong))
                    {
                        fValue = (ulong)oNewValue;
                    }
                    else if (oNewValue.GetType() == typeof(long))
                    {
                        fValue = (int)(long)oNewValue;
                    }
                    else
                    {
                        fValue = (float)oNewValue;
                    }
                    // The float is widened to double before rounding: 0.1f becomes
                    // 0.100000001490116 and is rounded back to 0.1.
                    return Math.Round(fValue, 3);
                }
                catch { }
            }
            return 0;
        }
        #endregion // Tools

        /// <summary>
        /// Exposes the saved state this control keeps up to date: streaming and full-graph flags,
        /// series lists, legend positions, axis ranges and visibility.
        /// </summary>
        public SavedDiagram oSubdeviceDiagram
        {
            get
            {
                return m_oSubdeviceDiagram;
            }
        }

        /// <summary>
        /// Exposes the tree item this diagram was created for.
        /// </summary>
        public ImageTreeViewItem oImageTreeViewItemSD
        {
            get
            {
                return m_oImageTreeViewItemSD;
            }
        }

        /// <summary>
        /// Chart n lives in row n + 1; a star height lets visible charts share the remaining space
        /// equally, and the visible flag is saved for the same index.
        /// </summary>
        public void showDiagram(int nChartNr)
        {
            if (nChartNr >= 0 && nChartNr < 3)
            {
                m_oLayoutRoot.RowDefinitions[nChartNr + 1].Height = (GridLength)m_oLengthConverter.ConvertFromString("*");
            }
            m_oSubdeviceDiagram.oCharts[nChartNr].oVisible = true;
        }

        /// <summary>
        /// A row height of 0 collapses the chart, but its series stay attached and the timer keeps
        /// filling them.
        /// </summary>
        public void hideDiagram(int nChartNr)
        {
            if (nChartNr >= 0 && nChartNr < 3)
            {
                m_oLayoutRoot.RowDefinitions[nChartNr + 1].Height = (GridLength)m_oLengthConverter.ConvertFromString("0");
            }
            m_oSubdeviceDiagram.oCharts[nChartNr].oVisible = false;
        }
    }
}
