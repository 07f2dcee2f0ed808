using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

using Microsoft.Win32;

using VALTABEX.Project.Extensions.Connectivity;
using VALTABEX.Project.Extensions.Connectivity.DAE;

namespace VALTABEX.Project.Extensions.ModbusConnect
{
    /// <summary>
    /// The class Extension must be implemented in the loaded assembly to add
    /// the connectivity to a B-CON web service process.
    /// </summary>
    public class Extension
    {
        #region static constructor and fields
        internal static readonly string Namespace = typeof(Extension).Namespace;
        internal static readonly string ExecutingAssembly = Assembly.GetExecutingAssembly().Location;
        internal static readonly string AssemblyFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        internal static readonly string PID = "F742B9F3-EC0F-42DB-A34B-B8C4B00A1DD9";
        /// <summary>
        /// Each new Extension overwrites this, so it always points at the most recently constructed
        /// instance.
        /// </summary>
        internal static RestartHostMethod Restart;
        #endregion

        #region instance constructor and fields/properties
        /// <summary>
        /// Initializes a new instance of the <see cref="Extension" /> class.
        /// </summary>
        public Extension()
        {
            this.ID = Extension.PID;
            this.Name = "VALTABEX.Project.Extensions.ModbusConnect";

            Restart = new RestartHostMethod(RestartHost);

            DebugEngine.UpdateFromEnvironment("Modbus");
        }

        private Controller _Controller = null;

        /// <summary>
        /// Gets or sets the unique ID of this instance. This ID has to be unique in the host application.
        /// </summary>
        /// <value>
        /// The unique id of this extension instance.
        /// </value>
        public string ID { get; set; }

        /// <summary>
        /// Gets or sets the name of this instance. The name can be used by the host application to display this extension description.
        /// </summary>
        /// <value>
        /// The name of this extension instance.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Releases the controller before starting a new process, so the port and the shared memory
        /// name are free for the successor.
        /// </summary>
        private void restartHostWorker(object state)
        {
            try
            {
                Thread.Sleep(1000);
                this.ReleaseInstance();

                string exePath = Assembly.GetEntryAssembly().Location;
                string exeFile = Path.GetFileName(exePath);

                // Hosts whose executable name starts with "VALTABEX.Services." are not relaunched
                // here. Other hosts are started again with the argument "restart".
                if (!exeFile.StartsWith("VALTABEX.Services."))
                {
                    var info = new ProcessStartInfo(exePath, "restart");
                    Process.Start(info);
                }

                // Exits with code 1 whether or not a new process was started.
                System.Environment.Exit(exitCode: 1);
            }
            catch (Exception ex)
            {
                // If anything throws, the process keeps running, possibly without a controller.
                var mb = MethodBase.GetCurrentMethod();
                string methodName = string.Format("[{0}] ", mb.Name);
                DebugEngine.CreateLogEntry(methodName + ex.Message, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        internal delegate bool RestartHostMethod();

        /// <summary>
        /// Returns only whether the work item was queued, not whether the restart succeeded.
        /// </summary>
        internal bool RestartHost()
        {
            // http://stackoverflow.com/questions/4223000/how-to-restart-process-in-c

            return ThreadPool.QueueUserWorkItem(restartHostWorker);
        }

        /// <summary>
        /// Gets the description of this extension.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description
        {
            get
            {
                string desc = "B-CON extension for Modbus device data access.";

                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(System.Reflection.AssemblyDescriptionAttribute), false);
                if (attributes.Length > 0)
                {
                    var sa = (System.Reflection.AssemblyDescriptionAttribute)attributes[0];
                    if (sa.Description != string.Empty)
                    {
                        desc = sa.Description;
                    }
                }

                attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(System.Reflection.AssemblyCopyrightAttribute), false);
                if (attributes.Length > 0)
                {
                    var ca = (System.Reflection.AssemblyCopyrightAttribute)attributes[0];
                    if (ca.Copyright != string.Empty)
                    {
                        desc += " " + ca.Copyright;
                    }
                }

                return desc;
            }
        }

        /// <summary>
        /// Gets the instance of this extension. That instance is created and initialized by calling the Start method.
        /// </summary>
        /// <value>
        /// The instance.
        /// </value>
        public object Instance
        {
            get 
            {
                return _Controller;
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Loads the instance of this extension using the specified state. The state can be used to load settings or other
        /// information that is needed to initialize the extension but the state can also be null.
        /// </summary>
        /// <param name="state">The state.</param>
        /// <returns>True when the instance has successfully loaded, otherwise false.</returns>
        public bool LoadInstance(object state)
        {
            // Any state that is not ExtensionSettings, including null, falls back to the default
            // configuration.
            ExtensionSettings settings = state as ExtensionSettings;
            if (settings == null)
            {
                // build the settings from the default configuration
                settings = ExtensionSettings.BuildFromConfig();
            }

            try
            {
                // Precondition: release the previous controller first. While it still holds the
                // shared memory name, constructing a new one throws and this returns false.
                this._Controller = new Controller(settings);
                return this._Controller.Start();
            }
            catch (Exception ex)
            {
                var mb = MethodBase.GetCurrentMethod();
                string methodName = string.Format("[{0}] ", mb.Name);
                DebugEngine.CreateLogEntry(methodName + ex.Message, System.Diagnostics.EventLogEntryType.Error);
                return false;
            }
        }

        /// <summary>
        /// Loads the instance of this extension. The settings are read from the default configuration.
        /// </summary>
        /// <returns>
        /// True when the instance has successfully loaded, otherwise false.
        /// </returns>
        public bool LoadInstance()
        {
            // build the settings from the default configuration
            ExtensionSettings settings = ExtensionSettings.BuildFromConfig();

            return this.LoadInstance(settings);
        }

        /// <summary>
        /// Releases the instance of this extension and gives the extension the chance to do some clean up.
        /// </summary>
        /// <returns>
        /// True when the instance has successfully released, otherwise false.
        /// </returns>
        public bool ReleaseInstance()
        {
            try
            {
                if (this._Controller != null)
                {
                    // The result of Stop is not checked, so this returns true even when Stop
                    // reports false.
                    this._Controller.Stop();
                    this._Controller = null;
                }

                return true;
            }
            catch (Exception ex)
            {
                var mb = MethodBase.GetCurrentMethod();
                string methodName = string.Format("[{0}] ", mb.Name);
                DebugEngine.CreateLogEntry(methodName + ex.Message, System.Diagnostics.EventLogEntryType.Error);
                return false;
            }
        }
        #endregion
    }
}
