using System.Text;
using System.Globalization;
namespace BrideNex.Core
{
    /// <summary>
    /// A class containining all information to generate and execute a request to write a 16 bit value with a Modbus Mask-Write operation to a PLC or another Modbus TCP device.
    /// </summary>
    public class MaskWriteRegisterRequest : ModbusRequest
    {
        /// <summary>
        /// The slave ID goes straight into the field and skips the 0-247 range check done by the
        /// SlaveID setter.
        /// </summary>
        internal MaskWriteRegisterRequest(int slaveId, eMBFunction function, ushort writeAddress, ushort andMask, ushort orMask) : base()
        {
            this.SetFunction(function);
            this.mWriteAddress = writeAddress;
            this.mAND_Mask = andMask;
            this.mOR_Mask = orMask;
            this.mSlaveID = slaveId;
        }
        /// <summary>Internal Method</summary>
        public override string ToString()
        {
            // Masks and address are printed in decimal, e.g. AND 65280 and OR 15 to register 40
            // give "Masked Write [65280]/[15] to [40] at Slave#1".
            StringBuilder builder = new StringBuilder("Masked Write [");
            builder.Append((this.mAND_Mask).ToString());
            builder.Append("]/[");
            builder.Append((this.mOR_Mask).ToString());
            builder.Append("] to [");
            builder.Append((this.mWriteAddress).ToString());
            builder.Append("] at Slave#");
            builder.Append(this.SlaveID.ToString());
            // The built text is used as a format string, so a brace in it would make string.Format
            // throw; the values printed here are numbers and cannot add one.
            return string.Format(CultureInfo.InvariantCulture, builder.ToString());
        }

        /// <summary>AND_Mask to be used in the masked-write operation</summary>
        public ushort AND_Mask
        {
            get
            {
                return this.mAND_Mask;
            }
        }
        /// <summary>Internal Method</summary>
        internal void SetAndMask(ushort value)
        {
            // The masks and address can be changed only from inside the library; public callers
            // see them read-only.
            this.mAND_Mask = value;
        }

        /// <summary>OR_Mask to be used in the masked-write operation</summary>
        public ushort OR_Mask
        {
            get
            {
                return this.mOR_Mask;
            }
        }
        /// <summary>Internal Method</summary>
        internal void SetOrMask(ushort value)
        {
            this.mOR_Mask = value;
        }

        /// <summary>Address to use in the masked-write operation</summary>
        public ushort WriteAddress
        {
            get
            {
                return this.mWriteAddress;
            }
        }
        /// <summary>Internal Method</summary>
        internal void SetWriteAddress(ushort value)
        {
            this.mWriteAddress = value;
        }
    }

}
