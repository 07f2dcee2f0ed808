/*
 * Gives a property its category through Localization's AttributeCategory table. A key with no
 * entry is shown exactly as given.
 */
using System;
using System.ComponentModel;

namespace VALTABEX.Services.ModbusConnect.Configurator.Data
{
    [AttributeUsage(AttributeTargets.All)]
    class LocalizedCategoryAttribute : CategoryAttribute
    {
        public LocalizedCategoryAttribute(string key)
            : base(key)
        {
        }

        /// <summary>
        /// The base CategoryAttribute calls this when its Category text is first read, so the
        /// lookup happens then and not when the attribute is constructed.
        /// </summary>
        protected override string GetLocalizedString(string key)
        {
            return Localization.Fetch(Localization.Context.AttributeCategory, key);
        }
    }
}
