using System;
using BrideNex.Core;
using BrideNex.Slave;

/// <summary>
/// A modbus slave's input register (16 or 32 bit), read from or written to the data store
/// </summary>
internal sealed class InputRegisterItem
{
    /// <summary>
    /// The item value
    /// </summary>
    private byte[] mValue;
    /// <summary>
    /// The address
    /// </summary>
    internal UInt16 Address;
    /// <summary>
    /// The region, in which the data modbus point belongs
    /// </summary>
    internal eModbusRegion Region;
    /// <summary>
    /// The register mode, 16- or 32-Bit
    /// </summary>
    private eRegisterMode RegisterMode;
    /// <summary>
    /// The byte order inside a 32-Bit register (see "Modbus over tcp/ip Implementation Guide V1.0b, 
    /// paragraph 4.2.2")
    /// </summary>
    private eByteOrder ByteOrder;
    /// <summary>
    /// The changing data store item
    /// </summary>
    /// <param name="e">The <see cref="BrideNex.Slave.DataStoreItemChangeEventArgs"/> instance containing the event data.</param>
    internal delegate void ChangeHandler(DataStoreItemChangeEventArgs e);
    /// <summary>
    /// The <see cref="ChangeHandler"/>
    /// </summary>
    private ChangeHandler mChangingDataStoreItem;
    /// <summary>
    /// The reading data store item
    /// </summary>
    /// <param name="e">The <see cref="BrideNex.Slave.DataStoreItemReadEventArgs"/> instance containing the event data.</param>
    internal delegate void ReadHandler(DataStoreItemReadEventArgs e);
    /// <summary>
    /// The <see cref="ReadHandler"/>
    /// </summary>
    private ReadHandler mReadingDataStoreItem;
    /// <summary>
    /// The text shown by <see cref="ToString"/> after the region
    /// </summary>
    private string mName = string.Empty;

    /// <summary>
    /// Prevents a default instance of the <see cref="InputRegisterItem"/> class from being created.
    /// </summary>
    private InputRegisterItem()
    { }
    /// <summary>
    /// Initializes a new instance of the <see cref="InputRegisterItem"/> class.
    /// </summary>
    /// <param name="a">The address.</param>
    /// <param name="r">The register mode.</param>
    /// <param name="b">The byte order.</param>
    internal InputRegisterItem(UInt16 a, eRegisterMode r, eByteOrder b)
    {
        ByteOrder = b;
        RegisterMode = r;
        Address = a;
        // Region is fixed here and no shown member changes it, so every read and change event
        // reports InputRegister.
        Region = eModbusRegion.InputRegister;
        // The buffer length follows the register mode: two bytes for 16-bit, four otherwise, and
        // the converters read exactly that many bytes.
        mValue = new byte[RegisterMode == eRegisterMode._16Bit ? 2 : 4];
    }

    /// <summary>
    /// Gets the item value.
    /// </summary>
    /// <returns>UInt32.</returns>
    private UInt32 Value()
    {
        UInt16 val16 = 0;
        UInt32 val32 = 0;
        switch (RegisterMode)
        {
            case eRegisterMode._16Bit:

                val16 = ConvertBytesToUInt16(mValue);
                break;

            case eRegisterMode._32Bit:
                val32 = ConvertBytesToUInt32(mValue);
                break;
        }
        // Only the variable filled for the active mode is returned; the other stays zero, so a
        // 16-bit item never yields a value above 65535.
        return (RegisterMode.Equals(eRegisterMode._16Bit) ? val16 : val32);
    }

    /// <summary>
    /// Gets the item value.
    /// </summary>
    /// <param name="m">The event activator representing any method which requests the data</param>
    /// <returns></returns>
    internal UInt32 ReadAndNotify(eDataStoreEventActivator m)
    {
        UInt16 val16 = 0;
        UInt32 val32 = 0;
        switch (RegisterMode)
        {
            case eRegisterMode._16Bit:

                val16 = ConvertBytesToUInt16(mValue);
                break;

            case eRegisterMode._32Bit:
                val32 = ConvertBytesToUInt32(mValue);
                break;
        }
        // Subscribers are notified before the value is returned, so a handler that throws prevents
        // the caller from getting the value.
        RaiseRead(new DataStoreItemReadEventArgs(Address, Region, (RegisterMode.Equals(eRegisterMode._16Bit) ? (object)val16 : (object)val32), m));
        return (RegisterMode.Equals(eRegisterMode._16Bit) ? val16 : val32);
    }

