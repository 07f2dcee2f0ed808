/*
 * Represents the hosting device itself as a Modbus object, named after the device and flagged as
 * Valtabex-specific. Its only runtime property is a device-online gate.
 */
using VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine.CustomProperties;
using System;

namespace VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine.CustomObjects
{
    public class DeviceObject : SimpleModbusObject
    {
        public DeviceObject(SimpleModbusDevice hostingDevice)
            : base(hostingDevice, (ModbusObjectType)ValtabexSpecificObjectType.Device, ModbusDataType.Boolean, 0, ObjectByteOrder.AB_CD, FormulaUse.None, 0, 0, 0, hostingDevice.Name, true, 0, true)
        {
            this.IsValtabexSpecific = true;
        }

        internal override void CreateRuntimeProperties()
        {
            // Overwrites any existing entry for this identifier. The new property copies the
            // object's Active flag once, at creation.
            Properties[ModbusPropertyIdentifier.ValtabexDeviceOnline] = new ValtabexDeviceOnlineProperty(this) { Active = Active };
        }
    }
}
