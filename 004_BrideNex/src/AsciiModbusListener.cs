using BrideNex.Core;
using BrideNex.Core.Base;
using BrideNex.DataAdapter;
using System;
using System.IO.Ports;
using System.Text;
using System.Threading;

/// <summary>
/// Modbus ASCII listener on a serial port
/// </summary>
internal sealed class AsciiModbusListener : ModbusListener
{
    #region Private Member

    private System.IO.Ports.SerialPort serialPort;
    private string portName = string.Empty;
    private eBaudrate baudrate = eBaudrate.b9600;
    private Parity parity;
    private eDataBits dataBits = eDataBits.DataBits8;
    private StopBits stopBits = StopBits.One;
    private Handshake handshake;
    private eRegisterMode _RegisterMode;
    private bool _doListener;
    private Statistics _statistics;
    #endregion Private Member

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the AsciiModbusListener class.
    /// </summary>
    internal AsciiModbusListener(string name, string com, Statistics statistics)
    {
        _statistics = statistics;

        // Serial Port Settings
        this.Name = name;
        this.portName = com;
        this.TypeOfCommunication = eTypeOfCommunication.ASCII;

        // Logging
        this._LogPrefix = "/SA";
    }

    /// <summary>
    /// Initializes a new instance of the AsciiModbusListener class.
    /// </summary>
    internal AsciiModbusListener(string name, string com, eBaudrate baudrate, eDataBits dataBits, Parity parity, StopBits stopBits, Handshake handshake, Statistics statistics)
        : this(name, com, statistics)
    {
        this.baudrate = baudrate;
        this.dataBits = dataBits;
        this.parity = parity;
        this.stopBits = stopBits;
        this.handshake = handshake;
    }

    /// <summary>
    /// Dispose
    /// </summary>
    public override void Dispose()
    {
        this.Close();
    }

    /// <summary>
    /// Returns the current parameters such as the COM port, ...
    /// </summary>
    public override string GetListenerParameterString()
    {
        StringBuilder sb = new StringBuilder("COM-Port=");
        sb.Append(this.portName);
        sb.Append("; Baudrate=");
        sb.Append(this.baudrate.ToString());
        sb.Append("; DataBits=");
        sb.Append(this.dataBits.ToString());
        sb.Append("; Parity=");
        sb.Append(this.parity.ToString());
        sb.Append("; StopBits=");
        sb.Append(this.stopBits.ToString());
        sb.Append("; Handshake=");
        sb.Append(this.handshake.ToString());
        return sb.ToString();
    }

    #endregion Constructors

    #region Listener connect, disconnect and receive ASCII

    /// <summary>
    /// Starts the ASCII communication.
    /// </summary>
    internal override void Open(eRegisterMode registerMode)
    {
        try
        {
            if (this.serialPort != null)
                this.Close();

            this.AddToLog(new LogEntry(DateTime.Now, this._LogPrefix + " " + Name, sLogTexts.GetText(eLogTextIDs.INFORMATION001), eLogLevel.Information));
            this.AddToLog(new LogEntry(DateTime.Now, this._LogPrefix + " " + Name, GetListenerParameterString(), eLogLevel.Information));

            this.updateConnectionState(eConnectionState.opening);
            this._RegisterMode = registerMode;
            this._doListener = true;
            this.serialPort = new System.IO.Ports.SerialPort();
            this.serialPort.PortName = this.portName;
            this.serialPort.BaudRate = (int)this.baudrate;
            this.serialPort.Parity = this.parity;
            this.serialPort.StopBits = this.stopBits;
            this.serialPort.DataBits = (int)this.dataBits;
            this.serialPort.Handshake = this.handshake;
            this.serialPort.DtrEnable = false;
            this.serialPort.RtsEnable = false;
            this.serialPort.Open();
            this.updateConnectionState(eConnectionState.open);
            this.StartReceive(this.portName);
        }
        catch (Exception ex)
        {
            this.AddToLog(new LogEntry(DateTime.Now, this._LogPrefix + " " + Name, ex.Message + Environment.NewLine + ex.StackTrace, eLogLevel.Error));
            if (this.serialPort != null)
                this.Close();
            throw ex;
        }
    }

    /// <summary>
    /// Stops the ASCII communication.
    /// </summary>
    internal override void Close()
    {
        lock (this)
        {
            this.updateConnectionState(eConnectionState.closing);
            this.AddToLog(new LogEntry(DateTime.Now, this._LogPrefix + " " + Name, sLogTexts.GetText(eLogTextIDs.INFORMATION002), eLogLevel.Information));
            this._doListener = false;
            try
            {
                this.serialPort.Close();
            }
            catch { }
            this.updateConnectionState(eConnectionState.closed);
            Thread.Sleep(500);
        }
    }

    /// <summary>
    /// Starts receiving the next request on its own thread.
    /// </summary>
    internal override bool StartReceive(object connectionSender)
    {
        // As on RTU, each thread serves one request and the slave starts the next one.
        Thread m_thread = new Thread(ProcessIncomingFrame);
        m_thread.IsBackground = true;
        m_thread.Start();
        return true;
    }

