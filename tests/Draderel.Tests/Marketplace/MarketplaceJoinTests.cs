using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Draderel.Common;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Interface;
using Draderel.Marketplace.DaWanda;
using Draderel.Marketplace.Hood;
using Draderel.Marketplace.Rakuten;
using Xunit;

namespace Draderel.Tests.Marketplace
{
    public class MarketplaceJoinTests
    {
        [Fact]
        public void Rakuten_PostsToItsProxyUrlAndReadsTheKeyInfo()
        {
            // The connector posts every call to the proxyUrl its constructor names; here a local
            // listener stands in for that proxy.
            var port = FreePort();
            var connector = new RakutenConnector(new UShop { Marketplace = Marketplaces.Rakuten });
            typeof(RakutenConnector).GetField("proxyUrl", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(connector, $"http://127.0.0.1:{port}/rakutenproxy.php");
            var requests = new List<string>();
            var answers = new Queue<string>(new[]
            {
                "{\"result\":{\"success\":1,\"key\":{\"active\":1,\"permission\":{\"orders\":\"write\",\"products\":\"write\",\"categories\":\"write\"}}}}",
                "{\"result\":{\"success\":1,\"key\":{\"active\":1,\"permission\":{\"orders\":\"write\",\"products\":\"read\",\"categories\":\"write\"}}}}",
                "{\"result\":{\"success\":-1,\"errors\":{\"error\":{\"code\":16,\"message\":\"Authentifizierung fehlgeschlagen\"}}}}",
            });

            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                var server = Task.Run(() =>
                {
                    while (answers.Count > 0)
                    {
                        var context = listener.GetContext();
                        using (var reader = new StreamReader(context.Request.InputStream))
                            requests.Add(context.Request.Url.PathAndQuery + " " + reader.ReadToEnd());
                        var bytes = Encoding.UTF8.GetBytes(answers.Dequeue());
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                    }
                });

                Assert.True(connector.ValidateCredentials("key-1"));
                Assert.False(connector.ValidateCredentials("key-2"));
                Assert.False(connector.ValidateCredentials("key-3"));
                server.Wait(5000);
            }

            Assert.Equal("/rakutenproxy.php?method=misc%2FgetKeyInfo key=key-1&format=json", requests[0]);
            Assert.StartsWith("/rakutenproxy.php?method=misc%2FgetKeyInfo key=key-3", requests[2]);
        }

        [Fact]
        public void RakutenQuickUpdate_SendsThePriceWhenReducedPriceAndUvpEqualIt()
        {
            var port = FreePort();
            var connector = new RakutenConnector(new UShop { Marketplace = Marketplaces.Rakuten });
            typeof(RakutenConnector).GetField("proxyUrl", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(connector, $"http://127.0.0.1:{port}/rakutenproxy.php");
            var artikel = new Artikel { ShopId = "R-1", Preis = 12.50m, PreisReduziert = 12.50m, PreisUvp = 12.50m, Shops = null };
            string body = null;
            var succeeded = false;

            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                listener.Start();
                var server = Task.Run(() =>
                {
                    var context = listener.GetContext();
                    using (var reader = new StreamReader(context.Request.InputStream))
                        body = reader.ReadToEnd();
                    var bytes = Encoding.UTF8.GetBytes("{\"result\":{\"success\":1}}");
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                });

                connector.SetArtikelQuick(artikel, success => succeeded = true, errors => { });
                server.Wait(5000);
            }

            Assert.True(succeeded);
            Assert.Contains("&price=12.50", body);
        }

        [Fact]
        public void EnrichPrice_GivesVariantsWithoutPriceTheArticlePrice()
        {
            // MeinPaket's AddVako calls it when the connector holds no marketplace settings.
            var ohnePreis = new VakoArtikel { WawiId = 2 };
            var mitPreis = new VakoArtikel { WawiId = 3, Preis = 30m };
            var artikel = new Artikel { WawiId = 1, Preis = 20m, PreisReduziert = 15m };
            artikel.VakoArtikel.Add(ohnePreis);
            artikel.VakoArtikel.Add(mitPreis);

            artikel.EnrichPrice();

            Assert.Equal(20m, ohnePreis.Preis);
            Assert.Equal(15m, ohnePreis.FinalPreis);
            Assert.Equal(30m, mitPreis.Preis);
            Assert.Equal(0m, mitPreis.PreisReduziert);
        }

