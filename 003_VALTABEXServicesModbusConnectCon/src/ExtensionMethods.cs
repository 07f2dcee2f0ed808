using VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine;
using System;
using System.Reflection;
using System.Windows.Forms;

namespace VALTABEX.Services.ModbusConnect.Configurator
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Falls back to the built-in German name when the assembly has no AssemblyProduct
        /// attribute or its product text is empty.
        /// </summary>
        public static string AssemblyProduct
        {
            get
            {
                string product = "Modbus2B-CON Konfigurator";

                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);

                if (attributes.Length > 0)
                {
                    AssemblyProductAttribute productAttribute = (AssemblyProductAttribute)attributes[0];

                    if (productAttribute.Product != string.Empty)
                    {
                        product = productAttribute.Product;
                    }
                }

                return product;
            }
        }


        /// <summary>
        /// Gibt die Länge der Modbus-Adress-Explosion zurück.
        /// </summary>
        public static int GetMemoryLength(this ModbusDataType instance)
        {
            switch (instance)
            {
                case ModbusDataType.Bit:
                    return 1;
                case ModbusDataType.Byte:
                    return 1;
                case ModbusDataType.UInt16:
                    return 2;
                case ModbusDataType.Int16:
                    return 2;
                case ModbusDataType.UInt32:
                    return 4;
                case ModbusDataType.Int32:
                    return 4;
                case ModbusDataType.UInt64:
                    return 8;
                case ModbusDataType.Int64:
                    return 8;
                case ModbusDataType.Single:
                    return 4;
                case ModbusDataType.Double:
                    return 8;
                case ModbusDataType.String:
                    return 1;

            }

            // Any data type not listed also counts as 1 byte.
            return 1;
        }



        /// <summary>
        /// Maps letter keys A to Z to lowercase 'a' to 'z', top-row and numpad digits to '0' to
        /// '9', and everything else to '\0'. Example: Keys.NumPad3 is 99, giving 48 + (99 - 96) =
        /// 51, which is '3'. Modifier bits make the value exceed these ranges, so combined keys
        /// give '\0'.
        /// </summary>
        public static char ToChar(this Keys instance)
        {
            char key = (char)0;
            if ((int)instance >= 65 && (int)instance <= 90)
                key = (char)(97 + ((int)instance - 65));
            else if (((int)instance >= 48 && (int)instance <= 57))
                key = (char)(48 + ((int)instance - 48));
            else if (((int)instance >= 96 && (int)instance <= 105))
                key = (char)(48 + ((int)instance - 96));

            return key;
        }
    }
}
