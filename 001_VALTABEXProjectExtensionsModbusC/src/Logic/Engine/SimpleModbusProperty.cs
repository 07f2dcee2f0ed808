using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;
using VALTABEX.Project.Extensions.Connectivity.DAE;
using VALTABEX.Project.Extensions.Connectivity.Enums;
using VALTABEX.Project.Extensions.Connectivity.Interfaces;
using Newtonsoft.Json;

namespace VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine
{
    #region simple base property object

    /// <summary>
    /// This class describes a property of a Modbus object by sub ordinating its data under a property.
    /// </summary>
    public class SimpleModbusProperty : SimpleModbusBase
    {
        #region event declarations

        /// <summary>
        /// This event is triggered when a client initiates a subscription to this property.
        /// No handler in the server subscribes to it.
        /// </summary>
        public event SubscribeEvent OnSubscribe;

        /// <summary>
        /// Helper method responsible for triggering the <see cref="OnSubscribe"/> event
        /// </summary>
        /// <param name="clientLocation"></param>
        /// <param name="isSubscribed"></param>
        protected void RaiseOnSubscribe(string clientLocation, bool isSubscribed)
        {
            // The handler is copied to a local first so a concurrent unsubscribe between the null
            // check and the call cannot cause a null reference.
            var handler = OnSubscribe;

            if (handler != null)
                handler(this, new SubscribeEventArgs(Tag, clientLocation, isSubscribed));
        }

        /// <summary>
        /// This event is triggered when a property value has changed.
        /// </summary>
        public event ValueChangeEvent OnValueChange;

        /// <summary>
        /// Helper method responsible for triggering the <see cref="OnValueChange"/> event.
        /// No subscription will be needed for this event to happen.
        /// </summary>
        /// <param name="value"></param>
        protected void RaiseOnValueChange(object value)
        {
            // Copied to a local for the same reason as in RaiseOnSubscribe; raised whether or not
            // anyone has subscribed to the property.
            var handler = OnValueChange;

            if (handler != null)
                handler(this, new ValueChangeEventArgs(Tag, value));
        }

        public event ValueDistributionEvent OnValueDistribution;

        /// <summary>
        /// Raised from DistributeValue only, so it fires only while DistributeValueChanges is true.
        /// </summary>
        protected void RaiseOnValueDistribution(object value)
        {
            var handler = OnValueDistribution;

            if (handler != null)
                handler(this, new ValueDistributionEventArgs(Tag, value));
        }
        #endregion

        #region static (per type of ModbusDevice) implementation

        /// <summary>
        /// Filled once per process in the static constructor; the instance constructor looks names
        /// up here, so every enum member has an entry.
        /// </summary>
        private static readonly Dictionary<ModbusPropertyIdentifier, string> _HyphenatedNames = new Dictionary<ModbusPropertyIdentifier, string>();

        /// <summary>
        /// Turns a lower/upper letter pair into lower, hyphen, lower; for example "tB" becomes
        /// "t-b".
        /// </summary>
        private static MatchEvaluator HyphenationEvaluator = new MatchEvaluator(match => String.Concat(match.ToString()[0], '-', Char.ToLower(match.ToString()[1])));

        /// <summary>
        /// Empty means bad-quality values are returned as stored; any non-empty text replaces them
        /// on read.
        /// </summary>
        internal static string BadValueReplacementString = String.Empty;

        internal static ValueDistributionKind ValueDistribution = ValueDistributionKind.ChangesAndValuePropertyUpdates;

        /// <summary>
        /// Builds the hyphenated names, for example FormulaFactor becomes "formulaFactor" and then
        /// "formula-factor".
        /// </summary>
        static SimpleModbusProperty()
        {
            foreach (ModbusPropertyIdentifier type in Enum.GetValues(typeof(ModbusPropertyIdentifier)))
            {
                string plain = type.ToString();
                string asCamelCase = String.Concat(plain[0].ToString().ToLower(), plain.Substring(1));
                // The pattern needs one character before the capital, so the first letter is never
                // prefixed with a hyphen.
                _HyphenatedNames[type] = Regex.Replace(
                    asCamelCase,
                    ".[A-Z]",
                    HyphenationEvaluator);
            }
        }

        /// <summary>
        /// These settings are static, so they apply to every property of every device at once; a
        /// failure is only logged and earlier values stay.
        /// </summary>
        public static void SetUpStaticBehaviour(ExtensionSettings settings)
        {
            try
            {
                BadValueReplacementString = settings.BadValueReplacementString;
                ValueDistribution = settings.ValueDistribution;
            }
            catch (Exception ex)
            {
                string methodName = String.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(methodName + ex.Message, EventLogEntryType.Error);
            }
        }

        #endregion

        #region internal instance properties and behaviour

        /// <summary>
        /// Guards the stored value and the write timestamp; subclasses lock on it in their Value
        /// overrides too.
        /// </summary>
        protected readonly object _ValueLock = new object();

