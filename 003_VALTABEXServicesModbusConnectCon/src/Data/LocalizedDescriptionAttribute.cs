/*
 * Gives a property a description taken from Localization's AttributeDescription table. The text is
 * looked up when the attribute is constructed, so Setup must have run before then, or the key
 * itself becomes the description.
 */
using System;
using System.ComponentModel;

namespace VALTABEX.Services.ModbusConnect.Configurator.Data
{
    [AttributeUsage(AttributeTargets.All)]
    class LocalizedDescriptionAttribute : DescriptionAttribute
    {
        public LocalizedDescriptionAttribute(string key)
            : base(Localize(key))
        {
        }

        static string Localize(string key)
        {
            return Localization.Fetch(Localization.Context.AttributeDescription, key);
        }
    }
}