    /// <summary>
    /// Gets the raw value as bytearray.
    /// </summary>
    /// <returns></returns>
    internal byte[] GetBytesAndNotify()
    {
        UInt16 val16 = 0;
        UInt32 val32 = 0;
        switch (RegisterMode)
        {
            case eRegisterMode._16Bit:
                val16 = ConvertBytesToUInt16(mValue);
                break;

            case eRegisterMode._32Bit:
                val32 = ConvertBytesToUInt32(mValue);
                break;
        }
        // The activator is always reported as Modbus here, whatever path requested the bytes.
        RaiseRead(new DataStoreItemReadEventArgs(Address, Region, (RegisterMode.Equals(eRegisterMode._16Bit) ? (object)val16 : (object)val32), eDataStoreEventActivator.Modbus));

        // The stored array itself is returned, not a copy, so a caller that writes into it changes
        // the item without raising a change event.
        return mValue;
    }

    /// <summary>
    /// Sets the item value.
    /// </summary>
    /// <param name="e">The bytes of the new value.</param>
    /// <param name="m">The <see cref="BrideNex.Core.eDataStoreEventActivator"/> instance containing the event data.</param>
    internal void WriteAndNotify(byte[] e, eDataStoreEventActivator m)
    {
        UInt16 oldval16 = 0;
        UInt32 oldval32 = 0;
        UInt16 newval16 = 0;
        UInt32 newval32 = 0;
        switch (RegisterMode)
        {
            case eRegisterMode._16Bit:
                // The old value must be decoded before mValue is replaced, otherwise old and new
                // would be equal in the change event.
                oldval16 = ConvertBytesToUInt16(mValue);
                // The caller's array is kept by reference and its length is not checked; a 32-bit
                // item given fewer than four bytes throws on the next conversion.
                mValue = e;
                newval16 = ConvertBytesToUInt16(mValue);
                break;
            case eRegisterMode._32Bit:
                oldval32 = ConvertBytesToUInt32(mValue);
                mValue = e;
                newval32 = ConvertBytesToUInt32(mValue);
                break;
        }

        // The change event is raised even when the new bytes equal the old ones.
        RaiseChanged(new DataStoreItemChangeEventArgs(Address, Region, (RegisterMode.Equals(eRegisterMode._16Bit) ? (object)oldval16 : (object)oldval32),
                          (RegisterMode.Equals(eRegisterMode._16Bit) ? (object)newval16 : (object)newval32), m));
    }

    /// <summary>
    /// Converts the byte array to 16Bit unsigned integer.
    /// </summary>
    /// <param name="v">The array holding the bytes of the register</param>
    /// <returns>UInt16</returns>
    private UInt16 ConvertBytesToUInt16(byte[] v)
    {
        byte[] arr = new byte[2];

        switch (ByteOrder)
        {
            // For one register only the order inside the word matters, so AB_CD and CD_AB decode
            // the same way, as do BA_DC and DC_BA.
            case eByteOrder.AB_CD:
            case eByteOrder.CD_AB:
                {
                    // BitConverter follows the machine's endianness; on a little-endian host
                    // reversing turns big-endian bytes into the right value, e.g. { 0x12, 0x34 }
                    // gives 0x1234.
                    arr = (byte[])v.Clone();
                    Array.Reverse(arr);
                    break;
                }
            case eByteOrder.BA_DC:
            case eByteOrder.DC_BA:
                {
                    arr = (byte[])v.Clone();
                    break;
                }
        }
        return BitConverter.ToUInt16(arr, 0);
    }
    /// <summary>
    /// Converts the byte array to 32Bit unsigned integer.
    /// </summary>
    /// <param name="v">The array holding the bytes of the register</param>
    /// <returns>UInt32</returns>
    private UInt32 ConvertBytesToUInt32(byte[] v)
    {
        byte[] arr = new byte[4];

        // This converter reads mValue, not the argument v, so it always decodes the stored bytes.
        switch (ByteOrder)
        {
            case eByteOrder.AB_CD:
                {
                    arr = (byte[])mValue.Clone();
                    Array.Reverse(arr);
                    break;
                }
            case eByteOrder.CD_AB:
                {
                    // CD_AB swaps the bytes within each word; on a little-endian host { 0x12,
                    // 0x34, 0x56, 0x78 } gives 0x56781234.
                    arr[0] = mValue[1];
                    arr[1] = mValue[0];
                    arr[2] = mValue[3];
                    arr[3] = mValue[2];
                    break;
                }
            case eByteOrder.BA_DC:
                {
                    // BA_DC swaps the two words; on a little-endian host { 0x12, 0x34, 0x56, 0x78
                    // } gives 0x34127856.
                    arr[0] = mValue[2];
                    arr[1] = mValue[3];
                    arr[2] = mValue[0];
                    arr[3] = mValue[1];
                    break;
                }
            case eByteOrder.DC_BA:
                {
                    // DC_BA is taken as stored; on a little-endian host { 0x12, 0x34, 0x56, 0x78 }
                    // gives 0x78563412.
                    arr = (byte[])mValue.Clone();
                    break;
                }
        }
        return BitConverter.ToUInt32(arr, 0);
    }
    /// <summary>
    /// Adds the changing data store item method to the invocation list.
    /// </summary>
    /// <param name="method">The method.</param>
    internal void AddChangeHandler(ChangeHandler method)
    {
        ChangeHandler eventHandler = mChangingDataStoreItem;
        ChangeHandler tmp = default(ChangeHandler);
        // Lock-free subscribe: the combined delegate is stored only if no other thread replaced
        // the field meanwhile, otherwise the loop retries with the newer list.
        do
        {
            tmp = eventHandler;
            ChangeHandler newHandler = (ChangeHandler)Delegate.Combine(tmp, method);
            eventHandler = System.Threading.Interlocked.CompareExchange(ref mChangingDataStoreItem, newHandler, tmp);
        } while ((object)eventHandler != (object)tmp);
    }

