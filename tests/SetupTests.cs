extern alias wifith;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SensorStandIn;
using wifith::WiFi_TH;
using Xunit;
using static ProgramFixture;

/// <summary>
/// The USB set-up driven through its pages against the sensor stand-in on a socat pty pair.
/// </summary>
[Collection( "program" )]
public class SetupTests : IDisposable
{
  readonly ProgramFixture program;
  readonly Process socat;
  readonly string port;

  public SetupTests( ProgramFixture program )
  {
    this.program = program;
    // A new GUID-named directory gives each test instance its own link paths.
    string dir = Path.Combine( Path.GetTempPath(), Guid.NewGuid().ToString( "N" ) );
    Directory.CreateDirectory( dir );
    port = Path.Combine( dir, "ttyUSB0" );
    socat = Process.Start( new ProcessStartInfo( "socat", "pty,raw,echo=0,link=" + port + " pty,raw,echo=0,link=" + dir + "/sensor" ) { UseShellExecute = false } );
    // socat creates the links after it starts, so the constructor waits until both exist before
    // any test opens them.
    Until( () => File.Exists( port ) && File.Exists( dir + "/sensor" ) );
  }

  public void Dispose()
  {
    program.Ui( () => program.Window.closeit() );
    socat.Kill();
  }

  Sensor Plug( string mac, string product )
  {
    Sensor sensor = new Sensor( mac, product );
    // A background thread won't keep the test process alive, and any exception that ends the
    // serial loop is discarded instead of crashing the test host.
    new Thread( () => { try { sensor.RunSerial( Path.Combine( Path.GetDirectoryName( port ), "sensor" ) ); } catch ( Exception ) { } } ) { IsBackground = true }.Start();
    return sensor;
  }

  T Control<T>( Form page, string name ) where T : Control
  {
    // Passing true searches nested containers too, and Single fails the test if the name is
    // missing or matches more than one control.
    return (T)page.Controls.Find( name, true ).Single();
  }

  void Click( Form page, string button )
  {
    // WinForms controls must be touched on their owning thread, so every read and click goes
    // through program.Ui.
    program.Ui( () => Control<Button>( page, button ).PerformClick() );
  }

  void Connect()
  {
    program.Ui( () => Control<Button>( program.Form<startpage>(), "newsensorbutton" ).PerformClick() );
    // The next page opens after the click, so Until keeps asking until the form exists.
    connect con = Until( () => program.Form<connect>() );
    program.Ui( () => Control<ComboBox>( con, "portbox" ).Text = port );
    Click( con, "nextbutton" );
  }

  void ChooseOpenNetwork()
  {
    networks net = Until( () => program.Form<networks>() );
    // Single requires exactly one "Guest" row in the network list.
    program.Ui( () => Control<ListView>( net, "networklist" ).Items.Cast<ListViewItem>().Single( i => i.Text == "Guest" ).Selected = true );
    Click( net, "nextbutton" );
  }

  [Fact]
  public void NewTemperatureHumiditySensor_IsSetUpRecordedAndReads()
  {
    Sensor sensor = Plug( "00.1E.C0.00.01.01", "0102" );
    Connect();
    ChooseOpenNetwork();
    Click( Until( () => program.Form<settings>() ), "nextbutton" );
    sensorset set = Until( () => program.Form<sensorset>() );
    Assert.Equal( "Sensor1", program.Ui( () => Control<TextBox>( set, "namebox" ).Text ) );
    program.Ui( () => Control<TextBox>( set, "namebox" ).Text = "Cold room" );
    Click( set, "nextbutton" );
    Click( Until( () => program.Form<sensorset2>() ), "nextbutton" );
    Click( Until( () => program.Form<success>() ), "nextbutton" );

    final fin = Until( () => program.Form<final>() );
    Assert.Contains( "#SC=Cold room,60,1,30.0,10.0,80.0,20.0,0,0,0,0,1,0", sensor.Received );
    // The integer columns come back as long, hence this cast and the L suffixes below.
    long id = (long)Scalar( "SELECT sensorid from sensors where macaddress = '00.1E.C0.00.01.01'" );
    Assert.Equal( "Cold room", Scalar( "SELECT sensorname from sensors where sensorid = ?", id ) );
    Assert.Equal( 60L, Scalar( "SELECT sampleperiod from sensors where sensorid = ?", id ) );
    Assert.Equal( globalclass.sensortype, Scalar( "SELECT sensortype from sensors where sensorid = ?", id ) );
    Assert.EndsWith( "TH", globalclass.sensortype );
    Assert.Equal( "1.20", Scalar( "SELECT firmwareversion from sensors where sensorid = ?", id ) );
    Assert.True( File.Exists( Path.Combine( Application.StartupPath, "sensor" + id + ".wdf" ) ) );
    Until( () => program.Ui( () => Control<Label>( fin, "readinglabel" ).Text ).Contains( "21.5°C  40%" ) );

    Click( fin, "finishbutton" );
    Assert.NotNull( Until( () => program.Form<sensorlist>() ) );
  }

