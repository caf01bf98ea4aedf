using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Exceptions;
using Draderel.Common.Exchange;
using Draderel.Common.Exchange.Logistiker;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Settings.Access;
using Draderel.Common.Upload;
using Microsoft.SqlServer.TransactSql.ScriptDom;
using Xunit;

namespace Draderel.Tests.Common
{
	public class ItemErrorTests
	{
		[Fact]
		public void GetFromId_FindsEachCatalogueEntryByItsOwnCode()
		{
			var errors = new List<ItemError>();
			var types = new Queue<Type>(typeof(ItemError).GetNestedTypes());
			while (types.Count > 0)
			{
				var type = types.Dequeue();
				errors.AddRange(type.GetFields(BindingFlags.Public | BindingFlags.Static).Select(f => f.GetValue(null)).OfType<ItemError>());
				foreach (var nested in type.GetNestedTypes()) types.Enqueue(nested);
			}

			Assert.True(errors.Count > 100);
			Assert.Equal(errors.Count, errors.Select(e => e.Code).Distinct().Count());
			Assert.All(errors, e => Assert.Same(e, ItemError.GetFromId((int)e.Code)));
			Assert.Null(ItemError.GetFromId(-1));
		}

		[Fact]
		public void TryGetUnknownError_FindsTheMostSpecificKnownMessageInMarketplaceText()
		{
			Assert.Same(ItemError.Artikel.Allgemeines.ArticleNotFound, ItemError.TryGetUnknownError("HTTP 404: ARTICLE NOT FOUND (sku 4711)"));
			Assert.Same(ItemError.Artikel.Varianten.ParentNotFound, ItemError.TryGetUnknownError("Parent article not found"));
			Assert.Same(ItemError.Bestellungen.CarrierIsNotAllowedForThisCountry, ItemError.TryGetUnknownError("Carrier is not allowed for this country"));
			Assert.Null(ItemError.TryGetUnknownError("something nobody knows"));
			Assert.Null(ItemError.TryGetUnknownError(null));
		}
	}

	public class LandSteuerTests
	{
		[Fact]
		public void GetLand_FindsByIsoCodeOrNameInAnyCase()
		{
			Assert.Same(Land.DE, Land.GetLand(" de "));
			Assert.Same(Land.DE, Land.GetLand("germany"));
			Assert.Same(Land.FR, Land.GetLand("FRA"));
			Assert.Equal("AT", Land.GetLand("Österreich").Iso2);
			Assert.Null(Land.GetLandFromIso("Deutschland"));
			Assert.Null(Land.GetLand("Atlantis"));
			Assert.Null(Land.GetLand(null));
		}

		[Fact]
		public void GetSteuer_SharesKnownRatesAndMapsNegativeToUndefined()
		{
			Assert.Same(Steuer.MwSt19, Steuer.GetSteuer(19.00m));
			Assert.Same(Steuer.NoMwSt, Steuer.GetSteuer(0));
			Assert.Same(Steuer.Undefined, Steuer.GetSteuer(-3));
			Assert.Equal(5.5m, Steuer.GetSteuer(5.5m).Satz);
		}
	}

	public class SettingsAndCrypterTests
	{
		[Fact]
		public void ArtikelSettings_RoundTripThroughStoredKeyValueForm()
		{
			var settings = new ArtikelSettings { Aktiv = false, PortalId = "P-7", MaxMenge = 12, ShippingCostFree = 19.99 };
			settings.VersandkostenGroup = new Dictionary<string, double> { { "DE", 4.9 } };

			var stored = settings.GetData();
			Assert.Equal("1999", stored["Settings"]["ShippingCostFree"]);
			Assert.Equal("490", stored["VersandkostenGroup"]["DE"]);

			var loaded = new ArtikelSettings();
			loaded.SetData(stored.ToDictionary(g => g.Key, g => new Dictionary<string, string>(g.Value)));
			Assert.False(loaded.Aktiv);
			Assert.Equal("P-7", loaded.PortalId);
			Assert.Equal(12, loaded.MaxMenge);
			Assert.Equal(19.99, loaded.ShippingCostFree, 6);
			Assert.Equal(4.9, loaded.VersandkostenGroup["DE"], 6);
		}

