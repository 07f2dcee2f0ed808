using BrideNex.Core;
using BrideNex.Core.Base;
using BrideNex.DataAdapter;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;

/// <summary>
/// Modbus-RTU-Listener für die serielle Schnittstelle
/// </summary>
internal sealed class SerialModbusListener : ModbusListener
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

    #region Konstruktoren

    /// <summary>
    /// Initialisiert eine neue Instanz der SerialModbusListener - Klasse.
    /// </summary>
    internal SerialModbusListener(string name, string com, Statistics statistics)
    {
        _statistics = statistics;

        // Serial Port Settings
        this.Name = name;
        this.portName = com;
        this.TypeOfCommunication = eTypeOfCommunication.RTU;

        // Logging
        this._LogPrefix = "/SP";
    }

    /// <summary>
    /// Initialisiert eine neue Instanz der SerialModbusListener - Klasse.
    /// </summary>
    internal SerialModbusListener(string name, string com, eBaudrate baudrate, eDataBits dataBits, Parity parity, StopBits stopBits, Handshake handshake, Statistics statistics)
    {
        _statistics = statistics;

        // Serial Port Settings
        this.Name = name;
        this.portName = com;
        this.baudrate = baudrate;
        this.dataBits = dataBits;
        this.parity = parity;
        this.stopBits = stopBits;
        this.handshake = handshake;
        this.TypeOfCommunication = eTypeOfCommunication.RTU;
    }

    /// <summary>
    /// Dispose
    /// </summary>
    public override void Dispose()
    {
        this.Close();
    }

    /// <summary>
    /// Gib den Aktuelle Parameter wieder wie COM Port,....
    /// </summary>
    /// <returns>Die Parameter des Listeners</returns>
    public override string GetListenerParameterString()
    {
        StringBuilder sb = new StringBuilder("COM-Port=");
        sb.Append(this.portName);
        sb.Append("; ");
        sb.Append("Baudrate=");
        sb.Append(this.baudrate.ToString());
        sb.Append("; ");
        sb.Append("DataBits=");
        sb.Append(this.dataBits.ToString());
        sb.Append("; ");
        sb.Append("Parity=");
        sb.Append(this.parity.ToString());
        sb.Append("; ");
        sb.Append("StopBits=");
        sb.Append(this.stopBits.ToString());
        sb.Append("; ");
        sb.Append("Handshake=");
        sb.Append(this.handshake.ToString());
        return sb.ToString();
    }

    public override Dictionary<string, object> GetListenerParameter()
    {
        return new Dictionary<string, object>()
        {
            {"com",this.portName},
            {"baudrate",this.baudrate},
            {"databits", this.dataBits},
            {"parity",this.parity},
            {"stopbits", this.stopBits},
            {"handshake",this.handshake}
        };
    }

    #endregion Konstruktoren

    #region Listener connect, disconnect and wait for connection close RTU

    /// <summary>
    /// Startet die RTU Communication
    /// </summary>
    internal override void Open(eRegisterMode registerMode)
    {
        try
        {
            if (this.serialPort != null)
                this.Close();

            this.AddToLog(new LogEntry(DateTime.Now, this._LogPrefix + " " + Name, sLogTexts.GetText(eLogTextIDs.INFORMATION001), eLogLevel.Information));
            this.AddToLog(new LogEntry(DateTime.Now, this._LogPrefix + " " + Name, "COM-Port=" + this.portName + "; Baudrate=" + this.baudrate.ToString() + "; Parity=" + this.parity.ToString() + "; StopBits=" + this.stopBits.ToString() + "; DataBits=" + this.dataBits.ToString(), eLogLevel.Information));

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
    /// Stopt die RTU Communiction.
    /// </summary>
    internal override void Close()
    {
        lock (this)
        {
            // Close can run when the port was never opened; a null serialPort throws here and the
            // empty catch swallows it.
            this.updateConnectionState(eConnectionState.closing);
            this.AddToLog(new LogEntry(DateTime.Now, this._LogPrefix + " " + Name, sLogTexts.GetText(eLogTextIDs.INFORMATION002), eLogLevel.Information));
            this._doListener = false;
            try
            {
                this.serialPort.Close();
            }
            catch { }
            this.updateConnectionState(eConnectionState.closed);
            // The 500 ms pause happens inside the lock, so a following Open waits until a receive
            // thread has seen the shutdown.
            Thread.Sleep(500);
        }
    }

    /// <summary>
    /// Startet den Empfang des nächsten Requests in einem eigenen Thread.
    /// </summary>
    internal override bool StartReceive(object connectionSender)
    {
        Thread m_thread = new Thread(ProcessIncomingFrame);
        // Each thread serves exactly one request; the next receive thread is only started again
        // through StartReceive, so a request that never triggers that call stops all reception.
        m_thread.Start();
        return true;
    }

    /// <summary>
    /// Empfängt einen Request, prüft ihn und gibt ihn weiter.
    /// </summary>
    internal void ProcessIncomingFrame()
    {
        try
        {
            // Close clears _doListener, so a thread that starts after Close returns at once
            // without touching the port.
            if (!this._doListener)
                return;

            byte[] aktuellerFrame = ReceiveDataFromEndDevice();

            //Clear Trash in Receive Queue Modbus ignore Traschdata
            try
            {
                // Anything still queued after a complete frame is thrown away, so leftover or
                // corrupt bytes are never taken as the start of the next request. Only called when
                // bytes are queued: Mono's ReadExisting waits for data when there is none.
                if (serialPort.IsOpen && serialPort.BytesToRead > 0)
                    this.serialPort.ReadExisting();
            }
            catch { }

            // This check is repeated because Close may have run while the thread was blocked in
            // the read.
            if (!this._doListener)
                return;

            if (aktuellerFrame != null && aktuellerFrame.Length != 0)
            {
                bool CrcIsInvalid = false;
                try
                {
                    // CRC check
                    byte[] aktFrame = new Byte[aktuellerFrame.Length - 2];
                    System.Array.Copy(aktuellerFrame, aktFrame, aktuellerFrame.Length - 2);
                    byte[] crci = ModbusFrame.ComputeCrc16(aktFrame);
                    if (aktuellerFrame[aktuellerFrame.Length - 1] != crci[1] || aktuellerFrame[aktuellerFrame.Length - 2] != crci[0])
                    {
                        this.AddToLog(new LogEntry(DateTime.Now, this._LogPrefix + " " + Name, sLogTexts.GetText(eLogTextIDs.ERROR003), aktuellerFrame, eLogLevel.Error));
                        // CrcIsInvalid set to true marks the frame as failed, both on a mismatch
                        // and on an exception.
                        CrcIsInvalid = true;
                    }
                }
                catch (Exception ex)
                {
                    this.AddToLog(new LogEntry(DateTime.Now, this._LogPrefix + " " + Name, ex.Message + Environment.NewLine + ex.StackTrace, eLogLevel.Error));
                    CrcIsInvalid = true;
                }

                // SlaveID test
                bool IsForeignOrBroadcast = false;
                // The frame is also set aside when its address is not this SlaveID, or when it is
                // address 0 carrying function 5, 6, 15 or 16. It is then handed on as raw bytes
                // and is not parsed.
                if (aktuellerFrame[0] != this.SlaveID || (aktuellerFrame[0] == 0x00 && (aktuellerFrame[1] == 05 || aktuellerFrame[1] == 06 || aktuellerFrame[1] == 15 || aktuellerFrame[1] == 16)))
                {
                    IsForeignOrBroadcast = true;
                }

                // Parse Request
                ModbusRequest mr = null;
                ModbusFrame frame = new ModbusFrame(eTypeOfCommunication.RTU, this._RegisterMode);
                // Only a frame that passes the CRC check, the address check and the parse becomes
                // a parsed request; anything else is passed on as raw bytes.
                if (!CrcIsInvalid && !IsForeignOrBroadcast && frame.TryParseRequest(aktuellerFrame))
                {
                    mr = BrideNex.Core.RequestBuilder.FrameRequestBuilder.CreateRequestFromMaster(frame, this._RegisterMode);
                    mr.SetIdentifier(portName);
                }
                else
                {
                    mr = BrideNex.Core.RequestBuilder.FrameRequestBuilder.CreateRequestFromMaster(aktuellerFrame);
                    mr.SetIdentifier(portName);
                }
                this.OnResponse(mr);
            }
            else
            {
                // Even an empty or aborted read produces a request, so OnResponse always runs once
                // for each receive thread.
                ModbusRequest mr = BrideNex.Core.RequestBuilder.FrameRequestBuilder.CreateRequestFromMaster(new byte[0]);
                mr.SetIdentifier(portName);
                this.OnResponse(mr);
            }
        }
        catch (Exception ex)
        {
            this.AddToLog(new LogEntry(DateTime.Now, this._LogPrefix + " " + Name, ex.Message + Environment.NewLine + ex.StackTrace, eLogLevel.Error));

            // Exceptions also end in an empty request, for the same reason.
            ModbusRequest mr = BrideNex.Core.RequestBuilder.FrameRequestBuilder.CreateRequestFromMaster(new byte[0]);
            mr.SetIdentifier(portName);
            this.OnResponse(mr);
        }
    }

    /// <summary>
    /// Empfängt den Request von Modbus Master
    /// </summary>
    /// <returns>Modbus Master Request</returns>
    private byte[] ReceiveDataFromEndDevice()
    {
        List<byte> m_received_data = new List<byte>();
        int read;
        byte[] data = null;
        try
        {
            read = 0;
            int expected_read_1st = 1;
            data = new byte[expected_read_1st];
            // The first byte is read with an infinite timeout, so the listener waits without limit
            // until a master starts a frame.
            while (_doListener && ((read < expected_read_1st)))
            {
                // Receive SlaveID:
                read += _Read(data, read, (expected_read_1st - read));
            }

            if (!_doListener)
                return new byte[0];

            m_received_data.AddRange(data);
            _statistics.RecordIncomingBytes((uint)data.Length);
            // After the first byte arrives, the rest of the frame must come within 2 s. A gap
            // longer than that raises TimeoutException, and the catch below returns the partial
            // bytes.
            serialPort.ReadTimeout = 2000;

            // After these 3 bytes the buffer holds address, function and the first two data bytes;
            // index 1 is the function code.
            expected_read_1st = 3;
            read = 0;
            data = new byte[expected_read_1st];
            while (_doListener && ((read < expected_read_1st)))
            {
                // Receive FirstFlags:
                read += _Read(data, read, (expected_read_1st - read));
            }
            m_received_data.AddRange(data);
            _statistics.RecordIncomingBytes((uint)data.Length);

            // Function 15, 16 or 23:
            switch ((eMBFunction)m_received_data[1])
            {
                case eMBFunction.F15_Write_Multiple_Coils:
                case eMBFunction.F16_Write_Multiple_Registers:
                case eMBFunction.F23_Read_Write_Multiple_Registers:
                    // Receive secondFlags: up to the byte count, at offset 6 (F15/F16) or 10 (F23).
                    int expected_read_2nd = (eMBFunction)m_received_data[1] == eMBFunction.F23_Read_Write_Multiple_Registers ? 7 : 3;
                    read = 0;
                    data = new byte[expected_read_2nd];
                    while (_doListener && read < expected_read_2nd)
                    {
                        read += _Read(data, read, (expected_read_2nd - read));
                    }
                    m_received_data.AddRange(data);
                    _statistics.RecordIncomingBytes((uint)data.Length);
                    break;
            }

            // Receive LastFlags and DataFlags:
            byte[] remainingReceiveDataBuffer = m_received_data.ToArray();
            int remainingBytesToRead = CalcNumbersOfRemainingReceiveBytes(remainingReceiveDataBuffer);
            // For an unknown function, the receiver waits 50 ms and takes whatever is queued as
            // the rest of the frame.
            if (remainingBytesToRead == 0)
            {
                Thread.Sleep(50);
                if (serialPort.IsOpen)
                    remainingBytesToRead = this.serialPort.BytesToRead;
            }

            if (remainingBytesToRead > 0)
            {
                data = new byte[remainingBytesToRead];
                read = 0;
                while (_doListener && read < remainingBytesToRead)
                {
                    read += _Read(data, read, (remainingBytesToRead - read));
                }
                m_received_data.AddRange(data);
                _statistics.RecordIncomingBytes((uint)data.Length);
            }
            else if (serialPort.IsOpen)
            {
                this.AddToLog(new LogEntry(DateTime.Now, this._LogPrefix + " " + Name, sLogTexts.GetText(eLogTextIDs.ERROR004), eLogLevel.Error));
            }

            return m_received_data.ToArray();
        }
        catch (Exception e)
        {
            this.AddToLog(new LogEntry(DateTime.Now, this._LogPrefix + " " + Name, e.Message + Environment.NewLine + e.StackTrace, eLogLevel.Error));
            return m_received_data.ToArray();
        }
        finally
        {
            if (m_received_data.Count > 0)
                this.AddToLog(new LogEntry(DateTime.Now, this._LogPrefix + " " + Name, sLogTexts.GetText(eLogTextIDs.INFORMATION003), m_received_data.ToArray(), eLogLevel.Information));
            // The timeout is reset to infinite so that the next first-byte wait blocks again.
            serialPort.ReadTimeout = System.IO.Ports.SerialPort.InfiniteTimeout;
        }
    }

    [DebuggerStepThrough]
    private int _Read(byte[] buffer, int offset, int count)
    {
        try
        {
            // A closed port yields 0 bytes. A port that closed on its own (device unplugged)
            // closes the listener, so the read loops end instead of spinning.
            if (serialPort.IsOpen)
                return serialPort.Read(buffer, offset, count);
            if (_doListener)
                this.Close();
            return 0;
        }
        catch (IOException e)
        {
            // IO errors caused by Close during shutdown are swallowed. Outside shutdown they are
            // passed on.
            if (_doListener)
                throw e;
            else
                return 0;
        }
    }

    private int CalcNumbersOfRemainingReceiveBytes(byte[] myReceiveDatablock)
    {
        int numbersOfBytesToRead = 0;
        switch ((eMBFunction)myReceiveDatablock[1])
        {
            case eMBFunction.F01_Read_Coils:
            case eMBFunction.F02_Read_Discrete_Inputs:
            case eMBFunction.F03_Read_Holding_Registers:
            case eMBFunction.F04_Read_Input_Register:
            case eMBFunction.F05_Write_Single_Coil:
            case eMBFunction.F06_Write_Single_Register:
            case eMBFunction.F08_Diagnostic:
                // After the 4 header bytes, these functions have 2 data bytes plus a 2-byte CRC,
                // for 4 in total.
                numbersOfBytesToRead = (0x04);
                break;

            case eMBFunction.F15_Write_Multiple_Coils:
            case eMBFunction.F16_Write_Multiple_Registers:
            case eMBFunction.F23_Read_Write_Multiple_Registers:
                // Byte count plus 2 CRC bytes. The mask keeps the value in the range 0..255.
                numbersOfBytesToRead = (((0xFF) & myReceiveDatablock[(eMBFunction)myReceiveDatablock[1] == eMBFunction.F23_Read_Write_Multiple_Registers ? 0x0A : 0x06]) + 2);
                break;
            default:
                numbersOfBytesToRead = 0;
                break;
        }
        return numbersOfBytesToRead;
    }
    #endregion Listener connect, disconnect and wait for connection close RTU

    #region SendResponse

    /// <summary>
    /// Sendet die Antwort an den Modbus Master.
    /// </summary>
    /// <param name="connectionSender">Der Absender des Requests</param>
    /// <param name="modbusRequestResult">Das Ergebnis des Requests</param>
    /// <returns>Success or Failure</returns>
    internal override bool SendResponse(object connectionSender, ModbusResult modbusRequestResult)
    {
        ModbusFrame frame = new ModbusFrame(eTypeOfCommunication.RTU, this._RegisterMode);
        try
        {
            // No reply is sent for address 0 or for a foreign address, yet the call still reports
            // success so the caller does not treat it as a failure.
            if (modbusRequestResult.SlaveID != this.SlaveID || modbusRequestResult.SlaveID == 0)
                return true;

            frame.BuildResponse(modbusRequestResult);
            // The payload must already hold the CRC appended by BuildResponse.
            this.serialPort.Write(frame.GetPayload(), 0, frame.GetPayload().Length);
            this.AddToLog(new LogEntry(DateTime.Now, this._LogPrefix + " " + Name, sLogTexts.GetText(eLogTextIDs.INFORMATION004), frame.GetPayload(), eLogLevel.Information));
            _statistics.RecordOutgoingBytes((uint)frame.GetPayload().Length);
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
