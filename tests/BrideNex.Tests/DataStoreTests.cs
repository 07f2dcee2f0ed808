using System;
using System.Collections.Generic;
using System.Threading;
using BrideNex.Core;
using BrideNex.Slave;
using Xunit;

namespace BrideNex.Tests
{
  /// <summary>
  /// The slave's data store: reads and their events through ModbusSlave, writes refused without
  /// a licence, and behind that gate the items that hold the values.
  /// </summary>
  public class DataStoreTests
  {
    [Fact]
    public void UnlicensedSlaveRefusesWritesWithTheLicenceMessage()
    {
      // This slave has no licence: every SetValue is refused, while GetValue still answers.
      using (ModbusSlave slave = new ModbusSlave("", "", 1))
      {
        ArgumentException refused = Assert.Throws<ArgumentException>(() => slave.SetValue(5, eModbusRegion.HoldingRegister, (ushort)7));
        // Only the end of the message is fixed, so other text may come before the licence message.
        Assert.EndsWith(slave.GetLicenceMessage(), refused.Message);
        Assert.Throws<ArgumentException>(() => slave.SetValue(5, eModbusRegion.Coil, true));
        // The refused write never reached the store, so the register still reads its initial 0.
        Assert.Equal(0u, slave.GetValue(5, eModbusRegion.HoldingRegister));
      }
    }

    [Fact]
    public void GetValueReadsTheStoreAndReportsEachRead()
    {
      List<DataStoreItemReadEventArgs> reads = new List<DataStoreItemReadEventArgs>();
      using (ManualResetEventSlim done = new ManualResetEventSlim())
      using (ModbusSlave slave = new ModbusSlave("", "", 1))
      {
        // Reads arrive in batches and may be reported after GetValue returns. That is why the list
        // is locked and the test waits until all three have come.
        slave.OnDataStoreItemRead += batch =>
        {
          lock (reads)
          {
            reads.AddRange(batch);
            if (reads.Count >= 3)
              done.Set();
          }
        };
        Assert.Equal(false, slave.GetValue(3, eModbusRegion.Coil));
        Assert.Equal(false, slave.GetValue(4, eModbusRegion.Input));
        // 65535, the highest ushort address, is accepted for a read.
        Assert.Equal(0u, slave.GetValue(65535, eModbusRegion.InputRegister));

        // The wait is bounded: a read that is never reported fails the test after 5 s instead of
        // hanging it.
        Assert.True(done.Wait(5000));
        // Reports keep the order of the reads, even across batches.
        Assert.Equal(new ushort[] { 3, 4, 65535 }, reads.ConvertAll(r => r.Address).ToArray());
        Assert.Equal(new[] { eModbusRegion.Coil, eModbusRegion.Input, eModbusRegion.InputRegister }, reads.ConvertAll(r => r.ModbusDataType).ToArray());
        Assert.All(reads, r => Assert.Equal(eDataStoreEventActivator.Directly, r.DataStoreEventActivator));
      }
    }

    [Fact]
    public void SixteenBitSlaveRejectsValuesAbove65535BeforeTheLicence()
    {
      using (ModbusSlave slave = new ModbusSlave("", "", 1))
      {
        // 70000 does not fit a 16-bit register (at most 65535). The message lacks the licence
        // text, which shows the range check runs before the licence check.
        ArgumentException tooHigh = Assert.Throws<ArgumentException>(() => slave.SetValue(1, eModbusRegion.HoldingRegister, 70000u));
        Assert.DoesNotContain(slave.GetLicenceMessage(), tooHigh.Message);
      }
    }