		[Fact]
		public void ArtikelSettings_MissingClearedOrUnreadableValuesGiveDefaults()
		{
			var settings = new ArtikelSettings { MaxMenge = 5 };
			settings.MaxMenge = 0;
			settings.GetData()["Settings"]["Aktiv"] = "vielleicht";
			settings.GetData()["Settings"]["RicardoDeliveryId"] = "x";

			Assert.Equal(0, settings.MaxMenge);
			Assert.Null(settings.Aktiv);
			Assert.Equal(10, settings.RicardoDeliveryId);
			Assert.Equal(999999.99, settings.ShippingCostFree, 6);
		}

		[Fact]
		public void ArtikelSettings_ApplyGivesOnlyInactiveArticlesAnInactiveReason()
		{
			var active = new Artikel();
			new ArtikelSettings { Aktiv = true }.Apply(active);
			Assert.Equal(string.Empty, active.InactiveReason);

			var inactive = new Artikel();
			new ArtikelSettings { Aktiv = false }.Apply(inactive);
			Assert.Equal("ArtikelSettings", inactive.InactiveReason);
		}

		[Fact]
		public void Crypter_RoundTripsAndLeavesPlainOrEmptyTextAlone()
		{
			var secret = Crypter.Encrypt("Passwort äöü €");
			Assert.Matches("^([0-9a-f]{32})+$", secret);
			Assert.Equal("Passwort äöü €", Crypter.Decrypt(secret));
			Assert.Equal("not encrypted", Crypter.Decrypt("not encrypted"));
			Assert.Null(Crypter.Encrypt(null));
			Assert.Equal(string.Empty, Crypter.Decrypt(string.Empty));
		}

		[Fact]
		public void AuvitoAccess_StoresTheProviderPasswordProtected()
		{
			var access = new AuvitoAccess { ProviderPassword = "geheim" };
			var stored = access.GetData()["Settings"]["providerPassword"];
			Assert.NotEqual("geheim", stored);
			Assert.Equal("geheim", Crypter.Decrypt(stored));
			Assert.Equal("geheim", access.ProviderPassword);
		}
	}

	public class UploadManagerTests
	{
		private class SlowTask : IUploadTask
		{
			public int Writes, Finishes, Active, MaxActive;
			public bool Finished => false;
			public bool Write(int bytes)
			{
				MaxActive = Math.Max(MaxActive, Interlocked.Increment(ref Active));
				Thread.Sleep(20);
				Interlocked.Decrement(ref Active);
				return Interlocked.Increment(ref Writes) < 5;
			}
			public IUploadTask Finish(UShop uShop) { Interlocked.Increment(ref Finishes); return null; }
			public IUploadTask HandleException(Exception e) => null;
			public void OnCreate() { }
			public void OnDestroy() { }
			public void Dispose() { }
		}

		[Fact]
		public void Worker_WritesOneTaskAtATimeAndFinishesItOnce()
		{
			typeof(UploadManager).GetField("close", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
			var task = new SlowTask();
			var manager = new UploadManager(1, 0);
			manager.Add(task);
			Thread.Sleep(800);
			manager.Close();

			Assert.Equal(1, task.MaxActive);
			Assert.Equal(5, task.Writes);
			Assert.Equal(1, task.Finishes);
		}
	}

	public class SqlActionTests
	{
		internal static void AssertParses(string sql)
		{
			new TSql150Parser(true).Parse(new StringReader(sql), out IList<ParseError> errors);
			Assert.True(errors.Count == 0, sql + " -> " + string.Join("; ", errors.Select(e => e.Message)));
		}

		[Fact]
		public void Select_BuildsValidSqlWithOneParameterPerValue()
		{
			var select = new SelectAction<UTask>(null, null)
				.Where(UTask.Columns.State, "Working")
				.WhereOr(UTask.Columns.Type, "LazyAdd", "LazyRest", "QuickDelete")
				.Where(UTask.Columns.SyncType, ErrorValue.MarketplaceError)
				.OrderByDesc(UTask.Columns.LastUpdate)
				.Top();
			var sql = select.CreateSql(true);

			AssertParses(sql);
			Assert.StartsWith("SELECT  TOP 1 * FROM tTask WITH (NOLOCK)", sql);
			Assert.EndsWith(" ORDER BY dLastUpdate DESC", sql);
			Assert.Equal(new[] { "wcStatus", "wcType", "wcType1", "wcType11", "wcSyncType" }, select.Values.Keys);
			Assert.Equal("LazyRest", select.Values["wcType1"]);
			Assert.Equal("MarketplaceError", select.Values["wcSyncType"]);
		}

