/*
 * Drives the listener of the one shared running program with the SensorStandIn Sensor, which sends
 * a reading, alarm or battery message for a MAC address and hands back the reply bytes, or null
 * when no reply comes within the given milliseconds. Each test registers its own sensor id and MAC
 * through AddSensor, so tests sharing the program don't touch each other's rows or data files.
 * Results are checked in three places: the reply bytes, the sensors row read through Scalar, and
 * the sensorN.wdf data file beside the program. The row and file can change after the reply has
 * arrived, so checks made after a send wait in Until instead of asserting at once.
 */
extern alias wifith;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SensorStandIn;
using wifith::WiFi_TH;
using Xunit;
using static ProgramFixture;

[Collection( "program" )]
public class ListenerTests
{
  readonly ProgramFixture program;

  public ListenerTests( ProgramFixture program )
  {
    this.program = program;
  }

  /// <summary>
  /// Works out to 0x02 | 72 = 0x4A, the same status SensorListTests passes as a literal; the tests
  /// expect the battery column to be ten times the field from bit 3 up, so 9 &lt;&lt; 3 gives 90
  /// here and 12 &lt;&lt; 3 gives 120 below.
  /// </summary>
  const uint ProbeOkBattery90 = 0x02 | ( 9 << 3 );

  static string[] DataLines( int id )
  {
    // Skip(1) drops the file's first line, so an empty result means the file holds no readings.
    return File.ReadAllLines( Path.Combine( Application.StartupPath, "sensor" + id + ".wdf" ) ).Skip( 1 ).ToArray();
  }

  static object Column( string column, int id )
  {
    return Scalar( "SELECT " + column + " from sensors where sensorid = ?", id );
  }

