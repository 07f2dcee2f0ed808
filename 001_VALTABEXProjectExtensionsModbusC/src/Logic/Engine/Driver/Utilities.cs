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
        /// ParseError set means the values list may hold only the lines parsed before the failure.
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

                if ((string.IsNullOrEmpty(ValueString)) || (ValueNetType == null))
                {
                    result.ParseError = true;
                    return result;
                }
                
                TypeConverter ValueConverter = TypeDescriptor.GetConverter(ValueNetType);

                //Get single / multi value mode
                char[] CR = "\n".ToCharArray();
                // Windows line endings are normalised and trailing newlines dropped, so
                // "1\r\n2\r\n" gives two values; an empty line in the middle still fails.
                string[] Lines = ValueString.Replace("\r\n", "\n").TrimEnd(CR).Split(CR);

                //Convert Lines to values of the selected network type
                foreach (string TextValue in Lines) {
                    try
                    {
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
                result.ParseError = true;
                return result;
            }
        }

        //Convert Modbus datatype to .net type
        internal static Type ModbusDataTypeToNetType(eDataType ValueType)
        {
            switch (ValueType)
            {
                case eDataType.MB_COIL_DATA:
                    return typeof(bool);
                case eDataType.MB_INT8:
                    return typeof(byte);
                case eDataType.MB_INT16:
                    return typeof(Int16);
                case eDataType.MB_UINT16:
                    return typeof(UInt16);
                case eDataType.MB_INT32:
                    return typeof(Int32);
                case eDataType.MB_UINT32:
                    return typeof(UInt32);
                case eDataType.MB_INT64:
                    return typeof(Int64);
                case eDataType.MB_UINT64:
                    return typeof(UInt64);
                case eDataType.MB_REAL32:
                    return typeof(float);
                case eDataType.MB_REAL64:
                    return typeof(double);
                case eDataType.MB_STRING:
                    return typeof(string);
                case eDataType.MB_SHORT:
                    return typeof(Int16);
                case eDataType.MB_LONG:
                    return typeof(Int32);
                case eDataType.MB_INT64_BIN:
                    return typeof(Int64);
                case eDataType.MB_UINT16_BIN:
                    return typeof(UInt16);
                case eDataType.MB_UINT32_BIN:
                    return typeof(UInt32);
                case eDataType.MB_UINT64_BIN:
                    return typeof(UInt64);
                case eDataType.MB_DT_TIME:
                    return typeof(UInt16);
                case eDataType.MB_DT_DATE:
                    return typeof(UInt32);
                default:
                    return null;
            }
        }
    }
}
