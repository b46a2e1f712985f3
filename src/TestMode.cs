using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace SerialDevMan
{
  /// <summary>
  /// Test mode control
  /// </summary>
  public class TestMode
  {
    /// <summary>
    /// State variable
    /// </summary>
    public static bool TestModeOn = false;

    /// <summary>
    /// Converts a ANSI string to C# string
    /// </summary>
    /// <param name="szString">ANSI string</param>
    /// <returns>C# string</returns>
    private static string ANSIszToString(byte[] szString)
    {
      return System.Text.Encoding.GetEncoding(1252).GetString(szString).Substring(0, Array.IndexOf(szString, (byte)0));
    }

    /// <summary>
    /// Logs the information
    /// </summary>
    /// <param name="Message">Message</param>
    public static void LogInfo( string Message )
    {
      // Writes only if test mode is on
      if ( TestModeOn )
        try {
          // A relative path, so the file is created in the current working directory. It is opened
          // in append mode for each message. Write errors are swallowed so logging never stops a
          // test.
          using (StreamWriter outputFile = new StreamWriter( "debug.txt", true) ) {
            outputFile.WriteLine( DateTime.Now.ToString("HH:mm:ss") + " - " + Message );
          }
        } catch {}
    }

    /// <summary>
    /// Logs an exception
    /// </summary>
    /// <param name="e"></param>
    /// <param name="Message"></param>
    public static void LogException( Exception e, string Message )
    {
      // Written only while TestModeOn is set.
      LogInfo( Message + "\n" + e);
    }

    /// <summary>
    /// Prepares a command to be logged
    /// </summary>
    /// <param name="Source">Command source string (Host or PPC)</param>
    /// <param name="Cmd">Byte stream</param>
    private static void LogCmd( string Source, byte[] Cmd )
    {
      // Copies the command, adds extra chars to protect against non
      // null-terminated strings, just in case (shouldn't happen with this code)
      byte[] aux = new byte[Cmd.Length + 1];
      // The extra zero byte is the terminator that ANSIszToString needs.
      Cmd.CopyTo(aux, 0);

      // Converts data to printable range
      for( int i=0; i<Cmd.Length; i++ ) {
        // Bytes below 32 or above 128 become '.', so zero bytes in the data never cut the logged
        // text short. The value 128 itself is kept.
        if( (aux[i] < 32 || aux[i] > 128) )
          aux[i] = (byte)'.';
      }
      
      // Logs the command
      LogInfo(Source + ": " + ANSIszToString(aux));
    }

    /// <summary>
    /// Logs a command received from the PPC
    /// </summary>
    /// <param name="Cmd"></param>
    public static void LogCmdRx( byte[] Cmd )
    {
      LogCmd( "PPC", Cmd );
    }

    /// <summary>
    /// Logs a command sent to the PPC
    /// </summary>
    /// <param name="Cmd"></param>
    public static void LogCmdTx( byte[] Cmd )
    {
      LogCmd( "HOST", Cmd );
    }
  } // Class
}
