using System.Text;
using System.Globalization;

namespace BrideNex.Core {
    /// <summary>
    /// Diagnostic function code request container.
    /// </summary>
    public class DiagnosticRequest : OperationRequest {

        #region Constructor

        /// <summary>
        /// For serialization.
        /// </summary>
        internal DiagnosticRequest() : base() {
            base.SetFunction(eMBFunction.F08_Diagnostic);
        }

        /// <summary>
        /// Diagnostic base constructor.
        /// </summary>
        /// <param name="iSlaveID">slave adress as parameter 1</param>
        /// <param name="subFunction">Method selector as parameter 2</param>
        /// <param name="requestData">Bytes to ech source with subfunction defined as parameter 3.</param>
        internal DiagnosticRequest(int iSlaveID, ushort subFunction, byte[] requestData) : base() {
            // The function is always F08. The subfunction picks the diagnostic, and the request
            // data is at least 2 bytes.
            base.SetFunction(eMBFunction.F08_Diagnostic);
            mSubfunction = subFunction;
            base.mSlaveID = iSlaveID;
            
            if(requestData == null) {
                this.mRequestData = new byte[2];
            } else {
                // An array of 2 or more bytes is kept by reference, and the next two lines rewrite
                // its first two bytes with the same values. Shorter input is copied into a new
                // 2-byte array with zero padding. For example, {0x12} becomes {0x12,0x00}.
                this.mRequestData = requestData.Length < 2 ? new byte[2] : requestData;
                this.mRequestData[0] = (byte)(requestData == null || requestData.Length == 0 ? 0 : requestData[0]);
                this.mRequestData[1] = (byte)(requestData == null || requestData.Length < 2 ? 0 : requestData[1]);
            }
        }


        /// <summary>
        /// Diagnostic base constructor.
        /// </summary>
        /// <param name="iSlaveID">slave adress as parameter 1</param>
        /// <param name="subFunction">Method selector as parameter 2</param>
        internal DiagnosticRequest(int iSlaveID, ushort subFunction) : base() {
            base.SetFunction(eMBFunction.F08_Diagnostic);
            mSubfunction = subFunction;
            // This defaults to two zero bytes, matching what the null-data case in the other
            // constructor stores.
            mRequestData = new byte[2];
            base.mSlaveID = iSlaveID;
        }

        #endregion

        #region Properties

        public override string ToString() {
            StringBuilder strMsg = new StringBuilder("Diagnostic function code 08 ");
            // The subfunction is printed as 4 hex digits. For example, 1 becomes "0001".
            strMsg.Append(this.mSubfunction.ToString("X4", CultureInfo.InvariantCulture));
            strMsg.Append(" for slave ");
            strMsg.Append(this.SlaveID.ToString());
            return string.Format(CultureInfo.InvariantCulture, strMsg.ToString(), new object[0]);
        }

        ushort mSubfunction;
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
        /// Gets send data from request.
        /// </summary>
        public byte[] RequestData {
            get {
                return this.mRequestData;
            }
        }

        internal void SetRequestData(byte[] value) {
            this.mRequestData = value;
        }

        #endregion
    }
}
