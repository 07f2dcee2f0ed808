// Stand-in for the framework's SimpleWebServer (VALTABEX.Project.Extensions.Connectivity.Webserver): an
// HttpListener on one port and path prefix that hands each request to a handler and sends back its bytes.
// Several instances share one port; each gets the requests of its own, longest-matching prefix.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using VALTABEX.Project.Extensions.Connectivity.DAE;

namespace VALTABEX.Project.Extensions.Connectivity.Webserver
{
  /// <summary>
  /// Answers one request: sets status, content type and headers on the response as needed and returns the body.
  /// </summary>
  public delegate byte[] RequestHandler(HttpListenerContext context);

  public class SimpleWebServer
  {
    #region fields
    /// <summary>
    /// The servers of this process that are listening, with their ports.
    /// </summary>
    private static readonly ConcurrentDictionary<SimpleWebServer, int> _Running = new ConcurrentDictionary<SimpleWebServer, int>();

    private readonly HttpListener _Listener = new HttpListener();
    private readonly RequestHandler _Handler;
    private readonly int _Port;
    private volatile bool _Stopped = false;
    #endregion

    #region constructor and properties
    public SimpleWebServer(int port, string virtualPath, RequestHandler handler)
    {
      string trimmed = (virtualPath ?? string.Empty).Trim('/');
      string path = trimmed.Length == 0 ? "/" : "/" + trimmed + "/";
      _Port = port;
      _Handler = handler;
      _Listener.Prefixes.Add(string.Format("http://+:{0}{1}", port, path));
    }

    public bool IsListening
    {
      get { return _Listener.IsListening; }
    }

    /// <summary>
    /// The port of a listening server in this process, or 0 if none listens.
    /// </summary>
    internal static int RunningPort
    {
      get { return _Running.Values.FirstOrDefault(); }
    }
    #endregion

    #region methods
    /// <summary>
    /// Starts listening and returns; each request is then served on a thread-pool thread until Stop.
    /// </summary>
    public void Start(object state)
    {
      try
      {
        _Listener.Start();
        _Running[this] = _Port;
        _Listener.BeginGetContext(onContext, null);
      }
      catch (Exception ex)
      {
        DebugEngine.CreateLogEntry("[SimpleWebServer.Start] " + ex.Message, System.Diagnostics.EventLogEntryType.Error);
      }
    }

    public void Stop()
    {
      int port;
      _Stopped = true;
      _Running.TryRemove(this, out port);
      try
      {
        if (_Listener.IsListening)
        {
          _Listener.Stop();
        }
        _Listener.Close();
      }
      catch (Exception ex)
      {
        DebugEngine.CreateLogEntry("[SimpleWebServer.Stop] " + ex.Message, System.Diagnostics.EventLogEntryType.Error);
      }
    }

    /// <summary>
    /// Takes one request, waits for the next and serves the one taken.
    /// </summary>
    private void onContext(IAsyncResult asyncResult)
    {
      HttpListenerContext context = null;
      try
      {
        context = _Listener.EndGetContext(asyncResult);
      }
      catch (Exception ex)
      {
        // Stop closes the listener, which ends the pending wait with an exception: that one is no error
        if (!_Stopped)
        {
          DebugEngine.CreateLogEntry("[SimpleWebServer.onContext] " + ex.Message, System.Diagnostics.EventLogEntryType.Error);
        }
      }

      try
      {
        if (!_Stopped && _Listener.IsListening)
        {
          _Listener.BeginGetContext(onContext, null);
        }
      }
      catch (Exception ex)
      {
        DebugEngine.CreateLogEntry("[SimpleWebServer.onContext] " + ex.Message, System.Diagnostics.EventLogEntryType.Error);
      }

      if (context != null)
      {
        serve(context);
      }
    }

    /// <summary>
    /// Keeps what the handler set on the response; answers 500 if it throws.
    /// </summary>
    private void serve(HttpListenerContext context)
    {
      try
      {
        byte[] body;
        try
        {
          body = _Handler(context) ?? new byte[0];
        }
        catch (Exception ex)
        {
          DebugEngine.CreateLogEntry("[SimpleWebServer.serve] " + ex.Message, System.Diagnostics.EventLogEntryType.Error);
          context.Response.StatusCode = 500;
          body = new byte[0];
        }
        context.Response.ContentLength64 = body.Length;
        context.Response.OutputStream.Write(body, 0, body.Length);
      }
      catch (Exception ex)
      {
        DebugEngine.CreateLogEntry("[SimpleWebServer.serve] " + ex.Message, System.Diagnostics.EventLogEntryType.Error);
      }
      finally
      {
        try
        {
          context.Response.Close();
        }
        catch { }
      }
    }

    /// <summary>
    /// True if an HttpListener can be started on the port.
    /// </summary>
    public static bool HttpListenerPortAvailable(int port)
    {
      HttpListener probe = new HttpListener();
      try
      {
        probe.Prefixes.Add(string.Format("http://+:{0}/", port));
        probe.Start();
        return true;
      }
      catch
      {
        return false;
      }
      finally
      {
        try
        {
          probe.Close();
        }
        catch { }
      }
    }

    /// <summary>
    /// The MIME type from the extension of a resource name, which may contain folders and a query.
    /// </summary>
    public static string GetMimeTypeFromResourceName(string resourceName)
    {
      string name = (resourceName ?? string.Empty).Split('?')[0];
      int slash = name.LastIndexOfAny(new char[] { '/', '\\' });
      int dot = name.LastIndexOf('.');
      string extension = dot > slash ? name.Substring(dot).ToLowerInvariant() : string.Empty;

      switch (extension)
      {
        case ".html":
        case ".htm": return "text/html";
        case ".js": return "application/javascript";
        case ".css": return "text/css";
        case ".json": return "application/json";
        case ".txt": return "text/plain";
        case ".xml": return "text/xml";
        case ".png": return "image/png";
        case ".jpg":
        case ".jpeg": return "image/jpeg";
        case ".gif": return "image/gif";
        case ".svg": return "image/svg+xml";
        case ".ico": return "image/x-icon";
        default: return "application/octet-stream";
      }
    }
    #endregion
  }
}
