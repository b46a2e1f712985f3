using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.IO.Ports;

namespace SerialDevMan
{
  /// <summary>
  /// Manages the communication with a PIN PAD.
  /// </summary>
  class PPC : SerialPort
  {
    // Command definition
    static private readonly byte[] _ENQ = { 0x05 };
    
    /// <summary>
    /// Error type
    /// </summary>
    public enum ErrType { 
      /// <summary>
      ///  generic
      /// </summary>
      Gen = 0,
      /// <summary>
      /// Busy
      /// </summary>
      Busy = 1,
      /// <summary>
      /// None
      /// </summary>
      None = 2
    };

    // Test pattern
    static private readonly byte[] _CAN = { 0x18 };

    /// <summary>
    /// Converts a ANSI string to C# string
    /// </summary>
    /// <param name="szString">The ANSI string</param>
    /// <returns>The converted string</returns>
    private static string ANSIszToString(byte[] szString) 
    { 
      // Code page 1252 has one byte per character, so the index of the first zero byte is also the
      // character index where the text ends. The array must contain a zero byte; without one,
      // IndexOf returns -1 and Substring throws.
      return System.Text.Encoding.GetEncoding( 1252 ).GetString( szString ).Substring( 0, Array.IndexOf( szString, (byte)0 ) ); 
    }
    
    /// <summary>
    /// Converts a string to ANSI
    /// </summary>
    /// <param name="s">The C# string</param>
    /// <returns>The ANSI string</returns>
    private static byte[] StringToANSIsz( string s ) 
    { 
      // The appended '\0' gives the bytes the terminator that ANSIszToString looks for.
      return System.Text.Encoding.GetEncoding( 1252 ).GetBytes( s + '\0' ); 
    }

    /// <summary>
    /// Device Information
    /// </summary>
    public PPInfo Info = new PPInfo();

    /// <summary>
    /// Constructs a PPC object for communication
    /// </summary>
    /// <param name="Port">COM port</param>
    public PPC( string Port ) {

      // Set only once the port has opened, so the finally block never calls Close on a port that
      // failed to open.
      bool open = false;

      // GetInfo fills and returns this same Info object, so the port set here is kept after the
      // assignment below.
      Info.Port = Port;

      try {
        TestMode.LogInfo( "PPC Test: " + Port );

        // Opens the serial port
        PPC_Open( Port );
        open = true;

        // Checks if the port is accessible and responsive
        QuickTest();

        // Gets the device informatin
        Info = GetInfo();

      } catch (UnauthorizedAccessException e) {
        TestMode.LogException( e, "Test Failed" );
        // SerialPort.Open throws UnauthorizedAccessException when another process holds the port,
        // so this case is reported as Busy.
        throw new PPCTestException( (int)ErrType.Busy, "Test Failed" );

      } catch( Exception e ) {
        TestMode.LogException( e, "Test Failed" );
        // Every other failure is reported as Gen. The original message reaches only the test-mode
        // log.
        throw new PPCTestException( (int)ErrType.Gen, "Test Failed" );

      } finally {        
        // Closes the port
        TestMode.LogInfo( "Finally, close" );
        try {

          // An exception thrown while closing replaces the PPCTestException raised by the catch
          // blocks above.
          if( open ) Close();

        } catch( Exception e ) {
          TestMode.LogException( e, "Close failed" );
          throw e;
        }        
      }
    } 

    /// <summary>
    /// Constructs a PPC object and sends a generic command
    /// </summary>
    /// <param name="Port">COM port</param>
    /// <param name="Cmd">Command stream</param>
    /// <param name="iLen">Expected maximum response length</param>
    public PPC( string Port, byte[] Cmd, int iLen ) {

      bool open = false;

      try {
        TestMode.LogInfo( "PPC Test: " + Port );

        // Opens the serial port
        PPC_Open( Port );
        open = true;

        // Checks if the port is accessible and responsive
        QuickTest();

        // Sends the command
        SerCmd( "Gen", Cmd, iLen, 1 );

      } catch( Exception e ) {
        TestMode.LogException( e, "Test Failed" );
        throw new PPCTestException( (int)ErrType.Gen, "Test Failed" );

      } finally {
        // Closes the port
        try {

          if( open ) Close();

        } catch( Exception e ) {
          TestMode.LogException( e, "Close failed" );
          throw e;
        }
      }
    }

