/*
 * Fetches new orders from a marketplace and imports them into the JTL Wawi database, then confirms
 * or cancels them on the marketplace. DoWork opens a connection to the Unicorn settings database
 * and, inside it, one to the Wawi database. It then checks the Wawi version, waits while the Wawi
 * background worker is busy, and looks up the company's postcode and country for the import. Each
 * order goes through jtl.AddBestellung, whose success callback handles confirmation and
 * cancellation. SetJob records progress text at each step, and OnCreate and OnDestroy raise and
 * lower a shared active-sync counter in the application settings.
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
using Draderel.Common.Settings.Access;
using Draderel.Common.Utils;
using Draderel.Scheduler.Executor;
using Draderel.Wawi.JTL;
using Draderel.Wawi.JTL.NewTable;
using Draderel.Wawi.JTL.Table;
using THintergrundDienst = Draderel.Wawi.JTL.NewTable.THintergrundDienst;

namespace Draderel.Scheduler.Tasks
{
    public class TaskSyncBestellungGet : SyncTask
    {
        public TaskSyncBestellungGet (UShop shop, ShopSettings shopSettings) : base (shop, shopSettings)
        {
            // The identifier carries the shop id, so shop 7 gives TaskSyncBestellungGet.shop=7.
            ExceptionUtils.DoCatched(() => { TaskIdentifierName = string.Format("TaskSyncBestellungGet.shop={0}", shop.Id); }, false, Log.LogLevel.Transaction);
        }

        public TaskSyncBestellungGet(UShop shop, ShopSettings shopSettings, ModuloSplit split) :  base (shop, shopSettings, split)
        {
            // The split is appended to the identifier, so two split tasks for the same shop still
            // get distinct names.
            ExceptionUtils.DoCatched(() => { TaskIdentifierName = string.Format("TaskSyncBestellungGet.shop={0}.split={1}", shop.Id, split); }, false, Log.LogLevel.Transaction);
        }

        public override void OnCreate()
        {
            // The base setup runs before the counter is raised.
            base.OnCreate();
            DatabaseConnector.DoWith(unicorn =>
            {
                ApplicationSettings settings = SettingsConnector.LoadSettings(unicorn);
                // Raises the shared order-sync counter by one for this task. A stored value of 3
                // becomes 4, and a value at or below zero is reset to 1, so a drifted negative
                // count does not hide an active task.
                settings.OrderSyncActive = settings.OrderSyncActive <= 0 ? 1 : settings.OrderSyncActive+1;
                SettingsConnector.SaveSettings(unicorn, "Worker::TaskSyncBestellung", settings, false);
            }, new UnicornLogin());
        }

        public override void OnDestroy()
        {
            // Blocks the calling thread for five seconds before the counter is lowered.
            Thread.Sleep(5000);
            DatabaseConnector.DoWith(unicorn =>
            {
                ApplicationSettings settings = SettingsConnector.LoadSettings(unicorn);
                // Lowers the counter but never below zero: 3 becomes 2, and 0 or a negative value
                // becomes 0.
                settings.OrderSyncActive = settings.OrderSyncActive <= 0 ? 0 : settings.OrderSyncActive - 1;
                SettingsConnector.SaveSettings(unicorn, "Worker::TaskSyncBestellung", settings, false);
            }, new UnicornLogin());
        }

        /// <summary>
        /// Stores the current step text for this task type and shop. Any failure is only logged as
        /// a warning, so progress reporting never stops the sync itself.
        /// </summary>
        public void SetJob(string job)
        {
            try
            {
                UTask.SetJob(unicorn, marketplace.Shop, GetType(), null, 0, lastExecutor, job);
            }
            catch (Exception ex)
            {
                Log.Warning("Could not save task job {0} to database", job);
                Log.Warning(ex);
            }
        }

        /// <summary>
        /// Removes this task's job entry; like SetJob, a database error is logged and swallowed.
        /// </summary>
        public override void DeleteJob()
        {
            try
            {
                UTask.Delete(unicorn, marketplace.Shop, GetType(), null, 0);
            }
            catch (Exception ex)
            {
                Log.Warning("Could not delete task from database");
                Log.Warning(ex);
            }
        }

        /// <summary>
        /// Returns 0 when the marketplace pushes orders itself or the thread was aborted, -1 when
        /// the Wawi version check fails, and otherwise the number of orders fetched, whether or not
        /// each import succeeded.
        /// </summary>
        protected override int DoWork()
        {
            if (marketplace.Supports(Features.ImportPerPushnotification))
            {
                return 0;
            }
            try
            {
                SetJob(string.Format("Process TaskSyncBestellungGet for shop {0}", marketplace.Shop));
                Log.Method();
                CheckForInterruptFlag();
                // The licence key and mail are read once and reused for every order import and
                // cancellation below.
                string licenceKey = Licence.Lic.GetLicence(licence);
                string licenceMail = Licence.Lic.GetEMail(licence);
                // The inner Wawi connection uses the JtlAccess from the freshly loaded shop
                // settings, and its return value is passed out through both DoWith calls.
                return DatabaseConnector.DoWith(unicorn =>
                {
                    ShopSettings shopSettings = SettingsConnector.LoadSettings(unicorn, marketplace.Shop, false);
                    return DatabaseConnector.DoWith(wawi =>
                    {
                        if (!TVersion.CheckWawiVersion(unicorn, wawi))
                        {
                            return -1;
                        }
                        SetJob(string.Format("Check wawi worker state for shop {0}", marketplace.Shop));
                        if (THintergrundDienst.IsEnabled(wawi, marketplace.Shop))
                        {
                            // The wait is capped at 45 seconds and is polled in 2.5-second steps,
                            // so an interrupt is noticed quickly. For example, a reported wait of
                            // 120 seconds is cut to 45, giving about 18 sleeps.
                            int sec = TWorkerInfo.GetWaitTime(wawi);
                            if (sec > 0)
                            {
                                DateTime end = DateTime.Now.AddSeconds(sec);
                                if (end > DateTime.Now.AddSeconds(45))
                                {
                                    end = DateTime.Now.AddSeconds(45);
                                }
                                SetJob(string.Format("Wait till {1} for shop {0}", marketplace.Shop, end.ToString()));
                                while (DateTime.Now < end)
                                {
                                    Thread.Sleep(2500);
                                    CheckForInterruptFlag();
                                }
                            }
                        }

                        SetJob(string.Format("Check new order for shop {0}", marketplace.Shop));
                        // The order list is read once, and its Count is reused for the progress
                        // texts and the return value.
                        List<Bestellung> bestellungen = marketplace.Bestellungen;
                        SetJob(string.Format("Got {1} Bestellungen for shop {0}", marketplace.Shop, bestellungen.Count));
                        Log.ReleaseVerbose("Got {1} Bestellungen for shop {0}", marketplace.Shop, bestellungen.Count);
                        CheckForInterruptFlag();

                        // These defaults are kept when there is no JtlAccess, no company matches
                        // its name, or the lookup throws.
                        string plzFirma = "00000";
                        Land landFirma = Land.DE;
                        try
                        {
                            JTLAccess access = SettingsConnector.LoadSettings(unicorn, marketplace.Shop, false).JtlAccess;
                            if (access != null)
                            {
                                // Older Wawi schemas are read through the old TFirma table and
                                // newer ones through the new table. Only the new table offers an
                                // ISO country code as a second fallback before Germany.
                                if (TVersion.GetVersion(wawi, marketplace.Shop) < JtlConnector.MinVersion)
                                {
                                    Draderel.Wawi.JTL.Table.TFirma firma = wawi.Select<Draderel.Wawi.JTL.Table.TFirma>().Where(Draderel.Wawi.JTL.NewTable.TFirma.Columns.Name, access.Company).ExecuteFirst();
                                    if (firma != null)
                                    {
                                        plzFirma = firma.PLZ;
                                        landFirma = Land.GetLand(firma.Land) ?? Land.DE;
                                    }
                                }
                                else
                                {
                                    Draderel.Wawi.JTL.NewTable.TFirma firma = wawi.Select<Draderel.Wawi.JTL.NewTable.TFirma>().Where(Draderel.Wawi.JTL.NewTable.TFirma.Columns.Name, access.Company).ExecuteFirst();
                                    if (firma != null)
                                    {
                                        plzFirma = firma.PLZ;
                                        landFirma = Land.GetLand(firma.Land) ?? Land.GetLandFromIso(firma.LandISO) ?? Land.DE;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed company lookup is logged and the import goes on with the
                            // default postcode and country.
                            Log.Warning(ex);
                        }

                        foreach (Bestellung bestellung in bestellungen)
                        {
                            // Throttling is checked before each order, so a long order list cannot
                            // monopolise the CPU.
                            ProcessUtilsSettings.CheckAndThrottleCPU();
                            Sprache sprache = null;
                            // A language is passed only when the marketplace supports exactly one;
                            // with none or several, null is passed.
                            if (marketplace.SupportedLanguages.Count == 1)
                            {
                                sprache = marketplace.SupportedLanguages[0];
                            }
                            jtl.AddBestellung(wawi, unicorn, bestellung, licenceKey, plzFirma, landFirma, sprache, checkAddress =>
                            {
                                // Address validation errors are caught here, so a failed check
                                // does not abort the order import.
                                ExceptionUtils.DoCatched(() =>
                                {
                                    Addon.Adressvalidierung.AdressValidierer.Check(unicorn, jtl.Shop, checkAddress);
                                }, false, Log.LogLevel.Transaction);
                            }, onSuccess =>
                            {
                                try
                                {
                                    // Confirmation runs only inside the success callback, so an
                                    // order is never confirmed on the marketplace unless
                                    // AddBestellung reported success.
                                    if (marketplace.Supports(Features.OrderConfirmation))
                                    {
                                        // The schema version decides which stock view is queried
                                        // below.
                                        bool oldVersion = TVersion.GetVersion(wawi, marketplace.Shop) < JtlConnector.MinVersion;
                                        switch (marketplace.OrderBestätigungsMethode)
                                        {
                                            // Automatic mode confirms only if every article is
                                            // linked to a Wawi article (WawiId above zero) and has
                                            // no negative stock. For example, an order whose
                                            // second article has WawiId 0 stops at that article
                                            // and is not confirmed.
                                            case Marketplace.Enums.OrderBestätigung.CalriviaAuto:
                                                bool setConfirmation = true;
                                                foreach (Artikel artikel in bestellung.Artikel)
                                                {
                                                    if (artikel.WawiId <= 0)
                                                    {
                                                        setConfirmation = false;
                                                        break;
                                                    }
                                                    // Old schemas check stock for every article. New
                                                    // schemas check it only for articles that use stock
                                                    // keeping, so articles without stock tracking never
                                                    // block confirmation.
                                                    if (oldVersion)
                                                    {
                                                        if (Draderel.Wawi.JTL.Table.VLagerbestandEx.GetLagerbestand(wawi, artikel) < 0)
                                                        {
                                                            setConfirmation = false;
                                                            break;
                                                        }
                                                    }
                                                    else if (VStandardArtikel.UseLagerbestand(wawi, artikel))
                                                    {
                                                        if (Draderel.Wawi.JTL.NewTable.VLagerbestandEx.GetLagerbestand(wawi, artikel) < 0)
                                                        {
                                                            setConfirmation = false;
                                                            break;
                                                        }
                                                    }
                                                }
                                                if (setConfirmation)
                                                {
                                                    // The confirmation flag is stored in Unicorn only
                                                    // after the marketplace accepts it; a rejected
                                                    // confirmation is silently ignored.
                                                    marketplace.SettAuftragsbestätigung(new BestellVersandInfo(bestellung),
                                                        suc =>
                                                        {
                                                            ExceptionUtils.DoCatched(() =>
                                                            {
                                                                UBestellung.SetOrderConfirmation(unicorn, marketplace.Shop, bestellung, true);
                                                            }, false, Log.LogLevel.Transaction);
                                                        },
                                                        err => { });
                                                }
                                                else
                                                {
                                                    // nicht bestätigt
                                                    if (!shopSettings.AutoStornoOnStockout)
                                                    {
                                                        // Without automatic cancellation on stockout, this
                                                        // break leaves the switch, and the order stays
                                                        // unconfirmed and uncancelled.
                                                        break;
                                                    }

                                                    // The order is cancelled on the marketplace first,
                                                    // and the cancellation is written to the Wawi only
                                                    // from the callbacks.
                                                    Storno storno = new Storno(bestellung, StornoReason.NotActive);
                                                    marketplace.SettStorno(storno,
                                                        ignore =>
                                                        {
                                                            jtl.SetStorno(wawi, unicorn, storno, licenceKey, shopSettings, licenceMail);
                                                        },
                                                        errors =>
                                                        {
                                                            // If the marketplace reports the order as already
                                                            // cancelled or its state as already set, the Wawi is
                                                            // still updated, so both sides end up cancelled.
                                                            if (errors.Any(error => error.Code == ItemError.Bestellungen.OrderAlreadyCancelled.Code)
                                                            || errors.Any(error => error.Code == ItemError.Bestellungen.OrderStateAlreadySet.Code))
                                                            {
                                                                jtl.SetStorno(wawi, unicorn, storno, licenceKey, shopSettings, licenceMail);
                                                                return;
                                                            }

                                                            // Any other error leaves the Wawi order uncancelled
                                                            // and is only logged.
                                                            Log.Warning("Could not set {0} Storno: {1}", storno.Bestellung, errors.AsString());
                                                        });
                                                }
                                                break;
                                            case Marketplace.Enums.OrderBestätigung.CalriviaManual:
                                                // Manual mode confirms unconditionally, with the
                                                // same success-only Unicorn update as automatic
                                                // mode.
                                                marketplace.SettAuftragsbestätigung(new BestellVersandInfo(bestellung),
                                                    suc =>
                                                    {
                                                        ExceptionUtils.DoCatched(() =>
                                                        {
                                                            UBestellung.SetOrderConfirmation(unicorn, marketplace.Shop, bestellung, true);
                                                        }, false, Log.LogLevel.Transaction);
                                                    },
                                                    err => { });
                                                break;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Confirmation errors are logged here, so the cancellation
                                    // sync below still runs.
                                    Log.Warning(ex);
                                }

                                try
                                {
                                    // Orders that arrive already cancelled get their cancellation
                                    // written to the Wawi. Without a marketplace Storno, one with
                                    // reason Duplicate is created.
                                    if (bestellung.BestellStatus == Status.Storniert)
                                    {
                                        jtl.SetStorno(wawi, unicorn, bestellung.Storno ?? new Storno(bestellung, StornoReason.Duplicate), licenceKey, shopSettings, licenceMail);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.Warning(ex);
                                }
                            }, onError =>
                            {

                            });

                            // This check runs after AddBestellung for every order, whatever the
                            // outcome of the import, and marks picked-up orders as sent in
                            // Unicorn.
                            if (bestellung.BestellStatus == Status.Abgeholt)
                            {
                                UBestellung.SetSend(unicorn, marketplace.Shop, bestellung, true, true);
                            }
                        }

                        SetJob(string.Format("Finished {1} Bestellungen for shop {0}", marketplace.Shop, bestellungen.Count));
                        CheckForInterruptFlag();

                        // Flush and Finish are called once, after all orders are processed.
                        marketplace.Flush();
                        marketplace.Finish();
                        return bestellungen.Count;
                    }, shopSettings.JtlAccess);
                }, new UnicornLogin());
            }
            catch (ThreadAbortException)
            {
                // Resetting the abort lets the worker thread survive an abort request; the run
                // then reports 0 orders.
                Thread.ResetAbort();
                return 0;
            }
        }
    }
}
