/*
 * Builds a display name from the key by putting fixed text in front of it, without reading
 * Localization. For example, the key "Port" gives "Something for Port".
 */
using System;
using System.ComponentModel;

namespace VALTABEX.Services.ModbusConnect.Configurator.Data
{
    /// <summary>
    /// Unlike the category and description attributes, this one is limited to classes, events,
    /// methods and properties.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Event | AttributeTargets.Method | AttributeTargets.Property)]
    class LocalizedDisplayNameAttribute : DisplayNameAttribute
    {
        public LocalizedDisplayNameAttribute(string key)
            : base(Localize(key))
        {
        }

        static string Localize(string key)
        {
            return "Something for " + key;
        }
    }
}
