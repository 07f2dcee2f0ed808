/*
 * Loads the Modbus server's addressing switches from a config file beside the assembly and shows
 * them as two editable booleans. On accept, it packs them into a flag value and sends that to the
 * client controller as JSON. The constructor calls ResetChanges, which parses the config XML into
 * _ConfigFile. GetServerSettingsValue reads that document, so it needs a load that succeeded. A
 * load failure in the constructor is logged rather than thrown, which leaves _ConfigFile null.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine;
using VALTABEX.Project.Extensions.ModbusConnectClient;
using VALTABEX.Services.ModbusConnect.Configurator.Data;
using VALTABEX.Project.Extensions.Connectivity.DAE;
using Newtonsoft.Json;


namespace VALTABEX.Services.ModbusConnect.Configurator.Container
{
    [DefaultProperty("UseDeviceName")]
    public class ServerContainer : ContainerBase
    {
        #region "Private Variables"

        /// <summary>
        /// Receives the JSON built by AcceptChanges; set once, in the constructor.
        /// </summary>
        private Controller _ClientController;
        /// <summary>
        /// Parsed settings XML; replaced on each ResetChanges.
        /// </summary>
        private XDocument _ConfigFile;

        #endregion //"Private Variables" 

        #region "Constructors"

        public ServerContainer(Controller clientController)
        {
            _ClientController = clientController;

            try
            { ResetChanges(); }
            catch (Exception ex)
            {
                // Tags the log entry with the current method's name, here the constructor's.
                var prefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(prefix + ex.Message, EventLogEntryType.Error);
            }
        }

        #endregion //"Constructors"

        #region "Addressing"

        [LocalizedCategory("Addressing")]
        [LocalizedDescription("UseDeviceName")]
        [PropertyOrder(1)]
        public bool UseDeviceName { get; set; }

        [LocalizedCategory("Addressing")]
        [LocalizedDescription("UseObjectName")]
        [PropertyOrder(2)]
        public bool UseObjectName { get; set; }

        #endregion  //"Addressing"

        #region "Base Properties"

        [Browsable(false)]
        public override string Name
        { get; set; }

        #endregion //"Base Properties"

        #region "Public Methods"

        public override void AcceptChanges()
        {
            base.AcceptChanges();

            // UseHyphenatedPropertyName is always part of the scheme. Each switch that is on adds its
            // flag to it, and a switch that is off adds Default, which leaves the scheme as it is.
            var addressingScheme =
                ModbusTagAddressingSchemes.UseHyphenatedPropertyName;
            addressingScheme |=
                UseDeviceName ? ModbusTagAddressingSchemes.UseDeviceName : ModbusTagAddressingSchemes.Default;
            addressingScheme |=
                UseObjectName ? ModbusTagAddressingSchemes.UseObjectName : ModbusTagAddressingSchemes.Default;

            // Only the scheme is carried, wrapped so the JSON has a named AddressingScheme member.
            var essentials = new ServerEssentials()
            {
                AddressingScheme = addressingScheme
            };

            var json = JsonConvert.SerializeObject(essentials);
            _ClientController.UpdateEssentialsFromConfigurator(json);
        }

        /// <summary>
        /// Walks applicationSettings, then the settings section, to the setting element whose name
        /// attribute equals elementName, and converts the text of its first value child to T. For
        /// example, a value of "3" with T as int yields 3. A setting lacking a name attribute or a
        /// value child makes the query throw.
        /// </summary>
        internal T GetServerSettingsValue<T>(string elementName, T defaultValue)
        {
            var settings = _ConfigFile.Descendants("applicationSettings")
                                        .Descendants("VALTABEX.Project.Extensions.ModbusConnect.Properties.Settings")
                                        .Descendants("setting")
                                        .Where(setting => setting.Attribute("name").Value == elementName)
                                        .Select(setting => setting.Descendants("value").First());

            // When several settings share the name, the first one wins; when none matches,
            // defaultValue is returned.
            if (settings.Count() > 0)
                return (T)Convert.ChangeType(settings.First().Value, typeof(T));

            return defaultValue;
        }

        public override void ResetChanges()
        {
            base.ResetChanges();
            string configPath = Path.Combine(Tools.AssemblyDirectory, "VALTABEX.Project.Extensions.ModbusConnect.dll.config");
            _ConfigFile = XDocument.Load(configPath);

            // A missing setting falls back to 0 before the cast to the scheme enum.
            var schemes = (ModbusTagAddressingSchemes)GetServerSettingsValue<int>("ModbusTagAddressingScheme", 0);
            // Only these two flags are read back, and AcceptChanges adds the hyphenated flag again
            // on its own.
            UseDeviceName = schemes.HasFlag(ModbusTagAddressingSchemes.UseDeviceName);
            UseObjectName = schemes.HasFlag(ModbusTagAddressingSchemes.UseObjectName);

            // Name is fixed here rather than read from the file.
            Name = "Modbus";
        }


        #endregion //"Public Methods"

        #region "Nested types"

        private struct ServerEssentials
        {
            public ModbusTagAddressingSchemes AddressingScheme;
        }

        #endregion //"Nested types" 
    }
}
