using System.Windows.Shapes;

namespace Chart2DControl.Models
{
    /// <summary>
    /// One series: its points (x, value) held in a polyline, and whether it is shown.
    /// </summary>
    public class DataSeries
    {
        private Polyline m_lineSeries = new Polyline();

        public DataSeries()
        {
            Visible = true;
        }

        public Polyline LineSeries
        {
            get { return m_lineSeries; }
        }

        public bool Visible { get; set; }
    }
}
