/*
 * Exposes two per-user settings, a first-run flag defaulting to true and a main-window rectangle
 * defaulting to all zeros. Both are read and written by key through one shared, synchronized
 * instance.
 */
namespace SerialDevMan.Properties {
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
  internal sealed class Settings : System.Configuration.ApplicationSettingsBase {
    /// <summary>
    /// Synchronized serializes access from several threads, and Default returns this one object.
    /// </summary>
    private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
    public static Settings Default {
      get {
        return defaultInstance;
      }
    }
    
    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("True")]
    public bool FirstTimeRun {
        get {
            // The indexer key must match the property name. Until a value is saved, it comes from
            // DefaultSettingValueAttribute.
            return ((bool)(this["FirstTimeRun"]));
        }
        set {
            // Assigning changes only the in-memory value; it reaches the user's settings file when
            // Save is called.
            this["FirstTimeRun"] = value;
        }
    }
    
    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("0, 0, 0, 0")]
    public global::System.Drawing.Rectangle MainWindowPosition {
        get {
            return ((global::System.Drawing.Rectangle)(this["MainWindowPosition"]));
        }
        set {
            this["MainWindowPosition"] = value;
        }
    }
  }
}
