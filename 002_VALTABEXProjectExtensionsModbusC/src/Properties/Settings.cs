namespace VALTABEX.Project.Extensions.ModbusConnectClient.Properties
{
  /// <summary>
  /// The settings class whose applicationSettings section ("VALTABEX.Project.Extensions.ModbusConnectClient.Properties.Settings")
  /// is kept in VALTABEX.Project.Extensions.ModbusConnectClient.dll.config beside the assembly. The values are read
  /// with the ReadString/ReadNumber/ReadBool extensions in ExtensionMethods.cs, which load that file on every read.
  /// </summary>
  internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
  {
    private static readonly Settings _DefaultInstance = (Settings)global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings());

    public static Settings Default
    {
      get { return _DefaultInstance; }
    }
  }
}
