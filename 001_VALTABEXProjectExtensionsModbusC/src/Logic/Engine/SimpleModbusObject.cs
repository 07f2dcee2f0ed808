/*
 * Represents one configured Modbus data point of a hosting device. It is built either from
 * constructor arguments or from a separator-delimited configuration record, and
 * ToConfigurationString writes that record back in the same field order. On construction it
 * settles the data type and the identifier, then binds to the device, which fixes the tag. Helper
 * methods scale raw readings with a factor and offset, reverse that scaling for writes, and decide
 * change-of-value reporting against an absolute threshold. Runtime properties live in a lazily
 * created dictionary that Release tears down together with the device link.
 */
using VALTABEX.Project.Extensions.Connectivity;
using VALTABEX.Project.Extensions.Connectivity.DAE;
using DAE = VALTABEX.Project.Extensions.Connectivity.DAE;
using VALTABEX.Project.Extensions.Connectivity.EventArguments;
using VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine.CustomProperties;
using Newtonsoft.Json;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine
{
    [Serializable]
    public class SimpleModbusObject : SimpleModbusBase
    {
        #region Fields & Properties

        /// <summary>
        /// Backing value for CovIncrement; the setter derives CovAbsolute and CovApplicable from
        /// it, so all three always change together.
        /// </summary>
        private double _CovIncrement;
        private Dictionary<ModbusPropertyIdentifier, SimpleModbusProperty> _Properties;

        [JsonIgnore]
        public SimpleModbusDevice HostingDevice { get; private set; }

        public string Identifier { get; private set; }
        public ModbusObjectType ObjectType { get; set; }
        public ModbusDataType DataType { get; set; }
        public int Address { get; set; }
        public int BitPosition { get; set; }
        public ObjectByteOrder ByteOrder { get; set; }
        public bool ReadOptimized { get; set; }

        public FormulaUse FormulaUse { get; set; }
        internal bool FormulaApplicable { get; private set; }
        public double FormulaFactor { get; set; }
        public double FormulaOffset { get; set; }

        internal bool CovApplicable { get; private set; }
        public double CovIncrement
        {
            get { return _CovIncrement; }
            set
            {
                // For example, -0.5 gives CovAbsolute 0.5 and CovApplicable true, while 0.0 turns
                // change-of-value handling off.
                _CovIncrement = value;
                CovAbsolute = Math.Abs(_CovIncrement);
                CovApplicable = (_CovIncrement != 0.0);
            }
        }
        private double CovAbsolute { get; set; }

        // Indicates if an object is not a Modbus standard, but a VALTABEX specific object
        public bool IsValtabexSpecific { get; protected set; }

        public Dictionary<ModbusPropertyIdentifier, SimpleModbusProperty> Properties
        {
            get
            {
                // Created on first access, so the getter never returns null; after Release has
                // nulled the field, the next access starts a new empty dictionary.
                if (_Properties == null) { _Properties = new Dictionary<ModbusPropertyIdentifier, SimpleModbusProperty>(); }
                return _Properties;
            }
        }
        /// <summary>
        /// True when at least one property reports subscribers; an empty dictionary gives false.
        /// </summary>
        public bool HasSubscribedProperties { get { return (from p in Properties.Values where p.HasSubscribers select p).Count() > 0; } }
        #endregion

        public SimpleModbusObject(
            SimpleModbusDevice hostingDevice,
            ModbusObjectType objectType,
            ModbusDataType dataType,
            int address,
            ObjectByteOrder byteOrder,
            FormulaUse formulaUse,
            double formulaFactor,
            double formulaOffset,
            double covIncrement,
            string name,
            bool active,
            int bitPosition,
            bool readOptimized)
        {
            // Data point configuration items
            ObjectType = objectType;
            // Coils and discrete inputs are forced to Boolean, so the dataType argument is ignored
            // for them.
            if (ObjectType == ModbusObjectType.DigitalInput || ObjectType == ModbusObjectType.DigitalOutputCoil)
            {
                DataType = ModbusDataType.Boolean;
            }
            else
            {
                DataType = dataType;
            }
            Address = address;
            ByteOrder = byteOrder;
            FormulaUse = formulaUse;
            FormulaFactor = formulaFactor;
            FormulaOffset = formulaOffset;
            CovIncrement = covIncrement;

            // Only the two register types get FormulaApplicable; for all others it keeps its
            // default of false, and CreateRuntimeProperties then skips the formula properties.
            if (objectType == ModbusObjectType.AnalogInputRegister || objectType == ModbusObjectType.AnalogOutputHoldingRegister)
            {
                FormulaApplicable = true;
            }

            // The enum name is followed by the address, so a DigitalInput at address 12 with bit
            // position 3 ends up as "DigitalInput12.3".
            Identifier = ObjectType.ToString() + Address.ToString();
            // DataType is tested, so a coil or discrete input gets the bit suffix whatever type
            // was configured for it.
            if (DataType == ModbusDataType.Boolean)
            {
                Identifier += "." + bitPosition.ToString();
            }

            // Name must be set before UpdateHostingDevice runs below, because the tag may be built
            // from it.
            Name = string.IsNullOrEmpty(name) ? Identifier : name; // Without an object's name propagated by DAE, it cannot register itself at the given device
            Active = active; // The runtime property "IsActive" will be false unless the device getting the object assigned is not actually ready
            BitPosition = bitPosition;
            ReadOptimized = readOptimized;

            // A null device leaves the object unbound; a device can be supplied later through
            // UpdateHostingDevice.
            if (hostingDevice != null)
            {
                UpdateHostingDevice(hostingDevice);
            }
        }

        public void UpdateHostingDevice(SimpleModbusDevice hostingDevice)
        {
            // Only the first device is taken; later calls are ignored until Release clears
            // HostingDevice.
            if (HostingDevice == null)
            {
                HostingDevice = hostingDevice;
                // The tag joins the device tag with the object's Name or its Identifier, chosen by
                // the UseObjectName flag, e.g. "DeviceTag|DigitalInput12.3".
                Tag = string.Format("{0}|{1}", HostingDevice.Tag, TagAddressingScheme.HasFlag(ModbusTagAddressingSchemes.UseObjectName) ? Name : Identifier);
            }
        }

        /// <summary>
        /// Expects at least nine fields in the order ToConfigurationString writes them; any parse
        /// error or a missing required field is logged and yields null instead of throwing.
        /// </summary>
        public static SimpleModbusObject FromConfigurationString(SimpleModbusDevice hostingDevice, string configuration, char separator = '\t')
        {
            SimpleModbusObject result = null;

            try
            {
                Int32 i;
                var configurationArray = configuration.Split(separator);
                // Enum fields accept either the numeric value or the member name, so both written
                // and hand-edited records load.
                var objectType = int.TryParse(configurationArray[0], out i) ? (ModbusObjectType)i : (ModbusObjectType)Enum.Parse(typeof(ModbusObjectType), configurationArray[0]);
                var dataType = int.TryParse(configurationArray[1], out i) ? (ModbusDataType)i : (ModbusDataType)Enum.Parse(typeof(ModbusDataType), configurationArray[1]);
                var address = int.Parse(configurationArray[2]);
                var byteOrder = int.TryParse(configurationArray[3], out i) ? (ObjectByteOrder)i : (ObjectByteOrder)Enum.Parse(typeof(ObjectByteOrder), configurationArray[3]);
                var formulaUse = int.TryParse(configurationArray[4], out i) ? (FormulaUse)i : (FormulaUse)Enum.Parse(typeof(FormulaUse), configurationArray[4]);
                var formulaFactor = double.Parse(configurationArray[5], DAE.Tools.NumberFormat);
                var formulaOffset = double.Parse(configurationArray[6], DAE.Tools.NumberFormat);
                var covIncrement = double.Parse(configurationArray[7], DAE.Tools.NumberFormat);
                var name = configurationArray[8];
                // Fields 9 to 11 are optional and default to active, bit position 0 and
                // read-optimized.
                var active = (configurationArray.Length > 9) ? configurationArray[9].ToBoolean() : true;
                var bitPosition = (configurationArray.Length > 10) ? int.Parse(configurationArray[10]) : 0;
                var readOptimized = (configurationArray.Length > 11) ? configurationArray[11].ToBoolean() : true;

                result = new SimpleModbusObject(hostingDevice, objectType, dataType, address, byteOrder, formulaUse, formulaFactor, formulaOffset, covIncrement, name, active, bitPosition, readOptimized);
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
            // Enums are written as integers and numbers with DAE.Tools.NumberFormat, matching what
            // FromConfigurationString parses back.
            var itemArray = new string[]
            {
                ((int)ObjectType).ToString(),
                ((int)DataType).ToString(),
                Address.ToString(),
                ((int)ByteOrder).ToString(),
                ((int)FormulaUse).ToString(),
                FormulaFactor.ToString(DAE.Tools.NumberFormat),
                FormulaOffset.ToString(DAE.Tools.NumberFormat),
                CovIncrement.ToString(DAE.Tools.NumberFormat),
                Name,
                this.Active.ToNumericLiteral(),
                this.BitPosition.ToString(),
                this.ReadOptimized.ToNumericLiteral()
            };
            var result = string.Join(separator.ToString(), itemArray);
            return result;
        }

        internal virtual void CreateRuntimeProperties()
        {
            // Always required property, even if the device is not active; therefore, the default ValueProperty gets overwritten
            Properties[ModbusPropertyIdentifier.Value] = new ObjectValueProperty(this) { Active = Active };

            // Command options as call be executed at this object's DAElement
            if (FormulaApplicable)
            {
                // The formula properties are added only for register types; they take the object's
                // Active state.
                Properties[ModbusPropertyIdentifier.FormulaFactor] = new FormulaFactorProperty(this) { Active = Active };
                Properties[ModbusPropertyIdentifier.FormulaOffset] = new FormulaOffsetProperty(this) { Active = Active };
            }

            if (CovApplicable)
            {
                // The change-of-value property exists only when the increment is nonzero.
                Properties[ModbusPropertyIdentifier.CovIncrement] = new CovIncrementProperty(this) { Active = Active };
            }
        }

        internal object ApplyFormulaReading(object value)
        {
            object result = value;
            try
            {
                // A null value passes through unchanged; a conversion failure is logged and the
                // original value is returned.
                if (value != null)
                {
                    var original = Convert.ToDouble(value, DAE.Tools.NumberFormat);
                    // Not more than 5 digits, otherwise anything above the value virtually gets simply omitted during reading
                    result = Math.Round(FormulaFactor * original + FormulaOffset, 5);
                }
            }
            catch (Exception ex)
            {
                var methodName = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(methodName + ex.Message, EventLogEntryType.Error);
            }

            return result;
        }
        internal object ApplyFormulaWriting(object value)
        {
            object result = value;
            try
            {
                if (value != null)
                {
                    var original = Convert.ToDouble(value, DAE.Tools.NumberFormat);
                    // This reverses the reading formula: with factor 0.1 and offset 2, 14.3
                    // becomes (14.3-2)/0.1 = 123.
                    result = (original - FormulaOffset) / FormulaFactor;
                }
            }
            catch (Exception ex)
            {
                var methodName = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(methodName + ex.Message, EventLogEntryType.Error);
            }

            return result;
        }

        internal bool ApplyCovCheck(object oldValue, object newValue)
        {
            Boolean result = false;

            try
            {
                if (oldValue != null && newValue != null)
                {
                    var valueOld = Convert.ToDouble(oldValue, DAE.Tools.NumberFormat);
                    var valueNew = Convert.ToDouble(newValue, DAE.Tools.NumberFormat);
                    // With an increment of 0.5, a move from 10.0 to 10.4 is not reported but 10.5
                    // is; with CovAbsolute 0, even an unchanged value passes, since 0 >= 0.
                    result = Math.Abs(valueNew - valueOld) >= CovAbsolute;
                }
                else
                {
                    // Reached only when at least one value is null; object comparison then gives
                    // true unless both are null.
                    result = oldValue != newValue;
                }
            }
            catch (Exception ex)
            {
                var methodName = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(methodName + ex.Message, EventLogEntryType.Error);
            }

            // If either value fails to convert to double, the error is logged and false is
            // returned.
            return result;
        }

        public void SeparateByteOrder(out bool swapWords, out bool swapBytes)
        {
            // WXYZ means W=ByteA, X=ByteB, Y=ByteC, Z=ByteD
            swapWords = (ByteOrder == ObjectByteOrder.CD_AB || ByteOrder == ObjectByteOrder.DC_BA);
            swapBytes = (ByteOrder == ObjectByteOrder.BA_DC || ByteOrder == ObjectByteOrder.DC_BA);
        }

        public void AdoptSeparatedByteOrder(bool swapWords, bool swapBytes)
        {
            // The flags are summed to 0 to 3 and cast by numeric value, so swapWords alone gives
            // 1, swapBytes alone 2, and both 3.
            var enumValue = (swapWords ? 1 : 0) + (swapBytes ? 2 : 0);
            // WXYZ means W=ByteA, X=ByteB, Y=ByteC, Z=ByteD
            ByteOrder = (ObjectByteOrder)enumValue;
        }

        public void Release()
        {
            try
            {
                // Each property is released before the dictionary is cleared and dropped; a later
                // Properties access starts a new empty dictionary.
                if (_Properties != null)
                {
                    foreach (var property in _Properties.Values)
                    {
                        property.Release();
                    }
                    _Properties.Clear();
                    _Properties = null;
                }
                // Clearing the device lets a later UpdateHostingDevice call bind the object again.
                this.HostingDevice = null;
            }
            catch (Exception ex)
            {
                var methodName = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(methodName + ex.Message, EventLogEntryType.Error);
            }
        }
    }
}
