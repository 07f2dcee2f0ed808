/*
 * Wraps a SimpleModbusObject as an editable grid item and, for one selected item, polls its
 * current value from a device. ResetChanges loads the editable properties from the wrapped object
 * and AcceptChanges writes them back, with the byte order split into a device flag and two swap
 * flags. Polling state is static and shared: GridObject must be set before SetupReadRequest runs,
 * because SetupReadRequest points the shared ModbusMaster at a device and builds one read request
 * from GridObject's settings. Each timer tick then queues ValueWorker, which reads once and writes
 * a timestamped value or quality into GridObject.Value, while a flag and a lock keep reads from
 * overlapping a setup or each other.
 */
namespace VALTABEX.Services.ModbusConnect.Configurator.Container
{
    using System;
    using System.Threading;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Reflection;
    using BrideNex.Master;
    using static BrideNex.Core.RequestBuilder;
    using VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine;
    using VALTABEX.Project.Extensions.Connectivity.DAE;
    using VALTABEX.Services.ModbusConnect.Configurator.Data;
    using BrideNex.Core;
    using VALTABEX.Services.ModbusConnect.Configurator.Container;

    public class ObjectContainer : ContainerBase
    {
        /// <summary>
        /// Shared by every instance; its callback queues a read only while GridObject is set, so
        /// one timer serves whichever item is selected.
        /// </summary>
        public static PollingTimer ValuePollingTimer = new PollingTimer(1000, ValueCallback);

        /// <summary>
        /// The single item being polled: SetupReadRequest builds the request from its settings and
        /// ValueWorker writes into its Value; leaving it null makes the timer callback do nothing.
        /// </summary>
        public static ObjectContainer GridObject = null;

        /// <summary>
        /// One master shared by all reads; SetupReadRequest replaces its TCP connector, so only one
        /// device is polled at a time.
        /// </summary>
        static ModbusMaster _BelbeVikDevice = new ModbusMaster();
        /// <summary>
        /// Stays null until SetupReadRequest builds a request.
        /// </summary>
        static ReadRequest _ReadRequest;

        /// <summary>
        /// 1 while SetupReadRequest runs, 0 otherwise; written with Interlocked so ValueWorker can
        /// skip a tick without waiting on the lock.
        /// </summary>
        static int _IsInReadSetup = 0;

        /// <summary>
        /// Held by a read and by SetupReadRequest, so a read that has passed the flag check never
        /// runs while the connector and request are being replaced.
        /// </summary>
        static readonly object _ReadLock = new object();

        /// <summary>
        /// ModbusObject is assigned before ResetChanges because ResetChanges copies every editable
        /// property from it.
        /// </summary>
        public ObjectContainer(SimpleModbusObject modbusObject)
            : base(modbusObject)
        {
            ModbusObject = modbusObject;
            SortIndex = modbusObject.SortIndex;
            ResetChanges();
        }

        static ObjectContainer()
        {
            // The shared master's user and serial come from Tools.D applied to stored values and
            // the ComID setting, once, before any instance or poll uses the master.
            _BelbeVikDevice.SetUser(VALTABEX.Project.Extensions.Connectivity.DAE.Tools.D("UcPvRhsAQuJTUuUYkcCUFg==", Properties.Settings.Default.ComID));
            _BelbeVikDevice.SetSerial(VALTABEX.Project.Extensions.Connectivity.DAE.Tools.D("LLNBxzPw4VpqaS8BpWLJkiVE73FNCsTwLsGSmU4gAMQNmYS2dj6AlScn4ZEgfUdKM3mEdqannc69s6GJaW1dJQ==", Properties.Settings.Default.ComID));
        }

