using System.Linq;
using System.Windows.Forms;
using VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine;
using VALTABEX.Services.ModbusConnect.Configurator;
using VALTABEX.Services.ModbusConnect.Configurator.Container;
using VALTABEX.Services.ModbusConnect.Configurator.Handler;
using Xunit;
using static Configurator.Tests.MainWindow;

namespace Configurator.Tests
{
  /// <summary>
  /// The rules the engine jobs rest on: template and symbol lines, the filter, the sort index
  /// and the address check, on a tree of their own.
  /// </summary>
  [Collection("Server")]
  public class EngineRuleTests
  {
    private readonly TreeView _Tree;
    /// <summary>
    /// The engine gets its tree handler only after the handler exists, because the handler is built
    /// with this engine.
    /// </summary>
    private readonly ConfigurationEngine _Engine = new ConfigurationEngine(new object[0], null);
    private readonly TreeViewHandler _Handler;

    public EngineRuleTests()
    {
      // Ui needs the shared UI thread, and xUnit runs this constructor once for every test.
      StartThread();
      _Tree = Ui(() => new TreeView());
      // Devices go below this root node, and Shown reads them as the root's children.
      Ui(() => _Tree.Nodes.Add("Modbus2B-CON"));
      _Handler = Ui(() => new TreeViewHandler(_Tree, _Engine, null, null));
      _Engine.TreeViewHandler = _Handler;
      AddDevice("Boiler", "127.0.0.1", 1, "Temperature", "Pump", "Alarm");
      AddDevice("Meter", "127.0.0.2", 2, "Energy", "Power");
    }

    private void AddDevice(string name, string location, int unitId, params string[] objects)
    {
      var device = new SimpleModbusDevice(null, ModbusDeviceType.Tcp, location, 502, unitId, DeviceByteOrder.AB_CD, 1000, name, true);
      for (int pos = 0; pos < objects.Length; pos++)
        device.AddObject(new SimpleModbusObject(null, ModbusObjectType.AnalogOutputHoldingRegister, ModbusDataType.Short, pos, ObjectByteOrder.UseDeviceSetting,
          FormulaUse.None, 1, 0, 0, objects[pos], true, 0, true)).SortIndex = pos;
      Ui(() => _Handler.AddDeviceNode(device));
    }

    private string Shown()
    {
      // For example, "Boiler(Temperature Pump Alarm),Meter(Energy Power)": the root's text is not
      // included.
      return Ui(() => string.Join(",", _Tree.Nodes[0].Nodes.Cast<TreeNode>().Select(d => d.Text + "(" + string.Join(" ", d.Nodes.Cast<TreeNode>().Select(o => o.Text)) + ")")));
    }

    [Theory]
    [InlineData("3;8;200;99;0;1;0;0;Power\nnot an object\n\n1;0;5;99;0;1;0;0;Pump;0", "AnalogOutputHoldingRegister200 Power True,DigitalOutputCoil5.0 Pump False")]
    [InlineData("3\t8\t200\t99\t0\t1\t0\t0\tPower\n3;3;1;99;0;1;0;0;Semicolon", "AnalogOutputHoldingRegister200 Power True")]
    public void TemplateLinesAreObjectStringsSeparatedByTabOrSemicolon(string text, string expected)
    {
      // In the first case the blank line and "not an object" give no object. A line without the
      // last field comes out active (Power), and a trailing 0 makes it inactive (Pump). In the
      // second case the tab line sets the separator, so the semicolon line that follows gives
      // nothing.
      var objects = ConfigurationEngine.ParseTemplate(text.Split('\n'));
      Assert.Equal(expected, string.Join(",", objects.Select(o => o.Identifier + " " + o.Name + " " + o.Active)));
    }

