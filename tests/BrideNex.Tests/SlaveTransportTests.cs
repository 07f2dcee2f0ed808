using System;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using BrideNex.Slave;
using Xunit;

namespace BrideNex.Tests
{
  /// <summary>
  /// A ModbusSlave answers a master frame on each transport. No licence can be had, so every
  /// parsed request is answered with exception 06 carrying the slave's unit id.
  /// </summary>
  public class SlaveTransportTests
  {
    private const byte Unit = 0x11;

    [Fact]
    public void TcpListenerAnswersReadWithException06()
    {
      using (ModbusSlave slave = new ModbusSlave("", "", Unit))
      {
        int port = Listen(SocketType.Stream, ProtocolType.Tcp, free => slave.AddOrReplaceListener_TCP("tcp", free));
        using (TcpClient client = new TcpClient("127.0.0.1", port))
        {
          NetworkStream stream = client.GetStream();
          stream.ReadTimeout = 5000;
          byte[] request = { 0x12, 0x34, 0, 0, 0, 6, Unit, 3, 0, 10, 0, 2 };
          stream.Write(request, 0, request.Length);

          Assert.Equal(new byte[] { 0x12, 0x34, 0, 0, 0, 3, Unit, 0x83, 6 }, ReadExactly(stream.Read, 9));
        }
      }
    }

    [Fact]
    public void UdpListenerAnswersReadWithException06()
    {
      using (ModbusSlave slave = new ModbusSlave("", "", Unit))
      using (UdpClient client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
      {
        int port = Listen(SocketType.Dgram, ProtocolType.Udp, free => slave.AddOrReplaceListener_UDP("udp", free));
        client.Client.ReceiveTimeout = 5000;
        byte[] request = { 0, 7, 0, 0, 0, 6, Unit, 4, 0, 0, 0, 1 };
        client.Send(request, request.Length, new IPEndPoint(IPAddress.Loopback, port));

        IPEndPoint from = null;
        Assert.Equal(new byte[] { 0, 7, 0, 0, 0, 3, Unit, 0x84, 6 }, client.Receive(ref from));
      }
    }

    [Fact]
    public void RtuListenerAnswersReadAndReadWriteWithException06()
    {
      using (PtyPair pty = new PtyPair())
      using (ModbusSlave slave = new ModbusSlave("", "", Unit))
      {
        slave.AddOrReplaceListener_RTU("rtu", pty.SlavePath);
        using (SerialPort master = pty.OpenMaster())
        {
          master.Write(new byte[] { Unit, 3, 0, 0x0A, 0, 2, 0xE6, 0x99 }, 0, 8);
          Assert.Equal(new byte[] { Unit, 0x83, 6, 0xC0, 0xF7 }, ReadExactly(master.Read, 5));

          // F23 carries its byte count at offset 10; the whole frame must be taken in.
          master.Write(new byte[] { Unit, 0x17, 0, 1, 0, 1, 0, 2, 0, 1, 2, 0xAB, 0xCD, 0x84, 0xBC }, 0, 15);
          Assert.Equal(new byte[] { Unit, 0x97, 6 }, ReadExactly(master.Read, 3));
        }
      }
    }

    [Fact]
    public void AsciiListenerAnswersReadWithException06()
    {
      using (PtyPair pty = new PtyPair())
      using (ModbusSlave slave = new ModbusSlave("", "", Unit))
      {
        slave.AddOrReplaceListener_ASCII("ascii", pty.SlavePath);
        using (SerialPort master = pty.OpenMaster())
        {
          byte[] request = Encoding.ASCII.GetBytes(":1103000A0002E0\r\n");
          master.Write(request, 0, request.Length);
          Assert.Equal(":11830666\r\n", Encoding.ASCII.GetString(ReadExactly(master.Read, 11)));
        }
      }
    }

    /// <summary>
    /// The idle monitor of a connection: stopped and started again while its thread sleeps, the
    /// old thread ends and only the new one watches.
    /// </summary>
    [Fact]
    public void IdleMonitorStartedAgainLeavesOneThread()
    {
      ConnectionMonitor monitor = new BrideNex.DataAdapter.ModbusConnectorTCP("127.0.0.1", 1).connectionMonitor;
      FieldInfo thread = typeof(ConnectionMonitor).GetField("monitorThread", BindingFlags.NonPublic | BindingFlags.Instance);
      try
      {
        monitor.Start();
        Thread first = (Thread)thread.GetValue(monitor);
        Thread.Sleep(50);
        monitor.Stop();
        monitor.Start();

        Assert.NotSame(first, thread.GetValue(monitor));
        Assert.True(first.Join(1000));
      }
      finally
      {
        monitor.Dispose();
      }
    }

    private static byte[] ReadExactly(Func<byte[], int, int, int> read, int count)
    {
      byte[] buffer = new byte[count];
      int done = 0;
      while (done < count)
      {
        int n = read(buffer, done, count - done);
        if (n <= 0)
          throw new InvalidOperationException("connection closed after " + done + " bytes");
        done += n;
      }
      return buffer;
    }

    /// <summary>
    /// Opens a listener on a free port. Another test may take the port before the slave binds it,
    /// so a failed bind is tried once more on a new port.
    /// </summary>
    private static int Listen(SocketType type, ProtocolType protocol, Action<int> open)
    {
      for (int attempt = 1; ; attempt++)
      {
        int port = FreePort(type, protocol);
        try
        {
          open(port);
          return port;
        }
        catch (SocketException) when (attempt < 2)
        {
        }
      }
    }

    internal static int FreePort(SocketType type, ProtocolType protocol)
    {
      using (Socket socket = new Socket(AddressFamily.InterNetwork, type, protocol))
      {
        socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
        return ((IPEndPoint)socket.LocalEndPoint).Port;
      }
    }
  }
}
