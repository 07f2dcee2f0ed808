namespace BrideNex.Core {
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Globalization;


    /// <summary>
    /// Builds the protocol control bytes of a CANopen request. Byte 0 is a flag set (0x04 counter,
    /// 0x20 network ID, 0x40 encoded data type, 0x80 write). Byte 1 is always 0. Then the enabled
    /// optional bytes follow.
    /// </summary>
    public class CANopenProtocolControl {
        #region Constructor

        /// <summary>
        /// Default created readrequest without counter and network ID.
        /// </summary>
        /// <param name="Accessflag">Read or write SDO request</param>
        public CANopenProtocolControl(eCANopenAccessFlag Accessflag) {
            // This constructor enables no options, so the only possible outputs are {0x00,0x00}
            // for read and {0x80,0x00} for write.
            mAccessflag = Accessflag;
            // create first byte of Protocol Control Fields
            byte first = 0;
            if(Accessflag.Equals(eCANopenAccessFlag.write)) {
                first = (byte)(first | 0x80);
            }
            // add first byte
            mFields.Add(first);
            // add second mandatory byte, always 0
            mFields.Add(0);
        }


        /// <summary>
        /// Create Protocol Control request for CANopen transport.
        /// </summary>
        /// <param name="IsCounterByteOptionEnabled">enables the "Counter byte Option"</param>
        /// <param name="CounterByte">adds a one byte counter for identification/timing</param>
        /// <param name="IsNetworkIDEnabled">enables the "Network ID Option"</param>
        /// <param name="NetworkID">adds a one byte network id</param>
        /// <param name="IsEncodedDataEnabled">enables the encoded data option</param>
        /// <param name="EncodedDataType">type of transmitted data to read/write</param>
        /// <param name="Accessflag">Read or write SDO request</param>
        public CANopenProtocolControl( bool IsCounterByteOptionEnabled, byte CounterByte, bool IsNetworkIDEnabled, byte NetworkID, bool IsEncodedDataEnabled, 
                                       eCANopenDataTypes EncodedDataType, eCANopenAccessFlag Accessflag) {
            mCounterByteOption = IsCounterByteOptionEnabled;
            mCounterByte = CounterByte;
            mNetworkIDEnabled = IsNetworkIDEnabled;
            mNetworkID = NetworkID;
            mEncodedDataEnabled = IsEncodedDataEnabled;
            mEncodedDataType = EncodedDataType;
            mAccessflag = Accessflag;

            // create first byte of Protocol Control Fields
            byte first = 0;
            // Example: counter 5 with a write gives 0x04|0x80 = 0x84, and the fields become
            // {0x84,0x00,0x05}.
            if(IsCounterByteOptionEnabled) {
                first = (byte)(first | 0x04);
            }
            if(IsNetworkIDEnabled) {
                first = (byte)(first | 0x20);
            }
            if(IsEncodedDataEnabled) {
                first = (byte)(first | 0x40);
            }
            if(Accessflag.Equals(eCANopenAccessFlag.write)) {
                first = (byte)(first | 0x80);
            }
            // add first byte
            mFields.Add(first);
            // add second mandatory byte, always 0
            mFields.Add(0);
            // Add optional bytes
            if(IsCounterByteOptionEnabled) {
                mFields.Add(CounterByte);
            }
            if(IsNetworkIDEnabled) {
                mFields.Add(this.GetNetworkID);
            }
            if(IsEncodedDataEnabled) {
                mFields.Add((byte)EncodedDataType);
            }
        }
        #endregion

        #region Methods

        #region Public Methods

        /// <summary>
        /// Returns a new array on each call, so changing it does not affect this instance.
        /// </summary>
        public byte[] GetProtokollControlFields() {
            return mFields.ToArray();
        }
        #endregion
        #endregion

        bool mCounterByteOption = new bool();
        byte mCounterByte = new byte();
        bool mNetworkIDEnabled = new bool();
        byte mNetworkID = new byte();
        bool mEncodedDataEnabled = new bool();
        eCANopenDataTypes mEncodedDataType = new eCANopenDataTypes();
        eCANopenAccessFlag mAccessflag = new eCANopenAccessFlag();
        System.Collections.Generic.List<byte> mFields = new System.Collections.Generic.List<byte>();
        /// <summary>
        ///  Gets a value indicating whether counter byte option is enabled. If enabled, the Counter byte is required too.
        /// </summary>
        public bool IsCounterByteOptionEnabled {
            get {
                return this.mCounterByteOption;
            }
        }

        /// <summary>
        /// Gets the counter byte to identify the request
        /// </summary>
        public byte GetCounterByte {
            get {
                return this.mCounterByte;
            }
        }

        /// <summary>
        ///  Gets a value indicating whether network a wish a target in another network then on local one.
        /// </summary>
        public bool IsNetworkIDEnabled {
            get {
                return this.mNetworkIDEnabled;
            }
        }

        /// <summary>
        /// Gets network ID to use.
        /// </summary>
        public byte GetNetworkID {
            get {
                return this.mNetworkID;
            }
        }

        /// <summary>
        ///  Gets a value indicating whether encoded data is enabled. If not enabled, Unsigned8 is taken for transmission.
        /// </summary>
        public bool IsEncodedDataEnabled {
            get {
                return this.mEncodedDataEnabled;
            }
        }

        /// <summary>
        /// Gets the supported transmission data type
        /// </summary>
        public eCANopenDataTypes GetEncodedData {
            get {
                return this.mEncodedDataType;
            }
        }

        /// <summary>
        /// Gets the SDO Access flag
        /// </summary>
        public eCANopenAccessFlag GetAccessflag {
            get {
                return this.mAccessflag;
            }
        }

        public override string ToString() {
            StringBuilder S = new StringBuilder("CANopen Protocol Control Fields: Operation: ");
            S.Append(this.GetAccessflag.Equals(eCANopenAccessFlag.write) ? "write\n" : "read\n");

            if(this.mCounterByteOption) {
                S.Append("with counter byte: ");
                S.Append(this.mCounterByte.ToString());
            }

            if(this.mNetworkIDEnabled) {
                S.Append(" and network id ");
                S.Append(this.mNetworkID.ToString());
            }

            S.Append(" data type: ");
            S.Append(this.mEncodedDataType.ToString());

            return string.Format(CultureInfo.InvariantCulture, S.ToString(), new object[0]);
        }
    }
}
