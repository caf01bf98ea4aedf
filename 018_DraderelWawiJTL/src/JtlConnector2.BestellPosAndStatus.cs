/*
 * Turns shop order items into JTL-Wawi order positions and reads payment and shipping state back
 * out of the Wawi database. ProcessArtikel is the entry point for one item. It resolves the item's
 * TArtikel2 row and then either writes a single position through CreateBestellPos or, for
 * configurable parents, a parent position plus child positions through AddKonfigArtikel and
 * CreateKindBestellPos. A ref int pos counter is threaded through all of these so positions keep
 * their order. For read-back, GetVersand follows an order's split chain, collects delivery notes
 * and parcels not yet recorded in the unicorn database, and marks whether every article position
 * has been fully delivered.
 */
using System;
using System.Collections.Generic;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Utils;
using Draderel.Utils;
using Draderel.Wawi.JTL.Table;

namespace Draderel.Wawi.JTL
{
    public partial class JtlConnector2 : JtlConnector
    {
        /// <summary>
        /// Copies article and shipping weight from the Wawi article onto the shop article. The
        /// first VakoArtikel's WawiId is tried first; if that lookup throws, it is only logged, and
        /// the article's own WawiId is used. If neither id finds a row, the weights stay unchanged.
        /// </summary>
        private void LoadArtikelWeights(DatabaseConnector wawi, Draderel.Common.Artikel artikel)
        {
            TArtikel2.LoadMapping(wawi, artikel);

            TArtikel2 tartikel = null;
            if (artikel.VakoArtikel != null && artikel.VakoArtikel.Count > 0)
            {
                try
                {
                    tartikel =
                        wawi.Select<TArtikel2>()
                            .Where(TArtikel2.Columns.ID, artikel.VakoArtikel[0].WawiId)
                            .ExecuteFirst();
                }
                catch (Exception e)
                {
                    // A failed variant lookup is swallowed here so the fallback below still runs.
                    Log.Verbose(e);
                }
            }

            if (tartikel == null)
            {
                tartikel =
                    wawi.Select<TArtikel2>()
                        .Where(TArtikel2.Columns.ID, artikel.WawiId)
                        .ExecuteFirst();
            }

            if (tartikel != null)
            {
                artikel.ArtikelGewicht = (float) tartikel.ArtGewicht;
                artikel.VersandGewicht = (float) tartikel.Gewicht;
            }
        }

