/*
 * Builds and parses Modbus frames for TCP/UDP, with the seven-byte MBAP header, and for serial
 * links, with a two-byte RTU CRC-16 or a one-byte LRC trailer from the static ComputeCrc16 and
 * ComputeLrc helpers. One ModbusFrame instance carries the fields of one exchange. Callers set
 * function code, addresses, count and data, then BuildRequest or BuildResponse replaces payload
 * with the encoded bytes. TryParseFrame and TryParseRequest go the other way, filling the same
 * fields from received bytes. The transport type chosen at construction picks the TCP or serial
 * variant, and the register mode sets whether a register takes two or four bytes.
 */
using System;
using BrideNex.Core;

/// <summary>
/// Holds mutable state for one exchange at a time. Parsing overwrites only the fields the received
/// frame carries, so a reused instance keeps earlier values for fields the new frame does not set,
/// such as writeAddress after a read response.
/// </summary>
internal sealed class ModbusFrame : IDisposable
{
    /// <summary>
    /// MBAP transaction id. AdvanceTransactionId keeps it within 1..65535 when it wraps. Parsing a
    /// TCP frame sets it from the first two bytes, and parsing a serial request stores the slave
    /// address byte here.
    /// </summary>
    private int transactionId;
    /// <summary>
    /// Set to the caller's data when a request is built, holding the bytes that were in payload
    /// before encoding, and to the whole received packet when a frame or request is parsed. The
    /// response builders leave it unchanged.
    /// </summary>
    private byte[] rawFrame;
    /// <summary>
    /// Carries data in both directions: the value bytes to encode before a build, the finished
    /// frame after it, and the extracted data bytes after a parse. It starts as an empty array, so
    /// reading it before any set does not return null.
    /// </summary>
    private byte[] payload = new byte[0];
    /// <summary>
    /// Its meaning depends on the last operation: the quantity to send in a read request, the byte
    /// count after a read response is parsed, and the register count after a function 23 response
    /// or a function 16 build.
    /// </summary>
    private int itemCount;
    private eTypeOfCommunication transportType;
    private int startAddress;
    private int writeAddress;
    /// <summary>
    /// A Modbus function number, or 9999 to send customFunction as the function byte with the
    /// payload copied raw after it.
    /// </summary>
    private int functionCode;
    private int subFunction;
    /// <summary>
    /// Reaches the wire only when functionCode is 9999. A parsed frame stores its function byte in
    /// functionCode instead.
    /// </summary>
    private byte customFunction;
    private int slaveId;
    /// <summary>
    /// Byte count field of a received write request (functions 15, 16 and 23), or the data length
    /// of a diagnostic request. Only the request parsers set it.
    /// </summary>
    private int byteCount;
    private eRegisterMode registerMode;
    /// <summary>
    /// Bytes per register: 2 normally and 4 in 32-bit mode. It turns payload lengths into register
    /// counts and sizes the payload of single-register writes.
    /// </summary>
    private int registerSize = 2;

    /// <summary>
    /// Initializes a new instance of the <see cref="ModbusFrame"/> class.
    /// </summary>
    internal ModbusFrame(eTypeOfCommunication type, eRegisterMode mode)
    {
        this.transportType = type;
        this.SetRegisterMode(mode);
        // Repeats the sizing done in SetRegisterMode, so registerSize matches the mode as soon as
        // construction ends.
        this.registerSize = this.registerMode.Equals(eRegisterMode._32Bit) ? 4 : 2;
    }

    ///<Summary>
    /// 取生寄存器的读写方式
    /// </Summary> 
    internal eRegisterMode GetRegisterMode()
    {
        return this.registerMode;
    }
    ///<Summary>
    /// 设寄存器的读写方式
    /// </Summary> 
    internal void SetRegisterMode(eRegisterMode mode)
    {
        // Changing the mode later also resizes registerSize, so frames built or parsed after this
        // call use the new register width. A frame already held in payload is not re-encoded.
        this.registerMode = mode;
        this.registerSize = this.registerMode.Equals(eRegisterMode._32Bit) ? 4 : 2;
    }
    ///<Summary>
    /// 取存器内容
    /// </Summary> 
    internal byte[] GetPayload()
    {
        // Returns the field itself, not a copy. After a build it is the encoded frame, and after a
        // parse it is the extracted data.
        return this.payload;
    }
    ///<Summary>
    /// 设存器內容
    /// </Summary> 
    internal void SetPayload(byte[] data)
    {
        // Stores the reference as the data that the next BuildRequest encodes. The build then
        // overwrites this field with the finished frame.
        this.payload = data;
    }
    /// <summary>
    /// Gets or sets the packet.
    /// </summary>
    /// <value>The packet.</value>
    internal byte[] GetRawFrame()
    {
        // After a request build this is the data that was in payload before encoding. After a
        // parse it is the full received packet.
        return this.rawFrame;
    }
    internal void SetRawFrame(byte[] frame)
    {
        this.rawFrame = frame;
    }
    /// <summary>
    /// Gets or sets the coil count.
    /// </summary>
    /// <value>The coil count.</value>
    internal int GetItemCount()
    {
        return this.itemCount;
    }
    internal void SetItemCount(int count)
    {
        this.itemCount = count;
    }

    private int GetByteCount()
    {
        return this.byteCount;
    }
    private void SetByteCount(int count)
    {
        this.byteCount = count;
    }
    /// <summary>
    /// Gets the transaction identifier.
    /// </summary>
    /// <value>The transaction identifier.</value>
    internal int GetTransactionId()
    {
        return this.transactionId;
    }
    /// <summary>
    /// Gets or sets the slave identifier.
    /// </summary>
    /// <value>The slave identifier.</value>
    internal int GetSlaveId()
    {
        return this.slaveId;
    }
    internal void SetSlaveId(int id)
    {
        this.slaveId = id;
    }
    /// <summary>
    /// Gets the starting register.
    /// </summary>
    /// <value>The starting register.</value>
    internal int GetStartAddress()
    {
        return this.startAddress;
    }
    internal void SetStartAddress(int address)
    {
        // Addresses and counts are split into a high and a low byte with / 256 and % 256, so they
        // must lie in 0..65535. For example, 1000 is sent as bytes 3 and 232.
        this.startAddress = address;
    }
    /// <summary>
    /// Gets the write register.
    /// </summary>
    /// <value>The write register.</value>
    internal int GetWriteAddress()
    {
        return this.writeAddress;
    }
    internal void SetWriteAddress(int address)
    {
        // Used by write requests and by function 23. Parsing a write echo or a write request
        // overwrites it.
        this.writeAddress = address;
    }
    /// <summary>
    /// Gets the function code.
    /// </summary>
    /// <value>The function code.</value>
    internal int GetFunctionCode()
    {
        return this.functionCode;
    }
    internal void SetFunctionCode(int code)
    {
        // Set this before building a request. Parsing replaces it with the received function byte,
        // which is at most 255.
        this.functionCode = code;
    }
    /// <summary>
    /// Gets the sub function code.
    /// </summary>
    /// <value>The sub function code.</value>
    internal int GetSubFunction()
    {
        return this.subFunction;
    }
    internal void SetSubFunction(int code)
    {
        // Function 8 sends it in two bytes, high byte first. Function 43 sends only its low byte.
        this.subFunction = code;
    }
    /// <summary>
    /// Gets or sets the custom function code.
    /// </summary>
    /// <value>The custom function code.</value>
    internal byte GetCustomFunction()
    {
        return this.customFunction;
    }
    /// <summary>
    /// Gets or sets the custom function code.
    /// </summary>
    /// <value>The custom function code.</value>
    internal void SetCustomFunction(byte code)
    {
        // Used only when the function code is 9999. It then takes the place of the function byte
        // in both TCP and serial frames.
        this.customFunction = code;
    }

    /// <summary>
    /// 取得型
    /// </summary>  
    internal eTypeOfCommunication GetTransportType()
    {
        // The dispatching methods pick the TCP or serial path from this value. No member of this
        // class changes it after construction.
        return this.transportType;
    }

    /// <summary>
    /// 归零
    /// </summary> 
    internal void ResetTransactionId()
    {
        // Zero can only be set here or through SetTransactionId, because incrementing past 65535
        // wraps to 1 and never to 0.
        this.SetTransactionId(0);
    }
    /// <summary>
    /// 设定transaction identifier 的数值
    /// </summary> 
    internal void SetTransactionId(int id)
    {
        // Stores the value with no range check. BuildTcpRequest advances the id before writing it,
        // and that advance wraps anything above 65535 to 1.
        this.transactionId = id;
    }

