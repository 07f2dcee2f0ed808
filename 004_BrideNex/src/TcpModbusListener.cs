using BrideNex.Core;
using BrideNex.Core.Base;
using BrideNex.DataAdapter;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

internal sealed partial class TcpModbusListener : ModbusListener
{
    #region Private Member

    private System.Net.Sockets.TcpListener tcpListener;
    private int port = 502;
    private eRegisterMode _RegisterMode;
    private Statistics _statistics;
    private Dictionary<object, TcpSession> connectedClients = new Dictionary<object, TcpSession>();

    #endregion Private Member

    #region Konstruktoren

    private TcpModbusListener()
    {
    }

    /// <summary>
    /// Initialisiert eine neue Instanz der TcpModbusListener - Klasse.
    /// </summary>
    internal TcpModbusListener(string name, Statistics statistics)
    {
        this._statistics = statistics;

        // TCP Server Settings
        this.Name = name;

        // Communication settings
        this.TypeOfCommunication = eTypeOfCommunication.TCP;

        // Logging
        this._LogPrefix = "/TS";
    }

    internal TcpModbusListener(string name, int port, Statistics statistics)
    {
        this._statistics = statistics;

        // TCP Server Settings
        this.Name = name;
        this.port = port;

        // Communication settings
        this.TypeOfCommunication = eTypeOfCommunication.TCP;

        // Logging
        this._LogPrefix = "/TS";
    }

    /// <summary>
    /// Dispose
    /// </summary>
    public override void Dispose()
    {
        this.Close();
    }

    /// <summary>
    /// Gib den Aktuelle Parameter wieder wie Port,....
    /// </summary>
    /// <returns>Die Parameter des Listeners</returns>
    public override string GetListenerParameterString()
    {
        StringBuilder sb = new StringBuilder("Port=");
        sb.Append(this.port.ToString());
        return sb.ToString();
    }

    public override Dictionary<string, object> GetListenerParameter()
    {
        return new Dictionary<string, object>()
        {
            {"port",this.port}
        };
    }

    #endregion Konstruktoren

    #region Listener connect, disconnect and wait for connection close

