using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Lansano.Library.Component.LogFile;

namespace Chart2DControl.Models
{
    /// <summary>
    /// Lays out the plot area inside the text canvas, draws the frame, grid lines, tick marks,
    /// tick labels and alarm lines, and maps data points to canvas points. X is seconds from
    /// DataCollection.StartTime.
    /// </summary>
    public class ChartStyleGridlines2Y : ChartStyle2Y
    {
        private const double LeftMargin = 60;
        private const double RightMargin = 20;
        private const double RightMarginY2 = 60;
        private const double TopMargin = 10;
        private const double BottomMargin = 40;

        public ChartStyleGridlines2Y()
        {
            IsXGrid = true;
            IsYGrid = true;
            IsXTickMarks = true;
            IsYTickMarks = true;
            IsY2TickMarks = true;
        }

        public Canvas ChartCanvas { get; set; }
        public Canvas TextCanvas { get; set; }
        public DrawingCanvas DrawingSurface { get; set; }
        public ImageBrush ChartCanvasBackground { get; set; }
        public ImageBrush TextCanvasBackground { get; set; }
        public DataCollection2Y DataCollection { get; set; }
        /// <summary>
        /// True while the plot is held in the chart canvas' background image.
        /// </summary>
        public bool IsBitmap { get; set; }
        /// <summary>
        /// Draws the secondary axis at the right.
        /// </summary>
        public bool IsY2Grid { get; set; }
        public LogEventType LogEventType { get; set; }
        /// <summary>
        /// Decimals of the main axis tick labels.
        /// </summary>
        public int noDecimals { get; set; }
        public double XMajorTick { get; set; }
        public bool IsXGrid { get; set; }
        public bool IsYGrid { get; set; }
        public bool IsXTickMarks { get; set; }
        public bool IsYTickMarks { get; set; }
        public bool IsY2TickMarks { get; set; }

        /// <summary>
        /// Sizes and places the plot area in the text canvas, writes the tick labels around it and
        /// draws the chart style in it.
        /// </summary>
        public void AddChartStyle(TextBlock title, TextBlock xLabel, TextBlock yLabel, TextBlock y2Label)
        {
            double right = IsY2Grid ? RightMarginY2 : RightMargin;
            ChartCanvas.Width = Math.Max(0, TextCanvas.Width - LeftMargin - right);
            ChartCanvas.Height = Math.Max(0, TextCanvas.Height - TopMargin - BottomMargin);
            Canvas.SetLeft(ChartCanvas, LeftMargin);
            Canvas.SetTop(ChartCanvas, TopMargin);
            y2Label.Visibility = IsY2Grid ? Visibility.Visible : Visibility.Collapsed;

            foreach (double x in XTicks())
            {
                AddText(XMajorText(x), NormalizePoint(new Point(x, Ymin)).X + LeftMargin - 40, TopMargin + ChartCanvas.Height + 4, 80, TextAlignment.Center);
            }
            foreach (double y in YTicks(Ymin, Ymax))
            {
                AddText(YTickText(y), 0, NormalizePoint(new Point(Xmin, y)).Y + TopMargin - 8, LeftMargin - 6, TextAlignment.Right);
            }
            if (IsY2Grid)
            {
                foreach (double y in YTicks(Y2Min, Y2Max))
                {
                    AddText(y.ToString("0.##"), LeftMargin + ChartCanvas.Width + 6, NormalizePoint2Y(new Point(Xmin, y)).Y + TopMargin - 8, RightMarginY2 - 6, TextAlignment.Left);
                }
            }
            DrawChartStyle(title, xLabel, yLabel, y2Label);
        }

        /// <summary>
        /// Draws the frame, grid lines, tick marks and alarm lines on the plot area, keeping the
        /// layout and labels as they are.
        /// </summary>
        public void DrawChartStyle(TextBlock title, TextBlock xLabel, TextBlock yLabel, TextBlock y2Label)
        {
            double w = ChartCanvas.Width;
            double h = ChartCanvas.Height;
            Rectangle frame = new Rectangle();
            frame.Width = w;
            frame.Height = h;
            frame.Stroke = Brushes.Black;
            frame.IsHitTestVisible = false;
            ChartCanvas.Children.Add(frame);

            foreach (double x in XTicks())
            {
                double nx = NormalizePoint(new Point(x, Ymin)).X;
                if (IsXGrid)
                {
                    AddLine(nx, 0, nx, h, true);
                }
                if (IsXTickMarks)
                {
                    AddLine(nx, h, nx, h - 5, false);
                }
            }
            foreach (double y in YTicks(Ymin, Ymax))
            {
                double ny = NormalizePoint(new Point(Xmin, y)).Y;
                if (IsYGrid)
                {
                    AddLine(0, ny, w, ny, true);
                }
                if (IsYTickMarks)
                {
                    AddLine(0, ny, 5, ny, false);
                }
            }
            if (IsY2Grid && IsY2TickMarks)
            {
                foreach (double y in YTicks(Y2Min, Y2Max))
                {
                    double ny = NormalizePoint2Y(new Point(Xmin, y)).Y;
                    AddLine(w - 5, ny, w, ny, false);
                }
            }
            if (DataCollection != null)
            {
                DataCollection.AddAlarms();
            }
        }

        private void AddLine(double x1, double y1, double x2, double y2, bool grid)
        {
            Line line = new Line();
            line.X1 = x1;
            line.Y1 = y1;
            line.X2 = x2;
            line.Y2 = y2;
            line.Stroke = grid ? Brushes.LightGray : Brushes.Black;
            line.StrokeThickness = 1;
            if (grid)
            {
                line.StrokeDashArray = new DoubleCollection(new double[] { 2.0, 2.0 });
            }
            line.IsHitTestVisible = false;
            ChartCanvas.Children.Add(line);
        }