    /// <summary>
    /// Opens and configures the port
    /// </summary>
    /// <param name="Port">COM port</param>
    public void PPC_Open( string Port ) {
      try {
        PortName = Port;
        // Fixed line settings: 19200 baud, 8 data bits, no parity, one stop bit, RTS/CTS
        // handshake.
        BaudRate = 19200;
        Parity = Parity.None;
        DataBits = 8;
        StopBits = StopBits.One;
        Handshake = Handshake.RequestToSend;
        // Checked before Open, so a name without "COM" is never opened. The check is
        // case-sensitive, so "com3" is rejected.
        if (!PortName.Contains("COM"))
        {
            throw new PPCTestException("not COM port");
        }
        // Each Read below waits at most 2 s and then throws TimeoutException. The 10 s reply wait
        // in SerCmd is separate from this.
        ReadTimeout = 2000;
        WriteTimeout = 500;
        Open();
      }
      catch (Exception)
      {
        throw;
      }
    }

    /// <summary>
    /// Sends a command and receives an answer to the PIN PAD.
    /// This function checks for protocol errors, times and controls
    /// error recovery.
    /// </summary>
    /// <param name="CmdName">Command name</param>
    /// <param name="Cmd">Command stream</param>
    /// <param name="RespLen">Expected maximum response length</param>
    /// <param name="iTries">Number of tries</param>
    /// <returns>String answer</returns>
    private string SerCmd( string CmdName, byte[] Cmd, int RespLen, int iTries ) {

        byte[] ack = new byte[2];
        int received;
        bool timeout = false;
        bool errorinprotocol = false;
        byte[] answer = null;

        // Tries up to iTries times
        for( int trial = 0; trial < iTries; trial++ ) {
          try {
            // Sends command
            Write( Cmd, 0, Cmd.Length );

            TestMode.LogInfo( "Try: " + trial );
            TestMode.LogCmdTx( Cmd );

            // Gets the Ack, binary command
            Read( ack, 0, 1 );

            // Checks for NAK (error)
            if( ack[0] == Misc.NAK ) {
              // After a NAK no reply is read. The loop goes on to the next try.
              errorinprotocol = true;
            }

            // Checks for ACK
            else {
              if( ack[0] == Misc.ACK )  {
                TestMode.LogInfo("ACK ok!");
                errorinprotocol = false;
              }
              else errorinprotocol = true;

              // Waits for the reply for up to ten seconds
              Stopwatch stopWatch = Stopwatch.StartNew();
              // Polls until at least RespLen bytes are buffered or 10 s pass. After a timeout
              // fewer bytes may be read, and any extra bytes already buffered are read too.
              do
              {
                received = BytesToRead;
                timeout = stopWatch.ElapsedMilliseconds > 10000;
              } while ((received < RespLen) && !timeout);

              // Reads the reply
              answer = new byte[received + 1];
              Read( answer, 0, received );
              TestMode.LogCmdRx( answer );

              // Done when there is no protocol error
              if( !errorinprotocol ) break;
            }

            // Discards bytes left in the buffer before retrying
            if( BytesToRead > 0) DiscardInBuffer();

          } catch( Exception e ) {

            TestMode.LogException( e, CmdName + ": SerCmd failed, retry" );
            // Only a failure on the third try (trial 2) closes the port and throws here. Failures
            // on other tries go on to the next try or to the checks below.
            if( trial == 2 ) {
              try {
                Close();
              } catch( Exception e2 ) {
                TestMode.LogException( e2, CmdName + ": Error closing" );
                throw new PPCTestException( CmdName + ": Close error\n" + e2.Message + e.StackTrace );
              }
              throw new PPCTestException( CmdName + ": Timeout\n" + e.Message + e.StackTrace );
            }  
          }
        }

        // Error control
        if( ack[0] == Misc.NAK || ( answer != null && answer[0] == Misc.NAK ) ) {
          throw new PPCTestException( CmdName + ": Cmd NAK\n" );
        }

        // A reply too short for its frame, such as one cut by the ten-second wait, is an error too.
        if( errorinprotocol || answer == null || answer.Length < ( answer[0] == Misc.STX ? 6 : 4 ) ) {
          throw new PPCTestException( CmdName + ": Communication error" );
        }

        // Converts the answer to a C# string
        byte[] final = null;
        // Strips the lead byte and the last two received bytes. For example, 10 bytes received
        // give an 11-byte answer and an 8-byte final: 7 bytes copied from index 1, plus a zero.
        // This needs at least 3 received bytes.
        if ( answer[0] == 0x16 ) {
          final = new byte[answer.Length - 4 + 1];
          final[final.Length - 1] = 0;
          System.Buffer.BlockCopy( answer, 1, final, 0, final.Length - 1 );
        }
        else if ( answer[0] == Misc.STX ) {
          // Strips a 3-byte header and the last two received bytes. For example, 10 bytes received
          // give a 6-byte final: 5 bytes copied from index 3, plus a zero. This needs at least 5
          // received bytes. A zero byte inside the data cuts the string short.
          final = new byte[answer.Length - 5];
          final[final.Length - 1] = 0;
          System.Buffer.BlockCopy( answer, 3, final, 0, final.Length - 1 );
        }
        else
          throw new PPCTestException( CmdName + " Resp: Unknown protocol");

        if( final != null )
          return ANSIszToString( final );

        return null;
      }

