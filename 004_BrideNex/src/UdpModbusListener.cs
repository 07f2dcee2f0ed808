using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net;
using BrideNex.Core;
using BrideNex.DataAdapter;

/// <summary>
/// Receives Modbus requests over UDP. Each datagram is handled on its own thread, and the sender's
/// endpoint is kept for the reply.
/// </summary>
internal sealed class UdpModbusListener : ModbusListener
{
    Socket slaveSocket = null;
    int port = 502;
    eRegisterMode registermode;
    bool listening = false;

    Statistics statistics;

    UdpModbusListener()
    {
        logsource = "["+this.GetType().Name+"]";
    }

    internal UdpModbusListener(string Name, Statistics stats)
    {
        this.statistics = stats;
        SetName(Name);
        SetType(eTypeOfCommunication.UDP);
        logsource = "[" + this.GetType().Name + "]";
    }
    internal UdpModbusListener(string Name, int portnr, Statistics stats)
    {
        this.statistics = stats;
        SetName(Name);
        port = portnr;
        SetType(eTypeOfCommunication.UDP);
        logsource = "[" + this.GetType().Name + "]";
    }

    public override void Dispose()
    {
        Close();
    }

    public override string GetListenerParameterString()
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder("Port=");
        sb.Append(port.ToString());
        return sb.ToString();
    }
    public override Dictionary<string, object> GetListenerParameter()
    {
        return new Dictionary<string, object> { { "Port", port } };
    }

    internal override void Open(eRegisterMode mode)
    {
        try
        {
            // The existing socket is closed first, so rebinding to the same port does not fail
            // because the port is still in use.
            if (slaveSocket != null)
            {
                Close();
            }

            ConnectionState(eConnectionState.opening);
            SetLastLogEntry(new LogEntry(DateTime.Now, logsource + " [" + Name, "Open local TCP-Socket.", eLogLevel.Information));
            SetLastLogEntry(new LogEntry(DateTime.Now, logsource + " [" + Name, "Listeningport: " + port.ToString(), eLogLevel.Information));

            registermode = mode;
            listening = true;

            slaveSocket = new Socket(AddressFamily.InterNetworkV6, SocketType.Dgram, ProtocolType.Udp);
            // Turning IPv6Only off makes the IPv6 socket dual-mode. IPv4 clients then reach the
            // same port, as IPv4-mapped addresses.
            slaveSocket.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, 0);
            slaveSocket.Bind(new IPEndPoint(IPAddress.IPv6Any, port));
            
            ConnectionState(eConnectionState.open);
            StartReceiving(null);
          
        }
        catch (Exception tcpe)
        {
            // Loggen:
            SetLastLogEntry(new LogEntry(DateTime.Now, logsource + " [" + Name, tcpe.Message + Environment.NewLine + tcpe.StackTrace, eLogLevel.Error));
            throw tcpe;
        }
    }

    /// <summary>
    /// Each call starts a new foreground thread. ReceiveLoop handles a single datagram and returns,
    /// and it starts no further receive itself. While that thread is blocked in ReceiveFrom, it
    /// keeps the process alive until the socket closes.
    /// </summary>
    internal override bool StartReceiving(object listeningstate)
    {
        // Set object up:
        System.Threading.Thread tempThread = new System.Threading.Thread(new System.Threading.ThreadStart(ReceiveLoop));
        // Respond to new event:
        tempThread.Start();
        return true;
    }

    internal void ReceiveLoop()
    {
        Byte[] modbusapu = null;
        System.Net.EndPoint tempRemoteEP = null;
        try
        {
            if (listening == false)
                return;
            // Now listen for incoming data...
            tempRemoteEP = new IPEndPoint(System.Net.IPAddress.IPv6Any, 0);

            // A datagram larger than 2048 bytes makes ReceiveFrom fail. That lands in the catch
            // and is passed on as an empty request.
            Byte[] receivedBytes = new Byte[2048];
         
            int countBytes = slaveSocket.ReceiveFrom(receivedBytes, ref tempRemoteEP);
            modbusapu = new Byte[countBytes];
            Array.Copy(receivedBytes, modbusapu, countBytes);
            // Bytes are counted before parsing, so malformed datagrams are counted too.
            statistics.RecordIncomingBytes((UInt32)modbusapu.Length);


            if (modbusapu.Length != 0)
                SetLastLogEntry(new LogEntry(DateTime.Now, logsource + " [" + Name, "<--- Receive.", modbusapu, eLogLevel.Information));

            if (modbusapu != null && modbusapu.Length != 0)
            {
                ModbusRequest modbusreq = null;


                // The datagram is first parsed with TCP framing. If that parse fails, the raw
                // bytes go to the other CreateRequest overload.
                ModbusFrame mbap = new ModbusFrame(eTypeOfCommunication.TCP, registermode);
                if (mbap.TryParseRequest(modbusapu))
                {
                    modbusreq = RequestBuilder.FrameRequestBuilder.CreateRequest(mbap, registermode);
                    // The remote endpoint becomes the request identifier. SendResponse casts it
                    // back to IPEndPoint, so the reply goes to the sender.
                    modbusreq.SetIdentifier(tempRemoteEP);
                }
                else
                {
                    modbusreq = RequestBuilder.FrameRequestBuilder.CreateRequest(modbusapu);
                    modbusreq.SetIdentifier(tempRemoteEP);
                }
                ActivateHandler(modbusreq);
            }
            else
            {
                // A zero-length datagram still reaches the handler, as an empty request.
                ModbusRequest newModbusRequest = RequestBuilder.FrameRequestBuilder.CreateRequest(new Byte[0]);
                newModbusRequest.SetIdentifier(tempRemoteEP);
                ActivateHandler(newModbusRequest);
            }

            
        }
        // Eror handling...
        catch (Exception ex)
        {
            // Loggen:
            SetLastLogEntry(new LogEntry(DateTime.Now, logsource + " [" + Name, ex.Message + Environment.NewLine + ex.StackTrace, eLogLevel.Error));
            // Any failure, including a socket closed during ReceiveFrom, still delivers an empty
            // request. The handler is therefore always called once per thread.
            ModbusRequest newModbusRequest = RequestBuilder.FrameRequestBuilder.CreateRequest(new Byte[0]);
            newModbusRequest.SetIdentifier(tempRemoteEP);
            ActivateHandler(newModbusRequest);
        }
    }

    internal override bool SendResponse(Object transport, ModbusResult answer)
    {
        try
        {
            ModbusFrame mbap = new ModbusFrame(eTypeOfCommunication.TCP, registermode);
            try
            {
                // A transport that is not an IPEndPoint throws here, and the method returns false.
                System.Net.IPEndPoint endpoint = (System.Net.IPEndPoint)transport;

                mbap.BuildResponse(answer);
                // A short send returns false without updating the statistics or logging.
                if (slaveSocket.SendTo(mbap.GetPayload(),  mbap.GetPayload().Length, SocketFlags.None, endpoint as System.Net.EndPoint) == mbap.GetPayload().Length)
                {
                    statistics.RecordOutgoingBytes((UInt32)mbap.GetPayload().Length);
                    SetLastLogEntry(new LogEntry(DateTime.Now, logsource + " [" + Name, "---> Send.", mbap.GetPayload(), eLogLevel.Information));
                }
                else
                {
                    return false;
                }

                return true;
            }
            finally
            {
                mbap.Dispose();
            }
        }
        catch (Exception ex)
        {
      
            SetLastLogEntry(new LogEntry(DateTime.Now, "[UDPListenerInstance]", "ForwardAnswer Failed." + ex.Message + ex.StackTrace, eLogLevel.Error));
            return false;
        }
    }
    
    private sealed class SenderEventArgs : EventArgs
    {
        private System.Net.EndPoint tempRemoteEP;
        internal SenderEventArgs(System.Net.EndPoint tempRemoteEP)
        {
            this.tempRemoteEP = tempRemoteEP;
        }
        
    }
    private sealed class DatagramEventArgs : EventArgs
    {
        private System.Net.EndPoint tempRemoteEP;
        private List<Byte> asdu = new List<Byte>();

        internal DatagramEventArgs(Byte[] pci, Byte[] data, System.Net.EndPoint tempRemoteEP)
        {
            asdu.AddRange(pci);
            asdu.AddRange(data);
            this.tempRemoteEP = tempRemoteEP;
        }
    }

    /// <summary>
    /// Setting listening to false and closing the socket makes a pending ReceiveFrom throw, which
    /// ends that thread through its catch. Exceptions while closing are swallowed, so the state
    /// always ends as closed. The half-second sleep happens while the lock is held.
    /// </summary>
    internal override void Close()
    {
        lock (this)
        {
            try
            {
                ConnectionState(eConnectionState.closing);
                SetLastLogEntry(new LogEntry(DateTime.Now, logsource + " [" + Name, "type: TCP Server | Closed.", eLogLevel.Information));
                listening = false;

                if (slaveSocket != null)
                {
                    slaveSocket.Close();
                }

            }
            catch
            {
            }
            ConnectionState(eConnectionState.closed);
            System.Threading.Thread.Sleep(500);
        }
    }
}
