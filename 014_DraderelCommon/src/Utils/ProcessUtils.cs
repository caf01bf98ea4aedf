/*
 * Watches the current process and the machine for CPU and RAM pressure, and reacts in steps.
 * CheckProcess is the entry point. It loads limits from the settings database until one load
 * succeeds, then asks CheckShutdown whether repeated relief attempts have failed; if so, it
 * records the shutdown in the settings and stops services and kills related processes by name.
 * Otherwise IsNeedToThrottle picks a ThrottleType, the matching Increase/Decrease methods adjust
 * the working-set limit, the priority and the CPU throttle wait time, and ChangeThreadCount
 * applies the thread-count direction they queued. Results are cached for 15 seconds and written
 * back to the shared settings, and helpers kill processes by name, track SQL instances marked as
 * shut down and probe whether the needed counters work.
 */
using Microsoft.VisualBasic.Devices;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Utils;
using Log = Draderel.Common.Logging.Log;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using Timer = System.Threading.Timer;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;

namespace Draderel.Common.Utils
{
    /// <summary>
    /// All state is static and shared by every caller in the process; only DecreaseCpuUsage takes a
    /// lock, so the other methods rely on callers not running them concurrently.
    /// </summary>
    public static class ProcessUtils
    {
        #region private fields
        /// <summary>
        /// Counts increase cycles that have not yet added a core thread; ChangeThreadCount resets
        /// it to zero each time it adds one.
        /// </summary>
        private static int increaseThreadCountRequest = 0;
        /// <summary>
        /// Same counter as above, for upload threads.
        /// </summary>
        private static int increaseUploadThreadCountRequest = 0;

        /// <summary>
        /// Copies the resource limits from the application settings into ProcessUtilsSettings.
        /// userLimitsLoaded is set only after every value was copied, so a failed connection, load
        /// or conversion leaves it false and the next CheckProcess or CheckShutdown call tries
        /// again. Errors are swallowed, so until then ProcessUtilsSettings keeps whatever limits it
        /// already held.
        /// </summary>
        private static void LoadUserLimits()
        {
            if (!userLimitsLoaded)
            {
                try
                {
                    DatabaseConnector databaseC = new DatabaseConnector();
                    databaseC.Connect(new UnicornLogin(), false);
                    ApplicationSettings appSettings = SettingsConnector.LoadSettings(databaseC);

                    //Auslastung
                    ProcessUtilsSettings.MaxCpuUsagePercentAllowed = appSettings.MaxCpuUsagePercentAllowed;
                    ProcessUtilsSettings.MaxCpuUsagePercentAllowedDecreaseThreads = appSettings.MaxCpuUsagePercentAllowedDecreaseThreads;
                    ProcessUtilsSettings.MinRamUsagePercentShould = appSettings.MinRamUsagePercentShould;
                    ProcessUtilsSettings.MaxRamUsagePercentAllowed = appSettings.MaxRamUsagePercentAllowed;
                    ProcessUtilsSettings.ShutdownRamUsagePercent = appSettings.ShutdownRamUsagePercent;
                    ProcessUtilsSettings.ShutdownRamUsageAbsolut = appSettings.ShutdownRamUsageAbsolut;
                    // If this conversion throws, the empty catch skips the flag below and the
                    // whole load is repeated on the next call.
                    ProcessUtilsSettings.IncreaseThreadCountRequestLimit = Convert.ToInt32(appSettings.IncreaseThreadCountRequestLimit);
                    ProcessUtilsSettings.IncreaseUploadThreadCountRequestLimit = Convert.ToInt32(appSettings.IncreaseUploadThreadCountRequestLimit);

                    databaseC.Disconnect();

                    userLimitsLoaded = true;
                }
                catch (Exception)
                {

                }
            }
        }

        #endregion

        #region private processutils

        #region private variables
        /// <summary>
        /// Backing store for CurrentProcess; null until first use.
        /// </summary>
        private static Process currentProcess { get; set; }
        /// <summary>
        /// Creates the Process object for the running process on first access and reuses it
        /// afterwards. Because the object caches its data, readers of values that change must call
        /// Refresh first, as RamUsageMB does.
        /// </summary>
        private static Process CurrentProcess
        {
            get
            {
                Process currentProcess = ProcessUtils.currentProcess;
                if (currentProcess == null)
                {
                    currentProcess = Process.GetCurrentProcess();
                    ProcessUtils.currentProcess = currentProcess;
                }

                return currentProcess;
            }
        }

        public static int Id
        {
            get
            {
                return CurrentProcess.Id;
            }
        }
        /// <summary>
        /// Set by LoadUserLimits after a complete load and never reset, so limits changed in the
        /// database later are not picked up by this process.
        /// </summary>
        private static bool userLimitsLoaded = false;
        /// <summary>
        /// Pending thread-count direction, queued by the Increase/Decrease methods and consumed by
        /// ChangeThreadCount. Increase calls turn None into Increase and cancel a pending Decrease
        /// back to None; Decrease calls always overwrite it with Decrease, so a decrease wins over
        /// an increase queued in the same cycle.
        /// </summary>
        private static ThreadCountChange delayedThreadCountChange = ThreadCountChange.None;

        #endregion

        #region RAM Limits
        /// <summary>
        /// Cached total physical memory in MB; stays null until a ComputerInfo read succeeds.
        /// </summary>
        private static long? ramCompleteMb { get; set; }

        /// <summary>
        /// Total physical RAM in MB, read once and cached. Example: 17179869184 bytes / 1048576
        /// gives 16384. When the read fails, nothing is cached, so each later call retries and
        /// returns 4096 meanwhile.
        /// </summary>
        public static long RamCompleteMB
        {
            get
            {
                try
                {
                    long? cachedRamMb = ProcessUtils.ramCompleteMb;
                    if (!cachedRamMb.HasValue)
                    {
                        try
                        {
                            ComputerInfo computerInfo = new ComputerInfo();
                            ProcessUtils.ramCompleteMb = new long?(Convert.ToInt64(computerInfo.TotalPhysicalMemory / 1048576));
                        }
                        catch
                        {
                        }
                    }
                    cachedRamMb = ProcessUtils.ramCompleteMb;
                    return cachedRamMb.HasValue ? cachedRamMb.GetValueOrDefault() : 4096;
                }
                catch (Exception)
                {

                    return 4096;
                }
            }
        }

