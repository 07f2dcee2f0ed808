/*
 * Carries Modbus ASCII frames over a serial port. The port settings are stored at construction and
 * applied to the SerialPort on each OpenModbusConnection. SendRequest writes a request as ':'
 * followed by uppercase hex pairs and CR LF. ReceiveResponse reads byte by byte until CR LF and
 * turns the hex back into bytes. IsOpened and SetOpen keep the base isOpen flag consistent with
 * the real port and raise state changes. OpenModbusConnection and CloseModbusConnection both lock
 * on the instance, and the read timeout governs writing, reading and the receive loop.
 */
namespace BrideNex.DataAdapter
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Globalization;
	using System.IO.Ports;
	using System.Text;
	using System.Threading;

	using BrideNex.Core;

	public class ModbusConnectorASCII : ModbusConnector
	{
		/// <summary>
		/// One SerialPort instance is reused: each open reassigns its settings and opens it again
		/// after a Close.
		/// </summary>
		private SerialPort sp = new SerialPort();
		private string serialPortName = string.Empty;
		private eBaudrate baudrate = eBaudrate.b9600;
		private eDataBits databits = eDataBits.DataBits8;
		private Parity parity = Parity.Odd;
		private StopBits stopbits = StopBits.One;
		private Handshake handshake = Handshake.None;

		/// <summary>
		/// Defaults to 9600 baud, 8 data bits, odd parity, one stop bit and no handshake. Each
		/// constructor creates the monitor that the base Connect starts and stops.
		/// </summary>
		internal ModbusConnectorASCII(string SerialPortName)
		{
			connectionMonitor = new ConnectionMonitor(this);
			serialPortName = SerialPortName;
			baudrate = eBaudrate.b9600;
			databits = eDataBits.DataBits8;
			parity = Parity.Odd;
			stopbits = StopBits.One;
			handshake = Handshake.None;
		}

		internal ModbusConnectorASCII(
			string ComPort,
			eBaudrate BaudRate,
			eDataBits DataBits,
			Parity Parity,
			StopBits StopBits,
			Handshake Handshake
			)
		{
			connectionMonitor = new ConnectionMonitor(this);
			serialPortName = ComPort;
			baudrate = BaudRate;
			databits = DataBits;
			parity = Parity;
			stopbits = StopBits;
			handshake = Handshake;
		}

		public string GetSerialPortName()
		{
			return serialPortName;
		}

		public eBaudrate GetBaudrate()
		{
			return baudrate;
		}

		public eDataBits GetDataBits()
		{
			return databits;
		}

		public Parity GetParity()
		{
			return parity;
		}

		public StopBits GetStopBits()
		{
			return stopbits;
		}

		public Handshake GetHandshake()
		{
			return handshake;
		}

		public override string ToString()
		{
			StringBuilder builder = new StringBuilder("ModbusConnectorASCII=");
			builder.Append("\r\n");
			builder.Append(@"GetMaxIdleTime()=");
			builder.Append(GetMaxIdleTime().ToString());
			builder.Append(Environment.NewLine);
			builder.Append(@"ComPort=");
			builder.Append(@"serialPortName=");
			builder.Append(serialPortName);
			builder.Append(@";baudrate=");
			builder.Append(baudrate.ToString());
			builder.Append(@";databits=");
			builder.Append(databits.ToString());
			builder.Append(@";parity=");
			builder.Append(parity.ToString());
			builder.Append(@";stopbits=");
			builder.Append(stopbits.ToString());
			builder.Append(@";handshake=");
			builder.Append(handshake.ToString());
			return String.Format(System.Globalization.CultureInfo.InvariantCulture, builder.ToString());
		}

		public override eTypeOfCommunication TypeOfCommunication
		{
			get { return eTypeOfCommunication.ASCII; }
		}

		/// <summary>
		/// Counts as open only if the port reports open and the flag is set. If the port has closed
		/// underneath, the flag is lowered through SetOpen, which raises closed. An exception while
		/// checking yields false and leaves the flag unchanged.
		/// </summary>
		internal override bool IsOpened()
		{
			if (sp != null)
			{
				try
				{
					bool nowOpen = sp.IsOpen && isOpen;
					if(isOpen != nowOpen)
					{
						SetOpen(nowOpen);
					}
					return nowOpen;
				}
				catch
				{
					return false;
				}
			}
			else return false;
		}

		/// <summary>
		/// The state event is raised before the flag is updated, and only when the value changes.
		/// </summary>
		internal override void SetOpen(bool b)
		{
			if(isOpen!=b)
				ChangeState(b ? eConnectionState.openingmaintained : eConnectionState.closed);
			isOpen = b;
		}

		/// <summary>
		/// Stops the monitor and closes the serial port.
		/// </summary>
		public override void Dispose()
		{
			connectionMonitor.Stop();
			connectionMonitor.Dispose();
			sp.Close();
		}

		///<summary>Opens the serial connection and allocates all resources.</summary>
		internal override ConnectResult OpenModbusConnection()
		{
			ConnectResult result = new ConnectResult();
			// The lock is shared with CloseModbusConnection. Monitor locks are reentrant, so the
			// failure path below can call it while holding this lock.
			lock (this)
			{
				try
				{
					// Clears the flag first so the outcome reflects this attempt only; UNDEFINED
					// marks a result not decided yet, which the finally block checks.
					SetOpen(false);
					result.SetQualityAndLog(OperationResult.eQuality.UNDEFINED);
					result.Diagnostics.Add(new LogEntry(DateTime.Now, "ModbusConnectorRTU", @"Open ComPort",eLogLevel.Information));
					result.Diagnostics.Add(new LogEntry(DateTime.Now, "ModbusConnectorRTU",
						@"serialPortName="+serialPortName+
						@";baudrate="+baudrate.ToString()+
						@";parity="+parity.ToString()+
						@";stopbits="+stopbits.ToString()+
						@";databits="+databits.ToString(), eLogLevel.Information));
					sp.PortName = serialPortName;
					sp.BaudRate = (int)baudrate; //eBaudrate ist an Baudraten angepasst, dadurch ist direkter Cast möglich
					sp.Parity = parity;
					sp.StopBits = stopbits;
					sp.DataBits = (int)databits;
					sp.Handshake = handshake;
					sp.DtrEnable = false;
					sp.RtsEnable = false;
					// Both write and read timeouts take readTimeoutMs.
					sp.WriteTimeout = readTimeoutMs;
					sp.ReadTimeout = readTimeoutMs;
					try
					{
						// A port that is already open is neither reopened nor flushed, yet the
						// result is still GOOD. After a fresh open, both buffers are emptied of
						// stale bytes.
						if (!sp.IsOpen)
						{
							sp.Open();
							sp.DiscardInBuffer();
							sp.DiscardOutBuffer();
						}
						result.SetQualityAndLog(OperationResult.eQuality.GOOD);
					}
					catch (Exception e)
					{
						result.SetQualityAndLog(OperationResult.eQuality.BAD_CANNOT_OPEN_SERIAL_PORT);
						result.SetInnerException(e);
						result.Diagnostics.Add(new LogEntry(DateTime.Now, "ModbusConnectorRTU", @"OpenConnection-Exception: " + e.Message + e.StackTrace, eLogLevel.Error));
					}
					try
					{
						// On failure the port is closed, which includes a 500 ms pause, and the
						// flag is cleared. On success SetOpen(true) raises openingmaintained.
						// Errors here are ignored so the result is always returned.
						if (!result.Quality.Equals(OperationResult.eQuality.GOOD))
						{
							this.CloseModbusConnection();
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
					return result;
				}
				catch (Exception e)
				{
					result.SetQualityAndLog(OperationResult.eQuality.BAD_CANNOT_CONNECT_TO_DEVICE);
                    result.SetInnerException(e);
					result.Diagnostics.Add(new LogEntry(DateTime.Now, "ModbusConnectorRTU", @"OpenConnection-Exception: " + e.Message+e.StackTrace, eLogLevel.Error));
					try
					{
						sp.Close();
					}
					catch
					{
					}
					return result;
				}
				finally
				{
					if(result.CurrentQuality.Equals(OperationResult.eQuality.UNDEFINED))
					{
						result.SetQualityAndLog(OperationResult.eQuality.BAD_UNEXPECTED_FUNCTION_CODE);
					}
				}
			}
		}

		///<summary>Closes the connection and deallocates all resorces.</summary>
		internal override void CloseModbusConnection()
		{
			// Reports closing, stops the monitor, closes the port while ignoring errors, then
			// reports closed. The 500 ms sleep runs inside the lock, so an open on another thread
			// waits at least that long.
			lock (this)
			{
				ChangeState(eConnectionState.closing);
				connectionMonitor.Stop();
				try
				{
					sp.Close();
				}
				catch
				{
				}
				ChangeState(eConnectionState.closed);
				Thread.Sleep(500);
			}
		}

		[DebuggerNonUserCode]
		internal override void DiscardBuffers()
		{
			// Each buffer is guarded separately, so an exception on the input buffer, as when the
			// port is closed, does not skip the output buffer.
			try
			{
				sp.DiscardInBuffer();
			}
			catch (Exception)
			{ 
			}
			try
			{ 
			sp.DiscardOutBuffer();
			}
			catch (Exception)
			{ 
			}
		}

		/// <summary>
		/// Quality code 0 means the whole frame was written. A write timeout gives BAD_TIMEOUT and
		/// any other exception gives BAD_UNKNOWN_ERROR; nothing is thrown to the caller.
		/// </summary>
		internal override TransactionResult SendRequest(byte[] request)
		{
			TransactionResult result = new TransactionResult();
			try
			{
				try
				{
					byte[] Asciirequest = EncodeFrame(request);
					sp.Write(Asciirequest, 0, Asciirequest.Length);
					result.logEntries.Add(new LogEntry(DateTime.Now, "ModbusConnectorASCII", @"SendOperationRequest: ", Asciirequest, eLogLevel.Information));
					result.SetQualityCode(0);
				}
				catch(TimeoutException e)
				{
					result.SetQualityCode((int)OperationResult.eQuality.BAD_TIMEOUT);//Timeout reached while writing
					result.logEntries.Add(new LogEntry(DateTime.Now, "ModbusConnectorASCII", @"SendOperationRequest-Exception: " + e.Message, eLogLevel.Error));
				}
			}
			catch(Exception e)
			{
				result.SetQualityCode((int)OperationResult.eQuality.BAD_UNKNOWN_ERROR);
				result.logEntries.Add(new LogEntry(DateTime.Now, "ModbusConnectorASCII", @"SendOperationRequest-Exception: " + e.Message, eLogLevel.Error));
			}
			return result;
		}

		[DebuggerNonUserCode]
		internal override TransactionResult ReceiveResponse(byte[] responseHint)
		{
			// Reads one byte per call. A SerialPort read that outlasts ReadTimeout throws
			// TimeoutException, which the outer catch maps to BAD_TIMEOUT. The loop also ends once
			// the elapsed timer passes readTimeoutMs.
			TransactionResult result = new TransactionResult();
			try
			{
				List<byte> receivedByteList = new List<byte>();
				using (ElapsedTimer timer = new ElapsedTimer())
				{
					StringBuilder sb = new StringBuilder();
					bool frameReceived = false;
					do
					{
						byte[] buf = new byte[1];
						sp.Read(buf, 0, 1);
						receivedByteList.AddRange(buf);
						// The ':' start marker (0x3A) starts the buffer anew, so only the hex digits
						// and CR LF after the last ':' are parsed; stray bytes before it are dropped.
						if (buf[0] != 0x3A)
							sb.Append(System.Text.Encoding.ASCII.GetChars(buf));
						else
							sb.Clear();
						string AsciiResponse = sb.ToString();
						// Example: receiving 3A 30 31 30 33 0D 0A leaves "0103\r\n" in the buffer.
						// Removing CR LF leaves "0103", which ParseHex turns into {0x01, 0x03}.
						if (AsciiResponse.EndsWith("\r\n"))
						{
							frameReceived = true;
							sb.Remove(sb.Length - 2, 2);
							try
							{
								result.receivedFrame = ParseHex(sb.ToString());
							}
							catch (ArgumentNullException ane)
							{
								result.SetQualityCode((int)OperationResult.eQuality.BAD_NO_DATA_IN_ANSWER_AVAILABLE);
								result.logEntries.Add(new LogEntry(DateTime.Now, "ModbusConnectorASCII", @"ReceiveOperationResponse-Exception: " + ane.Message, eLogLevel.Error));
								break;
							}
							catch (FormatException fe)
							{
								// An odd count of hex digits or a non-hex character ends the loop
								// as BAD_INVALID_DATA_IN_RESPONSE. frameReceived is already true,
								// so no timeout entry is added.
								result.SetQualityCode((int)OperationResult.eQuality.BAD_INVALID_DATA_IN_RESPONSE);
								result.logEntries.Add(new LogEntry(DateTime.Now, "ModbusConnectorASCII", @"ReceiveOperationResponse-Exception: " + fe.Message, eLogLevel.Error));
								break;
							}
							result.SetQualityCode(0);
							break;
						}
					} while (timer.ElapsedMilliseconds <= readTimeoutMs);
					// Still false only if the timer ran out before any CR LF arrived.
					if (!frameReceived)
					{
						result.SetQualityCode((int)OperationResult.eQuality.BAD_TIMEOUT);
						result.logEntries.Add(new LogEntry(DateTime.Now, "ModbusConnectorASCII", @"ReceiveOperationResponse-Timeout after " + readTimeoutMs.ToString() + @" ms", eLogLevel.Error));
					}
				}
				// Logs every raw byte read, including the CR LF and anything that came before the
				// ':' marker.
				if (receivedByteList.Count > 0)
				{
					result.logEntries.Add(new LogEntry(DateTime.Now, "ModbusConnectorASCII", @"ReceiveOperationResponse: ", receivedByteList.ToArray(), eLogLevel.Information));
				}
			}
			catch (TimeoutException ete)
			{
				result.SetQualityCode((int)OperationResult.eQuality.BAD_TIMEOUT);//Timeout reached while receiving
				result.logEntries.Add(new LogEntry(DateTime.Now, "ModbusConnectorASCII", @"ReceiveOperationResponse-Exception: " + ete.Message, eLogLevel.Error));
			}
			catch (Exception e)
			{
				result.SetQualityCode((int)OperationResult.eQuality.BAD_TIMEOUT);
				result.logEntries.Add(new LogEntry(DateTime.Now, "ModbusConnectorASCII", @"ReceiveOperationResponse-Exception: " + e.Message, eLogLevel.Error));
			}
			return result;
		}

		/// <summary>
		/// Example: {0x01, 0x03} becomes ":0103\r\n", the bytes 3A 30 31 30 33 0D 0A.
		/// </summary>
		internal static byte[] EncodeFrame(byte[] request)
		{
			List<Byte> temp = new List<byte>();
			temp.AddRange(Encoding.ASCII.GetBytes(":".ToCharArray()));
			temp.AddRange(ToAsciiHex(request));
			temp.AddRange(Encoding.ASCII.GetBytes("\r\n".ToCharArray()));
			return temp.ToArray();
		}

		internal static byte[] ToAsciiHex(byte[] request)
		{
			List<Byte> temp = new List<byte>();
			foreach (Byte b in request)
			{
				// "X2" always gives two uppercase digits, so 0x0A becomes "0A" and the output is
				// twice the input length.
				temp.AddRange(System.Text.Encoding.ASCII.GetBytes(b.ToString("X2")));
			}
			return temp.ToArray();
		}

		/// <summary>
		/// Reverses ToAsciiHex: "0A1F" gives {0x0A, 0x1F}, and an empty string gives an empty
		/// array. Null throws ArgumentNullException and an odd length throws FormatException.
		/// Convert.ToByte with base 16 accepts both letter cases and throws FormatException on a
		/// non-hex pair.
		/// </summary>
		internal static byte[] ParseHex(string request)
		{
			if (request == null)
			{
				throw new ArgumentNullException("request");
			}
			if ((request.Length % 2) != 0)
			{
				throw new FormatException("Hex tranlate error");
			}
			byte[] HexByteArr = new byte[(request.Length / 2)];
			for (int i = 0; i < HexByteArr.Length; i++)
			{
				Byte b = Convert.ToByte(request.Substring(i * 2, 2), 16);
				HexByteArr[i] = b;
			}
			return HexByteArr;
		}
	}
}
