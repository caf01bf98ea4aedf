using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Interface;
using Draderel.Common.Settings;
using Draderel.Common.Settings.Shops;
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
    }
}