		[Fact]
		public void Select_OpeningGroupAsFirstClauseStaysBalanced()
		{
			AssertParses(new SelectAction<UTask>(null, null).WhereOr(UTask.Columns.Type, "A", "B").CreateSql(false));
			AssertParses(new SelectAction<UTask>(null, null)
				.WhereRaw("AND (", UTask.Columns.Executor, "IS NULL").WhereRaw("OR", UTask.Columns.Executor, "= '')").CreateSql(false));
		}

		[Fact]
		public void Select_IsNullWritesNoParameter()
		{
			var sql = new SelectAction<UTask>(null, null).Where(UTask.Columns.Executor, "IS NULL", null).CreateSql(false);
			AssertParses(sql);
			Assert.DoesNotContain("@", sql);
		}

		[Fact]
		public void Update_SetsEveryColumnButTheKeyAndLimitsToTheRow()
		{
			var update = new UpdateAction(null, new UTask { Id = 42 });
			var sql = update.CreateSql();

			AssertParses(sql);
			Assert.Contains("UPDATE tTask SET kShopId=@ckShopId,cType=@ccType,", sql);
			Assert.DoesNotContain("kId=", sql);
			Assert.Contains("WHERE kId = @wkId", sql);
			Assert.Equal(42L, update.Values["wkId"]);
		}
	}

	public class ColumnAndNameTests
	{
		[Fact]
		public void EnumsWrittenAsTextHaveOneNamePerValue()
		{
			// Mono's Enum.ToString picks any of several names for one value; these names go into logs, settings and columns.
			foreach (var type in new[] { typeof(Log.LogLevel), typeof(Draderel.Common.Enums.Condition), typeof(Draderel.Common.Utils.ThrottleType), typeof(Waehrung),
				         typeof(Marketplaces), typeof(StornoReason), typeof(Draderel.Common.Enums.Status), typeof(Draderel.Common.Enums.Unit), typeof(ShopSettings.LogisticanPickupEnum) })
				Assert.True(Enum.GetNames(type).Length == Enum.GetValues(type).Cast<object>().Distinct().Count(), type.Name);
			Assert.Equal("War", Log.LogLevel.Warning.ToString().Substring(0, 3));
			Assert.Equal("neu", Draderel.Common.Enums.Condition.neu.ToString());
		}
	}

	public class PriceRuleTests
	{
		[Fact]
		public void Berechnen_AppliesOrderRoundingAndSmoothing()
		{
			Assert.Equal(13.20m, Preisanpassung.berechnen(10, 2, 10, "fix,prozent", false, 0, "commercial"));
			Assert.Equal(13.00m, Preisanpassung.berechnen(10, 2, 10, "prozent,fix", false, 0, "commercial"));
			Assert.Equal(10.34m, Preisanpassung.berechnen(10, 0, 3.33, "fix,prozent", false, 0, "aufrunden"));
			Assert.Equal(10.33m, Preisanpassung.berechnen(10, 0, 3.33, "fix,prozent", false, 0, "abrunden"));
			Assert.Equal(11.99m, Preisanpassung.berechnen(12.34, 0, 0, "fix,prozent", true, 99, "commercial"));
			Assert.Equal(12.99m, Preisanpassung.berechnen(12.34, 0, 0, "fix,prozent", true, 99, "aufrunden"));
			Assert.Equal(12.99m, Preisanpassung.berechnen(12.99, 0, 0, "fix,prozent", true, 99, "aufrunden"));
		}

		private static FilterArtikel Rule(byte type, FilterArtikel.FilterAction action, params string[] options)
		{
			var rule = new FilterArtikel { Type = type, IsActive = true, Action = action };
			for (int i = 0; i < options.Length; i += 2) rule.Options[options[i]] = options[i + 1];
			return rule;
		}

		[Fact]
		public void PriceAdaptationRule_AdjustsPricesOnceFromStoredOptions()
		{
			// Options as UFilterArtikel.CreateFilter reads them back from the database: text values.
			var rule = Rule(FilterArtikel.PriceAdaptation, FilterArtikel.FilterAction.Activate,
				"ExtraCharge", "2", "ExtraPercentage", "10", "Sequence", "0", "Round", "0", "Smooth", "2");
			rule.Options["SmoothEnabled"] = true;
			var artikel = new Artikel { Preis = 10m, PreisReduziert = 8m };

			rule.Apply(artikel);
			rule.Apply(artikel);

			Assert.Equal(12.99m, artikel.Preis);
			Assert.Equal(10.99m, artikel.PreisReduziert);
			Assert.Equal(10m, artikel.OriginalPreis);
			Assert.True(artikel.PreisBerechnet);
		}

