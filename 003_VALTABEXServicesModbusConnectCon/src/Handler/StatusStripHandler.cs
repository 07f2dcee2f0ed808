namespace VALTABEX.Services.ModbusConnect.Configurator.Handler {
    using VALTABEX.Project.Extensions.Connectivity.DAE;
    using VALTABEX.Project.Extensions.ModbusConnectClient;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Reflection;
    using System.Timers;
    using System.Windows.Forms;

    /// <summary>
    /// Statusstrip handler class
    /// </summary>
    public class StatusStripHandler {
        /// <summary>
        /// Statusstrip object
        /// </summary>
        private StatusStrip _StatusStrip;

        /// <summary>
        /// Configuration object
        /// </summary>
        private ConfigurationEngine _Configuration;

        /// <summary>
        /// Clientcontroller object
        /// </summary>
        private Controller _ClientController;

        /// <summary>
        /// Guardtimer
        /// </summary>
        private System.Timers.Timer _GuardTimer = new System.Timers.Timer(1000.0);

        /// <summary>
        /// Backendinterface is available
        /// </summary>
        private IEnumerable<dynamic> _EnableWithServerAvailability;

        /// <summary>
        /// Backendinterface is unavailable
        /// </summary>
        private IEnumerable<dynamic> _DisableWithServerAvailability;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="statusStrip">Statusstrip object</param>
        /// <param name="configuration">Configuration object</param>
        /// <param name="clientController">Clientcontroller object</param>
        /// <param name="enableWithServerAvailability">Enable these items when backendinterface is available</param>
        /// <param name="disableWithServerAvailability">Disable these items when backendinterface is unavailable</param>
        public StatusStripHandler(StatusStrip statusStrip, ConfigurationEngine configuration, Controller clientController, IEnumerable<dynamic> enableWithServerAvailability, IEnumerable<dynamic> disableWithServerAvailability) {
            _StatusStrip = statusStrip;
            _Configuration = configuration;
            _ClientController = clientController;
            _EnableWithServerAvailability = enableWithServerAvailability;
            _DisableWithServerAvailability = disableWithServerAvailability;
            // The subscription and the running timer both keep references to this handler, so the
            // finalizer that detaches them will not run while they stay attached.
            _Configuration.OnIsChangedSet += new ConfigurationEngineEvent(_Configuration_OnIsChangedSet);
            _GuardTimer.Elapsed += new ElapsedEventHandler(_GuardTimer_Elapsed);
            // Elapsed fires every 1000 ms. The first status text appears only after the first
            // second.
            _GuardTimer.Enabled = true;
        }

        /// <summary>
        /// Destruktor
        /// </summary>
        ~StatusStripHandler() {
            // These steps undo the subscriptions made in the constructor, in reverse order.
            _GuardTimer.Enabled = false;
            _GuardTimer.Elapsed -= _GuardTimer_Elapsed;
            _Configuration.OnIsChangedSet -= _Configuration_OnIsChangedSet;
        }

        /// <summary>
        /// Guardtimer event handler
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event args</param>
        void _GuardTimer_Elapsed(object sender, ElapsedEventArgs e) {
            // This runs on a thread pool thread once a second. ServerAvailable is read again for
            // each list below, so the label and the items can disagree if the value changes during
            // a tick.
            UpdateStatus(_StatusStrip.Items["statusStripServerInfo"], _ClientController.ServerAvailable ? Data.Localization.Fetch(Data.Localization.Context.Status, "ServiceRunning") : Data.Localization.Fetch(Data.Localization.Context.Status, "ServiceNotRunning"));
            foreach(var item in _EnableWithServerAvailability) {
                EnableItem(item, _ClientController.ServerAvailable);
            }
            foreach(var item in _DisableWithServerAvailability) {
                // These items are set to the opposite of the availability state.
                EnableItem(item, !_ClientController.ServerAvailable);
            }
        }

        /// <summary>
        /// Configuration event handler
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Event args</param>
        private void _Configuration_OnIsChangedSet(object sender, ConfigurationEngineEventArgs e) {
            UpdateStatus(_StatusStrip.Items["statusStripConfigState"], e.IsChanged.ToString());
        }

        /// <summary>
        /// Update statusstrip item
        /// </summary>
        /// <param name="item">Item</param>
        /// <param name="text">Text</param>
        private void UpdateStatus(ToolStripItem item, string text) {
            try {
                if (_StatusStrip.InvokeRequired) {
                    UpdateStatusMethod d = new UpdateStatusMethod(UpdateStatus);
                    // Invoke blocks this timer thread until the UI thread has run the update, so a
                    // busy UI thread delays the next refresh. The Invoke call re-enters this same
                    // method on the UI thread, where InvokeRequired is false.
                    _StatusStrip.Invoke(d, new object[] { item, text });
                }
                else {
                    switch (item.Name) {
                        case "statusStripConfigState":
                            // This item is shown or hidden rather than given text. It becomes
                            // visible only when the text is exactly "True", which is what the
                            // ToString of a true IsChanged gives.
                            item.Visible = text == "True";
                            break;
                        default:
                            // Every other item, such as the server info item, shows the passed
                            // text directly.
                            item.Text = text;
                            break;
                    }
                }
            }
            catch (Exception e) {
                string prefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(prefix + e.Message, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Enable or disable a visual item
        /// </summary>
        /// <param name="item">Item</param>
        /// <param name="enabled">Enabled</param>
        private void EnableItem(dynamic item, bool enabled) {
            try {
                if (_StatusStrip.InvokeRequired) {
                    EnableItemMethod d = new EnableItemMethod(EnableItem);
                    // This marshals to the UI thread in the same way as UpdateStatus. Each item
                    // costs a separate blocking Invoke on every tick.
                    _StatusStrip.Invoke(d, new object[] { item, enabled });
                }
                else {
                    // The item is dynamic, so any object with a settable Enabled property works.
                    // An item without one fails here at run time and is only logged.
                    item.Enabled = enabled;
                }
            }
            catch (Exception e) {
                string prefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(prefix + e.Message, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Update statusstrip delegate
        /// </summary>
        /// <param name="item">Item</param>
        /// <param name="text">Text</param>
        private delegate void UpdateStatusMethod(ToolStripItem item, string text);

        /// <summary>
        /// Enable or disable a visual item delegate
        /// </summary>
        /// <param name="item">Item</param>
        /// <param name="enabled">Enabled</param>
        private delegate void EnableItemMethod(dynamic item, bool enabled);
    }
}
