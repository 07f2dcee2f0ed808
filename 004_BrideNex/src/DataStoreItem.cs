using System;
using System.Text;
using BrideNex.Core;
using BrideNex.Slave;

/// <summary>
/// Provides access to the DataStoreItem on a PLC
/// </summary>
internal sealed class DataStoreItem
{
    /// <summary>
    /// Defines the signature of delegates, who want to handle changes in the state of DataStoreItem
    /// </summary>
    internal delegate void ChangeHandler(DataStoreItemChangeEventArgs e);

    /// <summary>
    /// Defines the signature of delegates, who want to handle read values from DataStoreItem
    /// </summary>
    internal delegate void ReadHandler(DataStoreItemReadEventArgs e);

    #region Fields
    /// <summary>
    /// Used to store the boolean-value.
    /// </summary>
    private bool _boolV;
    /// <summary>
    /// The address of this item.
    /// </summary>
    internal ushort Address;
    /// <summary>
    /// The memory region of this item.
    /// </summary>
    internal eModbusRegion Region;
    /// <summary>
    /// Both handler fields are replaced only through the compare-exchange loops below, never
    /// mutated in place. Readers therefore always see a complete delegate list.
    /// </summary>
    private ChangeHandler stateChangedHandler;
    private ReadHandler stateReadHandler;
    /// <summary>
    /// Signals wether the state of the value changed or not.
    /// </summary>
    private string _stateChanged = "";
    #endregion

    #region DataStoreItem-Constructor

    /// <summary>
    /// Cannot be used, default Constructor.
    /// </summary>
    private DataStoreItem()
    {
    }

    /// <summary>
    /// Creates a DataStoreItem with an Address. The default region is Coil.
    /// </summary>
    /// <param name="address">Specifies wether the item is accesed.</param>
    internal DataStoreItem(ushort address)
    {
        this.Address = address;
        // An item created by address alone is placed in the Coil region; the Region field is left
        // open for callers to reassign.
        this.Region = BrideNex.Core.eModbusRegion.Coil;
    }

    #endregion

    #region DataStoreItem-Functions

    private bool Value()
    {
        return this._boolV;
    }

    /// <summary>
    /// Retrieves the current state of this data, and fires the Access-Event 
    /// </summary>
    /// <returns>Current value of Boolean type.</returns>
    internal bool ReadValue(BrideNex.Core.eDataStoreEventActivator act)
    {
        // The read event carries the value as it is before being returned, so listeners see
        // exactly what the caller receives, and the activator given as act.
        DataStoreItemReadEventArgs e = new DataStoreItemReadEventArgs(this.Address, this.Region,
            this._boolV, act);
        // Handlers run synchronously before the value is returned. An exception from a handler
        // therefore prevents the read from completing.
        OnRead(e);

        return this._boolV;
    }

    /// <summary>
    /// Sets the state and fires the change event.
    /// </summary>
    /// <param name="act"></param>
    internal void SetValue(bool value, BrideNex.Core.eDataStoreEventActivator act)
    {
        // Set new State
        bool _tempS = this._boolV;
        // The old value is captured before the overwrite so the event can report both states. The
        // event fires even when the new value equals the old one.
        this._boolV = value;

        // Values are boxed to object because the change event args carry values of any type; here
        // they are always bool.
        OnChanged(new DataStoreItemChangeEventArgs(this.Address, this.Region, (object)_tempS,
            (object)value, act));
    }

    /// <summary>
    /// Adds/sets eventhandler to be fired when the state changes
    /// </summary>
    /// <param name="eh"></param>
    internal void AddChangeHandler(DataStoreItem.ChangeHandler eh)
    {
        // Lock-free subscribe: a new combined list is built from a snapshot and stored only if the
        // field still holds that snapshot. Otherwise the loop retries with the newer list, so
        // concurrent adds are never lost.
        ChangeHandler tempHandler = stateChangedHandler;
        ChangeHandler comparand;
        do
        {
            comparand = tempHandler;
            ChangeHandler newHandler = (ChangeHandler)Delegate.Combine(comparand, eh);
            tempHandler = System.Threading.Interlocked.CompareExchange(ref stateChangedHandler, newHandler, comparand);
        } while ((object)tempHandler != (object)comparand);
    }

