using System.Collections.Generic;
using System.Windows.Media;

namespace Chart2DControl.Models
{
    /// <summary>
    /// A series drawn against the main or the secondary (Y2) axis, with its colour, dash
    /// pattern, event values and up to eight alarm limits (low and high, a second pair, and the
    /// same on the Y2 axis). Alarm lines and the series are shown until the legend hides them.
    /// </summary>
    public class DataSeries2Y : DataSeries
    {
        /// <summary>
        /// Backing store for LineColor; AddLinePattern copies it back onto the polyline's stroke.
        /// </summary>
        private Brush m_lineColor;

        public DataSeries2Y()
        {
            SeriesName = "Default Name";
            // SymbolType starts at its first enum value, None, so no markers are drawn until a
            // caller picks a symbol.
            Symbols = new LineCharts.Models.Symbols();
            VisualLine = new DrawingVisual();
            Events = new List<int>();
            // Assigned through the property rather than the field, so the polyline's stroke is
            // black from the start as well.
            LineColor = Brushes.Black;
            // Dash lengths from DashArray scale with this thickness: Dash {7, 3} at 1.5 draws 10.5
            // on and 4.5 off.
            LineSeries.StrokeThickness = 1.5;
            // Every one of the eight alarms gets the same defaults: red, 1.5 thick and visible.
            // The alarm patterns are not set, so they stay at Solid, the enum's first value.
            LowAlarmColor = Brushes.Red;
            LowAlarmThickness = 1.5;
            IsLowAlarmVisible = true;
            LowAlarmColor2 = Brushes.Red;
            LowAlarmThickness2 = 1.5;
            IsLowAlarmVisible2 = true;
            HighAlarmColor = Brushes.Red;
            HighAlarmThickness = 1.5;
            IsHighAlarmVisible = true;
            HighAlarmColor2 = Brushes.Red;
            HighAlarmThickness2 = 1.5;
            IsHighAlarmVisible2 = true;
            Y2LowAlarmColor = Brushes.Red;
            Y2LowAlarmThickness = 1.5;
            IsY2LowAlarmVisible = true;
            Y2LowAlarmColor2 = Brushes.Red;
            Y2LowAlarmThickness2 = 1.5;
            IsY2LowAlarmVisible2 = true;
            Y2HighAlarmColor = Brushes.Red;
            Y2HighAlarmThickness = 1.5;
            IsY2HighAlarmVisible = true;
            Y2HighAlarmColor2 = Brushes.Red;
            Y2HighAlarmThickness2 = 1.5;
            IsY2HighAlarmVisible2 = true;
        }

        public string SeriesName { get; set; }
        public LineCharts.Models.Symbols Symbols { get; private set; }

        /// <summary>
        /// Also the stroke of the series line, so the series draws in it straight away.
        /// </summary>
        public Brush LineColor
        {
            get { return m_lineColor; }
            set
            {
                m_lineColor = value;
                // The visible line changes at once; AddLinePattern is only needed to apply the
                // dash pattern.
                LineSeries.Stroke = value;
            }
        }

        /// <summary>
        /// Only AddLinePattern reads this, so a new value does not reach the line until that method
        /// is called. It defaults to Solid.
        /// </summary>
        public LinePatternEnum LinePattern { get; set; }
        public DrawingVisual VisualLine { get; private set; }
        /// <summary>
        /// One entry per point; 1 marks an event at that point.
        /// </summary>
        public List<int> Events { get; private set; }
        public bool IsY2Data { get; set; }

        /// <summary>
        /// Puts the line colour and dash pattern on the series line.
        /// </summary>
        public void AddLinePattern()
        {
            // Stroke is assigned again so the line carries LineColor even if its stroke was
            // replaced since the colour was last set.
            LineSeries.Stroke = LineColor;
            // DashArray builds a new collection on each call, so this polyline never shares a dash
            // array with another line.
            LineSeries.StrokeDashArray = DashArray(LinePattern);
        }

