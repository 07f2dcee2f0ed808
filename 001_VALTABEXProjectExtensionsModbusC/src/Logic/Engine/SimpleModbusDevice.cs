using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text;
using System.Threading;
using BrideNex.Core;
using BrideNex.Master;
using VALTABEX.Project.Extensions.Connectivity.DAE;
using VALTABEX.Project.Extensions.Connectivity.Enums;
using VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine.CustomObjects;
using VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine.Driver;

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
        /// The server runs in evaluation mode when the Modbus library finds no valid licence in Pu
        /// and Ps.
        /// </summary>
        public static bool IsEval
        {
            get
            {
                using (var master = CreateMaster())
                {
                    return !master.IsLicensed;
                }
            }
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

        private Timer _PollingTimer;
        private readonly object _PollingLock = new object();
        /// <summary>
        /// Held by a running tick: a tick that cannot take it returns, and Release waits for it.
        /// </summary>
        private readonly object _TickLock = new object();
        /// <summary>
        /// Set by Release under the tick lock: a tick queued before the timer was disposed returns.
        /// </summary>
        private bool _Released;
        private ModbusMaster _Master;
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
            DeviceType = type;
            Location = location;
            Port = port;
            UnitId = unitId;
            ByteOrder = byteOrder;
            PollingInterval = pollingInterval;
            Name = name;
            Active = active;
            State = ModbusDeviceState.Uncertain;

            // Without the device name the location and unit id identify the device, as the
            // configurator's unitized location does: several units may share one address.
            Tag = TagAddressingScheme.HasFlag(ModbusTagAddressingSchemes.UseDeviceName) ? Name : Location + "#" + UnitId;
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
                var methodName = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(methodName + ex.Message, EventLogEntryType.Error);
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
        /// A new Modbus master with the server's licence user and serial (Pu, Ps), which every
        /// connect of the master checks.
        /// </summary>
        private static ModbusMaster CreateMaster()
        {
            var master = new ModbusMaster();
            master.SetUser(Pu == null ? String.Empty : Pu.ToU());
            master.SetSerial(Ps == null ? String.Empty : Ps.ToU());
            return master;
        }

        /// <summary>
        /// True once an evaluation run is past its limit: the device then no longer communicates.
        /// </summary>
        private static bool EvaluationExpired
        {
            get { return DateTime.Now > Limit && IsEval; }
        }

        /// <summary>
        /// The device's Modbus master, created at first use for the device's location and port.
        /// </summary>
        internal ModbusMaster Master
        {
            get
            {
                lock (_PollingLock)
                {
                    if (_Master == null)
                    {
                        _Master = CreateMaster();
                        _Master.SetConnector_TCP(Location, Port);
                    }
                    return _Master;
                }
            }
        }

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

        /// <summary>
        /// Reads every active object whose value is subscribed. A tick that finds the previous one
        /// still running returns at once, so ticks never overlap.
        /// </summary>
        private void OnPollingTimer(object state)
        {
            if (!Monitor.TryEnter(_TickLock))
            {
                return;
            }

            try
            {
                if (_Released || EvaluationExpired)
                {
                    return;
                }

                // A snapshot, because subscriptions change while the device is polled.
                var valueProperties = _Objects.Values.ToArray()
                    .Where(o => o.Active && !o.IsValtabexSpecific)
                    .Select(o => { SimpleModbusProperty p; o.Properties.TryGetValue(ModbusPropertyIdentifier.Value, out p); return p; })
                    .Where(p => p != null && p.HasSubscribers)
                    .ToArray();

                var connected = true;
                foreach (var valueProperty in valueProperties)
                {
                    if (connected)
                    {
                        connected = ReadObject(valueProperty.HostingObject, valueProperty);
                    }
                    else
                    {
                        // The device cannot be reached: the rest of this tick is not read.
                        valueProperty.Quality = ValueQuality.Bad;
                    }
                }
            }
            catch (Exception ex)
            {
                var methodName = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(methodName + ex.Message, EventLogEntryType.Error);
            }
            finally
            {
                Monitor.Exit(_TickLock);
            }
        }

        /// <summary>
        /// Reads one object and hands its raw value to the value property, which scales, filters
        /// and distributes it. False when the device cannot be reached.
        /// </summary>
        private bool ReadObject(SimpleModbusObject modbusObject, SimpleModbusProperty valueProperty)
        {
            var readResult = Master.Read(CreateReadRequest(modbusObject));
            if (readResult.Quality == OperationResult.eQuality.GOOD)
            {
                State = ModbusDeviceState.Online;
                valueProperty.Value = readResult.FetchValues()[0].Value;
                valueProperty.Quality = ValueQuality.Good;
                return true;
            }

            valueProperty.Quality = ValueQuality.Bad;
            switch (readResult.Quality)
            {
                // No connection (a refused licence opens none): the device is offline.
                case OperationResult.eQuality.BAD_UNKNOWN_ERROR:
                case OperationResult.eQuality.BAD_TIMEOUT:
                case OperationResult.eQuality.BAD_CANNOT_CONNECT_TO_DEVICE:
                case OperationResult.eQuality.BAD_DEVICE_IS_NOT_CONNECTED:
                case OperationResult.eQuality.BAD_LICENSE_ERROR:
                case OperationResult.eQuality.BAD_NO_DATA_IN_ANSWER_AVAILABLE:
                    State = ModbusDeviceState.Offline;
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The read of one value: the function for the object type, its data type, the bit inside
        /// a register and the byte order of the object or, when it follows the device, the device's.
        /// </summary>
        private ReadRequest CreateReadRequest(SimpleModbusObject modbusObject)
        {
            var address = (UInt16)modbusObject.Address;
            var dataType = (eDataType)(int)modbusObject.DataType;
            var bitPosition = (byte)modbusObject.BitPosition;
            ReadRequest request;
            switch (modbusObject.ObjectType)
            {
                case ModbusObjectType.DigitalInput:
                    request = RequestBuilder.ReadRequestBuilder.Create(UnitId, eReadFunction.F02_Read_Discrete_Inputs, address, dataType, 1);
                    break;
                case ModbusObjectType.DigitalOutputCoil:
                    request = RequestBuilder.ReadRequestBuilder.Create(UnitId, eReadFunction.F01_Read_Coils, address, dataType, 1);
                    break;
                case ModbusObjectType.AnalogInputRegister:
                    request = RequestBuilder.ReadRequestBuilder.Create(UnitId, eReadFunction.F04_Read_Input_Register, address, dataType, 1, bitPosition);
                    break;
                default:
                    request = RequestBuilder.ReadRequestBuilder.Create(UnitId, eReadFunction.F03_Read_Holding_Registers, address, dataType, 1, bitPosition);
                    break;
            }
            request.ByteOrder = GetByteOrder(modbusObject);
            return request;
        }

        private eByteOrder GetByteOrder(SimpleModbusObject modbusObject)
        {
            return modbusObject.ByteOrder == ObjectByteOrder.UseDeviceSetting ? (eByteOrder)(int)ByteOrder : (eByteOrder)(int)modbusObject.ByteOrder;
        }

        /// <summary>
        /// Writes a value of one of this device's coils or holding registers (a Boolean with a bit
        /// position in a register sets only that bit). Inputs, inactive objects and an expired
        /// evaluation are refused. True only when the device accepted the write.
        /// </summary>
        internal bool ExecWrite(SimpleModbusObject obj, object value)
        {
            var result = false;
            try
            {
                if (!Active || !obj.Active || EvaluationExpired)
                {
                    return false;
                }

                var address = (UInt16)obj.Address;
                var typedValue = ConvertToDataType(value, obj.DataType);
                OperationResult writeResult;
                switch (obj.ObjectType)
                {
                    case ModbusObjectType.DigitalOutputCoil:
                        var coilRequest = RequestBuilder.WriteRequestBuilder.Create(UnitId, eWriteFunction.F05_Write_Single_Coil, address);
                        coilRequest.SetValues(new bool[] { (bool)typedValue });
                        writeResult = Master.Write(coilRequest);
                        break;

                    case ModbusObjectType.AnalogOutputHoldingRegister:
                        if (obj.DataType == ModbusDataType.Boolean)
                        {
                            // F22 changes the one bit and keeps the others; the bit is placed as the
                            // byte order places it when reading.
                            var bitBytes = OrderBytes(BitConverter.GetBytes((UInt16)(1 << obj.BitPosition)), GetByteOrder(obj));
                            var bit = (UInt16)(bitBytes[0] << 8 | bitBytes[1]);
                            var maskRequest = RequestBuilder.MaskWriteRequestBuilder.Create(UnitId, address, (UInt16)~bit, (bool)typedValue ? bit : (UInt16)0);
                            writeResult = Master.Write(maskRequest);
                        }
                        else
                        {
                            var registerRequest = RequestBuilder.WriteRequestBuilder.Create(UnitId, eWriteFunction.Auto_Write_Register, address);
                            registerRequest.SetValues(ToRegisterBytes(typedValue, GetByteOrder(obj)));
                            writeResult = Master.Write(registerRequest);
                        }
                        break;

                    default:
                        // Discrete inputs and input registers cannot be written.
                        return false;
                }
                result = writeResult.Quality == OperationResult.eQuality.GOOD;
            }
            catch (Exception ex)
            {
                var methodName = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(methodName + ex.Message, EventLogEntryType.Error);
            }
            return result;
        }

        /// <summary>
        /// The value (a string from the client, or a double after the write formula) as the .NET
        /// type of the data type, read with the server's number format.
        /// </summary>
        private static object ConvertToDataType(object value, ModbusDataType dataType)
        {
            var netType = Utilities.ModbusDataTypeToNetType((eDataType)(int)dataType);
            if (netType == typeof(bool) && value is string)
            {
                return ((string)value).ToBoolean();
            }
            return Convert.ChangeType(value, netType, Tools.NumberFormat);
        }

        /// <summary>
        /// The register bytes of a value as they go to the device. A Byte is the first byte of its
        /// register, as a read returns it; a String is padded to whole registers.
        /// </summary>
        private static byte[] ToRegisterBytes(object value, eByteOrder byteOrder)
        {
            byte[] bytes;
            switch (Type.GetTypeCode(value.GetType()))
            {
                case TypeCode.Byte: return new byte[] { (byte)value, 0 };
                case TypeCode.String:
                    bytes = Encoding.ASCII.GetBytes((string)value);
                    Array.Resize(ref bytes, bytes.Length + bytes.Length % 2);
                    return bytes;
                case TypeCode.Int16: bytes = BitConverter.GetBytes((Int16)value); break;
                case TypeCode.UInt16: bytes = BitConverter.GetBytes((UInt16)value); break;
                case TypeCode.Int32: bytes = BitConverter.GetBytes((Int32)value); break;
                case TypeCode.UInt32: bytes = BitConverter.GetBytes((UInt32)value); break;
                case TypeCode.Int64: bytes = BitConverter.GetBytes((Int64)value); break;
                case TypeCode.UInt64: bytes = BitConverter.GetBytes((UInt64)value); break;
                case TypeCode.Single: bytes = BitConverter.GetBytes((Single)value); break;
                default: bytes = BitConverter.GetBytes(Convert.ToDouble(value)); break;
            }
            return OrderBytes(bytes, byteOrder);
        }

        /// <summary>
        /// Turns BitConverter's bytes (least significant first) into the device's order: the
        /// reverse of what BrideNex does on reading, where AB_CD reverses all bytes, CD_AB swaps the
        /// two bytes of each register, BA_DC swaps the registers of each 32 bit half and DC_BA
        /// keeps them.
        /// </summary>
        private static byte[] OrderBytes(byte[] bytes, eByteOrder byteOrder)
        {
            var result = (byte[])bytes.Clone();
            switch (byteOrder)
            {
                case eByteOrder.AB_CD:
                    Array.Reverse(result);
                    break;
                case eByteOrder.CD_AB:
                    for (var i = 0; i + 1 < result.Length; i += 2)
                    {
                        result[i] = bytes[i + 1];
                        result[i + 1] = bytes[i];
                    }
                    break;
                case eByteOrder.BA_DC:
                    for (var i = 0; i + 3 < result.Length; i += 4)
                    {
                        Array.Copy(bytes, i + 2, result, i, 2);
                        Array.Copy(bytes, i, result, i + 2, 2);
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// Stops polling for good, waits for a running tick, releases the objects and closes the
        /// connection.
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

                lock (_TickLock)
                {
                    _Released = true;
                    foreach (var modbusObject in _Objects.Values)
                    {
                        modbusObject.Release();
                    }
                }

                lock (_PollingLock)
                {
                    if (_Master != null)
                    {
                        _Master.Dispose();
                        _Master = null;
                    }
                }
            }
            catch (Exception ex)
            {
                var methodName = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(methodName + ex.Message, EventLogEntryType.Error);
            }
        }

        #endregion
    }
}
