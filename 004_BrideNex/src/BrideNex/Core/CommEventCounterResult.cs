namespace BrideNex.Core {
    /// <summary>
    /// CommEventCounter response container.
    /// </summary>
    /// <since>V1.0.8</since>
    public class CommEventCounterResult : OperationResult {

        #region Constructor

        /// <summary>
        /// Constructor for serialization based remoting calls.
        /// </summary>
        internal CommEventCounterResult() : base() {
        }

        /// <summary>
        /// Usual constructor to fill the result container.
        /// </summary>
        internal CommEventCounterResult(OperationRequest request) : base() {
            // The request's function code is cast directly to eOperationFunction, so the two enums
            // must share numeric values.
            this.mFunction = (eOperationFunction)request.Function;
            base.SlaveAddress = request.SlaveID;
        }
        #endregion

        #region Properties

        eOperationFunction mFunction;
        public eOperationFunction Function {
            get {
                return this.mFunction;
            }
        }

        /// <summary>
        /// Status and EventCount keep their default of 0 until the setters are called.
        /// </summary>
        ushort mStatus;
        /// <summary>
        /// shows if there is an communication error occoured.
        /// </summary>
        public ushort Status {
            get {
                return this.mStatus;
            }
        }

        internal void SetStatus(ushort value) {
            this.mStatus = value;
        }

        ushort mEventCount;
        /// <summary>
        /// how many good communications since the last error occoured
        /// </summary>
        public ushort EventCount {
            get {
                return this.mEventCount;
            }
        }

        internal void SetEventCount(ushort value) {
            this.mEventCount = value;
        }

        #endregion
    }
}
