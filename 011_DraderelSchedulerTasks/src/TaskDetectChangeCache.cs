/*
 * Reads pending change records from the wawi database and passes each changed article, category
 * and customer group to UArtikel.CheckAction for every affected shop. A running uploaded count per
 * shop is compared with the marketplace's article maximum along the way. DoWork opens one unicorn
 * connection. With UseShopInsteadOfTrigger set, it first walks each shop through that shop's own
 * change lists. It then groups active shops by JtlAccess and works through each group on one wawi
 * connection; there the trigger-based article and category views are read only when the setting is
 * off, while the customer-group pass runs in both modes. Processed ids are marked finished, or
 * deleted from VChangeCache, in batches of up to 100.
 */
using System;
using System.Collections.Generic;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Settings.Access;
using Draderel.Common.Utils;
using Draderel.Marketplace;
using Draderel.Scheduler.Executor;
using Draderel.Utils;
using Draderel.Wawi.JTL.NewTable;
using Draderel.Wawi.JTL.Views;
using Enums = Draderel.Common.Enums;

namespace Draderel.Scheduler.Tasks
{
    /// <summary>
    /// A scheduler task whose work depends on two flags fixed at construction. It returns the
    /// number of entry checks that finished without throwing.
    /// </summary>
    public class TaskDetectChangeCache : Task
    {
        /// <summary>
        /// When true, only the quick article lists are processed. The full article pass, both
        /// category passes and the customer-group pass are all skipped, as is the rescheduling of a
        /// shop that has no stored articles.
        /// </summary>
        public bool OnlyQuickChanges;
        /// <summary>
        /// Gates the category pass only in the shop-based branch. The trigger-based category pass
        /// does not read this flag.
        /// </summary>
        public bool KategorieChanges;

        public TaskDetectChangeCache(bool onlyQuickChanges, bool kategorieChanges)
        {
            OnlyQuickChanges = onlyQuickChanges;
            KategorieChanges = kategorieChanges;

            // The identifier encodes both flags. For example, onlyQuickChanges true and
            // kategorieChanges false give
            // "TaskIdentifierName.OnlyQuickChanges=True.KategorieChanges=False", so the two flags
            // together decide the name.
            ExceptionUtils.DoCatched(() => TaskIdentifierName = string.Format(
                "TaskIdentifierName.OnlyQuickChanges={0}.KategorieChanges={1}",
                OnlyQuickChanges ? "True" : "False", KategorieChanges ? "True" : "False"));

        }