        [Fact]
        public void SortedImages_ReplaceTheArticleImages()
        {
            // The connectors assign the sorted images back to the article before the upload.
            var vorne = new ArtikelBild { Url = "vorne.jpg" };
            var hinten = new ArtikelBild { Url = "hinten.jpg" };
            var artikel = new Artikel { ArtikelBilder = new List<ArtikelBild> { hinten, vorne } };

            artikel.ArtikelBilder = new List<ArtikelBild> { vorne, hinten };

            Assert.Equal(new[] { "vorne.jpg", "hinten.jpg" }, artikel.ArtikelBilder.Select(bild => bild.Url));
        }

        [Fact]
        public void HoodOrders_AreHandedOnAsOpen()
        {
            // The Wawi import releases a paid order only while it is Offen or InBearbeitung.
            var answer = new XmlDocument();
            answer.LoadXml("<response><orders><order><details><orderID>H-7</orderID><shipCost>4.90</shipCost></details>"
                           + "<buyer><firstName>Eva</firstName><lastName>Muster</lastName></buyer></order></orders></response>");

            var bestellung = new HoodConnector(new UShop { Marketplace = Marketplaces.Hood }).ParseOrders(answer).Single();

            Assert.Equal("H-7", bestellung.ShopId);
            Assert.Equal(Status.Offen, bestellung.BestellStatus);
        }

        [Fact]
        public void DaWanda_GetArtikelEndsWhenTheListHoldsNoNewProduct()
        {
            // The product list is read without paging, so every call answers the same page.
            var port = FreePort();
            WebRequest.RegisterPrefix("https://de.dawanda.com/", new ToLocalhost(port));
            var artikel = new List<Artikel>();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add($"http://localhost:{port}/");
                listener.Start();
                Task.Run(() =>
                {
                    var bytes = Encoding.UTF8.GetBytes("<products><product id=\"P-1\" sku=\"11\"/><product id=\"P-2\" sku=\"x\"/></products>");
                    try
                    {
                        while (true)
                        {
                            var context = listener.GetContext();
                            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                            context.Response.Close();
                        }
                    }
                    catch (HttpListenerException) { }
                    catch (ObjectDisposedException) { }
                });

                var read = Task.Run(() => new DaWandaConnector(new UShop { Marketplace = Marketplaces.DaWanda }).GetArtikel(a => artikel.Add(a), false));
                Assert.True(read.Wait(5000));
            }

            Assert.Equal(new[] { "P-1", "P-2" }, artikel.Select(a => a.ShopId));
            Assert.Equal(new[] { 11L, -1L }, artikel.Select(a => a.WawiId));
        }

        [Fact]
        public void DaWanda_ValidateCredentialsRejectsAKeyTheApiAnswersUnauthorized()
        {
            var port = FreePort();
            WebRequest.RegisterPrefix("https://de.dawanda.com/", new ToLocalhost(port));
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add($"http://localhost:{port}/");
                listener.Start();
                var server = Task.Run(() =>
                {
                    var context = listener.GetContext();
                    context.Response.StatusCode = 401;
                    context.Response.Close();
                });

                Assert.False(new DaWandaConnector(new UShop { Marketplace = Marketplaces.DaWanda }).ValidateCredentials("wrong-key"));
                Assert.True(server.Wait(5000));
            }
        }

        /// <summary>
        /// Sends a request for a marketplace or carrier host to a listener on this machine instead; a prefix is
        /// registered once per process, so the port of the latest listener is used.
        /// </summary>
        internal class ToLocalhost : IWebRequestCreate
        {
            private static int port;
            public ToLocalhost(int port) { ToLocalhost.port = port; }
            public WebRequest Create(Uri uri) => WebRequest.CreateDefault(new Uri($"http://localhost:{port}{uri.PathAndQuery}"));
        }

        internal static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