		[Fact]
		public void PriceAdaptationRule_NewRuleSmoothsToFullEurosCommercially()
		{
			// A new rule keeps the seeded defaults: Smooth 0 (ending .00) and Round 0 (commercial).
			var rule = Rule(FilterArtikel.PriceAdaptation, FilterArtikel.FilterAction.Activate);
			rule.Options["ExtraCharge"] = 2;
			rule.Options["SmoothEnabled"] = true;
			var artikel = new Artikel { Preis = 10.70m };

			rule.Apply(artikel);

			Assert.Equal(13.00m, artikel.Preis);
		}

		[Fact]
		public void PriceRule_DeactivatesOnlyStrictlyBelowThresholdAndOnlyWhenActive()
		{
			var rule = Rule(FilterArtikel.Price, FilterArtikel.FilterAction.Deactivate, "OverUnder", "Under", "Price", "20");
			var cheap = new Artikel { Preis = 19.99m };
			var edge = new Artikel { Preis = 20m };
			rule.Apply(cheap);
			rule.Apply(edge);

			Assert.False(cheap.MultiAktiv.ValueFilter);
			Assert.Equal("Artikelregel: Preis unter", cheap.InactiveReason);
			Assert.Null(edge.MultiAktiv.ValueFilter);

			var inactive = new Artikel { Preis = 1m };
			rule.IsActive = false;
			rule.Apply(inactive);
			Assert.Null(inactive.MultiAktiv.ValueFilter);
		}

		[Fact]
		public void Grundpreis_ReadsAreaUnitsWithAmountOrSpelledOut()
		{
			var amount = Grundpreis.Create("2 m2", 1);
			Assert.Equal(Unit.QuadratMeter, amount.Unit);
			Assert.Equal(2, amount.Volume);
			Assert.Equal(Unit.QuadratMeter, Grundpreis.Create("Quadratmeter", 1.5).Unit);
			Assert.Equal(Unit.Zoll, Grundpreis.Create("inch", 3).Unit);
		}
	}

	public class TemplateTests
	{
		[Fact]
		public void GetDescription_FillsBodyPlaceholdersAndHidesMissingData()
		{
			var template = new Template
			{
				Allowed = true,
				Active = true,
				Code = "<html><head><title>x</title></head><body class=\"t\"><h1>$#Text.Artikelname#$</h1>" +
				       "<p style=\"$#Sichtbarkeit.EAN#$\">$#Text.EAN#$</p><i style=\"$#Sichtbarkeit.Shop.Hinweis#$\">$#Shop.Hinweis#$</i>" +
				       "<div>$#Text.Beschreibung#$</div>$#Gibt.Es.Nicht#$</body></html>"
			};
			template.TemplateVars.Add(new TemplateVar { Variable = "$#Shop.Hinweis#$", Wert = "Versand frei" });
			var artikel = new Artikel { Name = "Tisch", Beschreibung = "Aus Eiche" };

			Assert.Equal("<h1>Tisch</h1><p style=\"display:none\"></p><i style=\"display:block\">Versand frei</i><div>Aus Eiche</div>",
				template.GetDescription(artikel));

			template.Active = false;
			Assert.Equal("Aus Eiche", template.GetDescription(artikel));
		}
	}

