/*
 * Processes the Wawi queue's pending deletions for every shop and turns them into sync actions.
 * For each active shop it reads queued article deletions, but only if SyncArtikel is set, and
 * queued category deletions, but only if SyncKategorien is set. Each phase uses its own Wawi
 * connection and its own marketplace connector. Article deletions schedule a Mod for the article,
 * or for the variant and its parent. Category deletions in shop mode schedule a Mod for every
 * known article under the category tree. Each handled queue entry is then removed and counted.
 * Errors are caught per entry and per shop, so one failure does not stop the others.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Utils;
using Draderel.Marketplace;
using Draderel.Scheduler.Executor;
using Draderel.Wawi.JTL.NewTable;

namespace Draderel.Scheduler.Tasks
{
    public class TaskDetectDeletions : Task
    {
        public TaskDetectDeletions()
        {
            ExceptionUtils.DoCatched(() =>
            {
                // Assigns the base member TaskIdentifierName at construction, wrapped in DoCatched
                // with Log.LogLevel.Error.
                TaskIdentifierName = "TaskDetectDeletions";
            }, false, Log.LogLevel.Error);
        }

        protected override int DoWork()
        {
            // Sums handled article and category queue entries across all shops and is the task's
            // return value.
            var count = 0;
            DatabaseConnector.DoWith(
                unicorn =>
                {
                    // The false argument is passed as is; each returned shop runs inside its own
                    // try, so an error is logged as a warning and the loop moves to the next shop.
                    var shops = UShop.GetShops(unicorn, false);

                    foreach (var shop in shops)
                    {
                        try
                        {
                            var ourShopSettings = ShopSettings.Load(unicorn, shop);
                            // An inactive shop is skipped completely, with neither its articles
                            // nor its categories touched.
                            if (!ourShopSettings.ShopAktiv)
                            {
                                continue;
                            }
                            if (ourShopSettings.SyncArtikel)
                            {
                                // The article phase and the category phase each open a separate
                                // Wawi connection with the shop's JtlAccess.
                                DatabaseConnector.DoWith(
                                    wawi =>
                                    {
                                        var ourMarketplace = MarketplaceConnectors.Create(shop);
                                        ourMarketplace.OnCreate();
                                        // Refreshing the count first lets the CheckAction calls
                                        // compare UploadedArticleCount with
                                        // MaxArticleOnMarketplace; for example, 500 uploaded with
                                        // a maximum of 500 passes true.
                                        ourMarketplace.CheckUploadedArticleCount();

                                        // If reading the deletions throws, this empty dictionary
                                        // remains and the article phase does nothing beyond the
                                        // warning. Only the keys are used later; the ActionValue
                                        // values are ignored.
                                        var artikelDeletions = new Dictionary<Artikel, ActionValue>();
                                        // Its WawiId is later wrapped in a TShop to remove each
                                        // entry from the queue.
                                        var shopWawi = new WawiShop(ourShopSettings.ShopInsteadOfTrigger);
                                        try
                                        {
                                            artikelDeletions = TQueue.GetArtikelDeletions(wawi, shopWawi);
                                        }
                                        catch (Exception e)
                                        {
                                            Log.Warning(e);
                                        }
                                        // Each entry has its own try, so a failure is logged and
                                        // the next entry is processed.
                                        foreach (var artikelDeletion in artikelDeletions)
                                        {
                                            try
                                            {
                                                var artikel = artikelDeletion.Key;

                                                // Plain articles, and every article when
                                                // ShopInsteadOfTrigger is not positive, are checked
                                                // directly; only variant children with a parent in
                                                // the shop mode go to the else branch. A deleted
                                                // article is scheduled for a Mod: the sync finds it
                                                // gone or inactive in the Wawi and deletes it.
                                                if (ourShopSettings.ShopInsteadOfTrigger <= 0 || !(artikel.Parent != null && artikel.IsVako))
                                                {
                                                    UArtikel ourArtikel = null;
                                                    try
                                                    {
                                                        ourArtikel = UArtikel.GetOrCreate(unicorn, shop, artikel);
                                                    }
                                                    catch (Exception e)
                                                    {
                                                        Log.Error("Error on get or creating uArtikel #1, {0} for deleting artikel", shop);
                                                        Log.Error(e);
                                                    }
                                                    if (ourArtikel == null)
                                                    {
                                                        // A continue skips the queue removal and the count,
                                                        // so the entry is still queued and is read again on
                                                        // a later run.
                                                        continue;
                                                    }
                                                    try
                                                    {
                                                        // Because && binds tighter than ||, the marketplace
                                                        // test reads as grouped-attribute support, or
                                                        // variants-as-articles together with
                                                        // ForceEmulatedVakos. In this branch the long flag
                                                        // can only be true for a variant whose Parent is
                                                        // null, since children with a parent in shop mode go
                                                        // to the else branch.
                                                        UArtikel.CheckAction(unicorn, shop, artikel, ourMarketplace.UploadedArticleCount >= ourMarketplace.MaxArticleOnMarketplace, ActionValue.Mod, true, artikel.IsVako && ourShopSettings.ShopInsteadOfTrigger > 0 && (ourMarketplace.Supports(Features.VariantsWithGroupedAttribute) || ourMarketplace.Supports(Features.VariantsAsArticles) && ourShopSettings.ForceEmulatedVakos) && !ourMarketplace.Supports(Features.VariantsAsOptions), true, ourArtikel, "TaskDetectDeletions");
                                                    }
                                                    catch (Exception e)
                                                    {
                                                        Log.Error("Error on check Action for uArtikel #1, {0} for deleting artikel", shop);
                                                        Log.Error(e);
                                                    }
                                                }
                                                else
                                                {
                                                    var checkedAsArticle = false;
                                                    // On this path ShopInsteadOfTrigger is positive and
                                                    // the article is a variant child with a parent, so
                                                    // this test always holds; the nested tests decide
                                                    // whether the child is handled as its own article.
                                                    if (artikel.IsVako && ourShopSettings.ShopInsteadOfTrigger > 0)
                                                    {
                                                        if (ourMarketplace.Supports(Features.VariantsWithGroupedAttribute) || ourMarketplace.Supports(Features.VariantsAsArticles) && ourShopSettings.ForceEmulatedVakos)
                                                        {
                                                            if (!ourMarketplace.Supports(Features.VariantsAsOptions))
                                                            {
                                                                UArtikel ourArtikel = null;
                                                                try
                                                                {
                                                                    ourArtikel = UArtikel.GetOrCreate(unicorn, shop, artikel);
                                                                }
                                                                catch (Exception e)
                                                                {
                                                                    Log.Error("Error on get or creating uArtikel #2, {0} for deleting artikel", shop);
                                                                    Log.Error(e);
                                                                }
                                                                if (ourArtikel == null)
                                                                {
                                                                    continue;
                                                                }
                                                                try
                                                                {
                                                                    // The long flag is true here because the enclosing
                                                                    // tests already established each of its parts.
                                                                    UArtikel.CheckAction(unicorn, shop, artikel, ourMarketplace.UploadedArticleCount >= ourMarketplace.MaxArticleOnMarketplace, ActionValue.Mod, true, artikel.IsVako && ourShopSettings.ShopInsteadOfTrigger > 0 && (ourMarketplace.Supports(Features.VariantsWithGroupedAttribute) || ourMarketplace.Supports(Features.VariantsAsArticles) && ourShopSettings.ForceEmulatedVakos) && !ourMarketplace.Supports(Features.VariantsAsOptions), true, ourArtikel, "TaskDetectDeletions");
                                                                }
                                                                catch (Exception e)
                                                                {
                                                                    Log.Error("Error on check Action for uArtikel #2, {0} for deleting artikel", shop);
                                                                    Log.Error(e);
                                                                }
                                                                // Set even if the CheckAction call above failed, so
                                                                // a failure there does not fall through to the
                                                                // variant path.
                                                                checkedAsArticle = true;
                                                            }
                                                        }
                                                    }
                                                    // Otherwise the child is treated as a variant of its
                                                    // parent: the variant is updated and the parent gets
                                                    // a Mod.
                                                    if (!checkedAsArticle)
                                                    {
                                                        VakoArtikel vako = null;
                                                        try
                                                        {
                                                            // The child's WawiId is copied onto the VakoArtikel
                                                            // built from its parent; InheritAttributeToParent is
                                                            // passed to that constructor.
                                                            vako = artikel.Parent != null ? new VakoArtikel(artikel.Parent, ourShopSettings.InheritAttributeToParent) : new VakoArtikel();
                                                            vako.WawiId = artikel.WawiId;
                                                        }
                                                        catch (Exception e)
                                                        {
                                                            Log.Error("Error on creating vako Artikel for {0} deleting artikel", shop);
                                                            Log.Error(e);
                                                        }
                                                        if (vako == null)
                                                        {
                                                            // As above, a continue leaves the entry in the queue
                                                            // and uncounted.
                                                            continue;
                                                        }
                                                        try
                                                        {
                                                            // A failure here is logged, and the parent step
                                                            // below still runs.
                                                            UVariant.CheckAction(unicorn, shop, vako, ActionValue.Mod);
                                                        }
                                                        catch (Exception e)
                                                        {
                                                            Log.Error("Error on check Action for uVariant, {0} for deleting artikel", shop);
                                                            Log.Error(e);
                                                        }
                                                        try
                                                        {
                                                            if (artikel.Parent != null)
                                                            {
                                                                UArtikel ourArtikel = null;
                                                                try
                                                                {
                                                                    // If the parent cannot be fetched or created, the
                                                                    // parent Mod is skipped, but the queue entry is
                                                                    // still removed.
                                                                    ourArtikel = UArtikel.GetOrCreate(unicorn, shop, artikel.Parent);
                                                                }
                                                                catch (Exception e)
                                                                {
                                                                    Log.Error("Error on get or creating uArtikel for parent, {0} for deleting artikel", shop);
                                                                    Log.Error(e);
                                                                }
                                                                if (ourArtikel != null)
                                                                {
                                                                    try
                                                                    {
                                                                        // The argument after ActionValue.Mod is
                                                                        // ShopInsteadOfTrigger > 0 rather than true; on this
                                                                        // path that is true as well.
                                                                        UArtikel.CheckAction(unicorn, shop, artikel.Parent, ourMarketplace.UploadedArticleCount >=
                                                                                                                         ourMarketplace.MaxArticleOnMarketplace, ActionValue.Mod, ourShopSettings.ShopInsteadOfTrigger > 0,
                                                                            artikel.IsVako && ourShopSettings.ShopInsteadOfTrigger > 0 && (ourMarketplace.Supports(Features.VariantsWithGroupedAttribute) || ourMarketplace.Supports(Features.VariantsAsArticles) && ourShopSettings.ForceEmulatedVakos) && !ourMarketplace.Supports(Features.VariantsAsOptions), true, ourArtikel, "TaskDetectDeletions");
                                                                    }
                                                                    catch (Exception e)
                                                                    {
                                                                        Log.Error("Error on check Action for uArtikel for parent, {0} for deleting artikel", shop);
                                                                        Log.Error(e);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        catch (Exception e)
                                                        {
                                                            Log.Warning(e);
                                                        }
                                                    }
                                                }

                                                try
                                                {
                                                    // Removal runs after the action calls even when they
                                                    // failed, since each of those failures is caught
                                                    // above; only the continue paths skip it.
                                                    TQueue.DeleteArtikel(wawi, new TShop {Id = shopWawi.WawiId}, artikel);
                                                }
                                                catch (Exception e)
                                                {
                                                    Log.Error("Error on deleting artikel from tqueue ({0})", shop);
                                                    Log.Error(e);
                                                }
                                                // Counted even if the removal threw, because that
                                                // exception is caught just above.
                                                ++count;
                                            }
                                            catch (Exception e)
                                            {
                                                Log.Error("Could not check {0} for deleting artikel", shop);
                                                Log.Error(e);
                                            }
                                        }
                                    }, ourShopSettings.JtlAccess);
                            }
                            // Runs independently of SyncArtikel, with its own connection and
                            // marketplace connector.
                            if (ourShopSettings.SyncKategorien)
                            {
                                DatabaseConnector.DoWith(
                                    wawi =>
                                    {
                                        var ourMarketplace = MarketplaceConnectors.Create(shop);
                                        ourMarketplace.OnCreate();
                                        ourMarketplace.CheckUploadedArticleCount();

                                        var kategorieDeletions = new Dictionary<Kategorie, ActionValue>();
                                        var shopWawi = new WawiShop(ourShopSettings.ShopInsteadOfTrigger);
                                        try
                                        {
                                            // On failure, the empty dictionary remains and no
                                            // category entries are processed for this shop.
                                            kategorieDeletions = TQueue.GetKategorieDeletions(wawi, shopWawi);
                                        }
                                        catch (Exception e)
                                        {
                                            Log.Warning(e);
                                        }
                                        foreach (var kategorieDeletion in kategorieDeletions)
                                        {
                                            try
                                            {
                                                var kategorie = kategorieDeletion.Key;

                                                // In the shop mode, every article in the deleted
                                                // category and its subcategories is queued for a
                                                // Mod so its category data is resent.
                                                if (ourShopSettings.ShopInsteadOfTrigger > 0)
                                                {
                                                    // The lambda passed to Visit receives each category
                                                    // kat from the tree and walks the articles that
                                                    // TKategorie.GetArtikel returns for it.
                                                    TKategorie.GetChildrenTree(wawi, unicorn, shop, kategorie, ourShopSettings).Visit(
                                                        kat =>
                                                        {
                                                            foreach (var artikel in TKategorie.GetArtikel(wawi, unicorn, shop, kat))
                                                            {
                                                                UArtikel uArtikel = null;
                                                                ExceptionUtils.DoCatched(
                                                                    () => uArtikel = UArtikel.GetFromWawiId(unicorn, shop, artikel), false, Log.LogLevel.Error);
                                                                // Only articles already known through GetFromWawiId
                                                                // are queued; if the lookup leaves uArtikel null,
                                                                // the article is skipped.
                                                                if (uArtikel == null)
                                                                {
                                                                    continue;
                                                                }
                                                                // Unlike the article path, the limit flag is fixed
                                                                // to false, the variant flag leaves out the
                                                                // ShopInsteadOfTrigger and VariantsAsOptions tests,
                                                                // and null is passed instead of a UArtikel. No local
                                                                // try surrounds this call.
                                                                UArtikel.CheckAction(unicorn, shop, artikel, false, ActionValue.Mod, true,
                                                                    artikel.IsVako && (ourMarketplace.Supports(Features.VariantsWithGroupedAttribute) || ourMarketplace.Supports(Features.VariantsAsArticles) && ourShopSettings.ForceEmulatedVakos), true, null, "TaskDetectDeletions (at kategorie changes)");
                                                            }
                                                        });
                                                }

                                                // Removal and counting happen only when nothing
                                                // above threw for this entry. Unlike the article
                                                // loop, a failed removal here is caught below and
                                                // not counted.
                                                TQueue.DeleteKategorie(wawi, new TShop {Id = shopWawi.WawiId}, kategorie);
                                                ++count;
                                            }
                                            catch (Exception e)
                                            {
                                                Log.Error("Could not check {0} for deleting kategorie", shop);
                                                Log.Error(e);
                                            }
                                        }
                                    }, ourShopSettings.JtlAccess);
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Warning(e);
                        }
                    }
                }, new UnicornLogin());
            // Returns 0 when no shop had pending deletions or when every read failed.
            return count;
        }
    }
}
