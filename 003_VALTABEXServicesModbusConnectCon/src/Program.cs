using System;
using System.Windows.Forms;

namespace VALTABEX.Services.ModbusConnect.Configurator
{
    static class Program
    {
        /// <summary>
        /// Starts the configurator window. The only argument read is the user interface language,
        /// e.g. "lang=en"; FormMain falls back to "de".
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FormMain(args));
        }
    }
}
