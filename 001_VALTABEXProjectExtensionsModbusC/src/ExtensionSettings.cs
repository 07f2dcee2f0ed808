using System;
using System.Diagnostics;
using System.Reflection;
using System.Xml.Linq;
using VALTABEX.Project.Extensions.Connectivity.DAE;
using VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine;

namespace VALTABEX.Project.Extensions.ModbusConnect
{
    /// <summary>
    /// The extension's settings in memory. BuildFromConfig fills them from the .config file beside
    /// the assembly, and SaveToFile writes them back.
    /// </summary>
    public class ExtensionSettings
    {
        /// <summary>
        /// The parameters map one to one, in order, onto the properties.
        /// </summary>
        public ExtensionSettings(string localResourcePath, string virtualPath, int httpPort, string defaultFile, string b2ValtabexLocalIp, int b2ValtabexLocalPort,
            bool useJsonCompression, string storageFormat, ModbusTagAddressingSchemes modbusTagAddressingScheme, string numberDecimalSeparator,
            string badValueReplacementString, ValueDistributionKind valueDistribution)
        {
            LocalResourcePath = localResourcePath;
            VirtualPath = virtualPath;
            HttpPort = httpPort;
            DefaultFile = defaultFile;
            B2ValtabexLocalIp = b2ValtabexLocalIp;
            B2ValtabexLocalPort = b2ValtabexLocalPort;
            UseJsonCompression = useJsonCompression;
            StorageFormat = storageFormat;
            ModbusTagAddressingScheme = modbusTagAddressingScheme;
            NumberDecimalSeparator = numberDecimalSeparator;
            BadValueReplacementString = badValueReplacementString;
            ValueDistribution = valueDistribution;
        }

        /// <summary>
        /// Folder searched for web content before the embedded resources; ".\" means the assembly folder.
        /// </summary>
        public string LocalResourcePath
        {
            get;
            set;
        }

        public string VirtualPath
        {
            get;
            set;
        }

        /// <summary>
        /// 0 lets the server search a free port from 80 to 200 and save it.
        /// </summary>
        public int HttpPort
        {
            get;
            set;
        }

        public string DefaultFile
        {
            get;
            set;
        }

        /// <summary>
        /// An IP address or the GUID of a network connection; empty listens on all addresses.
        /// </summary>
        public string B2ValtabexLocalIp
        {
            get;
            set;
        }

        public int B2ValtabexLocalPort
        {
            get;
            set;
        }

        public bool UseJsonCompression
        {
            get;
            set;
        }

        /// <summary>
        /// "bin" stores the configuration in Modbus2B-CON.cfg.bin, anything else in the INI file Modbus2B-CON.cfg.
        /// </summary>
        public string StorageFormat
        {
            get;
            set;
        }

        public ModbusTagAddressingSchemes ModbusTagAddressingScheme
        {
            get;
            set;
        }

        public string NumberDecimalSeparator
        {
            get;
            set;
        }

        public string BadValueReplacementString
        {
            get;
            set;
        }

        public ValueDistributionKind ValueDistribution
        {
            get;
            set;
        }

        /// <summary>
        /// Each value is read from the .config file on its own. A missing setting takes the default
        /// shown beside it.
        /// </summary>
        public static ExtensionSettings BuildFromConfig()
        {
            // Each Read call loads the file again, so this result comes from twelve separate
            // loads. The enum casts take any number without a range check; a number with no member
            // is kept as it is.
            var result =
                new ExtensionSettings(Properties.Settings.Default.ReadString("LocalResourcePath", @".\"),
                    Properties.Settings.Default.ReadString("VirtualPath", "modbus2b-con"),
                    Properties.Settings.Default.ReadNumber("HttpPort", 0),
                    Properties.Settings.Default.ReadString("DefaultFile", "index.html"),
                    Properties.Settings.Default.ReadString("B2ValtabexLocalIp", string.Empty),
                    Properties.Settings.Default.ReadNumber("B2ValtabexLocalPort", 55502),
                    Properties.Settings.Default.ReadBool("UseJsonCompression", true),
                    Properties.Settings.Default.ReadString("StorageFormat", "ini"),
                    (ModbusTagAddressingSchemes)Properties.Settings.Default.ReadNumber("ModbusTagAddressingScheme", 0),
                    Properties.Settings.Default.ReadString("NumberDecimalSeparator", string.Empty),
                    Properties.Settings.Default.ReadString("BadValueReplacementString", string.Empty),
                    (ValueDistributionKind)Properties.Settings.Default.ReadNumber("ValueDistribution", (int)ValueDistributionKind.ChangesAndValuePropertyUpdates));
            return result;
        }

        /// <summary>
        /// Writes every setting back to the .config file beside the assembly. Enums are written as
        /// numbers, as BuildFromConfig and the configurator read them.
        /// </summary>
        public bool SaveToFile()
        {
            // Any failure, such as a missing .config file or a null string property, is logged and
            // returned as false.
            try
            {
                // The code base is a file: URI. LocalPath turns it into the file system path that
                // Save needs.
                var configPath = new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase).LocalPath + ".config";
                var configFile = XDocument.Load(configPath);
                // Each call adds a missing setting, because this overload passes createIfMissing
                // as true. The returned flag is not checked.
                configFile.SetSettingsValue("LocalResourcePath", LocalResourcePath);
                configFile.SetSettingsValue("VirtualPath", VirtualPath);
                configFile.SetSettingsValue("HttpPort", HttpPort);
                configFile.SetSettingsValue("DefaultFile", DefaultFile);
                configFile.SetSettingsValue("B2ValtabexLocalIp", B2ValtabexLocalIp);
                configFile.SetSettingsValue("B2ValtabexLocalPort", B2ValtabexLocalPort);
                configFile.SetSettingsValue("UseJsonCompression", UseJsonCompression);
                configFile.SetSettingsValue("StorageFormat", StorageFormat);
                // The enum's member name here would make ReadNumber throw FormatException on the
                // next load. The number, for example 0, reads back.
                configFile.SetSettingsValue("ModbusTagAddressingScheme", (int)ModbusTagAddressingScheme);
                configFile.SetSettingsValue("NumberDecimalSeparator", NumberDecimalSeparator);
                configFile.SetSettingsValue("BadValueReplacementString", BadValueReplacementString);
                configFile.SetSettingsValue("ValueDistribution", (int)ValueDistribution);
                // Nothing reaches the disk before this call. An exception in any earlier step
                // leaves the file unchanged.
                configFile.Save(configPath);
                return true;
            }
            catch (Exception ex)
            {
                // For example "[SaveToFile] " in front of the message.
                string debugPrefix = string.Format(@"[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(debugPrefix + ex.Message, EventLogEntryType.Error);
                return false;
            }
        }
    }
}