    /// <summary>
    /// Removes the <see cref="ChangeHandler"/> method from the invocation list.
    /// </summary>
    /// <param name="method">The method.</param>
    internal void RemoveChangeHandler(ChangeHandler method)
    {
        ChangeHandler eventHandler = mChangingDataStoreItem;
        ChangeHandler tmp = default(ChangeHandler);
        do
        {
            tmp = eventHandler;
            // Delegate.Remove returns null once the last handler is gone, which the raise methods
            // treat as no subscribers.
            ChangeHandler newHandler = (ChangeHandler)Delegate.Remove(tmp, method);
            eventHandler = System.Threading.Interlocked.CompareExchange(ref mChangingDataStoreItem, newHandler, tmp);
        } while ((object)eventHandler != (object)tmp);
    }

    /// <summary>
    /// Adds the reading data store item method to the invocation list.
    /// </summary>
    /// <param name="method">The <see cref="ReadHandler"/> method.</param>
    internal void AddReadHandler(ReadHandler method)
    {
        ReadHandler eventHandler = mReadingDataStoreItem;
        ReadHandler tmp = default(ReadHandler);
        do
        {
            tmp = eventHandler;
            ReadHandler newHandler = (ReadHandler)Delegate.Combine(tmp, method);
            eventHandler = System.Threading.Interlocked.CompareExchange(ref mReadingDataStoreItem, newHandler, tmp);
        } while ((object)eventHandler != (object)tmp);
    }

    /// <summary>
    /// Removes the <see cref="ReadHandler"/> method from the invocation list.
    /// </summary>
    /// <param name="method">The <see cref="ReadHandler"/> method.</param>
    internal void RemoveReadHandler(ReadHandler method)
    {
        ReadHandler eventHandler = mReadingDataStoreItem;
        ReadHandler tmp = default(ReadHandler);
        do
        {
            tmp = eventHandler;
            ReadHandler newHandler = (ReadHandler)Delegate.Remove(tmp, method);
            eventHandler = System.Threading.Interlocked.CompareExchange(ref mReadingDataStoreItem, newHandler, tmp);
        } while ((object)eventHandler != (object)tmp);
    }
    /// <summary>
    /// Invokes the <see cref="ChangeHandler"/> method.
    /// </summary>
    /// <param name="e">The <see cref="BrideNex.Slave.DataStoreItemChangeEventArgs"/> instance containing the event data.</param>
    internal void RaiseChanged(DataStoreItemChangeEventArgs e)
    {
        // The field is read once, so a handler removed on another thread during the call may still
        // receive this event.
        mChangingDataStoreItem?.Invoke(e);
    }
    /// <summary>
    /// Invokes the <see cref="ReadHandler"/> method.
    /// </summary>
    /// <param name="e">The <see cref="BrideNex.Slave.DataStoreItemReadEventArgs"/> instance containing the event data.</param>
    internal void RaiseRead(DataStoreItemReadEventArgs e)
    {
        mReadingDataStoreItem?.Invoke(e);
    }
    /// <summary>
    /// A string that represents this instance.
    /// </summary>
    /// <returns>A string that represents this instance</returns>
    public override string ToString()
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder("Region: ");
        sb.Append("InputRegister");
        sb.Append(mName);
        sb.Append(" at address ");
        // The slot labelled "address" holds the value, and the slot labelled "slave" holds the
        // address.
        sb.Append(Value().ToString());
        sb.Append(" in slave ");
        sb.Append(Address.ToString());
        return sb.ToString();
    }
}
