/*
 * Turns the raw reply of a Modbus read into typed values. A ReadResult is built from a ReadRequest
 * by copying its function, address, quantity, data type, byte order, slave and request key, and it
 * starts with UNDEFINED quality; the inherited buffers and quality are filled elsewhere. GetValue
 * decodes ByteBuffer or BoolBuffer into one typed array, such as bool[], short[], float[] or a
 * single string. FetchValues returns ReadValue items that also carry the register or coil address
 * and the position inside it. Both paths decode only once Buffer is set and Quality is GOOD, and
 * each code page or culture overload ends in the same private worker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BrideNex.Core
{
    /// <summary>
    /// ergebnis einer oder mehrerer anfragen
    /// </summary>                     
    public class ReadResult : ModbusResult
    {
        /// <summary>
        /// ctor für die interne verwendung
        /// </summary>
        internal ReadResult()
            : base()
        {

        }                                            

        /// <summary>
        /// ctor für die interne verwendung
        /// </summary>
        /// <param name="e"></param>
        internal ReadResult(ReadRequest e)
            : base()
        {
            // Copies the request settings so that later decoding needs nothing from the request.
            // GetReadAddress is cast to int, and the request's Target_Datatype becomes the data
            // type that picks the decoder in getValue and fetchValues.
            SetStartBit(e.StartBit);
            SetFunction(e.Function);
            SetReadAddress((int)e.GetReadAddress());
            SetResultQuantity(e.Quantity);
            SetStartBit(e.StartBit);
            SetTag(e.Tag);
            SetDatatype(e.Target_Datatype);
            // Quality starts as UNDEFINED. Until something sets it to GOOD, GetValue returns null
            // and FetchValues returns an empty array.
            SetQuality(OperationResult.eQuality.UNDEFINED);
            SetByteOrder(e.ByteOrder);
            SlaveAddress = e.SlaveID;
            // The request's key is kept so that a caller can match this result back to the request
            // that produced it.
            SetRequestKey(e.RequestKey);
        }

        /// <summary>
        /// Offset
        /// </summary>
        internal int GetOffset()
        {
            // The offset has no field of its own and is kept in the inherited ResultLength.
            // SetOffset and any code that sets ResultLength therefore change the same value.
            return ResultLength;
        }
        /// <summary>
        /// Offset
        /// </summary>
        internal void SetOffset(int value)
        {
            // Overwrites ResultLength, so reading the length afterward returns this offset.
            ResultLength = value;
        }

        /// <summary>
        /// Request-Info welche die Anfrage identifiziert
        /// </summary>                                                              
        public string RequestKey
        {
            // The key lives in the inherited senderName field and holds whatever was last passed
            // to SetRequestKey, which the constructor fills from the request.
            get { return senderName; }
        }

        
        /// <summary>
        /// Request-Info welche die Anfrage identifiziert
        /// </summary>                                                              
        internal void SetRequestKey(string value)
        {
            senderName = value;
        }

        /// <summary>
        /// ByteOrder
        /// </summary>                                                              
        public eByteOrder ByteOrder
        {
            // Both decoders read this order on every call and pass it to ModbusValueConverter for
            // each multi-byte value.
            get { return ResultByteOrder; }
        }


        /// <summary>
        /// ByteOrder
        /// </summary>                                                              
        internal void SetByteOrder( eByteOrder value)
        {
            // The constructor sets this from the request. Changing it later changes how subsequent
            // GetValue and FetchValues calls decode the same bytes.
            ResultByteOrder = value;
        }


        /// <summary>
        /// letzte Anfrage
        /// </summary>
        public System.Array GetValue()
        {
            // Strings are decoded with the system default ANSI code page and no fallback.
            // Non-string data types ignore the code page.
            return this.getValue(Encoding.Default.CodePage, false);
        }

        /// <summary>
        /// letzte Anfrage
        /// </summary>
        public System.Array GetValue(int CodePage, bool FallBackToCurrentCodepage)
        {
            // The numeric code page is used only for STRING results; every other data type decodes
            // the same whatever value is given.
            return this.getValue(CodePage, FallBackToCurrentCodepage);
        }
        /// <summary>
        /// letzte Anfrage
        /// </summary>
        public System.Array GetValue(string CodePageName, bool FallBackToCurrentCodepage)
        {
            System.Globalization.CultureInfo culture;
            try
            {
                // The name is parsed as a culture name such as "de-DE", not as an encoding name,
                // and afterward only that culture's ANSI code page is used.
                culture = new System.Globalization.CultureInfo(CodePageName);
            }
            catch (Exception ex)
            {
                // When FallBackToCurrentCodepage is true, an unknown culture name falls back to
                // the current thread's culture; otherwise the exception goes on to the caller.
                if (FallBackToCurrentCodepage)
                {
                    culture = System.Threading.Thread.CurrentThread.CurrentCulture;
                }
                else
                {
                    throw ex;
                }
            }
            // The flag is also handed on, together with the code page, to ReadString.
            return this.getValue(culture.TextInfo.ANSICodePage, FallBackToCurrentCodepage);
        }

        /// <summary>
        /// letzte Anfrage
        /// </summary>
        public System.Array GetValue( System.Globalization.CultureInfo culture, bool FallBackToCurrentCulture)
        {
            // Only the culture's ANSI code page matters. For example, a culture whose ANSI code
            // page is 1252 decodes exactly like GetValue(1252, flag).
            return this.getValue(culture.TextInfo.ANSICodePage, FallBackToCurrentCulture);
        }

        /// <summary>
        /// letzte Anfrage
        /// </summary>
        private System.Array getValue(int CodePage, bool FallBackToCurrentCodepage)
        {
            // Returns null when there is no buffer, when Quality is not GOOD, or when the data
            // type is not listed in the first switch.
            System.Array result = null;
            int valueIndex;
            // byteIndex is the position in ByteBuffer and advances by eachLength per value. For
            // example, FLOAT with quantity 3 reads at bytes 0, 4 and 8, so the buffer must hold at
            // least 12 bytes.
            int byteIndex = 0; //-in welcher Schritten wird den buffer gelesen
            int eachLength = 0;   //-in welchen wie vielen Bytes wird das Ergebniss codiert

            if (this.Buffer == null)
            {
                return result;
            }

            // Only a GOOD reply is decoded. Any other quality yields null rather than partial
            // values.
            if (this.Quality.Equals(OperationResult.eQuality.GOOD))
            {
                if (result == null)
                {
                    // This first switch only chooses the array element type and the byte width of
                    // one value. For example, PLC_DINT maps to int[] with 4 bytes per value, and
                    // PLC_BCD16 maps to UInt16[] with 2.
                    switch (ResultDatatype)
                    {
                        case eDataType.BOOLEAN:
                            {
                                // BOOLEAN needs no width because its bits come already unpacked in
                                // BoolBuffer; this array is replaced further down.
                                result = new bool[ResultQuantity];
                                break;
                            }
                        case eDataType.BYTE:
                            {
                                eachLength = 1;
                                result = new byte[ResultQuantity];
                                break;
                            }
                        case eDataType.SHORT:
                        case eDataType.PLC_INT:
                            {
                                eachLength = 2;
                                result = new short[ResultQuantity];
                                break;
                            }
                        case eDataType.INTEGER:
                        case eDataType.PLC_DINT:
                            {
                                eachLength = 4;
                                result = new int[ResultQuantity];
                                break;
                            }
                        case eDataType.USHORT:
                        case eDataType.PLC_WORD:
                            {
                                eachLength = 2;
                                result = new UInt16[ResultQuantity];
                                break;
                            }
                        case eDataType.UINTEGER:
                        case eDataType.PLC_DWORD:
                            {
                                eachLength = 4;
                                result = new UInt32[ResultQuantity];
                                break;
                            }
                        case eDataType.FLOAT:
                            {
                                eachLength = 4;
                                result = new float[ResultQuantity];
                                break;
                            }
                        case eDataType.DOUBLE:
                            {
                                eachLength = 8;
                                result = new double[ResultQuantity];
                                break;
                            }
                        case eDataType.LONG:
                        case eDataType.PLC_LINT:
                            {
                                eachLength = 8;
                                result = new long[ResultQuantity];
                                break;
                            }
                        case eDataType.ULONG:
                        case eDataType.PLC_LWORD:
                            {
                                eachLength = 8;
                                result = new UInt64[ResultQuantity];
                                break;
                            }
                        case eDataType.PLC_BCD16:
                            {
                                eachLength = 2;
                                result = new UInt16[ResultQuantity];
                                break;
                            }
                        case eDataType.PLC_BCD32:
                            {
                                eachLength = 4;
                                result = new UInt32[ResultQuantity];
                                break;
                            }
                        case eDataType.STRING:
                            {
                                // A string is always returned as one element whatever the
                                // quantity, because the quantity is used as the byte length of
                                // that string.
                                result = new string[1];
                                break;
                            }
                    }
                }

                //-------
                if (ResultDatatype.Equals(eDataType.BOOLEAN))
                {
                    // The caller receives the BoolBuffer array itself, so its length is that of
                    // BoolBuffer rather than ResultQuantity.
                    result = BoolBuffer;
                }
                else
                {
                    // Each pass decodes one value at byteIndex and then moves on by eachLength.
                    // With quantity 0 the loop never runs, and an empty array of the chosen type
                    // is returned.
                    for (valueIndex = 0; valueIndex < ResultQuantity; byteIndex += eachLength, valueIndex++)
                    {
                        switch (ResultDatatype)
                        {
                            // BCD16 reads two bytes at byteIndex through ReadBcd16, using the
                            // result's byte order.
                            case eDataType.PLC_BCD16:
                                {
                                    //-- bei modbus kommt das so "0n1 0n2 0n3 ..."
                                    result.SetValue(ModbusValueConverter.ReadBcd16(byteIndex, ByteBuffer, ByteOrder), valueIndex);
                                    break;
                                }
                            case eDataType.PLC_BCD32:
                                {
                                    // BCD32 takes four bytes per value, so quantity 2 reads bytes
                                    // 0-3 and 4-7.
                                    result.SetValue(ModbusValueConverter.ReadBcd32(byteIndex, ByteBuffer, ByteOrder), valueIndex);
                                    break;
                                }
                            case eDataType.BYTE:
                                {
                                    //-- bei modbus bzw bei c# stimmt die reihenfolge der bits und bytes überein....
                                    result.SetValue(ByteBuffer[byteIndex], valueIndex);
                                    break;
                                }
                            case eDataType.SHORT:
                            case eDataType.PLC_INT:
                                {
                                    // Signed and unsigned variants of the same width differ only
                                    // in which converter is called. ByteOrder decides how the
                                    // bytes at byteIndex are arranged before conversion.
                                    result.SetValue(ModbusValueConverter.ReadOrderedInt16(byteIndex, ByteBuffer, ByteOrder), valueIndex);
                                    break;
                                }
                            case eDataType.INTEGER:
                            case eDataType.PLC_DINT:
                                {
                                    result.SetValue(ModbusValueConverter.ReadOrderedInt32(byteIndex, ByteBuffer, ByteOrder), valueIndex);
                                    break;
                                }
                            case eDataType.USHORT:
                            case eDataType.PLC_WORD:
                                {
                                    result.SetValue(ModbusValueConverter.ReadOrderedUInt16(byteIndex, ByteBuffer, ByteOrder), valueIndex);
                                    break;
                                }
                            case eDataType.UINTEGER:
                            case eDataType.PLC_DWORD:
                                {
                                    result.SetValue(ModbusValueConverter.ReadOrderedUInt32(byteIndex, ByteBuffer, ByteOrder), valueIndex);
                                    break;
                                }
                            case eDataType.LONG:
                            case eDataType.PLC_LINT:
                                {
                                    result.SetValue(ModbusValueConverter.ReadOrderedInt64(byteIndex, ByteBuffer, ByteOrder), valueIndex);
                                    break;
                                }
                            case eDataType.ULONG:
                            case eDataType.PLC_LWORD:
                                {
                                    result.SetValue(ModbusValueConverter.ReadOrderedUInt64(byteIndex, ByteBuffer, ByteOrder), valueIndex);
                                    break;
                                }
                            case eDataType.FLOAT:
                                {
                                    // FLOAT reads 4 bytes per value, so with quantity 2 the values
                                    // come from bytes 0-3 and 4-7.
                                    result.SetValue(ModbusValueConverter.ReadOrderedSingle(byteIndex, ByteBuffer, ByteOrder), valueIndex);
                                    break;
                                }
                            case eDataType.DOUBLE:
                                {
                                    result.SetValue(ModbusValueConverter.ReadOrderedDouble(byteIndex, ByteBuffer, ByteOrder), valueIndex);
                                    break;
                                }
                            case eDataType.STRING:
                                {
                                    // ReadString is given ResultQuantity as the length. For
                                    // example, quantity 10 turns bytes 0 to 9 into one string,
                                    // decoded with the chosen code page.
                                    result.SetValue(ModbusValueConverter.ReadString(byteIndex, ResultQuantity, ByteBuffer, CodePage, FallBackToCurrentCodepage), valueIndex);
                                    eachLength = ResultQuantity;
                                    // Setting valueIndex to the quantity ends the loop after this
                                    // single string.
                                    valueIndex = ResultQuantity; //-- abbrechen!!!
                                    break;
                                }
                            default:
                                {
                                    //-- hier sollte er nie landen.....
                                    result = null;
                                    break;
                                }
                        }
                    }
                }
            }
            return result;
        }


        /// <summary>
        /// Ergebnis werte Liste mit Wert und Adresse
        /// </summary>
        public ReadValue[] FetchValues()
        {
            // Uses the same defaults as GetValue: the system ANSI code page and no fallback.
            return this.fetchValues(Encoding.Default.CodePage, false);
        }

        /// <summary>
        /// Ergebnis werte Liste mit Wert und Adresse
        /// </summary>
        public ReadValue[] FetchValues(int CodePage, bool FallBackToCurrentCodepage)
        {
            return this.fetchValues(CodePage, FallBackToCurrentCodepage);
        }
        /// <summary>
        /// Ergebnis werte Liste mit Wert und Adresse
        /// </summary>
        public System.Array FetchValues(string CodePageName, bool FallBackToCurrentCodepage)
        {
            System.Globalization.CultureInfo culture;
            try
            {
                // Resolves the culture name exactly like the matching GetValue overload, but
                // returns the ReadValue array typed as System.Array.
                culture = new System.Globalization.CultureInfo(CodePageName);
            }
            catch (Exception ex)
            {
                if (FallBackToCurrentCodepage)
                {
                    culture = System.Threading.Thread.CurrentThread.CurrentCulture;
                }
                else
                {
                    throw ex;
                }
            }
            return this.fetchValues(culture.TextInfo.ANSICodePage, FallBackToCurrentCodepage);
        }
        /// <summary>
        /// Ergebnis werte Liste mit Wert und Adresse
        /// </summary>
        public ReadValue[] FetchValues(System.Globalization.CultureInfo culture, bool FallBackToCurrentCulture)
        {
            // Only the culture's ANSI code page is passed on, along with the fallback flag.
            return this.fetchValues(culture.TextInfo.ANSICodePage, FallBackToCurrentCulture);
        }
        /// <summary>
        /// Ergebnis werte Liste mit Wert und Adresse
        /// </summary>
        private ReadValue[] fetchValues(int CodePage, bool FallBackToCurrentCodepage)
        {
            // byteIndex is the position in ByteBuffer, addressPos is the register or coil address
            // of the current value, and addressOffset is the bit or byte position inside that
            // address.
            int byteIndex = 0;             //-- index des message buffers
            uint addressPos = 0;
            uint addressOffset = 0;
            // iOffset is the byte width of one value. It decides both how far byteIndex moves and
            // how many addresses a value spans.
            uint iOffset = 0;

            List<ReadValue> resultset = new List<ReadValue>();

            if (this.Buffer == null)
            {
                // A missing buffer gives an empty array rather than null, so callers can iterate
                // the result directly.
                return resultset.ToArray();
            }

            // A quality other than GOOD also falls through to an empty array.
            if (this.Quality.Equals(OperationResult.eQuality.GOOD))
            {
                if (resultset == null || resultset.Count == 0)
                {
                    // These widths mirror eachLength in getValue. BOOLEAN and STRING keep zero
                    // because they are walked separately or stop after one item.
                    switch (ResultDatatype)
                    {
                        case eDataType.BOOLEAN:
                            break;
                        case eDataType.BYTE:
                            iOffset = 1;
                            break;
                        case eDataType.SHORT:
                        case eDataType.PLC_INT:
                            iOffset = 2;
                            break;
                        case eDataType.USHORT:
                        case eDataType.PLC_WORD:
                            iOffset = 2;
                            break;
                        case eDataType.INTEGER:
                        case eDataType.PLC_DINT:
                            iOffset = 4;
                            break;
                        case eDataType.UINTEGER:
                        case eDataType.PLC_DWORD:
                            iOffset = 4;
                            break;
                        case eDataType.LONG:
                        case eDataType.PLC_LINT:
                            iOffset = 8;
                            break;
                        case eDataType.ULONG:
                        case eDataType.PLC_LWORD:
                            iOffset = 8;
                            break;
                        case eDataType.FLOAT:
                            iOffset = 4;
                            break;
                        case eDataType.DOUBLE:
                            iOffset = 8;
                            break;
                        case eDataType.STRING:
                            break;
                        case eDataType.PLC_BCD16:
                            iOffset = 2;
                            break;
                        case eDataType.PLC_BCD32:
                            iOffset = 4;
                            break;
                    }
                }

                //-------
                addressPos = (uint)ReadStartAddress;

                //-- dieser code ist ein dupe von der getvalue struktur....
                if (ResultDatatype.Equals(eDataType.BOOLEAN))
                {
                    bool[] val = BoolBuffer;
                    foreach (bool item in val)
                    {
                        // For coils (F01) and discrete inputs (F02), each bit is its own address.
                        // For example, 3 bits from address 5 give addresses 5, 6 and 7, all at
                        // position 0.
                        if (FunctionCode == eMBFunction.F01_Read_Coils || FunctionCode == eMBFunction.F02_Read_Discrete_Inputs)
                        {
                            //- bei den coils und discret input geht jedes bit auf eine neue adresse
                            resultset.Add(new ReadValue(item, addressPos++, 0));
                        }
                        else
                        {
                            //-  bei input / holding registers werden die bits aufgeteilt portion-weise auf die adresse verteilt
                            //-  also register-, word-, doppelwordweise. verteilung der bits darin hängt von der Address-Range ab
                            resultset.Add(new ReadValue(item, addressPos, addressOffset));
                            // For registers, the bit position counts up inside one address. In
                            // 16-bit mode, 20 bits from register 100 give positions 0-15 at
                            // address 100 and 0-3 at address 101; in 32-bit mode the move to the
                            // next address comes after position 31.
                            addressOffset++;
                            if (addressOffset > (ResultRegisterMode == eRegisterMode._32Bit ? 31 : 15))
                            {
                                addressOffset = 0;
                                addressPos++;
                            }
                        }

                    }
                }
                else if (ResultDatatype.Equals(eDataType.BYTE))
                {
                    // Bytes are numbered per address, two per register in 16-bit mode and four in
                    // 32-bit mode. For example, 5 bytes from address 10 in 16-bit mode give
                    // (10,0), (10,1), (11,0), (11,1), (12,0).
                    for (int i = 0; i < ResultQuantity; i++)
                    {
                        //-- bei modbus bzw bei c# stimmt die reihenfolge der bits und bytes überein....
                        resultset.Add(new ReadValue(ByteBuffer[byteIndex], addressPos, addressOffset));
                        addressOffset++;
                        byteIndex++;
                        //- wenn die maximale anzahl von bits pro address durchegearbeitet sind wird zur nächsten 
                        //- adresse transferiert
                        if (addressOffset > (ResultRegisterMode == eRegisterMode._32Bit ? 3 : 1))  //- hier zählt es byteweise los
                        {
                            addressOffset = 0;
                            addressPos++;
                        }
                    }
                }
                else
                {
                    // Each value here has the byte size given by iOffset. Its position is the
                    // byte index modulo the register width in bytes.
                    for (int i = 0; i < ResultQuantity; i++)
                    {
                        // Every case reports the position as byteIndex modulo the register width
                        // in bytes, which is 2, or 4 in 32-bit mode.
                        switch (ResultDatatype)
                        {
                            case eDataType.BYTE:
                                {
                                    resultset.Add(new ReadValue(ByteBuffer[byteIndex], addressPos, (uint)(byteIndex % (ResultRegisterMode == eRegisterMode._32Bit ? 4 : 2))));
                                    break;
                                }
                            case eDataType.SHORT:
                            case eDataType.PLC_INT:
                                {
                                    // A 16-bit value read in 16-bit mode always lands at position
                                    // 0. Three SHORTs from address 20 give addresses 20, 21 and
                                    // 22.
                                    resultset.Add(new ReadValue(ModbusValueConverter.ReadOrderedInt16(byteIndex, ByteBuffer, ByteOrder), addressPos, (uint)(byteIndex % (ResultRegisterMode == eRegisterMode._32Bit ? 4 : 2))));
                                    break;
                                }
                            case eDataType.USHORT:
                            case eDataType.PLC_WORD:
                                {
                                    resultset.Add(new ReadValue(ModbusValueConverter.ReadOrderedUInt16(byteIndex, ByteBuffer, ByteOrder), addressPos, (uint)(byteIndex % (ResultRegisterMode == eRegisterMode._32Bit ? 4 : 2))));
                                    break;
                                }
                            case eDataType.INTEGER:
                            case eDataType.PLC_DINT:
                                {
                                    resultset.Add(new ReadValue(ModbusValueConverter.ReadOrderedInt32(byteIndex, ByteBuffer, ByteOrder), addressPos, (uint)(byteIndex % (ResultRegisterMode == eRegisterMode._32Bit ? 4 : 2))));
                                    break;
                                }
                            case eDataType.UINTEGER:
                            case eDataType.PLC_DWORD:
                                {
                                    resultset.Add(new ReadValue(ModbusValueConverter.ReadOrderedUInt32(byteIndex, ByteBuffer, ByteOrder), addressPos, (uint)(byteIndex % (ResultRegisterMode == eRegisterMode._32Bit ? 4 : 2))));
                                    break;
                                }
                            case eDataType.LONG:
                            case eDataType.PLC_LINT:
                                {
                                    resultset.Add(new ReadValue(ModbusValueConverter.ReadOrderedInt64(byteIndex, ByteBuffer, ByteOrder), addressPos, (uint)(byteIndex % (ResultRegisterMode == eRegisterMode._32Bit ? 4 : 2))));
                                    break;
                                }
                            case eDataType.ULONG:
                            case eDataType.PLC_LWORD:
                                {
                                    resultset.Add(new ReadValue(ModbusValueConverter.ReadOrderedUInt64(byteIndex, ByteBuffer, ByteOrder), addressPos, (uint)(byteIndex % (ResultRegisterMode == eRegisterMode._32Bit ? 4 : 2))));
                                    break;
                                }
                            case eDataType.FLOAT:
                                {
                                    // In 16-bit mode, FLOATs at byteIndex 0, 4 and 8 sit at
                                    // position 0 of addresses start, start+2 and start+4, since 4
                                    // bytes span two registers.
                                    resultset.Add(new ReadValue(ModbusValueConverter.ReadOrderedSingle(byteIndex, ByteBuffer, ByteOrder), addressPos, (uint)(byteIndex % (ResultRegisterMode == eRegisterMode._32Bit ? 4 : 2))));
                                    break;
                                }
                            case eDataType.DOUBLE:
                                {
                                    resultset.Add(new ReadValue(ModbusValueConverter.ReadOrderedDouble(byteIndex, ByteBuffer, ByteOrder), addressPos, (uint)(byteIndex % (ResultRegisterMode == eRegisterMode._32Bit ? 4 : 2))));
                                    break;
                                }
                            case eDataType.STRING:
                                {
                                    // The whole string is reported as one item at the start
                                    // address and holds ResultQuantity bytes.
                                    resultset.Add(new ReadValue(ModbusValueConverter.ReadString(byteIndex, this.ResultQuantity, ByteBuffer, CodePage, FallBackToCurrentCodepage), addressPos,
                                                                                        (uint)(byteIndex % (ResultRegisterMode == eRegisterMode._32Bit ? 4 : 2))));

                                    iOffset = (uint)this.ResultQuantity;
                                    // Setting i to the quantity ends the loop after this single
                                    // string.
                                    i = ResultQuantity; //-- abbrechen!!!
                                    break;
                                }
                            case eDataType.PLC_BCD16:
                                {
                                    resultset.Add(new ReadValue(ModbusValueConverter.ReadBcd16(byteIndex, ByteBuffer, ByteOrder), addressPos, (uint)(byteIndex % (ResultRegisterMode == eRegisterMode._32Bit ? 4 : 2))));
                                    break;
                                }
                            case eDataType.PLC_BCD32:
                                {
                                    resultset.Add(new ReadValue(ModbusValueConverter.ReadBcd32(byteIndex, ByteBuffer, ByteOrder), addressPos, (uint)(byteIndex % (ResultRegisterMode == eRegisterMode._32Bit ? 4 : 2))));
                                    break;
                                }
                            default:
                                {
                                    //-- hier sollte er nie landen.....
                                    resultset = null;
                                    break;
                                }
                        }
                        // After each value, the address moves by iOffset divided by the register
                        // width and byteIndex moves by iOffset. With DOUBLE in 32-bit mode that is
                        // 8/4 = 2 addresses and 8 bytes per value.
                        addressPos += iOffset / (uint)(ResultRegisterMode == eRegisterMode._32Bit ? 4 : 2);
                        byteIndex += (int)iOffset;
                    }
                }
            }
            return resultset.ToArray();
        }   //-- methode
    }

    /// <summary>
    /// ein "einzelwert" auf der speicheradresse und der position in der adresse
    /// </summary>
    public class ReadValue
    {
        /// <summary>
        /// Address, position and value are set once by the constructor; no member writes these
        /// fields again.
        /// </summary>
        uint _address;
        uint _addressPosition;
        object _valueObject;

        /// <summary>
        /// Only code in this assembly creates items. fetchValues passes the decoded value, its
        /// address and the bit or byte position inside that address.
        /// </summary>
        internal ReadValue(object value, uint address, uint addressPosition)
        {
            _valueObject = value;
            _address = address;
            _addressPosition = addressPosition;
        }

        /// <summary>
        /// gelesener Wert 
        /// </summary>                                             
        public object Value
        {
            get { return _valueObject; }
        }

        /// <summary>
        /// Speicherstelle
        /// </summary>                                             
        public uint Address
        {
            get { return _address; }
        }
        /// <summary>
        /// Wortposition innerhalb der Adresses (meist 16 oder 32)
        /// </summary>                                             
        public uint AddressPosition
        {
            // Holds a bit index (0-15, or 0-31 in 32-bit mode) for BOOLEAN values read from
            // registers, a byte index for other register reads, and 0 for coils and discrete
            // inputs.
            get { return _addressPosition; }
        }

        public override string ToString()
        {
            // Formats with the invariant culture, so a float such as 1.5 prints as "1.5" whatever
            // the thread culture. A null value gives an empty string.
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", this._valueObject);
        }
    }
}
