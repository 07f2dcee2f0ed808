using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;

namespace BrideNex.Core {

    /// <summary>
    /// Modbus request for "CANopen General Reference Request and Response PDU" which is a CANopen SDO request.
    /// </summary>
    [Serializable]
    public class CANopenTransportRequest : ModbusRequest {
        #region Constructor
    
       /// <summary>
       /// The raw request bytes: protocol control fields, node, index, subindex, starting address,
       /// then either a count or a length followed by data. All 16-bit fields are big-endian.
       /// </summary>
       byte[] mCANopenRequestData;
        /// <summary>
        /// Byte [] interface.
        /// </summary>
        /// <param name="iSlaveID"></param>
        /// <param name="data"></param>
        internal CANopenTransportRequest(int iSlaveID, byte[] data) {
            // Raw-byte constructor: the bytes are kept as given, and Decode fills the typed fields
            // from them.
            SetFunction(eMBFunction.F43_CANopen_Encapsulated_Transport);
            base.mSlaveID = iSlaveID;

            // store buytes to send request data
            this.mCANopenRequestData = data;

            this.Decode(data);
        }


        /// <summary>
        /// Variante for a read request, without data field to write.
        /// </summary>
        /// <param name="iSlaveID"></param>
        /// <param name="iCANopenProtokollControl">Request which SDO with counter byte option should be read.</param>
        /// <param name="nodeID">target device which owns the addressed object to read</param>
        /// <param name="index">index of the addressed object to read</param>
        /// <param name="subindex">subindex of the addressed object to read</param>
        /// <param name="startingAddress">if a block to read should be specified, provide here the starting point to read.</param>
        /// <param name="numOfDataValues">a number of objects to read</param>
        internal CANopenTransportRequest(int iSlaveID, CANopenProtocolControl iCANopenProtokollControl, byte nodeID, ushort index, byte subindex, ushort startingAddress, ushort numOfDataValues) {
            SetFunction(eMBFunction.F43_CANopen_Encapsulated_Transport);
            base.mSlaveID = iSlaveID;
            this.mCANopenProtocolCtrl = iCANopenProtokollControl;
            this.mNodeID = nodeID;
            this.mIndex = index;
            this.mSubindex = subindex;
            this.mStartingAddress = startingAddress;
            this.mNumberOfDataValues = numOfDataValues;

            // add Fields together
            List<byte> lData = new List<byte>();
            lData.AddRange(iCANopenProtokollControl.GetProtokollControlFields());
            lData.Add(nodeID);
            // The index is written high byte first. For example, 0x1018 becomes 0x10, 0x18.
            lData.Add((byte)(index / 256));
            lData.Add((byte)(index % 256));
            lData.Add(subindex);
            lData.Add((byte)(startingAddress / 256));
            lData.Add((byte)(startingAddress % 256));
            // For a read, this 16-bit field carries the number of values requested. DataForWriting
            // stays null.
            lData.Add((byte)(this.mNumberOfDataValues / 256));
            lData.Add((byte)(this.mNumberOfDataValues % 256 ));

            this.mCANopenRequestData = lData.ToArray();
        }


