/*
 * Declares the contract for a comma-separated logger file once it is in memory. It covers the
 * file's identity, its header columns and parsed records, and the column indexes of the channel 1
 * (Y1) and channel 2 (Y2) readings. It also exposes alarm thresholds, value ranges, decimal places
 * and the time span, along with Load and LoadColums to fill them and ErrorMessage/ErrorDetails to
 * describe a failed load.
 */
using System;
using System.Collections.Generic;

namespace Lansano.Library.Component.LogFile
{
  /// <summary>
  /// LogFile.FindEventColumn picks one of these from header text; Count also makes a load move
  /// StartTime back by one sampling period.
  /// </summary>
  public enum LogEventType
  {
    None,
    State,
    Rising,
    Falling,
    Count
  }

  public interface ILogFile
  {
    string FilePath { get; }
    string FileName { get; }
    string Title { get; set; }
    List<string> Columns { get; }
    List<LogRecord> Records { get; }
    int RecordCount { get; }
    double Frequency { get; }
    bool IsEventLogger { get; }
    LogEventType EventType { get; }
    bool IsFahrenheit { get; }
    bool IsY2Axis { get; }
    bool gotEvents { get; }
    bool IsSerialNumber { get; }
    List<int> Y1Positions { get; }
    List<int> Y2Positions { get; }
    List<int> Y1Events { get; }
    List<int> Y2Events { get; }
    string Y1LowAlarmName { get; }
    string Y1HighAlarmName { get; }
    double Y1LowAlarm { get; }
    double Y1HighAlarm { get; }
    string Y1LowAlarmName2 { get; }
    string Y1HighAlarmName2 { get; }
    double Y1LowAlarm2 { get; }
    double Y1HighAlarm2 { get; }
    string Y2LowAlarmName { get; }
    string Y2HighAlarmName { get; }
    double Y2LowAlarm { get; }
    double Y2HighAlarm { get; }
    string Y2LowAlarmName2 { get; }
    string Y2HighAlarmName2 { get; }
    double Y2LowAlarm2 { get; }
    double Y2HighAlarm2 { get; }
    double Y1Min { get; }// only set when log file is loaded
    double Y1Max { get; }// only set when log file is loaded
    double Y2Min { get; }
    double Y2Max { get; }
    /// <summary>
    /// Settable so a caller can change the display precision, but a later Load may overwrite it.
    /// </summary>
    int y1NoDecimals { get; set; }
    int y2NoDecimals { get; }
    DateTime StartTime { get; }
    DateTime EndTime { get; }
    bool Load( string filePath );
    List<string> LoadColums( string filePath );
    string ErrorMessage { get; }
    string ErrorDetails { get; }
  }
}