        /// <summary>
        /// Creates the order positions for one shop article in tBestellung, advancing pos once per
        /// position written. There are four cases. A parent without a config group gets one
        /// position, plus its properties when it is a VakoArtikel. A configurable parent that is a
        /// VakoArtikel gets a parent position and child positions. A child variant gets one
        /// position. An article unknown to the Wawi gets one position with no article link. A
        /// configurable parent that is not a VakoArtikel produces no position at all.
        /// </summary>
        private void ProcessArtikel(DatabaseConnector wawi, UShop shop, Common.Artikel artikel,
            TBestellung tBestellung, Common.Interface.Land lieferland, ref int pos)
        {
            TArtikel2.LoadMapping(wawi, artikel);

            TArtikel2 tArtikel = null;
            // A variant id takes precedence over the article id, the same as in
            // LoadArtikelWeights.
            if (artikel.VakoArtikel != null && artikel.VakoArtikel.Count > 0)
            {
                try
                {
                    tArtikel =
                        wawi.Select<TArtikel2>()
                            .Where(TArtikel2.Columns.ID, artikel.VakoArtikel[0].WawiId)
                            .ExecuteFirst();
                }
                catch (Exception e)
                {
                    Log.Verbose(e);
                }
            }

            if (tArtikel == null)
            {
                tArtikel =
                    wawi.Select<TArtikel2>().Where(TArtikel2.Columns.ID, artikel.WawiId).ExecuteFirst();
            }

            if (tArtikel != null)
            {
                // The tax rate is resolved only when the shop did not supply one, using shop and
                // delivery country, before any position reads artikel.MwSt.
                if (artikel.MwSt == Draderel.Common.Interface.Steuer.Undefined)
                    artikel.MwSt = TArtikel2.GetSteuer(wawi, shop, lieferland, artikel);

                if (!artikel.Ean.HasContent(true))
                {
                    ExceptionUtils.DoCatched(
                        () => { artikel.Ean = tArtikel.Barcode; }, false);
                }

                // A VaterArtikel of 0 means this row has no parent. It is either a plain article
                // or the parent of a configuration.
                if (tArtikel.VaterArtikel == 0)
                    //Vater
                {
                    // The presence of any TArtikelkonfiggruppe row for this article decides
                    // between a single position and the configuration path.
                    if (wawi.Select<TArtikelkonfiggruppe>()
                            .Where(TArtikelkonfiggruppe.Columns.Artikel, tArtikel.Id)
                            .ExecuteFirst() == null)
                    {
                        artikel.ArtikelType = 1;
                        TBestellpos tBestellpos = CreateBestellPos(wawi, artikel, tArtikel, tBestellung, ref pos);

                        if (artikel is VakoArtikel vakoArtikel)
                            AddBestellEigenschaften(wawi, vakoArtikel, tBestellpos.Id);
                    }
                    else
                    {
                        if (artikel is VakoArtikel vakoKonfigurationArtikel)
                        {
                            artikel.ArtikelType = 1;
                            AddKonfigArtikel(wawi, tArtikel, vakoKonfigurationArtikel, tBestellung.Id, ref pos);
                        }
                    }
                }
                else
                {
                    artikel.ArtikelType = 1;
                    CreateBestellPos(wawi, artikel, tArtikel, tBestellung, ref pos);
                }
            }
            else
            {
                if (artikel.MwSt == Draderel.Common.Interface.Steuer.Undefined)
                    artikel.MwSt = TArtikel2.GetSteuer(wawi, shop, lieferland, artikel);

                // No Wawi article matched, so an in-memory TArtikel2 with Id 0 is used only to
                // carry the article number into the position. Because its Id is 0,
                // CreateBestellPos neither saves it nor reads its tax or parts list.
                tArtikel = new TArtikel2
                {
                    ArtNr = artikel.ArtikelNummer
                };

                tArtikel.Id = 0;

                // Plain articles that are not in the Wawi are booked as Intern so the position is
                // not treated as a stock article.
                if (artikel.ArtikelType == (int)ArtikelTypes.Artikel)
                    artikel.ArtikelType = (int)ArtikelTypes.Intern;

                CreateBestellPos(wawi, artikel, tArtikel, tBestellung, ref pos);
            }
        }
        
