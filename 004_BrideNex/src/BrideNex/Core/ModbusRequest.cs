using System;
using System.Collections;
using System.Collections.Generic;
using BrideNex.Core;

namespace BrideNex.Core
{
    /// <summary>
    /// A base class for class derived for each type of request to be sent to devices using the Modbus TCP, RTU or ASCII protocol.
    /// The individual classes, including this class, provide methods and properties with which all data required to excute a certain operation can be stored.
    /// </summary>
    [System.Serializable()]
    public abstract class ModbusRequest : OperationRequest
    {
        /// <summary>Internal Member</summary>
        internal ushort mReadAddress;

        /// <summary>Internal Member</summary>
        internal ushort mWriteAddress;

        /// <summary>Internal Member</summary>
        internal ushort mAND_Mask;

        /// <summary>Internal Member</summary>
        internal ushort mOR_Mask;

        /// <summary>Internal Member</summary>
        internal byte mStartBit;

        /// <summary>Internal Member</summary>
        internal int mQuantity;

        /// <summary>Internal Member</summary>
        internal object mTag;

        /// <summary>Internal Member</summary>
        internal eDataType mTarget_Datatype;

        /// <summary>Internal Member</summary>
        internal eByteOrder mByteOrder;

        /// <summary>Internal Member</summary>
        internal bool misbit;

        /// <summary>Internal Member</summary>
        internal bool mContains16BitValues;

        /// <summary>Internal Member</summary>
        internal object mKennungInternal;

        /// <summary>Internal Member</summary>
        internal string mRequestKey = Guid.NewGuid().ToString("N");

        /// <summary>Internal Member</summary>
        internal System.Collections.ArrayList mBuffer = new System.Collections.ArrayList();

        /// <summary>Internal Member</summary>
        internal System.Collections.ArrayList mBufferbool = new System.Collections.ArrayList();

        /// <summary>Field for a TransactionID of the request. This member is reserved for internal use.</summary>
        private int mTransactionID;

        /// <summary>Default constructor</summary>
        internal ModbusRequest()
            : base()
        {
        }

        /// <summary>Internal Method</summary>
        internal int GetTransactionId()
        {
            // Stored for the library and copied by ReadRequest.Clone; this class does not check it
            // against a reply.
            return this.mTransactionID;
        }

        /// <summary>Internal Method</summary>
        internal void SetTransactionId(int value)
        {
            this.mTransactionID = value;
        }

        /// <summary>Internal Method</summary>
        internal ushort GetReadAddress()
        {
            return this.mReadAddress;
        }

        /// <summary>Internal Method</summary>
        internal ushort GetWriteAddress()
        {
            return this.mWriteAddress;
        }

        /// <summary>Internal Method</summary>
        internal object GetIdentifier()
        {
            return this.mKennungInternal;
        }
        /// <summary>Internal Method</summary>
        internal void SetIdentifier(object value)
        {
            this.mKennungInternal = value;
        }

        /// <summary>Indicates the byte order in the buffer of a request for up to four 16bit registers, whether to request all data in the correct order (ByteOrder1234), or to swap the bytes in every register (ByteOrder4321), or to swap the order of the words as a whole (ByteOrder1234_2143), or to swap the order of the words and the order of the bytes in each word (ByteOrder4321_3412).</summary>
        public eByteOrder ByteOrder
        {
            get
            {
                return this.mByteOrder;
            }
            set
            {
                this.mByteOrder = value;
            }
        }


        /// <summary>Number of Holding-Registers, Inputs, Coils or Descrete Inputs to read up from the PLC or Modbus TCP device.</summary>
        public int Quantity
        {
            get
            {
                return this.mQuantity;
            }
        }
        /// <summary>Internal Method</summary>
        internal void SetQuantity(int value)
        {
            // Negative counts are clamped to zero instead of rejected, so Quantity is never
            // negative.
            if (value < 0)
            {
                this.mQuantity = 0;
            }
            else
            {
                this.mQuantity = value;
            }
        }

        /// <summary>Start-Bit within the first byte of read response when reading a single bit from the Coil-Register or the Discrete-Register.</summary>
        public byte StartBit
        {
            get
            {
                return this.mStartBit;
            }
            set
            {
                this.mStartBit = value;
            }
        }


        /// <summary>Free text field to provide ID information with this single request.</summary>
        public object Tag
        {
            get
            {
                return this.mTag;
            }
            set
            {
                this.mTag = value;
            }
        }

        /// <summary>Datatype to convert then read values from the PLC to.</summary>
        public eDataType Target_Datatype
        {
            get
            {
                return this.mTarget_Datatype;
            }
            set
            {
                this.mTarget_Datatype = value;
            }
        }

        /// <summary>Internal Method</summary>
        internal bool IsBit()
        {
            return this.misbit;
        }
        /// <summary>Internal Method</summary>
        internal void SetBit(bool value)
        {
            this.misbit = value;
        }

        /// <summary>Internal Method</summary>
        internal bool[] GetBufferBool()
        {
            if (this.mBufferbool != null)
            {
                // Returns a new array copy, so changing the result leaves the stored list
                // unchanged. ToArray throws if the list holds anything other than bool.
                return (bool[])this.mBufferbool.ToArray(typeof(bool));
            }
            else
            {
                return null;
            }
        }
        /// <summary>Internal Method</summary>
        internal byte[] GetBuffer()
        {
            if (this.mBuffer != null)
            {
                // Returns a new byte[] copy of the stored buffer.
                return (byte[])this.mBuffer.ToArray(typeof(byte));
            }
            else
            {
                return null;
            }
        }
        /// <summary>Internal Method</summary>
        internal void SetBufferBool(bool[] value)
        {
            // Replaces the contents rather than appending. A null argument throws after Clear,
            // leaving the buffer empty.
            this.mBufferbool.Clear();
            this.mBufferbool.AddRange(value);
        }

        /// <summary>Internal Method</summary>
        internal void SetBuffer(byte[] value)
        {
            // Replaces the contents. A null argument throws after Clear has already emptied the
            // buffer.
            this.mBuffer.Clear();
            this.mBuffer.AddRange(value);
        }
    }
}
