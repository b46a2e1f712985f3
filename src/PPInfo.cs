using System.IO;
using System.Reflection;

namespace SerialDevMan
{
  /// <summary>
  /// Information read from a PIN PAD
  /// </summary>
  public class PPInfo
  {
    public string Port;           // COM port
    public string Manufacturer;   // Manufacturer
    public string Model;          // Model
    public string Firmware;       // Firmware version
    public string SpecVersion;    // Specification version
    public string AppVersion;     // Application version
    public string SerialNumber;   // Serial number
    public string LibCyvinix;     // Cyvinix library version
    public string A_USB;          // USB flags ("TRUE" or "FALSE")
    public string I_USB;
    public string LibComm;        // Communication library version

    /// <summary>
    /// Message of a failed read
    /// </summary>
    string ErrorMessage;

    /// <summary>
    /// Records the message of a failed read
    /// </summary>
    /// <param name="Message">Error message</param>
    public void Error( string Message )
    {
      ErrorMessage = Message;
    }

    /// <summary>
    /// Writes the fields and the error to ppinfo.txt in the current working directory
    /// </summary>
    public void Save()
    {
      using( StreamWriter outputFile = new StreamWriter( "ppinfo.txt", false ) ) {
        foreach( FieldInfo field in GetType().GetFields() )
          outputFile.WriteLine( field.Name + "=" + field.GetValue( this ) );
        outputFile.WriteLine( "Error=" + ErrorMessage );
      }
    }
  }
}
