using System;
using System.Diagnostics;
using VALTABEX.Project.Extensions.Connectivity.DAE;
using VALTABEX.Project.Extensions.Connectivity.Enums;

namespace VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine.CustomProperties
{
    #region custom property identified by ModbusPropertyIdentifier.Value

    /// <summary>
    /// This class takes ownership of a Modbus property Identified by ModbusPropertyIdentifier.Value.
    /// This property has two purposes:
    /// 1. This property declares the address and datatype of a Modbus value held by its hosting object.
    /// 2. This property is the single source of the values it declares.
    /// </summary>
    public class ObjectValueProperty : SimpleModbusProperty
    {
        /// <summary>
        /// The last value that passed the change-of-value check, used as its reference; it moves
        /// only when a value is let through.
        /// </summary>
        private object _LastValue;

        public ObjectValueProperty(SimpleModbusObject hostingObject)
            : base(hostingObject, ModbusPropertyIdentifier.Value)
        {
        }

        /// <summary>
        /// The stored value is raw; the reading formula is applied on every read when enabled.
        /// </summary>
        public override object Value
        {
            get
            {
                lock (this._ValueLock)
                {
                    //keep in mind, that although we are offering BadValueReplacementString here, we still keep bad values stored in this.value.
                    //If bad values should get cleared (upon receiving or when writing) in internal this.value, that logic would need to be included here.
                    if (Quality == ValueQuality.Bad && !String.IsNullOrEmpty(SimpleModbusProperty.BadValueReplacementString))
                    {
                        return SimpleModbusProperty.BadValueReplacementString;
                    }

                    return (HostingObject.FormulaApplicable && HostingObject.FormulaUse.IncludesRead()) ?
                        HostingObject.ApplyFormulaReading(this._Value) :
                        this._Value;
                }
            }
            internal set
            {
                lock (_ValueLock)
                {
                    if (DebugEngine.WantTagAudit(Tag))
                        DebugEngine.CreateLogEntry(String.Format("[Tag] ObjectValueProperty.Value[setter]\t{0}\t{1}", this.Tag, value), EventLogEntryType.SuccessAudit);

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
                            // Under this mode the Value property always distributes, matching the
                            // base rule.
                            performValueDistribution = true;
                            break;

                        case ValueDistributionKind.ChangesOnly:
                            performValueDistribution = valueHasChanged;
                            break;

                        default:
                        case ValueDistributionKind.EveryUpdate:
                            performValueDistribution = true;
                            break;
                    }

                    // The change-of-value check can only suppress distribution, never force it.
                    if (HostingObject.CovApplicable == true)
                    {
                        if (HostingObject.ApplyCovCheck(this._LastValue, this._Value))
                        {
                            this._LastValue = this._Value;
                        }
                        else
                        {
                            performValueDistribution = false;
                        }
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

                    // Value change events are raised for every real change, even when distribution
                    // was suppressed by mode or threshold.
                    if (valueHasChanged)
                    {
                        this.RaiseOnValueChange(this._Value);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the base version the lock covers only the latency check, not the device write.
        /// </summary>
        internal override bool WriteValue(object value)
        {
            lock (this._ValueLock)
            {
                if ((DateTime.UtcNow - this._LastWrite).TotalMilliseconds < this._MinWriteLatency)
                {
                    return false;
                }

                // The timestamp advances before the device write, so a failed write still blocks the
                // next one for 250 ms.
                _LastWrite = DateTime.UtcNow;
            }

            // The formula is applied to the outgoing value before the device write, not to the
            // stored value.
            if (this.HostingObject.FormulaApplicable && HostingObject.FormulaUse.IncludesWrite())
            {
                //Here, we expect the value to be written to be yet-to-optimize (scaling, factoring, scale-shifting).
                //After applying the tags floating point formula here thereafter, the object specific internal write method will have to write masked values.
                //All internal write methods have to perform an object specific typecast to long first before they can apply further bitwise shift or logic operations.
                //This is the only sequence, the Modbus specificationt allows.
                value = this.HostingObject.ApplyFormulaWriting(value);
            }

            //the device class will invoke an object specific internal write method 
            return this.HostingObject.HostingDevice.ExecWrite(this.HostingObject, value);
        }
    }
    #endregion
}
