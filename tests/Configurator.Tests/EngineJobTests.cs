using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using VALTABEX.Services.ModbusConnect.Configurator.Container;
using Xunit;
using static Configurator.Tests.MainWindow;

namespace Configurator.Tests
{
  /// <summary>
  /// One test per job of the configurator against the server, through FormMain.
  /// </summary>
  [Collection("Server")]
  public class EngineJobTests : IDisposable
  {
    private static readonly string[] Loaded = { "Boiler", "Boiler/Temperature", "Boiler/Pump", "Boiler/Alarm", "Meter", "Meter/Energy" };

    private readonly ServerFixture _Server;
    private readonly string _Temp = Path.Combine(Path.GetTempPath(), "Configurator.Tests");
    private readonly string _Vendor;

    public EngineJobTests(ServerFixture server)
    {
      _Server = server;
      _Server.Reset();
      _Vendor = Path.Combine(_Server.TemplatesFolder, "Acme");
      Directory.CreateDirectory(_Temp);
    }

    public void Dispose()
    {
      Directory.Delete(_Temp, true);
      if (Directory.Exists(_Vendor)) Directory.Delete(_Vendor, true);
    }

    /// <summary>
    /// "name active" of the objects in the server's file.
    /// </summary>
    private string[] SavedObjects()
    {
      return File.ReadAllLines(_Server.ConfigFile).Where(l => l.StartsWith("Object") && !l.StartsWith("ObjectCount"))
        .Select(l => l.Split('\t')).Select(f => f[8] + " " + f[9]).ToArray();
    }

    private static Action<Form> FileName(string file)
    {
      return f =>
      {
        f.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
        ((Button)f.AcceptButton).PerformClick();
      };
    }

    [Fact]
    public void StartLoadsTheServersConfigurationInFileOrder()
    {
      Directory.CreateDirectory(_Vendor);
      File.WriteAllText(Path.Combine(_Vendor, "meter.csv"), "3;8;200;99;0;1;0;0;Power\n");
      using (var ui = new MainWindow())
      {
        Assert.Equal(Loaded, ui.Texts());
        Assert.Equal("Modbus2B-CON Konfigurator - Modbus2B-CON.cfg", Ui(() => ui.Form.Text));
        Assert.False(Ui(() => ui.Node("Boiler", "Pump").Checked));
        var templates = ui.Get<ToolStripMenuItem>("contextMenuDeviceAddFromTemplate");
        Assert.Equal("Acme/meter.csv", Ui(() => string.Join(",", templates.DropDownItems.Cast<ToolStripMenuItem>()
          .SelectMany(v => v.DropDownItems.Cast<ToolStripItem>().Select(f => v.Text + "/" + f.Text)))));

        // Revert loads again: the submenu is built anew, not doubled
        ui.Engine.AdoptChange();
        ui.Click("menuFileRevert", Answer(DialogResult.Yes));
        Assert.Equal(1, Ui(() => templates.DropDownItems.Count));
      }
    }

    [Fact]
    public void AddDeviceRefusesTakenNameAndAddressAndAsksAgain()
    {
      using (var ui = new MainWindow())
      {
        string prefilled = null;
        var messages = ui.Click("menuConfigurationDeviceAdd",
          Fill("textName", "boiler", "textIpAddress", "127.0.0.9", "numUnitId", 1), Answer(DialogResult.OK),
          f => { prefilled = f.Controls.Find("textName", true)[0].Text; Fill("textName", "Heater", "textIpAddress", "127.0.0.1")(f); }, Answer(DialogResult.OK),
          Fill("numUnitId", 3));
        Assert.Equal("boiler", prefilled);
        Assert.Equal("A device with name 'boiler' does already exist!", messages[1]);
        Assert.Equal("A device with the same combination of IP address 127.0.0.1 and Unit ID 1 does already exist: 'Boiler'", messages[3]);
        Assert.Equal(Loaded.Concat(new[] { "Heater" }), ui.Texts());
        Assert.Equal("Heater", Ui(() => ui.Tree.SelectedNode.Text));
        Assert.True(Ui(() => ui.Engine.IsChanged && ui.Get<ToolStripMenuItem>("menuFileRevert").Enabled));
      }
    }

