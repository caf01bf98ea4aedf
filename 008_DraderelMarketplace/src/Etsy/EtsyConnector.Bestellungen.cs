using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using Draderel.Common;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Utils;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace Draderel.Marketplace.Etsy
{
    public partial class EtsyConnector
    {
        /// <summary>
        /// The shop's settings, loaded in OnCreate.
        /// </summary>
        ShopSettings ShopSettings = null;

        /// <summary>
        /// Receipts (with their transactions) of the authorised user's shop created within the
        /// configured order period. A failed shop lookup is tried once more when retry is set.
        /// </summary>
        private List<Bestellung> getBestellungen(bool retry)
        {
            var bestellungen = new List<Bestellung>();
            try
            {
                string shopId = null;
                Request("users/__SELF__/shops", Method.GET, null, response =>
                {
                    if (response != null && response.StatusCode == HttpStatusCode.OK && response.Content.HasContent())
                        shopId = (string)JObject.Parse(response.Content)["results"]?.First?["shop_id"];
                });
                if (!shopId.HasContent())
                    return retry ? getBestellungen(false) : bestellungen;

                var since = (long)(DateTime.UtcNow.AddDays(-ShopSettings.BestellungZeitraum) - new DateTime(1970, 1, 1)).TotalSeconds;
                var parameters = new Dictionary<string, object> { { "min_created", since }, { "includes", "Transactions" }, { "limit", 100 } };
                Request("shops/" + shopId + "/receipts", Method.GET, parameters, response =>
                {
                    if (response == null || response.StatusCode != HttpStatusCode.OK || !response.Content.HasContent()) return;
                    foreach (var receipt in JObject.Parse(response.Content)["results"] ?? new JArray())
                    {
                        try
                        {
                            bestellungen.Add(ToBestellung(receipt));
                        }
                        catch (Exception ex)
                        {
                            Log.Warning(ex, Shop);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                Log.Warning(ex, Shop);
            }
            return bestellungen;
        }

        private Bestellung ToBestellung(JToken receipt)
        {
            var anschrift = new Anschrift
            {
                Nachname = (string)receipt["name"],
                Email = (string)receipt["buyer_email"],
                Adresse = new Adresse
                {
                    Straße = (string)receipt["first_line"],
                    Anmerkung = (string)receipt["second_line"],
                    PLZ = (string)receipt["zip"],
                    Ort = (string)receipt["city"]
                }
            };
            var bestellung = new Bestellung
            {
                Shop = Shop.Convert(),
                ShopId = (string)receipt["receipt_id"],
                Bestelldatum = new DateTime(1970, 1, 1).AddSeconds((long?)receipt["creation_tsz"] ?? 0).ToLocalTime(),
                BestellStatus = Status.Offen,
                Bezahlt = (bool?)receipt["was_paid"] ?? false,
                Waehrung = WaehrungsUtil.MapFromIso((string)receipt["currency_code"]),
                Versandkosten = Decimal(receipt["total_shipping_cost"]),
                Gesamtkosten = Decimal(receipt["grandtotal"]),
                Kunde = new Kunde { Nachname = anschrift.Nachname, Email = anschrift.Email, Adresse = anschrift.Adresse },
                Lieferanschrift = anschrift,
                Artikel = new List<Artikel>()
            };
            foreach (var transaction in receipt["Transactions"] ?? new JArray())
            {
                var artikel = new Artikel
                {
                    ShopId = (string)transaction["listing_id"],
                    ArtikelNummer = (string)transaction["product_data"]?["sku"],
                    Name = (string)transaction["title"],
                    Menge = (long?)transaction["quantity"] ?? 1,
                    Preis = Decimal(transaction["price"])
                };
                artikel.GesamtPreis = artikel.Preis * artikel.Menge;
                UArtikel.UpdateFromShopId(unicorn, Shop, artikel);
                bestellung.Artikel.Add(artikel);
            }
            return bestellung;
        }

        private static decimal Decimal(JToken value)
        {
            return decimal.TryParse((string)value, NumberStyles.Any, CultureInfo.InvariantCulture, out var d) ? d : 0m;
        }
    }
}
