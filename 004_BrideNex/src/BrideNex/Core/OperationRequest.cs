using System;
using System.Text;
using System.Globalization;

namespace BrideNex.Core
{
    /// <summary>
    /// A base class for class derived for each type of request to be sent to devices using the Modbus TCP, RTU or ASCII protocol.
    /// </summary>
    [System.Serializable()]
    public class OperationRequest : System.EventArgs
    {
        /// <summary>Internal Member</summary>
        private eMBFunction mFunction;

        /// <summary>Internal Member</summary>
        private byte mUserFunction;

        /// <summary>Internal Member</summary>
        private byte[] mUserRequestData = new byte[0];

        /// <summary>Internal Member</summary>
        internal int mSlaveID = 1;

        /// <summary>
        /// Creates a request object which can be populated with all relevant information on a request to execute.
        /// </summary>
        internal OperationRequest() : base()
        {
        }
        /// <summary>Internal Constructor</summary>
        internal OperationRequest(int slaveId, eOperationFunction function) : base()
        {
            // The value is cast without a check, so eOperationFunction members are expected to
            // share numbers with eMBFunction.
            this.mFunction = (eMBFunction)function;
            this.mSlaveID = slaveId;
        }

        /// <summary>Internal Constructor</summary>
        internal OperationRequest(int slaveId, byte userFunction, byte[] userRequestData) : base()
        {
            // User functions are marked with the fixed function eMBFunction.UserFunction; the
            // actual function byte is kept separately in mUserFunction.
            this.mFunction = eMBFunction.UserFunction;
            this.mUserFunction = userFunction;
            this.mUserRequestData = userRequestData;
            this.mSlaveID = slaveId;
        }

        /// <summary>Internal Method</summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(this.GetType().Name);
            // A function value of 0 leaves out the " for F.." part. Other values print as two
            // decimal digits, e.g. 3 gives "F03".
            if (mFunction != 0)
            {
                builder.Append(" for F");

                builder.Append(((byte)this.mFunction).ToString("00"));
            }
            builder.Append(" at Slave#");
            builder.Append(this.SlaveID.ToString());
            return string.Format(CultureInfo.InvariantCulture, builder.ToString());
        }

        /// <summary>Defining the Unit- (for TCP) or Slave- (for RTU or ASCII) ID used in the request. Any value between 0 and 247 is allowed.</summary>
        public int SlaveID
        {
            get
            {
                return this.mSlaveID;
            }
            set
            {
                // The range check is inclusive, so 0 and 247 are accepted; anything else throws
                // and keeps the old ID.
                if (!((value < 0) || (value > 247)))
                {
                    this.mSlaveID = value;
                }
                else
                {
                    // This exception message is in German.
                    throw new System.ArgumentException("Angabe der SlaveID liegt nicht im Bereich 0-247");
                }
            }
        }

        /// <summary>The Modbus function which is requested</summary>
        public eMBFunction Function
        {
            get
            {
                return this.mFunction;
            }
        }
        /// <summary>Internal Method</summary>
        internal void SetFunction(eMBFunction value)
        {
            this.mFunction = value;
        }

        /// <summary>Internal Method</summary>
        internal byte GetUserFunction()
        {
            return this.mUserFunction;
        }
        /// <summary>Internal Method</summary>
        internal void SetUserFunction(byte value)
        {
            this.mUserFunction = value;
        }

        /// <summary>Internal Method</summary>
        internal byte[] GetUserRequestData()
        {
            return this.mUserRequestData;
        }
        /// <summary>Internal Method</summary>
        internal void SetUserRequestData(byte[] value)
        {
            this.mUserRequestData = value;
        }
    }
}
