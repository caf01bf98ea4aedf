/*
 * Chooses between OpenHardwareMonitor and ProcessWMI for CPU usage and free RAM, based on a
 * setting loaded from the database. Both properties share useOpenHardwareMonitor and tryAgain.
 * When an OpenHardwareMonitor read gives no positive value, both properties switch to WMI for two
 * minutes before OpenHardwareMonitor is tried again.
 */
using System;

namespace Draderel.Common.Utils
{
    public static class Wrapper
    {
        /// <summary>
        /// Stays null while the database read fails or returns no settings, and in that case the
        /// load is repeated on each call.
        /// </summary>
        private static bool? useOpenHardwareMonitor { get; set; }
        private static DateTime? tryAgain { get; set; }

        public static float CpuUsage
        {
            get
            {
                if (useOpenHardwareMonitor == null)
                {
                    ExceptionUtils.DoCatched(() =>
                    {
                        Database.DatabaseConnector.DoWithUnicorn((unicorn) =>
                        {
                            var s = Database.Unicorn.SettingsConnector.LoadSettings(unicorn);
                            if (s != null)
                            {
                                useOpenHardwareMonitor = s.UseOpenHardwareMonitorInsteadOfWMI;
                            }
                        });
                    }, false, Logging.Log.LogLevel.Warning);
                }

                // WMI is used while the setting is unknown, when the setting itself is false and
                // tryAgain is still null, and during the two-minute back-off. Once tryAgain has
                // passed, the flag is still false, but OpenHardwareMonitor is tried again.
                if (useOpenHardwareMonitor == null || (useOpenHardwareMonitor == false && (tryAgain == null || tryAgain > DateTime.Now)))
                {
                    return ProcessWMI.CpuUsage;
                }

                float value = OpenHardwareMonitor.CpuAverageLoad;

                if (value > 0)
                {
                    // generated sensor is not existing, and will be faked 0 . thank you for that openhardwaremonitor
                    return value;
                }

                // A fallback from either property also sends the other one to WMI; because the
                // flag is no longer null, the database setting is not read again.
                useOpenHardwareMonitor = false;
                tryAgain = DateTime.Now.AddMinutes(2);

                return ProcessWMI.CpuUsage;
            }
        }

        public static long RamFreeMB
        {
            get
            {
                if (useOpenHardwareMonitor == null)
                {
                    ExceptionUtils.DoCatched(() =>
                    {
                        Database.DatabaseConnector.DoWithUnicorn((unicorn) =>
                        {
                            var s = Database.Unicorn.SettingsConnector.LoadSettings(unicorn);
                            if (s != null)
                            {
                                useOpenHardwareMonitor = s.UseOpenHardwareMonitorInsteadOfWMI;
                            }
                        });
                    }, false, Logging.Log.LogLevel.Warning);
                }

                if (useOpenHardwareMonitor == null || (useOpenHardwareMonitor == false && (tryAgain == null || tryAgain > DateTime.Now)))
                {
                    return ProcessWMI.RamFreeMB;
                }

                long result = 0;

                try
                {
                    // Free MB is the total minus the load share: with 16000 MB and a 25 percent
                    // load this gives 16000 - 4000 = 12000.
                    result = Convert.ToInt64(ProcessUtils.RamCompleteMB - (ProcessUtils.RamCompleteMB * (OpenHardwareMonitor.RamAverageLoad / 100)));
                }
                catch { }

                if (result > 0)
                {
                    // generated sensor is not existing, and will be faked 0 . thank you for that openhardwaremonitor
                    return result;
                }

                useOpenHardwareMonitor = false;
                tryAgain = DateTime.Now.AddMinutes(2);

                return ProcessWMI.RamFreeMB;
            }
        }
    }
}
