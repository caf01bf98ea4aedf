using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Draderel.Common;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Settings.Access;
using Draderel.Common.Settings.Shops;
using Draderel.Common.Utils;
using Draderel.Marketplace.Hood.Requests;
using Draderel.Utils;

namespace Draderel.Marketplace.Hood
{
    /// <summary>
    /// Hood.de: every call is one XML request of Hood/Requests sent to the Hood API; the requests
    /// answer the callbacks themselves.
    /// </summary>
    public class HoodConnector : MarketplaceConnector
    {
        /// <summary>
        /// Auction elements that take an article attribute's value as it is (matched by the
        /// attribute's title); all other attributes go to the generic product properties.
        /// </summary>
        internal readonly IEnumerable<string> keysWithoutDefinedValues = new List<string> { "manufacturer", "mpn", "isbn", "ean" };

        /// <summary>
        /// Auction elements that only take one of the listed values.
        /// </summary>
        internal readonly IEnumerable<KeyValuePair<string, List<string>>> keysWithDefinedValues = new List<KeyValuePair<string, List<string>>>
        {
            new KeyValuePair<string, List<string>>("condition", new List<string> { "new", "likeNew", "veryGood", "acceptable", "usedGood", "refurbished", "defect" })
        };

        public HoodConnector(UShop shop) : base(shop, "Hood", Features.Articles, Features.Orders)
        {
            SupportedZahlungsarten.Clear();
            SupportedZahlungsarten.AddRange(new[] { Zahlungsart.Paypal, Zahlungsart.Ueberweisung, Zahlungsart.Nachnahme, Zahlungsart.BarBeiAbholung });
        }

        public override void OnCreate()
        {
            base.OnCreate();
            re = SettingsConnector.LoadSettings(unicorn, Shop);
            var access = re.Access.To<HoodAccess>();
            HoodRequest.User = access?.User ?? string.Empty;
            HoodRequest.Password = access?.Password ?? string.Empty;
        }

        private T Prepare<T>(T request) where T : HoodRequest
        {
            switch (request)
            {
                case AuctionInsert insert:
                    insert.shop = Shop;
                    insert.unicorn = unicorn;
                    insert.Wawi = wawi;
                    insert.marketplaceSettings = rd;
                    insert.licencekey = licenceKey;
                    SetPayments(insert);
                    break;
                case AuctionUpdate update:
                    update.shop = Shop;
                    update.unicorn = unicorn;
                    update.Wawi = wawi;
                    update.marketplaceSettings = rd;
                    update.licencekey = licenceKey;
                    update.PayPal = SupportedZahlungsarten.Contains(Zahlungsart.Paypal);
                    update.WireTransfer = SupportedZahlungsarten.Contains(Zahlungsart.Ueberweisung);
                    update.CashOnDelivery = SupportedZahlungsarten.Contains(Zahlungsart.Nachnahme);
                    update.Cash = SupportedZahlungsarten.Contains(Zahlungsart.BarBeiAbholung);
                    break;
            }
            return request;
        }

        private void SetPayments(AuctionInsert insert)
        {
            insert.PayPal = SupportedZahlungsarten.Contains(Zahlungsart.Paypal);
            insert.WireTransfer = SupportedZahlungsarten.Contains(Zahlungsart.Ueberweisung);
            insert.CashOnDelivery = SupportedZahlungsarten.Contains(Zahlungsart.Nachnahme);
            insert.Cash = SupportedZahlungsarten.Contains(Zahlungsart.BarBeiAbholung);
        }

        public override void AddArtikel(Artikel artikel, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            var request = Prepare(new AuctionInsert(this));
            request.AddArtikel(new ResultTask<Artikel>(artikel, onSuccess, onError));
            request.Send(Shop);
        }

        public override void SetArtikel(Artikel artikel, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            var request = Prepare(new AuctionUpdate(this));
            request.AddArtikel(new ResultTask<Artikel>(artikel, onSuccess, onError));
            request.Send(Shop);
        }

        public override void SetArtikelQuick(Artikel artikel, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            var request = Prepare(new AuctionUpdate(this));
            request.quick = true;
            request.AddArtikel(new ResultTask<Artikel>(artikel, onSuccess, onError));
            request.Send(Shop);
        }

        public override void DeleteArtikel(Artikel artikel, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            var request = new AuctionDelete();
            request.AddArtikel(new ResultTask<Artikel>(artikel, onSuccess, onError));
            request.Send(Shop);
        }

        public override void AddArtikelBild(Artikel artikel, ArtikelBild artikelBild, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            var request = new AuctionInsertBild { shop = Shop, unicorn = unicorn, auctionID = artikel.ShopId };
            request.AddArtikel(artikel, artikelBild);
            request.Send(Shop);
            // The request stores the answer itself and gives the picture the auction id.
            if (artikelBild.ShopId.HasContent())
                onSuccess(artikelBild.ShopId);
            else
                onError(new ItemError("Hood did not accept the picture", false).ToList());
        }

        public override void AddKategorie(Kategorie kategorie, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            new ShopCategoriesInsert(new ResultTask<Kategorie>(kategorie, onSuccess, onError)).Send(Shop);
        }

        public override void SetKategorie(Kategorie kategorie, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            new ShopCategoriesUpdate(new ResultTask<Kategorie>(kategorie, onSuccess, onError)).Send(Shop);
        }

