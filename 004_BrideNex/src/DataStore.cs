using System;
using System.Threading;
using System.Collections.Generic;
using BrideNex.Core;
using BrideNex.Slave;

/// <summary>
/// Holds the four Modbus tables. The constructor fills each one with an item for every address from
/// 0 to 65535, and nothing in this class removes an entry.
/// </summary>
internal sealed class DataStore
{
    // For Reverse byteorde read and write, according the the content:
    private eRegisterMode registerMode;
    private eByteOrder byteorder;
    private bool bOptimized;

    private DataStoreChangeHandler changeHandler;
    private DataStoreReadHandler readHandler;

    Dictionary<UInt16, DataStoreItem> coils = new Dictionary<UInt16, DataStoreItem>(65535);
    Dictionary<UInt16, DataStoreItem> discreteInputs = new Dictionary<UInt16, DataStoreItem>(65535);
    Dictionary<UInt16, ModbusRegister> holdingregister = new Dictionary<UInt16, ModbusRegister>(65535);
    Dictionary<UInt16, InputRegisterItem> inputregister = new Dictionary<UInt16, InputRegisterItem>(65535);

    string OptimizeMode = string.Empty;


    internal DataStore(eRegisterMode registerMode, eByteOrder byteorder, bool bOptimized, string OptimizeMode)
    {
        this.bOptimized = bOptimized;
        this.OptimizeMode = OptimizeMode;
        this.byteorder = byteorder;
        this.registerMode = registerMode;

        // The counter is a long because a UInt16 counter can never exceed 65535, so the test "n <=
        // 65535" would never end.
        for (long n = 0; n <= 65535; n++)
        {
            DataStoreItem reghelper = new DataStoreItem((UInt16)n);
            // Every item forwards its change and read events to this store, so one subscription on
            // the store sees events from all 65536 addresses.
            reghelper.AddChangeHandler(new DataStoreItem.ChangeHandler(OnItemChanged));
            reghelper.AddReadHandler(new DataStoreItem.ReadHandler(OnItemRead));
            coils.Add((UInt16)n, reghelper);
        }
        for (long n = 0; n <= 65535; n++)
        {
            DataStoreItem reghelper = new DataStoreItem((UInt16)n);
            // Discrete inputs use the same item type as coils. The Region setting is the only
            // thing that tells them apart.
            reghelper.Region = eModbusRegion.Input;
            reghelper.AddReadHandler(new DataStoreItem.ReadHandler(OnItemRead));
            reghelper.AddChangeHandler(new DataStoreItem.ChangeHandler(OnItemChanged));
            discreteInputs.Add((UInt16)n, reghelper);
        }
        for (long n = 0; n <= 65535; n++)
        {
            // Registers take the register mode and byte order once, at construction.
            // SetRegisterMode later changes only the store's own field, not these items.
            ModbusRegister reghelper = new ModbusRegister((UInt16)n, registerMode, byteorder);
            reghelper.AddChangeHandler(new ModbusRegister.ChangeCallback(OnItemChanged));
            reghelper.AddReadHandler(new ModbusRegister.ReadCallback(OnItemRead));
            holdingregister.Add((UInt16)n, reghelper);
        }
        for (long n = 0; n <= 65535; n++)
        {
            InputRegisterItem reghelper = new InputRegisterItem((UInt16)n, registerMode, byteorder);
            reghelper.AddChangeHandler(new InputRegisterItem.ChangeHandler(OnItemChanged));
            reghelper.AddReadHandler(new InputRegisterItem.ReadHandler(OnItemRead));
            inputregister.Add((UInt16)n, reghelper);
        }
    }

    /// <summary>
    /// Delegates are immutable, so Combine returns a new list. CompareExchange installs it only if
    /// the field still holds the list that was read. If another thread swapped it in between, the
    /// loop retries, so a concurrent add or remove is never lost.
    /// </summary>
    internal void AddChangeHandler(DataStoreChangeHandler handler)
    {
        DataStoreChangeHandler current = changeHandler;
        DataStoreChangeHandler previous;
        do
        {
            previous = current;
            DataStoreChangeHandler combined = (DataStoreChangeHandler)Delegate.Combine(previous, handler);
            current = Interlocked.CompareExchange(ref changeHandler, combined, previous);
        } while (current != previous);
    }

