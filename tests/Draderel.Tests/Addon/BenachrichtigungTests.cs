using System;
using System.Reflection;
using Draderel.Addon.Benachrichtigungen;
using Draderel.Addon.Benachrichtigungen.Carrier;
using Draderel.Common.Enums;
using Draderel.Common.Exchange;
using Draderel.Common.Interface;
using Xunit;

namespace Draderel.Tests.Addon
{
	public class BenachrichtigungTests
	{
		private static string NoticeText(string template, Sending sending)
		{
			var generateText = typeof(SMS).GetMethod("generateText", BindingFlags.NonPublic | BindingFlags.Static);
			return (string)generateText.Invoke(null, new object[] { template, sending, "Shop GmbH", "www.shop.example" });
		}

		[Fact]
		public void Vorwahlen_AreInternationalDigitPrefixes()
		{
			var vorwahlen = Vorwahlen.GetThem();

			Assert.Contains("0049171", vorwahlen);
			Assert.Contains(vorwahlen, v => "00436643123456".StartsWith(v));
			Assert.All(vorwahlen, v => Assert.Matches("^00[0-9]+$", v));
		}

		[Fact]
		public void SmsText_ForSending_FillsPlaceholders()
		{
			var sending = new Sending
			{
				MarketplaceOrderId = "A-1",
				WawiOrderId = "42",
				OrderDate = new DateTime(2026, 12, 1),
				Marketplace = "Amazon",
				Logistikparter = "Unbekannt",
				IdentCode = "123",
				Kunde = new Kunde { Nachname = "Muster", Geschlecht = Geschlecht.Männlich }
			};

			var text = NoticeText("[%ANREDE%],\r\n\r\nIhre Bestellung [%BESTELLNR%] [%BESTELLDATUM%] [%PLATTFORM%] wird Ihnen voraussichtlich im Laufe des heutigen Tages [%UHRZEIT%] [%LOGISTIKER%] zugestellt.\r\n[%TRACKING%]\r\n\r\nMit freundlichen Gruessen\r\n\r\n[%FIRMA%]\r\n[%URL%]", sending);

			Assert.Equal("Sehr geehrter Herr Muster,\r\n\r\nIhre Bestellung (A-1) vom 01.12.2026 via Amazon wird Ihnen voraussichtlich im Laufe des heutigen Tages  mit Unbekannt zugestellt.\r\n\r\n\r\nMit freundlichen Gruessen\r\n\r\nShop GmbH\r\nwww.shop.example", text);
		}

		[Fact]
		public void EMailText_ForSending_UsesShopNameForDummyMarketplace()
		{
			var sending = new Sending
			{
				WawiOrderId = "42",
				Marketplace = "Dummy",
				Between = "10:00 - 12:00",
				Kunde = new Kunde { Nachname = "Muster", Geschlecht = Geschlecht.Weiblich }
			};

			var text = NoticeText("<p>[%ANREDE%], Ihre Bestellung [%BESTELLNR%] [%PLATTFORM%] kommt heute [%UHRZEIT%].[%TRACKING%]</p>", sending);

			Assert.Equal("<p>Sehr geehrte Frau Muster, Ihre Bestellung (42) via Shop GmbH kommt heute zwischen 10:00 - 12:00.</p>", text);
		}
	}
}
