/*
 * Runs the configurator window: a tree of server, device and object containers on the left and a
 * property grid on the right. FormMain_Load creates the client controller, configuration engine,
 * status strip handler and tree view handler, links the engine to the tree handler and loads the
 * configuration. Menu, toolbar, context menu, keyboard and drag-and-drop handlers check the mode
 * through verifyEditMode and pass edits to the engine with AdoptChange, Save, Delete and Add
 * calls. A tree selection restarts a 500 ms timer whose handler swaps the grid's selected
 * container and its PropertyChanged subscription. One flag switches between edit and communication
 * mode, and _AllowShow keeps the window hidden until it is set.
 */
using VALTABEX.Project.Extensions.Connectivity;
using VALTABEX.Project.Extensions.Connectivity.DAE;
using VALTABEX.Project.Extensions.ModbusConnectClient;
using VALTABEX.Services.ModbusConnect.Configurator.Container;
using VALTABEX.Services.ModbusConnect.Configurator.Data;
using VALTABEX.Services.ModbusConnect.Configurator.Handler;
using VALTABEX.Services.ModbusConnect.Configurator.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Timers;
using System.Windows.Forms;

namespace VALTABEX.Services.ModbusConnect.Configurator
{
    public partial class FormMain : Form
    {
        #region Members

        /// <summary>
        /// Parameterless delegate that RefreshGrid uses to call itself again on the grid's UI
        /// thread.
        /// </summary>
        private delegate void RefreshGridMethod();

        /// <summary>
        /// Created and started in FormMain_Load, and stopped in FormMain_FormClosing only when the
        /// close goes ahead. It is null until Load runs.
        /// </summary>
        private Controller _ClientController;
        /// <summary>
        /// Most commands go through this engine. It is built in FormMain_Load with the revert menu
        /// item and toolbar button, and it gets _TreeViewHandler before the first load.
        /// </summary>
        private ConfigurationEngine _ConfigurationEngine;
        private StatusStripHandler _StatusStripHandler;
        private TreeViewHandler _TreeViewHandler;
        /// <summary>
        /// Fires on a thread-pool thread because no SynchronizingObject is set, so its Elapsed
        /// handler reaches controls through Invoke. The handler disables it first, so each restart
        /// gives one tick.
        /// </summary>
        private System.Timers.Timer _AfterSelectTimer = new System.Timers.Timer(500);

        /// <summary>
        /// SetVisibleCore reads this flag. While it is false the form cannot become visible. The
        /// argument constructor and the notify icon's Show command set it to true.
        /// </summary>
        private bool _AllowShow = false;
        /// <summary>
        /// False while LoadCurrentConfiguration rebuilds the tree. AfterSelect, KeyDown and
        /// AfterCheck ignore events raised during the rebuild while it is false.
        /// </summary>
        private bool _LoadFinished = false;
        /// <summary>
        /// True in communication mode and false in edit mode. Only menuExtrasEditMode_Click flips
        /// it.
        /// </summary>
        private bool _InCommunicationMode = false;

        #endregion


        #region ctor

        /// <summary>
        /// Only attaches the timer handler. InitializeComponent runs in the argument constructor,
        /// which chains here, so the handler is attached once whichever constructor is used.
        /// </summary>
        public FormMain()
        {
            _AfterSelectTimer.Elapsed += _AfterSelectTimer_Elapsed;
        }
        /// <summary>
        /// Makes the form showable, sets the UI language, builds the controls, then replaces the
        /// title and restores the saved window size and position.
        /// </summary>
        public FormMain(string[] args) : this()
        {
            // Handle arguments
            _AllowShow = true;
            // Reads the "lang" argument, passing "de" as the default value.
            string lang = args.GetArgumentValue("lang", "de");

            // Clone based on main thread
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(lang);
            // The UI culture is set before InitializeComponent because
            // ComponentResourceManager.ApplyResources picks localized texts and layouts by
            // CurrentUICulture. Changing it afterwards would leave the controls in the default
            // language.
            Localization.Setup(lang);

            // Create main form windows
            InitializeComponent();

            // Rebuild main title on general metadata because of changed title stored in designer
            Text = ExtensionMethods.AssemblyProduct;

            // Load persisted window metrics
            WindowMetricsProvider.ApplyMetrics(this);
        }

        public SplitContainer Splitter
        {
            get { return splitContainerMain; }
        }

        #endregion


        #region FormMain - Methods, delegates and events

        /// <summary>
        /// Equivalent to passing value when _AllowShow is true and false otherwise. For example,
        /// Application.Run with a form built by the parameterless constructor keeps it hidden until
        /// contextMenuNotifyShow_Click sets the flag and calls Show.
        /// </summary>
        protected override void SetVisibleCore(bool value) => base.SetVisibleCore(!_AllowShow ? _AllowShow : value);

