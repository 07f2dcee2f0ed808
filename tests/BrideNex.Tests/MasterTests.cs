namespace BrideNex.Tests
{
  using System;
  using System.Globalization;
  using System.IO.Ports;
  using System.Net;
  using System.Net.Sockets;
  using System.Reflection;
  using BrideNex.Core;
  using BrideNex.DataAdapter;
  using BrideNex.Master;
  using Stubs.ModbusDevice;
  using Xunit;
  using static BrideNex.Core.OperationResult;
  using static BrideNex.Core.RequestBuilder;

  /// <summary>
  /// ModbusMaster against the in-memory device stand-in. Traffic starts behind the licence check:
  /// the connector is opened through its internal OpenModbusConnection, so Connect finds it open.
  /// The serial connectors are driven the same way over a pty pair, the test playing the device.
  /// </summary>
  public class MasterTests : IDisposable
  {
    private const eReadFunction HR = eReadFunction.F03_Read_Holding_Registers;
    private const eReadFunction IR = eReadFunction.F04_Read_Input_Register;

    private readonly ModbusTcpDevice _Device = new ModbusTcpDevice(0);
    private readonly ModbusMaster _Master = new ModbusMaster();

    public MasterTests()
    {
      _Device.Start();
      _Master.SetConnector_TCP("127.0.0.1", _Device.Port);
    }

    public void Dispose()
    {
      _Master.Dispose();
      _Device.Dispose();
    }

    /// <summary>The master's connector, which the product does not hand out.</summary>
    private static ModbusConnector ConnectorOf(ModbusMaster master)
    {
      return (ModbusConnector)typeof(ModbusMaster).GetField("_Connector", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(master);
    }

    private void Open(ModbusMaster master)
    {
      Assert.Equal(eQuality.GOOD, ConnectorOf(master).OpenModbusConnection().Quality);
    }

    /// <summary>Puts hex wire bytes ("3FC00000") into consecutive registers.</summary>
    private static void Put(ushort[] registers, int address, string hex)
    {
      for (int i = 0; i < hex.Length; i += 4)
      {
        registers[address + i / 4] = ushort.Parse(hex.Substring(i, 4), NumberStyles.HexNumber);
      }
    }

    /// <summary>Hex ("01A0") to bytes.</summary>
    private static byte[] Bytes(string hex)
    {
      byte[] bytes = new byte[hex.Length / 2];
      for (int i = 0; i < bytes.Length; i++)
      {
        bytes[i] = byte.Parse(hex.Substring(2 * i, 2), NumberStyles.HexNumber);
      }
      return bytes;
    }

    private static string Text(object value)
    {
      return Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    [Theory]
    [InlineData(HR, eDataType.SHORT, eByteOrder.AB_CD, "FF38", "-200")]
    [InlineData(IR, eDataType.USHORT, eByteOrder.BA_DC, "3930", "12345")]
    [InlineData(HR, eDataType.INTEGER, eByteOrder.CD_AB, "56781234", "305419896")]
    [InlineData(IR, eDataType.UINTEGER, eByteOrder.DC_BA, "78563412", "305419896")]
    [InlineData(HR, eDataType.FLOAT, eByteOrder.AB_CD, "3FC00000", "1.5")]
    [InlineData(IR, eDataType.FLOAT, eByteOrder.BA_DC, "C03F0000", "1.5")]
    [InlineData(HR, eDataType.DOUBLE, eByteOrder.AB_CD, "3FF8000000000000", "1.5")]
    [InlineData(IR, eDataType.LONG, eByteOrder.CD_AB, "0004000300020001", "281483566841860")]
    [InlineData(HR, eDataType.ULONG, eByteOrder.DC_BA, "0100000000000000", "1")]
    [InlineData(HR, eDataType.PLC_BCD16, eByteOrder.AB_CD, "1234", "1234")]
    [InlineData(HR, eDataType.PLC_BCD32, eByteOrder.CD_AB, "56781234", "12345678")]
    public void ReadsRegistersAsTheRequestedTypeAndByteOrder(eReadFunction function, eDataType type, eByteOrder order, string wire, string expected)
    {
      // An odd start address: the value's position inside its address is still 0.
      Put(function == HR ? _Device.HoldingRegisters : _Device.InputRegisters, 7, wire);
      ReadRequest request = ReadRequestBuilder.Create(3, function, 7, type, 1);
      request.ByteOrder = order;
      Open(_Master);

      ReadResult result = _Master.Read(request);

      Assert.Equal(eQuality.GOOD, result.Quality);
      ReadValue value = Assert.Single(result.FetchValues());
      Assert.Equal(expected, Text(value.Value));
      Assert.Equal(7u, value.Address);
      Assert.Equal(0u, value.AddressPosition);
    }

    [Theory]
    [InlineData(eReadFunction.F01_Read_Coils)]
    [InlineData(eReadFunction.F02_Read_Discrete_Inputs)]
    public void ReadsCoilsAndDiscreteInputs(eReadFunction function)
    {
      bool[] area = function == eReadFunction.F01_Read_Coils ? _Device.Coils : _Device.DiscreteInputs;
      bool[] expected = { true, false, false, true, true, false, true, false, false, true };
      Array.Copy(expected, 0, area, 21, expected.Length);
      area[31] = true;
      Open(_Master);

      ReadResult result = _Master.Read(ReadRequestBuilder.Create(1, function, 21, eDataType.BOOLEAN, 10));

      Assert.Equal(eQuality.GOOD, result.Quality);
      Assert.Equal(expected, (bool[])result.GetValue());
    }

    [Theory]
    [InlineData(HR, 1, eByteOrder.AB_CD, false)]
    [InlineData(HR, 18, eByteOrder.AB_CD, true)]
    [InlineData(HR, 13, eByteOrder.BA_DC, false)]
    [InlineData(IR, 5, eByteOrder.BA_DC, true)]
    public void ReadsABitInsideARegister(eReadFunction function, byte bit, eByteOrder order, bool expected)
    {
      // Register 40 = 0x2001 (bits 0 and 13), register 41 = 0x0004 (bit 2, i.e. bit 18 from 40).
      Put(function == HR ? _Device.HoldingRegisters : _Device.InputRegisters, 40, "20010004");
      ReadRequest request = ReadRequestBuilder.Create(1, function, 40, eDataType.BOOLEAN, 1, bit);
      request.ByteOrder = order;
      Open(_Master);

      ReadResult result = _Master.Read(request);

      Assert.Equal(eQuality.GOOD, result.Quality);
      Assert.Equal(expected, (bool)Assert.Single(result.FetchValues()).Value);
    }

    [Theory]
    [InlineData(eWriteFunction.F05_Write_Single_Coil, 1)]
    [InlineData(eWriteFunction.F15_Write_Multiple_Coils, 11)]
    [InlineData(eWriteFunction.Auto_Write_Coils, 1)]
    [InlineData(eWriteFunction.Auto_Write_Coils, 9)]
    public void WritesCoilsAndReadsThemBack(eWriteFunction function, int count)
    {
      bool[] values = new bool[count];
      for (int i = 0; i < count; i++)
      {
        values[i] = i % 3 != 1;
      }
      WriteRequest write = WriteRequestBuilder.Create(1, function, 50);
      write.SetValues(values);
      Open(_Master);

      Assert.Equal(eQuality.GOOD, _Master.Write(write).Quality);

      ReadResult read = _Master.Read(ReadRequestBuilder.Create(1, eReadFunction.F01_Read_Coils, 50, eDataType.BOOLEAN, count));
      Assert.Equal(values, (bool[])read.GetValue());
    }

    [Theory]
    [InlineData(eWriteFunction.F06_Write_Single_Register, "FF38", eDataType.SHORT, eByteOrder.AB_CD, "-200")]
    [InlineData(eWriteFunction.F16_Write_Multiple_Registers, "00003FC0", eDataType.FLOAT, eByteOrder.CD_AB, "1.5")]
    [InlineData(eWriteFunction.Auto_Write_Register, "1234", eDataType.USHORT, eByteOrder.AB_CD, "4660")]
    [InlineData(eWriteFunction.Auto_Write_Register, "3FF8000000000000", eDataType.DOUBLE, eByteOrder.AB_CD, "1.5")]
    public void WritesRegistersAndReadsThemBack(eWriteFunction function, string wire, eDataType type, eByteOrder order, string expected)
    {
      byte[] bytes = Bytes(wire);
      WriteRequest write = WriteRequestBuilder.Create(1, function, 70);
      write.SetValues(bytes);
      Open(_Master);

      Assert.Equal(eQuality.GOOD, _Master.Write(write).Quality);

      ReadRequest read = ReadRequestBuilder.Create(1, HR, 70, type, 1);
      read.ByteOrder = order;
      Assert.Equal(expected, Text(_Master.Read(read).FetchValues()[0].Value));
      Assert.Equal(0, _Device.HoldingRegisters[70 + bytes.Length / 2]);
    }

    [Fact]
    public void MaskWriteSetsAndClearsSingleBitsOfARegister()
    {
      _Device.HoldingRegisters[60] = 0x8001;
      Open(_Master);

      Assert.Equal(eQuality.GOOD, _Master.Write(MaskWriteRequestBuilder.Create(1, 60, 0xFFF7, 0x0008)).Quality);
      Assert.Equal(eQuality.GOOD, _Master.Write(MaskWriteRequestBuilder.Create(1, 60, 0xFFFE, 0x0000)).Quality);

      Assert.Equal(0x8008, _Device.HoldingRegisters[60]);
      Assert.True((bool)_Master.Read(ReadRequestBuilder.Create(1, HR, 60, eDataType.BOOLEAN, 1, 3)).FetchValues()[0].Value);
    }

    [Fact]
    public void ExceptionReplyBecomesTheQualityAndTheConnectionStaysUsable()
    {
      Open(_Master);

      // A FLOAT at the last register runs past the device's memory.
      ReadResult read = _Master.Read(ReadRequestBuilder.Create(1, HR, ModbusTcpDevice.Size - 1, eDataType.FLOAT, 1));
      WriteRequest write = WriteRequestBuilder.Create(1, eWriteFunction.F06_Write_Single_Register, ModbusTcpDevice.Size);
      write.SetValues(new byte[] { 0, 1 });

      Assert.Equal(eQuality.BAD_MB_ERROR_02_ILLEGAL_DATA_ADDRESS, read.Quality);
      Assert.Null(read.GetValue());
      Assert.Equal(eQuality.BAD_MB_ERROR_02_ILLEGAL_DATA_ADDRESS, _Master.Write(write).Quality);
      Assert.Equal(eQuality.GOOD, _Master.Read(ReadRequestBuilder.Create(1, HR, 0, eDataType.USHORT, 1)).Quality);
      Assert.Equal(1, _Device.Connections);
    }

    [Fact]
    public void MissingDeviceCannotBeConnected()
    {
      // A bound socket that does not listen refuses the connect and keeps the port from other tests.
      using (Socket bound = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
      {
        bound.Bind(new IPEndPoint(IPAddress.Loopback, 0));
        _Master.SetConnector_TCP("127.0.0.1", ((IPEndPoint)bound.LocalEndPoint).Port);

        ConnectResult result = ConnectorOf(_Master).OpenModbusConnection();

        Assert.Equal(eQuality.BAD_CANNOT_CONNECT_TO_DEVICE, result.Quality);
        Assert.NotNull(result.InnerException);
      }
    }

    [Fact]
    public void SilentDeviceTimesOutAndClosesTheConnection()
    {
      TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
      silent.Start();
      try
      {
        _Master.SetConnector_TCP("127.0.0.1", ((IPEndPoint)silent.LocalEndpoint).Port);
        ConnectorOf(_Master).Readtimeout = 300;
        Open(_Master);

        ReadResult result = _Master.Read(ReadRequestBuilder.Create(1, HR, 0, eDataType.USHORT, 1));

        Assert.Equal(eQuality.BAD_TIMEOUT, result.Quality);
        Assert.False(ConnectorOf(_Master).IsOpened());
      }
      finally
      {
        silent.Stop();
      }
    }

    [Fact]
    public void UnlicensedReadIsRefusedWithoutOpeningASocket()
    {
      ReadResult result = _Master.Read(ReadRequestBuilder.Create(1, HR, 0, eDataType.USHORT, 1));

      Assert.Equal(eQuality.BAD_LICENSE_ERROR, result.Quality);
      Assert.False(string.IsNullOrEmpty(result.InnerException.Message));
      Assert.False(ConnectorOf(_Master).IsOpened());
      Assert.Equal(0, _Device.Connections);
    }

    [Fact]
    public void DescriptionsTakeBracesOfFreeTextAsText()
    {
      ReadRequest read = ReadRequestBuilder.Create(1, HR, 7, eDataType.USHORT, 1);
      read.RequestKey = "pump {1}";
      CANopenTransportRequest sdo = CANopenTransportRequestBuilder.Create(1, new byte[] { 0, 0, 5, 0x10, 0x18, 1, 0, 0, 0, 1 });
      sdo.RequestKey = "node {5}";
      OperationResult result = new OperationResult();
      result.SetErrorDetail("pump {1}");

      Assert.StartsWith("pump {1}; Read", read.ToString());
      Assert.StartsWith("node {5};CANopen SDO", sdo.ToString());
      Assert.EndsWith("using pump {1}", result.ToString());
    }

    [Fact]
    public void CANopenReplyEndingAfterItsIndexClearsTheLaterFields()
    {
      CANopenTransportResult result = new CANopenTransportResult(CANopenTransportRequestBuilder.Create(1, new byte[] { 0, 0, 5, 0x10, 0x18, 1, 0, 0x64, 0, 1 }));

      result.SetResultData(new byte[] { 0, 0, 5, 0x10, 0x18 });

      Assert.Equal(0x1018, result.Index);
      Assert.Equal(0, result.Subindex);
      Assert.Equal(0, result.StartingAddress);
      Assert.Empty(result.ReadingData);
    }

    [Fact]
    public void OptimizedBuildKeepsEachReadWithin125Registers()
    {
      ReadRequestCollection requests = new ReadRequestCollection();
      requests.Optimize = true;
      requests.AddReadRequest("a", ReadRequestBuilder.Create(1, HR, 0, eDataType.USHORT, 100));
      requests.AddReadRequest("b", ReadRequestBuilder.Create(1, HR, 100, eDataType.FLOAT, 20));

      requests.BuildRequests(eRegisterMode._16Bit);

      Assert.Equal(new[] { 100, 40 }, Array.ConvertAll(requests.GetBuiltRequests(), r => r.Quantity));
    }

    [Theory]
    [InlineData("0116000400F2002567EE")]
    [InlineData("010B00000008A5CD")]
    public void RtuConnectorTakesInFixedLengthReplies(string reply)
    {
      byte[] bytes = Bytes(reply);
      using (PtyPair pty = new PtyPair())
      using (SerialPort device = pty.OpenMaster())
      {
        ModbusConnectorRTU connector = new ModbusConnectorRTU(pty.SlavePath, eBaudrate.b9600, eDataBits.DataBits8, Parity.None, StopBits.One, Handshake.None);
        connector.Readtimeout = 1000;
        Assert.Equal(eQuality.GOOD, connector.OpenModbusConnection().Quality);
        device.Write(bytes, 0, bytes.Length);

        TransactionResult received = connector.ReceiveResponse(null);
        connector.Dispose();

        Assert.Equal(0, received.GetQualityCode());
        Assert.Equal(bytes, received.receivedFrame);
      }
    }

    [Fact]
    public void DisposedSerialConnectorsLeaveTheirPortClosed()
    {
      using (PtyPair pty = new PtyPair())
      {
        ModbusConnector[] connectors = {
          new ModbusConnectorRTU(pty.SlavePath, eBaudrate.b9600, eDataBits.DataBits8, Parity.None, StopBits.One, Handshake.None),
          new ModbusConnectorASCII(pty.SlavePath, eBaudrate.b9600, eDataBits.DataBits8, Parity.None, StopBits.One, Handshake.None) };
        foreach (ModbusConnector connector in connectors)
        {
          Assert.Equal(eQuality.GOOD, connector.OpenModbusConnection().Quality);
          connector.Dispose();
          Assert.False(connector.IsOpened());
        }
      }
    }
  }
}
