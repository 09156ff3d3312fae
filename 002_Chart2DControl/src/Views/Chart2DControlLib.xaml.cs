/*
 * A WPF user control that wraps a Chart2DViewModel. The constructor hands the view model this
 * control's named parts, and forwards the drawing surface's mouse events and the grid's resizes to
 * it. Open passes a log file to the view model. If a chart style then exists, it gives the style
 * the canvases and reapplies the grid, tick-mark and check box options, which are kept in fields
 * here so they last across opens. Most other members pass straight through to the view model or to
 * the title and label text blocks.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Chart2DControl.Models;
using Chart2DControl.ViewModels;
using Lansano.Library.Component.ErrorLog;
using Lansano.Library.Component.LogFile;

namespace Chart2DControl.Views
{
    /// <summary>
    /// The chart control: a Chart2DViewModel drawing into this control's canvases and panels.
    /// Everything is built in the constructor, because the print path lays the control out off
    /// screen without loading it.
    /// </summary>
    public partial class Chart2DControlLib : UserControl
    {
        /// <summary>
        /// Created once in the constructor and never replaced, so the event lambdas below always
        /// reach the same view model.
        /// </summary>
        private Chart2DViewModel m_vm;
        /// <summary>
        /// The options below all start on and are pushed to each new chart style by ApplyOptions.
        /// Setting one before Open only stores it.
        /// </summary>
        private bool m_isXGrid = true;
        private bool m_isYGrid = true;
        private bool m_isXMajorTickMarks = true;
        private bool m_isYMajorTickMarks = true;
        private bool m_isY2MajorTickMarks = true;
        private bool m_isShowCheckBoxes = true;

        public Chart2DControlLib(IErrorLog errorLog)
        {
            InitializeComponent();
            // The error log is passed on to the view model; this control keeps no reference of its
            // own.
            m_vm = new Chart2DViewModel(errorLog);
            DataContext = m_vm;
            // These panels are handed over at construction. The canvases follow in Open, once a
            // chart style exists.
            m_vm.ChartBorder = chartBorder;
            m_vm.ChartGrid = chartGrid;
            m_vm.LegendPanel = legendPanel;
            m_vm.ResultsPanel = resultsPanel;
            m_vm.Title = tbTitle;
            m_vm.XLabel = tbXLabel;
            m_vm.YLabel = tbYLabel;
            m_vm.Y2Label = tbY2Label;

            drawingSurface.MouseLeftButtonDown += (s, e) => m_vm.OnMouseLeftButtonDown(e);
            drawingSurface.MouseLeftButtonUp += (s, e) => m_vm.OnMouseLeftButtonUp(e);
            drawingSurface.MouseMove += (s, e) => m_vm.OnMouseMove(e);
            drawingSurface.MouseEnter += (s, e) => m_vm.OnMouseEnter(e);
            drawingSurface.MouseLeave += (s, e) => m_vm.OnMouseLeave(e);
            // A right click removes the selection square instead of starting a tool action.
            drawingSurface.MouseRightButtonDown += (s, e) => m_vm.RemoveSelectionSquare();
            // The wheel Delta is passed through raw: positive when rolled away from the user,
            // normally 120 per notch.
            drawingSurface.MouseWheel += (s, e) => m_vm.ZoomMouseWheel(e.Delta);
            // Every resize refreshes with false. Refresh below does nothing while no chart is
            // open.
            chartGrid.SizeChanged += (s, e) => Refresh(false);
        }

        /// <summary>
        /// The chart's view model: printing, zoom, tools, symbols, events and saving.
        /// </summary>
        public Chart2DViewModel ViewModel
        {
            get { return m_vm; }
        }

        /// <summary>
        /// Open makes a new chart style, so the canvases and the options are handed to it again.
        /// </summary>
        public void Open(ILogFile logFile)
        {
            // If the view model has no chart style after opening, the canvases are not assigned,
            // and the stored options wait for a later Open.
            m_vm.Open(logFile);
            if (m_vm.ChartStyle != null)
            {
                m_vm.ChartCanvas = chartCanvas;
                m_vm.TextCanvas = textCanvas;
                m_vm.DrawingSurface = drawingSurface;
                m_vm.ChartCanvasBackground = chartCanvasBackground;
                m_vm.TextCanvasBackground = textCanvasBackground;
                // Options are reapplied on every Open, so the stored settings reach the new chart
                // style and legend.
                ApplyOptions();
            }
        }

        private void ApplyOptions()
        {
            // The chart style and the legend are checked separately, because either can be null
            // when an option is set before a chart is open.
            ChartStyleGridlines2Y cs = m_vm.ChartStyle;
            if (cs != null)
            {
                cs.IsXGrid = m_isXGrid;
                cs.IsYGrid = m_isYGrid;
                cs.IsXTickMarks = m_isXMajorTickMarks;
                cs.IsYTickMarks = m_isYMajorTickMarks;
                cs.IsY2TickMarks = m_isY2MajorTickMarks;
            }
            if (m_vm.Legend != null)
            {
                m_vm.Legend.IsShowCheckBoxes = m_isShowCheckBoxes;
            }
        }

        public void Close()
        {
            m_vm.Close();
        }

        /// <summary>
        /// bitmapState is passed on unchanged; the SizeChanged handler in the constructor always
        /// passes false.
        /// </summary>
        public void Refresh(bool bitmapState)
        {
            if (m_vm.IsOpen)
            {
                m_vm.Refresh(bitmapState);
            }
        }

        public void ApplyZoom(ZoomRestoreEntry zoom)
        {
            m_vm.ApplyZoom(zoom);
        }

        public void AddDataSeries(DataSeries2Y ds)
        {
            m_vm.AddDataSeries(ds);
        }

        public void SetY1Axis(double min, double max)
        {
            m_vm.SetY1Axis(min, max);
        }

        public void SetY2Axis(double min, double max)
        {
            m_vm.SetY2Axis(min, max);
        }

        public DataCollection2Y DataCollection
        {
            get { return m_vm.DataCollection; }
        }

        public Legend Legend
        {
            get { return m_vm.Legend; }
        }

        public string Title
        {
            get { return tbTitle.Text; }
            set { tbTitle.Text = value; }
        }

        public string XLabel
        {
            get { return tbXLabel.Text; }
            set { tbXLabel.Text = value; }
        }

        public string YLabel
        {
            get { return tbYLabel.Text; }
            set { tbYLabel.Text = value; }
        }

        public string Y2Label
        {
            get { return tbY2Label.Text; }
            set { tbY2Label.Text = value; }
        }

        /// <summary>
        /// Write-only: true maps to Visible and false to Collapsed, so a hidden legend takes no
        /// layout space.
        /// </summary>
        public bool IsLegend
        {
            set { m_vm.ShowLegend = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// Stored for later opens and pushed to the current legend. Legend reads it only when
        /// building entries, so existing check boxes change at the next AddLegend.
        /// </summary>
        public bool IsShowCheckBoxes
        {
            set
            {
                m_isShowCheckBoxes = value;
                ApplyOptions();
            }
        }

        /// <summary>
        /// Stored, and pushed to the chart style if one exists. The redraw is left to the next
        /// Refresh.
        /// </summary>
        public bool IsXMajorTickMarks
        {
            set
            {
                m_isXMajorTickMarks = value;
                ApplyOptions();
            }
        }

        public bool IsYMajorTickMarks
        {
            set
            {
                m_isYMajorTickMarks = value;
                ApplyOptions();
            }
        }

        public bool IsY2MajorTickMarks
        {
            set
            {
                m_isY2MajorTickMarks = value;
                ApplyOptions();
            }
        }

        /// <summary>
        /// Unlike the tick-mark options, the grid options can be read back; the getter returns the
        /// stored value, not the chart style's.
        /// </summary>
        public bool IsXGrid
        {
            get { return m_isXGrid; }
            set
            {
                m_isXGrid = value;
                ApplyOptions();
            }
        }

        public bool IsYGrid
        {
            get { return m_isYGrid; }
            set
            {
                m_isYGrid = value;
                ApplyOptions();
            }
        }

        /// <summary>
        /// Auto is the only format: tick labels show the time with the date under it.
        /// </summary>
        public XAxisFormatEnum XAxisFormat { get; set; }

        /// <summary>
        /// Read live from the chart style and false while none exists; there is no stored field for
        /// this option.
        /// </summary>
        public bool IsY2Grid
        {
            get { return m_vm.ChartStyle != null && m_vm.ChartStyle.IsY2Grid; }
        }

        public int RecordCount { get; set; }
    }
}