    [Fact]
    public void AddSeveralObjectsAtConsecutiveAddresses()
    {
      using (var ui = new MainWindow())
      {
        ui.Select(ui.Node("Meter"));
        ui.Click("contextMenuDeviceObjectsAdd", Fill("textName", "Flow", "comboObjectType", 3, "comboDataType", 8, "numAddress", 20, "numObjectCount", 3));
        var added = Ui(() => ui.Node("Meter").Nodes.Cast<TreeNode>().Skip(1).Select(n => (ObjectContainer)n.Tag)
          .Select(c => c.Name + "@" + c.Address + ":" + c.DataType).ToArray());
        Assert.Equal(new[] { "Flow_1@20:Float", "Flow_2@22:Float", "Flow_3@24:Float" }, added);
        Assert.Equal("Flow_1", Ui(() => ui.Tree.SelectedNode.Text));

        ui.Pick("Meter");
        var messages = ui.Click("contextMenuDeviceObjectsAdd",
          Fill("textName", "flow_2", "comboObjectType", 3, "comboDataType", 8, "numAddress", 40), Answer(DialogResult.OK),
          Fill("textName", "Other", "numAddress", 22), Answer(DialogResult.OK),
          f => f.Controls.Find("buttonCancel", true).OfType<Button>().Single().PerformClick());
        Assert.StartsWith("An object with name 'flow_2' does already exist.", messages[1]);
        Assert.StartsWith("A data object with the same address and type does already exist.", messages[3]);
        Assert.Equal(4, Ui(() => ui.Node("Meter").Nodes.Count));
      }
    }

    [Fact]
    public void DeleteObjectDeviceAndAllObjects()
    {
      using (var ui = new MainWindow())
      {
        ui.Pick("Boiler", "Pump");
        ui.Click("contextMenuObjectDelete");
        Assert.Equal("Alarm", Ui(() => ui.Tree.SelectedNode.Text));
        ui.Pick("Boiler");
        ui.Click("contextMenuDeviceObjectsDeleteAll");
        ui.Pick("Meter");
        var messages = ui.Call("mainTreeView_KeyDown", new object[] { null, new KeyEventArgs(Keys.Delete) }, Answer(DialogResult.Yes));
        Assert.StartsWith("Do you want the device 'Meter' and all its data points", messages[0]);
        Assert.Equal(new[] { "Boiler" }, ui.Texts());
        ui.Click("menuFileSave");
        Assert.Empty(SavedObjects());
        Assert.Contains("DeviceCount=1", File.ReadAllText(_Server.ConfigFile));
      }
    }

    [Fact]
    public void ActivateAllDeactivateAllAndCheckBoxesSetActive()
    {
      using (var ui = new MainWindow())
      {
        ui.Pick("Boiler");
        ui.Click("contextMenuDeviceObjectsActivateAll");
        Assert.True(Ui(() => ((ObjectContainer)ui.Node("Boiler", "Pump").Tag).Active));
        ui.Click("contextMenuDeviceObjectsDeactivateAll");
        Ui(() => ui.Node("Boiler", "Alarm").Checked = true);
        ui.Click("menuFileSave");
        Assert.Equal(new[] { "Temperature 0", "Pump 0", "Alarm 1", "Energy 1" }, SavedObjects());
      }
    }

    [Fact]
    public void ReorderWithShiftArrowsAndDragAndDrop()
    {
      using (var ui = new MainWindow())
      {
        Ui(() => ui.Tree.Focus());
        ui.Pick("Boiler", "Pump");
        ui.Call("ProcessCmdKey", new object[] { new Message(), Keys.Up | Keys.Shift });
        ui.Pick("Meter");
        ui.Call("ProcessCmdKey", new object[] { new Message(), Keys.Up | Keys.Shift });
        Assert.Equal("Meter", ui.Texts()[0]);

        // Alarm dropped on Pump takes Pump's place
        var point = Ui(() => ui.Tree.PointToScreen(ui.Node("Boiler", "Pump").Bounds.Location + new System.Drawing.Size(2, 2)));
        ui.Call("mainTreeView_DragDrop", new object[] { ui.Tree,
          new DragEventArgs(new DataObject(ui.Node("Boiler", "Alarm")), 0, point.X, point.Y, DragDropEffects.Move, DragDropEffects.Move) });
        ui.Click("menuFileSave");
        Assert.Equal(new[] { "Energy 1", "Alarm 1", "Pump 0", "Temperature 1" }, SavedObjects());
      }
    }

