using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine;
using VALTABEX.Services.ModbusConnect.Configurator;
using VALTABEX.Services.ModbusConnect.Configurator.Container;
using VALTABEX.Services.ModbusConnect.Configurator.Data;
using VALTABEX.Services.ModbusConnect.Configurator.Properties;
using Xunit;
using static Configurator.Tests.MainWindow;

namespace Configurator.Tests
{
  /// <summary>
  /// The jobs of the configurator's windows, through the main window as Program opens it, with the
  /// server running in this process.
  /// </summary>
  [Collection("Server")]
  public class WindowJobTests
  {
    /// <summary>
    /// The exact English label texts. The German start is checked against its own text.
    /// </summary>
    private const string Running = "Modbus2B-CON server service running";
    private const string NotRunning = "Modbus2B-CON server service not running";
    private readonly ServerFixture _Server;

    public WindowJobTests(ServerFixture server)
    {
      _Server = server;
      // xUnit makes a new instance for every test, so each one starts from Config and a running
      // server.
      _Server.Reset();
    }

    [Theory]
    [InlineData(null, "&Datei", "Modbus2B-CON Server-Dienst wird ausgeführt")]
    [InlineData("en", "&File", Running)]
    public void StartsInTheChosenLanguageWithTreeGridAndServerState(string lang, string fileMenu, string serverState)
    {
      // With no arguments the window comes up in German. MainWindow() itself would add "lang=en".
      using (var ui = new MainWindow(lang == null ? new string[0] : new[] { "lang=" + lang }))
      {
        Assert.True(WaitFor(() => ui.Get<PropertyGrid>("mainPropertyGrid").SelectedObject is ServerContainer
          && ui.Get<ToolStripStatusLabel>("statusStripServerInfo").Text == serverState));
        Assert.Equal(new object[] { fileMenu, "Modbus2B-CON", true, 6 }, Ui(() => new object[]
        {
          ui.Get<ToolStripMenuItem>("menuFile").Text, ui.Tree.Nodes[0].Text, ui.Tree.SelectedNode == ui.Tree.Nodes[0], ui.Tree.ImageList.Images.Count
        }));
      }
    }

    [Fact]
    public void StatusStripShowsTheServerGone()
    {
      using (var ui = new MainWindow())
      {
        Assert.True(WaitFor(() => ui.Get<ToolStripStatusLabel>("statusStripServerInfo").Text == Running));
        // The stopped server is restarted by the next test's Reset.
        _Server.Stop();
        // The label and the server items are updated one after the other.
        Assert.True(WaitFor(() => ui.Get<ToolStripStatusLabel>("statusStripServerInfo").Text == NotRunning
          && !ui.Get<ToolStripMenuItem>("menuExtrasActivateConfig").Enabled && ui.Get<ToolStripMenuItem>("menuExtrasStartServer").Enabled, 20000));
      }
    }

    [Fact]
    public void InfoShowsTheEvaluationInfo()
    {
      using (var ui = new MainWindow())
      {
        string text = null;
        // The box is closed by hand so that Run can finish.
        ui.Click("menuHelpInfo", box => { text = Field<TextBox>(box, "textBoxDescription").Text; box.Close(); });
        Assert.StartsWith("Attention: the Modbus2B-CON server is running in evaluation mode", text);
        // Only the shape of the rest of the sentence is fixed.
        Assert.Matches(@"Communication ends \S+", text);
      }
    }

    [Fact]
    public void AddDeviceDialogFlagsABadIpAddress()
    {
      using (var ui = new MainWindow())
      {
        var errors = new List<string>();
        DialogResult afterOk = DialogResult.None;
        ui.Click("menuConfigurationDeviceAdd", dialog =>
        {
          TextBox ip = Field<TextBox>(dialog, "textIpAddress");
          foreach (string text in new[] { "", "127.0.0", "127.0.0.300", "127.0.0.1" })
          {
            ip.Text = text;
            // Validation runs per input, and the valid address leaves an empty error.
            dialog.ValidateChildren();
            errors.Add(Field<ErrorProvider>(dialog, "errorProvider").GetError(ip));
          }
          // OK checks the address too, though the box never lost the focus
          ip.Text = "";
          Field<Button>(dialog, "buttonOK").PerformClick();
          // A rejected OK leaves DialogResult at None and the dialog open, so Cancel closes it.
          afterOk = dialog.DialogResult;
          errors.Add(Field<ErrorProvider>(dialog, "errorProvider").GetError(ip));
          Field<Button>(dialog, "buttonCancel").PerformClick();
        });
        Assert.Equal(new[] { "IP address must not be empty!", "Please specify an IPv4 address formatted like 192.168.0.1!",
          "'127.0.0.300' is not a valid IPv4 address!", "", "IP address must not be empty!" }, errors);
        Assert.Equal(DialogResult.None, afterOk);
      }
    }

