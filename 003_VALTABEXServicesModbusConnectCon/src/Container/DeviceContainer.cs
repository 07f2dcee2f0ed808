using VALTABEX.Project.Extensions.Connectivity.DAE;
using VALTABEX.Services.ModbusConnect.Configurator.Data;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Device = VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine.SimpleModbusDevice;

namespace VALTABEX.Services.ModbusConnect.Configurator.Container
{
    /// <summary>
    /// Serves as a container for SimpleModbus Device objects. Utilizes INotifyPropertyChanged to deffer commit until changes are confirmed valid.
    /// </summary>
    public class DeviceContainer : ContainerBase
    {
        /// <summary>
        /// The availability timer probes only this instance; when it is null, ticks do nothing.
        /// </summary>
        public static DeviceContainer GridDevice;

        /// <summary>
        /// Fires every 5000 ms; each tick queues at most one probe, so a probe that takes the full
        /// 3-second wait still finishes before the next tick.
        /// </summary>
        public static PollingTimer AvailabilityPollingTimer = new PollingTimer(5000, AvailabilityCallback);
        #region Properties

        private Device modbusDevice;
        /// <summary>
        /// SimpleModbus Device
        /// </summary>
        [Browsable(false)]
        public Device ModbusDevice
        {
            get { return modbusDevice; }
            private set { modbusDevice = value; }
        }

        private string location;
        /// <summary>
        /// Electronic Location of Device
        /// </summary>
        [LocalizedDescription("Location")]
        [LocalizedCategory("Communication")]
        [PropertyOrder(1)]
        public string Location
        {
            get { return location; }
            set { location = value; }
        }

        /// <summary>
        /// Location and unit id together, for identification.
        /// </summary>
        [Browsable(false)]
        public string UnitizedLocation
        {
            get
            {
                return this.Location + "#" + this.UnitId.ToString();
            }
        }

        private int port;
        /// <summary>
        /// TCP Port of Device
        /// </summary>
        [LocalizedDescription("Port")]
        [PropertyOrder(2)]
        [LocalizedCategory("Communication")]
        public int Port
        {
            get { return port; }
            set { port = value; }
        }

        private int pollingInterval;
        /// <summary>
        /// Polling Interval
        /// </summary>
        [LocalizedCategory("Communication")]
        [LocalizedDescription("PollingInterval")]
        [PropertyOrder(3)]
        public int PollingInterval
        {
            get { return pollingInterval; }
            set { pollingInterval = value; }
        }

        private int unitId;
        /// <summary>
        /// Unit ID for Modbus Device
        /// </summary>
        [LocalizedDescription("UnitId")]
        [Category("Modbus")]
        [PropertyOrder(4)]
        public int UnitId
        {
            get { return unitId; }
            set { unitId = value; }
        }

        private bool swapWords;
        /// <summary>
        /// If the words need to be flip-flopped
        /// </summary>
        [LocalizedDescription("SwapWords")]
        [Category("Modbus")]
        [PropertyOrder(5)]
        public bool SwapWords
        {
            get { return swapWords; }
            set { swapWords = value; }
        }

        private bool swapBytes;
        /// <summary>
        /// If the bytes need to be flip-flopped
        /// </summary>
        [LocalizedDescription("SwapBytes")]
        [Category("Modbus")]
        [PropertyOrder(6)]
        public bool SwapBytes
        {
            get { return swapBytes; }
            set { swapBytes = value; }
        }

        /// <summary>
        /// Holds display text, not the enum, so it can carry the timestamp written by the probe.
        /// </summary>
        string _Availability = DeviceAvailability.Unknown.ToString();

        /// <summary>
        /// Defines if the device is responding
        /// </summary>
        [PropertyOrder(7)]
        [LocalizedDescription("Availability")]
        [ReadOnly(true)]
        [Category("Status")]
        public string Availability
        {
            get { return this._Availability; }

            set
            {
                this._Availability = value;
                // Raised on every set, even for equal text, because each probe result carries a
                // new timestamp.
                this.RaisePropertyChanged("Availability");
            }
        }
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="modbusDevice">Predefined Modbus Device</param>
        public DeviceContainer(Device modbusDevice)
            : base(modbusDevice)
        {
            this.ModbusDevice = modbusDevice;
            this.SortIndex = modbusDevice.SortIndex;
            // Loads the edit fields from the device so the grid starts out matching the committed
            // values.
            ResetChanges();
        }

        #region INotifyPropertyChanged Pattern
        /// <summary>
        /// Sets the underlying Device object with new Property values
        /// </summary>
        public override void AcceptChanges()
        {
            // Base values are committed first so Active and Name read here are the accepted ones.
            base.AcceptChanges();

            ModbusDevice.Active = this.Active;
            ModbusDevice.Name = this.Name;
            ModbusDevice.UnitId = this.UnitId;
            ModbusDevice.Location = this.Location;
            ModbusDevice.Port = this.Port;
            // The two flags are combined back into one byte order on the device; ResetChanges
            // splits it the same way.
            ModbusDevice.AdoptSeparatedByteOrder(this.SwapWords, this.SwapBytes);
            ModbusDevice.PollingInterval = this.PollingInterval;
        }

        /// <summary>
        /// Sets the property values to match the Device value
        /// </summary>
        public override void ResetChanges()
        {
            base.ResetChanges();

            this.Active = ModbusDevice.Active;
            this.Name = ModbusDevice.Name;
            this.UnitId = ModbusDevice.UnitId;
            this.Location = ModbusDevice.Location;
            this.Port = ModbusDevice.Port;
            bool swapWords, swapBytes;
            // The device keeps one byte order; it is split here into the two booleans the grid
            // edits.
            ModbusDevice.SeparateByteOrder(out swapWords, out swapBytes);
            this.SwapWords = swapWords;
            this.SwapBytes = swapBytes;
            this.PollingInterval = ModbusDevice.PollingInterval;
        }
        #endregion
        #region Availability Worker
        /// <summary>
        /// Runs on a pool thread, so Availability is set off the UI thread. GridDevice is read
        /// again at each use and may change during the probe.
        /// </summary>
        static void AvailabilityWorker(Object state)
        {
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    IAsyncResult connectResult = client.BeginConnect(GridDevice.Location, GridDevice.Port, null, null);
                    // Waits at most 3 seconds; a timeout is recorded as Unavailable rather than
                    // thrown.
                    // A refused connect completes too, so only a connected client counts as available.
                    bool success = connectResult.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(3)) && client.Connected;
                    // The status is written before EndConnect, so a refused or failed connect is
                    // still shown before EndConnect throws.
                    GridDevice.Availability = DateTime.Now.ToString() + " = " + (success ? DeviceAvailability.Available : DeviceAvailability.Unavailable);
                    client.EndConnect(connectResult);
                }
            }
            catch (Exception ex)
            {
                String prefix = String.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                // Errors are only logged; the previous Availability text stays as it was.
                DebugEngine.CreateLogEntry(prefix + ex.Message, EventLogEntryType.Error);
            }
        }

        static void AvailabilityCallback()
        {
            // With no device selected, no probe is queued and no socket is opened.
            if (GridDevice != null)
            {
                ThreadPool.QueueUserWorkItem(new WaitCallback(DeviceContainer.AvailabilityWorker));
            }
        }
        #endregion
    }
}
