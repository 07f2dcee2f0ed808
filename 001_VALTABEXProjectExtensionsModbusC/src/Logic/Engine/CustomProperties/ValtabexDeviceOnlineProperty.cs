namespace VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine.CustomProperties
{
    #region custom property identified by ModbusPropertyIdentifier.ValtabexDeviceOnline

    /// <summary>
    /// This class takes ownership of a Modbus property Identified by ModbusPropertyIdentifier.ValtabexDeviceOnline.
    /// This property does not directly wrap a Modbus value but serves rather as a gate for other Modbus reading operations.
    /// Every such reading operation requires verification of its registration behind the state of this ValtabexDeviceOnlineProperty.
    /// </summary>
    public class ValtabexDeviceOnlineProperty : SimpleModbusProperty
    {
        public ValtabexDeviceOnlineProperty(SimpleModbusObject hostingObject)
            : base(hostingObject, ModbusPropertyIdentifier.ValtabexDeviceOnline)
        {
        }

        /// <summary>
        /// Reads always return a fixed marker string and writes are ignored, so this property never
        /// distributes or reports a value change.
        /// </summary>
        public override object Value
        {
            get
            {
                lock (this._ValueLock)
                {
                    //Do not change here to this.HostingObject.HostingDevice.State,
                    //because changing this method to read the actual device state is not the intent for this method.
                    return "ModbusPropertyIdentifier.ValtabexDeviceOnline";
                }
            }
            internal set
            {
                lock (_ValueLock)
                {
                    //intentionally left empty to avoid setting or changing values of this property
                }
            }
        }
    }
    #endregion
}