    [Fact]
    public void AddObjectsDialogOpensForADeviceAndChecksItsFields()
    {
      using (var ui = new MainWindow())
      {
        ui.Select(ui.Node("Meter"));
        // The add-objects item is enabled only once a device is selected and bound.
        Assert.True(WaitFor(() => ui.Get<ToolStripMenuItem>("menuConfigurationObjectsAdd").Enabled));
        var seen = new List<object>();
        ui.Click("menuConfigurationObjectsAdd", dialog =>
        {
          ComboBox objectType = Field<ComboBox>(dialog, "comboObjectType");
          ComboBox dataType = Field<ComboBox>(dialog, "comboDataType");
          NumericUpDown bit = Field<NumericUpDown>(dialog, "numBitPosition");
          seen.AddRange(new object[] { objectType.Items.Count, dataType.Items.Count,
            Field<CheckBox>(dialog, "checkByteOrderFromDevice").Checked, Field<CheckBox>(dialog, "chkSwapWords").Enabled });

          // The combo indexes follow the enum values.
          objectType.SelectedIndex = (int)ModbusObjectType.AnalogInputRegister;
          dataType.SelectedIndex = (int)ModbusDataType.Boolean;
          seen.Add(bit.Enabled);
          dataType.SelectedIndex = (int)ModbusDataType.Float;
          seen.Add(bit.Enabled);

          // Free text with no selection makes the object type invalid.
          objectType.SelectedIndex = -1;
          objectType.Text = "Bogus";
          dialog.ValidateChildren();
          seen.Add(Field<ErrorProvider>(dialog, "errorProvider").GetError(objectType));
          // OK checks the object type too, though the box never lost the focus
          Field<Button>(dialog, "buttonOK").PerformClick();
          seen.Add(dialog.DialogResult);
          Field<Button>(dialog, "buttonCancel").PerformClick();
        });
        // 4 object types and 11 data types are offered. The bit position is enabled for Boolean
        // but not for Float.
        Assert.Equal(new object[] { 4, 11, true, false, true, false, "Please select a valid object type!", DialogResult.None }, seen);
      }
    }

    [Fact]
    public void ModeSwitchChangesToolbarAndMenus()
    {
      using (var ui = new MainWindow())
      {
        Func<bool[]> state = () => Ui(() => new[]
        {
          ui.Get<ToolStripButton>("toolStripCommunicationMode").Checked, ui.Get<ToolStripMenuItem>("menuExtrasCommunicationMode").Checked,
          ui.Get<ToolStripButton>("toolStripEditMode").Checked, ui.Get<ToolStripMenuItem>("menuExtrasEditMode").Checked, ui.Get<PropertyGrid>("mainPropertyGrid").Enabled
        });
        ui.Click("toolStripCommunicationMode");
        Assert.True(WaitFor(() => ui.Get<ToolStripMenuItem>("menuExtrasCommunicationMode").Checked));
        // Communication mode disables the property grid.
        Assert.Equal(new[] { true, true, false, false, false }, state());

        ui.Click("menuExtrasEditMode");
        Assert.True(WaitFor(() => ui.Get<ToolStripMenuItem>("menuExtrasEditMode").Checked));
        Assert.Equal(new[] { false, false, true, true, true }, state());
      }
    }

