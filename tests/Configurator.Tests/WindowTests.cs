using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine;
using VALTABEX.Services.ModbusConnect.Configurator;
using VALTABEX.Services.ModbusConnect.Configurator.Container;
using VALTABEX.Services.ModbusConnect.Configurator.Properties;
using Xunit;

namespace Configurator.Tests
{
  /// <summary>
  /// The jobs of the configurator's windows, through the main window as Program opens it, with the
  /// server running in this process.
  /// </summary>
  [Collection("Server")]
  public class WindowJobTests
  {
    private const string Running = "Modbus2B-CON server service running";
    private const string NotRunning = "Modbus2B-CON server service not running";
    private readonly ServerFixture _Server;

    public WindowJobTests(ServerFixture server)
    {
      _Server = server;
    }

    private static T F<T>(Window window, string name)
    {
      return Window.Field<T>(window.Form, name);
    }

    [Theory]
    [InlineData(null, "&Datei", "Modbus2B-CON Server-Dienst wird ausgeführt")]
    [InlineData("en", "&File", Running)]
    public void StartsInTheChosenLanguageWithTreeGridAndServerState(string lang, string fileMenu, string serverState)
    {
      using (Window window = lang == null ? Window.Main() : Window.Main("lang=" + lang))
      {
        window.WaitUntil(() => F<PropertyGrid>(window, "mainPropertyGrid").SelectedObject is ServerContainer);
        window.WaitUntil(() => F<ToolStripStatusLabel>(window, "statusStripServerInfo").Text == serverState);
        window.Ui(() =>
        {
          Assert.Equal(fileMenu, F<ToolStripMenuItem>(window, "menuFile").Text);
          TreeView tree = F<TreeView>(window, "mainTreeView");
          Assert.Equal("Modbus2B-CON", tree.Nodes[0].Text);
          Assert.Same(tree.Nodes[0], tree.SelectedNode);
          Assert.Equal(6, tree.ImageList.Images.Count);
        });
      }
    }

    [Fact]
    public void StatusStripShowsTheServerGone()
    {
      using (Window window = Window.Main("lang=en"))
      {
        window.WaitUntil(() => F<ToolStripStatusLabel>(window, "statusStripServerInfo").Text == Running);
        _Server.Stop();
        try
        {
          // The label and the server items are updated one after the other.
          window.WaitUntil(() => F<ToolStripStatusLabel>(window, "statusStripServerInfo").Text == NotRunning
            && !F<ToolStripMenuItem>(window, "menuExtrasActivateConfig").Enabled
            && F<ToolStripMenuItem>(window, "menuExtrasStartServer").Enabled, 20);
        }
        finally
        {
          _Server.Start();
        }
      }
    }

    [Fact]
    public void InfoShowsTheEvaluationInfo()
    {
      using (Window window = Window.Main("lang=en"))
      {
        window.Click("menuHelpInfo");
        AboutBox box = window.WaitForDialog<AboutBox>();
        string text = window.Ui(() => Window.Field<TextBox>(box, "textBoxDescription").Text);
        window.Ui(() => box.Close());
        Assert.StartsWith("Attention: the Modbus2B-CON server is running in evaluation mode", text);
        Assert.Matches(@"Communication ends \S+", text);
      }
    }

    [Fact]
    public void AddDeviceDialogFlagsABadIpAddress()
    {
      using (Window window = Window.Main("lang=en"))
      {
        window.Click("menuConfigurationDeviceAdd");
        FormAddDevice dialog = window.WaitForDialog<FormAddDevice>();
        TextBox ip = window.Ui(() => Window.Field<TextBox>(dialog, "textIpAddress"));
        ErrorProvider errors = window.Ui(() => Window.Field<ErrorProvider>(dialog, "errorProvider"));
        var cases = new[]
        {
          new[] { "", "IP address must not be empty!" },
          new[] { "127.0.0", "Please specify an IPv4 address formatted like 192.168.0.1!" },
          new[] { "127.0.0.300", "'127.0.0.300' is not a valid IPv4 address!" },
          new[] { "127.0.0.1", "" },
        };
        foreach (string[] c in cases)
        {
          string error = window.Ui(() =>
          {
            ip.Text = c[0];
            dialog.ValidateChildren();
            return errors.GetError(ip);
          });
          Assert.Equal(c[1], error);
        }
        window.Ui(() => Window.Field<Button>(dialog, "buttonCancel").PerformClick());
        window.WaitUntil(() => !Application.OpenForms.OfType<FormAddDevice>().Any());
      }
    }

