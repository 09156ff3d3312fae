namespace Chart2DControl.Models
{
    #region Using Directives

    using Chart2DControl.ViewModels;
    using Lansano.Library.Component.LogFile;
    using System;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Shapes;

    #endregion

    /// <summary>
    /// Data collection for an event logger chart
    /// </summary>
    public class EventDataCollection : DataCollection2Y
    {
        #region Fields

        /// <summary>
        /// True once the visual PathFigure has its start point. It is reset for every redraw.
        /// </summary>
        private bool m_startPoint;

        /// <summary>
        /// Chart's available length.
        /// </summary>
        private int m_end;

        /// <summary>
        /// Number of events contained in a trace.
        /// </summary>
        private int m_eventCount;

        /// <summary>
        /// Number of events (rising) contained in a trace (used in drwaing context)
        /// </summary>
        private int m_visualCount;

        /// <summary>
        /// Percentage of zero or one for a state or count trace.
        /// </summary>
        private double m_percentage;

        /// <summary>
        /// Temporary X position in a drawing context. Used in state & count rendering to
        /// avoid unecessary lines where two lines are drawn to close
        /// </summary>
        private double m_tempX;

        /// <summary>
        /// Chart's minimum X. It is the same as Xmin if the axis is normalised
        /// not otherwise.
        /// </summary>
        private double m_xMin;

        /// <summary>
        /// Chart's maximum X. It is the same as Xmax if the axis is normalised
        /// not otherwise.
        /// </summary>
        private double m_xMax;

        /// <summary>
        /// Chart's Normalised minimum X at the origin,
        /// </summary>
        private double m_xNormMin;

        /// <summary>
        /// Chart's Normalised Maximum X. It represents the X value of the last event.
        /// </summary>
        private double m_xNormMax;

        /// <summary>Drawing delta to avoid drawing two lines to close in trace</summary>
        private double m_delta = 0.5;

        /// <summary>
        /// Last point drawn in a count trace
        /// </summary>
        private Point m_tempPoint;

        #endregion Fields

        #region Public Properties

        /// <summary>
        /// Return the number of rasing edges found in a datalist.
        /// </summary>
        public int EventCount
        {
            // Holds the result of the most recent AddLines or AddVisualLines. State traces report
            // half their counted edges.
            get
            {
                return m_eventCount;
            }
        }

        #endregion Public Properties

        #region Constructor

        /// <summary>Constructor</summary>
        public EventDataCollection(Chart2DViewModel parent, ChartStyleGridlines2Y cs)
            : base(parent, cs)
        {
            m_isEventLogger = true;
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>Initialise the data collection</summary>
        public override void Initialise(double frequency, int recordCount)
        {
            m_recordCount = recordCount;
            // For count traces StartTime moves back one whole sample period, and (int) truncates,
            // so a frequency of 2.5 moves it by 2 s. Each call moves it again, so this must run
            // once per data set.
            if (LogEventType == LogEventType.Count)
            {
                // Need to remove the sample rate as it is the zero position
                StartTime -= new TimeSpan(0, 0, (int)frequency);
            }
            // Set the Xmax to a bit higher than EndTime
            TimeSpan ts = this.EndTime - this.StartTime;
            // The axis end is padded by a fiftieth of the span, so a 100 s span gives spacer 2 and
            // Xmax 102. A zero span gives zero at every step.
            double spacer = ts.TotalSeconds / 50;
            if (spacer == 0) spacer = ts.TotalSeconds / 25;
            if (spacer == 0) spacer = ts.TotalSeconds / 10;
            if (spacer == 0) spacer = ts.TotalSeconds / 5;
            if (LogEventType == LogEventType.Count) 
            {
                // Count traces get no padding, so Xmax equals the shifted span exactly.
                spacer = 0;
            }
            m_cs2Y.Xmax = ts.TotalSeconds + spacer;
        }

        /// <summary>Add a series of lines to the first data list</summary>
        public override void AddLines()
        {
            // Only the first series is drawn, and it must be an EventDataSeries or the cast
            // throws.
            EventDataSeries lineSeries = (EventDataSeries)DataList[0];
            if (!lineSeries.Visible) return;

            // The placeholder name is replaced with a fixed one.
            if (lineSeries.SeriesName == "Default Name")
            {
                lineSeries.SeriesName = "DataSeries0";
            }

            lineSeries.AddLinePattern();
            Polyline lines = new System.Windows.Shapes.Polyline();
            lines.Stroke = lineSeries.LineSeries.Stroke;
            lines.StrokeThickness = lineSeries.LineSeries.StrokeThickness;

            int start = 0;

            // Reset high level counter
            m_eventCount = 0;

            // The percentage is only reset and accumulated when the axis starts at zero. Otherwise
            // the old value is passed with the flag false.
            if (m_cs2Y.Xmin == 0)
                m_percentage = 0;

            m_end = lineSeries.LineSeries.Points.Count - 1;
            // m_end is the last index, and each step pairs an event with the next one, so index +
            // 1 stays in range.
            for (int i = start; i < m_end; ++i)
            {
                switch (lineSeries.EventType)
                {
                    case LogEventType.State://1
                        DrawStateLines(lineSeries, lines, i);
                        break;
                    case LogEventType.Rising://2
                        DrawRisingLines(lineSeries, lines, i);
                        break;
                    case LogEventType.Falling://3
                        DrawFallingLines(lineSeries, lines, i);
                        break;
                    case LogEventType.Count://4
                        DrawCountLines(lineSeries, lines, i);
                        break;
                }
            }

            m_parent.SetPercentage(m_cs2Y.Xmax - m_cs2Y.Xmin, m_percentage, m_cs2Y.Xmin == 0);
            // Read before the Add below, so it is the index the polyline takes.
            m_parent.DataStart = m_cs2Y.ChartCanvas.Children.Count;

            m_cs2Y.ChartCanvas.Children.Add(lines);
        }

        /// <summary>
        /// Draw the state lines for the given EventDataSeries.
        /// </summary>
        /// <param name="ds">EventDataSeries to be drawn</param>
        /// <param name="lines">Polyline object to be added to the Series.</param>
        /// <param name="index">Index to a log of information to be drawn.</param>
        private void DrawStateLines(EventDataSeries ds, Polyline lines, int index)
        {
            TimeSpan ts;
            DateTime d;
            bool pastHalf = false;
            bool pastHalfAfter = false;

            double date1 = 0;
            double date2 = 0;

            Point pt1, pt2, pt3;

            // Deal with min & max
            double min = m_cs2Y.Xmin;
            double max = m_cs2Y.Xmax;

            // Each interval is drawn at the level of its own event and steps to the other level at
            // the next event time. Only intervals at 1, plus the trailing run to Xmax after a
            // final rise, add on time to the percentage.
            if (ds.LineSeries.Points[index].Y == 1)
            {
                // Add the initial point at zero or one
                d = ds.GetEventTime(index);
                ts = d - StartTime;
                date1 = ts.TotalSeconds;
                pt1 = new Point(date1, 1);
                pt1 = m_cs2Y.NormalizePoint(pt1);

                d = ds.GetEventTime(index + 1);
                ts = d - StartTime;
                date2 = ts.TotalSeconds;
                pt2 = new Point(date2, 1);
                pt2 = m_cs2Y.NormalizePoint(pt2, ref pastHalf);

                // Add a falling regardless
                pt3 = new Point(ts.TotalSeconds, 0);
                pt3 = m_cs2Y.NormalizePoint(pt3, ref pastHalfAfter);

                AddPoint(lines, pt1);
                AddPoint(lines, pt2);
                AddPoint(lines, pt3);

                if (m_cs2Y.Xmin == 0)
                {
                    // Keep track of percentage
                    m_percentage += date2 - date1;
                }

                // Keep track of event count
                if (pastHalf && pastHalfAfter) m_eventCount++;

                // The last interval also runs flat from the final edge out to Xmax at the new
                // level.
                if (index == m_end - 1)
                {
                    // Need to draw to end of time where needed
                    pt1 = new Point(ts.TotalSeconds, 0);
                    pt1 = m_cs2Y.NormalizePoint(pt1);
                    pt2 = new Point(m_cs2Y.Xmax, 0);
                    pt2 = m_cs2Y.NormalizePoint(pt2);
                    AddPoint(lines, pt1);
                    AddPoint(lines, pt2);
                }
            }
            else
            {
                d = ds.GetEventTime(index);
                ts = d - StartTime;
                pt1 = new Point(ts.TotalSeconds, 0);
                pt1 = m_cs2Y.NormalizePoint(pt1);

                d = ds.GetEventTime(index + 1);
                ts = d - StartTime;
                pt2 = new Point(ts.TotalSeconds, 0);
                pt2 = m_cs2Y.NormalizePoint(pt2, ref pastHalfAfter);

                // Add a falling regardless
                pt3 = new Point(ts.TotalSeconds, 1);
                pt3 = m_cs2Y.NormalizePoint(pt3, ref pastHalf);

                AddPoint(lines, pt1);
                AddPoint(lines, pt2);
                AddPoint(lines, pt3);

                // Keep track of event count
                if (pastHalf && pastHalfAfter) m_eventCount++;

                if (index == m_end - 1)
                {
                    date1 = ts.TotalSeconds;

                    pt1 = new Point(date1, 1);
                    pt1 = m_cs2Y.NormalizePoint(pt1);

                    date2 = m_cs2Y.Xmax;
                    pt2 = new Point(date2, 1);
                    pt2 = m_cs2Y.NormalizePoint(pt2);

                    AddPoint(lines, pt1);
                    AddPoint(lines, pt2);
                    if (m_cs2Y.Xmin == 0)
                    {
                        // Keep track of percentage
                        m_percentage += date2 - date1;
                    }
                }
            }

            // Each interval counted its closing edge only when both NormalizePoint flags were set.
            // The total is halved once, on the final interval, by integer division, so 7 edges
            // give 3. With fewer than two points this never runs.
            if (index == m_end - 1)
            {
                // Adjust for double count and odd counts.
                m_eventCount /= 2;
            }
        }

        /// <summary>Add a point to the lines - avoid double points. This is still drawing not just a visual. </summary>
        private void AddPoint(Polyline lines, Point pt)
        {
            // Only the previous point is compared. This drops the zero-length step where one
            // interval's closing point equals the next interval's opening point, but keeps equal
            // points that are not adjacent.
            int count = lines.Points.Count;
            if (count > 0)
            {
                if (lines.Points[count - 1] != pt) //don't add the same point twice...
                {
                    lines.Points.Add(pt);
                }
            }
            else
            {
                lines.Points.Add(pt);
            }
        }

        /// <summary>
        /// Draw specific rising lines
        /// </summary>
        /// <param name="ds">Event Data Series to be drawn.</param>
        /// <param name="lines">Polyline object to be added to the Series.</param>
        /// <param name="index">Index to a log of information to be drawn.</param>
        private void DrawRisingLines(EventDataSeries ds, Polyline lines, int index)
        {
            TimeSpan ts;
            DateTime d;
            bool pastHalf = false;

            d = ds.GetEventTime(index);
            ts = d - StartTime;
            Point pt = new Point(ts.TotalSeconds, 0);
            // The same flag passes through all three calls, so the value left after the last call
            // decides whether the edge is counted.
            lines.Points.Add(m_cs2Y.NormalizePoint(pt, ref pastHalf));

            // Create a rising edge across the event dot
            d = ds.GetEventTime(index + 1);
            ts = d - StartTime;
            pt = new Point(ts.TotalSeconds, 0);
            lines.Points.Add(m_cs2Y.NormalizePoint(pt, ref pastHalf));

            pt = new Point(ts.TotalSeconds, 1);
            lines.Points.Add(m_cs2Y.NormalizePoint(pt, ref pastHalf));

            if (index == m_end - 1)
            {
                pt = new Point(ts.TotalSeconds, 0);
                lines.Points.Add(m_cs2Y.NormalizePoint(pt));
                pt = new Point(m_cs2Y.Xmax, 0);
                lines.Points.Add(m_cs2Y.NormalizePoint(pt));
            }

            if (pastHalf)
            {
                m_eventCount++;
            }
        }

        /// <summary>Draw specific falling lines</summary>
        /// <param name="ds">Event Data Series to be drawn.</param>
        /// <param name="lines">Polyline object to be added to the Series.</param>
        /// <param name="index">Index to a log of information to be drawn.</param>
        private void DrawFallingLines(EventDataSeries ds, Polyline lines, int index)
        {
            TimeSpan ts;
            DateTime d;
            bool pastHalf = false;

            d = ds.GetEventTime(index);
            ts = d - StartTime;
            Point pt = new Point(ts.TotalSeconds, 1);
            lines.Points.Add(m_cs2Y.NormalizePoint(pt, ref pastHalf));

            // Create a falling edge across the event dot
            d = ds.GetEventTime(index + 1);
            ts = d - StartTime;
            pt = new Point(ts.TotalSeconds, 1);
            lines.Points.Add(m_cs2Y.NormalizePoint(pt, ref pastHalf));

            pt = new Point(ts.TotalSeconds, 0);
            lines.Points.Add(m_cs2Y.NormalizePoint(pt, ref pastHalf));

            if (index == m_end - 1)
            {
                pt = new Point(ts.TotalSeconds, 1);
                lines.Points.Add(m_cs2Y.NormalizePoint(pt));
                pt = new Point(m_cs2Y.Xmax, 1);
                lines.Points.Add(m_cs2Y.NormalizePoint(pt));
            }

            if (pastHalf)
            {
                m_eventCount++;
            }
        }

        private void DrawCountLines(EventDataSeries ds, Polyline lines, int index)
        {
            TimeSpan ts;
            DateTime d;
            bool pastHalf = false;
            bool pastHalfAfter = false;

            d = ds.GetEventTime(index);
            ts = d - StartTime;
            // w is the count held by this event. Its bar runs at height w from this event to the
            // next, then drops to zero.
            double w = ds.LineSeries.Points[index].Y;
            Point pt = new Point(ts.TotalSeconds, w);
            lines.Points.Add(m_cs2Y.NormalizePoint(pt, ref pastHalf));

            // Create a falling edge across the event dot
            d = ds.GetEventTime(index + 1);
            ts = d - StartTime;
            pt = new Point(ts.TotalSeconds, w);
            lines.Points.Add(m_cs2Y.NormalizePoint(pt, ref pastHalfAfter));

            pt = new Point(ts.TotalSeconds, 0);
            lines.Points.Add(m_cs2Y.NormalizePoint(pt));

            // Count the event for every unit it had.
            if (pastHalf && pastHalfAfter)
            {
                // The cast truncates, so a count of 2.9 adds 2.
                m_eventCount += (int)w;
            }
        }

        /// <summary>Add visual lines to the first data list</summary>
        public override void AddVisualLines()
        {
            // An unset WPF Width is NaN, so nothing is drawn until the canvas has a size.
            if (double.IsNaN(m_cs2Y.ChartCanvas.Width)) return;

            // Reset global parameters
            m_tempX = -1;
            // Thinning state carries over from interval to interval and must be reset on every
            // redraw, or the first edge would be compared with the last one of the previous pass.
            // m_tempPoint starts at X -1, so a first bar at X -0.5 or more is always kept.
            m_tempPoint = new Point(-1, 0);
            m_startPoint = false;

            EventDataSeries lineSeries = (EventDataSeries)DataList[0];
            // Removing first keeps the visual from being added twice across redraws.
            m_cs2Y.DrawingSurface.DeleteVisual(lineSeries.VisualLine);
            m_cs2Y.DrawingSurface.AddVisual(lineSeries.VisualLine);
            m_cs2Y.DrawingSurface.Width = m_cs2Y.ChartCanvas.Width;
            m_cs2Y.DrawingSurface.Height = m_cs2Y.ChartCanvas.Height;

            using (DrawingContext dc = lineSeries.VisualLine.RenderOpen())
            {
                // Closing the context with nothing drawn leaves the visual blank, which clears the
                // trace drawn before.
                if (!lineSeries.Visible)
                {
                    // Render Canvas
                    dc.Close();
                    return;
                }

                if (lineSeries.SeriesName == "Default Name")
                {
                    lineSeries.SeriesName = "DataSeries0";
                }

                lineSeries.AddLinePattern();
                PathFigure pf = new PathFigure();
                pf.IsClosed = false;

                int start = 0;

                // Reset high level counter
                m_eventCount = 0;

                if (m_cs2Y.Xmin == 0)
                    m_percentage = 0;

                // Store min & max from canvas
                m_xMin = m_cs2Y.Xmin;
                // Visibility tests in the Draw methods compare raw seconds against these copies.
                m_xMax = m_cs2Y.Xmax;

                // Calculated normalisation
                m_xNormMin = m_cs2Y.NormalizeVisualPoint(new Point(m_xMin, 0)).X;
                m_xNormMax = m_cs2Y.NormalizeVisualPoint(new Point(m_xMax, 0)).X;

                // Keep a count of events only inside normalised axis area
                m_visualCount = 0;

                m_end = lineSeries.LineSeries.Points.Count - 1;
                // Count bars pair each event with the one before it, so every point, including the
                // last, gets a bar.
                if (lineSeries.EventType == LogEventType.Count)
                    m_end++;
                for (int i = start; i < m_end; ++i)
                {

                    switch (lineSeries.EventType)
                    {
                        case LogEventType.State://1
                            DrawVisualStateLines(lineSeries, pf, i);
                            break;
                        case LogEventType.Rising://2
                            DrawVisualRisingLines(lineSeries, pf, i);
                            break;
                        case LogEventType.Falling://3
                            DrawVisualFallingLines(lineSeries, pf, i);
                            break;
                        case LogEventType.Count://4
                            DrawVisualCountLines(lineSeries, pf, i);
                            break;
                    }
                }
                Console.WriteLine("Rising count = " + m_visualCount);
                m_parent.SetPercentage(m_cs2Y.Xmax - m_cs2Y.Xmin, m_percentage, m_cs2Y.Xmin == 0);
                // Nothing is added to Children in this path, so DataStart is just the current
                // child count.
                m_parent.DataStart = m_cs2Y.ChartCanvas.Children.Count;

                PathGeometry pathGeometry = new PathGeometry();
                pathGeometry.Figures.Add(pf);
                // A frozen geometry can no longer change and is cheaper to render.
                if (pathGeometry.CanFreeze)
                {
                    pathGeometry.Freeze();
                }
                Pen pen = new Pen(lineSeries.LineSeries.Stroke, lineSeries.LineSeries.StrokeThickness);
                pen.MiterLimit = 0;
                                                        
                dc.DrawGeometry(Brushes.Transparent, pen, pathGeometry);
            }
            return;
        }

        private void DrawVisualStateLines(EventDataSeries ds, PathFigure pf, int index)
        {
            Point pt;
            TimeSpan ts;
            DateTime d;
            double dateX = 0;
            double dateY = 0;

            Point pt1, pt2, pt2n, pt3;

            // Store min / max
            double min = m_cs2Y.Xmin;
            double max = m_cs2Y.Xmax;

            if (ds.LineSeries.Points[index].Y == 1)
            {
                // Add the initial point at zero or one
                d = ds.GetEventTime(index);
                ts = d - StartTime;
                dateX = ts.TotalSeconds;
                pt1 = new Point(dateX, 1);

                d = ds.GetEventTime(index + 1);
                ts = d - StartTime;
                dateY = ts.TotalSeconds;
                pt2 = new Point(dateY, 1);
                pt2n = m_cs2Y.NormalizePoint(pt2);

                // Add a falling regardless
                pt3 = new Point(ts.TotalSeconds, 0);

                // The on time is added before the visibility and thinning returns, so it also
                // covers intervals outside the view and intervals that are not drawn.
                if (m_cs2Y.Xmin == 0)
                {
                    // Keep track of percentage
                    m_percentage += dateY - dateX;
                }

                // The final interval is drawn unless it lies wholly outside Xmin to Xmax, and then
                // runs flat to Xmax. It counts its edge only when strictly inside the view and
                // halves the total as in DrawStateLines.
                if (index == m_end - 1)
                {
                    // Last state edge to be painted - need to close off
                    pt = m_cs2Y.NormalizePoint(pt1);
                    Point pt_end = m_cs2Y.NormalizePoint(pt3);

                    // Check this point is visible
                    if (!((pt1.X > m_xMax) || (pt2.X < m_xMin)))
                    {
                        // Inside location should just add the line
                        pf.Segments.Add(new LineSegment(pt, true));
                        pf.Segments.Add(new LineSegment(pt2n, true));
                        pf.Segments.Add(new LineSegment(pt_end, true));

                        Point test = m_cs2Y.NormalizeVisualPoint(new Point(m_cs2Y.Xmax, 0));

                        pf.Segments.Add(new LineSegment(test, true));
                    }
                    if (pt2.X > m_xMin && pt2.X < m_xMax)
                        m_eventCount++;

                    m_eventCount /= 2;

                    return;
                }
                else
                {
                    if (pt1.X > m_xMax) return;
                    if (pt2.X < m_xMin) return;

                    // Counting happens before the thinning return below, so edges that are not
                    // drawn still count. Edges at or past Xmax do not count.
                    if (pt2.X < m_xMax)
                        m_eventCount++;

                    // An edge closer than m_delta in normalised X to the last drawn one is not
                    // drawn. With m_delta 0.5, edges at 10.2 and 10.6 collapse to the first.
                    if (m_startPoint && pt2n.X < m_tempX + m_delta) return;

                    m_tempX = pt2n.X;

                    pt = m_cs2Y.NormalizePoint(pt1);
                    Point pt_end = m_cs2Y.NormalizePoint(pt3);

                    if (!m_startPoint)
                    {
                        // A PathFigure needs a start point, so the first visible interval sets it
                        // instead of adding a segment.
                        pf.StartPoint = pt;

                        pf.Segments.Add(new LineSegment(pt2n, true));
                        pf.Segments.Add(new LineSegment(pt_end, true));

                        m_startPoint = true;
                    }
                    else
                    {
                        pf.Segments.Add(new LineSegment(pt, true));
                        pf.Segments.Add(new LineSegment(pt2n, true));
                        pf.Segments.Add(new LineSegment(pt_end, true));
                    }
                }
            }
            else
            {
                d = ds.GetEventTime(index);
                ts = d - StartTime;
                pt1 = new Point(ts.TotalSeconds, 0);

                d = ds.GetEventTime(index + 1);
                ts = d - StartTime;
                pt2 = new Point(ts.TotalSeconds, 0);
                pt2n = m_cs2Y.NormalizePoint(pt2);

                // Add a falling regardless
                pt3 = new Point(ts.TotalSeconds, 1);

                if (index == m_end - 1)
                {
                    // Last state edge to be painted - need to close off
                    pt = m_cs2Y.NormalizePoint(pt1);
                    Point pt_end = m_cs2Y.NormalizePoint(pt3);

                    // Check this point is visible
                    if (!((pt1.X > m_xMax) || (pt2.X < m_xMin)))
                    {
                        // Inside location should just add the line
                        pf.Segments.Add(new LineSegment(pt, true));
                        pf.Segments.Add(new LineSegment(pt2n, true));
                        pf.Segments.Add(new LineSegment(pt_end, true));

                        Point test = m_cs2Y.NormalizeVisualPoint(new Point(m_cs2Y.Xmax, 1));
                        pf.Segments.Add(new LineSegment(test, true));
                    }

                    if (m_cs2Y.Xmin == 0)
                    {
                        // Keep track of percentage: the run at 1 from the final rise to Xmax
                        m_percentage += m_cs2Y.Xmax - pt2.X;
                    }
                    if (pt2.X >= m_xMin && pt2.X <= m_xMax) m_eventCount++;

                    // Adjust for odd counts.
                    m_eventCount /= 2;

                    return;
                }
                else
                {
                    if (pt1.X > m_xMax) return;
                    if (pt2.X < m_xMin) return;

                    if (pt2.X < m_xMax)
                        m_eventCount++;

                    if (m_startPoint && pt2n.X < m_tempX + m_delta) return;

                    m_tempX = pt2n.X;

                    pt = m_cs2Y.NormalizePoint(pt1);
                    Point pt_end = m_cs2Y.NormalizePoint(pt3);

                    if (!m_startPoint)
                    {
                        pf.StartPoint = pt;
                        m_startPoint = true;

                        pf.Segments.Add(new LineSegment(pt2n, true));
                        pf.Segments.Add(new LineSegment(pt_end, true));
                    }
                    else
                    {
                        pf.Segments.Add(new LineSegment(pt, true));
                        pf.Segments.Add(new LineSegment(pt2n, true));
                        pf.Segments.Add(new LineSegment(pt_end, true));
                    }
                }
            }
        }
        private void DrawVisualRisingLines(EventDataSeries ds, PathFigure pf, int index)
        {
            TimeSpan ts;
            DateTime d;

            d = ds.GetEventTime(index);
            ts = d - StartTime;
            Point pt = new Point(ts.TotalSeconds, 0);

            // Create a rising edge across the event dot
            d = ds.GetEventTime(index + 1);
            ts = d - StartTime;
            Point pt2 = new Point(ts.TotalSeconds, 0);

            if (pt.X > m_xMax) return;
            if (pt2.X < m_xMin) return;

            bool pastHalf = false;
            Point ptnew = m_cs2Y.NormalizeVisualPoint(pt2, ref pastHalf);
            // Counted before the thinning return below, so edges that are not drawn still count.
            if (pastHalf)
            {
                m_eventCount++;
            }

            if (m_startPoint && ptnew.X < m_tempX + m_delta) return;

            m_tempX = ptnew.X;

            Point ptn = m_cs2Y.NormalizeVisualPoint(new Point(ts.TotalSeconds, 1));

            // Create a rising edge across the event dot
            if (!m_startPoint)
            {
                // The first drawn event lays the whole baseline from Xmin to Xmax. Each edge then
                // moves without stroking to its time on the baseline and strokes the vertical up
                // to 1.
                pf.StartPoint = m_cs2Y.NormalizePoint(new Point(m_cs2Y.Xmin, 0));
                m_startPoint = true;

                Point temp3 = new Point(m_cs2Y.Xmax, 0);
                pf.Segments.Add(new LineSegment(m_cs2Y.NormalizeVisualPoint(temp3), true));
            }

            // isStroked is false, so this is a move and not a line.
            pf.Segments.Add(new LineSegment(ptnew, false));
            pf.Segments.Add(new LineSegment(ptn, true));

            if (index == m_end - 2)
            {
                Point pt1 = new Point(ts.TotalSeconds, 0);
                pf.Segments.Add(new LineSegment(m_cs2Y.NormalizeVisualPoint(pt1), true));
                Point temp = new Point(m_cs2Y.Xmax, 0);
                pf.Segments.Add(new LineSegment(m_cs2Y.NormalizeVisualPoint(temp), true));
            }

            // m_visualCount counts only edges actually drawn after thinning, while m_eventCount
            // counts every visible one.
            m_visualCount++;
        }

        private void DrawVisualFallingLines(EventDataSeries ds, PathFigure pf, int index)
        {
            TimeSpan ts;
            DateTime d;

            d = ds.GetEventTime(index);
            ts = d - StartTime;
            Point pt = new Point(ts.TotalSeconds, 1);

            // Create a falling edge across the event dot
            d = ds.GetEventTime(index + 1);
            ts = d - StartTime;
            Point pt2 = new Point(ts.TotalSeconds, 1);

            if (pt.X > m_xMax) return;
            if (pt2.X < m_xMin) return;

            bool pastHalf = false;
            Point ptnew = m_cs2Y.NormalizeVisualPoint(pt2, ref pastHalf);

            if (pastHalf)
            {
                m_eventCount++;
            }

            if (m_startPoint && ptnew.X < m_tempX + m_delta) return;

            m_tempX = ptnew.X;

            Point ptn = m_cs2Y.NormalizeVisualPoint(new Point(ts.TotalSeconds, 0));

            if (!m_startPoint)
            {
                // Same scheme as the rising trace, with the baseline at 1 and edges going down to
                // 0.
                pf.StartPoint = m_cs2Y.NormalizePoint(new Point(m_cs2Y.Xmin, 1));
                m_startPoint = true;

                Point temp3 = new Point(m_cs2Y.Xmax, 1);
                pf.Segments.Add(new LineSegment(m_cs2Y.NormalizeVisualPoint(temp3), true));
            }
            pf.Segments.Add(new LineSegment(ptnew, false));
            pf.Segments.Add(new LineSegment(ptn, true));

            if (index == m_end - 2)
            {
                Point pt1 = new Point(ts.TotalSeconds, 1);
                pf.Segments.Add(new LineSegment(m_cs2Y.NormalizeVisualPoint(pt1), true));
                Point temp = new Point(m_cs2Y.Xmax, 1);
                pf.Segments.Add(new LineSegment(m_cs2Y.NormalizeVisualPoint(temp), true));
            }

            m_visualCount++;
        }

        private void DrawVisualCountLines(EventDataSeries ds, PathFigure pf, int index)
        {
            TimeSpan ts;
            DateTime d;

            double w = ds.LineSeries.Points[index].Y;
            d = ds.GetEventTime(index);
            ts = d - StartTime;
            Point pt = new Point(ts.TotalSeconds, w);
            Point pt2;

            // The first bar has no earlier event and starts at Xmin.
            if (index < 1)
            {
                pt2 = new Point(m_cs2Y.Xmin, w);
            }
            else
            {
                d = ds.GetEventTime(index - 1);
                ts = d - StartTime;
                pt2 = new Point(ts.TotalSeconds, w);
            }

            if (pt2.X > m_xMax) return;
            if (pt.X < m_xMin) return;

            Point ptn = m_cs2Y.NormalizePoint(pt);
            // Added before thinning, so bars that are not drawn still count. The cast truncates,
            // so a count of 2.9 adds 2.
            m_eventCount += (int)w;

            // A bar within m_delta of the last kept one is dropped unless its normalised Y is
            // smaller.
            if (ptn.X < m_tempPoint.X + m_delta && ptn.Y >= m_tempPoint.Y) return;

            m_tempPoint = ptn;

            if (!m_startPoint)
            {
                // The path starts at Xmin at this bar's height, and later bars join it through
                // their left end.
                pf.StartPoint = m_cs2Y.NormalizePoint(new Point(m_cs2Y.Xmin, w));
                m_startPoint = true;
            }
            else
            {
                pf.Segments.Add(new LineSegment(m_cs2Y.NormalizePoint(pt2), true));
            }

            // Create a falling edge across the event dot
            pf.Segments.Add(new LineSegment(ptn, true));

            Point pt4 = new Point(pt.X, 0);
            pf.Segments.Add(new LineSegment(m_cs2Y.NormalizePoint(pt4), true));

            m_tempX = ptn.X;
        }

        #endregion Public Methods
    }
}
