extern alias wifith;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Lansano.Library.Component.ErrorLog;
using Lansano.Library.Component.LogFile;
using SensorStandIn;
using wifith::WiFi_TH;
using Xunit;
using static ProgramFixture;

/// <summary>
/// The sensor list and the flows it starts, driven through the real pages.
/// </summary>
[Collection( "program" )]
public class SensorListTests : IDisposable
{
  readonly ProgramFixture program;

  public SensorListTests( ProgramFixture program )
  {
    this.program = program;
  }

  public void Dispose()
  {
    program.Ui( () => program.Window.closeit() );
  }

  static T Control<T>( Form page, string name ) where T : Control
  {
    // Find searches nested controls, and Single throws unless exactly one control has the name.
    return (T)page.Controls.Find( name, true ).Single();
  }

  void Click( Form page, string button )
  {
    program.Ui( () => Control<Button>( page, button ).PerformClick() );
  }

  sensorlist OpenList( string mac )
  {
    program.Ui( () => Control<Button>( program.Form<startpage>(), "sensorlistbutton" ).PerformClick() );
    sensorlist list = Until( () => program.Form<sensorlist>() );
    // The list items are keyed by MAC address, so the row is found and selected by that key.
    program.Ui( () => Control<ListView>( list, "sensorview" ).Items[mac].Selected = true );
    return list;
  }

  static string[] Row( sensorlist list, string mac )
  {
    // Runs on the list's own thread and returns the text of every column of that sensor's row.
    return list.Invoke( (Func<string[]>)( () => Control<ListView>( list, "sensorview" ).Items[mac].SubItems.Cast<ListViewItem.ListViewSubItem>().Select( s => s.Text ).ToArray() ) ) as string[];
  }

  [Fact]
  public void List_ShowsTheRegisteredSensorsWithTheirState()
  {
    AddSensor( 31, "00.1E.C0.00.03.01", "X-TH" );
    AddSensor( 32, "00.1E.C0.00.03.02", "X-T", 0 );
    Exec( "UPDATE sensors set temperature = 21.5, humidity = 45, battery = 80, rssi = 550, alarmon = 1, errorcode = 0 where sensorid = 31" );
    Exec( "UPDATE sensors set temperature = 20, battery = 100, rssi = 400, alarmon = 0, noprobe = 1 where sensorid = 32" );
    sensorlist list = OpenList( "00.1E.C0.00.03.01" );
    // Sensor32 has tempunit 0 and shows 20 as 68°F; RSSI 550 and 400 show as 55 and 40, and an X-T
    // sensor shows no humidity.
    Assert.Equal( new[] { "Sensor31", "X-TH", "21.5°C", "45%", "80%", "55", "Alarm", "OK" }, Row( list, "00.1E.C0.00.03.01" ).Take( 8 ) );
    Assert.Equal( new[] { "Sensor32", "X-T", "68°F", "", "100%", "40", "", "No probe" }, Row( list, "00.1E.C0.00.03.02" ).Take( 8 ) );
    // kept current while open
    Exec( "UPDATE sensors set battery = 70 where sensorid = 31" );
    // Only the database is changed here, so the new 70% must reach the open list without any
    // click.
    Until( () => Row( list, "00.1E.C0.00.03.01" )[4] == "70%" );
  }