    /// <summary>
    /// Startet die TCP Communication
    /// </summary>
    internal override void Open(eRegisterMode registerMode)
    {
        try
        {
            if (this.tcpListener != null)
                this.Close();

            this.updateConnectionState(eConnectionState.opening);
            this.AddToLog(new LogEntry(DateTime.Now, this._LogPrefix + " " + Name, sLogTexts.GetText(eLogTextIDs.INFORMATION001), eLogLevel.Information));
            this.AddToLog(new LogEntry(DateTime.Now, this._LogPrefix + " " + Name, "Port=" + this.port.ToString(), eLogLevel.Information));
            this._RegisterMode = registerMode;
            // Binding to IPv6Any with IPv6Only switched off accepts IPv4 and IPv6 clients on one
            // socket.
            this.tcpListener = new System.Net.Sockets.TcpListener(new IPEndPoint(IPAddress.IPv6Any, this.port));
            this.tcpListener.Server.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, 0);
            this.tcpListener.Start();
            this.updateConnectionState(eConnectionState.open);
            // Only one accept is pending at a time; OnClientConnect posts the next one.
            this.tcpListener.Server.BeginAccept(new AsyncCallback(OnClientConnect), null);
        }
        catch (Exception ex)
        {
            this.AddToLog(new LogEntry(DateTime.Now, this._LogPrefix + " " + Name, ex.Message + Environment.NewLine + ex.StackTrace, eLogLevel.Error));
            throw ex;
        }
    }

    /// <summary>
    /// Stopt die TCP Communiction.
    /// </summary>
    internal override void Close()
    {
        lock (this)
        {
            try
            {
                this.updateConnectionState(eConnectionState.closing);
                this.AddToLog(new LogEntry(DateTime.Now, this._LogPrefix + " " + Name, sLogTexts.GetText(eLogTextIDs.INFORMATION002), eLogLevel.Information));

                if (tcpListener != null)
                    this.tcpListener.Stop();

                foreach (var item in connectedClients.Values)
                {
                    item.myClose();
                }

                // The list is also cleared in finally, so a failing myClose never leaves stale
                // sessions behind.
                connectedClients.Clear();
            }
            catch (Exception)
            {
            }
            finally
            {
                connectedClients.Clear();
            }
            this.updateConnectionState(eConnectionState.closed);
            // The 500 ms pause inside the lock gives pending accept callbacks time to see the
            // stopped listener.
            Thread.Sleep(500);
        }
    }

    /// <summary>
    /// Prüft, ob die Verbindung des Absenders noch besteht, und entfernt sie sonst.
    /// </summary>
    internal override bool StartReceive(object connectionSender)
    {
        // Lookups use the sender object as the key, while entries are stored under the remote
        // endpoint string. Both must compare equal for the lookup to succeed. The sessions are
        // touched from several threads, so only under the lock.
        lock (this)
        {
            if (this.connectedClients.ContainsKey(connectionSender))
            {
                TcpSession _myConnection = connectedClients[connectionSender];
                if (!_myConnection.isConnected())
                {
                    _myConnection.myClose();
                    // Handlers are detached so the closed session no longer calls back into this
                    // listener.
                    _myConnection.myConnectionResponse -= new EventHandler<RequestEventArgs>(OnComingResponse);
                    _myConnection.myEventLog -= new EventHandler<LogEntry>(OnComingEventLog);
                    _myConnection.myEventConnectionClosed -= new EventHandler<ClosedEventArgs>(OnComingEventConnectionClosed);
                    connectedClients.Remove(_myConnection.myEndPoint_string);

                    return false;
                }

                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Send: Send Data to Specific Connection(Raw Protocol Logical).
    /// </summary>
    /// <param name="connectionSender">Connection: Connection initiated Object.</param>
    /// <param name="modbusRequestResult">Modbus: Response packet must be snapshot of Request packet</param>
    /// <returns></returns>
    internal override bool SendResponse(object connectionSender, ModbusResult modbusRequestResult)
    {
        try
        {
            ModbusFrame mbap = new ModbusFrame(eTypeOfCommunication.TCP, this._RegisterMode);
            try
            {
                mbap.BuildResponse(modbusRequestResult);

                // A response for an unknown or already removed connection is dropped and reports
                // false. The session is looked up under the lock and sent to outside it.
                TcpSession myConn = null;
                lock (this)
                {
                    if (this.connectedClients.ContainsKey(connectionSender))
                        myConn = this.connectedClients[connectionSender];
                }
                if (myConn != null)
                {
                    // A failed send is treated as a dead connection, which is closed and removed.
                    if (myConn.SendData(mbap.GetPayload()))
                    {
                        _statistics.RecordOutgoingBytes((uint)mbap.GetPayload().Length);
                    }
                    else
                    {
                        myConn.myClose();
                        myConn.myConnectionResponse -= new EventHandler<RequestEventArgs>(OnComingResponse);
                        myConn.myEventLog -= new EventHandler<LogEntry>(OnComingEventLog);
                        myConn.myEventConnectionClosed -= new EventHandler<ClosedEventArgs>(OnComingEventConnectionClosed);
                        lock (this)
                            connectedClients.Remove(myConn.myEndPoint_string);
                        return false;
                    }

                    return true;
                }

                return false;
            }
            finally
            {
                mbap.Dispose();
            }
        }
        catch (Exception ex)
        {
            this.AddToLog(new LogEntry(DateTime.Now, "MS ", "SendResponse: " + ex.Message + ex.StackTrace, eLogLevel.Error));
            return false;
        }
    }

    /// <summary>
    /// Event für neue Verbindung, eine neue Verbindung defininen und neuen Client / Modbus Master verbinden
    /// </summary>
    /// <param name="ar"></param>
    [DebuggerStepThrough]
    private void OnClientConnect(IAsyncResult ar)
    {
        TcpClient newClient = null;
        try
        {
            System.Net.Sockets.Socket clientSocket = this.tcpListener.Server.EndAccept(ar);
            newClient = new TcpClient();
            newClient.Client = clientSocket;
            this.AddToLog(new LogEntry(DateTime.Now, this._LogPrefix + " " + Name, sLogTexts.GetText(eLogTextIDs.INFORMATION005) + newClient.Client.RemoteEndPoint, eLogLevel.Information));

            TcpSession newConnection = new TcpSession(newClient, newClient.Client.RemoteEndPoint);
            newConnection.myConnectionResponse += new EventHandler<RequestEventArgs>(OnComingResponse);
            newConnection.myEventLog += new EventHandler<LogEntry>(OnComingEventLog);
            newConnection.myEventConnectionClosed += new EventHandler<ClosedEventArgs>(OnComingEventConnectionClosed);
            // Add throws ArgumentException if this endpoint string is already present. The catch
            // below then closes the new client and accepting goes on.
            lock (this)
                connectedClients.Add(newClient.Client.RemoteEndPoint.ToString(), newConnection);

            // A session that is already disconnected is removed again at once.
            if (!newConnection.isConnected())
            {
                newConnection.myClose();
                newConnection.myConnectionResponse -= new EventHandler<RequestEventArgs>(OnComingResponse);
                newConnection.myEventLog -= new EventHandler<LogEntry>(OnComingEventLog);
                newConnection.myEventConnectionClosed -= new EventHandler<ClosedEventArgs>(OnComingEventConnectionClosed);
                lock (this)
                    connectedClients.Remove(newConnection.myEndPoint_string);
            }
            else
                newConnection.myBeginRead();

            // next client connection
            this.tcpListener.Server.BeginAccept(new AsyncCallback(OnClientConnect), null);
        }
        catch (ObjectDisposedException) { }
        catch (Exception)
        {
            // A client that failed while being taken in (a duplicate endpoint, a reset before the
            // accept ran) is closed, and the next client is still accepted. A listener stopped
            // meanwhile refuses the new accept, which ends accepting.
            if (newClient != null)
                newClient.Close();
            try
            {
                this.tcpListener.Server.BeginAccept(new AsyncCallback(OnClientConnect), null);
            }
            catch (Exception) { }
        }
    }

    private void OnComingEventLog(object sender, LogEntry e)
    {
        this.AddToLog(e);
    }

    private void OnComingResponse(object sender, RequestEventArgs e)
    {
        ModbusFrame mbap = new ModbusFrame(eTypeOfCommunication.TCP, this._RegisterMode);
        ModbusRequest mr = null;
        // Every received TCP message counts as incoming bytes, including ones that fail to parse.
        _statistics.RecordIncomingBytes((uint)e.GetReceivedBytes().Count);
        if (mbap.TryParseRequest(e.GetReceivedBytes().ToArray()))
        {
            mr = BrideNex.Core.RequestBuilder.FrameRequestBuilder.CreateRequestFromMaster(mbap, this._RegisterMode);
            mr.SetIdentifier(e.GetAdapterId().ToString());
        }
        else
        {
            mr = BrideNex.Core.RequestBuilder.FrameRequestBuilder.CreateRequestFromMaster(e.GetReceivedBytes().ToArray());
            mr.SetIdentifier(e.GetAdapterId().ToString());
        }
        this.OnResponse(mr);
    }

    private void OnComingEventConnectionClosed(object sender, ClosedEventArgs e)
    {
        // Entries are keyed by the endpoint string, so the adapter id is converted with ToString
        // to find the entry.
        lock (this)
        {
            if (connectedClients.ContainsKey(e.GetAdapterId().ToString()))
            {
                TcpSession myConn = connectedClients[e.GetAdapterId().ToString()];
                // unsubscribe
                myConn.myConnectionResponse -= new EventHandler<RequestEventArgs>(OnComingResponse);
                myConn.myEventLog -= new EventHandler<LogEntry>(OnComingEventLog);
                myConn.myEventConnectionClosed -= new EventHandler<ClosedEventArgs>(OnComingEventConnectionClosed);

                // remove
                myConn.myClose();
                connectedClients.Remove(e.GetAdapterId().ToString());
            }
        }
    }

    private sealed partial class TcpSession
    {
        #region private properties
        private EventHandler<LogEntry> myLog;
        private TcpClient myClient;
        private EndPoint myAdapterID;
        private NetworkStream myNetworkStream;

        private EventHandler<RequestEventArgs> myConnectionResponseEH;
        private EventHandler<ClosedEventArgs> myConnectionClosedEH;

        /// <summary>
        /// Six bytes hold the fixed part of the MBAP header. The remaining bytes go into dataBytes.
        /// </summary>
        private byte[] headerBytes = new byte[6];
        private byte[] dataBytes = new byte[0];

        private string logPrefix = "/TS ";
        #endregion

        internal TcpSession(TcpClient tcpClient, EndPoint myAdapterId)
        {
            this.myClient = tcpClient;
            this.myAdapterID = myAdapterId;
            this.myNetworkStream = this.myClient.GetStream();
        }
    }

    private sealed partial class RequestEventArgs : EventArgs
    {
        private EndPoint myIAdapterId;
        private List<byte> receivedBytes = new List<byte>();

        internal RequestEventArgs(byte[] header, byte[] data, EndPoint myAdapterId)
        {
            // Header and data are joined into one buffer because TryParseRequest expects a whole
            // frame.
            this.receivedBytes.AddRange(header);
            this.receivedBytes.AddRange(data);
            this.myIAdapterId = myAdapterId;
        }
    }

    private sealed partial class ClosedEventArgs : EventArgs
    {
        private EndPoint myIAdapterId;

        internal ClosedEventArgs(EndPoint myAdapterId)
        {
            this.myIAdapterId = myAdapterId;
        }
    }
    #endregion Listener connect, disconnect and wait for connection close
}