  [Fact]
  public void ThermocoupleSensor_SendsAndStoresProbeDelayAndAudit()
  {
    Sensor sensor = Plug( "00.1E.C0.00.01.02", "0301" );
    // a restart notice at the connection test is recovered from (#AK) and the test repeated
    sensor.Overrides["#TC"] = "#CT";
    Connect();
    ChooseOpenNetwork();
    Click( Until( () => program.Form<settings>() ), "nextbutton" );
    sensorset_tc set = Until( () => program.Form<sensorset_tc>() );
    Assert.Equal( 3m, program.Ui( () => Control<NumericUpDown>( set, "probebox" ).Value ) );
    Assert.Equal( 30m, program.Ui( () => Control<NumericUpDown>( set, "delaybox" ).Value ) );
    Assert.True( program.Ui( () => Control<CheckBox>( set, "auditbox" ).Checked ) );
    program.Ui( () => { Control<NumericUpDown>( set, "probebox" ).Value = 5; Control<NumericUpDown>( set, "delaybox" ).Value = 45; Control<CheckBox>( set, "auditbox" ).Checked = false; } );
    Click( set, "nextbutton" );
    Click( Until( () => program.Form<success>() ), "nextbutton" );
    Until( () => program.Form<final>() );
    Assert.Contains( "#SM=0", sensor.Received );
    Assert.Contains( "#SP=5", sensor.Received );
    Assert.Contains( "#AS=1,,,,45,45", sensor.Received );
    Assert.Equal( 5L, Scalar( "SELECT probetype from sensors where macaddress = '00.1E.C0.00.01.02'" ) );
    Assert.Equal( 45L, Scalar( "SELECT alarmdelay from sensors where macaddress = '00.1E.C0.00.01.02'" ) );
    Assert.Equal( 0L, Scalar( "SELECT audit from sensors where macaddress = '00.1E.C0.00.01.02'" ) );
  }

  [Fact]
  public void NoSensorOnThePort_IsReportedAndThePortClosed()
  {
    Sensor sensor = Plug( "00.1E.C0.00.01.03", "0102" );
    // The acknowledgement reply is replaced so that the connect page finds no sensor.
    sensor.Overrides["#AK"] = "#AK:2";
    Connect();
    connect con = program.Form<connect>();
    // The status is read without Until, so the test relies on it being set by the time the click
    // has returned.
    Assert.StartsWith( "No sensor answered on " + port, program.Ui( () => Control<Label>( con, "statuslabel" ).Text ) );
    serialportform sport = program.Form<serialportform>();
    // serialPort1 is private, so reflection reads it; its type comes from the aliased assembly.
    Assert.False( program.Ui( () => ( (wifith::System.IO.Ports.SerialPort)typeof( serialportform ).GetField( "serialPort1", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance ).GetValue( sport ) ).IsOpen ) );
  }

  [Fact]
  public void SensorWithoutAddress_ShowsTheDhcpMessage()
  {
    Sensor sensor = Plug( "00.1E.C0.00.01.04", "0102" );
    // The address reply is given an empty address field.
    sensor.Overrides["#AN"] = "#AN:1:";
    Connect();
    ChooseOpenNetwork();
    settings set = Until( () => program.Form<settings>() );
    Click( set, "nextbutton" );
    Assert.Contains( "was not assigned an IP address, please enable DHCP on the router", program.Ui( () => Control<Label>( set, "statuslabel" ).Text ) );
  }

  [Fact]
  public void Cancel_AsksAndClosesEveryPage()
  {
    Plug( "00.1E.C0.00.01.05", "0102" );
    Connect();
    networks net = Until( () => program.Form<networks>() );
    // The click opens a question box that waits for an answer, so it is posted with BeginInvoke; a
    // synchronous call would block this thread until the box closed.
    program.Window.BeginInvoke( (Action)( () => Control<Button>( net, "cancelbutton" ).PerformClick() ) );
    Form question = Until( () => Application.OpenForms.Cast<Form>().FirstOrDefault( f => f.Text == "Ok To Cancel" ) );
    // Replace strips the mnemonic marker from the button text before comparing.
    question.Invoke( (Action)( () => question.Controls.OfType<Button>().Single( b => b.Text.Replace( "&", "" ) == "Yes" ).PerformClick() ) );
    Until( () => program.Form<networks>() == null && program.Form<connect>() == null && program.Form<serialportform>() == null );
    // Cancelling is expected to leave the shared list of open set-up forms empty.
    Assert.Empty( globalclass.openforms );
  }
}
