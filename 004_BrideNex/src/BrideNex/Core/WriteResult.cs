namespace BrideNex.Core
{
    /// <summary>
    /// This class contains information about the results from a Modbus write operation (coils or holding registers).
    /// </summary>
    public class WriteResult : ModbusResult
    {
        /// <summary>Internal Constructor</summary>
        internal WriteResult(WriteRequest request) : base()
        {
            this.SetFunction(request.Function);
            this.SetWriteAddress(request.GetWriteAddress());
            this.SlaveAddress = request.SlaveID;
        }
    }
}
