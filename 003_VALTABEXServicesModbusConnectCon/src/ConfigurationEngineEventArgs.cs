/*
 * Carries the data for configuration engine events and inherits a settable Cancel flag from
 * CancelEventArgs. Each constructor fills exactly one of the readonly fields and leaves the others
 * at their defaults, so a handler should read only the field that matches the constructor used.
 */
namespace VALTABEX.Services.ModbusConnect.Configurator
{
    using System.ComponentModel;
    using VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine;

    public class ConfigurationEngineEventArgs : CancelEventArgs
    {
        public readonly string ConfigFile;
        public readonly bool IsChanged;
        public readonly SimpleModbusDevice ModbusDevice;
        public readonly SimpleModbusObject ModbusObject;
        public readonly SimpleModbusObject[] ModbusObjects;

        /// <summary>
        /// With this form nothing is set: ConfigFile and the device and object references stay
        /// null, and IsChanged stays false.
        /// </summary>
        public ConfigurationEngineEventArgs()
        {
        }

        public ConfigurationEngineEventArgs(string configFile)
        {
            ConfigFile = configFile;
        }

        public ConfigurationEngineEventArgs(bool isChanged)
        {
            IsChanged = isChanged;
        }

        public ConfigurationEngineEventArgs(SimpleModbusDevice modbusDevice)
        {
            ModbusDevice = modbusDevice;
        }

        public ConfigurationEngineEventArgs(SimpleModbusObject modbusObject)
        {
            ModbusObject = modbusObject;
        }

        public ConfigurationEngineEventArgs(SimpleModbusObject[] modbusObjects)
        {
            ModbusObjects = modbusObjects;
        }
    }
}
