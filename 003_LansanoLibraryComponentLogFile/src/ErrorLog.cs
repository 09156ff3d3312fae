using System;
using System.IO;

namespace Lansano.Library.Component.ErrorLog
{
  public interface IErrorLog
  {
    void Error( string message );
  }

  /// <summary>
  /// Appends each message with its time to error.log in the user's local application data
  /// folder. Callers report from catch blocks, so nothing here throws.
  /// </summary>
  public class ErrorLog : IErrorLog
  {
    static readonly object s_lock = new object();
    readonly string m_logPath = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData ), "ErrorLog", "error.log" );

    public void Error( string message )
    {
      try
      {
        lock ( s_lock )
        {
          Directory.CreateDirectory( Path.GetDirectoryName( m_logPath ) );
          File.AppendAllText( m_logPath, DateTime.Now.ToString( "yyyy-MM-dd HH:mm:ss" ) + " " + message + Environment.NewLine );
        }
      }
      catch ( Exception )
      {
      }
    }
  }
}
