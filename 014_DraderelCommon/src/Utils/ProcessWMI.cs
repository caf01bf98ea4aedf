/*
 * Reads total CPU load and available memory from Windows performance counters and caches the
 * results in ProcessUtilsSettings. Each getter holds the shared locker and returns the cached
 * value if the last successful reading is under one second old. Otherwise it creates its counter
 * on first use and takes a new reading. If the counter cannot be created or read, the failure is
 * logged and the previous value is returned. ClearUsage drops both counters so they are created
 * again later.
 */
using Draderel.Common.Logging;
using System;
using System.Diagnostics;
using System.Management;

namespace Draderel.Common.Utils
{
    public static class ProcessWMI
    {
        public static readonly object locker = new object();
        public static PerformanceCounter cpuCounter;
        /// <summary>
        /// Starts one minute in the past so the first CpuUsage call takes a reading immediately.
        /// </summary>
        static DateTime cpuLastCheck = DateTime.Now.AddMinutes(-1);

        public static PerformanceCounter ramCounter;
        static DateTime ramLastCheck = DateTime.Now.AddMinutes(-1);

        public static void ClearUsage() {
            cpuCounter = null;
            // Setting the last check five seconds ahead makes both getters return cached values
            // for about six seconds, since they read again only once the last check is more than
            // one second old.
            cpuLastCheck = DateTime.Now.AddSeconds(5);
            ramCounter = null;
            ramLastCheck = DateTime.Now.AddSeconds(5);
        }

        public static void CreateCpuCounter()
        {
                // This method takes no lock itself; the getters call it while holding locker.
                if (cpuCounter == null)
                {
                    try
                    {
                        cpuCounter = new PerformanceCounter("Processor", "% Processor Time", "_Total");
                    }
                    catch (Exception e)
                    {
                        Log.Warning(e);
                    }
                }
            
        }

        public static float CpuUsage
        {
            get
            {
                lock (locker)
                {
                    if (cpuLastCheck > DateTime.Now.AddSeconds(-1)) return ProcessUtilsSettings.cpuUsage;
                    CreateCpuCounter();

                    if (cpuCounter != null) {
                        try
                        {
                            // NextValue on a freshly created % Processor Time counter returns 0
                            // because the counter needs two samples, so the first reading after
                            // creation or after ClearUsage is 0.
                            ProcessUtilsSettings.cpuUsage = cpuCounter.NextValue();
                            cpuLastCheck = DateTime.Now;
                        }
                        catch (Exception e)
                        {
                            Log.Warning(e);
                        }                    
                    }
                    return ProcessUtilsSettings.cpuUsage;
                }
            }
        }

        public static void CreateRamCounter()
        {

                if (ramCounter == null)
                {
                    try {
                        ramCounter = new PerformanceCounter("Memory", "Available MBytes");
                    } catch (Exception e)
                    {
                        Log.Warning(e);
                    }
                }
            
        }

        public static long RamFreeMB
        {
            get
            {
                lock (locker)
                {
                    if (ramLastCheck > DateTime.Now.AddSeconds(-1)) return ProcessUtilsSettings.ramUsage;
                    CreateRamCounter();

                    if (ramCounter != null)
                    {
                        try
                        {
                            // Available MBytes is read as a float and rounded to a whole number of
                            // megabytes.
                            ProcessUtilsSettings.ramUsage = Convert.ToInt64(ramCounter.NextValue());
                            ramLastCheck = DateTime.Now;
                        }
                        catch (Exception e)
                        {
                            Log.Warning(e);
                        }
                    }
                    return ProcessUtilsSettings.ramUsage;
                }
            }
        }
    }
}
