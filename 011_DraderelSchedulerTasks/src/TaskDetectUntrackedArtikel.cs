/*
 * The task compares products in the JTL Wawi database with each active shop's local records and
 * schedules marketplace actions for those that differ. With useShopInsteadOfTrigger set, each shop
 * that has a ShopInsteadOfTrigger id gets two passes: CheckUntracked reschedules Wawi products
 * that have no local product or variant, and CheckShops refreshes the local records of products
 * that still exist. Without the flag, Check runs for shops with SearchNewArtikel enabled and
 * splits the rows between instances by id and max. The check methods fill the TExistingArtikel
 * table with local ids before querying the views and clear it afterwards.
 */
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Settings.Access;
using Draderel.Common.Utils;
using Draderel.Marketplace;
using Draderel.Scheduler.Executor;
using Draderel.Wawi.JTL.NewTable;
using Draderel.Wawi.JTL.Table;
using TArtikelShop = Draderel.Wawi.JTL.NewTable.TArtikelShop;
using System;
using System.Linq;
using Draderel.Common.Database;
using Draderel.Common.Interface;

namespace Draderel.Scheduler.Tasks
{
   public class TaskDetectUntrackedArtikel : Task
    {
        /// <summary>
        /// This static lock is shared by every instance, so only one DoWork runs at a time in the
        /// process. Each check clears and refills TExistingArtikel, and two runs at once could
        /// overwrite each other's ids.
        /// </summary>
        private static object workerLock = new object();

        private readonly int id;
        private readonly int max;
        private bool useShopInsteadOfTrigger = false;

        public TaskDetectUntrackedArtikel(int id, int max, bool useShopInsteadOfTrigger)
        {
            this.id = id;
            this.max = max;
            this.useShopInsteadOfTrigger = useShopInsteadOfTrigger;
            ExceptionUtils.DoCatched(() =>
            {
                // For example, id 2, max 4 and a false flag give
                // "TaskDetectUntrackedArtikel.Id=2.Max=4.useShopInsteadOfTrigger=False".
                TaskIdentifierName = $"TaskDetectUntrackedArtikel.Id={id}.Max={max}.useShopInsteadOfTrigger=" + (useShopInsteadOfTrigger ? "True" : "False");
            }, logLevel: Log.LogLevel.Wtf);
        }

        protected override int DoWork()
        {
            lock (workerLock)
            {
                int count = 0;
                DatabaseConnector.DoWith((unicorn) =>
                {
                    // Shops are visited from the highest Id down. ToList takes the whole list
                    // before any shop is processed.
                    foreach (UShop uShop in UShop.GetActiveShops(unicorn).OrderByDescending(s => s.Id).ToList())
                    {
                        ShopSettings config = ShopSettings.Load(unicorn, uShop);
                        if (useShopInsteadOfTrigger)
                        {
                            // Only this branch checks config for null. The other branch reads
                            // SearchNewArtikel directly.
                            if (config != null && config.ShopInsteadOfTrigger > 0)
                            {
                                try
                                {
                                    // Each pass opens its own Wawi connection from the shop's
                                    // JTLAccess and sits in its own try block, so a failure in
                                    // pass #1 still lets pass #2 run. tempCount is logged after
                                    // DoWith returns.
                                    Log.Info("TaskDetectUntrackedArtikel #1 for shop {0} ({1}) on {2}", uShop.Name, uShop.Id, uShop.Marketplace); int tempCount = 0; DatabaseConnector.DoWith((wawi) =>
                                    {
                                        tempCount = CheckUntracked(wawi, new Common.Interface.WawiShop(config.ShopInsteadOfTrigger), unicorn, uShop, config);
                                        count += tempCount;
                                    }, JTLAccess.Load(unicorn, uShop)); Log.Info("#1: Found {0} not existing articles for shop {1} ({2}) on {3}", tempCount.ToString(), uShop.Name, uShop.Id, uShop.Marketplace);
                                }
                                catch (Exception e)
                                {
                                    Log.Error("Could not check {0} for deleted artikel", uShop); Log.Error(e);
                                }
                                try
                                {
                                    Log.Info("TaskDetectUntrackedArtikel #2 for shop {0} ({1}) on {2}", uShop.Name, uShop.Id, uShop.Marketplace); int tempCount = 0; DatabaseConnector.DoWith((wawi) =>
                                    {
                                        // The local product ids are read here and handed to
                                        // CheckShops, which loads them into TExistingArtikel.
                                        tempCount = CheckShops(wawi, unicorn, uShop, config, UArtikel.GetIds(unicorn, uShop));
                                        count += tempCount;
                                    }, JTLAccess.Load(unicorn, uShop)); Log.Info("#2: Found {0} still existing articles for shop {1} ({2}) on {3}", tempCount.ToString(), uShop.Name, uShop.Id, uShop.Marketplace);
                                }
                                catch (Exception e)
                                {
                                    Log.Error("Could not check {0} for deleted artikel", uShop); Log.Error(e);
                                }
                            }
                        }
                        else
                        {
                            if (config.SearchNewArtikel)
                            {
                                try
                                {
                                    Log.Info("TaskDetectUntrackedArtikel for shop {0} ({1}) on {2}", uShop.Name, uShop.Id, uShop.Marketplace); int tempCount = 0; DatabaseConnector.DoWith((wawi) =>
                                    {
                                        tempCount = Check(wawi, unicorn, uShop, UArtikel.GetIds(unicorn, uShop));
                                        count += tempCount;
                                    }, JTLAccess.Load(unicorn, uShop)); Log.Info("Found {0} untracked articles for shop {1} ({2}) on {3}", tempCount.ToString(), uShop.Name, uShop.Id, uShop.Marketplace);
                                }
                                catch (Exception e)
                                {
                                    Log.Error("Could not check {0} for missing artikel", uShop); Log.Error(e);
                                }
                            }
                            else
                                Log.Info("TaskDetectUntrackedArtikel: SearchNewArtikel is disabled for shop {0} ({1}) on {2}", uShop.Name, uShop.Id, uShop.Marketplace);
                        }
                    }
                }, new UnicornLogin());

                return count;
            }
        }

