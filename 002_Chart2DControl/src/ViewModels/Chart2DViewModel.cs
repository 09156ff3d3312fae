/*
 * Drives a two-axis line or event chart and the mouse tools on it. Open chooses the chart style,
 * data collection and series types from the log file, and resets zoom, tool and state. Refresh
 * clears the canvases and redraws through AddChart and DrawPlots. A one-shot 20 ms timer then
 * captures the drawn plot into the canvas background image and removes the live polylines. Mouse
 * handlers route input by tool mode: a moving data line with value readouts, a dashed drag
 * rectangle that zooms and pushes the previous axes on a history stack, or panning. The axes
 * recorded at the first Refresh bound panning and wheel zoom and are restored by ZoomRestoreChart.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Threading;
using Chart2DControl.Models;
using LogViewer.Models;
using Lansano.Library.Component.ErrorLog;
using Lansano.Library.Component.LogFile;
using Microsoft.Win32;
using System.Windows.Media.Imaging;

namespace Chart2DControl.ViewModels
{
    public class Chart2DViewModel : ViewModelBase
    {
        /// <summary>
        /// Signature of the empty callback that DoEvents queues on the dispatcher.
        /// </summary>
        private delegate void EmptyDelegate();
        /// <summary>
        /// Grid row index exposed to bindings through ResultsPanelRow.
        /// </summary>
        private int m_resultsPanelRow = 2;
        private bool m_isModified = false;
        private Visibility m_showLegend = Visibility.Visible;
        private IPrintManager m_printManager = null;
        private ILogFile m_logFile = null;
        private TextBlock m_title = null;
        private TextBlock m_xLabel = null;
        private TextBlock m_yLabel = null;
        private TextBlock m_y2Label = null;
        private IErrorLog m_errorLog = null;
        /// <summary>
        /// Label text for the off share of a state logger, rebuilt by SetPercentage as "Off (n%)".
        /// </summary>
        private string m_stateOff = "";
        private string m_stateOn = "";
        /// <summary>
        /// Collapsed by Open; AddChart makes it visible only for a state-type event logger with
        /// data.
        /// </summary>
        private Visibility m_showState = Visibility.Collapsed;
        /// <summary>
        /// Percentage of time in the on state, used as the height of the state bar; the constructor
        /// starts it at 50.
        /// </summary>
        private int m_stateHeight;
        /// <summary>
        /// Vertical offset of the state text, half of StateHeight minus 4, computed in
        /// SetPercentage.
        /// </summary>
        private int m_stateTextPosition;
        private Grid m_mainGrid = null;
        /// <summary>
        /// Horizontal tolerance, in line-series x units, within which rising and falling readouts
        /// show the event time. Open lowers it as the record count grows.
        /// </summary>
        private double m_minDelta = 10;
        /// <summary>
        /// When true, AddChart draws nothing new, and Refresh removes only the canvas children from
        /// index 1 up to DataStart - 1.
        /// </summary>
        private bool m_freezeData;

        /// <summary>
        /// Created with a 10 ms interval by InitialiseTimer; its tick handler only switches it off.
        /// </summary>
        private DispatcherTimer m_chartTimer = null;
        /// <summary>
        /// One-shot capture timer. It is non-null only while a capture is pending, and Close,
        /// Refresh and InitialiseBitmapTimer cancel it before anything replaces it.
        /// </summary>
        private DispatcherTimer m_bitmapTimer = null;
        /// <summary>
        /// Number of leading ChartCanvas children that Refresh treats as removable when FreezeData
        /// is set; children past that index survive the refresh.
        /// </summary>
        private int m_dataStart;

        /// <summary>
        /// Start and end of the current drag, in DrawingSurface coordinates; both zooming and
        /// panning read them.
        /// </summary>
        private Point m_startPoint = new Point();
        private Point m_endPoint = new Point();
        /// <summary>
        /// Set by Open so that the next Refresh records the base axes and builds the result labels
        /// exactly once.
        /// </summary>
        private bool m_initial = true;
        /// <summary>
        /// Pixel step that one wheel notch takes off each side of the x range.
        /// </summary>
        private double m_xIncrement = 10;
        /// <summary>
        /// Pixel step for the y range on the wheel. It stays 0, leaving y fixed, until a drag zoom
        /// sets it to 10; both restore methods set it back to 0.
        /// </summary>
        private double m_yIncrement = 0;
        /// <summary>
        /// History of axis windows before each drag zoom. Only ZoomMouseLeftUp pushes, and only
        /// while the stack holds fewer than 8 entries.
        /// </summary>
        private Stack<ZoomRestoreEntry> m_zoomStack = null;

        /// <summary>
        /// Last accepted on and off percentages. SetPercentage reuses them when called without
        /// recalculation.
        /// </summary>
        private int m_on;
        private int m_off;
        /// <summary>
        /// Base axis limits captured by InitialiseChartAxis. They bound panning and wheel zoom and
        /// are the target of ZoomRestoreChart.
        /// </summary>
        private double m_xMin;
        private double m_xMax;
        private double m_yMin;
        private double m_yMax;
        private double m_y2Min;
        private double m_y2Max;
        /// <summary>
        /// Axis window now shown. It is updated after drag zooms, accepted wheel zooms, pans and
        /// single restores, and handed to the print manager when the zoom stack is not empty.
        /// </summary>
        private ZoomRestoreEntry m_currentZoom;

        /// <summary>
        /// WPF elements supplied by the hosting view through the public properties below.
        /// </summary>
        private Window m_parent;
        private Border m_cb;
        private ChartStyleGridlines2Y m_cs;
        private DataCollection2Y m_dc;
        private DataSeries2Y m_ds;
        private Legend m_lg;
        private Grid m_grid;
        private WrapPanel m_legendPanel;
        private StackPanel m_resultsPanel;

        private ToolMode m_toolMode = ToolMode.Results;
        /// <summary>
        /// Mode active before the last ToolMode change. The restore methods return to it when the
        /// zoom history empties while the hand tool is showing.
        /// </summary>
        private ToolMode m_previousToolMode = ToolMode.Results;
        private bool m_isHandToolEnabled;
        /// <summary>
        /// True from a left press that starts a selection rectangle until its release or
        /// RemoveSelectionSquare.
        /// </summary>
        private bool m_isMultiSelecting;
        /// <summary>
        /// Rectangle visual created fresh for each drag and deleted when the drag ends.
        /// </summary>
        private DrawingVisual m_selectionSquare = null;
        private Brush m_selectionSquareBrush = Brushes.Transparent;
        /// <summary>
        /// Outline pen of the selection rectangle; DrawSelectionSquare sets its dash style before
        /// each draw.
        /// </summary>
        private Pen m_selectionSquarePen = new Pen(Brushes.SteelBlue, 2);
        /// <summary>
        /// Tracks whether m_visualLine has been added to the DrawingSurface, so that add and delete
        /// calls stay paired.
        /// </summary>
        private bool m_isVisualLine;
        /// <summary>
        /// The single vertical data-line visual. It is reused and redrawn in place rather than
        /// recreated.
        /// </summary>
        private DrawingVisual m_visualLine = new DrawingVisual();
        private Pen m_drawingPen = new Pen(Brushes.SteelBlue, 2);
        /// <summary>
        /// True from a hand-mode press until release; during that time OnMouseMove only records the
        /// end point.
        /// </summary>
        private bool m_isPanning;

        public bool IsModified
        {
            get { return m_isModified; }
            set { m_isModified = value; }
        }

        private bool m_isEventLogger = false;

        public bool IsEventLogger
        {
            get { return m_isEventLogger; }
            private set { m_isEventLogger = value; }
        }

        private bool m_isOpen = false;

        public bool IsOpen
        {
            get { return m_isOpen; }
            private set { m_isOpen = value; }
        }

        public IPrintManager PrintManager
        {
            get { return m_printManager; }
        }

        /// <summary>
        /// Delegates to the print manager, which the constructor always creates, so it never
        /// returns null here.
        /// </summary>
        public bool IsPrinting
        {
            get { return m_printManager.IsPrinting; }
        }

        /// <summary>
        /// Reads and writes the chart style, so it is valid only after Open has assigned one.
        /// </summary>
        public bool IsBitmap
        {
            get { return m_cs.IsBitmap; }
            set { m_cs.IsBitmap = value; }
        }

        public bool IsSymbol
        {
            get { return m_printManager.IsSymbol; }
            set { m_printManager.IsSymbol = value; }
        }

        public bool IsEvent
        {
            get { return m_printManager.IsEvent; }
            set { m_printManager.IsEvent = value; }
        }

        /// <summary>
        /// Depth of the drag-zoom history, that is, how many double-clicks or ZoomRestore calls can
        /// still step back.
        /// </summary>
        public int ZoomStack
        {
            get { return m_zoomStack.Count; }
        }

        public ZoomRestoreEntry CurrentZoom
        {
            get { return m_currentZoom; }
        }

        public int ResultsPanelRow
        {
            get
            {
                return m_resultsPanelRow;
            }
            set
            {
                m_resultsPanelRow = value;
                OnPropertyChanged("ResultsPanelRow");
            }
        }

        public Visibility ShowLegend
        {
            get
            {
                return m_showLegend;
            }
            set
            {
                m_showLegend = value;
                OnPropertyChanged("ShowLegend");
            }
        }

        public Visibility ShowState
        {
            get
            {
                return m_showState;
            }

            set
            {
                m_showState = value;
                OnPropertyChanged("ShowState");
            }
        }

        public string StateOff
        {
            get
            {
                return m_stateOff;
            }

            set
            {
                m_stateOff = value;
                OnPropertyChanged("StateOff");
            }
        }

        public string StateOn
        {
            get
            {
                return m_stateOn;
            }

            set
            {
                m_stateOn = value;
                OnPropertyChanged("StateOn");
            }
        }

        public int StateHeight
        {
            get { return m_stateHeight; }
            set
            {
                m_stateHeight = value;
                OnPropertyChanged("StateHeight");
            }
        }

        public int StateTextPosition
        {
            get { return m_stateTextPosition; }
            set
            {
                m_stateTextPosition = value;
                OnPropertyChanged("StateTextPosition");
            }
        }

        public Point StartPoint
        {
            get { return m_startPoint; }
            set { m_startPoint = value; }
        }

        public Point EndPoint
        {
            get { return m_endPoint; }
            set { m_endPoint = value; }
        }

        /// <summary>
        /// Keeps the print manager's parent window in step with this one, so print dialogs use the
        /// same owner.
        /// </summary>
        public Window ParentWindow
        {
            get { return m_parent; }
            set
            {
                m_parent = value;
                if (m_printManager != null)
                    m_printManager.ParentWindow = value;
            }
        }

        public Grid ChartGrid
        {
            get { return m_grid; }
            set { m_grid = value; }
        }

        public Border ChartBorder
        {
            get { return m_cb; }
            set { m_cb = value; }
        }

        /// <summary>
        /// These pass-throughs go to the chart style, which is null until Open and after Close, so
        /// they may be used only while a chart is open.
        /// </summary>
        public Canvas ChartCanvas
        {
            get { return m_cs.ChartCanvas; }
            set { m_cs.ChartCanvas = value; }
        }

        public DrawingCanvas DrawingSurface
        {
            get { return m_cs.DrawingSurface; }
            set { m_cs.DrawingSurface = value; }
        }

        public Canvas TextCanvas
        {
            get { return m_cs.TextCanvas; }
            set { m_cs.TextCanvas = value; }
        }
      
        public ImageBrush ChartCanvasBackground
        {
            get { return m_cs.ChartCanvasBackground; }
            set { m_cs.ChartCanvasBackground = value; }
        }

        public ImageBrush TextCanvasBackground
        {
            get { return m_cs.TextCanvasBackground; }
            set { m_cs.TextCanvasBackground = value; }
        }

        public WrapPanel LegendPanel
        {
            get { return m_legendPanel; }
            set { m_legendPanel = value; }
        }

        public StackPanel ResultsPanel
        {
            get { return m_resultsPanel; }
            set { m_resultsPanel = value; }
        }

        public TextBlock Title
        {
            get { return m_title; }
            set { m_title = value; }
        }

        public TextBlock XLabel
        {
            get { return m_xLabel; }
            set { m_xLabel = value; }
        }

        public TextBlock YLabel
        {
            get { return m_yLabel; }
            set { m_yLabel = value; }
        }

        public TextBlock Y2Label
        {
            get { return m_y2Label; }
            set { m_y2Label = value; }
        }

        public ChartStyleGridlines2Y ChartStyle
        {
            get { return m_cs; }
            set { m_cs = value; }
        }

        public DataCollection2Y DataCollection
        {
            get { return m_dc; }
            set { m_dc = value; }
        }

        public DataSeries2Y DataSeries
        {
            get { return m_ds; }
            set { m_ds = value; }
        }

        public Legend Legend
        {
            get { return m_lg; }
            set { m_lg = value; }
        }

        /// <summary>
        /// Boundary index used by Refresh when FreezeData is set.
        /// </summary>
        public int DataStart
        {
            get { return m_dataStart; }
            set { m_dataStart = value; }
        }

        public bool FreezeData
        {
            get { return m_freezeData; }
            set { m_freezeData = value; }
        }

        /// <summary>
        /// The chart style and data objects are not created here; Open creates them per log file,
        /// so most members need Open first.
        /// </summary>
        public Chart2DViewModel(IErrorLog errorLog)
        {
            m_errorLog = errorLog;
            m_printManager = new PrintManager(m_errorLog);
            m_title = new TextBlock();
            m_xLabel = new TextBlock();
            m_yLabel = new TextBlock();
            m_y2Label = new TextBlock();
            m_zoomStack = new Stack<ZoomRestoreEntry>();
            // Start with a 50/50 state split until SetPercentage supplies real figures.
            StateOn = "On (50%)";
            StateOff = "Off (50%)";
            StateHeight = 50;

            InitialiseTimer();

        }

        /// <summary>
        /// Prepares a 10 ms dispatcher timer; nothing shown here enables it.
        /// </summary>
        private void InitialiseTimer()
        {
            m_chartTimer = new DispatcherTimer();
            m_chartTimer.Interval = new TimeSpan(0, 0, 0, 0, 10);
            m_chartTimer.Tick += new EventHandler(m_chartTimer_Tick);
        }
        /// <summary>
        /// Switches the timer off on its first tick, so it fires at most once per enable.
        /// </summary>
        private void m_chartTimer_Tick(object sender, EventArgs e)
        {
            m_chartTimer.IsEnabled = false;
        }

        /// <summary>
        /// Prepares the view model for a new log file. Open builds fresh chart objects for the file
        /// and resets the first-refresh flag, data line, bitmap state, zoom history and result
        /// markers. Nothing is drawn until Refresh runs. Errors are logged, not thrown.
        /// </summary>
        public void Open(ILogFile logFile)
        {
            try
            {
                m_logFile = logFile;

                // Event loggers get the event-specific style, collection and series subclasses;
                // other loggers get the standard two-axis ones.
                if (m_logFile.IsEventLogger)
                {
                    m_cs = new EventChartStyleGridlines();
                    m_dc = new EventDataCollection(this, m_cs);
                    m_ds = new EventDataSeries();
                }
                else
                {
                    m_cs = new ChartStyleGridlines2Y();
                    m_dc = new DataCollection2Y(this, m_cs);
                    m_ds = new DataSeries2Y();
                }

                // Each later test overrides the earlier one. For example, 3000 records give 5,
                // 8000 records give 0.5, and 12000 records give 0.05.
                m_minDelta = 10;
                if (m_logFile.RecordCount > 1000)
                   m_minDelta = 5;

                if (m_logFile.RecordCount > 5000)
                    m_minDelta = 0.5;

                if (m_logFile.RecordCount > 9999)
                    m_minDelta = 0.05;

                // Both the style and the collection take the file's event type and decimal count,
                // so labels and readouts agree.
                m_cs.LogEventType = m_logFile.EventType;
                m_dc.LogEventType = m_logFile.EventType;
                m_dc.IsEventLogger = m_logFile.IsEventLogger;
                m_cs.noDecimals = m_logFile.y1NoDecimals;
                // A new Legend is built per file because it is tied to this view model's current
                // data collection.
                m_lg = new Legend(this);
                m_isOpen = true;
                // Forces the next Refresh to capture the new file's axes as the base limits.
                m_initial = true;
                m_isVisualLine = false;

                m_cs.IsBitmap = false;
                // Zoom history from a previous file would restore axes that do not belong to this
                // data.
                m_zoomStack.Clear();
                // AddChart shows the state panel again for a state logger.
                ShowState = Visibility.Collapsed;
        
                // Runs after m_lg and m_cs are assigned, because RemoveResults does nothing while
                // either is null.
                RemoveResults();
       
                // Lets pending dispatcher work at higher priority than Background run before Open
                // returns.
                DoEvents();
            }
            catch (Exception e)
            {
                LogError("Failed to Open ChartControl: " + e.Message);
            }
        }

        /// <summary>
        /// Tears down the chart: it cancels the pending capture, clears drawn content while the
        /// style still exists, empties the data collection, and then drops every chart object. It
        /// shows the wait cursor and sets IsOpen to false.
        /// </summary>
        public void Close()
        {
            // A capture still pending from the last refresh would run on the closed chart.
            if (m_bitmapTimer != null)
            {
                m_bitmapTimer.IsEnabled = false;
                m_bitmapTimer = null;
            }

            if (m_cs != null)
            {
                if (ParentWindow != null)
                    ParentWindow.Cursor = Cursors.Wait;

                // Each RemoveRange starting at 1 keeps the first child of each canvas and removes
                // all the rest.
                ChartCanvasBackground.ImageSource = null;
                ChartCanvas.Children.RemoveRange(1, ChartCanvas.Children.Count - 1);
                TextCanvas.Children.RemoveRange(1, TextCanvas.Children.Count - 1);
                LegendPanel.Children.Clear();
                RemoveResults();
            }

            if (m_dc != null)
            {
                // Clear runs before the reference is dropped, so the collection releases its
                // series.
                m_dc.Clear();
                m_dc = null;
            }

            m_dc = null;
            m_cs = null;
            m_ds = null;
            m_lg = null;
            // Cleared outside the chart-style check because the panel belongs to the view and may
            // exist even when no chart was opened.
            if (ResultsPanel != null)
            {
                ResultsPanel.Children.Clear();
            }

            m_isOpen = false;
        }

        /// <summary>
        /// AddChart draws axes and labels every time. It then draws the plots in the foreground,
        /// only if there is data and it is not frozen, and schedules the bitmap capture. It sets
        /// the wait cursor, which the capture tick resets.
        /// </summary>
        private void AddChart()
        {
            try
            {
                if (m_cs != null)
                {
                    // Runs before the data check, so an empty chart still shows its frame and
                    // labels.
                    m_cs.AddChartStyle(Title, XLabel, YLabel, Y2Label);

                    if (m_dc.DataList.Count != 0)
                    {
                        // The state bar applies only to event loggers recording states.
                        if (m_dc.IsEventLogger && m_dc.LogEventType == LogEventType.State)
                        {
                            ShowState = Visibility.Visible;
                        }

                        // With frozen data the existing canvas content stays, and no redraw or
                        // capture takes place.
                        if (m_freezeData == false)
                        {
                            // set an empty image brush as background
                            ChartCanvasBackground.ImageSource = null;
                  
                            // draw in foreground
                            if (ParentWindow != null)
                                ParentWindow.Cursor = Cursors.Wait;
                            // Live polylines are drawn first; the timer below converts them into
                            // the background image once they have rendered.
                            DrawPlots();

                            // add to background after 20 milliseconds
                            InitialiseBitmapTimer();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogError("Failed to AddChart to ChartControl: " + e.Message);
            }
        }

        /// <summary>
        /// Schedules a single capture 20 ms from now. Any earlier pending capture is cancelled
        /// first, so rapid refreshes coalesce into one capture after the last of them.
        /// </summary>
        public void InitialiseBitmapTimer()
        {
            if (m_bitmapTimer != null)
            {
                m_bitmapTimer.IsEnabled = false;
                m_bitmapTimer = null;
            }

            m_bitmapTimer = new DispatcherTimer();
            m_bitmapTimer.Interval = new TimeSpan(0, 0, 0, 0, 20);
            m_bitmapTimer.Tick += new EventHandler(m_bitmapTimer_Tick);
            m_bitmapTimer.IsEnabled = true;
        }

        /// <summary>
        /// Clears the timer reference before the work, so the timer runs only once. CreateBitmap
        /// captures and strips the polylines; DrawChartStyle then draws the style again over the
        /// new background, and the wait cursor set in AddChart returns to the arrow.
        /// </summary>
        private void m_bitmapTimer_Tick(object sender, EventArgs e)
        {
            m_bitmapTimer.IsEnabled = false;
            m_bitmapTimer = null;

            CreateBitmap();
            m_cs.DrawChartStyle(Title, XLabel, YLabel, Y2Label);
            // CreateBitmap has already deleted the data line through RemoveDataLine, so the flag
            // is kept in step with it.
            m_isVisualLine = false;

            if (ParentWindow != null)
                ParentWindow.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Flattens the current plot into the canvas background. The order matters: the data line
        /// comes off first so it is not baked into the image, and the capture must happen before
        /// the polylines and series visuals are removed, or the image would be empty.
        /// </summary>
        public void CreateBitmap()
        {
            m_cs.IsBitmap = true;       // set bitmap state
            RemoveDataLine();

            // put bitmap in background as image brush         
            ChartCanvasBackground.ImageSource = (ImageSource)CaptureScreenBitmap(ChartCanvas, (int)ChartCanvas.Width, (int)ChartCanvas.Height);

            // remove data line visual from surface, so doesn't interfere with mouse events
            foreach (DataSeries2Y ds in m_dc.DataList)
            {
                // Series visuals on the drawing surface would otherwise keep receiving mouse hits
                // on top of the bitmap.
                m_cs.DrawingSurface.DeleteVisual(ds.VisualLine);
            }
            // remove polylines from canvas since now in bitmap background
            ChartCanvas.Children.RemoveRange(1, ChartCanvas.Children.Count - 1);                 
        }
        /// <summary>
        /// Generate a BitmapSource with a Visual.
        /// </summary>
        /// <param name="target">A Visual to generate; ex) Window itself.</param>
        /// <param name="width">A Bitmap width to generate</param>
        /// <param name="height">A Bitmap height to generate</param>
        public BitmapSource CaptureScreenBitmap(Visual target, int width, int height)
        {
            //generate the Control size Bitmap
            Rect bounds = VisualTreeHelper.GetDescendantBounds(target);
            // The rectangle starts at the origin and reaches the far corner of the target's
            // descendant bounds. At 96 DPI one layout unit is one pixel, so width and height serve
            // as both.
            bounds = new Rect(new Point(0, 0), new Size(bounds.Right, bounds.Bottom));

            RenderTargetBitmap rtb = new RenderTargetBitmap(width, height, 96d, 96d, PixelFormats.Pbgra32);

            DrawingVisual dv = new DrawingVisual();
            // Drawing through a VisualBrush into a fresh DrawingVisual renders the target at the
            // origin, whatever its offset inside its own parent.
            using (DrawingContext dc = dv.RenderOpen())
            {
                VisualBrush vb = new VisualBrush(target);

                dc.DrawRectangle(vb, null, new Rect(new Point(), bounds.Size));
            }
            rtb.Render(dv);

            return rtb;
        }        

        /// <summary>
        /// Appends to the current data collection; if called before Open, the failure is logged
        /// instead of thrown.
        /// </summary>
        public void AddDataSeries(DataSeries2Y ds)
        {
            try
            {
                m_dc.DataList.Add(ds);
            }
            catch (Exception e)
            {
                LogError("Failed to AddDataSeries to ChartControl: " + e.Message);
            }
        }

        /// <summary>
        /// Returns null when no chart is open, when the index is past the end of the list, or when
        /// the lookup throws.
        /// </summary>
        public DataSeries2Y GetDataSeries(int index)
        {
            DataSeries2Y ds = null;
            try
            {
                if (m_dc != null)
                {
                    if (m_dc.DataList.Count > index)
                    {
                        ds = (DataSeries2Y)m_dc.DataList[index];
                    }
                }
            }
            catch (Exception e)
            {
                LogError("Failed to get DataSeries: " + e.Message);
            }

            return ds;
        }

        /// <summary>
        /// Set min/max range of Y axis
        /// </summary>
        public void SetY1Axis(double ymin, double ymax)
        {
            // get calculated min/max after adding some extra range
            m_cs.Ymin = m_cs.CalculateMinAxis(ymin, ymax);
            // Zero is then pulled into the range. For example, a calculated range of 5..50 becomes
            // 0..50, and -40..-3 becomes -40..0. A range that already spans zero is left as it is.
            m_cs.Ymax = m_cs.CalculateMaxAxis(ymin, ymax);

            // check for min/max range all above or below x-axis
            if (m_cs.Ymin < 0 && m_cs.Ymax < 0)
            {
                m_cs.Ymax = 0;
            }
            else if (m_cs.Ymin > 0 && m_cs.Ymax > 0)
            {
                m_cs.Ymin = 0;
            }
        }

        /// <summary>
        /// Set min/max range of Y2 axis
        /// </summary>
        public void SetY2Axis(double ymin, double ymax)
        {
            // Switches on the second-axis grid, then applies the same zero-inclusion rule as
            // SetY1Axis to the Y2 limits.
            m_cs.IsY2Grid = true;
            m_cs.Y2Min = m_cs.CalculateMinAxis(ymin, ymax);
            m_cs.Y2Max = m_cs.CalculateMaxAxis(ymin, ymax);
            // check for min/max range all above or below x-axis
            if (m_cs.Y2Min < 0 && m_cs.Y2Max < 0)
            {
                m_cs.Y2Max = 0;
            }
            else if (m_cs.Y2Min > 0 && m_cs.Y2Max > 0)
            {
                m_cs.Y2Min = 0;
            }
        }

        /// <summary>
        /// Marks the series with a low-alarm line at the given value, drawn dashed in the series'
        /// own colour.
        /// </summary>
        public void AddY1LowAlarm(DataSeries2Y ds, string name, double value)
        {
            ds.IsLowAlarm = true;
            ds.LowAlarmName = name;
            ds.LowAlarm = value;
            ds.LowAlarmColor = ds.LineColor;
            ds.LowAlarmPattern = LinePatternEnum.Dash;
        }

        /// <summary>
        /// Converts the on share to whole percentages and updates the state bar. For example, total
        /// 200 and percentage 50 give p = 25, so on is 25 and off is 75, StateHeight is 25 and
        /// StateTextPosition is 25 / 2 - 4 = 8. A total of 0 changes nothing. A truncated p outside
        /// 0..100 returns before any field changes.
        /// </summary>
        public void SetPercentage(double total, double percentage, bool recalculate)
        {
            double p = 0;
            if (total != 0)
            {
                if (recalculate)
                {
                    p = (percentage / total * 100);
                    if ((int)p > 100)
                        return;

                    if ((int)p < 0)
                        return;

                    m_on = (int)p;
                    m_off = 100 - m_on;
                }

                // With recalculate false, the labels are rebuilt from the last accepted m_on and
                // m_off.
                StateHeight = m_on;
                StateTextPosition = m_on / 2 - 4;
                StateOn = "On (" + m_on.ToString() + "%)";
                StateOff = "Off (" + m_off.ToString() + "%)";
            }
        }

        /// <summary>
        /// Redraws the chart. The argument sets the style's bitmap state; Refresh then cancels any
        /// pending capture, records base axes on the first call after Open, clears the canvases and
        /// the data line, and calls AddChart. It returns early when no chart or text canvas exists.
        /// </summary>
        public void Refresh(bool bitMapState)
        {
            if (m_cs == null)
                return;

            if (TextCanvas == null)
                return;

            try
            {
                m_cs.IsBitmap = bitMapState;
                // The text canvas follows the grid's laid-out size, so labels are positioned
                // against the current window size.
                TextCanvas.Width = ChartGrid.ActualWidth;
                TextCanvas.Height = ChartGrid.ActualHeight;

                // A capture left pending from an earlier draw would snapshot the canvas while it
                // is being cleared and redrawn.
                if (m_bitmapTimer != null)
                {
                    m_bitmapTimer.IsEnabled = false;
                    m_bitmapTimer = null;
                }

                if (m_initial)
                {
                    m_initial = false;
                    // Whatever axes ChartStyle holds at this moment, after SetY1Axis or SetY2Axis
                    // for example, become the limits for panning, wheel zoom and ZoomRestoreChart.
                    InitialiseChartAxis();
                    m_lg.InitialiseResultLabels(ResultsPanel, DataCollection);
                }

                if (m_freezeData)
                {
                    // Removes DataStart - 1 children starting at index 1, keeping child 0 and
                    // everything past DataStart.
                    ChartCanvas.Children.RemoveRange(1, DataStart - 1);
                }
                else
                {
                    ChartCanvas.Children.RemoveRange(1, ChartCanvas.Children.Count - 1);
                }
                // Besides removing the line, this resets the result labels for the current x
                // range.
                RemoveDataLine();
                TextCanvas.Children.RemoveRange(1, TextCanvas.Children.Count - 1);

                AddChart();                
                // Sized after AddChart, so the mouse surface matches the canvas dimensions as they
                // stand after the redraw.
                DrawingSurface.Width = ChartCanvas.Width;
                DrawingSurface.Height = ChartCanvas.Height;
            }
            catch (Exception e)
            {
                LogError("Failed to Refresh ChartControl: " + e.Message);
            }
        }

        /// <summary>
        /// Adds each series' visual line, rebuilds the legend and the result panel for the current
        /// x range, and then creates the labels that ShowData writes into.
        /// </summary>
        public void DrawPlots()
        {
            try
            {
                m_dc.AddVisualLines();
                m_lg.AddLegend(LegendPanel, m_dc);
                m_lg.AddResults(ResultsPanel, m_dc, ChartStyle.Xmin, ChartStyle.Xmax);
                m_lg.InitialiseResultLabels(ResultsPanel, DataCollection);
            }
            catch (Exception ex)
            {
                LogError("Failed to Draw Plots: " + ex.Message);
            }
        }

        /// <summary>
        /// Called only on the first Refresh after Open, while no zoom has yet been applied.
        /// </summary>
        private void InitialiseChartAxis()
        {
            // save original axis
            m_xMin = ChartStyle.Xmin;
            m_xMax = ChartStyle.Xmax;
            m_yMin = ChartStyle.Ymin;
            m_yMax = ChartStyle.Ymax;
            m_y2Min = ChartStyle.Y2Min;
            m_y2Max = ChartStyle.Y2Max;
        }

        /// <summary>
        /// Falls back to the console when no error log was supplied.
        /// </summary>
        private void LogError(string message)
        {
            if (m_errorLog != null)
            {
                m_errorLog.Error(message);
            }
            else
            {
                Console.WriteLine(message);
            }
        }

        /// <summary>
        /// Blocks until the dispatcher has reached Background priority and so has processed the
        /// queued higher-priority work.
        /// </summary>
        public static void DoEvents()
        {
            Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background, new EmptyDelegate(delegate { }));
        }

        /// <summary>
        /// The setter does nothing while no chart is open. Leaving Results removes the data line.
        /// The old mode is kept for the restore methods, Results redraws the line at the current
        /// mouse position, and the Hand mode sets the cross cursor. The three visibility properties
        /// are raised because they derive from this field.
        /// </summary>
        public ToolMode ToolMode
        {
            get
            {
                return m_toolMode;
            }

            set
            {
                if (m_cs == null)
                    return;

                if (m_toolMode == ToolMode.Results && value != ToolMode.Results)
                {
                    RemoveDataLine();
                }

                m_previousToolMode = m_toolMode;
                m_toolMode = value;
                if (m_toolMode == ToolMode.Results)
                {
                    ShowDataLine(Mouse.GetPosition(DrawingSurface));
                }

                ChartCanvas.Cursor = m_toolMode == ToolMode.Hand ? Cursors.Cross : Cursors.Arrow;
                this.OnPropertyChanged("ToolMode");
                this.OnPropertyChanged("ResultsToolVisible");
                this.OnPropertyChanged("HandToolVisible");
                this.OnPropertyChanged("NoToolsVisible");
            }
        }

        /// <summary>
        /// Hidden rather than Collapsed, so the tool indicators keep their layout space when
        /// inactive.
        /// </summary>
        public Visibility ResultsToolVisible
        {
            get
            {
                return m_toolMode == ToolMode.Results ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public Visibility HandToolVisible
        {
            get
            {
                return m_toolMode == ToolMode.Hand ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public Visibility NoToolsVisible
        {
            get
            {
                return m_toolMode == ToolMode.None ? Visibility.Visible : Visibility.Hidden;
            }
        }
        
        public bool IsHandToolEnabled
        {
            get { return m_isHandToolEnabled; }
            set 
            { 
                m_isHandToolEnabled = value;
                this.OnPropertyChanged("IsHandToolEnabled");
            }
        }

        /// <summary>
        /// The guards matter, because assigning the same mode would overwrite m_previousToolMode
        /// with the current mode and lose the mode to return to.
        /// </summary>
        public void ResultsToolCommand()
        {
            if (this.ToolMode != ToolMode.Results)
            {
                this.ToolMode = ToolMode.Results;
            }
        }

        public void HandToolCommand()
        {
            if (this.ToolMode != ToolMode.Hand)
            {
                this.ToolMode = ToolMode.Hand;
            }
        }

        public void NoToolsCommand()
        {
            if (this.ToolMode != ToolMode.None)
            {
                this.ToolMode = ToolMode.None;
            }
        }

        /// <summary>
        /// Goes straight back to the base axes and empties the zoom history.
        /// </summary>
        public void ClearZoomCommand()
        {
            ZoomRestoreChart();
        }

        /// <summary>
        /// The current zoom window goes to the printer only while a drag zoom is on the stack;
        /// otherwise IsZoom stays false.
        /// </summary>
        public void Print(string filePath)
        {
            try
            {
                m_printManager.Legend = Legend;
                m_printManager.IsZoom = false;
                if (m_zoomStack.Count > 0)
                {
                    m_printManager.IsZoom = true;
                    m_printManager.Zoom = m_currentZoom;
                }

                m_printManager.Print(filePath);
            }
            catch (Exception e)
            {
                LogError("Failed to print chart: " + e.Message);
            }
        }

        public void PrintPreview(string filePath)
        {
            try
            {
                m_printManager.Legend = Legend;
                m_printManager.IsZoom = false;
                if (m_zoomStack.Count > 0)
                {
                    m_printManager.IsZoom = true;
                    m_printManager.Zoom = m_currentZoom;
                }

                m_printManager.PrintPreview(filePath);
            }
            catch (Exception e)
            {
                LogError("Print Preview failed: " + e.Message);
            }
        }

        /// <summary>
        /// Turns the drag rectangle into new axis limits. Nothing happens with no data or with 8
        /// zooms already stacked. If the drag is no more than 5 pixels in either direction, the
        /// axes stay unchanged, but the zoom count is still recalculated and the chart refreshed.
        /// Errors are logged.
        /// </summary>
        public void ZoomMouseLeftUp()
        {
            try
            {
                if (DataCollection.DataList.Count == 0)
                    return;

                if (m_zoomStack.Count >= 8)
                    return;

                // starting zoom values
                double xMinNew = 0;
                // These defaults apply only where a branch below does not run, for example Y2 when
                // the collection has no second axis, and then they are not applied.
                double xMaxNew = 1;
                double yMinNew = 0;
                double yMaxNew = 1;
                double y2MinNew = 0;
                double y2MaxNew = 1;

                ChartStyle2Y cs = ChartStyle;

                // work out moves in axes' coordinates
                double deltaX = Math.Abs(m_startPoint.X - m_endPoint.X);
                double deltaY = Math.Abs(m_startPoint.Y - m_endPoint.Y);
                if (deltaX > 5 && deltaY > 5)
                {
                    if (m_endPoint.X > m_startPoint.X)
                    {
                        // Pixel to data, relative to the current window. With a canvas 500 wide
                        // showing 0..100, a drag from x = 100 to x = 300 gives 20..60. Repeated
                        // zooms therefore nest.
                        xMinNew = cs.Xmin + (cs.Xmax - cs.Xmin) * m_startPoint.X / ChartCanvas.Width;
                        xMaxNew = cs.Xmin + (cs.Xmax - cs.Xmin) * m_endPoint.X / ChartCanvas.Width;

                        // set maximum zoomed value of x axis
                        if (xMaxNew > cs.Xmax)
                            xMaxNew = cs.Xmax;
                    }
                    else if (m_endPoint.X < m_startPoint.X)
                    {
                        xMaxNew = cs.Xmin + (cs.Xmax - cs.Xmin) * m_startPoint.X / ChartCanvas.Width;
                        xMinNew = cs.Xmin + (cs.Xmax - cs.Xmin) * m_endPoint.X / ChartCanvas.Width;

                        // set minimum zoomed value of x axis
                        if (xMinNew < cs.Xmin)
                            xMinNew = cs.Xmin;
                    }

                    if (this.m_endPoint.Y < m_startPoint.Y)
                    {
                        // Canvas y grows downwards, so the height is flipped. With height 400
                        // showing 0..80, dragging upwards from y = 300 to y = 100 gives 20..60.
                        yMinNew = cs.Ymin + (cs.Ymax - cs.Ymin) * (ChartCanvas.Height - m_startPoint.Y) / ChartCanvas.Height;
                        yMaxNew = cs.Ymin + (cs.Ymax - cs.Ymin) * (ChartCanvas.Height - m_endPoint.Y) / ChartCanvas.Height;

                        // set maximum zoomed value of y axis
                        if (yMaxNew > cs.Ymax)
                            yMaxNew = cs.Ymax;

                        if (DataCollection.IsY2Axis)
                        {
                            y2MinNew = cs.Y2Min + (cs.Y2Max - cs.Y2Min) * (ChartCanvas.Height - m_startPoint.Y) / ChartCanvas.Height;
                            y2MaxNew = cs.Y2Min + (cs.Y2Max - cs.Y2Min) * (ChartCanvas.Height - m_endPoint.Y) / ChartCanvas.Height;
                        }
                    }
                    else if (m_endPoint.Y > m_startPoint.Y)
                    {
                        // A downward drag maps the same way with the two ends swapped, so the
                        // smaller value always becomes the minimum.
                        yMaxNew = cs.Ymin + (cs.Ymax - cs.Ymin) * (ChartCanvas.Height - m_startPoint.Y) / ChartCanvas.Height;
                        yMinNew = cs.Ymin + (cs.Ymax - cs.Ymin) * (ChartCanvas.Height - m_endPoint.Y) / ChartCanvas.Height;

                        // set minimum zoomed value of y axis
                        if (yMinNew < cs.Ymin)
                            yMinNew = cs.Ymin;

                        if (DataCollection.IsY2Axis)
                        {
                            y2MaxNew = cs.Y2Min + (cs.Y2Max - cs.Y2Min) * (ChartCanvas.Height - m_startPoint.Y) / ChartCanvas.Height;
                            y2MinNew = cs.Y2Min + (cs.Y2Max - cs.Y2Min) * (ChartCanvas.Height - m_endPoint.Y) / ChartCanvas.Height;
                        }
                    }

                    // Pushed before any limit changes, so ZoomRestore returns exactly to the
                    // window that was zoomed from.
                    m_zoomStack.Push(new ZoomRestoreEntry(cs.Xmin, cs.Xmax, cs.Ymin, cs.Ymax, cs.Y2Min, cs.Y2Max));

                    // Panning becomes available once there is a zoomed window to move.
                    if (IsHandToolEnabled == false)
                    {
                        IsHandToolEnabled = true;
                    }

                    cs.Xmin = xMinNew;
                    cs.Xmax = xMaxNew;
                    // Event charts keep their fixed y scale; only time and Y2 are zoomed.
                    if (DataCollection.IsEventLogger == false)
                    {
                        cs.Ymin = yMinNew;
                        cs.Ymax = yMaxNew;
                    }

                    if (DataCollection.IsY2Axis)
                    {
                        cs.Y2Min = y2MinNew;
                        cs.Y2Max = y2MaxNew;
                    }

                    m_currentZoom = new ZoomRestoreEntry(cs.Xmin, cs.Xmax, cs.Ymin, cs.Ymax, cs.Y2Min, cs.Y2Max);
                }

                // After a real drag zoom, the wheel also zooms y.
                if (deltaX > 5 && deltaY > 5) m_yIncrement = 10;

                // The collection recalculates its zoom-dependent counts before the redraw uses
                // them.
                DataCollection.CalculateZoomCount();
                Refresh(false);
            }
            catch (Exception ex)
            {
                LogError("Failed to zoom on mouse left up: " + ex.Message);
            }
        }

        /// <summary>
        /// Steps back one drag zoom, which is what a double-click triggers. When the history
        /// empties, the hand tool is disabled and, if it was the active tool, the previous tool
        /// mode is restored.
        /// </summary>
        public void ZoomRestore()
        {
            try
            {
                if (m_zoomStack.Count > 0)
                {
                    ZoomRestoreEntry zr = m_zoomStack.Pop();
                    // Wheel zoom stops changing y until the next drag zoom.
                    m_yIncrement = 0;

                    ChartStyle.Xmin = zr.xMin;
                    ChartStyle.Xmax = zr.xMax;
                    ChartStyle.Ymin = zr.yMin;
                    ChartStyle.Ymax = zr.yMax;
                    ChartStyle.Y2Min = zr.y2Min;
                    ChartStyle.Y2Max = zr.y2Max;

                    m_currentZoom = new ZoomRestoreEntry(zr.xMin, zr.xMax, zr.yMin, zr.yMax, zr.y2Min, zr.y2Max);

                    DataCollection.CalculateZoomCount();
                    Refresh(false);

                    if (m_zoomStack.Count == 0)
                    {
                        IsHandToolEnabled = false;

                        if (HandToolVisible == Visibility.Visible)
                        {
                            this.ToolMode = m_previousToolMode;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogError("Failed to restore after zoom: " + e.Message);
            }
        }

        /// <summary>
        /// Discards the whole zoom history and reapplies the base axes captured at the first
        /// Refresh, then disables the hand tool as ZoomRestore does.
        /// </summary>
        public void ZoomRestoreChart()
        {
            try
            {
                m_zoomStack.Clear();
                m_yIncrement = 0;

                ChartStyle.Xmin = m_xMin;
                ChartStyle.Xmax = m_xMax;
                ChartStyle.Ymin = m_yMin;
                ChartStyle.Ymax = m_yMax;
                ChartStyle.Y2Min = m_y2Min;
                ChartStyle.Y2Max = m_y2Max;

                DataCollection.CalculateZoomCount();
                Refresh(false);
                IsHandToolEnabled = false;
                if (HandToolVisible == Visibility.Visible)
                {
                    this.ToolMode = m_previousToolMode;
                }
            }
            catch (Exception e)
            {
                LogError("Failed to restore chart after zoom: " + e.Message);
            }
        }

        /// <summary>
        /// Applies a stored window without touching the zoom history or the current-zoom record,
        /// and without error handling.
        /// </summary>
        public void ApplyZoom(ZoomRestoreEntry zr)
        {
            ChartStyle.Xmin = zr.xMin;
            ChartStyle.Xmax = zr.xMax;
            ChartStyle.Ymin = zr.yMin;
            ChartStyle.Ymax = zr.yMax;
            ChartStyle.Y2Min = zr.y2Min;
            ChartStyle.Y2Max = zr.y2Max;

            DataCollection.CalculateZoomCount();
            Refresh(false);
        }

        /// <summary>
        /// Shrinks each side of the x range by m_xIncrement pixels' worth for positive delta and
        /// grows it for negative delta. For example, 0..100 on a canvas 500 wide becomes 2..98. The
        /// local xMax holds the new minimum and xMin the new maximum. The result is applied only
        /// when it lies strictly inside the base x limits, so a fully zoomed-out chart does not
        /// grow further. Wheel zooms are not pushed onto the history.
        /// </summary>
        public void ZoomMouseWheel(double delta)
        {
            try
            {
                ChartStyle2Y cs = ChartStyle;
                double dxMax = delta > 0 ? m_xIncrement : -m_xIncrement;
                double dyMax = delta > 0 ? m_yIncrement : -m_yIncrement;
                double xMax = cs.Xmin + (cs.Xmax - cs.Xmin) * dxMax / ChartCanvas.Width;
                double xMin = cs.Xmax - (cs.Xmax - cs.Xmin) * dxMax / ChartCanvas.Width;
                double yMax = cs.Ymin + (cs.Ymax - cs.Ymin) * dyMax / ChartCanvas.Height;
                double yMin = cs.Ymax - (cs.Ymax - cs.Ymin) * dyMax / ChartCanvas.Height;
                // Y2 follows only a window that the check below accepts.
                if (DataCollection.IsY2Axis && xMax > m_xMin && xMin < m_xMax)
                {
                    cs.Y2Min = cs.Y2Min + (cs.Y2Max - cs.Y2Min) * dyMax / ChartCanvas.Height;
                    cs.Y2Max = cs.Y2Max - (cs.Y2Max - cs.Y2Min) * dyMax / ChartCanvas.Height;
                }

                if (xMax > m_xMin && xMin < m_xMax)
                {
                    // Reversed assignment: the local xMax is the new minimum and xMin the new
                    // maximum.
                    cs.Xmin = xMax;
                    cs.Xmax = xMin;
                    if (DataCollection.IsEventLogger == false)
                    {
                        // The y limits are clamped to the base y range. While m_yIncrement is 0
                        // they stay as they are.
                        cs.Ymin = (yMax < m_yMin ? m_yMin : yMax);
                        cs.Ymax = (yMin > m_yMax ? m_yMax : yMin);
                    }

                    Refresh(false);
                    m_currentZoom = new ZoomRestoreEntry(cs.Xmin, cs.Xmax, cs.Ymin, cs.Ymax, cs.Y2Min, cs.Y2Max);
                }
            }
            catch (Exception ex)
            {
                LogError("Failed to zoom on mouse wheel: " + ex.Message);
            }
        }

        /// <summary>
        /// Shifts the axis window by the drag distance converted to data units. For example, a
        /// window of 20..60 on a canvas 500 wide, dragged 50 pixels to the right, moves by 40 * 50
        /// / 500 = 4 to 16..56. A downward drag raises y the same way. A pan that would reach or
        /// pass a base limit is dropped completely.
        /// </summary>
        private void PanningMouseLeftUp()
        {
            try
            {
                ChartStyle2Y cs = ChartStyle;
                double dxMove = 0;
                double dyMove = 0;
                double xMinNew = 0;
                double xMaxNew = 1;
                double yMinNew = 0;
                double yMaxNew = 1;

                dxMove = (cs.Xmax - cs.Xmin) * (m_endPoint.X - m_startPoint.X) / ChartCanvas.Width;
                dyMove = (cs.Ymax - cs.Ymin) * (m_endPoint.Y - m_startPoint.Y) / ChartCanvas.Height;
                xMinNew = cs.Xmin - dxMove;
                xMaxNew = cs.Xmax - dxMove;
                yMinNew = cs.Ymin + dyMove;
                yMaxNew = cs.Ymax + dyMove;

                double y2MinNew;
                double y2MaxNew;

                // Event charts pan in time only and check only the x limits.
                if (DataCollection.IsEventLogger)
                {
                    // update the axis for chart
                    if (xMinNew > m_xMin && xMaxNew < m_xMax)
                    {
                        // Offsets every series' line by the drag distance before the axes change
                        // and the chart redraws.
                        PanningMouseMove();

                        cs.Xmin = xMinNew;
                        cs.Xmax = xMaxNew;

                        Refresh(false);
                        m_currentZoom = new ZoomRestoreEntry(cs.Xmin, cs.Xmax, cs.Ymin, cs.Ymax, cs.Y2Min, cs.Y2Max);
                    }
                }
                else
                {
                    // update the axis for chart
                    if (xMinNew > m_xMin && xMaxNew < m_xMax && yMinNew > m_yMin && yMaxNew < m_yMax)
                    {
                        PanningMouseMove();

                        cs.Xmin = xMinNew;
                        cs.Xmax = xMaxNew;
                        cs.Ymin = yMinNew;
                        cs.Ymax = yMaxNew;
                        if (DataCollection.IsY2Axis)
                        {
                            // Y2 moves by the same pixel distance, scaled to its own range.
                            dyMove = (cs.Y2Max - cs.Y2Min) * (m_endPoint.Y - m_startPoint.Y) / ChartCanvas.Height;

                            y2MinNew = cs.Y2Min + dyMove;
                            y2MaxNew = cs.Y2Max + dyMove;

                            cs.Y2Min = y2MinNew;
                            cs.Y2Max = y2MaxNew;
                        }
                        Refresh(false);
                        m_currentZoom = new ZoomRestoreEntry(cs.Xmin, cs.Xmax, cs.Ymin, cs.Ymax, cs.Y2Min, cs.Y2Max);
                    }
                }

                // Runs whether or not the pan was accepted.
                ChartCanvas.ReleaseMouseCapture();
            }
            catch (Exception ex)
            {
                LogError("Failed to pan on mouse left up: " + ex.Message);
            }
       }

        /// <summary>
        /// Applies one translation, equal to the drag vector, as the render transform of each
        /// series' line.
        /// </summary>
        private void PanningMouseMove()
        {
            try
            {
                TranslateTransform dragTransform = new TranslateTransform();

                dragTransform.X = m_endPoint.X - m_startPoint.X;
                dragTransform.Y = m_endPoint.Y - m_startPoint.Y;

                for (int i = 0; i < DataCollection.DataList.Count; i++)
                {
                    DataCollection.DataList[i].LineSeries.RenderTransform = dragTransform;
                }
            }
            catch (Exception e)
            {
                LogError("Failed to pan on mouse move: " + e.Message);
            }
        }

        /// <summary>
        /// Asks for a file name and writes the data set as comma-separated text: a header row, then
        /// one numbered row per sample. The suggested name is the logger name followed by the
        /// current day, month and year, with no padding. Alarm columns follow their series; names
        /// and alarm values come from the first entry, so each alarm value repeats down its column.
        /// </summary>
        public void getSaveLocation(DateTime starttime, string loggername)
        {

            SaveFileDialog file = new SaveFileDialog();

                file.Title = "Save EasyLog File";
                file.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal).ToString();
                file.RestoreDirectory = false;
                file.FileName = loggername + " " + DateTime.Now.Day.ToString() + " " + DateTime.Now.Month.ToString() + " " + DateTime.Now.Year.ToString() + ".txt";
                file.DefaultExt = ".txt";
                file.Filter = "EasyLog Files (.txt)|*.txt";

                if (file.ShowDialog() == true)
                {
                    string headerLabels;

                    // Series names, values, alarms and time offsets all come from the collection's
                    // export list.
                    List<OutputSeries> outputvalues = DataCollection.getDataSet();

                    // Encoding.Default uses the system's default code page.
                    TextWriter DataWriter = new StreamWriter(file.FileName, false, System.Text.Encoding.Default);

                    // The first entry supplies the header names and the alarm names and values
                    // used on every row.
                    OutputSeries list = outputvalues[0];

                    headerLabels = loggername.Trim() + ",Time";

                    // add label names from first datapoint (they never change)
                    if (list.series1name != null && list.series1name != "")
                    {
                        headerLabels = headerLabels + "," + list.series1name;
                        if (list.series1highalarmname != null && list.series1highalarmname != "")
                        {
                            headerLabels = headerLabels + "," + list.series1highalarmname;
                        }
                        if (list.series1lowalarmname != null && list.series1lowalarmname != "")
                        {
                            headerLabels = headerLabels + "," + list.series1lowalarmname;
                        }
                    }
                    if (list.series2name != null && list.series2name != "")
                    {
                        headerLabels = headerLabels + "," + list.series2name;
                        if (list.series2highalarmname != null && list.series2highalarmname != "")
                        {
                            headerLabels = headerLabels + "," + list.series2highalarmname;
                        }
                        if (list.series2lowalarmname != null && list.series2lowalarmname != "")
                        {
                            headerLabels = headerLabels + "," + list.series2lowalarmname;
                        }
                    }
                    if (list.series3name != null && list.series3name != "")
                    {
                        headerLabels = headerLabels + "," + list.series3name;
                        if (list.series3highalarmname != null && list.series3highalarmname != "")
                        {
                            headerLabels = headerLabels + "," + list.series3highalarmname;
                        }
                        if (list.series3lowalarmname != null && list.series3lowalarmname != "")
                        {
                            headerLabels = headerLabels + "," + list.series3lowalarmname;
                        }
                    }
                    if (list.series4name != null && list.series4name != "")
                    {
                        headerLabels = headerLabels + "," + list.series4name;
                        if (list.series4highalarmname != null && list.series4highalarmname != "")
                        {
                            headerLabels = headerLabels + "," + list.series4highalarmname;
                        }
                        if (list.series4lowalarmname != null && list.series4lowalarmname != "")
                        {
                            headerLabels = headerLabels + "," + list.series4lowalarmname;
                        }
                    }
                    if (list.series5name != null && list.series5name != "")
                    {
                        headerLabels = headerLabels + "," + list.series5name;
                        if (list.series5highalarmname != null && list.series5highalarmname != "")
                        {
                            headerLabels = headerLabels + "," + list.series5highalarmname;
                        }
                        if (list.series5lowalarmname != null && list.series5lowalarmname != "")
                        {
                            headerLabels = headerLabels + "," + list.series5lowalarmname;
                        }
                    }
                    if (list.series6name != null && list.series6name != "")
                    {
                        headerLabels = headerLabels + "," + list.series6name;
                        if (list.series6highalarmname != null && list.series6highalarmname != "")
                        {
                            headerLabels = headerLabels + "," + list.series6highalarmname;
                        }
                        if (list.series6lowalarmname != null && list.series6lowalarmname != "")
                        {
                            headerLabels = headerLabels + "," + list.series6lowalarmname;
                        }
                    }

                    DataWriter.WriteLine(headerLabels);

                    int i = 0;
                    foreach (OutputSeries p in outputvalues)
                    {
                        // write values
                        i = i + 1;
                        headerLabels = i.ToString();

                        DateTime dt = starttime.AddSeconds(p.timeoffset);
                        // Each row's time is the start time plus the sample's offset in seconds.
                        headerLabels = headerLabels + "," + String.Format("{0:dd/MM/yyyy HH:mm:ss}",dt);

                        if (p.series1name != null && p.series1name != "")
                        {
                            // Decimal commas are turned into points, so a value cannot split into
                            // two comma-separated fields.
                            headerLabels = headerLabels + "," + p.series1.ToString().Replace(",", ".");
                            if (list.series1highalarmname != null && list.series1highalarmname != "")
                            {
                                headerLabels = headerLabels + "," + list.series1highalarm.ToString().Replace(",", ".");
                            }
                            if (list.series1lowalarmname != null && list.series1lowalarmname != "")
                            {
                                headerLabels = headerLabels + "," + list.series1lowalarm.ToString().Replace(",", ".");
                            }
                        }
                        if (p.series2name != null && p.series2name != "")
                        {
                            headerLabels = headerLabels + "," + p.series2.ToString().Replace(",", ".");
                            if (list.series2highalarmname != null && list.series2highalarmname != "")
                            {
                                headerLabels = headerLabels + "," + list.series2highalarm.ToString().Replace(",", ".");
                            }
                            if (list.series2lowalarmname != null && list.series2lowalarmname != "")
                            {
                                headerLabels = headerLabels + "," + list.series2lowalarm.ToString().Replace(",", ".");
                            }
                        }
                        if (p.series3name != null && p.series3name != "")
                        {
                            headerLabels = headerLabels + "," + p.series3.ToString().Replace(",", ".");
                            if (list.series3highalarmname != null && list.series3highalarmname != "")
                            {
                                headerLabels = headerLabels + "," + list.series3highalarm.ToString().Replace(",", ".");
                            }
                            if (list.series3lowalarmname != null && list.series3lowalarmname != "")
                            {
                                headerLabels = headerLabels + "," + list.series3lowalarm.ToString().Replace(",", ".");
                            }
                        }
                        if (p.series4name != null && p.series4name != "")
                        {
                            headerLabels = headerLabels + "," + p.series4.ToString().Replace(",", ".");
                            if (list.series4highalarmname != null && list.series4highalarmname != "")
                            {
                                headerLabels = headerLabels + "," + list.series4highalarm.ToString().Replace(",", ".");
                            }
                            if (list.series4lowalarmname != null && list.series4lowalarmname != "")
                            {
                                headerLabels = headerLabels + "," + list.series4lowalarm.ToString().Replace(",", ".");
                            }
                        }
                        if (p.series5name != null && p.series5name != "")
                        {
                            headerLabels = headerLabels + "," + p.series5.ToString().Replace(",", ".");
                            if (list.series5highalarmname != null && list.series5highalarmname != "")
                            {
                                headerLabels = headerLabels + "," + list.series5highalarm.ToString().Replace(",", ".");
                            }
                            if (list.series5lowalarmname != null && list.series5lowalarmname != "")
                            {
                                headerLabels = headerLabels + "," + list.series5lowalarm.ToString().Replace(",", ".");
                            }
                        }
                        if (p.series6name != null && p.series6name != "")
                        {
                            headerLabels = headerLabels + "," + p.series6.ToString().Replace(",", ".");
                            if (list.series6highalarmname != null && list.series6highalarmname != "")
                            {
                                headerLabels = headerLabels + "," + list.series6highalarm.ToString().Replace(",", ".");
                            }
                            if (list.series6lowalarmname != null && list.series6lowalarmname != "")
                            {
                                headerLabels = headerLabels + "," + list.series6lowalarm.ToString().Replace(",", ".");
                            }
                        }

                        DataWriter.WriteLine(headerLabels);
                    }
                    DataWriter.Close();

                    MessageBox.Show("File saved at " + file.FileName);

                }

        }

        /// <summary>
        /// Makes the result labels visible and fills them for the pointer's x position.
        /// </summary>
        public void ShowResults(Point pt)
        {
            m_lg.ShowResults(ResultsPanel);
            ShowData(pt.X); 
        }

        /// <summary>
        /// Refreshes the readouts at the drag end only once the horizontal drag passes the system's
        /// minimum drag distance.
        /// </summary>
        public void ShowMouseMove()
        {
            if (m_cs == null)
                return;

            // check min distance between start & end mouse positions for multi-select
            if (Math.Abs(m_endPoint.X - m_startPoint.X) > SystemParameters.MinimumHorizontalDragDistance)
            {
                ShowData(m_endPoint.X);
            }
        }


        /// <summary>
        /// Adds the data-line visual and draws it full height at the pointer, but only in Results
        /// mode and while a chart is open.
        /// </summary>
        private void ShowDataLine(Point position)
        {
            if (m_cs == null)
                return;

            if (ToolMode == ToolMode.Results)
            {
                // draw line showing current position of values
                m_isVisualLine = true;
                DrawingSurface.AddVisual(m_visualLine);
                DrawDataLine(new Point(position.X, 0), new Point(position.X, DrawingSurface.ActualHeight));
                ShowResults(position);
            }
        }


        /// <summary>
        /// Takes the data line off the surface if it is there, and always resets the result labels
        /// for the current x range.
        /// </summary>
        private void RemoveDataLine()
        {
            if (m_cs == null)
                return;

            if (m_isVisualLine)
            {
                DrawingSurface.DeleteVisual(m_visualLine);
                m_isVisualLine = false;
            }

            // restore labels to empty
            m_lg.AddResults(ResultsPanel, DataCollection, ChartStyle.Xmin, ChartStyle.Xmax);
        }

        /// <summary>
        /// Clears result markers from the chart canvas; it does nothing until both the legend and
        /// the style exist.
        /// </summary>
        private void RemoveResults()
        {
            if (m_lg == null || m_cs == null)
                return;

            m_lg.RemoveResults(ChartCanvas);
        }

        /// <summary>
        /// Converts the canvas x to data coordinates and fills the labels. Label 0 gets the x text,
        /// and series i writes to label i + 2, so the label list must hold at least series count +
        /// 2 entries. Hidden series get hidden labels.
        /// </summary>
        private void ShowData(double xPos)
        {
            if (m_cs == null)
                return;

            try
            {
                Point position = ChartStyle.UnNormalizePoint(new Point(xPos, 0));
                m_lg.LabelResults[0].Text = m_cs.XFullMajorText(position.X);
                for (int i = 0; i < DataCollection.DataList.Count; i++)
                {
                    if (DataCollection.DataList[i].Visible == true)
                    {
                        // position is point within data series
                        double rangRef = position.X;

                        m_lg.LabelResults[i + 2].Text = GetInterpolatedYValue(DataCollection.DataList[i], rangRef);
                        m_lg.LabelResults[i + 2].Visibility = Visibility.Visible;
                    }
                    else
                    {
                        m_lg.LabelResults[i + 2].Visibility = Visibility.Hidden;
                    }
                }
            }
            catch (Exception e)
            {
                LogError("Failed to show data: " + e.Message);
            }
        }

        /// <summary>
        /// Returns the text of the y of the nearer sample in the first segment where xa &lt;= x
        /// &lt; xb; a tie goes to the right point. For example, with samples at 10 and 20, x = 14
        /// gives the left value and x = 15 the right. Outside the sampled x range, or for a NaN
        /// sample, the result is empty.
        /// </summary>
        private string GetInterpolatedYValue(DataSeries data, double x)
        {
            string result = "";
            for (int i = 1; i < data.LineSeries.Points.Count; i++)
            {
                double xa = data.LineSeries.Points[i - 1].X;
                double xb = data.LineSeries.Points[i].X;
                if (x >= xa && x < xb)
                {
                    double ya = data.LineSeries.Points[i - 1].Y;
                    double yb = data.LineSeries.Points[i].Y;

                    if (DataCollection.IsEventLogger)
                    {
                        EventDataSeries eventData = data as EventDataSeries;
                        if (eventData != null)
                        {
                            switch (eventData.EventType)
                            {
                                case LogEventType.State:
                                    // A state sample of exactly 1 reads as high; any other value
                                    // reads as low.
                                    if (ya == 1.0)
                                    {
                                        result += "high";
                                    }
                                    else
                                    {
                                        result += "low";
                                    }
                                    break;

                                case LogEventType.Rising:
                                    result = ShowRisingData(eventData, x, i);
                                    break;

                                case LogEventType.Falling:
                                    result = ShowFallingData(eventData, x, i);
                                    break;

                                case LogEventType.Count:
                                    result = ShowCountData(eventData, x, i);
                                    break;
                            }
                        }
                    }
                    else
                    {
                        double distFromPoint1 = (x - xa);
                        double distFromPoint2 = (xb - x);

                        if (distFromPoint1 < distFromPoint2)
                        {
                            // Non-event values use the file's y1 decimal count as an N format
                            // precision.
                            result = ya.ToString("N" + m_logFile.y1NoDecimals.ToString());
                        }
                        else
                        {
                            result = yb.ToString("N" + m_logFile.y1NoDecimals.ToString());
                        }                        
                    }

                    break;
                }
            }

            if (result == "NaN")
                result = "";

            return result;
        }

        /// <summary>
        /// Formats the time of the event at index followed by ": ".
        /// </summary>
        private string ShowStateData(EventDataSeries ds, double x, int index)
        {
            string result = "";
            DateTime dt = ds.GetEventTime(index);
            result = TimeDisplayFormat(dt.TimeOfDay.ToString());
            result += ": ";
            return result;
        }

        /// <summary>
        /// Reads as low unless x is within m_minDelta of the segment's right point, the event. For
        /// example, with m_minDelta 5, an event at 100 and the cursor at 97, it returns the event
        /// time with ": high".
        /// </summary>
        private string ShowRisingData(EventDataSeries ds, double x, int index)
        {
            string result = "low";
            if ( Math.Abs(x - ds.LineSeries.Points[index].X) < m_minDelta)
            {
                DateTime dt = ds.GetEventTime(index);
                result = TimeDisplayFormat(dt.TimeOfDay.ToString());
                result += ": high";
            }
            return result;
        }

        /// <summary>
        /// Mirror of ShowRisingData: it reads as high, except near the event point, where it
        /// returns the event time with ": low".
        /// </summary>
        private string ShowFallingData(EventDataSeries ds, double x, int index)
        {
            string result = "high";
            if (Math.Abs(x - ds.LineSeries.Points[index].X) < m_minDelta)
            {
                DateTime dt = ds.GetEventTime(index);
                result = TimeDisplayFormat(dt.TimeOfDay.ToString());
                result += ": low";
            }
            return result;
        }

        /// <summary>
        /// Shows the segment's right point y, truncated to an integer.
        /// </summary>
        private string ShowCountData(EventDataSeries ds, double x, int index)
        {
            int count = (int)ds.LineSeries.Points[index].Y;
            return count.ToString();
        }

        /// <summary>
        /// Cuts a time-of-day string to one decimal place, or appends ".0". For example,
        /// "08:15:30.2500000" becomes "08:15:30.2" and "08:15:30" becomes "08:15:30.0". Any failure
        /// returns an empty string.
        /// </summary>
        private string TimeDisplayFormat(string time)
        {
            string text = "";
            try
            {
                // truncate time value to show one decimal place
                int index = time.IndexOf('.');
                if (index != -1)
                {
                    time = time.Substring(0, index + 2);
                }
                else
                {
                    time += ".0";
                }

                text = time;
            }
            catch(Exception)
            {
            }
            return text;
        }

        /// <summary>
        /// Ignored while the right button is held, with no data, or with no chart. A double-click
        /// steps back one zoom level. In hand mode with a zoom active the press starts a pan;
        /// otherwise it starts a selection rectangle.
        /// </summary>
        public void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {            
            if (e.RightButton == MouseButtonState.Pressed)
            {
                return;
            }

            if (DataCollection == null || DataCollection.DataList.Count == 0)
                return;

            if (m_cs == null)
                return;

            if(e.ClickCount == 2)
            {
                ZoomRestore();
            }
            else
            {
                m_startPoint = e.GetPosition(DrawingSurface);

                if (HandToolVisible == Visibility.Visible && ZoomStack > 0)
                {
                    // A release without a move pans by nothing.
                    m_endPoint = m_startPoint;
                    ChartCanvas.Cursor = Cursors.Hand;
                    m_isPanning = true;
                    // Removes the data line for the duration of the pan.
                    OnMouseLeave(e);
                }
                else
                {
                    // we will need to create the selection surface since it is removed at the end of selection
                    if (m_isVisualLine)
                    {
                        // The flag is left set, so the release handler can put the line back once
                        // the zoom has redrawn.
                        DrawingSurface.DeleteVisual(m_visualLine);
                    }
                    m_selectionSquare = new DrawingVisual();
                    DrawingSurface.AddVisual(m_selectionSquare);
                    m_isMultiSelecting = true;
                    // Capture keeps move and release events arriving even if the pointer leaves
                    // the surface during the drag.
                    DrawingSurface.CaptureMouse();
                }
            }
        }

        /// <summary>
        /// Ends a pan when the hand tool is showing. Otherwise it ends a selection: it releases
        /// capture, records the end point, drops the rectangle and zooms. The data line returns
        /// only if it was flagged and the chart is in bitmap state.
        /// </summary>
        public void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (DataCollection == null || DataCollection.DataList.Count == 0)
                return;

            if (m_cs == null)
                return;
      
            if (HandToolVisible == Visibility.Visible)
            {
                m_isPanning = false;
                ChartCanvas.Cursor = Cursors.Cross;
                PanningMouseLeftUp();
                OnMouseEnter(e);
            }
            else if (m_isMultiSelecting)
            {
                // remove capture, so mouse events go back to physical window
                DrawingSurface.ReleaseMouseCapture();

                m_endPoint = e.GetPosition(DrawingSurface);
                m_isMultiSelecting = false;

                // discard the selection square, since we won't be needing it anymore
                DrawingSurface.DeleteVisual(m_selectionSquare);
                m_selectionSquare = null;

                // do the zooming
                ZoomMouseLeftUp();

                // draw data line
                if (m_isVisualLine)
                {
                    if (m_cs.IsBitmap)
                    {
                        DrawingSurface.AddVisual(m_visualLine);
                        DrawDataLine(new Point(m_endPoint.X, 0), new Point(m_endPoint.X, DrawingSurface.ActualHeight));
                    }
                }
            }
        }

        /// <summary>
        /// Routes moves by state: panning records the end point, selecting redraws the rectangle,
        /// and otherwise the data line follows the pointer, being added first if it is not shown.
        /// </summary>
        public void OnMouseMove(MouseEventArgs e)
        {
            if (m_cs == null)
                return;

            Point currentPoint = e.GetPosition(DrawingSurface);
            if (m_isPanning)
            {
                m_endPoint = currentPoint;
            }
            else if (m_isMultiSelecting)
            {
                // create the selection square around the selected area
                DrawSelectionSquare(m_startPoint, currentPoint);
            }
            else
            {
                if (m_isVisualLine)
                {
                    DrawDataLine(new Point(currentPoint.X, 0), new Point(currentPoint.X, DrawingSurface.ActualHeight));
                    ShowResults(currentPoint);
                }
                else
                {
                    ShowDataLine(e.GetPosition(DrawingSurface));
                }
            }
        }

        // User must have entered the chart with the mouse
        public void OnMouseEnter(MouseEventArgs e)
        {
            // ShowDataLine draws only in Results mode, so entering in another mode shows nothing.
            if (m_cs == null)
                return;

            ShowDataLine(e.GetPosition(DrawingSurface));
        }

        public void OnMouseLeave(MouseEventArgs e)
        {
            if (m_cs == null)
                return;

            RemoveDataLine();
        }

        /// <summary>
        /// Cancels an active selection without zooming; it does nothing when no selection is in
        /// progress.
        /// </summary>
        public void RemoveSelectionSquare()
        {
            if (m_isMultiSelecting)
            {
                // remove capture, so mouse events go back to physical window
                DrawingSurface.ReleaseMouseCapture();

                m_isMultiSelecting = false;

                // discard the selection square, since we won't be needing it anymore
                DrawingSurface.DeleteVisual(m_selectionSquare);
                m_selectionSquare = null;
            }
        }

        /// <summary>
        /// Skipped while printing. Reopening the visual replaces its previous content, so the
        /// single line moves rather than new lines piling up.
        /// </summary>
        private void DrawDataLine(Point point1, Point point2)
        {
            if (IsPrinting == true)
                return;

            using (DrawingContext dc = m_visualLine.RenderOpen())
            {
                dc.DrawLine(new Pen(Brushes.SteelBlue, 2), point1, point2);
            }
        }

        /// <summary>
        /// Rect built from two corners normalises any drag direction; the fill is transparent and
        /// the outline dashed.
        /// </summary>
        private void DrawSelectionSquare(Point point1, Point point2)
        {
            if (m_selectionSquare != null)
            {
                m_selectionSquarePen.DashStyle = DashStyles.Dash;
                using (DrawingContext dc = m_selectionSquare.RenderOpen())
                {
                    dc.DrawRectangle(m_selectionSquareBrush, m_selectionSquarePen, new Rect(point1, point2));
                }
            }
        }
    }
}
