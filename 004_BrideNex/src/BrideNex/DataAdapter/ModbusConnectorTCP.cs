namespace BrideNex.DataAdapter
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Net.Sockets;

	using BrideNex.Core;

	/// <summary>
	/// Modbus TCP over one TcpClient. A reply is one MBAP frame: the 6 header bytes up to the
	/// length field, then as many bytes as the length field names (unit id and PDU).
	/// </summary>
	public class ModbusConnectorTCP : ModbusConnector
	{
		private TcpClient client;
		private NetworkStream stream;
		private string hostName = string.Empty;
		private int port = 502;

		internal ModbusConnectorTCP(string HostName, int Port)
		{
			connectionMonitor = new ConnectionMonitor(this);
			hostName = HostName;
			port = Port;
		}

		public override eTypeOfCommunication TypeOfCommunication
		{
			get { return eTypeOfCommunication.TCP; }
		}

		internal override bool IsOpened()
		{
			if (client != null)
			{
				try
				{
					// Open only if both the socket and the flag agree; a socket closed underneath
					// clears the flag and raises closed.
					bool nowOpen = client.Connected && isOpen;
					if (isOpen != nowOpen)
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

		internal override void SetOpen(bool b)
		{
			if (isOpen != b)
				ChangeState(b ? eConnectionState.openingmaintained : eConnectionState.closed);
			isOpen = b;
		}

		/// <summary>
		/// Stops the monitor and closes the socket.
		/// </summary>
		public override void Dispose()
		{
			CloseModbusConnection();
			connectionMonitor.Dispose();
		}

		///<summary>Opens the TCP connection within the connect timeout.</summary>
		internal override ConnectResult OpenModbusConnection()
		{
			ConnectResult result = new ConnectResult();
			lock (this)
			{
				SetOpen(false);
				result.Diagnostics.Add(new LogEntry(DateTime.Now, "ModbusConnectorTCP", @"Open " + hostName + ":" + port.ToString(), eLogLevel.Information));
				try
				{
					CloseSocket();
					client = new TcpClient();
					IAsyncResult pending = client.BeginConnect(hostName, port, null, null);
					if (!pending.AsyncWaitHandle.WaitOne(connectTimeoutMs))
					{
						// A connect that did not finish in time is abandoned with the socket; a
						// refused one throws from EndConnect below.
						CloseSocket();
						result.SetQualityAndLog(OperationResult.eQuality.BAD_CANNOT_CONNECT_TO_DEVICE);
						result.SetInnerException(new TimeoutException("No connection to " + hostName + ":" + port.ToString() + " within " + connectTimeoutMs.ToString() + " ms"));
						return result;
					}
					client.EndConnect(pending);
					client.NoDelay = true;
					client.SendTimeout = readTimeoutMs;
					client.ReceiveTimeout = readTimeoutMs;
					stream = client.GetStream();
					SetOpen(true);
					result.SetQualityAndLog(OperationResult.eQuality.GOOD);
				}
				catch (Exception e)
				{
					CloseSocket();
					result.SetQualityAndLog(OperationResult.eQuality.BAD_CANNOT_CONNECT_TO_DEVICE);
					result.SetInnerException(e);
					result.Diagnostics.Add(new LogEntry(DateTime.Now, "ModbusConnectorTCP", @"OpenConnection-Exception: " + e.Message, eLogLevel.Error));
				}
				return result;
			}
		}

		///<summary>Closes the connection and deallocates all resorces.</summary>
		internal override void CloseModbusConnection()
		{
			lock (this)
			{
				ChangeState(eConnectionState.closing);
				connectionMonitor.Stop();
				CloseSocket();
				isOpen = false;
				ChangeState(eConnectionState.closed);
			}
		}

		private void CloseSocket()
		{
			try
			{
				if (client != null)
				{
					client.Close();
				}
			}
			catch
			{
			}
			client = null;
			stream = null;
		}

		/// <summary>
		/// Drops bytes still waiting from an earlier, late reply, so they are not taken for the next
		/// answer.
		/// </summary>
		[DebuggerNonUserCode]
		internal override void DiscardBuffers()
		{
			try
			{
				byte[] buf = new byte[256];
				while (stream != null && stream.DataAvailable)
				{
					stream.Read(buf, 0, buf.Length);
				}
			}
			catch (Exception)
			{
			}
		}

		internal override TransactionResult SendRequest(byte[] request)
		{
			TransactionResult result = new TransactionResult();
			try
			{
				stream.Write(request, 0, request.Length);
				result.logEntries.Add(new LogEntry(DateTime.Now, "ModbusConnectorTCP", @"SendOperationRequest: ", request, eLogLevel.Information));
				result.SetQualityCode(0);
			}
			catch (Exception e)
			{
				// A write timeout gives -4 and any other failure gives -2, as in the serial
				// connectors. A socket that failed is closed, so the next call connects anew.
				result.SetQualityCode((int)(IsTimeout(e) ? OperationResult.eQuality.BAD_TIMEOUT : OperationResult.eQuality.BAD_UNKNOWN_ERROR));
				result.logEntries.Add(new LogEntry(DateTime.Now, "ModbusConnectorTCP", @"SendOperationRequest-Exception: " + e.Message, eLogLevel.Error));
				CloseModbusConnection();
			}
			return result;
		}

		/// <summary>
		/// Reads one MBAP frame; the whole frame, header included, goes into receivedFrame.
		/// </summary>
		internal override TransactionResult ReceiveResponse(byte[] responseHint)
		{
			TransactionResult result = new TransactionResult();
			try
			{
				byte[] header = new byte[6];
				if (!ReadExactly(header))
				{
					result.SetQualityCode((int)OperationResult.eQuality.BAD_NO_DATA_IN_ANSWER_AVAILABLE);
					result.logEntries.Add(new LogEntry(DateTime.Now, "ModbusConnectorTCP", @"ReceiveOperationResponse: connection closed by the device", eLogLevel.Error));
					return result;
				}
				int length = header[4] * 256 + header[5];
				byte[] frame = new byte[6 + length];
				Array.Copy(header, frame, 6);
				byte[] rest = new byte[length];
				if (!ReadExactly(rest))
				{
					result.SetQualityCode((int)OperationResult.eQuality.BAD_NO_DATA_IN_ANSWER_AVAILABLE);
					result.logEntries.Add(new LogEntry(DateTime.Now, "ModbusConnectorTCP", @"ReceiveOperationResponse: frame incomplete", header, eLogLevel.Error));
					return result;
				}
				Array.Copy(rest, 0, frame, 6, length);
				result.receivedFrame = frame;
				result.logEntries.Add(new LogEntry(DateTime.Now, "ModbusConnectorTCP", @"ReceiveOperationResponse: ", frame, eLogLevel.Information));
				result.SetQualityCode(0);
			}
			catch (Exception e)
			{
				result.SetQualityCode((int)(IsTimeout(e) ? OperationResult.eQuality.BAD_TIMEOUT : OperationResult.eQuality.BAD_UNKNOWN_ERROR));
				result.logEntries.Add(new LogEntry(DateTime.Now, "ModbusConnectorTCP", @"ReceiveOperationResponse-Exception: " + e.Message, eLogLevel.Error));
				CloseModbusConnection();
			}
			return result;
		}

		/// <summary>
		/// False when the device closed the connection first; the connector then counts as closed.
		/// </summary>
		private bool ReadExactly(byte[] buffer)
		{
			int done = 0;
			while (done < buffer.Length)
			{
				int n = stream.Read(buffer, done, buffer.Length - done);
				if (n <= 0)
				{
					CloseModbusConnection();
					return false;
				}
				done += n;
			}
			return true;
		}

		/// <summary>
		/// A socket timeout is TimedOut on .NET Framework and WouldBlock under Mono.
		/// </summary>
		private static bool IsTimeout(Exception e)
		{
			SocketException se = (e as IOException)?.InnerException as SocketException ?? e as SocketException;
			return se != null && (se.SocketErrorCode == SocketError.TimedOut || se.SocketErrorCode == SocketError.WouldBlock);
		}
	}
}
