using System;
using System.Linq;
using System.ServiceProcess;
using VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine;
using VALTABEX.Project.Extensions.Connectivity.DAE;
using VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier;

namespace VALTABEX.Project.Extensions.ModbusConnect.Logic
{
    /// <summary>
    /// The LogicPost class is a placeholder for the POST methods called by the web service for the provided extension methods.
    /// It is already mapped correctly on the server to the correct method. This class will be instantiated on the server from the extension 
    /// library during the !1SERVICE_EXTENSION_START event. You may change arguments that are send to the methods on the client.
    /// </summary>
    public class LogicPost
    {
        private ModbusConnector _DataConnector;
        private ExtensionSettings _Settings;

        public LogicPost(ModbusConnector dataConnector, ExtensionSettings settings)
        {
            _DataConnector = dataConnector;
            _Settings = settings;
        }

        #region Do not change the following lines. They are automatically added in the build process.

        /* EXTENSION POST LOCATION MARKER - DO NOT DELETE !!! */

        #endregion Do not change the following lines. They are automatically added in the build process.

        #region Default methods and functions of a extension

        /// <summary>
        /// Sets the value of a debug environment variable
        /// </summary>
        /// <param name="identifier"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public object SetDebugValue(String identifier, String value)
        {
            try
            {
                // Writes a machine-wide environment variable, which needs administrative rights.
                // Any failure is swallowed, so the current State is still returned.
                Environment.SetEnvironmentVariable(String.Format("Modbus.DebugEngine.{0}", identifier), value, EnvironmentVariableTarget.Machine);
                // Setting any identifier other than State also switches State on, so a detail
                // setting takes effect without a second call.
                if (identifier != "State")
                {
                    // Other than setting the state, any other setting will force engine debugging on
                    Environment.SetEnvironmentVariable("Modbus.DebugEngine.State", "on", EnvironmentVariableTarget.Machine);
                }
                // Re-reads the environment so that the State returned below reflects the write
                // just made.
                DebugEngine.UpdateFromEnvironment();
            }
            catch { }
            return new
            {
                Value = DebugEngine.State
            };
        }

        /// <summary>
        /// Start extension method/tag auditing
        /// </summary>
        /// <param name="active"></param>
        /// <param name="methodNames"></param>
        /// <param name="tags"></param>
        /// <returns></returns>
        public object EnableAudit(Boolean active, String[] methodNames, String[] tags)
        {
            try
            {
                // Null arrays and blank names are skipped. Passing active=false keeps the entry
                // with a false flag instead of removing it. A repeated name just writes the same
                // flag again.
                if (methodNames != null)
                {
                    foreach (var method in methodNames)
                    {
                        if (!String.IsNullOrWhiteSpace(method))
                        {
                            DebugEngine.AuditMethods[method] = active;
                        }
                    }
                }
                if (tags != null)
                {
                    foreach (var tag in tags)
                    {
                        if (!String.IsNullOrWhiteSpace(tag))
                        {
                            DebugEngine.AuditTags[tag] = active;
                        }
                    }
                }

                // Auditing stays enabled while at least one method or tag flag is true. Example:
                // methods {A:false}, tags {T1:true} gives true.
                Boolean countActive = false;

                countActive |= DebugEngine.AuditMethods.Where(m => m.Value).Select(m => m.Value).Count() > 0;
                countActive |= DebugEngine.AuditTags.Where(t => t.Value).Select(t => t.Value).Count() > 0;

                DebugEngine.AuditEnabled = countActive;

                // This only switches debugging on. Turning every audit off leaves the debug State
                // as it was.
                if (DebugEngine.AuditEnabled)
                {
                    // Activate debug machine if any audits are active
                    SetDebugValue("State", "on");
                }
            }
            catch { }
            return new
            {
                AuditedMethods = DebugEngine.AuditMethods,
                AuditedTags = DebugEngine.AuditTags,
                AuditEnabled = DebugEngine.AuditEnabled
            };
        }

