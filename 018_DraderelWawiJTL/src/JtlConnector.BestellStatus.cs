/*
 * Creates order positions for configuration children and reports order status between two
 * databases: the wawi connector holds orders, positions, delivery notes and parcels, and the
 * unicorn connector holds the shop-side orders. CreateKindBestellPos writes one child position per
 * call and uses CalcNetto and CalcBrutto to convert between net and gross prices. The status
 * queries (GetBezahlt, GetVersand, GetStorno) start from shop-side or wawi-side orders, match them
 * to the other database, and return info objects scoped to the instance's Shop. GetVersand relies
 * on GetSplitBestellungen to collect an order and its split parts, then on
 * AddLieferscheinVersandInfos to attach delivery notes, articles and parcels and to set the
 * completeness flag.
 */
#region

using System;
using System.Collections.Generic;
using System.Text;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Interface;
using Draderel.Utils;
using Draderel.Wawi.JTL.NewTable;
using Draderel.Wawi.JTL.Procedures;

#endregion

namespace Draderel.Wawi.JTL
{
    public partial class JtlConnector
    {
        /// <summary>
        /// Writes the position for configuration property i of vakoArtikel under order bestellId.
        /// pos and sum are shared with the caller across calls: pos supplies and advances the Sort
        /// value, and sum holds the gross amount still to be split. Each non-last child subtracts
        /// its own gross price from sum, and the child passed with last set takes whatever remains.
        /// For example, with sum 50 and earlier children at 20 and 15, the last child gets 15 as
        /// VKPreis. If a lookup finds nothing, the method logs and returns without touching pos or
        /// sum.
        /// </summary>
        private static void CreateKindBestellPos(DatabaseConnector wawi, Draderel.Common.Interface.VakoArtikel vakoArtikel, long bestellId,
            ref int pos, int i, string unique,
            bool last, UShop shop, Land lieferland, Land versandland, int firma,
            ref decimal sum)
        {
            Draderel.Common.Logging.Log.ReleaseVerbose("Creating kind bestell pos");
            var eigenschaft = vakoArtikel.Eigenschaften[i];
            if (eigenschaft == null)
            {
                Draderel.Common.Logging.Log.Warning("eigenschaft was null!");
                return;
            }

            // The property's value carries a configuration item ID, and that item's Artikel field
            // points to the article row used for price, number and cost.
            var kindKonfigItem = wawi.Select<TKonfigitem>().Where(TKonfigitem.Columns.ID, eigenschaft.Wert.WawiId).ExecuteFirst();
            if (kindKonfigItem != null)
            {
                var tKindArtikel = wawi.Select<TArtikel>().Where(TArtikel.Columns.ID, kindKonfigItem.Artikel).ExecuteFirst();
                if (tKindArtikel != null)
                {

                    // The tax lookup uses the parent vakoArtikel, not the child article. Any
                    // failure leaves steuer null, and the code further down then falls back to 19.
                    float? steuer = null;
                    try
                    {
                        steuer = (float)TArtikel.GetSteuer(wawi, shop, lieferland, versandland, vakoArtikel, firma).Satz;
                    }
                    catch
                    {
                    }
                    TBestellpos tBestellpos = null;
                    try
                    {
                        // Quantity, name and note come from the parent article, while net price,
                        // article number and purchase price come from the child article. Sort
                        // takes the current pos and then increments the shared counter.
                        tBestellpos = new TBestellpos()
                        {
                            Artikel_kArtikel = (int)tKindArtikel.Id,
                            Bestellung_kBestellung = (int)bestellId,
                            Anzahl = (decimal)vakoArtikel.Menge,
                            Rabatt = new decimal(0),
                            String = vakoArtikel.Name,
                            VKNetto = tKindArtikel.VKNetto,
                            ArtNr = tKindArtikel.ArtNr,
                            Type = 1,
                            Hinweis = vakoArtikel.Hinweis,
                            HatUpload = 0,
                            Unique = unique,
                            Konfigitem = (int)kindKonfigItem.Id,
                            Dropshipping = 0,
                            EKNetto = tKindArtikel.EKNetto,
                            OrderItemId = null,
                            ItemID = null,
                            TransactionID = null,
                            AmazonBestellungPos = 0,
                            Sort = pos++,
                            BestellStueckliste = 0,
                            StringStandard = vakoArtikel.Name,
                        };
                    }
                    catch (System.Exception e)
                    {
                        Draderel.Common.Logging.Log.Warning("Exception on creating kindBestellpos:");
                        Draderel.Common.Logging.Log.Warning(e);
                    }
                    // If the initializer threw, for example on an int cast of an out-of-range ID,
                    // nothing is written and pos has not advanced.
                    if (tBestellpos == null)
                        return;
                    try
                    {
                        try
                        {
                            // The explicit rate on vakoArtikel wins. If that rate is Undefined,
                            // the looked-up rate is used, or 19 if the lookup failed. VKPreis is
                            // then gross from the child's net price, for example net 10 at 19
                            // gives 11.90.
                            tBestellpos.MwSt = vakoArtikel.MwSt == Draderel.Common.Interface.Steuer.Undefined ? (steuer.HasValue ? (decimal)steuer.GetValueOrDefault() : new decimal(19)) : vakoArtikel.MwSt.Satz;
                            tBestellpos.VKPreis = CalcBrutto(tKindArtikel.VKNetto, Draderel.Common.Interface.Steuer.GetSteuer(tBestellpos.MwSt));
                        }
                        catch (System.Exception e)
                        {
                            Draderel.Common.Logging.Log.Warning("Exception on setting tBestellpos.MwSt and/or tBestellpos.VkNetto");
                            Draderel.Common.Logging.Log.Warning(e);

                            // Fallback when the rate or gross price cannot be set: it recomputes
                            // the price at 19 and stores 19 as the rate. If this also throws, the
                            // outer catch only logs, so the position may keep default values.
                            tBestellpos.VKPreis = CalcBrutto((tKindArtikel.VKNetto), Draderel.Common.Interface.Steuer.GetSteuer(new decimal(19)));
                            tBestellpos.MwSt = new decimal(19);
                        }
                    }
                    catch (System.Exception e)
                    {
                        Draderel.Common.Logging.Log.Warning("Exception on setting VKPreis and/or MwSt:");
                        Draderel.Common.Logging.Log.Warning(e);
                    }
                    // The last child absorbs the remaining sum so that all children together add
                    // up to the caller's total. Its net price is derived back from that gross
                    // amount, for example 11.90 at 19 gives 10.
                    if (last)
                    {
                        try
                        {
                            try
                            {
                                tBestellpos.VKNetto = CalcNetto(sum, Draderel.Common.Interface.Steuer.GetSteuer(tBestellpos.MwSt));
                            }
                            catch (System.Exception)
                            {
                                tBestellpos.VKNetto = CalcNetto(sum, Draderel.Common.Interface.Steuer.GetSteuer(new decimal(19)));
                            }
                        }
                        catch (System.Exception)
                        {
                        }
                        tBestellpos.VKPreis = sum;
                    }
                    else
                    {
                        // The reduced sum is visible to the caller through ref and is what the
                        // next child starts from.
                        sum = sum - tBestellpos.VKPreis;
                    }
                    try
                    {
                        // A failed insert is only logged, so the caller continues with pos and sum
                        // already updated as if the position had been written.
                        Procedures.Wawi.BestellposAnlegen(wawi, tBestellpos);
                    }
                    catch (System.Exception e)
                    {
                        Draderel.Common.Logging.Log.Warning("Exception on calling bestellposAnlegen for kindBestellpos:");
                        Draderel.Common.Logging.Log.Warning(e);
                    }
                }
                else
                {
                    Draderel.Common.Logging.Log.Warning("tKindArtikel was null!");
                    return;
                }
            }
            else
            {
                Draderel.Common.Logging.Log.Warning("kindKonfigItem was null!");
            }
        }

