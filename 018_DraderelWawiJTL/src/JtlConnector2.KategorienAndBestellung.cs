/*
 * Loads active categories from the Wawi database into Kategorie objects, checks whether articles,
 * categories and attributes exist there, and imports or updates shop orders. Both category loaders
 * share NewKategorie and LoadOberkategorie, which fill a per-call dictionary keyed by Wawi id so
 * each category is built once and, when parents are resolved, a parent is added to the result list
 * before its child. AddBestellung resolves or creates the Wawi payment type, then hands an order
 * already known to unicorn to CheckFlags, creates a new order through CreateBestellung, or records
 * an order found only in Wawi. CheckFlags sends the statistic once per order and copies the paid
 * state into Wawi. getKundenummer takes the next customer number from a running-number row and
 * advances it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Wawi.JTL.Table;
using Draderel.Common.Enums;
using Draderel.Common.Database.Sex;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Utils;
using Draderel.Utils;
using System.Collections.Concurrent;
using System.Net.Sockets;
using Draderel.Common.Settings;
using WawiArtikel = Draderel.Wawi.JTL.Table.TArtikel2;
using WawiBestellung = Draderel.Wawi.JTL.NewTable.TBestellung;
using WawiKategorie = Draderel.Wawi.JTL.Table.TKategorie2;

namespace Draderel.Wawi.JTL
{
    public partial class JtlConnector2 : JtlConnector
    {


        #region Kategorien_abholen
        /// <summary>
        /// Loads only the active direct children of parentKategorie, matched by OberKategorie equal
        /// to its WawiId. The recursive flag is false, so no parent is looked up and NewKategorie
        /// sets no OberKategorie link here. onProcessed gets the running count of rows that did not
        /// throw: 1, 2, 3 and so on.
        /// </summary>
        public override List<Kategorie> GetChildrenKategorien(DatabaseConnector wawi, DatabaseConnector unicorn, Kategorie parentKategorie, Action<long> onProcessed, ShopSettings shopSettings)
        {
            List<Kategorie> items = new List<Kategorie>();

            Log.Info("Start loading categories from wawi db for shop {0}", Shop.Name);

            List<WawiKategorie> tKategorieList = wawi.Select<WawiKategorie>().Where(WawiKategorie.Columns.Aktiv, 'Y').Where(WawiKategorie.Columns.OberKategorie, parentKategorie.WawiId).Execute();
            
            Log.Info("Got {0} categories from wawi db for shop {1}, start process categories", tKategorieList.Count, Shop.Name);

            // Id lookup over the loaded active rows. LoadOberkategorie uses it to find parent
            // rows; a parent missing from it counts as inactive. If two rows share an Id, the
            // later one wins.
            Dictionary<long, WawiKategorie> tKategorieDic = new Dictionary<long, WawiKategorie>();

            foreach (WawiKategorie tKat in tKategorieList)
            {
                tKategorieDic[tKat.Id] = tKat;
            }

            Dictionary<long, Kategorie> kategorien = new Dictionary<long, Kategorie>();
            long count = 0;
            foreach (WawiKategorie tKategorie in tKategorieList)
            {
                Log.Info("Processing Category {0} for shop {1}", tKategorie.Name, Shop.Name);

                // An ArgumentException means the category's parent chain reaches an inactive
                // category. The row is then skipped, nothing is added to items, and the count does
                // not advance.
                try
                {
                    NewKategorie(wawi, unicorn, tKategorie, tKategorieDic, kategorien, items, Shop, false);
                    onProcessed(++count);

                }
                catch (ArgumentException)
                {

                }
            }

            return items;
        }

        /// <summary>
        /// Loads every active category and resolves each one's parent chain. The result is ordered
        /// so that each parent comes before its children. Categories whose chain reaches an
        /// inactive or missing parent are left out.
        /// </summary>
        public override List<Kategorie> GetKategorien(DatabaseConnector wawi, DatabaseConnector unicorn, Action<long> onProcessed, ShopSettings shopSettings)
        {
            List<Kategorie> items = new List<Kategorie>();

            Log.Info("Start loading categories from wawi db for shop {0}", Shop.Name);

            List<WawiKategorie> tKategorieList = wawi.Select<WawiKategorie>().Where(WawiKategorie.Columns.Aktiv, 'Y').Execute();
            
            Log.Info("Got {0} categories from wawi db for shop {1}, start process categories", tKategorieList.Count, Shop.Name);

            Dictionary<long, WawiKategorie> tKategorieDic = new Dictionary<long, WawiKategorie>();

            foreach (WawiKategorie tKat in tKategorieList)
            {
                tKategorieDic[tKat.Id] = tKat;
            }

            Dictionary<long, Kategorie> kategorien = new Dictionary<long, Kategorie>();
            long count = 0;
            // Rows are visited in query order, but a child can pull in its parent first. For the
            // rows [child 5 with parent 3, then 3], the first visit builds 3 and then 5. The
            // second visit returns early in NewKategorie, yet the count still rises to 2.
            foreach (WawiKategorie tKategorie in tKategorieList)
            {
                Log.Info("Processing Category {0} for shop {1}", tKategorie.Name, Shop.Name);

                try
                {
                    NewKategorie(wawi, unicorn, tKategorie, tKategorieDic, kategorien, items, Shop, true);
                    onProcessed(++count);

                }
                catch (ArgumentException)
                {

                }
            }

            return items;
        }

        #endregion

        public override bool Exists(DatabaseConnector wawi, DatabaseConnector unicorn, Artikel artikel)
        {
            // Only active articles count ('Y' on Aktiv), matched by the article's WawiId.
            return wawi.Select<WawiArtikel>().Where(WawiArtikel.Columns.Aktiv, 'Y').Where(WawiArtikel.Columns.ID, artikel.WawiId).ExecuteFirst() != null;
        }

        public override bool Exists(DatabaseConnector wawi, DatabaseConnector unicorn, Kategorie kategorie)
        {
            return wawi.Select<WawiKategorie>().Where(WawiKategorie.Columns.Aktiv, 'Y').Where(WawiKategorie.Columns.ID, kategorie.WawiId).ExecuteFirst() != null;
        }

        public override bool Exists(DatabaseConnector wawi, DatabaseConnector unicorn, ArtikelAttribut attribut)
        {
            // Unlike the two checks above, attributes are matched by id alone, with no active
            // flag.
            return wawi.Select<TAttribut>().Where(TAttribut.Columns.ID, attribut.WawiId).ExecuteFirst() != null;
        }

        /// <summary>
        /// Builds one Kategorie, registers it in kategorien under its Wawi id and, when recursive,
        /// links it to its parent, building the parent first if needed. An ArgumentException from
        /// the parent chain is passed on after the entry is removed again. kategorien is shared
        /// across the whole loading call and prevents duplicates.
        /// </summary>
        private void NewKategorie(DatabaseConnector wawi, DatabaseConnector unicorn, WawiKategorie tKategorie, Dictionary<long, WawiKategorie> tKategorien, Dictionary<long, Kategorie> kategorien, List<Kategorie> kategorieList, UShop shop, bool recursive)
        {

            // Already built, either as an earlier row or as the parent of an earlier row, so it is
            // neither rebuilt nor added to the list twice.
            if (kategorien.ContainsKey(tKategorie.Id)) return;

            Kategorie kategorie = tKategorie.CreateKategorie(wawi, unicorn, shop);

            // A positive Sort is used as the position; otherwise the Wawi id is used. Example:
            // Sort 0 and Id 42 give position 42, while Sort 7 gives 7.
            kategorie.KategoriePosition = tKategorie.Sort > 0 ? tKategorie.Sort : Convert.ToInt32(tKategorie.Id);

            // The category is registered before its parents are loaded, so a repeat visit returns
            // early at the ContainsKey check. This also stops a parent cycle from recursing
            // forever. If loading a parent throws, the entry is removed from the dictionary again
            // and never added to kategorieList. A later visit then fails the same way.
            kategorien[tKategorie.Id] = kategorie;


            if (recursive)
            {
                try
                {
                    LoadOberkategorie(wawi, unicorn, tKategorie, tKategorien, kategorien, kategorieList, shop, kategorie);
                }
                catch (ArgumentException)
                {
                    // The removal runs at every level of a failing chain. For A→B→C where C's
                    // parent is inactive, C, then B, then A remove themselves and rethrow, so none
                    // of the three ends up in kategorieList.
                    kategorien.Remove(tKategorie.Id);
                    throw;
                }
            }

            // Added only after LoadOberkategorie has returned, and that call has already added the
            // parent. This gives the parent-before-child order of the result list.
            kategorieList.Add(kategorie);
        }

        /// <summary>
        /// Links kategorie to its parent Kategorie. An OberKategorie id of zero or less marks a
        /// top-level category and sets no link.
        /// </summary>
        private void LoadOberkategorie(DatabaseConnector wawi, DatabaseConnector unicorn, WawiKategorie tKategorie, Dictionary<long, WawiKategorie> tKategorien, Dictionary<long, Kategorie> kategorien, List<Kategorie> kategorieList, UShop shop, Kategorie kategorie)
        {
            long oberKategorieId = tKategorie.OberKategorie;
            if (oberKategorieId > 0)
            {
                // The parent is not among the active rows loaded for this call. Throwing makes the
                // caller drop the whole chain.
                if (!tKategorien.ContainsKey(oberKategorieId))
                {
                    throw new ArgumentException("Inactive Oberkategorie");
                }

                // The parent may already be registered, either finished or still being built
                // higher up the same recursion. In both cases the existing object is linked and
                // nothing is built again.
                if (!kategorien.ContainsKey(oberKategorieId))
                {
                    NewKategorie(wawi, unicorn, tKategorien[oberKategorieId], tKategorien, kategorien, kategorieList, shop, true);
                }
                kategorie.OberKategorie = kategorien[oberKategorieId];
            }
        }

        /// <summary>
        /// Returns true whenever it returns normally; exceptions from the database calls are not
        /// caught at this level. If no UShop matches bestellung.Shop.Id, nothing is done.
        /// </summary>
        public override bool AddBestellung(DatabaseConnector wawi, DatabaseConnector unicorn, Bestellung bestellung, string licence, string haendlerPlz, Land haendlerLand, Sprache sprache,
            Action<Bestellung> checkAddress, Action<Bestellung> onSuccess, Action<List<ItemError>> onError)
        {

            UShop uShop = unicorn.Select<UShop>().Where(UShop.Columns.ShopId, bestellung.Shop.Id).ExecuteFirst();
            ShopSettings settings = SettingsConnector.LoadSettings(unicorn, uShop);
            if (uShop != null)
            {
                // Picks the payment-type name to look up in Wawi (tZahlungsart) and the name
                // passed to CreateBestellung (zahlungsArtName). Example: with
                // UseZahlungsartFromMarketplace on and the mapping MarktplatzAndZahlungsart,
                // marketplace M and payment P give tZahlungsart "M: P" and zahlungsArtName "P".
                // With MarktplatzOnly both become "P". In every other case both are the
                // marketplace name "M".
                string tZahlungsart = uShop.Marketplace.ToString();
                string zahlungsArtName = uShop.Marketplace.ToString();

                if (!settings.UseZahlungsartFromMarketplace)
                {
                    tZahlungsart = uShop.Marketplace.ToString();
                    zahlungsArtName = uShop.Marketplace.ToString();
                }
                else if (bestellung.Zahlungsart.Equals(uShop.Marketplace))
                {
                    tZahlungsart = uShop.Marketplace.ToString();
                    zahlungsArtName = uShop.Marketplace.ToString();
                }
                else if (settings.Zahlungsart == (long)ZahlungsartMapping.MarktplatzOnly)
                {
                    tZahlungsart = bestellung.Zahlungsart.ToString();
                    zahlungsArtName = bestellung.Zahlungsart.ToString();
                }
                else if (settings.Zahlungsart == (long)ZahlungsartMapping.MarktplatzAndZahlungsart)
                {
                    tZahlungsart = $"{uShop.Marketplace}: {bestellung.Zahlungsart}";

                    if (uShop.Marketplace.Equals(bestellung.Zahlungsart))
                    {
                        tZahlungsart = bestellung.Zahlungsart.ToString();
                    }
                    zahlungsArtName = bestellung.Zahlungsart.ToString();

                }
                else
                {
                    tZahlungsart = uShop.Marketplace.ToString();
                    zahlungsArtName = uShop.Marketplace.ToString();
                }

                // Three specific marketplace names are rewritten to other names before the Wawi
                // lookup. Only tZahlungsart is changed; zahlungsArtName is not.
                if (tZahlungsart.Equals("MeinPaket"))
                    tZahlungsart = "Allyouneed";

                if (tZahlungsart.Equals("Tradoria"))
                    tZahlungsart = "Rakuten";

                if (tZahlungsart.Equals("Hitmeister"))
                    tZahlungsart = "Real";

                TZahlungsart wawiZahlungsart;
                // A direct-debit order matches only rows with Lastschrift "1". Any other order
                // matches Lastschrift 0 or NULL; that group is built from raw fragments into "AND
                // (Lastschrift = 0 OR Lastschrift IS NULL)".
                if (bestellung.ZahlungsartIstLastschrift)
                    wawiZahlungsart = wawi.Select<TZahlungsart>().Where(TZahlungsart.Columns.Name, tZahlungsart).Where(TZahlungsart.Columns.Lastschrift, "1").ExecuteFirst();
                else
                    wawiZahlungsart = wawi.Select<TZahlungsart>().Where(TZahlungsart.Columns.Name, tZahlungsart).Where("AND (", TZahlungsart.Columns.Lastschrift, "0").Where("OR", TZahlungsart.Columns.Lastschrift, "IS NULL", String.Empty, ")").ExecuteFirst();

                // If no matching payment type exists, one is inserted with the chosen name and the
                // direct-debit flag converted to 0 or 1.
                if (wawiZahlungsart == null)
                {
                    wawiZahlungsart = new TZahlungsart()
                    {
                        Name = tZahlungsart,
                        Lastschrift = Convert.ToByte(bestellung.ZahlungsartIstLastschrift),
                    };
                    wawi.Insert(wawiZahlungsart);
                }

                // For one specific Zahlungsart value, AusliefernVorZahlung is set to 1 and saved
                // on every order that uses this payment type.
                if (tZahlungsart.Equals(Zahlungsart.AmazonPayment.ToString()))
                {
                    wawiZahlungsart.AusliefernVorZahlung = 1;
                    wawi.Update(wawiZahlungsart).Execute();
                }

                // Three paths follow. If the order is known to unicorn, only flags are synced. If
                // it is unknown to both sides, it is created. If it is known only to Wawi, it is
                // either recreated or recorded in unicorn.
                UBestellung uBestellung = UBestellung.GetByShopId(unicorn, uShop, bestellung);
                if (uBestellung != null)
                {

                    Log.ReleaseVerbose("Bestellung already exists, {0}", bestellung.ShopId);
                    CheckFlags(wawi, unicorn, bestellung, uBestellung, wawiZahlungsart, licence, haendlerPlz, haendlerLand, uShop, settings);
                }
                else
                {
                    TBestellung tBestellung = TBestellung.GetByShopId(wawi, unicorn, uShop, bestellung);
                    if (tBestellung == null)
                    {



                        // Salutations are filled only when Anrede is empty. A Neutral gender is
                        // first replaced by Sex.GetSex on the first name (an empty string if
                        // null). Männlich then gives "Herr", Weiblich gives "Frau", and anything
                        // else gives an empty Anrede.
                        if (bestellung.Kunde != null && !TextUtils.HasContent(bestellung.Kunde.Anrede))
                        {
                            if (bestellung.Kunde.Geschlecht == Geschlecht.Neutral)
                            {
                                bestellung.Kunde.Geschlecht = Sex.GetSex(unicorn, bestellung.Kunde.Vorname ?? string.Empty);
                            }

                            bestellung.Kunde.Anrede = bestellung.Kunde.Geschlecht == Geschlecht.Männlich ? "Herr" : bestellung.Kunde.Geschlecht == Geschlecht.Weiblich ? "Frau" : string.Empty;
                        }

                        if (bestellung.Lieferanschrift != null && !TextUtils.HasContent(bestellung.Lieferanschrift.Anrede))
                        {
                            if (bestellung.Lieferanschrift.Geschlecht == Geschlecht.Neutral)
                            {
                                bestellung.Lieferanschrift.Geschlecht = Sex.GetSex(unicorn, bestellung.Lieferanschrift.Vorname ?? string.Empty);
                            }

                            bestellung.Lieferanschrift.Anrede = bestellung.Lieferanschrift.Geschlecht == Geschlecht.Männlich ? "Herr" : bestellung.Lieferanschrift.Geschlecht == Geschlecht.Weiblich ? "Frau" : string.Empty;
                        }



                        // Exceptions from the address check are logged at verbose level, so a
                        // failing check does not stop the order from being created.
                        ExceptionUtils.DoCatched(() => { checkAddress(bestellung); }, false, Log.LogLevel.Verbose);

                        Log.ReleaseVerbose("Bestellung is new, {0}", bestellung.ShopId);
                        CreateBestellung(wawi, unicorn, bestellung, wawiZahlungsart, licence, haendlerPlz, haendlerLand, zahlungsArtName, settings, onSuccess, onError);
                    }
                    else
                    {
                        bestellung.WawiId = tBestellung.Id;
                        List<TBestellpos> tBestellpos = wawi.Select<TBestellpos>().Where(TBestellpos.Columns.Bestellung_kBestellung, tBestellung.Id).Execute();

                        // A Wawi order without positions is deleted and created again from the
                        // shop data.
                        if (tBestellpos == null || tBestellpos.Count == 0)
                        {
                            wawi.Delete(tBestellung).Execute();
                            Log.ReleaseVerbose("Bestellung is new, {0}", bestellung.ShopId);
                            CreateBestellung(wawi, unicorn, bestellung, wawiZahlungsart, licence, haendlerPlz, haendlerLand, zahlungsArtName, settings, onSuccess, onError);
                        }
                        else
                        {
                            // The Wawi order has positions, so it is left as it is. The order is
                            // only saved to unicorn, optionally marked paid, and its statistic is
                            // sent.
                            try
                            {
                                Log.ReleaseVerbose("Bestellung exists, but was corrupt, {0}", bestellung.ShopId);

                                UBestellung.Save(unicorn, Shop, bestellung);

                                if (settings.ZahlungUebernehmen && bestellung.Bezahlt)
                                    UBestellung.SetPaid(unicorn, Shop, bestellung, true);

                                // The total is converted by dividing it by the rate, taken from
                                // unicorn's UKurs when present and otherwise from the Wawi
                                // currency table for the installed version. Example: 110 at rate
                                // 1.1 gives 100, and a rate of zero or less divides by 1. Here
                                // bestellung keeps the converted total afterwards.
                                if (bestellung.Waehrung != Waehrung.EURO)
                                {
                                    try
                                    {
                                        UKurs uKurs = UKurs.GetUKurs(unicorn, bestellung.Waehrung);
                                        decimal kurs = 1m;
                                        if (TVersion.GetVersion(wawi, uShop) < MinVersion)
                                        {
                                            kurs = uKurs != null ? UKurs.GetKurs(unicorn, bestellung.Waehrung) : Convert.ToDecimal(TWaehrung.GetKurs(wawi, bestellung.Waehrung));
                                        }
                                        else
                                        {
                                            kurs = uKurs != null ? UKurs.GetKurs(unicorn, bestellung.Waehrung) : Convert.ToDecimal(Draderel.Wawi.JTL.NewTable.TWaehrung.GetKurs(wawi, bestellung.Waehrung));
                                        }

                                        bestellung.Gesamtkosten = bestellung.Gesamtkosten / (kurs > 0 ? kurs : 1);
                                    }
                                    catch (Exception ex)
                                    {
                                        // If the rate lookup fails, the warning is logged and the
                                        // total stays in the order's currency.
                                        Log.Warning(ex.Message);
                                    }
                                }

                                try
                                {
                                    // The try surrounds the whole loop, so the first failed
                                    // mapping stops mapping for the remaining articles.
                                    foreach (Artikel artikel in bestellung.Artikel)
                                    {
                                        WawiArtikel.LoadMapping(wawi, artikel);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.Warning(ex);
                                }

                                // The statistic flag is set only when sending succeeds. Otherwise
                                // Statistic stays false, and CheckFlags tries again the next time
                                // this order is processed.
                                if (Statistic.Send(bestellung, licence, haendlerLand, haendlerPlz, unicorn, uShop))
                                {
                                    UBestellung.SetStatistic(unicorn, Shop, bestellung, true);
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Warning(ex);
                            }


                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Syncs an order already stored in unicorn. It first sends the statistic if it has not
        /// been sent yet: the normal statistic for an order that is not cancelled, or the
        /// cancellation statistic for one that is. It then handles the paid state. A change from
        /// unpaid to paid records a payment in Wawi; otherwise only the Wawi order's payment type
        /// is brought in line.
        /// </summary>
        private void CheckFlags(DatabaseConnector wawi, DatabaseConnector unicorn, Bestellung bestellung, UBestellung uBestellung, TZahlungsart tZahlungsart, string licence, string haendlerPlz, Land haendlerLand,UShop uShop, ShopSettings settings)
        {
            if (!uBestellung.Statistic)
            {
                if (!uBestellung.Canceled)
                {
                    // The statistic is sent with the total converted to EUR; the payment below
                    // records Gesamtkosten in the order's own currency, so it is put back after.
                    var gesamtkosten = bestellung.Gesamtkosten;
                    if (bestellung.Waehrung != Waehrung.EURO)
                    {
                        try
                        {
                            UKurs uKurs = UKurs.GetUKurs(unicorn, bestellung.Waehrung);
                            decimal kurs = 1m;
                            if (TVersion.GetVersion(wawi, uShop) < MinVersion)
                            {
                                kurs = uKurs != null ? UKurs.GetKurs(unicorn, bestellung.Waehrung) : Convert.ToDecimal(TWaehrung.GetKurs(wawi, bestellung.Waehrung));
                            }
                            else
                            {
                                kurs = uKurs != null ? UKurs.GetKurs(unicorn, bestellung.Waehrung) : Convert.ToDecimal(Draderel.Wawi.JTL.NewTable.TWaehrung.GetKurs(wawi, bestellung.Waehrung));
                            }
                        
                            bestellung.Gesamtkosten = bestellung.Gesamtkosten / (kurs > 0 ? kurs : 1);
                        }
                       
                        catch (Exception ex)
                        {
                            Log.Warning(ex.Message);
                        }
                    }

                    try
                    {
                        foreach (Artikel artikel in bestellung.Artikel)
                        {
                            WawiArtikel.LoadMapping(wawi, artikel);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex);
                    }

                    if (Statistic.Send(bestellung, licence, haendlerLand, haendlerPlz, unicorn, uShop))
                    {
                        UBestellung.SetStatistic(unicorn, Shop, bestellung, true);
                    }
                    bestellung.Gesamtkosten = gesamtkosten;
                }
                else
                {
                    if (Statistic.SendCancelled(bestellung, licence))
                    {
                        Common.Database.Unicorn.UBestellung.SetStatistic(unicorn, Shop, bestellung, true);
                    }
                }
            }

            bool wasAlreadyPaid = uBestellung.Paid;
            // An order counts as paid if it is shipped or if either of its paid flags is set. Only
            // the change from not paid in unicorn to paid does anything below.
            bool isPaid = bestellung.BestellStatus == Status.Versandt || bestellung.Bezahlt || bestellung.Paid;
            if (!wasAlreadyPaid && isPaid)
            {
                // Unicorn is marked paid before Wawi is checked. Even if ZahlungUebernehmen is off
                // or the Wawi order is missing, this change is not handled again on later runs.
                Common.Database.Unicorn.UBestellung.SetPaid(unicorn, Shop, bestellung, true);

                TBestellung tBestellung = wawi.Select<TBestellung>().Where(TBestellung.Columns.ID, uBestellung.WawiOrderId).ExecuteFirst();
                if (settings.ZahlungUebernehmen && tBestellung != null)
                {
                    // Replace below needs a non-null string.
                    if (tBestellung.Status == null)
                        tBestellung.Status = string.Empty;
                    string status = tBestellung.Status;

                    // While the order is open or being processed, the NichtFreigegeben marker is
                    // removed from its status and, unless ZahlungsartNichtAendern is set, its
                    // payment type is replaced.
                    if (bestellung.BestellStatus == Status.Offen || bestellung.BestellStatus == Status.InBearbeitung)
                    {
                        tBestellung.Status = status.Replace(NichtFreigegeben, string.Empty);

                        if (!settings.ZahlungsartNichtAendern)
                        {
                            tBestellung.ZahlungsArt = (int)tZahlungsart.Id;
                        }
                    }

                    tBestellung.Bezahlt = DateTime.Now;

                    // Betrag is the total in the order's own currency, because CheckFlags restored
                    // it after sending the statistic.
                    TZahlung tZahlung = new TZahlung()
                    {
                        Datum = DateTime.Now,
                        Betrag = bestellung.Gesamtkosten,
                        Bestellung = (int)tBestellung.Id,
                        Anzahlung = 0,
                        Hinweis = null,
                        KeinExport = 0,
                        SKRManuell = null,
                        Name = tZahlungsart.Name,
                        Zahlungsart = (int)tZahlungsart.Id,
                        Benutzer = (int)Draderel.Wawi.JTL.Table.TBenutzer.GetOrCreateUnicornBenutzer(wawi).Id
                    };

                    // The payment name is lowercased, trimmed and stripped of spaces and hyphens
                    // before the comparison, so "Pay-Pal " matches. If an identical payment
                    // already exists for it, the method returns here, and the Wawi order's status,
                    // Bezahlt date and Eckdaten are not saved.
                    if (bestellung.Zahlungsart.ToString().ToLower().Trim().Replace(" ", string.Empty).Replace("-", string.Empty).Equals("paypal"))
                    {
                        TZahlung pTZahlung = wawi.Select<TZahlung>().Where(TZahlung.Columns.Bestellung, tZahlung.Bestellung).Where(TZahlung.Columns.Name, tZahlung.Name).Where(TZahlung.Columns.Benutzer, tZahlung.Benutzer).Where(TZahlung.Columns.Betrag, tZahlung.Betrag).Where(TZahlung.Columns.Zahlungsart, tZahlung.Zahlungsart).ExecuteFirst();
                        if (pTZahlung != null)
                        {
                            ExceptionUtils.DoCatched(() => { Common.Database.Unicorn.UBestellung.SetPaid(unicorn, Shop, bestellung, true); }, false, Log.LogLevel.Verbose);
                            return;
                        }
                    }

                    // Insertion is skipped when a payment with the same order, amount and payment
                    // type already exists, so repeated runs do not book the same payment twice.
                    TZahlung existingPayment = wawi.Select<TZahlung>().Where(TZahlung.Columns.Bestellung, tZahlung.Bestellung).Where(TZahlung.Columns.Betrag, tZahlung.Betrag).Where(TZahlung.Columns.Zahlungsart, tZahlung.Zahlungsart).ExecuteFirst();
                    if (existingPayment == null)
                    {
                        wawi.Insert(tZahlung);
                    }

                    TLog.OrderSetPaid(wawi, bestellung, "[2]");

                    

                    // Saves the status, payment type and Bezahlt date set above. The order log
                    // entry is written before this update.
                    wawi.Update(tBestellung).Execute();

                    try
                    {
                        // The Eckdaten row shares the order's id. Its value and payment are
                        // overwritten with the total as float, and any failure is logged only at
                        // verbose level.
                        TBestellungEckDaten tBestellungEckDaten = wawi.Select<TBestellungEckDaten>().Where(TBestellungEckDaten.Columns.ID, tBestellung.Id).ExecuteFirst();
                        if (tBestellungEckDaten != null)
                        {
                            Log.Info("Update Bestellung Eckdaten");
                            tBestellungEckDaten.Wert = Convert.ToSingle(bestellung.Gesamtkosten);
                            tBestellungEckDaten.Zahlung = Convert.ToSingle(bestellung.Gesamtkosten);
                            wawi.Update(tBestellungEckDaten).Execute();
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Verbose(ex);
                    }
                }
            }
            else
            {
                try
                {
                    // No paid change to handle, so only the payment type is compared and updated
                    // when ZahlungsartNichtAendern is off.
                    if (!settings.ZahlungsartNichtAendern)
                    {
                        TBestellung tBestellung = wawi.Select<TBestellung>().Where(TBestellung.Columns.ID, uBestellung.WawiOrderId).ExecuteFirst();
                        if (tBestellung != null && tBestellung.ZahlungsArt != tZahlungsart.Id)
                        {
                            // The payment type is read again by id, with a fallback to a lookup by
                            // name when no row has that id.
                            TZahlungsart newTZahlungsart = wawi.Select<TZahlungsart>().Where(TZahlungsart.Columns.ID, tZahlungsart.Id).ExecuteFirst() ?? wawi.Select<TZahlungsart>().Where(TZahlungsart.Columns.Name, tZahlungsart.Name).ExecuteFirst();
                            if (newTZahlungsart != null)
                            {
                                // A payment type whose name equals the text of Zahlungsart.Payment
                                // is never written onto the order.
                                if (!newTZahlungsart.Name.Equals(Zahlungsart.Payment.ToString()))
                                {
                                    tBestellung.ZahlungsArt = (int)newTZahlungsart.Id;
                                    wawi.Update(tBestellung).Execute();

                                    TLog.OrderChanged(wawi, bestellung, $"Zahlungsart gesetzt: {newTZahlungsart.Name}({newTZahlungsart.Id})");
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Warning(ex);
                }
            }
        }

        /// <summary>
        /// Returns the next customer number and advances the counter. The company's "Kunde" row is
        /// preferred, and Firma 0 is the fallback. Example: Prefix "K", Nummer 1005 and an empty
        /// Suffix give "K1005", and 1006 is stored. If neither row exists, a new one with Nummer 1
        /// is created, the result is built from it, and it is stored with Nummer 2.
        /// </summary>
        string getKundenummer(DatabaseConnector wawi, TBenutzer tBenutzer)
        {
            TLaufendeNummern tLaufendeNummern = wawi.Select<TLaufendeNummern>().Where(TLaufendeNummern.Columns.Firma, tBenutzer.Firma).Where(TLaufendeNummern.Columns.Name, "Kunde").ExecuteFirst() ?? wawi.Select<TLaufendeNummern>().Where(TLaufendeNummern.Columns.Firma, 0).Where(TLaufendeNummern.Columns.Name, "Kunde").ExecuteFirst();
            string kundennummer = "FEHLER";
            if (tLaufendeNummern != null)
            {
                kundennummer = string.Concat(tLaufendeNummern.Prefix, tLaufendeNummern.Nummer, tLaufendeNummern.Suffix);
                ++tLaufendeNummern.Nummer;
                wawi.Update(tLaufendeNummern).Execute();
            }
            else
            {
                tLaufendeNummern = new TLaufendeNummern
                {
                    Name = "Kunde",
                    Nummer = 1,
                    Firma = tBenutzer.Firma,
                    Table = "tkunde",
                    Column = "cKundenNr"
                };
                // string.Concat treats a null Prefix or Suffix as empty, so a new row whose Prefix
                // and Suffix are left null gives "1".
                kundennummer = string.Concat(tLaufendeNummern.Prefix, tLaufendeNummern.Nummer, tLaufendeNummern.Suffix);
                ++tLaufendeNummern.Nummer;
                wawi.Insert(tLaufendeNummern);
            }
            return kundennummer;
        }
    }
}
