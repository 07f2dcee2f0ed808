using System;

namespace BrideNex.Core
{
    /// <summary>
    /// Simplified creation of request for transmitting via ModbusMaster API
    /// </summary>
    public partial class RequestBuilder
    {

        #region Function debus Requests

        /// <summary>
        /// Diagnostic and statistics request builders. 
        /// </summary>
        public class DiagnosticRequestBuilder
        {
            /// <summary>
            /// Create a user defined diagnostic request. Carefully check the given
            /// subfunction code.
            /// </summary>
            /// <param name="SlaveID">Slave address.</param>
            /// <param name="SubFunction">Subfunction code (defines the following data).</param>
            /// <param name="data">Data bytes appended to the subfunction.</param>
            /// <returns>Diagnostic request.</returns>
            public static DiagnosticRequest Create(int SlaveID, UInt16 SubFunction, byte[] data)
            {
                // Modbus addresses 0 to 247 are accepted: 0 is the broadcast address and 248 to
                // 255 are reserved, so anything above 247 is rejected before a request object
                // exists. Every builder below applies the same check first.
                if (SlaveID < 0 || SlaveID > 247) throw new System.ArgumentException("Slave ID out of range");               

                // The data array is handed on as given, and this builder does no null or length
                // check on it.
                return new DiagnosticRequest(SlaveID, SubFunction, data);
            }

            /// <summary>
            /// Create a user defined diagnostic request without data. Carefully check the given
            /// subfunction code.
            /// </summary>
            /// <param name="SlaveID">Slave address.</param>
            /// <param name="SubFunction">Subfunction code (defines the following data).</param>
            /// <returns>Diagnostic request.</returns>
            public static DiagnosticRequest Create(int SlaveID, UInt16 SubFunction)
            {
                // Same slave range as the overload with data; this form carries only the
                // subfunction code.
                if (SlaveID < 0 || SlaveID > 247) throw new System.ArgumentException("Slave ID out of range");

                return new DiagnosticRequest(SlaveID, SubFunction);
            }

        }

        /// <summary>
        /// Write access request builder.
        /// </summary>
        public class WriteRequestBuilder
        {
            /// <summary>
            /// Create a write access request including correct designation of data access type from
            /// enumerator eWriteFunction.
            /// </summary>
            /// <param name="SlaveID">Slave address.</param>
            /// <param name="Function">Special function selector.</param>
            /// <param name="Address">Start address of address defined with eWriteFunction.</param>
            /// <returns></returns>
            public static WriteRequest Create(int SlaveID, eWriteFunction Function, UInt16 Address)
            {
                // The same 0 to 247 slave range check is applied before the write request is
                // built.
                if (SlaveID < 0 || SlaveID > 247) throw new System.ArgumentException("Slave ID out of range");

                return new WriteRequest(SlaveID, Function, Address);
            }

        }

        /// <summary>
        /// Read access request builder.
        /// </summary>
        public class ReadRequestBuilder
        {
            /// <summary>
            /// Create a read access request including correct designation of data access type from
            /// enumerator eReadFunction. Access to coils and discrete inputs will be handled bit oriented.
            /// The number of ByteReceived in ModbusMasterRTU.responseFrame will be consistent with the a whole byte of
            /// required number of bits.
            /// </summary>
            /// <param name="SlaveID">Slave address.</param>
            /// <param name="Function">Special function selector.</param>
            /// <param name="Address">Start address of address defined with eReadFunction.</param>
            /// <param name="Target_Datatype">Expected data type of response.</param>
            /// <returns>Read access request.</returns>
            public static ReadRequest Create(int SlaveID, eReadFunction Function, UInt16 Address,
                eDataType Target_Datatype)
            {
                // The slave range is checked here; the function, address and data type are passed
                // on unchecked.
                if (SlaveID < 0 || SlaveID > 247) throw new System.ArgumentException("Slave ID out of range");
                return new ReadRequest(SlaveID, Function, Address, Target_Datatype);
            }

