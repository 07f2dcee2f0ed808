/*
 * Hosts the Modbus client controller for a loader. LoadInstance builds a Controller from given or
 * configured settings and starts it, Instance hands it out, and ReleaseInstance stops it and drops
 * it. The static constructor records the namespace, the assembly path and its folder, and
 * Controller.Start uses the folder to find DPNetwork.ini. Description and Product read assembly
 * attributes and fall back to fixed texts.
 */
using System;
using System.IO;
using System.Reflection;
using VALTABEX.Project.Extensions.Connectivity.DAE;

namespace VALTABEX.Project.Extensions.ModbusConnectClient
{
    public class Extension
    {
        internal static readonly string Namespace;
        internal static readonly string ExecutingAssembly;
        internal static readonly string AssemblyFolder;
        /// <summary>
        /// Null until LoadInstance runs, and null again after a successful ReleaseInstance.
        /// </summary>
        private Controller _Controller = null;

        public Extension()
        {
            ID = "36AF6116-6E8D-4563-A4F9-3DDC2B998532";
            Name = @"VALTABEX.Project.Extensions.ModbusConnectClient";
        }

        public string ID { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The Location-based values are replaced by ones derived from CodeBase converted to a
        /// local path. CodeBase can differ from Location when the assembly was shadow-copied, so
        /// the folder points to where the assembly was loaded from.
        /// </summary>
        static Extension()
        {
            Namespace = typeof(ExtensionMethods).Namespace;

            ExecutingAssembly = Assembly.GetExecutingAssembly().Location;
            AssemblyFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            string codeBaseAsString = Assembly.GetExecutingAssembly().CodeBase;
            FileInfo fileInfo = new FileInfo(new Uri(codeBaseAsString).LocalPath);
            AssemblyFolder = fileInfo.DirectoryName;
            ExecutingAssembly = fileInfo.FullName;
        }

        public string Description
        {
            get
            {
                string result = @"B-CON extension as client for ModbusConnect data access server.";

                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                if (attributes.Length > 0)
                {
                    AssemblyDescriptionAttribute description = (AssemblyDescriptionAttribute)attributes[0];
                    if (description.Description != string.Empty)
                    {
                        result = description.Description;
                    }
                }

                attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                if (attributes.Length > 0)
                {
                    AssemblyCopyrightAttribute copyright = (AssemblyCopyrightAttribute)attributes[0];
                    if (copyright.Copyright != string.Empty)
                    {
                        result = result + " " + copyright.Copyright;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Uses the product attribute when it is present and non-empty; otherwise returns the fixed
        /// name.
        /// </summary>
        public string Product
        {
            get
            {
                string result = @"Modbus Connect Client Library";

                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                if (attributes.Length > 0)
                {
                    AssemblyProductAttribute product = (AssemblyProductAttribute)attributes[0];
                    if (product.Product != string.Empty)
                    {
                        result = product.Product;
                    }
                }

                return result;
            }
        }

        public object Instance
        {
            get
            {
                return _Controller;
            }
        }

        /// <summary>
        /// A state that is not ExtensionSettings, including null, falls back to settings built from
        /// configuration. Returns the result of Start, and _Controller is kept even when Start
        /// returns false. An exception from construction is logged and gives false.
        /// </summary>
        public bool LoadInstance(object state)
        {
            ExtensionSettings extensionSettings = state as ExtensionSettings;
            if (extensionSettings == null)
            {
                extensionSettings = ExtensionSettings.BuildFromConfig();
            }

            try
            {
                _Controller = new Controller(extensionSettings);
                return _Controller.Start();
            }
            catch (Exception ex)
            {
                string debugPrefix = string.Format(@"[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(debugPrefix + ex.Message, System.Diagnostics.EventLogEntryType.Error);
            }

            return false;
        }

        /// <summary>
        /// Builds settings from configuration and passes them on, giving the same result as
        /// LoadInstance(null).
        /// </summary>
        public bool LoadInstance()
        {
            ExtensionSettings extensionSettings = ExtensionSettings.BuildFromConfig();
            return LoadInstance(extensionSettings);
        }

        /// <summary>
        /// The controller is dropped only when Stop succeeds, so after a failed stop it stays in
        /// place for another try.
        /// </summary>
        public bool ReleaseInstance()
        {
            bool result = _Controller.Stop();
            if (result)
            {
                _Controller = null;
            }
            return result;
        }
    }
}
