using VALTABEX.Project.Extensions.Connectivity.DAE;
using VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine;
using VALTABEX.Project.Extensions.ModbusConnect.Storage;
using VALTABEX.Services.ModbusConnect.Configurator.Container;
using VALTABEX.Services.ModbusConnect.Configurator.Data;
using VALTABEX.Services.ModbusConnect.Configurator.Handler;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Controller = VALTABEX.Project.Extensions.ModbusConnectClient.Controller;

namespace VALTABEX.Services.ModbusConnect.Configurator
{
    /// <summary>
    /// Holds the server's configuration of devices and objects while it is edited. It travels
    /// through the client: read and written as the server's compressed file bytes, parsed and
    /// written with the server's storage classes, and shown through the TreeViewHandler.
    /// </summary>
    public class ConfigurationEngine
    {
        #region Members

        private const string _ConfigFileName = "Modbus2B-CON.cfg";
        private const string _TemplateSearchPattern = "*.csv";

        private IEnumerable<dynamic> _RevertItems;
        private Controller _ClientController;
        private string _ConfigFolder;
        private string _LastConfigFile;
        private string[] _TemplateFileNames = new string[0];

        #endregion

        #region Events

        public event ConfigurationEngineEvent OnLoadFinished;
        public event ConfigurationEngineEvent OnIsChangedSet;

        #endregion

        #region ctor

        /// <summary>
        /// The revert items are enabled while there are changes (any object with a settable
        /// Enabled, see IEnabled).
        /// </summary>
        public ConfigurationEngine(IEnumerable<dynamic> revertItems, Controller clientController)
        {
            _RevertItems = revertItems;
            _ClientController = clientController;

            // Same folder choice as the server: the common data folder, else the assembly folder
            string commonPath = Tools.GetCommonDataFolder("Modbus2B-CON");
            _ConfigFolder = string.IsNullOrEmpty(commonPath) ? Tools.AssemblyDirectory : commonPath;
            _LastConfigFile = Path.Combine(_ConfigFolder, _ConfigFileName);
        }

        #endregion

        #region Properties

        public TreeViewHandler TreeViewHandler { get; set; }

        /// <summary>
        /// True from the first change until the next load or save.
        /// </summary>
        public bool IsChanged { get; private set; }

        /// <summary>
        /// The server's configuration file: "Modbus2B-CON.cfg", with ".bin" when the server
        /// stores binary; the server must run on this machine.
        /// </summary>
        public string LastConfigFile
        {
            get { return _LastConfigFile; }
        }

        /// <summary>
        /// Folder of the object templates on the server, laid out as Vendor\File.
        /// </summary>
        public string TemplatesFolder
        {
            get { return Path.Combine(_ConfigFolder, "Templates"); }
        }

        /// <summary>
        /// Full paths of the server's templates; empty when there are none.
        /// </summary>
        public string[] TemplateFileNames
        {
            get { return _TemplateFileNames; }
        }

        #endregion

        #region Load and save

