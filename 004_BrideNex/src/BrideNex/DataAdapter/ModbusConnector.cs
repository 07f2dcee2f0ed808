/*
 * Provides the shared base for Modbus connections: it holds the connection state, the read and
 * connect timeouts, the idle limit, and a state-change event whose handlers run asynchronously.
 * Connect returns GOOD at once if the transport is already open, and otherwise goes through
 * ConnectWithLicense. ConnectWithLicense moves the state to opening or connecting, checks the
 * license, and then calls the subclass's OpenModbusConnection. Its finally block derives the end
 * state from isOpen. Connect then starts the connection monitor on a GOOD result and stops it
 * otherwise, so a subclass must assign connectionMonitor before Connect is called.
 */
namespace BrideNex.DataAdapter
{
	using System;
	using System.Diagnostics;

	using BrideNex.Core;

	public abstract class ModbusConnector : IDisposable
	{
		/// <summary>
		/// Kept in step by the subclass through SetOpen; the finally block of ConnectWithLicense
		/// reads it to pick the final state.
		/// </summary>
		internal bool isOpen = false;
		internal eConnectionState connectionState = eConnectionState.closed;
		internal ConnectionMonitor connectionMonitor;
		/// <summary>
		/// Backing delegate for OnConnectionStateChange; the accessors combine and remove handlers
		/// on it by hand.
		/// </summary>
		private ConnectionStateChangeEventHandler ConnectionStateChange;
		public delegate void ConnectionStateChangeEventHandler(object sender, eConnectionState e);
		private delegate void DelConnectionStateChange(eConnectionState e);

		public event ConnectionStateChangeEventHandler OnConnectionStateChange
		{
			add { ConnectionStateChange = (ConnectionStateChangeEventHandler)Delegate.Combine(ConnectionStateChange, value); }
			remove { ConnectionStateChange = (ConnectionStateChangeEventHandler)Delegate.Remove(ConnectionStateChange, value); }
		}

		internal int readTimeoutMs = 2000;
		internal int connectTimeoutMs = 2000;
		internal Stopwatch stopwatch = new Stopwatch();
		internal object syncLock = new object();
		/// <summary>
		/// Stored in milliseconds; the ConnectionMonitor reads it through GetMaxIdleTime() and
		/// closes the connection once it has been idle longer.
		/// </summary>
		private uint maximumModbusConnectionIdleTimeInMilliseconds = 10000; //default 10 Sec.

		protected ModbusConnector()
		{
		}

		public int Readtimeout
		{
			get
			{
				return readTimeoutMs;
			}

			set
			{
				readTimeoutMs = value;
			}
		}

		public int Connecttimeout
		{
			get
			{
				return connectTimeoutMs;
			}

			set
			{
				connectTimeoutMs = value;
			}
		}

		public uint GetMaxIdleTime()
		{
			return maximumModbusConnectionIdleTimeInMilliseconds;
		}

		public void SetMaxIdleTime(uint IdleTime_in_Milliseconds)
		{
			maximumModbusConnectionIdleTimeInMilliseconds = IdleTime_in_Milliseconds;
		}

		public virtual eConnectionState ConnectionState
		{
			get
			{
				return connectionState;
			}
		}

		/// <summary>
		/// Raises the event only when the state actually changes, so a repeated state gives no
		/// second event. BeginInvoke runs the handlers on a thread-pool thread, so the caller does
		/// not wait for them.
		/// </summary>
		internal virtual void ChangeState(eConnectionState e)
		{
			if (connectionState != e)
			{
				connectionState = e;
				DelConnectionStateChange raiseStateChange = new DelConnectionStateChange(CallConnectionStateChangeEvents);
				// The handler receives e, the state of this change, even if a later change has
				// happened by the time it runs.
				raiseStateChange.BeginInvoke(e, null, null);
			}
		}

		private void CallConnectionStateChangeEvents(eConnectionState e)
		{
			if (ConnectionStateChange != null)
			{
				ConnectionStateChange(this, e);
			}
		}

		/// <summary>
		/// The finally block runs on both return paths. A GOOD result starts the monitor and any
		/// other quality stops it.
		/// </summary>
		internal ConnectResult Connect()
		{
			ConnectResult result = new ConnectResult();
			try
			{
				if (!IsOpened())
				{
					result = ConnectWithLicense();
					return result;
				}
				result.SetQualityAndLog(OperationResult.eQuality.GOOD);
				return result;
			}
			finally
			{
				if (result.Quality.Equals(OperationResult.eQuality.GOOD))
				{
					connectionMonitor.Start();
				}
				else
				{
					connectionMonitor.Stop();
				}
			}
		}

		/// <summary>this Function connects too</summary>
		internal ConnectResult ConnectWithLicense()
		{
			ConnectResult result;
			try
			{
				// UDP reports opening while the attempt runs; TCP, ASCII and any other type report
				// connecting.
				switch (TypeOfCommunication)
				{
					case eTypeOfCommunication.UDP:
						ChangeState(eConnectionState.opening);
						break;
					case eTypeOfCommunication.TCP:
					case eTypeOfCommunication.ASCII:
					default:
						ChangeState(eConnectionState.connecting);
						break;
				}
				result = new ConnectResult();
				// When the license is invalid, no transport is opened and the status text travels
				// as the inner exception; the finally block then reports closed because isOpen
				// stays false.
				if(!LicenseState.IsLicenseValid())
				{
					result.SetQualityAndLog(OperationResult.eQuality.BAD_LICENSE_ERROR);
					result.SetInnerException(new Exception(LicenseState.GetLicenseStatus()));
					return result;
				}
				if (IsOpened())
				{
					result.SetQualityAndLog(OperationResult.eQuality.GOOD);
					return result;
				}
				result = OpenModbusConnection();
				return result;
			}
			finally
			{
				// Example: an ASCII open that succeeds has already raised openingmaintained
				// through SetOpen, so this ChangeState finds the same state and raises nothing.
				switch (TypeOfCommunication)
				{
					case eTypeOfCommunication.UDP:
					case eTypeOfCommunication.TCP:
					case eTypeOfCommunication.ASCII:
						ChangeState(isOpen ? eConnectionState.openingmaintained : eConnectionState.closed);
						break;
					default:
						ChangeState(isOpen ? eConnectionState.connected : eConnectionState.closed);
						break;
				}
			}
		}

		/// <summary>
		/// Subclasses supply the transport: opening, closing, sending, receiving and buffer
		/// clearing, plus the open flag behind IsOpened and SetOpen.
		/// </summary>
		public abstract eTypeOfCommunication TypeOfCommunication { get; }
		internal abstract bool IsOpened();
		internal abstract void SetOpen(bool b);
		public abstract void Dispose();
		internal abstract ConnectResult OpenModbusConnection();
		internal abstract void CloseModbusConnection();
		internal abstract TransactionResult SendRequest(byte[] request);
		internal abstract TransactionResult ReceiveResponse(byte[] responseHint);
		internal abstract void DiscardBuffers();
	}
}