    /// <summary>
    /// Gets device information from the PIN PAD.
    /// </summary>
    /// <returns></returns>
    public PPInfo GetInfo()
    {
      // Get Info cmd
      byte[] Get_Info_cmd = { 0x16, 0x47, 0x49, 0x4E, 0x30, 0x30, 0x32, 0x30, 0x30, 0x17, 0xEE, 0xCA };
      // PPC Tests
      byte[] MT03_cmd = { 0x02, 0x00, 0x09, 0x4D, 0x54, 0x30, 0x33, 0x03, 0x12 };
      byte[] PP14_cmd = { 0x02, 0x00, 0x09, 0x50, 0x50, 0x31, 0x34, 0x03, 0x0D };
      byte[] PP001_cmd = { 0x02, 0x00, 0x0A, 0x50, 0x50, 0x30, 0x30, 0x31, 0x03, 0x3A };

      try
      {
        // Sends the Get Info command
        string ret = SerCmd("GetInfo", Get_Info_cmd, 0x71, 2);

        // Decodes return
        Match m = Regex.Match( ret, @"GIN000100(.{20})(.{19})(.{1})(.{20})(.{4})(.{16})(.{20}).*" );       
        Info.Manufacturer = m.Groups[1].Value;
        Info.Manufacturer = Info.Manufacturer.TrimEnd(' ');
        Info.Model = m.Groups[2].Value;
        // Keeps the model text up to the first ';'.
        Info.Model = Regex.Match(Info.Model, @"(.[^;]*)").Groups[1].Value;
        Info.Model = Info.Model.TrimEnd(' ');
        Info.Firmware = m.Groups[4].Value;
        Info.Firmware = Info.Firmware.TrimEnd(' ');
        Info.SpecVersion = m.Groups[5].Value;
        Info.AppVersion = m.Groups[6].Value;
        Info.SerialNumber = m.Groups[7].Value;

        // Specific commands for Cyvinix
        if (Info.Manufacturer.ToLower().Equals("cyvinix"))
        {
          // Requests MT03
          ret= SerCmd("MT03", MT03_cmd, 0x2E, 2);      
          // Greedy matching captures the text after the last separator character; with fewer than
          // two separators the value is empty. A failure of this command ends GetInfo, unlike the
          // two optional requests below.
          Info.LibCyvinix = Regex.Match(ret, @"MT03.*\c_.*\c_(.*)").Groups[1].Value;

          // Requests USB communication info (optional test)
          try
          {
            // One try only. On failure A_USB and I_USB keep their previous values.
            ret = SerCmd("PP14", PP14_cmd, 11, 1);
            Match mp = Regex.Match( ret, @"PP14(.)(.)" );
            // Any character other than '1', or no match at all, gives "FALSE".
            Info.A_USB = mp.Groups[1].Value.Equals( "1" ) ? "TRUE" : "FALSE";
            Info.I_USB = mp.Groups[2].Value.Equals( "1" ) ? "TRUE" : "FALSE";
          }
          catch( PPCTestException ) { }

          // Requests comm. library_info
          try
          {
            // On failure LibComm keeps its previous value.
            ret = SerCmd("PP001", PP001_cmd, 0x15, 1);
            Info.LibComm = Regex.Match( ret, @"PP00(.*)" ).Groups[1].Value;
          }
          catch( PPCTestException ) { }
        }
      }
      catch (Exception e)
      {
        TestMode.LogException( e, "GetInfo Error" );
        Info.Error( e.Message );
        throw e;

      } finally {
        // Runs on success and on failure, so a failed read is saved together with the error
        // message recorded above.
        Info.Save();
      }

      return Info;
    }

