namespace BrideNex.Core
{
    public partial class RequestBuilder
    {
        /// <summary>
        /// Builds the request objects of the slave from frames a master sent.
        /// </summary>
        internal sealed class FrameRequestBuilder
        {
            /// <summary>
            /// Creates the request for a parsed frame. Functions the slave does not serve become
            /// an ExceptionResponse with exception 01.
            /// </summary>
            internal static ModbusRequest CreateRequestFromMaster(ModbusFrame frame, eRegisterMode mode)
            {
                ModbusRequest request;
                int functionCode = frame.GetFunctionCode();
                // Register values travel as 2 bytes in 16-bit mode and 4 bytes in 32-bit mode.
                eDataType registerType = mode.Equals(eRegisterMode._32Bit) ? eDataType.UINTEGER : eDataType.USHORT;

                // Casting to the enum never throws, so any code without a case, named or not,
                // reaches default.
                switch ((eMBFunction)functionCode)
                {
                    case eMBFunction.F01_Read_Coils:
                    case eMBFunction.F02_Read_Discrete_Inputs:
                    case eMBFunction.F03_Read_Holding_Registers:
                    case eMBFunction.F04_Read_Input_Register:
                        request = new ReadRequest(frame.GetSlaveId(), (eMBFunction)functionCode, (ushort)frame.GetStartAddress(),
                            registerType, frame.GetItemCount(), 0);
                        break;

                    case eMBFunction.F05_Write_Single_Coil:
                        // Only the first payload byte is read: 0xFF gives on and any other value
                        // off. An empty payload throws here.
                        request = new WriteRequest(frame.GetSlaveId(), eWriteFunction.F05_Write_Single_Coil, (ushort)frame.GetWriteAddress());
                        // 0xFF00 switches the coil on, 0x0000 off.
                        request.SetBufferBool(new bool[] { frame.GetPayload()[0] == 0xFF });
                        request.SetQuantity(1);
                        break;

                    case eMBFunction.F15_Write_Multiple_Coils:
                        request = new WriteRequest(frame.GetSlaveId(), eWriteFunction.F15_Write_Multiple_Coils, (ushort)frame.GetWriteAddress());
                        byte[] packed = frame.GetPayload();
                        // The coil count comes from the frame, not from the payload length.
                        bool[] coils = new bool[frame.GetItemCount()];
                        // Eight coils per byte: coil 10 is bit 2 of byte 1. The loop stops at the
                        // end of the payload, so coils past a short payload stay false.
                        for (int i = 0; i < coils.Length && i / 8 < packed.Length; i++)
                        {
                            coils[i] = ModbusValueConverter.TestBit(packed[i / 8], (byte)(i % 8));
                        }
                        request.SetBufferBool(coils);
                        request.SetQuantity(coils.Length);
                        break;

                    case eMBFunction.F06_Write_Single_Register:
                        request = new WriteRequest(frame.GetSlaveId(), eWriteFunction.F06_Write_Single_Register, (ushort)frame.GetWriteAddress());
                        request.Target_Datatype = registerType;
                        request.SetBuffer(frame.GetPayload());
                        // Quantity is 1 whatever the payload length.
                        request.SetQuantity(1);
                        break;

                    case eMBFunction.F16_Write_Multiple_Registers:
                        request = new WriteRequest(frame.GetSlaveId(), eWriteFunction.F16_Write_Multiple_Registers, (ushort)frame.GetWriteAddress());
                        request.Target_Datatype = registerType;
                        request.SetBuffer(frame.GetPayload());
                        request.SetQuantity(frame.GetItemCount());
                        break;

                    case eMBFunction.F23_Read_Write_Multiple_Registers:
                        request = new ReadWriteRegisterRequest(frame.GetSlaveId(), eMBFunction.F23_Read_Write_Multiple_Registers,
                            (ushort)frame.GetStartAddress(), registerType, frame.GetItemCount(), (ushort)frame.GetWriteAddress());
                        // The buffer holds the values to write; the quantity set by the
                        // constructor is the read count.
                        request.SetBuffer(frame.GetPayload());
                        break;

                    case eMBFunction.F08_Diagnostic:
                        request = new SlaveDiagnosticRequest(frame.GetSlaveId(), (ushort)frame.GetSubFunction());
                        request.SetBuffer(frame.GetPayload());
                        break;

                    default:
                        // An unsupported function still yields a request carrying exception 01
                        // with the requested function code and slave id, so the answer names the
                        // same function and slave.
                        request = new ExceptionResponse(functionCode, OperationResult.eQuality.BAD_MB_ERROR_01_ILLEGAL_FUNCTION);
                        request.SetFunction((eMBFunction)functionCode);
                        request.mSlaveID = frame.GetSlaveId();
                        break;
                }

                // Set after every branch, the exception one included, so each answer carries the
                // master's transaction id.
                request.SetTransactionId(frame.GetTransactionId());
                return request;
            }

            /// <summary>
            /// Creates the request for bytes that did not parse; the slave sends no answer to it.
            /// </summary>
            internal static ModbusRequest CreateRequestFromMaster(byte[] receivedBytes)
            {
                // Holds only the raw bytes; no slave id, function or transaction id is set.
                ExceptionResponse request = new ExceptionResponse();
                request.SetBuffer(receivedBytes);
                return request;
            }

            // The UDP listener uses these names for the same builders.
            internal static ModbusRequest CreateRequest(ModbusFrame frame, eRegisterMode mode)
            {
                return CreateRequestFromMaster(frame, mode);
            }

            internal static ModbusRequest CreateRequest(byte[] receivedBytes)
            {
                return CreateRequestFromMaster(receivedBytes);
            }
        }
    }
}
