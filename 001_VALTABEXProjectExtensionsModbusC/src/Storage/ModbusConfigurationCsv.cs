/*
 * Stores a Modbus configuration as a delimited text file with one line per object, where each line
 * repeats its device's columns before the object's columns. Initialize must succeed first, because
 * it sets the path that Clear, Save and Load use. Save writes tab-separated lines in SortIndex
 * order. Load accepts tabs or semicolons, merges lines that share a device Tag into one device and
 * assigns fresh sort indices. Each method catches and logs exceptions instead of throwing.
 */
using System;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Collections.Concurrent;

using VALTABEX.Project.Extensions.Connectivity.DAE;

using VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine;

namespace VALTABEX.Project.Extensions.ModbusConnect.Storage
{
	public class ModbusConfigurationCsv : ModbusConfigurationBase
	{

		#region --- fields ---

		/// <summary>
		/// Stays null until Initialize succeeds.
		/// </summary>
		private string _CsvFile;
		
		#endregion

		/// <summary>
		/// setup[0] is the file path and the optional setup[1] is a "do not create" flag. An empty
		/// setup array throws inside the try, so the method logs the error and returns false.
		/// </summary>
		public override bool Initialize(params object[] setup)
		{
			bool retval = false;

			try
			{
                string fileName = setup[0].ToString();

                // file shall not be created if it does not exist
				bool doNotCreateFile = setup.Length > 1 ? Convert.ToBoolean(setup[1]) : false;
				if (doNotCreateFile && !File.Exists(fileName))
				{
					return retval;
				}

				// Only the directory is checked, so a new file in an existing folder is accepted.
				if (Directory.Exists(Path.GetDirectoryName(fileName)))
				{
					_CsvFile = fileName;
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
				// File.Delete does not throw for a missing file, so Clear returns true in that
				// case. A null path (Initialize not run) throws, which is logged and gives false.
				File.Delete(_CsvFile);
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
                // StreamWriter replaces any existing content of the file.
                using (StreamWriter sw = new StreamWriter(_CsvFile))
                {
                	foreach (SimpleModbusDevice device in configuration.Values.OrderBy(v => v.SortIndex))
					{
						string deviceParameters = device.ToConfigurationString('\t');
						// A device with no objects writes no line, so it is not stored.
						foreach (SimpleModbusObject obj in device.Objects.Values.OrderBy(v => v.SortIndex))
						{
							// Device columns come first so Load can split each line at
							// SimpleModbusDevice.ConfigurationStringElementCount.
							string objParameters = String.Format("{0}\t{1}", deviceParameters, obj.ToConfigurationString('\t'));
							sw.WriteLine(objParameters);
						}
					}
                }
                // Set only after the using block has flushed and closed the writer.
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
                // This is the number of leading columns that belong to the device; the remaining
                // columns describe the object.
                int deviceColumnCount = SimpleModbusDevice.ConfigurationStringElementCount;

                using (StreamReader sr = new StreamReader(_CsvFile))
                {
                    char sep = '\t';
                    bool firstLine = true;
                    int sortIndex = 1;

                    while (sr.Peek() >= 0)
                    {
                        string line = sr.ReadLine();
                        string[] parts = line.Split(sep);

                        // try to guess the delimiter
                        if (parts.Length == 1 && firstLine)
                        {
                            // The separator is chosen from the first line only: if it holds no
                            // tab, the whole file is read as semicolon-separated.
                            sep = ';';
                            parts = line.Split(sep);
                        }
                        firstLine = false;

                        // Lines too short to hold the device columns are skipped.
                        if (parts.Length < deviceColumnCount)
                        {
                            continue;
                        }

                        // Columns are rejoined with tabs whatever the file used, because parsing
                        // is called with a tab separator.
                        string deviceParameters = String.Join("\t", parts.Take(deviceColumnCount));
                        SimpleModbusDevice device = SimpleModbusDevice.FromConfigurationString(null, deviceParameters, '\t');
                        if (device != null)
                        {
                            // The first line for a Tag creates the device. Later lines with the
                            // same Tag reuse it, so their device columns are ignored.
                            if (!modbusConfiguration.ContainsKey(device.Tag))
                            {
                                modbusConfiguration[device.Tag] = device;
                                device.SortIndex = sortIndex++;
                            }
                            else
                            {
                                device = modbusConfiguration[device.Tag];
                            }

                            string objectParameters = String.Join("\t", parts.Skip(deviceColumnCount));
                            SimpleModbusObject obj = SimpleModbusObject.FromConfigurationString(null, objectParameters, '\t');
                            // Objects rejected by IsObjectIdentifierAvailable are dropped and take
                            // no sort index.
                            if (device.IsObjectIdentifierAvailable(obj))
                            {
	                            device.AddObject(obj).SortIndex = sortIndex++;
                            }
                        }
                    }
                }
            }
			catch (Exception Ex)
			{
				string methodName = String.Format("[{0}] ", MethodInfo.GetCurrentMethod().Name);
				DebugEngine.CreateLogEntry(methodName + Ex.Message, System.Diagnostics.EventLogEntryType.Error);
			}

            // After an exception this holds only the devices and objects read before the failure.
            return modbusConfiguration;
		}
	}

}