            /// <summary>
            /// Create a read access request for more than one data value starting with the given address.    
            /// Take into the consideration that on longer data access request parts of the requested data won't 
            /// fit into one data frame   RTU 253 / ASCII 252 Bytes PDU.
            /// Access to coils and discrete inputs will be handled bit oriented. 
            /// In this case Quantity describes the number of bits to read. The number of ByteReceived 
            /// in ModbusMasterRTU.responseFrame will be consistent with the a whole byte of 
            /// required number of bits.
            /// Each data type maps to single bit, register (1 byte), 2 u8 register access functions (1-4 bytes access).
            /// Read Function Group 17 Allows to overwrite the number of bytes to read from meaningful data type
            /// to seletable number within a range of 1-5.
            /// </summary>
            /// <param name="SlaveID">Slave address.</param>
            /// <param name="Function">Special function selector.</param>
            /// <param name="Address">Start address of address defined with eReadFunction.</param>
            /// <param name="Target_Datatype">Expected data type of response / first item in lange.</param>
            /// <param name="Quantity">Number of items to read (bits/8bits/16bits).</param>
            /// <returns>Read access request.</returns>
            public static ReadRequest Create(int SlaveID, eReadFunction Function, UInt16 Address,
                eDataType Target_Datatype, int Quantity)  
            {
                // Quantity is not bounded here, so a count too large for one RTU or ASCII frame
                // passes through to the request.
                if (SlaveID < 0 || SlaveID > 247) throw new System.ArgumentException("Slave ID out of range");
                return new ReadRequest(SlaveID, Function, Address, Target_Datatype, Quantity);
            }


            /// <summary>
            /// Create a read access request for more than one data value starting with the given address.    
            /// This is a big step of reducing communication of further single bits into one requst.
            /// 
            /// Take into the consideration that on longer data access request parts of the requested data won't 
            /// fit into one data frame   RTU 253 / ASCII 252 Bytes PDU.
            /// Access to coils and discrete inputs will be handled bit oriented. 
            /// In this case Quantity describes the number of bits to read. The number of ByteReceived 
            /// in ModbusMasterRTU.responseFrame will be consistent with the a whole byte of 
            /// required number of bits.
            /// Each data type maps to single bit, register (1 byte), 2 u8 register access functions (1-4 bytes access).
            /// Read Function Group 17 Allows to overwrite the number of bytes to read from meaningful data type
            /// to seletable number within a range of 1-5.
            /// </summary>
            /// <param name="SlaveID">Slave address.</param>
            /// <param name="Function">Special function selector.</param>
            /// <param name="Address">Start address of address defined with eReadFunction.</param>
            /// <param name="Target_Datatype">Expected data type of response / first item in lange.</param>
            /// <param name="Quantity">Number of items to read (bits/8bits/16bits).</param>
            /// <param name="Startbit">Extented for reading a consistent call starting with the given bit and up on the requested quantity.
            /// Definiton only valid for function requests 1/2 or access descriptutor eReadFunction_LongForm.</param>
            /// <returns>Read access request.</returns>
            public static ReadRequest Create(int SlaveID, eReadFunction Function, UInt16 Address,
                eDataType Target_Datatype, int Quantity, Byte Startbit)   
            {
                // The slave range is checked; Startbit is passed on without a range check.
                if (SlaveID < 0 || SlaveID > 247) throw new System.ArgumentException("Slave ID out of range");
                // Only this overload converts the read selector to eMBFunction before constructing
                // the request.
                return new ReadRequest(SlaveID, (eMBFunction)Function, Address, Target_Datatype, Quantity, Startbit);
            }
        }


