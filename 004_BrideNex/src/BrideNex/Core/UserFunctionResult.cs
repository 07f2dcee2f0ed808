namespace BrideNex.Core
{
    /// <summary>
    /// Access description for used defined result processing object. Is required to access
    /// result informatation from Modbus class framework.
    /// </summary>
    public class UserFunctionResult : OperationResult
    {
        /// <summary>
        /// The default value of the enum is used until it is set from a request.
        /// </summary>
        private eOperationFunction function;
        /// <summary>
        /// Both arrays start empty, so the getters return an empty array rather than null until
        /// they are replaced.
        /// </summary>
        private byte[] requestData = new byte[0];
        private byte[] resultData = new byte[0];

        /// <summary>
        /// This constructor leaves the function at its default and both data arrays empty.
        /// </summary>
        internal UserFunctionResult()
        {
        }

        internal UserFunctionResult(OperationRequest r)
        {
            // The request's function is converted to eOperationFunction.
            this.function = (eOperationFunction) r.Function;
            // This holds whatever the request returns, which may replace the empty default.
            this.requestData = r.GetUserRequestData();
            // The result is tied to the slave that the request addressed.
            this.SlaveAddress = r.SlaveID;
        }

        /// <summary>
        /// Requested operation function.
        /// </summary>
        public eOperationFunction Function
        {
            get { return this.function; }
        }

        /// <summary>
        /// Request user data bytes.
        /// </summary>
        public byte[] RequestData
        {
            get { return this.requestData; }
        }

        internal void SetRequestData(byte[] u)
        {
            // The reference is stored without copying, so later changes to the caller's array are
            // visible here.
            this.requestData = u;
        }


        /// <summary>
        /// Result of operation.
        /// </summary>
        public byte[] ResultData
        {
            get { return this.resultData; }
        }

        internal void SetResultData(byte[] u)
        {
            // The reference is stored without copying, and null is not rejected.
            this.resultData = u;
        }
    }
}