        /// <summary>
        /// Maximum working-set size of this process in bytes. The getter returns 1024 if the read
        /// fails. The setter applies only values at least as large as the current minimum working
        /// set, because a maximum below the minimum would be rejected; smaller values are dropped
        /// without a log entry.
        /// </summary>
        private static IntPtr RamAllowedByte
        {
            get
            {
                IntPtr minWorkingSet = new IntPtr(1024);
                try
                {
                    minWorkingSet = CurrentProcess.MaxWorkingSet;
                }
                catch (Exception exception)
                {
                    Log.Warning(exception);
                }

                return minWorkingSet;
            }
            set
            {
                try
                {
                    if (value.ToInt64() >= CurrentProcess.MinWorkingSet.ToInt64())
                    {
                        CurrentProcess.MaxWorkingSet = value;
                    }
                }
                catch (Exception exception)
                {
                    Log.Warning(exception);
                }
            }
        }
        public static long RamUsageMB
        {
            get
            {
                // Refresh discards the cached process data, so WorkingSet64 reflects the current
                // size rather than the value from the first read.
                CurrentProcess.Refresh();
                return byteToMegaByte(CurrentProcess.WorkingSet64);
            }
        }

        /// <summary>
        /// Machine-wide used RAM in percent, or -1 when either reading is negative. Example: 16384
        /// MB total with 4096 MB free gives (12288 / 16384) * 100 = 75.
        /// </summary>
        public static float RamUsagePercent
        {
            get
            {
                long ramFree = Wrapper.RamFreeMB;
                long ramComplete = RamCompleteMB;

                // IsNeedToThrottle skips its RAM rules on this -1 value.
                if (ramFree < 0 || ramComplete < 0)
                    return -1;
                return ((float)(ramComplete - ramFree) / (float)ramComplete) * 100;
            }
        }

        /// <summary>
        /// Machine-wide free RAM in percent, or -1 when the free amount is negative. Example: 4096
        /// MB free of 16384 MB gives 25; CheckRamShutdown compares this value.
        /// </summary>
        public static float RamFreePercent
        {
            get
            {
                if (Wrapper.RamFreeMB < 0)
                    return -1;
                return ((float)Wrapper.RamFreeMB / (float)RamCompleteMB) * 100;
            }
        }

        #endregion

        /// <summary>
        /// Integer division truncates: 1572864 bytes (1.5 MB) becomes 1.
        /// </summary>
        private static long byteToMegaByte(long value)
        {
            return Convert.ToInt64(value / 1048576);
        }

        #endregion

        #region RAM and CPU write access