        /// <summary>
        /// All work runs inside one unicorn connection, and the inner wawi connections are opened
        /// within it. The lambdas increment the local count directly, and that count is returned at
        /// the end.
        /// </summary>
        protected override int DoWork()
        {
            // Counts one for each article entry checked per shop, for each category and for each
            // customer group per shop, but only when the check completed without an exception.
            int count = 0;
            DatabaseConnector.DoWith(unicorn =>
            {
                var appSettings = SettingsConnector.LoadSettings(unicorn);

                // Called once per run in both modes, before the shop list is read and before any
                // article is checked.
                UArtikel.CheckSonderPreisDatum(unicorn);

                var shops = UShop.GetShops(unicorn);

                // Shop-based mode reads each shop's own change lists and marks ids finished.
                // Trigger-based mode reads shared views and deletes ids from VChangeCache in the
                // grouped loop further down.
                if (appSettings.UseShopInsteadOfTrigger)
                {
                    // The try covers everything for one shop, including loading settings and
                    // creating the marketplace, so a failing shop is logged and the loop moves on
                    // to the next.
                    foreach (var shop in shops)
                    {
                        try
                        {
                            var shopSettings = ShopSettings.Load(unicorn, shop);
                            var ids = new List<long>();
                            // Both dictionaries are created anew for each shop, so they hold at
                            // most this one shop. They are shared by the quick, full and category
                            // passes, so additions in an earlier pass count toward the limit in
                            // later ones.
                            var maxCounts = new Dictionary<UShop, long>();
                            var currentCounts = new Dictionary<UShop, long>();
                            // Used for GetQuick and for every SetFinish call. GetFull and the
                            // category list build their own WawiShop from the same
                            // ShopInsteadOfTrigger value.
                            var wawiShop = new WawiShop(shopSettings.ShopInsteadOfTrigger);

                            MarketplaceConnector marketplace = null;

                            // Article changes are handled only for shops that are active and have
                            // article sync enabled.
                            if (shopSettings.ShopAktiv && shopSettings.SyncArtikel)
                            {
                                // The connector is always null at this point. The check matters in
                                // the category block, which reuses a connector created here.
                                if (marketplace == null)
                                {
                                    // The connector is created, then OnCreate runs, then
                                    // CheckUploadedArticleCount, all before any maximum is read
                                    // from it.
                                    marketplace = MarketplaceConnectors.Create(shop);
                                    marketplace.OnCreate();
                                    marketplace.CheckUploadedArticleCount();
                                }

                                // The wawi connection uses this shop's own JtlAccess, so each shop
                                // may read from a different wawi database.
                                DatabaseConnector.DoWith(wawi =>
                                {
                                    // A shop with no stored articles has all its articles
                                    // rescheduled first. For example, a count of 0 triggers the
                                    // reschedule, while a count of 1 or more skips it. It is not
                                    // done when OnlyQuickChanges is set.
                                    if (!OnlyQuickChanges && UArtikel.GetCountAll(unicorn, shop) == 0)
                                        TArtikelShop.RescheduleShopAllArtikel(wawi, new WawiShop(shopSettings.ShopInsteadOfTrigger));

                                    if (shopSettings.RemoveShopFromFather)
                                    {
                                        try
                                        {
                                            // A failure here is logged as a warning and does not
                                            // stop the article passes.
                                            Draderel.Wawi.JTL.Procedures.Unicorn.RemoveShopFromFather(wawi, shopSettings.ShopInsteadOfTrigger);
                                        }
                                        catch (Exception ex)
                                        {
                                            Log.Warning(ex);
                                        }
                                    }


                                    // Starts empty, so if GetQuick throws, the loop does nothing
                                    // and only the empty final SetFinish runs.
                                    var items = new Dictionary<Artikel, ActionValue>();

                                    try
                                    {
                                        items = TArtikelShop.GetQuick(wawi, wawiShop);
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Warning(ex);
                                    }

                                    foreach (var item in items)
                                    {
                                        try
                                        {
                                            // The factory writes the marketplace maximum into
                                            // maxCounts itself and returns it. The first item
                                            // therefore asks the marketplace, and later items of
                                            // this shop read the cached value.
                                            var maxCount = maxCounts.GetOrCreateValue(shop, () =>
                                                {
                                                    try
                                                    {
                                                        maxCounts[shop] = marketplace.MaxArticleOnMarketplace;
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Log.Warning(ex);
                                                    }

                                                    return marketplace.MaxArticleOnMarketplace;
                                                });
                                            // The uploaded count is read from unicorn once per
                                            // shop. After that it is tracked in currentCounts as
                                            // Add results come back.
                                            var currentCount = currentCounts.GetOrCreateValue(shop, () => UArtikel.GetCountUploaded(unicorn, shop));

                                            // The limit flag is computed from the cached per-shop
                                            // counts rather than queried per article, so an
                                            // article added earlier in this run already counts
                                            // toward the limit. For example, with a maximum of 500
                                            // and 499 uploaded, the first item that returns Add
                                            // raises the count to 500, and every later item in
                                            // this run is checked with the limit flag set.
                                            if (UArtikel.CheckAction(unicorn, shop, item.Key, currentCount >= maxCount, item.Value, true, item.Key.IsVako && (marketplace.Supports(Enums.Features.VakosAsArticle) || marketplace.Supports(Enums.Features.EmulatedVako) && shopSettings.ForceEmulatedVakos), true, null, "TaskDetectChanges (at article changes (quick))") == ActionValue.Add)
                                            {
                                                try
                                                {
                                                    // Only an Add result raises the count. Mod, Del and
                                                    // any other result leave it unchanged.
                                                    currentCounts[shop] = currentCount + 1;
                                                }
                                                catch (Exception ex)
                                                {
                                                    Log.Warning(ex);
                                                }
                                            }

                                            // Skipped when CheckAction or the count lookups throw,
                                            // so count reflects only completed checks.
                                            count++;
                                        }
                                        catch (Exception ex)
                                        {
                                            // This catch covers the check only. The id is still
                                            // collected below in a separate try, so a failed
                                            // article is marked finished too.
                                            Log.Error("Could not check {0} for missing artikel", shop);
                                            Log.Error(ex);
                                        }

                                        try
                                        {
                                            // The duplicate check covers only the current batch.
                                            // An id seen before the last flush would be added
                                            // again. For example, 250 distinct ids flush at 100
                                            // and 200, and the final call below sends the
                                            // remaining 50.
                                            if (!ids.Contains(item.Key.WawiId))
                                            {
                                                ids.Add(item.Key.WawiId);
                                                if (ids.Count >= 100)
                                                {
                                                    TArtikelShop.SetFinish(wawi, ids, wawiShop);
                                                    ids = new List<long>();
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Log.Warning(ex);
                                        }
                                    }
                                    // Flushes whatever is left after the loop. The call is made
                                    // even when the list is empty.
                                    TArtikelShop.SetFinish(wawi, ids, wawiShop);


                                    // The full pass runs only without OnlyQuickChanges. It
                                    // continues with the same cached maximum and uploaded count as
                                    // the quick pass.
                                    if (!OnlyQuickChanges)
                                    {
                                        // A new batch list, since the quick pass has already
                                        // flushed its ids.
                                        ids = new List<long>();
                                        var fullItems = new Dictionary<Artikel, ActionValue>();

                                        try
                                        {
                                            // A failure leaves fullItems empty, so only the empty
                                            // final SetFinish below runs.
                                            fullItems = TArtikelShop.GetFull(wawi, new WawiShop(shopSettings.ShopInsteadOfTrigger));
                                        }
                                        catch (Exception ex)
                                        {
                                            Log.Warning(ex);
                                        }

                                        foreach (var item in fullItems)
                                        {
                                            try
                                            {
                                                var maxCount = maxCounts.GetOrCreateValue(shop, () =>
                                                {
                                                    try
                                                    {
                                                        maxCounts[shop] = marketplace.MaxArticleOnMarketplace;
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Log.Warning(ex);
                                                    }

                                                    return marketplace.MaxArticleOnMarketplace;
                                                });
                                                var currentCount = currentCounts.GetOrCreateValue(shop, () => UArtikel.GetCountUploaded(unicorn, shop));

                                                // The vako argument reads as IsVako &&
                                                // (VakosAsArticle || (EmulatedVako &&
                                                // ForceEmulatedVakos)), because && binds tighter
                                                // than ||. Compared with the quick pass, only the
                                                // eighth argument (false instead of true) and the
                                                // log label differ.
                                                if (UArtikel.CheckAction(unicorn, shop, item.Key, currentCount >= maxCount, item.Value, true, item.Key.IsVako && (marketplace.Supports(Enums.Features.VakosAsArticle) || marketplace.Supports(Enums.Features.EmulatedVako) && shopSettings.ForceEmulatedVakos), false, null, "TaskDetectChangeCache (at article changes (lazy))") == ActionValue.Add)
                                                {
                                                    try
                                                    {
                                                        currentCounts[shop] = currentCount + 1;
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Log.Warning(ex);
                                                    }
                                                }

                                                count++;
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.Error("Could not check {0} for missing artikel", shop);
                                                Log.Error(ex);
                                            }

                                            try
                                            {
                                                if (!ids.Contains(item.Key.WawiId))
                                                {
                                                    ids.Add(item.Key.WawiId);
                                                    if (ids.Count >= 100)
                                                    {
                                                        TArtikelShop.SetFinish(wawi, ids, wawiShop);
                                                        ids = new List<long>();
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.Warning(ex);
                                            }
                                        }
                                        // Flushes the remaining full-pass ids after the loop.
                                        TArtikelShop.SetFinish(wawi, ids, wawiShop);
                                    }
                                }, shopSettings.JtlAccess);
                            }
                            // Categories are handled only without OnlyQuickChanges, with
                            // KategorieChanges set, and for an active shop that has category sync
                            // enabled. This is independent of SyncArtikel.
                            if (!OnlyQuickChanges && KategorieChanges && shopSettings.ShopAktiv && shopSettings.SyncKategorien)
                            {
                                // If the article block did not run, because SyncArtikel is off,
                                // the connector is created here with the same three calls.
                                if (marketplace == null)
                                {
                                    marketplace = MarketplaceConnectors.Create(shop);
                                    marketplace.OnCreate();
                                    marketplace.CheckUploadedArticleCount();
                                }

                                DatabaseConnector.DoWith(wawi =>
                                {
                                    // Reuses the variable for category ids. Those are finished
                                    // through TKategorieShop, not TArtikelShop.
                                    ids = new List<long>();
                                    var items = new Dictionary<Kategorie, ActionValue>();

                                    try
                                    {
                                        // A failure here is logged as an error, not a warning, and
                                        // leaves the list empty.
                                        items = TKategorieShop.GetFull(wawi, new WawiShop(shopSettings.ShopInsteadOfTrigger));
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Error(ex);
                                    }

                                    foreach (var item in items)
                                    {
                                        try
                                        {
                                            var maxCount = maxCounts.GetOrCreateValue(shop, () =>
                                                {
                                                    try
                                                    {
                                                        maxCounts[shop] = marketplace.MaxArticleOnMarketplace;
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Log.Warning(ex);
                                                    }

                                                    return marketplace.MaxArticleOnMarketplace;
                                                });
                                            // The uploaded count is read once per changed
                                            // category. The visitor then updates this local copy
                                            // as articles are added.
                                            var currentCount = currentCounts.GetOrCreateValue(shop, () => UArtikel.GetCountUploaded(unicorn, shop));

                                            // Visits the changed category and its child tree as
                                            // built for this shop. Every article of each visited
                                            // node is rechecked.
                                            TKategorie.GetChildrenTree(wawi, unicorn, shop, item.Key, shopSettings)
                                                .Visit(kat =>
                                                    {
                                                        foreach (var artikel in TKategorie.GetArtikel(wawi, unicorn, shop, kat))
                                                        {
                                                            try
                                                            {
                                                                UArtikel uArtikel = null;
                                                                // Articles for which no UArtikel is obtained are
                                                                // skipped. Only articles already stored for this
                                                                // shop are rechecked.
                                                                ExceptionUtils.DoCatched(() => uArtikel = UArtikel.GetFromWawiId(unicorn, shop, artikel));

                                                                if (uArtikel != null)
                                                                {
                                                                    // A category change is a full Mod of each article.
                                                                    // No change kind is taken from the source list.
                                                                    if (UArtikel.CheckAction(unicorn, shop, artikel, currentCount >= maxCount, ActionValue.Mod, appSettings.UseShopInsteadOfTrigger, appSettings.UseShopInsteadOfTrigger && artikel.IsVako && (marketplace.Supports(Enums.Features.VakosAsArticle) || marketplace.Supports(Enums.Features.EmulatedVako) && shopSettings.ForceEmulatedVakos), true, null, "TaskDetectChangeCache (at kategorie changes)") == ActionValue.Add)
                                                                        currentCount++;
                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                Log.Warning(ex);
                                                            }
                                                        }
                                                        try
                                                        {
                                                            // The running count is written back after each
                                                            // visited node, so the next category and any later
                                                            // pass start from the updated value.
                                                            currentCounts[shop] = currentCount;
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            Log.Warning(ex);
                                                        }

                                                        return;
                                                    });
                                            // Counts one per changed category, however many
                                            // articles its tree held.
                                            count++;
                                        }
                                        catch (Exception ex)
                                        {
                                            Log.Error("Could not check {0} for missing artikel", shop);
                                            Log.Error(ex);
                                        }

                                        try
                                        {
                                            if (!ids.Contains(item.Key.WawiId))
                                            {
                                                ids.Add(item.Key.WawiId);
                                                if (ids.Count >= 100)
                                                {
                                                    // Category ids are finished in batches of 100
                                                    // through TKategorieShop.
                                                    TKategorieShop.SetFinish(wawi, ids, wawiShop);
                                                    ids = new List<long>();
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Log.Warning(ex);
                                        }
                                    }
                                    // Flushes the remaining category ids.
                                    TKategorieShop.SetFinish(wawi, ids, wawiShop);
                                }, shopSettings.JtlAccess);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Catches any failure for this shop, including settings, connector or
                            // connection errors, so the remaining shops still run.
                            Log.Warning(ex);
                        }
                    }
                }

                // Groups shops by JtlAccess so that each wawi database is read once, and each
                // change entry is then checked for every shop that uses it.
                var connectors = new Dictionary<JTLAccess, List<UShop>>();

                // This grouping runs in both modes. Only active shops with article sync enabled
                // are included.
                foreach (var shop in shops)
                {
                    var shopSettings = ShopSettings.Load(unicorn, shop);
                    if (shopSettings.ShopAktiv && shopSettings.SyncArtikel)
                    {
                        // A shop that is already in its access group is not added twice.
                        if (connectors.ContainsKey(shopSettings.JtlAccess))
                        {
                            if (!connectors[shopSettings.JtlAccess].Contains(shop))
                                connectors[shopSettings.JtlAccess].Add(shop);
                        }
                        else
                            connectors.Add(shopSettings.JtlAccess, shop);
                    }
                }

                // Each group gets its own wawi connection, opened with the group's JtlAccess.
                foreach (var pair in connectors)
                {
                    try
                    {
                        DatabaseConnector.DoWith(wawi =>
                        {
                            // Shared by every pass and every shop of this group, keyed by shop. An
                            // Add in the article pass therefore counts toward the limit in the
                            // category and customer-group passes.
                            var maxCounts = new Dictionary<UShop, long>();
                            var currentCounts = new Dictionary<UShop, long>();
                            var ids = new List<long>();

                            // In shop-based mode the trigger article and category views are
                            // skipped, and only the customer-group pass below runs for the group.
                            if (!appSettings.UseShopInsteadOfTrigger)
                            {
                                var items = new Dictionary<Artikel, ActionValue>();

                                try
                                {
                                    // A failure leaves items empty, so only the empty final Delete
                                    // below runs.
                                    items = VArtikelQuick.GetAll(wawi);
                                }
                                catch (Exception ex)
                                {
                                    Log.Warning(ex);
                                }

                                ids = new List<long>();
                                foreach (var item in items)
                                {
                                    // Each changed article is checked once for every shop in the
                                    // group.
                                    foreach (var shop in pair.Value)
                                    {
                                        try
                                        {
                                            var maxCount = maxCounts.GetOrCreateValue(shop, () =>
                                                {
                                                    // The connector is created only when this shop's
                                                    // maximum is not yet cached. Only OnCreate runs
                                                    // here, not CheckUploadedArticleCount.
                                                    MarketplaceConnector marketplace = MarketplaceConnectors.Create(shop);
                                                    marketplace.OnCreate();
                                                    try
                                                    {
                                                        maxCounts[shop] = marketplace.MaxArticleOnMarketplace;
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Log.Warning(ex);
                                                    }

                                                    return marketplace.MaxArticleOnMarketplace;
                                                });
                                            var currentCount = currentCounts.GetOrCreateValue(shop, () => UArtikel.GetCountUploaded(unicorn, shop));

                                            var artikel = item.Key;

                                            // Entries from the quick change view are always passed
                                            // as ModQuick, whatever action value the view returned.
                                            if (UArtikel.CheckAction(unicorn, shop, artikel, currentCount >= maxCount, ActionValue.ModQuick, false, false, true, null, "TaskDetectChangeCache (at article changes (quick))") == ActionValue.Add)
                                            {
                                                try
                                                {
                                                    currentCounts[shop] = currentCount + 1;
                                                }
                                                catch (Exception ex)
                                                {
                                                    Log.Warning(ex);
                                                }
                                            }

                                            count++;
                                        }
                                        catch (Exception ex)
                                        {
                                            Log.Error("Could not check {0} for missing artikel", shop);
                                            Log.Error(ex);
                                        }
                                    }
                                    // Batching happens once per entry, after all shops of the
                                    // group, so an entry is removed even if a check for one shop
                                    // threw.
                                    try
                                    {
                                        if (!ids.Contains(item.Key.WawiId))
                                        {
                                            ids.Add(item.Key.WawiId);
                                            if (ids.Count >= 100)
                                            {
                                                // Processed entries are removed from the change
                                                // cache in batches of 100.
                                                VChangeCache.Delete(wawi, ids);
                                                ids = new List<long>();
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Warning(ex);
                                    }
                                }
                                // Removes the remaining quick-pass ids, even if the list is empty.
                                VChangeCache.Delete(wawi, ids);

                                // The full article pass and the category pass run here only
                                // without OnlyQuickChanges.
                                if (!OnlyQuickChanges)
                                {
                                    ids = new List<long>();
                                    var fullItems = new Dictionary<Artikel, ActionValue>();

                                    try
                                    {
                                        // A failure leaves fullItems empty and skips straight to
                                        // the final Delete.
                                        fullItems = VArtikel.GetAll(wawi);
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Warning(ex);
                                    }

                                    foreach (var item in fullItems)
                                    {
                                        foreach (var shop in pair.Value)
                                        {
                                            try
                                            {
                                                var maxCount = maxCounts.GetOrCreateValue(shop, () =>
                                                    {
                                                        MarketplaceConnector marketplace = MarketplaceConnectors.Create(shop);
                                                        marketplace.OnCreate();
                                                        try
                                                        {
                                                            maxCounts[shop] = marketplace.MaxArticleOnMarketplace;
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            Log.Warning(ex);
                                                        }

                                                        return marketplace.MaxArticleOnMarketplace;
                                                    });
                                                var currentCount = currentCounts.GetOrCreateValue(shop, () => UArtikel.GetCountUploaded(unicorn, shop));

                                                var artikel = item.Key;

                                                // In the full pass the action value comes from the
                                                // view entry itself (the change cache's status, which
                                                // CheckAction reads as Mod, Del or ModQuick). The vako flag is always false
                                                // in this trigger path.
                                                if (UArtikel.CheckAction(unicorn, shop, artikel, currentCount >= maxCount, item.Value, false, false, false, null, "TaskDetectChangeCache (at article changes (lazy))") == ActionValue.Add)
                                                {
                                                    try
                                                    {
                                                        currentCounts[shop] = currentCount + 1;
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Log.Warning(ex);
                                                    }
                                                }

                                                count++;
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.Error("Could not check {0} for missing artikel", shop);
                                                Log.Error(ex);
                                            }
                                        }
                                        try
                                        {
                                            if (!ids.Contains(item.Key.WawiId))
                                            {
                                                ids.Add(item.Key.WawiId);
                                                if (ids.Count >= 100)
                                                {
                                                    VChangeCache.Delete(wawi, ids);
                                                    ids = new List<long>();
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Log.Warning(ex);
                                        }
                                    }
                                    // Removes the remaining full-pass ids before categories are
                                    // read.
                                    VChangeCache.Delete(wawi, ids);

                                    var kategorieItems = new Dictionary<Kategorie, ActionValue>();

                                    try
                                    {
                                        // A failure is logged as an error and leaves the category
                                        // list empty.
                                        kategorieItems = VKategorie.GetAll(wawi);
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Error(ex);
                                    }
                                    foreach (var item in kategorieItems)
                                    {
                                        foreach (var shop in pair.Value)
                                        {
                                            try
                                            {
                                                // Settings and a connector are loaded for each
                                                // changed category and each shop. OnCreate and
                                                // CheckUploadedArticleCount run every time.
                                                var shopSettings = ShopSettings.Load(unicorn, shop);

                                                MarketplaceConnector marketplace = MarketplaceConnectors.Create(shop);
                                                marketplace.OnCreate();
                                                marketplace.CheckUploadedArticleCount();

                                                // The maximum is often already cached from the
                                                // article passes. In that case the new connector is
                                                // used only for the vako feature checks.
                                                var maxCount = maxCounts.GetOrCreateValue(shop, () =>
                                                    {
                                                        try
                                                        {
                                                            maxCounts[shop] = marketplace.MaxArticleOnMarketplace;
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            Log.Warning(ex);
                                                        }

                                                        return marketplace.MaxArticleOnMarketplace;
                                                    });
                                                var currentCount = currentCounts.GetOrCreateValue(shop, () => UArtikel.GetCountUploaded(unicorn, shop));

                                                var kat = item.Key;

                                                // Every article of each node in the category tree is
                                                // rechecked as Mod. This pass does not check
                                                // KategorieChanges or SyncKategorien.
                                                TKategorie.GetChildrenTree(wawi, unicorn, shop, kat, shopSettings)
                                                        .Visit(part =>
                                                        {
                                                            foreach (var artikel in TKategorie.GetArtikel(wawi, unicorn, shop, part))
                                                            {
                                                                // Here UseShopInsteadOfTrigger is false, so both
                                                                // flags taken from it are false. Unlike the
                                                                // shop-based pass, articles are not looked up in
                                                                // unicorn first, and there is no try around each
                                                                // article.
                                                                if (UArtikel.CheckAction(unicorn, shop, artikel, currentCount >= maxCount, ActionValue.Mod, appSettings.UseShopInsteadOfTrigger, appSettings.UseShopInsteadOfTrigger && artikel.IsVako && (marketplace.Supports(Enums.Features.VakosAsArticle) || marketplace.Supports(Enums.Features.EmulatedVako) && shopSettings.ForceEmulatedVakos), true, null, "TaskDetectChangeCache (at kategorie changes)") == ActionValue.Add)
                                                                    currentCount++;
                                                            }
                                                            try
                                                            {
                                                                // The count is written back after each node, so it
                                                                // carries over to later categories and to the
                                                                // customer-group pass.
                                                                currentCounts[shop] = currentCount;
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                Log.Warning(ex);
                                                            }

                                                            return;
                                                        });

                                                // Counts one per category and shop.
                                                count++;
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.Error("Could not check {0} for missing artikel", shop);
                                                Log.Error(ex);
                                            }
                                        }
                                        try
                                        {
                                            // Category ids are removed from the same VChangeCache
                                            // as article ids.
                                            if (!ids.Contains(item.Key.WawiId))
                                            {
                                                ids.Add(item.Key.WawiId);
                                                if (ids.Count >= 100)
                                                {
                                                    VChangeCache.Delete(wawi, ids);
                                                    ids = new List<long>();
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            Log.Warning(ex);
                                        }
                                    }

                                    // Removes the remaining category ids.
                                    VChangeCache.Delete(wawi, ids);
                                }
                            }

                            ids = new List<long>();

                            // The customer-group pass runs in both modes whenever OnlyQuickChanges
                            // is false.
                            if (!OnlyQuickChanges)
                            {
                                ids = new List<long>();
                                var items = new Dictionary<Kundengruppe, ActionValue>();

                                try
                                {
                                    // A failure is logged as an error and leaves the list empty.
                                    items = VKundengruppe.GetAll(wawi);
                                }
                                catch (Exception ex)
                                {
                                    Log.Error(ex);
                                }

                                foreach (var item in items)
                                {
                                    foreach (var shop in pair.Value)
                                    {
                                        try
                                        {
                                            var shopSettings = ShopSettings.Load(unicorn, shop);

                                            // A connector is created for each customer group and
                                            // shop, even when that shop's price group does not
                                            // match.
                                            MarketplaceConnector marketplace = MarketplaceConnectors.Create(shop);
                                            marketplace.OnCreate();
                                            marketplace.CheckUploadedArticleCount();

                                            var maxCount = maxCounts.GetOrCreateValue(shop, () =>
                                                {
                                                    try
                                                    {
                                                        maxCounts[shop] = marketplace.MaxArticleOnMarketplace;
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Log.Warning(ex);
                                                    }

                                                    return marketplace.MaxArticleOnMarketplace;
                                                });
                                            var currentCount = currentCounts.GetOrCreateValue(shop, () => UArtikel.GetCountUploaded(unicorn, shop));

                                            var kat = item.Key;

                                            // Only a shop whose price customer group is the
                                            // changed group rechecks its articles. For example,
                                            // with PreisAusKundengruppe 3, a change to group 3
                                            // rechecks every stored article, while a change to
                                            // group 4 rechecks none but still counts.
                                            if (ShopSettings.Load(unicorn, shop).PreisAusKundengruppe == kat.WawiId)
                                            {
                                                // Walks every article stored in unicorn for this
                                                // shop, not just articles listed in a change view.
                                                UArtikel.ForAll(unicorn, shop, uArtikel =>
                                                {
                                                    var artikel = uArtikel.ToArtikel();
                                                    // The flags follow the mode. They are true only in
                                                    // shop-based mode, and then the vako feature checks
                                                    // apply.
                                                    if (UArtikel.CheckAction(unicorn, shop, artikel, currentCount >= maxCount, ActionValue.Mod, appSettings.UseShopInsteadOfTrigger, appSettings.UseShopInsteadOfTrigger && artikel.IsVako && (marketplace.Supports(Enums.Features.VakosAsArticle) || marketplace.Supports(Enums.Features.EmulatedVako) && shopSettings.ForceEmulatedVakos), true, null, "TaskDetectChangeCache (at kundengruppenchanges)") == ActionValue.Add)
                                                    {
                                                        try
                                                        {
                                                            // Updates the captured local and the shared
                                                            // dictionary together, so later shops and groups see
                                                            // the new value.
                                                            currentCount++;
                                                            currentCounts[shop] = currentCount;
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            Log.Warning(ex);
                                                        }
                                                    }
                                                });
                                            }
                                            // Counted for each shop, whether or not its price
                                            // group matched.
                                            count++;
                                        }
                                        catch (Exception ex)
                                        {
                                            // A failure for one shop is logged, and the next shop
                                            // of the group is still checked.
                                            Log.Error("Could not check {0} for Kundengruppe", shop);
                                            Log.Error(ex);
                                        }
                                    }
                                    try
                                    {
                                        // Customer group ids are removed from VChangeCache in
                                        // batches of 100, just like article and category ids.
                                        if (!ids.Contains(item.Key.WawiId))
                                        {
                                            ids.Add(item.Key.WawiId);
                                            if (ids.Count >= 100)
                                            {
                                                VChangeCache.Delete(wawi, ids);
                                                ids = new List<long>();
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Warning(ex);
                                    }
                                }
                                // Removes the remaining customer group ids.
                                VChangeCache.Delete(wawi, ids);
                            }
                        }, pair.Key);
                    }
                    catch (Exception ex)
                    {
                        // Logs any failure of this group, including one from opening its
                        // connection. Then the next group is processed.
                        Log.Error("Could not check {0} for missing artikel", pair.Key);
                        Log.Error(ex);
                    }
                }
            }, new UnicornLogin());
            // The total is the sum of completed checks across all shops, groups and passes of this
            // run.
            return count;
        }
    }
}
