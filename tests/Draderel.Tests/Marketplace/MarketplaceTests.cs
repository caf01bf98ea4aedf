using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using Draderel.Common;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Exceptions;
using Draderel.Common.Interface;
using Draderel.Common.Settings;
using Draderel.Common.Settings.Access;
using Draderel.Marketplace;
using Draderel.Marketplace.CDiscount;
using Draderel.Marketplace.DaWanda;
using Draderel.Marketplace.Dummy;
using Draderel.Marketplace.MeinPaket;
using Comunication = Draderel.Marketplace.MeinPaket.Comunication;
using Draderel.Marketplace.MeinPaket.Xml.Requests.Notification;
using Draderel.Marketplace.MeinPaket.Xml.Requests.Upload;
using Draderel.Marketplace.Rakuten;
using Xunit;

namespace Draderel.Tests.Marketplace
{
    public class MarketplaceTests
    {
        [Theory]
        [InlineData(Marketplaces.CDiscount, typeof(CdiscountConnector))]
        [InlineData(Marketplaces.Rakuten, typeof(RakutenConnector))]
        [InlineData(Marketplaces.MeinPaket, typeof(MeinPaketConnector))]
        [InlineData(Marketplaces.Amazon, typeof(DummyConnector))]
        public void Create_FindsTheConnectorOfTheMarketplaceElseDummy(Marketplaces marketplace, Type expected)
        {
            var connector = MarketplaceConnectors.Create(new UShop { Marketplace = marketplace });

            Assert.IsType(expected, connector);
        }

        [Fact]
        public void BatchList_HandsOnFullBatchesAndTheRestOnFlush()
        {
            var batches = new List<List<string>>();
            var list = new BatchList<string>(2, batch => batches.Add(batch.Select(task => task.Item).ToList()));

            foreach (var item in new[] { "a", "b", "c" })
                list.Add(item, success => { }, errors => { });
            Assert.Single(batches);
            list.Flush();
            list.Flush();

            Assert.Equal(new[] { "a", "b" }, batches[0]);
            Assert.Equal(new[] { "c" }, batches[1]);
            Assert.Equal(2, batches.Count);
        }

        [Fact]
        public void CdiscountDeliveryInfo_ReadsThePricesOfItsMode()
        {
            var attribute = new List<ArtikelAttribut>
            {
                new ArtikelAttribut { Titel = "DeliveryComfortMain", Wert = "12" },
                new ArtikelAttribut { Titel = "DeliveryComfortAdditional", Wert = "3" },
            };

            var comfort = new DeliveryInfo(DeliveryModes.Comfort, attribute);
            var express = new DeliveryInfo(DeliveryModes.Express, attribute);

            Assert.Equal("BigParcelComfort", comfort.ModeString);
            Assert.Equal(12m, comfort.Main);
            Assert.Equal(3m, comfort.Additional);
            Assert.Equal(-1m, express.Main);
        }

        [Fact]
        public void CdiscountConverters_MapConditionAndOrderState()
        {
            Assert.Equal(CDiscountAPI.ProductConditionEnum.New, CdiscountConverters.ConvertProductCondition(Condition.neu));
            Assert.Equal(CDiscountAPI.ProductConditionEnum.LikeNew, CdiscountConverters.ConvertProductCondition(Condition.OVP));
            Assert.Equal(CDiscountAPI.ProductConditionEnum.GoodState, CdiscountConverters.ConvertProductCondition(Condition.Gebrauchsspuren));
            Assert.Equal(CDiscountAPI.ProductConditionEnum.None, CdiscountConverters.ConvertProductCondition(Condition.defekt));
            Assert.Equal(Status.Storniert, CdiscountConverters.ConvertOrderState(CDiscountAPI.OrderStateEnum.RefusedBySeller));
            Assert.Equal(Status.Abgeschlossen, CdiscountConverters.ConvertOrderState(CDiscountAPI.OrderStateEnum.Shipped));
            Assert.Equal(Status.InBearbeitung, CdiscountConverters.ConvertOrderState(null));
        }

