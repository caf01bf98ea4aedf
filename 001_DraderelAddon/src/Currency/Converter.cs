/*
 * Converts article prices between currencies using the European Central Bank's euro reference
 * rates. The rates are cached per currency in the Unicorn database, and rates stored in the Wawi
 * database serve as a fallback. OnCreate loads the on/off switch and the last refresh time from
 * the shop settings. Apply refreshes the rates at most once a day through Check, then fills the
 * article's per-currency price tables. Every conversion goes through euro: ConvertToEuro divides
 * by the source rate and Convert multiplies by the target rate.
 */
using System;
using System.Globalization;
using System.Net;
using System.Xml;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Exchange;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Utils;
using Draderel.Wawi.JTL;
using Draderel.Wawi.JTL.Table;

namespace Draderel.Addon.Currency
{
	/// <summary>
	/// Stellt statische Funktionen zur Währungsumrechnung bereit.
	/// </summary>
	public class Converter : AddonConnector
	{
		/// <summary>
		/// Copied from the shop settings in OnCreate; while it is false, Apply leaves every article
		/// unchanged.
		/// </summary>
		private bool currencyConverterActive;

		/// <summary>
		/// Starting one day in the past means the first Check refreshes the rates, unless OnCreate
		/// loads a stored time.
		/// </summary>
		private DateTime lastActualisation = DateTime.Now.AddDays(-1);

		/// <summary>
		/// Daily feed read by actualize; each rate gives units of the currency per euro.
		/// </summary>
		private static string url = "https://www.ecb.europa.eu/stats/eurofxref/eurofxref-daily.xml";

		/// <inheritdoc />
		public Converter(UShop shop, ShopSettings shopSettings)
			: base(shop, shopSettings)
		{
			Name = "CurrencyConverter";
		}

		/// <inheritdoc />
		public override bool Quick
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Setzt die Eigenschaften <see cref="currencyConverterActive"/> und <see cref="lastActualisation"/>.
		/// </summary>
		/// <param name="wawi">Die Verbindung zur Wawi-Datenbank.</param>
		/// <param name="unicorn">Die Verbindung zur Unicorn-Datenbank.</param>
		public override void OnCreate(DatabaseConnector wawi, DatabaseConnector unicorn)
		{
			base.OnCreate(wawi, unicorn);
			currencyConverterActive = shopSettings.CurrencyConverterActive;
			string lastActualisationTemp = shopSettings.CurrencyConverterLastActualisation;
			// An empty stored value keeps the one-day-old default.
			if (TextUtils.HasContent(lastActualisationTemp))
			{
				lastActualisation = DateTime.Parse(lastActualisationTemp);
			}
		}

		/// <inheritdoc />
		public override void Apply(DatabaseConnector wawi, DatabaseConnector unicorn, Artikel artikel)
		{
			Waehrung standardWaehrung = Waehrung.Unbekannt;
			TWaehrung defaultWaehrung = TWaehrung.GetDefault(wawi);
			if (defaultWaehrung != null)
			{
				standardWaehrung = WaehrungsUtil.MapFromIso(defaultWaehrung.EAMapping);
			}

			// Nothing is converted when the addon is off, when the article lists no currencies, or
			// when its first listed currency is the Wawi default. In that last case the Preise
			// tables are not filled either.
			if (!currencyConverterActive || artikel.SupportedWaehrungen == null || artikel.SupportedWaehrungen.Count == 0 || artikel.SupportedWaehrungen[0].Equals(standardWaehrung))
			{
				return;
			}

			Check(unicorn);

			// The base amounts are captured before Preis and PreisReduziert are overwritten below,
			// so the loop converts every currency from the source price and never from an already
			// converted one.
			decimal preis = artikel.OriginalPreis ?? artikel.Preis;
			decimal preisReduziert = artikel.OriginalPreisReduziert ?? artikel.PreisReduziert;
			FilterArtikel preisanpassung = UFilterArtikel.GetPreisanpassungByShop(unicorn, shop);

			// The first listed currency becomes the article's main price. For articles marked for
			// smoothing, the shop's price-adjustment filter then runs, and a null result keeps the
			// article as it is.
			if (artikel.SupportedWaehrungen[0] != artikel.OriginalWaehrung)
			{
				artikel.Preis = Convert(unicorn, preis, artikel.SupportedWaehrungen[0], wawi, shop, artikel.OriginalWaehrung);
				artikel.PreisReduziert = Convert(unicorn, preisReduziert, artikel.SupportedWaehrungen[0], wawi, shop, artikel.OriginalWaehrung);
				if (artikel.IsGlättung)
				{
					artikel = preisanpassung?.PreisanpassungUndGlätten(artikel, false) ?? artikel;
				}
			}

			// Each listed currency gets an entry in both Preise and PreiseReduziert, replacing any
			// existing one. The source currency keeps the base amount and every other currency is
			// converted; the shop's price adjustment is applied whenever one exists.
			foreach (Waehrung waehrung in artikel.SupportedWaehrungen)
			{
				if (artikel.Preise.ContainsKey(waehrung))
				{
					if (waehrung.Equals(artikel.OriginalWaehrung))
					{
						artikel.Preise[waehrung] = preisanpassung?.PreisanpassungUndGlätten(preis) ?? preis;
					}
					else
					{
						decimal angepasst = Convert(unicorn, preis, waehrung, wawi, shop, artikel.OriginalWaehrung);
						artikel.Preise[waehrung] = preisanpassung?.PreisanpassungUndGlätten(angepasst) ?? angepasst;
					}
				}
				else
				{
					if (waehrung.Equals(artikel.OriginalWaehrung))
					{
						artikel.Preise.Add(waehrung, preisanpassung?.PreisanpassungUndGlätten(preis) ?? preis);
					}
					else
					{
						decimal angepasst = Convert(unicorn, preis, waehrung, wawi, shop, artikel.OriginalWaehrung);
						artikel.Preise.Add(waehrung, preisanpassung?.PreisanpassungUndGlätten(angepasst) ?? angepasst);
					}
				}

				if (artikel.PreiseReduziert.ContainsKey(waehrung))
				{
					if (waehrung.Equals(artikel.OriginalWaehrung))
					{
						artikel.PreiseReduziert[waehrung] = preisanpassung?.PreisanpassungUndGlätten(preisReduziert) ?? preisReduziert;
					}
					else
					{
						decimal angepasst = Convert(unicorn, preisReduziert, waehrung, wawi, shop, artikel.OriginalWaehrung);
						artikel.PreiseReduziert[waehrung] = preisanpassung?.PreisanpassungUndGlätten(angepasst) ?? angepasst;
					}
				}
				else
				{
					if (waehrung.Equals(artikel.OriginalWaehrung))
					{
						artikel.PreiseReduziert.Add(waehrung, preisanpassung?.PreisanpassungUndGlätten(preisReduziert) ?? preisReduziert);
					}
					else
					{
						decimal angepasst = Convert(unicorn, preisReduziert, waehrung, wawi, shop, artikel.OriginalWaehrung);
						artikel.PreiseReduziert.Add(waehrung, preisanpassung?.PreisanpassungUndGlätten(angepasst) ?? angepasst);
					}
				}
			}
		}