        /// <summary>
        /// Combined read and write access in one request.
        /// </summary>
        public class ReadWriteRequestBuilder
        {
            /// <summary>
            /// Create a request for reading and writing in a single transaction. Write will be executed first according
            /// to modbus specification.
            /// </summary>
            /// <param name="SlaveID">Slave address.</param>
            /// <param name="Read_Address">Read address.</param>
            /// <param name="Read_Target_Datatype">Read expected datatype.</param>
            /// <param name="Read_Quantity">Number to read.</param>
            /// <param name="Write_Address">Write address.</param>
            /// <returns>Combined read and write access request.</returns>
            public static ReadWriteRegisterRequest Create(int SlaveID, UInt16 Read_Address,
                eDataType Read_Target_Datatype, int Read_Quantity, UInt16 Write_Address)
            {
                // The slave range is checked; the read address, quantity and write address are not
                // validated here.
                if (SlaveID < 0 || SlaveID > 247) throw new System.ArgumentException("Slave ID out of range");

                // The function code is fixed to 23, so the caller never supplies it.
                return new ReadWriteRegisterRequest(SlaveID,
                    eMBFunction.F23_Read_Write_Multiple_Registers, Read_Address, Read_Target_Datatype, Read_Quantity,
                    Write_Address);
            }

        }

        /// <summary>
        /// Mask write request builder.
        /// </summary>
        public class MaskWriteRequestBuilder
        { 
            /// <summary>
            /// Create a mask write request.
            /// </summary>
            /// <param name="SlaveID">Slave address.</param>
            /// <param name="Write_Address">Address of data.</param>
            /// <param name="AND_Mask">AND condition bit mask.</param>
            /// <param name="OR_Mask">OR condition bit mask.</param>
            /// <returns>Mask write request.</returns>
            public static MaskWriteRegisterRequest Create(int SlaveID, UInt16 Write_Address, UInt16 AND_Mask,
                UInt16 OR_Mask)
            {
                // The slave range is checked; both masks accept the full 0 to 0xFFFF range.
                if (SlaveID < 0 || SlaveID > 247) throw new System.ArgumentException("Slave ID out of range");

                // The function code is fixed to 22. The masks are stored as given, with no
                // combination rule checked here.
                return new MaskWriteRegisterRequest(SlaveID, eMBFunction.F22_Mask_Write_Register, Write_Address, AND_Mask,
                    OR_Mask);
            }
        }

        /// <summary>
        /// CANopen request builder.
        /// </summary>
        public class CANopenTransportRequestBuilder
        {
            /// <summary>
            /// Create a transport request for receiving CANopen data. This request only contains
            /// the parsable SDO part of the request and returnes CAN data until terminating EOT.
            /// </summary>
            /// <param name="SlaveID">Slave address.</param>
            /// <param name="CANopenRequestData">Byte of CANopen request.</param>
            /// <returns>CANopen transportation request.</returns>
            public static CANopenTransportRequest Create(int SlaveID, byte[] CANopenRequestData)
            {
                // The slave range is checked first, so a bad slave ID is reported even when the
                // data is also missing.
                if (SlaveID < 0 || SlaveID > 247) throw new System.ArgumentException("Slave ID out of range");
                // A null or empty array is rejected because there is no SDO content to transport.
                if (CANopenRequestData==null || CANopenRequestData.Length==0) throw new System.ArgumentException("Invalid or missing CANopen request data detected");
                return new CANopenTransportRequest(SlaveID, CANopenRequestData);
            }

            /// <summary>
            /// Create a transport request for reading CANopen values. This request only contains
            /// the parsable SDO part of the request.
            /// </summary>
            /// <param name="SlaveID">Slave address.</param>
            /// <param name="CANopenProtocolCtrl">Communication mode.</param>
            /// <param name="NodeID">NodeID object.</param>
            /// <param name="Index">Index of required object.</param>
            /// <param name="Subindex">Subindex of required object.</param>
            /// <param name="StartingAddress">Start of read access.</param>
            /// <param name="NumberOfDataValues">Number of read values.</param>
            /// <returns>CANopen transportation request.</returns>
            public static CANopenTransportRequest Create(int SlaveID, CANopenProtocolControl CANopenProtocolCtrl,
                byte NodeID, UInt16 Index, byte Subindex, UInt16 StartingAddress, UInt16 NumberOfDataValues)
            {
                // The slave range is checked before the protocol control object.
                if (SlaveID < 0 || SlaveID > 247) throw new System.ArgumentException("Slave ID out of range");
                // A null protocol control is rejected because it defines the communication mode of
                // the SDO request.
                if (CANopenProtocolCtrl == null) throw new System.ArgumentException("Invalid protocol control detected");

                return new CANopenTransportRequest(SlaveID, CANopenProtocolCtrl, NodeID, Index, Subindex,
                    StartingAddress, NumberOfDataValues);
            }

