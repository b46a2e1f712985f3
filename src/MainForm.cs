using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace SerialDevMan
{
  /// <summary>
  /// Main window: lists the devices and tests the PIN PAD behind a port
  /// </summary>
  public partial class MainForm : Form
  {
    public MainForm()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Restores the window position and fills the device list
    /// </summary>
    private void MainForm_Load( object sender, EventArgs e )
    {
      if( !Properties.Settings.Default.FirstTimeRun )
        Bounds = Properties.Settings.Default.MainWindowPosition;

      RefreshList();
    }

    /// <summary>
    /// Stores the window position for the next run
    /// </summary>
    private void MainForm_FormClosing( object sender, FormClosingEventArgs e )
    {
      Properties.Settings.Default.MainWindowPosition = ( WindowState == FormWindowState.Normal ) ? Bounds : RestoreBounds;
      Properties.Settings.Default.FirstTimeRun = false;
      Properties.Settings.Default.Save();
    }

    /// <summary>
    /// Lists the USB and serial devices, then the ports that no device has
    /// </summary>
    private void RefreshList()
    {
      devicesListBox.Items.Clear();
      try {
        List<Device> devices = DevMan.BuildUSBList();
        devices.AddRange( DevMan.BuildPortList() );
        devices.AddRange( DevMan.ListRemainingDevices( devices ) );
        devicesListBox.Items.AddRange( devices.ToArray() );
      } catch( Exception e ) {
        MessageBox.Show( this, "The devices could not be listed:\n" + e.Message, Text );
      }
    }

    /// <summary>
    /// Returns the selected device, or says that none is selected
    /// </summary>
    private Device SelectedDevice()
    {
      Device device = devicesListBox.SelectedItem as Device;
      if( device == null )
        MessageBox.Show( this, "Select a device first.", Text );
      return device;
    }

    private void refreshButton_Click( object sender, EventArgs e )
    {
      RefreshList();
    }

    private void propertiesButton_Click( object sender, EventArgs e )
    {
      Device device = SelectedDevice();
      if( device != null )
        device.Properties();
    }

    /// <summary>
    /// Tests the PIN PAD on the selected device's port and shows its information
    /// </summary>
    private void testButton_Click( object sender, EventArgs e )
    {
      Device device = SelectedDevice();
      if( device == null )
        return;

      try {
        PPInfo info = new PPC( device.COM ).Info;
        StringBuilder text = new StringBuilder();
        foreach( FieldInfo field in typeof( PPInfo ).GetFields() )
          text.AppendLine( field.Name + ": " + field.GetValue( info ) );
        MessageBox.Show( this, text.ToString(), Text );
      } catch( PPCTestException ex ) {
        if( ex.Code == (int)PPC.ErrType.Busy )
          MessageBox.Show( this, "The port " + device.COM + " is in use.", Text );
        else
          MessageBox.Show( this, "The test failed on " + device.COM + ".", Text );
      }
    }

    /// <summary>
    /// Sends the typed hex command to the PIN PAD on the selected device's port
    /// </summary>
    private void sendButton_Click( object sender, EventArgs e )
    {
      Device device = SelectedDevice();
      if( device == null )
        return;

      string hex = Regex.Replace( commandTextBox.Text, @"\s", "" );
      if( !Regex.IsMatch( hex, "^([0-9A-Fa-f]{2})+$" ) ) {
        MessageBox.Show( this, "Type the command as hex bytes, such as 02 00 09 4D 54 30 33 03 12.", Text );
        return;
      }
      byte[] cmd = new byte[hex.Length / 2];
      for( int i = 0; i < cmd.Length; i++ )
        cmd[i] = Convert.ToByte( hex.Substring( 2 * i, 2 ), 16 );

      try {
        new PPC( device.COM, cmd, (int)lengthUpDown.Value );
        MessageBox.Show( this, "The PIN pad on " + device.COM + " took the command.", Text );
      } catch( PPCTestException ) {
        MessageBox.Show( this, "The PIN pad on " + device.COM + " did not take the command.", Text );
      }
    }

    private void testModeCheckBox_CheckedChanged( object sender, EventArgs e )
    {
      TestMode.TestModeOn = testModeCheckBox.Checked;
    }
  }
}
