using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using Draderel.Common;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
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
    }
}
