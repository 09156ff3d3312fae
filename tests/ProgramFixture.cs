/*
 * Starts the program once per test run, through its own Main on a background STA thread, and
 * shares it with every class of the "program" collection. The constructor first deletes .db files
 * and files starting with sensor beside the test host, so the program creates a new data file,
 * then waits until the main window has a handle and the start page is shown. Tests reach the
 * window through Ui, which runs code on the window's thread, and read and write the database
 * through Scalar and Exec on the program's own connection. Until is the common wait: it polls a
 * condition until it yields a value.
 */
extern alias wifith;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using wifith::System.Data.OleDb;
using wifith::WiFi_TH;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// 004 started once through its own Main on a UI thread, with a new data file beside the test
/// host, for every test of the "program" collection.
/// </summary>
public class ProgramFixture
{
  public outerwin Window;

  public ProgramFixture()
  {
    foreach ( string f in Directory.GetFiles( Application.StartupPath, "*.*" ).Where( f => f.EndsWith( ".db" ) || Path.GetFileName( f ).StartsWith( "sensor" ) ) )
      File.Delete( f );
    // The entry point is invoked by reflection; WinForms needs its UI thread in a single-threaded
    // apartment, so the state is set before Start.
    Thread ui = new Thread( () => typeof( outerwin ).Assembly.EntryPoint.Invoke( null, null ) ) { IsBackground = true };
    ui.SetApartmentState( ApartmentState.STA );
    ui.Start();
    Window = Until( () => Application.OpenForms.OfType<outerwin>().FirstOrDefault( w => w.IsHandleCreated ) );
    Until( () => Form<startpage>() );
  }

  /// <summary>
  /// Polls every 100 ms until found gives a value that is neither null nor false; exceptions are
  /// swallowed only before the deadline, so one thrown after it propagates, and a plain miss after
  /// the default 20 seconds throws TimeoutException.
  /// </summary>
  public static T Until<T>( Func<T> found, int seconds = 20 )
  {
    DateTime end = DateTime.Now.AddSeconds( seconds );
    while ( true )
    {
      try
      {
        T value = found();
        if ( value != null && !value.Equals( false ) ) return value;
      }
      catch ( Exception ) when ( DateTime.Now < end ) { }
      if ( DateTime.Now > end ) throw new TimeoutException( "condition not met" );
      Thread.Sleep( 100 );
    }
  }

  public void Ui( Action a ) { Window.Invoke( a ); }
  public T Ui<T>( Func<T> f ) { return (T)Window.Invoke( f ); }

  public T Form<T>() where T : Form
  {
    // Takes the last visible, undisposed MDI child of type T, so a page that has been closed or
    // hidden reads as null.
    return Ui( () => Window.MdiChildren.OfType<T>().LastOrDefault( f => !f.IsDisposed && f.Visible ) );
  }

  public static object Scalar( string sql, params object[] values )
  {
    OleDbCommand cmd = new OleDbCommand( sql, globalclass.dbconn );
    // Every value goes in under the name ?, since parameters are bound by position in the order
    // given.
    foreach ( object v in values ) cmd.Parameters.AddWithValue( "?", v );
    return cmd.ExecuteScalar();
  }

  public static void Exec( string sql, params object[] values )
  {
    OleDbCommand cmd = new OleDbCommand( sql, globalclass.dbconn );
    foreach ( object v in values ) cmd.Parameters.AddWithValue( "?", v );
    cmd.ExecuteNonQuery();
  }

  /// <summary>
  /// A registered sensor as the set-up leaves it: its row and a data file from the template.
  /// </summary>
  public static void AddSensor( int id, string mac, string type, int tempunit = 1 )
  {
    // The delete first lets a test re-add the same id; the fixed values include tempmax 30,
    // tempmin 10, humidmax 80 and humidmin 20, which later appear as the alarm columns of exports.
    Exec( "DELETE from sensors where sensorid = ?", id );
    Exec( "INSERT INTO sensors(sensorid,sensorno,so,macaddress,sensorname,sensortype,tempunit,sampleperiod,nosamples,updated,resetalarm,tempmaxalarm,tempminalarm,humidmaxalarm,humidminalarm,tempmax,tempmin,humidmax,humidmin,tempalarmhold,humidalarmhold) VALUES (?,?,?,?,?,?,?,60,1,0,0,1,1,1,1,30,10,80,20,0,0)",
      id, id, id, mac, "Sensor" + id, type, tempunit );
    Assert.True( globalclass.createData( id ) );
  }
}

[CollectionDefinition( "program" )]
public class ProgramCollection : ICollectionFixture<ProgramFixture>
{
}
