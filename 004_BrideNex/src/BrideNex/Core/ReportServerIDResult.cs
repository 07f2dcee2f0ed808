namespace BrideNex.Core
{
    /// <summary>
    /// Result of a report server id request (function 17).
    /// </summary>
    public class ReportServerIDResult : OperationResult
    {
        internal ReportServerIDResult(OperationRequest r)
        {
            // The result is tied to the slave that the request addressed.
            this.SlaveAddress = r.SlaveID;
        }
    }
}
