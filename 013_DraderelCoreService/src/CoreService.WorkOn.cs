/*
 * Schedules the service's recurring background jobs, mostly by queuing tasks on shared executors
 * and sometimes by doing the work inline. Nearly every entry point does nothing unless
 * LicenceActive is set; the licence check itself is the exception, gated only by awaitingStop.
 * Database work runs inside DatabaseConnector.DoWith with a UnicornLogin connection, or per shop
 * through ForEachShop. Lazy article sync has two steps. WorkOnLazyAdd and WorkOnLazyMod collect
 * TaskSyncArtikel objects into locked serial or parallel lists, and OnLazyAdd and OnLazySet later
 * drain those lists into the matching executors. The per-shop feature cache supportedFeatures and
 * these four lists are shared state, guarded by locks on the collections themselves.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ServiceProcess;
using Newtonsoft.Json;
using Draderel.Addon.Benachrichtigungen;
using Draderel.Addon.Katalogdaten.unicornEAN;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Database.Views;
using Draderel.Common.Enums;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Utils;
using Draderel.Logistican;
using Draderel.Marketplace;
using Draderel.Scheduler.Executor;
using Draderel.Scheduler.Tasks;
using Draderel.Scheduler.Tasks.Tasks;
using Draderel.Utils;
using Draderel.Wawi.JTL.NewTable;

namespace Draderel.Core.Service
{
    public partial class CoreService : ServiceExpander
    {
        #region lazy update

        /// <summary>
        /// Builds one LazyAdd sync task for the shop and parks it in serialAddTasks or
        /// parallelAddTasks; nothing runs until OnLazyAdd drains the lists. The task's ModuloSplit
        /// is built from the shop's lazyShopModulo value and i.
        /// </summary>
        public void WorkOnLazyAdd(int i, DatabaseConnector unicorn, UShop shop, ShopSettings shopSettings)
        {
            // With SyncArtikel off the method falls through and queues nothing.
            if (shopSettings.SyncArtikel)
            {
                // Outside every configured LazyTimeSpans window the shop is skipped for this round
                // only; the next call checks the window again.
                if (!TimeUtils.IsInRange(shopSettings.LazyTimeSpans))
                {
                    Log.Verbose("Lazy sync was suppressed for shop {0}, because of runtime settings", shop.Name);
                    return;
                }

                var task = new TaskSyncArtikel(SyncType.LazyAdd, shop, shopSettings, appSettings, new ModuloSplit(lazyShopModulo.Get(shop, 21), i));
                // Decides the target list: true sends the task to the serial list even when
                // ForceSerial is off.
                var async = false;
                try
                {
                    // supportedFeatures is shared by both lazy methods and may be touched from
                    // several callers, so the whole check-and-fill runs under its lock.
                    lock (supportedFeatures)
                    {
                        if (!supportedFeatures.ContainsKey(shop))
                        {
                            supportedFeatures.Add(shop, new Dictionary<Features, bool>());
                        }

                        // MarketplaceConnectors.Supports is asked only when the shop has no cached
                        // answer yet, so later calls for the same shop reuse the stored bool. If
                        // Supports throws, nothing is stored and the question is asked again on
                        // the next call.
                        if (!supportedFeatures[shop].ContainsKey(Features.UpdateAnswer))
                        {
                            supportedFeatures[shop][Features.UpdateAnswer] = MarketplaceConnectors.Supports(shop, Features.UpdateAnswer);
                        }

                        if (supportedFeatures[shop][Features.UpdateAnswer])
                        {
                            async = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failed feature lookup leaves async false, so the task goes to the parallel
                    // list unless ForceSerial is set.
                    Log.Warning(e);
                }

                // Example: ForceSerial false and UpdateAnswer supported gives serial; ForceSerial
                // false and not supported gives parallel; ForceSerial true always gives serial.
                if (shopSettings.ForceSerial || async)
                {
                    lock (serialAddTasks)
                    {
                        serialAddTasks.Add(task);
                    }
                }
                else
                {
                    lock (parallelAddTasks)
                    {
                        parallelAddTasks.Add(task);
                    }
                }
            }
        }

        /// <summary>
        /// Drains the collected LazyAdd tasks: first the serial list into executorAddSerial, then
        /// the parallel list into executorAddParallel, each under one connection. Each list's lock
        /// is held for its whole hand-off, so a WorkOnLazyAdd call adding to the same list waits
        /// until that list is drained.
        /// </summary>
        public void OnLazyAdd(object onFinished)
        {
            lock (serialAddTasks)
            {
                if (serialAddTasks.Count > 0)
                {
                    // With one or two tasks the list keeps the order in which they were added.
                    if (serialAddTasks.Count > 2)
                    {
                        serialAddTasks.Shuffle();
                    }

                    Log.Verbose("Found {0} tasks for lazy add serial", serialAddTasks.Count);
                    DatabaseConnector.DoWith(unicorn =>
                    {
                        try
                        {
                            foreach (var task in serialAddTasks)
                            {
                                // Each task gets its own DoCatched call, so the hand-off of one
                                // task is separate from the next.
                                ExceptionUtils.DoCatched(() => { executorAddSerial.AddTask(unicorn, task); });
                            }

                            // Clear is reached only when the loop finishes. If an exception
                            // escapes the loop, the list stays filled, and the next call hands
                            // over every task again, including those already added.
                            serialAddTasks.Clear();
                        }
                        catch
                        {
                            // ignored
                        }
                    }, new UnicornLogin());
                }
            }

            // The parallel list is drained independently, even when the serial list was empty.
            lock (parallelAddTasks)
            {
                if (parallelAddTasks.Count > 0)
                {
                    if (parallelAddTasks.Count > 2)
                    {
                        parallelAddTasks.Shuffle();
                    }

                    Log.Verbose("Found {0} tasks for lazy add parallel", parallelAddTasks.Count);
                    DatabaseConnector.DoWith(unicorn =>
                    {
                        try
                        {
                            foreach (var task in parallelAddTasks)
                            {
                                ExceptionUtils.DoCatched(() => { executorAddParallel.AddTask(unicorn, task); });
                            }

                            parallelAddTasks.Clear();
                        }
                        catch
                        {
                            // ignored
                        }
                    }, new UnicornLogin());
                }
            }
        }

        /// <summary>
        /// Same selection as WorkOnLazyAdd, but builds a LazyRest sync task and parks it in
        /// serialModTasks or parallelModTasks, which OnLazySet drains.
        /// </summary>
        public void WorkOnLazyMod(int i, DatabaseConnector unicorn, UShop shop, ShopSettings shopSettings)
        {
            if (shopSettings.SyncArtikel)
            {
                if (!TimeUtils.IsInRange(shopSettings.LazyTimeSpans))
                {
                    Log.Verbose("Lazy sync was suppressed for shop {0}, because of runtime settings", shop.Name);
                    return;
                }

                var task = new TaskSyncArtikel(SyncType.LazyRest, shop, shopSettings, appSettings, new ModuloSplit(lazyShopModulo.Get(shop, 21), i));
                var async = false;
                try
                {
                    lock (supportedFeatures)
                    {
                        if (!supportedFeatures.ContainsKey(shop))
                        {
                            supportedFeatures.Add(shop, new Dictionary<Features, bool>());
                        }

                        if (!supportedFeatures[shop].ContainsKey(Features.UpdateAnswer))
                        {
                            supportedFeatures[shop][Features.UpdateAnswer] = MarketplaceConnectors.Supports(shop, Features.UpdateAnswer);
                        }

                        // Reads the same cached UpdateAnswer entry that WorkOnLazyAdd fills, so
                        // whichever method runs first pays for the Supports query.
                        if (supportedFeatures[shop][Features.UpdateAnswer])
                        {
                            async = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Warning(e);
                }

                // ForceSerial or UpdateAnswer support routes the task to the serial mod list;
                // everything else goes to the parallel one.
                if (shopSettings.ForceSerial || async)
                {
                    lock (serialModTasks)
                    {
                        serialModTasks.Add(task);
                    }
                }
                else
                {
                    lock (parallelModTasks)
                    {
                        parallelModTasks.Add(task);
                    }
                }
            }
        }

        /// <summary>
        /// Drains the lazy mod lists: the serial one into executorSetSerial, the same executor
        /// WorkOnLogistican uses, and the parallel one into executorSetParallel.
        /// </summary>
        public void OnLazySet(object onFinished)
        {
            lock (serialModTasks)
            {
                // An empty list skips the connection entirely; no DoWith login happens.
                if (serialModTasks.Count > 0)
                {
                    if (serialModTasks.Count > 2)
                    {
                        serialModTasks.Shuffle();
                    }

                    Log.Verbose("Found {0} articles for lazy mod serial", serialModTasks.Count);
                    DatabaseConnector.DoWith(unicorn =>
                        {
                            try
                            {
                                foreach (var task in serialModTasks)
                                {
                                    ExceptionUtils.DoCatched(() => { executorSetSerial.AddTask(unicorn, task); });
                                }

                                // As in OnLazyAdd, the list is cleared only after every task was
                                // handed over without an escaping exception.
                                serialModTasks.Clear();
                            }
                            catch
                            {
                                // ignored
                            }
                        }, new UnicornLogin()
                    );
                }
            }

            lock (parallelModTasks)
            {
                if (parallelModTasks.Count > 0)
                {
                    if (parallelModTasks.Count > 2)
                    {
                        parallelModTasks.Shuffle();
                    }

                    Log.Verbose("Found {0} articles for lazy mod parallel", parallelModTasks.Count);
                    DatabaseConnector.DoWith(unicorn =>
                        {
                            try
                            {
                                foreach (var task in parallelModTasks)
                                {
                                    ExceptionUtils.DoCatched(() => { executorSetParallel.AddTask(unicorn, task); });
                                }

                                // Clearing inside the lock means a task added by WorkOnLazyMod
                                // always lands either before the drain or in a fresh, empty list.
                                parallelModTasks.Clear();
                            }
                            catch
                            {
                                // ignored
                            }
                        }, new UnicornLogin()
                    );
                }
            }
        }

        #endregion

        #region -- ack and ean

        /// <summary>
        /// Queues one status-detection task per call when licensed; there is no check for a task
        /// already waiting.
        /// </summary>
        public void WorkOnDetectStatus()
        {
            if (LicenceActive)
            {
                executorDetectStatus.AddTask(new TaskDetectStatus());
            }
        }

        /// <summary>
        /// Queues a fresh EAN upload task on every licensed call.
        /// </summary>
        public void WorkOnEanUpload()
        {
            if (LicenceActive)
            {
                executorUploadEan.AddTask(new TaskUploadEan());
            }
        }

        /// <summary>
        /// Queues a fresh report-sending task on every licensed call.
        /// </summary>
        public void WorkOnReportUpload()
        {
            if (LicenceActive)
            {
                executorUploadReport.AddTask(new TaskSendReport());
            }
        }

        #endregion

        #region -- licence

        /// <summary>
        /// Queues the licence check itself, so this method cannot depend on LicenceActive.
        /// </summary>
        public void WorkOnLicenceTask()
        {
            // While awaitingStop is set no new licence check is queued.
            if (awaitingStop)
            {
                return;
            }

            try
            {
                // A failure while adding the task is logged, so the caller's schedule keeps
                // running.
                executorParallel.AddTask(new TaskCheckLicence(this));
            }
            catch (Exception e)
            {
                Log.Error("Error on adding task to TaskExecutor");
                Log.Error(e);
            }
        }

        #endregion

        #region -- backup handling

        /// <summary>
        /// Remembers the last queued logistican task so WorkOnLogistican can ask the executor
        /// whether it is still waiting.
        /// </summary>
        private TaskCheckLogistican logisticanTask;

        /// <summary>
        /// Queues the shipping-label check; while one still waits in the queue no other is added.
        /// </summary>
        public void WorkOnLogistican()
        {
            // A null field means no task was queued yet in this service instance; otherwise
            // Contains on executorSetSerial decides whether a new one may be added.
            if (LicenceActive && (logisticanTask == null || !executorSetSerial.Contains(logisticanTask)))
            {
                logisticanTask = new TaskCheckLogistican();
                executorSetSerial.AddTask(logisticanTask);
            }
        }

        /// <summary>
        /// Queues a backup when automatic backup is on and the configured interval has passed since
        /// the last backup.
        /// </summary>
        public void WorkOnBackupCheck()
        {
            if (LicenceActive)
            {
                try
                {
                    DatabaseConnector.DoWith(unicorn =>
                    {
                        // Settings are read fresh from the database on each call, and this local
                        // appSettings hides the class field of the same name.
                        var appSettings = unicorn.LoadSettings();
                        if (appSettings.AutoBackupAktiv)
                        {
                            // The interval is taken as hours. Example: last backup at 08:00 with
                            // an interval of 24 makes a backup due from 08:00 the next day; at
                            // 07:59 nothing is queued.
                            if (appSettings.LastAutoBackup.AddHours((int)appSettings.AutoBackupInterval) < DateTime.Now)
                            {
                                executorParallel.AddTask(unicorn, new TaskBackup());
                            }
                        }
                    }, new UnicornLogin());
                }
                catch (KeyNotFoundException)
                {
                    // A KeyNotFoundException gets its own log message; any other exception is
                    // logged with its details.
                    Log.Error("No registry data found");
                }
                catch (Exception e)
                {
                    Log.Error("Error on adding task to TaskExecutor");
                    Log.Error(e);
                }
            }
        }

        #endregion

        #region -- ghost detection and automatic freeing

        /// <summary>
        /// Queues ghost detection when licensed. The connection opened by DoWith is not passed on;
        /// the task goes through the AddTask overload without one.
        /// </summary>
        public void WorkOnFreeing()
        {
            if (LicenceActive)
            {
                try
                {
                    DatabaseConnector.DoWith(unicorn => executorParallel.AddTask(new TaskDetectGhosts()), new UnicornLogin());
                }
                catch (KeyNotFoundException)
                {
                    Log.Error("No registry data found");
                }
                catch (Exception e)
                {
                    Log.Error("Error on adding task to TaskExecutor");
                    Log.Error(e);
                }
            }
        }

        #endregion

        #region -- benachrichtigungen

        /// <summary>
        /// Sends notifications for every shop row directly on the calling thread, inside one
        /// connection, instead of queuing a task.
        /// </summary>
        public void WorkOnNotify()
        {
            if (LicenceActive)
            {
                try
                {
                    DatabaseConnector.DoWith(unicorn =>
                    {
                        unicorn.Select<UShop>().Execute().ForEach(shop =>
                        {
                            try
                            {
                                // Each shop has its own try, so a failing shop is logged as a
                                // warning and the remaining shops are still notified.
                                Benachrichtigung.sendNotifications(shop);
                            }
                            catch (Exception e)
                            {
                                Log.Warning(e);
                            }
                        });
                    }, new UnicornLogin());
                }
                catch (KeyNotFoundException)
                {
                    Log.Error("No registry data found");
                }
                catch (Exception e)
                {
                    Log.Error("Error on adding task to TaskExecutor");
                    Log.Error(e);
                }
            }
        }

        #endregion

        #region -- EAN-Upload

        /// <summary>
        /// Runs EanPortalUploader.Handle for every shop in turn on the calling thread, inside one
        /// connection.
        /// </summary>
        public void WorkOnUploadAsync()
        {
            if (LicenceActive)
            {
                try
                {
                    DatabaseConnector.DoWith(unicorn =>
                    {
                        unicorn.Select<UShop>().Execute().ForEach(shop =>
                        {
                            try
                            {
                                // A new uploader is built per shop, and an exception for one shop
                                // is logged without stopping the loop.
                                new EanPortalUploader(shop).Handle();
                            }
                            catch (Exception e)
                            {
                                Log.Warning(e);
                            }
                        });
                    }, new UnicornLogin());
                }
                catch (KeyNotFoundException)
                {
                    Log.Error("No registry data found");
                }
                catch (Exception e)
                {
                    Log.Error("Error on adding task to TaskExecutor");
                    Log.Error(e);
                }
            }
        }

        /// <summary>
        /// Queues the EAN portal collection of each active shop, whose results WorkOnUploadAsync
        /// hands to the portal.
        /// </summary>
        public void WorkOnPortalCollector()
        {
            if (LicenceActive)
            {
                // Passes the three-argument overload below as the per-shop callback.
                ForEachShop("PortalCollector", WorkOnPortalCollector);
            }
        }

        /// <summary>
        /// Queues the collector with the connection that ForEachShop supplies for this shop.
        /// </summary>
        public void WorkOnPortalCollector(DatabaseConnector unicorn, UShop shop, ShopSettings shopSettings)
        {
            executorParallel.AddTask(unicorn, new TaskPortalCollector(shop, shopSettings));
        }

        #endregion

        #region -- notifies

        /// <summary>
        /// Reports frequent error messages: each VMostErrors row with at least five records is sent
        /// with its shop's marketplace name.
        /// </summary>
        public void WorkOnMostErrors()
        {
            if (LicenceActive)
            {
                try
                {
                    DatabaseConnector.DoWith(unicorn =>
                    {
                        foreach (var error in unicorn.Select<VMostErrors>().Execute())
                        {
                            try
                            {
                                // Example: a row with Records 4 is skipped; a row with 5 or more
                                // is reported.
                                if (error.Records >= 5)
                                {
                                    // The shop is looked up per error row; when no shop matches
                                    // ShopId, the row is skipped without a message.
                                    var shop = unicorn.Select<UShop>().Where(UShop.Columns.Id, error.ShopId).ExecuteFirst();
                                    if (shop != null)
                                    {
                                        Statistic.SendError(shop.Marketplace.ToString(), error.Message);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // Failures are handled per row, so one bad row does not stop
                                // reporting of the others.
                                Log.Warning(e);
                            }
                        }
                    }, new UnicornLogin());
                }
                catch (KeyNotFoundException)
                {
                    Log.Error("No registry data found");
                }
                catch (Exception e)
                {
                    Log.Error("Error on adding task to TaskExecutor");
                    Log.Error(e);
                }
            }
        }

        #endregion

        #region -- manually rescale articles when days past

        /// <summary>
        /// Reschedules old article records and then old variant records, using one connection.
        /// </summary>
        public void WorkOnUpdateOlderRecords()
        {
            if (LicenceActive)
            {
                try
                {
                    DatabaseConnector.DoWith((unicorn) =>
                    {
                        try
                        {
                            // Order matters for the log: if the article step throws, the variant
                            // step is skipped and only the error is logged.
                            UArtikel.ReScheduleOld(unicorn);
                            UVariant.ReScheduleOld(unicorn);
                            Log.Info("Successfully rescheduled old items");
                        }
                        catch (Exception e)
                        {
                            Log.Error("Error rescheduling");
                            Log.Error(e);
                        }
                    }, new UnicornLogin());
                }
                catch (KeyNotFoundException)
                {
                    Log.Error("No registry data found");
                }
                catch (Exception e)
                {
                    Log.Error("Error on adding task to TaskExecutor");
                    Log.Error(e);
                }
            }
        }

        #endregion

        #region -- automatic complete updates

        /// <summary>
        /// Keeps a per-shop NextCompleteUpdate date in the shop settings and, once it is due, moves
        /// it forward and marks all of the shop's articles for a full update. Shops need
        /// SyncArtikel and an interval other than Disabled.
        /// </summary>
        public void WorkOnCompleteUpdate()
        {
            if (LicenceActive)
            {
                ForEachShop("CompleteUpdate", (unicorn, shop, shopSettings) =>
                {
                    if (shopSettings.SyncArtikel && shopSettings.CompleteUpdateIntervall != ShopSettings.CompleteUpdateIntervallEnum.Disabled)
                    {
                        // First step: a shop without a stored date only gets one computed and
                        // saved; the due check below then compares against it in the same call.
                        if (!shopSettings.NextCompleteUpdate.HasValue)
                        {
                            // The fallback is one year ahead. It stays in place when the interval
                            // matches none of the three cases below, or when the computation
                            // inside DoCatched does not assign a value.
                            var nextCompleteUpdate = DateTime.Now.AddYears(1);
                            if (shopSettings.CompleteUpdateIntervall == ShopSettings.CompleteUpdateIntervallEnum.Weekly)
                            {
                                // The weekly date is taken from
                                // DateTime.Now.Next(DayOfWeek.Saturday) plus 21 hours; monthly and
                                // quarterly first step to the next month or quarter.
                                ExceptionUtils.DoCatched(() => { nextCompleteUpdate = DateTime.Now.Next(DayOfWeek.Saturday).AddHours(21); });
                            }

                            if (shopSettings.CompleteUpdateIntervall == ShopSettings.CompleteUpdateIntervallEnum.Monthly)
                            {
                                ExceptionUtils.DoCatched(() => { nextCompleteUpdate = DateTime.Now.NextMonth().Next(DayOfWeek.Saturday).AddHours(21); });
                            }

                            if (shopSettings.CompleteUpdateIntervall == ShopSettings.CompleteUpdateIntervallEnum.Quarterly)
                            {
                                ExceptionUtils.DoCatched(() => { nextCompleteUpdate = DateTime.Now.NextQuarter().Next(DayOfWeek.Saturday).AddHours(21); });
                            }

                            shopSettings.NextCompleteUpdate = nextCompleteUpdate;
                            unicorn.SaveSettings("CoreService", shop, shopSettings, true);
                        }

                        // Second step: a stored date that is now or earlier triggers the complete
                        // update.
                        if (shopSettings.NextCompleteUpdate <= DateTime.Now)
                        {
                            try
                            {
                                var nextCompleteUpdate = DateTime.Now.AddYears(1);
                                if (shopSettings.CompleteUpdateIntervall == ShopSettings.CompleteUpdateIntervallEnum.Weekly)
                                {
                                    ExceptionUtils.DoCatched(() => { nextCompleteUpdate = DateTime.Now.Next(DayOfWeek.Saturday).AddHours(21); });
                                }

                                if (shopSettings.CompleteUpdateIntervall == ShopSettings.CompleteUpdateIntervallEnum.Monthly)
                                {
                                    ExceptionUtils.DoCatched(() => { nextCompleteUpdate = DateTime.Now.NextMonth().Next(DayOfWeek.Saturday).AddHours(21); });
                                }

                                if (shopSettings.CompleteUpdateIntervall == ShopSettings.CompleteUpdateIntervallEnum.Quarterly)
                                {
                                    ExceptionUtils.DoCatched(() => { nextCompleteUpdate = DateTime.Now.NextQuarter().Next(DayOfWeek.Saturday).AddHours(21); });
                                }

                                // The next date is saved before the rescheduling starts, so a
                                // failing reschedule below does not make the update fire again on
                                // every call until it succeeds.
                                shopSettings.NextCompleteUpdate = nextCompleteUpdate;
                                unicorn.SaveSettings("CoreService", shop, shopSettings, true);

                                try
                                {
                                    // Marks every article of the shop with ActionValue.Mod; an
                                    // error here is only a warning and does not stop the shop
                                    // rescheduling in the wawi database.
                                    UArtikel.ReSchedule(unicorn, shop, ActionValue.Mod, "CoreService.CompleteUpdate");
                                }
                                catch (Exception e)
                                {
                                    Log.Warning(e);
                                }

                                try
                                {
                                    // The extra reschedule in the wawi database runs only when the
                                    // global UseShopInsteadOfTrigger switch is on and the shop has
                                    // a positive ShopInsteadOfTrigger id. It uses a separate
                                    // connection built from the shop's JtlAccess.
                                    if (appSettings.UseShopInsteadOfTrigger && shopSettings.ShopInsteadOfTrigger > 0)
                                    {
                                        DatabaseConnector.DoWith((wawi) => { TArtikelShop.RescheduleShopAllArtikel(wawi, new WawiShop(shopSettings.ShopInsteadOfTrigger)); }, shopSettings.JtlAccess);
                                    }
                                }
                                catch (Exception e)
                                {
                                    Log.Warning(e);
                                }
                            }
                            catch (Exception e)
                            {
                                Log.Warning(e);
                            }
                        }
                    }
                }, true);
            }
        }

        #endregion

        #region - automatically detect wrong wawi credentials on shops

        /// <summary>
        /// Tries a login with each shop's JtlAccess credentials and reports any failure on that
        /// shop; a successful login reports nothing.
        /// </summary>
        public void WorkOnCheckWawiCredentials()
        {
            if (LicenceActive)
            {
                ForEachShop("CheckWawiCredentials", (unicorn, shop, shopSettings) =>
                {
                    try
                    {
                        UnicornLogin.Login(shopSettings.JtlAccess);
                    }
                    catch (Exception e)
                    {
                        // The inner exception's message is appended when present. Example: outer
                        // "Login failed" with inner "timeout" is reported as "Error: Login failed
                        // - timeout".
                        var message = e.Message;
                        if (e.InnerException != null)
                        {
                            message = string.Format("{0} - {1}", e.Message, e.InnerException.Message);
                        }

                        shop.ReportJtlError("Error: " + message);
                    }
                });
            }
        }

        #endregion
    }
}