		/// <summary>
		/// Prüft ob die Zeit einer neuen Aktualisierung gekommen ist und übernimmt die Aktualisierung bei Übereinstimmung.
		/// </summary>
		/// <param name="unicorn">Die Verbindung zur Unicorn-Datenbank.</param>
		private void Check(DatabaseConnector unicorn)
		{
			// After a refresh the new time is also persisted in the shop settings, so the next
			// OnCreate loads it.
			if (lastActualisation <= DateTime.Now.AddDays(-1))
			{
				actualize(unicorn);
				lastActualisation = DateTime.Now;
				shopSettings.CurrencyConverterLastActualisation = DateTime.Now.ToString();
				SettingsConnector.SaveSettings(unicorn, typeof(Converter).Name, shop, shopSettings);
			}
		}

		/// <summary>
		/// Konvertiert einen Preis von der Eingabewährung unter Berücksichtigung des im Shop hinterlegten Kurses in die im Warenkorb hinterlegte Ausgabewährung.
		/// </summary>
		/// <param name="unicorn">Die Verbindung zur Unicorn-Datenbank.</param>
		/// <param name="price">Das bei der Eingabewährung zu konvertierende Preis.</param>
		/// <param name="waehrung">Die Ziel-Währung des Warenkorbs.</param>
		/// <param name="wawi">Die Verbindung zur Wawi-Datenbank.</param>
		/// <param name="shop">Die Shop unter dem die Konvertierung stattfinden soll.</param>
		/// <param name="originalWaehrung">Die Währung des zu konvertierenden Preises.</param>
		/// <returns>Der konvertierte Preis.</returns>
		public static decimal Convert(DatabaseConnector unicorn, decimal price, Waehrung waehrung, DatabaseConnector wawi, UShop shop, Waehrung originalWaehrung)
		{
			// Prices are first brought to euro, the base of the feed's rates. Example: 110 with a
			// source rate of 1.10 gives 100 euro, and a target rate of 0.95 then gives 95.
			if (originalWaehrung != Waehrung.Unbekannt)
			{
				price = ConvertToEuro(unicorn, price, originalWaehrung, wawi, shop);
			}

			try
			{
				if (waehrung == Waehrung.Unbekannt)
				{
					return price;
				}

				UKurs kurs = UKurs.GetUKurs(unicorn, waehrung);
				// If the cached rate is missing or stamped at least two days ago, the rates are
				// downloaded before the rate is read again.
				if (kurs?.TimeStamp == null || kurs.TimeStamp <= DateTime.Now.AddDays(-2))
				{
					actualize(unicorn);
				}

				decimal tempKurs = decimal.One;
				kurs = UKurs.GetUKurs(unicorn, waehrung);
				// The Wawi version decides which Wawi rate table supplies the fallback when
				// Unicorn holds no rate for the currency.
				if (TVersion.GetVersion(wawi, shop) < JtlConnector.MinVersion)
				{
					tempKurs = kurs != null ? UKurs.GetKurs(unicorn, waehrung) : System.Convert.ToDecimal(TWaehrung.GetKurs(wawi, waehrung));
				}
				else
				{
					tempKurs = kurs != null ? UKurs.GetKurs(unicorn, waehrung) : System.Convert.ToDecimal(Draderel.Wawi.JTL.NewTable.TWaehrung.GetKurs(wawi, waehrung));
				}

				// A rate of minus one is treated as no rate and leaves the amount unchanged.
				price *= tempKurs != decimal.MinusOne ? tempKurs : decimal.One;
			}
			catch (Exception exception)
			{
				// Failures are only logged. The price is returned as far as it was computed, which
				// after the first step is the euro amount.
				Log.Warning(exception.Message);
			}

			return price;
		}

