namespace Chart2DControl.Models
{
    /// <summary>
    /// The six axis limits at one moment, kept to return to after a zoom.
    /// </summary>
    public class ZoomRestoreEntry
    {
        public ZoomRestoreEntry(double xMin, double xMax, double yMin, double yMax, double y2Min, double y2Max)
        {
            this.xMin = xMin;
            this.xMax = xMax;
            this.yMin = yMin;
            this.yMax = yMax;
            this.y2Min = y2Min;
            this.y2Max = y2Max;
        }

        public double xMin { get; private set; }
        public double xMax { get; private set; }
        public double yMin { get; private set; }
        public double yMax { get; private set; }
        public double y2Min { get; private set; }
        public double y2Max { get; private set; }
    }
}
