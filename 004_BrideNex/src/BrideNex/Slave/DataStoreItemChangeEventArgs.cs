/*
 * Carries one change to a data store item to event handlers: its address, its Modbus region, the
 * value before and after, and an activator value, all fixed at construction.
 */
using System;
using BrideNex.Core;

namespace BrideNex.Slave
{
    public class DataStoreItemChangeEventArgs : EventArgs
    {
        #region Private Fields

        private ushort address;
        private eModbusRegion ModbusDataType;
        /// <summary>
        /// Old and new values are held as object, so handlers must cast them to the type they
        /// expect.
        /// </summary>
        private object oldValue;
        private object newValue;
        private eDataStoreEventActivator eDsActivator;

        #endregion Private Fields


        #region Internal Constructors

        /// <summary>
        /// Internal, so only the library creates these; the properties are read-only, so the values
        /// never change after construction.
        /// </summary>
        internal DataStoreItemChangeEventArgs(ushort address, eModbusRegion modbusDataType, object oldValue, object newValue, eDataStoreEventActivator activator)
        {
            this.address = address;
            this.ModbusDataType = modbusDataType;
            this.oldValue = oldValue;
            this.newValue = newValue;
            this.eDsActivator = activator;
        }

        #endregion Internal Constructors

        #region Public Properties

        public ushort Address
        {
            get { return address; }
        }

        public eModbusRegion ModbusRegion
        {
            get { return ModbusDataType; }
        }

        public object OldValue
        {
            get { return oldValue; }
        }

        public object NewValue
        {
            get { return newValue; }
        }

        public eDataStoreEventActivator DataStoreEventActivator
        {
            get { return eDsActivator; }
        }

        #endregion Public Properties
    } 
}
