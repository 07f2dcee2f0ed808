using BrideNex.Core;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

internal sealed partial class TcpModbusListener
{
    private sealed partial class TcpSession
    {
        #region Events

        internal event EventHandler<RequestEventArgs> myConnectionResponse
        {
            add { myConnectionResponseEH += value; }
            remove { myConnectionResponseEH -= value; }
        }

        internal event EventHandler<LogEntry> myEventLog
        {
            add { myLog += value; }
            remove { myLog -= value; }
        }

        internal event EventHandler<ClosedEventArgs> myEventConnectionClosed
        {
            add { myConnectionClosedEH += value; }
            remove { myConnectionClosedEH -= value; }
        }

        #endregion Events

        private bool myClosed;

        internal string myEndPoint_string
        {
            get { return this.myAdapterID.ToString(); }
        }

        internal bool isConnected()
        {
            try
            {
                // Connected reports the state at the last send or receive, not the live link; a
                // closed client may throw ObjectDisposedException, which counts as not connected.
                return !this.myClosed && this.myClient.Client != null && this.myClient.Connected;
            }
            catch (ObjectDisposedException)
            {
                return false;
            }
        }

        internal void myClose()
        {
            // The flag is set before closing so the read loop, which fails once the stream closes,
            // neither logs that failure nor raises the closed event.
            this.myClosed = true;
            try
            {
                this.myNetworkStream.Close();
                this.myClient.Close();
            }
            catch (Exception)
            {
            }
        }

        internal bool SendData(byte[] data)
        {
            try
            {
                // A null data throws inside the try and is logged like a write error, giving
                // false.
                this.myNetworkStream.Write(data, 0, data.Length);
                return true;
            }
            catch (Exception ex)
            {
                this.RaiseLog(ex.Message, eLogLevel.Error);
                return false;
            }
        }

        /// <summary>
        /// Starts the read loop of this connection on its own thread.
        /// </summary>
        internal void myBeginRead()
        {
            Thread readThread = new Thread(ReadLoop);
            readThread.IsBackground = true;
            readThread.Name = "TcpSession " + this.myEndPoint_string;
            readThread.Start();
        }

        /// <summary>
        /// Reads one MBAP header (6 bytes), then as many bytes as its length field gives, and
        /// hands the whole frame on; ends when the master closes or the session is closed.
        /// </summary>
        private void ReadLoop()
        {
            try
            {
                while (!this.myClosed && this.ReadExactly(this.headerBytes))
                {
                    // Bytes 4 and 5 hold the length big-endian: 0x01 0x02 gives 258; a length of 0
                    // gives an empty data array.
                    int length = this.headerBytes[4] * 256 + this.headerBytes[5];
                    // A new array per frame, since handlers get the reference; headerBytes is
                    // reused and overwritten by the next frame.
                    this.dataBytes = new byte[length];
                    if (!this.ReadExactly(this.dataBytes))
                        break;

                    // Copied to a local so an unsubscribe on another thread between check and call
                    // cannot leave it null.
                    EventHandler<RequestEventArgs> handler = this.myConnectionResponseEH;
                    if (handler != null)
                        handler(this, new RequestEventArgs(this.headerBytes, this.dataBytes, this.myAdapterID));
                }
            }
            catch (Exception ex)
            {
                // After myClose the failed read it causes is expected and not logged.
                if (!this.myClosed)
                    this.RaiseLog(ex.Message, eLogLevel.Error);
            }

            try
            {
                // A session the listener closed itself is removed there, so only a close from the
                // master is reported.
                EventHandler<ClosedEventArgs> closed = this.myConnectionClosedEH;
                if (closed != null && !this.myClosed)
                    closed(this, new ClosedEventArgs(this.myAdapterID));
            }
            catch (Exception ex)
            {
                this.RaiseLog(ex.Message, eLogLevel.Error);
            }
        }

        private bool ReadExactly(byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int count = this.myNetworkStream.Read(buffer, read, buffer.Length - read);
                // Read returns 0 when the master closes; a frame read only in part is then
                // dropped.
                if (count <= 0)
                    return false;
                read += count;
            }
            return true;
        }

        private void RaiseLog(string text, eLogLevel level)
        {
            EventHandler<LogEntry> handler = this.myLog;
            if (handler != null)
                handler(this, new LogEntry(DateTime.Now, this.logPrefix + this.myEndPoint_string, text, level));
        }
    }

    private sealed partial class RequestEventArgs
    {
        internal List<byte> GetReceivedBytes()
        {
            return this.receivedBytes;
        }

        internal EndPoint GetAdapterId()
        {
            return this.myIAdapterId;
        }
    }

    private sealed partial class ClosedEventArgs
    {
        internal EndPoint GetAdapterId()
        {
            return this.myIAdapterId;
        }
    }
}
