using System.Windows.Forms;

namespace VALTABEX.Services.ModbusConnect.Configurator
{
    partial class FormAddDevice
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Forms Designer generated code
        
        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormAddDevice));
            this.groupMain = new System.Windows.Forms.GroupBox();
            this.numPollingIntervall = new System.Windows.Forms.NumericUpDown();
            this.numPort = new System.Windows.Forms.NumericUpDown();
            this.numUnitId = new System.Windows.Forms.NumericUpDown();
            this.chkSwapBytes = new System.Windows.Forms.CheckBox();
            this.chkSwapWords = new System.Windows.Forms.CheckBox();
            this.labelByteOrder = new System.Windows.Forms.Label();
            this.labelPollingIntervall = new System.Windows.Forms.Label();
            this.labelPort = new System.Windows.Forms.Label();
            this.labelIpAddress = new System.Windows.Forms.Label();
            this.labelUnitId = new System.Windows.Forms.Label();
            this.textIpAddress = new System.Windows.Forms.TextBox();
            this.textName = new System.Windows.Forms.TextBox();
            this.labelName = new System.Windows.Forms.Label();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.groupMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numPollingIntervall)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numPort)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numUnitId)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // groupMain
            // 
            resources.ApplyResources(this.groupMain, "groupMain");
            this.groupMain.Controls.Add(this.numPollingIntervall);
            this.groupMain.Controls.Add(this.numPort);
            this.groupMain.Controls.Add(this.numUnitId);
            this.groupMain.Controls.Add(this.chkSwapBytes);
            this.groupMain.Controls.Add(this.chkSwapWords);
            this.groupMain.Controls.Add(this.labelByteOrder);
            this.groupMain.Controls.Add(this.labelPollingIntervall);
            this.groupMain.Controls.Add(this.labelPort);
            this.groupMain.Controls.Add(this.labelIpAddress);
            this.groupMain.Controls.Add(this.labelUnitId);
            this.groupMain.Controls.Add(this.textIpAddress);
            this.groupMain.Controls.Add(this.textName);
            this.groupMain.Controls.Add(this.labelName);
            this.errorProvider.SetError(this.groupMain, resources.GetString("groupMain.Error"));
            this.errorProvider.SetIconAlignment(this.groupMain, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("groupMain.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.groupMain, ((int)(resources.GetObject("groupMain.IconPadding"))));
            this.groupMain.Name = "groupMain";
            this.groupMain.TabStop = false;
            // 
            // numPollingIntervall
            // 
            resources.ApplyResources(this.numPollingIntervall, "numPollingIntervall");
            this.errorProvider.SetError(this.numPollingIntervall, resources.GetString("numPollingIntervall.Error"));
            this.errorProvider.SetIconAlignment(this.numPollingIntervall, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("numPollingIntervall.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.numPollingIntervall, ((int)(resources.GetObject("numPollingIntervall.IconPadding"))));
            this.numPollingIntervall.Maximum = new decimal(new int[] {
            60000,
            0,
            0,
            0});
            this.numPollingIntervall.Minimum = new decimal(new int[] {
            500,
            0,
            0,
            0});
            this.numPollingIntervall.Name = "numPollingIntervall";
            this.numPollingIntervall.Value = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            // 
            // numPort
            // 
            resources.ApplyResources(this.numPort, "numPort");
            this.errorProvider.SetError(this.numPort, resources.GetString("numPort.Error"));
            this.errorProvider.SetIconAlignment(this.numPort, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("numPort.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.numPort, ((int)(resources.GetObject("numPort.IconPadding"))));
            this.numPort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numPort.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numPort.Name = "numPort";
            this.numPort.Value = new decimal(new int[] {
            502,
            0,
            0,
            0});
            // 
            // numUnitId
            // 
            resources.ApplyResources(this.numUnitId, "numUnitId");
            this.errorProvider.SetError(this.numUnitId, resources.GetString("numUnitId.Error"));
            this.errorProvider.SetIconAlignment(this.numUnitId, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("numUnitId.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.numUnitId, ((int)(resources.GetObject("numUnitId.IconPadding"))));
            this.numUnitId.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.numUnitId.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numUnitId.Name = "numUnitId";
            this.numUnitId.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // chkSwapBytes
            // 
            resources.ApplyResources(this.chkSwapBytes, "chkSwapBytes");
            this.errorProvider.SetError(this.chkSwapBytes, resources.GetString("chkSwapBytes.Error"));
            this.errorProvider.SetIconAlignment(this.chkSwapBytes, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("chkSwapBytes.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.chkSwapBytes, ((int)(resources.GetObject("chkSwapBytes.IconPadding"))));
            this.chkSwapBytes.Name = "chkSwapBytes";
            this.chkSwapBytes.UseVisualStyleBackColor = true;
            // 
            // chkSwapWords
            // 
            resources.ApplyResources(this.chkSwapWords, "chkSwapWords");
            this.errorProvider.SetError(this.chkSwapWords, resources.GetString("chkSwapWords.Error"));
            this.errorProvider.SetIconAlignment(this.chkSwapWords, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("chkSwapWords.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.chkSwapWords, ((int)(resources.GetObject("chkSwapWords.IconPadding"))));
            this.chkSwapWords.Name = "chkSwapWords";
            this.chkSwapWords.UseVisualStyleBackColor = true;
            // 
            // labelByteOrder
            // 
            resources.ApplyResources(this.labelByteOrder, "labelByteOrder");
            this.errorProvider.SetError(this.labelByteOrder, resources.GetString("labelByteOrder.Error"));
            this.errorProvider.SetIconAlignment(this.labelByteOrder, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("labelByteOrder.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.labelByteOrder, ((int)(resources.GetObject("labelByteOrder.IconPadding"))));
            this.labelByteOrder.Name = "labelByteOrder";
            // 
            // labelPollingIntervall
            // 
            resources.ApplyResources(this.labelPollingIntervall, "labelPollingIntervall");
            this.errorProvider.SetError(this.labelPollingIntervall, resources.GetString("labelPollingIntervall.Error"));
            this.errorProvider.SetIconAlignment(this.labelPollingIntervall, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("labelPollingIntervall.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.labelPollingIntervall, ((int)(resources.GetObject("labelPollingIntervall.IconPadding"))));
            this.labelPollingIntervall.Name = "labelPollingIntervall";
            // 
            // labelPort
            // 
            resources.ApplyResources(this.labelPort, "labelPort");
            this.errorProvider.SetError(this.labelPort, resources.GetString("labelPort.Error"));
            this.errorProvider.SetIconAlignment(this.labelPort, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("labelPort.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.labelPort, ((int)(resources.GetObject("labelPort.IconPadding"))));
            this.labelPort.Name = "labelPort";
            // 
            // labelIpAddress
            // 
            resources.ApplyResources(this.labelIpAddress, "labelIpAddress");
            this.errorProvider.SetError(this.labelIpAddress, resources.GetString("labelIpAddress.Error"));
            this.errorProvider.SetIconAlignment(this.labelIpAddress, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("labelIpAddress.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.labelIpAddress, ((int)(resources.GetObject("labelIpAddress.IconPadding"))));
            this.labelIpAddress.Name = "labelIpAddress";
            // 
            // labelUnitId
            // 
            resources.ApplyResources(this.labelUnitId, "labelUnitId");
            this.errorProvider.SetError(this.labelUnitId, resources.GetString("labelUnitId.Error"));
            this.errorProvider.SetIconAlignment(this.labelUnitId, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("labelUnitId.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.labelUnitId, ((int)(resources.GetObject("labelUnitId.IconPadding"))));
            this.labelUnitId.Name = "labelUnitId";
            // 
            // textIpAddress
            // 
            resources.ApplyResources(this.textIpAddress, "textIpAddress");
            this.errorProvider.SetError(this.textIpAddress, resources.GetString("textIpAddress.Error"));
            this.errorProvider.SetIconAlignment(this.textIpAddress, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("textIpAddress.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.textIpAddress, ((int)(resources.GetObject("textIpAddress.IconPadding"))));
            this.textIpAddress.Name = "textIpAddress";
            this.textIpAddress.Validating += new System.ComponentModel.CancelEventHandler(this.textIpAddress_Validating);
            // 
            // textName
            // 
            resources.ApplyResources(this.textName, "textName");
            this.errorProvider.SetError(this.textName, resources.GetString("textName.Error"));
            this.errorProvider.SetIconAlignment(this.textName, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("textName.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.textName, ((int)(resources.GetObject("textName.IconPadding"))));
            this.textName.Name = "textName";
            // 
            // labelName
            // 
            resources.ApplyResources(this.labelName, "labelName");
            this.errorProvider.SetError(this.labelName, resources.GetString("labelName.Error"));
            this.errorProvider.SetIconAlignment(this.labelName, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("labelName.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.labelName, ((int)(resources.GetObject("labelName.IconPadding"))));
            this.labelName.Name = "labelName";
            // 
            // buttonOK
            // 
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.errorProvider.SetError(this.buttonOK, resources.GetString("buttonOK.Error"));
            this.errorProvider.SetIconAlignment(this.buttonOK, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("buttonOK.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.buttonOK, ((int)(resources.GetObject("buttonOK.IconPadding"))));
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.CausesValidation = false;
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.errorProvider.SetError(this.buttonCancel, resources.GetString("buttonCancel.Error"));
            this.errorProvider.SetIconAlignment(this.buttonCancel, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("buttonCancel.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.buttonCancel, ((int)(resources.GetObject("buttonCancel.IconPadding"))));
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            resources.ApplyResources(this.errorProvider, "errorProvider");
            // 
            // FormAddDevice
            // 
            this.AcceptButton = this.buttonOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.groupMain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "FormAddDevice";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.FormAddDevice_Load);
            this.groupMain.ResumeLayout(false);
            this.groupMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numPollingIntervall)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numPort)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numUnitId)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
        private System.Windows.Forms.GroupBox groupMain;
        private System.Windows.Forms.Label labelPollingIntervall;
        private System.Windows.Forms.Label labelPort;
        private System.Windows.Forms.Label labelIpAddress;
        private System.Windows.Forms.Label labelUnitId;
        private System.Windows.Forms.TextBox textName;
        private System.Windows.Forms.Label labelName;
        private System.Windows.Forms.TextBox textIpAddress;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.ErrorProvider errorProvider;
        private CheckBox chkSwapBytes;
        private CheckBox chkSwapWords;
        private Label labelByteOrder;
        private NumericUpDown numPollingIntervall;
        private NumericUpDown numPort;
        private NumericUpDown numUnitId;
    }
}