    internal void IncrementTransactionId()
    {
        this.AdvanceTransactionId(1);
    }
    /// <summary>
    /// 增加数值
    /// </summary>
    /// <param name="count"></param>
    internal void AdvanceTransactionId(int count)
    {
        // Wraps by resetting to 1 rather than subtracting, so any overshoot is dropped. For
        // example, 65535 + 1 gives 1, and 65530 + 10 also gives 1, not 5. The result always fits
        // the two header bytes written as id / 256 and id % 256.
        this.transactionId += count;
        if (this.transactionId > 65535)
        {
            this.transactionId = 1;
        }
    }
    /// <summary>
    /// Builds the master packet.
    /// </summary>
    internal void BuildRequest(ref int transaction)
    {
        // Any other transport type leaves payload, rawFrame and the caller's transaction value
        // unchanged.
        switch (this.transportType)
        {
            case eTypeOfCommunication.MBTCP:
            case eTypeOfCommunication.MBUDP:
                this.BuildTcpRequest(ref transaction);
                break;
            case eTypeOfCommunication.RTU:
            case eTypeOfCommunication.Serial:
                this.BuildSerialRequest();
                break;
            default:
                break;
        }
    }
    /// <summary>
    /// Builds the master packet.
    /// </summary>
    internal void BuildTcpRequest(ref int transaction)
    {
        // Keeps the caller's data in rawFrame before payload is replaced with the encoded frame at
        // the end of the method.
        this.rawFrame = this.payload;
        //init the transaction id
        this.transactionId = transaction;
        // The finally block copies transactionId back to the caller's variable whether or not
        // encoding completes. This keeps the caller's counter equal to the id placed in the
        // header.
        try
        {
            // Total frame length. It is written as the 6 MBAP bytes before the unit id, plus the
            // bytes the length field counts: unit id, function byte and the function's own fields.
            int size = -1;
            switch (this.functionCode)
            {
                // Read requests have unit id, function, start address (2 bytes) and quantity (2
                // bytes), so 6 + 6 = 12 and the length field becomes 6.
                case 1:
                case 2:
                case 3:
                case 4:
                    //fixed length
                    size = 12;
                    break;
                // Single writes have unit id, function and address (4 bytes), then the payload. A
                // 2-byte value gives 12, and a 4-byte value in 32-bit mode gives 14.
                case 5:
                case 6:
                    size = 6 + this.payload.Length + 4;
                    break;
                // Multiple writes put unit id, function, address, quantity and byte count (7
                // bytes) before the data. For example, 10 coils packed into 2 bytes give 6 + 2 + 7
                // = 15.
                case 15:
                case 16:
                    size = 6 + this.payload.Length + 7;
                    break;
                // Diagnostic requests have unit id, function and a 2-byte sub-function, then the
                // payload. A 2-byte payload gives 12.
                case 8:
                    size = 6 + this.payload.Length + 4;
                    break;
                // These functions carry nothing after the function byte, so the size is 8 and the
                // length field is 2.
                case 17:
                case 7:
                case 11:
                case 12:
                    size = 8;
                    break;
                // Mask write has address (2 bytes) and the 4 mask bytes from payload, 14 bytes in
                // all.
                case 22:
                    size = 14;
                    break;
                // Read start, read quantity, write address, write quantity and byte count take 9
                // bytes; adding unit id and function gives the 7 + 4. Four data bytes give 6 + 4 +
                // 11 = 21.
                case 23:
                    size = 6 + this.payload.Length + 7 + 4;
                    break;
                // Every sub-function gets the same layout: one sub-function byte, then the
                // payload. The 9 is 6 header bytes, unit id, function and sub-function.
                case 43:
                    switch (this.subFunction)
                    {
                        case 13:
                        default:
                            size = 9 + this.payload.Length;
                            break;
                    }
                    break;
                // Custom function: the payload follows the custom function byte directly. A null
                // payload counts as 0 bytes in this size.
                case 9999:
                    size = 6 + (this.payload == null ? 0 : this.payload.Length) + 2;
                    break;
                default:
                    break;
            }
            // A new array is zero-filled, so bytes 2 and 3 (protocol identifier) and byte 4
            // (length high byte) stay 0.
            byte[] packet = new byte[size];
            //increment the transaction id
            this.AdvanceTransactionId(1);
            //add header
            packet[0] = (byte)(this.transactionId / 256); //high byte
            packet[1] = (byte)(this.transactionId % 256); //low byte
            //all are dependent on tcp
            packet[5] = (byte)(size - 6);
            // The length field set just above is size minus the six bytes before the unit id. Byte
            // 6 is the unit id, taken from slaveId.
            packet[6] = (byte)this.slaveId;
            // 9999 marks a custom function. The byte sent comes from customFunction, since 9999
            // does not fit in a byte.
            if (this.functionCode == 9999)
                packet[7] = this.customFunction;
            else
                packet[7] = (byte)this.functionCode;
            switch (this.functionCode)
            {
                // Start address and quantity are sent big-endian. For example, start 100 and count
                // 10 give bytes 8-11 = 0x00 0x64 0x00 0x0A.
                case 1:  // Read Coil Status
                case 2:  // Read Input Status
                case 3:  // Read Holding Registers
                case 4:  // Read Input Registers
                         // add starting address
                    packet[8] = (byte)(this.GetStartAddress() / 256);
                    packet[9] = (byte)(this.GetStartAddress() % 256);
                    //add quantity
                    packet[10] = (byte)(this.GetItemCount() / 256);
                    packet[11] = (byte)(this.GetItemCount() % 256);
                    break;
                // The two payload bytes are sent exactly as given. Nothing here turns a boolean
                // into a coil value, so the caller supplies both bytes.
                case 5:  // Force Single Coil
                         //write-address
                    packet[8] = (byte)(this.GetWriteAddress() / 256);
                    packet[9] = (byte)(this.GetWriteAddress() % 256);
                    //write-content
                    packet[10] = this.payload[0];
                    packet[11] = this.payload[1];
                    break;
                // In 32-bit mode two more payload bytes fill offsets 12 and 13. The payload must
                // then hold 4 bytes, matching the 14-byte size computed above.
                case 6:  // Preset Single Register
                         //write-address
                    packet[8] = (byte)(this.GetWriteAddress() / 256);
                    packet[9] = (byte)(this.GetWriteAddress() % 256);
                    //write-content
                    packet[10] = this.payload[0];
                    packet[11] = this.payload[1];
                    //add full of float
                    if (this.registerMode.Equals(eRegisterMode._32Bit))
                    {
                        packet[12] = this.payload[2];//high-byte
                        packet[13] = this.payload[3];//low-byte
                    }
                    break;
                // The byte count is the coil count rounded up to whole bytes: 10 coils give 10 / 8
                // + 1 = 2, and 16 coils give 2. The whole payload is copied from offset 13.
                case 15: // Force Multiple Coils
                         //start-address
                    packet[8] = (byte)(this.GetWriteAddress() / 256);
                    packet[9] = (byte)(this.GetWriteAddress() % 256);
                    //write-quantity
                    packet[10] = (byte)(this.itemCount / 256);
                    packet[11] = (byte)(this.itemCount % 256);
                    //bytes number
                    packet[12] = (byte)(this.itemCount / 8 + (this.itemCount % 8 == 0 ? 0 : 1));
                    //write-content
                    Array.Copy(this.payload, 0, packet, 13, this.payload.Length);
                    break;
                case 16: // Preset Multiple Registers
                         //Address
                    packet[8] = (byte)(this.GetWriteAddress() / 256);
                    packet[9] = (byte)(this.GetWriteAddress() % 256);
                    //write-quantity
                    int tot = this.payload == null ? 0 : this.payload.Length / this.registerSize;
                    packet[10] = (byte)(tot / 256);
                    packet[11] = (byte)(tot % 256);
                    //byte number
                    packet[12] = (byte)(tot * this.registerSize);
                    //write-content
                    Array.Copy(this.payload, 0, packet, 13, tot * this.registerSize);
                    // Leaves itemCount holding the register count, which later calls to
                    // GetItemCount return.
                    this.SetItemCount(tot);
                    break;
                case 22: // Mask Write Register
                         //write-address
                    packet[8] = (byte)(this.GetWriteAddress() / 256);
                    packet[9] = (byte)(this.GetWriteAddress() % 256);
                    //and-mask
                    packet[10] = this.payload[0];
                    packet[11] = this.payload[1];
                    //or-mask
                    packet[12] = this.payload[2];
                    packet[13] = this.payload[3];
                    break;
                // The read quantity comes from itemCount, while the write quantity is derived from
                // the payload length as in function 16.
                case 23: // Read/Write Multiple Registers
                         // add starting address
                    packet[8] = (byte)(this.GetStartAddress() / 256);
                    packet[9] = (byte)(this.GetStartAddress() % 256);
                    //add quantity					
                    packet[10] = (byte)(this.GetItemCount() / 256);
                    packet[11] = (byte)(this.GetItemCount() % 256);
                    //write-address
                    packet[12] = (byte)(this.GetWriteAddress() / 256);
                    packet[13] = (byte)(this.GetWriteAddress() % 256);
                    //write-quantity
                    int quan = this.payload == null ? 0 : this.payload.Length / this.registerSize;
                    packet[14] = (byte)(quan / 256);
                    packet[15] = (byte)(quan % 256);
                    //byte number
                    packet[16] = (byte)(quan * this.registerSize);
                    //write-content
                    Array.Copy(this.payload, 0, packet, 17, quan * this.registerSize);
                    break;
                case 43:
                    // Only the low byte of the sub-function is sent. Its data follows for every
                    // sub-function, matching the size computed above.
                    packet[8] = (byte)(this.GetSubFunction() % 256);
                    Array.Copy(this.payload, 0, packet, 9, this.payload.Length);
                    break;
                // The sub-function goes high byte first, so 0x000A gives bytes 8-9 = 0x00 0x0A.
                // The payload follows from offset 10.
                case 8: // Diagnostic	
                        // add sub function code
                    packet[8] = (byte)(this.GetSubFunction() / 256);
                    packet[9] = (byte)(this.GetSubFunction() % 256);

                    Array.Copy(this.payload, 0, packet, 10, this.payload.Length);
                    break;
                // Custom function data is copied raw right after the function byte.
                case 9999:
                    Array.Copy(this.payload, 0, packet, 8, this.payload.Length);
                    break;
                // Functions 7, 11, 12 and 17 need nothing beyond the header and function byte
                // already written.
                case 7:
                    break;
                case 11:
                    break;
                case 12:
                    break;
                case 17:
                    break;

                default:
                    break;
            }
            // The encoded frame replaces payload, so the data must be set again before building
            // another request.
            this.payload = packet;
        }
        finally
        {
            transaction = this.transactionId;
        }

    }
    /// <summary>
    /// 建立主机将传出的通讯调度
    /// </summary>
    internal void BuildSerialRequest()
    {
        // As in the TCP path, rawFrame keeps the caller's data while payload is rebuilt. The sizes
        // below leave out the checksum, which is appended afterwards.
        this.rawFrame = this.payload;
        int size = -1;
        switch (this.functionCode)
        {
            // A read request has slave, function, start (2 bytes) and quantity (2 bytes), 6 bytes
            // in all. That becomes 8 with the RTU CRC or 7 with the LRC.
            case 1:   // Read Coil Status	
            case 2:   // Read Input Status	
            case 3:   // Read Holding Registers 
            case 4:   // Read Input Registers	
                //fixed length
                size = 6;
                break;
            // Slave, function and address take 4 bytes, then the payload: 2 bytes, or 4 in 32-bit
            // mode for function 6.
            case 5:// Force Single Coil
            case 6:// Preset Single Register	
                size = 4 + this.payload.Length;
                break;
            // Slave, function, address, quantity and byte count take 7 bytes before the data.
            case 15: // Force Multiple Coils
            case 16: // Preset Multiple Registers
                size = 7 + this.payload.Length;
                break;
            // Slave, function and a 2-byte sub-function come before the payload.
            case 8:// Diagnostic							
                size = 4 + this.payload.Length;
                break;
            // These frames hold only the slave address and the function byte.
            case 7:
            case 11:
            case 12:
            case 17:
                size = 2;
                break;
            // Slave, function, address (2 bytes) and the two 2-byte masks.
            case 22:
                size = 8;
                break;
            // Slave, function, read start, read quantity, write address, write quantity and byte
            // count take 11 bytes before the data.
            case 23: // Read/Write Multiple Registers
                size = 11 + this.payload.Length;
                break;
            // One sub-function byte follows slave and function, so 3 bytes come before the
            // payload.
            case 43:
                switch (this.subFunction)
                {
                    case 13:
                    default:
                        size = 3 + this.payload.Length;
                        break;
                }
                break;
            // Slave address and custom function byte, then the payload.
            case 9999:
                size = (this.payload == null ? 0 : this.payload.Length) + 2;
                break;
            default:
                break;
        }
        byte[] sendtemp = new byte[size];
        //add slave-address
        sendtemp[0] = (byte)this.slaveId;

        //add function-code and basic contents	
        if (this.functionCode == 9999)
            sendtemp[1] = this.customFunction;
        else
            sendtemp[1] = (byte)this.functionCode;
        switch (this.functionCode)
        {
            // Same big-endian layout as the TCP request, shifted 6 bytes earlier. There is no MBAP
            // header, and the slave address takes the unit id's place.
            case 1:   // Read Coil Status	
            case 2:   // Read Input Status	
            case 3:   // Read Holding Registers 
            case 4:   // Read Input Registers	
                      // add starting address
                sendtemp[2] = (byte)(this.GetStartAddress() / 256);
                sendtemp[3] = (byte)(this.GetStartAddress() % 256);
                //add quantity
                sendtemp[4] = (byte)(this.GetItemCount() / 256);
                sendtemp[5] = (byte)(this.GetItemCount() % 256);
                break;
            case 5:// Force Single Coil
                   //write-address
                sendtemp[2] = (byte)(this.GetWriteAddress() / 256);
                sendtemp[3] = (byte)(this.GetWriteAddress() % 256);
                //write-content
                sendtemp[4] = this.payload[0];
                sendtemp[5] = this.payload[1];
                break;
            case 6:// Preset Single Register	
                   //write-address
                sendtemp[2] = (byte)(this.GetWriteAddress() / 256);
                sendtemp[3] = (byte)(this.GetWriteAddress() % 256);
                //write-content
                sendtemp[4] = this.payload[0];
                sendtemp[5] = this.payload[1];
                //add full of float
                if (this.registerMode.Equals(eRegisterMode._32Bit))
                {
                    sendtemp[6] = this.payload[2];//high-byte
                    sendtemp[7] = this.payload[3];//low-byte
                }
                break;
            // The coil byte count rounds up: 9 coils give 9 / 8 + 1 = 2.
            case 15: // Force Multiple Coils
                     //start-address
                sendtemp[2] = (byte)(this.GetWriteAddress() / 256);
                sendtemp[3] = (byte)(this.GetWriteAddress() % 256);
                //write-quantity
                sendtemp[4] = (byte)(this.itemCount / 256);
                sendtemp[5] = (byte)(this.itemCount % 256);
                //bytes number
                sendtemp[6] = (byte)(this.itemCount / 8 + (this.itemCount % 8 == 0 ? 0 : 1));
                //write-content
                Array.Copy(this.payload, 0, sendtemp, 7, this.payload.Length);
                break;
            case 16: // Preset Multiple Registers
                     //Address
                sendtemp[2] = (byte)(this.GetWriteAddress() / 256);
                sendtemp[3] = (byte)(this.GetWriteAddress() % 256);
                //write-quantity
                int tot = this.payload == null ? 0 : this.payload.Length / this.registerSize;
                sendtemp[4] = (byte)(tot / 256);
                sendtemp[5] = (byte)(tot % 256);
                //byte number
                sendtemp[6] = (byte)(tot * this.registerSize);
                //write-content
                Array.Copy(this.payload, 0, sendtemp, 7, tot * this.registerSize);
                // As in the TCP path, itemCount ends up holding the register count.
                this.SetItemCount(tot);
                break;
            case 22: // Mask Write Register
                     //write-address
                sendtemp[2] = (byte)(this.GetWriteAddress() / 256);
                sendtemp[3] = (byte)(this.GetWriteAddress() % 256);
                //and-mask
                sendtemp[4] = this.payload[0];
                sendtemp[5] = this.payload[1];
                //or-mask
                sendtemp[6] = this.payload[2];
                sendtemp[7] = this.payload[3];
                break;
            case 23: // Read/Write Multiple Registers
                     // add starting address
                sendtemp[2] = (byte)(this.GetStartAddress() / 256);
                sendtemp[3] = (byte)(this.GetStartAddress() % 256);
                //add quantity					
                sendtemp[4] = (byte)(this.GetItemCount() / 256);
                sendtemp[5] = (byte)(this.GetItemCount() % 256);

                //write-address
                sendtemp[6] = (byte)(this.GetWriteAddress() / 256);
                sendtemp[7] = (byte)(this.GetWriteAddress() % 256);
                //write-quantity
                int quan = this.payload == null ? 0 : this.payload.Length / this.registerSize;
                sendtemp[8] = (byte)(quan / 256);
                sendtemp[9] = (byte)(quan % 256);

                //byte number
                sendtemp[10] = (byte)(quan * this.registerSize);
                //write-content
                Array.Copy(this.payload, 0, sendtemp, 11, quan * this.registerSize);
                break;
            // Only the low byte of the sub-function is sent, matching the TCP frame.
            case 43:
                sendtemp[2] = (byte)(this.GetSubFunction() % 256);
                Array.Copy(this.payload, 0, sendtemp, 3, this.payload.Length);
                break;
            case 8: // Diagnostic	
                    // add sub function code
                sendtemp[2] = (byte)(this.GetSubFunction() / 256);
                sendtemp[3] = (byte)(this.GetSubFunction() % 256);

                Array.Copy(this.payload, 0, sendtemp, 4, this.payload.Length);
                break;
            case 9999:
                Array.Copy(this.payload, 0, sendtemp, 2, this.payload.Length);
                break;
            case 7:
                break;
            case 11:
                break;
            case 12:
                break;
            case 17:
                break;
            default:
                break;
        }
        //add checksum
        if (this.transportType == eTypeOfCommunication.RTU)
        {
            // RTU frames get the two CRC bytes after the body, low byte first, while the other
            // serial type gets one LRC byte. Payload is allocated first and the checksum placed at
            // its end; the final copy then puts the body in front of it.
            byte[] tmp = ComputeCrc16(sendtemp); //CRC(2bytes) 
            this.payload = new byte[sendtemp.Length + tmp.Length];
            Array.Copy(tmp, 0, this.payload, sendtemp.Length, tmp.Length);
        }
        else
        {
            // The LRC is computed over the binary body bytes and stored as the last byte. A 6-byte
            // read body becomes a 7-byte frame.
            this.payload = new byte[sendtemp.Length + 1];
            this.payload[this.payload.Length - 1] = ComputeLrc(sendtemp);
        }
        // Copies the body to offset 0 of the new payload. Both branches need this step to complete
        // the frame.
        Array.Copy(sendtemp, this.payload, sendtemp.Length);
    }
    /// <summary>
    /// Checks the incoming response packet.  
    /// </summary>
    /// <param name="packet">Bytes of the incoming packet</param>
    /// <returns>True if the packet is valid, false otherwise</returns>
    /// <remarks>
    /// Method validates the packet.
    /// </remarks>
    internal bool TryParseFrame(byte[] packet)
    {
        // An unknown transport type returns false without touching any field.
        switch (this.transportType)
        {
            case eTypeOfCommunication.MBTCP:
            case eTypeOfCommunication.MBUDP:
                return this.TryParseTcpFrame(packet);
            case eTypeOfCommunication.RTU:
            case eTypeOfCommunication.Serial:
                return this.TryParseSerialFrame(packet);
            default:
                return false;
        }
    }
    /// <summary>
    /// Checks the incoming response packet. 
    /// </summary>
    /// <param name="packet">Bytes of the incoming packet</param>
    /// <returns>True if the packet is valid, false otherwise</returns>
    /// <remarks>
    /// Method validates the packet.
    /// </remarks>
    internal bool TryParseTcpFrame(byte[] packet)
    {
        // Nine bytes is the shortest response accepted: the 7-byte MBAP header, the function byte
        // and one byte after it.
        if (packet == null || packet.Length < 9)
        {
            return false;
        }
        // Fields are overwritten as parsing goes, so a false return can leave the frame partly
        // updated, with rawFrame, transaction id, slave id and function code already replaced.
        this.rawFrame = packet;
        //get the transaction id
        this.transactionId = packet[0] * 256;
        this.transactionId += packet[1];
        //	unit-id:mobdus相對id   
        this.slaveId = packet[6];

        // The function byte is stored as received. An exception response, with 128 added to the
        // function, matches no listed case and falls to default, which keeps everything after the
        // function byte as payload.
        this.functionCode = packet[7];
        switch (this.functionCode)
        {
            // Read responses carry a byte count at offset 8, which is stored in itemCount. The
            // data is copied only if the packet holds that many bytes. For example, a count of 4
            // needs at least 13 bytes and yields a 4-byte payload.
            case 1: // Read Coil Status	
            case 2: // Read Input Status	
            case 3: // Read Holding Registers
            case 4: // Read Input Registers	
                this.SetItemCount((int)packet[8]);
                if (packet.Length >= (9 + this.GetItemCount()))
                {
                    this.payload = new byte[this.GetItemCount()];
                    //data restore
                    Array.Copy(packet, 9, this.payload, 0, this.GetItemCount());
                }
                else
                {
                    return false;
                }
                break;
            case 5: // Force Single Coil
            case 6: // Preset Single Register
                // A single-write echo has the address at 8-9 and the value at 10-11. Payload is
                // sized by registerSize, so in 32-bit mode a function 5 echo leaves payload[2..3]
                // at 0, while a function 6 echo needs 14 bytes to fill them.
                if (packet.Length >= 12)
                {
                    this.writeAddress = packet[8] * 256 + packet[9];
                    this.payload = new byte[this.registerSize];
                    this.payload[0] = packet[10];
                    this.payload[1] = packet[11];
                    if (this.functionCode == 6)
                    {
                        if (this.GetRegisterMode().Equals(eRegisterMode._32Bit))
                        {
                            if (packet.Length < 14)
                            {
                                return false;
                            }
                            this.payload[2] = packet[12];
                            this.payload[3] = packet[13];
                        }
                    }
                }
                else
                {
                    return false;
                }
                break;
            // Multiple-write echoes give only address and quantity. A packet shorter than 12 bytes
            // leaves both unchanged and still returns true.
            case 15: // Force Multiple Coils
                if (packet.Length >= 12)
                {
                    this.writeAddress = packet[8] * 256 + packet[9];
                    this.SetItemCount(packet[10] * 256 + packet[11]);
                }
                break;
            // Same as function 15: the echoed quantity goes into itemCount and payload is not
            // changed.
            case 16: // Preset Multiple Registers
                if (packet.Length >= 12)
                {
                    this.writeAddress = packet[8] * 256 + packet[9];
                    this.SetItemCount(packet[10] * 256 + packet[11]);
                }
                break;
            // Only the address is taken from a mask-write echo. The mask bytes stay available in
            // rawFrame.
            case 22: // Mask Write Register
                if (packet.Length >= 14)
                {
                    this.writeAddress = packet[8] * 256 + packet[9];
                }
                break;
            // Parsed like a read response, then itemCount is turned from a byte count into a
            // register count. For example, 8 bytes give 4 registers in 16-bit mode or 2 in 32-bit
            // mode.
            case 23: // Read/Write Multiple Registers
                this.SetItemCount((int)packet[8]);
                if (packet.Length >= (9 + this.GetItemCount()))
                {
                    this.payload = new byte[this.GetItemCount()];
                    //data restore
                    Array.Copy(packet, 9, this.payload, 0, this.GetItemCount());
                    this.SetItemCount(this.GetItemCount() / this.registerSize);
                }
                else
                {
                    return false;
                }
                break;
            // Every byte after the sub-function becomes payload, so a 10-byte packet yields an
            // empty payload.
            case 8: // Diagnostic	
                if (packet.Length < 10)
                {
                    return false;
                }
                this.SetSubFunction(packet[8] * 256 + packet[9]);
                this.payload = new byte[packet.Length - 10];
                Array.Copy(packet, 10, this.payload, 0, this.payload.Length);
                break;
            // Function 7 returns one status byte, taken from offset 8 with no byte count in front
            // of it.
            case 7:
                this.SetItemCount(1);
                if (packet.Length >= (8 + this.GetItemCount()))
                {
                    this.payload = new byte[this.GetItemCount()];
                    //data restore
                    Array.Copy(packet, 8, this.payload, 0, this.GetItemCount());
                }
                else
                {
                    return false;
                }
                break;
            // Function 11 returns a fixed 4 bytes, copied from offset 8.
            case 11:
                this.SetItemCount(4);
                if (packet.Length >= (8 + this.GetItemCount()))
                {
                    this.payload = new byte[this.GetItemCount()];
                    //data restore
                    Array.Copy(packet, 8, this.payload, 0, this.GetItemCount());
                }
                else
                {
                    return false;
                }
                break;
            // For functions 12, 17 and 43 the length comes from the byte at offset 8. The check
            // and the copy both start at offset 8.
            case 12:
                this.SetItemCount((int)packet[8]);
                if (packet.Length >= (8 + this.GetItemCount()))
                {
                    this.payload = new byte[this.GetItemCount()];
                    //data restore
                    Array.Copy(packet, 8, this.payload, 0, this.GetItemCount());
                }
                else
                {
                    return false;
                }
                break;
            case 17:
                this.SetItemCount((int)packet[8]);
                if (packet.Length >= (8 + this.GetItemCount()))
                {
                    this.payload = new byte[this.GetItemCount()];
                    //data restore
                    Array.Copy(packet, 8, this.payload, 0, this.GetItemCount());
                }
                else
                {
                    return false;
                }
                break;
            case 43:
                this.SetItemCount((int)packet[8]);
                if (packet.Length >= (8 + this.GetItemCount()))
                {
                    this.payload = new byte[this.GetItemCount()];
                    //data restore
                    Array.Copy(packet, 8, this.payload, 0, this.GetItemCount());
                }
                else
                {
                    return false;
                }
                break;
            case 9999:
                this.payload = new byte[packet.Length - 8];
                //data restore
                Array.Copy(packet, 8, this.payload, 0, this.payload.Length);
                break;
            // Any other function byte keeps everything after the function byte as payload, so a
            // 9-byte packet yields 1 byte.
            default:
                this.payload = new byte[packet.Length - 8];
                //data restore
                Array.Copy(packet, 8, this.payload, 0, this.payload.Length);
                break;
        }
        // Reaching this point returns true, even for functions 15, 16 and 22 when the packet was
        // too short to read their fields.
        return true;
    }
    /// <summary>
    /// Checks the incoming response packet.  
    /// </summary>
    /// <param name="packet">Bytes of the incoming packet</param>
    /// <returns>True if the packet is valid, false otherwise</returns>
    /// <remarks>
    /// Method validates the packet.
    /// </remarks>
    internal bool TryParseSerialFrame(byte[] packet)
    {
        // Three bytes is the shortest frame accepted: slave address, function and one byte.
        // Offsets below are the TCP offsets minus 6, because the slave address replaces the MBAP
        // header and unit id.
        if (packet == null || packet.Length < 3)
        {
            return false;
        }
        this.rawFrame = packet;
        //	unit-id:mobdus相對id
        this.slaveId = (int)packet[0];

        this.functionCode = packet[1];
        switch (this.functionCode)
        {
            case 1: // Read Coil Status	
            case 2: // Read Input Status	
            case 3: // Read Holding Registers
            case 4: // Read Input Registers	
                // The byte count is at offset 2 and the data starts at 3, so a count of 4 needs at
                // least 7 bytes.
                this.SetItemCount(packet[2]);
                if (packet.Length >= (3 + this.GetItemCount()))
                {
                    this.payload = new byte[this.GetItemCount()];
                    //data restore
                    Array.Copy(packet, 3, this.payload, 0, this.GetItemCount());
                }
                else
                {
                    return false;
                }
                break;
            case 5: // Force Single Coil
            case 6: // Preset Single Register
                // The single-write echo sits at offsets 2-5. In 32-bit mode a function 6 echo
                // needs 8 bytes to fill payload[2..3].
                if (packet.Length >= 6)
                {
                    this.writeAddress = packet[2] * 256 + packet[3];
                    this.payload = new byte[this.registerSize];
                    this.payload[0] = packet[4];
                    this.payload[1] = packet[5];
                    if (packet[1] == 6)
                    {
                        if (this.GetRegisterMode().Equals(eRegisterMode._32Bit))
                        {
                            if (packet.Length < 8)
                            {
                                return false;
                            }
                            this.payload[2] = packet[6];
                            this.payload[3] = packet[7];
                        }
                    }
                }
                else
                {
                    return false;
                }
                break;
            // A frame shorter than 6 bytes leaves address and quantity unchanged and still returns
            // true. The same holds for function 16 below.
            case 15: // Force Multiple Coils
                if (packet.Length >= 6)
                {
                    this.writeAddress = packet[2] * 256 + packet[3];
                    this.SetItemCount(packet[4] * 256 + packet[5]);
                }
                break;
            case 16: // Preset Multiple Registers
                if (packet.Length >= 6)
                {
                    this.writeAddress = packet[2] * 256 + packet[3];
                    this.SetItemCount(packet[4] * 256 + packet[5]);
                }
                break;
            case 22: // Mask Write Register
                if (packet.Length >= 8)
                {
                    this.writeAddress = packet[2] * 256 + packet[3];
                }
                break;
            // Reads the byte count, then converts it to a register count as the TCP parser does.
            case 23: // Read/Write Multiple Registers
                this.SetItemCount((int)packet[2]);
                if (packet.Length >= (3 + this.GetItemCount()))
                {
                    this.payload = new byte[this.GetItemCount()];
                    //data restore
                    Array.Copy(packet, 3, this.payload, 0, this.GetItemCount());
                    this.SetItemCount(this.GetItemCount() / this.registerSize);
                }
                else
                {
                    return false;
                }
                break;
            // Keeps a fixed 2 data bytes after the sub-function. A 4- or 5-byte frame sets the
            // sub-function but keeps the previous payload, and itemCount is 2 either way.
            case 8: // Diagnostic	
                this.SetItemCount(2);
                if (packet.Length < 4)
                {
                    return false;
                }
                this.SetSubFunction(packet[2] * 256 + packet[3]);
                if (packet.Length >= (4 + this.GetItemCount()))
                {
                    this.payload = new byte[this.GetItemCount()];
                    //data restore
                    Array.Copy(packet, 4, this.payload, 0, this.GetItemCount());
                }
                break;
            // The status byte comes right after the function byte, at offset 2.
            case 7:
                this.SetItemCount(1);
                if (packet.Length >= (2 + this.GetItemCount()))
                {
                    this.payload = new byte[this.GetItemCount()];
                    //data restore
                    Array.Copy(packet, 2, this.payload, 0, this.GetItemCount());
                }
                else
                {
                    return false;
                }
                break;
            case 11:
                this.SetItemCount(4);
                if (packet.Length >= (2 + this.GetItemCount()))
                {
                    this.payload = new byte[this.GetItemCount()];
                    //data restore
                    Array.Copy(packet, 2, this.payload, 0, this.GetItemCount());
                }
                else
                {
                    return false;
                }
                break;
            // The length comes from the byte at offset 2, and both the length check and the copy
            // start at offset 2.
            case 12:
                this.SetItemCount(packet[2]);
                if (packet.Length >= (2 + this.GetItemCount()))
                {
                    this.payload = new byte[this.GetItemCount()];
                    //data restore
                    Array.Copy(packet, 2, this.payload, 0, this.GetItemCount());
                }
                else
                {
                    return false;
                }
                break;
            case 17:
                this.SetItemCount(packet[2]);
                if (packet.Length >= (2 + this.GetItemCount()))
                {
                    this.payload = new byte[this.GetItemCount()];
                    //data restore
                    Array.Copy(packet, 2, this.payload, 0, this.GetItemCount());
                }
                else
                {
                    return false;
                }
                break;
            case 9999:
                this.payload = new byte[packet.Length - 2];
                //data restore
                Array.Copy(packet, 2, this.payload, 0, this.payload.Length);
                break;
            // Here the sub-function is a single byte at offset 2, and the rest of the frame
            // becomes payload. A 3-byte frame yields an empty payload.
            case 43:
                this.subFunction = packet[2];
                this.payload = new byte[packet.Length - 3];
                //data restore
                Array.Copy(packet, 3, this.payload, 0, this.payload.Length);
                break;
            // Unknown functions and exception responses keep everything after the function byte.
            default:
                this.payload = new byte[packet.Length - 2];
                //data restore
                Array.Copy(packet, 2, this.payload, 0, this.payload.Length);
                break;
        }
        return true;
    }
    /// <summary>
    /// Builds the slave response packet.
    /// </summary> 
    internal void BuildResponse(ModbusResult result)
    {
        // Any other transport type leaves payload unchanged.
        switch (this.transportType)
        {
            case eTypeOfCommunication.MBTCP:
            case eTypeOfCommunication.MBUDP:
                this.BuildTcpResponse(result);
                break;
            case eTypeOfCommunication.RTU:
            case eTypeOfCommunication.Serial:
                this.BuildSerialResponse(result);
                break;
            default:
                break;
        }
    }
    /// <summary>
    /// Builds the slave response packet.
    /// </summary> 
    internal void BuildTcpResponse(ModbusResult result)
    {
        // Frame size including the 7-byte MBAP header and the function byte, chosen from
        // result.Function.
        int size = -1;
        switch (result.Function)
        {
            // Bit reads take 9 bytes (header, function and byte count) plus the packed bit bytes,
            // sized by ModbusValueConverter.CountBytesForBits over the buffer length.
            case eMBFunction.F01_Read_Coils:
            case eMBFunction.F02_Read_Discrete_Inputs: 
                size = 9 + ModbusValueConverter.CountBytesForBits(0, result.Buffer.Length); 
                break;
            // Register reads take 9 bytes plus the value bytes, so 2 registers held in 4 bytes
            // give 13.
            case eMBFunction.F03_Read_Holding_Registers:
            case eMBFunction.F04_Read_Input_Register:
                size = 9 + result.Buffer.Length;
                break;
            // Write echoes take the address (2 bytes) plus registerSize bytes of value or
            // quantity: 12 in 16-bit mode and 14 in 32-bit mode.
            case eMBFunction.F05_Write_Single_Coil:
            case eMBFunction.F06_Write_Single_Register:
            case eMBFunction.F15_Write_Multiple_Coils:
            case eMBFunction.F16_Write_Multiple_Registers:
                size = 10 + this.registerSize;
                break;
            // The 2-byte sub-function, then the buffer.
            case eMBFunction.F08_Diagnostic:
                size = 10 + result.Buffer.Length;
                break;
            case eMBFunction.F23_Read_Write_Multiple_Registers://target read
                size = 9 + result.Buffer.Length;
                break;
            // Functions not listed, such as 7 and 9 to 14, get 9 bytes, which leaves room for an
            // exception code at offset 8.
            default:
                size = 9;//wrong function
                break;
                
        }
        // The array is zero-filled, which the bit packing below relies on, since bits are only
        // ever set and never cleared.
        byte[] packet = new byte[size];

        // The id comes from the result, not from this frame's transactionId field.
        packet[0] = (byte)(result.GetTransactionId() / 256); //high byte
        packet[1] = (byte)(result.GetTransactionId() % 256); //low byte

        //all are dependent on tcp
        packet[5] = (byte)(size - 6);
        // The length field set above counts from the unit id onward. The unit id is taken from
        // result.SlaveID.
        packet[6] = (byte)result.SlaveID;

        //add function-code
        if (result is IntegerResult)
        {
            // An IntegerResult carries a function code as its value. With a quality other than
            // GOOD the reply is an exception: 128 is added to the function, and the quality's
            // numeric value becomes the exception code. For example, value 3 becomes 0x83.
            if (result.Quality != OperationResult.eQuality.GOOD)
            {
                packet[7] = (byte)(((IntegerResult)result).GetValue() + 128);
                packet[8] = (byte)result.Quality; //error code
            }
            else
            {
                // With GOOD quality only the function byte is written, and the rest of the frame
                // stays zero.
                packet[7] = (byte)((IntegerResult)result).GetValue(); //function code
            }
        }
        else
        {
            //add function-code
            packet[7] = (byte)result.Function;
            switch (result.Function)
            {
                // These functions add nothing after the function byte.
                case eMBFunction.F07_Read_Exception_status:
                case eMBFunction.F09_Program_host_485:
                case eMBFunction.F10_Program_remote_485:
                case eMBFunction.F11_Get_Com_event_counter:
                case eMBFunction.F12_Get_Com_Event_Log:
                case eMBFunction.F13_Program_controller:
                case eMBFunction.F14_Detect_controller:
                    break;
                // Packs BoolBuffer eight bits per byte from offset 9. Bit i goes to byte 9 + i /
                // 8, at the position i % 8 passed to SetBit, so bit 10 lands in byte 10 at
                // position 2.
                case eMBFunction.F01_Read_Coils:
                case eMBFunction.F02_Read_Discrete_Inputs:
                    packet[8] = (byte)ModbusValueConverter.CountBytesForBits(0, result.BoolBuffer.Length);
                    int bitIndex = 0;

                    foreach (bool boolean in result.BoolBuffer)
                    {
                        if (boolean)
                            packet[9 + bitIndex / 8] = ModbusValueConverter.SetBit(packet[9 + bitIndex / 8], bitIndex % 8);
                        bitIndex++;
                    }
                    break;
                case eMBFunction.F03_Read_Holding_Registers:
                case eMBFunction.F04_Read_Input_Register:
                    packet[8] = (byte)result.ByteBuffer.Length;
                    Array.Copy(result.ByteBuffer, 0, packet, 9 , result.Buffer.Length);
                    break;
                case eMBFunction.F05_Write_Single_Coil:
                    packet[8] = (byte)(result.WriteAddress / 256);
                    packet[9] = (byte)(result.WriteAddress % 256);
                    // The echo is 0xFF00 for true and 0x0000 for false.
                    packet[10] = (byte)((((bool)result.Buffer.GetValue(0)) ? 0xFF : 0));
                    packet[11] = 0;
                    break;
                // The value bytes come from Buffer elements cast to byte. In 32-bit mode elements
                // 2 and 3 fill the rest of the 14-byte frame.
                case eMBFunction.F06_Write_Single_Register:
                    packet[8] = (byte)(result.WriteAddress / 256);
                    packet[9] = (byte)(result.WriteAddress % 256);
                    packet[10] = (byte)result.Buffer.GetValue(0);
                    packet[11] = (byte)result.Buffer.GetValue(1);
                    //add full of float
                    if (result.Function == eMBFunction.F06_Write_Single_Register)
                    {
                        if (this.GetRegisterMode().Equals(eRegisterMode._32Bit))
                        {
                            packet[12] = (byte)result.Buffer.GetValue(2);
                            packet[13] = (byte)result.Buffer.GetValue(3);
                        }
                    }
                    break;
                // Echoes the address and result.Quantity.
                case eMBFunction.F15_Write_Multiple_Coils:
                    packet[8] = (byte)(result.WriteAddress / 256);
                    packet[9] = (byte)(result.WriteAddress % 256);
                    packet[10] = (byte)(result.Quantity / 256);
                    packet[11] = (byte)(result.Quantity % 256);
                    break;
                case eMBFunction.F16_Write_Multiple_Registers:
                    packet[8] = (byte)(result.WriteAddress / 256);
                    packet[9] = (byte)(result.WriteAddress % 256);
                    // The echoed quantity comes from the buffer length: 8 elements mean 4
                    // registers in 16-bit mode or 2 in 32-bit mode. A null buffer echoes 0.
                    int registerCount = result.Buffer == null ? 0 : result.Buffer.Length / this.registerSize;
                    packet[10] = (byte)(registerCount / 256);
                    packet[11] = (byte)(registerCount % 256);
                    break;
                case eMBFunction.F23_Read_Write_Multiple_Registers:
                    packet[8] = (byte)result.ByteBuffer.Length;
                    Array.Copy(result.ByteBuffer, 0, packet, 9, result.ByteBuffer.Length);
                    break;
                // Casts the result to SlaveDiagnosticResult to get its sub-function, then copies
                // the buffer from offset 10.
                case eMBFunction.F08_Diagnostic:
                    //add sub function code
                    packet[8] = (byte)(((SlaveDiagnosticResult)result).GetSubFunction() / 256);
                    packet[9] = (byte)(((SlaveDiagnosticResult)result).GetSubFunction() % 256);

                    Array.Copy(result.Buffer, 0, packet, 10, result.Buffer.Length);
                    break;
                default:
                    break;
            }
        }
        // The built response replaces payload, and rawFrame is left as it was.
        this.payload = packet;
    }
    /// <summary>
    /// Builds the slave response packet.
    /// </summary> 
    internal void BuildSerialResponse(ModbusResult result) 
    {
        // Each size is the TCP response size minus the 6 bytes before the unit id, before the
        // checksum is added.
        int size = -1;
        switch (result.Function)
        {
            case eMBFunction.F01_Read_Coils:
            case eMBFunction.F02_Read_Discrete_Inputs:
                size = 3 + ModbusValueConverter.CountBytesForBits(0, result.Buffer.Length);
                break;
            case eMBFunction.F03_Read_Holding_Registers:
            case eMBFunction.F04_Read_Input_Register:
                size = 3 + result.Buffer.Length;
                break;
            case eMBFunction.F05_Write_Single_Coil:
            case eMBFunction.F06_Write_Single_Register:
            case eMBFunction.F15_Write_Multiple_Coils:
            case eMBFunction.F16_Write_Multiple_Registers:
                size = 4 + this.registerSize;
                break;
            case eMBFunction.F08_Diagnostic:
                size = 4 + result.Buffer.Length;
                break;
            case eMBFunction.F23_Read_Write_Multiple_Registers://target read
                size = 3 + result.Buffer.Length;
                break;
            default:
                size = 3;//wrong function
                break;

        }
        byte[] packet = new byte[size];
         
        //add slave-address
        packet[0] = (byte)result.SlaveID;
        //add function-code
        if (result is IntegerResult)
        {
            // Exception replies match the TCP path: 128 is added to the function and the quality
            // becomes the code. With GOOD quality the function byte comes from result.Function,
            // where the TCP path uses the integer value.
            if (result.Quality != OperationResult.eQuality.GOOD)
            {
                packet[1] = (byte)(((IntegerResult)result).GetValue() + 128);
                packet[2] = (byte)result.Quality; //error code
            }
            else
            {
                packet[1] = (byte)result.Function; //function code
            }
        }
        else
        {
            packet[1] = (byte)result.Function;
            switch (result.Function)
            {
                case eMBFunction.F07_Read_Exception_status:
                case eMBFunction.F09_Program_host_485:
                case eMBFunction.F10_Program_remote_485:
                case eMBFunction.F11_Get_Com_event_counter:
                case eMBFunction.F12_Get_Com_Event_Log:
                case eMBFunction.F13_Program_controller:
                case eMBFunction.F14_Detect_controller:
                    break;
                // Packing starts at offset 3 here, so bit i goes to byte 3 + i / 8.
                case eMBFunction.F01_Read_Coils:
                case eMBFunction.F02_Read_Discrete_Inputs:
                    packet[2] = (byte)ModbusValueConverter.CountBytesForBits(0, result.BoolBuffer.Length);
                    int bitIndex = 0;

                    foreach (bool boolean in result.BoolBuffer)
                    {
                        if (boolean)
                            packet[3 + bitIndex / 8] = ModbusValueConverter.SetBit(packet[3 + bitIndex / 8], bitIndex % 8);
                        bitIndex++;
                    }
                    break;
                case eMBFunction.F03_Read_Holding_Registers:
                case eMBFunction.F04_Read_Input_Register:
                    packet[2] = (byte)result.ByteBuffer.Length;
                    Array.Copy(result.ByteBuffer, 0, packet, 3, result.Buffer.Length);
                    break;
                case eMBFunction.F05_Write_Single_Coil:
                    packet[2] = (byte)(result.WriteAddress / 256);
                    packet[3] = (byte)(result.WriteAddress % 256);
                    packet[4] = (byte)((((bool)result.Buffer.GetValue(0)) ? 0xFF : 0));
                    packet[5] = 0;
                    break;
                case eMBFunction.F06_Write_Single_Register:
                    packet[2] = (byte)(result.WriteAddress / 256);
                    packet[3] = (byte)(result.WriteAddress % 256);
                    packet[4] = (byte)result.Buffer.GetValue(0);
                    packet[5] = (byte)result.Buffer.GetValue(1);
                    //add full of float
                    if (result.Function == eMBFunction.F06_Write_Single_Register)
                    {
                        if (this.GetRegisterMode().Equals(eRegisterMode._32Bit))
                        {
                            packet[6] = (byte)result.Buffer.GetValue(2);
                            packet[7] = (byte)result.Buffer.GetValue(3);
                        }
                    }
                    break;
                case eMBFunction.F15_Write_Multiple_Coils:
                    packet[2] = (byte)(result.WriteAddress / 256);
                    packet[3] = (byte)(result.WriteAddress % 256);
                    packet[4] = (byte)(result.Quantity / 256);
                    packet[5] = (byte)(result.Quantity % 256);
                    break;
                case eMBFunction.F16_Write_Multiple_Registers:
                    packet[2] = (byte)(result.WriteAddress / 256);
                    packet[3] = (byte)(result.WriteAddress % 256);
                    // As in the TCP response, the echoed quantity is the buffer length divided by
                    // registerSize.
                    int registerCount = result.Buffer == null ? 0 : result.Buffer.Length / this.registerSize;
                    packet[4] = (byte)(registerCount/ 256);
                    packet[5] = (byte)(registerCount % 256);
                    break;
                case eMBFunction.F23_Read_Write_Multiple_Registers:
                    packet[2] = (byte)result.ByteBuffer.Length;
                    Array.Copy(result.ByteBuffer, 0, packet, 3, result.ByteBuffer.Length);
                    break;
                case eMBFunction.F08_Diagnostic:
                    //add sub function code
                    packet[2] = (byte)(((SlaveDiagnosticResult)result).GetSubFunction() / 256);
                    packet[3] = (byte)(((SlaveDiagnosticResult)result).GetSubFunction() % 256);

                    Array.Copy(result.Buffer, 0, packet, 4, result.Buffer.Length);
                    break;
                default:
                    break;
            }
        }
        //add checksum
        if (this.transportType == eTypeOfCommunication.RTU)
        {
            // Checksum and assembly follow the same order as BuildSerialRequest: allocate, place
            // the checksum at the end, then copy the body to offset 0.
            byte[] tmp = ComputeCrc16(packet);//CRC(2bytes)
            this.payload = new byte[packet.Length + tmp.Length];
            Array.Copy(tmp, 0, this.payload, packet.Length, tmp.Length);
        }
        else
        {
            this.payload = new byte[packet.Length + 1];
            this.payload[this.payload.Length - 1] = ComputeLrc(packet);//LRC(1byte)
        }
        Array.Copy(packet, this.payload, packet.Length);  
    }
    /// <summary>
    /// Checks the incoming request packet.  
    /// </summary>
    /// <param name="packet">Bytes of the incoming request</param>
    /// <returns>True if the packet is valid, false otherwise</returns>
    /// <remarks>
    /// Method validates the packet.
    /// </remarks>
    internal bool TryParseRequest(byte[] packet)
    {
        // Returns false for any transport type it does not handle.
        switch (this.transportType)
        {
            case eTypeOfCommunication.MBTCP:
            case eTypeOfCommunication.MBUDP:
                return this.TryParseTcpRequest(packet);
            case eTypeOfCommunication.RTU:
            case eTypeOfCommunication.Serial:
                return this.TryParseSerialRequest(packet);
            default:
                return false;
        }
    }
    /// <summary>
    /// Checks the incoming request packet.  
    /// </summary>
    /// <param name="packet">Bytes of the incoming request</param>
    /// <returns>True if the packet is valid, false otherwise</returns>
    /// <remarks>
    /// Method validates the packet.
    /// </remarks>
    internal bool TryParseTcpRequest(byte[] packet)
    {
        // Eight bytes covers the MBAP header and the function byte. Each function then checks its
        // own minimum length.
        if (packet == null || packet.Length < 8)
        {
            return false;
        }
        this.rawFrame = packet;
        // Read big-endian from bytes 0-1, so 0x01 0x02 gives 258.
        this.transactionId = packet[0] * 256;
        this.transactionId += packet[1];
        //	unit-id:mobdus相對id
        this.slaveId = packet[6];

        this.functionCode = packet[7];
        switch (this.functionCode)
        {
            // A read request has the start at 8-9 and the quantity at 10-11, so it needs 12 bytes.
            case 1: // Read Coil Status	
            case 2: // Read Input Status	
            case 3: // Read Holding Registers
            case 4: // Read Input Registers	
                if (packet.Length < 12)
                {
                    return false;
                }
                this.SetStartAddress(packet[8] * 256 + packet[9]);
                this.SetItemCount(packet[10] * 256 + packet[11]);
                break;
            // Stores the write address, then the value in a payload of registerSize bytes. A
            // 32-bit function 6 request needs 14 bytes.
            case 5: // Force Single Coil
            case 6: // Preset Single Register
                if (packet.Length < 12)
                {
                    return false;
                }
                this.SetWriteAddress(packet[8] * 256 + packet[9]);
                this.payload = new byte[this.registerSize];
                this.payload[0] = packet[10];
                this.payload[1] = packet[11];
                if (packet[7] == 6)
                {
                    if (this.GetRegisterMode().Equals(eRegisterMode._32Bit))
                    {
                        if (packet.Length < 14)
                        {
                            return false;
                        }
                        this.payload[2] = packet[12];
                        this.payload[3] = packet[13];
                    }
                }
                break;
            // The first check covers the fixed fields plus one data byte, or two in 32-bit mode.
            // The data must then reach offset 13 plus the byte count. For example, 2 registers in
            // 16-bit mode have a byte count of 4 and need 17 bytes.
            case 16: // Preset Multiple Registers
                if (packet.Length < (this.GetRegisterMode().Equals(eRegisterMode._32Bit) ? 14 : 13))
                {
                    return false;
                }
                this.writeAddress = packet[8] * 256 + packet[9];
                this.SetItemCount(packet[10] * 256 + packet[11]);
                this.SetByteCount(packet[12]);
                if (packet.Length < this.GetByteCount() + 13)
                {
                    return false;
                }
                this.payload = new byte[this.GetByteCount()];
                Array.Copy(packet, 13, this.payload, 0, this.GetByteCount());
                break;
            // The payload length follows the byte count at offset 12, so 10 coils sent as 2 bytes
            // need 15 bytes.
            case 15: // Force Multiple Coils
                if (packet.Length < 13)
                {
                    return false;
                }
                this.writeAddress = packet[8] * 256 + packet[9];
                this.SetItemCount(packet[10] * 256 + packet[11]);
                this.SetByteCount(packet[12]);
                if (packet.Length < this.GetByteCount() + 13)
                {
                    return false;
                }
                this.payload = new byte[this.GetByteCount()];
                Array.Copy(packet, 13, this.payload, 0, this.GetByteCount());
                break;
            // Stores read start, read quantity and write address. The write quantity at 14-15 is
            // skipped, and the byte count at 16 sets the payload length. The minimum is 17 bytes,
            // or 18 in 32-bit mode.
            case 23: // Read/Write Multiple Registers
                if (packet.Length < (this.GetRegisterMode().Equals(eRegisterMode._32Bit) ? 18 : 17))
                {
                    return false;
                }
                this.SetStartAddress(packet[8] * 256 + packet[9]);//Srart_Reg
                this.SetItemCount(packet[10] * 256 + packet[11]);//count

                this.SetWriteAddress(packet[12] * 256 + packet[13]);//Write-Reg

                this.SetByteCount(packet[16]); //at least 1
                if (packet.Length < this.GetByteCount() + 17)
                {
                    return false;
                }
                this.payload = new byte[this.GetByteCount()];
                Array.Copy(packet, 17, this.payload, 0, this.GetByteCount());
                break;
            // Every byte after the sub-function becomes both the payload and byteCount.
            case 8: // Diagnostic	
                if (packet.Length < 10)
                {
                    return false;
                }
                this.SetSubFunction(packet[8] * 256 + packet[9]);
                this.SetByteCount(packet.Length - 10);
                this.payload = new byte[this.GetByteCount()];
                Array.Copy(packet, 10, this.payload, 0, this.GetByteCount());
                break;
            // Other function codes are accepted with only rawFrame, transaction id, slave id and
            // function code set.
            default:
                break;
                
        }
        return true;
    }
    /// <summary>
    /// Checks the incoming request packet.  
    /// </summary>
    /// <param name="packet">Bytes of the incoming request</param>
    /// <returns>True if the packet is valid, false otherwise</returns>
    /// <remarks>
    /// Method validates the packet.
    /// </remarks>
    internal bool TryParseSerialRequest(byte[] packet)
    {
        // A frame needs at least the slave address and the function byte.
        if (packet == null || packet.Length < 2)
        {
            return false;
        }
        this.rawFrame = packet;
        // Serial frames carry no transaction id. The slave address byte is stored in both
        // transactionId and slaveId.
        this.transactionId = packet[0];
        //	unit-id:mobdus相對id
        this.slaveId = packet[0];
        this.functionCode = packet[1];
        switch (this.functionCode)
        {
            case 1: // Read Coil Status	
            case 2: // Read Input Status	
            case 3: // Read Holding Registers
            case 4: // Read Input Registers	
                // Requires 7 bytes, although the read fields end at offset 5.
                if (packet.Length < 7)
                {
                    return false;
                }
                this.SetStartAddress(packet[2] * 256 + packet[3]);
                this.SetItemCount(packet[4] * 256 + packet[5]);
                break;
            case 5: // Force Single Coil
            case 6: // Preset Single Register
                // The same 7-byte minimum applies, and a 32-bit function 6 request needs 8.
                if (packet.Length < 7)
                {
                    return false;
                }
                this.SetWriteAddress(packet[2] * 256 + packet[3]);
                this.payload = new byte[this.registerSize];
                this.payload[0] = packet[4];
                this.payload[1] = packet[5];
                if (packet[1] == 6)
                {
                    if (this.GetRegisterMode().Equals(eRegisterMode._32Bit))
                    {
                        if (packet.Length < 8)
                        {
                            return false;
                        }
                        this.payload[2] = packet[6];
                        this.payload[3] = packet[7];
                    }
                }
                break;
            case 16: // Preset Multiple Registers
                // The fixed fields end with the byte count at offset 6, and the data follows from
                // 7. For example, in 16-bit mode a byte count of 4 needs 11 bytes.
                if (packet.Length < (this.GetRegisterMode().Equals(eRegisterMode._32Bit) ? 9 : 7))
                {
                    return false;
                }
                this.writeAddress = packet[2] * 256 + packet[3];
                this.SetItemCount(packet[4] * 256 + packet[5]);
                this.SetByteCount(packet[6]);
                if (packet.Length < this.GetByteCount() + 7)
                {
                    return false;
                }
                this.payload = new byte[this.GetByteCount()];
                Array.Copy(packet, 7, this.payload, 0, this.GetByteCount());
                break;
            // Same layout as function 16, with the coil byte count at offset 6.
            case 15: // Force Multiple Coils
                if (packet.Length < 7)
                {
                    return false;
                }
                this.writeAddress = packet[2] * 256 + packet[3];
                this.SetItemCount(packet[4] * 256 + packet[5]);
                this.SetByteCount(packet[6]);
                if (packet.Length < this.GetByteCount() + 7)
                {
                    return false;
                }
                this.payload = new byte[this.GetByteCount()];
                Array.Copy(packet, 7, this.payload, 0, this.GetByteCount());
                break;
            // The byte count is at offset 10 and the data starts at 11. The write quantity at 8-9
            // is skipped.
            case 23: // Read/Write Multiple Registers
                if (packet.Length < (this.GetRegisterMode().Equals(eRegisterMode._32Bit) ? 13 : 11)) 
                {
                    return false;
                }
                this.SetStartAddress(packet[2] * 256 + packet[3]);//Srart_Reg
                this.SetItemCount(packet[4] * 256 + packet[5]);//count

                this.SetWriteAddress(packet[6] * 256 + packet[7]);//Write-Reg

                this.SetByteCount(packet[10]);
                if (packet.Length < this.GetByteCount() + 11)
                {
                    return false;
                }
                this.payload = new byte[this.GetByteCount()];
                Array.Copy(packet, 11, this.payload, 0, this.GetByteCount());
                break;
            // Needs 5 bytes: slave, function, the 2-byte sub-function and one more.
            case 8: // Diagnostic	
                if (packet.Length < 5)
                {
                    return false;
                }
                this.SetSubFunction(packet[2] * 256 + packet[3]);
                // Data runs from offset 4 up to the checksum: two CRC bytes on RTU, one LRC byte on
                // ASCII. Example: a 9-byte ASCII frame gives 4 data bytes.
                this.SetByteCount(packet.Length - (this.transportType == eTypeOfCommunication.RTU ? 6 : 5));
                this.payload = new byte[this.GetByteCount()];
                Array.Copy(packet, 4, this.payload, 0, this.GetByteCount());
                break;
            default:
                break;

        }
        return true;
    }

