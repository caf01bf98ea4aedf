using System.Xml.Linq;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Interface;
using Draderel.Common.Settings;
using Draderel.Common.Settings.Shops;
using Draderel.Marketplace.Check24.Helper;
using Draderel.Marketplace.Exchange.OpenTrans.v2._1;
using Draderel.Marketplace.Idealo;
using Newtonsoft.Json;
using Xunit;

namespace Draderel.Tests.Marketplace
{
    public class IdealoOrderTests
    {
        private const string Json = @"{
            ""order_number"": ""IDL-4711"",
            ""created_at"": ""2024-03-05T10:15:00Z"",
            ""status"": ""PROCESSING"",
            ""currency"": ""EUR"",
            ""total_price"": 27.90,
            ""total_shipping"": 4.90,
            ""vat_rate"": 19,
            ""customer"": { ""email"": ""kunde@example.org"", ""phone"": ""0301234"" },
            ""billing_address"": { ""given_name"": ""Erika"", ""family_name"": ""Muster"", ""address1"": ""Hauptstr. 1"", ""zip"": ""10115"", ""city"": ""Berlin"", ""country"": ""DE"", ""salutation"": ""MRS"" },
            ""line_items"": [ { ""sku"": ""A-1"", ""title"": ""Tasse"", ""quantity"": 2, ""price"": 23.00, ""item_price"": 11.50 } ],
            ""payment"": { ""payment_method"": ""PAYPAL"", ""transaction_id"": ""TX-9"" }
        }";

        [Fact]
        public void OrderJson_IsMappedToBestellung()
        {
            var shop = new UShop { Id = 7, Marketplace = Marketplaces.Idealo };
            var order = JsonConvert.DeserializeObject<IdealoOrder>(Json);

            var bestellung = order.ToBestellung(new DatabaseConnector(), shop, new ShopSettings(), new IdealoShopSettings());

            Assert.Equal("IDL-4711", bestellung.ShopId);
            Assert.Equal(27.90m, bestellung.Gesamtkosten);
            Assert.Equal(4.90m, bestellung.Versandkosten);
            Assert.Equal(Zahlungsart.Idealo_Paypal, bestellung.Zahlungsart);
            Assert.Equal("TX-9", bestellung.ZahlungsTransactionId);
            // Only a billing address came, so it fills the delivery address too.
            Assert.Equal("Muster", bestellung.Kunde.Nachname);
            Assert.Equal("Muster", bestellung.Lieferanschrift.Nachname);
            Assert.Equal("kunde@example.org", bestellung.Lieferanschrift.Email);
            var artikel = Assert.Single(bestellung.Artikel);
            Assert.Equal("A-1", artikel.ArtikelNummer);
            Assert.Equal(2, artikel.Menge);
            // Quantity above one takes the per-item price.
            Assert.Equal(11.50m, artikel.Preis);
            Assert.Equal(23.00m, artikel.GesamtPreis);
        }

        [Fact]
        public void Check24OrderWithoutRemarksOrCardData_IsMappedToBestellung()
        {
            const string party = "<PARTIES><PARTY><PARTY_ID>K-1</PARTY_ID><PARTY_ROLE>invoice</PARTY_ROLE>"
                                 + "<ADDRESS><NAME>Erika Muster</NAME><STREET>Hauptstr. 1</STREET><ZIP>10115</ZIP><CITY>Berlin</CITY><COUNTRY_CODED>DE</COUNTRY_CODED>"
                                 + "<CONTACT_DETAILS><CONTACT_SURNAME>Muster</CONTACT_SURNAME></CONTACT_DETAILS></ADDRESS></PARTY></PARTIES>";
            const string items = "</ORDER_INFO></ORDER_HEADER><ORDER_ITEM_LIST><ORDER_ITEM><PRODUCT_ID><SUPPLIER_PID>A-1</SUPPLIER_PID></PRODUCT_ID>"
                                 + "<QUANTITY>2</QUANTITY><PRODUCT_PRICE_FIX><PRICE_AMOUNT>11.50</PRICE_AMOUNT></PRODUCT_PRICE_FIX></ORDER_ITEM></ORDER_ITEM_LIST></ORDER>";
            var shop = new UShop { Id = 7, Marketplace = Marketplaces.Check24 };

            // One order has no REMARKS at all; the other names card payment but carries no card.
            var ohneBemerkung = Check24Order.Convert(shop, new ShopSettings(), Order.Load(XDocument.Parse(
                "<ORDER><ORDER_HEADER><ORDER_INFO><ORDER_ID>C24-1</ORDER_ID>" + party + items)));
            var ohneKarte = Check24Order.Convert(shop, new ShopSettings(), Order.Load(XDocument.Parse(
                "<ORDER><ORDER_HEADER><ORDER_INFO><ORDER_ID>C24-2</ORDER_ID><PAYMENT><CASH/></PAYMENT><REMARKS type=\"payment_type\">card</REMARKS>"
                + party + items)));

            Assert.Equal("C24-1", ohneBemerkung.ShopId);
            Assert.Equal(Zahlungsart.Check24, ohneBemerkung.Zahlungsart);
            Assert.Equal("Muster", ohneBemerkung.Kunde.Nachname);
            Assert.Equal(23.00m, Assert.Single(ohneBemerkung.Artikel).GesamtPreis);
            Assert.Equal("C24-2", ohneKarte.ShopId);
            Assert.Equal(Zahlungsart.Kreditkarte, ohneKarte.Zahlungsart);
        }
    }
}