    [Fact]
    public void TypeToFilterWithBackspaceAndEscape()
    {
      using (var ui = new MainWindow())
      {
        Action<char> type = key => ui.Call("mainTreeView_KeyPress", new object[] { null, new KeyPressEventArgs(key) });
        Ui(() => { ui.Tree.Focus(); ui.Tree.SelectedNode = ui.Node("Boiler", "Temperature"); });
        type('P');
        type('u');
        Assert.Equal(new[] { "Boiler", "Boiler/Pump" }, ui.Texts());
        Assert.Equal("Modbus2B-CON [Filter: 'Pu', delete with ESC]", Ui(() => ui.Tree.Nodes[0].Text));
        type('x');
        Assert.Equal(new[] { "Boiler", "Boiler/Pump" }, ui.Texts());
        ui.Call("ProcessCmdKey", new object[] { new Message(), Keys.Back });
        Assert.Equal(new[] { "Boiler", "Boiler/Temperature", "Boiler/Pump" }, ui.Texts());
        type((char)Keys.Escape);
        Assert.Equal(Loaded, ui.Texts());
        Assert.Equal("Modbus2B-CON", Ui(() => ui.Tree.Nodes[0].Text));
      }
    }

    [Fact]
    public void GridEditsCheckNameAndAddressOfDevices()
    {
      using (var ui = new MainWindow())
      {
        var grid = ui.Get<PropertyGrid>("mainPropertyGrid");
        Func<string, object, int, string[]> edit = (label, value, answers) =>
        {
          GridItem item = Ui(() => FindGridItem(grid, label));
          object old = Ui(() => item.Value);
          Ui(() => item.PropertyDescriptor.SetValue(grid.SelectedObject, value));
          return ui.Call("mainPropertyGrid_PropertyValueChanged", new object[] { grid, new PropertyValueChangedEventArgs(item, old) },
            Enumerable.Repeat(Answer(DialogResult.OK), answers).ToArray()).ToArray();
        };
        TreeNode meter = ui.Node("Meter");
        ui.Select(meter);
        var container = (DeviceContainer)meter.Tag;
        Assert.Equal("A device with name 'BOILER' does already exist!", edit("Name", "BOILER", 1).Single());
        Assert.Equal("Meter", container.Name);
        edit("Location", "127.0.0.1", 0);
        Assert.Equal("A device with the same combination of IP address 127.0.0.1 and Unit ID 1 does already exist: 'Boiler'", edit("UnitId", 1, 1).Single());
        Assert.Equal(2, container.UnitId);
        edit("Name", "METER", 0);
        Assert.Equal("METER", Ui(() => meter.Text));
        Assert.True(ui.Engine.IsChanged);
      }
    }

    [Fact]
    public void SaveWritesTheServersFileRevertRestoresItClosingAsksToSave()
    {
      using (var ui = new MainWindow())
      {
        ui.Pick("Boiler", "Alarm");
        ui.Click("contextMenuObjectDelete");
        ui.Click("toolStripSave");
        Assert.Equal(new[] { "Temperature 1", "Pump 0", "Energy 1" }, SavedObjects());
        Assert.False(ui.Engine.IsChanged);

        ui.Pick("Meter");
        ui.Click("contextMenuDeviceDelete");
        ui.Select(ui.Node());
        ui.Click("menuFileRevert", Answer(DialogResult.Yes));
        Assert.Equal(new[] { "Boiler", "Boiler/Temperature", "Boiler/Pump", "Meter", "Meter/Energy" }, ui.Texts());
        Assert.False(Ui(() => ui.Get<ToolStripMenuItem>("menuFileRevert").Enabled));
        Assert.True(WaitFor(() => ui.Get<PropertyGrid>("mainPropertyGrid").SelectedObject == ui.Node().Tag), "grid kept the old root");

        ui.Pick("Meter");
        ui.Click("contextMenuDeviceDelete");
        var messages = Run(() => ui.Form.Close(), Answer(DialogResult.Yes));
        Assert.StartsWith("The configuration has been changed.", messages[0]);
        Assert.Equal(new[] { "Temperature 1", "Pump 0" }, SavedObjects());
      }
    }

