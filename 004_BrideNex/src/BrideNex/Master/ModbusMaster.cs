namespace BrideNex.Master
{
    // The usings sit inside the namespace so that the public BrideNex.Core types win over the
    // library's internal types of the same name in the global namespace.
    using System;
    using BrideNex.Core;
    using BrideNex.DataAdapter;

    /// <summary>
    /// Modbus master: sends read and write requests through its connector and returns their
    /// results. Every call first connects through the connector, which checks the licence set by
    /// SetUser and SetSerial; an unlicensed call returns BAD_LICENSE_ERROR and opens no port.
    /// </summary>
    public class ModbusMaster : IDisposable
    {
        #region Private Fields

        private ModbusConnector _Connector;
        /// <summary>
        /// Transaction id of the last TCP request; BuildRequest advances it before each send.
        /// </summary>
        private int _TransactionId;
        private const eRegisterMode _RegisterMode = eRegisterMode._16Bit;

        #endregion Private Fields

        #region Public Methods

        /// <summary>Licence user; shared by every master and slave in the process.</summary>
        public void SetUser(string User)
        {
            LicenseState.SetLicenseCode(User);
        }

        /// <summary>Licence serial; shared by every master and slave in the process.</summary>
        public void SetSerial(string Serial)
        {
            LicenseState.SetLicenseKey(Serial);
        }

        /// <summary>True when SetUser and SetSerial gave a valid licence, the check every connect makes.</summary>
        public bool IsLicensed
        {
            get { return LicenseState.IsLicenseValid(); }
        }

        /// <summary>
        /// Talks Modbus TCP to the given host and port from now on; the previous connector is closed.
        /// </summary>
        public void SetConnector_TCP(string Host, int Port)
        {
            lock (this)
            {
                if (_Connector != null)
                {
                    _Connector.Dispose();
                }
                _Connector = new ModbusConnectorTCP(Host, Port);
            }
        }

        /// <summary>
        /// Reads the request's values; the result's quality tells success, an error of the
        /// connection or the device's exception code.
        /// </summary>
        public ReadResult Read(ReadRequest Request)
        {
            if (Request == null)
            {
                ReadResult empty = new ReadResult();
                empty.SetQualityAndLog(OperationResult.eQuality.BAD_NO_REQUEST_DATA_IN_CALL);
                return empty;
            }
            ReadResult result = ResultFactories.ReadResultFactory.Create(Request, _RegisterMode);
            lock (this)
            {
                if (Connect(result))
                {
                    lock (_Connector.syncLock)
                    {
                        ExecuteRead(Request, result);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Writes coils (F05/F15) or holding registers (F06/F16); Auto_Write_* picks the single or
        /// the multiple form from the number of values.
        /// </summary>
        public WriteResult Write(WriteRequest Request)
        {
            WriteResult result = ResultFactories.WriteResultFactory.Create(Request, _RegisterMode);
            lock (this)
            {
                if (Connect(result))
                {
                    lock (_Connector.syncLock)
                    {
                        ExecuteWrite(Request, result);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Mask write (F22): register = (register AND AND_Mask) OR (OR_Mask AND NOT AND_Mask); this
        /// sets or clears single bits of a holding register.
        /// </summary>
        public MaskWriteRegisterResult Write(MaskWriteRegisterRequest Request)
        {
            MaskWriteRegisterResult result = new MaskWriteRegisterResult(Request);
            lock (this)
            {
                if (Connect(result))
                {
                    lock (_Connector.syncLock)
                    {
                        ExecuteMaskWrite(Request, result);
                    }
                }
            }
            return result;
        }

        /// <summary>Closes the connection.</summary>
        public void Dispose()
        {
            lock (this)
            {
                if (_Connector != null)
                {
                    _Connector.Dispose();
                }
            }
        }

        #endregion Public Methods

        #region Internal Methods

        /// <summary>
        /// The read transaction after the connect: request frame, send, receive, checks, values.
        /// </summary>
        internal void ExecuteRead(ReadRequest Request, ReadResult Result)
        {
            ModbusFrame frame = NewFrame(Request.SlaveID, Request.Function);
            frame.SetStartAddress(Request.ReadAddress);
            bool bitsInRegisters = IsBitsInRegisters(Request);
            if (bitsInRegisters)
            {
                // The registers holding bits StartBit to StartBit+Quantity-1.
                frame.SetItemCount(ModbusValueConverter.ToRegisterCount(eDataType.BYTE, ModbusValueConverter.CountBytesForBits(Request.StartBit, Request.Quantity)));
            }
            else
            {
                frame.SetItemCount(Request.GetRegisterCount());
            }
            int registers = frame.GetItemCount();
            if (!Transact(frame, Result))
            {
                return;
            }
            byte[] data = frame.GetPayload();
            if (Request.Function == eMBFunction.F01_Read_Coils || Request.Function == eMBFunction.F02_Read_Discrete_Inputs)
            {
                if (data.Length < ModbusValueConverter.CountBytesForBits(0, Request.Quantity))
                {
                    Result.SetQualityAndLog(OperationResult.eQuality.BAD_WRONG_QUANTITY_IN_ANSWER);
                    return;
                }
                bool[] bits = new bool[Request.Quantity];
                for (int i = 0; i < bits.Length; i++)
                {
                    bits[i] = ModbusValueConverter.TestBit(data[i / 8], (byte)(i % 8));
                }
                Result.SetBuffer(bits);
            }
            else if (data.Length < registers * 2)
            {
                Result.SetQualityAndLog(OperationResult.eQuality.BAD_WRONG_QUANTITY_IN_ANSWER);
                return;
            }
            else if (bitsInRegisters)
            {
                // Bit n is bit n % 16 of register n / 16, bit 0 the least significant one.
                bool[] bits = new bool[Request.Quantity];
                for (int i = 0; i < bits.Length; i++)
                {
                    int bit = Request.StartBit + i;
                    ushort register = ModbusValueConverter.ReadOrderedUInt16(2 * (bit / 16), data, Request.ByteOrder);
                    bits[i] = (register & (1 << (bit % 16))) != 0;
                }
                Result.SetBuffer(bits);
            }
            else
            {
                Result.SetBuffer(data);
            }
            Result.SetQualityAndLog(OperationResult.eQuality.GOOD);
        }

        /// <summary>The write transaction after the connect.</summary>
        internal void ExecuteWrite(WriteRequest Request, WriteResult Result)
        {
            eMBFunction function = Request.Function;
            bool[] coils = Request.GetBufferBool();
            byte[] registers = Request.GetBuffer();
            if (function == eMBFunction.Auto_Write_Coils)
            {
                function = coils.Length == 1 ? eMBFunction.F05_Write_Single_Coil : eMBFunction.F15_Write_Multiple_Coils;
            }
            else if (function == eMBFunction.Auto_Write_Register)
            {
                function = registers.Length == 2 ? eMBFunction.F06_Write_Single_Register : eMBFunction.F16_Write_Multiple_Registers;
            }
            ModbusFrame frame = NewFrame(Request.SlaveID, function);
            frame.SetWriteAddress(Request.GetWriteAddress());
            switch (function)
            {
                case eMBFunction.F05_Write_Single_Coil:
                    frame.SetPayload(new byte[] { (byte)(coils[0] ? 0xFF : 0x00), 0x00 });
                    break;
                case eMBFunction.F15_Write_Multiple_Coils:
                    byte[] packed = new byte[ModbusValueConverter.CountBytesForBits(0, coils.Length)];
                    for (int i = 0; i < coils.Length; i++)
                    {
                        if (coils[i])
                        {
                            packed[i / 8] = ModbusValueConverter.SetBit(packed[i / 8], i % 8);
                        }
                    }
                    frame.SetItemCount(coils.Length);
                    frame.SetPayload(packed);
                    break;
                default:
                    // F06 and F16 send the register bytes as they are in the request.
                    frame.SetPayload(registers);
                    break;
            }
            if (Transact(frame, Result))
            {
                Result.SetQualityAndLog(OperationResult.eQuality.GOOD);
            }
        }

        /// <summary>The mask write transaction after the connect.</summary>
        internal void ExecuteMaskWrite(MaskWriteRegisterRequest Request, MaskWriteRegisterResult Result)
        {
            ModbusFrame frame = NewFrame(Request.SlaveID, eMBFunction.F22_Mask_Write_Register);
            frame.SetWriteAddress(Request.WriteAddress);
            frame.SetPayload(new byte[] {
                (byte)(Request.AND_Mask >> 8), (byte)Request.AND_Mask,
                (byte)(Request.OR_Mask >> 8), (byte)Request.OR_Mask });
            if (Transact(frame, Result))
            {
                Result.SetQualityAndLog(OperationResult.eQuality.GOOD);
            }
        }

        #endregion Internal Methods

        #region Private Methods

        /// <summary>
        /// Connects through the connector (this checks the licence when the connector is not open
        /// yet); on failure the result gets the connect quality and its cause.
        /// </summary>
        private bool Connect(OperationResult Result)
        {
            if (_Connector == null)
            {
                Result.SetQualityAndLog(OperationResult.eQuality.BAD_DEVICE_IS_NOT_CONNECTED);
                return false;
            }
            ConnectResult connect = _Connector.Connect();
            if (!connect.Quality.Equals(OperationResult.eQuality.GOOD))
            {
                Result.SetQualityAndLog(connect.Quality);
                Result.SetInnerException(connect.InnerException);
                foreach (LogEntry entry in connect.GetDiagnosticLog())
                {
                    Result.Diagnostics.Add(entry);
                }
                return false;
            }
            return true;
        }

        private ModbusFrame NewFrame(int SlaveID, eMBFunction Function)
        {
            ModbusFrame frame = new ModbusFrame(_Connector.TypeOfCommunication, _RegisterMode);
            frame.SetSlaveId(SlaveID);
            frame.SetFunctionCode((int)Function);
            return frame;
        }

        /// <summary>
        /// Builds the frame, sends it, receives and parses the reply into the same frame, and
        /// checks transaction id, unit id and function code. False (with the quality set) on a
        /// transport error, a wrong reply or an exception reply.
        /// </summary>
        private bool Transact(ModbusFrame Frame, OperationResult Result)
        {
            int function = Frame.GetFunctionCode();
            int slaveId = Frame.GetSlaveId();
            Frame.BuildRequest(ref _TransactionId);
            int transactionId = Frame.GetTransactionId();
            _Connector.DiscardBuffers();
            TransactionResult sent = _Connector.SendRequest(Frame.GetPayload());
            AddLog(Result, sent);
            if (sent.GetQualityCode() != 0)
            {
                Result.SetQualityFromCode(sent.GetQualityCode());
                return false;
            }
            TransactionResult received = _Connector.ReceiveResponse(null);
            AddLog(Result, received);
            if (received.GetQualityCode() != 0)
            {
                Result.SetQualityFromCode(received.GetQualityCode());
                return false;
            }
            if (!Frame.TryParseFrame(received.receivedFrame))
            {
                Result.SetQualityAndLog(OperationResult.eQuality.BAD_INVALID_DATA_IN_RESPONSE);
                return false;
            }
            if (Frame.GetTransactionId() != transactionId)
            {
                Result.SetQualityAndLog(OperationResult.eQuality.BAD_WRONG_TRANSACTIONID_IN_ANSWER);
                return false;
            }
            if (Frame.GetSlaveId() != slaveId)
            {
                Result.SetQualityAndLog(OperationResult.eQuality.BAD_WRONG_BUS_IDENTIFIER_IN_ANSWER);
                return false;
            }
            if (Frame.GetFunctionCode() == (function | 0x80))
            {
                // Exception reply: its code (1 = illegal function, 2 = illegal address, ...) is the
                // quality.
                byte[] payload = Frame.GetPayload();
                Result.SetQualityFromCode(payload.Length > 0 ? payload[0] : (int)OperationResult.eQuality.BAD_NO_DATA_IN_ANSWER_AVAILABLE);
                return false;
            }
            if (Frame.GetFunctionCode() != function)
            {
                Result.SetQualityAndLog(OperationResult.eQuality.BAD_WRONG_FUNCTIONCODE_IN_ANSWER);
                return false;
            }
            if (Result is ModbusResult)
            {
                ((ModbusResult)Result).SetTransactionId(transactionId);
            }
            return true;
        }

        private static void AddLog(OperationResult Result, TransactionResult Transaction)
        {
            foreach (LogEntry entry in Transaction.logEntries)
            {
                Result.Diagnostics.Add(entry);
            }
        }

        /// <summary>
        /// A BOOLEAN read from holding or input registers returns single bits of the registers.
        /// </summary>
        private static bool IsBitsInRegisters(ReadRequest Request)
        {
            return Request.Target_Datatype == eDataType.BOOLEAN &&
                (Request.Function == eMBFunction.F03_Read_Holding_Registers || Request.Function == eMBFunction.F04_Read_Input_Register);
        }

        #endregion Private Methods
    }
}
