/*
 * Collects a Modbus TCP device's name, IP address, port, unit id, polling interval and two swap
 * flags, optionally pre-filled from a template, and on OK builds a SimpleModbusDevice exposed
 * through ModbusDevice. Load copies the template into the controls. The IP box's Validating
 * handler blocks focus changes and OK until its text is valid. Cancel skips validation and leaves
 * ModbusDevice unset.
 */
using System;
using System.Net;
using System.Windows.Forms;
using VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine;
using VALTABEX.Services.ModbusConnect.Configurator.Data;

namespace VALTABEX.Services.ModbusConnect.Configurator
{
    public partial class FormAddDevice : Form
    {
        /// <summary>
        /// Null when the parameterless constructor is used, so Load keeps the designer defaults
        /// (port 502, unit 1, interval 1000).
        /// </summary>
        SimpleModbusDevice _deviceTemplate;
        public FormAddDevice()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Chaining to this() runs InitializeComponent first; the controls are filled later in
        /// Load, not here.
        /// </summary>
        public FormAddDevice(SimpleModbusDevice deviceTemplate) : this()
        {
            _deviceTemplate = deviceTemplate;
        }
        /// <summary>
        /// Set only by a successful OK, so callers read it after the dialog returns OK.
        /// </summary>
        public SimpleModbusDevice ModbusDevice { get; private set; }
        private void FormAddDevice_Load(object sender, EventArgs e)
        {
            if (_deviceTemplate != null){
                textName.Text = _deviceTemplate.Name;
                // NumericUpDown throws if the template value is outside the designer range (unit
                // 1–255, port 1–65535, interval 500–60000).
                numUnitId.Value = _deviceTemplate.UnitId;
                textIpAddress.Text = _deviceTemplate.Location;
                numPort.Value = _deviceTemplate.Port;
                numPollingIntervall.Value = _deviceTemplate.PollingInterval;
                bool swapWords, swapBytes;
                // Splits the template's byte order into the two flags; OK rebuilds it through
                // AdoptSeparatedByteOrder.
                _deviceTemplate.SeparateByteOrder(out swapWords, out swapBytes);
                chkSwapWords.Checked = swapWords;
                chkSwapBytes.Checked = swapBytes;
            }
        }

        private void textIpAddress_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (textIpAddress.Text.Length == 0){
                e.Cancel = true;
                this.errorProvider.SetError(this.textIpAddress, Localization.Fetch(Localization.Context.ErrorProvider, "EmptyIp"));
            } else if (textIpAddress.Text.Split ('.').Length < 4) {
                e.Cancel = true;
                this.errorProvider.SetError(this.textIpAddress, Localization.Fetch(Localization.Context.ErrorProvider, "NoIPv4"));				
            } else if (!(IPAddress.TryParse(textIpAddress.Text, out _))) {
                e.Cancel = true;
                this.errorProvider.SetError(this.textIpAddress, string.Format(Localization.Fetch(Localization.Context.ErrorProvider, "InvalidIp"), textIpAddress.Text));
            } else {
                // Clear removes every error on the form, not only the IP box's.
                this.errorProvider.Clear();
            }
        }
        
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            this.Close();
        }
        
        private void buttonOK_Click(object sender, EventArgs e)
        {
            // The IP box validates on losing focus only, so OK checks it again.
            if (!ValidateChildren()) return;
            // The device type is always Tcp, and the decimal values stay within int range because
            // of the designer limits.
            ModbusDevice = new SimpleModbusDevice(null, 
                                   ModbusDeviceType.Tcp, 
                                   textIpAddress.Text, 
                                   (int)numPort.Value, 
                                   (int)numUnitId.Value, 
                                   DeviceByteOrder.AB_CD, (int)numPollingIntervall.Value, 
                                   textName.Text, true);
			// The constructor gets DeviceByteOrder.AB_CD, and the checkbox flags are
			// applied afterwards.
			ModbusDevice.AdoptSeparatedByteOrder(chkSwapWords.Checked, chkSwapBytes.Checked);
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