  /// <summary>
  /// The folder the program exports CSV files into, under the user's documents.
  /// </summary>
  static readonly string Exports = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.Personal ), "WiFi Sensors" );

  static string[] NewExports( string pattern, string[] before )
  {
    // Only files that were not there before the step count, so exports left by earlier tests or
    // runs are ignored.
    return Directory.GetFiles( Exports, pattern ).Except( before ).ToArray();
  }

  static double Number( string column, int id )
  {
    return Convert.ToDouble( Column( column, id ) );
  }

  /// <summary>
  /// Checks the state the program's own start-up leaves behind: the window title, exactly one row
  /// in closing, the temp folder under the export folder, and a visible start page.
  /// </summary>
  [Fact]
  public void Start_MakesTheDataFileAndShowsTheStartPage()
  {
    Assert.Equal( "WiFi Sensors 0.27.33", program.Ui( () => program.Window.Text ) );
    Assert.Equal( 1L, Scalar( "SELECT count(*) from closing" ) );
    Assert.Equal( ".", globalclass.checknum );
    Assert.True( Directory.Exists( Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.Personal ), "WiFi Sensors", "temp" ) ) );
    Assert.NotNull( program.Form<startpage>() );
  }

  /// <summary>
  /// One message with two readings at sample start 5 gives two data lines, both carrying 5 in the
  /// sample field; the sensor row keeps the last reading (22.0, 41) and the reply echoes the status
  /// word at offset 12 behind message kind 3 at byte 10.
  /// </summary>
  [Fact]
  public void Readings_AreAckedStoredAndSummarised()
  {
    AddSensor( 11, "00.1E.C0.00.00.11", "TH" );
    Sensor s = new Sensor( "00.1E.C0.00.00.11", "0102" );
    byte[] reply = s.Send( s.Readings( ProbeOkBattery90, 5, 0, new[] { 21.5, 40 }, new[] { 22.0, 41 } ), 5000 );
    Assert.Equal( 3, reply[10] );
    Assert.Equal( ProbeOkBattery90, BitConverter.ToUInt32( reply, 12 ) );
    Until( () => DataLines( 11 ).Length == 2 );
    string[] lines = DataLines( 11 );
    Assert.Equal( new[] { "21.5", "40", "5" }, lines[0].Split( ',' ).Skip( 1 ).Take( 3 ) );
    Assert.Equal( new[] { "22", "41", "5" }, lines[1].Split( ',' ).Skip( 1 ).Take( 3 ) );
    Assert.Equal( 22.0, Number( "temperature", 11 ) );
    Assert.Equal( 41.0, Number( "humidity", 11 ) );
    Assert.Equal( 5L, Column( "maxsamplestart", 11 ) );
    Assert.Equal( 600L, Column( "rssi", 11 ) );
    Assert.Equal( 90L, Column( "battery", 11 ) );
    Assert.InRange( (DateTime)Column( "maxreaddate", 11 ), DateTime.Now.AddMinutes( -2 ), DateTime.Now );
  }

  /// <summary>
  /// A resend at sample 7 must replace the earlier row of sample 7, so the file ends with the rows
  /// of samples 5 and 7 and the second row holds the last temperature sent, 23.5.
  /// </summary>
  [Fact]
  public void Resend_KeepsOnlyTheRowsBelowItsSampleNumber()
  {
    AddSensor( 19, "00.1E.C0.00.00.19", "TH" );
    Sensor s = new Sensor( "00.1E.C0.00.00.19", "0102" );
    s.Send( s.Readings( ProbeOkBattery90, 5, 0, new[] { 21.5, 40 } ), 5000 );
    Until( () => Column( "maxsamplestart", 19 ).Equals( 5L ) );
    // a reading that comes while the listener still holds the last one gets no ack; a sensor sends it again
    Until( () => s.Send( s.Readings( ProbeOkBattery90, 7, 0, new[] { 22.5, 40 } ), 5000 ) );
    Until( () => Column( "maxsamplestart", 19 ).Equals( 7L ) );
    Until( () => s.Send( s.Readings( ProbeOkBattery90, 7, 0, new[] { 23.5, 40 } ), 5000 ) );
    Until( () => Number( "temperature", 19 ) == 23.5 );
    // the listener may still be rewriting the file
    Until( () => DataLines( 19 ).Length == 2 && DataLines( 19 )[1].Split( ',' )[1] == "23.5" );
    Assert.Equal( new[] { "5", "7" }, DataLines( 19 ).Select( l => l.Split( ',' )[3] ) );
    Assert.Equal( "23.5", DataLines( 19 )[1].Split( ',' )[1] );
  }

  /// <summary>
  /// Status 12 &lt;&lt; 3 leaves bit 0x02 clear; the test expects noprobe true, errorcode 2 and
  /// battery 120, and no data line, since the message carries no readings.
  /// </summary>
  [Fact]
  public void BatteryOnly_StoresBatteryAndProbeState()
  {
    AddSensor( 12, "00.1E.C0.00.00.12", "TH" );
    Sensor s = new Sensor( "00.1E.C0.00.00.12", "0102" );
    Assert.Equal( 3, s.Send( s.Readings( 12 << 3, 1, 0 ), 5000 )[10] );
    // The battery column is not yet a long until the listener has written it, which is what Until
    // waits for.
    Until( () => Column( "battery", 12 ) is long );
    Assert.Equal( 120L, Column( "battery", 12 ) );
    Assert.Equal( true, Column( "noprobe", 12 ) );
    Assert.Equal( 2L, Column( "errorcode", 12 ) );
    Assert.Empty( DataLines( 12 ) );
  }

  /// <summary>
  /// Status bit 0x80 on top of ProbeOkBattery90 sets alarmon, and the alarm's own temperature and
  /// humidity become the row's current values.
  /// </summary>
  [Fact]
  public void Alarm_SetsAlarmProbeAndCurrentReading()
  {
    AddSensor( 13, "00.1E.C0.00.00.13", "TH" );
    Sensor s = new Sensor( "00.1E.C0.00.00.13", "0102" );
    byte[] reply = s.Send( s.Alarm( ProbeOkBattery90 | 0x80, 31.5, 55 ), 5000 );
    Assert.Equal( 3, reply[10] );
    // Waits until the temperature column holds a float, that is until the listener has stored the
    // alarm's values.
    Until( () => Column( "temperature", 13 ) is float );
    Assert.Equal( true, Column( "alarmon", 13 ) );
    Assert.Equal( false, Column( "noprobe", 13 ) );
    Assert.Equal( 31.5, Number( "temperature", 13 ) );
    Assert.Equal( 55.0, Number( "humidity", 13 ) );
  }

  /// <summary>
  /// Queues new settings in sensorsup and sets updated = 1 on the sensors row: tempmax 25.5 and
  /// tempmin -10 with both temperature alarms on, period 120, 3 samples, name Oven.
  /// </summary>
  static void PendSettings( int id, string mac )
  {
    Exec( "INSERT INTO sensorsup(sensorid,macaddress,sensorname,tempunit,sampleperiod,nosamples,tempmaxalarm,tempmax,tempminalarm,tempmin,humidmaxalarm,humidmax,humidminalarm,humidmin,tempalarmhold,humidalarmhold,probetype,alarmdelay,audit) VALUES (?,?,'Oven',1,120,3,1,25.5,1,-10,0,70,0,30,0,0,3,5,1)", id, mac );
    Exec( "UPDATE sensors set updated = 1 where sensorid = ?", id );
  }

  /// <summary>
  /// Product 0102 gets the 46-byte settings reply of kind 4 and product 0301 the 56-byte reply of
  /// kind 5; after sending, the listener sets updated to 2.
  /// </summary>
  [Theory]
  [InlineData( 14, "0102", 4, 46 )]
  [InlineData( 15, "0301", 5, 56 )]
  public void PendingSettings_AreSentAndMarkedSent( int id, string product, int message, int length )
  {
    string mac = "00.1E.C0.00.00." + id;
    AddSensor( id, mac, "X" );
    PendSettings( id, mac );
    Sensor s = new Sensor( mac, product );
    byte[] reply = s.Send( s.Readings( ProbeOkBattery90, 1, 0, new[] { 20.0, 40 } ), 5000 );
    Assert.Equal( message, reply[10] );
    Assert.Equal( length, reply.Length );
    Assert.Equal( "Oven", System.Text.Encoding.ASCII.GetString( reply, 24, 12 ).TrimEnd( '\0' ) );
    // Period 120 and sample count 3 travel as UInt16 at offsets 36 and 38; the limits travel in
    // tenths, so 25.5 arrives as 255 and -10 as -100.
    Assert.Equal( 120, BitConverter.ToUInt16( reply, 36 ) );
    Assert.Equal( 3, BitConverter.ToUInt16( reply, 38 ) );
    Assert.Equal( 255, BitConverter.ToInt16( reply, 40 ) );
    Assert.Equal( -100, BitConverter.ToInt16( reply, 42 ) );
    // celsius and the two temperature alarms are switched on in the status
    Assert.Equal( 0x2000u | 0x4000 | 0x8000, BitConverter.ToUInt32( reply, 12 ) & 0x3F800 );
    // Only the longer reply has the fields at 46, 54 and 55, checked against the 5, 3 and 1 that
    // PendSettings stores as alarmdelay, probetype and audit.
    if ( message == 5 )
    {
      Assert.Equal( 5, BitConverter.ToUInt16( reply, 46 ) );
      Assert.Equal( 3, reply[54] );
      Assert.Equal( 1, reply[55] );
    }
    Assert.Equal( 2L, Column( "updated", id ) );
  }

  /// <summary>
  /// With updated = 3 and a reading at sample 0, the listener exports the old run under the name in
  /// oldsensors, applies the pending settings, clears updated and the oldsensors row, and restarts
  /// the data file with the new reading.
  /// </summary>
  [Fact]
  public void NewLoggingRun_ArchivesAppliesSettingsAndRestartsTheFile()
  {
    const string mac = "00.1E.C0.00.00.16";
    AddSensor( 16, mac, "X" );
    Exec( "INSERT INTO oldsensors(sensorid,sensorname,tempunit) VALUES (16,'Before',1)" );
    Sensor s = new Sensor( mac, "0102" );
    s.Send( s.Readings( ProbeOkBattery90, 1, 0, new[] { 20.0, 40 }, new[] { 20.5, 41 } ), 5000 );
    Until( () => DataLines( 16 ).Length == 2 );
    PendSettings( 16, mac );
    Exec( "UPDATE sensors set updated = 3 where sensorid = 16" );
    // Taken before the sample-0 message so that exactly one new export can be picked out
    // afterwards.
    string[] before = Directory.GetFiles( Exports, "sensor16_*.txt" );

    Assert.Equal( 3, s.Send( s.Readings( ProbeOkBattery90, 0, 0, new[] { 19.0, 39 } ), 5000 )[10] );
    Until( () => (long)Column( "maxsamplestart", 16 ) == 0 );
    string csv = NewExports( "sensor16_*.txt", before ).Single();
    string[] rows = File.ReadAllLines( csv );
    Assert.Equal( "Before,Time,Temperature(°C),High Alarm,Low Alarm,High Alarm rh,Low Alarm rh", rows[0] );
    // The header plus one row per reading of the old run: 20.0 at sample 1 and 20.5 after it, so
    // three lines.
    Assert.Equal( 3, rows.Length );
    Assert.StartsWith( "1,", rows[1] );
    Assert.Equal( "Oven", Column( "sensorname", 16 ) );
    Assert.Equal( 120L, Column( "sampleperiod", 16 ) );
    Assert.Equal( 0L, Column( "updated", 16 ) );
    Assert.Equal( 0L, Scalar( "SELECT count(*) from oldsensors where sensorid = 16" ) );
    // the listener closes the restarted file after it sets maxsamplestart
    Until( () => DataLines( 16 ).Length == 1 );
    Assert.Equal( "19", Assert.Single( DataLines( 16 ) ).Split( ',' )[1] );
  }

  /// <summary>
  /// A MAC with no sensors row gets no reply within 2000 ms and no row is added for it.
  /// </summary>
  [Fact]
  public void UnknownMac_IsIgnored()
  {
    Sensor s = new Sensor( "00.1E.C0.00.00.99", "0102" );
    Assert.Null( s.Send( s.Readings( ProbeOkBattery90, 1, 0, new[] { 20.0, 40 } ), 2000 ) );
    Assert.Equal( 0L, Scalar( "SELECT count(*) from sensors where macaddress = '00.1E.C0.00.00.99'" ) );
  }

  /// <summary>
  /// After the sample-2 reading of -3276.8 the test expects errorcode 1, the temperature left at
  /// the earlier 20.0, and one new export file.
  /// </summary>
  [Fact]
  public void SensorErrorSample_SetsTheErrorCodeKeepsTheLastTemperatureAndArchives()
  {
    AddSensor( 17, "00.1E.C0.00.00.17", "TH" );
    Sensor s = new Sensor( "00.1E.C0.00.00.17", "0102" );
    s.Send( s.Readings( ProbeOkBattery90, 1, 0, new[] { 20.0, 40 } ), 5000 );
    Until( () => Column( "maxsamplestart", 17 ).Equals( 1L ) );
    string[] before = Directory.GetFiles( Exports, "sensor17_*.txt" );
    Until( () => s.Send( s.Readings( ProbeOkBattery90, 2, 0, new[] { -3276.8, 0 } ), 5000 ) );
    Until( () => Column( "maxsamplestart", 17 ).Equals( 2L ) );
    Assert.Equal( 1L, Column( "errorcode", 17 ) );
    Assert.Equal( 20.0, Number( "temperature", 17 ) );
    Assert.Single( NewExports( "sensor17_*.txt", before ) );
  }

  /// <summary>
  /// Stops the listener through the closing table, adds to a data file one good line and 30 lines
  /// of plain text, then starts the listener again; the only data line left afterwards must be the
  /// new 21 reading.
  /// </summary>
  [Fact]
  public void Restart_ClearsADataFileWhoseTailHoldsNoWholeReading()
  {
    Exec( "UPDATE closing set request_close = 1" );
    Until( () => (long)Scalar( "SELECT safe_to_close from closing" ) == 1 );
    AddSensor( 20, "00.1E.C0.00.00.20", "TH" );
    File.AppendAllText( Path.Combine( Application.StartupPath, "sensor20.wdf" ), "2026-12-13 10:00:00,20,40,1,2026-12-13 10:00:00\r\n" + string.Concat( Enumerable.Repeat( "cut\r\n", 30 ) ) );
    // as at a new start, when the listener checks the tails of the data files
    globalclass.recreateData = false;
    // BeginInvoke queues showlistener on the UI thread without waiting, so Until keeps resending
    // while the listener comes back up.
    program.Window.BeginInvoke( (Action)program.Window.showlistener );
    Sensor s = new Sensor( "00.1E.C0.00.00.20", "0102" );
    Until( () => s.Send( s.Readings( ProbeOkBattery90, 1, 0, new[] { 21.0, 40 } ), 1000 ) );
    Until( () => DataLines( 20 ).Length == 1 && DataLines( 20 )[0].Split( ',' )[1] == "21" );
  }

  /// <summary>
  /// Setting request_close makes the listener set safe_to_close and stop answering; showlistener
  /// starts it again, which clears request_close, after which replies return.
  /// </summary>
  [Fact]
  public void CloseRequest_StopsTheListenerAndSaysItIsSafe()
  {
    Exec( "UPDATE closing set request_close = 1" );
    Until( () => (long)Scalar( "SELECT safe_to_close from closing" ) == 1 );
    AddSensor( 18, "00.1E.C0.00.00.18", "TH" );
    Sensor s = new Sensor( "00.1E.C0.00.00.18", "0102" );
    Assert.Null( s.Send( s.Readings( ProbeOkBattery90, 1, 0, new[] { 20.0, 40 } ), 2000 ) );
    program.Ui( () => program.Window.showlistener() );
    Until( () => (long)Scalar( "SELECT request_close from closing" ) == 0 );
    Until( () => s.Send( s.Readings( ProbeOkBattery90, 1, 0, new[] { 20.0, 40 } ), 1000 ) );
  }
}