    [Fact]
    public void ClosingStoresTheWindowMetricsAndTheNextStartRestoresThem()
    {
      var bounds = new Rectangle(-20, 30, 700, 500);
      using (var ui = new MainWindow())
      {
        Ui(() =>
        {
          ui.Form.Bounds = bounds;
          ui.Form.Splitter.SplitterDistance = 222;
        });
      }
      try
      {
        // Closing saved the settings, so the static instance is reloaded from the file.
        Settings.Default.Reload();
        // The stored order is Y, X, width, height, splitter distance, so X = -20 and Y = 30 give
        // "30;-20;…".
        Assert.Equal("30;-20;700;500;222", Settings.Default.WindowMetrics);
        using (var ui = new MainWindow())
        {
          Assert.Equal(Tuple.Create(bounds, 222), Ui(() => Tuple.Create(ui.Form.Bounds, ui.Form.Splitter.SplitterDistance)));
        }
      }
      finally
      {
        // Cleared in finally so that later windows start with the designer's layout.
        Settings.Default.WindowMetrics = string.Empty;
        Settings.Default.Save();
      }
    }
  }

  /// <summary>
  /// The rules the window jobs rest on.
  /// </summary>
  [Collection("Server")]
  public class WindowRuleTests
  {
    [Fact]
    public void UnreadableWindowMetricsLeaveTheDesignersLayout()
    {
      Settings.Default.WindowMetrics = "x;y";
      try
      {
        using (var ui = new MainWindow())
        {
          // Unreadable metrics keep the designer's client size of 784×561 and splitter distance of
          // 260.
          Assert.Equal(Tuple.Create(new Size(784, 561), 260), Ui(() => Tuple.Create(ui.Form.ClientSize, ui.Form.Splitter.SplitterDistance)));
        }
      }
      finally
      {
        Settings.Default.WindowMetrics = string.Empty;
        Settings.Default.Save();
      }
    }

    [Fact]
    public void PollingTimerStoppedDuringACallbackStaysStopped()
    {
      var running = new ManualResetEvent(false);
      var release = new ManualResetEvent(false);
      int calls = 0;
      // The second call blocks until it is released, and the timer is disabled while it runs.
      var timer = new PollingTimer(50, () => { if (Interlocked.Increment(ref calls) == 2) { running.Set(); release.WaitOne(); } });
      timer.WaitForCallback = true;
      timer.Enabled = true;
      Assert.True(running.WaitOne(2000));
      timer.Enabled = false;
      release.Set();
      // 300 ms covers six 50 ms periods, so a restarted timer would have made more than two calls.
      Thread.Sleep(300);
      Assert.Equal(2, calls);
      Assert.False(timer.Enabled);
    }

    [Fact]
    public void DeviceContainerKeepsEditsUntilAcceptedOrReset()
    {
      var device = new SimpleModbusDevice(null, ModbusDeviceType.Tcp, "127.0.0.1", 502, 1, DeviceByteOrder.CD_AB, 1000, "Meter", true);
      var container = new DeviceContainer(device);
      // CD_AB shows up as swapped words and unswapped bytes.
      Assert.True(container.SwapWords);
      Assert.False(container.SwapBytes);

      container.Name = "Boiler";
      container.SwapBytes = true;
      container.IsChanged = true;
      // Reset takes the values back from the device.
      container.ResetChanges();
      Assert.Equal("Meter", container.Name);
      Assert.False(container.SwapBytes);
      Assert.False(container.IsChanged);

      container.Name = "Boiler";
      container.Port = 1502;
      container.SwapBytes = true;
      container.IsChanged = true;
      container.AcceptChanges();
      Assert.Equal("Boiler", device.Name);
      Assert.Equal(1502, device.Port);
      // Swapped words (CD_AB) plus swapped bytes give DC_BA.
      Assert.Equal(DeviceByteOrder.DC_BA, device.ByteOrder);
      Assert.False(container.IsChanged);

      // The grid lists the visible properties in PropertyOrder, Name first.
      string[] shown = TypeDescriptor.GetConverter(container)
        .GetProperties(null, container, new Attribute[] { BrowsableAttribute.Yes })
        .Cast<PropertyDescriptor>().Select(p => p.Name).ToArray();
      // Only browsable properties are listed, in the order the grid shows them.
      Assert.Equal(new[] { "Name", "Location", "Port", "PollingInterval", "UnitId", "SwapWords", "SwapBytes", "Availability" }, shown);
    }

