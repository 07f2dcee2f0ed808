/*
 * Abstract contract for storing a device map keyed by string. Callers run Initialize first, then
 * Save, Load or Clear on the configured store.
 */
using System;
using System.Collections.Concurrent;
using VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine;
using VALTABEX.Project.Extensions.Connectivity.Storage;

namespace VALTABEX.Project.Extensions.ModbusConnect.Storage
{
    public abstract class ModbusConfigurationBase :
        IConfigurationStore<ConcurrentDictionary<String, SimpleModbusDevice>>
    {
        /// <summary>
        /// The setup arguments are untyped; each subclass defines their order and meaning.
        /// </summary>
        public abstract bool Initialize(params object[] setup);
        public abstract bool Clear();
        public abstract bool Save(ConcurrentDictionary<string, SimpleModbusDevice> configuration);
        public abstract ConcurrentDictionary<string, SimpleModbusDevice> Load();        
    }
}
