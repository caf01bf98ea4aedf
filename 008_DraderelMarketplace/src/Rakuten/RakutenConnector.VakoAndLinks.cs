/*
 * Sends an article's variants, links and cross-selling entries to the marketplace's JSON product
 * API through RequestJson, and reports the outcome through callbacks or UArtikel status records.
 * AddVako and SetVako both build their request with BuildArtikelMultiVariante, which flattens the
 * variant's properties, identifiers, prices, stock and delivery into one parameter dictionary.
 * When an add fails because the variant already exists, AddVako searches the product's variants
 * for one with the same properties, adopts its id and pushes the current data through SetVako.
 * Link URLs are checked for reachability before sending, with each result cached in ULinkCache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI.WebControls;
using Draderel.Common;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Utils;
using Draderel.Utils;
using Draderel.Wawi;
using Double = System.Double;

namespace Draderel.Marketplace.Rakuten {
    public partial class RakutenConnector : BatchMarketplaceConnector {

        /// <summary>
        /// Adds one variant under an already uploaded article and passes the new variant id to
        /// onSuccess. The retry flag allows one second attempt after the variant definitions are
        /// created, because the recursive call passes false.
        /// </summary>
        public void AddVako(Artikel artikel, VakoArtikel vakoArtikel, Action<string> onSuccess, Action<List<ItemError>> onError, bool retry) {
            Draderel.Common.Logging.Log.Transaction("Adding Vako {1} to Artikel {0}", artikel, vakoArtikel);


            // Articles with free-text properties return here without calling onSuccess or onError.
            if (artikel.FreitextEigenschaften.Count > 0) {
                Draderel.Common.Logging.Log.Transaction("Artikel {0} has FreitextEigenschaften, rejected!", artikel, vakoArtikel);
                return;
            }

            // The mapping is created before the property check, so each early failure below
            // deletes it again to avoid leaving an unused variant number behind.
            vakoArtikel.ArtikelNummer = UMapping.GetOrCreateMapping(unicorn, Shop, vakoArtikel, 50);

            if (vakoArtikel.Eigenschaften.Count == 0) {
                UMapping.DeleteMapping(unicorn, Shop, vakoArtikel);
                onError(new ItemError("Keine Eigenschaften im VakoArtikel gefunden", true).ToList());
                return;
            }

            // add: true makes the builder include product_id, variant_art_no, isbn and mpn, which
            // the edit request in SetVako leaves out.
            Dictionary<string, object> parameter = BuildArtikelMultiVariante(artikel, vakoArtikel, add: true);

            RequestJson("products/addProductMultiVariant", parameter,
                success => {
                    if (success.VariantId == null) {
                        Draderel.Common.Logging.Log.Transaction("Rakuten returned no VariantId!", artikel);
                    }
                    onSuccess(success.VariantId);
                },
 (error, message, parm2) => {
     var errors = error.ToItemErrors(this);
     // A missing variant property triggers creation of the article's variant definitions, then a
     // single re-add with retry false.
     if (retry && errors != null) {
         if (errors.Any(e => e.Code == ItemError.Artikel.Varianten.VariantPropertyMissing.Code)) {
             AddArtikelVariantenDefinition(artikel, 0);
             AddVako(artikel, vakoArtikel, onSuccess, onError, false);
             return;
         }
     }


     string foundVariantId = string.Empty;
     // An existing variant is detected either by one of two error codes or by matching text in the
     // returned message; only then is a search for the existing variant run.
     if (errors.Any(e => e.Code == ItemError.Artikel.Varianten.VariantValueAlreadyInserted.Code || e.Code == ItemError.Artikel.Varianten.VariantNoIsNotUnique.Code)
     ||
     ((message.HasContent() && message.Contains("gleiche Merkmalen existiert bereits")) || (message.HasContent() && message.Contains("Varianten-Artikelnummer ist im Produkt-Bestand bereits vorhanden")))) {

         Draderel.Common.Logging.Log.Transaction("Variante existiert bereits, message: " + message, vakoArtikel);
         Draderel.Common.Logging.Log.Transaction("Suche Variante nun ", vakoArtikel);
         // Looks up the product by its shop id so that the variant already stored under it can be
         // found.
         RequestJson("products/getProducts", new Dictionary<string, object> { { "search", artikel.ShopId }, { "search_field", "product_id" } },
      success => {

       var newResult = success.Products;
          if (newResult != null && newResult.Products != null) {
              List<string> necessaryEigenschaften = new List<string>();
              List<string> necessaryWerte = new List<string>();
         try {
              foreach (WertEigenschaft eigenschaft in vakoArtikel.Eigenschaften) {
                  // Names are prepared with the same replace, strip, 20-character cut and URL
                  // encoding that BuildArtikelMultiVariante uses for variation types, so they can
                  // be compared with the labels the API returns.
                  string eigenschaftName = HttpUtility.UrlEncode(eigenschaft.Name.ReplaceStrings(variantTitelStringsToReplace).StripHtml().StripTags(disallowedTags).Cut(20, Points.Keine, false), Encoding.UTF8).FixEncode();
                  string wertName = eigenschaft.Wert.Wert.StripHtml().StripTags(disallowedTags).Cut(50);
                  eigenschaftName = NormalizeUmlaute(eigenschaftName);
                  wertName = NormalizeUmlaute(wertName);
                  // Duplicates are skipped, so two properties with the same name add only one
                  // entry to each list.
                  if (!necessaryEigenschaften.Contains(eigenschaftName))
                      necessaryEigenschaften.Add(eigenschaftName);
                  if (!necessaryWerte.Contains(wertName))
                      necessaryWerte.Add(wertName);


              }
              try {
                  if (necessaryEigenschaften.Count == 0)
                      Draderel.Common.Logging.Log.Transaction("NO necessaryEigenschaften");
                  else
                      Draderel.Common.Logging.Log.Transaction("necessaryEigenschaften: " + Newtonsoft.Json.JsonConvert.SerializeObject(necessaryEigenschaften));

                  if (necessaryWerte.Count == 0)
                      Draderel.Common.Logging.Log.Transaction("NO necessaryWerte");
                  else
                      Draderel.Common.Logging.Log.Transaction("necessaryWerte: " + Newtonsoft.Json.JsonConvert.SerializeObject(necessaryWerte));
              } catch { }
          } catch (Exception e) {
              Draderel.Common.Logging.Log.Warning(e, Shop);
          }
              // Matching needs at least one name and one value; with either list empty, no variant
              // is searched and foundVariantId stays empty.
              if (necessaryEigenschaften.Count > 0 && necessaryWerte.Count > 0) {
                  //Check all product: Is variant exists in any of them
                  foreach (RakutenProduct product in newResult.Products) {
                      if (product.Variants != null) {
                          // A product qualifies only if its normalized variant label contains
                          // every property name; one missing name skips the whole product.
                          string label = NormalizeUmlaute(product.Variants.Label);


                          bool doContinue = false;
                          foreach (var nE in necessaryEigenschaften) {
                              if (!label.Contains(nE)) {
                                  Draderel.Common.Logging.Log.Transaction(nE + " not found, do continue");
                                  doContinue = true;
                              }
                          }
                          if (doContinue) continue;
                          // Within a qualifying product, the first variant whose normalized name
                          // contains every value is taken. For example, values "Rot" and "XL"
                          // match a variant named "Rot / XL" but not one named "Rot / L".
                          foreach (RakutenVariant variant in product.Variants.Variant) {
                              doContinue = false;
                              foreach (var nW in necessaryWerte) {
                                  if (!NormalizeUmlaute(variant.Name).Contains(nW)) {
                                      Draderel.Common.Logging.Log.Transaction(nW + " not found, do continue");
                                      doContinue = true;
                                  }
                              }
                              if (doContinue) continue;




                              foundVariantId = variant.VariantId;
                              break;
                          }
                      }
                      // Stops at the first product that yielded a match.
                      if (foundVariantId.HasContent()) break;
                  }
              }
          }

         }, (e, m, p) => {
             Draderel.Common.Logging.Log.Transaction("Variantensuche mit Fehler beendet: " + message, vakoArtikel);
         });
     }
     // A found id is reported as success, then written to ShopId so that SetVako updates that
     // existing variant with the current data; that update's result and any exception are ignored.
     if (foundVariantId.HasContent()) {
         Draderel.Common.Logging.Log.Transaction("Variantensuche erfolgreich: " + foundVariantId, vakoArtikel);
         //Erfolg melden
         onSuccess(foundVariantId);
         try {
             vakoArtikel.ShopId = foundVariantId;
             SetVako(artikel, vakoArtikel, (onSuccess2)=>{}, (onError2) => { });
         } catch { }
     } else {
         // Without a match, the mapping created above is removed and the original add errors are
         // passed to onError.
         Draderel.Common.Logging.Log.Transaction("Variantensuche NICHT erfolgreich", vakoArtikel);
         //remove Rawid, because add failed
         UMapping.DeleteMapping(unicorn, Shop, vakoArtikel);
         onError(error.ToItemErrors(this));
     }
 }
            );
        }

        /// <summary>
        /// Updates an existing variant with the current data. The properties check mirrors AddVako,
        /// including deleting the mapping when none are present.
        /// </summary>
        public override void SetVako(Artikel artikel, VakoArtikel vakoArtikel, Action<string> onSuccess, Action<List<ItemError>> onError) {
            Draderel.Common.Logging.Log.Transaction("Updating Vako {1} from Artikel {0}", artikel, vakoArtikel);

            if (vakoArtikel.Eigenschaften.Count == 0) {
                UMapping.DeleteMapping(unicorn, Shop, vakoArtikel);
                onError(new ItemError("Keine Eigenschaften im VakoArtikel gefunden", true).ToList());
                return;
            }

            // A ShopId containing Artikel.RawPrefix is reported as VariantNotFound without sending
            // a request; otherwise the edit is addressed by variant_id.
            if (!vakoArtikel.ShopId.Contains(Artikel.RawPrefix)) {
                Dictionary<string, object> parameter = BuildArtikelMultiVariante(artikel, vakoArtikel);
                parameter.Add("variant_id", vakoArtikel.ShopId);

                RequestJson("products/editProductMultiVariant", parameter,
                            success => CatchSuccess(unicorn, Shop, artikel, vakoArtikel, onSuccess, success),
                            (error, message, parm2) => CatchError(unicorn, Shop, artikel, vakoArtikel, onError, error, message, parm2));
            } else {
                onError(ItemError.Artikel.Varianten.VariantNotFound.ToList());
            }
        }

        /// <summary>
        /// Deletes a variant by its ShopId. Error code 2710 in any returned error entry is treated
        /// as success, so onSuccess(null) is called and onError is skipped.
        /// </summary>
        public override void DeleteVako(Artikel artikel, VakoArtikel vakoArtikel, Action<string> onSuccess, Action<List<ItemError>> onError) {
            Draderel.Common.Logging.Log.Transaction("Deleting Vako {1} from Artikel {0}", artikel, vakoArtikel);

            Dictionary<string, object> parameter = new Dictionary<string, object>();
            parameter.Add("variant_id", vakoArtikel.ShopId);
            RequestJson("products/deleteProductVariant", parameter,
                        success => onSuccess(null),
 (error, message, parm2) => {
     if (error.Errors != null) {
         foreach (RakutenError e in error.Errors) {
             if (e.Code == 2710) { //Variantenauswaehlfeld existiert nicht mehr
                 onSuccess(null);
                 return;
             }
         }
     }
     onError(error.ToItemErrors(this));
 });
        }


        /// <summary>
        /// Builds the parameter dictionary shared by the add and edit variant requests. It reorders
        /// vakoArtikel.Eigenschaften in place and may change vakoArtikel.Ean, so the caller's
        /// object is changed as well.
        /// </summary>
        private Dictionary<string, object> BuildArtikelMultiVariante(Artikel artikel, VakoArtikel vakoArtikel, bool add = false) {
            Dictionary<string, object> parameter = new Dictionary<string, object>();

            if (add) {
                parameter.Add("product_id", artikel.ShopId);
            }
            if (add && vakoArtikel.ArtikelNummer.HasContent()) {
                parameter.Add("variant_art_no", vakoArtikel.ArtikelNummer.Cut(50));
            }

            int i = 1;

            try {
                // Sorting by name gives the properties a fixed order, so the same property gets
                // the same variation slot on each call. The list is replaced only when the sorted
                // result keeps every entry.
                if (vakoArtikel.Eigenschaften != null && vakoArtikel.Eigenschaften.Count > 1) {
                    var l = vakoArtikel.Eigenschaften.SortByProperty(e => e.Name, true);
                    if (l.Count == vakoArtikel.Eigenschaften.Count) {
                        vakoArtikel.Eigenschaften.Clear();
                        vakoArtikel.Eigenschaften.AddRange(l);
                    }
                }
            } catch (Exception e) {
                Draderel.Common.Logging.Log.Warning(e, Shop);
            }

            foreach (WertEigenschaft eigenschaft in vakoArtikel.Eigenschaften) {
                // i is the next free slot number, starting at 1, so at most five variation type
                // and value pairs are written.
                if (i == 6) { //Rakuten laesst maximal 5 Varianten zu
                    break;
                }
                if (eigenschaft.Name.HasContent() && eigenschaft.Wert != null && eigenschaft.Wert.Wert.HasContent()) {
                    string variationType = HttpUtility.UrlEncode(eigenschaft.Name.ReplaceStrings(variantTitelStringsToReplace).StripHtml().StripTags(disallowedTags).Cut(20, Points.Keine, false), Encoding.UTF8).FixEncode();
                    // A type that already appears as a parameter value is not given a new slot.
                    // Instead, the slot number is parsed from the existing key, for example
                    // "variation2_type" gives 2.
                    if (!parameter.ContainsValue(variationType)) {
                        parameter[String.Format("variation{0}_type", i)] = variationType;
                        parameter[String.Format("variation{0}_value", i)] = HttpUtility.UrlEncode(eigenschaft.Wert.Wert.Replace("€", "EUR").StripHtml().StripTags(disallowedTags), Encoding.UTF8).FixEncode().Cut(50, Points.Keine, false);
                        i++;
                    } else {
                        string existingKey = parameter.FirstOrDefault(x => x.Value.Equals(variationType)).Key;
                        if (existingKey.HasContent()) {
                            string s = existingKey.Replace("variation", string.Empty).Replace("_type", string.Empty);
                            try {
                                if (s.HasContent()) {
                                    int index = s.CatchParseErrors(int.Parse, 0);
                                    if (index > 0) {
                                        if (parameter.ContainsKey($"variation{index}_value")) {
                                            // The existing slot's value is filled only when it is
                                            // empty; a duplicate property with a value already
                                            // present, such as a second "Farbe", is dropped and i
                                            // stays unchanged.
                                            if (!parameter[$"variation{index}_value"].ToString().HasContent(true)) {
                                                parameter[$"variation{index}_value"] = eigenschaft.Wert.Wert.StripHtml().StripTags(disallowedTags).Cut(50);
                                                i++;
                                            }
                                        } else {
                                            parameter[$"variation{index}_value"] = eigenschaft.Wert.Wert.StripHtml().StripTags(disallowedTags).Cut(50);
                                            i++;
                                        }
                                    }
                                }
                            } catch { }
                        }
                    }
                } else {
                    // Properties without a name or value are logged and skipped, and they use up
                    // no slot.
                    Draderel.Common.Logging.Log.Warning("Invalid Eigenschaft {0}", Shop, eigenschaft);
                }
            }
            if (add) {
                parameter.Add("isbn", vakoArtikel.Isbn);
                parameter.Add("mpn", vakoArtikel.Mpn.Cut(30));
            }

            // A 12-character EAN gets a leading "0" so that 13 characters are sent, and the padded
            // value is written back to vakoArtikel.
            if (vakoArtikel.Ean.HasContent()) {
                if (vakoArtikel.Ean.Length == 12) {
                    vakoArtikel.Ean = "0" + vakoArtikel.Ean;
                }
                parameter.Add("ean", vakoArtikel.Ean);
            }


            // A reduced price counts only if it is more than one cent below Preis. For example,
            // Preis 10.00 and PreisReduziert 8.00 send price 10.00 and price_reduced 8.00 of type
            // VK, while PreisReduziert 9.995 falls through to the UVP check.
            if (vakoArtikel.PreisReduziert > 0) {
                if (vakoArtikel.PreisReduziert + 0.01m < vakoArtikel.Preis) {
                    parameter.Add("price", vakoArtikel.Preis);
                    parameter.Add("price_reduced", vakoArtikel.PreisReduziert);
                    parameter.Add("price_reduced_type", "VK");
                } else if (vakoArtikel.PreisUvp > 0) {
                    // A UVP more than one cent above Preis is sent as the price, with Preis as the
                    // reduction. For example, UVP 12.00 and Preis 10.00 send price 12.00,
                    // price_reduced 10.00, type UVP. In this reduced-price branch, the fallbacks
                    // send no price_reduced at all.
                    if (vakoArtikel.PreisUvp > vakoArtikel.Preis + 0.01m) {
                        parameter.Add("price", vakoArtikel.PreisUvp);
                        parameter.Add("price_reduced", vakoArtikel.Preis);
                        parameter.Add("price_reduced_type", "UVP");
                    } else {
                        parameter.Add("price", vakoArtikel.Preis);
                    }
                } else {
                    parameter.Add("price", vakoArtikel.Preis);
                }
            } else if (vakoArtikel.PreisUvp > 0) {
                // Without a reduced price, a UVP of 10.005 against Preis 10.00 is not more than a
                // cent higher, so price 10.00 is sent with price_reduced "0.00".
                if (vakoArtikel.PreisUvp > vakoArtikel.Preis + 0.01m) {
                    parameter.Add("price", vakoArtikel.PreisUvp);
                    parameter.Add("price_reduced", vakoArtikel.Preis);
                    parameter.Add("price_reduced_type", "UVP");
                } else {
                    parameter.Add("price", vakoArtikel.Preis);
                    parameter.Add("price_reduced", "0.00");
                }
            } else {
                parameter.Add("price", vakoArtikel.Preis);
                parameter.Add("price_reduced", "0.00");
            }


            // An unmapped unit throws during the dictionary lookup before anything is added, so
            // both base-price fields are left out and the variant is sent without them.
            if (vakoArtikel.Grundpreis != null) {
                try {
                    parameter.Add("baseprice_unit", basepriceUnitMapping[vakoArtikel.Grundpreis.Unit]);
                    parameter.Add("baseprice_volume", vakoArtikel.Grundpreis.Volume);
                } catch {
                    // ignored
                }
            }

            // Fractional stock is rounded down, so 3.7 sends 3 and -0.5 sends -1.
            parameter.Add("stock", (int)Math.Floor(vakoArtikel.Lagerbestand));
            parameter.Add("delivery", GetLieferZeit(vakoArtikel.Lieferzeit));


            // With StockPolicy set, the variant is available only while Lagerbestand is above
            // zero; otherwise it is always sent as available.
            if (vakoArtikel.StockPolicy) {
                parameter.Add("available", vakoArtikel.Lagerbestand > 0);
            } else {
                parameter.Add("available", true);
            }

            return parameter;
        }





        /// <summary>
        /// Uploads one link for an article and records success with the returned link id, or the
        /// error message, through UArtikel.
        /// </summary>
        public void AddArtikelLink(Artikel artikel, ArtikelLink artikelLink) {
            Draderel.Common.Logging.Log.Transaction("Adding AddArtikelLink to Artikel {0}", artikel);

            if (artikelLink.Url.HasContent()) {
                if (!artikelLink.Url.Contains("http://") && !artikelLink.Url.Contains("https://"))
                    artikelLink.Url = "http://" + artikelLink.Url;
                // A null result means the URL is not cached yet, so it is checked now and cached;
                // a null check result is stored as false.
                var s = ULinkCache.IsOnline(unicorn, artikelLink.Url);
                if (s == null) {
                    s = artikelLink.Url.checkURL(true);
                    ULinkCache.AddUrl(unicorn, artikelLink.Url, s ?? false);
                }
                // Only URLs known to be reachable are sent; unreachable URLs are logged and
                // nothing is recorded through UArtikel.
                if (s ?? false) {
                    Dictionary<string, object> parameter = BuildArtikelLink(artikel, artikelLink);
                    RequestJson("products/addProductLink", parameter,
                                success => {
                                    if (success.LinkId == null) {
                                        Draderel.Common.Logging.Log.Transaction("Rakuten returned no LinkId!", artikel);
                                    }
                                    artikelLink.ShopId = success.LinkId;

                                    UArtikel.Success(unicorn, Shop, artikel, artikelLink, string.Empty, true);
                                }, (error, message, parameter2) => {
                                    UArtikel.Error(unicorn, Shop, artikel, artikelLink, ErrorValue.MarketplaceError, message);
                                });

                } else {
                    Draderel.Common.Logging.Log.Transaction("ArtikelLink Url did not passed check", artikel);
                }
            } else {
                Draderel.Common.Logging.Log.Transaction("ArtikelLink has no Url", artikel);
            }
        }

        /// <summary>
        /// The name is cut to 100 characters and the URL to 255 before sending.
        /// </summary>
        private static Dictionary<string, object> BuildArtikelLink(Artikel artikel, ArtikelLink artikelLink) {
            Dictionary<string, object> parameter = new Dictionary<string, object> {
                { "product_id", artikel.ShopId },
                { "name", artikelLink.Name.StripHtml().StripTags(disallowedTags).Cut(100, Points.Drei) },
                { "url", artikelLink.Url.Cut(255) }
            };
            return parameter;
        }

        /// <summary>
        /// Deletes a link by its ShopId. The local record is removed only after the API confirms
        /// the delete; a failure is only logged and the record is kept.
        /// </summary>
        public void DeleteArtikelLink(Artikel artikel, ArtikelLink artikelLink) {
            Dictionary<string, object> parameter = new Dictionary<string, object>();
            parameter.Add("link_id", artikelLink.ShopId);
            RequestJson("products/deleteProductLink", parameter,
                        success => {
                            UArtikel.Delete(unicorn, Shop, artikel, artikelLink);
                        }, (error, message, parameter2) => {
                            Draderel.Common.Logging.Log.Warning("Could not delete {0}: {1}", Shop, artikelLink, message);
                        });
        }

        /// <summary>
        /// Links the article to another uploaded article for cross-selling, addressed by the other
        /// article's shop id.
        /// </summary>
        public override void AddCrossselling(Artikel artikel, CrossSelling crossArtikel, Action<string> onSuccess, Action<List<ItemError>> onError) {
            Draderel.Common.Logging.Log.Transaction("Adding ArtikelQuerverkauf to Artikel {0}", artikel);

            // Refreshes the cross-selling target from its stored shop id first, so the ShopId
            // check below sees the current value.
            UArtikel.UpdateFromShopId(unicorn, Shop, crossArtikel, StatusValue.Uploaded, StatusValue.Scheduled);

            if (!crossArtikel.ShopId.HasContent()) {
                onError(ItemError.Artikel.Allgemeines.ShopIdIsMissing.ToList());
                return;
            }
            Dictionary<string, object> parameter = BuildArtikelQuerverkauf(artikel, crossArtikel, true, rakutenSettings.ReverseCrossseling);


            // Both outcomes call onSuccess(null), so a failed request is never reported through
            // onError.
            RequestJson("products/addProductCrossSelling", parameter, success => {
                    onSuccess(null);
                }, (error, message, parameter2) => {
                    onSuccess(null);
                });
        }

        /// <summary>
        /// useProductId selects whether the target is addressed by shop id or by article number cut
        /// to 30 characters; reverse is passed through unchanged.
        /// </summary>
        private static Dictionary<string, object> BuildArtikelQuerverkauf(Artikel artikel, CrossSelling crossArtikel, bool useProductId, bool reverse) {
            Dictionary<string, object> parameter = new Dictionary<string, object>();
            parameter.Add("product_id", artikel.ShopId);
            parameter.Add("reverse", reverse);
            if (useProductId) {
                parameter.Add("cross_selling_product_id", crossArtikel.ShopId);
            } else {
                parameter.Add("cross_selling_product_art_no", crossArtikel.ArtikelNummer.Cut(30, Points.Drei));
            }
            return parameter;
        }

    }
}
