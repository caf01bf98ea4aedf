/*
 * Shuts the core service down, splits the configured worker total across the sync executors, reads
 * and checks the licence record, and repairs shop database credentials in the background. OnStop
 * works through fixed stages: set awaitingStop, stop timers, stop base tasks and executors, clear
 * UTask rows, reset the article and order sync flags, then abort executors. If awaitingRestart is
 * set, it then launches a restart batch. CheckLicenceActive calls OnStop on the given instance
 * when the licence row is missing or any lookup fails, after saving settings that bar the core and
 * other services from running. The static methods keep their errors inside, mostly as logged
 * warnings, and share static state such as threadCount, throttleAction and locker with the rest of
 * the class.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Licence;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Settings.Access;
using Draderel.Common.Utils;
using Draderel.Scheduler.Executor;
using Draderel.Wawi.JTL.Table;

namespace Draderel.Core.Service
{
    public partial class CoreService : Scheduler.Tasks.ServiceExpander
    {
        #region
        /// <summary>
        /// Each stage has its own try/catch, so a failure in one stage is logged and the later
        /// stages still run, including the final UTask cleanup and the restart. Timers are stopped
        /// first, so their elapsed handlers stop firing during the rest of the shutdown.
        /// </summary>
        protected override void OnStop()
        {
            Log.Info("Stopping core service");
            Log.Method();

            Log.Info("Set awaiting stop");
            // The flag is raised before any stage runs, so code that reads it already sees it
            // while the stages below are in progress.
            awaitingStop = true;
            
            // threadExit is checked for null after GenerateThreadExit. A failure to start it is
            // only logged and does not hold up the shutdown.
            GenerateThreadExit();
            if (threadExit != null)
            {
                try
                {
                    threadExit.Start();
                }
                catch (Exception t)
                {
                    Log.Warning(t);
                }
            }

            try
            {
                // stop timers
                try
                {
                    Log.Info("Stopping timers");
                    if (timers != null)
                    {
                        // Locking timers keeps the list from changing while it is enumerated.
                        // Stop, Close and Dispose are each caught separately, so one failing timer
                        // does not leave the others running.
                        lock (timers)
                        {
                            foreach (Timer timer in timers)
                            {
                                ExceptionUtils.DoCatched(() => timer.Stop(), false, Log.LogLevel.Wtf);
                                ExceptionUtils.DoCatched(() => timer.Close(), false, Log.LogLevel.Wtf);
                                ExceptionUtils.DoCatched(() => timer.Dispose(), false, Log.LogLevel.Wtf);
                            }
                        }
                    }
                }
                catch (Exception t)
                {
                    Log.Warning(t);
                }

                // stop base tasks
                try
                {
                    Log.Info("Stopping base");
                    base.OnStop();

                    // stop executors
                    try
                    {
                        // Executor shutdown runs on a new thread, so OnStop does not wait for the
                        // executors and goes straight on to the database cleanup.
                        new Thread(() =>
                        {
                            // stop all executors
                            if (Executors != null)
                            {
                                foreach (TaskExecutor taskExecutor in Executors)
                                {
                                    // A failing Shutdown is ignored, so the remaining executors
                                    // are still shut down.
                                    try
                                    {
                                        taskExecutor.Shutdown();
                                    }
                                    catch (Exception)
                                    {
                                        // ignored
                                    }
                                }
                            }
                        }).Start();
                    }
                    catch (Exception t)
                    {
                        Log.Warning(t);
                    }
                }
                catch (Exception t)
                {
                    Log.Warning(t);
                }
                // Clears UTask rows through a UnicornLogin connection, and DoCatched keeps a
                // database failure from interrupting OnStop. The same clearing runs again near the
                // end, after the executors have been told to abort.
                ExceptionUtils.DoCatched(() =>
                    DatabaseConnector.DoWith(
                        (unicorn) =>
                        {
                            UTask.Clear(unicorn);
                        }, new UnicornLogin()),

                    false, Log.LogLevel.Wtf);


                // set article and order sync to 0
                // only needed because item could be synced but status is not saved to db
                try
                {
                    // If LoadSettings returns null, nothing is saved. Only KeyNotFoundException
                    // and DatabaseException are handled here. Any other exception falls through to
                    // the outer catch and skips the abort stage below.
                    Log.Info("Set Article Sync Active = 0");
                    Log.Info("Set Order Sync Active = 0");
                    DatabaseConnector.DoWith(
                        unicorn =>
                        {
                            ApplicationSettings
                                appSettings = SettingsConnector.LoadSettings(unicorn);
                            if (appSettings != null)
                            {
                                appSettings.ArticleSyncActive = 0;
                                appSettings.OrderSyncActive = 0;
                                SettingsConnector.SaveSettings(unicorn, "Core service", appSettings, false);
                            }
                        }, new UnicornLogin());

                }
                catch (KeyNotFoundException)
                {
                    Log.Error("No registry data found");
                }
                catch (DatabaseException e)
                {
                    Log.Error(e);
                }

                try
                {
                    Log.Info("Abort sleeping/blocking threads");
                    // abort all blocking threads
                    try
                    {
                        // Aborting also runs on a new thread. A ThreadAbortException raised inside
                        // the loop is reset, so the loop goes on to the next executor.
                        new Thread(() =>
                        {
                            if (Executors != null)
                            {
                                foreach (TaskExecutor taskExecutor in Executors)
                                {
                                    try
                                    {
                                        taskExecutor.Abort();
                                    }
                                    catch (ThreadAbortException)
                                    {
                                        Thread.ResetAbort();
                                    }
                                }
                            }
                        }).Start();
                    }
                    catch (Exception t)
                    {
                        Log.Warning(t);
                    }
                }
                catch (ThreadAbortException)
                {
                    // When the thread running OnStop is itself being aborted, UTask rows are still
                    // cleared and the abort is cancelled. The method then returns early, so
                    // stopped stays unset and no restart is attempted.
                    ExceptionUtils.DoCatched(() =>
                        DatabaseConnector.DoWith(
                            (unicorn) =>
                            {
                                UTask.Clear(unicorn);
                            }, new UnicornLogin()),

                        false, Log.LogLevel.Wtf);
                    Thread.ResetAbort();
                    Log.Info("Stopped core service");
                    return;
                }
                catch (Exception t)
                {
                    Log.Warning(t);
                }
            }
            catch (Exception t)
            {
                Log.Warning(t);
            }

            // Reached after every handled failure above, so the UTask rows are cleared even when
            // earlier stages failed.
            ExceptionUtils.DoCatched(() =>
                DatabaseConnector.DoWith(
                    (unicorn) =>
                    {
                        UTask.Clear(unicorn);
                    }, new UnicornLogin()),

                false, Log.LogLevel.Wtf);
            Log.Info("Stopped core service");

            // stopped is set only on this path; the early return on thread abort skips it.
            stopped = true;
            if (awaitingRestart)
            {
                try
                {
                    Log.Info("Restart core service ("+ UnicornInstance.InstanceName +")...");
                    // The batch at ServiceUtils.RestartServicesPath is created on demand. If it
                    // still does not exist, Start throws and the empty catch below ends the
                    // restart attempt without logging.
                    if (!File.Exists(ServiceUtils.RestartServicesPath))
                    {
                        ExceptionUtils.DoCatched(ServiceUtils.CreateRestartServicesBatch, false, Log.LogLevel.Wtf);
                    }
                    // The started process is not waited on, so OnStop returns while the batch
                    // runs.
                    var cmd = new Process();
                    cmd.StartInfo = new ProcessStartInfo()
                    {
                        CreateNoWindow = false,
                        FileName = ServiceUtils.RestartServicesPath,
                        LoadUserProfile = false,
                        UseShellExecute = false,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        Verb = "runas"
                    };
                    cmd.Start();
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion

        /// <summary>
        /// Settings are reloaded at most once every five seconds, and only when at least one sync
        /// executor exists. Between reloads, the cached static threadCount and throttleAction are
        /// reused. The total threadCount is split evenly across SyncExecutors. Each executor has
        /// its hanging threads killed before its worker count is changed.
        /// </summary>
        public static void ModifyWorkerCount()
        {
            try
            {
                if (SyncExecutors != null && SyncExecutors.Count > 0)
                {
                    // True only when the last load is more than five seconds old. A load at time T
                    // blocks reloads until T plus five seconds has passed.
                    if (lastModifyWorkerCountLoad < DateTime.Now.AddSeconds(-5))
                    {
                        try
                        {
                            DatabaseConnector.DoWithUnicorn(
                                unicorn =>
                                {
                                    ApplicationSettings
                                        appSettings = SettingsConnector.LoadSettings(unicorn);
                                    if (appSettings != null)
                                    {
                                        // These static fields keep their previous values when
                                        // settings are missing or the load fails.
                                        threadCount = Convert.ToInt32(appSettings.ThreadCount);
                                        throttleAction = appSettings.ThrottleAction;
                                        coreAllowedToRun = appSettings.CoreAllowedToRun;
                                    }
                                });
                        }
                        catch
                        {
                            // ignored
                        }
                        // The timestamp is updated even when the load failed, so a failing
                        // database is only retried after another five seconds.
                        lastModifyWorkerCountLoad = DateTime.Now;
                    }
                }

                // distribute max thread count on executors
                var workerFromJobLimits = Convert.ToInt32(Convert.ToDouble(threadCount) / Convert.ToDouble(SyncExecutors.Count));
                // Convert.ToInt32 rounds to the nearest integer, sending halves to the even
                // number. A threadCount of 10 over 3 executors gives 3.33, so 3. A threadCount of
                // 5 over 2 gives 2.5, so 2. A threadCount of 1 over 4 gives 0.25, so 0, which this
                // floor lifts to 1 so that every executor keeps at least one worker.
                if(workerFromJobLimits < 1)
                    workerFromJobLimits = 1;
                // modify executors worker count
                foreach (TaskExecutor executor in SyncExecutors)
                {
                    try
                    {
                        // Each call has its own catch, so a failure on one executor does not stop
                        // the others from being adjusted.
                        executor.KillHangingThreads();
                    }
                    catch (Exception e)
                    {
                        Log.Warning(e);
                    }
                    try
                    {
                        executor.ModifyWorkerCount(workerFromJobLimits, throttleAction);

                    }
                    catch (Exception e)
                    {
                        Log.Warning(e);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e);
            }
            
            
        }
        
        /// <summary>
        /// Opens a UnicornLogin connection and, inside it, a LicenceLogin connection, then reads
        /// the first ULicence row and decrypts its EMail. It returns an empty string when no row
        /// exists or when any error occurs along the way.
        /// </summary>
        private static string GetLicenceMail()
        {
            var mail = string.Empty;
            try
            {
                DatabaseConnector.DoWith(
                    unicorn =>
                    {
                        DatabaseConnector.DoWith(licence =>
                        {
                            try
                            {
                                ULicence
                                    licenceData = licence.Select<ULicence>().ExecuteFirst();
                                if (licenceData != null)
                                {
                                    // Any exception from the query or from Decrypt is caught just
                                    // below and leaves mail empty.
                                    mail = Common.Crypter.Decrypt(licenceData.EMail);
                                }
                            }
                            catch (Exception)
                            {
                                mail = String.Empty;
                            }
                        }, new LicenceLogin());
                    }, new UnicornLogin());
            }
            catch (ThreadAbortException t)
            {
                // A thread abort during the lookup is cancelled here. mail keeps the value it had
                // at that moment, which is empty unless decryption had already finished.
                Thread.ResetAbort();
            }
            catch (DatabaseException)
            {
                mail = String.Empty;
            }
            catch (Exception)
            {
                mail = String.Empty;
            }

            return mail;
        }
        
        
        /// <summary>
        /// Returns true only when a ULicence row exists and its decrypted Active field equals
        /// exactly "Y". An inactive licence only logs warnings and returns false. A missing row or
        /// any exception instead saves settings that bar the core and other services, stamps
        /// LastRessourcesCheck, and calls core.OnStop. A thread abort is cancelled and returns
        /// false without that shutdown.
        /// </summary>
        private static bool CheckLicenceActive(CoreService core)
        {
            var result = false;
            try
            {
                DatabaseConnector.DoWith(
                    unicorn =>
                    {
                        DatabaseConnector.DoWith(licence =>
                        {
                            try
                            {
                                try
                                {

                                    ULicence
                                        licenceData = licence.Select<ULicence>().ExecuteFirst();
                                    // The settings are written before core.OnStop runs, so
                                    // CoreAllowedToRun and OtherServicesAllowedToRun are already
                                    // false in storage when the shutdown begins. A failed save is
                                    // ignored and the stop still happens.
                                    if (licenceData == null)
                                    {
                                        Log.Error("Licence was manipulated, initiate core shutdown.");
                                        try
                                        {
                                            DatabaseConnector.DoWithUnicorn(
                                                unicornIntern =>
                                                {
                                                    ApplicationSettings
                                                        appSettings =
                                                            SettingsConnector.LoadSettings(unicornIntern);
                                                    if (appSettings != null)
                                                    {
                                                        appSettings.OtherServicesAllowedToRun = false;
                                                        appSettings.CoreAllowedToRun = false;
                                                        appSettings.LastRessourcesCheck = DateTime.Now;
                                                        ExceptionUtils.DoCatched(() =>
                                                        {
                                                            SettingsConnector.SaveSettings(unicornIntern,
                                                                "ProcessUtils",
                                                                appSettings, true);
                                                        }, false, Log.LogLevel.Wtf);
                                                    }
                                                });
                                        }
                                        catch
                                        {

                                        }

                                        core.OnStop();
                                    }
                                    else if (!Common.Crypter.Decrypt(licenceData.Active).Equals("Y"))
                                    {
                                        // Equals is a case-sensitive ordinal comparison, so a
                                        // decrypted "y" or "Y " counts as inactive. This branch
                                        // neither changes settings nor stops the core.
                                        Log.Warning("=============================================");
                                        Log.Warning("Licence is not active");
                                        Log.Warning("=============================================");
                                    }
                                    else
                                    {
                                        // result is only set inside the LicenceLogin callback, so
                                        // the method returns true only when that callback ran to
                                        // this point.
                                        result = true;
                                        Log.Info("=============================================");
                                        Log.Info("Licence is valid");
                                        Log.Info("This unicorn 2 installation is registered to:");
                                        Log.Info("{0}, {1}", Common.Crypter.Decrypt(licenceData.Firma),
                                            Common.Crypter.Decrypt(licenceData.Inhaber));
                                        Log.Info("=============================================");
                                    }
                                }
                                catch (Exception e)
                                {
                                    // Any exception from reading or decrypting the row, including
                                    // a DatabaseException, is caught here first. It leads to the
                                    // same lock-down and stop as a missing row.
                                    Log.Error(e);
                                    Log.Error("Licence was manipulated, initiate core shutdown.");
                                    try
                                    {
                                        DatabaseConnector.DoWithUnicorn(
                                            unicornIntern =>
                                            {
                                                ApplicationSettings
                                                    appSettings = SettingsConnector.LoadSettings(unicornIntern);
                                                if (appSettings != null)
                                                {
                                                    appSettings.CoreAllowedToRun = false;
                                                    appSettings.OtherServicesAllowedToRun = false;
                                                    appSettings.LastRessourcesCheck = DateTime.Now;
                                                    ExceptionUtils.DoCatched(() =>
                                                    {
                                                        SettingsConnector.SaveSettings(unicornIntern, "ProcessUtils",
                                                            appSettings, true);
                                                    }, false, Log.LogLevel.Wtf);
                                                }
                                            });
                                    }
                                    catch (Exception)
                                    {
                                    }

                                    core.OnStop();
                                }
                            }
                            catch (DatabaseException e)
                            {
                                // Reached only by exceptions that escape the inner try and its
                                // catch. The response is the same lock-down followed by
                                // core.OnStop.
                                Log.Error("Could not validate licence, initiate core shutdown.");
                                Log.Error(e);
                                try
                                {
                                    DatabaseConnector.DoWithUnicorn(
                                        unicornIntern =>
                                        {
                                            ApplicationSettings appSettings = SettingsConnector.LoadSettings(unicornIntern);
                                            if (appSettings != null)
                                            {
                                                appSettings.CoreAllowedToRun = false;
                                                appSettings.OtherServicesAllowedToRun = false;
                                                appSettings.LastRessourcesCheck = DateTime.Now;
                                                ExceptionUtils.DoCatched(() =>
                                                {
                                                    SettingsConnector.SaveSettings(unicornIntern, "ProcessUtils", appSettings, true);
                                                }, false, Log.LogLevel.Wtf);
                                            }
                                        });
                                }
                                catch (Exception)
                                {
                                }

                                core.OnStop();
                            }
                            catch (Exception e)
                            {
                                // Any other escaping exception takes the same path, logged at the
                                // Wtf level.
                                Log.Error("Could not validate licence, initiate core shutdown.");
                                Log.Wtf(e);
                                try
                                {
                                    DatabaseConnector.DoWithUnicorn(
                                        unicornIntern =>
                                        {
                                            ApplicationSettings appSettings = SettingsConnector.LoadSettings(unicornIntern);
                                            if (appSettings != null)
                                            {
                                                appSettings.CoreAllowedToRun = false;
                                                appSettings.OtherServicesAllowedToRun = false;
                                                appSettings.LastRessourcesCheck = DateTime.Now;
                                                ExceptionUtils.DoCatched(() =>
                                                {
                                                    SettingsConnector.SaveSettings(unicornIntern, "ProcessUtils", appSettings, true);
                                                }, false, Log.LogLevel.Wtf);
                                            }
                                        });
                                }
                                catch (Exception)
                                {
                                }

                                core.OnStop();
                            }
                        }, new LicenceLogin());
                    }, new UnicornLogin());
            }
            catch (ThreadAbortException)
            {
                // An abort of the current thread is cancelled and the method returns false,
                // without changing settings or stopping the core.
                Thread.ResetAbort();
            }
            catch (DatabaseException e)
            {
                // Failing to open either connection leads to the same lock-down and stop as an
                // invalid licence. The lock-down opens a fresh connection; if that fails, the
                // failure is ignored and OnStop still runs.
                Log.Error("Could not connect to unicorn/licence database, initiate core shutdown.");
                Log.Error(e);
                try
                {
                    DatabaseConnector.DoWithUnicorn(
                        unicornIntern =>
                        {
                            ApplicationSettings appSettings = SettingsConnector.LoadSettings(unicornIntern);
                            if (appSettings != null)
                            {
                                appSettings.CoreAllowedToRun = false;
                                appSettings.OtherServicesAllowedToRun = false;
                                appSettings.LastRessourcesCheck = DateTime.Now;
                                ExceptionUtils.DoCatched(() =>
                                {
                                    SettingsConnector.SaveSettings(unicornIntern, "ProcessUtils", appSettings, true);
                                }, false, Log.LogLevel.Wtf);
                            }
                        });
                }
                catch (Exception)
                {
                }

                core.OnStop();
            }
            catch (Exception e)
            {
                // Any other connection-level error takes the same path, logged at the Wtf level.
                Log.Wtf("Could not connect to unicorn/licence database, initiate core shutdown.");
                Log.Wtf(e);
                try
                {
                    DatabaseConnector.DoWithUnicorn(
                        unicornIntern =>
                        {
                            ApplicationSettings appSettings = SettingsConnector.LoadSettings(unicornIntern);
                            if (appSettings != null)
                            {
                                appSettings.CoreAllowedToRun = false;
                                appSettings.OtherServicesAllowedToRun = false;
                                appSettings.LastRessourcesCheck = DateTime.Now;
                                ExceptionUtils.DoCatched(() =>
                                {
                                    SettingsConnector.SaveSettings(unicornIntern, "ProcessUtils", appSettings, true);
                                }, false, Log.LogLevel.Wtf);
                            }
                        });
                }
                catch (Exception)
                {
                }

                core.OnStop();
            }

            return result;
        }
        
        /// <summary>
        /// Runs on its own thread and returns at once. When UseShopInsteadOfTrigger is on and more
        /// than one shop exists, it probes each shop's database and collects the JtlAccess values
        /// that connect. If AllowShopRepair is on, each shop that failed with ConnectException may
        /// then take the credentials of a working access whose database holds a matching TShop row.
        /// </summary>
        private static void RepairBrokenJtlAccess()
        {
            try
            {
                new Thread(() =>
                {
                    try
                    {
                        // workmethod is defined first and then run once, at the end of this
                        // thread, through a RegistryMasterLogin that targets the database named by
                        // UnicornLogin.
                        Action<DatabaseConnector> workmethod = (DatabaseConnector unicorn) =>
                        {
                            Log.ReleaseVerbose("Check broken jtl access");
                            // get shop instead of trigger setting
                            bool
                                useShopInsteadOfTrigger =
                                    false;
                            // These defaults apply when settings cannot be loaded: shop mode off,
                            // which skips all repair work, and repair allowed.
                            bool allowShopRepair = true;
                            ApplicationSettings appSettings = null;
                            try
                            {
                                appSettings = SettingsConnector.LoadSettings(unicorn);
                                if (appSettings != null)
                                {
                                    useShopInsteadOfTrigger = appSettings.UseShopInsteadOfTrigger;
                                    allowShopRepair = appSettings.AllowShopRepair;
                                }
                            }
                            catch
                            {
                                
                            }
                            
                            Log.ReleaseVerbose("Shop Instead of Trigger from appSettings is {0}", useShopInsteadOfTrigger?"ON":"OFF");

                            // if shop instead of trigger is on
                            if (useShopInsteadOfTrigger)
                            {
                                try
                                {
                                    // load shops
                                    var shops = UShop.GetShops(unicorn, false);
                                    var shopsWithError = new List<UShop>();
                                    var correctAccess = new List<JTLAccess>();

                                    // With zero or one shop nothing is probed, because a failing
                                    // shop needs another shop's working access to copy from.
                                    if (shops != null && shops.Count > 1)
                                    {
                                        // find shop with correct jtl access
                                        foreach (UShop shop in shops)
                                        {
                                            // Each shop is handled under locker, so this probe
                                            // does not overlap with other code that locks the same
                                            // object.
                                            lock (locker)
                                            {
                                                ShopSettings shopSettings = null;
                                                try
                                                {
                                                    shopSettings = ShopSettings.Load(unicorn, shop);
                                                }
                                                catch (Exception e)
                                                {
                                                    Log.Warning(e);
                                                }

                                                if (shopSettings == null || shopSettings.JtlAccess == null)
                                                    continue;
                                                try
                                                {
                                                    // TVersion.GetVersion serves as a connection probe.
                                                    // Success marks the shop's JtlAccess as working, and
                                                    // ConnectException marks the shop for repair. Any
                                                    // other exception is only logged and leaves the shop
                                                    // in neither list.
                                                    DatabaseConnector.DoWithWawi(shop,
                                                        wawi => { TVersion.GetVersion(wawi); });

                                                    // Contains, using JTLAccess equality, keeps each
                                                    // access at most once in the list.
                                                    if (!correctAccess.Contains(shopSettings.JtlAccess))
                                                    {
                                                        correctAccess.Add(shopSettings.JtlAccess);
                                                    }
                                                }
                                                catch (ConnectException)
                                                {
                                                    // not connected
                                                    if (!shopsWithError.Contains(shop))
                                                    {
                                                        shopsWithError.Add(shop);
                                                    }
                                                }
                                                catch (Exception e)
                                                {
                                                    Log.Warning(e);
                                                }
                                            }
                                        }
                                        
                                        Log.Info("Found {0} shops need to repair", shopsWithError.Count);
                                        // Repair needs both the AllowShopRepair setting and at
                                        // least one working access. Otherwise the failing shops
                                        // are only counted in the log line above.
                                        if(allowShopRepair && correctAccess.Count > 0)
                                        foreach (UShop shop in shopsWithError)
                                        {
                                            lock (locker)
                                            {
                                                // fix jtl access
                                                ShopSettings shopSettings = null;
                                                try
                                                {
                                                    // Settings are loaded again rather than reused from
                                                    // the probe loop, and shops without a JtlAccess are
                                                    // skipped.
                                                    shopSettings = ShopSettings.Load(unicorn, shop);

                                                }
                                                catch (Exception e)
                                                {
                                                    Log.Warning(e);
                                                }

                                                if (shopSettings == null || shopSettings.JtlAccess == null)
                                                    continue;
                                                try
                                                {
                                                    bool found = false;
                                                    // Worked example: shop A connects with access X, and
                                                    // shop B throws ConnectException. B's loop connects
                                                    // with X and looks for a TShop row whose kShop
                                                    // equals B's ShopInsteadOfTrigger and whose
                                                    // draderelShopApiKey column holds the
                                                    // TShop.draderelShopApiKey value. If that row maps
                                                    // back to B.Id, B's JtlAccess takes X's connection
                                                    // fields and is saved.
                                                    foreach (JTLAccess access in correctAccess)
                                                    {
                                                        DatabaseConnector.DoWith(wawi =>
                                                        {
                                                            Draderel.Wawi.JTL.NewTable.TShop
                                                                jtlShop = wawi.Select<Draderel.Wawi.JTL.NewTable.TShop>()
                                                                    .Where(Wawi.JTL.NewTable.TShop.Columns
                                                                            .draderelShopApiKey,
                                                                        Draderel.Wawi.JTL.NewTable.TShop
                                                                            .draderelShopApiKey)
                                                                    .Where(Wawi.JTL.NewTable.TShop.Columns.kShop,
                                                                        shopSettings.ShopInsteadOfTrigger)
                                                                    .ExecuteFirst();
                                                            // The shop id check keeps a row with the same kShop
                                                            // in another database from handing its credentials
                                                            // to the wrong shop.
                                                            if (jtlShop != null && shop.Id ==
                                                                Wawi.JTL.NewTable.TShop.GetUnicornShopId(jtlShop))
                                                            {
                                                                shopSettings.JtlAccess.Instance = access.Instance;
                                                                shopSettings.JtlAccess.Database = access.Database;
                                                                shopSettings.JtlAccess.User = access.User;
                                                                shopSettings.JtlAccess.Password = access.Password;
                                                                    
                                                                // Only Instance, Database, User and Password are
                                                                // copied into the existing JtlAccess. Any other
                                                                // fields keep their values when the settings are
                                                                // saved.
                                                                SettingsConnector.SaveSettings(unicorn, "Core",
                                                                    shop, shopSettings, true);
                                                                found = true;
                                                            }
                                                        }, access);

                                                        // found is set inside the callback, so the first
                                                        // matching access wins and later ones are not tried.
                                                        // If connecting with an access throws, the catch
                                                        // below ends the search for this shop.
                                                        if (found)
                                                            break;
                                                    }
                                                }
                                                catch (Exception e)
                                                {
                                                    Log.Warning(e);
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    Log.Warning(e);
                                }
                            }
                        };

                        // do workmethod with master connection
                        DatabaseConnector.DoWith(workmethod,
                            new RegistryMasterLogin() {Database = new UnicornLogin().Database});
                    }
                    catch (Exception ex)
                    {
                        // A failure to open the master connection is only logged, and the thread
                        // then ends.
                        Log.Warning(ex);
                    }
                }).Start();
            }
            catch (Exception e)
            {
                Log.Warning(e);
            }
        }
    }
}
