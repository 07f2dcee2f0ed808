/*
 * Small extension helpers: flag tests on FormulaUse, conversion between plain strings and
 * SecureString, byte sizes of ModbusDataType values, first-match lookups in lists of
 * SimpleModbusObject and SimpleModbusProperty, and a mapping from CodesysDataType to
 * ModbusDataType. ToModbusDataType and GetMemoryLength chain together; for example, Dint maps to
 * Integer, which is sized at 4 bytes. ToS builds a SecureString through the AppendChar and
 * MakeReadOnly helpers, and ToU reads one back into a managed string. None of the methods keeps
 * state.
 */
#region using Directives

using VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;

#endregion using Directives

namespace VALTABEX.Project.Extensions.ModbusConnect
{
    /// <summary>
    /// Extension methods.
    /// </summary>
    public static class ModbusExtensionMethods
    {
        /// <summary>
        /// True when the value has every bit of ReadAndWrite set or every bit of ReadOnly set, as
        /// tested by HasFlag.
        /// </summary>
        internal static bool IncludesRead(this FormulaUse instance)
        {
            return
                instance.HasFlag(FormulaUse.ReadAndWrite) ||
                instance.HasFlag(FormulaUse.ReadOnly);
        }

        /// <summary>
        /// Mirrors IncludesRead, with WriteOnly in place of ReadOnly.
        /// </summary>
        internal static bool IncludesWrite(this FormulaUse instance)
        {
            return
                instance.HasFlag(FormulaUse.ReadAndWrite) ||
                instance.HasFlag(FormulaUse.WriteOnly);
        }

        internal static string ToU(this SecureString instance)
        {
            // Starts at Zero so the finally block has a defined pointer even if the copy into
            // unmanaged memory throws.
            var ptr = System.IntPtr.Zero;

            try
            {
                ptr = Marshal.SecureStringToGlobalAllocUnicode(instance);
                return Marshal.PtrToStringUni(ptr);
            }
            finally
            {
                // Zeroes the unmanaged copy of the characters before freeing it. The returned
                // managed string is a separate copy and stays in memory.
                Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
        }

        internal static SecureString ToS(this string instance)
        {
            // Aggregate seeds a new SecureString, appends each character in order, then applies
            // MakeReadOnly once to the result. An empty string yields an empty read-only instance.
            return
                instance
                    .Aggregate(
                        new SecureString(),
                        AppendChar,
                        MakeReadOnly
                    )
                ;
        }

        /// <summary>
        /// Returns the same instance, so it can serve as Aggregate's result selector. After this
        /// call, further appends to that instance throw.
        /// </summary>
        internal static SecureString MakeReadOnly(SecureString instance)
        {
            instance.MakeReadOnly();
            return instance;
        }

        /// <summary>
        /// Returns the same instance so Aggregate can thread it through each step.
        /// </summary>
        internal static SecureString AppendChar(SecureString instance, char c)
        {
            instance.AppendChar(c);
            return instance;
        }

        /// <summary>
        /// Byte size per type. Boolean is counted as one byte. Any type not listed, such as String,
        /// also falls to 1.
        /// </summary>
        internal static int GetMemoryLength(this ModbusDataType instance)
        {
            switch (instance)
            {
                case ModbusDataType.Boolean:
                case ModbusDataType.Byte:
                    return 1;

                case ModbusDataType.Short:
                case ModbusDataType.Ushort:
                    return 2;

                case ModbusDataType.Integer:
                case ModbusDataType.Uinteger:
                    return 4;

                case ModbusDataType.Long:
                case ModbusDataType.Ulong:
                    return 8;

                case ModbusDataType.Float:
                    return 4;
                case ModbusDataType.Double:
                    return 8;

                default:
                    return 1;
            }
        }

        /// <summary>
        /// Deferred query, so the list is filtered again on each enumeration and reflects later
        /// changes.
        /// </summary>
        internal static IEnumerable<SimpleModbusObject> GetByType(this List<SimpleModbusObject> instance, ModbusObjectType objectType)
        {
            return
                from smo in instance
                where smo.ObjectType == objectType
                select smo;
        }

        internal static SimpleModbusObject GetByTag(this List<SimpleModbusObject> instance, string objectTag)
        {
            // Exact, case-sensitive match. When tags repeat, the earliest entry in list order
            // wins, and null is returned when none match.
            return
                (from smo in instance
                 where smo.Tag == objectTag
                 select smo)
                .FirstOrDefault();
        }

        internal static SimpleModbusProperty GetByIdentifier(this List<SimpleModbusProperty> instance, ModbusPropertyIdentifier identifier)
        {
            return
                (from smp in instance
                    where smp.PropertyIdentifier == identifier
                    select smp)
                .FirstOrDefault();
        }

        internal static SimpleModbusProperty GetByTag(this List<SimpleModbusProperty> instance, string propertyTag)
        {
            return
                (from smp in instance
                    where smp.Tag == propertyTag
                    select smp)
                .FirstOrDefault();
        }

        internal static ModbusDataType ToModbusDataType(this CodesysDataType instance)
        {
            switch (instance)
            {
                case CodesysDataType.Bool:
                    return ModbusDataType.Boolean;

                case CodesysDataType.Byte:
                case CodesysDataType.Usint:
                    return ModbusDataType.Byte;

                case CodesysDataType.Word:
                    return ModbusDataType.Ushort;

                case CodesysDataType.Dword:
                    return ModbusDataType.Uinteger;

                // Sint shares Byte with Usint and Byte.
                case CodesysDataType.Sint:
                    return ModbusDataType.Byte;

                case CodesysDataType.Int:
                    return ModbusDataType.Short;

                case CodesysDataType.Uint:
                    return ModbusDataType.Ushort;

                case CodesysDataType.Dint:
                    return ModbusDataType.Integer;

                case CodesysDataType.Udint:
                    return ModbusDataType.Uinteger;

                case CodesysDataType.Real:
                    return ModbusDataType.Float;

                case CodesysDataType.Lreal:
                    return ModbusDataType.Double;

                // Any unlisted CodesysDataType becomes String, which GetMemoryLength then sizes at
                // 1 byte.
                default:
                    return ModbusDataType.String;
            }
        }
    }
}
