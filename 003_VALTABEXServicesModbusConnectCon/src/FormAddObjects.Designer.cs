namespace VALTABEX.Services.ModbusConnect.Configurator
{
    partial class FormAddObjects
    {
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormAddObjects));
            this.numAddress = new System.Windows.Forms.NumericUpDown();
            this.chkSwapBytes = new System.Windows.Forms.CheckBox();
            this.chkSwapWords = new System.Windows.Forms.CheckBox();
            this.labelByteOrder = new System.Windows.Forms.Label();
            this.labelAddress = new System.Windows.Forms.Label();
            this.labelDataType = new System.Windows.Forms.Label();
            this.labelObjectType = new System.Windows.Forms.Label();
            this.labelName = new System.Windows.Forms.Label();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.buttonCancel = new System.Windows.Forms.Button();
            this.labelObjectCount = new System.Windows.Forms.Label();
            this.buttonOK = new System.Windows.Forms.Button();
            this.groupMain = new System.Windows.Forms.GroupBox();
            this.checkByteOrderFromDevice = new System.Windows.Forms.CheckBox();
            this.comboDataType = new System.Windows.Forms.ComboBox();
            this.comboObjectType = new System.Windows.Forms.ComboBox();
            this.numObjectCount = new System.Windows.Forms.NumericUpDown();
            this.numBitPosition = new System.Windows.Forms.NumericUpDown();
            this.labelBitPosition = new System.Windows.Forms.Label();
            this.textName = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.numAddress)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.groupMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numObjectCount)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numBitPosition)).BeginInit();
            this.SuspendLayout();
            // 
            // numAddress
            // 
            resources.ApplyResources(this.numAddress, "numAddress");
            this.errorProvider.SetError(this.numAddress, resources.GetString("numAddress.Error"));
            this.errorProvider.SetIconAlignment(this.numAddress, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("numAddress.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.numAddress, ((int)(resources.GetObject("numAddress.IconPadding"))));
            this.numAddress.Maximum = new decimal(new int[] {
            999999,
            0,
            0,
            0});
            this.numAddress.Name = "numAddress";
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
            // labelAddress
            // 
            resources.ApplyResources(this.labelAddress, "labelAddress");
            this.errorProvider.SetError(this.labelAddress, resources.GetString("labelAddress.Error"));
            this.errorProvider.SetIconAlignment(this.labelAddress, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("labelAddress.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.labelAddress, ((int)(resources.GetObject("labelAddress.IconPadding"))));
            this.labelAddress.Name = "labelAddress";
            // 
            // labelDataType
            // 
            resources.ApplyResources(this.labelDataType, "labelDataType");
            this.errorProvider.SetError(this.labelDataType, resources.GetString("labelDataType.Error"));
            this.errorProvider.SetIconAlignment(this.labelDataType, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("labelDataType.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.labelDataType, ((int)(resources.GetObject("labelDataType.IconPadding"))));
            this.labelDataType.Name = "labelDataType";
            // 
            // labelObjectType
            // 
            resources.ApplyResources(this.labelObjectType, "labelObjectType");
            this.errorProvider.SetError(this.labelObjectType, resources.GetString("labelObjectType.Error"));
            this.errorProvider.SetIconAlignment(this.labelObjectType, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("labelObjectType.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.labelObjectType, ((int)(resources.GetObject("labelObjectType.IconPadding"))));
            this.labelObjectType.Name = "labelObjectType";
            // 
            // labelName
            // 
            resources.ApplyResources(this.labelName, "labelName");
            this.errorProvider.SetError(this.labelName, resources.GetString("labelName.Error"));
            this.errorProvider.SetIconAlignment(this.labelName, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("labelName.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.labelName, ((int)(resources.GetObject("labelName.IconPadding"))));
            this.labelName.Name = "labelName";
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            resources.ApplyResources(this.errorProvider, "errorProvider");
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
            // labelObjectCount
            // 
            resources.ApplyResources(this.labelObjectCount, "labelObjectCount");
            this.errorProvider.SetError(this.labelObjectCount, resources.GetString("labelObjectCount.Error"));
            this.errorProvider.SetIconAlignment(this.labelObjectCount, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("labelObjectCount.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.labelObjectCount, ((int)(resources.GetObject("labelObjectCount.IconPadding"))));
            this.labelObjectCount.Name = "labelObjectCount";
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
            // groupMain
            // 
            resources.ApplyResources(this.groupMain, "groupMain");
            this.groupMain.Controls.Add(this.checkByteOrderFromDevice);
            this.groupMain.Controls.Add(this.comboDataType);
            this.groupMain.Controls.Add(this.comboObjectType);
            this.groupMain.Controls.Add(this.numObjectCount);
            this.groupMain.Controls.Add(this.numBitPosition);
            this.groupMain.Controls.Add(this.numAddress);
            this.groupMain.Controls.Add(this.chkSwapBytes);
            this.groupMain.Controls.Add(this.chkSwapWords);
            this.groupMain.Controls.Add(this.labelBitPosition);
            this.groupMain.Controls.Add(this.labelByteOrder);
            this.groupMain.Controls.Add(this.labelAddress);
            this.groupMain.Controls.Add(this.labelDataType);
            this.groupMain.Controls.Add(this.labelObjectType);
            this.groupMain.Controls.Add(this.labelName);
            this.groupMain.Controls.Add(this.textName);
            this.groupMain.Controls.Add(this.labelObjectCount);
            this.errorProvider.SetError(this.groupMain, resources.GetString("groupMain.Error"));
            this.errorProvider.SetIconAlignment(this.groupMain, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("groupMain.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.groupMain, ((int)(resources.GetObject("groupMain.IconPadding"))));
            this.groupMain.Name = "groupMain";
            this.groupMain.TabStop = false;
            // 
            // checkByteOrderFromDevice
            // 
            resources.ApplyResources(this.checkByteOrderFromDevice, "checkByteOrderFromDevice");
            this.checkByteOrderFromDevice.Checked = true;
            this.checkByteOrderFromDevice.CheckState = System.Windows.Forms.CheckState.Checked;
            this.errorProvider.SetError(this.checkByteOrderFromDevice, resources.GetString("checkByteOrderFromDevice.Error"));
            this.errorProvider.SetIconAlignment(this.checkByteOrderFromDevice, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("checkByteOrderFromDevice.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.checkByteOrderFromDevice, ((int)(resources.GetObject("checkByteOrderFromDevice.IconPadding"))));
            this.checkByteOrderFromDevice.Name = "checkByteOrderFromDevice";
            this.checkByteOrderFromDevice.UseVisualStyleBackColor = true;
            this.checkByteOrderFromDevice.CheckedChanged += new System.EventHandler(this.checkByteOrderFromDevice_CheckedChanged);
            // 
            // comboDataType
            // 
            resources.ApplyResources(this.comboDataType, "comboDataType");
            this.errorProvider.SetError(this.comboDataType, resources.GetString("comboDataType.Error"));
            this.comboDataType.FormattingEnabled = true;
            this.errorProvider.SetIconAlignment(this.comboDataType, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("comboDataType.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.comboDataType, ((int)(resources.GetObject("comboDataType.IconPadding"))));
            this.comboDataType.Items.AddRange(new object[] {
            resources.GetString("comboDataType.Items"),
            resources.GetString("comboDataType.Items1"),
            resources.GetString("comboDataType.Items2"),
            resources.GetString("comboDataType.Items3"),
            resources.GetString("comboDataType.Items4"),
            resources.GetString("comboDataType.Items5"),
            resources.GetString("comboDataType.Items6"),
            resources.GetString("comboDataType.Items7"),
            resources.GetString("comboDataType.Items8"),
            resources.GetString("comboDataType.Items9"),
            resources.GetString("comboDataType.Items10")});
            this.comboDataType.Name = "comboDataType";
            this.comboDataType.SelectedIndexChanged += new System.EventHandler(this.comboDataType_SelectedIndexChanged);
            // 
            // comboObjectType
            // 
            resources.ApplyResources(this.comboObjectType, "comboObjectType");
            this.errorProvider.SetError(this.comboObjectType, resources.GetString("comboObjectType.Error"));
            this.comboObjectType.FormattingEnabled = true;
            this.errorProvider.SetIconAlignment(this.comboObjectType, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("comboObjectType.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.comboObjectType, ((int)(resources.GetObject("comboObjectType.IconPadding"))));
            this.comboObjectType.Items.AddRange(new object[] {
            resources.GetString("comboObjectType.Items"),
            resources.GetString("comboObjectType.Items1"),
            resources.GetString("comboObjectType.Items2"),
            resources.GetString("comboObjectType.Items3")});
            this.comboObjectType.Name = "comboObjectType";
            this.comboObjectType.SelectedIndexChanged += new System.EventHandler(this.comboObjectType_SelectedIndexChanged);
            this.comboObjectType.Validating += new System.ComponentModel.CancelEventHandler(this.comboObjectType_Validating);
            // 
            // numObjectCount
            // 
            resources.ApplyResources(this.numObjectCount, "numObjectCount");
            this.errorProvider.SetError(this.numObjectCount, resources.GetString("numObjectCount.Error"));
            this.errorProvider.SetIconAlignment(this.numObjectCount, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("numObjectCount.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.numObjectCount, ((int)(resources.GetObject("numObjectCount.IconPadding"))));
            this.numObjectCount.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numObjectCount.Name = "numObjectCount";
            this.numObjectCount.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // numBitPosition
            // 
            resources.ApplyResources(this.numBitPosition, "numBitPosition");
            this.errorProvider.SetError(this.numBitPosition, resources.GetString("numBitPosition.Error"));
            this.errorProvider.SetIconAlignment(this.numBitPosition, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("numBitPosition.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.numBitPosition, ((int)(resources.GetObject("numBitPosition.IconPadding"))));
            this.numBitPosition.Maximum = new decimal(new int[] {
            15,
            0,
            0,
            0});
            this.numBitPosition.Name = "numBitPosition";
            // 
            // labelBitPosition
            // 
            resources.ApplyResources(this.labelBitPosition, "labelBitPosition");
            this.errorProvider.SetError(this.labelBitPosition, resources.GetString("labelBitPosition.Error"));
            this.errorProvider.SetIconAlignment(this.labelBitPosition, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("labelBitPosition.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.labelBitPosition, ((int)(resources.GetObject("labelBitPosition.IconPadding"))));
            this.labelBitPosition.Name = "labelBitPosition";
            // 
            // textName
            // 
            resources.ApplyResources(this.textName, "textName");
            this.errorProvider.SetError(this.textName, resources.GetString("textName.Error"));
            this.errorProvider.SetIconAlignment(this.textName, ((System.Windows.Forms.ErrorIconAlignment)(resources.GetObject("textName.IconAlignment"))));
            this.errorProvider.SetIconPadding(this.textName, ((int)(resources.GetObject("textName.IconPadding"))));
            this.textName.Name = "textName";
            // 
            // FormAddObjects
            // 
            this.AcceptButton = this.buttonOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.groupMain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "FormAddObjects";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.FormAddObjects_Load);
            ((System.ComponentModel.ISupportInitialize)(this.numAddress)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.groupMain.ResumeLayout(false);
            this.groupMain.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numObjectCount)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numBitPosition)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.NumericUpDown numAddress;
        private System.Windows.Forms.CheckBox chkSwapBytes;
        private System.Windows.Forms.CheckBox chkSwapWords;
        private System.Windows.Forms.Label labelByteOrder;
        private System.Windows.Forms.Label labelAddress;
        private System.Windows.Forms.Label labelDataType;
        private System.Windows.Forms.Label labelObjectType;
        private System.Windows.Forms.Label labelName;
        private System.Windows.Forms.ErrorProvider errorProvider;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.GroupBox groupMain;
        private System.Windows.Forms.Label labelObjectCount;
        private System.Windows.Forms.NumericUpDown numObjectCount;
        private System.Windows.Forms.TextBox textName;
        private System.Windows.Forms.ComboBox comboObjectType;
        private System.Windows.Forms.ComboBox comboDataType;
        private System.Windows.Forms.CheckBox checkByteOrderFromDevice;
        private System.Windows.Forms.NumericUpDown numBitPosition;
        private System.Windows.Forms.Label labelBitPosition;
    }
}
