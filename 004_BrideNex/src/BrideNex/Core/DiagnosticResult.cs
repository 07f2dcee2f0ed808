namespace BrideNex.Core {
    /// <summary>
    /// Container for diagnostic function code result.
    /// </summary>
    public class DiagnosticResult : OperationResult {

        #region Constructor

        /// <summary>
        /// Constructor for serialization.
        /// </summary>
        internal DiagnosticResult() : base() {

        }

        /// <summary>
        /// Constructor to be used internaly.
        /// </summary>
        /// <param name="iRequest">Based on underlaying request.</param>
        internal DiagnosticResult(DiagnosticRequest iRequest) {
            this.mSubfunction = iRequest.SubFunction;
            // This is the same array reference as the request's, so changing either one changes
            // both.
            this.mRequestData = iRequest.RequestData;
            this.SlaveAddress = iRequest.SlaveID;
        }

        /// <summary>
        /// Parsing Constructor for any raw results
        /// </summary>
        /// <param name="rawMessage">Based on an already parsed diagnostic message.</param>
        internal DiagnosticResult(SlaveDiagnosticRequest rawMessage) {
            // Takes the values from an already parsed message. ResultData stays null until
            // SetResultData is called.
            this.mSubfunction = rawMessage.GetSubFunction();
            this.mRequestData = rawMessage.GetData();
            this.SlaveAddress = rawMessage.SlaveID;
        }
        #endregion

        #region Properties

        ushort mSubfunction;
        /// <summary>
        /// Diagnostic subfunction used.
        /// </summary>
        public ushort SubFunction {
            get {
                return this.mSubfunction;
            }
        }

        internal void SetSubFunction(ushort value) {
            this.mSubfunction = value;
        }

        byte[] mRequestData;
        /// <summary>
        /// Gets the diagnostic request data used.
        /// </summary>
        public byte[] RequestData {
            get {
                return this.mRequestData;
            }
        }

        internal void SetRequestData(byte[] value) {
            this.mRequestData = value;
        }

        byte[] mResultData;
        /// <summary>
        /// result data
        /// </summary>
        public byte[] ResultData {
            get {
                return this.mResultData;
            }
        }

        internal void SetResultData(byte[] value) {
            this.mResultData = value;
        }


        /// <summary>
        /// Get the last Modbus function code sent.
        /// </summary>
        public eMBFunction Function {
            // This is always F08, whichever constructor was used.
            get {
                return eMBFunction.F08_Diagnostic;
            }
        }

        #endregion
    }
}
