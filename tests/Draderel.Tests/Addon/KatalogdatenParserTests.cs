using System.Linq;
using Draderel.Addon.Katalogdaten.icecat;
using Draderel.Addon.Katalogdaten.openEan;
using Draderel.Addon.Katalogdaten.unicornEAN.Response;
using Newtonsoft.Json;
using SuccessValue = Draderel.Addon.Katalogdaten.openEan.SuccessValue;
using Xunit;

namespace Draderel.Tests.Addon
{
	public class KatalogdatenParserTests
	{
		[Fact]
		public void OpenEanAnswer_IsParsedIntoProduct()
		{
			var answer = "error=0\n---\nasin=B000TEST\nname=Milch\ndetailname=Frische Vollmilch\nvendor=Muster Molkerei, GmbH\nmaincat=Lebensmittel\nsubcat=Milch\ncontents=41\ndescr=Frisch &amp; lecker\norigin=Deutschland\n---\nerror=1\n";

			var response = new OpenEanResponse(answer);

			Assert.Equal(SuccessValue.Success, response.Success);
			Assert.Equal("Milch", response.Result.Name);
			Assert.Equal("Frische Vollmilch", response.Result.Detailname);
			Assert.Equal("Muster Molkerei", response.Result.Hersteller);
			Assert.Equal("Frisch & lecker", response.Result.Beschreibung);
			Assert.Equal(new[] { "BIO-Lebensmittel nach EU-Ökoverordnung", "glutenfrei", "laktosefrei" }, response.Result.Attribute);
			Assert.Null(new OpenEanResponse("error=1\n---\n").Result);
		}

		[Fact]
		public void OpenEanSearchAnswer_PrefersAvailableEan()
		{
			var response = new OpenEanResponseEan("4000000000001\n---\n4001234567890\nend\n");

			Assert.Equal(SuccessValue.OK, response.Success);
			Assert.Equal("4001234567890", response.Result.EAN);
		}

		[Fact]
		public void IcecatAnswer_IsParsedIntoProduct()
		{
			var xml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<ICECAT-interface>\n"
				+ "<Product Code=\"1\" ID=\"123\" Name=\"X100\" Prod_id=\"X-100\" Quality=\"ICECAT\" ReleaseDate=\"2020-01-01\" Title=\"Acme X100\""
				+ " HighPic=\"h.jpg\" HighPicHeight=\"600\" HighPicSize=\"1000\" HighPicWidth=\"600\" LowPic=\"l.jpg\" LowPicHeight=\"100\" LowPicSize=\"10\" LowPicWidth=\"100\""
				+ " Pic500x500=\"p.jpg\" Pic500x500Height=\"500\" Pic500x500Size=\"50\" Pic500x500Width=\"500\" ThumbPic=\"t.jpg\" ThumbPicSize=\"5\">"
				+ "<EANCode EAN=\"4001234567890\"/>"
				+ "<ProductDescription LongDesc=\"Lang\\nText\" ShortDesc=\"Kurz\"/>"
				+ "<ProductFeature Value=\"2 kg\"><Feature><Name Value=\"Gewicht\"/></Feature></ProductFeature>"
				+ "</Product>\n</ICECAT-interface>";

			var response = new IcecatResponse(xml);

			Assert.Equal(Draderel.Addon.Katalogdaten.icecat.SuccessValue.Success, response.Success);
			Assert.Equal("4001234567890", response.Result.EAN);
			Assert.Equal("Acme X100", response.Result.Title);
			Assert.Equal("X-100", response.Result.ProdId);
			Assert.Equal("Lang<br>Text", response.Result.LongDesc);
			Assert.Equal("Gewicht", response.Result.ProductFeature.Single().Key);
			Assert.Equal("2 kg", response.Result.ProductFeature.Single().Value);
			Assert.Null(new IcecatResponse("<ICECAT-interface/>").Result);
			Assert.Equal(Draderel.Addon.Katalogdaten.icecat.SuccessValue.NoData, new IcecatResponse("<ICECAT-interface><Product Code=\"1\" ID=\"123\" /></ICECAT-interface>").Success);
		}

		[Fact]
		public void UnicornEanAnswer_IsReadIntoAnswers()
		{
			var json = "{\"key\":\"abc\",\"state\":100,\"stop\":false,\"answer\":{\"Id\":\"7\",\"EAN\":\"4001234567890\",\"MPN\":\"X-100\",\"Hersteller\":\"Acme\",\"Produktbezeichnung\":\"Acme%20X100\",\"PortalID\":\"123\"}}";

			var answer = JsonConvert.DeserializeObject<Answer>(json);

			Assert.Equal(100, answer.state);
			Assert.Equal("abc", answer.key);
			Assert.Equal("4001234567890", answer.answer.EAN);
			Assert.Equal("Acme%20X100", answer.answer.Produktbezeichnung);
			Assert.Equal("123", answer.answer.PortalID);
		}
	}
}