    [Theory]
    [InlineData(".Flag;BOOL;%MB;6;1;RW;0", "AnalogOutputHoldingRegister3.0 Boolean")]
    [InlineData(".Flag;bool;%MB;7;1;R;0", "AnalogInputRegister3.8 Boolean")]
    [InlineData(".Total;LREAL;%MB;8;8;RW;0", "AnalogOutputHoldingRegister4 Double")]
    [InlineData(".Word;WORD;%MB;9;2;r;0", "AnalogInputRegister4 Ushort")]
    [InlineData(".Text;STRING;%MB;10;81;RW;0", "AnalogOutputHoldingRegister5 String")]
    [InlineData(".Time;TIME;%MB;10;4;RW;0", "")]
    [InlineData(".Short;INT;%MB;10;2;RW", "")]
    [InlineData(";.Comment;INT;%MB;x;2;RW;0", "")]
    public void SymbolLinesMapToRegisterObjects(string line, string expected)
    {
      // The register is the byte offset halved: byte 6 gives 3.0, byte 7 gives 3.8 and byte 8
      // gives 4. "R" in any case gives an input register and "RW" a holding register. An unknown
      // type, a missing seventh field or a leading ";" gives no object.
      var objects = ConfigurationEngine.ParseSymbols(new[] { line });
      Assert.Equal(expected, string.Join(",", objects.Select(o => o.Identifier + " " + o.DataType)));
    }

    [Fact]
    public void FilterShowsMatchingObjectsAndWholeMatchingDevicesAndIgnoresKeysWithoutMatch()
    {
      Ui(() => _Tree.SelectedNode = _Tree.Nodes[0].Nodes[0].Nodes[0]);
      // Matching ignores case, so "T" keeps Temperature and all of Meter. The "q" that follows
      // matches nothing and is dropped, and backspace then clears the filter.
      Ui(() => _Handler.RequestTreeFilter('T'));
      Assert.Equal("Boiler(Temperature),Meter(Energy Power)", Shown());
      Ui(() => _Handler.RequestTreeFilter('q'));
      Assert.Equal("Boiler(Temperature),Meter(Energy Power)", Shown());
      Ui(() => _Handler.RequestTreeFilter('\b'));
      Assert.Equal("Boiler(Temperature Pump Alarm),Meter(Energy Power)", Shown());
      Assert.Equal("Modbus2B-CON", Ui(() => _Tree.Nodes[0].Text));
    }

    [Fact]
    public void MovesInTheFilteredTreeKeepTheHiddenNodesInPlaceAndRenumberAllWithOneCounter()
    {
      Ui(() => _Tree.SelectedNode = _Tree.Nodes[0].Nodes[0].Nodes[0]);
      // "a" keeps only Temperature and Alarm, and no part of Meter contains it.
      Ui(() => _Handler.RequestTreeFilter('a'));
      Assert.Equal("Boiler(Temperature Alarm)", Shown());
      // Moving Alarm up leaves the hidden Pump in its slot, so the unfiltered order is Alarm,
      // Pump, Temperature.
      Ui(() => _Tree.Nodes[0].Nodes[0].Nodes[1].MoveUp(true, true));
      Ui(() => _Handler.RebuildSortIndex());
      Ui(() => _Handler.ResetFilter());
      Assert.Equal("Boiler(Alarm Pump Temperature),Meter(Energy Power)", Shown());
      var sortIndexes = Ui(() => _Tree.Nodes[0].Nodes.Cast<TreeNode>().SelectMany(d => new[] { d }.Concat(d.Nodes.Cast<TreeNode>()))
        .Select(n => ((ContainerBase)n.Tag).SortIndex + "=" + (n.Tag is DeviceContainer ? ((DeviceContainer)n.Tag).ModbusDevice.SortIndex : ((ObjectContainer)n.Tag).ModbusObject.SortIndex)).ToArray());
      // One counter from 1 runs over devices and objects alike, and the container and the model
      // hold the same index: Boiler=1 … Power=7.
      Assert.Equal(new[] { "1=1", "2=2", "3=3", "4=4", "5=5", "6=6", "7=7" }, sortIndexes);
    }

    [Fact]
    public void AddressCheckIgnoresCase()
    {
      Ui(() => ((DeviceContainer)_Tree.Nodes[0].Nodes[0].Tag).Location = "PLC.local");
      // The key is the location, "#" and the unit id.
      Assert.Equal("Boiler", _Handler.GetDeviceByUnitizedLocation("plc.LOCAL#1", System.Guid.Empty).Name);
    }
  }
}
