using System;
using System.Text;
using System.Globalization;

namespace BrideNex.Core {
    /// <summary>
    /// CANopen read device informatin result container.
    /// </summary>
    public class CANopenTransportResult : OperationResult {

        #region Constructor

        /// <summary>
        /// Constructor for serialization
        /// </summary>
        internal CANopenTransportResult() : base() {
        }


        /// <summary>
        /// Fills the fields by decoding the request bytes first. SetResultData later decodes the
        /// reply over them.
        /// </summary>
        internal CANopenTransportResult(CANopenTransportRequest iCANopenRequest) {
            mCANopenRequestData = iCANopenRequest.CANopenRequestData;
            this.Decode(this.mCANopenRequestData);
            base.SlaveAddress = iCANopenRequest.SlaveID;
        }
        #endregion

        #region Properties

        byte[] mCANopenRequestData;
        /// <summary>
        /// The bytes that were sent to meet the request which is a CANpen SDO Request. 
        /// </summary>
        public byte[] CANopenRequestData {
            get {
                return this.mCANopenRequestData;
            }
        }

        internal void SetRequestData(byte[] value) {
            this.mCANopenRequestData = value;
        }


        byte[] mCANopenResultData;
        /// <summary>
        /// The bytes that were received as acknowlogement upon a request which is CANopen SDO reply.
        /// </summary>
        public byte[] CANopenResultData {
            get {
                return this.mCANopenResultData;
            }
        }
        internal void SetResultData(byte[] value) {
            // Decode runs before the bytes are stored, and it overwrites every decoded field.
            // After a reply arrives, the properties describe the reply, not the request.
            this.Decode(value);// do interpretation of data through data container here.
            this.mCANopenResultData = value;
        }


        /// <summary>
        /// Get the last Modbus function code sent.
        /// </summary>
        public eMBFunction Function {
            get {
                return eMBFunction.F43_CANopen_Encapsulated_Transport;
            }
        }

        CANopenProtocolControl mCANopenProtocolCtrl;
        /// <summary>
        /// get the container for transmitted protocol control fields
        /// </summary>
        public CANopenProtocolControl CANopenProtocolCtrl {
            get {
                return mCANopenProtocolCtrl;
            }
        }

        internal void SetProtocolControl(CANopenProtocolControl value) {
            this.mCANopenProtocolCtrl = value;
        }

        byte mNodeID;
        /// <summary>
        /// The target node id in the CANopen network.
        /// </summary>
        public byte NodeID {
            get {
                return this.mNodeID;
            }
        }
        internal void SetNodeId(byte value) {
            this.mNodeID = value;
        }

        /// <summary>
        /// The index of the addressed data object 
        /// </summary>

        ushort mIndex;
        public ushort Index {
            get {
                return this.mIndex;
            }
        }
        internal void SetIndex(ushort value) {
            this.mIndex = value;
        }

        /// <summary>
        /// The subindex of the addressed data object
        /// </summary>

        byte mSubindex;
        public byte Subindex {
            get {
                return this.mSubindex;
            }
        }

        internal void SetSubindex(byte value) {
            this.mSubindex = value;
        }


        /// <summary>
        /// the modbus address of the data object.
        /// </summary>

        ushort mStartingAddress;
        public ushort StartingAddress {
            get {
                return this.mStartingAddress;
            }
        }

        internal void SetStartingAddress(ushort value) {
            this.mStartingAddress = value;
        }

        
        ushort mNumberOfDataValues;
        /// <summary>
        /// Number of values to read.
        /// </summary>
        public ushort NumberOfDataValues {
            get {
                return this.mNumberOfDataValues;
            }
        }

        internal void SetNumberOfDataValues(ushort value) {
            this.mNumberOfDataValues = value;
        }


        byte[] mReadingData;
        /// <summary>
        /// Data values read in bytes.
        /// </summary>
        public byte[] ReadingData {
            get {
                return this.mReadingData;
            }
        }

        internal void SetReadingData(byte[] value) {
            this.mReadingData = value;
        }


        /// <summary>
        /// MEI type is the transport type for this result and is defined by the Modbus standard.
        /// </summary>
        /// <since>V1.0.10</since>
        public Byte MEI_Type {
            get {
                return 13;
            }
        }

        #endregion

        #region Methods

        #region Non-Public Methods

        [System.Diagnostics.DebuggerStepThrough()]
        public override string ToString() {
            StringBuilder strMsg = new StringBuilder();
            if(!string.IsNullOrEmpty(base.senderName)) {
                strMsg.Append(base.senderName);
                strMsg.Append(";");
            }

            strMsg.Append("CANopen SDO ");

            try {
                // Anything other than read, including write, prints "write". A null protocol
                // control prints neither.
                if(this.mCANopenProtocolCtrl.GetAccessflag.Equals(eCANopenAccessFlag.read)) {
                    strMsg.Append("read");
                } else {
                    strMsg.Append("write");
                }
            } catch(Exception) { 
                // do nothing 
            }

            strMsg.Append(" on node: ");
            strMsg.Append(this.mNodeID.ToString());
            strMsg.Append(" index 0x");
            strMsg.Append(this.mIndex.ToString("X4"));
            strMsg.Append(" subindex 0x");
            strMsg.Append(this.mSubindex.ToString("X2"));
            strMsg.Append(" starting address 0x");
            strMsg.Append(this.mStartingAddress.ToString("X4"));
            
            strMsg.Append(" for slave ");
            strMsg.Append(this.SlaveID.ToString());
            return strMsg.ToString();
        }


