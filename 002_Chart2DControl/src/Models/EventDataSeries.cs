using System;
using System.Collections.Generic;
using Lansano.Library.Component.LogFile;

namespace Chart2DControl.Models
{
    /// <summary>
    /// A series of an event logger: each point also keeps the time of its record.
    /// </summary>
    public class EventDataSeries : DataSeries2Y
    {
        private List<DateTime> m_eventTimes = new List<DateTime>();

        public LogEventType EventType { get; set; }

        public void AddEventTime(DateTime dt)
        {
            m_eventTimes.Add(dt);
        }

        /// <summary>
        /// The time given to the index-th AddEventTime.
        /// </summary>
        public DateTime GetEventTime(int index)
        {
            return m_eventTimes[index];
        }
    }
}
