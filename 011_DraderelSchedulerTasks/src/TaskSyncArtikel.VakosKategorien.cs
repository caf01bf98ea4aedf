/*
 * Synchronizes variant articles, whole-article deletions and categories with a marketplace, and
 * records each outcome in UArtikel, UVariant and UKategorie records keyed by marketplace.Shop.
 * Every add, set and delete call on the marketplace takes a success callback and an error
 * callback, and the records, job text and logs are written inside those callbacks, so stored state
 * follows the marketplace's answer. CheckKategorie recurses through OberKategorie before handling
 * a category itself, so parents come first. Assert then validates each category, and
 * FilterInactiveKategorien splits it into an add or set path and a delete path. A CountDownAction
 * counts pending category adds and sets and is armed only after all of an article's categories.
 * When UseNoneheadArtikel is supported, a vako's ShopId has RawPrefix removed before each call and
 * restored if an add or set fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Utils;
using Draderel.Marketplace;
using Draderel.Utils;
using Draderel.Wawi.JTL;
using Draderel.Wawi.JTL.NewTable;
using UArtikel = Draderel.Common.Database.Unicorn.UArtikel;
using UKategorie = Draderel.Common.Database.Unicorn.UKategorie;
using UVariant = Draderel.Common.Database.Unicorn.UVariant;

namespace Draderel.Scheduler.Tasks
{
    public partial class TaskSyncArtikel : TaskArtikel
    {
        /// <summary>
        /// Sends a new variant to the marketplace. For example, a ShopId of RawPrefix followed by
        /// 123 goes out as 123, and it is stored with the prefix again only if the add fails.
        /// </summary>
        private void Add(VakoArtikel vako)
        {
            // Replace removes every occurrence of RawPrefix, not only a leading one, and it needs
            // a non-null ShopId.
            if (marketplace.Supports(Common.Enums.Features.UseNoneheadArtikel))
                vako.ShopId = vako.ShopId.Replace(Common.Artikel.RawPrefix, string.Empty);

            CheckNoStockPolicyDefaultStock(vako);

            // The success callback receives the marketplace's shop id and the error callback
            // receives the error list. The variant record is written in one or the other.
            marketplace.AdddVako(vako.Parent, vako, shopId =>
            {
                // A null shopId keeps the ShopId that was already stripped of its prefix.
                if (shopId != null)
                    vako.ShopId = shopId;
                Log.Info("Successfully addet Vako {0}", vako);
                SetJob($"Successfully addet Vako {vako}");
                // The variant record is written before the emulation blocks, so an exception
                // caught there does not undo it.
                UVariant.Success(unicorn, marketplace.Shop, vako);

                // Emulation runs when EmulatedVako is supported, or when KombiArtikelEmulation is
                // supported and the shop setting forces emulated vakos. In that case the parent
                // and the child also get UArtikel records.
                if (marketplace.Supports(Common.Enums.Features.EmulatedVako) ||
                    (marketplace.Supports(Common.Enums.Features.KombiArtikelEmulation) && shopSettings.ForceEmulatedVakos))
                {
                    // erstmal setzten, wenn noch nicht vorhanden auf success setzen
                    try
                    {
                        // Only a parent record that exists and is not yet uploaded is changed, so
                        // an upload state that is already recorded is left alone. Its ShopId is
                        // replaced by the EmulatedVakoChilds marker.
                        var parent = UArtikel.GetFromWawiId(unicorn, marketplace.Shop, vako.Parent);
                        if (parent != null && !parent.IsUploaded())
                        {
                            vako.Parent.ShopId = Common.Artikel.EmulatedVakoChilds;
                            // The hash stays empty when the marketplace supports
                            // CompleteHashProcess, and it is computed here only otherwise.
                            var hash = string.Empty;
                            if (!marketplace.Supports(Common.Enums.Features.CompleteHashProcess))
                                hash = HashUtils.CalculateUnicornHash(vako.Parent);
                            // The last argument is a trace string built from nameof, so it stays
                            // correct when these members are renamed.
                            UArtikel.Success(unicorn, marketplace.Shop, vako.Parent, hash, ActionValue.Add, true, $"{nameof(TaskSyncArtikel)}.{nameof(Add)}().{nameof(marketplace.AdddVako)}().OnSuccess().VakoParent");
                        }
                    }
                    catch (Exception e)
                    {
                        // The exception is logged and not rethrown, so the child step below still
                        // runs after a parent failure.
                        Log.Warning(e);
                    }
                    // vako parent fertig, child leer setzen
                    try
                    {
                        // The child is the vako's own UArtikel record, and it is marked in the
                        // same way only while it is not uploaded.
                        var child = UArtikel.GetFromWawiId(unicorn, marketplace.Shop, vako);
                        if (child != null && !child.IsUploaded())
                        {
                            var hash = string.Empty;
                            if (!marketplace.Supports(Common.Enums.Features.CompleteHashProcess))
                                hash = HashUtils.CalculateUnicornHash(vako);
                            UArtikel.Success(unicorn, marketplace.Shop, vako, hash, ActionValue.Add, true, $"{nameof(TaskSyncArtikel)}.{nameof(Add)}().{nameof(marketplace.AdddVako)}().OnSuccess().Vako");
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Warning(e);
                    }
                }
            }, errors =>
            {
                // The Contains check keeps the prefix from being doubled. For example, 123 becomes
                // RawPrefix followed by 123, while a ShopId that already holds the prefix is left
                // unchanged.
                if (marketplace.Supports(Common.Enums.Features.UseNoneheadArtikel) &&
                    !vako.ShopId.Contains(Common.Artikel.RawPrefix))
                    vako.ShopId = string.Format("{0}{1}", Common.Artikel.RawPrefix, vako.ShopId);

                // The final false is the flag that Set fills from asDelete, and Add always passes
                // false.
                UVariant.Error(unicorn, marketplace.Shop, vako, errors, false);
                SetJob($"Errors on adding Vako {vako}: {errors.AsString()}");
                Log.Verbose("Errors on adding Vako {0}: {1}", vako, errors.AsString());
            });
        }

        /// <summary>
        /// Updates an existing variant. Unlike Add, it loads the vako's images first, and it runs
        /// the parent emulation step whatever features the marketplace supports. Only the child
        /// step is gated, and it marks the child even when it is already uploaded.
        /// </summary>
        private void Set(VakoArtikel vako)
        {
            if (marketplace.Supports(Common.Enums.Features.UseNoneheadArtikel))
                vako.ShopId = vako.ShopId.Replace(Common.Artikel.RawPrefix, string.Empty);

            LoadVakoBilder(vako);
            CheckNoStockPolicyDefaultStock(vako);

            marketplace.SettVako(vako.Parent, vako, shopId =>
            {
                if (shopId != null)
                {
                    // A shop id equal to "deleted" ends the callback early, so no record, log or
                    // emulation step follows.
                    if (shopId.Equals("deleted")) return;

                    vako.ShopId = shopId;
                }
                UVariant.Success(unicorn, marketplace.Shop, vako);
                Log.Info("Successfully set Vako {0}", vako);
                SetJob($"Successfully set Vako {vako}");
                // Emulation
                try
                {
                    var parent = UArtikel.GetFromWawiId(unicorn, marketplace.Shop, vako.Parent);
                    if (parent != null && !parent.IsUploaded())
                    {
                        vako.Parent.ShopId = Common.Artikel.EmulatedVakoChilds;
                        var hash = string.Empty;
                        if (!marketplace.Supports(Common.Enums.Features.CompleteHashProcess))
                            hash = HashUtils.CalculateUnicornHash(vako.Parent);
                        UArtikel.Success(unicorn, marketplace.Shop, vako.Parent, hash, ActionValue.Set, true, $"{nameof(TaskSyncArtikel)}.{nameof(Set)}().{nameof(marketplace.SettVako)}().VakoParent");
                    }
                }
                catch (Exception e)
                {
                    Log.Warning(e);
                }
                if (marketplace.Supports(Common.Enums.Features.EmulatedVako) ||
                    (marketplace.Supports(Common.Enums.Features.KombiArtikelEmulation) && shopSettings.ForceEmulatedVakos))
                {
                    // vako  parent fertig, child leer setzen
                    try
                    {
                        var child = UArtikel.GetFromWawiId(unicorn, marketplace.Shop, vako);
                        if (child != null)
                        {
                            var hash = string.Empty;
                            if (!marketplace.Supports(Common.Enums.Features.CompleteHashProcess))
                                hash = HashUtils.CalculateUnicornHash(vako);
                            UArtikel.Success(unicorn, marketplace.Shop, vako, hash, ActionValue.Set, true, $"{nameof(TaskSyncArtikel)}.{nameof(Set)}().{nameof(marketplace.SettVako)}().Vako");
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Warning(e);
                    }
                }
            },
            errors =>
            {
                // asDelete is true when any error carries the VariantNotFound code, and it is
                // passed on to UVariant.Error.
                var asDelete = errors.Any(error => error.Code == ItemError.Artikel.Varianten.VariantNotFound.Code);
                if (marketplace.Supports(Common.Enums.Features.UseNoneheadArtikel) &&
                    !vako.ShopId.Contains(Common.Artikel.RawPrefix))
                    vako.ShopId = string.Format("{0}{1}", Common.Artikel.RawPrefix, vako.ShopId);

                UVariant.Error(unicorn, marketplace.Shop, vako, errors, asDelete);
                SetJob($"Errors on adding Vako {vako}: {errors.AsString()}");
                Log.Verbose("Errors on adding Vako {0}: {1}", vako, errors.AsString());
            });
        }

        /// <summary>
        /// Removes a variant from the marketplace, and on failure hands the error to
        /// CouldNotDelete. The prefix removed here is not put back on that path.
        /// </summary>
        private void Delete(VakoArtikel vako)
        {
            if (marketplace.Supports(Common.Enums.Features.UseNoneheadArtikel))
                vako.ShopId = vako.ShopId.Replace(Common.Artikel.RawPrefix, string.Empty);

            marketplace.DeleteeVako(vako.Parent, vako, ignore =>
            {
                // The variant's own record is deleted first, so the count that follows no longer
                // includes it.
                UVariant.Delete(unicorn, marketplace.Shop, vako);
                // Once the last variant of this parent that is still uploaded is
                // gone, the parent's own variant record is removed as well. This keeps no parent
                // row behind without children.
                if (UVariant.Count(unicorn, marketplace.Shop, vako.Parent, StatusValue.Uploaded) == 0)
                    UVariant.Delete(unicorn, marketplace.Shop, vako.Parent);
                Log.Info("Successfully deleted Vako {0}", vako);
                SetJob($"Successfully deleted Vako {vako}");
            }, error => { CouldNotDelete(vako, error); });
        }

        /// <summary>
        /// Removes an article from the marketplace; its tracking record is dropped only in the success callback.
        /// </summary>
        private void Delete(Artikel artikel)
        {
            // A failure goes to CouldNotDelete, and the UArtikel record is then kept.
            marketplace.DeleteeArtikel(artikel, ignore =>
            {
                UArtikel.Delete(unicorn, marketplace.Shop, artikel);
                Log.Info("Successfully deleted Artikel {0}", artikel);
                SetJob($"Successfully deleted Artikel {artikel}");
            }, error => { CouldNotDelete(artikel, error); });
        }

        /// <summary>
        /// Adds a new variant and sets a changed one, once it passes the base rules; QuickDelete removes it.
        /// </summary>
        private void HandleVako(VakoArtikel vako)
        {
            Log.Verbose("HandleVako({0})", vako);
            SetJob($"HandleVako({vako})");
            // A QuickDelete sync skips validation and filtering and removes the variant directly.
            if (syncType == Common.Enums.SyncType.QuickDelete)
            {
                Delete(vako);
                return;
            }

            // A vako that passes Assert goes to UVariant.Filter with Add, Set and an empty handler
            // for unchanged variants. Unchanged variants therefore cause no marketplace call.
            Assert(unicorn, vako.Parent, vako, valid => UVariant.Filter(unicorn, marketplace.Shop, valid, Add, Set, unchanged => { }));
        }

        /// <summary>
        /// Handles every variant of the article (deletes them all on a Del), then deletes the variants it no longer has.
        /// </summary>
        private void CheckVakos(Artikel artikel, ActionValue action)
        {
            Log.Verbose("CheckVakos({0})", artikel);
            SetJob($"CheckVakos({artikel})");
            // The loop runs over a copy of the list, so if handling changes artikel.VakoArtikel,
            // the enumeration does not break.
            foreach (var vako in artikel.VakoArtikel.ToList())
            {
                if (action == ActionValue.Del)
                    Delete(vako);
                else
                    HandleVako(vako);
            }

            // This step also runs after a Del action, and it passes the current vako list together
            // with Delete as the handler for whatever FilterDeleted yields.
            UVariant.FilterDeleted(unicorn, marketplace.Shop, artikel, artikel.VakoArtikel, Delete);
        }

        /// <summary>
        /// Checks every category of the article, stopping on the interrupt flag and throttling the
        /// CPU before each one.
        /// </summary>
        private void CheckKategorien(Artikel artikel, CountDownAction countDownAction)
        {
            Log.Verbose("CheckKategorien({0})", artikel);
            SetJob($"CheckKategorien({artikel})");

            foreach (var kategorie in artikel.Kategorien)
            {
                CheckForInterruptFlag();
                ProcessUtilsSettings.CheckAndThrottleCPU();

                CheckKategorie(kategorie, countDownAction);
            }
            // Arm is called only after the loop, once every CountUp from the add and set paths has
            // been registered.
            countDownAction.Arm();
        }

        /// <summary>
        /// Checks the parent chain first by recursion, so a parent can be uploaded and recorded
        /// before its child needs the parent's shop id. A category with unhandled errors stops
        /// here, and so does its chain of parents, because the recursion comes after this check. A
        /// parent shared by several categories is checked again for each of them.
        /// </summary>
        private void CheckKategorie(Kategorie kategorie, CountDownAction countDownAction)
        {
            if (!ErrorsHandled(unicorn, shop, kategorie))
            {
                Log.Warning("{0} has unhandled errors", kategorie);
                return;
            }

            SetJob($"{Shop.Marketplace}: Check kategorie {kategorie}");

            CheckForInterruptFlag();
            ProcessUtilsSettings.CheckAndThrottleCPU();

            // The flag on the parent is changed before the recursive call, so the parent's check
            // sees the changed value.
            if (kategorie.OberKategorie != null)
            {
                // wenn Root-Cat gesetzt und Unterkat nicht aktiv
                if (shopSettings.RootKategorie > 0 && !kategorie.Aktiv)
                    kategorie.OberKategorie.MultiAktiv.ValueUser = false;

                CheckKategorie(kategorie.OberKategorie, countDownAction);
            }

            // An active category is validated and then added or updated. An inactive one takes the
            // delete path, which does not touch countDownAction.
            FilterInactiveKategorien(
                kategorie,
                // Active
                active =>
                {
                    // Adding or editing
                    Assert(active, valid =>
                    {
                        UKategorie.Filter(unicorn, marketplace.Shop, valid, add =>
                        {
                            // Before adding, the marketplace is asked for a matching category. If
                            // it finds one, its shop id is taken over and recorded as success,
                            // with no add and no CountUp.
                            var existing = marketplace.GetKategorie(kategorie);
                            if (existing != null)
                            {
                                kategorie.ShopId = existing.ShopId;
                                UKategorie.Success(unicorn, marketplace.Shop, kategorie, ActionValue.None);
                            }
                            else
                            {
                                // Each CountUp is matched by exactly one CountDown: true in the
                                // success callback, false in the error callback.
                                countDownAction.CountUp();
                                // Both callbacks clear missing. It stays true only if
                                // AdddKategorie returns without calling either one, and that case
                                // is logged below.
                                var missing = true;

                                // find parent kategory shop id
                                if (add.OberKategorie != null)
                                {
                                    // Only a parent already recorded as uploaded gives a shop
                                    // id. Otherwise the parent's shop id is left unchanged.
                                    var parentCat = UKategorie.GetFromWawiId(unicorn, Shop,
                                        add.OberKategorie,
                                        StatusValue.Uploaded);
                                    // With no uploaded parent record, the parent's ShopId keeps
                                    // whatever value it already had.
                                    if (parentCat != null)
                                        add.OberKategorie.ShopId = parentCat.ShopKatId;
                                }

                                SetJob($"{Shop.Marketplace}: Add Kategorie {add}");
                                marketplace.AdddKategorie(add, shopId =>
                                {
                                    if (shopId != null)
                                        kategorie.ShopId = shopId;
                                    UKategorie.Success(unicorn, marketplace.Shop, kategorie, ActionValue.None);
                                    countDownAction.CountDown(true);
                                    missing = false;
                                },
                                errors =>
                                {
                                    // When any error has the CategoryTryLaterAgain code, nothing
                                    // is recorded. For example, a list holding that code and one
                                    // other code skips this whole block.
                                    if (errors.All(error => error.Code != ItemError.Kategorien.CategoryTryLaterAgain.Code))
                                    {
                                        // Otherwise the marketplace is asked again. If the
                                        // category exists now, it is recorded as success, and if
                                        // not, all error codes are stored with a MarketplaceError.
                                        var existingShopCategory = marketplace.GetKategorie(kategorie);
                                        if (existingShopCategory != null)
                                        {
                                            kategorie.ShopId = existingShopCategory.ShopId;
                                            UKategorie.Success(unicorn, marketplace.Shop, kategorie,
                                                ActionValue.None);
                                        }
                                        else
                                        {
                                            var codes = new List<long>();
                                            errors.ForEach(error => codes.Add(error.Code));

                                            UKategorie.Error(unicorn, marketplace.Shop, kategorie,
                                                ErrorValue.MarketplaceError,
                                                errors.AsString(), codes);
                                        }
                                    }

                                    // CountDown(false) runs even when the second lookup found the
                                    // category and recorded success.
                                    countDownAction.CountDown(false);
                                    missing = false;
                                });
                                if (missing)
                                    Log.Warning("AdddKategorie {0} has no result", add);
                            }
                        },
                        change =>
                        {
                            // The set call and its counting happen only when UpdateFromWawiId
                            // returns true. Otherwise the change causes no marketplace call.
                            if (UKategorie.UpdateFromWawiId(unicorn, marketplace.Shop, change))
                            {
                                var missing = true;
                                countDownAction.CountUp();
                                SetJob($"{Shop.Marketplace}: Set Kategorie {change}");
                                marketplace.SettKategorie(change, shopId =>
                                {
                                    if (shopId != null)
                                        kategorie.ShopId = shopId;
                                    UKategorie.Success(unicorn, marketplace.Shop, kategorie, ActionValue.None);
                                    countDownAction.CountDown(true);
                                    missing = false;
                                }, errors =>
                                {
                                    var codes = new List<long>();
                                    errors.ForEach(error => codes.Add(error.Code));
                                    // A CategoryNotFound code sets asDelete, which is passed to
                                    // UKategorie.Error together with the collected codes.
                                    var asDelete = errors.Any(error => error.Code == ItemError.Kategorien.CategoryNotFound.Code);
                                    UKategorie.Error(unicorn, marketplace.Shop, kategorie,
                                        ErrorValue.MarketplaceError,
                                        errors.AsString(), codes, asDelete);

                                    countDownAction.CountDown(false);
                                    missing = false;
                                });
                                if (missing)
                                    Log.Warning("SettKategorie {0} has no result", change);
                            }
                        });
                    });
                },
                // Inactive
                inactive =>
                {
                    // delete
                    if (UKategorie.UpdateFromWawiId(unicorn, marketplace.Shop, inactive))
                    {
                        SetJob($"{Shop.Marketplace}: Delete Kategorie {inactive}");
                        // A CategoryNotFound error counts as a finished delete and removes the
                        // record. Any other error goes to CouldNotDelete and keeps the record.
                        marketplace.DeleteeKategorie(inactive, ignore =>
                        {
                            // kategorie is the same object as inactive, because
                            // FilterInactiveKategorien passes the category through unchanged.
                            UKategorie.Delete(unicorn, marketplace.Shop, kategorie);
                        }, errors =>
                        {
                            if (errors.Any(error => error.Code == ItemError.Kategorien.CategoryNotFound.Code))
                                UKategorie.Delete(unicorn, marketplace.Shop, kategorie);
                            else
                                CouldNotDelete(kategorie, errors);
                        });
                    }
                });
        }

        /// <summary>
        /// Walks every stored category record of the shop and rebuilds a Kategorie from each one.
        /// Every category that jtl.Exists reports as missing from wawi is deleted on the
        /// marketplace. A CategoryNotFound answer is treated as a completed delete there as well.
        /// </summary>
        private void CheckDeletedKategorien(DatabaseConnector wawi)
        {
            Log.Verbose("CheckDeletedKategorien");
            SetJob($"CheckDeletedKategorien");

            UKategorie.ForAll(unicorn, marketplace.Shop, uKategorie =>
            {
                var kategorie = uKategorie.ToKategorie();
                if (!jtl.Exists(wawi, unicorn, kategorie))
                {
                    Log.Verbose("Found deleted Kategorie: {0}", kategorie.WawiId);
                    SetJob($"Found deleted Kategorie: {kategorie.WawiId}");
                    marketplace.DeleteeKategorie(kategorie, ignore =>
                    {
                        UKategorie.Delete(unicorn, marketplace.Shop, kategorie);
                    }, errors =>
                    {
                        if (errors.Any(error => error.Code == ItemError.Kategorien.CategoryNotFound.Code))
                            UKategorie.Delete(unicorn, marketplace.Shop, kategorie);
                        else
                            CouldNotDelete(kategorie, errors);
                    });
                }
            });
        }

        /// <summary>
        /// Adds links for the article's active categories and collects them in activeKategorien.
        /// The list then goes to FilterDeleted, whose handler removes the link on the marketplace.
        /// Inactive categories never enter the list.
        /// </summary>
        private void CheckKategorieLink(Artikel artikel)
        {
            Log.Verbose("CheckkategorieLink from artikel {0}", artikel);
            SetJob($"CheckkategorieLink from artikel {artikel}");

            var activeKategorien = new List<Kategorie>();

            foreach (var kategorie in artikel.Kategorien)
                CheckKategorieLink(artikel, kategorie, activeKategorien);

            // A failed link delete is only logged and written to the job text, and the record is
            // kept.
            UArtikel.FilterDeleted(unicorn, marketplace.Shop, artikel, activeKategorien, delete =>
            {
                marketplace.DeleteeKategorieLink(artikel, delete, shopId =>
                {
                    UArtikel.Delete(unicorn, marketplace.Shop, artikel, delete);
                    SetJob($"Successfully deleted Kategorielink from {artikel} to {delete}");
                }, error =>
                {
                    Log.Warning("Could not delete Kategorielink from {0} to {1}", artikel, delete);
                    Log.Warning(error.AsString());
                    SetJob($"Could not delete Kategorielink from {artikel} to {delete}: {error.AsString()}");
                });
            });
        }

        /// <summary>
        /// The hash is computed once per active category, before Assert, and is stored with the
        /// link on success. It stays empty when CompleteHashProcess is supported.
        /// </summary>
        private void CheckKategorieLink(Artikel artikel, Kategorie kategorie, List<Kategorie> activeKategorien)
        {
            Log.Verbose("CheckkategorieLink from artikel {0}, kategorie {1}", artikel, kategorie);
            SetJob($"CheckkategorieLink from artikel {artikel}, kategorie {kategorie}");

            FilterInactiveKategorien(kategorie, active =>
            {
                // The category is added to the list before validation, so a category that fails
                // Assert still counts as active when links are filtered for deletion.
                activeKategorien.Add(active);
                var hashNew = string.Empty;
                if (!marketplace.Supports(Common.Enums.Features.CompleteHashProcess))
                    hashNew = HashUtils.CalculateUnicornHash(artikel);
                Assert(active, valid =>
                {
                    // Only an add handler is passed, so this method creates links and never
                    // updates them.
                    UArtikel.Filter(unicorn, marketplace.Shop, artikel, valid, add =>
                    {
                        marketplace.AdddKategorieLink(artikel, add, shopId =>
                        {
                            UArtikel.Success(unicorn, marketplace.Shop, artikel, add, hashNew, true);
                            SetJob($"Successfully addet Kategorielink from {artikel} to {add}");
                        }, errors =>
                        {
                            UArtikel.Error(unicorn, marketplace.Shop, artikel, add, errors);
                            SetJob($"Could not add Kategorielink from {artikel} to {add}: {errors.AsString()}");
                        });
                    });
                });
            }, inactive => { });
        }

        /// <summary>
        /// Loads the subcategories into kategorie before checking it against the marketplace's
        /// category rules. With no errors it calls onAdd. Otherwise it stores an AssertError record
        /// with the messages joined by "; " and the list of codes. For example, two errors A and B
        /// become "A; B".
        /// </summary>
        private void Assert(Kategorie kategorie, Action<Kategorie> onAdd)
        {
          TKategorie.LoadSubcategories(wawi, unicorn, shop, kategorie, shopSettings);
          var errors = kategorie.Assert(marketplace.AssertKategorien());
          string errorMessage = errors.Map(e => e.Message).Implode("; ");
          var errorCodes = errors.Map(e => e.Code);
          if (errors.Count == 0)
          {
            Log.Transaction("Assert success: kategorie {0}", kategorie);
            onAdd(kategorie);
          }
          else
          {
            Log.Transaction("Assert error: kategorie {0}", kategorie);
            UKategorie.Error(unicorn, marketplace.Shop, kategorie, ErrorValue.AssertError, errorMessage, errorCodes);
            Log.Verbose("Assert error on {0}: {1}", kategorie, errorMessage);
          }
        }

        /// <summary>
        /// Calls exactly one of the two handlers, chosen by Aktiv, and passes the same category
        /// object to it.
        /// </summary>
        private void FilterInactiveKategorien(Kategorie kategorie, 
            Action<Kategorie> onActive, Action<Kategorie> onInActive)
        {
            if (kategorie.Aktiv)
            {
                Log.Transaction("Aktiv: kategorie {0}", kategorie);
                onActive(kategorie);
            }
            else
            {
                Log.Transaction("Inaktiv: kategorie {0}", kategorie);
                onInActive(kategorie);                
            }
        }
    }
}
