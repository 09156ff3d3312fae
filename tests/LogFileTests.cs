/*
 * Checks that LogFile reads the CSV exports: a title line naming the columns, then numbered
 * records with a date and time and the readings. Each test writes its text to a new temporary file
 * and loads it through ILogFile, so no test depends on another's files. The asserts show how
 * column headers pick the axes (°C columns for Y1, %RH for Y2), how Event and Input columns mark
 * event data, how bad records are counted or kept, and how alarms widen the axis ranges.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Lansano.Library.Component.ErrorLog;
using Lansano.Library.Component.LogFile;
using Xunit;

public class LogFileTests
{
  static string Write( string text, Encoding enc = null )
  {
    // A new GUID name for every call keeps files from different tests apart.
    string path = Path.Combine( Path.GetTempPath(), Guid.NewGuid().ToString( "N" ) + ".txt" );
    // Without an encoding the file is written as UTF-8 with no byte order mark, so the ° in
    // headers takes two bytes.
    File.WriteAllText( path, text, enc ?? new UTF8Encoding( false ) );
    return path;
  }

  static ILogFile Load( string text, Encoding enc = null )
  {
    ILogFile lf = new LogFile( new ErrorLog() );
    // The load's error text becomes the assert message, so a failed load shows why.
    Assert.True( lf.Load( Write( text, enc ) ), lf.ErrorMessage + lf.ErrorDetails );
    return lf;
  }

  [Fact]
  public void Load_ReadsTitleColumnsRecordsAlarmsAndRanges()
  {
    ILogFile lf = Load(
      "Fridge,Time,Temperature (°C),Humidity (%RH),Low Alarm,High Alarm,Low Alarm,High Alarm,Low Alarm rh,High Alarm rh,Serial Number\r\n" +
      "1,13/12/2026 10:00:00,21.50,40.5,2,30,1,35,10,90,1234\r\n" +
      "2,13/12/2026 10:05:00,22.25,41.0,9,9,9,9,9,9,1234\r\n" +
      "3,13/12/2026 10:10:00,bad,41.0,9,9,9,9,9,9,1234\r\n" +
      "4,13/12/2026 10:15:00,23.00,42.0,9,9,9,9,9,9,1234\r\n" );

    // The title keeps a space before the first header field's text, as the assert shows.
    Assert.Equal( " Fridge", lf.Title );
    Assert.Equal( 11, lf.Columns.Count );
    Assert.Equal( new List<int> { 2 }, lf.Y1Positions );
    Assert.Equal( new List<int> { 3 }, lf.Y2Positions );
    Assert.True( lf.IsY2Axis );
    Assert.False( lf.IsFahrenheit );
    Assert.True( lf.IsSerialNumber );
    Assert.False( lf.IsEventLogger );
    // Four records are written but the third has "bad" as its temperature, so three are kept and
    // the error text reports one invalid record.
    Assert.Equal( 3, lf.RecordCount );
    Assert.Equal( 22.25, lf.Records[1].y1List[0] );
    Assert.Equal( 41.0, lf.Records[1].y2List[0] );
    // Decimals follow the written text: 21.50 gives 2 for Y1 and 40.5 gives 1 for Y2.
    Assert.Equal( 2, lf.y1NoDecimals );
    Assert.Equal( 1, lf.y2NoDecimals );
    Assert.Equal( new DateTime( 2026, 12, 13, 10, 0, 0 ), lf.StartTime );
    Assert.Equal( new DateTime( 2026, 12, 13, 10, 15, 0 ), lf.EndTime );
    // 300 seconds is the gap between the first two records, 10:00:00 to 10:05:00.
    Assert.Equal( 300, lf.Frequency );
    Assert.Equal( "Low Alarm", lf.Y1LowAlarmName );
    // The alarm limits come from the first record only; the 9s in later records are not used.
    Assert.Equal( 2, lf.Y1LowAlarm );
    Assert.Equal( 30, lf.Y1HighAlarm );
    Assert.Equal( 1, lf.Y1LowAlarm2 );
    Assert.Equal( 35, lf.Y1HighAlarm2 );
    Assert.Equal( 10, lf.Y2LowAlarm );
    Assert.Equal( 90, lf.Y2HighAlarm );
    // alarms widen the ranges worked out from the readings
    Assert.Equal( 1, lf.Y1Min );
    Assert.Equal( 35, lf.Y1Max );
    Assert.Equal( 10, lf.Y2Min );
    Assert.Equal( 90, lf.Y2Max );
    Assert.Equal( "Invalid records found in log file", lf.ErrorMessage );
    Assert.Contains( "file contains 1 invalid records", lf.ErrorDetails );
  }

  [Fact]
  public void Load_SingleByteDegreeFMarksFahrenheit()
  {
    // Code page 28591 writes the ° as a single byte, unlike the two-byte UTF-8 default of Write.
    ILogFile lf = Load( "Oven,Time,Temperature (\u00b0F)\r\n1,13/12/2026 10:00:00,70.5\r\n", Encoding.GetEncoding( 28591 ) );
    Assert.True( lf.IsFahrenheit );
    Assert.False( lf.IsY2Axis );
    // With a single record there is no gap to measure and the frequency comes out as 1.
    Assert.Equal( 1, lf.Frequency );
  }

  [Fact]
  public void Load_UnreadableFileFailsWithEmptyPathAndLoggedMessage()
  {
    string missing = Path.Combine( Path.GetTempPath(), Guid.NewGuid().ToString( "N" ), "none.txt" );
    ILogFile lf = new LogFile( new ErrorLog() );
    Assert.False( lf.Load( missing ) );
    Assert.Equal( "", lf.FilePath );
    Assert.Equal( "Failed to open log file", lf.ErrorMessage );
    Assert.StartsWith( missing, lf.ErrorDetails );
    // The failure is also written to error.log under the local application data folder, and the
    // test reads the last line of that file.
    string log = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData ), "ErrorLog", "error.log" );
    Assert.Contains( "Failed to open log file: ", File.ReadAllLines( log ).Last() );
  }

  [Fact]
  public void ReloadWithoutSecondAxisOrEventsClearsBoth()
  {
    ILogFile lf = Load( "A,Time,T (°C),Humidity (%RH),Event\r\n1,13/12/2026 10:00:00,5,40,1\r\n" );
    Assert.True( lf.IsY2Axis && lf.gotEvents );
    // A second Load on the same object must drop the second axis and events of the first file; 9
    // is the higher of the new readings 7 and 9.
    Assert.True( lf.Load( Write( "B,Time,T (°C)\r\n1,13/12/2026 10:00:00,7\r\n2,13/12/2026 10:01:00,9\r\n" ) ) );
    Assert.False( lf.IsY2Axis );
    Assert.False( lf.gotEvents );
    Assert.Empty( lf.Y2Positions );
    Assert.Equal( 9, lf.Y1Max );
  }

  [Fact]
  public void LoadColums_ReturnsFirstLineWithoutNull()
  {
    ILogFile lf = new LogFile( new ErrorLog() );
    string path = Write( "null,null\r\nA,Time,Temp (°C)\r\n1,13/12/2026 10:00:00,1\r\n" );
    // The first line contains null and is skipped; the column names come from the next line, and
    // no records are loaded.
    Assert.Equal( new List<string> { "A", "Time", "Temp (°C)" }, lf.LoadColums( path ) );
    Assert.Equal( 0, lf.RecordCount );
  }

  [Theory]
  [InlineData( "Input (Falling)", LogEventType.Falling )]
  [InlineData( "Input (Rising)", LogEventType.Rising )]
  [InlineData( "Input (State)", LogEventType.State )]
  [InlineData( "Input (Count Per)", LogEventType.Count )]
  public void EventTypeComesFromTheTaggedColumn( string column, LogEventType expected )
  {
    // The readings are 90 seconds apart, 10:00:00 then 10:01:30.
    ILogFile lf = Load( "E," + "Time," + column + "\r\n1,13/12/2026 10:00:00,1\r\n2,13/12/2026 10:01:30,0\r\n" );
    Assert.Equal( expected, lf.EventType );
    Assert.True( lf.IsEventLogger );
    // count loggers start one interval earlier
    DateTime start = new DateTime( 2026, 12, 13, 10, 0, 0 );
    Assert.Equal( expected == LogEventType.Count ? start.AddSeconds( -90 ) : start, lf.StartTime );
  }

  [Fact]
  public void EachReadingTakesTheEventColumnBeforeTheNextReading()
  {
    ILogFile lf = Load( "E,Time,T1 (°C),Event,T2 (°C)\r\n1,13/12/2026 10:00:00,1.5,1,2.5\r\n" );
    Assert.True( lf.gotEvents );
    Assert.Equal( new List<int> { 2, 4 }, lf.Y1Positions );
    // T1 takes the Event column that follows it, value 1, while T2 has none before the line ends
    // and gets 0.
    Assert.Equal( new List<int> { 1, 0 }, lf.Records[0].y1Events );
  }

  [Fact]
  public void InvalidFirstRecordIsKeptForRisingLoggersOnly()
  {
    // The unreadable first value of a rising logger becomes -1 and no error is reported; a state
    // logger drops the record and reports it.
    ILogFile rising = Load( "E,Time,Input (Rising)\r\n1,13/12/2026 10:00:00,x\r\n2,13/12/2026 10:01:00,1\r\n" );
    Assert.Equal( 2, rising.RecordCount );
    Assert.Equal( -1, rising.Records[0].y1List[0] );
    Assert.Equal( "", rising.ErrorMessage );

    ILogFile state = Load( "E,Time,Input (State)\r\n1,13/12/2026 10:00:00,x\r\n2,13/12/2026 10:01:00,1\r\n" );
    Assert.Equal( 1, state.RecordCount );
    Assert.Equal( "Invalid records found in log file", state.ErrorMessage );
  }
}
