namespace BrideNex.Core
{
    /// <summary>
    /// This class contains information about the results from a Modbus Mask-Write operation running on a PLC or any other Modbus TCP Server device.
    /// </summary>
    public class MaskWriteRegisterResult : ModbusResult
    {

        /// <summary>Internal Constructor</summary>
        internal MaskWriteRegisterResult() : base()
        {

        }

        /// <summary>Internal Constructor</summary>
        internal MaskWriteRegisterResult(MaskWriteRegisterRequest request) : base()
        {
            // Only function, write address and slave ID are copied from the request; masks,
            // quantity and buffers stay at their defaults.
            this.SetFunction(request.Function);
            this.SetWriteAddress(request.GetWriteAddress());
            this.SlaveAddress = request.SlaveID;

        }
    }

}