        /// <summary>
        /// Draws ten-letter codes until one is not yet used as the Unique value of any existing
        /// order position. Each draw is one database query.
        /// </summary>
        private string CreateUnique(DatabaseConnector wawi)
        {
            string unique = ShuffleUnique(10);
            while (wawi.Select<TBestellpos>().Where(TBestellpos.Columns.Unique, unique).ExecuteFirst() != null)
            {
                unique = ShuffleUnique(10);
            }
            return unique;
        }

        /// <summary>
        /// Builds count random characters. rand.Next(max + 1) yields 0 to 25, so 65 plus that value
        /// gives the uppercase letters A to Z.
        /// </summary>
        private static string ShuffleUnique(int count)
        {
            var rand = new System.Random();
            int max = 25;
            var uniquStr = new System.Text.StringBuilder();
            for (int i = 0; i < count; i++)
            {
                uniquStr.Append((char) (65 + rand.Next(max + 1)));
            }

            return uniquStr.ToString();
        }

        /// <summary>
        /// Divides the gross amount by 1 plus rate/100. For example 119 at rate 19 gives 119 / 1.19
        /// = 100. There is no zero-rate shortcut here, but a rate of 0 still returns brutto because
        /// the factor is 1.
        /// </summary>
        public static decimal CalcNetto(decimal brutto, decimal steuer)
        {
            var mwstF = steuer/100 + 1;
            return brutto / mwstF;
        }

