/*
 * Each test writes pipe-separated device lines to devices.txt and points an environment variable
 * at it. It then calls DevMan's three builders in the order RefreshList uses (USB devices, then
 * ports, then the remaining port names), or opens MainForm, whose Load handler calls RefreshList.
 * The window test also round-trips the saved settings, so it resets FirstTimeRun before the first
 * form opens.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using Xunit;

// The tests share the working directory, TestMode's switch and the devices file
[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace SerialDevMan.Tests
{
  /// <summary>
  /// Device, DevMan on the device manager stand-in, and the main window that lists them
  /// </summary>
  public class DeviceManagerTests
  {
    /// <summary>
    /// Points the device manager stand-in at a devices file with these lines
    /// </summary>
    static void UseDevices( params string[] lines )
    {
      File.WriteAllLines( "devices.txt", lines );
      // GetFullPath fixes the path when it is called, so the variable stays right if the working
      // directory later changes.
      Environment.SetEnvironmentVariable( "SERIALDEVMAN_DEVICES", Path.GetFullPath( "devices.txt" ) );
    }

    [Fact]
    public void DeviceTakesVidAndPidFromHardwareId()
    {
      // The four hex digits after VID_ and PID_ become VID and PID, here 1A2B and 3C4D.
      Device device = new Device( @"USB\VID_1A2B&PID_3C4D\0001" );
      Assert.Equal( "1A2B", device.VID );
      Assert.Equal( "3C4D", device.PID );
    }

    [Fact]
    public void ListsTheDevicesOfEachEnumeratorThenTheRemainingPorts()
    {
      // Each line is hardware ID, name, port and status. Only two of the four USB rows are
      // expected back, and the lowercase one is among them; only the ACPI row is expected last
      // among the ports. A change to either filter shows up here.
      UseDevices(
        @"USB\VID_1234&PID_5678\0001|USB PIN Pad|COM5|0",
        @"usb\VID_0403&PID_6001\A9F3|USB Serial Port|COM7|28",
        @"USB\VID_046D&PID_C52B\5&2A|USB Input Device||0",
        @"USB\VID_0000&PID_0002\7&1B|USB Serial Enumerator|COM9|0",
        @"ACPI\PNP0501\1|Communications Port|COM1|0",
        @"ROOT\PORTS\0000|Virtual Port|COM8|0" );

      List<Device> devices = DevMan.BuildUSBList();
      // A device prints as its name followed by its port in parentheses.
      Assert.Equal( new[] { "USB PIN Pad (COM5)", "USB Serial Port (COM7)" }, devices.Select( d => d.ToString() ) );
      Assert.Equal( "0403", devices[1].VID );
      Assert.Equal( "6001", devices[1].PID );
      // Status comes from the fourth field as an unsigned number, 28 here.
      Assert.Equal( 28u, devices[1].Status );

      devices.AddRange( DevMan.BuildPortList() );
      Assert.Equal( "Communications Port (COM1)", devices.Last().ToString() );

      string[] ports = SerialPort.GetPortNames();
      // This needs at least one serial port on the machine. Taking its name leaves only the other
      // port names to come back.
      devices.Add( new Device( null, ports[0] ) );
      Assert.Equal( ports.Skip( 1 ), DevMan.ListRemainingDevices( devices ).Select( d => d.ToString() ) );
    }

    [Fact]
    public void WindowListsTheDevicesAndOpensWhereItWasClosed()
    {
      UseDevices( @"USB\VID_1234&PID_5678\0001|USB PIN Pad|COM5|0" );
      // Starting with FirstTimeRun true keeps the first form at its designer bounds, so the second
      // form's bounds can only come from what FormClosing saved.
      Properties.Settings.Default.FirstTimeRun = true;
      Properties.Settings.Default.Save();
      Rectangle position = new Rectangle( 120, 40, 640, 420 );

      using( MainForm form = new MainForm() ) {
        form.Show();
        ListBox list = (ListBox)form.Controls["devicesListBox"];
        Assert.Equal( "USB PIN Pad (COM5)", list.Items[0].ToString() );
        form.Bounds = position;
        form.Close();
      }
      // Reload reads the stored values back, which shows that Save reached storage.
      Properties.Settings.Default.Reload();
      Assert.False( Properties.Settings.Default.FirstTimeRun );

      using( MainForm form = new MainForm() ) {
        form.Show();
        // This matches because the form was in Normal state when it closed, so Bounds rather than
        // RestoreBounds was stored.
        Assert.Equal( position, form.Bounds );
        form.Close();
      }
    }
  }
}
