// Stand-in for the framework's ControllerBase (VALTABEX.Project.Extensions.Connectivity.Clients), the base of
// client controllers: the server's availability, and the question for the server's HTTP port put to the
// server's B2ValtabexAdapter (see B2Valtabex/B2ValtabexAdapter.cs).
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using VALTABEX.Project.Extensions.Connectivity.B2Valtabex;
using VALTABEX.Project.Extensions.Connectivity.DAE;
using VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier;

namespace VALTABEX.Project.Extensions.Connectivity.Clients
{
  public abstract class ControllerBase
  {
    #region fields
    private const int _Timeout = 3000;
    private volatile bool _ServerAvailable = false;
    #endregion

    /// <summary>
    /// Read from other threads (timers of the client and the configurator).
    /// </summary>
    public bool ServerAvailable
    {
      get { return _ServerAvailable; }
      protected set { _ServerAvailable = value; }
    }

    /// <summary>
    /// Asks the adapter at serverLocation:b2ValtabexPort for the server's HTTP port, with the request compressed
    /// if useJsonCompression is set. Returns 0 if the port cannot be had.
    /// </summary>
    protected int fetchHttpPortFromServer(string serverLocation, int b2ValtabexPort, bool useJsonCompression)
    {
      int result = 0;
      try
      {
        using (TcpClient client = new TcpClient())
        {
          if (!client.ConnectAsync(serverLocation, b2ValtabexPort).Wait(_Timeout))
          {
            throw new TimeoutException(string.Format("No answer from {0}:{1}.", serverLocation, b2ValtabexPort));
          }
          client.ReceiveTimeout = _Timeout;
          NetworkStream stream = client.GetStream();

          IBasicSerializer serializer = new BasicJsonSerializer();
          RequestCarrier request = new RequestCarrier();
          request.Method.Name = B2ValtabexAdapter.HttpPortQuestion;
          request.Method.Parameters = new object[0];
          string question = serializer.SerializeRequest(request);

          StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
          writer.WriteLine(useJsonCompression ? question.Compress() : question);
          string answer = new StreamReader(stream, Encoding.UTF8).ReadLine();
          if (answer != null)
          {
            ResponseCarrier response = serializer.DeserializeResponse(answer.StartsWith("{") ? answer : answer.Decompress());
            result = Convert.ToInt32(response.Method.Result);
          }
        }
      }
      catch (Exception ex)
      {
        Exception cause = ex is AggregateException && ex.InnerException != null ? ex.InnerException : ex;
        DebugEngine.CreateLogEntry("[ControllerBase.fetchHttpPortFromServer] " + cause.Message, EventLogEntryType.Error);
      }
      return result;
    }
  }
}
