using System;
using System.Diagnostics;
using VALTABEX.Project.Extensions.Connectivity.DAE;

namespace VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine.CustomProperties
{
    #region custom property identified by ModbusPropertyIdentifier.CovIncrement

    /// <summary>
    /// This class takes ownership of a Modbus property Identified by ModbusPropertyIdentifier.CovIncrement.
    /// This property holds the individual cov-threshold for a covable Modbus object, hence may be anything between 0 and a deadband/dead-increment value configured per object.
    /// </summary>
    public class CovIncrementProperty : SimpleModbusProperty
    {
        /// <summary>
        /// Stores nothing itself; its value lives on the hosting object as CovIncrement.
        /// </summary>
        public CovIncrementProperty(SimpleModbusObject hostingObject)
            : base(hostingObject, ModbusPropertyIdentifier.CovIncrement)
        {
        }

        public override object Value
        {
            get
            {
                lock (_ValueLock)
                {
                    return HostingObject.CovIncrement;
                }
            }
            internal set
            {
                lock (_ValueLock)
                {
                    if (DebugEngine.WantTagAudit(Tag))
                        DebugEngine.CreateLogEntry(String.Format("[Tag] CovIncrementProperty.Value[setter]\t{0}\t{1}", this.Tag, value), EventLogEntryType.SuccessAudit);

                    //some tags (entities) have double use: for energy meter (analogue) values and as a bool flag e.g. for event infos (advisory & alarm messages).
                    //Within those cases we may have to deal with the very same value twice in a row what would be sorted out by the following check.

                    bool valueHasChanged = !HostingObject.CovIncrement.Equals(value);

                    // Throws for text that the tool's number format cannot parse, leaving the old
                    // increment in place.
                    HostingObject.CovIncrement = Convert.ToDouble(value, Tools.NumberFormat);

                    //this way, we have at least the information inside BCC, when this tag has last been updated:
                    TimeStamp = DateTime.UtcNow;

                    bool performValueDistribution;
                    switch (ValueDistribution)
                    {
                        // Both change-based modes distribute only on change; there is no
                        // always-distribute case for this property.
                        case ValueDistributionKind.ChangesAndValuePropertyUpdates:
                        case ValueDistributionKind.ChangesOnly:
                            performValueDistribution = valueHasChanged;
                            break;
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
                    if (performValueDistribution == true)
                    {
                        DistributeValue();
                    }
                }
            }
        }
    }
    #endregion
}