    /// <summary>
    /// This is the same retry loop as AddChangeHandler. Delegate.Remove leaves the list unchanged
    /// when the handler is absent, and returns null when the last handler goes.
    /// </summary>
    internal void RemoveChangeHandler(DataStoreChangeHandler handler)
    {
        DataStoreChangeHandler current = changeHandler;
        DataStoreChangeHandler previous;
        do
        {
            previous = current;
            DataStoreChangeHandler remaining = (DataStoreChangeHandler)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange(ref changeHandler, remaining, previous);
        } while (current != previous);
    }

    internal void AddReadHandler(DataStoreReadHandler handler)
    {
        DataStoreReadHandler current = readHandler;
        DataStoreReadHandler previous;
        do
        {
            previous = current;
            DataStoreReadHandler combined = (DataStoreReadHandler)Delegate.Combine(previous, handler);
            current = Interlocked.CompareExchange(ref readHandler, combined, previous);
        } while (current != previous);
    }

    internal void RemoveReadHandler(DataStoreReadHandler handler)
    {
        DataStoreReadHandler current = readHandler;
        DataStoreReadHandler previous;
        do
        {
            previous = current;
            DataStoreReadHandler remaining = (DataStoreReadHandler)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange(ref readHandler, remaining, previous);
        } while (current != previous);
    }

    /// <summary>
    /// The field is copied to a local first. A concurrent remove can then only change the field,
    /// never null the delegate between the check and the call.
    /// </summary>
    private void OnItemRead(DataStoreItemReadEventArgs e)
    {
        DataStoreReadHandler handler = readHandler;
        if (handler != null)
            handler(e);
    }

    private void OnItemChanged(DataStoreItemChangeEventArgs e)
    {
        DataStoreChangeHandler handler = changeHandler;
        if (handler != null)
            handler(e);
    }
    
    /// <summary>
    /// Get Data from the according register
    /// </summary>
    /// <param name="uiAddress">Addressof the register</param>
    /// <param name="eMod">Modbusregion</param>
    /// <param name="act">actor of the event</param>
    /// <returns></returns>
    internal object Read(UInt16 uiAddress, eModbusRegion eMod, eDataStoreEventActivator act)
    {

        switch (eMod)
        {
            case eModbusRegion.HoldingRegister:
                if (holdingregister.ContainsKey(uiAddress))
                {
                    switch (act)
                    {
                        case eDataStoreEventActivator.Modbus:
                            return holdingregister[uiAddress].GetBytes();
                        case eDataStoreEventActivator.Directly:
                            return holdingregister[uiAddress].ReadValue(act);
                        default:
                            throw new ArgumentException("Def:Invalid modbusAdress");

                    }
                }
                else
                {
                    // Error handling
                    throw new ArgumentException("Def:Invalid modbusAdress");
                }
            case eModbusRegion.InputRegister:
                if (inputregister.ContainsKey(uiAddress))
                {
                    switch (act)
                    {
                        case eDataStoreEventActivator.Modbus:
                            // Input registers use the notifying variants, while holding registers
                            // call GetBytes and ReadValue.
                            return inputregister[uiAddress].GetBytesAndNotify();
                        case eDataStoreEventActivator.Directly:
                            return inputregister[uiAddress].ReadAndNotify(act);
                        default:
                            throw new ArgumentException("Def:Invalid modbusAdress");
                    }
                }
                else
                {
                    // Error handling
                    throw new ArgumentException("Def:Invalid modbusAdress");
                }


            case eModbusRegion.Coil:

                if (coils.ContainsKey(uiAddress))
                {
                    return coils[uiAddress].ReadValue(act);
                }
                else
                {
                    // Error handling
                    throw new ArgumentException("Def:Invalid modbusAdress");
                }

            case eModbusRegion.Input:
                if (discreteInputs.ContainsKey(uiAddress))
                {
                    return discreteInputs[uiAddress].ReadValue(act);
                }
                else
                {
                    // Error handling
                    throw new ArgumentException("Def:Invalid modbusAdress");
                }
            default:
                throw new ArgumentException("Def:Invalid modbusAdress");
        }
    }

