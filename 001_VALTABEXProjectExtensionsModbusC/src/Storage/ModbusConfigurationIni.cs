/*
 * Keeps a Modbus configuration in an INI file through IniFile. Section Devices holds DeviceCount
 * and one tab-separated DeviceN entry per device. Section DeviceObjectsN holds ObjectCount and
 * ObjectM entries for device N. Initialize must succeed before the other methods, which use the
 * IniFile it creates. Save numbers entries from 1 in SortIndex order; Load walks the counts back
 * with one running sort index across devices and objects. Exceptions are logged and turned into
 * false or a partial result.
 */
using System;
using System.Linq;
using System.Collections.Concurrent;
using System.IO;
using Microsoft.Win32;
using System.Reflection;

using VALTABEX.Project.Extensions.Connectivity.DAE;
using VALTABEX.Project.Extensions.Connectivity.Storage;

using VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine;


namespace VALTABEX.Project.Extensions.ModbusConnect.Storage
{
	public class ModbusConfigurationIni : ModbusConfigurationBase
	{

		#region --- fields ---

		/// <summary>
		/// Created by Initialize; the other methods use it without a null check.
		/// </summary>
		private IniFile _IniFile;
		
		#endregion

		public override bool Initialize(params object[] setup)
		{
			bool retval = false;

			try
			{
                string fileName = setup[0].ToString();

				// As in the CSV store, setup[0] is the path and the optional setup[1] stops a
				// missing file from being accepted.
				bool doNotCreateFile = setup.Length > 1 ? Convert.ToBoolean(setup[1]) : false;
				if (doNotCreateFile && !File.Exists(fileName))
				{
					return retval;
				}

                if (Directory.Exists(Path.GetDirectoryName(fileName)))
				{
                    _IniFile = new IniFile(fileName);
                    if (!_IniFile.Exists)
                    {
                        // Seeds a zero count when IniFile reports no file, so Load has a count to
                        // read.
                        _IniFile.WriteValue("Devices", "DeviceCount", "0");
                    }
					retval = true;
				}
            }
			catch (Exception Ex)
			{
				string methodName = String.Format("[{0}] ", MethodInfo.GetCurrentMethod().Name);
				DebugEngine.CreateLogEntry(methodName + Ex.Message, System.Diagnostics.EventLogEntryType.Error);
			}

            return retval;
		}


		public override bool Clear()
		{
			bool retval = false;

			try
			{
				// The count is written back after deletion, so the stored configuration is empty
				// rather than absent.
				File.Delete(_IniFile.FullName);
				_IniFile.WriteValue("Devices", "DeviceCount", "0");
				retval = true;
			}
			catch (Exception Ex)
			{
				string methodName = String.Format("[{0}] ", MethodInfo.GetCurrentMethod().Name);
				DebugEngine.CreateLogEntry(methodName + Ex.Message, System.Diagnostics.EventLogEntryType.Error);
			}

			return retval;
		}


		public override bool Save(ConcurrentDictionary<string, SimpleModbusDevice> configuration)
		{
			bool retval = false;

			try
			{
				// Entries left by an earlier, larger save are not removed, but Load reads only up
				// to DeviceCount and ObjectCount, so they are ignored.
				_IniFile.WriteValue("Devices", "DeviceCount", configuration.Count.ToString());

				int sectionNumber = 1;
				foreach (SimpleModbusDevice device in configuration.Values.OrderBy(v => v.SortIndex))
				{
					_IniFile.WriteValue("Devices", String.Format("Device{0}", sectionNumber), device.ToConfigurationString('\t'));
					// sectionNumber ties entry DeviceN to section DeviceObjectsN.
					_IniFile.WriteValue(String.Format("DeviceObjects{0}", sectionNumber), "ObjectCount", device.Objects.Count.ToString());
					int objectNumber = 1;
					foreach (SimpleModbusObject obj in device.Objects.Values.OrderBy(v => v.SortIndex))
					{
						_IniFile.WriteValue(String.Format("DeviceObjects{0}", sectionNumber), String.Format("Object{0}", objectNumber++), obj.ToConfigurationString('\t'));
					}
					sectionNumber++;
				}
				retval = true;
			}
			catch (Exception Ex)
			{
				string methodName = String.Format("[{0}] ", MethodInfo.GetCurrentMethod().Name);
				DebugEngine.CreateLogEntry(methodName + Ex.Message, System.Diagnostics.EventLogEntryType.Error);
			}

            return retval;
		}


		public override ConcurrentDictionary<string, SimpleModbusDevice> Load()
		{
            ConcurrentDictionary<string, SimpleModbusDevice> modbusConfiguration = new ConcurrentDictionary<string, SimpleModbusDevice>();

            try
            {
	            int sortIndex = 1;
	            // A non-numeric count makes Convert.ToInt32 throw, which is logged, and the result
	            // is empty.
	            int deviceCount = Convert.ToInt32(_IniFile.ReadValue("Devices", "DeviceCount", "0"));
	            for (int pos = 0; pos < deviceCount; pos++)
	            {
		            // Keys are 1-based, hence pos + 1.
		            string deviceParameters = _IniFile.ReadValue("Devices", String.Format("Device{0}", pos + 1), String.Empty);
		            SimpleModbusDevice device = SimpleModbusDevice.FromConfigurationString(null, deviceParameters, '\t');
		            // A device entry that fails to parse is skipped together with its objects
		            // section, and it takes no sort index.
		            if (device != null)
		            {
                        // Example: two devices with two objects each get 1 (device), 2, 3, then 4
                        // (device), 5, 6.
                        device.SortIndex = sortIndex++;
                        int objectCount = Convert.ToInt32(_IniFile.ReadValue(String.Format("DeviceObjects{0}", pos + 1), "ObjectCount", "0"));
                        for (int objectPos = 0; objectPos < objectCount; objectPos++)
                        {
                            string objectParameters = _IniFile.ReadValue(String.Format("DeviceObjects{0}", pos + 1), String.Format("Object{0}", objectPos + 1), String.Empty);
                            SimpleModbusObject obj = SimpleModbusObject.FromConfigurationString(null, objectParameters, '\t');
                            if (device.IsObjectIdentifierAvailable(obj))
                            {
                                device.AddObject(obj).SortIndex = sortIndex++;
                            }
                        }
                        // Added only after its objects are read. A later device with the same Tag
                        // replaces the earlier one.
                        modbusConfiguration[device.Tag] = device;
		            }
	            }
			}
			catch (Exception Ex)
			{
				string methodName = String.Format("[{0}] ", MethodInfo.GetCurrentMethod().Name);
				DebugEngine.CreateLogEntry(methodName + Ex.Message, System.Diagnostics.EventLogEntryType.Error);
			}

            return modbusConfiguration;
		}
	}

}