        /// <summary>
        /// Builds, inserts and returns one TBestellpos, using pos as its Sort value and then
        /// incrementing it. After the insert, a reservation is added and, for a parts-list article,
        /// one TBestellStueckliste row per component is written against the new position's Id.
        /// </summary>
        private TBestellpos CreateBestellPos(DatabaseConnector wawi, Draderel.Common.Artikel artikel,
            TArtikel2 tArtikel, TBestellung tBestellung, ref int pos)
        {
            TBestellpos tBestellpos = new TBestellpos
            {
                Artikel_kArtikel = tArtikel != null ? tArtikel.Id : 0,
                Bestellung_kBestellung = tBestellung.Id,
                VKPreis = (float) artikel.Preis,
                Anzahl = artikel.Menge,
                Rabatt = (float) artikel.Rabatt,
                String = artikel.Name,
                ArtNr = tArtikel.ArtNr,
                Type = artikel.ArtikelType,
                Hinweis = artikel.Hinweis,
                HatUpload = 0,
                Unique = null,
                Konfigitem = 0,
                Dropshipping = 0,
                EKNetto = 0,
                OrderItemId = null,
                ItemID = null,
                TransactionID = null,
                AmazonBestellungPos = 0,
                Sort = pos++
            };

            // Only a real Wawi article (Id > 0) has its Mod timestamp touched and saved, and only
            // then is its stored tax rate available as a fallback.
            float? tMwSt = null;
            if (tArtikel != null && tArtikel.Id > 0)
            {
                tArtikel.Mod = DateTime.Now;
                wawi.Save(tArtikel);

                tMwSt = tArtikel.MwSt;
            }

            // Tax is chosen as follows: the shop's rate if defined, otherwise the Wawi article's
            // MwSt, otherwise 19. For example, an unknown article with undefined tax gets tMwSt
            // null and therefore 19.
            tBestellpos.MwSt =
                artikel.MwSt == Draderel.Common.Interface.Steuer.Undefined ? tMwSt ?? 19 : (float) artikel.MwSt.Satz;
            // The net price is derived from the gross shop price with the same rate stored on the
            // position, so VKNetto and MwSt stay consistent.
            tBestellpos.VKNetto = (float) CalcNetto(artikel.Preis, (decimal) tBestellpos.MwSt);
            wawi.Insert(tBestellpos);

            // The reservation needs the inserted position, so it must come after wawi.Insert. It
            // is run through ExceptionUtils.DoCatched rather than directly.
            ExceptionUtils.DoCatched(() =>
            {
                TReserviert.AddReserviert(wawi, artikel, tBestellpos);
            }, false);

            if (tArtikel != null && tArtikel.Id > 0 && tArtikel.Stueckliste > 0)
            {
                Log.Verbose("{0} is a Stückliste. Id: {1}", tArtikel.Id, tArtikel.Stueckliste);
                // All TStueckliste rows sharing the article's Stueckliste id are the components of
                // this parts list.
                var list = wawi.Select<TStueckliste>().Where(TStueckliste.Columns.ID, tArtikel.Stueckliste).Execute();
                if (list != null)
                {
                    foreach (var stueckliste in list)
                    {
                        var bestellStueckliste = new TBestellStueckliste
                        {
                            BestellPos = (int) tBestellpos.Id,
                            Stueckliste = (int) stueckliste.Id,
                            Artikel = stueckliste.Artikel,
                            Anzahl = (float) stueckliste.Anzahl
                        };

                        Log.Verbose("Insert BestellStückliste with BestellPos: {0}, Stückliste: {1}, Artikel: {2}, Anzahl {3}",
                            bestellStueckliste.BestellPos, bestellStueckliste.Stueckliste,
                            bestellStueckliste.Artikel, bestellStueckliste.Anzahl);

                        // A failing component insert is logged as a warning and skipped, so the
                        // remaining components and the position itself are kept.
                        try
                        {
                            wawi.Insert(bestellStueckliste);
                        }
                        catch (Exception e)
                        {
                            Log.Warning(e);
                        }
                    }
                }
            }

            Log.Info(@"Created Bestellpos " + artikel.Name + "(" + artikel.Menge + ")");

            return tBestellpos;
        }

        /// <summary>
        /// Writes one TBestelleigenschaft per selected property of the variant article, linked to
        /// bestellposId. Names and values are taken from the Wawi property rows when they exist and
        /// fall back to the texts sent by the shop otherwise. The surcharge is stored as
        /// NettoPreis.
        /// </summary>
        private void AddBestellEigenschaften(DatabaseConnector wawi, VakoArtikel vako, long bestellposId)
        {
            foreach (var value in vako.Eigenschaften)
            {
                var eigenschaft =
                    wawi.Select<TEigenschaft>()
                        .Where(TEigenschaft.Columns.ID, value.WawiId)
                        .ExecuteFirst();

                var eigenschaftWert =
                    wawi.Select<TEigenschaftwert>()
                        .Where(TEigenschaftwert.Columns.ID, value.Wert.WawiId)
                        .ExecuteFirst();

                var bestellEigenschaft = new TBestelleigenschaft
                {
                    Eigenschaft = value.WawiId,
                    EigenschaftWert = value.Wert.WawiId,
                    Name = eigenschaft != null ? eigenschaft.Name : value.Name,
                    Wert = eigenschaftWert != null ? eigenschaftWert.Name : value.Wert.Wert,
                    BestellPos = bestellposId,
                    Artikel = vako.WawiId,
                    NettoPreis = (float) value.Wert.Aufpreis
                };

                wawi.Insert(bestellEigenschaft);
            }
        }