        /// <summary>
        /// Performes a GarbageCollect on the GC class and returns back memory sizes before and after
        /// </summary>
        /// <returns></returns>
        public object GarbageCollect()
        {
            // Reads the size before forcing a collection. GetTotalMemory(true) runs a full
            // collection and waits for it before measuring.
            Int64 memoryBeforeGC = GC.GetTotalMemory(false);
            Int64 memoryAfterGC = GC.GetTotalMemory(true);

            return new { MemoryDumpBytesBeforeGC = memoryBeforeGC, MemoryDumpBytesAfterGC = memoryAfterGC };
        }

        /// <summary>
        /// Logs the first few hundred tags and their update situation
        /// </summary>
        /// <returns></returns>
        public String LogLiveData()
        {
            return _DataConnector.logLiveData();
        }

        /// <summary>
        /// Logs the first few hundred tags and their update situation
        /// </summary>
        /// <returns></returns>
        public object LogLiveDataApply(String[] tags)
        {
            return _DataConnector.logLiveDataApply(tags);
        }

        /// <summary>
        /// Like the methods below, this wraps the connector result in an object with a single Value
        /// property, which is the shape the client reads.
        /// </summary>
        public object ServerIsReady(String clientLocation, String callerId)
        {
            return new
            {
                Value = _DataConnector.serverIsReady(clientLocation, callerId)
            };
        }

        public object GetActivePropertyTags(String clientLocation, String callerId)
        {
            return new
            {
                Value = _DataConnector.getActivePropertyTags(clientLocation, callerId)
            };
        }
        #endregion Default methods and functions of a extension

        #region GridRealtimeAnalyzer specific extension methods

        public object LoadConfiguration(String clientLocation, String callerId, String configurationFilePath)
        {
            return new
            {
                Value = _DataConnector.loadConfiguration(clientLocation, callerId, configurationFilePath)
            };
        }

        public object ActivateConfiguration(String clientLocation, String callerId, String configurationFilePath)
        {
            return new
            {
                Value = _DataConnector.activateConfiguration(clientLocation, callerId, configurationFilePath)
            };
        }

        public object ReadConfigurationFile(String clientLocation, String callerId, String configurationFilePath)
        {
            return new
            {
                Value = _DataConnector.readConfigurationFile(clientLocation, callerId, configurationFilePath)
            };
        }

        public object WriteConfigurationFile(String clientLocation, String callerId, String configurationFilePath, Int32[] allInts)
        {
            return new
            {
                Value = _DataConnector.writeConfigurationFile(clientLocation, callerId, configurationFilePath, allInts)
            };
        }

        public object ListTemplateFiles(String clientLocation, String callerId, String rootFolder, String searchPattern)
        {
            return new
            {
                Value = _DataConnector.listTemplateFiles(clientLocation, callerId, rootFolder, searchPattern)
            };
        }

        public object UpdateEssentialsFromConfigurator(String clientLocation, String callerId, String serializedEssentials)
        {
            return new
            {
                Value = _DataConnector.updateEssentialsFromConfigurator(clientLocation, callerId, serializedEssentials)
            };
        }

        /// <summary>
        /// Updates the complete subscription list for the given client location in chunks. There is a maximum packet size allowed of 8192 bytes. To prevent overflows of that size
        /// we split up the list in chunks of tag arrays. To identify the correct transaction chunks they must be wrapped by the call.
        /// 1) CALL: VALVE QUALIFICATION: CLIENT INITIALIZE CHUNKED SUBSCRIPTION, RESULT: A NEW EMPTY CLIENT SESSION IS ESTABLISHED
        /// 2) CALL: VALVE QUALIFICATION: CLIENT SEND CHUNKED SUBSCRIPTION [numbers 1..N], RESULT: CLIENT COLLECT THE TAGS FOR TRANSACTION CHUNKS
        /// 3) CALL: VALVE QUALIFICATION: CLIENT CLOSE CHUNKED SUBSCRIPTION, RESULT: THE SERVER CLOSES THE TRANSACTION AND DISTRIBUTES THE COLLECTED TAGS AS THE CHUNKED SUBSCRIPTION
        /// </summary>
        /// <param name="clientLocation"></param>
        /// <param name="callerId"></param>
        /// <param name="propertyTags"></param>
        /// <param name="chunkNumber"></param>
        /// <param name="chunkCount"></param>
        /// <returns></returns>
        public object UpdateSubscriptionChunk(String clientLocation, String callerId, String[] propertyTags, Int32 chunkNumber, Int32 chunkCount)
        {
            return new
            {
                Value = _DataConnector.updateSubscriptionChunk(clientLocation, callerId, propertyTags, chunkNumber, chunkCount)
            };
        }