        /// <summary>
        /// A Wawi product counts only when neither a local product nor a local variant matches its
        /// Wawi id, and only then is it rescheduled for the shop. The inner try logs a failure on
        /// one product as a warning and moves on to the next. The outer try covers a failure of the
        /// query itself, and then the count reached so far is returned.
        /// </summary>
        private int CheckUntracked(DatabaseConnector wawi, Common.Interface.WawiShop wawiShop, DatabaseConnector unicorn, UShop shop, ShopSettings shopSettings)
        {
            int count = 0;
            try
            {
                foreach (var wawiArtikel in TArtikelShop.GetUntrackedArtikel(wawi, new Common.Interface.WawiShop(shopSettings.ShopInsteadOfTrigger)))
                    try
                    {
                        var uArtikel = UArtikel.GetFromWawiId(unicorn, shop, wawiArtikel);
                        var uVariant = UVariant.GetFromWawiId(unicorn, shop, wawiArtikel);
                        if (uArtikel == null && uVariant == null)
                        {
                            count++;
                            TArtikelShop.RescheduleShopSpecificArtikel(wawi, wawiShop, wawiArtikel);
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
            return count;
        }

        /// <summary>
        /// Returns the full row count of the view, including rows skipped below for having no
        /// positive Id or no local record.
        /// </summary>
        private int CheckShops(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, ShopSettings shopSettings, System.Collections.Generic.IEnumerable<long> artikelIds)
        {
            MarketplaceConnector marketplaceConnector = MarketplaceConnectors.Create(shop);
            marketplaceConnector.OnCreate();
            // The uploaded count is refreshed first because each CheckAction call below compares
            // it with the marketplace limit.
            marketplaceConnector.CheckUploadedArticleCount();

            // Clearing before the insert keeps ids left by an earlier aborted run out of the
            // table. Such a run would have stopped before its own clear at the end.
            TExistingArtikel.Clear(wawi);
            TExistingArtikel.Insert(wawi, artikelIds);

            var vNotExistingArtikel = wawi.Select<Wawi.JTL.Views.VExistingShopArtikel>().Where(Wawi.JTL.Views.VExistingShopArtikel.Columns.ShopID, shopSettings.ShopInsteadOfTrigger).Execute();
            Log.Info("Found {0} still existing article for shop {1}", vNotExistingArtikel.Count, shop.Id);
            foreach (var wawiObject in vNotExistingArtikel)
            {
                // Rows without a positive Wawi id are skipped, and so is any row that has no local
                // record.
                if (wawiObject.Id > 0)
                {
                    var artikel = new Common.Artikel() { WawiId = wawiObject.Id };
                    var uArtikel = UArtikel.GetFromWawiId(unicorn, shop, artikel);
                    if (uArtikel != null)
                    {
                        // LastCheck falls back to the current time when artikel.LastCheck is null.
                        UArtikel.Update(unicorn, shop, artikel, uA => uA.LastCheck = artikel.LastCheck ?? DateTime.Now, "TaskDetectUntrackedArtikel.Check()");
                        // The limit flag is true once the uploaded count reaches the maximum. For
                        // example, 500 uploaded with a maximum of 500 gives true.
                        UArtikel.CheckAction(unicorn, shop, artikel, marketplaceConnector.UploadedArticleCount >= marketplaceConnector.MaxArticleOnMarketplace, ActionValue.None, useShopInsteadOfTrigger: useShopInsteadOfTrigger, supportsVariantEmulation: false, allowErrorRemoving: true, uArtikel: uArtikel, caller: $"TaskDetectUntrackedArtikel.Check (at existing article)");
                    }
                }
            }

            TExistingArtikel.Clear(wawi);
            return vNotExistingArtikel.Count;
        }

        /// <summary>
        /// Check handles two sets of rows. Untracked Wawi products get CheckAction with Mod and no
        /// local record. Products that still exist get a local record, a refreshed LastCheck and,
        /// unless emulated, CheckAction with None. The return value is the sum of both row counts.
        /// </summary>
        private int Check(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, System.Collections.Generic.IEnumerable<long> artikelIds)
        {
            MarketplaceConnector marketplaceConnector = MarketplaceConnectors.Create(shop);
            marketplaceConnector.OnCreate();
            marketplaceConnector.CheckUploadedArticleCount();

            TExistingArtikel.Clear(wawi);
            TExistingArtikel.Insert(wawi, artikelIds);

            // Each instance takes only the rows whose Modulo value, taken modulo max, equals its
            // id. For example, with max 4 the instance with id 1 handles values 1, 5 and 9.
            var vNotExistingArtikel = wawi.Select<Wawi.JTL.Views.VNotExistingArtikel>().Where(Wawi.JTL.Views.VNotExistingArtikel.Columns.Modulo, " % " + max + " = ", id).Execute();
            Log.Info("Found {0} not existing article for shop {1}", vNotExistingArtikel.Count, shop.Id);
            Log.Info("Found {0} uploaded article for shop {1}", marketplaceConnector.UploadedArticleCount, shop.Id);
            foreach (var wawiObject in vNotExistingArtikel)
            {
                // When an untracked product is scheduled for an Add, the uploaded counter is
                // raised so later products in this loop see the limit approach.
                if (UArtikel.CheckAction(unicorn, shop, new Common.Artikel() { WawiId = wawiObject.Id }, marketplaceConnector.UploadedArticleCount >= marketplaceConnector.MaxArticleOnMarketplace, ActionValue.Mod, useShopInsteadOfTrigger: useShopInsteadOfTrigger, supportsVariantEmulation: false, allowErrorRemoving: true, uArtikel: null, caller: $"TaskDetectUntrackedArtikel.Check (at NOT existing article)") == ActionValue.Add)
                    marketplaceConnector.UploadedArticleCount++;
                // Once the limit is reached, a warning is logged for each remaining row.
                if (marketplaceConnector.UploadedArticleCount >= marketplaceConnector.MaxArticleOnMarketplace)
                    Log.Warning("Shop {0} has more uploaded article ({1}) than marketplace allows ({2})", shop, marketplaceConnector.UploadedArticleCount, marketplaceConnector.MaxArticleOnMarketplace);
            }

            var vExistingArtikel = wawi.Select<Wawi.JTL.Views.VExistingArtikel>().Where(Wawi.JTL.Views.VExistingArtikel.Columns.Modulo, " % " + max + " = ", id).Execute();
            Log.Info("Found {0} still existing article for shop {1}", vExistingArtikel.Count, shop.Id);
            foreach (var wawiObject in vExistingArtikel)
            {
                var artikel = new Common.Artikel() { WawiId = wawiObject.Id };
                // GetOrCreate makes sure a local record exists before it is updated. A record
                // marked Emulated skips the action check.
                var uArtikel = UArtikel.GetOrCreate(unicorn, shop, artikel);
                UArtikel.Update(unicorn, shop, artikel, uA => uA.LastCheck = artikel.LastCheck ?? DateTime.Now, "TaskDetectUntrackedArtikel.Check()");
                if (!uArtikel.Emulated)
                    UArtikel.CheckAction(unicorn, shop, artikel, marketplaceConnector.UploadedArticleCount >= marketplaceConnector.MaxArticleOnMarketplace, ActionValue.None, useShopInsteadOfTrigger: useShopInsteadOfTrigger, supportsVariantEmulation: false, allowErrorRemoving: true, uArtikel: uArtikel, caller: $"TaskDetectUntrackedArtikel.Check (at existing article)");
            }

            // This clear is reached only when nothing above throws.
            TExistingArtikel.Clear(wawi);
            return (vNotExistingArtikel.Count + vExistingArtikel.Count);
        }

        /// <summary>
        /// Equality depends only on id and ignores max and the mode flag. GetHashCode mixes the
        /// type name with id, so tasks that are equal always share a hash code.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = (obj as TaskDetectUntrackedArtikel);
            return other != null && other.id == this.id;
        }
        public override int GetHashCode()
        {
            return (this.GetType().Name + ":" + id).GetHashCode();
        }
    }
}
