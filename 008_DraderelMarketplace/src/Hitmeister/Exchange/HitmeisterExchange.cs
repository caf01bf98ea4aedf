using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Settings.Shops;
using Draderel.Utils;
using Newtonsoft.Json;

namespace Draderel.Marketplace.Hitmeister.Exchange
{
    /// <summary>
    /// A unit (offer) as real.de's "units" resource reads and writes it; prices are in cents.
    /// </summary>
    public class HitmeisterUpdateArtikel
    {
        [JsonProperty("id_unit", NullValueHandling = NullValueHandling.Ignore)]
        public string UnitId { get; set; }

        [JsonProperty("ean", NullValueHandling = NullValueHandling.Ignore)]
        public string Ean { get; set; }

        [JsonProperty("condition", NullValueHandling = NullValueHandling.Ignore)]
        public string Condition { get; set; }

        [JsonProperty("listing_price", NullValueHandling = NullValueHandling.Ignore)]
        public long? ListingPrice { get; set; }

        [JsonProperty("minimum_price", NullValueHandling = NullValueHandling.Ignore)]
        public long? MinimumPrice { get; set; }

        [JsonProperty("amount", NullValueHandling = NullValueHandling.Ignore)]
        public long? Amount { get; set; }

        [JsonProperty("id_offer", NullValueHandling = NullValueHandling.Ignore)]
        public string OfferId { get; set; }

        [JsonProperty("note", NullValueHandling = NullValueHandling.Ignore)]
        public string Note { get; set; }

        [JsonProperty("handling_time", NullValueHandling = NullValueHandling.Ignore)]
        public long? DeliveryTime { get; set; }

        [JsonProperty("shipping_group", NullValueHandling = NullValueHandling.Ignore)]
        public string ShippingGroup { get; set; }

        public HitmeisterUpdateArtikel()
        {
        }

        public HitmeisterUpdateArtikel(Artikel artikel, bool retry, MarketplaceSettings rd, UShop shop, bool isBrandfree, string licence)
        {
            UnitId = artikel.ShopId;
            Ean = artikel.Ean;
            Condition = MapCondition(artikel.Condition);
            ListingPrice = ToCents(artikel.FinalPreis);
            Amount = (long)Math.Max(0, Math.Floor(artikel.Lagerbestand));
            OfferId = artikel.ArtikelNummer;
            Note = artikel.ConditionText;
            // The delivery time is the article's own plus the days its shipping class adds.
            long add = 0;
            rd?.VersandKlassenLieferzeitAddMapping?.TryGetValue(artikel.VersandKlasse, out add);
            DeliveryTime = Math.Max(1, artikel.Lieferzeit) + add;
            // Without a mapped shipping group the shop's default group is used; the retry after a
            // shipping error (retry=false) sends none.
            string group = null;
            if (retry && rd?.VersandKlassenMapping != null && rd.VersandKlassenMapping.TryGetValue(artikel.VersandKlasse, out group) && group.HasContent())
                ShippingGroup = group;
        }

        internal static long ToCents(decimal price)
        {
            return (long)Math.Round(price * 100m, MidpointRounding.AwayFromZero);
        }

        internal static string MapCondition(Condition condition)
        {
            switch (condition)
            {
                case Common.Enums.Condition.wieNeu:
                    return "as_new";
                case Common.Enums.Condition.sehrGut:
                    return "very_good";
                case Common.Enums.Condition.gut:
                    return "good";
                case Common.Enums.Condition.akzeptabel:
                    return "acceptable";
                default:
                    return "new";
            }
        }
    }

    /// <summary>
    /// A unit posted for an article that real.de may not know yet: the unit plus the item data.
    /// </summary>
    public class HitmeisterCreateArtikel : HitmeisterUpdateArtikel
    {
        [JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
        public string Title { get; set; }

        [JsonProperty("description", NullValueHandling = NullValueHandling.Ignore)]
        public string Description { get; set; }

        [JsonProperty("manufacturer", NullValueHandling = NullValueHandling.Ignore)]
        public string Manufacturer { get; set; }

        [JsonProperty("mpn", NullValueHandling = NullValueHandling.Ignore)]
        public string Mpn { get; set; }

        public HitmeisterCreateArtikel()
        {
        }

        public HitmeisterCreateArtikel(Artikel artikel, bool retry, MarketplaceSettings rd, UShop shop) : base(artikel, retry, rd, shop, false, null)
        {
            Title = artikel.Name;
            Description = artikel.Beschreibung;
            Manufacturer = artikel.Hersteller?.Name;
            Mpn = artikel.Mpn;
        }
    }

    public class HitmeisterAttribut
    {
        [JsonProperty("id_attribute")]
        public string AttributeId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }
    }

    public class HitmeisterKategorie
    {
        [JsonProperty("id_category")]
        public string CategoryId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("mandatory_attributes")]
        public List<HitmeisterAttribut> MandatoryAttributes { get; set; }