    /// <summary>
    /// Computes the LRC checksum of the given bytes.
    /// </summary>
    internal static byte ComputeLrc(byte[] data)
    {
        // XOR with 255 followed by adding 1 forms the two's complement of the byte sum.
        ushort mask = 255;
        if (data == null)
        {
            // A null input throws ArgumentNullException. An empty array returns 0 through the same
            // negation, as 0 ^ 255 + 1 = 256 cast to a byte.
            throw new ArgumentNullException(StringDecoder.GetString(-1686174227));
        }
        // lrc holds the running sum in a single byte, so only the low 8 bits of the total remain.
        byte lrc = 0;
        foreach (byte value in data)
        {
            lrc += value;
        }
        // Negates the sum mod 256, so the body plus its LRC adds to 0. For example, bytes 0x01
        // 0x03 sum to 4, then 4 ^ 255 = 251, plus 1 gives 0xFC, and 4 + 0xFC = 0x100.
        lrc = (byte)((lrc ^ mask) + 1);
        return lrc;
    }

    /// <summary>
    /// Computes the CRC-16 checksum of the given bytes, low byte first.
    /// </summary>
    internal static byte[] ComputeCrc16(byte[] data)
    {
        // 0xA001 is the bit-reversed form of polynomial 0x8005, so bits are processed least
        // significant first, with the register preset to 0xFFFF.
        ushort polynomial = 0xA001;
        ushort crc = 0xFFFF;
        ushort current = 0;
        // An empty array leaves the preset unchanged, giving {0xFF, 0xFF}.
        for (int index = 0; index < data.Length; index++)
        {
            current = data[index];
            for (int bit = 0; bit < 8; bit++)
            {
                // Each step compares the register's low bit with the data's low bit, and on a
                // mismatch the shifted register is XORed with the polynomial. current shifts along
                // to expose the next data bit.
                if (((crc ^ current) & 1) == 1)
                {
                    crc >>= 1;
                    crc ^= polynomial;
                }
                else
                {
                    crc >>= 1;
                }
                current >>= 1;
            }
        }
        // Low byte first: a register of 0x1234 returns {0x34, 0x12}, the order in which the serial
        // builders append it.
        return new byte[] { (byte)(crc % 256), (byte)(crc / 256) };
    }

    #region IDisposable

    /// <summary>
    /// Nothing is released because the body is empty, so the frame stays usable after Dispose.
    /// </summary>
    public void Dispose()
    {
    }
    #endregion
}
