/*
 * Part of the core service that sets up its background maintenance work and declares static state
 * shared across the class. The Generate methods create threads and store them in fields but do not
 * start them. Most of these threads register a callback with AddTimer at a fixed or configured
 * interval. Each callback first checks awaitingStop, then does one job: killing Core/CoreService
 * processes other than the current one, optimizing the database inside a configured window,
 * watching the update service, clearing old task and log rows, monitoring active shops, or
 * uploading logs. RelocateInterface and the exit countdown do one-off work instead of repeating on
 * a timer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.ServiceProcess;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Licence;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Upload;
using Draderel.Common.Utils;
using Draderel.Licence;
using Draderel.Scheduler.Executor;
using Draderel.Scheduler.Tasks;
using Draderel.Utils;
using Exception = System.Exception;
using UnicornProcedures = Draderel.Common.Database.Unicorn.Procedures.Unicorn;

namespace Draderel.Core.Service
{
    public partial class CoreService : ServiceExpander
    {
        /// <summary>
        /// Set once at type initialization to six hours before that moment, so any comparison
        /// against it starts out as if the last run was six hours ago.
        /// </summary>
        private static DateTime lastSetArtikelModForOtherType = DateTime.Now.AddHours(-6);

        /// <summary>
        /// Maps each shop to a table of feature flags. It is declared volatile, so a thread reading
        /// the field sees the latest dictionary reference written by another thread; the
        /// dictionaries it points to get no extra protection from this.
        /// </summary>
        private static volatile Dictionary<UShop, Dictionary<Features, bool>> supportedFeatures = new Dictionary<UShop, Dictionary<Features, bool>>();

        private static readonly List<TaskExecutor> Executors = new List<TaskExecutor>();

        private static readonly List<TaskExecutor> SyncExecutors = new List<TaskExecutor>();

        /// <summary>
        /// Lock object meant to guard alreadyRunningForEachShops and alreadyRunningLastClear, which
        /// are public and static, so every instance and thread shares the same entries.
        /// </summary>
        public static object alreadyRunningLocker = new object();

        /// <summary>
        /// Keyed by shop id with a DateTime per shop; a shop can appear only once because
        /// dictionary keys are unique.
        /// </summary>
        public static Dictionary<long, DateTime> alreadyRunningForEachShops = new Dictionary<long, DateTime>();

        /// <summary>
        /// Null until the first clear has been recorded.
        /// </summary>
        public static DateTime? alreadyRunningLastClear = null;

        private static int threadCount = 12;

        private static ThrottleType throttleAction = ThrottleType.Nothing;

        private static bool coreAllowedToRun = true;

        private static object locker = new object();

        private static object lockerWawiVersion = new object();

        /// <summary>
        /// Rewrites stored type references in the shop and global settings tables once, then
        /// records that in the settings so later calls skip the SQL. The work runs on a new thread,
        /// so this method returns before the database is touched.
        /// </summary>
        private void RelocateInterface()
        {
            try
            {
                Log.ReleaseVerbose("Relocate Interface");
                new Thread(delegate ()
                {
                    try
                    {
                        // Connects through RegistryMasterLogin but takes the database name from a
                        // new UnicornLogin, so it reaches the same database as the other workers
                        // with different credentials.
                        DatabaseConnector.DoWith(delegate (DatabaseConnector unicorn)
                        {
                            // Any exception from loading or saving settings is swallowed by the
                            // empty catch below, so a failed relocation leaves no log entry.
                            ApplicationSettings applicationSettings = null;
                            try
                            {
                                applicationSettings = SettingsConnector.LoadSettings(unicorn);
                                if (applicationSettings != null)
                                {
                                    if (!applicationSettings.RelocatedInterface)
                                    {
                                        // The cValue column is TEXT, and SQL Server's REPLACE does
                                        // not accept TEXT, so each value is cast to VARCHAR(MAX),
                                        // changed, and cast back. For example
                                        // "Draderel.Interface.Foo, Interface" becomes
                                        // "Draderel.Common.Interface.Foo, Common" after both
                                        // replacements on the same table.
                                        ExceptionUtils.DoCatched(delegate
                                        {
                                            // Each of the four updates runs in its own DoCatched,
                                            // so a failure in one table or pattern does not stop
                                            // the others.
                                            unicorn.Execute("UPDATE [dbo].[tEinstellungenShop] SET [dbo].[tEinstellungenShop].[cValue] = CAST(REPLACE(CAST([dbo].[tEinstellungenShop].[cValue] AS VARCHAR(MAX)),', Interface',', Common') AS TEXT) WHERE [dbo].[tEinstellungenShop].[cValue] LIKE '%, Interface%';");
                                        });
                                        ExceptionUtils.DoCatched(delegate
                                        {
                                            unicorn.Execute("UPDATE [dbo].[tEinstellungenShop] SET [dbo].[tEinstellungenShop].[cValue] = CAST(REPLACE(CAST([dbo].[tEinstellungenShop].[cValue] as VARCHAR(MAX)), 'Draderel.Interface.', 'Draderel.Common.Interface.') AS TEXT) WHERE [dbo].[tEinstellungenShop].[cValue] LIKE '%Draderel.Interface.%';");
                                        });
                                        ExceptionUtils.DoCatched(delegate
                                        {
                                            unicorn.Execute("UPDATE [dbo].[tEinstellungen] SET [dbo].[tEinstellungen].[cValue] = CAST(REPLACE(CAST([dbo].[tEinstellungen].[cValue] AS VARCHAR(MAX)),', Interface',', Common') AS TEXT) WHERE [dbo].[tEinstellungen].[cValue] LIKE '%, Interface%';");
                                        });
                                        ExceptionUtils.DoCatched(delegate
                                        {
                                            unicorn.Execute("UPDATE [dbo].[tEinstellungen] SET [dbo].[tEinstellungen].[cValue] = CAST(REPLACE(CAST([dbo].[tEinstellungen].[cValue] AS VARCHAR(MAX)), 'Draderel.Interface.', 'Draderel.Common.Interface.') AS TEXT) WHERE [dbo].[tEinstellungen].[cValue] LIKE '%Draderel.Interface.%';");
                                        });
                                    }
                                    // The flag is set and saved even if some updates threw inside
                                    // DoCatched, so failed updates are not tried again on later
                                    // calls.
                                    applicationSettings.RelocatedInterface = true;
                                    SettingsConnector.SaveSettings(unicorn, "Core", applicationSettings, true);
                                }
                            }
                            catch
                            {
                            }
                        }, new RegistryMasterLogin { Database = new UnicornLogin().Database });
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex);
                    }
                }).Start();
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
        }

        /// <summary>
        /// Builds the thread that, every five minutes, asks ProcessUtils to kill processes named
        /// "Core" and "CoreService", passing the current process id in the list handed to each
        /// call.
        /// </summary>
        private void GenerateThreadCloseDuplicateApplications()
        {
            try
            {
                threadCloseDuplicateApplications = new Thread(delegate ()
                {
                    AddTimer(CoreParameter.Minutes(5), delegate
                    {
                        if (awaitingStop)
                        {
                            threadCloseDuplicateApplications.Abort();
                        }
                        try
                        {
                            // Random.Next(1, 120) returns 1 to 119, so each tick waits between 1
                            // and 119 seconds before touching any process.
                            Thread.Sleep(new Random().Next(1, 120) * 1000);
                            try
                            {
                                Process thisProcess = Process.GetCurrentProcess();
                                // Only runs when the current process id is positive, so a zero id
                                // never reaches the kill calls.
                                if (thisProcess.Id > 0)
                                {
                                    // The two kill calls are wrapped separately, so an error for
                                    // "Core" does not skip the call for "CoreService".
                                    ExceptionUtils.DoCatched(delegate
                                    {
                                        ProcessUtils.KillProcesses("Core", new List<int>
                                        {
                                            thisProcess.Id
                                        });
                                    });
                                    ExceptionUtils.DoCatched(delegate
                                    {
                                        ProcessUtils.KillProcesses("CoreService", new List<int>
                                        {
                                            thisProcess.Id
                                        });
                                    });
                                }
                            }
                            catch
                            {
                            }
                        }
                        catch (Exception myEx)
                        {
                            Log.Warning(myEx);
                        }
                    }, true);
                });
            }
            catch (Exception ex)
            {
                Log.Warning("Could not generate close duplicate applications thread");
                Log.Warning(ex);
            }
        }

        /// <summary>
        /// Builds the thread that checks once an hour whether a database optimization is due and
        /// runs DatabaseUtils.OptimizeDatabase when the configured weekday, hour window and
        /// interval all allow it.
        /// </summary>
        private void GenerateThreadOptimizeDatabase()
        {
            try
            {
                threadOptimizeDatabase = new Thread(delegate ()
                {
                    AddTimer(CoreParameter.Hours(1), delegate
                    {
                        if (awaitingStop)
                        {
                            threadOptimizeDatabase.Abort();
                        }
                        try
                        {
                            DatabaseConnector.DoWith(delegate (DatabaseConnector unicorn)
                            {
                                try
                                {
                                    ApplicationSettings applicationSettings = SettingsConnector.LoadSettings(unicorn);
                                    // Does nothing when settings cannot be loaded or
                                    // OptimizeDatabase is off; any exception in this block goes to
                                    // the empty catch below and is not logged.
                                    if (applicationSettings != null && applicationSettings.OptimizeDatabase)
                                    {
                                        Log.Info("Optimize unicorn 2 database");
                                        long optimizeDbDay = applicationSettings.OptimizeDbDay;
                                        // OptimizeDbDay 0 to 6 maps to Monday through Sunday, and
                                        // any other weekday returns early. A value outside 0 to 6
                                        // matches no case, so there is no weekday limit at all.
                                        switch (optimizeDbDay)
                                        {
                                            case 0L:
                                                if (DateTime.Now.DayOfWeek != DayOfWeek.Monday)
                                                {
                                                    Log.Info("Optimize unicorn 2 database is only allowed on Monday!");
                                                    return;
                                                }
                                                break;
                                            case 1L:
                                                if (DateTime.Now.DayOfWeek != DayOfWeek.Tuesday)
                                                {
                                                    Log.Info("Optimize unicorn 2 database is only allowed on Tuesday!");
                                                    return;
                                                }
                                                break;
                                            case 2L:
                                                if (DateTime.Now.DayOfWeek != DayOfWeek.Wednesday)
                                                {
                                                    Log.Info("Optimize unicorn 2 database is only allowed on Wednesday!");
                                                    return;
                                                }
                                                break;
                                            case 3L:
                                                if (DateTime.Now.DayOfWeek != DayOfWeek.Thursday)
                                                {
                                                    Log.Info("Optimize unicorn 2 database is only allowed on Thursday!");
                                                    return;
                                                }
                                                break;
                                            case 4L:
                                                if (DateTime.Now.DayOfWeek != DayOfWeek.Friday)
                                                {
                                                    Log.Info("Optimize unicorn 2 database is only allowed on Friday!");
                                                    return;
                                                }
                                                break;
                                            case 5L:
                                                if (DateTime.Now.DayOfWeek != DayOfWeek.Saturday)
                                                {
                                                    Log.Info("Optimize unicorn 2 database is only allowed on Saturday!");
                                                    return;
                                                }
                                                break;
                                            case 6L:
                                                if (DateTime.Now.DayOfWeek != DayOfWeek.Sunday)
                                                {
                                                    Log.Info("Optimize unicorn 2 database is only allowed on Sunday!");
                                                    return;
                                                }
                                                break;
                                        }
                                        // Allowed hours are OptimizeDbTime up to but not including
                                        // OptimizeDbTime + 3. With OptimizeDbTime 2 that is 02:00
                                        // to 04:59. With 22 only 22:00 to 23:59 qualify, because
                                        // the hour never reaches 24.
                                        if (DateTime.Now.Hour < applicationSettings.OptimizeDbTime || DateTime.Now.Hour >= applicationSettings.OptimizeDbTime + 3L)
                                        {
                                            Log.Info(string.Format("Optimize unicorn 2 database is only allowed between {0} and {1} a clock!", applicationSettings.OptimizeDbTime, applicationSettings.OptimizeDbTime + 3L));
                                        }
                                        else
                                        {
                                            bool optimizationDue = false;
                                            // The optimizeDbDay variable is reused here to hold
                                            // the interval setting: 1 means weekly, 2 means
                                            // monthly, and any other value means daily.
                                            optimizeDbDay = applicationSettings.OptimizeDbIntervall;
                                            if (optimizeDbDay != 1L)
                                            {
                                                if (optimizeDbDay != 2L)
                                                {
                                                    // Daily case: the optimization is due once
                                                    // LastOptimization is more than one day before now,
                                                    // e.g. a run at 03:00 yesterday allows another after
                                                    // 03:00 today.
                                                    optimizationDue = (applicationSettings.LastOptimization < DateTime.Now.AddDays(-1.0));
                                                }
                                                else
                                                {
                                                    // Monthly case: compared with the same time one
                                                    // calendar month back, so a run on 15 March is due
                                                    // again after 15 April at that time.
                                                    optimizationDue = (applicationSettings.LastOptimization < DateTime.Now.AddMonths(-1));
                                                }
                                            }
                                            else
                                            {
                                                // Weekly case: due once the last optimization is
                                                // more than seven days old.
                                                optimizationDue = (applicationSettings.LastOptimization < DateTime.Now.AddDays(-7.0));
                                            }
                                            if (optimizationDue)
                                            {
                                                // LastOptimization is stored before OptimizeDatabase
                                                // runs, so if the optimization throws it is still
                                                // counted and is not retried until the next interval
                                                // is over.
                                                applicationSettings.LastOptimization = DateTime.Now;
                                                SettingsConnector.SaveSettings(unicorn, "Core", applicationSettings, true);
                                                DatabaseUtils.OptimizeDatabase();
                                            }
                                            else
                                            {
                                                Log.Info("Optimize unicorn 2 database not needing!");
                                            }
                                        }
                                    }
                                }
                                catch
                                {
                                }
                            }, new RegistryMasterLogin { Database = new UnicornLogin().Database });
                        }
                        catch (Exception myEx)
                        {
                            Log.Warning(myEx);
                        }
                    }, true);
                });
            }
            catch (Exception ex)
            {
                Log.Warning("Could not generate optimize database thread");
                Log.Warning(ex);
            }
        }

        /// <summary>
        /// Builds the thread that counts down ShutdownCountdown seconds and then, if a restart is
        /// pending, launches the restart batch.
        /// </summary>
        private void GenerateThreadExit()
        {
            try
            {
                threadExit = new Thread(delegate ()
                {
                    Log.Info("Started shutdown countdown");
                    // Resets stopped so the loop below runs. Setting stopped to true ends the
                    // countdown without a restart.
                    stopped = false;
                    // Fixed deadline: with ShutdownCountdown 30, the restart can fire no earlier
                    // than 30 seconds after the thread begins.
                    DateTime dateTime = DateTime.Now.AddSeconds(ShutdownCountdown);
                    while (!stopped)
                    {
                        // Checks every 100 ms. If awaitingRestart never becomes true, the loop
                        // keeps polling past the deadline until stopped is set.
                        Thread.Sleep(100);
                        // Once the deadline has passed and a restart is pending, the restart
                        // process is started a single time and the loop ends.
                        if (DateTime.Now >= dateTime && awaitingRestart)
                        {
                            Log.Info(string.Format("Restart core service ({0})...", UnicornInstance.InstanceName));
                            // Creates the restart batch only when it is missing, so an existing
                            // file at RestartServicesPath is used as it is.
                            if (!File.Exists(ServiceUtils.RestartServicesPath))
                            {
                                ServiceUtils.CreateRestartServicesBatch();
                            }
                            new Process
                            {
                                StartInfo = new ProcessStartInfo
                                {
                                    CreateNoWindow = false,
                                    FileName = ServiceUtils.RestartServicesPath,
                                    LoadUserProfile = false,
                                    UseShellExecute = false,
                                    WindowStyle = ProcessWindowStyle.Hidden,
                                    Verb = "runas"
                                }
                            }.Start();
                            break;
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                Log.Warning("Could not generate shutdown thread");
                Log.Warning(ex);
            }
        }

        /// <summary>
        /// Builds the thread that, every WatchdogIntervall, makes sure the update service for this
        /// instance is installed and running, unless an update is under way.
        /// </summary>
        private void GenerateThreadWatchdog()
        {
            try
            {
                threadWatchdog = new Thread(delegate ()
                {
                    Log.Info("Started watchdog");
                    AddTimer(coreParameter.WatchdogIntervall, delegate
                    {
                        if (awaitingStop)
                        {
                            threadWatchdog.Abort();
                        }
                        try
                        {
                            string instanceName = UnicornInstance.InstanceName;
                            Log.Info("Watchdog is monitoring update service: {0}", instanceName);
                            // While the registry reports an update in progress, the whole check is
                            // skipped for this tick.
                            if (!RegistryFlags.UpdateInProgress)
                            {
                                try
                                {
                                    // Installation is only tried when running as administrator.
                                    // Otherwise the missing service is just logged.
                                    if (!UpdateServiceProxy.IsInstalled())
                                    {
                                        Log.Warning("Update service is not installed!");
                                        if (AdminUtils.IsAdministrator())
                                        {
                                            Log.Info("Try install update service now");
                                            UpdateServiceProxy.Install();
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.Warning(ex);
                                }
                                DatabaseConnector.DoWith(delegate (DatabaseConnector unicorn)
                                {
                                    ApplicationSettings applicationSettings = SettingsConnector.LoadSettings(unicorn);
                                    // When a remote update has been requested or an update is
                                    // available, the watchdog leaves the service alone and only
                                    // logs that it is pausing.
                                    if (!applicationSettings.StartRemoteUpdate && !applicationSettings.UpdateAvailable)
                                    {
                                        try
                                        {
                                            // Only NotFound and the stopped, paused and pending
                                            // states lead to action. Any other state matches no
                                            // case and is left as it is.
                                            switch (UpdateServiceProxy.GetStatus(instanceName))
                                            {
                                                case ServiceState.NotFound:
                                                    Log.Warning("Update service not found");
                                                    if (AdminUtils.IsAdministrator())
                                                    {
                                                        Log.Info("Try install update service now");
                                                        // Unlike the earlier install, this one goes through
                                                        // DoCatched, so its failure is handled there and
                                                        // does not reach the catch below.
                                                        ExceptionUtils.DoCatched(UpdateServiceProxy.Install);
                                                    }
                                                    break;
                                                case ServiceState.Stopped:
                                                case ServiceState.Paused:
                                                case ServiceState.StopPending:
                                                case ServiceState.PausedPending:
                                                    Log.Info("Update service was not running, start update service now");
                                                    UpdateServiceProxy.Start(instanceName);
                                                    break;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Log.Warning(ex);
                                        }
                                    }
                                    else
                                    {
                                        Log.Info("Watchdog is pausing, because an update is in progress");
                                    }
                                }, new UnicornLogin());
                            }
                            else
                            {
                                Log.Info("Update in progress");
                            }
                        }
                        catch (Exception myEx)
                        {
                            Log.Warning(myEx);
                        }
                    });
                });
            }
            catch (Exception ex)
            {
                Log.Warning("Could not generate watchdog thread");
                Log.Warning(ex);
            }
        }

        /// <summary>
        /// Builds the thread that, every ClearOldEntriesIntervall, clears old rows through UTask,
        /// ULog and ULastError.
        /// </summary>
        private void GenerateThreadClearUTask()
        {
            try
            {
                threadClearUTask = new Thread(delegate ()
                {
                    Log.Info("Started clear old uTask");
                    AddTimer(coreParameter.ClearOldEntriesIntervall, delegate
                    {
                        if (awaitingStop)
                        {
                            threadClearUTask.Abort();
                        }
                        try
                        {
                            DatabaseConnector.DoWith(delegate (DatabaseConnector unicorn)
                            {
                                // Each clear runs in its own DoCatched, so a failure in the task
                                // cleanup does not skip the log and last-error cleanups.
                                // UTask.Clear uses the open connection, while the other two are
                                // called without it.
                                ExceptionUtils.DoCatched(delegate
                                {
                                    UTask.Clear(unicorn);
                                });
                                ExceptionUtils.DoCatched(delegate
                                {
                                    ULog.Clear();
                                });
                                ExceptionUtils.DoCatched(delegate
                                {
                                    ULastError.Clear();
                                });
                            }, new UnicornLogin());
                        }
                        catch (Exception myEx)
                        {
                            Log.Warning(myEx);
                        }
                    });
                });
            }
            catch (Exception ex)
            {
                Log.Warning("Could not generate clear old uTask thread");
                Log.Warning(ex);
            }
        }

        /// <summary>
        /// Builds the thread that, every MonitorIntervall, calls the MonitorActvity procedure for
        /// each shop whose settings mark it active.
        /// </summary>
        private void GenerateThreadMonitorActivity()
        {
            try
            {
                threadMonitorActivity = new Thread(delegate ()
                {
                    Log.Info("Started monitoring");
                    AddTimer(coreParameter.MonitorIntervall, delegate
                    {
                        if (awaitingStop)
                        {
                            threadMonitorActivity.Abort();
                        }
                        try
                        {
                            DatabaseConnector.DoWith(delegate (DatabaseConnector unicorn)
                            {
                                try
                                {
                                    // Shops are read fresh from the database on every tick, so
                                    // added or removed shops are picked up without a restart.
                                    foreach (UShop uShop in unicorn.Select<UShop>().Execute())
                                    {
                                        // Checked again for each shop, so a pending stop ends a
                                        // long pass part way instead of waiting for every shop.
                                        if (awaitingStop)
                                        {
                                            Log.Verbose("Core service awaiting stop, aborted monitoring");
                                            break;
                                        }
                                        // Settings are loaded per shop, and only shops with
                                        // ShopAktiv set are monitored. A failure to load them for
                                        // one shop throws out of the loop and ends this pass for
                                        // the remaining shops.
                                        if (SettingsConnector.LoadSettings(unicorn, uShop).ShopAktiv)
                                        {
                                            try
                                            {
                                                // A failing procedure call for one shop is ignored,
                                                // so the loop goes on with the next shop.
                                                UnicornProcedures.MonitorActvity(unicorn, uShop.Id);
                                            }
                                            catch
                                            {
                                            }
                                        }
                                    }
                                }
                                catch (Exception myEx)
                                {
                                    Log.Warning(myEx);
                                }
                            }, new UnicornLogin());
                        }
                        catch (Exception myEx)
                        {
                            Log.Warning(myEx);
                        }
                    });
                });
            }
            catch (Exception ex)
            {
                Log.Warning("Could not generate monitor thread");
                Log.Warning(ex);
            }
        }

        /// <summary>
        /// Builds the thread that, every UploadLogIntervall, sends ULog rows not yet uploaded to
        /// LogUploadTask in groups, then marks and deletes the rows of each group that was sent
        /// successfully.
        /// </summary>
        private void GenerateThreadUploadLog()
        {
            try
            {
                threadUploadLog = new Thread(delegate ()
                {
                    AddTimer(coreParameter.UploadLogIntervall, delegate
                    {
                        if (awaitingStop)
                        {
                            threadUploadLog.Abort();
                        }
                        try
                        {
                            // The customer number comes from the licence database. If that lookup
                            // fails, kdnr stays empty and nothing is uploaded on this tick.
                            string kdnr = string.Empty;
                            try
                            {
                                DatabaseConnector.DoWith(delegate (DatabaseConnector licence)
                                {
                                    kdnr = Lic.GetKdNr(licence);
                                }, new LicenceLogin());
                            }
                            catch
                            {
                            }
                            if (kdnr.HasContent())
                            {
                                DatabaseConnector.DoWith(delegate (DatabaseConnector unicorn)
                                {
                                    try
                                    {
                                        // Selects only rows with Uploaded false and splits them
                                        // with ShutdownCountdown as the argument to Split. Each
                                        // resulting group is sent as a separate Sync call.
                                        foreach (List<ULog> uLogEntries in unicorn.Select<ULog>().Where(ULog.Columns.Uploaded, false).Execute().Split(ShutdownCountdown))
                                        {
                                            List<LogUploadBatchEntity> list = new List<LogUploadBatchEntity>();
                                            foreach (ULog uLog in uLogEntries)
                                            {
                                                LogUploadBatchEntity logUploadBatchEntity = uLog.ToLogUploadBatchEntity();
                                                // Rows whose conversion returns null are left out of
                                                // the batch that is sent.
                                                if (logUploadBatchEntity != null)
                                                {
                                                    list.Add(logUploadBatchEntity);
                                                }
                                            }
                                            // A group where no row converted is skipped without
                                            // calling Sync, so its rows stay in the table with
                                            // Uploaded false.
                                            if (list.Count <= 0)
                                            {
                                                continue;
                                            }
                                            LogUploadTask.Sync(list, kdnr, delegate (string onSuccess)
                                            {
                                                // On success every row of the group is handled,
                                                // including rows left out of the batch because they
                                                // converted to null. Each row is first updated with
                                                // Uploaded true and then deleted, and a failure on
                                                // one row does not stop the rest.
                                                foreach (ULog uLog in uLogEntries)
                                                {
                                                    try
                                                    {
                                                        uLog.Uploaded = true;
                                                        unicorn.Update(uLog).Execute();
                                                        unicorn.Delete(uLog).Execute();
                                                    }
                                                    catch
                                                    {
                                                    }
                                                }
                                            }, delegate (Exception onError)
                                            {
                                            });
                                        }
                                    }
                                    catch (Exception myEx)
                                    {
                                        Log.Warning(myEx);
                                    }
                                }, new UnicornLogin());
                            }
                        }
                        catch (Exception myEx)
                        {
                            Log.Warning(myEx);
                        }
                    });
                });
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
        }
    }
}
