namespace BrideNex.Core
{
    /// <summary>
    /// This class contains information about the results from a Modbus read/write registers operation (function 23).
    /// </summary>
    public class ReadWriteRegisterResult : ModbusResult
    {
        /// <summary>Internal Constructor</summary>
        internal ReadWriteRegisterResult(ReadWriteRegisterRequest request) : base()
        {
            this.SetFunction(request.Function);
            this.SetReadAddress(request.GetReadAddress());
            this.SetWriteAddress(request.GetWriteAddress());
            this.SlaveAddress = request.SlaveID;
        }
    }
}
