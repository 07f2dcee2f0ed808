// Stand-in for the framework's B2ValtabexAdapter (VALTABEX.Project.Extensions.Connectivity.B2Valtabex), the
// server's link to the B-CON system, which is not here. It listens on its local address and port for one JSON
// RequestCarrier per line and answers each with one ResponseCarrier line: "GetHttpPort" gets the port of the
// SimpleWebServer running in this process, any other name is called on Logic. As value distributor it writes
// each dispatched value (tag, value, quality, time) to the DebugEngine log, from a queue emptied every
// sendInterval milliseconds, instead of sending it to B-CON.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using VALTABEX.Project.Extensions.Connectivity.DAE;
using VALTABEX.Project.Extensions.Connectivity.Enums;
using VALTABEX.Project.Extensions.Connectivity.Interfaces;
using VALTABEX.Project.Extensions.Connectivity.Webserver;
using VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier;

namespace VALTABEX.Project.Extensions.Connectivity.B2Valtabex
{
  public class B2ValtabexAdapter : IValueDistributor, IEventDistributor, IInformationDistributor
  {
    #region fields
    /// <summary>
    /// The method name of the question for the server's HTTP port.
    /// </summary>
    internal const string HttpPortQuestion = "GetHttpPort";

    private readonly TcpListener _Listener;
    private readonly int _SendInterval;
    private readonly bool _UseJsonCompression;
    private readonly ConcurrentQueue<string> _Dispatched = new ConcurrentQueue<string>();
    private readonly object _FlushLock = new object();
    private Timer _FlushTimer = null;
    private volatile bool _Stopped = false;
    #endregion

    #region constructor and properties
    /// <summary>
    /// A null or empty localIp listens on the loopback address.
    /// </summary>
    public B2ValtabexAdapter(string localIp, int localPort, int sendInterval, bool useJsonCompression)
    {
      IPAddress address = string.IsNullOrEmpty(localIp) ? IPAddress.Loopback : IPAddress.Parse(localIp);
      SenderIP = address.ToString();
      _Listener = new TcpListener(address, localPort);
      _SendInterval = sendInterval;
      _UseJsonCompression = useJsonCompression;
    }

    /// <summary>
    /// The object whose public methods answer the requests that come in.
    /// </summary>
    public object Logic { get; set; }

    /// <summary>
    /// The address the adapter listens on, as the sender of value notifications.
    /// </summary>
    public string SenderIP { get; private set; }
    #endregion

    #region methods
    /// <summary>
    /// Starts listening and returns; each connection is then served on a thread-pool thread until Stop.
    /// </summary>
    public void Start(object state)
    {
      try
      {
        _FlushTimer = new Timer(flushDispatched, null, _SendInterval, _SendInterval);
        _Listener.Start();
        _Listener.BeginAcceptTcpClient(onAccept, null);
      }
      catch (Exception ex)
      {
        DebugEngine.CreateLogEntry("[B2ValtabexAdapter.Start] " + ex.Message, EventLogEntryType.Error);
      }
    }

    public void Stop()
    {
      _Stopped = true;
      try
      {
        _Listener.Stop();
        if (_FlushTimer != null)
        {
          _FlushTimer.Dispose();
        }
        flushDispatched(null);
      }
      catch (Exception ex)
      {
        DebugEngine.CreateLogEntry("[B2ValtabexAdapter.Stop] " + ex.Message, EventLogEntryType.Error);
      }
    }

    /// <summary>
    /// Queues the value for the log and returns at once.
    /// </summary>
    public void DispatchValueAsync(IEnumerable<string> subscriberLocations, string tag, object value, DateTime timeStamp, ValueQuality quality)
    {
      _Dispatched.Enqueue(string.Format("[B2ValtabexAdapter.DispatchValue] {0}\t{1}\t{2}\t{3:o}", tag, value, quality, timeStamp));
    }

    private void flushDispatched(object state)
    {
      if (!Monitor.TryEnter(_FlushLock)) return;
      try
      {
        string entry;
        while (_Dispatched.TryDequeue(out entry))
        {
          DebugEngine.CreateLogEntry(entry, EventLogEntryType.Information);
        }
      }
      finally
      {
        Monitor.Exit(_FlushLock);
      }
    }

    /// <summary>
    /// Takes one connection, waits for the next and serves the one taken.
    /// </summary>
    private void onAccept(IAsyncResult asyncResult)
    {
      TcpClient client = null;
      try
      {
        client = _Listener.EndAcceptTcpClient(asyncResult);
      }
      catch (Exception ex)
      {
        // Stop closes the listener, which ends the pending wait with an exception: that one is no error
        if (!_Stopped)
        {
          DebugEngine.CreateLogEntry("[B2ValtabexAdapter.onAccept] " + ex.Message, EventLogEntryType.Error);
        }
      }

      try
      {
        if (!_Stopped)
        {
          _Listener.BeginAcceptTcpClient(onAccept, null);
        }
      }
      catch (Exception ex)
      {
        DebugEngine.CreateLogEntry("[B2ValtabexAdapter.onAccept] " + ex.Message, EventLogEntryType.Error);
      }

      if (client != null)
      {
        serve(client);
      }
    }

    /// <summary>
    /// Answers each request line of one connection. A line that does not start with '{' is compressed JSON;
    /// answers are compressed when the adapter was made with useJsonCompression.
    /// </summary>
    private void serve(TcpClient connection)
    {
      try
      {
        using (TcpClient client = connection)
        {
          NetworkStream stream = client.GetStream();
          StreamReader reader = new StreamReader(stream, Encoding.UTF8);
          StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
          IBasicSerializer serializer = new BasicJsonSerializer();

          string line;
          while ((line = reader.ReadLine()) != null)
          {
            RequestCarrier request = serializer.DeserializeObject(line.StartsWith("{") ? line : line.Decompress());
            ResponseCarrier response = new ResponseCarrier();
            response.Method.Name = request.Method.Name;
            response.Method.Parameters = request.Method.Parameters;
            response.Method.Result = request.Method.Name == HttpPortQuestion ?
              SimpleWebServer.RunningPort :
              new MethodCaller().Invoke<object>(Logic, request.Method.Name, request.Method.Parameters);

            string answer = serializer.SerializeObject(response);
            writer.WriteLine(_UseJsonCompression ? answer.Compress() : answer);
          }
        }
      }
      catch (Exception ex)
      {
        DebugEngine.CreateLogEntry("[B2ValtabexAdapter.serve] " + ex.Message, EventLogEntryType.Error);
      }
    }
    #endregion
  }
}
