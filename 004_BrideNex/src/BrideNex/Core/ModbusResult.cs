using System;
namespace BrideNex.Core
{
    /// <summary>
    /// A class containining information on the results from a Modbus operation running on a PLC or any other Modbus (TCP) Server device.
    /// </summary>
    public abstract class ModbusResult : OperationResult
    {
        /// <summary>Internal Member</summary>
        internal eMBFunction FunctionCode;

        /// <summary>Internal Member</summary>
        internal int ReadStartAddress;

        /// <summary>Internal Member</summary>
        internal int WriteStartAddress;

        /// <summary>Internal Member</summary>
        internal int ResultQuantity;

        /// <summary>Internal Member</summary>
        internal byte ResultStartBit;

        /// <summary>Internal Member</summary>
        internal byte[] ByteBuffer;

        /// <summary>Internal Member</summary>
        internal bool[] BoolBuffer;

        /// <summary>Internal Member</summary>
        internal object ResultTag;

        /// <summary>Internal Member</summary>
        internal eDataType ResultDatatype;

        /// <summary>Internal Member</summary>
        internal eByteOrder ResultByteOrder;

        /// <summary>Internal Member</summary>
        internal int ResultLength;

        /// <summary>Internal Member</summary>
        internal eRegisterMode ResultRegisterMode;

        /// <summary>Internal Member</summary>
        private int transactionId;

        /// <summary>Default constructor</summary>
        internal ModbusResult() : base()
        {
        }

        /// <summary>Target data format of the requested value(s).</summary>
        public eDataType Target_Datatype
        {
            get
            {
                return this.ResultDatatype;
            }
        }
        /// <summary>Internal Method</summary>
        internal void SetDatatype(eDataType value)
        {
            this.ResultDatatype = value;
        }

        /// <summary>Executed Modbus Function Code</summary>
        public eMBFunction Function
        {
            get
            {
                return this.FunctionCode;
            }
        }
        /// <summary>Internal Method</summary>
        internal void SetFunction(eMBFunction value)
        {
            this.FunctionCode = value;
        }

        /// <summary>Address where the read operation took place.</summary>
        public int ReadAddress
        {
            get
            {
                return this.ReadStartAddress;
            }
        }
        /// <summary>Internal Method</summary>
        internal void SetReadAddress(int value)
        {
            this.ReadStartAddress = value;
        }

        /// <summary>Address where the write operation took place.</summary>
        public int WriteAddress
        {
            get
            {
                return this.WriteStartAddress;
            }
        }
        /// <summary>Internal Method</summary>
        internal void SetWriteAddress(int value)
        {
            this.WriteStartAddress = value;
        }

        /// <summary>Number of values containing in the response.</summary>
        public int Quantity
        {
            get
            {
                return this.ResultQuantity;
            }
        }
        /// <summary>Internal Method</summary>
        internal void SetResultQuantity(int value)
        {
            this.ResultQuantity = value;
        }

        /// <summary>Indicating where in the first byte of the result the value from the PLC is stored, if only on bit is requested (Coil-Register or Discrete-Register).</summary>
        public byte StartBit
        {
            get
            {
                return this.ResultStartBit;
            }
        }
        /// <summary>Internal Method</summary>
        internal void SetStartBit(byte value)
        {
            this.ResultStartBit = value;
        }

        /// <summary>Indicating if the results are from an 16 bit or a 32 bit operation.</summary>
        public eRegisterMode RegisterMode
        {
            get
            {
                return this.ResultRegisterMode;
            }
        }
        internal void SetRegisterMode(eRegisterMode value)
        {
            this.ResultRegisterMode = value;
        }

        /// <summary>Buffer containing the result depending on the Target_Datatype.</summary>
        public Array Buffer
        {
            get
            {
                // BOOLEAN results are kept in BoolBuffer and every other type in ByteBuffer, so
                // callers must cast to the matching array type.
                if (this.ResultDatatype.Equals(eDataType.BOOLEAN))
                {
                    return this.BoolBuffer;
                }

                return this.ByteBuffer;
            }
        }
        /// <summary>Internal Method</summary>
        internal void SetBuffer(Array value)
        {
            // Set the datatype before the buffer: the cast follows the current ResultDatatype, and
            // a mismatched array throws InvalidCastException.
            if (this.ResultDatatype.Equals(eDataType.BOOLEAN))
            {
                this.BoolBuffer = (bool[])value;
            }
            else
            {
                this.ByteBuffer = (byte[])value;
            }
        }

        /// <summary>Free text field reused from the corresponding field in the request for convenience.</summary>
        public object Tag
        {
            get
            {
                return this.ResultTag;
            }
        }
        /// <summary>Internal Method</summary>
        internal void SetTag(object value)
        {
            this.ResultTag = value;
        }
        /// <summary>Internal Method</summary>
        internal int GetTransactionId()
        {
            return this.transactionId;
        }
        /// <summary>Internal Method</summary>
        internal void SetTransactionId(int value)
        {
            this.transactionId = value;
        }
    }
}