        [Fact]
        public void CdiscountArtikel_KeepsTheCDiscountFlagAndSendsTheArticleFields()
        {
            var flagged = new CdiscountArtikel { ArtikelAttribute = new List<ArtikelAttribut> { new ArtikelAttribut { Titel = "CDiscount", Wert = "true" } } };
            Assert.Equal("Yes", flagged.CDiscount);
            Assert.Equal("Yes", flagged.CDiscount);
            Assert.Equal("Yes", new CdiscountArtikel { ArtikelAttribute = new List<ArtikelAttribut>() }.CDiscount);

            var artikel = new Artikel { WawiId = 42, Name = "Teekanne", Beschreibung = "Eine Kanne", KurzBeschreibung = "Kanne" };
            var create = typeof(CdiscountProducts).GetMethod("CreateXElementProductFromArtikel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            var product = (System.Xml.Linq.XElement)create.Invoke(null, new object[] { artikel });

            Assert.Equal("Teekanne", (string)product.Attribute("LongLabel"));
            Assert.Equal("Kanne", (string)product.Attribute("ShortLabel"));
            Assert.Equal("Eine Kanne", (string)product.Attribute("Description"));
            Assert.Equal("Standard", (string)product.Attribute("ProductKind"));
            Assert.Equal("42", (string)product.Attribute("SellerProductId"));
        }

        [Fact]
        public void MeinPaketXml_BuildsTheArticleAndParsesTheAnswer()
        {
            var artikel = new Artikel { ShopId = "A-1", Ean = "4006381333931", Name = "Teekanne", ArtikelNummer = "TK1", LagerbestandWawi = 25.5m };
            artikel.Beschreibung = "Eine Kanne";
            artikel.Kategorien = new List<Kategorie> { new Kategorie { ShopId = "K-7" } };
            var request = new ProductRequest();
            request.Artikel.Add(new ResultTask<Artikel>(artikel, s => { }, e => { }));
            var document = new XmlDocument();

            var nodes = request.CreateContentNodes(document, null, null);

            var description = (XmlElement)nodes[0].FirstChild;
            Assert.Equal("descriptions", nodes[0].Name);
            Assert.Equal("A-1", description["common:productId"].InnerText);
            Assert.Equal("Teekanne", description["name"].InnerText);
            Assert.Equal("K-7", ((XmlElement)description.GetElementsByTagName("shopCategory")[0]).GetAttribute("code"));
            Assert.Equal("25", ((XmlElement)nodes[1].FirstChild)["availability"].InnerText);

            var answer = "<uploadResponse xmlns=\"http://www.meinpaket.de/xsd/dietmar/1.0/products\" xmlns:common=\"http://www.meinpaket.de/xsd/dietmar/1.0/common\">"
                         + "<confirmation><productOffer><common:productId>A-1</common:productId></productOffer></confirmation>"
                         + "<error><productDescription><common:productId>B-2</common:productId></productDescription><errorCode>4711</errorCode><errorMessage>EAN ungültig</errorMessage></error>"
                         + "</uploadResponse>";
            var response = new UploadResponse();
            response.Parse(null, null, answer);

            Assert.Equal(new[] { "A-1" }, response.Confirmations);
            Assert.Equal("B-2", response.Errors.Single().Id);
            Assert.Equal("4711", response.Errors.Single().Code);
        }

        [Fact]
        public void MeinPaketConsignments_ConfirmsTheOrderOfTheDeliveryNote()
        {
            var info = new BestellVersandInfo(new Bestellung { ShopId = "O-1" });
            info.LieferscheinVersandInfos.Add(new LieferscheinVersandInfo { WawiId = 5 });
            var confirmed = 0;
            var request = new ConsignmentsRequest();
            request.BestellVersandInfos.Add(new ResultTask<BestellVersandInfo, VersandInfo, List<ItemError>>(info, v => confirmed++, e => { }));
            var answer = "<notificationResponse xmlns=\"http://www.meinpaket.de/xsd/dietmar/1.0/orders\">"
                         + "<confirmation><consignment><consignmentId>5</consignmentId></consignment></confirmation></notificationResponse>";
            var response = new ConsignmentsResponse();
            response.Parse(null, null, answer);

            response.ProcessResults(request);

            Assert.Equal(1, confirmed);
        }

        [Fact]
        public void MeinPaketUploadRequest_FailsAnItemWhoseResendThrows()
        {
            // A bare connector has no shop settings, so the resent delete throws.
            var connector = new MeinPaketConnector(new UShop { Marketplace = Marketplaces.MeinPaket });
            var artikel = new Artikel { ShopId = Artikel.RawPrefix + "A1", WawiId = 5 };
            List<ItemError> errors = null;
            var request = new Comunication.UploadRequest(new MeinPaketAccess(), UploadType.Del, null, connector);
            request.Delete(new List<ResultTask<Artikel>> { new ResultTask<Artikel>(artikel, s => { }, e => errors = e) });
            var error = new Comunication.UploadError { ErrorCode = "X", ErrorMessage = "Fehler", ProductDeletion = new Comunication.ProductDeletion { ProductId = artikel.ShopId } };

            request.Handle(new Comunication.UploadResponse { Errors = new List<Comunication.UploadError> { error } }, new UShop());

            Assert.NotNull(errors);
        }

        [Theory]
        [InlineData("qm", 2.0, "squaremeter", 2000)]
        [InlineData("mm", 500.0, "m", 500000)]
        public void DaWandaArtikelXml_SendsTheBasePriceInItsOwnUnit(string unit, double volume, string expectedUnit, int expectedMilliUnits)
        {
            var connector = new DaWandaConnector(new UShop { Marketplace = Marketplaces.DaWanda });
            typeof(MarketplaceConnector).GetField("appSettings", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(connector, new ApplicationSettings());
            var artikel = new Artikel { Name = "Stoff", PicturesLoaded = true, Grundpreis = Grundpreis.Create(unit, volume) };
            artikel.FunktionsAttribute["versandprofil"] = "7";
            var build = typeof(DaWandaConnector).GetMethod("BuildArtikelXml", BindingFlags.NonPublic | BindingFlags.Instance);

            var xml = (XmlDocument)build.Invoke(connector, new object[] { artikel, UploadType.Add, false, (Action<List<ItemError>>)(e => { }), true });

            var basePrice = (XmlElement)xml.GetElementsByTagName("base_price_information")[0];
            Assert.Equal(expectedUnit, basePrice.GetAttribute("unit"));
            Assert.Equal(expectedMilliUnits.ToString(), basePrice.GetAttribute("milli_units_per_item"));
        }

        [Fact]
        public void MeinPaketAddVako_FailsAVariantWithoutStock()
        {
            var connector = new MeinPaketConnector(new UShop { Marketplace = Marketplaces.MeinPaket });
            typeof(MeinPaketConnector).GetField("access", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(connector, new MeinPaketAccess());
            List<ItemError> errors = null;
            var task = new ResultTask<VakoArtikel>(new VakoArtikel { PicturesLoaded = true, Shops = null }, s => { }, e => errors = e);

            connector.AddVako(new Artikel(), new List<ResultTask<VakoArtikel>> { task });

            Assert.Equal(ItemError.Artikel.Allgemeines.ArticleHasNoStock.Code, errors?.Single().Code);
        }
    }
}