    /// <summary>
    /// Removes an eventhandler from the own list
    /// </summary>
    /// <param name="eh"></param>
    internal void RemoveChangeHandler(DataStoreItem.ChangeHandler eh)
    {
        ChangeHandler tempHandler = stateChangedHandler;
        ChangeHandler comparand;
        do
        {
            comparand = tempHandler;
            // Delegate.Remove removes the last matching occurrence. Removing a handler that was
            // never added leaves the list unchanged, and removing the only handler leaves null.
            ChangeHandler newHandler = (ChangeHandler)Delegate.Remove(comparand, eh);
            tempHandler = System.Threading.Interlocked.CompareExchange(ref stateChangedHandler, newHandler, comparand);
        } while ((object)tempHandler != (object)comparand);
    }

    /// <summary>
    /// Adds/sets eventhandler to be fired when the state is read
    /// </summary>
    /// <param name="eh"></param>
    internal void AddReadHandler(DataStoreItem.ReadHandler eh)
    {
        // Same compare-exchange pattern as the change handlers, applied to the read-handler list.
        ReadHandler tempHandler = stateReadHandler;
        ReadHandler comparand;
        do
        {
            comparand = tempHandler;
            ReadHandler newHandler = (ReadHandler)Delegate.Combine(comparand, eh);
            tempHandler = System.Threading.Interlocked.CompareExchange(ref stateReadHandler, newHandler, comparand);
        } while ((object)tempHandler != (object)comparand);
    }

    /// <summary>
    /// Removes an eventhandler from the own list
    /// </summary>
    /// <param name="eh"></param>
    internal void RemoveReadHandler(DataStoreItem.ReadHandler eh)
    {
        ReadHandler tempHandler = stateReadHandler;
        ReadHandler comparand;
        do
        {
            comparand = tempHandler;
            // Same removal pattern as RemoveChangeHandler; the field becomes null once the last
            // handler is removed.
            ReadHandler newHandler = (ReadHandler)Delegate.Remove(comparand, eh);
            tempHandler = System.Threading.Interlocked.CompareExchange(ref stateReadHandler, newHandler, comparand);
        } while ((object)tempHandler != (object)comparand);
    }

    /// <summary>
    /// Method to fire the OnStateChanged-EventHandler delegate.
    /// </summary>
    /// <param name="e"></param>
    internal void OnChanged(DataStoreItemChangeEventArgs e)
    {
        // The null check skips the call when no handler is subscribed, because invoking a null
        // delegate throws. The field is read once, so a handler removed meanwhile cannot leave
        // null at the call.
        ChangeHandler handler = stateChangedHandler;
        if (handler != null)
            handler(e);
    }

    /// <summary>
    /// Method to fire the OnStateRead-EventHandler delegate.
    /// </summary>
    /// <param name="e"></param>
    internal void OnRead(DataStoreItemReadEventArgs e)
    {
        // Read handlers run on the calling thread, inside ReadValue.
        ReadHandler handler = stateReadHandler;
        if (handler != null)
            handler(e);
    }

    #endregion

    #region DataStoreItem-ToString

    /// <summary>
    /// Converts this object to a string.
    /// </summary>
    /// <returns>the meta(!) content of this dataStoreItem.</returns>
    public override string ToString()
    {
        // The output carries only metadata: the change marker, the value and the address. Region
        // is not included, and no closing bracket follows the address.
        System.Text.StringBuilder _builder = new StringBuilder("DataStoreItem");

        _builder.Append(" [");
        _builder.Append(_stateChanged);
        _builder.Append("] Value [");
        // The value is fetched through Value(), which raises no read event, so logging an item
        // does not notify read listeners.
        _builder.Append(Value().ToString());
        _builder.Append("] Address [");
        _builder.Append(Address.ToString());

        return _builder.ToString();
    }
    #endregion
}