	public class LogistikerTests
	{
		private static string Url(ILogistiker logistiker, Sending sending)
		{
			return (string)logistiker.GetType().GetMethod("UrlAufbereiten", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(logistiker, new object[] { sending });
		}

		[Fact]
		public void TrackingUrl_IsFilledWithIdentCodeAndSendDate()
		{
			var sending = new Sending { IdentCode = "JJ00123", SendDate = new DateTime(2024, 3, 5) };

			Assert.Equal("https://www.deutschepost.de/sendung/simpleQueryResult.html?form.sendungsnummer=JJ00123" +
			             "&form.einlieferungsdatum_tag=05&form.einlieferungsdatum_monat=03&form.einlieferungsdatum_jahr=2024",
				Url(new DeutschePost(), sending));
			Assert.Equal("http://wwwapps.ups.com/WebTracking/track?loc=de_DE&track.x=Track&trackNums=JJ00123", Url(new UPS(), sending));
		}

		/// <summary>Answers one tracking page request with the given page and returns IsDeliveredToday.</summary>
		private static bool UpsDeliveredToday(string page)
		{
			var port = Marketplace.MarketplaceJoinTests.FreePort();
			System.Net.WebRequest.RegisterPrefix("http://wwwapps.ups.com/", new Marketplace.MarketplaceJoinTests.ToLocalhost(port));
			using (var listener = new System.Net.HttpListener())
			{
				listener.Prefixes.Add($"http://localhost:{port}/");
				listener.Start();
				var server = new Thread(() =>
				{
					var context = listener.GetContext();
					var answer = System.Text.Encoding.Default.GetBytes(page);
					context.Response.OutputStream.Write(answer, 0, answer.Length);
					context.Response.Close();
				});
				server.Start();
				var result = new UPS().IsDeliveredToday(new Sending { IdentCode = "1Z999AA10123456784" });
				server.Join();
				return result;
			}
		}

		[Fact]
		public void Ups_DeliveredParcelWithOutForDeliveryInItsHistoryIsNotDueToday()
		{
			Assert.True(UpsDeliveredToday("<h2>Out For Delivery Today</h2>"));
			Assert.False(UpsDeliveredToday("<h2>Delivered</h2><td>Out For Delivery Today</td>"));
		}

		[Fact]
		public void IsLogistiker_MatchesKnownSpellingsOnly()
		{
			Assert.True(new DeutschePost().IsLogistiker("Deutsche Post"));
			Assert.True(new DHL().IsLogistiker("dhl express"));
			Assert.False(new DHL().IsLogistiker("Deutsche Post"));
			Assert.False(new GLS().IsLogistiker(null));
		}

		[Fact]
		public void CarrierText_MapsTntHlgAndUmlautNamesToTheirOwnCarrier()
		{
			Assert.Equal(VersandDienstleister.Tnt, new VersandInfo { Versanddienstleister = "TNT" }.TryMapVersandDienstleister());
			Assert.Equal(VersandDienstleister.Hlg, new VersandInfo { Versanddienstleister = "HLG" }.TryMapVersandDienstleister());
			Assert.Equal(VersandDienstleister.Öp, new VersandInfo { Versanddienstleister = "Post Österreich" }.TryMapVersandDienstleister());
			Assert.True(new ÖsterreichischePost().IsLogistiker("Österreichische Post"));
			Assert.False(new ÖsterreichischePost().IsLogistiker("24 Express"));
		}
	}

	[Collection("JsonLog")]
	public class LoggingTests
	{
		[Fact]
		public void FileProvider_WritesExceptionLinesOnly()
		{
			var file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "sub", "test.log");
			var provider = new FileProvider(file);
			provider.Handle(new LogMessage(1, DateTime.Now, Log.LogLevel.Exception, "Cls", "Meth", "T1", "disk full", null));
			provider.Handle(new LogMessage(2, DateTime.Now, Log.LogLevel.Warning, "Cls", "Meth", "T1", "just a warning", null));
			provider.Handle(new LogMessage(3, DateTime.Now, Log.LogLevel.Wtf, "Cls", "Meth", "T1", "System.Threading.ThreadAbortException", null));
			provider.Dispose();

			var lines = File.ReadAllLines(file);
			Assert.Single(lines);
			Assert.StartsWith("Exc Cls", lines[0]);
			Assert.EndsWith("disk full", lines[0]);
		}

		[Fact]
		public void JsonTxtProvider_ReadsBackWhatItWrote()
		{
			var provider = new JsonTxtProvider();
			JsonTxtProvider.LogPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			var now = DateTime.Now;
			var marker = Guid.NewGuid().ToString();
			provider.Handle(new LogMessage(7, now, Log.LogLevel.Error, "Cls", "Meth", "T1", marker, null));
			provider.Handle(new LogMessage(8, now, Log.LogLevel.Verbose, "Cls", "Meth", "T1", marker + "-verbose", null));
			var month = Path.Combine(JsonTxtProvider.FileNameBase, JsonTxtProvider.GetMonthPath(now));
			foreach (var file in Directory.GetFiles(month)) File.AppendAllText(file, "no json line" + Environment.NewLine);

			var read = JsonTxtProvider.Read(now, now, false).Where(m => m.Message.StartsWith(marker)).ToList();
			Assert.Single(read);
			Assert.Equal(Log.LogLevel.Error, read[0].Level);
			Assert.Equal("Meth", read[0].Method);
		}
	}
}