    /// <summary>
    /// Receives one request, checks it and passes it on.
    /// </summary>
    internal void ProcessIncomingFrame()
    {
        ModbusRequest mr = null;
        try
        {
            if (!this._doListener)
                return;

            byte[] aktuellerFrame = ReceiveDataFromEndDevice();

            if (!this._doListener)
                return;

            ModbusFrame frame = new ModbusFrame(eTypeOfCommunication.ASCII, this._RegisterMode);
            // Only a frame with a valid LRC, addressed to this slave (not a broadcast), that
            // parses becomes a request; anything else goes on as raw bytes.
            if (aktuellerFrame.Length > 2
                && IsLrcValid(aktuellerFrame)
                && aktuellerFrame[0] == this.SlaveID
                && frame.TryParseRequest(aktuellerFrame))
            {
                mr = BrideNex.Core.RequestBuilder.FrameRequestBuilder.CreateRequestFromMaster(frame, this._RegisterMode);
            }
            else
            {
                mr = BrideNex.Core.RequestBuilder.FrameRequestBuilder.CreateRequestFromMaster(aktuellerFrame);
            }
        }
        catch (Exception ex)
        {
            this.AddToLog(new LogEntry(DateTime.Now, this._LogPrefix + " " + Name, ex.Message + Environment.NewLine + ex.StackTrace, eLogLevel.Error));
            mr = BrideNex.Core.RequestBuilder.FrameRequestBuilder.CreateRequestFromMaster(new byte[0]);
        }
        mr.SetIdentifier(portName);
        this.OnResponse(mr);
    }

    private bool IsLrcValid(byte[] frame)
    {
        byte[] body = new byte[frame.Length - 1];
        Array.Copy(frame, body, body.Length);
        if (ModbusFrame.ComputeLrc(body) == frame[frame.Length - 1])
            return true;

        this.AddToLog(new LogEntry(DateTime.Now, this._LogPrefix + " " + Name, sLogTexts.GetText(eLogTextIDs.ERROR003), frame, eLogLevel.Error));
        return false;
    }

    /// <summary>
    /// Receives the request from the Modbus master: ':', hex digits, CR LF.
    /// </summary>
    /// <returns>Frame bytes including the LRC, empty when nothing valid arrived</returns>
    private byte[] ReceiveDataFromEndDevice()
    {
        StringBuilder hex = new StringBuilder();
        bool started = false;
        try
        {
            while (this._doListener)
            {
                int value = this.serialPort.ReadByte();
                if (value < 0)
                    continue;
                _statistics.RecordIncomingBytes(1u);

                if (value == ':')
                {
                    // A new start marker drops anything collected before it.
                    started = true;
                    hex.Length = 0;
                    // After the first character the rest of the frame must come within 2 s.
                    this.serialPort.ReadTimeout = 2000;
                }
                else if (started && value == '\n' && hex.Length > 0 && hex[hex.Length - 1] == '\r')
                {
                    hex.Length -= 1;
                    byte[] frame = ModbusConnectorASCII.ParseHex(hex.ToString());
                    this.AddToLog(new LogEntry(DateTime.Now, this._LogPrefix + " " + Name, sLogTexts.GetText(eLogTextIDs.INFORMATION003), frame, eLogLevel.Information));
                    return frame;
                }
                else if (started)
                {
                    hex.Append((char)value);
                }
            }
            return new byte[0];
        }
        catch (Exception e)
        {
            if (this._doListener)
                this.AddToLog(new LogEntry(DateTime.Now, this._LogPrefix + " " + Name, e.Message, eLogLevel.Error));
            return new byte[0];
        }
        finally
        {
            try
            {
                this.serialPort.ReadTimeout = System.IO.Ports.SerialPort.InfiniteTimeout;
            }
            catch { }
        }
    }

    #endregion Listener connect, disconnect and receive ASCII

    #region SendResponse

    /// <summary>
    /// Sends the response to the Modbus master.
    /// </summary>
    internal override bool SendResponse(object connectionSender, ModbusResult modbusRequestResult)
    {
        ModbusFrame frame = new ModbusFrame(eTypeOfCommunication.ASCII, this._RegisterMode);
        try
        {
            // As on RTU, no reply for address 0 or a foreign address.
            if (modbusRequestResult.SlaveID != this.SlaveID || modbusRequestResult.SlaveID == 0)
                return true;

            frame.BuildResponse(modbusRequestResult);
            byte[] asciiFrame = ModbusConnectorASCII.EncodeFrame(frame.GetPayload());
            this.serialPort.Write(asciiFrame, 0, asciiFrame.Length);
            this.AddToLog(new LogEntry(DateTime.Now, this._LogPrefix + " " + Name, sLogTexts.GetText(eLogTextIDs.INFORMATION004), asciiFrame, eLogLevel.Information));
            _statistics.RecordOutgoingBytes((uint)asciiFrame.Length);
            return true;
        }
        catch (Exception ex)
        {
            this.AddToLog(new LogEntry(DateTime.Now, this._LogPrefix + " " + Name, ex.Message + Environment.NewLine + ex.StackTrace, eLogLevel.Error));
            return false;
        }
        finally
        {
            frame.Dispose();
        }
    }

    #endregion SendResponse
}