  /// <summary>
  /// The settings pages write the new values to sensorsup, the old name to oldsensors and updated =
  /// 1, and the listener then sends them as a kind 4 reply.
  /// </summary>
  [Fact]
  public void SettingsChangeOverWifi_IsSavedForTheListenerAndSent()
  {
    const string mac = "00.1E.C0.00.03.03";
    AddSensor( 33, mac, "X-TH" );
    Click( OpenList( mac ), "changebutton" );
    wifisettings set = Until( () => program.Form<wifisettings>() );
    program.Ui( () => Control<TextBox>( set, "namebox" ).Text = "Freezer" );
    program.Ui( () => Control<NumericUpDown>( set, "periodbox" ).Value = 300 );
    Click( set, "nextbutton" );
    wifisensorset alarms = Until( () => program.Form<wifisensorset>() );
    program.Ui( () => Control<TextBox>( alarms, "tempmaxbox" ).Text = "-5" );
    Click( alarms, "nextbutton" );
    Click( Until( () => program.Form<wifisensorset2>() ), "nextbutton" );
    Click( Until( () => program.Form<wifisuccess>() ), "finishbutton" );
    Until( () => program.Form<sensorlist>() );

    Assert.Equal( "Freezer", Scalar( "SELECT sensorname from sensorsup where sensorid = 33" ) );
    Assert.Equal( 300L, Scalar( "SELECT sampleperiod from sensorsup where sensorid = 33" ) );
    Assert.Equal( -5.0, Scalar( "SELECT tempmax from sensorsup where sensorid = 33" ) );
    Assert.Equal( "Sensor33", Scalar( "SELECT sensorname from oldsensors where sensorid = 33" ) );
    Assert.Equal( 1L, Scalar( "SELECT updated from sensors where sensorid = 33" ) );

    Sensor s = new Sensor( mac, "0102" );
    byte[] reply = s.Send( s.Readings( 0x4A, 1, 0, new[] { 20.0, 40 } ), 5000 );
    Assert.Equal( 4, reply[10] );
    // Limits are in tenths: the typed -5 comes out as -50 and AddSensor's tempmin 10 as 100.
    Assert.Contains( "name Freezer period 300 txrate 1 temphigh -50 templow 100", Sensor.Describe( reply ) );
  }

  [Fact]
  public void ClearAlarm_IsSentWithTheNextAck()
  {
    const string mac = "00.1E.C0.00.03.04";
    AddSensor( 34, mac, "X-TH" );
    Click( OpenList( mac ), "resetbutton" );
    Assert.Equal( 1L, Scalar( "SELECT resetalarm from sensors where sensorid = 34" ) );
    Sensor s = new Sensor( mac, "0102" );
    byte[] reply = s.Send( s.Readings( 0x4A, 1, 0, new[] { 20.0, 40 } ), 5000 );
    Assert.Equal( 3, reply[10] );
    // Bit 20 of the status word at offset 12 carries the clear-alarm request, and the listener
    // sets resetalarm back to 0 after sending it.
    Assert.Equal( 1u << 20, BitConverter.ToUInt32( reply, 12 ) & ( 1u << 20 ) );
    Until( () => Scalar( "SELECT resetalarm from sensors where sensorid = 34" ).Equals( 0L ) );
  }

