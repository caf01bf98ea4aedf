/*
 * Sends article data to the Rakuten product endpoints and reads it back: quick updates, deletes,
 * paged listing, lookups by id or article number, and attribute reads. Each remote call goes
 * through RequestJson, which takes a success callback and an error callback. The callers read
 * results from variables that those callbacks set, so they depend on the callbacks having run when
 * RequestJson returns. BuildArtikelParameters turns an article into the request dictionary in
 * guarded blocks, and GetProduktgruppenParameters and GetEnergyClass add the energy-label keys at
 * the end. Quick mode builds only the price, stock and comment keys and returns early.
 */
using System.Runtime.CompilerServices;
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Web;
using Draderel.Marketplace;
using Draderel.Common;
using System.Globalization;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Interface;
using Draderel.Utils;
using Draderel.Common.Settings;
using Draderel.Common.Settings.Shops;
using Draderel.Common.Utils;
using Draderel.Common.Logging;
using Draderel.Common.Exceptions;
using Draderel.Common.Enums;

/// <summary>
/// The connector to the rakuten market
/// </summary>
namespace Draderel.Marketplace.Rakuten
{
    public partial class RakutenConnector : BatchMarketplaceConnector
    {
        /// <summary>
        /// Sets the artikel quickly. This method calls only specific fields and is, therefore, a lot faster.
        /// </summary>
        /// <param name="artikel">The article to update</param>
        /// <param name="onSuccess">Gets called on success</param>
        /// <param name="onError">Gets called on error</param>
        public override void SetArtikelQuick(Artikel artikel, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            // An article without a price is rejected before any request is made, with a single
            // PriceMustBeGreater0 error.
            if (!artikel.HasPrice)
            {
                Log.Verbose("Artikel {0} has no price, rejected!", artikel);
                onError(ItemError.Artikel.Preise.PriceMustBeGreater0.ToList());
                return;
            }

            // This runs only when re.ShopInsteadOfTrigger is positive and the article has a
            // non-null Shops list. If no entry in that list has a WawiId equal to that value, the
            // article is rejected. A null Shops list skips the check entirely.
            if (artikel.Shops != null && re.ShopInsteadOfTrigger > 0L && !artikel.Shops.Any((WawiShop artikelshop) => artikelshop.WawiId == re.ShopInsteadOfTrigger))
            {
                onError(ItemError.Artikel.Allgemeines.ArticleNotActiveForThisShop.ToList());
                return;
            }

            // Variant masters, articles with variant children or property names, and articles with
            // a variant definition hash all take the full update path through SettArtikel. Only
            // plain single articles get the quick editProduct call.
            if (artikel.IsVako || (artikel.VakoArtikel != null && artikel.VakoArtikel.Count > 0) || (artikel.EigenschaftenNamen != null && artikel.EigenschaftenNamen.Count > 0) || artikel.VariantDefinitionHash != null)
            {
                this.SettArtikel(artikel, onSuccess, onError);
            }
            else
            {
                Log.Verbose("Quick Updating Artikel {0}", artikel);
                // IsVako is false on this path, so the quick build includes price, stock and
                // availability. The description and the other full-mode keys are left out.
                var parameters = this.BuildArtikelParameters(artikel, false, true);
                // The shop-side product id is added after building, because BuildArtikelParameters
                // never sets product_id itself.
                parameters["product_id"] = artikel.ShopId;
                this.RequestJson("products/editProduct", parameters, success =>
                {
                    if (artikel.IsVako)
                    {
                        try
                        {
                            // Variants of a variant master are rescheduled so their own data
                            // follows the quick update; stock at or below QuickPrioLimit gets the
                            // priority quick mod, otherwise the plain quick mod.
                            UVariant.ReSchedule(this.unicorn, artikel, this.Shop, artikel.Lagerbestand <= Artikel.QuickPrioLimit ? ActionValue.ModQuickPrio : ActionValue.ModQuick, "RakutenConnector: Article was successfully updated quick and was, has or is vako, so also reschedule variants");
                        }
                        catch (Exception exception)
                        {
                            Log.Warning("Could not reshedule variants for modquick", this.Shop);
                            Log.Warning(exception, this.Shop);
                        }
                    }

                    // The quick update reports success with null rather than a shop id.
                    onSuccess(null);
                }, (error, message, parameter) =>
                {
                    // set errors
                    if (error.Errors != null)
                    {
                        // The first error with code 41 or 2210 wins and is reported as
                        // ShopIdIsInvalid or ArticleNotFound. The generic conversion below is then
                        // skipped and the message is not logged.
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

                    // Only errors without one of those codes reach this point, where the raw
                    // message is logged and the response is converted into item errors.
                    ExceptionUtils.DoCatched(() => Log.Warning("Message: " + message, this.Shop));
                    onError(error.ToItemErrors(this));
                });
            }
        }

        /// <summary>
        /// Builds the artikel parameters
        /// </summary>
        /// <param name="artikel">The article</param>
        /// <param name="add">True, if the parameters are used to create a new artikel</param>
        /// <param name="quick">True, if the parameters are quick mode article</param>
        /// <returns>The parameters of this article</returns>
        private Dictionary<string, object> BuildArtikelParameters(Artikel artikel, bool add, bool quick = false)
        {
            // The keys are filled in blocks A to F, each in its own try. An exception in one block
            // logs a warning and leaves that block's remaining keys unset, but the later blocks
            // still run. The result is therefore never null, but it may be incomplete.
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            try
            {
                // If we are on the master article, this has not to be set for now
                if (add || !artikel.IsVako)
                {
                    // wir machen das direkt, um keinen inkonsistenzen zwischen Preis und Uvp/Reduziert verursachen zu könnne
                    // der search-service prüft prinzipiell ja eh, ob der eine kleiner der andere ist
                    if (artikel.PreisReduziert > 0.0m)
                    {
                        // A 0.01 margin is required for a real reduction. For example, Preis 20
                        // with PreisReduziert 15 gives price 20, price_reduced 15 and type VK.
                        // PreisReduziert 19.99 does not satisfy 20.00 < 20 and falls through to
                        // the UVP check.
                        if (artikel.PreisReduziert + 0.01m < artikel.Preis)
                        {
                            parameters["price"] = artikel.Preis;
                            parameters["price_reduced"] = artikel.PreisReduziert;
                            parameters["price_reduced_type"] = "VK";
                        }
                        else if (artikel.PreisUvp > 0.0m)
                        {
                            // UVP 25 against Preis 20 passes 25 > 20.01, so the UVP is sent as
                            // price and the selling price as price_reduced with type UVP. UVP
                            // 20.01 fails the check and sends price 20 with reduction "0.00".
                            if (artikel.PreisUvp > artikel.Preis + 0.01m)
                            {
                                parameters["price"] = artikel.PreisUvp;
                                parameters["price_reduced"] = artikel.Preis;
                                parameters["price_reduced_type"] = "UVP";
                            }
                            else
                            {
                                // The reduction is reset with the string "0.00", while the
                                // branches above send decimals.
                                parameters["price"] = artikel.Preis;
                                parameters["price_reduced"] = "0.00";
                            }
                        }
                        else
                        {
                            // wir ahben keinen UVP, also nehemn wir einfach den Preis
                            parameters["price"] = artikel.Preis;
                        }
                    }
                    else if (artikel.PreisUvp > decimal.Zero)
                    {
                        if (artikel.PreisUvp > artikel.Preis + 0.01m)
                        {
                            parameters["price"] = artikel.PreisUvp;
                            parameters["price_reduced"] = artikel.Preis;
                            parameters["price_reduced_type"] = "UVP";
                        }
                        else
                        {
                            parameters["price"] = artikel.Preis;
                            parameters["price_reduced"] = "0.00";
                        }
                    }
                    else
                    {
                        // With no reduced price and no UVP, only the plain price goes out, and any
                        // earlier reduction is cleared with "0.00". The branch above, where a
                        // reduced price exists but is too close and there is no UVP, sets no
                        // price_reduced key at all.
                        parameters["price"] = artikel.Preis;
                        parameters["price_reduced"] = "0.00";
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning("Exception on RakutenConnector.BuildArtikelParameters - Block A", this.Shop);
                Log.Warning(e, this.Shop);
            }

            try
            {
                // stock_policy is sent for every article, masters included, as 1 or 0.
                parameters["stock_policy"] = artikel.StockPolicy ? 1 : 0;
                // If we are on the master article, this has not to be set for now
                if (add || !artikel.IsVako)
                {
                    // available is only ever set to true, never to false. With stock policy on and
                    // stock of 0 or less, the key is simply absent.
                    if (!artikel.StockPolicy || artikel.Lagerbestand > 0)
                    {
                        parameters["available"] = true;
                    }
                }

                // If we are on the master article, this has not to be set for now
                if (add || !artikel.IsVako)
                {
                    // Stock is floored to an integer, so 3.7 becomes 3.
                    parameters["stock"] = (int)Math.Floor(artikel.Lagerbestand);
                }

                // The comment text has control characters removed and is URL-encoded as UTF-8,
                // then passed through FixEncode and cut to 100 characters.
                parameters["comment"] = TextUtils.Cut(HttpUtility.UrlEncode(artikel.Anmerkung.StripControlCharacters(), Encoding.UTF8).FixEncode(), 100, Points.End, true);
            }
            catch (Exception e)
            {
                Log.Warning("Exception on RakutenConnector.BuildArtikelParameters - Block B", this.Shop);
                Log.Warning(e, this.Shop);
            }

            // Quick mode returns here with only the block A and B keys.
            if (quick)
            {
                return parameters;
            }

            // The description is declared outside block C so that block E can use it. If block C
            // fails, block E sends whatever value had been reached, starting from the empty
            // string.
            string beschreibung = string.Empty;
            try
            {
                beschreibung = artikel.Beschreibung;
                // Empty list items, including ones holding only a non-breaking space, are removed
                // before the description is trimmed.
                beschreibung = beschreibung.Remove("<li>&nbsp;</li>", "<li> </li>", "<li></li>");
                beschreibung = beschreibung.Trim();

                // The euro sign is replaced by "EUR" in the sent name. The lookup in the private
                // GetArtikel reverses this when it compares names.
                var name = artikel.Name.Replace("€", "EUR");
                parameters["name"] = TextUtils.Cut(HttpUtility.UrlEncode(name.StripControlCharacters(), Encoding.UTF8).FixEncode(), 100, Points.End, true);

                // The shipping group is taken from the "versandgruppe" attribute, then from
                // "versandkostengruppe", then from the mapping for VersandKlasse, and finally
                // defaults to "1". All the fallback lookups are evaluated even when the first one
                // is found.
                parameters["shipping_group"] = artikel.FunktionsAttribute.Get("versandgruppe", artikel.FunktionsAttribute.Get("versandkostengruppe", rd.VersandKlassenMapping.Get((long)artikel.VersandKlasse, "1")));

                // Der Hersteller mit dem Artikel verknüpft ist
                if (!this.rakutenSettings.NoManufacturer && artikel.Hersteller != null && artikel.Hersteller.Name.HasContent())
                {
                    // The manufacturer is only sent when the setting allows it and a name exists.
                    // Apostrophes, plus signs, HTML and disallowed tags are removed, and the
                    // result is cut to 30 characters.
                    parameters["producer"] = TextUtils.Cut(artikel.Hersteller.Name.Replace("'", "").Replace("+", "").StripHtml().StripTags(disallowedTags), 30, Points.End, true);
                }
            }
            catch (Exception e)
            {
                Log.Warning("Exception on RakutenConnector.BuildArtikelParameters - Block C", this.Shop);
                Log.Warning(e, this.Shop);
            }

            try
            {
                // If we are on the master article, this has not to be set for now
                if (add || !artikel.IsVako)
                {
                    parameters["delivery"] = this.GetLieferZeit(artikel.Lieferzeit);
                }

                // The minimum order quantity is truncated to an integer.
                parameters["min_order_qty"] = (int)artikel.MindestBestellMenge;
                try
                {
                    if (artikel.Staffelung > 0)
                    {
                        if (artikel.Staffelung > 1)
                        {
                            // Only a Staffelung above 1 produces a staggering list. A value of
                            // exactly 1, or between 0 and 1, sends no staggering key.
                            List<int> stairs = new List<int>();
                            for (int i = 1; i <= 10; i++)
                            {
                                try
                                {
                                    // The first ten multiples are floored. For example, Staffelung
                                    // 2.5 gives 2,5,7,10,12,15,17,20,22,25. A multiple that fails
                                    // to convert is skipped silently.
                                    int mul = Convert.ToInt32(Math.Floor(i * artikel.Staffelung));
                                    if (!stairs.Contains(mul))
                                    {
                                        stairs.Add(mul);
                                    }
                                } catch { }
                            }

                            if (stairs.Count > 0)
                            {
                                StringBuilder sb = new StringBuilder();
                                foreach (int stair in stairs)
                                {
                                    sb.Append(stair);
                                    sb.Append(",");
                                }

                                string staggeringToSet = sb.ToString();
                                // The builder always ends with a comma, so the trailing comma is
                                // removed before the string is stored.
                                if (staggeringToSet.LastChar().Equals(","))
                                {
                                    staggeringToSet = staggeringToSet.RemoveLastChar();
                                }
                                parameters["staggering"] = staggeringToSet;
                            }
                        }
                    }
                } catch (Exception e) { Log.Warning(e, this.Shop); }
                
                if (artikel.Grundpreis != null)
                {
                    try
                    {
                        // If we are on the master article, thi shas not to be set for now
                        if (add || !artikel.IsVako)
                        {
                            // If the unit lookup throws, the volume is skipped too, and the empty
                            // catch below swallows the exception without logging it.
                            parameters["baseprice_unit"] = this.basepriceUnitMapping[artikel.Grundpreis.Unit];
                        }

                        // If we are on the master article, thi shas not to be set for now
                        if (add || !artikel.IsVako)
                        {
                            // The volume is always written with four decimals and a dot separator,
                            // so 0.75 becomes "0.7500".
                            parameters["baseprice_volume"] = string.Format(CultureInfo.InvariantCulture, "{0:0.0000}", artikel.Grundpreis.Volume);
                        }
                    } catch { }
                }
            }
            catch (Exception e)
            {
                Log.Warning("Exception on RakutenConnector.BuildArtikelParameters - Block D", this.Shop);
                Log.Warning(e, this.Shop);
            }

            try
            {
                // If the tax lookup throws, it aborts block E, so homepage, EAN, description,
                // category and the other keys of this block are all left unset.
                parameters["tax"] = this.steuerSchluesselMapping[artikel.MwSt]; // The tax of this product
                parameters["homepage"] = artikel.Homepage;
                // A "connect" attribute on the article overrides the connector's Connect setting.
                parameters["connect"] = artikel.FunktionsAttribute.ContainsKey("connect") ? artikel.FunktionsAttribute["connect"].DecodeBool() : this.rakutenSettings.Connect;
                if (!artikel.IsVako && artikel.Ean.HasContent())
                {
                    // A 12-character EAN gets a leading zero to make 13. This changes artikel.Ean
                    // on the caller's object, not just the parameter value.
                    if (artikel.Ean.Length == 12)
                    {
                        artikel.Ean = "0" + artikel.Ean;
                    }

                    parameters["ean"] = artikel.Ean;
                }

                // If we are on the master article, thi shas not to be set for now
                if (add || !artikel.IsVako)
                {
                    parameters["isbn"] = artikel.Isbn;
                }

                // If we are on the master article, thi shas not to be set for now
                if (add || !artikel.IsVako)
                {
                    parameters["mpn"] = TextUtils.Cut(artikel.Mpn, 30, Points.None, true);
                }

                parameters["inci"] = artikel.FunktionsAttribute.ContainsKey("inci") ? artikel.FunktionsAttribute["inci"] : null;
                // The description is stripped of disallowed tags and control characters, then
                // URL-encoded. It is cut to 7500 characters when Max7500DescLength is set, and to
                // 100000 otherwise.
                parameters["description"] = TextUtils.Cut(HttpUtility.UrlEncode(beschreibung.StripTags(disallowedTags).StripControlCharacters(), Encoding.UTF8).FixEncode(), (this.rakutenSettings != null && this.rakutenSettings.Max7500DescLength) ? 7500 : 100000, Points.End, true);
                // If no cross-selling title is set, a fixed German default title is used, cut to
                // 100 characters after HTML and tags are removed.
                parameters["cross_selling_title"] = TextUtils.Cut((re.CrosssellingTitle ?? "Diese Produkte könnten Ihnen auch gefallen").StripHtml().StripTags(disallowedTags), 100, Points.End, true);
                parameters["rakuten_category_id"] = artikel.PortalId; // This is the rakuten category, toooo!
            }
            catch (Exception e)
            {
                Log.Warning("Exception on RakutenConnector.BuildArtikelParameters - Block E", Shop);
                Log.Warning(e, this.Shop);
            }

            // The out parameter is given the same dictionary that goes in, so the energy keys end
            // up in this object.
            GetProduktgruppenParameters(parameters, out parameters, artikel);
            return parameters;
        }

        /// <summary>
        /// Adds the energy-label keys to the dictionary it is given and returns that same
        /// dictionary through the out parameter. Any exception is logged as block F, and the keys
        /// set before it stay in place.
        /// </summary>
        private void GetProduktgruppenParameters(Dictionary<string, object> parametersIn, out Dictionary<string, object> parameters, Artikel artikel)
        {
            parameters = parametersIn;
            try
            {
                // Energy keys are only considered when a "Produktgruppe" attribute is present and
                // either "Energielabel" or "Energielabel Von" is present as well.
                string productGroupAttribute = artikel.FindAttribute(@"Produktgruppe");
                if (productGroupAttribute.HasContent(true))
                {
                    string labelAttributeNotFrom = artikel.FindAttribute(@"Energielabel");
                    string labelAttributeFrom = artikel.FindAttribute(@"Energielabel Von");
                    if (labelAttributeNotFrom.HasContent(true) || labelAttributeFrom.HasContent(true))
                    {
                        bool found = false;
                        // The group can be given either as its exact German name or as its number
                        // from "1" to "18". Any other value sets no group, so found stays false
                        // and no energy class is sent.
                        switch (productGroupAttribute)
                        {
                            case "Haushaltsgeschirrspülmodelle":
                            case "1": parameters["energy_product_group"] = 1; found = true; break;
                            case "Haushaltskühlgerätemodelle":
                            case "2": parameters["energy_product_group"] = 2; found = true; break;
                            case "Haushaltswaschmaschinenmodelle":
                            case "3": parameters["energy_product_group"] = 3; found = true; break;
                            case "Fernsehgeräte":
                            case "4": parameters["energy_product_group"] = 4; found = true; break;
                            case "Haushaltswäschetrocknermodelle":
                            case "5": parameters["energy_product_group"] = 5; found = true; break;
                            case "Lampen und Leuchten":
                            case "6":
                                {
                                    // Only lamps and luminaires send an upper class, taken from
                                    // "Energielabel Bis" and converted to a number when it is not
                                    // already digits.
                                    parameters["energy_product_group"] = 6;
                                    parameters["energy_class_to"] = artikel.FindAttribute(@"Energielabel Bis");
                                    if (!parameters["energy_class_to"].ToString().IsDigitsOnly())
                                    {
                                        parameters["energy_class_to"] = GetEnergyClass(parameters["energy_class_to"].ToString());
                                    }
                                    found = true; break;
                                }
                            case "Luftkonditioniermodelle":
                            case "7": parameters["energy_product_group"] = 7; found = true; break;
                            case "Staubsauger":
                            case "8": parameters["energy_product_group"] = 8; found = true; break;
                            case "Backöfen":
                            case "9": parameters["energy_product_group"] = 9; found = true; break;
                            case "Dunstabzugshauben":
                            case "10": parameters["energy_product_group"] = 10; found = true; break;
                            case "Warmwasserbereiter":
                            case "11": parameters["energy_product_group"] = 11; found = true; break;
                            case "Warmwasserspeicher":
                            case "12": parameters["energy_product_group"] = 12; found = true; break;
                            case "Raumheizgeräte":
                            case "13": parameters["energy_product_group"] = 13; found = true; break;
                            case "Kombiheizgeräte":
                            case "14": parameters["energy_product_group"] = 14; found = true; break;
                            case "Verbundanlagen aus Warmwasserbereitern und Solareinrichtungen":
                            case "15": parameters["energy_product_group"] = 15; found = true; break;
                            case "Verbundanlagen aus Warmwasserspeicher und Solareinrichtungen":
                            case "16": parameters["energy_product_group"] = 16; found = true; break;
                            case "Verbundanlagen aus Raumheizgeräten, Temperaturreglern und Solareinrichtungen ":
                            case "17": parameters["energy_product_group"] = 17; found = true; break;
                            case "Verbundanlagen aus Kombiheizgeräten, Temperaturreglern und Solareinrichtungen ":
                            case "18": parameters["energy_product_group"] = 18; found = true; break;
                        }

                        if (found)
                        {
                            // "Energielabel" takes priority over "Energielabel Von" as the lower
                            // class.
                            if (labelAttributeNotFrom.HasContent(true))
                            {
                                parameters["energy_class_from"] = labelAttributeNotFrom;
                            }
                            else
                            {
                                parameters["energy_class_from"] = labelAttributeFrom;
                            }

                            // A letter class such as "A++" is converted to "2", while a value that
                            // is already digits is sent unchanged.
                            if (!parameters["energy_class_from"].ToString().IsDigitsOnly())
                            {
                                parameters["energy_class_from"] = GetEnergyClass(parameters["energy_class_from"].ToString());
                            }
                            
                            // A label image is sent only when the "Energielabel Bild" attribute
                            // has content.
                            string energieLabelAttribute = artikel.FindAttribute("Energielabel Bild");
                            if (energieLabelAttribute.HasContent(true))
                            {
                                parameters["energy_class_label"] = energieLabelAttribute;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning("Exception on RakutenConnector.BuildArtikelParameters - Block F", Shop);
                Log.Warning(e, this.Shop);
            }
        }

        /// <summary>
        /// Maps the letter classes A+++ to G onto "1" to "10", so "A" becomes "4". Any other input
        /// is returned as it is.
        /// </summary>
        private string GetEnergyClass(string digit)
        {
            switch (digit)
            {
                case "A+++": return "1";
                case "A++": return "2";
                case "A+": return "3";
                case "A": return "4";
                case "B": return "5";
                case "C": return "6";
                case "D": return "7";
                case "E": return "8";
                case "F": return "9";
                case "G": return "10";
                default: return digit;
            }
        }

        /// <summary>
        /// Deletes an artikel
        /// </summary>
        /// <param name="artikel">The article</param>
        /// <param name="onSuccess">On success the action</param>
        /// <param name="onError">On error the action</param>
        public override void DeleteArtikel(Artikel artikel, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            Log.Transaction("Deleting Artikel {0}", artikel);
            var parameters = new Dictionary<string, object>();
            // The delete request needs only the shop-side product id.
            parameters["product_id"] = artikel.ShopId;
            this.RequestJson("products/deleteProduct", parameters, success =>
            {
                onSuccess(null);
            }, (error, message, parameter) =>
            {
                // set errors
                if (error.Errors != null)
                {
                    // Delete errors are handled like the quick update errors, except that
                    // not-found is matched on code 2510. No message is logged before the generic
                    // conversion.
                    foreach (var err in error.Errors)
                    {
                        if (err.Code == 41)
                        {
                            onError(ItemError.Artikel.Allgemeines.ShopIdIsInvalid.ToList());
                            return;
                        }
                        if (err.Code == 2510)
                        {
                            onError(ItemError.Artikel.Allgemeines.ArticleNotFound.ToList());
                            return;
                        }
                    }
                }

                onError(error.ToItemErrors(this));
            });
        }

        /// <summary>
        /// Reads the product's attributes from the shop and keeps only those whose ShopId, Titel
        /// and Wert all have content. Request errors are ignored, and conversion errors are logged
        /// per item, so a failure yields an empty or partial list rather than an exception.
        /// </summary>
        private List<ArtikelAttribut> GetAttributes(Artikel artikel)
        {
            var attributes = new List<ArtikelAttribut>();
            try
            {
                var parameters = new Dictionary<string, object>();
                parameters["product_id"] = artikel.ShopId;
                this.RequestJson("products/getProductAttributes", parameters, success =>
                {
                    if (success != null && success.Attributes != null && success.Attributes.Attributes != null)
                    {
                        var productAttributes = success.Attributes.Attributes;
                        if (productAttributes != null)
                        {
                            foreach (var atts in productAttributes)
                            {
                                try
                                {
                                    var attribute = atts.ToArtikelAttribut();
                                    // One bad attribute is logged and skipped, and the remaining
                                    // attributes are still processed.
                                    if (attribute != null && attribute.ShopId.HasContent() && attribute.Titel.HasContent() && attribute.Wert.HasContent())
                                        attributes.Add(attribute);
                                }
                                catch (Exception e)
                                {
                                    Log.Warning(e, this.Shop);
                                }
                            }
                        }
                    }
                }, (error, message, parameter) =>
                {
                    // ignore ErrorHandling
                });
            }
            catch (Exception e)
            {
                Log.Warning(e, this.Shop);
            }

            // The list is filled only inside the success callback.
            return attributes;
        }

        /// <summary>
        /// Gets the artikel
        /// </summary>
        /// <param name="onArtikel">Gets called if an article was sent successfully</param>
        /// <param name="reverse">True, if the list should be iterated reversed</param>
        public override void GetArtikel(Action<Artikel> onArtikel, bool reverse)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            bool finished = false;
            // In reverse mode a first request without a page reads the page count and starts at
            // the last page. The products from that first response are not passed to onArtikel.
            if (reverse)
            {
                this.RequestJson("products/getProducts", parameters, success =>
                {
                    var products = success.Products;
                    if (products != null && products.Paging != null && products.Paging.Count > 0)
                    {
                        var paging = products.Paging[0];
                        if (paging != null)
                        {
                            parameters["page"] = paging.Pages;
                        }
                    }
                }, (error, message, parameter) =>
                {
                    // ignore ErrorHandling
                });
            }
            // Each pass assumes it is the last. Only a success response with further pages sets
            // finished back to false, so an error response ends the loop.
            while (!finished)
            {
                finished = true;
                this.RequestJson("products/getProducts", parameters, success =>
                {
                    var products = success.Products;
                    if (products != null)
                    {
                        if (products.Products != null)
                        {
                            foreach (var product in products.Products)
                            {
                                try
                                {
                                    onArtikel(product.ToArtikel());
                                }
                                catch (Exception e)
                                {
                                    Log.Warning("Could not convert artikel", this.Shop);
                                    Log.Warning(e, this.Shop);
                                }
                            }
                        }

                        if (products.Paging != null && products.Paging.Count > 0)
                        {
                            var paging = products.Paging[0];
                            if (paging != null)
                            {
                                // With 3 pages, forward mode requests the default page, which
                                // reports page 1, then pages 2 and 3, and stops. Reverse mode
                                // requests pages 3, 2 and 1 and stops when page 1 reports no lower
                                // page.
                                if (reverse)
                                {
                                    if (1 < paging.Page)
                                    {
                                        parameters["page"] = paging.Page - 1;
                                        finished = false;
                                    }
                                }
                                else if (paging.Page < paging.Pages)
                                {
                                    parameters["page"] = paging.Page + 1;
                                    finished = false;
                                }
                            }
                        }
                    }
                }, (error, message, parameter) =>
                {
                    // ignore ErrorHandling
                });
            }
        }

        /// <summary>
        /// Gets the article on the shop
        /// </summary>
        /// <param name="artikel">The article to search for</param>
        /// <returns>The article</returns>
        public override Artikel GetArtikel(Artikel artikel)
        {
            // The search stops at the first match. For a normal ShopId it tries the product id,
            // then the article number, then the mapped article number. A ShopId containing "Raw"
            // skips the product id search.
            if (!artikel.ShopId.Contains("Raw"))
            {
                var shopArtikel = GetArtikel(artikel, new Dictionary<string, object>() { { "search", artikel.ShopId }, { "search_field", "product_id" } });
                if (shopArtikel == null)
                {
                    shopArtikel = GetArtikel(artikel, new Dictionary<string, object>() { { "search", artikel.ArtikelNummer }, { "search_field", "product_art_no" } });
                    if (shopArtikel == null)
                    {
                        shopArtikel = GetArtikel(artikel, new Dictionary<string, object>() { { "search", UMapping.GetMapping(this.unicorn, this.Shop, artikel) }, { "search_field", "product_art_no" } });
                    }
                }

                return shopArtikel;
            }

            // This path has no usable shop id, so only the article number and then the mapped
            // number are searched.
            var foundArtikel = GetArtikel(artikel, new Dictionary<string, object>() { { "search", artikel.ArtikelNummer }, { "search_field", "product_art_no" } });
            if (foundArtikel == null)
            {
                foundArtikel = GetArtikel(artikel, new Dictionary<string, object>() { { "search", UMapping.GetMapping(this.unicorn, this.Shop, artikel) }, { "search_field", "product_art_no" } });
            }

            return foundArtikel;
        }

        /// <summary>
        /// Gets the article on the shop
        /// </summary>
        /// <param name="artikel">The article to search for</param>
        /// <param name="parameters">The parameters for the search</param>
        /// <returns>The article</returns>
        private Artikel GetArtikel(Artikel artikel, Dictionary<string, object> parameters)
        {
            Artikel rakutenArtikel = null;
            // When the search value is empty, no request is made and null is returned.
            if (parameters.Get("search", (object)null).HasContent())
            {
                this.RequestJson("products/getProducts", parameters, success =>
                {
                    var products = success.Products;
                    if (products != null && products.Products != null)
                    {
                        foreach (var product in products.Products)
                        {
                            try
                            {
                                // A product counts as a match only if its name equals the local
                                // name exactly, or does so after "EUR" is turned back into "€".
                                // The first match that converts is returned. A match that fails to
                                // convert is logged and the search moves on to the next product.
                                if (product.Name.HasContent() && object.Equals(artikel.Name, product.Name))
                                {
                                    try
                                    {
                                        rakutenArtikel = product.ToArtikel();
                                        break;
                                    }
                                    catch (Exception e)
                                    {
                                        Log.Warning("Could not convert artikel", this.Shop);
                                        Log.Warning(e, this.Shop);
                                        continue;
                                    }
                                }

                                else if (product.Name.HasContent() && object.Equals(artikel.Name, product.Name.Replace("EUR", "€")))
                                {
                                    try
                                    {
                                        rakutenArtikel = product.ToArtikel();
                                        break;
                                    }
                                    catch (Exception e)
                                    {
                                        Log.Warning("Could not convert artikel", this.Shop);
                                        Log.Warning(e, this.Shop);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                Log.Warning(e, this.Shop);
                            }
                        }
                    }
                }, (error, message, parameter) =>
                {
                    // ignore ErrorHandling
                });
            }

            // The result is null when the search is skipped, the request fails or no product name
            // matches.
            return rakutenArtikel;
        }
    }
}
