/*
 * Runs a Modbus RTU link over a serial port. OpenModbusConnection sets up and opens the port from
 * the settings given to the constructor. SendRequest writes a frame exactly as it is given, and
 * ReceiveResponse rebuilds one reply, reading from the port or from a supplied byte array.
 * ReceiveResponse works out the reply length in stages: the first four bytes give the function
 * code, and GetRTUResponse turns that into the number of bytes still to come. One header pattern
 * instead reads a further block whose last bytes give the remaining size. ReceiveResponse restarts
 * the ElapsedTime stopwatch as it exits, and SendRequest waits on it, so a send is held back until
 * _EnforcedDrop milliseconds have passed since the last receive. Open and close lock the instance,
 * and IsOpened and SetOpen keep the isOpen flag in step with the port, raising state changes only
 * on a real change.
 */
using System;
using System.Text;
using System.IO.Ports;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;
using BrideNex.Core;
using System.Globalization;

namespace BrideNex.DataAdapter
{
    /// <summary>
    /// This class implements the Modbus RTU connector
    /// </summary>
    public class ModbusConnectorRTU : ModbusConnector
    {
        #region class variables

        /// <summary>
        /// Reference to the serial port
        /// </summary>
        private SerialPort serialPort = new SerialPort();
        /// <summary>
        /// Serial Port name of the connector
        /// </summary>
        private string _serialPortName = string.Empty;
        /// <summary>
        /// Serial port parameters
        /// </summary>
        private eBaudrate _Baudrate = eBaudrate.b9600;
        /// <summary>
        /// Serial port parameters
        /// </summary>
        private eDataBits _DataBits = eDataBits.DataBits8;
        /// <summary>
        /// Serial port parameters
        /// </summary>
        private Parity _Parity = Parity.Odd;
        /// <summary>
        /// Serial port parameters
        /// </summary>
        private StopBits _StopBits = StopBits.One;
        /// <summary>
        /// Serial port parameters
        /// </summary>
        private Handshake _Handshake;

        /// <summary>
        /// Hold drop beetwen packets in milliseconds
        /// </summary>
        private int _EnforcedDrop = 5;

        /// <summary>
        /// hold the time elapsed from "start" time!
        /// </summary>
        private Stopwatch ElapsedTime = new Stopwatch();

        #endregion class variables

        #region class constructors
        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="serialPortName">serial port name</param>
        internal ModbusConnectorRTU(string serialPortName)
        {
            // Each connector owns its monitor; Dispose and CloseModbusConnection stop it.
            base.connectionMonitor = new ConnectionMonitor(this);

            
            // These repeat the field initializers and add Handshake.None, so both constructors
            // leave every serial setting assigned.
            this._serialPortName = serialPortName;
            this._Baudrate = eBaudrate.b9600;
            this._DataBits = eDataBits.DataBits8;
            this._Parity = Parity.Odd;
            this._StopBits = StopBits.One;
            this._Handshake = Handshake.None;

         

            // The gap is the time in milliseconds for 32 bit times at the baud value, truncated
            // and then raised by one. For an integer value of 9600: 1000/9600*8*4 ≈ 3.33,
            // truncated to 3, giving 4 ms.
            float enforcedDrop = 1000f / (int)(this._Baudrate) * 8f * 4f;
            _EnforcedDrop = (int)(enforcedDrop) + 1;
        }
        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="serialPortName">serial port name</param>
        /// <param name="BaudRate">baudrate</param>
        /// <param name="DataBits">databits</param>
        /// <param name="Parity">parity</param>
        /// <param name="StopBits">stopbits</param>
        /// <param name="Handshake">handeshake</param>
        internal ModbusConnectorRTU(string serialPortName, eBaudrate BaudRate, eDataBits DataBits, Parity Parity, StopBits StopBits, Handshake Handshake)
        {
            base.connectionMonitor = new ConnectionMonitor(this);

            this._serialPortName = serialPortName;
            this._Baudrate = BaudRate;
            this._DataBits = DataBits;
            this._Parity = Parity;
            this._StopBits = StopBits;
            this._Handshake = Handshake;

            // This is the same formula as the default constructor, so a faster rate gives a
            // shorter gap. For 19200: 1000/19200*32 ≈ 1.67, so 1 + 1 = 2 ms; for 115200: ≈ 0.28,
            // so 0 + 1 = 1 ms.
            float enforcedDrop = 1000f / (int)(this._Baudrate) * 8f * 4f;
            _EnforcedDrop = (int)(enforcedDrop) + 1;

        }
        #endregion class constructors
        #region class properties


