using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Threading;
using VALTABEX.Project.Extensions.Connectivity.DAE;
using VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine.CustomObjects;

namespace VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine
{
    /// <summary>
    /// A Modbus device (slave) the server polls: its communication settings, its objects keyed by
    /// identifier and its polling timer.
    /// </summary>
    public class SimpleModbusDevice : SimpleModbusBase
    {
        #region static members

        /// <summary>
        /// Number of tab separated columns of a device configuration string:
        /// DeviceType, Location, Port, UnitId, ByteOrder, PollingInterval, Name, Active.
        /// </summary>
        public const int ConfigurationStringElementCount = 8;

        private static readonly DateTime _EvalStart = DateTime.Now;

        /// <summary>
        /// Licence user and serial handed to the Modbus master.
        /// </summary>
        internal static SecureString Pu { get; set; }
        internal static SecureString Ps { get; set; }

        /// <summary>
        /// The server runs in evaluation mode: no licence is available to it.
        /// </summary>
        public static bool IsEval
        {
            get { return true; }
        }

        /// <summary>
        /// Local time at which an evaluation run stops communicating, 72 hours after start.
        /// </summary>
        public static DateTime Limit
        {
            get { return _EvalStart.AddHours(72.0); }
        }

        #endregion

        #region fields and properties

        private ModbusConnector _Connector;
        private Timer _PollingTimer;
        private readonly object _PollingLock = new object();
        private readonly Dictionary<string, SimpleModbusObject> _Objects = new Dictionary<string, SimpleModbusObject>();

        public ModbusDeviceType DeviceType { get; set; }
        public string Location { get; set; }
        public int Port { get; set; }
        public int UnitId { get; set; }
        public DeviceByteOrder ByteOrder { get; set; }
        public int PollingInterval { get; set; }

        public ModbusDeviceState State { get; internal set; }

        /// <summary>
        /// The objects of this device, keyed by their identifier.
        /// </summary>
        public Dictionary<string, SimpleModbusObject> Objects
        {
            get { return _Objects; }
        }

        /// <summary>
        /// True when a Modbus object (not the device object) has a subscribed property.
        /// </summary>
        public bool HasSubscribedObjects
        {
            get { return _Objects.Values.Any(o => !o.IsValtabexSpecific && o.HasSubscribedProperties); }
        }

        #endregion

        #region constructors

        public SimpleModbusDevice(
            ModbusConnector connector,
            ModbusDeviceType type,
            string location,
            int port,
            int unitId,
            DeviceByteOrder byteOrder,
            int pollingInterval,
            string name,
            bool active)
        {
            _Connector = connector;
            DeviceType = type;
            Location = location;
            Port = port;
            UnitId = unitId;
            ByteOrder = byteOrder;
            PollingInterval = pollingInterval;
            Name = name;
            Active = active;
            State = ModbusDeviceState.Uncertain;

            Tag = TagAddressingScheme.HasFlag(ModbusTagAddressingSchemes.UseDeviceName) ? Name : Location;
        }

        /// <summary>
        /// Copies the configuration of the template, not its objects.
        /// </summary>
        public SimpleModbusDevice(ModbusConnector connector, SimpleModbusDevice template)
            : this(connector, template.DeviceType, template.Location, template.Port, template.UnitId, template.ByteOrder, template.PollingInterval, template.Name, template.Active)
        {
            SortIndex = template.SortIndex;
        }

        #endregion

        #region configuration

        /// <summary>
        /// Enum columns take the number or the member name; Active may be left out. Returns null for
        /// a malformed line.
        /// </summary>
        public static SimpleModbusDevice FromConfigurationString(ModbusConnector connector, string configuration, char separator = '\t')
        {
            SimpleModbusDevice result = null;

            try
            {
                Int32 i;
                var configurationArray = configuration.Split(separator);
                var type = int.TryParse(configurationArray[0], out i) ? (ModbusDeviceType)i : (ModbusDeviceType)Enum.Parse(typeof(ModbusDeviceType), configurationArray[0]);
                var location = configurationArray[1];
                var port = int.Parse(configurationArray[2]);
                var unitId = int.Parse(configurationArray[3]);
                var byteOrder = int.TryParse(configurationArray[4], out i) ? (DeviceByteOrder)i : (DeviceByteOrder)Enum.Parse(typeof(DeviceByteOrder), configurationArray[4]);
                var pollingInterval = int.Parse(configurationArray[5]);
                var name = configurationArray[6];
                var active = (configurationArray.Length > 7) ? configurationArray[7].ToBoolean() : true;

                result = new SimpleModbusDevice(connector, type, location, port, unitId, byteOrder, pollingInterval, name, active);
            }
            catch (Exception ex)
            {
                var tag = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(tag + ex.Message, EventLogEntryType.Error);
            }

            return result;
        }