    /// <summary>
    /// Works only when bOptimized is set; otherwise it throws, naming OptimizeMode. Coils and
    /// discrete inputs throw. An unknown region returns without writing anything, unlike Read,
    /// which throws.
    /// </summary>
    internal void WriteUInt32(UInt16 uiAddress, eModbusRegion eMod, UInt32 dData, eDataStoreEventActivator act)
    {
        if (!bOptimized)
        {
            throw new ArgumentException("Writing with datatype conversion is not allowed if DataStore is set to " + OptimizeMode);
        }
        switch (eMod)
        {
            case eModbusRegion.HoldingRegister:
                if (holdingregister.ContainsKey(uiAddress))
                {
                    // BitConverter yields host order. On a little-endian host, 0x11223344 gives
                    // [44 33 22 11]. AB_CD reverses this to [11 22 33 44]. CD_AB gives [33 44 11
                    // 22]. BA_DC gives [22 11 44 33]. DC_BA keeps [44 33 22 11].
                    byte[] bytes = BitConverter.GetBytes(dData);

                    switch (byteorder)
                    {
                        case eByteOrder.AB_CD:

                            Array.Reverse(bytes);
                            break;
                        case eByteOrder.CD_AB:

                            bytes = new byte[] {bytes[1], bytes[0], bytes[3], bytes[2]};
                            break;
                        case eByteOrder.BA_DC:
                            bytes = new byte[] { bytes[2], bytes[3], bytes[0], bytes[1] };
                            break;
                        case eByteOrder.DC_BA:

                            break;
                    }
                    holdingregister[uiAddress].SetBytes(bytes, act);

                }
                else
                {
                    // Error handling
                    throw new ArgumentException("Def:Invalid modbusAdress");
                }
                break;

            case eModbusRegion.InputRegister:

                if (inputregister.ContainsKey(uiAddress))
                {
                    // This uses the same byte-order mapping as the holding-register branch above.
                    // Both branches must stay in step so that both tables store a value
                    // identically.
                    byte[] bytes = BitConverter.GetBytes(dData);
                    switch (byteorder)
                    {
                        case eByteOrder.AB_CD:

                            Array.Reverse(bytes);
                            break;
                        case eByteOrder.CD_AB:

                            bytes = new byte[] { bytes[1], bytes[0], bytes[3], bytes[2] };
                            break;
                        case eByteOrder.BA_DC:
                            bytes = new byte[] { bytes[2], bytes[3], bytes[0], bytes[1] };
                            break;
                        case eByteOrder.DC_BA:

                            break;
                    }
                    inputregister[uiAddress].WriteAndNotify(bytes, act);

                }
                else
                {
                    // Error handling
                    throw new ArgumentException("Def:Invalid modbusAdress");
                }
                break;


            case eModbusRegion.Coil:

                throw new ArgumentException("Def:Type conversion only available for holding and input register.");

            case eModbusRegion.Input:
                throw new ArgumentException("Def:Type conversion only available for holding and input register.");
            default:
                return;

        }
    }

