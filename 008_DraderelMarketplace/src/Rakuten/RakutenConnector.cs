/*
 * Connects articles to Rakuten through a JSON request helper, creating products on first upload
 * and editing them afterwards. AddArtikel screens an article, reserves a product_art_no mapping,
 * posts products/addProduct and, once the product id comes back, pushes links, attributes and the
 * variant definition one request at a time. SetArtikel compares the stored variant-definition hash
 * with the article's own; a changed definition turns the update into a delete followed by
 * AddArtikel, otherwise products/editProduct is posted and links and attributes are rebuilt.
 * AddArtikel reads rakutenSettings, so OnCreate must have run first, and both methods report
 * through their onSuccess and onError callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;

namespace Draderel.Marketplace.Rakuten
{
    public partial class RakutenConnector : BatchMarketplaceConnector
    {
        /// <summary>
        /// Filled in OnCreate from the shop's Rakuten access settings via GetValidKey; stays null
        /// until then.
        /// </summary>
        private string apiKey;
        private string proxyUrl;
        /// <summary>
        /// Loaded in OnCreate; AddArtikel reads HandleToManyEigenschaften from it, so calling
        /// AddArtikel before OnCreate fails on a null reference.
        /// </summary>
        private global::Draderel.Common.Settings.Shops.RakutenShopSettings rakutenSettings;

        /// <summary>
        /// Translates the internal tax enum into the integer key the marketplace expects; the
        /// integers are not consecutive, so values must be looked up here and never computed from
        /// the enum's position.
        /// </summary>
        private readonly Dictionary<global::Draderel.Common.Interface.Steuer, int> steuerSchluesselMapping = new Dictionary<global::Draderel.Common.Interface.Steuer, int>()
        {
            {global::Draderel.Common.Interface.Steuer.MwSt19, 1},
            {global::Draderel.Common.Interface.Steuer.MwSt7, 2},
            {global::Draderel.Common.Interface.Steuer.NoMwSt, 3},
            {global::Draderel.Common.Interface.Steuer.MwSt10P7, 4},
            {global::Draderel.Common.Interface.Steuer.MwSt10, 10},
            {global::Draderel.Common.Interface.Steuer.MwSt12, 11},
            {global::Draderel.Common.Interface.Steuer.MwSt20, 12},
        };

        /// <summary>
        /// Gives the unit symbol used for base prices; a unit without an entry here has no symbol,
        /// so TryGetValue returns false and the indexer throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<global::Draderel.Common.Enums.Unit, string> basepriceUnitMapping = new Dictionary<global::Draderel.Common.Enums.Unit, string>()
        {
            {global::Draderel.Common.Enums.Unit.Milliliter, "ml"},
            {global::Draderel.Common.Enums.Unit.Liter, "l"},
            {global::Draderel.Common.Enums.Unit.Gramm, "g"},
            {global::Draderel.Common.Enums.Unit.KiloGramm, "kg"},
            {global::Draderel.Common.Enums.Unit.ZentiMeter, "cm"},
            {global::Draderel.Common.Enums.Unit.Meter, "m"},
            {global::Draderel.Common.Enums.Unit.QuadratMeter, "m²"},
            {global::Draderel.Common.Enums.Unit.KubikMeter, "m³"},
        };

        /// <summary>
        /// Upper bound on pictures per product that the base connector can use when preparing
        /// uploads.
        /// </summary>
        public override int MaxPicturesOnMarketplace => 10;

        public override long MaxArticleOnMarketplace => 100000;

        public override List<string> OnlyAllowedTags => onlyAllowedTags;

        /// <summary>
        /// Value handed to the base connector as a period in minutes.
        /// </summary>
        public override int SuppressMinutes => 30;

        /// <summary>
        /// The feature array passed to the base class declares which article operations this
        /// connector takes part in.
        /// </summary>
        public RakutenConnector(global::Draderel.Common.Database.Unicorn.UShop shop)
            : base(shop, "Rakuten", new[] {
                global::Draderel.Common.Enums.Features.AddArtikel, global::Draderel.Common.Enums.Features.ArtikelLink, global::Draderel.Common.Enums.Features.Attributes, global::Draderel.Common.Enums.Features.NativeVako, global::Draderel.Common.Enums.Features.ArtikelCustomVariants, global::Draderel.Common.Enums.Features.ArtikelMerkmale, global::Draderel.Common.Enums.Features.ArtikelPrices, global::Draderel.Common.Enums.Features.FreitextEigenschaften, global::Draderel.Common.Enums.Features.NativeVako, global::Draderel.Common.Enums.Features.ArtikelGtin, global::Draderel.Common.Enums.Features.ArtikelBasePrices, global::Draderel.Common.Enums.Features.ArtikelKodiCompatibility, global::Draderel.Common.Enums.Features.ArtikelMpn, global::Draderel.Common.Enums.Features.ArtikelHersteller, global::Draderel.Common.Enums.Features.ArtikelLieferzeit
            })
        {
            // The base class may pre-fill supported payment types, so the list is emptied first
            // and then rebuilt with exactly the types accepted here.
            this.SupportedZahlungsarten.Clear();
            this.SupportedZahlungsarten.Add(global::Draderel.Common.Interface.Zahlungsart.Allnet);
            this.SupportedZahlungsarten.Add(global::Draderel.Common.Interface.Zahlungsart.ECKarte);
            this.SupportedZahlungsarten.Add(global::Draderel.Common.Interface.Zahlungsart.Lastschriftverfahren);
            this.SupportedZahlungsarten.Add(global::Draderel.Common.Interface.Zahlungsart.Kreditkartenzahlung);
            this.SupportedZahlungsarten.Add(global::Draderel.Common.Interface.Zahlungsart.Vorrauskasse);
            this.SupportedZahlungsarten.Add(global::Draderel.Common.Interface.Zahlungsart.Paypal);
            this.SupportedZahlungsarten.Add(global::Draderel.Common.Interface.Zahlungsart.Nachnahme);
            this.SupportedZahlungsarten.Add(global::Draderel.Common.Interface.Zahlungsart.Barzahlung);
            this.SupportedZahlungsarten.Add(global::Draderel.Common.Interface.Zahlungsart.Ueberweisung);
            this.SupportedZahlungsarten.Add(global::Draderel.Common.Interface.Zahlungsart.Rechnungskauf);
            this.SupportedZahlungsarten.Add(global::Draderel.Common.Interface.Zahlungsart.Abholung);
            this.SupportedZahlungsarten.Add(global::Draderel.Common.Interface.Zahlungsart.Amazon);
            this.SupportedZahlungsarten.Add(global::Draderel.Common.Interface.Zahlungsart.ApplePay);
            // The proxy address is fixed at construction and is not read from the shop settings
            // loaded in OnCreate.
            proxyUrl = "http://storage.example/rakutenproxy.php";
        }

        public override void OnCreate()
        {
            // The base OnCreate runs first so that unicorn and Shop are ready before the settings
            // are loaded from them.
            base.OnCreate();
            rakutenSettings = global::Draderel.Common.Database.Unicorn.SettingsConnector.LoadSettings(unicorn, Shop, false).To<global::Draderel.Common.Settings.Shops.RakutenShopSettings>();
            // The access block of the settings is converted to the Rakuten access type, and only
            // the key it reports as valid is kept.
            apiKey = rakutenSettings.Access.To<global::Draderel.Common.Settings.Access.RakutenAccess>().GetValidKey();
        }

        public override void AddArtikel(global::Draderel.Common.Artikel artikel, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            // Each check below stops the upload before any mapping is created or request sent, so
            // a rejected article leaves no trace in the mapping table.
            global::Draderel.Common.Logging.Log.Transaction("Adding Artikel {0}", artikel);
            #region verifications
            if (!artikel.HasPrice)
            {
                global::Draderel.Common.Logging.Log.ReleaseVerbose("Artikel {0} has no price, rejected!", artikel);
                onError(ItemError.Artikel.Allgemeines.ArticleHasNoPrice.ToList());
                return;
            }
            if (artikel.Unverkaeuflich)
            {
                global::Draderel.Common.Logging.Log.ReleaseVerbose("Artikel {0} is Unverkaeuflich, rejected!", artikel);
                onError(ItemError.Artikel.Allgemeines.ArticleNotSellable.ToList());
                return;
            }
            // The shop filter applies only when re.ShopInsteadOfTrigger is positive and the
            // article carries a shop list; then an article is rejected unless one of its shops has
            // that WawiId. With ShopInsteadOfTrigger 0 or a null list, every article passes.
            if(artikel.Shops != null && re.ShopInsteadOfTrigger > 0 && !artikel.Shops.Any(artikelshop => artikelshop.WawiId == re.ShopInsteadOfTrigger))
            {
                onError(ItemError.Artikel.Allgemeines.ArticleNotActiveForThisShop.ToList());
                return;
            }
            // The variant check is wrapped so that an exception while reading Parent is only
            // logged; the article then continues as if it were not a variant.
            try 
            {
                // An article counts as a variant when it has a parent with a positive WawiId or is
                // a VakoArtikel instance; it may be uploaded on its own only when
                // re.ForceEmulatedVakos is set.
                if((artikel.Parent != null && artikel.Parent.WawiId > 0) || artikel is global::Draderel.Common.Interface.VakoArtikel)
                {
                    if(!re.ForceEmulatedVakos)
                    {
                        global::Draderel.Common.Logging.Log.ReleaseVerbose("Artikel {0} is VakoArtikel, rejected!", artikel);
                        onError(ItemError.Artikel.Varianten.VariantNotAllowedAsSingleArticle.ToList());
                        return;
                    }
                }
            } catch (Exception e)
            {
                global::Draderel.Common.Logging.Log.Warning(e, Shop);
            }
            // More than five Eigenschaften is allowed unless the shop setting says IgnoreArtikel;
            // with any other setting the article continues with all of its Eigenschaften.
            if(artikel.EigenschaftenNamen.Count > 5)
            {
                global::Draderel.Common.Logging.Log.ReleaseVerbose("Artikel {0} has to many (> 5) Eigenschaften", artikel);
                if(rakutenSettings.HandleToManyEigenschaften == global::Draderel.Common.Settings.Shops.RakutenShopSettings.HandleToManyEigenschaftenEnum.IgnoreArtikel)
                {
                    global::Draderel.Common.Logging.Log.ReleaseVerbose("Setting HandleToManyEigenschaften = IgnoreArtikel, Artikel {0}, rejected!", artikel);
                    return;
                }
            }
            // An article is turned away if it, or any of its VakoArtikel, has even one
            // Freitext-Eigenschaft.
            if(artikel.FreitextEigenschaften.Count > 0)
            {
                global::Draderel.Common.Logging.Log.ReleaseVerbose("Artikel {0} has (Pflicht-)Freifeld, rejected!", artikel);
                return;
            }
            foreach (var vako in artikel.VakoArtikel)
            {
                if (vako.FreitextEigenschaften.Count > 0)
                {
                    global::Draderel.Common.Logging.Log.ReleaseVerbose("Artikel {0} has (Pflicht-)Freifeld in Vako, rejected!", artikel);
                    return;
                }
            }
            #endregion
            // BuildArtikelParameters is called with the flag pair used for a new product;
            // SetArtikel passes false for the first flag when editing.
            var parameters = BuildArtikelParameters(artikel, true, false);
            // The mapping is created with status InProgress before the request is sent, and its
            // value becomes product_art_no; the error callback deletes it again so a failed add
            // does not leave a stale entry.
            parameters["product_art_no"] = global::Draderel.Common.Database.Unicorn.UMapping.GetOrCreateMapping(unicorn, Shop, artikel, StatusValue.InProgress);
            RequestJson<RakutenResult>("products/addProduct", parameters, success =>
            {
                // A missing ProductId is only logged; the null is still stored on the article and
                // in the database and is handed to onSuccess.
                if (success.ProductId == null)
                {
                    global::Draderel.Common.Logging.Log.Transaction("Rakuten returned no ProductId!", artikel);
                }
                artikel.ShopId = success.ProductId;

                // Storing the new shop id on the UArtikel row is best effort: a missing row is
                // skipped and an exception is logged, and the upload still counts as successful.
                try
                {
                    var uArtikel = global::Draderel.Common.Database.Unicorn.UArtikel.GetFromWawiId(unicorn, Shop, artikel);
                    if (uArtikel != null)
                    {
                        uArtikel.ShopArtId = artikel.ShopId;
                        unicorn.Save(uArtikel);
                    }
                }
                catch (Exception e) { global::Draderel.Common.Logging.Log.Warning(e, Shop); }

                // Links get WawiIds 0, 1, 2 … in list order, overwriting whatever ids they had; a
                // link whose upload throws still uses up its number, so with three links and the
                // second failing, the ids are still 0, 1 and 2.
                int subWawiArtId = 0;
                foreach (var link in artikel.ArtikelLinks)
                {
                    try
                    {
                        link.WawiId = subWawiArtId++;
                        AddArtikelLink(artikel, link);
                    }
                    catch (Exception e)
                    {
                        global::Draderel.Common.Logging.Log.Warning("Could not add ArtikelLink {0}", Shop, link);
                        global::Draderel.Common.Logging.Log.Warning(e, Shop);
                    }
                }
                // Attributes and Merkmale are merged into a single list keyed by Titel with an
                // exact, case-sensitive match; attributes are taken first, so a Merkmal whose
                // Titel matches an attribute is dropped. A null Titel throws inside Equals, which
                // is caught and logged, and that item is skipped.
                var attributesToAdd = new List<global::Draderel.Common.ArtikelAttribut>();
                foreach (var attribut in artikel.ArtikelAttribute)
                {
                    try
                    {
                        if (!attributesToAdd.Any(attributes => attributes.Titel.Equals(attribut.Titel)))
                        {
                            attributesToAdd.Add(attribut);
                        }
                    }
                    catch (Exception e) { global::Draderel.Common.Logging.Log.Warning(e, Shop); }
                }
                foreach (var merkmal in artikel.ArtikelMerkmale)
                {
                    try
                    {
                        if (!attributesToAdd.Any(attributes => attributes.Titel.Equals(merkmal.Titel)))
                        {
                            attributesToAdd.Add(merkmal);
                        }
                    }
                    catch (Exception e) { global::Draderel.Common.Logging.Log.Warning(e, Shop); }
                }
                // Titles in disallowedAttributes are skipped silently; every other attribute is
                // sent on its own, with empty callbacks, so its outcome does not affect the
                // overall result.
                foreach (var attribut in attributesToAdd)
                {
                    try
                    {
                        if (disallowedAttributes.Contains(attribut.Titel))
                        {
                            continue;
                        }
                        AddArtikelAttribut(artikel, attribut, s => { }, s => { });
                    }
                    catch (Exception e)
                    {
                        global::Draderel.Common.Logging.Log.Warning("Could not add ArtikelAttribut {0}", Shop, attribut);
                        global::Draderel.Common.Logging.Log.Warning(e, Shop);
                    }
                }
                // For a Vako article the variant definition is added last, after the product
                // exists; if it fails, the failure is only logged and onSuccess is still called.
                if (artikel.IsVako)
                {
                    try
                    {
                        AddArtikelVariantenDefinition(artikel, 0);
                    }
                    catch (Exception e)
                    {
                        global::Draderel.Common.Logging.Log.Warning("Could not add ArtikelVariantenDefinition", Shop);
                        global::Draderel.Common.Logging.Log.Warning(e, Shop);
                    }
                }
                onSuccess(success.ProductId);
            }, (error, message, parameter) =>
            {
                // Undoes the InProgress mapping reserved before the request, so a later AddArtikel
                // starts from a clean state.
                global::Draderel.Common.Database.Unicorn.UMapping.DeleteMapping(unicorn, Shop, artikel);

                // Logging the server message is wrapped in DoCatched so that a failure while
                // logging cannot stop onError from being called.
                global::Draderel.Common.Utils.ExceptionUtils.DoCatched(() => global::Draderel.Common.Logging.Log.Warning("Message: " + message, Shop), false, global::Draderel.Common.Logging.Log.LogLevel.Warning);
                onError(error.ToItemErrors(this));
            });
        }

        public override void SetArtikel(global::Draderel.Common.Artikel artikel, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            global::Draderel.Common.Logging.Log.Verbose("Updating Artikel {0}", artikel);
            #region verifications
            // Unlike AddArtikel, a missing price is reported here as PriceMustBeGreater0, and only
            // the price and shop filter are checked before editing.
            if (!artikel.HasPrice)
            {
                global::Draderel.Common.Logging.Log.Verbose("Artikel {0} has no price, rejected!", artikel);
                onError(ItemError.Artikel.Preise.PriceMustBeGreater0.ToList());
                return;
            }
            if(artikel.Shops != null && re.ShopInsteadOfTrigger > 0 && !artikel.Shops.Any(artikelshop => artikelshop.WawiId == re.ShopInsteadOfTrigger))
            {
                onError(ItemError.Artikel.Allgemeines.ArticleNotActiveForThisShop.ToList());
                return;
            }
            #endregion
            // The hash stored for the online product is compared with the article's current hash
            // to decide whether the variant structure can be updated in place.
            var variantDefinitionHashOnline = global::Draderel.Common.Database.Unicorn.UArtikel.GetVariantDefinitionHash(unicorn, Shop, artikel);
            var variantDefinitionHashShouldBe = artikel.VariantDefinitionHash;
            // With no hash online and one expected, the definition is added and the normal edit
            // continues. With neither hash present, nothing is done for variants.
            if(variantDefinitionHashOnline == null)
            {
                if(variantDefinitionHashShouldBe != null)
                {
                    global::Draderel.Common.Logging.Log.Transaction("Artikel {0} VariantDefinition needs to be added", artikel);
                    try
                    {
                        AddArtikelVariantenDefinition(artikel, 0);
                    }
                    catch (Exception e)
                    {
                        global::Draderel.Common.Logging.Log.Warning("Could not add ArtikelVariantenDefinition", Shop);
                        global::Draderel.Common.Logging.Log.Warning(e, Shop);
                    }
                }
            }
            else if(!String.Equals(variantDefinitionHashOnline, variantDefinitionHashShouldBe))
            {
                global::Draderel.Common.Logging.Log.Transaction("Artikel {0} VariantDefinition needs to be updated", artikel);
                try
                {
                    // A failed delete is only logged, so AddArtikel still runs afterwards; the
                    // outcome reaches the caller only through the onSuccess and onError passed on
                    // to AddArtikel.
                    DeleteeArtikel(artikel, s => { }, s => { });
                }
                catch (Exception e)
                {
                    global::Draderel.Common.Logging.Log.Warning("Could not delete Artikel", Shop);
                    global::Draderel.Common.Logging.Log.Warning(e, Shop);
                }
                try
                {
                    AddArtikel(artikel, onSuccess, onError);
                }
                catch (Exception e)
                {
                    global::Draderel.Common.Logging.Log.Warning("Could not add Artikel", Shop);
                    global::Draderel.Common.Logging.Log.Warning(e, Shop);
                }
                // Returning here keeps the editProduct request below from being sent for an
                // article that was just recreated.
                return;
            }
            var parameters = BuildArtikelParameters(artikel, false, false);
            // The edit is addressed by the product id stored on the article, not by the
            // product_art_no mapping used when adding.
            parameters["product_id"] = artikel.ShopId;
            RequestJson<RakutenResult>("products/editProduct", parameters, success =>
            {
                try {
                    // All links stored as in progress or uploaded are removed first. The current
                    // links are then added again with ids numbered from 0, so links dropped from the
                    // article disappear online.
                    var uArtikelToZap = global::Draderel.Common.Database.Unicorn.UArtikel.GetAllFromWawiId(unicorn, Shop, artikel, new global::Draderel.Common.ArtikelLink(), global::Draderel.Common.Interface.StatusValue.InProgress, global::Draderel.Common.Interface.StatusValue.Uploaded);
                    foreach (var uArtikelToZapSingle in uArtikelToZap)
                    {
                        try
                        {
                            // Each stored link is rebuilt just far enough to delete it: its shop
                            // id comes from ShopArtId and its WawiId from SubWawiArtId.
                            DeleteArtikelLink(artikel, new global::Draderel.Common.ArtikelLink() { ShopId = uArtikelToZapSingle.ShopArtId, WawiId = uArtikelToZapSingle.SubWawiArtId });
                        }
                        catch (Exception e)
                        {
                            global::Draderel.Common.Logging.Log.Warning("Could not delete ArtikelLink {0}", Shop, uArtikelToZapSingle.WawiArtId);
                            global::Draderel.Common.Logging.Log.Warning(e, Shop);
                        }
                    }

                    // Numbering starts at 0 again, matching the scheme used in AddArtikel, so the
                    // same link position keeps the same WawiId across updates.
                    int subWawiArtId = 0;
                    foreach (var link in artikel.ArtikelLinks)
                    {
                        try
                        {
                            link.WawiId = subWawiArtId++;
                            AddArtikelLink(artikel, link);
                        }
                        catch (Exception e)
                        {
                            global::Draderel.Common.Logging.Log.Warning("Could not add ArtikelLink {0}", Shop, link);
                            global::Draderel.Common.Logging.Log.Warning(e, Shop);
                        }
                    }

                    // Unlike AddArtikel, attributes and Merkmale are sent in two separate passes
                    // and are not merged by Titel, so matching titles are each sent once.
                    foreach (var attribut in artikel.ArtikelAttribute)
                    {
                        try
                        {
                            if(disallowedAttributes.Contains(attribut.Titel))
                            {
                                continue;
                            }
                            // A copy is sent instead of the article's own attribute, so replacing
                            // ShopId below leaves the article object unchanged.
                            var artikelAttribut = new global::Draderel.Common.ArtikelAttribut()
                            {
                                Titel = attribut.Titel,
                                Wert = attribut.Wert
                            };
                            artikelAttribut.ShopId = attribut.ShopId;
                            artikelAttribut.Message = attribut.Message;
                            artikelAttribut.Shop = attribut.Shop;
                            artikelAttribut.Status = attribut.Status;
                            artikelAttribut.WawiId = attribut.WawiId;
                            // A ShopId containing "-" is swapped for the ShopId of the stored
                            // Uploaded record for this attribute; if the lookup finds nothing or
                            // throws, the original ShopId is kept and no error is logged.
                            if(artikelAttribut.ShopId != null && artikelAttribut.ShopId.Contains("-"))
                            {
                                try {
                                    var uArtikelWithFreitext = global::Draderel.Common.Database.Unicorn.UArtikel.GetFromWawiId(unicorn, Shop, artikel, artikelAttribut, global::Draderel.Common.Interface.StatusValue.Uploaded);
                                    if(uArtikelWithFreitext != null)
                                    {
                                        var aArtikelWithFreitext = uArtikelWithFreitext.ToArtikel();
                                        if(aArtikelWithFreitext != null)
                                        {
                                            artikelAttribut.ShopId = aArtikelWithFreitext.ShopId;
                                        }
                                    }
                                }
                                catch {}
                            }


                            // Sent with empty callbacks; only a thrown exception is noticed, and
                            // it is logged by the catch below before the loop moves on to the next
                            // attribute.
                            SettArtikelAttribut(artikel, artikelAttribut, s => { }, s => { });

                        }
                        catch (Exception e)
                        {
                            global::Draderel.Common.Logging.Log.Warning(e, Shop);
                        }
                    }
                    foreach (var merkmal in artikel.ArtikelMerkmale)
                    {
                        try
                        {
                            if (disallowedAttributes.Contains(merkmal.Titel))
                            {
                                continue;
                            }
                            // Merkmale go through the same copy, ShopId lookup and
                            // SettArtikelAttribut path as the attributes above.
                            var artArtikelMerkmal = new global::Draderel.Common.ArtikelAttribut()
                            {
                                Titel = merkmal.Titel,
                                Wert = merkmal.Wert
                            };
                            artArtikelMerkmal.ShopId = merkmal.ShopId;
                            artArtikelMerkmal.Message = merkmal.Message;
                            artArtikelMerkmal.Shop = merkmal.Shop;
                            artArtikelMerkmal.Status = merkmal.Status;
                            artArtikelMerkmal.WawiId = merkmal.WawiId;
                            if (artArtikelMerkmal.ShopId != null && artArtikelMerkmal.ShopId.Contains("-"))
                            {
                                try
                                {
                                    var uArtikelWithFreitext = global::Draderel.Common.Database.Unicorn.UArtikel.GetFromWawiId(unicorn, Shop, artikel, artArtikelMerkmal, global::Draderel.Common.Interface.StatusValue.Uploaded);
                                    if (uArtikelWithFreitext != null)
                                    {
                                        var aArtikelWithFreitext = uArtikelWithFreitext.ToArtikel();
                                        if (aArtikelWithFreitext != null)
                                        {
                                            artArtikelMerkmal.ShopId = aArtikelWithFreitext.ShopId;
                                        }
                                    }
                                }
                                catch { }
                            }

                            SettArtikelAttribut(artikel, artArtikelMerkmal, s => { }, s => { });

                        }
                        catch (Exception e)
                        {
                            global::Draderel.Common.Logging.Log.Warning(e, Shop);
                        }
                    }
                } catch (Exception e)
                {
                    global::Draderel.Common.Logging.Log.Verbose(e);
                }
                // A successful edit of a Vako article reschedules its variants as modifications,
                // so they are pushed again after the parent; a failed reschedule is only logged.
                if (artikel.IsVako)
                {
                    try
                    {
                        global::Draderel.Common.Database.Unicorn.UVariant.ReSchedule(unicorn, artikel, Shop, global::Draderel.Common.Interface.ActionValue.Mod, "RakutenConnector: Article was successfully updated and was, has or is vako, so also reschedule variants");
                    }
                    catch (Exception e)
                    {
                        global::Draderel.Common.Logging.Log.Warning("Could not reshedule variants for mod", Shop);
                        global::Draderel.Common.Logging.Log.Warning(e, Shop);
                    }
                }
                // onSuccess receives null here, since the shop id does not change on an edit.
                onSuccess(null);

            }, (error, message, parameter) =>
            {
                // The errors are checked in order, and the first one with code 41 or 2210 decides
                // the result: 41 becomes ShopIdIsInvalid and 2210 becomes ArticleNotFound. If
                // neither appears, the whole error is converted through ToItemErrors.
                if (error.Errors != null)
                {
                    foreach (var err in error.Errors)
                    {
                        if (err.Code == 41)
                        {
                            onError(ItemError.Artikel.Allgemeines.ShopIdIsInvalid.ToList());
                            return;
                        }
                        if (err.Code == 2210)
                        {
                            onError(ItemError.Artikel.Allgemeines.ArticleNotFound.ToList());
                            return;
                        }
                    }
                }
                global::Draderel.Common.Utils.ExceptionUtils.DoCatched(() => global::Draderel.Common.Logging.Log.Warning("Message: " + message, Shop), false, global::Draderel.Common.Logging.Log.LogLevel.Warning);
                onError(error.ToItemErrors(this));
            });

        }
    }
}
