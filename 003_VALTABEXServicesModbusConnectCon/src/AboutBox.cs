using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using VALTABEX.Services.ModbusConnect.Configurator.Data;

namespace VALTABEX.Services.ModbusConnect.Configurator
{
    /// <summary>
    /// Shows product, version and copyright of the configurator and, while the server runs in
    /// evaluation mode, when its communication ends. The layout is built here, not by a designer.
    /// </summary>
    public class AboutBox : Form
    {
        #region Members

        private Label labelProductName;
        private Label labelVersion;
        private Label labelCopyright;
        private TextBox textBoxDescription;
        private Button okButton;

        #endregion

        #region Constructors

        /// <summary>
        /// evalInfo is the server's answer to GetEvalInfo: "1" or "0" for evaluation mode, then the
        /// time at which an evaluation run stops communicating.
        /// </summary>
        public AboutBox(string[] evalInfo)
        {
            // The labels must exist before the constructor fills their Text, so the layout is
            // built first.
            InitializeLayout();

            Assembly assembly = Assembly.GetExecutingAssembly();
            Text = string.Format("Info {0}", ExtensionMethods.AssemblyProduct);
            labelProductName.Text = ExtensionMethods.AssemblyProduct;
            labelVersion.Text = string.Format("Version {0}", assembly.GetName().Version);
            var copyright = (AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyCopyrightAttribute));
            labelCopyright.Text = copyright != null ? copyright.Copyright : string.Empty;

            // An answer with fewer than two entries, or with a first entry other than "1", leaves
            // the description empty. Otherwise the end time is appended directly to the localized
            // note.
            if (evalInfo != null && evalInfo.Length > 1 && evalInfo[0] == "1")
                textBoxDescription.Text = Localization.Fetch(Localization.Context.Dialog, "EvalNote") + evalInfo[1];
        }

        #endregion

        #region Layout

        private void InitializeLayout()
        {
            labelProductName = new Label { Location = new Point(12, 12), Size = new Size(400, 20), Font = new Font(Font, FontStyle.Bold) };
            labelVersion = new Label { Location = new Point(12, 36), Size = new Size(400, 20) };
            labelCopyright = new Label { Location = new Point(12, 60), Size = new Size(400, 20) };
            textBoxDescription = new TextBox
            {
                Location = new Point(12, 88),
                Size = new Size(400, 110),
                Multiline = true,
                ReadOnly = true,
                ScrollBars = ScrollBars.Vertical,
                TabStop = false
            };
            okButton = new Button { Location = new Point(337, 208), Size = new Size(75, 23), Text = "OK", DialogResult = DialogResult.OK };

            // Layout is suspended while the controls are added, so the form lays out only once, at
            // ResumeLayout.
            SuspendLayout();
            Controls.AddRange(new Control[] { labelProductName, labelVersion, labelCopyright, textBoxDescription, okButton });
            // OK serves as both the accept and the cancel button, so Enter and Escape both close
            // the dialog with DialogResult.OK.
            AcceptButton = okButton;
            CancelButton = okButton;
            ClientSize = new Size(424, 243);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ResumeLayout(false);
        }

        #endregion
    }
}
