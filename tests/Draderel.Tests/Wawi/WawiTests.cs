using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Interface;
using Draderel.Common.Settings;
using Draderel.Wawi.JTL;
using Draderel.Wawi.JTL.NewTable;
using Xunit;

namespace Draderel.Tests.Wawi
{
	public class WawiTests
	{
		[Fact]
		public void TaxMaths_NettoBruttoAndRate()
		{
			Assert.Equal(100m, JtlConnector.CalcNetto(119m, 19m));
			Assert.Equal(119m, JtlConnector.CalcBrutto(100m, Steuer.MwSt19));
			Assert.Equal(50m, JtlConnector.CalcNetto(50m, Steuer.NoMwSt));
			Assert.Same(Steuer.MwSt19, JtlConnector.CalcSteuer(100, 119));
			Assert.Same(Steuer.NoMwSt, JtlConnector.CalcSteuer(10, 10.00001));
			Assert.Same(Steuer.Undefined, JtlConnector.CalcSteuer(120, 119));
		}

		[Fact]
		public void ArticleCodes_OnlyValidEanUpcAndIsbnCheckDigitsPass()
		{
			Assert.Equal("4006381333931", new TArtikel { Barcode = "4006381333931" }.Barcode);
			Assert.Null(new TArtikel { Barcode = "4006381333932" }.Barcode);
			Assert.Equal("96385074", new TArtikel { Barcode = "96385074" }.Barcode);
			Assert.Equal("036000291452", new TArtikel { UPC = "036000291452" }.UPC);
			Assert.Null(new TArtikel { UPC = "036000291453" }.UPC);
			// Old schema. GS1 weighting: the rightmost data digit has weight 3, whatever the length.
			Assert.Equal("73513537", new Draderel.Wawi.JTL.Table.TArtikel2 { Barcode = "73513537" }.Barcode);
			Assert.Equal("10012345678902", new Draderel.Wawi.JTL.Table.TArtikel2 { Barcode = "10012345678902" }.Barcode);
			Assert.Null(new Draderel.Wawi.JTL.Table.TArtikel2 { Barcode = "10012345678904" }.Barcode);

			var isbn10 = typeof(TArtikel).GetMethod("BuildIsbn10Checksum", BindingFlags.NonPublic | BindingFlags.Static);
			var isbn13 = typeof(TArtikel).GetMethod("BuildIsbn13Checksum", BindingFlags.NonPublic | BindingFlags.Static);
			Assert.Equal("2", isbn10.Invoke(null, new object[] { "0-306-40615" }));
			Assert.Equal("7", isbn13.Invoke(null, new object[] { "978-0-306-40615" }));
		}

		[Fact]
		public void GenerateVakos_TakesTheValueEanOnlyWhenItIsOwnOrSharedByAllValues()
		{
			// The shop settings are read once and kept per shop id; the test fills that cache.
			var cache = typeof(SettingsConnector).GetProperty("shopSettingsCache", BindingFlags.NonPublic | BindingFlags.Static);
			if (cache.GetValue(null) == null)
				cache.SetValue(null, new Dictionary<long, ShopSettings>());
			var shop = new UShop { Id = -4713 };
			((Dictionary<long, ShopSettings>) cache.GetValue(null))[shop.Id] = new ShopSettings();
			var generate = typeof(TArtikel).GetMethod("GenerateVakosFromVariation", BindingFlags.NonPublic | BindingFlags.Static);
			List<VakoArtikel> Generate(string parentEan, params string[][] eans)
			{
				var artikel = new Artikel { WawiId = 1, Ean = parentEan, Shops = new List<WawiShop> { new WawiShop() } };
				var werte = new List<List<Eigenschaftswert>>();
				foreach (var valueEans in eans)
				{
					artikel.EigenschaftenNamen.Add(new EigenschaftBase { Name = "E" + werte.Count });
					werte.Add(valueEans.Select(ean => new Eigenschaftswert { Ean = ean }).ToList());
				}
				return (List<VakoArtikel>) generate.Invoke(null, new object[] { new DatabaseConnector(), new DatabaseConnector(), shop, artikel, werte, new List<Features>() });
			}

			// One property: each variant keeps its value's EAN. Several: the EAN only when all values share it.
			Assert.Equal(new[] { "A", "B" }, Generate("P", new[] { "A", "B" }).Select(v => v.Ean));
			Assert.Null(Generate(null, new[] { "A" }, new[] { "B" }, new[] { "B" })[0].Ean);
			Assert.Equal("B", Generate(null, new[] { "B" }, new[] { "B" })[0].Ean);
		}

