using System.Text;
using System.Globalization;

namespace BrideNex.Core
{
    /// <summary>
    /// A class containining all information to generate and execute a request to write coils or holding registers of a PLC or another Modbus device.
    /// </summary>
    [System.Serializable()]
    public class WriteRequest : ModbusRequest
    {
        /// <summary>Internal constructor</summary>
        internal WriteRequest(int slaveId, eWriteFunction function, ushort writeAddress)
            : base()
        {
            this.SetFunction((eMBFunction)function);
            this.mWriteAddress = writeAddress;
            this.mSlaveID = slaveId;

            // Coil writes carry bits and register writes carry bytes; the datatype decides which
            // buffer the result reads back.
            if ((function == eWriteFunction.F05_Write_Single_Coil) || (function == eWriteFunction.F15_Write_Multiple_Coils)
                || (function == eWriteFunction.Auto_Write_Coils))
            {
                this.Target_Datatype = eDataType.BOOLEAN;
            }
            else
            {
                this.Target_Datatype = eDataType.USHORT;
            }
        }

        /// <summary>Coil states to write, one per coil starting at the write address.</summary>
        public void SetValues(bool[] Values)
        {
            this.SetBufferBool(Values);
            this.SetQuantity(Values.Length);
        }

        /// <summary>Register bytes to write, in the order they are sent (two bytes per 16 bit register, four in 32 bit mode).</summary>
        public void SetValues(byte[] Values)
        {
            this.SetBuffer(Values);
        }

        /// <summary>Internal Method</summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder("Write [");
            builder.Append(this.Target_Datatype.Equals(eDataType.BOOLEAN) ? this.mBufferbool.Count : this.mBuffer.Count);
            builder.Append(this.Target_Datatype.Equals(eDataType.BOOLEAN) ? " coil(s)" : " byte(s)");
            builder.Append("] to [");
            builder.Append((this.mWriteAddress).ToString());
            builder.Append("] at Slave#");
            builder.Append(this.SlaveID.ToString());
            return string.Format(CultureInfo.InvariantCulture, builder.ToString());
        }
    }
}