        private ValueQuality _Quality = ValueQuality.Good;
        protected object _Value;
        /// <summary>
        /// Writes closer together than this many milliseconds are refused by WriteValue.
        /// </summary>
        protected readonly int _MinWriteLatency = 250;
        /// <summary>
        /// Starting at construction time means a write in the first 250 ms after creation is
        /// refused.
        /// </summary>
        protected DateTime _LastWrite = DateTime.UtcNow;

        public SimpleModbusProperty(SimpleModbusObject hostingObject, ModbusPropertyIdentifier propertyIdentifier)
        {
            PropertyIdentifier = propertyIdentifier;

            // Tag is built from Name below, so this scheme also decides the tag text subscribers
            // address.
            Name = TagAddressingScheme.HasFlag(ModbusTagAddressingSchemes.UseHyphenatedPropertyName) ?
                _HyphenatedNames[PropertyIdentifier] :
                PropertyIdentifier.ToString();

            TimeStamp = DateTime.UtcNow;
            DistributeValueChanges = false;
            ReadDurability = TimeSpan.FromSeconds(1);

            if (hostingObject != null)
                UpdateHostingObject(hostingObject);
        }

        /// <summary>
        /// Only the first hosting object is kept; later calls are ignored until Release clears it.
        /// </summary>
        public void UpdateHostingObject(SimpleModbusObject hostingObject)
        {
            if (HostingObject == null)
            {
                HostingObject = hostingObject;

                // For example host tag "Dev|Obj" and name "value" give "Dev|Obj|value".
                Tag = String.Format("{0}|{1}", HostingObject.Tag, Name);
            }
        }

        /// <summary>
        /// Returns null when parsing fails; only the first field is read, either as a number or as
        /// an enum name.
        /// </summary>
        public static SimpleModbusProperty FromConfigurationString(SimpleModbusObject hostingObject, string configuration, char separator = '\t')
        {
            SimpleModbusProperty property = null;

            try
            {
                int propertyIdentifier;
                String[] splitArray = configuration.Split(separator);
                // A numeric field is cast without range checking, so an undefined number still
                // yields an identifier; the dictionary lookup for hyphenated names would then
                // throw and be logged.
                ModbusPropertyIdentifier identifier = Int32.TryParse(splitArray[0], out propertyIdentifier) ? (ModbusPropertyIdentifier)propertyIdentifier : (ModbusPropertyIdentifier)Enum.Parse(typeof(ModbusPropertyIdentifier), splitArray[0]);

                property = new SimpleModbusProperty(hostingObject, identifier);
            }
            catch (Exception ex)
            {
                string methodName = String.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(methodName + ex.Message, EventLogEntryType.Error);
            }

            return property;
        }

        public override string ToConfigurationString(char separator = '\t')
        {
            // Written as the numeric enum value, which FromConfigurationString parses back with
            // its Int32 branch.
            string[] configArray = new string[1] { ((int)PropertyIdentifier).ToString() };
            return String.Join(separator.ToString(), configArray);
        }

        //----------------------------------------------

        [JsonIgnore]
        public SimpleModbusObject HostingObject { get; private set; }
        public ModbusPropertyIdentifier PropertyIdentifier { get; private set; }


        private List<String> _SubscriberLocations;
        /// <summary>
        /// Created lazily so that after Release it can be read again as an empty list.
        /// </summary>
        public List<String> SubscriberLocations
        {
            get
            {
                if (_SubscriberLocations == null)
                {
                    _SubscriberLocations = new List<String>();
                }
                return _SubscriberLocations;
            }
        }

        public bool HasSubscribers
        {
            get
            {
                return this.SubscriberLocations.Count > 0;
            }
        }

        public DateTime TimeStamp { get; protected set; }
        public bool DistributeValueChanges { get; set; }

        private Dictionary<String, IValueDistributor> _ValueDistributors;
        public Dictionary<String, IValueDistributor> ValueDistributors
        {
            get
            {
                if (_ValueDistributors == null)
                {
                    _ValueDistributors = new Dictionary<string, IValueDistributor>();
                }
                return _ValueDistributors;
            }
        }

        //----------------------------------------------

        public DateTime LastRead { get; private set; }
        public TimeSpan ReadDurability { get; private set; }


        //----------------------------------------------

