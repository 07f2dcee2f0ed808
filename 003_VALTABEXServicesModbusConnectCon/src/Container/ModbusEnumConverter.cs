/*
 * Converts enum values to and from display strings for property grids, using a member's
 * DescriptionAttribute text when it has one and the plain member name otherwise. ConvertTo looks
 * up the field named by the value, and ConvertFrom scans every field for a matching description
 * before falling back to parsing the text as a member name.
 */
using System;
using System.Linq;
using System.ComponentModel;

namespace VALTABEX.Services.ModbusConnect.Configurator.Container
{
    public class ModbusEnumConverter : EnumConverter
    {
        /// <summary>
        /// Kept so both directions can reflect over the enum's fields.
        /// </summary>
        private Type enumType = null;

        public ModbusEnumConverter(Type type)
            : base(type)
        {
            this.enumType = type;
        }

        /// <summary>
        /// CanConvert To String - True only for string
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destType)
        {
            return destType == typeof(string);
        }

        /// <summary>
        /// Convert To String
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, Object value, Type destType)
        {
            var fi = enumType.GetField(Enum.GetName(enumType, value));
            var descriptionAttribute = (DescriptionAttribute)Attribute.GetCustomAttribute(fi, typeof(DescriptionAttribute));

            if (descriptionAttribute != null)
            {
                return descriptionAttribute.Description;
            }
            else
            {
                return value.ToString();
            }
        }

        /// <summary>
        /// Convert From String - True only for string
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type srcType)
        {
            return srcType == typeof(string);
        }

        /// <summary>
        /// Converts from String
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            // GetFields also returns the enum's hidden value__ field, which has no description and
            // so is skipped.
            foreach (var fi in enumType.GetFields())
            {
                var descriptionAttribute = (DescriptionAttribute)Attribute.GetCustomAttribute(fi, typeof(DescriptionAttribute));

                if ((descriptionAttribute != null) && ((string)value == descriptionAttribute.Description))
                    return Enum.Parse(enumType, fi.Name);
            }
            // No description matched, so the text must be an exact member name, because this
            // Enum.Parse overload is case-sensitive.
            return Enum.Parse(enumType, (string)value);
        }
    }
}
