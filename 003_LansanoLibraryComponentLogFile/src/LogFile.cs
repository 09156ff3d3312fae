/*
 * Reads a comma-separated logger export into memory. Load records the path and file name, then
 * ReadLogFile makes two passes. The first pass reads only the first line, to build the title and
 * note every "event" column. The second pass takes the first line without "null" as the header,
 * where InitialiseRecords splits columns into Y1 and Y2 by their unit in parentheses, and turns
 * each later line into a LogRecord, which reads those positions back through ILogFile. The first
 * data row supplies start time, alarms, serial number and decimal places; frequency and min/max
 * are derived only after a successful load.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Globalization;
using System.Threading;
using System.Linq;
using Lansano.Library.Component.ErrorLog;

namespace Lansano.Library.Component.LogFile
{
  public class LogFile : ILogFile
  {
  /// <summary>
  /// While false, ReadLogFile skips the user-calibrated title branch and builds the title from the
  /// first header cell alone.
  /// </summary>
  private bool showusercal = false;
    /// <summary>
    /// Number of data rows rejected in the current load; InitialiseFirstRecord lowers it again when
    /// it accepts an invalid first row.
    /// </summary>
    private int m_errors;
    IErrorLog m_errorLog = null;
    string m_filePath = "";
    string m_title = "";
    string m_fileName = "";
    List<string> m_columns = null;
    List<LogRecord> m_logRecords = null;
    double m_frequency = 0;
    bool m_isFahrenheit = false;
    bool m_isY2Axis = false;
    bool m_isSerialNumber = false;
    /// <summary>
    /// Header index of the "serial number" column, or -1 when the header has none.
    /// </summary>
    int m_serialNumberPos = 0;
    int m_serialNumber = 0;
    /// <summary>
    /// Column indexes of the channel 1 readings; InitialiseRecords always puts index 2 first.
    /// </summary>
    List<int> m_y1Pos;
    List<int> m_y2Pos;
    List<int> m_y1Events;
    List<int> m_y2Events;
    /// <summary>
    /// Ranges over all readings widened by any alarm thresholds found; CalculateMinMax sets them
    /// only after a load with records.
    /// </summary>
    double m_y1Min;
    double m_y1Max;
    double m_y2Min;
    double m_y2Max;

    string m_y1LowAlarmName = "";
    string m_y1HighAlarmName = "";
    double m_y1LowAlarm;
    double m_y1HighAlarm;

    string m_y1LowAlarmName2 = "";
    string m_y1HighAlarmName2 = "";
    double m_y1LowAlarm2;
    double m_y1HighAlarm2;

    string m_y2LowAlarmName = "";
    string m_y2HighAlarmName = "";
    double m_y2LowAlarm;
    double m_y2HighAlarm;

    string m_y2LowAlarmName2 = "";
    string m_y2HighAlarmName2 = "";
    double m_y2LowAlarm2;
    double m_y2HighAlarm2;

    /// <summary>
    /// Digits after the decimal point in the first reading of each channel, taken from the first
    /// data row.
    /// </summary>
    int m_y1NoDecimals = 0;
    int m_y2NoDecimals = 0;

    /// <summary>
    /// Timestamp of the first data row, or of the last valid row for m_endTime.
    /// </summary>
    DateTime m_startTime;
    DateTime m_endTime;
    bool m_isEventLogger = false;
    bool m_gotEvents = false;
    /// <summary>
    /// Set by FindEventColumn from the header; None means the file is not treated as an event
    /// logger.
    /// </summary>
    LogEventType m_logEventType = LogEventType.None;


    string m_errorMessage = "";
    string m_errorDetails = "";


    List<string> ILogFile.Columns
    {
      get
      {
        return this.m_columns;
      }
    }

    List<LogRecord> ILogFile.Records
    {
      get
      {
        return this.m_logRecords;
      }
    }

    int ILogFile.RecordCount
    {
      get
      {
        // Reports 0 rather than throwing if the list is null.
        return (this.m_logRecords != null) ? this.m_logRecords.Count : 0;
      }
    }

    double ILogFile.Frequency
    {
      get
      {
        return this.m_frequency;
      }
    }

    string ILogFile.FilePath
    {
      get
      {
        return this.m_filePath;
      }
    }

    string ILogFile.FileName
    {
      get
      {
        return this.m_fileName;
      }
    }

    bool ILogFile.IsEventLogger
    {
      get
      {
        return this.m_isEventLogger;
      }
    }

    bool ILogFile.gotEvents
    {
      get
      {
        return this.m_gotEvents;
      }
    }

    LogEventType ILogFile.EventType
    {
      get
      {
        return this.m_logEventType;
      }
    }

    bool ILogFile.IsFahrenheit
    {
      get
      {
        return this.m_isFahrenheit;
      }
    }

    bool ILogFile.IsY2Axis
    {
      get
      {
        return this.m_isY2Axis;
      }
    }

    bool ILogFile.IsSerialNumber
    {
      get
      {
        return this.m_isSerialNumber;
      }
    }

    List<int> ILogFile.Y1Positions
    {
      get
      {
        return this.m_y1Pos;
      }
    }

    List<int> ILogFile.Y1Events
    {
      get
      {
        return this.m_y1Events;
      }
    }

    List<int> ILogFile.Y2Positions
    {
      get
      {
        return this.m_y2Pos;
      }
    }

    List<int> ILogFile.Y2Events
    {
      get
      {
        return this.m_y2Events;
      }
    }

    string ILogFile.Y1LowAlarmName
    {
      get
      {
        return this.m_y1LowAlarmName;
      }
    }

    string ILogFile.Y1HighAlarmName
    {
      get
      {
        return this.m_y1HighAlarmName;
      }
    }

    string ILogFile.Y1LowAlarmName2
    {
      get
      {
        return this.m_y1LowAlarmName2;
      }
    }

    string ILogFile.Y1HighAlarmName2
    {
      get
      {
        return this.m_y1HighAlarmName2;
      }
    }

    string ILogFile.Y2LowAlarmName
    {
      get
      {
        return this.m_y2LowAlarmName;
      }
    }

    string ILogFile.Y2HighAlarmName
    {
      get
      {
        return this.m_y2HighAlarmName;
      }
    }

    string ILogFile.Y2LowAlarmName2
    {
      get
      {
        return this.m_y2LowAlarmName2;
      }
    }

    string ILogFile.Y2HighAlarmName2
    {
      get
      {
        return this.m_y2HighAlarmName2;
      }
    }

    double ILogFile.Y1LowAlarm
    {
      get
      {
        return this.m_y1LowAlarm;
      }
    }

    double ILogFile.Y1HighAlarm
    {
      get
      {
        return this.m_y1HighAlarm;
      }
    }

    double ILogFile.Y1LowAlarm2
    {
      get
      {
        return this.m_y1LowAlarm2;
      }
    }

    double ILogFile.Y1HighAlarm2
    {
      get
      {
        return this.m_y1HighAlarm2;
      }
    }

    double ILogFile.Y2LowAlarm
    {
      get
      {
        return this.m_y2LowAlarm;
      }
    }

    double ILogFile.Y2HighAlarm
    {
      get
      {
        return this.m_y2HighAlarm;
      }
    }

    double ILogFile.Y2LowAlarm2
    {
      get
      {
        return this.m_y2LowAlarm2;
      }
    }

    double ILogFile.Y2HighAlarm2
    {
      get
      {
        return this.m_y2HighAlarm2;
      }
    }

    double ILogFile.Y1Min
    {
      get
      {
        return this.m_y1Min;
      }
    }

    double ILogFile.Y1Max
    {
      get
      {
        return this.m_y1Max;
      }
    }

    double ILogFile.Y2Min
    {
      get
      {
        return this.m_y2Min;
      }
    }

    double ILogFile.Y2Max
    {
      get
      {
        return this.m_y2Max;
      }
    }

    int ILogFile.y1NoDecimals
    {
      get
      {
        return this.m_y1NoDecimals;
      }
      // Overrides the value InitialiseFirstRecord derived; the next Load may replace it.
      set { m_y1NoDecimals = value; }
    }

    int ILogFile.y2NoDecimals
    {
      get
      {
        return this.m_y2NoDecimals;
      }
    }

    DateTime ILogFile.StartTime
    {
      get
      {
        return this.m_startTime;
      }
    }

    DateTime ILogFile.EndTime
    {
      get
      {
        return this.m_endTime;
      }
    }

    /// <summary>
    /// Returns true only when at least one valid record was read. FileInfo is built outside
    /// ReadLogFile's try block, so an invalid path throws to the caller here.
    /// </summary>
    bool ILogFile.Load( string filePath )
    {
      m_filePath = filePath;
      FileInfo fi = new FileInfo( filePath );
      m_fileName = fi.Name;
      return ReadLogFile( filePath );
    }

    string ILogFile.Title
    {
      get
      {
        return this.m_title;
      }
      set { m_title = value; }
    }

    /// <summary>
    /// Returns the comma-split header only, without loading records; the list is empty if the file
    /// cannot be read.
    /// </summary>
    List<string> ILogFile.LoadColums( string filePath )
    {
      return ReadLogColumns( filePath );
    }

    string ILogFile.ErrorMessage
    {
      get
      {
        return this.m_errorMessage;
      }
    }

    string ILogFile.ErrorDetails
    {
      get
      {
        return this.m_errorDetails;
      }
    }

    /// <summary>
    /// The record list is created here because ReadLogFile clears it rather than replacing it.
    /// Without an error log, errors go to the console.
    /// </summary>
    public LogFile()
    {
      m_logRecords = new List<LogRecord>();
    }

    /// <summary>
    /// Errors found while loading are passed to errorLog.Error instead of the console.
    /// </summary>
    public LogFile( IErrorLog errorLog )
      : this()
    {
      m_errorLog = errorLog;
    }

    /// <summary>
    /// Get the log columns
    /// </summary>
    List<string> ReadLogColumns( string filePath )
    {
      // Lines containing "null" (case-sensitive) are skipped, the same rule ReadLogFile uses, so
      // both methods pick the same header line.
      List<string> columns = new List<string>();
      try
      {
        using ( StreamReader sr = new StreamReader( filePath ) )
        {
          string line;
          while ( ( line = sr.ReadLine() ) != null )
          {
            if ( !line.Contains( "null" ) )
            {
              columns = new List<string>( line.Split( new Char [] { ',' } ) );
              break;
            }
          }
        }
      }
      catch ( Exception ex )
      {
        // The exception is swallowed, and the caller gets the empty list.
        LogError( "Failed to get log columns: " + ex.Message );
      }
      return columns;
    }

    /// <summary>
    /// Open a log file
    /// </summary>
    bool ReadLogFile( string filePath )
    {
      // Stays false unless the load ends with at least one record.
      bool ret = false;
      CultureInfo currct = Thread.CurrentThread.CurrentCulture;
      // en-GB is set so DateTime.Parse and double parsing read day/month/year dates and '.'
      // decimals. The caller's culture is restored at the end, whether the load succeeds or fails.
      Thread.CurrentThread.CurrentCulture = new CultureInfo( "en-GB" );
      try
      {
        m_filePath = filePath;
        m_errorMessage = "";
        m_errors = 0;
        m_gotEvents = false;
        // Clearing the list stops a repeated Load from appending to the previous file's records.
        m_logRecords.Clear();

        List<int> eventpos = new List<int>();
        string line;
        using ( StreamReader sr = new StreamReader( filePath ) )
        {
          // The first pass looks only at the very first line, even if it contains "null".
          line = sr.ReadLine();
          if ( line != null )
          {
            // A value of 0 means "not found", so a user-calibrated column at index 0 is never
            // detected. Convert.ToByte throws for an index above 255, which fails the whole load.
            byte ch1pos = 0;
            byte ch2pos = 0;
            short cnt = -1;
            string[] cols = line.Split( new Char [] { ',' } );
            foreach ( string col in cols )
            {
              cnt++;
              if ( col.ToLower() == "ch1 user calibrated" || col.ToLower() == "user calibrated" )
              {
                ch1pos = Convert.ToByte( cnt );
              }
              else if ( col.ToLower() == "ch2 user calibrated" )
              {
                ch2pos = Convert.ToByte( cnt );
              }
              else if ( col.ToLower() == "event" )
              {
                // Every column named exactly "event" (any case) is collected in header order; the
                // same list goes to every LogRecord.
                eventpos.Add( cnt );
              }
            }

            // Only taken when showusercal is true; it reads the second line to find probe IDs in
            // the user-calibrated columns.
            if ( ( ch1pos > 0 || ch2pos > 0 ) && showusercal == true)
            {
              line = sr.ReadLine();
              string[] parts = line.Split( new Char [] { ',' } );
              // Bell characters (char 7) become spaces and trailing whitespace is trimmed.
              m_title = cols[0].Replace( (char)7, ' ' ).TrimEnd();
              if ( parts[ch1pos] != null && parts[ch1pos] != "" && ch1pos > 0 && parts[ch2pos] != null && parts[ch2pos] != "" && ch2pos > 0)
              {
                m_title += " - User Calibrated, CH1 Probe ID: " + parts[ch1pos] + ", CH2 Probe ID: " + parts[ch2pos];
              }

              else if ( parts[ch1pos] != null && parts[ch1pos] != "" && ch1pos > 0 )
              {
                m_title += " - User Calibrated, Probe ID: " + parts[ch1pos];
              }
              else if ( parts[ch2pos] != null && parts[ch2pos] != "" && ch2pos > 0 )
              {
                m_title += " - User Calibrated, Probe ID: " + parts[ch2pos];
              }
              else
              {
                m_title = cols[0] + " - User Calibrated";
              }
            }
            else
            {
              // The title always starts with a space in this branch.
              m_title = " " + cols[0].Replace( (char)7, ' ' ).TrimEnd(); // trim trailing spaces
            }

          }
        }

        // gotEvents only says the header has an "event" column, independent of the event type
        // found later.
        if ( eventpos.Count > 0 )
        {
          m_gotEvents = true;
        }

        // The second pass reopens the file with UTF-7 decoding and reads it from the start.
        using ( var sr = new StreamReader( filePath, Encoding.UTF7 ) )
        {
          bool first = true;
          bool isheader = true;
          while ( ( line = sr.ReadLine() ) != null )
          {
            // Any line containing "null" is skipped, whether it would be the header or a data row.
            if ( !line.Contains( "null" ) )
            {
              if ( isheader )
              {
                // InitialiseRecords must run before any LogRecord is built, because the LogRecord
                // constructor reads Y1Positions, Y2Positions and IsY2Axis from this object.
                m_columns = new List<string>( line.Split( new Char [] { ',' } ) );
                InitialiseRecords();
                isheader = false;
              }
              else
              {
                var parts = new List<string>( line.Split( new Char [] { ',' } ) );

                // Column 1 of each row is the timestamp, and the reading columns come from the
                // positions found in the header.
                LogRecord logRecord = new LogRecord( this, parts, eventpos );

                if ( logRecord.isvalid )
                {
                  // Only valid rows move EndTime, so it is the timestamp of the last valid row in
                  // file order.
                  m_endTime = DateTime.Parse( parts[1] );
                  m_logRecords.Add( logRecord );
                }
                else
                {
                  m_errors++;
                }
                // The first data row is used even if invalid. An exception thrown there, for
                // example from parsing an alarm cell, fails the whole load.
                if ( first )
                {
                  InitialiseFirstRecord( logRecord, parts );
                  first = false;
                }
              }
            }
          }
        }
        // Rejected rows do not fail the load; they only set ErrorMessage and ErrorDetails and log
        // a count.
        if ( m_errors > 0 )
        {
          m_errorMessage = "Invalid records found in log file";
          m_errorDetails = m_filePath + "\r\n";
          string msg = "file contains " + m_errors.ToString() + " invalid records";
          m_errorDetails += msg;
          LogError( msg );
        }
        // An empty or header-only file returns false with ErrorMessage left empty.
        ret = ( m_logRecords.Count > 0 ) ? true : false;
      }
      catch ( Exception ex )
      {
        m_errorMessage = "Failed to open log file";
        m_errorDetails = m_filePath + "\r\n";
        m_errorDetails += ex.Message;
        LogError( "Failed to open log file: " + ex.Message );
        // After a read failure RecordCount is 0 and FilePath is empty, while the title and alarm
        // fields keep whatever was set before the exception.
        m_logRecords.Clear();
        m_filePath = "";
      }
      // Frequency and min/max are recomputed only on success; after a failure they keep the
      // previous file's values.
      if ( ret == true )
      {
        CalculateFrequency();
        CalculateMinMax();
        if ( m_logEventType == LogEventType.Count )
        {
          // Example: with a 60 s frequency a start of 10:00:00 becomes 09:59:00. The cast drops
          // any fractional seconds.
          m_startTime -= new TimeSpan( 0, 0, (int)m_frequency );
        }
      }
      Thread.CurrentThread.CurrentCulture = currct;
      return ret;
    }

    /// <summary>
    /// Column 2 is always the first Y1 column, and its parenthesised unit decides the axes. A later
    /// column with the same unit (any case) joins Y1, one with a different unit joins Y2, and one
    /// without parentheses is ignored. Example: units "(°C)" at 2, "(%RH)" at 3 and "(°C)" at 4
    /// give Y1=[2,4] and Y2=[3]. A header with fewer than three columns throws here and fails the
    /// load.
    /// </summary>
    void InitialiseRecords()
    {
      m_y1Pos = new List<int>();
      m_y2Pos = new List<int>();
      m_isY2Axis = false;

      m_y1Pos.Add( 2 ); // first temp field is in position 2

      string axistype = "";
      string y1axis = GetAxisType( m_columns[2] );
      for ( int i = 3; i < m_columns.Count; i++ )
      {
        axistype = GetAxisType( m_columns[i] );
        if ( axistype != "" )
        {
          if ( axistype.ToLower() == y1axis.ToLower() )
          {
            m_y1Pos.Add( i );
          }
          else
          {
            m_y2Pos.Add( i );
            m_isY2Axis = true;
          }
        }
      }

      // The event type must be set before IsEventLogger is derived from it.
      FindEventColumn();

      m_isEventLogger = ( m_logEventType == LogEventType.None ) ? false : true;

      // fahrenheit if a column has (°f)
      int pos = GetFieldPosition( m_columns, "(°f)", false );
      m_isFahrenheit = ( pos == -1 ) ? false : true;

      // find serial number if present
      m_serialNumberPos = GetFieldPosition( m_columns, "serial number", true );
      m_isSerialNumber = ( m_serialNumberPos == -1 ) ? false : true;

    }

    /// <summary>
    /// Fills the values that come from the first data row: start time, alarm thresholds and names,
    /// serial number and decimal places. It can also accept an invalid first row for rising or
    /// falling event loggers. A cell that Double.Parse, Int32.Parse or DateTime.Parse rejects
    /// throws, and ReadLogFile then fails the load.
    /// </summary>
    void InitialiseFirstRecord( LogRecord record, List<string> parts )
    {
      bool isLowAlarm = false;
      bool isHighAlarm = false;
      int lowpos = -1;
      int highpos = -1;

      // The start time is taken even when this row failed validation.
      m_startTime = DateTime.Parse( parts[1] );

      int lastpos;
      // Exact match, so "Low Alarm" matches but "Low Alarm RH" does not. If "Low Alarm" sits at
      // columns 5 and 9, Y1LowAlarm comes from column 5 and Y1LowAlarm2 from column 9.
      int pos = GetFieldPosition( m_columns, "low alarm", true );
      if ( pos != -1 ) // channel 1
      {
        m_y1LowAlarmName = m_columns[pos];
        m_y1LowAlarm = Double.Parse( parts[pos] );
        isLowAlarm = true;
        lowpos = pos;
      }
      pos = GetFieldPosition( m_columns, "high alarm", true );
      if ( pos != -1 ) // channel 1
      {
        isHighAlarm = true;
        m_y1HighAlarmName = m_columns[pos];
        m_y1HighAlarm = Double.Parse( parts[pos] );
        highpos = pos;
      }
      // A "warning level" column is consulted only when there is no low or high alarm, and it is
      // stored as the low alarm.
      if ( !isLowAlarm && !isHighAlarm )
      {
        pos = GetFieldPosition( m_columns, "warning level", true );
        if ( pos != -1 ) // channel 1
        {
          m_y1LowAlarmName = m_columns[pos];
          m_y1LowAlarm = Double.Parse( parts[pos] );
        }
      }
      else
      {
        if ( isLowAlarm )
        {
          lastpos = GetLastFieldPosition( m_columns, "low alarm", true );
          if ( lastpos != -1 && lastpos != lowpos ) // channel 1
          {
            m_y1LowAlarmName2 = m_columns[lastpos];
            m_y1LowAlarm2 = Double.Parse( parts[lastpos] );
          }
        }
        if ( isHighAlarm )
        {
          lastpos = GetLastFieldPosition( m_columns, "high alarm", true );
          if ( lastpos != -1 && lastpos != highpos ) // channel 1
          {
            m_y1HighAlarmName2 = m_columns[lastpos];
            m_y1HighAlarm2 = Double.Parse( parts[lastpos] );
          }
        }
      }

      // Resets the flags so channel 2 is judged independently of channel 1.
      isLowAlarm = false;
      isHighAlarm = false;
      lowpos = -1;
      highpos = -1;

      // Channel 2 thresholds come only from columns named exactly "low alarm rh" / "high alarm
      // rh"; first and last matches give the two thresholds, as for channel 1.
      pos = GetFieldPosition( m_columns, "low alarm rh", true );
      if ( pos != -1 ) // channel 2
      {
        isLowAlarm = true;
        m_y2LowAlarmName = m_columns[pos];
        m_y2LowAlarm = Double.Parse( parts[pos] );
        lowpos = pos;
      }
      pos = GetFieldPosition( m_columns, "high alarm rh", true );
      if ( pos != -1 ) // channel 2
      {
        isHighAlarm = true;
        m_y2HighAlarmName = m_columns[pos];
        m_y2HighAlarm = Double.Parse( parts[pos] );
        highpos = pos;
      }
      if ( isLowAlarm )
      {
        lastpos = GetLastFieldPosition( m_columns, "low alarm rh", true );
        if ( lastpos != -1 && lastpos != lowpos ) // channel 2
        {
          m_y2LowAlarmName2 = m_columns[lastpos];
          m_y2LowAlarm2 = Double.Parse( parts[lastpos] );
        }
      }
      if ( isHighAlarm )
      {
        lastpos = GetLastFieldPosition( m_columns, "high alarm rh", true );
        if ( lastpos != -1 && lastpos != highpos ) // channel 2
        {
          m_y2HighAlarmName2 = m_columns[lastpos];
          m_y2HighAlarm2 = Double.Parse( parts[lastpos] );
        }
      }

      // serial number
      if ( m_isSerialNumber && parts.Count > m_serialNumberPos )
      {
        m_serialNumber = Int32.Parse( parts[m_serialNumberPos] );
      }
      else
      {
        m_isSerialNumber = false;
      }


      // Finds the earliest cell in the row whose numeric value equals the first Y1 reading, which
      // may come before the Y1 column, and counts its digits after '.'. Example: "21.50" gives 2,
      // "21" gives 0. Cells that do not convert throw and are skipped by the empty catch. If no
      // reading was parsed the default is 2.
      if ( record.y1List != null )
      {
        if ( record.y1List.Count > 0 )
        {
          for ( int i = 0; i < parts.Count; i++ )
          {
            try
            {
              if ( Convert.ToDouble( parts[i] ) == record.y1List[0] )
              {
                string[] bits = parts[i].Split( new Char[] { '.' } );
                if ( bits.Length > 1 )
                {
                  m_y1NoDecimals = bits[1].Length;
                }
                else
                {
                  m_y1NoDecimals = 0;
                }
                break;
              }
            }
            catch
            {
            }
          }
        }
        else
        {
          m_y1NoDecimals = 2;
        }
      }
      // Same rule for channel 2; y2List is null when the file has no Y2 axis, so this is skipped.
      if ( record.y2List != null )
      {
        if ( record.y2List.Count > 0 )
        {
          for ( int i = 0; i < parts.Count; i++ )
          {
            try
            {
              if ( Convert.ToDouble( parts[i] ) == record.y2List[0] )
              {
                string[] bits = parts[i].Split( new Char[] { '.' } );
                if ( bits.Length > 1 )
                {
                  m_y2NoDecimals = bits[1].Length;
                }
                else
                {
                  m_y2NoDecimals = 0;
                }
                break;
              }
            }
            catch
            {
            }
          }
        }
        else
        {
          m_y2NoDecimals = 2;
        }
      }

      // For rising or falling event loggers, an invalid first row is kept. -1 is appended to its
      // readings, it is marked valid, it is taken off the error count and added; since no valid
      // row precedes it, it becomes record 0. The list is shared with the struct copy, so the -1
      // is stored in the added record.
      if ( record.isvalid == false && m_isEventLogger && ( m_logEventType == LogEventType.Rising || m_logEventType == LogEventType.Falling ) )
      {
        record.y1List.Add( -1 );
        record.isvalid = true;
        m_errors--;
        m_logRecords.Add( record );
      }
    }

    /// <summary>
    /// Returns the text from the first "(" to the first ")" inclusive, for example "Temp (°C)"
    /// gives "(°C)". It returns "" when either bracket is missing or ")" comes first.
    /// </summary>
    string GetAxisType( string column )
    {
      string axistype = "";
      try
      {
        int pos2 = -1;
        int pos1 = column.IndexOf( "(" );
        if ( pos1 != -1 )
        {
          pos2 = column.IndexOf( ")" );
          if ( pos2 != -1 && pos2 > pos1 )
          {
            axistype = column.Substring( pos1, pos2 + 1 - pos1 );
          }
        }
      }
      catch ( Exception )
      {
      }
      return axistype;
    }

    /// <summary>
    /// Lowercases each column and strips spaces from both sides, but does not lowercase field, so
    /// callers pass lowercase. equals selects exact matching, otherwise substring matching. First
    /// throws when nothing matches, which the catch turns into -1.
    /// </summary>
    int GetFieldPosition( List<string> columns, string field, bool equals )
    {
      int pos = -1;
      try
      {
        if ( equals )
        {
          pos = columns.Select( ( item, i ) => new { Item = item, Index = i } ).First( x => x.Item.ToLower().Replace( " ", "" ) == field.Replace( " ", "" ) ).Index;
        }
        else
        {
          pos = columns.Select( ( item, i ) => new { Item = item, Index = i } ).First( x => x.Item.ToLower().Replace( " ", "" ).Contains( field.Replace( " ", "" ) ) ).Index;
        }
      }
      catch ( Exception )
      {
      }
      return pos;
    }

    /// <summary>
    /// Same matching as GetFieldPosition but returns the last match, so comparing it with the first
    /// match shows whether a second threshold column exists.
    /// </summary>
    int GetLastFieldPosition( List<string> columns, string field, bool equals )
    {
      int pos = -1;
      try
      {
        if ( equals )
        {
          pos = columns.Select( ( item, i ) => new { Item = item, Index = i } ).Last( x => x.Item.ToLower().Replace( " ", "" ) == field.Replace( " ", "" ) ).Index;
        }
        else
        {
          pos = columns.Select( ( item, i ) => new { Item = item, Index = i } ).Last( x => x.Item.ToLower().Replace( " ", "" ).Contains( field.Replace( " ", "" ) ) ).Index;
        }
      }
      catch ( Exception )
      {
      }
      return pos;
    }

    /// <summary>
    /// Seconds between the first two records, for example 10:00:00 and 10:05:00 give 300. With only
    /// one record it is set to 1.
    /// </summary>
    void CalculateFrequency()
    {
      try
      {
        if ( m_logRecords.Count > 1 )
        {
          DateTime dt1 = m_logRecords.Take( 1 ).Single().dt;
          DateTime dt2 = m_logRecords.Skip( 1 ).Take( 1 ).Single().dt;

          TimeSpan ts = dt2 - dt1;
          m_frequency = ts.TotalSeconds;
        }
        else
        {
          m_frequency = 1; // fudge!
        }
      }
      catch ( Exception ex )
      {
        LogError( "Failed to calculate log frequency: " + ex.Message );
      }
    }

    /// <summary>
    /// Minimums start at 9999.9 and maximums at -9999.9, and each record's readings then narrow
    /// them. Y2 is scanned only when the file has a Y2 axis, because y2List is null otherwise.
    /// </summary>
    void CalculateMinMax()
    {
      try
      {
        m_y1Min = 9999.9;
        m_y2Min = 9999.9;
        m_y1Max = -9999.9;
        m_y2Max = -9999.9;
        double min;
        double max;
        foreach ( LogRecord logRecord in m_logRecords )
        {
          min = logRecord.y1List.Min();
          if ( min < m_y1Min ) m_y1Min = min;
          max = logRecord.y1List.Max();
          if ( max > m_y1Max ) m_y1Max = max;

          if ( m_isY2Axis )
          {
            min = logRecord.y2List.Min();
            if ( min < m_y2Min ) m_y2Min = min;
            max = logRecord.y2List.Max();
            if ( max > m_y2Max ) m_y2Max = max;
          }
        }

        // low and high alarm must also be included in min/max...
        if ( m_y1LowAlarmName.Length > 0 )
        {
          if ( m_y1LowAlarm < m_y1Min ) m_y1Min = m_y1LowAlarm;
          if ( m_y1LowAlarm > m_y1Max ) m_y1Max = m_y1LowAlarm;
        }
        if ( m_y1LowAlarmName2.Length > 0 )
        {
          if ( m_y1LowAlarm2 < m_y1Min ) m_y1Min = m_y1LowAlarm2;
          if ( m_y1LowAlarm2 > m_y1Max ) m_y1Max = m_y1LowAlarm2;
        }
        if ( m_y1HighAlarmName.Length > 0 )
        {
          if ( m_y1HighAlarm < m_y1Min ) m_y1Min = m_y1HighAlarm;
          if ( m_y1HighAlarm > m_y1Max ) m_y1Max = m_y1HighAlarm;
        }
        if ( m_y1HighAlarmName2.Length > 0 )
        {
          if ( m_y1HighAlarm2 < m_y1Min ) m_y1Min = m_y1HighAlarm2;
          if ( m_y1HighAlarm2 > m_y1Max ) m_y1Max = m_y1HighAlarm2;
        }

        // channel 2
        if ( m_y2LowAlarmName.Length > 0 )
        {
          if ( m_y2LowAlarm < m_y2Min ) m_y2Min = m_y2LowAlarm;
          if ( m_y2LowAlarm > m_y2Max ) m_y2Max = m_y2LowAlarm;
        }
        if ( m_y2LowAlarmName2.Length > 0 )
        {
          if ( m_y2LowAlarm2 < m_y2Min ) m_y2Min = m_y2LowAlarm2;
          if ( m_y2LowAlarm2 > m_y2Max ) m_y2Max = m_y2LowAlarm2;
        }
        if ( m_y2HighAlarmName.Length > 0 )
        {
          if ( m_y2HighAlarm < m_y2Min ) m_y2Min = m_y2HighAlarm;
          if ( m_y2HighAlarm > m_y2Max ) m_y2Max = m_y2HighAlarm;
        }
        if ( m_y2HighAlarmName2.Length > 0 )
        {
          if ( m_y2HighAlarm2 < m_y2Min ) m_y2Min = m_y2HighAlarm2;
          if ( m_y2HighAlarm2 > m_y2Max ) m_y2Max = m_y2HighAlarm2;
        }
      }
      catch ( Exception ex )
      {
        LogError( "Failed to calculate min/max values: " + ex.Message );
      }
    }

    /// <summary>
    /// Sends the message to the injected error log, or to the console when there is none.
    /// </summary>
    void LogError( string message )
    {
      if ( m_errorLog != null )
      {
        m_errorLog.Error( message );
      }
      else
      {
        Console.WriteLine( message );
      }
    }

    /// <summary>
    /// Checks in priority order falling, rising, state, then "count per", using substring matches
    /// on the headers; the first type found wins, for example "Door (Rising)" gives Rising.
    /// </summary>
    LogEventType FindEventColumn()
    {
      m_logEventType = LogEventType.None;
      if ( GetFieldPosition( m_columns, "(falling)", false ) != -1 )
      {
        m_logEventType = LogEventType.Falling;
      }
      else if ( GetFieldPosition( m_columns, "(rising)", false ) != -1 )
      {
        m_logEventType = LogEventType.Rising;
      }
      else if ( GetFieldPosition( m_columns, "(state)", false ) != -1 )
      {
        m_logEventType = LogEventType.State;
      }
      else if ( GetFieldPosition( m_columns, "(count per)", false ) != -1 )
      {
        m_logEventType = LogEventType.Count;
      }
      return m_logEventType;
    }

  }

  /// <summary>
  /// One parsed data row. The list fields are references, so copies of the struct share the same
  /// lists.
  /// </summary>
  public struct LogRecord
  {
    public bool isvalid;
    public DateTime dt;
    public List<double> y1List;
    public List<double> y2List;
    public List<int> y1Events;
    public List<int> y2Events;
    /// <summary>
    /// y2List is null without a Y2 axis, and dt stays 1970-01-01 if the timestamp fails to parse.
    /// </summary>
    public LogRecord( ILogFile logFile, List<string> parts, List<int> eventpos )
    {
      isvalid = true;
      int i;

      y1List = new List<double>();
      y2List = logFile.IsY2Axis ? new List<double>() : null;
      dt = new DateTime( 1970, 01, 01, 00, 00, 00, 000 );
      y1Events = new List<int>();
      y2Events = new List<int>();

      i = 0;
      try
      {
        // A bad or missing timestamp throws, which the catch turns into an invalid record.
        dt = DateTime.Parse( parts[1] );

        int pos;
        double meas;
        bool hasevent;
        int evpos;
        // Each reading is paired with the first event column after it and before the next Y1
        // column; for the last Y1 column, any event column after it counts. Example: Y1 at [2,4]
        // and events at [3,5] pair 2 with 3 and 4 with 5. Without a match the event is 0. After
        // i++, i indexes the next Y1 position.
        foreach ( int ypos in logFile.Y1Positions )
        {
          pos = ypos;
          i++;
          // An unparseable reading marks the whole row invalid but parsing continues, and no event
          // entry is added for it.
          if ( double.TryParse( parts[pos], out meas ) )
          {
            hasevent = false;
            y1List.Add( meas );
            // get event status
            foreach ( int eventpos_ in eventpos )
            {
              evpos = eventpos_;
              if ( i < logFile.Y1Positions.Count )
              {
                if ( evpos > pos && evpos < logFile.Y1Positions[i] )
                {
                  // A non-integer event cell throws, so the whole row is marked invalid.
                  y1Events.Add( (int)Convert.ToInt16( parts[evpos] ) );
                  hasevent = true;
                  break;
                }
              }
              else
              {
                if ( evpos > pos )
                {
                  y1Events.Add( (int)Convert.ToInt16( parts[evpos] ) );
                  hasevent = true;
                  break;
                }
              }
            }
            if ( !hasevent )
              y1Events.Add( 0 );
          }
          else isvalid = false;
        }
        // i is reset so it again points at the next position, now within Y2Positions.
        i = 0;
        if ( logFile.IsY2Axis )
        {
          foreach ( int ypos in logFile.Y2Positions )
          {
            pos = ypos;
            i++;
            if ( double.TryParse( parts[pos], out meas ) )
            {
              hasevent = false;
              y2List.Add( meas );
              // get event status
              foreach ( int eventpos_ in eventpos )
              {
                evpos = eventpos_;
                if ( i < logFile.Y2Positions.Count )
                {
                  if ( evpos > pos && evpos < logFile.Y2Positions[i] )
                  {
                    y2Events.Add( (int)Convert.ToInt16( parts[evpos] ) );
                    hasevent = true;
                    break;
                  }
                }
                else
                {
                  if ( evpos > pos )
                  {
                    y2Events.Add( (int)Convert.ToInt16( parts[evpos] ) );
                    hasevent=true;
                    break;
                  }
                }
              }
              if ( !hasevent )
                y2Events.Add( 0 );
            }
            else isvalid = false;
          }
        }
      }
      catch ( Exception )
      {
        // Any exception, such as a missing column or a bad event value, makes the row invalid;
        // values added before it remain in the lists.
        isvalid = false;
      }
    }
  }
}
