/*
 * Saves the main form's position, size and splitter distance to application settings as one
 * semicolon-joined integer string, and restores them later. StoreMetrics saves only while the
 * window is in the Normal state, so minimized or maximized bounds are never written. ApplyMetrics
 * reads the values back by their position in the string. Both methods log any exception through
 * DebugEngine, prefixed with the method name, and do not rethrow it.
 */
namespace VALTABEX.Services.ModbusConnect.Configurator
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Reflection;
    using VALTABEX.Project.Extensions.Connectivity.DAE;

    internal static class WindowMetricsProvider
    {
        public static void StoreMetrics(this FormMain instance)
        {
            try
            {
                if (instance.WindowState == System.Windows.Forms.FormWindowState.Normal)
                {
                    // The order Top, Left, Width, Height, SplitterDistance must match the indexes
                    // read in ApplyMetrics, e.g. "100;200;800;600;250"; a "-" separator would split
                    // negative positions.
                    int[] windowSettings =
                    {
                        instance.Top,
                        instance.Left,
                        instance.Width,
                        instance.Height,
                        instance.Splitter.SplitterDistance,
                    };

                    Properties.Settings.Default.WindowMetrics = string.Join(
                        ";",
                        windowSettings.Select(m => m.ToString()));

                    // Save writes the user settings out so that the value is still there after a
                    // restart.
                    Properties.Settings.Default.Save();
                }
            }
            catch (Exception ex)
            {
                string prefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(prefix + ex.Message, EventLogEntryType.Error);
            }
        }
        
        public static void ApplyMetrics(this FormMain instance)
        {
            try
            {
                if (!string.IsNullOrEmpty(Properties.Settings.Default.WindowMetrics))
                {
                    string[] splittedConfig = Properties.Settings.Default.WindowMetrics.Split(';');
                    // ToArray parses every entry before anything is applied, so a non-numeric
                    // entry throws here and leaves the form unchanged.
                    int[] windowSettings = splittedConfig.Select(m => Convert.ToInt32(m)).ToArray();

                    // Manual is required, because otherwise Windows Forms picks its own location
                    // and ignores Top and Left.
                    instance.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
                    instance.Top = windowSettings[0];
                    instance.Left = windowSettings[1];
                    instance.Width = windowSettings[2];
                    instance.Height = windowSettings[3];
                    // With exactly four entries, the bounds are restored and the splitter keeps
                    // its current distance.
                    if (windowSettings.Length > 4)
                    {
                        instance.Splitter.SplitterDistance = windowSettings[4];
                    }
                }
            }
            catch (Exception ex)
            {
                string prefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(prefix + ex.Message, EventLogEntryType.Error);
            }
        }
    }
}
