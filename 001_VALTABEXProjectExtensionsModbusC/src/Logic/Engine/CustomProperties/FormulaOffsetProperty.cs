using System;
using System.Diagnostics;
using VALTABEX.Project.Extensions.Connectivity.DAE;

namespace VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine.CustomProperties
{
    #region custom property identified by ModbusPropertyIdentifier.FormulaOffset

    /// <summary>
    /// This class takes ownership of a Modbus property Identified by ModbusPropertyIdentifier.FormulaOffset.
    /// </summary>
    public class FormulaOffsetProperty : SimpleModbusProperty
    {
        /// <summary>
        /// Stores nothing itself; its value lives on the hosting object as FormulaOffset.
        /// </summary>
        public FormulaOffsetProperty(SimpleModbusObject hostingObject)
            : base(hostingObject, ModbusPropertyIdentifier.FormulaOffset)
        {
        }

        public override object Value
        {
            get
            {
                lock (this._ValueLock)
                {
                    return HostingObject.FormulaOffset;
                }
            }
            internal set
            {
                lock (_ValueLock)
                {
                    if (DebugEngine.WantTagAudit(Tag))
                        DebugEngine.CreateLogEntry(String.Format("[Tag] FormulaOffsetProperty.Value[setter]\t{0}\t{1}", this.Tag, value), EventLogEntryType.SuccessAudit);

                    //some tags (entities) have double use: for energy meter (analogue) values and as a bool flag e.g. for event infos (advisory & alarm messages).
                    //Within those cases we may have to deal with the very same value twice in a row what would be sorted out by the following check.

                    bool valueHasChanged = !HostingObject.FormulaOffset.Equals(value);

                    // Throws for unparsable input, leaving the old offset in place and
                    // distributing nothing.
                    HostingObject.FormulaOffset = Convert.ToDouble(value, Tools.NumberFormat);

                    //this way, we have at least the information inside BCC, when this tag has last been updated:
                    TimeStamp = DateTime.UtcNow;

                    bool performValueDistribution;
                    switch (ValueDistribution)
                    {
                        // Both change-based modes distribute only on change.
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
