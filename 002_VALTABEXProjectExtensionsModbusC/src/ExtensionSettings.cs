/*
 * Groups the client's connection and behaviour options into one mutable object. BuildFromConfig
 * fills it from the assembly's config file through the ExtensionMethods readers and uses a
 * built-in default for any setting the file lacks.
 */
namespace VALTABEX.Project.Extensions.ModbusConnectClient
{
  public class ExtensionSettings
  {
    /// <summary>
    /// Values are stored as given, with no range or null checks.
    /// </summary>
    public ExtensionSettings(string serverLocation, int httpPort, string virtualPath, int writeQueueInterval, bool useDPNetworkIni, int b2ValtabexPort,
      string numberDecimalSeparator, bool useJsonCompression)
    {
      ServerLocation = serverLocation;
      HttpPort = httpPort;
      VirtualPath = virtualPath;
      WriteQueueInterval = writeQueueInterval;
      UseDPNetworkIni = useDPNetworkIni;
      B2ValtabexPort = b2ValtabexPort;
      NumberDecimalSeparator = numberDecimalSeparator;
      UseJsonCompression = useJsonCompression;
    }

    public string ServerLocation
    {
      get;
      set;
    }

    public int HttpPort
    {
      get;
      set;
    }

    public string VirtualPath
    {
      get;
      set;
    }

    public int WriteQueueInterval
    {
      get;
      set;
    }

    public bool UseDPNetworkIni
    {
      get;
      set;
    }

    public int B2ValtabexPort
    {
      get;
      set;
    }

    public string NumberDecimalSeparator
    {
      get;
      set;
    }

    public bool UseJsonCompression
    {
      get;
      set;
    }

    /// <summary>
    /// Each Read call reloads the config file, so building the object reads it eight times. A
    /// number or bool that is present but cannot be converted throws instead of using the default.
    /// For example, a missing HttpPort gives 80 and a missing WriteQueueInterval gives 500.
    /// </summary>
    public static ExtensionSettings BuildFromConfig()
    {
      var result =
        new ExtensionSettings(Properties.Settings.Default.ReadString("ServerLocation", "127.0.0.1"),
          Properties.Settings.Default.ReadNumber("HttpPort", 80),
          Properties.Settings.Default.ReadString("VirtualPath", "modbus2b-con"),
          Properties.Settings.Default.ReadNumber("WriteQueueInterval", 500),
          Properties.Settings.Default.ReadBool("UseDPNetworkIni", true),
          Properties.Settings.Default.ReadNumber("B2ValtabexPort", 55502),
          Properties.Settings.Default.ReadString("NumberDecimalSeparator", string.Empty), 
          Properties.Settings.Default.ReadBool("UseJsonCompression", true));
      return result;
    }
  }
}
