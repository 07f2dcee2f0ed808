using BrideNex.DataAdapter;
using System;
using System.Threading;

/// <summary>
/// Überwacht die Leerlaufzeit einer Verbindung und schließt sie nach Ablauf der maximalen Leerlaufzeit.
/// </summary>
internal sealed class ConnectionMonitor : IDisposable
{
    private ModbusConnector connector;
    private Thread monitorThread;
    private bool running;

    internal ConnectionMonitor()
    {
        throw new Exception(StringDecoder.GetString(-1686174830));
    }

    internal ConnectionMonitor(ModbusConnector connector)
    {
        this.connector = connector;
    }

    internal void Start()
    {
        // Each Start call also resets the idle clock, so it doubles as a refresh of the activity
        // time.
        this.connector.stopwatch.Reset();
        this.connector.stopwatch.Start();
        lock (this.connector.syncLock)
        {
            if (!this.running)
            {
                // A stopped monitor always gets a new thread. An old thread that is still sleeping
                // or leaving its loop is no longer the monitor thread: it ends and closes nothing.
                this.monitorThread = new Thread(new ThreadStart(Run));
                this.monitorThread.IsBackground = true;
                this.running = true;
                this.monitorThread.Start();
            }
        }
    }

    internal void Stop()
    {
        this.running = false;
    }

    private void Run()
    {
        while (this.running && this.monitorThread == Thread.CurrentThread)
        {
            lock (this.connector.syncLock)
            {
                // The check runs under the connector's lock so it does not race with activity that
                // resets the stopwatch.
                if (this.connector.stopwatch.ElapsedMilliseconds > (long)this.connector.GetMaxIdleTime())
                {
                    this.connector.CloseModbusConnection();
                    this.running = false;
                    break;
                }
            }
            // A 20 ms poll means a connection can stay open up to about 20 ms past the limit.
            Thread.Sleep(20);
        }

        // When stopped through Stop or Dispose, the connection is also closed if it is still open.
        // This runs under the lock and only while no Start has come since, so a session started
        // meanwhile keeps its connection.
        lock (this.connector.syncLock)
        {
            if (!this.running && this.monitorThread == Thread.CurrentThread && this.connector.IsOpened())
                this.connector.CloseModbusConnection();
        }
    }

    public void Dispose()
    {
        this.running = false;
    }
}
