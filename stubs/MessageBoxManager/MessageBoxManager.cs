// Stand-in for MessageBoxManager, an outside Win32 helper that hooks the creation of message boxes
// (SetWindowsHookEx) and renames their Yes/No/Cancel buttons to the texts set here. Compiled into
// the configurator (003). Mono draws its own message boxes and offers no such hook, so the texts
// are only kept and the boxes show Mono's own captions.
namespace VALTABEX.Services.ModbusConnect.Configurator
{
    public static class MessageBoxManager
    {
        public static string Yes = "&Yes";
        public static string No = "&No";
        public static string Cancel = "&Cancel";

        /// <summary>
        /// Would install the hook for the calling thread; there is nothing to install under Mono.
        /// </summary>
        public static void Register()
        {
        }
    }
}
