namespace Chart2DControl.Models
{
    /// <summary>
    /// The visible ranges of the X axis and of the main and secondary Y axes.
    /// </summary>
    public class ChartStyle2Y
    {
        public ChartStyle2Y()
        {
            Xmax = 1;
            Ymax = 1;
            Y2Max = 1;
        }

        public double Xmin { get; set; }
        public double Xmax { get; set; }
        public double Ymin { get; set; }
        public double Ymax { get; set; }
        public double Y2Min { get; set; }
        public double Y2Max { get; set; }
    }
}
