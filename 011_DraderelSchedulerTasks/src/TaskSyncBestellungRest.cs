/*
 * Reconciles order states for one shop between the local unicorn database, the JTL wawi database
 * and the marketplace. Creating the task increments a shared OrderSyncActive counter in the global
 * settings, and destroying it decrements that counter. DoWork opens a unicorn connection and,
 * inside it, a wawi connection, then runs fixed phases in order: wait for the wawi background
 * worker, prune local order records, update merged order ids, push paid states, push wawi
 * cancellations, pull marketplace cancellations and send feedback. Successful changes add to a
 * counter that DoWork returns, and SetJob records the current phase as job text along the way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Utils;
using Draderel.Licence;
using Draderel.Scheduler.Executor;
using Draderel.Utils;
using Draderel.Wawi.JTL.NewTable;
using Draderel.Wawi.JTL.Procedures;
using Draderel.Wawi.JTL.Table;
using THintergrundDienst = Draderel.Wawi.JTL.NewTable.THintergrundDienst;
using TBestellung = Draderel.Wawi.JTL.NewTable.TBestellung;
using TBestellpos = Draderel.Wawi.JTL.NewTable.TBestellpos;

namespace Draderel.Scheduler.Tasks
{
    /// <summary>
    /// A sync task bound to one shop and its settings; the base class supplies marketplace, jtl,
    /// licence, unicorn, lastExecutor and the interrupt check used below.
    /// </summary>
    public class TaskSyncBestellungRest : SyncTask
    {
        /// <summary>
        /// Builds the task identifier from the shop id. Any exception while doing so, such as a
        /// NullReferenceException for a null shop, is caught and logged only at verbose level, and
        /// TaskIdentifierName is then not set by this constructor.
        /// </summary>
        public TaskSyncBestellungRest(UShop shop, ShopSettings shopSettings) : base(shop, shopSettings)
        {
            ExceptionUtils.DoCatched(() =>
            {
                TaskIdentifierName = $"TaskSyncBestellungRest.shop={shop!.Id}";
            }, logLevel: Log.LogLevel.Verbose);
        }

        /// <summary>
        /// Works like the single-shop constructor, but also hands the split to the base and appends
        /// its text to the identifier, so tasks for different splits of the same shop get different
        /// names.
        /// </summary>
        public TaskSyncBestellungRest(UShop shop, ShopSettings shopSettings, ModuloSplit split) : base(shop,
            shopSettings, split)
        {
            ExceptionUtils.DoCatched(() =>
            {
                TaskIdentifierName = $"TaskSyncBestellungRest.shop={shop!.Id}.split={split.ToString()}";
            }, logLevel: Log.LogLevel.Verbose);
        }

        /// <summary>
        /// Counts a running instance: after the base setup it loads the global settings, raises
        /// OrderSyncActive and saves them under the worker key. A zero or negative value is reset
        /// to 1, so -2 becomes 1 while 3 becomes 4.
        /// </summary>
        public override void OnCreate()
        {
            base.OnCreate();
            DatabaseConnector.DoWith(
                unicorn =>
                {
                    var settings = SettingsConnector.LoadSettings(unicorn);
                    settings.OrderSyncActive = settings.OrderSyncActive <= 0 ? 1 : settings.OrderSyncActive + 1;
                    SettingsConnector.SaveSettings(unicorn, "Worker::TaskSyncBestellung", settings);
                }, new UnicornLogin());
        }

        /// <summary>
        /// Undoes the OnCreate increment after a fixed five-second blocking pause, clamping at
        /// zero: 3 becomes 2, while 0 or -1 becomes 0. The value is saved under the same worker key
        /// that OnCreate uses.
        /// </summary>
        public override void OnDestroy()
        {
            Thread.Sleep(5000);
            DatabaseConnector.DoWith(
                unicorn =>
                {
                    var settings = SettingsConnector.LoadSettings(unicorn);
                    settings.OrderSyncActive = settings.OrderSyncActive <= 0 ? 0 : settings.OrderSyncActive - 1;
                    SettingsConnector.SaveSettings(unicorn, "Worker::TaskSyncBestellung", settings);
                }, new UnicornLogin());
        }

        /// <summary>
        /// Stores a readable job text for this task, keyed by shop, task type, null and 0, together
        /// with lastExecutor. Any failure is logged as two warnings and swallowed, so reporting
        /// progress does not abort the sync pass.
        /// </summary>
        public void SetJob(string job)
        {
            try
            {
                UTask.SetJob(unicorn, marketplace!.Shop, GetType(), null, 0, lastExecutor!, job);
            }
            catch (Exception e)
            {
                Log.Warning("Could not save task job {0} to database", job);
                Log.Warning(e);
            }
        }

        /// <summary>
        /// Removes the job entry that SetJob writes, using the same shop, type, null and 0 key;
        /// errors are only logged as warnings.
        /// </summary>
        public override void DeleteJob()
        {
            try
            {
                UTask.Delete(unicorn, marketplace!.Shop, GetType(), null, 0);
            }
            catch (Exception e)
            {
                Log.Warning("Could not delete task from database");
                Log.Warning(e);
            }
        }

        /// <summary>
        /// Runs one sync pass and returns the number of counted changes, -1 when the wawi version
        /// check fails, or 0 when the marketplace supports the Orders feature or the thread is
        /// aborted. The phases run strictly in order inside nested unicorn and wawi connections,
        /// with CheckForInterruptFlag between them and during the wait.
        /// </summary>
        protected override int DoWork()
        {
            // A marketplace that reports the Orders feature gets no work from this task, and the
            // pass returns 0 without opening any connection.
            if (marketplace!.Supports(Features.Orders)) return 0;

            try
            {
                SetJob($"Process TaskSyncBestellungRest for shop {marketplace.Shop}");
                Log.Method();
                CheckForInterruptFlag();
                // Licence key and e-mail are read once, before any connection is opened; they are
                // only used later when marketplace cancellations are written into the wawi.
                var licenceKey = Lic.GetLicence(licence);
                var licenceMail = Lic.GetEMail(licence);
                // DoWork returns the result of this call, which wraps the count or -1 produced by
                // the inner lambda.
                return DatabaseConnector.DoWith(
                    unicorn =>
                    {
                        // The shop's own settings supply the wawi access data for the inner
                        // connection as well as the cancellation window, DontSendStorno and the
                        // feedback options used below.
                        var shopSettings = SettingsConnector.LoadSettings(unicorn, marketplace.Shop);
                        return DatabaseConnector.DoWith(
                            wawi =>
                            {
                                // The pass stops with -1 before any data is touched when the
                                // versions of the two databases do not pass the check.
                                if (!TVersion.CheckWawiVersion(unicorn, wawi)) return -1;
                                SetJob($"Check wawi worker state for shop {marketplace.Shop}");
                                // When the wawi background service is enabled for this shop, the
                                // pass waits for the time its worker info reports, capped at 45
                                // seconds, and polls every 2.5 seconds so an interrupt is noticed;
                                // a reported wait of 120 s becomes 45 s, about 18 sleeps, and a
                                // wait of 10 s gives about 4 sleeps.
                                if (THintergrundDienst.IsEnabled(wawi, marketplace.Shop))
                                {
                                    var wait = TWorkerInfo.GetWaitTime(wawi);
                                    if (wait > 0)
                                    {
                                        var expected = DateTime.Now.AddSeconds(wait);
                                        if (expected > DateTime.Now.AddSeconds(45))
                                            expected = DateTime.Now.AddSeconds(45);
                                        SetJob($"Wait till {expected.ToString()} for shop {marketplace.Shop}");
                                        while (DateTime.Now < expected)
                                        {
                                            Thread.Sleep(2500);
                                            CheckForInterruptFlag();
                                        }
                                    }
                                }

                                // Pruning phase: a failure anywhere in it, including inside the
                                // loop, is logged and ends pruning early, but the later phases
                                // still run.
                                try
                                {
                                    // Only unfinished local orders of this shop from the last
                                    // three months are checked; on 15 May that means orders dated
                                    // 15 February or later.
                                    var orders =
                                        unicorn.Select<UBestellung>()
                                            .Where(UBestellung.Columns.Shop, marketplace.Shop!.Id)
                                            .Where(UBestellung.Columns.Finished, 0)
                                            .Where(UBestellung.Columns.OrderDate, ">=", DateTime.Now.AddMonths(-3))
                                            .Execute();
                                    // A null result means there is nothing to prune; an empty list
                                    // simply skips the loop.
                                    if (orders != null)
                                        foreach (var order in orders)
                                        {
                                            // Each local record is matched to its wawi order by
                                            // the stored wawi order id.
                                            var wawiOrder =
                                                wawi.Select<TBestellung>()
                                                    .Where(TBestellung.Columns.kBestellung, order.WawiOrderId)
                                                    .ExecuteFirst();
                                            // When the wawi order is gone, TBestellungAlt is asked
                                            // for the id of the order it was merged into; only a
                                            // positive id leads to a second lookup.
                                            if (wawiOrder == null)
                                            {
                                                // check if someone merged orders
                                                var newId = TBestellungAlt.GetNewWawiOrderId(wawi, order.WawiOrderId!);
                                                if (newId > 0)
                                                    wawiOrder = wawi.Select<TBestellung>()
                                                        .Where(TBestellung.Columns.kBestellung, newId)
                                                        .ExecuteFirst();
                                            }

                                            // A wawi order that exists but has no positions is
                                            // deleted in the wawi and its local record is removed,
                                            // so the order can be imported again. Each delete has
                                            // its own catch, so a failing wawi delete still lets
                                            // the local delete run.
                                            if (wawiOrder != null)
                                            {

                                                var orderPos = wawi.Select<TBestellpos>()
                                                    .Where(TBestellpos.Columns.kBestellung, wawiOrder.Id).Execute();

                                                if (orderPos == null || orderPos.Count == 0)
                                                {
                                                    // After merging orders, the positions can be empty although the order is still there                           
                                                    try
                                                    {
                                                        Wawi.JTL.Procedures.Wawi.BestellungLoeschen(wawi, wawiOrder.Id);
                                                    }
                                                    catch (Exception e)
                                                    {
                                                        Log.Warning(e);
                                                    }

                                                    try
                                                    {
                                                        unicorn.Delete(order).Execute();
                                                    }
                                                    catch (Exception e)
                                                    {
                                                        Log.Warning(e);
                                                    }

                                                    Log.Info("Deleted bestellung without bestellpos for enabling reimport.");
                                                }
                                            }
                                            else
                                            {
                                                // No wawi order exists under either id, so only the
                                                // local record is deleted to allow a reimport. The
                                                // log text is the same as in the empty-positions
                                                // case, so the log does not tell the two cases
                                                // apart.
                                                try
                                                {
                                                    unicorn.Delete(order).Execute();
                                                }
                                                catch (Exception e)
                                                {
                                                    Log.Warning(e);
                                                }

                                                Log.Info("Deleted bestellung without bestellpos for enabling reimport.");
                                            }
                                        }
                                }
                                catch (Exception e)
                                {
                                    Log.Warning(e);
                                }

                                try
                               {
                                    Log.Info("Update merged orders");
                                    // After pruning, the stored wawi ids of merged orders in
                                    // unicorn are updated; a failure is logged and does not stop
                                    // the pass.
                                    TBestellungAlt.UpdateWawiIdOfMergedOrders(unicorn);
                                }
                                catch (Exception e)
                                {
                                    Log.Warning(e);
                                }

                                // count becomes the return value. The success callbacks raise it,
                                // and so do the DontSendStorno path and each marketplace
                                // cancellation, while the already-set branches of the error
                                // callbacks never raise it.
                                int count = 0;
                                    //Bezahlt
                                var bezahlt = jtl.GetBezahlt(wawi, unicorn);
                                Log.ReleaseVerbose("Got {0} paid Bestellungen from marketplace", bezahlt.Count);
                                SetJob($"Got {bezahlt.Count} paid Bestellungen from marketplace for shop {marketplace.Shop}");
                                foreach (var order in bezahlt)
                                {
                                    // Called before every marketplace or wawi call in each loop to
                                    // throttle CPU use.
                                    ProcessUtilsSettings.CheckAndThrottleCPU();
                                    marketplace.SettBezahlt(
                                        order,
                                        (ignore) =>
                                        {
                                            // On success the order is counted, marked paid in
                                            // unicorn and logged in the wawi order log with tag 1;
                                            // a failure of these writes is only logged and the
                                            // count stays raised.
                                            count++;
                                            try
                                            {
                                                UBestellung.SetPaid(unicorn, marketplace.Shop, order.Bestellung, true);
                                                TLog.OrderSetPaid(wawi, order.Bestellung, "[task::setPaid(wa->mp), 1]");
                                            }
                                            catch (Exception e)
                                            {
                                                Log.Warning(e.Message);
                                            }
                                        },
                                        errors =>
                                        {
                                            // An error saying the state is already set or the
                                            // order is already paid is treated as done: the order
                                            // is marked paid and logged with tag 2, but count is
                                            // not raised. Any other error leaves the local paid
                                            // flag untouched and is logged with the error list.
                                            if (errors.Any(error =>
                                                    error.Code == ItemError.Bestellungen.OrderStateAlreadySet.Code) ||
                                                errors.Any(error =>
                                                    error.Code == ItemError.Bestellungen.OrderAlreadyPaid.Code))
                                            {
                                                UBestellung.SetPaid(unicorn, marketplace.Shop, order.Bestellung, true);
                                                TLog.OrderSetPaid(wawi, order.Bestellung, "[task::setPaid(wa->mp), 2]");
                                            }
                                            else
                                                Log.Warning("Could not set {0} Paid: {1}",
                                                    order.Bestellung, errors.AsString());
                                        }
                                    );
                                }

                                Log.ReleaseVerbose("Finished {0} paid Bestellungen from marketplace", bezahlt.Count);
                                SetJob($"Finished {bezahlt.Count} paid Bestellungen from marketplace for shop {marketplace.Shop}");
                                CheckForInterruptFlag();
                                //StornoZahlung
                                var days = (int) shopSettings.BestellungZeitraum;
                                if (days > 92) days = 92;
                                var stornos = jtl.GetStorno(wawi, unicorn, days);
                                Log.ReleaseVerbose("Got {0} canceled Bestellungen from wawi", stornos.Count);
                                SetJob($"Got {stornos.Count} canceled Bestellungen from wawi for shop {marketplace.Shop}");
                                foreach (var storno in stornos)
                                {
                                    ProcessUtilsSettings.CheckAndThrottleCPU();
                                    // With DontSendStorno the marketplace is not contacted: the
                                    // order is only marked canceled locally and counted, and the
                                    // count rises even if that save then fails, since it is raised
                                    // first.
                                    if (shopSettings.DontSendStorno)
                                    {
                                        try
                                        {
                                            count++;
                                            UBestellung.SetCanceled(unicorn, marketplace.Shop, storno.Bestellung, true);
                                        }
                                        catch (Exception e)
                                        {
                                            Log.Warning(e.Message);
                                        }
                                    }
                                    else
                                    {
                                        // Otherwise the cancellation is sent to the marketplace;
                                        // success marks the order canceled locally and counts it.
                                        marketplace.SettStorno(
                                            storno,
                                            (ignore) =>
                                            {
                                                count++;
                                                try
                                                {
                                                    UBestellung.SetCanceled(unicorn, marketplace.Shop,
                                                        storno.Bestellung, true);
                                                }
                                                catch (Exception e)
                                                {
                                                    Log.Warning(e.Message);
                                                }
                                            },
                                            errors =>
                                            {
                                                // Already cancelled or state already set is accepted
                                                // as done and only marked canceled locally, without
                                                // raising count.
                                                if (errors.Any(error =>
                                                        error.Code == ItemError.Bestellungen.OrderAlreadyCancelled
                                                            .Code) ||
                                                    errors.Any(error =>
                                                        error.Code == ItemError.Bestellungen.OrderStateAlreadySet
                                                            .Code))
                                                {
                                                    UBestellung.SetCanceled(unicorn, marketplace.Shop,
                                                        storno.Bestellung, true);
                                                }
                                                else
                                                {
                                                    // Any other error triggers a single retry that
                                                    // rebuilds the article list from the local order
                                                    // record before resending.
                                                    Log.Warning(
                                                        "Could not set {0} Storno: {1} - now TRY AGAIN with shopArtIds from database",
                                                        storno.Bestellung, errors.AsString());
                                                    // try again with full article info from UBestellung (mag correct some jtl behaviour)
                                                    try
                                                    {
                                                        // The local order is looked up by shop and
                                                        // marketplace order id; with no match or no stored
                                                        // article ids the retry is skipped and only the
                                                        // warning above remains.
                                                        var order = unicorn.Select<UBestellung>()
                                                            .Where(UBestellung.Columns.Shop, marketplace.Shop!.Id)
                                                            .Where(UBestellung.Columns.MarketplaceOrderId,
                                                                storno.Bestellung.ShopId)
                                                            .ExecuteFirst();
                                                        if (order != null &&
                                                            order.ShopArtIds != null &&
                                                            order.ShopArtIds.Count > 0)
                                                        {
                                                            // This overwrites the article list of the storno
                                                            // object itself: stored ids A and B become two
                                                            // articles, A and B, with quantity 1 each, whatever
                                                            // the original quantities were.
                                                            storno.Bestellung.Artikel.Clear();
                                                            foreach (var shopArtId in order.ShopArtIds)
                                                            {
                                                                storno.Bestellung.Artikel.Add(
                                                                    new Artikel
                                                                        { ShopId = shopArtId, Menge = 1 });
                                                            }

                                                            // The retry uses the same success and already-done
                                                            // handling as the first attempt; a second failure is
                                                            // only logged, with no further attempt.
                                                            marketplace.SettStorno(
                                                                storno,
                                                                (ignoreInner) =>
                                                                {
                                                                    count++;
                                                                    try
                                                                    {
                                                                        UBestellung.SetCanceled(unicorn,
                                                                            marketplace.Shop,
                                                                            storno.Bestellung, true);
                                                                    }
                                                                    catch (Exception e)
                                                                    {
                                                                        Log.Warning(e.Message);
                                                                    }
                                                                },
                                                                errorsInner =>
                                                                {
                                                                    if (errorsInner.Any(error =>
                                                                            error.Code == ItemError.Bestellungen
                                                                                .OrderAlreadyCancelled.Code) ||
                                                                        errorsInner.Any(error =>
                                                                            error.Code == ItemError.Bestellungen
                                                                                .OrderStateAlreadySet.Code))
                                                                    {
                                                                        UBestellung.SetCanceled(unicorn,
                                                                            marketplace.Shop,
                                                                            storno.Bestellung, true);
                                                                    }
                                                                    else
                                                                        Log.Warning(
                                                                            "Could not set {0} Storno: {1}",
                                                                            storno.Bestellung,
                                                                            errorsInner.AsString());
                                                                }
                                                            );
                                                        }
                                                    }
                                                    catch (Exception e)
                                                    {
                                                        // An exception during the retry, such as from the
                                                        // lookup, is logged and the loop moves on to the
                                                        // next cancellation.
                                                        Log.Warning(e);
                                                    }
                                                }
                                            }
                                        );
                                    }
                                }

                                Log.ReleaseVerbose("Finished {0} canceled Bestellungen from wawi", stornos.Count);
                                SetJob($"Finished {stornos.Count} canceled Bestellungen from wawi for shop {marketplace.Shop}");
                                CheckForInterruptFlag();
                                //StornoMarktplatz
                                stornos = marketplace.GetStorno(days);
                                Log.ReleaseVerbose("Got {0} canceled Bestellungen from marketplace", stornos.Count);
                                SetJob($"Got {stornos.Count} canceled Bestellungen from marketplace for shop {marketplace.Shop}");
                                foreach (var storno in stornos)
                                {
                                    count++;
                                    ProcessUtilsSettings.CheckAndThrottleCPU();
                                    jtl.SetStorno(wawi, unicorn, storno, licenceKey, shopSettings, licenceMail);
                                }

                                Log.ReleaseVerbose("Finished {0} canceled Bestellungen from marketplace",
                                    stornos.Count);
                                SetJob($"Finished {stornos.Count} canceled Bestellungen from marketplace for shop {marketplace.Shop}");
                                CheckForInterruptFlag();

                                // Feedback runs only when it is enabled and the shop's
                                // FeedbackSettings hold at least one feedback text.
                                if (shopSettings.FeedbackEnabled)
                                {
                                    var feedbackSettings = shopSettings.FeedbackSettings.To<FeedbackSettings>();
                                    if (feedbackSettings != null && feedbackSettings.Keys.Count > 0)
                                    {
                                        var feedbacks = feedbackSettings.Keys;
                                        // With several texts the list is shuffled, so the texts
                                        // are handed out in random order.
                                        if (feedbackSettings.Keys.Count > 1) feedbacks.Shuffle();
                                        int i = 0;
                                        // UBestellung.GetFeedback supplies the local orders
                                        // waiting for feedback; a null list skips the phase
                                        // without log or job text.
                                        var list = UBestellung.GetFeedback(unicorn, marketplace.Shop);
                                        if (list != null)
                                        {
                                            Log.ReleaseVerbose("Got {0} Bestellungen waiting for feedback", list.Count);
                                            SetJob($"Got {list.Count} Bestellungen waiting for feedback for shop {marketplace.Shop}");
                                            foreach (var item in list)
                                            {
                                                // Orders with a known date older than one month are
                                                // skipped and keep waiting; orders without a date
                                                // are still processed.
                                                if (item.OrderDate != null && item.OrderDate < DateTime.Now.AddMonths(-1)) continue; //older than 1 month

                                                // The default text is used whenever picking from the
                                                // list throws; that exception is logged only at
                                                // verbose level.
                                                string feedback = "Vielen Dank für Ihren Einkauf.";
                                                ExceptionUtils.DoCatched(() =>
                                                {
                                                    feedback = feedbacks[i++];
                                                }, logLevel: Log.LogLevel.Verbose);
                                                // i restarts one position before the end of the
                                                // list: with three texts, positions 0 and 1 are
                                                // used, then i goes back to 0 and the list is
                                                // reshuffled; with a single text i resets after
                                                // every order.
                                                if (i >= feedbackSettings.Keys.Count - 1)
                                                {
                                                    i = 0;
                                                    if (feedbackSettings.Keys.Count > 1) feedbacks.Shuffle();
                                                }

                                                ProcessUtilsSettings.CheckAndThrottleCPU();
                                                // The marketplace gets only the customer's
                                                // marketplace number, empty when unknown, plus the
                                                // order ids and the article ids without quantities.
                                                var kunde = new Kunde {
                                                    MarktplatzKundennummer = item.KdNrMarketplace ?? string.Empty
                                                };
                                                var artikel = new List<Artikel>();
                                                if (item.ShopArtIds != null)
                                                    artikel.AddRange(item.ShopArtIds.Select(shopArtId => new Artikel {ShopId = shopArtId}));

                                                var bestellung = new Bestellung
                                                {
                                                    ShopId = item.MarketplaceOrderId,
                                                    WawiId = item.WawiOrderId,
                                                    Kunde = kunde,
                                                    Artikel = artikel
                                                };

                                                // Success marks feedback as given in unicorn and
                                                // counts it; state already set marks it without
                                                // counting, and any other error leaves the local
                                                // feedback flag untouched and is logged.
                                                marketplace.SettFeedback(
                                                    bestellung,
                                                    feedback,
                                                    (success) =>
                                                    {
                                                        count++;
                                                        UBestellung.SetFeedback(unicorn, marketplace.Shop,
                                                            bestellung, true);
                                                    },
                                                    errors =>
                                                    {
                                                        if (errors.Any(error =>
                                                            error.Code == ItemError.Bestellungen.OrderStateAlreadySet
                                                                .Code))
                                                        {
                                                            UBestellung.SetFeedback(unicorn, marketplace.Shop,
                                                                bestellung, true);
                                                        }
                                                        else
                                                            Log.Warning("Could not set feedback for {0}: {1}",
                                                                bestellung, errors.AsString());
                                                    }
                                                );
                                            }

                                            Log.ReleaseVerbose("Finished {0} Bestellungen waiting for feedback", list.Count);
                                            SetJob($"Finished {list.Count} Bestellungen waiting for feedback for shop {marketplace.Shop}");
                                        }
                                    }
                                }

                                // After a final interrupt check, Flush and then Finish are called
                                // on the marketplace; they are reached only when no uncaught
                                // exception has left the lambda earlier, and the count is
                                // returned.
                                CheckForInterruptFlag();
                                marketplace.Flush();
                                marketplace.Finish();
                                return count;
                            }, shopSettings.JtlAccess);
                    }, new UnicornLogin());
            }
            catch (ThreadAbortException)
            {
                // A thread abort is cancelled with ResetAbort so the thread keeps running, and the
                // pass reports 0; any other exception leaves DoWork to its caller.
                Thread.ResetAbort();
                return 0;
            }
        }
    }
}
