// Stand-in for the framework's data extension methods (VALTABEX.Project.Extensions.Connectivity.DAE):
// gzip compression of bytes and strings, and the "1"/"0" form of booleans in configuration strings.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace VALTABEX.Project.Extensions.Connectivity.DAE
{
  public static class DataExtensions
  {
    #region compression
    public static byte[] Compress(this byte[] data)
    {
      using (MemoryStream output = new MemoryStream())
      {
        using (GZipStream gzip = new GZipStream(output, CompressionMode.Compress))
        {
          gzip.Write(data, 0, data.Length);
        }
        return output.ToArray();
      }
    }

    public static byte[] Decompress(this byte[] data)
    {
      using (GZipStream gzip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
      {
        using (MemoryStream output = new MemoryStream())
        {
          gzip.CopyTo(output);
          return output.ToArray();
        }
      }
    }

    /// <summary>
    /// Base64 of the gzipped UTF-8 bytes, so that the result can be kept in a settings file.
    /// </summary>
    public static string Compress(this string text)
    {
      return Convert.ToBase64String(Encoding.UTF8.GetBytes(text).Compress());
    }

    /// <summary>
    /// Reverses Compress. Null or an empty string gives an empty string.
    /// </summary>
    public static string Decompress(this string text)
    {
      return string.IsNullOrEmpty(text) ? string.Empty : Encoding.UTF8.GetString(Convert.FromBase64String(text).Decompress());
    }
    #endregion

    #region booleans
    /// <summary>
    /// Accepts "1", "0", "true" and "false"; anything else throws FormatException.
    /// </summary>
    public static bool ToBoolean(this string text)
    {
      string trimmed = text.Trim();
      if (trimmed == "1") return true;
      if (trimmed == "0") return false;
      return bool.Parse(trimmed);
    }

    public static string ToNumericLiteral(this bool value)
    {
      return value ? "1" : "0";
    }
    #endregion
  }
}
