using BrideNex.Core;
using BrideNex.Slave;
using System;
using System.Text;
using System.Threading;

/// <summary>
/// Ein Modbus-Register (16 oder 32 Bit) mit Byte-Reihenfolge und Ereignissen für Lesen und Ändern
/// </summary>
internal sealed class ModbusRegister
{
    private byte[] registerBytes;
    private ushort address;
    private eModbusRegion region;
    private eRegisterMode registerMode;
    private eByteOrder byteOrder;
    private ChangeCallback changeCallback;
    private ReadCallback readCallback;
    private string registerName = StringDecoder.GetString(-1686169927);

    private ModbusRegister()
    {
    }

    internal ModbusRegister(ushort address, eRegisterMode registerMode, eByteOrder byteOrder)
    {
        this.byteOrder = byteOrder;
        this.address = address;
        this.region = eModbusRegion.HoldingRegister;
        this.registerMode = registerMode;
        // The array size fixes the width: 2 bytes in 16-bit mode, 4 in 32-bit mode. SetBytes keeps
        // whatever length it is given.
        this.registerBytes = new byte[this.registerMode == eRegisterMode._16Bit ? 2 : 4];
    }

    private eRegisterMode GetRegisterMode()
    {
        return this.registerMode;
    }

    /// <summary>
    /// This reads the value without raising RaiseRead, so ToString triggers no read event.
    /// </summary>
    private uint GetValue()
    {
        ushort value16 = 0;
        uint value32 = 0u;
        switch (this.registerMode)
        {
            case eRegisterMode._16Bit:
                value16 = ToUInt16(this.registerBytes);
                break;
            case eRegisterMode._32Bit:
                value32 = ToUInt32(this.registerBytes);
                break;
        }

        if (this.registerMode != eRegisterMode._16Bit)
            return value32;
        return value16;
    }

    /// <summary>
    /// Liest den Wert und meldet den Lesezugriff.
    /// </summary>
    internal uint ReadValue(eDataStoreEventActivator activator)
    {
        ushort value16 = 0;
        uint value32 = 0u;
        switch (this.registerMode)
        {
            case eRegisterMode._16Bit:
                value16 = ToUInt16(this.registerBytes);
                break;
            case eRegisterMode._32Bit:
                value32 = ToUInt32(this.registerBytes);
                break;
        }

        // The read event carries a boxed ushort or a boxed uint depending on the mode, so handlers
        // must cast to match.
        RaiseRead(new DataStoreItemReadEventArgs(this.address, this.region, this.registerMode == eRegisterMode._16Bit ? (object)value16 : (object)value32, activator));

        if (this.registerMode != eRegisterMode._16Bit)
            return value32;
        return value16;
    }

    /// <summary>
    /// Liefert die Bytes des Registers und meldet den Lesezugriff über Modbus.
    /// </summary>
    internal byte[] GetBytes()
    {
        ushort value16 = 0;
        uint value32 = 0u;
        switch (this.registerMode)
        {
            case eRegisterMode._16Bit:
                value16 = ToUInt16(this.registerBytes);
                break;
            case eRegisterMode._32Bit:
                value32 = ToUInt32(this.registerBytes);
                break;
        }

        RaiseRead(new DataStoreItemReadEventArgs(this.address, this.region, this.registerMode == eRegisterMode._16Bit ? (object)value16 : (object)value32, eDataStoreEventActivator.Modbus));
        // The internal array itself is returned, so a caller that writes to it changes the
        // register without any change event.
        return this.registerBytes;
    }

    /// <summary>
    /// Setzt die Bytes des Registers und meldet die Änderung.
    /// </summary>
    internal void SetBytes(byte[] bytes, eDataStoreEventActivator activator)
    {
        ushort oldValue16 = 0;
        uint oldValue32 = 0u;
        ushort newValue16 = 0;
        uint newValue32 = 0u;
        switch (this.registerMode)
        {
            case eRegisterMode._16Bit:
                oldValue16 = ToUInt16(this.registerBytes);
                // The bytes are cloned so the caller's array cannot change the register
                // afterwards.
                this.registerBytes = (byte[])bytes.Clone();
                newValue16 = ToUInt16(this.registerBytes);
                break;
            case eRegisterMode._32Bit:
                oldValue32 = ToUInt32(this.registerBytes);
                this.registerBytes = (byte[])bytes.Clone();
                newValue32 = ToUInt32(this.registerBytes);
                break;
        }

        RaiseChange(new DataStoreItemChangeEventArgs(this.address, this.region,
            this.registerMode == eRegisterMode._16Bit ? (object)oldValue16 : (object)oldValue32,
            this.registerMode == eRegisterMode._16Bit ? (object)newValue16 : (object)newValue32,
            activator));
    }

