namespace BrideNex.Core
{
    /// <summary>
    /// A class containining all information to write holding registers and read holding registers in one Modbus operation (function 23).
    /// </summary>
    [System.Serializable()]
    public class ReadWriteRegisterRequest : ModbusRequest
    {
        /// <summary>Internal constructor; the registers to write go into the buffer.</summary>
        internal ReadWriteRegisterRequest(int slaveId, eMBFunction function, ushort readAddress, eDataType datatype, int readQuantity, ushort writeAddress)
            : base()
        {
            this.SetFunction(function);
            this.mReadAddress = readAddress;
            this.Target_Datatype = datatype;
            this.SetQuantity(readQuantity);
            this.mWriteAddress = writeAddress;
            this.mSlaveID = slaveId;
        }
    }
}
