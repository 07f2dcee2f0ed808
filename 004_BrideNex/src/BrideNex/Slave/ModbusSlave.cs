/*
 * Acts as a Modbus slave. It owns one DataStore, a set of named TCP, UDP, RTU or ASCII listeners,
 * and three background threads that pass events to subscribers in batches. A listener raises
 * OnIncomingModbusRequest, and setupModbusRequestExecution updates statistics and calls
 * executeRequest, which validates the request in a fixed order and then reads or writes the
 * DataStore; the result goes back through the same listener's SendResponse and setResponse.
 * DataStore read and change notifications and all log entries are only enqueued on the calling
 * thread, and the poll threads drain these queues every 100 or 200 ms and raise the public events.
 * Licence state, slave ID, register mode and byte order are fixed by the constructor, while
 * listeners and the supported-function flags can change at any time; Dispose closes the listeners
 * and clears mDoCheck so the poll loops end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using BrideNex.Core;
using BrideNex.DataAdapter;

namespace BrideNex.Slave
{
    /// <summary>
    /// Holds the listeners, the DataStore and four queues for one slave device. The queues are
    /// touched from listener threads, from DataStore callers and from three poll threads, so every
    /// Enqueue, Clear and Dequeue takes a lock on the queue object itself.
    /// </summary>
    public class ModbusSlave : IDisposable
    {
        /// <summary>
        /// Starts as a fresh GUID from the field initializer and is replaced by another fresh one
        /// in every constructor through SetDeviceGuid, so each instance gets its own; ToString
        /// includes it.
        /// </summary>
        public System.Guid DeviceGuid
        {
            get { return mDeviceGuid; }
        }

        /// <summary>
        /// Returns the live dictionary keyed by listener name, not a copy. The AddOrReplace methods
        /// and RemoveListener keep event subscriptions in step with it, and
        /// setupModbusRequestExecution finds the replying listener in it by the sender's Name.
        /// </summary>
        public Dictionary<string, ModbusListener> Listener
        {
            get { return mListener; }
        }

        /// <summary>
        /// Each SupportsFunction flag starts true and is read by eMBFunctionSupported on every
        /// request, so clearing one makes the next request with that code get exception 01 (illegal
        /// function) without touching any listener. Only codes 1 to 6, 8, 15, 16 and 23 have a
        /// flag; any other code is refused.
        /// </summary>
        public bool SupportsFunction01
        {
            get { return mSupportsFunction01; }
            set { mSupportsFunction01 = value; }
        }

        public bool SupportsFunction02
        {
            get { return mSupportsFunction02; }
            set { mSupportsFunction02 = value; }
        }

        public bool SupportsFunction03
        {
            get { return mSupportsFunction03; }
            set { mSupportsFunction03 = value; }
        }

        public bool SupportsFunction04
        {
            get { return mSupportsFunction04; }
            set { mSupportsFunction04 = value; }
        }

        public bool SupportsFunction05
        {
            get { return mSupportsFunction05; }
            set { mSupportsFunction05 = value; }
        }

        public bool SupportsFunction06
        {
            get { return mSupportsFunction06; }
            set { mSupportsFunction06 = value; }
        }

        public bool SupportsFunction08
        {
            get { return mSupportsFunction08; }
            set { mSupportsFunction08 = value; }
        }

        public bool SupportsFunction15
        {
            get { return mSupportsFunction15; }
            set { mSupportsFunction15 = value; }
        }

        public bool SupportsFunction16
        {
            get { return mSupportsFunction16; }
            set { mSupportsFunction16 = value; }
        }

        public bool SupportsFunction23
        {
            get { return mSupportsFunction23; }
            set { mSupportsFunction23 = value; }
        }

        /// <summary>
        /// The list and array delegates receive a whole batch gathered by a poll thread since its
        /// previous pass, never a single item, and they are invoked on that background thread.
        /// </summary>
        public delegate void OnDataStoreItemChangeDelegate(List<DataStoreItemChangeEventArgs> e);

        public delegate void OnDataStoreItemReadDelegate(List<DataStoreItemReadEventArgs> e);

        public delegate void OnIncomingLogEntryDelegate(LogEntry[] e);

        /// <summary>
        /// The sender is the listener whose connection state changed, passed through unchanged by
        /// listener_OnConnectionStateChange.
        /// </summary>
        public delegate void OnPortStateChangeDelegate(object sender, eConnectionState e);

        //Event fires when datastore value changes
        public event OnDataStoreItemChangeDelegate OnDataStoreItemChange;

        //Event fires when datastore value is read
        public event OnDataStoreItemReadDelegate OnDataStoreItemRead;

        //Event fires when new diagnostic log entry is provided
        public event OnIncomingLogEntryDelegate OnIncomingLogEntry;

        //Event is raised when any port changes its state/status
        public event OnPortStateChangeDelegate OnPortStateChange;

        //Fires up OnPortStateChange event.
        private void RaiseOnPortStateChange(object sender, eConnectionState state)
        {
            // Unlike the three batched events, this one is raised at once on the thread that
            // reports the listener's state change, with no queue in between; with no subscriber
            // the change is dropped.
            if (OnPortStateChange != null)
                OnPortStateChange(sender, state);
        }

        //helper function to put a received data store item to the queue
        private void putDataStoreItemReadToQueue(DataStoreItemReadEventArgs e)
        {
            // Called by DataStore through the read handler registered in the constructor, on
            // whichever thread did the read. The lock pairs with the snapshot and clear in
            // checkAndProcessDataStoreItemReadQueue, so no item is lost between ToArray and Clear.
            lock (mEventsDataStoreItemRead)
            {
                mEventsDataStoreItemRead.Enqueue(e);
            }
        }

        //helper function to check if items for OnDataStoreItemRead are to process
        private void checkAndProcessDataStoreItemReadQueue()
        {
            // Poll loop that runs on its own background thread from startThreads. It ends only
            // after Dispose clears mDoCheck, and only when control returns to this check, so each
            // loop finishes its current pass first.
            while (mDoCheck)
            {
                try
                {
                    // The 100 ms sleep sets the batch size: all reads made during one interval
                    // reach OnDataStoreItemRead as one list.
                    Thread.Sleep(100);

                    int itemsToProcess = mEventsDataStoreItemRead.Count;

                    if (itemsToProcess > 0)
                    {
                        // With no subscriber the items are thrown away rather than kept, so a
                        // handler attached later does not receive reads that earlier passes
                        // dropped.
                        if (OnDataStoreItemRead != null)
                        {
                            List<DataStoreItemReadEventArgs> list = new List<DataStoreItemReadEventArgs>();

                            lock (mEventsDataStoreItemRead)
                            {
                                // Snapshot and clear happen under one lock, so items enqueued
                                // meanwhile wait for the next pass instead of being lost or
                                // delivered twice.
                                list.AddRange(mEventsDataStoreItemRead.ToArray());
                                mEventsDataStoreItemRead.Clear();
                            }
                            // The handler runs outside the lock so DataStore threads can keep
                            // enqueueing while it works. If it throws, the batch has already been
                            // removed and the catch below logs the exception.
                            OnDataStoreItemRead(list);
                        }

                        else
                        {
                            lock (mEventsDataStoreItemRead)
                                mEventsDataStoreItemRead.Clear();
                        }
                    }

                    // Trimming starts only once the queue is above capacity plus 10 percent, and
                    // then cuts it back to capacity by dropping the oldest items. With the default
                    // 1000 it starts above 1100 (1000 + 1000 / 10) and dequeues down to 1000, so
                    // trimming happens in bursts rather than per item. This queue reuses the
                    // diagnostic log capacity as its limit.
                    if (mEventsDataStoreItemRead.Count > mMaxCapacityLogEntrys + mMaxCapacityLogEntrys / 10)
                    {
                        lock (mEventsDataStoreItemRead)
                        {
                            while (mEventsDataStoreItemRead.Count > mMaxCapacityLogEntrys)
                            {
                                mEventsDataStoreItemRead.Dequeue();
                            }
                        }
                    }
                }
                catch (Exception exp)
                {
                    // Any exception in a pass becomes an Error log entry and the loop keeps
                    // running, so a throwing subscriber does not stop later deliveries.
                    putLogEntryToQueue(
                        this,
                        new LogEntry(
                            DateTime.Now,
                            mAssemblyName,
                            "loop exception: " + exp.Message + " stacktrace:" + exp.StackTrace,
                            eLogLevel.Error));
                }
            }
        }

        //helper function to put a received data store item to the queue
        private void putDataStoreItemChangedToQueue(DataStoreItemChangeEventArgs e)
        {
            // Every change reported by DataStore is queued for OnDataStoreItemChange, including
            // writes that leave the value the same.
            lock (mEventsDataStoreItemChange)
            {
                mEventsDataStoreItemChange.Enqueue(e);
            }

            // Only real changes are logged, with OldValue and NewValue compared by Equals, so
            // writing 5 over 5 queues an event but adds no log entry. The entry records the
            // region, the address, both values and the activator passed to DataStore, such as
            // Modbus or Directly.
            if (!e.OldValue.Equals(e.NewValue))
            {
                putLogEntryToQueue(
                   this,
                   new LogEntry(
                       DateTime.Now,
                       mAssemblyName,
                       "SITE B/SETUP COMPLETE " +
                       e.ModbusRegion + " Address " + e.Address.ToString() + " Old " + e.OldValue.ToString() +
                       " New " +
                       e.NewValue.ToString() + " Event Source "
                       + e.DataStoreEventActivator.ToString(),
                       eLogLevel.Information));
            }
        }

        //helper function to check if items for OnDataStoreItemChange are to process
        private void checkAndProcessDataStoreItemChangeQueue()
        {
            // Uses the same polling scheme as checkAndProcessDataStoreItemReadQueue for change
            // events, with its own thread, 100 ms interval and capacity trim.
            while (mDoCheck)
            {
                try
                {
                    Thread.Sleep(100);

                    int itemsToProcess = mEventsDataStoreItemChange.Count;

                    if (itemsToProcess > 0)
                    {
                        if (OnDataStoreItemChange != null)
                        {
                            List<DataStoreItemChangeEventArgs> list = null;

                            lock (mEventsDataStoreItemChange)
                            {
                                // The list is built from a copy inside the lock and the queue is
                                // then cleared, so the handler gets a list of its own and the
                                // queue is free for new changes at once.
                                list = new List<DataStoreItemChangeEventArgs>(mEventsDataStoreItemChange.ToArray());
                                mEventsDataStoreItemChange.Clear();
                            }

                            OnDataStoreItemChange(list);
                        }

                        else
                        {
                            // Without a subscriber, queued changes are discarded in each pass;
                            // those where the value really changed still appear in the diagnostic
                            // log.
                            lock (mEventsDataStoreItemChange)
                                mEventsDataStoreItemChange.Clear();
                        }
                    }

                    // Same trim rule as the read loop: once the queue is above capacity plus a
                    // tenth, it is cut back to capacity, oldest first.
                    if (mEventsDataStoreItemChange.Count > mMaxCapacityLogEntrys + mMaxCapacityLogEntrys / 10)
                    {
                        lock (mEventsDataStoreItemChange)
                        {
                            while (mEventsDataStoreItemChange.Count > mMaxCapacityLogEntrys)
                            {
                                mEventsDataStoreItemChange.Dequeue();
                            }
                        }
                    }
                }
                catch (Exception exp)
                {
                    // Errors in this loop are logged and the loop continues, even when they come
                    // from the OnDataStoreItemChange handler.
                    putLogEntryToQueue(
                       this,
                       new LogEntry(
                           DateTime.Now,
                           mAssemblyName,
                           "loop exception: " + exp.Message + " stacktrace:" + exp.StackTrace,
                           eLogLevel.Error));
                }
            }


        }

        //helper function to put LogEntry to the queues
        private void putLogEntryToQueue(object sender, LogEntry e)
        {
            // Each entry goes to two queues. The first is drained into OnIncomingLogEntry; the
            // second keeps history for the GetDiagnosticLog variants and is only ever shortened by
            // trimming. The (object, LogEntry) signature lets a listener's OnIncomingLogEntry
            // event be subscribed to this method directly, and separate locks mean a reader of one
            // queue never blocks the other.
            lock (mLogEntrysToEventHandler)
            {
                mLogEntrysToEventHandler.Enqueue(e);
            }

            lock (mLogEntryBinaryFile)
            {
                mLogEntryBinaryFile.Enqueue(e);
            }
        }

        //helper function to check and raise OnIncomingLogEntry event
        private void checkAndProcessLogEntryQueue()
        {
            // The log loop polls every 200 ms, half as often as the data-store loops.
            while (mDoCheck)
            {
                try
                {
                    Thread.Sleep(200);

                    if (mLogEntrysToEventHandler.Count > 0)
                    {
                        // Unlike the data-store loops, this one keeps entries queued when nobody
                        // subscribes, bounded only by the trim below, so a handler attached later
                        // first receives the most recent backlog.
                        if (OnIncomingLogEntry != null)
                        {
                            LogEntry[] list = null;

                            lock (mLogEntrysToEventHandler)
                            {
                                list = mLogEntrysToEventHandler.ToArray();
                                mLogEntrysToEventHandler.Clear();
                            }
                            // Invoked outside the lock with an array copy, so the handler may keep
                            // the array.
                            OnIncomingLogEntry(list);
                        }

                        // Both trims sit inside the Count check, so they run only in a pass that
                        // found entries waiting for the handler. With capacity 1000 and no
                        // subscriber, the handler queue grows past 1100 and is then cut back to
                        // the newest 1000.
                        if (mLogEntrysToEventHandler.Count > mMaxCapacityLogEntrys + mMaxCapacityLogEntrys / 10)
                        {
                            lock (mLogEntrysToEventHandler)
                            {
                                while (mLogEntrysToEventHandler.Count > mMaxCapacityLogEntrys)
                                {
                                    mLogEntrysToEventHandler.Dequeue();
                                }
                            }
                        }

                        // The history queue is bounded the same way; once it passes capacity plus
                        // a tenth, its oldest entries drop out of GetDiagnosticLog.
                        if (mLogEntryBinaryFile.Count > mMaxCapacityLogEntrys + mMaxCapacityLogEntrys / 10)
                        {
                            lock (mLogEntryBinaryFile)
                            {
                                while (mLogEntryBinaryFile.Count > mMaxCapacityLogEntrys)
                                {
                                    mLogEntryBinaryFile.Dequeue();
                                }
                            }
                        }
                    }
                }
                catch (Exception exp)
                {
                    // The error entry itself goes through putLogEntryToQueue, so this same loop
                    // delivers it in a later pass.
                    putLogEntryToQueue(
                        this,
                        new LogEntry(
                            DateTime.Now,
                            mAssemblyName,
                            "loop exception: " + exp.Message + " stacktrace:" + exp.StackTrace,
                            eLogLevel.Error));
                }
            }
        }

        //constructor with default registermode
        public ModbusSlave(
            string User,
            string Serial,
            int SlaveID)
        {
            // Licence values are stored and evaluated before SlaveID is checked, so even a
            // constructor that throws on SlaveID has already set them in LicenseState. IsLicensed
            // and LicenceMessage are cached here and never re-evaluated by this class;
            // executeRequest refuses requests with exception 06 while IsLicensed is false, and the
            // DataStore gets the same pair.
            LicenseState.SetLicenseCode(User);
            LicenseState.SetLicenseKey(Serial);

            IsLicensed = LicenseState.IsLicenseValid();

            LicenceMessage = GetLicenceMessage();

            // Valid slave IDs are 1 to 247. A value of 0 or 248 throws ArgumentException before
            // any DataStore, listener or thread is created.
            if (SlaveID < 1 || SlaveID > 247)
            {
                throw new ArgumentException("The SlaveID must be in the range 1..247");
            }

            mSlaveID = SlaveID;
            // This overload always uses 16-bit registers. mByteOrder is not assigned here, so it
            // keeps the default eByteOrder value when passed to DataStore.
            mRegisterMode = eRegisterMode._16Bit;
            SetDeviceGuid(Guid.NewGuid());

            // Entries queued during construction are not lost: the queues are created by field
            // initializers, and the log thread started at the end delivers them once a handler is
            // attached.
            putLogEntryToQueue(
                this,
                new LogEntry(
                    DateTime.Now,
                    mAssemblyName,
                    "- SITE B/PROGRAM INSTARTED SucessFully - SlaveID: " + mSlaveID.ToString() + ", RegisterMode: " + mRegisterMode.ToString(),
                    eLogLevel.Information));

            // The DataStore receives the register mode, byte order and licence state set here.
            // This class offers no way to change mode or byte order later, so they decide register
            // widths for the whole life of the instance.
            mDataAdapter = new DataStore(
                    mRegisterMode,
                    mByteOrder,
                    IsLicensed,
                    LicenceMessage);

            putLogEntryToQueue(
                this,
                new LogEntry(
                    DateTime.Now,
                    mAssemblyName,
                    "/SITE B/PROGRAM - New datastore instance created.",
                    eLogLevel.Information));

            //register to the eventhandlers for changes or read actions
            mDataAdapter.AddChangeHandler(new DataStore.DataStoreChangeHandler(putDataStoreItemChangedToQueue));

            // From here on, DataStore accesses from Modbus requests and from GetValue or SetValue
            // call back into the queueing helpers; delivery to the public events waits for the
            // threads started next.
            mDataAdapter.AddReadHandler(new DataStore.DataStoreReadHandler(putDataStoreItemReadToQueue));

            putLogEntryToQueue(
                this,
                new LogEntry(
                    DateTime.Now,
                    mAssemblyName,
                    "- SITE B/PROGRAM - The DataAdapter registered to OnDataStoreItemChange and OnDataStoreItemRead events.",
                    eLogLevel.Information));

            //start enqueue and event thread
            startThreads();
        }


        //constructor with specific registermode
        public ModbusSlave(
            string User,
            string Serial,
            int SlaveID,
            eRegisterMode RegisterMode)
        {
            // Same sequence as the first constructor but with a register mode chosen by the
            // caller; the byte order is still left at its default.
            LicenseState.SetLicenseCode(User);
            LicenseState.SetLicenseKey(Serial);

            IsLicensed = LicenseState.IsLicenseValid();

            LicenceMessage = GetLicenceMessage();

            if (SlaveID < 1 || SlaveID > 247)
            {
                throw new ArgumentException("The SlaveID must be in the range 1..247");
            }

            mSlaveID = SlaveID;
            // The register mode decides how executeRequest groups write bytes (2 per register for
            // _16Bit, 4 for _32Bit) and whether SetValue(UInt32) accepts values above 65535.
            mRegisterMode = RegisterMode;
            SetDeviceGuid(Guid.NewGuid());

            putLogEntryToQueue(
                this,
                new LogEntry(
                DateTime.Now,
                mAssemblyName,
                "- SITE B/PROGRAM INSTARTED SucessFully - SlaveID: " + mSlaveID.ToString() + ", RegisterMode: " + mRegisterMode.ToString(),
                eLogLevel.Information));

            mDataAdapter = new DataStore(
                    mRegisterMode,
                    mByteOrder,
                    IsLicensed,
                    LicenceMessage);

            putLogEntryToQueue(
                    this,
                    new LogEntry(
                        DateTime.Now,
                        mAssemblyName,
                        "SITE B/PROGRAM - New datastore instance created. SlaveID: " + mSlaveID.ToString(),
                        eLogLevel.Information));

            //register to the eventhandlers for changes or read actions
            mDataAdapter.AddChangeHandler(new DataStore.DataStoreChangeHandler(putDataStoreItemChangedToQueue));

            mDataAdapter.AddReadHandler(new DataStore.DataStoreReadHandler(putDataStoreItemReadToQueue));

            putLogEntryToQueue(
                this,
                new LogEntry(
                    DateTime.Now,
                    mAssemblyName,
                    "- SITE B/PROGRAM - The DataAdapter registered to OnDataStoreItemChange and OnDataStoreItemRead events.",
                    eLogLevel.Information));

            //start enqueue and event thread
            startThreads();
        }

        //constructor with specific registermode and byteorder
        public ModbusSlave(
            string User,
            string Serial,
            int SlaveID,
            eRegisterMode RegisterMode,
            eByteOrder ByteOrder)
        {
            // Fullest form: the caller chooses both register mode and byte order, and the byte
            // order is assigned before the DataStore is built so the store uses it.
            LicenseState.SetLicenseCode(User);
            LicenseState.SetLicenseKey(Serial);

            IsLicensed = LicenseState.IsLicenseValid();

            LicenceMessage = GetLicenceMessage();

            if (SlaveID < 1 || SlaveID > 247)
            {
                throw new ArgumentException("The SlaveID must be in the range 1..247");
            }
            mByteOrder = ByteOrder;
            mSlaveID = SlaveID;
            mRegisterMode = RegisterMode;
            SetDeviceGuid(Guid.NewGuid());

            putLogEntryToQueue(
                this,
                new LogEntry(
                    DateTime.Now,
                    mAssemblyName,
                    "- SITE B/PROGRAM INSTARTED SucessFully - SlaveID: " + mSlaveID.ToString() + ", RegisterMode: " + mRegisterMode.ToString(),
                    eLogLevel.Information));

            mDataAdapter = new DataStore(
                    mRegisterMode,
                    mByteOrder,
                    IsLicensed,
                    LicenceMessage);

            putLogEntryToQueue(
                this,
                new LogEntry(
                    DateTime.Now,
                    mAssemblyName,
                    "SITE B/PROGRAM - New datastore instance created. SlaveID: " + mSlaveID.ToString(),
                    eLogLevel.Information));

            //register to the eventhandlers for changes or read actions
            mDataAdapter.AddChangeHandler(new DataStore.DataStoreChangeHandler(putDataStoreItemChangedToQueue));

            mDataAdapter.AddReadHandler(new DataStore.DataStoreReadHandler(putDataStoreItemReadToQueue));

            putLogEntryToQueue(
                this,
                new LogEntry(
                    DateTime.Now,
                    mAssemblyName,
                    "- SITE B/PROGRAM - The DataAdapter registered to OnDataStoreItemChange and OnDataStoreItemRead events.",
                    eLogLevel.Information));

            //start enqueue and event thread
            startThreads();
        }
        
        //Shuts down all Listeners with release of all used resources
        public void Dispose()
        {
            ((IDisposable)this).Dispose();
        }

        //explicit IDisposable implementation
        void IDisposable.Dispose()
        {
            // Both Dispose() and the explicit IDisposable.Dispose end here with fDisposing true.
            // The finalizer passes false, but Dispose(bool) does the same work in both cases.
            Dispose(true);
        }

        //Finalizer
        ~ModbusSlave()
        {
            // If the object is collected without being disposed, this runs the same shutdown as
            // Dispose.
            Dispose(false);
        }

        //Implement IDisposable: here the destructoring GarbageCollection stuff is beeing proceeded
        protected virtual void Dispose(bool fDisposing)
        {
            // Closes and disposes each non-null listener in mListener but leaves it in the
            // dictionary with its event subscriptions in place. The flag is cleared last, so the
            // poll threads can still deliver while the listeners shut down.
            foreach (ModbusListener listener in mListener.Values)
            {
                if (listener != null)
                {
                    listener.Close();
                    listener.Dispose();
                }
            }

            // Each poll loop finishes its current pass and then exits; anything queued after that
            // is never delivered.
            mDoCheck = false;
        }

        /// <summary>
        /// Starts one background thread per queue consumer. IsBackground lets the process exit
        /// without waiting for them, and the names identify them in a debugger. The Thread objects
        /// are not kept, and each constructor calls this once.
        /// </summary>
        private void startThreads()
        {
            //thread is not stopped by closing all ports therefore variable mDoCheck is used
            Thread otherThreadEvents = new Thread(checkAndProcessLogEntryQueue);
            otherThreadEvents.Name = "ModbusSlave.checkAndProcessLogEntryQueue";
            otherThreadEvents.IsBackground = true;
            otherThreadEvents.Start();

            Thread otherThreadDataStoreItemChange = new Thread(checkAndProcessDataStoreItemChangeQueue);
            otherThreadDataStoreItemChange.Name = "ModbusSlave.checkAndProcessDataStoreItemChangeQueue";
            otherThreadDataStoreItemChange.IsBackground = true;
            otherThreadDataStoreItemChange.Start();

            Thread otherThreadDataStoreItemRead = new Thread(checkAndProcessDataStoreItemReadQueue);
            otherThreadDataStoreItemRead.Name = "ModbusSlave.checkAndProcessDataStoreItemReadQueue";
            otherThreadDataStoreItemRead.IsBackground = true;
            otherThreadDataStoreItemRead.Start();
        }

        /// <summary>
        /// Produces text such as " Slave-ID: 5 Registermode: 16Bit GUID: " followed by the GUID,
        /// formatted with the invariant culture. Any register mode other than _16Bit prints as
        /// 32Bit.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(" Slave-ID: ");
            sb.Append(mSlaveID.ToString());
            sb.Append(" Registermode: ");
            sb.Append(mRegisterMode.Equals(eRegisterMode._16Bit) ? "16Bit" : "32Bit");
            sb.Append(" GUID: ");
            sb.Append(DeviceGuid.ToString());

            return String.Format(CultureInfo.InvariantCulture, sb.ToString());
        }

        //creates a Modbus slave Listener with a modbus tcp controller
        public void AddOrReplaceListener_TCP(
            string ListenerName)
        {
            // An existing listener with this name is detached first: its three events are
            // unsubscribed, it is closed through closeAdapter with errors ignored, and it is
            // removed, so an old and a new listener never both deliver requests to this slave.
            // Unsubscribing with a freshly created delegate works because delegates compare equal
            // by target and method.
            if (mListener.ContainsKey(ListenerName))
            {
                mListener[ListenerName].OnIncomingLogEntry -= new System.EventHandler<LogEntry>(putLogEntryToQueue);
                mListener[ListenerName].OnIncomingModbusRequest -= new System.EventHandler<ModbusRequest>(setupModbusRequestExecution);
                mListener[ListenerName].OnConnectionStateChange -= new ModbusListener.ConnectionStateChangeEventHandler(listener_OnConnectionStateChange);
                closeAdapter(mListener[ListenerName]);
                mListener.Remove(ListenerName);

                putLogEntryToQueue(this,
                    new LogEntry(DateTime.Now, mAssemblyName, "Listener: " + ListenerName + " has been removed.", eLogLevel.Information));
            }

            // The new listener shares mStatistics with this slave and receives the slave ID. Its
            // log entries, requests and state changes are routed to the three handlers before it
            // is opened, so nothing it raises during Open is missed.
            ModbusListener ml = new TcpModbusListener(ListenerName, mStatistics);
            ml.SlaveID = mSlaveID;
            ml.OnIncomingLogEntry += new System.EventHandler<LogEntry>(putLogEntryToQueue);
            ml.OnIncomingModbusRequest += new System.EventHandler<ModbusRequest>(setupModbusRequestExecution);
            ml.OnConnectionStateChange += new ModbusListener.ConnectionStateChangeEventHandler(listener_OnConnectionStateChange);

            // Added to the dictionary before Open so that setupModbusRequestExecution can find it
            // by name as soon as requests arrive. Add cannot hit a duplicate here, because any old
            // entry was removed above.
            mListener.Add(ListenerName, ml);

            putLogEntryToQueue(this,
                new LogEntry(DateTime.Now, mAssemblyName, "Listener: " + ListenerName + " has been added.", eLogLevel.Information));

            try
            {
                // Open receives the slave's register mode. If it throws, the catch undoes the
                // subscriptions and the dictionary entry, logs the error and rethrows, so no
                // half-opened listener stays registered.
                ml.Open(this.GetRegisterMode());
            }
            catch (Exception exp)
            {
                putLogEntryToQueue(this,
                    new LogEntry(DateTime.Now, mAssemblyName, exp.Message + " stacktrace:" + exp.StackTrace, eLogLevel.Error));

                //remove listener in order to provide correct listener start up in future
                mListener[ListenerName].OnIncomingLogEntry -= new System.EventHandler<LogEntry>(putLogEntryToQueue);
                mListener[ListenerName].OnIncomingModbusRequest -= new System.EventHandler<ModbusRequest>(setupModbusRequestExecution);
                mListener[ListenerName].OnConnectionStateChange -= new ModbusListener.ConnectionStateChangeEventHandler(listener_OnConnectionStateChange);
                closeAdapter(mListener[ListenerName]);

                if (mListener.ContainsKey(ListenerName))
                {
                    mListener.Remove(ListenerName);
                    putLogEntryToQueue(this,
                        new LogEntry(DateTime.Now, mAssemblyName, "Listener: " + ListenerName + " has been removed.", eLogLevel.Information));
                }

                // The caller still sees the original failure. Because any earlier listener with
                // this name was already removed at the start, a failed replace leaves no listener
                // under that name at all.
                throw exp;

            }
        }

        //creates a Modbus slave Listener with a modbus tcp controller
        public void AddOrReplaceListener_TCP(
            string ListenerName,
            int LocalPort)
        {
            // Same replace-then-open sequence as the single-argument overload, but LocalPort is
            // passed to TcpModbusListener instead of leaving the port choice to it.
            if (mListener.ContainsKey(ListenerName))
            {
                mListener[ListenerName].OnIncomingLogEntry -= new System.EventHandler<LogEntry>(putLogEntryToQueue);
                mListener[ListenerName].OnIncomingModbusRequest -= new System.EventHandler<ModbusRequest>(setupModbusRequestExecution);
                mListener[ListenerName].OnConnectionStateChange -= new ModbusListener.ConnectionStateChangeEventHandler(listener_OnConnectionStateChange);
                closeAdapter(mListener[ListenerName]);
                mListener.Remove(ListenerName);

                putLogEntryToQueue(this,
                    new LogEntry(DateTime.Now, mAssemblyName, "Listener: " + ListenerName + " has been removed.", eLogLevel.Information));
            }

            // LocalPort is handed to the listener without any check in this class.
            ModbusListener ml = new TcpModbusListener(ListenerName, LocalPort, mStatistics);
            ml.SlaveID = mSlaveID;
            ml.OnIncomingLogEntry += new System.EventHandler<LogEntry>(putLogEntryToQueue);
            ml.OnIncomingModbusRequest += new System.EventHandler<ModbusRequest>(setupModbusRequestExecution);
            ml.OnConnectionStateChange += new ModbusListener.ConnectionStateChangeEventHandler(listener_OnConnectionStateChange);

            mListener.Add(ListenerName, ml);

            putLogEntryToQueue(this,
                new LogEntry(DateTime.Now, mAssemblyName, "Listener: " + ListenerName + " has been added.", eLogLevel.Information));

            try
            {
                ml.Open(this.GetRegisterMode());
            }
            catch (Exception exp)
            {
                putLogEntryToQueue(this,
                    new LogEntry(DateTime.Now, mAssemblyName, exp.Message + " stacktrace:" + exp.StackTrace, eLogLevel.Error));

                //remove listener in order to provide correct listener start up in future
                mListener[ListenerName].OnIncomingLogEntry -= new System.EventHandler<LogEntry>(putLogEntryToQueue);
                mListener[ListenerName].OnIncomingModbusRequest -= new System.EventHandler<ModbusRequest>(setupModbusRequestExecution);
                mListener[ListenerName].OnConnectionStateChange -= new ModbusListener.ConnectionStateChangeEventHandler(listener_OnConnectionStateChange);
                closeAdapter(mListener[ListenerName]);

                if (mListener.ContainsKey(ListenerName))
                {
                    mListener.Remove(ListenerName);
                    putLogEntryToQueue(this,
                        new LogEntry(DateTime.Now, mAssemblyName, "Listener: " + ListenerName + " has been removed.", eLogLevel.Information));
                }

                throw exp;
            }
        }

        //creates a Modbus slave Listener  with a modbus udp controller
        public void AddOrReplaceListener_UDP(
            string ListenerName)
        {
            // UDP variant: apart from creating a UdpModbusListener, it follows the same detach,
            // subscribe, add, open and rollback steps as AddOrReplaceListener_TCP.
            if (mListener.ContainsKey(ListenerName))
            {
                mListener[ListenerName].OnIncomingLogEntry -= new System.EventHandler<LogEntry>(putLogEntryToQueue);
                mListener[ListenerName].OnIncomingModbusRequest -= new System.EventHandler<ModbusRequest>(setupModbusRequestExecution);
                mListener[ListenerName].OnConnectionStateChange -= new ModbusListener.ConnectionStateChangeEventHandler(listener_OnConnectionStateChange);
                closeAdapter(mListener[ListenerName]);
                mListener.Remove(ListenerName);

                putLogEntryToQueue(this,
                    new LogEntry(DateTime.Now, mAssemblyName, "Listener: " + ListenerName + " has been removed.", eLogLevel.Information));
            }

            ModbusListener ml = new UdpModbusListener(ListenerName, mStatistics);
            ml.SlaveID = mSlaveID;
            ml.OnIncomingLogEntry += new System.EventHandler<LogEntry>(putLogEntryToQueue);
            ml.OnIncomingModbusRequest += new System.EventHandler<ModbusRequest>(setupModbusRequestExecution);
            ml.OnConnectionStateChange += new ModbusListener.ConnectionStateChangeEventHandler(listener_OnConnectionStateChange);

            mListener.Add(ListenerName, ml);

            putLogEntryToQueue(this,
                new LogEntry(DateTime.Now, mAssemblyName, "Listener: " + ListenerName + " has been added.", eLogLevel.Information));

            try
            {
                ml.Open(GetRegisterMode());
            }
            catch (Exception exp)
            {
                putLogEntryToQueue(this,
                    new LogEntry(DateTime.Now, mAssemblyName, exp.Message + " stacktrace:" + exp.StackTrace, eLogLevel.Error));

                //remove listener in order to provide correct listener start up in future
                mListener[ListenerName].OnIncomingLogEntry -= new System.EventHandler<LogEntry>(putLogEntryToQueue);
                mListener[ListenerName].OnIncomingModbusRequest -= new System.EventHandler<ModbusRequest>(setupModbusRequestExecution);
                mListener[ListenerName].OnConnectionStateChange -= new ModbusListener.ConnectionStateChangeEventHandler(listener_OnConnectionStateChange);
                closeAdapter(mListener[ListenerName]);

                if (mListener.ContainsKey(ListenerName))
                {
                    mListener.Remove(ListenerName);
                    putLogEntryToQueue(this,
                        new LogEntry(DateTime.Now, mAssemblyName, "Listener: " + ListenerName + " has been removed.", eLogLevel.Information));
                }

                throw exp;
            }
        }


        //creates a Modbus slave Listener with a modbus udp controller
        public void AddOrReplaceListener_UDP(
            string ListenerName,
            int LocalPort)
        {
            // UDP with an explicit LocalPort; otherwise identical to the other UDP overload.
            if (mListener.ContainsKey(ListenerName))
            {
                mListener[ListenerName].OnIncomingLogEntry -= new System.EventHandler<LogEntry>(putLogEntryToQueue);
                mListener[ListenerName].OnIncomingModbusRequest -= new System.EventHandler<ModbusRequest>(setupModbusRequestExecution);
                mListener[ListenerName].OnConnectionStateChange -= new ModbusListener.ConnectionStateChangeEventHandler(listener_OnConnectionStateChange);
                closeAdapter(mListener[ListenerName]);
                mListener.Remove(ListenerName);

                putLogEntryToQueue(this,
                    new LogEntry(DateTime.Now, mAssemblyName, "Listener: " + ListenerName + " has been removed.", eLogLevel.Information));
            }

            ModbusListener ml = new UdpModbusListener(ListenerName, LocalPort, mStatistics);
            ml.SlaveID = mSlaveID;
            ml.OnIncomingLogEntry += new System.EventHandler<LogEntry>(putLogEntryToQueue);
            ml.OnIncomingModbusRequest += new System.EventHandler<ModbusRequest>(setupModbusRequestExecution);
            ml.OnConnectionStateChange += new ModbusListener.ConnectionStateChangeEventHandler(listener_OnConnectionStateChange);

            mListener.Add(ListenerName, ml);

            putLogEntryToQueue(this,
                new LogEntry(DateTime.Now, mAssemblyName, "Listener: " + ListenerName + " has been added.", eLogLevel.Information));

            try
            {
                ml.Open(this.GetRegisterMode());
            }
            catch (Exception exp)
            {
                putLogEntryToQueue(this,
                    new LogEntry(DateTime.Now, mAssemblyName, exp.Message + " stacktrace:" + exp.StackTrace, eLogLevel.Error));

                //remove listener in order to provide correct listener start up in future
                mListener[ListenerName].OnIncomingLogEntry -= new System.EventHandler<LogEntry>(putLogEntryToQueue);
                mListener[ListenerName].OnIncomingModbusRequest -= new System.EventHandler<ModbusRequest>(setupModbusRequestExecution);
                mListener[ListenerName].OnConnectionStateChange -= new ModbusListener.ConnectionStateChangeEventHandler(listener_OnConnectionStateChange);
                closeAdapter(mListener[ListenerName]);

                if (mListener.ContainsKey(ListenerName))
                {
                    mListener.Remove(ListenerName);
                    putLogEntryToQueue(this,
                        new LogEntry(DateTime.Now, mAssemblyName, "Listener: " + ListenerName + " has been removed.", eLogLevel.Information));
                }

                throw exp;
            }
        }

        //create a Modbus slave Listener  with a modbus rtu controller
        //and default comport settings
        public void AddOrReplaceListener_RTU(
            string ListenerName,
            string SerialPortName)
        {
            // RTU listener on the named serial port, using whatever serial settings
            // SerialModbusListener applies when none are given. Replace and rollback work as in
            // the network variants.
            if (mListener.ContainsKey(ListenerName))
            {
                mListener[ListenerName].OnIncomingLogEntry -= new System.EventHandler<LogEntry>(putLogEntryToQueue);
                mListener[ListenerName].OnIncomingModbusRequest -= new System.EventHandler<ModbusRequest>(setupModbusRequestExecution);
                mListener[ListenerName].OnConnectionStateChange -= new ModbusListener.ConnectionStateChangeEventHandler(listener_OnConnectionStateChange);
                closeAdapter(mListener[ListenerName]);
                mListener.Remove(ListenerName);

                putLogEntryToQueue(this,
                    new LogEntry(DateTime.Now, mAssemblyName, "Listener: " + ListenerName + " has been removed.", eLogLevel.Information));
            }

            ModbusListener ml = new SerialModbusListener(ListenerName, SerialPortName, mStatistics);
            ml.SlaveID = mSlaveID;
            ml.OnIncomingLogEntry += new System.EventHandler<LogEntry>(putLogEntryToQueue);
            ml.OnIncomingModbusRequest += new System.EventHandler<ModbusRequest>(setupModbusRequestExecution);
            ml.OnConnectionStateChange += new ModbusListener.ConnectionStateChangeEventHandler(listener_OnConnectionStateChange);

            mListener.Add(ListenerName, ml);

            putLogEntryToQueue(this,
                new LogEntry(DateTime.Now, mAssemblyName, "Listener: " + ListenerName + " has been added.", eLogLevel.Information));

            try
            {
                ml.Open(GetRegisterMode());
            }
            catch (Exception exp)
            {
                putLogEntryToQueue(this,
                    new LogEntry(DateTime.Now, mAssemblyName, exp.Message + " stacktrace:" + exp.StackTrace, eLogLevel.Error));

                //remove listener in order to provide correct listener start up in future
                mListener[ListenerName].OnIncomingLogEntry -= new System.EventHandler<LogEntry>(putLogEntryToQueue);
                mListener[ListenerName].OnIncomingModbusRequest -= new System.EventHandler<ModbusRequest>(setupModbusRequestExecution);
                mListener[ListenerName].OnConnectionStateChange -= new ModbusListener.ConnectionStateChangeEventHandler(listener_OnConnectionStateChange);
                closeAdapter(mListener[ListenerName]);

                if (mListener.ContainsKey(ListenerName))
                {
                    mListener.Remove(ListenerName);
                    putLogEntryToQueue(this,
                        new LogEntry(DateTime.Now, mAssemblyName, "Listener: " + ListenerName + " has been removed.", eLogLevel.Information));
                }

                throw exp;
            }
        }

        //creates a Modbus slave Listener with a modbus rtu controller
        public void AddOrReplaceListener_RTU(
            string ListenerName,
            string SerialPortName,
            eBaudrate Baudrate,
            eDataBits DataBits,
            Parity Parity,
            StopBits StopBits,
            Handshake Handshake)
        {
            // RTU with explicit line settings: baud rate, data bits, parity, stop bits and
            // handshake go to SerialModbusListener unchanged, the last three as System.IO.Ports
            // enums.
            if (mListener.ContainsKey(ListenerName))
            {
                mListener[ListenerName].OnIncomingLogEntry -= new System.EventHandler<LogEntry>(putLogEntryToQueue);
                mListener[ListenerName].OnIncomingModbusRequest -= new System.EventHandler<ModbusRequest>(setupModbusRequestExecution);
                mListener[ListenerName].OnConnectionStateChange -= new ModbusListener.ConnectionStateChangeEventHandler(listener_OnConnectionStateChange);
                closeAdapter(mListener[ListenerName]);
                mListener.Remove(ListenerName);

                putLogEntryToQueue(this,
                    new LogEntry(DateTime.Now, mAssemblyName, "Listener: " + ListenerName + " has been removed.", eLogLevel.Information));
            }

            ModbusListener ml = new SerialModbusListener(ListenerName, SerialPortName, Baudrate, DataBits, Parity, StopBits, Handshake, mStatistics);
            ml.SlaveID = mSlaveID;
            ml.OnIncomingLogEntry += new System.EventHandler<LogEntry>(putLogEntryToQueue);
            ml.OnIncomingModbusRequest += new System.EventHandler<ModbusRequest>(setupModbusRequestExecution);
            ml.OnConnectionStateChange += new ModbusListener.ConnectionStateChangeEventHandler(listener_OnConnectionStateChange);

            mListener.Add(ListenerName, ml);

            putLogEntryToQueue(this,
                new LogEntry(DateTime.Now, mAssemblyName, "Listener: " + ListenerName + " has been added.", eLogLevel.Information));

            try
            {
                ml.Open(this.GetRegisterMode());
            }
            catch (Exception exp)
            {
                putLogEntryToQueue(this,
                    new LogEntry(DateTime.Now, mAssemblyName, exp.Message + " stacktrace:" + exp.StackTrace, eLogLevel.Error));

                //remove listener in order to provide correct listener start up in future
                mListener[ListenerName].OnIncomingLogEntry -= new System.EventHandler<LogEntry>(putLogEntryToQueue);
                mListener[ListenerName].OnIncomingModbusRequest -= new System.EventHandler<ModbusRequest>(setupModbusRequestExecution);
                mListener[ListenerName].OnConnectionStateChange -= new ModbusListener.ConnectionStateChangeEventHandler(listener_OnConnectionStateChange);
                closeAdapter(mListener[ListenerName]);

                if (mListener.ContainsKey(ListenerName))
                {
                    mListener.Remove(ListenerName);
                    putLogEntryToQueue(this,
                        new LogEntry(DateTime.Now, mAssemblyName, "Listener: " + ListenerName + " has been removed.", eLogLevel.Information));
                }

                throw exp;
            }
        }

        //create a Modbus slave Listener  with a modbus ascii controller
        //and default comport settings
        public void AddOrReplaceListener_ASCII
            (string ListenerName,
            string SerialPortName)
        {
            // ASCII framing on a serial port with default settings; handled like the RTU overload
            // apart from the listener type.
            if (mListener.ContainsKey(ListenerName))
            {
                mListener[ListenerName].OnIncomingLogEntry -= new System.EventHandler<LogEntry>(putLogEntryToQueue);
                mListener[ListenerName].OnIncomingModbusRequest -= new System.EventHandler<ModbusRequest>(setupModbusRequestExecution);
                mListener[ListenerName].OnConnectionStateChange -= new ModbusListener.ConnectionStateChangeEventHandler(listener_OnConnectionStateChange);
                closeAdapter(mListener[ListenerName]);
                mListener.Remove(ListenerName);

                putLogEntryToQueue(this,
                    new LogEntry(DateTime.Now, mAssemblyName, "Listener: " + ListenerName + " has been removed.", eLogLevel.Information));
            }

            ModbusListener ml = new AsciiModbusListener(ListenerName, SerialPortName, mStatistics);
            ml.SlaveID = mSlaveID;
            ml.OnIncomingLogEntry += new System.EventHandler<LogEntry>(putLogEntryToQueue);
            ml.OnIncomingModbusRequest += new System.EventHandler<ModbusRequest>(setupModbusRequestExecution);
            ml.OnConnectionStateChange += new ModbusListener.ConnectionStateChangeEventHandler(listener_OnConnectionStateChange);

            mListener.Add(ListenerName, ml);

            putLogEntryToQueue(this,
                new LogEntry(DateTime.Now, mAssemblyName, "Listener: " + ListenerName + " has been added.", eLogLevel.Information));

            try
            {
                ml.Open(this.GetRegisterMode());
            }
            catch (Exception exp)
            {
                putLogEntryToQueue(this,
                    new LogEntry(DateTime.Now, mAssemblyName, exp.Message + " stacktrace:" + exp.StackTrace, eLogLevel.Error));

                //remove listener in order to provide correct listener start up in future
                mListener[ListenerName].OnIncomingLogEntry -= new System.EventHandler<LogEntry>(putLogEntryToQueue);
                mListener[ListenerName].OnIncomingModbusRequest -= new System.EventHandler<ModbusRequest>(setupModbusRequestExecution);
                mListener[ListenerName].OnConnectionStateChange -= new ModbusListener.ConnectionStateChangeEventHandler(listener_OnConnectionStateChange);
                closeAdapter(mListener[ListenerName]);

                if (mListener.ContainsKey(ListenerName))
                {
                    mListener.Remove(ListenerName);
                    putLogEntryToQueue(this,
                        new LogEntry(DateTime.Now, mAssemblyName, "Listener: " + ListenerName + " has been removed.", eLogLevel.Information));
                }

                throw exp;
            }
        }

        //creates a Modbus slave Listener with a modbus ascii controller
        public void AddOrReplaceListener_ASCII(
            string ListenerName,
            string SerialPortName,
            eBaudrate Baudrate,
            eDataBits DataBits,
            Parity Parity,
            StopBits StopBits,
            Handshake Handshake)
        {
            // ASCII with explicit serial settings, passed unchanged to AsciiModbusListener;
            // replace and rollback as in the other overloads.
            if (mListener.ContainsKey(ListenerName))
            {
                mListener[ListenerName].OnIncomingLogEntry -= new System.EventHandler<LogEntry>(putLogEntryToQueue);
                mListener[ListenerName].OnIncomingModbusRequest -= new System.EventHandler<ModbusRequest>(setupModbusRequestExecution);
                mListener[ListenerName].OnConnectionStateChange -= new ModbusListener.ConnectionStateChangeEventHandler(listener_OnConnectionStateChange);
                closeAdapter(mListener[ListenerName]);
                mListener.Remove(ListenerName);

                putLogEntryToQueue(this,
                    new LogEntry(DateTime.Now, mAssemblyName, "Listener: " + ListenerName + " has been removed.", eLogLevel.Information));
            }

            ModbusListener ml = new AsciiModbusListener(ListenerName, SerialPortName, Baudrate, DataBits, Parity, StopBits, Handshake, mStatistics);
            ml.SlaveID = mSlaveID;
            ml.OnIncomingLogEntry += new System.EventHandler<LogEntry>(putLogEntryToQueue);
            ml.OnIncomingModbusRequest += new System.EventHandler<ModbusRequest>(setupModbusRequestExecution);
            ml.OnConnectionStateChange += new ModbusListener.ConnectionStateChangeEventHandler(listener_OnConnectionStateChange);

            mListener.Add(ListenerName, ml);

            putLogEntryToQueue(this,
                new LogEntry(DateTime.Now, mAssemblyName, "Listener: " + ListenerName + " has been added.", eLogLevel.Information));

            try
            {
                ml.Open(this.GetRegisterMode());
            }
            catch (Exception exp)
            {
                putLogEntryToQueue(this,
                    new LogEntry(DateTime.Now, mAssemblyName, exp.Message + " stacktrace:" + exp.StackTrace, eLogLevel.Error));

                //remove listener in order to provide correct listener start up in future
                mListener[ListenerName].OnIncomingLogEntry -= new System.EventHandler<LogEntry>(putLogEntryToQueue);
                mListener[ListenerName].OnIncomingModbusRequest -= new System.EventHandler<ModbusRequest>(setupModbusRequestExecution);
                mListener[ListenerName].OnConnectionStateChange -= new ModbusListener.ConnectionStateChangeEventHandler(listener_OnConnectionStateChange);
                closeAdapter(mListener[ListenerName]);

                if (mListener.ContainsKey(ListenerName))
                {
                    mListener.Remove(ListenerName);
                    putLogEntryToQueue(this,
                        new LogEntry(DateTime.Now, mAssemblyName, "Listener: " + ListenerName + " has been removed.", eLogLevel.Information));
                }

                throw exp;
            }
        }

        /// <summary>
        /// Forwards connection-state changes unchanged. The sender stays the listener, so
        /// subscribers can tell which one changed.
        /// </summary>
        private void listener_OnConnectionStateChange(object sender, eConnectionState e)
        {
            RaiseOnPortStateChange(sender, e);
        }

        //This function handles the incoming modbus request.
        //It prepares the modbus request to be interpreted by
        //the Modbus master
        private void setupModbusRequestExecution(object sender, ModbusRequest MBRequest)
        {
            // Every request that reaches this handler is counted once as incoming, including
            // unparseable ones.
            mStatistics.RecordIncomingRequest(1u);

            // A request whose function code could not be parsed is counted as both incorrect and
            // unparseable. SendResponse is never called for it; only setResponse is called with
            // its identifier, and its raw buffer is logged.
            if (MBRequest is ExceptionResponse
                &&
                ((ExceptionResponse)MBRequest).GetQuality() == OperationResult.eQuality.BAD_UNEXPECTED_FUNCTION_CODE)
            {
                mStatistics.RecordIncorrectRequest(1u);
                mStatistics.RecordUnparseableRequest(1u);

                //serial/rtu transport use no transaction byte, so no answer is send back
                if (mListener.ContainsKey(((ModbusListener)sender).Name) &&
                    !mListener[((ModbusListener)sender).Name].setResponse(MBRequest.GetIdentifier()))
                {
                    // A false result from setResponse is only logged as an Error entry.
                    putLogEntryToQueue(this,
                              new LogEntry(DateTime.Now, mAssemblyName, "response/exception was not send, id: " + MBRequest.GetIdentifier(), eLogLevel.Error));
                }

                // The message text is fixed; which codes are actually accepted at runtime is
                // decided by the SupportsFunction flags through eMBFunctionSupported.
                putLogEntryToQueue(
                    this,
                    new LogEntry(
                        DateTime.Now, mAssemblyName,
                        "The function code isn't supported. Only Function 1 - 4, 5, 6, 8, 15/16, 23 are possible.",
                        MBRequest.GetBuffer(), eLogLevel.Error));

                // Returning here skips executeRequest, so the statistics and the log are the only
                // record of such a request.
                return;
            }

            // All other requests, including an ExceptionResponse with any other quality, go
            // through executeRequest, which answers each of its own rejections with a result
            // object rather than an exception.
            ModbusResult modbusResult = executeRequest(MBRequest);

            // Every rejection built in executeRequest is an IntegerResult, so that type is taken
            // to mean failure. The request is counted as incorrect and logged with its raw buffer,
            // and the result is still handed to the listener as the reply.
            if (modbusResult is IntegerResult)
            {
                mStatistics.RecordIncorrectRequest(1u);
                putLogEntryToQueue(
                 this,
                 new LogEntry(DateTime.Now, mAssemblyName, "the request was invalid or caused an exception, error: " + modbusResult.Message,
                     MBRequest.GetBuffer(), eLogLevel.Error));
            }

            //if listener exists then set response as modbusresult object
            if (mListener.ContainsKey(((ModbusListener)sender).Name))
            {
                // The reply goes back through the listener that raised the request, looked up by
                // its Name; if no listener with that name remains, nothing is sent.
                ModbusListener ml = mListener[((ModbusListener)sender).Name];
                // SendResponse receives the result under the request's identifier before
                // setResponse is called with that same identifier.
                ml.SendResponse(MBRequest.GetIdentifier(), modbusResult);

                //serial/rtu transport use no transaction byte, so no answer is send back
                if (!ml.setResponse(MBRequest.GetIdentifier()))
                {
                    putLogEntryToQueue(this,
                        new LogEntry(DateTime.Now, mAssemblyName, "response/exception was not send, id: " + MBRequest.GetIdentifier(), eLogLevel.Error));
                }
            }
        }

        /// <summary>
        /// this function is where the datastore read and write operations and creations
        /// of exception responses is processed.
        /// </summary>
        private ModbusResult executeRequest(ModbusRequest MBRequest)
        {
            // The checks run in a fixed order and the first one that fails decides the answer:
            // licence (06), supported function (01), read range (02), then write range (03). Only
            // after that is the request dispatched by its type. For example, an unlicensed
            // instance answers even an unsupported function code with 06, not 01.
            ModbusResult retVal = null;

            try
            {
                //ExceptionResponse means no concrete MB FC is implemented and an error in happend while transforming sockets content to the concrete operation result
                if (!(MBRequest is ExceptionResponse))
                {
                    // is the Modbus Server in ready state to process requests? if not send ModbusException
                    if (!IsLicensed)
                    {
                        // The licence message is attached to the exception result, and
                        // setupModbusRequestExecution writes it into its error log entry; every
                        // function gets the same refusal.
                        retVal = new IntegerResult
                            (
                            (int)MBRequest.Function,
                            OperationResult.eQuality.BAD_MB_ERROR_06_SERVER_DEVICE_BUSY
                            );
                        retVal.SetMessage(LicenceMessage);
                        return retVal;
                    }

                    //check if server supports the requested function: if no exception
                    if (!eMBFunctionSupported((int)MBRequest.Function))
                    {
                        // For example, function 7 has no flag, so eMBFunctionSupported returns
                        // false and the reply is exception 01, just as for function 3 when
                        // SupportsFunction03 is false.
                        retVal = new IntegerResult(
                            (int)MBRequest.Function,
                            OperationResult.eQuality.BAD_MB_ERROR_01_ILLEGAL_FUNCTION);

                        return retVal;
                    }

                    //check modbusrequests read parameters if in range for read and write operations of request: if no exception
                    if (MBRequest is ReadRequest || MBRequest is ReadWriteRegisterRequest)
                    {
                        // Reads are range-checked before any data store access. Example: address
                        // 65530 with quantity 10 reaches 65539, which is above 65535, so the reply
                        // is exception 02 (illegal data address). The last address read,
                        // address plus quantity minus 1, must stay at or below 65535.
                        if (MBRequest.mReadAddress + MBRequest.mQuantity - 1 > ushort.MaxValue)
                        {
                            retVal = new IntegerResult(
                                (int)MBRequest.Function,
                                OperationResult.eQuality.BAD_MB_ERROR_02_ILLEGAL_DATA_ADDRESS);

                            return retVal;
                        }
                    }

                    //check modbusrequests write parameters if in range for write operations of request: if no exception
                    if (MBRequest is WriteRequest || MBRequest is ReadWriteRegisterRequest)
                    {
                        // Writes use the same limit, checked against whichever buffer the request
                        // carries: coils one a value, registers one per 2 bytes (4 in 32-bit mode).
                        // Unlike reads, a failure here gives exception 03 (illegal data value).
                        // Example: write address 65535 with two coils reaches 65536, so the
                        // request is rejected.
                        int width = GetRegisterMode().Equals(eRegisterMode._32Bit) ? 4 : 2;
                        // Both terms are checked for every write-type request, and a term whose
                        // buffer is empty works out to the address minus one. The byte count is
                        // rounded up to whole registers: 5 bytes in 16-bit mode give (5 + 1) / 2 =
                        // 3 registers, so 65533 is the highest start address for them (65533 + 3 -
                        // 1 = 65535).
                        if (
                            (MBRequest.mWriteAddress + MBRequest.mBufferbool.Count - 1 > ushort.MaxValue)
                            ||
                            (MBRequest.mWriteAddress + (MBRequest.mBuffer.Count + width - 1) / width - 1 > ushort.MaxValue))
                        {
                            retVal = new IntegerResult(
                                (int)MBRequest.Function,
                                OperationResult.eQuality.BAD_MB_ERROR_03_ILLEGAL_DATA_VALUE);

                            return retVal;
                        }
                    }
                }

                //special treatment: If the modbus request is an ExceptionResponse then an special error happend while
                //trying to do the modbus request
                if (MBRequest is ExceptionResponse)
                {
                    // A request that failed to parse is answered with its own function code and
                    // quality. The licence and range checks above are skipped for it.
                    retVal = new IntegerResult(((ExceptionResponse)MBRequest).GetFunctionCode(), ((ExceptionResponse)MBRequest).GetQuality());
                    return retVal;
                }

                //special treatment: diagnostic request will be treated in another way
                if (MBRequest is SlaveDiagnosticRequest)
                {
                    // Diagnostic requests are answered by SlaveDiagnosticResultFactory without
                    // touching the DataStore; the request's raw buffer is copied into the result's
                    // ByteBuffer before returning.
                    retVal = ResultFactories.SlaveDiagnosticResultFactory.Create((SlaveDiagnosticRequest)MBRequest);
                    retVal.ByteBuffer = MBRequest.GetBuffer();
                    return retVal;
                }

                //general read request
                if (MBRequest is ReadRequest)
                {
                    // ReadResultFactory builds the result for the function and register mode. Each
                    // case then fills the buffer and marks it GOOD, or, if any DataStore read
                    // throws, replaces the whole result with exception 04 and discards data
                    // already read.
                    retVal = ResultFactories.ReadResultFactory.Create((ReadRequest)MBRequest, mRegisterMode);

                    switch (MBRequest.Function)
                    {
                        //01_readcoils
                        case eMBFunction.F01_Read_Coils:
                            try
                            {
                                // One bool per coil, read address by address. For example, address
                                // 10 with quantity 3 reads coils 10, 11 and 12 into result[0] to
                                // result[2]. The range check above keeps address plus i within
                                // 65535, so the cast to ushort does not wrap.
                                bool[] result = new bool[MBRequest.Quantity];
                                int i;
                                for (i = 0; i < MBRequest.Quantity; i++)
                                {
                                    result[i] = (bool)mDataAdapter.Read((ushort)(MBRequest.mReadAddress + i),
                                        eModbusRegion.Coil, eDataStoreEventActivator.Modbus);
                                }

                                retVal.SetBuffer(result);
                                retVal.SetQuality(OperationResult.eQuality.GOOD);

                                return retVal;
                            }
                            catch (Exception exp)
                            {
                                // An exception from DataStore or from the bool cast becomes
                                // exception 04; the original exception is attached to the result
                                // and logged with its stack trace.
                                retVal = new IntegerResult(
                                    (int)MBRequest.Function,
                                    OperationResult.eQuality.BAD_MB_ERROR_04_SERVER_DEVICE_FAILURE);

                                retVal.SetInnerException(exp);

                                putLogEntryToQueue(this,
                                   new LogEntry(
                                       DateTime.Now,
                                       mAssemblyName,
                                       exp.Message + " stacktrace:" + exp.StackTrace,
                                       eLogLevel.Error));

                                return retVal;
                            }

                        //02_readdiscreteinput
                        case eMBFunction.F02_Read_Discrete_Inputs:

                            try
                            {
                                // Same as the coil case, but on the Input region, which function 2
                                // reads as discrete inputs.
                                bool[] result = new bool[MBRequest.Quantity];
                                int i;
                                for (i = 0; i < MBRequest.Quantity; i++)
                                {
                                    result[i] = (bool)mDataAdapter.Read((ushort)(MBRequest.mReadAddress + i),
                                        eModbusRegion.Input, eDataStoreEventActivator.Modbus);
                                }

                                retVal.SetBuffer(result);
                                retVal.SetQuality(OperationResult.eQuality.GOOD);

                                return retVal;
                            }
                            catch (Exception exp)
                            {
                                retVal = new IntegerResult(
                                    (int)MBRequest.Function,
                                    OperationResult.eQuality.BAD_MB_ERROR_04_SERVER_DEVICE_FAILURE);

                                retVal.SetInnerException(exp);

                                putLogEntryToQueue(this,
                                   new LogEntry(
                                       DateTime.Now,
                                       mAssemblyName,
                                       exp.Message + " stacktrace:" + exp.StackTrace,
                                       eLogLevel.Error));

                                return retVal;
                            }

                        //03_readholdingregister
                        case eMBFunction.F03_Read_Holding_Registers:

                            try
                            {
                                // Each register read returns a byte array, and the arrays are
                                // appended in address order, so the reply holds one register after
                                // another. The number of bytes per register comes from the
                                // DataStore and its register mode, not from this loop.
                                List<byte> result = new List<byte>();
                                int i;
                                for (i = 0; i < MBRequest.Quantity; i++)
                                {
                                    result.AddRange((byte[])mDataAdapter.Read((ushort)(MBRequest.mReadAddress + i),
                                        eModbusRegion.HoldingRegister, eDataStoreEventActivator.Modbus));
                                }

                                retVal.SetBuffer(result.ToArray());
                                retVal.SetQuality(OperationResult.eQuality.GOOD);

                                return retVal;
                            }
                            catch (Exception exp)
                            {
                                retVal = new IntegerResult(
                                    (int)MBRequest.Function,
                                    OperationResult.eQuality.BAD_MB_ERROR_04_SERVER_DEVICE_FAILURE);

                                retVal.SetInnerException(exp);

                                putLogEntryToQueue(this,
                                   new LogEntry(
                                       DateTime.Now,
                                       mAssemblyName,
                                       exp.Message + " stacktrace:" + exp.StackTrace,
                                       eLogLevel.Error));

                                return retVal;
                            }

                        //04_readinputregister
                        case eMBFunction.F04_Read_Input_Register:

                            try
                            {
                                // Same byte joining as function 3, on the InputRegister region.
                                List<byte> result = new List<byte>();
                                int i;
                                for (i = 0; i < MBRequest.Quantity; i++)
                                {
                                    result.AddRange((byte[])mDataAdapter.Read((ushort)(MBRequest.mReadAddress + i),
                                        eModbusRegion.InputRegister, eDataStoreEventActivator.Modbus));
                                }

                                retVal.SetBuffer(result.ToArray());
                                retVal.SetQuality(OperationResult.eQuality.GOOD);

                                return retVal;
                            }
                            catch (Exception exp)
                            {
                                retVal = new IntegerResult(
                                    (int)MBRequest.Function,
                                    OperationResult.eQuality.BAD_MB_ERROR_04_SERVER_DEVICE_FAILURE);

                                retVal.SetInnerException(exp);

                                putLogEntryToQueue(this,
                                   new LogEntry(
                                       DateTime.Now,
                                       mAssemblyName,
                                       exp.Message + " stacktrace:" + exp.StackTrace,
                                       eLogLevel.Error));

                                return retVal;
                            }

                        // Any other function code arriving as a ReadRequest gets exception 04
                        // rather than 01, since the supported-function check has already passed.
                        default:
                            retVal = new IntegerResult(
                                (int)MBRequest.Function,
                                OperationResult.eQuality.BAD_MB_ERROR_04_SERVER_DEVICE_FAILURE);
                            return retVal;
                    }
                }

                //general write request
                if (MBRequest is WriteRequest)
                {
                    // WriteResultFactory builds the reply; the cases below echo the written coil
                    // values or register bytes into it.
                    retVal = ResultFactories.WriteResultFactory.Create((WriteRequest)MBRequest, mRegisterMode);

                    switch (MBRequest.Function)
                    {
                        //05_writecoil
                        //15_writemultiplecoils
                        case eMBFunction.F05_Write_Single_Coil:
                        case eMBFunction.F15_Write_Multiple_Coils:

                            try
                            {
                                // The reply echoes the request's values before anything is
                                // written, and F05 and F15 share this path. Coils are written one
                                // at a time, so if one write throws, the coils before it stay
                                // written while the reply becomes exception 04.
                                retVal.BoolBuffer = MBRequest.GetBufferBool();

                                bool[] write = MBRequest.GetBufferBool();
                                for (int i = 0; i < write.Length; i++)
                                {
                                    mDataAdapter.WriteBool((ushort)(MBRequest.mWriteAddress + i),
                                        eModbusRegion.Coil, write[i], eDataStoreEventActivator.Modbus);
                                }

                                retVal.SetQuality(OperationResult.eQuality.GOOD);

                                return retVal;
                            }
                            catch (Exception exp)
                            {
                                retVal = new IntegerResult(
                                    (int)MBRequest.Function,
                                    OperationResult.eQuality.BAD_MB_ERROR_04_SERVER_DEVICE_FAILURE);
                                retVal.SetInnerException(exp);

                                putLogEntryToQueue(this,
                                   new LogEntry(
                                       DateTime.Now,
                                       mAssemblyName,
                                       exp.Message + " stacktrace:" + exp.StackTrace,
                                       eLogLevel.Error));

                                return retVal;
                            }
                        //06_writeholdingregister
                        //16_writemultipleregister
                        case eMBFunction.F06_Write_Single_Register:
                        case eMBFunction.F16_Write_Multiple_Registers:

                            try
                            {
                                retVal.SetBuffer(MBRequest.GetBuffer());

                                byte[] write = MBRequest.GetBuffer();

                                // Register bytes are cut into groups of 2 (16-bit) or 4 (32-bit),
                                // and a short last group is padded with zero bytes. For example,
                                // in 32-bit mode 6 bytes written at address 100 put bytes 0 to 3
                                // into register 100 and bytes 4, 5, 0, 0 into register 101.
                                int steps = GetRegisterMode().Equals(eRegisterMode._32Bit) ? 4 : 2;

                                for (int i = 0; i < write.Length; i += steps)
                                {
                                    List<byte> bytes = new List<byte>();

                                    //new implementation adopted size of byte array to 2 for register mode uint16, 4 for uint32
                                    for (int j = 0; j < steps; j++)
                                    {
                                        if (i + j < write.Length)
                                        {
                                            bytes.Add(write[i + j]);
                                        }

                                        else
                                        {
                                            bytes.Add(0);
                                        }
                                    }

                                    // The register address is the write address plus the group
                                    // index i / steps, so group k lands on address + k.
                                    mDataAdapter.WriteBytes((ushort)(MBRequest.mWriteAddress + (i / steps)),
                                        eModbusRegion.HoldingRegister, bytes.ToArray(), eDataStoreEventActivator.Modbus);
                                }

                                retVal.SetQuality(OperationResult.eQuality.GOOD);

                                return retVal;
                            }
                            catch (Exception exp)
                            {
                                retVal = new IntegerResult(
                                    (int)MBRequest.Function,
                                    OperationResult.eQuality.BAD_MB_ERROR_04_SERVER_DEVICE_FAILURE);

                                retVal.SetInnerException(exp);

                                putLogEntryToQueue(this,
                                   new LogEntry(
                                       DateTime.Now,
                                       mAssemblyName,
                                       exp.Message + " stacktrace:" + exp.StackTrace,
                                       eLogLevel.Error));

                                return retVal;
                            }

                        // A WriteRequest with any other function code gets exception 04.
                        default:
                            retVal = new IntegerResult(
                                (int)MBRequest.Function,
                                OperationResult.eQuality.BAD_MB_ERROR_04_SERVER_DEVICE_FAILURE);
                            return retVal;
                    }
                }

                ////read write holding register
                if (MBRequest is ReadWriteRegisterRequest)
                {
                    // Function 23 writes first and reads second, so when the read range overlaps
                    // the written one, the reply already shows the new values.
                    retVal = ResultFactories.ReadWriteRegisterResultFactory.Create((ReadWriteRegisterRequest)MBRequest, mRegisterMode);

                    switch (MBRequest.Function)
                    {
                        //23_readwritemultipleregister
                        case eMBFunction.F23_Read_Write_Multiple_Registers:

                            try
                            {
                                retVal.SetBuffer(MBRequest.GetBuffer());

                                byte[] write = MBRequest.GetBuffer();

                                // The write uses the same grouping and zero padding as functions 6
                                // and 16.
                                int stepwidth = GetRegisterMode().Equals(eRegisterMode._32Bit) ? 4 : 2;
                                int index = 0;

                                //write to registers
                                while (index < write.Length)
                                {
                                    List<byte> bytes = new List<byte>();

                                    //new implementation adopted size of byte array to 2 for register mode uint16, 4 for uint32
                                    for (int j = 0; j < stepwidth; j++)
                                    {
                                        if (index + j < write.Length)
                                        {
                                            bytes.Add(write[index + j]);
                                        }

                                        else
                                        {
                                            bytes.Add(0);
                                        }
                                    }

                                    mDataAdapter.WriteBytes((ushort)(MBRequest.mWriteAddress + (index / stepwidth)),
                                        eModbusRegion.HoldingRegister, bytes.ToArray(), eDataStoreEventActivator.Modbus);

                                    index += stepwidth;
                                }

                                //read from registers
                                List<byte> result = new List<byte>();
                                int i;
                                // Reads Quantity holding registers from the read address and
                                // appends their bytes in address order, as function 3 does.
                                for (i = 0; i < MBRequest.Quantity; i++)
                                {
                                    result.AddRange((byte[])mDataAdapter.Read((ushort)(MBRequest.mReadAddress + i),
                                        eModbusRegion.HoldingRegister, eDataStoreEventActivator.Modbus));
                                }

                                // The echoed write bytes set above are replaced by the read data,
                                // so the reply carries only the registers read.
                                retVal.SetBuffer(result.ToArray());

                                retVal.SetQuality(OperationResult.eQuality.GOOD);

                                return retVal;

                            }
                            catch (Exception exp)
                            {
                                retVal = new IntegerResult(
                                    (int)MBRequest.Function,
                                    OperationResult.eQuality.BAD_MB_ERROR_04_SERVER_DEVICE_FAILURE);

                                retVal.SetInnerException(exp);

                                putLogEntryToQueue(this,
                                   new LogEntry(
                                       DateTime.Now,
                                       mAssemblyName,
                                       exp.Message + " stacktrace:" + exp.StackTrace,
                                       eLogLevel.Error));

                                return retVal;
                            }
                    }

                    // Reached only when a ReadWriteRegisterRequest carries a function other than
                    // 23; the factory's result is returned as built, without SetQuality.
                    return retVal;
                }

                // Reached only by a request that is none of the types handled above.
                retVal = new IntegerResult(
                    (int)MBRequest.Function,
                    ((ExceptionResponse)MBRequest).GetQuality());
                return retVal;
            }
            finally
            {
                // Runs on every return path, so exception replies carry the transaction id and
                // slave address of their request just as data replies do.
                retVal.SetTransactionId(MBRequest.GetTransactionId());
                retVal.SetSlaveAddress(MBRequest.SlaveID);
            }
        }

        //helper function to evaluate if the function is supported
        private bool eMBFunctionSupported(int Function)
        {
            // Maps a numeric function code to its flag. Any code without a flag, such as 7 or 17,
            // returns false and is refused with exception 01.
            switch (Function)
            {
                case 1:
                    return SupportsFunction01;

                case 2:
                    return SupportsFunction02;

                case 3:
                    return SupportsFunction03;

                case 4:
                    return SupportsFunction04;

                case 5:
                    return SupportsFunction05;

                case 6:
                    return SupportsFunction06;

                case 8:
                    return SupportsFunction08;

                case 15:
                    return SupportsFunction15;

                case 16:
                    return SupportsFunction16;

                case 23:
                    return SupportsFunction23;

                default:
                    return false;
            }
        }

        //Force to remove a dependent Listener. Handles Garbage Collection and does not lock on exceptions
        private void closeAdapter(ModbusListener AdapterListener)
        {
            // Closes the listener and swallows any exception from Close, so replace, rollback and
            // removal carry on. Unlike Dispose(bool), it does not call Dispose on the listener.
            try
            {
                if (AdapterListener != null)
                {
                    AdapterListener.Close();
                    AdapterListener = null;
                }
            }

            catch
            { /* bad luck */ }
        }

        //Sets GUID for this library instance
        internal void SetDeviceGuid(Guid guid)
        {
            // Each constructor calls this with a new GUID; because it is internal, only code in
            // this assembly can set another one.
            mDeviceGuid = guid;
        }

        //returns the current value for a certain memory address.
        //The data of the datastore is used in the onread eventhandler
        public object GetValue(ushort Address, eModbusRegion ModbusDataType)
        {
            // Reads the same DataStore that Modbus requests use but tags the access as Directly,
            // so read events can tell the two apart. The value type depends on the region:
            // executeRequest casts Coil and Input reads to bool and register reads to byte[].
            return mDataAdapter.Read(Address, ModbusDataType, eDataStoreEventActivator.Directly);
        }

        //practical solution does not check input parameter carefully
        public void SetValue(ushort Address, eModbusRegion ModbusDataType, ushort Value)
        {
            // Writes a 16-bit value in either register mode. Address and region are not checked
            // here, so invalid combinations are left to DataStore.
            mDataAdapter.WriteUInt16(Address, ModbusDataType, Value, eDataStoreEventActivator.Directly);
        }

        //practical solution does not check input parameter carefully
        public void SetValue(ushort Address, eModbusRegion ModbusDataType, UInt32 Value)
        {
            // In 16-bit mode, values up to 65535 are narrowed and written as UInt16, while 70000
            // throws ArgumentException. In 32-bit mode the full value goes to WriteUInt32.
            if (mRegisterMode.Equals(eRegisterMode._16Bit))
            {
                //throw exception if value exceeds ushort limit
                if (Value <= ushort.MaxValue)
                    mDataAdapter.WriteUInt16(Address, ModbusDataType, (ushort)Value, eDataStoreEventActivator.Directly);

                else
                    throw new ArgumentException("value is to high for 16 bit register mode up to 65.535");
            }

            else
                mDataAdapter.WriteUInt32(Address, ModbusDataType, Value, eDataStoreEventActivator.Directly);
        }

        //practical solution does not check input parameter carefully
        public void SetValue(ushort Address, eModbusRegion ModbusDataType, bool Value)
        {
            // Boolean write tagged Directly. Any change event it produces is queued like one from
            // a Modbus write, with Directly as its source.
            mDataAdapter.WriteBool(Address, ModbusDataType, Value, eDataStoreEventActivator.Directly);
        }

        //sets the capacity of diagnostic log entries
        public void SetDiagnosticLogCapacity(int Value)
        {
            // The value is not validated. All three poll loops use it from their next pass to trim
            // both log queues and both data-store event queues; for example, 500 makes trimming
            // start above 550 (500 + 500 / 10) and cut back to 500.
            mMaxCapacityLogEntrys = Value;
        }

        public int GetDiagnosticLogCapacity()
        {
            return mMaxCapacityLogEntrys;
        }

        //returns the statistics of this library instance
        public Statistics GetStatistics()
        {
            // Returns the object every listener was given and setupModbusRequestExecution updates,
            // so it shows live counts rather than a snapshot.
            return mStatistics;
        }

        //returns the full diagnostic log as in memory array
        public List<LogEntry> GetDiagnosticLog()
        {
            // Returns a copy of the history queue, taken under its lock, oldest entry first. Later
            // logging does not change the returned list, and trimming keeps it near the capacity.
            lock (mLogEntryBinaryFile)
            {
                return new List<LogEntry>(mLogEntryBinaryFile.ToArray());
            }
        }

        //write all diagnostic data to file
        public void GetDiagnosticLog(string FileNameWithPath)
        {
            // File.Create replaces any existing file. The text is built from a snapshot taken
            // under the lock, one entry per line, and written as ASCII bytes with no length
            // prefix, so characters outside ASCII become '?'. The fragments "ModbusSlave." and
            // "ModbusSlave:" are removed from the text first.
            var fs = File.Create(FileNameWithPath);
            var bw = new BinaryWriter(fs);

            StringBuilder text;
            text = new StringBuilder();
            lock (mLogEntryBinaryFile)
            {
                foreach (LogEntry entry in mLogEntryBinaryFile.ToArray())
                {
                    text.Append(entry.ToString());
                    text.Append(Environment.NewLine);
                }
            }

            // Write bytes to the file 
            bw.Write(Encoding.ASCII.GetBytes(text.ToString().Replace("ModbusSlave.", string.Empty).Replace("ModbusSlave:", string.Empty)));

            bw.Close();
            fs.Close();
        }

        //write all diagnostic data to string
        public string GetDiagnosticLogString()
        {
            // Builds the same one-entry-per-line text as the file variant but returns it
            // unchanged, with no ASCII conversion and no removal of the ModbusSlave fragments.
            StringBuilder text;
            text = new StringBuilder();
            lock (mLogEntryBinaryFile)
            {
                foreach (LogEntry entry in mLogEntryBinaryFile.ToArray())
                {
                    text.Append(entry.ToString());
                    text.Append(Environment.NewLine);
                }
            }

            return text.ToString();
        }

        //releases a Modbus slave Listener specified by portname
        public void RemoveListener(string ListenerName)
        {
            // Detaches the same three handlers as the replace logic and closes the listener. An
            // unknown name is ignored without a log entry.
            if (mListener.ContainsKey(ListenerName))
            {
                mListener[ListenerName].OnIncomingLogEntry -= putLogEntryToQueue;
                mListener[ListenerName].OnIncomingModbusRequest -= setupModbusRequestExecution;
                mListener[ListenerName].OnConnectionStateChange -= listener_OnConnectionStateChange;
                closeAdapter(mListener[ListenerName]);
                mListener.Remove(ListenerName);

                putLogEntryToQueue(this,
                    new LogEntry(DateTime.Now, mAssemblyName, "Listener: " + ListenerName + " has been removed.", eLogLevel.Information));
            }
        }

        //Provides the serial number this library instance belongs to
        public string GetSerial()
        {
            // Returns the licence key as LicenseState holds it now; each constructor sets it from
            // its Serial argument.
            return LicenseState.GetLicenseKey();
        }

        //Provides the user name this library instance belongs to
        public string GetUser()
        {
            // Returns the licence code as LicenseState holds it now; each constructor sets it from
            // its User argument.
            return LicenseState.GetLicenseCode();
        }

        //Provides the licence message of this library instance
        public string GetLicenceMessage()
        {
            // Reports the current status from LicenseState, whereas requests use the copy cached
            // in LicenceMessage when the constructor ran.
            return LicenseState.GetLicenseStatus();
        }

        //Provides the ByteOrder for register access of this library instance
        public eByteOrder GetByteOrder()
        {
            // The first constructor never assigns this field, so for it this returns the default
            // eByteOrder value.
            return mByteOrder;
        }

        //Provides the ModbusDevices SlaveID of this library instance
        public int GetSlaveID()
        {
            return mSlaveID;
        }

        //Provides the registermode of this library instance's registers
        public eRegisterMode GetRegisterMode()
        {
            // Set only by the constructors; listeners' Open, the write range check and register
            // grouping all read it.
            return mRegisterMode;
        }

        /// <summary>
        /// Every constructor replaces this initial value through SetDeviceGuid.
        /// </summary>
        private Guid mDeviceGuid = Guid.NewGuid();

        /// <summary>
        /// Keyed by listener name. Only the AddOrReplace methods add entries; they and
        /// RemoveListener remove them.
        /// </summary>
        private Dictionary<string, ModbusListener> mListener = new Dictionary<string, ModbusListener>();
        /// <summary>
        /// All function flags default to true, so a new slave accepts every function it implements
        /// until a SupportsFunction property is cleared.
        /// </summary>
        private bool mSupportsFunction01 = true;
        private bool mSupportsFunction02 = true;
        private bool mSupportsFunction03 = true;
        private bool mSupportsFunction04 = true;
        private bool mSupportsFunction05 = true;
        private bool mSupportsFunction06 = true;
        private bool mSupportsFunction08 = true;
        private bool mSupportsFunction15 = true;
        private bool mSupportsFunction16 = true;
        private bool mSupportsFunction23 = true;

        /// <summary>
        /// Set once in the constructor from LicenseState; while false, executeRequest answers every
        /// parsed request with exception 06.
        /// </summary>
        private bool IsLicensed;
        private string LicenceMessage = string.Empty;

        /// <summary>
        /// Every constructor overwrites this after the 1 to 247 check, and it is copied into each
        /// listener's SlaveID when the listener is created.
        /// </summary>
        private int mSlaveID = 1;

        /// <summary>
        /// Filled by DataStore callbacks and drained by their own poll threads every 100 ms; each
        /// is locked on the queue object itself.
        /// </summary>
        private Queue<DataStoreItemChangeEventArgs> mEventsDataStoreItemChange = new Queue<DataStoreItemChangeEventArgs>();
        private Queue<DataStoreItemReadEventArgs> mEventsDataStoreItemRead = new Queue<DataStoreItemReadEventArgs>();

        /// <summary>
        /// Drained into OnIncomingLogEntry. The queue below keeps the history and is shortened only
        /// by trimming.
        /// </summary>
        private Queue<LogEntry> mLogEntrysToEventHandler = new Queue<LogEntry>();
        private Queue<LogEntry> mLogEntryBinaryFile = new Queue<LogEntry>();
        /// <summary>
        /// Common limit for all four queues; trimming starts once a queue is above this value plus
        /// a tenth.
        /// </summary>
        private int mMaxCapacityLogEntrys = 1000;

        /// <summary>
        /// Shared by reference with every listener created by this slave.
        /// </summary>
        private Statistics mStatistics = new Statistics();

        /// <summary>
        /// Only Dispose(bool) clears it. Once it is false the poll threads exit, and nothing in
        /// this class starts them again.
        /// </summary>
        private bool mDoCheck = true;

        //data handling
        private DataStore mDataAdapter;

        /// <summary>
        /// Set only by the constructors; it decides register width in the DataStore and the write
        /// grouping in executeRequest.
        /// </summary>
        private eRegisterMode mRegisterMode;

        /// <summary>
        /// Assigned only by the constructor that takes a ByteOrder argument.
        /// </summary>
        private eByteOrder mByteOrder;

        /// <summary>
        /// Assembly name used as the source of every LogEntry this class creates.
        /// </summary>
        private string mAssemblyName = typeof(ModbusSlave).Assembly.GetName().Name;
    }
}