        /// <summary>
        /// Loads the local Modbus2B-CON-Configuration.
        /// </summary>
        private void LoadCurrentConfiguration()
        {
            // Update UI
            _LoadFinished = false;
            // Nodes[0] is the root node that InitializeComponent loads from resources. Its
            // children are cleared and it gets a new ServerContainer, so the engine's Load refills
            // a fresh tree while repainting is suspended.
            mainTreeView.BeginUpdate();
            mainTreeView.Nodes[0].Nodes.Clear();
            mainTreeView.Nodes[0].Tag = new ServerContainer(_ClientController);

            // Update configuration
            if (!_ConfigurationEngine.Load())
            {
                // A failed load only shows a warning. The method still finishes, so the tree holds
                // whatever the engine managed to add.
                MessageBox.Show(
                Localization.Fetch(Localization.Context.MessageBox, "CouldNotLoadConfig"),
                ExtensionMethods.AssemblyProduct, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            // Process finished
            mainTreeView.EndUpdate();
            // Set after EndUpdate so that the selection changes below reach
            // mainTreeView_AfterSelect and start the timer.
            _LoadFinished = true;
            mainTreeView.Focus();
            // Clearing the selection first makes setting the root raise AfterSelect even when the
            // root was already selected. That way the grid always drops the previous container and
            // shows the new root container.
            mainTreeView.SelectedNode = null;
            mainTreeView.SelectedNode = mainTreeView.Nodes[0]; // [For resources release]
        }

        /// <summary>
        /// Order matters: the controller exists before the engine and status handler that take it,
        /// and the tree handler is created after the engine and assigned to it. OnLoadFinished is
        /// subscribed before the first load so that the title and template menu are built right
        /// away.
        /// </summary>
        private void FormMain_Load(object sender, EventArgs e)
        {
            // Prepare localized edit tool image
            toolStripEditMode.Image = Resources.Tool_active.ToBitmap();

            // Setup client controller
            _ClientController = new Controller(ExtensionSettings.BuildFromConfig());
            _ClientController.Start();

            // Adopt shared default number decimal separator
            VALTABEX.Project.Extensions.Connectivity.DAE.Tools.NumberFormat.NumberDecimalSeparator = string.IsNullOrEmpty(_ClientController.Settings.NumberDecimalSeparator) ?
                NumberFormatInfo.CurrentInfo.NumberDecimalSeparator : _ClientController.Settings.NumberDecimalSeparator;

            // Prepare status & tree controls
            _ConfigurationEngine = new ConfigurationEngine(new object[] { this.menuFileRevert, this.toolStripRevert }, _ClientController);
            // menuFileSave_Click uses menuExtrasActivateConfig.Enabled as its precondition for
            // saving, and that item is handed to the status handler here.
            _StatusStripHandler = new StatusStripHandler(mainStatusStrip, _ConfigurationEngine, _ClientController, new object[] {
                this.menuExtrasActivateConfig, this.menuExtrasStopServer, this.menuExtrasRestartServer },
                new object[]{this.menuExtrasStartServer});
            // The tree handler gets the device and object context menus along with the tree and
            // the engine.
            _TreeViewHandler = new TreeViewHandler(mainTreeView, _ConfigurationEngine, contextMenuDevice, contextMenuObject);
            _ConfigurationEngine.TreeViewHandler = _TreeViewHandler;
            _ConfigurationEngine.OnLoadFinished += _ConfigurationEngine_OnLoadFinished;

            // Load configuration
            LoadCurrentConfiguration();
        }

        /// <summary>
        /// Runs after each engine load. It puts the loaded file's name into the title and rebuilds
        /// the template submenu with one entry per company and one item per template file under it.
        /// </summary>
        private void _ConfigurationEngine_OnLoadFinished(object sender, ConfigurationEngineEventArgs e) {
            Text = string.Format("{0} - {1}", ExtensionMethods.AssemblyProduct, Path.GetFileName(e.ConfigFile));

            // Prepare template context menu
            contextMenuDeviceAddFromTemplate.DropDownItems.Clear();
            // With no template files the submenu stays cleared, and its Enabled state is left as
            // it was.
            if (_ConfigurationEngine.TemplateFileNames.Length > 0) {
                // Maps a company name to its submenu so that files from the same company share one
                // entry. The default comparer is case-sensitive, so "Acme" and "acme" would become
                // two entries.
                Dictionary<string, ToolStripMenuItem> vendorCache = new Dictionary<string, ToolStripMenuItem>();
                // Template paths are expected to look like TemplatesFolder\Company\File. After the
                // folder prefix is removed, splitting on either separator gives an empty first element,
                // so parts[1] is the vendor and parts[2] the file. For example,
                // "<folder>\Acme\meter.xml" yields "", "Acme", "meter.xml".
                foreach (string fileName in _ConfigurationEngine.TemplateFileNames.Sort()) {
                    string[] parts = fileName.Replace(_ConfigurationEngine.TemplatesFolder, string.Empty).Split('\\', '/');
                    var     pair = new {Company = parts[1], File = parts[2]};
                    if (!vendorCache.ContainsKey(pair.Company)) {
                        var company = new ToolStripMenuItem(pair.Company);
                        vendorCache.Add(pair.Company, company);
                        contextMenuDeviceAddFromTemplate.DropDownItems.Add(company);
                    }
                    // The item keeps the full template path in Tag, and
                    // contextMenuDeviceAddFromTemplate_Click reads it back from there.
                    var vendorFile = new ToolStripMenuItem(pair.File);
                    vendorFile.Tag = fileName;
                    vendorFile.Click += contextMenuDeviceAddFromTemplate_Click;
                    vendorCache[pair.Company].DropDownItems.Add(vendorFile);
                }
                contextMenuDeviceAddFromTemplate.Enabled = true;
            }
        }

        /// <summary>
        /// Runs before the window closes. It asks whether to save unsaved changes, leaves
        /// communication mode and, unless the close was cancelled, stores the window metrics and
        /// stops the controller.
        /// </summary>
        private void FormMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Acknowledge pending changes for persistence
            if (_ConfigurationEngine.IsChanged)
            {
                DialogResult result = MessageBox.Show(
                    Localization.Fetch(Localization.Context.MessageBox, "ConfirmConfigSave"),
                    ExtensionMethods.AssemblyProduct, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                // Yes saves and closes, No closes without saving, and Cancel keeps the form open.
                // A failed Save is shown and keeps the form open too.
                if (result == DialogResult.Yes && !_ConfigurationEngine.Save())
                {
                    MessageBox.Show(
                        Localization.Fetch(Localization.Context.MessageBox, "CouldNotSaveConfigB"),
                        ExtensionMethods.AssemblyProduct, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    e.Cancel = true;
                }
                else if (result == DialogResult.Cancel) e.Cancel = true;
            }

            // Revert communication mode if still set
            if (!e.Cancel && menuExtrasCommunicationMode.Checked) menuExtrasCommunicationMode_Click(sender, e);

            // Stop background service and persist window metrics
            if (!e.Cancel)
            {
                // These steps run only once the close is certain, so a cancelled close keeps the
                // controller running and the handler attached.
                WindowMetricsProvider.StoreMetrics(this);
                _ConfigurationEngine.OnLoadFinished -= _ConfigurationEngine_OnLoadFinished;
                if (_ClientController != null) _ClientController.Stop();
            }
        }

        private void menuFileOpen_Click(object sender, EventArgs e)
        {
            MessageBox.Show("Not yet...!");
        }

        /// <summary>
        /// Saving is refused with warning A while the activate item is disabled. Otherwise a false
        /// result from Save shows warning B.
        /// </summary>
        private void menuFileSave_Click(object sender, EventArgs e)
        {
            if(!menuExtrasActivateConfig.Enabled)
            {
                MessageBox.Show(
                    Localization.Fetch(Localization.Context.MessageBox, "CouldNotSaveConfigA"),
                    ExtensionMethods.AssemblyProduct, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else if (!_ConfigurationEngine.Save())
            {
                MessageBox.Show(
                    Localization.Fetch(Localization.Context.MessageBox, "CouldNotSaveConfigB"),
                    ExtensionMethods.AssemblyProduct, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void menuFileSaveAs_Click(object sender, EventArgs e)
        {
            MessageBox.Show("Not yet...!");
        }

        /// <summary>
        /// Reloading discards in-memory edits. The question is asked only when there are unsaved
        /// changes, and nothing happens if the user stays in communication mode.
        /// </summary>
        private void menuFileRevert_Click(object sender, EventArgs e)
        {
            if (verifyEditMode())
            {
                if (!_ConfigurationEngine.IsChanged || MessageBox.Show(
                    Localization.Fetch(Localization.Context.MessageBox, "ConfirmRecoverConfig"),
                    ExtensionMethods.AssemblyProduct, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    LoadCurrentConfiguration();
            }
        }

        /// <summary>
        /// When there are unsaved changes the user must confirm first. Otherwise the save dialog
        /// opens directly.
        /// </summary>
        private void menuFileExportCsv_Click(object sender, EventArgs e)
        {
            if (!_ConfigurationEngine.IsChanged || MessageBox.Show(
                Localization.Fetch(Localization.Context.MessageBox, "ConfirmSaveCSVexport"),
                ExtensionMethods.AssemblyProduct, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                saveFileDialog.Title = Localization.Fetch(Localization.Context.Dialog, "TitleExportCsv");
                saveFileDialog.Filter = Localization.Fetch(Localization.Context.Dialog, "FilterCsv");
                // The timestamp pattern begins with an underscore and the format string adds
                // another after the fixed prefix, so the suggested name has two underscores before
                // the date and time.
                saveFileDialog.FileName = string.Format("Modbus2B-CON_{0}.csv", DateTime.Now.ToString("_yyyyMMdd_HHmmss"));
                if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    _ConfigurationEngine.ExportCsv(saveFileDialog.FileName);
            }
        }

        /// <summary>
        /// Needs edit mode and always asks for confirmation. The import runs inside
        /// BeginUpdate/EndUpdate, then the root is selected so the grid shows fresh data.
        /// </summary>
        private void menuFileImportCsv_Click(object sender, EventArgs e)
        {
            if (verifyEditMode())
            {
                if (MessageBox.Show(
                    Localization.Fetch(Localization.Context.MessageBox, "ConfirmImportCSV"),
                    ExtensionMethods.AssemblyProduct, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    openFileDialog.Title = Localization.Fetch(Localization.Context.Dialog, "TitleImportCsv");
                    openFileDialog.Filter = Localization.Fetch(Localization.Context.Dialog, "FilterCsv");
                    if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        mainTreeView.BeginUpdate();
                        _ConfigurationEngine.ImportCsv(openFileDialog.FileName);
                        _TreeViewHandler.SelectRoot();
                        mainTreeView.EndUpdate();
                    }
                }
            }
        }

        private void menuFileQuit_Click(object sender, EventArgs e)
        {
            // Application.Exit raises FormClosing on open forms, so the save prompt and cleanup in
            // FormMain_FormClosing still run and can cancel the exit.
            Application.Exit();
        }

        /// <summary>
        /// Gate for commands that change the configuration. In edit mode it returns true at once.
        /// In communication mode it asks the user: Yes switches back to edit mode through the
        /// toggle handler and returns true, and No returns false so the caller does nothing.
        /// </summary>
        private bool verifyEditMode()
        {
            bool result = true;
            if (_InCommunicationMode) // Leave communication mode before
            {
               if (MessageBox.Show(
                    Localization.Fetch(Localization.Context.MessageBox, "ConfirmChangeMode"),
                    ExtensionMethods.AssemblyProduct, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    menuExtrasEditMode_Click(this, null);
                else result = false;
            }
            return result;
        }

        /// <summary>
        /// Passes null as the first argument and this form as the dialog owner, the same as the
        /// tree's context menu command.
        /// </summary>
        private void menuConfigurationDeviceAdd_Click(object sender, EventArgs e)
        {
            if (verifyEditMode()) _ConfigurationEngine.AddDeviceWithDialog(null, this);
        }

        /// <summary>
        /// Deletes the selected device without a confirmation, unlike the Delete key in
        /// mainTreeView_KeyDown.
        /// </summary>
        private void menuConfigurationDeviceDelete_Click(object sender, EventArgs e)
        {
            if (verifyEditMode())
            {
                if (mainTreeView.SelectedNode.Tag is DeviceContainer configContainer)
                    _ConfigurationEngine.DeleteDevice(configContainer.ModbusDevice);
            }
        }

        private void menuConfigurationObjectsAdd_Click(object sender, EventArgs e)
        {
            if (verifyEditMode())
            {
                if (mainTreeView.SelectedNode.Tag is DeviceContainer configContainer)
                    _ConfigurationEngine.AddObjectsWithDialog(configContainer.ModbusDevice, null, this);
            }
        }

        /// <summary>
        /// Acts only when the selected node holds an ObjectContainer and its parent node holds a
        /// DeviceContainer, which is how object nodes at level 2 sit under device nodes.
        /// </summary>
        private void menuConfigurationObjectDelete_Click(object sender, EventArgs e)
        {
            if (verifyEditMode())
            {
                var objectContainer = mainTreeView.SelectedNode.Tag as ObjectContainer;
                var deviceContainer = mainTreeView.SelectedNode.Parent.Tag as DeviceContainer;
                if (objectContainer != null && deviceContainer != null)
                    _ConfigurationEngine.DeleteObject(deviceContainer.ModbusDevice, objectContainer.ModbusObject);
            }
        }

        #region Status bar commands

        /// <summary>
        /// Activation uses the saved file. Unsaved changes must be saved first, and choosing No or
        /// a failed save stops the activation. Errors from the controller are logged, not shown.
        /// </summary>
        private void menuExtrasActivateConfig_Click(object sender, EventArgs e)
        {
            bool saved = true;
            if (_ConfigurationEngine.IsChanged)
            {
                DialogResult result = MessageBox.Show(
                    Localization.Fetch(Localization.Context.MessageBox, "ConfirmSaveActivate"),
                    ExtensionMethods.AssemblyProduct, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (result == DialogResult.Yes)
                {
                    if (!_ConfigurationEngine.Save())
                    {
                        MessageBox.Show(
                            Localization.Fetch(Localization.Context.MessageBox, "CouldNotSaveConfigB"),
                            ExtensionMethods.AssemblyProduct, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        saved = false;
                    }
                }
                else saved = false;
            }

            if(saved)
            {
                try
                {
                    _ClientController.ActivateConfiguration(_ConfigurationEngine.LastConfigFile);
                }
                catch (Exception ex)
                {
                    string prefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                    DebugEngine.CreateLogEntry(prefix + ex.Message, EventLogEntryType.Error);
                }
            }
        }

        /// <summary>
        /// The information message follows the call directly. Unlike restart, this call has no
        /// try/catch.
        /// </summary>
        private void menuExtrasStopServer_Click(object sender, EventArgs e)
        {
            _ClientController.StopService();
            MessageBox.Show(
                Localization.Fetch(Localization.Context.MessageBox, "StopService"),
                ExtensionMethods.AssemblyProduct, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void menuExtrasStartServer_Click(object sender, EventArgs e)
        {
            _ClientController.StartService();
            MessageBox.Show(
                Localization.Fetch(Localization.Context.MessageBox, "StartService"),
                ExtensionMethods.AssemblyProduct, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// The item is disabled for the length of the call and enabled again after both success and
        /// a logged failure.
        /// </summary>
        private void menuExtrasRestartServer_Click(object sender, EventArgs e)
        {
            menuExtrasRestartServer.Enabled = false;
            try
            {
                _ClientController.RestartServer();
                MessageBox.Show(
                    Localization.Fetch(Localization.Context.MessageBox, "RestartService"),
                    ExtensionMethods.AssemblyProduct, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                string prefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(prefix + ex.Message, EventLogEntryType.Error);
            }
            menuExtrasRestartServer.Enabled = true;
        }

        /// <summary>
        /// One toggle serves both mode commands and keeps the menu items and toolbar buttons in
        /// sync. For example, going from edit to communication unchecks edit, checks communication,
        /// disables the grid and turns on the shared device and object polling timers. The next
        /// call reverses all of this.
        /// </summary>
        private void menuExtrasEditMode_Click(object sender, EventArgs e)
        {
            // Update general mode and synchronize states
            _InCommunicationMode = !_InCommunicationMode;
            menuExtrasEditMode.Checked = !_InCommunicationMode;
            toolStripEditMode.Checked = !_InCommunicationMode;
            toolStripEditMode.Image = _InCommunicationMode ? Resources.Tool.ToBitmap() : Resources.Tool_active.ToBitmap();
            menuExtrasCommunicationMode.Checked = _InCommunicationMode;
            toolStripCommunicationMode.Checked = _InCommunicationMode;
            toolStripCommunicationMode.Image = _InCommunicationMode ? Resources.Start_active.ToBitmap() : Resources.Start.ToBitmap();

            // Toggle usage of edit controls
            mainPropertyGrid.Enabled = !_InCommunicationMode;
            DeviceContainer.AvailabilityPollingTimer.Enabled = _InCommunicationMode;
            ObjectContainer.ValuePollingTimer.Enabled = _InCommunicationMode;
        }

        /// <summary>
        /// Clicking either mode command flips the mode. Clicking communication mode while already
        /// in it therefore returns to edit mode.
        /// </summary>
        private void menuExtrasCommunicationMode_Click(object sender, EventArgs e) { menuExtrasEditMode_Click(sender, e); }

        #endregion Status bar commands

        private void menuHelpShowHelp_Click(object sender, EventArgs e)
        {
            // Opens the compiled help file by its relative name.
            Help.ShowHelp(this, "Modbus2B-CON-DE.chm");
        }

        private void menuHelpInfo_Click(object sender, EventArgs e)
        {
            // The about box shows the strings the controller returns.
            string[] info = _ClientController.GetEvalInfo();
            AboutBox box = new AboutBox(info);
            box.ShowDialog(this);
        }

        /// <summary>
        /// The toolbar buttons forward to the menu handlers, so both paths behave the same.
        /// </summary>
        private void toolStripSave_Click(object sender, EventArgs e) { menuFileSave_Click(sender, e); }
        private void toolStripRevert_Click(object sender, EventArgs e) { menuFileRevert_Click(sender, e); }
        private void toolStripExportCsv_Click(object sender, EventArgs e) { menuFileExportCsv_Click(sender, e); }
        private void toolStripImportCsv_Click(object sender, EventArgs e) { menuFileImportCsv_Click(sender, e); }
        private void toolStripShowHelp_Click(object sender, EventArgs e) { menuHelpShowHelp_Click(sender, e); }
        private void toolStripEditMode_Click(object sender, EventArgs e) { menuExtrasEditMode_Click(sender, e); }
        private void toolStripCommunicationMode_Click(object sender, EventArgs e) { menuExtrasCommunicationMode_Click(sender, e); }

        /// <summary>
        /// TreeView does not select a node on right-click. Selecting it here means context menu
        /// commands act on the clicked node through SelectedNode.
        /// </summary>
        private void mainTreeView_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            mainTreeView.SelectedNode = e.Node;
        }

        /// <summary>
        /// Container PropertyChanged events can come from timer threads. In that case the method
        /// calls itself again on the grid's thread through Invoke, and only that call refreshes.
        /// Exceptions are logged, not thrown.
        /// </summary>
        private void RefreshGrid()
        {
            try
            {
                if (mainPropertyGrid.InvokeRequired)
                {
                    RefreshGridMethod method = new RefreshGridMethod(RefreshGrid);
                    mainPropertyGrid.Invoke(method);
                }
                else mainPropertyGrid.Refresh();
            }
            catch (Exception ex)
            {
                string prefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(prefix + ex.Message, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Hooked only to the container shown in the grid, so a change elsewhere does not refresh
        /// the grid.
        /// </summary>
        private void configContainer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RefreshGrid();
        }

        /// <summary>
        /// Fordert Zugriff auf die angeforderte Node an, auch wenn gerade z.B. die Clientseitige
        /// Gerätesichtbarkeits-Überprüfung durchgeführt wird
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _AfterSelectTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Disabled first so the tick runs once. A new AfterSelect restarts it.
                _AfterSelectTimer.Enabled = false;
                TreeNode node = null;
                // SelectedNode is read on the UI thread. With no selection the grid and menus stay
                // as they were.
                mainTreeView.Invoke((MethodInvoker)delegate { node = mainTreeView.SelectedNode; });
                if (node == null) return;

                // Unhooks the container shown so far and clears the shared GridDevice or
                // GridObject reference, so events from the old selection stop refreshing the grid.
                DeviceContainer deviceContainer = mainPropertyGrid.SelectedObject as DeviceContainer;
                if (deviceContainer != null)
                {
                    DeviceContainer.GridDevice = null;
                    deviceContainer.PropertyChanged -= configContainer_PropertyChanged;
                }
                ObjectContainer objectContainer = mainPropertyGrid.SelectedObject as ObjectContainer;
                if (objectContainer != null)
                {
                    ObjectContainer.GridObject = null;
                    objectContainer.PropertyChanged -= configContainer_PropertyChanged;
                }
                // The new selection's Tag goes into the grid on the UI thread. It may be a server,
                // device or object container.
                mainPropertyGrid.Invoke((MethodInvoker)delegate { mainPropertyGrid.SelectedObject = node.Tag; });

                // Hooks the new container and publishes it through the static GridDevice or
                // GridObject. For an object, the read request is set up with its parent node's
                // device container.
                deviceContainer = mainPropertyGrid.SelectedObject as DeviceContainer;
                if (deviceContainer != null)
                {
                    deviceContainer.PropertyChanged += configContainer_PropertyChanged;
                    DeviceContainer.GridDevice = deviceContainer;
                }
                objectContainer = mainPropertyGrid.SelectedObject as ObjectContainer;
                if (objectContainer != null)
                {
                    objectContainer.PropertyChanged += configContainer_PropertyChanged;
                    ObjectContainer.GridObject = objectContainer;
                    ObjectContainer.SetupReadRequest(node.Parent.Tag as DeviceContainer);
                }

                // Update querying commands in main context
                bool onDeviceLevel = node.Level == 1;
                // Level 0 is the server root, 1 a device and 2 an object. Selecting an object, for
                // example, enables only object deletion, and selecting a device enables device
                // deletion and adding objects.
                bool onObjectLevel = node.Level == 2;
                menuConfigurationDeviceDelete.Enabled = onDeviceLevel;
                menuConfigurationObjectsAdd.Enabled = onDeviceLevel;
                menuConfigurationObjectDelete.Enabled = onObjectLevel;
            }
            catch (Exception ex)
            {
                string prefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(prefix + ex.Message, EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Disabling and then enabling the timer restarts its 500 ms interval. Quick arrow-key
        /// moves through the tree therefore update the grid once, for the node where the user
        /// stops.
        /// </summary>
        private void mainTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (_LoadFinished)
            {
                _AfterSelectTimer.Enabled = false;
                _AfterSelectTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Delete removes a selected object at once. A selected device is removed only after a
        /// confirmation that names it. The root is ignored.
        /// </summary>
        private void mainTreeView_KeyDown(object sender, KeyEventArgs e)
        {
            if (_LoadFinished)
            {
                if (e.KeyCode == Keys.Delete && verifyEditMode())
                {
                    var objectContainer = mainTreeView.SelectedNode.Tag as ObjectContainer;
                    if (objectContainer != null)
                    {
                        var deviceContainer = mainTreeView.SelectedNode.Parent.Tag as DeviceContainer;
                        if (deviceContainer != null)
                            _ConfigurationEngine.DeleteObject(deviceContainer.ModbusDevice, objectContainer.ModbusObject);
                    }
                    else
                    {
                        var deviceContainer = mainTreeView.SelectedNode.Tag as DeviceContainer;
                        if (deviceContainer != null)
                        {
                            if (MessageBox.Show(
                                string.Format(Localization.Fetch(Localization.Context.MessageBox, "ConfirmRemoveDevice"), deviceContainer.Name),
                                ExtensionMethods.AssemblyProduct, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                                _ConfigurationEngine.DeleteDevice(deviceContainer.ModbusDevice);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// On device and object levels, letters, digits, Escape and Backspace go to the tree
        /// filter. Marking them handled stops the TreeView's own incremental search.
        /// </summary>
        private void mainTreeView_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (mainTreeView.SelectedNode.Level > 0)
            {
                if (Char.IsLetterOrDigit(e.KeyChar) || e.KeyChar == (char)Keys.Escape ||
                    e.KeyChar == (char)Keys.Back)
                {
                    _TreeViewHandler.RequestTreeFilter(e.KeyChar);
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Runs before the tree gets the key. Backspace is turned into a KeyPress for the filter.
        /// On device and object levels, Shift+Up and Shift+Down move the selected node among its
        /// siblings, and the configuration is marked changed only when the move returns true.
        /// Returning true consumes the key.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (mainTreeView.Focused)
            {
                if (keyData == Keys.Back)
                {
                    mainTreeView_KeyPress(null, new KeyPressEventArgs((char)keyData));
                    return true;
                }

                if (mainTreeView.SelectedNode.Level > 0)
                {
                    if (keyData == (Keys.Up | Keys.Shift))
                    {
                        if (mainTreeView.SelectedNode.MoveUp(true, true)) _ConfigurationEngine.AdoptChange();
                        mainTreeView.HideCheckBoxes();
                        return true;
                    }
                    else if (keyData == (Keys.Down | Keys.Shift))
                    {
                        if (mainTreeView.SelectedNode.MoveDown(true, true)) _ConfigurationEngine.AdoptChange();
                        mainTreeView.HideCheckBoxes();
                        return true;
                    }
                }
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Refresh dependend states for NOT enabled node on object checkbox toggle
        /// </summary>
        private void mainTreeView_AfterCheck(object sender, TreeViewEventArgs e)
        {
            // Checkboxes on root and device nodes get no configuration effect. At object level,
            // Active is written and the change recorded only when it differs from the checkbox.
            // Setting a checkbox to the state it already has therefore changes nothing.
            if (_LoadFinished)
            {
                if (e.Node.Level < 2) mainTreeView.HideCheckBoxes();
                else
                {
                    ObjectContainer objectContainer = e.Node.Tag as ObjectContainer;
                    if (objectContainer != null)
                    {
                        if (objectContainer.Active != e.Node.Checked)
                        {
                            objectContainer.Active = e.Node.Checked;
                            objectContainer.IsChanged = true;
                            _ConfigurationEngine.AdoptChange();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Drag and drop handlers
        /// </summary>
        private void mainTreeView_ItemDrag(object sender, ItemDragEventArgs e)
        {
            // Selects the dragged node and passes the TreeNode itself as drag data. DragOver and
            // DragDrop read it back with GetData(typeof(TreeNode)).
            TreeNode dragNode = (TreeNode)e.Item;
            mainTreeView.SelectedNode = dragNode;
            DoDragDrop(e.Item, DragDropEffects.Move);
        }

        /// <summary>
        /// A drop is allowed only onto another node with the same parent. For example, an object
        /// can move among objects of the same device but not onto another device's object, and
        /// devices can be reordered under the root.
        /// </summary>
        private void mainTreeView_DragOver(object sender, DragEventArgs e)
        {
            Point pt = mainTreeView.PointToClient(new Point(e.X, e.Y));
            TreeNode targetNode = mainTreeView.GetNodeAt(pt);
            TreeNode dragNode = (TreeNode)e.Data.GetData(typeof(TreeNode));

            if (targetNode != null && !dragNode.Equals(targetNode) && dragNode.Parent == targetNode.Parent)
                e.Effect = DragDropEffects.Move;
            else
                e.Effect = DragDropEffects.None;
        }

        /// <summary>
        /// DragOver has already made the target a sibling of the dragged node, so parentNode is
        /// set. destIndex is taken before Remove. For siblings A,B,C,D, dropping A on C gives index
        /// 2 and the order B,C,A,D. Dropping D on B gives index 1 and the order A,D,B,C. Afterwards
        /// the sort index is rebuilt and the change recorded.
        /// </summary>
        private void mainTreeView_DragDrop(object sender, DragEventArgs e)
        {
            Point pt = mainTreeView.PointToClient(new Point(e.X, e.Y));
            TreeNode targetNode = mainTreeView.GetNodeAt(pt);
            TreeNode dragNode = (TreeNode)e.Data.GetData(typeof(TreeNode));

            TreeNode parentNode = targetNode.Parent;
            int destIndex = parentNode.Nodes.IndexOf(targetNode);
            dragNode.Remove();
            parentNode.Nodes.Insert(destIndex, dragNode);
            mainTreeView.SelectedNode = dragNode;
            mainTreeView.HideCheckBoxes();

            _TreeViewHandler.RebuildSortIndex();
            _ConfigurationEngine.AdoptChange();
        }
        
        /// <summary>
        /// Handles grid edits by the type of the selected node's Tag. Server edits are marked
        /// changed. Object edits copy the name to the node text. Device edits are checked for a
        /// clashing name and location before they are accepted.
        /// </summary>
        private void mainPropertyGrid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            ServerContainer serverContainer = mainTreeView.SelectedNode.Tag as ServerContainer;
            if (serverContainer != null)
            {
                serverContainer.IsChanged = true;
                _ConfigurationEngine.AdoptChange();
            }
            else
            {
                var deviceContainer = mainTreeView.SelectedNode.Tag as DeviceContainer;
                // The name check runs only when the name differs from the node text, and it
                // ignores case. For example, renaming a device to "pump2" is rejected and undone
                // when another device node is called "PUMP2".
                if (deviceContainer != null)
                {
                    // Remark: Issue already settled when more than one node exists with same name (Verify by '_TreeViewHandler.GetDeviceNodes()'!)
                    if (deviceContainer.Name != mainTreeView.SelectedNode.Text &&
                        _TreeViewHandler.GetDeviceNodes().Where(n => n != mainTreeView.SelectedNode && n.Text.ToLower() == deviceContainer.Name.ToLower()).FirstOrDefault()
                        != null)
                    {
                        MessageBox.Show(string.Format(
                                Localization.Fetch(Localization.Context.MessageBox, "DeviceExistsName"), deviceContainer.Name),
                                ExtensionMethods.AssemblyProduct, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        deviceContainer.Name = (string)e.OldValue;
                        mainPropertyGrid.Focus();
                    }
                    else
                    {
                        // The location check runs on every accepted device edit and excludes the
                        // device's own ID. On a clash only the property that was just edited is
                        // reset, matched by grid label against the property names.
                        var sameLocation = _TreeViewHandler.GetDeviceByUnitizedLocation(deviceContainer.UnitizedLocation, deviceContainer.ID);
                        if (sameLocation != null)
                        {
                            MessageBox.Show(string.Format(
                                Localization.Fetch(Localization.Context.MessageBox, "DeviceExistsIpUnitId"),
                                sameLocation.Location, sameLocation.UnitId, sameLocation.Name),
                                ExtensionMethods.AssemblyProduct, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            switch (e.ChangedItem.Label)
                            {
                                case nameof(DeviceContainer.Location):
                                    deviceContainer.Location = (string)e.OldValue;
                                    break;

                                case nameof(DeviceContainer.UnitId):
                                    deviceContainer.UnitId = (int)e.OldValue;
                                    break;
                            }
                            mainPropertyGrid.Focus();
                        }
                        else
                        {
                            // On success the node text follows the name, so later name checks
                            // compare against the accepted value.
                            mainTreeView.SelectedNode.Text = deviceContainer.Name;
                            deviceContainer.IsChanged = true;
                            _ConfigurationEngine.AdoptChange();
                        }
                    }
                }
                else
                {
                    // Object names get no uniqueness check; the node text simply follows the name.
                    var objectContainer = mainTreeView.SelectedNode.Tag as ObjectContainer;
                    if (objectContainer != null)
                    {
                        mainTreeView.SelectedNode.Text = objectContainer.Name;
                        objectContainer.IsChanged = true;
                        _ConfigurationEngine.AdoptChange();
                    }
                }
            }
        }

        private void contextMenuModbusDeviceAdd_Click(object sender, EventArgs e)
        {
            if (verifyEditMode()) _ConfigurationEngine.AddDeviceWithDialog(null, this);
        }

        private void contextMenuDeviceDelete_Click(object sender, EventArgs e)
        {
            if (verifyEditMode())
            {
                if (mainTreeView.SelectedNode.Tag is DeviceContainer configContainer)
                    _ConfigurationEngine.DeleteDevice(configContainer.ModbusDevice);
            }
        }

        private void contextMenuDeviceObjectsAdd_Click(object sender, EventArgs e)
        {
            if (verifyEditMode())
            {
                if (mainTreeView.SelectedNode.Tag is DeviceContainer configContainer)
                    _ConfigurationEngine.AddObjectsWithDialog(configContainer.ModbusDevice, null, this);
            }
        }

        /// <summary>
        /// The template items created in _ConfigurationEngine_OnLoadFinished call this handler.
        /// Each item's Tag holds the full template path.
        /// </summary>
        private void contextMenuDeviceAddFromTemplate_Click(object sender, EventArgs e)
        {
            if (verifyEditMode())
            {
                if (mainTreeView.SelectedNode.Tag is DeviceContainer configContainer)
                {
                    var item = sender as ToolStripMenuItem;
                    _ConfigurationEngine.AddObjectsFromTemplate(configContainer.ModbusDevice, (string)item.Tag);
                }
            }
        }

        /// <summary>
        /// Sets the checkbox of each object node. Each change raises mainTreeView_AfterCheck, which
        /// updates Active and records the change. This path does not call verifyEditMode.
        /// </summary>
        private void contextMenuDeviceObjectsActivateAll_Click(object sender, EventArgs e)
        {
            var configContainer = mainTreeView.SelectedNode.Tag as DeviceContainer;
            if (configContainer != null)
            {
                foreach (TreeNode subNode in _TreeViewHandler.GetObjectNodes(mainTreeView.SelectedNode)) subNode.Checked = true;
                mainTreeView.HideCheckBoxes();
            }
        }

        private void contextMenuDeviceObjectsDeactivateAll_Click(object sender, EventArgs e)
        {
            var configContainer = mainTreeView.SelectedNode.Tag as DeviceContainer;
            if (configContainer != null)
            {
                foreach (TreeNode subNode in _TreeViewHandler.GetObjectNodes(mainTreeView.SelectedNode)) subNode.Checked = false;
                mainTreeView.HideCheckBoxes();
            }
        }

        /// <summary>
        /// Needs edit mode, and acts only when a device node is selected.
        /// </summary>
        private void contextMenuDeviceObjectsDeleteAll_Click(object sender, EventArgs e)
        {
            if (verifyEditMode())
            {
                var configContainer = mainTreeView.SelectedNode.Tag as DeviceContainer;
                if (configContainer != null)
                    _ConfigurationEngine.DeleteAllObjects(configContainer.ModbusDevice);
            }
        }

        /// <summary>
        /// Needs edit mode and a selected device node. The symbol file import runs with tree
        /// repainting suspended.
        /// </summary>
        private void contextMenuDeviceImportSym_Click(object sender, EventArgs e)
        {
            if (verifyEditMode())
            {
                if (mainTreeView.SelectedNode.Tag is DeviceContainer configContainer)
                {
                    openFileDialog.Title = Localization.Fetch(Localization.Context.Dialog, "TitleImportSym");
                    openFileDialog.Filter = Localization.Fetch(Localization.Context.Dialog, "FilterSym");
                    if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        mainTreeView.BeginUpdate();
                        _ConfigurationEngine.ImportSymbolFile(configContainer.ModbusDevice, openFileDialog.FileName);
                        mainTreeView.EndUpdate();
                    }
                }
            }
        }

        private void contextMenuObjectDelete_Click(object sender, EventArgs e)
        {
            if (verifyEditMode())
            {
                var objectContainer = mainTreeView.SelectedNode.Tag as ObjectContainer;
                var deviceContainer = mainTreeView.SelectedNode.Parent.Tag as DeviceContainer;
                if (objectContainer != null && deviceContainer != null)
                    _ConfigurationEngine.DeleteObject(deviceContainer.ModbusDevice, objectContainer.ModbusObject);
            }
        }

        #region Notify icon

        private void contextMenuNotifyShow_Click(object sender, EventArgs e)
        {
            // The flag is set before Show so that SetVisibleCore lets the form become visible.
            _AllowShow = true;
            Show();
        }

        private void contextMenuNotifyQuit_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }

        /// <summary>
        /// A double-click on the tray icon does the same as its Show command.
        /// </summary>
        private void notifyIcon_DoubleClick(object sender, EventArgs e) { contextMenuNotifyShow_Click(sender, e); }

        #endregion Notify icon

        #endregion FormMain - Methods and delegates
    }
}