        private void AddText(string text, double left, double top, double width, TextAlignment alignment)
        {
            TextBlock tb = new TextBlock();
            tb.Text = text;
            tb.Width = width;
            tb.TextAlignment = alignment;
            tb.FontSize = 10;
            Canvas.SetLeft(tb, left);
            Canvas.SetTop(tb, top);
            TextCanvas.Children.Add(tb);
        }

        /// <summary>
        /// The X tick spacing is XMajorTick while it gives 4 to 20 ticks over the visible range,
        /// otherwise a tenth of the range.
        /// </summary>
        private double[] XTicks()
        {
            double range = Xmax - Xmin;
            if (!(range > 0))
            {
                return new double[0];
            }
            double ticks = XMajorTick > 0 ? range / XMajorTick : 0;
            double step = ticks >= 4 && ticks <= 20 ? XMajorTick : range / 10;
            int n = (int)Math.Floor(range / step + 1e-9);
            double[] result = new double[n + 1];
            for (int i = 0; i <= n; i++)
            {
                result[i] = Xmin + i * step;
            }
            return result;
        }

        private static double[] YTicks(double min, double max)
        {
            double range = max - min;
            if (!(range > 0))
            {
                return new double[0];
            }
            double step = NiceStep(range / 5);
            double first = Math.Ceiling(min / step - 1e-9) * step;
            int n = (int)Math.Floor((max - first) / step + 1e-9);
            double[] result = new double[Math.Max(0, n + 1)];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = Math.Round(first + i * step, 10);
            }
            return result;
        }

        /// <summary>
        /// 1, 2 or 5 times a power of ten, nearest above raw, e.g. 3.7 gives 5 and 0.13 gives 0.2.
        /// </summary>
        private static double NiceStep(double raw)
        {
            if (!(raw > 0))
            {
                return 1;
            }
            double magnitude = Math.Pow(10, Math.Floor(Math.Log10(raw)));
            double norm = raw / magnitude;
            return (norm <= 1 ? 1 : norm <= 2 ? 2 : norm <= 5 ? 5 : 10) * magnitude;
        }

        protected virtual string YTickText(double y)
        {
            return y.ToString("F" + Math.Max(0, noDecimals));
        }

        /// <summary>
        /// The axis minimum: min less a twentieth of the range, rounded down to a tick step.
        /// </summary>
        public double CalculateMinAxis(double min, double max)
        {
            double range = max - min > 0 ? max - min : Math.Max(Math.Abs(max), 1);
            double step = NiceStep(range / 5);
            return Math.Floor((min - range / 20) / step) * step;
        }

        /// <summary>
        /// The axis maximum: max plus a twentieth of the range, rounded up to a tick step.
        /// </summary>
        public double CalculateMaxAxis(double min, double max)
        {
            double range = max - min > 0 ? max - min : Math.Max(Math.Abs(max), 1);
            double step = NiceStep(range / 5);
            return Math.Ceiling((max + range / 20) / step) * step;
        }

        private double Width
        {
            get { return double.IsNaN(ChartCanvas.Width) ? 0 : ChartCanvas.Width; }
        }

        private double Height
        {
            get { return double.IsNaN(ChartCanvas.Height) ? 0 : ChartCanvas.Height; }
        }

        /// <summary>
        /// Xmin..Xmax maps to 0..width and Ymin..Ymax to height..0.
        /// </summary>
        public Point NormalizePoint(Point pt)
        {
            return new Point((pt.X - Xmin) * Width / (Xmax - Xmin), Height - (pt.Y - Ymin) * Height / (Ymax - Ymin));
        }

        /// <summary>
        /// As NormalizePoint; inView is set to whether X lies within Xmin..Xmax.
        /// </summary>
        public Point NormalizePoint(Point pt, ref bool inView)
        {
            inView = pt.X >= Xmin && pt.X <= Xmax;
            return NormalizePoint(pt);
        }

        /// <summary>
        /// As NormalizePoint, against the secondary axis.
        /// </summary>
        public Point NormalizePoint2Y(Point pt)
        {
            return new Point((pt.X - Xmin) * Width / (Xmax - Xmin), Height - (pt.Y - Y2Min) * Height / (Y2Max - Y2Min));
        }

        /// <summary>
        /// As NormalizePoint, with X held inside the plot area.
        /// </summary>
        public Point NormalizeVisualPoint(Point pt)
        {
            Point p = NormalizePoint(pt);
            return new Point(Math.Max(0, Math.Min(Width, p.X)), p.Y);
        }

        public Point NormalizeVisualPoint(Point pt, ref bool inView)
        {
            inView = pt.X >= Xmin && pt.X <= Xmax;
            return NormalizeVisualPoint(pt);
        }

        /// <summary>
        /// Canvas point back to data point, against the main axis.
        /// </summary>
        public Point UnNormalizePoint(Point pt)
        {
            return new Point(Xmin + pt.X * (Xmax - Xmin) / Width, Ymin + (Height - pt.Y) * (Ymax - Ymin) / Height);
        }

        private DateTime TimeAt(double x)
        {
            return (DataCollection != null ? DataCollection.StartTime : DateTime.MinValue).AddSeconds(x);
        }

        /// <summary>
        /// Date and time of x, for the value read-out.
        /// </summary>
        public string XFullMajorText(double x)
        {
            return TimeAt(x).ToString("dd/MM/yyyy HH:mm:ss");
        }

        /// <summary>
        /// Tick label of x: the time, with the date under it.
        /// </summary>
        private string XMajorText(double x)
        {
            DateTime t = TimeAt(x);
            return t.ToString("HH:mm:ss") + "\n" + t.ToString("dd/MM/yy");
        }
    }
}