    [Fact]
    public void AddObjectsDialogOpensForADeviceAndChecksItsFields()
    {
      using (Window window = Window.Main("lang=en"))
      {
        var device = new SimpleModbusDevice(null, ModbusDeviceType.Tcp, "127.0.0.1", 502, 1, DeviceByteOrder.AB_CD, 1000, "Meter", true);
        window.Ui(() =>
        {
          TreeView tree = F<TreeView>(window, "mainTreeView");
          var node = new TreeNode("Meter") { Tag = new DeviceContainer(device) };
          tree.Nodes[0].Nodes.Add(node);
          tree.SelectedNode = node;
        });
        window.WaitUntil(() => F<ToolStripMenuItem>(window, "menuConfigurationObjectsAdd").Enabled);
        window.Click("menuConfigurationObjectsAdd");
        FormAddObjects dialog = window.WaitForDialog<FormAddObjects>();
        window.Ui(() =>
        {
          ComboBox objectType = Window.Field<ComboBox>(dialog, "comboObjectType");
          ComboBox dataType = Window.Field<ComboBox>(dialog, "comboDataType");
          NumericUpDown bit = Window.Field<NumericUpDown>(dialog, "numBitPosition");
          Assert.Equal(4, objectType.Items.Count);
          Assert.Equal(11, dataType.Items.Count);
          Assert.True(Window.Field<CheckBox>(dialog, "checkByteOrderFromDevice").Checked);
          Assert.False(Window.Field<CheckBox>(dialog, "chkSwapWords").Enabled);

          objectType.SelectedIndex = (int)ModbusObjectType.AnalogInputRegister;
          dataType.SelectedIndex = (int)ModbusDataType.Boolean;
          Assert.True(bit.Enabled);
          dataType.SelectedIndex = (int)ModbusDataType.Float;
          Assert.False(bit.Enabled);

          objectType.SelectedIndex = -1;
          objectType.Text = "Bogus";
          dialog.ValidateChildren();
          Assert.Equal("Please select a valid object type!", Window.Field<ErrorProvider>(dialog, "errorProvider").GetError(objectType));
          Window.Field<Button>(dialog, "buttonCancel").PerformClick();
        });
      }
    }

    [Fact]
    public void ModeSwitchChangesToolbarAndMenus()
    {
      using (Window window = Window.Main("lang=en"))
      {
        window.Click("toolStripCommunicationMode");
        window.WaitUntil(() => F<ToolStripMenuItem>(window, "menuExtrasCommunicationMode").Checked);
        window.Ui(() =>
        {
          Assert.True(F<ToolStripButton>(window, "toolStripCommunicationMode").Checked);
          Assert.False(F<ToolStripButton>(window, "toolStripEditMode").Checked);
          Assert.False(F<ToolStripMenuItem>(window, "menuExtrasEditMode").Checked);
          Assert.False(F<PropertyGrid>(window, "mainPropertyGrid").Enabled);
        });

        window.Click("menuExtrasEditMode");
        window.WaitUntil(() => F<ToolStripMenuItem>(window, "menuExtrasEditMode").Checked);
        window.Ui(() =>
        {
          Assert.True(F<ToolStripButton>(window, "toolStripEditMode").Checked);
          Assert.False(F<ToolStripButton>(window, "toolStripCommunicationMode").Checked);
          Assert.False(F<ToolStripMenuItem>(window, "menuExtrasCommunicationMode").Checked);
          Assert.True(F<PropertyGrid>(window, "mainPropertyGrid").Enabled);
        });
      }
    }

