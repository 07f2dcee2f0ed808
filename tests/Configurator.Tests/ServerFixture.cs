using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using Newtonsoft.Json;
using VALTABEX.Project.Extensions.Connectivity.DAE;
using Xunit;
using Srv = VALTABEX.Project.Extensions.ModbusConnect;
using Cli = VALTABEX.Project.Extensions.ModbusConnectClient;

// One server for the whole run; the windows share one UI thread and static state (settings, timers).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Configurator.Tests
{
  [CollectionDefinition("Server")]
  public class ServerCollection : ICollectionFixture<ServerFixture>
  {
  }

  /// <summary>
  /// Runs the server in this process as the host does (Extension.LoadInstance) on free ports, written into this
  /// output folder's copies of the server's and the client's .dll.config, which the configurator reads as it does
  /// beside its exe. The server's configuration file is written where server and configurator look for it: the
  /// common data folder, else the assembly folder. Mono's file dialog falls back to the desktop folder when the
  /// folder it remembers is gone, so that folder exists while the windows run. Files and folders are put back as
  /// they were at the end.
  /// </summary>
  public sealed class ServerFixture : IDisposable
  {
    /// <summary>
    /// The configuration each test starts from ("|" for tab).
    /// </summary>
    public const string Config =
      "[Devices]\nDeviceCount=2\n" +
      "Device1=0|127.0.0.1|5020|1|0|1000|Boiler|1\n" +
      "Device2=0|127.0.0.2|5021|2|1|2000|Meter|1\n" +
      "[DeviceObjects1]\nObjectCount=3\n" +
      "Object1=3|8|100|99|1|0.1|0|0|Temperature|1|0|1\n" +
      "Object2=1|0|5|99|0|1|0|0|Pump|0|0|1\n" +
      "Object3=0|0|7|99|0|1|0|0|Alarm|1|0|1\n" +
      "[DeviceObjects2]\nObjectCount=1\n" +
      "Object1=2|5|0|99|0|1|0|1|Energy|1|0|1\n";

    public static readonly string SettingsFile = new Uri(typeof(Srv.Extension).Assembly.CodeBase).LocalPath + ".config";
    private static readonly string ClientSettingsFile = new Uri(typeof(Cli.Controller).Assembly.CodeBase).LocalPath + ".config";

    public readonly string ConfigFile;
    public readonly string TemplatesFolder;
    private readonly string _CreatedFolder;
    private readonly string _CreatedDesktop;
    private readonly bool _TemplatesExisted;
    private readonly byte[] _SavedConfig;
    private readonly string[] _SavedSettings = { File.ReadAllText(SettingsFile), File.ReadAllText(ClientSettingsFile) };
    private readonly string _Url;
    private Srv.Extension _Server;

    public ServerFixture()
    {
      // The folder choice of the server (Controller.Start) and the configurator (ConfigurationEngine)
      bool existed = Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Modbus2B-CON"));
      string common = Tools.GetCommonDataFolder("Modbus2B-CON");
      string folder = string.IsNullOrEmpty(common) ? Tools.AssemblyDirectory : common;
      _CreatedFolder = existed || string.IsNullOrEmpty(common) ? null : common;
      ConfigFile = Path.Combine(folder, "Modbus2B-CON.cfg");
      TemplatesFolder = Path.Combine(folder, "Templates");
      _TemplatesExisted = Directory.Exists(TemplatesFolder);
      _SavedConfig = File.Exists(ConfigFile) ? File.ReadAllBytes(ConfigFile) : null;
      string desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
      _CreatedDesktop = Directory.Exists(desktop) ? null : Directory.CreateDirectory(desktop).FullName;

      var settings = Srv.ExtensionSettings.BuildFromConfig();
      settings.HttpPort = FreePort();
      settings.B2ValtabexLocalPort = FreePort();
      Assert.True(settings.SaveToFile());
      _Url = string.Format("http://127.0.0.1:{0}/{1}/post/", settings.HttpPort, settings.VirtualPath);
      XDocument client = XDocument.Load(ClientSettingsFile);
      foreach (XElement setting in client.Descendants("setting"))
      {
        string name = (string)setting.Attribute("name");
        if (name == "HttpPort") setting.Element("value").Value = settings.HttpPort.ToString();
        if (name == "B2ValtabexPort") setting.Element("value").Value = settings.B2ValtabexLocalPort.ToString();
      }
      client.Save(ClientSettingsFile);
      Reset();
    }

    /// <summary>
    /// Writes the configuration the tests start from and starts the server if a test stopped it.
    /// </summary>
    public void Reset()
    {
      WriteConfig(Config);
      Start();
    }

    public void WriteConfig(string text)
    {
      File.WriteAllText(ConfigFile, text.Replace("|", "\t"));
    }

    public void Start()
    {
      if (_Server != null) return;
      _Server = new Srv.Extension();
      Assert.True(_Server.LoadInstance());
    }

    public void Stop()
    {
      if (_Server == null) return;
      Assert.True(_Server.ReleaseInstance());
      _Server = null;
    }

    /// <summary>
    /// Calls a server method without parameters as the client does.
    /// </summary>
    public string Post(string method)
    {
      using (var client = new WebClient { Proxy = null })
      {
        var request = new { Method = new { Name = method, Parameters = new object[] { "Configurator.Tests", string.Empty } } };
        return client.UploadString(_Url + method + ".json", JsonConvert.SerializeObject(request));
      }
    }

    public void Dispose()
    {
      Stop();
      if (_SavedConfig != null) File.WriteAllBytes(ConfigFile, _SavedConfig);
      else File.Delete(ConfigFile);
      if (_CreatedDesktop != null) Directory.Delete(_CreatedDesktop, true);
      if (_CreatedFolder != null) Directory.Delete(_CreatedFolder, true);
      else if (!_TemplatesExisted && Directory.Exists(TemplatesFolder)) Directory.Delete(TemplatesFolder, true);
      File.WriteAllText(SettingsFile, _SavedSettings[0]);
      File.WriteAllText(ClientSettingsFile, _SavedSettings[1]);
    }

    private static int FreePort()
    {
      var listener = new TcpListener(IPAddress.Loopback, 0);
      listener.Start();
      int port = ((IPEndPoint)listener.LocalEndpoint).Port;
      listener.Stop();
      return port;
    }
  }
}
