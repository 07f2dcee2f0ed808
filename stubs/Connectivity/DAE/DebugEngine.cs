// Stand-in for the framework's DebugEngine (VALTABEX.Project.Extensions.Connectivity.DAE), which the original
// wrote to the Windows Event Log. This one writes each entry as one line to the console or, when the
// "<prefix>.DebugEngine.LogFile" variable names a file, appends it there.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;

namespace VALTABEX.Project.Extensions.Connectivity.DAE
{
  public static class DebugEngine
  {
    #region fields
    private static readonly object _WriteLock = new object();
    private static string _Prefix = string.Empty;
    private static string _LogFile = string.Empty;
    private static volatile bool _AuditEnabled = false;
    #endregion

    #region properties
    /// <summary>
    /// The debug switch read from "&lt;prefix&gt;.DebugEngine.State" ("on" or "off"). Entries are written whatever its value.
    /// </summary>
    public static string State { get; private set; } = "off";

    public static ConcurrentDictionary<string, bool> AuditMethods { get; } = new ConcurrentDictionary<string, bool>();

    public static ConcurrentDictionary<string, bool> AuditTags { get; } = new ConcurrentDictionary<string, bool>();

    public static bool AuditEnabled
    {
      get { return _AuditEnabled; }
      set { _AuditEnabled = value; }
    }
    #endregion

    #region methods
    /// <summary>
    /// Reads "&lt;prefix&gt;.DebugEngine.State" and "&lt;prefix&gt;.DebugEngine.LogFile" from the machine
    /// environment, or from the process environment where the machine has none. Without a prefix the last
    /// one is used again.
    /// </summary>
    public static void UpdateFromEnvironment(string prefix = null)
    {
      try
      {
        if (prefix != null)
        {
          _Prefix = prefix;
        }
        string state = readVariable("State");
        State = string.Equals(state, "on", StringComparison.OrdinalIgnoreCase) ? "on" : "off";
        _LogFile = readVariable("LogFile") ?? string.Empty;
      }
      catch (Exception ex)
      {
        CreateLogEntry("[DebugEngine.UpdateFromEnvironment] " + ex.Message, EventLogEntryType.Error);
      }
    }

    public static bool WantMethodAudit(string methodName)
    {
      bool wanted;
      return AuditEnabled && methodName != null && AuditMethods.TryGetValue(methodName, out wanted) && wanted;
    }

    public static bool WantTagAudit(string tag)
    {
      bool wanted;
      return AuditEnabled && tag != null && AuditTags.TryGetValue(tag, out wanted) && wanted;
    }

    /// <summary>
    /// All callers write from catch blocks, so an entry without a type is an error.
    /// </summary>
    public static void CreateLogEntry(string message)
    {
      CreateLogEntry(message, EventLogEntryType.Error);
    }

    /// <summary>
    /// Thread-safe and never throws.
    /// </summary>
    public static void CreateLogEntry(string message, EventLogEntryType type)
    {
      try
      {
        string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff}\t{1}\t{2}", DateTime.Now, type, message);
        lock (_WriteLock)
        {
          if (string.IsNullOrEmpty(_LogFile))
          {
            Console.Out.WriteLine(line);
          }
          else
          {
            File.AppendAllText(_LogFile, line + Environment.NewLine);
          }
        }
      }
      catch { }
    }

    private static string readVariable(string identifier)
    {
      string name = string.Format("{0}.DebugEngine.{1}", _Prefix, identifier);
      string value = null;
      try
      {
        value = Environment.GetEnvironmentVariable(name, EnvironmentVariableTarget.Machine);
      }
      catch { }
      return value ?? Environment.GetEnvironmentVariable(name);
    }
    #endregion
  }
}