		/// <summary>
		/// Konvertiert einen Preis von der gegebenen Fremdwährung in Euro.
		/// </summary>
		/// <param name="unicorn">Die Verbindung zur Unicorn-Datenbank.</param>
		/// <param name="price">Der Preis, welcher konvertiert werden soll.</param>
		/// <param name="foreignWaehrung"> Die gewünschte Fremdwährung.</param>
		/// <param name="wawi">Die Verbindung zur Wawi-Datenbank.</param>
		/// <param name="shop">Die Shop unter dem die Konvertierung stattfinden soll.</param>
		/// <returns>Den europäischen Fremdwährungspreis.</returns>
		public static decimal ConvertToEuro(DatabaseConnector unicorn, decimal price, Waehrung foreignWaehrung, DatabaseConnector wawi, UShop shop)
		{
			try
			{
				if (foreignWaehrung == Waehrung.Unbekannt)
				{
					return price;
				}

				UKurs kurs = UKurs.GetUKurs(unicorn, foreignWaehrung);
				if (kurs?.TimeStamp == null || kurs.TimeStamp <= DateTime.Now.AddDays(-2))
				{
					actualize(unicorn);
				}

				decimal kursZuEuro = decimal.One;
				kurs = UKurs.GetUKurs(unicorn, foreignWaehrung);
				if (TVersion.GetVersion(wawi, shop) < JtlConnector.MinVersion)
				{
					kursZuEuro = kurs != null ? UKurs.GetKurs(unicorn, foreignWaehrung) : System.Convert.ToDecimal(TWaehrung.GetKurs(wawi, foreignWaehrung));
				}
				else
				{
					kursZuEuro = kurs != null ? UKurs.GetKurs(unicorn, foreignWaehrung) : System.Convert.ToDecimal(Draderel.Wawi.JTL.NewTable.TWaehrung.GetKurs(wawi, foreignWaehrung));
				}

				// A rate of zero or below is replaced by one, so the amount passes through
				// unchanged instead of failing the division.
				price /= kursZuEuro > decimal.Zero ? kursZuEuro : decimal.One;
			}
			catch (Exception exception)
			{
				Log.Warning(exception.Message);
			}

			return price;
		}

		private static void actualize(DatabaseConnector unicorn)
		{
			Log.Info("Get new currency exchange rate from ECB");
			string response = string.Empty;
			try
			{
				ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
				using (WebClient wC = new WebClient())
				{
					response = wC.DownloadString(url);
				}
			}
			catch (Exception exception)
			{
				// A failed download leaves the response empty, so the cached rates stay as they
				// are.
				Log.Warning(exception);
			}

			if (TextUtils.HasContent(response))
			{
				// Cutting everything before the first Cube element removes the namespaced
				// envelope, and the closing envelope tag is stripped below. This makes the outer
				// Cube the document root.
				response = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + response.Substring(response.IndexOf("<Cube>", StringComparison.Ordinal));
				response = response.Replace("</gesmes:Envelope>", string.Empty);

				XmlDocument document = new XmlDocument();
				document.LoadXml(response);
				// This path reaches the innermost Cube elements, each of which carries a currency
				// code and its rate per euro.
				XmlNodeList nodeList = document.SelectNodes("/Cube/Cube/Cube");

				if (nodeList != null)
				{
					foreach (XmlNode node in nodeList)
					{
						try
						{
							// A missing attribute defaults to euro and a rate of 1.0. The en-US
							// culture reads the dot as the decimal separator whatever the server's
							// locale.
							Waehrung waehrung = WaehrungsUtil.MapFromIso(XmlUtils.GetAttributeValue(node, "currency") ?? "EUR");
							decimal kurs = System.Convert.ToDecimal(XmlUtils.GetAttributeValue(node, "rate") ?? "1.0", new CultureInfo("en-US"));
							UKurs.SetKurs(unicorn, waehrung, kurs);
						}
						catch (Exception exception)
						{
							// A bad entry is skipped without stopping the remaining currencies.
							Log.Warning(exception.Message);
						}
					}
				}
			}
		}
	}
}
