using System;
using System.Windows.Forms;
using Microsoft.VisualBasic.ApplicationServices;

namespace SerialDevMan
{
  /// <summary>
  /// WindowsFormsApplicationBase provides the single-instance handling used in Start.
  /// </summary>
  class Program : WindowsFormsApplicationBase {

    /// <summary>
    /// Main program
    /// </summary>
    [STAThread]
    static void Main( string[] args ) {
      // Must be called before any form is created.
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);

      // Starts the application
      new Program().Start( args );
    }

    /// <summary>
    /// Custom startup routine
    /// </summary>
    /// <param name="args"></param>
    void Start( string[] args ) {

      // Single instance app
      IsSingleInstance = true;

      // Create main window
      MainForm = new MainForm();

      // Fires the main form
      Run( args );
    }

    /// <summary>
    /// Second instance
    /// </summary>
    /// <param name="eventArgs"></param>
    protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
    {
      // A second launch shows the running window again, restored from minimized, instead of
      // opening a new one.
      MainForm.Show();
      MainForm.WindowState = FormWindowState.Normal;
    }

  }
}