        /// <summary>
        /// Variant for a write request, with data array added instead of number of data value fields.
        /// </summary>
        /// <param name="iSlaveID"></param>
        /// <param name="iCANopenProtokollControl">Request which SDO with counter byte option should be used.</param>
        /// <param name="nodeID">target device which owns the addressed object to write</param>
        /// <param name="index">index of the addressed object to write</param>
        /// <param name="subindex">subindex of the addressed object to write</param>
        /// <param name="startingAddress">if a block to write should be specified, provide here the starting point to write.</param>
        /// <param name="iDataForWriting">data to write</param>
        internal CANopenTransportRequest(int iSlaveID, CANopenProtocolControl iCANopenProtokollControl, byte nodeID, ushort index, byte subindex, ushort startingAddress, byte[] iDataForWriting) {
            SetFunction(eMBFunction.F43_CANopen_Encapsulated_Transport);
            base.mSlaveID = iSlaveID;
            this.mCANopenProtocolCtrl = iCANopenProtokollControl;
            this.mNodeID = nodeID;
            this.mIndex = index;
            this.mSubindex = subindex;
            this.mStartingAddress = startingAddress;
            // NumberOfDataValues is not set here and stays 0. The data length written below is
            // what goes on the wire.
            this.mDataForWriting = iDataForWriting;

            // add Fields together
            List<byte> data = new List<byte>();
            data.AddRange(iCANopenProtokollControl.GetProtokollControlFields());
            data.Add(nodeID);
            data.Add((byte)(index / 256));
            data.Add((byte)(index % 256));
            data.Add(subindex);
            data.Add((byte)(startingAddress / 256));
            data.Add((byte)(startingAddress % 256));
            // now add number of data values. 
            if(iDataForWriting != null) {
                // The length field is the byte count of the data, big-endian. Lengths above 65535
                // wrap, because only the low 16 bits are written.
                data.Add((byte)(iDataForWriting.Length / 256));
                data.Add((byte)(iDataForWriting.Length % 256));
                // finally add data bytes
                data.AddRange(iDataForWriting);
            } else {
                // add zero bytes for width
                data.Add(0);
                data.Add(0);
            }

            this.mCANopenRequestData = data.ToArray();
        }