        /// <summary>
        /// Writes a configurable article as one parent position followed by one child position per
        /// configuration choice, all sharing a freshly generated Unique string that groups them.
        /// The parent gets its own Wawi gross and net price. The difference between the shop price
        /// and the parent's VKBrutto is then spread over the children through sum.
        /// </summary>
        private void AddKonfigArtikel(DatabaseConnector wawi, TArtikel2 vaterArtikel, VakoArtikel vakoArtikel,
            long bestellId, ref int pos)
        {
            var unique = CreateUnique(wawi);

            var vaterBestellPos = new TBestellpos
            {
                Artikel_kArtikel = vaterArtikel.Id,
                Bestellung_kBestellung = bestellId,
                VKPreis = (float) vaterArtikel.VKBrutto,
                MwSt = (float) vaterArtikel.MwSt,
                Anzahl = vakoArtikel.Menge,
                Rabatt = 0,
                String = vakoArtikel.Name,
                VKNetto = (float) vaterArtikel.VKNetto,
                ArtNr = vaterArtikel.ArtNr,
                Type = 1,
                Hinweis = vakoArtikel.Hinweis,
                HatUpload = 0,
                Unique = unique,
                Konfigitem = 0,
                Dropshipping = 0,
                EKNetto = 0,
                OrderItemId = null,
                ItemID = null,
                TransactionID = null,
                AmazonBestellungPos = 0,
                Sort = pos++
            };

            wawi.Insert(vaterBestellPos);

            // The remainder to distribute is computed here. For example, a shop price of 100 with
            // a parent VKBrutto of 60 leaves sum = 40.
            var sum = vakoArtikel.Preis - (decimal) vaterArtikel.VKBrutto;
            // `i + 1 < Count` visits every choice except the last; with 3 choices this runs for i
            // = 0 and 1, and the last one (i = 2) is handled below with last = true.
            for (int i = 0; i + 1 < vakoArtikel.Eigenschaften.Count; i++)
            {
                CreateKindBestellPos(wawi, vakoArtikel, bestellId, ref pos, i, unique, false, ref sum);
            }

            if (vakoArtikel.Eigenschaften.Count > 0)
            {
                CreateKindBestellPos(wawi, vakoArtikel, bestellId, ref pos, vakoArtikel.Eigenschaften.Count - 1, unique,
                    true, ref sum);
            }
        }

        /// <summary>
        /// Writes the child position for configuration choice i, looked up through TKonfigitem by
        /// the choice's value WawiId and then its article. Non-last children use their own Wawi
        /// gross price and subtract it from sum. The last child receives whatever is left as its
        /// gross price, so the parent and all children add up to the shop price. If the config item
        /// or its article is not found, nothing is written, pos is not advanced and sum is not
        /// reduced.
        /// </summary>
        private static void CreateKindBestellPos(DatabaseConnector wawi, VakoArtikel vakoArtikel, long bestellId, ref int pos,
            int i, string unique, bool last, ref decimal sum)
        {
            var drilldown = vakoArtikel.Eigenschaften[i];
            var konfigItem =
                wawi.Select<TKonfigitem>()
                    .Where(TKonfigitem.Columns.ID, drilldown.Wert.WawiId)
                    .ExecuteFirst();
            if (konfigItem != null)
            {
                var kindArtikel =
                    wawi.Select<TArtikel2>()
                        .Where(TArtikel2.Columns.ID, konfigItem.Artikel)
                        .ExecuteFirst();
                if (kindArtikel != null)
                {
                    var kindBestellPos = new TBestellpos
                    {
                        Artikel_kArtikel = kindArtikel.Id,
                        Bestellung_kBestellung = bestellId,
                        VKPreis = (float) kindArtikel.VKBrutto,
                        MwSt = (float) kindArtikel.MwSt,
                        Anzahl = vakoArtikel.Menge,
                        Rabatt = 0,
                        String = vakoArtikel.Name,
                        VKNetto = (float) kindArtikel.VKNetto,
                        ArtNr = kindArtikel.ArtNr,
                        Type = 1,
                        Hinweis = vakoArtikel.Hinweis,
                        HatUpload = 0,
                        Unique = unique,
                        Konfigitem = konfigItem.Id,
                        Dropshipping = 0,
                        EKNetto = (float) kindArtikel.EKNetto,
                        OrderItemId = null,
                        ItemID = null,
                        TransactionID = null,
                        AmazonBestellungPos = 0,
                        Sort = pos++
                    };
                    if (last)
                    {
                        // Continuing the example: with sum 40 and a first child priced 15, sum
                        // becomes 25, and this last child is booked at 25 gross, its net derived
                        // with the child's own tax rate.
                        kindBestellPos.VKNetto = (float) CalcNetto(sum, (decimal) kindArtikel.MwSt);
                        kindBestellPos.VKPreis = (float) sum;
                    }
                    else
                    {
                        sum = sum - (decimal) kindBestellPos.VKPreis;
                    }

                    wawi.Insert(kindBestellPos);
                }
            }
        }

