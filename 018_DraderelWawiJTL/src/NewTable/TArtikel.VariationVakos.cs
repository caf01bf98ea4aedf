/*
 * Builds the variant articles for a parent article with variations: one variant for each value
 * when there is a single property, and one for each combination of values across properties when
 * there are several. The method first checks that the inputs line up and caps the number of
 * combinations. It then reads the parent's Wawi row and the shop settings once and reuses them for
 * every variant. Each variant copies the parent's data, adds the value surcharges to the prices,
 * and takes stock, EAN and article number from the chosen values. Stock policy, fake stock and
 * activity rules are applied next, and the variants are returned as a list.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Data;
using System.Linq;
using Draderel.Common.Database;
using Draderel.Common.Enums;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Utils;
using Draderel.Common;
using Draderel.Common.Database.Unicorn;
using Draderel.Utils;

namespace Draderel.Wawi.JTL.NewTable
{
    public partial class TArtikel : WawiTable
    {
        /// <summary>
        /// Takes one value list per entry of artikel.EigenschaftenNamen, in the same order, because
        /// later steps pair names and values by index. The caller's artikel is changed here:
        /// OriginalPreis and OriginalPreisReduziert may be set on it.
        /// </summary>
        private static List<VakoArtikel> GenerateVakosFromVariation(DatabaseConnector unicorn, DatabaseConnector wawi, UShop shop, Artikel artikel, List<List<Eigenschaftswert>> eigenschaftWerte, List<Common.Enums.Features> supportedFeatures)
        {
            // Guards the index pairing: with fewer value lists than names, eigenschaftWerte[0] or
            // combination[i] would not match the intended property.
            if (artikel.EigenschaftenNamen.Count != eigenschaftWerte.Count)
            {
                throw new ArgumentException("Eigenschaften count must be equals to EigenschaftWerte count");
            }

            // Refuses articles whose value lists give more than 10000 combinations. The check runs
            // before any variant is built, so an oversized article yields an exception and no
            // partial list.
            var combinations = eigenschaftWerte.Combinations();
            if (combinations > 10000)
            {
                throw new NotSupportedException("Artikel has to many variations(" + combinations + ")");
            }

            var vakos = new List<VakoArtikel>();
            // Stays null if the lookup does not produce a row. Both branches then skip the
            // StockPolicyWawi assignment that depends on the Wawi row.
            TArtikel wArtikel = null;
            ExceptionUtils.DoCatched(() =>
            {
                wArtikel = wawi.Select<TArtikel>().Where(Columns.ID, artikel.WawiId).ExecuteFirst();
            }, false, Log.LogLevel.Verbose);
            // Loaded once and shared by every variant. The No* flags blank ISBN, EAN, MPN,
            // manufacturer and UVP, and NoStockPolicyDefaultStock fills in stock for articles
            // without a stock policy.
            var settings = Draderel.Common.Database.Unicorn.SettingsConnector.LoadSettings(unicorn, shop, false);
            // With no property names, neither branch runs and an empty list is returned.
            if (artikel.EigenschaftenNamen.Count > 0)
            {
                // Single property: each value of eigenschaftWerte[0] becomes its own variant, with
                // the value's own EAN and article number.
                if (artikel.EigenschaftenNamen.Count == 1)
                {
                    foreach (Eigenschaftswert eigenschaftWert in eigenschaftWerte[0])
                    {
                        List<WertEigenschaft> varWertEigenschaft = new List<WertEigenschaft> { new WertEigenschaft(artikel.EigenschaftenNamen[0], eigenschaftWert) };
                        // Stores the parent's current price as its original price the first time
                        // through. Every later iteration and every variant then computes its
                        // surcharge from that same base and not from an already changed price.
                        if (artikel.OriginalPreis == null) artikel.OriginalPreis = artikel.Preis;
                        if (artikel.OriginalPreisReduziert == null) artikel.OriginalPreisReduziert = artikel.PreisReduziert;
                        // Price rule in the initializer: the variant gets base plus surcharge only
                        // when the base is positive and the sum is positive, and 0 otherwise. With
                        // base 10 and surcharge -3 the result is 7. With surcharge -12 it is 0,
                        // and with base 0 it is always 0. Stock is the smaller of the parent's and
                        // the value's stock: parent 5 and value 3 give 3.
                        VakoArtikel vArtikel = new VakoArtikel(artikel, varWertEigenschaft, settings.InheritAttributeToParent)
                        {
                            Name = artikel.Name,
                            LastCheck = artikel.LastCheck,
                            LastChange = artikel.LastChange,
                            ArtikelNummer = eigenschaftWert.ArtNr ?? artikel.ArtikelNummer,
                            Preis = (artikel.OriginalPreis ?? artikel.Preis) > 0 && (artikel.OriginalPreis ?? artikel.Preis) + eigenschaftWert.Aufpreis > 0 ? (artikel.OriginalPreis ?? artikel.Preis) + eigenschaftWert.Aufpreis : 0.0M,
                            OriginalWaehrung = artikel.OriginalWaehrung,
                            Isbn = settings.NoIsbn ? string.Empty : artikel.Isbn,
                            Ean = settings.NoEan ? string.Empty : eigenschaftWert.Ean,
                            Mpn = settings.NoHan ? string.Empty : artikel.Mpn,
                            Asin = artikel.Asin,
                            PreisReduziert = ((artikel.OriginalPreisReduziert ?? artikel.PreisReduziert) > 0 && (artikel.OriginalPreisReduziert ?? artikel.PreisReduziert) + eigenschaftWert.Aufpreis > 0) ? (artikel.OriginalPreisReduziert ?? artikel.PreisReduziert) + eigenschaftWert.Aufpreis : 0.0M,
                            Grundpreis = artikel.Grundpreis,
                            LagerbestandWawi = Math.Min(artikel.LagerbestandWawi, eigenschaftWert.Lagerbestand),
                            Lieferzeit = artikel.Lieferzeit,
                            VersandKlasse = artikel.VersandKlasse,
                            Hersteller = settings.NoHersteller ? new Hersteller() : artikel.Hersteller,
                            Shops = artikel.Shops,
                            FunktionsAttribute = artikel.FunktionsAttribute,
                            OriginalPreis = (artikel.OriginalPreis ?? artikel.Preis) > 0 && (artikel.OriginalPreis ?? artikel.Preis) + eigenschaftWert.Aufpreis > 0 ? (artikel.OriginalPreis ?? artikel.Preis) + eigenschaftWert.Aufpreis : 0.0M,
                            OriginalPreisReduziert = (artikel.OriginalPreisReduziert ?? artikel.PreisReduziert) > 0 && (artikel.OriginalPreisReduziert ?? artikel.PreisReduziert) + eigenschaftWert.Aufpreis > 0 ? (artikel.OriginalPreisReduziert ?? artikel.PreisReduziert) + eigenschaftWert.Aufpreis : 0.0M,
                            OriginalStaffelPreise = artikel.OriginalStaffelPreise,
                            HatDropshippingLieferant = artikel.HatDropshippingLieferant,
                            EkNetto = artikel.EkNetto,
                            MwSt = artikel.MwSt,
                            Lieferstatus = artikel.Lieferstatus,
                            Lager = artikel.Lager,
                            Menge = artikel.Menge,
                            ArtikelPuffer = artikel.ArtikelPuffer,
                            LagerAktiv = artikel.LagerAktiv,
                            PreisUvp = artikel.PreisUvp,
                            GlobalPuffer = artikel.GlobalPuffer
                        };
                        // UVP is cleared after construction, so the initializer's copy of the
                        // parent's PreisUvp is overridden when the shop disables UVP.
                        if (settings != null &&
                            settings.NoUvp)
                        {
                            vArtikel.PreisUvp = 0M;
                        }
                        // These assignments set the per-value EAN and the parent's ISBN and MPN
                        // again, to the same values as the initializer.
                        if (!settings.NoIsbn)
                        {
                            vArtikel.Isbn = artikel.Isbn;
                        }
                        if (!settings.NoEan)
                        {
                            vArtikel.Ean = eigenschaftWert.Ean;
                        }
                        if (!settings.NoHan)
                        {
                            vArtikel.Mpn = artikel.Mpn;
                        }
                        // Queries the Wawi database for shops only when the parent brought none,
                        // so most variants reuse the parent's shop list.
                        if (vArtikel.Shops == null || vArtikel.Shops.Count == 0)
                        {
                            vArtikel.Shops = TArtikelShop.GetShops(wawi, vArtikel);
                        }
                        // These lists are appended to, not replaced, so anything the VakoArtikel
                        // constructor may already have put there is kept.
                        vArtikel.KundenGruppen.AddRange(artikel.KundenGruppen);
                        vArtikel.Kategorien.AddRange(artikel.Kategorien);
                        vArtikel.EigenschaftenNamen.AddRange(artikel.EigenschaftenNamen);
                        // The sorted result is used only when it has as many entries as the
                        // original. A sort that lost entries leaves the original order in place.
                        if (vArtikel.EigenschaftenNamen.Count > 1)
                        {
                            //sort the eigenschaften alphabetically
                            var temp = vArtikel.EigenschaftenNamen.SortByProperty(e => e.Name);
                            if (temp.Count == vArtikel.EigenschaftenNamen.Count)
                            {
                                vArtikel.EigenschaftenNamen.Clear();
                                vArtikel.EigenschaftenNamen.AddRange(temp);
                            }
                        }
                        if (wArtikel != null)
                        {
                            // Stock is tracked for the variant only when the parent has a stock
                            // policy, the Wawi row does not allow stock below zero, and the Wawi
                            // row tracks stock per variation.
                            vArtikel.StockPolicyWawi = artikel.StockPolicy && !wArtikel.LagerKleinerNull && wArtikel.LagerVariation;
                        }

                        vArtikel.MultiAktiv.ValueWawi = artikel.Aktiv;

                        // Without a stock policy, a stock that floors to zero (for example 0.7) is
                        // replaced by the shop's default stock, so the variant does not appear
                        // sold out.
                        if (!artikel.StockPolicy &&
                            (long)Math.Floor(vArtikel.Lagerbestand) == 0)
                        {
                            vArtikel.LagerbestandWawi = settings.NoStockPolicyDefaultStock;
                        }

                        // A "fakebestand" function attribute overrides the stock and turns stock
                        // tracking on. If the value cannot be converted, the exception is
                        // swallowed and the stock and policy set above stay unchanged, because the
                        // conversion fails before either assignment.
                        if (artikel.FunktionsAttribute != null &&
                            artikel.FunktionsAttribute.ContainsKey("fakebestand"))
                        {
                            try
                            {
                                vArtikel.LagerbestandWawi = Convert.ToDecimal(artikel.FunktionsAttribute["fakebestand"]);
                                vArtikel.StockPolicyWawi = true;
                            }
                            catch
                            {

                            }
                        }

                        // Uses the parent's StockPolicy, not the variant's StockPolicyWawi. A
                        // tracked variant with no stock is switched off unless the shop supports
                        // active articles at zero stock.
                        if (artikel.StockPolicy && vArtikel.Lagerbestand <= 0 && !supportedFeatures.Contains(Common.Enums.Features.ZeroStockActive))
                        {
                            vArtikel.MultiAktiv.ValueFinal = false;
                        }

                        vakos.Add(vArtikel);

                    }

                }
                else
                {
                    // Several properties: each combination from CartesianProduct becomes one
                    // variant. combination[i] is paired with EigenschaftenNamen[i] below, so every
                    // combination must hold one value per list, in the list order.
                    foreach (var combination in eigenschaftWerte.CartesianProduct())
                    {
                        var eigenschaftWerten = new List<WertEigenschaft>();
                        string ean = null;
                        bool eanDiffers = false;
                        string artNr = null;
                        // Starts at int.MaxValue so the first value sets the minimum. Each value's
                        // stock is truncated by the int cast (2.9 becomes 2). Unlike the single
                        // branch, the parent's own stock is not part of the minimum.
                        int minBestand = int.MaxValue;
                        // The reduced price gets surcharges only when the parent has one. With
                        // Preis 20, PreisReduziert 0 and surcharges +2 and +3, the variant gets
                        // Preis 25 and PreisReduziert 0.
                        bool hasReduced = artikel.PreisReduziert > 0;
                        decimal preis = artikel.Preis;
                        decimal preisR = artikel.PreisReduziert;
                        for (int i = 0; i < combination.Count; i++)
                        {
                            var eigenschaftWert = combination[i];
                            minBestand = Math.Min(minBestand, (int)combination[i].Lagerbestand);
                            preis += eigenschaftWert.Aufpreis;
                            if (hasReduced)
                            {
                                preisR += eigenschaftWert.Aufpreis;
                            }
                            // The EAN is kept only while every value agrees on it, and a mismatch
                            // resets it to null. After that reset, no later value can start a
                            // new EAN: with A, B, B the result is null.
                            if (ean == null && !eanDiffers)
                            {
                                ean = eigenschaftWert.Ean;
                            }
                            else if (ean != null && !ean.Equals(eigenschaftWert.Ean))
                            {
                                ean = null;//no equal ean
                                eanDiffers = true;
                            }
                            // Equal article numbers collapse and different ones are joined.
                            // "A","A" gives "A" and "A","B" gives "AB". The comparison is against
                            // the joined string, so "A","B","B" gives "ABB". A leading null is
                            // replaced by the next value's number.
                            if (artNr == null)
                            {
                                artNr = eigenschaftWert.ArtNr;
                            }
                            else if (!artNr.Equals(eigenschaftWert.ArtNr))
                            {
                                artNr += eigenschaftWert.ArtNr;
                            }

                            // Relies on the index alignment checked at the top of the method. A
                            // combination longer than the name list would fail here.
                            eigenschaftWerten.Add(new WertEigenschaft(artikel.EigenschaftenNamen[i], eigenschaftWert));
                        }
                        // Prices are only clamped at zero here: a zero base price with a positive
                        // surcharge still gives a positive price, unlike the single branch. The
                        // EAN prefers the parent's own EAN over the value EAN that all values
                        // share.
                        VakoArtikel vArtikel = new VakoArtikel(artikel, eigenschaftWerten, settings.InheritAttributeToParent)
                        {
                            Name = artikel.Name,
                            LastCheck = artikel.LastCheck,
                            LastChange = artikel.LastChange,
                            Isbn = settings.NoIsbn ? string.Empty : artikel.Isbn,
                            Mpn = settings.NoHan ? string.Empty : artikel.Mpn,
                            Asin = artikel.Asin,
                            Grundpreis = artikel.Grundpreis,
                            Lieferzeit = artikel.Lieferzeit,
                            Preis = preis < 0 ? 0.0M : preis,
                            OriginalWaehrung = artikel.OriginalWaehrung,
                            PreisReduziert = preisR < 0 ? 0.0M : preisR,
                            ArtikelNummer = artNr ?? artikel.ArtikelNummer,
                            Ean = settings.NoEan ? string.Empty : (artikel.Ean ?? ean),
                            LagerbestandWawi = minBestand,
                            VersandKlasse = artikel.VersandKlasse,
                            Menge = artikel.Menge,
                            ArtikelPuffer = artikel.ArtikelPuffer,
                            LagerAktiv = artikel.LagerAktiv,
                            PreisUvp = artikel.PreisUvp,
                            GlobalPuffer = artikel.GlobalPuffer,
                        };
                        // Same UVP override as the single branch, applied after the initializer.
                        if (settings != null &&
                            settings.NoUvp)
                        {
                            vArtikel.PreisUvp = 0M;
                        }
                        // Fields left out of this initializer are filled from the parent in the
                        // try block further down.
                        vArtikel.Kategorien.AddRange(artikel.Kategorien);
                        vArtikel.EigenschaftenNamen.AddRange(artikel.EigenschaftenNamen);
                        if (vArtikel.EigenschaftenNamen.Count > 1)
                        {
                            //sort the eigenschaften alphabetically
                            var temp = vArtikel.EigenschaftenNamen.SortByProperty(e => e.Name);
                            if (temp.Count == vArtikel.EigenschaftenNamen.Count)
                            {
                                vArtikel.EigenschaftenNamen.Clear();
                                vArtikel.EigenschaftenNamen.AddRange(temp);
                            }
                        }
                        // Same per-variation stock rule as in the single branch, and skipped in
                        // the same way when the Wawi row is absent.
                        if (wArtikel != null)
                        {
                            vArtikel.StockPolicyWawi = artikel.StockPolicy && !wArtikel.LagerKleinerNull && wArtikel.LagerVariation;
                        }

                        vArtikel.MultiAktiv.ValueWawi = artikel.Aktiv;

                        // Same default-stock fallback as the single branch. It compares against
                        // minBestand, which is already a whole number here.
                        if (!artikel.StockPolicy &&
                            (long)Math.Floor(vArtikel.Lagerbestand) == 0)
                        {
                            vArtikel.LagerbestandWawi = settings.NoStockPolicyDefaultStock;
                        }

                        // Same "fakebestand" override. A failed conversion leaves the minimum
                        // stock and the existing policy in place.
                        if (artikel.FunktionsAttribute != null &&
                            artikel.FunktionsAttribute.ContainsKey("fakebestand"))
                        {
                            try
                            {
                                vArtikel.LagerbestandWawi = Convert.ToDecimal(artikel.FunktionsAttribute["fakebestand"]);
                                vArtikel.StockPolicyWawi = true;
                            }
                            catch
                            {

                            }
                        }

                        // Uses the stock after the fallback and override steps, so a variant given
                        // default or fake stock is not switched off here.
                        if (artikel.StockPolicy && vArtikel.Lagerbestand <= 0 && !supportedFeatures.Contains(Common.Enums.Features.ZeroStockActive))
                        {
                            vArtikel.MultiAktiv.ValueFinal = false;
                        }

                        // Fills only fields that are still empty from the parent. Any exception is
                        // logged as a warning and the variant is still added, possibly with some
                        // fields unfilled.
                        try
                        {
                            if (vArtikel.Hersteller == null)
                            {
                                vArtikel.Hersteller = new Hersteller();
                            }
                            // Copies the parent's manufacturer name, description and homepage only
                            // when the variant has no name yet, so an existing manufacturer is not
                            // overwritten.
                            if (!vArtikel.Hersteller.Name.HasContent() &&
                                artikel.Hersteller != null)
                            {
                                vArtikel.Hersteller.Name = artikel.Hersteller.Name;
                                vArtikel.Hersteller.Beschreibung = artikel.Hersteller.Beschreibung;
                                vArtikel.Hersteller.Homepage = artikel.Hersteller.Homepage;
                            }
                            // Runs after the copy, so NoHersteller always leaves an empty
                            // manufacturer whatever was copied.
                            if (settings.NoHersteller)
                            {
                                vArtikel.Hersteller = new Hersteller();
                            }
                            if (vArtikel.KundenGruppen == null)
                            {
                                vArtikel.KundenGruppen = new List<Kundengruppe>();
                            }
                            if (vArtikel.KundenGruppen.Count == 0 &&
                                artikel.KundenGruppen != null &&
                                artikel.KundenGruppen.Count > 0)
                            {
                                vArtikel.KundenGruppen.AddRange(artikel.KundenGruppen);
                            }
                            if (vArtikel.Shops == null)
                            {
                                vArtikel.Shops = new List<WawiShop>();
                            }
                            if (vArtikel.Shops.Count == 0 &&
                                artikel.Shops != null &&
                                artikel.Shops.Count > 0)
                            {
                                vArtikel.Shops.AddRange(artikel.Shops);
                            }
                            // The database lookup is the last resort, used only when neither the
                            // variant nor the parent had shops.
                            if (vArtikel.Shops == null || vArtikel.Shops.Count == 0)
                            {
                                vArtikel.Shops = TArtikelShop.GetShops(wawi, vArtikel);
                            }
                            if (artikel.HatDropshippingLieferant)
                            {
                                vArtikel.HatDropshippingLieferant = true;
                            }
                            // Copies the purchase price and shipping class only when the variant
                            // has none (zero or below) and the parent has a positive value.
                            if (vArtikel.EkNetto <= 0 &&
                                artikel.EkNetto > 0)
                            {
                                vArtikel.EkNetto = artikel.EkNetto;
                            }
                            if (vArtikel.Kategorien == null)
                            {
                                vArtikel.Kategorien = new List<Kategorie>();
                            }
                            if (vArtikel.Kategorien.Count == 0 &&
                                artikel.Kategorien != null &&
                                artikel.Kategorien.Count > 0)
                            {
                                vArtikel.Kategorien.AddRange(artikel.Kategorien);
                            }
                            if (!vArtikel.Lieferstatus.HasContent() &&
                                artikel.Lieferstatus.HasContent())
                            {
                                vArtikel.Lieferstatus = artikel.Lieferstatus;
                            }
                            if (vArtikel.Lager == null)
                            {
                                vArtikel.Lager = new List<int>();
                            }
                            if (vArtikel.Lager.Count == 0 &&
                                artikel.Lager != null &&
                                artikel.Lager.Count > 0)
                            {
                                vArtikel.Lager.AddRange(artikel.Lager);
                            }
                            if (vArtikel.VersandKlasse <= 0 &&
                                artikel.VersandKlasse > 0)
                            {
                                vArtikel.VersandKlasse = artikel.VersandKlasse;
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Warning(ex);
                        }
                        vakos.Add(vArtikel);

                    }
                }
            }

            // Holds one variant per value or per combination, in the order they were produced. It
            // is empty when the parent has no property names.
            return vakos;
        }
    }
}