        /// <summary>
        /// Get the serial port name
        /// </summary>
        /// <returns></returns>
        public string GetSerialPortName()
        {
            return _serialPortName;
        }
        /// <summary>
        /// Get the baudrate
        /// </summary>
        /// <returns></returns>
        public eBaudrate GetBaudrate()
        {
            return _Baudrate;
        }
        /// <summary>
        /// Get the databits
        /// </summary>
        /// <returns></returns>
        public eDataBits GetDataBits()
        {
            return _DataBits;
        }
        /// <summary>
        /// Get the parity
        /// </summary>
        /// <returns></returns>
        public Parity GetParity()
        {
            return _Parity;
        }
        /// <summary>
        /// Get the stopbits
        /// </summary>
        /// <returns></returns>
        public StopBits GetStopBits()
        {
            return _StopBits;
        }
        /// <summary>
        /// Get the handshake
        /// </summary>
        /// <returns></returns>
        public Handshake GetHandshake()
        {
            return _Handshake;
        }
        /// <summary>
        /// override of tostring method.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The result has two lines: the idle time on the first, then the port name and the
            // five serial settings on the second.
            StringBuilder stringBuilder = new StringBuilder("connector info:");
            stringBuilder.Append("Max Idle Time:");
            stringBuilder.Append(this.GetMaxIdleTime().ToString());
            stringBuilder.Append(System.Environment.NewLine);
            stringBuilder.Append("com port:");
            stringBuilder.Append(_serialPortName);
            stringBuilder.Append(" Baudrate:");
            stringBuilder.Append(_Baudrate.ToString());
            stringBuilder.Append(" DataBits:");
            stringBuilder.Append(_DataBits.ToString());
            stringBuilder.Append(" Parity:");
            stringBuilder.Append(_Parity.ToString());
            stringBuilder.Append(" Stopbits:");
            stringBuilder.Append(_StopBits.ToString());
            stringBuilder.Append(" Handshake:");
            stringBuilder.Append(_Handshake.ToString());
            return string.Format(CultureInfo.InvariantCulture, stringBuilder.ToString());
        }
        #endregion class properties

        #region private methods
        /// <summary>
        /// Get the Modbus protocol used in the connector
        /// </summary>
        public override eTypeOfCommunication TypeOfCommunication
        {
            // The value is fixed, so callers can tell this connector apart from other
            // ModbusConnector kinds.
            get { return eTypeOfCommunication.RTU; }
        }