    [Fact]
    public void ClosingStoresTheWindowMetricsAndTheNextStartRestoresThem()
    {
      var bounds = new Rectangle(-20, 30, 700, 500);
      using (Window window = Window.Main("lang=en"))
      {
        window.Ui(() =>
        {
          window.Form.Bounds = bounds;
          ((FormMain)window.Form).Splitter.SplitterDistance = 222;
        });
      }
      try
      {
        Settings.Default.Reload();
        Assert.Equal("30;-20;700;500;222", Settings.Default.WindowMetrics);

        using (Window window = Window.Main("lang=en"))
        {
          window.Ui(() =>
          {
            Assert.Equal(bounds, window.Form.Bounds);
            Assert.Equal(222, ((FormMain)window.Form).Splitter.SplitterDistance);
          });
        }
      }
      finally
      {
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
    [Theory]
    [InlineData("en", "lang=en")]
    [InlineData("en", "/lang:en")]
    [InlineData("en", "x=1", "-LANG=en")]
    [InlineData("de", "x=1")]
    [InlineData("de")]
    public void LanguageArgument(string expected, params string[] args)
    {
      Assert.Equal(expected, args.GetArgumentValue("lang", "de"));
    }

    /// <summary>
    /// Four values (no splitter distance) restore the bounds; an unreadable value is ignored and the
    /// designer's layout stays.
    /// </summary>
    [Theory]
    [InlineData("30;40;700;500", 30, 40, 700, 500)]
    [InlineData("x;y", 0, 0, 0, 0)]
    public void StoredWindowMetrics(string metrics, int top, int left, int width, int height)
    {
      Settings.Default.WindowMetrics = metrics;
      try
      {
        using (Window window = Window.Main("lang=en"))
        {
          window.Ui(() =>
          {
            if (width > 0) Assert.Equal(new Rectangle(left, top, width, height), window.Form.Bounds);
            else
            {
              Assert.Equal(new Size(784, 561), window.Form.ClientSize);
              Assert.Equal(260, ((FormMain)window.Form).Splitter.SplitterDistance);
            }
          });
        }
      }
      finally
      {
        Settings.Default.WindowMetrics = string.Empty;
        Settings.Default.Save();
      }
    }

    [Fact]
    public void DeviceContainerKeepsEditsUntilAcceptedOrReset()
    {
      var device = new SimpleModbusDevice(null, ModbusDeviceType.Tcp, "127.0.0.1", 502, 1, DeviceByteOrder.CD_AB, 1000, "Meter", true);
      var container = new DeviceContainer(device);
      Assert.True(container.SwapWords);
      Assert.False(container.SwapBytes);

      container.Name = "Boiler";
      container.SwapBytes = true;
      container.IsChanged = true;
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
      Assert.Equal(DeviceByteOrder.DC_BA, device.ByteOrder);
      Assert.False(container.IsChanged);

      // The grid lists the visible properties in PropertyOrder, Name first.
      string[] shown = TypeDescriptor.GetConverter(container)
        .GetProperties(null, container, new System.Attribute[] { BrowsableAttribute.Yes })
        .Cast<PropertyDescriptor>().Select(p => p.Name).ToArray();
      Assert.Equal(new[] { "Name", "Location", "Port", "PollingInterval", "UnitId", "SwapWords", "SwapBytes", "Availability" }, shown);
    }

    [Fact]
    public void ObjectContainerFollowsTheDeviceByteOrderOrItsOwn()
    {
      var modbusObject = new SimpleModbusObject(null, ModbusObjectType.AnalogOutputHoldingRegister, ModbusDataType.Float, 100,
        ObjectByteOrder.BA_DC, FormulaUse.None, 1.0, 0.0, 0, "Temperature", true, 0, true);
      var container = new ObjectContainer(modbusObject);
      Assert.False(container.ByteOrderFromDevice);
      Assert.True(container.SwapBytes);

      container.ByteOrderFromDevice = true;
      container.AcceptChanges();
      Assert.Equal(ObjectByteOrder.UseDeviceSetting, modbusObject.ByteOrder);
      container.ResetChanges();
      Assert.True(container.ByteOrderFromDevice);
      Assert.False(container.SwapBytes);
    }

    [Fact]
    public void AddDeviceDialogBuildsATcpDeviceFromTheTemplateAndTheSwapBoxes()
    {
      var template = new SimpleModbusDevice(null, ModbusDeviceType.Tcp, "127.0.0.5", 1502, 7, DeviceByteOrder.CD_AB, 2000, "Meter", true);
      FormAddDevice dialog = null;
      using (var window = new Window(() => dialog = new FormAddDevice(template)))
      {
        window.Ui(() =>
        {
          Assert.Equal("127.0.0.5", Window.Field<TextBox>(dialog, "textIpAddress").Text);
          Assert.True(Window.Field<CheckBox>(dialog, "chkSwapWords").Checked);
          Window.Field<CheckBox>(dialog, "chkSwapBytes").Checked = true;
          Window.Field<Button>(dialog, "buttonOK").PerformClick();
        });
        window.Join();
      }
      Assert.Equal(DialogResult.OK, dialog.DialogResult);
      SimpleModbusDevice device = dialog.ModbusDevice;
      Assert.Equal(new object[] { ModbusDeviceType.Tcp, "127.0.0.5", 1502, 7, 2000, "Meter", DeviceByteOrder.DC_BA },
        new object[] { device.DeviceType, device.Location, device.Port, device.UnitId, device.PollingInterval, device.Name, device.ByteOrder });
    }

    [Fact]
    public void AddObjectsDialogTakesTheTemplatesOwnByteOrderAndTheComboIndexes()
    {
      var template = new SimpleModbusObject(null, ModbusObjectType.AnalogInputRegister, ModbusDataType.Boolean, 40,
        ObjectByteOrder.CD_AB, FormulaUse.ReadOnly, 2.0, 1.0, 0, "Alarm", true, 3, true);
      FormAddObjects dialog = null;
      using (var window = new Window(() => dialog = new FormAddObjects(template)))
      {
        window.Ui(() =>
        {
          Assert.False(Window.Field<CheckBox>(dialog, "checkByteOrderFromDevice").Checked);
          Assert.True(Window.Field<CheckBox>(dialog, "chkSwapWords").Enabled);
          Assert.Equal(3, Window.Field<NumericUpDown>(dialog, "numBitPosition").Value);
          Window.Field<NumericUpDown>(dialog, "numObjectCount").Value = 4;
          Window.Field<Button>(dialog, "buttonOK").PerformClick();
        });
        window.Join();
      }
      SimpleModbusObject created = dialog.ModbusObject;
      Assert.Equal(4, dialog.ModbusObjectCount);
      Assert.Equal(new object[] { ModbusObjectType.AnalogInputRegister, ModbusDataType.Boolean, 40, 3, ObjectByteOrder.CD_AB, FormulaUse.None, "Alarm" },
        new object[] { created.ObjectType, created.DataType, created.Address, created.BitPosition, created.ByteOrder, created.FormulaUse, created.Name });
    }
  }
}
