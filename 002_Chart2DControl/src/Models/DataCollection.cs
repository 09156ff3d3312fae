using System;
using System.Collections.Generic;
using Lansano.Library.Component.LogFile;

namespace Chart2DControl.Models
{
    /// <summary>
    /// The series of one chart and how they are drawn. StartTime is the time at x = 0.
    /// </summary>
    public abstract class DataCollection
    {
        protected List<DataSeries> m_dataList = new List<DataSeries>();
        protected int m_recordCount;
        protected double m_frequency;
        protected bool m_isEventLogger;

        public List<DataSeries> DataList
        {
            get { return m_dataList; }
        }

        /// <summary>
        /// Draws a small circle at each kept point.
        /// </summary>
        public bool IsSymbols { get; set; }

        /// <summary>
        /// Draws a larger circle at each point whose event value is 1.
        /// </summary>
        public bool IsEvents { get; set; }

        public bool IsEventLogger
        {
            get { return m_isEventLogger; }
            set { m_isEventLogger = value; }
        }

        public LogEventType LogEventType { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }

        public abstract bool IsY2Axis { get; }
        public abstract void Initialise(double frequency, int recordCount);
        public abstract void Clear();
        public abstract void AddVisualLines();
        public abstract void AddLines();
        public abstract void AddAlarms();
    }
}
