// Stand-in for the framework's web extension methods (VALTABEX.Project.Extensions.Connectivity.Webserver):
// reading a resource stream, cache headers, the JSON content type with its charset.
using System;
using System.Globalization;
using System.IO;
using System.Net;

namespace VALTABEX.Project.Extensions.Connectivity.Webserver
{
  public static class WebExtensions
  {
    /// <summary>
    /// Reads the stream to its end, closing it if asked. A null stream (a missing resource) throws.
    /// </summary>
    public static byte[] ReadAllBytes(this Stream stream, bool closeAfterRead)
    {
      if (stream == null)
      {
        throw new ArgumentNullException("stream", "The resource was not found.");
      }
      try
      {
        using (MemoryStream buffer = new MemoryStream())
        {
          stream.CopyTo(buffer);
          return buffer.ToArray();
        }
      }
      finally
      {
        if (closeAfterRead)
        {
          stream.Close();
        }
      }
    }

    /// <summary>
    /// Sets Expires to the given UTC time; a time not in the future also forbids caching.
    /// </summary>
    public static void SetExpiration(this HttpListenerResponse response, DateTime utc)
    {
      response.Headers[HttpResponseHeader.Expires] = utc.ToString("r", CultureInfo.InvariantCulture);
      response.Headers[HttpResponseHeader.CacheControl] = utc <= DateTime.UtcNow ?
        "no-cache" :
        string.Format(CultureInfo.InvariantCulture, "max-age={0}", (int)(utc - DateTime.UtcNow).TotalSeconds);
    }

    /// <summary>
    /// "application/json" becomes "application/json; charset=utf-8"; a type that names a charset stays.
    /// </summary>
    public static string MimeTypeJsonCharsetUtf8(this string mimeType)
    {
      return mimeType.IndexOf("charset", StringComparison.OrdinalIgnoreCase) >= 0 ? mimeType : mimeType + "; charset=utf-8";
    }
  }
}