        /// <summary>
        /// Lets the process use more CPU. It raises the priority class by one step if the settings
        /// allow it, shortens the CPU throttle wait time by cpuThrottleWaitTimeChange (negative by
        /// default) and queues an increase of the thread count.
        /// </summary>
        private static void IncreaseCpuUsage(bool increasePriority = true, int cpuThrottleWaitTimeChange = -50)
        {
            //load user priority settings

            Log.Info("Increase cpu usage");

            // Defaults to true, so the priority still changes when the settings cannot be read.
            bool allowPriorityChange = true;
            try
            {
                // Reads the PriorityChange flag through RegistryMasterLogin pointed at
                // UnicornLogin's database; failures inside and outside the callback are only
                // logged verbosely.
                Database.ILogin defaultLogin = new Database.Unicorn.RegistryMasterLogin()
                {
                    Database = new UnicornLogin().Database
                };

                DatabaseConnector.DoWith((unicorn) =>
                {
                    try
                    {
                        var appSettings = SettingsConnector.LoadSettings(unicorn);
                        allowPriorityChange = appSettings.PriorityChange;
                    }
                    catch (Exception ex)
                    {
                        Log.Verbose(ex);
                    }
                }, defaultLogin);
            }
            catch (Exception ex)
            {
                Log.Verbose(ex);
            }


            if (allowPriorityChange)
            {
                try
                {
                    if (increasePriority)
                    {
                        // One step per call: Idle to BelowNormal to Normal to AboveNormal.
                        // AboveNormal, High and RealTime fall through unchanged, so repeated calls
                        // stop at AboveNormal.
                        switch (CurrentProcess.PriorityClass)
                        {
                            case ProcessPriorityClass.Idle:
                                CurrentProcess.PriorityClass = ProcessPriorityClass.BelowNormal;
                                Log.Info("Increased cpu priority from idle to below normal");
                                break;
                            case ProcessPriorityClass.BelowNormal:
                                CurrentProcess.PriorityClass = ProcessPriorityClass.Normal;
                                Log.Info("Increased cpu priority from below normal to normal");
                                break;
                            case ProcessPriorityClass.Normal:
                                CurrentProcess.PriorityClass = ProcessPriorityClass.AboveNormal;
                                Log.Info("Increased cpu priority from normal to above normal");
                                break;
                        }
                    }
                }
                catch (Exception exception)
                {
                    Log.Verbose(exception);
                }
            }

            try
            {
                // The change is applied only if the result stays at or above zero; there is no
                // clamping. Example: a wait time of 30 with the default -50 would give -20, so it
                // stays at 30 instead of becoming 0.
                if (ProcessUtilsSettings.CpuThrottleWaitTime + cpuThrottleWaitTimeChange >= 0)
                {
                    ProcessUtilsSettings.CpuThrottleWaitTime += cpuThrottleWaitTimeChange;
                    Log.ReleaseVerbose("Set cpu throttle wait time to {0}", ProcessUtilsSettings.CpuThrottleWaitTime);
                }
            }
            catch (Exception exception)
            {
                Log.Verbose(exception);
            }

            // An increase turns None into Increase and cancels a pending Decrease to None.
            if (delayedThreadCountChange == ThreadCountChange.None)
            {
                delayedThreadCountChange = ThreadCountChange.Increase;
            }
            if (delayedThreadCountChange == ThreadCountChange.Decrease)
            {
                delayedThreadCountChange = ThreadCountChange.None;
            }
        }

        
        /// <summary>
        /// Starts a minute in the past, so the first DecreaseCpuUsage call is not stopped by the
        /// 4-second gate.
        /// </summary>
        private static System.DateTime lastDecreaseCpuUsage = DateTime.Now.AddMinutes(-1);
        private static object decreaseCpuUsageLocker = new object();
        /// <summary>
        /// Makes the process use less CPU by stepping the priority down and raising the throttle
        /// wait time. Calls are serialized by the lock, and a call within 4 seconds of the last
        /// accepted one returns without any change, including the thread-count queue.
        /// CheckShutdown's two calls are 30 seconds apart, so both take effect.
        /// </summary>
        private static void DecreaseCpuUsage(bool decreasePriority = true, int cpuThrottleWaitTimeChange = 50)
        {
            lock (decreaseCpuUsageLocker)
            {
                if (lastDecreaseCpuUsage > DateTime.Now.AddSeconds(-4))
                    return;
                lastDecreaseCpuUsage = DateTime.Now;


                //load user priority settings
                Log.ReleaseVerbose("Decrease cpu usage");

                bool allowPriorityChange = true;
                try
                {
                    Database.ILogin defaultLogin = new Database.Unicorn.RegistryMasterLogin()
                    {
                        Database = new UnicornLogin().Database
                    };

                    DatabaseConnector.DoWith((unicorn) =>
                    {
                        try
                        {
                            var appSettings = SettingsConnector.LoadSettings(unicorn);
                            allowPriorityChange = appSettings.PriorityChange;
                        }
                        catch (Exception ex)
                        {
                            Log.Verbose(ex);
                        }
                    }, defaultLogin);
                }
                catch (Exception ex)
                {
                    Log.Verbose(ex);
                }

                if (allowPriorityChange)
                {
                    try
                    {
                        if (decreasePriority)
                        {
                            // One step per call: High to AboveNormal to Normal to BelowNormal.
                            // BelowNormal, Idle and RealTime are left unchanged.
                            switch (CurrentProcess.PriorityClass)
                            {
                                case ProcessPriorityClass.High:
                                    CurrentProcess.PriorityClass = ProcessPriorityClass.AboveNormal;
                                    Log.ReleaseVerbose("Decreased cpu priority from high to above normal");
                                    break;
                                case ProcessPriorityClass.AboveNormal:
                                    CurrentProcess.PriorityClass = ProcessPriorityClass.Normal;
                                    Log.ReleaseVerbose("Decreased cpu priority from above normal to normal");
                                    break;
                                case ProcessPriorityClass.Normal:
                                    CurrentProcess.PriorityClass = ProcessPriorityClass.BelowNormal;
                                    Log.ReleaseVerbose("Decreased cpu priority from normal to below normal");
                                    break;
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        Log.Verbose(exception);
                    }
                }

                try
                {
                    // With the default +50 the zero check only matters if a caller passes a
                    // negative change.
                    if (ProcessUtilsSettings.CpuThrottleWaitTime + cpuThrottleWaitTimeChange >= 0)
                    {
                        ProcessUtilsSettings.CpuThrottleWaitTime += cpuThrottleWaitTimeChange;
                        Log.ReleaseVerbose("Set cpu throttle wait time to {0}", ProcessUtilsSettings.CpuThrottleWaitTime);
                    }
                }
                catch (Exception exception)
                {
                    Log.Verbose(exception);
                }

                // Overwrites any queued increase, so the next ChangeThreadCount removes threads.
                delayedThreadCountChange = ThreadCountChange.Decrease;
            }
           
        }

        /// <summary>
        /// Allows the catch block to receive corrupted-state exceptions, such as access violations
        /// from the native call, which the runtime otherwise does not deliver to managed catch
        /// blocks.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private static void ClearMemoryFootprint()
        {
            Log.Verbose("Clear ram footprint");

            try
            {
                // Passes the process handle to the native EmptyWorkingSet call, which asks Windows
                // to trim the process's resident pages; the pages are faulted back in when they
                // are used again.
                NativeMethods.EmptyWorkingSet(CurrentProcess.Handle);
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }
        }

        /// <summary>
        /// Trims the working set, then raises the maximum working set by ramUsageChange bytes (256
        /// MB by default), but only when the new limit stays below 80% of total RAM and more than
        /// 20% of RAM is free. Example with 16384 MB total: the limit must stay under 13107.2 MB
        /// expressed in bytes, and more than 3276.8 MB must be free. It queues a thread increase
        /// whether or not the limit changed.
        /// </summary>
        private static void IncreaseRamUsage(int ramUsageChange = 268435456)
        {
            Log.Verbose("Increase ram usage");

            ClearMemoryFootprint();

            // A free-RAM reading of zero or less skips the limit change.
            if (Wrapper.RamFreeMB > 0)
            {
                if (RamAllowedByte.ToInt64() + ramUsageChange < (RamCompleteMB * 0.8) * 1024 * 1024 && Wrapper.RamFreeMB > (RamCompleteMB * 0.2))
                {
                    RamAllowedByte = RamAllowedByte + ramUsageChange;
                    Log.ReleaseVerbose("Increase process physical ram limit to {0} MB", (RamAllowedByte.ToInt64() / 1024 / 1024));
                }
            }

            if (delayedThreadCountChange == ThreadCountChange.None)
            {
                delayedThreadCountChange = ThreadCountChange.Increase;
            }
            if (delayedThreadCountChange == ThreadCountChange.Decrease)
            {
                delayedThreadCountChange = ThreadCountChange.None;
            }
        }

        /// <summary>
        /// Trims the working set and lowers the maximum by ramUsageChange bytes (256 MB by
        /// default), but only if the result stays above 256 MB. Example: 768 MB becomes 512 MB, but
        /// 512 MB stays, since 256 MB is not greater than 256 MB. It always queues a thread
        /// decrease and forces a collection.
        /// </summary>
        private static void DecreaseRamUsage(int ramUsageChange = 268435456)
        {
            Log.Info("Decrease ram usage");

            ClearMemoryFootprint();

            if (RamAllowedByte.ToInt64() - ramUsageChange > 268435456)
            {
                RamAllowedByte = RamAllowedByte - ramUsageChange;
                Log.ReleaseVerbose("Decrease process physical ram limit to {0} MB", (RamAllowedByte.ToInt64() / 1024 / 1024));
            }

            delayedThreadCountChange = ThreadCountChange.Decrease;

            // WaitForPendingFinalizers after Collect lets the finalizers of objects found
            // unreachable run before the method returns.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        #endregion



        #region RAM and CPU read access
        /// <summary>
        /// Applies the direction queued in delayedThreadCountChange to the core and upload thread
        /// counts in ProcessUtilsSettings, within the CoreServiceProxy minimum and maximum.
        /// </summary>
        private static void ChangeThreadCount(bool allowThreadCountChanging = false)
        {
            // This early return leaves delayedThreadCountChange untouched when changes are not
            // allowed, so the queued direction carries over to the next call that allows them.
            if (!allowThreadCountChanging || delayedThreadCountChange == ThreadCountChange.None)
                return;

            if (delayedThreadCountChange == ThreadCountChange.Increase && ProcessUtilsSettings.ThreadCount < CoreServiceProxy.MaxThreadCount)
            {
                // Increases are counted before they happen. With a limit of 3, the counter goes
                // 0→1→2→3 over three increase cycles, and the fourth cycle adds one thread and
                // resets it. Decreases do not reset the counter.
                if (increaseThreadCountRequest >= ProcessUtilsSettings.IncreaseThreadCountRequestLimit)
                {
                    ProcessUtilsSettings.ThreadCount++;
                    increaseThreadCountRequest = 0;
                    Log.ReleaseVerbose("Increase core service proxy thread count to {0}", (ProcessUtilsSettings.ThreadCount));
                }
                else
                {
                    increaseThreadCountRequest++;
                }
            }
            if (delayedThreadCountChange == ThreadCountChange.Decrease && ProcessUtilsSettings.ThreadCount > CoreServiceProxy.MinThreadCount)
            {
                // Removes two threads while more than one above the minimum, otherwise one, so the
                // count never drops below the minimum. Example with a minimum of 2: 5 → 3 → 2.
                ProcessUtilsSettings.ThreadCount -= (ProcessUtilsSettings.ThreadCount > (CoreServiceProxy.MinThreadCount + 1)) ? 2 : 1;
                Log.ReleaseVerbose("Decrease core service proxy thread count to {0}", (ProcessUtilsSettings.ThreadCount));
            }

            // Upload threads follow the same rules as core threads, with their own counter, limit
            // and bounds.
            if (delayedThreadCountChange == ThreadCountChange.Increase && ProcessUtilsSettings.UploadThreadCount < CoreServiceProxy.MaxUploadThreadCount)
            {
                if (increaseUploadThreadCountRequest >= ProcessUtilsSettings.IncreaseUploadThreadCountRequestLimit)
                {
                    ProcessUtilsSettings.UploadThreadCount++;
                    increaseUploadThreadCountRequest = 0;
                    Log.ReleaseVerbose("Increase upload manager thread count to {0}", (ProcessUtilsSettings.UploadThreadCount));
                }
                else
                {
                    increaseUploadThreadCountRequest++;
                }
            }
            if (delayedThreadCountChange == ThreadCountChange.Decrease && ProcessUtilsSettings.UploadThreadCount > CoreServiceProxy.MinUploadThreadCount)
            {
                ProcessUtilsSettings.UploadThreadCount -= (ProcessUtilsSettings.UploadThreadCount > (CoreServiceProxy.MinUploadThreadCount + 1)) ? 2 : 1;
                Log.ReleaseVerbose("Decrease upload manager thread count to {0}", (ProcessUtilsSettings.UploadThreadCount));
            }


            // Clears the queue so the same direction is not applied twice.
            delayedThreadCountChange = ThreadCountChange.None;
        }

        /// <summary>
        /// Returns true if it's too late to decrease ram or cpu usage
        /// </summary>
        public static bool CheckShutdown(bool noShutdown = false)
        {
            // Ensures the shutdown thresholds come from the settings; once a load has succeeded
            // this call does nothing.
            LoadUserLimits();

            // Each kind of pressure gets three checks. The first hit triggers relief and a 30 s
            // wait. The second hit triggers relief, a 30 s wait, ProcessWMI.ClearUsage and a
            // further 5 s wait, and a third hit then confirms the shutdown. A confirmed RAM case
            // blocks the caller for about 65 seconds and returns before CPU is checked. If
            // pressure eases at any check, the method moves on to the CPU checks.
            if (CheckRamShutdown())
            {
                DecreaseRamUsage();
                GC.Collect();
                GC.WaitForPendingFinalizers();
                Thread.Sleep(30000);

                if (CheckRamShutdown())
                {
                    DecreaseRamUsage();
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    Thread.Sleep(30000);

                    ProcessWMI.ClearUsage();
                    Thread.Sleep(5000);

                    if (CheckRamShutdown())
                    {
                        Log.Warning("Ram usage is over {0} %", ProcessUtilsSettings.ShutdownRamUsagePercent);

                        try
                        {
                            // Records the outcome in the shared settings. With noShutdown, both
                            // run flags end up true; otherwise the core flag becomes false and the
                            // other-services flag takes the core flag's previous value.
                            Database.DatabaseConnector.DoWithUnicorn(unicorn =>
                            {
                                var appSettings = Database.Unicorn.SettingsConnector.LoadSettings(unicorn);
                                if (appSettings != null)
                                {
                                    appSettings.ThrottleAction = ProcessUtilsSettings.ThrottleAction;
                                    // This line must run before the next one, because it reads
                                    // CoreAllowedToRun before that line overwrites it.
                                    appSettings.OtherServicesAllowedToRun = noShutdown || appSettings.CoreAllowedToRun;
                                    appSettings.CoreAllowedToRun = noShutdown;
                                    appSettings.ThreadCount = ProcessUtilsSettings.ThreadCount;
                                    appSettings.UploadThreadCount = ProcessUtilsSettings.UploadThreadCount;
                                    appSettings.LastRessourcesCheck = System.DateTime.Now;
                                    ExceptionUtils.DoCatched(() =>
                                    {
                                        Database.Unicorn.SettingsConnector.SaveSettings(unicorn, nameof(ProcessUtils), appSettings, true);
                                    }, false, Log.LogLevel.Warning);
                                }
                            });
                        }
                        catch { }

                        // With noShutdown the state is still recorded, but the caller is told not
                        // to shut down.
                        return !noShutdown;
                    }
                }
            }

            if (CheckCPUShutdown())
            {
                // The 30-second pause is longer than DecreaseCpuUsage's 4-second gate, so the
                // second relief call below is applied too.
                DecreaseCpuUsage(true, 50);
                Thread.Sleep(30000);

                if (CheckCPUShutdown())
                {
                    DecreaseCpuUsage(true, 50);
                    Thread.Sleep(30000);

                    ProcessWMI.ClearUsage();
                    Thread.Sleep(5000);

                    if (CheckCPUShutdown())
                    {
                        Log.Warning("CPU usage is over {0} %", ProcessUtilsSettings.ShutdownRamUsagePercent);
                        return !noShutdown;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Counts as critical only when both hold: the free percentage is below 100 minus
        /// ShutdownRamUsagePercent, and the free MB are below ShutdownRamUsageAbsolut. Example:
        /// with 95 and 1024, 500 MB free of 16384 MB (about 3.05% free) triggers, while 2000 MB
        /// free does not.
        /// </summary>
        private static bool CheckRamShutdown()
        {
            float percent = RamFreePercent;

            if (percent < 0)
                return false;

            bool shutdown = percent < (100 - ProcessUtilsSettings.ShutdownRamUsagePercent) && Wrapper.RamFreeMB < ProcessUtilsSettings.ShutdownRamUsageAbsolut;

            if (shutdown)
            {
                // Stores the used percentage and the CPU reading at the moment of the trigger.
                ProcessUtilsSettings.RamOnCoreShutdown = 100 - percent;
                ProcessUtilsSettings.CpuOnCoreShutdown = Wrapper.CpuUsage;
            }

            return shutdown;
        }

        /// <summary>
        /// A negative CPU reading is treated as unknown and never triggers; on a trigger it records
        /// both usage values, as CheckRamShutdown does.
        /// </summary>
        private static bool CheckCPUShutdown()
        {
            float percent = Wrapper.CpuUsage;

            if (percent < 0)
                return false;

            bool shutdown = percent > ProcessUtilsSettings.ShutdownRamUsagePercent;

            if (shutdown)
            {
                ProcessUtilsSettings.RamOnCoreShutdown = 100 - RamFreePercent;
                ProcessUtilsSettings.CpuOnCoreShutdown = percent;
            }

            return shutdown;
        }        

        /// <summary>
        /// Turns the current CPU and RAM readings into one ThrottleType. Decreases outrank
        /// increases, and a combined result is preferred over a single one.
        /// </summary>
        private static ThrottleType IsNeedToThrottle()
        {
            bool increaseCpu = false;
            bool increaseRam = false;
            bool decreaseCpu = false;
            bool decreaseRam = false;

            float cpuUsage = Wrapper.CpuUsage;
            float ramUsage = RamUsagePercent;

            if (cpuUsage > ProcessUtilsSettings.MaxCpuUsagePercentAllowed)
            {
                decreaseCpu = true;

                // CPU above the second, higher threshold also requests RAM relief, which makes the
                // result BothDecrease.
                if (cpuUsage > ProcessUtilsSettings.MaxCpuUsagePercentAllowedDecreaseThreads)
                    decreaseRam = true;
            }
            else if (cpuUsage < (ProcessUtilsSettings.MaxCpuUsagePercentAllowed * 0.75))
            {
                // Between 75% of the maximum and the maximum, CPU neither increases nor decreases.
                // Example with a maximum of 80: below 60 increases, 60 to 80 leaves CPU alone,
                // above 80 decreases.
                increaseCpu = true;
            }

            if (ramUsage >= 0 && ramUsage > ProcessUtilsSettings.MaxRamUsagePercentAllowed)
            {
                decreaseRam = true;
            }
            else if (ramUsage >= 0 && ramUsage < ProcessUtilsSettings.MinRamUsagePercentShould && !decreaseCpu)
            {
                // RAM is only grown while CPU is not being reduced.
                increaseRam = true;
            }

            // Example: CPU under 75% of the maximum together with RAM above its maximum gives
            // RamDecrease, not an increase.
            if (decreaseCpu && decreaseRam)
                return ThrottleType.BothDecrease;//Core CPU decrease and ram decrease
            if (decreaseRam)
                return ThrottleType.RamDecrease;
            if (decreaseCpu)
                return ThrottleType.CpuDecrease;

            if (increaseCpu && increaseRam)
                return ThrottleType.BothIncrease;
            if (increaseRam)
                return ThrottleType.RamIncrease;
            if (increaseCpu)
                return ThrottleType.CpuIncrease;
            return ThrottleType.Nothing;
        }

        /// <summary>
        /// Starts an hour in the past, so the first CheckProcess call measures instead of returning
        /// the cache.
        /// </summary>
        private static DateTime lastCheckProcess = DateTime.Now.AddHours(-1);
        /// <summary>
        /// Result that CheckProcess returns while its 15-second cache is valid.
        /// </summary>
        private static ThrottleType lastThrottleType = ThrottleType.Nothing;
        /// <summary>
        /// Checks the resource usage and throttles the process; stops and kills the services and applications when it's too late to decrease ram or cpu usage
        /// </summary>
        /// <param name="allowThreadCountChanging"></param>
        /// <param name="noShutdown"></param>
        /// <returns></returns>
        public static ThrottleType CheckProcess(bool allowThreadCountChanging = false, bool noShutdown = false)
        {
            // Calls within 15 seconds of the last measured run return the cached result without
            // measuring. The timestamps below are set before the database write, so a failed write
            // still starts the window.
            if (lastCheckProcess > DateTime.Now.AddSeconds(-15))
            {
                return lastThrottleType;
            }



            LoadUserLimits();

            #region kill all
            // Shutdown path: record ShutdownCore in the settings, stop each service through its
            // proxy and kill any process left under its name, kill the listed applications, then
            // run the service process names once more.
            if (CheckShutdown(noShutdown))
            {
                Log.Warning("Initiate core shutdown");
                
                try
                {
                    // Set before the settings write, so the result is cached even if the database
                    // call throws.
                    lastThrottleType = ThrottleType.ShutdownCore;
                    lastCheckProcess = DateTime.Now;
                    Database.DatabaseConnector.DoWithUnicorn(unicorn =>
                    {
                        var appSettings = Database.Unicorn.SettingsConnector.LoadSettings(unicorn);
                        if (appSettings != null)
                        {
                            appSettings.ThrottleAction = ThrottleType.ShutdownCore;
                            appSettings.OtherServicesAllowedToRun = appSettings.CoreAllowedToRun;
                            appSettings.CoreAllowedToRun = false;
                            appSettings.ThreadCount = ProcessUtilsSettings.ThreadCount;
                            appSettings.UploadThreadCount = ProcessUtilsSettings.UploadThreadCount;
                            appSettings.LastRessourcesCheck = System.DateTime.Now;
                            ExceptionUtils.DoCatched(() =>
                            {
                                Database.Unicorn.SettingsConnector.SaveSettings(unicorn, nameof(ProcessUtils), appSettings, true);
                            }, false, Log.LogLevel.Warning);
                        }
                    });
                }
                catch { }

                #region kill security services

                try
                {
                    // Each stop is wrapped on its own, so a failing service does not prevent the
                    // next one from being stopped; the KillProcesses call after it removes any
                    // process the stop left behind.
                    OrderServiceProxy.Stop(UnicornInstance.InstanceName);
                    Log.Info("Order service successfully stopped");
                }
                catch (Exception ex)
                {
                    Log.Warning("Exception on stopping order service {0}", ex.Message);
                    Log.Warning(ex);
                }
                ExceptionUtils.DoCatched(() =>
                {
                    KillProcesses("OrderService");
                }, false, Log.LogLevel.Warning);

                try
                {
                    DeletionServiceProxy.Stop(UnicornInstance.InstanceName);
                    Log.Info("Deletion service successfully stopped");
                }
                catch (Exception ex)
                {
                    Log.Warning("Exception on stopping deletion service {0}", ex.Message);
                    Log.Warning(ex);
                }
                ExceptionUtils.DoCatched(() =>
                {
                    KillProcesses("DeletionService");
                }, false, Log.LogLevel.Warning);

                try
                {
                    StockServiceProxy.Stop(UnicornInstance.InstanceName);
                    Log.Info("Stock service successfully stopped");
                }
                catch (Exception ex)
                {
                    Log.Warning("Exception on stopping stock service {0}", ex.Message);
                    Log.Warning(ex);
                }
                ExceptionUtils.DoCatched(() =>
                {
                    KillProcesses("StockService");
                }, false, Log.LogLevel.Warning);

                try
                {
                    CoreServiceProxy.Stop(UnicornInstance.InstanceName);
                    Log.Info("Core service successfully stopped");
                }
                catch (Exception ex)
                {
                    Log.Warning("Exception on stopping core service {0}", ex.Message);
                    Log.Warning(ex);
                }
                ExceptionUtils.DoCatched(() =>
                {
                    KillProcesses("Core");
                }, false, Log.LogLevel.Warning);

                try
                {
                    WawiServiceProxy.Stop(UnicornInstance.InstanceName);
                    Log.Info("Wawi service successfully stopped");
                }
                catch (Exception ex)
                {
                    Log.Warning("Exception on stopping wawi service {0}", ex.Message);
                    Log.Warning(ex);
                }
                ExceptionUtils.DoCatched(() =>
                {
                    KillProcesses("WawiService");
                }, false, Log.LogLevel.Warning);

                try
                {
                    UpdateServiceProxy.Stop(UnicornInstance.InstanceName);
                    Log.Info("Update service successfully stopped");
                }
                catch (Exception ex)
                {
                    Log.Warning("Exception on stopping update service {0}", ex.Message);
                    Log.Warning(ex);
                }
                ExceptionUtils.DoCatched(() =>
                {
                    KillProcesses("Updater");
                }, false, Log.LogLevel.Warning);
                ExceptionUtils.DoCatched(() =>
                {
                    KillProcesses("UpdateService");
                }, false, Log.LogLevel.Warning);

                #endregion

                #region kill display services

                try
                {
                    RessourcesServiceProxy.Stop(UnicornInstance.InstanceName);
                    Log.Info("Ressources service successfully stopped");
                }
                catch (Exception ex)
                {
                    Log.Warning("Exception on stopping ressources service {0}", ex.Message);
                    Log.Warning(ex);
                }
                ExceptionUtils.DoCatched(() =>
                {
                    KillProcesses("RessourcesService");
                }, false, Log.LogLevel.Warning);
                
                #endregion

                #region kill unicorn applications

                // These calls are not wrapped because KillProcesses catches and logs its own
                // errors.
                KillProcesses("Draderel");
                KillProcesses("Updater");
                KillProcesses("Logistican");
                KillProcesses("LogViewer");
                KillProcesses("HeidiSQL");
                KillProcesses("heidisql");
                KillProcesses("prnthlpr");
                KillProcesses("SumatraPDF");

                #endregion

                // Repeats the service process names once the applications are gone.
                KillProcesses("OrderService");
                KillProcesses("Core");
                KillProcesses("UpdateService");
                KillProcesses("StockService");
                KillProcesses("DeletionService");
                KillProcesses("WawiService");
                KillProcesses("RessourcesService");

                #endregion
                

                return ThrottleType.ShutdownCore;
            }

            // The result is stored in the shared ProcessUtilsSettings and also written to the
            // settings below.
            ProcessUtilsSettings.ThrottleAction = IsNeedToThrottle();
            if (ProcessUtilsSettings.ThrottleAction == ThrottleType.Nothing)
            {
                try
                {
                    lastThrottleType = ProcessUtilsSettings.ThrottleAction;
                    lastCheckProcess = DateTime.Now;
                    Database.DatabaseConnector.DoWithUnicorn(unicorn =>
                    {
                        var appSettings = Database.Unicorn.SettingsConnector.LoadSettings(unicorn);
                        if (appSettings != null)
                        {
                            // Writes only when the stored check is older than 15 seconds, which
                            // limits these writes to one per 15 seconds for all writers using this
                            // check.
                            if (appSettings.LastRessourcesCheck <= System.DateTime.Now.AddSeconds(-15))
                            {
                                appSettings.ThrottleAction = ProcessUtilsSettings.ThrottleAction;
                                appSettings.OtherServicesAllowedToRun = true;
                                appSettings.CoreAllowedToRun = true;
                                appSettings.ThreadCount = ProcessUtilsSettings.ThreadCount;
                                appSettings.UploadThreadCount = ProcessUtilsSettings.UploadThreadCount;
                                appSettings.LastRessourcesCheck = System.DateTime.Now;
                                ExceptionUtils.DoCatched(() =>
                                {
                                    Database.Unicorn.SettingsConnector.SaveSettings(unicorn, nameof(ProcessUtils), appSettings, true);
                                }, false, Log.LogLevel.Warning);
                            }
                        }
                    });
                }
                catch { }
                return ProcessUtilsSettings.ThrottleAction;
            }

            Log.Verbose("CheckProcess result: {0}", ProcessUtilsSettings.ThrottleAction);

            #region normalize process
            
            // RAM actions run before CPU actions, and each queues a thread-count direction;
            // ChangeThreadCount then applies the combined result.
            if (ProcessUtilsSettings.ThrottleAction == ThrottleType.BothDecrease || ProcessUtilsSettings.ThrottleAction == ThrottleType.RamDecrease)
                DecreaseRamUsage();
            if (ProcessUtilsSettings.ThrottleAction == ThrottleType.BothIncrease || ProcessUtilsSettings.ThrottleAction == ThrottleType.RamIncrease)
                IncreaseRamUsage();

            if (ProcessUtilsSettings.ThrottleAction == ThrottleType.BothDecrease || ProcessUtilsSettings.ThrottleAction == ThrottleType.CpuDecrease)
                DecreaseCpuUsage();
            if (ProcessUtilsSettings.ThrottleAction == ThrottleType.BothIncrease || ProcessUtilsSettings.ThrottleAction == ThrottleType.CpuIncrease)
                IncreaseCpuUsage();

            ChangeThreadCount(allowThreadCountChanging);

            #endregion

            // Caches the result and saves it with the same 15-second write limit as the no-action
            // path.
            try
            {
                lastThrottleType = ProcessUtilsSettings.ThrottleAction;
                lastCheckProcess = DateTime.Now;
                Database.DatabaseConnector.DoWithUnicorn(unicorn =>
                {
                    var appSettings = Database.Unicorn.SettingsConnector.LoadSettings(unicorn);
                    if (appSettings != null)
                    {
                        if (appSettings.LastRessourcesCheck <= System.DateTime.Now.AddSeconds(-15))
                        {
                            appSettings.ThrottleAction = ProcessUtilsSettings.ThrottleAction;
                            appSettings.OtherServicesAllowedToRun = true;
                            appSettings.CoreAllowedToRun = true;
                            appSettings.ThreadCount = ProcessUtilsSettings.ThreadCount;
                            appSettings.UploadThreadCount = ProcessUtilsSettings.UploadThreadCount;
                            appSettings.LastRessourcesCheck = System.DateTime.Now;
                            ExceptionUtils.DoCatched(() =>
                            {
                                Database.Unicorn.SettingsConnector.SaveSettings(unicorn, nameof(ProcessUtils), appSettings, true);
                            }, false, Log.LogLevel.Warning);
                        }
                    }
                });
            }
            catch { }

            return ProcessUtilsSettings.ThrottleAction;
        }
        #endregion

        #region restart and kill other processes        
        /// <summary>
        /// Normalizes the name before the lookup. Example: "Core.exe *32" loses ".exe" and "*32",
        /// then Trim gives "Core". Empty or whitespace names, and lookup failures, return false.
        /// </summary>
        public static bool IsProcessRunning(string processName)
        {
            if (string.IsNullOrEmpty(processName) || string.IsNullOrEmpty(processName.Trim()))
                return false;
            processName = processName.Replace(".exe", string.Empty).Replace("*32", string.Empty).Replace("*64", string.Empty).Trim();

            try
            {
                if (Process.GetProcessesByName(processName).Length > 0)
                    return true;
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }

            return false;
        }
        /// <summary>
        /// Kills every process under the listed names. With insteadOfThisOne, the caller's own id
        /// is excluded, so a process can end others that share its name without ending itself. Each
        /// name can block for up to 10 seconds of waits.
        /// </summary>
        public static void KillAllUnicornProcesses(bool insteadOfThisOne = false)
        {
            List<int> exclusionIds = new List<int>();
            try
            {
                if (insteadOfThisOne)
                {
                    var currentProcess = Process.GetCurrentProcess();
                    if (currentProcess.Id > 0)
                    {
                        exclusionIds.Add(currentProcess.Id);
                    }
                }
            }
            catch { }
            
            KillProcesses("Draderel", exclusionIds);
            KillProcesses("Core", exclusionIds);
            KillProcesses("UpdateService", exclusionIds);
            KillProcesses("Logistican", exclusionIds);
            KillProcesses("LogViewer", exclusionIds);
            KillProcesses("HeidiSQL", exclusionIds);
            KillProcesses("heidisql", exclusionIds);
            KillProcesses("prnthlpr", exclusionIds);
            KillProcesses("SumatraPDF", exclusionIds);
            KillProcesses("Updater", exclusionIds);
            KillProcesses("OrderService", exclusionIds);
            KillProcesses("StockService", exclusionIds);
            KillProcesses("DeletionService", exclusionIds);
            KillProcesses("WawiService", exclusionIds);
            KillProcesses("RessourcesService", exclusionIds);
        }
        /// <summary>
        /// For the given name and then its lowercase form, it first asks each matching process to
        /// close, waits 2.5 s, then kills the survivors and waits again. Excluded ids are skipped,
        /// and the waits only happen when some process was targeted. Any exception ends the
        /// remaining steps and is logged at Info level.
        /// </summary>
        public static void KillProcesses(string processName, List<int> exclusionIds = null)
        {
            if (string.IsNullOrEmpty(processName) || string.IsNullOrEmpty(processName.Trim()))
                return;
            processName = processName.Replace(".exe", string.Empty).Replace("*32", string.Empty).Replace("*64", string.Empty).Trim();

            if (exclusionIds == null)
            {
                exclusionIds = new List<int>();
            }
            try
            {
                Process[] processes = Process.GetProcessesByName(processName);
                bool close = false;
                foreach (var process in processes)
                {
                    if (!exclusionIds.Contains(process.Id))
                    {
                        // CloseMainWindow only sends a close request to a process that has a main
                        // window, so windowless services are left to the Kill pass below.
                        process.CloseMainWindow();
                        close = true;
                    }
                }
                if (close)
                {
                    System.Threading.Thread.Sleep(2500);
                }

                Process[] remainingProcesses = Process.GetProcessesByName(processName);
                close = false;
                foreach (var process in remainingProcesses)
                {
                    if (!exclusionIds.Contains(process.Id))
                    {
                        // Skips Kill for processes that already exited after the close request.
                        if (!process.HasExited)
                            process.Kill();
                        close = true;
                    }
                }
                if (close)
                {
                    System.Threading.Thread.Sleep(2500);
                }

                // For names with capitals this runs a second, lowercased lookup; for names already
                // in lowercase it repeats the same lookup.
                Process[] lowerCaseProcesses = Process.GetProcessesByName(processName.ToLower());
                close = false;
                foreach (var process in lowerCaseProcesses)
                {
                    if (!exclusionIds.Contains(process.Id))
                    {
                        process.CloseMainWindow();
                        close = true;
                    }
                }
                if (close)
                {
                    System.Threading.Thread.Sleep(2500);
                }

                Process[] remainingLowerCaseProcesses = Process.GetProcessesByName(processName.ToLower());
                close = false;
                foreach (var process in remainingLowerCaseProcesses)
                {
                    if (!exclusionIds.Contains(process.Id))
                    {
                        if (!process.HasExited)
                            process.Kill();
                        close = true;
                    }
                }
                if (close)
                {
                    System.Threading.Thread.Sleep(2500);
                }
            }
            catch (Exception ex)
            {
                Log.Info("Could not properly kill process {0}: {1}", processName, ex);
            }
        }
        #endregion

        #region other
        /// <summary>
        /// Marks the instance as shut down when the lowercased SQL error message contains any
        /// indicator string; the first match is enough. A null exception or an empty message is
        /// ignored.
        /// </summary>
        public static void CheckDatabaseException(SqlException e, string instance, string database)
        {
            List<string> shutdownIndicators = new List<string>()
            {
                "shutdown", "anmeldevorgang", "handshakes", "instanzspezifisch", "post-login" };

            if (e != null && TextUtils.HasContent(e.Message, false))
            {
                string sqlMsg = e.Message.ToLower().Trim();
                foreach (var shutdownIndicator in shutdownIndicators)
                {
                    if (sqlMsg.Contains(shutdownIndicator))
                    {
                        SetDatabaseShutdown(instance, database);
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Marks an SQL instance as unavailable for 15 minutes. Entries are keyed by instance only;
        /// the database name is used just for the skip check below. Empty instance or database
        /// names do nothing.
        /// </summary>
        private static void SetDatabaseShutdown(string instance, string database)
        {
            if (!TextUtils.HasContent(instance, false) || !TextUtils.HasContent(database, false))
                return;
            //sql Server Unicorn Datenbank hat manchmal Startprobleme. STÖRT. Deshalb ignorieren!
            if (instance.ToLower().Contains("unicorn") || database.ToLower().Contains("unicorn"))
                return;

            try
            {
                DateTime disabledTo = DateTime.Now.AddMinutes(15);

                // An expired entry gets a new expiry; an instance without an entry is added.
                if (ProcessUtilsSettings.instanceShutdowns.ContainsKey(instance) && ProcessUtilsSettings.instanceShutdowns[instance] < DateTime.Now)
                {
                    ProcessUtilsSettings.instanceShutdowns[instance] = disabledTo;
                }
                else
                {
                    ProcessUtilsSettings.instanceShutdowns.Add(instance, disabledTo);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
        }
        /// <summary>
        /// Checks if a given instance has been marked as shut down after a database exception.
        /// </summary>
        /// <param name="instance">the SQL instance</param>
        /// <returns>true/false - instance shutdown status</returns>
        public static bool GetDatabaseShutdown(string instance)
        {
            // True only while the stored expiry lies in the future; expired entries stay in the
            // collection but read as false.
            if (!TextUtils.HasContent(instance, false))
                return false;
            try
            {
                if (ProcessUtilsSettings.instanceShutdowns.ContainsKey(instance))
                {
                    return ProcessUtilsSettings.instanceShutdowns[instance] > DateTime.Now;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
            return false;
        }

        /// <summary>
        /// Probes each source the monitor depends on: the CPU counter, total physical memory, this
        /// process's maximum working set and the RAM counter. Any exception, missing counter or
        /// value of zero or less returns false.
        /// </summary>
        public static bool IsAvailable()
        {
            if (Process.GetCurrentProcess() == null)
                return false;

            try
            {
                ProcessWMI.CreateCpuCounter();
                if (ProcessWMI.cpuCounter == null)
                    return false;
            }
            catch
            {
                return false;
            }

            try
            {
                if (Convert.ToInt64(new ComputerInfo().TotalPhysicalMemory / 1048576) <= 0)
                    return false;
            }
            catch
            {
                return false;
            }

            try
            {
                if (CurrentProcess.MaxWorkingSet.ToInt64() <= 0)
                    return false;
            }
            catch
            {
                return false;
            }

            try
            {
                ProcessWMI.CreateRamCounter();
                // NextValue reads the RAM counter once; a result of zero or less counts as
                // unavailable.
                if (Convert.ToInt64((ProcessWMI.ramCounter.NextValue())) <= 0)
                    return false;
            }
            catch
            {
                return false;
            }

            return true;
        }
        #endregion
    }
}