        /// <summary>
        /// Check if the connection (serial port) is open.
        /// </summary>
        /// <returns>serial port is open true/false</returns>
        internal override bool IsOpened()
        {
            {
                // The port counts as open only when the SerialPort reports open and the
                // connector's own flag is also set.
                if (this.serialPort != null)
                {
                    bool nowOpen;
                    try
                    {
                        // Because of the AND, nowOpen can only be false when isOpen is false, so
                        // this check only ever moves the flag from true to false, for example when
                        // the port has been closed from outside.
                        nowOpen = ((this.serialPort.IsOpen) && (this.isOpen));
                        if (this.isOpen != nowOpen)
                        {
                            // The flag is updated through SetOpen so that the change also raises
                            // the closed state.
                            this.SetOpen(nowOpen);
                        }
                        return nowOpen;
                    }
                    catch
                    {
                        // If reading the port state throws, the port is reported as closed and the
                        // flag is left as it is.
                        return false;
                    }
                }
                else
                {
                    return false;
                }

            }
        }
        /// <summary>
        /// Set the connection flag and report a state change
        /// </summary>
        /// <param name="value">connection is open true/false</param>
        internal override void SetOpen(bool value)
        {
            // ChangeState is raised only on a real transition, so repeated SetOpen(false) calls,
            // as in OpenModbusConnection, don't report closed twice.
            if (this.isOpen != value)
            {
                this.ChangeState(value ? eConnectionState.connected : eConnectionState.closed);
                
            }
            // The flag is stored after ChangeState runs, so code called from ChangeState still
            // sees the previous value.
            this.isOpen = value;
        }
        /// <summary>
        /// Make dispose
        /// </summary>
        public override void Dispose()
        {
            // The monitor is stopped and disposed before the port closes.
            connectionMonitor.Stop();
            connectionMonitor.Dispose();
            this.serialPort.Close();
        }
        /// <summary>
        /// Open the RTU port
        /// </summary>
        /// <returns>result of the operation</returns>
        internal override ConnectResult OpenModbusConnection()
        {
            ConnectResult connectResult = new ConnectResult();

            // Opening and CloseModbusConnection lock the same object, so an open can't interleave
            // with a close on another thread. CloseModbusConnection is called from inside this
            // lock, which works because C# locks can be re-entered by the same thread.
            lock (this)
            {
                try
                {
                    // set the flag
                    SetOpen(false);

                    // The result starts as UNDEFINED; the finally block below replaces any
                    // UNDEFINED result left at the end.
                    connectResult.SetQualityAndLog(BrideNex.Core.OperationResult.eQuality.UNDEFINED);


                    connectResult.Diagnostics.addLogEntry(new LogEntry(DateTime.Now, "ModbusConnector", "Connecting to RTU on", eLogLevel.Information));
                    // The serial settings are logged before they are applied, so they show up in
                    // the diagnostics even when opening fails.
                    connectResult.Diagnostics.addLogEntry(new LogEntry(DateTime.Now, "ModbusConnector", "port:" + _serialPortName +
                        " Baudrate:" + _Baudrate.ToString() +
                        " Parity:" + _Parity.ToString() +
                        " Stopbits:" + _StopBits.ToString() +
                        " Databits:" + _DataBits.ToString(), eLogLevel.Information));
                    // initialize the serial port
                    serialPort.PortName = _serialPortName;
                    // The enum's integer value is passed straight to SerialPort as the baud rate,
                    // and the same value feeds the _EnforcedDrop formula.
                    serialPort.BaudRate = (int)_Baudrate;
                    serialPort.Parity = _Parity;
                    serialPort.StopBits = _StopBits;
                    serialPort.DataBits = (int)_DataBits;
                    serialPort.Handshake = _Handshake;
                    // DTR and RTS are held low.
                    serialPort.DtrEnable = false;
                    serialPort.RtsEnable = false;

                    // Writes and reads use the same timeout. ReceiveResponse's polling loop is
                    // also bounded by base.readTimeoutMs.
                    serialPort.WriteTimeout = base.readTimeoutMs;
                    serialPort.ReadTimeout = base.readTimeoutMs;


                    // open the serial port
                    try
                    {
                        // The port is opened only if it isn't already open; an already open port
                        // goes straight on to GOOD.
                        if (!(serialPort.IsOpen))
                        {
                            this.serialPort.Open();
                            // Bytes buffered from before the open are dropped so the first reply
                            // isn't mixed with stale data.
                            this.serialPort.DiscardInBuffer();
                            this.serialPort.DiscardOutBuffer();
                        }

                        connectResult.SetQualityAndLog(BrideNex.Core.OperationResult.eQuality.GOOD);
                    }
                    catch (Exception ex)
                    {
                        // A failed Open is reported as a serial-port error rather than a device
                        // error, with the exception attached and logged.
                        connectResult.SetQualityAndLog(BrideNex.Core.OperationResult.eQuality.BAD_CANNOT_OPEN_SERIAL_PORT);
                        connectResult.SetInnerException(ex);
                        connectResult.Diagnostics.addLogEntry(new LogEntry(DateTime.Now, "ModbusConnector", "exception:" + ex.Message + ex.StackTrace, eLogLevel.Error));
                    }


                    try
                    {
                        // On failure the port is closed and the flag forced false, so IsOpened
                        // never reports a half-opened port.
                        if (!connectResult.Quality.Equals(BrideNex.Core.OperationResult.eQuality.GOOD))
                        {
                            // On failure, closing also stops the connection monitor and takes the
                            // 500 ms pause in CloseModbusConnection. Errors raised here are
                            // swallowed by the empty catch.
                            CloseModbusConnection();
                            SetOpen(false);
                        }
                        else
                        {
                            SetOpen(true);
                        }
                    }
                    catch
                    {
                    }
                    return connectResult;
                }
                catch (Exception ex)
                {
                    // This catch is reached by errors outside the inner Open try, for example
                    // while setting the port properties. It gives a device-level failure and tries
                    // to close the port.
                    connectResult.SetQualityAndLog(BrideNex.Core.OperationResult.eQuality.BAD_CANNOT_CONNECT_TO_DEVICE);
                    connectResult.SetInnerException(ex);
                    connectResult.Diagnostics.addLogEntry(new LogEntry(DateTime.Now, "ModbusConnector", "exception:" + ex.Message + ex.StackTrace, eLogLevel.Error));
                    try
                    {
                        // Close errors are ignored so that the result built above is always
                        // returned.
                        this.serialPort.Close();
                    }
                    catch
                    {
                    }
                    return connectResult;
                }
                finally
                {
                    // This runs after either return and marks a result that never left UNDEFINED
                    // as BAD_UNEXPECTED_FUNCTION_CODE.
                    if (connectResult.CurrentQuality.Equals(BrideNex.Core.OperationResult.eQuality.UNDEFINED))
                    {
                        connectResult.SetQualityAndLog(BrideNex.Core.OperationResult.eQuality.BAD_UNEXPECTED_FUNCTION_CODE);
                    }
                }
            }
        }
        /// <summary>
        /// Close the serial port
        /// </summary>
        internal override void CloseModbusConnection()
        {
            // This takes the same lock as OpenModbusConnection, so the two can't run at the same
            // time.
            lock (this)
            {
                // Observers see closing, then closed. The isOpen flag isn't changed here, so
                // callers such as OpenModbusConnection follow up with SetOpen(false).
                this.ChangeState(eConnectionState.closing);
                // stop timer
                connectionMonitor.Stop();

                // close the serial port
                try
                {
                    // Any exception from Close is ignored, so the closed state is always reported
                    // afterwards.
                    this.serialPort.Close();
                }
                catch { }

                this.ChangeState(eConnectionState.closed);
                // The 500 ms pause happens inside the lock, so any open waiting on the lock is
                // delayed by at least that long after the port closes.
                System.Threading.Thread.Sleep(500);
            }
        }
        /// <summary>
        /// The debugger steps over this method. Each buffer is cleared in its own try, so a failure
        /// to clear the input buffer doesn't stop the output buffer from being cleared.
        /// </summary>
        [DebuggerNonUserCode()]
        internal override void DiscardBuffers()
        {
                try
                {
                    this.serialPort.DiscardInBuffer();
                }
                catch (Exception) { }
                try
                {
                    this.serialPort.DiscardOutBuffer();
                }
                catch (Exception) { }
           
        }
        /// <summary>
        /// Send one frame of data without adding CRC
        /// </summary>
        /// <param name="frames">data to be sent</param>
        /// <returns>result of the operation</returns>
        internal override TransactionResult SendRequest(byte[] frames)
        {
            // The frame must already be complete, including its checksum, since it is written as
            // is.
            TransactionResult sendFrameResult = new TransactionResult();


            // check for driver busy
            while (ElapsedTime.IsRunning)
            {
                // This is a busy wait. ElapsedTime runs only after a ReceiveResponse, so the first
                // send, or one after another send, doesn't wait. Otherwise it spins until
                // _EnforcedDrop milliseconds (for example 4) have passed since that receive ended.
                if (ElapsedTime.ElapsedMilliseconds >= _EnforcedDrop)
                    break;
            }

            // Stopping the timer means the next send won't wait again until a later
            // ReceiveResponse restarts it.
            ElapsedTime.Stop();

            try
            {
                try
                {
                    // A null frames array throws here and lands in the outer catch as
                    // BAD_UNKNOWN_ERROR.
                    serialPort.Write(frames, 0, frames.Length);

                    sendFrameResult.logEntries.Add(new LogEntry(DateTime.Now, "ModbusConnector", "data sent", frames, eLogLevel.Information));

                    // Quality code 0 is what this class sets on every success, in both sending and
                    // receiving.
                    sendFrameResult.SetQualityCode(0);
                }
                catch (TimeoutException ex)
                {
                    // Only a write timeout is mapped to BAD_TIMEOUT; any other write exception
                    // reaches the outer catch.
                    sendFrameResult.SetQualityCode((int)OperationResult.eQuality.BAD_TIMEOUT);
                    sendFrameResult.logEntries.Add(new LogEntry(DateTime.Now, "ModbusConnector", "exception:" + ex.Message, eLogLevel.Error));
                }


            }
            catch (Exception ex)
            {
                sendFrameResult.SetQualityCode((int)OperationResult.eQuality.BAD_UNKNOWN_ERROR);
                sendFrameResult.logEntries.Add(new LogEntry(DateTime.Now, "ModbusConnector", "exception:" + ex.Message, eLogLevel.Error));
            }

            return sendFrameResult;

        }
        /// <summary>
        /// Get for one response
        /// </summary>
        /// <param name="frame">simulated response data, or null to read from the serial port</param>
        /// <returns>response result</returns>
        internal override TransactionResult ReceiveResponse(byte[] frame)
        {
            // If frame is null, the reply is read from the serial port; otherwise it is read from
            // frame through a ByteSource, and the port isn't touched. The reply is assembled as
            // header + block + rest in receivedFrame.
            TransactionResult readFrameResult = new TransactionResult();
            try
            {
                List<byte> tempData = new List<byte>();
                int bytesRead;
                byte[] rest;
                byte[] responseMbap, responsePDU;
                bool headerRead = false;
                bool sizeFromBlock = false;
                bool received = false;
                // The value -1 means no length is known yet; after the header is read it is set to
                // at least 0.
                int restLength = -1;
                int bytes = 0;
                ByteSource simulatedData = new ByteSource();

                if (frame != null)
                {
                    simulatedData.Write(frame, 0, frame.Length);
                }

                // In simulation mode every "enough bytes available" check is skipped, so each
                // stage reads at once from the supplied array.
                bool isSlaveSimulation = (frame != null);

                // This timer limits the loop to base.readTimeoutMs. It is restarted whenever a
                // stage starts or completes, so the timeout applies to the wait between stages,
                // not to the whole reply.
                ElapsedTimer stopwatch = new ElapsedTimer();
                try
                {

                    bytesRead = 0;
                    responseMbap = new byte[4];
                    responsePDU = new byte[0];
                    rest = new byte[0];
                    do
                    {
                        // When reading from the port, the header is read only once at least four
                        // bytes are waiting, so the Read call below gets all four.
                        if ((isSlaveSimulation) || (serialPort.BytesToRead >= 4))
                        {
                            // read mbap
                            if (!headerRead)
                            {
                                if (!isSlaveSimulation)
                                {
                                    bytesRead = bytesRead + serialPort.Read(responseMbap, 0, 4);
                                }
                                else
                                {
                                    bytesRead = bytesRead + simulatedData.Read(responseMbap, 0, 4);
                                }
                                tempData.AddRange(responseMbap);
                                // Here header[1] is the function code. For a 0x03 reply with byte
                                // count 4, GetRTUResponse returns 4, so restLength is 5: three
                                // more data bytes plus the two checksum bytes, making 4 + 5 = 9
                                // bytes in all.
                                restLength = GetRTUResponse(responseMbap) + 1;

                                // When the function byte is 43 and the next byte is 13, the length
                                // can't come from the header. Instead, a further block is read
                                // first, and restLength stays 0 until that block has been read.
                                if (responseMbap[1].Equals((byte)43) && responseMbap[2].Equals((byte)13))
                                {
                                    sizeFromBlock = true;
                                    restLength = 0;
                                }
                                else if (restLength > -1)
                                {
                                    rest = new byte[restLength];
                                }
                                // headerRead marks the header as consumed, so later loop passes skip
                                // re-reading it.
                                headerRead = true;

                            }

                        }


                        // read PDU
                        if (sizeFromBlock)
                        {
                            bool itemSizeFromCode = false;
                            // The block size is worked out on the first pass only; bytes stays
                            // non-zero afterwards, so later passes just wait for the data.
                            if (bytes == 0)
                            {
                                bytes++; // function code

                                byte cmd = responseMbap[3];
                                // The fourth header byte sets the block size. One byte is counted
                                // for the function code, each passing TestBit check at positions
                                // 2, 5 and 6 adds one more, and 8 more bytes are added. So the
                                // block is 9 to 12 bytes, for example 1 + 1 + 8 = 10 when only
                                // position 5 passes.
                                if (ModbusValueConverter.TestBit(cmd, 2))
                                {
                                    bytes++;  // add 1 more
                                }
                                if (ModbusValueConverter.TestBit(cmd, 5))
                                {
                                    bytes++;  // again add 1
                                }

                                if (ModbusValueConverter.TestBit(cmd, 6))
                                {
                                    bytes++;  // again add	1
                                    itemSizeFromCode = true;
                                }
                                bytes += 8;


                                responsePDU = new byte[bytes];

                                // The timeout starts from the moment the block size is known.
                                stopwatch.Reset();       // restart timeout counter
                                stopwatch.Start();
                            }
                            // The block is read in one go only when all of its bytes are waiting;
                            // until then, later passes come back here.
                            if ((isSlaveSimulation) || (serialPort.BytesToRead >= bytes))
                            {
                                if (!isSlaveSimulation)
                                {
                                    bytesRead = bytesRead + serialPort.Read(responsePDU, 0, bytes);
                                }
                                else
                                {
                                    bytesRead = bytesRead + simulatedData.Read(responsePDU, 0, bytes);
                                }
                                sizeFromBlock = false;

                                if (!itemSizeFromCode)
                                {
                                    restLength = 1;
                                }
                                else
                                {
                                    // The block is always at least 9 bytes, so this index is never
                                    // negative. The byte it picks is mapped to a size per item by
                                    // the one-byte GetRTUResponse; without that test bit, each
                                    // item counts as one byte.
                                    restLength = GetRTUResponse(responsePDU[responsePDU.Length - 9]);
                                }

                                // The last two block bytes give a big-endian item count. For
                                // example, bytes 0x00 0x03 with an item size of 4 give 4 * 3 = 12,
                                // and adding 2 for the checksum gives restLength 14.
                                restLength = restLength * (responsePDU[(responsePDU.Length - 2)] * 256 + responsePDU[(responsePDU.Length - 1)]);
                                restLength = restLength + 2;

                                rest = new byte[restLength];


                            }
                        }


                        // The tail is read only once its length is final: after the normal header,
                        // or after the special block has been read.
                        if ((!(sizeFromBlock)) && (headerRead))
                        {
                            // The tail is read only when all of its bytes are waiting, so a short
                            // read can't leave part of the frame unread.
                            if ((isSlaveSimulation) || (serialPort.BytesToRead >= restLength))
                            {
                                stopwatch.Reset();       // restart timeout counter
                                stopwatch.Start();
                                if (!isSlaveSimulation)
                                {
                                    // A restLength of 0 skips the read, leaving the tail empty.
                                    if (restLength > 0)
                                        bytesRead = bytesRead + serialPort.Read(rest, 0, restLength);
                                }
                                else
                                {
                                    if (restLength > 0)
                                        bytesRead = bytesRead + simulatedData.Read(rest, 0, restLength);
                                }

                                tempData.AddRange(rest);
                                try
                                {
                                    // The frame is rebuilt in wire order: four header bytes, then
                                    // the block (empty unless the special pattern matched), then
                                    // the tail.
                                    readFrameResult.receivedFrame = new byte[responseMbap.Length + responsePDU.Length + rest.Length];
                                    // add mbap
                                    Array.Copy(responseMbap, readFrameResult.receivedFrame, responseMbap.Length);

                                    // add pdu (response function + response content)
                                    if (responsePDU.Length != 0)
                                    {
                                        Array.Copy(responsePDU, 0, readFrameResult.receivedFrame, responseMbap.Length, responsePDU.Length);
                                    }

                                    Array.Copy(rest, 0, readFrameResult.receivedFrame, responseMbap.Length + responsePDU.Length, rest.Length);

                                    readFrameResult.SetQualityCode(0);
                                }
                                catch { }
                                // The flag is checked after the loop to tell a complete reply from
                                // a timeout.
                                received = true;
                                break;

                            }
                        }
                    } while (stopwatch.ElapsedMilliseconds <= base.readTimeoutMs);

                    // On a timeout, any header or tail bytes already collected are logged as a
                    // partial reply.
                    if (!received)
                    {

                        readFrameResult.SetQualityCode((int)OperationResult.eQuality.BAD_TIMEOUT);

                        readFrameResult.logEntries.Add(new LogEntry(DateTime.Now, "ModbusConnector", "response recieved in RTU Connector outside timeout: " + readTimeoutMs.ToString() + ". Data bytes", eLogLevel.Error));
                        if (tempData.Count > 0)
                            readFrameResult.logEntries.Add(new LogEntry(DateTime.Now, "ModbusConnector", "log partial response", tempData.ToArray(), eLogLevel.Error));
                    }
                }
                finally
                {
                    // The timer is disposed even if a read throws, before the outer catch runs.
                    stopwatch.Dispose();
                }

                // On a timeout this entry is logged as well as the partial-reply entry above.
                if (tempData.Count > 0)
                {
                    readFrameResult.logEntries.Add(new LogEntry(DateTime.Now, "ModbusConnector", "response recieved", tempData.ToArray(), eLogLevel.Information));
                }

            }
            catch (Exception ex)
            {
                // Any exception while receiving, such as a port read error, is reported as
                // BAD_TIMEOUT with its message logged.
                readFrameResult.SetQualityCode((int)OperationResult.eQuality.BAD_TIMEOUT);
                readFrameResult.logEntries.Add(new LogEntry(DateTime.Now, "ModbusConnector", "exception:" + ex.Message, eLogLevel.Error));
            }
            finally
            {
                // This runs on every exit. It starts the inter-frame gap that the next SendRequest
                // waits on.
                ElapsedTime.Reset();
                ElapsedTime.Start();
            }
            return readFrameResult;
        }
        /// <summary>
        /// return byte indicating how many bytes contains the response using the function code index for RTU in a modbus query
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        private byte GetRTUResponse(byte c)
        {
            // This maps a byte to an item size. For 0x00–0x07 and 0x10–0x17 the result is the low
            // three bits plus one, for example 0x13 gives 4. 0x20 gives 4, 0x21 gives 8, 0x40
            // gives 6, and 0x30, 0x50 and 0x60 give 1.
            switch (c)
            {
                case 0x30:
                    return 1;
                case 0x00:
                    return 1;
                case 0x01://00000001
                    return 2;
                case 0x02://00000010
                    return 3;
                case 0x03://00000011
                    return 4;
                case 0x04://00000100
                    return 5;
                case 0x05://00000101
                    return 6;
                case 0x06://00000110
                    return 7;
                case 0x07://00000111
                    return 8;

                case 0x10://00010000
                    return 1;
                case 0x11://00010001
                    return 2;
                case 0x12://00010010
                    return 3;
                case 0x13://00010011
                    return 4;
                case 0x14://00010100
                    return 5;
                case 0x15://00010101
                    return 6;
                case 0x16://00010110
                    return 7;
                case 0x17://00010111
                    return 8;

                case 0x20://00100000
                    return 4;
                case 0x21://00100001
                    return 8;
                case 0x40://01000000
                    return 6;

                case 0x50://01010000
                    return 1;
                case 0x60://01100000
                    return 1;

            }
            // Any byte not listed counts as a one-byte item, so the total is never zero per item.
            return 1;
        }

