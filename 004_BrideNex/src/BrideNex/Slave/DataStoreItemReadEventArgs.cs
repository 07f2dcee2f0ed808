/*
 * Carries one data store read to event handlers: the address, the region, the value read and an
 * activator value, all fixed at construction.
 */
using System;
using BrideNex.Core;

namespace BrideNex.Slave
{
    public class DataStoreItemReadEventArgs : EventArgs
    {
        #region Private Fields

        private ushort address;
        private eModbusRegion modbusRegion;
        private object value;
        private eDataStoreEventActivator eDsActivator;

        #endregion Private Fields

        #region Internal Constructors

        /// <summary>
        /// Internal, so only the library creates these; the value stays an object, so handlers must
        /// cast it themselves.
        /// </summary>
        internal DataStoreItemReadEventArgs(ushort address, eModbusRegion modbusDataType, object value, eDataStoreEventActivator activator)
        {
            this.address = address;
            this.modbusRegion = modbusDataType;
            this.value = value;
            this.eDsActivator = activator;
        }

        #endregion Internal Constructors

        #region Public Properties

        public ushort Address
        {
            get { return address; }
        }

        public eModbusRegion ModbusDataType
        {
            get { return modbusRegion; }
        }

        public object Value
        {
            get { return value; }
        }

        public eDataStoreEventActivator DataStoreEventActivator
        {
            get { return eDsActivator; }
        }

        #endregion Public Properties
    } 
}