		[Fact]
		public void JtlDbTypes_CarryTheRowIntoTheProcedureTypes()
		{
			var kunde = new TKunde { KundenNr = "K-1", Firma = "ACME" };
			kunde.Id = 5;
			Assert.Equal(5, kunde.ConvertToSpKundeUpdate_Input().kKunde);
			Assert.Equal("K-1", kunde.ConvertToSpKundeUpdate_Input().cKundenNr);
			Assert.Equal(5, TKunde.ConvertToSpKundeDelete_Input(new List<TKunde> { kunde })[0].kKunde);
			Assert.Equal("ACME", kunde.ConvertToSpKundeInsert_Input(2).cFirma);

			var adresse = new TAdresse { Kunde = 5, Firma = "ACME", Ort = "Berlin" };
			adresse.Id = 7;
			var update = TAdresse.ConvertToSpAdresseUpdate_Input(new List<TAdresse> { adresse })[0];
			Assert.Equal(7, update.kAdresse);
			Assert.Equal("Berlin", update.cOrt);
			Assert.Equal(1, update.xFlag_cOrt);
			Assert.Equal(5, adresse.ConvertToSpAdresseInsert_Input(3).kKunde);
			Assert.Equal(3, adresse.ConvertToSpAdresseInsert_Input(3).kInternalId);
		}

		[Fact]
		public void TableObject_ColumnNamesAndAliasesBuildTheSelect()
		{
			var artikel = new TArtikel();
			Assert.Equal("kArtikel", artikel.GetColumnName(TArtikel.Columns.kArtikel));
			Assert.Equal("kArtikel", artikel.GetColumnName(TArtikel.Columns.ID));
			Assert.Equal("nIstVater", artikel.GetColumnName(TArtikel.Columns.nIstVater));
			Assert.Equal("cArtNr", artikel.GetColumnName(TArtikel.Columns.cArtNr));

			var sql = new DatabaseConnector().Select<TArtikel>().Where(TArtikel.Columns.kVaterArtikel, 42).CreateSql(true);
			Assert.StartsWith("SELECT * FROM tArtikel WITH (NOLOCK) ", sql);
			Assert.Contains("WHERE kVaterArtikel", sql);
		}

		[Fact]
		public void ToVersandInfo_TakesAShipmentWithoutTrackingCode()
		{
			// The shipments without tracking code are read with cIdentCode NULL.
			var versand = new TVersand { IdentCode = null };
			Assert.Null(versand.ToVersandInfo().TrackingNummer);
			Assert.Null(new Draderel.Wawi.JTL.Table.TVersand { IdentCode = null }.ToVersandInfo().TrackingNummer);
		}

		[Fact]
		public void ToBestellung_TakesTheShopOrderNumberAsShopId()
		{
			// Shipping and cancel reports send ShopId to the marketplace; InetBestellNr holds its order number.
			Assert.Equal("M-100", new TBestellung { BestellNr = "AU1005", InetBestellNr = "M-100", Waehrung = "EUR" }.ToBestellung().ShopId);
			Assert.Equal("M-100", new Draderel.Wawi.JTL.Table.TBestellung { BestellNr = "AU1005", InetBestellNr = "M-100", Waehrung = "EUR" }.ToBestellung().ShopId);
		}

		[Fact]
		public void Create_PicksTheOldSchemaConnectorWhenTheVersionIsBelowMinVersion()
		{
			// The Wawi version of a shop is read once and kept per shop id; the test fills that cache.
			var versions = (Dictionary<long, System.Version>) typeof(Draderel.Wawi.JTL.Table.TVersion).GetField("versions", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			var oldShop = new UShop { Id = -4711 };
			var newShop = new UShop { Id = -4712 };
			versions[oldShop.Id] = new System.Version("0.9.9923");
			versions[newShop.Id] = JtlConnector.MinVersion;
			Assert.IsType<JtlConnector2>(JtlConnector.Create(new DatabaseConnector(), oldShop));
			Assert.IsType<JtlConnector>(JtlConnector.Create(new DatabaseConnector(), newShop));
			Assert.IsType<JtlConnector>(JtlConnector.Create(null, oldShop));
		}
	}
}
