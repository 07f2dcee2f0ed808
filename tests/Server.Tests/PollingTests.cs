using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Stubs.ModbusDevice;
using VALTABEX.Project.Extensions.Connectivity.B2Valtabex;
using VALTABEX.Project.Extensions.Connectivity.Enums;
using VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier;
using VALTABEX.Project.Extensions.ModbusConnect;
using VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine;
using Xunit;

namespace Server.Tests
{
  /// <summary>
  /// Polling, distribution and writing of one device (the stand-in on a free loopback port) through
  /// the server's ModbusConnector. The library refuses every connect without a licence, so each test
  /// that talks to the device first opens the device master's connector, behind that check.
  /// </summary>
  public sealed class PollingTests : IDisposable
  {
    private const string Level = "127.0.0.1#1|AnalogOutputHoldingRegister10|Value";
    private const string Unread = "127.0.0.1#1|AnalogInputRegister20|Value";
    private const string Pump = "127.0.0.1#1|DigitalOutputCoil3.0|Value";
    private const string Flag = "127.0.0.1#1|AnalogOutputHoldingRegister30.4|Value";
    private const string Setpoint = "127.0.0.1#1|AnalogOutputHoldingRegister40|Value";

    private readonly ModbusTcpDevice _Device = new ModbusTcpDevice(0);
    private readonly ModbusConnector _Connector;
    private readonly string _File = Path.GetTempFileName();

    public PollingTests()
    {
      _Device.Start();
      // Objects: type, data type, address, byte order (99 = the device's), formula use, factor,
      // offset, COV increment, name, active, bit, read optimized.
      File.WriteAllText(_File,
        "[Devices]\nDeviceCount=1\nDevice1=0\t127.0.0.1\t" + _Device.Port + "\t1\t0\t100\tPlant\t1\n" +
        "[DeviceObjects1]\nObjectCount=9\n" +
        "Object1=3\t2\t10\t99\t1\t0.5\t1\t5\tLevel\t1\t0\t1\n" +
        "Object2=2\t3\t20\t99\t0\t1\t0\t0\tUnread\t1\t0\t1\n" +
        "Object3=1\t0\t3\t99\t0\t1\t0\t0\tPump\t1\t0\t1\n" +
        "Object4=3\t0\t30\t99\t0\t1\t0\t0\tFlag\t1\t4\t1\n" +
        "Object5=3\t2\t40\t99\t3\t0.5\t1\t0\tSetpoint\t1\t0\t1\n" +
        "Object6=3\t4\t60\t0\t0\t1\t0\t0\tAB_CD\t1\t0\t1\n" +
        "Object7=3\t4\t62\t1\t0\t1\t0\t0\tCD_AB\t1\t0\t1\n" +
        "Object8=3\t4\t64\t2\t0\t1\t0\t0\tBA_DC\t1\t0\t1\n" +
        "Object9=3\t4\t66\t3\t0\t1\t0\t0\tDC_BA\t1\t0\t1\n");
      var settings = ExtensionSettings.BuildFromConfig();
      settings.ModbusTagAddressingScheme = ModbusTagAddressingSchemes.Default;
      settings.NumberDecimalSeparator = ".";
      _Connector = new ModbusConnector(settings) { DefaultValueDistributor = new B2ValtabexAdapter(null, 0, 500, false) };
      _Connector.loadConfiguration("t", "", _File);
    }

    public void Dispose()
    {
      _Connector.CleanUp();
      _Device.Dispose();
      File.Delete(_File);
    }

    private SimpleModbusDevice Plant
    {
      get { return _Connector.TagMappedDevices["127.0.0.1#1"]; }
    }

    /// <summary>
    /// Behind the licence check: the connector is opened here, so the master's connects find it open.
    /// </summary>
    private void OpenConnection()
    {
      var connector = (BrideNex.DataAdapter.ModbusConnector)Plant.Master.GetType()
        .GetField("_Connector", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Plant.Master);
      Assert.Equal(BrideNex.Core.OperationResult.eQuality.GOOD, connector.OpenModbusConnection().Quality);
    }

    /// <summary>
    /// The caller id of the server's own restore, so these subscriptions are not stored in the settings.
    /// </summary>
    private ValueWrapper Subscribe(params string[] tags)
    {
      return _Connector.updateSubscription("PollingTests", typeof(ModbusConnector).FullName, tags, true);
    }

    private bool Write(string tag, string value)
    {
      return _Connector.writeValue("PollingTests", "", tag, value).BoolValues[0][0];
    }

    private static void WaitFor(Func<bool> condition)
    {
      for (int i = 0; i < 100 && !condition(); i++) Thread.Sleep(50);
      Assert.True(condition());
    }

