/*
 * Maps cross-sellings, article attributes, category links, categories, orders, shipping states and
 * cancellations onto JSON requests sent through RequestJson. Each operation builds a parameter
 * dictionary, makes the request with a success and an error callback, and passes the result on
 * through the caller's onSuccess or onError. Some remote error codes are turned into success or
 * into specific item errors. When editing an attribute fails, the code deletes the attribute and
 * then adds it again. The list readers page by changing the same parameter dictionary and repeat
 * until the paging info shows no next page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Settings.Shops;
using Draderel.Common.Utils;
using Draderel.Utils;
using Draderel.Common.Database.Unicorn;
using Draderel.Common;

namespace Draderel.Marketplace.Rakuten {
    public partial class RakutenConnector : BatchMarketplaceConnector {

        #region Crossellings
        /// <summary>
        /// Sends the product id, the cross article number shortened by Cut to 30 characters, and
        /// reverse set to true. The caller's onSuccess is always called with null, because this
        /// endpoint returns no id worth storing.
        /// </summary>
        public override void DeleteCrossselling(Artikel artikel, CrossSelling crossArtikel, Action<string> onSuccess, Action<List<ItemError>> onError) {
            Log.Transaction("Deleting ArtikelQuerverkauf from Artikel {0}", artikel);

            var parameters = new Dictionary<string, object>();
            parameters["product_id"] = artikel.ShopId;
            parameters["cross_selling_product_art_no"] = crossArtikel.ArtikelNummer.Cut(30, Points.Right);
            parameters["reverse"] = true;
            RequestJson("products/deleteProductCrossSelling", parameters, success => {
                onSuccess(null);
            }, (error, message, parameter) => {
                // Goes through the returned errors in order. The first one with code 2920 is
                // reported as success, so removing a cross-selling from a product that is already
                // gone does not fail. Any other error list is converted as a whole through
                // ToItemErrors.
                if (error.Errors != null) {
                    foreach (var rError in error.Errors) {
                        // product not found
                        if (rError.Code == 2920) {
                            onSuccess(null);
                            return;
                        }
                    }
                }
                onError(error.ToItemErrors(this));
            });
        }
        #endregion

        #region Attribute
        #region Create
        /// <summary>
        /// Add attribute for article
        /// </summary>
        public override void AddArtikelAttribut(Artikel artikel, ArtikelAttribut artikelAttribut, Action<string> onSuccess, Action<List<ItemError>> onError) {
            // Precondition: both title and value must have content. If either is missing, no
            // request is sent and the caller gets AttributeValueMissing.
            if (!artikelAttribut.Titel.HasContent() || !artikelAttribut.Wert.HasContent()) {
                Log.Info("ArtikelAttribut from Artikel {0} has no Titel or Value => asserted", artikel);
                onError(ItemError.Artikel.Attribute.AttributeValueMissing.ToList());
                return;
            }

            Log.Transaction("Adding ArtikelAttribut to Artikel {0}", artikel);

            // The dictionary can come back empty when title or value is empty after stripping, or
            // when the title is one of the excluded names. The later ContainsKey check handles
            // that case.
            var parameters = BuildArtikelAttribut(artikel, artikelAttribut);
            // try to get attribute if exists in shop by mapping
            try {
                // Reuses an existing remote attribute with the same title and value and a shop id,
                // so no duplicate is added. If parameters has no "title" key, the indexer throws
                // and the empty catch passes control on to the add branch, as does any other
                // exception in the lookup.
                var existingAttributes = GetAttributes(artikel);
                if (existingAttributes != null && existingAttributes.Count > 0 && existingAttributes.Any(attribut => attribut.ShopId.HasContent() && attribut.Titel.Equals(parameters["title"]) && attribut.Wert.Equals(parameters["value"]))) {
                    // Uses the same predicate as the Any check above, so First always finds the
                    // match that Any found.
                    artikelAttribut.ShopId = existingAttributes.First(attribut => attribut.ShopId.HasContent() && attribut.Titel.Equals(parameters["title"]) && attribut.Wert.Equals(parameters["value"])).ShopId;
                    // Erfolg an Datenbank melden
                    UArtikel.Success(unicorn, Shop, artikel, artikelAttribut, string.Empty);
                    onSuccess(artikelAttribut.ShopId);
                    return;
                }
            } catch {
            }

            if (parameters.ContainsKey("title") && parameters.ContainsKey("value")) {
                RequestJson("products/addProductAttribute", parameters, success => {
                    // no attribute id => log that
                    if (success.AttributeId == null) {
                        Log.Transaction("Rakuten returned no AttributeId!", artikel);
                    }

                    artikelAttribut.ShopId = success.AttributeId;
                    // Erfolg an Datenbank melden
                    UArtikel.Success(unicorn, Shop, artikel, artikelAttribut, string.Empty);
                    onSuccess(artikelAttribut.ShopId);
                }, (error, message, parameter) => {
                    onError(error.ToItemErrors(this));
                });
            } else {
                // In this branch only the database is told of success. Neither onSuccess nor
                // onError is invoked.
                Log.Transaction("Skip empty attribute");
                UArtikel.Success(unicorn, Shop, artikel, artikelAttribut, string.Empty);
            }
        }
        /// <summary>
        /// Set attribute for article.
        /// </summary>
        public override void SetArtikelAttribut(Artikel artikel, ArtikelAttribut artikelAttribut, Action<string> onSuccess, Action<List<ItemError>> onError) {
            // An edit is tried only when ShopId has content and, compared in lower case, does not
            // contain "attribut". For example, "Attribut-3" or an empty ShopId both go to
            // AddArtikelAttribut instead.
            if (artikelAttribut.ShopId.HasContent() && !artikelAttribut.ShopId.ToLower().Contains("attribut")) {
                Log.Transaction("Updating ArtikelAttribut from Artikel {0}", artikel);

                var parameters = BuildArtikelAttribut(artikel, artikelAttribut);

                // If the cleaned title or value came out empty, the remote attribute is deleted
                // instead of edited. The caller's callbacks go to the delete.
                if (parameters.ContainsKey("title") && parameters.ContainsKey("value")) {
                    parameters["attribute_id"] = artikelAttribut.ShopId;
                    // On a successful edit only the database is updated; the caller's onSuccess is
                    // not invoked on this path.
                    RequestJson("products/editProductAttribute", parameters, success => {
                        // Erfolg an Datenbank melden
                        UArtikel.Success(unicorn, Shop, artikel, artikelAttribut, string.Empty);
                    }, (error, message, parameter) => {
                        // Exceptions are from inside => they will be handled there
                        ExceptionUtils.DoCatched(() => {
                            // If the edit fails, the attribute is deleted and then added again
                            // with the caller's callbacks. The caller hears the result either from
                            // the add or from the delete's error.
                            DeleteArtikelAttribut(artikel, artikelAttribut, suc => {
                                AddArtikelAttribut(artikel, artikelAttribut, onSuccess, onError);
                            }, onError);
                        }, false);
                    });
                } else {
                    DeleteArtikelAttribut(artikel, artikelAttribut, onSuccess, onError);
                    return;
                }
            } else {
                AddArtikelAttribut(artikel, artikelAttribut, onSuccess, onError);
            }
        }
        #endregion

        #region Remove
        /// <summary>
        /// Remove attribute from article.
        /// </summary>
        public override void DeleteArtikelAttribut(Artikel artikel, ArtikelAttribut artikelAttribut, Action<string> onSuccess, Action<List<ItemError>> onError) {
            // Sends only attribute_id. After remote success the local record is removed with
            // UArtikel.Delete, and then onSuccess is called with null.
            Log.Transaction("Deleting ArtikelAttribut from Artikel {0}", "");

            var parameters = new Dictionary<string, object>();
            parameters["attribute_id"] = artikelAttribut.ShopId;

            RequestJson("products/deleteProductAttribute", parameters, success => {
                UArtikel.Delete(unicorn, Shop, artikel, artikelAttribut);
                onSuccess(null);
            }, (error, message, parameter) => {
                onError(error.ToItemErrors(this));
            });
        }
        #endregion
        #region Helper
        /// <summary>
        /// Build ArtikelAttribut paramter
        /// </summary>
        /// <param name="artikel"></param>
        /// <param name="artikelAttribut"></param>
        /// <returns></returns>
        private static Dictionary<string, object> BuildArtikelAttribut(Artikel artikel, ArtikelAttribut artikelAttribut) {
            // A value longer than 203 characters becomes its first 200 characters plus "...",
            // which is 203 again. A 250-character value gives 203 characters, and a value of
            // exactly 203 characters is kept whole.
            string value = artikelAttribut.Wert;
            if (value != null && value.Length > 203)
            {
                value = value.Substring(0, 200) + "...";
            }

            var parameters = new Dictionary<string, object>();
            // The title has HTML and disallowed tags stripped, any remaining angle brackets
            // removed, and is then limited to 50 characters with Cut using Points.Middle.
            var title = artikelAttribut.Titel.StripHtml().StripTags(disallowedTags).Replace("<", "").Replace(">", "").Cut(50, Points.Middle);
            var wert = value.StripHtml().StripTags(disallowedTags);
            // The three keys are set only when both the title and the value have content and the
            // trimmed, lower-cased title is neither "dhlkat" nor "googlekat". Otherwise the
            // dictionary stays empty.
            if (title.HasContent() && wert.HasContent() && !title.ToLower().Trim().Equals("dhlkat") && !title.ToLower().Trim().Equals("googlekat")) {
                parameters["product_id"] = artikel.ShopId;
                parameters["title"] = title;
                parameters["value"] = wert;
            }

            return parameters;
        }
        #endregion
        #endregion

        #region Kategorie Zuweisung
        #region Create
        /// <summary>
        /// Add category link to article
        /// </summary>
        public override void AddKategorieLink(Artikel artikel, Kategorie kategorie, Action<string> onSuccess, Action<List<ItemError>> onError) {
            // Kategorie noch nicht hochgeladen: benutze Trick und versuche es später erneut
            if (kategorie.ShopId.HasContent() && kategorie.ShopId.ToLower().Contains("kategorie-")) {
                // A ShopId containing "kategorie-" in any case, such as "Kategorie-12", sends no
                // request. It is returned as an ItemError built with true as its second argument.
                onError(new ItemError("Kategorie ist noch nicht hochgeladen, probiere ArtikelKategorieLink später erneut", true).ToList());
                return;
            }

            Log.Transaction("Adding Kategorie {1} to Artikel {0}", artikel, kategorie);

            // Links by remote ids only: the article's ShopId and the category's ShopId.
            var parameters = BuildArtikelKategorieZuweisung(artikel, kategorie);

            RequestJson("products/addProductToShopCategory", parameters, success => {
                onSuccess(null);
            }, (error, message, parameter) => {
                onError(error.ToItemErrors(this));
            });
        }
        /// <summary>
        /// Build ArtikelKategorieZuweisung paramter
        /// </summary>
        /// <param name="artikel"></param>
        /// <param name="kategorie"></param>
        /// <returns></returns>
        private static Dictionary<string, object> BuildArtikelKategorieZuweisung(Artikel artikel, Kategorie kategorie) {
            var parameters = new Dictionary<string, object>();
            parameters["product_id"] = artikel.ShopId;
            parameters["shop_category_id"] = kategorie.ShopId;
            return parameters;
        }
        #endregion

        #region Remove
        /// <summary>
        /// Remove category link from article
        /// </summary>
        public override void DeleteKategorieLink(Artikel artikel, Kategorie kategorie, Action<string> onSuccess, Action<List<ItemError>> onError) {
            // The parameters are built before the check below, but the early-return branch does
            // not use them.
            Log.Transaction("Remove Kategorie {1} from Artikel {0}", artikel, kategorie);
            var parameters = new Dictionary<string, object>();
            parameters["product_id"] = artikel.ShopId;
            parameters["shop_category_id"] = kategorie.ShopId;

            // Kategorie nicht hochgeladen: einfach löschmeldung bestätigen
            if (kategorie.ShopId.HasContent() && kategorie.ShopId.ToLower().Contains("kategorie-")) {
                // A link to a category that has no remote id yet cannot exist remotely, so the
                // deletion is confirmed without a request.
                onSuccess(null);
                return;
            }

            RequestJson("products/deleteProductFromShopCategory", parameters, success => {
                onSuccess(null);
            }, (error, message, parameter) => {
                onError(error.ToItemErrors(this));
            });
        }
        #endregion
        #endregion

        #region Kategorie
        #region Add
        /// <summary>
        /// Kategorie hinzufügen
        /// </summary>
        public override void AddKategorie(Kategorie kategorie, Action<string> onSuccess, Action<List<ItemError>> onError) {
            // Settings are loaded for each category. external_shop_category_id carries the WawiId,
            // which is the key that the single GetKategorie later filters by. The returned
            // ShopCategoryId, null included, goes to onSuccess.
            Log.Transaction("Adding Kategorie {0}", kategorie);
            var settings = SettingsConnector.LoadSettings(unicorn, Shop, kategorie);
            var parameters = BuildKategorieParameters(kategorie, settings, this.rakutenSettings);
            parameters["external_shop_category_id"] = kategorie.WawiId;

            RequestJson("categories/addShopCategory", parameters, success => {
                if (success.ShopCategoryId == null) {
                    Log.Transaction("Rakuten returned no ShopCategoryId!");
                }
                onSuccess(success.ShopCategoryId);
            }, (error, message, parameter) => {
                onError(error.ToItemErrors(this));
            });
        }
        #endregion

        #region Set
        /// <summary>
        /// Kategorie aktualisieren
        /// </summary>
        public override void SetKategorie(Kategorie kategorie, Action<string> onSuccess, Action<List<ItemError>> onError) {
            // Uses the same parameters as AddKategorie, but with shop_category_id instead of the
            // external id. Error code 4110 becomes CategoryNotFound; all other errors are
            // converted as a whole.
            Log.Transaction("Updating Kategorie {0}", kategorie);
            var settings = SettingsConnector.LoadSettings(unicorn, Shop, kategorie);
            var parameters = BuildKategorieParameters(kategorie, settings, this.rakutenSettings);
            parameters["shop_category_id"] = kategorie.ShopId;

            RequestJson("categories/editShopCategory", parameters, success => {
                onSuccess(null);
            }, (error, message, parameter) => {
                if (error.Errors != null) {
                    foreach (var rError in error.Errors) {
                        // if the category (shop_category_id) is not found
                        if (rError.Code == 4110) {
                            onError(ItemError.Kategorien.CategoryNotFound.ToList());
                            return;
                        }
                    }
                }
                onError(error.ToItemErrors(this));
            });
        }
        #endregion

        #region Helper
        /// <summary>
        /// Do add and set Json
        /// </summary>
        /// <param name="kategorie"></param>
        /// <param name="settings"></param>
        /// <param name="rakutenSettings"></param>
        /// <returns></returns>
        private static Dictionary<string, object> BuildKategorieParameters(Kategorie kategorie, KategorieSettings settings, RakutenShopSettings rakutenSettings) {
            // The parent's ShopId is sent as it is, whatever its value, and only when an
            // OberKategorie exists. A top-level category gets no parent key.
            var parameters = new Dictionary<string, object>();
            if (kategorie.OberKategorie != null) {
                parameters["parent_shop_category_id"] = kategorie.OberKategorie.ShopId;
            }

            var name = kategorie.Name;
            // An empty name is replaced by Constants.NotNamed, so the name field always has
            // content.
            parameters["name"] = name.HasContent() ? name : Constants.NotNamed;

            var desc = kategorie.Beschreibung;
            // The description is cleaned, then URL-encoded as UTF-8, and only then cut to 499
            // characters. The limit therefore counts encoded characters: an "ä" becomes "%C3%A4",
            // which counts as 6.
            parameters["description"] = desc != null ? HttpUtility.UrlEncode(desc.StripTags(disallowedTags).StripControlCharacters(), Encoding.UTF8).FixEncode().Cut(499, Points.Right) : null;

            parameters["layout"] = settings.RakutenLayout;
            parameters["product_order"] = settings.RakutenSortierenNach;
            parameters["visible"] = settings.RakutenSichtbar;
            parameters["position"] = kategorie.KategoriePosition;

            // The meta fields have special characters removed and are cut to 70, 150 and 170
            // characters with Points.None.
            parameters["meta_title"] = kategorie.MetaTitle.RemoveSonderzeichen().Cut(70, Points.None);
            parameters["meta_keywords"] = kategorie.MetaKeywords.RemoveSonderzeichen().Cut(150, Points.None);
            parameters["meta_description"] = kategorie.MetaDesc.RemoveSonderzeichen().Cut(170, Points.None);

            // This runs after the description is built, so the setting overrides it with null. A
            // null rakutenSettings keeps the description.
            if (rakutenSettings != null && rakutenSettings.NoCategoryDescription) {
                parameters["description"] = null;
            }

            return parameters;
        }
        #endregion
        #region Bulk get
        /// <summary>
        /// Calls onKategorie for each category that converts. In reverse mode, a first request
        /// without a page only reads the total page count and starts from the last page. For
        /// example, Pages = 4 gives requests for pages 4, 3, 2 and 1. Forward mode starts with no
        /// page parameter and moves up.
        /// </summary>
        public override void GetKategorie(Action<Kategorie> onKategorie, bool reverse) {
            var parameters = new Dictionary<string, object>();
            bool finished = false;

            // Reverse: start with the last page
            if (reverse) {
                RequestJson("categories/getShopCategories", parameters, success => {
                    var categories = success.Categories;
                    if (categories != null && categories.Paging != null && categories.Paging.Count > 0) {
                        var page = categories.Paging[0];
                        if (page != null) {
                            parameters["page"] = page.Pages;
                        }
                    }
                }, (error, message, parameter) => {
                });
            }

            while (!finished) {
                // finished is set to true before each request, and only the success callback sets
                // it back to false when another page exists. An error, or a response without
                // paging, ends the loop. If the callback has not run before the condition is
                // checked, the loop also stops after one request.
                finished = true;
                RequestJson("categories/getShopCategories", parameters, success => {
                    var categories = success.Categories;
                    if (categories != null) {
                        if (categories.Categories != null) {
                            foreach (var rakutenCategory in categories.Categories) {
                                try {
                                    // A category that fails to convert is logged and skipped, so
                                    // one bad entry does not stop the paging.
                                    onKategorie(rakutenCategory.ToKategorie());
                                } catch (Exception ex) {
                                    Log.Warning("Could not convert order", Shop);
                                    Log.Warning(ex, Shop);
                                }
                            }
                        }

                        if (categories.Paging != null && categories.Paging.Count > 0) {
                            var page = categories.Paging[0];
                            if (page != null) {
                                if (reverse) {
                                    // Reverse paging stops after page 1. Forward paging stops when
                                    // Page reaches Pages.
                                    if (1 < page.Page) {
                                        parameters["page"] = page.Page - 1;
                                        finished = false;
                                    }
                                }
                                else {
                                    if (page.Page < page.Pages) {
                                        parameters["page"] = page.Page + 1;
                                        finished = false;
                                    }
                                }
                            }
                        }
                    }
                }, (error, message, parameter) => {
                });
            }

        }
        #endregion
        #region Single get
        /// <summary>
        /// Looks up the remote category whose external id equals the local WawiId. It returns the
        /// first entry with content that converts, or null when there is none, when the request
        /// fails, or when every conversion throws. The return inside the loop only leaves the
        /// callback, which ends the search.
        /// </summary>
        public override Kategorie GetKategorie(Kategorie kategorie) {
            Kategorie rakutenKategorie = null;

            var parameters = new Dictionary<string, object>();
            parameters["external_shop_category_id"] = kategorie.WawiId;
            RequestJson("categories/getShopCategories", parameters, success => {
                var categories = success.Categories;
                if (categories != null && categories.Categories != null) {
                    foreach (var rakutenCategory in categories.Categories) {
                        // isset
                        if (rakutenCategory.HasContent()) {
                            try {
                                rakutenKategorie = rakutenCategory.ToKategorie();
                                return;
                            } catch (Exception ex) {
                                Log.Warning("Could not convert kategorie", Shop);
                                Log.Warning(ex, Shop);
                            }
                        }
                    }
                }
            }, (error, message, parameter) => {
            });

            return rakutenKategorie;
        }
        #endregion

        #region Remove
        /// <summary>
        /// Kategorie entfernen
        /// </summary>
        public override void DeleteKategorie(Kategorie kategorie, Action<string> onSuccess, Action<List<ItemError>> onError) {
            // Deletes by remote ShopId. Error code 4210 becomes CategoryNotFound, like code 4110
            // in SetKategorie.
            Log.Transaction("Deleting Kategorie {0}", kategorie);
            var parameters = new Dictionary<string, object>();
            parameters["shop_category_id"] = kategorie.ShopId;

            RequestJson("categories/deleteShopCategory", parameters, success => {
                onSuccess(null);
            }, (error, message, parameter) => {
                if (error.Errors != null) {
                    foreach (var rError in error.Errors) {
                        // category not found
                        if (rError.Code == 4210) {
                            onError(ItemError.Kategorien.CategoryNotFound.ToList());
                            return;
                        }
                    }
                }
                onError(error.ToItemErrors(this));
            });
        }
        #endregion
        #endregion

        #region Bestellungen
        /// <summary>
        /// Gathers orders from midnight today minus BestellungZeitraum days. For example, 7 means
        /// from 00:00 seven days ago. Editable orders are always fetched; pending orders are added
        /// only when BestellungArt is Alle. Both passes share one dictionary, and DoPaging removes
        /// "page" afterwards, so the second status starts again from the first page.
        /// </summary>
        public override List<Bestellung> Bestellungen {
            get {
                var parameters = new Dictionary<string, object>();
                var days = (int)re.BestellungZeitraum;
                Log.ReleaseVerbose("Check for new rakuten orders since {0} days", days);

                parameters["from"] = DateTime.Today.AddDays(-1 * days);
                var bestellungen = new List<Bestellung>();

                // Editable
                parameters["status"] = "editable";
                DoPaging(parameters, bestellungen);

                // Pending
                if (re.BestellungArt == ShopSettings.BestellungArtEnum.Alle) {
                    parameters["status"] = "pending";
                    DoPaging(parameters, bestellungen);
                }

                return bestellungen;
            }
        }

        /// <summary>
        /// Appends every converted, non-null order to the given list, page by page. A bad order is
        /// logged and skipped. An exception anywhere in a page's handling is logged and ends the
        /// paging, because finished stays true.
        /// </summary>
        private void DoPaging(Dictionary<string, object> parameters, List<Bestellung> bestellungen) {
            bool finished = false;
            while (!finished) {
                finished = true;

                RequestJson("orders/getOrders", parameters, success => {
                    try {
                        var orders = success.Orders;
                        if (orders != null) {
                            if (orders.Orders != null) {
                                foreach (var rOrder in orders.Orders) {
                                    try {
                                        var bestellung = rOrder.ToBestellung(unicorn, Shop, re);

                                        if (bestellung != null) {
                                            bestellungen.Add(bestellung);
                                        }
                                    } catch (Exception ex) {
                                        Log.Warning("Could not convert order", Shop);
                                        Log.Warning(ex, Shop);
                                    }
                                }
                            }

                            // success.Orders is the same object as orders, so the null check above
                            // also covers it here.
                            if (success.Orders.Paging != null && success.Orders.Paging.Count > 0) {
                                var page = success.Orders.Paging[0];
                                // has next page
                                if (page.Page < page.Pages) {
                                    parameters["page"] = page.Page + 1;
                                    finished = false;
                                }
                            }
                        }
                    } catch (Exception ex) {
                        Log.ReleaseVerbose("Error on process rakuten order, check log level warning!");
                        Log.Warning(ex, Shop);
                    }
                }, (error, message, parameter) => {
                    Log.Warning("Error on getting orders. {0}", Shop, message);
                });
            }
            // finished => Revert to initial Parametes
            parameters.Remove("page");
        }
        #endregion

        #region Info
        /// <summary>
        /// Only the first VersandInfo of the first delivery note is sent. If there is none, no
        /// request is made and neither callback is invoked. Carrier and tracking number are added
        /// only when the mapped provider is a key of allowedLogistiker and a tracking number
        /// exists. A failed mapping is logged, and the order is still marked as shipped without
        /// tracking.
        /// </summary>
        public override void SetVersendet(BestellVersandInfo info, Action<VersandInfo> onSuccess, Action<List<ItemError>> onError) {
            var tryTracking = false;
            // One tracking is enough
            if (info.LieferscheinVersandInfos.Count > 0 && info.LieferscheinVersandInfos[0].VersandInfos.Count > 0) {
                var fInfo = info.LieferscheinVersandInfos[0].VersandInfos[0];

                var parameters = new Dictionary<string, object>();
                // The "dhl" flag is sent only when it is true; otherwise the key is left out.
                if (fInfo.DhlRahmenvertrag) {
                    parameters["dhl"] = true;
                }
                parameters["order_no"] = info.Bestellung.ShopId;

                // add logistic provider
                try {
                    var provider = fInfo.TryMapVersandDienstleister();
                    if (allowedLogistiker.ContainsKey(provider) && fInfo.TrackingNummer != null && fInfo.TrackingNummer.HasContent()) {
                        parameters["carrier"] = allowedLogistiker[provider];
                        parameters["tracking_number"] = fInfo.TrackingNummer;
                        tryTracking = true;
                    }
                } catch (Exception ex) {
                    Log.Warning(ex, Shop);
                }

                // On success the VersandInfo that was actually sent is passed back, not the whole
                // BestellVersandInfo.
                RequestJson("orders/setOrderShipped", parameters, success => {
                    onSuccess(fInfo);
                }, (error, message, parameter) => {
                    onError(error.ToItemErrors(this));
                });
            }
        }

        /// <summary>
        /// Needs only the order's ShopId as order_no. onSuccess receives null because there is no
        /// VersandInfo here.
        /// </summary>
        public override void SetInLogistics(BestellVersandInfo info, Action<VersandInfo> onSuccess, Action<List<ItemError>> onError) {
            var parameters = new Dictionary<string, object>();
            parameters["order_no"] = info.Bestellung.ShopId;

            RequestJson("orders/setOrderInLogistics", parameters, success => {
                onSuccess(null);
            }, (error, message, parameter) => {
                onError(error.ToItemErrors(this));
            });
        }
        #endregion

        #region Storno
        /// <summary>
        /// Reads cancelled orders through the same paging as Bestellungen. Here "from" is sent as a
        /// formatted string, which is always at 00:00:00 because it is based on DateTime.Today.
        /// Each converted order is wrapped as a Storno with the reason
        /// BestellabbruchTechnischerGrundShopExtension.
        /// </summary>
        public override List<Storno> GetStorno(int days) {
            var stornos = new List<Storno>();
            var parameters = new Dictionary<string, object>();
            parameters["status"] = "cancelled";
            parameters["from"] = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Today.AddDays(-1 * days));
            var bestellungs = new List<Bestellung>();

            DoPaging(parameters, bestellungs);

            foreach (var bestellung in bestellungs) {
                stornos.Add(new Storno(bestellung, StornoReason.BestellabbruchTechnischerGrundShopExtension));
            }

            return stornos;
        }
        #endregion
    }
}
