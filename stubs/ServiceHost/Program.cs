// Stand-in for the host process that loads the extensions (the B-CON web service process, or the
// Windows service "Modbus2B-CON"). It does the host's part and no more: it creates each extension
// class named on its command line, calls LoadInstance(), stays up until it is stopped (Enter, SIGINT
// or SIGTERM) and then calls ReleaseInstance() in reverse order.
//
//   mono ServiceHost.exe VALTABEX.Project.Extensions.ModbusConnect.dll [VALTABEX.Project.Extensions.ModbusConnectClient.dll]
//
// An argument is an assembly file (beside this program or a path), whose class "Extension" is loaded,
// or an assembly-qualified type name. The server restarts its host by starting this program again
// with the single argument "restart"; the extension list then comes from the environment, where the
// first run left it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace ServiceHost
{
  internal static class Program
  {
    private const string ExtensionsVariable = "ServiceHost.Extensions";
    private static readonly ManualResetEvent _Stop = new ManualResetEvent(false);

    private static int Main(string[] args)
    {
      if (args.Length == 1 && args[0] == "restart")
      {
        args = (Environment.GetEnvironmentVariable(ExtensionsVariable) ?? string.Empty).Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
      }
      if (args.Length == 0)
      {
        Console.Error.WriteLine("usage: ServiceHost.exe <extension assembly or type> [...]");
        return 2;
      }
      Environment.SetEnvironmentVariable(ExtensionsVariable, string.Join("|", args));

      var loaded = new List<object>();
      foreach (string name in args)
      {
        object extension = CreateExtension(name);
        bool result = (bool)extension.GetType().GetMethod("LoadInstance", Type.EmptyTypes).Invoke(extension, null);
        Console.WriteLine("{0}.LoadInstance() = {1}", extension.GetType().FullName, result);
        loaded.Add(extension);
      }

      WaitForStop();

      foreach (object extension in Enumerable.Reverse(loaded))
      {
        bool result = (bool)extension.GetType().GetMethod("ReleaseInstance", Type.EmptyTypes).Invoke(extension, null);
        Console.WriteLine("{0}.ReleaseInstance() = {1}", extension.GetType().FullName, result);
      }
      return 0;
    }

    private static object CreateExtension(string name)
    {
      Type type;
      if (name.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
      {
        string path = File.Exists(name) ? Path.GetFullPath(name) : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
        type = Assembly.LoadFrom(path).GetTypes().First(t => t.Name == "Extension" && t.GetMethod("LoadInstance", Type.EmptyTypes) != null);
      }
      else
      {
        type = Type.GetType(name, true);
      }
      return Activator.CreateInstance(type);
    }

    /// <summary>
    /// Returns after a line on the console (Enter) or a stop signal. The end of a redirected input
    /// does not stop the host, so it can run in the background.
    /// </summary>
    private static void WaitForStop()
    {
      var inputReader = new Thread(() => { if (Console.In.ReadLine() != null) _Stop.Set(); }) { IsBackground = true };
      inputReader.Start();

      if (Type.GetType("Mono.Runtime") != null)
      {
        var signalWaiter = new Thread(WaitForUnixSignal) { IsBackground = true };
        signalWaiter.Start();
      }
      else
      {
        Console.CancelKeyPress += (sender, e) => { e.Cancel = true; _Stop.Set(); };
      }

      Console.WriteLine("Running; press Enter or send SIGINT/SIGTERM to stop.");
      _Stop.WaitOne();
    }

    private static void WaitForUnixSignal()
    {
      var signals = new Mono.Unix.UnixSignal[]
      {
        new Mono.Unix.UnixSignal(Mono.Unix.Native.Signum.SIGINT),
        new Mono.Unix.UnixSignal(Mono.Unix.Native.Signum.SIGTERM)
      };
      Mono.Unix.UnixSignal.WaitAny(signals);
      _Stop.Set();
    }
  }
}
