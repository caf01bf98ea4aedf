/*
 * Pushes single articles from the local store to a marketplace: a full add, a full update, or a
 * quick update, and after each successful add or update it follows up with dependent data. Each
 * path first strips RawPrefix from ShopId when the marketplace supports OwnId. It then calls the
 * marketplace with a success delegate and an error delegate, and records the outcome through
 * UArtikel, UVariant, UMapping and UKategorie against the unicorn store. The update paths compare
 * a content hash first and skip unchanged articles. All methods share the marketplace, shop,
 * shopSettings and unicorn fields of the partial class, and all of them change the passed
 * article's ShopId as they go.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draderel.Common;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Utils;
using Draderel.Marketplace;
using Draderel.Utils;

namespace Draderel.Scheduler.Tasks
{
    /// <summary>
    /// Synchronisiert die Artikel mit den Marktplätzen
    /// </summary>
    public partial class TaskSyncArtikel : TaskArtikel
    {
        #region AddArtikel

        /// <summary>
        /// Fügt einen Artikel in den Marktplatz hinzu
        /// </summary>
        /// <param name="artikel">Artikel</param>
        /// <param name="action">aktion</param>
        /// <param name="checkSKU">prüfung des SKU verwenden</param>
        private void AddArtikel(Artikel artikel, ActionValue action, bool checkSKU = true)
        {
            Log.Verbose("AddArtikel({0})", artikel);
            this.SetJob($"AddArtikel({artikel})");
            Log.Transaction("Adding: artikel {0}", artikel);
            // For OwnId marketplaces the RawPrefix marker is removed before any lookup, so the
            // marketplace sees the bare id. For example, RawPrefix followed by "123" becomes
            // "123". The error delegate adds the marker back.
            if (this.marketplace.Supports(Features.OwnId))
            {
                artikel.ShopId = artikel.ShopId.Replace(Artikel.RawPrefix, string.Empty);
            }

            // The hash stays empty on ApiLevel marketplaces, and that empty value is what the
            // success calls then store.
            string hashArtikel = string.Empty;
            if (!this.marketplace.Supports(Features.ApiLevel))
            {
                hashArtikel = HashUtils.CalculateUnicornHash(artikel);
            }

            // The existence lookup runs only when the last purge is at least three hours old. If
            // LastPurged was one hour ago, GetArtikel is not called, shopArtikel is null and the
            // add goes ahead.
            Artikel shopArtikel = this.shopSettings.LastPurged <= DateTime.Now.AddHours(-3D) ? this.marketplace.GetArtikel(artikel) : null;
            // The article already exists on the marketplace, so its ShopId is adopted and the
            // record is marked successful with action None, and nothing is uploaded.
            if (shopArtikel != null)
            {
                artikel.ShopId = shopArtikel.ShopId;
                UArtikel.Success(this.unicorn, this.marketplace.Shop, artikel, hashArtikel, ActionValue.None, true, "TaskSyncArtikel.AddArtikel().shopArtikel != null");
                return;
            }

            // Category mapping and images are loaded before both the SKU path and the regular add,
            // because both send the full article.
            UKategorie.UpdateFromWawiId(this.unicorn, this.marketplace.Shop, artikel);
            this.LoadArtikelBilder(artikel);
            // The SKU path needs checkSKU to be true and a non-empty "sku" functional attribute.
            // The recursive call below passes false, so this path is tried at most once per add.
            if (checkSKU && artikel.FunktionsAttribute != null && artikel.FunktionsAttribute.ContainsKey("sku") && artikel.FunktionsAttribute["sku"].HasContent(false))
            {
                // The original ShopId is kept so the error delegate can restore it if the SKU
                // probe fails.
                string originalShopId = artikel.ShopId;
                artikel.ShopId = artikel.FunktionsAttribute["sku"];
                Log.Info("Article {0}({1}) has SKU {2}", artikel.Name, artikel.WawiId, artikel.ShopId);

                this.CalculateBestandsstaffelung(artikel);
                this.CheckNoStockPolicyDefaultStock(artikel);
                // An update keyed by the SKU serves as a probe. If it succeeds, an article with
                // that SKU exists, so the ShopId stored is the SKU value set above and no add is
                // needed.
                this.marketplace.SettArtikel(artikel, delegate (string shopId)
                {
                    Log.Info("Found article {0}({1}) by SKU {2}, store shopId, no adding needed", artikel.Name, artikel.WawiId, artikel.ShopId);
                    UArtikel.Success(this.unicorn, this.marketplace.Shop, artikel, hashArtikel, ActionValue.None, true, "TaskSyncArtikel.AddArtikel().SettArtikel().OnSuccess()");
                    this.SetJob($"Found article {artikel.Name}({artikel.WawiId}) by SKU {artikel.ShopId}, store shopId, no adding needed");
                }
                , delegate (List<ItemError> errors)
                {
                    // On failure the original ShopId is restored and AddArtikel calls itself with
                    // checkSKU false, which goes straight to the upload limit check and the
                    // regular add.
                    Log.Warning("Couldnt find article {0}({1}) by SKU {2}, add it now", artikel.Name, artikel.WawiId, artikel.ShopId);
                    artikel.ShopId = originalShopId;
                    this.SetJob($"Couldnt find article {artikel.Name}({artikel.WawiId}) by SKU {artikel.ShopId}, add it now");
                    this.AddArtikel(artikel, action, false);
                });
                return;
            }

            // The cached UploadedArticleCount is checked first. CheckUploadedArticleCount is
            // called only while the cached count is still below MaxArticleOnMarketplace, because
            // || short-circuits. If either count reaches the maximum, the article is marked as
            // suppressed instead of uploaded.
            if (this.marketplace.UploadedArticleCount >= this.marketplace.MaxArticleOnMarketplace || this.marketplace.CheckUploadedArticleCount() >= this.marketplace.MaxArticleOnMarketplace)
            {
                UArtikel.SetSuppressedByUploadedLimit(this.unicorn, this.Shop, artikel, "TaskSyncArtikel.AddArtikel");
                this.SetJob($"Set Suppress By Upload Limit {artikel.Name}({artikel.WawiId})");
                return;
            }

            // Stock tiering and default-stock handling run immediately before the upload. On the
            // SKU path they already ran before SettArtikel.
            this.CalculateBestandsstaffelung(artikel);
            this.CheckNoStockPolicyDefaultStock(artikel);
            this.SetJob($"Try add article now {artikel.Name}({artikel.WawiId})");
            this.marketplace.AdddArtikel(artikel, delegate (string shopId)
            {
                // The cached counter is increased so later adds in the same run hit the limit
                // check without asking the marketplace again.
                this.marketplace.UploadedArticleCount++;
                Log.Transaction("Added[{0}] {1}", this.shop.Marketplace, artikel);
                this.SetJob($"Added[{this.shop.Marketplace}] {artikel}");
                Log.Verbose("shopId => {0}", shopId);
                // A variant article is saved through UVariant.Save. A plain article is marked
                // successful with the hash computed above. In both cases a null shopId from the
                // marketplace leaves the current ShopId unchanged.
                VakoArtikel vakoArtikel = artikel as VakoArtikel;
                if (vakoArtikel != null)
                {
                    if (shopId != null)
                    {
                        vakoArtikel.ShopId = shopId;
                    }

                    UVariant.Save(this.unicorn, this.marketplace.Shop, vakoArtikel);
                }
                else
                {
                    if (shopId != null)
                    {
                        artikel.ShopId = shopId;
                    }

                    UArtikel.Success(this.unicorn, this.marketplace.Shop, artikel, hashArtikel, ActionValue.None, true, "TaskSyncArtikel.AddArtikel().AdddArtikel().OnSuccess()");
                }

                // Each child variant is marked successful only when the marketplace supports
                // variations.
                if (this.marketplace.Supports(Features.Variation) && artikel.VakoArtikel != null)
                {
                    foreach (VakoArtikel va in artikel.VakoArtikel)
                    {
                        UVariant.Success(this.unicorn, this.Shop, va);
                    }
                }

                // Cross-sellings, attributes, images and variants are checked only after a
                // successful add.
                this.CheckRest(artikel, action);
            }
            , delegate (List<ItemError> errors)
            {
                // Before recording an error, the marketplace is asked again whether the article
                // exists, under the same three-hour purge rule. DoCatched swallows lookup
                // exceptions so that the original errors still get recorded.
                Artikel errorArtikel = null;
                ExceptionUtils.DoCatched(
                    delegate
                    {
                        errorArtikel = this.shopSettings.LastPurged <= DateTime.Now.AddHours(-3D) ? this.marketplace.GetArtikel(artikel) : null;
                    });
                // The article turned up despite the error, so it is counted against the upload
                // limit and stored as successful.
                if (errorArtikel != null)
                {
                    this.marketplace.UploadedArticleCount++;
                    artikel.ShopId = errorArtikel.ShopId;
                    UArtikel.Success(this.unicorn, this.marketplace.Shop, artikel, hashArtikel, ActionValue.None, true, "TaskSyncArtikel.AddArtikel().AdddArtikel().OnError()");
                    return;
                }

                // The RawPrefix marker is put back only when it is missing, so the stored id
                // regains the form that the start of each method strips. An id that already
                // contains it is left as is.
                if (this.marketplace.Supports(Features.OwnId) && !artikel.ShopId.Contains(Artikel.RawPrefix))
                {
                    artikel.ShopId = $"{Artikel.RawPrefix}{artikel.ShopId}";
                }

                Log.Warning("Could not add[{0}] {1}: {2}", this.shop.Marketplace, artikel, errors.AsString());
                this.SetJob($"Could not add[{this.shop.Marketplace}] {artikel}: {errors.AsString()}");
                Log.Transaction("Error: artikel {0}", artikel);
                UArtikel.Error(this.unicorn, this.marketplace.Shop, artikel, errors);
            });
        }
        #endregion AddArtikel

        #region SetArtikel

        /// <summary>
        /// Aktualisiert einen Artikel
        /// </summary>
        /// <param name="artikel">Artikel</param>
        /// <param name="action">art der action</param>
        private void SetArtikel(Artikel artikel, ActionValue action)
        {
            // Unlike AddArtikel, no existence lookup or upload limit check happens before the
            // update.
            Log.Transaction("Updating: artikel {0}", artikel);
            this.SetJob($"SetArtikel({artikel})");
            if (this.marketplace.Supports(Features.OwnId))
            {
                artikel.ShopId = artikel.ShopId.Replace(Artikel.RawPrefix, string.Empty);
            }

            // hashNew stays empty on ApiLevel marketplaces. Those skip the hash comparison and
            // always send the update.
            string hashNew = string.Empty;
            if (!this.marketplace.Supports(Features.ApiLevel))
            {
                // GetOrCreate guarantees a record to read the stored hash from. A null stored hash
                // is treated as an empty string.
                UArtikel uArtikel = UArtikel.GetOrCreate(this.unicorn, this.shop, artikel);
                string hashAlt = uArtikel.HashArtikel ?? string.Empty;
                hashNew = HashUtils.CalculateUnicornHash(artikel);
                // The update is skipped when the stored and new hashes match, unless ErrorCount is
                // 1 or 2, which forces a resend. For example, equal hashes with ErrorCount 0 or 3
                // skip, while ErrorCount 1 sends again.
                if (hashAlt.Equals(hashNew) && uArtikel.ErrorCount != 1 && uArtikel.ErrorCount != 2)
                {
                    Log.Transaction("Skip scheduled mod because of hashequality [{0}] {1}", this.shop.Marketplace, artikel);
                    this.SetJob($"Skip scheduled mod because of hashequality [{this.shop.Marketplace}] {artikel}");
                    // Even when skipped, a plain article is marked successful with action None. A
                    // variant is saved with the article's ShopId when one is set.
                    VakoArtikel vakoArtikel = artikel as VakoArtikel;
                    if (vakoArtikel != null)
                    {
                        if (artikel.ShopId != null)
                        {
                            vakoArtikel.ShopId = artikel.ShopId;
                        }
                        UVariant.Save(this.unicorn, this.marketplace.Shop, vakoArtikel);
                    }
                    else
                    {
                        UArtikel.Success(this.unicorn, this.marketplace.Shop, artikel, hashNew, ActionValue.None, true, "TaskSyncArtikel.SetArtikel().Skip because of hashequality");
                    }
                    return;
                }
            }

            // Images, category mapping, stock tiering and default stock are all prepared before
            // the full update, just as for an add.
            this.LoadArtikelBilder(artikel);
            UKategorie.UpdateFromWawiId(this.unicorn, this.marketplace.Shop, artikel);
            this.CalculateBestandsstaffelung(artikel);
            this.CheckNoStockPolicyDefaultStock(artikel);
            this.marketplace.SettArtikel(artikel, delegate (string shopId)
            {
                Log.Transaction("Updated[{0}] {1}", this.shop.Marketplace, artikel);
                this.SetJob($"Updated[{this.shop.Marketplace}] {artikel}");
                VakoArtikel vakoArtikel = artikel as VakoArtikel;
                if (vakoArtikel != null)
                {
                    if (shopId != null)
                    {
                        vakoArtikel.ShopId = shopId;
                    }

                    UVariant.Save(this.unicorn, this.marketplace.Shop, vakoArtikel);
                }
                else
                {
                    if (shopId != null)
                    {
                        artikel.ShopId = shopId;
                    }

                    // On success the new hash is stored, which lets the next scheduled run skip
                    // the article if its content is unchanged.
                    UArtikel.Success(this.unicorn, this.marketplace.Shop, artikel, hashNew, ActionValue.None, true, "TaskSyncArtikel.SetArtikel().SettArtikel().OnSuccess()");
                }

                this.CheckRest(artikel, action);
            }
            , delegate (List<ItemError> errors)
            {
                // ArticleNotFound or ShopIdIsInvalid means the marketplace no longer knows this
                // article under its ShopId.
                if (errors.Any(error => error.Code == ItemError.Artikel.Allgemeines.ArticleNotFound.Code)
                    || errors.Any(error => error.Code == ItemError.Artikel.Allgemeines.ShopIdIsInvalid.Code))
                {
                    // This branch needs ShopInsteadOfTrigger to be positive and the application
                    // setting to be enabled. If a record exists, it is reset to Add, Marketplaced
                    // and unsuppressed, with no shop id, EAN or article number, so a later run
                    // adds it again. Save failures are only logged.
                    if (this.shopSettings.ShopInsteadOfTrigger > 0L && applicationSettings.UseShopInsteadOfTrigger)
                    {
                        UArtikel uArtikel = UArtikel.GetFromWawiId(this.unicorn, this.shop, artikel);
                        if (uArtikel != null)
                        {
                            try
                            {
                                uArtikel.Action = ActionValue.Add;
                                uArtikel.ShopArtId = null;
                                uArtikel.Status = StatusValue.Marketplaced;
                                uArtikel.SuppressUntil = null;
                                uArtikel.Ean = null;
                                uArtikel.ArtNr = null;
                                this.unicorn.Save(uArtikel);
                            }
                            catch (Exception ex)
                            {
                                Log.Warning(ex);
                            }
                        }
                        else
                        {
                            // With no local record, the variant, mapping and article rows for this
                            // shop are deleted and the error is not recorded.
                            UVariant.Delete(this.unicorn, this.shop, artikel);
                            UMapping.DeleteMapping(this.unicorn, this.shop, artikel);
                            UArtikel.Delete(this.unicorn, this.Shop, artikel);
                            return;
                        }
                    }
                    else
                    {
                        // Without shop-instead-of-trigger, a not-found or invalid-id answer always
                        // removes the local variant, mapping and article rows.
                        UVariant.Delete(this.unicorn, this.shop, artikel);
                        UMapping.DeleteMapping(this.unicorn, this.shop, artikel);
                        UArtikel.Delete(this.unicorn, this.Shop, artikel);
                        return;
                    }
                }
                else
                {
                    // Any other error re-adds the RawPrefix marker and is recorded on the article
                    // record.
                    if (this.marketplace.Supports(Features.OwnId) && !artikel.ShopId.Contains(Artikel.RawPrefix))
                    {
                        artikel.ShopId = $"{Artikel.RawPrefix}{artikel.ShopId}";
                    }

                    Log.Warning("Could not update[{0}] {1}: {2}", this.shop.Marketplace, artikel, errors.AsString());
                    this.SetJob($"Could not update[{this.shop.Marketplace}] {artikel}: {errors.AsString()}");
                    UArtikel.Error(this.unicorn, this.marketplace.Shop, artikel, errors);
                }
            });
        }
        #endregion SetArtikel

        #region SetArtikelQuick

        /// <summary>
        /// Aktualisiert einen Artikel
        /// </summary>
        /// <param name="artikel">Artikel</param>
        /// <param name="action">art der action</param>
        private void SetArtikelQuick(Artikel artikel, ActionValue action)
        {
            Log.Transaction("Updating quick: artikel {0}", artikel);
            this.SetJob($"SetArtikelQuick({artikel})");
            if (this.marketplace.Supports(Features.OwnId))
            {
                artikel.ShopId = artikel.ShopId.Replace(Artikel.RawPrefix, string.Empty);
            }

            // The record is loaded unconditionally here because the stock tiering check and the
            // error delegate also use it.
            UArtikel uArtikel = UArtikel.GetOrCreate(this.unicorn, this.shop, artikel);
            string hashNew = string.Empty;
            if (!this.marketplace.Supports(Features.ApiLevel))
            {
                string hashAlt = uArtikel.HashArtikel ?? string.Empty;
                hashNew = HashUtils.CalculateUnicornHash(artikel);
                // The same hash rule as the full update applies: equal hashes skip unless
                // ErrorCount is 1 or 2.
                if (hashAlt.Equals(hashNew) && uArtikel.ErrorCount != 1 && uArtikel.ErrorCount != 2)
                {
                    Log.Info("Skip scheduled modquick because of hashequality [{0}] {1}", this.shop.Marketplace, artikel);
                    this.SetJob($"Skip scheduled modquick because of hashequality [{this.shop.Marketplace}] {artikel}");
                    VakoArtikel vakoArtikel = artikel as VakoArtikel;
                    if (vakoArtikel != null)
                    {
                        if (artikel.ShopId != null)
                        {
                            vakoArtikel.ShopId = artikel.ShopId;
                        }

                        UVariant.Save(this.unicorn, this.marketplace.Shop, vakoArtikel);
                    }
                    else
                    {
                        UArtikel.Success(this.unicorn, this.marketplace.Shop, artikel, hashNew, ActionValue.None, true, "TaskSyncArtikel.SetArtikelQuick().Skip because of hashequality");
                    }
                    return;
                }
            }

            // The quick update is also skipped when SuppressedByBestandsstaffelung decides from
            // the article and its record that stock tiering suppresses it.
            if (this.SuppressedByBestandsstaffelung(artikel, uArtikel))
            {
                Log.Info("Skip scheduled modquick because of Bestandsstaffelung [{0}] {1}", this.shop.Marketplace, artikel);
                this.SetJob($"Skip scheduled modquick because of Bestandsstaffelung [{this.shop.Marketplace}] {artikel}");
                VakoArtikel vakoArtikel = artikel as VakoArtikel;
                if (vakoArtikel != null)
                {
                    if (artikel.ShopId != null)
                    {
                        vakoArtikel.ShopId = artikel.ShopId;
                    }

                    UVariant.Save(this.unicorn, this.marketplace.Shop, vakoArtikel);
                }
                else
                {
                    // The new hash is stored when one was computed. Otherwise the previous stored
                    // hash (or an empty string) is kept, so an ApiLevel marketplace does not
                    // overwrite the stored hash with an empty value.
                    UArtikel.Success(this.unicorn, this.marketplace.Shop, artikel, hashNew.HasContent() ? hashNew : uArtikel.HashArtikel ?? string.Empty, ActionValue.None, true, "TaskSyncArtikel.SetArtikelQuick().Skip because of Bestandsstaffelung");
                }
                return;
            }

            // Unlike the full update, the quick path does not load images or categories and does
            // not recalculate stock tiering.
            this.CheckNoStockPolicyDefaultStock(artikel);
            // SettArtikelQuick has the same callback contract as SettArtikel. Its success delegate
            // stores hashNew, which is empty on ApiLevel marketplaces.
            this.marketplace.SettArtikelQuick(artikel, delegate (string shopId)
            {
                Log.Transaction("UpdatedQuick[{0}] {1}", this.shop.Marketplace, artikel);
                this.SetJob($"UpdatedQuick[{this.shop.Marketplace}] {artikel}");
                VakoArtikel vakoArtikel = artikel as VakoArtikel;
                if (vakoArtikel != null)
                {
                    if (shopId != null)
                    {
                        vakoArtikel.ShopId = shopId;
                    }

                    UVariant.Save(this.unicorn, this.marketplace.Shop, vakoArtikel);
                }
                else
                {
                    if (shopId != null)
                    {
                        artikel.ShopId = shopId;
                    }

                    UArtikel.Success(this.unicorn, this.marketplace.Shop, artikel, hashNew, ActionValue.None, true, "TaskSyncArtikel.SetArtikelQuick().SettArtikelQuick().OnSuccess()");
                }

                this.CheckRest(artikel, action);
            }
            , delegate (List<ItemError> errors)
            {
                // Unlike SetArtikel, a not-found or invalid-id answer here always deletes the
                // local variant, mapping and article rows, with no re-add option.
                if (errors.Any(error => error.Code == ItemError.Artikel.Allgemeines.ArticleNotFound.Code)
                    || errors.Any(error => error.Code == ItemError.Artikel.Allgemeines.ShopIdIsInvalid.Code))
                {
                    UVariant.Delete(this.unicorn, this.shop, artikel);
                    UMapping.DeleteMapping(this.unicorn, this.shop, artikel);
                    UArtikel.Delete(this.unicorn, this.Shop, artikel);
                    return;
                }

                // ArticleHasNoStock is not recorded as an error. With shop-instead-of-trigger
                // enabled, the record loaded earlier is reset to no action, Marketplaced and
                // unsuppressed. Otherwise nothing is written.
                if (errors.Any(error => error.Code == ItemError.Artikel.Allgemeines.ArticleHasNoStock.Code))
                {
                    if (this.shopSettings.ShopInsteadOfTrigger > 0L && applicationSettings.UseShopInsteadOfTrigger)
                    {
                        try
                        {
                            uArtikel.Action = ActionValue.None;
                            uArtikel.Status = StatusValue.Marketplaced;
                            uArtikel.SuppressUntil = null;
                            this.unicorn.Save(uArtikel);
                        }
                        catch (Exception ex)
                        {
                            Log.Warning(ex);
                        }
                    }
                }
                else
                {
                    // Other errors re-add the RawPrefix marker when it is missing and are recorded
                    // on the article record.
                    if (this.marketplace.Supports(Features.OwnId) && !artikel.ShopId.Contains(Artikel.RawPrefix))
                    {
                        artikel.ShopId = $"{Artikel.RawPrefix}{artikel.ShopId}";
                    }

                    Log.Warning("Could not update[{0}] {1}: {2}", this.shop.Marketplace, artikel, errors.AsString());
                    this.SetJob($"Could not update[{this.shop.Marketplace}] {artikel}: {errors.AsString()}");
                    UArtikel.Error(this.unicorn, this.marketplace.Shop, artikel, errors);
                }
            });
        }
        #endregion SetArtikelQuick

        #region CheckRest
        
        /// <summary>
        /// Prüft alle zusätzlichen aktionen eines Artikel
        /// </summary>
        /// <param name="artikel">Artikel</param>
        /// <param name="action">art der action</param>
        private void CheckRest(Artikel artikel, ActionValue action)
        {
            Log.Verbose("CheckRest({0})", artikel);
            this.SetJob($"CheckRest({artikel})");
            // Stock-only, price-only and stock-and-price syncs skip the content checks.
            if (!(this.syncType == SyncType.Stock || this.syncType == SyncType.Price || this.syncType == SyncType.StockAndPrice))
            {
                // Cross-sellings and attributes are checked only when the marketplace declares the
                // matching feature.
                if (this.marketplace.Supports(Features.CrossSellings))
                {
                    this.CheckCrossselling(artikel);
                }

                if (this.marketplace.Supports(Features.Attributes))
                {
                    this.CheckAttribute(artikel);
                }

                // Category links and images have no feature check and run for every content sync.
                this.CheckKategorieLink(artikel);
                this.CheckArtikelBilder(artikel);
            }

            // Variants are checked for every sync type, and the action is passed on to CheckVakos.
            this.CheckVakos(artikel, action);
        }
        #endregion CheckRest
    }
}
