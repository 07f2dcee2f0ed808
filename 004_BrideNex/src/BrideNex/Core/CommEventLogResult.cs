using System;


namespace BrideNex.Core {
    /// <summary>
    /// CommEventLog response container.
    /// </summary>
    /// <remarks>
    /// eOperationFunction should be eOperationFunction.GetCommEventLog
    /// </remarks>
    /// <since>V1.0.8</since>
    public class CommEventLogResult : OperationResult  {

        #region Constructor

        /// <summary>
        /// Constructor for serialization based remoting calls.
        /// </summary>
        internal CommEventLogResult() : base() {

        }

        /// <summary>
        /// Usual constructor to fill the result container.
        /// </summary>
        internal CommEventLogResult(OperationRequest request) : base() {
            // The function code is cast as in CommEventCounterResult, so the numeric values of
            // both enums must match.
            this.mFunction = (eOperationFunction)request.Function;
            base.SlaveAddress = request.SlaveID;
        }
        #endregion

        #region Properties

      eOperationFunction mFunction;
        /// <summary>
        /// the response function.
        /// </summary>
        public eOperationFunction Function {
            get {
                return this.mFunction;
            }
        }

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


        ushort mMessageCount;
        /// <summary>
        /// how many messages have been processed by targeted device since last restart 
        /// </summary>
        public ushort MessageCount {
            get {
                return this.mMessageCount;
            }
        }

        internal void SetMessageCount(ushort value) {
            this.mMessageCount = value;
        }

        /// <summary>
        /// Starts as an empty array, so Events is non-null until SetEvents assigns a value.
        /// SetEvents accepts null.
        /// </summary>
        byte[] mEvents = new byte[0];
        /// <summary>
        /// Logged communication events.
        /// </summary>
        public Byte[] Events {
            get {
                return this.mEvents;
            }
        }

        internal void SetEvents(byte[] value) {
            this.mEvents = value;
        }

        #endregion
    }

}
