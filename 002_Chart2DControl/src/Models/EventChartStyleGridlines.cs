using Lansano.Library.Component.LogFile;

namespace Chart2DControl.Models
{
    /// <summary>
    /// Chart style of an event logger: state, rising and falling traces are labelled High and
    /// Low at 1 and 0; count traces keep numbers.
    /// </summary>
    public class EventChartStyleGridlines : ChartStyleGridlines2Y
    {
        protected override string YTickText(double y)
        {
            if (LogEventType == LogEventType.Count)
            {
                return base.YTickText(y);
            }
            return y == 1 ? "High" : y == 0 ? "Low" : "";
        }
    }
}