        /// <summary>
        /// Returns a 10-letter group key that no existing TBestellpos.Unique uses yet, drawing a
        /// new random key until the database lookup finds no match.
        /// </summary>
        private string CreateUnique(DatabaseConnector wawi)
        {
            var unique = ShuffleUnique(10);
            while (wawi.Select<TBestellpos>()
                .Where(TBestellpos.Columns.Unique, unique)
                .ExecuteFirst() != null)
            {
                unique = ShuffleUnique(10);
            }

            return unique;
        }

        /// <summary>
        /// Builds a string of count random uppercase letters. 'Z' - 'A' is 25, so Next(26) yields 0
        /// to 25, which maps to 'A' through 'Z'.
        /// </summary>
        private static string ShuffleUnique(int count)
        {
            var rnd = new Random();
            var max = 'Z' - 'A';

            var builder = new System.Text.StringBuilder();

            for (int i = 0; i < count; i++)
            {
                builder.Append((char) ('A' + rnd.Next(max + 1)));
            }

            return builder.ToString();
        }

        /// <summary>
        /// Converts the shop currency to its ISO code by delegating to WaehrungsUtil.ToIso.
        /// </summary>
        private static string MapWaehrung(Draderel.Common.Interface.Waehrung waehrung)
        {
            return WaehrungsUtil.ToIso(waehrung);
        }

        /// <summary>
        /// Lists the unicorn orders of this shop that are marked paid in the Wawi, meaning their
        /// TBestellung row has a Bezahlt value. Orders dated more than three months back are
        /// skipped, while orders without a date are still checked. Each result carries only the
        /// marketplace order id as ShopId.
        /// </summary>
        public override List<BestellungsInfo> GetBezahlt(DatabaseConnector wawi, DatabaseConnector unicorn)
        {
            List<BestellungsInfo> bestellungen = new List<BestellungsInfo>();

            foreach (UBestellung uBestellung in UBestellung.GetBezahlt(unicorn, Shop))
            {
                if (uBestellung.OrderDate.HasValue)
                {
                    if (uBestellung.OrderDate < DateTime.Now.AddMonths(-3))
                    {
                        continue;
                    }
                }

                var bestellungsInfo = new BestellungsInfo(new Bestellung {ShopId = uBestellung.MarketplaceOrderId});

                var tbestellung =
                    wawi.Select<TBestellung>()
                        .Where(TBestellung.Columns.ID, uBestellung.WawiOrderId)
                        .ExecuteFirst();
                if (tbestellung != null && tbestellung.Bezahlt.HasValue)
                {
                    bestellungen.Add(bestellungsInfo);
                }
            }

            return bestellungen;
        }

        /// <summary>
        /// Delegates to TVersand.GetNonTrackingIdBestellVersandInfos for the shipments of this
        /// shop.
        /// </summary>
        public override List<BestellVersandInfo> GetLogistikerVersand(DatabaseConnector wawi, DatabaseConnector unicorn,
            Draderel.Common.Interface.Land steuerRelevantesLand)
        {
            return TVersand.GetNonTrackingIdBestellVersandInfos(wawi, unicorn, Shop, steuerRelevantesLand);
        }