            /// <summary>
            /// Create a transport request  for writing CANopen values. This request only contains
            /// the parsable SDO part of the request.
            /// </summary>
            /// <param name="SlaveID">Slave address.</param>
            /// <param name="CANopenProtocolCtrl">Communication mode.</param>
            /// <param name="NodeID">NodeID object.</param>
            /// <param name="Index">Index of required object.</param>
            /// <param name="Subindex">Subindex of required object.</param>
            /// <param name="StartingAddress">Start of read access.</param>
            /// <param name="DataForWriting">Input data to writed to CANbus.</param>
            /// <returns>CANopen transportation request.</returns>
            public static CANopenTransportRequest Create(int SlaveID, CANopenProtocolControl CANopenProtocolCtrl,
                byte NodeID, UInt16 Index, byte Subindex, UInt16 StartingAddress, byte[] DataForWriting)
            {
                // The same checks as the read overload apply; the write data is not checked for
                // null or length here.
                if (SlaveID < 0 || SlaveID > 247) throw new System.ArgumentException("Slave ID out of range");
                if (CANopenProtocolCtrl == null) throw new System.ArgumentException("Invalid protocol control detected");

                return new CANopenTransportRequest(SlaveID, CANopenProtocolCtrl, NodeID, Index, Subindex,
                    StartingAddress, DataForWriting);
            }



        } //CAN Open Transportation Request Builder



        #endregion

        /// <summary>
        /// User function result request builder (operation and break control functions).
        /// </summary>
        public class OperationRequestBuilder
        {

            /// <summary>
            /// Create a operation request (break/mute control).
            /// </summary>
            /// <param name="SlaveID">Slave address.</param>
            /// <param name="Function">eOperationFunction break/mute control.</param>
            /// <returns>Opeartion request.</returns>
            public static OperationRequest Create(int SlaveID, eOperationFunction Function)
            {
                // The slave range is checked; the operation selector is passed on as given.
                if (SlaveID < 0 || SlaveID > 247) throw new System.ArgumentException("Slave ID out of range");

                return new OperationRequest(SlaveID, Function);
            }

            /// <summary>
            /// Create a user defined operation request.
            /// </summary>
            /// <param name="SlaveID">Slave address.</param>
            /// <param name="FunctionCode">User public function code within range of 0x41..0x48, 0x64..0x6E</param>
            /// <param name="UserRequestData">Data block (set null if not used).</param>
            /// <returns>Operation request.</returns>
            public static OperationRequest CreateUserRequest(int SlaveID, byte FunctionCode, byte[] UserRequestData)
            {
                // The slave range is checked before the function code.
                if (SlaveID < 0 || SlaveID > 247) throw new System.ArgumentException("Slave ID out of range");
                // This rejects codes below 0x41 and codes from 0x49 to 0x63. For example, 0x45
                // passes, while 0x50 and 0x20 throw.
                if ((FunctionCode < 0x41 || FunctionCode > 0x48) && (FunctionCode < 0x64))
                    throw new System.ArgumentException("Function Code out of range");
                // This rejects codes above 0x6E, so the accepted codes are exactly 0x41 to 0x48
                // and 0x64 to 0x6E. For example, 0x6E passes and 0x6F throws.
                if ((FunctionCode > 0x6E) && (FunctionCode > 0x63))
                    throw new System.ArgumentException("Function Code out of range");

                // UserRequestData may be null when no data block is used, and it is passed on
                // unchanged.
                return new OperationRequest(SlaveID, FunctionCode, UserRequestData);
            }
        }
    }
}