    private ushort ToUInt16(byte[] bytes)
    {
        byte[] buffer = new byte[2];
        switch (this.byteOrder)
        {
            case eByteOrder.AB_CD:
            case eByteOrder.CD_AB:
                // In 16-bit mode, AB_CD and CD_AB both read the bytes big-endian, and BA_DC and
                // DC_BA little-endian, assuming a little-endian BitConverter. Example: bytes 12 34
                // give 0x1234 under AB_CD and 0x3412 under BA_DC.
                buffer = (byte[])bytes.Clone();
                Array.Reverse(buffer);
                break;
            case eByteOrder.BA_DC:
            case eByteOrder.DC_BA:
                buffer = (byte[])bytes.Clone();
                break;
        }
        return BitConverter.ToUInt16(buffer, 0);
    }

    private uint ToUInt32(byte[] bytes)
    {
        // The bytes parameter is ignored here; the value is always taken from registerBytes.
        byte[] buffer = new byte[4];
        switch (this.byteOrder)
        {
            case eByteOrder.AB_CD:
                buffer = (byte[])this.registerBytes.Clone();
                Array.Reverse(buffer);
                break;
            case eByteOrder.CD_AB:
                // CD_AB: bytes 01 02 03 04 are rearranged to 02 01 04 03, giving 0x03040102 on a
                // little-endian machine.
                buffer[0] = this.registerBytes[1];
                buffer[1] = this.registerBytes[0];
                buffer[2] = this.registerBytes[3];
                buffer[3] = this.registerBytes[2];
                break;
            case eByteOrder.BA_DC:
                // BA_DC: bytes 01 02 03 04 are rearranged to 03 04 01 02, giving 0x02010403 on a
                // little-endian machine.
                buffer[0] = this.registerBytes[2];
                buffer[1] = this.registerBytes[3];
                buffer[2] = this.registerBytes[0];
                buffer[3] = this.registerBytes[1];
                break;
            case eByteOrder.DC_BA:
                buffer = (byte[])this.registerBytes.Clone();
                break;
        }
        return BitConverter.ToUInt32(buffer, 0);
    }

    internal void AddChangeHandler(ChangeCallback handler)
    {
        // This is a lock-free compare-and-swap loop: if another thread changed the delegate in the
        // meantime, the combination is retried with the current value.
        ChangeCallback current = this.changeCallback;
        ChangeCallback previous;
        do
        {
            previous = current;
            ChangeCallback combined = (ChangeCallback)Delegate.Combine(previous, handler);
            current = Interlocked.CompareExchange(ref this.changeCallback, combined, previous);
        }
        while (current != previous);
    }

    internal void RemoveChangeHandler(ChangeCallback handler)
    {
        ChangeCallback current = this.changeCallback;
        ChangeCallback previous;
        do
        {
            previous = current;
            ChangeCallback remaining = (ChangeCallback)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange(ref this.changeCallback, remaining, previous);
        }
        while (current != previous);
    }

    internal void AddReadHandler(ReadCallback handler)
    {
        ReadCallback current = this.readCallback;
        ReadCallback previous;
        do
        {
            previous = current;
            ReadCallback combined = (ReadCallback)Delegate.Combine(previous, handler);
            current = Interlocked.CompareExchange(ref this.readCallback, combined, previous);
        }
        while (current != previous);
    }

    internal void RemoveReadHandler(ReadCallback handler)
    {
        ReadCallback current = this.readCallback;
        ReadCallback previous;
        do
        {
            previous = current;
            ReadCallback remaining = (ReadCallback)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange(ref this.readCallback, remaining, previous);
        }
        while (current != previous);
    }

    internal void RaiseChange(DataStoreItemChangeEventArgs e)
    {
        // The field is read once, so a handler removed meanwhile cannot leave null at the call.
        ChangeCallback handler = this.changeCallback;
        if (handler != null)
            handler(e);
    }

    internal void RaiseRead(DataStoreItemReadEventArgs e)
    {
        ReadCallback handler = this.readCallback;
        if (handler != null)
            handler(e);
    }

    public override string ToString()
    {
        StringBuilder sb = new StringBuilder(StringDecoder.GetString(-1686169806));
        sb.Append(StringDecoder.GetString(-1686170043));
        sb.Append(this.registerName);
        sb.Append(StringDecoder.GetString(-1686169892));
        sb.Append(GetValue().ToString());
        sb.Append(StringDecoder.GetString(-1686169911));
        sb.Append(this.address.ToString());
        return sb.ToString();
    }

    internal delegate void ChangeCallback(DataStoreItemChangeEventArgs e);

    internal delegate void ReadCallback(DataStoreItemReadEventArgs e);
}
