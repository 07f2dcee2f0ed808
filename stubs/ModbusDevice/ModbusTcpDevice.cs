// Stand-in for a Modbus TCP field device (a PLC, meter or I/O module on the building network) that
// the server and the configurator poll. It keeps coils, discrete inputs, input and holding
// registers in memory and answers the function codes the BrideNex master sends (F01-F06, F15, F16,
// F22) as the Modbus application protocol describes them; an address outside its memory gets
// exception 02, an unknown function exception 01, a bad quantity or value exception 03.
// Start it as `mono ModbusDevice.exe <port>` or as a class from tests (port 0 = a free port).
namespace Stubs.ModbusDevice
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Net;
  using System.Net.Sockets;
  using System.Threading;

  /// <summary>
  /// An in-memory Modbus TCP device listening on the loopback address; every unit id is answered.
  /// </summary>
  public sealed class ModbusTcpDevice : IDisposable
  {
    #region Fields

    /// <summary>Number of items in each of the four memory areas (addresses 0 to Size-1).</summary>
    public const int Size = 1000;

    public readonly bool[] Coils = new bool[Size];
    public readonly bool[] DiscreteInputs = new bool[Size];
    public readonly ushort[] InputRegisters = new ushort[Size];
    public readonly ushort[] HoldingRegisters = new ushort[Size];

    private readonly object _MemoryLock = new object();
    private readonly List<TcpClient> _Clients = new List<TcpClient>();
    private TcpListener _Listener;
    private int _Port;
    private IPAddress _Address;
    private int _Connections;

    #endregion

    #region Constructor, start and stop

    /// <summary>A device on the given port of the given loopback address (127.0.0.1 when none).</summary>
    public ModbusTcpDevice(int port, IPAddress address = null)
    {
      _Port = port;
      _Address = address ?? IPAddress.Loopback;
    }

    /// <summary>The port listened on; after Start the real one when 0 was given.</summary>
    public int Port
    {
      get { return _Port; }
    }

    /// <summary>Number of TCP connections accepted so far.</summary>
    public int Connections
    {
      get { return _Connections; }
    }

    public void Start()
    {
      _Listener = new TcpListener(_Address, _Port);
      _Listener.Start();
      _Port = ((IPEndPoint)_Listener.LocalEndpoint).Port;
      Thread acceptThread = new Thread(AcceptLoop);
      acceptThread.IsBackground = true;
      acceptThread.Start();
    }

    public void Dispose()
    {
      try
      {
        _Listener?.Stop();
      }
      catch (SocketException)
      {
      }
      lock (_Clients)
      {
        foreach (TcpClient client in _Clients)
        {
          client.Close();
        }
        _Clients.Clear();
      }
    }

    #endregion

    #region Connection handling

    private void AcceptLoop()
    {
      while (true)
      {
        TcpClient client;
        try
        {
          client = _Listener.AcceptTcpClient();
        }
        catch (Exception)
        {
          return; // listener stopped
        }
        Interlocked.Increment(ref _Connections);
        lock (_Clients)
        {
          _Clients.Add(client);
        }
        Thread clientThread = new Thread(() => Serve(client));
        clientThread.IsBackground = true;
        clientThread.Start();
      }
    }

    /// <summary>Answers one MBAP frame after the other until the client closes.</summary>
    private void Serve(TcpClient client)
    {
      try
      {
        NetworkStream stream = client.GetStream();
        byte[] header = new byte[7];
        while (ReadExactly(stream, header, 7))
        {
          int length = (header[4] << 8) | header[5];
          if (length < 2)
          {
            break;
          }
          byte[] pdu = new byte[length - 1];
          if (!ReadExactly(stream, pdu, pdu.Length))
          {
            break;
          }
          byte[] reply = Execute(pdu);
          byte[] frame = new byte[7 + reply.Length];
          frame[0] = header[0];
          frame[1] = header[1];
          frame[4] = (byte)((reply.Length + 1) >> 8);
          frame[5] = (byte)(reply.Length + 1);
          frame[6] = header[6];
          Array.Copy(reply, 0, frame, 7, reply.Length);
          stream.Write(frame, 0, frame.Length);
        }
      }
      catch (Exception)
      {
        // connection reset or device stopped
      }
      finally
      {
        client.Close();
        lock (_Clients)
        {
          _Clients.Remove(client);
        }
      }
    }

    private static bool ReadExactly(Stream stream, byte[] buffer, int count)
    {
      int done = 0;
      while (done < count)
      {
        int n = stream.Read(buffer, done, count - done);
        if (n <= 0)
        {
          return false;
        }
        done += n;
      }
      return true;
    }

    #endregion

    #region Function codes

    /// <summary>Executes one request PDU (function code first) and returns the reply PDU.</summary>
    internal byte[] Execute(byte[] pdu)
    {
      byte function = pdu[0];
      try
      {
        lock (_MemoryLock)
        {
          switch (function)
          {
            case 1:
              return ReadBits(pdu, Coils);
            case 2:
              return ReadBits(pdu, DiscreteInputs);
            case 3:
              return ReadRegisters(pdu, HoldingRegisters);
            case 4:
              return ReadRegisters(pdu, InputRegisters);
            case 5:
              return WriteSingleCoil(pdu);
            case 6:
              return WriteSingleRegister(pdu);
            case 15:
              return WriteMultipleCoils(pdu);
            case 16:
              return WriteMultipleRegisters(pdu);
            case 22:
              return MaskWriteRegister(pdu);
            default:
              return Exception(function, 1);
          }
        }
      }
      catch (IndexOutOfRangeException)
      {
        return Exception(function, 3); // PDU shorter than its function needs
      }
    }

    private static int Word(byte[] pdu, int offset)
    {
      return (pdu[offset] << 8) | pdu[offset + 1];
    }

    private static byte[] Exception(byte function, byte code)
    {
      return new byte[] { (byte)(function | 0x80), code };
    }

    private static bool InRange(int address, int quantity)
    {
      return address + quantity <= Size;
    }

    private static byte[] ReadBits(byte[] pdu, bool[] area)
    {
      int address = Word(pdu, 1);
      int quantity = Word(pdu, 3);
      if (quantity < 1 || quantity > 2000)
      {
        return Exception(pdu[0], 3);
      }
      if (!InRange(address, quantity))
      {
        return Exception(pdu[0], 2);
      }
      byte[] reply = new byte[2 + (quantity + 7) / 8];
      reply[0] = pdu[0];
      reply[1] = (byte)(reply.Length - 2);
      for (int i = 0; i < quantity; i++)
      {
        if (area[address + i])
        {
          reply[2 + i / 8] |= (byte)(1 << (i % 8));
        }
      }
      return reply;
    }

    private static byte[] ReadRegisters(byte[] pdu, ushort[] area)
    {
      int address = Word(pdu, 1);
      int quantity = Word(pdu, 3);
      if (quantity < 1 || quantity > 125)
      {
        return Exception(pdu[0], 3);
      }
      if (!InRange(address, quantity))
      {
        return Exception(pdu[0], 2);
      }
      byte[] reply = new byte[2 + 2 * quantity];
      reply[0] = pdu[0];
      reply[1] = (byte)(2 * quantity);
      for (int i = 0; i < quantity; i++)
      {
        reply[2 + 2 * i] = (byte)(area[address + i] >> 8);
        reply[3 + 2 * i] = (byte)area[address + i];
      }
      return reply;
    }

    private byte[] WriteSingleCoil(byte[] pdu)
    {
      int address = Word(pdu, 1);
      int value = Word(pdu, 3);
      if (value != 0xFF00 && value != 0x0000)
      {
        return Exception(pdu[0], 3);
      }
      if (!InRange(address, 1))
      {
        return Exception(pdu[0], 2);
      }
      Coils[address] = value == 0xFF00;
      return Echo(pdu, 5);
    }

    private byte[] WriteSingleRegister(byte[] pdu)
    {
      int address = Word(pdu, 1);
      if (!InRange(address, 1))
      {
        return Exception(pdu[0], 2);
      }
      HoldingRegisters[address] = (ushort)Word(pdu, 3);
      return Echo(pdu, 5);
    }

    private byte[] WriteMultipleCoils(byte[] pdu)
    {
      int address = Word(pdu, 1);
      int quantity = Word(pdu, 3);
      if (quantity < 1 || quantity > 1968 || pdu[5] != (quantity + 7) / 8)
      {
        return Exception(pdu[0], 3);
      }
      if (!InRange(address, quantity))
      {
        return Exception(pdu[0], 2);
      }
      for (int i = 0; i < quantity; i++)
      {
        Coils[address + i] = (pdu[6 + i / 8] & (1 << (i % 8))) != 0;
      }
      return Echo(pdu, 5);
    }

    private byte[] WriteMultipleRegisters(byte[] pdu)
    {
      int address = Word(pdu, 1);
      int quantity = Word(pdu, 3);
      if (quantity < 1 || quantity > 123 || pdu[5] != 2 * quantity)
      {
        return Exception(pdu[0], 3);
      }
      if (!InRange(address, quantity))
      {
        return Exception(pdu[0], 2);
      }
      for (int i = 0; i < quantity; i++)
      {
        HoldingRegisters[address + i] = (ushort)Word(pdu, 6 + 2 * i);
      }
      return Echo(pdu, 5);
    }

    /// <summary>F22: register = (register AND andMask) OR (orMask AND NOT andMask).</summary>
    private byte[] MaskWriteRegister(byte[] pdu)
    {
      int address = Word(pdu, 1);
      int andMask = Word(pdu, 3);
      int orMask = Word(pdu, 5);
      if (!InRange(address, 1))
      {
        return Exception(pdu[0], 2);
      }
      HoldingRegisters[address] = (ushort)((HoldingRegisters[address] & andMask) | (orMask & ~andMask));
      return Echo(pdu, 7);
    }

    private static byte[] Echo(byte[] pdu, int count)
    {
      byte[] reply = new byte[count];
      Array.Copy(pdu, reply, count);
      return reply;
    }

    #endregion

    #region Console start

    /// <summary>`ModbusDevice.exe &lt;port&gt; [address]`: serves until the process is stopped (Ctrl+C).</summary>
    public static int Main(string[] args)
    {
      int port;
      if (args.Length < 1 || !int.TryParse(args[0], out port))
      {
        Console.Error.WriteLine("usage: ModbusDevice.exe <port> [address]");
        return 2;
      }
      ModbusTcpDevice device = new ModbusTcpDevice(port, args.Length > 1 ? IPAddress.Parse(args[1]) : null);
      device.Start();
      Console.WriteLine("Modbus TCP device listening on " + (args.Length > 1 ? args[1] : "127.0.0.1") + ":" + device.Port + " (" + Size +
        " coils, discrete inputs, input and holding registers). Ctrl+C stops it.");
      Thread.Sleep(Timeout.Infinite);
      return 0;
    }

    #endregion
  }
}
