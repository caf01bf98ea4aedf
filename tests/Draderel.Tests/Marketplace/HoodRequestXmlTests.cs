using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using Draderel.Common;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Settings;
using Draderel.Marketplace.Hood;
using Xunit;

namespace Draderel.Tests.Marketplace
{
    public class HoodRequestXmlTests
    {
        [Fact]
        public void AuctionDelete_BuildsApiEnvelopeWithAuctionIds()
        {
            // The Hood requests are internal to the marketplace assembly; they are built through
            // reflection exactly as HoodConnector.DeleteArtikel builds them, but not sent.
            var assembly = typeof(HoodConnector).Assembly;
            var requestType = assembly.GetType("Draderel.Marketplace.Hood.Requests.AuctionDelete", true);
            var baseType = assembly.GetType("Draderel.Marketplace.Hood.Requests.HoodRequest", true);
            baseType.GetProperty("User").SetValue(null, "hood-user");
            baseType.GetProperty("Password").SetValue(null, "secret");

            var request = Activator.CreateInstance(requestType, true);
            foreach (var shopId in new[] { "1001", "1002" })
            {
                var task = new ResultTask<Artikel>(new Artikel { ShopId = shopId }, s => { }, e => { });
                requestType.GetMethod("AddArtikel").Invoke(request, new object[] { task });
            }
            var toXml = requestType.GetMethod("ToXml", BindingFlags.Instance | BindingFlags.NonPublic);
            var doc = (XmlDocument)toXml.Invoke(request, new object[] { new UShop() });

            Assert.Equal("auctionDelete", doc.SelectSingleNode("/api/function").InnerText);
            Assert.Equal("hood-user", doc.SelectSingleNode("/api/accountName").InnerText);
            Assert.Equal("secret", doc.SelectSingleNode("/api/accountPass").InnerText);
            var ids = doc.SelectNodes("/api/auctions/auction/auctionID");
            Assert.Equal(2, ids.Count);
            Assert.Equal("1001", ids[0].InnerText);
            Assert.Equal("1002", ids[1].InnerText);
            Assert.Equal(2, (int)baseType.GetProperty("AuctionsCount").GetValue(request));
        }

        [Fact]
        public void AuctionUpdate_QuickSendsPriceAndQuantity()
        {
            // The shop settings are read once and kept per shop id; the test fills that cache.
            var cache = typeof(SettingsConnector).GetProperty("shopSettingsCache", BindingFlags.NonPublic | BindingFlags.Static);
            if (cache.GetValue(null) == null)
                cache.SetValue(null, new Dictionary<long, ShopSettings>());
            var shop = new UShop { Id = -4721 };
            ((Dictionary<long, ShopSettings>) cache.GetValue(null))[shop.Id] = new ShopSettings();
            var requestType = typeof(HoodConnector).Assembly.GetType("Draderel.Marketplace.Hood.Requests.AuctionUpdate", true);
            var request = Activator.CreateInstance(requestType, new HoodConnector(shop));
            requestType.GetProperty("quick").SetValue(request, true);
            var artikel = new Artikel { ShopId = "2001", Preis = 12.5m, LagerbestandWawi = 3, MwSt = Steuer.MwSt19 };
            requestType.GetMethod("AddArtikel").Invoke(request, new object[] { new ResultTask<Artikel>(artikel, s => { }, e => { }) });

            var toXml = requestType.GetMethod("ToXml", BindingFlags.Instance | BindingFlags.NonPublic);
            var doc = (XmlDocument)toXml.Invoke(request, new object[] { shop });

            Assert.Equal(12.5m.ToString("0.00"), doc.SelectSingleNode("/api/auctions/auction/priceBuyNow")?.InnerText);
            Assert.Equal("3", doc.SelectSingleNode("/api/auctions/auction/quantity")?.InnerText);
        }

        [Fact]
        public void AuctionUpdate_SavesNoVariantOfAFailedProduct()
        {
            var shop = new UShop { Id = -4722 };
            var requestType = typeof(HoodConnector).Assembly.GetType("Draderel.Marketplace.Hood.Requests.AuctionUpdate", true);
            var request = Activator.CreateInstance(requestType, new HoodConnector(shop));
            var results = new List<string>();
            var confirmed = new Artikel { WawiId = 30, ShopId = "3001" };
            var failed = new Artikel { WawiId = 31, ShopId = "3002" };
            failed.VakoArtikel.Add(new VakoArtikel(failed, false) { WawiId = 32 });
            requestType.GetMethod("AddArtikel").Invoke(request, new object[] { new ResultTask<Artikel>(confirmed, s => results.Add("ok 3001"), e => results.Add("error 3001")) });
            requestType.GetMethod("AddArtikel").Invoke(request, new object[] { new ResultTask<Artikel>(failed, s => results.Add("ok 3002"), e => results.Add("error 3002: " + e[0].Message)) });
            // The failed product's variant was sent in the request, as ToXml records it.
            ((List<VakoArtikel>)requestType.GetField("vakoList", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(request)).Add(failed.VakoArtikel[0]);
            var response = new XmlDocument();
            response.LoadXml("<response><auction><status>success</status><auctionID>3001</auctionID></auction>"
                + "<auction><status>error</status><auctionID>3002</auctionID><itemError>bad price</itemError></auction></response>");

            // There is no database here: saving the failed product's variant would throw before
            // the failed product is answered.
            requestType.GetMethod("ParseResponse", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(request, new object[] { response });

            Assert.Equal(new[] { "ok 3001", "error 3002: bad price" }, results);
        }
    }
}
