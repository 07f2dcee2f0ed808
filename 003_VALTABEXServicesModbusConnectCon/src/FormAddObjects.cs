/*
 * Collects the settings for one or more Modbus objects, optionally pre-filled from a template. On
 * OK it builds a SimpleModbusObject and a count for the caller. Load fills the fields, and a
 * change of object type flows on into the data-type logic, which enables or clears the bit
 * position. The "byte order from device" box switches the two swap boxes on and off. The caller
 * should read ModbusObject and ModbusObjectCount only after DialogResult is OK.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine;
using VALTABEX.Services.ModbusConnect.Configurator.Data;

namespace VALTABEX.Services.ModbusConnect.Configurator
{
    public partial class FormAddObjects : Form
    {
        #region Privat members

        /// <summary>
        /// Set only by the template constructor and read only in Load; null means the dialog starts
        /// from the first list entries.
        /// </summary>
        private SimpleModbusObject _objectTemplate;

        #endregion

        #region Constructors

        public FormAddObjects()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the default constructor so the controls exist before the template is stored.
        /// </summary>
        public FormAddObjects(SimpleModbusObject objectTemplate)
            : this()
        {
            _objectTemplate = objectTemplate;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Assigned only in the OK handler, so it is not set when the dialog is cancelled.
        /// </summary>
        public SimpleModbusObject ModbusObject { get; private set; }

        /// <summary>
        /// Overwritten on OK from numObjectCount, whose minimum of 1 keeps it at 1 or more.
        /// </summary>
        public int ModbusObjectCount { get; set; }

        #endregion

        #region Privat Methods

        private void FormAddObjects_Load(object sender, EventArgs e)
        {
            if (_objectTemplate == null)
            {
                comboObjectType.SelectedIndex = 0;
                comboDataType.SelectedIndex = 0;
            }
            else
            {
                textName.Text = _objectTemplate.Name;
                // Combo indexes are cast straight from the enums, so the item order in resources
                // must follow ModbusObjectType and ModbusDataType. Setting the object type first
                // may lock the data type to Boolean; the template's data type is then written over
                // it.
                comboObjectType.SelectedIndex = (int)_objectTemplate.ObjectType;
                comboDataType.SelectedIndex = (int)_objectTemplate.DataType;
                numAddress.Value = _objectTemplate.Address;
                // This comes after the data type, because the data-type handler resets the bit
                // position to 0 unless the data type is Boolean on a register. A value above 15
                // makes NumericUpDown throw.
                numBitPosition.Value = _objectTemplate.BitPosition;

                bool swapWords = false, swapBytes = false;
                if (_objectTemplate.ByteOrder == ObjectByteOrder.UseDeviceSetting)
                {
                    checkByteOrderFromDevice.Checked = true;
                }
                else
                {
                    checkByteOrderFromDevice.Checked = false;
                    _objectTemplate.SeparateByteOrder(out swapWords, out swapBytes);
                    chkSwapWords.Checked = swapWords;
                    chkSwapBytes.Checked = swapBytes;
                }
            }
            // The designer ticks "from device" before the handler is attached, so the swap boxes
            // are brought in line here.
            checkByteOrderFromDevice_CheckedChanged(sender, e);
        }

        private void comboObjectType_Validating(object sender, CancelEventArgs e)
        {
            // FindStringExact returns -1 when typed text matches no item, leaving the index
            // unchanged.
            if (comboObjectType.SelectedIndex == -1)
            {
                // Try to Find based on text..
                comboObjectType.SelectedIndex = comboObjectType.FindStringExact(comboObjectType.Text);
            }

            if (comboObjectType.SelectedIndex == -1)
            {
                // Still not found?  Cancel!
                e.Cancel = true;
                errorProvider.SetError(comboObjectType, Localization.Fetch(Localization.Context.ErrorProvider, "ObjectType"));
            }
            else
            {
                // Clear removes every error icon on the form, not only this combo's.
                errorProvider.Clear();
            }
        }

        private void comboObjectType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (comboObjectType.SelectedIndex == (int)ModbusObjectType.DigitalInput || comboObjectType.SelectedIndex == (int)ModbusObjectType.DigitalOutputCoil)
            {
                // Coil or Discrete Input - populate/lock to bit
                comboDataType.SelectedIndex = (int)ModbusDataType.Boolean;
                comboDataType.Enabled = false;
            }
            else
            {
                comboDataType.Enabled = true;
            }
            // Called directly because assigning an unchanged SelectedIndex raises no event, yet
            // the bit-position state must follow the new object type.
            comboDataType_SelectedIndexChanged(sender, e);
        }

        private void comboDataType_SelectedIndexChanged(object sender, EventArgs e)
        {
            //Input Register, Holding Register only
            if((comboObjectType.SelectedIndex == (int)ModbusObjectType.AnalogInputRegister || comboObjectType.SelectedIndex == (int)ModbusObjectType.AnalogOutputHoldingRegister) && comboDataType.SelectedIndex == (int)ModbusDataType.Boolean)
            {
                numBitPosition.Enabled = true;
            }
            else
            {
                // Zeroed before disabling so a stale bit never reaches the created object.
                numBitPosition.Value = 0;
                numBitPosition.Enabled = false;
            }
        }

        private void checkByteOrderFromDevice_CheckedChanged(object sender, EventArgs e)
        {
            // Disable byte order choice if configured by underlying protocol.
            chkSwapWords.Enabled = !checkByteOrderFromDevice.Checked;
            chkSwapBytes.Enabled = !checkByteOrderFromDevice.Checked;
        }

        /// <summary>
        /// The button also carries DialogResult.Cancel and skips validation, so the dialog can be
        /// closed with an invalid object type.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // The object type validates on losing focus only, so OK checks it again.
            if (!ValidateChildren()) return;
            ModbusObjectCount = (int)numObjectCount.Value;

            int objectType = comboObjectType.SelectedIndex;
            int dataType = comboDataType.SelectedIndex;
            int address = (int)numAddress.Value;
            ObjectByteOrder byteOrder = ObjectByteOrder.UseDeviceSetting;
            FormulaUse formulaUse = FormulaUse.None;
            double formulaFactor = 1.0;
            double formulaOffset = 0.0;
            // For example, Boolean gives a change increment of 1, and any other data type gives 0.
            int covIncrement = comboDataType.SelectedIndex == (int)ModbusDataType.Boolean ? 1 : 0;

            // Create accepted object:
            ModbusObject = new SimpleModbusObject(null, (ModbusObjectType)objectType, (ModbusDataType)dataType, address, byteOrder, formulaUse, formulaFactor, formulaOffset, covIncrement,
                                              textName.Text, true, (int) numBitPosition.Value, true);

            // Override with user selections if given:
            if (!checkByteOrderFromDevice.Checked)
            {
                // This is applied after construction, so the byte order stays UseDeviceSetting
                // while the device option is checked.
                ModbusObject.AdoptSeparatedByteOrder(chkSwapWords.Checked, chkSwapBytes.Checked);
            }
            
            // Setting DialogResult is what tells the caller that ModbusObject is ready to read.
            DialogResult = DialogResult.OK;
            Close();
        }

        #endregion
    }
}
