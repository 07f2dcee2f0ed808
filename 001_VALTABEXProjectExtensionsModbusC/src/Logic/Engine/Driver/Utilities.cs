/*
 * Parses text entered for a Modbus write into a list of typed .NET values. CheckValues maps the
 * data type to a .NET type, splits the text into lines and converts each line with that type's
 * TypeConverter. Any failure sets ParseError on the result instead of throwing.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using BrideNex.Core;

namespace VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine.Driver
{
    public class Utilities
    {
        /// <summary>
        /// ParseError reports failure, and values keeps the converted values in line order. After
        /// an error it may still hold the values from the lines before the failing one.
        /// </summary>
        internal class sValues_to_Write
        {
            //A list that stores values converted from the write string
            internal bool ParseError;
            internal ArrayList values = new ArrayList();
        }

        //Function to check the values
        [DebuggerStepThrough]
        internal static sValues_to_Write CheckValues(string ValueString, eDataType ValueType)
        {
            sValues_to_Write result = new sValues_to_Write();

            try
            {
                Type ValueNetType = ModbusDataTypeToNetType(ValueType);

                // An empty text, or a data type with no mapping, returns an error result with no
                // values.
                if ((string.IsNullOrEmpty(ValueString)) || (ValueNetType == null))
                {
                    result.ParseError = true;
                    return result;
                }
                
                TypeConverter ValueConverter = TypeDescriptor.GetConverter(ValueNetType);

                //Get single / multi value mode
                char[] LF = "\n".ToCharArray();
                // CRLF becomes LF and trailing newlines are dropped before splitting, so
                // "1\r\n2\r\n" yields two lines, not a trailing empty one. Empty lines in the
                // middle are kept and passed to the converter.
                string[] Lines = ValueString.Replace("\r\n", "\n").TrimEnd(LF).Split(LF);

                //Convert Lines to values of the selected network type
                foreach (string TextValue in Lines) {
                    try
                    {
                        // Each line becomes one element, so "3\n4" for a 16-bit type yields the
                        // values 3 and 4, in that order.
                        result.values.Add(ValueConverter.ConvertFromString(TextValue));
                    }
                    catch (FormatException)
                    {
                        // Invalid format -> stop checking
                        result.ParseError = true;
                        return result;
                    }
                }
                
                return result;
            }
            catch (Exception)
            {
                // Any other exception, from the converter or earlier, also ends in an error result
                // rather than propagating.
                result.ParseError = true;
                return result;
            }
        }

        //Convert Modbus datatype to .net type
        internal static Type ModbusDataTypeToNetType(eDataType ValueType)
        {
            // Several PLC and BCD types share a .NET type with the plain integers; for example,
            // PLC_WORD and PLC_BCD16 both map to UInt16, so their text is parsed as an ordinary
            // integer of that width. Unlisted types return null, which CheckValues treats as an
            // error.
            switch (ValueType)
            {
                case eDataType.BOOLEAN:
                    return typeof(bool);
                case eDataType.BYTE:
                    return typeof(byte);
                case eDataType.SHORT:
                    return typeof(Int16);
                case eDataType.USHORT:
                    return typeof(UInt16);
                case eDataType.INTEGER:
                    return typeof(Int32);
                case eDataType.UINTEGER:
                    return typeof(UInt32);
                case eDataType.LONG:
                    return typeof(Int64);
                case eDataType.ULONG:
                    return typeof(UInt64);
                case eDataType.FLOAT:
                    return typeof(float);
                case eDataType.DOUBLE:
                    return typeof(double);
                case eDataType.STRING:
                    return typeof(string);
                case eDataType.PLC_INT:
                    return typeof(Int16);
                case eDataType.PLC_DINT:
                    return typeof(Int32);
                case eDataType.PLC_LINT:
                    return typeof(Int64);
                case eDataType.PLC_WORD:
                    return typeof(UInt16);
                case eDataType.PLC_DWORD:
                    return typeof(UInt32);
                case eDataType.PLC_LWORD:
                    return typeof(UInt64);
                case eDataType.PLC_BCD16:
                    return typeof(UInt16);
                case eDataType.PLC_BCD32:
                    return typeof(UInt32);
                default:
                    return null;
            }
        }
    }
}