        //This property might contain additional logic altering passed or returned data before it gets stored inside this.value.
        //Due to the nature of modbus generic enough to be overridden by similar but not equal classes, e.g. class Bit
        public virtual object Value
        {
            get
            {
                // A bad quality with a replacement string hides the stored value only on read; the
                // stored value stays unchanged.
                lock (_ValueLock)
                {
                    //keep in mind, that although we are offering BadValueReplacementString here, we still keep bad values stored in this.value.
                    //If bad values should get cleared (upon receiving or when writing) in internal this.value, that logic would need to be included here.
                    if (Quality == ValueQuality.Bad && !String.IsNullOrEmpty(BadValueReplacementString))
                    {
                        return BadValueReplacementString;
                    }

                    return this._Value;
                }
            }

            //this is pretty important in Modbus (yet not in BACnet), because we need to use this.WriteValue(object)
            //to initiate a write cycle and a store or get(read) from value does not initiate such cycle, hence also no version validation and BCO OnValueChange events
            internal set
            {
                // Only internal code sets this; it stores without triggering a device write, which
                // goes through WriteValue.
                lock (_ValueLock)
                {
                    if (DebugEngine.WantTagAudit(Tag))
                        DebugEngine.CreateLogEntry(String.Format("[Tag] SimpleModbusProperty.Value[setter]\t{0}\t{1}", this.Tag, value), EventLogEntryType.SuccessAudit);

                    //some tags (entities) have double use: for energy meter (analogue) values and as a bool flag e.g. for event infos (advisory & alarm messages).
                    //Within those cases we may have to deal with the very same value twice in a row what would be sorted out by the following check.

                    bool valueHasChanged = !(this._Value == null ?
                        value == null :
                        this._Value.Equals(value));

                    this._Value = value;

                    //this way, we have at least the information inside BCC, when this tag has last been updated:
                    TimeStamp = DateTime.UtcNow;

                    bool performValueDistribution;
                    switch (ValueDistribution)
                    {
                        case ValueDistributionKind.ChangesAndValuePropertyUpdates:
                            // The Value property is always distributed under this mode, even if
                            // nothing changed.
                            performValueDistribution = valueHasChanged || this.PropertyIdentifier == ModbusPropertyIdentifier.Value;
                            break;

                        case ValueDistributionKind.ChangesOnly:
                            performValueDistribution = valueHasChanged;
                            break;

                        // An unknown mode falls through to distributing every update.
                        default:
                        case ValueDistributionKind.EveryUpdate:
                            performValueDistribution = true;
                            break;
                    }

                    //it is essential to use a condition controlled distribution
                    //because BAC Client requestors will only receive messages through BCO
                    //if an object/property/value or a value.property relation update distribution is performed
                    //so nothing is sent back to the BCC if this does not happen first
                    //this also helps to avoid multiple calls due to multiple identical entries
                    //which may happen if the table does not get cleared properly before new entries arrive
                    if (performValueDistribution)
                    {
                        this.DistributeValue();
                    }
                }
            }
        }

        public ValueQuality Quality
        {
            get
            {
                return this._Quality;
            }

            // Distribution happens only on a change back to Good while the device is online, so a
            // recovered value is pushed out; changes to Bad are not distributed here.
            set
            {
                bool valueHasChanged = this._Quality != value;

                this._Quality = value;

                // Requires HostingObject and its device to be set; after Release this throws.
                if (valueHasChanged && this._Quality == ValueQuality.Good && this.HostingObject.HostingDevice.State == ModbusDeviceState.Online)
                {
                    this.DistributeValue();
                }
            }
        }

        /// <summary>
        /// Returns an empty string if formatting fails, for example when Value is null.
        /// </summary>
        public string AssembleValueString(string senderIp)
        {
            string covNotification = string.Empty;

            try
            {
                covNotification = string.Format(
                    "0|~°{0}|~°{1}|#°{2}|#°{3}|#°{4}|#°{5}",
                    senderIp,
                    Tag,
                    Value.ToString(),
                    Tools.TimeToSecSince1904(TimeStamp),
                    (int)Quality,
                    2 // the same for every object, ValtabexSpecific ones included
                    );
            }
            catch (Exception ex)
            {
                string methodName = String.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(methodName + ex.Message, EventLogEntryType.Error);
            }

            return covNotification;
        }

        /// <summary>
        /// Does nothing unless DistributeValueChanges is true, which the constructor leaves false.
        /// </summary>
        protected void DistributeValue()
        {
            if (DebugEngine.WantTagAudit(Tag))
                DebugEngine.CreateLogEntry(String.Format("[Tag] SimpleModbusProperty.DistributeValue\t{0}\t{1}", this.Tag, this.Value), EventLogEntryType.SuccessAudit);

            if (DistributeValueChanges == true)
            {
                RaiseOnValueDistribution(this.Value);

                foreach (IValueDistributor valueDistributor in ValueDistributors.Values)
                {
                    valueDistributor.DispatchValueAsync(this.SubscriberLocations, Tag, Value, TimeStamp, Quality);
                }
            }
        }

        internal virtual bool WriteValue(object value)
        {
            lock (this._ValueLock)
            {
                // Refused writes return false without touching the value or the timestamp.
                if ((DateTime.UtcNow - this._LastWrite).TotalMilliseconds < this._MinWriteLatency)
                {
                    return false;
                }

                // The timestamp is only advanced after a successful store, under the same lock.
                this.Value = value;

                this._LastWrite = DateTime.UtcNow;
                return true;
            }
        }

        //This method "tells" the internal of the property class that the hosting Modbus object is being removed, therefore we have a "flag" to clean up gracefully especially if logfiles are enabled
        public void Release()
        {
            try
            {
                if (_SubscriberLocations != null)
                {
                    _SubscriberLocations.Clear();
                    _SubscriberLocations = null;
                }

                if (_ValueDistributors != null)
                {
                    _ValueDistributors.Clear();
                    _ValueDistributors = null;
                }

                HostingObject = null;
            }
            catch (Exception ex)
            {
                string methodName = String.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(methodName + ex.Message, EventLogEntryType.Error);
            }
        }

        #endregion
    }
    #endregion
}
