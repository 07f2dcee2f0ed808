/*
 * Defines the shared enumerations of the core library: Modbus function codes and narrower subsets
 * for read, write, operation, mask-write and read-write calls, data type tags for PLC and .NET
 * values, CANopen object types, and connection, transport and serial line settings. The subset
 * enums take their values straight from eMBFunction, and the two data type enums take theirs from
 * eDataType, so a cast through the underlying int carries the same code between them. Members
 * without explicit numbers follow declaration order, so reordering them changes their stored
 * values.
 */
using System;

namespace BrideNex.Core
{
    /// <summary>
    /// The negative entries and UserFunction lie outside 0 to 255, so none of them can equal any of
    /// the byte-sized codes listed above.
    /// </summary>
    public enum eMBFunction
    {
        F01_Read_Coils = 0x01,
        F02_Read_Discrete_Inputs = 0x02,
        F03_Read_Holding_Registers = 0x03,
        F04_Read_Input_Register = 0x04,
        F05_Write_Single_Coil = 0x05,
        F06_Write_Single_Register = 0x06,
        F07_Read_Exception_status = 0x07,
        F08_Diagnostic = 0x08,
        F09_Program_host_485 = 0x09,
        F10_Program_remote_485 = 0x0A,
        F11_Get_Com_event_counter = 0x0B,
        F12_Get_Com_Event_Log = 0x0C,
        F13_Program_controller = 0x0D,
        F14_Detect_controller = 0x0E,
        F15_Write_Multiple_Coils = 0x0F,
        F16_Write_Multiple_Registers = 0x10,
        F17_Report_Server_ID = 0x11,
        F22_Mask_Write_Register = 0x16,
        F23_Read_Write_Multiple_Registers = 0x17,
        F43_CANopen_Encapsulated_Transport = 0x2B,
        Auto_Write_Register = -1,
        Auto_Write_Coils = -2,
        UserFunction = 9999

    }

    public enum eReadFunction
    {
        /// <summary>
        /// Casting an eReadFunction to eMBFunction yields the matching member, for example
        /// F03_Read_Holding_Registers gives 0x03. Casting a general code that is not listed here
        /// gives an unnamed value, not an error.
        /// </summary>
        F01_Read_Coils = eMBFunction.F01_Read_Coils,
        F02_Read_Discrete_Inputs = eMBFunction.F02_Read_Discrete_Inputs,
        F03_Read_Holding_Registers = eMBFunction.F03_Read_Holding_Registers,
        F04_Read_Input_Register = eMBFunction.F04_Read_Input_Register
    }

    public enum eWriteFunction
    {
        F05_Write_Single_Coil = eMBFunction.F05_Write_Single_Coil,
        F06_Write_Single_Register = eMBFunction.F06_Write_Single_Register,
        F15_Write_Multiple_Coils = eMBFunction.F15_Write_Multiple_Coils,
        F16_Write_Multiple_Registers = eMBFunction.F16_Write_Multiple_Registers,
        Auto_Write_Register = eMBFunction.Auto_Write_Register,
        Auto_Write_Coils = eMBFunction.Auto_Write_Coils
    }

    public enum eOperationFunction
    {
        F07_Read_Exception_status = eMBFunction.F07_Read_Exception_status,
        F08_Diagnostic = eMBFunction.F08_Diagnostic,
        F11_Get_Com_event_counter = eMBFunction.F11_Get_Com_event_counter,
        F12_Get_Com_Event_Log = eMBFunction.F12_Get_Com_Event_Log,
        F17_Report_Server_ID = eMBFunction.F17_Report_Server_ID,
        UserFunction = eMBFunction.UserFunction
    }

    public enum eReadWriteFunction
    {
        F23_Read_Write_Multiple_Registers = eMBFunction.F23_Read_Write_Multiple_Registers,
    }

    public enum eMaskWriteRegisterFunction
    {
        F22_Mask_Write_Register = eMBFunction.F22_Mask_Write_Register
    }

    public enum eConnectionState
    {
        /// <summary>
        /// With no explicit numbers, closed is 0 and openingmaintained is 6, so inserting a member
        /// shifts every later value.
        /// </summary>
        closed,
        closing,
        connecting,
        connected,
        opening,
        open,
        openingmaintained
    }
    
    /// <summary>
    /// Byte order for datatype double, long, ulong
    /// </summary>
    public enum eByteOrder
    {
        /// <summary>
        /// 'AB'+'CD'
        /// </summary>
        AB_CD,
        /// <summary>
        /// 'CD'+'AB'
        /// </summary>
        CD_AB,
        /// <summary>
        /// 'BA'+'DC'
        /// </summary>
        BA_DC,
        /// <summary>
        /// 'DC'+'BA'
        /// </summary>
        DC_BA
    }

