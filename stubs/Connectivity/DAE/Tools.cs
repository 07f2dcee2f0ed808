// Stand-in for the framework's Tools (VALTABEX.Project.Extensions.Connectivity.DAE): number format, folders,
// the 1904 time base. D reads hidden strings: this stand-in holds no decoder and returns no decoded text.
using System;
using System.Globalization;
using System.IO;

namespace VALTABEX.Project.Extensions.Connectivity.DAE
{
  public static class Tools
  {
    #region fields
    private static readonly NumberFormatInfo _NumberFormat = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
    private static readonly DateTime _Epoch1904 = new DateTime(1904, 1, 1, 0, 0, 0, DateTimeKind.Utc);
    #endregion

    #region properties
    /// <summary>
    /// One writable copy of the invariant number format, shared by all callers.
    /// </summary>
    public static NumberFormatInfo NumberFormat
    {
      get { return _NumberFormat; }
    }

    /// <summary>
    /// The folder of the framework assembly.
    /// </summary>
    public static string AssemblyDirectory
    {
      get { return Path.GetDirectoryName(typeof(Tools).Assembly.Location); }
    }
    #endregion

    #region methods
    /// <summary>
    /// Returns CommonApplicationData/&lt;name&gt;, created if missing, or an empty string if it cannot be had.
    /// </summary>
    public static string GetCommonDataFolder(string name)
    {
      try
      {
        string common = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        if (string.IsNullOrEmpty(common))
        {
          return string.Empty;
        }
        string folder = Path.Combine(common, name);
        Directory.CreateDirectory(folder);
        return folder;
      }
      catch (Exception ex)
      {
        DebugEngine.CreateLogEntry("[Tools.GetCommonDataFolder] " + ex.Message, System.Diagnostics.EventLogEntryType.Warning);
        return string.Empty;
      }
    }

    /// <summary>
    /// Seconds since 1904-01-01 00:00 UTC of a UTC time.
    /// </summary>
    public static double TimeToSecSince1904(DateTime utc)
    {
      return (utc - _Epoch1904).TotalSeconds;
    }

    /// <summary>
    /// Reads a hidden string. No decoder is part of this stand-in: it returns an empty string.
    /// </summary>
    public static string D(this string cipher, string key)
    {
      return string.Empty;
    }
    #endregion
  }
}