        /// <summary>
        /// Same conversion using the Satz of a Steuer value. A zero rate returns brutto unchanged
        /// before any division.
        /// </summary>
        public static decimal CalcNetto(decimal brutto, Draderel.Common.Interface.Steuer steuer)
        {
            if (steuer.Satz == 0)
                return brutto;
            var mwstF = steuer.Satz / 100 + 1;
            return brutto / mwstF;
        }

        /// <summary>
        /// Inverse of CalcNetto: 100 at rate 19 gives 100 * 1.19 = 119, and a zero rate returns
        /// netto unchanged.
        /// </summary>
        public static decimal CalcBrutto(decimal netto, Draderel.Common.Interface.Steuer steuer)
        {
            if (steuer.Satz == 0)
                return netto;
            var mwstF = steuer.Satz / 100 + 1;
            return netto * mwstF;
        }

        /// <summary>
        /// Derives the tax rate from a price pair. Amounts within 0.0001 of each other count as
        /// tax-free, and a net above the gross gives Undefined. Otherwise the rate is (brutto/netto
        /// - 1) * 100, for example 100 and 119 give 19, which GetSteuer maps to a Steuer value.
        /// </summary>
        public static Draderel.Common.Interface.Steuer CalcSteuer(double netto, double brutto)
        {
            if (Draderel.Utils.MathUtils.IsApproximatelyEqual(netto, brutto, 0.0001))
                return Draderel.Common.Interface.Steuer.NoMwSt;
            if (netto > brutto)
                return Draderel.Common.Interface.Steuer.Undefined;
            return Draderel.Common.Interface.Steuer.GetSteuer((decimal)((brutto / netto - 1) * 100));
        }

        /// <summary>
        /// Delegates the currency-to-ISO mapping to WaehrungsUtil.
        /// </summary>
        private static string MapWaehrung(Waehrung waehrung)
        {
            return WaehrungsUtil.ToIso(waehrung);
        }

