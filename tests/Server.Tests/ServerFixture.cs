using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;
using Srv = VALTABEX.Project.Extensions.ModbusConnect;
using Cli = VALTABEX.Project.Extensions.ModbusConnectClient;

// One server per test run, and static state (the tag addressing scheme) shared by all tests.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Server.Tests
{
  /// <summary>
  /// Starts the server as the host does (Extension.LoadInstance with the settings of the .dll.config
  /// beside it) on free ports written into this output folder's copy of the settings, and loads the
  /// client library with the same ports.
  /// </summary>
  public sealed class ServerFixture : IDisposable
  {
    public const string Ini =
      "[Devices]\nDeviceCount=2\n" +
      "Device1=0\t127.0.0.11\t5020\t1\t0\t1000\tTestBoiler\t1\n" +
      "Device2=0\t127.0.0.12\t5021\t2\t1\t2000\tTestMeter\t1\n" +
      "[DeviceObjects1]\nObjectCount=3\n" +
      "Object1=3\t8\t100\t99\t1\t0.1\t0\t0\tTemperature\t1\t0\t1\n" +
      "Object2=1\t0\t5\t99\t0\t1\t0\t0\tPump\t1\t0\t1\n" +
      "Object3=0\t0\t7\t99\t0\t1\t0\t0\tAlarm\t0\t0\t1\n" +
      "[DeviceObjects2]\nObjectCount=1\n" +
      "Object1=2\t5\t0\t99\t0\t1\t0\t1\tEnergy\t1\t0\t1\n";

    public static readonly string[] IniTags =
    {
      "127.0.0.11#1|AnalogOutputHoldingRegister100|Value", "127.0.0.11#1|DigitalOutputCoil5.0|Value", "127.0.0.12#2|AnalogInputRegister0|Value"
    };

    public readonly string Folder = Path.Combine(Path.GetTempPath(), "Server.Tests." + System.Diagnostics.Process.GetCurrentProcess().Id);
    public readonly string ConfigFile;
    public readonly string BaseUrl;
    public Srv.Extension Server;
    public Cli.Controller Client;

    public ServerFixture()
    {
      Directory.CreateDirectory(Folder);
      ConfigFile = Path.Combine(Folder, "Test.cfg");
      File.WriteAllText(ConfigFile, Ini);

      var settings = Srv.ExtensionSettings.BuildFromConfig();
      int[] ports = FreePorts(2);
      settings.HttpPort = ports[0];
      settings.B2ValtabexLocalPort = ports[1];
      settings.ModbusTagAddressingScheme = 0;
      Assert.True(settings.SaveToFile());
      BaseUrl = string.Format("http://127.0.0.1:{0}/{1}/", settings.HttpPort, settings.VirtualPath);

      Start();
      var client = new Cli.Extension();
      Assert.True(client.LoadInstance(new Cli.ExtensionSettings("127.0.0.1", settings.HttpPort, settings.VirtualPath, 500, false, settings.B2ValtabexLocalPort, "", true)));
      Client = (Cli.Controller)client.Instance;
    }

    public Srv.Controller Controller
    {
      get { return (Srv.Controller)Server.Instance; }
    }

    public void Start()
    {
      Server = new Srv.Extension();
      Assert.True(Server.LoadInstance());
    }

    public void Restart()
    {
      Assert.True(Server.ReleaseInstance());
      Start();
    }

    public void Dispose()
    {
      Client.Stop();
      Server.ReleaseInstance();
      Directory.Delete(Folder, true);
    }

    /// <summary>
    /// All listeners are held until every port is read, so no port is handed out twice.
    /// </summary>
    private static int[] FreePorts(int count)
    {
      var listeners = Enumerable.Range(0, count).Select(i => new TcpListener(IPAddress.Loopback, 0)).ToArray();
      foreach (var listener in listeners) listener.Start();
      int[] ports = listeners.Select(l => ((IPEndPoint)l.LocalEndpoint).Port).ToArray();
      foreach (var listener in listeners) listener.Stop();
      return ports;
    }

    #region HTTP

    /// <summary>
    /// Sends a request without following redirects; returns the status, the Location header and the body.
    /// </summary>
    public Tuple<int, string, string> Http(string relativeUrl, string postBody = null)
    {
      var request = (HttpWebRequest)WebRequest.Create(BaseUrl + relativeUrl);
      request.AllowAutoRedirect = false;
      request.Proxy = null;
      if (postBody != null)
      {
        request.Method = "POST";
        request.ContentType = "application/json;charset=UTF-8";
        byte[] body = Encoding.UTF8.GetBytes(postBody);
        using (Stream stream = request.GetRequestStream()) stream.Write(body, 0, body.Length);
      }
      HttpWebResponse response;
      try
      {
        response = (HttpWebResponse)request.GetResponse();
      }
      catch (WebException ex) when (ex.Response != null)
      {
        response = (HttpWebResponse)ex.Response;
      }
      using (response)
      using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
      {
        return Tuple.Create((int)response.StatusCode, response.Headers["Location"], reader.ReadToEnd());
      }
    }

    /// <summary>
    /// Calls a LogicPost method by POST and returns the result's "Value" (or the whole result).
    /// </summary>
    public JToken Post(string method, params object[] parameters)
    {
      string body = new JObject(new JProperty("Method", new JObject(new JProperty("Name", method), new JProperty("Parameters", JArray.FromObject(parameters))))).ToString();
      var answer = Http("post/" + method + ".json", body);
      Assert.Equal(200, answer.Item1);
      JToken result = JObject.Parse(answer.Item3)["Method"]["Result"];
      return result["Value"] ?? result;
    }

    public string[] ActiveTags()
    {
      return Post("GetActivePropertyTags", "t", "")["StringValues"][0].ToObject<string[]>();
    }

    /// <summary>
    /// Activates a configuration file (the server clears the old objects and loads the new ones on a worker
    /// thread) and waits until none of the devices from before is left and the active tags are the expected
    /// ones; returns the last tags seen.
    /// </summary>
    public string[] Activate(string file, params string[] expectedTags)
    {
      var before = Controller.DataConnector.TagMappedDevices.Values.ToArray();
      Assert.True(Client.ActivateConfiguration(file));
      string[] tags = new string[0];
      for (int i = 0; i < 50; i++)
      {
        System.Threading.Thread.Sleep(100);
        // The devices first: once the old ones are gone, the tags (read under the server's lock) are new.
        if (Controller.DataConnector.TagMappedDevices.Values.Intersect(before).Any()) continue;
        tags = ActiveTags();
        if (new HashSet<string>(tags).SetEquals(expectedTags)) break;
      }
      return tags;
    }

    #endregion
  }

  [CollectionDefinition("Server")]
  public class ServerCollection : ICollectionFixture<ServerFixture>
  {
  }
}