        public override string ToConfigurationString(char separator = '\t')
        {
            var itemArray = new string[]
            {
                ((int)DeviceType).ToString(),
                Location,
                Port.ToString(),
                UnitId.ToString(),
                ((int)ByteOrder).ToString(),
                PollingInterval.ToString(),
                Name,
                this.Active.ToNumericLiteral()
            };
            return string.Join(separator.ToString(), itemArray);
        }

        public void SeparateByteOrder(out bool swapWords, out bool swapBytes)
        {
            // WXYZ means W=ByteA, X=ByteB, Y=ByteC, Z=ByteD
            swapWords = (ByteOrder == DeviceByteOrder.CD_AB || ByteOrder == DeviceByteOrder.DC_BA);
            swapBytes = (ByteOrder == DeviceByteOrder.BA_DC || ByteOrder == DeviceByteOrder.DC_BA);
        }

        public void AdoptSeparatedByteOrder(bool swapWords, bool swapBytes)
        {
            ByteOrder = (DeviceByteOrder)((swapWords ? 1 : 0) + (swapBytes ? 2 : 0));
        }

        #endregion

        #region objects

        /// <summary>
        /// False for null (a line that could not be read) and for an identifier already in use.
        /// </summary>
        public bool IsObjectIdentifierAvailable(SimpleModbusObject modbusObject)
        {
            return modbusObject != null && !_Objects.ContainsKey(modbusObject.Identifier);
        }

        /// <summary>
        /// An object hosted by another device is copied, because an object keeps its first device.
        /// Returns the object now held by this device.
        /// </summary>
        public SimpleModbusObject AddObject(SimpleModbusObject modbusObject)
        {
            var result = modbusObject;
            if (modbusObject.HostingDevice != null && modbusObject.HostingDevice != this)
            {
                result = new SimpleModbusObject(this, modbusObject.ObjectType, modbusObject.DataType, modbusObject.Address, modbusObject.ByteOrder, modbusObject.FormulaUse,
                    modbusObject.FormulaFactor, modbusObject.FormulaOffset, modbusObject.CovIncrement, modbusObject.Name, modbusObject.Active, modbusObject.BitPosition, modbusObject.ReadOptimized)
                {
                    SortIndex = modbusObject.SortIndex
                };
            }
            else
            {
                result.UpdateHostingDevice(this);
            }

            _Objects[result.Identifier] = result;
            return result;
        }

        /// <summary>
        /// Adds the objects the server itself provides for this device: the device object with
        /// its online gate.
        /// </summary>
        public void CreateRuntimeObjects()
        {
            var deviceObject = new DeviceObject(this);
            _Objects[deviceObject.Identifier] = deviceObject;
        }

        #endregion

        #region polling and writing

        /// <summary>
        /// Starts the polling timer of an active device, at once when now is set.
        /// </summary>
        public void StartPolling(bool now)
        {
            if (!Active)
            {
                return;
            }

            lock (_PollingLock)
            {
                if (_PollingTimer == null)
                {
                    _PollingTimer = new Timer(OnPollingTimer, null, Timeout.Infinite, Timeout.Infinite);
                }
                _PollingTimer.Change(now ? 0 : PollingInterval, PollingInterval);
            }
        }

        public void StopPolling()
        {
            lock (_PollingLock)
            {
                if (_PollingTimer != null)
                {
                    _PollingTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }
            }
        }

        private void OnPollingTimer(object state)
        {
            // Reading the subscribed objects through the Modbus master is not implemented yet.
        }

        /// <summary>
        /// Writes a value of one of this device's objects to the device. Writing through the
        /// Modbus master is not implemented yet, so every write fails.
        /// </summary>
        internal bool ExecWrite(SimpleModbusObject obj, object value)
        {
            return false;
        }

        /// <summary>
        /// Stops polling for good and releases the objects.
        /// </summary>
        public void Release()
        {
            try
            {
                lock (_PollingLock)
                {
                    if (_PollingTimer != null)
                    {
                        _PollingTimer.Dispose();
                        _PollingTimer = null;
                    }
                }

                foreach (var modbusObject in _Objects.Values)
                {
                    modbusObject.Release();
                }
            }
            catch (Exception ex)
            {
                var tag = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(tag + ex.Message, EventLogEntryType.Error);
            }
        }

        #endregion
    }
}