    [Fact]
    public void ClosingWithAFailedSaveWarnsAndKeepsTheWindowOpen()
    {
      using (var ui = new MainWindow())
      {
        ui.Pick("Meter");
        ui.Click("contextMenuDeviceDelete");
        _Server.Stop();
        var messages = Run(() => ui.Form.Close(), Answer(DialogResult.Yes), Answer(DialogResult.OK));
        Assert.StartsWith("The configuration could not be saved.", messages[1]);
        Assert.False(Ui(() => ui.Form.IsDisposed));
      }
    }

    [Fact]
    public void ActivateMakesTheServerLoadTheSavedFile()
    {
      using (var ui = new MainWindow())
      {
        ui.Pick("Boiler", "Alarm");
        ui.Click("contextMenuObjectDelete");
        var messages = ui.Click("menuExtrasActivateConfig", Answer(DialogResult.Yes));
        Assert.StartsWith("Bevore activating", messages[0]);
        Func<string> names = () => string.Join(",", Newtonsoft.Json.Linq.JObject.Parse(_Server.Post("GetActivePropertyTags"))
          ["Method"]["Result"]["Value"]["StringValues"][1].Select(n => (string)n).OrderBy(n => n));
        Assert.True(WaitFor(() => names() == "Energy,Temperature"), names());
      }
    }

    [Fact]
    public void ServerSettingsOfTheRootAreSavedOnTheServer()
    {
      string settings = File.ReadAllText(ServerFixture.SettingsFile);
      string saved;
      bool reloaded;
      try
      {
        using (var ui = new MainWindow())
        {
          ui.Select(ui.Node());
          var grid = ui.Get<PropertyGrid>("mainPropertyGrid");
          Ui(() => FindGridItem(grid, "UseDeviceName").PropertyDescriptor.SetValue(grid.SelectedObject, true));
          ui.Call("mainPropertyGrid_PropertyValueChanged", new object[] { grid, new PropertyValueChangedEventArgs(null, false) });
          ui.Click("menuFileSave");
        }
        saved = File.ReadAllText(ServerFixture.SettingsFile);
        using (var ui = new MainWindow()) reloaded = Ui(() => ((ServerContainer)ui.Node().Tag).UseDeviceName);
      }
      finally
      {
        // The server takes its tag addressing scheme from the file again
        File.WriteAllText(ServerFixture.SettingsFile, settings);
        _Server.Stop();
        _Server.Start();
      }
      Assert.Contains("<value>5</value>", saved);
      Assert.True(reloaded);
    }

    private static GridItem FindGridItem(PropertyGrid grid, string label)
    {
      GridItem root = grid.SelectedGridItem;
      while (root.Parent != null) root = root.Parent;
      Func<GridItem, System.Collections.Generic.IEnumerable<GridItem>> all = null;
      all = i => new[] { i }.Concat(i.GridItems.Cast<GridItem>().SelectMany(c => all(c)));
      return all(root).First(i => i.Label == label && i.PropertyDescriptor != null);
    }

    [Fact]
    public void ExportCsvThenImportCsvReplacesTheConfiguration()
    {
      string csv = Path.Combine(_Temp, "export.csv");
      using (var ui = new MainWindow())
      {
        ui.Click("menuFileExportCsv", FileName(csv));
        Assert.Equal(4, File.ReadAllLines(csv).Length);
        ui.Pick("Meter");
        ui.Click("contextMenuDeviceDelete");
        ui.Click("menuFileImportCsv", Answer(DialogResult.Yes), FileName(csv));
        Assert.Equal(Loaded, ui.Texts());
        Assert.True(ui.Engine.IsChanged);
      }
    }

    [Fact]
    public void AddObjectsFromATemplateWarnsOnceAboutUsedAddresses()
    {
      Directory.CreateDirectory(_Vendor);
      File.WriteAllText(Path.Combine(_Vendor, "boiler.csv"),
        "3;8;200;99;0;1;0;0;Power\n3;8;100;99;0;1;0;0;Again\nbad line\n3;8;100;99;0;1;0;0;Twice\n3;3;202;99;0;1;0;0;Mode\n");
      using (var ui = new MainWindow())
      {
        ui.Pick("Boiler");
        var messages = Run(() => ((ToolStripMenuItem)((ToolStripMenuItem)ui.Get<ToolStripMenuItem>("contextMenuDeviceAddFromTemplate").DropDownItems[0]).DropDownItems[0]).PerformClick(),
          Answer(DialogResult.OK));
        Assert.StartsWith("Warning for object 'Again': address '100' is already in use.", messages[0]);
        Assert.Equal(Loaded.Take(4).Concat(new[] { "Boiler/Power", "Boiler/Mode" }), ui.Texts().Take(6));
      }
    }

