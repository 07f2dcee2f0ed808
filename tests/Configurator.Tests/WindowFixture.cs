using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using VALTABEX.Services.ModbusConnect.Configurator;
using Xunit;
using Srv = VALTABEX.Project.Extensions.ModbusConnect;
using Cli = VALTABEX.Project.Extensions.ModbusConnectClient;

// One server for the whole run, stopped by one test; windows share static state (settings, timers).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Configurator.Tests
{
  /// <summary>
  /// Runs the server in this process as the host does (Extension.LoadInstance) on free ports, written
  /// into this output folder's copies of the server's and the client's .dll.config, which the
  /// configurator reads as it does beside its exe.
  /// </summary>
  public sealed class ServerFixture : IDisposable
  {
    public Srv.Extension Server;

    public ServerFixture()
    {
      var settings = Srv.ExtensionSettings.BuildFromConfig();
      settings.HttpPort = FreePort();
      settings.B2ValtabexLocalPort = FreePort();
      Assert.True(settings.SaveToFile());

      string clientConfig = new Uri(typeof(Cli.Controller).Assembly.CodeBase).LocalPath + ".config";
      XDocument config = XDocument.Load(clientConfig);
      foreach (XElement setting in config.Descendants("setting"))
      {
        string name = setting.Attribute("name").Value;
        if (name == "HttpPort") setting.Element("value").Value = settings.HttpPort.ToString();
        if (name == "B2ValtabexPort") setting.Element("value").Value = settings.B2ValtabexLocalPort.ToString();
      }
      config.Save(clientConfig);
      Start();
    }

    public void Start()
    {
      Server = new Srv.Extension();
      Assert.True(Server.LoadInstance());
    }

    public void Stop()
    {
      Assert.True(Server.ReleaseInstance());
    }

    public void Dispose()
    {
      Server.ReleaseInstance();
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

  [CollectionDefinition("Server")]
  public class ServerCollection : ICollectionFixture<ServerFixture>
  {
  }

  /// <summary>
  /// A window on the one UI thread of the tests; Main opens the main window as Program does (new FormMain(args)). Calls go to
  /// that thread by Invoke.
  /// </summary>
  public sealed class Window : IDisposable
  {
    private static Control _Invoker;
    private readonly ManualResetEventSlim _Closed = new ManualResetEventSlim();

    public Form Form { get; private set; }

    public Window(Func<Form> create)
    {
      StartThread();
      var shown = new ManualResetEventSlim();
      Exception error = null;
      _Invoker.BeginInvoke((Action)(() =>
      {
        try
        {
          Form = create();
          Form.Shown += (s, e) => shown.Set();
          Form.FormClosed += (s, e) => _Closed.Set();
          Form.Show();
        }
        catch (Exception ex)
        {
          error = ex;
          shown.Set();
        }
      }));
      Assert.True(shown.Wait(TimeSpan.FromSeconds(30)), "The window did not open.");
      Assert.Null(error);
    }

    public static Window Main(params string[] args)
    {
      return new Window(() => new FormMain(args));
    }

    /// <summary>
    /// The windows run on the UI thread of the engine tests (EngineUi): two threads with message
    /// loops in one process hang Mono's Windows Forms.
    /// </summary>
    private static void StartThread()
    {
      if (_Invoker != null) return;
      EngineUi.StartThread();
      _Invoker = EngineUi.Ui(() =>
      {
        var invoker = new Control();
        invoker.CreateControl();
        return invoker;
      });
    }

    public T Ui<T>(Func<T> function)
    {
      return (T)_Invoker.Invoke(function);
    }

    public void Ui(Action action)
    {
      _Invoker.Invoke(action);
    }

    /// <summary>
    /// A private field of the form (a control, menu item or component) or of a dialog.
    /// </summary>
    public static T Field<T>(object owner, string name)
    {
      return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
    }

    public T Field<T>(string name)
    {
      return Ui(() => Field<T>(Form, name));
    }

    /// <summary>
    /// Clicks a menu or tool strip item without waiting, since the click may open a modal dialog.
    /// </summary>
    public void Click(string item)
    {
      _Invoker.BeginInvoke((Action)(() => Field<ToolStripItem>(Form, item).PerformClick()));
    }

    /// <summary>
    /// Polls on the window's thread until the probe gives a value.
    /// </summary>
    public T WaitFor<T>(Func<T> probe, int seconds = 15) where T : class
    {
      DateTime end = DateTime.Now.AddSeconds(seconds);
      T result = null;
      while ((result = Ui(probe)) == null && DateTime.Now < end) Thread.Sleep(100);
      Assert.NotNull(result);
      return result;
    }

    public void WaitUntil(Func<bool> condition, int seconds = 15)
    {
      WaitFor(() => condition() ? string.Empty : null, seconds);
    }

    public TDialog WaitForDialog<TDialog>() where TDialog : Form
    {
      return WaitFor(() => Application.OpenForms.OfType<TDialog>().FirstOrDefault());
    }

    /// <summary>
    /// Waits until the window is closed (e.g. by its OK button).
    /// </summary>
    public void Join()
    {
      Assert.True(_Closed.Wait(TimeSpan.FromSeconds(10)), "The window did not close.");
    }

    public void Dispose()
    {
      if (!_Closed.IsSet) Ui(() => Form.Close());
      _Closed.Wait(TimeSpan.FromSeconds(10));
    }
  }
}