        /// <summary>
        /// Collects, for each not-yet-shipped unicorn order of the shop, its delivery notes and the
        /// parcels not yet recorded in unicorn. The three-month cutoff and missing-date rule are
        /// the same as in GetBezahlt. An order is returned only if at least one of its delivery
        /// notes has an unsent parcel.
        /// </summary>
        public override List<BestellVersandInfo> GetVersand(DatabaseConnector wawi, DatabaseConnector unicorn,
            bool getOnlyWithParcel, Draderel.Common.Interface.Land steuerRelevantesLand,
            bool getOnlyWaitingTracking = false)
        {
            var bestellungen = new List<BestellVersandInfo>();

            var versandBestellungen = UBestellung.GetVersand(unicorn, Shop);
            Log.ReleaseVerbose("Got {0} not send orders for {1}", versandBestellungen.Count, Shop);

            foreach (UBestellung uBestellung in versandBestellungen)
            {
                if (uBestellung.OrderDate.HasValue)
                {
                    if (uBestellung.OrderDate < DateTime.Now.AddMonths(-3))
                    {
                        continue;
                    }
                }

                var bestellung = uBestellung.ToBestellung(unicorn,false);

                var bestellVersandInfo = new BestellVersandInfo(bestellung);
                // An order may have been split in the Wawi, so all orders in its split chain are
                // examined together.
                var tBestellungen = GetSplitBestellungen(wawi, bestellung.WawiId);

                AddLieferscheinVersandInfos(wawi, unicorn, tBestellungen, bestellung, bestellVersandInfo);

                var sendItems = false;
                if (bestellVersandInfo.LieferscheinVersandInfos != null)
                {
                    Log.ReleaseVerbose("{0} Got {1} delivery notes", bestellung,
                        bestellVersandInfo.LieferscheinVersandInfos.Count);
                    foreach (var info in bestellVersandInfo.LieferscheinVersandInfos)
                    {
                        if (info.VersandInfos != null && info.VersandInfos.Count > 0)
                        {
                        bestellungen.Add(bestellVersandInfo);
                            sendItems = true;
                            // Stopping at the first note with parcels keeps the same order from
                            // being added more than once.
                            break;
                        }
                    }
                }

                if (!sendItems)
                {
                    Log.ReleaseVerbose("{0} has no parcels", bestellung);
                }
            }

            return bestellungen;
        }