    /// <summary>
    /// Performs a quick test
    /// </summary>
    public void QuickTest() {

      // The messages below show resp[0], which may still hold a byte from an earlier read.
      byte[] resp = new byte[ 2 ];

      try {
        // Sends ENQ
        Write( _ENQ, 0, _ENQ.Length );
        try {
          // The reply to ENQ is not checked. A timeout here is only logged.
          Read( resp, 0, 1 );
        } catch (Exception e) {
          TestMode.LogException( e, "Error! Quick Test Read ACK" );
        }       

        // Try twice
        for( int i = 0; i < 2; i++ ) {
          try {

            // Send CAN
            Write( _CAN, 0, _CAN.Length );
            // Waits reply
            Read( resp, 0, 1 );

            // 0x04 control
            if( resp[0] != 0x04 )
              throw new PPCTestException( "Quick test failed: (" + resp[0] + ")");

            break;

          } catch {
            // A failure on the first CAN is ignored and the CAN is sent again. Only the second try
            // can fail the test.
            if( i == 1 )
              throw new PPCTestException( "Quick test failed: (" + resp[0] + ")");
          }
        }
      } catch( Exception e ) {        
        TestMode.LogException( e, "Quick test failed" );
        // Every failure reaches the caller as a PPCTestException with Code 0 (Gen).
        throw new PPCTestException( "Quick test failed (" + resp[0] + ")");
      }
    }
  
    /// <summary>
    /// Device ID
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
      return Info.Model + " : " + Info.SerialNumber + "(v" + Info.SpecVersion + ")";
    }
  }

  /// <summary>
  /// PPC Test Exception Class
  /// </summary>
  public class PPCTestException : Exception
  {
    /// <summary>
    /// Constructor with Message
    /// </summary>
    /// <param name="message">Message</param>
    public PPCTestException(string message)
      : base(message)
    { }

    /// <summary>
    /// Constructor with Message and code
    /// </summary>
    /// <param name="code">Error Code</param>
    /// <param name="message">Message</param>
    public PPCTestException(int code, string message)
      : base(message)
    {
      // The message-only constructor leaves Code at 0, which equals ErrType.Gen.
      this.Code = code;
    }

    /// <summary>
    /// Error code
    /// </summary>
    public int Code { get; private set; }
  }
}