        /// <summary>
        /// Dash lengths in multiples of the stroke thickness; Solid has none.
        /// </summary>
        public static DoubleCollection DashArray(LinePatternEnum pattern)
        {
            // Example: Dot at thickness 1.5 draws dashes 1.5 long with 3-unit gaps, and DashDot
            // repeats dash 7, gap 4, dot 2, gap 4. Solid, and any value not listed, falls to the
            // default: an empty collection, which WPF draws as a solid line.
            switch (pattern)
            {
                case LinePatternEnum.Dash:
                    return new DoubleCollection(new double[] { 7.0, 3.0 });
                case LinePatternEnum.Dash2:
                    return new DoubleCollection(new double[] { 5.0, 3.0 });
                case LinePatternEnum.Dot:
                    return new DoubleCollection(new double[] { 1.0, 2.0 });
                case LinePatternEnum.DashDot:
                    return new DoubleCollection(new double[] { 7.0, 4.0, 2.0, 4.0 });
                case LinePatternEnum.DashDot2:
                    return new DoubleCollection(new double[] { 5.0, 4.0, 3.0, 4.0 });
                default:
                    return new DoubleCollection();
            }
        }

        /// <summary>
        /// IsLowAlarm decides whether this limit exists at all, since Legend adds an entry only
        /// when it is true. IsLowAlarmVisible holds that entry's check box state. The other seven
        /// alarms split their flags the same way.
        /// </summary>
        public bool IsLowAlarm { get; set; }
        public string LowAlarmName { get; set; }
        public double LowAlarm { get; set; }
        public Brush LowAlarmColor { get; set; }
        public LinePatternEnum LowAlarmPattern { get; set; }
        public double LowAlarmThickness { get; set; }
        public bool IsLowAlarmVisible { get; set; }
        public bool IsLowAlarm2 { get; set; }
        public string LowAlarmName2 { get; set; }
        public double LowAlarm2 { get; set; }
        public Brush LowAlarmColor2 { get; set; }
        public LinePatternEnum LowAlarmPattern2 { get; set; }
        public double LowAlarmThickness2 { get; set; }
        public bool IsLowAlarmVisible2 { get; set; }
        public bool IsHighAlarm { get; set; }
        public string HighAlarmName { get; set; }
        public double HighAlarm { get; set; }
        public Brush HighAlarmColor { get; set; }
        public LinePatternEnum HighAlarmPattern { get; set; }
        public double HighAlarmThickness { get; set; }
        public bool IsHighAlarmVisible { get; set; }
        public bool IsHighAlarm2 { get; set; }
        public string HighAlarmName2 { get; set; }
        public double HighAlarm2 { get; set; }
        public Brush HighAlarmColor2 { get; set; }
        public LinePatternEnum HighAlarmPattern2 { get; set; }
        public double HighAlarmThickness2 { get; set; }
        public bool IsHighAlarmVisible2 { get; set; }
        /// <summary>
        /// These four Y2 alarms mirror the Y alarms for the secondary axis, and the legend draws
        /// them in their own colours.
        /// </summary>
        public bool IsY2LowAlarm { get; set; }
        public string Y2LowAlarmName { get; set; }
        public double Y2LowAlarm { get; set; }
        public Brush Y2LowAlarmColor { get; set; }
        public LinePatternEnum Y2LowAlarmPattern { get; set; }
        public double Y2LowAlarmThickness { get; set; }
        public bool IsY2LowAlarmVisible { get; set; }
        public bool IsY2LowAlarm2 { get; set; }
        public string Y2LowAlarmName2 { get; set; }
        public double Y2LowAlarm2 { get; set; }
        public Brush Y2LowAlarmColor2 { get; set; }
        public LinePatternEnum Y2LowAlarmPattern2 { get; set; }
        public double Y2LowAlarmThickness2 { get; set; }
        public bool IsY2LowAlarmVisible2 { get; set; }
        public bool IsY2HighAlarm { get; set; }
        public string Y2HighAlarmName { get; set; }
        public double Y2HighAlarm { get; set; }
        public Brush Y2HighAlarmColor { get; set; }
        public LinePatternEnum Y2HighAlarmPattern { get; set; }
        public double Y2HighAlarmThickness { get; set; }
        public bool IsY2HighAlarmVisible { get; set; }
        public bool IsY2HighAlarm2 { get; set; }
        public string Y2HighAlarmName2 { get; set; }
        public double Y2HighAlarm2 { get; set; }
        public Brush Y2HighAlarmColor2 { get; set; }
        public LinePatternEnum Y2HighAlarmPattern2 { get; set; }
        public double Y2HighAlarmThickness2 { get; set; }
        public bool IsY2HighAlarmVisible2 { get; set; }
    }
}
