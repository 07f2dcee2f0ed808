namespace BrideNex.Core {
    /// <summary>
    /// ExceptionStatus result container.
    /// </summary>
    public class ExceptionStatusResult : OperationResult {
        #region Constructor

        /// <summary>
        /// Constructor for serialization.
        /// </summary>
        internal ExceptionStatusResult() : base() {
        }

        /// <summary>
        /// Usual constructor to fill with request function addressed to result.
        /// </summary>
        /// <since>V1.0.4</since>
        internal ExceptionStatusResult(OperationRequest iFunctionRequest) {
            // The request's function code is cast to eOperationFunction. The numeric values of the
            // two enums must line up.
            this.mFunction = (eOperationFunction)iFunctionRequest.Function;
            base.SlaveAddress = iFunctionRequest.SlaveID;
        }


        #endregion

        #region Properties

        eOperationFunction mFunction;
        /// <summary>
        /// Since 1.0.16: Get function in result container.
        /// </summary>
        public eOperationFunction Function {
            get {
                return this.mFunction;
            }
        }

        /// <summary>
        /// The single status byte from the reply. It stays 0 until SetData is called.
        /// </summary>
        byte mData;
        public byte Data {
            get {
                return this.mData;
            }
        }

        internal void SetData(byte value) {
            this.mData = value;
        }

        #endregion
    }

}
