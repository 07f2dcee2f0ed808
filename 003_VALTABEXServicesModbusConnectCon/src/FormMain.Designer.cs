using VALTABEX.Services.ModbusConnect.Configurator.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace VALTABEX.Services.ModbusConnect.Configurator
{
    public partial class FormMain
    { 
        #region Members

        #region Window controls

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.SplitContainer splitContainerMain;
        private System.Windows.Forms.StatusStrip mainStatusStrip;
        private System.Windows.Forms.MenuStrip mainMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem menuFile;
        private System.Windows.Forms.ToolStripMenuItem menuExtras;
        private System.Windows.Forms.ToolStripMenuItem menuConfiguration;
        private System.Windows.Forms.ToolStripMenuItem menuFileSave;
        private System.Windows.Forms.ImageList imageListTree;
        private System.Windows.Forms.ContextMenuStrip contextMenuDevice;
        private System.Windows.Forms.ToolStripMenuItem contextMenuDeviceObjectsAdd;
        private System.Windows.Forms.ToolStripMenuItem contextMenuDeviceDelete;
        private System.Windows.Forms.ToolStripMenuItem menuConfigurationDeviceAdd;
        private System.Windows.Forms.ToolStripMenuItem menuConfigurationDeviceDelete;
        private System.Windows.Forms.ToolStripMenuItem menuExtrasRestartServer;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem menuConfigurationObjectsAdd;
        private System.Windows.Forms.ToolStripMenuItem menuConfigurationObjectDelete;
        private System.Windows.Forms.ContextMenuStrip contextMenuObject;
        private System.Windows.Forms.ToolStripMenuItem contextMenuObjectDelete;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem contextMenuDeviceImportSym;
        private System.Windows.Forms.ToolStripMenuItem menuFileExportCsv;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem3;
        private System.Windows.Forms.ToolStripMenuItem menuFileImportCsv;
        private System.Windows.Forms.ToolStripMenuItem menuFileOpen;
        private System.Windows.Forms.ToolStripMenuItem menuFileSaveAs;
        private System.Windows.Forms.ToolStripMenuItem menuExtrasActivateConfig;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem4;
        private System.Windows.Forms.ToolStripMenuItem menuFileQuit;
        private System.Windows.Forms.ToolStripMenuItem menuHelp;
        private System.Windows.Forms.ToolStripMenuItem menuHelpInfo;
        private System.Windows.Forms.ToolStripMenuItem contextMenuDeviceObjectsActivateAll;
        private System.Windows.Forms.ToolStripMenuItem contextMenuDeviceObjectsDeactivateAll;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem5;
        private System.Windows.Forms.ToolStripMenuItem contextMenuDeviceObjectsDeleteAll;
        private System.Windows.Forms.NotifyIcon notifyIcon;
        private System.Windows.Forms.ContextMenuStrip contextMenuNotify;
        private System.Windows.Forms.ToolStripMenuItem contextMenuNotifyShow;
        private System.Windows.Forms.ToolStripMenuItem contextMenuNotifyQuit;
        private System.Windows.Forms.ToolStripMenuItem menuHelpShowHelp;
        private System.Windows.Forms.ToolStripMenuItem menuFileRevert;
        private System.Windows.Forms.ToolStripMenuItem menuExtrasStopServer;
        private System.Windows.Forms.ToolStripMenuItem menuExtrasStartServer;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem6;
        private System.Windows.Forms.ToolStripMenuItem menuExtrasEditMode;
        private System.Windows.Forms.ToolStripMenuItem menuExtrasCommunicationMode;
        private System.Windows.Forms.ToolStripStatusLabel statusStripServerInfo;
        private System.Windows.Forms.PropertyGrid mainPropertyGrid;
        private System.Windows.Forms.TreeView mainTreeView;
        private System.Windows.Forms.ToolStrip mainToolStrip;
        private System.Windows.Forms.ToolStripButton toolStripSave;
        private System.Windows.Forms.ToolStripButton toolStripExportCsv;
        private System.Windows.Forms.ToolStripButton toolStripImportCsv;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton toolStripShowHelp;
        private System.Windows.Forms.ToolStripButton toolStripRevert;
        private System.Windows.Forms.ToolStripButton toolStripEditMode;
        private System.Windows.Forms.ToolStripButton toolStripCommunicationMode;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripStatusLabel statusStripChangesLocked;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem7;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripStatusLabel statusStripSpacer;
        private ToolStripStatusLabel statusStripConfigState;
        private ContextMenuStrip contextMenuModbus;
        private ToolStripMenuItem contextMenuModbusDeviceAdd;
        private ToolStripMenuItem contextMenuDeviceAddFromTemplate;
        private SaveFileDialog saveFileDialog;
        private OpenFileDialog openFileDialog;

        #endregion Window controls

        #endregion Members

        #region FormMain - Methods and delegates

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code	

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
            this.splitContainerMain = new System.Windows.Forms.SplitContainer();
            this.mainTreeView = new System.Windows.Forms.TreeView();
            this.contextMenuModbus = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.contextMenuModbusDeviceAdd = new System.Windows.Forms.ToolStripMenuItem();
            this.imageListTree = new System.Windows.Forms.ImageList(this.components);
            this.mainPropertyGrid = new System.Windows.Forms.PropertyGrid();
            this.mainStatusStrip = new System.Windows.Forms.StatusStrip();
            this.statusStripConfigState = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusStripChangesLocked = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusStripSpacer = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusStripServerInfo = new System.Windows.Forms.ToolStripStatusLabel();
            this.mainMenuStrip = new System.Windows.Forms.MenuStrip();
            this.menuFile = new System.Windows.Forms.ToolStripMenuItem();
            this.menuFileOpen = new System.Windows.Forms.ToolStripMenuItem();
            this.menuFileSave = new System.Windows.Forms.ToolStripMenuItem();
            this.menuFileSaveAs = new System.Windows.Forms.ToolStripMenuItem();
            this.menuFileRevert = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            this.menuFileExportCsv = new System.Windows.Forms.ToolStripMenuItem();
            this.menuFileImportCsv = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripSeparator();
            this.menuFileQuit = new System.Windows.Forms.ToolStripMenuItem();
            this.menuConfiguration = new System.Windows.Forms.ToolStripMenuItem();
            this.menuConfigurationDeviceAdd = new System.Windows.Forms.ToolStripMenuItem();
            this.menuConfigurationDeviceDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.menuConfigurationObjectsAdd = new System.Windows.Forms.ToolStripMenuItem();
            this.menuConfigurationObjectDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.menuExtras = new System.Windows.Forms.ToolStripMenuItem();
            this.menuExtrasActivateConfig = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem7 = new System.Windows.Forms.ToolStripSeparator();
            this.menuExtrasStopServer = new System.Windows.Forms.ToolStripMenuItem();
            this.menuExtrasStartServer = new System.Windows.Forms.ToolStripMenuItem();
            this.menuExtrasRestartServer = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem6 = new System.Windows.Forms.ToolStripSeparator();
            this.menuExtrasEditMode = new System.Windows.Forms.ToolStripMenuItem();
            this.menuExtrasCommunicationMode = new System.Windows.Forms.ToolStripMenuItem();
            this.menuHelp = new System.Windows.Forms.ToolStripMenuItem();
            this.menuHelpShowHelp = new System.Windows.Forms.ToolStripMenuItem();
            this.menuHelpInfo = new System.Windows.Forms.ToolStripMenuItem();
            this.mainToolStrip = new System.Windows.Forms.ToolStrip();
            this.toolStripSave = new System.Windows.Forms.ToolStripButton();
            this.toolStripRevert = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripExportCsv = new System.Windows.Forms.ToolStripButton();
            this.toolStripImportCsv = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripEditMode = new System.Windows.Forms.ToolStripButton();
            this.toolStripCommunicationMode = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripShowHelp = new System.Windows.Forms.ToolStripButton();
            this.contextMenuDevice = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.contextMenuDeviceDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuDeviceObjectsAdd = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem5 = new System.Windows.Forms.ToolStripSeparator();
            this.contextMenuDeviceObjectsActivateAll = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuDeviceObjectsDeactivateAll = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuDeviceObjectsDeleteAll = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.contextMenuDeviceImportSym = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuDeviceAddFromTemplate = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuObject = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.contextMenuObjectDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuNotify = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.contextMenuNotifyShow = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuNotifyQuit = new System.Windows.Forms.ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerMain)).BeginInit();
            this.splitContainerMain.Panel1.SuspendLayout();
            this.splitContainerMain.Panel2.SuspendLayout();
            this.splitContainerMain.SuspendLayout();
            this.contextMenuModbus.SuspendLayout();
            this.mainStatusStrip.SuspendLayout();
            this.mainMenuStrip.SuspendLayout();
            this.mainToolStrip.SuspendLayout();
            this.contextMenuDevice.SuspendLayout();
            this.contextMenuObject.SuspendLayout();
            this.contextMenuNotify.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainerMain
            // 
            resources.ApplyResources(this.splitContainerMain, "splitContainerMain");
            this.splitContainerMain.Name = "splitContainerMain";
            // 
            // splitContainerMain.Panel1
            // 
            this.splitContainerMain.Panel1.Controls.Add(this.mainTreeView);
            // 
            // splitContainerMain.Panel2
            // 
            this.splitContainerMain.Panel2.Controls.Add(this.mainPropertyGrid);
            // 
            // mainTreeView
            // 
            this.mainTreeView.AllowDrop = true;
            this.mainTreeView.CheckBoxes = true;
            this.mainTreeView.ContextMenuStrip = this.contextMenuModbus;
            resources.ApplyResources(this.mainTreeView, "mainTreeView");
            this.mainTreeView.HideSelection = false;
            this.mainTreeView.ImageList = this.imageListTree;
            this.mainTreeView.Name = "mainTreeView";
            this.mainTreeView.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            ((System.Windows.Forms.TreeNode)(resources.GetObject("mainTreeView.Nodes")))});
            this.mainTreeView.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.mainTreeView_AfterCheck);
            this.mainTreeView.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.mainTreeView_ItemDrag);
            this.mainTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.mainTreeView_AfterSelect);
            this.mainTreeView.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.mainTreeView_NodeMouseClick);
            this.mainTreeView.DragDrop += new System.Windows.Forms.DragEventHandler(this.mainTreeView_DragDrop);
            this.mainTreeView.DragOver += new System.Windows.Forms.DragEventHandler(this.mainTreeView_DragOver);
            this.mainTreeView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.mainTreeView_KeyDown);
            this.mainTreeView.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.mainTreeView_KeyPress);
            // 
            // contextMenuModbus
            // 
            this.contextMenuModbus.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.contextMenuModbusDeviceAdd});
            this.contextMenuModbus.Name = "contextMenuStrip1";
            resources.ApplyResources(this.contextMenuModbus, "contextMenuModbus");
            // 
            // contextMenuModbusDeviceAdd
            // 
            this.contextMenuModbusDeviceAdd.Name = "contextMenuModbusDeviceAdd";
            resources.ApplyResources(this.contextMenuModbusDeviceAdd, "contextMenuModbusDeviceAdd");
            this.contextMenuModbusDeviceAdd.Click += new System.EventHandler(this.contextMenuModbusDeviceAdd_Click);
            // 
            // imageListTree
            // 
            this.imageListTree.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListTree.ImageStream")));
            this.imageListTree.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListTree.Images.SetKeyName(0, "Computer.ico");
            this.imageListTree.Images.SetKeyName(1, "Hdd Network.ico");
            this.imageListTree.Images.SetKeyName(2, "Dots.ico");
            this.imageListTree.Images.SetKeyName(3, "Application.ico");
            this.imageListTree.Images.SetKeyName(4, "Hdd Network-valid.ico");
            this.imageListTree.Images.SetKeyName(5, "Hdd Network-invalid.ico");
            // 
            // mainPropertyGrid
            // 
            resources.ApplyResources(this.mainPropertyGrid, "mainPropertyGrid");
            this.mainPropertyGrid.LineColor = System.Drawing.SystemColors.ControlDark;
            this.mainPropertyGrid.Name = "mainPropertyGrid";
            this.mainPropertyGrid.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.mainPropertyGrid_PropertyValueChanged);
            // 
            // mainStatusStrip
            // 
            this.mainStatusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.statusStripConfigState,
            this.statusStripChangesLocked,
            this.statusStripSpacer,
            this.statusStripServerInfo});
            resources.ApplyResources(this.mainStatusStrip, "mainStatusStrip");
            this.mainStatusStrip.Name = "mainStatusStrip";
            // 
            // statusStripConfigState
            // 
            this.statusStripConfigState.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.statusStripConfigState.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenInner;
            this.statusStripConfigState.Name = "statusStripConfigState";
            resources.ApplyResources(this.statusStripConfigState, "statusStripConfigState");
            // 
            // statusStripChangesLocked
            // 
            this.statusStripChangesLocked.Name = "statusStripChangesLocked";
            resources.ApplyResources(this.statusStripChangesLocked, "statusStripChangesLocked");
            // 
            // statusStripSpacer
            // 
            this.statusStripSpacer.Name = "statusStripSpacer";
            resources.ApplyResources(this.statusStripSpacer, "statusStripSpacer");
            this.statusStripSpacer.Spring = true;
            // 
            // statusStripServerInfo
            // 
            this.statusStripServerInfo.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
            this.statusStripServerInfo.BorderStyle = System.Windows.Forms.Border3DStyle.SunkenInner;
            this.statusStripServerInfo.Name = "statusStripServerInfo";
            resources.ApplyResources(this.statusStripServerInfo, "statusStripServerInfo");
            // 
            // mainMenuStrip
            // 
            this.mainMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuFile,
            this.menuConfiguration,
            this.menuExtras,
            this.menuHelp});
            resources.ApplyResources(this.mainMenuStrip, "mainMenuStrip");
            this.mainMenuStrip.Name = "mainMenuStrip";
            // 
            // menuFile
            // 
            this.menuFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuFileOpen,
            this.menuFileSave,
            this.menuFileSaveAs,
            this.menuFileRevert,
            this.toolStripMenuItem3,
            this.menuFileExportCsv,
            this.menuFileImportCsv,
            this.toolStripMenuItem4,
            this.menuFileQuit});
            this.menuFile.Name = "menuFile";
            resources.ApplyResources(this.menuFile, "menuFile");
            // 
            // menuFileOpen
            // 
            this.menuFileOpen.Name = "menuFileOpen";
            resources.ApplyResources(this.menuFileOpen, "menuFileOpen");
            this.menuFileOpen.Click += new System.EventHandler(this.menuFileOpen_Click);
            // 
            // menuFileSave
            // 
            resources.ApplyResources(this.menuFileSave, "menuFileSave");
            this.menuFileSave.Name = "menuFileSave";
            this.menuFileSave.Click += new System.EventHandler(this.menuFileSave_Click);
            // 
            // menuFileSaveAs
            // 
            this.menuFileSaveAs.Name = "menuFileSaveAs";
            resources.ApplyResources(this.menuFileSaveAs, "menuFileSaveAs");
            this.menuFileSaveAs.Click += new System.EventHandler(this.menuFileSaveAs_Click);
            // 
            // menuFileRevert
            // 
            resources.ApplyResources(this.menuFileRevert, "menuFileRevert");
            this.menuFileRevert.Name = "menuFileRevert";
            this.menuFileRevert.Click += new System.EventHandler(this.menuFileRevert_Click);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            resources.ApplyResources(this.toolStripMenuItem3, "toolStripMenuItem3");
            // 
            // menuFileExportCsv
            // 
            resources.ApplyResources(this.menuFileExportCsv, "menuFileExportCsv");
            this.menuFileExportCsv.Name = "menuFileExportCsv";
            this.menuFileExportCsv.Click += new System.EventHandler(this.menuFileExportCsv_Click);
            // 
            // menuFileImportCsv
            // 
            resources.ApplyResources(this.menuFileImportCsv, "menuFileImportCsv");
            this.menuFileImportCsv.Name = "menuFileImportCsv";
            this.menuFileImportCsv.Click += new System.EventHandler(this.menuFileImportCsv_Click);
            // 
            // toolStripMenuItem4
            // 
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            resources.ApplyResources(this.toolStripMenuItem4, "toolStripMenuItem4");
            // 
            // menuFileQuit
            // 
            this.menuFileQuit.Name = "menuFileQuit";
            resources.ApplyResources(this.menuFileQuit, "menuFileQuit");
            this.menuFileQuit.Click += new System.EventHandler(this.menuFileQuit_Click);
            // 
            // menuConfiguration
            // 
            this.menuConfiguration.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuConfigurationDeviceAdd,
            this.menuConfigurationDeviceDelete,
            this.toolStripMenuItem1,
            this.menuConfigurationObjectsAdd,
            this.menuConfigurationObjectDelete});
            this.menuConfiguration.Name = "menuConfiguration";
            resources.ApplyResources(this.menuConfiguration, "menuConfiguration");
            // 
            // menuConfigurationDeviceAdd
            // 
            this.menuConfigurationDeviceAdd.Name = "menuConfigurationDeviceAdd";
            resources.ApplyResources(this.menuConfigurationDeviceAdd, "menuConfigurationDeviceAdd");
            this.menuConfigurationDeviceAdd.Click += new System.EventHandler(this.menuConfigurationDeviceAdd_Click);
            // 
            // menuConfigurationDeviceDelete
            // 
            this.menuConfigurationDeviceDelete.Name = "menuConfigurationDeviceDelete";
            resources.ApplyResources(this.menuConfigurationDeviceDelete, "menuConfigurationDeviceDelete");
            this.menuConfigurationDeviceDelete.Click += new System.EventHandler(this.menuConfigurationDeviceDelete_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            resources.ApplyResources(this.toolStripMenuItem1, "toolStripMenuItem1");
            // 
            // menuConfigurationObjectsAdd
            // 
            this.menuConfigurationObjectsAdd.Name = "menuConfigurationObjectsAdd";
            resources.ApplyResources(this.menuConfigurationObjectsAdd, "menuConfigurationObjectsAdd");
            this.menuConfigurationObjectsAdd.Click += new System.EventHandler(this.menuConfigurationObjectsAdd_Click);
            // 
            // menuConfigurationObjectDelete
            // 
            this.menuConfigurationObjectDelete.Name = "menuConfigurationObjectDelete";
            resources.ApplyResources(this.menuConfigurationObjectDelete, "menuConfigurationObjectDelete");
            this.menuConfigurationObjectDelete.Click += new System.EventHandler(this.menuConfigurationObjectDelete_Click);
            // 
            // menuExtras
            // 
            this.menuExtras.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuExtrasActivateConfig,
            this.toolStripMenuItem7,
            this.menuExtrasStopServer,
            this.menuExtrasStartServer,
            this.menuExtrasRestartServer,
            this.toolStripMenuItem6,
            this.menuExtrasEditMode,
            this.menuExtrasCommunicationMode});
            this.menuExtras.Name = "menuExtras";
            resources.ApplyResources(this.menuExtras, "menuExtras");
            // 
            // menuExtrasActivateConfig
            // 
            resources.ApplyResources(this.menuExtrasActivateConfig, "menuExtrasActivateConfig");
            this.menuExtrasActivateConfig.Name = "menuExtrasActivateConfig";
            this.menuExtrasActivateConfig.Click += new System.EventHandler(this.menuExtrasActivateConfig_Click);
            // 
            // toolStripMenuItem7
            // 
            this.toolStripMenuItem7.Name = "toolStripMenuItem7";
            resources.ApplyResources(this.toolStripMenuItem7, "toolStripMenuItem7");
            // 
            // menuExtrasStopServer
            // 
            resources.ApplyResources(this.menuExtrasStopServer, "menuExtrasStopServer");
            this.menuExtrasStopServer.Name = "menuExtrasStopServer";
            this.menuExtrasStopServer.Click += new System.EventHandler(this.menuExtrasStopServer_Click);
            // 
            // menuExtrasStartServer
            // 
            this.menuExtrasStartServer.Name = "menuExtrasStartServer";
            resources.ApplyResources(this.menuExtrasStartServer, "menuExtrasStartServer");
            this.menuExtrasStartServer.Click += new System.EventHandler(this.menuExtrasStartServer_Click);
            // 
            // menuExtrasRestartServer
            // 
            resources.ApplyResources(this.menuExtrasRestartServer, "menuExtrasRestartServer");
            this.menuExtrasRestartServer.Name = "menuExtrasRestartServer";
            this.menuExtrasRestartServer.Click += new System.EventHandler(this.menuExtrasRestartServer_Click);
            // 
            // toolStripMenuItem6
            // 
            this.toolStripMenuItem6.Name = "toolStripMenuItem6";
            resources.ApplyResources(this.toolStripMenuItem6, "toolStripMenuItem6");
            // 
            // menuExtrasEditMode
            // 
            this.menuExtrasEditMode.Checked = true;
            this.menuExtrasEditMode.CheckState = System.Windows.Forms.CheckState.Checked;
            this.menuExtrasEditMode.Name = "menuExtrasEditMode";
            resources.ApplyResources(this.menuExtrasEditMode, "menuExtrasEditMode");
            this.menuExtrasEditMode.Click += new System.EventHandler(this.menuExtrasEditMode_Click);
            // 
            // menuExtrasCommunicationMode
            // 
            this.menuExtrasCommunicationMode.Name = "menuExtrasCommunicationMode";
            resources.ApplyResources(this.menuExtrasCommunicationMode, "menuExtrasCommunicationMode");
            this.menuExtrasCommunicationMode.Click += new System.EventHandler(this.menuExtrasCommunicationMode_Click);
            // 
            // menuHelp
            // 
            this.menuHelp.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuHelpShowHelp,
            this.menuHelpInfo});
            this.menuHelp.Name = "menuHelp";
            resources.ApplyResources(this.menuHelp, "menuHelp");
            // 
            // menuHelpShowHelp
            // 
            resources.ApplyResources(this.menuHelpShowHelp, "menuHelpShowHelp");
            this.menuHelpShowHelp.Name = "menuHelpShowHelp";
            this.menuHelpShowHelp.Click += new System.EventHandler(this.menuHelpShowHelp_Click);
            // 
            // menuHelpInfo
            // 
            this.menuHelpInfo.Name = "menuHelpInfo";
            resources.ApplyResources(this.menuHelpInfo, "menuHelpInfo");
            this.menuHelpInfo.Click += new System.EventHandler(this.menuHelpInfo_Click);
            // 
            // mainToolStrip
            // 
            this.mainToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripSave,
            this.toolStripRevert,
            this.toolStripSeparator2,
            this.toolStripExportCsv,
            this.toolStripImportCsv,
            this.toolStripSeparator1,
            this.toolStripEditMode,
            this.toolStripCommunicationMode,
            this.toolStripSeparator3,
            this.toolStripShowHelp});
            resources.ApplyResources(this.mainToolStrip, "mainToolStrip");
            this.mainToolStrip.Name = "mainToolStrip";
            // 
            // toolStripSave
            // 
            this.toolStripSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolStripSave, "toolStripSave");
            this.toolStripSave.Name = "toolStripSave";
            this.toolStripSave.Click += new System.EventHandler(this.toolStripSave_Click);
            // 
            // toolStripRevert
            // 
            this.toolStripRevert.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolStripRevert, "toolStripRevert");
            this.toolStripRevert.Name = "toolStripRevert";
            this.toolStripRevert.Click += new System.EventHandler(this.toolStripRevert_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
            // 
            // toolStripExportCsv
            // 
            this.toolStripExportCsv.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolStripExportCsv, "toolStripExportCsv");
            this.toolStripExportCsv.Name = "toolStripExportCsv";
            this.toolStripExportCsv.Click += new System.EventHandler(this.toolStripExportCsv_Click);
            // 
            // toolStripImportCsv
            // 
            this.toolStripImportCsv.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolStripImportCsv, "toolStripImportCsv");
            this.toolStripImportCsv.Name = "toolStripImportCsv";
            this.toolStripImportCsv.Click += new System.EventHandler(this.toolStripImportCsv_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            // 
            // toolStripEditMode
            // 
            this.toolStripEditMode.Checked = true;
            this.toolStripEditMode.CheckState = System.Windows.Forms.CheckState.Checked;
            this.toolStripEditMode.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolStripEditMode, "toolStripEditMode");
            this.toolStripEditMode.Name = "toolStripEditMode";
            this.toolStripEditMode.Click += new System.EventHandler(this.toolStripEditMode_Click);
            // 
            // toolStripCommunicationMode
            // 
            this.toolStripCommunicationMode.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolStripCommunicationMode, "toolStripCommunicationMode");
            this.toolStripCommunicationMode.Name = "toolStripCommunicationMode";
            this.toolStripCommunicationMode.Click += new System.EventHandler(this.toolStripCommunicationMode_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
            // 
            // toolStripShowHelp
            // 
            this.toolStripShowHelp.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            resources.ApplyResources(this.toolStripShowHelp, "toolStripShowHelp");
            this.toolStripShowHelp.Name = "toolStripShowHelp";
            this.toolStripShowHelp.Click += new System.EventHandler(this.toolStripShowHelp_Click);
            // 
            // contextMenuDevice
            // 
            this.contextMenuDevice.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.contextMenuDeviceDelete,
            this.contextMenuDeviceObjectsAdd,
            this.contextMenuDeviceAddFromTemplate,
            this.toolStripMenuItem5,
            this.contextMenuDeviceObjectsActivateAll,
            this.contextMenuDeviceObjectsDeactivateAll,
            this.contextMenuDeviceObjectsDeleteAll,
            this.toolStripMenuItem2,
            this.contextMenuDeviceImportSym});
            this.contextMenuDevice.Name = "contextMenuDevice";
            resources.ApplyResources(this.contextMenuDevice, "contextMenuDevice");
            // 
            // contextMenuDeviceDelete
            // 
            this.contextMenuDeviceDelete.Name = "contextMenuDeviceDelete";
            resources.ApplyResources(this.contextMenuDeviceDelete, "contextMenuDeviceDelete");
            this.contextMenuDeviceDelete.Click += new System.EventHandler(this.contextMenuDeviceDelete_Click);
            // 
            // contextMenuDeviceObjectsAdd
            // 
            this.contextMenuDeviceObjectsAdd.Name = "contextMenuDeviceObjectsAdd";
            resources.ApplyResources(this.contextMenuDeviceObjectsAdd, "contextMenuDeviceObjectsAdd");
            this.contextMenuDeviceObjectsAdd.Click += new System.EventHandler(this.contextMenuDeviceObjectsAdd_Click);
            // 
            // toolStripMenuItem5
            // 
            this.toolStripMenuItem5.Name = "toolStripMenuItem5";
            resources.ApplyResources(this.toolStripMenuItem5, "toolStripMenuItem5");
            // 
            // contextMenuDeviceObjectsActivateAll
            // 
            this.contextMenuDeviceObjectsActivateAll.Name = "contextMenuDeviceObjectsActivateAll";
            resources.ApplyResources(this.contextMenuDeviceObjectsActivateAll, "contextMenuDeviceObjectsActivateAll");
            this.contextMenuDeviceObjectsActivateAll.Click += new System.EventHandler(this.contextMenuDeviceObjectsActivateAll_Click);
            // 
            // contextMenuDeviceObjectsDeactivateAll
            // 
            this.contextMenuDeviceObjectsDeactivateAll.Name = "contextMenuDeviceObjectsDeactivateAll";
            resources.ApplyResources(this.contextMenuDeviceObjectsDeactivateAll, "contextMenuDeviceObjectsDeactivateAll");
            this.contextMenuDeviceObjectsDeactivateAll.Click += new System.EventHandler(this.contextMenuDeviceObjectsDeactivateAll_Click);
            // 
            // contextMenuDeviceObjectsDeleteAll
            // 
            this.contextMenuDeviceObjectsDeleteAll.Name = "contextMenuDeviceObjectsDeleteAll";
            resources.ApplyResources(this.contextMenuDeviceObjectsDeleteAll, "contextMenuDeviceObjectsDeleteAll");
            this.contextMenuDeviceObjectsDeleteAll.Click += new System.EventHandler(this.contextMenuDeviceObjectsDeleteAll_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            resources.ApplyResources(this.toolStripMenuItem2, "toolStripMenuItem2");
            // 
            // contextMenuDeviceImportSym
            // 
            this.contextMenuDeviceImportSym.Name = "contextMenuDeviceImportSym";
            resources.ApplyResources(this.contextMenuDeviceImportSym, "contextMenuDeviceImportSym");
            this.contextMenuDeviceImportSym.Click += new System.EventHandler(this.contextMenuDeviceImportSym_Click);
            // 
            // contextMenuDeviceAddFromTemplate
            // 
            resources.ApplyResources(this.contextMenuDeviceAddFromTemplate, "contextMenuDeviceAddFromTemplate");
            this.contextMenuDeviceAddFromTemplate.Name = "contextMenuDeviceAddFromTemplate";
            // 
            // contextMenuObject
            // 
            this.contextMenuObject.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.contextMenuObjectDelete});
            this.contextMenuObject.Name = "contextMenuObject";
            resources.ApplyResources(this.contextMenuObject, "contextMenuObject");
            // 
            // contextMenuObjectDelete
            // 
            this.contextMenuObjectDelete.Name = "contextMenuObjectDelete";
            resources.ApplyResources(this.contextMenuObjectDelete, "contextMenuObjectDelete");
            this.contextMenuObjectDelete.Click += new System.EventHandler(this.contextMenuObjectDelete_Click);
            // 
            // notifyIcon
            // 
            this.notifyIcon.ContextMenuStrip = this.contextMenuNotify;
            resources.ApplyResources(this.notifyIcon, "notifyIcon");
            this.notifyIcon.DoubleClick += new System.EventHandler(this.notifyIcon_DoubleClick);
            // 
            // contextMenuNotify
            // 
            this.contextMenuNotify.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.contextMenuNotifyShow,
            this.contextMenuNotifyQuit});
            this.contextMenuNotify.Name = "contextMenuNotify";
            resources.ApplyResources(this.contextMenuNotify, "contextMenuNotify");
            // 
            // contextMenuNotifyShow
            // 
            resources.ApplyResources(this.contextMenuNotifyShow, "contextMenuNotifyShow");
            this.contextMenuNotifyShow.Name = "contextMenuNotifyShow";
            this.contextMenuNotifyShow.Click += new System.EventHandler(this.contextMenuNotifyShow_Click);
            // 
            // contextMenuNotifyQuit
            // 
            this.contextMenuNotifyQuit.Name = "contextMenuNotifyQuit";
            resources.ApplyResources(this.contextMenuNotifyQuit, "contextMenuNotifyQuit");
            this.contextMenuNotifyQuit.Click += new System.EventHandler(this.contextMenuNotifyQuit_Click);
            // 
            // FormMain
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainerMain);
            this.Controls.Add(this.mainToolStrip);
            this.Controls.Add(this.mainStatusStrip);
            this.Controls.Add(this.mainMenuStrip);
            this.MainMenuStrip = this.mainMenuStrip;
            this.Name = "FormMain";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormMain_FormClosing);
            this.Load += new System.EventHandler(this.FormMain_Load);
            this.splitContainerMain.Panel1.ResumeLayout(false);
            this.splitContainerMain.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerMain)).EndInit();
            this.splitContainerMain.ResumeLayout(false);
            this.contextMenuModbus.ResumeLayout(false);
            this.mainStatusStrip.ResumeLayout(false);
            this.mainStatusStrip.PerformLayout();
            this.mainMenuStrip.ResumeLayout(false);
            this.mainMenuStrip.PerformLayout();
            this.mainToolStrip.ResumeLayout(false);
            this.mainToolStrip.PerformLayout();
            this.contextMenuDevice.ResumeLayout(false);
            this.contextMenuObject.ResumeLayout(false);
            this.contextMenuNotify.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        #endregion FormMain - Methods and delegates
    }
}
