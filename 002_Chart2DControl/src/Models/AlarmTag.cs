namespace Chart2DControl.Models
{
    /// <summary>
    /// Tag of a legend check box that shows or hides one alarm line of a series.
    /// </summary>
    public class AlarmTag
    {
        public AlarmVisibleEvent ae;
        public DataSeries2Y ds;
    }
}