        /// <summary>
        /// Returns one info object, holding only the marketplace order ID, for each shop-side order
        /// from UBestellung.GetBezahlt whose matching wawi order has a Bezahlt value set.
        /// </summary>
        public virtual System.Collections.Generic.List<Draderel.Common.Interface.BestellungsInfo> GetBezahlt(DatabaseConnector wawi, DatabaseConnector unicorn)
        {
            var retVal = new List<Draderel.Common.Interface.BestellungsInfo>();

            foreach (var tmpUBestellung in
                Draderel.Common.Database.Unicorn.UBestellung.GetBezahlt(unicorn, Shop))
            {
                // Orders older than three months are skipped, while orders without an OrderDate
                // are always checked.
                if (tmpUBestellung.OrderDate.HasValue && tmpUBestellung.OrderDate < DateTime.Now.AddMonths(-3))
                    continue;

                var bestellungsInfo = new Draderel.Common.Interface.BestellungsInfo(new Draderel.Common.Interface.Bestellung
                {
                    ShopId = tmpUBestellung.MarketplaceOrderId
                });
                var wawiBestellung = wawi.Select<TBestellung>().Where(TBestellung.Columns.ID, tmpUBestellung.WawiOrderId).ExecuteFirst();
                // When the stored wawi ID no longer exists, TBestellungAlt is asked for a
                // replacement ID, and only a positive result is looked up. Errors from this step
                // are ignored and the order is simply not reported.
                if (wawiBestellung == null)
                {
                    try
                    {
                        var neuerWawiBestellungsId = TBestellungAlt.GetNewWawiOrderId(wawi, tmpUBestellung.WawiOrderId);
                        if (neuerWawiBestellungsId > 0)
                            wawiBestellung = wawi.Select<TBestellung>().Where(TBestellung.Columns.ID, neuerWawiBestellungsId).ExecuteFirst();
                    }
                    catch
                    {
                    }
                }

                if (wawiBestellung != null && wawiBestellung.Bezahlt.HasValue)
                    retVal.Add(bestellungsInfo);
            }

            return retVal;
        }

        /// <summary>
        /// Delegates to TVersand for this Shop, passing the tax-relevant country along.
        /// </summary>
        public virtual System.Collections.Generic.List<Draderel.Common.Interface.BestellVersandInfo> GetLogistikerVersand(DatabaseConnector wawi, DatabaseConnector unicorn,
            Draderel.Common.Interface.Land steuerRelevantesLand)
        {
            return TVersand.GetNonTrackingIdBestellVersandInfos(wawi, unicorn, Shop, steuerRelevantesLand);
        }