        /// <summary>
        /// decode a given request back into class variables.
        /// </summary>
        /// <param name="iInitialCANopenRequest">request from wich class should be build.</param>
        private void Decode(byte[] iInitialCANopenRequest) {
            // Any exception is logged to the console and swallowed. Fields that were set before
            // the failure keep their values, and the rest keep their previous values.
            try {
                // counter for count the optional bytes, eg. counter byte.
                Int32 optionalFieldsBytesCounter = 0;

                #region PROTOCOL CONTROL FIELDS
                // Only byte 0 holds the flags. The optional bytes start at index 2, after the
                // mandatory zero at index 1.
                if(iInitialCANopenRequest.Length > 1) {             // if there are enough bytes left to get all ProtocolControl Fields
                    Boolean counterByteOption = false;
                    Byte counterByte = 0;
                    // get CounterByte if available
                    counterByteOption = (0x04 == (iInitialCANopenRequest[0] & 0x04));
                    if(counterByteOption) {
                        optionalFieldsBytesCounter++;
                        // The counter byte is at index 2 because optionalFieldsBytesCounter was
                        // just raised to 1. The next optional byte lands at 3, and so on.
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
                            // A byte cast to an enum does not throw for values outside its named
                            // members. The raw number is kept.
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
                // Every later field is shifted by the number of optional bytes. A length check
                // that fails leaves that field at 0 instead of throwing.
                this.mNodeID = (Byte)((iInitialCANopenRequest.Length > 2 + optionalFieldsBytesCounter) ? iInitialCANopenRequest[2 + optionalFieldsBytesCounter] : 0);
                this.mIndex = (UInt16)((iInitialCANopenRequest.Length > (4 + optionalFieldsBytesCounter)) ? (iInitialCANopenRequest[3+optionalFieldsBytesCounter] * 256) + iInitialCANopenRequest[4+optionalFieldsBytesCounter] : 0);
                this.mSubindex = (Byte)((iInitialCANopenRequest.Length > (5 + optionalFieldsBytesCounter)) ? iInitialCANopenRequest[5 + optionalFieldsBytesCounter] : 0);
                this.mStartingAddress = (UInt16)((iInitialCANopenRequest.Length > (7 + optionalFieldsBytesCounter)) ? (iInitialCANopenRequest[6 + optionalFieldsBytesCounter] * 256) + iInitialCANopenRequest[7 + optionalFieldsBytesCounter] : 0);
                this.mNumberOfDataValues = (UInt16)((iInitialCANopenRequest.Length > (9 + optionalFieldsBytesCounter)) ? (iInitialCANopenRequest[8 + optionalFieldsBytesCounter] * 256) + iInitialCANopenRequest[9 + optionalFieldsBytesCounter] : 0);

                // remaining fields are data bytes
                if(iInitialCANopenRequest.Length-optionalFieldsBytesCounter-10 > 0) {
                    this.mDataForWriting = new byte[iInitialCANopenRequest.Length-optionalFieldsBytesCounter-10];
                    Array.Copy(iInitialCANopenRequest, (10 + optionalFieldsBytesCounter), this.mDataForWriting, 0, iInitialCANopenRequest.Length-optionalFieldsBytesCounter-10);
                } else {
                    this.mDataForWriting = new byte[0];
                }
                #endregion
            } catch(Exception oExc) {
                Console.WriteLine(oExc.Message + "\n" + oExc.StackTrace);
            }
        }
        #endregion

        #region Properties

        [System.Diagnostics.DebuggerStepThrough()]
        public override string ToString() {
            StringBuilder strMsg = new StringBuilder();
            // The optional request key is put first so log lines can be grouped.
            if(!string.IsNullOrEmpty(this.mRequestKey)) {
                strMsg.Append(this.mRequestKey);
                strMsg.Append(";");
            }

            strMsg.Append("CANopen SDO ");

            // The protocol control can be null (for example, after decoding fewer than 2 bytes).
            // The try then drops the access word instead of failing ToString.
            try {
                strMsg.Append(this.mCANopenProtocolCtrl.GetAccessflag.Equals(eCANopenAccessFlag.write) ? "write" : "read");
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

            try {
                // The length is printed only for writes. Null protocol control or null data is
                // ignored by the catch.
                if(this.mCANopenProtocolCtrl.GetAccessflag.Equals(eCANopenAccessFlag.write)){
                    strMsg.Append(" number of data values to write: ");
                    strMsg.Append(this.mDataForWriting.Length.ToString());
                    strMsg.Append(" ");
                }
            } catch(Exception) { 
                // do nothing 
            }

            strMsg.Append(" for slave ");
            strMsg.Append(this.SlaveID.ToString());
            return strMsg.ToString();
        }


        /// <summary>
        /// Gets or sets the free string id used for log and reporting.
        /// </summary>
        public String RequestKey {
            get {
                return this.mRequestKey;
            }
            set {
                this.mRequestKey = value;
            }
        }
        public byte[] CANopenRequestData {
            get {
                return this.mCANopenRequestData;
            }
            set {
                this.mCANopenRequestData = value;
            }
        }
        CANopenProtocolControl mCANopenProtocolCtrl;
        /// <summary>
        /// get the data container for various control options 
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

        UInt16 mIndex;
        /// <summary>
        /// The index of the addressed data object 
        /// </summary>
        public UInt16 Index {
            get {
                return this.mIndex;
            }
        }
        internal void SetIndex(UInt16 value) {
            this.mIndex = value;
        }


        Byte mSubindex;

        /// <summary>
        /// The subindex of the addressed data object
        /// </summary>
        public Byte Subindex {
            get {
                return this.mSubindex;
            }
        }

        internal void SetSubindex(byte value) {
            this.mSubindex = value;
        }

        UInt16 mStartingAddress;

        /// <summary>
        /// the modbus address of the data object.
        /// </summary>
        public UInt16 StartingAddress {
            get {
                return this.mStartingAddress;
            }
        }

        internal void SetStartingAddress(ushort value) {
            this.mStartingAddress = value;
        }


        UInt16 mNumberOfDataValues;

        /// <summary>
        /// Number of values to read/write.
        /// </summary>
        public UInt16 NumberOfDataValues {
            get {
                return this.mNumberOfDataValues;
            }
        }

        internal void SetNumberOfDataValues(UInt16 value) {
            this.mNumberOfDataValues = value;
        }


        Byte[] mDataForWriting;

        /// <summary>
        /// Data values to write in bytes.
        /// </summary>
        public Byte[] DataForWriting {
            get {
                return this.mDataForWriting;
            }
        }

        internal void SetDataForWriting(Byte[] value) {
            this.mDataForWriting = value;
        }


        /// <summary>
        /// MEI type is the transport type for this request and is defined by the Modbus standard.
        /// </summary>
        /// <since>V1.0.10</since>
        public Byte MEI_Type {
            // This is always 13, regardless of content.
            get {
                return 13;
            }
        }
        #endregion

        #region Methods

        #region Non-Public Methods

        private CANopenTransportRequest() {
        }
        #endregion

        #endregion
    }

}
