/*
 * Stores the device map in a binary file. Save turns each device into tab-separated configuration
 * strings for the device and its objects, then serializes the list with BinaryFormatter. Load
 * deserializes through a binder limited to a fixed set of string and list types, then rebuilds the
 * devices keyed by Tag. Initialize must succeed first, because it sets the file path that Clear,
 * Save and Load use. Every method catches its own exceptions, logs them through DebugEngine, and
 * returns false or an empty or partial result instead of throwing.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Reflection;
using VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine;
using VALTABEX.Project.Extensions.Connectivity;
using VALTABEX.Project.Extensions.Connectivity.DAE;

namespace VALTABEX.Project.Extensions.ModbusConnect.Storage
{
    public class ModbusConfigurationBin : ModbusConfigurationBase
    {
        #region Mapping data serialisation objects

        /// <summary>
        /// BinaryFormatter requires the Serializable attribute. Only strings are stored, so the
        /// binder's allowed-type list can stay this small.
        /// </summary>
        [Serializable()]
        private class DeviceAndObjectStrings
        {
            public String Device { get; set; }
            public List<String> Objects { get; set; }

            /// <summary>
            /// An exception partway through is logged, and the partly filled object is still
            /// returned. For example, Device may be set while Objects is missing entries.
            /// </summary>
            public static DeviceAndObjectStrings FromModbusDevice(SimpleModbusDevice modbusDevice)
            {
                DeviceAndObjectStrings dao = new DeviceAndObjectStrings();
                try
                {
                    // The tab separator must match the one passed to FromConfigurationString in
                    // ToModbusDevice, or the strings will not parse back.
                    dao.Device = modbusDevice.ToConfigurationString('\t');

                    dao.Objects = new List<string>();
                    foreach (SimpleModbusObject o in modbusDevice.Objects.Values)
                    {
                        dao.Objects.Add(o.ToConfigurationString('\t'));
                    }
                }
                catch (Exception ex)
                {
                    String msg = String.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                    DebugEngine.CreateLogEntry(msg + ex.Message, System.Diagnostics.EventLogEntryType.Error);
                }
                return dao;
            }

            public SimpleModbusDevice ToModbusDevice()
            {
                SimpleModbusDevice modbusDevice = null;
                try
                {
                    modbusDevice = SimpleModbusDevice.FromConfigurationString(null, Device, '\t');
                    if (modbusDevice != null)
                    {
                        // If an object string fails to parse and throws, the device is still
                        // returned. It keeps only the objects added before the failure.
                        foreach (String objectString in Objects)
                        {
                            SimpleModbusObject o = SimpleModbusObject.FromConfigurationString(null, objectString, '\t');
                            // An object whose identifier is already taken is skipped without
                            // logging, so with duplicates the first one in the file wins.
                            if (modbusDevice.IsObjectIdentifierAvailable(o))
                            {
                                modbusDevice.AddObject(o);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    String msg = String.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                    DebugEngine.CreateLogEntry(msg + ex.Message, System.Diagnostics.EventLogEntryType.Error);
                }
                return modbusDevice;
            }
        }

        /// <summary>
        /// Restricts deserialisation to the types of the data map file
        /// </summary>
        private sealed class DeviceAndObjectStringsBinder : SerializationBinder
        {
            /// <summary>
            /// Types are compared by exact equality. A subclass, or a list of any other element
            /// type, is rejected.
            /// </summary>
            private static readonly Type[] _AllowedTypes = new Type[]
            {
                typeof(List<DeviceAndObjectStrings>),
                typeof(DeviceAndObjectStrings[]),
                typeof(DeviceAndObjectStrings),
                typeof(List<String>),
                typeof(String[]),
                typeof(String)
            };

            public override Type BindToType(String assemblyName, String typeName)
            {
                // With throwOnError false, an unresolvable name gives null. Both unknown and
                // unlisted types end in the SerializationException below, which aborts Deserialize
                // and is caught in Load.
                Type type = Type.GetType(String.Format("{0}, {1}", typeName, assemblyName), false);
                if (type != null)
                {
                    foreach (Type allowed in _AllowedTypes)
                    {
                        if (allowed == type) return type;
                    }
                }
                throw new SerializationException(String.Format("Type '{0}' is not allowed in the data map file.", typeName));
            }
        }
        #endregion Mapping data serialisation objects

        /// <summary>
        /// Stays null until Initialize succeeds.
        /// </summary>
        private String _BinFilePath;

        /// <summary>
        /// Setup the bin file path
        /// </summary>
        /// <param name="setup">Path to file [0], file must exist [1]</param>
        /// <returns></returns>
        public override Boolean Initialize(params object[] setup)
        {
            Boolean result = false;
            try
            {
                // Check file target path
                String binFilePath = setup[0].ToString();
                // setup[1] is optional. When it converts to true, the file must already exist.
                // When it is false or absent, only the directory must exist, so Save can create
                // the file later. A missing setup[0] throws, gets logged, and returns false.
                if ((setup.Length > 1 ? Convert.ToBoolean(setup[1]) : false) && !File.Exists(binFilePath))
                {
                    return result;
                }
                if (!Directory.Exists(Path.GetDirectoryName(binFilePath)))
                {
                    return result;
                }
                _BinFilePath = binFilePath;
                result = true;
            }
            catch (Exception ex)
            {
                String msg = String.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(msg + ex.Message, System.Diagnostics.EventLogEntryType.Error);
            }
            return result;
        }

        /// <summary>
        /// Deletes the *.bin data map file
        /// </summary>
        /// <returns></returns>
        public override Boolean Clear()
        {
            Boolean result = false;
            try
            {
                // File.Delete does not throw when the file is missing, so clearing an absent file
                // still reports true.
                File.Delete(_BinFilePath);
                result = true;
            }
            catch (Exception ex)
            {
                String msg = String.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(msg + ex.Message, System.Diagnostics.EventLogEntryType.Error);
            }
            return result;
        }

        /// <summary>
        /// Saves the current configuration to the bin file
        /// </summary>
        /// <param name="configuration"></param>
        /// <returns></returns>
        public override Boolean Save(ConcurrentDictionary<string, SimpleModbusDevice> configuration)
        {
            Boolean result = false;
            try
            {
                // FromModbusDevice handles its own exceptions, so this loop only fails if
                // configuration itself is null.
                List<DeviceAndObjectStrings> daos = new List<DeviceAndObjectStrings>();
                foreach (SimpleModbusDevice d in configuration.Values)
                {
                    daos.Add(DeviceAndObjectStrings.FromModbusDevice(d));
                }
                // FileMode.Create truncates an existing file as soon as the stream opens, before
                // serialization starts. FileShare.None blocks other readers and writers during the
                // write.
                using (FileStream fs = new FileStream(_BinFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.Serialize(fs, daos);
                }

                result = true;
            }
            catch (Exception ex)
            {
                String msg = String.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(msg + ex.Message, System.Diagnostics.EventLogEntryType.Error);
            }
            return result;
        }

        /// <summary>
        /// Loads the engines configuration from the bin file
        /// </summary>
        /// <returns></returns>
        public override ConcurrentDictionary<String, SimpleModbusDevice> Load()
        {
            // The result starts empty, so a missing or rejected file yields an empty dictionary
            // rather than null.
            ConcurrentDictionary<String, SimpleModbusDevice> result = new ConcurrentDictionary<string, SimpleModbusDevice>();
            try
            {
                List<DeviceAndObjectStrings> daos = new List<DeviceAndObjectStrings>();
                using (FileStream fs = new FileStream(_BinFilePath, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    // The binder must be set before Deserialize so that every type named in the
                    // stream is checked.
                    formatter.Binder = new DeviceAndObjectStringsBinder();
                    daos = (List<DeviceAndObjectStrings>)formatter.Deserialize(fs);
                }

                foreach (DeviceAndObjectStrings dao in daos)
                {
                    SimpleModbusDevice device = dao.ToModbusDevice();
                    if (device != null)
                    {
                        // A device whose strings failed to parse comes back null and is skipped.
                        // The indexer overwrites, so if two entries share a Tag, the later one in
                        // the file wins.
                        result[device.Tag] = device;
                    }
                }
            }
            catch (Exception ex)
            {
                String msg = String.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(msg + ex.Message, System.Diagnostics.EventLogEntryType.Error);
            }
            return result;
        }
    }
}