        /// <summary>
        /// Reads the server's configuration file and rebuilds the device nodes below the root.
        /// False when the server is not available or sends no file.
        /// </summary>
        public bool Load()
        {
            bool result = false;
            string tempFile = null;
            try
            {
                TreeViewHandler.Clear();
                _LastConfigFile = Path.Combine(_ConfigFolder, _ConfigFileName) + (ReadServerStorageFormat() == "bin" ? ".bin" : string.Empty);

                byte[] data = _ClientController.ReadConfigurationFile(LastConfigFile);
                if (data.Length > 0)
                {
                    tempFile = Path.GetTempFileName();
                    File.WriteAllBytes(tempFile, data.Decompress().ToArray());
                    ModbusConfigurationBase storage = CreateStorage();
                    if (storage.Initialize(tempFile, true))
                    {
                        foreach (SimpleModbusDevice modbusDevice in storage.Load().Values.OrderBy(d => d.SortIndex))
                        {
                            TreeViewHandler.AddDeviceNode(modbusDevice);
                        }
                        TreeViewHandler.RootNode.Expand();
                        result = true;
                    }
                }

                if (result)
                {
                    try
                    {
                        _TemplateFileNames = _ClientController.ListTemplateFiles(TemplatesFolder, _TemplateSearchPattern) ?? new string[0];
                    }
                    catch (Exception ex)
                    {
                        _TemplateFileNames = new string[0];
                        string prefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                        DebugEngine.CreateLogEntry(prefix + ex.Message, EventLogEntryType.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                string prefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(prefix + ex.Message, EventLogEntryType.Error);
            }
            finally
            {
                DeleteTempFile(tempFile);
            }

            SetIsChanged(false);
            if (result && OnLoadFinished != null) OnLoadFinished(this, new ConfigurationEngineEventArgs(LastConfigFile));
            return result;
        }

        /// <summary>
        /// Accepts the pending edits of all containers, renumbers the sort index from the tree
        /// and writes the configuration to the server's file. False when the server refuses or
        /// is not available; the edits then stay pending.
        /// </summary>
        public bool Save()
        {
            bool result = false;
            string tempFile = null;
            try
            {
                // Server settings first: they go to the server on their own
                ContainerBase serverContainer = TreeViewHandler.RootNode.Tag as ContainerBase;
                if (serverContainer != null && serverContainer.IsChanged) serverContainer.AcceptChanges();

                foreach (TreeNode deviceNode in TreeViewHandler.GetDeviceNodes())
                {
                    ContainerBase deviceContainer = (ContainerBase)deviceNode.Tag;
                    if (deviceContainer.IsChanged) deviceContainer.AcceptChanges();
                    foreach (TreeNode objectNode in TreeViewHandler.AllObjectNodes(deviceNode))
                    {
                        ContainerBase objectContainer = (ContainerBase)objectNode.Tag;
                        if (objectContainer.IsChanged) objectContainer.AcceptChanges();
                    }
                }
                TreeViewHandler.RebuildSortIndex();

                tempFile = Path.GetTempFileName();
                ModbusConfigurationBase storage = CreateStorage();
                if (storage.Initialize(tempFile) && storage.Save(BuildConfiguration()))
                {
                    byte[] data = File.ReadAllBytes(tempFile).Compress().ToArray();
                    result = _ClientController.WriteConfigurationFile(LastConfigFile, data);
                }
            }
            catch (Exception ex)
            {
                string prefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(prefix + ex.Message, EventLogEntryType.Error);
            }
            finally
            {
                DeleteTempFile(tempFile);
            }

            if (result) SetIsChanged(false);
            return result;
        }

        /// <summary>
        /// Marks the configuration changed: status strip and revert items follow.
        /// </summary>
        public void AdoptChange()
        {
            SetIsChanged(true);
        }

        private void SetIsChanged(bool isChanged)
        {
            IsChanged = isChanged;
            if (OnIsChangedSet != null) OnIsChangedSet(this, new ConfigurationEngineEventArgs(isChanged));
            foreach (dynamic item in _RevertItems)
            {
                try
                {
                    item.Enabled = isChanged;
                }
                catch (Exception ex)
                {
                    string prefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                    DebugEngine.CreateLogEntry(prefix + ex.Message, EventLogEntryType.Error);
                }
            }
        }

        /// <summary>
        /// The devices for the storage classes, which write them in SortIndex order. They are
        /// keyed by location and unit id, unique in the configurator, as two devices behind one
        /// address share their tag.
        /// </summary>
        private ConcurrentDictionary<string, SimpleModbusDevice> BuildConfiguration()
        {
            var configuration = new ConcurrentDictionary<string, SimpleModbusDevice>();
            foreach (TreeNode deviceNode in TreeViewHandler.GetDeviceNodes())
            {
                SimpleModbusDevice modbusDevice = ((DeviceContainer)deviceNode.Tag).ModbusDevice;
                configuration[string.Format("{0}#{1}", modbusDevice.Location, modbusDevice.UnitId)] = modbusDevice;
            }
            return configuration;
        }

        /// <summary>
        /// The server's StorageFormat setting, read by the root's ServerContainer from the
        /// server's .dll.config; empty when there is none.
        /// </summary>
        private string ReadServerStorageFormat()
        {
            try
            {
                ServerContainer serverContainer = TreeViewHandler.RootNode.Tag as ServerContainer;
                if (serverContainer != null) return serverContainer.GetServerSettingsValue("StorageFormat", string.Empty);
            }
            catch (Exception ex)
            {
                string prefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(prefix + ex.Message, EventLogEntryType.Error);
            }
            return string.Empty;
        }

        /// <summary>
        /// Storage by file name, as the server chooses it.
        /// </summary>
        private ModbusConfigurationBase CreateStorage()
        {
            return LastConfigFile.EndsWith(".bin") ? (ModbusConfigurationBase)new ModbusConfigurationBin() : new ModbusConfigurationIni();
        }

        private static void DeleteTempFile(string tempFile)
        {
            try
            {
                if (tempFile != null) File.Delete(tempFile);
            }
            catch (Exception ex)
            {
                string prefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(prefix + ex.Message, EventLogEntryType.Error);
            }
        }

        #endregion

        #region CSV

        /// <summary>
        /// Saves pending changes first (the export is the saved configuration), then writes one
        /// line per object. Devices without objects are not exported.
        /// </summary>
        public bool ExportCsv(string file)
        {
            bool result = false;
            try
            {
                if (IsChanged && !Save())
                {
                    MessageBox.Show(
                        Localization.Fetch(Localization.Context.MessageBox, "CouldNotSaveConfigB"),
                        ExtensionMethods.AssemblyProduct, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return result;
                }
                var storage = new ModbusConfigurationCsv();
                result = storage.Initialize(file) && storage.Save(BuildConfiguration());
            }
            catch (Exception ex)
            {
                string prefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(prefix + ex.Message, EventLogEntryType.Error);
            }
            return result;
        }

        /// <summary>
        /// Replaces all devices and objects by those of the file; the server settings stay.
        /// </summary>
        public bool ImportCsv(string file)
        {
            bool result = false;
            try
            {
                var storage = new ModbusConfigurationCsv();
                if (storage.Initialize(file, true))
                {
                    TreeViewHandler.Clear();
                    foreach (SimpleModbusDevice modbusDevice in storage.Load().Values.OrderBy(d => d.SortIndex))
                    {
                        TreeViewHandler.AddDeviceNode(modbusDevice);
                    }
                    AdoptChange();
                    result = true;
                }
            }
            catch (Exception ex)
            {
                string prefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(prefix + ex.Message, EventLogEntryType.Error);
            }
            return result;
        }

        #endregion

        #region Devices

        /// <summary>
        /// Asks for a new device until its name and its IP address with unit id are free, or the
        /// dialog is cancelled; a refused device fills the dialog again.
        /// </summary>
        public bool AddDeviceWithDialog(SimpleModbusDevice template, IWin32Window owner)
        {
            bool result = false;
            try
            {
                while (!result)
                {
                    SimpleModbusDevice modbusDevice;
                    using (var form = new FormAddDevice(template))
                    {
                        if (form.ShowDialog(owner) != DialogResult.OK) break;
                        modbusDevice = form.ModbusDevice;
                    }

                    var deviceContainers = TreeViewHandler.GetDeviceNodes().Select(n => (DeviceContainer)n.Tag);
                    var newContainer = new DeviceContainer(modbusDevice);
                    var sameLocation = TreeViewHandler.GetDeviceByUnitizedLocation(newContainer.UnitizedLocation, newContainer.ID);
                    string message = null;
                    if (deviceContainers.Any(c => string.Equals(c.Name, modbusDevice.Name, StringComparison.OrdinalIgnoreCase)))
                        message = string.Format(Localization.Fetch(Localization.Context.MessageBox, "DeviceExistsName"), modbusDevice.Name);
                    else if (sameLocation != null)
                        message = string.Format(Localization.Fetch(Localization.Context.MessageBox, "DeviceExistsIpUnitId"), sameLocation.Location, sameLocation.UnitId, sameLocation.Name);

                    if (message != null)
                    {
                        MessageBox.Show(message, ExtensionMethods.AssemblyProduct, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        template = modbusDevice;
                    }
                    else
                    {
                        TreeNode deviceNode = TreeViewHandler.AddDeviceNode(modbusDevice);
                        TreeViewHandler.RebuildSortIndex();
                        TreeViewHandler.SelectNode(deviceNode);
                        AdoptChange();
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                string prefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(prefix + ex.Message, EventLogEntryType.Error);
            }
            return result;
        }

        public bool DeleteDevice(SimpleModbusDevice modbusDevice)
        {
            bool result = false;
            try
            {
                TreeNode deviceNode = TreeViewHandler.GetDeviceNode(modbusDevice);
                if (deviceNode != null)
                {
                    TreeViewHandler.RemoveNode(deviceNode);
                    TreeViewHandler.RebuildSortIndex();
                    AdoptChange();
                    result = true;
                }
            }
            catch (Exception ex)
            {
                string prefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(prefix + ex.Message, EventLogEntryType.Error);
            }
            return result;
        }

        #endregion

        #region Objects

        /// <summary>
        /// Asks for objects until their names and type/address identifiers are free on the
        /// device, or the dialog is cancelled. A count above one adds objects at consecutive
        /// addresses (one step per register the data type fills) with numbered names.
        /// </summary>
        public bool AddObjectsWithDialog(SimpleModbusDevice modbusDevice, SimpleModbusObject template, IWin32Window owner)
        {
            bool result = false;
            try
            {
                TreeNode deviceNode = TreeViewHandler.GetDeviceNode(modbusDevice);
                while (!result && deviceNode != null)
                {
                    SimpleModbusObject first;
                    int count;
                    using (var form = new FormAddObjects(template))
                    {
                        if (form.ShowDialog(owner) != DialogResult.OK) break;
                        first = form.ModbusObject;
                        count = Math.Max(1, form.ModbusObjectCount);
                    }

                    List<SimpleModbusObject> newObjects = CreateObjectSeries(first, count);
                    var names = new HashSet<string>(TreeViewHandler.AllObjectNodes(deviceNode).Select(n => ((ObjectContainer)n.Tag).Name), StringComparer.OrdinalIgnoreCase);
                    var identifiers = new HashSet<string>();
                    string message = null;
                    foreach (SimpleModbusObject modbusObject in newObjects)
                    {
                        if (!names.Add(modbusObject.Name))
                            message = string.Format(Localization.Fetch(Localization.Context.MessageBox, "ObjectExistsName"), modbusObject.Name);
                        else if (!identifiers.Add(modbusObject.Identifier) || !modbusDevice.IsObjectIdentifierAvailable(modbusObject))
                            message = Localization.Fetch(Localization.Context.MessageBox, "ObjectExistsTypeAddress");
                        if (message != null) break;
                    }

                    if (message != null)
                    {
                        MessageBox.Show(message, ExtensionMethods.AssemblyProduct, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        template = first;
                    }
                    else
                    {
                        AddObjects(deviceNode, newObjects);
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                string prefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(prefix + ex.Message, EventLogEntryType.Error);
            }
            return result;
        }

        /// <summary>
        /// The dialog's object and count-1 copies at the following addresses; an object named by
        /// the dialog gives its copies the name with a number, an unnamed one their identifiers.
        /// </summary>
        private static List<SimpleModbusObject> CreateObjectSeries(SimpleModbusObject first, int count)
        {
            var series = new List<SimpleModbusObject>();
            bool named = first.Name != first.Identifier;
            bool bits = first.ObjectType == ModbusObjectType.DigitalInput || first.ObjectType == ModbusObjectType.DigitalOutputCoil;
            int step = bits ? 1 : Math.Max(1, first.DataType.GetMemoryLength() / 2);
            for (int pos = 0; pos < count; pos++)
            {
                string name = !named ? null : count == 1 ? first.Name : string.Format("{0}_{1}", first.Name, pos + 1);
                series.Add(new SimpleModbusObject(null, first.ObjectType, first.DataType, first.Address + pos * step, first.ByteOrder,
                    first.FormulaUse, first.FormulaFactor, first.FormulaOffset, first.CovIncrement, name, first.Active, first.BitPosition, first.ReadOptimized));
            }
            return series;
        }

        public bool DeleteObject(SimpleModbusDevice modbusDevice, SimpleModbusObject modbusObject)
        {
            bool result = false;
            try
            {
                TreeNode deviceNode = TreeViewHandler.GetDeviceNode(modbusDevice);
                TreeNode objectNode = deviceNode != null ? TreeViewHandler.GetObjectNode(deviceNode, modbusObject) : null;
                if (objectNode != null)
                {
                    RemoveModelObject(modbusDevice, modbusObject);
                    TreeViewHandler.RemoveNode(objectNode);
                    TreeViewHandler.RebuildSortIndex();
                    AdoptChange();
                    result = true;
                }
            }
            catch (Exception ex)
            {
                string prefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(prefix + ex.Message, EventLogEntryType.Error);
            }
            return result;
        }

        public bool DeleteAllObjects(SimpleModbusDevice modbusDevice)
        {
            bool result = false;
            try
            {
                TreeNode deviceNode = TreeViewHandler.GetDeviceNode(modbusDevice);
                if (deviceNode != null)
                {
                    foreach (TreeNode objectNode in TreeViewHandler.AllObjectNodes(deviceNode))
                    {
                        RemoveModelObject(modbusDevice, ((ObjectContainer)objectNode.Tag).ModbusObject);
                    }
                    TreeViewHandler.ResetFilter();
                    deviceNode.Nodes.Clear();
                    TreeViewHandler.SelectNode(deviceNode);
                    TreeViewHandler.RebuildSortIndex();
                    AdoptChange();
                    result = true;
                }
            }
            catch (Exception ex)
            {
                string prefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(prefix + ex.Message, EventLogEntryType.Error);
            }
            return result;
        }

        private static void RemoveModelObject(SimpleModbusDevice modbusDevice, SimpleModbusObject modbusObject)
        {
            foreach (var pair in modbusDevice.Objects.Where(p => p.Value == modbusObject).ToArray())
            {
                modbusDevice.Objects.Remove(pair.Key);
            }
        }

        /// <summary>
        /// Adds the objects to the device and the tree behind the existing ones.
        /// </summary>
        private void AddObjects(TreeNode deviceNode, IEnumerable<SimpleModbusObject> modbusObjects)
        {
            SimpleModbusDevice modbusDevice = ((DeviceContainer)deviceNode.Tag).ModbusDevice;
            TreeNode firstNode = null;
            foreach (SimpleModbusObject modbusObject in modbusObjects)
            {
                TreeNode objectNode = TreeViewHandler.AddObjectNode(deviceNode, modbusDevice.AddObject(modbusObject));
                if (firstNode == null) firstNode = objectNode;
            }
            TreeViewHandler.RebuildSortIndex();
            if (firstNode != null)
            {
                TreeViewHandler.SelectNode(firstNode);
                AdoptChange();
            }
        }

        #endregion

        #region Templates and symbol files

        /// <summary>
        /// Adds the objects of a template on the server: one object per line in the server's
        /// object columns, separated by tabs or semicolons.
        /// </summary>
        public bool AddObjectsFromTemplate(SimpleModbusDevice modbusDevice, string file)
        {
            bool result = false;
            try
            {
                byte[] data = _ClientController.ReadConfigurationFile(file);
                if (data.Length > 0)
                {
                    string[] lines = ReadLines(new MemoryStream(data.Decompress().ToArray()));
                    result = AddImportedObjects(modbusDevice, ParseTemplate(lines));
                }
            }
            catch (Exception ex)
            {
                string prefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(prefix + ex.Message, EventLogEntryType.Error);
            }
            return result;
        }

        /// <summary>
        /// Adds the variables of a CODESYS symbol file as register objects.
        /// </summary>
        public bool ImportSymbolFile(SimpleModbusDevice modbusDevice, string file)
        {
            bool result = false;
            try
            {
                string[] lines = ReadLines(File.OpenRead(file));
                result = AddImportedObjects(modbusDevice, ParseSymbols(lines));
            }
            catch (Exception ex)
            {
                string prefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(prefix + ex.Message, EventLogEntryType.Error);
            }
            return result;
        }

        private static string[] ReadLines(Stream stream)
        {
            var lines = new List<string>();
            using (var reader = new StreamReader(stream, Encoding.Default, true))
            {
                string line;
                while ((line = reader.ReadLine()) != null) lines.Add(line);
            }
            return lines.ToArray();
        }

        /// <summary>
        /// One object per line (SimpleModbusObject's configuration string); the separator is a
        /// tab, or a semicolon when the first line has no tab. Lines that do not parse are skipped.
        /// </summary>
        internal static List<SimpleModbusObject> ParseTemplate(string[] lines)
        {
            var result = new List<SimpleModbusObject>();
            char separator = lines.Length > 0 && lines[0].IndexOf('\t') < 0 ? ';' : '\t';
            foreach (string line in lines.Where(l => l.Trim().Length > 0))
            {
                SimpleModbusObject modbusObject = SimpleModbusObject.FromConfigurationString(null, line, separator);
                if (modbusObject != null) result.Add(modbusObject);
            }
            return result;
        }

        /// <summary>
        /// Symbol lines are Name;DataType;Segment;Offset;Size;Access;Bitflags (SymbolElement);
        /// others, and types without a Modbus type (arrays, structures), are skipped. The byte
        /// offset gives the register (offset / 2); a BOOL is the bit of its byte in the register
        /// (low byte: bit 0, high byte: bit 8). Read-only variables become input registers,
        /// the others holding registers.
        /// </summary>
        internal static List<SimpleModbusObject> ParseSymbols(string[] lines)
        {
            var result = new List<SimpleModbusObject>();
            foreach (string line in lines)
            {
                string[] fields = line.Split(';');
                CodesysDataType codesysDataType;
                int offset;
                if (fields.Length <= (int)SymbolElement.Bitflags ||
                    !Enum.TryParse(fields[(int)SymbolElement.DataType].Trim(), true, out codesysDataType) ||
                    !Enum.IsDefined(typeof(CodesysDataType), codesysDataType) ||
                    !int.TryParse(fields[(int)SymbolElement.Offset].Trim(), out offset))
                    continue;

                ModbusDataType dataType = VALTABEX.Project.Extensions.ModbusConnect.ModbusExtensionMethods.ToModbusDataType(codesysDataType);
                bool writable = fields[(int)SymbolElement.Access].IndexOf("W", StringComparison.OrdinalIgnoreCase) >= 0;
                int bitPosition = dataType == ModbusDataType.Boolean ? (offset % 2) * 8 : 0;
                result.Add(new SimpleModbusObject(null,
                    writable ? ModbusObjectType.AnalogOutputHoldingRegister : ModbusObjectType.AnalogInputRegister,
                    dataType, offset / 2, ObjectByteOrder.UseDeviceSetting, FormulaUse.None, 1.0, 0.0, 0.0,
                    fields[(int)SymbolElement.Name].Trim(), true, bitPosition, true));
            }
            return result;
        }

        /// <summary>
        /// Adds imported objects behind the existing ones. The first object whose address is
        /// already in use is reported once; it and every later object with a used address are
        /// left out.
        /// </summary>
        private bool AddImportedObjects(SimpleModbusDevice modbusDevice, List<SimpleModbusObject> modbusObjects)
        {
            TreeNode deviceNode = TreeViewHandler.GetDeviceNode(modbusDevice);
            if (deviceNode == null) return false;

            var identifiers = new HashSet<string>();
            var accepted = new List<SimpleModbusObject>();
            bool warned = false;
            foreach (SimpleModbusObject modbusObject in modbusObjects)
            {
                if (identifiers.Add(modbusObject.Identifier) && modbusDevice.IsObjectIdentifierAvailable(modbusObject))
                {
                    accepted.Add(modbusObject);
                }
                else if (!warned)
                {
                    string address = modbusObject.DataType == ModbusDataType.Boolean ? string.Format("{0}.{1}", modbusObject.Address, modbusObject.BitPosition) : modbusObject.Address.ToString();
                    MessageBox.Show(
                        string.Format(Localization.Fetch(Localization.Context.MessageBox, "IdentifierExists"), modbusObject.Name, address),
                        ExtensionMethods.AssemblyProduct, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    warned = true;
                }
            }
            AddObjects(deviceNode, accepted);
            return accepted.Count > 0;
        }

        #endregion
    }
}