        public override void DeleteKategorie(Kategorie kategorie, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            new ShopCategoriesDelete(new ResultTask<Kategorie>(kategorie, onSuccess, onError)).Send(Shop);
        }

        public override void SetBezahlt(BestellungsInfo info, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            new UpdateOrderStatus(new ResultTask<BestellungsInfo>(info, onSuccess, onError)).Send(Shop);
        }

        public override void SetVersendet(BestellVersandInfo info, Action<VersandInfo> onSuccess, Action<List<ItemError>> onError)
        {
            new UpdateOrderStatus(new ResultTask<BestellVersandInfo, VersandInfo, List<ItemError>>(info, onSuccess, onError), Shop).Send(Shop);
        }

        public override void SetStorno(Storno info, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            new UpdateOrderStatus(new ResultTask<Storno>(info, onSuccess, onError)).Send(Shop);
        }

        public override void SetFeedback(Bestellung bestellung, string feedback, Action<string> onSuccess, Action<List<ItemError>> onError)
        {
            new RateBuyer(new ResultTask<Bestellung>(bestellung, onSuccess, onError)) { Feedback = feedback }.Send(Shop);
        }

        public override bool ValidateCredentials(ShopSettings shopSettings)
        {
            var access = shopSettings?.Access.To<HoodAccess>();
            if (access == null || !access.User.HasContent()) return false;
            HoodRequest.User = access.User;
            HoodRequest.Password = access.Password;
            var valid = false;
            new AccountValidate(maxProducts => valid = true).Send(Shop);
            return valid;
        }

        /// <summary>
        /// Orders of the configured number of days, read from Hood's orderList answer.
        /// </summary>
        public override List<Bestellung> Bestellungen
        {
            get
            {
                var request = new OrderList { DateFrom = DateTime.Now.AddDays(-re.BestellungZeitraum).ToString("MM/dd/yyyy", CultureInfo.InvariantCulture) };
                request.Send(Shop);
                return ParseOrders(request.ResponseOrder);
            }
        }

        internal List<Bestellung> ParseOrders(XmlDocument response)
        {
            var bestellungen = new List<Bestellung>();
            if (response == null) return bestellungen;
            foreach (XmlNode order in response.SelectNodes("//orders/order"))
            {
                try
                {
                    var details = order.SelectSingleNode("details") ?? order;
                    var bestellung = new Bestellung
                    {
                        Shop = Shop.Convert(),
                        ShopId = Text(details, "orderID"),
                        Bestelldatum = TextUtils.CatchParseErrors(Text(details, "date"), s => DateTime.Parse(s, CultureInfo.InvariantCulture), DateTime.Now),
                        BestellStatus = Status.Offen,
                        Kunde = Address<Kunde>(order.SelectSingleNode("buyer")),
                        Lieferanschrift = Address<Anschrift>(order.SelectSingleNode("shipAddress") ?? order.SelectSingleNode("buyer")),
                        Versandkosten = Amount(details, "shipCost"),
                        Artikel = new List<Artikel>()
                    };
                    foreach (XmlNode item in order.SelectNodes("orderItems/item"))
                    {
                        var artikel = new Artikel
                        {
                            ShopId = Text(item, "prodID"),
                            ArtikelNummer = Text(item, "itemNumber"),
                            Name = Text(item, "prodName"),
                            Menge = (long)Amount(item, "quantity"),
                            Preis = Amount(item, "price")
                        };
                        artikel.GesamtPreis = artikel.Preis * artikel.Menge;
                        ExceptionUtils.DoCatched(() => UArtikel.UpdateFromShopId(unicorn, Shop, artikel));
                        bestellung.Artikel.Add(artikel);
                    }
                    bestellung.Gesamtkosten = bestellung.Artikel.Sum(a => a.GesamtPreis) + bestellung.Versandkosten;
                    bestellungen.Add(bestellung);
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, Shop);
                }
            }
            return bestellungen;
        }

        private static string Text(XmlNode node, string name)
        {
            return node?.SelectSingleNode(name)?.InnerText.Trim();
        }

        private static decimal Amount(XmlNode node, string name)
        {
            return decimal.TryParse(Text(node, name), NumberStyles.Any, CultureInfo.InvariantCulture, out var value) ? value : 0m;
        }

        private static T Address<T>(XmlNode node) where T : Anschrift, new()
        {
            return new T
            {
                Vorname = Text(node, "firstName"),
                Nachname = Text(node, "lastName"),
                Firma = Text(node, "company"),
                Email = Text(node, "email"),
                Telefon = Text(node, "phone"),
                Adresse = new Adresse
                {
                    Straße = Text(node, "address"),
                    PLZ = Text(node, "zip"),
                    Ort = Text(node, "city"),
                    Land = Land.GetLandFromIso(Text(node, "countryTwoDigit"))
                }
            };
        }

        public override List<ArtikelBaseFields> AssertBase()
        {
            return new List<ArtikelBaseFields>();
        }

        public override List<ArtikelFields> AssertArtikel()
        {
            return new List<ArtikelFields>();
        }

        public override List<KategorieFields> AssertKategorien()
        {
            return new List<KategorieFields>();
        }
    }
}
