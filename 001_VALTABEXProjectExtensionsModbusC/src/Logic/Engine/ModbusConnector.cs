/*
 * Holds the runtime Modbus model, with devices, objects and properties each indexed by tag in
 * concurrent dictionaries, and serves the calls a web carrier forwards from clients. Loading a
 * .bin or .ini configuration under _ConfigurationLock registers every new device's objects and
 * properties by tag, then replays the subscriptions persisted in application settings.
 * Subscription calls attach client locations to properties, assign the default value distributor,
 * start or stop polling on the affected devices and persist the result as compressed JSON. Answers
 * travel back in ValueWrapper instances whose indexed bool, string and int slots carry results.
 * Most methods log exceptions and return their default result instead of throwing.
 */
using System.ServiceProcess;

namespace VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine
{
    #region Namespaces

    using System;
    using System.IO;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Runtime;
    using System.Threading;
    using Connectivity;
    using Connectivity.Interfaces;
    using Connectivity.DAE;
    using ModbusConnect.Properties;
    using CustomProperties;
    using Newtonsoft.Json;
    using Connectivity.Webserver.Carrier;
    using Connectivity.B2Valtabex;
    using Storage;
    using Connectivity.Storage;

    #endregion

    /// <summary>
    /// Owns the tag dictionaries and the per-client subscription lists, and guards configuration
    /// changes and subscription changes with separate locks.
    /// </summary>
    public class ModbusConnector : Identity
    {
        #region Infrastructure

        /// <summary>
        /// JSON shape read by updateEssentialsFromConfigurator; AddressingScheme is its only member
        /// and the only value taken from the incoming text.
        /// </summary>
        private struct ServerEssentials
        {
            public ModbusTagAddressingSchemes AddressingScheme;
        }