    [Fact]
    public void ObjectContainerFollowsTheDeviceByteOrderOrItsOwn()
    {
      var modbusObject = new SimpleModbusObject(null, ModbusObjectType.AnalogOutputHoldingRegister, ModbusDataType.Float, 100,
        ObjectByteOrder.BA_DC, FormulaUse.None, 1.0, 0.0, 0, "Temperature", true, 0, true);
      var container = new ObjectContainer(modbusObject);
      Assert.False(container.ByteOrderFromDevice);
      // BA_DC is the object's own order, with swapped bytes.
      Assert.True(container.SwapBytes);

      container.ByteOrderFromDevice = true;
      container.AcceptChanges();
      // Following the device is stored as UseDeviceSetting.
      Assert.Equal(ObjectByteOrder.UseDeviceSetting, modbusObject.ByteOrder);
      container.ResetChanges();
      Assert.True(container.ByteOrderFromDevice);
      Assert.False(container.SwapBytes);
    }

    [Fact]
    public void AddDeviceDialogBuildsATcpDeviceFromTheTemplateAndTheSwapBoxes()
    {
      var template = new SimpleModbusDevice(null, ModbusDeviceType.Tcp, "127.0.0.5", 1502, 7, DeviceByteOrder.CD_AB, 2000, "Meter", true);
      // This test may run before any MainWindow has started the UI thread.
      StartThread();
      FormAddDevice dialog = Ui(() => new FormAddDevice(template));
      var shown = new object[2];
      Run(() => dialog.ShowDialog(), f =>
      {
        shown = new object[] { Field<TextBox>(f, "textIpAddress").Text, Field<CheckBox>(f, "chkSwapWords").Checked };
        Field<CheckBox>(f, "chkSwapBytes").Checked = true;
        Field<Button>(f, "buttonOK").PerformClick();
      });
      Assert.Equal(new object[] { "127.0.0.5", true }, shown);
      Assert.Equal(DialogResult.OK, dialog.DialogResult);
      SimpleModbusDevice device = dialog.ModbusDevice;
      // The template's CD_AB plus the swap-bytes box gives DC_BA.
      Assert.Equal(new object[] { ModbusDeviceType.Tcp, "127.0.0.5", 1502, 7, 2000, "Meter", DeviceByteOrder.DC_BA },
        new object[] { device.DeviceType, device.Location, device.Port, device.UnitId, device.PollingInterval, device.Name, device.ByteOrder });
    }

    [Fact]
    public void AddObjectsDialogTakesTheTemplatesOwnByteOrderAndTheComboIndexes()
    {
      var template = new SimpleModbusObject(null, ModbusObjectType.AnalogInputRegister, ModbusDataType.Boolean, 40,
        ObjectByteOrder.CD_AB, FormulaUse.ReadOnly, 2.0, 1.0, 0, "Alarm", true, 3, true);
      StartThread();
      FormAddObjects dialog = Ui(() => new FormAddObjects(template));
      var shown = new object[3];
      Run(() => dialog.ShowDialog(), f =>
      {
        shown = new object[] { Field<CheckBox>(f, "checkByteOrderFromDevice").Checked, Field<CheckBox>(f, "chkSwapWords").Enabled, Field<NumericUpDown>(f, "numBitPosition").Value };
        Field<NumericUpDown>(f, "numObjectCount").Value = 4;
        Field<Button>(f, "buttonOK").PerformClick();
      });
      // The template's own CD_AB leaves the device box unchecked and swap words enabled. Its bit
      // position is 3.
      Assert.Equal(new object[] { false, true, 3m }, shown);
      SimpleModbusObject created = dialog.ModbusObject;
      Assert.Equal(4, dialog.ModbusObjectCount);
      Assert.Equal(new object[] { ModbusObjectType.AnalogInputRegister, ModbusDataType.Boolean, 40, 3, ObjectByteOrder.CD_AB, FormulaUse.None, "Alarm" },
        new object[] { created.ObjectType, created.DataType, created.Address, created.BitPosition, created.ByteOrder, created.FormulaUse, created.Name });
    }
  }
}