        [JsonProperty("optional_attributes")]
        public List<HitmeisterAttribut> OptionalAttributes { get; set; }
    }

    public class HitmeisterVersandklassen
    {
        [JsonProperty("id_shipping_group")]
        public string ShippingGroupId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }

    public class HitmeisterBestellungQuery
    {
        [JsonProperty("id_order")]
        public string OrderId { get; set; }

        [JsonProperty("ts_created")]
        public string Created { get; set; }
    }

    public class HitmeisterItem
    {
        [JsonProperty("ean")]
        public List<string> Ean { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }
    }

    /// <summary>
    /// One ordered unit of an order; prices are in cents.
    /// </summary>
    public class SellerUnit
    {
        [JsonProperty("id_order_unit")]
        public string OrderUnitId { get; set; }

        [JsonProperty("id_offer")]
        public string OfferId { get; set; }

        [JsonProperty("id_unit")]
        public string UnitId { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("price")]
        public long Price { get; set; }

        [JsonProperty("shipping_rate")]
        public long ShippingRate { get; set; }

        [JsonProperty("item")]
        public HitmeisterItem Item { get; set; }

        public override string ToString()
        {
            return $"{OrderUnitId} ({OfferId}, {Status})";
        }
    }

    public class HitmeisterAddress
    {
        [JsonProperty("first_name")]
        public string FirstName { get; set; }

        [JsonProperty("last_name")]
        public string LastName { get; set; }

        [JsonProperty("gender")]
        public string Gender { get; set; }

        [JsonProperty("company_name")]
        public string CompanyName { get; set; }

        [JsonProperty("street")]
        public string Street { get; set; }

        [JsonProperty("house_number")]
        public string HouseNumber { get; set; }

        [JsonProperty("additional_field")]
        public string AdditionalField { get; set; }

        [JsonProperty("postcode")]
        public string Postcode { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }

        public T ToAddress<T>(string email) where T : Anschrift, new()
        {
            return new T
            {
                Vorname = FirstName,
                Nachname = LastName,
                Firma = CompanyName,
                Telefon = Phone,
                Email = email,
                Geschlecht = Gender == "female" ? Geschlecht.Weiblich : Gender == "male" ? Geschlecht.Männlich : Geschlecht.Neutral,
                Adresse = new Adresse
                {
                    Straße = string.Join(" ", new[] { Street, HouseNumber }.Where(s => s.HasContent())),
                    Anmerkung = AdditionalField,
                    PLZ = Postcode,
                    Ort = City,
                    Land = Land.GetLand(Country)
                }
            };
        }
    }

    public class HitmeisterBuyer
    {
        [JsonProperty("id_buyer")]
        public string BuyerId { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }
    }

    public class HitmeisterBestellung
    {
        [JsonProperty("id_order")]
        public string OrderId { get; set; }

        [JsonProperty("ts_created")]
        public string Created { get; set; }

        [JsonProperty("seller_units")]
        public List<SellerUnit> SellerUnits { get; set; } = new List<SellerUnit>();

        [JsonProperty("billing_address")]
        public HitmeisterAddress BillingAddress { get; set; }

        [JsonProperty("shipping_address")]
        public HitmeisterAddress ShippingAddress { get; set; }

        [JsonProperty("buyer")]
        public HitmeisterBuyer Buyer { get; set; }

        /// <summary>
        /// One article line per seller unit (quantity 1 each), looked up by its offer id; real.de
        /// collects the payment, so the order arrives paid.
        /// </summary>
        public Bestellung ToBestellung(DatabaseConnector unicorn, UShop shop, ShopSettings re, HitmeisterShopSettings settings)
        {
            var email = settings != null && settings.HideMails ? null : Buyer?.Email;
            var o = new Bestellung
            {
                ShopId = OrderId,
                Shop = shop.Convert(),
                BestellStatus = Status.InBearbeitung,
                Bestelldatum = TextUtils.CatchParseErrors(Created, s => DateTime.Parse(s, CultureInfo.InvariantCulture), DateTime.Now),
                Kunde = (BillingAddress ?? ShippingAddress)?.ToAddress<Kunde>(email) ?? new Kunde(),
                Lieferanschrift = (ShippingAddress ?? BillingAddress)?.ToAddress<Anschrift>(email) ?? new Anschrift(),
                Artikel = new List<Artikel>(),
                Zahlungsart = Zahlungsart.Paypal,
                Bezahlt = true
            };
            decimal versand = 0;
            foreach (var unit in SellerUnits ?? new List<SellerUnit>())
            {
                var a = new Artikel
                {
                    ShopId = unit.UnitId,
                    ArtikelNummer = unit.OfferId,
                    Ean = unit.Item?.Ean?.FirstOrDefault(),
                    Name = unit.Item?.Title,
                    Preis = unit.Price / 100m,
                    Menge = 1,
                    OrderItemId = unit.OrderUnitId
                };
                a.GesamtPreis = a.Preis;
                versand += unit.ShippingRate / 100m;
                try
                {
                    UArtikel.UpdateFromShopId(unicorn, shop, a);
                }
                catch (Exception e)
                {
                    Log.Warning(e, shop);
                }
                o.Artikel.Add(a);
            }
            o.Versandkosten = versand;
            o.Gesamtkosten = o.Artikel.Sum(a => a.GesamtPreis) + versand;
            return o;
        }
    }

    public class MessageWrapper
    {
        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
