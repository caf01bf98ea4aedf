/*
 * Drives the marketplace sync of single articles within the partial TaskSyncArtikel class, using
 * the shared fields syncType, marketplace, shop, shopSettings, applicationSettings, wawi and
 * unicorn. HandleArtikel is the per-article entry point: a QuickDelete sync deletes at once, and
 * any other sync fills in categories, a language list, variation details, addons and modifiers
 * before a validated article reaches Next. Next either records a variation parent as saved and
 * moves on to CheckRest, or adds, updates or quick-updates the article depending on syncType. The
 * image helpers filter, load and sort pictures and set PicturesLoaded so later calls skip the
 * work. The stock helpers rewrite stock values through a default for articles without a stock
 * policy and through staffel steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Web;
using Draderel.Addon;
using Draderel.Common;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Exceptions;
using Draderel.Common.Exchange;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Utils;
using Draderel.Marketplace;
using Draderel.Utils;
using Draderel.Wawi.JTL.NewTable;
using TArtikelBildContent = Draderel.Wawi.JTL.Table.TArtikelBildContent;

namespace Draderel.Scheduler.Tasks
{
    /// <summary>
    ///     Synchronizes the articles
    /// </summary>
    public partial class TaskSyncArtikel : TaskArtikel
    {
        /// <summary>
        ///     Callback for when an object could not be deleted
        /// </summary>
        private void CouldNotDelete(object obj, List<ItemError> errors)
        {
            Log.Warning("{0} Could not delete {1}: {2}", shop.Marketplace, obj, errors.AsString());
        }

        /// <summary>
        ///     Checks for deleted categories
        /// </summary>
        private void HandleRest()
        {
            // Category deletion is only checked on a full sync over all articles; a run restricted
            // by CustomArtikel sees only part of the data.
            if (CustomArtikel == null && syncType == SyncType.Full)
            {
                if (marketplace.Supports(Features.Kategorien))
                {
                    CheckDeletedKategorien(wawi);
                }
            }
        }

        /// <summary>
        ///     Handles article
        /// </summary>
        private void HandleArtikel(Artikel artikel, ActionValue action)
        {
            // A null article is only logged here and is not returned from, so the steps below
            // still run with it.
            if (artikel == null)
            {
                Log.Warning("Could not handle article, articleobject was null");
            }

            Log.Verbose("HandleArtikel({0})", artikel);
            SetJob(string.Format("HandleArtikel({0})", artikel));

            // QuickDelete skips all loading, validation and category work and goes straight to
            // Delete, then returns before the FilterInactive pipeline starts.
            if (syncType == SyncType.QuickDelete)
            {
                Log.ReleaseVerbose("HandleArtikel QuickDelete ({0})", artikel);
                SetJob(string.Format("HandleArtikel QuickDelete ({0})", artikel));
                if (artikel != null)
                {
                    Delete(artikel);
                }

                return;
            }

            try
            {
                // An article with no own categories takes its parent's assignments, but only when
                // the parent has a positive WawiId. Example: a child with an empty list and a
                // parent with WawiId 12 holding categories A and B ends with A and B. Any
                // exception here is logged as a warning and the sync continues.
                if (artikel.Kategorien == null || artikel.Kategorien.Count == 0)
                {
                    if (artikel.Parent != null && artikel.Parent.WawiId > 0)
                    {
                        artikel.Kategorien = artikel.Kategorien ?? new List<Kategorie>();
                        foreach (var assignment in artikel.Parent.Kategorien)
                        {
                            artikel.Kategorien.Add(assignment);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning(e);
            }
            // The first lambda receives the active article and the second argument,
            // HandleInactiveArtikel, is the callback for the other branch.
            FilterInactive<Artikel>(
                    artikel,
                    active =>
                    {
                        // The supported languages are copied into a new list so that removing
                        // disallowed ones does not change the marketplace's own list. Example:
                        // supported de, en, fr with fr disallowed gives de and en.
                        var supportedLanguages = new List<Sprache>();
                        try
                        {
                            foreach (var language in marketplace.SupportedLanguages)
                            {
                                supportedLanguages.Add(language);
                            }

                            try
                            {
                                foreach (var disallowed in shopSettings.DisallowedLanguages)
                                {
                                    if (supportedLanguages.Contains(disallowed))
                                    {
                                        supportedLanguages.Remove(disallowed);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                Log.Warning(e);
                                // On any failure the code falls back to the full, unfiltered
                                // marketplace list, so disallowed languages may then be included.
                                supportedLanguages = marketplace.SupportedLanguages;
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Warning(e);
                            supportedLanguages = marketplace.SupportedLanguages;
                        }

                        Log.Transaction("active => {0}", artikel);
                        SetJob(
                            $"{Shop.Marketplace}: Load VakoDetails for {active} on {action}");

                        // A fresh empty dictionary is passed on each call, and a null feature set
                        // from the marketplace becomes an empty list rather than failing.
                        TArtikel.LoadVakoDetails(
                            wawi,
                            unicorn,
                            shop,
                            supportedLanguages,
                            new Dictionary<long, Artikel>(),
                            active,
                            (marketplace.SupportedFeatures ?? new HashSet<Features>()).ToList(),
                            shopSettings,
                            marketplace.MaxPicturesOnMarketplace,
                            marketplace.SteuerRelevantesLand);

                        // Addons run before modifiers, each in its own try block, so an error in
                        // one is logged and does not stop the other or the validation that
                        // follows.
                        try
                        {
                            SetJob($"{Shop.Marketplace}: Apply Addons for {active} on {action}");
                            ApplyAddons(active, false);
                        }
                        catch (Exception e)
                        {
                            Log.Error(e);
                        }

                        try
                        {
                            SetJob($"{Shop.Marketplace}: Load Modifier for {active} on {action}");
                            ApplyModifier(active, false);
                        }
                        catch (Exception e)
                        {
                            Log.Error(e);
                        }

                        Assert<Artikel>(
                            unicorn,
                            artikel,
                            valid =>
                            {
                                Log.Transaction("valid => {0}", artikel);

                                // If ErrorsHandled returns false, the stored state is checked and
                                // set and the article goes no further in this run.
                                if (!ErrorsHandled(unicorn, shop, artikel))
                                {
                                    Log.Transaction("{0} has unhandled errors", artikel);
                                    UArtikel.CheckAndSetState(unicorn, Shop, artikel);
                                    return;
                                }

                                switch (syncType)
                                {
                                    case SyncType.Full:
                                    case SyncType.Action:
                                    case SyncType.Unassign:
                                    case SyncType.Filter:
                                    case SyncType.LazyAdd:
                                    case SyncType.LazyRest:
                                    case SyncType.QuickRestPrio:
                                    case SyncType.QuickRest:
                                        // When the marketplace supports categories and the article
                                        // has some, Next is deferred to the CountDownAction
                                        // callback after CheckKategorien; without categories, Next
                                        // is called directly. Sync types not listed in this switch
                                        // take no action here.
                                        if (marketplace.Supports(Features.Kategorien) && artikel.Kategorien.Count > 0)
                                        {
                                            CheckKategorien(
                                                artikel,
                                                new CountDownAction(
                                                    0,
                                                    () =>
                                                    {
                                                        Next(artikel, action);
                                                    }));
                                            break;
                                        }

                                        Next(artikel, action);
                                        break;
                                }
                            });
                    },

                    HandleInactiveArtikel);

            Log.Verbose("~HandleArtikel({0})", artikel);
        }

        /// <summary>
        ///     Loads all article images
        /// </summary>
        public void LoadArtikelBilder(Artikel artikel)
        {
            if (!artikel.PicturesLoaded)
            {
                try
                {
                    SetJob($"clear invalid pictures for Artikel: {artikel}");
                    // Keeps only images with a positive WawiId, but replaces the list only if at
                    // least one survives. Example: WawiIds 5, 0 and 7 become 5 and 7, while a list
                    // of only zeros is left unchanged.
                    var clearedBilderList = new List<ArtikelBild>();
                    artikel.ArtikelBilder.ForEach(
                        b =>
                        {
                            if (b.WawiId > 0)
                            {
                                clearedBilderList.Add(b);
                            }
                        });
                    if (clearedBilderList.Count > 0)
                    {
                        artikel.ArtikelBilder = clearedBilderList;
                    }
                }
                catch (InvalidOperationException)
                {
                }

                try
                {
                    // Applies the same filter to each variation's images; errors other than
                    // InvalidOperationException are logged per variation and do not stop the other
                    // variations.
                    artikel.VakoArtikel.ForEach(
                        vakoArtikel =>
                        {
                            try
                            {
                                SetJob($"clear invalid pictures for Artikel: {artikel} - VakoArtikel {vakoArtikel}");
                                var clearedBilderList = new List<ArtikelBild>();
                                vakoArtikel.ArtikelBilder.ForEach(
                                    b =>
                                    {
                                        if (b.WawiId > 0)
                                        {
                                            clearedBilderList.Add(b);
                                        }
                                    });
                                if (clearedBilderList.Count > 0)
                                {
                                    vakoArtikel.ArtikelBilder = clearedBilderList;
                                }
                            }
                            catch (InvalidOperationException)
                            {
                            }
                            catch (Exception e)
                            {
                                Log.Warning(e);
                            }
                        });
                }
                catch (InvalidOperationException)
                {
                }

                SetJob($"Load ArtikelBilder for Artikel: {artikel}");
                try
                {
                    ExceptionUtils.DoCatched(
                        () =>
                        {
                            artikel.ArtikelBilder.ForEach(
                                b =>
                                {
                                    // Each image is loaded in its own DoCatched call, so one
                                    // failing picture does not prevent loading the rest.
                                    ExceptionUtils.DoCatched(
                                        () =>
                                        {
                                            SetJob(
                                                $"Load ArtikelBild {b.WawiId} for Artikel: {artikel}");
                                            TArtikelBildContent.LoadImageData(
                                                wawi,
                                                Shop,
                                                b,
                                                marketplace.Supports(Features.SqLanguageImages),
                                                shopSettings.RemoveTransparency);
                                        },
                                        false);
                                });
                        },
                        false);
                }
                catch (InvalidOperationException)
                {
                }

                try
                {
                    ExceptionUtils.DoCatched(
                        () =>
                        {
                            artikel.VakoArtikel.ForEach(
                                vakoArtikel =>
                                {
                                    try
                                    {
                                        SetJob(
                                            $"Load ArtikelBilder for Artikel: {vakoArtikel} - VakoArtikel");
                                        vakoArtikel.ArtikelBilder.ForEach(
                                            b =>
                                            {
                                                ExceptionUtils.DoCatched(
                                                    () =>
                                                    {
                                                        SetJob(
                                                            $"Load ArtikelBild {b.WawiId} for Artikel: {artikel} - VakoArtikel: {vakoArtikel}");
                                                        TArtikelBildContent.LoadImageData(
                                                            wawi,
                                                            Shop,
                                                            b,
                                                            marketplace.Supports(Features.SqLanguageImages),
                                                            shopSettings.RemoveTransparency);
                                                    },
                                                    false);
                                            });
                                        // A variation is marked as loaded only when its image loop
                                        // completes without an escaping exception.
                                        vakoArtikel.PicturesLoaded = true;
                                    }
                                    catch (InvalidOperationException)
                                    {
                                    }
                                    catch (Exception e)
                                    {
                                        Log.Warning(e);
                                    }
                                });
                        },
                        false);
                }
                catch (InvalidOperationException)
                {
                }

                try
                {
                    if (applicationSettings.SortImages)
                    {
                        SetJob($"Sort ArtikelBilder for Artikel: {artikel}");
                        ExceptionUtils.DoCatched(
                            () =>
                            {
                                // The article's list is replaced by the sorted result, so the
                                // article then holds the list that SortImages returns.
                                artikel.ArtikelBilder = TArtikelBildContent.SortImages(
                                    wawi,
                                    Shop,
                                    shopSettings,
                                    artikel.ArtikelBilder,
                                    artikel);
                            },
                            false);
                    }
                }
                catch (InvalidOperationException)
                {
                }

                try
                {
                    if (applicationSettings.SortImages)
                    {
                        ExceptionUtils.DoCatched(
                            () =>
                            {
                                artikel.VakoArtikel.ForEach(
                                    vakoArtikel =>
                                    {
                                        try
                                        {
                                            SetJob(
                                                $"Sort ArtikelBilder for Artikel: {artikel} - VakoArtikel: {vakoArtikel}");
                                            var sorted = TArtikelBildContent.SortImages(
                                                wawi,
                                                Shop,
                                                shopSettings,
                                                vakoArtikel.ArtikelBilder,
                                                vakoArtikel);
                                            // For variations the existing list object is cleared
                                            // and refilled, so any other holder of that list
                                            // reference sees the sorted order.
                                            vakoArtikel.ArtikelBilder.Clear();
                                            vakoArtikel.ArtikelBilder.AddRange(sorted);
                                        }
                                        catch (InvalidOperationException)
                                        {
                                        }
                                    });
                            },
                            false);
                    }
                }
                catch (InvalidOperationException)
                {
                }

                try
                {
                    var description = template?.Allowed;
                }
                catch (Exception e)
                {
                    Log.Warning(e);
                }

                // Setting the flag last lets the guard at the top skip every stage on later calls
                // for the same article.
                artikel.PicturesLoaded = true;
            }
        }

        /// <summary>
        /// Loads and optionally sorts the images of a single variation, guarded by its own
        /// PicturesLoaded flag. The flag is set only when the load loop completes, and it is set
        /// before sorting, so a failed sort does not cause a reload.
        /// </summary>
        private void LoadVakoBilder(VakoArtikel vako)
        {
            if (!vako.PicturesLoaded)
            {
                SetJob($"Load VakoArtikelBilder for VakoArtikel: {vako}");
                try
                {
                    vako.ArtikelBilder.ForEach(
                        b =>
                        {
                            ExceptionUtils.DoCatched(
                                () =>
                                {
                                    SetJob(
                                        $"Load VakoArtikelBilder {b.WawiId} for VakoArtikel: {vako}");
                                    TArtikelBildContent.LoadImageData(
                                        wawi,
                                        Shop,
                                        b,
                                        marketplace.Supports(Features.SqLanguageImages),
                                        shopSettings.RemoveTransparency);
                                },
                                false);
                        });
                    vako.PicturesLoaded = true;
                }
                catch (Exception e)
                {
                    Log.Warning(e);
                }

                if (applicationSettings.SortImages)
                {
                    SetJob($"Sort VakoArtikelBilder for VakoArtikel: {vako}");
                    ExceptionUtils.DoCatched(
                        () =>
                        {
                            vako.ArtikelBilder = TArtikelBildContent.SortImages(
                                wawi,
                                Shop,
                                shopSettings,
                                vako.ArtikelBilder,
                                vako);
                        },
                        false);
                }
            }
        }

        /// <summary>
        /// Records a delete action for the inactive article in the unicorn store, then checks its
        /// categories. The boolean argument built below is true only for a variation parent when
        /// ShopInsteadOfTrigger is positive, the marketplace supports VariationChild or forced
        /// emulated variations, and the marketplace does not handle inactive articles itself.
        /// </summary>
        private void HandleInactiveArtikel(Artikel artikel)
        {
            Log.Transaction("inactive => {0}", artikel);
            SetJob($"inactive => {artikel}");
            UArtikel.CheckAction(
                unicorn,
                shop,
                artikel,
                false,
                ActionValue.Del,
                shopSettings.ShopInsteadOfTrigger > 0,
                artikel.IsVako && shopSettings.ShopInsteadOfTrigger > 0
                && (marketplace.Supports(Features.VariationChild) || (marketplace.Supports(Features.ManualEmulatedVakos)
                                                                      && shopSettings.ForceEmulatedVakos))
                && !marketplace.Supports(Features.MarketplaceHandlesInactive),
                true,
                null,
                "TaskSyncArtikel.HandleInactiveArtikel");

            CheckKategorien(
                artikel,
                new CountDownAction(
                    0,
                    () =>
                    {
                        // Inside the category callback, a variation parent on a marketplace with
                        // variation support that does not handle inactive articles itself is
                        // recorded as saved, and CheckRest then continues with the Del action.
                        if (artikel.IsVako)
                        {
                            if (marketplace.Supports(Features.VariationParent)
                                || marketplace.Supports(Features.VariationChild)
                                || (marketplace.Supports(Features.ManualEmulatedVakos)
                                    && shopSettings.ForceEmulatedVakos))
                            {
                                if (!marketplace.Supports(Features.MarketplaceHandlesInactive))
                                {
                                    Log.Transaction("Parent vako: artikel {0}", artikel);
                                    SetJob($"Parent vako: artikel {artikel}");
                                    UArtikel.Success(
                                        unicorn,
                                        marketplace.Shop,
                                        artikel,
                                        string.Empty,
                                        ActionValue.Save,
                                        true,
                                        "TaskSyncArtikel.HandleInactiveArtikel().CheckKategorien()");
                                    CheckRest(artikel, ActionValue.Del);
                                }
                            }
                        }
                    }));
        }

        private void Next(Artikel artikel, ActionValue action)
        {
            Log.Verbose("Next({0}){1}", artikel, artikel.IsVako ? "(IsVako)" : string.Empty);
            SetJob($"Next({artikel}){(artikel.IsVako ? "(IsVako)" : string.Empty)}");

            if (artikel.IsVako)
            {
                Log.Verbose("IsVako: {0}", artikel);
            }

            // The per-article function attribute novakochildlisting can switch off child listing
            // for this article alone. It is read only when present and non-empty, defaults to
            // false, and a parse failure is logged while the value stays false.
            var novakoChildListing = false;

            if (artikel.FunktionsAttribute != null
                && artikel.FunktionsAttribute.ContainsKey("novakochildlisting"))
            {
                try
                {
                    if (TextUtils.HasContent(artikel.FunktionsAttribute["novakochildlisting"]))
                    {
                        novakoChildListing = TextUtils.DecodeBool(
                            artikel.FunktionsAttribute["novakochildlisting"],
                            false);
                    }
                }
                catch (Exception e)
                {
                    Log.Warning(e);
                }
            }

            if (artikel.IsVako)
            {
                // This differs from HandleInactiveArtikel: here ForceEmulatedVakos excludes the
                // VariationChild and ManualEmulatedVakos path. Example: a marketplace with only
                // VariationChild and ForceEmulatedVakos on fails this test, so the parent goes
                // through the switch below like a normal article.
                if (marketplace.Supports(Features.VariationParent)
                    || ((marketplace.Supports(Features.VariationChild)
                         || marketplace.Supports(Features.ManualEmulatedVakos))
                        && !shopSettings.ForceEmulatedVakos))
                {
                    // A variation parent is only marked as saved and passed to CheckRest when
                    // neither the marketplace, the shop setting nor the article attribute turns
                    // off child listing; in every other case it falls through to the switch.
                    if (!marketplace.Supports(Features.MarketplaceHandlesInactive)
                        && !shopSettings.NoVakoChildListing
                        && !novakoChildListing)
                    {
                        Log.Transaction("Parent vako: artikel {0}", artikel);
                        UArtikel.Success(
                            unicorn,
                            marketplace.Shop,
                            artikel,
                            string.Empty,
                            ActionValue.Save,
                            true,
                            "TaskSyncArtikel.Next()");
                        CheckRest(artikel, action);
                        return;
                    }
                }
            }

            // Full and LazyAdd sync add the complete article, Action and LazyRest sync update it,
            // and Unassign, Filter and the quick syncs use the quick update. Each of these calls is
            // timed for the log.
            switch (syncType)
            {
                case SyncType.Full:
                case SyncType.LazyAdd:
                    var time = Profiler.Profile(
                        () =>
                        {
                            AddArtikel(artikel, action, true);
                        })
                        .TotalMilliseconds;

                    Log.Info("{0}: Added {1} in {2} ms", Shop.Marketplace, artikel, time);
                    SetJob($"{Shop.Marketplace}: Added {artikel} in {time} ms");
                    break;

                case SyncType.Action:
                case SyncType.LazyRest:
                    time = Profiler.Profile(
                        () =>
                        {
                            SetArtikel(artikel, action);
                        })
                        .TotalMilliseconds;

                    Log.Info("{0}: Updated {1} in {2} ms", Shop.Marketplace, artikel, time);
                    SetJob($"{Shop.Marketplace}: Updated {artikel} in {time} ms");
                    break;

                case SyncType.Unassign:
                case SyncType.Filter:
                case SyncType.QuickRestPrio:
                case SyncType.QuickRest:
                    time = Profiler.Profile(
                        () =>
                        {
                            SetArtikelQuick(artikel, action);
                        })
                        .TotalMilliseconds;

                    Log.Info("{0}: Quick Updated {1} in {2} ms", Shop.Marketplace, artikel, time);
                    SetJob($"{Shop.Marketplace}: Quick Updated {artikel} in {time} ms");
                    break;
            }
        }

        /// <summary>
        /// Stock counts as zero after rounding down, so 0.7 qualifies while -0.3 rounds down to -1
        /// and does not. Only an explicit false StockPolicy triggers the default. The check reads
        /// Lagerbestand but writes LagerbestandWawi.
        /// </summary>
        private void CheckNoStockPolicyDefaultStock(Artikel artikel)
        {
            if (artikel.StockPolicy == false
                && Math.Floor(artikel.Lagerbestand) == 0)
            {
                artikel.LagerbestandWawi = shopSettings.NoStockPolicyDefaultStock;
            }

            // Variations are visited only when their details have been loaded and the list is not
            // empty, and each one gets the same check through the overload below.
            if (artikel.VakoDetailsLoaded && artikel.VakoArtikel != null && artikel.VakoArtikel.Count > 0)
            {
                foreach (var vakoArtikel in artikel.VakoArtikel)
                {
                    CheckNoStockPolicyDefaultStock(vakoArtikel);
                }
            }
        }

        private void CheckNoStockPolicyDefaultStock(VakoArtikel vakoArtikel)
        {
            if (vakoArtikel.StockPolicy == false
                && Math.Floor(vakoArtikel.Lagerbestand) == 0)
            {
                vakoArtikel.LagerbestandWawi = shopSettings.NoStockPolicyDefaultStock;
            }
        }

        /// <summary>
        /// Returns null when staffeling is off, no steps exist, stock is not positive, or no step
        /// covers the stock. Otherwise it picks the step with the smallest UpTo that is at least
        /// the stock. Example: steps 5, 10 and 20 with a stock of 7 choose 10, while a stock of 25
        /// returns null. When two steps share the same UpTo, the first one found is kept.
        /// </summary>
        private BestandsstaffelungStep CalculateBestandsstaffelung(Artikel artikel)
        {
            if (!applicationSettings.BestandsstaffelungActive)
            {
                return null;
            }

            if (applicationSettings.BestandsstaffelungSteps.Count == 0)
            {
                return null;
            }

            BestandsstaffelungStep step = null;

            foreach (var currentStep in applicationSettings.BestandsstaffelungSteps)
            {
                if (artikel.Lagerbestand > 0 && currentStep.UpTo >= artikel.Lagerbestand)
                {
                    if (step == null || currentStep.UpTo < step.UpTo)
                    {
                        step = currentStep;
                    }
                }
            }

            if (step == null)
            {
                Log.ReleaseVerbose("No staffel found for lagerbestand: " + artikel.LagerbestandWawi);
                return null;
            }

            // Buffers are added only when the current LagerbestandWawi differs from the step stock
            // by more than 0.0001; an equal value is left as it is and receives no buffer.
            if (MathUtils.IsApproximatelyEqual(artikel.LagerbestandWawi, step.Stock, 0.0001M) == false)
            {
                Log.ReleaseVerbose(
                        "Successfully set Lagerbestand to staffel.stock: " + step.Stock + " (from original: "
                        + artikel.LagerbestandWawi + ")");
                // The steps are read fresh from the stored settings on each call, so the buffers
                // go into this article's own copy. Example: Stock 2, GlobalPuffer 1, ArtikelPuffer
                // null gives 3 for this article, and the next article starts from 2 again.
                step.Stock = step.Stock + artikel.GlobalPuffer + (artikel.ArtikelPuffer ?? 0);
                artikel.LagerbestandWawi = step.Stock;
            }

            return step;
        }

        /// <summary>
        /// Returns true when a staffel step applies and the stored record already matches, i.e. the
        /// final price is within 0.0001 and the stored stock equals the current stock. Both the
        /// step and the no-stock default may have rewritten LagerbestandWawi by then.
        /// </summary>
        private bool SuppressedByBestandsstaffelung(Artikel artikel, UArtikel uArtikel)
        {
            var step = CalculateBestandsstaffelung(artikel);
            if (step == null)
            {
                return false;
            }

            CheckNoStockPolicyDefaultStock(artikel);

            // Convert.ToInt64 rounds to the nearest whole number with halves to even, so a stock
            // of 4.5 compares as 4 and 5.5 as 6.
            if (MathUtils.IsApproximatelyEqual(uArtikel.FinalPreis, artikel.FinalPreis, 0.0001M)
                && uArtikel.Bestand == Convert.ToInt64(artikel.Lagerbestand))
            {
                return true;
            }

            return false;
        }
    }
}
