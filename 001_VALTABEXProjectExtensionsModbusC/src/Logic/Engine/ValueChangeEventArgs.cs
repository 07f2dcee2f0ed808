using System;
using System.Collections.Generic;

using VALTABEX.Project.Extensions.Connectivity.AgentBase;

namespace VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine
{
    /// <summary>
    /// Reports changed values for one device.
    /// </summary>
    public delegate void ValueChangeEvent(object sender, ValueChangeEventArgs e);

    
    public class ValueChangeEventArgs : EventArgs
    {
        public string DeviceId { get; private set; }
        public IEnumerable<ValtabexAgentTagInfo> ChangedValues { get; private set; }

        /// <summary>
        /// zDeviceId names the device whose values are in zChangedValues; the sequence is stored as
        /// given.
        /// </summary>
        public ValueChangeEventArgs(string zDeviceId, IEnumerable<ValtabexAgentTagInfo> zChangedValues)
        {
            DeviceId = zDeviceId;
            ChangedValues = zChangedValues;
        }
    }

}