        /// <summary>
        /// Sends the whole list in one call. Use UpdateSubscriptionChunk when the list could exceed
        /// the packet size.
        /// </summary>
        public object UpdateSubscription(String clientLocation, String callerId, String[] propertyTags)
        {
            return new
            {
                Value = _DataConnector.updateSubscription(clientLocation, callerId, propertyTags, true)
            };
        }

        /// <summary>
        /// Writes a value to the given property tag.
        /// </summary>
        /// <param name="clientLocation"></param>
        /// <param name="callerId"></param>
        /// <param name="propertyTag"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public object WriteValue(String clientLocation, String callerId, String propertyTag, String value)
        {
            return new
            {
                Value = _DataConnector.writeValue(clientLocation, callerId, propertyTag, value)
            };
        }

        public object GetEvalInfo(String clientLocation, String callerId)
        {
            return new
            {
                Value = _DataConnector.getEvalInfo(clientLocation, callerId)
            };
        }

        
        /// <summary>
        /// Stops the Windows service of the data server.
        /// </summary>
        /// <param name="clientLocation"></param>
        /// <param name="callerId"></param>
        /// <returns></returns>
        public object StopService(String clientLocation, String callerId)
        {
            // The reply echoes the caller's location and id. Slot 0 carries the success flag.
            ValueWrapper valueTable = new ValueWrapper();
            valueTable.ClientLocation = clientLocation;
            valueTable.CallerId = callerId;

            try
            {
                // The service name is fixed. A missing service, a wrong service state or missing
                // rights all report false in slot 0 instead of throwing.
                using (ServiceController winService =
                    new ServiceController("Modbus2B-CON"))
                {
                    // Stop only issues the request and does not wait, so true means the request
                    // was accepted, not that the service has already stopped.
                    winService.Stop();
                }
                valueTable.SetBoolValue(0, true); // Stopped
            }
            catch
            {
                valueTable.SetBoolValue(0, false); // Not stopped
            }            
            return new { Value = valueTable };
        }

        /// <summary>
        /// Starts the Windows service of the data server.
        /// </summary>
        /// <param name="clientLocation"></param>
        /// <param name="callerId"></param>
        /// <returns></returns>
        public object StartService(String clientLocation, String callerId)
        {
            ValueWrapper valueTable = new ValueWrapper();
            valueTable.ClientLocation = clientLocation;
            valueTable.CallerId = callerId;

            try
            {
                using (ServiceController winService =
                    new ServiceController("Modbus2B-CON"))
                {
                    // Start does not wait for the Running status either, so true means the request
                    // was accepted.
                    winService.Start();
                }
                valueTable.SetBoolValue(0, true); // Started
            }
            catch
            {
                valueTable.SetBoolValue(0, false); // Not started
            }
            return new { Value = valueTable };
        }

        /// <summary>
        /// Restarts the DAE w/o service restart
        /// </summary>
        /// <param name="clientLocation"></param>
        /// <param name="callerId"></param>
        /// <returns></returns>
        public object RestartServer(String clientLocation, String callerId)
        {
            ValueWrapper valueTable = new ValueWrapper();
            valueTable.ClientLocation = clientLocation;
            valueTable.CallerId = callerId;

            // With no Restart delegate set, this reports false instead of throwing.
            Boolean restarted = Extension.Restart != null ? Extension.Restart() : false;
            valueTable.SetBoolValue(0, restarted);
            return new { Value = valueTable };
        }

        #endregion GridRealtimeAnalyzer specific extension methods

    }
}