    public enum eDataType
    {
        /// <summary>
        /// Values 0 to 10 are shared with eNETDataType, and 0, 1 and 11 to 18 with ePLCDataType, so
        /// either of those types casts to this one without loss.
        /// </summary>
        BOOLEAN = 0,
        BYTE = 1,
        SHORT = 2,
        USHORT = 3,
        INTEGER = 4,
        UINTEGER = 5,
        LONG = 6,
        ULONG = 7,
        FLOAT = 8,
        DOUBLE = 9,
        STRING = 10,
        PLC_INT = 11,
        PLC_DINT = 12,
        PLC_LINT = 13,
        PLC_WORD = 14,
        PLC_DWORD = 15,
        PLC_LWORD = 16,
        PLC_BCD16 = 17,
        PLC_BCD32 = 18
    }


    /// <summary>
    /// DataType of the PLC Variables
    /// </summary>
    public enum ePLCDataType
    {
        BOOLEAN = eDataType.BOOLEAN,
        BYTE = eDataType.BYTE,
        /// <summary>
        /// Casting INT (11) to eNETDataType gives a value with no named member there, because
        /// BOOLEAN and BYTE are the only members both subsets share.
        /// </summary>
        INT = eDataType.PLC_INT,
        DINT = eDataType.PLC_DINT,
        LINT = eDataType.PLC_LINT,
        WORD = eDataType.PLC_WORD,
        DWORD = eDataType.PLC_DWORD,
        LWORD = eDataType.PLC_LWORD,
        BCD16 = eDataType.PLC_BCD16,
        BCD32 = eDataType.PLC_BCD32
    }


    /// <summary>
    /// DataType of the .Net Variables
    /// </summary>
    public enum eNETDataType
    {
        BOOLEAN = eDataType.BOOLEAN,
        BYTE = eDataType.BYTE,
        SHORT = eDataType.SHORT,
        USHORT = eDataType.USHORT,
        INTEGER = eDataType.INTEGER,
        UINTEGER = eDataType.UINTEGER,
        LONG = eDataType.LONG,
        ULONG = eDataType.ULONG,
        FLOAT = eDataType.FLOAT,
        DOUBLE = eDataType.DOUBLE,
        STRING = eDataType.STRING
    }

    public enum eCANopenAccessFlag
    {
        read = 0,
        write = 1
    }

    public enum eCANopenDataTypes
    {
        /// <summary>
        /// The high nibble marks the family: 0x0 is unsigned, 0x1 is signed and 0x2 is real. Within
        /// the integer families the low nibble is the byte width minus one, so unsigned32 is 0x03
        /// for four bytes.
        /// </summary>
        unsigned8 = 0x00,
        unsigned16 = 0x01,
        unsigned24 = 0x02,
        unsigned32 = 0x03,
        unsigned40 = 0x04,
        unsigned48 = 0x05,
        unsigned56 = 0x06,
        unsigned64 = 0x07,
        integer8 = 0x10,
        integer16 = 0x11,
        integer24 = 0x12,
        integer32 = 0x13,
        integer40 = 0x14,
        integer48 = 0x15,
        integer56 = 0x16,
        integer64 = 0x17,
        real32 = 0x20,
        real64 = 0x21,
        boolean = 0x30,
        time_of_day = 0x40,
        visible_string = 0x50,
        domain = 0x60
    }

    public enum eLogLevel
    {
        Information,
        Error
    }

    public enum eDataStoreEventActivator
    {
        Modbus,
        Directly
    }

    public enum eTypeOfCommunication
    {
        TCP,
        UDP,
        RTU,
        ASCII,
        // Names the frame codec uses for its two layouts: MBTCP/MBUDP for the TCP header,
        // Serial for the ASCII framing beside RTU.
        MBTCP = TCP,
        /// <summary>
        /// Aliases share numbers with the originals, so MBUDP == UDP and Serial == ASCII. ToString
        /// on such a value may return either name, and a switch cannot list an original and its
        /// alias as separate cases.
        /// </summary>
        MBUDP = UDP,
        Serial = ASCII
    }

    public enum eBaudrate
    {
        /// <summary>
        /// Each value equals its bit rate, so (int)eBaudrate.b19200 is 19200 and can be used
        /// wherever a numeric rate is expected.
        /// </summary>
        b300 = 300,
        b600 = 600,
        b1200 = 1200,
        b1800 = 1800,
        b2400 = 2400,
        b4800 = 4800,
        b7200 = 7200,
        b9600 = 9600,
        b14400 = 14400,
        b19200 = 19200,
        b38400 = 38400,
        b57600 = 57600,
        b115200 = 115200,
        b230400 = 230400,
        b460800 = 460800,
        b921600 = 921600
    }

    public enum eDataBits
    {
        DataBits5 = 5,
        DataBits6 = 6,
        DataBits7 = 7,
        DataBits8 = 8,
    }

    public enum eModbusRegion
    {
        /// <summary>
        /// Implicit values 0 to 3, unrelated to the Modbus function code numbers.
        /// </summary>
        HoldingRegister,
        InputRegister,
        Coil,
        Input
    }

    public enum eNetworkAddressFamily
    {
        Automatic,
        IPv4_Only,
        IPv6_Only
    }

    public enum eRegisterMode
    {
        /// <summary>
        /// The names start with an underscore because a C# identifier cannot begin with a digit;
        /// _16Bit is 0 and _32Bit is 1.
        /// </summary>
        _16Bit,
        _32Bit
    }
}
