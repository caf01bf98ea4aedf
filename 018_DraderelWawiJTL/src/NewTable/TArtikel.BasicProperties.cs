/*
 * Builds a marketplace article from this WAWI article row, related WAWI tables and settings read
 * from the unicorn database. AddBasicProperties loads the shop, general and marketplace settings
 * first. It then fills the article in order: categories, base price, descriptions, tax rate and
 * gross price, currency, special and scaled prices, manufacturer, a delivery time built up from
 * several additions, stock and dropshipping data, identifiers, and finally the active state.
 * Almost every step has its own try/catch that logs a warning and continues, so a failing step
 * leaves its fields as they were without stopping the rest. The order matters: MwSt is set before
 * the gross and reduced prices, FunktionsAttribute before the delivery-time additions, and the
 * active-state checks run last on the stock values set earlier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Exchange;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Utils;
using Draderel.Utils;
using Draderel.Wawi.JTL.Table;


namespace Draderel.Wawi.JTL.NewTable
{
    public partial class TArtikel : WawiTable
    {
        public void AddBasicProperties(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, Artikel artikel, List<Sprache> supportedLanguages, List<Features> supportedFeatures, int maxPictures, List<FilterArtikel> filterArtikelList, Land steuerRelevantesLand, bool isVako = false)
        {
            try
            {
                // Identity and buffer fields are copied first. A failure is only logged, and the
                // method goes on with whatever artikel already held.
                artikel.WawiId = this.Id;
                artikel.ArtikelPuffer = this.Puffer;
                artikel.Bearbeitungszeit = this.Bearbeitungszeit;
                artikel.MaxArtikelBilderCount = maxPictures;
            }
            catch (Exception ex)
            {
                Log.Warning("Problem on adding first basic properties");
                Log.Warning(ex);
            }

            // These shop-level settings control which optional fields are copied (the No… flags).
            // Their ArticleDetailsFromShop value, converted to int, is passed to the description,
            // special-price, scaled-price and price lookups below.
            var shopSettings = SettingsConnector.LoadSettings(unicorn, shop);
            try
            {
                TKategorie.AddKategorien(wawi, unicorn, artikel, shop, shopSettings);
            }
            catch (Exception ex)
            {
                Log.Warning("Problem on adding categories");
                Log.Warning(ex);
            }
          
            // General settings supply the global buffer, the status-to-delivery-time mapping, the
            // low-stock rules and the release-date check. Marketplace settings supply the
            // delivery-time additions per shipping class.
            var generalSettings = SettingsConnector.LoadSettings(unicorn);
            var mpSettings = SettingsConnector.LoadSettings(unicorn, shop.Marketplace);
            artikel.GlobalPuffer = generalSettings.GlobalPuffer;

            // The base price stays null unless VPE is set and a unit id is present. Whatever ends
            // up here is assigned to artikel.Grundpreis in the fourth block further down.
            Grundpreis tgrundpreis = null;
            try
            {
                if (VPE && MassEinheit > 0)
                {
                    // A first base price is built from the article's own unit display code and its
                    // content amount MassMenge. It is built only if that unit row exists and has a
                    // display code.
                    var maßEinheit = wawi.Select<TMassEinheit>().Where(TMassEinheit.Columns.Id, MassEinheit).ExecuteFirst();
                    tgrundpreis = VPE && maßEinheit != null && maßEinheit.DisplayCode.HasContent()
                        ? Grundpreis.Create(maßEinheit.DisplayCode, (double) MassMenge)
                        : null;

                    // A separate base-price unit is considered only after the first base price
                    // exists. That unit must also exist, differ from the article's unit and have a
                    // display code.
                    if (tgrundpreis != null && GrundPreisEinheit > 0)
                    {
                        var grundMaßEinheit = wawi
                            .Select<TMassEinheit>()
                            .Where(TMassEinheit.Columns.Id, GrundPreisEinheit)
                            .ExecuteFirst();
                        if (grundMaßEinheit != null && MassEinheit != GrundPreisEinheit &&
                            grundMaßEinheit.DisplayCode.HasContent())
                        {
                            // The factor converts the content amount into the base-price unit
                            // through their shared reference unit. Example: MassMenge 500 in a
                            // unit with reference factor 0.001 gives 500 × 0.001 = 0.5. If the
                            // base unit has its own reference factor of 0.01, that becomes 0.5 /
                            // 0.01 = 50.
                            var faktor = (double) MassMenge;

                            // A unit without a reference unit (BezugsMassEinheit 0) counts as its
                            // own reference. Its id is then compared and no factor is applied for
                            // it.
                            var maßEinheitBaseId = maßEinheit.BezugsMassEinheit > 0
                                ? maßEinheit.BezugsMassEinheit
                                : maßEinheit.Id;
                            var grundMaßBaseId = grundMaßEinheit.BezugsMassEinheit > 0
                                ? grundMaßEinheit.BezugsMassEinheit
                                : grundMaßEinheit.Id;

                            // Units with different reference units cannot be converted. In that
                            // case the base price from the article's own unit is kept.
                            if (maßEinheitBaseId == grundMaßBaseId)
                            {
                                if (maßEinheit.BezugsMassEinheit > 0)
                                {
                                    faktor = (double) MassMenge * (double) maßEinheit.BezugsMassEinheitFaktor;
                                }

                                if (grundMaßEinheit.BezugsMassEinheit > 0)
                                {
                                    faktor = faktor / (double) grundMaßEinheit.BezugsMassEinheitFaktor;
                                }

                                var neuerPreis = Grundpreis.Create(grundMaßEinheit.DisplayCode, faktor);
                                // If Create gives no result for the converted values, the earlier
                                // base price is kept.
                                if (neuerPreis != null)
                                {
                                    tgrundpreis = neuerPreis;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning("Problem on adding grundpreis");
                Log.Warning(ex);
            }

            // A temporary Artikel that carries only the WAWI id is used for the lookup. Its name
            // and texts later override artikel's values only where they are not null.
            var tABeschreibung = TArtikelBeschreibung.GetComplete(wawi, new Artikel { WawiId = this.Id }, Convert.ToInt32(shopSettings.ArticleDetailsFromShop));

            try
            {
                artikel.LastCheck = this.TimeStamp;
                artikel.LastChange = this.Mod;
                artikel.Shops = TArtikelShop.GetShops(wawi, artikel);
                artikel.ArtikelNummer = this.ArtNr;
                artikel.Name = tABeschreibung.Name ?? artikel.Name;

                // Taric and country of origin are copied only when the shop does not suppress
                // them.
                if (!shopSettings.NoTaric)
                {
                    artikel.Taric = this.Taric;
                }

                if (!shopSettings.NoHerkunftsland)
                {
                    artikel.Herkunftsland = this.Herkunftsland;
                }
            }
            catch (Exception ex)
            {
                Log.Warning("Problem on adding second basic properties");
                Log.Warning(ex);
            }

            try
            {
                artikel.VersandKlasse = this.Versandklasse;
            }
            catch (Exception ex)
            {
                Log.Warning("Problem on adding basic properties versandklasse");
                Log.Warning(ex);
            }

            // The tax zone defaults to 1. If the configured company is found, the zone comes from
            // the company's country and from the tax zones for the tax-relevant country, with "DE"
            // used when none is given. A result of zero or below falls back to 1.
            var steuerzone = 1L;
            TFirma firma = null;
            try
            {
                // Looks up the company configured in the shop's JTL access. If none is found,
                // firma stays null and the zone stays 1.
                ExceptionUtils.DoCatched(() =>
                {
                    firma = wawi.Select<TFirma>()
                        .Where(TFirma.Columns.ID, shopSettings.JtlAccess.Company)
                        .ExecuteFirst();
                });

                if (firma != null)
                {
                    steuerzone = TSteuerzoneLand.GetSteuerzone(
                        wawi,
                        shop,
                        Land.GetLandFromIso(firma.LandISO),
                        TSteuerzone.GetSteuerzonen(wawi, (int)firma.Id, steuerRelevantesLand?.Iso2 ?? "DE"));
                    if (steuerzone <= 0)
                    {
                        steuerzone = 1;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }

            TSteuersatz tSteuersatz = null;

            try
            {
                // Finds the rate for this article's tax class in the chosen zone. If the query
                // fails or finds nothing, the check below substitutes a 19 percent rate so MwSt
                // can still be set.
                tSteuersatz = wawi.Select<TSteuersatz>()
                    .Where(TSteuersatz.Columns.Steuerklasse, Steuerklasse)
                    .Where(TSteuersatz.Columns.Steuerzone, steuerzone)
                    .ExecuteFirst();
            }
            catch (Exception ex)
            {
                Log.Warning("Problem on getting tSteuersatz");
                Log.Warning(ex);
            }

            if (tSteuersatz == null)
            {
                Log.Warning("tSteuersatz was null, creating fallback");
                tSteuersatz = new TSteuersatz { Steuersatz = 19 };
            }

            TLieferStatus tLieferStatus = null;
            try
            {
                // Prefers the delivery status text in the standard language and uses any row with
                // this id otherwise. An empty TLieferStatus replaces a missing row; tLieferStatus
                // stays null only if the queries throw, and the later status steps then log
                // instead.
                var tSpracheUsed = TSpracheUsed.GetStandardRow(wawi);
                if (tSpracheUsed != null)
                {
                    tLieferStatus = wawi.Select<TLieferStatus>()
                        .Where(TLieferStatus.Columns.ID, LieferStatus)
                        .Where(TLieferStatus.Columns.Sprache, tSpracheUsed.Id)
                        .ExecuteFirst();
                }
                else
                {
                    tLieferStatus = wawi.Select<TLieferStatus>()
                        .Where(TLieferStatus.Columns.ID, LieferStatus)
                        .ExecuteFirst();
                }

                if (tLieferStatus == null)
                {
                    tLieferStatus = new TLieferStatus();
                }
            }
            catch (Exception ex)
            {
                Log.Warning("Problem on getting tLieferstatus");
                Log.Warning(ex);
            }

            try
            {
                // MwSt has to be set here because the gross price, the reduced price and later
                // price steps all compute from it.
                artikel.MwSt = Steuer.GetSteuer(tSteuersatz.Steuersatz);
            }
            catch (Exception ex)
            {
                Log.Warning("Problem on adding mwst");
                Log.Warning(ex);
            }

            try
            {
                // The gross sales price is derived from the net price VKNetto and the tax rate set
                // just before.
                artikel.Preis = JtlConnector.CalcBrutto(VKNetto, artikel.MwSt);
            }
            catch (Exception ex)
            {
                Log.Warning("Problem on adding preis");
                Log.Warning(ex);
            }

            TWaehrung defaultWaehrung = null;
            try
            {
                // The default currency is used twice: here for OriginalWaehrung, and later to set
                // artikel.EAMapping before the prices are written.
                defaultWaehrung = TWaehrung.GetDefault(wawi);
                if (defaultWaehrung != null)
                {
                    artikel.OriginalWaehrung = WaehrungsUtil.MapFromIso(defaultWaehrung.EAMapping);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }

            try
            {
                artikel.PreisUvp = this.UVP;
            }
            catch (Exception ex)
            {
                Log.Warning("Problem on adding uvp");
                Log.Warning(ex);
            }

            // With NoUvp, the recommended price copied above is overwritten with 0.
            if (shopSettings != null && shopSettings.NoUvp)
            {
                artikel.PreisUvp = 0;
            }

            //Logic if Son Preis gilt

            try
            {
                // A positive net special price sets both the special-price date and the gross
                // reduced price. Otherwise the date becomes null and the reduced price 0.
                var sonderpreis = GetNettoSonderpreis(wawi, unicorn, shop, artikel, Convert.ToInt32(shopSettings.ArticleDetailsFromShop));
                artikel.SonderpreisDatum = sonderpreis > 0 ? GetSonderpreisDatum(wawi, shop, artikel) : null;
                artikel.PreisReduziert = sonderpreis > 0 ? CalcBrutto(sonderpreis, artikel.MwSt) : 0;
            }
            catch (Exception ex)
            {
                Log.Warning("Problem on adding reduced");
                Log.Warning(ex);
            }

            try
            {
                artikel.StaffelPreise = TPreise.GetStaffelpreise(wawi, unicorn, shop, artikel, Convert.ToInt32(shopSettings.ArticleDetailsFromShop));
            }
            catch (Exception ex)
            {
                Log.Warning("Problem on adding staffelpreis");
                Log.Warning(ex);
            }

            try
            {
                artikel.Hersteller = THersteller.GetHersteller(wawi, Hersteller);
            }
            catch (Exception ex)
            {
                Log.Warning("Problem on adding hersteller");
                Log.Warning(ex);
            }

            // With NoHersteller, the looked-up manufacturer is replaced by an empty one, even if
            // the lookup succeeded.
            if (shopSettings.NoHersteller)
            {
                artikel.Hersteller = new Hersteller();
            }

            try
            {
                // This value is added to the delivery time further down.
                artikel.Bearbeitungszeit = this.Bearbeitungszeit;
            }
            catch (Exception ex)
            {
                Log.Warning("Problem on adding bearbeitungszeit");
                Log.Warning(ex);
            }

            try
            {
                // The WAWI stock policy applies only when stock management is active and negative
                // stock is not allowed.
                artikel.StockPolicyWawi = LagerAktiv && !LagerKleinerNull;
            }
            catch (Exception ex)
            {
                Log.Warning("Problem on adding stockpolicy from lageraktiv and lagerkleinernull");
                Log.Warning(ex);
            }

            try
            {
                // Attributes are read by key further down: processingtime, deliverytimeaddition
                // and fakebestand.
                artikel.FunktionsAttribute = TArtikelAttribut.GetAttributes(wawi, shop.Marketplace, artikel.WawiId);
            }
            catch (Exception ex)
            {
                Log.Warning("Problem on adding funktionsattribute");
                Log.Warning(ex);
            }

            try
            {
                artikel.FunktionsAttributeMultiLanguage = TArtikelAttribut.GetAttributesByLanguage(wawi, shop.Marketplace, artikel.WawiId);
            }
            catch (Exception ex)
            {
                Log.Warning("Problem on adding funktionsattribute multilanguage");
                Log.Warning(ex);
            }

            try
            {
                // If the status lookup threw, tLieferStatus is null here and the exception is
                // logged.
                artikel.Lieferstatus = tLieferStatus.Name;
            }
            catch (Exception ex)
            {
                Log.Warning("Problem on adding lieferstatusname");
                Log.Warning(ex);
            }


            try
            {
                // From here on, Lieferzeit is built in days. The status mapping sets a starting
                // value, and each later step adds to it. Example: mapping 2, processingtime "1",
                // Bearbeitungszeit 3, out of stock with LiefertageWennAusverkauft 4,
                // deliverytimeaddition "2" and a shop addition of 1 give 13. With an empty status
                // name, the previous Lieferzeit is kept as the start.
                if (tLieferStatus.Name.HasContent())
                {
                    artikel.Lieferzeit = (int)(generalSettings.Lieferzeit.Get(tLieferStatus.Name, 0));
                }
            }
            catch (Exception ex)
            {
                Log.Warning("Problem on adding lieferzeitmapping");
                Log.Warning(ex);
            }

            try
            {
                if (artikel.FunktionsAttribute != null && artikel.FunktionsAttribute.ContainsKey("processingtime"))
                {
                    // The assignment combined with += adds the attribute value once. A value that
                    // cannot be converted to int is ignored by the inner catch.
                    try { artikel.Lieferzeit = artikel.Lieferzeit += Convert.ToInt32(artikel.FunktionsAttribute["processingtime"]); } catch { }
                }
            }
            catch (Exception ex)
            {
                Log.Warning("Problem on adding processingtime");
                Log.Warning(ex);
            }

            try
            {
                artikel.Lieferzeit = artikel.Lieferzeit += Convert.ToInt32(artikel.Bearbeitungszeit);
            }
            catch (Exception ex)
            {
                Log.Warning("Problem on adding bearbeitungszeit");
                Log.Warning(ex);
            }

            try
            {
                // A total stock of zero or less adds the article's configured extra days for
                // sold-out items.
                if (VLagerbestandEx.GetLagerbestand(wawi, artikel) <= 0)
                {
                    artikel.Lieferzeit += LiefertageWennAusverkauft;
                }
            }
            catch (Exception ex)
            {
                Log.Warning("Problem on adding delivery time on low stock");
                Log.Warning(ex);
            }

            try
            {
                // When stock is low, the local stock is compared with the configured threshold. At
                // or below it, the days of the default supplier are added, combining the stated
                // and the rounded average delivery time through MinGreaterZero. Without a default
                // supplier, nothing is added.
                if (generalSettings.IncreaseDeliveryTimeOnLowStock)
                {
                    var threshold = generalSettings.LowStockIncreaseThreshold;
                    if (VLagerbestandEx.GetLokalerBestand(wawi, artikel) <= threshold)
                    {
                        var liefArtikel = wawi.Select<TLiefartikel>()
                            .Where(TLiefartikel.Columns.ArtikelKArtikel, artikel.WawiId)
                            .Where(TLiefartikel.Columns.Standard, 1)
                            .ExecuteFirst();
                        if (liefArtikel != null)
                        {
                            artikel.Lieferzeit += liefArtikel.Lieferzeit.MinGreaterZero(
                                        (int)Math.Round(liefArtikel.DurchschnittlicheLieferzeit));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning("Problem on adding delivery time on low stock");
                Log.Warning(ex);
            }

            try
            {

                if (artikel.FunktionsAttribute != null && artikel.FunktionsAttribute.ContainsKey("deliverytimeaddition"))
                {
                    try
                    {
                        var deliverytimeaddition = Convert.ToInt32(artikel.FunktionsAttribute["deliverytimeaddition"]);

                        // Only positive additions are applied. Non-numeric attribute values are
                        // ignored.
                        if (deliverytimeaddition > 0)
                        {
                            artikel.Lieferzeit += deliverytimeaddition;
                        }
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                Log.Warning("Problem on adding fktrattr deliverytimeaddition");
                Log.Warning(ex);
            }

            try
            {
                // A positive shop-wide addition is added on top of the days gathered so far.
                if (shopSettings.DeliveryTimeShopAddition > 0)
                {
                    try { artikel.Lieferzeit = artikel.Lieferzeit += Convert.ToInt32(shopSettings.DeliveryTimeShopAddition); } catch { }
                }
            }
            catch (Exception ex)
            {
                Log.Warning("Problem on adding shop deliverytime addition");
                Log.Warning(ex);
            }

            try
            {
                if (mpSettings != null)
                {
                    // The addition for the article's shipping class is looked up in the
                    // marketplace mapping and applied only when positive.
                    var vkaddition = mpSettings.VersandKlassenLieferzeitAddMapping.Get(artikel.VersandKlasse);
                    if (vkaddition > 0)
                    {
                        try { artikel.Lieferzeit = artikel.Lieferzeit += Convert.ToInt32(vkaddition); } catch { }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning("Problem on adding shop deliverytime addition by shippingClass");
                Log.Warning(ex);
            }

            TLiefartikel tLiefartikel = null;
            try
            {
                // A dropshipping supplier is searched for only when the
                // IgnoreDropShippingBelowStock filter is present. With StockPolicy set, the
                // supplier must also report positive stock. HatDropshippingLieferant becomes true
                // exactly when such a row is found.
                if (filterArtikelList != null)
                {
                    if (filterArtikelList.Any(filter => filter.Type == FilterTypeArticle.IgnoreDropShippingBelowStock))
                    {
                        if (artikel.StockPolicy)
                        {
                            tLiefartikel = wawi.Select<TLiefartikel>()
                                    .Where(TLiefartikel.Columns.ArtikelKArtikel, artikel.WawiId)
                                    .Where(TLiefartikel.Columns.DropShipping, 1)
                                    .Where(TLiefartikel.Columns.Lagerbestand, ">", 0)
                                    .ExecuteFirst();
                        }
                        else
                        {
                            tLiefartikel = wawi.Select<TLiefartikel>()
                                .Where(TLiefartikel.Columns.ArtikelKArtikel, artikel.WawiId)
                                .Where(TLiefartikel.Columns.DropShipping, 1)
                                .ExecuteFirst();
                        }
                    }
                }

                var ekBestand = VLagerbestandEx.GetLagerbestand(wawi, artikel);

                // Negative WAWI stock is clamped to 0.
                artikel.LagerbestandWawi = ekBestand > 0 ? ekBestand : 0;
                artikel.HatDropshippingLieferant = tLiefartikel != null;
            }
            catch (Exception ex)
            {
                Log.Warning("Problem on adding dropshipping");
                Log.Warning(ex);
            }

            try
            {
                // A variation child without its own dropshipping supplier takes the flag from its
                // parent, as the parent holds it at this point.
                if (!artikel.HatDropshippingLieferant && artikel is VakoArtikel && artikel.Parent != null)
                {
                    artikel.HatDropshippingLieferant = artikel.Parent.HatDropshippingLieferant;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }

            // The list is created only when missing, so warehouse ids already in it stay and new
            // ones are appended.
            if (artikel.Lager == null)
            {
                artikel.Lager = new List<int>();
            }

            try
            {
                if (filterArtikelList != null)
                {
                    // With the OnlySpecificStockPlace filter, each storage place linked to the
                    // article is looked up by the link row's Id. Its warehouse is added when it
                    // holds positive stock for this article. Errors for a single place are
                    // ignored, so the remaining places are still checked.
                    if (filterArtikelList.Any(filter => filter.Type == FilterTypeArticle.OnlySpecificStockPlace))
                    {
                        var tWarenLagerPlatzArtikel = wawi.Select<TWarenLagerPlatzArtikel>()
                            .Where(TWarenLagerPlatzArtikel.Columns.Artikel, artikel.WawiId)
                            .Execute();
                        if (tWarenLagerPlatzArtikel != null)
                        {
                            foreach (var warenLagerPlatzArtikel in tWarenLagerPlatzArtikel)
                            {
                                try
                                {
                                    var tWarenLagerPlatz = wawi.Select<TWarenLagerPlatz>()
                                        .Where(TWarenLagerPlatz.Columns.ID, warenLagerPlatzArtikel.Id)
                                        .ExecuteFirst();

                                    if (VLagerbestandProLager.GetLagerbestand(wawi, artikel, tWarenLagerPlatz.WarenLager) > 0)
                                    {
                                        artikel.Lager.Add(tWarenLagerPlatz.WarenLager);
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning("Problem on adding warenlagerplatzartikel");
                Log.Warning(ex);
            }

            // Stock per country is read outside any try block.
            artikel.LagerbestandByLand = VLagerbestandProLager.GetLagerbestandByLand(wawi, artikel);

            try
            {
                artikel.EkNetto = this.EKNetto;
                artikel.LagerAktiv = LagerAktiv;
                artikel.MindestBestellMenge = (double)this.Mindestbestellmaenge;

                if (!shopSettings.NoAbnahmeintervall)
                {
                    artikel.Staffelung = (double)Abnahmeintervall;
                }

                artikel.Grundpreis = tgrundpreis;
                artikel.Homepage = TopArtikel;

                if (!shopSettings.NoEan)
                {
                    // With UseUpcInsteadEan, the EAN field gets the UPC, or an empty string if
                    // NoUpc is set. Otherwise it gets the barcode.
                    artikel.Ean = shopSettings.UseUpcInsteadEan
                        ? !shopSettings.NoUpc ? UPC : string.Empty
                        : Barcode;
                }

                if (!shopSettings.NoIsbn)
                {
                    artikel.Isbn = ISBN;
                }

                if (!shopSettings.NoHan)
                {
                    artikel.Mpn = HAN;
                }

                artikel.Asin = ASIN;
                // The description falls back to the short description, then to the value artikel
                // already held.
                artikel.Beschreibung = tABeschreibung.Beschreibung ?? tABeschreibung.KurzBeschreibung ?? artikel.Beschreibung;
                artikel.KurzBeschreibung = tABeschreibung.KurzBeschreibung ?? artikel.KurzBeschreibung;
                // The note records the article id and the local time of this run.
                artikel.Anmerkung = string.Format("kArtikel:{0}   letztes Update: {1:dd.MM.yyyy HH\\:mm\\:ss}", Id, DateTime.Now);
                artikel.WawiAnmerkung = this.Anmerkung;

                artikel.Suchbegriffe = this.Suchbegriffe;

                artikel.ArtikelGewicht = (float)ArtGewicht;
                artikel.VersandGewicht = (float)Gewicht;

                // The release date is copied only if the general release-date check is on and the
                // shop does not suppress it.
                if (generalSettings.CheckArticleReleaseDate && !shopSettings.NoErscheinungsdatum)
                {
                    artikel.ErscheinungsDatum = Erscheinungsdatum;
                }
            }
            catch (Exception ex)
            {
                Log.Warning("Problem on fourth basic properties");
                Log.Warning(ex);
            }

            try
            {
                // Descriptions for the supported languages are updated after the base fields above
                // are set.
                TArtikelBeschreibung.UpdateBeschreibung(wawi, artikel, supportedLanguages, Convert.ToInt32(shopSettings.ArticleDetailsFromShop), isVako);
            }
            catch (Exception ex)
            {
                Log.Warning("Problem on update beschreibung");
                Log.Warning(ex);
            }

            try
            {
                if (defaultWaehrung != null)
                {
                    // EAMapping is set before SetPreis, which receives the article.
                    artikel.EAMapping = defaultWaehrung.EAMapping;
                }
            }
            catch (Exception ex)
            {
                Log.Warning("Problem on get waehrung");
                Log.Warning(ex);
            }

            try
            {
                // Prices are written after MwSt, the gross price and EAMapping are in place on
                // artikel.
                TPreise.SetPreis(wawi, unicorn, shop, artikel, Convert.ToInt32(shopSettings.ArticleDetailsFromShop));
            }
            catch (Exception ex)
            {
                Log.Warning("Problem on set preise");
                Log.Warning(ex);
            }

            try
            {
                // The active-state checks run last because they depend on the stock values set
                // above.
                artikel.MultiAktiv.ValueWawi = Aktiv;

                if (!Aktiv)
                {
                    artikel.InactiveReason = "Inaktiv in JTL - Wawi";
                }

                // Without stock policy, a stock that floors to 0 (for example 0.7 → 0) is replaced
                // by the shop's default stock.
                if (!artikel.StockPolicy && Math.Floor(artikel.Lagerbestand) == 0)
                {
                    artikel.LagerbestandWawi = shopSettings.NoStockPolicyDefaultStock;
                }

                // A fakebestand attribute overrides the WAWI stock and forces stock policy on. A
                // value that cannot be read as a decimal is ignored.
                if (artikel.FunktionsAttribute != null && artikel.FunktionsAttribute.ContainsKey("fakebestand"))
                {
                    try
                    {
                        artikel.LagerbestandWawi = Convert.ToDecimal(artikel.FunktionsAttribute["fakebestand"]);
                        artikel.StockPolicyWawi = true;
                    }
                    catch { }
                }

                // A marketplace without StockBelowOneCanBeMapped cannot list stock of zero or
                // below. With stock policy on, such articles are marked finally inactive, with a
                // reason.
                if (artikel.StockPolicy && artikel.Lagerbestand <= 0 && !supportedFeatures.Contains(Features.StockBelowOneCanBeMapped))
                {
                    artikel.MultiAktiv.ValueFinal = false;
                    artikel.InactiveReason = "Bestandsverwaltung aktiv und Bestand <= 0 und Marktplatz unterstützt keine Bestandsverwaltung <= 0";
                }
            }
            catch (Exception ex)
            {
                Log.Warning("Problem on last add basic properties");
                Log.Warning(ex);
            }
        }
    }
}