        /// <summary>
        /// Collects shipping info for shop-side orders. getOnlyWaitingTracking switches the source
        /// to orders without tracking and is also passed on as alsoAlreadySetVersand, so parcels
        /// already recorded on the shop side are included in that mode. getOnlyWithParcel restricts
        /// the result to orders that have at least one delivery note with a reported parcel.
        /// </summary>
        public virtual System.Collections.Generic.List<Draderel.Common.Interface.BestellVersandInfo> GetVersand(DatabaseConnector wawi, DatabaseConnector unicorn,
            bool getOnlyWithParcel, Draderel.Common.Interface.Land steuerRelevantesLand, bool getOnlyWaitingTracking = false)
        {
            var retVal = new List<Draderel.Common.Interface.BestellVersandInfo>();

            var notSent = !getOnlyWaitingTracking ? UBestellung.GetVersand(unicorn, Shop) : UBestellung.GetWithoutTracking(unicorn, Shop);
            Common.Logging.Log.ReleaseVerbose("Got {0} not send orders for {1}", notSent.Count, Shop);
            foreach (var uBestellung in notSent)
            {
                if (uBestellung.OrderDate.HasValue && uBestellung.OrderDate < DateTime.Now.AddMonths(-3))
                    continue;
                // The converted order keeps its unicorn data. The wawi lookups below only add the
                // order number and delivery address, and any exception there is swallowed so the
                // order is still processed.
                var bestellung = uBestellung.ToBestellung(unicorn, false);
                try
                {
                    var wawiBestellung = wawi.Select<TBestellung>().Where(TBestellung.Columns.ID, bestellung.WawiId).ExecuteFirst();
                    if (wawiBestellung == null)
                    {
                        try
                        {
                            // Same fallback to a replacement wawi order ID as in GetBezahlt.
                            var neuerWawiBestellungsId = TBestellungAlt.GetNewWawiOrderId(wawi, bestellung.WawiId);
                            if (neuerWawiBestellungsId > 0)
                                wawiBestellung = wawi.Select<TBestellung>().Where(TBestellung.Columns.ID, neuerWawiBestellungsId).ExecuteFirst();
                        }
                        catch
                        {
                        }
                    }
                    if (wawiBestellung != null)
                    {
                        if (TextUtils.HasContent(wawiBestellung.BestellNr, false))
                            bestellung.WawiAuftragsNummer = wawiBestellung.BestellNr;
                        var lieferAdresse = wawi.Select<TLieferadresse>().Where(TLieferadresse.Columns.ID, wawiBestellung.LieferAdresse).ExecuteFirst();
                        if (lieferAdresse != null)
                        {
                            bestellung.Lieferanschrift = new Draderel.Common.Interface.Anschrift()
                            {
                                Firma = lieferAdresse.Firma,
                                Anrede = lieferAdresse.Anrede,
                                Titel = lieferAdresse.Titel,
                                Vorname = lieferAdresse.Vorname,
                                Nachname = lieferAdresse.Name,
                                Zhd = lieferAdresse.Zusatz,
                                Email = lieferAdresse.Mail,
                                Telefon = lieferAdresse.Tel,
                                Fax = lieferAdresse.Fax,
                                Mobil = lieferAdresse.Mobil,
                                Adresse = new Draderel.Common.Interface.Adresse()
                                {
                                    Anmerkung = lieferAdresse.AdressZusatz,
                                    PLZ = lieferAdresse.PLZ,
                                    Ort = lieferAdresse.Ort,
                                    Bundesland = lieferAdresse.Bundesland,
                                    Land = Draderel.Common.Interface.Land.GetLand(lieferAdresse.Land)
                                }
                            };
                            try
                            {
                                // The street line is split into street and house number. If the
                                // split throws, for example on a missing dictionary key, the whole
                                // line is kept as the street. The house number may already have
                                // been set when the street lookup throws.
                                var dictionary = AddressUtils.trenneStrasseHausnummer(lieferAdresse.Strasse);
                                bestellung.Lieferanschrift.Adresse.Hausnummer = dictionary["Hausnummer"];
                                bestellung.Lieferanschrift.Adresse.Straße = dictionary["Straße"];
                            }
                            catch
                            {
                                bestellung.Lieferanschrift.Adresse.Straße = lieferAdresse.Strasse;
                            }
                        }
                    }
                }
                catch
                {
                }

                var bestellungVersandInfo = new Draderel.Common.Interface.BestellVersandInfo(bestellung);

                // Starts from bestellung.WawiId. If the wawi lookup above found a replacement
                // order, that replacement ID is not used here.
                var tBestellungen = GetSplitBestellungen(wawi, bestellung.WawiId);
                AddLieferscheinVersandInfos(wawi, unicorn, tBestellungen, bestellung, bestellungVersandInfo, steuerRelevantesLand, getOnlyWaitingTracking);
                var foundParcels = false;
                // An order whose info has no delivery notes is never added, whatever the flags
                // are.
                if (bestellungVersandInfo.LieferscheinVersandInfos != null)
                {
                    Common.Logging.Log.ReleaseVerbose("{0} Got {1} delivery notes", bestellung, bestellungVersandInfo.LieferscheinVersandInfos.Count);
                    foreach (var tmpLieferscheinVersandInfo in bestellungVersandInfo.LieferscheinVersandInfos)
                    {
                        // With the flag set, notes without parcels are passed over, and the order
                        // is added once at the first note that has parcels.
                        if (getOnlyWithParcel)
                        {
                            if (tmpLieferscheinVersandInfo.VersandInfos != null && tmpLieferscheinVersandInfo.VersandInfos.Count > 0)
                            {
                                retVal.Add(bestellungVersandInfo);
                                foundParcels = true;
                                break;
                            }
                            continue;
                        }
                        // Without getOnlyWithParcel, the info object is added once, at the first
                        // delivery note.
                        // With the flag set, it is added once, at the first note that has parcels.
                        retVal.Add(bestellungVersandInfo);
                        break;
                    }
                }
                if (getOnlyWithParcel && !foundParcels)
                {
                    Common.Logging.Log.ReleaseVerbose("{0} has no parcels", bestellung);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Fills bestellVersandInfo in two passes over the split orders. The first pass adds one
        /// entry per delivery note, with its delivered articles and its parcels. The second pass
        /// sets Complete to whether every article position has been fully delivered. Split orders
        /// without a delivery address row contribute no notes, but they are still checked for
        /// completeness.
        /// </summary>
        private void AddLieferscheinVersandInfos(DatabaseConnector wawi, DatabaseConnector unicorn, List<TBestellung> tBestellungen, Draderel.Common.Interface.Bestellung bestellung,
            Draderel.Common.Interface.BestellVersandInfo bestellVersandInfo,
            Draderel.Common.Interface.Land steuerRelevantesLand, bool alsoAlreadySetVersand = false)
        {
            foreach (var tmpWawiBestellung in tBestellungen)
            {
                var tLieferadresse = wawi.Select<TLieferadresse>().Where(TLieferadresse.Columns.ID, tmpWawiBestellung.LieferAdresse).ExecuteFirst();
                if (tLieferadresse != null)
                {
                    var tmpLieferscheins = wawi.Select<TLieferschein>().Where(TLieferschein.Columns.Bestellung, tmpWawiBestellung.Id).Execute();
                    foreach (var tmpLieferschein in tmpLieferscheins)
                    {
                        var tmpLieferscheinVersandInfo = tmpLieferschein.ToLieferscheinVersandInfo();
                        var tLieferscheinPoses = wawi.Select<TLieferscheinPos>().Where(TLieferscheinPos.Columns.Lieferschein, tmpLieferschein.Id).Execute();
                        Common.Logging.Log.ReleaseVerbose("{0} {1} Got {2} delivery pos", bestellung, tmpLieferscheinVersandInfo, tLieferscheinPoses.Count);
                        foreach (var tLieferscheinPos in tLieferscheinPoses)
                        {
                            var tBestellpos = wawi.Select<TBestellpos>().Where(TBestellpos.Columns.ID, tLieferscheinPos.BestellPos).ExecuteFirst();
                            if (tBestellpos != null)
                            {
                                var tArtikel = wawi.Select<TArtikel>().Where(TArtikel.Columns.ID, tBestellpos.Artikel_kArtikel).ExecuteFirst();
                                if (tArtikel != null)
                                {
                                    // The article quantity is set to the amount on the delivery
                                    // note position, not the ordered amount. Positions whose order
                                    // position or article is missing are left out.
                                    var artikel = tArtikel.CreateMinimumArtikel(wawi, unicorn, Shop, new System.Collections.Generic.List<Draderel.Common.Interface.Sprache>(),
                                        new System.Collections.Generic.List<Draderel.Common.Enums.Features>(), 1,
                                        steuerRelevantesLand);
                                    artikel.Menge = (long)tLieferscheinPos.Anzahl;
                                    tmpLieferscheinVersandInfo.Artikel.Add(artikel);
                                }
                            }
                        }
                        Common.Logging.Log.ReleaseVerbose("{0} {1} Got {2} found artikel", bestellung, tmpLieferscheinVersandInfo, tmpLieferscheinVersandInfo.Artikel.Count);

                        var tVersands = wawi.Select<TVersand>().Where(TVersand.Columns.Lieferschein, tmpLieferschein.Id).Execute();
                        Common.Logging.Log.ReleaseVerbose("{0} {1} Got {2} parcels", bestellung, tmpLieferscheinVersandInfo, tVersands.Count);
                        foreach (var tVersand in tVersands)
                        {
                            var tmpVersandInfo = tVersand.ToVersandInfo(wawi, tLieferadresse.PLZ, tmpWawiBestellung.Id, Shop);
                            // A parcel already stored on the shop side for this order is omitted
                            // unless alsoAlreadySetVersand is set. Either way, the delivery note
                            // itself is still added.
                            if (alsoAlreadySetVersand || !Draderel.Common.Database.Unicorn.UVersand.Contains(unicorn, Shop, bestellung, tmpVersandInfo))
                            {
                                tmpLieferscheinVersandInfo.VersandInfos.Add(tmpVersandInfo);
                                Common.Logging.Log.ReleaseVerbose("{0} {1} {2} unsent", bestellung, tmpLieferscheinVersandInfo, tmpVersandInfo);
                            }
                            else
                            {
                                Common.Logging.Log.ReleaseVerbose("{0} {1} {2} sent", bestellung, tmpLieferscheinVersandInfo, tmpVersandInfo);
                            }
                        }
                        bestellVersandInfo.LieferscheinVersandInfos.Add(tmpLieferscheinVersandInfo);
                    }
                }
            }

            // Complete starts true and can only be cleared. The break below leaves only the
            // current order's position loop, and the flag stays false.
            bestellVersandInfo.Complete = true;
            foreach (var tmpTBestellung in tBestellungen)
            {
                // Selects positions of types 0, 1 and 11, but only those equal to
                // BestellposType.Artikel are compared against delivered amounts.
                var tBestellposes = wawi.Select<TBestellpos>().Where(TBestellpos.Columns.Bestellung_kBestellung, tmpTBestellung.Id).WhereOr(TBestellpos.Columns.Type, 0, 1, 11)
                    .Execute();
                Common.Logging.Log.ReleaseVerbose("{0} Bestellposn #{1} [{2}]", bestellung, tBestellposes.Count, tBestellposes.Map(pos => pos.Id).Implode(", "));
                foreach (var tmpTBestellPos in tBestellposes)
                {
                    if (tmpTBestellPos.Type == BestellposType.Artikel)
                    {
                        // Sums delivered quantities for this position over the delivery notes of
                        // the position's own order. For example, ordered 3 with notes of 1 and 1
                        // gives 2, which marks the order incomplete. Positions with no delivery
                        // note sum to 0.
                        var anzahl =
                            wawi.AggregateFunction<TLieferscheinPos>(0)
                                .Sum(TLieferscheinPos.Columns.Anzahl)
                                .Where(TLieferscheinPos.Columns.BestellPos, "=", tmpTBestellPos.Id,
                                    string.Format(" AND kLieferschein IN (SELECT kLieferschein FROM tLieferschein WHERE kBestellung = {0})", tmpTBestellPos.Bestellung_kBestellung))
                                .ExecuteInt64();
                        // These rows feed only the log line below and have no effect on the
                        // result.
                        var lieferscheinPoss =
                            wawi.Select<TLieferscheinPos>()
                                .Where(TLieferscheinPos.Columns.BestellPos, "=", tmpTBestellPos.Id,
                                    string.Format(" AND kLieferschein IN (SELECT kLieferschein FROM tLieferschein WHERE kBestellung = {0})", tmpTBestellPos.Bestellung_kBestellung))
                                .Execute();
                        Common.Logging.Log.ReleaseVerbose("{0} Bestellpos {1} Lieferscheine #{2}", bestellung, tmpTBestellPos.Artikel_kArtikel, anzahl);
                        Common.Logging.Log.ReleaseVerbose("{0} Bestellpos {1} Lieferscheine [{2}]", bestellung, tmpTBestellPos.Artikel_kArtikel, lieferscheinPoss.Map(pos => pos.BestellPos).Implode(", "));
                        if (tmpTBestellPos.Anzahl > anzahl)
                        {
                            bestellVersandInfo.Complete = false;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the order with parentId first, followed by each order reached through the
        /// SplitBestellung reference of the previous one. The walk ends when a reference finds no
        /// row, and a missing parent gives an empty list.
        /// </summary>
        private static List<TBestellung> GetSplitBestellungen(DatabaseConnector wawi, long parentId)
        {
            //Liste mit Bestellungen aufbauen die alle aufgrund der SplitInformation in TBestellung zusammen eine Bestellung abbilden!
            var retVal = new List<TBestellung>();

            for (var tmpTBestellung = wawi.Select<TBestellung>().Where(TBestellung.Columns.ID, parentId).ExecuteFirst();
                tmpTBestellung != null;
                tmpTBestellung = wawi.Select<TBestellung>().Where(TBestellung.Columns.ID, tmpTBestellung.SplitBestellung).ExecuteFirst())
                retVal.Add(tmpTBestellung);

            return retVal;
        }

        /// <summary>
        /// Reports wawi orders marked as cancelled for this platform and created within the last
        /// days days. Orders with no shop-side match or already marked Canceled there are skipped.
        /// Each result lists every position's article, and the reason is always InsufficientFunds.
        /// </summary>
        public virtual System.Collections.Generic.List<Draderel.Common.Interface.Storno> GetStorno(DatabaseConnector wawi, DatabaseConnector unicorn, int days)
        {
            var retVal = new List<Draderel.Common.Interface.Storno>();

            foreach (var tmpTBestellung in wawi.Select<TBestellung>().Where(TBestellung.Columns.Storno, 1).Where(TBestellung.Columns.Platform, PlatformDraderel)
                .Where(TBestellung.Columns.Erstellt, ">=", DateTime.Now.AddDays(-days)).Execute())
            {
                var tmpUBestellung = Draderel.Common.Database.Unicorn.UBestellung.GetByWawiId(unicorn, Shop,
                    new Draderel.Common.Interface.Bestellung
                    {
                        WawiId = tmpTBestellung.Id
                    });
                if (tmpUBestellung == null)
                    continue;

                if (tmpUBestellung.Canceled)
                    continue;

                var bestellung = new Draderel.Common.Interface.Bestellung()
                {
                    ShopId = tmpUBestellung.MarketplaceOrderId,
                };
                try
                {
                    if (TextUtils.HasContent(tmpTBestellung.BestellNr, false))
                        bestellung.WawiAuftragsNummer = tmpTBestellung.BestellNr;
                }
                catch
                {
                }

                // All positions are read regardless of type, and any position whose article or
                // created article is missing is left out.
                var tBestellungsPoses = wawi.Select<TBestellpos>().Where(TBestellpos.Columns.Bestellung_kBestellung, tmpTBestellung.Id).Execute();
                foreach (var tmpTBestellungsPos in tBestellungsPoses)
                {
                    var tArtikel = wawi.Select<TArtikel>().Where(TArtikel.Columns.ID, tmpTBestellungsPos.Artikel_kArtikel).ExecuteFirst();
                    if (tArtikel != null)
                    {
                        // Articles are built with Land.DE rather than a passed-in country. The
                        // shop's article ID is filled in only when a shop-side article exists.
                        var artikel = tArtikel.CreateArtikel(wawi, unicorn, Shop, new System.Collections.Generic.List<Draderel.Common.Interface.Sprache>(),
                            new System.Collections.Generic.List<Draderel.Common.Enums.Features>(), 1, Land.DE);
                        if (artikel != null)
                        {
                            var uArtikel = Draderel.Common.Database.Unicorn.UArtikel.GetFromWawiId(unicorn, Shop, artikel);
                            if (uArtikel != null)
                            {
                                artikel.ShopId = uArtikel.ShopArtId;
                            }
                            // The decimal quantity is cast to long, which drops any fractional
                            // part, so 2.5 becomes 2.
                            artikel.Menge = (long)tmpTBestellungsPos.Anzahl;
                            bestellung.Artikel.Add(artikel);
                        }
                    }
                }
                retVal.Add(new Draderel.Common.Interface.Storno(bestellung, StornoReason.InsufficientFunds));
            }

            return retVal;
        }
    }
}