        /// <summary>
        /// Builds an HTML checkbox list of every registered object, sorted by tag, with the box
        /// pre-checked when that tag is already being logged. If an exception occurs partway, the
        /// HTML built so far is returned.
        /// </summary>
        internal String logLiveData()
        {
            var result = String.Empty;
            try
            {
                foreach (var o in TagMappedObjects.Values.OrderBy(o => o.Tag))
                {
                    var isChecked = _LogLiveDataProperties.ContainsKey(o.Tag) ? " checked" : String.Empty;
                    result += String.Format("<input type='checkbox' name='logLiveData' value='{0}'{1}> {0}<br>\n", o.Tag, isChecked);
                }
                result += "<hr><button type='button' onclick='logLiveDataApply()'>Set data logging</button>";
            }
            catch (Exception ex)
            {
                var methodName = String.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(methodName + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Replaces the whole set of logged tags rather than adding to it. Tags that are empty,
        /// unknown, or whose object has no Value property are skipped without notice. The returned
        /// anonymous object echoes the requested tags, including the skipped ones.
        /// </summary>
        internal Object logLiveDataApply(String[] tags)
        {
            try
            {
                // Every previous handler is detached first; otherwise reapplying the same tag
                // would hook the handler twice and write each change twice.
                foreach (var valueProperty in _LogLiveDataProperties.Values)
                {
                    valueProperty.OnValueChange -= valueProperty_OnChange;
                }
                _LogLiveDataProperties.Clear();
                foreach (var tag in tags.Where(t => !String.IsNullOrEmpty(t)))
                {
                    if (TagMappedObjects.ContainsKey(tag) && TagMappedObjects[tag].Properties.ContainsKey(ModbusPropertyIdentifier.Value))
                    {
                        var valueProperty = TagMappedObjects[tag].Properties[ModbusPropertyIdentifier.Value] as ObjectValueProperty;
                        valueProperty.OnValueChange += valueProperty_OnChange;
                        _LogLiveDataProperties.Add(tag, valueProperty);
                    }
                }
            }
            catch (Exception ex)
            {
                var methodName = String.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(methodName + ex.Message);
            }
            return new { tags };
        }

        /// <summary>
        /// Value properties currently hooked to valueProperty_OnChange, keyed by tag; kept so
        /// logLiveDataApply can detach exactly those handlers later.
        /// </summary>
        private Dictionary<String, ObjectValueProperty> _LogLiveDataProperties = new Dictionary<String, ObjectValueProperty>();

        /// <summary>
        /// Static, so appends from every connector instance and every pool thread go to the file
        /// one line at a time.
        /// </summary>
        private static Object _DataLogEntryLock = new Object();

        /// <summary>
        /// Snapshot of one value change taken when the event fires, so the timestamp and sequence
        /// number reflect the change and not the later moment the pool thread writes it.
        /// </summary>
        private class DataLogEntry
        {
            public readonly Int32 Count;
            public readonly String TimeStamp;
            public readonly String Tag;
            public readonly Object Value;

            public DataLogEntry(String tag, Object value)
            {
                // Interlocked.Increment returns the new value, so subtracting 1 yields the value
                // before the increment: with _Count starting at 1, the first entry gets 1 and the
                // second gets 2. The counter is static and never reset, so it shows creation order
                // even when pool threads write lines in a different order.
                this.Count = Interlocked.Increment(ref _Count) - 1;
                // Local time at one-second resolution; several changes within the same second
                // share a timestamp and differ only by Count.
                this.TimeStamp = DateTime.Now.ToString("yyyy-MM-dd_HH:mm:ss");
                this.Tag = tag;
                this.Value = value;
            }

            private static Int32 _Count = 1;
        }

        /// <summary>
        /// Runs on a pool thread with the queued state; anything other than a DataLogEntry is
        /// ignored.
        /// </summary>
        private static void appendToDataLogFile(Object state)
        {
            var logItem = state as DataLogEntry;
            if (logItem == null)
            {
                return;
            }
            try
            {
                var logFolder = Path.Combine(Extension.AssemblyFolder, "debug");
                if (!Directory.Exists(logFolder))
                {
                    Directory.CreateDirectory(logFolder);
                }
                // The day in the file name is taken at write time, not from the entry, so an entry
                // created just before midnight can land in the next day's file.
                var logPath = Path.Combine(logFolder, String.Format("Modbus2B-CON_data_{0}.txt", DateTime.Now.ToString("yyyy-MM-dd")));
                lock (_DataLogEntryLock)
                {
                    // Opened in append mode for each entry and disposed at once, so the file
                    // handle is held only inside the lock.
                    using (TextWriter writer = new StreamWriter(logPath, true))
                    {
                        // One tab-separated line per change: timestamp, sequence number, tag,
                        // value.
                        writer.WriteLine(String.Format("{0}\t{1}\t{2}\t{3}", logItem.TimeStamp, logItem.Count, logItem.Tag, logItem.Value));
                    }
                }
            }
            catch (Exception exception)
            {
                // Failures only reach the debugger output, not DebugEngine, and the entry is lost.
                Debug.WriteLine(exception.Message);
            }
        }

        /// <summary>
        /// Queues the file write to the thread pool so the code raising OnValueChange is not held
        /// up by disk I/O.
        /// </summary>
        private void valueProperty_OnChange(object sender, ValueChangeEventArgs e)
        {
            var logEntry = new DataLogEntry(e.Tag, e.Value);
            ThreadPool.QueueUserWorkItem(appendToDataLogFile, logEntry);
        }

        #region Generalized Calls

        private readonly Dictionary<String, Boolean> _CancelFlags = new Dictionary<String, Boolean>();
        private readonly Object _CancelFlagsLock = new Object();

        /// <summary>
        /// Serializes chunk assembly; it is taken before _UpdateSubscriptionLock, since
        /// updateSubscriptionChunk calls updateSubscription while holding it.
        /// </summary>
        private readonly Object _UpdateSubscriptionChunkLock = new Object();
        /// <summary>
        /// Serializes every change to Subscriptions and to property subscriber lists.
        /// </summary>
        private readonly Object _UpdateSubscriptionLock = new Object();
        /// <summary>
        /// Tags accumulated per client location across chunked calls; a null or missing entry means
        /// no assembly is in progress for that client.
        /// </summary>
        private Dictionary<String, ChunkList<String>> updateSubscriptionChunks = new Dictionary<String, ChunkList<String>>();

        #endregion

        #region Webserver.Carrier methods

        /// <summary>
        /// Bool slot 0 carries Ready, which the constructor sets only after all of its
        /// initialization succeeded.
        /// </summary>
        internal ValueWrapper serverIsReady(String clientLocation, String callerId)
        {
            var result = new ValueWrapper { ClientLocation = clientLocation, CallerId = callerId };
            try
            {
                result.SetBoolValue(0, this.Ready);
            }
            catch (Exception ex)
            {
                var methodName = String.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(methodName + ex.Message);
            }
            return result;
        }

        internal ValueWrapper getActivePropertyTags(String clientLocation, String callerId)
        {
            // Two string and two int slots, pre-filled with empty arrays so a failure still
            // returns four valid, empty parallel arrays.
            var result = new ValueWrapper(2, 2, 0, 0) { ClientLocation = clientLocation, CallerId = callerId };
            result.SetStringValues(0, new String[0]);
            result.SetStringValues(1, new String[0]);
            result.SetIntValues(0, new Int32[0]);
            result.SetIntValues(1, new Int32[0]);
            try
            {
                // Held so a concurrent reload or CleanUp cannot change the property dictionary
                // while it is being read.
                lock (this._ConfigurationLock)
                {
                    // Only Value properties that are Active, ordered by tag; the four arrays share
                    // that order, so index i in each describes the same property. Example: active
                    // tags X and Y give string slot 0 [X, Y] and string slot 1 with their object
                    // names.
                    var activeProperties = TagMappedProperties.Values
                        .Where(v => v.PropertyIdentifier == ModbusPropertyIdentifier.Value && v.Active)
                        .OrderBy(v => v.Tag)
                        .ToArray();
                    result.SetStringValues(0, activeProperties.Select(p => p.Tag).ToArray());
                    result.SetStringValues(1, activeProperties.Select(p => p.HostingObject.Name).ToArray());
                    result.SetIntValues(0, activeProperties.Select(p => (Int32)p.HostingObject.DataType).ToArray());
                    result.SetIntValues(1, activeProperties.Select(p => (Int32)p.HostingObject.ObjectType).ToArray());
                }
            }
            catch (Exception ex)
            {
                var methodName = String.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(methodName + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Bool slot 0 reports whether persisted subscriptions were restored, not whether devices
        /// loaded; it stays false if an exception interrupts the load.
        /// </summary>
        internal ValueWrapper loadConfiguration(String clientLocation, String callerId, String configurationFilePath)
        {
            var result = new ValueWrapper { ClientLocation = clientLocation, CallerId = callerId };
            result.SetBoolValue(0, false);
            try
            {
                lock (this._ConfigurationLock)
                {
                    // A path ending in ".bin" selects the binary reader; every other path is read
                    // as INI.
                    var source = configurationFilePath.EndsWith(".bin") ? (ModbusConfigurationBase)new ModbusConfigurationBin() : new ModbusConfigurationIni();
                    if (source.Initialize(configurationFilePath, false))
                    {
                        var loadedDevices = source.Load();
                        foreach (var loadedDevice in loadedDevices.Values)
                        {
                            var newDevice = new SimpleModbusDevice(this, loadedDevice);
                            // A device whose tag is already registered is skipped together with
                            // all its objects, so loading the same file twice adds nothing.
                            if (!TagMappedDevices.ContainsKey(newDevice.Tag))
                            {
                                TagMappedDevices[newDevice.Tag] = newDevice;
                                newDevice.CreateRuntimeObjects();
                                // First pass registers the objects the device creates for itself,
                                // then each object's properties; indexer assignment overwrites any
                                // earlier entry with the same tag.
                                foreach (var runtimeObject in newDevice.Objects.Values)
                                {
                                    TagMappedObjects[runtimeObject.Tag] = runtimeObject;
                                    runtimeObject.CreateRuntimeProperties();
                                    foreach (var runtimeProperty in runtimeObject.Properties.Values)
                                    {
                                        TagMappedProperties[runtimeProperty.Tag] = runtimeProperty;
                                    }
                                }
                                // Second pass adds the configured objects that are active and
                                // whose identifier the device still accepts; AddObject may return
                                // null, and then nothing is registered.
                                foreach (var loadedObject in loadedDevice.Objects.Values)
                                {
                                    if (loadedObject.Active && newDevice.IsObjectIdentifierAvailable(loadedObject))
                                    {
                                        var newObject = newDevice.AddObject(loadedObject);
                                        if (newObject != null)
                                        {
                                            TagMappedObjects[newObject.Tag] = newObject;
                                            newObject.CreateRuntimeProperties();
                                            foreach (var runtimeProperty in newObject.Properties.Values)
                                            {
                                                TagMappedProperties[runtimeProperty.Tag] = runtimeProperty;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Runs even when the source failed to initialize. It must follow registration,
                    // because updateSubscription keeps only tags already present in
                    // TagMappedProperties.
                    var subscriptionsRestored = this.loadSubscriptions();
                    result.SetBoolValue(0, subscriptionsRestored);
                }
            }
            catch (Exception ex)
            {
                var methodName = String.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(methodName + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Reloads on a pool thread: CleanUp releases devices and empties the tag dictionaries,
        /// then Subscriptions is replaced so that loadSubscriptions sees every stored tag as
        /// missing and attaches the client to the newly created properties.
        /// </summary>
        private void activateConfigurationWorker(Object state)
        {
            var configurationFilePath = state as String;
            try
            {
                CleanUp();
                Subscriptions = new ConcurrentDictionary<String, List<String>>();
                // Empty location and caller id, and the returned wrapper is discarded; the outcome
                // is visible only through the log and LastException.
                this.loadConfiguration(String.Empty, String.Empty, configurationFilePath);
                Console.WriteLine("New configuration activated " + DateTime.Now + "\r\n");
            }
            catch (Exception ex)
            {
                var methodName = String.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(methodName + ex.Message);
            }
        }

        /// <summary>
        /// Returns as soon as the reload is queued, so true means only queued, not loaded; false
        /// occurs only when queuing itself throws.
        /// </summary>
        internal ValueWrapper activateConfiguration(String clientLocation, String callerId, String configurationFilePath)
        {
            var result = new ValueWrapper { ClientLocation = clientLocation, CallerId = callerId };
            try
            {
                ThreadPool.QueueUserWorkItem(activateConfigurationWorker, configurationFilePath);
                result.SetBoolValue(0, true);
            }
            catch (Exception ex)
            {
                result.SetBoolValue(0, false);
                var methodName = String.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(methodName + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Sends the file as compressed bytes widened to ints (each 0 to 255) in int slot 0. Bool
        /// slot 0 turns true only when the file exists and the read and compression succeed.
        /// </summary>
        internal ValueWrapper readConfigurationFile(String clientLocation, String callerId, String configurationFilePath)
        {
            var result = new ValueWrapper { ClientLocation = clientLocation, CallerId = callerId };
            result.SetBoolValue(0, false);
            try
            {
                // The same lock as writeConfigurationFile, so a file is not read while it is being
                // rewritten.
                lock (this._ConfigurationLock)
                {
                    if (File.Exists(configurationFilePath))
                    {
                        var data = File.ReadAllBytes(configurationFilePath).Compress().ToArray();
                        var allInts = data.Select(b => (int)b).ToArray();
                        result.SetIntValues(0, allInts);
                        result.SetBoolValue(0, true);
                    }
                }
            }
            catch (Exception ex)
            {
                var methodName = String.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(methodName + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Inverse of readConfigurationFile: narrows each int to a byte, decompresses, and
        /// overwrites the file. Writing alone does not change the running configuration;
        /// activateConfiguration has to load it.
        /// </summary>
        internal ValueWrapper writeConfigurationFile(String clientLocation, String callerId, String configurationFilePath, Int32[] allInts)
        {
            var result = new ValueWrapper { ClientLocation = clientLocation, CallerId = callerId };
            result.SetBoolValue(0, false);
            try
            {
                lock (this._ConfigurationLock)
                {
                    // In the default unchecked context only the low 8 bits survive, so 300 becomes
                    // 44; valid input holds only 0 to 255.
                    var data = allInts.Select(i => (byte)i).ToArray().Decompress().ToArray();
                    File.WriteAllBytes(configurationFilePath, data);
                    result.SetBoolValue(0, true);
                }
            }
            catch (Exception ex)
            {
                var methodName = String.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(methodName + ex.Message);
            }
            return result;
        }


        /// <summary>
        /// String slot 0 receives the listed file names; bool slot 0 turns true only when listing
        /// succeeded.
        /// </summary>
        internal ValueWrapper listTemplateFiles(String clientLocation, String callerId, String rootFolder, String searchPattern)
        {
            var result = new ValueWrapper { ClientLocation = clientLocation, CallerId = callerId };
            result.SetBoolValue(0, false);
            try
            {
                var templateFiles = FileBrowser.ListFiles(rootFolder, searchPattern);
                result.SetStringValues(0, templateFiles.ToArray());
                result.SetBoolValue(0, true);
            }
            catch (Exception ex)
            {
                var methodName = String.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(methodName + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Deserializes the essentials JSON and applies its addressing scheme both to the settings
        /// object and to the static SimpleModbusBase.TagAddressingScheme, which the constructor
        /// also sets from settings. Bool slot 0 carries the result of saving the settings.
        /// </summary>
        public ValueWrapper updateEssentialsFromConfigurator(String clientLocation, String callerId, String serializedEssentials)
        {
            var result = new ValueWrapper { ClientLocation = clientLocation, CallerId = callerId };
            result.SetBoolValue(0, false);
            try
            {
                var essentials = JsonConvert.DeserializeObject<ServerEssentials>(serializedEssentials);
                this.Settings.ModbusTagAddressingScheme = essentials.AddressingScheme;
                SimpleModbusBase.TagAddressingScheme = essentials.AddressingScheme;
                result.SetBoolValue(0, Settings.SaveToFile());
            }
            catch (Exception ex)
            {
                var methodName = String.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(methodName + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Assembles a tag list a client sends in chunkCount calls. The number of calls received
        /// for that location, not chunkNumber, decides when the list is complete. Example with
        /// chunkCount 3: calls one and two subscribe only their own tags additively and return bool
        /// false; call three applies the full accumulated list with removal and returns true. With
        /// chunkCount 1 the first call completes at once.
        /// </summary>
        internal ValueWrapper updateSubscriptionChunk(String clientLocation, String callerId, String[] propertyTags, Int32 chunkNumber, Int32 chunkCount)
        {
            var lockWasTaken = false;
            try
            {
                // Monitor.Enter with lockWasTaken lets the finally block release the lock only
                // when it was actually acquired.
                Monitor.Enter(this._UpdateSubscriptionChunkLock, ref lockWasTaken);
                if (DebugEngine.WantMethodAudit("updateSubscriptionChunk")) DebugEngine.CreateLogEntry("updateSubscriptionChunk\tSTART\t" + clientLocation, EventLogEntryType.SuccessAudit);
                var result = new ValueWrapper();
                try
                {
                    if (!this.updateSubscriptionChunks.ContainsKey(clientLocation) || this.updateSubscriptionChunks[clientLocation] == null)
                    {
                        this.updateSubscriptionChunks[clientLocation] = new ChunkList<string>(propertyTags);
                        this.updateSubscriptionChunks[clientLocation].ChunkCount = 1;
                    }
                    else
                    {
                        this.updateSubscriptionChunks[clientLocation].AddRange(propertyTags);
                        this.updateSubscriptionChunks[clientLocation].ChunkCount += 1;
                    }
                    if (this.updateSubscriptionChunks[clientLocation].ChunkCount < chunkCount)
                    {
                        // Intermediate chunks subscribe their tags right away without removing
                        // anything, since the remaining tags are not known yet.
                        result = this.updateSubscription(clientLocation, callerId, propertyTags, false);
                        result.SetBoolValue(0, false);
                    }
                    else
                    {
                        var allTags = this.updateSubscriptionChunks[clientLocation].ToArray();
                        // Reset before the full update, so the client's next call starts a new
                        // assembly.
                        this.updateSubscriptionChunks[clientLocation] = null;
                        result = this.updateSubscription(clientLocation, callerId, allTags, true);
                        result.SetBoolValue(0, true);
                    }
                }
                catch (Exception ex)
                {
                    var methodName = String.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                    DebugEngine.CreateLogEntry(methodName + ex.Message);
                }
                if (DebugEngine.WantMethodAudit("updateSubscriptionChunk")) DebugEngine.CreateLogEntry("updateSubscriptionChunk\tEND\t" + clientLocation, EventLogEntryType.SuccessAudit);
                return result;
            }
            finally
            {
                if (lockWasTaken)
                {
                    Monitor.Exit(this._UpdateSubscriptionChunkLock);
                }
            }
        }

        /// <summary>
        /// Reconciles a client's subscription list with the requested tags and returns the accepted
        /// tags in string slot 0 and current value strings in string slot 1. Slot 1 holds entries
        /// only for tags whose value is non-null, so it can be shorter than slot 0 and is not
        /// index-aligned with it.
        /// </summary>
        internal ValueWrapper updateSubscription(String clientLocation, String callerId, String[] propertyTags, Boolean removeUnnamedItems)
        {
            var lockWasTaken = false; // Use locking since more than one callerId can call this at the same time with different arguments.
            try
            {
                Monitor.Enter(this._UpdateSubscriptionLock, ref lockWasTaken);
                if (DebugEngine.WantMethodAudit("updateSubscription")) DebugEngine.CreateLogEntry("updateSubscription\tSTART\t" + clientLocation, EventLogEntryType.SuccessAudit);
                var result = new ValueWrapper { ClientLocation = clientLocation, CallerId = callerId };
                var somethingChanged = false;
                if (!Subscriptions.ContainsKey(clientLocation))
                {
                    Subscriptions[clientLocation] = new List<String>();
                }
                // Snapshot of the registered tags; requested tags not in it are dropped silently.
                var tagsAvailableInCache = TagMappedProperties.Keys.ToArray();
                // Example: a request for [A, B, Z] where Z is not registered leaves withinCache as
                // [A, B].
                var withinCache = propertyTags.Where(tag => tagsAvailableInCache.Contains(tag)).ToArray();
                var modbusDevicesToActOn = new List<SimpleModbusDevice>();
                if (removeUnnamedItems)
                {
                    try
                    {
                        // Example: a client subscribed to [A, C] requesting [A, B] gets unnamed
                        // [C] here and missing [B] below.
                        var unnamed = Subscriptions[clientLocation].Except(withinCache).ToArray();
                        foreach (var tagToRemove in unnamed)
                        {
                            // A tag no longer registered makes the indexer throw; the catch below
                            // logs it and the remaining removals are abandoned.
                            var removedProperty = TagMappedProperties[tagToRemove];
                            if (removedProperty.SubscriberLocations.Contains(clientLocation))
                            {
                                removedProperty.SubscriberLocations.Remove(clientLocation);
                            }
                            Subscriptions[clientLocation].Remove(tagToRemove);
                            // Each touched device is collected once, so polling is re-evaluated
                            // once per device.
                            var affectedDevice = removedProperty.HostingObject.HostingDevice;
                            if (!modbusDevicesToActOn.Contains(affectedDevice))
                            {
                                modbusDevicesToActOn.Add(affectedDevice);
                            }
                        }
                        somethingChanged |= unnamed.Count() > 0;
                    }
                    catch (Exception ex)
                    {
                        var methodName = String.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                        DebugEngine.CreateLogEntry(methodName + ex.Message);
                    }
                }
                try
                {
                    // Adding follows removal, so a tag appears at most once in the client's list.
                    var missing = withinCache.Except(Subscriptions[clientLocation]).ToArray();
                    foreach (var tagToAdd in missing)
                    {
                        var addedProperty = TagMappedProperties[tagToAdd];
                        if (!addedProperty.SubscriberLocations.Contains(clientLocation))
                        {
                            addedProperty.SubscriberLocations.Add(clientLocation);
                        }
                        // An existing "Default" distributor is left in place; when
                        // DefaultValueDistributor is null, the property is subscribed without
                        // distribution.
                        if (DefaultValueDistributor != null && !addedProperty.ValueDistributors.ContainsKey("Default"))
                        {
                            addedProperty.ValueDistributors["Default"] = DefaultValueDistributor;
                            addedProperty.DistributeValueChanges = true;
                        }
                        Subscriptions[clientLocation].Add(tagToAdd);
                        var affectedDevice = addedProperty.HostingObject.HostingDevice;
                        if (!modbusDevicesToActOn.Contains(affectedDevice))
                        {
                            modbusDevicesToActOn.Add(affectedDevice);
                        }
                    }
                    somethingChanged |= missing.Count() > 0;
                }
                catch (Exception ex)
                {
                    var methodName = String.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                    DebugEngine.CreateLogEntry(methodName + ex.Message);
                }
                foreach (var modbusDevice in modbusDevicesToActOn)
                {
                    // A device keeps polling while any of its objects still has a subscriber and
                    // stops once none do.
                    if (modbusDevice.HasSubscribedObjects)
                    {
                        modbusDevice.StartPolling(true);
                        Thread.Sleep(50); // Divide pollings in time for more smoothness
                    }
                    else
                    {
                        modbusDevice.StopPolling();
                    }
                }
                // loadSubscriptions passes the connector's own type name as caller id, so
                // restoring does not rewrite the store it just read. Nothing is saved while the
                // controller is stopping, so shutdown teardown does not overwrite the stored
                // subscriptions.
                if (callerId != typeof(ModbusConnector).FullName && somethingChanged && !Controller.Stopping)
                {
                    Subscriptions[clientLocation].Sort(); // Ensure same order for re-connects
                    storeSubscriptions();
                }
                result.SetStringValues(0, withinCache.ToArray());
                // The sender IP of a B2ValtabexAdapter is passed into each value string; any other
                // distributor, or none, gives an empty string.
                var b2bCon = DefaultValueDistributor as B2ValtabexAdapter;
                // Deferred query; it is evaluated by ToArray below while the lock is still held.
                var current = withinCache
                    .Where(tag => TagMappedProperties[tag].Value != null)
                    .Select(tag => TagMappedProperties[tag].AssembleValueString(b2bCon == null ? String.Empty : b2bCon.SenderIP));
                result.SetStringValues(1, current.ToArray());
                if (DebugEngine.WantMethodAudit("updateSubscription")) DebugEngine.CreateLogEntry("updateSubscription\tEND\t" + clientLocation, EventLogEntryType.SuccessAudit);
                return result;
            }
            finally
            {
                if (lockWasTaken)
                {
                    Monitor.Exit(this._UpdateSubscriptionLock);
                }
            }
        }

        /// <summary>
        /// Bool slot 0 is false when the tag is unknown or on any exception, otherwise the
        /// property's own WriteValue result.
        /// </summary>
        internal ValueWrapper writeValue(String clientLocation, String callerId, String propertyTag, String value)
        {
            var result = new ValueWrapper { ClientLocation = clientLocation, CallerId = callerId };
            result.SetBoolValue(0, false);
            try
            {
                // ConcurrentDictionary throws on a null key, so a null tag ends in the outer catch
                // with false.
                if (TagMappedProperties.ContainsKey(propertyTag))
                {
                    try
                    {
                        var property = TagMappedProperties[propertyTag];
                        var success = property.WriteValue(value);
                        result.SetBoolValue(0, success);
                    }
                    catch (Exception ex)
                    {
                        var methodName = String.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                        DebugEngine.CreateLogEntry(methodName + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                var methodName = String.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(methodName + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Bool slot 0 carries SimpleModbusDevice.IsEval and string slot 0 its Limit as text.
        /// </summary>
        internal ValueWrapper getEvalInfo(String clientLocation, String callerId)
        {
            var result = new ValueWrapper { ClientLocation = clientLocation, CallerId = callerId };
            try
            {
                result.SetBoolValue(0, SimpleModbusDevice.IsEval);
                result.SetStringValue(0, SimpleModbusDevice.Limit.ToString());
            }
            catch (Exception ex)
            {
                var methodName = String.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(methodName + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Lists network interfaces that are up, leaving out loopback unless includeLoopback is
        /// set. The returned wrapper has no client location or caller id.
        /// </summary>
        internal ValueWrapper getNicInfo(Boolean includeLoopback)
        {
            var result = new ValueWrapper();
            try
            {
                var nicData = new List<Object>();
                var nics = NetworkInterface.GetAllNetworkInterfaces().Where(nic => nic.OperationalStatus == OperationalStatus.Up && (nic.NetworkInterfaceType != NetworkInterfaceType.Loopback || includeLoopback));
                // One string slot per interface, so the slot index equals the interface's position
                // in enumeration order.
                result = new ValueWrapper(nics.Count(), 0, 0, 0);
                foreach (var nic in nics)
                {
                    // Only IPv4 unicast addresses are kept; the first one is reported, or null
                    // when the interface has none.
                    var ipV4 = nic.GetIPProperties().UnicastAddresses.Where(ipAddressInfo => ipAddressInfo.Address.AddressFamily == AddressFamily.InterNetwork).Select(ipAddressInfo => ipAddressInfo.Address.ToString());
                    result.SetStringValues(nicData.Count, nic.Id, nic.Name, ipV4.FirstOrDefault());
                    nicData.Add(new { ModbusNicId = nic.Id, ModbusNicName = nic.Name, ModbusNicIPv4 = ipV4.FirstOrDefault() });
                }
                // The same data is also attached as a list of named-field objects for callers that
                // read AnyValue.
                result.AnyValue = nicData;
            }
            catch (Exception ex)
            {
                var methodName = String.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(methodName + ex.Message);
            }
            return result;
        }

        #endregion

        /// <summary>
        /// Storage lock to be used when device configuration is changing.
        /// </summary>
        private readonly Object _ConfigurationLock = new Object();

        #endregion

        #region Public properties

        /// <summary>
        /// False if the constructor threw; serverIsReady reports this flag.
        /// </summary>
        public Boolean Ready { get; private set; }
        public DateTime StartupTime { get; private set; }
        public ExtensionSettings Settings { get; private set; }
        /// <summary>
        /// Assigned outside this class through the internal setter; updateSubscription attaches it
        /// to newly subscribed properties under the key "Default".
        /// </summary>
        public IValueDistributor DefaultValueDistributor { get; internal set; }
        public IEventDistributor DefaultEventDistributor { get; internal set; }
        public IInformationDistributor DefaultInformationDistributor { get; internal set; }
        /// <summary>
        /// Device, object and property dictionaries are keyed by tag, filled by loadConfiguration
        /// and emptied by CleanUp.
        /// </summary>
        public ConcurrentDictionary<String, SimpleModbusDevice> TagMappedDevices { get; private set; }
        public ConcurrentDictionary<String, SimpleModbusObject> TagMappedObjects { get; private set; }
        public ConcurrentDictionary<String, SimpleModbusProperty> TagMappedProperties { get; private set; }
        /// <summary>
        /// Property tags per client location; the lists are plain List instances changed only under
        /// _UpdateSubscriptionLock and sorted before being persisted.
        /// </summary>
        public ConcurrentDictionary<String, List<String>> Subscriptions { get; private set; }
        /// <summary>
        /// Last exception caught by the constructor, storeSubscriptions, loadSubscriptions or
        /// CleanUp; other methods only log.
        /// </summary>
        public Exception LastException { get; private set; }

        #endregion

        #region Public methods

        /// <summary>
        /// Creates the dictionaries first so the connector stays usable for calls even if a later
        /// step throws. Ready is set last, so any exception leaves it false and is kept in
        /// LastException.
        /// </summary>
        public ModbusConnector(ExtensionSettings settings)
        {
            try
            {
                TagMappedDevices = new ConcurrentDictionary<String, SimpleModbusDevice>();
                TagMappedObjects = new ConcurrentDictionary<String, SimpleModbusObject>();
                TagMappedProperties = new ConcurrentDictionary<String, SimpleModbusProperty>();
                Subscriptions = new ConcurrentDictionary<String, List<String>>();
                this.Settings = settings;
                this.StartupTime = DateTime.UtcNow;
                SimpleModbusProperty.SetUpStaticBehaviour(settings);
                SimpleModbusBase.TagAddressingScheme = settings.ModbusTagAddressingScheme;
                SimpleModbusDevice.Pu = ImageHelper.Extract(Resources.ICONAG66s, 0, ' ').D(Extension.PID).ToS();
                SimpleModbusDevice.Ps = ImageHelper.Extract(Resources.ICONAG66s, 1, ' ').D(Extension.PID).ToS();
                // A null or empty separator setting falls back to the current culture's decimal
                // separator.
                Tools.NumberFormat.NumberDecimalSeparator = String.IsNullOrEmpty(settings.NumberDecimalSeparator) ? CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator : settings.NumberDecimalSeparator;
                this.Ready = true;
            }
            catch (Exception ex)
            {
                var methodName = String.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(methodName + ex.Message);
                this.LastException = ex;
            }
        }

        /// <summary>
        /// Serializes the whole Subscriptions dictionary, covering every client, to JSON and stores
        /// it compressed in application settings.
        /// </summary>
        private void storeSubscriptions()
        {
            try
            {
                var serializedSubscriptions = JsonConvert.SerializeObject(this.Subscriptions);
                ModbusConnect.Properties.Settings.Default.Subscriptions = serializedSubscriptions.Compress();
                ModbusConnect.Properties.Settings.Default.Save();
            }
            catch (Exception ex)
            {
                var methodName = String.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(methodName + ex.Message);
                this.LastException = ex;
            }
        }

        /// <summary>
        /// Replays stored subscriptions through updateSubscription with removal enabled. Clients
        /// stored with no tags are skipped, and an empty store leaves success true with nothing
        /// done.
        /// </summary>
        private Boolean loadSubscriptions()
        {
            var success = true; // Only checks if loaded subscriptions contained in deserialized subscriptions, not all devices, so "success" might be "false" but valid nevertheless
            try
            {
                var serializedSubscriptions = ModbusConnect.Properties.Settings.Default.Subscriptions.Decompress();
                if (!String.IsNullOrEmpty(serializedSubscriptions))
                {
                    var deserializedSubscriptions = JsonConvert.DeserializeObject<Dictionary<String, String[]>>(serializedSubscriptions);
                    foreach (var clientPropertyTags in deserializedSubscriptions.Where(s => s.Value.Count() > 0))
                    {
                        var subscriptionResult = this.updateSubscription(clientPropertyTags.Key, typeof(ModbusConnector).FullName, clientPropertyTags.Value, true);
                        var loadedPropertyCount = subscriptionResult.GetStringValues(0).Length;
                        // Example: a client stored with 5 tags of which only 4 are registered now
                        // yields 5 != 4, so success turns false while the 4 stay subscribed.
                        success &= (clientPropertyTags.Value.Length == loadedPropertyCount);
                    }
                }
            }
            catch (Exception ex)
            {
                var methodName = String.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(methodName + ex.Message);
                this.LastException = ex;
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Releases every device before emptying the three tag dictionaries, under the
        /// configuration lock. Subscriptions is left untouched; activateConfigurationWorker
        /// replaces it separately.
        /// </summary>
        public void CleanUp()
        {
            try
            {
                lock (this._ConfigurationLock)
                {
                    foreach (var modbusDevice in this.TagMappedDevices.Values)
                    {
                        modbusDevice.Release();
                    }
                    this.TagMappedDevices.Clear();
                    this.TagMappedObjects.Clear();
                    this.TagMappedProperties.Clear();
                }
            }
            catch (Exception ex)
            {
                var methodName = String.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(methodName + ex.Message);
                this.LastException = ex;
            }
            finally
            {
            }
        }

        #endregion
    }
}