        /// <summary>
        /// Fills bestellVersandInfo from every order in tBestellungen and then sets Complete.
        /// Delivery notes are only read for orders whose delivery address row exists, since the
        /// address's PLZ is passed into each parcel's VersandInfo. Each note carries the articles
        /// it delivered, with Menge set to the delivered Anzahl, and only those parcels that
        /// UVersand does not already contain for this order.
        /// </summary>
        private void AddLieferscheinVersandInfos(DatabaseConnector wawi, DatabaseConnector unicorn,
            List<TBestellung> tBestellungen, Bestellung bestellung,
            BestellVersandInfo bestellVersandInfo)
        {
            foreach (var tBestellungX in tBestellungen)
            {
                var adresse =
                    wawi.Select<TLieferadresse>()
                        .Where(TLieferadresse.Columns.ID, tBestellungX.LieferAdresse)
                        .ExecuteFirst();
                if (adresse != null)
                {
                    var tLieferscheins =
                        wawi.Select<TLieferschein>()
                            .Where(TLieferschein.Columns.Bestellung, tBestellungX.Id)
                            .Execute();
                    foreach (var tLieferschein in tLieferscheins)
                    {
                        var lieferscheinVersand = tLieferschein.ToLieferscheinVersandInfo();

                        var tLieferscheinPoses =
                            wawi.Select<TLieferscheinPos>()
                                .Where(TLieferscheinPos.Columns.Lieferschein, tLieferschein.Id)
                                .Execute();
                        Log.ReleaseVerbose("{0} {1} Got {2} delivery pos", bestellung, lieferscheinVersand,
                            tLieferscheinPoses.Count);
                        foreach (var lieferscheinPos in tLieferscheinPoses)
                        {
                            var tPos =
                                wawi.Select<TBestellpos>()
                                    .Where(TBestellpos.Columns.ID, lieferscheinPos.BestellPos)
                                    .ExecuteFirst();
                            if (tPos != null)
                            {
                                var tArtikel =
                                    wawi.Select<TArtikel2>()
                                        .Where(TArtikel2.Columns.ID, tPos.Artikel_kArtikel)
                                        .ExecuteFirst();
                                if (tArtikel != null)
                                {
                                    // A minimal article is built with empty language and feature
                                    // lists, just enough to identify what was delivered.
                                    var artikel = tArtikel.CreateMinimumArtikel(wawi, unicorn, Shop,
                                        new List<Sprache>(), new List<Features>(), 1);
                                    artikel.Menge = (long) lieferscheinPos.Anzahl;
                                    lieferscheinVersand.Artikel.Add(artikel);
                                }
                            }
                        }

                        Log.ReleaseVerbose("{0} {1} Got {2} found artikel", bestellung, lieferscheinVersand,
                            lieferscheinVersand.Artikel.Count);

                        var tVersands =
                            wawi.Select<TVersand>()
                                .Where(TVersand.Columns.Lieferschein, tLieferschein.Id)
                                .Execute();
                        Log.ReleaseVerbose("{0} {1} Got {2} parcels", bestellung, lieferscheinVersand,
                            tVersands.Count);
                        foreach (var versand in tVersands)
                        {
                            var info = versand.ToVersandInfo(wawi, adresse.PLZ, tBestellungX.Id, Shop);

                            // Parcels already recorded in unicorn are logged but not added, so
                            // only new tracking data is reported.
                            if (!UVersand.Contains(unicorn, Shop, bestellung, info))
                            {
                                lieferscheinVersand.VersandInfos.Add(info);
                                Log.ReleaseVerbose("{0} {1} {2} unsent", bestellung, lieferscheinVersand, info);
                            }
                            else
                            {
                                Log.ReleaseVerbose("{0} {1} {2} sent", bestellung, lieferscheinVersand, info);
                            }
                        }

                        bestellVersandInfo.LieferscheinVersandInfos.Add(lieferscheinVersand);
                    }
                }
            }

            // Complete starts true and is only ever set false, so one under-delivered position
            // anywhere in the split chain makes the whole order incomplete.
            bestellVersandInfo.Complete = true;
            foreach (var tBestellungX in tBestellungen)
            {
                // Shipping-cost positions are excluded; only the Artikel type is then compared
                // against delivered quantities.
                List<TBestellpos> tBestellposes =
                    wawi.Select<TBestellpos>()
                        .Where(TBestellpos.Columns.Bestellung_kBestellung, tBestellungX.Id)
                        .Where(TBestellpos.Columns.Type, "!=", BestellposType.Versand).Execute();

                Log.ReleaseVerbose("{0} Bestellposn #{1} [{2}]", bestellung, tBestellposes.Count, tBestellposes.Map(pos => pos.Id).Implode());

                foreach (var tBestellpos in tBestellposes)
                {
                    if (tBestellpos.Type == BestellposType.Artikel)
                    {
                        // This sums the delivered Anzahl for this position across delivery notes
                        // of the same order. For example, an ordered Anzahl of 3 with notes
                        // delivering 2 gives sum = 2, so 3 > 2 marks the order incomplete.
                        var sum =
                            wawi.AggregateFunction<TLieferscheinPos>(0)
                                .Sum(TLieferscheinPos.Columns.Anzahl)
                                .Where(TLieferscheinPos.Columns.BestellPos, "=", tBestellpos.Id,
                                    string.Format(" AND kLieferschein IN (SELECT kLieferschein FROM tLieferschein WHERE kBestellung = {0})", tBestellpos.Bestellung_kBestellung))
                                .ExecuteInt64();

                        var laveing = wawi.Select<TLieferscheinPos>()
                            .Where(TLieferscheinPos.Columns.BestellPos, "=", tBestellpos.Id,
                                string.Format(" AND kLieferschein IN (SELECT kLieferschein FROM tLieferschein WHERE kBestellung = {0})", tBestellpos.Bestellung_kBestellung)).Execute();
                        
                        Log.ReleaseVerbose("{0} Bestellpos {1} Lieferscheine #{2}", bestellung, tBestellpos.Artikel_kArtikel, sum);
                        Log.ReleaseVerbose("{0} Bestellpos {1} Lieferscheine [{2}]", bestellung, tBestellpos.Artikel_kArtikel, laveing.Map(pos => pos.BestellPos).Implode());

                        if (tBestellpos.Anzahl > sum)
                        {
                            bestellVersandInfo.Complete = false;
                            // The break leaves only this order's position loop; the remaining
                            // split orders are still queried, but Complete cannot become true
                            // again.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the order with id parentId followed by each order reached through
        /// SplitBestellung links, in chain order. The walk ends when a SplitBestellung id matches
        /// no TBestellung row; if parentId itself matches none, the list is empty.
        /// </summary>
        private static List<TBestellung> GetSplitBestellungen(DatabaseConnector wawi, long parentId)
        {
            var bestellungen = new List<TBestellung>();
            var current =
                wawi.Select<TBestellung>().Where(TBestellung.Columns.ID, parentId).ExecuteFirst();

            while (current != null)
            {
                bestellungen.Add(current);
                current =
                    wawi.Select<TBestellung>().Where(TBestellung.Columns.ID, current.SplitBestellung).ExecuteFirst();
            }

            return bestellungen;
        }
    }
}
