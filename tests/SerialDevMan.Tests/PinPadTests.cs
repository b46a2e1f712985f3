/*
 * Each pad test starts a pinpad process for one port with the maker and identity fields as
 * arguments, and can set one fault variable in its environment. It waits for that process to
 * create a file named after the port in the working directory, runs PPC against it, then kills the
 * process. The tests cover a full info read, a cut reply, another maker's pad, failure codes and
 * raw sends. PPInfo.Save and TestMode's log also write into the working directory.
 */
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace SerialDevMan.Tests
{
  /// <summary>
  /// PPC against the stand-in PIN pad, PPInfo and TestMode's log
  /// </summary>
  public class PinPadTests
  {
    /// <summary>
    /// This is used both as a send the pad should accept and as the bytes TestMode logs.
    /// </summary>
    static readonly byte[] MT03_cmd = { 0x02, 0x00, 0x09, 0x4D, 0x54, 0x30, 0x33, 0x03, 0x12 };

    /// <summary>
    /// Runs the body with a stand-in pad of this maker on the port, with a fault set in its
    /// environment if one is given
    /// </summary>
    static void WithPad( string port, string manufacturer, System.Action body, string fault = null, string value = null )
    {
      // The quoted argument holds two values split by a semicolon, and only the part before it is
      // expected as Model (PPC930). Each test uses its own port name so that files left by other
      // tests don't interfere.
      ProcessStartInfo start = new ProcessStartInfo( "pinpad", port + " " + manufacturer +
        " \"PPC930;ABC\" 1.08.04 2.12 001.32.200701 8472019311 10 CYVLIB_1.4.7 COMMLIB_2.03" );
      start.UseShellExecute = false;
      if( fault != null ) start.EnvironmentVariables[fault] = value;
      // Deleting the file first means the wait below ends only once this process has made it.
      File.Delete( port );
      using( Process pad = Process.Start( start ) ) {
        try {
          // The loop also ends if the process exits, so a failed start does not hang the test.
          while( !File.Exists( port ) && !pad.HasExited )
            Thread.Sleep( 20 );
          body();
        } finally {
          pad.Kill();
        }
      }
    }

    [Fact]
    public void TestOfACyvinixPadFillsEveryFieldAndSavesThem()
    {
      WithPad( "COM61", "Cyvinix", () => {
        PPInfo info = new PPC( "COM61" ).Info;
        Assert.Equal( "COM61", info.Port );
        Assert.Equal( "Cyvinix", info.Manufacturer );
        Assert.Equal( "PPC930", info.Model );
        Assert.Equal( "1.08.04", info.Firmware );
        Assert.Equal( "2.12", info.SpecVersion );
        // AppVersion and SerialNumber come back space-padded to 16 and 20 characters, so the
        // expected values are padded the same way.
        Assert.Equal( "001.32.200701".PadRight( 16 ), info.AppVersion );
        Assert.Equal( "8472019311".PadRight( 20 ), info.SerialNumber );
        Assert.Equal( "CYVLIB_1.4.7", info.LibCyvinix );
        Assert.Equal( "TRUE", info.A_USB );
        Assert.Equal( "FALSE", info.I_USB );
        Assert.Equal( "COMMLIB_2.03", info.LibComm );
        // The info test also leaves ppinfo.txt behind, and it is read back here.
        Assert.Contains( "LibComm=COMMLIB_2.03", File.ReadAllLines( "ppinfo.txt" ) );
      } );
    }

    [Fact]
    public void TestOfACyvinixPadWhoseUsbReplyIsCutKeepsTheOtherFields()
    {
      WithPad( "COM65", "Cyvinix", () => {
        PPInfo info = new PPC( "COM65" ).Info;
        // With the fault set, A_USB stays null while the later LibComm still fills.
        Assert.Null( info.A_USB );
        Assert.Equal( "COMMLIB_2.03", info.LibComm );
      }, "PINPAD_CUT", "PP14" );
    }

    [Fact]
    public void TestOfAnotherMakersPadFillsTheCommonFieldsOnly()
    {
      WithPad( "COM62", "Acme", () => {
        PPInfo info = new PPC( "COM62" ).Info;
        Assert.Equal( "Acme", info.Manufacturer );
        Assert.Equal( "PPC930", info.Model );
        // The extra fields stay null when the maker differs from the one that fills them.
        Assert.Null( info.LibCyvinix );
        Assert.Null( info.LibComm );
      } );
    }

    [Fact]
    public void TestFailsAsGenOnAPortWithNothingOrAWrongCancelAnswerBehindItOrNotNamedCom()
    {
      WithPad( "COM63", "Cyvinix", () => {
        // The fault makes the pad answer the cancel step wrongly, and the failure surfaces as Gen,
        // not Busy.
        Assert.Equal( (int)PPC.ErrType.Gen, Assert.Throws<PPCTestException>( () => new PPC( "COM63" ) ).Code );
      }, "PINPAD_CAN", "21" );
      File.Delete( "COM63" );
      // Once the port file is gone nothing answers, and that also fails as Gen.
      Assert.Equal( (int)PPC.ErrType.Gen, Assert.Throws<PPCTestException>( () => new PPC( "COM63" ) ).Code );
      // A port name that does not start with COM fails as Gen too.
      Assert.Equal( (int)PPC.ErrType.Gen, Assert.Throws<PPCTestException>( () => new PPC( "/dev/ttyS0" ) ).Code );
    }

    [Fact]
    public void SendPassesOnACommandThePadAnswersAndFailsOnOneItNaks()
    {
      WithPad( "COM64", "Cyvinix", () => {
        // The third argument is passed the way MainForm passes lengthUpDown's value. Failure shows
        // only as a thrown exception, so finishing without one is the pass.
        new PPC( "COM64", MT03_cmd, 0x2E );
        Assert.Throws<PPCTestException>( () => new PPC( "COM64", new byte[] { 0x02, 0x00, 0x09, 0x58, 0x58, 0x39, 0x39, 0x03, 0x12 }, 6 ) );
      } );
    }

    [Fact]
    public void InfoSaveWritesTheFieldsAndTheError()
    {
      PPInfo info = new PPInfo();
      info.Port = "COM5";
      // The error message is private and reaches the file only through the extra line that Save
      // writes.
      info.Error( "GetInfo: Timeout" );
      info.Save();
      string[] lines = File.ReadAllLines( "ppinfo.txt" );
      Assert.Contains( "Port=COM5", lines );
      // A field left unset is written with nothing after the equals sign.
      Assert.Contains( "Model=", lines );
      Assert.Contains( "Error=GetInfo: Timeout", lines );
    }

    [Fact]
    public void TestModeLogsToDebugTxtOnlyWhenOnWithNonPrintableBytesAsDots()
    {
      File.Delete( "debug.txt" );
      TestMode.LogInfo( "off" );
      // With the switch off, no file is created at all.
      Assert.False( File.Exists( "debug.txt" ) );

      TestMode.TestModeOn = true;
      try {
        TestMode.LogCmdTx( MT03_cmd );
      } finally {
        // The switch is reset in finally because TestModeOn is shared with the other tests.
        TestMode.TestModeOn = false;
      }
      // Only the end of the line is compared: the bytes follow " - HOST: ", with non-printable
      // ones shown as dots.
      Assert.EndsWith( " - HOST: ...MT03..", File.ReadAllText( "debug.txt" ).TrimEnd() );
    }
  }
}
