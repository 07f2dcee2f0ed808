using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace VALTABEX.Project.Extensions.ModbusConnect
{
    /// <summary>
    /// Reads and writes the settings in VALTABEX.Project.Extensions.ModbusConnect.dll.config, the same
    /// way as the client library does with its own .dll.config.
    /// </summary>
    public static class ExtensionMethods
    {
        internal static T GetSettingsValue<T>(this XDocument configFile, string elementName, T defaultValue)
        {
            // Matches only setting elements under applicationSettings and the section named after
            // Extension.Namespace plus ".Properties.Settings". A setting with no name attribute throws
            // NullReferenceException, and one with no value child makes First() throw.
            var valueElements =
                from setting in configFile.Descendants("applicationSettings")
                    .Descendants(VALTABEX.Project.Extensions.ModbusConnect.Extension.Namespace + ".Properties.Settings")
                    .Descendants("setting")
                where setting.Attribute("name").Value == elementName
                select setting.Descendants("value").First();

            // Count() and First() each re-run the query, so the document is searched twice. The raw text
            // goes through Convert.ChangeType, so a value of "abc" read as int throws FormatException
            // instead of falling back to the default.
            return valueElements.Count() > 0 ? (T)Convert.ChangeType(valueElements.First().Value, typeof(T)) : defaultValue;
        }
        internal static string ReadString(this VALTABEX.Project.Extensions.ModbusConnect.Properties.Settings instance, string settingName, string defaultValue)
        {
            // Each call reloads the .config file next to this assembly, so edits on disk show up on the
            // next read and nothing is cached between reads.
            var configFile = XDocument.Load(Assembly.GetExecutingAssembly().EscapedCodeBase + ".config");
            return configFile.GetSettingsValue(settingName, defaultValue);
        }

        internal static int ReadNumber(this VALTABEX.Project.Extensions.ModbusConnect.Properties.Settings instance, string settingName, int defaultValue)
        {
            var configFile = XDocument.Load(Assembly.GetExecutingAssembly().EscapedCodeBase + ".config");
            return configFile.GetSettingsValue(settingName, defaultValue);
        }

        internal static bool ReadBool(this VALTABEX.Project.Extensions.ModbusConnect.Properties.Settings instance, string settingName, bool defaultValue)
        {
            var configFile = XDocument.Load(Assembly.GetExecutingAssembly().EscapedCodeBase + ".config");
            return configFile.GetSettingsValue(settingName, defaultValue);
        }

        /// <summary>
        /// Only the XDocument in memory changes. The caller has to save it.
        /// </summary>
        internal static bool SetSettingsValue<T>(this XDocument configFile, string elementName, T newValue, bool createIfMissing)
        {
            var result = true;
            var valueElements =
                from setting in configFile.Descendants("applicationSettings")
                    .Descendants(VALTABEX.Project.Extensions.ModbusConnect.Extension.Namespace + ".Properties.Settings")
                    .Descendants("setting")
                where setting.Attribute("name").Value == elementName
                select setting.Descendants("value").First();

            if (valueElements.Count() > 0)
            {
                valueElements.First().SetValue(newValue);
            }
            else
            {
                if (createIfMissing)
                {
                    var tag = new XElement("setting", new XAttribute("name", elementName), new XAttribute("serializeAs", "String"));
                    tag.Add(new XElement("value"));
                    // Needs the settings section to exist already. Without it FirstOrDefault() returns null
                    // and Add throws.
                    configFile.Descendants("applicationSettings").
                        Descendants(VALTABEX.Project.Extensions.ModbusConnect.Extension.Namespace + ".Properties.Settings").FirstOrDefault().Add(tag);
                    // The recursive call passes false, so it never adds a second element. It writes the
                    // value into the new value element through the lookup above.
                    result = configFile.SetSettingsValue(elementName, newValue, false);
                }
                else result = false;
            }

            return result;
        }

        internal static bool SetSettingsValue<T>(this XDocument configFile, string elementName, T newValue)
        {
            return configFile.SetSettingsValue(elementName, newValue, true);
        }
    }
}