        /// <summary>
        /// Get number of bytes to expect in the response frame.
        /// </summary>
        /// <param name="header"></param>
        /// <returns></returns>
        private int GetRTUResponse(byte[] header)
        {
            // The result is the full frame length minus five. The caller adds one more byte to
            // read after the four header bytes.
            byte functRead = header[1]; // function code

            // A function code of 128 or more has its top bit set and marks a Modbus exception
            // reply. Returning 0 gives a 5-byte frame: address, code, exception code and two
            // checksum bytes.
            if (functRead < 128)
            {


                switch ((eMBFunction)functRead)
                {
                    case eMBFunction.F01_Read_Coils:                // 0x01
                    case eMBFunction.F02_Read_Discrete_Inputs:		// 0x02
                    case eMBFunction.F03_Read_Holding_Registers:   // 0x03
                    case eMBFunction.F04_Read_Input_Register:       // 0x04
                        // For reads, header[2] is the data byte count, so a count of 6 gives 6,
                        // and the frame is 3 + 6 + 2 = 11 bytes.
                        return ((header[2]));
                    case eMBFunction.F05_Write_Single_Coil:
                    case eMBFunction.F06_Write_Single_Register:
                        // An echo of address and value gives address, function, four bytes and the
                        // checksum: 8 bytes, that is 3 + 5.
                        return 3;
                    case eMBFunction.F07_Read_Exception_status: //0x07
                        // This gives a 5-byte frame: address, function, one status byte and the
                        // checksum.
                        return 0;
                    case eMBFunction.F08_Diagnostic: //0x08
                        return 3;
                    case eMBFunction.F11_Get_Com_event_counter:   //0x0B
                        return 3;
                    case eMBFunction.F12_Get_Com_Event_Log:		//0x0C
                        return ((header[2]));
                    case eMBFunction.F15_Write_Multiple_Coils:		//0x0F
                    case eMBFunction.F16_Write_Multiple_Registers:	//0x10
                        return 3;
                    case eMBFunction.F17_Report_Server_ID:				//0x11
                        return (header[2]);
                    case eMBFunction.F22_Mask_Write_Register:			//0x16
                        // This gives a 10-byte frame: address, function, three two-byte fields and
                        // the checksum.
                        return 5;
                    case eMBFunction.F23_Read_Write_Multiple_Registers:	//0x17
                        return (header[2]);
                    default:
                        // Function codes not listed get the minimum 5-byte frame.
                        return 0;
                }
            }
            return 0;
        
        }
        #endregion private methods
    }
}
