//-----------------------------------------------------------------------
// Device Manager structures and methods
//
// This file declares the device classes and the methods that deal with them
//
// Device
// This is the definition for a device and its COM port
// DevMan
// This class is responsible for building lists of serial and USB devices
//-----------------------------------------------------------------------
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text.RegularExpressions;

using System.Runtime.InteropServices;
using System.Text;
using System.ComponentModel;

namespace SerialDevMan {
  //-----------------------------------------------------------------------
  // Device class
  //
  // Holds information about a device
  //-----------------------------------------------------------------------
  public class Device {
    public String   Description;      // Description of device
    public String   COM;              // Device COM port
    public String   VID;              // Vendor ID
    public String   PID;              // Product ID
    public uint     Status;           // Device Status
    string    ID;               // Device ID
    public Device(string HardwareID) {
      ID = HardwareID;
      // Takes the four characters after the last "VID_" in the hardware ID, since the greedy
      // leading .* backtracks to the final match. For "USB\VID_1234&PID_ABCD" VID becomes "1234".
      // A null ID throws here, because this constructor has no catch.
      VID = Regex.Match( ID, @".*VID_(.{4})(.*)" ).Groups[1].Value;
      PID = Regex.Match( ID, @".*PID_(.{4})(.*)" ).Groups[1].Value;
    }

    public Device( string HardwareID, string COM) {
      this.COM = COM;
      ID = HardwareID;
      // ListRemainingDevices passes a null hardware ID. Regex.Match then throws
      // ArgumentNullException, which this empty catch swallows, so VID and PID stay null while COM
      // is still set.
      try {
        VID = Regex.Match( ID, @".*VID_(.{4})(.*)" ).Groups[1].Value;
        PID = Regex.Match( ID, @".*PID_(.{4})(.*)" ).Groups[1].Value;
      } catch { }
    }

    /// <summary>
    /// Chains to the one-argument constructor, so the regexes find no match and COM and Description
    /// stay null.
    /// </summary>
    public Device() : this( "" ) { }


    // Pretty
    public override string ToString() {
      // Devices with no description, such as those made by ListRemainingDevices, show only the
      // port name; otherwise the text reads like "USB Serial (COM3)".
      if( Description != null )
        return Description + " (" + COM + ")";

      return COM;
    }

