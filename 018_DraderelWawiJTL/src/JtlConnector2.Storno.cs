/*
 * Cancellations are exchanged in both directions between the Wawi database and the Unicorn
 * database for the current Shop. GetStorno reads Wawi orders with the Storno flag, created in the
 * last given number of days, and returns one Storno for each matched Unicorn order that is not yet
 * canceled. Each Storno carries the order's articles and quantities. SetStorno applies an incoming
 * Storno: it sets the flag on the Wawi order, marks the Unicorn order as canceled and may record a
 * statistic. Both methods identify orders through the Unicorn order record.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Draderel.Common.Extension;
using Draderel.Common.Database;
using Draderel.Common.Interface;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Exceptions;
using Draderel.Common;
using Draderel.Wawi.JTL.Table;
using Draderel.Common.Enums;

namespace Draderel.Wawi.JTL
{
    public partial class JtlConnector2 : JtlConnector
    {
        /// <summary>
        /// The days window counts back from the current local time, so with days = 7 only orders
        /// created on or after now minus seven days are read.
        /// </summary>
        public override List<Common.Interface.Storno> GetStorno(DatabaseConnector wawi, DatabaseConnector unicorn, int days)
        {
            // Stays empty when no Wawi order passes the filters, and an empty list is returned.
            List<Common.Interface.Storno> storniList = new List<Common.Interface.Storno>();

            // Wawibestellungen mit Storno
            foreach (TBestellung bestellung in wawi.Select<TBestellung>().Where(TBestellung.Columns.Storno, 1).Where(TBestellung.Columns.Platform, 140).Where(TBestellung.Columns.Erstellt, ">=", DateTime.Now.AddDays(-days)).Execute())
            {
                // Unicornbestellung holen
                UBestellung unicornBestellung = UBestellung.GetByWawiId(unicorn, Shop, new Bestellung() { WawiId = bestellung.Id });
                // Orders with no Unicorn record, or whose Unicorn record is already marked
                // canceled, are skipped and produce no Storno.
                if (unicornBestellung != null && !unicornBestellung.Canceled)
                {
                    // The Storno is keyed by the marketplace order id from Unicorn, not by the
                    // Wawi id.
                    Bestellung storno = new Bestellung() { ShopId = unicornBestellung.MarketplaceOrderId };

                    // Artikel holen
                    foreach (TBestellpos bestellPosition in wawi.Select<TBestellpos>().Where(TBestellpos.Columns.Bestellung_kBestellung, bestellung.Id).Execute())
                    {
                        // Artikel im Angebot?
                        TArtikel2 angebot = wawi.Select<TArtikel2>().Where(TArtikel2.Columns.ID, bestellPosition.Artikel_kArtikel).ExecuteFirst();
                        // Positions whose article row is not found are dropped from the Storno
                        // without an error.
                        if (angebot != null)
                        {
                            // Artikel aus DB holen
                            Artikel artikel = angebot.CreateArtikel(wawi, unicorn, Shop, new List<Common.Interface.Sprache>(), new List<Common.Enums.Features>());
                            // If no article can be built, that position is also left out, so a
                            // Storno may carry no articles at all.
                            if (artikel != null)
                            {
                                // ShopArtId hinzufügen
                                UArtikel unicornArtikel = UArtikel.GetFromWawiId(unicorn, Shop, artikel);
                                // Without a Unicorn article mapping, ShopId keeps whatever
                                // CreateArtikel set.
                                if (unicornArtikel != null)
                                    artikel.ShopId = unicornArtikel.ShopArtId;

                                // Casting to long drops any fractional part of the quantity, so
                                // 2.5 becomes 2.
                                artikel.Menge = (long)bestellPosition.Anzahl;

                                // Artikel der Bestellung hinzufügen
                                storno.Artikel.Add(artikel);
                            }
                        }
                    }

                    // Bestellung zu Storni hinzufügen
                    storniList.Add(new Common.Interface.Storno(storno, StornoReason.Undefined));
                }
            }

            return storniList;
        }

        /// <summary>
        /// The method only acts when the Unicorn order exists, is not yet canceled and the incoming
        /// order status is Storniert. Otherwise it does nothing.
        /// </summary>
        public override void SetStorno(DatabaseConnector wawi, DatabaseConnector unicorn, Common.Interface.Storno storno, string licence, ShopSettings shopSettings, string licenceMail)
        {
            UBestellung bestellung = UBestellung.GetByShopId(unicorn, Shop, storno.Bestellung);

            // Bestellung vorhanden
            if (bestellung != null)
            {
                bool alreadyStorno = bestellung.Canceled;
                bool stornoinWawi = storno.Bestellung.BestellStatus == Common.Enums.Status.Storniert;

                // Kein Storrno vorhanden und Wawi soll Storno an Unicorn setzen
                if (!alreadyStorno && stornoinWawi)
                {
                    try
                    {
                        // Bestellung in Wawi als Storno setzen
                        TBestellung wawiBestellung = wawi.Select<TBestellung>().Where(TBestellung.Columns.ID, bestellung.WawiOrderId).ExecuteFirst();
                        // A missing Wawi order does not stop the Unicorn order from being marked
                        // canceled.
                        if (wawiBestellung != null)
                        {
                            wawiBestellung.Storno = 1;
                            wawi.Save(wawiBestellung);
                        }

                        // The order is converted again from the Unicorn record, so SetCanceled and
                        // the statistic use the stored data and not the incoming Storno.
                        Bestellung b = bestellung.ToBestellung(unicorn, false);

                        // Storno in der DB setzen
                        UBestellung.SetCanceled(unicorn, Shop, b, true);

                        // Statistik
                        if (Common.Statistic.SendCancelled(b, licence))
                            UBestellung.SetStatistic(unicorn, Shop, b, true);
                    }
                    catch (Exception ex)
                    {
                        // Any exception is logged and then swallowed. If it is thrown after the
                        // Wawi save, the Wawi order stays flagged while Unicorn is not marked
                        // canceled.
                        Log.Warning(ex);
                    }
                }
            }
        }
    }
}
