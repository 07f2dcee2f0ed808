using System;
using System.Text;
using System.Globalization;
using BrideNex.Core;

namespace BrideNex.Core
{
    /// <summary>
    /// A class containining all information to generate and execute a request to read a single value or a blcok of data from a PLC or another Modbus TCP device.
    /// </summary>
    [System.Serializable()]
    public class ReadRequest : ModbusRequest
    {

        /// <summary>Initializes an object, which can be uses as a request to read data from a PLC or another Modbus TCP device at a specific address and for a specific number of values.</summary>
        internal ReadRequest()
            : base()
        {
        }

        /// <summary>Internal constructor</summary>
        internal ReadRequest(int slaveId, eReadFunction function, ushort readAddress, eDataType datatype)
            : base()
        {
            // Function is set first because the coil/discrete check below depends on it.
            this.SetFunction((eMBFunction)function);
            this.ReadAddress = readAddress;
            this.StartBit = 0;
            this.Target_Datatype = datatype;
            this.SetQuantity(0);
            mSlaveID = slaveId;

            // Coil and discrete-input reads always return bits, so the given datatype is replaced
            // with BOOLEAN and the start bit is reset.
            if ((function == eReadFunction.F01_Read_Coils) || (function == eReadFunction.F02_Read_Discrete_Inputs))
            {
                this.Target_Datatype = eDataType.BOOLEAN;
                this.StartBit = 0;
            }
        }
        /// <summary>Initializes an object, which can be uses as a request to read data from a PLC or another Modbus TCP device at a specific address and for a specific number of values.</summary>
        internal ReadRequest(int slaveId, eReadFunction function, ushort readAddress, eDataType datatype, int quantity)
            : base()
        {
            this.SetFunction((eMBFunction)function);
            this.ReadAddress = readAddress;
            this.StartBit = 0;
            this.Target_Datatype = datatype;
            this.SetQuantity(quantity);
            mSlaveID = slaveId;

            if ((function == eReadFunction.F01_Read_Coils) || (function == eReadFunction.F02_Read_Discrete_Inputs))
            {
                this.Target_Datatype = eDataType.BOOLEAN;
                this.StartBit = 0;
            }

        }
        /// <summary>Initializes an object, which can be uses as a request to read data from a PLC or another Modbus TCP device at a specific address and for a specific number of values.</summary>
        internal ReadRequest(int slaveId, eMBFunction function, ushort readAddress, eDataType datatype, int quantity, byte startBit)
            : base()
        {
            this.SetFunction(function);
            this.ReadAddress = readAddress;
            // The start bit given here is kept only for register functions; the check below sets
            // it to 0 for coils and discrete inputs.
            this.StartBit = startBit;
            this.Target_Datatype = datatype;
            this.SetQuantity(quantity);
            mSlaveID = slaveId;

            // The function is cast to eReadFunction only for comparison; this relies on the two
            // enums sharing numbers.
            if (((eReadFunction)function == eReadFunction.F01_Read_Coils) || ((eReadFunction)function == eReadFunction.F02_Read_Discrete_Inputs))
            {
                this.Target_Datatype = eDataType.BOOLEAN;
                this.StartBit = 0;
            }
        }

        /// <summary>Internal Method</summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            // The request key is placed first so log lines can be matched to their results; an
            // empty key is left out.
            if (!string.IsNullOrEmpty(this.mRequestKey))
            {
                builder.Append(this.mRequestKey);
                builder.Append("; ");
            }
            builder.Append("Read [");
            builder.Append((this.mQuantity).ToString());
            builder.Append(' ');
            builder.Append(this.mTarget_Datatype.ToString());
            builder.Append("(s)] from ");
            switch ((eReadFunction)this.Function)
            {
                case eReadFunction.F01_Read_Coils:
                    builder.Append("coils");
                    break;

                case eReadFunction.F02_Read_Discrete_Inputs:
                    builder.Append("discrete inputs");
                    break;

                case eReadFunction.F03_Read_Holding_Registers:
                    builder.Append("holding registers");
                    break;

                case eReadFunction.F04_Read_Input_Register:
                    builder.Append("input registers");
                    break;

                // Any function that is not one of the four reads is labelled "input register".
                default:
                    builder.Append("input register");
                    break;
            }
            builder.Append(" at [");
            builder.Append((this.mReadAddress).ToString());
            builder.Append("] at Slave#");
            builder.Append(this.SlaveID.ToString());
            return builder.ToString();
        }

        /// <summary>This key can be used by the application developer to populate it with an unique adresse for the request. The result of this requesst will contain the exact same string for this request. Along the lines of this property, it is relatively easy to identify this specific result as an answer to the specific request made earlier.</summary>
        public string RequestKey
        {
            get
            {
                return this.mRequestKey;
            }
            set
            {
                this.mRequestKey = value;
            }
        }

        /// <summary>First Holding-Register, Input, Coil or Discrete Input to read from the PLC or a Modbus TCP device.</summary>
        public ushort ReadAddress
        {
            get
            {
                return this.mReadAddress;
            }
            set
            {
                this.mReadAddress = value;
            }
        }

        /// <summary>Internal</summary>
        internal int GetRegisterCount()
        {
            // The register count depends on the datatype as well as Quantity, since one value can
            // span several registers.
            return ModbusValueConverter.ToRegisterCount(this.mTarget_Datatype, this.Quantity);
        }

        /// <summary>Internal</summary>
        internal ReadRequest Clone()
        {
            // The constructor sets most fields again below. This matters because it resets
            // StartBit to 0 for coils and discrete inputs, and the later assignments copy the
            // source's values back.
            ReadRequest result = new ReadRequest(SlaveID, Function, ReadAddress, Target_Datatype, Quantity, StartBit);
            result.ByteOrder = ByteOrder;
            result.SetFunction(Function);
            result.SetBit(IsBit());
            result.SetIdentifier(GetIdentifier());
            result.SetQuantity(Quantity);
            result.ReadAddress = ReadAddress;
            result.RequestKey = RequestKey;
            // Goes through the range-checking setter, so a SlaveID outside 0-247 throws here.
            result.SlaveID = SlaveID;
            result.StartBit = StartBit;
            result.Tag = Tag;
            result.Target_Datatype = Target_Datatype;
            result.SetTransactionId(GetTransactionId());
            result.SetUserFunction(GetUserFunction());
            // The same user data array is shared with the clone, not copied.
            result.SetUserRequestData(GetUserRequestData());
            return result;
        }

    }
}