    /// <summary>
    /// Take bytes A B C D = 01 02 03 04. CD_AB swaps the words (0x03040102), BA_DC swaps the bytes
    /// within each word (0x02010403), and DC_BA reverses all four (0x04030201). In 16 bit mode only
    /// the byte swap applies: 12 34 with BA_DC reads 0x3412.
    /// </summary>
    [Theory]
    [InlineData(eRegisterMode._16Bit, eByteOrder.AB_CD, "12 34", 0x1234u)]
    [InlineData(eRegisterMode._16Bit, eByteOrder.BA_DC, "12 34", 0x3412u)]
    [InlineData(eRegisterMode._32Bit, eByteOrder.AB_CD, "01 02 03 04", 0x01020304u)]
    [InlineData(eRegisterMode._32Bit, eByteOrder.CD_AB, "01 02 03 04", 0x03040102u)]
    [InlineData(eRegisterMode._32Bit, eByteOrder.BA_DC, "01 02 03 04", 0x02010403u)]
    [InlineData(eRegisterMode._32Bit, eByteOrder.DC_BA, "01 02 03 04", 0x04030201u)]
    public void RegistersDecodeTheirBytesInByteOrder(eRegisterMode mode, eByteOrder order, string bytes, uint expected)
    {
      List<DataStoreItemChangeEventArgs> changes = new List<DataStoreItemChangeEventArgs>();

      ModbusRegister holding = new ModbusRegister(40, mode, order);
      holding.AddChangeHandler(changes.Add);
      holding.SetBytes(FrameTests.Hex(bytes), eDataStoreEventActivator.Modbus);
      Assert.Equal(expected, holding.ReadValue(eDataStoreEventActivator.Directly));
      // GetBytes returns the bytes exactly as they were set, so the byte order is applied on the
      // way in and undone on the way out.
      Assert.Equal(FrameTests.Hex(bytes), holding.GetBytes());

      InputRegisterItem input = new InputRegisterItem(41, mode, order);
      input.AddChangeHandler(changes.Add);
      input.WriteAndNotify(FrameTests.Hex(bytes), eDataStoreEventActivator.Modbus);
      Assert.Equal(expected, input.ReadAndNotify(eDataStoreEventActivator.Directly));

      // Each item raises one change, and each names its own region.
      Assert.Equal(new[] { eModbusRegion.HoldingRegister, eModbusRegion.InputRegister }, changes.ConvertAll(c => c.ModbusRegion).ToArray());
      Assert.All(changes, c => Assert.Equal(expected, Convert.ToUInt32(c.NewValue)));
      // A new register starts at 0.
      Assert.All(changes, c => Assert.Equal(0u, Convert.ToUInt32(c.OldValue)));
    }

    [Fact]
    public void SixteenBitRegisterEventsCarryUshortValues()
    {
      List<ushort> values = new List<ushort>();
      ModbusRegister register = new ModbusRegister(3, eRegisterMode._16Bit, eByteOrder.AB_CD);
      // Unboxing to ushort throws unless the 16-bit item boxes its values as ushort, so these
      // casts check the event value types.
      register.AddChangeHandler(e => values.AddRange(new[] { (ushort)e.OldValue, (ushort)e.NewValue }));
      register.AddReadHandler(e => values.Add((ushort)e.Value));

      register.SetBytes(FrameTests.Hex("12 34"), eDataStoreEventActivator.Modbus);
      register.ReadValue(eDataStoreEventActivator.Directly);
      register.GetBytes();
      // The list holds the change's old and new value, then one read each. GetBytes (and
      // GetBytesAndNotify) report a read just as ReadValue does.
      Assert.Equal(new ushort[] { 0, 0x1234, 0x1234, 0x1234 }, values.ToArray());

      values.Clear();
      InputRegisterItem inputRegister = new InputRegisterItem(3, eRegisterMode._16Bit, eByteOrder.AB_CD);
      inputRegister.AddChangeHandler(e => values.AddRange(new[] { (ushort)e.OldValue, (ushort)e.NewValue }));
      inputRegister.AddReadHandler(e => values.Add((ushort)e.Value));

      inputRegister.WriteAndNotify(FrameTests.Hex("12 34"), eDataStoreEventActivator.Modbus);
      inputRegister.ReadAndNotify(eDataStoreEventActivator.Directly);
      inputRegister.GetBytesAndNotify();
      Assert.Equal(new ushort[] { 0, 0x1234, 0x1234, 0x1234 }, values.ToArray());
    }

    [Fact]
    public void CoilItemStoresTheValueAndReportsTheChange()
    {
      List<DataStoreItemChangeEventArgs> changes = new List<DataStoreItemChangeEventArgs>();
      DataStoreItem coil = new DataStoreItem(9);
      coil.AddChangeHandler(changes.Add);
      coil.SetValue(true, eDataStoreEventActivator.Modbus);

      // ReadValue raises no change event, so the change from SetValue stays the only one.
      Assert.True(coil.ReadValue(eDataStoreEventActivator.Modbus));
      DataStoreItemChangeEventArgs change = Assert.Single(changes);
      // A DataStoreItem reports region Coil and starts as false.
      Assert.Equal(new object[] { (ushort)9, eModbusRegion.Coil, false, true, eDataStoreEventActivator.Modbus },
        new object[] { change.Address, change.ModbusRegion, change.OldValue, change.NewValue, change.DataStoreEventActivator });
    }
  }
}
