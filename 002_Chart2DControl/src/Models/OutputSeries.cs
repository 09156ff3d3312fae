namespace Chart2DControl.Models
{
    /// <summary>
    /// One exported row: the time offset, and for up to six series the value, the name and the
    /// high and low alarm limits with their names.
    /// </summary>
    public class OutputSeries
    {
        public double timeoffset;
        public double series1, series1highalarm, series1lowalarm;
        public string series1name, series1highalarmname, series1lowalarmname;
        public double series2, series2highalarm, series2lowalarm;
        public string series2name, series2highalarmname, series2lowalarmname;
        public double series3, series3highalarm, series3lowalarm;
        public string series3name, series3highalarmname, series3lowalarmname;
        public double series4, series4highalarm, series4lowalarm;
        public string series4name, series4highalarmname, series4lowalarmname;
        public double series5, series5highalarm, series5lowalarm;
        public string series5name, series5highalarmname, series5lowalarmname;
        public double series6, series6highalarm, series6lowalarm;
        public string series6name, series6highalarmname, series6lowalarmname;
    }
}
