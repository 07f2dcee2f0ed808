using System;
using System.Collections.Generic;
using BrideNex.Core;

namespace BrideNex.DataAdapter
{
    /// <summary>
    /// Base of the slave's TCP, UDP, RTU and ASCII listeners. A listener receives master frames,
    /// hands each parsed request to the slave through OnIncomingModbusRequest and sends the answer
    /// back on its own transport. Log entries and state changes are raised with the listener as
    /// sender, so the slave can find it by Name.
    /// </summary>
    public abstract class ModbusListener : IDisposable
    {
        #region Events

        public delegate void ConnectionStateChangeEventHandler(object sender, eConnectionState e);

        public event EventHandler<LogEntry> OnIncomingLogEntry;

        public event EventHandler<ModbusRequest> OnIncomingModbusRequest;

        public event ConnectionStateChangeEventHandler OnConnectionStateChange;

        #endregion Events

        #region Fields

        /// <summary>
        /// Source text put in front of the listener's log entries.
        /// </summary>
        internal string _LogPrefix = string.Empty;

        private string _Name = string.Empty;

        private eTypeOfCommunication _TypeOfCommunication;

        private int _SlaveID = 1;

        #endregion Fields

        #region Properties

        public string Name
        {
            get { return _Name; }
            internal set { _Name = value; }
        }

        public eTypeOfCommunication TypeOfCommunication
        {
            get { return _TypeOfCommunication; }
            internal set { _TypeOfCommunication = value; }
        }

        /// <summary>
        /// Slave id the listener answers for; serial listeners only take frames addressed to it.
        /// </summary>
        internal int SlaveID
        {
            get { return _SlaveID; }
            set { _SlaveID = value; }
        }

        #endregion Properties

        #region Abstract members

        public abstract void Dispose();

        public abstract string GetListenerParameterString();

        public virtual Dictionary<string, object> GetListenerParameter()
        {
            return null;
        }

        internal abstract void Open(eRegisterMode registerMode);

        internal abstract void Close();

        internal abstract bool SendResponse(object connectionSender, ModbusResult modbusRequestResult);

        /// <summary>
        /// Gets the listener ready for the next request from this sender.
        /// </summary>
        internal virtual bool StartReceive(object connectionSender)
        {
            return StartReceiving(connectionSender);
        }

        internal virtual bool StartReceiving(object connectionSender)
        {
            return false;
        }

        #endregion Abstract members

        #region Helpers for the listeners and the slave

        /// <summary>
        /// Called by the slave after its answer went out: serial and UDP listeners receive one
        /// frame per thread and only start the next one here.
        /// </summary>
        internal bool setResponse(object connectionSender)
        {
            return StartReceive(connectionSender);
        }

        internal void updateConnectionState(eConnectionState state)
        {
            ConnectionStateChangeEventHandler handler = OnConnectionStateChange;
            if (handler != null)
                handler(this, state);
        }

        internal void AddToLog(LogEntry entry)
        {
            EventHandler<LogEntry> handler = OnIncomingLogEntry;
            if (handler != null)
                handler(this, entry);
        }

        internal void OnResponse(ModbusRequest request)
        {
            EventHandler<ModbusRequest> handler = OnIncomingModbusRequest;
            if (handler != null)
                handler(this, request);
        }

        // The UDP listener uses these names for the same members.
        internal string logsource
        {
            get { return _LogPrefix; }
            set { _LogPrefix = value; }
        }

        internal void SetName(string name)
        {
            Name = name;
        }

        internal void SetType(eTypeOfCommunication type)
        {
            TypeOfCommunication = type;
        }

        internal void ConnectionState(eConnectionState state)
        {
            updateConnectionState(state);
        }

        internal void SetLastLogEntry(LogEntry entry)
        {
            AddToLog(entry);
        }

        internal void ActivateHandler(ModbusRequest request)
        {
            OnResponse(request);
        }

        #endregion Helpers for the listeners and the slave
    }
}
