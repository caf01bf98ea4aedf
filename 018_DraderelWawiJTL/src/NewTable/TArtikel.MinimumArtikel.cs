/*
 * Builds a shop-side Artikel from this Wawi article row by reading the Wawi database and the
 * Unicorn store. It loads settings, resolves the tax zone and rate, fills the base fields, prices,
 * categories, descriptions, stock, and variant and picture placeholders, then maps condition
 * codes. After that it applies article filters and per-article settings and merges stored error
 * and inactive messages into the result. Many lookups sit in their own try blocks that log a
 * warning, so one failing query leaves its field at a default instead of aborting the article.
 * InheritCategories copies parent categories to variants, and the CreateArtikel overloads forward
 * to another overload with a new mapping dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draderel.Common;
using Draderel.Common.Database;
using Draderel.Common.Database.Unicorn;
using Draderel.Common.Enums;
using Draderel.Common.Exchange;
using Draderel.Common.Interface;
using Draderel.Common.Logging;
using Draderel.Common.Settings;
using Draderel.Common.Utils;
using Draderel.Utils;
using Draderel.Wawi.JTL.Table;

namespace Draderel.Wawi.JTL.NewTable
{
	public partial class TArtikel : WawiTable
	{
		/// <summary>
		/// Step order matters here. MwSt must be set before Preis and PreisReduziert are derived
		/// from it. Stock, filters and the fakebestand attribute must all be settled before the
		/// final check that may deactivate the article.
		/// </summary>
		public Artikel CreateMinimumArtikel(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, List<Sprache> supportedLanguages, List<Features> supportedFeatures, int maxPictures, Land steuerRelevantesLand)
		{
			ApplicationSettings applicationSettings = SettingsConnector.LoadSettings(unicorn);
			ShopSettings shopSettings = SettingsConnector.LoadSettings(unicorn, shop, false);
			DatabaseConnector wawiConnector = wawi;
			// The stub only carries WawiId, so the description can be loaded before the real
			// result object exists.
			Artikel stub = new Artikel();
			stub.WawiId = base.Id;
			TArtikelBeschreibung beschreibung = TArtikelBeschreibung.GetComplete(wawiConnector, stub, Convert.ToInt32(shopSettings.ArticleDetailsFromShop), null);
			// Zone 1 is the default. It stays when the company row can't be read, and it is
			// restored when the lookup yields zero or less.
			long steuerzone = 1L;
			TFirma t_firma = null;
			try
			{
				ExceptionUtils.DoCatched(() =>
				{
					t_firma = wawi.Select<TFirma>().Where(TFirma.Columns.ID, shopSettings.JtlAccess.Company)
						.ExecuteFirst();
				});
				// If the company query produced no row, the zone lookup is skipped and zone 1 is
				// used.
				if (t_firma != null)
				{
					// The tax-relevant country falls back to the ISO code "DE" when
					// steuerRelevantesLand is null.
					steuerzone = TSteuerzoneLand.GetSteuerzone(wawi, shop, Land.GetLandFromIso(t_firma.LandISO), TSteuerzone.GetSteuerzonen(wawi, (int)t_firma.Id, steuerRelevantesLand?.Iso2 ?? "DE"));
					if (steuerzone <= 0)
					{
						steuerzone = 1L;
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex);
			}
			TSteuersatz t_steuersatz = null;
			try
			{
				// The rate is the first row matching this article's Steuerklasse together with the
				// resolved zone.
				t_steuersatz = wawi.Select<TSteuersatz>().Where(TSteuersatz.Columns.Steuerklasse, Steuerklasse).Where(TSteuersatz.Columns.Steuerzone, steuerzone)
					.ExecuteFirst();
			}
			catch (Exception ex)
			{
				Log.Warning("Problem on getting tSteuersatz", new object[0]);
				Log.Warning(ex);
			}
			// A fallback rate of 19 keeps MwSt and the gross price calculations working when no
			// rate row exists or the query failed.
			if (t_steuersatz == null)
			{
				Log.Warning("tSteuersatz was null, creating fallback", new object[0]);
				t_steuersatz = new TSteuersatz
				{
					Steuersatz = new decimal(19)
				};
			}
			// The filter list decides which optional lookups run below: delivery status, dropship
			// supplier and store IDs. Every filter is applied to the finished article near the
			// end.
			List<FilterArtikel> filters = UFilterArtikel.Get(unicorn, shop);
			// The empty instance lets the initializer read Name even when the filter is absent or
			// no status row matches.
			TLieferStatus tLieferStatus = new TLieferStatus();
			if (filters != null && filters.Any((FilterArtikel filter) => filter.Type == FilterArtikelType.DeliveryStatus))
			{
				tLieferStatus = (wawi.Select<TLieferStatus>().Where(TLieferStatus.Columns.ID, LieferStatus).ExecuteFirst() ?? new TLieferStatus());
			}
			// Ean takes UPC or Barcode depending on the shop setting. StockPolicyWawi is true only
			// when stock tracking is active and negative stock is not allowed.
			Artikel result = new Artikel
			{
				WawiId = base.Id,
				ArtikelNummer = ArtNr,
				Name = beschreibung.Name,
				Hersteller = THersteller.GetHersteller(wawi, Hersteller),
				Taric = Taric,
				Herkunftsland = Herkunftsland,
				ArtikelGewicht = (float)ArtGewicht,
				VersandGewicht = (float)Gewicht,
				VersandKlasse = Versandklasse,
				StockPolicyWawi = (LagerAktiv && !LagerKleinerNull),
				Ean = (shopSettings.UseUpcInsteadEan ? UPC : Barcode),
				Isbn = ISBN,
				Mpn = HAN,
				Lieferstatus = tLieferStatus.Name,
				MwSt = Steuer.GetSteuer(t_steuersatz.Steuersatz),
				Bearbeitungszeit = Bearbeitungszeit,
				MaxArtikelBilderCount = maxPictures
			};
			// These settings blank identifiers after the initializer filled them, so the blanking
			// wins.
			if (shopSettings != null && shopSettings.NoIsbn)
			{
				result.Isbn = string.Empty;
			}
			if (shopSettings != null && shopSettings.NoEan)
			{
				result.Ean = string.Empty;
			}
			if (shopSettings != null && shopSettings.NoHan)
			{
				result.Mpn = string.Empty;
			}
			result.GlobalPuffer = applicationSettings.GlobalPuffer;
			UArtikel.UpdateFromWawiId(unicorn, shop, result);
			// The gross price is derived from the net selling price and the MwSt set above.
			result.Preis = JtlConnector.CalcBrutto(VKNetto, result.MwSt);
			try
			{
				// Only a positive net special price yields a date and a reduced gross price. Zero
				// or less gives a null date and a PreisReduziert of 0. A failure leaves both at
				// their defaults.
				decimal nettoSonderpreis = GetNettoSonderpreis(wawi, unicorn, shop, result, Convert.ToInt32(shopSettings.ArticleDetailsFromShop));
				result.SonderpreisDatum = ((nettoSonderpreis > 0m) ? GetSonderpreisDatum(wawi, shop, result) : null);
				result.PreisReduziert = ((nettoSonderpreis > 0m) ? CalcBrutto(nettoSonderpreis, result.MwSt) : 0m);
			}
			catch (Exception ex)
			{
				Log.Warning("Problem on adding reduced", new object[0]);
				Log.Warning(ex);
			}
			try
			{
				// OriginalWaehrung is set only when a default currency row exists.
				TWaehrung waehrung = TWaehrung.GetDefault(wawi);
				if (waehrung != null)
				{
					result.OriginalWaehrung = WaehrungsUtil.MapFromIso(waehrung.EAMapping);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex);
			}
			// Categories are added here; InheritCategories at the end relies on them when it
			// copies them to variants.
			TKategorie.AddKategorien(wawi, unicorn, result, shop, shopSettings);
			TPreise.SetPreis(wawi, unicorn, shop, result, Convert.ToInt32(shopSettings.ArticleDetailsFromShop));
			result.Shops = TArtikelShop.GetShops(wawi, result);
			TArtikelBeschreibung.UpdateBeschreibung(wawi, result, supportedLanguages, Convert.ToInt32(shopSettings.ArticleDetailsFromShop), false);
			decimal lagerbestand = VLagerbestandEx.GetLagerbestand(wawi, result);
			TLiefartikel t_artDropshippingLiefArtikel = null;
			// This counts only active properties, those with Aktiv "Y". One empty VakoArtikel
			// placeholder is appended per count, so 3 active properties add 3 placeholders to any
			// existing list.
			long eigenschaftCount = wawi.AggregateFunction<TEigenschaft>(0L).Count(TEigenschaft.Columns.ID)
				.Where(TEigenschaft.Columns.Artikel, result.WawiId)
				.Where(TEigenschaft.Columns.Aktiv, "Y")
				.ExecuteInt64();
			if (eigenschaftCount > 0)
			{
				if (result.VakoArtikel == null)
				{
					result.VakoArtikel = new List<VakoArtikel>();
				}
				for (int i = 0; i < eigenschaftCount; i++)
				{
					result.VakoArtikel.Add(new VakoArtikel(result, shopSettings.InheritAttributeToParent));
				}
			}
			// Only empty ArtikelBild placeholders are added, one per platform picture row; no
			// picture data is loaded here.
			long bildCount = wawi.AggregateFunction<TArtikelbildPlattform>(0L).Count(TArtikelbildPlattform.Columns.Id)
				.Where(TArtikelbildPlattform.Columns.Artikel, "=", result.WawiId)
				.ExecuteInt64();
			if (bildCount > 0)
			{
				if (result.ArtikelBilder == null)
				{
					result.ArtikelBilder = new List<ArtikelBild>();
				}
				for (int j = 0; j < bildCount; j++)
				{
					if (j > maxPictures)
					{
						break;
					}
					result.ArtikelBilder.Add(new ArtikelBild());
				}
			}
			// When stock policy applies, only a dropship supplier with stock above 0 counts.
			// Otherwise any dropship supplier row counts.
			if (filters != null && filters.Any((FilterArtikel filter) => filter.Type == FilterArtikelType.DeliveryDropShip))
			{
				if (result.StockPolicy)
				{
					t_artDropshippingLiefArtikel = wawi.Select<TLiefartikel>().Where(TLiefartikel.Columns.ArtikelKArtikel, result.WawiId)
						.Where(TLiefartikel.Columns.DropShipping, 1)
						.Where(TLiefartikel.Columns.Lagerbestand, ">", 0)
						.ExecuteFirst();
				}
				else
				{
					t_artDropshippingLiefArtikel = wawi.Select<TLiefartikel>().Where(TLiefartikel.Columns.ArtikelKArtikel, result.WawiId)
						.Where(TLiefartikel.Columns.DropShipping, 1)
						.ExecuteFirst();
				}
			}
			// Negative stock is clamped, so a stock of -2 is stored as 0.
			result.LagerbestandWawi = ((lagerbestand > 0m) ? lagerbestand : 0m);
			result.HatDropshippingLieferant = (t_artDropshippingLiefArtikel != null);
			try
			{
				if (!result.HatDropshippingLieferant && result is VakoArtikel && result.Parent != null)
				{
					result.HatDropshippingLieferant = result.Parent.HatDropshippingLieferant;
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex);
			}
			// Lager must be non-null because the store-ID block below adds to it.
			if (result.Lager == null)
			{
				result.Lager = new List<int>();
			}
			// Each warehouse is added once, and only if its per-warehouse stock is above 0. A
			// failing row is swallowed so the remaining rows are still processed.
			if (filters != null && filters.Any((FilterArtikel filter) => filter.Type == FilterArtikelType.StoreIDs))
			{
				List<TWarenLagerPlatzArtikel> lagerPlatzArtikel = wawi.Select<TWarenLagerPlatzArtikel>().Where(TWarenLagerPlatzArtikel.Columns.Artikel, result.WawiId)
					.Execute();
				if (lagerPlatzArtikel != null)
				{
					foreach (TWarenLagerPlatzArtikel platzArtikel in lagerPlatzArtikel)
					{
						try
						{
							TWarenLagerPlatz lagerPlatz = wawi.Select<TWarenLagerPlatz>().Where(TWarenLagerPlatz.Columns.ID, platzArtikel.Id)
								.ExecuteFirst();
							if (lagerPlatz != null && !result.Lager.Contains(lagerPlatz.WarenLager) && VLagerbestandProLager.GetLagerbestand(wawi, result, lagerPlatz.WarenLager) > 0m)
							{
								result.Lager.Add(lagerPlatz.WarenLager);
							}
						}
						catch
						{
						}
					}
				}
			}
			// LagerbestandByLand is computed whether or not the store-ID filter exists.
			result.LagerbestandByLand = VLagerbestandProLager.GetLagerbestandByLand(wawi, result);
			result.EkNetto = EKNetto;
			try
			{
				// Condition data is read only when the article has a condition id above 0. Each
				// marketplace mapping has its own try block, so one failure leaves the others
				// intact.
				if (Zustand > 0)
				{
					TZustand tZustand = null;
					ExceptionUtils.DoCatched(() =>
					{
						tZustand = wawi.Select<TZustand>().Where(TZustand.Columns.ID, Zustand)
							.ExecuteFirst();
					});
					if (tZustand != null)
					{
						try
						{
							if (TextUtils.HasContent(tZustand.Suffix, false))
							{
								result.ZustandSuffix = tZustand.Suffix;
							}
						}
						catch (Exception ex)
						{
							Log.Warning(ex);
						}
						try
						{
							// A code of 0 or less leaves ZustandGoogle unchanged. A positive code
							// outside 4, 3 and 1 becomes dummy.
							if (tZustand.Code > 0)
							{
								switch (tZustand.Code)
								{
								case 4:
									result.ZustandGoogle = Condition.UsedNew;
									break;
								case 3:
									result.ZustandGoogle = Condition.überholt;
									break;
								case 1:
									result.ZustandGoogle = Condition.Used;
									break;
								default:
									result.ZustandGoogle = Condition.dummy;
									break;
								}
							}
						}
						catch (Exception ex)
						{
							Log.Warning(ex);
						}
						try
						{
							if (tZustand.EbayCode > 0)
							{
								// Codes 2000 and 2500 share one value, and any unlisted positive
								// code becomes dummy. A code of 0 or less leaves ZustandEbay
								// unchanged.
								switch (tZustand.EbayCode)
								{
								case 1750:
									result.ZustandEbay = Condition.Refreshed;
									break;
								case 2000:
								case 2500:
									result.ZustandEbay = Condition.überholt;
									break;
								case 2750:
									result.ZustandEbay = Condition.UsedNew;
									break;
								case 3000:
									result.ZustandEbay = Condition.UsedIntact;
									break;
								case 4000:
									result.ZustandEbay = Condition.UsedVeryGood;
									break;
								case 5000:
									result.ZustandEbay = Condition.UsedIntact;
									break;
								case 6000:
									result.ZustandEbay = Condition.UsedAcceptable;
									break;
								case 7000:
									result.ZustandEbay = Condition.Used;
									break;
								case 1500:
									result.ZustandEbay = Condition.dummy;
									break;
								default:
									result.ZustandEbay = Condition.dummy;
									break;
								}
							}
						}
						catch (Exception ex)
						{
							Log.Warning(ex);
						}
						try
						{
							if (tZustand.AmazonCode > 0)
							{
								// Codes pair up: 1 and 5, 2 and 6, 3 and 7, and 4 and 8 each map
								// to the same condition. 10 maps to Refreshed, and any other
								// positive code becomes dummy.
								switch (tZustand.AmazonCode)
								{
								case 1:
								case 5:
									result.ZustandAmazon = Condition.UsedNew;
									break;
								case 2:
								case 6:
									result.ZustandAmazon = Condition.UsedVeryGood;
									break;
								case 3:
								case 7:
									result.ZustandAmazon = Condition.UsedIntact;
									break;
								case 4:
								case 8:
									result.ZustandAmazon = Condition.UsedAcceptable;
									break;
								case 10:
									result.ZustandAmazon = Condition.Refreshed;
									break;
								default:
									result.ZustandAmazon = Condition.dummy;
									break;
								}
							}
						}
						catch (Exception ex)
						{
							Log.Warning(ex);
						}
						try
						{
							// Names are looked up with language key 1 for the De field and key 2
							// for the En field. A field is set only when the name has content.
							TZustandSprache tZustandSpracheDe = null;
							ExceptionUtils.DoCatched(() =>
							{
								tZustandSpracheDe = wawi.Select<TZustandSprache>().Where(TZustandSprache.Columns.ID, tZustand.Id)
									.Where(TZustandSprache.Columns.Sprache, 1)
									.ExecuteFirst();
							});
							if (tZustandSpracheDe != null && TextUtils.HasContent(tZustandSpracheDe.Name, false))
							{
								result.ZustandStringDe = tZustandSpracheDe.Name;
							}
						}
						catch (Exception ex)
						{
							Log.Warning(ex);
						}
						try
						{
							TZustandSprache tZustandSpracheEn = null;
							ExceptionUtils.DoCatched(() =>
							{
								tZustandSpracheEn = wawi.Select<TZustandSprache>().Where(TZustandSprache.Columns.ID, tZustand.Id)
									.Where(TZustandSprache.Columns.Sprache, 2)
									.ExecuteFirst();
							});
							if (tZustandSpracheEn != null && TextUtils.HasContent(tZustandSpracheEn.Name, false))
							{
								result.ZustandStringEn = tZustandSpracheEn.Name;
							}
						}
						catch (Exception ex)
						{
							Log.Warning(ex);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex);
			}
			// The attribute map read here is checked later for "fakebestand".
			result.FunktionsAttribute = TArtikelAttribut.GetAttributes(wawi, shop.Marketplace, result.WawiId);
			result.FunktionsAttributeMultiLanguage = TArtikelAttribut.GetAttributesByLanguage(wawi, shop.Marketplace, result.WawiId);
			// Filters run after every field is filled so they see the complete article.
			// Per-article settings are applied after them.
			foreach (FilterArtikel filterArtikel in filters)
			{
				filterArtikel.Apply(result);
			}
			SettingsConnector.LoadSettings(unicorn, shop, result).Apply(result);
			// Stored error, assert and inactive records for both the article and its variants are
			// merged below.
			List<UArtikel> allErrorFromWawiId = UArtikel.GetAllErrorFromWawiId(unicorn, shop, result);
			List<UArtikel> allAssertsFromWawiId = UArtikel.GetAllAssertsFromWawiId(unicorn, shop, result);
			List<UArtikel> allInactiveFromWawiId = UArtikel.GetAllInactiveFromWawiId(unicorn, shop, result);
			List<UVariant> allVariantErrorFromWawiId = UVariant.GetAllErrorFromWawiId(unicorn, shop, result);
			List<UVariant> allVariantAssertsFromWawiId = UVariant.GetAllAssertsFromWawiId(unicorn, shop, result);
			List<UVariant> allVariantInactiveFromWawiId = UVariant.GetAllInactiveFromWawiId(unicorn, shop, result);
			string messages = string.Empty;
			string inactiveReasons = string.Empty;
			// A message is skipped if it is empty or contains one of the listed markers;
			// "already", "bilder" and "picture" are matched case-insensitively. It is also skipped
			// if the collected text already contains it, even as a substring of a longer message.
			foreach (UArtikel artikelError in allErrorFromWawiId)
			{
				if (TextUtils.HasContent(artikelError.Message, false) && !artikelError.Message.Contains("WasSuppressed") && !artikelError.Message.Contains("NotFound") && !artikelError.Message.Contains("zugewiesen") && !artikelError.Message.ToLower().Contains("already") && !artikelError.Message.ToLower().Contains("bilder") && !artikelError.Message.ToLower().Contains("picture") && !messages.Contains(artikelError.Message))
				{
					messages = messages + (TextUtils.HasContent(messages, false) ? Environment.NewLine : string.Empty) + artikelError.Message;
				}
			}
			foreach (UArtikel artikelAssert in allAssertsFromWawiId)
			{
				if (TextUtils.HasContent(artikelAssert.Message, false) && !artikelAssert.Message.Contains("WasSuppressed") && !artikelAssert.Message.Contains("NotFound") && !artikelAssert.Message.Contains("zugewiesen") && !artikelAssert.Message.ToLower().Contains("already") && !artikelAssert.Message.ToLower().Contains("bilder") && !artikelAssert.Message.ToLower().Contains("picture") && !messages.Contains(artikelAssert.Message))
				{
					messages = messages + (TextUtils.HasContent(messages, false) ? Environment.NewLine : string.Empty) + artikelAssert.Message;
				}
			}
			foreach (UArtikel artikelInactive in allInactiveFromWawiId)
			{
				if (!TextUtils.HasContent(artikelInactive.InactiveReason, false))
				{
					continue;
				}
				// Reasons are split on '|', trimmed, and skipped if already collected or already
				// in result.InactiveReason. For example, "A|B| A" yields "A" and "B" only once.
				string[] reasons = artikelInactive.InactiveReason.Split(new char[1]
				{
					'|'
				}, StringSplitOptions.RemoveEmptyEntries);
				foreach (string reason in reasons)
				{
					if (TextUtils.HasContent(reason.Trim(), false) && !inactiveReasons.Contains(reason.Trim()) && !result.InactiveReason.Contains(reason.Trim()))
					{
						inactiveReasons = inactiveReasons + (TextUtils.HasContent(inactiveReasons, false) ? Environment.NewLine : string.Empty) + reason.Trim();
					}
				}
			}
			// Variant messages use the same filter and feed the same collected text as the article
			// messages.
			foreach (UVariant variantError in allVariantErrorFromWawiId)
			{
				if (TextUtils.HasContent(variantError.Message, false) && !variantError.Message.Contains("WasSuppressed") && !variantError.Message.Contains("NotFound") && !variantError.Message.Contains("zugewiesen") && !variantError.Message.ToLower().Contains("already") && !variantError.Message.ToLower().Contains("bilder") && !variantError.Message.ToLower().Contains("picture") && !messages.Contains(variantError.Message))
				{
					messages = messages + (TextUtils.HasContent(messages, false) ? Environment.NewLine : string.Empty) + variantError.Message;
				}
			}
			foreach (UVariant variantAssert in allVariantAssertsFromWawiId)
			{
				if (TextUtils.HasContent(variantAssert.Message, false) && !variantAssert.Message.Contains("WasSuppressed") && !variantAssert.Message.Contains("NotFound") && !variantAssert.Message.Contains("zugewiesen") && !variantAssert.Message.ToLower().Contains("already") && !variantAssert.Message.ToLower().Contains("bilder") && !variantAssert.Message.ToLower().Contains("picture") && !messages.Contains(variantAssert.Message))
				{
					messages = messages + (TextUtils.HasContent(messages, false) ? Environment.NewLine : string.Empty) + variantAssert.Message;
				}
			}
			foreach (UVariant variantInactive in allVariantInactiveFromWawiId)
			{
				if (!TextUtils.HasContent(variantInactive.InactiveReason, false))
				{
					continue;
				}
				string[] reasons = variantInactive.InactiveReason.Split(new char[1]
				{
					'|'
				}, StringSplitOptions.RemoveEmptyEntries);
				foreach (string reason in reasons)
				{
					if (TextUtils.HasContent(reason.Trim(), false) && !inactiveReasons.Contains(reason.Trim()) && !result.InactiveReason.Contains(reason.Trim()))
					{
						inactiveReasons = inactiveReasons + (TextUtils.HasContent(inactiveReasons, false) ? Environment.NewLine : string.Empty) + reason.Trim();
					}
				}
			}
			// A newline is inserted only when both parts have content. An existing "X" plus
			// collected "Y" gives "X\nY", and an empty existing value gives just "Y".
			result.ErrorMessages = result.ErrorMessages + (((TextUtils.HasContent(result.ErrorMessages, false) && TextUtils.HasContent(messages, false)) ? Environment.NewLine : string.Empty) + messages);
			result.InactiveReason = result.InactiveReason + (((TextUtils.HasContent(result.InactiveReason, false) && TextUtils.HasContent(inactiveReasons, false)) ? Environment.NewLine : string.Empty) + inactiveReasons);
			result.MultiAktiv.ValueWawi = Aktiv;
			// An untracked article whose stock floors to 0 gets the shop's default stock. For
			// example, 0.6 floors to 0.
			if (!result.StockPolicy && (long)Math.Floor(result.Lagerbestand) == 0)
			{
				result.LagerbestandWawi = shopSettings.NoStockPolicyDefaultStock;
			}
			// The fakebestand attribute overrides stock and turns on stock policy. An unparsable
			// value throws before either is assigned, so both keep their earlier values.
			if (result.FunktionsAttribute != null && result.FunktionsAttribute.ContainsKey("fakebestand"))
			{
				try
				{
					result.LagerbestandWawi = Convert.ToDecimal(result.FunktionsAttribute["fakebestand"]);
					result.StockPolicyWawi = true;
				}
				catch
				{
				}
			}
			// This runs after the fakebestand override. A tracked article without stock is set
			// inactive unless the ArticleInventoryZeroInactive feature is supported.
			if (result.StockPolicy && result.Lagerbestand <= 0m && !supportedFeatures.Contains(Features.ArticleInventoryZeroInactive))
			{
				result.MultiAktiv.ValueFinal = false;
			}
			InheritCategories(wawi, shop, result);
			return result;
		}

		/// <summary>
		/// Below JtlConnector.MinVersion the work is handed to TArtikel2. Otherwise the parent's
		/// categories are copied into each variant's list.
		/// </summary>
		public static void InheritCategories(DatabaseConnector wawi, UShop shop, Artikel artikel)
		{
			if (TVersion.GetVersion(wawi, shop) < JtlConnector.MinVersion)
			{
				TArtikel2.InheritCategories(artikel);
			}
			else
			{
				// Nothing happens when there are no variants or the parent has no categories.
				if (artikel.VakoArtikel == null || artikel.Kategorien == null || artikel.Kategorien.Count <= 0)
				{
					return;
				}
				foreach (VakoArtikel vakoArtikel in artikel.VakoArtikel)
				{
					if (vakoArtikel.Kategorien == null)
					{
						vakoArtikel.Kategorien = new List<Kategorie>();
					}
					foreach (Kategorie kategorie in artikel.Kategorien)
					{
						// Duplicates are detected by WawiId, so a category the variant already has
						// is not added again.
						if (vakoArtikel.Kategorien.All((Kategorie k) => k.WawiId != kategorie.WawiId))
						{
							vakoArtikel.Kategorien.Add(kategorie);
						}
					}
				}
			}
		}

		/// <summary>
		/// Each call gets a fresh mapping dictionary, so no mappings are shared between calls.
		/// </summary>
		public static Artikel CreateArtikel(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, TArtikel artikel, List<Sprache> supportedLanguages, List<Features> supportedFeatures, int maxPictures, Land steuerRelevantesLand)
		{
			Dictionary<long, Artikel> articleAttributeMappings = new Dictionary<long, Artikel>();
			return artikel.CreateArtikel(wawi, unicorn, shop, supportedLanguages, articleAttributeMappings, supportedFeatures, maxPictures, steuerRelevantesLand);
		}

		/// <summary>
		/// This behaves like the static overload but uses this instance's own row, again with a new
		/// mapping dictionary.
		/// </summary>
		public Artikel CreateArtikel(DatabaseConnector wawi, DatabaseConnector unicorn, UShop shop, List<Sprache> supportedLanguages, List<Features> supportedFeatures, int maxPictures, Land steuerRelevantesLand)
		{
			Dictionary<long, Artikel> articleAttributeMappings = new Dictionary<long, Artikel>();
			return CreateArtikel(wawi, unicorn, shop, supportedLanguages, articleAttributeMappings, supportedFeatures, maxPictures, steuerRelevantesLand);
		}
	}
}