  [Fact]
  public void Export_WritesTheCsvThatTheLogReaderLoads()
  {
    const string mac = "00.1E.C0.00.03.05";
    AddSensor( 35, mac, "X-TH" );
    File.AppendAllText( Path.Combine( Application.StartupPath, "sensor35.wdf" ),
      "2026-12-13 10:00:00,21.5,40,1,2026-12-13 10:02:00\n2026-12-13 10:01:00,22,41,1,2026-12-13 10:02:00\n2026-12-13 10:02:00,22.5,42,1,2026-12-13 10:02:00\n" );
    // another sensor's current export stays
    string other = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.Personal ), "WiFi Sensors", "sensor350_1_1_2026_0_0_0_1_1_2026_0_1_0_current.txt" );
    File.WriteAllText( other, "" );
    Click( OpenList( mac ), "exportbutton" );
    daterange range = Until( () => program.Form<daterange>() );
    string csv = globalclass.CSVfilename;
    Assert.True( File.Exists( other ) );
    // The name holds the first and last reading times without zero padding: 13_12_2026_10_0_0 to
    // 13_12_2026_10_2_0.
    Assert.EndsWith( "sensor35_13_12_2026_10_0_0_13_12_2026_10_2_0_current.txt", csv );
    // The alarm columns 30, 10, 80 and 20 are AddSensor's limits; the reading 22 is written with
    // one decimal as 22.0.
    Assert.Equal( new[] { "Sensor35,Time,Temperature(°C),High Alarm,Low Alarm,High Alarm rh,Low Alarm rh", "1,13/12/2026 10:00:00,21.5,30,10,80,20", "2,13/12/2026 10:01:00,22.0,30,10,80,20", "3,13/12/2026 10:02:00,22.5,30,10,80,20" },
      File.ReadAllLines( csv ) );
    Assert.Equal( "From 13/12/2026 10:00:00 to 13/12/2026 10:02:00 (3 readings)", program.Ui( () => Control<Label>( range, "spanlabel" ).Text ) );

    ILogFile lf = new LogFile( new ErrorLog() );
    Assert.True( lf.Load( csv ) );
    Assert.Equal( 3, lf.RecordCount );
    // The readings are one minute apart, so LogFile reads a frequency of 60 seconds.
    Assert.Equal( 60, lf.Frequency );
    Assert.Equal( 30, lf.Y1HighAlarm );

    // WPF does not run under Mono
    Click( range, "viewbutton" );
    Assert.StartsWith( "The chart program could not be started", program.Ui( () => Control<Label>( range, "statuslabel" ).Text ) );

    // closing the window closes only the export page, and the list works again
    program.Ui( () => program.Window.Close() );
    Assert.True( program.Ui( () => range.IsDisposed && program.Window.Visible && program.Form<sensorlist>().Enabled ) );
  }

  [Fact]
  public void FahrenheitExport_ConvertsTheLimitsUnderACommaCulture()
  {
    AddSensor( 37, "00.1E.C0.00.03.07", "X-TH", 0 );
    Exec( "UPDATE sensors set tempmax = 30.5 where sensorid = 37" );
    File.AppendAllText( Path.Combine( Application.StartupPath, "sensor37.wdf" ), "2026-12-13 10:00:00,20,40,1,2026-12-13 10:00:00\n" );
    CultureInfo culture = Thread.CurrentThread.CurrentCulture;
    // de-DE writes a comma as the decimal mark, and the export must still write points.
    Thread.CurrentThread.CurrentCulture = new CultureInfo( "de-DE" );
    try
    {
      Assert.True( globalclass.createCSV( 37, true, false, false ) );
    }
    finally
    {
      Thread.CurrentThread.CurrentCulture = culture;
    }
    // 20°C gives 68.0, tempmax 30.5 gives 30.5 × 9 / 5 + 32 = 86.9 and tempmin 10 gives 50; the
    // humidity limits 80 and 20 are not converted.
    Assert.Equal( "1,13/12/2026 10:00:00,68.0,86.9,50,80,20", File.ReadAllLines( globalclass.CSVfilename )[1] );
  }

  [Fact]
  public void Archive_RenamesOnlyThisSensorsExports()
  {
    string dir = Path.Combine( Path.GetTempPath(), Guid.NewGuid().ToString( "N" ) );
    Directory.CreateDirectory( dir );
    File.WriteAllText( Path.Combine( dir, "sensor1_1_1_2026_0_0_0_1_1_2026_0_1_0.txt" ), "" );
    File.WriteAllText( Path.Combine( dir, "sensor12_1_1_2026_0_0_0_1_1_2026_0_1_0.txt" ), "" );
    // sensor1_ starts sensor12_ too, so archiving id 1 must rename only the first file to
    // oldsensor1_.
    Assert.True( globalclass.archiveIt( dir, 1 ) );
    Assert.Equal( new[] { "oldsensor1_1_1_2026_0_0_0_1_1_2026_0_1_0.txt", "sensor12_1_1_2026_0_0_0_1_1_2026_0_1_0.txt" },
      Directory.GetFiles( dir ).Select( Path.GetFileName ).OrderBy( n => n ) );
  }

  [Fact]
  public void InvalidName_IsRefusedOnTheSettingsPage()
  {
    AddSensor( 36, "00.1E.C0.00.03.06", "X-TH" );
    Click( OpenList( "00.1E.C0.00.03.06" ), "changebutton" );
    wifisettings set = Until( () => program.Form<wifisettings>() );
    program.Ui( () => Control<TextBox>( set, "namebox" ).Text = "Lab;1" );
    Click( set, "nextbutton" );
    // The semicolon in Lab;1 makes the page refuse the name, and the alarm page never opens.
    Assert.StartsWith( "Please enter a name", program.Ui( () => Control<Label>( set, "statuslabel" ).Text ) );
    Assert.Null( program.Form<wifisensorset>() );
  }
}