        private static void ValueWorker(object state)
        {
            string prefix;
            ReadResult readResult;

            try
            {
                // The flag check skips ticks during setup, and TryEnter skips a tick while another
                // read still holds the lock, so slow reads do not queue up behind each other.
                if (_IsInReadSetup == 0 && Monitor.TryEnter(_ReadLock))
                {
                    readResult = _BelbeVikDevice.Read(_ReadRequest);
                    if (readResult.Quality == OperationResult.eQuality.GOOD)
                    {
                        // The request is built with a count of 1, so only the first value is
                        // shown.
                        ReadValue[] values = readResult.FetchValues();
                        GridObject.Value = $"{DateTime.Now.ToString()} = {values[0].Value.ToString()}";
                    }
                    else
                    {
                        // On a bad read the quality name takes the value's place and the timestamp
                        // is kept, so the user still sees polls happening.
                        GridObject.Value = $"{DateTime.Now.ToString()} = {readResult.Quality.ToString()}";
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged with this method's name and not rethrown, so a failed read
                // only loses that tick.
                prefix = string.Format("[{0}] ", MethodInfo.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(prefix + e.Message, EventLogEntryType.Error);
            }
            finally
            {
                // IsEntered is true only if this thread took the lock, so a tick that skipped the
                // read does not release a lock it never held.
                if (Monitor.IsEntered(_ReadLock)) Monitor.Exit(_ReadLock);
            }
        }

        private static void ValueCallback()
        {
            if (GridObject != null)
            {
                // Reading on a pool thread keeps the timer callback short; overlapping workers are
                // settled by the flag and lock in ValueWorker.
                ThreadPool.QueueUserWorkItem(new WaitCallback(ValueWorker));
            }
        }

        private static eByteOrder CalculateByteOrder(bool swapWords, bool swapBytes)
        {
            // Swapping words adds 1 and swapping bytes adds 2: words only gives 1, bytes only 2,
            // both 3, neither 0; the cast takes the eByteOrder member with that value.
            int result = (swapWords ? 1 : 0) + (swapBytes ? 2 : 0);
            return (eByteOrder)result;
        }

        public static void SetupReadRequest(DeviceContainer hostingDevice)
        {
            // A null device does nothing; with GridObject null the switch throws and the error is
            // only logged.
            if (hostingDevice != null)
            {
                try
                {
                    // The flag goes up before waiting on the lock, so new ticks skip instead of
                    // competing with setup for it.
                    Interlocked.Exchange(ref _IsInReadSetup, 1);
                    // Waits for a read that is already running.
                    Monitor.Enter(_ReadLock);

                    // Repoints the shared master at this device for all later reads.
                    _BelbeVikDevice.SetConnector_TCP(hostingDevice.Location, hostingDevice.Port);

                    // Bit types read discrete inputs (F02) or coils (F01); register types use F04
                    // or F03 and also pass BitPosition. Address is cast to ushort, so 70000
                    // becomes 4464.
                    switch (GridObject.ObjectType)
                    {
                        case ModbusObjectType.DigitalInput:
                            _ReadRequest = ReadRequestBuilder.Create(hostingDevice.UnitId, BrideNex.Core.eReadFunction.F02_Read_Discrete_Inputs, (ushort)GridObject.Address, (eDataType)GridObject.DataType, 1);
                            break;

                        case ModbusObjectType.DigitalOutputCoil:
                            _ReadRequest = ReadRequestBuilder.Create(hostingDevice.UnitId, BrideNex.Core.eReadFunction.F01_Read_Coils, (ushort)GridObject.Address, (eDataType)GridObject.DataType, 1);
                            break;

                        case ModbusObjectType.AnalogInputRegister:
                            _ReadRequest = ReadRequestBuilder.Create(hostingDevice.UnitId, BrideNex.Core.eReadFunction.F04_Read_Input_Register, (ushort)GridObject.Address, (eDataType)GridObject.DataType, 1, (byte)GridObject.BitPosition);
                            break;

                        case ModbusObjectType.AnalogOutputHoldingRegister:
                            _ReadRequest = ReadRequestBuilder.Create(hostingDevice.UnitId, BrideNex.Core.eReadFunction.F03_Read_Holding_Registers, (ushort)GridObject.Address, (eDataType)GridObject.DataType, 1, (byte)GridObject.BitPosition);
                            break;
                    }

                    if (_ReadRequest != null)
                    {
                        // ByteOrderFromDevice picks the device's swap flags over the object's own;
                        // for example, a device with only SwapBytes set gives 2.
                        _ReadRequest.ByteOrder = GridObject.ByteOrderFromDevice ? CalculateByteOrder(hostingDevice.SwapWords, hostingDevice.SwapBytes)
                                                                                : CalculateByteOrder(GridObject.SwapWords, GridObject.SwapBytes);
                    }
                }
                catch (Exception e)
                {
                    string prefix = string.Format("[{0}] ", MethodInfo.GetCurrentMethod().Name);
                    DebugEngine.CreateLogEntry(prefix + e.Message, EventLogEntryType.Error);
                }
                finally
                {
                    // The lock is released before the flag is cleared, so a tick arriving in
                    // between still skips.
                    if (Monitor.IsEntered(_ReadLock)) Monitor.Exit(_ReadLock);
                    Interlocked.Exchange(ref _IsInReadSetup, 0);
                }
            }
        }

        /// <summary>
        /// Hidden from the grid; it is the source ResetChanges reads and the target AcceptChanges
        /// writes.
        /// </summary>
        [Browsable(false)]
        public SimpleModbusObject ModbusObject { get; private set; }

        /// <summary>
        /// PropertyOrder values feed PropertySorter's ordering of the grid rows, and Category
        /// groups them.
        /// </summary>
        [LocalizedDescription("ObjectType")]
        [Category("Modbus")]
        [TypeConverter(typeof(ModbusEnumConverter))]
        [PropertyOrder(1)]
        public ModbusObjectType ObjectType { get; set; }

        [LocalizedDescription("DataType")]
        [Category("Modbus")]
        [TypeConverter(typeof(ModbusEnumConverter))]
        [PropertyOrder(2)]
        public ModbusDataType DataType { get; set; }

        [LocalizedDescription("Address")]
        [Category("Modbus")]
        [PropertyOrder(3)]
        public int Address { get; set; }

        [LocalizedDescription("BitPosition")]
        [Category("Modbus")]
        [PropertyOrder(4)]
        public int BitPosition { get; set; }

        [LocalizedDescription("ByteOrderFromDevice")]
        [Category("Modbus")]
        [PropertyOrder(5)]
        public bool ByteOrderFromDevice { get; set; }

        [LocalizedDescription("SwapWords.Object")]
        [Category("Modbus")]
        [PropertyOrder(6)]
        public bool SwapWords { get; set; }

        [LocalizedDescription("SwapBytes.Object")]
        [Category("Modbus")]
        [PropertyOrder(7)]
        public bool SwapBytes { get; set; }

        [LocalizedDescription("ReadOptimized")]
        [Category("Modbus")]
        [PropertyOrder(8)]
        public bool ReadOptimized { get; set; }

        [LocalizedDescription("FormulaUse")]
        [LocalizedCategory("Formula")]
        [PropertyOrder(9)]
        public FormulaUse FormulaUse { get; set; }

        [LocalizedDescription("FormulaFactor")]
        [LocalizedCategory("Formula")]
        [PropertyOrder(10)]
        public double FormulaFactor { get; set; }

        [LocalizedDescription("FormulaOffset")]
        [LocalizedCategory("Formula")]
        [PropertyOrder(11)]
        public double FormulaOffset { get; set; }

        [LocalizedDescription("CovIncrement")]
        [Category("Updates")]
        [PropertyOrder(12)]
        public double CovIncrement { get; set; }

        /// <summary>
        /// Holds the live status text only; it is never copied to or from ModbusObject.
        /// </summary>
        string _Value;
        [LocalizedDescription("Value")]
        [Category("Status")]
        [PropertyOrder(13)]
        [ReadOnly(true)]
        public string Value
        {
            get { return _Value; }
            set
            {
                _Value = value;
                // Raised on a pool thread by ValueWorker, so listeners that touch controls must
                // marshal to the UI thread.
                RaisePropertyChanged("Value");
            }
        }

        /// <summary>
        /// Writes the edited fields back to ModbusObject; SortIndex is taken in the constructor and
        /// is not written here.
        /// </summary>
        public override void AcceptChanges()
        {
            base.AcceptChanges();

            ModbusObject.Active = Active;
            ModbusObject.Name = Name;
            ModbusObject.ObjectType = ObjectType;
            ModbusObject.DataType = DataType;
            ModbusObject.Address = Address;
            ModbusObject.BitPosition = BitPosition;
            ModbusObject.ReadOptimized = ReadOptimized;
            ModbusObject.FormulaUse = FormulaUse;
            ModbusObject.FormulaFactor = FormulaFactor;
            ModbusObject.FormulaOffset = FormulaOffset;
            ModbusObject.CovIncrement = CovIncrement;

            // With UseDeviceSetting the grid's swap flags are dropped, so they do not survive accepting.
            if (ByteOrderFromDevice)
            {
                ModbusObject.ByteOrder = ObjectByteOrder.UseDeviceSetting;
            }
            else
            {
                ModbusObject.AdoptSeparatedByteOrder(SwapWords, SwapBytes);
            }
        }

        public override void ResetChanges()
        {
            base.ResetChanges();

            Active = ModbusObject.Active;
            Name = ModbusObject.Name;
            ObjectType = ModbusObject.ObjectType;
            DataType = ModbusObject.DataType;
            Address = ModbusObject.Address;
            BitPosition = ModbusObject.BitPosition;
            ReadOptimized = ModbusObject.ReadOptimized;
            FormulaUse = ModbusObject.FormulaUse;
            FormulaFactor = ModbusObject.FormulaFactor;
            FormulaOffset = ModbusObject.FormulaOffset;
            CovIncrement = ModbusObject.CovIncrement;
            // UseDeviceSetting loads both swap flags as false, so switching ByteOrderFromDevice off later
            // starts from no swapping.
            if (ModbusObject.ByteOrder == ObjectByteOrder.UseDeviceSetting)
            {
                ByteOrderFromDevice = true;
                SwapWords = false;
                SwapBytes = false;
            }
            else
            {
                ByteOrderFromDevice = false;
                ModbusObject.SeparateByteOrder(out bool swapWords, out bool swapBytes);
                SwapWords = swapWords;
                SwapBytes = swapBytes;
            }
        }
    }
}