    [Fact]
    public void SubscribedObjects_ArePolledScaledFilteredByCovAndDistributed()
    {
      _Device.HoldingRegisters[10] = 100;
      _Device.InputRegisters[20] = 7;
      var level = _Connector.TagMappedProperties[Level];
      var distributed = new List<double>();
      level.OnValueDistribution += (sender, e) => { lock (distributed) distributed.Add(Convert.ToDouble(e.Value)); };
      OpenConnection();
      Subscribe(Level);

      // 0.5 * 100 + 1; a raw change of 2 stays below the COV increment 5, a change of 10 passes it.
      WaitFor(() => { lock (distributed) return distributed.Contains(51.0); });
      _Device.HoldingRegisters[10] = 102;
      WaitFor(() => Equals(level.Value, 52.0));
      lock (distributed) Assert.DoesNotContain(52.0, distributed);
      _Device.HoldingRegisters[10] = 110;
      WaitFor(() => { lock (distributed) return distributed.Contains(56.0); });
      lock (distributed) Assert.Equal(new[] { 51.0, 56.0 }, distributed.Distinct());
      Assert.Equal(ModbusDeviceState.Online, Plant.State);
      Assert.Equal(ValueQuality.Good, level.Quality);
      Assert.Null(_Connector.TagMappedProperties[Unread].Value);
    }

    [Fact]
    public void Subscribing_WithoutTheB2Adapter_ReturnsTheCurrentValues()
    {
      _Device.HoldingRegisters[10] = 100;
      _Connector.DefaultValueDistributor = null;
      var level = _Connector.TagMappedProperties[Level];
      OpenConnection();
      Subscribe(Level);
      WaitFor(() => level.Value != null);

      var result = Subscribe(Level);
      Assert.Equal(new[] { Level }, result.StringValues[0]);
      Assert.Contains("|~°" + Level + "|#°51|", Assert.Single(result.StringValues[1]));
    }

    [Fact]
    public void WriteValue_ReachesTheDeviceForCoilsRegistersAndBitsAndNotForInputs()
    {
      _Device.HoldingRegisters[30] = 0x0101;
      OpenConnection();
      Thread.Sleep(300); // a value property refuses writes in the first 250 ms

      Assert.True(Write(Pump, "1"));
      Assert.True(Write(Flag, "1"));
      Assert.True(Write(Setpoint, "51"));
      Assert.False(Write(Unread, "5"));
      Assert.True(_Device.Coils[3]);
      Assert.Equal(0x0111, _Device.HoldingRegisters[30]);
      Assert.Equal(100, _Device.HoldingRegisters[40]); // (51 - 1) / 0.5
      Assert.Equal(0, _Device.InputRegisters[20]);
    }

    [Theory]
    [InlineData("AnalogOutputHoldingRegister60", 0x0102, 0x0304)]
    [InlineData("AnalogOutputHoldingRegister62", 0x0304, 0x0102)]
    [InlineData("AnalogOutputHoldingRegister64", 0x0201, 0x0403)]
    [InlineData("AnalogOutputHoldingRegister66", 0x0403, 0x0201)]
    public void Integers_AreWrittenAndReadBackInTheObjectsByteOrder(string identifier, int first, int second)
    {
      string tag = "127.0.0.1#1|" + identifier + "|Value";
      int address = int.Parse(identifier.Substring(identifier.Length - 2));
      OpenConnection();
      Thread.Sleep(300);

      Assert.True(Write(tag, "16909060")); // 0x01020304
      Assert.Equal(first, _Device.HoldingRegisters[address]);
      Assert.Equal(second, _Device.HoldingRegisters[address + 1]);
      Subscribe(tag);
      WaitFor(() => Equals(_Connector.TagMappedProperties[tag].Value, 16909060));
    }

    [Fact]
    public void DeviceThatIsGone_GoesOfflineWithBadQuality()
    {
      var level = _Connector.TagMappedProperties[Level];
      OpenConnection();
      Subscribe(Level);
      WaitFor(() => Plant.State == ModbusDeviceState.Online && level.Value != null);

      _Device.Dispose();
      WaitFor(() => Plant.State == ModbusDeviceState.Offline);
      Assert.Equal(ValueQuality.Bad, level.Quality);
    }

    [Fact]
    public void WithoutLicence_TheDeviceIsNotReachedAndTheServerReportsEvaluation()
    {
      var level = _Connector.TagMappedProperties[Level];
      Subscribe(Level);

      WaitFor(() => Plant.State == ModbusDeviceState.Offline);
      Assert.Equal(ValueQuality.Bad, level.Quality);
      Assert.Null(level.Value);
      Assert.Equal(0, _Device.Connections);
      Assert.True(SimpleModbusDevice.IsEval);
      Assert.InRange(SimpleModbusDevice.Limit - DateTime.Now, TimeSpan.FromHours(71), TimeSpan.FromHours(72));
    }
  }
}
