/*
 * Keeps the series of a chart that can have a second Y axis, draws them and exports them as table
 * rows. Initialise sets the sample spacing, the record count and the X range on the shared
 * ChartStyleGridlines2Y. The X window held there (Xmin to Xmax) then limits what AddVisualLines
 * draws, what getDataSet exports and what CalculateZoomCount counts. The X of sample i is always i
 * times m_frequency, and a series' IsY2Data flag decides whether its points go through
 * NormalizePoint or NormalizePoint2Y. AddVisualLines renders into each series' own visual on the
 * drawing surface, while AddLines and AddAlarms append shapes to the chart canvas. getDataSet
 * packs up to six series values, plus their alarm limits, into numbered slots of one OutputSeries
 * row per sample.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

using Chart2DControl.ViewModels;

namespace Chart2DControl.Models
{
  /// <summary>
  /// Every item in the inherited list is cast to DataSeries2Y by the loops below, so a series of
  /// any other type makes those loops throw an InvalidCastException.
  /// </summary>
  public class DataCollection2Y : DataCollection
  {
    /// <summary>
    /// Starts as the full record count in Initialise and is recounted by CalculateZoomCount;
    /// CalculateFilter reads it to choose a step size.
    /// </summary>
    protected int m_zoomCount;  //holds count of points between start and end update
    /// <summary>
    /// The view model is only touched by AddLines, which records there where the series polylines
    /// begin among the canvas children.
    /// </summary>
    protected Chart2DViewModel m_parent = null;
    /// <summary>
    /// Shared chart style that supplies the X window, both normalisation methods, the drawing
    /// surface and the canvas; every drawing and export method here reads it.
    /// </summary>
    protected ChartStyleGridlines2Y m_cs2Y = null;
    /// <summary>
    /// AddVisualLines replaces it with a pen built from each series' stroke and thickness before it
    /// draws that series, so a series' path, symbols and event rings share one pen.
    /// </summary>
    private Pen m_linePen = new Pen();   // A pen for drawing the symbol - initial width and colour don't matter

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="parent"></param>
    /// <param name="cs"></param>
    public DataCollection2Y(Chart2DViewModel parent, ChartStyleGridlines2Y cs)
    {
      // Both references are kept for the object's lifetime; nothing in this class sets them again.
      m_parent = parent;
      m_cs2Y = cs;
      // Links the style back to this collection, so the style and the collection each hold a
      // reference to the other.
      m_cs2Y.DataCollection = this;
    }

    /// <summary>
    /// Property indicating if one or more series specifies a Y2 axis.
    /// </summary>
    public override bool IsY2Axis 
    { 
      // Stops at the first series that has IsY2Data set; an empty list gives false.
      get
      {
        bool bStatus = false;
        foreach (DataSeries2Y d in m_dataList)
        {
          if (d.IsY2Data)
          {
            bStatus = true;
            break;
          }
        }
        return bStatus;
      }

    }
    /// <summary>
    /// Initialisation.
    /// <param name="frequency">Frequency of the sample rate</param>  
    /// <param name="recordCount">Number of records.</param>  
    /// </summary>
    public override void Initialise(double frequency, int recordCount)
    {
      // Stores the sizing used by the loops below, which always place sample i at X = i *
      // m_frequency.
      m_recordCount = recordCount;
      // Until CalculateZoomCount runs, the whole record range counts as the visible window.
      m_zoomCount = recordCount;
      m_frequency = frequency;
      // Puts Xmax at the X of the last sample: with m_frequency 0.5 and 101 records, the last
      // index is 100 and Xmax becomes 50. Xmin is not changed here.
      m_cs2Y.Xmax = m_frequency * (m_recordCount - 1);
      // Ten major divisions across the range, so Xmax 50 gives a tick every 5; with a record count
      // of 1 both Xmax and the tick become 0.
      m_cs2Y.XMajorTick = m_cs2Y.Xmax / 10.0;
    }

    /// <summary>
    /// Used for removal of this object 
    /// </summary>
    public override void Clear()
    {
      // Only the per-series visuals on the drawing surface are removed; the series stay in the
      // list, and canvas shapes added by AddLines or AddAlarms are left in place.
      foreach (DataSeries2Y d in DataList)
      {
        m_cs2Y.DrawingSurface.DeleteVisual(d.VisualLine);
      }
    }

    /// <summary>
    /// This method retrieves the displayed data and formats into a list where each element contains
    /// the data for a single x-axis increment. Only one series can contain alarm data.
    /// </summary>
    /// <returns>The displayed dataset</returns>
    public List<OutputSeries> getDataSet()
    {
      // One row per in-window sample; each row holds that sample's value from every series plus
      // the alarm limits packed into slots.
      List<OutputSeries> datasetlist = new List<OutputSeries>();
      // An empty series list gives null rather than an empty list, so callers must test for null.
      if (DataList.Count == 0) return null;

      // Position of the current series within the row, counted from 1, which picks its series1 to
      // series6 slot.
      int index = 0;
      OutputSeries outputSeries = new OutputSeries();
      //This is just a reference series used to control the x-axis
      DataSeries2Y series = DataList[0] as DataSeries2Y;
      // The first series decides how many samples are scanned; every other series is indexed with
      // the same i, so each must hold at least this many points.
      int count = series.LineSeries.Points.Count;
      bool bFirst = false;
      // Holds the index at which the scan stopped, read by the single-row branch after the loop
      // when no row was made.
      int fIndex = -1;
      // Number of the next free alarm slot pair in the row, from 1 to 6; each series that writes
      // alarms moves it past the slots it used.
      int alarmIndex = 1;
      for (int i = 0; i < count; ++i)
      {
        fIndex = i;
        index = 0;
        // The window test uses the computed X = i * m_frequency, not the stored point X. Samples
        // before Xmin are skipped while the loop goes on, and the first one past Xmax ends it
        // because X rises with i. With m_frequency 0.5, Xmin 2 and Xmax 3, indices 4, 5 and 6
        // become rows and index 7 stops the loop.
        Point pt = new Point(i * m_frequency, series.LineSeries.Points[i].Y);
        //if point is left of left or right of right then abort loop
        if(pt.X > m_cs2Y.Xmax) break; 
        if (pt.X >= m_cs2Y.Xmin)
        {
          bFirst = true;
          // A fresh row and alarm slot for each sample, so values, names and slots from the
          // previous row never carry over.
          outputSeries = new OutputSeries();
          alarmIndex = 1;
          // Series are visited in list order, and the position alone decides the slot; a seventh
          // or later series matches no case and is left out of the row.
          foreach (DataSeries d in DataList)
          {
            DataSeries2Y d2Y = (DataSeries2Y)d;
            ++index;
            switch (index)
            {
              case 1:
                // Only the first series sets the row's time offset, taken from its stored point X
                // rather than from the computed window X.
                outputSeries.series1 = d2Y.LineSeries.Points[i].Y;
                outputSeries.timeoffset = d2Y.LineSeries.Points[i].X;
                outputSeries.series1name = d2Y.SeriesName;
                // For the first series only the primary limits are read: the first-level pair
                // fills slot 1 and the second-level pair fills slot 2. Its Y2 limits are not read
                // in this branch.
                if (d2Y.IsHighAlarm) 
                {
                  // Slot 1 is taken, so the next free slot is 2.
                  alarmIndex = 2;
                  outputSeries.series1highalarm = d2Y.HighAlarm;
                  outputSeries.series1highalarmname = d2Y.HighAlarmName;
                }
                if (d2Y.IsLowAlarm)
                {
                  alarmIndex = 2;
                  outputSeries.series1lowalarm = d2Y.LowAlarm;
                  outputSeries.series1lowalarmname = d2Y.LowAlarmName;
                }
                if (d2Y.IsHighAlarm2) 
                {
                  // Setting 3 directly also covers the case where only the second-level limits
                  // exist; slot 1 then stays empty.
                  alarmIndex = 3;
                  outputSeries.series2highalarm = d2Y.HighAlarm2;
                  outputSeries.series2highalarmname = d2Y.HighAlarmName2;
                }
                if (d2Y.IsLowAlarm2) 
                {
                  alarmIndex = 3;
                  outputSeries.series2lowalarm = d2Y.LowAlarm2;
                  outputSeries.series2lowalarmname = d2Y.LowAlarmName2;
                }
                break;
              case 2:
                outputSeries.series2 = d2Y.LineSeries.Points[i].Y;
                outputSeries.series2name = d2Y.SeriesName;
                // From the second series on, alarms are exported only for a series on the Y2 axis,
                // and only its Y2 limits; its primary limits do not appear in the row.
                if (d2Y.IsY2Data)
                {
                  // The Y2 first-level pair goes into slot alarmIndex and the second-level pair
                  // into slot alarmIndex + 1, then alarmIndex moves past the last slot written.
                  // Example: the first series has a high and a second high alarm, so alarmIndex is
                  // 3; a Y2 second series with both Y2 high alarms takes case 3, fills series3high
                  // and series4high, and leaves alarmIndex at 5.
                  switch (alarmIndex)
                  {
                    case 1:
                      if (d2Y.IsY2HighAlarm)
                      {
                        outputSeries.series1highalarm = d2Y.Y2HighAlarm;
                        outputSeries.series1highalarmname = d2Y.Y2HighAlarmName;
                        alarmIndex = 2;
                      }
                      if (d2Y.IsY2LowAlarm)
                      {
                        outputSeries.series1lowalarm = d2Y.Y2LowAlarm;
                        outputSeries.series1lowalarmname = d2Y.Y2LowAlarmName;
                        alarmIndex = 2;
                      }
                      if (d2Y.IsY2HighAlarm2)
                      {
                        outputSeries.series2highalarm = d2Y.Y2HighAlarm2;
                        outputSeries.series2highalarmname = d2Y.Y2HighAlarmName2;
                        alarmIndex = 3;
                      }
                      if (d2Y.IsY2LowAlarm2)
                      {
                        outputSeries.series2lowalarm = d2Y.Y2LowAlarm2;
                        outputSeries.series2lowalarmname = d2Y.Y2LowAlarmName2;
                        alarmIndex = 3;
                      }
                      break;
                    case 2:
                      if (d2Y.IsY2HighAlarm)
                      {
                        outputSeries.series2highalarm = d2Y.Y2HighAlarm;
                        outputSeries.series2highalarmname = d2Y.Y2HighAlarmName;
                        alarmIndex = 3;
                      }
                      if (d2Y.IsY2LowAlarm)
                      {
                        outputSeries.series2lowalarm = d2Y.Y2LowAlarm;
                        outputSeries.series2lowalarmname = d2Y.Y2LowAlarmName;
                        alarmIndex = 3;
                      }
                      if (d2Y.IsY2HighAlarm2)
                      {
                        outputSeries.series3highalarm = d2Y.Y2HighAlarm2;
                        outputSeries.series3highalarmname = d2Y.Y2HighAlarmName2;
                        alarmIndex = 4;
                      }
                      if (d2Y.IsY2LowAlarm2)
                      {
                        outputSeries.series3lowalarm = d2Y.Y2LowAlarm2;
                        outputSeries.series3lowalarmname = d2Y.Y2LowAlarmName2;
                        alarmIndex = 4;
                      }
                      break;
                    case 3:
                      if (d2Y.IsY2HighAlarm)
                      {
                        outputSeries.series3highalarm = d2Y.Y2HighAlarm;
                        outputSeries.series3highalarmname = d2Y.Y2HighAlarmName;
                        alarmIndex = 4;
                      }
                      if (d2Y.IsY2LowAlarm)
                      {
                        outputSeries.series3lowalarm = d2Y.Y2LowAlarm;
                        outputSeries.series3lowalarmname = d2Y.Y2LowAlarmName;
                        alarmIndex = 4;
                      }
                      if (d2Y.IsY2HighAlarm2)
                      {
                        outputSeries.series4highalarm = d2Y.Y2HighAlarm2;
                        outputSeries.series4highalarmname = d2Y.Y2HighAlarmName2;
                        alarmIndex = 5;
                      }
                      if (d2Y.IsY2LowAlarm2)
                      {
                        outputSeries.series4lowalarm = d2Y.Y2LowAlarm2;
                        outputSeries.series4lowalarmname = d2Y.Y2LowAlarmName2;
                        alarmIndex = 5;
                      }
                      break;
                    case 4:
                      if (d2Y.IsY2HighAlarm)
                      {
                        outputSeries.series4highalarm = d2Y.Y2HighAlarm;
                        outputSeries.series4highalarmname = d2Y.Y2HighAlarmName;
                        alarmIndex = 5;
                      }
                      if (d2Y.IsY2LowAlarm)
                      {
                        outputSeries.series4lowalarm = d2Y.Y2LowAlarm;
                        outputSeries.series4lowalarmname = d2Y.Y2LowAlarmName;
                        alarmIndex = 5;
                      }
                      if (d2Y.IsY2HighAlarm2)
                      {
                        outputSeries.series5highalarm = d2Y.Y2HighAlarm2;
                        outputSeries.series5highalarmname = d2Y.Y2HighAlarmName2;
                        alarmIndex = 6;
                      }
                      if (d2Y.IsY2LowAlarm2)
                      {
                        outputSeries.series5lowalarm = d2Y.Y2LowAlarm2;
                        outputSeries.series5lowalarmname = d2Y.Y2LowAlarmName2;
                        alarmIndex = 6;
                      }
                      break;
                    case 5:
                      if (d2Y.IsY2HighAlarm)
                      {
                        outputSeries.series5highalarm = d2Y.Y2HighAlarm;
                        outputSeries.series5highalarmname = d2Y.Y2HighAlarmName;
                        alarmIndex = 6;
                      }
                      if (d2Y.IsY2LowAlarm)
                      {
                        outputSeries.series5lowalarm = d2Y.Y2LowAlarm;
                        outputSeries.series5lowalarmname = d2Y.Y2LowAlarmName;
                        alarmIndex = 6;
                      }
                      if (d2Y.IsY2HighAlarm2)
                      {
                        outputSeries.series6highalarm = d2Y.Y2HighAlarm2;
                        outputSeries.series6highalarmname = d2Y.Y2HighAlarmName2;
                        alarmIndex = 7;
                      }
                      if (d2Y.IsY2LowAlarm2)
                      {
                        outputSeries.series6lowalarm = d2Y.Y2LowAlarm2;
                        outputSeries.series6lowalarmname = d2Y.Y2LowAlarmName2;
                        alarmIndex = 7;
                      }
                      break;
                    // Only one slot is left, so only the first-level Y2 limits fit; the
                    // second-level ones have no slot 7 and are dropped, and at alarmIndex 7 no
                    // case matches.
                    case 6:
                      if (d2Y.IsY2HighAlarm)
                      {
                        outputSeries.series6highalarm = d2Y.Y2HighAlarm;
                        outputSeries.series6highalarmname = d2Y.Y2HighAlarmName;
                        alarmIndex = 7;
                      }
                      if (d2Y.IsY2LowAlarm)
                      {
                        outputSeries.series6lowalarm = d2Y.Y2LowAlarm;
                        outputSeries.series6lowalarmname = d2Y.Y2LowAlarmName;
                        alarmIndex = 7;
                      }
                      break;
                  }
                }
                break;
              // The third series uses the same slot packing as the second; only its value and name
              // go to the series3 fields.
              case 3:
                outputSeries.series3 = d2Y.LineSeries.Points[i].Y;
                outputSeries.series3name = d2Y.SeriesName;
                if (d2Y.IsY2Data)
                {
                  switch (alarmIndex)
                  {
                    case 1:
                      if (d2Y.IsY2HighAlarm)
                      {
                        outputSeries.series1highalarm = d2Y.Y2HighAlarm;
                        outputSeries.series1highalarmname = d2Y.Y2HighAlarmName;
                        alarmIndex = 2;
                      }
                      if (d2Y.IsY2LowAlarm)
                      {
                        outputSeries.series1lowalarm = d2Y.Y2LowAlarm;
                        outputSeries.series1lowalarmname = d2Y.Y2LowAlarmName;
                        alarmIndex = 2;
                      }
                      if (d2Y.IsY2HighAlarm2)
                      {
                        outputSeries.series2highalarm = d2Y.Y2HighAlarm2;
                        outputSeries.series2highalarmname = d2Y.Y2HighAlarmName2;
                        alarmIndex = 3;
                      }
                      if (d2Y.IsY2LowAlarm2)
                      {
                        outputSeries.series2lowalarm = d2Y.Y2LowAlarm2;
                        outputSeries.series2lowalarmname = d2Y.Y2LowAlarmName2;
                        alarmIndex = 3;
                      }
                      break;
                    case 2:
                      if (d2Y.IsY2HighAlarm)
                      {
                        outputSeries.series2highalarm = d2Y.Y2HighAlarm;
                        outputSeries.series2highalarmname = d2Y.Y2HighAlarmName;
                        alarmIndex = 3;
                      }
                      if (d2Y.IsY2LowAlarm)
                      {
                        outputSeries.series2lowalarm = d2Y.Y2LowAlarm;
                        outputSeries.series2lowalarmname = d2Y.Y2LowAlarmName;
                        alarmIndex = 3;
                      }
                      if (d2Y.IsY2HighAlarm2)
                      {
                        outputSeries.series3highalarm = d2Y.Y2HighAlarm2;
                        outputSeries.series3highalarmname = d2Y.Y2HighAlarmName2;
                        alarmIndex = 4;
                      }
                      if (d2Y.IsY2LowAlarm2)
                      {
                        outputSeries.series3lowalarm = d2Y.Y2LowAlarm2;
                        outputSeries.series3lowalarmname = d2Y.Y2LowAlarmName2;
                        alarmIndex = 4;
                      }
                      break;
                    case 3:
                      if (d2Y.IsY2HighAlarm)
                      {
                        outputSeries.series3highalarm = d2Y.Y2HighAlarm;
                        outputSeries.series3highalarmname = d2Y.Y2HighAlarmName;
                        alarmIndex = 4;
                      }
                      if (d2Y.IsY2LowAlarm)
                      {
                        outputSeries.series3lowalarm = d2Y.Y2LowAlarm;
                        outputSeries.series3lowalarmname = d2Y.Y2LowAlarmName;
                        alarmIndex = 4;
                      }
                      if (d2Y.IsY2HighAlarm2)
                      {
                        outputSeries.series4highalarm = d2Y.Y2HighAlarm2;
                        outputSeries.series4highalarmname = d2Y.Y2HighAlarmName2;
                        alarmIndex = 5;
                      }
                      if (d2Y.IsY2LowAlarm2)
                      {
                        outputSeries.series4lowalarm = d2Y.Y2LowAlarm2;
                        outputSeries.series4lowalarmname = d2Y.Y2LowAlarmName2;
                        alarmIndex = 5;
                      }
                      break;
                    case 4:
                      if (d2Y.IsY2HighAlarm)
                      {
                        outputSeries.series4highalarm = d2Y.Y2HighAlarm;
                        outputSeries.series4highalarmname = d2Y.Y2HighAlarmName;
                        alarmIndex = 5;
                      }
                      if (d2Y.IsY2LowAlarm)
                      {
                        outputSeries.series4lowalarm = d2Y.Y2LowAlarm;
                        outputSeries.series4lowalarmname = d2Y.Y2LowAlarmName;
                        alarmIndex = 5;
                      }
                      if (d2Y.IsY2HighAlarm2)
                      {
                        outputSeries.series5highalarm = d2Y.Y2HighAlarm2;
                        outputSeries.series5highalarmname = d2Y.Y2HighAlarmName2;
                        alarmIndex = 6;
                      }
                      if (d2Y.IsY2LowAlarm2)
                      {
                        outputSeries.series5lowalarm = d2Y.Y2LowAlarm2;
                        outputSeries.series5lowalarmname = d2Y.Y2LowAlarmName2;
                        alarmIndex = 6;
                      }
                      break;
                    case 5:
                      if (d2Y.IsY2HighAlarm)
                      {
                        outputSeries.series5highalarm = d2Y.Y2HighAlarm;
                        outputSeries.series5highalarmname = d2Y.Y2HighAlarmName;
                        alarmIndex = 6;
                      }
                      if (d2Y.IsY2LowAlarm)
                      {
                        outputSeries.series5lowalarm = d2Y.Y2LowAlarm;
                        outputSeries.series5lowalarmname = d2Y.Y2LowAlarmName;
                        alarmIndex = 6;
                      }
                      if (d2Y.IsY2HighAlarm2)
                      {
                        outputSeries.series6highalarm = d2Y.Y2HighAlarm2;
                        outputSeries.series6highalarmname = d2Y.Y2HighAlarmName2;
                        alarmIndex = 7;
                      }
                      if (d2Y.IsY2LowAlarm2)
                      {
                        outputSeries.series6lowalarm = d2Y.Y2LowAlarm2;
                        outputSeries.series6lowalarmname = d2Y.Y2LowAlarmName2;
                        alarmIndex = 7;
                      }
                      break;
                    case 6:
                      if (d2Y.IsY2HighAlarm)
                      {
                        outputSeries.series6highalarm = d2Y.Y2HighAlarm;
                        outputSeries.series6highalarmname = d2Y.Y2HighAlarmName;
                        alarmIndex = 7;
                      }
                      if (d2Y.IsY2LowAlarm)
                      {
                        outputSeries.series6lowalarm = d2Y.Y2LowAlarm;
                        outputSeries.series6lowalarmname = d2Y.Y2LowAlarmName;
                        alarmIndex = 7;
                      }
                      break;
                  }
                }
                break;
              // The fourth series follows the same packing, continuing from whatever slot the
              // earlier series left in alarmIndex.
              case 4:
                outputSeries.series4 = d2Y.LineSeries.Points[i].Y;
                outputSeries.series4name = d2Y.SeriesName;
                if (d2Y.IsY2Data)
                {
                  switch (alarmIndex)
                  {
                    case 1:
                      if (d2Y.IsY2HighAlarm)
                      {
                        outputSeries.series1highalarm = d2Y.Y2HighAlarm;
                        outputSeries.series1highalarmname = d2Y.Y2HighAlarmName;
                        alarmIndex = 2;
                      }
                      if (d2Y.IsY2LowAlarm)
                      {
                        outputSeries.series1lowalarm = d2Y.Y2LowAlarm;
                        outputSeries.series1lowalarmname = d2Y.Y2LowAlarmName;
                        alarmIndex = 2;
                      }
                      if (d2Y.IsY2HighAlarm2)
                      {
                        outputSeries.series2highalarm = d2Y.Y2HighAlarm2;
                        outputSeries.series2highalarmname = d2Y.Y2HighAlarmName2;
                        alarmIndex = 3;
                      }
                      if (d2Y.IsY2LowAlarm2)
                      {
                        outputSeries.series2lowalarm = d2Y.Y2LowAlarm2;
                        outputSeries.series2lowalarmname = d2Y.Y2LowAlarmName2;
                        alarmIndex = 3;
                      }
                      break;
                    case 2:
                      if (d2Y.IsY2HighAlarm)
                      {
                        outputSeries.series2highalarm = d2Y.Y2HighAlarm;
                        outputSeries.series2highalarmname = d2Y.Y2HighAlarmName;
                        alarmIndex = 3;
                      }
                      if (d2Y.IsY2LowAlarm)
                      {
                        outputSeries.series2lowalarm = d2Y.Y2LowAlarm;
                        outputSeries.series2lowalarmname = d2Y.Y2LowAlarmName;
                        alarmIndex = 3;
                      }
                      if (d2Y.IsY2HighAlarm2)
                      {
                        outputSeries.series3highalarm = d2Y.Y2HighAlarm2;
                        outputSeries.series3highalarmname = d2Y.Y2HighAlarmName2;
                        alarmIndex = 4;
                      }
                      if (d2Y.IsY2LowAlarm2)
                      {
                        outputSeries.series3lowalarm = d2Y.Y2LowAlarm2;
                        outputSeries.series3lowalarmname = d2Y.Y2LowAlarmName2;
                        alarmIndex = 4;
                      }
                      break;
                    case 3:
                      if (d2Y.IsY2HighAlarm)
                      {
                        outputSeries.series3highalarm = d2Y.Y2HighAlarm;
                        outputSeries.series3highalarmname = d2Y.Y2HighAlarmName;
                        alarmIndex = 4;
                      }
                      if (d2Y.IsY2LowAlarm)
                      {
                        outputSeries.series3lowalarm = d2Y.Y2LowAlarm;
                        outputSeries.series3lowalarmname = d2Y.Y2LowAlarmName;
                        alarmIndex = 4;
                      }
                      if (d2Y.IsY2HighAlarm2)
                      {
                        outputSeries.series4highalarm = d2Y.Y2HighAlarm2;
                        outputSeries.series4highalarmname = d2Y.Y2HighAlarmName2;
                        alarmIndex = 5;
                      }
                      if (d2Y.IsY2LowAlarm2)
                      {
                        outputSeries.series4lowalarm = d2Y.Y2LowAlarm2;
                        outputSeries.series4lowalarmname = d2Y.Y2LowAlarmName2;
                        alarmIndex = 5;
                      }
                      break;
                    case 4:
                      if (d2Y.IsY2HighAlarm)
                      {
                        outputSeries.series4highalarm = d2Y.Y2HighAlarm;
                        outputSeries.series4highalarmname = d2Y.Y2HighAlarmName;
                        alarmIndex = 5;
                      }
                      if (d2Y.IsY2LowAlarm)
                      {
                        outputSeries.series4lowalarm = d2Y.Y2LowAlarm;
                        outputSeries.series4lowalarmname = d2Y.Y2LowAlarmName;
                        alarmIndex = 5;
                      }
                      if (d2Y.IsY2HighAlarm2)
                      {
                        outputSeries.series5highalarm = d2Y.Y2HighAlarm2;
                        outputSeries.series5highalarmname = d2Y.Y2HighAlarmName2;
                        alarmIndex = 6;
                      }
                      if (d2Y.IsY2LowAlarm2)
                      {
                        outputSeries.series5lowalarm = d2Y.Y2LowAlarm2;
                        outputSeries.series5lowalarmname = d2Y.Y2LowAlarmName2;
                        alarmIndex = 6;
                      }
                      break;
                    case 5:
                      if (d2Y.IsY2HighAlarm)
                      {
                        outputSeries.series5highalarm = d2Y.Y2HighAlarm;
                        outputSeries.series5highalarmname = d2Y.Y2HighAlarmName;
                        alarmIndex = 6;
                      }
                      if (d2Y.IsY2LowAlarm)
                      {
                        outputSeries.series5lowalarm = d2Y.Y2LowAlarm;
                        outputSeries.series5lowalarmname = d2Y.Y2LowAlarmName;
                        alarmIndex = 6;
                      }
                      if (d2Y.IsY2HighAlarm2)
                      {
                        outputSeries.series6highalarm = d2Y.Y2HighAlarm2;
                        outputSeries.series6highalarmname = d2Y.Y2HighAlarmName2;
                        alarmIndex = 7;
                      }
                      if (d2Y.IsY2LowAlarm2)
                      {
                        outputSeries.series6lowalarm = d2Y.Y2LowAlarm2;
                        outputSeries.series6lowalarmname = d2Y.Y2LowAlarmName2;
                        alarmIndex = 7;
                      }
                      break;
                    case 6:
                      if (d2Y.IsY2HighAlarm)
                      {
                        outputSeries.series6highalarm = d2Y.Y2HighAlarm;
                        outputSeries.series6highalarmname = d2Y.Y2HighAlarmName;
                        alarmIndex = 7;
                      }
                      if (d2Y.IsY2LowAlarm)
                      {
                        outputSeries.series6lowalarm = d2Y.Y2LowAlarm;
                        outputSeries.series6lowalarmname = d2Y.Y2LowAlarmName;
                        alarmIndex = 7;
                      }
                      break;
                  }
                }
                break;
              // The fifth series follows the same packing; if all six slots are already used,
              // alarmIndex is 7 and its alarms are skipped.
              case 5:
                outputSeries.series5 = d2Y.LineSeries.Points[i].Y;
                outputSeries.series5name = d2Y.SeriesName;
                if (d2Y.IsY2Data)
                {
                  switch (alarmIndex)
                  {
                    case 1:
                      if (d2Y.IsY2HighAlarm)
                      {
                        outputSeries.series1highalarm = d2Y.Y2HighAlarm;
                        outputSeries.series1highalarmname = d2Y.Y2HighAlarmName;
                        alarmIndex = 2;
                      }
                      if (d2Y.IsY2LowAlarm)
                      {
                        outputSeries.series1lowalarm = d2Y.Y2LowAlarm;
                        outputSeries.series1lowalarmname = d2Y.Y2LowAlarmName;
                        alarmIndex = 2;
                      }
                      if (d2Y.IsY2HighAlarm2)
                      {
                        outputSeries.series2highalarm = d2Y.Y2HighAlarm2;
                        outputSeries.series2highalarmname = d2Y.Y2HighAlarmName2;
                        alarmIndex = 3;
                      }
                      if (d2Y.IsY2LowAlarm2)
                      {
                        outputSeries.series2lowalarm = d2Y.Y2LowAlarm2;
                        outputSeries.series2lowalarmname = d2Y.Y2LowAlarmName2;
                        alarmIndex = 3;
                      }
                      break;
                    case 2:
                      if (d2Y.IsY2HighAlarm)
                      {
                        outputSeries.series2highalarm = d2Y.Y2HighAlarm;
                        outputSeries.series2highalarmname = d2Y.Y2HighAlarmName;
                        alarmIndex = 3;
                      }
                      if (d2Y.IsY2LowAlarm)
                      {
                        outputSeries.series2lowalarm = d2Y.Y2LowAlarm;
                        outputSeries.series2lowalarmname = d2Y.Y2LowAlarmName;
                        alarmIndex = 3;
                      }
                      if (d2Y.IsY2HighAlarm2)
                      {
                        outputSeries.series3highalarm = d2Y.Y2HighAlarm2;
                        outputSeries.series3highalarmname = d2Y.Y2HighAlarmName2;
                        alarmIndex = 4;
                      }
                      if (d2Y.IsY2LowAlarm2)
                      {
                        outputSeries.series3lowalarm = d2Y.Y2LowAlarm2;
                        outputSeries.series3lowalarmname = d2Y.Y2LowAlarmName2;
                        alarmIndex = 4;
                      }
                      break;
                    case 3:
                      if (d2Y.IsY2HighAlarm)
                      {
                        outputSeries.series3highalarm = d2Y.Y2HighAlarm;
                        outputSeries.series3highalarmname = d2Y.Y2HighAlarmName;
                        alarmIndex = 4;
                      }
                      if (d2Y.IsY2LowAlarm)
                      {
                        outputSeries.series3lowalarm = d2Y.Y2LowAlarm;
                        outputSeries.series3lowalarmname = d2Y.Y2LowAlarmName;
                        alarmIndex = 4;
                      }
                      if (d2Y.IsY2HighAlarm2)
                      {
                        outputSeries.series4highalarm = d2Y.Y2HighAlarm2;
                        outputSeries.series4highalarmname = d2Y.Y2HighAlarmName2;
                        alarmIndex = 5;
                      }
                      if (d2Y.IsY2LowAlarm2)
                      {
                        outputSeries.series4lowalarm = d2Y.Y2LowAlarm2;
                        outputSeries.series4lowalarmname = d2Y.Y2LowAlarmName2;
                        alarmIndex = 5;
                      }
                      break;
                    case 4:
                      if (d2Y.IsY2HighAlarm)
                      {
                        outputSeries.series4highalarm = d2Y.Y2HighAlarm;
                        outputSeries.series4highalarmname = d2Y.Y2HighAlarmName;
                        alarmIndex = 5;
                      }
                      if (d2Y.IsY2LowAlarm)
                      {
                        outputSeries.series4lowalarm = d2Y.Y2LowAlarm;
                        outputSeries.series4lowalarmname = d2Y.Y2LowAlarmName;
                        alarmIndex = 5;
                      }
                      if (d2Y.IsY2HighAlarm2)
                      {
                        outputSeries.series5highalarm = d2Y.Y2HighAlarm2;
                        outputSeries.series5highalarmname = d2Y.Y2HighAlarmName2;
                        alarmIndex = 6;
                      }
                      if (d2Y.IsY2LowAlarm2)
                      {
                        outputSeries.series5lowalarm = d2Y.Y2LowAlarm2;
                        outputSeries.series5lowalarmname = d2Y.Y2LowAlarmName2;
                        alarmIndex = 6;
                      }
                      break;
                    case 5:
                      if (d2Y.IsY2HighAlarm)
                      {
                        outputSeries.series5highalarm = d2Y.Y2HighAlarm;
                        outputSeries.series5highalarmname = d2Y.Y2HighAlarmName;
                        alarmIndex = 6;
                      }
                      if (d2Y.IsY2LowAlarm)
                      {
                        outputSeries.series5lowalarm = d2Y.Y2LowAlarm;
                        outputSeries.series5lowalarmname = d2Y.Y2LowAlarmName;
                        alarmIndex = 6;
                      }
                      if (d2Y.IsY2HighAlarm2)
                      {
                        outputSeries.series6highalarm = d2Y.Y2HighAlarm2;
                        outputSeries.series6highalarmname = d2Y.Y2HighAlarmName2;
                        alarmIndex = 7;
                      }
                      if (d2Y.IsY2LowAlarm2)
                      {
                        outputSeries.series6lowalarm = d2Y.Y2LowAlarm2;
                        outputSeries.series6lowalarmname = d2Y.Y2LowAlarmName2;
                        alarmIndex = 7;
                      }
                      break;
                    case 6:
                      if (d2Y.IsY2HighAlarm)
                      {
                        outputSeries.series6highalarm = d2Y.Y2HighAlarm;
                        outputSeries.series6highalarmname = d2Y.Y2HighAlarmName;
                        alarmIndex = 7;
                      }
                      if (d2Y.IsY2LowAlarm)
                      {
                        outputSeries.series6lowalarm = d2Y.Y2LowAlarm;
                        outputSeries.series6lowalarmname = d2Y.Y2LowAlarmName;
                        alarmIndex = 7;
                      }
                      break;
                  }
                }
                break;
              // The sixth and last exported series follows the same packing; alarm slots beyond
              // six do not exist in the row.
              case 6:
                outputSeries.series6 = d2Y.LineSeries.Points[i].Y;
                outputSeries.series6name = d2Y.SeriesName;
                if (d2Y.IsY2Data)
                {
                  switch (alarmIndex)
                  {
                    case 1:
                      if (d2Y.IsY2HighAlarm)
                      {
                        outputSeries.series1highalarm = d2Y.Y2HighAlarm;
                        outputSeries.series1highalarmname = d2Y.Y2HighAlarmName;
                        alarmIndex = 2;
                      }
                      if (d2Y.IsY2LowAlarm)
                      {
                        outputSeries.series1lowalarm = d2Y.Y2LowAlarm;
                        outputSeries.series1lowalarmname = d2Y.Y2LowAlarmName;
                        alarmIndex = 2;
                      }
                      if (d2Y.IsY2HighAlarm2)
                      {
                        outputSeries.series2highalarm = d2Y.Y2HighAlarm2;
                        outputSeries.series2highalarmname = d2Y.Y2HighAlarmName2;
                        alarmIndex = 3;
                      }
                      if (d2Y.IsY2LowAlarm2)
                      {
                        outputSeries.series2lowalarm = d2Y.Y2LowAlarm2;
                        outputSeries.series2lowalarmname = d2Y.Y2LowAlarmName2;
                        alarmIndex = 3;
                      }
                      break;
                    case 2:
                      if (d2Y.IsY2HighAlarm)
                      {
                        outputSeries.series2highalarm = d2Y.Y2HighAlarm;
                        outputSeries.series2highalarmname = d2Y.Y2HighAlarmName;
                        alarmIndex = 3;
                      }
                      if (d2Y.IsY2LowAlarm)
                      {
                        outputSeries.series2lowalarm = d2Y.Y2LowAlarm;
                        outputSeries.series2lowalarmname = d2Y.Y2LowAlarmName;
                        alarmIndex = 3;
                      }
                      if (d2Y.IsY2HighAlarm2)
                      {
                        outputSeries.series3highalarm = d2Y.Y2HighAlarm2;
                        outputSeries.series3highalarmname = d2Y.Y2HighAlarmName2;
                        alarmIndex = 4;
                      }
                      if (d2Y.IsY2LowAlarm2)
                      {
                        outputSeries.series3lowalarm = d2Y.Y2LowAlarm2;
                        outputSeries.series3lowalarmname = d2Y.Y2LowAlarmName2;
                        alarmIndex = 4;
                      }
                      break;
                    case 3:
                      if (d2Y.IsY2HighAlarm)
                      {
                        outputSeries.series3highalarm = d2Y.Y2HighAlarm;
                        outputSeries.series3highalarmname = d2Y.Y2HighAlarmName;
                        alarmIndex = 4;
                      }
                      if (d2Y.IsY2LowAlarm)
                      {
                        outputSeries.series3lowalarm = d2Y.Y2LowAlarm;
                        outputSeries.series3lowalarmname = d2Y.Y2LowAlarmName;
                        alarmIndex = 4;
                      }
                      if (d2Y.IsY2HighAlarm2)
                      {
                        outputSeries.series4highalarm = d2Y.Y2HighAlarm2;
                        outputSeries.series4highalarmname = d2Y.Y2HighAlarmName2;
                        alarmIndex = 5;
                      }
                      if (d2Y.IsY2LowAlarm2)
                      {
                        outputSeries.series4lowalarm = d2Y.Y2LowAlarm2;
                        outputSeries.series4lowalarmname = d2Y.Y2LowAlarmName2;
                        alarmIndex = 5;
                      }
                      break;
                    case 4:
                      if (d2Y.IsY2HighAlarm)
                      {
                        outputSeries.series4highalarm = d2Y.Y2HighAlarm;
                        outputSeries.series4highalarmname = d2Y.Y2HighAlarmName;
                        alarmIndex = 5;
                      }
                      if (d2Y.IsY2LowAlarm)
                      {
                        outputSeries.series4lowalarm = d2Y.Y2LowAlarm;
                        outputSeries.series4lowalarmname = d2Y.Y2LowAlarmName;
                        alarmIndex = 5;
                      }
                      if (d2Y.IsY2HighAlarm2)
                      {
                        outputSeries.series5highalarm = d2Y.Y2HighAlarm2;
                        outputSeries.series5highalarmname = d2Y.Y2HighAlarmName2;
                        alarmIndex = 6;
                      }
                      if (d2Y.IsY2LowAlarm2)
                      {
                        outputSeries.series5lowalarm = d2Y.Y2LowAlarm2;
                        outputSeries.series5lowalarmname = d2Y.Y2LowAlarmName2;
                        alarmIndex = 6;
                      }
                      break;
                    case 5:
                      if (d2Y.IsY2HighAlarm)
                      {
                        outputSeries.series5highalarm = d2Y.Y2HighAlarm;
                        outputSeries.series5highalarmname = d2Y.Y2HighAlarmName;
                        alarmIndex = 6;
                      }
                      if (d2Y.IsY2LowAlarm)
                      {
                        outputSeries.series5lowalarm = d2Y.Y2LowAlarm;
                        outputSeries.series5lowalarmname = d2Y.Y2LowAlarmName;
                        alarmIndex = 6;
                      }
                      if (d2Y.IsY2HighAlarm2)
                      {
                        outputSeries.series6highalarm = d2Y.Y2HighAlarm2;
                        outputSeries.series6highalarmname = d2Y.Y2HighAlarmName2;
                        alarmIndex = 7;
                      }
                      if (d2Y.IsY2LowAlarm2)
                      {
                        outputSeries.series6lowalarm = d2Y.Y2LowAlarm2;
                        outputSeries.series6lowalarmname = d2Y.Y2LowAlarmName2;
                        alarmIndex = 7;
                      }
                      break;
                    case 6:
                      if (d2Y.IsY2HighAlarm)
                      {
                        outputSeries.series6highalarm = d2Y.Y2HighAlarm;
                        outputSeries.series6highalarmname = d2Y.Y2HighAlarmName;
                        alarmIndex = 7;
                      }
                      if (d2Y.IsY2LowAlarm)
                      {
                        outputSeries.series6lowalarm = d2Y.Y2LowAlarm;
                        outputSeries.series6lowalarmname = d2Y.Y2LowAlarmName;
                        alarmIndex = 7;
                      }
                      break;
                  }
                }
                break;
            }
          }
          // The row is added only after every series has written into it, so it holds one sample
          // index across all series.
          datasetlist.Add(outputSeries);
        }
      }

      //Should not normally get here but if there are no points in window this code means
      //that you get the first point
      if (datasetlist.Count == 0)
      {
        // This single row comes from index fIndex, where the scan stopped: the first sample past
        // Xmax, or the last sample if every sample lay before Xmin. With m_frequency 0.5, Xmin
        // 10.1 and Xmax 10.4, index 20 (X 10) is skipped and index 21 (X 10.5) ends the scan, so
        // this row uses index 21.
        index = 0;
        outputSeries = new OutputSeries();
        foreach (DataSeries d in DataList)
        {
          DataSeries2Y d2Y = (DataSeries2Y)d;
          ++index;
          switch (index)
          {
            case 1:
              outputSeries.series1 = d2Y.LineSeries.Points[fIndex].Y;
              outputSeries.timeoffset = d2Y.LineSeries.Points[fIndex].X;
              outputSeries.series1name = d2Y.SeriesName;
              // Here the first series' alarms fill fixed slots, primary limits in slots 1 and 2
              // and Y2 limits in slots 3 and 4, whether or not that series is on the Y2 axis.
              if (d2Y.IsHighAlarm)
              {
                outputSeries.series1highalarm = d2Y.HighAlarm;
                outputSeries.series1highalarmname = d2Y.HighAlarmName;
              }
              if (d2Y.IsLowAlarm)
              {
                outputSeries.series1lowalarm = d2Y.LowAlarm;
                outputSeries.series1lowalarmname = d2Y.LowAlarmName;
              }
              if (d2Y.IsHighAlarm2)
              {
                outputSeries.series2highalarm = d2Y.HighAlarm2;
                outputSeries.series2highalarmname = d2Y.HighAlarmName2;
              }
              if (d2Y.IsLowAlarm2)
              {
                outputSeries.series2lowalarm = d2Y.LowAlarm2;
                outputSeries.series2lowalarmname = d2Y.LowAlarmName2;
              }
              if (d2Y.IsY2HighAlarm)
              {
                outputSeries.series3highalarm = d2Y.Y2HighAlarm;
                outputSeries.series3highalarmname = d2Y.Y2HighAlarmName;
              }
              if (d2Y.IsY2LowAlarm)
              {
                outputSeries.series3lowalarm = d2Y.Y2LowAlarm;
                outputSeries.series3lowalarmname = d2Y.Y2LowAlarmName;
              }
              if (d2Y.IsY2HighAlarm2)
              {
                outputSeries.series4highalarm = d2Y.Y2HighAlarm2;
                outputSeries.series4highalarmname = d2Y.Y2HighAlarmName2;
              }
              if (d2Y.IsY2LowAlarm2)
              {
                outputSeries.series4lowalarm = d2Y.Y2LowAlarm2;
                outputSeries.series4lowalarmname = d2Y.Y2LowAlarmName2;
              }
              break;
            // The other series give only a value and a name in this row; their alarms are not
            // included.
            case 2:
              outputSeries.series2 = d2Y.LineSeries.Points[fIndex].Y;
              outputSeries.series2name = d2Y.SeriesName;
              break;
            case 3:
              outputSeries.series3 = d2Y.LineSeries.Points[fIndex].Y;
              outputSeries.series3name = d2Y.SeriesName;
              break;
            case 4:
              outputSeries.series4 = d2Y.LineSeries.Points[fIndex].Y;
              outputSeries.series4name = d2Y.SeriesName;
              break;
            case 5:
              outputSeries.series5 = d2Y.LineSeries.Points[fIndex].Y;
              outputSeries.series5name = d2Y.SeriesName;
              break;
            case 6:
              outputSeries.series6 = d2Y.LineSeries.Points[fIndex].Y;
              outputSeries.series6name = d2Y.SeriesName;
              break;
          }
        }
        datasetlist.Add(outputSeries);
      }

      // Holds one row per sample in the window, or exactly one row when no sample fell inside it.
      return datasetlist;
    }
    

    /// <summary>
    /// Give the zoom from zoom start to zoom end return the record count between and including these points.
    /// </summary>
    public void CalculateZoomCount()
    {
      // With no series, or a first series that is not a DataSeries2Y, the previous m_zoomCount is
      // left as it was.
      if (DataList.Count == 0) return;
      DataSeries2Y series = DataList[0] as DataSeries2Y;
      if (series == null) return;
      // The count is kept in m_zoomCount rather than returned.
      m_zoomCount = 0;
      int count = series.LineSeries.Points.Count;
      for (int i = 0; i < count; ++i)
      {
        // Uses the same window rule as getDataSet, so both count the same samples; both ends are
        // inclusive. With m_frequency 0.5, Xmin 2 and Xmax 3 the count is 3 (X 2, 2.5 and 3).
        Point pt = new Point(i * m_frequency, series.LineSeries.Points[i].Y);
        //if point is left of left or right of right then abort loop
        if(pt.X > m_cs2Y.Xmax) return; 
        if (pt.X >= m_cs2Y.Xmin)
        {
          m_zoomCount++;
        }
      }
    }

    /// <summary>
    /// Add lines using lowest level method. Note Visibility (defined at the DataSeries level) determines whether the point is displayed.
    /// </summary>
    public override void AddVisualLines()
    {
      // Counts every series, hidden ones included, so a generated name always reflects the series'
      // position in the list.
      int index = 0;
      foreach (DataSeries2Y d in DataList)
      {
        DrawingContext dc;
        PathGeometry pathG;
        PathFigure myPathFigure;
        bool eventPoint;
        // A fresh pen per series, so each line, symbol and event ring uses that series' own stroke
        // brush and thickness.
        m_linePen = new Pen(d.LineSeries.Stroke, d.LineSeries.StrokeThickness);
        m_linePen.MiterLimit = 0.0;

        // The placeholder name is replaced with one based on list position: the third series
        // becomes DataSeries2.
        if (d.SeriesName == "Default Name")
        {
          d.SeriesName = "DataSeries" + index.ToString();
        }
        index++;

        d.AddLinePattern();
        // The visual is taken off the surface before it is added again, so repeated redraws leave
        // one copy of it there.
        m_cs2Y.DrawingSurface.DeleteVisual(d.VisualLine);
        m_cs2Y.DrawingSurface.AddVisual(d.VisualLine);
        // In WPF, RenderOpen replaces the visual's earlier content when the context is closed, so
        // each call fully redraws the series.
        dc = d.VisualLine.RenderOpen();
        try
        {
          // A hidden series is opened and closed with nothing drawn, which empties its visual; the
          // continue still runs the finally block.
          if (!d.Visible)
          {
            dc.Close();
            continue;
          }

          pathG = new PathGeometry();
          myPathFigure = new PathFigure();
          myPathFigure.IsClosed = false;
          eventPoint = false;
          // The first point inside the widened window becomes the path's start point and not a
          // segment.
          bool bFirst = true;
          int count = d.LineSeries.Points.Count;
          // The last three points added as segments, oldest in prevPoint3, used to skip points
          // that add nothing visible.
          Point prevPoint = new Point(0.0, 0.0);
          Point prevPoint2 = new Point(0.0, 0.0);
          Point prevPoint3 = new Point(0.0, 0.0);
          for (int i = 0; i < count; ++i)
          {
            eventPoint = false;
            Point pt = new Point(i * m_frequency, d.LineSeries.Points[i].Y);
            // Events must hold at least as many entries as there are points; a value that converts
            // to 1 marks an event sample.
            if (Convert.ToInt32(d.Events[i]) == 1) eventPoint = true;
            // The drawing range reaches five samples past each edge of the window, so the line
            // runs on to the plot edges rather than stopping at the nearest inside sample. With
            // m_frequency 0.5, Xmin 2 and Xmax 3 the drawn range is -0.5 to 5.5.
            double xmin = (m_cs2Y.Xmin) - (5 * m_frequency);
            double xmax = (m_cs2Y.Xmax) + (5 * m_frequency);
            //if point is left of left or right of right then abort loop
            if (pt.X > xmax) break; 
            if (pt.X >= xmin)
            {
              // Each series is scaled to the axis it belongs to.
              Point normalPoint = d.IsY2Data ? m_cs2Y.NormalizePoint2Y(pt) : m_cs2Y.NormalizePoint(pt);
              if (bFirst)
              {
                bFirst = false;
                // The start point can get an event ring but never a symbol dot, since symbols are
                // drawn only for added segments.
                myPathFigure.StartPoint = normalPoint;
                if (IsEvents)
                {
                  if (eventPoint) dc.DrawEllipse(d.LineSeries.Stroke, m_linePen, normalPoint, 5.0, 5.0);
                }
              }
              else
              {
                //don't add point if it lies on the previous points - this 'improves' logging performance
                if ((normalPoint.Y == prevPoint.Y || normalPoint.Y == prevPoint2.Y || normalPoint.Y == prevPoint3.Y) && Math.Abs(normalPoint.X - prevPoint3.X) < 1.0)
                {
                  // A point is skipped when its screen Y equals that of any of the last three
                  // added points and it lies less than 1 unit in X from the oldest of them. With
                  // points added at X 100.0, 100.3 and 100.6, all at Y 40, a point at X 100.9, Y
                  // 40 is skipped because 0.9 < 1. A skipped point still gets its event ring but
                  // does not enter the path or the history.
                  if (IsEvents)
                  {
                    if (eventPoint) dc.DrawEllipse(d.LineSeries.Stroke, m_linePen, normalPoint, 5.0, 5.0);
                  }
                  continue;
                }
                // The segment is stroked, so the path draws as one continuous line through every
                // point kept.
                myPathFigure.Segments.Add(new LineSegment(normalPoint, true));
                // The history shifts by one so the three newest added points are always the ones
                // compared.
                prevPoint3 = prevPoint2;
                prevPoint2 = prevPoint;
                prevPoint = normalPoint;
                if (IsSymbols)
                {
                  // Symbols are 2-unit-radius dots filled and outlined in the series colour.
                  dc.DrawEllipse(d.LineSeries.Stroke, m_linePen, normalPoint, 2.0, 2.0);
                }
                if (IsEvents)
                {
                  // Event samples get a larger 5-unit ring, so they stand out from the symbol
                  // dots.
                  if (eventPoint) dc.DrawEllipse(d.LineSeries.Stroke, m_linePen, normalPoint, 5.0, 5.0);
                }
              }
            }
          }

          // The whole series becomes a single figure drawn with one call instead of a shape per
          // segment.
          pathG.Figures.Add(myPathFigure);
          if (pathG.CanFreeze)
          {
            // In WPF a frozen geometry can no longer change, which lets it render without change
            // tracking.
            pathG.Freeze();
          }

          // No fill brush is given, so only the outline is stroked with the series pen.
          dc.DrawGeometry(null, m_linePen, pathG);
        }
        finally
        {
          // Disposing the context closes it, and in WPF closing is what commits the drawing to the
          // visual.
          if (dc != null) ((IDisposable)dc).Dispose();
        }
      }

    }


    /// <summary>
    /// AddLines using the polyline method.
    /// This is left intact since it may be useful for generating images - The VisualLines method 
    /// does not work when rendering images. Note that 'zoomcount' and 'filter' methods have not been implemented here.
    /// </summary>
    public override void AddLines()
    {
      // Counts only visible series, because hidden ones are skipped before the increment. If the
      // first series is hidden, the next visible one named "Default Name" becomes DataSeries0.
      int index = 0;
      foreach (DataSeries2Y d in DataList)
      {
        // Hidden series get no polyline, no symbols and no rename in this method.
        if(!d.Visible)
        {
          continue;
        }
        if (d.SeriesName == "Default Name")
        {
          d.SeriesName = "DataSeries" + index.ToString();
        }

        d.AddLinePattern();
        // Each call appends new shapes to the canvas; nothing here removes those from an earlier
        // call.
        Polyline polyLine = new Polyline();
        polyLine.Stroke = d.LineSeries.Stroke;
        polyLine.StrokeThickness = d.LineSeries.StrokeThickness;
        int count = d.LineSeries.Points.Count;
        // Every point is added, so j keeps pace with i; here the X window does not limit which
        // points are drawn.
        int j = 0;
        for (int i = 0; i < count; ++i)
        {
          Point pt = new Point(j * m_frequency, d.LineSeries.Points[i].Y);
          if(d.IsY2Data) polyLine.Points.Add(m_cs2Y.NormalizePoint2Y(pt));
          else polyLine.Points.Add(m_cs2Y.NormalizePoint(pt));
          // Each point's symbol goes on the canvas at the point's normalised position, taken back
          // from the polyline.
          d.Symbols.AddSymbol(m_cs2Y.ChartCanvas, polyLine.Points[j++]);
        }
        // Records the canvas child count just before the first visible polyline is added, which
        // becomes that polyline's index among the canvas children.
        if (index == 0) m_parent.DataStart = m_cs2Y.ChartCanvas.Children.Count;
        m_cs2Y.ChartCanvas.Children.Add(polyLine);
        index++;
      }

    }

    /// <summary>
    /// Add Alarms.
    /// </summary>
    public override void AddAlarms()
    {
      // One Line variable is reused for every alarm kind; each branch creates a new shape before
      // setting it.
      Line lowAlarmLine;
      foreach (DataSeries2Y d in DataList)
      {
        // An alarm is drawn only when its limit is enabled and also marked visible.
        if (d.IsLowAlarm && d.IsLowAlarmVisible)
        {
          lowAlarmLine = new Line();
          lowAlarmLine.Stroke = d.LowAlarmColor;
          lowAlarmLine.StrokeThickness = d.LowAlarmThickness;
          this.AddAlarmPattern(lowAlarmLine, d.LowAlarmPattern);
          // Primary-axis limits are placed with NormalizePoint, so they line up with series drawn
          // on the first Y axis.
          this.AddAlarmLine(lowAlarmLine, d.LowAlarm);
        }

        if (d.IsHighAlarm && d.IsHighAlarmVisible)
        {
          lowAlarmLine = new Line();
          lowAlarmLine.Stroke = d.HighAlarmColor;
          lowAlarmLine.StrokeThickness = d.HighAlarmThickness;
          this.AddAlarmPattern(lowAlarmLine, d.HighAlarmPattern);
          this.AddAlarmLine(lowAlarmLine, d.HighAlarm);
        }

        if (d.IsLowAlarm2 && d.IsLowAlarmVisible2)
        {
          lowAlarmLine = new Line();
          // Second-level primary alarms are always drawn in green; no colour property of the
          // series is read for them.
          lowAlarmLine.Stroke = Brushes.Green;
          lowAlarmLine.StrokeThickness = d.LowAlarmThickness2;
          this.AddAlarmPattern(lowAlarmLine, d.LowAlarmPattern2);
          this.AddAlarmLine(lowAlarmLine, d.LowAlarm2);
        }

        if (d.IsHighAlarm2 && d.IsHighAlarmVisible2)
        {
          lowAlarmLine = new Line();
          // Same as the second-level low alarm: fixed green colour, with the series' own thickness
          // and pattern.
          lowAlarmLine.Stroke = Brushes.Green;
          lowAlarmLine.StrokeThickness = d.HighAlarmThickness2;
          this.AddAlarmPattern(lowAlarmLine, d.HighAlarmPattern2);
          this.AddAlarmLine(lowAlarmLine, d.HighAlarm2);
        }

        // Y2 limits go through AddY2AlarmLine so they match the scale of series drawn on the
        // second axis.
        if (d.IsY2LowAlarm && d.IsY2LowAlarmVisible)
        {
          lowAlarmLine = new Line();
          lowAlarmLine.Stroke = d.Y2LowAlarmColor;
          lowAlarmLine.StrokeThickness = d.Y2LowAlarmThickness;
          this.AddAlarmPattern(lowAlarmLine, d.Y2LowAlarmPattern);
          this.AddY2AlarmLine(lowAlarmLine, d.Y2LowAlarm);
        }

        if (d.IsY2HighAlarm && d.IsY2HighAlarmVisible)
        {
          lowAlarmLine = new Line();
          lowAlarmLine.Stroke = d.Y2HighAlarmColor;
          lowAlarmLine.StrokeThickness = d.Y2HighAlarmThickness;
          this.AddAlarmPattern(lowAlarmLine, d.Y2HighAlarmPattern);
          this.AddY2AlarmLine(lowAlarmLine, d.Y2HighAlarm);
        }

        if (d.IsY2LowAlarm2 && d.IsY2LowAlarmVisible2)
        {
          lowAlarmLine = new Line();
          lowAlarmLine.Stroke = d.Y2LowAlarmColor2;
          lowAlarmLine.StrokeThickness = d.Y2LowAlarmThickness2;
          this.AddAlarmPattern(lowAlarmLine, d.Y2LowAlarmPattern2);   
          this.AddY2AlarmLine(lowAlarmLine, d.Y2LowAlarm2);
        }

        if (d.IsY2HighAlarm2 && d.IsY2HighAlarmVisible2)
        {
          lowAlarmLine = new Line();
          lowAlarmLine.Stroke = d.Y2HighAlarmColor2;
          lowAlarmLine.StrokeThickness = d.Y2HighAlarmThickness2;
          this.AddAlarmPattern(lowAlarmLine, d.Y2HighAlarmPattern2);
          this.AddY2AlarmLine(lowAlarmLine, d.Y2HighAlarm2);
        }
      }
    }

    /// <summary>
    /// Adds the alarm pattern.
    /// </summary>
    /// <param name="line">The line.</param>
    /// <param name="pattern">The pattern.</param>
    private void AddAlarmPattern(Line line, LinePatternEnum pattern)
    {
      // WPF dash lengths are multiples of the stroke thickness, so Dash at thickness 2 draws 14
      // units on and 6 off. Any pattern not listed leaves StrokeDashArray unset, which draws a
      // solid line.
      switch (pattern)
      {
        case LinePatternEnum.Dash:
          // Long dash: 7 on, 3 off.
          line.StrokeDashArray = new DoubleCollection(new Double[] { 7.0, 3.0 });
          break;
        case LinePatternEnum.Dash2:
          line.StrokeDashArray = new DoubleCollection(new Double[] { 5.0, 3.0 });
          break;
        case LinePatternEnum.Dot:
          // Dots: 1 on, 2 off.
          line.StrokeDashArray = new DoubleCollection(new Double[] { 1.0, 2.0 });
          break;
        case LinePatternEnum.DashDot:
          // Four values give a dash, a gap, a short dash and a gap before the pattern repeats.
          line.StrokeDashArray = new DoubleCollection(new Double[] { 7.0, 4.0, 2.0, 4.0 });
          break;
        case LinePatternEnum.DashDot2:
          line.StrokeDashArray = new DoubleCollection(new Double[] { 5.0, 4.0, 3.0, 4.0 });
          break;
      }
    }

    /// <summary>
    /// Adds the alarm line.
    /// </summary>
    /// <param name="line">The line.</param>
    /// <param name="value">The value.</param>
    private void AddAlarmLine(Line line, double value)
    {
      // Both ends sit at the alarm value, one at each edge of the current X window, so the line is
      // horizontal across the whole plot; each end is normalised on its own.
      line.X1 = m_cs2Y.NormalizePoint(new Point(m_cs2Y.Xmin, value)).X;
      line.Y1 = m_cs2Y.NormalizePoint(new Point(m_cs2Y.Xmin, value)).Y;
      line.X2 = m_cs2Y.NormalizePoint(new Point(m_cs2Y.Xmax, value)).X;
      line.Y2 = m_cs2Y.NormalizePoint(new Point(m_cs2Y.Xmax, value)).Y;
      // The line goes onto the chart canvas, not onto the drawing surface used by AddVisualLines.
      m_cs2Y.ChartCanvas.Children.Add(line);
    }

    /// <summary>
    /// Same as AddAlarmLine but scaled with NormalizePoint2Y, so the value is read on the second Y
    /// axis.
    /// </summary>
    private void AddY2AlarmLine(Line line, double value)
    {
      line.X1 = m_cs2Y.NormalizePoint2Y(new Point(m_cs2Y.Xmin, value)).X;
      line.Y1 = m_cs2Y.NormalizePoint2Y(new Point(m_cs2Y.Xmin, value)).Y;
      line.X2 = m_cs2Y.NormalizePoint2Y(new Point(m_cs2Y.Xmax, value)).X;
      line.Y2 = m_cs2Y.NormalizePoint2Y(new Point(m_cs2Y.Xmax, value)).Y;
      m_cs2Y.ChartCanvas.Children.Add(line);
    }

    /// <summary>
    /// Sets the filter.
    /// </summary>
    /// <param name="pointCount">The point count.</param>
    /// <returns></returns>
    private int CalculateFilter(int pointCount)
    {
      // Maps the visible sample count in m_zoomCount to a step size. Each threshold is a strict
      // greater-than: 12000 gives 11, exactly 5000 gives 3, 5001 gives 5, and 2000 or fewer gives
      // 1. The pointCount argument is not part of the mapping.
      int filterVal = 1;

      if (m_zoomCount > 50000) filterVal = 51;
      else if (m_zoomCount > 45000) filterVal = 45;
      else if (m_zoomCount > 40000) filterVal = 41;
      else if (m_zoomCount > 35000) filterVal = 35;
      else if (m_zoomCount > 30000) filterVal = 31;
      else if (m_zoomCount > 25000) filterVal = 25;
      else if (m_zoomCount > 20000) filterVal = 21;
      else if (m_zoomCount > 15000) filterVal = 15;
      else if (m_zoomCount > 10000) filterVal = 11;
      else if (m_zoomCount > 5000) filterVal = 5;
      else if (m_zoomCount > 3000) filterVal = 3;
      else if (m_zoomCount > 2000) filterVal = 2;

      // Always at least 1 and at most 51.
      return filterVal;
    }
  }
}