    // Show Device Hardware Properties
    public void Properties() {
      // Any exception from starting the process, including one raised when the runas elevation is
      // not granted, is swallowed, so the caller gets no feedback.
      try {
        // Devices built from a bare port name have no ID, so no dialog is opened for them.
        if( ID != null) {
          System.Diagnostics.Process proc = new System.Diagnostics.Process();
          System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo();
          info.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
          info.Verb = "runas";
          info.FileName = "cmd.exe";
          // Quotes are stripped from the ID before it is wrapped in quotes, so it stays a single
          // /DeviceID argument to the device-properties dialog run through rundll32.
          info.Arguments = @"/C rundll32.exe devmgr.dll,DeviceProperties_RunDLL /DeviceID """ + ID.Replace( "\"", "" ) + @"""";
          proc.StartInfo = info;
          proc.Start();
        }
      } catch { }     
    }
  } // class Device


  //-----------------------------------------------------------------------
  // DevMan class
  //
  // Functions to list devices, query windows device manager
  //-----------------------------------------------------------------------
  public class DevMan {

    /// <summary>
    /// Codes carried by DevManException. BuildDeviceList drops any device whose lookup throws one,
    /// whatever the code.
    /// </summary>
    static uint ERR_PORTNAME = 0x02;
    static uint ERR_DESC = 0x03;
    static uint ERR_ID = 0x04;
    public static Guid GUID_DEVCLASS_PORTS = new Guid("{0x4d36e978, 0xe325, 0x11ce, {0xbf, 0xc1, 0x08, 0x00, 0x2b, 0xe1, 0x03, 0x18}}");

    /// <summary>
    /// Combined in BuildDeviceList, these flags limit each query to devices present now, across
    /// every setup class, for one enumerator name.
    /// </summary>
    const int DIGCF_PRESENT = 0x00000002;
    const int DIGCF_ALLCLASSES = 0x00000004;

    /// <summary>
    /// Sequential layout mirrors the native structure, whose cbSize must hold the marshalled size
    /// before each enumeration call.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct SP_DEVINFO_DATA {
      public int      cbSize;         // size of this struct
      public Guid     ClassGuid;      // class of the device
      public int      DevInst;        // handle to device instance
      public UIntPtr  Reserved;       // reserved
    }

    const uint SPDRP_DEVICEDESC = 0x00000000; // DeviceDesc (R/W)
    const uint SPDRP_CLASS = 0x00000007; // Class (R--tied to ClassGUID)
    const uint SPDRP_CLASSGUID = 0x00000008; // ClassGUID (R/W)
    const uint SPDRP_HARDWAREID = 1; // HardwareID (R/W)

    /// <summary>
    /// Together with DIREG_DEV, these select the global hardware key of a device, which is where
    /// PortName is read.
    /// </summary>
    const uint DICS_FLAG_GLOBAL = 0x00000001; // open/create/delete global key
    const uint DIREG_DEV = 0x00000001; // Open/Create/Delete device key

    const uint KEY_QUERY_VALUE = 0x0001;

    [DllImport( "setupapi.dll", SetLastError = true )]
    public static extern bool SetupDiDestroyDeviceInfoList( IntPtr DeviceInfoSet);

    [DllImport( "setupapi.dll" )]
    static extern bool SetupDiEnumDeviceInfo( IntPtr DeviceInfoSet, int MemberIndex, ref SP_DEVINFO_DATA DeviceInfoData );

    // Get Device Property
    [DllImport( "setupapi.dll", SetLastError = true, CharSet = CharSet.Auto )]
    static extern bool SetupDiGetDeviceRegistryProperty( IntPtr deviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, uint property, out uint propertyRegDataType, StringBuilder propertyBuffer, uint propertyBufferSize, out uint requiredSize );

    // Get device classes
    [DllImport( "setupapi.dll" )]
    internal static extern IntPtr SetupDiGetClassDevs( IntPtr ClassGuid, [MarshalAs( UnmanagedType.LPStr )] string enumerator, IntPtr hwndParent, int Flags );

    // Get device registry key
    [DllImport( "setupapi.dll", SetLastError = true, CharSet = CharSet.Auto )]
    static extern IntPtr SetupDiOpenDevRegKey( IntPtr hDeviceInfoSet, ref SP_DEVINFO_DATA deviceInfoData, uint scope, uint hwProfile, uint parameterRegistryValueKind, uint samDesired );

    // Get device value
    [DllImport( "advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode )]
    static extern int RegQueryValueEx( IntPtr hKey, string lpValueName, int lpReserved, out uint lpType, StringBuilder lpData, ref uint lpcbData );

    // Close key
    [DllImport( @"advapi32.dll", SetLastError = true )]
    static extern int RegCloseKey( IntPtr hKey );

    // Extend error
    [DllImport( "kernel32.dll" )]
    static extern int GetLastError();

    /// <summary>
    /// These configuration-manager calls take the DevInst handle from SP_DEVINFO_DATA, not the info
    /// set.
    /// </summary>
    [DllImport( "setupapi.dll", CharSet = CharSet.Auto )]
    static extern int CM_Get_Device_ID( int dnDevInst, IntPtr buffer, int bufferLen, int ulFlags );
    [DllImport( "setupapi.dll", SetLastError = true )]
    static extern int CM_Get_DevNode_Status( ref uint pulStatus, ref uint pulProblemNumber, int dnDevInst, int ulFlags );

    //
    public static List<Device> BuildUSBList() {
      // Each enumerator name is queried separately, and the results are appended in the order of
      // this array.
      string[] _USB_SP_SERIAL = { "USBCDCACM", "USB" };
      return BuildDeviceList( _USB_SP_SERIAL );
    }

    //
    public static List<Device> BuildPortList() {
      string[] _SERIAL = { @"MF", @"ACPI", @"BTHENUM", @"com0com" };
      return BuildDeviceList( _SERIAL );
    }

    /// <summary>
    /// Returns a bare Device for each system port name that no entry in CurrentList claims. For
    /// example, with ports COM1 and COM3 and only COM3 listed, one entry for COM1 is returned. A
    /// null list makes every port new.
    /// </summary>
    public static List<Device> ListRemainingDevices(List<Device> CurrentList) {
      string[] sPortNames = SerialPort.GetPortNames();
      TestMode.LogInfo("SerialPort.GetPortNames():" + string.Join( ", ", sPortNames ));

      List<Device> sppFinalDevice = new List<Device>();

      foreach (string sPort in sPortNames) { 
          Device device = null;
          if(CurrentList != null)
            device = CurrentList.Find( delegate( Device CurrentDevice ) { return CurrentDevice.COM.Equals(sPort); } );
          if( device == null ) {
            // No hardware ID is known here, so ID, VID, PID and Description stay null.
            Device newDevice = new Device(null, sPort );
            sppFinalDevice.Add(newDevice);
          }
      }
      return sppFinalDevice;
    }

    // Builds a list of devices
    public static List<Device> BuildDeviceList( string[] Enumerators ) {

      IntPtr pDevInfoSet = new System.IntPtr( -1 );

      List<Device> sppRawDevice = new List<Device>();

      // Search the specified enumerators
      foreach (string sEnumerator in Enumerators) {

        // A null class GUID together with DIGCF_ALLCLASSES lists devices of every class under this
        // enumerator.
        pDevInfoSet = SetupDiGetClassDevs( IntPtr.Zero, sEnumerator, IntPtr.Zero, ( DIGCF_PRESENT | DIGCF_ALLCLASSES ) );

        // A value of -1 is INVALID_HANDLE_VALUE, returned when the query fails; that enumerator is
        // then skipped and the next one is tried.
        if( pDevInfoSet != new IntPtr( -1 ) ) {
          try {
            int i = 0;
            while (true) {
              SP_DEVINFO_DATA deviceInfoData = new SP_DEVINFO_DATA();
              // Set on every fresh struct, because SetupDiEnumDeviceInfo rejects a wrong size.
              deviceInfoData.cbSize = Marshal.SizeOf( typeof( SP_DEVINFO_DATA ) );

              // Indices run from zero, and the first index with no device ends the enumeration for
              // this set.
              if( !SetupDiEnumDeviceInfo( pDevInfoSet, i, ref deviceInfoData ) )
                break;

              // The steps run in order: ID, description, COM port, status. A DevManException from
              // any of them drops only this device.
              try {
                Device device = new Device(GetDeviceID( deviceInfoData.DevInst ));
                device.Description = GetDeviceDescription( pDevInfoSet, deviceInfoData );

                // Checks overall description
                if( device.Description.Contains("numerator") )
                  throw new DevManException( ERR_DESC, "Description of enumerator device: " + device.Description );

                // Devices whose registry PortName is missing or lacks "COM" are dropped here
                // through the exception.
                device.COM = GetDeviceCOMPort( pDevInfoSet, deviceInfoData );
                device.Status = GetDeviceStatus( deviceInfoData.DevInst );                

                sppRawDevice.Add( device );

              } catch( DevManException ) {
              }
              // Incremented outside the inner try, so a dropped device still advances the index
              // and the loop cannot stall.
              ++i;
            }
          } finally {
            // Cleanup
            SetupDiDestroyDeviceInfoList( pDevInfoSet );
          }
        }
      }
      return sppRawDevice;
    }

    // Returns the device problem number
    private static UInt32 GetDeviceStatus( int DevInst ) {
      // Only the problem number is returned and the status flags are dropped. The call's result
      // code is not checked.
      UInt32 pulStatus = 0;
      UInt32 pulProblemNumber = 0;
      CM_Get_DevNode_Status( ref pulStatus, ref pulProblemNumber, DevInst, 0 );

      return pulProblemNumber;
    }

    // Returns the device COM port
    private static String GetDeviceCOMPort( IntPtr pDevInfoSet, SP_DEVINFO_DATA deviceInfoData ) {

      String sPortName = ""; // the function we're checking returns a port name

      // Opens the device's global hardware key for reading. The finally below closes the handle
      // whether or not the read succeeds.
      IntPtr hDeviceKey = SetupDiOpenDevRegKey( pDevInfoSet, ref deviceInfoData, DICS_FLAG_GLOBAL, 0, DIREG_DEV, KEY_QUERY_VALUE );

      if( hDeviceKey == IntPtr.Zero ) {
        throw new Exception( "Failed to open a registry key for device-specific configuration information" );
      }

      // RegQueryValueEx counts uSize in bytes, so a PortName longer than 256 bytes returns a
      // nonzero code and raises DevManException.
      StringBuilder sbPortName = new StringBuilder( 256 );
      try {
        uint iRegDataType;

        uint uSize = (uint)sbPortName.Capacity;

        if( RegQueryValueEx( hDeviceKey, "PortName", 0, out iRegDataType, sbPortName, ref uSize ) != 0 ) {
          throw new DevManException(ERR_PORTNAME, "Can not read registry value PortName for device " + deviceInfoData.ClassGuid);
        }

      } finally {
        RegCloseKey( hDeviceKey );
      }
      sPortName = sbPortName.ToString();

      // Checks if is a COM port
      if( !sPortName.Contains("COM") ) {
        // Any name containing "COM", such as "COM12", is kept. Others, such as "LPT1", make
        // BuildDeviceList drop the device.
        throw new DevManException( ERR_PORTNAME, "not COM" );
      }

      return sPortName;
    }

    /// <summary>
    /// Reads the device instance ID into unmanaged memory. A nonzero configuration-manager result
    /// raises DevManException, so BuildDeviceList drops the device.
    /// </summary>
    private static String GetDeviceID( int DevInst) {
      int ret;
      String sret;
      // Sized in bytes as 256 system characters, matching the 256-character length passed to
      // CM_Get_Device_ID.
      IntPtr buf = Marshal.AllocHGlobal( 256 * Marshal.SystemDefaultCharSize );

      try {
        ret = CM_Get_Device_ID( DevInst, buf, 256, 0 );
        // Copied to a managed string before finally frees the buffer. The copy happens even when
        // ret reports failure, but the check below then discards it.
        sret =  Marshal.PtrToStringAuto(buf);
      } catch {
        throw;
      } finally {
        Marshal.FreeHGlobal( buf );
      }

      if( ret != 0 ) {
        throw new DevManException( ERR_ID, "Cannot get device ID" );
      }

      return sret;
    }

    /// <summary>
    /// Reads SPDRP_DEVICEDESC into a 256-character buffer. Any failure, including a description too
    /// long for the buffer, raises DevManException and drops the device.
    /// </summary>
    private static String GetDeviceDescription( IntPtr hDeviceInfoSet, SP_DEVINFO_DATA deviceInfoData ) {

      StringBuilder sbDeviceName = new StringBuilder( 256 );
      uint iRegDataType;

      uint iTmpSize;
      uint iSize = (uint)sbDeviceName.Capacity;

      if( !SetupDiGetDeviceRegistryProperty( hDeviceInfoSet, ref deviceInfoData, SPDRP_DEVICEDESC, out iRegDataType, sbDeviceName, iSize, out iTmpSize ) ) {
        throw new DevManException(ERR_DESC, "Cannot read registry description for device " + deviceInfoData.ClassGuid);
      }

      return sbDeviceName.ToString();
    }
  } // class DevMan


  // Device Manager Exception
  //
  //
  public class DevManException : Exception {
    /// <summary>
    /// BuildDeviceList catches this type without reading Code, so the code only matters to other
    /// callers.
    /// </summary>
    public DevManException( uint code, string message) : base( message ) {
      this.Code = code;
    }
    public uint Code { get; private set; }
  } // class DevManException ends
}
