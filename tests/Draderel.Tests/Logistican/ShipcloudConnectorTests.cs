using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exceptions;
using Draderel.Common.Exchange.Logistiker;
using Draderel.Common.Interface;
using Draderel.Logistican;
using Draderel.Logistican.shipcloud;
using Draderel.Tests.Marketplace;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Draderel.Tests.Logistican
{
    public class ShipcloudConnectorTests
    {
        /// <summary>
        /// A started listener on a free local port that receives the connector's shipcloud requests.
        /// </summary>
        private static HttpListener ListenInsteadOfShipcloud()
        {
            var port = MarketplaceJoinTests.FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://localhost:{port}/");
            listener.Start();
            WebRequest.RegisterPrefix("https://" + ShipcloudConnector.APIURL + "/", new MarketplaceJoinTests.ToLocalhost(port));
            return listener;
        }

        [Fact]
        public void CreateLabelPostsTheShipmentAndReadsTheAnswer()
        {
            var listener = ListenInsteadOfShipcloud();

            string path = null, body = null, affiliate = null;
            var server = new Thread(() =>
            {
                var context = listener.GetContext();
                path = context.Request.Url.AbsolutePath;
                affiliate = context.Request.Headers["Affiliate-ID"];
                body = new StreamReader(context.Request.InputStream).ReadToEnd();
                var answer = Encoding.UTF8.GetBytes("{\"id\":\"3a186c51d4281acb\",\"carrier_tracking_no\":\"84168117830018\",\"label_url\":\"https://cdn.example/label.pdf\",\"price\":3.4}");
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            });
            server.Start();

            var labelInfo = new LabelInfo
            {
                Logistiker = new DHL(),
                ReferenzNummer = "AU-1042",
                Weight = 3350,
                Lieferanschrift = new Anschrift
                {
                    Firma = "Muster GmbH", Vorname = "Erika", Nachname = "Muster",
                    Adresse = new Adresse { Straße = "Hauptstraße", Hausnummer = "5a", PLZ = "10115", Ort = "Berlin", Land = Land.DE }
                },
                Parcels = new[]
                {
                    new Parcel { Active = true, Length = 25, Width = 17, Height = 10 },
                    new Parcel { Active = true, Chosen = true, Length = 40, Width = 30, Height = 20 }
                }
            };
            LabelInfo created = null;
            List<ItemError> errors = null;
            new ShipcloudConnector(new UShop()).CreateLabel(labelInfo, l => created = l, e => errors = e);
            server.Join(5000);
            listener.Stop();

            Assert.Null(errors);
            Assert.Equal("/v1/shipments", path);
            Assert.Equal("<AFFILIATE_ID>", affiliate);
            var json = JObject.Parse(body);
            Assert.Equal("dhl", (string)json["carrier"]);
            Assert.Equal("standard", (string)json["service"]);
            Assert.Equal("AU-1042", (string)json["reference_number"]);
            Assert.Equal(40, (int)json["package"]["length"]);
            Assert.Equal(30, (int)json["package"]["width"]);
            Assert.Equal(20, (int)json["package"]["height"]);
            Assert.Equal(3.35, (double)json["package"]["weight"], 3);
            Assert.Equal("DE", (string)json["to"]["country"]);
            Assert.Equal("Hauptstraße", (string)json["to"]["street"]);
            Assert.Equal("5a", (string)json["to"]["street_no"]);
            Assert.Same(labelInfo, created);
            Assert.Equal("3a186c51d4281acb", created.ShopId);
            Assert.Equal("84168117830018", created.TrackingId);
            Assert.Equal("https://cdn.example/label.pdf", created.LabelUrl);
        }

        [Fact]
        public void CreateLabelSignsWithItsOwnKeyAfterAnotherConnectorWasRefusedAKey()
        {
            var listener = ListenInsteadOfShipcloud();

            string authorization = null;
            var server = new Thread(() =>
            {
                foreach (var answer in new[] { "{\"error\":\"unauthorized\"}", "{\"id\":\"3a186c51d4281acb\"}" })
                {
                    var context = listener.GetContext();
                    authorization = context.Request.Headers["Authorization"];
                    var bytes = Encoding.UTF8.GetBytes(answer);
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            });
            server.Start();

            var connector = new ShipcloudConnector(new UShop());
            Assert.False(new ShipcloudConnector(new UShop()).CheckCredentials("key-of-another-shop"));
            var labelInfo = new LabelInfo
            {
                Logistiker = new DHL(),
                Lieferanschrift = new Anschrift { Firma = "Muster GmbH", Adresse = new Adresse { Straße = "Hauptstraße", Land = Land.DE } },
                Parcels = new[] { new Parcel { Active = true, Chosen = true, Length = 40, Width = 30, Height = 20 } }
            };
            connector.CreateLabel(labelInfo, l => { }, e => { });
            server.Join(5000);
            listener.Stop();

            Assert.Equal("Basic " + Convert.ToBase64String(Encoding.Default.GetBytes(":")), authorization);
        }
    }
}