    [Fact]
    public void ImportSymbolFileWarnsOnceAboutRepeatedAddresses()
    {
      string sym = Path.Combine(_Temp, "plc.sym");
      File.WriteAllText(sym, ";symbol file\n.Level;REAL;%MB;20;4;RW;0\n.Running;BOOL;%MB;25;1;R;0\n.Mode;BYTE;%MB;30;1;RW;0\n" +
        ".Mode2;BYTE;%MB;31;1;RW;0\n.Mode3;WORD;%MB;30;2;RW;0\n.Table;ARRAY [0..3] OF INT;%MB;40;8;RW;0\n.Count;INT;%MB;50;2;R;0\n");
      using (var ui = new MainWindow())
      {
        ui.Pick("Meter");
        var messages = ui.Click("contextMenuDeviceImportSym", FileName(sym), Answer(DialogResult.OK));
        Assert.StartsWith("Warning for object '.Mode2': address '15' is already in use.", messages[1]);
        var added = Ui(() => ui.Node("Meter").Nodes.Cast<TreeNode>().Skip(1).Select(n => (ObjectContainer)n.Tag)
          .Select(c => string.Format("{0} {1} {2}@{3}.{4}", c.Name, c.ObjectType, c.DataType, c.Address, c.BitPosition)).ToArray());
        Assert.Equal(new[] { ".Level AnalogOutputHoldingRegister Float@10.0", ".Running AnalogInputRegister Boolean@12.8",
          ".Mode AnalogOutputHoldingRegister Byte@15.0", ".Count AnalogInputRegister Short@25.0" }, added);
      }
    }

    [Fact]
    public void CommunicationModeShowsAvailabilityAndReadQuality()
    {
      using (var device = new Stubs.ModbusDevice.ModbusTcpDevice(0))
      {
        device.Start();
        device.HoldingRegisters[10] = 1234;
        _Server.WriteConfig(string.Format("[Devices]\nDeviceCount=1\nDevice1=0|127.0.0.1|{0}|1|0|1000|Plc|1\n" +
          "[DeviceObjects1]\nObjectCount=1\nObject1=3|2|10|99|0|1|0|0|Level|1|0|1\n", device.Port));
        using (var ui = new MainWindow())
        {
          ui.Click("toolStripCommunicationMode");
          var level = (ObjectContainer)ui.Node("Plc", "Level").Tag;
          ui.Select(ui.Node("Plc", "Level"));
          Assert.True(WaitFor(() => (level.Value ?? string.Empty).EndsWith("= BAD_LICENSE_ERROR")), level.Value);

          // Behind the licence check: the connector opened as the tests of the library do
          var master = (BrideNex.Master.ModbusMaster)typeof(ObjectContainer).GetField("_BelbeVikDevice", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
          ((BrideNex.DataAdapter.ModbusConnector)master.GetType().GetField("_Connector", BindingFlags.NonPublic | BindingFlags.Instance)
            .GetValue(master)).OpenModbusConnection();
          Assert.True(WaitFor(() => level.Value.EndsWith("= 1234")), level.Value);

          var plc = (DeviceContainer)ui.Node("Plc").Tag;
          ui.Select(ui.Node("Plc"));
          Assert.True(WaitFor(() => plc.Availability.EndsWith("= Available"), 15000), plc.Availability);
          device.Dispose();
          Assert.True(WaitFor(() => plc.Availability.EndsWith("= Unavailable"), 15000), plc.Availability);
        }
      }
    }

    [Fact]
    public void WithTheServerStoppedLoadFailsAndSaveIsRefused()
    {
      _Server.Stop();
      using (var ui = new MainWindow(Answer(DialogResult.OK)))
      {
        Assert.StartsWith("The configuration could not be loaded.", ui.Messages[0]);
        Assert.True(WaitFor(() => !ui.Get<ToolStripMenuItem>("menuExtrasActivateConfig").Enabled));
        var messages = ui.Click("menuFileSave", Answer(DialogResult.OK));
        Assert.StartsWith("The Modbus2B-CON service is not running at the moment", messages[0]);
      }
    }
  }
}