        /// <summary>
        /// Same layout and offsets as CANopenTransportRequest.Decode. Here the trailing bytes go to
        /// ReadingData. A parse error is printed and marks the result as invalid data.
        /// </summary>
        private void Decode(byte[] iInitialCANopenRequest) {
            try {
                // counter for count the optional bytes, eg. counter byte.
                Int32 optionalFieldsBytesCounter = 0;

                #region PROTOCOL CONTROL FIELDS
                if(iInitialCANopenRequest.Length > 1) {             // if there are enough bytes left to get all ProtocolControl Fields
                    Boolean counterByteOption = false;
                    Byte counterByte = 0;
                    // get CounterByte if available
                    counterByteOption = (0x04 == (iInitialCANopenRequest[0] & 0x04));
                    if(counterByteOption) {
                        optionalFieldsBytesCounter++;
                        counterByte = iInitialCANopenRequest[1 + optionalFieldsBytesCounter];
                    }
                    // get network ID
                    Boolean networkIDEnabled = false;
                    Byte networkID = 0;
                    networkIDEnabled = (0x20 == (iInitialCANopenRequest[0] & 0x20));
                    if(networkIDEnabled) {
                        optionalFieldsBytesCounter++;
                        networkID = iInitialCANopenRequest[1 + optionalFieldsBytesCounter];
                    }
                    // get Encoded data type
                    Boolean encodedData = false;
                    eCANopenDataTypes encodedDataType = eCANopenDataTypes.unsigned8;
                    encodedData = (0x40 == (iInitialCANopenRequest[0] & 0x40));
                    if(encodedData) {
                        optionalFieldsBytesCounter++;
                        try {
                            encodedDataType = (eCANopenDataTypes)(iInitialCANopenRequest[1 + optionalFieldsBytesCounter]);
                        } catch(Exception oExc) {
                            Console.WriteLine(oExc.Message + "\n" + oExc.StackTrace);
                        }
                    }
                    this.mCANopenProtocolCtrl = new CANopenProtocolControl(counterByteOption, counterByte, networkIDEnabled, networkID, encodedData, encodedDataType, (0x80 == (iInitialCANopenRequest[0] & 0x80) ? eCANopenAccessFlag.write : eCANopenAccessFlag.read));
                } else {
                    this.mCANopenProtocolCtrl = null;
                }
                #endregion

                #region CANopen SPECIFIC FIELDS
                this.mNodeID = (Byte)((iInitialCANopenRequest.Length > 2 + optionalFieldsBytesCounter) ? iInitialCANopenRequest[2 + optionalFieldsBytesCounter] : 0);
                this.mIndex = (UInt16)((iInitialCANopenRequest.Length > (4 + optionalFieldsBytesCounter)) ? (iInitialCANopenRequest[3+optionalFieldsBytesCounter] * 256) + iInitialCANopenRequest[4+optionalFieldsBytesCounter] : 0);
                this.mSubindex = (Byte)((iInitialCANopenRequest.Length > (5 + optionalFieldsBytesCounter)) ? iInitialCANopenRequest[5 + optionalFieldsBytesCounter] : 0);
                this.mStartingAddress = (UInt16)((iInitialCANopenRequest.Length > (7 + optionalFieldsBytesCounter)) ? (iInitialCANopenRequest[6 + optionalFieldsBytesCounter] * 256) + iInitialCANopenRequest[7 + optionalFieldsBytesCounter] : 0);
                this.mNumberOfDataValues = (UInt16)((iInitialCANopenRequest.Length > (9 + optionalFieldsBytesCounter)) ? (iInitialCANopenRequest[8 + optionalFieldsBytesCounter] * 256) + iInitialCANopenRequest[9 + optionalFieldsBytesCounter] : 0);

                // remaining fields are data bytes
                if(iInitialCANopenRequest.Length - optionalFieldsBytesCounter - 10 > 0) {
                    this.mReadingData = new byte[iInitialCANopenRequest.Length - optionalFieldsBytesCounter - 10];
                    Array.Copy(iInitialCANopenRequest, 10 + optionalFieldsBytesCounter, this.mReadingData, 0, iInitialCANopenRequest.Length - optionalFieldsBytesCounter - 10);
                } else {
                    this.mReadingData = new byte[0];
                }
                #endregion
            } catch(Exception oExc) {
                Console.WriteLine(oExc.Message + "\n" + oExc.StackTrace);
                base.SetQualityAndLog(eQuality.BAD_INVALID_DATA_IN_RESPONSE);
                base.SetInnerException(oExc);
            }
        }

        #endregion
        #endregion
    }
}
