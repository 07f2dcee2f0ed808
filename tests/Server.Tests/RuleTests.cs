using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine;
using VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine.CustomProperties;
using VALTABEX.Project.Extensions.ModbusConnect.Storage;
using Xunit;

namespace Server.Tests
{
  /// <summary>
  /// The rules the jobs rest on: configuration strings, storage, objects of devices, tags.
  /// </summary>
  public class RuleTests
  {
    private const string Boiler = "0\t127.0.0.1\t502\t1\t0\t1000\tBoiler\t1";
    private const string Temperature = "3\t8\t100\t99\t1\t0.5\t-2\t0.1\tTemperature\t1\t0\t1";

    [Theory]
    [InlineData("0\t127.0.0.1\t502\t3\t2\t1500\tBoiler\t0", "0\t127.0.0.1\t502\t3\t2\t1500\tBoiler\t0")]
    [InlineData("Tcp\t127.0.0.1\t502\t1\tDC_BA\t1000\tMeter", "0\t127.0.0.1\t502\t1\t3\t1000\tMeter\t1")]
    [InlineData("0\t127.0.0.1\tport\t1\t0\t1000\tBoiler\t1", null)]
    public void DeviceConfigurationString_ReadsNumbersOrNamesAndRejectsBadLines(string line, string expected)
    {
      var device = SimpleModbusDevice.FromConfigurationString(null, line);
      Assert.Equal(expected, device == null ? null : device.ToConfigurationString());
    }

    [Theory]
    [InlineData("ini")]
    [InlineData("bin")]
    [InlineData("csv")]
    public void Storage_SavesAndLoadsDevicesWithTheirObjects(string format)
    {
      var devices = new ConcurrentDictionary<string, SimpleModbusDevice>();
      foreach (string line in new[] { Boiler, "0\t127.0.0.1\t503\t2\t3\t2000\tMeter\t0" })
      {
        var device = SimpleModbusDevice.FromConfigurationString(null, line);
        device.SortIndex = devices.Count;
        device.AddObject(SimpleModbusObject.FromConfigurationString(null, Temperature));
        device.AddObject(SimpleModbusObject.FromConfigurationString(null, "1\t0\t5\t2\t0\t1\t0\t0\tPump\t0\t3\t0")).SortIndex = 1;
        devices[device.Tag] = device;
      }
      string file = Path.Combine(Path.GetTempPath(), "Server.Tests." + Guid.NewGuid() + "." + format);
      ModbusConfigurationBase store = format == "ini" ? new ModbusConfigurationIni() : format == "bin" ? (ModbusConfigurationBase)new ModbusConfigurationBin() : new ModbusConfigurationCsv();
      try
      {
        Assert.True(store.Initialize(file));
        Assert.True(store.Save(devices));
        Assert.Equal(Describe(devices), Describe(store.Load()));
      }
      finally
      {
        File.Delete(file);
      }
    }

    private static string[] Describe(IDictionary<string, SimpleModbusDevice> devices)
    {
      return devices.Values.SelectMany(d => d.Objects.Values.Select(o => d.ToConfigurationString() + " / " + o.ToConfigurationString())).OrderBy(s => s).ToArray();
    }

    [Fact]
    public void AddObject_CopiesAnObjectOfAnotherDeviceAndRefusesTakenIdentifiers()
    {
      SimpleModbusBase.TagAddressingScheme = ModbusTagAddressingSchemes.Default;
      var first = SimpleModbusDevice.FromConfigurationString(null, Boiler);
      var second = SimpleModbusDevice.FromConfigurationString(null, "0\t127.0.0.1\t502\t2\t0\t1000\tMeter\t1");
      var obj = SimpleModbusObject.FromConfigurationString(null, Temperature);

      Assert.Same(obj, first.AddObject(obj));
      var copy = second.AddObject(obj);

      Assert.Same(first, obj.HostingDevice);
      Assert.Same(second, copy.HostingDevice);
      Assert.Equal("127.0.0.1#2|AnalogOutputHoldingRegister100", copy.Tag);
      Assert.Equal(obj.ToConfigurationString(), copy.ToConfigurationString());
      Assert.False(second.IsObjectIdentifierAvailable(obj));
      Assert.False(second.IsObjectIdentifierAvailable(null));
    }

    [Theory]
    [InlineData(ModbusTagAddressingSchemes.Default, "127.0.0.1#1|AnalogOutputHoldingRegister100|Value", "127.0.0.1#1|DigitalInput7.0|Value")]
    [InlineData(ModbusTagAddressingSchemes.UseDeviceName, "Boiler|AnalogOutputHoldingRegister100|Value", "Boiler|DigitalInput7.0|Value")]
    [InlineData(ModbusTagAddressingSchemes.UseObjectName, "127.0.0.1#1|Temperature|Value", "127.0.0.1#1|Alarm|Value")]
    [InlineData((ModbusTagAddressingSchemes)7, "Boiler|Temperature|value", "Boiler|Alarm|value")]
    public void Tags_FollowTheAddressingScheme(ModbusTagAddressingSchemes scheme, string registerTag, string inputTag)
    {
      SimpleModbusBase.TagAddressingScheme = scheme;
      try
      {
        var device = SimpleModbusDevice.FromConfigurationString(null, Boiler);
        var register = device.AddObject(SimpleModbusObject.FromConfigurationString(null, Temperature));
        // A discrete input is a bit whatever data type it was given.
        var input = device.AddObject(SimpleModbusObject.FromConfigurationString(null, "0\t5\t7\t99\t0\t1\t0\t0\tAlarm\t1\t0\t1"));

        Assert.Equal(registerTag, new ObjectValueProperty(register).Tag);
        Assert.Equal(inputTag, new ObjectValueProperty(input).Tag);
      }
      finally
      {
        SimpleModbusBase.TagAddressingScheme = ModbusTagAddressingSchemes.Default;
      }
    }
  }
}