    /// <summary>
    /// The two-byte form of WriteUInt32. On a little-endian host, 0x1234 gives [34 12]. AB_CD and
    /// CD_AB reverse it to [12 34]; BA_DC and DC_BA keep it. The gate and the region rules match
    /// WriteUInt32.
    /// </summary>
    internal void WriteUInt16(UInt16 uiAddress, eModbusRegion eMod, UInt16 dData, eDataStoreEventActivator act)
    {
        if (!bOptimized)
        {
            throw new ArgumentException("Writing with datatype conversion is not allowed if DataStore is set to " + OptimizeMode);
        }
        
        switch (eMod)
        {
            case eModbusRegion.HoldingRegister:

                if (holdingregister.ContainsKey(uiAddress))
                {
                    byte[] bytes = BitConverter.GetBytes(dData);
                    switch (byteorder)
                    {
                        case eByteOrder.AB_CD:
                        case eByteOrder.CD_AB:
                            Array.Reverse(bytes);
                            break;
                        case eByteOrder.BA_DC:
                        case eByteOrder.DC_BA:
                            break;
                    }


                    holdingregister[uiAddress].SetBytes(bytes, act);

                }
                else
                {
                    // Error handling
                    throw new ArgumentException("Def:Invalid modbusAdress");
                }
                break;

            case eModbusRegion.InputRegister:

                if (inputregister.ContainsKey(uiAddress))
                {

                    byte[] bytes = BitConverter.GetBytes(dData);
                    switch (byteorder)
                    {
                        case eByteOrder.AB_CD:
                        case eByteOrder.CD_AB:
                            Array.Reverse(bytes);
                            break;
                        case eByteOrder.BA_DC:
                        case eByteOrder.DC_BA:
                            break;
                    }

                    inputregister[uiAddress].WriteAndNotify(bytes, act);

                }
                else
                {
                    // Error handling
                    throw new ArgumentException("Def:Invalid modbusAdress");
                }
                break;


            case eModbusRegion.Coil:
               
                throw new ArgumentException("Def:Type conversion only available for holding and input register.");

            case eModbusRegion.Input:
                throw new ArgumentException("Def:Type conversion only available for holding and input register.");
            default:
                return;

        }


    }
    /// <summary>
    /// The bytes are stored exactly as given. No byte-order conversion is applied, so the caller
    /// must already supply the register's layout. This is still gated by bOptimized.
    /// </summary>
    internal void WriteBytes(UInt16 uiAddress, eModbusRegion eMod, byte[] dData, eDataStoreEventActivator act)
    {
        if (!bOptimized)
        {
            throw new ArgumentException("Writing with datatype conversion is not allowed if DataStore is set to " + OptimizeMode);
        } 
        
        switch (eMod)
        {
            case eModbusRegion.HoldingRegister:

                if (holdingregister.ContainsKey(uiAddress))
                {
                    holdingregister[uiAddress].SetBytes(dData, act);

                }
                else
                {
                    // Error handling
                    throw new ArgumentException("Def:Invalid modbusAdress");
                }
                break;

            case eModbusRegion.InputRegister:

                if (inputregister.ContainsKey(uiAddress))
                {
                    inputregister[uiAddress].WriteAndNotify(dData, act);

                }
                else
                {
                    // Error handling
                    throw new ArgumentException("Def:Invalid modbusAdress");
                }
                break;


            case eModbusRegion.Coil:
                throw new ArgumentException("Def:Type conversion only available for holding and input register.");

            case eModbusRegion.Input:
                throw new ArgumentException("Def:Type conversion only available for holding and input register.");
            default:
                return;

        }
    }

    /// <summary>
    /// Only coils and discrete inputs accept a bool; both register regions throw. An unknown region
    /// returns without writing.
    /// </summary>
    internal void WriteBool(UInt16 uiAddress, eModbusRegion eMod, bool dData, eDataStoreEventActivator act)
    {
        if (!bOptimized)
        {
            throw new ArgumentException("Writing with datatype conversion is not allowed if DataStore is set to " + OptimizeMode);
        }
        switch (eMod)
        {
            case eModbusRegion.HoldingRegister:

                throw new ArgumentException("Def:Type conversion only available for holding and input register.");

            case eModbusRegion.InputRegister:

               throw new ArgumentException("Def:Type conversion only available for holding and input register.");


            case eModbusRegion.Coil:
                if (coils.ContainsKey(uiAddress))
                {
                    coils[uiAddress].SetValue(dData, act);
                }
                else
                {
                    // Error handling
                    throw new ArgumentException("Def:Invalid modbusAdress");
                }
                break;

            case eModbusRegion.Input:
                if (discreteInputs.ContainsKey(uiAddress))
                {
                    discreteInputs[uiAddress].SetValue(dData, act);
                }
                else
                {
                    // Error handling
                    throw new ArgumentException("Def:Invalid modbusAdress");
                }
                break;
            default:
                return;

        }
    }


    internal  eRegisterMode GetRegisterMode()
    {
        return this.registerMode;
    }

    /// <summary>
    /// Changes only the mode reported by GetRegisterMode. The existing register items keep the mode
    /// they were built with.
    /// </summary>
    internal  void SetRegisterMode(eRegisterMode RegisterMode)
    {
        this.registerMode = RegisterMode;
    }

    internal delegate void DataStoreChangeHandler(DataStoreItemChangeEventArgs e);
    internal delegate void DataStoreReadHandler(DataStoreItemReadEventArgs e);
}
